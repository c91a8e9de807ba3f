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
    /// <summary>The first screen as a user reaches it: the login form against the backend stand-in, then the market watch's instrument list.</summary>
    public class ScreenTests : IDisposable
    {
        const int Port = 5394;
        readonly Backend.Broker broker;

        public ScreenTests()
        {
            if (Environment.GetEnvironmentVariable(StringTable.aeR()) == null)
                Environment.SetEnvironmentVariable(StringTable.aeR(), Path.Combine(Path.GetTempPath(), "screen-tests-" + Guid.NewGuid().ToString("N")));
            Backend.S.Load(typeof(ApiSession).Assembly);
            broker = new Backend.Broker(Backend.Config.Read(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "backend.conf")), Port, 7);
            broker.Start();
        }

        public void Dispose() { broker.Stop(); }

        static T Field<T>(LoginForm form, string name) { return (T)typeof(LoginForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form); }

        [Fact]
        public void LoginFormShowsTheRefusalOfAWrongPasswordThenSignsInWithTheRightOneOnATypedServerName()
        {
            var settings = new ZalvaRa.Terminal.TAyar { DizinUrl = "http://127.0.0.1:" + Port + "/dir" };
            using (var login = new LoginForm(settings))
            {
                Button button = Field<Button>(login, "loginButton");
                TextBox password = Field<TextBox>(login, "passwordBox");
                Label status = Field<Label>(login, "statusLabel");
                string refusal = null;
                var watch = new Timer { Interval = 100 };
                var stop = new Timer { Interval = 8000 };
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
                    if (refusal != null || !button.Enabled) return;
                    refusal = status.Text;
                    password.Text = "demo123";
                    button.PerformClick();
                };
                stop.Tick += (s, e) => login.Close();
                login.ShowDialog();
                watch.Stop();
                stop.Stop();

                Assert.Equal(Translations.Translate(StringTable.GetString4818()), refusal);
                Assert.Equal(DialogResult.OK, login.DialogResult);
                Assert.Equal("StandIn-Demo", login.CurrentServer.Ad);
                Assert.Equal("demo@example.com", settings.SonEmail);
                Assert.Equal("StandIn-Demo", settings.SonSunucu);
            }
        }

        [Fact]
        public void MarketWatchListFillsFromTheBackendsInstrumentsInItsOrderWithLivePrices()
        {
            var session = new ApiSession(new ZalvaRa.Terminal.TSunucu { Ad = "StandIn-Demo", Url = "http://127.0.0.1:" + Port + "/api", Tenant = "standin", Tur = StringTable.Tw() });
            session.SignIn("demo@example.com", "demo123", null);
            var catalog = new InstrumentSet();
            catalog.Refresh(session.GetMenuItems());

            Assert.Equal(new[] { "EURUSD", "GBPUSD", "USDJPY", "USDCHF", "XAUUSD", "BTCUSD" }, catalog.SortedInstruments.Select(i => i.DefaultName).ToArray());
            Instrument gold = catalog.Find("XAUUSD");
            Assert.Equal("Gold vs US Dollar", gold.Name);
            Assert.Equal(2, gold.Decimals);
            Assert.InRange(gold.Mid, 2000, 2700);
        }
    }
}
