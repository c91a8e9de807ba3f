using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Web.Script.Serialization;
using Charting;
using ZalvaRa.Terminal;
using Resources;

namespace App
{
    /// <summary>
    /// The only static fields are a serializer and two read-only lookup tables that are filled once
    /// at type initialization, so the public methods need no call order.
    /// </summary>
    public static class ChartDataLoader
    {
        /// <summary>
        /// MaxJsonLength is raised to int.MaxValue so the serializer does not reject large chart
        /// documents by its default length limit.
        /// </summary>
        private static readonly JavaScriptSerializer Serializer = new JavaScriptSerializer { MaxJsonLength = 2147483647 };

        #region Yardimci

        /// <summary>
        /// Method-group adapter so JsonHelper.AsDictionary can be passed to Select with the element
        /// type Select expects.
        /// </summary>
        private static Dictionary<string, object> ToDictionary(object value)
        {
            return JsonHelper.AsDictionary(value);
        }

        /// <summary>
        /// Predicate for Where that drops null point dictionaries, so points.Count in
        /// ParseChartSettings counts only usable entries.
        /// </summary>
        private static bool IsNotNull(Dictionary<string, object> value)
        {
            return value != null;
        }

        /// <summary>
        /// One search result row; Id and Timestamp are read as doubles and truncated to long by
        /// ToSymbolInfo.
        /// </summary>
        public class SymbolInfo
        {
            public long Id, Timestamp;
            public string Code, Name;
        }

        /// <summary>
        /// A null query is replaced by the GetString18 constant before escaping, because
        /// Uri.EscapeDataString throws on null. Array elements that do not become dictionaries are
        /// filtered out before mapping, so ToSymbolInfo never sees null.
        /// </summary>
        public static List<SymbolInfo> FetchSymbols(ApiClient client, string query)
        {
            var response = JsonHelper.AsDictionary(client.Get(StringTable.GetString3288() + Uri.EscapeDataString(((query as string) ?? StringTable.GetString18()))));
            return JsonHelper.AsArray(JsonHelper.GetValue(response, StringTable.GetString3289()))
                .Select(ToDictionary)
                .Where(delegate (Dictionary<string, object> item) { return item != null; })
                .Select(ToSymbolInfo)
                .ToList();
        }

        /// <summary>
        /// Numeric fields go through GetDouble and a cast, so any fraction is dropped, e.g. 1712.9
        /// becomes 1712.
        /// </summary>
        private static SymbolInfo ToSymbolInfo(Dictionary<string, object> item)
        {
            SymbolInfo info = new SymbolInfo();
            info.Id = (long)JsonHelper.GetDouble(item, StringTable.GetString661());
            info.Code = JsonHelper.GetString(item, StringTable.GetString2617());
            info.Name = JsonHelper.GetString(item, StringTable.GetString3326());
            info.Timestamp = (long)JsonHelper.GetDouble(item, StringTable.GetString3327());
            return info;
        }

        /// <summary>
        /// Builds the same request as FetchSymbols with an extra parameter and the id appended,
        /// then returns one string field from a nested object of the reply.
        /// </summary>
        public static string FetchQuoteValue(ApiClient client, string query, long id)
        {
            var response = JsonHelper.AsDictionary(client.Get(StringTable.GetString3288() + Uri.EscapeDataString(((query as string) ?? StringTable.GetString18())) + StringTable.GetString3290() + id));
            return JsonHelper.GetString(JsonHelper.AsDictionary(JsonHelper.GetValue(response, StringTable.GetString3291())), StringTable.GetString3292());
        }

        #endregion

        #region Isim eslemeleri

        /// <summary>
        /// Case-insensitive map from a source's series name to an indicator key, checked before
        /// IndicatorCatalog names. ParseChartSettings splits any value containing its separator
        /// into a key and a method.
        /// </summary>
        private static readonly Dictionary<string, string> IndicatorAliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            {StringTable.GetString3328(),StringTable.GetString2072()},{StringTable.GetString3329(),StringTable.GetString3330()},{StringTable.GetString3331(),StringTable.GetString3332()},{StringTable.GetString3333(),StringTable.GetString3334()},
            {StringTable.GetString3335(),StringTable.GetString2074()},{StringTable.GetString3336(),StringTable.GetString1437()},{StringTable.GetString3337(),StringTable.GetString2077()},{StringTable.GetString3338(),StringTable.GetString2078()},
            {StringTable.GetString3339(),StringTable.GetString2351()},{StringTable.GetString3340(),StringTable.GetString2104()},{StringTable.GetString3341(),StringTable.GetString2105()},{StringTable.GetString3342(),StringTable.GetString3343()},
            {StringTable.GetString1187(),StringTable.GetString2079()},{StringTable.GetString3344(),StringTable.GetString2075()},{StringTable.GetString3345(),StringTable.GetString2076()},{StringTable.GetString3346(),StringTable.GetString2080()},
            {StringTable.GetString3347(),StringTable.GetString2073()},{StringTable.GetString3348(),StringTable.GetString2082()},{StringTable.GetString3349(),StringTable.GetString3350()},{StringTable.GetString3351(),StringTable.GetString3352()},
            {StringTable.GetString3353(),StringTable.GetString3311()},{StringTable.GetString3354(),StringTable.GetString777()},{StringTable.GetString3355(),StringTable.GetString3356()},{StringTable.GetString3357(),StringTable.GetString367()},
            {StringTable.GetString3358(),StringTable.GetString2106()},{StringTable.GetString3359(),StringTable.GetString2084()},{StringTable.GetString3360(),StringTable.GetString2108()},{StringTable.GetString3361(),StringTable.GetString2081()},
            {StringTable.GetString3362(),StringTable.GetString2354()},{StringTable.GetString3363(),StringTable.GetString3364()},{StringTable.GetString3365(),StringTable.GetString2348()},{StringTable.GetString3366(),StringTable.GetString2338()},
            {StringTable.GetString3367(),StringTable.GetString2339()},{StringTable.GetString3368(),StringTable.GetString3369()},{StringTable.GetString3370(),StringTable.GetString2355()},{StringTable.GetString3371(),StringTable.GetString2083()},
        };

        /// <summary>
        /// Case-insensitive map from a drawing type to a NesneAyar kind. Several keys share one
        /// value, so distinct drawing types collapse into the same kind. A trailing marker on a
        /// value requests right extension and is stripped in ParseChartSettings.
        /// </summary>
        private static readonly Dictionary<string, string> ObjectKinds = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            {StringTable.GetString3372(),StringTable.GetString121()},{StringTable.GetString3373(),StringTable.GetString3374()},{StringTable.GetString3375(),StringTable.GetString3374()},{StringTable.GetString3376(),StringTable.GetString120()},
            {StringTable.GetString3377(),StringTable.GetString120()},{StringTable.GetString3378(),StringTable.GetString119()},{StringTable.GetString3379(),StringTable.GetString139()},{StringTable.GetString3380(),StringTable.GetString141()},
            {StringTable.GetString3381(),StringTable.GetString140()},{StringTable.GetString3382(),StringTable.GetString129()},{StringTable.GetString3383(),StringTable.GetString124()},{StringTable.GetString3096(),StringTable.GetString150()},
            {StringTable.GetString3384(),StringTable.GetString144()},{StringTable.GetString3385(),StringTable.GetString145()},{StringTable.GetString3386(),StringTable.GetString122()},{StringTable.GetString3387(),StringTable.GetString133()},
            {StringTable.GetString3388(),StringTable.GetString285()},{StringTable.GetString3389(),StringTable.GetString130()},{StringTable.GetString3390(),StringTable.GetString131()},{StringTable.GetString3391(),StringTable.GetString132()},
            {StringTable.GetString3392(),StringTable.GetString136()},{StringTable.GetString3393(),StringTable.GetString127()},{StringTable.GetString3394(),StringTable.GetString126()},{StringTable.GetString3395(),StringTable.GetString279()},
        };

        public static string ResolveIndicatorName(string code)
        {
            // The code is upper-cased with the invariant culture and compared exactly. A match
            // therefore needs the constant to equal that upper-cased form, and a null code is
            // compared as the GetString18 value.
            string key = (code ?? StringTable.GetString18()).ToUpperInvariant();
            if (key == StringTable.GetString1471()) return StringTable.GetString554();
            if (key == StringTable.GetString3293()) return StringTable.GetString555();
            if (key == StringTable.GetString1058()) return StringTable.GetString556();
            if (key == StringTable.GetString2425()) return StringTable.GetString558();
            if (key == StringTable.GetString2426()) return StringTable.GetString562();
            if (key == StringTable.GetString3294()) return StringTable.GetString564();
            if (key == StringTable.GetString2429()) return StringTable.GetString566();
            if (key == StringTable.GetString3295()) return StringTable.GetString567();
            if (key == StringTable.GetString2427()) return StringTable.GetString569();
            // These branches accept either of two codes for the same result.
            if (key == StringTable.GetString3296() || key == StringTable.GetString2428()) return StringTable.GetString573();
            if (key == StringTable.GetString3297() || key == StringTable.GetString3298()) return StringTable.GetString574();
            if (key == StringTable.GetString843() || key == StringTable.GetString3299()) return StringTable.GetString575();

            // Unknown codes yield null, which leaves ChartSettings.Title null.
            return null;
        }

        #endregion

        #region Renk parse

        // Hex veya (r,g,b) renk metni → ARGB; cozulemezse null (cagiran varsayilani korur).
        public static int? ParseColor(object value)
        {
            // Non-string values such as numbers or dictionaries become empty text and return null,
            // the same as blank text.
            string text = ((value as string) ?? StringTable.GetString18()).Trim();
            if (text.Length == 0) return null;

            try
            {
                // Everything after the first character is read as hex pairs. A three-digit form
                // doubles each digit, e.g. abc becomes aabbcc, giving red 170, green 187 and blue
                // 204. Alpha is forced to 255, so digits beyond the sixth are ignored. Any length
                // under six other than three makes Substring throw, which the catch turns into
                // null.
                if (text.StartsWith(StringTable.GetString958()))
                {
                    string hex = text.Substring(1);
                    if (hex.Length == 3) hex = string.Concat(hex.Select(ch => DoubleChar(ch)));
                    int red = Convert.ToInt32(hex.Substring(0, 2), 16);
                    int green = Convert.ToInt32(hex.Substring(2, 2), 16);
                    int blue = Convert.ToInt32(hex.Substring(4, 2), 16);
                    return Color.FromArgb(255, red, green, blue).ToArgb();
                }

                if (text.StartsWith(StringTable.GetString3300()))
                {
                    // Takes the text after the first '(', removes trailing ')' and splits on
                    // commas. The first three parts are parsed as invariant doubles and truncated,
                    // e.g. (10.7,20,30) gives 10, 20 and 30. Any fourth part is ignored. A
                    // component outside 0 to 255 makes Color.FromArgb throw, which also ends in
                    // null.
                    string[] parts = text.Substring(text.IndexOf('(') + 1).TrimEnd(')').Split(',');
                    return Color.FromArgb(255,
                        (int)double.Parse(parts[0], CultureInfo.InvariantCulture),
                        (int)double.Parse(parts[1], CultureInfo.InvariantCulture),
                        (int)double.Parse(parts[2], CultureInfo.InvariantCulture)).ToArgb();
                }
            }
            catch
            {
                // parse edilemedi → varsayilan
            }

            return null;
        }

        /// <summary>
        /// Used for the three-digit hex form, e.g. 'a' becomes "aa".
        /// </summary>
        private static string DoubleChar(char value) { return new string(value, 2); }

        #endregion

        #region Sayisal donusum

        // Guvenli donusum: null, metin veya sozluk ise ya da cevrilemezse fallback doner.
        // Boolean (checkbox) → 1/0 kabul edilir.
        private static double ToDouble(object value, double fallback)
        {
            // Strings are rejected even when they hold numeric text, so a quoted "14" yields the
            // fallback rather than 14.
            if (value == null || value is Dictionary<string, object> || value is string) return fallback;
            try { return Convert.ToDouble(value, CultureInfo.InvariantCulture); }
            catch { return fallback; }
        }

        private static bool IsNumber(double value)
        {
            // NaN marks an input that had neither a state value nor a usable default; this filter
            // removes such entries.
            return !double.IsNaN(value);
        }

        #endregion

        #region Göstergeler + Çizimler

        /// <summary>
        /// MissingNames collects series names and drawing types that could not be mapped, plus
        /// drawing types whose drawing had no points.
        /// </summary>
        public class ChartSettings
        {
            public string Title;
            public List<GostergeAyar> IndicatorSettings = new List<GostergeAyar>();
            public List<NesneAyar> ObjectSettings = new List<NesneAyar>();
            public List<string> MissingNames = new List<string>();
        }

        public static ChartSettings ParseChartSettings(string json, string marketCode)
        {
            ChartSettings result = new ChartSettings { Title = ResolveIndicatorName(marketCode) };
            // A null json is replaced by the GetString3301 text before deserializing.
            Dictionary<string, object> root = JsonHelper.AsDictionary(Serializer.DeserializeObject((json as string) ?? StringTable.GetString3301()));

            Dictionary<string, object> chart = JsonHelper.AsDictionary(JsonHelper.GetValue(root, StringTable.GetString3302()));
            // Only the first layout entry is read; any further layouts are ignored.
            Dictionary<string, object> layout = JsonHelper.AsArray(JsonHelper.GetValue(chart, StringTable.GetString385())).Select(JsonHelper.AsDictionary).FirstOrDefault();

            foreach (Dictionary<string, object> pane in JsonHelper.AsArray(JsonHelper.GetValue(layout, StringTable.GetString3303())).Select(JsonHelper.AsDictionary))
            {
                foreach (Dictionary<string, object> source in JsonHelper.AsArray(JsonHelper.GetValue(pane, StringTable.GetString3304())).Select(JsonHelper.AsDictionary))
                {
                    // Only sources whose type field equals this constant become indicators; all
                    // others are skipped silently.
                    if (JsonHelper.GetString(source, StringTable.GetString1299()) != StringTable.GetString3305()) continue;

                    Dictionary<string, object> definition = JsonHelper.AsDictionary(JsonHelper.GetValue(source, StringTable.GetString3306()));
                    Dictionary<string, object> state = JsonHelper.AsDictionary(JsonHelper.GetValue(source, StringTable.GetString3307()));

                    string id = JsonHelper.GetString(definition, StringTable.GetString661());
                    // When the id contains the marker, the series name is the part before the
                    // first '@'. Otherwise it is the definition's name field when that is
                    // non-empty, else the id itself.
                    string seriesName = id.Contains(StringTable.GetString2014()) ? id.Substring(0, id.IndexOf('@')) : (JsonHelper.GetString(definition, StringTable.GetString2743()).Length > 0 ? JsonHelper.GetString(definition, StringTable.GetString2743()) : id);

                    string indicatorKey;
                    // The alias table wins; otherwise the catalog entry whose Name matches
                    // case-insensitively supplies the key. Unmatched names are recorded and the
                    // source is skipped.
                    if (!IndicatorAliases.TryGetValue(seriesName, out indicatorKey))
                    {
                        var match = IndicatorCatalog.Catalog.FirstOrDefault(entry => string.Equals(entry.Name, seriesName, StringComparison.OrdinalIgnoreCase));
                        indicatorKey = match != null ? match.Key : null;
                    }
                    if (indicatorKey == null) { result.MissingNames.Add(seriesName); continue; }

                    string method = null;
                    // A key containing the separator is split at the first ':'. The tail becomes
                    // the method and the head becomes the catalog key.
                    if (indicatorKey.Contains(StringTable.GetString703()))
                    {
                        method = indicatorKey.Substring(indicatorKey.IndexOf(':') + 1);
                        indicatorKey = indicatorKey.Substring(0, indicatorKey.IndexOf(':'));
                    }

                    // CreateSettings supplies defaults; the steps below overwrite them only when a
                    // value is present.
                    GostergeAyar indicator = IndicatorCatalog.CreateSettings(indicatorKey);
                    if (method != null) indicator.Yontem = method;

                    Dictionary<string, object> inputValues = JsonHelper.AsDictionary(JsonHelper.GetValue(state, StringTable.GetString3308()));
                    List<double> values = new List<double>();
                    // Each definition input of an accepted type takes its value from the state's
                    // inputs under the same id. If that is missing it uses the input's default
                    // field, and failing both it becomes NaN.
                    foreach (Dictionary<string, object> input in JsonHelper.AsArray(JsonHelper.GetValue(definition, StringTable.GetString3308())).Select(JsonHelper.AsDictionary))
                    {
                        string inputId = JsonHelper.GetString(input, StringTable.GetString661());
                        string inputType = JsonHelper.GetString(input, StringTable.GetString1299());
                        if (inputType == StringTable.GetString18() || inputType == StringTable.GetString3309() || inputType == StringTable.GetString2568())
                            values.Add(ToDouble(JsonHelper.GetValue(inputValues, inputId), ToDouble(JsonHelper.GetValue(input, StringTable.GetString3310()), double.NaN)));
                    }
                    // Removing NaN shifts later values forward, e.g. inputs NaN, 20, 2 become 20,
                    // 2, so index 0 then reads 20.
                    values = values.Where(IsNumber).ToList();

                    // Out-of-range indexes return the current setting, so trailing inputs that are
                    // missing keep the catalog defaults. For example, the single value 20 sets
                    // Periyot and leaves Sapma unchanged.
                    Func<int, double, double> valueAt = (int index, double fallback) => index < values.Count ? values[index] : fallback;
                    if (indicatorKey == StringTable.GetString2074() || indicatorKey == StringTable.GetString2073())
                    {
                        indicator.Periyot = (int)valueAt(0, indicator.Periyot); indicator.Sapma = valueAt(1, indicator.Sapma);
                    }
                    else if (indicatorKey == StringTable.GetString2077() || indicatorKey == StringTable.GetString2078() || indicatorKey == StringTable.GetString2076())
                    {
                        indicator.Periyot = (int)valueAt(0, indicator.Periyot); indicator.Periyot2 = (int)valueAt(1, indicator.Periyot2); indicator.Periyot3 = (int)valueAt(2, indicator.Periyot3);
                    }
                    else if (indicatorKey == StringTable.GetString2075())
                    {
                        // Index 0 is deliberately skipped here; Adim comes from the second value
                        // and Maks from the third.
                        indicator.Adim = valueAt(1, indicator.Adim); indicator.Maks = valueAt(2, indicator.Maks);
                    }
                    else if (indicatorKey != StringTable.GetString2079() && indicatorKey != StringTable.GetString2080() && indicatorKey != StringTable.GetString2348()
                        && indicatorKey != StringTable.GetString3311() && indicatorKey != StringTable.GetString777() && indicatorKey != StringTable.GetString2081()
                        && indicatorKey != StringTable.GetString2082() && indicatorKey != StringTable.GetString2339() && indicatorKey != StringTable.GetString2338())
                    {
                        if (values.Count > 0) indicator.Periyot = Math.Max(1, (int)values[0]);
                    }

                    // Renk and Renk2 are read from two nested style objects and are changed only
                    // when ParseColor succeeds, so unparseable colors keep the defaults.
                    Dictionary<string, object> styles = JsonHelper.AsDictionary(JsonHelper.GetValue(state, StringTable.GetString3312()));
                    int? color = ParseColor(JsonHelper.GetValue(JsonHelper.AsDictionary(JsonHelper.GetValue(styles, StringTable.GetString3313())), StringTable.GetString2571()));
                    if (color.HasValue) indicator.Renk = color.Value;
                    int? color2 = ParseColor(JsonHelper.GetValue(JsonHelper.AsDictionary(JsonHelper.GetValue(styles, StringTable.GetString3314())), StringTable.GetString2571()));
                    if (color2.HasValue) indicator.Renk2 = color2.Value;

                    result.IndicatorSettings.Add(indicator);
                }
            }

            // The counter advances only for drawings that pass both checks, so object names are
            // numbered 1, 2, 3 over accepted drawings only.
            int objectIndex = 0;
            foreach (Dictionary<string, object> drawing in JsonHelper.AsArray(JsonHelper.GetValue(root, StringTable.GetString3315())).Select(JsonHelper.AsDictionary))
            {
                string drawingType = JsonHelper.GetString(drawing, StringTable.GetString2617());
                string kind;
                if (!ObjectKinds.TryGetValue(drawingType, out kind)) { result.MissingNames.Add(drawingType); continue; }

                // A kind ending in the marker requests right extension; trailing '>' characters
                // are then stripped so the kind matches the plain constants below.
                bool extendRight = kind.EndsWith(StringTable.GetString1159());
                kind = kind.TrimEnd('>');

                List<Dictionary<string, object>> points = JsonHelper.AsArray(JsonHelper.GetValue(drawing, StringTable.GetString697())).Select(JsonHelper.AsDictionary).Where(IsNotNull).ToList();
                if (points.Count == 0) { result.MissingNames.Add(drawingType); continue; }

                Dictionary<string, object> options = JsonHelper.AsDictionary(JsonHelper.GetValue(drawing, StringTable.GetString3316()));
                NesneAyar item = new NesneAyar { Tur = kind, Ad = StringTable.GetString3317() + (++objectIndex) + StringTable.GetString323() + drawingType };
                // The time field is scaled by 1000, e.g. 1700000000 becomes 1700000000000. The
                // index is clamped to the last point, so a one-point drawing gets T2 and P2 equal
                // to T1 and P1.
                Func<int, long> timeAt = (int index) => (long)(JsonHelper.GetDouble(points[Math.Min(index, points.Count - 1)], StringTable.GetString4902()) * 1000);
                Func<int, double> priceAt = (int index) => JsonHelper.GetDouble(points[Math.Min(index, points.Count - 1)], StringTable.GetString659());
                item.T1 = timeAt(0); item.P1 = priceAt(0); item.T2 = timeAt(1); item.P2 = priceAt(1);
                // The third point is set only when more than two points exist. UcKose is turned on
                // only for the GetString140 kind.
                if (points.Count > 2) { item.T3 = timeAt(2); item.P3 = priceAt(2); if (kind == StringTable.GetString140()) item.UcKose = true; }

                // The first of three option fields that parses wins. Gold is used for the
                // GetString129 kind only when none of the three parse.
                int? color = ParseColor(JsonHelper.GetValue(options, StringTable.GetString3318())) ?? (ParseColor(JsonHelper.GetValue(options, StringTable.GetString2571())) ?? ParseColor(JsonHelper.GetValue(options, StringTable.GetString3319())));
                if (color.HasValue) item.Renk = color.Value;
                else if (kind == StringTable.GetString129()) item.Renk = Color.Gold.ToArgb();

                // Widths below 1 keep the default, and larger widths are truncated and capped at
                // 5, e.g. 2.9 becomes 2 and 7.5 becomes 5.
                double width = JsonHelper.GetDouble(options, StringTable.GetString3320());
                if (width >= 1) item.Kalinlik = (int)Math.Min(5, width);
                // For these three kinds, SagaUzat is set either by the kind's marker or by the
                // option flag.
                if (kind == StringTable.GetString121() || kind == StringTable.GetString124() || kind == StringTable.GetString122()) item.SagaUzat = extendRight || JsonHelper.GetBool(options, StringTable.GetString3321());
                // FiboUzat is a bit mask: left extension adds 1 and right extension adds 2, so
                // both sides give 3.
                if (kind == StringTable.GetString129()) { bool extendLeft = JsonHelper.GetBool(options, StringTable.GetString3322()), extendRightSide = JsonHelper.GetBool(options, StringTable.GetString3323()); item.FiboUzat = (extendLeft ? 1 : 0) | (extendRightSide ? 2 : 0); }
                // For the text kind, the text color re-read here replaces whatever Renk was chosen
                // above.
                if (kind == StringTable.GetString150()) { item.Metin = JsonHelper.GetString(options, StringTable.GetString3096()); int? textColor = ParseColor(JsonHelper.GetValue(options, StringTable.GetString2571())); if (textColor.HasValue) item.Renk = textColor.Value; }

                // The label color comes from the first of two option fields that parses and is not
                // applied to the text kind, whose color already went into Renk.
                int? labelColor = ParseColor(JsonHelper.GetValue(options, StringTable.GetString3324())) ?? ParseColor(JsonHelper.GetValue(options, StringTable.GetString3325()));
                if (labelColor.HasValue && kind != StringTable.GetString150()) item.YaziRenk = labelColor.Value;

                result.ObjectSettings.Add(item);
            }

            return result;
        }

        #endregion
    }
}
