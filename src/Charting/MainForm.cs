/*
 * Builds and updates the toolbar's time-period menu, opens an instrument picker on a chart,
 * applies a picked instrument, locates a top-level window of the current process, captures window
 * images, and handles F10. The period menu and SetToolChecked both read settings.AracZamanSira,
 * falling back to DefaultTimeToolOrder when it is null; SetToolChecked writes a new list back and
 * rebuilds the strip. The four Start…Timer methods share one pattern. Each fills a context object
 * with an output folder and filters read from environment variables, registers named steps in
 * order, and then starts a 6000 ms WinForms timer whose Tick handler is on that object.
 */
#nullable disable

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ZalvaRa.Terminal;
using App;
using Resources;

namespace Charting
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Win32 enumeration of top-level windows. The callback runs once per window until it
        /// returns false; FindProcessWindowDetails relies on it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool EnumWindows(WindowEnumProc callback, IntPtr lParam);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int GetWindowThreadProcessId(IntPtr handle, out int processId);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr WindowFromPoint(Point point);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool IsWindowVisible(IntPtr handle);

        /// <summary>
        /// With CharSet.Unicode the buffer is filled with UTF-16 characters, and maxCount counts
        /// characters including the terminating null.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern int GetWindowText(IntPtr handle, StringBuilder text, int maxCount);

        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern int GetClassName(IntPtr handle, StringBuilder text, int maxCount);

        /// <summary>
        /// Fills a WindowRect with the window's screen coordinates.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr handle, out WindowRect rect);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr SendMessageW(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool GetUpdateRect(IntPtr hWnd, out UpdateRect rect, bool erase);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Fills items with one checkable entry per period code, then a separator, then the
        /// enable-all entry and the reset entry. All entries share one MenuSyncHandler, so each
        /// handler sees the whole collection.
        /// </summary>
        private void PopulateToolItems(ToolStripItemCollection items, ToolStripDropDown dropDown)
        {
            var sync = new MenuSyncHandler
            {
                MenuItems = items,
                Owner = this,
            };
            // Check marks come from the stored order, or from DefaultTimeToolOrder when nothing is stored,
            // read once while the menu is built.
            var enabled = new List<string>(this.settings.AracZamanSira ?? this.DefaultTimeToolOrder);
            foreach (var period in TimeFrames.AllPeriodCodes)
            {
                // Each toggle's key is the prefix string plus the period code. The same key form
                // is what SetToolChecked and the stored order use.
                var toggle = new MenuToggleHandler
                {
                    Menu = sync,
                    Key = StringTable.GetString20() + period,
                };
                // The visible text is the raw period code, a separator string, and the translated
                // label for that period.
                toggle.MenuItem = new ToolStripMenuItem(period + StringTable.GetString21() + Translations.Translate(TimeFrames.FormatPeriodLabel(period)))
                {
                    Name = StringTable.GetString22() + period,
                    Checked = enabled.Contains(toggle.Key),
                };
                // Each item's click is routed to its own toggle handler, which knows the key for
                // that period.
                toggle.MenuItem.Click += toggle.OnToggleMenuItem;
                sync.MenuItems.Add(toggle.MenuItem);
            }

            // The separator and the two command entries are added after the loop, so the period
            // entries always come first in the list.
            sync.MenuItems.Add(new ToolStripSeparator());

            sync.ParentMenu = new ToolStripMenuItem(Translations.Translate(StringTable.GetString23()))
            {
                Name = StringTable.GetString24()
            };
            // The enable-all entry's Click is wired to OnEnableAllMenus on the shared handler.
            sync.ParentMenu.Click += sync.OnEnableAllMenus;
            ToolStripMenuItem resetItem = new ToolStripMenuItem(Translations.Translate(StringTable.GetString25()))
            {
                Name = StringTable.GetString26()
            };
            resetItem.Click += sync.OnResetMenuChecks;

            sync.MenuItems.Add(sync.ParentMenu);
            sync.MenuItems.Add(resetItem);

            // A null dropDown is allowed; in that case no Closing handler is attached.
            if (dropDown != null)
            {
                dropDown.Closing += CancelItemClickClose;
            }
        }

        /// <summary>
        /// Adds or removes one key in the stored tool order. A newly checked key is placed among
        /// the other period keys according to its position in TimeFrames.AllPeriodCodes, not
        /// appended at the end.
        /// </summary>
        public void SetToolChecked(string key, bool isChecked)
        {
            // Works on a copy. The stored list is replaced only by the assignment below. When
            // nothing is stored yet, DefaultTimeToolOrder is the starting order, so the first change saves
            // a full list.
            var order = new List<string>(this.settings.AracZamanSira ?? this.DefaultTimeToolOrder);
            // Nothing changes when the requested state already matches. The strip is not rebuilt,
            // and settings are not written.
            if (isChecked == order.Contains(key))
                return;

            // List.Remove drops only the first occurrence of the key.
            if (!isChecked)
                order.Remove(key);
            else
            {
                // Drops the key's first two characters and looks up the rest among the period
                // codes. A code that is not found gives -1. A key shorter than two characters
                // makes Substring throw.
                var periodIndex = Array.IndexOf(TimeFrames.AllPeriodCodes, key.Substring(2));
                // Starts just after the anchor entry. If the anchor is absent, IndexOf returns -1,
                // so the position starts at 0, the head of the list.
                var position = order.IndexOf(StringTable.GetString27()) + 1;
                // Moves the position to just after the last prefixed entry whose period index is
                // lower than the new key's. Example with codes P0, P1, P2 and order [X, anchor,
                // P0, P2]: inserting P1 gives periodIndex 1. P0 has index 0, so position becomes
                // 3, and the result is [X, anchor, P0, P1, P2]. Prefixed entries with unknown
                // codes have index -1 and also push the position past them.
                for (var i = 0; i < order.Count; i++)
                    if (order[i].StartsWith(StringTable.GetString20()) && order[i] != StringTable.GetString27() && Array.IndexOf(TimeFrames.AllPeriodCodes, order[i].Substring(2)) < periodIndex)
                        position = i + 1;

                // The clamp keeps the insert index within 0..Count, as List.Insert requires.
                order.Insert(Math.Max(0, Math.Min(order.Count, position)), key);
            }

            // Assigning the new list is what makes the change stick. The strip is then rebuilt
            // from it before visibility is applied.
            this.settings.AracZamanSira = order;
            this.RebuildToolStrip();
            this.ApplyToolbarVisibility();
        }

        /// <summary>
        /// Each call returns a new list, so callers can change it without affecting the toolbar.
        /// </summary>
        public List<string> ToolItemNames()
        {
            // Keys are listed in TimeToolItems order, skipping items that fail
            // IsVisibleExpertItem.
            return TimeToolItems.Where(IsVisibleExpertItem).Select(GetItemKey).ToList();
        }

        /// <summary>
        /// Opens a SuggestBox for picking an instrument on the given chart. Any box already open is
        /// closed first, so only one is tracked in activeView.
        /// </summary>
        private void BeginPlacement(ChartPanel chart, char firstChar)
        {
            var handler = new ItemFocusHandler
            {
                Node = chart,
                Owner = this,
            };
            // A null chart returns before the existing box is closed, so a box that is already
            // open stays open.
            if (handler.Node == null) return;

            activeView?.Close();

            List<Instrument> instruments;
            // The copy is taken under the catalog's lock. The box gets its own List, and later
            // changes to SortedInstruments do not reach it.
            lock (itemCatalog.SyncRoot)
            {
                instruments = new List<Instrument>(itemCatalog.SortedInstruments);
            }

            // A space as the first character opens the box with the GetString18 text as its
            // initial input. Any other character is passed as the initial text.
            activeView = new SuggestBox(handler.Node, instruments, firstChar == ' ' ? StringTable.GetString18() : firstChar.ToString());
            // The picked instrument goes to handler.OnResolved, which holds the chart. Closing the
            // box calls ClearChildWindow.
            activeView.OnPicked += handler.OnResolved;
            activeView.Closed += ClearChildWindow;
        }

        public SuggestBox GetActiveTool()
        {
            return this.activeView;
        }

        /// <summary>
        /// Puts the instrument on the chart, restores its last stored volume, and re-applies the
        /// timeframe. It then saves the layout and repaints.
        /// </summary>
        public void ApplyStoredItem(ChartPanel chart, Instrument instrument)
        {
            // A null argument, or an instrument whose DefaultName matches the chart's current one,
            // returns without any change, save or repaint.
            if (chart == null ||
                instrument == null ||
                (chart.Instrument != null && chart.Instrument.DefaultName == instrument.DefaultName)) return;

            chart.Instrument = instrument;
            chart.Settings.Kod = instrument.DefaultName;
            // SonLot is keyed by DefaultName. When no volume is stored, the chart's current volume
            // is left as it is.
            if (settings.SonLot.TryGetValue(instrument.DefaultName, out var lot))
            {
                chart.SetVolume(lot);
            }

            // The timeframe is re-applied with the chart's existing Tf, so only the instrument
            // changes. The layout is saved afterwards so that it records the new Kod.
            this.ChangeChartTimeframe(chart, chart.Settings.Tf);
            SaveChartLayout();
            chart.Invalidate();
        }

        /// <summary>
        /// Same search as FindProcessWindowDetails, with the window handle discarded.
        /// </summary>
        private static string FindProcessWindow(out Rectangle bounds)
        {
            return FindProcessWindowDetails(out bounds, out _);
        }

        /// <summary>
        /// Enumerates top-level windows, letting ProcessWindowSearch.MatchWindow compare each
        /// against the current process id. The class name, bounds and handle it records are
        /// returned. They keep their initial null, Empty and Zero values unless MatchWindow sets
        /// them.
        /// </summary>
        private static string FindProcessWindowDetails(out Rectangle bounds, out IntPtr handle)
        {
            var search = new ProcessWindowSearch();

            search.Index = Process.GetCurrentProcess().Id;
            search.ClassName = null;
            search.Bounds = Rectangle.Empty;
            search.Handle = IntPtr.Zero;

            // The return value of EnumWindows is discarded, so a failed or stopped enumeration
            // looks the same as no match.
            _ = EnumWindows(search.MatchWindow, IntPtr.Zero);
            handle = search.Handle;
            bounds = search.Bounds;
            return search.ClassName;
        }

        private static string GetWindowTitle(IntPtr handle)
        {
            // The buffer holds 256 characters, so at most 255 title characters plus the null are
            // copied. Longer titles are cut off.
            var text = new StringBuilder(256);
            _ = GetWindowText(handle, text, 256);
            return text.ToString();
        }

        /// <summary>
        /// Sets up a CheckContext, registers its named scenarios in order, and starts a timer that
        /// drives them through OnTimerTick.
        /// </summary>
        private void StartStatusTimer()
        {
            Action<string, Func<Form>> addScenario;

            var checks = new CheckContext
            {
                Owner = this,
                OutputDirectory = Environment.GetEnvironmentVariable(StringTable.GetString28()),
            };

            // Falls back to the user's temp folder when the environment variable is unset or
            // empty.
            if (string.IsNullOrEmpty(checks.OutputDirectory))
            {
                checks.OutputDirectory = Path.GetTempPath();
            }
            // CreateDirectory does nothing if the folder already exists.
            Directory.CreateDirectory(checks.OutputDirectory);
            // An unset variable falls back to GetString18 before splitting. RemoveEmptyEntries
            // drops empty parts, so "a,,b" gives two filters.
            checks.TitleFilters = (Environment.GetEnvironmentVariable(StringTable.GetString29()) ?? StringTable.GetString18())
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            checks.Log = new StringBuilder();
            checks.Scenarios = new List<KeyValuePair<string, Func<Form>>>();
            addScenario = checks.AddScenario;
            checks.ActiveDialog = null;
            checks.Finish = checks.CloseDialog;
            checks.LogCheck = checks.LogResult;
            // These delegates hand the context access to MainForm's private helpers for walking
            // controls, getting the document, pumping messages and comparing colors.
            checks.FindListBoxes = FlattenControls;
            checks.CreateDriver = GetActiveDocument;
            checks.PrepareDriver = ExpressionEvaluator;
            checks.Wait = PumpMessagesFor;
            checks.ColorsMatch = ColorsNearlyEqual;
            checks.Culture = CultureInfo.InvariantCulture;
            checks.StartPoint = Point.Empty;
            checks.EndPoint = Point.Empty;

            addScenario(StringTable.GetString30(), checks.CheckGaugeScale);
            addScenario(StringTable.GetString31(), checks.CheckMeasureRelease);
            checks.GaugeSetting = null;
            addScenario(StringTable.GetString32(), checks.CheckContextMenu);
            addScenario(StringTable.GetString33(), checks.ApplyGaugeSetting);
            addScenario(StringTable.GetString34(), checks.CheckMenusAndDialog);
            addScenario(StringTable.GetString35(), ShowHelpPage);
            addScenario(StringTable.GetString36(), ResetToolbar);
            addScenario(StringTable.GetString37(), checks.MeasureLineEdges);
            checks.LastTarget = null;
            addScenario(StringTable.GetString38(), checks.CheckInputField);
            addScenario(StringTable.GetString39(), checks.CheckKeyboardSelection);
            addScenario(StringTable.GetString40(), checks.RestoreFocus);
            checks.BaselineValue = 0d;
            addScenario(StringTable.GetString41(), checks.CheckSliderDelta);
            addScenario(StringTable.GetString42(), checks.CheckSliderCentered);
            addScenario(StringTable.GetString43(), checks.CheckWheelZoom);
            addScenario(StringTable.GetString44(), checks.CheckZoomLevels);
            addScenario(StringTable.GetString45(), checks.ResetView);
            checks.TargetGaugeSetting = null;
            addScenario(StringTable.GetString46(), checks.CheckWindowCapture);
            addScenario(StringTable.GetString47(), checks.RemoveTargetGauge);
            checks.PrimaryObjectSetting = null;
            addScenario(StringTable.GetString48(), checks.CheckPriceLineLabel);
            addScenario(StringTable.GetString49(), checks.RemovePriceLine);
            checks.SecondaryObjectSetting = null;
            checks.ReadObjectValue = null;
            checks.IsHighlightColor = IsOrangeColor;

            // ReadObjectValue is assigned null above and then replaced here, so CountLinePixels is
            // its value once setup finishes.
            checks.ReadObjectValue = checks.CountLinePixels;
            addScenario(StringTable.GetString50(), checks.CheckFiboSettings);
            addScenario(StringTable.GetString51(), checks.CloseFiboSettings);
            addScenario(StringTable.GetString52(), checks.RemoveFiboObject);
            // Attempts and HostForm are set just before the timer starts, as the starting state
            // that OnTimerTick receives.
            checks.Attempts = -1;
            checks.HostForm = null;
            // Interval is in milliseconds, so the handler fires every 6 seconds. A WinForms timer
            // ticks on the UI thread.
            checks.PollTimer = new System.Windows.Forms.Timer
            {
                Interval = 6000,
            };
            // The Tick handler is attached before Start, so no tick can occur without it.
            checks.PollTimer.Tick += checks.OnTimerTick;
            checks.PollTimer.Start();
        }

        /// <summary>
        /// Builds a new context menu on each call and stores it in contextMenu, so GetContextMenu
        /// returns the most recently built one.
        /// </summary>
        private ContextMenuStrip BuildContextMenu()
        {
            var context = new ContextMenuContext
            {
                Owner = this,
                Menu = new ContextMenuStrip(),
            };
            // Each entry's check state comes from the matching settings flag when the menu is
            // built, and a click runs the given toggle method.
            Action<string, bool, Action> addItem = context.AddMenuItem;

            addItem(StringTable.GetString53(), settings.AracStandart, ToggleStandardTools);
            addItem(StringTable.GetString54(), settings.AracIslem, ToggleProcessTools);
            addItem(StringTable.GetString55(), settings.AracCizim, ToggleDrawingTools);
            addItem(StringTable.GetString56(), settings.AracZaman, ToggleTimeTools);

            var timeItem = new ToolStripMenuItem(Translations.Translate(StringTable.GetString57()))
            {
                Name = StringTable.GetString58(),
            };
            // The time submenu gets the same period entries as the toolbar. Its DropDown is passed
            // so that the Closing handler is attached to it.
            PopulateToolItems(timeItem.DropDownItems, timeItem.DropDown);
            context.Menu.Items.Add(timeItem);

            context.Menu.Items.Add(new ToolStripSeparator());

            // The refresh entry is added last, after the separator.
            context.Menu.Items.Add(new ToolStripMenuItem(Translations.Translate(StringTable.GetString59()), null, OnRefreshClicked2) { Name = StringTable.GetString60() });
            context.Menu.Closed += context.OnMenuClosed;
            // The field is assigned only after every item is added, so GetContextMenu never
            // returns a menu that is only partly built.
            contextMenu = context.Menu;
            return context.Menu;
        }

        public ContextMenuStrip GetContextMenu()
        {
            return this.contextMenu;
        }

        public ToolStrip GetToolStrip()
        {
            return this.toolStrip;
        }

        /// <summary>
        /// Returns the first toolbar item that NamedItemMatcher.IsVisibleNamedItem accepts for the
        /// given name, or null when none does.
        /// </summary>
        public ToolStripItem FindToolItem(string name)
        {
            var matcher = new NamedItemMatcher
            {
                ItemName = name,
            };
            return toolStrip.Items.Cast<ToolStripItem>().FirstOrDefault(matcher.IsVisibleNamedItem);
        }

        /// <summary>
        /// Sets up a CheckRunner in the same way as StartStatusTimer. It registers its steps in
        /// order and starts a 6-second timer whose ticks go to the runner's OnTimerTick.
        /// </summary>
        private void StartCaptureTimer()
        {
            Action<string, Func<Form>> addStep;

            var runner = new CheckRunner
            {
                Owner = this,
                OutputFolder = Environment.GetEnvironmentVariable(StringTable.GetString28()),
            };

            if (string.IsNullOrEmpty(runner.OutputFolder))
            {
                runner.OutputFolder = Path.GetTempPath();
            }
            Directory.CreateDirectory(runner.OutputFolder);
            // The filter list is built the same way as in StartStatusTimer: comma-separated, with
            // empty parts dropped.
            runner.Filters = (Environment.GetEnvironmentVariable(StringTable.GetString29()) ?? StringTable.GetString18())
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            runner.Log = new StringBuilder();
            runner.Pages = new List<KeyValuePair<string, Func<Form>>>();
            addStep = runner.AddStep;
            runner.CurrentForm = null;
            runner.OnComplete = runner.CloseDialog;
            runner.Report = runner.LogCheck;
            runner.FindControls = FlattenControlList;
            runner.CreateChart = GetSelectedDocument;
            runner.ChartUpdated = RefreshDocumentView;
            runner.OnProgress = WaitWithMessages;
            runner.Culture = CultureInfo.InvariantCulture;
            runner.ApplyView = runner.ClearLines;

            addStep(StringTable.GetString61(), runner.ResetAllCharts);
            addStep(StringTable.GetString62(), runner.TestAutoScroll);
            runner.LastLine = null;
            addStep(StringTable.GetString63(), runner.TestScrollRatio);
            addStep(StringTable.GetString64(), runner.TestScrollDisabled);
            addStep(StringTable.GetString65(), runner.ResetScrollRatio);
            // GetSubMenu is assigned between registrations and points to ShowContextMenuAt on this
            // form.
            runner.GetSubMenu = ShowContextMenuAt;
            addStep(StringTable.GetString66(), runner.CheckToolbarItems);
            addStep(StringTable.GetString67(), runner.CheckMenuDropdown);
            addStep(StringTable.GetString68(), runner.ResizeToMenuBar);
            runner.LastObject = null;
            runner.LastPoint = Point.Empty;
            addStep(StringTable.GetString69(), runner.CaptureScaleCheck);
            addStep(StringTable.GetString70(), runner.CheckPolylineShape);
            addStep(StringTable.GetString71(), runner.PrepareView);
            runner.FirstLine = null;
            addStep(StringTable.GetString72(), runner.CheckThreePointLine);
            addStep(StringTable.GetString73(), runner.CountObjectChanges);
            runner.SecondLine = null;
            addStep(StringTable.GetString74(), runner.RunDialogAdjustTest);
            addStep(StringTable.GetString75(), runner.RunDragCycleTest);
            addStep(StringTable.GetString76(), runner.ReloadView);
            runner.FindCrossings = runner.Calibration;
            addStep(StringTable.GetString77(), runner.CheckTextColors);
            addStep(StringTable.GetString78(), runner.ResetView);
            addStep(StringTable.GetString79(), runner.CheckControlLayout);
            addStep(StringTable.GetString80(), runner.AnalyzeBarPattern);
            addStep(StringTable.GetString81(), runner.CreateMarkerObject);
            addStep(StringTable.GetString82(), runner.ProcessChartOnly);
            // PageIndex starts at -1 and CurrentDialog at null as the runner's starting state
            // before the first tick.
            runner.PageIndex = -1;
            runner.CurrentDialog = null;
            runner.StepTimer = new System.Windows.Forms.Timer
            {
                Interval = 6000,
            };
            runner.StepTimer.Tick += runner.OnTimerTick;
            runner.StepTimer.Start();
        }

        /// <summary>
        /// Sets up an ActionContext, registers its steps, and starts a 6-second timer on
        /// OnStepTimerTick. Most steps go through RunStep (AddStep); four go through RunNamedStep
        /// with indexes 0 to 3.
        /// </summary>
        private void StartPresetTimer()
        {
            Action<int, string> runNamedStep;

            var context = new ActionContext
            {
                Owner = this,
                OutputFolder = Environment.GetEnvironmentVariable(StringTable.GetString28()),
            };

            if (string.IsNullOrEmpty(context.OutputFolder))
            {
                context.OutputFolder = Path.GetTempPath();
            }
            Directory.CreateDirectory(context.OutputFolder);
            context.Filters = (Environment.GetEnvironmentVariable(StringTable.GetString29()) ?? StringTable.GetString18())
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            context.Log = new StringBuilder();
            context.Steps = new List<KeyValuePair<string, Func<Form>>>();
            context.RunStep = context.AddStep;
            context.CurrentForm = null;
            context.OnComplete = context.CloseDialog;
            context.LogEntry = context.ReportResult;
            context.FindControls = FlattenControlSet;
            context.PatternObject = null;

            // ScanPatternObject is registered before the four indexed steps, so it precedes them
            // in the step list.
            context.RunStep(StringTable.GetString83(), context.ScanPatternObject);
            runNamedStep = context.RunNamedStep;
            // Each call passes an index and a name to RunNamedStep; the indexes run 0, 1, 2 and 3
            // in order.
            runNamedStep(0, StringTable.GetString84());
            runNamedStep(1, StringTable.GetString85());
            runNamedStep(2, StringTable.GetString86());
            runNamedStep(3, StringTable.GetString87());
            context.RunStep(StringTable.GetString88(), context.ShowStepDialog);
            context.RunStep(StringTable.GetString89(), context.ConfirmDialog);
            context.RunStep(StringTable.GetString90(), context.TestObjectSerialization);
            context.RunStep(StringTable.GetString91(), context.CheckCursorBehavior);
            context.RunStep(StringTable.GetString92(), RedrawDocument);
            context.AuxObject = null;
            context.SavedPalette = null;
            context.RunStep(StringTable.GetString93(), context.ApplyColorScheme);
            context.RunStep(StringTable.GetString94(), context.CheckTextColor);
            context.RunStep(StringTable.GetString95(), context.CheckColorRestore);
            context.RunStep(StringTable.GetString96(), context.VerifyCheckBoxes);
            context.RunStep(StringTable.GetString97(), context.ConfirmTextColor);
            context.RunStep(StringTable.GetString98(), context.ShowIndicatorDialog);
            context.RunStep(StringTable.GetString99(), context.Finish);
            context.Context = null;
            context.MainDialog = null;
            context.SaveDropDownImage = context.SaveDropDownBitmap;
            context.RunStep(StringTable.GetString100(), context.OpenFirstGauge);
            context.RunStep(StringTable.GetString101(), context.ClickFirstGauge);
            context.RunStep(StringTable.GetString102(), context.ReadListItems);
            context.RunStep(StringTable.GetString103(), context.CloseAndCompare);
            context.RunStep(StringTable.GetString104(), context.OpenOptionsPopup);
            context.RunStep(StringTable.GetString105(), context.InvokeCallback);
            context.FirstGauge = null;
            context.SecondGauge = null;
            context.RunStep(StringTable.GetString106(), context.CheckGaugeTexts);
            context.RunStep(StringTable.GetString107(), context.CaptureContextMenu);
            context.RunStep(StringTable.GetString108(), context.SelectSettingsTab);
            context.RunStep(StringTable.GetString109(), context.CloseAndVerify);
            context.RunStep(StringTable.GetString110(), context.ResetGauges);
            context.RunStep(StringTable.GetString111(), context.ValidateTree);
            // DropDownSelected is set to the Automation member before the toolbar steps are
            // registered.
            context.DropDownSelected = context.Automation;
            context.RunStep(StringTable.GetString112(), context.ValidateToolbar);
            context.RunStep(StringTable.GetString113(), context.ClickFirstMenuItem);
            context.RunStep(StringTable.GetString114(), context.ReadToolStripItems);
            context.RunStep(StringTable.GetString115(), context.OpenSettingsDialog);
            context.RunStep(StringTable.GetString116(), context.InvokeCompletion);
            context.RunStep(StringTable.GetString117(), context.ExportSettingsReport);
            // Counter starts at -1 and CurrentForm2 at null, the state handed to OnStepTimerTick.
            context.Counter = -1;
            context.CurrentForm2 = null;
            context.StepTimer = new System.Windows.Forms.Timer
            {
                Interval = 6000,
            };
            context.StepTimer.Tick += context.OnStepTimerTick;
            context.StepTimer.Start();
        }

        /// <summary>
        /// Sets up a PresetTimerSetup with menu paths, a reflected Control method and key handlers.
        /// It then registers its steps and starts a 6-second timer on OnTimerTick.
        /// </summary>
        private void StartHotkeyTimer()
        {
            Action<string, Func<Form>> registerStep;

            var setup = new PresetTimerSetup
            {
                Owner = this,
                OutputDirectory = Environment.GetEnvironmentVariable(StringTable.GetString28()),
            };

            if (string.IsNullOrEmpty(setup.OutputDirectory))
            {
                setup.OutputDirectory = Path.GetTempPath();
            }
            Directory.CreateDirectory(setup.OutputDirectory);
            setup.Filters = (Environment.GetEnvironmentVariable(StringTable.GetString29()) ?? StringTable.GetString18())
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            setup.Log = new StringBuilder();
            setup.Steps = new List<KeyValuePair<string, Func<Form>>>();
            registerStep = setup.RegisterStep;
            setup.LogEntry = setup.LogResult;
            setup.DropDownCapture = setup.CaptureDropDown;
            // A jagged array of five string paths with 5, 5, 6, 4 and 14 entries. Each inner array
            // has its own length, so consumers must not assume one fixed size.
            setup.MenuPaths = new string[][]
            {
                new[] { StringTable.GetString118(), StringTable.GetString119(), StringTable.GetString120(), StringTable.GetString121(), StringTable.GetString122() },
                new[] { StringTable.GetString123(), StringTable.GetString124(), StringTable.GetString125(), StringTable.GetString126(), StringTable.GetString127() },
                new[] { StringTable.GetString128(), StringTable.GetString129(), StringTable.GetString130(), StringTable.GetString131(), StringTable.GetString132(), StringTable.GetString133() },
                new[] { StringTable.GetString134(), StringTable.GetString135(), StringTable.GetString136(), StringTable.GetString137() },
                new[] { StringTable.GetString138(), StringTable.GetString139(), StringTable.GetString140(), StringTable.GetString141(), StringTable.GetString142(), StringTable.GetString143(),
                    StringTable.GetString144(), StringTable.GetString145(), StringTable.GetString146(), StringTable.GetString147(), StringTable.GetString148(), StringTable.GetString149(), StringTable.GetString150(), StringTable.GetString151() },
            };
            setup.FindItem = FindToolItem2;

            registerStep(StringTable.GetString152(), setup.RunMenuItemSweep);
            registerStep(StringTable.GetString153(), setup.CheckMainMenu);
            registerStep(StringTable.GetString154(), setup.CheckToolbarOrdering);
            registerStep(StringTable.GetString155(), setup.TestLineDrawing);
            setup.ActiveEditor = null;
            setup.TempFilePath = null;
            // Looks up a non-public instance method of Control by name through reflection.
            // GetMethod returns null when no such method exists.
            setup.Method = typeof(Control).GetMethod(StringTable.GetString156(), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            setup.KeyHandler = setup.SendKeyMessage;
            setup.GetMatchCount = setup.GetCurrentLine;
            registerStep(StringTable.GetString157(), setup.TestFindDialog);
            registerStep(StringTable.GetString158(), setup.TestFindNext);
            registerStep(StringTable.GetString159(), setup.TestFindOptions);
            registerStep(StringTable.GetString160(), setup.Cleanup);
            setup.Values = null;
            registerStep(StringTable.GetString161(), setup.CapturePage);
            registerStep(StringTable.GetString162(), setup.CaptureFontSample);
            registerStep(StringTable.GetString163(), setup.RestoreSettings);
            // StepIndex starts at -1 and CurrentForm at null before the timer starts.
            setup.StepIndex = -1;
            setup.CurrentForm = null;
            setup.StepTimer = new System.Windows.Forms.Timer
            {
                Interval = 6000,
            };
            setup.StepTimer.Tick += setup.OnTimerTick;
            setup.StepTimer.Start();
        }

        /// <summary>
        /// Saves one image covering this form and, when visible, the editor window, named from the
        /// given name plus a fixed suffix.
        /// </summary>
        private void SaveScreenshot(string name, CodeEditor document)
        {
            string directory = Environment.GetEnvironmentVariable(StringTable.GetString28());
            // When the output variable is unset or empty, nothing is captured. Unlike the timer
            // setups, there is no fallback to the temp folder here.
            if (string.IsNullOrEmpty(directory))
                return;

            Form editorWindow = document.FindWindow();
            Rectangle bounds = Bounds;
            if (editorWindow != null && editorWindow.Visible)
            {
                // The capture area is the smallest rectangle that holds both windows, so any space
                // between them is included.
                bounds = Rectangle.Union(bounds, editorWindow.Bounds);
            }

            // The handle list matches the bounds: the form always, and the editor only when it is
            // visible.
            List<IntPtr> handles = new List<IntPtr>
                {
                    Handle
                };

            if (editorWindow != null && editorWindow.Visible)
            {
                handles.Add(editorWindow.Handle);
            }

            Program.SaveWindowsImage(bounds, Path.Combine(directory, name + StringTable.GetString164()), handles.ToArray());
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // keyData includes modifier bits, so only plain F10 matches; Shift+F10 or Ctrl+F10
            // goes to the base handler.
            if (keyData == Keys.F10)
            {
                ToggleSymbolWindow();
                // Returning true marks the key as handled, so base processing never sees F10.
                return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }
    }
}
