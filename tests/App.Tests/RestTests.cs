/*
 * Checks the client against a local broker started from backend.conf on a free port: saved
 * accounts and their encrypted passwords, the update check, the messages and accounts windows,
 * token renewal and profile lookup through ApiSession. The later tests start the program itself
 * under mono with a temporary HOME and settings folder. Environment variables pick a mode or sign
 * in unattended, and the test then reads the report, crash log or hang log the program writes.
 * Window tests pump the message loop while they wait, because the forms load their data later;
 * every broker and temporary folder is stopped or removed in finally.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Resources;
using ZalvaRa.Terminal;
using Xunit;

namespace App.Tests
{
    public class RestTests
    {
        /// <summary>
        /// Picks a free port, loads the client assembly into Backend.S, reads backend.conf from the
        /// test output folder and starts serving; callers stop the broker in finally.
        /// </summary>
        static Backend.Broker StartBroker(out int port)
        {
            port = ScreenTests.FreePort();
            Backend.S.Load(typeof(ApiSession).Assembly);
            var broker = new Backend.Broker(Backend.Config.Read(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "backend.conf")), port, 3);
            broker.Start();
            return broker;
        }

        static void WaitFor(Func<bool> done)
        {
            // Polls up to 200 times at 25 ms, about 5 seconds, pumping window messages between
            // checks so pending results reach the forms; the final assert checks once more, so a
            // timeout fails the test.
            for (int i = 0; i < 200 && !done(); i++) { Application.DoEvents(); System.Threading.Thread.Sleep(25); }
            Assert.True(done());
        }

        [Fact]
        public void RememberedAccountKeepsItsPasswordEncryptedAndIsFoundByServerAndEmailIgnoringCase()
        {
            var settings = new TAyar();
            settings.UpsertAccount("StandIn-Demo", "demo@example.com", "demo123", "100001");
            THesap account = settings.Hesaplar.Single();
            // The stored form is encrypted text that does not contain the password; Parola turns
            // it back into plain text.
            Assert.DoesNotContain("demo123", account.ParolaSifreli);
            Assert.Equal("demo123", account.Parola);
            // The same account under another case is updated, not added; an empty password forgets it.
            settings.UpsertAccount("StandIn-Demo", "DEMO@example.com", "", null);
            // Email matching ignores case, a null account number leaves 100001 in place, and a
            // different server name with the same email finds nothing.
            Assert.Same(account, settings.FindAccount("StandIn-Demo", "Demo@Example.com"));
            Assert.Equal("", account.Parola);
            Assert.Equal("100001", account.HesapNo);
            Assert.Null(settings.FindAccount("StandIn-Live", "demo@example.com"));
        }

        [Fact]
        public void UpdateCheckTakesTheVersionTheServerOffersOnlyWhenItIsNewer()
        {
            Backend.Broker broker = StartBroker(out int port);
            try
            {
                Updater.UpdateInfo info = Updater.CheckForUpdate("http://127.0.0.1:" + port + "/api");
                // The broker offers 9.1.0, and the download address is the base URL plus
                // /update/stable/ and the version.
                Assert.Equal("9.1.0", info.version);
                Assert.Equal("http://127.0.0.1:" + port + "/api/update/stable/9.1.0", info.Url);
                // An empty base address is refused with ArgumentException.
                Assert.Throws<ArgumentException>(() => Updater.CheckForUpdate(""));
            }
            finally { broker.Stop(); }
            Assert.False(Updater.IsNewer(Updater.CurrentVersion(), Updater.CurrentVersion()));
            Assert.False(Updater.IsNewer("no version", "1.0.0"));
            // Versions compare part by part as numbers, so 1.10.0 is newer than 1.9.5 although
            // plain string order would say otherwise; equal or unparseable versions are not newer.
            Assert.True(Updater.IsNewer("1.10.0", "1.9.5"));
        }

        [Fact]
        public void MessagesWindowListsTheBrokersMessagesNewestFirstAndShowsTheChosenOnesText()
        {
            Backend.Broker broker = StartBroker(out int port);
            try
            {
                var session = new ApiSession(new TSunucu { Ad = "StandIn-Demo", Url = "http://127.0.0.1:" + port + "/api", Tenant = "standin", Tur = StringTable.Tw() });
                session.SignIn("demo@example.com", "demo123", null);
                using (var messages = new RecordBrowserForm(session))
                {
                    messages.Show();
                    // Controls walks the whole tree, so the single list and text box are found
                    // however deeply the form nests them.
                    ListBox list = Controls(messages).OfType<ListBox>().Single();
                    TextBox text = Controls(messages).OfType<TextBox>().Single();
                    // The newest message is shown first, and its text loads after the window
                    // opens; waiting on part of that text makes sure both the list and the body
                    // have arrived.
                    WaitFor(() => text.Text.Contains("31 December"));
                    Assert.Equal(new[] { "Trading hours over the holidays", "Welcome to the stand-in broker" }, list.Items.Cast<object>().Select(x => x.ToString()).ToArray());
                    // Picking the older message replaces the text with its body, two lines joined
                    // by the platform newline.
                    list.SelectedIndex = 1;
                    WaitFor(() => text.Text == "Your demo account is ready." + Environment.NewLine + "Prices move every second.");
                }
            }
            finally { broker.Stop(); }
        }

        [Fact]
        public void NewDemoAccountFromTheRequestFormJoinsTheAccountsListBesideTheOneSignedIn()
        {
            Backend.Broker broker = StartBroker(out int port);
            try
            {
                var session = new ApiSession(new TSunucu { Ad = "StandIn-Demo", Url = "http://127.0.0.1:" + port + "/api", Tenant = "standin", Tur = StringTable.Tw() });
                session.SignIn("demo@example.com", "demo123", null);
                using (var request = new Charting.SubmitForm(session))
                {
                    request.Show();
                    // The one button without a preset DialogResult sends the request; the form
                    // sets OK itself once the broker answers.
                    Controls(request).OfType<Button>().First(b => b.DialogResult == DialogResult.None).PerformClick();
                    WaitFor(() => request.DialogResult == DialogResult.OK);
                }
                using (var accounts = new Charting.HistoryDialog(session))
                {
                    accounts.Show();
                    ListView list = Controls(accounts).OfType<ListView>().Single();
                    // The new account appears beside the signed-in one, which is listed first and
                    // in bold.
                    WaitFor(() => list.Items.Count == 2);
                    Assert.Equal(new[] { "100001", "200001" }, list.Items.Cast<ListViewItem>().Select(x => x.Text).ToArray());
                    Assert.True(list.Items[0].Font.Bold);
                    Assert.False(list.Items[1].Font.Bold);
                }
            }
            finally { broker.Stop(); }
        }

        [Fact]
        public void RefusedTokenIsRenewedSilentlyAndTheProfileIsFoundByTheCodeListedUnderTheInstitution()
        {
            Backend.Broker broker = StartBroker(out int port);
            try
            {
                var session = new ApiSession(new TSunucu { Ad = "StandIn-Demo", Url = "http://127.0.0.1:" + port + "/api", Tenant = "standin", Tur = StringTable.Tw() });
                session.SignIn("demo@example.com", "demo123", null);
                int renewed = 0;
                session.AddTokenRefreshedListener(() => renewed++);
                // Appends x to the live token so the broker refuses it; the compound assignment
                // also keeps the spoiled token in refused.
                string refused = session.apiClient.SessionToken += "x";
                // The call still returns account info with one entry, after exactly one silent
                // renewal, and the session now holds a different token.
                Assert.Single(JsonHelper.AsArray(JsonHelper.GetValue(session.GetAccountInfo(), StringTable.aHf())));
                Assert.Equal(1, renewed);
                Assert.NotEqual(refused, session.apiClient.SessionToken);
                // Profile lookup: the code listed under the institution, then the profile by code;
                // a code outside the client's pattern is refused before any request.
                string code = JsonHelper.GetString(session.GetProfile(), session.TenantName);
                // GetProfile holds the code under the key named after the tenant; looking up that
                // code returns the signed-in login.
                Assert.Equal("demo@example.com", JsonHelper.GetString(session.GetProfileByCode(code), "Login"));
                // Putting ../ in place of the first character gives a code outside the allowed
                // pattern.
                Assert.Throws<ArgumentException>(() => session.GetProfileByCode("../" + code.Substring(1)));
            }
            finally { broker.Stop(); }
        }

        static System.Collections.Generic.IEnumerable<Control> Controls(Control parent)
        {
            // Depth-first, each parent before its children, so controls inside panels and tabs are
            // included.
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control inner in Controls(child)) yield return inner;
            }
        }

        [Fact]
        public void LoginTestAndDiagnosticsModesRunAgainstTheServerAndWriteTheirReports()
        {
            Backend.Broker broker = StartBroker(out int port);
            string folder = Path.Combine(Path.GetTempPath(), "rest-modes-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                Func<string, string, string, string> run = (argument, variable, value) =>
                {
                    // Starts the program under mono with one mode argument; HOME points at the
                    // temporary folder, the base directory is on the native library path, a fixed
                    // StringTable variable is set, and the caller's variable carries the mode's
                    // connection details.
                    var start = new ProcessStartInfo("mono", "\"" + typeof(Program).Assembly.Location + "\" \"" + argument + "\"") { UseShellExecute = false, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory };
                    start.EnvironmentVariables["HOME"] = folder;
                    start.EnvironmentVariables["LD_LIBRARY_PATH"] = AppDomain.CurrentDomain.BaseDirectory;
                    start.EnvironmentVariables[StringTable.GetString3162()] = StringTable.GetString592();
                    start.EnvironmentVariables[variable] = value;
                    // Each run must exit within 60 seconds.
                    using (Process process = Process.Start(start)) Assert.True(process.WaitForExit(60000));
                    // The report path is the part of the argument from folder onward, after the
                    // mode's prefix.
                    return File.ReadAllText(argument.Substring(argument.IndexOf(folder, StringComparison.Ordinal)));
                };
                // Login details are address|tenant|entry type|email|password; the report must show
                // OK, the entry type and the login.
                string login = run(StringTable.GetString3178() + Path.Combine(folder, "login.txt"), StringTable.GetString3125(),
                    "http://127.0.0.1:" + port + "/api|standin|" + StringTable.Tw() + "|demo@example.com|demo123");
                Assert.Contains("OK", login);
                Assert.Contains(StringTable.Tw(), login);
                Assert.Contains("demo@example.com", login);
                // A demo account on the live entry is refused with its role: the form offers the demo entry, captures the question and signs in there.
                string switched = run(StringTable.GetString3178() + Path.Combine(folder, "live.txt"), StringTable.GetString3125(),
                    "http://127.0.0.1:" + port + "/api|standin|" + StringTable.GetString166() + "|demo@example.com|demo123");
                Assert.Contains("OK", switched);
                Assert.Contains(StringTable.Tw(), switched);
                // The captured question is written beside the report, under live plus a
                // StringTable suffix.
                Assert.True(File.Exists(Path.Combine(folder, "live") + StringTable.GetString3129()));
                // Diagnostics takes only address|tenant and reports both the server's offered
                // version and the program's own.
                string diagnostics = run(StringTable.GetString3167() + Path.Combine(folder, "diagnostics.txt"), StringTable.GetString2030(), "http://127.0.0.1:" + port + "/api|standin");
                Assert.Contains("9.1.0", diagnostics);
                Assert.Contains(Updater.CurrentVersion(), diagnostics);
            }
            finally { broker.Stop(); Directory.Delete(folder, true); }
        }

        /// <summary>The program as a user starts it, signed in unattended to the stand-in on the port, with a home and settings folder under folder.</summary>
        static Process StartProgram(string folder, int port, params string[] arguments)
        {
            // Each argument is quoted and joined with spaces; settings and output folders sit
            // under folder, and the sign-in variable holds address|tenant|email|password|entry
            // type|entry name.
            var start = new ProcessStartInfo("mono", "\"" + typeof(Program).Assembly.Location + "\" \"" + string.Join("\" \"", arguments) + "\"") { UseShellExecute = false, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory };
            start.EnvironmentVariables["HOME"] = folder;
            start.EnvironmentVariables["LD_LIBRARY_PATH"] = AppDomain.CurrentDomain.BaseDirectory;
            start.EnvironmentVariables[StringTable.aeR()] = Path.Combine(folder, "settings");
            start.EnvironmentVariables[StringTable.GetString28()] = Path.Combine(folder, "out");
            start.EnvironmentVariables[StringTable.GetString2030()] = "http://127.0.0.1:" + port + "/api|standin|demo@example.com|demo123|" + StringTable.Tw() + "|StandIn-Demo";
            return Process.Start(start);
        }

        [Fact]
        public void SelfTestRunnersNamedOnTheCommandLineWriteTheirReportsAndClose()
        {
            Backend.Broker broker = StartBroker(out int port);
            string folder = Path.Combine(Path.GetTempPath(), "rest-runner-" + Guid.NewGuid().ToString("N"));
            try
            {
                // The history report runner beside the test-run argument: it opens the report window, writes the report and closes.
                using (Process process = StartProgram(folder, port, StringTable.GetString3168() + StringTable.GetString358(), StringTable.GetString3163() + Path.Combine(folder, "shot")))
                    Assert.True(process.WaitForExit(90000));
                Assert.Contains("ac_net", File.ReadAllText(Path.Combine(folder, "out", StringTable.GetString749())));
                // The indicator statistics runner: after the candle count, a row per catalog entry, each marked as giving the lines it declares.
                using (Process process = StartProgram(folder, port, StringTable.GetString3168() + StringTable.GetString348(), StringTable.GetString3163() + Path.Combine(folder, "stats")))
                    Assert.True(process.WaitForExit(90000));
                // The first line holds the candle count and is skipped; every catalog entry must
                // have a row starting with the marker for an entry that gave the lines it
                // declared.
                string[] rows = File.ReadAllLines(Path.Combine(folder, "stats") + StringTable.GetString749()).Skip(1).ToArray();
                Assert.Equal(Charting.IndicatorCatalog.Catalog.Count, rows.Count(row => row.StartsWith(StringTable.GetString3902())));
            }
            finally { broker.Stop(); Directory.Delete(folder, true); }
        }

        [Fact]
        public void AnExceptionThatReachesTheMessageLoopIsAppendedToTheCrashLog()
        {
            Backend.Broker broker = StartBroker(out int port);
            string folder = Path.Combine(Path.GetTempPath(), "rest-crash-" + Guid.NewGuid().ToString("N"));
            string crashLog = Path.Combine(folder, "settings", StringTable.GetString3138());
            try
            {
                // A window size argument that is not WxH throws while the main window loads.
                using (Process process = StartProgram(folder, port, StringTable.GetString3164() + "wide"))
                {
                    // Waits up to 60 seconds for the crash log, then kills the program either way,
                    // since only the log is checked.
                    for (int i = 0; i < 600 && !File.Exists(crashLog); i++) System.Threading.Thread.Sleep(100);
                    process.Kill();
                    process.WaitForExit();
                }
                // The log must name the exception thrown while parsing the size.
                Assert.Contains("FormatException", File.ReadAllText(crashLog));
            }
            finally { broker.Stop(); Directory.Delete(folder, true); }
        }

        [Fact]
        public void AWindowThreadHeldUpForSecondsIsWrittenToTheHangLog()
        {
            // A server that takes the connection and never answers holds the sign-in on the window thread.
            var silent = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            // Port 0 lets the system pick a free port; the listener is started but never accepts,
            // so the connection opens and no reply comes.
            silent.Start();
            string folder = Path.Combine(Path.GetTempPath(), "rest-hang-" + Guid.NewGuid().ToString("N"));
            string hangLog = Path.Combine(folder, "settings", StringTable.GetString4848());
            try
            {
                using (Process process = StartProgram(folder, ((System.Net.IPEndPoint)silent.LocalEndpoint).Port))
                {
                    // Waits up to 30 seconds for the hang log, then kills the stuck program.
                    for (int i = 0; i < 300 && !File.Exists(hangLog); i++) System.Threading.Thread.Sleep(100);
                    process.Kill();
                    process.WaitForExit();
                }
                Assert.True(File.Exists(hangLog));
            }
            finally { silent.Stop(); Directory.Delete(folder, true); }
        }
    }
}
