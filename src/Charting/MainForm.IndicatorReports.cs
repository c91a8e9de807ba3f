/*
 * Nested helper classes that tie MainForm state to event handlers and list callbacks, plus a test
 * registry that writes indicator checks into a text report. Each handler class holds the fields
 * its callback needs, such as the host form, a chart panel, an editor or a setting, and forwards
 * to a MainForm or ChartPanel method when called. CheckSyncState re-reads the instrument catalog
 * and chooses between a full symbol-list rebuild and a lighter item refresh. ActionRegistry
 * collects named steps that pass its filter. Its report steps compare script results with built-in
 * calculations or exercise the result cache, appending lines to Report.
 */
using App;
using Experts;
using ZalvaRa.Terminal;
using Resources;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Charting
{
    public partial class MainForm : Form
    {
        private sealed partial class CacheSyncChecker
        {
            private sealed partial class CacheSyncAction
            {
                /// <summary>
                /// Detects whether a catalog refresh added, removed or renamed instruments by
                /// comparing the sorted key list before and after the refresh. Sorting makes the
                /// comparison ignore dictionary order, so a reordered but identical key set counts
                /// as unchanged.
                /// </summary>
                public void CheckSyncState()
                {
                    // Leaves at once when this action's counter no longer matches the owner's
                    // RetryCount, or when the owner is closing. This stops it from touching the
                    // catalog or UI in either case.
                    if (Owner.Counter != Owner.Owner.RetryCount || Owner.Owner.IsClosing)
                        return;
                    var separatorBefore = StringTable.fs();
                    var keysBefore = Owner.Owner.itemCatalog.Instruments.Keys.OrderBy(key => key).ToArray();
                    var joinedBefore = string.Join(separatorBefore, keysBefore);
                    // Refresh runs between the two snapshots, so any change in keys must come from
                    // this call.
                    Owner.Owner.itemCatalog.Refresh(Arguments);
                    var separatorAfter = StringTable.fs();
                    var keysAfter = Owner.Owner.itemCatalog.Instruments.Keys.OrderBy(key => key).ToArray();
                    var joinedAfter = string.Join(separatorAfter, keysAfter);
                    // A changed key set needs the symbol list rebuilt. An unchanged one only
                    // refreshes the existing items, passing null instead of a set of names.
                    if (joinedBefore != joinedAfter) Owner.Owner.RebuildSymbolList();
                    else Owner.Owner.RefreshItems((HashSet<string>)null);
                    // When StateMap exists, every current instrument key is passed as changed,
                    // whichever branch ran above.
                    if (Owner.Owner.StateMap != null)
                        Owner.Owner.RefreshChangedItems(new HashSet<string>(Owner.Owner.itemCatalog.Instruments.Keys));
                }
            }
        }

        private sealed class ResultHolder
        {
            public CodeEditor Result;
            public MainForm Host;
        }

        private sealed class TabPageState
        {
            public ResultHolder Holder;
            public TabPage Page;

            /// <summary>
            /// The tab text comes from Holder.Result, not from the editor argument, so Holder must
            /// be set before this handler fires.
            /// </summary>
            public void UpdateTab(CodeEditor editor)
            {
                Page.Text = Holder.Result.Title();
                Holder.Host.UpdateEditorTitle();
            }
        }

        private sealed class FormBuildState
        {
            public SplitContainer Splitter;
            public MainForm Host;

            /// <summary>
            /// The SplitterDistance setter can throw when 230 pixels does not fit the container's
            /// current size and its panel minimums. The empty catch leaves the distance as it was
            /// in that case.
            /// </summary>
            public void SetSplitterDistance(System.Object sender, EventArgs e)
            {
                try { Splitter.SplitterDistance = 230; }
                catch { }
            }
        }

        /// <summary>
        /// Bound to a single editor: RunTest saves its file, ResetTest refreshes its problem list
        /// and ShowReport asks the host to close it as a document.
        /// </summary>
        private sealed class ResultActions
        {
            public CodeEditor Editor;
            public MainForm Host;

            public void RunTest(System.Object sender, EventArgs e) { Editor.SaveFile(); }

            public void ResetTest(System.Object sender, EventArgs e) { Editor.RefreshProblems(); }

            public void ShowReport(System.Object sender, EventArgs e) { Host.CloseDocument(Editor); }
        }

        private sealed class ResultMatcher
        {
            public CodeEditor Target;

            /// <summary>
            /// Both sides are cast to object, so this is a reference check: only the pair holding
            /// this exact editor instance matches.
            /// </summary>
            public bool MatchesTarget(KeyValuePair<string, CodeEditor> pair) { return (object)pair.Value == (object)Target; }
        }

        #region Şablon menüsü ve gösterge listesi

        private sealed class DropDownBuilder
        {
            public ToolStripDropDownButton DropDown;
            public MainForm Host;

            /// <summary>
            /// Each menu item gets its own handler instance, so every item remembers its own
            /// section and option. The text is translated once, when the item is added.
            /// </summary>
            public void AddDropDownItem(string text, string section, string option)
            {
                var handler = new DropDownItemHandler();
                handler.Parent = this;
                handler.Section = section;
                handler.Option = option;
                DropDown.DropDownItems.Add(Translations.Translate(text), null, handler.OnClick);
            }

            private sealed class DropDownItemHandler
            {
                public DropDownBuilder Parent;
                public string Section;
                public string Option;

                public void OnClick(System.Object sender, EventArgs e)
                {
                    // Passes the captured section and option with a null third argument.
                    Parent.Host.CreateScriptFile(Section, Option, (string)null);
                }
            }
        }

        private sealed class ColumnNames
        {
            public string[] Names;
        }

        private sealed class PathWalkState
        {
            public ColumnNames Source;
            public int Index;

            /// <summary>
            /// Matches only nodes with no Tag whose text equals Names[Index]. Index must stay
            /// within Names or the lookup throws.
            /// </summary>
            public bool MatchesNode(TreeNode node) { return node.Tag == null && node.Text == Source.Names[Index]; }
        }

        private sealed class SeriesFilter
        {
            public string Name;

            /// <summary>
            /// Plain string equality, so the match is ordinal and case-sensitive.
            /// </summary>
            public bool MatchesName(IndicatorInfo series) { return series.Category == Name; }
        }

        private sealed class NodeSelectHandler
        {
            public SeriesFilter Filter;
            public string Path;
            public MainForm Host;

            /// <summary>
            /// Opens settings by the stored Path; Filter is not read here.
            /// </summary>
            public void OnSelect(System.Object sender, EventArgs e) { Host.OpenDisplaySettingsByName(Path); }
        }

        private sealed class LanguageMenuBinder
        {
            public string Text;
            public MainForm Host;

            public void OnRequest(System.Object sender, EventArgs e) { Host.SetDrawingMode(Text); }
        }

        private sealed class IndicatorListProvider
        {
            public MainForm Host;
            public ChartPanel Context;

            /// <summary>
            /// Each row's key is the setting object itself. EditIndicator and RemoveIndicator cast
            /// that key back, so they must only receive keys taken from these rows.
            /// </summary>
            public List<KeyValuePair<object, string[]>> BuildIndicatorRows()
            {
                return Context.Settings.Gostergeler
                    .Select(indicator => ToRow(indicator))
                    .ToList();
            }

            public void EditIndicator(object item) { Host.OpenDisplaySettings(Context, (GostergeAyar)item); }

            public void RemoveIndicator(object item) { Context.RemoveIndicator((GostergeAyar)item); }

            private static KeyValuePair<object, string[]> ToRow(GostergeAyar indicator)
            {
                // The second column shows one of two translated texts, chosen by SeparatePane.
                return new KeyValuePair<object, string[]>(indicator, new[] { IndicatorCatalog.BuildLabel(indicator),
                    IndicatorCatalog.GetInfo(indicator).SeparatePane ? Translations.Translate(StringTable.aDV()) : Translations.Translate(StringTable.aDu()) });
            }
        }

        private sealed class IndicatorActionHandlers
        {
            public MainForm Host;
            public ChartPanel Context;
            public GostergeAyar Indicator;

            public void OpenIndicator(System.Object sender, EventArgs e) { Host.OpenDisplaySettings(Context, Indicator); }

            /// <summary>
            /// RemoveAndRefresh and DeleteIndicator do the same two steps: remove from the panel,
            /// then save the chart layout so the removal persists.
            /// </summary>
            public void RemoveAndRefresh(System.Object sender, EventArgs e) { Context.RemoveIndicator(Indicator); Host.SaveChartLayout(); }

            public void DeleteIndicator(System.Object sender, EventArgs e) { Context.RemoveIndicator(Indicator); Host.SaveChartLayout(); }

            public void ShowDetails(System.Object sender, EventArgs e) { Host.ShowSeriesSummary(Context); }
        }

        private sealed class ObjectListProvider
        {
            public MainForm Host;
            public ChartPanel Context;

            public List<KeyValuePair<object, string[]>> BuildObjectRows()
            {
                return Context.Settings.Nesneler
                    .Select(item => ToRow(item))
                    .ToList();
            }

            public void EditObject(object item) { Host.OpenObjectSettings(Context, (NesneAyar)item); }

            public void RemoveObject(object item) { Context.RemoveObject((NesneAyar)item); }

            /// <summary>
            /// Builds three columns: name, translated type, and a price column. The price column
            /// shows a fixed text when the type equals one specific value or the panel has no
            /// instrument. Otherwise it shows P1 formatted by the instrument.
            /// </summary>
            public KeyValuePair<object, string[]> ToRow(NesneAyar item)
            {
                return new KeyValuePair<object, string[]>(item, new[] { item.Ad, Translations.Translate(ChartObjectTypes.Translate(item.Tur)),
                    item.Tur == StringTable.GetString119() || Context.Instrument == null ? StringTable.GetString18() : Context.Instrument.FormatPrice(item.P1) });
            }
        }

        private sealed class ChartBinder
        {
            public MainForm Host;
            public ChartPanel Context;

            /// <summary>
            /// The stored Context is passed as the first argument, so the new chart is created
            /// relative to this panel.
            /// </summary>
            public ChartPanel LoadContext(string symbol, string timeframe) { return Host.CreateChart(Context, symbol, timeframe); }
        }

        #endregion

        private sealed class NameMatcher
        {
            public string Name;

            public bool MatchesName(Instrument instrument)
            {
                // OrdinalIgnoreCase makes names that differ only in letter case match.
                return string.Equals(instrument.Name, Name, StringComparison.OrdinalIgnoreCase);
            }
        }

        #region Komut Testleri

        private sealed partial class ActionRegistry
        {
            public string Folder;
            public string[] Filters;
            public StringBuilder Report;
            public CultureInfo Culture;
            /// <summary>
            /// Named steps, each returning a Form or null; only steps accepted by AddEntry are
            /// added.
            /// </summary>
            public List<KeyValuePair<string, Func<Form>>> Entries;
            public Form ActiveForm;
            public Action BeforeStep;
            public Func<ChartPanel> ContextProvider;
            public Func<string, Dictionary<string, string>, IList<Candle>, OzelSonuc> IndicatorRunner;
            public Func<string, double[], double[], int, double, string> SeriesComparer;
            public Func<string, int, string, GostergeAyar> IndicatorFactory;
            public List<KeyValuePair<string, ChartPanel>> Contexts;
            public Dictionary<string, ExpertHost> ChartViews;
            public Action<string[]> SaveFiles;
            public Func<string, int, Form> FormFactory;
            /// <summary>
            /// PageIndex, CurrentForm and PollTimer are not used in this part of the class.
            /// </summary>
            public int PageIndex;
            public Form CurrentForm;
            public Timer PollTimer;
            public MainForm ChartHost;

            public void AddEntry(string name, Func<Form> step)
            {
                // An empty Filters array accepts every step. Otherwise the name must appear
                // exactly, case-sensitive, in Filters.
                if (Filters.Length == 0 || Filters.Contains(name)) Entries.Add(new KeyValuePair<string, Func<Form>>(name, step));
            }

            public void CloseDialog()
            {
                // DialogResult is set to Cancel before closing, so code reading the result sees a
                // cancel. The field is cleared afterward, so a second call does nothing.
                if (ActiveForm != null) { ActiveForm.DialogResult = DialogResult.Cancel; ActiveForm.Close(); ActiveForm.Dispose(); ActiveForm = null; }
            }

            public OzelSonuc EvaluateIndicator(string file, Dictionary<string, string> inputs, IList<Candle> bars)
            {
                // The setting uses a fixed type and price source, with only the file and inputs
                // varying. ContextProvider is called for both instrument and timeframe, so the
                // delegate must return the same panel on each call.
                return ResultCache.RunIndicator(
                    new GostergeAyar { Tur = StringTable.iS(), Dosya = file, Girdiler = inputs, Fiyat = StringTable.@is() },
                    bars, AccountMonitor.BuildSymbolInfo(ContextProvider().Instrument, ContextProvider().Settings.Tf), null);
            }

            /// <summary>
            /// Compares only the last window positions of the shorter array. For example, lengths
            /// 500 and 480 with window 100 give length 480 and indices 380 to 479. A window larger
            /// than the length is clamped to start at 0.
            /// </summary>
            public string CompareSeries(string name, double[] actual, double[] expected, int window, double tolerance)
            {
                // A null series on either side gives just the name plus a fixed text, with no
                // statistics.
                if (actual == null || expected == null) return name + StringTable.aMq();
                var length = Math.Min(actual.Length, expected.Length);
                int compared = 0, mismatched = 0;
                double maxDiff = 0;
                for (int i = Math.Max(0, length - window); i < length; i++)
                {
                    var actualNaN = double.IsNaN(actual[i]); var expectedNaN = double.IsNaN(expected[i]);
                    // A NaN on both sides is skipped without counting. A NaN on only one side
                    // counts as a mismatch and adds nothing to maxDiff.
                    if (actualNaN || expectedNaN) { if (actualNaN != expectedNaN) mismatched++; continue; }
                    compared++; maxDiff = Math.Max(maxDiff, Math.Abs(actual[i] - expected[i]));
                }
                // Passes only when at least one value pair was compared, the largest difference is
                // within tolerance, and there are no NaN mismatches. A window of 0 therefore
                // always fails.
                return string.Format(Culture, StringTable.aMR(), name, compared, maxDiff, mismatched,
                    compared > 0 && maxDiff <= tolerance && mismatched == 0 ? StringTable.GetString330() : StringTable.aLr());
            }

            public Form ExportSettings()
            {
                // Each entry key is a path relative to the cache directory. Its parent folder is
                // created first, so keys with subfolders can be written.
                foreach (var entry in MainForm.accountLabels)
                {
                    var path = Path.Combine(ResultCache.GetCacheDirectory(), entry.Key);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllText(path, entry.Value);
                }

                var settingsPath = Path.Combine(ExpertCompiler.ExpertsFolder(), StringTable.aMr());
                Directory.CreateDirectory(Path.GetDirectoryName(settingsPath));
                File.WriteAllText(settingsPath, StringTable.aMS());
                // Suggestions are refreshed after the settings file is written, so the refresh can
                // see the new file.
                ChartHost.RefreshSuggestions();

                // The bar count falls back to 0 when the panel has no series. The last figure
                // counts cached files accepted by StartsWithMarker.
                Report.AppendLine(StringTable.aMs() + ContextProvider().GetTitle() + StringTable.aMT() + (ContextProvider().Series != null ? ContextProvider().Series.Bars.Count : 0) + StringTable.aMt() +
                               ResultCache.GetCachedFiles().Count(StartsWithMarker));
                return null;
            }

            public Form WriteIndicatorReport()
            {
                // Loads each cached file accepted by StartsWithMarkerAlt and writes one report
                // line per file.
                foreach (var file in ResultCache.GetCachedFiles().Where(StartsWithMarkerAlt))
                {
                    var messages = new List<string>();
                    var watch = Stopwatch.StartNew();
                    var error = ResultCache.LoadScript(file, messages, true);
                    // When LoadScript returns null, the line lists up to four messages accepted by
                    // ContainsFirstMarker. Otherwise it shows the returned value and the elapsed
                    // milliseconds.
                    Report.AppendLine(StringTable.aMU() + file + StringTable.ds() +
                        (error == null ? StringTable.nH() + string.Join(StringTable.jZ(), messages.Where(ContainsFirstMarker).Take(4).ToArray())
                                    : StringTable.aMu() + watch.ElapsedMilliseconds + StringTable.aLp()));
                }
                return null;
            }

            public Form WriteIndicatorTable()
            {
                var bars = ContextProvider().Series.Bars;
                var count = bars.Count;
                Report.AppendLine(StringTable.aMV() + count);
                // Reference series from the built-in calculator; each Calculate result's first
                // array is used as the expected line.
                double[] average14 = IndicatorCatalog.Calculate(bars, IndicatorFactory(StringTable.tW(), 14, StringTable.tn()))[0];
                double[] average20 = IndicatorCatalog.Calculate(bars, IndicatorFactory(StringTable.tW(), 20, StringTable.tn()))[0];
                double[] averageAlt14 = IndicatorCatalog.Calculate(bars, IndicatorFactory(StringTable.tW(), 14, StringTable.tO()))[0];
                double[] oscillator14 = IndicatorCatalog.Calculate(bars, IndicatorFactory(StringTable.nq(), 14, null))[0];
                var bands = IndicatorCatalog.Calculate(bars, IndicatorCatalog.CreateSettings(StringTable.ty()));
                var fractals = IndicatorCatalog.Calculate(bars, IndicatorCatalog.CreateSettings(StringTable.Wz()));
                // selectSeries picks one output line from a script result by index, for example 0
                // for the main line and 1 for the second band.
                Func<OzelSonuc, int, double[]> selectSeries = GetLineValues;

                // A window of count compares the whole overlap; 1e-9 expects a near-exact match.
                Report.AppendLine(StringTable.fj() + SeriesComparer(StringTable.aMv(), selectSeries(IndicatorRunner(StringTable.aMW(), null, bars), 0), average14, count, 1e-9));
                // This check uses different inputs and compares only the last 200 bars with a
                // looser 1e-6 tolerance.
                Report.AppendLine(StringTable.fj() + SeriesComparer(StringTable.aMw(), selectSeries(IndicatorRunner(StringTable.aMW(), new Dictionary<string, string> { { StringTable.aMX(), StringTable.Oh() } }, bars), 0), averageAlt14, 200, 1e-6));
                Report.AppendLine(StringTable.fj() + SeriesComparer(StringTable.aMx(), selectSeries(IndicatorRunner(StringTable.aMY(), null, bars), 0), average14, count, 1e-9));
                Report.AppendLine(StringTable.fj() + SeriesComparer(StringTable.aMy(), selectSeries(IndicatorRunner(StringTable.aMZ(), null, bars), 0), average20, count, 1e-9));
                Report.AppendLine(StringTable.fj() + SeriesComparer(StringTable.aMz(), selectSeries(IndicatorRunner(StringTable.amA(), null, bars), 0), oscillator14, count, 1e-6));
                Report.AppendLine(StringTable.fj() + SeriesComparer(StringTable.ama(), selectSeries(IndicatorRunner(StringTable.amB(), null, bars), 0), oscillator14, count, 1e-6));
                var bandResult = IndicatorRunner(StringTable.amb(), null, bars);
                Report.AppendLine(StringTable.fj() + SeriesComparer(StringTable.amC(), selectSeries(bandResult, 0), bands[0], count, 1e-9));
                Report.AppendLine(StringTable.fj() + SeriesComparer(StringTable.amc(), selectSeries(bandResult, 1), bands[1], count, 1e-9));
                var colorResult = IndicatorRunner(StringTable.amD(), null, bars);
                if (colorResult.Hata != null) Report.AppendLine(StringTable.amd() + colorResult.Hata);
                else
                {
                    // The first drawing's value and color-index arrays are counted. A null color
                    // array gives -1, which fails the check.
                    var drawing = colorResult.Cizimler[0];
                    var valueCount = drawing.V[0].Count(IsNumber);
                    var colorCount = drawing.RenkIdx != null ? drawing.RenkIdx.Count(IsOne) : -1;
                    double maxDiff = 0;
                    // Over the last 300 bars, checks that output 0 equals reference band 0 minus
                    // output 1. NaN differences are skipped.
                    for (int i = Math.Max(0, count - 300); i < count; i++)
                    {
                        double x = bands[0][i] - colorResult.Duz[1][i];
                        if (!double.IsNaN(x)) maxDiff = Math.Max(maxDiff, Math.Abs(x - colorResult.Duz[0][i]));
                    }
                    // Passes when more than half the bars have a value, at least one color index
                    // is 1 and the largest difference is below 1e-9. With 1000 bars that means
                    // over 500 values.
                    Report.AppendLine(string.Format(Culture, StringTable.amE(), valueCount, colorCount, maxDiff,
                        valueCount > count / 2 && colorCount > 0 && maxDiff < 1e-9 ? StringTable.GetString330() : StringTable.aLr()));
                }

                var fractalResult = IndicatorRunner(StringTable.ame(), null, bars);
                if (fractalResult.Hata != null) Report.AppendLine(StringTable.amF() + fractalResult.Hata);
                else
                {
                    int matched = 0, mismatched = 0, present = 0;
                    // Skips two bars at each end and checks both fractal lines. Only presence is
                    // compared, value against NaN, not the values themselves.
                    for (int i = 2; i < count - 2; i++)
                        for (int j = 0; j < 2; j++)
                        {
                            var ok1 = !double.IsNaN(fractalResult.Duz[j][i]); var ok2 = !double.IsNaN(fractals[j][i]);
                            if (ok1) present++;
                            if (ok1 == ok2) matched++; else mismatched++;
                        }
                    // Passes only when every presence flag agrees and at least one value exists.
                    Report.AppendLine(StringTable.amf() + present + StringTable.amG() + matched + StringTable.amg() + mismatched + (mismatched == 0 && present > 0 ? StringTable.amh() : StringTable.amH()));
                }

                var signalResult = IndicatorRunner(StringTable.amI(), null, bars);
                // Because ?? binds looser than +, an error text replaces the whole count summary.
                // Without an error the line shows the count of each output and a final marker
                // based on whether output 0 has any value.
                Report.AppendLine(StringTable.ami() + (signalResult.Hata ?? StringTable.amJ() + signalResult.Duz[0].Count(IsNumber2) +
                    StringTable.amj() + signalResult.Duz[1].Count(IsNumber3) +
                    (signalResult.Duz[0].Any(IsNumber4) ? StringTable.amh() : StringTable.amK())));

                var shiftedResult = IndicatorRunner(StringTable.Om(), null, bars);
                // The window count minus 20 leaves out the earliest 20 positions of the overlap.
                Report.AppendLine(StringTable.fj() + SeriesComparer(StringTable.amk(), selectSeries(shiftedResult, 0), oscillator14, count - 20, 1e-6));
                var lastResult = IndicatorRunner(StringTable.On(), null, bars);
                Report.AppendLine(StringTable.fj() + SeriesComparer(StringTable.amL(), selectSeries(lastResult, 0), average14, count, 1e-9));
                return null;
            }

            public Form WriteTimingReport()
            {
                // Needs at least two bars, since indices count-2 and count-1 are read.
                var bars = ContextProvider().Series.Bars;
                var count = bars.Count;
                var partial = new List<Candle>(bars.Take(count - 1));
                var settings = new GostergeAyar { Tur = StringTable.iS(), Dosya = StringTable.Oo() };
                var symbol = AccountMonitor.BuildSymbolInfo(ContextProvider().Instrument, ContextProvider().Settings.Tf);
                var first = ResultCache.RunIndicator(settings, partial, symbol, null);
                // Falls back to NaN when the first run returns no output lines.
                var firstValue = first.Duz.Count > 0 ? first.Duz[0][count - 2] : double.NaN;
                partial.Add(bars[count - 1]);
                var second = ResultCache.RunIndicator(settings, partial, symbol, null);
                var secondValue = second.Duz[0][count - 1];

                var lastBar = partial[count - 1];
                // The last bar's close is nudged upward and the high is raised if needed, so the
                // changed bar stays consistent. Assigning it back puts the changed bar into the
                // list even if Candle is a value type.
                lastBar.C += 0.0001;
                lastBar.H = Math.Max(lastBar.H, lastBar.C);
                partial[count - 1] = lastBar;
                var third = ResultCache.RunIndicator(settings, partial, symbol, null);
                var thirdValue = third.Duz[0][count - 1];
                // Running again on unchanged input checks that the cache returns the same result
                // object. ReferenceEquals tests identity, not equal values.
                var repeated = ResultCache.RunIndicator(settings, partial, symbol, null);
                Report.AppendLine(string.Format(Culture, StringTable.aml(), firstValue, secondValue, count - 1,
                    thirdValue, count, ReferenceEquals(third, repeated),
                    firstValue == 0 && secondValue == count - 1 && thirdValue == count && ReferenceEquals(third, repeated) ? StringTable.GetString330() : StringTable.aLr()));

                // Starts from count-5 bars and adds the last five one at a time, running after
                // each step. The cached result is then compared with a single full run at 1e-12.
                var growing = new List<Candle>(bars.Take(count - 5));
                var growingSettings = new GostergeAyar { Tur = StringTable.iS(), Dosya = StringTable.amA() };
                ResultCache.RunIndicator(growingSettings, growing, symbol, null);
                for (int i = count - 5; i < count; i++) { growing.Add(bars[i]); ResultCache.RunIndicator(growingSettings, growing, symbol, null); }
                var cached = ResultCache.GetCachedResult(growingSettings).Duz[0];
                var full = IndicatorRunner(StringTable.amA(), null, bars).Duz[0];
                Report.AppendLine(StringTable.fj() + SeriesComparer(StringTable.amM(), cached, full, count, 1e-12));

                // A new settings object is timed first on count-1 bars, then again after one bar
                // is added. Both timings are reported without a pass or fail mark.
                var timedSettings = new GostergeAyar { Tur = StringTable.iS(), Dosya = StringTable.amA() };
                var timedBars = new List<Candle>(bars.Take(count - 1));
                var watch = Stopwatch.StartNew();
                ResultCache.RunIndicator(timedSettings, timedBars, symbol, null);
                var fullTime = watch.Elapsed.TotalMilliseconds;
                timedBars.Add(bars[count - 1]); watch.Restart();
                ResultCache.RunIndicator(timedSettings, timedBars, symbol, null);
                var incrementalTime = watch.Elapsed.TotalMilliseconds;
                Report.AppendLine(string.Format(Culture, StringTable.amm(), fullTime, incrementalTime));
                return null;
            }
        }

        #endregion
    }
}
