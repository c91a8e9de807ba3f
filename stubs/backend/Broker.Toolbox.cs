// Stand-in for the broker backend (see README "Backend stand-in"): what MainForm's toolbox tabs
// list. Links and calendar events come from the "link" and "event" lines of the configuration
// file; the mailbox lists the broker's messages ("message" lines) with the account's read marks;
// price alerts are kept per account as the program creates and deletes them.
using System;
using System.Collections.Generic;

namespace Backend
{
    class Alert
    {
        public string Id, Symbol;
        public double Price;
        public bool Above; // set above the bid: it fires once the bid rises to it, else once it falls to it
    }

    partial class Broker
    {
        readonly Dictionary<Account, List<Alert>> alerts = new Dictionary<Account, List<Alert>>();
        int nextAlert = 1;

        void RegisterToolboxCalls()
        {
            http.Api(GET, S.Of("GetString1452"), true, Links);
            http.Api(GET, S.Of("GetString1458"), true, Calendar);
            http.Api(GET, S.Of("GetString1457"), true, Mailbox);
            http.ApiPrefixed(POST, S.Of("GetString4788"), true, MarkMailRead);
            http.Api(GET, S.Of("GetString1467"), true, ListAlerts);
            http.Api(GET, S.Of("Of"), true, ListAlertPrices);
            http.Api(POST, S.Of("Of"), true, AddAlert);
            http.ApiPrefixed(DELETE, S.Of("aPC"), true, DeleteAlert);
        }

        /// <summary>GET GetString1452() → {GetString1453: [{GetString1317: title, GetString1454: category, GetString1455: date, GetString1456: address}]}, newest first.</summary>
        object Links(Request r)
        {
            var list = new List<object>();
            for (int i = config.Links.Count - 1; i >= 0; i--)
            {
                LinkEntry l = config.Links[i];
                list.Add(new Dictionary<string, object> { { S.Of("GetString1317"), l.Title }, { S.Of("GetString1454"), l.Category }, { S.Of("GetString1455"), l.Date.ToString("yyyy-MM-dd HH:mm:ss") }, { S.Of("GetString1456"), l.Url } });
            }
            return new Dictionary<string, object> { { S.Of("GetString1453"), list } };
        }

        /// <summary>
        /// GET GetString1458() → {GetString1459: [{GetString380: time (Unix ms), GetString1461: country,
        /// GetString1317: event, GetString1460: level, GetString1462: period, GetString1463: actual,
        /// GetString1464: forecast, GetString1465: previous}]}.
        /// </summary>
        object Calendar(Request r)
        {
            var list = new List<object>();
            foreach (EventEntry e in config.Events)
                list.Add(new Dictionary<string, object>
                {
                    { S.Of("GetString380"), (long)(e.Date - new DateTime(1970, 1, 1)).TotalMilliseconds }, { S.Of("GetString1461"), e.Country }, { S.Of("GetString1317"), e.Title },
                    { S.Of("GetString1460"), e.Level }, { S.Of("GetString1462"), e.Period }, { S.Of("GetString1463"), e.Actual }, { S.Of("GetString1464"), e.Forecast }, { S.Of("GetString1465"), e.Previous }
                });
            return new Dictionary<string, object> { { S.Of("GetString1459"), list } };
        }

        /// <summary>
        /// GET GetString1457() → {GetString1453: [message]}, newest first. The list reads the id
        /// (GetString661), subject (GetString1317), time (GetString1248) and read flag (GetString1319);
        /// the message window reads the same under Gs, "AlgoSinyal", MA and "Dagitildi", and the text under "Icerik".
        /// </summary>
        object Mailbox(Request r)
        {
            var list = new List<object>();
            Dictionary<string, DateTime> seen = ReadBy(r.Session.Account);
            lock (readMessages)
                for (int i = config.Messages.Count - 1; i >= 0; i--)
                {
                    MessageEntry m = config.Messages[i];
                    bool read = seen.ContainsKey(m.Id);
                    list.Add(new Dictionary<string, object>
                    {
                        { S.Of("GetString661"), m.Id }, { S.Of("Gs"), m.Id }, { S.Of("GetString1317"), m.Title }, { "AlgoSinyal", m.Title }, { "Icerik", m.Text },
                        { S.Of("GetString1248"), Iso(m.Date) }, { S.Of("MA"), Iso(m.Date) }, { S.Of("GetString1319"), read }, { "Dagitildi", read }
                    });
                }
            return new Dictionary<string, object> { { S.Of("GetString1453"), list } };
        }

        /// <summary>POST GetString4788() ID GetString4789(): the account has read the message.</summary>
        object MarkMailRead(Request r)
        {
            string rest = r.Rest, suffix = S.Of("GetString4789");
            string id = Uri.UnescapeDataString(rest.EndsWith(suffix) ? rest.Substring(0, rest.Length - suffix.Length) : rest);
            if (config.Messages.Find(x => x.Id == id) == null) throw new ApiError(404, "no message " + id);
            lock (readMessages)
            {
                Dictionary<string, DateTime> seen = ReadBy(r.Session.Account);
                if (!seen.ContainsKey(id)) seen[id] = DateTime.UtcNow;
            }
            return null;
        }

        List<Alert> AlertsOf(Account account) { return Kept(alerts, account); }

        /// <summary>
        /// GET GetString1467() → {GetString1219: [{GetString661 and Gs: id, GetString386: symbol,
        /// GetString659: price, GetString1305: GetString1468 (active)}]}: the alerts tab's list, with the
        /// symbol, price and side again under the names the terminal's alert check reads (Talimat, Fiyat,
        /// Taraf "Buy" for an alert set above the bid).
        /// </summary>
        object ListAlerts(Request r)
        {
            var list = new List<object>();
            lock (alerts)
                foreach (Alert a in AlertsOf(r.Session.Account))
                    list.Add(new Dictionary<string, object> { { S.Of("GetString661"), a.Id }, { S.Of("Gs"), a.Id }, { S.Of("GetString386"), a.Symbol }, { S.Of("GetString659"), a.Price }, { S.Of("GetString1305"), S.Of("GetString1468") },
                        { "Talimat", a.Symbol }, { "Fiyat", a.Price }, { "Taraf", a.Above ? "Buy" : "Sell" } });
            return new Dictionary<string, object> { { S.Of("GetString1219"), list } };
        }

        /// <summary>GET Of() → {ll: [{Gs: id, dL: symbol, Gr: price}]}: the same alerts as they were sent.</summary>
        object ListAlertPrices(Request r)
        {
            var list = new List<object>();
            lock (alerts)
                foreach (Alert a in AlertsOf(r.Session.Account))
                    list.Add(new Dictionary<string, object> { { S.Of("Gs"), a.Id }, { S.Of("dL"), a.Symbol }, { S.Of("Gr"), a.Price } });
            return new Dictionary<string, object> { { S.Of("ll"), list } };
        }

        /// <summary>POST Of() {dL: symbol, Gr: price} → {Gs: id}; an unknown symbol or a price not above zero is refused.</summary>
        object AddAlert(Request r)
        {
            Quote quote = QuoteOf(r.Text(S.Of("dL")));
            double price = Number(r, S.Of("Gr"));
            if (!(price > 0)) throw new ApiError(400, "the alert needs a price");
            var alert = new Alert { Symbol = quote.Spec.Code, Price = price, Above = price > quote.Bid };
            lock (alerts)
            {
                alert.Id = "A" + nextAlert++;
                AlertsOf(r.Session.Account).Add(alert);
            }
            return new Dictionary<string, object> { { S.Of("Gs"), alert.Id } };
        }

        /// <summary>DELETE aPC() ID removes the account's alert; 404 for an unknown id.</summary>
        object DeleteAlert(Request r)
        {
            string id = Uri.UnescapeDataString(r.Rest);
            lock (alerts)
                if (AlertsOf(r.Session.Account).RemoveAll(a => a.Id == id) == 0) throw new ApiError(404, "no alert " + id);
            return null;
        }
    }
}
