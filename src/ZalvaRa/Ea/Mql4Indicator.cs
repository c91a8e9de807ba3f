/*
 * Adapts classic MT4 indicator programs to GostergeCekirdek. Every buffer, style, level and window
 * call writes straight into the one Core instance the class owns, so the MQL4-style API and the
 * core share a single state. Draw types are translated through Cevir before they are stored. In
 * the style setters, -1 and -2 arguments act as "leave unchanged" markers. OnCalculate is the
 * per-run hook that subclasses override.
 */
namespace ZalvaRa.Ea
{
    /// <summary>
    /// Klasik MQL4 <c>indicator</c> programlari (MT4: <c>.mq4</c> gosterge) icin taban.
    /// Klasik gostergeleri: tampon + <c>SetIndexBuffer</c> + <c>OnCalculate</c> dongusu —
    /// <see cref="GostergeCekirdek"/>'in tuketicisi olarak.
    /// </summary>
    public abstract class Mql4Indicator : Mql4Program
    {
        // ---- MT4 sabitleri -------------------------------------------------
        protected const int DRAW_LINE = 0, DRAW_SECTION = 1, DRAW_HISTOGRAM = 2, DRAW_ARROW = 3,
                            DRAW_ZIGZAG = 4, DRAW_NONE = 12;
        protected const int STYLE_SOLID = 0, STYLE_DASH = 1, STYLE_DOT = 2, STYLE_DASHDOT = 3, STYLE_DASHDOTDOT = 4;
        /// <summary>
        /// Buffer kinds for the three-argument SetIndexBuffer. The value 2 is also what
        /// Indicator.AddBuffer passes for buffers that are not published.
        /// </summary>
        protected const int INDICATOR_DATA = 0, INDICATOR_COLOR_INDEX = 1, INDICATOR_CALCULATIONS = 2;
        /// <summary>
        /// Property ids for the IndicatorSet* methods. The string setters recognise only
        /// INDICATOR_SHORTNAME and INDICATOR_LEVELTEXT, while the integer and double setters
        /// forward any id to Core.GostergeTam.
        /// </summary>
        protected const int INDICATOR_DIGITS = 0, INDICATOR_HEIGHT = 1, INDICATOR_LEVELS = 2, INDICATOR_LEVELCOLOR = 3,
                            INDICATOR_LEVELSTYLE = 4, INDICATOR_LEVELWIDTH = 5, INDICATOR_MINIMUM = 6,
                            INDICATOR_MAXIMUM = 7, INDICATOR_LEVELVALUE = 8, INDICATOR_SHORTNAME = 9,
                            INDICATOR_LEVELTEXT = 10;
        /// <summary>
        /// DBL_MIN is the smallest positive normalised double, not the most negative value; use
        /// -DBL_MAX for that.
        /// </summary>
        protected const double DBL_MAX = 1.7976931348623157e308, DBL_MIN = 2.2250738585072014e-308,
                               DBL_EPSILON = 2.220446049250313e-16;
        protected const int INT_MAX = int.MaxValue, INT_MIN = int.MinValue;

        // ---- Uretici uyeleri -----------------------------------------------
        internal readonly GostergeCekirdek Core = new GostergeCekirdek(4);

        /// <summary>Uretici, _Ozellikler() gorunum tanimini (Core.Ozellik) bununla alir.</summary>
        public virtual void _Ozellikler() { }
        /// <summary>
        /// Records one name/value display property in Core, for use from an _Ozellikler override.
        /// </summary>
        protected void _Ozellik(string ad, string deger) { Core.Ozellik(ad, deger); }

        /// <summary>
        /// The base implementation computes nothing and returns int.MinValue. Subclasses override
        /// it to fill their bound buffers and return the processed bar count, as in MT4.
        /// </summary>
        public virtual int OnCalculate(int rates_total, int prev_calculated,
            MqlArray<long> time, MqlArray<double> open, MqlArray<double> high, MqlArray<double> low,
            MqlArray<double> close, MqlArray<long> tick_volume, MqlArray<long> volume, MqlArray<int> spread)
        { return int.MinValue; }
        #region MQL4 gosterge yerlesik fonksiyonlari

        /// <summary>
        /// Only sets Core.Toplam, the declared buffer total; binding each buffer is still done
        /// through SetIndexBuffer.
        /// </summary>
        protected void IndicatorBuffers(int count) => Core.Toplam = count;

        /// <summary>
        /// Hides the inherited member with new, so indicator code reads the counted-bar value from
        /// Core.
        /// </summary>
        protected new int IndicatorCounted() => Core.IndicatorCounted;

        /// <summary>Tampon = serinin tamami (bar basina bir deger); numarasi cizim sirasindan bagimsiz.</summary>
        protected bool SetIndexBuffer(int index, MqlArray<double> buffer) => Core.TamponBagla(index, buffer, 0);

        /// <summary>
        /// The type argument takes INDICATOR_DATA, INDICATOR_COLOR_INDEX or INDICATOR_CALCULATIONS.
        /// The two-argument form passes 0, a data buffer.
        /// </summary>
        protected bool SetIndexBuffer(int index, MqlArray<double> buffer, int type) =>
            Core.TamponBagla(index, buffer, type);

        /// <summary>Arayuzle: 0=DRAW_LINE 1=DRAW_SECTION 2=DRAW_HISTOGRAM 3=DRAW_ARROW 4=DRAW_ZIGZAG 12=DRAW_NONE.</summary>
        protected void SetIndexStyle(int index, int type) =>
            SetIndexStyle(index, type, -1, -1, -2);   // renk dokunulmaz (grup varsayilani)

        /// <summary>
        /// The shorter overloads pass -1 for style or width and -2 for colour, which the
        /// five-argument form treats as leave unchanged.
        /// </summary>
        protected void SetIndexStyle(int index, int type, int style) =>
            SetIndexStyle(index, type, style, -1, -2);

        protected void SetIndexStyle(int index, int type, int style, int width) =>
            SetIndexStyle(index, type, style, width, -2);

        /// <summary>
        /// Changes a field only when its argument is meaningful: style &gt;= 0, width &gt; 0,
        /// colour other than -2. So -1 is a real colour here, and (0, DRAW_LINE, -1, 0) changes
        /// only the draw type.
        /// </summary>
        protected void SetIndexStyle(int index, int type, int style, int width, int clr)
        {
            GostergeCizim g = Core.Cizim(index);
            g.DrawType = Cevir(type);
            if (style >= 0) g.Stil = style;
            if (width > 0) g.Kalinlik = width;
            // A single colour replaces the whole existing colour list.
            if (clr != -2) g.Renkler = new[] { clr };
        }

        /// <summary>MT4 cekirdek turlerini GostergeSabit uzayina indirger (2=Histogram, 4=ZigZag).</summary>
        private static int Cevir(int t)
        {
            switch (t)
            {
                case DRAW_LINE: return 1;
                case DRAW_SECTION: return 2;
                case DRAW_HISTOGRAM: return 3;
                case DRAW_ARROW: return 5;
                case DRAW_ZIGZAG: return 6;
                case DRAW_NONE: return 0;
                default: return 1;
            }
        }
        /// <summary>Katman etiketi; null verildiginde veri penceresinde de gosterilmez.</summary>
        protected void SetIndexLabel(int index, string text)
        {
            Core.Cizim(index).Etiket = text;
            // A later non-null label does not set VeriGoster back to true, so hiding persists
            // after relabelling.
            if (text == null) Core.Cizim(index).VeriGoster = false;
        }

        /// <summary>Ok tipindeki katmanin <c>Wingdings</c> kodu (233 yukari, 234 asagi, 119 elmas, 108 daire, 110 kare).</summary>
        protected void SetIndexArrow(int index, int code) => Core.Cizim(index).ArrowCode = code;

        /// <summary>Ilk cizilecek bar: geride (lookback) kalan barlarin degeri bu katmana cizilmez.</summary>
        protected void SetIndexDrawBegin(int index, int begin) => Core.Cizim(index).Baslangic = System.Math.Max(0, begin);

        /// <summary>Katmanin bos degeri.</summary>
        protected void SetIndexEmptyValue(int index, double value) => Core.Cizim(index).EmptyValue = value;

        /// <summary>Katmanin kaydirma degeri.</summary>
        protected void SetIndexShift(int index, int shift) => Core.Cizim(index).Kaydirma = shift;

        /// <summary>Gosterge seridinin kisa adi (altpencere basligi).</summary>
        protected void IndicatorShortName(string name) => Core.KisaAd = name;

        /// <summary>Veri penceresi / etiket yuvarlama basamagi.</summary>
        protected void IndicatorDigits(int digits) => Core.Basamak = digits;

        /// <summary>Altpencere seviye cizgisi.</summary>
        protected void SetLevelValue(int level, double value) => Core.SeviyeYaz(level, value);

        protected void SetLevelStyle(int style, int width) => SetLevelStyle(style, width, -2);

        /// <summary>Seviye cizgilerinin stili/kalinligi/rengi (style: STYLE_SOLID/STYLE_DASH/..).</summary>
        protected void SetLevelStyle(int style, int width, int clr)
        {
            // Same markers as SetIndexStyle: a negative style, a non-positive width or colour -2
            // keeps the current level setting.
            if (style >= 0) Core.SeviyeStil = style;
            if (width > 0) Core.SeviyeKalinlik = width;
            if (clr != -2) Core.SeviyeRenk = clr;
        }

        /// <summary>
        /// Forms without a modifier pass -1. Integer and double values both go to Core.GostergeTam,
        /// which returns the result.
        /// </summary>
        protected bool IndicatorSetInteger(int prop, int value) => Core.GostergeTam(prop, -1, value);
        protected bool IndicatorSetInteger(int prop, int modifier, int value) => Core.GostergeTam(prop, modifier, value);
        protected bool IndicatorSetDouble(int prop, double value) => Core.GostergeTam(prop, -1, value);
        protected bool IndicatorSetDouble(int prop, int modifier, double value) => Core.GostergeTam(prop, modifier, value);

        protected bool IndicatorSetString(int prop, string value)
        {
            // Only the short name is accepted; any other id returns false and changes nothing.
            if (prop == INDICATOR_SHORTNAME) { Core.KisaAd = value; return true; }
            return false;
        }

        protected bool IndicatorSetString(int prop, int modifier, string value)
        {
            // For level text the modifier is the level index. Any other property ignores the
            // modifier and falls back to the two-argument form.
            if (prop == INDICATOR_LEVELTEXT) { Core.SeviyeMetniYaz(modifier, value); return true; }
            return IndicatorSetString(prop, value);
        }

        /// <summary>Pencere bulucu — 0: ana pencere, 1: altpencere.</summary>
        protected int WindowFind(string kisaAd) => Core.AltPencere ? 1 : 0;

        /// <summary>Pencere bulucu — 0: ana pencere, 1: altpencere.</summary>
        protected int ChartWindowFind() => Core.AltPencere ? 1 : 0;

        /// <summary>
        /// Both the chart id and the name are ignored; the answer depends only on Core.AltPencere.
        /// </summary>
        protected int ChartWindowFind(long chart, string kisaAd) => ChartWindowFind();

        #endregion
    }
}
