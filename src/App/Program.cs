/*
 * Starts the desktop client and offers several headless test modes besides the normal run. Main
 * sets up networking, an optional UI-hang watchdog and exception logging, and parses prefixed
 * command-line arguments into static fields. It then does one of four things: writes an
 * update-check report, runs a diagnostics capture, runs a scripted login test, or enters
 * RunSessions, which loops between sign-in and the main window until the user stops switching
 * accounts. The window-capture helpers wrap the Win32 PrintWindow call, and LogException receives
 * every error from the global handlers and the capture helpers. The shuttingDown flag, set in
 * Main's finally block, stops the watchdog thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Charting;
using ZalvaRa.Terminal;
using Resources;

namespace App
{
    internal static class Program
    {
        /// <summary>
        /// Hidden control created on the UI thread so the watchdog thread can post heartbeats to
        /// that thread; Main disposes it on exit.
        /// </summary>
        private static Control watchdogControl;
        /// <summary>
        /// Set once in Main's finally block; volatile so the watchdog thread's loop sees the change
        /// and stops.
        /// </summary>
        private static volatile bool shuttingDown;

        /// <summary>
        /// Each of these holds the text after its command-line prefix, or stays null when no
        /// argument carried that prefix; a later matching argument overwrites an earlier one.
        /// </summary>
        public static string TestArgA = null;
        public static string ProfileArgument = null;
        public static string TestArgB = null;
        public static string RemoteModeArgument = null;
        public static string DiagnosticsFile = null;
        public static string StartupArgument = null;

        /// <summary>
        /// Win32 imports used by the capture and visibility helpers below.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern bool PrintWindow(IntPtr hwnd, IntPtr hdc, uint flags);

        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hwnd, out NativeRect rect);

        [DllImport("user32.dll")]
        private static extern IntPtr WindowFromPoint(Point point);

        [DllImport("user32.dll")]
        private static extern IntPtr GetAncestor(IntPtr hwnd, uint flags);

        /// <summary>
        /// Builds one image of the screen region area from several top-level windows, each rendered
        /// with PrintWindow into its own bitmap and pasted at its screen position relative to
        /// area's origin, so a window at Left 150 with area.X 100 lands at x 50. Windows are drawn
        /// in argument order, so later ones cover earlier ones where they overlap. Zero handles,
        /// failed rect lookups and empty rects are skipped, leaving the light-gray background, and
        /// errors go to LogException instead of propagating.
        /// </summary>
        internal static void SaveWindowsImage(Rectangle area, string path, params IntPtr[] windows)
        {
            try
            {
                // Clamps to at least 1x1 because Bitmap rejects zero or negative sizes.
                using (Bitmap image = new Bitmap(Math.Max(1, area.Width), Math.Max(1, area.Height)))
                {
                    using (Graphics canvas = Graphics.FromImage(image))
                    {
                        canvas.Clear(Color.FromArgb(240, 240, 240));
                        foreach (IntPtr window in windows)
                        {
                            NativeRect rect;
                            if (window != IntPtr.Zero && GetWindowRect(window, out rect) && rect.Right > rect.Left && rect.Bottom > rect.Top)
                            {
                                using (Bitmap part = new Bitmap(rect.Right - rect.Left, rect.Bottom - rect.Top))
                                {
                                    using (Graphics partGraphics = Graphics.FromImage(part))
                                    {
                                        IntPtr hdc = partGraphics.GetHdc();
                                        // Flag 2 is PW_RENDERFULLCONTENT, so content drawn through
                                        // composition is captured too; the HDC must be released
                                        // before the Graphics can be drawn on or disposed.
                                        PrintWindow(window, hdc, 2u);
                                        partGraphics.ReleaseHdc(hdc);
                                    }
                                    canvas.DrawImage(part, rect.Left - area.X, rect.Top - area.Y);
                                }
                            }
                        }
                    }
                    // GetFullPath makes a bare file name resolve under the current directory, so
                    // GetDirectoryName never yields an empty folder for CreateDirectory.
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                    image.Save(path);
                }
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        /// <summary>
        /// Returns true only when the form's own root window is the topmost window at five probe
        /// points: four spots inset 4 px from the corners, plus the center. Right and Bottom are
        /// exclusive, hence the minus 5. For bounds 0,0,200,100 the probes are (4,4), (195,4),
        /// (4,95), (195,95) and (100,50). Forms narrower or shorter than 10 px return false.
        /// </summary>
        internal static bool IsFormUnobscured(Form form)
        {
            Rectangle bounds = form.Bounds;
            if (bounds.Width < 10 || bounds.Height < 10)
            {
                return false;
            }
            Point[] probes = new Point[]
            {
                new Point(bounds.Left + 4, bounds.Top + 4),
                new Point(bounds.Right - 5, bounds.Top + 4),
                new Point(bounds.Left + 4, bounds.Bottom - 5),
                new Point(bounds.Right - 5, bounds.Bottom - 5),
                new Point(bounds.Left + bounds.Width / 2, bounds.Top + bounds.Height / 2)
            };
            foreach (Point probe in probes)
            {
                // GetAncestor with flag 2 (GA_ROOT) maps a child control hit by the probe back to
                // its top-level window, so the form's own controls don't count as covering it.
                if (GetAncestor(WindowFromPoint(probe), 2u) != form.Handle)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Renders the whole form, frame included, through PrintWindow into a bitmap of the form's
        /// size and saves it, creating the folder first; failures are logged, not thrown.
        /// </summary>
        public static void SaveFormScreenshot(Form form, string path)
        {
            try
            {
                Bitmap image = new Bitmap(form.Width, form.Height);
                using (Graphics graphics = Graphics.FromImage(image))
                {
                    IntPtr hdc = graphics.GetHdc();
                    PrintWindow(form.Handle, hdc, 2u);
                    graphics.ReleaseHdc(hdc);
                }
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                image.Save(path);
                image.Dispose();
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        /// <summary>
        /// Runs a scripted login and writes a text log to outputPath. The credentials come from an
        /// environment variable holding at least five '|'-separated fields: URL, tenant, a
        /// selector, email and password. The saved server list is replaced in memory by two entries
        /// that share URL and tenant and differ only in Tur, and the selector picks which one the
        /// dialog prefers. Every outcome, including exceptions, ends up in the log.
        /// </summary>
        private static void RunLoginTest(TAyar settings, string outputPath)
        {
            StringBuilder log = new StringBuilder();
            try
            {
                string[] parts = (Environment.GetEnvironmentVariable(StringTable.GetString3125()) ?? StringTable.GetString18()).Split(new char[] { '|' });
                if (parts.Length < 5)
                {
                    // With fewer than five fields the indexing below would fail, so the test stops
                    // here and the message is logged by the outer catch.
                    throw new Exception(StringTable.GetString3126());
                }
                settings.Sunucular = new List<TSunucu>
                {
                    new TSunucu { Ad = StringTable.GetString3127(), Url = parts[0], Tenant = parts[1], Tur = StringTable.Tw(), Kurum = StringTable.GetString862() },
                    new TSunucu { Ad = StringTable.GetString3128(), Url = parts[0], Tenant = parts[1], Tur = StringTable.GetString166(), Kurum = StringTable.GetString862() }
                };
                // Prefers the second entry when the third field equals that entry's Tur, otherwise
                // the first.
                string serverName = parts[2] == StringTable.GetString166() ? StringTable.GetString3128() : StringTable.GetString3127();
                // StartupTarget is outputPath with its extension dropped plus a table suffix, so
                // it sits beside the log file.
                using (LoginForm login = new LoginForm(settings)
                {
                    PreferredServerName = serverName,
                    PreferredEmail = parts[3],
                    PendingPassword = parts[4],
                    StartupTarget = Path.ChangeExtension(outputPath, null) + StringTable.GetString3129()
                })
                {
                    // Closes the dialog after 20 s if it is still open, so an unattended test
                    // can't hang on a login that never finishes; the tick notes the timeout in the
                    // log. Being a Forms timer, its tick runs on the UI thread inside ShowDialog's
                    // message loop.
                    System.Windows.Forms.Timer timeout = new System.Windows.Forms.Timer { Interval = 20000 };
                    timeout.Tick += (sender, e) =>
                    {
                        timeout.Stop();
                        log.AppendLine(StringTable.GetString4846());
                        login.Close();
                    };
                    timeout.Start();
                    DialogResult result = login.ShowDialog();
                    // Stops the timer when the dialog ends on its own so no later tick touches the
                    // closed form.
                    timeout.Stop();
                    log.AppendLine(StringTable.GetString3130() + serverName);
                    // LastMessage is static on LoginForm; a null falls back to a table string, and
                    // one table substring is replaced with another before logging.
                    log.AppendLine(StringTable.GetString3131() + (LoginForm.LastMessage ?? StringTable.GetString3132()).Replace(StringTable.GetString453(), StringTable.GetString323()));
                    log.AppendLine(StringTable.GetString3133() + result);
                    log.AppendLine(StringTable.GetString3134() + (login.CurrentServer != null ? login.CurrentServer.Ad + StringTable.GetString172() + login.CurrentServer.Tur + StringTable.GetString174() : StringTable.GetString239()));
                    log.AppendLine(StringTable.GetString3135() + (login.CurrentSession != null ? login.CurrentSession.GetRole() : StringTable.GetString239()));
                    log.AppendLine(StringTable.GetString3136() + (login.CurrentSession != null ? login.CurrentSession.UserCode : StringTable.GetString239()));
                    // Disconnect errors are ignored so they can't replace the results already
                    // gathered.
                    try
                    {
                        if (login.CurrentSession != null)
                        {
                            login.CurrentSession.Disconnect();
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                log.AppendLine(StringTable.GetString3137() + ex.Message);
            }
            // Writing the log is best effort; a failure leaves no file and raises nothing.
            try
            {
                File.WriteAllText(outputPath, log.ToString());
            }
            catch
            {
            }
        }

        /// <summary>
        /// Renders control's window into the caller's bitmap, which the caller keeps owning and
        /// disposing.
        /// </summary>
        public static void PaintControlToBitmap(Control control, Bitmap bitmap)
        {
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                IntPtr hdc = graphics.GetHdc();
                PrintWindow(control.Handle, hdc, 2u);
                graphics.ReleaseHdc(hdc);
            }
        }

        /// <summary>
        /// Appends a timestamped entry to a log file under TAyar.Klasor, creating the folder first.
        /// A null ex, which OnUnhandledException passes when the thrown object is not an Exception,
        /// is written as a placeholder text. Every failure is swallowed, so catch blocks and
        /// handlers can call this without a second exception escaping.
        /// </summary>
        public static void LogException(Exception ex)
        {
            try
            {
                string path = Path.Combine(TAyar.Klasor, StringTable.GetString3138());
                Directory.CreateDirectory(TAyar.Klasor);
                File.AppendAllText(path, DateTime.Now.ToString(StringTable.GetString1149()) + StringTable.GetString591() + (ex == null ? StringTable.GetString925() : ex.ToString()) + StringTable.GetString718());
            }
            catch
            {
            }
        }

        /// <summary>
        /// Detects a stalled UI thread. The control is created on the calling thread, which must be
        /// the UI thread, so BeginInvoke on it queues the heartbeat there. A background thread
        /// posts a heartbeat every second; when the last one ran 3000 ms or more ago, it suspends
        /// uiThread, records its stack, resumes it, appends the stack to a hang log and waits 2 s
        /// more before checking again.
        /// </summary>
        private static void StartWatchdog(Thread uiThread)
        {
            long lastHeartbeat = DateTime.UtcNow.Ticks;
            Control uiControl = new Control();
            uiControl.CreateControl();
            watchdogControl = uiControl;
            // Interlocked keeps the 64-bit tick value from tearing between the UI thread writing
            // it and the watchdog thread reading it.
            Action heartbeat = () => Interlocked.Exchange(ref lastHeartbeat, DateTime.UtcNow.Ticks);
            new Thread(() =>
            {
                while (!shuttingDown)
                {
                    Thread.Sleep(1000);
                    try
                    {
                        // Throws once the control is disposed during shutdown; the error is
                        // ignored and the loop ends when shuttingDown is set.
                        uiControl.BeginInvoke(heartbeat);
                    }
                    catch
                    {
                    }
                    // Ticks are 100 ns, so dividing by 10000 gives milliseconds: a 3.5 s gap is
                    // 35,000,000 ticks, or 3500 ms, which trips the check.
                    if ((DateTime.UtcNow.Ticks - Interlocked.Read(ref lastHeartbeat)) / 10000L >= 3000L)
                    {
                        string stack;
                        try
                        {
                            // The thread is suspended so StackTrace can read its stack; Resume
                            // sits in finally so a failed capture never leaves the UI frozen. Any
                            // exception becomes a message in place of the stack.
                            uiThread.Suspend();
                            try
                            {
                                stack = new StackTrace(uiThread, false).ToString();
                            }
                            finally
                            {
                                uiThread.Resume();
                            }
                        }
                        catch (Exception ex)
                        {
                            stack = StringTable.GetString4847() + ex.Message;
                        }
                        try
                        {
                            Directory.CreateDirectory(TAyar.Klasor);
                            File.AppendAllText(Path.Combine(TAyar.Klasor, StringTable.GetString4848()), DateTime.Now.ToString(StringTable.GetString396()) + StringTable.GetString4849() + stack + StringTable.GetString327());
                        }
                        catch
                        {
                        }
                        // With the 1 s sleep at the loop's top, this spaces reports of one long
                        // hang about 3 s apart instead of every second.
                        Thread.Sleep(2000);
                    }
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Writes a diagnostics report: version info, settings folder, configured servers, two
        /// server-list queries, one server lookup and an update check against the first configured
        /// server's URL. Each step has its own try, so a failure is logged and later steps still
        /// run. It then captures the login dialog to reportPath and writes the text report to a
        /// path derived from reportPath.
        /// </summary>
        private static void RunDiagnostics(TAyar settings, string reportPath)
        {
            StringBuilder log = new StringBuilder();
            log.AppendLine(StringTable.GetString3139() + Master.Name + StringTable.GetString3140() + Master.Version + StringTable.GetString3141() + Master.Build + StringTable.GetString3142() + Master.Channel);
            log.AppendLine(StringTable.GetString3143() + TAyar.Klasor);
            log.AppendLine(StringTable.GetString3144() + string.Join(StringTable.GetString333(), settings.Sunucular.ConvertAll(server => server.Ad).ToArray()) + StringTable.GetString3145() + settings.SonSunucu);
            try
            {
                List<TSunucu> servers = ServerLocator.ListServers(settings, StringTable.GetString3147());
                log.AppendLine(StringTable.GetString3146() + string.Join(StringTable.GetString333(), servers.ConvertAll(server => server.Ad).ToArray()));
            }
            catch (Exception ex)
            {
                log.AppendLine(StringTable.GetString3148() + ex.Message);
            }
            try
            {
                List<TSunucu> servers = ServerLocator.ListServers(settings, StringTable.GetString3150());
                log.AppendLine(StringTable.GetString3149() + string.Join(StringTable.GetString333(), servers.ConvertAll(server => server.Ad).ToArray()) + StringTable.GetString3151());
            }
            catch (Exception ex)
            {
                log.AppendLine(StringTable.GetString3152() + ex.Message);
            }
            try
            {
                TSunucu found = ServerLocator.FindServer(settings, StringTable.GetString3153());
                log.AppendLine(StringTable.GetString3154() + (found == null ? StringTable.GetString1154() : found.Url));
            }
            catch (Exception ex)
            {
                log.AppendLine(StringTable.GetString3155() + ex.Message);
            }
            try
            {
                // With no configured servers the check gets a table string instead of a server
                // URL.
                Updater.UpdateInfo info = Updater.CheckForUpdate(settings.Sunucular.Count > 0 ? settings.Sunucular[0].Url : StringTable.GetString18());
                log.AppendLine(StringTable.GetString3156() + Updater.Channel + StringTable.GetString3157() + (info == null ? StringTable.GetString3158() : info.version + StringTable.GetString323() + info.Url));
            }
            catch (Exception ex)
            {
                log.AppendLine(StringTable.GetString3159() + Updater.Channel + StringTable.GetString3160() + ex.Message);
            }
            // The dialog is placed at x -3000, left of the primary screen, and PrintWindow still
            // renders it there. The timer starts only when Shown fires, waits 2.5 s, takes the
            // screenshot and closes the dialog, which ends ShowDialog.
            using (LoginForm login = new LoginForm(settings))
            {
                login.StartPosition = FormStartPosition.Manual;
                login.Location = new Point(-3000, 100);
                System.Windows.Forms.Timer captureTimer = new System.Windows.Forms.Timer { Interval = 2500 };
                captureTimer.Tick += (sender, e) =>
                {
                    captureTimer.Stop();
                    SaveFormScreenshot(login, reportPath);
                    log.AppendLine(StringTable.GetString4850() + login.Text + StringTable.GetString644());
                    login.Close();
                };
                login.Shown += (sender, e) => captureTimer.Start();
                login.ShowDialog();
            }
            try
            {
                // The text report's path is reportPath with one table substring replaced by
                // another.
                File.WriteAllText(reportPath.Replace(StringTable.GetString164(), StringTable.GetString749()), log.ToString());
            }
            catch
            {
            }
        }

        /// <summary>
        /// Order matters here: visual styles, the watchdog and the exception handlers are set up
        /// before any form exists, arguments are parsed before settings load, and the
        /// diagnostics-file mode returns before settings, theme or language are touched.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            // Adds TLS 1.1 and 1.2 to the allowed protocols unless an environment variable holds a
            // specific table value; |= keeps the protocols already enabled.
            if (Environment.GetEnvironmentVariable(StringTable.GetString3161()) != StringTable.GetString1471())
            {
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            }
            // Both calls must come before the first window is created, which is why they precede
            // the watchdog's control.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            try
            {
                // Raises the thread pool's minimum worker and IO thread counts to 50 so bursts of
                // parallel work start without waiting for gradual thread injection; failures are
                // ignored.
                ThreadPool.SetMinThreads(50, 50);
            }
            catch
            {
            }
            try
            {
                // Allows up to 64 concurrent HTTP connections per host instead of the framework
                // default.
                ServicePointManager.DefaultConnectionLimit = 64;
            }
            catch
            {
            }
            // The watchdog runs unless an environment variable holds a specific table value.
            if (Environment.GetEnvironmentVariable(StringTable.GetString3162()) != StringTable.GetString592())
            {
                StartWatchdog(Thread.CurrentThread);
            }
            Application.ThreadException += OnThreadException;
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            // Each argument is tested against every prefix independently, and the stored value is
            // what remains after a fixed number of leading characters.
            foreach (string arg in args)
            {
                if (arg.StartsWith(StringTable.GetString3163()))
                {
                    TestArgA = arg.Substring(15);
                }
                if (arg.StartsWith(StringTable.GetString3164()))
                {
                    ProfileArgument = arg.Substring(8);
                }
                if (arg.StartsWith(StringTable.GetString3165()))
                {
                    RemoteModeArgument = arg.Substring(15);
                }
                if (arg.StartsWith(StringTable.GetString3166()))
                {
                    TestArgB = arg.Substring(12);
                }
                if (arg.StartsWith(StringTable.GetString3167()))
                {
                    DiagnosticsFile = arg.Substring(18);
                }
                if (arg.StartsWith(StringTable.GetString3168()))
                {
                    StartupArgument = arg.Substring(13);
                }
            }
            // Any test, remote or diagnostics-file argument turns on SinamaModu; the profile and
            // startup arguments do not.
            TAyar.SinamaModu = TestArgA != null || RemoteModeArgument != null || TestArgB != null || DiagnosticsFile != null;
            TradeForm.KeepOpen = RemoteModeArgument != null;
            // Diagnostics-file mode: reports the current version and an update check against the
            // first '|' field of the connection environment variable, writes the report to
            // DiagnosticsFile and the console, and exits without loading settings or showing a
            // window.
            if (DiagnosticsFile != null)
            {
                string serverUrl = (Environment.GetEnvironmentVariable(StringTable.GetString2030()) ?? StringTable.GetString18()).Split(new char[] { '|' })[0];
                StringBuilder report = new StringBuilder();
                report.AppendLine(StringTable.GetString3169() + Updater.CurrentVersion() + StringTable.GetString172() + Application.ProductVersion + StringTable.GetString174());
                report.AppendLine(StringTable.GetString3170() + serverUrl + StringTable.GetString3171());
                try
                {
                    Updater.UpdateInfo info = Updater.CheckForUpdate(serverUrl);
                    report.AppendLine(info != null ? StringTable.GetString3173() + info.version + StringTable.GetString3174() + info.sha256 + StringTable.GetString3175() + info.Url : StringTable.GetString3172());
                }
                catch (Exception ex)
                {
                    report.AppendLine(StringTable.GetString3137() + ex.Message);
                }
                try
                {
                    File.WriteAllText(DiagnosticsFile, report.ToString());
                }
                catch
                {
                }
                Console.Write(report.ToString());
                return;
            }
            // Theme and language are applied from the loaded settings; a non-empty environment
            // variable overrides the language, and a null setting falls back to a table default.
            TAyar settings = TAyar.Load();
            ThemeManager.ApplyTheme(settings.Tema);
            ThemeManager.InstallHooks();
            Translator.CurrentLanguage = settings.Dil ?? StringTable.GetString197();
            string language = Environment.GetEnvironmentVariable(StringTable.GetString3176());
            if (!string.IsNullOrEmpty(language))
            {
                Translator.CurrentLanguage = language;
            }
            // Only the first argument with the diagnostics prefix is used, and since this loop
            // runs first, diagnostics wins when both it and the login test are given.
            foreach (string arg in args)
            {
                if (arg.StartsWith(StringTable.GetString3177()))
                {
                    RunDiagnostics(settings, arg.Substring(13));
                    return;
                }
            }
            foreach (string arg in args)
            {
                if (arg.StartsWith(StringTable.GetString3178()))
                {
                    RunLoginTest(settings, arg.Substring(14));
                    return;
                }
            }
            string connection = Environment.GetEnvironmentVariable(StringTable.GetString2030());
            // The finally block stops the watchdog loop and removes the theme hooks however
            // RunSessions ends, including by exception.
            try
            {
                RunSessions(settings, connection);
            }
            finally
            {
                shuttingDown = true;
                try
                {
                    ThemeManager.UninstallHooks();
                }
                catch
                {
                }
                try
                {
                    if (watchdogControl != null)
                    {
                        watchdogControl.Dispose();
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Loops once per account: gets a signed-in session, runs MainForm until it closes, and
        /// starts over only when the window reports an account change. On the first pass the
        /// session comes from the connection string; after that it comes from a silent sign-in with
        /// the account the window handed back, or else from the login dialog. Cancelling the dialog
        /// or failing the connection-string sign-in ends the program.
        /// </summary>
        private static void RunSessions(TAyar settings, string connection)
        {
            THesap pendingAccount = null;
            while (true)
            {
                ApiSession session = null;
                TSunucu server = null;
                ServerBranding branding = null;
                if (!string.IsNullOrEmpty(connection))
                {
                    // Fields are URL, tenant, then the two values passed to SignIn, and these four
                    // are indexed without a length check. An optional fifth field sets Tur and an
                    // optional sixth sets Ad; otherwise Ad is a table prefix plus Tur, or a table
                    // default when Tur is absent or empty.
                    string[] parts = connection.Split(new char[] { '|' });
                    server = new TSunucu
                    {
                        Url = parts[0],
                        Tenant = parts[1],
                        Tur = parts.Length > 4 ? parts[4] : StringTable.GetString18(),
                        Ad = parts.Length > 5 ? parts[5] : (parts.Length > 4 && parts[4].Length > 0 ? StringTable.GetString3179() + parts[4] : StringTable.GetString727())
                    };
                    session = new ApiSession(server);
                    try
                    {
                        session.SignIn(parts[2], parts[3], null);
                    }
                    catch (Exception ex)
                    {
                        MessageDialogs.Show(StringTable.GetString3180() + ex.Message);
                        return;
                    }
                    branding = ServerBranding.Load(server);
                    // Cleared so later passes use the saved or interactive sign-in instead of
                    // reusing the connection string.
                    connection = null;
                }
                else
                {
                    // A silent sign-in is tried only when the switched-to account has a non-empty
                    // password and its server name matches a saved server; success saves that
                    // server and email as the last used. Any failure falls through to the dialog,
                    // prefilled with the account's server and email.
                    if (pendingAccount != null && pendingAccount.Parola.Length > 0)
                    {
                        THesap account = pendingAccount;
                        TSunucu savedServer = settings.Sunucular.Find(candidate => candidate.Ad == account.SunucuAd);
                        if (savedServer != null)
                        {
                            ApiSession candidateSession = new ApiSession(savedServer);
                            try
                            {
                                candidateSession.SignIn(account.Email, account.Parola, null);
                                session = candidateSession;
                                server = savedServer;
                                branding = ServerBranding.Load(savedServer);
                                settings.SonSunucu = savedServer.Ad;
                                settings.SonEmail = account.Email;
                                settings.Save();
                            }
                            catch
                            {
                            }
                        }
                    }
                    if (session == null)
                    {
                        using (LoginForm login = new LoginForm(settings))
                        {
                            if (pendingAccount != null)
                            {
                                login.PreferredServerName = pendingAccount.SunucuAd;
                                login.PreferredEmail = pendingAccount.Email;
                            }
                            if (login.ShowDialog() != DialogResult.OK)
                            {
                                return;
                            }
                            session = login.CurrentSession;
                            server = login.CurrentServer;
                            // Uses the branding the dialog already holds, falling back to loading
                            // it for the chosen server.
                            branding = login.ServerIcon ?? ServerBranding.Load(server);
                        }
                    }
                    // Cleared so a later pass starts without the old account unless the main
                    // window supplies a new one.
                    pendingAccount = null;
                }
                try
                {
                    // Failure to apply server data is ignored, so the main window still opens with
                    // the branding as loaded.
                    branding.ApplyServerData(session.ServerInfo, session.apiClient);
                }
                catch
                {
                }
                MainForm window = new MainForm(settings, session, server, branding);
                // Blocks until the main window closes; AccountChanged and Account are read
                // afterwards to decide whether to loop.
                Application.Run(window);
                if (!window.AccountChanged)
                {
                    return;
                }
                pendingAccount = window.Account;
            }
        }

        /// <summary>
        /// Logging here marks the UI-thread exception as handled, so Windows Forms keeps the
        /// application running instead of showing its error dialog.
        /// </summary>
        private static void OnThreadException(object sender, ThreadExceptionEventArgs e)
        {
            LogException(e.Exception);
        }

        /// <summary>
        /// The cast gives null when the thrown object is not an Exception, which LogException
        /// records as a placeholder.
        /// </summary>
        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            LogException(e.ExceptionObject as Exception);
        }

        /// <summary>
        /// Matches the Win32 RECT that GetWindowRect fills: four ints in this order, in screen
        /// coordinates, with Right and Bottom exclusive.
        /// </summary>
        private struct NativeRect
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }
    }
}
