// Stand-in for the broker backend (see README "Backend stand-in"): the instrument list with its
// moving prices, the event stream that carries each move, and chart history built from the
// stand-in's own price series.
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Text;
using System.Web.Script.Serialization;

namespace Backend
{
    partial class Broker
    {
        void RegisterMarketCalls()
        {
            http.Api(GET, S.Of("aHa"), true, Instruments);
            http.ApiPrefixed(GET, S.Of("Xw"), true, Candles);
            http.ApiPrefixed(GET, S.Of("aHT"), false, Stream);
            market.Moved += PublishQuotes;
        }

        class Listener { public Session Session; public HttpListenerResponse Response; }
        readonly List<Listener> listeners = new List<Listener>();

        /// <summary>
        /// GET aHT() TOKEN: the event stream ApiClient.StartStream reads, one line per event,
        /// GetString4827() + {GetString4906: topic, GetString4883: payload}. It stays open while
        /// the session lasts.
        /// </summary>
        object Stream(Request r)
        {
            Session session;
            lock (sessions) sessions.TryGetValue(Uri.UnescapeDataString(r.Rest), out session);
            if (session == null || session.Expires < DateTime.UtcNow) throw new ApiError(401, "not signed in or the session expired");
            r.Response.SendChunked = true;
            r.Response.ContentType = S.Of("GetString4905");
            lock (listeners) listeners.Add(new Listener { Session = session, Response = r.Response });
            return HttpServer.Streamed;
        }

        /// <summary>After each step of the walk: topic dh() {dI: time, di: [{dJ: bid, dj: symbol}]} to every stream.</summary>
        void PublishQuotes(long now)
        {
            var quotes = new List<object>();
            foreach (Quote quote in market.Quotes)
                lock (quote) quotes.Add(new Dictionary<string, object> { { S.Of("dJ"), quote.Bid }, { S.Of("dj"), quote.Spec.Code } });
            var payload = new Dictionary<string, object> { { S.Of("dI"), now }, { S.Of("di"), quotes } };
            string line = S.Of("GetString4827") + new JavaScriptSerializer().Serialize(new Dictionary<string, object> { { S.Of("GetString4906"), S.Of("dh") }, { S.Of("GetString4883"), payload } }) + "\n";
            byte[] bytes = Encoding.UTF8.GetBytes(line);
            lock (listeners)
                foreach (Listener listener in listeners.ToArray())
                {
                    bool open;
                    lock (sessions) open = sessions.ContainsKey(listener.Session.Token) && listener.Session.Expires > DateTime.UtcNow;
                    try
                    {
                        if (!open) throw new InvalidOperationException();
                        listener.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        listener.Response.OutputStream.Flush();
                    }
                    catch (Exception)
                    {
                        // A closed connection or an ended session ends the stream; the client reconnects.
                        listeners.Remove(listener);
                        try { listener.Response.Abort(); } catch (Exception) { }
                    }
                }
        }

        /// <summary>
        /// GET aHa() → {aHB: [instrument]}; each instrument carries the plain keys
        /// App.InstrumentSet reads (Instrument.cs), with the current bid and the time of its last move.
        /// </summary>
        object Instruments(Request r)
        {
            var items = new List<object>();
            foreach (Quote quote in market.Quotes)
            {
                InstrumentSpec spec = quote.Spec;
                lock (quote)
                    items.Add(new Dictionary<string, object>
                    {
                        { "Kod", spec.Code }, { "Aciklama", spec.Description }, { "Isim", "" }, { "Kategori", spec.Category },
                        { "Sira", items.Count }, { "Digits", spec.Digits }, { "Bid", quote.Bid }, { "SonGuncelleme", quote.Updated },
                        { "Spread", spec.Spread }, { "Kontrat", spec.Contract }, { "Lot", 0.01 },
                        { "ProfitCalcMode", spec.Base }, { "MarginCalcMode", spec.Quote }
                    });
            }
            return new Dictionary<string, object> { { S.Of("aHB"), items } };
        }

        /// <summary>
        /// GET Xw() SYMBOL XX() GROUP Xx() FROM XY() TO (Unix seconds), as CandleSeries asks →
        /// {Xy: [{dI: ms, nU: open, XZ: high, Xz: low, xA: close, xa: ticks}]}. The bar size is
        /// the group's length in minutes by the program's own TimeFrames.ParseDayOrMinutes.
        /// </summary>
        object Candles(Request r)
        {
            string[] parts = Split(r.Rest, S.Of("XX"), S.Of("Xx"), S.Of("XY"));
            Quote quote = market.Find(Uri.UnescapeDataString(parts[0]));
            if (quote == null) throw new ApiError(404, "unknown symbol " + Uri.UnescapeDataString(parts[0]));
            int minutes;
            long from, to;
            try { minutes = (int)S.Call("Charting.TimeFrames", "ParseDayOrMinutes", Uri.UnescapeDataString(parts[1])); }
            catch (TargetInvocationException) { throw new ApiError(400, "unknown bar group " + parts[1]); }
            if (minutes <= 0 || !long.TryParse(parts[2], out from) || !long.TryParse(parts[3], out to))
                throw new ApiError(400, "bad candle request");
            var rows = new List<object>();
            foreach (Bar bar in market.Candles(quote, minutes, from * 1000, to * 1000))
                rows.Add(new Dictionary<string, object>
                {
                    { S.Of("dI"), bar.Time }, { S.Of("nU"), bar.Open }, { S.Of("XZ"), bar.High },
                    { S.Of("Xz"), bar.Low }, { S.Of("xA"), bar.Close }, { S.Of("xa"), bar.Ticks }
                });
            return new Dictionary<string, object> { { S.Of("Xy"), rows } };
        }

        /// <summary>Cuts "a SEP1 b SEP2 c ..." into its values; a missing separator is a bad request.</summary>
        static string[] Split(string text, params string[] separators)
        {
            var values = new string[separators.Length + 1];
            int at = 0;
            for (int i = 0; i < separators.Length; i++)
            {
                int next = text.IndexOf(separators[i], at, StringComparison.Ordinal);
                if (next < 0) throw new ApiError(400, "malformed request");
                values[i] = text.Substring(at, next - at);
                at = next + separators[i].Length;
            }
            values[separators.Length] = text.Substring(at);
            return values;
        }
    }
}
