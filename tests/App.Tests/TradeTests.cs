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
        const int Port = 51108;
        readonly Backend.Broker broker;
        readonly ApiSession session;
        readonly InstrumentSet instruments = new InstrumentSet();
        readonly List<string> log = new List<string>();

        public TradeTests()
        {
            Backend.S.Load(typeof(ApiSession).Assembly);
            broker = new Backend.Broker(Backend.Config.Read(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "backend.conf")), Port, 7);
            broker.Start();
            session = new ApiSession(new TSunucu { Ad = "StandIn-Demo", Url = "http://127.0.0.1:" + Port + "/api", Tenant = "standin", Tur = StringTable.Tw() });
            session.SignIn("demo@example.com", "demo123", null);
            instruments.Refresh(JsonHelper.AsArray(JsonHelper.GetValue(JsonHelper.AsDictionary(session.apiClient.Get(StringTable.aHa())), StringTable.aHB())));
        }

        public void Dispose() { broker.Stop(); }

        void OrderLog.NotifyUser(string text, string detail, int code) { log.Add(detail); }

        /// <summary>Opens TradeForm as the main window does, fills the tab and sends; returns the form's status text.</summary>
        string Send(TradeForm.OrderMode mode, Dictionary<string, object> order, string tab, int side, double volume, double stopLoss = 0, double takeProfit = 0, double price = 0)
        {
            using (var form = new TradeForm(this, session, instruments, new TAyar(), mode, instruments.Find(order != null ? JsonHelper.GetString(order, StringTable.GetString386()) : "EURUSD"), order, tab))
            {
                form.Show();
                form.Prefill(tab, volume, stopLoss, takeProfit, price);
                form.PlaceOrder(side);
                for (var until = DateTime.Now.AddSeconds(10); form.IsBusy && DateTime.Now < until; ) Application.DoEvents();
                return form.StatusText;
            }
        }

        List<Dictionary<string, object>> Rows(string key)
        {
            return JsonHelper.AsArray(JsonHelper.GetValue(session.GetStatusWithRetry(), key)).Select(JsonHelper.AsDictionary).ToList();
        }

        [Fact]
        public void MarketOrderOpensAPositionWithItsStops()
        {
            double ask = instruments.Find("EURUSD").High;
            Send(TradeForm.OrderMode.Basic, null, StringTable.GetString709(), 1, 0.2, 1.0, 1.2);
            Assert.Equal(new string[] { null }, log);
            var position = Assert.Single(Rows(StringTable.GetString582()));
            Assert.Equal("EURUSD", JsonHelper.GetString(position, StringTable.GetString386()));
            Assert.Equal(StringTable.GetString651(), JsonHelper.GetString(position, StringTable.GetString654()));
            Assert.Equal(0.2, JsonHelper.GetDouble(position, StringTable.GetString353()));
            Assert.Equal(1.0, JsonHelper.GetDouble(position, StringTable.GetString668()));
            Assert.InRange(JsonHelper.GetDouble(position, StringTable.GetString1239()), ask - 0.01, ask + 0.01);
        }
    }
}
