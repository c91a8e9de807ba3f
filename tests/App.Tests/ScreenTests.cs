/*
 * Drives the login form and the main window through their controls, against a Backend.Broker that
 * the class starts once in its static initializers. Port is initialized before broker, so Start
 * binds the port FreePort found. Start sets the environment variable named by StringTable.aeR()
 * only when nothing in the process set it first. It also marks the update version as already
 * shown. The tests reach private fields, properties and handlers by reflection through Field,
 * Member and Raise. They pump the message loop with Application.DoEvents in bounded polling loops,
 * because the forms fill in their state while the loop runs. FreePort and SaveThroughDialog's
 * pattern are also used from other test classes.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Charting;
using Resources;
using Xunit;

namespace App.Tests
{
    /// <summary>The first screen as a user reaches it: the login form against the backend stand-in, then the market watch in the main window. They share the process-wide theme and settings folder, so they run with AppTests.</summary>
    [Collection("App")]
    public class ScreenTests
    {
        // One stand-in for the class, on a port free at the time, so that parallel runs elsewhere on the machine never collide with it.
        static readonly int Port = FreePort();
        /// <summary>
        /// This must stay declared after Port. Static initializers run in text order, so swapping
        /// them would make Start read Port while it is still 0.
        /// </summary>
        static readonly Backend.Broker broker = Start();

        /// <summary>
        /// Binding to port 0 makes the OS choose a free loopback port. It is read from
        /// LocalEndpoint after Start and then released for the broker to use.
        /// </summary>
        internal static int FreePort()
        {
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        static Backend.Broker Start()
        {
            // Another test class may already have chosen the folder. Only an unset variable is
            // filled, so all classes in the process share one folder.
            if (Environment.GetEnvironmentVariable(StringTable.aeR()) == null)
                Environment.SetEnvironmentVariable(StringTable.aeR(), Path.Combine(Path.GetTempPath(), "screen-tests-" + Guid.NewGuid().ToString("N")));
            // The stand-in's update offer counts as shown, so its modal dialog does not stop a main window.
            Updater.LastShownVersion = "9.1.0";
            Backend.S.Load(typeof(ApiSession).Assembly);
            var started = new Backend.Broker(Backend.Config.Read(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "backend.conf")), Port, 7);
            started.Start();
            return started;
        }

        /// <summary>
        /// Reads a private instance field of LoginForm by name and casts it. A wrong name makes
        /// GetField return null and the call throw.
        /// </summary>
        static T Field<T>(LoginForm form, string name) { return (T)typeof(LoginForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form); }

        [Fact]
        public void LoginFormShowsTheRefusalOfAWrongPasswordThenSignsInWithTheRightOneOnATypedServerName()
        {
            // DizinUrl points at the broker's directory endpoint, where the typed server name is
            // looked up.
            var settings = new ZalvaRa.Terminal.TAyar { DizinUrl = "http://127.0.0.1:" + Port + "/dir" };
            using (var login = new LoginForm(settings))
            {
                Button button = Field<Button>(login, "loginButton");
                TextBox password = Field<TextBox>(login, "passwordBox");
                Label status = Field<Label>(login, "statusLabel");
                string refusal = null;
                // These are Windows Forms timers, so they tick on the UI thread inside
                // ShowDialog's modal loop. watch polls every 100 ms; stop ends the dialog after 8
                // seconds if nothing else does.
                var watch = new Timer { Interval = 100 };
                var stop = new Timer { Interval = 8000 };
                // Runs once the dialog is visible. It enters the wrong password, clicks, and then
                // starts both timers.
                login.Shown += (s, e) =>
                {
                    Field<ComboBox>(login, "emailBox").Text = "demo@example.com";
                    password.Text = "wrong";
                    Field<SearchBox>(login, "serverBox").SetInputText("StandIn-Demo");
                    button.PerformClick();
                    watch.Start();
                    stop.Start();
                };
                watch.Tick += (s, e) =>
                {
                    // The button stays disabled while the first attempt runs. A non-null refusal
                    // makes the retry happen only once.
                    if (refusal != null || !button.Enabled) return;
                    refusal = status.Text;
                    password.Text = "demo123";
                    button.PerformClick();
                };
                // Closing a modal dialog from here leaves its result as Cancel. The OK assertion
                // below therefore shows the form closed itself after the second sign-in.
                stop.Tick += (s, e) => login.Close();
                login.ShowDialog();
                watch.Stop();
                stop.Stop();

                Assert.Equal(Translations.Translate(StringTable.GetString4818()), refusal);
                Assert.Equal(DialogResult.OK, login.DialogResult);
                Assert.Equal("StandIn-Demo", login.CurrentServer.Ad);
                // A successful sign-in writes the email and server name back into the settings.
                Assert.Equal("demo@example.com", settings.SonEmail);
                Assert.Equal("StandIn-Demo", settings.SonSunucu);
            }
        }

        [Fact]
        public void ServerBoxKeepsTheTypingWhileItsListOpensAndListsTheDirectorysMatches()
        {
            using (var login = new LoginForm(new ZalvaRa.Terminal.TAyar { DizinUrl = "http://127.0.0.1:" + Port + "/dir" }))
            {
                login.Show();
                var box = Field<SearchBox>(login, "serverBox");
                // Member falls back to a property when no field has this name.
                var popup = (SuggestionPopup)Member(box, "popup");
                // Three letters open the list with its pending note, then the directory search fills it.
                box.SetInputText("Liv");
                // The loop waits up to 200 × 25 ms, about 5 seconds, for the directory's answer to
                // fill the popup.
                for (int i = 0; i < 200 && popup.Items.Count == 0; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(25); }
                Assert.Equal(new[] { "StandIn-Live" }, popup.Items.Select(server => server.Ad));
                // Focus must stay in the input box while the popup is open.
                Assert.True(((TextBox)Member(box, "inputBox")).Focused);
                login.Close();
            }
        }

        /// <summary>
        /// Tries a field first, then a property, public or not. If neither exists, GetProperty
        /// returns null and the call throws NullReferenceException.
        /// </summary>
        static object Member(object target, string name)
        {
            var flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
            FieldInfo field = target.GetType().GetField(name, flags);
            return field != null ? field.GetValue(target) : target.GetType().GetProperty(name, flags).GetValue(target);
        }

        /// <summary>
        /// Finds the protected On… method whose single parameter matches the argument's exact type,
        /// then calls it as if the control had raised the event.
        /// </summary>
        static void Raise(Control control, string method, EventArgs args) { control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { args.GetType() }, null).Invoke(control, new object[] { args }); }

        /// <summary>
        /// Only rows tagged with an Instrument count, so the extra non-instrument row of the market
        /// watch is skipped.
        /// </summary>
        static string[] Rows(ListView list) { return list.Items.Cast<ListViewItem>().Where(row => row.Tag is Instrument).Select(row => ((Instrument)row.Tag).DefaultName).ToArray(); }

        /// <summary>The main window as Program.RunSessions builds it, signed in to the stand-in.</summary>
        static MainForm MainWindow(ZalvaRa.Terminal.TAyar settings)
        {
            var server = new ZalvaRa.Terminal.TSunucu { Ad = "StandIn-Demo", Url = "http://127.0.0.1:" + Port + "/api", Tenant = "standin", Tur = StringTable.Tw() };
            var session = new ApiSession(server);
            session.SignIn("demo@example.com", "demo123", null);
            return new MainForm(settings, session, server, ServerBranding.Load(server));
        }

        [Fact]
        public void MarketWatchInTheMainWindowSortsSearchesAndHidesSymbols()
        {
            var settings = new ZalvaRa.Terminal.TAyar();
            using (var window = MainWindow(settings))
            {
                window.Show();
                var list = (ListView)Member(window, "PrimaryPane");
                // The loop waits up to 100 × 50 ms, 5 seconds, for all six instrument rows.
                for (int i = 0; i < 100 && Rows(list).Length < 6; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(50); }
                Assert.Equal(new[] { "EURUSD", "GBPUSD", "USDJPY", "USDCHF", "XAUUSD", "BTCUSD" }, Rows(list));

                // Clicking column 1 moves through three orders. The first click sorts it (EURUSD
                // at 1, BTCUSD at 5), the second reverses it (BTCUSD at 0), and the third restores
                // the list's own order (EURUSD at 0).
                Raise(list, "OnColumnClick", new ColumnClickEventArgs(1));
                Assert.Equal("EURUSD", Rows(list)[1]);
                Assert.Equal("BTCUSD", Rows(list)[5]);
                Raise(list, "OnColumnClick", new ColumnClickEventArgs(1));
                Assert.Equal("BTCUSD", Rows(list)[0]);
                Raise(list, "OnColumnClick", new ColumnClickEventArgs(1));
                Assert.Equal("EURUSD", Rows(list)[0]);

                ((TextBox)Member(window, "SearchBox")).Text = "yen";
                // "yen" is not part of the code USDJPY, so the search matches more of an
                // instrument than its code.
                Assert.Equal(new[] { "USDJPY" }, Rows(list));
                ((TextBox)Member(window, "SearchBox")).Text = "";

                // The context menu's sort submenu (the item tagged true): by name, then back to the list's own order.
                var sorts = list.ContextMenuStrip.Items.OfType<ToolStripMenuItem>().Single(item => Equals(item.Tag, true)).DropDownItems;
                // The expected order is not the codes' alphabetical order, so this item sorts on
                // something other than DefaultName.
                sorts[0].PerformClick();
                Assert.Equal(new[] { "BTCUSD", "EURUSD", "XAUUSD", "GBPUSD", "USDCHF", "USDJPY" }, Rows(list));
                // The last item restores the original order, which puts GBPUSD back at index 1.
                sorts[sorts.Count - 1].PerformClick();
                Assert.Equal("GBPUSD", Rows(list)[1]);

                list.SelectedItems.Clear();
                list.Items.Cast<ListViewItem>().First(row => row.Tag is Instrument && ((Instrument)row.Tag).DefaultName == "XAUUSD").Selected = true;
                // With only XAUUSD selected, Delete hides that one row and records it in
                // settings.GizliSemboller.
                Raise(list, "OnKeyDown", new KeyEventArgs(Keys.Delete));
                Assert.DoesNotContain("XAUUSD", Rows(list));
                Assert.Contains("XAUUSD", settings.GizliSemboller);
                window.Close();
            }
        }

        [Fact]
        public void PricesFromTheEventStreamLandWhereTheInstrumentListPutsThem()
        {
            using (var window = MainWindow(new ZalvaRa.Terminal.TAyar()))
            {
                window.Show();
                var instruments = (InstrumentSet)Member(window, "itemCatalog");
                // The loop waits up to 800 × 25 ms, 20 seconds, for the catalog to hold XAUUSD.
                for (int i = 0; i < 800 && instruments.Find("XAUUSD") == null; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(25); }
                Instrument gold = instruments.Find("XAUUSD");
                // The list's price first, then the stream's ticks, one a second.
                long listed = gold.LastTimestamp;
                // A timestamp past the listed one shows that a stream tick has been applied to the
                // same Instrument object.
                for (int i = 0; i < 800 && gold.LastTimestamp <= listed; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(25); }
                var list = new InstrumentSet();
                // A separate InstrumentSet is filled straight from the list endpoint through the
                // window's own session. This gives a fresh reference price to compare with the
                // price the stream updated.
                list.Refresh(JsonHelper.AsArray(JsonHelper.GetValue(JsonHelper.AsDictionary(((ApiSession)Member(window, "session")).apiClient.Get(StringTable.aHa())), StringTable.aHB())));
                // Gold's PointOffset is 23.5, far beyond a few seconds' moves.
                Assert.InRange(gold.Mid, list.Find("XAUUSD").Mid - 1, list.Find("XAUUSD").Mid + 1);
                window.Close();
            }
        }

        [Fact]
        public void NavigatorListsTheSignedInAccountOnceThoughTheLastLoginFormSignInWasAnother()
        {
            // SonEmail names a different account from the one signed in, while the stored account
            // matches the session.
            var settings = new ZalvaRa.Terminal.TAyar { SonEmail = "admin@example.com" };
            settings.UpsertAccount("StandIn-Demo", "demo@example.com", "", "100001");
            var server = new ZalvaRa.Terminal.TSunucu { Ad = "StandIn-Demo", Url = "http://127.0.0.1:" + Port + "/api", Tenant = "standin", Tur = StringTable.Tw() };
            var session = new ApiSession(server);
            session.SignIn("demo@example.com", "demo123", null);
            using (var window = new MainForm(settings, session, server, ServerBranding.Load(server)))
            {
                window.Show();
                // Single fails if the signed-in account is added a second time beside the stored
                // one. The node must carry that same stored object as its tag.
                TreeNode demo = Assert.Single(((NavigationPanel)Member(window, "Outline")).ProfilesRoot.Nodes[0].Nodes.Cast<TreeNode>());
                Assert.Same(settings.Hesaplar[0], demo.Tag);
                Assert.True(demo.NodeFont.Bold);
                window.Close();
            }
        }

        [Fact]
        public void ClosingAPositionPutsItsDealInTheToolboxHistoryAtOnce()
        {
            var server = new ZalvaRa.Terminal.TSunucu { Ad = "StandIn-Demo", Url = "http://127.0.0.1:" + Port + "/api", Tenant = "standin", Tur = StringTable.Tw() };
            var session = new ApiSession(server);
            session.SignIn("demo@example.com", "demo123", null);
            using (var window = new MainForm(new ZalvaRa.Terminal.TAyar(), session, server, ServerBranding.Load(server)))
            {
                window.Show();
                var deals = (ListView)Member(window, "FocusedPane");
                var instruments = (InstrumentSet)Member(window, "itemCatalog");
                for (int i = 0; i < 200 && instruments.Find("EURUSD") == null; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(25); }
                // A buy, then its close, sent from the order window with the main window as its log, as the trade grid opens it.
                Action<TradeForm.OrderMode, System.Collections.Generic.Dictionary<string, object>, string, int, double> send = (mode, position, tab, side, stops) =>
                {
                    using (var form = new TradeForm(window, session, instruments, new ZalvaRa.Terminal.TAyar(), mode, instruments.Find("EURUSD"), position, tab))
                    {
                        form.Show();
                        form.Prefill(tab, 0.1, stops, stops, 0);
                        form.PlaceOrder(side);
                        // Disposing the form waits until its request is no longer busy, up to 5
                        // seconds.
                        for (int i = 0; i < 200 && form.IsBusy; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(25); }
                    }
                };
                // The first call sends a buy from the basic mode with 0.1 lots and stops of 0.
                send(TradeForm.OrderMode.Basic, null, StringTable.GetString709(), 1, 0);
                // The buy's snapshot is the window's first, which loads the history; it lands well within the second after.
                for (int i = 0, settled = 0; i < 400 && settled < 40; i++, settled += (bool)Member(window, "IsBusy") ? 1 : 0) { Application.DoEvents(); System.Threading.Thread.Sleep(25); }
                // The row count is taken after the history has settled, so only the close's rows
                // add to it.
                int rows = deals.Items.Count;
                // The close uses the advanced mode on the last position the status reports, with
                // side 0 and stops of -1.
                send(TradeForm.OrderMode.Advanced, JsonHelper.AsDictionary(JsonHelper.AsArray(JsonHelper.GetValue(session.GetStatusWithRetry(), StringTable.GetString582())).Last()), StringTable.GetString1426(), 0, -1);
                for (int i = 0; i < 200 && deals.Items.Count < rows + 2; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(25); }
                // Closing must add exactly two rows, with no extra history reload counted.
                Assert.Equal(rows + 2, deals.Items.Count);
                window.Close();
            }
        }

        /// <summary>Answers the save dialog the way a user does (a file name typed, Save pressed) while the window's own handler shows it.</summary>
        static void SaveThroughDialog(MainForm window, string handler, string path)
        {
            // The dialog answer is registered before the handler runs, because the handler does
            // not return while its dialog is open.
            ToolboxTests.OnDialog<ComboBox>(dialog =>
            {
                // Matching the exact ComboBox type with DropDown style skips derived and
                // drop-down-list boxes and finds the editable file-name box.
                dialog.Controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                dialog.Controls.OfType<Button>().First(b => b.Text == "Save").PerformClick();
            });
            typeof(MainForm).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(window, null);
        }

        [Fact]
        public void ChartPictureAndChartDataAreSavedWhereTheSaveDialogIsAnswered()
        {
            using (var window = MainWindow(new ZalvaRa.Terminal.TAyar()))
            {
                window.Show();
                var charts = (DocumentTabPanel)Member(window, "chartHost2");
                // The loop waits up to 200 × 50 ms, 10 seconds, for an active chart with bars
                // loaded.
                for (int i = 0; i < 200 && (charts.ActiveDocument == null || charts.ActiveDocument.Series.Bars.Count == 0); i++) { Application.DoEvents(); System.Threading.Thread.Sleep(50); }
                ChartPanel chart = charts.ActiveDocument;
                // The picture path has a unique name, and the data file shares its base name with
                // the .csv extension.
                string picture = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png"), data = Path.ChangeExtension(picture, ".csv");

                SaveThroughDialog(window, "SaveChartImage", picture);
                SaveThroughDialog(window, "SaveChartCsvFile", data);

                // The using block disposes the image, which releases its lock on the file. The
                // picture must have the chart panel's pixel size.
                using (var image = System.Drawing.Image.FromFile(picture)) Assert.Equal(chart.Size, image.Size);
                // Each bar must contribute six tabs, so 100 bars give 600, and the file holds no
                // other tabs.
                Assert.Equal(6 * chart.Series.Bars.Count, File.ReadAllText(data).Count(c => c == '\t'));
                window.Close();
            }
        }

        [Fact]
        public void LanguageChosenInTheMenuIsSavedAndTheRestartedWindowSpeaksIt()
        {
            var settings = new ZalvaRa.Terminal.TAyar();
            // The language is process-wide, so the finally block restores it for the tests that
            // follow.
            string saved = Translator.CurrentLanguage;
            try
            {
                using (var window = MainWindow(settings))
                {
                    window.Show();
                    Assert.Equal("Trade", ((TabbedPanel)Member(window, "BackupWorkspace")).GetPageTexts().First());
                    // The restart question is answered yes (the field keeps the last dialog made, so it is cleared first).
                    MessageDialogs.ActiveForm = null;
                    // The timer polls every 500 ms and answers Yes once the restart question is
                    // visible, then stops.
                    var answer = new Timer { Interval = 500 };
                    answer.Tick += (s, e) => { if (MessageDialogs.ActiveForm != null && MessageDialogs.ActiveForm.Visible) { answer.Stop(); MessageDialogs.ActiveForm.DialogResult = DialogResult.Yes; } };
                    answer.Start();
                    typeof(MainForm).GetMethod("ChangeLanguage", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(window, new object[] { StringTable.GetString201() });
                    // AccountChanged tells the caller to build the window again; the second
                    // MainWindow call plays that part.
                    Assert.True(window.AccountChanged);
                    Assert.Equal(StringTable.GetString201(), settings.Dil);
                }
                // Program.RunSessions then builds the window again.
                using (var window = MainWindow(settings))
                    Assert.Equal(new[] { "Handel", "Risiko" }, ((TabbedPanel)Member(window, "BackupWorkspace")).GetPageTexts().Take(2).ToArray());
            }
            finally { Translator.CurrentLanguage = saved; }
        }
    }
}
