/*
 * Holds the handlers and small helpers that MainForm's menus, toolbar buttons, navigation tree and
 * watch list call. Most chart commands read chartHost2.ActiveDocument, do nothing when no chart is
 * active, change that chart or its Settings, and call Invalidate to repaint it. Style toggles go
 * through UpdateChartStyle and window arrangements through SetChartLayout. Persistent choices go
 * into the shared settings object, and some paths call settings.Save at once. Watch-list commands
 * take the selected row's dictionary from GetSelectedWatchData and pass it to the order window or
 * to SendEntryDetails, while CacheSnapshot publishes background results under cacheLock.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Media;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Charting
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Handles Enter on a selected node whose Tag is a string; other tags and other keys pass
        /// through. The editor gets the tag minus its first two characters, so a tag "XYname" opens
        /// "name". The second argument is true only when the tag starts with the EB() string.
        /// </summary>
        private void OnTreeKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return && NavTree.SelectedNode != null)
            {
                var nodeTag = NavTree.SelectedNode.Tag as String;
                if (nodeTag != null)
                {
                    // Marking the key press suppressed keeps the Enter from also reaching the tree
                    // as a character once the editor opens.
                    e.SuppressKeyPress = true;
                    this.OpenEditor(nodeTag.Substring(2), nodeTag.StartsWith(Resources.StringTable.EB()));
                }
            }
        }

        private void OnRefreshFileTreeClick(object sender, EventArgs e)
        {
            this.RefreshFileTree();
        }

        /// <summary>
        /// The caption is translated in two steps: ChartObjectTypes.Translate first maps the type,
        /// then App.Translations.Translate localizes that result.
        /// </summary>
        private ToolStripMenuItem CreateObjectToolMenuItem(String objectType)
        {
            // Each item's lambda captures its own object type.
            return new ToolStripMenuItem(global::App.Translations.Translate(global::Charting.ChartObjectTypes.Translate(objectType)), null, (_cu, _cv) => this.SetDrawingMode(objectType));
        }

        /// <summary>
        /// Resolves a symbol name to an instrument and updates the chart only for what actually
        /// changed. For example, with the same instrument and timeframe "B" where the chart has
        /// "A", only the second branch runs: ChangeChartTimeframe(chart, "B"), then
        /// SaveChartLayout, then Invalidate. With an empty timeframe and the same instrument,
        /// nothing happens.
        /// </summary>
        private void ApplyItemToTab(ChartPanel chart, String symbolName, String timeframe)
        {
            global::App.Instrument instrument;
            lock (itemCatalog.SyncRoot)
            {
                // The lookup runs under the catalog's SyncRoot, like every other read of
                // SortedInstruments here. An exact Name match in the sorted list wins, and only when
                // there is none does it fall back to itemCatalog.Find.
                instrument = itemCatalog.SortedInstruments.FirstOrDefault(gss => gss.Name == symbolName) ?? itemCatalog.Find(symbolName);
            }
            // An unresolved name is logged and the chart is left exactly as it was.
            if (instrument == null)
            {
                this.AddLogEntry(global::App.Translations.Translate(Resources.StringTable.GI()), Resources.StringTable.Ny() + symbolName + Resources.StringTable.GJ(), Resources.StringTable.dw());
                return;
            }
            // Instruments are compared by DefaultName, not by reference. A chart with no
            // instrument always counts as changed.
            var symbolChanged = chart.Instrument == null || chart.Instrument.DefaultName != instrument.DefaultName;
            // A null or empty timeframe never counts as a change, so callers can pass one to keep
            // the chart's current Tf.
            var timeframeChanged = !String.IsNullOrEmpty(timeframe) && timeframe != chart.Settings.Tf;
            if (symbolChanged)
            {
                chart.Instrument = instrument;
                chart.Settings.Kod = instrument.DefaultName;
                double lastLot;
                // A stored lot is applied only when settings hold a value for this instrument's
                // DefaultName; otherwise the chart keeps its present trade volume.
                if (settings.SonLot.TryGetValue(instrument.DefaultName, out lastLot)) chart.SetVolume(lastLot);
            }
            // After a symbol change with no new timeframe, the chart's own Settings.Tf is passed
            // back in, so the timeframe switch still runs for the new instrument. The layout is
            // saved only after that switch.
            if (symbolChanged || timeframeChanged)
            {
                this.ChangeChartTimeframe(chart, timeframeChanged ? timeframe : chart.Settings.Tf);
                SaveChartLayout();
                chart.Invalidate();
            }
        }

        /// <summary>
        /// Refreshes menu state and sets the status label to one fixed translated string, whatever
        /// the chart argument is.
        /// </summary>
        private void UpdateTabStatus(ChartPanel chart)
        {
            RefreshMenuState();
            statusLabel.Text = global::App.Translations.Translate(Resources.StringTable.GetString313());
        }

        private void ApplyObjectSettings(ChartPanel chart, ZalvaRa.Terminal.NesneAyar objectSettings)
        {
            this.OpenObjectSettings(chart, objectSettings);
        }

        private void ApplyIndicatorSettings(ChartPanel chart, ZalvaRa.Terminal.GostergeAyar indicatorSettings)
        {
            this.OpenDisplaySettings(chart, indicatorSettings);
        }

        private void ProcessTypedCharacter(ChartPanel chart, char typedChar)
        {
            this.BeginPlacement(chart, typedChar);
        }

        private ChartPanel GetActiveTab()
        {
            return chartHost2.ActiveDocument;
        }
        
        /// <summary>
        /// Starts from the catalog's default settings for the indicator type. Periyot is always
        /// overwritten, while Yontem keeps the catalog's value when method is null.
        /// </summary>
        private static ZalvaRa.Terminal.GostergeAyar CreateIndicator(String indicatorType, int period, string method)
        {
            var indicatorSettings = global::Charting.IndicatorCatalog.CreateSettings(indicatorType);
            indicatorSettings.Periyot = period;
            if (method != null) indicatorSettings.Yontem = method;
            return indicatorSettings;
        }

        /// <summary>
        /// The same template is assigned both to settings.FiboVarsayilan and to the static
        /// NesneAyar.FiboSablon, and the settings are saved right away.
        /// </summary>
        private void SetDefaultObjectTemplate(ZalvaRa.Terminal.NesneAyar template)
        {
            settings.FiboVarsayilan = template;
            ZalvaRa.Terminal.NesneAyar.FiboSablon = template;
            settings.Save();
        }

        /// <summary>
        /// Clears the flag and lets UpdateViewVisibility apply it. Nothing is saved here.
        /// </summary>
        private void CloseDataWindow()
        {
            settings.VeriPenceresiAcik = false;
            this.UpdateViewVisibility();
        }

        /// <summary>
        /// Passes -1 to the info panel and the status labels, where OnHoverIndexChanged would pass
        /// a hover index. It also resets selectedIndex so that field stays equal to what those
        /// views show.
        /// </summary>
        private void ResetTabView(ChartPanel chart)
        {
            RefreshMenuState();
            this.BuildWindowTitle();
            infoPanel.ShowDetails(chart, -1);
            selectedIndex = -1;
            this.UpdateStatusLabels(chart, -1);
        }

        /// <summary>
        /// Only assigns the layout string. It is written out whenever the settings are next saved.
        /// </summary>
        private void StoreChartLayout(String chartLayout)
        {
            settings.GrafikDuzen = chartLayout;
        }

        /// <summary>
        /// Keys missing from ButtonsByKey are ignored silently. Each call adds one more Click
        /// handler, so binding the same key twice runs both actions on a click.
        /// </summary>
        private void BindToolbarButton(string buttonKey, Action action)
        {
            ToolStripButton button;
            if (!ButtonsByKey.TryGetValue(buttonKey, out button)) return;
            button.Enabled = true;
            button.Click += (cx, cy) => action();
        }

        /// <summary>
        /// The four Run*Command methods, and the Run*MenuCommand methods further down, each pass
        /// one fixed style key to ApplyChartStyle. Toolbar and menu versions use the same keys in
        /// the same order.
        /// </summary>
        private void RunPrimaryCommand()
        {
            this.ApplyChartStyle(Resources.StringTable.GetString257());
        }

        private void RunSecondaryCommand()
        {
            this.ApplyChartStyle(Resources.StringTable.GetString259());
        }

        private void RunTertiaryCommand()
        {
            this.ApplyChartStyle(Resources.StringTable.GetString261());
        }

        private void RunQuaternaryCommand()
        {
            this.ApplyChartStyle(Resources.StringTable.Fe());
        }

        /// <summary>
        /// Zoom steps by one scale unit: +1 here and -1 in ZoomOutFromToolbar, ZoomIn and ZoomOut.
        /// With no active chart they do nothing.
        /// </summary>
        private void ZoomInFromToolbar()
        {
            var activeChart = chartHost2.ActiveDocument;
            if (activeChart != null) activeChart.ChangeScale(+1);
        }

        private void ZoomOutFromToolbar()
        {
            var activeChart = chartHost2.ActiveDocument;
            if (activeChart != null) activeChart.ChangeScale(-1);
        }

        private void TileWindows()
        {
            this.SetChartLayout(Resources.StringTable.NZ());
        }

        /// <summary>
        /// The OtoKaydir toggles pass true as the second UpdateChartStyle argument. Every other
        /// toggle in this file passes false.
        /// </summary>
        private void ToggleAutoScrollFromToolbar()
        {
            UpdateChartStyle(cu => cu.OtoKaydir = !cu.OtoKaydir, true);
        }

        private void ToggleChartShiftFromToolbar()
        {
            UpdateChartStyle(cu => cu.Kaydirma = !cu.Kaydirma, false);
        }

        /// <summary>
        /// Turns crosshair mode off on the active chart and clears the drawing mode.
        /// SetDrawingMode(null) runs even when no chart is open.
        /// </summary>
        private void ClearSelection()
        {
            var activeChart = chartHost2.ActiveDocument;
            if (activeChart != null)
            {
                activeChart.CrosshairMode = false;
                activeChart.Invalidate();
            }
            this.SetDrawingMode(null);
        }

        /// <summary>
        /// Flips crosshair mode and gives focus back to the chart. RefreshMenuState runs whether or
        /// not a chart is active.
        /// </summary>
        private void ToggleCrosshair()
        {
            var activeChart = chartHost2.ActiveDocument;
            if (activeChart != null)
            {
                activeChart.CrosshairMode = !activeChart.CrosshairMode;
                activeChart.Invalidate();
                activeChart.Focus();
            }
            RefreshMenuState();
        }

        /// <summary>
        /// The shortcut is passed here as display text only, unlike AddShortcutMenuItem, which
        /// takes a real Keys value. Both adapt the Action to a click handler.
        /// </summary>
        private ToolStripMenuItem AddMenuItem(String menuText, String shortcutText, Action action)
        {
            // Every item built here is also collected in MenuItems.
            var menuItem = CreateMenuItemWithShortcutText(menuText, shortcutText, (gst, gsu) => action());
            MenuItems.Add(menuItem);
            return menuItem;
        }

        private ToolStripMenuItem AddShortcutMenuItem(String menuText, Keys shortcut, Action action)
        {
            var menuItem = CreateMenuItem(menuText, shortcut, (gst, gsu) => action());
            MenuItems.Add(menuItem);
            return menuItem;
        }

        private void RunPrimaryMenuCommand()
        {
            this.ApplyChartStyle(Resources.StringTable.GetString257());
        }

        private void RunSecondaryMenuCommand()
        {
            this.ApplyChartStyle(Resources.StringTable.GetString259());
        }

        private void RunTertiaryMenuCommand()
        {
            this.ApplyChartStyle(Resources.StringTable.GetString261());
        }

        private void RunQuaternaryMenuCommand()
        {
            this.ApplyChartStyle(Resources.StringTable.Fe());
        }

        /// <summary>
        /// Like the other toggles, this flips one boolean on the chart style through
        /// UpdateChartStyle, passing false as the second argument.
        /// </summary>
        private void ToggleLogging()
        {
            UpdateChartStyle(cu => cu.Log = !cu.Log, false);
        }

        private void ToggleGridLines()
        {
            UpdateChartStyle(cu => cu.Izgara = !cu.Izgara, false);
        }

        private void ToggleAutoScroll()
        {
            UpdateChartStyle(cu => cu.OtoKaydir = !cu.OtoKaydir, true);
        }

        private void ToggleChartShift()
        {
            UpdateChartStyle(cu => cu.Kaydirma = !cu.Kaydirma, false);
        }

        private void ToggleVolume()
        {
            UpdateChartStyle(cu => cu.Hacim = !cu.Hacim, false);
        }

        private void ToggleTradeLevels()
        {
            UpdateChartStyle(cu => cu.IslemSeviyeleri = !cu.IslemSeviyeleri, false);
        }

        private void ShowActiveSeriesSummary()
        {
            this.ShowSeriesSummary(chartHost2.ActiveDocument);
        }

        private void ShowActiveIndicatorList()
        {
            this.ShowIndicatorDialog(chartHost2.ActiveDocument);
        }

        /// <summary>
        /// Removes the active chart's last object, as RemoveLastObject defines it. No active chart
        /// means no change.
        /// </summary>
        private void DeleteLastObject()
        {
            if (chartHost2.ActiveDocument != null) chartHost2.ActiveDocument.RemoveLastObject();
        }

        /// <summary>
        /// Acts only when an object is selected, and removes exactly that object.
        /// </summary>
        private void DeleteSelectedObject()
        {
            var activeChart = chartHost2.ActiveDocument;
            if (activeChart != null && activeChart.SelectedObject != null) activeChart.RemoveObject(activeChart.SelectedObject);
        }

        /// <summary>
        /// Removes only objects whose Tur appears in ChartObjectTypes.AllTypes, so objects of other
        /// types stay. DeleteAllObjects uses a predicate that is always true, which matches every
        /// object.
        /// </summary>
        private void DeleteAllKnownObjects()
        {
            var activeChart = chartHost2.ActiveDocument;
            this.RemoveObjectsWhere(activeChart, gse => global::Charting.ChartObjectTypes.AllTypes.Contains(gse.Tur));
        }

        private void DeleteAllObjects()
        {
            var activeChart = chartHost2.ActiveDocument;
            this.RemoveObjectsWhere(activeChart, gse => true);
        }

        /// <summary>
        /// Drops the selection without deleting anything, then repaints.
        /// </summary>
        private void ClearActiveSelection()
        {
            var activeChart = chartHost2.ActiveDocument;
            if (activeChart != null)
            {
                activeChart.SelectedObject = null;
                activeChart.Invalidate();
            }
        }

        private void OnModulesClick(object sender, EventArgs e)
        {
            this.ShowModuleDialog();
        }

        /// <summary>
        /// The check mark is read from settings.GecmisGrafikte after ToggleChart runs, so it shows
        /// the new value.
        /// </summary>
        private void OnToggleHistoryOnChartClick(object sender, EventArgs e)
        {
            this.ToggleChart();
            ActiveMenu.Checked = settings.GecmisGrafikte;
        }

        private void ZoomIn()
        {
            if (chartHost2.ActiveDocument != null) chartHost2.ActiveDocument.ChangeScale(+1);
        }

        private void ZoomOut()
        {
            if (chartHost2.ActiveDocument != null) chartHost2.ActiveDocument.ChangeScale(-1);
        }

        /// <summary>
        /// Moves the active chart's hover position forward through MoveHoverNext.
        /// OnHoverIndexChanged reports the resulting index.
        /// </summary>
        private void StepHoverForward()
        {
            if (chartHost2.ActiveDocument != null) chartHost2.ActiveDocument.MoveHoverNext();
        }

        private void ShowActiveTabDetails()
        {
            this.ShowChartSettings(chartHost2.ActiveDocument);
        }
        
        /// <summary>
        /// The caption is the formatted, translated period label. Tag keeps the raw periodCode, and
        /// a click sets exactly that code as the active timeframe.
        /// </summary>
        private ToolStripMenuItem CreateTimeframeMenuItem(string periodCode)
        {
            var menuItem = new ToolStripMenuItem(global::App.Translations.Translate(global::Charting.TimeFrames.FormatPeriodLabel(periodCode))) { Tag = periodCode };
            menuItem.Click += (cw, cx) => this.SetActiveTimeframe(periodCode);
            return menuItem;
        }

        /// <summary>
        /// Each layout handler passes one fixed layout key to SetChartLayout. This one uses the
        /// same key as TileWindows, so the menu and the toolbar tile the same way.
        /// </summary>
        private void OnTileWindowsClick(object sender, EventArgs e)
        {
            this.SetChartLayout(Resources.StringTable.NZ());
        }

        private void OnSingleWindowClick(object sender, EventArgs e)
        {
            this.SetChartLayout(Resources.StringTable.fS());
        }

        private void OnStackWindowsClick(object sender, EventArgs e)
        {
            this.SetChartLayout(Resources.StringTable.Nz());
        }

        private void OnTileVerticallyClick(object sender, EventArgs e)
        {
            this.SetChartLayout(Resources.StringTable.nA());
        }

        /// <summary>
        /// Arranging icons compacts the host's slots directly and does not go through
        /// SetChartLayout.
        /// </summary>
        private void OnArrangeIconsClick(object sender, EventArgs e)
        {
            this.chartHost2.CompactSlots();
        }

        private void OnResetLayoutClick(object sender, EventArgs e)
        {
            this.ResetWindowLayout();
        }

        private void ActivateAndConfigureExpert(ChartPanel chart)
        {
            chartHost2.ActivateDocument(chart);
            this.ConfigureExpert(chart);
        }

        /// <summary>
        /// Hover changes on charts that are not active are ignored. The info panel is updated only
        /// while it is visible, but selectedIndex and the status labels follow the hover index
        /// either way.
        /// </summary>
        private void OnHoverIndexChanged(ChartPanel chart, int hoverIndex)
        {
            if (this.infoPanel.Visible && chart == chartHost2.ActiveDocument) this.infoPanel.ShowDetails(chart, hoverIndex);
            if (chart == chartHost2.ActiveDocument)
            {
                this.selectedIndex = hoverIndex;
                this.UpdateStatusLabels(chart, hoverIndex);
            }
        }

        /// <summary>
        /// The new location is stored and saved first, then pushed to every other chart so all
        /// panels share one position. The source chart is skipped because it is already there.
        /// </summary>
        private void SyncPanelPosition(ChartPanel chart, Point location)
        {
            settings.IslemPaneliX = location.X;
            settings.IslemPaneliY = location.Y;
            settings.Save();
            foreach (ChartPanel otherChart in chartHost2.Charts)
                if (otherChart != chart) otherChart.SetPanelLocation(location);
        }

        private void OnTabActivated(ChartPanel chart)
        {
            this.RefreshMenuState();
        }

        private static string GetStatusText(ToolStripStatusLabel label)
        {
            return label.Text;
        }

        /// <summary>
        /// Can be called from any thread, because BeginInvokeSafe queues the work onto the form's
        /// UI thread. Calling Update on the parent strip repaints it immediately instead of waiting
        /// for the next paint cycle. A label with no current parent just gets its text.
        /// </summary>
        private void SetStatusTextAsync(String message)
        {
            global::App.UiDispatch.BeginInvokeSafe(this, () =>
            {
                statusLabel.Text = message;
                if (statusLabel.GetCurrentParent() != null) statusLabel.GetCurrentParent().Update();
            });
        }

        private static ZalvaRa.Terminal.GrafikAyar GetTabSettings(ChartPanel chart)
        {
            return chart.Settings;
        }

        /// <summary>
        /// Collects the form and all nested controls by depth-first search with an explicit stack
        /// instead of recursion. The form comes first. Children are pushed in collection order and
        /// popped in reverse, so for a form with children A and B the result is form, B, B's
        /// descendants, A, then A's descendants.
        /// </summary>
        private static IEnumerable<Control> GetAllControls(Form form)
        {
            var allControls = new List<Control>();
            var stack = new Stack<Control>();
            stack.Push(form);
            while (stack.Count > 0)
            {
                var control = stack.Pop();
                allControls.Add(control);
                foreach (Control child in control.Controls)
                {
                    stack.Push(child);
                }
            }
            return allControls;
        }

        /// <summary>
        /// Builds a text report. A header gives the chart count, the active chart's title (or a
        /// fallback string when none is active) and CurrentLayout. After it comes one segment per
        /// chart with its title, Tur, Sema, background color name, Olcek, and the indicator labels
        /// and object names, each joined with the fn() separator.
        /// </summary>
        private String BuildWorkspaceSnapshot()
        {
            var builder = new StringBuilder();
            builder.Append(Resources.StringTable.na() + chartHost2.Charts.Count + Resources.StringTable.nB() + (chartHost2.ActiveDocument != null ? chartHost2.ActiveDocument.GetTitle() : Resources.StringTable.GetString239()) + Resources.StringTable.nb() + chartHost2.CurrentLayout + Resources.StringTable.GetString327());
            foreach (ChartPanel chart in chartHost2.Charts)
            {
                builder.Append(Resources.StringTable.fj() + chart.GetTitle() + Resources.StringTable.nC() + chart.Settings.Tur + Resources.StringTable.nc() + chart.Settings.Sema + Resources.StringTable.nD() + global::Charting.ColorPickerControl.ColorName(chart.Settings.Renk.Zemin) + Resources.StringTable.nd() + chart.Settings.Olcek + Resources.StringTable.nE() + string.Join(Resources.StringTable.fn(), chart.Settings.Gostergeler.Select(gsf => GetIndicatorText(gsf)).ToArray()) + Resources.StringTable.ne() + string.Join(Resources.StringTable.fn(), chart.Settings.Nesneler.Select(gsg => GetObjectDisplayName(gsg)).ToArray()) + Resources.StringTable.nF());
            }
            return builder.ToString();
        }

        /// <summary>
        /// Removes the active chart from the host, deletes one stored chart entry, and returns this
        /// form.
        /// </summary>
        private Form RemoveActiveAndSavedCharts()
        {
            this.RemoveChart(chartHost2.ActiveDocument);
            global::App.ChartStorage.DeleteChart(Resources.StringTable.Jh(), Resources.StringTable.nf());
            return this;
        }

        /// <summary>
        /// Sends a GET through session.apiClient, reads the array under one key, takes one string
        /// field from each entry, keeps only the strings that start with the nK() prefix, and joins
        /// them. Any exception along the way becomes a returned message (prefix plus ex.Message)
        /// instead of being thrown.
        /// </summary>
        private String FetchFilteredServerList()
        {
            try
            {
                var response = global::App.JsonHelper.AsDictionary(session.apiClient.Get(Resources.StringTable.nG()));
                return string.Join(Resources.StringTable.GetString333(), global::App.JsonHelper.AsArray(global::App.JsonHelper.GetValue(response, Resources.StringTable.ng())).Select(cv => GetObjectText(cv)).Where(cw => HasStartPrefix(cw)).ToArray());
            }
            catch (Exception ex)
            {
                return Resources.StringTable.nH() + ex.Message;
            }
        }

        private static Form CreateNullDialog()
        {
            return null;
        }

        /// <summary>
        /// Deletes one stored chart entry and returns null. DeleteTwoSavedCharts deletes that same
        /// entry and then a second one.
        /// </summary>
        private static Form DeleteSavedChart()
        {
            global::App.ChartStorage.DeleteChart(Resources.StringTable.iv(), Resources.StringTable.nh());
            return null;
        }

        private static Form DeleteTwoSavedCharts()
        {
            global::App.ChartStorage.DeleteChart(Resources.StringTable.iv(), Resources.StringTable.nh());
            global::App.ChartStorage.DeleteChart(Resources.StringTable.Jh(), Resources.StringTable.nI());
            return null;
        }

        /// <summary>
        /// The active chart is captured before the style and timeframe are applied. Log is then set
        /// to true directly rather than toggled, as ToggleLogging would do.
        /// </summary>
        private Form PrepareChartForLogStep()
        {
            var activeChart = chartHost2.ActiveDocument;
            this.ApplyChartStyle(Resources.StringTable.GetString259());
            this.SetActiveTimeframe(Resources.StringTable.fb());
            if (activeChart != null)
            {
                activeChart.Settings.Log = true;
                activeChart.Invalidate();
            }
            return this;
        }

        private static string GetIndicatorText(ZalvaRa.Terminal.GostergeAyar indicatorSettings)
        {
            return global::Charting.IndicatorCatalog.BuildLabel(indicatorSettings);
        }

        /// <summary>
        /// Every object shows its Tur. Only the one type that equals GetString129() also gets its
        /// FiboEtiket and the count of FiboKullan entries. All other types have GetString18()
        /// appended.
        /// </summary>
        private static string GetObjectDisplayName(ZalvaRa.Terminal.NesneAyar objectSettings)
        {
            return objectSettings.Tur + (objectSettings.Tur == Resources.StringTable.GetString129() ? Resources.StringTable.ni() + objectSettings.FiboEtiket + Resources.StringTable.nJ() + objectSettings.FiboKullan.Length : Resources.StringTable.GetString18());
        }

        private static string GetObjectText(object entry)
        {
            return global::App.JsonHelper.GetString(global::App.JsonHelper.AsDictionary(entry), Resources.StringTable.nj());
        }

        private static bool HasStartPrefix(string entryText)
        {
            return entryText.StartsWith(Resources.StringTable.nK());
        }

        /// <summary>
        /// The object parameter fits the TimerCallback and WaitCallback delegate shapes. The
        /// snapshot is published under cacheLock so readers that take the same lock see either the
        /// old or the new one. If fetching fails, LatestSnapshot keeps its previous value.
        /// </summary>
        private void CacheSnapshot(object state)
        {
            try
            {
                var snapshot = session.GetStatusWithRetry();
                lock (cacheLock) LatestSnapshot = snapshot;
            }
            catch
            {
            }
        }

        /// <summary>
        /// With no selected row, OpenOrderWindow gets a null instrument. Otherwise the instrument
        /// is looked up with itemCatalog.Find using the row's dL() field.
        /// </summary>
        private void OnLoadSelectedSymbol(object sender, EventArgs e)
        {
            var watchData = this.GetSelectedWatchData();
            OpenOrderWindow(watchData != null ? this.itemCatalog.Find(global::App.JsonHelper.GetString(watchData, Resources.StringTable.dL())) : null, null);
        }

        private void OnSymbolActivated(object sender, EventArgs e)
        {
            var watchData = this.GetSelectedWatchData();
            if (watchData == null) return;
            // The pending-order flag takes priority. Without it, the TekTik setting sends the entry details
            // directly instead of opening a chart.
            if (global::App.JsonHelper.GetBool(watchData, Resources.StringTable.GetString584())) this.OpenOrderWindowForRow(watchData, Resources.StringTable.GetString1425());
            else if (settings.TekTik) this.SendEntryDetails(watchData);
            else this.OpenOrderWindowForRow(watchData, Resources.StringTable.GetString1426());
        }

        /// <summary>
        /// Chooses between two modes using the same GetString584() flag that OnSymbolActivated
        /// checks. Without a selected row it does nothing.
        /// </summary>
        private void OnUpdateStatusFlag(object sender, EventArgs e)
        {
            var watchData = this.GetSelectedWatchData();
            if (watchData != null) this.OpenOrderWindowForRow(watchData, global::App.JsonHelper.GetBool(watchData, Resources.StringTable.GetString584()) ? Resources.StringTable.GetString1428() : Resources.StringTable.GetString1427());
        }

        /// <summary>
        /// A click sends a two-entry dictionary with cv under the Gs() key, the same key
        /// GetSymbolName reads, and cw under JO(). Tag is set to true, as in
        /// CreateFilteredMenuItem.
        /// </summary>
        private ToolStripMenuItem CreateTaggedMenuItem(String menuText, String cv, String cw)
        {
            var menuItem = CreateMenuItem(menuText, Keys.None, (cy, cz) => this.SendEntryDetails(new Dictionary<string, object>
            {
                { Resources.StringTable.Gs(), cv },
                { Resources.StringTable.JO(), cw }
            }));
            menuItem.Tag = true;
            return menuItem;
        }

        private ToolStripMenuItem CreateFilteredMenuItem(String menuText, Func<String, bool> nameFilter)
        {
            // The item's own text is the caption of the bulk action over the records whose name
            // passes the filter.
            var menuItem = CreateMenuItem(menuText, Keys.None, (cx, cy) => this.ProcessFilteredRecords(menuText, nameFilter));
            menuItem.Tag = true;
            return menuItem;
        }

        private static bool AcceptAllText(String recordName)
        {
            return true;
        }

        /// <summary>
        /// Case-insensitive substring match that rejects any name CaseConverter.ContainsMarker
        /// flags. MatchesAltTerm does the same with another term, and IsExcludedText selects only
        /// the flagged names.
        /// </summary>
        private static bool MatchesSearchTerm(String recordName)
        {
            return recordName.IndexOf(Resources.StringTable.lN(), StringComparison.OrdinalIgnoreCase) >= 0 && !global::Charting.CaseConverter.ContainsMarker(recordName);
        }

        private static bool MatchesAltTerm(string recordName)
        {
            return recordName.IndexOf(Resources.StringTable.nm(), StringComparison.OrdinalIgnoreCase) >= 0 && !global::Charting.CaseConverter.ContainsMarker(recordName);
        }

        private static bool IsExcludedText(string recordName)
        {
            return global::Charting.CaseConverter.ContainsMarker(recordName);
        }

        /// <summary>
        /// Returns early when no row is selected or the row's fG() flag is true. A row limit of 0
        /// or less sends no request.
        /// </summary>
        private void OnSelectItemAtIndex(object sender, EventArgs e)
        {
            var watchData = this.GetSelectedWatchData();
            if (watchData == null || global::App.JsonHelper.GetBool(watchData, Resources.StringTable.fG())) return;
            var rowLimit = PromptRowLimit();
            if (rowLimit > 0) this.SendRowLimitRequest(rowLimit);
        }

        private void OnToggleTekTik(object sender, EventArgs e)
        {
            this.SetFeatureEnabled(!settings.TekTik);
        }

        private void OnShowHistoryClick(object sender, EventArgs e)
        {
            this.ShowHistory();
        }

        private static String GetSymbolName(Dictionary<string, object> record)
        {
            return global::App.JsonHelper.GetString(record, Resources.StringTable.Gs());
        }

        private static void OnFormatListItem(object sender, ListControlConvertEventArgs e)
        {
            var instrument = e.ListItem as global::App.Instrument;
            if (instrument != null) e.Value = instrument.Name;
        }

        private static Dictionary<string, object> GetItemDictionary(ListViewItem row)
        {
            return row.Tag as Dictionary<string, object>;
        }

        private static bool HasValue(Dictionary<string, object> record)
        {
            return record != null;
        }

        private static String GetDisplayText(Dictionary<string, object> record)
        {
            return global::App.JsonHelper.GetString(record, Resources.StringTable.Gs());
        }

        /// <summary>
        /// Plays only when MessageDialogs.SoundAvailable is true. Any exception from playing is
        /// caught, so this handler never throws.
        /// </summary>
        private static void PlayAlertSound(object sender, EventArgs e)
        {
            try
            {
                if (App.MessageDialogs.SoundAvailable) SystemSounds.Asterisk.Play();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Every box sits at x 190 with width 260. Callers choose top, so successive boxes stack
        /// vertically.
        /// </summary>
        private static TextBox CreateInputBox(int top)
        {
            return new TextBox { Location = new Point(190, top), Width = 260 };
        }

        private global::App.Instrument FindInstrumentByName(String symbolName)
        {
            lock (itemCatalog.SyncRoot)
            {
                // Unlike ApplyItemToTab, there is no fallback to Find here: null comes back unless
                // Name matches exactly.
                return itemCatalog.SortedInstruments.FirstOrDefault(gwg => gwg.Name == symbolName);
            }
        }

        /// <summary>
        /// Without a selection nothing changes. Otherwise settings.MwSecili takes the instrument's
        /// DefaultName without saving, and InfoView is pointed at the quote and repainted.
        /// </summary>
        private void OnSelectedItemChanged(object sender, EventArgs e)
        {
            var instrument = this.GetSelectedSymbol();
            if (instrument != null)
            {
                this.settings.MwSecili = instrument.DefaultName;
                this.ShowDetails();
                this.InfoView.SelectedQuote = instrument;
                InfoView.Invalidate();
            }
        }

        private void OnItemDoubleClick(object sender, EventArgs e)
        {
            var instrument = this.GetSelectedSymbol();
            if (instrument != null) this.OpenOrderWindow(instrument, null);
        }

        /// <summary>
        /// Delete hides the selected symbols exactly as OnHideSymbolClick does; HideSymbols(true)
        /// is used only by OnHideUnusedSymbolsClick. Handled stops further processing of the key.
        /// </summary>
        private void OnDeleteKeyPressed(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                this.HideSymbols(false);
                e.Handled = true;
            }
        }

        private void OnNewOrderClick(object sender, EventArgs e)
        {
            this.OpenOrderWindow(this.GetSelectedSymbol(), null);
        }

        private void OnOpenChartClick(object sender, EventArgs e)
        {
            this.OpenChart(this.GetSelectedSymbol(), null);
        }

        /// <summary>
        /// Switches the workspace to page index 3.
        /// </summary>
        private void OnSwitchToViewThree(object sender, EventArgs e)
        {
            this.Workspace.SelectPage(3);
        }

        private void OnSpecificationClick(object sender, EventArgs e)
        {
            this.ShowDetailDialog(this.GetSelectedSymbol());
        }

        private void OnToggleQuoteMonitorClick(object sender, EventArgs e)
        {
            this.ToggleSymbolWindow();
        }

        private void OnHideSymbolClick(object sender, EventArgs e)
        {
            this.HideSymbols(false);
        }

        private void OnHideUnusedSymbolsClick(object sender, EventArgs e)
        {
            this.HideSymbols(true);
        }

        /// <summary>
        /// The hidden set is cleared and saved before the list is rebuilt, so the rebuild reads the
        /// emptied set.
        /// </summary>
        private void OnClearHiddenSymbols(object sender, EventArgs e)
        {
            this.settings.GizliSemboller.Clear();
            this.settings.Save();
            this.RebuildSymbolList();
        }

        private void OnSymbolsClick(object sender, EventArgs e)
        {
            this.ShowSymbolsDialog();
        }

        /// <summary>
        /// Resets SortKey to GetString18(). ApplyColumnSort(-2) runs only while SearchCaret is 0 or
        /// more, and the list is rebuilt in every case.
        /// </summary>
        private void OnSearchCleared(object sender, EventArgs e)
        {
            this.SortKey = Resources.StringTable.GetString18();
            if (this.SearchCaret >= 0) this.ApplyColumnSort(-2);
            this.RebuildSymbolList();
        }

        private void OnExportQuotesClick(object sender, EventArgs e)
        {
            this.ExportToCsv();
        }
    }
}
