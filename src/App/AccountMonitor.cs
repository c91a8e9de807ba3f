/*
 * Tracks a trading account through an API session, building account, position, order and deal
 * views from the server's JSON dictionaries. Positions, orders and deals all take their magic
 * number and comment from a shared per-id cache that RestoreMetaCache fills from the server and
 * SaveTradeMeta extends and writes back. RefreshSnapshot fetches status, turns it into a new
 * HesapAnlik through BuildAccountSnapshot and replaces Snapshot as a whole. Symbol lookups and
 * value calculations go through the InstrumentSet under its SyncRoot lock. Errors are logged
 * through MessageLogged or swallowed rather than thrown.
 */
using Experts;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ZalvaRa.Ea;
using ZalvaRa.Terminal;

namespace App
{
    public class AccountMonitor
    {
        public volatile bool IsBusy = false;
        public readonly List<ExpertHost> PendingEvents = new List<ExpertHost>();
        /// <summary>
        /// Replaced as a whole object by RefreshSnapshot rather than edited in place, so a reader
        /// that takes the reference once sees one consistent snapshot.
        /// </summary>
        public volatile HesapAnlik Snapshot = new HesapAnlik();
        public volatile bool IsRunning = true;
        private readonly ApiSession session;
        private readonly InstrumentSet instruments;

        /// <summary>
        /// Maps a position or order id to its (magic, comment) pair; every read and write locks on
        /// the dictionary itself because restore, save and snapshot building can run on different
        /// threads.
        /// </summary>
        private readonly Dictionary<string, KeyValuePair<long, string>> tradeMeta = new Dictionary<string, KeyValuePair<long, string>>();

        public Action<ExpertHost, string, string> TradeNotified;
        public Action<string, string> MessageLogged;
        public Action<ExpertHost, string> PositionNotified;
        public Action<ExpertHost> DealNotified;
        public Action<Dictionary<string, object>> SnapshotReceived;

        public AccountMonitor(ApiSession session, InstrumentSet instruments)
        {
            this.session = session;
            this.instruments = instruments;
        }
        public ApiClient ReadAccount
        {
            get { return session.apiClient; }
        }
        public string ReadLogin
        {
            get { return session.ServerVersion; }
        }
        internal ApiSession ReadConnection
        {
            get { return session; }
        }
        internal InstrumentSet ReadSymbolStore
        {
            get { return instruments; }
        }

        /// <summary>
        /// Merges server-held entries into the cache, overwriting entries with the same id and
        /// keeping others; any failure, including a missing or malformed reply, is swallowed and
        /// leaves the cache as it was or partly filled.
        /// </summary>
        public void RestoreMetaCache()
        {
            try
            {
                object[] ayitlar = JsonHelper.AsArray(JsonHelper.GetValue(JsonHelper.AsDictionary(session.apiClient.Get("laye26")), "laye27"));
                lock (tradeMeta)
                {
                    foreach (object op in ayitlar)
                    {
                        var ayit = JsonHelper.AsDictionary(op);
                        if (ayit == null) continue;
                        // Entries that are not dictionaries are skipped above; the magic arrives
                        // as a double and is truncated to long here.
                        tradeMeta[JsonHelper.GetString(ayit, Resources.StringTable.GetString661())] = new KeyValuePair<long, string>(
                            (long)JsonHelper.GetDouble(ayit, "laye08"), JsonHelper.GetString(ayit, "laye29"));
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// The local cache is updated first, so later snapshots show the new magic and comment even
        /// if the server request below fails; that failure is only logged.
        /// </summary>
        public void SaveTradeMeta(string positionId, long magic, string comment, string requestTag)
        {
            lock (tradeMeta)
            {
                tradeMeta[positionId] = new KeyValuePair<long, string>(magic, comment);
            }
            try
            {
                RestClient.SendRequest(session.apiClient, "laye46", "laye02", new Dictionary<string, object>
                {
                    { Resources.StringTable.GetString661(), positionId },
                    { "laye08", magic },
                    { "laye29", comment }
                }, requestTag);
            }
            catch (Exception error)
            {
                this.RaiseMessageLogged(Translations.Translate("laye47") + "laye48" + positionId + "laye05" + error.Message, "laye09");
            }
        }

        /// <summary>
        /// Returns magic 0 and comment "laye30" for a null id or an id not in the cache, so callers
        /// never get a missing entry.
        /// </summary>
        private KeyValuePair<long, string> GetTradeMeta(string positionId)
        {
            lock (tradeMeta)
            {
                KeyValuePair<long, string> deger;
                return positionId != null && tradeMeta.TryGetValue(positionId, out deger) ? deger : new KeyValuePair<long, string>(0L, "laye30");
            }
        }

        /// <summary>
        /// Reads the closed-deal history in pages of 100 and returns whatever was gathered, sorted
        /// by close time, even if a later page throws.
        /// </summary>
        public Deal[] GetDeals(DateTime start, DateTime end)
        {
            var result = new List<Deal>();
            long startMs;
            long endMs;
            // A start at or before the epoch becomes 0; otherwise the start is converted to UTC
            // milliseconds since the epoch.
            if (!(start <= UnixTime.ToDateTime(0L)))
            {
                TimeSpan timeSpan = start.ToUniversalTime() - UnixTime.ToDateTime(0L);
                startMs = (long)timeSpan.TotalMilliseconds;
            }
            else
            {
                startMs = 0L;
            }
            // An end within a day of DateTime.MaxValue is sent as 0 instead of being converted,
            // which avoids an out-of-range millisecond value for an open-ended range.
            endMs = (end >= DateTime.MaxValue.AddDays(-1.0)) ? 0L : (long)(end.ToUniversalTime() - UnixTime.ToDateTime(0L)).TotalMilliseconds;
            try
            {
                // The offset limit caps the read at 200 pages, that is 20,000 records, even if the
                // server reports more.
                for (int offset = 0; offset < 20000; offset += 100)
                {
                    Dictionary<string, object> page = session.QueryPage(startMs, endMs, offset, 100);
                    object[] items = JsonHelper.AsArray(JsonHelper.GetValue(page, Resources.StringTable.ny()));
                    foreach (object op in items)
                    {
                        var record = JsonHelper.AsDictionary(op);
                        if (record != null)
                        {
                            // Deals whose position id has no cache entry get magic 0 and comment
                            // "laye30" from GetTradeMeta.
                            KeyValuePair<long, string> meta = this.GetTradeMeta(JsonHelper.GetString(record, Resources.StringTable.GetString661()));
                            result.Add(new Deal
                            {
                                PositionId = JsonHelper.GetString(record, Resources.StringTable.GetString661()),
                                Ticket = JsonHelper.GetString(record, Resources.StringTable.GetString662()),
                                Symbol = this.GetSymbolOf(record),
                                Reason = JsonHelper.GetString(record, "laye32"),
                                Magic = meta.Key,
                                Comment = (meta.Value ?? "laye30"),
                                Type = ((JsonHelper.GetString(record, Resources.StringTable.GetString654()) == Resources.StringTable.GetString650()) ? PositionType.Sell : PositionType.Buy),
                                Volume = JsonHelper.GetDouble(record, Resources.StringTable.GetString353()),
                                PriceOpen = JsonHelper.GetDouble(record, Resources.StringTable.GetString1239()),
                                PriceClose = JsonHelper.GetDouble(record, Resources.StringTable.GetString1273()),
                                Profit = JsonHelper.GetDouble(record, Resources.StringTable.GetString687()),
                                Swap = JsonHelper.GetDouble(record, Resources.StringTable.GetString1240()),
                                Commission = JsonHelper.GetDouble(record, Resources.StringTable.GetString1241()),
                                TimeOpen = UnixTime.ToDateTime((long)JsonHelper.GetDouble(record, Resources.StringTable.GetString1247())),
                                TimeClose = UnixTime.ToDateTime((long)JsonHelper.GetDouble(record, Resources.StringTable.GetString1272()))
                            });
                        }
                    }
                    // Stops on a short page or once the next offset would reach the server's
                    // total; e.g. with a total of 250, pages at offsets 0, 100 and 200 are read
                    // and offset 200 + 100 >= 250 ends the loop.
                    if (items.Length < 100 || offset + 100 >= (int)JsonHelper.GetDouble(page, Resources.StringTable.afd())) break;
                }
            }
            catch (Exception ex)
            {
                this.RaiseMessageLogged(Translations.Translate("laye45") + "laye05" + ex.Message, "laye09");
            }
            // Sorting happens here rather than per page, so the order does not depend on how the
            // server ordered its pages.
            return result.OrderBy(GetCloseTime).ToArray();
        }

        private static bool IsAccountCurrency(string currency)
        {
            return currency == "laye50" || currency == "laye51";
        }

        /// <summary>
        /// Returns 0 when the symbol is unknown, its divisor is not positive or the volume is not
        /// positive; the other cases pick a formula from the instrument's exchange and currencies.
        /// </summary>
        public double ComputeSymbolValue(string symbol, double volume, double price)
        {
            double result;
            // Locks are re-entrant, so the nested lock taken inside FindSymbol on the same thread
            // does not block.
            lock (instruments.SyncRoot)
            {
                Instrument instrument = this.FindSymbol(symbol);
                if (instrument == null || !(instrument.MaxPercent > 0.0) || !(volume > 0.0))
                {
                    result = 0.0;
                }
                else
                {
                    double divisor = instrument.MaxPercent;
                    if (instrument.Exchange == "laye52")
                    {
                        double quoteRate = instruments.GetPriceOf(instrument.QuoteCurrency);
                        // Needs a positive price for the quote currency, else the result is 0;
                        // e.g. volume 2, multiplier 100000, price 1.1, rate 1, divisor 100 gives
                        // 2200.
                        result = ((quoteRate > 0.0) ? (volume * instrument.Multiplier * price * quoteRate / divisor) : 0.0);
                    }
                    else if (AccountMonitor.IsAccountCurrency(instrument.BaseCurrency))
                    {
                        // When the base currency passes IsAccountCurrency the price is not needed;
                        // e.g. volume 2, multiplier 100000, divisor 100 gives 2000.
                        result = volume * instrument.Multiplier / divisor;
                    }
                    else if (AccountMonitor.IsAccountCurrency(instrument.QuoteCurrency))
                    {
                        // When only the quote currency passes IsAccountCurrency the value is
                        // scaled by the given price; e.g. price 1.1 with the same inputs gives
                        // 2200.
                        result = volume * instrument.Multiplier * price / divisor;
                    }
                    else
                    {
                        double baseRate = instruments.GetPriceOf(instrument.BaseCurrency);
                        // Otherwise the base currency's own price converts the value, and a
                        // missing or non-positive price yields 0.
                        result = ((baseRate > 0.0) ? (volume * instrument.Multiplier * baseRate / divisor) : 0.0);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns how much the hedged exposure for the symbol changes if the trade is added,
        /// falling back to the plain value when there is no snapshot or no gross entry for the
        /// symbol.
        /// </summary>
        public double CalculateHedgeImpact(HesapAnlik snapshot, string symbol, bool isBuy, double volume, double price)
        {
            double value = this.ComputeSymbolValue(symbol, volume, price);
            if (snapshot == null)
            {
                return value;
            }
            Instrument instrument;
            lock (instruments.SyncRoot)
            {
                instrument = this.FindSymbol(symbol);
                // The gross and ratio tables are looked up by the instrument's DefaultName when
                // the symbol resolves, else by the name as given.
                symbol = ((instrument != null) ? instrument.DefaultName : symbol);
            }
            double[] gross;
            if (!snapshot.HedgeBrut.TryGetValue(symbol, out gross))
            {
                return value;
            }
            double over;
            if (!snapshot.HedgeOran.TryGetValue(symbol, out over))
            {
                // A missing ratio counts as 0, so a matched buy and sell pair adds nothing beyond
                // the net difference.
                over = 0.0;
            }
            Func<double, double, double> exposure = (double buySide, double sellSide) =>
            {
                double larger = Math.Max(buySide, sellSide);
                double smaller = Math.Min(buySide, sellSide);
                // One side alone counts in full; when both sides exist, the net part counts in
                // full and the matched part counts at twice the ratio.
                return (smaller <= 0.0) ? larger : (larger - smaller + 2.0 * smaller * over);
            };
            double before = exposure(gross[0], gross[1]);
            // E.g. buy 1000, sell 400, ratio 0.5 gives before 1000; adding a buy of 200 gives
            // 1200, an impact of 200, while adding a sell of 200 gives 1000, an impact of 0.
            double after = isBuy ? exposure(gross[0] + value, gross[1]) : exposure(gross[0], gross[1] + value);
            return after - before;
        }

        public void RaiseTradeNotified(ExpertHost expert, string action, string detail)
        {
            // The handler is copied to a local first so that an unsubscribe on another thread
            // between the null check and the call cannot cause a null invocation; the other Raise
            // methods do the same.
            var handler = this.TradeNotified;
            if (handler != null)
            {
                handler(expert, action, detail);
            }
        }

        public void RaiseMessageLogged(string message, string level)
        {
            var handler = this.MessageLogged;
            if (handler != null)
            {
                handler(message, level);
            }
        }

        public void RaisePositionNotified(ExpertHost expert, string detail)
        {
            var handler = this.PositionNotified;
            if (handler != null)
            {
                handler(expert, detail);
            }
        }

        public void RaiseDealNotified(ExpertHost expert)
        {
            var handler = this.DealNotified;
            if (handler != null)
            {
                handler(expert);
            }
        }

        /// <summary>
        /// Returns Ask when ask is true, Bid otherwise, and 0 for a symbol that cannot be found.
        /// </summary>
        public double GetSymbolPrice(string symbol, bool ask)
        {
            Instrument instrument = this.FindSymbol(symbol);
            if (instrument != null)
            {
                if (!ask)
                {
                    return instrument.Bid;
                }
                return instrument.Ask;
            }
            return 0.0;
        }

        public string ResolveSymbolName(string symbol)
        {
            Instrument instrument = this.FindSymbol(symbol);
            if (instrument != null)
            {
                return instrument.Name;
            }
            return symbol;
        }

        /// <summary>
        /// Tries the store's own lookup first, then a case-insensitive match on Name across
        /// SortedInstruments; null or empty input returns null without taking the lock.
        /// </summary>
        public Instrument FindSymbol(string symbol)
        {
            if (string.IsNullOrEmpty(symbol))
            {
                return null;
            }
            Instrument result;
            lock (instruments.SyncRoot)
            {
                Instrument instrument = instruments.Find(symbol) ?? instruments.SortedInstruments.FirstOrDefault(x => string.Equals(x.Name, symbol, StringComparison.OrdinalIgnoreCase));
                result = instrument;
            }
            return result;
        }

        public string ResolveSymbolCode(string symbol)
        {
            Instrument instrument = this.FindSymbol(symbol);
            if (instrument != null)
            {
                return instrument.DefaultName;
            }
            return symbol;
        }

        /// <summary>
        /// Reads the current Snapshot once and returns the given id unchanged when no position in
        /// it has that id.
        /// </summary>
        public string ResolvePositionTicket(string positionId)
        {
            Position position = Snapshot.Pozisyonlar.FirstOrDefault(p => p.Id == positionId);
            if (position == null)
            {
                return positionId;
            }
            return position.Ticket;
        }

        /// <summary>
        /// A null status leaves the previous Snapshot in place, and any exception is swallowed, so
        /// a failed refresh never clears the account view.
        /// </summary>
        public void RefreshSnapshot()
        {
            try
            {
                Dictionary<string, object> data = session.GetStatusWithRetry();
                if (data == null)
                {
                    return;
                }
                // With no profit or price callback, profits come straight from each record's field
                // and current prices only from the record's own fallback field.
                this.Snapshot = this.BuildAccountSnapshot(data, null, null);
                var handler = this.SnapshotReceived;
                if (handler != null)
                {
                    // Handlers receive the raw status dictionary, after Snapshot has already been
                    // replaced.
                    handler(data);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Prefers the record's first name field; when that is empty, the second field is mapped
        /// through ResolveSymbolName, which returns it unchanged if no instrument matches.
        /// </summary>
        private string GetSymbolOf(Dictionary<string, object> record)
        {
            string text = JsonHelper.GetString(record, Resources.StringTable.GetString707());
            if (text.Length <= 0)
            {
                return this.ResolveSymbolName(JsonHelper.GetString(record, Resources.StringTable.GetString386()));
            }
            return text;
        }

        public static SembolAnlik BuildSymbolInfo(Instrument instrument, string timeframe)
        {
            return new SembolAnlik
            {
                Kod = instrument.DefaultName,
                Ad = instrument.Name,
                Tf = timeframe,
                Fp = instrument.Decimals,
                Bid = instrument.Bid,
                Ask = instrument.Ask,
                Cs = instrument.Multiplier,
                MinLot = instrument.MinStep,
                MaxLot = instrument.LotSize,
                Zaman = instrument.LastTimestamp
            };
        }

        /// <summary>
        /// Tries the callback first, then the record's "laye54" field when present and non-null;
        /// zero, negative or NaN results all come back as 0.
        /// </summary>
        private static double GetCurrentPrice(Dictionary<string, object> record, Func<Dictionary<string, object>, double> priceOf)
        {
            double price = (priceOf != null) ? priceOf(record) : 0.0;
            if (!(price > 0.0) && JsonHelper.HasKey(record, "laye54") && record["laye54"] != null)
            {
                price = JsonHelper.GetDouble(record, "laye54");
            }
            if (!(price > 0.0))
            {
                return 0.0;
            }
            return price;
        }

        /// <summary>
        /// Walks positions, hedge ratios and orders in turn, then derives the account totals from
        /// the summed position profit; a null data dictionary yields a snapshot holding only Login.
        /// </summary>
        public HesapAnlik BuildAccountSnapshot(Dictionary<string, object> data, Func<Dictionary<string, object>, double> profitOf, Func<Dictionary<string, object>, double> priceOf = null)
        {
            var result = new HesapAnlik
            {
                Login = this.session.ServerVersion
            };
            if (data == null)
            {
                return result;
            }
            double totalProfit = 0.0;
            var positions = new List<Position>();
            foreach (object op in JsonHelper.AsArray(JsonHelper.GetValue(data, Resources.StringTable.GetString582())))
            {
                var record = JsonHelper.AsDictionary(op);
                if (record != null)
                {
                    double profit = (profitOf != null) ? profitOf(record) : JsonHelper.GetDouble(record, Resources.StringTable.GetString687());
                    // A NaN profit from the callback or record is counted as 0 so that it cannot
                    // turn the summed profit and Varlik into NaN.
                    if (double.IsNaN(profit))
                    {
                        profit = 0.0;
                    }
                    totalProfit += profit;
                    KeyValuePair<long, string> meta = this.GetTradeMeta(JsonHelper.GetString(record, Resources.StringTable.GetString661()));
                    positions.Add(new Position
                    {
                        Magic = meta.Key,
                        Id = JsonHelper.GetString(record, Resources.StringTable.GetString661()),
                        Ticket = JsonHelper.GetString(record, Resources.StringTable.GetString662()),
                        Symbol = this.GetSymbolOf(record),
                        Comment = (meta.Value ?? "laye30"),
                        Type = ((JsonHelper.GetString(record, Resources.StringTable.GetString654()) == Resources.StringTable.GetString650()) ? PositionType.Sell : PositionType.Buy),
                        Volume = JsonHelper.GetDouble(record, Resources.StringTable.GetString353()),
                        PriceOpen = JsonHelper.GetDouble(record, Resources.StringTable.GetString1239()),
                        PriceCurrent = AccountMonitor.GetCurrentPrice(record, priceOf),
                        StopLoss = JsonHelper.GetDouble(record, Resources.StringTable.GetString668()),
                        TakeProfit = JsonHelper.GetDouble(record, Resources.StringTable.GetString669()),
                        Profit = profit,
                        Swap = JsonHelper.GetDouble(record, Resources.StringTable.GetString1240()),
                        Commission = JsonHelper.GetDouble(record, Resources.StringTable.GetString1241()),
                        Time = UnixTime.ToDateTime((long)JsonHelper.GetDouble(record, Resources.StringTable.GetString1247()))
                    });
                    // HedgeBrut is keyed by this record field and holds a two-slot array per key:
                    // index 0 sums buy amounts and index 1 sums sell amounts.
                    string key = JsonHelper.GetString(record, Resources.StringTable.GetString386());
                    double[] gross;
                    if (!result.HedgeBrut.TryGetValue(key, out gross))
                    {
                        gross = new double[2];
                        result.HedgeBrut[key] = gross;
                    }
                    // The amount comes from "laye56" when the record has that key, otherwise from
                    // "laye61".
                    gross[((JsonHelper.GetString(record, Resources.StringTable.GetString654()) == Resources.StringTable.GetString650()) ? 1 : 0)] += record.ContainsKey("laye56") ? JsonHelper.GetDouble(record, "laye56") : JsonHelper.GetDouble(record, "laye61");
                }
            }
            Dictionary<string, object> ratios = JsonHelper.AsDictionary(JsonHelper.GetValue(data, "laye42"));
            if (ratios != null)
            {
                foreach (KeyValuePair<string, object> ratio in ratios)
                {
                    try
                    {
                        // Ratio values are parsed with the invariant culture; a value that fails
                        // to convert is skipped and leaves no entry for that key.
                        result.HedgeOran[ratio.Key] = Convert.ToDouble(ratio.Value, CultureInfo.InvariantCulture);
                    }
                    catch { }
                }
            }
            var orders = new List<Order>();
            object[] orderItems = JsonHelper.AsArray(JsonHelper.GetValue(data, Resources.StringTable.GetString583()));
            foreach (object op in orderItems)
            {
                var record = JsonHelper.AsDictionary(op);
                if (record != null)
                {
                    string typeText = JsonHelper.GetString(record, Resources.StringTable.GetString658());
                    // Orders whose type text is none of the server's order type texts are left out.
                    OrderType orderType = ((OrderType[])Enum.GetValues(typeof(OrderType))).FirstOrDefault(t => Expert.OrderTypeText(t) == typeText);
                    if (Expert.OrderTypeText(orderType) == typeText)
                    {
                        KeyValuePair<long, string> meta = this.GetTradeMeta(JsonHelper.GetString(record, Resources.StringTable.GetString661()));
                        orders.Add(new Order
                        {
                            Magic = meta.Key,
                            Comment = (meta.Value ?? "laye30"),
                            Id = JsonHelper.GetString(record, Resources.StringTable.GetString661()),
                            Symbol = this.GetSymbolOf(record),
                            Type = orderType,
                            Volume = JsonHelper.GetDouble(record, Resources.StringTable.GetString353()),
                            Price = JsonHelper.GetDouble(record, Resources.StringTable.GetString659()),
                            StopLimit = JsonHelper.GetDouble(record, Resources.StringTable.GetString1243()),
                            StopLoss = JsonHelper.GetDouble(record, Resources.StringTable.GetString668()),
                            TakeProfit = JsonHelper.GetDouble(record, Resources.StringTable.GetString669()),
                            Time = UnixTime.ToDateTime((long)JsonHelper.GetDouble(record, Resources.StringTable.GetString1247())),
                            Expiration = ((JsonHelper.GetDouble(record, Resources.StringTable.GetString1244()) > 0.0) ? UnixTime.ToDateTime((long)(JsonHelper.GetDouble(record, Resources.StringTable.GetString1244()) * ((JsonHelper.GetDouble(record, Resources.StringTable.GetString1244()) < 1E+11) ? 1000.0 : 1.0))) : DateTime.MinValue)
                        });
                    }
                }
            }
            result.Bakiye = JsonHelper.GetDouble(data, "laye17");
            // E.g. Bakiye 1000, the added field 50 and summed profit -200 give Varlik 850; with
            // Marj 300, Serbest is 550.
            result.Varlik = result.Bakiye + JsonHelper.GetDouble(data, Resources.StringTable.GetString1251()) + totalProfit;
            result.Marj = JsonHelper.GetDouble(data, "laye19");
            result.Serbest = result.Varlik - result.Marj;
            result.Pozisyonlar = positions.ToArray();
            result.Emirler = orders.ToArray();
            // Built from each position's id, volume, stop loss and take profit and each order's id
            // and price, so two snapshots give different strings when any of these values differ,
            // in either list.
            result.Imza = string.Join("laye59", positions.Select(DescribePosition).ToArray()) + "laye60" + string.Join("laye59", orders.Select(DescribeOrder).ToArray());
            return result;
        }

        private static DateTime GetCloseTime(Deal deal)
        {
            return deal.TimeClose;
        }
        private static string DescribePosition(Position position)
        {
            return position.Id + "laye10" + position.Volume.ToString(CultureInfo.InvariantCulture) + "laye10" + position.StopLoss.ToString(CultureInfo.InvariantCulture) + "laye10" + position.TakeProfit.ToString(CultureInfo.InvariantCulture);
        }
        private static string DescribeOrder(Order order)
        {
            return order.Id + "laye10" + order.Price.ToString(CultureInfo.InvariantCulture);
        }
    }
}
