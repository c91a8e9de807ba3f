/*
 * Property text through Ozellik and numeric setter calls through CizimTam and GostergeTam feed a
 * GostergeCekirdek, which keeps plot settings, level values and the buffers bound by TamponBagla.
 * Yerlestir then gives each plot its buffer indices. Hazirla uses that assignment to pick each
 * buffer's fill value before calling Boyutla on it, so Yerlestir must run first for plot empty
 * values to take effect. Colours are BGR integers, and Argb turns any negative value into
 * transparent. OzelKopru passes custom-indicator requests to a replaceable delegate, and
 * ExpertBase gives expert classes a host reference, no-op event hooks and result codes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;

namespace ZalvaRa.Ea
{
    /// <summary>
    /// Gösterge port katmanının sabitleri.
    /// </summary>
    public static class GostergeSabit
    {
        /// <summary>
        /// Drawing-type codes 0 to 17; every DRAW_COLOR_ value is 10 or more, which Renkli relies
        /// on.
        /// </summary>
        public const Int32 DRAW_NONE = 0;
        public const Int32 DRAW_LINE = 1;
        public const Int32 DRAW_SECTION = 2;
        public const Int32 DRAW_HISTOGRAM = 3;
        public const Int32 DRAW_HISTOGRAM2 = 4;
        public const Int32 DRAW_ARROW = 5;
        public const Int32 DRAW_ZIGZAG = 6;
        public const Int32 DRAW_FILLING = 7;
        public const Int32 DRAW_BARS = 8;
        public const Int32 DRAW_CANDLES = 9;
        public const Int32 DRAW_COLOR_LINE = 10;
        public const Int32 DRAW_COLOR_SECTION = 11;
        public const Int32 DRAW_COLOR_HISTOGRAM = 12;
        public const Int32 DRAW_COLOR_HISTOGRAM2 = 13;
        public const Int32 DRAW_COLOR_ARROW = 14;
        public const Int32 DRAW_COLOR_ZIGZAG = 15;
        public const Int32 DRAW_COLOR_BARS = 16;
        public const Int32 DRAW_COLOR_CANDLES = 17;
        /// <summary>
        /// Buffer kinds kept in GostergeTampon.Tur; Yerlestir skips INDICATOR_CALCULATIONS buffers
        /// and Hazirla gives the VarsayilanBos fill only to INDICATOR_DATA buffers.
        /// </summary>
        public const Int32 INDICATOR_DATA = 0;
        public const Int32 INDICATOR_COLOR_INDEX = 1;
        public const Int32 INDICATOR_CALCULATIONS = 2;
        /// <summary>
        /// Property codes switched on by CizimTam and CizimOku.
        /// </summary>
        public const Int32 PLOT_ARROW = 0;
        public const Int32 PLOT_ARROW_SHIFT = 1;
        public const Int32 PLOT_DRAW_BEGIN = 2;
        public const Int32 PLOT_DRAW_TYPE = 3;
        public const Int32 PLOT_SHOW_DATA = 4;
        public const Int32 PLOT_SHIFT = 5;
        public const Int32 PLOT_LINE_STYLE = 6;
        public const Int32 PLOT_LINE_WIDTH = 7;
        public const Int32 PLOT_COLOR_INDEXES = 8;
        public const Int32 PLOT_LINE_COLOR = 9;
        public const Int32 PLOT_EMPTY_VALUE = 10;
        public const Int32 PLOT_LABEL = 11;
        /// <summary>
        /// Property codes switched on by GostergeTam.
        /// </summary>
        public const Int32 INDICATOR_DIGITS = 0;
        public const Int32 INDICATOR_HEIGHT = 1;
        public const Int32 INDICATOR_LEVELS = 2;
        public const Int32 INDICATOR_LEVELCOLOR = 3;
        public const Int32 INDICATOR_LEVELSTYLE = 4;
        public const Int32 INDICATOR_LEVELWIDTH = 5;
        public const Int32 INDICATOR_MINIMUM = 6;
        public const Int32 INDICATOR_MAXIMUM = 7;
        public const Int32 INDICATOR_LEVELVALUE = 8;
        public const Int32 INDICATOR_SHORTNAME = 9;
        public const Int32 INDICATOR_LEVELTEXT = 10;
        public const Int32 STYLE_SOLID = 0;
        public const Int32 STYLE_DASH = 1;
        public const Int32 STYLE_DOT = 2;
        public const Int32 STYLE_DASHDOT = 3;
        public const Int32 STYLE_DASHDOTDOT = 4;

        /// <summary>
        /// Lookup table for Sabit, case-insensitive; it holds only DRAW_ and STYLE_ names, so a
        /// name such as INDICATOR_DATA falls through to Sabit's default.
        /// </summary>
        static readonly Dictionary<string, int> adlar = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            {"DRAW_NONE",0},{"DRAW_LINE",1},{"DRAW_SECTION",2},{"DRAW_HISTOGRAM",3},{"DRAW_HISTOGRAM2",4},
            {"DRAW_ARROW",5},{"DRAW_ZIGZAG",6},{"DRAW_FILLING",7},{"DRAW_BARS",8},{"DRAW_CANDLES",9},
            {"DRAW_COLOR_LINE",10},{"DRAW_COLOR_SECTION",11},{"DRAW_COLOR_HISTOGRAM",12},{"DRAW_COLOR_HISTOGRAM2",13},
            {"DRAW_COLOR_ARROW",14},{"DRAW_COLOR_ZIGZAG",15},{"DRAW_COLOR_BARS",16},{"DRAW_COLOR_CANDLES",17},
            {"STYLE_SOLID",0},{"STYLE_DASH",1},{"STYLE_DOT",2},{"STYLE_DASHDOT",3},{"STYLE_DASHDOTDOT",4},
        };

        /// <summary>Çizim türünün kullandığı dizi sayısı.</summary>
        public static int VeriSayisi(int t)
        {
            // The count excludes a colour index buffer, which Yerlestir adds separately; unlisted
            // codes count as 1.
            switch (t)
            {
                case DRAW_HISTOGRAM2:
                case DRAW_ZIGZAG:
                case DRAW_COLOR_HISTOGRAM2:
                case DRAW_FILLING:
                case DRAW_COLOR_ZIGZAG: return 2;
                case DRAW_BARS:
                case DRAW_CANDLES:
                case DRAW_COLOR_BARS:
                case DRAW_COLOR_CANDLES: return 4;
                default: return 1;
            }
        }

        /// <summary>
        /// Any code of 10 or more counts as coloured, including values above 17; Yerlestir gives
        /// such plots one extra buffer.
        /// </summary>
        public static bool Renkli(int t)
        {
            return t >= DRAW_COLOR_LINE;
        }

        /// <summary>
        /// Tries the name table first, then a decimal integer, else varsayilan: " dash " gives 1,
        /// "7" gives 7, "thick" gives varsayilan.
        /// </summary>
        public static int Sabit(string s, int varsayilan)
        {
            s = (s ?? "").Trim();
            int v;
            return adlar.TryGetValue(s, out v)
                ? v
                : (int.TryParse(s, out v) ? v : varsayilan);
        }

        /// <summary>
        /// MQL renk değeri: clrRed, C'255,0,0', "Red", 0x onaltılık veya sayı. Çıktı BGR;
        /// renk yoksa -1.
        /// </summary>
        public static int Renk(string s)
        {
            // Outer quotes are dropped so a quoted name like "Red" reaches the checks below.
            s = (s ?? "").Trim().Trim('"');
            if (s.Length == 0 || s.Equals("clrNONE", StringComparison.OrdinalIgnoreCase)
                || s.Equals("CLR_NONE", StringComparison.OrdinalIgnoreCase))
                return -1;
            // C'r,g,b' form; each component goes through Bgr, which keeps only its low byte.
            var c = Regex.Match(s, @"^C'\s*(\d+)\s*,\s*(\d+)\s*,\s*(\d+)\s*'$");
            if (c.Success)
                return Bgr(int.Parse(c.Groups[1].Value), int.Parse(c.Groups[2].Value), int.Parse(c.Groups[3].Value));
            int hex;
            // Hex keeps its digit order and is masked to 24 bits, so 0xFF8000 comes back as
            // 0xFF8000, whereas the C'…' form is reordered into BGR.
            if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase) &&
                int.TryParse(s.Substring(2), System.Globalization.NumberStyles.HexNumber,
                    System.Globalization.CultureInfo.InvariantCulture, out hex))
                return hex & 0xFFFFFF;
            int n;
            // Plain integers, negatives included, are returned as given with no masking.
            if (int.TryParse(s, out n))
                return n;
            // The clr prefix is removed so clrRed becomes Red for Color.FromName; Red gives
            // Bgr(255,0,0) = 255, and unknown names also return 255.
            if (s.StartsWith("clr", StringComparison.OrdinalIgnoreCase))
                s = s.Substring(3);
            var k = Color.FromName(s);
            return k.IsKnownColor ? Bgr(k.R, k.G, k.B) : 255;
        }

        public static int Bgr(int r, int g, int b)
        {
            // Red goes to the low byte, blue to the third: Bgr(30,144,255) = 30 + 144·256 +
            // 255·65536 = 16748574.
            return (r & 0xFF) | ((g & 0xFF) << 8) | ((b & 0xFF) << 16);
        }

        public static Color Argb(int bgr)
        {
            // Reverses Bgr with full alpha; any negative input, such as the -1 that Renk returns
            // for no colour, becomes Color.Transparent.
            return bgr >= 0
                ? Color.FromArgb(255, bgr & 0xFF, (bgr >> 8) & 0xFF, (bgr >> 16) & 0xFF)
                : Color.Transparent;
        }

        /// <summary>Çizimlerin varsayılan renk paleti.</summary>
        public static readonly int[] Palet = new int[]
        {
            Bgr(255, 0, 0), Bgr(30, 144, 255), Bgr(255, 215, 0), Bgr(50, 205, 50),
            Bgr(255, 0, 255), Bgr(255, 165, 0), Bgr(0, 206, 209), Bgr(160, 160, 160),
        };
    }

    /// <summary>Bir SetIndexBuffer eşlemesi.</summary>
    public sealed class GostergeTampon
    {
        public MqlArray<double> Dizi;
        /// <summary>
        /// Holds the INDICATOR_ kind passed to TamponBagla.
        /// </summary>
        public int Tur;
    }

    /// <summary>Bir çizim (plot) tanımı.</summary>
    public sealed class GostergeCizim
    {
        /// <summary>
        /// Defaults for plots made by Cizim; they stay in force until a property or setter call
        /// changes them.
        /// </summary>
        public int DrawType = GostergeSabit.DRAW_LINE;
        public int Stil;
        public int Kalinlik = 1;
        public int ArrowCode = 159;
        public int OkKaydir;
        public int Baslangic;
        public bool VeriGoster = true;
        public int Kaydirma;
        /// <summary>
        /// BGR colour slots; Cizim seeds one palette colour, but the shared cop instance starts
        /// with null, which CizimTam and CizimOku handle.
        /// </summary>
        public int[] Renkler;
        public string Etiket;
        /// <summary>
        /// Set by Cizim to VarsayilanBos; Hazirla uses it as the fill for this plot's value
        /// buffers.
        /// </summary>
        public double EmptyValue;
        /// <summary>Bu çizimin okuduğu tampon dizinleri.</summary>
        public int[] Tampon = new int[0];
    }

    /// <summary>
    /// Fields left at -1, such as Basamak, TamponSayisi and CizimSayisi, mean not set; Yerlestir
    /// then derives the counts from bound buffers or existing plots.
    /// </summary>
    public sealed class GostergeCekirdek
    {
        private const int INDICATOR_CALCULATIONS = 2;
        public readonly int Language;
        public bool AltPencere;
        public int Basamak = -1;
        public double? Min;
        public double? Max;
        public string KisaAd;
        public readonly List<double> Seviyeler = new List<double>();
        public readonly List<string> SeviyeMetin = new List<string>();
        public int SeviyeRenk = -2;
        public int SeviyeStil = GostergeSabit.STYLE_DOT;
        public int SeviyeKalinlik = 1;
        public int TamponSayisi = -1;
        public int CizimSayisi = -1;
        public int Toplam = -1;
        /// <summary>
        /// Sorted by buffer index, so Yerlestir hands out buffers in ascending order whatever order
        /// they were bound in.
        /// </summary>
        public readonly SortedDictionary<int, GostergeTampon> Tamponlar = new SortedDictionary<int, GostergeTampon>();
        public readonly List<GostergeCizim> Cizimler = new List<GostergeCizim>();
        public readonly double VarsayilanBos;
        public int IndicatorCounted;

        public GostergeCekirdek(int dil)
        {
            Language = dil;
            // dil 4 gives int.MaxValue (2147483647) stored as a double, 5 gives double.MaxValue,
            // anything else NaN.
            VarsayilanBos = dil == 4 ? int.MaxValue : (dil == 5 ? double.MaxValue : double.NaN);
        }

        /// <summary>
        /// Returned for out-of-range plot indices; writes to it never reach Cizimler, but it is one
        /// shared object, so a later read through any bad index sees the last such write.
        /// </summary>
        readonly GostergeCizim cop = new GostergeCizim();

        public GostergeCizim Cizim(int i)
        {
            if (i < 0 || i >= 512) return cop;
            // Missing plots are created up to i, each coloured by its own position: Cizim(2) on an
            // empty list adds three plots with Palet[0], Palet[1] and Palet[2].
            while (Cizimler.Count <= i)
                Cizimler.Add(new GostergeCizim { EmptyValue = VarsayilanBos, Renkler = new[] { GostergeSabit.Palet[Cizimler.Count % GostergeSabit.Palet.Length] } });
            return Cizimler[i];
        }

        public bool TamponBagla(int i, MqlArray<double> a, int tur)
        {
            // Rebinding an index replaces its earlier mapping.
            if (a == null || i < 0 || i >= 512) return false;
            Tamponlar[i] = new GostergeTampon { Dizi = a, Tur = tur };
            // Sabit is always set on the bound array, and AsSeries only when Language is 4.
            a.Sabit = true;
            if (Language == 4)
                a.AsSeries = true;
            return true;
        }

        public void Ozellik(string ad, string deger)
        {
            // d keeps quotes because the colour case splits the list itself; v has one pair of
            // outer quotes removed.
            var d = (deger ?? "").Trim();
            var v = Soy(d);
            switch (ad)
            {
                // Exact names are matched first; this switch and the indexed names below are
                // case-sensitive.
                case "indicator_chart_window": AltPencere = false; return;
                case "indicator_separate_window": AltPencere = true; return;
                case "indicator_buffers": TamponSayisi = Tam(v); return;
                case "indicator_plots": CizimSayisi = Tam(v); return;
                case "indicator_minimum": Min = Ond(v); return;
                case "indicator_maximum": Max = Ond(v); return;
                case "indicator_levelcolor": SeviyeRenk = GostergeSabit.Renk(v); return;
                case "indicator_levelstyle": SeviyeStil = GostergeSabit.Sabit(v, GostergeSabit.STYLE_DOT); return;
                // Tam returns 0 on failure, so unparsable or zero widths end up as 1.
                case "indicator_levelwidth": SeviyeKalinlik = Math.Max(1, Tam(v)); return;
            }
            // Lazy letters then digits: indicator_color1 gives "color" and index 0,
            // indicator_level10 gives "level" and index 9; indicator_width0 gives -1 and is
            // ignored.
            var eslesme = Regex.Match(ad, @"^indicator_([a-z]+?)(\d+)$");
            if (!eslesme.Success) return;
            int i = int.Parse(eslesme.Groups[2].Value) - 1;
            if (i < 0) return;
            switch (eslesme.Groups[1].Value)
            {
                case "color":
                    // Splits on commas but keeps C'r,g,b' groups whole: "clrRed,C'0,128,0'" gives
                    // {255, 32768}.
                    Cizim(i).Renkler = Regex.Matches(d, @"C'[^']*'|[^,]+").Cast<Match>().Select(x => GostergeSabit.Renk(x.Value)).ToArray();
                    // An empty value matches nothing and leaves a single -1.
                    if (Cizim(i).Renkler.Length == 0) Cizim(i).Renkler = new[] { -1 };
                    break;
                case "type": Cizim(i).DrawType = GostergeSabit.Sabit(v, GostergeSabit.DRAW_LINE); break;
                case "style": Cizim(i).Stil = GostergeSabit.Sabit(v, GostergeSabit.STYLE_SOLID); break;
                case "width": Cizim(i).Kalinlik = Math.Max(1, Tam(v)); break;
                case "label": Cizim(i).Etiket = v; break;
                case "level": SeviyeYaz(i, Ond(v)); break;
            }
        }

        public void SeviyeYaz(int n, double v)
        {
            // Up to 64 level slots; gaps become NaN, so SeviyeYaz(2, 30) on an empty list gives
            // {NaN, NaN, 30}.
            if (n < 0 || n >= 64) return;
            while (Seviyeler.Count <= n) Seviyeler.Add(double.NaN);
            Seviyeler[n] = v;
        }

        public void SeviyeMetniYaz(int n, string s)
        {
            // Same 64-slot cap; gaps become empty strings and null is stored as "".
            if (n < 0 || n >= 64) return;
            while (SeviyeMetin.Count <= n) SeviyeMetin.Add("");
            SeviyeMetin[n] = s ?? "";
        }

        static string Soy(string s)
        {
            s = s.Trim();
            // Only a matching pair of outer double quotes is removed; a lone quote stays.
            if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"') return s.Substring(1, s.Length - 2);
            return s;
        }
        /// <summary>
        /// Invariant-culture parse that yields 0 on failure.
        /// </summary>
        static int Tam(string s) { int v; return int.TryParse(s.Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out v) ? v : 0; }
        /// <summary>
        /// Invariant culture without thousands separators, so "1.5" parses and "1,5" yields 0.
        /// </summary>
        static double Ond(string s) { double v; return double.TryParse(s.Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v) ? v : 0; }

        public bool CizimTam(int p, int prop, int mod, int v)
        {
            // An out-of-range p resolves to cop, so the call still returns true but changes no
            // plot in Cizimler.
            var c = Cizim(p);
            switch (prop)
            {
                case GostergeSabit.PLOT_ARROW: c.ArrowCode = v; return true;
                case GostergeSabit.PLOT_ARROW_SHIFT: c.OkKaydir = v; return true;
                case GostergeSabit.PLOT_DRAW_BEGIN: c.Baslangic = Math.Max(0, v); return true;
                case GostergeSabit.PLOT_DRAW_TYPE: c.DrawType = v; return true;
                case GostergeSabit.PLOT_SHOW_DATA: c.VeriGoster = v != 0; return true;
                case GostergeSabit.PLOT_SHIFT: c.Kaydirma = v; return true;
                case GostergeSabit.PLOT_LINE_STYLE: c.Stil = v; return true;
                case GostergeSabit.PLOT_LINE_WIDTH: c.Kalinlik = Math.Max(1, v); return true;
                case GostergeSabit.PLOT_COLOR_INDEXES:
                    {
                        var r = c.Renkler ?? new int[0];
                        // Counts outside 1..64 are ignored yet still report true.
                        if (v > 0 && v <= 64)
                        {
                            Array.Resize(ref r, v);
                            // Slots added by the resize start at 0 and get palette colours by slot
                            // index; existing slots keep theirs and shrinking drops the tail:
                            // {255} with v = 3 becomes {255, Palet[1], Palet[2]}.
                            for (int i = 0; i < r.Length; i++)
                                if (r[i] == 0 && (c.Renkler == null || i >= c.Renkler.Length))
                                    r[i] = GostergeSabit.Palet[i % GostergeSabit.Palet.Length];
                            c.Renkler = r;
                        }
                        return true;
                    }
                case GostergeSabit.PLOT_LINE_COLOR:
                    {
                        var r = c.Renkler ?? new int[0];
                        // mod picks the slot, negatives clamp to 0; the gap is filled with 0, not
                        // palette colours: {255} with mod 3 becomes {255, 0, 0, v}.
                        int k = Math.Max(0, mod);
                        if (k >= r.Length) Array.Resize(ref r, k + 1);
                        r[k] = v;
                        c.Renkler = r;
                        return true;
                    }
                // Codes not listed, including PLOT_EMPTY_VALUE and PLOT_LABEL, return false.
                default: return false;
            }
        }

        public int CizimOku(int p, int prop)
        {
            var c = Cizim(p);
            switch (prop)
            {
                case GostergeSabit.PLOT_ARROW: return c.ArrowCode;
                case GostergeSabit.PLOT_ARROW_SHIFT: return c.OkKaydir;
                case GostergeSabit.PLOT_DRAW_BEGIN: return c.Baslangic;
                case GostergeSabit.PLOT_DRAW_TYPE: return c.DrawType;
                case GostergeSabit.PLOT_SHOW_DATA: return c.VeriGoster ? 1 : 0;
                case GostergeSabit.PLOT_SHIFT: return c.Kaydirma;
                case GostergeSabit.PLOT_LINE_STYLE: return c.Stil;
                case GostergeSabit.PLOT_LINE_WIDTH: return c.Kalinlik;
                // A null colour list reads as one index, and PLOT_LINE_COLOR then reads as -1;
                // only slot 0 is ever reported.
                case GostergeSabit.PLOT_COLOR_INDEXES: return c.Renkler != null ? c.Renkler.Length : 1;
                case GostergeSabit.PLOT_LINE_COLOR: return c.Renkler != null && c.Renkler.Length > 0 ? c.Renkler[0] : -1;
                default: return 0;
            }
        }

        public bool GostergeTam(int prop, int mod, double v)
        {
            switch (prop)
            {
                // The int casts here truncate, so a value of 2.9 stores 2.
                case GostergeSabit.INDICATOR_DIGITS: Basamak = (int)v; return true;
                case GostergeSabit.INDICATOR_HEIGHT: return true;
                case GostergeSabit.INDICATOR_LEVELS:
                    {
                        // Clamped to 0..64; added slots get 0 rather than SeviyeYaz's NaN, and
                        // SeviyeMetin keeps its length.
                        int n = Math.Max(0, Math.Min(64, (int)v));
                        while (Seviyeler.Count < n) Seviyeler.Add(0);
                        while (Seviyeler.Count > n) Seviyeler.RemoveAt(Seviyeler.Count - 1);
                        return true;
                    }
                case GostergeSabit.INDICATOR_LEVELCOLOR: SeviyeRenk = (int)v; return true;
                case GostergeSabit.INDICATOR_LEVELSTYLE: SeviyeStil = (int)v; return true;
                case GostergeSabit.INDICATOR_LEVELWIDTH: SeviyeKalinlik = Math.Max(1, (int)v); return true;
                case GostergeSabit.INDICATOR_MINIMUM: Min = v; return true;
                case GostergeSabit.INDICATOR_MAXIMUM: Max = v; return true;
                // mod is the level index; negatives clamp to 0.
                case GostergeSabit.INDICATOR_LEVELVALUE: SeviyeYaz(Math.Max(0, mod), v); return true;
                default: return false;
            }
        }

        public void Yerlestir()
        {
            // Language 4 path: plot i reads buffer i alone, and CizimSayisi is not used.
            if (Language == 4)
            {
                // Falls back to the highest bound index plus one: buffers bound at 0 and 3 give 4
                // plots; plots past the count are removed below.
                int say = TamponSayisi >= 0 ? TamponSayisi
                    : (Tamponlar.Count == 0 ? 0 : Tamponlar.Keys.Max() + 1);
                for (int i = 0; i < say; i++)
                    Cizim(i).Tampon = new[] { i };
                while (Cizimler.Count > say) Cizimler.RemoveAt(Cizimler.Count - 1);

                // In the chart window, adjacent DRAW_HISTOGRAM pairs merge: {HIST, HIST, HIST}
                // becomes {HISTOGRAM2 reading 0 and 1, -1, HIST reading 2}; -1 makes Hazirla skip
                // the second plot, and i++ stops it pairing again.
                if (!AltPencere)
                    for (int i = 0; i + 1 < Cizimler.Count; i++)
                        if (Cizimler[i].DrawType == GostergeSabit.DRAW_HISTOGRAM && Cizimler[i + 1].DrawType == GostergeSabit.DRAW_HISTOGRAM)
                        {
                            Cizimler[i].DrawType = GostergeSabit.DRAW_HISTOGRAM2;
                            Cizimler[i].Tampon = new[] { i, i + 1 };
                            Cizimler[i + 1].DrawType = -1;
                            i++;
                        }
                return;
            }
            // Language 0 leaves every plot's buffer list untouched.
            if (Language == 0) return;
            int cizimSayisi = CizimSayisi >= 0 ? CizimSayisi : Cizimler.Count;
            // Calculation buffers are skipped and the rest are dealt out in index order: buffers
            // 0..4 with 2 as calculation, plots DRAW_COLOR_LINE then DRAW_FILLING, get {0,1} and
            // {3,4}.
            var sira = Tamponlar.Where(kv => kv.Value.Tur != INDICATOR_CALCULATIONS)
                .Select(kv => kv.Key).ToList();
            int p = 0;
            for (int i = 0; i < cizimSayisi; i++)
            {
                var c = Cizim(i);
                int n = GostergeSabit.VeriSayisi(c.DrawType) + (GostergeSabit.Renkli(c.DrawType) ? 1 : 0);
                var liste = new List<int>();
                // Once buffers run out, later plots get shorter or empty lists.
                for (int k = 0; k < n && p < sira.Count; k++) liste.Add(sira[p++]);
                c.Tampon = liste.ToArray();
            }
            while (Cizimler.Count > cizimSayisi) Cizimler.RemoveAt(Cizimler.Count - 1);
        }

        /// <summary>
        /// Needs Yerlestir first; with empty Tampon lists every buffer gets the fallback fill.
        /// </summary>
        public void Hazirla(int n, bool hepsi)
        {
            // Only the first VeriSayisi entries of each live plot count, so colour index buffers
            // are left out; a buffer shared by two plots takes the later plot's EmptyValue.
            var ac = new Dictionary<int, double>();
            foreach (var c in Cizimler)
                if (c.DrawType >= 0)
                {
                    int v = GostergeSabit.VeriSayisi(c.DrawType);
                    for (int k = 0; k < c.Tampon.Length && k < v; k++) ac[c.Tampon[k]] = c.EmptyValue;
                }
            double bos;
            // Other buffers get VarsayilanBos when they are INDICATOR_DATA under Language 4, else
            // 0; every bound buffer is passed to Boyutla with n and hepsi.
            foreach (var k in Tamponlar)
                k.Value.Dizi.Boyutla(n, ac.TryGetValue(k.Key, out bos)
                    ? bos : (k.Value.Tur == GostergeSabit.INDICATOR_DATA && Language == 4 ? VarsayilanBos : 0), hepsi);
        }
    }

    internal static class OzelKopru
    {
        /// <summary>
        /// While null, Bagla returns null.
        /// </summary>
        internal static Func<IExpertHost, string, object[], Func<int, double[]>> Saglayici;

        internal static Func<int, double[]> Bagla(IExpertHost h, string ad, object[] girdiler)
        {
            var s = Saglayici;
            if (s == null || h == null) return null;
            // A null girdiler is passed on as an empty array.
            try { return s(h, ad, girdiler ?? new object[0]); }
            catch (Exception e)
            {
                // Messages starting with "#coz:" reach the caller; any other failure is logged
                // under "hata" and yields null, and a failure while logging is swallowed.
                if ((e.Message ?? "").StartsWith("#coz:")) throw;
                try { h.Log("iCustom '" + ad + "': " + e.Message, "hata"); } catch { }
                return null;
            }
        }
    }


    /// <summary>
    /// Hooks do nothing by default and OnInit returns INIT_SUCCEEDED; Host stays null until Bagla
    /// runs.
    /// </summary>
    public abstract class ExpertBase
    {
        protected IExpertHost Host { get { return host; } }

        private IExpertHost host;

        public virtual void OnChartEvent(int id, long lparam, double dparam, string sparam)
        {
        }

        /// <summary>
        /// Overrides must call this base method, or Host stays null.
        /// </summary>
        internal virtual void Bagla(IExpertHost h)
        {
            host = h;
        }

        public const int INIT_SUCCEEDED = 0;
        public const int INIT_FAILED = 1;
        public const int INIT_PARAMETERS_INCORRECT = 2;
        public const int REASON_PROGRAM = 0;
        public const int REASON_REMOVE = 1;
        public const int REASON_RECOMPILE = 2;
        public const int REASON_CHARTCHANGE = 3;
        public const int REASON_CHARTCLOSE = 4;
        public const int REASON_PARAMETERS = 5;
        public const int REASON_ACCOUNT = 6;
        public const int REASON_TEMPLATE = 7;
        public const int REASON_INITFAILED = 8;
        public const int REASON_CLOSE = 9;
        public virtual int OnInit() { return INIT_SUCCEEDED; }
        public virtual void OnDeinit(int reason) { }
        public virtual void OnTick() { }
        public virtual void OnTimer() { }
        public virtual void OnTrade() { }
        public virtual void OnStart() { }

        public const int TRADE_RETCODE_DONE = 10009;
        public const int TRADE_RETCODE_REJECT = 10006;
        public const int TRADE_RETCODE_INVALID = 10013;
        public const int TRADE_RETCODE_INVALID_VOLUME = 10014;
        public const int TRADE_RETCODE_INVALID_STOPS = 10016;
        public const int TRADE_RETCODE_TRADE_DISABLED = 10017;
        public const int TRADE_RETCODE_MARKET_CLOSED = 10018;
        public const int TRADE_RETCODE_NO_MONEY = 10019;
        public const int TRADE_RETCODE_CLIENT_DISABLES_AT = 10027;
        public const int TRADE_RETCODE_SERVER_DISABLES_AT = 10026;
        public const int TRADE_RETCODE_TOO_MANY_REQUESTS = 10024;
        public const int TRADE_RETCODE_CONNECTION = 10031;
        public const int TRADE_RETCODE_ERROR = 10011;
    }
}
