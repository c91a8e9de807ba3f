using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using App;
using Charting;
using Resources;
using Xunit;
using ZalvaRa.Terminal;

namespace App.Tests
{
    public class MainFormTests
    {
        readonly int Port = ScreenTests.FreePort();

        /// <summary>
        /// The main window as Program.RunSessions builds it (settings from their folder, a session
        /// signed in to the backend stand-in, the server, its branding), shown, then closed: the
        /// startup sequence loads the instruments into the market watch, and closing keeps the
        /// window's size in the settings without an exception reaching the message loop.
        /// </summary>
        [Fact]
        public void MainWindowShowsAndClosesCleanly()
        {
            // Settings live in a folder of their own, never the user's.
            Environment.SetEnvironmentVariable(StringTable.aeR(), System.IO.Path.Combine(System.IO.Path.GetTempPath(), "mainform-tests-" + Guid.NewGuid().ToString("N")));
            Backend.S.Load(typeof(ApiSession).Assembly);
            var broker = new Backend.Broker(Backend.Config.Read(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "backend.conf")), Port, 7);
            broker.Start();
            Exception failure = null;
            ThreadExceptionEventHandler onError = (sender, e) => failure = failure ?? e.Exception;
            Application.ThreadException += onError;
            try
            {
                // The stand-in's update offer counts as shown, so its modal dialog does not stop the window.
                Updater.LastShownVersion = "9.1.0";
                TAyar settings = TAyar.Load();
                // A profile without saved charts, so no chart history is fetched here.
                settings.Grafikler = new List<GrafikAyar>();
                var server = new TSunucu { Ad = "StandIn-Demo", Url = "http://127.0.0.1:" + Port + "/api", Tenant = "standin", Tur = StringTable.Tw() };
                var session = new ApiSession(server);
                session.SignIn("demo@example.com", "demo123", null);
                using (var window = new MainForm(settings, session, server, ServerBranding.Load(server)))
                {
                    window.Show();
                    for (DateTime until = DateTime.Now.AddSeconds(20); DateTime.Now < until && failure == null && !MarketWatchFilled(window); Thread.Sleep(20))
                        Application.DoEvents();
                    Assert.Null(failure);
                    Assert.True(MarketWatchFilled(window), "market watch");
                    // With the event stream up, the status bar shows the traffic, not the disconnected text.
                    var status = (ToolStripStatusLabel)typeof(MainForm).GetField("StatusMessage", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(window);
                    string traffic = Translations.Translate(StringTable.dU());
                    for (DateTime until = DateTime.Now.AddSeconds(10); DateTime.Now < until && !status.Text.StartsWith(traffic); Thread.Sleep(20))
                        Application.DoEvents();
                    Assert.StartsWith(traffic, status.Text);
                    // A status poll that fails (no server at the requests' address) leaves the item to the stream.
                    string url = session.apiClient.BaseUrl;
                    session.apiClient.BaseUrl = "http://127.0.0.1:9/api";
                    typeof(MainForm).GetMethod("AppSettings", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(window, null);
                    for (DateTime until = DateTime.Now.AddSeconds(3); DateTime.Now < until; Thread.Sleep(20))
                        Application.DoEvents();
                    session.apiClient.BaseUrl = url;
                    Assert.StartsWith(traffic, status.Text);
                    int width = (window.WindowState == FormWindowState.Normal ? window.Bounds : window.RestoreBounds).Width;
                    window.Close();
                    Application.DoEvents();
                    Assert.True(window.IsDisposed, "disposed");
                    Assert.False(window.AccountChanged);
                    Assert.Equal(width, settings.PencereW);
                }
                Assert.Null(failure);
            }
            finally
            {
                Application.ThreadException -= onError;
                broker.Stop();
            }
        }

        /// <summary>
        /// The market watch list holds the stand-in's six instruments plus its footer row.
        /// </summary>
        static bool MarketWatchFilled(MainForm window)
        {
            var list = (ListView)typeof(MainForm).GetField("PrimaryPane", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(window);
            return list.Items.Count == 7;
        }
    }
}
