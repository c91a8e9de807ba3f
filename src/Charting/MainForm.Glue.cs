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
        private TabControl btn;
        private bool bus;
        private static WaitCallback WaitCallbackHandler;
        private static Func<string, bool> StringFilter;

        #region Lifecycle

        private void OnPrimaryAction(object sender, EventArgs e)
        {
            RestoreWindowBounds();
            // The editor's tool button has no menu twin that binds it.
            BindToolbarButton(StringTable.GetString253(), ShowEditorWindow);
            refreshTimer.Tick += OnConnectionTimerTick;
        }

        private void OnSecondaryAction(object sender, EventArgs e)
        {
            session.Subscribe(HandleServerMessage, OnConnectionStateChanged);
            RunStartupTasks();
        }

        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.Cancel) return;
            IsClosing = true;
            RefreshTimer.Stop();
            PollTimer.Stop();
            refreshTimer.Stop();
            SaveWindowBounds();
            try { session.Disconnect(); } catch { }
        }

        private void OnKeyDownShortcuts(object sender, KeyEventArgs e)
        {
            // Ctrl+Tab and Ctrl+Shift+Tab walk the chart tabs, as the Charts menu steps do.
            if (e.Control && e.KeyCode == Keys.Tab)
            {
                if (e.Shift) StepActiveTabBack(); else StepActiveTabForward();
                e.Handled = true;
            }
        }

        private void QueueTitleUpdate()
        {
            UiDispatch.BeginInvokeSafe(this, BuildWindowTitle);
        }

        private void ShowStatusOnUi(string message)
        {
            var action = new ErrorDialogAction { message = message, owner = this };
            UiDispatch.BeginInvokeSafe(this, action.ShowErrorAndClose);
        }

        private void OnConnectionStateChanged(string state)
        {
            var handler = new ModeSwitchHandler { Owner = this, Symbol2 = state ?? StringTable.GetString18() };
            UiDispatch.BeginInvokeSafe(this, handler.Apply);
        }

        private void StartRefreshTimer()
        {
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
            if (!Master.IsLicensed() && statusLabel != null)
                statusLabel.Text = Translations.Translate(StringTable.GetString331());
        }

        private void LoadSessionData(object state)
        {
            var completion = new SaveCompletion { owner = this };
            try
            {
                completion.savedArgs = session.D();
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
            ApplyPanelVisibility();
            UpdateViewVisibility();
            BackupWorkspace.SelectPage(settings.ToolboxSekme);
            Workspace.SelectPage(settings.MwSekme);
        }

        #endregion

        #region Menu and toolbar handlers (BuildMainLayout)

        private void OnActiveDocumentAction(object sender, EventArgs e) { if (chartHost2.ActiveDocument != null) RemoveChart(chartHost2.ActiveDocument); }
        private void ToggleStatusBar(object sender, EventArgs e) { settings.DurumCubuguAcik = !settings.DurumCubuguAcik; ApplyPanelVisibility(); }
        private void ToggleGraphicToolbar(object sender, EventArgs e) { settings.GrafikCubuguAcik = !settings.GrafikCubuguAcik; UpdateViewVisibility(); }

        /// <summary>
        /// The toolbar's message button: the toolbox opens on the messages page.
        /// </summary>
        private void OnToolboxOpened(object sender, EventArgs e) { settings.ToolboxAcik = true; ApplyPanelVisibility(); BackupWorkspace.SelectPage(5); }

        private void FlipMwPanel() { settings.MwAcik = !settings.MwAcik; ApplyPanelVisibility(); }
        private void FlipToolbox() { settings.ToolboxAcik = !settings.ToolboxAcik; ApplyPanelVisibility(); }
        private void FlipDataWindow() { settings.VeriPenceresiAcik = !settings.VeriPenceresiAcik; UpdateViewVisibility(); SyncViewMenuChecks(); }
        private void HideMwPanel() { settings.MwAcik = false; ApplyPanelVisibility(); }
        private void HideToolbox() { settings.ToolboxAcik = false; ApplyPanelVisibility(); }

        private void ShowToolStripMenu(Point location)
        {
            BuildContextMenu().Show(toolStrip, location);
        }

        private void PaintSplitter(object sender, PaintEventArgs e)
        {
            // A grip of three dots in the middle of the horizontal splitter bar.
            var split = (SplitContainer)sender;
            Rectangle bar = split.SplitterRectangle;
            using (var brush = new SolidBrush(SystemColors.ControlDark))
                for (int i = -1; i <= 1; i++)
                    e.Graphics.FillRectangle(brush, bar.X + bar.Width / 2 + i * 6 - 1, bar.Y + bar.Height / 2 - 1, 2, 2);
        }

        private ToolStripButton CreateToolButton(string key, string text, bool enabled)
        {
            var button = new ToolStripButton(IconFactory.GetIcon(key))
            {
                Name = key,
                DisplayStyle = ToolStripItemDisplayStyle.Image,
                ToolTipText = Translations.Translate(text),
                Tag = Translations.Translate(text),
                Enabled = enabled
            };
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
                string key = item is ToolStripSeparator ? ToolSeparatorKey : item.Name;
                keys.Add(key);
                if (key != ToolSeparatorKey) ToolItemsByKey[key] = item;
            }
        }

        private const string ToolSeparatorKey = "-";

        private ToolStripSplitButton CreateSplitButton(string key, string text, string[] codes)
        {
            var handler = new SplitItemHandler { owner = this, selectedKey = codes[0] };
            var button = new ToolStripSplitButton(IconFactory.GetIcon(codes[0]))
            {
                Name = key,
                DisplayStyle = ToolStripItemDisplayStyle.Image,
                ToolTipText = Translations.Translate(TokenClassifier.Translate(codes[0])),
                Tag = Translations.Translate(text)
            };
            handler.splitButton = button;
            button.ButtonClick += handler.OnSplitItemClick;
            foreach (string code in codes)
            {
                var selector = new SplitItemSelector { splitHandler = handler, itemKey = code };
                button.DropDownItems.Add(new ToolStripMenuItem(Translations.Translate(TokenClassifier.Translate(code)), IconFactory.GetIcon(code), selector.OnItemSelected) { Name = code });
            }
            return button;
        }

        /// <summary>
        /// Adds the group's items to the toolbar in the given order (the defaults when none was
        /// saved) and records them as the group. Keys without an item are skipped.
        /// </summary>
        private void ApplyToolOrder(List<ToolStripItem> group, List<string> order, List<string> keys)
        {
            group.Clear();
            foreach (string key in order ?? keys)
            {
                ToolStripItem item;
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
            ProfileStore();
            ApplyToolbarVisibility();
        }

        private void ReapplyLayoutAndTheme()
        {
            ReapplyLayout();
            Invalidate(true);
        }

        #endregion

        #region Window layout

        private bool IsOnScreen(Screen screen)
        {
            return screen.WorkingArea.IntersectsWith(new Rectangle(settings.PencereX, settings.PencereY, settings.PencereW, settings.PencereH));
        }

        private void OnMwSplitterMoved(object sender, SplitterEventArgs e)
        {
            if (!MwSplit.Panel1Collapsed) settings.MwGenislik = MwSplit.SplitterDistance;
        }

        private void OnToolboxSplitterMoved(object sender, SplitterEventArgs e)
        {
            if (!MainSplit.Panel2Collapsed) settings.ToolboxYukseklik = MainSplit.Height - MainSplit.SplitterDistance - MainSplit.SplitterWidth;
        }

        /// <summary>
        /// Keeps the toolbox at its saved height when the window is resized.
        /// </summary>
        private void ApplyToolboxHeight(object sender, EventArgs e)
        {
            if (WindowState == FormWindowState.Minimized || MainSplit.Panel2Collapsed) return;
            int distance = MainSplit.Height - settings.ToolboxYukseklik - MainSplit.SplitterWidth;
            if (distance >= 100 && distance != MainSplit.SplitterDistance) MainSplit.SplitterDistance = distance;
        }

        private void SaveGridLayouts()
        {
            settings.MwSutunlar = PrimaryPane.Columns.Cast<ColumnHeader>().Select(column => column.Width).ToArray();
            foreach (SortableListView list in SortableListView.Instances.ToArray())
                if (!list.IsDisposed && object.ReferenceEquals(list.FindForm(), this) && !string.IsNullOrEmpty(list.StateKey))
                    settings.ListeSutunlari[list.StateKey] = list.Columns.Cast<ColumnHeader>().Select(column => column.Width).ToArray();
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
            DockLeft = BuildGrid(StringTable.GetString4732() + "trade", "Order", "Time", "Type", "Volume", "Symbol", "Price", "S/L", "T/P", "Price", "Commission", "Swap", "Profit");
            DockLeft.ContextMenuStrip = SortableListView.BuildContextMenu(DockLeft, BuildMenuItems());
            DockLeft.DoubleClick += OnSymbolActivated;
            DockRight = BuildGrid(StringTable.GetString4732() + "exposure", "Asset", "Volume", "Rate", "Size", "Graph");
            DockTop = BuildGrid(StringTable.GetString4732() + "history", "Time", "Symbol", "Order", "Type", "Volume", "Price", "S/L", "T/P", "Time", "Price", "Commission", "Swap", "Profit", "Change");
            FocusedPane = BuildGrid(StringTable.GetString4732() + "deals", "Time", "Deal", "Symbol", "Type", "Direction", "Volume", "Price", "Order", "Commission", "Swap", "Profit", "Comment");
            ToolStripItem[] historyItems = BuildToolbarItems();
            DockTop.ContextMenuStrip = SortableListView.BuildContextMenu(DockTop, historyItems);
            FocusedPane.ContextMenuStrip = SortableListView.BuildContextMenu(FocusedPane, BuildToolbarItems());
            var history = new Panel { Dock = DockStyle.Fill };
            history.Controls.Add(DockTop);
            history.Controls.Add(FocusedPane);
            DockFloating = BuildGrid(StringTable.GetString4732() + "calendar", "Time", "Country", "Event", "Level", "Period", "Actual", "Forecast", "Previous");
            DockHidden = BuildGrid(StringTable.GetString4732() + "alerts", "Symbol", "Condition", "Counter", "Limit", "Timeout", "Expiration", "Event");
            DockHidden.DoubleClick += OnOpenClicked;
            DockHidden.KeyDown += OnGridKeyDown;
            DockHidden.ContextMenuStrip = SortableListView.BuildContextMenu(DockHidden, new ToolStripItem[] {
                CreateMenuItem(StringTable.GetString221(), Keys.Insert, OnInsertClicked),
                CreateMenuItem(StringTable.GetString770(), Keys.None, OnEditClicked),
                CreateMenuItem(StringTable.GetString12(), Keys.Delete, OnDeleteClicked) });
            DockCenter = BuildGrid(StringTable.GetString4732() + "mailbox", "Subject", "From", "To", "Time");
            DockCenter.DoubleClick += OnPreviewActivated;
            DockCenter.KeyDown += OnPreviewKeyDown;
            ScrollPanel = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
            DockBottom = BuildGrid(StringTable.GetString4732() + "links", "Title", "Category", "Date");
            DockBottom.DoubleClick += OnLinkDoubleClick;
            DockPinned = BuildGrid(StringTable.GetString4732() + "experts", "Time", "Source", "Message");
            DockSpare = BuildGrid(StringTable.GetString4732() + "journal", "Time", "Source", "Message");
            DockSpare.ContextMenuStrip = SortableListView.BuildContextMenu(DockSpare, new ToolStripItem[] { CreateMenuItem(StringTable.GetString25(), Keys.None, OnClearLog) });
            DockPinned.SmallImageList = DockSpare.SmallImageList = DockLeft.SmallImageList = DockHidden.SmallImageList = DockCenter.SmallImageList = DockBottom.SmallImageList = DockRight.SmallImageList = DockTop.SmallImageList = iconList;
            SummaryPane = BuildGrid(StringTable.GetString4732() + "profile", "Name", "Value");
            ContentSplit = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Vertical, SplitterWidth = 4 };
            DetailView = new CardControl { Dock = DockStyle.Fill };
            ContentSplit.Panel1.Controls.Add(DetailView);
            ContentSplit.Panel2.Controls.Add(SummaryPane);
            BackupWorkspace = new TabbedPanel { Dock = DockStyle.Fill };
            BackupWorkspace.AddPage("Trade", DockLeft);
            BackupWorkspace.AddPage("Exposure", DockRight);
            BackupWorkspace.AddPage("History", history);
            BackupWorkspace.AddPage("Calendar", DockFloating);
            BackupWorkspace.AddPage("Alerts", DockHidden);
            BackupWorkspace.AddPage("Mailbox", DockCenter);
            BackupWorkspace.AddPage(AppContext.Title, ScrollPanel);
            BackupWorkspace.AddPage("Links", DockBottom);
            BackupWorkspace.AddPage("Experts", DockPinned);
            BackupWorkspace.AddPage("Journal", DockSpare);
            BackupWorkspace.AddPage("Profile", ContentSplit);
            BackupWorkspace.AddTabSelectedHandler(SwitchToolboxTab);
            ToggleListViews();
        }

        private ReportGrid BuildGrid(string stateKey, params string[] columns)
        {
            ReportGrid grid = ReportGrid.Build(stateKey, columns.Select(column => MenuOption.Create(column, 90)).ToArray());
            int[] widths;
            if (settings.ListeSutunlari.TryGetValue(stateKey, out widths)) grid.SetColumnWidths(widths);
            return grid;
        }

        private void RefreshGridIfReady(SortableListView list)
        {
            if (list != null && !list.IsDisposed && list.IsHandleCreated && list.Visible && list.AutoFit()) list.FitColumns();
        }

        /// <summary>
        /// Rebuilds the trade grid from the account snapshot: open positions, then pending orders,
        /// then the account summary row, which SelectedItem keeps.
        /// </summary>
        private void RefreshItems()
        {
            if (DockLeft == null || DockLeft.IsDisposed) return;
            DockLeft.BeginUpdate();
            DockLeft.Items.Clear();
            double profit = 0;
            foreach (Dictionary<string, object> row in BuildChartDataRows())
            {
                var instrument = itemCatalog.Find(JsonHelper.GetString(row, StringTable.GetString386()));
                int decimals = instrument != null ? instrument.Decimals : 5;
                bool pending = JsonHelper.GetBool(row, StringTable.GetString584());
                double rowProfit = pending ? 0 : EvaluateCurrent(row);
                if (!double.IsNaN(rowProfit)) profit += rowProfit;
                ListViewItem item = DockLeft.AddRow(new[]
                {
                    JsonHelper.GetString(row, StringTable.GetString661()),
                    Formatter.FormatTimestamp(JsonHelper.GetDouble(row, StringTable.GetString1247())),
                    FormatLabel(JsonHelper.GetString(row, StringTable.GetString654()), null),
                    FormatValue(JsonHelper.GetDouble(row, StringTable.GetString353()), instrument != null ? instrument.Multiplier : 1d),
                    JsonHelper.GetString(row, StringTable.GetString386()),
                    Formatter.FormatFixed(JsonHelper.GetDouble(row, StringTable.GetString1239()), decimals),
                    JsonHelper.GetDouble(row, StringTable.GetString668()) > 0 ? Formatter.FormatFixed(JsonHelper.GetDouble(row, StringTable.GetString668()), decimals) : StringTable.GetString18(),
                    JsonHelper.GetDouble(row, StringTable.GetString669()) > 0 ? Formatter.FormatFixed(JsonHelper.GetDouble(row, StringTable.GetString669()), decimals) : StringTable.GetString18(),
                    pending ? StringTable.GetString18() : Formatter.FormatFixed(EvaluateDefault(row), decimals),
                    Formatter.FormatNumber(JsonHelper.GetDouble(row, StringTable.GetString1241())),
                    Formatter.FormatNumber(JsonHelper.GetDouble(row, StringTable.GetString1240())),
                    pending || double.IsNaN(rowProfit) ? StringTable.GetString18() : Formatter.FormatNumber(rowProfit)
                }, row);
                item.UseItemStyleForSubItems = false;
                item.ImageKey = JsonHelper.GetString(row, StringTable.GetString654()) == StringTable.GetString650() ? StringTable.GetString761() : StringTable.GetString760();
                item.SubItems[11].ForeColor = rowProfit >= 0 ? ChartLineColor : ChartBackColor;
            }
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
                if (row == null || JsonHelper.GetBool(row, StringTable.GetString584())) continue;
                double rowProfit = EvaluateCurrent(row);
                if (!double.IsNaN(rowProfit)) profit += rowProfit;
                if (!symbols.Contains(JsonHelper.GetString(row, StringTable.GetString386())) || double.IsNaN(rowProfit)) continue;
                var instrument = itemCatalog.Find(JsonHelper.GetString(row, StringTable.GetString386()));
                SortableListView.SetSubItemText(item, 8, Formatter.FormatFixed(EvaluateDefault(row), instrument != null ? instrument.Decimals : 5), false);
                if (SortableListView.SetSubItemText(item, 11, Formatter.FormatNumber(rowProfit), false))
                    item.SubItems[11].ForeColor = rowProfit >= 0 ? ChartLineColor : ChartBackColor;
            }
            if (SelectedItem != null && SelectedItem.SubItems.Count > 11)
                SortableListView.SetSubItemText(SelectedItem, 11, Formatter.FormatNumber(profit), false);
        }

        private void MarkPendingRefresh()
        {
            RefreshItems();
            RefreshHoldings();
        }

        private void RefreshSnapshot(object state)
        {
            try
            {
                Dictionary<string, object> snapshot = session.GetStatusWithRetry();
                if (snapshot != null)
                    lock (cacheLock) LatestSnapshot = snapshot;
            }
            catch (Exception ex)
            {
                LastMessage = ex.Message;
            }
        }

        private void RunBackgroundRefresh(object state)
        {
            try { session.SendHeartbeat(); }
            catch (Exception ex) { LastMessage = ex.Message; }
        }

        private void RunInBackground<T>(Func<T> producer, Action<T> consumer) where T : class
        {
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
            return Translations.Translate(side) + (detail != null ? StringTable.GetString323() + detail : StringTable.GetString18());
        }

        private string FormatValue(double amount, double multiplier)
        {
            return Formatter.FormatScaled(amount, multiplier);
        }

        private ToolStripMenuItem MarkAsChecked(ToolStripMenuItem item)
        {
            item.Font = new Font(item.Font, FontStyle.Bold);
            return item;
        }

        /// <summary>
        /// The exposure page's last row totals the absolute sizes.
        /// </summary>
        private void UpdateSummary()
        {
            double total = 0;
            foreach (ListViewItem item in DockRight.Items)
                if (item.Tag is string) total += Math.Abs(Formatter.ParseNumber(item.SubItems[3].Text, 0));
            if (FocusedItem != null && FocusedItem.SubItems.Count > 3)
                SortableListView.SetSubItemText(FocusedItem, 3, Formatter.FormatNumber(total), false);
        }

        #endregion
    }
}
