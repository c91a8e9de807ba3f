/*
 * Provides a plot-oriented indicator base. Subclasses create IndicatorBuffer objects with AddPlot,
 * AddPlot2 or AddBuffer, and each buffer's Values array is bound into the shared Core. Bars arrive
 * in OnCalculate as IndicatorData. RenkCoz reduces plot colours given as text to BGR integers.
 * SetArrow and SetDrawBegin reach a plot through the Cizim index stored on its buffer. Host
 * supplies the symbol, digits, logging and built-in indicator series.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace ZalvaRa.Ea
{
    /// <summary>
    /// Gosterge tamponu: bar basina bir deger tasiyan veri serisi.
    /// </summary>
    public sealed class IndicatorBuffer
    {
        /// <summary>
        /// This same array object is what gets bound into Core, so the indexer reads and writes the
        /// bound series directly.
        /// </summary>
        internal readonly MqlArray<double> Values = new MqlArray<double>(0);
        public double this[int i]
        {
            get { return Values[i]; }
            set { Values[i] = value; }
        }
        public int Length
        {
            get { return Values.Length; }
        }
        /// <summary>
        /// SetArrow and SetDrawBegin ignore buffers still at -1.
        /// </summary>
        internal int Cizim = -1;     // hangi plota bagli (-1: hesap-disi)
        /// <summary>
        /// NaN, matching the EmptyValue AddPlot2 gives each plot. Test it with double.IsNaN,
        /// because NaN == NaN is false.
        /// </summary>
        public static readonly double Empty = double.NaN;
    }

    public sealed class IndicatorData
    {
        public int Count;
        public long[] Time;
        public double[] Open, High, Low, Close;
        public long[] Volume;
        public DateTime TimeAt(int i)
        {
            // Time values count seconds from the Unix epoch and come back as UTC; adding 86400
            // moves one day.
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(Time[i]);
        }
    }

    /// <summary>
    /// Gosterge tabani. Alt sinif OnCalculate'te BuiltIn/AddPlot cagirir.
    /// </summary>
    public abstract class Indicator : ExpertBase
    {
        internal readonly GostergeCekirdek Core = new GostergeCekirdek(0);

        public virtual int OnCalculate(int ratesTotal, int prevCalculated, IndicatorData data)
        { return ratesTotal; }

        // ---- Gorunum / altpencere ozellikleri ------------------------------
        protected bool SeparateWindow
        {
            get { return Core.AltPencere; }
            set { Core.AltPencere = value; }
        }
        protected string ShortName
        {
            get { return Core.KisaAd; }
            set { Core.KisaAd = value; }
        }
        protected int DisplayDigits
        {
            get { return Core.Basamak; }
            set { Core.Basamak = value; }
        }
        protected void SetRange(double min, double max)
        {
            Core.Min = min; Core.Max = max;
        }
        protected void AddLevel(double value)
        {
            Core.Seviyeler.Add(value);
        }

        protected IndicatorBuffer AddPlot(string label, DrawType type, string color, int width = 1, LineStyle style = LineStyle.Solid)
        {
            // Single-colour shortcut that returns only the first buffer, even when the draw type
            // needs more.
            return AddPlot2(label, type, color, null, width, style)[0];
        }

        /// <summary>Bir veya iki renkli cizim ekler; cizim turunun gerektirdigi sayida tampon dondurur.</summary>
        protected IndicatorBuffer[] AddPlot2(string label, DrawType type, string color, string color2,
            int width = 1, LineStyle style = LineStyle.Solid)
        {
            // ci is the current plot count, so the plot is requested at the next free index.
            int ci = Core.Cizimler.Count;
            GostergeCizim g = Core.Cizim(ci);
            g.DrawType = (int)type;
            g.Etiket = label;
            // Widths below 1 are raised to 1; for example, 0 becomes 1.
            g.Kalinlik = Math.Max(1, width);
            g.Stil = (int)style;
            g.EmptyValue = double.NaN;
            g.Renkler = color2 != null ? new[] { RenkCoz(color), RenkCoz(color2) }
                                       : new[] { RenkCoz(color) };
            // VeriSayisi decides how many buffers this draw type needs, and the returned array has
            // exactly that many.
            int veken = GostergeSabit.VeriSayisi(g.DrawType);
            IndicatorBuffer[] ar = new IndicatorBuffer[veken];
            int[] sira = new int[veken];
            for (int j = 0; j < veken; j++)
            {
                ar[j] = new IndicatorBuffer { Cizim = ci };
                // Each buffer takes Core.Tamponlar.Count as its index at bind time. With three
                // buffers already bound, the first new one gets index 3.
                sira[j] = Core.Tamponlar.Count;
                Core.TamponBagla(sira[j], ar[j].Values, 0);
            }
            // Links the plot to its buffer indices in binding order.
            g.Tampon = sira;
            return ar;
        }

        protected IndicatorBuffer AddBuffer()
        {
            // Hesap-disi tampon: yayinlanmaz, gosterge icinde dursun
            IndicatorBuffer b = new IndicatorBuffer();
            // Bound with type 2 and given no plot, so its Cizim stays -1.
            Core.TamponBagla(Core.Tamponlar.Count, b.Values, 2);
            return b;
        }

        protected void SetArrow(IndicatorBuffer plot, int wingdingsCode)
        {
            if (plot != null && plot.Cizim >= 0) Core.Cizim(plot.Cizim).ArrowCode = wingdingsCode;
        }

        protected void SetDrawBegin(IndicatorBuffer plot, int bar)
        {
            if (plot != null && plot.Cizim >= 0) Core.Cizim(plot.Cizim).Baslangic = Math.Max(0, bar);
        }

        /// <summary>Ad, hex (#RRGGBB) veya "r,g,b" -> BGR tamsayi.</summary>
        private static int RenkCoz(string s)
        {
            s = (s ?? "").Trim();
            // Null or blank text falls back to the first palette colour.
            if (s.Length == 0) return GostergeSabit.Palet[0];
            int hex;
            // Requires '#' plus exactly six hex digits; for example, '#FF8000' yields r=255,
            // g=128, b=0 before Bgr packs them.
            if (s.StartsWith("#") && s.Length == 7 &&
                int.TryParse(s.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out hex))
                return GostergeSabit.Bgr((hex >> 16) & 255, (hex >> 8) & 255, hex & 255);
            Match m = Regex.Match(s, @"^(\d+)\s*,\s*(\d+)\s*,\s*(\d+)$");
            if (m.Success)
                return GostergeSabit.Bgr(int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value), int.Parse(m.Groups[3].Value));
            // Text matching neither form is looked up as a colour name.
            return GostergeSabit.Renk(s);
        }

        #region Mql yardimcilari

        protected string Symbol => Host.Symbol;
        protected string Period => Host.Period;
        protected int Digits => Host.Digits;
        /// <summary>
        /// For example, Digits 5 gives 0.00001.
        /// </summary>
        protected double Point => Math.Pow(10d, -Host.Digits);
        protected void Print(params object[] a)
        {
            // Parts are joined without separators. Doubles print with up to eight decimals in
            // invariant culture, so Print("x=", 1.50) logs x=1.5.
            Host.Log(string.Concat(a.Select(x => x is double
                ? ((double)x).ToString("0.########", CultureInfo.InvariantCulture)
                : Convert.ToString(x, CultureInfo.InvariantCulture))), "bilgi");
        }
        protected double[] BuiltIn(string code, int period, string method = "sma", string price = "close", int buffer = 0)
        {
            // Only the first period slot is filled; the other three are 0 and no extra values are
            // passed.
            return Host.Indicator(code, new[] { period, 0, 0, 0 }, new double[0], method, price, buffer);
        }
        protected double[] BuiltIn(string code, int[] periods, double[] values, string method, string price, int buffer)
        {
            return Host.Indicator(code, periods, values, method, price, buffer);
        }

        #endregion
    }
}
