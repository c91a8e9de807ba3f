/*
 * Builds and starts the timed check runners of the main window. Each starter creates one runner
 * object, fills its fields and steps from the window's state and settings, then starts a Windows
 * Forms timer whose Tick handler drives that runner. Every runner takes its output prefix from
 * TestOutputFolder. Only the menu-action runner also drops the steps that TestNameFilter leaves
 * out. ModalDialogHandler's fields are shared by that runner's steps, and its helpers read the
 * live active chart, apply or run custom indicator files and read global variables.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using App;
using Resources;
using ZalvaRa.Ea;
using ZalvaRa.Terminal;

namespace Charting
{
    /// <summary>
    /// The starters of the self-test runners that DispatchStartupMode names, and the state part
    /// of ModalDialogHandler. Each runner writes its log and screenshots to the folder the
    /// output variable names (the temp folder when unset), then closes the window.
    /// </summary>
    public partial class MainForm : Form
    {
        /// <summary>
        /// A null or empty variable falls back to Path.GetTempPath(). TrimEnd strips every trailing
        /// separator before one is appended, so out\logs, out\logs\ and out\logs\\ all come back as
        /// out\logs\.
        /// </summary>
        private static string TestOutputFolder()
        {
            string folder = Environment.GetEnvironmentVariable(StringTable.GetString28());
            if (string.IsNullOrEmpty(folder)) folder = Path.GetTempPath();
            // CreateDirectory also makes any missing parent folders and does nothing when the
            // folder already exists, so every starter can call this again.
            Directory.CreateDirectory(folder);
            // The runners name their files as this prefix plus a name, so it ends in a separator.
            return folder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Splits at commas and drops empty pieces, so "A,,B," gives A and B. Spaces are kept, so
        /// "A, B" gives A and " B", and " B" equals no step name. When the variable is null, the
        /// table string at index 18 is split instead.
        /// </summary>
        private static string[] TestNameFilter()
        {
            return (Environment.GetEnvironmentVariable(StringTable.GetString29()) ?? StringTable.GetString18()).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// The expert engine, editor and symbols-dialog checks.
        /// </summary>
        private void RegisterMenuActions()
        {
            // BaseTitle receives the output-folder prefix from TestOutputFolder, not a window
            // title. The log and the entry list start empty.
            var handler = new ModalDialogHandler { Owner = this, BaseTitle = TestOutputFolder(), Culture = CultureInfo.InvariantCulture, LogBuilder = new StringBuilder(), MenuEntries = new List<KeyValuePair<string, Func<Form>>>(), Counter = -1 };
            // DataFolder takes ResultCache's cache directory and CacheFolder takes the experts
            // folder, so SourceFilePath below lies under the experts folder.
            handler.DataFolder = ResultCache.GetCacheDirectory();
            handler.CacheFolder = ExpertCompiler.ExpertsFolder();
            handler.SourceFilePath = Path.Combine(handler.CacheFolder, ScriptPath);
            // The script is written only when no file is there yet, so a file already at
            // SourceFilePath is kept as it is.
            if (!File.Exists(handler.SourceFilePath))
            {
                // WriteAllText does not create folders, so the parent folder is made first; this
                // matters when ScriptPath holds a subfolder.
                Directory.CreateDirectory(Path.GetDirectoryName(handler.SourceFilePath));
                File.WriteAllText(handler.SourceFilePath, RsiScriptSource);
            }
            string[] filter = TestNameFilter();
            // An empty filter admits every step. Otherwise Contains compares whole names with
            // ordinal, case-sensitive equality, so "runchecks" or a prefix such as "Verify" admits
            // nothing. Entries keep the order of the add calls below, whatever the filter's order:
            // "RunChecks,VerifyViewCount" yields VerifyViewCount first, then RunChecks.
            Action<string, Func<Form>> add = (name, step) => { if (filter.Length == 0 || filter.Contains(name)) handler.MenuEntries.Add(new KeyValuePair<string, Func<Form>>(name, step)); };
            add("VerifyDeviceState", handler.VerifyDeviceState);
            add("RunTimingBenchmark", handler.RunTimingBenchmark);
            add("ResetWorkspace", handler.ResetWorkspace);
            add("PrepareInputFile", handler.PrepareInputFile);
            add("CheckCursorLine", handler.CheckCursorLine);
            add("ClearLastLine", handler.ClearLastLine);
            add("VerifyTwoWindows", handler.VerifyTwoWindows);
            add("DeleteGeneratedFiles", handler.DeleteGeneratedFiles);
            add("MinimizeWindow", handler.MinimizeWindow);
            add("CheckWindowBounds", handler.CheckWindowBounds);
            add("CloseAllWindows", handler.CloseAllWindows);
            add("RedrawOutput", handler.RedrawOutput);
            add("RedrawEditor", handler.RedrawEditor);
            add("VerifyViewProperties", handler.VerifyViewProperties);
            add("VerifyViewCount", handler.VerifyViewCount);
            add("VerifyProcessValues", handler.VerifyProcessValues);
            add("VerifyNumericValues", handler.VerifyNumericValues);
            add("VerifyMixedValues", handler.VerifyMixedValues);
            add("VerifyGlobalVariable", handler.VerifyGlobalVariable);
            add("VerifyMeasurements", handler.VerifyMeasurements);
            add("OpenSampleDocument", handler.OpenSampleDocument);
            add("VerifyObjectArray", handler.VerifyObjectArray);
            add("OpenSecondSample", handler.OpenSecondSample);
            add("VerifyDeviceFields", handler.VerifyDeviceFields);
            add("OpenViewForTest", handler.OpenViewForTest);
            add("RedrawActiveView", handler.RedrawActiveView);
            add("VerifyPointArray", handler.VerifyPointArray);
            add("VerifyLocations", handler.VerifyLocations);
            add("RedrawCurrentView", handler.RedrawCurrentView);
            add("RunChecks", handler.RunChecks);
            add("OpenScenarioFile", handler.OpenScenarioFile);
            add("RefreshView", handler.RefreshView);
            add("RunTreeValidation", handler.RunTreeValidation);
            add("UnhideFirstSymbol", handler.UnhideFirstSymbol);
            add("CheckSymbolChildren", handler.CheckSymbolChildren);
            add("ValidateContextMenu", handler.ValidateContextMenu);
            add("ClearTempFiles", handler.ClearTempFiles);
            // Interval is in milliseconds, so 6000 gives a tick about every six seconds. A Windows
            // Forms timer raises Tick on the UI thread through the message loop, so no tick can
            // run before this method returns.
            handler.RefreshTimer = new Timer { Interval = 6000 };
            handler.RefreshTimer.Tick += handler.OnStepTimerTick;
            handler.RefreshTimer.Start();
        }

        /// <summary>
        /// The global variables window and a script that uses them.
        /// </summary>
        private void SetupWindowAndTimer()
        {
            // No name filter applies here; all five steps are added.
            var runner = new ScenarioRunner { Host = this, BasePath = TestOutputFolder(), Log = new StringBuilder(), Steps = new List<Action>() };
            runner.OutputPath = Path.Combine(runner.BasePath, ScriptWindowTag);
            runner.AddStep(runner.Prepare);
            runner.AddStep(runner.Finish);
            runner.AddStep(runner.RunSearch);
            runner.AddStep(runner.SaveReport);
            runner.AddStep(runner.Cleanup);
            // Timer and StepTimer point to one and the same Timer instance, so the single Tick
            // subscription below serves both fields.
            runner.Timer = runner.StepTimer = new Timer { Interval = 6000 };
            runner.Timer.Tick += runner.OnTimerTick;
            runner.Timer.Start();
        }

        /// <summary>
        /// The history views: modes, periods, history on the chart.
        /// </summary>
        private void StartHistoryTimer()
        {
            var runner = new HistoryScenarioRunner { Host = this, BasePath = TestOutputFolder(), Log = new StringBuilder(), Steps = new List<Action>() };
            // The five history settings are copied before the timer starts, so they hold the
            // values as they stood before any step ran.
            runner.SavedKip = settings.GecmisKip;
            runner.SavedPeriod = settings.GecmisDonem;
            runner.SavedStart = settings.GecmisBas;
            runner.SavedEnd = settings.GecmisBit;
            runner.SavedGraphed = settings.GecmisGrafikte;
            runner.AddStep(runner.WriteSummary);
            runner.AddStep(runner.StartMonitor);
            runner.AddStep(runner.ProcessGroups);
            runner.AddStep(runner.WriteSelection);
            runner.AddStep(runner.RestoreSettings);
            runner.Timer = new Timer { Interval = 6000 };
            runner.Timer.Tick += runner.OnTimerTick;
            runner.Timer.Start();
        }

        /// <summary>
        /// The trade report window's entries, then the window closes.
        /// </summary>
        private void StartIdleTimer()
        {
            var writer = new ResultWindowWriter { Host = this, BasePath = TestOutputFolder() };
            writer.Timer = new Timer { Interval = 6000 };
            writer.Timer.Tick += writer.OnTimerTick;
            writer.Timer.Start();
        }

        /// <summary>
        /// Price-alert e-mail, chart symbol and algo-trading settings, restored at the end.
        /// </summary>
        private void RunSetupSequence()
        {
            var runner = new MailScenarioRunner { Host = this, BasePath = TestOutputFolder(), Log = new StringBuilder(), Steps = new List<Action>() };
            // The ten values are copied now, and the generic type list must match the argument
            // order: bool, string, int, bool, string, string, string, int, bool, bool. Swapping
            // two arguments of one type, such as SmtpSunucu and EpostaKime, still compiles but
            // stores each in the other's position.
            runner.Settings = new SettingsSnapshot<bool, string, int, bool, string, string, string, int, bool, bool>(settings.EpostaAcik, settings.SmtpSunucu, settings.SmtpPort, settings.SmtpSsl, settings.EpostaKime, settings.EpostaKimden, settings.VarsSema, CandleSeries.MaxBars, settings.AlgoGrafikDegisince, settings.AlgoAcik);
            runner.AddStep(runner.ConfigureMailTest);
            runner.AddStep(runner.RunMailTest);
            runner.AddStep(runner.RunAlgorithmTest);
            runner.AddStep(runner.RestoreSettings);
            runner.Timer = new Timer { Interval = 6000 };
            runner.Timer.Tick += runner.OnTimerTick;
            runner.Timer.Start();
        }

        /// <summary>
        /// Opens the chart dialogs one by one and reports the contrast problems of each.
        /// </summary>
        private void RunStartupSequence()
        {
            // Chart is read once here, so this runner keeps the document that was active at start,
            // while ModalDialogHandler.GetChart reads the active document afresh on every call.
            // Steps are name-keyed pairs, and no name filter applies.
            var runner = new TestRunner { Owner = this, ReportFolder = TestOutputFolder(), Log = new StringBuilder(), Steps = new List<KeyValuePair<string, Action>>(), Chart = chartHost2.ActiveDocument };
            runner.AddStep("RunBasicChecks", runner.RunBasicChecks);
            runner.AddStep("RunAdvancedChecks", runner.RunAdvancedChecks);
            runner.AddStep("RunSyntheticTest", runner.RunSyntheticTest);
            runner.AddStep("RunLayoutCheck", runner.RunLayoutCheck);
            runner.AddStep("OpenWizard", runner.OpenWizard);
            runner.AddStep("ShowCurrentObject", runner.ShowCurrentObject);
            runner.AddStep("RefreshChart", runner.RefreshChart);
            runner.Finished = runner.RunNextStep;
            runner.FinishTimer = new Timer { Interval = 6000 };
            runner.FinishTimer.Tick += runner.OnFinishTick;
            runner.FinishTimer.Start();
        }

        /// <summary>
        /// The main window and the given form together, as one image of the screen area both
        /// cover.
        /// </summary>
        private void SaveFormScreenshot(Form form, string path)
        {
            // Union gives the smallest rectangle holding both windows: main window (0, 0, 800,
            // 600) and form (700, 500, 300, 200) give (0, 0, 1000, 700), so any screen area
            // between them is included too.
            System.Drawing.Rectangle area = form == this ? Bounds : System.Drawing.Rectangle.Union(Bounds, form.Bounds);
            Program.SaveWindowsImage(area, path, form == this ? new[] { Handle } : new[] { Handle, form.Handle });
        }

        /// <summary>
        /// The step bodies' cached predicates and selectors, created on first use.
        /// </summary>
        private sealed partial class ActionContext
        {
            /// <summary>
            /// Being static, each cached delegate is shared by all ActionContext instances and
            /// stays null until first assigned.
            /// </summary>
            private static Func<Button, bool> buttonFilter;
            private static Func<Control, bool> controlEnabledFilter;
            private static Func<KeyValuePair<string, int>, string> keyToName;
            private static Func<string, bool> stringFilter;
            private static Func<ToolStripItem, string> itemNameSelector, itemNameSelector2;
            private static Func<TabPage, string> tabPageNameSelector;
            private static Func<TreeNode, bool> nodeFilter, rootNodeFilter, nodeCountFilter, leafNodeFilter, nodeMatchFilter;
            private static Func<TreeNode, string> nodeNameSelector, nodeTextSelector;
            private static Func<string, string> stringSelector;
            private static Func<ToolStrip, IEnumerable<ToolStripButton>> toolStripButtonSelector;
            private static Func<ToolStripButton, bool> buttonItemFilter;
            private static Func<ToolStripItem, bool> hasItemFilter, hasItemFilterB, hasSecondFilter, splitButtonFilter, placementFilter, countFilter, toolStripItemFilterG;
            private static Func<ToolStripDropDownItem, IEnumerable<ToolStripItem>> dropDownChildrenSelector;
            private static Func<ToolStripItem, int> sumSelector;
        }

        private sealed partial class CheckRunner
        {
            /// <summary>
            /// A step is kept when its name starts with one of the filter texts.
            /// </summary>
            private sealed class PrefixFilter
            {
                public CheckRunner Parent;
                public string Prefix;

                public bool MatchesPrefix(string text) { return Prefix.StartsWith(text); }
            }
        }

        private sealed partial class ModalDialogHandler
        {
            /// <summary>
            /// RegisterMenuActions sets Owner through Counter and RefreshTimer; Dialog, Host,
            /// CurrentChart, Window and Names are not set there.
            /// </summary>
            public MainForm Owner;
            public string BaseTitle;
            public string DataFolder;
            public string CacheFolder;
            public string SourceFilePath;
            public CultureInfo Culture;
            public StringBuilder LogBuilder;
            public List<KeyValuePair<string, Func<Form>>> MenuEntries;
            public int Counter;
            public Form Dialog;
            public Timer RefreshTimer;
            public CodeEditor Host;
            public ChartPanel CurrentChart;
            public Form Window;
            public List<string> Names;

            /// <summary>
            /// Appends one line per call: one of two table strings chosen by passed, then name.
            /// Only when detail is neither null nor empty does detail follow, wrapped between two
            /// further table strings. AppendLine ends each record with Environment.NewLine.
            /// </summary>
            public void ReportCheck(string name, bool passed, string detail)
            {
                LogBuilder.AppendLine((passed ? StringTable.GetString3535() : StringTable.GetString3534()) + name + (string.IsNullOrEmpty(detail) ? StringTable.GetString18() : StringTable.GetString3536() + detail + StringTable.GetString171()));
            }

            public ChartPanel GetChart()
            {
                // The active document is read on each call, so the result is the chart active at
                // that moment, not one held from earlier.
                return Owner.chartHost2.ActiveDocument;
            }

            /// <summary>
            /// Puts exactly these custom indicator files on the active chart.
            /// </summary>
            public void ApplyFiles(string[] files)
            {
                // A new ActionRegistry is made per call and handed GetChart as a method group, so
                // it reaches the chart through the same live lookup.
                new ActionRegistry { ContextProvider = GetChart }.SetIndicatorFiles(files);
            }

            /// <summary>
            /// Runs a custom indicator file over the active chart's bars.
            /// </summary>
            public OzelSonuc RunScript(string file)
            {
                // The chart is fetched once, so the bars, instrument and timeframe all come from
                // one document.
                ChartPanel chart = GetChart();
                return ResultCache.RunIndicator(new GostergeAyar { Tur = StringTable.iS(), Dosya = file, Fiyat = StringTable.@is() }, chart.Series.Bars, AccountMonitor.BuildSymbolInfo(chart.Instrument, chart.Settings.Tf), null);
            }

            /// <summary>
            /// A global variable's value, NaN when it is not set.
            /// </summary>
            private static double ReadGlobal(string name)
            {
                double value;
                // NaN never equals anything, itself included, so callers must test the result with
                // double.IsNaN, not with ==.
                return GlobalDegiskenler.TryGet(name, out value) ? value : double.NaN;
            }

            private static string GetObjectName(PNesne item) { return item.Ad; }

            private static bool IsNamedFirstObject(PNesne item) { return item.Ad.Length > 0; }

            /// <summary>
            /// &amp;&amp; stops at the first false test, so P.Length is read only once P is known
            /// to be non-null. A named object whose P is null or empty fails.
            /// </summary>
            private static bool IsNamedSecondObject(PNesne item) { return item.Ad.Length > 0 && item.P != null && item.P.Length > 0; }

            /// <summary>
            /// is string is false for a null Tag as well as for a Tag of any other type.
            /// </summary>
            private static bool HasStringTagMatch(TreeNode node) { return node.Tag is string; }
        }
    }
}
