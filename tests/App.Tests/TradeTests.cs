using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Charting;
using Resources;
using Xunit;
using ZalvaRa.Terminal;

namespace App.Tests
{
    /// <summary>The trading jobs through TradeForm against the backend stand-in, started here.</summary>
    public class TradeTests : IDisposable, OrderLog
    {
        /// <summary>
        /// Chosen once per instance; the constructor's server URL and the one-click test's second
        /// server both point at it.
        /// </summary>
        readonly int Port = ScreenTests.FreePort();
        readonly Backend.Broker broker;
        readonly ApiSession session;
        readonly InstrumentSet instruments = new InstrumentSet();
        readonly List<string> log = new List<string>();

        public TradeTests()
        {
            // Load must come first: S.Of and S.Call dereference the type and assembly it stores,
            // so string lookups would fail without it.
            Backend.S.Load(typeof(ApiSession).Assembly);
            // backend.conf is read from the test binaries' folder, so it has to be copied beside
            // them.
            broker = new Backend.Broker(Backend.Config.Read(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "backend.conf")), Port, 7);
            broker.Start();
            session = new ApiSession(new TSunucu { Ad = "StandIn-Demo", Url = "http://127.0.0.1:" + Port + "/api", Tenant = "standin", Tur = StringTable.Tw() });
            // Every test starts from this signed-in demo account; the balance checks below count
            // from 10000.
            session.SignIn("demo@example.com", "demo123", null);
            // The instrument list is the array under one key of one GET response; the Find calls
            // in every test need EURUSD and BTCUSD from it.
            instruments.Refresh(JsonHelper.AsArray(JsonHelper.GetValue(JsonHelper.AsDictionary(session.apiClient.Get(StringTable.aHa())), StringTable.aHB())));
        }

        public void Dispose() { broker.Stop(); }

        /// <summary>
        /// Only the error is kept; null means the order went through, so a list of nulls as long as
        /// the number of Sends means every order succeeded.
        /// </summary>
        void OrderLog.ReportOrderResult(string description, string error, int elapsedMs) { log.Add(error); }

        /// <summary>Opens TradeForm as the main window does, fills the tab and sends; returns the form's status text.</summary>
        string Send(TradeForm.OrderMode mode, Dictionary<string, object> order, string tab, int side, double volume, double stopLoss = 0, double takeProfit = 0, double price = 0)
        {
            // With an existing record the instrument comes from its symbol field and the record
            // itself goes to the form to be changed; with none, EURUSD and a new order.
            using (var form = new TradeForm(this, session, instruments, new TAyar(), mode, instruments.Find(order != null ? JsonHelper.GetString(order, StringTable.GetString386()) : "EURUSD"), order, tab))
            {
                form.Show();
                form.Prefill(tab, volume, stopLoss, takeProfit, price);
                form.PlaceOrder(side);
                // Pumps the message loop until the form is no longer busy or 10 seconds pass; the
                // status text is read before the using block disposes the form.
                for (var until = DateTime.Now.AddSeconds(10); form.IsBusy && DateTime.Now < until; ) Application.DoEvents();
                return form.StatusText;
            }
        }

        List<Dictionary<string, object>> Rows(string key)
        {
            // GetStatusWithRetry returns the account status; the value under key is an array whose
            // elements are turned into dictionaries.
            return JsonHelper.AsArray(JsonHelper.GetValue(session.GetStatusWithRetry(), key)).Select(JsonHelper.AsDictionary).ToList();
        }

        [Fact]
        public void MarketOrderOpensAPositionWithItsStops()
        {
            double ask = instruments.Find("EURUSD").Ask;
            Send(TradeForm.OrderMode.Basic, null, StringTable.GetString709(), 1, 0.2, 1.0, 1.2);
            Assert.Equal(new string[] { null }, log);
            var position = Assert.Single(Rows(StringTable.GetString582()));
            Assert.Equal("EURUSD", JsonHelper.GetString(position, StringTable.GetString386()));
            Assert.Equal(StringTable.GetString651(), JsonHelper.GetString(position, StringTable.GetString654()));
            Assert.Equal(0.2, JsonHelper.GetDouble(position, StringTable.GetString353()));
            Assert.Equal(1.0, JsonHelper.GetDouble(position, StringTable.GetString668()));
            Assert.InRange(JsonHelper.GetDouble(position, StringTable.GetString1239()), ask - 0.01, ask + 0.01);

            // The experts' account snapshot reads the same status: the position, and equity = balance + its profit.
            var status = session.GetStatusWithRetry();
            // The snapshot is built from the same status dictionary, so its one position and its
            // equity must agree with the rows read here.
            HesapAnlik snapshot = new AccountMonitor(session, instruments).BuildAccountSnapshot(status, null);
            Assert.Equal(JsonHelper.GetString(position, StringTable.GetString661()), Assert.Single(snapshot.Pozisyonlar).Id);
            Assert.Equal(10000 + JsonHelper.GetDouble(JsonHelper.AsDictionary(JsonHelper.AsArray(status[StringTable.GetString582()])[0]), StringTable.GetString687()), snapshot.Varlik, 6);
        }

        [Fact]
        public void ClosingPartlyChangingStopsAndClosingFullyBooksDealsIntoTheBalanceAndTheReport()
        {
            Send(TradeForm.OrderMode.Basic, null, StringTable.GetString709(), -1, 0.3);
            // Side -1 sold 0.3 lots; this closes 0.1 of the first open position.
            Send(TradeForm.OrderMode.Advanced, Rows(StringTable.GetString582())[0], StringTable.GetString1426(), 0, 0.1, -1, -1);
            var position = Assert.Single(Rows(StringTable.GetString582()));
            // Compared to 9 digits because 0.3 - 0.1 in doubles is 0.19999999999999998, not 0.2.
            Assert.Equal(0.2, JsonHelper.GetDouble(position, StringTable.GetString353()), 9);
            // Sets the stops to 2.0 and 0.5 on the remaining position; both are read back below.
            Send(TradeForm.OrderMode.Advanced, position, StringTable.GetString1427(), 0, 0, 2.0, 0.5);
            position = Assert.Single(Rows(StringTable.GetString582()));
            Assert.Equal(new[] { 2.0, 0.5 }, new[] { JsonHelper.GetDouble(position, StringTable.GetString668()), JsonHelper.GetDouble(position, StringTable.GetString669()) });
            // Closes the last 0.2, so four Sends must leave four null errors and no positions.
            Send(TradeForm.OrderMode.Advanced, position, StringTable.GetString1426(), 0, 0.2, -1, -1);
            Assert.Empty(Rows(StringTable.GetString582()));
            Assert.Equal(new string[] { null, null, null, null }, log);

            // The history page holds the deals and the balance; the assertion below expects the
            // later close (0.2) listed before the earlier one (0.1).
            var page = JsonHelper.AsDictionary(session.QueryPage(0, 0, 0, 100));
            var deals = JsonHelper.AsArray(JsonHelper.GetValue(page, StringTable.ny())).Select(JsonHelper.AsDictionary).ToList();
            Assert.Equal(new[] { 0.2, 0.1 }, deals.Select(d => JsonHelper.GetDouble(d, StringTable.GetString353())));
            double profit = 0;
            foreach (var deal in deals)
            {
                // A sell gains when the price falls: (open - close) x volume x 100000 USD.
                double expected = (JsonHelper.GetDouble(deal, StringTable.GetString1239()) - JsonHelper.GetDouble(deal, StringTable.GetString1273())) * JsonHelper.GetDouble(deal, StringTable.GetString353()) * 100000;
                Assert.Equal(Math.Round(expected, 2), JsonHelper.GetDouble(deal, StringTable.GetString687()), 6);
                profit += JsonHelper.GetDouble(deal, StringTable.GetString687());
            }
            // The balance must be the starting 10000 plus the summed deal profits, to 6 decimals.
            Assert.Equal(10000 + profit, JsonHelper.GetDouble(page, StringTable.GetString4787()), 6);

            // The trade report over the same history rows.
            using (var report = new TradeReportForm(deals, null, instruments.Find, "demo", 0, 0))
            {
                // The report gets the same two deals, so it counts 2 trades and shows their net
                // profit formatted by Formatter.FormatNumber.
                Assert.Equal("2", report.metrics["ac_trades"]);
                Assert.Equal(Formatter.FormatNumber(profit), report.metrics["ac_net"]);
            }

            // A position above the instrument's lot size cap, opened outside the order window, closes whole by default.
            instruments.Find("BTCUSD").ContractSize = 1;
            // Posted straight to the broker, bypassing TradeForm, for 2.0 lots after ContractSize
            // was set to 1.
            session.apiClient.Post(StringTable.GetString1059(), new Dictionary<string, object> { { StringTable.GetString386(), "BTCUSD" }, { StringTable.GetString654(), StringTable.GetString651() }, { StringTable.GetString353(), 2.0 } });
            // Volume 0 and no stops leave the form's own default in place.
            Send(TradeForm.OrderMode.Advanced, Assert.Single(Rows(StringTable.GetString582())), StringTable.GetString1426(), 0, 0);
            Assert.Empty(Rows(StringTable.GetString582()));
        }

        [Fact]
        public void PendingOrderIsPlacedModifiedAndDeleted()
        {
            // Rounded to 5 digits so the stored order price compares equal to 9 decimals.
            double below = Math.Round(instruments.Find("EURUSD").Bid - 0.01, 5);
            Send(TradeForm.OrderMode.Basic, null, StringTable.GetString987(), 1, 0.1, 0, 0, below);
            var order = Assert.Single(Rows(StringTable.GetString583()));
            Assert.Equal(StringTable.GetString657() + StringTable.GetString1222(), JsonHelper.GetString(order, StringTable.GetString658()));
            Assert.Equal(below, JsonHelper.GetDouble(order, StringTable.GetString659()), 9);

            // Moves the price 0.001 lower and the volume to 0.2; both are checked on the order
            // read back.
            Send(TradeForm.OrderMode.Expert, order, StringTable.GetString1428(), 0, 0.2, -1, -1, below - 0.001);
            order = Assert.Single(Rows(StringTable.GetString583()));
            Assert.Equal(below - 0.001, JsonHelper.GetDouble(order, StringTable.GetString659()), 9);
            Assert.Equal(0.2, JsonHelper.GetDouble(order, StringTable.GetString353()), 9);

            // Deleting leaves no pending orders, and all three Sends logged null.
            Send(TradeForm.OrderMode.Expert, order, StringTable.GetString1425(), 0, 0, -1, -1);
            Assert.Empty(Rows(StringTable.GetString583()));
            Assert.Equal(new string[] { null, null, null }, log);
        }

        [Fact]
        public void HarmlessMistakesAreRefusedWithTheirMessage()
        {
            // A stop loss above the price of a buy, a take profit below it, and a limit buy above the market.
            double ask = instruments.Find("EURUSD").Ask;
            // Each refusal must show its message in the status text, open nothing, and log one
            // non-null error, three in all.
            Assert.Contains("invalid stop loss", Send(TradeForm.OrderMode.Basic, null, StringTable.GetString709(), 1, 0.1, ask + 0.01, 0));
            Assert.Contains("invalid take profit", Send(TradeForm.OrderMode.Basic, null, StringTable.GetString709(), 1, 0.1, 0, ask - 0.01));
            Assert.Contains("invalid price", Send(TradeForm.OrderMode.Basic, null, StringTable.GetString987(), 1, 0.1, 0, 0, ask + 0.01));
            Assert.Empty(Rows(StringTable.GetString582()));
            Assert.Empty(Rows(StringTable.GetString583()));
            Assert.Equal(3, log.Count(e => e != null));
        }

        [Fact]
        public void ARestrictedAccountIsToldItMayNotTradeAndTheBrokerRefusesItsOrders()
        {
            // Signs the same session in again as a restricted account, so every later request in
            // this test runs without the permission.
            session.SignIn("viewer@example.com", "viewer123", null);
            Assert.False(session.HasPermission(StringTable.GetString674()));
            using (var form = new TradeForm(this, session, instruments, new TAyar(), TradeForm.OrderMode.Basic, instruments.Find("EURUSD"), null, null))
            {
                form.Show();
                // The form shows the translated refusal as soon as it opens, before any order is
                // sent.
                Assert.Equal(Translations.Translate(StringTable.GetString676()), form.StatusText);
            }
            // Sending anyway must still be refused, and no position may appear.
            Assert.Contains("may not trade", Send(TradeForm.OrderMode.Basic, null, StringTable.GetString709(), 1, 0.1));
            Assert.Empty(Rows(StringTable.GetString582()));
        }

        [Fact]
        public void OneClickTradesAtOnceOnlyWhileItsSettingIsOn()
        {
            // Points settings at a fresh temp folder so TAyar.Load never reads or writes the
            // user's own.
            Environment.SetEnvironmentVariable(StringTable.aeR(), System.IO.Path.Combine(System.IO.Path.GetTempPath(), "trade-tests-" + Guid.NewGuid().ToString("N")));
            TAyar settings = TAyar.Load();
            // No saved charts, so the window fetches no chart history.
            settings.Grafikler = new List<GrafikAyar>();
            settings.TekTik = true;
            var server = new TSunucu { Ad = "StandIn-Demo", Url = "http://127.0.0.1:" + Port + "/api", Tenant = "standin", Tur = StringTable.Tw() };
            using (var window = new MainForm(settings, session, server, ServerBranding.Load(server)))
            {
                window.Show();
                var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
                var catalog = (InstrumentSet)typeof(MainForm).GetField("itemCatalog", flags).GetValue(window);
                // Waits up to 20 seconds for the window's own catalog to hold EURUSD with a volume
                // above zero.
                for (var until = DateTime.Now.AddSeconds(20); DateTime.Now < until && (catalog.Find("EURUSD") == null || !(catalog.Find("EURUSD").Volume > 0)); System.Threading.Thread.Sleep(20)) Application.DoEvents();
                // The buy button of a quote card, as QuoteGrid.TradeRequested hands it to the window.
                Action buy = () => typeof(MainForm).GetMethod("OpenRecordAt", flags, null, new[] { typeof(Instrument), typeof(int) }, null).Invoke(window, new object[] { catalog.Find("EURUSD"), 1 });
                // With TekTik on, the buy must open a position without any form.
                buy();
                // Waits up to 10 seconds for the position to appear.
                for (var until = DateTime.Now.AddSeconds(10); DateTime.Now < until && Rows(StringTable.GetString582()).Count == 0; System.Threading.Thread.Sleep(20)) Application.DoEvents();
                Assert.Equal(StringTable.GetString651(), JsonHelper.GetString(Assert.Single(Rows(StringTable.GetString582())), StringTable.GetString654()));

                settings.TekTik = false;
                // With TekTik off, the same call opens exactly one TradeForm and leaves the
                // position count at one.
                buy();
                Assert.Single(Application.OpenForms.OfType<TradeForm>());
                Assert.Single(Rows(StringTable.GetString582()));
                window.Close();
            }
        }
    }
}
