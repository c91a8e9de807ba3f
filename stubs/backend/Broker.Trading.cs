// Stand-in for the broker backend (see README "Backend stand-in"): trading. Market orders fill at
// the stand-in's current price (buys at the ask, sells at the bid), positions and pending orders
// are kept per account, pending orders fill when the price reaches them, and closing books a deal
// with its profit in the account currency (USD) into the balance. TradeForm, MainForm's toolbox
// and the history page call these.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Backend
{
    class Position
    {
        public long Ticket, Time;
        public string Symbol;
        public bool Sell;
        public double Volume, Price, StopLoss, TakeProfit;
    }

    class PendingOrder
    {
        public long Ticket, Time, Expiry; // expiry: Unix seconds, 0 = none
        public string Symbol, Type;
        public bool Sell, Stop, StopLimit;
        public double Volume, Price, Limit, StopLoss, TakeProfit;
    }

    class Deal
    {
        public long Ticket, OpenTime, CloseTime;
        public string Symbol;
        public bool Sell;
        public double Volume, OpenPrice, ClosePrice, Profit;
        public string Reason; // accessor of the close reason: GetString1290 stop loss, GetString1291 take profit, "" by hand
    }

    class Book
    {
        public readonly List<Position> Positions = new List<Position>();
        public readonly List<PendingOrder> Orders = new List<PendingOrder>();
        public readonly List<Deal> Deals = new List<Deal>();
    }

    partial class Broker
    {
        readonly Dictionary<Account, Book> books = new Dictionary<Account, Book>();
        long nextTicket = 1000;

        static string PUT { get { return S.Of("xX"); } }
        static string DELETE { get { return S.Of("xx"); } }

        void RegisterTradingCalls()
        {
            http.Api(POST, S.Of("GetString1059"), true, MarketOrder);
            http.Api(POST, S.Of("GetString2487"), true, PlacePending);
            http.Api(POST, S.Of("GetString1066"), true, r => Close(r, false));
            http.Api(POST, S.Of("GetString2488"), true, r => Close(r, true));
            http.Api(POST, S.Of("GetString2489"), true, ModifyStops);
            http.ApiPrefixed(PUT, S.Of("GetString671"), true, ModifyPending);
            http.ApiPrefixed(DELETE, S.Of("GetString671"), true, DeletePending);
            http.ApiPrefixed(GET, S.Of("aHh"), true, DealsPage);
            http.Api(GET, S.Of("aHc"), true, Movements);
            market.Moved += CheckTriggers;
            // Each configured balance is the account's opening deposit, made when the stand-in starts.
            foreach (Account account in config.Accounts) deposits[account] = account.Balance;
        }

        readonly Dictionary<Account, double> deposits = new Dictionary<Account, double>();
        readonly DateTime opened = DateTime.UtcNow;

        /// <summary>
        /// GET aHc → {lb: [movement]}: the account's cash movements, here its opening deposit
        /// {661 id, 1299 type (1300 deposit), 1308 amount, 380 date (UTC text), 1305 status, 1310 note}.
        /// </summary>
        object Movements(Request r)
        {
            var rows = new List<object>();
            double amount;
            if (deposits.TryGetValue(r.Session.Account, out amount) && amount > 0)
                rows.Add(new Dictionary<string, object>
                {
                    { S.Of("GetString661"), "D" + r.Session.Account.Number }, { S.Of("GetString1299"), S.Of("GetString1300") }, { S.Of("GetString1308"), amount },
                    { S.Of("GetString380"), opened.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) }, { S.Of("GetString1305"), S.Of("GetString646") },
                    { S.Of("GetString1310"), "opening deposit" }
                });
            return new Dictionary<string, object> { { S.Of("lb"), rows } };
        }

        /// <summary>Trading needs the trade permission (GetString674); restricted accounts never trade.</summary>
        static Account Trader(Request r)
        {
            Account account = r.Session.Account;
            if (account.Restricted || account.Denied.Contains(S.Of("GetString674"))) throw new ApiError(403, "this account may not trade");
            return account;
        }

        Book BookOf(Account account) { return Kept(books, account); }

        static double Point(Quote quote) { return Math.Pow(10, -quote.Spec.Digits); }
        static double Bid(Quote quote) { lock (quote) return quote.Bid; }
        static double Ask(Quote quote) { lock (quote) return Math.Round(quote.Bid + quote.Spec.Spread * Point(quote), quote.Spec.Digits); }

        Quote QuoteOf(string symbol)
        {
            Quote quote = market.Find(symbol);
            if (quote == null) throw new ApiError(400, "unknown symbol " + symbol);
            return quote;
        }

        static double Number(Request r, string key)
        {
            object v;
            if (r.Body == null || !r.Body.TryGetValue(key, out v) || v == null) return 0;
            return Convert.ToDouble(v, CultureInfo.InvariantCulture);
        }

        /// <summary>The refusals a broker gives for a harmless mistake: no volume, a stop or target on the wrong side.</summary>
        static void CheckOrder(double volume, bool sell, double price, double stopLoss, double takeProfit)
        {
            if (!(volume > 0)) throw new ApiError(400, "the volume must be greater than zero");
            double side = sell ? -1 : 1;
            if (stopLoss > 0 && (stopLoss - price) * side >= 0) throw new ApiError(400, "invalid stop loss: it must be on the losing side of the price");
            if (takeProfit > 0 && (takeProfit - price) * side <= 0) throw new ApiError(400, "invalid take profit: it must be on the winning side of the price");
        }

        /// <summary>
        /// POST GetString1059 {386 symbol, 654 side (651 buy / 650 sell), 353 volume, 668 SL, 669 TP}
        /// → {672: {661 id, 662 ticket, 1239 price}}: a new position at the current price.
        /// </summary>
        object MarketOrder(Request r)
        {
            Account account = Trader(r);
            Quote quote = QuoteOf(r.Text(S.Of("GetString386")));
            bool sell = r.Text(S.Of("GetString654")) == S.Of("GetString650");
            var position = new Position
            {
                Symbol = quote.Spec.Code, Sell = sell, Volume = Number(r, S.Of("GetString353")), Price = sell ? Bid(quote) : Ask(quote),
                StopLoss = Number(r, S.Of("GetString668")), TakeProfit = Number(r, S.Of("GetString669")), Time = Market.NowMs()
            };
            CheckOrder(position.Volume, sell, position.Price, position.StopLoss, position.TakeProfit);
            lock (books)
            {
                position.Ticket = ++nextTicket;
                BookOf(account).Positions.Add(position);
            }
            return Filled(position.Ticket, position.Price);
        }

        static Dictionary<string, object> Filled(long ticket, double price)
        {
            return new Dictionary<string, object>
            {
                { S.Of("GetString672"), new Dictionary<string, object> { { S.Of("GetString661"), ticket.ToString() }, { S.Of("GetString662"), ticket }, { S.Of("GetString1239"), price } } }
            };
        }

        /// <summary>
        /// POST GetString2487 {386, 658 type = side word (657 buy / 656 sell) + 1222 limit, 1429 stop
        /// or 2486 stop-limit, 353, 659 price, 668, 669, [1243 limit price], [1244 expiry, Unix s]}.
        /// </summary>
        object PlacePending(Request r)
        {
            Account account = Trader(r);
            Quote quote = QuoteOf(r.Text(S.Of("GetString386")));
            string type = r.Text(S.Of("GetString658"));
            bool sell = type.StartsWith(S.Of("GetString656"));
            if (!sell && !type.StartsWith(S.Of("GetString657"))) throw new ApiError(400, "unknown order type " + type);
            string kind = type.Substring((sell ? S.Of("GetString656") : S.Of("GetString657")).Length);
            if (kind != S.Of("GetString1222") && kind != S.Of("GetString1429") && kind != S.Of("GetString2486")) throw new ApiError(400, "unknown order type " + type);
            var order = new PendingOrder
            {
                Symbol = quote.Spec.Code, Type = type, Sell = sell, Stop = kind != S.Of("GetString1222"), StopLimit = kind == S.Of("GetString2486"),
                Time = Market.NowMs()
            };
            Apply(order, r);
            double market = sell ? Bid(quote) : Ask(quote);
            // A limit order waits on the better side of the market, a stop order on the worse side.
            if ((order.Price - market) * (sell ? 1 : -1) * (order.Stop ? -1 : 1) <= 0)
                throw new ApiError(400, "invalid price: a " + (order.Stop ? "stop" : "limit") + " order must wait on the " + (order.Stop == sell ? "lower" : "higher") + " side of the market");
            lock (books)
            {
                order.Ticket = ++nextTicket;
                BookOf(account).Orders.Add(order);
            }
            return new Dictionary<string, object> { { S.Of("GetString672"), new Dictionary<string, object> { { S.Of("GetString661"), order.Ticket.ToString() }, { S.Of("GetString662"), order.Ticket } } } };
        }

        /// <summary>Price, volume, stops, expiry and limit price of a new or modified pending order, checked.</summary>
        static void Apply(PendingOrder order, Request r)
        {
            order.Price = Number(r, S.Of("GetString659"));
            order.Volume = Number(r, S.Of("GetString353"));
            order.StopLoss = Number(r, S.Of("GetString668"));
            order.TakeProfit = Number(r, S.Of("GetString669"));
            order.Expiry = (long)Number(r, S.Of("GetString1244"));
            if (order.StopLimit) order.Limit = Number(r, S.Of("GetString1243"));
            if (!(order.Price > 0)) throw new ApiError(400, "the order needs a price");
            if (order.Expiry > 0 && order.Expiry * 1000 <= Market.NowMs()) throw new ApiError(400, "the expiry is in the past");
            CheckOrder(order.Volume, order.Sell, order.StopLimit ? order.Limit : order.Price, order.StopLoss, order.TakeProfit);
        }

        Position FindPosition(Request r)
        {
            string id = r.Text(S.Of("GetString667"));
            Position position = BookOf(Trader(r)).Positions.Find(p => p.Ticket.ToString() == id);
            if (position == null) throw new ApiError(404, "no open position " + id);
            return position;
        }

        PendingOrder FindOrder(Request r)
        {
            string id = Uri.UnescapeDataString(r.Rest);
            PendingOrder order = BookOf(Trader(r)).Orders.Find(o => o.Ticket.ToString() == id);
            if (order == null) throw new ApiError(404, "no pending order " + id);
            return order;
        }

        /// <summary>
        /// POST GetString1066 {667 id} closes the whole position; POST GetString2488 {667 id, 353
        /// volume} closes part of it. → {1273: close price}.
        /// </summary>
        object Close(Request r, bool partly)
        {
            lock (books)
            {
                Position position = FindPosition(r);
                double volume = partly ? Number(r, S.Of("GetString353")) : position.Volume;
                if (!(volume > 0) || volume > position.Volume + 1e-9) throw new ApiError(400, "the volume to close must be above zero and at most the position's volume");
                double price = ClosePosition(r.Session.Account, position, volume, "");
                return new Dictionary<string, object> { { S.Of("GetString1273"), price } };
            }
        }

        /// <summary>Books a deal for <paramref name="volume"/> of the position at the current price; returns that price. Caller holds books.</summary>
        double ClosePosition(Account account, Position position, double volume, string reason)
        {
            Quote quote = QuoteOf(position.Symbol);
            double price = position.Sell ? Ask(quote) : Bid(quote);
            double profit = Math.Round(Profit(quote, position.Sell, volume, position.Price, price), 2);
            Book book = BookOf(account);
            book.Deals.Add(new Deal
            {
                Ticket = position.Ticket, Symbol = position.Symbol, Sell = position.Sell, Volume = volume, OpenPrice = position.Price,
                ClosePrice = price, Profit = profit, OpenTime = position.Time, CloseTime = Market.NowMs(), Reason = reason
            });
            account.Balance = Math.Round(account.Balance + profit, 2);
            position.Volume = Math.Round(position.Volume - volume, 8);
            if (position.Volume <= 1e-9) book.Positions.Remove(position);
            return price;
        }

        /// <summary>Profit of a trade in the account currency (USD): price move × volume × contract, converted from the quote currency.</summary>
        double Profit(Quote quote, bool sell, double volume, double open, double close)
        {
            double inQuote = (close - open) * (sell ? -1 : 1) * volume * quote.Spec.Contract;
            return inQuote * QuoteToAccount(quote.Spec.Quote, close);
        }

        /// <summary>How many USD one unit of <paramref name="currency"/> is worth, from the stand-in's own prices.</summary>
        double QuoteToAccount(string currency, double ownPrice)
        {
            if (currency == "USD") return 1;
            Quote direct = market.Find(currency + "USD");
            if (direct != null) return Bid(direct);
            Quote inverse = market.Find("USD" + currency);
            return inverse != null ? 1 / Bid(inverse) : 1;
        }

        /// <summary>POST GetString2489 {667 id, 668 SL, 669 TP}: new stops, checked against the current price.</summary>
        object ModifyStops(Request r)
        {
            lock (books)
            {
                Position position = FindPosition(r);
                Quote quote = QuoteOf(position.Symbol);
                double stopLoss = Number(r, S.Of("GetString668")), takeProfit = Number(r, S.Of("GetString669"));
                CheckOrder(position.Volume, position.Sell, position.Sell ? Ask(quote) : Bid(quote), stopLoss, takeProfit);
                position.StopLoss = stopLoss;
                position.TakeProfit = takeProfit;
            }
            return new Dictionary<string, object>();
        }

        /// <summary>PUT GetString671 ID {659, 353, 668, 669, 1244, [1243]}: changes a pending order.</summary>
        object ModifyPending(Request r)
        {
            lock (books)
            {
                PendingOrder order = FindOrder(r);
                var changed = new PendingOrder { Sell = order.Sell, Stop = order.Stop, StopLimit = order.StopLimit };
                Apply(changed, r);
                order.Price = changed.Price; order.Volume = changed.Volume; order.StopLoss = changed.StopLoss;
                order.TakeProfit = changed.TakeProfit; order.Expiry = changed.Expiry; order.Limit = changed.Limit;
            }
            return new Dictionary<string, object>();
        }

        /// <summary>DELETE GetString671 ID: cancels a pending order.</summary>
        object DeletePending(Request r)
        {
            lock (books) BookOf(r.Session.Account).Orders.Remove(FindOrder(r));
            return new Dictionary<string, object>();
        }

        /// <summary>
        /// After each price step: pending orders that expired go, those the price reached become
        /// positions, and positions whose stop loss or take profit was reached are closed.
        /// </summary>
        void CheckTriggers(long now)
        {
            lock (books)
                foreach (KeyValuePair<Account, Book> entry in books)
                {
                    Book book = entry.Value;
                    foreach (PendingOrder order in book.Orders.ToArray())
                    {
                        Quote quote = market.Find(order.Symbol);
                        double price = order.Sell ? Bid(quote) : Ask(quote);
                        double side = order.Sell ? -1 : 1;
                        if (order.Expiry > 0 && order.Expiry * 1000 <= now) { book.Orders.Remove(order); continue; }
                        bool reached = order.Stop ? (price - order.Price) * side >= 0 : (price - order.Price) * side <= 0;
                        if (!reached) continue;
                        if (order.StopLimit)
                        {
                            // A stop-limit order turns into a limit order at its limit price.
                            order.StopLimit = order.Stop = false;
                            order.Price = order.Limit;
                            continue;
                        }
                        book.Orders.Remove(order);
                        book.Positions.Add(new Position
                        {
                            Ticket = order.Ticket, Symbol = order.Symbol, Sell = order.Sell, Volume = order.Volume, Price = price,
                            StopLoss = order.StopLoss, TakeProfit = order.TakeProfit, Time = now
                        });
                    }
                    foreach (Position position in book.Positions.ToArray())
                    {
                        Quote quote = market.Find(position.Symbol);
                        double price = position.Sell ? Ask(quote) : Bid(quote);
                        double side = position.Sell ? -1 : 1;
                        if (position.StopLoss > 0 && (price - position.StopLoss) * side <= 0) ClosePosition(entry.Key, position, position.Volume, "GetString1290");
                        else if (position.TakeProfit > 0 && (price - position.TakeProfit) * side >= 0) ClosePosition(entry.Key, position, position.Volume, "GetString1291");
                    }
                }
        }

        /// <summary>
        /// The trading part of the account status: 582 positions and 583 pending orders as the
        /// toolbox reads them, with each position's floating profit (687), and the equity.
        /// </summary>
        void AddTrading(Account account, Dictionary<string, object> status)
        {
            var positions = new List<object>();
            var orders = new List<object>();
            double floating = 0;
            lock (books)
            {
                Book book = BookOf(account);
                foreach (Position p in book.Positions)
                {
                    Quote quote = QuoteOf(p.Symbol);
                    double profit = Math.Round(Profit(quote, p.Sell, p.Volume, p.Price, p.Sell ? Ask(quote) : Bid(quote)), 2);
                    floating += profit;
                    positions.Add(new Dictionary<string, object>
                    {
                        { S.Of("GetString661"), p.Ticket.ToString() }, { S.Of("GetString662"), p.Ticket }, { S.Of("GetString386"), p.Symbol },
                        { S.Of("GetString654"), p.Sell ? S.Of("GetString650") : S.Of("GetString651") }, { S.Of("GetString353"), p.Volume },
                        { S.Of("GetString1239"), p.Price }, { S.Of("GetString1247"), p.Time }, { S.Of("GetString668"), p.StopLoss },
                        { S.Of("GetString669"), p.TakeProfit }, { S.Of("GetString687"), profit }, { S.Of("GetString1240"), 0.0 }, { S.Of("GetString1241"), 0.0 }
                    });
                }
                foreach (PendingOrder o in book.Orders)
                    orders.Add(new Dictionary<string, object>
                    {
                        { S.Of("GetString661"), o.Ticket.ToString() }, { S.Of("GetString662"), o.Ticket }, { S.Of("GetString386"), o.Symbol },
                        { S.Of("GetString658"), o.Type }, { S.Of("GetString654"), o.Sell ? S.Of("GetString650") : S.Of("GetString651") },
                        { S.Of("GetString353"), o.Volume }, { S.Of("GetString659"), o.Price }, { S.Of("GetString1239"), o.Price },
                        { S.Of("GetString1243"), o.Limit }, { S.Of("GetString668"), o.StopLoss }, { S.Of("GetString669"), o.TakeProfit },
                        { S.Of("GetString1244"), o.Expiry }, { S.Of("GetString1247"), o.Time }
                    });
            }
            status[S.Of("GetString582")] = positions;
            status[S.Of("GetString583")] = orders;
        }

        /// <summary>
        /// GET aHh LIMIT aHI OFFSET [Xx FROM] [XY TO] (Unix ms) → {ny: [deal], GetString4787: balance,
        /// afd: count}: the closed deals, newest first, with the balance, as the toolbox history reads them.
        /// </summary>
        object DealsPage(Request r)
        {
            string rest = r.Rest;
            long from = 0, to = 0;
            int cut = rest.IndexOf(S.Of("XY"), StringComparison.Ordinal);
            if (cut >= 0) { to = long.Parse(rest.Substring(cut + S.Of("XY").Length)); rest = rest.Substring(0, cut); }
            cut = rest.IndexOf(S.Of("Xx"), StringComparison.Ordinal);
            if (cut >= 0) { from = long.Parse(rest.Substring(cut + S.Of("Xx").Length)); rest = rest.Substring(0, cut); }
            string[] parts = Split(rest, S.Of("aHI"));
            int limit, offset;
            if (!int.TryParse(parts[0], out limit) || !int.TryParse(parts[1], out offset)) throw new ApiError(400, "bad page request");
            var rows = new List<object>();
            int total;
            lock (books)
            {
                List<Deal> deals = BookOf(r.Session.Account).Deals.FindAll(d => (from <= 0 || d.CloseTime >= from) && (to <= 0 || d.CloseTime <= to));
                deals.Reverse();
                total = deals.Count;
                for (int i = offset; i < deals.Count && i < offset + limit; i++)
                {
                    Deal d = deals[i];
                    rows.Add(new Dictionary<string, object>
                    {
                        { S.Of("GetString662"), d.Ticket }, { S.Of("GetString386"), d.Symbol }, { S.Of("GetString654"), d.Sell ? S.Of("GetString650") : S.Of("GetString651") },
                        { S.Of("GetString353"), d.Volume }, { S.Of("GetString1239"), d.OpenPrice }, { S.Of("GetString1273"), d.ClosePrice },
                        { S.Of("GetString1247"), d.OpenTime }, { S.Of("GetString1272"), d.CloseTime }, { S.Of("GetString687"), d.Profit },
                        { S.Of("GetString1289"), d.Reason.Length > 0 ? S.Of(d.Reason) : "" }
                    });
                }
            }
            return new Dictionary<string, object> { { S.Of("ny"), rows }, { S.Of("GetString4787"), r.Session.Account.Balance }, { S.Of("afd"), total } };
        }
    }
}
