/*
 * Startup and window-layout logic for the main chart form. Saved settings drive toolbar order and
 * visibility, splitter positions and window bounds, and the form writes them back on the way out.
 * RunStartupTasks logs environment details, loads data and starts timers. DispatchStartupMode then
 * picks one scripted mode from Program.StartupArgument. Each mode pairs a small handler object
 * with a WinForms Timer, so its steps run later on the UI thread rather than during startup. Many
 * methods end by calling settings.Save(), so each toggle is stored at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using App;
using Resources;
using ZalvaRa.Terminal;
using Timer = System.Windows.Forms.Timer;

namespace Charting
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// One-time change to the saved draw-tool order. The flag returns early on later runs and
        /// is set before the null check, so the method runs at most once even when AracCizSira is
        /// null.
        /// </summary>
        private void ReportLayoutSelection()
        {
            if (settings.AracCizYeni243) return;
            settings.AracCizYeni243 = true;
            var context = new LayoutContext();
            context.items = settings.AracCizSira;
            if (context.items == null) return;
            // Each call passes a key and an anchor to InsertAfter. The second call's anchor is the
            // key of the first call, so the two calls must keep this order.
            Action<string, string> ekle = context.InsertAfter;
            ekle(StringTable.GetString151(), StringTable.GetString150());
            ekle(StringTable.GetString286(), StringTable.GetString151());
            // The anchor is null when the saved list lacks that key.
            ekle(StringTable.GetString284(), context.items.Contains(StringTable.GetString281()) ? StringTable.GetString281() : null);
        }

        /// <summary>
        /// Clears the strip and refills it group by group in a fixed order. ApplyToolOrder receives
        /// the group's items, the saved order and the known keys. ExtraToolItems always goes last.
        /// </summary>
        private void RebuildToolStrip()
        {
            // SuspendLayout batches the removals and additions into one layout pass at
            // ResumeLayout.
            toolStrip.SuspendLayout();
            while (toolStrip.Items.Count > 0) toolStrip.Items.RemoveAt(0);
            Action<List<ToolStripItem>, List<string>, List<string>> bin = ApplyToolOrder;
            bin(StandardToolItems, settings.AracStdSira, StandardToolKeys);
            bin(OperationToolItems, settings.AracIslemSira, OperationToolKeys);
            bin(DrawToolItems, settings.AracCizSira, DrawToolKeys);
            // With no saved time order, DefaultTimeToolOrder is used. This is the same list the
            // time page of CustomizeToolbars offers as its default.
            bin(TimeToolItems, settings.AracZamanSira ?? DefaultTimeToolOrder, TimeToolKeys);
            foreach (ToolStripItem mi in ExtraToolItems) toolStrip.Items.Add(mi);
            toolStrip.ResumeLayout();
            // Widths change when items change, so the wrap decision is made again here.
            UpdateToolStripWrapping();
        }
        /// <summary>
        /// Switches the strip between one row with overflow and a wrapping Flow layout, based on
        /// whether the visible items fit.
        /// </summary>
        private void UpdateToolStripWrapping()
        {
            // IsLocked guards against re-entry while LayoutStyle and AutoSize change below. No
            // handle means no measurable client width yet.
            if (IsLocked || toolStrip == null || !toolStrip.IsHandleCreated) return;
            IsLocked = true;
            try
            {
                // Example: a padding total of 4 gives 20. Add three visible items of width 100
                // with a margin total of 2 each, giving 326. On a 300-pixel-wide strip that
                // overflows, so the layout switches to Flow.
                int toplam = toolStrip.Padding.Horizontal + 16;
                // Only Available items count, so hidden groups do not force wrapping.
                foreach (ToolStripItem mi in toolStrip.Items) if (mi.Available) toplam += mi.GetPreferredSize(Size.Empty).Width + mi.Margin.Horizontal;
                bool tasir = toplam > toolStrip.ClientSize.Width;

                // Each branch acts only on a real change of state, so calling this repeatedly with
                // the same widths changes nothing.
                if (tasir && toolStrip.LayoutStyle != ToolStripLayoutStyle.Flow)
                {
                    toolStrip.LayoutStyle = ToolStripLayoutStyle.Flow; toolStrip.AutoSize = true;
                }
                else if (!tasir && toolStrip.LayoutStyle == ToolStripLayoutStyle.Flow)
                {
                    // AutoSize is off in single-row mode, so the height is set back to 29 by hand.
                    toolStrip.LayoutStyle = ToolStripLayoutStyle.HorizontalStackWithOverflow; toolStrip.AutoSize = false; toolStrip.Height = 29;
                }
            }
            finally { IsLocked = false; }
        }
        public bool IsToolStripFlowLayout() { return toolStrip.LayoutStyle == ToolStripLayoutStyle.Flow; }
        private void CustomizeToolbars()
        {
            // Each page has a title, default keys, a getter and a setter. The time page also takes
            // TimeToolKeys, the same list the rebuild passes for the time group.
            Setting[] pages = new Setting[] {
                new Setting(StringTable.GetString53(), StandardToolKeys, GetStandardToolOrder, SaveStandardToolOrder),
                new Setting(StringTable.GetString54(), OperationToolKeys, GetOperationToolOrder, SetOperationToolOrder),
                new Setting(StringTable.GetString55(), DrawToolKeys, GetDrawToolOrder, SetDrawToolOrder),
                new Setting(StringTable.GetString56(), DefaultTimeToolOrder, GetTimeToolOrder, SetTimeToolOrder) { OverrideItems = TimeToolKeys },
            };
            // The dialog is modal and disposed when it closes. ReapplyLayout is passed in as the
            // callback it uses to apply changes.
            using (PageOrderDialog dialog = new PageOrderDialog(pages, ToolItemsByKey, ReapplyLayout))
                dialog.ShowDialog(this);
        }
        /// <summary>
        /// TryGetValue skips any key with no registered button instead of throwing.
        /// </summary>
        private void SyncViewMenuChecks()
        {
            ToolStripButton mi;
            if (ButtonsByKey.TryGetValue(StringTable.GetString243(), out mi)) mi.Checked = settings.MwAcik;
            if (ButtonsByKey.TryGetValue(StringTable.GetString245(), out mi)) mi.Checked = settings.VeriPenceresiAcik;
            if (ButtonsByKey.TryGetValue(StringTable.GetString247(), out mi)) mi.Checked = settings.NavAcik;
            if (ButtonsByKey.TryGetValue(StringTable.GetString250(), out mi)) mi.Checked = settings.ToolboxAcik;
        }
        /// <summary>
        /// Shows or hides each of the four tool groups from its flag and mirrors the flags into
        /// four menu checks.
        /// </summary>
        private void ApplyToolbarVisibility()
        {
            foreach (ToolStripItem mi in StandardToolItems) mi.Visible = settings.AracStandart;
            foreach (ToolStripItem mi in DrawToolItems) mi.Visible = settings.AracCizim;
            foreach (ToolStripItem mi in TimeToolItems) mi.Visible = settings.AracZaman;
            foreach (ToolStripItem mi in OperationToolItems) mi.Visible = settings.AracIslem;
            HelpMenu.Checked = settings.AracStandart; OrdersMenu.Checked = settings.AracCizim; ChartMenu.Checked = settings.AracZaman; AccountMenu.Checked = settings.AracIslem;
            // The whole strip is hidden only when all four group flags are false.
            toolStrip.Visible = settings.AracStandart || settings.AracCizim || settings.AracZaman || settings.AracIslem;
            // Hidden items are not Available, so the wrap check runs again after visibility
            // changes.
            UpdateToolStripWrapping();
            settings.Save();
        }
        /// <summary>
        /// Collapses or shows the splitter panels and the status bar from the settings, then syncs
        /// the related check marks.
        /// </summary>
        private void ApplyPanelVisibility()
        {
            // A collapsed panel is the inverse of its "Acik" flag.
            MwSplit.Panel1Collapsed = !settings.MwAcik;
            MainSplit.Panel2Collapsed = !settings.ToolboxAcik;
            StatusBar.Visible = settings.DurumCubuguAcik;
            FileMenu.Checked = settings.MwAcik; ViewMenu.Checked = settings.ToolboxAcik; ToolsMenu.Checked = settings.DurumCubuguAcik;
            SyncViewMenuChecks();
            UpdatePanelVisibility();
            settings.Save();
        }
        /// <summary>
        /// Turns the panels, status bar and three tool groups back on and restores fixed sizes.
        /// AracIslem keeps its current value.
        /// </summary>
        private void ResetWindowLayout()
        {
            settings.MwAcik = settings.ToolboxAcik = settings.DurumCubuguAcik = settings.NavAcik = true;
            settings.NavYukseklik = 260;
            settings.AracStandart = settings.AracCizim = settings.AracZaman = true;
            settings.MwGenislik = 399; settings.ToolboxYukseklik = 187;
            MwSplit.SplitterDistance = settings.MwGenislik;
            // The toolbox height is measured from the bottom. Example: height 800, toolbox 187 and
            // a splitter width of 4 give 609, and Max keeps the distance at 100 or more on short
            // windows.
            MainSplit.SplitterDistance = Math.Max(100, MainSplit.Height - settings.ToolboxYukseklik - MainSplit.SplitterWidth);
            // The visibility methods apply the new flags and each saves the settings.
            ApplyToolbarVisibility();
            ApplyPanelVisibility();
        }
        /// <summary>
        /// Picks the startup bounds from a command-line profile size, a saved on-screen position,
        /// or only the saved size.
        /// </summary>
        private void RestoreWindowBounds()
        {
            if (Program.ProfileArgument != null)
            {
                // The argument is read as width x height. For example "1280x720" gives a 1280 by
                // 720 window at the origin. int.Parse throws on a part that is not an integer.
                var p = Program.ProfileArgument.Split('x');
                StartPosition = FormStartPosition.Manual;
                WindowState = FormWindowState.Normal;
                Bounds = new Rectangle(0, 0, int.Parse(p[0]), int.Parse(p[1]));
            }
            else if (settings.PencereX >= 0 && Screen.AllScreens.Any(IsOnScreen))
            {
                StartPosition = FormStartPosition.Manual;
                Bounds = new Rectangle(settings.PencereX, settings.PencereY, settings.PencereW, settings.PencereH);
                if (settings.PencereMax) WindowState = FormWindowState.Maximized;
            }
            else { Size = new Size(settings.PencereW, settings.PencereH); WindowState = settings.PencereMax ? FormWindowState.Maximized : FormWindowState.Normal; }
            // The left panel is clamped so at least 200 pixels stay to its right, with a floor of
            // 120. Example: width 1000 and saved 399 give 399. Width 500 gives 300. Width 250
            // gives 50, raised to 120. Any exception from the setters is discarded and startup
            // continues.
            try { MwSplit.SplitterDistance = Math.Max(120, Math.Min(settings.MwGenislik, MwSplit.Width - 200)); MainSplit.SplitterDistance = Math.Max(100, MainSplit.Height - settings.ToolboxYukseklik - MainSplit.SplitterWidth); } catch { }
            // The handlers are attached only after the distances above are set, so those
            // assignments reach no handler.
            MwSplit.SplitterMoved += OnMwSplitterMoved;
            MainSplit.SplitterMoved += OnToolboxSplitterMoved;
            Resize += ApplyToolboxHeight;
            ApplyPanelVisibility();
        }
        /// <summary>
        /// Stores the window placement, grid and chart layouts and, in compact mode, the named
        /// profile.
        /// </summary>
        private void SaveWindowBounds()
        {
            // A size forced by the profile argument is never written back over the saved bounds.
            if (Program.ProfileArgument != null) return;
            settings.PencereMax = WindowState == FormWindowState.Maximized;
            // RestoreBounds gives the normal-state rectangle while the window is maximized or
            // minimized, so a later restore gets the size it had before.
            Rectangle r = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
            settings.PencereX = r.X; settings.PencereY = r.Y; settings.PencereW = r.Width; settings.PencereH = r.Height;
            SaveGridLayouts();
            SaveChartLayout();
            // Profiles are saved only in compact mode, with a non-empty name that differs from the
            // one excluded string. A null chart list is saved as an empty list.
            if (IsCompact && !string.IsNullOrEmpty(settings.Profil) && settings.Profil != StringTable.GetString314())
                ChartStorage.SaveProfile(settings.Profil, settings.Grafikler ?? new List<GrafikAyar>(), settings.AktifGrafik, settings.GrafikDuzen);
            settings.Save();
        }
        /// <summary>
        /// Toggles between a borderless maximized window and the state and border saved on entry,
        /// with IsInitialized as the toggle flag.
        /// </summary>
        private void AppInfo()
        {
            if (!IsInitialized)
            {
                PreviousWindowState = WindowState; PreviousBorderStyle = FormBorderStyle;
                // Going through Normal first makes the Maximized assignment a real state change
                // even when the window was already maximized.
                FormBorderStyle = FormBorderStyle.None; WindowState = FormWindowState.Normal; WindowState = FormWindowState.Maximized;
            }
            else { FormBorderStyle = PreviousBorderStyle; WindowState = PreviousWindowState; }
            IsInitialized = !IsInitialized;
            WindowMenu.Checked = IsInitialized;
        }
        /// <summary>
        /// The language is saved before the question, so it is stored even when the user answers
        /// No.
        /// </summary>
        private void ChangeLanguage(string dil)
        {
            settings.Dil = dil; settings.Save();
            if (MessageDialogs.Show(this, Translations.Translate(StringTable.GetString316()) + StringTable.GetString317(), Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                Translator.CurrentLanguage = dil;
                AccountChanged = true;
                Close();
            }
        }
        private void OpenWebPage(string url)
        {
            // Trailing slashes are trimmed from the server URL before the fixed segment and url
            // are appended. A failure to start the process is logged instead of thrown.
            try { Process.Start(server.Url.TrimEnd('/') + StringTable.GetString318() + url); }
            catch (Exception ex) { AddLogEntry(Translations.Translate(StringTable.GetString319()), ex.Message, StringTable.GetString320()); }
        }
        private void MessageService()
        {
            // Each of these dialog helpers opens a modal window bound to the current session and
            // disposes it when it closes.
            using (RecordBrowserForm f = new RecordBrowserForm(session)) f.ShowDialog(this);
        }

        private void ShowCatalogDialog()
        {
            using (SyncDialog f = new SyncDialog(session)) f.ShowDialog(this);
        }

        private void ShowModeDialog(RecordDialog.TabKind kind)
        {
            using (RecordDialog f = new RecordDialog(session, kind)) f.ShowDialog(this);
        }

        private void ShowListDialog()
        {
            using (HistoryDialog f = new HistoryDialog(session)) f.ShowDialog(this);
        }

        private void OpenDataFolder()
        {
            // The folder is created first so the process has an existing path to open. Any
            // exception is discarded.
            try { Directory.CreateDirectory(TAyar.Klasor); Process.Start(StringTable.GetString321(), TAyar.Klasor); } catch { }
        }

        /// <summary>
        /// Saves a screenshot of this form through ScreenCapture. On success it logs the returned
        /// path. An exception is logged with its message.
        /// </summary>
        private void CheckForUpdates()
        {
            try
            {
                string lk = ScreenCapture.SaveScreenshot(this, StringTable.GetString322(), Translations.Translate(StringTable.GetString182()));
                if (lk != null) AddLogEntry(Translations.Translate(StringTable.GetString319()), Translations.Translate(StringTable.GetString182()) + StringTable.GetString323() + lk, StringTable.GetString324());
            }
            catch (Exception ex) { AddLogEntry(Translations.Translate(StringTable.GetString319()), ex.Message, StringTable.GetString320()); }
        }

        /// <summary>
        /// Builds a small fixed dialog in code. The holder keeps the window so finally can dispose
        /// it even if building the controls throws.
        /// </summary>
        private void ShowAboutDialog()
        {
            var holder = new AboutFormHolder();
            holder.Window = new Form { Text = Translations.Translate(StringTable.GetString232()), FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false, StartPosition = FormStartPosition.CenterParent,
                ClientSize = new Size(440, 190), Font = Font, BackColor = Color.White, ShowInTaskbar = false };
            try
            {
                var parts = new AboutDialogParts();
                var pic = new PictureBox { Image = Branding.GetLogo(), SizeMode = PictureBoxSizeMode.Zoom, Bounds = new Rectangle(20, 20, 72, 72) };
                var l1 = new Label { Text = Branding.Title, Font = new Font(StringTable.GetString13(), 13, FontStyle.Bold), AutoSize = false, Bounds = new Rectangle(110, 22, 310, 28) };
                var l2 = new Label { Text = Master.ProductName + StringTable.GetString325() + Translations.Translate(StringTable.GetString326()) + StringTable.GetString327() + Translations.Translate(StringTable.GetString328()) + StringTable.GetString323() + Application.ProductVersion + StringTable.GetString327() + server.Ad + StringTable.GetString329() + server.Url,
                    AutoSize = false, Bounds = new Rectangle(110, 54, 310, 60), ForeColor = ThemeManager.currentTheme.SecondaryForeColor };
                parts.CloseButton = new Button { Text = Translations.Translate(StringTable.GetString330()), DialogResult = DialogResult.OK, Bounds = new Rectangle(336, 150, 84, 26) };
                holder.Window.Controls.AddRange(new Control[] { pic, l1, l2, parts.CloseButton });
                holder.Window.AcceptButton = parts.CloseButton;
                // Unlicensed: a notice label spans y 124 to 236, so the client grows to 288 and
                // the button moves to y 250 to stay below it.
                if (!Master.IsLicensed())
                {
                    var l3 = new Label { Text = Translations.Translate(StringTable.GetString331()), AutoSize = false, Bounds = new Rectangle(20, 124, 400, 112), ForeColor = ThemeManager.currentTheme.SecondaryForeColor };
                    holder.Window.ClientSize = new Size(440, 288); parts.CloseButton.Top = 250; holder.Window.Controls.Add(l3);
                }
                else
                {
                    // Licensed: a hidden, read-only text box takes the same area, and
                    // LoadTextAsync runs on a pool thread. The loader receives the text box, the
                    // button holder, the window holder and this form.
                    var loader = new TextLoader();
                    loader.buttonHolder = parts;
                    loader.windowHolder = holder;
                    loader.owner = this;
                    loader.outputBox = new TextBox { Multiline = true, ReadOnly = true, BorderStyle = BorderStyle.None, BackColor = holder.Window.BackColor, ForeColor = ThemeManager.currentTheme.SecondaryForeColor, Bounds = new Rectangle(20, 124, 400, 112), TabStop = false, Visible = false };
                    holder.Window.Controls.Add(loader.outputBox);
                    ThreadPool.QueueUserWorkItem(loader.LoadTextAsync);
                }
                // ShowDialog blocks until the dialog closes, and only then does finally dispose
                // it.
                holder.Window.ShowDialog(this);
            }
            finally { if (holder.Window != null) holder.Window.Dispose(); }
        }

        /// <summary>
        /// Queues CheckVersion on the thread pool and returns at once. The auto argument becomes
        /// forceShow on the context.
        /// </summary>
        private void StartBackgroundTask(bool auto)
        {
            var check = new BackgroundCheckContext();
            check.forceShow = auto;
            check.owner = this;
            ThreadPool.QueueUserWorkItem(check.CheckVersion);
        }

        /// <summary>
        /// Logs product and runtime details, starts loading and the timers, then starts at most one
        /// argument-driven timer or action.
        /// </summary>
        private void RunStartupTasks()
        {
            AddLogEntry(Translations.Translate(StringTable.GetString319()), Master.ProductName + StringTable.GetString323() + Application.ProductVersion + StringTable.GetString332() + Branding.Title, StringTable.GetString324());
            AddLogEntry(Translations.Translate(StringTable.GetString319()), Environment.OSVersion.VersionString + StringTable.GetString333() + Environment.ProcessorCount + StringTable.GetString334() + Environment.Version, StringTable.GetString324());
            // LoadSessionData runs on a pool thread while the loads below run in order on the UI
            // thread.
            ThreadPool.QueueUserWorkItem(LoadSessionData);
            LoadHistory();
            RunSummaryQuery();
            RunDetailQuery();
            ReloadItems();
            ReloadWatchedItems();
            InitializeWorkspace();
            ShowPanel();
            RefreshTimer.Start();
            PollTimer.Start();
            // The 8-second first-run timer starts only when none of the three arguments is set.
            if (Program.TestArgA == null && Program.RemoteModeArgument == null && Program.TestArgB == null)
            {
                var firstRun = new FirstRunTimerHost();
                firstRun.Owner = this;
                firstRun.RefreshTimer = new Timer { Interval = 8000 }; firstRun.RefreshTimer.Tick += firstRun.OnRefreshTick; firstRun.RefreshTimer.Start();
            }
            // A startup argument takes priority. It starts the reload timer and returns, so the
            // TestArgA, remote and TestArgB branches below are skipped.
            if (Program.StartupArgument != null)
            {
                var reload = new ReloadTimerHandler();
                reload.Owner = this;
                reload.ReloadTimer = new Timer { Interval = 2500 }; reload.ReloadTimer.Tick += reload.OnReloadTick; reload.ReloadTimer.Start();
                return;
            }
            // The remaining branches are checked in order, and the first match returns.
            if (Program.TestArgA != null) { InitializeCommands(); return; }
            if (Program.RemoteModeArgument != null)
            {
                var mode = new ModeTimerHost();
                mode.Owner = this;
                mode.ResetTimer = new Timer { Interval = 8000 }; mode.ResetTimer.Tick += mode.OnResetTick; mode.ResetTimer.Start();
                return;
            }
            if (Program.TestArgB != null)
            {
                var clear = new ClearTimerHandler();
                clear.Owner = this;
                clear.ClearTimer = new Timer { Interval = 10000 }; clear.ClearTimer.Tick += clear.OnClearTick; clear.ClearTimer.Start();
            }
        }

        /// <summary>
        /// Compares Program.StartupArgument with a fixed series of strings. The first match wins
        /// and each branch returns, and any mode left unmatched falls through to opening a record
        /// or history dialog.
        /// </summary>
        private void DispatchStartupMode()
        {
            string mode = Program.StartupArgument;
            // The host is created up front. Branches that build a handler pass it as Closer or
            // Owner, and the fallback stores its window and close timer on it.
            var host = new SessionHost();
            host.Owner = this;
            if (mode == StringTable.GetString335()) { InitializeMenuActions(); return; }
            if (mode == StringTable.GetString336()) { StartPresetTimer(); return; }
            if (mode == StringTable.GetString337()) { StartStatusTimer(); return; }
            if (mode == StringTable.GetString338()) { StartCaptureTimer(); return; }
            if (mode == StringTable.GetString339()) { RunAutomation(); return; }
            if (mode == StringTable.GetString340()) { InitializeActions(); return; }
            if (mode == StringTable.GetString341()) { RegisterMenuActions(); return; }
            if (mode == StringTable.GetString342()) { StartHotkeyTimer(); return; }
            if (mode == StringTable.GetString343())
            {
                // Shows the record browser modeless and polls it every 500 ms, with the attempt
                // count starting at zero.
                var capture = new CaptureAndCloseHandler();
                capture.Closer = host;
                capture.Target = new RecordBrowserForm(session);
                capture.Target.Show(this);
                capture.Attempts = 0;
                capture.PollTimer = new Timer { Interval = 500 }; capture.PollTimer.Tick += capture.OnPollTick; capture.PollTimer.Start();
                return;
            }
            if (mode == StringTable.GetString344())
            {
                var find = new FindWindowCloseHandler();
                find.Closer = host;
                // The timer starts before ShowAboutDialog because that call blocks in ShowDialog.
                // Timer ticks still arrive through the modal message loop.
                find.FindTimer = new Timer { Interval = 2500 }; find.FindTimer.Tick += find.OnFindTick; find.FindTimer.Start();
                ShowAboutDialog();
                return;
            }
            if (mode == StringTable.GetString345())
            {
                var export = new ChartExportHandler();
                export.Closer = host;
                // When TestArgA is null a built-in default path is used, and the same Replace runs
                // on either value. Later branches build their output paths the same way.
                export.OutputPath = (Program.TestArgA ?? StringTable.GetString346()).Replace(StringTable.GetString164(), StringTable.GetString18());
                export.ExportTimer = new Timer { Interval = 5000 };
                export.TickCount = 0;
                export.ExportTimer.Tick += export.OnExportTick; export.ExportTimer.Start();
                return;
            }
            if (mode == StringTable.GetString347())
            {
                var draw = new IndicatorDrawHandler();
                draw.Closer = host;
                draw.DrawTimer = new Timer { Interval = 4000 }; draw.DrawTimer.Tick += draw.OnDrawTick; draw.DrawTimer.Start();
                return;
            }
            if (mode == StringTable.GetString348())
            {
                var stats = new IndicatorStatsHandler();
                stats.Closer = host;
                stats.StatsTimer = new Timer { Interval = 4000 }; stats.StatsTimer.Tick += stats.OnStatsTick; stats.StatsTimer.Start();
                return;
            }
            if (mode == StringTable.GetString237())
            {
                var profile = new ProfileTestHandler();
                profile.Closer = host;
                profile.ProfileTimer = new Timer { Interval = 3500 }; profile.ProfileTimer.Tick += profile.OnProfileTick; profile.ProfileTimer.Start();
                return;
            }
            if (mode == StringTable.GetString349())
            {
                var icon = new IconHandler();
                icon.Closer = host;
                icon.IconTimer = new Timer { Interval = 4000 }; icon.IconTimer.Tick += icon.OnIconTick; icon.IconTimer.Start();
                return;
            }
            if (mode == StringTable.GetString350())
            {
                var dialog = new DialogHandler();
                dialog.Closer = host;
                dialog.StepTimer = new Timer { Interval = 4000 };
                // The dialog and step counter start empty so the first tick begins at step zero.
                dialog.Dialog = null;
                dialog.Step = 0;
                dialog.StepTimer.Tick += dialog.OnStepTick; dialog.StepTimer.Start();
                return;
            }
            if (mode == StringTable.GetString351())
            {
                var dump = new MenuDumpHandler();
                dump.Closer = host;
                dump.OutputPath = (Program.TestArgA ?? StringTable.GetString352()).Replace(StringTable.GetString164(), StringTable.GetString18());
                dump.Log = new StringBuilder();
                // The window is set to Normal before the bounds are set, since bounds apply to the
                // normal state. An x of -4200 puts its left edge 4200 pixels left of the primary
                // screen's origin.
                WindowState = FormWindowState.Normal;
                StartPosition = FormStartPosition.Manual;
                Bounds = new Rectangle(-4200, 60, 1600, 950);
                dump.DumpTimer = new Timer { Interval = 6000 }; dump.DumpTimer.Tick += dump.OnDumpTick; dump.DumpTimer.Start();
                return;
            }
            if (mode == StringTable.GetString353()) { StartExportJob(); return; }
            if (mode == StringTable.GetString354()) { StartRefreshTimers(); return; }
            if (mode == StringTable.GetString355()) { SetupWindowAndTimer(); return; }
            if (mode == StringTable.GetString356()) { SetupWindowAndTimer2(); return; }
            if (mode == StringTable.GetString357()) { StartHistoryTimer(); return; }
            if (mode == StringTable.GetString358()) { StartIdleTimer(); return; }
            if (mode == StringTable.GetString359()) { RunSetupSequence(); return; }
            if (mode == StringTable.GetString360()) { RunStartupSequence(); return; }
            if (mode == StringTable.GetString361())
            {
                var shots = new ScreenshotSequence();
                shots.Owner = host;
                shots.OutputPrefix = (Program.TestArgA ?? StringTable.GetString362()).Replace(StringTable.GetString164(), StringTable.GetString18());
                shots.Log = new StringBuilder();
                shots.Preview = null;
                shots.Step = 0;
                shots.Timer = new Timer { Interval = 5000 }; shots.Timer.Tick += shots.OnTimerTick; shots.Timer.Start();
                return;
            }
            if (mode == StringTable.GetString363())
            {
                var dialogCapture = new DialogCaptureSequence();
                dialogCapture.Owner = host;
                dialogCapture.Timer = new Timer { Interval = 5000 };
                dialogCapture.Dialog = null;
                dialogCapture.Step = 0;
                dialogCapture.Timer.Tick += dialogCapture.OnTimerTick; dialogCapture.Timer.Start();
                return;
            }
            if (mode == StringTable.GetString364())
            {
                var state = new StateExportHandler();
                state.Owner = host;
                state.Timer = new Timer { Interval = 5000 }; state.Timer.Tick += state.OnTimerTick; state.Timer.Start();
                return;
            }
            if (mode == StringTable.GetString365())
            {
                var terminal = new TerminalTestSequence();
                terminal.Owner = host;
                terminal.OutputPrefix = (Program.TestArgA ?? StringTable.GetString366()).Replace(StringTable.GetString164(), StringTable.GetString18());
                terminal.Timer = new Timer { Interval = 5000 }; terminal.Timer.Tick += terminal.OnTimerTick; terminal.Timer.Start();
                return;
            }
            if (mode == StringTable.GetString367())
            {
                var menuCapture = new MenuCaptureSequence();
                menuCapture.Owner = host;
                menuCapture.OutputPrefix = (Program.TestArgA ?? StringTable.GetString368()).Replace(StringTable.GetString164(), StringTable.GetString18());
                menuCapture.Step = 0;
                menuCapture.Timer = new Timer { Interval = 5000 }; menuCapture.Timer.Tick += menuCapture.OnTimerTick; menuCapture.Timer.Start();
                return;
            }
            if (mode == StringTable.GetString369())
            {
                var latency = new LatencyCheckSequence();
                latency.Owner = host;
                latency.OutputPrefix = (Program.TestArgA ?? StringTable.GetString370()).Replace(StringTable.GetString164(), StringTable.GetString18());
                latency.Log = new StringBuilder();
                latency.Counter = 0;
                // The listener is registered before the timer starts, so the counter includes
                // refreshes from the start.
                session.AddTokenRefreshedListener(latency.IncrementCounter);
                latency.Timer = new Timer { Interval = 5000 }; latency.Timer.Tick += latency.OnTimerTick; latency.Timer.Start();
                return;
            }
            if (mode == StringTable.GetString371())
            {
                var contextMenu = new ContextMenuSequence();
                contextMenu.Owner = host;
                contextMenu.Log = new StringBuilder();
                contextMenu.OutputPrefix = (Program.TestArgA ?? StringTable.GetString372()).Replace(StringTable.GetString164(), StringTable.GetString18());
                contextMenu.Timer = new Timer { Interval = 4000 };
                contextMenu.Step = 0;
                contextMenu.Timer.Tick += contextMenu.OnTimerTick; contextMenu.Timer.Start();
                return;
            }
            if (mode == StringTable.GetString373())
            {
                var benchmark = new BenchmarkSequence();
                benchmark.Owner = host;
                // Both flags get known values before ToggleSingleClickMode is called, so the
                // toggle starts from the same state on every run.
                settings.TekTikOnay = true;
                settings.TekTik = false;
                ToggleSingleClickMode();
                benchmark.Timer = new Timer { Interval = 3500 }; benchmark.Timer.Tick += benchmark.OnTimerTick; benchmark.Timer.Start();
                return;
            }
            if (mode == StringTable.GetString374())
            {
                var statusDump = new StatusDumpSequence();
                statusDump.Owner = host;
                statusDump.Timer = new Timer { Interval = 4000 }; statusDump.Timer.Tick += statusDump.OnTimerTick; statusDump.Timer.Start();
                return;
            }
            if (mode == StringTable.GetString375())
            {
                var shutdown = new ShutdownSequence();
                shutdown.Owner = host;
                // Drops one key from the standard order, stores it, rebuilds the strip and
                // reapplies visibility. It then shows a modeless order dialog for the standard
                // page only.
                var order = new List<string>(StandardToolKeys);
                order.Remove(StringTable.GetString240());
                settings.AracStdSira = order;
                RebuildToolStrip();
                ApplyToolbarVisibility();
                Setting[] pages = new Setting[] {
                    new Setting(StringTable.GetString53(), StandardToolKeys, LoadStandardToolOrder, SetStandardToolOrder),
                };
                shutdown.ReportForm = new PageOrderDialog(pages, ToolItemsByKey, ReapplyLayoutAndTheme);
                shutdown.ReportForm.Show(this);
                shutdown.Timer = new Timer { Interval = 1500 }; shutdown.Timer.Tick += shutdown.OnTimerTick; shutdown.Timer.Start();
                return;
            }
            if (mode == StringTable.GetString376())
            {
                var forced = new ForcedCloseSequence();
                forced.Owner = host;
                // An exception from opening the drop-down is logged, and the timer is still
                // started.
                try { DropDownButton.ShowDropDown(); }
                catch (Exception ex) { Program.LogException(ex); }
                forced.Timer = new Timer { Interval = 4000 }; forced.Timer.Tick += forced.OnTimerTick; forced.Timer.Start();
                return;
            }
            // Fallback: one mode string opens the history dialog. Every other unmatched mode opens
            // RecordDialog, on the Secondary tab for one string and on Primary otherwise.
            if (mode == StringTable.GetString377())
                host.Window = new HistoryDialog(session);
            else
                host.Window = new RecordDialog(session, mode == StringTable.GetString378() ? RecordDialog.TabKind.Secondary : RecordDialog.TabKind.Primary);
            host.Window.StartPosition = FormStartPosition.CenterScreen;
            host.Window.Show(this);
            // The window is shown modeless, so this timer can tick and let the host close it after
            // 1.8 seconds.
            host.CloseTimer = new Timer { Interval = 1800 }; host.CloseTimer.Tick += host.OnCloseTick; host.CloseTimer.Start();
        }
    }
}
