/*
 * Event handlers and small helpers for the main form. They read and write the shared `settings`
 * object, drive the symbol list in `PrimaryPane` (selection, incremental search, arrow-key moves,
 * drag-and-drop reordering), switch workspace pages and open dialogs. Drag-and-drop takes three
 * steps. `OnItemDrag` packs the selected records' `DefaultName` keys, `OnListDragOver` places
 * `PrimaryPane`'s insertion mark, and `OnListDragDrop` reads that mark back and passes the keys
 * and target to `ReorderSelected`. `LoadInBackground` and `PostToUi` hand their work to the form
 * through `UiDispatch.BeginInvokeSafe` instead of touching controls directly. Many one-line
 * members just forward to another form method or return one `Instrument` property, for use as
 * delegates in LINQ selectors and sort keys.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using App;
using App.Hosting;
using ZalvaRa.Ea;

namespace Charting
{
    public partial class MainForm : Form
    {
        private List<Instrument> GetAllRecords() { return GetSortedSymbols(); }
        /// <summary>
        /// Looks the record up by `DefaultName` in `ListItemsByKey`. If no item is found the
        /// current selection is left untouched. Otherwise all other selections are cleared first,
        /// so only this item ends up selected.
        /// </summary>
        private void SelectRecord(Instrument record) { ListViewItem item; if (ListItemsByKey.TryGetValue(record.DefaultName, out item)) { PrimaryPane.SelectedItems.Clear(); item.Selected = true; } }
        private void OpenRecordAt(Instrument record, int index) { this.SubmitItemUpdate(record, index); }
        /// <summary>
        /// Uses the per-symbol value from `settings.SonLot` unless it is missing or not positive.
        /// `!(weight &gt; 0)` also catches NaN. The fallback is `MinStep` floored at 0.01: a
        /// `MinStep` of 0.001 gives 0.01, a `MinStep` of 0.1 gives 0.1.
        /// </summary>
        private double GetRecordWeight(Instrument record) { double weight; if (!settings.SonLot.TryGetValue(record.DefaultName, out weight) || !(weight > 0)) { return Math.Max(record.MinStep, 0.01); } return weight; }
        private bool IsTekTikEnabled() { return settings.TekTik; }
        /// <summary>
        /// Saves the tab index in `settings.MwSekme` and refreshes the page's grid when the page is
        /// a `SortableListView` (otherwise `as` passes null). Pages 1, 2 and 3 need extra work. On
        /// page 3, `SelectedQuote` is set before `Invalidate` so the repaint shows the current
        /// symbol.
        /// </summary>
        private void SwitchMainTab(int index) { settings.MwSekme = index; this.RefreshGridIfReady(Workspace.GetPageControl(index) as SortableListView); if (index == 1) { ShowDetails(); } if (index == 2) { quoteGrid.Invalidate(); } if (index == 3) { InfoView.SelectedQuote = GetSelectedSymbol(); InfoView.Invalidate(); } }
        private bool IsNotHidden(Instrument record) { return !settings.GizliSemboller.Contains(record.DefaultName); }
        private static string GetRecordName(Instrument record) { return record.Name; }
        private static double CanvasView(Instrument record) { return record.ChangePercent; }
        private static double GetRecordTotal(Instrument record) { return record.ChangePercent; }
        /// <summary>
        /// Builds a 96×26 button at x = 8 and the given top, anchored top-left, with its caption
        /// passed through `Translations.Translate`.
        /// </summary>
        private static Button CreateActionButton(string text, int top) { return new Button { Text = Translations.Translate(text), Size = new System.Drawing.Size(96, 26), Location = new System.Drawing.Point(8, top), Anchor = AnchorStyles.Top | AnchorStyles.Left }; }
        private static string GetHeaderText(ColumnHeader header) { return header.Text; }
        private void OnColumnClick(object sender, ColumnClickEventArgs e) { this.ApplyColumnSort(e.Column); }
        private void OnSearchShortcut(object sender, KeyEventArgs e) { if (e.Control && e.KeyCode == Keys.F) { ShowSearch(); e.Handled = e.SuppressKeyPress = true; } }
        /// <summary>
        /// Pins a 22-pixel-high search box 24 pixels above the bottom of `PrimaryPane`'s client
        /// area, inset 1 pixel on each side. For a 300×200 client area the bounds are (1, 176, 298,
        /// 22). `Math.Max` keeps Y at 0 or above and the width at 40 or more when the pane is tiny.
        /// </summary>
        private void LayoutSearchBox() { SearchBox.Bounds = new System.Drawing.Rectangle(1, Math.Max(0, PrimaryPane.ClientSize.Height - 24), Math.Max(40, PrimaryPane.ClientSize.Width - 2), 22); }
        /// <summary>
        /// The trimmed text is stored before the list is rebuilt so `RebuildSymbolList` filters on
        /// it. The first item is selected and focused only when the rebuilt list has at least two
        /// items.
        /// </summary>
        private void OnSearchChanged(object sender, System.EventArgs e) { SearchText = SearchBox.Text.Trim(); RebuildSymbolList(); if (PrimaryPane.Items.Count > 1) { PrimaryPane.SelectedItems.Clear(); PrimaryPane.Items[0].Selected = true; PrimaryPane.Items[0].Focused = true; } }
        /// <summary>
        /// Escape closes search, Return commits via `SelectItemByKey`, and Up/Down move the
        /// selection clamped to 0..Count-2, so the final item is never reached this way. With 5
        /// items, Down from index 3 stays at 3. With nothing selected (current = -1), Up gives
        /// max(0, -2) = 0. With fewer than two items the selection is not changed, but the key is
        /// still consumed.
        /// </summary>
        private void OnListKeyDown(object sender, KeyEventArgs e) { if (e.KeyCode == Keys.Escape) { HideSearch(); e.Handled = e.SuppressKeyPress = true; return; } if (e.KeyCode == Keys.Return) { SelectItemByKey(); e.Handled = e.SuppressKeyPress = true; return; } if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Up) { int current = PrimaryPane.SelectedIndices.Count > 0 ? PrimaryPane.SelectedIndices[0] : -1; int last = PrimaryPane.Items.Count - 2; int target = Math.Max(0, Math.Min(last, current + (e.KeyCode == Keys.Down ? 1 : -1))); if (last >= 0) { PrimaryPane.SelectedItems.Clear(); PrimaryPane.Items[target].Selected = true; PrimaryPane.Items[target].EnsureVisible(); } e.Handled = e.SuppressKeyPress = true; } }
        /// <summary>
        /// Reordering is refused while a search text, a search caret (`SearchCaret` &gt;= 0) or a
        /// sort key is active; a translated status message is shown instead. Items whose `Tag` is
        /// not an `Instrument` are dropped from the payload, and no drag starts if none remain.
        /// </summary>
        private void OnItemDrag(object sender, ItemDragEventArgs e) { if (SearchText.Length > 0 || SearchCaret >= 0 || SortKey.Length > 0) { statusLabel.Text = Translations.Translate(Resources.StringTable.nN()); return; } List<string> keys = PrimaryPane.SelectedItems.Cast<System.Windows.Forms.ListViewItem>().Select(ItemToRecord).Where(HasRecord).Select(GetRecordKey).ToList(); if (keys.Count > 0) { PrimaryPane.DoDragDrop(new DataObject(Resources.StringTable.nn(), keys), DragDropEffects.Move); } }
        /// <summary>
        /// Any other data format gets no drop effect. Hit-testing at x = 4 maps a point to its row
        /// by Y alone. The mark appears after a row only in its lower half and only when the row
        /// has a `Tag`: with a row at top 40 and height 18, Y = 50 (&gt; 49) marks after it. Within
        /// 20 pixels of the top or bottom edge the list scrolls one row.
        /// </summary>
        private void OnListDragOver(object sender, DragEventArgs e) { if (!e.Data.GetDataPresent(Resources.StringTable.nn())) { e.Effect = DragDropEffects.None; return; } e.Effect = DragDropEffects.Move; Point point = PrimaryPane.PointToClient(new Point(e.X, e.Y)); System.Windows.Forms.ListViewItem item = PrimaryPane.GetItemAt(4, point.Y); if (item == null) { PrimaryPane.InsertionMark.Index = -1; return; } System.Drawing.Rectangle bounds = item.Bounds; PrimaryPane.InsertionMark.AppearsAfterItem = point.Y > bounds.Top + bounds.Height / 2 && item.Tag != null; PrimaryPane.InsertionMark.Index = item.Index; if (point.Y < 20 && PrimaryPane.TopItem != null && PrimaryPane.TopItem.Index > 0) { PrimaryPane.EnsureVisible(PrimaryPane.TopItem.Index - 1); } else if (point.Y > PrimaryPane.ClientSize.Height - 20 && item.Index + 1 < PrimaryPane.Items.Count) { PrimaryPane.EnsureVisible(item.Index + 1); } }
        /// <summary>
        /// Clears the mark so a drop after leaving cannot reuse a stale position.
        /// </summary>
        private void OnDragLeave(object sender, System.EventArgs e) { PrimaryPane.InsertionMark.Index = -1; }
        /// <summary>
        /// The mark's index and side are read before it is reset to -1, because the reset would
        /// lose them. `targetKey` stays null when the index is out of range or the row's `Tag` is
        /// not an `Instrument`, and `ReorderSelected` receives that null. A missing or empty key
        /// list ends the drop with only the mark cleared.
        /// </summary>
        private void OnListDragDrop(object sender, DragEventArgs e) { List<string> keys = e.Data.GetData(Resources.StringTable.nn()) as List<string>; int index = PrimaryPane.InsertionMark.Index; bool after = PrimaryPane.InsertionMark.AppearsAfterItem; PrimaryPane.InsertionMark.Index = -1; if (keys == null || keys.Count == 0) { return; } string targetKey = index >= 0 && index < PrimaryPane.Items.Count && PrimaryPane.Items[index].Tag is Instrument ? ((Instrument)PrimaryPane.Items[index].Tag).DefaultName : null; this.ReorderSelected(keys, targetKey, after); }
        private static Instrument ItemToRecord(System.Windows.Forms.ListViewItem item) { return item.Tag as Instrument; }
        private static bool HasRecord(Instrument record) { return record != null; }
        private static string GetRecordKey(Instrument record) { return record.DefaultName; }
        private static string GetRecordCode(Instrument record) { return record.DefaultName; }
        private static string GetRecordIdentifier(Instrument record) { return record.DefaultName; }
        private static string GetRecordLabel(Instrument record) { return record.Name; }
        /// <summary>
        /// These selectors turn `Instrument` properties into boxed `IComparable` sort keys.
        /// `SpreadPoints` is cast to double first, and `AboutDialog` upper-cases `Name` with the
        /// invariant culture so sorting ignores case.
        /// </summary>
        private static IComparable GetSortByCount(Instrument record) { return record.Bid; }
        private static IComparable GetSortByValue(Instrument record) { return record.Ask; }
        private static IComparable GetSortByScore(Instrument record) { return (double)record.SpreadPoints; }
        private static IComparable GetSortByOrder(Instrument record) { return record.MaxPrice; }
        private static IComparable GetSortByDate(Instrument record) { return record.MinPrice; }
        private static IComparable GetSortByLevel(Instrument record) { return record.LastTimestamp; }
        private static IComparable About(Instrument record) { return record.ChangePercent; }
        private static IComparable AboutDialog(Instrument record) { return record.Name.ToUpperInvariant(); }
        private ChartPanel GetCurrentState() { return chartHost2.ActiveDocument; }
        /// <summary>
        /// The matcher carries the expected name into a predicate usable by `FirstOrDefault`. Null
        /// `entries` and no match both return null.
        /// </summary>
        private static PNesne FindEntryByName(PNesne[] entries, string name) { NameMatcher2 matcher = new NameMatcher2(); matcher.ExpectedName = name; if (entries != null) { return entries.FirstOrDefault(matcher.MatchesName); } return null; }
        /// <summary>
        /// The navigation panel is turned on and laid out before the tree node is selected and
        /// focused, so the context menu opens on a visible tree. The menu is placed 20 pixels right
        /// of the pages node's left edge, at its bottom. The method returns this form.
        /// </summary>
        private Form ShowTreeContextMenu() { settings.NavAcik = true; ApplyPanelVisibility(); RefreshSuggestions(); Outline.PagesRoot.Expand(); Outline.NavTree.SelectedNode = Outline.PagesRoot; Outline.PagesRoot.EnsureVisible(); Outline.NavTree.Focus(); System.Drawing.Rectangle bounds = Outline.PagesRoot.Bounds; Outline.NavTree.ContextMenuStrip.Show(Outline.NavTree, new Point(bounds.Left + 20, bounds.Bottom)); return this; }
        /// <summary>
        /// Finds the first open form whose title equals the translated text and does nothing if
        /// there is none. It runs `CheckRecursively` on that form through the checker's `OnControl`
        /// delegate, then sets `DialogResult` to OK, which closes the form if it is shown modally.
        /// </summary>
        private static void ConfirmOpenForm(object sender, System.EventArgs e) { CheckboxChecker checker = new CheckboxChecker(); Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(IsFormTitled); if (form == null) { return; } checker.OnControl = checker.CheckRecursively; checker.OnControl(form); form.DialogResult = DialogResult.OK; }
        /// <summary>
        /// Sets one global variable to 2.25 and removes another; both names come from the string
        /// table.
        /// </summary>
        private static void InitGlobalVariables() { GlobalDegiskenler.Ayarla(Resources.StringTable.nO(), 2.25); GlobalDegiskenler.Remove(Resources.StringTable.no()); }
        private static bool IsFormTitled(Form form) { return form.Text == Translations.Translate(Resources.StringTable.Nt()); }
        /// <summary>
        /// Order matters: the toolbox is made visible and page 2 selected, and the history settings
        /// are written before `ToggleListViews` and `LoadHistory` run, so both see the new values.
        /// </summary>
        private void OpenToolbox() { settings.ToolboxAcik = true; ApplyPanelVisibility(); BackupWorkspace.SelectPage(2); settings.GecmisDonem = Resources.StringTable.gE(); settings.GecmisKip = Resources.StringTable.kP(); ToggleListViews(); LoadHistory(); }
        /// <summary>
        /// Moves the quote monitor off-screen to x = -3000 rather than closing it. The null check
        /// allows a monitor that was never created.
        /// </summary>
        private void HidePopup() { ToggleSymbolWindow(); if (QuoteMonitor != null) { QuoteMonitor.Location = new Point(-3000, 100); } }
        /// <summary>
        /// Packs the arguments into a `DeferredCall` so that `Run` executes later through
        /// `BeginInvokeSafe` with `this` as owner. The method returns without waiting for `Run`.
        /// </summary>
        private void PostToUi(string symbol, string fromDate, string toDate) { DeferredCall call = new DeferredCall(); call.Symbol = symbol; call.FromDate = fromDate; call.ToDate = toDate; call.Owner = this; UiDispatch.BeginInvokeSafe(this, call.Run); }
        /// <summary>
        /// `Changed` and `Renamed` both go to `StartDebounceTimer` rather than reacting
        /// immediately.
        /// </summary>
        private void OnFileChanged(object sender, System.IO.FileSystemEventArgs e) { StartDebounceTimer(); }
        private void OnFileRenamed(object sender, System.IO.RenamedEventArgs e) { StartDebounceTimer(); }
        private static bool ContainsSearchTerm(string text) { return text.Contains(Resources.StringTable.NY()); }
        private static bool HasSearchTerm(string text) { return text.Contains(Resources.StringTable.NY()); }
        private static bool ContainsSecondaryTerm(string text) { return text.Contains(Resources.StringTable.iQ()); }
        private void OnRefreshClicked(object sender, System.EventArgs e) { SaveCurrentChart(); }
        private void OnZoomIn(object sender, System.EventArgs e) { this.CycleProfile(1); }
        private void OnZoomOut(object sender, System.EventArgs e) { this.CycleProfile(-1); }
        private void OnOpenProfile(object sender, System.EventArgs e) { this.SwitchProfile(settings.Profil, false); }
        /// <summary>
        /// `PromptForName` returning null (cancel) leaves the profile unchanged. Otherwise the
        /// profile is switched with `true`, whereas `OnOpenProfile` passes `false`.
        /// </summary>
        private void OnSaveProfileAs(object sender, System.EventArgs e) { string name = this.PromptForName(Resources.StringTable.Jf(), settings.Profil); if (name != null) { this.SwitchProfile(name, true); } }
        private void OnExportClicked(object sender, System.EventArgs e) { ExportToCsv(); }
        private void OnImportClicked(object sender, System.EventArgs e) { ShowImportDialog(); }
        /// <summary>
        /// Stops `refreshTimer` once closing begins, so its ticks do not run against a form being
        /// closed.
        /// </summary>
        private void OnFormClosing2(object sender, FormClosingEventArgs e) { refreshTimer.Stop(); }
        /// <summary>
        /// The name defaults to `ProfileCode`; if that is empty, it is looked up from the session
        /// profile and tenant name. A still-empty name gives a localized error; otherwise the
        /// profile parameters are fetched by code. An `ApiException` with status 404 also clears
        /// `Name`, while other failures only set `ErrorText`. `request.Activate` is posted after
        /// the try block on every path the catches complete.
        /// </summary>
        private void LoadInBackground(object state) { DataLoadRequest request = new DataLoadRequest(); request.Owner = this; request.ErrorText = null; request.Name = ProfileCode; request.Parameters = null; try { if (string.IsNullOrEmpty(request.Name)) { request.Name = FindRowValue(session.GetProfile(), session.TenantName); } if (string.IsNullOrEmpty(request.Name)) { request.ErrorText = global::Charting.Localizer.Localize(Resources.StringTable.nP()); } else { request.Parameters = session.GetProfileByCode(request.Name); } } catch (ApiException ex) { request.ErrorText = ex.Message; if (ex.StatusCode == 404) { request.Name = null; } } catch (Exception ex) { request.ErrorText = ex.Message; } UiDispatch.BeginInvokeSafe(this, request.Activate); }
        /// <summary>
        /// Waits by polling the wall clock and pumping messages every 20 ms; a 100 ms wait runs
        /// about five passes. `DoEvents` lets other handlers run during the wait, so callers can be
        /// re-entered.
        /// </summary>
        private static void WaitWithEvents(int milliseconds) { DateTime start = DateTime.Now; while ((DateTime.Now - start).TotalMilliseconds < milliseconds) { Application.DoEvents(); Thread.Sleep(20); } }
        private static string BuildKeyName(CardControl.MetricItem item) { return item.Caption + Resources.StringTable.np() + item.Value; }
        private static string GetSubItemText(System.Windows.Forms.ListViewItem.ListViewSubItem subItem) { return subItem.Text; }
        /// <summary>
        /// Returns the length of the array read from the session status. Any failure returns -1,
        /// which stays distinct from an empty array's 0.
        /// </summary>
        private int GetContentLength() { try { return JsonHelper.AsArray(JsonHelper.GetValue(session.GetStatusWithRetry(), Resources.StringTable.fF())).Length; } catch { return -1; } }
        /// <summary>
        /// Reads the third column when the item has more than two subitems; otherwise it falls back
        /// to the item's main text.
        /// </summary>
        private static string GetItemSecondaryText(System.Windows.Forms.ListViewItem item) { if (item.SubItems.Count <= 2) { return item.Text; } return item.SubItems[2].Text; }
        /// <summary>
        /// Items without a third column are tested using `GetString18()` in place of that column's
        /// text.
        /// </summary>
        private static bool MatchesSecondaryFilter(System.Windows.Forms.ListViewItem item) { return (item.SubItems.Count > 2 ? item.SubItems[2].Text : Resources.StringTable.GetString18()).Contains(Resources.StringTable.KR()); }
        private void ResetViews() { Workspace.SelectPage(0); BackupWorkspace.SelectPage(0); }
        private void ShowViewOne() { Workspace.SelectPage(1); }
        private void ShowViewTwo() { Workspace.SelectPage(2); }
        private void ShowViewThree() { Workspace.SelectPage(3); }
        private void ShowStartPage() { BackupWorkspace.SelectPage(0); this.SetActiveTimeframe(Resources.StringTable.FV()); }
        private void ShowSettingsPage() { this.SetActiveTimeframe(Resources.StringTable.fB()); }
        private void ShowDataWindow() { this.SetActiveTimeframe(Resources.StringTable.FX()); this.ApplyChartStyle(Resources.StringTable.GetString261()); settings.VeriPenceresiAcik = true; UpdateViewVisibility(); }
        private void HideDataWindow() { this.ApplyChartStyle(Resources.StringTable.GetString259()); settings.VeriPenceresiAcik = false; UpdateViewVisibility(); this.SetChartLayout(Resources.StringTable.NZ()); }
        private void ShowOptionsPage() { this.SetChartLayout(Resources.StringTable.fS()); }
        private void ShowReportPage() { this.SetActiveTimeframe(Resources.StringTable.FX()); this.OpenExpertFile(Resources.StringTable.nQ()); this.SetAlgoEnabled(true); }
        private void ShowToolboxPage() { settings.ToolboxAcik = true; ApplyPanelVisibility(); BackupWorkspace.SelectPage(8); }
        private void ShowHomePage() { BackupWorkspace.SelectPage(0); }
        private static bool IsPositiveOfKind(Instrument record) { return record.Name == Resources.StringTable.fQ() && record.Volume > 0; }
        private static bool IsActivePositive(Instrument record) { return record.Volume > 0 && record.IsEnabled && !record.IsReadOnly; }
        /// <summary>
        /// Returns an empty list when `StateMap` is null. The array is fetched now, but the
        /// `Select`/`Where` steps run lazily during enumeration, and elements `AsDictionary` turns
        /// into null are filtered out. `GetSecondaryRows` follows the same pattern with another
        /// key.
        /// </summary>
        private IEnumerable<Dictionary<string, object>> GetFilteredRows() { if (StateMap != null) { return ((IEnumerable<object>)JsonHelper.AsArray(JsonHelper.GetValue(StateMap, Resources.StringTable.fF()))).Select<object, Dictionary<string, object>>(JsonHelper.AsDictionary).Where(HasRow); } return new List<Dictionary<string, object>>(); }
        private IEnumerable<Dictionary<string, object>> GetSecondaryRows() { if (StateMap != null) { return ((IEnumerable<object>)JsonHelper.AsArray(JsonHelper.GetValue(StateMap, Resources.StringTable.ff()))).Select<object, Dictionary<string, object>>(JsonHelper.AsDictionary).Where(IsRowPresent); } return new List<Dictionary<string, object>>(); }
        private static bool HasRow(Dictionary<string, object> row) { return row != null; }
        private static bool IsRowPresent(Dictionary<string, object> row) { return row != null; }
        private static string GetPositionId(Position position) { return position.Id; }
        private static Position PassThroughPosition(Position position) { return position; }
        private void ClearSelection2() { this.OpenOrderWindow(null, null); }
        private void ReloadItems2() { ShowSettingsDialog(); }
        private void ApplyModeFirst() { this.ShowModeDialog(RecordDialog.TabKind.Primary); }
        private void ApplyModeSecond() { this.ShowModeDialog(RecordDialog.TabKind.Secondary); }
        private void ApplyModeThird() { this.ShowModeDialog(RecordDialog.TabKind.Records); }
        private void RefreshView() { this.ShowListDialog(); }
        private void ShowImportDialog() { using (SubmitForm form = new SubmitForm(session)) { form.ShowDialog(this); } }
        private void ShowStatusMessage() { this.OpenDisplaySettingsByName(Resources.StringTable.nq()); }
        private void SyncRecords() { this.CustomizeToolbars(); }
        private void RefreshCaches() { ShowModuleDialog(); }
        private void ApplyNamedFilter() { this.ConfirmTrust(Resources.StringTable.nR()); }
        private void ShowDetails2() { this.PromptForText(Resources.StringTable.lg(), Resources.StringTable.eo(), Resources.StringTable.nr()); }
        private void ShowEmptyDetails() { this.ShowEditDialog(null); }
        private void ShowOpenForm() { Form form = this.BuildSelectionDialog(); form.Show(this); }
        private void ShowLookupResult() { this.PromptForName(Resources.StringTable.Jf(), Resources.StringTable.nS()); }
        /// <summary>
        /// Builds a throwaway list item with sample tag values and a UTC timestamp, then opens
        /// toolbox page 4. `CreateControl` and reading `Handle` force `DockCenter`'s window to
        /// exist so inserting and selecting work before it is first shown. Every other item is
        /// deselected so `ShowItemDetails` sees only this one. The item is removed afterwards, so
        /// it must not be removed before `ShowItemDetails` runs.
        /// </summary>
        private void PreviewNewItem() { System.Windows.Forms.ListViewItem item = new System.Windows.Forms.ListViewItem(new string[] { Resources.StringTable.ns(), Resources.StringTable.GetString18(), Resources.StringTable.GetString18() }); item.Tag = new Dictionary<string, object> { { Resources.StringTable.mi(), Resources.StringTable.nT() }, { Resources.StringTable.mJ(), Resources.StringTable.nt() }, { Resources.StringTable.MA(), DateTime.UtcNow.ToString(Resources.StringTable.nU()) } }; settings.ToolboxAcik = true; ApplyPanelVisibility(); BackupWorkspace.SelectPage(4); DockCenter.CreateControl(); _ = DockCenter.Handle; DockCenter.Items.Insert(0, item); foreach (System.Windows.Forms.ListViewItem selected in DockCenter.SelectedItems) { selected.Selected = false; } item.Selected = true; ShowItemDetails(); DockCenter.Items.Remove(item); }
        private void PrintCurrent() { this.ShowAboutDialog(); }
        private void ShowAboutDialog2() { using (UpdateDialog dialog = new UpdateDialog(new App.Updater.UpdateInfo { version = Resources.StringTable.nu(), notes = Resources.StringTable.GetString18(), size = 1234567L, date = Resources.StringTable.nV() })) { dialog.ShowDialog(this); } }
        private void ConfirmExit() { MessageDialogs.Show(this, Resources.StringTable.nv(), Resources.StringTable.nW(), MessageBoxButtons.YesNo, MessageBoxIcon.Question); }
        private void ShowErrorMessage() { MessageDialogs.Show(this, Resources.StringTable.nw(), Resources.StringTable.nX(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation); }
        /// <summary>
        /// Shows `LoginForm` modally but with a manual start position at x = -3000, so it blocks
        /// input without appearing on screen.
        /// </summary>
        private void ShowOptionsDialog() { using (LoginForm form = new LoginForm(settings)) { form.StartPosition = FormStartPosition.Manual; form.Location = new Point(-3000, 100); form.ShowDialog(this); } }
        private void OnOpenSelected(object sender, System.EventArgs e) { this.OpenOrderWindowForRow(GetSelectedWatchData(), null); }
        /// <summary>
        /// Only a non-empty string `Tag` starting with the string-table prefix is passed to
        /// `Process.Start`. Any exception from starting it is swallowed, so a failed launch shows
        /// no message.
        /// </summary>
        private void OnLinkDoubleClick(object sender, System.EventArgs e) { if (DockBottom.SelectedItems.Count > 0) { string link = DockBottom.SelectedItems[0].Tag as string; if (!string.IsNullOrEmpty(link) && link.StartsWith(Resources.StringTable.nx())) { try { Process.Start(link); } catch { } } } }
        private void OnLinkActivate(object sender, System.EventArgs e) { string link = DockBottom.SelectedItems.Count > 0 ? DockBottom.SelectedItems[0].Tag as string : null; if (link != null && link.StartsWith(Resources.StringTable.nx())) { try { Process.Start(link); } catch { } } }
        private void OnPreviewActivated(object sender, System.EventArgs e) { ShowItemDetails(); }
        private void OnPreviewClicked(object sender, System.EventArgs e) { ShowItemDetails(); }
        private void OnPreviewKeyDown(object sender, KeyEventArgs e) { if (e.KeyCode == Keys.Return) { ShowItemDetails(); e.Handled = true; } }
        private void OnInsertClicked(object sender, System.EventArgs e) { this.ShowEditDialog(null); }
        private void OnEditClicked(object sender, System.EventArgs e) { this.OpenSelectedItem(); }
        private void OnDeleteClicked(object sender, System.EventArgs e) { ExportSelectedItems(); }
        private void OnOpenClicked(object sender, System.EventArgs e) { this.OpenSelectedItem(); }
        /// <summary>
        /// Return, Insert and Delete call the same methods as `OnOpenClicked`, `OnInsertClicked`
        /// and `OnDeleteClicked`. Each marks the key handled so the control does not act on it
        /// again.
        /// </summary>
        private void OnGridKeyDown(object sender, KeyEventArgs e) { if (e.KeyCode == Keys.Return) { this.OpenSelectedItem(); e.Handled = true; return; } if (e.KeyCode == Keys.Insert) { this.ShowEditDialog(null); e.Handled = true; return; } if (e.KeyCode == Keys.Delete) { ExportSelectedItems(); e.Handled = true; } }
        private void OnShowDetails(object sender, System.EventArgs e) { this.OpenDataFolder(); }
        private void OnClearLog(object sender, System.EventArgs e) { JournalGrid.Items.Clear(); }
        /// <summary>
        /// Works like `SwitchMainTab` but stores the index in `settings.ToolboxSekme` and does
        /// extra work only for pages 1, 6 and 10.
        /// </summary>
        private void SwitchToolboxTab(int index) { settings.ToolboxSekme = index; this.RefreshGridIfReady(BackupWorkspace.GetPageControl(index) as SortableListView); if (index == 1) { RefreshHoldings(); } if (index == 6) { BuildAboutPanel(); } if (index == 10) { RedrawPanels(); } }
        private static bool HasRowData(Dictionary<string, object> row) { return row != null; }
        private static double GetRowValue(Dictionary<string, object> row) { return JsonHelper.GetDouble(row, Resources.StringTable.lz()); }
        /// <summary>
        /// Settings are saved before `ToggleListViews` so the list rebuild and anything reading the
        /// saved file see the new mode. `ClearHistoryAndRefresh` below also reloads transactions.
        /// </summary>
        private void ResetHistory() { settings.GecmisKip = Resources.StringTable.LG(); settings.Save(); ToggleListViews(); }
        private void ClearHistoryAndRefresh() { settings.GecmisKip = Resources.StringTable.kP(); settings.Save(); ToggleListViews(); RefreshTransactions(); }
    }
}
