// Stand-in for the broker backend (see README "Backend stand-in"): the broker's messages that
// App.RecordBrowserForm lists and opens. They come from the "message" lines of the configuration
// file; opening one records, per account, that it was read and when.
using System;
using System.Collections.Generic;

namespace Backend
{
    partial class Broker
    {
        readonly Dictionary<string, Dictionary<string, DateTime>> readMessages = new Dictionary<string, Dictionary<string, DateTime>>(StringComparer.OrdinalIgnoreCase);

        void RegisterMessageCalls()
        {
            http.Api(GET, S.Of("agn"), true, ListMessages);
            http.ApiPrefixed(GET, S.Of("GetString4903"), true, OpenMessage);
        }

        /// <summary>
        /// GET agn() → {agj: [{Gs: id, agK: title, NS: number, agk: date}], agI: [{agi: id, NS:
        /// number, GS: read at}]}: every message, newest first, and those this account has read.
        /// </summary>
        object ListMessages(Request r)
        {
            var list = new List<object>();
            var read = new List<object>();
            Dictionary<string, DateTime> seen = ReadBy(r.Session.Account);
            lock (readMessages)
                for (int i = config.Messages.Count - 1; i >= 0; i--)
                {
                    MessageEntry m = config.Messages[i];
                    list.Add(new Dictionary<string, object> { { S.Of("Gs"), m.Id }, { S.Of("agK"), m.Title }, { S.Of("NS"), m.Number }, { S.Of("agk"), Iso(m.Date) } });
                    DateTime at;
                    if (seen.TryGetValue(m.Id, out at))
                        read.Add(new Dictionary<string, object> { { S.Of("agi"), m.Id }, { S.Of("NS"), m.Number }, { S.Of("GS"), Iso(at) } });
                }
            return new Dictionary<string, object> { { S.Of("agj"), list }, { S.Of("agI"), read } };
        }

        /// <summary>GET GetString4903() ID → {Gs, agK, NS, agk, GetString150: text}; marks it read; 404 for an unknown id.</summary>
        object OpenMessage(Request r)
        {
            string id = Uri.UnescapeDataString(r.Rest);
            MessageEntry m = config.Messages.Find(x => x.Id == id);
            if (m == null) throw new ApiError(404, "no message " + id);
            lock (readMessages)
            {
                Dictionary<string, DateTime> seen = ReadBy(r.Session.Account);
                if (!seen.ContainsKey(id)) seen[id] = DateTime.UtcNow;
            }
            return new Dictionary<string, object> { { S.Of("Gs"), m.Id }, { S.Of("agK"), m.Title }, { S.Of("NS"), m.Number }, { S.Of("agk"), Iso(m.Date) }, { S.Of("GetString150"), m.Text } };
        }

        Dictionary<string, DateTime> ReadBy(Account account)
        {
            lock (readMessages) return Kept(readMessages, account.Email);
        }

        static string Iso(DateTime time) { return time.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"); }
    }
}
