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
        private void OnTreeKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return && NavTree.SelectedNode != null)
            {
                var cw = NavTree.SelectedNode.Tag as String;
                if (cw != null)
                {
                    // This is only reached for nodes whose Tag is a string; other nodes let Return
                    // through untouched.
                    e.SuppressKeyPress = true;
                    // The tag must be at least two characters long, or Substring throws. The first
                    // two characters are dropped before the value is passed on, and the prefix
                    // check decides the second argument. SuppressKeyPress keeps Return from going
                    // on to the tree as a key press.
                    this.OpenEditor(cw.Substring(2), cw.StartsWith(Resources.StringTable.EB()));
                }
            }
        }

        private void OnRefreshFileTreeClick(object sender, EventArgs e)
        {
            this.RefreshFileTree();
        }

        private ToolStripMenuItem CreateObjectToolMenuItem(String cu)
        {
            // Each item's lambda captures its own object type.
            return new ToolStripMenuItem(global::App.Translations.Translate(global::Charting.ChartObjectTypes.Translate(cu)), null, (_cu, _cv) => this.SetDrawingMode(cu));
        }

        private void ApplyItemToTab(ChartPanel chart, String cv, String cw)
        {
            global::App.Instrument cx;
            lock (itemCatalog.SyncRoot)
            {
                // The lookup runs under the catalog's SyncRoot, like every other read of
                // SortedInstruments here. An exact Name match in the sorted list wins, and only when
                // there is none does it fall back to itemCatalog.Find.
                cx = itemCatalog.SortedInstruments.FirstOrDefault(gss => gss.Name == cv) ?? itemCatalog.Find(cv);
            }
            // An unknown symbol shows a message and leaves the chart as it was.
            if (cx == null)
            {
                this.AddLogEntry(global::App.Translations.Translate(Resources.StringTable.GI()), Resources.StringTable.Ny() + cv + Resources.StringTable.GJ(), Resources.StringTable.dw());
                return;
            }
            // The symbol counts as changed when the chart has no formatter yet or its DefaultName
            // differs. The timeframe counts as changed only when a non-empty value different from
            // the current Tf is given, so a null or empty timeframe means keep the current one.
            var cz = chart.Instrument == null || chart.Instrument.DefaultName != cx.DefaultName;
            var da = !String.IsNullOrEmpty(cw) && cw != chart.Settings.Tf;
            if (cz)
            {
                chart.Instrument = cx;
                chart.Settings.Kod = cx.DefaultName;
                double db;
                // A stored zoom is applied only when settings hold a value for this instrument's
                // DefaultName; otherwise the chart keeps its present zoom.
                if (settings.SonLot.TryGetValue(cx.DefaultName, out db)) chart.SetVolume(db);
            }
            if (cz || da)
            {
                // A symbol change alone still goes through ChangeChartTimeframe, with the current
                // Tf, so both kinds of change share one path. The layout is saved and the chart
                // repainted only when something actually changed.
                this.ChangeChartTimeframe(chart, da ? cw : chart.Settings.Tf);
                SaveChartLayout();
                chart.Invalidate();
            }
        }

        private void UpdateTabStatus(ChartPanel chart)
        {
            RefreshMenuState();
            statusLabel.Text = global::App.Translations.Translate(Resources.StringTable.GetString313());
        }

        private void ApplyObjectSettings(ChartPanel chart, ZalvaRa.Terminal.NesneAyar cv)
        {
            this.OpenObjectSettings(chart, cv);
        }

        private void ApplyIndicatorSettings(ChartPanel chart, ZalvaRa.Terminal.GostergeAyar cv)
        {
            this.OpenDisplaySettings(chart, cv);
        }

        private void ProcessTypedCharacter(ChartPanel chart, char cv)
        {
            this.BeginPlacement(chart, cv);
        }

        private ChartPanel GetActiveTab()
        {
            return chartHost2.ActiveDocument;
        }
        
        private static ZalvaRa.Terminal.GostergeAyar CreateIndicator(String cu, int cv, string cw)
        {
            var cx = global::Charting.IndicatorCatalog.CreateSettings(cu);
            cx.Periyot = cv;
            if (cw != null) cx.Yontem = cw;
            return cx;
        }

        private void SetDefaultObjectTemplate(ZalvaRa.Terminal.NesneAyar cu)
        {
            // The template is stored both in settings and in the static FiboSablon, then
            // persisted.
            settings.FiboVarsayilan = cu;
            ZalvaRa.Terminal.NesneAyar.FiboSablon = cu;
            settings.Save();
        }

        private void CloseDataWindow()
        {
            // The flag is cleared before UpdateViewVisibility so it hides the data window.
            settings.VeriPenceresiAcik = false;
            this.UpdateViewVisibility();
        }

        private void ResetTabView(ChartPanel chart)
        {
            RefreshMenuState();
            this.BuildWindowTitle();
            infoPanel.ShowDetails(chart, -1);
            // -1 stands for "no index" in infoPanel, selectedIndex and the status labels alike.
            selectedIndex = -1;
            this.UpdateStatusLabels(chart, -1);
        }

        private void StoreChartLayout(String cu)
        {
            settings.GrafikDuzen = cu;
        }

        private void BindToolbarButton(string cu, Action cv)
        {
            ToolStripButton cw;
            // An unknown key is ignored and the button is left as it is. Each call adds one more
            // Click handler, so binding the same key twice runs the action twice per click.
            if (!ButtonsByKey.TryGetValue(cu, out cw)) return;
            cw.Enabled = true;
            cw.Click += (cx, cy) => cv();
        }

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

        private void ZoomInFromToolbar()
        {
            var cu = chartHost2.ActiveDocument;
            if (cu != null) cu.ChangeScale(+1);
        }

        private void ZoomOutFromToolbar()
        {
            var cu = chartHost2.ActiveDocument;
            if (cu != null) cu.ChangeScale(-1);
        }

        private void TileWindows()
        {
            this.SetChartLayout(Resources.StringTable.NZ());
        }

        private void ToggleAutoScrollFromToolbar()
        {
            // Only the OtoKaydir toggles pass true as the second argument; every other style
            // toggle passes false.
            UpdateChartStyle(cu => cu.OtoKaydir = !cu.OtoKaydir, true);
        }

        private void ToggleChartShiftFromToolbar()
        {
            UpdateChartStyle(cu => cu.Kaydirma = !cu.Kaydirma, false);
        }

        private void ClearSelection()
        {
            var cu = chartHost2.ActiveDocument;
            if (cu != null)
            {
                cu.CrosshairMode = false;
                cu.Invalidate();
            }
            // The drawing mode is cleared even when there is no active chart.
            this.SetDrawingMode(null);
        }

        private void ToggleCrosshair()
        {
            var cu = chartHost2.ActiveDocument;
            if (cu != null)
            {
                // Focus goes back to the chart so keyboard input reaches it after a toolbar or
                // menu click.
                cu.CrosshairMode = !cu.CrosshairMode;
                cu.Invalidate();
                cu.Focus();
            }
            RefreshMenuState();
        }

        private ToolStripMenuItem AddMenuItem(String cu, String cv, Action cw)
        {
            // Every item built here is also collected in MenuItems.
            var cx = CreateMenuItemWithShortcutText(cu, cv, (gst, gsu) => cw());
            MenuItems.Add(cx);
            return cx;
        }

        private ToolStripMenuItem AddShortcutMenuItem(String cu, Keys cv, Action cw)
        {
            var cx = CreateMenuItem(cu, cv, (gst, gsu) => cw());
            MenuItems.Add(cx);
            return cx;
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

        private void DeleteLastObject()
        {
            if (chartHost2.ActiveDocument != null) chartHost2.ActiveDocument.RemoveLastObject();
        }

        private void DeleteSelectedObject()
        {
            var cu = chartHost2.ActiveDocument;
            if (cu != null && cu.SelectedObject != null) cu.RemoveObject(cu.SelectedObject);
        }

        private void DeleteAllKnownObjects()
        {
            var cv = chartHost2.ActiveDocument;
            this.RemoveObjectsWhere(cv, gse => global::Charting.ChartObjectTypes.AllTypes.Contains(gse.Tur));
        }

        private void DeleteAllObjects()
        {
            var cv = chartHost2.ActiveDocument;
            this.RemoveObjectsWhere(cv, gse => true);
        }

        private void ClearActiveSelection()
        {
            var cu = chartHost2.ActiveDocument;
            if (cu != null)
            {
                cu.SelectedObject = null;
                cu.Invalidate();
            }
        }

        private void OnModulesClick(object sender, EventArgs e)
        {
            this.ShowModuleDialog();
        }

        private void OnToggleHistoryOnChartClick(object sender, EventArgs e)
        {
            this.ToggleChart();
            // ToggleChart runs first, so the check mark shows GecmisGrafikte as it stands
            // afterwards.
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

        private void StepHoverForward()
        {
            if (chartHost2.ActiveDocument != null) chartHost2.ActiveDocument.MoveHoverNext();
        }

        private void ShowActiveTabDetails()
        {
            this.ShowChartSettings(chartHost2.ActiveDocument);
        }
        
        private ToolStripMenuItem CreateTimeframeMenuItem(string cu)
        {
            // The Tag keeps the raw period code, while the item shows its translated label.
            var cv = new ToolStripMenuItem(global::App.Translations.Translate(global::Charting.TimeFrames.FormatPeriodLabel(cu))) { Tag = cu };
            cv.Click += (cw, cx) => this.SetActiveTimeframe(cu);
            return cv;
        }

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
            // The chart is activated before ConfigureExpert runs on it.
            chartHost2.ActivateDocument(chart);
            this.ConfigureExpert(chart);
        }

        private void OnHoverIndexChanged(ChartPanel chart, int cv)
        {
            // The details panel is refreshed only when it is visible and the event comes from the
            // active chart. selectedIndex always tracks the active chart only, and events from
            // other charts are dropped.
            if (this.infoPanel.Visible && chart == chartHost2.ActiveDocument) this.infoPanel.ShowDetails(chart, cv);
            if (chart == chartHost2.ActiveDocument)
            {
                this.selectedIndex = cv;
                this.UpdateStatusLabels(chart, cv);
            }
        }

        private void SyncPanelPosition(ChartPanel chart, Point cv)
        {
            settings.IslemPaneliX = cv.X;
            settings.IslemPaneliY = cv.Y;
            settings.Save();
            // The position is persisted before it is sent out. The chart it came from is skipped
            // because it is already at that point.
            foreach (ChartPanel cw in chartHost2.Charts)
                if (cw != chart) cw.SetPanelLocation(cv);
        }

        private void OnTabActivated(ChartPanel chart)
        {
            this.RefreshMenuState();
        }

        private static string GetStatusText(ToolStripStatusLabel cu)
        {
            return cu.Text;
        }

        private void SetStatusTextAsync(String cu)
        {
            // The label is set on the UI thread. Update repaints the strip at once, so the text
            // shows even if the UI thread stays busy right after. The parent is null while the
            // label sits on no strip, so that repaint is skipped then.
            global::App.UiDispatch.BeginInvokeSafe(this, () =>
            {
                statusLabel.Text = cu;
                if (statusLabel.GetCurrentParent() != null) statusLabel.GetCurrentParent().Update();
            });
        }

        private static ZalvaRa.Terminal.GrafikAyar GetTabSettings(ChartPanel chart)
        {
            return chart.Settings;
        }

        /// <summary>
        /// The walk is depth-first with an explicit stack rather than recursion. The form itself
        /// comes first in the result, and children come out in reverse order of their Controls
        /// collection because the stack pops the last one pushed.
        /// </summary>
        private static IEnumerable<Control> GetAllControls(Form cu)
        {
            var cv = new List<Control>();
            var cw = new Stack<Control>();
            cw.Push(cu);
            while (cw.Count > 0)
            {
                var cx = cw.Pop();
                cv.Add(cx);
                foreach (Control cy in cx.Controls)
                {
                    cw.Push(cy);
                }
            }
            return cv;
        }

        private String BuildWorkspaceSnapshot()
        {
            var cu = new StringBuilder();
            // The header gives the chart count, the active chart (or a fixed placeholder when
            // there is none) and the layout. Each open chart then adds one line with its type,
            // scheme, background colour, scale, indicators and objects.
            cu.Append(Resources.StringTable.na() + chartHost2.Charts.Count + Resources.StringTable.nB() + (chartHost2.ActiveDocument != null ? chartHost2.ActiveDocument.GetTitle() : Resources.StringTable.GetString239()) + Resources.StringTable.nb() + chartHost2.CurrentLayout + Resources.StringTable.GetString327());
            foreach (ChartPanel cv in chartHost2.Charts)
            {
                cu.Append(Resources.StringTable.fj() + cv.GetTitle() + Resources.StringTable.nC() + cv.Settings.Tur + Resources.StringTable.nc() + cv.Settings.Sema + Resources.StringTable.nD() + global::Charting.ColorPickerControl.ColorName(cv.Settings.Renk.Zemin) + Resources.StringTable.nd() + cv.Settings.Olcek + Resources.StringTable.nE() + string.Join(Resources.StringTable.fn(), cv.Settings.Gostergeler.Select(gsf => GetIndicatorText(gsf)).ToArray()) + Resources.StringTable.ne() + string.Join(Resources.StringTable.fn(), cv.Settings.Nesneler.Select(gsg => GetObjectDisplayName(gsg)).ToArray()) + Resources.StringTable.nF());
            }
            return cu.ToString();
        }

        private Form RemoveActiveAndSavedCharts()
        {
            // The active chart is removed first, then two stored chart entries are deleted.
            this.RemoveChart(chartHost2.ActiveDocument);
            global::App.ChartStorage.DeleteChart(Resources.StringTable.Jh(), Resources.StringTable.nf());
            return this;
        }

        private String FetchFilteredServerList()
        {
            try
            {
                // Any exception from the request, the JSON conversion or the per-entry text is
                // returned as a message string, so the caller always gets text and never an
                // exception.
                var cu = global::App.JsonHelper.AsDictionary(session.apiClient.Get(Resources.StringTable.nG()));
                // Only entries whose text passes HasStartPrefix are kept, joined with one
                // separator.
                return string.Join(Resources.StringTable.GetString333(), global::App.JsonHelper.AsArray(global::App.JsonHelper.GetValue(cu, Resources.StringTable.ng())).Select(cv => GetObjectText(cv)).Where(cw => HasStartPrefix(cw)).ToArray());
            }
            catch (Exception cx)
            {
                return Resources.StringTable.nH() + cx.Message;
            }
        }

        private static Form CreateNullDialog()
        {
            return null;
        }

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

        private Form PrepareChartForLogStep()
        {
            var cu = chartHost2.ActiveDocument;
            this.ApplyChartStyle(Resources.StringTable.GetString259());
            this.SetActiveTimeframe(Resources.StringTable.fb());
            // Log is set after the style and timeframe calls, and the chart is repainted last.
            if (cu != null)
            {
                cu.Settings.Log = true;
                cu.Invalidate();
            }
            return this;
        }

        private static string GetIndicatorText(ZalvaRa.Terminal.GostergeAyar cu)
        {
            return global::Charting.IndicatorCatalog.BuildLabel(cu);
        }

        private static string GetObjectDisplayName(ZalvaRa.Terminal.NesneAyar cu)
        {
            // For one specific object type, the label and the length of FiboKullan are added.
            // Every other type gets a fixed suffix.
            return cu.Tur + (cu.Tur == Resources.StringTable.GetString129() ? Resources.StringTable.ni() + cu.FiboEtiket + Resources.StringTable.nJ() + cu.FiboKullan.Length : Resources.StringTable.GetString18());
        }

        private static string GetObjectText(object cu)
        {
            return global::App.JsonHelper.GetString(global::App.JsonHelper.AsDictionary(cu), Resources.StringTable.nj());
        }

        private static bool HasStartPrefix(string cu)
        {
            return cu.StartsWith(Resources.StringTable.nK());
        }

        /// <summary>
        /// Any failure is swallowed, and LatestSnapshot then keeps its previous value. The new
        /// value is only stored under cacheLock.
        /// </summary>
        private void CacheSnapshot(object cu)
        {
            try
            {
                var cv = session.GetStatusWithRetry();
                lock (cacheLock) LatestSnapshot = cv;
            }
            catch
            {
            }
        }

        private void OnLoadSelectedSymbol(object sender, EventArgs e)
        {
            var cw = this.GetSelectedWatchData();
            // With no watch row selected, OpenChartWindow still runs, with a null instrument.
            OpenOrderWindow(cw != null ? this.itemCatalog.Find(global::App.JsonHelper.GetString(cw, Resources.StringTable.dL())) : null, null);
        }

        private void OnSymbolActivated(object sender, EventArgs e)
        {
            var cw = this.GetSelectedWatchData();
            if (cw == null) return;
            // The pending-order flag takes priority. Without it, the TekTik setting sends the entry details
            // directly instead of opening a chart.
            if (global::App.JsonHelper.GetBool(cw, Resources.StringTable.GetString584())) this.OpenOrderWindowForRow(cw, Resources.StringTable.GetString1425());
            else if (settings.TekTik) this.SendEntryDetails(cw);
            else this.OpenOrderWindowForRow(cw, Resources.StringTable.GetString1426());
        }

        private void OnUpdateStatusFlag(object sender, EventArgs e)
        {
            var cw = this.GetSelectedWatchData();
            if (cw != null) this.OpenOrderWindowForRow(cw, global::App.JsonHelper.GetBool(cw, Resources.StringTable.GetString584()) ? Resources.StringTable.GetString1428() : Resources.StringTable.GetString1427());
        }

        private ToolStripMenuItem CreateTaggedMenuItem(String cu, String cv, String cw)
        {
            var cx = CreateMenuItem(cu, Keys.None, (cy, cz) => this.SendEntryDetails(new Dictionary<string, object>
            {
                { Resources.StringTable.Gs(), cv },
                { Resources.StringTable.JO(), cw }
            }));
            cx.Tag = true;
            return cx;
        }

        private ToolStripMenuItem CreateFilteredMenuItem(String cu, Func<String, bool> cv)
        {
            // The item's own text is the caption of the bulk action over the records whose name
            // passes the filter.
            var cw = CreateMenuItem(cu, Keys.None, (cx, cy) => this.ProcessFilteredRecords(cu, cv));
            cw.Tag = true;
            return cw;
        }

        private static bool AcceptAllText(String cu)
        {
            return true;
        }

        private static bool MatchesSearchTerm(String cu)
        {
            // This is a case-insensitive substring test, and names carrying the CaseConverter
            // marker are always rejected.
            return cu.IndexOf(Resources.StringTable.lN(), StringComparison.OrdinalIgnoreCase) >= 0 && !global::Charting.CaseConverter.ContainsMarker(cu);
        }

        private static bool MatchesAltTerm(string cu)
        {
            return cu.IndexOf(Resources.StringTable.nm(), StringComparison.OrdinalIgnoreCase) >= 0 && !global::Charting.CaseConverter.ContainsMarker(cu);
        }

        /// <summary>
        /// This is the exact opposite of the marker test in the two matchers above.
        /// </summary>
        private static bool IsExcludedText(string cu)
        {
            return global::Charting.CaseConverter.ContainsMarker(cu);
        }

        private void OnSelectItemAtIndex(object sender, EventArgs e)
        {
            var cw = this.GetSelectedWatchData();
            // Rows flagged with fG are skipped. A prompt result of zero or less sends nothing.
            if (cw == null || global::App.JsonHelper.GetBool(cw, Resources.StringTable.fG())) return;
            var cx = PromptRowLimit();
            if (cx > 0) this.SendRowLimitRequest(cx);
        }

        private void OnToggleTekTik(object sender, EventArgs e)
        {
            this.SetFeatureEnabled(!settings.TekTik);
        }

        private void OnShowHistoryClick(object sender, EventArgs e)
        {
            this.ShowHistory();
        }

        private static String GetSymbolName(Dictionary<string, object> cu)
        {
            return global::App.JsonHelper.GetString(cu, Resources.StringTable.Gs());
        }

        private static void OnFormatListItem(object sender, ListControlConvertEventArgs e)
        {
            var cw = e.ListItem as global::App.Instrument;
            if (cw != null) e.Value = cw.Name;
        }

        private static Dictionary<string, object> GetItemDictionary(ListViewItem cu)
        {
            return cu.Tag as Dictionary<string, object>;
        }

        private static bool HasValue(Dictionary<string, object> cu)
        {
            return cu != null;
        }

        private static String GetDisplayText(Dictionary<string, object> cu)
        {
            return global::App.JsonHelper.GetString(cu, Resources.StringTable.Gs());
        }

        private static void PlayAlertSound(object sender, EventArgs e)
        {
            // A failure to play the sound is ignored so an alert never throws.
            try
            {
                if (App.MessageDialogs.SoundAvailable) SystemSounds.Asterisk.Play();
            }
            catch
            {
            }
        }

        private static TextBox CreateInputBox(int cu)
        {
            // Every input box gets the same x position and width; only the vertical position
            // varies.
            return new TextBox { Location = new Point(190, cu), Width = 260 };
        }

        private global::App.Instrument FindInstrumentByName(String cu)
        {
            lock (itemCatalog.SyncRoot)
            {
                // Unlike ApplyItemToTab, there is no fallback to Find here: null comes back unless
                // Name matches exactly.
                return itemCatalog.SortedInstruments.FirstOrDefault(gwg => gwg.Name == cu);
            }
        }

        private void OnSelectedItemChanged(object sender, EventArgs e)
        {
            var cw = this.GetSelectedSymbol();
            if (cw != null)
            {
                // The selected name goes into settings but is not saved here. The details and
                // quote view are refreshed after it is set.
                this.settings.MwSecili = cw.DefaultName;
                this.ShowDetails();
                this.InfoView.SelectedQuote = cw;
                InfoView.Invalidate();
            }
        }

        private void OnItemDoubleClick(object sender, EventArgs e)
        {
            var cw = this.GetSelectedSymbol();
            if (cw != null) this.OpenOrderWindow(cw, null);
        }

        private void OnDeleteKeyPressed(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                this.HideSymbols(false);
                // Handled stops Delete from reaching the list's own key handling.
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

        private void OnClearHiddenSymbols(object sender, EventArgs e)
        {
            // The hidden set is cleared and saved before the list is rebuilt, so the rebuild
            // already shows the formerly hidden symbols.
            this.settings.GizliSemboller.Clear();
            this.settings.Save();
            this.RebuildSymbolList();
        }

        private void OnSymbolsClick(object sender, EventArgs e)
        {
            this.ShowSymbolsDialog();
        }

        private void OnSearchCleared(object sender, EventArgs e)
        {
            this.SortKey = Resources.StringTable.GetString18();
            // The column sort is reapplied only while SearchCaret is non-negative. The list is
            // rebuilt either way.
            if (this.SearchCaret >= 0) this.ApplyColumnSort(-2);
            this.RebuildSymbolList();
        }

        private void OnExportQuotesClick(object sender, EventArgs e)
        {
            this.ExportToCsv();
        }
    }
}
