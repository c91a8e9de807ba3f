/*
 * Holds the main window's handlers and helpers: start-up and shutdown, toolbar building and
 * ordering, saved window and splitter sizes, and the toolbox grids and their refresh from account
 * snapshots. It also covers the symbol list's search, sort and reorder, the symbols dialog, the
 * profile page and the code editor window. Most handlers flip a value in settings and then
 * re-apply it through ApplyPanelVisibility or UpdateViewVisibility. Network work runs on the
 * thread pool and returns to the UI thread through UiDispatch.BeginInvokeSafe or BeginInvoke.
 * Closing runs in a fixed order: the editor closes first so its unsaved documents can cancel, then
 * timers stop, bounds are saved and the session disconnects.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using App;
using App.Hosting;
using Resources;
using ZalvaRa.Terminal;

namespace Charting
{
    /// <summary>
    /// The window's glue: the lifecycle handlers the constructor wires, the menu, toolbar and
    /// timer handlers BuildMainLayout wires, and the small members the other pieces call.
    /// </summary>
    public partial class MainForm : Form, OrderLog
    {
        private readonly List<ToolStripMenuItem> trackedMenuItems = new List<ToolStripMenuItem>();
        private List<ToolStripMenuItem> chartMenuItems = new List<ToolStripMenuItem>();
        private TabControl editorTabs;
        private bool bus;
        private static WaitCallback WaitCallbackHandler;
        private static Func<string, bool> StringFilter;

        #region Lifecycle

        private void OnPrimaryAction(object sender, EventArgs e)
        {
            // Saved window bounds are restored first. Each call adds one more Tick handler to
            // refreshTimer.
            RestoreWindowBounds();
            // The editor's tool button has no menu twin that binds it.
            BindToolbarButton(StringTable.GetString253(), ShowEditorWindow);
            refreshTimer.Tick += OnConnectionTimerTick;
        }

        private void OnSecondaryAction(object sender, EventArgs e)
        {
            // The session may call these handlers off the UI thread; OnConnectionStateChanged
            // marshals its work through UiDispatch.
            session.Subscribe(HandleServerMessage, OnConnectionStateChanged);
            RunStartupTasks();
        }

        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            // The editor's unsaved documents are asked about first; a cancel there keeps the
            // window open and running.
            ConfirmDiscardOnClose(sender, e);
            // When the close was cancelled, nothing is stopped or saved.
            if (e.Cancel) return;
            // IsClosing is set before any timer stops or the session disconnects.
            IsClosing = true;
            RefreshTimer.Stop();
            PollTimer.Stop();
            refreshTimer.Stop();
            SaveWindowBounds();
            // The session disconnects last, after the window bounds are saved.
            session.Disconnect();
        }

        private void OnKeyDownShortcuts(object sender, KeyEventArgs e)
        {
            // Ctrl+Tab and Ctrl+Shift+Tab walk the chart tabs, as the Charts menu steps do.
            if (e.Control && e.KeyCode == Keys.Tab)
            {
                if (e.Shift) ZoomOut(); else ZoomIn();
                // Marked as handled so the focused control does not also act on Ctrl+Tab.
                e.Handled = true;
            }
        }

        private void QueueTitleUpdate()
        {
            // The title is built later on the UI thread through UiDispatch, not during this call.
            UiDispatch.BeginInvokeSafe(this, BuildWindowTitle);
        }

        private void ShowStatusOnUi(string message)
        {
            // The message and owner are captured in an object whose method runs later on the UI
            // thread.
            var action = new ErrorDialogAction { message = message, owner = this };
            UiDispatch.BeginInvokeSafe(this, action.ShowErrorAndClose);
        }

        private void OnConnectionStateChanged(string state)
        {
            // A null state becomes the fallback string, so the handler always gets a non-null
            // Symbol.
            var handler = new ModeSwitchHandler { Owner = this, Symbol = state ?? StringTable.GetString18() };
            UiDispatch.BeginInvokeSafe(this, handler.Apply);
        }

        private void StartRefreshTimer()
        {
            // Stopping and starting again restarts the interval, so the next tick comes one full
            // interval after this call.
            refreshTimer.Stop();
            refreshTimer.Start();
        }

        private void OnConnectionTimerTick(object sender, EventArgs e)
        {
            UpdateConnectionStatus();
        }

        /// <summary>
        /// Runs every minute. There is no licence in this build, so it never unlocks anything: an
        /// unlicensed build keeps saying so in the status bar.
        /// </summary>
        private void CheckLicenseExpiry(object sender, EventArgs e)
        {
            // Skipped while statusLabel does not exist yet.
            if (!Master.IsLicensed() && statusLabel != null)
                statusLabel.Text = Translations.Translate(StringTable.GetString331());
        }

        /// <summary>
        /// Runs on a pool thread; the object parameter is the WaitCallback shape. The menu items
        /// are fetched off the UI thread and FinishSave runs later on it. Any exception, including
        /// reading Length of a null result, is reported on the UI thread through FailureReporter
        /// instead.
        /// </summary>
        private void LoadSessionData(object state)
        {
            var completion = new SaveCompletion { owner = this };
            try
            {
                completion.savedArgs = session.GetMenuItems();
                completion.itemCount = completion.savedArgs.Length;
                UiDispatch.BeginInvokeSafe(this, completion.FinishSave);
            }
            catch (Exception ex)
            {
                var failure = new FailureReporter { completion = completion, error = ex };
                UiDispatch.BeginInvokeSafe(this, failure.ShowFailure);
            }
        }

        private void ShowPanel()
        {
            // Panel and view visibility are applied before the saved pages are selected.
            ApplyPanelVisibility();
            UpdateViewVisibility();
            BackupWorkspace.SelectPage(settings.ToolboxSekme);
            Workspace.SelectPage(settings.MwSekme);
        }

        #endregion

        #region Menu and toolbar handlers (BuildMainLayout)

        /// <summary>
        /// Does nothing when no chart is active.
        /// </summary>
        private void OnActiveDocumentAction(object sender, EventArgs e) { if (chartHost2.ActiveDocument != null) RemoveChart(chartHost2.ActiveDocument); }
        /// <summary>
        /// The status bar belongs to panel visibility and the graphic toolbar to view visibility,
        /// so each toggle re-applies its own set.
        /// </summary>
        private void ToggleStatusBar(object sender, EventArgs e) { settings.DurumCubuguAcik = !settings.DurumCubuguAcik; ApplyPanelVisibility(); }
        private void ToggleGraphicToolbar(object sender, EventArgs e) { settings.GrafikCubuguAcik = !settings.GrafikCubuguAcik; UpdateViewVisibility(); }

        /// <summary>
        /// The toolbar's message button: the toolbox opens on the messages page.
        /// </summary>
        private void OnToolboxOpened(object sender, EventArgs e) { settings.ToolboxAcik = true; ApplyPanelVisibility(); BackupWorkspace.SelectPage(5); }

        private void FlipMwPanel() { settings.MwAcik = !settings.MwAcik; ApplyPanelVisibility(); }
        private void FlipToolbox() { settings.ToolboxAcik = !settings.ToolboxAcik; ApplyPanelVisibility(); }
        /// <summary>
        /// Unlike the panel toggles, this one also resyncs the View menu check marks itself.
        /// </summary>
        private void FlipDataWindow() { settings.VeriPenceresiAcik = !settings.VeriPenceresiAcik; UpdateViewVisibility(); SyncViewMenuChecks(); }
        private void HideMwPanel() { settings.MwAcik = false; ApplyPanelVisibility(); }
        private void HideToolbox() { settings.ToolboxAcik = false; ApplyPanelVisibility(); }

        private void ShowToolStripMenu(Point location)
        {
            // A fresh menu is built on every show.
            BuildContextMenu().Show(toolStrip, location);
        }

        private void PaintSplitter(object sender, PaintEventArgs e)
        {
            // A grip of three dots in the middle of the horizontal splitter bar.
            var split = (SplitContainer)sender;
            // Draws three 2×2 dots, 6 pixels apart and centred on the bar. For a bar at X 0 with
            // width 100, they start at X 43, 49 and 55.
            Rectangle bar = split.SplitterRectangle;
            using (var brush = new SolidBrush(SystemColors.ControlDark))
                for (int i = -1; i <= 1; i++)
                    e.Graphics.FillRectangle(brush, bar.X + bar.Width / 2 + i * 6 - 1, bar.Y + bar.Height / 2 - 1, 2, 2);
        }

        private ToolStripButton CreateToolButton(string key, string text, bool enabled)
        {
            // The translated caption serves as both tooltip and Tag.
            var button = new ToolStripButton(IconFactory.GetIcon(key))
            {
                Name = key,
                DisplayStyle = ToolStripItemDisplayStyle.Image,
                ToolTipText = Translations.Translate(text),
                Tag = Translations.Translate(text),
                Enabled = enabled
            };
            // A second button with the same key replaces the first in ButtonsByKey.
            ButtonsByKey[key] = button;
            return button;
        }

        /// <summary>
        /// Registers one toolbar group: its default key order and its items by key. Separators
        /// share the key "-", the one the order dialog uses for them.
        /// </summary>
        private void SaveToolItemOrder(List<string> keys, ToolStripItem[] items)
        {
            foreach (ToolStripItem item in items)
            {
                // Separators are not stored in ToolItemsByKey; ApplyToolOrder makes a new
                // separator for each "-" entry.
                string key = item is ToolStripSeparator ? ToolSeparatorKey : item.Name;
                keys.Add(key);
                // A later item with the same Name replaces the earlier one in the map.
                if (key != ToolSeparatorKey) ToolItemsByKey[key] = item;
            }
        }

        private const string ToolSeparatorKey = "-";

        private ToolStripSplitButton CreateSplitButton(string key, string text, string[] codes)
        {
            // codes must hold at least one code: the first sets the initial selection, icon and
            // tooltip.
            var handler = new SplitItemHandler { owner = this, selectedKey = codes[0] };
            var button = new ToolStripSplitButton(IconFactory.GetIcon(codes[0]))
            {
                Name = key,
                DisplayStyle = ToolStripItemDisplayStyle.Image,
                ToolTipText = Translations.Translate(ChartObjectTypes.Translate(codes[0])),
                Tag = Translations.Translate(text)
            };
            handler.splitButton = button;
            // Clicking the button part goes to the handler, which keeps the selected key. Each
            // drop-down entry gets a selector that reports its code to that same handler.
            button.ButtonClick += handler.OnSplitItemClick;
            foreach (string code in codes)
            {
                var selector = new SplitItemSelector { splitHandler = handler, itemKey = code };
                button.DropDownItems.Add(new ToolStripMenuItem(Translations.Translate(ChartObjectTypes.Translate(code)), IconFactory.GetIcon(code), selector.OnItemSelected) { Name = code });
            }
            return button;
        }

        /// <summary>
        /// Adds the group's items to the toolbar in the given order (the defaults when none was
        /// saved) and records them as the group. Keys without an item are skipped.
        /// </summary>
        private void ApplyToolOrder(List<ToolStripItem> group, List<string> order, List<string> keys)
        {
            // Only the group list is cleared; items already on toolStrip are not removed here.
            group.Clear();
            // A saved order replaces the defaults entirely: keys missing from it are not shown and
            // unknown keys are skipped. Example: defaults [a, -, b] with saved [b, a] show b then
            // a, with no separator.
            foreach (string key in order ?? keys)
            {
                ToolStripItem item;
                // Each "-" gets a new separator, because one ToolStripItem can sit in only one
                // place on a strip.
                if (key == ToolSeparatorKey) item = new ToolStripSeparator();
                else if (!ToolItemsByKey.TryGetValue(key, out item)) continue;
                toolStrip.Items.Add(item);
                group.Add(item);
            }
        }

        private List<string> GetStandardToolOrder() { return settings.AracStdSira; }
        private void SaveStandardToolOrder(List<string> order) { settings.AracStdSira = order; }
        private List<string> LoadStandardToolOrder() { return settings.AracStdSira; }
        private void SetStandardToolOrder(List<string> order) { settings.AracStdSira = order; }
        private List<string> GetOperationToolOrder() { return settings.AracIslemSira; }
        private void SetOperationToolOrder(List<string> order) { settings.AracIslemSira = order; }
        private List<string> GetDrawToolOrder() { return settings.AracCizSira; }
        private void SetDrawToolOrder(List<string> order) { settings.AracCizSira = order; }
        private List<string> GetTimeToolOrder() { return settings.AracZamanSira; }
        private void SetTimeToolOrder(List<string> order) { settings.AracZamanSira = order; }

        private void ReapplyLayout()
        {
            // The strip is rebuilt before toolbar visibility is applied to it.
            RebuildToolStrip();
            ApplyToolbarVisibility();
        }

        private void ReapplyLayoutAndTheme()
        {
            ReapplyLayout();
            // Invalidate(true) repaints the window and all its child controls.
            Invalidate(true);
        }

        #endregion

        #region Window layout

        private bool IsOnScreen(Screen screen)
        {
            // True when any part of the saved bounds overlaps the screen's working area, even a
            // sliver.
            return screen.WorkingArea.IntersectsWith(new Rectangle(settings.PencereX, settings.PencereY, settings.PencereW, settings.PencereH));
        }

        private void OnMwSplitterMoved(object sender, SplitterEventArgs e)
        {
            // The distance is saved only while Panel1 is not collapsed.
            if (!MwSplit.Panel1Collapsed) settings.MwGenislik = MwSplit.SplitterDistance;
        }

        private void OnToolboxSplitterMoved(object sender, SplitterEventArgs e)
        {
            // Saves the toolbox height as the space below the splitter. Example: height 600,
            // distance 400 and splitter width 4 save 196.
            if (!MainSplit.Panel2Collapsed) settings.ToolboxYukseklik = MainSplit.Height - MainSplit.SplitterDistance - MainSplit.SplitterWidth;
        }

        /// <summary>
        /// Keeps the toolbox at its saved height when the window is resized.
        /// </summary>
        private void ApplyToolboxHeight(object sender, EventArgs e)
        {
            // Skipped while the window is minimised or the toolbox panel is collapsed.
            if (WindowState == FormWindowState.Minimized || MainSplit.Panel2Collapsed) return;
            // The inverse of OnToolboxSplitterMoved. Example: height 800, saved height 196 and
            // splitter width 4 give distance 600.
            int distance = MainSplit.Height - settings.ToolboxYukseklik - MainSplit.SplitterWidth;
            // Distances under 100 are refused, so the upper panel keeps at least 100 pixels. An
            // unchanged distance is not set again.
            if (distance >= 100 && distance != MainSplit.SplitterDistance) MainSplit.SplitterDistance = distance;
        }

        private void SaveGridLayouts()
        {
            // PrimaryPane's widths are stored apart from the per-key map.
            settings.MwSutunlar = PrimaryPane.Columns.Cast<ColumnHeader>().Select(column => column.Width).ToArray();
            // ToArray copies Instances before looping. Only lists that are not disposed, sit on
            // this window and have a key are saved, so lists in other windows or dialogs are left
            // out.
            foreach (SortableListView list in SortableListView.Instances.ToArray())
                if (!list.IsDisposed && object.ReferenceEquals(list.FindForm(), this) && !string.IsNullOrEmpty(list.StateKey))
                    settings.ListeSutunlari[list.StateKey] = list.Columns.Cast<ColumnHeader>().Select(column => column.Width).ToArray();
            // Every auto-fit switch is copied, including those of lists in other windows.
            foreach (KeyValuePair<string, bool> state in SortableListView.PersistedStates)
                settings.OtoHizala[state.Key] = state.Value;
        }

        #endregion

        #region Toolbox grids

        /// <summary>
        /// The toolbox: one page per grid. Pages 0 (trade), 1 (exposure), 2 (history), 6 (welcome),
        /// 8 (experts) and 10 (profile) are the indexes the other pieces select.
        /// </summary>
        private void BuildGrids()
        {
            // Each state key is a shared prefix plus a fixed name, which is how saved widths and
            // auto-fit switches are found again.
            DockLeft = BuildGrid(StringTable.GetString4732() + "trade", "Order", "Time", "Type", "Volume", "Symbol", "Price", "S/L", "T/P", "Price", "Commission", "Swap", "Profit");
            DockLeft.ContextMenuStrip = SortableListView.BuildContextMenu(DockLeft, BuildMenuItems());
            DockLeft.DoubleClick += OnSymbolActivated;
            ExposureGrid = BuildGrid(StringTable.GetString4732() + "exposure", "Asset", "Volume", "Rate", "Size", "Graph");
            DockTop = BuildGrid(StringTable.GetString4732() + "history", "Time", "Symbol", "Order", "Type", "Volume", "Price", "S/L", "T/P", "Time", "Price", "Commission", "Swap", "Profit", "Change");
            FocusedPane = BuildGrid(StringTable.GetString4732() + "deals", "Time", "Deal", "Symbol", "Type", "Direction", "Volume", "Price", "Order", "Commission", "Swap", "Profit", "Comment");
            // The history and deals grids each get their own item array, since a ToolStripItem can
            // belong to only one menu.
            ToolStripItem[] historyItems = BuildToolbarItems();
            DockTop.ContextMenuStrip = SortableListView.BuildContextMenu(DockTop, historyItems);
            FocusedPane.ContextMenuStrip = SortableListView.BuildContextMenu(FocusedPane, BuildToolbarItems());
            // The History page holds both the history and deals grids in one panel.
            var history = new Panel { Dock = DockStyle.Fill };
            history.Controls.Add(DockTop);
            history.Controls.Add(FocusedPane);
            DockFloating = BuildGrid(StringTable.GetString4732() + "calendar", "Time", "Country", "Event", "Level", "Period", "Actual", "Forecast", "Previous");
            DockHidden = BuildGrid(StringTable.GetString4732() + "alerts", "Symbol", "Condition", "Counter", "Limit", "Timeout", "Expiration", "Event");
            DockHidden.DoubleClick += OnOpenClicked;
            DockHidden.KeyDown += OnGridKeyDown;
            DockHidden.ContextMenuStrip = SortableListView.BuildContextMenu(DockHidden, new ToolStripItem[] {
                CreateMenuItemWithShortcutText(StringTable.GetString221(), Keys.Insert.ToString(), OnInsertClicked),
                CreateMenuItem(StringTable.GetString770(), Keys.None, OnEditClicked),
                CreateMenuItemWithShortcutText(StringTable.GetString12(), Keys.Delete.ToString(), OnDeleteClicked) });
            DockCenter = BuildGrid(StringTable.GetString4732() + "mailbox", "Subject", "From", "To", "Time");
            DockCenter.DoubleClick += OnPreviewActivated;
            DockCenter.KeyDown += OnPreviewKeyDown;
            ScrollPanel = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
            DockBottom = BuildGrid(StringTable.GetString4732() + "links", "Title", "Category", "Date");
            DockBottom.DoubleClick += OnLinkDoubleClick;
            ExpertsLogGrid = BuildGrid(StringTable.GetString4732() + "experts", "Time", "Source", "Message");
            JournalGrid = BuildGrid(StringTable.GetString4732() + "journal", "Time", "Source", "Message");
            JournalGrid.ContextMenuStrip = SortableListView.BuildContextMenu(JournalGrid, new ToolStripItem[] { CreateMenuItem(StringTable.GetString25(), Keys.None, OnClearLog) });
            // One image list serves most grids; the calendar, deals and profile grids get none.
            ExpertsLogGrid.SmallImageList = JournalGrid.SmallImageList = DockLeft.SmallImageList = DockHidden.SmallImageList = DockCenter.SmallImageList = DockBottom.SmallImageList = ExposureGrid.SmallImageList = DockTop.SmallImageList = iconList;
            ProfileGrid = BuildGrid(StringTable.GetString4732() + "profile", "Name", "Value");
            BackupWorkspace = new TabbedPanel { Dock = DockStyle.Fill };
            BackupWorkspace.AddPage(Translations.Translate("Trade"), DockLeft);
            BackupWorkspace.AddPage(Translations.Translate("Exposure"), ExposureGrid);
            BackupWorkspace.AddPage(Translations.Translate("History"), history);
            BackupWorkspace.AddPage(Translations.Translate("Calendar"), DockFloating);
            BackupWorkspace.AddPage(Translations.Translate("Alerts"), DockHidden);
            BackupWorkspace.AddPage(Translations.Translate("Mailbox"), DockCenter);
            // Index 6 holds the branding title and the scrolling panel, not a grid.
            BackupWorkspace.AddPage(Branding.Title, ScrollPanel);
            BackupWorkspace.AddPage(Translations.Translate("Links"), DockBottom);
            BackupWorkspace.AddPage(Translations.Translate("Experts"), ExpertsLogGrid);
            BackupWorkspace.AddPage(Translations.Translate("Journal"), JournalGrid);
            BackupWorkspace.AddPage(Translations.Translate("Profile"), ProfileGrid);
            BackupWorkspace.AddTabSelectedHandler(SwitchToolboxTab);
            ToggleListViews();
        }

        private ReportGrid BuildGrid(string stateKey, params string[] columns)
        {
            // Every column starts at 90 pixels, with its name translated before it goes to
            // ReportGrid.Build.
            ReportGrid grid = ReportGrid.Build(stateKey, columns.Select(column => ColumnSpec.Create(Translations.Translate(column), 90)).ToArray());
            int[] widths;
            // Saved widths go through SetColumnWidths, so columns hidden by width 0 stay hidden
            // and surplus entries are ignored.
            if (settings.ListeSutunlari.TryGetValue(stateKey, out widths)) grid.SetColumnWidths(widths);
            return grid;
        }

        /// <summary>
        /// Refits the list's columns once the pending layout has run, when the list is shown.
        /// </summary>
        private void RefreshGridIfReady(SortableListView list)
        {
            // Lists that are gone or have no handle yet are skipped, because BeginInvoke needs a
            // created handle.
            if (list == null || list.IsDisposed || !list.IsHandleCreated || !IsHandleCreated) return;
            var refresher = new WindowRefresher { Window = list };
            BeginInvoke(new Action(refresher.RefreshWindow));
        }

        /// <summary>
        /// Refreshes the trade grid from the account snapshot: open positions, then pending orders,
        /// then the account summary row, which SelectedItem keeps. A row stays in place while its
        /// order number is in the snapshot, so its selection survives a poll; new rows go below.
        /// </summary>
        private void RefreshItems()
        {
            // Skipped until the grid exists, and after it is disposed.
            if (DockLeft == null || DockLeft.IsDisposed) return;
            // BeginUpdate batches the many cell writes into one repaint at EndUpdate.
            DockLeft.BeginUpdate();
            // The current rows are copied out. Each matched row is taken off this list, and
            // whatever is left at the end is removed.
            List<ListViewItem> old = DockLeft.Items.Cast<ListViewItem>().ToList();
            double profit = 0;
            foreach (Dictionary<string, object> row in BuildChartDataRows())
            {
                var instrument = itemCatalog.Find(JsonHelper.GetString(row, StringTable.GetString386()));
                // An unknown symbol is formatted with 5 decimals and multiplier 1.
                int decimals = instrument != null ? instrument.Decimals : 5;
                bool pending = JsonHelper.GetBool(row, StringTable.GetString584());
                // Pending orders add 0. A NaN profit is shown blank and left out of the total.
                double rowProfit = pending ? 0 : EvaluateCurrent(row);
                if (!double.IsNaN(rowProfit)) profit += rowProfit;
                string[] values = new[]
                {
                    JsonHelper.GetString(row, StringTable.GetString661()),
                    Formatter.FormatTimestamp(JsonHelper.GetDouble(row, StringTable.GetString1247())),
                    FormatLabel(JsonHelper.GetString(row, pending ? StringTable.GetString658() : StringTable.GetString654()), null),
                    FormatValue(JsonHelper.GetDouble(row, StringTable.GetString353()), instrument != null ? instrument.Multiplier : 1d),
                    JsonHelper.GetString(row, StringTable.GetString386()),
                    Formatter.FormatFixed(JsonHelper.GetDouble(row, StringTable.GetString1239()), decimals),
                    JsonHelper.GetDouble(row, StringTable.GetString668()) > 0 ? Formatter.FormatFixed(JsonHelper.GetDouble(row, StringTable.GetString668()), decimals) : StringTable.GetString18(),
                    JsonHelper.GetDouble(row, StringTable.GetString669()) > 0 ? Formatter.FormatFixed(JsonHelper.GetDouble(row, StringTable.GetString669()), decimals) : StringTable.GetString18(),
                    pending ? StringTable.GetString18() : Formatter.FormatFixed(EvaluateDefault(row), decimals),
                    Formatter.FormatNumber(JsonHelper.GetDouble(row, StringTable.GetString1241())),
                    Formatter.FormatNumber(JsonHelper.GetDouble(row, StringTable.GetString1240())),
                    pending || double.IsNaN(rowProfit) ? StringTable.GetString18() : Formatter.FormatNumber(rowProfit)
                };
                // Only rows whose Tag is a dictionary are matched, by the first cell; rows with
                // any other Tag are never reused.
                ListViewItem item = old.FirstOrDefault(kept => kept.Tag is Dictionary<string, object> && kept.Text == values[0]);
                if (item == null) item = DockLeft.AddRow(values, row);
                else { old.Remove(item); item.Tag = row; for (int i = 0; i < values.Length; i++) SortableListView.SetSubItemText(item, i, values[i], false); }
                item.UseItemStyleForSubItems = false;
                // The image is set by key, which OnDrawSubItem looks up because ImageIndex then
                // stays -1.
                item.ImageKey = JsonHelper.GetString(row, StringTable.GetString654()) == StringTable.GetString650() ? StringTable.GetString761() : StringTable.GetString760();
                // Cell 11 holds the profit. 0, including a pending row, takes the rising colour;
                // NaN takes the falling colour, because NaN >= 0 is false.
                item.SubItems[11].ForeColor = rowProfit >= 0 ? RisingColor : FallingColor;
            }
            foreach (ListViewItem gone in old) DockLeft.Items.Remove(gone);
            // The summary row is created anew on each refresh, holding the running profit total.
            SelectedItem = DockLeft.CreateItem(Translations.Translate(StringTable.GetString1314()), Formatter.FormatNumber(profit));
            DockLeft.EndUpdate();
            RefreshGridIfReady(DockLeft);
        }

        /// <summary>
        /// Refreshes the price and profit cells of the trade rows whose symbol changed, and the
        /// summary total. Only cells whose text changes are repainted.
        /// </summary>
        private void RefreshChangedItems(HashSet<string> symbols)
        {
            if (DockLeft == null || DockLeft.IsDisposed) return;
            double profit = 0;
            foreach (ListViewItem item in DockLeft.Items)
            {
                var row = item.Tag as Dictionary<string, object>;
                // Pending orders and rows without a dictionary Tag are skipped entirely.
                if (row == null || JsonHelper.GetBool(row, StringTable.GetString584())) continue;
                double rowProfit = EvaluateCurrent(row);
                // Every open row is counted in the total, even rows whose symbol did not change,
                // so the summary stays correct.
                if (!double.IsNaN(rowProfit)) profit += rowProfit;
                // Only rows of changed symbols that have a valid profit get their cells rewritten.
                if (!symbols.Contains(JsonHelper.GetString(row, StringTable.GetString386())) || double.IsNaN(rowProfit)) continue;
                var instrument = itemCatalog.Find(JsonHelper.GetString(row, StringTable.GetString386()));
                // Cell 8 shows the current price in the symbol's decimals.
                SortableListView.SetSubItemText(item, 8, Formatter.FormatFixed(EvaluateDefault(row), instrument != null ? instrument.Decimals : 5), false);
                // The colour is reset only when the profit text changed.
                if (SortableListView.SetSubItemText(item, 11, Formatter.FormatNumber(rowProfit), false))
                    item.SubItems[11].ForeColor = rowProfit >= 0 ? RisingColor : FallingColor;
            }
            // The summary row needs at least 12 cells to be written.
            if (SelectedItem != null && SelectedItem.SubItems.Count > 11)
                SortableListView.SetSubItemText(SelectedItem, 11, Formatter.FormatNumber(profit), false);
        }

        /// <summary>
        /// NaN until the first snapshot, so the first balance seen never triggers a history reload.
        /// </summary>
        private double bookedBalance = double.NaN;

        /// <summary>
        /// Refreshes the trade and exposure grids, and reloads the history once the balance moves
        /// (a deal or a cash movement was booked) after the first snapshot.
        /// </summary>
        private void MarkPendingRefresh()
        {
            RefreshItems();
            RefreshHoldings();
            // A missing StateMap gives NaN. After a known balance that counts as one change, and
            // the baseline then becomes NaN.
            double balance = StateMap != null ? JsonHelper.GetDouble(StateMap, "laye17") : double.NaN;
            // Example: balances 1000, 1000 and 1025 reload the history only on the third call.
            if (!double.IsNaN(bookedBalance) && balance != bookedBalance) LoadHistory();
            bookedBalance = balance;
        }

        /// <summary>
        /// A failed heartbeat is sent again on a later tick, as CacheSnapshot polls again; the
        /// status bar's connection item follows the event stream (LastMessage), not these calls.
        /// </summary>
        private void RunBackgroundRefresh(object state)
        {
            // Any failure is swallowed; nothing is logged here.
            try { session.SendHeartbeat(); }
            catch { }
        }

        private void RunInBackground<T>(Func<T> producer, Action<T> consumer) where T : class
        {
            // The runner carries the owner, producer and consumer to the pool thread.
            var runner = new BackgroundRunner<T> { Owner = this, Producer = producer, Consumer = consumer };
            ThreadPool.QueueUserWorkItem(runner.Run);
        }

        private sealed partial class BackgroundRunner<T0> where T0 : class
        {
            private sealed partial class ErrorHolder
            {
                public void ReportError()
                {
                    Owner.Owner.AddLogEntry(Translations.Translate(StringTable.GetString1313()), Exception.Message, StringTable.GetString409());
                }
            }
        }

        private string FormatLabel(string side, object detail)
        {
            // With a detail, the translated side is followed by a separator string and the detail;
            // without one, only the translated side is returned.
            return Translations.Translate(side) + (detail != null ? StringTable.GetString323() + detail : StringTable.GetString18());
        }

        private string FormatValue(double amount, double multiplier)
        {
            return Formatter.FormatScaled(amount, multiplier);
        }

        private ToolStripMenuItem MarkAsChecked(ToolStripMenuItem item)
        {
            // Marks the item by bolding its text with a new Font; Checked is not set.
            item.Font = new Font(item.Font, FontStyle.Bold);
            return item;
        }

        /// <summary>
        /// The exposure page's last row totals the absolute sizes.
        /// </summary>
        private void UpdateSummary(IEnumerable<double> sizes)
        {
            // Totals absolute values, so sizes -2 and 3 give 5.
            double total = sizes.Sum(size => Math.Abs(size));
            // Written only when FocusedItem exists and has at least four cells.
            if (FocusedItem != null && FocusedItem.SubItems.Count > 3)
                SortableListView.SetSubItemText(FocusedItem, 3, Formatter.FormatNumber(total), false);
        }

        #endregion

        #region Market watch list: search, column sort, reordering

        /// <summary>
        /// Wires the list's search box (Ctrl+F), column sort and drag reordering.
        /// </summary>
        private void InitializeListView()
        {
            // Starts hidden; ShowSearch lays it out over the list when the search opens.
            SearchBox = new TextBox { Visible = false, BorderStyle = BorderStyle.FixedSingle };
            SearchBox.TextChanged += OnSearchChanged;
            SearchBox.KeyDown += OnListKeyDown;
            PrimaryPane.Controls.Add(SearchBox);
            // Keeps the search box placed when the list resizes.
            PrimaryPane.Resize += (sender, e) => LayoutSearchBox();
            PrimaryPane.KeyDown += OnSearchShortcut;
            PrimaryPane.ColumnClick += OnColumnClick;
            PrimaryPane.AllowDrop = true;
            PrimaryPane.ItemDrag += OnItemDrag;
            PrimaryPane.DragOver += OnListDragOver;
            PrimaryPane.DragLeave += OnDragLeave;
            PrimaryPane.DragDrop += OnListDragDrop;
        }

        private void ShowSearch()
        {
            LayoutSearchBox();
            SearchBox.Visible = true;
            SearchBox.BringToFront();
            SearchBox.Focus();
        }

        private void HideSearch()
        {
            SearchBox.Visible = false;
            // Clearing the text rebuilds the list without the search.
            SearchBox.Text = StringTable.GetString18();
            // SearchText is reset as well, since TextChanged does not fire when the text was
            // already empty.
            SearchText = StringTable.GetString18();
            RebuildSymbolList();
            PrimaryPane.Focus();
        }

        /// <summary>
        /// Return in the search box: the search closes and the row that was selected in the
        /// results stays selected.
        /// </summary>
        private void SelectItemByKey()
        {
            // The symbol is read before HideSearch rebuilds the list, which loses the selection
            // made in the search results.
            Instrument selected = GetSelectedSymbol();
            HideSearch();
            ListViewItem item;
            // Nothing is selected when no row was selected, or when the symbol is not in the
            // rebuilt list, for example a hidden symbol found by search.
            if (selected == null || !ListItemsByKey.TryGetValue(selected.DefaultName, out item)) return;
            PrimaryPane.SelectedItems.Clear();
            item.Selected = item.Focused = true;
            item.EnsureVisible();
        }

        /// <summary>
        /// The rows the list shows: the search results while a search text is entered (hidden
        /// symbols included), else the visible symbols; then the column sort when one is set.
        /// </summary>
        private List<Instrument> GetSortedItems()
        {
            List<Instrument> items;
            // Locks the catalog while filtering. A symbol matches when either name contains the
            // text, ignoring case.
            if (SearchText.Length > 0)
                lock (itemCatalog.SyncRoot)
                    items = itemCatalog.SortedInstruments.Where(instrument => instrument.Name.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0 || instrument.DefaultName.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            else
                items = GetSortedSymbols();
            // SearchCaret holds the sort column here, -1 meaning none. HasSearch holds the
            // direction, true meaning ascending.
            if (SearchCaret < 0) return items;
            Func<Instrument, IComparable>[] keys = { AboutDialog, GetSortByCount, GetSortByValue, GetSortByScore, GetSortByOrder, GetSortByDate, GetSortByLevel, About };
            // Columns past the key table use its last key, so any column beyond 7 sorts like
            // column 7.
            Func<Instrument, IComparable> key = keys[Math.Min(SearchCaret, keys.Length - 1)];
            return (HasSearch ? items.OrderBy(key) : items.OrderByDescending(key)).ToList();
        }

        /// <summary>
        /// Clicking a column sorts ascending, again descending, a third time removes the sort.
        /// -2 removes the sort without rebuilding the list.
        /// </summary>
        private void ApplyColumnSort(int column)
        {
            // Example on column 2: the first click sets SearchCaret to 2, ascending; the second
            // sets HasSearch false, descending; the third sets SearchCaret to -1. Another column
            // restarts at ascending.
            if (column >= 0 && column == SearchCaret && HasSearch) HasSearch = false;
            else if (column >= 0 && column != SearchCaret) { SearchCaret = column; HasSearch = true; }
            else SearchCaret = -1;
            foreach (ColumnHeader header in PrimaryPane.Columns)
            {
                string text = header.Text;
                // Both marker suffixes are stripped first so headers never pile up markers; then
                // only the sorted column gets the marker for its direction.
                if (text.EndsWith(StringTable.apG())) text = text.Substring(0, text.Length - StringTable.apG().Length);
                if (text.EndsWith(StringTable.aph())) text = text.Substring(0, text.Length - StringTable.aph().Length);
                header.Text = header.Index == SearchCaret ? text + (HasSearch ? StringTable.apG() : StringTable.aph()) : text;
            }
            if (column >= 0) RebuildSymbolList();
        }

        /// <summary>
        /// Moves the given symbols before (or after) the target in the saved order; a null target
        /// moves them to the end.
        /// </summary>
        private void ReorderSelected(List<string> keys, string targetKey, bool after)
        {
            // The order is rebuilt from the symbols GetSortedSymbols returns. The moved keys are
            // taken out, then put back together in the order given.
            List<string> order = GetSortedSymbols().Select(instrument => instrument.DefaultName).ToList();
            order.RemoveAll(keys.Contains);
            // Example: with order A B C D, moving [D] before B gives A D B C, and after B gives A
            // B D C. A target that is not found, or is itself being moved, appends the keys at the
            // end.
            int index = targetKey == null ? -1 : order.IndexOf(targetKey);
            if (index < 0) order.AddRange(keys);
            else order.InsertRange(after ? index + 1 : index, keys);
            settings.MwSira = order;
            // The new order is saved immediately, then the list is rebuilt.
            settings.Save();
            RebuildSymbolList();
        }

        /// <summary>
        /// The symbols that "hide all" keeps: those with open positions or orders, and those shown
        /// on a chart.
        /// </summary>
        private IEnumerable<string> EnumerateRows()
        {
            // Produced lazily, position rows first and then charts; a symbol can appear more than
            // once.
            foreach (Dictionary<string, object> row in BuildChartDataRows())
                yield return JsonHelper.GetString(row, StringTable.GetString386());
            foreach (ChartPanel chart in chartHost2.Charts)
                if (chart.Instrument != null) yield return chart.Instrument.DefaultName;
        }

        /// <summary>
        /// The symbols dialog: catalog symbols grouped by suffix, known index symbols first in
        /// each group, with buttons to show or hide the selected symbol (or group) in the market
        /// watch and to open its specification. Return toggles the selected symbol.
        /// </summary>
        private Form BuildSelectionDialog()
        {
            var form = new Form { Text = Translations.Translate(StringTable.GetString214()), StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(520, 480), Font = Font, ShowInTaskbar = false, MinimizeBox = false };
            var images = new ImageList();
            images.Images.Add(StringTable.Ik(), (Image)IconFactory.GetIcon(StringTable.Ik()));
            images.Images.Add(StringTable.IK(), (Image)IconFactory.GetIcon(StringTable.IK()));
            var tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false, ImageList = images };
            var groups = new Dictionary<string, TreeNode>();
            // The catalog is locked only while the tree is filled.
            lock (itemCatalog.SyncRoot)
                foreach (Instrument instrument in itemCatalog.SortedInstruments.OrderBy(item => IsKnownIndexSymbol(item) ? 0 : 1))
                {
                    // Symbols without a suffix fall into one fallback group.
                    string group = instrument.Suffix.Length > 0 ? instrument.Suffix : StringTable.GetString833();
                    TreeNode groupNode;
                    if (!groups.TryGetValue(group, out groupNode)) groups[group] = groupNode = tree.Nodes.Add(group);
                    groupNode.Nodes.Add(new TreeNode(GetDisplayName(instrument)) { Tag = instrument });
                }
            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 34 };
            var show = new Button { Text = Translations.Translate(StringTable.Il()), Bounds = new Rectangle(8, 4, 110, 26) };
            var hide = new Button { Text = Translations.Translate(StringTable.HW()), Bounds = new Rectangle(124, 4, 110, 26) };
            var details = new Button { Text = Translations.Translate(StringTable.HV()), Bounds = new Rectangle(240, 4, 110, 26) };
            var close = new Button { Text = Translations.Translate(StringTable.GetString12()), DialogResult = DialogResult.Cancel, Bounds = new Rectangle(402, 4, 110, 26) };
            buttons.Controls.AddRange(new Control[] { show, hide, details, close });
            // A symbol node yields itself, a group node yields its children, and no selection
            // yields nothing.
            Func<TreeNode, IEnumerable<TreeNode>> symbolsOf = node => node == null ? Enumerable.Empty<TreeNode>() : node.Tag is Instrument ? new[] { node } : node.Nodes.Cast<TreeNode>();
            Action refresh = () =>
            {
                foreach (TreeNode group in tree.Nodes)
                    foreach (TreeNode node in group.Nodes)
                        node.ImageKey = node.SelectedImageKey = settings.GizliSemboller.Contains(((Instrument)node.Tag).DefaultName) ? StringTable.Ik() : StringTable.IK();
                // Show is enabled when any selected symbol is hidden, Hide when any is shown; for
                // a group both can be on.
                bool hidden = tree.SelectedNode != null && symbolsOf(tree.SelectedNode).Any(node => settings.GizliSemboller.Contains(((Instrument)node.Tag).DefaultName));
                bool shown = tree.SelectedNode != null && symbolsOf(tree.SelectedNode).Any(node => !settings.GizliSemboller.Contains(((Instrument)node.Tag).DefaultName));
                show.Enabled = hidden;
                hide.Enabled = shown;
                details.Enabled = tree.SelectedNode != null && tree.SelectedNode.Tag is Instrument;
            };
            Action<IEnumerable<TreeNode>, bool> setHidden = (nodes, hideThem) =>
            {
                // ToList copies the nodes before settings change and the list is rebuilt.
                foreach (TreeNode node in nodes.ToList())
                {
                    string name = ((Instrument)node.Tag).DefaultName;
                    // The Contains check keeps the hidden list free of duplicates.
                    if (hideThem && !settings.GizliSemboller.Contains(name)) settings.GizliSemboller.Add(name);
                    if (!hideThem) settings.GizliSemboller.Remove(name);
                }
                // Each change is saved and applied to the main list, then the dialog's icons and
                // buttons refresh.
                settings.Save();
                RebuildSymbolList();
                refresh();
            };
            show.Click += (sender, e) => setHidden(symbolsOf(tree.SelectedNode), false);
            hide.Click += (sender, e) => setHidden(symbolsOf(tree.SelectedNode), true);
            // Details is enabled only for a symbol node, so a node is selected when the button is
            // clicked.
            details.Click += (sender, e) => ShowDetailDialog(tree.SelectedNode.Tag as Instrument);
            tree.AfterSelect += (sender, e) => refresh();
            tree.KeyDown += (sender, e) =>
            {
                var instrument = tree.SelectedNode == null ? null : tree.SelectedNode.Tag as Instrument;
                if (e.KeyCode != Keys.Return || instrument == null) return;
                // Return flips only the selected symbol, from hidden to shown or back; on a group
                // node it does nothing.
                setHidden(new[] { tree.SelectedNode }, !settings.GizliSemboller.Contains(instrument.DefaultName));
                e.Handled = true;
            };
            form.Controls.Add(tree);
            // The tree is added before the bottom panel. WinForms docks the later-added control
            // first, so the panel takes the bottom strip and the tree fills the rest.
            form.Controls.Add(buttons);
            form.CancelButton = close;
            // Runs once so the buttons start in the right state; with nothing selected, all three
            // are disabled.
            refresh();
            return form;
        }

        #endregion

        #region Profile page (toolbox page 10)

        /// <summary>
        /// The profile page loads the signed-in user's profile in the background when selected.
        /// </summary>
        private void RedrawPanels()
        {
            // IsRunning stops a second load from starting while one is already running.
            if (IsRunning) return;
            IsRunning = true;
            ThreadPool.QueueUserWorkItem(LoadInBackground);
        }

        private void RefreshListView()
        {
            ProfileGrid.BeginUpdate();
            // The grid is rebuilt from scratch each time.
            ProfileGrid.Items.Clear();
            if (ProfileData != null)
                foreach (KeyValuePair<string, object> entry in ProfileData)
                    ProfileGrid.AddRow(new[] { entry.Key, Convert.ToString(entry.Value, System.Globalization.CultureInfo.InvariantCulture) }, entry.Value);
            // An error is added as an extra row after any data rows.
            if (ProfileError != null) ProfileGrid.CreateItem(ProfileError, StringTable.GetString18());
            ProfileGrid.EndUpdate();
            RefreshGridIfReady(ProfileGrid);
        }

        private CardControl.CardModel BuildChartModel()
        {
            var model = new CardControl.CardModel { Detail = ProfileCode ?? StringTable.GetString18(), Subtitle = session.FullUserName, Footer = ProfileError ?? StringTable.GetString18() };
            if (ProfileData != null)
                foreach (KeyValuePair<string, object> entry in ProfileData)
                    if (entry.Value is string || entry.Value is ValueType)
                        model.Items.Add(new CardControl.MetricItem { Caption = entry.Key, Value = Convert.ToString(entry.Value, System.Globalization.CultureInfo.InvariantCulture) });
            return model;
        }

        /// <summary>
        /// The profile's first numeric value, NaN when it has none.
        /// </summary>
        private double ReadLatestDouble()
        {
            if (ProfileData != null)
                foreach (object value in ProfileData.Values)
                    if (value is ValueType && !(value is bool)) return Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
            return double.NaN;
        }

        /// <summary>
        /// The value the data holds under the key, or under the key in its first row that has
        /// one; null when none does.
        /// </summary>
        private string FindRowValue(Dictionary<string, object> data, string key)
        {
            if (data == null || string.IsNullOrEmpty(key)) return null;
            // A non-null value directly under the key wins.
            if (JsonHelper.HasKey(data, key)) return JsonHelper.GetString(data, key);
            // Otherwise every array value is searched row by row, and non-arrays give empty
            // arrays. Example: {"items": [{"a": 1}, {"b": 2}]} with key b gives "2".
            foreach (object value in data.Values)
                foreach (object row in JsonHelper.AsArray(value))
                {
                    Dictionary<string, object> entry = JsonHelper.AsDictionary(row);
                    if (entry != null && JsonHelper.HasKey(entry, key)) return JsonHelper.GetString(entry, key);
                }
            return null;
        }

        #endregion

        #region Code editor window

        private void OnAbClicked(object sender, EventArgs e) { RestoreEditorWindow(); }

        private void OnCloseChildForm(object sender, EventArgs e) { if (ChildForm != null) ChildForm.Close(); }

        private void OnRefreshViews(object sender, EventArgs e) { PositionDocumentHost(); }

        private void OnFocusActiveDocument(object sender, EventArgs e)
        {
            UpdateEditorTitle();
            CodeEditor editor = ActiveEditor;
            if (editor != null) editor.Editor.Focus();
        }

        /// <summary>
        /// A middle click on a tab closes its document.
        /// </summary>
        private void OnTabMouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Middle) return;
            // Only tabs whose Tag is a CodeEditor close, and the loop stops at the first hit.
            for (int i = 0; i < editorTabs.TabPages.Count; i++)
                if (editorTabs.GetTabRect(i).Contains(e.Location) && editorTabs.TabPages[i].Tag is CodeEditor)
                {
                    CloseDocument((CodeEditor)editorTabs.TabPages[i].Tag);
                    return;
                }
        }

        private void OnCtrlWCloseTab(object sender, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.W && ActiveEditor != null)
            {
                CloseDocument(ActiveEditor);
                // SuppressKeyPress keeps the W from reaching the editor as typed text.
                e.Handled = e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// Closing the editor window asks about every unsaved document, as closing its tab does:
        /// Cancel keeps the window open, and a failed save keeps it open too.
        /// </summary>
        private void ConfirmSaveOnClose(object sender, FormClosingEventArgs e)
        {
            // Loops over a copy of the documents, so the collection can change while saving.
            foreach (CodeEditor editor in Documents.Values.ToList())
            {
                if (!editor.IsDirty()) continue;
                DialogResult answer = MessageDialogs.Show(this, string.Format(Translations.Translate(StringTable.ED()), System.IO.Path.GetFileName(editor.SourceName)), ChildForm.Text, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                // No moves on to the next document without saving it.
                if (answer == DialogResult.Cancel || (answer == DialogResult.Yes && !editor.SaveFile()))
                {
                    e.Cancel = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Minimising the editor window turns it into the strip at the bottom of the chart area.
        /// </summary>
        private void OnChildFormRestored(object sender, EventArgs e)
        {
            // Any other window state is ignored.
            if (ChildForm.WindowState != FormWindowState.Minimized) return;
            ChildForm.WindowState = FormWindowState.Normal;
            MessageReader();
        }

        private void OnDocPanelClosed(object sender, FormClosedEventArgs e)
        {
            if (DocumentHost == null) return;
            // The host is removed from the bottom panel before it is disposed and cleared, so a
            // later call does nothing.
            BottomPanel.Controls.Remove(DocumentHost);
            DocumentHost.Dispose();
            DocumentHost = null;
        }

        private void ResetDocumentState(object sender, FormClosedEventArgs e)
        {
            // Clears the editor state, so a new editor window starts empty.
            Documents.Clear();
            editorTabs = null;
            ChildForm = null;
        }

        /// <summary>
        /// The main window closes the editor first, so its unsaved documents are asked about; a
        /// cancel there cancels closing the main window.
        /// </summary>
        private void ConfirmDiscardOnClose(object sender, FormClosingEventArgs e)
        {
            if (ChildForm == null || e.Cancel) return;
            // ResetDocumentState sets ChildForm to null once the editor has closed. If it is still
            // set afterwards, the editor stayed open, and the main window's close is cancelled.
            ChildForm.Close();
            if (ChildForm != null) e.Cancel = true;
        }

        private void OnNavNodeClicked(object sender, TreeNodeMouseClickEventArgs e)
        {
            var tag = e.Node.Tag as string;
            // The first two characters are dropped to get the name passed to OpenEditor, and the
            // prefix test sets its flag. Nodes without a string Tag do nothing.
            if (tag != null) OpenEditor(tag.Substring(2), tag.StartsWith(StringTable.EB()));
        }

        /// <summary>
        /// Prepares the folders the editor's file tree lists, off the UI thread.
        /// </summary>
        private static void RunBootstrap(object state)
        {
            // Creating a folder that already exists does nothing. A failure is logged rather than
            // thrown, because an unhandled exception on a pool thread ends the process.
            try
            {
                System.IO.Directory.CreateDirectory(ExpertCompiler.ExpertsFolder());
                System.IO.Directory.CreateDirectory(ResultCache.GetCacheDirectory());
            }
            catch (Exception ex)
            {
                Program.LogException(ex);
            }
        }

        /// <summary>
        /// A problem line that points into a source file.
        /// </summary>
        private static bool ContainsMarker(string problem)
        {
            // problem must not be null.
            return problem.Contains(StringTable.Ed());
        }

        #endregion

        #region Lookups used by the self-test runners

        /// <summary>
        /// Like FindToolItem, but also looks inside the drop-downs of the toolbar's buttons.
        /// </summary>
        private ToolStripItem FindToolItem2(string name)
        {
            // Searches depth-first with an explicit stack, so top-level items are checked last to
            // first; the first item with the name is returned.
            var pending = new Stack<ToolStripItem>(toolStrip.Items.Cast<ToolStripItem>());
            while (pending.Count > 0)
            {
                ToolStripItem item = pending.Pop();
                if (item.Name == name) return item;
                var dropDown = item as ToolStripDropDownItem;
                if (dropDown != null)
                    foreach (ToolStripItem child in dropDown.DropDownItems) pending.Push(child);
            }
            return null;
        }

        /// <summary>
        /// The contrast problems of a form and its controls, one line each.
        /// </summary>
        private List<string> CollectControlPaths(Form form)
        {
            var checker = new ContrastChecker { Warnings = new List<string>() };
            // ChildVisitor points back at CheckControl, so the checker recurses into child
            // controls with the same method.
            checker.ChildVisitor = checker.CheckControl;
            checker.CheckControl(form);
            return checker.Warnings;
        }

        /// <summary>
        /// The control's place in its form, as the names (or type names) from the form down.
        /// </summary>
        private static string BuildControlPath(Control control)
        {
            var parts = new List<string>();
            for (Control current = control; current != null; current = current.Parent)
                parts.Insert(0, string.IsNullOrEmpty(current.Name) ? current.GetType().Name : current.Name);
            return string.Join("/", parts);
        }

        #endregion
    }
}
