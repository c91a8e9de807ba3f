/*
 * Manages the chart documents of the main form. It builds two submenus that fill themselves when
 * opened, opens charts using saved settings or defaults taken from the active chart, switches a
 * chart's timeframe by replacing its candle series, and moves removed charts' settings into a
 * bounded list. Price updates arrive as a set of symbol names, and RefreshVisibleCharts sends them
 * both to the charts hosted in chartHost2 and to the detached charts kept in ItemsList.
 * RestoreCharts and SaveChartLayout share the IsCompact flag, so a layout is saved only after a
 * restore has run. The file also exports bars as tab-separated text or as an image, opens order
 * windows, and sends trade requests, remembering the last amount for each instrument in
 * settings.SonLot so that OpenChart can reuse it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Media;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Charting
{
    public partial class MainForm : Form
    {
        private ToolStripMenuItem BuildMainMenu()
        {
            // The updater object holds the host, the submenu and its separator, so that its
            // Populate handler can reach all three when the dropdown opens.
            RecentChartsMenuUpdater updater = new RecentChartsMenuUpdater();
            updater.Host = this;
            // The fixed items are the window-arrangement commands; only the first has a shortcut,
            // Alt+R.
            updater.RecentChartsMenu = CreateSubmenu(Resources.StringTable.GetString491(), new ToolStripItem[] {
                CreateMenuItem(Resources.StringTable.GetString270(), Keys.R | Keys.Alt, OnTileWindowsClick), CreateSeparator(),
                CreateMenuItem(Resources.StringTable.GetString576(), Keys.None, OnSingleWindowClick),
                CreateMenuItem(Resources.StringTable.GetString577(), Keys.None, OnStackWindowsClick),
                CreateMenuItem(Resources.StringTable.GetString578(), Keys.None, OnTileVerticallyClick),
                CreateMenuItem(Resources.StringTable.GetString579(), Keys.None, OnArrangeIconsClick),
                CreateMenuItem(Resources.StringTable.GetString580(), Keys.None, OnResetLayoutClick) });
            // The separator is stored on the updater as well as added as the last fixed item, so
            // Populate, which runs on every DropDownOpening, holds a reference to it.
            updater.Separator = CreateSeparator();
            updater.RecentChartsMenu.DropDownItems.Add(updater.Separator);
            updater.RecentChartsMenu.DropDownOpening += updater.Populate;
            return updater.RecentChartsMenu;
        }
        private ToolStripMenuItem BuildEmptyMenu()
        {
            RecentlyDeletedMenuUpdater updater = new RecentlyDeletedMenuUpdater();
            updater.Chart = this;
            // The submenu starts with no items of its own; its content comes from
            // updater.Populate.
            updater.DeletedMenu = CreateSubmenu(Resources.StringTable.GetString581(), new ToolStripItem[0]);
            // This disabled placeholder gives the submenu an item before its first opening, when
            // Populate runs.
            updater.DeletedMenu.DropDownItems.Add(new ToolStripMenuItem(Resources.StringTable.GetString239()) { Enabled = false });
            updater.DeletedMenu.DropDownOpening += updater.Populate;
            return updater.DeletedMenu;
        }
        private ContextMenuStrip CreateChartContextMenu(ChartPanel chart)
        {
            ChartContextMenuBuilder builder = new ChartContextMenuBuilder();
            builder.Chart = chart;
            builder.Host = this;
            builder.ContextMenu = new ContextMenuStrip();
            // Before Opening first fires, the builder's item factory delegate is pointed at its
            // toggle-item method.
            builder.CreateMenuItem = builder.CreateToggleItem;
            builder.ContextMenu.Opening += builder.OnOpening;
            // The single placeholder item means the strip is not empty when Opening fires;
            // builder.OnOpening is wired to build the real content then.
            builder.ContextMenu.Items.Add(Resources.StringTable.GetString239());
            return builder.ContextMenu;
        }
        private void ShowChartSettings(ChartPanel chart)
        {
            if (chart == null) return;
            // The dialog is disposed by the using block, and the chart is only touched when the
            // user confirms with OK.
            using (ChartSettingsForm dialog = new ChartSettingsForm(chart)) if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                // The hover is cleared only when chart.Settings.OtoKaydir is set; the repaint and
                // the menu refresh happen either way.
                if (chart.Settings.OtoKaydir) chart.ClearHover();
                chart.Invalidate();
                RefreshMenuState();
            }
        }
        /// <summary>
        /// Opens a chart document for an instrument; a null setting means a fresh chart whose
        /// defaults come from the form's settings and from the currently active chart, if there is
        /// one.
        /// </summary>
        public void OpenChart(global::App.Instrument instrument, ZalvaRa.Terminal.GrafikAyar setting)
        {
            if (instrument == null) return;
            if (setting == null)
            {
                ChartPanel active = chartHost2.ActiveDocument;
                // Tf and Olcek are copied from the active chart when one exists, so a new chart
                // matches it; otherwise Tf falls back to a resource value and Olcek keeps its
                // default.
                setting = new ZalvaRa.Terminal.GrafikAyar {
                    Kod = instrument.DefaultName, Tf = active != null ? active.Settings.Tf : Resources.StringTable.FX(),
                    Sema = settings.VarsSema, Tur = settings.VarsTur, Izgara = settings.VarsIzgara,
                    Hacim = settings.VarsHacim, AskCizgi = settings.VarsAsk, IslemSeviyeleri = settings.VarsSeviye, OHLC = settings.VarsOHLC
                };
                if (active != null) setting.Olcek = active.Settings.Olcek;
            }
            // The panel is created hidden and has all its handlers attached before it is handed to
            // chartHost2.
            ChartPanel chart = new ChartPanel(setting) { Instrument = instrument, Visible = false };
            chart.RowProvider = BuildChartDataRows;
            chart.ContextMenuStrip = this.CreateChartContextMenu(chart);
            chart.AddSelectionChanged(this.ActivateAndConfigureExpert);
            chart.AddHoverIndexChanged(this.OnHoverIndexChanged);
            chart.AddRowAction(this.SendUsageRecord);
            chart.AddTradeRequested(this.ConfirmTrade);
            chart.SetPanelLocation(new Point(settings.IslemPaneliX, settings.IslemPaneliY));
            chart.SetPanelVisible(settings.IslemPaneli);
            // The trade history row source is attached only when settings.GecmisGrafikte is set;
            // otherwise it is null.
            chart.TradeHistoryRows = settings.GecmisGrafikte ? HistoryChartRows : null;
            chart.AddTradePanelMoved(this.SyncPanelPosition);
            // Restores the last traded amount for this symbol as the chart's trade volume.
            double lastLot; if (instrument != null && settings.SonLot.TryGetValue(instrument.DefaultName, out lastLot)) chart.SetVolume(lastLot);
            chart.AddRefreshed(this.OnTabActivated);
            this.WireChartCallbacks(chart);
            // The chart joins the host before ChangeChartTimeframe runs, so that method's
            // ActiveDocument check can match a newly opened chart.
            this.chartHost2.AddDocument(chart);
            // The candle series is created only here, through ChangeChartTimeframe, so a chart
            // never has data before it is in the host.
            this.ChangeChartTimeframe(chart, setting.Tf);
        }
        /// <summary>
        /// Replaces a chart's candle series with a new one for the given timeframe and reloads its
        /// history, whether or not the timeframe differs.
        /// </summary>
        private void ChangeChartTimeframe(ChartPanel chart, string timeframe)
        {
            GraphInvalidator invalidator = new GraphInvalidator();
            invalidator.Chart = chart;
            invalidator.Host = this;
            // OnAlgoGraphChanged is called before Settings.Tf is changed, so it still sees the
            // chart with its previous settings and series.
            this.OnAlgoGraphChanged(invalidator.Chart);
            invalidator.Chart.Settings.Tf = timeframe;
            invalidator.Chart.ResetZoom();
            invalidator.Instrument = invalidator.Chart.Instrument;
            // The new series receives the invalidator's GetSpread delegate; the invalidator
            // captures the instrument on the line above for that purpose.
            invalidator.Chart.Series = new CandleSeries(session, invalidator.Chart, invalidator.Instrument.DefaultName, timeframe, invalidator.GetSpread);
            // The update handler is attached before LoadHistory, so updates raised during the load
            // reach invalidator.Refresh.
            invalidator.Chart.Series.AddUpdatedHandler(invalidator.Refresh);
            invalidator.Chart.ClearHover();
            invalidator.Chart.Series.LoadHistory();
            // The tab strip is repainted and the host relaid out because the chart's title can
            // change with its timeframe.
            chartHost2.Strip.Invalidate(); chartHost2.Relayout();
            // Menu state and the window title follow only the active document, so a background
            // chart's reload leaves them alone.
            if (invalidator.Chart == chartHost2.ActiveDocument)
            {
                this.RefreshMenuState();
                this.BuildWindowTitle();
            }
        }
        private void SetActiveTimeframe(string timeframe)
        {
            ChartPanel chart = chartHost2.ActiveDocument;
            // Selecting the timeframe the chart already has returns early, which avoids rebuilding
            // the series and reloading its history.
            if (chart == null || chart.Settings.Tf == timeframe) return;
            this.ChangeChartTimeframe(chart, timeframe);
            chart.Focus();
        }
        private void RemoveChart(ChartPanel chart)
        {
            if (chart == null) return;
            // The chart's expert is stopped before the chart leaves the host; the code given to
            // StopExpert is passed through as is.
            this.StopExpert(chart, 4);
            this.settings.SilinenGrafikler.Add(chart.Settings);
            // Deleted settings are capped at 20, and the oldest entry goes first: adding a 21st
            // entry removes index 0, leaving 20.
            if (this.settings.SilinenGrafikler.Count > 20) this.settings.SilinenGrafikler.RemoveAt(0);
            this.chartHost2.RemoveDocument(chart);
            this.RefreshMenuState();
            this.BuildWindowTitle();
        }
        /// <summary>
        /// Merges two arrays from StateMap into one list of row dictionaries; a null StateMap gives
        /// an empty list rather than null.
        /// </summary>
        private List<Dictionary<string, object>> BuildChartDataRows()
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            if (StateMap == null) return rows;
            foreach (object entry in global::App.JsonHelper.AsArray(global::App.JsonHelper.GetValue(StateMap, Resources.StringTable.GetString582()))) { Dictionary<string, object> row = global::App.JsonHelper.AsDictionary(entry); if (row != null) rows.Add(row); }
            // Rows from this array are flagged under the key that OpenOrderWindowForRow reads to
            // choose Expert mode. Entries that are not dictionaries are skipped in both loops.
            foreach (object entry in global::App.JsonHelper.AsArray(global::App.JsonHelper.GetValue(StateMap, Resources.StringTable.GetString583()))) { Dictionary<string, object> row = global::App.JsonHelper.AsDictionary(entry); if (row != null) { row[Resources.StringTable.GetString584()] = true; rows.Add(row); } }
            return rows;
        }
        /// <summary>
        /// Takes the set of symbol names whose prices changed; detached charts are updated first,
        /// then every hosted chart whose instrument is in the set.
        /// </summary>
        private void RefreshVisibleCharts(HashSet<string> symbols)
        {
            this.RefreshDetachedCharts(symbols);
            foreach (ChartPanel chart in chartHost2.Charts)
            {
                // Charts with no instrument, with no series yet, or whose symbol is not in the set
                // are skipped, so charts that are still loading are left untouched.
                if (chart.Instrument == null || !symbols.Contains(chart.Instrument.DefaultName) || chart.Series == null) continue;
                // The last bar is updated from the instrument's current Bid and LastTimestamp.
                chart.Series.UpdateLastBar(chart.Instrument.Bid, chart.Instrument.LastTimestamp);
                chart.ResetHoverIfAllowed();
                // Hidden charts get their data updated but are not repainted.
                if (chart.Visible) chart.Invalidate();
                // The status labels follow the live bar only while selectedIndex is negative;
                // otherwise they keep what the hover shows.
                if (chart == chartHost2.ActiveDocument && selectedIndex < 0) this.UpdateStatusLabels(chart, -1);
                if (chart == chartHost2.ActiveDocument && infoPanel.Visible) infoPanel.ShowDetails(chart, -1);
            }
        }
        /// <summary>
        /// Fills the six status labels from one bar of the chart; with no chart, no series or no
        /// bars, every label gets the default resource text.
        /// </summary>
        private void UpdateStatusLabels(ChartPanel chart, int index)
        {
            if (StatusLabels == null) return;
            string[] texts = new string[] { Resources.StringTable.GetString18(), Resources.StringTable.GetString18(), Resources.StringTable.GetString18(), Resources.StringTable.GetString18(), Resources.StringTable.GetString18(), Resources.StringTable.GetString18() };
            if (chart != null && chart.Series != null && chart.Series.Bars.Count > 0)
            {
                AxisLabelFormatter formatter = new AxisLabelFormatter();
                List<ZalvaRa.Terminal.Candle> bars = chart.Series.Bars;
                // Any out-of-range index, including -1, selects the last bar: with 100 bars, an
                // index of 150 or -1 both become 99.
                if (index < 0 || index >= bars.Count) index = bars.Count - 1;
                ZalvaRa.Terminal.Candle bar = bars[index];
                formatter.Instrument = chart.Instrument;
                formatter.Culture = CultureInfo.InvariantCulture;
                // The prices of the bar are formatted through the formatter for the chart's
                // instrument, with the invariant culture.
                Func<double, string> format = formatter.Format;
                texts[0] = TimeFrames.FromUnixMs(bar.Ts).ToLocalTime().ToString(Resources.StringTable.GetString585(), formatter.Culture);
                texts[1] = Resources.StringTable.GetString586() + format(bar.O); texts[2] = Resources.StringTable.GetString587() + format(bar.H); texts[3] = Resources.StringTable.GetString588() + format(bar.L); texts[4] = Resources.StringTable.GetString589() + format(bar.C);
                texts[5] = Resources.StringTable.GetString590() + bar.V.ToString(formatter.Culture);
            }
            // A label is written only when its text changes, which avoids needless label updates
            // on every tick; the loop stops at the shorter of the two arrays.
            for (int i = 0; i < this.StatusLabels.Length && i < texts.Length; i++) if (this.StatusLabels[i].Text != texts[i]) this.StatusLabels[i].Text = texts[i];
        }
        public string GetStatusText()
        {
            // Joins the text of every status label with a separator; with no labels it returns the
            // default resource text.
            return this.StatusLabels != null ? string.Join(Resources.StringTable.GetString591(), this.StatusLabels.Select<ToolStripStatusLabel, string>(GetStatusText).ToArray()) : Resources.StringTable.GetString18();
        }
        private void InvalidateVisibleCharts()
        {
            if (chartHost2 != null) foreach (ChartPanel chart in chartHost2.Charts) if (chart.Visible) chart.Invalidate();
        }
        /// <summary>
        /// Builds tab-separated text of every bar in the chart's series, with a header line from
        /// resources and one line per bar.
        /// </summary>
        public static string BuildChartCsv(ChartPanel chart)
        {
            // Prices use the instrument's decimal count, or 5 when the chart has no instrument.
            CultureInfo culture = CultureInfo.InvariantCulture; int decimals = chart.Instrument != null ? chart.Instrument.Decimals : 5;
            // When decimals is positive, the format is a resource prefix followed by one '0' for
            // each decimal, so 3 decimals append "000"; 0 decimals uses a separate resource
            // format.
            string format = decimals > 0 ? Resources.StringTable.GetString593() + new string('0', decimals) : Resources.StringTable.GetString592(); StringBuilder builder = new StringBuilder(Resources.StringTable.GetString594());
            foreach (ZalvaRa.Terminal.Candle bar in chart.Series.Bars)
            {
                // Bar timestamps are Unix milliseconds, turned into local time and written as two
                // separate columns with two formats.
                DateTime time = TimeFrames.FromUnixMs(bar.Ts).ToLocalTime();
                builder.Append(time.ToString(Resources.StringTable.GetString595(), culture)).Append('\t').Append(time.ToString(Resources.StringTable.GetString19(), culture)).Append('\t')
                    .Append(bar.O.ToString(format, culture)).Append('\t').Append(bar.H.ToString(format, culture)).Append('\t')
                    .Append(bar.L.ToString(format, culture)).Append('\t').Append(bar.C.ToString(format, culture)).Append('\t')
                    .Append(bar.V.ToString(culture)).Append(Resources.StringTable.GetString327());
            } return builder.ToString();
        }
        private void SaveChartCsvFile()
        {
            // With no active chart, no series or no bars, only a status message is shown and no
            // dialog opens.
            ChartPanel chart = chartHost2.ActiveDocument; if (chart == null || chart.Series == null || chart.Series.Bars.Count == 0) { statusLabel.Text = global::App.Translations.Translate(Resources.StringTable.GetString596()); return; }
            // The suggested file name is the chart title with one resource substring replaced.
            using (SaveFileDialog dialog = new SaveFileDialog { Filter = Resources.StringTable.GetString597() + global::App.Translations.Translate(Resources.StringTable.GetString301()) + Resources.StringTable.GetString598(), FileName = chart.GetTitle().Replace(Resources.StringTable.GetString599(), Resources.StringTable.GetString18()) + Resources.StringTable.GetString600() })
            if (dialog.ShowDialog(this) == DialogResult.OK)
            try { File.WriteAllText(dialog.FileName, BuildChartCsv(chart), new UTF8Encoding(false)); this.AddLogEntry(global::App.Translations.Translate(Resources.StringTable.GetString319()), chart.GetTitle() + Resources.StringTable.GetString349() + chart.Series.Bars.Count + Resources.StringTable.GetString323() + global::App.Translations.Translate(Resources.StringTable.GetString601()) + Resources.StringTable.GetString325() + dialog.FileName, Resources.StringTable.GetString324()); }
            catch (Exception ex) { global::App.MessageDialogs.Show(this, ex.Message, global::App.Translations.Translate(Resources.StringTable.GetString180()), MessageBoxButtons.OK, MessageBoxIcon.Exclamation); }
        }
        private void SaveChartImage()
        {
            ChartPanel chart = chartHost2.ActiveDocument;
            if (chart == null) { this.CheckForUpdates(); return; }
            // The title is cleaned with the same replacement as the text export, but with a
            // different replacement string.
            using (SaveFileDialog dialog = new SaveFileDialog { Filter = Resources.StringTable.GetString602(), FileName = chart.GetTitle().Replace(Resources.StringTable.GetString599(), Resources.StringTable.GetString603()) + Resources.StringTable.GetString164() }) if (dialog.ShowDialog(this) == DialogResult.OK)
            using (Bitmap image = chart.CaptureBitmap()) image.Save(dialog.FileName, dialog.FilterIndex == 2 ? System.Drawing.Imaging.ImageFormat.Gif : System.Drawing.Imaging.ImageFormat.Png);
        }
        /// <summary>
        /// Reopens the saved charts once, since IsCompact is set at the start and later calls
        /// return at once.
        /// </summary>
        private void RestoreCharts()
        {
            // Setting IsCompact here also enables SaveChartLayout, so a layout cannot be saved
            // over the stored one before it has been restored.
            if (IsCompact) return; IsCompact = true; List<ZalvaRa.Terminal.GrafikAyar> charts = settings.Grafikler;
            // With no saved list, default charts are built from four resource symbol codes, each
            // kept only when the catalog has a matching instrument.
            if (charts == null)
            {
                charts = new List<ZalvaRa.Terminal.GrafikAyar>();
                foreach (string code in new[] { Resources.StringTable.GetString604(), Resources.StringTable.GetString605(), Resources.StringTable.GetString606(), Resources.StringTable.GetString607() })
                {
                    SymbolMatcher matcher = new SymbolMatcher { Symbol = code };
                    // The catalog's sorted list is read under its SyncRoot lock.
                    global::App.Instrument found; lock (itemCatalog.SyncRoot) found = itemCatalog.SortedInstruments.FirstOrDefault(matcher.Matches);
                    if (found != null) charts.Add(new ZalvaRa.Terminal.GrafikAyar { Kod = found.DefaultName, Tf = Resources.StringTable.FX() });
                }
                // If none of the four codes match, the first instrument in the sorted catalog is
                // used, so a non-empty catalog always yields at least one chart.
                if (charts.Count == 0) lock (itemCatalog.SyncRoot) foreach (global::App.Instrument first in itemCatalog.SortedInstruments.Take(1)) charts.Add(new ZalvaRa.Terminal.GrafikAyar { Kod = first.DefaultName, Tf = Resources.StringTable.FX() });
            }
            // Saved settings whose code no longer resolves to an instrument are skipped.
            foreach (ZalvaRa.Terminal.GrafikAyar setting in charts) { global::App.Instrument instrument = itemCatalog.Find(setting.Kod); if (instrument != null) this.OpenChart(instrument, setting); }
            // The saved active index is clamped into range: with 3 charts, 7 becomes 2 and -1
            // becomes 0.
            if (chartHost2.Charts.Count > 0) chartHost2.ActivateDocument(chartHost2.Charts[Math.Max(0, Math.Min(settings.AktifGrafik, chartHost2.Charts.Count - 1))]);
            chartHost2.SetLayout(settings.GrafikDuzen ?? Resources.StringTable.GetString608());
            UpdateViewVisibility(); RefreshMenuState(); this.BuildWindowTitle(); UpdateProfileLabel();
            // Settings sync starts only outside TAyar.SinamaModu, keyed by the server name and the
            // user code joined with a resource separator.
            if (!ZalvaRa.Terminal.TAyar.SinamaModu) { SettingsSync.AddChangeListener(SetStatusTextAsync); SettingsSync.StartSync(session.apiClient, server.Ad + Resources.StringTable.GetString609() + session.UserCode); }
        }
        /// <summary>
        /// Copies the current charts, the active index and the host layout into settings; it does
        /// nothing until RestoreCharts has run.
        /// </summary>
        private void SaveChartLayout()
        {
            if (chartHost2 == null || !IsCompact) return;
            settings.Grafikler = chartHost2.Charts.Select<ChartPanel, ZalvaRa.Terminal.GrafikAyar>(GetTabSettings).ToList();
            // With no active document the stored index is 0.
            settings.AktifGrafik = chartHost2.ActiveDocument != null ? chartHost2.Charts.IndexOf(chartHost2.ActiveDocument) : 0; settings.GrafikDuzen = chartHost2.CurrentLayout;
        }
        private void InitializeMenuActions()
        {
            // Builds a named list of form-producing steps on a CommandHost and starts a timer that
            // calls host.OnStepTimerTick.
            CommandHost host = new CommandHost();
            host.Owner = this;
            // The output folder comes from an environment variable, falling back to the system
            // temp path, and is created if missing.
            host.OutputFolder = Environment.GetEnvironmentVariable(Resources.StringTable.GetString28());
            if (string.IsNullOrEmpty(host.OutputFolder)) host.OutputFolder = Path.GetTempPath();
            Directory.CreateDirectory(host.OutputFolder);
            // The second environment variable is split on commas with empty entries dropped, so a
            // trailing or doubled comma adds no name.
            host.AllowedNames = (Environment.GetEnvironmentVariable(Resources.StringTable.GetString29()) ?? Resources.StringTable.GetString18()).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            host.Log = new StringBuilder();
            host.MenuItems = new List<KeyValuePair<string, Func<Form>>>();
            // Each register call appends a name and factory pair to host.MenuItems, so the list
            // keeps the order of these calls.
            Action<string, Func<Form>> register = host.AddMenuItem;
            host.CurrentForm = null;
            host.ControlFinder = GetAllControls;
            host.OnComplete = host.CloseCurrentForm;
            register(Resources.StringTable.GetString610(), host.OpenReportForm);
            register(Resources.StringTable.GetString611(), host.AppendPivotReport);
            register(Resources.StringTable.GetString612(), host.ResetChart);
            register(Resources.StringTable.GetString613(), host.AppendPriceAtCursor);
            register(Resources.StringTable.GetString614(), host.AppendLastCandle);
            host.CurrentObject = null;
            register(Resources.StringTable.GetString615(), host.TestFibonacciSerialization);
            register(Resources.StringTable.GetString616(), host.HideFiboLabels);
            register(Resources.StringTable.GetString617(), host.OpenObjectSettings);
            register(Resources.StringTable.GetString618(), host.CheckFiboTemplate);
            register(Resources.StringTable.GetString619(), host.ResetAndReturn);
            // Host fields set between registrations are all assigned before the timer starts, so
            // they are in place by its first tick.
            host.GetTitle = BuildWorkspaceSnapshot;
            register(Resources.StringTable.GetString620(), host.AddSampleObjects);
            register(Resources.StringTable.GetString621(), host.AppendTitle);
            register(Resources.StringTable.GetString622(), host.SaveAndReloadChartSettings);
            register(Resources.StringTable.GetString623(), RemoveActiveAndSavedCharts);
            register(Resources.StringTable.GetString624(), host.SaveMenuScreenshot);
            host.GetFooter = FetchFilteredServerList;
            register(Resources.StringTable.GetString625(), host.SaveChartTemplate);
            register(Resources.StringTable.GetString626(), CreateNullDialog);
            register(Resources.StringTable.GetString627(), host.AppendIndicatorList);
            register(Resources.StringTable.GetString628(), DeleteSavedChart);
            register(Resources.StringTable.GetString629(), DeleteTwoSavedCharts);
            register(Resources.StringTable.GetString630(), host.AppendOhlcReport);
            register(Resources.StringTable.GetString631(), PrepareChartForLogStep);
            register(Resources.StringTable.GetString632(), host.SaveContextMenuScreenshot);
            register(Resources.StringTable.GetString633(), host.TestObjectMovement);
            register(Resources.StringTable.GetString634(), host.OpenFirstObjectSettings);
            register(Resources.StringTable.GetString635(), host.RemoveObjects);
            host.Indicators = new List<ZalvaRa.Terminal.GostergeAyar>();
            host.LogAction = host.AddIndicator;
            register(Resources.StringTable.GetString636(), host.AppendIndicatorStatistics);
            register(Resources.StringTable.GetString637(), host.AppendTrendAnalysis);
            register(Resources.StringTable.GetString638(), host.ClearIndicators);
            register(Resources.StringTable.GetString639(), host.BuildSummary);
            host.Counter = -1;
            host.CurrentForm2 = null;
            // The timer fires every 6000 ms on the UI thread, since it is a Windows Forms timer.
            host.RefreshTimer = new System.Windows.Forms.Timer { Interval = 6000 };
            host.RefreshTimer.Tick += host.OnStepTimerTick;
            host.RefreshTimer.Start();
        }
        /// <summary>
        /// Creates a chart that is not added to chartHost2; it copies look settings from the source
        /// chart and is tracked in ItemsList until it is disposed.
        /// </summary>
        private ChartPanel CreateChart(ChartPanel source, string symbol, string timeframe)
        {
            ItemRemover remover = new ItemRemover();
            remover.Key = symbol;
            remover.Owner = this;
            // The sorted catalog is searched with remover.MatchesKey first, and itemCatalog.Find
            // is the fallback when nothing matches.
            lock (itemCatalog.SyncRoot) remover.Item = itemCatalog.SortedInstruments.FirstOrDefault(remover.MatchesKey) ?? itemCatalog.Find(remover.Key);
            // An unknown symbol is logged and gives null, so callers must check the result.
            if (remover.Item == null) { this.AddLogEntry(global::App.Translations.Translate(Resources.StringTable.GetString640()), Resources.StringTable.GetString641() + remover.Key + Resources.StringTable.GetString642(), Resources.StringTable.GetString409()); return null; }
            // Renk is taken as source.Settings.Renk.Clone() rather than by sharing the source's
            // reference; Olcek, OtoKaydir, Kaydirma, Ticker and IslemSeviyeleri are fixed values.
            ZalvaRa.Terminal.GrafikAyar setting = new ZalvaRa.Terminal.GrafikAyar { Kod = remover.Item.DefaultName, Tf = timeframe, Tur = source.Settings.Tur, Sema = source.Settings.Sema,
                Renk = source.Settings.Renk.Clone(), Olcek = 1, OtoKaydir = true, Kaydirma = false, Izgara = source.Settings.Izgara, Ticker = false, IslemSeviyeleri = false };
            remover.Panel = new ChartPanel(setting) { Instrument = remover.Item, Visible = false };
            remover.Panel.Series = new CandleSeries(session, remover.Panel, remover.Item.DefaultName, timeframe, remover.GetItemValue);
            remover.Panel.Series.AddUpdatedHandler(remover.RefreshPanel);
            remover.Panel.ClearHover();
            // As in ChangeChartTimeframe, the update handler is attached before the history load
            // starts.
            remover.Panel.Series.LoadHistory();
            this.ItemsList.Add(remover.Panel);
            // The Disposed handler removes the panel from ItemsList, so disposed charts drop out
            // of RefreshDetachedCharts.
            remover.Panel.Disposed += remover.RemoveFromList;
            return remover.Panel;
        }
        private void RefreshDetachedCharts(HashSet<string> symbols)
        {
            // The loop runs over a copy of the list, so entries removed by Disposed handlers
            // during the loop do not break the enumeration.
            foreach (ChartPanel chart in this.ItemsList.ToList())
            {
                // Disposed charts are skipped as well as charts without an instrument, without a
                // series or outside the symbol set.
                if (chart.IsDisposed || chart.Instrument == null || chart.Series == null || !symbols.Contains(chart.Instrument.DefaultName)) continue;
                chart.Series.UpdateLastBar(chart.Instrument.Bid, chart.Instrument.LastTimestamp);
                chart.ResetHoverIfAllowed();
                if (chart.Visible) chart.Invalidate();
            }
        }
        /// <summary>
        /// Opens an owned, non-modal order window in Basic mode; a null instrument falls back to
        /// the selected symbol, and null is returned when neither exists.
        /// </summary>
        public TradeForm OpenOrderWindow(global::App.Instrument instrument, string text)
        {
            if (instrument == null) instrument = GetSelectedSymbol();
            if (instrument == null) return null;
            TradeForm form = new TradeForm(this, this.session, this.itemCatalog, this.settings, TradeForm.OrderMode.Basic, instrument, null, text);
            form.Show(this);
            return form;
        }
        public TradeForm OpenOrderWindowForRow(Dictionary<string, object> data, string text)
        {
            if (data == null) return null;
            // The instrument is looked up by the row's symbol key; rows that do not resolve return
            // null without opening a window.
            global::App.Instrument instrument = this.itemCatalog.Find(global::App.JsonHelper.GetString(data, Resources.StringTable.GetString386()));
            if (instrument == null) return null;
            // Rows flagged by BuildChartDataRows open in Expert mode; all others open in Advanced
            // mode.
            TradeForm.OrderMode mode = global::App.JsonHelper.GetBool(data, Resources.StringTable.GetString584()) ? TradeForm.OrderMode.Expert : TradeForm.OrderMode.Advanced;
            TradeForm form = new TradeForm(this, this.session, this.itemCatalog, this.settings, mode, instrument, data, text);
            form.Show(this);
            return form;
        }
        private Dictionary<string, object> GetSelectedWatchData()
        {
            // Returns the first selected item's Tag when it is a dictionary; with no selection, or
            // a Tag of another type, it returns null.
            return this.DockLeft.SelectedItems.Count > 0 ? this.DockLeft.SelectedItems[0].Tag as Dictionary<string, object> : null;
        }
        public void ReportOrderResult(string description, string error, int elapsedMs)
        {
            string title = global::App.Translations.Translate(Resources.StringTable.GetString643());
            // Without an error, the message carries the request's time in milliseconds instead,
            // and a different log level and sound are used.
            string message = Resources.StringTable.GetString644() + this.session.ServerVersion + Resources.StringTable.GetString645() + description + (error != null ? Resources.StringTable.GetString325() + error : Resources.StringTable.GetString325() + global::App.Translations.Translate(Resources.StringTable.GetString646()) + Resources.StringTable.GetString647() + elapsedMs + Resources.StringTable.GetString407());
            // The log level and the sound depend only on whether error is null.
            this.AddLogEntry(title, message, error != null ? Resources.StringTable.GetString320() : Resources.StringTable.GetString324());
            this.PlayAlertSound(error != null ? Resources.StringTable.GetString320() : Resources.StringTable.GetString648());
            // Background work is queued after each report, whether the order succeeded or not.
            this.QueueBackgroundWork();
        }
        public void PlayAlertSound(string kind)
        {
            // Sound is skipped entirely when settings.SesAcik is off or MessageDialogs reports no
            // sound available.
            if (!this.settings.SesAcik || !App.MessageDialogs.SoundAvailable) return;
            try
            {
                // Three resource kinds map to the system sounds Asterisk, Exclamation and Hand;
                // any other kind plays Beep.
                if (kind == Resources.StringTable.GetString648()) SystemSounds.Asterisk.Play();
                else if (kind == Resources.StringTable.GetString409()) SystemSounds.Exclamation.Play();
                else if (kind == Resources.StringTable.GetString320()) SystemSounds.Hand.Play();
                else SystemSounds.Beep.Play();
            }
            catch { }
        }
        private void QueueBackgroundWork()
        {
            // CacheSnapshot runs on a thread-pool thread, off the UI thread.
            ThreadPool.QueueUserWorkItem(CacheSnapshot);
        }
        private void ConfirmTrade(ChartPanel chart, bool isBuy, double amount)
        {
            SettingsFetcher fetcher = new SettingsFetcher();
            fetcher.Owner = this;
            // The guard returns when there is no instrument, when EnsureAuthorized fails, or when
            // amount is not positive; writing !(amount > 0) also rejects NaN.
            global::App.Instrument instrument = chart.Instrument; if (instrument == null || !this.EnsureAuthorized() || !(amount > 0)) return;
            // The confirmation question is asked only when settings.TekTik is off; any answer
            // other than Yes cancels the trade.
            if (!this.settings.TekTik)
            {
                string question = string.Format(Resources.StringTable.GetString649(), global::App.Translations.Translate(isBuy ? Resources.StringTable.GetString651() : Resources.StringTable.GetString650()),
                    global::App.Formatter.FormatScaled(amount, instrument.Multiplier) + (global::App.Formatter.IsScaled ? Resources.StringTable.GetString18() : Resources.StringTable.GetString652()),
                    instrument.Name, global::App.Translations.Translate(Resources.StringTable.GetString653()));
                if (global::App.MessageDialogs.Show(this, question, global::App.Translations.Translate(isBuy ? Resources.StringTable.GetString651() : Resources.StringTable.GetString650()),
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            }
            // The amount is remembered only after the order is confirmed. OpenChart reads this
            // value back as the trade volume for the same instrument.
            this.settings.SonLot[instrument.DefaultName] = amount;
            fetcher.Parameters = new Dictionary<string, object> {
                { Resources.StringTable.GetString386(), instrument.DefaultName }, { Resources.StringTable.GetString654(), isBuy ? Resources.StringTable.GetString651() : Resources.StringTable.GetString650() },
                { Resources.StringTable.GetString353(), amount } };
            // The request goes through ProcessFilteredRecords with a readable description and
            // fetcher.Fetch, which uses the parameters set above.
            this.ProcessFilteredRecords(global::App.Translations.Translate(Resources.StringTable.GetString655()) + Resources.StringTable.GetString323() + (isBuy ? Resources.StringTable.GetString657() : Resources.StringTable.GetString656()) +
                Resources.StringTable.GetString323() + global::App.Formatter.FormatScaled(amount, instrument.Multiplier) + Resources.StringTable.GetString323() + instrument.Name, fetcher.Fetch);
        }
        private void RecordTrade(ChartPanel chart, string side, double quantity)
        {
            ProfileFetcher fetcher = new ProfileFetcher();
            fetcher.Owner = this;
            global::App.Instrument instrument = chart.Instrument; if (instrument == null || !this.EnsureAuthorized()) return;
            // The lot comes from the chart's trade volume, not from the quantity argument. The
            // quantity is sent separately in rounded form.
            double lot = chart.GetVolume();
            // The quantity is rounded to the instrument's decimals: with 2 decimals, 1.234 becomes
            // 1.23 and 0.004 becomes 0, which returns on the next line.
            double rounded = Math.Round(quantity, instrument.Decimals);
            if (!(rounded > 0)) return;
            // Unlike ConfirmTrade, the stored lot here is the chart's volume, and it is saved
            // before the request is sent.
            this.settings.SonLot[instrument.DefaultName] = lot;
            fetcher.Parameters = new Dictionary<string, object> {
                { Resources.StringTable.GetString386(), instrument.DefaultName }, { Resources.StringTable.GetString658(), side }, { Resources.StringTable.GetString353(), lot }, { Resources.StringTable.GetString659(), rounded } };
            // The description starts with the side converted by CaseConverter.ToSpacedWords and
            // ends with the rounded quantity formatted as a price of the instrument.
            this.ProcessFilteredRecords(CaseConverter.ToSpacedWords(side) + Resources.StringTable.GetString323() + global::App.Formatter.FormatScaled(lot, instrument.Multiplier) + Resources.StringTable.GetString323() + instrument.Name + Resources.StringTable.GetString323() + global::App.Translations.Translate(Resources.StringTable.GetString660()) + Resources.StringTable.GetString323() + instrument.FormatPrice(rounded),
                fetcher.Fetch);
        }
    }
}
