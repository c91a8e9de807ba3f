/*
 * Builds a fixed catalog of chart indicators and computes their lines from a list of candles.
 * Catalog, FindInfo and GetInfo map the indicator key held in a GostergeAyar's Tur to an
 * IndicatorInfo. CreateSettings fills a new GostergeAyar with the defaults for a key, and
 * BuildLabel renders a short caption from the same fields. Calculate turns candles plus settings
 * into one double array per drawn line, using the shared helpers MovingAverage, Shift,
 * AverageTrueRange and the window extremes, with NaN marking each bar that has no value. A Tur
 * equal to the string from StringTable.GetString920 is routed to the CustomFactory and
 * CustomNameFactory delegates instead, and Calculate returns no lines for it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using ZalvaRa.Terminal;

namespace Charting
{
    /// <summary>
    /// Static and stateless except for the two factory delegates, which are process-wide and shared
    /// by every caller.
    /// </summary>
    public static class IndicatorCatalog
    {
        // Group names are the ones the Insert menu and the navigator list the groups under.
        static readonly string Trend = Resources.StringTable.GetString466(), Oscillators = Resources.StringTable.GetString467(),
            Volumes = Resources.StringTable.GetString468(), BillWilliams = Resources.StringTable.GetString469();

        /// <summary>
        /// One entry per built-in key, looked up by the exact key string stored in Tur. For every
        /// entry, the names array lists one name per array that Calculate adds for that key, in the
        /// same order: bb's Middle, Upper and Lower match middle, upper and lower, and pivot's
        /// seven names match levels[0] to levels[6]. Where the last two arguments are set, they
        /// match the range the formula produces, such as 0 and 100 for rsi and stoch, -100 and 0
        /// for wpr, and 0 and 1 for dem.
        /// </summary>
        public static readonly List<IndicatorInfo> Catalog = new List<IndicatorInfo>
        {
            new IndicatorInfo("ma", "Moving Average", Trend, false, new[] { "MA" }, null, null),
            new IndicatorInfo("bb", "Bollinger Bands", Trend, false, new[] { "Middle", "Upper", "Lower" }, null, null),
            new IndicatorInfo("env", "Envelopes", Trend, false, new[] { "Upper", "Lower" }, null, null),
            new IndicatorInfo("sar", "Parabolic SAR", Trend, false, new[] { "SAR" }, null, null),
            new IndicatorInfo("ichimoku", "Ichimoku Kinko Hyo", Trend, false, new[] { "Tenkan-sen", "Kijun-sen", "Senkou Span A", "Senkou Span B", "Chikou Span" }, null, null),
            new IndicatorInfo("atr", "Average True Range", Oscillators, true, new[] { "ATR" }, null, null),
            new IndicatorInfo("cci", "Commodity Channel Index", Oscillators, true, new[] { "CCI" }, null, null),
            new IndicatorInfo("macd", "MACD", Oscillators, true, new[] { "MACD", "Signal" }, null, null),
            new IndicatorInfo("mom", "Momentum", Oscillators, true, new[] { "Momentum" }, null, null),
            new IndicatorInfo("rsi", "Relative Strength Index", Oscillators, true, new[] { "RSI" }, 0.0, 100.0),
            new IndicatorInfo("stoch", "Stochastic Oscillator", Oscillators, true, new[] { "Main", "Signal" }, 0.0, 100.0),
            new IndicatorInfo("wpr", "Williams' Percent Range", Oscillators, true, new[] { "%R" }, -100.0, 0.0),
            new IndicatorInfo("vol", "Volumes", Volumes, true, new[] { "Volumes" }, 0.0, null),
            new IndicatorInfo("ao", "Awesome Oscillator", BillWilliams, true, new[] { "AO" }, null, null),
            new IndicatorInfo("ama", "Adaptive Moving Average", Trend, false, new[] { "AMA" }, null, null),
            new IndicatorInfo("dema", "Double Exponential Moving Average", Trend, false, new[] { "DEMA" }, null, null),
            new IndicatorInfo("tema", "Triple Exponential Moving Average", Trend, false, new[] { "TEMA" }, null, null),
            new IndicatorInfo("frama", "Fractal Adaptive Moving Average", Trend, false, new[] { "FRAMA" }, null, null),
            new IndicatorInfo("vidya", "Variable Index Dynamic Average", Trend, false, new[] { "VIDYA" }, null, null),
            new IndicatorInfo("adx", "Average Directional Movement Index", Trend, true, new[] { "ADX", "+DI", "-DI" }, 0.0, null),
            new IndicatorInfo("adxw", "Average Directional Movement Index Wilder", Trend, true, new[] { "ADX", "+DI", "-DI" }, 0.0, null),
            new IndicatorInfo("stddev", "Standard Deviation", Trend, true, new[] { "StdDev" }, 0.0, null),
            new IndicatorInfo("bears", "Bears Power", Oscillators, true, new[] { "Bears" }, null, null),
            new IndicatorInfo("bulls", "Bulls Power", Oscillators, true, new[] { "Bulls" }, null, null),
            new IndicatorInfo("cho", "Chaikin Oscillator", Oscillators, true, new[] { "Chaikin" }, null, null),
            new IndicatorInfo("dem", "DeMarker", Oscillators, true, new[] { "DeMarker" }, 0.0, 1.0),
            new IndicatorInfo("force", "Force Index", Oscillators, true, new[] { "Force" }, null, null),
            new IndicatorInfo("osma", "Moving Average of Oscillator", Oscillators, true, new[] { "OsMA" }, null, null),
            new IndicatorInfo("rvi", "Relative Vigor Index", Oscillators, true, new[] { "RVI", "Signal" }, null, null),
            new IndicatorInfo("trix", "Triple Exponential Average", Oscillators, true, new[] { "TRIX" }, null, null),
            new IndicatorInfo("ad", "Accumulation/Distribution", Volumes, true, new[] { "A/D" }, null, null),
            new IndicatorInfo("mfi", "Money Flow Index", Volumes, true, new[] { "MFI" }, 0.0, 100.0),
            new IndicatorInfo("obv", "On Balance Volume", Volumes, true, new[] { "OBV" }, null, null),
            new IndicatorInfo("ac", "Accelerator Oscillator", BillWilliams, true, new[] { "AC" }, null, null),
            new IndicatorInfo("alligator", "Alligator", BillWilliams, false, new[] { "Jaws", "Teeth", "Lips" }, null, null),
            new IndicatorInfo("fractals", "Fractals", BillWilliams, false, new[] { "Up", "Down" }, null, null),
            new IndicatorInfo("gator", "Gator Oscillator", BillWilliams, true, new[] { "Upper", "Lower" }, null, null),
            new IndicatorInfo("bwmfi", "Market Facilitation Index", BillWilliams, true, new[] { "MFI" }, 0.0, null),
            new IndicatorInfo("vwap", "VWAP", Volumes, false, new[] { "VWAP" }, null, null),
            new IndicatorInfo("supertrend", "SuperTrend", Trend, false, new[] { "Up", "Down" }, null, null),
            new IndicatorInfo("pivot", "Pivot Points (Standard)", Trend, false, new[] { "P", "R1", "S1", "R2", "S2", "R3", "S3" }, null, null),
            new IndicatorInfo("keltner", "Keltner Channels", Trend, false, new[] { "Middle", "Upper", "Lower" }, null, null),
            new IndicatorInfo("donchian", "Donchian Channels", Trend, false, new[] { "Middle", "Upper", "Lower" }, null, null),
            new IndicatorInfo("hma", "Hull Moving Average", Trend, false, new[] { "HMA" }, null, null)
        };
        
        /// <summary>
        /// Linear scan in list order, so if a key were duplicated, the earlier entry would win.
        /// </summary>
        public static IndicatorInfo FindInfo(string key)
        {
            foreach (IndicatorInfo info in Catalog)
            {
                // Plain string equality, so the match is ordinal and case-sensitive: "RSI" does
                // not find the rsi entry.
                if (info.Key == key)
                {
                    return info;
                }
            }
            // An unknown or null key never throws; it silently resolves to the first entry, the
            // Moving Average info, so callers cannot tell a miss from a real "ma".
            return Catalog[0];
        }

        /// <summary>
        /// Builds the IndicatorInfo for custom settings. When it is left null, GetInfo falls back
        /// to the catalog lookup for those settings as well.
        /// </summary>
        public static Func<GostergeAyar, IndicatorInfo> CustomFactory;

        /// <summary>
        /// Dispatch order matters: the custom check runs first, so a custom Tur reaches FindInfo
        /// only when no factory is registered. Null settings are treated as "ma".
        /// </summary>
        public static IndicatorInfo GetInfo(GostergeAyar settings)
        {
            if (settings != null && settings.Tur == Resources.StringTable.GetString920() && CustomFactory != null)
            {
                return CustomFactory(settings);
            }
            return FindInfo(settings != null ? settings.Tur : "ma");
        }

        /// <summary>
        /// Uses the same test as GetInfo, BuildLabel and Calculate, so all four agree on which
        /// settings are custom.
        /// </summary>
        public static bool IsCustom(GostergeAyar settings)
        {
            return settings != null && settings.Tur == Resources.StringTable.GetString920();
        }

        /// <summary>
        /// Supplies the caption for custom settings. When it is null, BuildLabel falls back to the
        /// file name in Dosya.
        /// </summary>
        public static Func<GostergeAyar, string> CustomNameFactory;

        /// <summary>
        /// Only the fields listed under a key are assigned. Everything else keeps the value
        /// GostergeAyar's own initializer gives it, for example Fiyat and Yontem for most keys and
        /// Kaydirma for all of them. Any type with no case, including a custom one, comes back with
        /// only Tur set.
        /// </summary>
        public static GostergeAyar CreateSettings(string type)
        {
            GostergeAyar settings = new GostergeAyar { Tur = type };
            switch (type)
            {
                case "ma":
                    settings.Periyot = 14;
                    settings.Renk = Color.Red.ToArgb();
                    break;
                case "bb":
                    settings.Periyot = 20;
                    settings.Sapma = 2.0;
                    settings.Renk = Color.LightSeaGreen.ToArgb();
                    break;
                case "env":
                    settings.Periyot = 14;
                    // Calculate divides Sapma by 100 for envelopes, so 0.10 means bands 0.1
                    // percent away from the average: an average of 1.2000 gives 1.2012 and 1.1988.
                    settings.Sapma = 0.10;
                    settings.Renk = Color.Blue.ToArgb();
                    settings.Renk2 = Color.Red.ToArgb();
                    break;
                case "sar":
                    settings.Adim = 0.02;
                    settings.Maks = 0.2;
                    settings.Renk = Color.Lime.ToArgb();
                    break;
                case "ichimoku":
                    settings.Periyot = 9;
                    settings.Periyot2 = 26;
                    settings.Periyot3 = 52;
                    settings.Renk = Color.Red.ToArgb();
                    settings.Renk2 = Color.Blue.ToArgb();
                    settings.Renk3 = Color.SandyBrown.ToArgb();
                    break;
                case "rsi":
                    settings.Periyot = 14;
                    settings.Renk = Color.DodgerBlue.ToArgb();
                    // Seviyeler holds the horizontal level values kept with the settings. Here
                    // they are two values inside the 0 to 100 range the rsi formula produces.
                    settings.Seviyeler = new[] { 30.0, 70.0 };
                    break;
                case "macd":
                    settings.Periyot = 12;
                    settings.Periyot2 = 26;
                    settings.Periyot3 = 9;
                    settings.Renk = Color.Silver.ToArgb();
                    settings.Renk2 = Color.Red.ToArgb();
                    break;
                // For stoch, Periyot is the high/low window, Periyot2 is the number of windows
                // summed into the main line, and Periyot3 is the signal average length. Yontem is
                // not set here, and any value other than "ema", "smma" or "lwma" makes the signal
                // a simple average.
                case "stoch":
                    settings.Periyot = 5;
                    settings.Periyot2 = 3;
                    settings.Periyot3 = 3;
                    settings.Renk = Color.LightSeaGreen.ToArgb();
                    settings.Renk2 = Color.Red.ToArgb();
                    settings.Seviyeler = new[] { 20.0, 80.0 };
                    break;
                case "atr":
                    settings.Periyot = 14;
                    settings.Renk = Color.DodgerBlue.ToArgb();
                    break;
                case "cci":
                    settings.Periyot = 14;
                    // cci is the only default that selects a non-close price; PriceOf turns
                    // "typical" into (H+L+C)/3.
                    settings.Fiyat = "typical";
                    settings.Renk = Color.LightSeaGreen.ToArgb();
                    settings.Seviyeler = new[] { -100.0, 100.0 };
                    break;
                case "mom":
                    settings.Periyot = 14;
                    settings.Renk = Color.DodgerBlue.ToArgb();
                    // Momentum is computed as a ratio times 100, so 100 is the level where the
                    // price equals the price Periyot bars back.
                    settings.Seviyeler = new[] { 100.0 };
                    break;
                case "wpr":
                    settings.Periyot = 14;
                    settings.Renk = Color.DodgerBlue.ToArgb();
                    // These lie inside the -100 to 0 range that the wpr formula yields.
                    settings.Seviyeler = new[] { -20.0, -80.0 };
                    break;
                case "vol":
                    settings.Renk = Color.Green.ToArgb();
                    settings.Renk2 = Color.Red.ToArgb();
                    break;
                case "ao":
                    settings.Renk = Color.Green.ToArgb();
                    settings.Renk2 = Color.Red.ToArgb();
                    break;
                // In ama, Periyot is the efficiency window, while Periyot2 and Periyot3 feed the
                // fast and slow smoothing constants.
                case "ama":
                    settings.Periyot = 9;
                    settings.Periyot2 = 2;
                    settings.Periyot3 = 30;
                    settings.Renk = Color.DodgerBlue.ToArgb();
                    break;
                case "dema":
                case "tema":
                    settings.Periyot = 14;
                    settings.Renk = Color.DodgerBlue.ToArgb();
                    break;
                case "frama":
                    settings.Periyot = 14;
                    settings.Renk = Color.DodgerBlue.ToArgb();
                    break;
                // The roles are reversed compared with ama: in Calculate, Periyot sets the
                // smoothing constant and Periyot2 is the window for the up/down change sums.
                case "vidya":
                    settings.Periyot = 12;
                    settings.Periyot2 = 9;
                    settings.Renk = Color.DodgerBlue.ToArgb();
                    break;
                // Both keys share this block, and Calculate runs identical code for them as well.
                // The three colors line up with the catalog's ADX, +DI and -DI names.
                case "adx":
                case "adxw":
                    settings.Periyot = 14;
                    settings.Renk = Color.LightSeaGreen.ToArgb();
                    settings.Renk2 = Color.YellowGreen.ToArgb();
                    settings.Renk3 = Color.Red.ToArgb();
                    break;
                case "stddev":
                    settings.Periyot = 20;
                    settings.Renk = Color.DodgerBlue.ToArgb();
                    break;
                case "bears":
                case "bulls":
                    settings.Periyot = 13;
                    settings.Renk = Color.Silver.ToArgb();
                    break;
                // For cho, Periyot and Periyot2 are the fast and slow averages of the accumulation
                // line, both taken with the method in Yontem.
                case "cho":
                    settings.Periyot = 3;
                    settings.Periyot2 = 10;
                    settings.Yontem = "ema";
                    settings.Renk = Color.LightSeaGreen.ToArgb();
                    break;
                case "dem":
                    settings.Periyot = 14;
                    settings.Renk = Color.DodgerBlue.ToArgb();
                    settings.Seviyeler = new[] { 0.3, 0.7 };
                    break;
                // For force, Yontem smooths the raw per-bar force values; "sma" makes it a plain
                // rolling mean.
                case "force":
                    settings.Periyot = 13;
                    settings.Yontem = "sma";
                    settings.Renk = Color.DodgerBlue.ToArgb();
                    settings.Seviyeler = new double[] { 0 };
                    break;
                case "osma":
                    settings.Periyot = 12;
                    settings.Periyot2 = 26;
                    settings.Periyot3 = 9;
                    settings.Renk = Color.Silver.ToArgb();
                    break;
                case "rvi":
                    settings.Periyot = 10;
                    settings.Renk = Color.LightSeaGreen.ToArgb();
                    settings.Renk2 = Color.Red.ToArgb();
                    break;
                case "trix":
                    settings.Periyot = 14;
                    settings.Renk = Color.DodgerBlue.ToArgb();
                    settings.Seviyeler = new double[] { 0 };
                    break;
                case "ad":
                case "obv":
                    settings.Renk = Color.LightSeaGreen.ToArgb();
                    break;
                case "mfi":
                    settings.Periyot = 14;
                    settings.Renk = Color.DodgerBlue.ToArgb();
                    settings.Seviyeler = new[] { 20.0, 80.0 };
                    break;
                case "ac":
                    settings.Renk = Color.Green.ToArgb();
                    settings.Renk2 = Color.Red.ToArgb();
                    break;
                // Only the three average lengths are configurable. Calculate shifts the three
                // lines forward by fixed offsets of 8, 5 and 3 bars, whatever Kaydirma holds.
                case "alligator":
                    settings.Periyot = 13;
                    settings.Periyot2 = 8;
                    settings.Periyot3 = 5;
                    settings.Yontem = "smma";
                    settings.Renk = Color.Blue.ToArgb();
                    settings.Renk2 = Color.Red.ToArgb();
                    settings.Renk3 = Color.Lime.ToArgb();
                    break;
                case "fractals":
                    settings.Renk = Color.Gray.ToArgb();
                    break;
                // No Yontem is set, and none is needed: Calculate always uses "smma" for alligator
                // and gator.
                case "gator":
                    settings.Periyot = 13;
                    settings.Periyot2 = 8;
                    settings.Periyot3 = 5;
                    settings.Renk = Color.Green.ToArgb();
                    settings.Renk2 = Color.Red.ToArgb();
                    break;
                case "bwmfi":
                    settings.Renk = Color.Lime.ToArgb();
                    settings.Renk2 = Color.Blue.ToArgb();
                    break;
                case "vwap":
                    settings.Renk = Color.Orange.ToArgb();
                    break;
                // For supertrend, Periyot is the average-true-range length and Sapma multiplies it
                // to set the band width.
                case "supertrend":
                    settings.Periyot = 10;
                    settings.Sapma = 3.0;
                    settings.Renk = Color.FromArgb(38, 166, 91).ToArgb();
                    settings.Renk2 = Color.FromArgb(222, 58, 58).ToArgb();
                    break;
                case "pivot":
                    settings.Renk = Color.Gold.ToArgb();
                    settings.Renk2 = Color.FromArgb(222, 58, 58).ToArgb();
                    settings.Renk3 = Color.FromArgb(38, 166, 91).ToArgb();
                    break;
                // For keltner, Periyot is the EMA length of the middle line, Periyot2 is the
                // average-true-range length, and Sapma is the band multiplier.
                case "keltner":
                    settings.Periyot = 20;
                    settings.Periyot2 = 10;
                    settings.Sapma = 2.0;
                    settings.Renk = Color.DodgerBlue.ToArgb();
                    settings.Renk2 = Color.DodgerBlue.ToArgb();
                    settings.Renk3 = Color.DodgerBlue.ToArgb();
                    break;
                case "donchian":
                    settings.Periyot = 20;
                    settings.Renk = Color.Orange.ToArgb();
                    settings.Renk2 = Color.DodgerBlue.ToArgb();
                    settings.Renk3 = Color.DodgerBlue.ToArgb();
                    break;
                case "hma":
                    settings.Periyot = 9;
                    settings.Renk = Color.Magenta.ToArgb();
                    break;
            }
            // A new instance is returned on every call, so callers can change it freely.
            return settings;
        }

        /// <summary>
        /// Builds the caption from the current field values rather than from the catalog name.
        /// Doubles are formatted with the invariant culture, so the decimal separator is always
        /// '.': the bb defaults give "Bands(20,2)" and the sar defaults give "SAR(0.02,0.2)".
        /// </summary>
        public static string BuildLabel(GostergeAyar settings)
        {
            if (settings.Tur == Resources.StringTable.GetString920())
            {
                // Without a name factory the label is the file name of Dosya without its
                // extension, for example "trend.ex5" becomes "trend". A null Dosya shows as "?".
                return CustomNameFactory != null ? CustomNameFactory(settings) : Path.GetFileNameWithoutExtension(settings.Dosya ?? "?");
            }
            switch (settings.Tur)
            {
                case "ma":
                    // The method is appended only when it differs from "sma": MA with Periyot 14
                    // and Yontem "ema" gives "MA(14,EMA)", while with "sma" it gives "MA(14)".
                    return "MA(" + settings.Periyot + (settings.Yontem == "sma" ? "" : "," + settings.Yontem.ToUpperInvariant()) + ")";
                case "bb":
                    return "Bands(" + settings.Periyot + "," + settings.Sapma.ToString(CultureInfo.InvariantCulture) + ")";
                case "env":
                    return "Envelopes(" + settings.Periyot + "," + settings.Sapma.ToString(CultureInfo.InvariantCulture) + ")";
                case "sar":
                    return "SAR(" + settings.Adim.ToString(CultureInfo.InvariantCulture) + "," + settings.Maks.ToString(CultureInfo.InvariantCulture) + ")";
                case "ichimoku":
                    return "Ichimoku(" + settings.Periyot + "," + settings.Periyot2 + "," + settings.Periyot3 + ")";
                case "macd":
                    return "MACD(" + settings.Periyot + "," + settings.Periyot2 + "," + settings.Periyot3 + ")";
                case "stoch":
                    return "Stoch(" + settings.Periyot + "," + settings.Periyot2 + "," + settings.Periyot3 + ")";
                case "vol":
                    return "Volumes";
                case "ao":
                    return "AO";
                case "ac":
                    return "AC";
                case "ad":
                    return "A/D";
                case "obv":
                    return "OBV";
                case "bwmfi":
                    return "BW MFI";
                case "fractals":
                    return "Fractals";
                case "alligator":
                    return "Alligator(" + settings.Periyot + "," + settings.Periyot2 + "," + settings.Periyot3 + ")";
                case "gator":
                    return "Gator(" + settings.Periyot + "," + settings.Periyot2 + "," + settings.Periyot3 + ")";
                case "ama":
                    return "AMA(" + settings.Periyot + "," + settings.Periyot2 + "," + settings.Periyot3 + ")";
                case "vidya":
                    return "VIDYA(" + settings.Periyot + "," + settings.Periyot2 + ")";
                case "cho":
                    return "CHO(" + settings.Periyot + "," + settings.Periyot2 + ")";
                case "osma":
                    return "OsMA(" + settings.Periyot + "," + settings.Periyot2 + "," + settings.Periyot3 + ")";
                case "vwap":
                    return "VWAP";
                case "supertrend":
                    return "SuperTrend(" + settings.Periyot + "," + settings.Sapma.ToString(CultureInfo.InvariantCulture) + ")";
                case "pivot":
                    return "Pivot";
                case "keltner":
                    return "Keltner(" + settings.Periyot + "," + settings.Periyot2 + "," + settings.Sapma.ToString(CultureInfo.InvariantCulture) + ")";
                case "donchian":
                    return "Donchian(" + settings.Periyot + ")";
                case "hma":
                    return "HMA(" + settings.Periyot + ")";
                default:
                    // Catches every key without its own case, such as rsi, atr, dem or mfi. Tur is
                    // upper-cased and followed by Periyot, so rsi with 14 gives "RSI(14)", and
                    // volume-only keys such as ad would show their unused Periyot.
                    return settings.Tur.ToUpperInvariant() + "(" + settings.Periyot + ")";
            }
        }

        /// <summary>
        /// Maps the Fiyat string to one number per candle. Any string without a case, null
        /// included, selects C. For example, with H 12, L 8 and C 11, "median" gives 10, "typical"
        /// gives 10.333 and "weighted" gives 10.5.
        /// </summary>
        private static double PriceOf(Candle candle, string priceType)
        {
            switch (priceType)
            {
                case "open":
                    return candle.O;
                case "high":
                    return candle.H;
                case "low":
                    return candle.L;
                case "median":
                    return (candle.H + candle.L) / 2;
                case "typical":
                    return (candle.H + candle.L + candle.C) / 3;
                case "weighted":
                    return (candle.H + candle.L + 2 * candle.C) / 4;
                default:
                    return candle.C;
            }
        }

        /// <summary>
        /// Every computed line starts as all-NaN, and NaN is the only marker for a bar with no
        /// value. The rest of the code tests for it with double.IsNaN, because NaN never compares
        /// equal to itself.
        /// </summary>
        private static double[] NaNArray(int length)
        {
            double[] values = new double[length];
            for (int i = 0; i < length; i++)
            {
                values[i] = double.NaN;
            }
            return values;
        }

        /// <summary>
        /// Returns an array the same length as values, with NaN where no average exists yet. "ema",
        /// "smma" and "lwma" have their own branches; any other method string, null included, gets
        /// the simple rolling mean. Callers such as dema, tema and trix chain this on its own
        /// output, which works because NaN inputs are handled in each branch.
        /// </summary>
        public static double[] MovingAverage(double[] values, int period, string method)
        {
            int length = values.Length;
            double[] averages = NaNArray(length);
            // Zero or negative periods yield an all-NaN line instead of dividing by zero.
            if (period < 1)
            {
                return averages;
            }
            // Recursive averages. The seed is the plain mean of the first period non-NaN inputs.
            // After that, each non-NaN input moves the average toward itself by alpha. NaN inputs
            // are skipped: their output stays NaN and the average carries over the gap unchanged.
            if (method == "ema" || method == "smma")
            {
                // For period 14, "ema" uses 2/15 (about 0.133) and "smma" uses 1/14 (about 0.071),
                // so smma reacts more slowly.
                double alpha = method == "ema" ? 2.0 / (period + 1) : 1.0 / period;
                double average = double.NaN;
                int seen = 0;
                double seedSum = 0;
                for (int i = 0; i < length; i++)
                {
                    if (double.IsNaN(values[i]))
                    {
                        continue;
                    }
                    // The average stays NaN until the seed is complete, so this branch runs only
                    // for the first period valid inputs. Trace for [2,4,6,8], period 2, "ema": the
                    // seed at index 1 is 3, then 3+2/3*(6-3)=5 and 5+2/3*(8-5)=7, giving
                    // [NaN,3,5,7].
                    if (double.IsNaN(average))
                    {
                        seedSum += values[i];
                        if (++seen == period)
                        {
                            average = seedSum / period;
                            averages[i] = average;
                        }
                    }
                    else
                    {
                        average += alpha * (values[i] - average);
                        averages[i] = average;
                    }
                }
                return averages;
            }
            // Linear weights: the newest value gets weight period, the oldest gets 1. A window
            // containing any NaN leaves that output NaN. Outputs start at index period-1, and if
            // period exceeds the length, nothing is filled.
            if (method == "lwma")
            {
                // This is the sum 1+2+...+period; for period 3 it is 6. The window [1,2,3] then
                // gives (3*3+2*2+1*1)/6 = 14/6 ≈ 2.333.
                double weightSum = period * (period + 1) / 2.0;
                for (int i = period - 1; i < length; i++)
                {
                    double weighted = 0;
                    bool hasGap = false;
                    for (int k = 0; k < period; k++)
                    {
                        double value = values[i - k];
                        if (double.IsNaN(value))
                        {
                            hasGap = true;
                            break;
                        }
                        weighted += value * (period - k);
                    }
                    if (!hasGap)
                    {
                        averages[i] = weighted / weightSum;
                    }
                }
                return averages;
            }
            // Rolling-sum branch. A NaN input restarts the window, so an average appears only
            // after period consecutive valid values. Trace for [1,2,3,NaN,5,6] with period 2:
            // [NaN,1.5,2.5,NaN,NaN,5.5].
            double runningSum = 0;
            int filled = 0;
            for (int i = 0; i < length; i++)
            {
                if (double.IsNaN(values[i]))
                {
                    runningSum = 0;
                    filled = 0;
                    continue;
                }
                runningSum += values[i];
                filled++;
                // This runs only once period+1 consecutive valid values are in the sum, so
                // values[i - period] is always inside the current gap-free run and is never a NaN
                // that was reset away.
                if (filled > period)
                {
                    runningSum -= values[i - period];
                    filled = period;
                }
                if (filled == period)
                {
                    averages[i] = runningSum / period;
                }
            }
            return averages;
        }

        /// <summary>
        /// A positive offset moves each value offset bars later and a negative offset moves it
        /// earlier. Values pushed past either end are dropped, and the vacated bars become NaN.
        /// </summary>
        private static double[] Shift(double[] values, int offset)
        {
            if (offset == 0)
            {
                // With no offset, the input array itself is returned rather than a copy, so the
                // caller's array and the result are the same object.
                return values;
            }
            double[] shifted = NaNArray(values.Length);
            for (int i = 0; i < values.Length; i++)
            {
                int target = i + offset;
                if (target >= 0 && target < values.Length)
                {
                    shifted[target] = values[i];
                }
            }
            return shifted;
        }

        /// <summary>
        /// Difference of 5- and 34-bar simple averages of (H+L)/2. The first value appears at index
        /// 33, once the slow average exists; a list shorter than 34 candles yields all NaN.
        /// </summary>
        private static double[] AwesomeOscillator(List<Candle> candles)
        {
            int count = candles.Count;
            double[] medians = new double[count];
            int i;
            for (i = 0; i < count; i++)
            {
                medians[i] = (candles[i].H + candles[i].L) / 2;
            }
            double[] fast = MovingAverage(medians, 5, "sma");
            double[] slow = MovingAverage(medians, 34, "sma");
            double[] values = NaNArray(count);
            for (int k = 0; k < count; k++)
            {
                if (!double.IsNaN(fast[k]) && !double.IsNaN(slow[k]))
                {
                    values[k] = fast[k] - slow[k];
                }
            }
            return values;
        }

        /// <summary>
        /// A running total that is never NaN and starts at bar 0. Each bar adds V times a
        /// multiplier between -1 and 1. Trace: H 10, L 0, C 8 and V 100 give (8-0-(10-8))/10 = 0.6,
        /// which adds 60.
        /// </summary>
        private static double[] AccumulationDistribution(List<Candle> candles)
        {
            int count = candles.Count;
            double[] values = new double[count];
            for (int i = 0; i < count; i++)
            {
                double high = candles[i].H;
                double low = candles[i].L;
                double close = candles[i].C;
                // A bar with H equal to L contributes nothing instead of dividing by zero.
                double multiplier = high == low ? 0 : ((close - low) - (high - close)) / (high - low);
                values[i] = (i > 0 ? values[i - 1] : 0) + multiplier * candles[i].V;
            }
            return values;
        }

        /// <summary>
        /// Unlike the "atr" case in Calculate, which takes a simple average of true ranges, this
        /// uses the recursive form (previous*(period-1)+new)/period. The first value sits at index
        /// period-1. Trace for period 3 with ranges 2, 4, 6, then 1: 4 at index 2, then (4*2+1)/3 =
        /// 3.
        /// </summary>
        public static double[] AverageTrueRange(List<Candle> candles, int period)
        {
            int count = candles.Count;
            double[] values = NaNArray(count);
            if (period < 1)
            {
                return values;
            }
            double sum = 0;
            double average = double.NaN;
            for (int i = 0; i < count; i++)
            {
                // The first bar has no previous C, so its range is H-L. Later bars widen the range
                // to include the previous C.
                double trueRange = i == 0 ? (candles[i].H - candles[i].L) : Math.Max(candles[i].H, candles[i - 1].C) - Math.Min(candles[i].L, candles[i - 1].C);
                if (i < period)
                {
                    sum += trueRange;
                    if (i == period - 1)
                    {
                        average = sum / period;
                        values[i] = average;
                    }
                }
                else
                {
                    average = (average * (period - 1) + trueRange) / period;
                    values[i] = average;
                }
            }
            return values;
        }

        /// <summary>
        /// Window of up to length bars ending at index, clipped at bar 0 so early bars use a
        /// shorter window. A length of zero or less leaves the loop empty and returns
        /// double.MinValue.
        /// </summary>
        private static double HighestHigh(List<Candle> candles, int index, int length)
        {
            double highest = double.MinValue;
            for (int i = Math.Max(0, index - length + 1); i <= index; i++)
            {
                highest = Math.Max(highest, candles[i].H);
            }
            return highest;
        }

        /// <summary>
        /// Mirror of HighestHigh. It returns double.MaxValue when the window is empty.
        /// </summary>
        private static double LowestLow(List<Candle> candles, int index, int length)
        {
            double lowest = double.MaxValue;
            for (int i = Math.Max(0, index - length + 1); i <= index; i++)
            {
                lowest = Math.Min(lowest, candles[i].L);
            }
            return lowest;
        }

        /// <summary>
        /// Returns the lines for one indicator, each an array of candles.Count values with NaN
        /// where undefined. The price series is built once from Fiyat, and the switch adds lines in
        /// the same order as the names in the key's catalog entry. Keys without a case, like custom
        /// settings, produce an empty list.
        /// </summary>
        public static List<double[]> Calculate(List<Candle> candles, GostergeAyar settings)
        {
            int count = candles.Count;
            List<double[]> lines = new List<double[]>();
            if (settings.Tur == Resources.StringTable.GetString920())
            {
                return lines;
            }
            // Indicators that work from the candle fields directly ignore this array, so Fiyat
            // only affects the keys that read prices.
            double[] prices = new double[count];
            int priceIndex;
            for (priceIndex = 0; priceIndex < count; priceIndex++)
            {
                prices[priceIndex] = PriceOf(candles[priceIndex], settings.Fiyat);
            }
            switch (settings.Tur)
            {
                case "ma":
                    // Kaydirma shifts the finished average: 2 moves each value two bars to the
                    // right and leaves the first two bars NaN.
                    lines.Add(Shift(MovingAverage(prices, settings.Periyot, settings.Yontem), settings.Kaydirma));
                    break;
                case "bb":
                {
                    // The middle line is always a simple average here, whatever Yontem holds.
                    // Bands sit Sapma population standard deviations from it.
                    double[] middle = MovingAverage(prices, settings.Periyot, "sma");
                    double[] upper = NaNArray(count);
                    double[] lower = NaNArray(count);
                    for (int i = settings.Periyot - 1; i < count; i++)
                    {
                        if (double.IsNaN(middle[i]))
                        {
                            continue;
                        }
                        double sumSquares = 0;
                        for (int k = 0; k < settings.Periyot; k++)
                        {
                            double diff = prices[i - k] - middle[i];
                            sumSquares += diff * diff;
                        }
                        // Divides by Periyot, not Periyot-1. For the window [1,2,3] the mean is 2
                        // and the deviation is sqrt(2/3) ≈ 0.816, so Sapma 2 gives bands at 3.633
                        // and 0.367.
                        double deviation = Math.Sqrt(sumSquares / settings.Periyot);
                        upper[i] = middle[i] + settings.Sapma * deviation;
                        lower[i] = middle[i] - settings.Sapma * deviation;
                    }
                    lines.Add(middle);
                    lines.Add(upper);
                    lines.Add(lower);
                    break;
                }
                case "env":
                {
                    // The average is shifted before the bands are derived, so both bands move by
                    // Kaydirma too. Only the two bands are output, and the average itself is not
                    // drawn.
                    double[] average = Shift(MovingAverage(prices, settings.Periyot, settings.Yontem), settings.Kaydirma);
                    double[] upper = NaNArray(count);
                    double[] lower = NaNArray(count);
                    for (int i = 0; i < count; i++)
                    {
                        if (double.IsNaN(average[i]))
                        {
                            continue;
                        }
                        upper[i] = average[i] * (1 + settings.Sapma / 100);
                        lower[i] = average[i] * (1 - settings.Sapma / 100);
                    }
                    lines.Add(upper);
                    lines.Add(lower);
                    break;
                }
                case "sar":
                {
                    double[] sarValues = NaNArray(count);
                    // With fewer than two candles there is no direction to start from, so a single
                    // all-NaN line is returned to keep the line count at one.
                    if (count < 2)
                    {
                        lines.Add(sarValues);
                        break;
                    }
                    // The starting direction comes from the first two closes. The stop begins at
                    // candle 0's opposite extreme, and index 0 stays NaN.
                    bool rising = candles[1].C >= candles[0].C;
                    double acceleration = settings.Adim;
                    double extreme = rising ? candles[0].H : candles[0].L;
                    double sar = rising ? candles[0].L : candles[0].H;
                    for (int i = 1; i < count; i++)
                    {
                        // Each bar moves the stop toward the extreme by the current acceleration.
                        // Acceleration starts at Adim and grows by Adim each time a new extreme is
                        // set, capped at Maks: 0.02, 0.04 and so on, up to 0.2 with the defaults.
                        sar += acceleration * (extreme - sar);
                        if (rising)
                        {
                            // In a rise, the stop may not exceed the lows of the previous two
                            // bars; on bar 1 only bar 0 exists, so its low is used twice.
                            sar = Math.Min(sar, Math.Min(candles[i - 1].L, i > 1 ? candles[i - 2].L : candles[i - 1].L));
                            // On a break the direction flips, the stop jumps to the old extreme,
                            // and the tracking restarts from this bar with acceleration reset to
                            // Adim.
                            if (candles[i].L < sar)
                            {
                                rising = false;
                                sar = extreme;
                                extreme = candles[i].L;
                                acceleration = settings.Adim;
                            }
                            else if (candles[i].H > extreme)
                            {
                                // A new high in a rise becomes the extreme, and only a new extreme
                                // raises the acceleration.
                                extreme = candles[i].H;
                                acceleration = Math.Min(settings.Maks, acceleration + settings.Adim);
                            }
                        }
                        else
                        {
                            sar = Math.Max(sar, Math.Max(candles[i - 1].H, i > 1 ? candles[i - 2].H : candles[i - 1].H));
                            if (candles[i].H > sar)
                            {
                                rising = true;
                                sar = extreme;
                                extreme = candles[i].H;
                                acceleration = settings.Adim;
                            }
                            else if (candles[i].L < extreme)
                            {
                                extreme = candles[i].L;
                                acceleration = Math.Min(settings.Maks, acceleration + settings.Adim);
                            }
                        }
                        sarValues[i] = sar;
                    }
                    lines.Add(sarValues);
                    break;
                }
                case "ichimoku":
                {
                    // All five lines are computed at their own bar, with no forward displacement
                    // of the spans. Each line starts once its window fits: tenkan at Periyot-1,
                    // kijun at Periyot2-1 and spanB at Periyot3-1.
                    double[] tenkan = NaNArray(count);
                    double[] kijun = NaNArray(count);
                    double[] spanA = NaNArray(count);
                    double[] spanB = NaNArray(count);
                    double[] chikou = NaNArray(count);
                    for (int i = 0; i < count; i++)
                    {
                        if (i >= settings.Periyot - 1)
                        {
                            tenkan[i] = (HighestHigh(candles, i, settings.Periyot) + LowestLow(candles, i, settings.Periyot)) / 2;
                        }
                        if (i >= settings.Periyot2 - 1)
                        {
                            kijun[i] = (HighestHigh(candles, i, settings.Periyot2) + LowestLow(candles, i, settings.Periyot2)) / 2;
                        }
                        // spanA exists only where both tenkan and kijun exist, so with the
                        // defaults it starts at index 25.
                        if (!double.IsNaN(tenkan[i]) && !double.IsNaN(kijun[i]))
                        {
                            spanA[i] = (tenkan[i] + kijun[i]) / 2;
                        }
                        if (i >= settings.Periyot3 - 1)
                        {
                            spanB[i] = (HighestHigh(candles, i, settings.Periyot3) + LowestLow(candles, i, settings.Periyot3)) / 2;
                        }
                        // Each C is stored Periyot2 bars earlier, so the last Periyot2 entries of
                        // chikou stay NaN.
                        if (i - settings.Periyot2 >= 0)
                        {
                            chikou[i - settings.Periyot2] = candles[i].C;
                        }
                    }
                    lines.Add(tenkan);
                    lines.Add(kijun);
                    lines.Add(spanA);
                    lines.Add(spanB);
                    lines.Add(chikou);
                    break;
                }
                case "rsi":
                {
                    // Averages of gains and losses from one-bar price changes. They are seeded
                    // with the plain mean of the first Periyot changes, and the first value lands
                    // at index Periyot. Trace for period 2 with prices 10, 11, 10.5: gain 0.5,
                    // loss 0.25, ratio 2, value 100-100/3 ≈ 66.67.
                    double[] rsi = NaNArray(count);
                    double avgGain = 0;
                    double avgLoss = 0;
                    int period = settings.Periyot;
                    for (int i = 1; i < count; i++)
                    {
                        double change = prices[i] - prices[i - 1];
                        double gain = Math.Max(change, 0);
                        double loss = Math.Max(-change, 0);
                        if (i <= period)
                        {
                            avgGain += gain;
                            avgLoss += loss;
                            if (i == period)
                            {
                                avgGain /= period;
                                avgLoss /= period;
                                // No losses at all means the value is pinned to 100, avoiding a
                                // division by zero.
                                rsi[i] = avgLoss == 0 ? 100 : 100 - (100 / (1 + avgGain / avgLoss));
                            }
                        }
                        else
                        {
                            // After the seed, each average keeps (period-1)/period of its weight
                            // and takes the rest from the new change.
                            avgGain = (avgGain * (period - 1) + gain) / period;
                            avgLoss = (avgLoss * (period - 1) + loss) / period;
                            rsi[i] = avgLoss == 0 ? 100 : 100 - (100 / (1 + avgGain / avgLoss));
                        }
                    }
                    lines.Add(rsi);
                    break;
                }
                case "macd":
                {
                    // Both lines use EMAs. With the defaults 12, 26 and 9, the MACD line starts at
                    // index 25, where the slow average is seeded.
                    double[] fast = MovingAverage(prices, settings.Periyot, "ema");
                    double[] slow = MovingAverage(prices, settings.Periyot2, "ema");
                    double[] macd = NaNArray(count);
                    for (int i = 0; i < count; i++)
                    {
                        if (!double.IsNaN(fast[i]) && !double.IsNaN(slow[i]))
                        {
                            macd[i] = fast[i] - slow[i];
                        }
                    }
                    lines.Add(macd);
                    // The signal is a simple average of the MACD line. Its NaN-restart rule means
                    // it first appears Periyot3-1 bars after MACD: index 33 with the defaults.
                    lines.Add(MovingAverage(macd, settings.Periyot3, "sma"));
                    break;
                }
                case "stoch":
                {
                    double[] main = NaNArray(count);
                    // Start index leaves room for Periyot2 windows of Periyot bars each: 5 and 3
                    // give index 6.
                    for (int i = settings.Periyot - 1 + settings.Periyot2 - 1; i < count; i++)
                    {
                        double closeRange = 0;
                        double fullRange = 0;
                        for (int k = 0; k < settings.Periyot2; k++)
                        {
                            int index = i - k;
                            double highest = HighestHigh(candles, index, settings.Periyot);
                            double lowest = LowestLow(candles, index, settings.Periyot);
                            closeRange += candles[index].C - lowest;
                            fullRange += highest - lowest;
                        }
                        // Sums C minus the window low over Periyot2 windows and divides by the
                        // summed window ranges. If every window has zero range, the value is set
                        // to 100.
                        main[i] = fullRange == 0 ? 100 : closeRange / fullRange * 100;
                    }
                    lines.Add(main);
                    // The signal uses Yontem, so a null or unrecognized method gives a simple
                    // average. With Periyot3 3 it starts two bars after the main line.
                    lines.Add(MovingAverage(main, settings.Periyot3, settings.Yontem));
                    break;
                }
                case "atr":
                {
                    // Same true range as AverageTrueRange, but averaged with a plain rolling mean,
                    // so values start at index Periyot-1 and differ from the recursive version.
                    double[] trueRanges = new double[count];
                    for (int i = 0; i < count; i++)
                    {
                        trueRanges[i] = i == 0 ? (candles[i].H - candles[i].L) : Math.Max(candles[i].H, candles[i - 1].C) - Math.Min(candles[i].L, candles[i - 1].C);
                    }
                    lines.Add(MovingAverage(trueRanges, settings.Periyot, "sma"));
                    break;
                }
                case "cci":
                {
                    // The window average is always simple. meanDeviation becomes the mean absolute
                    // deviation times 0.015. Trace for the window [1,2,3]: average 2, deviation
                    // 2*0.015/3 = 0.01, value (3-2)/0.01 = 100.
                    double[] average = MovingAverage(prices, settings.Periyot, "sma");
                    double[] cci = NaNArray(count);
                    for (int i = settings.Periyot - 1; i < count; i++)
                    {
                        double meanDeviation = 0;
                        for (int k = 0; k < settings.Periyot; k++)
                        {
                            meanDeviation += Math.Abs(prices[i - k] - average[i]);
                        }
                        meanDeviation = meanDeviation * 0.015 / settings.Periyot;
                        // A flat window gives 0 instead of dividing by zero.
                        cci[i] = meanDeviation == 0 ? 0 : (prices[i] - average[i]) / meanDeviation;
                    }
                    lines.Add(cci);
                    break;
                }
                case "mom":
                {
                    double[] momentum = NaNArray(count);
                    // Ratio of the current price to the price Periyot bars back, times 100. A
                    // price of 110 against 100 gives 110.
                    for (int i = settings.Periyot; i < count; i++)
                    {
                        // Bars whose earlier price is zero stay NaN.
                        if (prices[i - settings.Periyot] != 0)
                        {
                            momentum[i] = prices[i] * 100 / prices[i - settings.Periyot];
                        }
                    }
                    lines.Add(momentum);
                    break;
                }
                case "wpr":
                {
                    double[] wpr = NaNArray(count);
                    for (int i = settings.Periyot - 1; i < count; i++)
                    {
                        double highest = HighestHigh(candles, i, settings.Periyot);
                        double lowest = LowestLow(candles, i, settings.Periyot);
                        // The result lies between -100 at the window low and 0 at the window high.
                        // Trace: high 10, low 0, C 8 gives -20, and a flat window gives 0.
                        wpr[i] = highest == lowest ? 0 : -(highest - candles[i].C) / (highest - lowest) * 100;
                    }
                    lines.Add(wpr);
                    break;
                }
                case "vol":
                {
                    // Raw V per bar, with no NaN entries and nothing averaged.
                    double[] volumes = new double[count];
                    for (int i = 0; i < count; i++)
                    {
                        volumes[i] = candles[i].V;
                    }
                    lines.Add(volumes);
                    break;
                }
                case "ao":
                    lines.Add(AwesomeOscillator(candles));
                    break;
                case "ac":
                {
                    // A 5-bar simple average of AO is subtracted from AO. Since AO starts at index
                    // 33, the first value is at index 37.
                    double[] ao = AwesomeOscillator(candles);
                    double[] aoAverage = MovingAverage(ao, 5, "sma");
                    double[] accelerator = NaNArray(count);
                    for (int i = 0; i < count; i++)
                    {
                        if (!double.IsNaN(ao[i]) && !double.IsNaN(aoAverage[i]))
                        {
                            accelerator[i] = ao[i] - aoAverage[i];
                        }
                    }
                    lines.Add(accelerator);
                    break;
                }
                case "ama":
                {
                    // Adaptive average. The efficiency over Periyot bars picks a smoothing
                    // constant between the fast and slow ones. Each period setting is clamped to
                    // at least 1.
                    double[] ama = NaNArray(count);
                    int period = Math.Max(1, settings.Periyot);
                    double fastAlpha = 2.0 / (Math.Max(1, settings.Periyot2) + 1);
                    double slowAlpha = 2.0 / (Math.Max(1, settings.Periyot3) + 1);
                    // Starts at index period because the loop reads prices[i - k - 1] back to
                    // prices[i - period].
                    for (int i = period; i < count; i++)
                    {
                        double volatility = 0;
                        for (int k = 0; k < period; k++)
                        {
                            volatility += Math.Abs(prices[i - k] - prices[i - k - 1]);
                        }
                        // The ratio of net move to total path is 1 for a straight move and near 0
                        // for choppy prices. A window with no movement at all counts as efficiency
                        // 1.
                        double efficiency = volatility == 0 ? 1 : Math.Abs(prices[i] - prices[i - period]) / volatility;
                        double smoothing = efficiency * (fastAlpha - slowAlpha) + slowAlpha;
                        // Squaring makes the response steep. With the defaults, efficiency 1 gives
                        // (2/3)^2 ≈ 0.444 and efficiency 0 gives (2/31)^2 ≈ 0.0042.
                        smoothing *= smoothing;
                        // The first value is the price itself, since ama[period-1] is still NaN.
                        // Later values move toward the price by smoothing.
                        ama[i] = double.IsNaN(ama[i - 1]) ? prices[i] : ama[i - 1] + smoothing * (prices[i] - ama[i - 1]);
                    }
                    lines.Add(Shift(ama, settings.Kaydirma));
                    break;
                }
                case "dema":
                {
                    // The second EMA seeds on the first EMA's valid values, so the first output is
                    // at index 2*(Periyot-1): 26 for 14.
                    double[] ema1 = MovingAverage(prices, settings.Periyot, "ema");
                    double[] ema2 = MovingAverage(ema1, settings.Periyot, "ema");
                    double[] dema = NaNArray(count);
                    for (int i = 0; i < count; i++)
                    {
                        if (!double.IsNaN(ema1[i]) && !double.IsNaN(ema2[i]))
                        {
                            dema[i] = 2 * ema1[i] - ema2[i];
                        }
                    }
                    lines.Add(Shift(dema, settings.Kaydirma));
                    break;
                }
                case "tema":
                {
                    // Each nested EMA seeds on the previous one's valid outputs, so triple
                    // smoothing first appears at index 3*(Periyot-1): 39 for 14.
                    double[] ema1 = MovingAverage(prices, settings.Periyot, "ema");
                    double[] ema2 = MovingAverage(ema1, settings.Periyot, "ema");
                    double[] ema3 = MovingAverage(ema2, settings.Periyot, "ema");
                    double[] tema = NaNArray(count);
                    for (int i = 0; i < count; i++)
                    {
                        // Checking ema3 alone is enough. An EMA output is non-NaN only where its
                        // input is, so a valid ema3 implies valid ema2 and ema1 at the same bar.
                        if (!double.IsNaN(ema3[i]))
                        {
                            tema[i] = 3 * ema1[i] - 3 * ema2[i] + ema3[i];
                        }
                    }
                    lines.Add(Shift(tema, settings.Kaydirma));
                    break;
                }
                case "frama":
                {
                    double[] frama = NaNArray(count);
                    // Periyot is rounded down to an even number, at least 2, so it splits into two
                    // equal halves: 15 becomes 14 with half 7, and 1 becomes 2 with half 1.
                    int period = Math.Max(2, settings.Periyot / 2 * 2);
                    int half = period / 2;
                    for (int i = period; i < count; i++)
                    {
                        // n1 covers the older half of the window and n2 the newer half, while n3
                        // spans both; each is the high-low range divided by its length.
                        double n1 = (HighestHigh(candles, i - half, half) - LowestLow(candles, i - half, half)) / half;
                        double n2 = (HighestHigh(candles, i, half) - LowestLow(candles, i, half)) / half;
                        double n3 = (HighestHigh(candles, i, period) - LowestLow(candles, i, period)) / period;
                        // If any range is zero, the dimension falls back to 1. When n1+n2 equals
                        // 2*n3, the log ratio is exactly 1.
                        double dimension = n1 > 0 && n2 > 0 && n3 > 0 ? (Math.Log(n1 + n2) - Math.Log(n3)) / Math.Log(2) : 1;
                        // The dimension sets alpha: 1 gives e^0 = 1, so the average follows price,
                        // and 2 gives about 0.0101, which is very slow. The clamps keep alpha
                        // within 0.01 to 1 for any other dimension.
                        double alpha = Math.Exp(-4.6 * (dimension - 1));
                        if (alpha < 0.01)
                        {
                            alpha = 0.01;
                        }
                        if (alpha > 1)
                        {
                            alpha = 1;
                        }
                        // The first value at index period is the price itself. After that, each
                        // value blends the price with the previous value.
                        frama[i] = double.IsNaN(frama[i - 1]) ? prices[i] : alpha * prices[i] + (1 - alpha) * frama[i - 1];
                    }
                    lines.Add(Shift(frama, settings.Kaydirma));
                    break;
                }
                case "vidya":
                {
                    // Weight is alpha times the absolute ratio of net to total change over
                    // Periyot2 bars. With Periyot 12, alpha is 2/13 ≈ 0.154, and a ratio of 0.5
                    // gives weight ≈ 0.077.
                    double[] vidya = NaNArray(count);
                    int period = Math.Max(1, settings.Periyot2);
                    double alpha = 2.0 / (Math.Max(1, settings.Periyot) + 1);
                    for (int i = period; i < count; i++)
                    {
                        double up = 0, down = 0;
                        for (int k = 0; k < period; k++)
                        {
                            double change = prices[i - k] - prices[i - k - 1];
                            if (change > 0)
                            {
                                up += change;
                            }
                            else
                            {
                                down -= change;
                            }
                        }
                        // up and down each accumulate positive magnitudes, so the ratio lies
                        // between 0 and 1. A window with no change at all gives 0, which freezes
                        // the average for that bar.
                        double cmo = up + down == 0 ? 0 : Math.Abs((up - down) / (up + down));
                        // As in ama and frama, the first computed bar takes the price itself,
                        // because the bar before it is NaN.
                        vidya[i] = double.IsNaN(vidya[i - 1]) ? prices[i] : prices[i] * alpha * cmo + vidya[i - 1] * (1 - alpha * cmo);
                    }
                    lines.Add(Shift(vidya, settings.Kaydirma));
                    break;
                }
                case "stddev":
                {
                    // The deviation is measured around the average chosen by Yontem, and divided
                    // by Periyot as a population deviation.
                    double[] average = MovingAverage(prices, settings.Periyot, settings.Yontem);
                    double[] deviation = NaNArray(count);
                    for (int i = settings.Periyot - 1; i < count; i++)
                    {
                        if (double.IsNaN(average[i]))
                        {
                            continue;
                        }
                        double sumSquares = 0;
                        for (int k = 0; k < settings.Periyot; k++)
                        {
                            double diff = prices[i - k] - average[i];
                            sumSquares += diff * diff;
                        }
                        deviation[i] = Math.Sqrt(sumSquares / settings.Periyot);
                    }
                    lines.Add(deviation);
                    break;
                }
                case "adx":
                case "adxw":
                {
                    // Index 0 keeps zero true range and zero movement, and those zeros take part
                    // in the first smoothed seed.
                    int period = Math.Max(1, settings.Periyot);
                    double[] trueRange = new double[count];
                    double[] plusDm = new double[count];
                    double[] minusDm = new double[count];
                    for (int i = 1; i < count; i++)
                    {
                        trueRange[i] = Math.Max(candles[i].H, candles[i - 1].C) - Math.Min(candles[i].L, candles[i - 1].C);
                        double upMove = candles[i].H - candles[i - 1].H;
                        double downMove = candles[i - 1].L - candles[i].L;
                        // Only the larger move counts, and only when it is positive. Equal up and
                        // down moves count for neither side.
                        plusDm[i] = upMove > downMove && upMove > 0 ? upMove : 0;
                        minusDm[i] = downMove > upMove && downMove > 0 ? downMove : 0;
                    }
                    // All three series use smma smoothing. Because the ratios below cancel the
                    // scale, their values are averages rather than sums.
                    double[] smoothedTr = MovingAverage(trueRange, period, "smma");
                    double[] smoothedPlus = MovingAverage(plusDm, period, "smma");
                    double[] smoothedMinus = MovingAverage(minusDm, period, "smma");
                    double[] plusDi = NaNArray(count);
                    double[] minusDi = NaNArray(count);
                    double[] dx = NaNArray(count);
                    for (int i = 0; i < count; i++)
                    {
                        if (!double.IsNaN(smoothedTr[i]) && smoothedTr[i] != 0)
                        {
                            plusDi[i] = 100 * smoothedPlus[i] / smoothedTr[i];
                            minusDi[i] = 100 * smoothedMinus[i] / smoothedTr[i];
                            double sumDi = plusDi[i] + minusDi[i];
                            dx[i] = sumDi == 0 ? 0 : 100 * Math.Abs(plusDi[i] - minusDi[i]) / sumDi;
                        }
                    }
                    // ADX smooths dx again. dx is NaN before index period-1, so ADX first appears
                    // at 2*period-2: 26 for 14. The DI lines are drawn unsmoothed beyond their
                    // ratio.
                    lines.Add(MovingAverage(dx, period, "smma"));
                    lines.Add(plusDi);
                    lines.Add(minusDi);
                    break;
                }
                case "bears":
                case "bulls":
                {
                    // The EMA is taken over the Fiyat price series. Bears subtract it from L and
                    // bulls from H.
                    double[] ema = MovingAverage(prices, settings.Periyot, "ema");
                    double[] power = NaNArray(count);
                    for (int i = 0; i < count; i++)
                    {
                        if (!double.IsNaN(ema[i]))
                        {
                            power[i] = (settings.Tur == "bears" ? candles[i].L : candles[i].H) - ema[i];
                        }
                    }
                    lines.Add(power);
                    break;
                }
                case "ad":
                    lines.Add(AccumulationDistribution(candles));
                    break;
                case "cho":
                {
                    // Both averages use Yontem; with the defaults "ema", 3 and 10, the first value
                    // appears at index 9.
                    double[] adLine = AccumulationDistribution(candles);
                    double[] fast = MovingAverage(adLine, settings.Periyot, settings.Yontem);
                    double[] slow = MovingAverage(adLine, settings.Periyot2, settings.Yontem);
                    double[] chaikin = NaNArray(count);
                    for (int i = 0; i < count; i++)
                    {
                        if (!double.IsNaN(fast[i]) && !double.IsNaN(slow[i]))
                        {
                            chaikin[i] = fast[i] - slow[i];
                        }
                    }
                    lines.Add(chaikin);
                    break;
                }
                case "dem":
                {
                    // Index 0 keeps zero movement and is included in the first Periyot-bar
                    // average.
                    double[] deMax = new double[count];
                    double[] deMin = new double[count];
                    for (int i = 1; i < count; i++)
                    {
                        deMax[i] = Math.Max(candles[i].H - candles[i - 1].H, 0);
                        deMin[i] = Math.Max(candles[i - 1].L - candles[i].L, 0);
                    }
                    double[] maxAverage = MovingAverage(deMax, settings.Periyot, "sma");
                    double[] minAverage = MovingAverage(deMin, settings.Periyot, "sma");
                    double[] demarker = NaNArray(count);
                    for (int i = 0; i < count; i++)
                    {
                        if (!double.IsNaN(maxAverage[i]) && !double.IsNaN(minAverage[i]))
                        {
                            // The result runs from 0 to 1. When both averages are zero, it is 0
                            // instead of NaN.
                            demarker[i] = maxAverage[i] + minAverage[i] == 0 ? 0 : maxAverage[i] / (maxAverage[i] + minAverage[i]);
                        }
                    }
                    lines.Add(demarker);
                    break;
                }
                case "force":
                {
                    // force[0] stays 0 and is included in the first smoothed window. A NaN-free
                    // input means the sma branch outputs from index Periyot-1 onward.
                    double[] force = new double[count];
                    for (int i = 1; i < count; i++)
                    {
                        force[i] = candles[i].V * (candles[i].C - candles[i - 1].C);
                    }
                    lines.Add(MovingAverage(force, settings.Periyot, settings.Yontem));
                    break;
                }
                case "mfi":
                {
                    // Compares each typical price with the bar before it, so the first value
                    // appears at index period, where index-1 is still in range.
                    double[] mfi = NaNArray(count);
                    int period = Math.Max(1, settings.Periyot);
                    for (int i = period; i < count; i++)
                    {
                        double positive = 0, negative = 0;
                        for (int k = 0; k < period; k++)
                        {
                            int index = i - k;
                            double typical = (candles[index].H + candles[index].L + candles[index].C) / 3;
                            // A bar whose typical price equals the previous one adds to neither
                            // flow.
                            double previousTypical = (candles[index - 1].H + candles[index - 1].L + candles[index - 1].C) / 3;
                            if (typical > previousTypical)
                            {
                                positive += typical * candles[index].V;
                            }
                            else if (typical < previousTypical)
                            {
                                negative += typical * candles[index].V;
                            }
                        }
                        // With no negative flow the value is 100. Otherwise it is
                        // 100-100/(1+positive/negative).
                        mfi[i] = negative == 0 ? 100 : 100 - (100 / (1 + positive / negative));
                    }
                    lines.Add(mfi);
                    break;
                }
                case "obv":
                {
                    // A running total starting at 0. It adds V on an up close, subtracts it on a
                    // down close, and leaves it unchanged on an equal close.
                    double[] obv = new double[count];
                    for (int i = 1; i < count; i++)
                    {
                        obv[i] = obv[i - 1] + (candles[i].C > candles[i - 1].C ? candles[i].V : candles[i].C < candles[i - 1].C ? -candles[i].V : 0);
                    }
                    lines.Add(obv);
                    break;
                }
                case "osma":
                {
                    // Repeats the MACD steps above and returns only MACD minus its signal. With
                    // the defaults the first value is at index 33.
                    double[] fast = MovingAverage(prices, settings.Periyot, "ema");
                    double[] slow = MovingAverage(prices, settings.Periyot2, "ema");
                    double[] macd = NaNArray(count);
                    for (int i = 0; i < count; i++)
                    {
                        if (!double.IsNaN(fast[i]) && !double.IsNaN(slow[i]))
                        {
                            macd[i] = fast[i] - slow[i];
                        }
                    }
                    double[] signal = MovingAverage(macd, settings.Periyot3, "sma");
                    double[] osma = NaNArray(count);
                    for (int i = 0; i < count; i++)
                    {
                        if (!double.IsNaN(macd[i]) && !double.IsNaN(signal[i]))
                        {
                            osma[i] = macd[i] - signal[i];
                        }
                    }
                    lines.Add(osma);
                    break;
                }
                case "rvi":
                {
                    double[] numerator = new double[count];
                    double[] denominator = new double[count];
                    // The first three entries stay 0, not NaN, so they take part in the first
                    // Periyot-bar averages. The 1-2-2-1 weights divided by 6 sum to 1.
                    for (int i = 3; i < count; i++)
                    {
                        numerator[i] = (candles[i].C - candles[i].O + 2 * (candles[i - 1].C - candles[i - 1].O) + 2 * (candles[i - 2].C - candles[i - 2].O) + (candles[i - 3].C - candles[i - 3].O)) / 6;
                        denominator[i] = (candles[i].H - candles[i].L + 2 * (candles[i - 1].H - candles[i - 1].L) + 2 * (candles[i - 2].H - candles[i - 2].L) + (candles[i - 3].H - candles[i - 3].L)) / 6;
                    }
                    double[] numeratorAverage = MovingAverage(numerator, settings.Periyot, "sma");
                    double[] denominatorAverage = MovingAverage(denominator, settings.Periyot, "sma");
                    double[] rvi = NaNArray(count);
                    for (int i = 0; i < count; i++)
                    {
                        // A zero averaged range leaves the bar NaN instead of dividing by zero.
                        if (!double.IsNaN(numeratorAverage[i]) && !double.IsNaN(denominatorAverage[i]) && denominatorAverage[i] != 0)
                        {
                            rvi[i] = numeratorAverage[i] / denominatorAverage[i];
                        }
                    }
                    double[] signal = NaNArray(count);
                    // The signal applies the same 1-2-2-1 smoothing to the RVI line. It needs
                    // rvi[i - 3], so it starts three bars after RVI.
                    for (int i = 3; i < count; i++)
                    {
                        if (!double.IsNaN(rvi[i]) && !double.IsNaN(rvi[i - 3]))
                        {
                            signal[i] = (rvi[i] + 2 * rvi[i - 1] + 2 * rvi[i - 2] + rvi[i - 3]) / 6;
                        }
                    }
                    lines.Add(rvi);
                    lines.Add(signal);
                    break;
                }
                case "trix":
                {
                    // Relative one-bar change of a triple EMA, not scaled by 100. A move from 100
                    // to 101 gives 0.01, and the first value is at index 3*Periyot-2.
                    double[] ema1 = MovingAverage(prices, settings.Periyot, "ema");
                    double[] ema2 = MovingAverage(ema1, settings.Periyot, "ema");
                    double[] ema3 = MovingAverage(ema2, settings.Periyot, "ema");
                    double[] trix = NaNArray(count);
                    for (int i = 1; i < count; i++)
                    {
                        if (!double.IsNaN(ema3[i]) && !double.IsNaN(ema3[i - 1]) && ema3[i - 1] != 0)
                        {
                            trix[i] = (ema3[i] - ema3[i - 1]) / ema3[i - 1];
                        }
                    }
                    lines.Add(trix);
                    break;
                }
                case "alligator":
                case "gator":
                {
                    // Both keys average (H+L)/2 with smma. The gator only adds a step that turns
                    // the three lines into two gaps.
                    double[] medians = new double[count];
                    for (int i = 0; i < count; i++)
                    {
                        medians[i] = (candles[i].H + candles[i].L) / 2;
                    }
                    // The forward shifts are hard-coded and independent of Kaydirma and the
                    // periods. The last 8, 5 and 3 values fall off the end.
                    double[] jaws = Shift(MovingAverage(medians, settings.Periyot, "smma"), 8);
                    double[] teeth = Shift(MovingAverage(medians, settings.Periyot2, "smma"), 5);
                    double[] lips = Shift(MovingAverage(medians, settings.Periyot3, "smma"), 3);
                    // Break leaves the switch here, so the gator-only code below never runs for
                    // alligator.
                    if (settings.Tur == "alligator")
                    {
                        lines.Add(jaws);
                        lines.Add(teeth);
                        lines.Add(lips);
                        break;
                    }
                    double[] upper = NaNArray(count);
                    double[] lower = NaNArray(count);
                    for (int i = 0; i < count; i++)
                    {
                        if (!double.IsNaN(jaws[i]) && !double.IsNaN(teeth[i]))
                        {
                            // The upper gap is drawn positive and the lower gap negative, each as
                            // an absolute difference.
                            upper[i] = Math.Abs(jaws[i] - teeth[i]);
                        }
                        if (!double.IsNaN(teeth[i]) && !double.IsNaN(lips[i]))
                        {
                            lower[i] = -Math.Abs(teeth[i] - lips[i]);
                        }
                    }
                    lines.Add(upper);
                    lines.Add(lower);
                    break;
                }
                case "fractals":
                {
                    double[] up = NaNArray(count);
                    double[] down = NaNArray(count);
                    // The first two and last two bars can never be marked. An equal H or L next to
                    // the candidate fails the strict comparison, so flat tops and bottoms are not
                    // marked.
                    for (int i = 2; i < count - 2; i++)
                    {
                        if (candles[i].H > candles[i - 1].H && candles[i].H > candles[i - 2].H && candles[i].H > candles[i + 1].H && candles[i].H > candles[i + 2].H)
                        {
                            up[i] = candles[i].H;
                        }
                        if (candles[i].L < candles[i - 1].L && candles[i].L < candles[i - 2].L && candles[i].L < candles[i + 1].L && candles[i].L < candles[i + 2].L)
                        {
                            down[i] = candles[i].L;
                        }
                    }
                    lines.Add(up);
                    lines.Add(down);
                    break;
                }
                case "bwmfi":
                {
                    // Bars with no positive V stay NaN instead of dividing by zero.
                    double[] facilitation = NaNArray(count);
                    for (int i = 0; i < count; i++)
                    {
                        if (candles[i].V > 0)
                        {
                            facilitation[i] = (candles[i].H - candles[i].L) / candles[i].V;
                        }
                    }
                    lines.Add(facilitation);
                    break;
                }
                case "vwap":
                {
                    // Running volume-weighted typical price that restarts at each new value of
                    // Ts/86400000. With Ts counted in milliseconds from the Unix epoch, as
                    // GetBucket reads it, that is a UTC day. Trace for one day: typical 10 with V
                    // 100, then 12 with V 300, gives (1000+3600)/400 = 11.5.
                    double[] vwap = NaNArray(count);
                    double priceVolume = 0, totalVolume = 0;
                    long currentDay = long.MinValue;
                    for (int i = 0; i < count; i++)
                    {
                        long day = candles[i].Ts / 86400000;
                        if (day != currentDay)
                        {
                            currentDay = day;
                            priceVolume = 0;
                            totalVolume = 0;
                        }
                        double typical = (candles[i].H + candles[i].L + candles[i].C) / 3;
                        // V is floored at 1, so a zero-volume bar still counts once and
                        // totalVolume never becomes zero.
                        double volume = Math.Max(1, candles[i].V);
                        priceVolume += typical * volume;
                        totalVolume += volume;
                        vwap[i] = priceVolume / totalVolume;
                    }
                    lines.Add(vwap);
                    break;
                }
                case "supertrend":
                {
                    // Uses the recursive AverageTrueRange, so bars before index Periyot-1 are
                    // skipped and stay NaN in both lines.
                    double[] atr = AverageTrueRange(candles, settings.Periyot);
                    double[] up = NaNArray(count);
                    double[] down = NaNArray(count);
                    double upperBand = double.NaN, lowerBand = double.NaN;
                    int trend = 1;
                    for (int i = 0; i < count; i++)
                    {
                        if (double.IsNaN(atr[i]))
                        {
                            continue;
                        }
                        double median = (candles[i].H + candles[i].L) / 2;
                        double basicUpper = median + settings.Sapma * atr[i];
                        double basicLower = median - settings.Sapma * atr[i];
                        double previousClose = i > 0 ? candles[i - 1].C : candles[i].C;
                        // The lower band can only ratchet up, unless the previous close fell below
                        // it, in which case the basic band replaces it; the upper band ratchets
                        // down the same way. With median 100, Sapma 3 and ATR 2, the basic bands
                        // are 106 and 94.
                        double finalLower = double.IsNaN(lowerBand) || basicLower > lowerBand || previousClose < lowerBand ? basicLower : lowerBand;
                        double finalUpper = double.IsNaN(upperBand) || basicUpper < upperBand || previousClose > upperBand ? basicUpper : upperBand;
                        // The trend flips by comparing C with the previous bar's final bands,
                        // before they are replaced below. The first bar with an ATR only sets the
                        // bands and keeps the initial upward trend.
                        if (!double.IsNaN(upperBand))
                        {
                            if (trend == -1 && candles[i].C > upperBand)
                            {
                                trend = 1;
                            }
                            else if (trend == 1 && candles[i].C < lowerBand)
                            {
                                trend = -1;
                            }
                        }
                        lowerBand = finalLower;
                        upperBand = finalUpper;
                        // Exactly one line gets a value each bar. An uptrend plots the lower band
                        // on the first line and a downtrend plots the upper band on the second,
                        // which leaves gaps where the trend changes.
                        if (trend == 1)
                        {
                            up[i] = lowerBand;
                        }
                        else
                        {
                            down[i] = upperBand;
                        }
                    }
                    lines.Add(up);
                    lines.Add(down);
                    break;
                }
                case "pivot":
                {
                    // Classic floor levels from the previous completed bucket's high, low and last
                    // close. The bucket length is chosen by TimeBucketer from the chart's bar
                    // spacing.
                    TimeBucketer bucketer = new TimeBucketer();
                    double[][] levels = new double[7][];
                    for (int i = 0; i < 7; i++)
                    {
                        levels[i] = NaNArray(count);
                    }
                    // The spacing of the last two candles decides the bucketing. A list with 0 or
                    // 1 candles assumes one hour, which gives daily buckets.
                    bucketer.BucketSize = count > 1 ? candles[count - 1].Ts - candles[count - 2].Ts : 60 * 60 * 1000;
                    Func<long, long> bucketOf = bucketer.GetBucket;
                    long currentBucket = long.MinValue;
                    double high = 0, low = 0, close = 0;
                    double prevHigh = double.NaN, prevLow = 0, prevClose = 0;
                    for (int i = 0; i < count; i++)
                    {
                        long bucket = bucketOf(candles[i].Ts);
                        // On entering a new bucket, the finished bucket's high, low and close
                        // become the pivot inputs. The first bucket has no predecessor, so
                        // prevHigh stays NaN.
                        if (bucket != currentBucket)
                        {
                            if (currentBucket != long.MinValue)
                            {
                                prevHigh = high;
                                prevLow = low;
                                prevClose = close;
                            }
                            currentBucket = bucket;
                            high = candles[i].H;
                            low = candles[i].L;
                        }
                        // The current bucket's high, low and close are tracked bar by bar, but
                        // used only once the next bucket starts.
                        high = Math.Max(high, candles[i].H);
                        low = Math.Min(low, candles[i].L);
                        close = candles[i].C;
                        // Bars of the first bucket get no levels, because no completed bucket
                        // exists before them.
                        if (!double.IsNaN(prevHigh))
                        {
                            // Trace with a previous high of 110, low of 90 and close of 100: P
                            // 100, R1 110, S1 90, R2 120, S2 80, R3 130 and S3 70.
                            double pivot = (prevHigh + prevLow + prevClose) / 3;
                            levels[0][i] = pivot;
                            levels[1][i] = 2 * pivot - prevLow;
                            levels[2][i] = 2 * pivot - prevHigh;
                            levels[3][i] = pivot + (prevHigh - prevLow);
                            levels[4][i] = pivot - (prevHigh - prevLow);
                            levels[5][i] = prevHigh + 2 * (pivot - prevLow);
                            levels[6][i] = prevLow - 2 * (prevHigh - pivot);
                        }
                    }
                    // Appends seven lines in the order P, R1, S1, R2, S2, R3, S3, matching the
                    // catalog names.
                    lines.AddRange(levels);
                    break;
                }
                case "keltner":
                {
                    // The middle line is an EMA of the price. Bands sit Sapma times the recursive
                    // ATR over Periyot2 away, and exist only where both are defined.
                    double[] middle = MovingAverage(prices, settings.Periyot, "ema");
                    double[] atr = AverageTrueRange(candles, settings.Periyot2);
                    double[] upper = NaNArray(count);
                    double[] lower = NaNArray(count);
                    for (int i = 0; i < count; i++)
                    {
                        if (!double.IsNaN(middle[i]) && !double.IsNaN(atr[i]))
                        {
                            upper[i] = middle[i] + settings.Sapma * atr[i];
                            lower[i] = middle[i] - settings.Sapma * atr[i];
                        }
                    }
                    lines.Add(middle);
                    lines.Add(upper);
                    lines.Add(lower);
                    break;
                }
                case "donchian":
                {
                    double[] upper = NaNArray(count);
                    double[] lower = NaNArray(count);
                    double[] middle = NaNArray(count);
                    // Window high and low over Periyot bars, with the midpoint between them;
                    // values start at index Periyot-1.
                    for (int i = settings.Periyot - 1; i < count; i++)
                    {
                        upper[i] = HighestHigh(candles, i, settings.Periyot);
                        lower[i] = LowestLow(candles, i, settings.Periyot);
                        middle[i] = (upper[i] + lower[i]) / 2;
                    }
                    // Added as middle, upper and then lower, matching the catalog's Middle, Upper
                    // and Lower order.
                    lines.Add(middle);
                    lines.Add(upper);
                    lines.Add(lower);
                    break;
                }
                case "hma":
                {
                    // The period is clamped to at least 2 so that period / 2 is never 0. Period 9
                    // uses weighted averages of 4 and 9 bars, then smooths with 3 bars.
                    int period = Math.Max(2, settings.Periyot);
                    double[] halfWma = MovingAverage(prices, period / 2, "lwma");
                    double[] fullWma = MovingAverage(prices, period, "lwma");
                    double[] raw = NaNArray(count);
                    for (int i = 0; i < count; i++)
                    {
                        if (!double.IsNaN(halfWma[i]) && !double.IsNaN(fullWma[i]))
                        {
                            raw[i] = 2 * halfWma[i] - fullWma[i];
                        }
                    }
                    // The final smoothing length is the square root rounded down: 3 for 9 and 1
                    // for periods 2 and 3. A length of 1 returns the raw line unchanged, because
                    // one weight over a weight sum of 1 keeps the value.
                    lines.Add(MovingAverage(raw, (int)Math.Floor(Math.Sqrt(period)), "lwma"));
                    break;
                }
            }
            // Key without a case, like a custom one, produce an empty list here rather than an
            // error.
            return lines;
        }

        /// <summary>
        /// Turns a millisecond timestamp from the Unix epoch into a bucket number, and Calculate
        /// compares only equality of those numbers.
        /// </summary>
        private sealed class TimeBucketer
        {
            /// <summary>
            /// Must be set before GetBucket is called. It is compared with one day and one week in
            /// milliseconds to pick the bucket kind.
            /// </summary>
            public long BucketSize;

            public long GetBucket(long timestamp)
            {
                DateTime time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(timestamp);
                if (BucketSize < 24 * 60 * 60 * 1000)
                {
                    // Bars shorter than a day are grouped into UTC days, so intraday charts get
                    // daily pivots.
                    return timestamp / (24 * 60 * 60 * 1000);
                }
                if (BucketSize < 7 * 24 * 60 * 60 * 1000)
                {
                    // Daily bars are grouped into weeks. Day 0 of the epoch was a Thursday, so
                    // adding 3 makes each week number change on a Monday: day 4, 5 January 1970,
                    // begins week 1.
                    return (timestamp / (24 * 60 * 60 * 1000) + 3) / 7;
                }
                // Weekly or longer bars use Year*12+Month as the key, so each calendar month in
                // UTC is its own bucket.
                return time.Year * 12 + time.Month;
            }
        }
    }
}
