/*
 * Builds the main window's whole user interface in one pass: the menu bar, the tool strip, the
 * status strip, and two nested split containers holding the side panels. A single MenuHandlers
 * instance is shared by menu items, drop-down buttons, period selectors and factory delegates, so
 * closures created here reach the same object later. Tool strip buttons are grouped by calling
 * SaveToolItemOrder with a key list and an item array; the resulting ButtonsByKey entries are read
 * only after the matching call. Everything is added while layout is suspended, and toolbar
 * visibility, command registration and timer handlers are applied after layout resumes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using App;
using Resources;

namespace Charting {
    public partial class MainForm : Form {
		/// <summary>
		/// Each call makes new controls and appends to trackedMenuItems, ExtraToolItems and
		/// DefaultTimeToolOrder without clearing them first.
		/// </summary>
		private void BuildMainLayout() {
			var menuHandlers = new MenuHandlers();
			// The owner is set before any handler is attached, so every MenuHandlers callback
			// wired below can reach this form.
			menuHandlers.owner = this;
			// Paired with ResumeLayout near the end, so the many Controls.Add calls below trigger
			// one layout pass instead of one per control.
			this.SuspendLayout();
			this.MenuBar = new MenuStrip {
				RenderMode = ToolStripRenderMode.System,
				Padding = new Padding(2,1,0,1)
			};
			// The Bitmap(Image, int, int) constructor resizes the logo to 16x16, and
			// ImageScaling.None keeps the menu from scaling it again.
			var logoItem = new ToolStripMenuItem {
				Image = new Bitmap(this.Branding.GetLogo(), 16, 16),
				ImageScaling = ToolStripItemImageScaling.None,
				DisplayStyle = ToolStripItemDisplayStyle.Image,
				Enabled = true
			};
			logoItem.Click+=(s, e) => this.ShowAboutDialog();
			// The quick submenu starts with no items; PrepareDropDown adds a disabled placeholder
			// and refills it each time it opens.
			var quickMenu = CreateSubmenu(StringTable.GetString176(), new ToolStripItem[0]);
			this.PrepareDropDown(quickMenu);
			var trackedItem = CreateMenuItem(StringTable.GetString177(), Keys.None, (s, e) => this.RenameChart());
			this.trackedMenuItems.Add(trackedItem);
			var beItem = CreateMenuItem(StringTable.GetString178(), Keys.None, (s, e) => this.PickGraphicFromList());
			// Item order here is display order. Shortcut keys combine modifier flags with a key,
			// so Keys.D|Keys.Shift|Keys.Control is Ctrl+Shift+D.
			var fileSubmenu = CreateSubmenu(StringTable.GetString179(), new ToolStripItem[] { quickMenu, this.BuildEmptyMenu(), trackedItem, beItem, this.BuildSettingsMenu(), CreateMenuItem(StringTable.GetString12(), Keys.F4|Keys.Control, this.OnActiveDocumentAction), CreateMenuItem(StringTable.GetString180(), Keys.S|Keys.Control, (s, e) => this.SaveChartCsvFile()), CreateMenuItem(StringTable.GetString181(), Keys.None, (s, e) => this.SaveChartImage()), CreateMenuItem(StringTable.GetString182(), Keys.None, (s, e) => this.CheckForUpdates()), CreateSeparator(), CreateMenuItem(StringTable.GetString183(), Keys.D|Keys.Shift|Keys.Control, this.OnShowDetails), CreateSeparator(), CreateMenuItemWithShortcutText(StringTable.GetString184(), StringTable.GetString185(), null), CreateMenuItem(StringTable.GetString186(), Keys.None, null), CreateMenuItem(StringTable.GetString187(), Keys.None, null), CreateSeparator(), CreateMenuItem(StringTable.GetString188(), Keys.None, (s, e) => this.RefreshView()), CreateMenuItem(StringTable.GetString189(), Keys.None, (s, e) => this.ShowImportDialog()), CreateMenuItem(StringTable.GetString190(), Keys.None, (s, e) => this.ShowCatalogDialog()), CreateSeparator(), CreateMenuItem(StringTable.GetString191(), Keys.None, (s, e) => this.Close()) });
			var panelsSubmenu = CreateSubmenu(StringTable.GetString192(), new ToolStripItem[] { CreateMenuItem(StringTable.GetString193(), Keys.None, (s, e) => this.ApplyModeFirst()), CreateMenuItem(StringTable.GetString194(), Keys.None, (s, e) => this.ApplyModeSecond()), CreateSeparator(), CreateMenuItem(StringTable.GetString195(), Keys.None, (s, e) => this.ApplyModeThird()) });
			// Each language item is checked when Translator.CurrentLanguage equals its code, and
			// its Click passes that same code to ChangeLanguage, so the string ids 197, 199 and
			// 201 must stay paired with their items. The checks are set only here, when the menu
			// is built.
			var firstLanguageItem = new ToolStripMenuItem(StringTable.GetString196()) {
				Checked = Translator.CurrentLanguage == StringTable.GetString197(),
			};
			var secondLanguageItem = new ToolStripMenuItem(StringTable.GetString198()) {
				Checked = Translator.CurrentLanguage == StringTable.GetString199()
			};
			var thirdLanguageItem = new ToolStripMenuItem(StringTable.GetString200()) {
				Checked = Translator.CurrentLanguage == StringTable.GetString201()
			};
			firstLanguageItem.Click += (s, e) => this.ChangeLanguage(StringTable.GetString197());
			secondLanguageItem.Click += (s, e) => this.ChangeLanguage(StringTable.GetString199());
			thirdLanguageItem.Click += (s, e) => this.ChangeLanguage(StringTable.GetString201());
			// The three theme items live on menuHandlers, not on the form, so its theme delegates
			// can reach them.
			menuHandlers.primaryThemeItem = new ToolStripMenuItem(Translations.Translate(StringTable.GetString202()));
			menuHandlers.secondaryThemeItem = new ToolStripMenuItem(Translations.Translate(StringTable.GetString203()));
			menuHandlers.tertiaryThemeItem = new ToolStripMenuItem(Translations.Translate(StringTable.GetString204()));
			menuHandlers.themeChanged = menuHandlers.UpdateThemeChecks;
			menuHandlers.themeSelected = menuHandlers.ApplyTheme;
			menuHandlers.primaryThemeItem.Click+=menuHandlers.OnPrimaryThemeClick;
			menuHandlers.secondaryThemeItem.Click+=menuHandlers.OnSecondaryThemeClick;
			menuHandlers.tertiaryThemeItem.Click+=menuHandlers.OnTertiaryThemeClick;
			// Runs once, after all three theme items exist and are wired, to set the initial
			// checks.
			menuHandlers.themeChanged();
			// These four toggle items take their initial Checked state from the settings flags
			// AracStandart, AracCizim, AracZaman and AracIslem. Unlike the language items, they
			// are kept in form properties.
			this.HelpMenu = new ToolStripMenuItem(Translations.Translate(StringTable.GetString53())) { Checked = this.settings.AracStandart };
			this.HelpMenu.Click+=(s, e) => this.ToggleStandardTools();
			this.OrdersMenu = new ToolStripMenuItem(Translations.Translate(StringTable.GetString55())) { Checked = this.settings.AracCizim };
			this.OrdersMenu.Click+=(s, e) => this.ToggleDrawingTools();
			this.ChartMenu = new ToolStripMenuItem(Translations.Translate(StringTable.GetString56())) { Checked = this.settings.AracZaman };
			this.ChartMenu.Click+=(s, e) => this.ToggleTimeTools();
			this.AccountMenu = new ToolStripMenuItem(Translations.Translate(StringTable.GetString54())) { Checked = this.settings.AracIslem };
			this.AccountMenu.Click+=(s, e) => this.ToggleProcessTools();
			// Ctrl+M, Ctrl+T and F11 are bound here; FileMenu and ViewMenu run the same actions as
			// the mwButton and toolboxButton toggles created further down.
			this.ToolsMenu = CreateMenuItem(StringTable.GetString205(), Keys.None, this.ToggleStatusBar);
			this.FileMenu = CreateMenuItem(StringTable.GetString206(), Keys.M|Keys.Control, (s, e) => this.FlipMwPanel());
			this.ViewMenu = CreateMenuItem(StringTable.GetString207(), Keys.T|Keys.Control, (s, e) => this.FlipToolbox());
			this.WindowMenu = CreateMenuItem(StringTable.GetString208(), Keys.F11, (s, e) => this.AppInfo());
			// ViewToggleItem and ThemeMenu are assigned inside the array initializer; the
			// assignment expression yields the item, so each is both stored on the form and placed
			// in the submenu.
			var viewSubmenu = CreateSubmenu(StringTable.GetString209(), new ToolStripItem[] {
				CreateSubmenu(StringTable.GetString210(), new ToolStripItem[] {
					firstLanguageItem,
					secondLanguageItem,
					thirdLanguageItem
				}),
				CreateSubmenu(StringTable.GetString211(), new ToolStripItem[] {
					menuHandlers.primaryThemeItem,
					menuHandlers.secondaryThemeItem,
					menuHandlers.tertiaryThemeItem
				}),
				CreateSeparator(),
				CreateSubmenu(StringTable.GetString212(), new ToolStripItem[] {
					this.HelpMenu,
					this.AccountMenu,
					this.OrdersMenu,
					this.ChartMenu,
					CreateSeparator(),
					CreateMenuItem(StringTable.GetString59(), Keys.None, (s, e) => this.CustomizeToolbars())
				}),
				this.ToolsMenu,
				this.ViewToggleItem = CreateMenuItem(StringTable.GetString213(), Keys.None, this.ToggleGraphicToolbar),
				CreateSeparator(),
				CreateMenuItem(StringTable.GetString214(), Keys.U|Keys.Control, this.OnSymbolsClick),
				CreateMenuItem(StringTable.GetString215(), Keys.F|Keys.Control, (s, e) => this.ShowSearch()),
				CreateMenuItem(StringTable.GetString216(), Keys.None, null),
				CreateSeparator(),
				this.FileMenu,
				this.ThemeMenu = CreateMenuItem(StringTable.GetString217(), Keys.D|Keys.Control, (s, e) => this.FlipDataWindow()),
				this.CreateNavToggleItem(),
				this.ViewMenu,
				CreateMenuItem(StringTable.GetString218(), Keys.R|Keys.Control, null),
				CreateMenuItem(StringTable.GetString219(), Keys.E|Keys.Alt, (s, e) => this.ShowModuleDialog()),
				CreateSeparator(),
				this.WindowMenu
			});
			var chartSubmenu = this.BuildChartMenu();
			var shortcutSubmenu = this.BuildShortcutMenu();
			// F9 calls OnNewOrderClick, the same handler viewerButton gets on the tool strip.
			var viewerSubmenu = CreateSubmenu(StringTable.GetString220(), new ToolStripItem[] { CreateMenuItem(StringTable.GetString221(), Keys.F9, this.OnNewOrderClick), CreateSeparator(), CreateMenuItemWithShortcutText(StringTable.GetString222(), StringTable.GetString223(), (s, e) => this.ShowEditorWindow()), CreateMenuItem(StringTable.GetString224(), Keys.F3, (s, e) => this.ShowExpertCatalog()), CreateSeparator(), CreateMenuItem(StringTable.GetString225(), Keys.O|Keys.Control, (s, e) => this.ShowSettingsDialog()) });
			var mainSubmenu = this.BuildMainMenu();
			// This item calls StartBackgroundTask(true), the same call made by clicking
			// StatusExtra in the status bar.
			var helpSubmenu = CreateSubmenu(StringTable.GetString226(), new ToolStripItem[] { CreateMenuItemWithShortcutText(StringTable.GetString227(), StringTable.GetString228(), null), CreateMenuItem(StringTable.GetString229(), Keys.None, null), CreateMenuItem(StringTable.GetString230(), Keys.None, (s, e) => this.StartBackgroundTask(true)), CreateSeparator(), CreateMenuItem(StringTable.GetString231(), Keys.None, (s, e) => this.MessageService()), CreateMenuItem(StringTable.GetString232(), Keys.None, (s, e) => this.ShowAboutDialog()) });
			// The array order is the left-to-right order in the menu bar, with the logo item
			// first.
			this.MenuBar.Items.AddRange(new ToolStripItem[] {
				logoItem,
				fileSubmenu,
				panelsSubmenu,
				viewSubmenu,
				chartSubmenu,
				shortcutSubmenu,
				viewerSubmenu,
				mainSubmenu,
				helpSubmenu
			});
			// This makes MenuBar the form's main menu, which WinForms uses for Alt-key menu
			// activation and MDI menu merging.
			this.MainMenuStrip = this.MenuBar;
            // Height is fixed at 29 because AutoSize is off, and overflow is allowed. The concrete
            // RightClickToolStrip type is needed later to subscribe to its RightClick event
            // through a cast.
            this.toolStrip = new RightClickToolStrip{
                GripStyle = ToolStripGripStyle.Hidden,
                RenderMode = ToolStripRenderMode.System,
                AutoSize = false,
                Height = 29,
                ImageScalingSize = new Size(16, 16),
                Padding = new Padding(4, 0, 4, 0),
                CanOverflow = true
            };
            // The factory is stored on menuHandlers and reused locally as createButton. action is
            // SaveToolItemOrder, which takes a key list and an item array and is called once per
            // toolbar group: standard, operation, draw and time.
            menuHandlers.buttonFactory = this.CreateToolButton;
            var createButton = menuHandlers.buttonFactory;
            var action = this.SaveToolItemOrder;
            // Name and tooltip share the id; Tag holds the same translated text as the tooltip.
            // PrepareDropDown gives this button the same lazy filling as quickMenu, whose label
            // uses the same GetString176 id.
            this.DropDownButton = new ToolStripDropDownButton(IconFactory.GetIcon(StringTable.GetString233())) {
                Name = StringTable.GetString233(),
                ToolTipText = Translations.Translate(StringTable.GetString176()),
                Tag = Translations.Translate(StringTable.GetString176()),
            };
            this.PrepareDropDown(this.DropDownButton);
            menuHandlers.viewButton = new ToolStripDropDownButton(IconFactory.GetIcon(StringTable.GetString234())) {
                Name = StringTable.GetString234(),
                ToolTipText = Translations.Translate(StringTable.GetString235()),
                Tag = Translations.Translate(StringTable.GetString235()),
            };
            // The view button's items come from menuHandlers.OnViewButtonClick each time it opens.
            menuHandlers.viewButton.DropDownOpening+=menuHandlers.OnViewButtonClick;
            // This button saves the chart image on click, the same action as the file-menu item
            // labelled with the GetString181 id. It is enabled explicitly after creation.
            var refreshButton = createButton(StringTable.GetString236(), StringTable.GetString181(), false);
            refreshButton.Enabled = true;
            refreshButton.Click+=(s, e) => this.SaveChartImage();
            menuHandlers.toolsButton = new ToolStripDropDownButton(IconFactory.GetIcon(StringTable.GetString237())) {
                Name = StringTable.GetString237(),
                ToolTipText = Translations.Translate(StringTable.GetString238()),
                Tag = Translations.Translate(StringTable.GetString238()),
            };
            // The tools button starts with one placeholder item; OnToolsButtonClick runs each time
            // the drop-down opens.
            menuHandlers.toolsButton.DropDownItems.Add(StringTable.GetString239());
            menuHandlers.toolsButton.DropDownOpening+=menuHandlers.OnToolsButtonClick;
            // These two buttons pass true as the factory's third argument, and both go into the
            // operation group rather than the standard group. viewerButton shares OnNewOrderClick
            // with the F9 menu item.
            var leftButton = createButton(StringTable.GetString240(), StringTable.GetString241(), true);
            var viewerButton = createButton(StringTable.GetString242(), StringTable.GetString221(), true);
            viewerButton.Enabled = true;
            viewerButton.Click+=this.OnNewOrderClick;
            // This four-argument factory from menuHandlers takes three string ids and the Action
            // the button runs. Navigation is wrapped in a lambda because OnToggleNavigation has an
            // event-handler signature, not the Action signature.
            Func<string, string, string, Action, ToolStripButton> createToggleButton = menuHandlers.CreateToolButton;
            var mwButton = createToggleButton(StringTable.GetString243(), StringTable.GetString206(), StringTable.GetString244(), this.FlipMwPanel);
            var dataWindowButton = createToggleButton(StringTable.GetString245(), StringTable.GetString217(), StringTable.GetString246(), this.FlipDataWindow);
            var navButton = createToggleButton(StringTable.GetString247(), StringTable.GetString248(), StringTable.GetString249(), () => this.OnToggleNavigation(this, EventArgs.Empty));
            // The navigation toggle shows text beside its icon, unlike the other toggles, which
            // keep the factory's default style.
            navButton.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            navButton.Text = Translations.Translate(StringTable.GetString248());
            navButton.TextImageRelation = TextImageRelation.ImageBeforeText;
            var toolboxButton = createToggleButton(StringTable.GetString250(), StringTable.GetString207(), StringTable.GetString251(), this.FlipToolbox);
            // The standard group, in display order. ButtonsByKey gets its entries from this call,
            // keyed by each createButton's first argument, so the lookups below must come after
            // it.
            action(this.StandardToolKeys, new ToolStripItem[] { this.DropDownButton, menuHandlers.viewButton, createButton(StringTable.GetString252(), StringTable.GetString214(), false), new ToolStripSeparator(), mwButton, dataWindowButton, navButton, toolboxButton, new ToolStripSeparator(), createButton(StringTable.GetString253(), StringTable.GetString222(), false), createButton(StringTable.GetString254(), StringTable.GetString255(), false), new ToolStripSeparator(), createButton(StringTable.GetString256(), StringTable.GetString216(), false), createButton(StringTable.GetString257(), StringTable.GetString258(), false), createButton(StringTable.GetString259(), StringTable.GetString260(), false), createButton(StringTable.GetString261(), StringTable.GetString262(), false), createButton(StringTable.GetString263(), StringTable.GetString264(), false), new ToolStripSeparator(), createButton(StringTable.GetString265(), StringTable.GetString266(), false), createButton(StringTable.GetString267(), StringTable.GetString268(), false), createButton(StringTable.GetString269(), StringTable.GetString270(), false), new ToolStripSeparator(), createButton(StringTable.GetString271(), StringTable.GetString272(), false), createButton(StringTable.GetString273(), StringTable.GetString274(), false), new ToolStripSeparator(), menuHandlers.toolsButton, refreshButton, new ToolStripSeparator() });
			// The GetString253 button is given visible text. Its tooltip is the translated text
			// followed by the GetString276 string, which is appended untranslated.
			var labeledButton = this.ButtonsByKey[StringTable.GetString253()];
            labeledButton.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            labeledButton.Text = Translations.Translate(StringTable.GetString275());
            labeledButton.TextImageRelation = TextImageRelation.ImageBeforeText;
            labeledButton.ToolTipText = Translations.Translate(StringTable.GetString275()) + StringTable.GetString276();
            action(this.OperationToolKeys, new ToolStripItem[] { leftButton, viewerButton, new ToolStripSeparator() });
            // The GetString252 button was created in the standard group. It is enabled here and
            // shares OnSymbolsClick with the Ctrl+U menu item.
            this.ButtonsByKey[StringTable.GetString252()].Enabled = true;
            this.ButtonsByKey[StringTable.GetString252()].Click+=this.OnSymbolsClick;
			var createSplitButton = this.CreateSplitButton;
			// Each split button takes a key, a label id and the string ids of its drop-down
			// entries.
			var firstSplit = createSplitButton(StringTable.GetString277(), StringTable.GetString278(), new [] {
				StringTable.GetString122(),
				StringTable.GetString279(),
				StringTable.GetString280()
			});
			var secondSplit = createSplitButton(StringTable.GetString281(), StringTable.GetString282(), new[] {
				StringTable.GetString124(),
				StringTable.GetString126(),
				StringTable.GetString125(),
				StringTable.GetString127()
			});
			var thirdSplit = createSplitButton(StringTable.GetString283(), StringTable.GetString134(), new[] {
				StringTable.GetString135(),
				StringTable.GetString136(),
				StringTable.GetString137()
			});
			var fourthSplit = createSplitButton(StringTable.GetString284(), StringTable.GetString128(), new[] {
				StringTable.GetString130(),
				StringTable.GetString131(),
				StringTable.GetString132(),
				StringTable.GetString285(),
				StringTable.GetString133(),
				StringTable.GetString129()
			});
			var fifthSplit = createSplitButton(StringTable.GetString286(), StringTable.GetString287(), new[] {
				StringTable.GetString142(),
				StringTable.GetString143(),
				StringTable.GetString144(),
				StringTable.GetString145(),
				StringTable.GetString146(),
				StringTable.GetString147(),
				StringTable.GetString148(),
				StringTable.GetString149()
			});
			// Only fifthSplit gets a separator and a delete-all entry appended after creation;
			// that entry is named GetString289 so it can be found by name.
			fifthSplit.DropDownItems.Add(new ToolStripSeparator());
            fifthSplit.DropDownItems.Add(new ToolStripMenuItem(Translations.Translate(StringTable.GetString288()), null, (s, e) => this.DeleteAllKnownObjects()) {
                Name = StringTable.GetString289()
            });
            // The draw group places the split buttons as first, second, fourth, third, which
            // differs from the order they were created in.
            action(this.DrawToolKeys, new ToolStripItem[] { createButton(StringTable.GetString290(), StringTable.GetString291(), false), createButton(StringTable.GetString292(), StringTable.GetString293(), false), new ToolStripSeparator(), createButton(StringTable.GetString294(), StringTable.GetString295(), false), createButton(StringTable.GetString296(), StringTable.GetString297(), false), createButton(StringTable.GetString121(), StringTable.GetString298(), false), createButton(StringTable.GetString124(), StringTable.GetString299(), false), createButton(StringTable.GetString129(), StringTable.GetString300(), false), createButton(StringTable.GetString150(), StringTable.GetString301(), false), createButton(StringTable.GetString151(), StringTable.GetString302(), false), fifthSplit, createButton(StringTable.GetString139(), StringTable.GetString303(), false), createButton(StringTable.GetString141(), StringTable.GetString304(), false), createButton(StringTable.GetString140(), StringTable.GetString305(), false), firstSplit, secondSplit, fourthSplit, thirdSplit, new ToolStripSeparator() });
			this.ReportLayoutSelection();
			// One text-only button per entry of TimeFrames.AllPeriodCodes. A fresh PageSelector
			// holds menuHandlers and that code for the button's Click. The button's Name is the
			// GetString20 prefix plus the code, but SecondaryButtonsByKey is keyed by the bare
			// code, so a repeated code overwrites its dictionary entry while both buttons stay in
			// periodItems.
			var periodItems = new List<ToolStripItem>();
			foreach (string periodCode in TimeFrames.AllPeriodCodes) {
				var pageSelector = new PageSelector();
				pageSelector.themeMenu = menuHandlers;
				pageSelector.pageKey = periodCode;
				var periodButton = new ToolStripButton(periodCode){
					Name = StringTable.GetString20() + periodCode,
					DisplayStyle = ToolStripItemDisplayStyle.Text,
                    ToolTipText = Translations.Translate(TimeFrames.FormatPeriodLabel(periodCode))
				};
				periodButton.Click+=pageSelector.OnPageMenuSelected;
				this.SecondaryButtonsByKey[periodCode] = periodButton;
				periodItems.Add(periodButton);
			}
			// The page button starts with one placeholder item, which
			// menuHandlers.RebuildPagesMenu replaces on each opening. Inserting it at index 0 puts
			// it before every period button in the time group.
			menuHandlers.pageSelectButton = new ToolStripDropDownButton(IconFactory.GetIcon(StringTable.GetString306())) {
				Name = StringTable.GetString27(),
				ToolTipText = Translations.Translate(StringTable.GetString56()),
				Tag = Translations.Translate(StringTable.GetString56())
			};
			menuHandlers.pageSelectButton.DropDownItems.Add(StringTable.GetString239());
			menuHandlers.pageSelectButton.DropDownOpening+=menuHandlers.RebuildPagesMenu;
			periodItems.Insert(0, menuHandlers.pageSelectButton);
			action(this.TimeToolKeys, periodItems.ToArray());
			// The default time order lists the page button's Name, GetString27, then prefixed
			// names built from ChartPeriodCodes, which is a separate list from AllPeriodCodes. The
			// prefix matches the button Names, so an entry equals a button Name; a code "X" gives
			// prefix + "X".
			this.DefaultTimeToolOrder.Add(StringTable.GetString27());
			foreach (string chartPeriod in TimeFrames.ChartPeriodCodes) {
				this.DefaultTimeToolOrder.Add(StringTable.GetString20() + chartPeriod);
			}
			// These three right-aligned items go into ExtraToolItems rather than a keyed group.
			// The clock label uses the same icon and tooltip ids as StatusMessage in the status
			// bar.
			var clockLabel = new ToolStripLabel(IconFactory.GetIcon(StringTable.GetString307())) {
				Alignment = ToolStripItemAlignment.Right,
				ToolTipText = Translations.Translate(StringTable.GetString308())
			};
			this.ToolButton = new ToolStripButton(IconFactory.GetIcon(StringTable.GetString309())) {
				Alignment = ToolStripItemAlignment.Right,
                ToolTipText = Translations.Translate(StringTable.GetString310())
			};
			this.ToolButton.Click+=this.OnToolboxOpened;
			var disabledButton = new ToolStripButton(IconFactory.GetIcon(StringTable.GetString311())) {
				Alignment = ToolStripItemAlignment.Right,
                ToolTipText = Translations.Translate(StringTable.GetString312()),
                Enabled = false
            };
			this.ExtraToolItems.AddRange(new ToolStripItem[] {
				clockLabel,
				this.ToolButton,
				disabledButton
			});
			this.ClockLabel = clockLabel;
			// Runs only after all four groups and the extra items are registered. The RightClick
			// subscription needs the cast because the field's type does not expose that event.
			this.RebuildToolStrip();
			((RightClickToolStrip)this.toolStrip).RightClick += this.ShowToolStripMenu;
            this.StatusBar = new StatusStrip(){
				SizingGrip = true,
				RenderMode = ToolStripRenderMode.System
			};
			// Spring makes this label take whatever width the fixed-width labels leave.
			this.statusLabel = new ToolStripStatusLabel(Translations.Translate(StringTable.GetString313())) {
				Spring = true,
				TextAlign = System.Drawing.ContentAlignment.MiddleLeft
			};
			this.StatusConnection = new ToolStripStatusLabel(Translations.Translate(StringTable.GetString314())) {
				AutoSize = false,
				Width = 125,
				TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
				BorderSides = ToolStripStatusLabelBorderSides.Left,
				BorderStyle = Border3DStyle.Etched
			};
			// labels and widths are parallel arrays read by the same index, so both must keep the
			// same length; the six widths total 554 pixels. Each label starts with the GetString18
			// text.
			var labels = new ToolStripStatusLabel[6];
			var widths = new[]{ 112, 92, 92, 92, 92, 74 };
			for(int index = 0; index < labels.Length; index++) {
				labels[index] = new ToolStripStatusLabel(StringTable.GetString18()) {
					AutoSize = false,
					Width = widths[index],
					TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
					BorderSides = ToolStripStatusLabelBorderSides.Left,
					BorderStyle = Border3DStyle.Etched
				};
			}
			this.StatusLabels = labels;
            this.StatusMessage = new ToolStripStatusLabel(Translations.Translate(StringTable.GetString308()), IconFactory.GetIcon(StringTable.GetString307())) {
                AutoSize = false,
                Width = 120,
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                BorderSides = ToolStripStatusLabelBorderSides.Left,
                BorderStyle = Border3DStyle.Etched,
            };
            // StatusExtra starts hidden and is styled as a bold link in the current theme's link
            // colour; its click starts the background task.
            this.StatusExtra = new ToolStripStatusLabel() {
                Visible = false,
                ForeColor = ThemeManager.currentTheme.LinkColor,
                Font = new Font(this.Font, FontStyle.Bold),
                IsLink = true,
                BorderSides = ToolStripStatusLabelBorderSides.Left,
                BorderStyle = Border3DStyle.Etched
            };
            this.StatusExtra.Click+=(s, e) => this.StartBackgroundTask(true);
            // Add order is left-to-right order: main text, connection, the six fixed labels, the
            // link, then the message.
            this.StatusBar.Items.Add(this.statusLabel);
            this.StatusBar.Items.Add(this.StatusConnection);
			this.StatusBar.Items.AddRange(labels);
            this.StatusBar.Items.Add(this.StatusExtra);
            this.StatusBar.Items.Add(this.StatusMessage);
            this.InitializeLayout();
            // BuildToolbarAndLists runs before Workspace is added to the left panel, and
            // BuildGrids runs before BackupWorkspace is added to the right panel.
            this.LeftPanel = new Panel(){
				Dock = DockStyle.Fill,
				BackColor = ThemeManager.currentTheme.PanelBackColor
			};
			this.headerBar = new HeaderBar(){
                Text = Translations.Translate(StringTable.GetString206())
            };
			this.headerBar.AddCloseHandler(this.HideMwPanel);
            this.BuildToolbarAndLists();
            this.LeftPanel.Controls.Add(this.Workspace);
			this.LeftPanel.Controls.Add(this.headerBar);
			this.RightPanel = new Panel(){
				Dock = DockStyle.Fill,
				BackColor = ThemeManager.currentTheme.PanelBackColor
			};
			var toolboxHeader = new VerticalLabel(){
                Text = Translations.Translate(StringTable.GetString207())
            };
			toolboxHeader.AddCollapseHandler(this.HideToolbox);
            this.BuildGrids();
            this.RightPanel.Controls.Add(this.BackupWorkspace);
			this.RightPanel.Controls.Add(toolboxHeader);
			// With Orientation.Vertical the two panels sit side by side, and FixedPanel.Panel1
			// keeps the content panel's width when the form resizes.
			this.MwSplit = new SplitContainer(){
				Dock = DockStyle.Fill,
				Orientation = Orientation.Vertical,
				SplitterWidth = 4,
                FixedPanel = FixedPanel.Panel1,
				BackColor = ThemeManager.currentTheme.PanelBackColor
			};
			this.MwSplit.Panel1.Controls.Add(this.CreateContentPanel());
			this.MwSplit.Panel2.Controls.Add(this.BottomPanel);
			// With Orientation.Horizontal the panels are stacked, and RightPanel in Panel2 keeps
			// its height on resize. The 7-pixel splitter is custom-drawn by PaintSplitter.
			this.MainSplit = new SplitContainer(){
				Dock = DockStyle.Fill,
				Orientation = Orientation.Horizontal,
				SplitterWidth = 7,
				FixedPanel = FixedPanel.Panel2,
				BackColor = ThemeManager.currentTheme.PanelBackColor
			};
            this.MainSplit.Paint += this.PaintSplitter;
			this.MainSplit.Panel1.Controls.Add(this.MwSplit);
			this.MainSplit.Panel2.Controls.Add(this.RightPanel);
            // WinForms docks controls in reverse of the order they are added. MainSplit, added
            // first, is docked last and fills what remains, and MenuBar, added after toolStrip,
            // ends up above it.
            this.Controls.Add(this.MainSplit);
            this.Controls.Add(this.toolStrip);
			this.Controls.Add(this.MenuBar);
            this.Controls.Add(this.StatusBar);
			// These handlers are attached after RebuildToolStrip, so the items added during that
			// rebuild do not trigger UpdateToolStripWrapping.
			this.toolStrip.SizeChanged+=(s, e) => this.UpdateToolStripWrapping();
			this.toolStrip.ItemAdded+=(s, e) => this.UpdateToolStripWrapping();
            this.ResumeLayout();
            // Runs after ResumeLayout so the visibility changes apply to the finished layout.
            this.ApplyToolbarVisibility();
            this.RegisterCommands();
            // Only Tick handlers are attached here; neither timer is started in this method.
            this.RefreshTimer.Tick+=(s, e) => this.ProcessPendingUpdates();
            this.PollTimer.Tick+=(s, e) => this.AppSettings();
		}
	}
}
