/*
 * Sets up the main form's market-watch area and two timer-driven jobs. StartExportJob and
 * StartRefreshTimers each give a helper object an output folder, a log and a queue of actions,
 * then start only a delay timer; the queued actions are run by the helpers' tick handlers, not by
 * these methods. BuildToolbarAndLists creates the shared icon list, the symbol list and its
 * context menu, a detail list, a quote grid and a chart, and adds all four as pages of Workspace.
 * ToggleSymbolWindow and CreateHelpMenu supply the quote monitor window and the sets submenu used
 * from that context menu.
 */
namespace Charting {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;
    using App;
    using App.Hosting;
    using Resources;

    public partial class MainForm : Form {
        /// <summary>
        /// Schedules an export job as a queue of 16 actions: four ExportStep pairs (Run then
        /// Close), four actions starting with OpenCurrent, then two AddStep pairs. Only writing the
        /// start-up log happens synchronously.
        /// </summary>
        private void StartExportJob() {
            var exporter = new Exporter();
            exporter.Owner = this;
            // Program.TestArgA, when set, replaces the default folder string, and either value
            // then has one substring replaced. The log file name is later concatenated onto this
            // string directly, with no separator inserted.
            exporter.OutputFolder = (Program.TestArgA ?? StringTable.GetString747()).Replace(StringTable.GetString164(), StringTable.GetString18());
            exporter.Log = new StringBuilder();
            _ = exporter.Log.AppendLine(StringTable.GetString748() + DateTime.Now.ToString(StringTable.GetString19()));
            // A failed log write is only shown in a message box; the method carries on and the job
            // is still queued and scheduled.
            try {
                File.WriteAllText(exporter.OutputFolder + StringTable.GetString749(), exporter.Log.ToString());
            } catch (Exception h) {
                _ = MessageBox.Show(h.Message);
            }
            exporter.Lookup = this.FindInstrumentByName;
            // Each of these four names gets a Run/Close pair; the second and third names are used
            // again below for the AddStep pairs.
            var dosyalar = new string[] { StringTable.GetString750(), StringTable.GetString751(), StringTable.GetString752(), StringTable.GetString604() };
            exporter.Queue = new Queue<Action>();
            // The Exporter starts with no Current item and a zero Counter, and Closer points at
            // its own ExportItem method.
            exporter.Current = null;
            exporter.Counter = 0;
            exporter.Closer = exporter.ExportItem;
            foreach (var ev in dosyalar) {
                var step = new ExportStep();
                step.Exporter = exporter;
                step.Name = ev;
                // Run and Close are enqueued back to back, so in the queue each step's Close comes
                // straight after its Run, before the next name's Run.
                exporter.Queue.Enqueue(step.Run);
                exporter.Queue.Enqueue(step.Close);
            }
            var input = new InputSimulator();
            input.Exporter = exporter;
            input.Input = null;
            // OpenCurrent is queued ahead of the three input actions, which all belong to the one
            // InputSimulator whose Input starts as null.
            exporter.Queue.Enqueue(exporter.OpenCurrent);
            exporter.Queue.Enqueue(input.EnterText);
            exporter.Queue.Enqueue(input.PressKey);
            exporter.Queue.Enqueue(input.CloseWithValue);
            foreach (var hs in new[] { StringTable.GetString751(), StringTable.GetString752() }) {
                var ekle = new AddStep();
                ekle.Exporter = exporter;
                ekle.Name = hs;
                exporter.Queue.Enqueue(ekle.Run);
                exporter.Queue.Enqueue(ekle.Close);
            }
            // Timer is created stopped with its Tick handler attached. Only Delay is started, so
            // the first handler to run is OnDelayElapsed, about 5 seconds later.
            exporter.Timer = new Timer { Interval = 1800 };
            exporter.Timer.Tick += exporter.OnTimerTick;
            exporter.Delay = new Timer { Interval = 5000 };
            exporter.Delay.Tick += exporter.OnDelayElapsed;
            exporter.Delay.Start();
        }

        /// <summary>
        /// Same pattern as StartExportJob, for a DiagnosticsRunner. Seven actions are queued in the
        /// order shown, OnResult and OnDone point at the runner's own AppendResult and WriteLog,
        /// and Names and Parameters start as null. QueueTimer (1500 ms) is left stopped with
        /// OnQueueTick attached, and only the 6000 ms DelayTimer is started.
        /// </summary>
        private void StartRefreshTimers() {
            var runner = new DiagnosticsRunner();
            runner.Owner = this;
            runner.OutputFolder = (Program.TestArgA ?? StringTable.GetString753()).Replace(StringTable.GetString164(), StringTable.GetString18());
            runner.Log = new StringBuilder();
            runner.OnResult = runner.AppendResult;
            runner.OnDone = runner.WriteLog;
            runner.PendingActions = new Queue<Action>();
            runner.Names = null;
            runner.Parameters = null;
            runner.PendingActions.Enqueue(runner.RunLayoutChecks);
            runner.PendingActions.Enqueue(runner.CaptureDropDown);
            runner.PendingActions.Enqueue(runner.RestoreSnapshot);
            runner.PendingActions.Enqueue(runner.BackupSortOrder);
            runner.PendingActions.Enqueue(runner.VerifyVisibleItems);
            runner.PendingActions.Enqueue(runner.CheckColumnOrder);
            runner.PendingActions.Enqueue(runner.ReorderAndVerify);
            runner.QueueTimer = new Timer { Interval = 1500 };
            runner.QueueTimer.Tick += runner.OnQueueTick;
            runner.DelayTimer = new Timer { Interval = 6000 };
            runner.DelayTimer.Tick += runner.OnPauseTick;
            runner.DelayTimer.Start();
        }

        /// <summary>
        /// Read from ThemeManager.currentTheme on every access instead of being cached, so the next
        /// caller after a theme switch gets the new colour.
        /// </summary>
        private static Color RisingColor {
            get {
                return ThemeManager.currentTheme.RisingPrice;
            }
        }

        /// <summary>
        /// The falling-price colour uses the same per-access lookup.
        /// </summary>
        private static Color FallingColor {
            get {
                return ThemeManager.currentTheme.FallingPrice;
            }
        }

        /// <summary>
        /// Builds the four workspace pages. The ImageList comes first because both lists use it as
        /// SmallImageList. The symbol pane's context menu is assembled as a flat list, some of its
        /// items are marked, and then it is passed to SortableListView.BuildContextMenu before
        /// InitializeListView runs.
        /// </summary>
        private void BuildToolbarAndLists() {
            var toggle = new ViewToggleHandler();
            toggle.Owner = this;
            this.iconList = new ImageList {
                ImageSize = new Size(16, 16), ColorDepth = ColorDepth.Depth32Bit
            };
            // Each image is stored under the key it was loaded by, so items can refer to an icon
            // by that name: 16 keys, 16x16 pixels, 32-bit colour.
            foreach (var resTad in new[] {
                         StringTable.GetString754(), StringTable.GetString755(), StringTable.GetString410(), StringTable.GetString324(),
                         StringTable.GetString409(), StringTable.GetString320(), StringTable.GetString756(), StringTable.GetString757(),
                         StringTable.GetString758(), StringTable.GetString309(), StringTable.GetString759(), StringTable.GetString760(),
                         StringTable.GetString761(), StringTable.GetString371(), StringTable.GetString762(), StringTable.GetString763(),
                     }) {
                this.iconList.Images.Add(resTad, (Image)IconFactory.GetIcon(resTad));
            }
            // Eight columns, four of them created hidden; the widths saved in settings.MwSutunlar
            // are passed to SetColumnWidths after the pane is built.
            this.PrimaryPane = ReportGrid.Build(StringTable.GetString764(), new ColumnSpec[] {
                ColumnSpec.Create(StringTable.GetString0(), 150), ColumnSpec.CreateRightAligned(StringTable.GetString1(), 75),
                ColumnSpec.CreateRightAligned(StringTable.GetString2(), 75), ColumnSpec.CreateRightAlignedHidden(StringTable.GetString3(), 55),
                ColumnSpec.CreateRightAlignedHidden(StringTable.GetString765(), 75), ColumnSpec.CreateRightAlignedHidden(StringTable.GetString766(), 75),
                ColumnSpec.CreateRightAligned(StringTable.GetString4(), 90),
                ColumnSpec.CreateRightAlignedHidden(StringTable.GetString767(), 90),
            });
            this.PrimaryPane.SmallImageList = this.iconList;
            this.PrimaryPane.Sortable = false;
            this.PrimaryPane.MultiSelect = true;
            this.PrimaryPane.SetColumnWidths(this.settings.MwSutunlar);
            this.PrimaryPane.SelectedIndexChanged += this.OnSelectedItemChanged;
            this.PrimaryPane.DoubleClick += this.OnItemDoubleClick;
            this.PrimaryPane.KeyDown += this.OnDeleteKeyPressed;
            var ctxItems = new List<ToolStripItem>();
            ctxItems.Add(CreateMenuItem(StringTable.GetString221(), Keys.None, this.OnNewOrderClick));
            ctxItems.Add(CreateMenuItem(StringTable.GetString768(), Keys.None, this.OnOpenChartClick));
            ctxItems.Add(CreateMenuItem(StringTable.GetString769(), Keys.None, this.OnSwitchToViewThree));
            // Passing null gives this entry its shortcut text but no click handler.
            ctxItems.Add(CreateMenuItemWithShortcutText(StringTable.GetString216(), StringTable.GetString537(), null));
            ctxItems.Add(CreateMenuItem(StringTable.GetString770(), Keys.None, this.OnSpecificationClick));
            ctxItems.Add(CreateMenuItemWithShortcutText(StringTable.GetString5(), StringTable.GetString771(), this.OnToggleQuoteMonitorClick));
            ctxItems.Add(CreateSeparator());
            ctxItems.Add(CreateMenuItemWithShortcutText(StringTable.GetString772(), StringTable.GetString543(), this.OnHideSymbolClick));
            ctxItems.Add(CreateMenuItem(StringTable.GetString773(), Keys.None, this.OnHideUnusedSymbolsClick));
            ctxItems.Add(CreateMenuItem(StringTable.GetString774(), Keys.None, this.OnClearHiddenSymbols));
            ctxItems.Add(CreateMenuItemWithShortcutText(StringTable.GetString214(), StringTable.GetString775(), this.OnSymbolsClick));
            // The filter submenu starts empty and is filled below with three label/filter pairs, a
            // separator and then a clear-search item.
            var mi = CreateSubmenu(StringTable.GetString776(), new ToolStripItem[0]);
            {
                foreach (var sc in new[] {
                             new[] { StringTable.GetString0(), StringTable.GetString777() },
                             new[] { StringTable.GetString778(), StringTable.GetString779() },
                             new[] { StringTable.GetString780(), StringTable.GetString781() },
                         }) {
                    // Each entry gets its own handler that holds that entry's filter text, and all
                    // of them share the one ViewToggleHandler. Only the label sc[0] is translated;
                    // the filter text sc[1] is passed unchanged.
                    var filtre = new FilterApplyHandler();
                    filtre.Toggle = toggle;
                    filtre.FilterText = sc[1];
                    var mimItem2 = new ToolStripMenuItem(Translations.Translate(sc[0]));
                    {
                        mimItem2.Click += filtre.OnApplyFilter;
                        _ = mi.DropDownItems.Add(mimItem2);
                    }
                }
                _ = mi.DropDownItems.Add(CreateSeparator());
                {
                    var mimItem1 = new ToolStripMenuItem(Translations.Translate(StringTable.GetString25()));
                    {
                        mimItem1.Click += this.OnSearchCleared;
                        _ = mi.DropDownItems.Add(mimItem1);
                    }
                }
            }
            mi.Tag = true;
            // The sets submenu from CreateHelpMenu is added before the filter submenu, so in the
            // menu it appears above the filter submenu even though it is built after it.
            ctxItems.Add(this.CreateHelpMenu());
            ctxItems.Add(mi);
            ctxItems.Add(CreateMenuItem(StringTable.GetString782(), Keys.None, this.OnExportQuotesClick));
            ctxItems.Add(CreateSeparator());
            // The toggle item is stored on the ViewToggleHandler, so the same menu item can be
            // reached through the toggle and through every filter handler that holds it.
            toggle.ToggleMenuItem = new ToolStripMenuItem(Translations.Translate(StringTable.GetString783()));
            toggle.ToggleMenuItem.Click += toggle.OnToggleClick;
            ctxItems.Add(toggle.ToggleMenuItem);
            // Marks top-level menu items by comparing their displayed Text with translated
            // strings. Separators fail the type test, submenu children are not visited, and an
            // item is marked only when its Text equals the translation exactly.
            foreach (var it in ctxItems) {
                if (it is ToolStripMenuItem t) {
                    var ttS = t.Text;
                    if (ttS == Translations.Translate(StringTable.GetString221()) || ttS == Translations.Translate(StringTable.GetString5()) ||
                        ttS == Translations.Translate(StringTable.GetString214()) || ttS == Translations.Translate(StringTable.GetString784()) ||
                        ttS == Translations.Translate(StringTable.GetString776()) || ttS == Translations.Translate(StringTable.GetString782()) ||
                        ttS == Translations.Translate(StringTable.GetString783())) {
                        t.AccessibleDescription = StringTable.GetString785();
                    }
                }
            }
            // The finished list becomes the pane's context menu in the order the items were added.
            this.PrimaryPane.ContextMenuStrip = SortableListView.BuildContextMenu((SortableListView)this.PrimaryPane, ctxItems.ToArray());
            this.InitializeListView();
            this.detailList = ReportGrid.Build(StringTable.GetString786(), new ColumnSpec[] {
                ColumnSpec.Create(StringTable.GetString497(), 240),
                ColumnSpec.CreateRightAligned(StringTable.GetString715(), 150),
            });
            // The detail list has no header row, and unlike the symbol pane its context menu gets
            // no extra items because null is passed.
            this.detailList.HeaderStyle = ColumnHeaderStyle.None;
            this.detailList.SmallImageList = this.iconList;
            this.detailList.Sortable = false;
            this.detailList.ContextMenuStrip = SortableListView.BuildContextMenu((SortableListView)this.detailList, null);
            this.quoteGrid = new QuoteGrid();
            // The grid pulls its records and values through these delegates and reports selection
            // and trade requests back to methods of this form.
            this.quoteGrid.ItemsProvider = this.GetAllRecords;
            this.quoteGrid.ItemSelected += this.SelectRecord;
            this.quoteGrid.TradeRequested += this.OpenRecordAt;
            this.quoteGrid.ValueProvider = this.GetRecordWeight;
            this.quoteGrid.IsDarkTheme = this.IsTekTikEnabled;
            this.InfoView = new PriceChart();
            this.Workspace = new TabbedPanel {
                Dock = DockStyle.Fill,
            };
            this.Workspace.AddPage(Translations.Translate(StringTable.GetString214()), this.PrimaryPane);
            this.Workspace.AddPage(Translations.Translate(StringTable.GetString787()), this.detailList);
            this.Workspace.AddPage(Translations.Translate(StringTable.GetString54()), this.quoteGrid);
            this.Workspace.AddPage(Translations.Translate(StringTable.GetString788()), this.InfoView);
            // Tab indices passed to SwitchMainTab follow the AddPage order: 0 PrimaryPane, 1
            // detailList, 2 quoteGrid, 3 InfoView.
            this.Workspace.AddTabSelectedHandler(this.SwitchMainTab);
        }

        /// <summary>
        /// An open window is closed and its reference cleared. If there is no window, or the old
        /// one is already disposed, a new one is created with settings and the GetSortedSymbols
        /// delegate and shown as owned by this form.
        /// </summary>
        private void ToggleSymbolWindow() {
            if (this.QuoteMonitor != null && !this.QuoteMonitor.IsDisposed) {
                this.QuoteMonitor.Close();
                this.QuoteMonitor = null;
                return;
            }
            this.QuoteMonitor = new QuoteMonitorForm(this.settings, this.GetSortedSymbols);
            this.QuoteMonitor.Show(this);
        }

        /// <summary>
        /// Builds the sets submenu with one disabled placeholder item. The builder holds Owner and
        /// the menu, and its OnDropDownOpening handler runs each time the submenu opens.
        /// </summary>
        private ToolStripMenuItem CreateHelpMenu() {
            var builder = new SetsMenuBuilder();
            builder.Owner = this;
            builder.SetsMenu = CreateSubmenu(StringTable.GetString784(), new ToolStripItem[0]);
            _ = builder.SetsMenu.DropDownItems.Add(new ToolStripMenuItem(StringTable.GetString789()) {
                Enabled = false,
            });
            builder.SetsMenu.DropDownOpening += builder.OnDropDownOpening;
            return builder.SetsMenu;
        }
    }
}
