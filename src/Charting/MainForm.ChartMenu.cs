/*
 * Builds the chart, drawing-object, view and timeframe menus of the main window, and carries out
 * their actions on the chart tab that chartHost2 has active. Items that need their own state get a
 * small handler object holding the chart, indicator, path or name, and that object's method is
 * wired as the item's event. Several submenus are added to chartMenuItems, and RefreshMenuState
 * enables them only while an active chart exists. Most actions read chartHost2.ActiveDocument and
 * return early when it is null. A changed chart is then redrawn, the menu state is refreshed or
 * the settings are saved, so chartHost2 must be created by InitializeLayout before these actions
 * run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using App;
using Resources;
//
namespace Charting
{
    //
    public partial class MainForm : Form
    {
        /// <summary>
        /// Assembles the top-level chart menu from four parts: indicator groups, graphics, drawing
        /// objects, and the tools and help menus. The indicator-group submenu and the object
        /// submenu both go into chartMenuItems, so both are disabled whenever no chart tab is
        /// active.
        /// </summary>
        private ToolStripMenuItem BuildChartMenu()
        {
            // Starts empty and gets one child submenu for each of the four group names in the loop
            // below.
            var ms = CreateSubmenu(StringTable.GetString441(), new ToolStripItem[0]);
            chartMenuItems.Add(ms);
            //
            foreach (var kodSinif in new[] { StringTable.GetString466(), StringTable.GetString467(), StringTable.GetString468(), StringTable.GetString469() })
            {
                // The filter's Name serves as the submenu caption and as the criterion that
                // MatchesName applies to the catalog. A group that matches no entry still appears,
                // as an empty submenu.
                var filter = new SeriesFilter { Name = kodSinif };
                var parent = CreateSubmenu(filter.Name, new ToolStripItem[0]);
                // Entries are listed in catalog order, and only those for which MatchesName
                // returns true are included.
                foreach (var j in IndicatorCatalog.Catalog.Where(filter.MatchesName))
                {
                    // Each item gets its own handler that holds the filter and the path j.Key, so a
                    // click acts on that one entry.
                    var handler = new NodeSelectHandler { Filter = filter, Host = this, Path = j.Key };
                    // Only the caption is translated. The handler keeps the untranslated j.Key, so
                    // selection does not depend on the display language.
                    parent.DropDownItems.Add(new ToolStripMenuItem(Translations.Translate(j.Name), null, handler.OnSelect));
                }
                ms.DropDownItems.Add(parent);
            }
            //
            ms.DropDownItems.Add(BuildGraphicsMenu());
            //
            var grafik = CreateSubmenu(StringTable.GetString470(), new ToolStripItem[0]);
            // Registered so that RefreshMenuState can disable the whole drawing-object menu when
            // there is no active chart.
            chartMenuItems.Add(grafik);
            //
            Func<string, ToolStripMenuItem> olusur = CreateObjectToolMenuItem;
            // The nine category submenus appear in this fixed order, and each item keeps the order
            // in which it is listed.
            grafik.DropDownItems.AddRange(new ToolStripItem[]
            {
                CreateSubmenu(StringTable.GetString278(), new ToolStripItem[]
                {
                    olusur(StringTable.GetString119()),
                    olusur(StringTable.GetString120()),
                    olusur(StringTable.GetString121()),
                    olusur(StringTable.GetString122()),
                    olusur(StringTable.GetString280()),
                    olusur(StringTable.GetString279())
                }),
                //
                CreateSubmenu(StringTable.GetString282(), new ToolStripItem[]
                {
                    olusur(StringTable.GetString124()),
                    olusur(StringTable.GetString125()),
                    olusur(StringTable.GetString126()),
                    olusur(StringTable.GetString127())
                }),
                //
                CreateSubmenu(StringTable.GetString134(), new ToolStripItem[]
                {
                    olusur(StringTable.GetString135()),
                    olusur(StringTable.GetString136()),
                    olusur(StringTable.GetString137())
                }),
                //
                CreateSubmenu(StringTable.GetString128(), new ToolStripItem[]
                {
                    olusur(StringTable.GetString129()),
                    olusur(StringTable.GetString130()),
                    olusur(StringTable.GetString131()),
                    olusur(StringTable.GetString132()),
                    olusur(StringTable.GetString285()),
                    olusur(StringTable.GetString133())
                }),
                //
                CreateSubmenu(StringTable.GetString471(), new ToolStripItem[]
                {
                    olusur(StringTable.GetString472()),
                    olusur(StringTable.GetString473())
                }),
                //
                CreateSubmenu(StringTable.GetString474(), new ToolStripItem[]
                {
                    olusur(StringTable.GetString475()),
                    olusur(StringTable.GetString476())
                }),
                //
                CreateSubmenu(StringTable.GetString477(), new ToolStripItem[]
                {
                    olusur(StringTable.GetString139()),
                    olusur(StringTable.GetString140()),
                    olusur(StringTable.GetString141())
                }),
                //
                CreateSubmenu(StringTable.GetString287(), new ToolStripItem[]
                {
                    olusur(StringTable.GetString142()),
                    olusur(StringTable.GetString143()),
                    olusur(StringTable.GetString144()),
                    olusur(StringTable.GetString145()),
                    olusur(StringTable.GetString146()),
                    olusur(StringTable.GetString147()),
                    olusur(StringTable.GetString148()),
                    olusur(StringTable.GetString149()),
                    olusur(StringTable.GetString478()),
                    olusur(StringTable.GetString479()),
                    olusur(StringTable.GetString480())
                }),
                //
                CreateSubmenu(StringTable.GetString481(), new ToolStripItem[]
                {
                    olusur(StringTable.GetString150()),
                    olusur(StringTable.GetString151()),
                    olusur(StringTable.GetString482()),
                    olusur(StringTable.GetString483()),
                    olusur(StringTable.GetString484()),
                    olusur(StringTable.GetString485())
                })
            });
            //
            return CreateSubmenu(StringTable.GetString486(), new ToolStripItem[]
            {
                ms,
                grafik,
                CreateToolsMenu(),
                CreateHelpMenu2()
            });
        }
        //
        private void OpenDisplaySettingsByName(string ad)
        {
            // Handles a request for an indicator by name. Without an active chart tab, nothing
            // happens.
            ChartPanel gt = chartHost2.ActiveDocument;
            if (gt == null) return;
            //
            if (OnMessage != null)
            {
                // When OnMessage has a subscriber, the name goes to it and the local dialog path
                // is skipped entirely. In that case no indicator is added to the chart here and no
                // journal entry is written.
                OnMessage(ad);
                return;
            }
            //
            ZalvaRa.Terminal.GostergeAyar ayar = IndicatorCatalog.CreateSettings(ad);
            // If the dialog is cancelled, the chart is left unchanged and nothing is logged. The
            // using block disposes the form on both outcomes.
            using (var f = new SettingsForm(ayar))
                if (f.ShowDialog(this) != DialogResult.OK) return;
            //
            gt.AddIndicator(ayar);
            // The journal entry is built from the chart's title, the indicator label and a
            // translated suffix.
            AddLogEntry(Translations.Translate(StringTable.GetString319()),
                gt.GetTitle() + StringTable.GetString401() + IndicatorCatalog.BuildLabel(ayar) + StringTable.GetString323() + Translations.Translate(StringTable.GetString487()),
                StringTable.GetString324());
        }
        //
        private void SetDrawingMode(string tur)
        {
            // A null tur cancels any pending drawing mode; a non-null value arms the chart to
            // place an object of that type.
            ChartPanel gt = chartHost2.ActiveDocument;
            if (gt == null) return;
            //
            gt.PendingLabel = tur;
            gt.CrosshairMode = false;
            // The cross cursor shows that the next click places an object; the default cursor
            // returns when the mode is cancelled.
            gt.Cursor = tur != null ? Cursors.Cross : Cursors.Default;
            // Focus moves to the chart so that the following mouse and key input reaches it rather
            // than the menu.
            gt.Focus();
            // Refreshes the toolbar so that the alias button matching the pending type shows as
            // checked.
            RefreshMenuState();
            //
            if (tur != null)
                statusLabel.Text = Translations.Translate(ChartObjectTypes.Translate(tur)) + StringTable.GetString325()
                    + Translations.Translate(ChartObjectTypes.IsSpecialToken(tur) ? StringTable.GetString489() : StringTable.GetString488());
        }
        //
        private void ShowSeriesSummary(ChartPanel gt)
        {
            // The provider holds the chart and this form, and the dialog calls back into it.
            var liste = new IndicatorListProvider { Context = gt, Host = this };
            // Without a chart there is nothing to list, so no dialog opens.
            if (liste.Context == null) return;
            //
            var kolonlar = new ColumnSpec[]
            {
                ColumnSpec.Create(StringTable.GetString490(), 220),
                ColumnSpec.Create(StringTable.GetString491(), 160)
            };
            // The dialog receives the provider's row builder, editor and remover as callbacks,
            // together with two column specs created with the values 220 and 160.
            using (var f = new ItemPickerDialog(StringTable.GetString441(), kolonlar, liste.BuildIndicatorRows, liste.EditIndicator, liste.RemoveIndicator))
                f.ShowDialog(this);
        }
        //
        private void OpenDisplaySettings(ChartPanel gt, ZalvaRa.Terminal.GostergeAyar ayar)
        {
            // Both the chart and the settings are required. If either is null, the call does
            // nothing.
            if (gt == null || ayar == null) return;
            //
            if (OnIndicatorSettings != null)
            {
                // An external subscriber takes over editing completely, so neither the
                // confirmation nor the settings form below runs.
                OnIndicatorSettings(ayar);
                return;
            }
            //
            if (IndicatorCatalog.IsCustom(ayar))
            {
                // Custom indicators go through ConfirmGraphicEdit instead of SettingsForm. Only a
                // true result clears the cached indicator data and saves the layout.
                if (ConfirmGraphicEdit(ayar, gt.GetTitle()))
                {
                    gt.ClearIndicatorCache();
                    SaveChartLayout();
                }
                // This early return keeps custom indicators from ever reaching the standard
                // settings form.
                return;
            }
            //
            using (var f = new SettingsForm(ayar))
                if (f.ShowDialog(this) == DialogResult.OK)
                {
                    // After the user confirms with OK, the chart's cached indicator data is
                    // cleared and the layout is saved.
                    gt.ClearIndicatorCache();
                    SaveChartLayout();
                }
        }
        //
        private ToolStripItem[] BuildSettingsMenuItems(ChartPanel gt, ZalvaRa.Terminal.GostergeAyar ayar)
        {
            // Builds the context-menu items for one indicator on one chart. The shared handler
            // object stores both, so every item's Click acts on that same pair.
            var islem = new IndicatorActionHandlers { Context = gt, Indicator = ayar, Host = this };
            var sonuc = new List<ToolStripItem>();
            //
            var ac = new ToolStripMenuItem(IndicatorCatalog.BuildLabel(islem.Indicator) + StringTable.GetString323() + Translations.Translate(StringTable.GetString492()))
            {
                // The first item names the indicator and is shown in bold.
                Font = new Font(SystemFonts.MenuFont, FontStyle.Bold)
            };
            ac.Click += islem.OpenIndicator;
            sonuc.Add(ac);
            //
            var kaldir = new ToolStripMenuItem(Translations.Translate(StringTable.GetString493()));
            // Wired to RemoveAndRefresh, which is a different handler from the DeleteIndicator
            // item below.
            kaldir.Click += islem.RemoveAndRefresh;
            sonuc.Add(kaldir);
            //
            if (IndicatorCatalog.GetInfo(islem.Indicator).SeparatePane)
            {
                // This item is added only when the catalog info for the indicator has SeparatePane
                // set, so a menu can have three or four action items.
                var sil = new ToolStripMenuItem(Translations.Translate(StringTable.GetString494()));
                sil.Click += islem.DeleteIndicator;
                sonuc.Add(sil);
            }
            //
            var detay = new ToolStripMenuItem(Translations.Translate(StringTable.GetString495()))
            {
                // ShortcutKeyDisplayString only shows text beside the item; it does not bind any
                // key.
                ShortcutKeyDisplayString = StringTable.GetString496()
            };
            detay.Click += islem.ShowDetails;
            sonuc.Add(detay);
            // The returned array always ends with a separator, which sets these items apart from
            // whatever follows them.
            sonuc.Add(new ToolStripSeparator());
            return sonuc.ToArray();
        }
        //
        private void ShowIndicatorDialog(ChartPanel gt)
        {
            // Opens the picker over ObjectListProvider rows. This is the same dialog pattern as
            // ShowSeriesSummary, with a different data source.
            var liste = new ObjectListProvider { Context = gt, Host = this };
            if (liste.Context == null) return;
            //
            var kolonlar = new ColumnSpec[]
            {
                ColumnSpec.Create(StringTable.GetString497(), 200),
                ColumnSpec.Create(StringTable.GetString498(), 130),
                ColumnSpec.CreateRightAligned(StringTable.GetString499(), 80)
            };
            // The list has three columns, and the third one is right-aligned.
            using (var f = new ItemPickerDialog(StringTable.GetString470(), kolonlar, liste.BuildObjectRows, liste.EditObject, liste.RemoveObject))
                f.ShowDialog(this);
        }
        //
        private void OpenObjectSettings(ChartPanel gt, ZalvaRa.Terminal.NesneAyar rj)
        {
            // The form receives the object, the chart's instrument and the chart itself. gt is
            // dereferenced here without a null check, so callers must pass a chart.
            using (var f = new ObjectSettingsForm(rj, gt.Instrument, gt))
                if (f.ShowDialog(this) == DialogResult.OK)
                {
                    // After the user confirms with OK, the chart is reset and then invalidated so
                    // the edited object is drawn again.
                    gt.RequestReset();
                    gt.Invalidate();
                }
        }
        //
        private void RemoveObjectsWhere(ChartPanel gt, Func<ZalvaRa.Terminal.NesneAyar, bool> kurali)
        {
            // A null chart is ignored.
            if (gt == null) return;
            // ToList collects the matches before RemoveObjects runs, so Nesneler is not being
            // enumerated lazily while objects are removed from it.
            gt.RemoveObjects(gt.Settings.Nesneler.Where(kurali).ToList());
        }
        //
        private void WireChartCallbacks(ChartPanel gt)
        {
            // Binds the chart's callbacks to this form. The binder exists only to supply
            // LoadContext as the chart's graph factory.
            var baglayici = new ChartBinder { Context = gt, Host = this };
            baglayici.Context.GraphFactory = baglayici.LoadContext;
            baglayici.Context.TextRequested = ApplyItemToTab;
            // The Add calls attach handlers for scrolling, object selection, indicator changes and
            // key presses; drag-and-drop is wired last.
            baglayici.Context.AddScrolled(UpdateTabStatus);
            baglayici.Context.AddObjectSelected(ApplyObjectSettings);
            baglayici.Context.AddIndicatorChanged(ApplyIndicatorSettings);
            baglayici.Context.AddKeyPressed(ProcessTypedCharacter);
            WireDragDrop(baglayici.Context);
        }
        //
        private static string DecorateLabel(string metin)
        {
            // Wraps the text between two fixed table strings and leaves the text itself unchanged.
            return StringTable.GetString500() + metin + StringTable.GetString501();
        }
        //
        private static string GetDefaultTitle()
        {
            return StringTable.GetString502();
        }
        //
        private static string DecorateTitle(string metin)
        {
            // Works like DecorateLabel, but uses its own pair of table strings.
            return StringTable.GetString503() + metin + StringTable.GetString504();
        }
        //
        private void InitializeActions()
        {
            // Sets up an ActionRegistry of named steps that a timer drives. Its fields are all
            // assigned before any entry is registered and before the timer starts.
            var kayit = new ActionRegistry { ChartHost = this };
            // The folder comes from an environment variable. When that variable is unset or empty,
            // the system temp path is used instead.
            kayit.Folder = Environment.GetEnvironmentVariable(StringTable.GetString28());
            if (string.IsNullOrEmpty(kayit.Folder)) kayit.Folder = Path.GetTempPath();
            // CreateDirectory does nothing if the folder already exists, so this call is harmless
            // on repeated starts.
            Directory.CreateDirectory(kayit.Folder);
            // A comma-separated list, with empty pieces dropped. When the variable is unset, a
            // default table string is split the same way.
            kayit.Filters = (Environment.GetEnvironmentVariable(StringTable.GetString29()) ?? StringTable.GetString18())
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            kayit.Report = new StringBuilder();
            // The invariant culture keeps formatted numbers the same on every locale.
            kayit.Culture = CultureInfo.InvariantCulture;
            kayit.Entries = new List<KeyValuePair<string, Func<Form>>>();
            kayit.ActiveForm = null;
            // The registry's own methods are plugged into its delegate slots, and the active-tab
            // lookup and indicator factory come from this form.
            kayit.BeforeStep = kayit.CloseDialog;
            kayit.ContextProvider = GetActiveTab;
            kayit.IndicatorRunner = kayit.EvaluateIndicator;
            kayit.SeriesComparer = kayit.CompareSeries;
            kayit.IndicatorFactory = CreateIndicator;
            //
            kayit.AddEntry(StringTable.GetString505(), kayit.ExportSettings);
            kayit.AddEntry(StringTable.GetString506(), kayit.WriteIndicatorReport);
            kayit.AddEntry(StringTable.GetString507(), kayit.WriteIndicatorTable);
            kayit.AddEntry(StringTable.GetString508(), kayit.WriteTimingReport);
            kayit.AddEntry(StringTable.GetString509(), kayit.RunTestCommand);
            kayit.AddEntry(StringTable.GetString510(), kayit.VerifyFileSet);
            kayit.AddEntry(StringTable.GetString511(), kayit.TestAccountSetup);
            //
            kayit.Contexts = new List<KeyValuePair<string, ChartPanel>>();
            kayit.ChartViews = new Dictionary<string, Experts.ExpertHost>();
            kayit.AddEntry(StringTable.GetString512(), kayit.OpenIndicatorCharts);
            kayit.AddEntry(StringTable.GetString513(), kayit.CloseCharts);
            kayit.AddEntry(StringTable.GetString514(), kayit.TestKumRetries);
            kayit.AddEntry(StringTable.GetString515(), kayit.ValidateProfiles);
            kayit.AddEntry(StringTable.GetString516(), kayit.AddIndicator);
            kayit.AddEntry(StringTable.GetString517(), kayit.RemoveIndicator);
            kayit.AddEntry(StringTable.GetString518(), kayit.ApproveExpert);
            kayit.AddEntry(StringTable.GetString519(), kayit.CheckGlobalValues);
            //
            kayit.SaveFiles = kayit.SetIndicatorFiles;
            kayit.AddEntry(StringTable.GetString520(), kayit.LogIndicatorList);
            kayit.AddEntry(StringTable.GetString521(), kayit.LogSignalList);
            kayit.AddEntry(StringTable.GetString522(), kayit.SelectTreeNode);
            //
            kayit.FormFactory = kayit.OpenFileForm;
            kayit.AddEntry(StringTable.GetString523(), kayit.OpenTabOne);
            kayit.AddEntry(StringTable.GetString524(), kayit.OpenTabTwo);
            kayit.AddEntry(StringTable.GetString525(), kayit.OpenTabThree);
            kayit.AddEntry(StringTable.GetString526(), kayit.AppendSummary);
            kayit.AddEntry(StringTable.GetString527(), kayit.AppendIndicatorReport);
            kayit.AddEntry(StringTable.GetString528(), kayit.DeleteTempFiles);
            //
            kayit.PageIndex = -1;
            kayit.CurrentForm = null;
            // The WinForms timer fires every 7000 ms on the UI thread and starts immediately. The
            // registry is reachable only through the timer's Tick handler and the registry's own
            // PollTimer field.
            kayit.PollTimer = new System.Windows.Forms.Timer { Interval = 7000 };
            kayit.PollTimer.Tick += kayit.OnStepTick;
            kayit.PollTimer.Start();
        }
        //
        private void InitializeLayout()
        {
            // Creates the tab host, the side details panel and a 30-second auto-save timer.
            var kaydedici = new GraphAutoSaver { Chart = this };
            //
            ZalvaRa.Terminal.NesneAyar.FiboSablon = settings.FiboVarsayilan;
            ZalvaRa.Terminal.NesneAyar.FiboSablonKaydet = SetDefaultObjectTemplate;
            //
            chartHost2 = new DocumentTabPanel { Dock = DockStyle.Fill };
            // The details panel starts hidden and 240 pixels wide; UpdateViewVisibility shows it
            // later according to the settings.
            infoPanel = new DetailsPanel { Dock = DockStyle.Right, Width = 240, Visible = false };
            infoPanel.AddRefreshedHandler(CloseDataWindow);
            //
            BottomPanel = new Panel { Dock = DockStyle.Fill, BackColor = ThemeManager.currentTheme.Workspace };
            BottomPanel.Controls.Add(chartHost2);
            BottomPanel.Controls.Add(new Splitter { Dock = DockStyle.Right, Width = 4, BackColor = ThemeManager.currentTheme.Surface });
            BottomPanel.Controls.Add(infoPanel);
            //
            chartHost2.ActiveDocumentChanged += ResetTabView;
            chartHost2.CloseRequested += RemoveChart;
            chartHost2.LayoutChanged += StoreChartLayout;
            //
            var zamanlayici = new System.Windows.Forms.Timer { Interval = 30000 };
            kaydedici.LastSnapshot = null;
            zamanlayici.Tick += kaydedici.OnAutoSaveTick;
            zamanlayici.Start();
        }
        //
        private void RegisterCommands()
        {
            // Binds toolbar buttons by key to their commands. The four chart-type keys are the
            // same ones RefreshMenuState checks against Settings.Tur.
            BindToolbarButton(StringTable.GetString257(), RunPrimaryCommand);
            BindToolbarButton(StringTable.GetString259(), RunSecondaryCommand);
            BindToolbarButton(StringTable.GetString261(), RunTertiaryCommand);
            BindToolbarButton(StringTable.GetString263(), RunQuaternaryCommand);
            BindToolbarButton(StringTable.GetString265(), ZoomInFromToolbar);
            BindToolbarButton(StringTable.GetString267(), ZoomOutFromToolbar);
            BindToolbarButton(StringTable.GetString269(), TileWindows);
            BindToolbarButton(StringTable.GetString271(), ToggleAutoScrollFromToolbar);
            BindToolbarButton(StringTable.GetString273(), ToggleChartShiftFromToolbar);
            BindToolbarButton(StringTable.GetString290(), ClearSelection);
            //
            foreach (var kisayol in ChartObjectTypes.Aliases)
            {
                // Each alias gets its own binder holding the alias value as its template name, so
                // each button applies its own template.
                var baglayici = new ActionBinder { Host = this, TemplateName = kisayol.Value };
                BindToolbarButton(kisayol.Key, baglayici.ApplySelectedTemplate);
            }
            //
            BindToolbarButton(StringTable.GetString292(), ToggleCrosshair);
            // The first refresh sets the initial enabled and checked states once every button is
            // bound.
            RefreshMenuState();
        }
        //
        private void RefreshMenuState()
        {
            // Snapshot is the active chart, or null when there is none or when chartHost2 has not
            // been created yet. Every check below treats null as disabled or unchecked.
            var durum = new ToolButtonUpdater { Host = this, Snapshot = chartHost2 != null ? chartHost2.ActiveDocument : null };
            //
            foreach (var dugme in SecondaryButtonsByKey)
            {
                // Timeframe buttons are enabled only while a chart is active. A button is checked
                // when the chart's Tf equals that button's key.
                dugme.Value.Enabled = durum.Snapshot != null;
                dugme.Value.Checked = durum.Snapshot != null && durum.Snapshot.Settings.Tf == dugme.Key;
            }
            //
            Action<string, bool> isaretle = durum.SetButtonState;
            // A chart-type button is checked when the chart's Tur equals that button's key.
            isaretle(StringTable.GetString257(), durum.Snapshot != null && durum.Snapshot.Settings.Tur == StringTable.GetString257());
            isaretle(StringTable.GetString259(), durum.Snapshot != null && durum.Snapshot.Settings.Tur == StringTable.GetString259());
            isaretle(StringTable.GetString261(), durum.Snapshot != null && durum.Snapshot.Settings.Tur == StringTable.GetString261());
            // The fourth button compares Tur with a separate table string rather than with its own
            // key.
            isaretle(StringTable.GetString263(), durum.Snapshot != null && durum.Snapshot.Settings.Tur == StringTable.GetString529());
            isaretle(StringTable.GetString271(), durum.Snapshot != null && durum.Snapshot.Settings.OtoKaydir);
            isaretle(StringTable.GetString273(), durum.Snapshot != null && durum.Snapshot.Settings.Kaydirma);
            // The zoom buttons act as momentary commands and are never shown checked.
            isaretle(StringTable.GetString265(), false);
            isaretle(StringTable.GetString267(), false);
            // The selection button is checked only when the crosshair is off and no drawing is
            // pending.
            isaretle(StringTable.GetString290(), durum.Snapshot != null && !durum.Snapshot.CrosshairMode && durum.Snapshot.PendingLabel == null);
            isaretle(StringTable.GetString292(), durum.Snapshot != null && durum.Snapshot.CrosshairMode);
            //
            foreach (var kisayol in ChartObjectTypes.Aliases)
                isaretle(kisayol.Key, durum.Snapshot != null && durum.Snapshot.PendingLabel == kisayol.Value);
            //
            foreach (ToolStripMenuItem menu in chartMenuItems)
                menu.Enabled = durum.Snapshot != null;
        }
        //
        private void ApplyChartStyle(string tur)
        {
            // Wraps the chart type in an applier and changes the style without clearing the hover
            // state.
            var uygulayici = new ChartStyleApplier { ChartType = tur };
            UpdateChartStyle(uygulayici.Apply, false);
        }
        //
        private void UpdateChartStyle(Action<ZalvaRa.Terminal.GrafikAyar> degistir, bool kaydir)
        {
            // Applies a change to the active chart's settings. Without an active chart, the
            // delegate is never called.
            ChartPanel gt = chartHost2.ActiveDocument;
            if (gt == null) return;
            //
            degistir(gt.Settings);
            // The hover is cleared only when the caller asks for it and the chart's OtoKaydir flag
            // is set.
            if (kaydir && gt.Settings.OtoKaydir) gt.ClearHover();
            gt.Invalidate();
            // Refreshes the toolbar so the chart-type and scroll buttons match the new settings.
            RefreshMenuState();
        }
        //
        private void SetChartLayout(string duzen)
        {
            // The host gets the new layout and the settings remember it, but settings.Save is not
            // called here.
            chartHost2.SetLayout(duzen);
            settings.GrafikDuzen = duzen;
        }
        //
        private void ToggleSingleClickMode()
        {
            // The confirmation appears only when single-click is off and has never been confirmed.
            // For example, with TekTik false and TekTikOnay false, answering Yes sets TekTikOnay
            // and turns TekTik on, and later toggles skip the dialog.
            if (!settings.TekTik && !settings.TekTikOnay)
            {
                if (MessageDialogs.Show(this, Translations.Translate(StringTable.GetString530()), Translations.Translate(StringTable.GetString531()),
                        MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes)
                    return;
                // Saving the confirmation flag means the warning is shown at most once, provided
                // the user answered Yes.
                settings.TekTikOnay = true;
            }
            //
            settings.TekTik = !settings.TekTik;
            // The new state is saved right away, so it survives a restart.
            settings.Save();
        }
        //
        private void ToggleOrderPanel()
        {
            // Flips the flag once and then applies the new value to every open chart, so all
            // charts stay in step.
            settings.IslemPaneli = !settings.IslemPaneli;
            foreach (ChartPanel gt in chartHost2.Charts)
                gt.SetPanelVisible(settings.IslemPaneli);
            settings.Save();
        }
        //
        private void UpdateViewVisibility()
        {
            // Applies the saved visibility flags to the strip and the details panel, and mirrors
            // each flag in its menu check.
            chartHost2.Strip.Visible = settings.GrafikCubuguAcik;
            ViewToggleItem.Checked = settings.GrafikCubuguAcik;
            infoPanel.Visible = settings.VeriPenceresiAcik;
            ThemeMenu.Checked = settings.VeriPenceresiAcik;
            SyncViewMenuChecks();
            // When the details panel is visible, it is refreshed for the active chart, with -1
            // passed as the second argument.
            if (infoPanel.Visible) infoPanel.ShowDetails(chartHost2.ActiveDocument, -1);
            settings.Save();
        }
        //
        private ToolStripMenuItem BuildShortcutMenu()
        {
            // The builder holds the view items that need checks, so its DropDownOpening handler
            // can update them whenever the menu opens.
            var gorunum = new ViewMenuBuilder { Host = this };
            //
            gorunum.FirstTypeItem = AddShortcutMenuItem(StringTable.GetString258(), Keys.Alt | Keys.D1, RunPrimaryMenuCommand);
            gorunum.SecondTypeItem = AddShortcutMenuItem(StringTable.GetString260(), Keys.Alt | Keys.D2, RunSecondaryMenuCommand);
            gorunum.ThirdTypeItem = AddShortcutMenuItem(StringTable.GetString262(), Keys.Alt | Keys.D3, RunTertiaryMenuCommand);
            gorunum.FourthTypeItem = AddShortcutMenuItem(StringTable.GetString264(), Keys.Alt | Keys.D4, RunQuaternaryMenuCommand);
            gorunum.LogItem = AddMenuItem(StringTable.GetString532(), StringTable.GetString18(), ToggleLogging);
            gorunum.GridItem = AddShortcutMenuItem(StringTable.GetString533(), Keys.Control | Keys.G, ToggleGridLines);
            gorunum.AutoScrollItem = AddMenuItem(StringTable.GetString272(), StringTable.GetString18(), ToggleAutoScroll);
            gorunum.ScrollItem = AddMenuItem(StringTable.GetString274(), StringTable.GetString18(), ToggleChartShift);
            gorunum.VolumeItem = AddShortcutMenuItem(StringTable.GetString534(), Keys.Control | Keys.L, ToggleVolume);
            gorunum.TradeLevelsItem = AddMenuItem(StringTable.GetString535(), StringTable.GetString18(), ToggleTradeLevels);
            //
            var ms = CreateSubmenu(StringTable.GetString536(), new ToolStripItem[]
            {
                CreateMenuItemWithShortcutText(StringTable.GetString216(), StringTable.GetString537(), null),
                AddShortcutMenuItem(StringTable.GetString538(), Keys.Control | Keys.I, ShowActiveSeriesSummary),
                CreateSubmenu(StringTable.GetString470(), new ToolStripItem[]
                {
                    AddShortcutMenuItem(StringTable.GetString539(), Keys.Control | Keys.B, ShowActiveIndicatorList),
                    CreateSeparator(),
                    AddMenuItem(StringTable.GetString540(), StringTable.GetString541(), DeleteLastObject),
                    AddMenuItem(StringTable.GetString542(), StringTable.GetString543(), DeleteSelectedObject),
                    AddMenuItem(StringTable.GetString288(), StringTable.GetString18(), DeleteAllKnownObjects),
                    AddMenuItem(StringTable.GetString544(), StringTable.GetString18(), DeleteAllObjects),
                    CreateSeparator(),
                    AddMenuItem(StringTable.GetString545(), StringTable.GetString18(), ClearActiveSelection)
                }),
                CreateMenuItemWithShortcutText(StringTable.GetString546(), StringTable.GetString547(), OnModulesClick),
                CreateSeparator(),
                gorunum.FirstTypeItem,
                gorunum.SecondTypeItem,
                gorunum.ThirdTypeItem,
                gorunum.FourthTypeItem,
                CreateSeparator(),
                BuildTimeframesMenu(),
                BuildDynamicMenu(),
                CreateSeparator(),
                gorunum.GridItem,
                gorunum.AutoScrollItem,
                gorunum.ScrollItem,
                gorunum.LogItem,
                CreateSeparator(),
                CreateMenuItemWithShortcutText(StringTable.GetString468(), StringTable.GetString548(), null),
                gorunum.VolumeItem,
                gorunum.TradeLevelsItem,
                ActiveMenu = CreateMenuItem(StringTable.GetString549(), Keys.None, OnToggleHistoryOnChartClick),
                CreateSeparator(),
                AddMenuItem(StringTable.GetString266(), StringTable.GetString550(), ZoomIn),
                AddMenuItem(StringTable.GetString268(), StringTable.GetString239(), ZoomOut),
                AddShortcutMenuItem(StringTable.GetString551(), Keys.F12, StepHoverForward),
                CreateSeparator(),
                AddShortcutMenuItem(StringTable.GetString552(), Keys.F8, ShowActiveTabDetails)
            });
            // The handler runs every time the menu is about to open, so its checks reflect the
            // chart that is active at that moment.
            ms.DropDownOpening += gorunum.OnDropDownOpening;
            return ms;
        }
        //
        private ToolStripMenuItem BuildTimeframesMenu()
        {
            // The timeframe submenu is registered in chartMenuItems, so it is disabled whenever no
            // chart is active.
            var acilir = new DropDownItemHandler { Host = this, MenuItem = CreateSubmenu(StringTable.GetString56(), new ToolStripItem[0]) };
            chartMenuItems.Add(acilir.MenuItem);
            //
            Func<string, ToolStripMenuItem> olusur = CreateTimeframeMenuItem;
            //
            var ilkGrup = CreateSubmenu(StringTable.GetString553(), new ToolStripItem[0]);
            // The first group holds eleven timeframe items.
            foreach (var ad in new[]
            {
                StringTable.FR(), StringTable.Fr(), StringTable.FS(), StringTable.Fs(),
                StringTable.FT(), StringTable.Ft(), StringTable.FU(), StringTable.Fu(),
                StringTable.FV(), StringTable.Fv(), StringTable.FW()
            })
                ilkGrup.DropDownItems.Add(olusur(ad));
            //
            var ikinciGrup = CreateSubmenu(StringTable.GetString565(), new ToolStripItem[0]);
            // The second group holds seven timeframe items.
            foreach (var ad in new[]
            {
                StringTable.FX(), StringTable.Fx(), StringTable.FY(), StringTable.Fy(),
                StringTable.FZ(), StringTable.Fz(), StringTable.fA()
            })
                ikinciGrup.DropDownItems.Add(olusur(ad));
            //
            acilir.MenuItem.DropDownItems.AddRange(new ToolStripItem[]
            {
                olusur(StringTable.FR()),
                olusur(StringTable.FT()),
                olusur(StringTable.FV()),
                olusur(StringTable.FW()),
                ilkGrup,
                CreateSeparator(),
                olusur(StringTable.FX()),
                olusur(StringTable.Fy()),
                ikinciGrup,
                CreateSeparator(),
                olusur(StringTable.fa()),
                olusur(StringTable.fB()),
                olusur(StringTable.fb())
            });
            // OnClick is attached to DropDownOpening, so it runs each time the timeframe menu
            // opens, not when an item is clicked.
            acilir.MenuItem.DropDownOpening += acilir.OnClick;
            return acilir.MenuItem;
        }
        //
        private void UpdateMenuCheckState(ToolStripDropDownItem menu)
        {
            // Walks a menu tree and checks the timeframe items whose string Tag equals the active
            // chart's Tf. With no active chart, every tagged item is unchecked.
            ChartPanel gt = chartHost2.ActiveDocument;
            foreach (ToolStripItem bilesen in menu.DropDownItems)
            {
                // Separators and other non-menu items are skipped.
                var oge = bilesen as ToolStripMenuItem;
                if (oge == null) continue;
                //
                if (oge.Tag is string)
                    oge.Checked = gt != null && gt.Settings.Tf == (string)oge.Tag;
                // The recursion reaches the nested group submenus, so a timeframe listed both at
                // the top level and in a group is checked in both places.
                if (oge.HasDropDownItems)
                    UpdateMenuCheckState(oge);
            }
        }
    }
}
