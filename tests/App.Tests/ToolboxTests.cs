/*
 * Drives the main window against a local backend started on a free port for each test, reaching
 * its private grids, panes and handlers by reflection. Each test opens a MainForm over the
 * signed-in session, then polls with Until while pumping the message loop, because the window
 * fills its grids from background polls. OnDialog answers modal dialogs; its timer must be armed
 * before the call that shows the dialog, since that call blocks until the dialog closes. Press
 * routes keys so the window's shortcuts get the first chance, as in the real message loop.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Charting;
using Resources;
using Xunit;
using ZalvaRa.Terminal;

namespace App.Tests
{
    /// <summary>The main window's toolbox tabs, the navigator's archive of registered experts and the experts' trade tags against the backend stand-in; they share the process-wide settings folder, so they run with AppTests.</summary>
    [Collection("App")]
    public class ToolboxTests : IDisposable
    {
        /// <summary>
        /// A free port from ScreenTests, chosen anew for each test, so neither the broker nor the
        /// sync name built from it clashes with another test's.
        /// </summary>
        readonly int port;
        readonly Backend.Broker broker;
        readonly TSunucu server;
        readonly ApiSession session;

        public ToolboxTests()
        {
            // The settings folder comes from this variable. It is set to a fresh temporary folder
            // only when unset, so the first test in the process picks the folder and every later
            // test in the collection keeps it.
            if (Environment.GetEnvironmentVariable(StringTable.aeR()) == null)
                Environment.SetEnvironmentVariable(StringTable.aeR(), Path.Combine(Path.GetTempPath(), "toolbox-tests-" + Guid.NewGuid().ToString("N")));
            port = ScreenTests.FreePort();
            // Backend.S.Load runs with ApiSession's assembly before the broker starts; the broker
            // reads backend.conf from the test output folder and listens on the chosen port.
            Backend.S.Load(typeof(ApiSession).Assembly);
            broker = new Backend.Broker(Backend.Config.Read(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "backend.conf")), port, 7);
            broker.Start();
            server = new TSunucu { Ad = "StandIn-Demo", Url = "http://127.0.0.1:" + port + "/api", Tenant = "standin", Tur = StringTable.Tw() };
            session = new ApiSession(server);
            // xUnit builds a new instance for each test, so every test starts with its own broker
            // and a freshly signed-in demo session.
            session.SignIn("demo@example.com", "demo123", null);
        }

        /// <summary>
        /// xUnit calls this after each test, so the broker stops and frees its port even when the
        /// test fails.
        /// </summary>
        public void Dispose() { broker.Stop(); }

        /// <summary>
        /// The field lookup always goes through MainForm's type, so target must be a MainForm. A
        /// name that does not exist yields a null FieldInfo and a NullReferenceException.
        /// </summary>
        static object Member(object target, string name) { return typeof(MainForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target); }
        /// <summary>
        /// Unlike Member, this looks the method up on the target's own type, so it also works on
        /// the navigator. A single null argument must be wrapped as new object[] { null },
        /// otherwise args would itself be null.
        /// </summary>
        static object Call(object target, string name, params object[] args) { return target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args); }

        static void Until(Func<bool> done)
        {
            // Waits up to 20 seconds, pumping messages and sleeping 20 ms between checks, so
            // timers, poll callbacks and Invoke calls reach the window. The closing Assert fails
            // the test on timeout rather than letting it hang.
            for (DateTime until = DateTime.Now.AddSeconds(20); !done() && DateTime.Now < until; System.Threading.Thread.Sleep(20)) Application.DoEvents();
            Assert.True(done());
        }

        /// <summary>Hands the next modal dialog holding a <typeparamref name="T"/> to <paramref name="act"/> once it shows.</summary>
        internal static void OnDialog<T>(Action<Form> act) where T : Control
        {
            // A Windows Forms timer ticks on the UI thread, including inside the nested loop of
            // ShowDialog, so it can drive the dialog while the caller is still blocked in the call
            // that opened it.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // Only a modal form with a T among its direct child controls matches, so a T
                // nested inside a panel is not found. With no match, the timer tries again 100 ms
                // later.
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Controls.OfType<T>().Any());
                if (dialog == null) return;
                // The timer stops before act runs, so one call answers exactly one dialog.
                timer.Stop();
                act(dialog);
            };
            timer.Start();
        }

        /// <summary>Selects a row of a grid on a hidden tab page, which tracks selection once it has its handle.</summary>
        static void Select(ListViewItem row) { Assert.NotEqual(IntPtr.Zero, row.ListView.Handle); row.Selected = true; }

        MainForm Open(TAyar settings)
        {
            // Show rather than ShowDialog, so the test keeps control and drives the window through
            // Until.
            var window = new MainForm(settings, session, server, ServerBranding.Load(server));
            window.Show();
            return window;
        }

        [Fact]
        public void SavedChartsAreSyncedWithTheAccountAndOneTooLargeToSendStaysOnDisk()
        {
            ChartStorage.SaveChart("synced", new GrafikAyar { Kod = "EURUSD", Tf = "H1" });
            string large = Path.Combine(TAyar.Klasor, StringTable.iv(), "large" + StringTable.GetString1945());
            // At 1,000,001 characters, this file is the one the test treats as too large to send;
            // sync must leave it on disk.
            File.WriteAllText(large, new string('x', 1000001));
            // Sync runs under a per-port name, so each test's account entry is separate. The large
            // file must survive two passes.
            SettingsSync.StartSync(session.apiClient, "sync-" + port);
            SettingsSync.RunSync();
            SettingsSync.RunSync();
            Assert.True(File.Exists(large));
            // Lists the keys stored for the account and reads each key's name; the saved chart
            // must appear under the file name BuildFileName gives it.
            var keys = JsonHelper.AsArray(JsonHelper.GetValue(JsonHelper.AsDictionary(session.apiClient.Get(StringTable.GetString1416())), StringTable.GetString1417()));
            Assert.Contains(SettingsSync.BuildFileName(StringTable.GetString237(), "synced"), keys.Select(k => JsonHelper.GetString(JsonHelper.AsDictionary(k), StringTable.GetString1423())));
            // Removed by hand because the settings folder outlives the test and is shared by the
            // whole collection.
            File.Delete(large);
        }

        [Fact]
        public void ToolboxTabsListTheBrokersLinksEventsAndMailAndOpeningAMailMarksItRead()
        {
            using (MainForm window = Open(new TAyar()))
            {
                // These three ListViews are the links, calendar and mail tabs, as the assertions
                // below read them.
                var links = (ListView)Member(window, "DockBottom");
                var calendar = (ListView)Member(window, "DockFloating");
                var mail = (ListView)Member(window, "DockCenter");
                // The counts are the local backend's data: two links, three events and two mails.
                // The grids fill from background loads, hence the wait.
                Until(() => links.Items.Count == 2 && calendar.Items.Count == 3 && mail.Items.Count == 2);
                Assert.Equal(new[] { "Gold holds its gains", "EURUSD weekly outlook" }, links.Items.Cast<ListViewItem>().Select(row => row.Text));
                // Only the first event's cells at indices 1, 2, 5 and 6 are compared.
                Assert.Equal(new[] { "US", "Consumer prices", "2.9%", "2.8%" }, calendar.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(cell => cell.Text).Where((text, i) => i == 1 || i == 2 || i == 5 || i == 6));
                // Both mails start in bold; the final check relies on that.
                Assert.True(mail.Items[0].Font.Bold && mail.Items[1].Font.Bold);

                string shown = null;
                // Armed before ShowItemDetails, which shows the mail text in a modal dialog and
                // returns only after this handler closes it, so shown is already set when the next
                // assertion runs.
                OnDialog<TextBox>(dialog => { shown = dialog.Controls.OfType<TextBox>().Single().Text; dialog.Close(); });
                Select(mail.Items[0]);
                Call(window, "ShowItemDetails");
                Assert.Contains("Markets close early on 24 and 31 December.", shown);
                // Opening the first mail marks it on the account. The grid then reloads with the
                // same two mails, the first no longer bold and the second unchanged.
                Until(() => mail.Items.Count == 2 && !mail.Items[0].Font.Bold);
                Assert.True(mail.Items[1].Font.Bold);
                window.Close();
            }
        }

        [Fact]
        public void AlertSetInTheAlertsTabIsListedAndDeletedAgain()
        {
            using (MainForm window = Open(new TAyar { MwSecili = "GBPUSD" }))
            {
                var alerts = (ListView)Member(window, "DockHidden");
                // Waits until the catalog holds GBPUSD, the symbol preselected through MwSecili,
                // before the alert dialog opens.
                Until(() => ((InstrumentSet)Member(window, "itemCatalog")).Find("GBPUSD") != null);
                OnDialog<NumericUpDown>(dialog => { dialog.Controls.OfType<NumericUpDown>().Single().Value = 1.3m; dialog.AcceptButton.PerformClick(); });
                // The alert row appears only after a round trip to the backend.
                Call(window, "ShowEditDialog", new object[] { null });
                Until(() => alerts.Items.Count == 1);
                Assert.Equal("GBPUSD", alerts.Items[0].Text);
                // The row's Tag holds the alert as a dictionary, whose price field must read back
                // 1.3.
                Assert.Equal(1.3, JsonHelper.GetDouble((System.Collections.Generic.Dictionary<string, object>)alerts.Items[0].Tag, StringTable.GetString659()));

                // Set above the price, it fires once when the price rises to it, with a refresh naming every row (null) too.
                var fired = (System.Collections.Generic.HashSet<string>)Member(window, "HistoryKeys");
                Instrument pound = ((InstrumentSet)Member(window, "itemCatalog")).Find("GBPUSD");
                // Chosen by its parameter list, so the overload taking a HashSet<string> is the
                // one invoked.
                MethodInfo refresh = typeof(MainForm).GetMethod("RefreshItems", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(System.Collections.Generic.HashSet<string>) }, null);
                // At 1.29, below the 1.3 level, nothing fires and HistoryKeys stays empty.
                pound.RecordPosition(1.29, 0);
                refresh.Invoke(window, new object[] { null });
                Assert.Empty(fired);
                // At 1.31 the level is crossed, so exactly one key lands in HistoryKeys.
                pound.RecordPosition(1.31, 0);
                refresh.Invoke(window, new object[] { null });
                Assert.Single(fired);

                Select(alerts.Items[0]);
                // Called with the alert selected, ExportSelectedItems leaves the grid empty once
                // the backend has dropped that alert.
                Call(window, "ExportSelectedItems");
                Until(() => alerts.Items.Count == 0);
                window.Close();
            }
        }

        /// <summary>Presses a key on a control as the message loop delivers it: the window's command keys (menu shortcuts) first, then the control.</summary>
        static void Press(Control control, Keys key)
        {
            // A WM_KEYDOWN message for the control's handle, with the key code as wParam.
            Message down = Message.Create(control.Handle, 0x100, (IntPtr)key, IntPtr.Zero);
            // PreProcessMessage lets the form's command keys, such as menu shortcuts, take the key
            // first. Only when none does is the control's protected WndProc, reached by
            // reflection, handed the message.
            if (!control.PreProcessMessage(ref down)) typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { down });
        }

        [Fact]
        public void DeleteGoesToTheChartsSelectedObjectAndToTheMarketWatchNotToTheAlertsMenu()
        {
            var settings = new TAyar();
            using (MainForm window = Open(settings))
            {
                var charts = (DocumentTabPanel)Member(window, "chartHost2");
                Until(() => charts.ActiveDocument != null);
                ChartPanel chart = charts.ActiveDocument;
                // A drawn object, added straight to the chart's settings and selected, so Delete
                // has something to remove.
                var line = new NesneAyar { Tur = StringTable.GetString121() };
                chart.Settings.Nesneler.Add(line);
                chart.SelectedObject = line;
                // If a window shortcut took Delete first, the object would remain; an empty list
                // shows the chart got the key.
                Press(chart, Keys.Delete);
                Assert.Empty(chart.Settings.Nesneler);

                var watch = (ListView)Member(window, "PrimaryPane");
                // Re-evaluated on every call, since the market watch rows fill in later.
                Func<ListViewItem> pound = () => watch.Items.Cast<ListViewItem>().FirstOrDefault(row => row.Tag is Instrument && ((Instrument)row.Tag).DefaultName == "GBPUSD");
                Until(() => pound() != null);
                Select(pound());
                // On the market watch, Delete makes the selected symbol the only entry of the
                // settings' GizliSemboller.
                Press(watch, Keys.Delete);
                Assert.Equal(new[] { "GBPUSD" }, settings.GizliSemboller);
                window.Close();
            }
        }

        [Fact]
        public void TradeGridShowsAPendingOrdersTypeTheExposureTotalsItsSizesAndTheSelectedRowStaysThroughAPoll()
        {
            // Opens a EURUSD position through the API before the window opens, so the first poll
            // already sees it.
            session.apiClient.Post(StringTable.GetString1059(), new System.Collections.Generic.Dictionary<string, object> { { StringTable.GetString386(), "EURUSD" }, { StringTable.GetString654(), StringTable.GetString651() }, { StringTable.GetString353(), 0.1 } });
            // The pending type is built by joining two parts; the grid must show its translation.
            string limit = StringTable.GetString657() + StringTable.GetString1222();
            session.apiClient.Post(StringTable.GetString2487(), new System.Collections.Generic.Dictionary<string, object> { { StringTable.GetString386(), "EURUSD" }, { StringTable.GetString658(), limit }, { StringTable.GetString353(), 0.1 }, { StringTable.GetString659(), 1.0 } });
            using (MainForm window = Open(new TAyar()))
            {
                var trades = (ListView)Member(window, "DockLeft");
                // Waits for three rows; the pending order sits at index 1, with its type in the
                // third column.
                Until(() => trades.Items.Count == 3);
                Assert.Equal(Translations.Translate(limit), trades.Items[1].SubItems[2].Text);
                // The fourth column of FocusedItem must hold a formatted number, not the text that
                // NaN formats to.
                Assert.NotEqual(Formatter.FormatNumber(double.NaN), ((ListViewItem)Member(window, "FocusedItem")).SubItems[3].Text);
                ListViewItem position = trades.Items[0];
                Select(position);
                // The 15-second status poll brings a new snapshot.
                object before = Member(window, "StateMap");
                // AppSettings runs the poll now. StateMap is replaced with each snapshot, so a
                // changed reference shows the poll has landed.
                Call(window, "AppSettings");
                Until(() => Member(window, "StateMap") != before);
                // Assert.Same checks identity: the poll updated the selected row in place instead
                // of rebuilding it, which would lose the selection.
                Assert.Same(position, trades.SelectedItems.Cast<ListViewItem>().Single());
                window.Close();
            }
        }

        [Fact]
        public void TheTerminalsEntriesShowInTheJournalTabAndAnExpertsInTheExpertsTab()
        {
            using (MainForm window = Open(new TAyar()))
            {
                var pages = (TabbedPanel)Member(window, "BackupWorkspace");
                // Finds a tab by its translated caption and returns the third column of its rows,
                // where the message text sits.
                Func<string, string[]> tab = name => ((ListView)pages.GetPageControl(pages.GetPageTexts().ToList().IndexOf(Translations.Translate(name)))).Items.Cast<ListViewItem>().Select(row => row.SubItems[2].Text).ToArray();
                // An order's result as the order window reports it, and an expert's as its monitor raises it.
                window.ReportOrderResult("sent by hand", null, 0);
                ((AccountMonitor)Member(window, "Selection")).RaiseMessageLogged("sent by the expert", StringTable.GetString324());
                // The expert's message arrives asynchronously, hence the wait. The three checks
                // after it show that each message lands only in its own tab.
                Until(() => tab("Experts").Contains("sent by the expert"));
                Assert.Contains(tab("Journal"), text => text.Contains("sent by hand"));
                Assert.DoesNotContain(tab("Journal"), text => text.Contains("sent by the expert"));
                Assert.DoesNotContain(tab("Experts"), text => text.Contains("sent by hand"));
                window.Close();
            }
        }

        [Fact]
        public void HistorysMenuItemThatReloadsTheTransactionsShowsTheDealsWithTheDepositAndTheOtherBringsBackTheTrades()
        {
            using (MainForm window = Open(new TAyar()))
            {
                var trades = (ListView)Member(window, "DockTop");
                var deals = (ListView)Member(window, "FocusedPane");
                ((TabbedPanel)Member(window, "BackupWorkspace")).SelectPage(2);
                // Context menu item 3 reloads the transactions and swaps the trades grid for the
                // deals grid once the reload has filled it.
                trades.ContextMenuStrip.Items[3].PerformClick();
                Until(() => deals.Visible && deals.Items.Count > 0);
                Assert.False(trades.Visible);
                // Item 2 swaps back at once, with no reload to wait for.
                trades.ContextMenuStrip.Items[2].PerformClick();
                Assert.True(trades.Visible && !deals.Visible);
                window.Close();
            }
        }

        [Fact]
        public void ExpertTrustedOnceIsRegisteredListedUnderTheArchiveAndFetchedBack()
        {
            // An expert that compiles and does nothing; the fetched copy must match this text
            // exactly.
            string source = "public class Kayit : ZalvaRa.Ea.Expert { public override void OnTick() { } }";
            Directory.CreateDirectory(ExpertCompiler.ExpertsFolder());
            File.WriteAllText(Path.Combine(ExpertCompiler.ExpertsFolder(), "Kayit" + FileExtensions.CSharp), source);
            using (MainForm window = Open(new TAyar()))
            {
                // Answers the trust dialog by ticking its check box and accepting.
                OnDialog<CheckBox>(dialog => { dialog.Controls.OfType<CheckBox>().Single().Checked = true; dialog.AcceptButton.PerformClick(); });
                var script = new ScriptRecord { Definition = new KumTanim { Meta = new OzelSonuc(), Girdiler = new KumGirdi[0] } };
                // RegisterExpert receives the file by name, together with a minimal record that
                // has empty metadata and no inputs.
                Assert.True((bool)Call(window, "RegisterExpert", "Kayit" + FileExtensions.CSharp, script));

                var navigator = (NavigationPanel)Member(window, "Outline");
                TreeNode entry = null;
                Until(() =>
                {
                    // Each pass restarts the background work and pumps messages until the archive
                    // lists a node whose text starts with the expert's name.
                    Call(window, "StartBackgroundWork");
                    Application.DoEvents();
                    entry = navigator.ArchiveRoot.Nodes.Cast<TreeNode>().FirstOrDefault(node => node.Text.StartsWith("Kayit"));
                    return entry != null;
                });
                string fetched = Path.Combine(ExpertCompiler.ExpertsFolder(), StringTable.hY(), "Kayit" + StringTable.sj() + StringTable.No());
                // Deleting the local copy first means its reappearance proves the fetch.
                File.Delete(fetched);
                // Activating the archive node brings the stored source back into the experts
                // folder.
                Call(navigator, "ActivateNode", entry);
                Until(() => File.Exists(fetched));
                Assert.Equal(source, File.ReadAllText(fetched));
                window.Close();
            }
        }

        [Fact]
        public void TrustIsAskedAgainOnceAnExpertsSourceIsEdited()
        {
            string file = "Guven" + FileExtensions.CSharp;
            Directory.CreateDirectory(ExpertCompiler.ExpertsFolder());
            using (MainForm window = Open(new TAyar()))
            {
                // The second source differs only by a trailing comment, which is enough to count
                // as an edit.
                foreach (string source in new[] { "public class Guven : ZalvaRa.Ea.Expert { }", "public class Guven : ZalvaRa.Ea.Expert { } // edited" })
                {
                    File.WriteAllText(Path.Combine(ExpertCompiler.ExpertsFolder(), file), source);
                    bool asked = false;
                    // Armed on each pass; asked records whether the trust dialog showed at all.
                    OnDialog<CheckBox>(dialog => { asked = true; dialog.Controls.OfType<CheckBox>().Single().Checked = true; dialog.AcceptButton.PerformClick(); });
                    Assert.True((bool)Call(window, "RegisterExpert", file, new ScriptRecord { Definition = new KumTanim { Meta = new OzelSonuc(), Girdiler = new KumGirdi[0] } }));
                    // The dialog showed for both sources, so trust given to the first text did not
                    // carry over to the edited one.
                    Assert.True(asked);
                }
                window.Close();
            }
        }

        [Fact]
        public void TradeTagsAnExpertSavesComeBackToANewMonitor()
        {
            session.apiClient.Post(StringTable.GetString1059(), new System.Collections.Generic.Dictionary<string, object> { { StringTable.GetString386(), "EURUSD" }, { StringTable.GetString654(), StringTable.GetString651() }, { StringTable.GetString353(), 0.1 } });
            var status = session.GetStatusWithRetry();
            // The id of the first position in the status, the one just opened.
            string id = JsonHelper.GetString(JsonHelper.AsDictionary(JsonHelper.AsArray(JsonHelper.GetValue(status, StringTable.GetString582()))[0]), StringTable.GetString661());
            // A throwaway monitor saves the tags 42, grid and test for that id.
            new AccountMonitor(session, new InstrumentSet()).SaveTradeMeta(id, 42, "grid", "test");

            // A fresh monitor, so the snapshot below can carry the tags only if RestoreMetaCache
            // loaded what the first monitor saved.
            var monitor = new AccountMonitor(session, new InstrumentSet());
            monitor.RestoreMetaCache();
            ZalvaRa.Ea.Position position = monitor.BuildAccountSnapshot(status, null).Pozisyonlar.Single();
            // The magic comes back as a long and the comment as grid; the third saved value is not
            // checked.
            Assert.Equal(new object[] { 42L, "grid" }, new object[] { position.Magic, position.Comment });
        }
    }
}
