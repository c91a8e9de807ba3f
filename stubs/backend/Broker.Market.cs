// Stand-in for the broker backend (see README "Backend stand-in"): the instrument list with its
// moving prices, and chart history built from the stand-in's own price series.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Backend
{
    partial class Broker
    {
        void RegisterMarketCalls()
        {
            http.Api(GET, S.Of("aHa"), true, Instruments);
            http.ApiPrefixed(GET, S.Of("Xw"), true, Candles);
        }

        /// <summary>
        /// GET aHa() → {aHB: [instrument]}; each instrument carries the plain keys
        /// App.InstrumentSet reads (F.cs), with the current bid and the time of its last move.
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
