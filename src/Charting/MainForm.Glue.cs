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
    }
}
