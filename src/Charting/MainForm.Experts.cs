/*
 * Runs the form's expert workflow: it shows signal records, checks pending records against live
 * bids to raise alerts, and builds the about and navigator panels. It also compiles expert files,
 * caching each resolved definition in KindDescriptions, and starts or stops an ExpertHost per
 * chart. ExtraMap holds the host running on each chart, while OrderedItems holds charts whose
 * expert is waiting for data. PublicPanels holds test runs that are started without being bound to
 * a chart. settings.AlgoAcik is a global switch that ToggleAlgorithm flips, and UpdateExpertState
 * reads it for every chart. CreateContentPanel must run before InitializeWorkspace, which
 * subscribes to Outline without a null check.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Drawing;
using App;
using Experts;
using Resources;
using ZalvaRa.Terminal;

namespace Charting
{
    public partial class MainForm : Form
    {
        #region Algo Diyalogları
        /// <summary>
        /// Shows the first selected DockCenter row in a modal dialog, but only if its Tag is a
        /// dictionary; any other Tag, or no selection, returns without doing anything. After the
        /// dialog closes, a record not flagged "Dagitildi" queues a remote delete by its id, unless
        /// the session is restricted.
        /// </summary>
        private void ShowItemDetails()
        {
            if (DockCenter.SelectedItems.Count == 0) return;
            var sinyal = DockCenter.SelectedItems[0].Tag as Dictionary<string, object>;
            if (sinyal == null) return;
            // The using block disposes the dialog and its child controls as soon as ShowDialog
            // returns.
            using (var f = new Form
            {
                Text = JsonHelper.GetString(sinyal, "AlgoSinyal"),
                StartPosition = FormStartPosition.CenterParent,
                ClientSize = new Size(620, 380),
                Font = Font,
                ShowInTaskbar = false,
                MinimizeBox = false
            })
            {
                // SelectionReset keeps the body TextBox so that its ResetSelection handler,
                // attached to Shown below, can reach it.
                var secim = new SelectionReset();
                var ust = new Label
                {
                    Dock = DockStyle.Top,
                    Height = 58,
                    Padding = new Padding(10, 8, 10, 0),
                    BackColor = ThemeManager.currentTheme.Background,
                    Text = Translations.Translate(StringTable.Hi()) + ": " + Branding.Company + "\r\n"
                         + Translations.Translate(StringTable.HJ()) + ": " + session.FullUserName + "\r\n"
                         + Translations.Translate(StringTable.GetString4()) + ": " + Formatter.FormatDateStringLong(JsonHelper.GetString(sinyal, StringTable.MA()))
                };
                // The body text turns each literal two-character "\n" sequence in "Icerik" into
                // CRLF, because a multiline TextBox only breaks lines on CRLF.
                secim.TextBox = new TextBox
                {
                    Multiline = true,
                    ReadOnly = true,
                    Dock = DockStyle.Fill,
                    ScrollBars = ScrollBars.Vertical,
                    BackColor = ThemeManager.currentTheme.Background,
                    BorderStyle = BorderStyle.None,
                    Font = new Font("Segoe UI", 10F),
                    Text = JsonHelper.GetString(sinyal, "AlgoSinyal") + "\r\n\r\n" + JsonHelper.GetString(sinyal, "Icerik").Replace("\\n", "\r\n")
                };
                var kapat = new Button
                {
                    Text = Translations.Translate("Kapat"), Dock = DockStyle.Bottom, Height = 28,
                    DialogResult = DialogResult.Cancel
                };
                // The Fill TextBox is added first because WinForms docks the last-added controls
                // first; the top label and bottom button claim their edges, and the TextBox takes
                // whatever space is left.
                f.Controls.Add(secim.TextBox);
                f.Controls.Add(ust);
                f.Controls.Add(kapat);
                // CancelButton lets Esc close the dialog, and the button's DialogResult.Cancel
                // closes it when clicked.
                f.CancelButton = kapat;
                f.Shown += secim.ResetSelection;
                f.ShowDialog(this);
            }
            // This check runs only after the modal dialog returns, so the delete is queued once
            // the user has viewed the record.
            if (!JsonHelper.GetBool(sinyal, "Dagitildi") && !session.IsRestricted)
            {
                var gonderici = new RemoteSender();
                gonderici.Owner = this;
                gonderici.Name = JsonHelper.GetString(sinyal, StringTable.Gs());
                // SendDelete runs on a thread-pool thread, so the UI thread does not wait for it.
                ThreadPool.QueueUserWorkItem(gonderici.SendDelete);
            }
        }
        private void ReloadItems()
        {
            // Hands FetchTaskRecord and FillTaskList to RunInBackground as its fetch and fill
            // steps.
            RunInBackground(FetchTaskRecord, FillTaskList);
        }

        /// <summary>
        /// Checks each pending record whose id is not yet in HistoryKeys against its instrument's
        /// Bid. A buy fires when Bid &gt;= "Fiyat" and a sell fires when Bid &lt;= "Fiyat". For
        /// example, with a target of 10.50 and a Bid of 10.52, a buy fires and a sell does not. A
        /// null set means every symbol is checked.
        /// </summary>
        private void CheckAlertThresholds(HashSet<string> algoSemboller)
        {
            if (pendingRecords.Count == 0) return;
            // The loop runs over an array copy, so changes to pendingRecords during the loop
            // cannot break the enumeration.
            foreach (var s in pendingRecords.ToArray())
            {
                var aid = JsonHelper.GetString(s, StringTable.Gs());
                if (HistoryKeys.Contains(aid)) continue;
                var ta = itemCatalog.Find(JsonHelper.GetString(s, "Talimat"));
                // Skips unknown instruments, symbols not in the given set (a null set means every
                // row changed), and instruments whose low is still zero or negative.
                if (ta == null || (algoSemboller != null && !algoSemboller.Contains(ta.DefaultName)) || ta.Bid <= 0) continue;
                var f = JsonHelper.GetDouble(s, "Fiyat");
                // Any "Taraf" value other than exactly "Buy", including a missing value or
                // different letter case, is treated as a sell.
                var buy = JsonHelper.GetString(s, "Taraf") == "Buy";
                if ((buy && ta.Bid >= f) || (!buy && ta.Bid <= f))
                {
                    // The id is recorded before the alert is sent, so each record alerts at most
                    // once even if the send fails.
                    HistoryKeys.Add(aid);
                    SendAlertEmail(s, ta, f, buy);
                }
            }
        }

        /// <summary>
        /// Always logs the alert and plays a sound. An email is built only when settings.EpostaAcik
        /// is on. The email uses the SMTP fields from settings, a title with the product name and
        /// instrument, and a body of the subject line, server version, server name and local
        /// timestamp. ReportSaver.Save then runs on the thread pool.
        /// </summary>
        private void SendAlertEmail(Dictionary<string, object> s, Instrument ta, double f, bool buy)
        {
            var kaydedici = new ReportSaver();
            kaydedici.Owner = this;
            // The subject shows the record's target price and the current Bid, both formatted by
            // the instrument.
            var konu = ta.Name + " AlgoSinyal " + (buy ? "Alış" : "Satış") + ": " + ta.FormatPrice(f) + " @ " + ta.FormatPrice(ta.Bid) + StringTable.GetString174();
            AddLogEntry(Translations.Translate("Bildirim"), konu, StringTable.dw());
            PlayAlertSound(StringTable.dw());
            if (!settings.EpostaAcik) return;
            kaydedici.Connection = new MailSettings
            {
                Host = settings.SmtpSunucu, Port = settings.SmtpPort, EnableSsl = settings.SmtpSsl,
                UserName = settings.SmtpKullanici, Password = settings.SmtpParola, FromAddress = settings.EpostaKimden, ToAddress = settings.EpostaKime
            };
            kaydedici.FileName = Master.ProductName + StringTable.GetString325() + Translations.Translate("AlgoSinyal") + ": " + ta.Name;
            // The timestamp uses the current culture's month and day names and ends with
            // milliseconds after a colon.
            kaydedici.Target = konu + "\r\n" + Translations.Translate(StringTable.mM()) + ": " + session.ServerVersion + StringTable.fj() + server.Ad + "\r\n" + DateTime.Now.ToString("d MMMM yyyy dddd HH:mm:ss:fff");
            ThreadPool.QueueUserWorkItem(kaydedici.Save);
        }
        #endregion

        #region Alarmlar
        private void ReloadWatchedItems()
        {
            RunInBackground(FetchCounters, FillAlertList);
        }
        #endregion

        #region Hoş Geldiniz
        private void BuildAboutPanel()
        {
            // Clearing first lets the panel be rebuilt on each call without stacking duplicate
            // controls.
            ScrollPanel.Controls.Clear();
            var logo = new PictureBox { Image = Branding.GetLogo(), SizeMode = PictureBoxSizeMode.Zoom, Bounds = new Rectangle(24, 16, 96, 96) };
            var firma = new Label { Text = Branding.Company, Font = new Font("Segoe UI", 15F, FontStyle.Bold), AutoSize = true, Location = new Point(140, 18) };
            var bilgi = new List<string> { Translations.Translate("Platform") + ": " + server.Ad };
            // The website and phone lines are added only when they are non-empty, so the info
            // label can have one to three lines.
            if (Branding.Website.Length > 0) bilgi.Add(Translations.Translate("Web") + ": " + Branding.Website);
            if (Branding.Phone.Length > 0) bilgi.Add(Translations.Translate("Telefon") + ": " + Branding.Phone);
            var alt = new Label { Text = string.Join("\r\n", bilgi.ToArray()), AutoSize = true, Location = new Point(142, 52), ForeColor = ThemeManager.currentTheme.MutedText };
            // The link sits below the info label, at 18 px per line plus a 4 px gap. With three
            // lines that is 52 + 54 + 4 = 110.
            var link = new LinkLabel { Text = server.Url, AutoSize = true, Location = new Point(142, 52 + 18 * bilgi.Count + 4) };
            link.LinkClicked += OnLinkClicked;
            ScrollPanel.Controls.AddRange(new Control[] { logo, firma, alt, link });
        }
        #endregion

        #region Uzman Paneli
        /// <summary>
        /// Builds the navigator panel and wires its page, folder, item, file, archive and profile
        /// events to the form. It then puts LeftPanel above the navigator in a horizontal
        /// SplitContainer. This sets the Outline and SplitView fields that later methods rely on.
        /// </summary>
        private Control CreateContentPanel()
        {
            Outline = new NavigationPanel(Branding.Company) { Dock = DockStyle.Fill };
            Outline.InfoBar.AddCloseHandler(CollapseNavigation);
            Outline.PageActivated += OnNavigatorPageActivated;
            Outline.FolderActivated += OnNavigatorFolderActivated;
            Outline.ItemActivated += OnNavigatorItemActivated;
            Outline.FileActivated += OnNavigatorFileActivated;
            Outline.ArchiveExpanding += OnArchiveExpanding;
            Outline.ProfileActivated += OnNavigatorProfileActivated;
            Outline.NavTree.ContextMenuStrip = CreateContextMenu();
            // FixedPanel.Panel2 keeps the navigator's height steady when the window is resized,
            // and OnSplitViewSizeChanged handles the rest.
            SplitView = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, SplitterWidth = 4, FixedPanel = FixedPanel.Panel2, BackColor = ThemeManager.currentTheme.Surface };
            SplitView.Panel1.Controls.Add(LeftPanel);
            SplitView.Panel2.Controls.Add(Outline);
            SplitView.SplitterMoved += OnSplitterMoved;
            SplitView.SizeChanged += OnSplitViewSizeChanged;
            return SplitView;
        }

        /// <summary>
        /// Places the splitter so the bottom panel is settings.NavYukseklik tall, but at least 80
        /// px, and the top panel is at least 60 px. For example, Height 600, NavYukseklik 200 and
        /// SplitterWidth 4 give 396; a NavYukseklik of 50 is raised to 80, giving 516.
        /// </summary>
        private void ApplySplitterLayout()
        {
            try
            {
                // The layout is skipped when either panel is collapsed or the container is 150 px
                // or shorter. Any exception from the assignment is ignored, leaving the previous
                // distance.
                if (!SplitView.Panel1Collapsed && !SplitView.Panel2Collapsed && SplitView.Height > 150)
                    SplitView.SplitterDistance = Math.Max(60, SplitView.Height - Math.Max(80, settings.NavYukseklik) - SplitView.SplitterWidth);
            }
            catch { }
        }

        private void UpdatePanelVisibility()
        {
            if (SplitView == null) return;
            // The outer MwSplit panel collapses only when both the market-watch and navigator
            // flags are off; each inner panel follows its own flag.
            MwSplit.Panel1Collapsed = !settings.MwAcik && !settings.NavAcik;
            SplitView.Panel1Collapsed = !settings.MwAcik;
            SplitView.Panel2Collapsed = !settings.NavAcik;
            if (ExitMenuItem != null) ExitMenuItem.Checked = settings.NavAcik;
            // The splitter is reapplied because ApplySplitterLayout only positions it when both
            // panels are visible.
            ApplySplitterLayout();
        }

        private ToolStripMenuItem CreateNavToggleItem()
        {
            // The item is kept in ExitMenuItem so that UpdatePanelVisibility can sync its check
            // mark with settings.NavAcik.
            ExitMenuItem = CreateMenuItem("Navigator Penceresi", Keys.Control | Keys.N, OnToggleNavigation);
            return ExitMenuItem;
        }

        private ContextMenuStrip CreateContextMenu()
        {
            // ContextMenuState holds the four items whose state depends on the selection, so that
            // its UpdateMenus, run on each Opening, can adjust them. The remaining items are
            // fixed.
            var durum = new ContextMenuState();
            durum.Owner = this;
            var m = new ContextMenuStrip();
            durum.AttachExpertItem = CreateMenuItem("Uzman Aç...", Keys.None, OnAttachExpertClick);
            durum.ToggleAlgoItem = CreateMenuItem("Algo Aç/Kapat", Keys.None, OnToggleAlgoClick);
            durum.EditMenu = CreateMenuItem("Test", Keys.None, OnOpenRecordClick);
            durum.DeleteMenu = CreateMenuItem("Yenile", Keys.None, OnOpenInNewWindowClick);
            var yeni = CreateMenuItem("Yeni Uzman Ekle", Keys.None, OnNewClick);
            var durdur = CreateMenuItem("Durdur", Keys.None, OnDeleteClick);
            var kaldir = CreateMenuItem("Navigator Panelden Kaldır", Keys.None, OnExportClick);
            var ac = CreateMenuItem(StringTable.mQ(), Keys.None, OnOpenFolderClick);
            var klasor = CreateMenuItem("Klasoru Goster...", Keys.None, OnPrintClick);
            m.Items.AddRange(new ToolStripItem[] { durum.AttachExpertItem, durum.ToggleAlgoItem, durum.EditMenu, durum.DeleteMenu, CreateSeparator(), yeni, durdur, kaldir, CreateSeparator(), ac, klasor });
            m.Opening += durum.UpdateMenus;
            return m;
        }
        #endregion

        #region Uzmanlar
        /// <summary>
        /// Creates the AccountMonitor and hooks its callbacks to the form, then starts its work on
        /// the thread pool. It extracts bundled experts and refreshes the navigator trees. It then
        /// watches the experts folder, enables the expert toolbar button and queues charts that
        /// already have an expert. Outline must already exist here.
        /// </summary>
        private void InitializeWorkspace()
        {
            Selection = new AccountMonitor(session, itemCatalog);
            // IsBusy mirrors the global algo switch; ToggleAlgorithm keeps it in sync later.
            Selection.IsBusy = settings.AlgoAcik;
            Selection.IsRunning = session.HasPermission(StringTable.GZ());
            Selection.TradeNotified = OpenNodeDocument;
            Selection.MessageLogged = OpenRecordAt;
            Selection.PositionNotified = ApplyNodeName;
            Selection.DealNotified = ProcessNode;
            Selection.SnapshotReceived = SetPendingData;
            ThreadPool.QueueUserWorkItem(OnSelectionChanged);
            ExtractEmbeddedResources();
            WatchCacheFolder();
            RefreshAccounts();
            Outline.AccountSelected += ChangeAccount;
            RefreshSuggestions();
            BindRefreshButton();
            try
            {
                // The folder is created first because FileSystemWatcher throws for a path that
                // does not exist. Any failure here is swallowed, leaving no watcher.
                Directory.CreateDirectory(ExpertCompiler.ExpertsFolder());
                ConfigWatcher = new FileSystemWatcher(ExpertCompiler.ExpertsFolder());
                ConfigWatcher.IncludeSubdirectories = true;
                ConfigWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite;
                // With SynchronizingObject set to the form, the watcher's handlers run on the UI
                // thread.
                ConfigWatcher.SynchronizingObject = this;
                // Changed, Created and Deleted share one handler; Renamed needs its own because it
                // passes RenamedEventArgs.
                FileSystemEventHandler degisti = OnFileChanged2;
                ConfigWatcher.Changed += degisti;
                ConfigWatcher.Created += degisti;
                ConfigWatcher.Deleted += degisti;
                ConfigWatcher.Renamed += OnFileRenamed2;
                ConfigWatcher.EnableRaisingEvents = true;
            }
            catch { }
            ToolStripButton uzmanDur;
            if (ButtonsByKey.TryGetValue("Uzman", out uzmanDur))
            {
                uzmanDur.Enabled = true;
                uzmanDur.Click += OnBackgroundRefresh;
            }
            // Runs last, once Selection is set, because RefreshExpertFiles does nothing while
            // Selection is null.
            RefreshExpertFiles();
        }

        /// <summary>
        /// Queues every chart that has an expert file set but is neither running in ExtraMap nor
        /// already in OrderedItems. Its caption becomes the file stem, so a chart is never queued
        /// twice.
        /// </summary>
        private void RefreshExpertFiles()
        {
            if (Selection == null || chartHost2 == null) return;
            foreach (ChartPanel chart in chartHost2.Charts)
            {
                if (chart.Settings.Uzman == null || string.IsNullOrEmpty(chart.Settings.Uzman.Dosya)) continue;
                if (ExtraMap.ContainsKey(chart) || OrderedItems.Contains(chart)) continue;
                chart.Caption = ExpertCompiler.GetFileStem(chart.Settings.Uzman.Dosya);
                OrderedItems.Add(chart);
                UpdateExpertState(chart);
            }
        }

        /// <summary>
        /// Chooses a target in priority order: the selected navigator file (loaded with secimden
        /// true), then the selected page or folder path, then the active chart's expert file. If
        /// there is none, it opens the editor window.
        /// </summary>
        private void OpenSelectedFile()
        {
            var secili = Outline != null ? Outline.GetSelectedFilePath() : null;
            if (secili != null) { LoadExpertFile(secili, true); return; }
            var s = Outline != null ? (Outline.GetSelectedPagePath() ?? Outline.GetSelectedFolderPath()) : null;
            if (s == null)
            {
                ChartPanel aktif = chartHost2.ActiveDocument;
                if (aktif != null && aktif.Settings.Uzman != null) s = aktif.Settings.Uzman.Dosya;
            }
            if (s != null) LoadExpertFile(s, false); else ShowEditorWindow();
        }
        #endregion

        #region Chart Sürükle-Bırak
        private void WireDragDrop(ChartPanel grafik)
        {
            // Each chart gets its own DropHandler bound to it, while DragEnter uses one shared
            // form handler.
            var birak = new DropHandler();
            birak.Target = grafik;
            birak.Owner = this;
            grafik.AllowDrop = true;
            grafik.DragEnter += OnDragEnter;
            grafik.DragDrop += birak.HandleDrop;
        }
        #endregion

        #region Uzman Yükle
        /// <summary>
        /// Creates the 700 ms WinForms timer on first use. Stop followed by Start restarts the
        /// countdown, so a burst of calls yields a first Tick 700 ms after the latest call.
        /// </summary>
        private void StartDebounceTimer()
        {
            if (AutoRefreshTimer == null)
            {
                AutoRefreshTimer = new System.Windows.Forms.Timer { Interval = 700 };
                AutoRefreshTimer.Tick += OnTimerElapsed;
            }
            AutoRefreshTimer.Stop();
            AutoRefreshTimer.Start();
        }

        private void RefreshSuggestions()
        {
            if (Outline == null) return;
            // Rebuilds the expert file tree from the experts folder and the nested tree from the
            // cached files, each with its own config lookup.
            Outline.RebuildPathTree(ExpertCompiler.ListExpertFiles(), GetConfigValue);
            Outline.RebuildNestedFileTree(ResultCache.GetCachedFiles(), GetPrefixedConfigValue);
        }

        public void RefreshAccounts()
        {
            if (Outline == null) return;
            Outline.RebuildAccountTree(settings.Hesaplar, server.Ad, session.UserCode, session.ServerVersion, session.FullUserName);
        }
        /// <summary>
        /// Copies each embedded resource whose name passes StartsWithPrefix into the experts
        /// folder, after dropping the first 6 characters of the name. Files that already exist are
        /// left untouched. Any exception stops the whole loop and is logged as a warning.
        /// </summary>
        private void ExtractEmbeddedResources()
        {
            try
            {
                var asm = System.Reflection.Assembly.GetExecutingAssembly();
                var adlar = asm.GetManifestResourceNames();
                foreach (var ad in adlar.Where(StartsWithPrefix))
                {
                    var goreli = ad.Substring(6);
                    string hedef;
                    // "Strateji\\" is 9 characters. A relative name like "Strateji\\Ornek.cs" goes
                    // to the StringTable.En() subfolder's Uzmanlar as Ornek.cs, and any other name
                    // goes straight under Uzmanlar.
                    if (goreli.StartsWith("Strateji\\", StringComparison.OrdinalIgnoreCase))
                        hedef = Path.Combine(ExpertCompiler.ExpertsFolder(), StringTable.En(), "Uzmanlar", goreli.Substring(9));
                    else
                        hedef = Path.Combine(ExpertCompiler.ExpertsFolder(), "Uzmanlar", goreli);
                    if (File.Exists(hedef)) continue;
                    // Backslashes in the relative name become subfolders, and CreateDirectory
                    // builds every missing level.
                    Directory.CreateDirectory(Path.GetDirectoryName(hedef));
                    using (var kaynak = asm.GetManifestResourceStream(ad))
                    using (var cikis = File.Create(hedef))
                        kaynak.CopyTo(cikis);
                }
            }
            catch (Exception ex)
            {
                AddLogEntry(Translations.Translate("Uyarı"), ex.Message, StringTable.dw());
            }
        }

        private void BindRefreshButton()
        {
            ToolStripButton algo;
            if (!ButtonsByKey.TryGetValue(StringTable.GetString240(), out algo)) return;
            algo.Enabled = true;
            // Removing the handler before adding it keeps exactly one subscription however often
            // this runs.
            algo.Click -= ToggleAlgorithm;
            algo.Click += ToggleAlgorithm;
            UpdateAlgoButton();
        }

        /// <summary>
        /// Brings the algo switch to the requested state by toggling only when it differs, so a
        /// call that matches the current state does nothing.
        /// </summary>
        private void DataCache(bool ac)
        {
            if (settings.AlgoAcik != ac) ToggleAlgorithm(null, null);
        }

        /// <summary>
        /// Flips and saves the global switch, passes it to the AccountMonitor, logs the change and
        /// refreshes the button and chart states. It accepts null arguments when called from
        /// DataCache.
        /// </summary>
        private void ToggleAlgorithm(object nesne, EventArgs e)
        {
            settings.AlgoAcik = !settings.AlgoAcik;
            settings.Save();
            if (Selection != null) Selection.IsBusy = settings.AlgoAcik;
            AddLogEntry(Translations.Translate("Uyarı"), Translations.Translate(settings.AlgoAcik ? "AlgoAcildi" : "AlgoKapatildi"), StringTable.GetString324());
            UpdateAlgoButton();
        }

        private void UpdateAlgoButton()
        {
            ToolStripButton algo;
            if (!ButtonsByKey.TryGetValue(StringTable.GetString240(), out algo)) return;
            algo.Image = IconFactory.GetIcon(settings.AlgoAcik ? StringTable.GetString1336() : StringTable.GetString240());
            algo.Checked = settings.AlgoAcik;
            algo.ToolTipText = Translations.Translate(settings.AlgoAcik ? "AlgoAcikDeyiyor" : "AlgoKapatDeyeni");
            // Every chart with a host is refreshed, because UpdateExpertState reads
            // settings.AlgoAcik.
            foreach (var kayit in ExtraMap) UpdateExpertState(kayit.Key);
        }
        #endregion

        #region Uzmanı Çalıştır
        /// <summary>
        /// Compiles the file, collecting messages in altin. It reuses a cached definition by
        /// compiled key, or otherwise resolves one through TanimResolver and ResultCache.Alinmazken
        /// with the value 5000. If that returns nothing, a definition carrying the error text is
        /// used instead. It returns null on any error, then logs and counts the messages.
        /// </summary>
        private ScriptRecord LoadExpertFile(string dosya, bool secimden, bool zorla = false)
        {
            var altin = new List<string>();
            var sw = Stopwatch.StartNew();
            ScriptRecord sonuc = null;
            Cursor = Cursors.WaitCursor;
            try
            {
                var anahtar = new ItemKeyHolder();
                anahtar.Key = ExpertCompiler.CompileExpertDll(dosya, altin, secimden);
                if (anahtar.Key != null)
                {
                    KumTanim kum;
                    // Both the read here and the write below lock KindDescriptions.
                    lock (KindDescriptions) KindDescriptions.TryGetValue(anahtar.Key, out kum);
                    if (kum == null)
                    {
                        string hata;
                        var cozucu = new TanimResolver();
                        cozucu.KeyHolder = anahtar;
                        cozucu.Motor = SandboxHost.GetOrCreateMotor();
                        kum = ResultCache.Alinmazken(cozucu.ResolveTanim, 5000, out hata) ?? new KumTanim { Meta = new OzelSonuc { Hata = hata } };
                    }
                    if (kum.Meta != null && kum.Meta.Hata != null)
                    {
                        altin.Add(dosya + " -> " + kum.Meta.Hata);
                    }
                    else
                    {
                        // Only definitions without an error are cached, so a failed file is
                        // resolved again on the next call.
                        lock (KindDescriptions) KindDescriptions[anahtar.Key] = kum;
                        sonuc = new ScriptRecord { Label = anahtar.Key, Definition = kum };
                    }
                }
            }
            catch (Exception ex)
            {
                altin.Add(dosya + ": " + ex.Message);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
            int uyari = altin.Count(ContainsNyToken);
            // A failure with no message matching ContainsNyMarker still counts as one error. For
            // example, 2 messages matching ContainsNyToken plus a null result give toplam 3.
            int hata2 = (sonuc == null && !altin.Any(ContainsNyMarker)) ? 1 : 0;
            int toplam = uyari + hata2;

            int indeks = altin.Count(ContainsIqMarker);
            // Each file's entry in Aliases is set to a marker string when the load fails and
            // cleared to null when it succeeds.
            Aliases[dosya] = (sonuc == null) ? StringTable.GetString320() : (string)null;

            TabOrder = altin;
            // Kapsamlı hatayı Uzmanlar sekmesine otomatik olarak yaz
            if (zorla || sonuc == null || indeks > 0)
            {
                // At most 50 messages are logged, followed by one summary line with the counts and
                // elapsed milliseconds.
                foreach (var x2 in altin.Take(50)) AppendLogEntry(Translations.Translate("Terminal"), x2, x2.Contains("[ozel]") ? StringTable.dw() : StringTable.GetString320());
                string baslik = Translations.Translate("Terminal");
                string iletisim = string.Format(StringTable.mU(), dosya, toplam, Translations.Translate("Cokusu"), indeks, Translations.Translate("MsAdim"), sw.ElapsedMilliseconds);
                AppendLogEntry(baslik, iletisim, (sonuc == null) ? StringTable.GetString320() : StringTable.GetString324());
                // On failure outside a refresh, the toolbox is opened on page 8 so the messages
                // are visible.
                if (sonuc == null && !IsRefreshing) { settings.ToolboxAcik = true; ApplyPanelVisibility(); BackupWorkspace.SelectPage(8); }
            }
            // The trees are rebuilt on every call, whether the load succeeded or failed.
            RefreshSuggestions();
            return sonuc;
        }

        /// <summary>
        /// Runs a script-type expert once as a test on the chart. It forces the log output, rejects
        /// non-script experts, requires RegisterExpert to succeed and asks for inputs unless a
        /// startup argument is set. The host is tracked in PublicPanels rather than ExtraMap, so
        /// the chart's own expert state is unchanged.
        /// </summary>
        public void RunExpert(ChartPanel grafik, string dosya)
        {
            if (grafik == null)
            {
                statusLabel.Text = Translations.Translate("GrafigeUzmanEklenebilir");
                return;
            }
            var uzman = LoadExpertFile(dosya, false, true);
            if (uzman == null)
            {
                Caption = "UzmanSonuclandirilamadi";
                return;
            }

            if (!uzman.IsScript)
            {
                MessageDialogs.Show(this, Translations.Translate("TerminalModuleIslemci64"), Translations.Translate(StringTable.En()), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Caption = "UzmanSonuclandirilamadi_2";
                return;
            }

            if (!RegisterExpert(dosya, uzman))
            {
                Caption = "UzmanKullaniciAciklamaGeri";
                return;
            }

            var ayar = new UzmanAyar { Dosya = dosya };
            if (uzman.Definition.Girdiler.Length > 0 && Program.StartupArgument == null)
            {
                using (var d = new SettingsDialog(ayar, uzman.Definition, grafik.GetTitle()))
                    if (d.ShowDialog(this) != DialogResult.OK) return;
            }

            // A test run needs the chart's bars already loaded; unlike ActivateExpert, it is not
            // queued for later.
            if (grafik.Instrument == null || grafik.Series == null || !grafik.Series.IsLoaded) { statusLabel.Text = Translations.Translate("GrafikVeriUzmanGelecek"); return; }

            var p = new ExpertHost(Selection, grafik, ayar, uzman);
            p.IsTester = true;
            // HandleExpertFinished removes tester hosts from PublicPanels under the same lock.
            lock (PublicPanels) PublicPanels.Add(p);
            Selection.Snapshot = Selection.BuildAccountSnapshot(StateMap, EvaluateCurrent, EvaluateDefault);
            p.Start(AccountMonitor.BuildSymbolInfo(grafik.Instrument, grafik.Settings.Tf), grafik.Series.Bars.ToArray());
            Caption = "UzmanUygulamaGeriye";
        }

        #endregion

        #region Uzman Listesi
        public void ShowExpertCatalog()
        {
            // Only one editor is kept; an open, undisposed one is brought forward instead of
            // creating another.
            if (VariableEditor != null && !VariableEditor.IsDisposed) { VariableEditor.Activate(); return; }
            VariableEditor = new VariableEditorForm(PromptForName);
            VariableEditor.Show(this);
        }

        /// <summary>
        /// Attaches a non-script expert to the chart, while script experts are handed to RunExpert.
        /// When the chart already uses the same file, compared case-insensitively, its inputs and
        /// AlgoIzin pre-fill the dialog. The inputs are copied into a new dictionary, so Cancel
        /// leaves the chart's settings untouched.
        /// </summary>
        private void EditExpertSettings(ChartPanel grafik, string dosya)
        {
            if (grafik == null) { statusLabel.Text = Translations.Translate("GrafigeUzmanEklenebilir"); return; }
            ScriptRecord uzman = LoadExpertFile(dosya, false);
            if (uzman == null) return;
            if (uzman.IsScript)
            {
                RunExpert(grafik, dosya);
                return;
            }
            if (!RegisterExpert(dosya, uzman)) return;
            var ayar = new UzmanAyar { Dosya = dosya };
            if (grafik.Settings.Uzman != null && string.Equals(grafik.Settings.Uzman.Dosya, dosya, StringComparison.OrdinalIgnoreCase))
            {
                ayar.Girdiler = new Dictionary<string, string>(grafik.Settings.Uzman.Girdiler);
                ayar.AlgoIzin = grafik.Settings.Uzman.AlgoIzin;
            }
            using (var d = new SettingsDialog(ayar, uzman.Definition, grafik.GetTitle()))
                if (d.ShowDialog(this) != DialogResult.OK) return;
            // Stop comes before the assignment because reset 1 nulls Settings.Uzman and saves the
            // layout.
            StopExpert(grafik, 1);
            grafik.Settings.Uzman = ayar;
            SaveChartLayout();
            ActivateExpert(grafik, uzman);
        }

        /// <summary>
        /// Starts the chart's configured expert once bars are loaded; until then it puts the chart
        /// in OrderedItems and shows the file stem. It does nothing if the chart has no instrument
        /// or series.
        /// </summary>
        private void ActivateExpert(ChartPanel grafik, ScriptRecord uzman)
        {
            if (grafik.Instrument == null || grafik.Series == null) return;
            if (!grafik.Series.IsLoaded)
            {
                if (!OrderedItems.Contains(grafik)) OrderedItems.Add(grafik);
                grafik.Caption = ExpertCompiler.GetFileStem(grafik.Settings.Uzman.Dosya);
                UpdateExpertState(grafik); return;
            }

            var p = new ExpertHost(Selection, grafik, grafik.Settings.Uzman, uzman);
            // The new host goes into ExtraMap, and chart actions are routed to its
            // QueueGraphEvent.
            ExtraMap[grafik] = p;
            Selection.Snapshot = Selection.BuildAccountSnapshot(StateMap, EvaluateCurrent, EvaluateDefault);
            grafik.StatusText = null;
            grafik.Objects = null;
            grafik.ActionInvoked = p.QueueGraphEvent;
            grafik.Caption = p.ProgramName;
            p.Start(AccountMonitor.BuildSymbolInfo(grafik.Instrument, grafik.Settings.Tf), grafik.Series.Bars.ToArray());
            UpdateExpertState(grafik);
        }

        /// <summary>
        /// Removes the chart from both the waiting list and ExtraMap, passes reset to the host's
        /// Stop and detaches drawing and actions. Reset 1 or 4 also clears the caption and status
        /// text. Only reset 1 drops Settings.Uzman and saves the layout, so other values, such as
        /// 3, keep the chart's expert for a restart.
        /// </summary>
        private void StopExpert(ChartPanel grafik, int reset)
        {
            OrderedItems.Remove(grafik);
            ExpertHost eski;
            if (ExtraMap.TryGetValue(grafik, out eski)) { ExtraMap.Remove(grafik); eski.Stop(reset); }
            grafik.Objects = null;
            grafik.ActionInvoked = null;
            grafik.Invalidate();
            if (reset == 1 || reset == 4)
            {
                grafik.Caption = null;
                grafik.StatusText = null;
                if (reset == 1) { grafik.Settings.Uzman = null; SaveChartLayout(); }
            }
            UpdateExpertState(grafik);
        }

        /// <summary>
        /// A finished tester host only leaves PublicPanels. A chart host clears the chart and drops
        /// its expert only if it is still the host registered in ExtraMap, so an older host
        /// finishing late cannot clear a newer one.
        /// </summary>
        private void HandleExpertFinished(ExpertHost uzmanu)
        {
            if (uzmanu.IsTester) { lock (PublicPanels) PublicPanels.Remove(uzmanu); return; }
            ExpertHost secili;
            if (ExtraMap.TryGetValue(uzmanu.Chart, out secili) && secili == uzmanu)
            {
                ExtraMap.Remove(uzmanu.Chart);
                uzmanu.Chart.Caption = null;
                uzmanu.Chart.StatusText = null;
                uzmanu.Chart.Objects = null;
                uzmanu.Chart.ActionInvoked = null;
                uzmanu.Chart.Settings.Uzman = null;
                SaveChartLayout();
                uzmanu.Chart.Invalidate();
            }
            UpdateExpertState(uzmanu.Chart);
        }

        /// <summary>
        /// Sets the chart's end flag to 1 only when its host is running, the global switch is on,
        /// and the chart's expert has AlgoIzin. If any of these is false, for example the switch
        /// being off, the flag is 0.
        /// </summary>
        private void UpdateExpertState(ChartPanel grafik)
        {
            ExpertHost u;
            bool ac = ExtraMap.TryGetValue(grafik, out u) && u.IsRunning;
            grafik.end = ac && settings.AlgoAcik && grafik.Settings.Uzman != null && grafik.Settings.Uzman.AlgoIzin ? 1 : 0;
            grafik.Invalidate();
        }

        /// <summary>
        /// When the chart's graph changes, the switch is turned off globally if
        /// settings.AlgoGrafikDegisince asks for it. The host is then stopped with reset 3, which
        /// keeps Settings.Uzman, and the chart is put back in OrderedItems to restart.
        /// </summary>
        private void OnAlgoGraphChanged(ChartPanel grafik)
        {
            if (settings.AlgoGrafikDegisince && settings.AlgoAcik && ExtraMap.ContainsKey(grafik)) DataCache(false);
            ExpertHost u;
            if (!ExtraMap.TryGetValue(grafik, out u)) return;
            ExtraMap.Remove(grafik);
            u.Stop(3);
            if (!OrderedItems.Contains(grafik)) OrderedItems.Add(grafik);
        }

        #endregion
    }
}
