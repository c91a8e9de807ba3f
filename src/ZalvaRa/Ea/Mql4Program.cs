/*
 * Puts an MQL4-style programming surface on top of the active IExpertHost. Bars are read live from
 * the host and exposed newest-first, so shift 0 is the latest bar. Account and market queries go
 * straight to the host, and indicator calls are packed into MqlBase.Ind arguments. Orders use a
 * single selection slot: OrderSelect stores a Position, Order or Deal, and every OrderXxx getter
 * reads that stored object. Trade calls send host paths through ActiveHost.Trade and write
 * failures into _sonHata as MQL4-style codes. Bagla must run before the price series are used.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalvaRa.Ea
{
    /// <summary>
    /// MQL4 programları için çalışma-zamanı tabanı: MQL4 sabitleri, fiyat serileri,
    /// hesap/piyasa bilgileri, indikatörler ve emir işlemleri.
    /// </summary>
    public abstract class Mql4Program : MqlBase
    {
        // --- Sabitler -------
        protected const int OP_BUY = 0, OP_SELL = 1, OP_BUYLIMIT = 2, OP_SELLLIMIT = 3, OP_BUYSTOP = 4, OP_SELLSTOP = 5;
        /// <summary>
        /// The method and applied-price codes are turned into Ind arguments by MqlBase.MaYontem and
        /// MqlBase.FiyatAlan.
        /// </summary>
        protected const int MODE_SMA = 0, MODE_EMA = 1, MODE_SMMA = 2, MODE_LWMA = 3;
        protected const int PRICE_CLOSE = 0, PRICE_OPEN = 1, PRICE_HIGH = 2, PRICE_LOW = 3, PRICE_MEDIAN = 4, PRICE_TYPICAL = 5, PRICE_WEIGHTED = 6;
        /// <summary>
        /// Several line codes share a value: MODE_SIGNAL and MODE_UPPER are both 1, and MODE_LOWER
        /// and MODE_MINUSDI are both 2. A mode argument therefore carries only its number; iMACD
        /// and iStochastic test it only against MODE_SIGNAL.
        /// </summary>
        protected const int MODE_MAIN = 0, MODE_SIGNAL = 1, MODE_UPPER = 1, MODE_LOWER = 2, MODE_BASE = 0, MODE_PLUSDI = 1, MODE_MINUSDI = 2;
        protected const int MODE_TRADES = 0, MODE_HISTORY = 1, SELECT_BY_POS = 0, SELECT_BY_TICKET = 1;
        /// <summary>
        /// These are the selector values MarketInfo switches on; any code not listed there returns
        /// 0.
        /// </summary>
        protected const int MODE_BID = 9, MODE_ASK = 10, MODE_POINT = 11, MODE_DIGITS = 12, MODE_SPREAD = 13, MODE_STOPLEVEL = 14, MODE_LOTSIZE = 15, MODE_MINLOT = 23, MODE_LOTSTEP = 24, MODE_MAXLOT = 25;
        /// <summary>
        /// Used as the type argument of iHighest and iLowest to choose between the High and Low
        /// series.
        /// </summary>
        protected const int MODE_LOW = 1, MODE_HIGH = 2;
        /// <summary>
        /// Period values are minutes, the same numbers ZamanDk returns for the host's timeframe
        /// strings.
        /// </summary>
        protected const int PERIOD_M1 = 1, PERIOD_M5 = 5, PERIOD_M15 = 15, PERIOD_M30 = 30, PERIOD_H1 = 60, PERIOD_H4 = 240, PERIOD_D1 = 1440, PERIOD_W1 = 10080, PERIOD_MN1 = 43200, PERIOD_CURRENT = 0;
        protected const int EMPTY = -1;
        protected const int CORNER_LEFT_UPPER = 0, CORNER_RIGHT_UPPER = 1, CORNER_LEFT_LOWER = 2, CORNER_RIGHT_LOWER = 3;
        /// <summary>
        /// The object-period values are single bits; OBJ_ALL_PERIODS is their union, 1+2+4+…+256 =
        /// 511.
        /// </summary>
        protected const int OBJ_ALL_PERIODS = 511, OBJ_PERIOD_M1 = 1, OBJ_PERIOD_M5 = 2, OBJ_PERIOD_M15 = 4, OBJ_PERIOD_M30 = 8, OBJ_PERIOD_H1 = 16, OBJ_PERIOD_H4 = 32, OBJ_PERIOD_D1 = 64, OBJ_PERIOD_W1 = 128, OBJ_PERIOD_MN1 = 256;
        /// <summary>
        /// iCustom returns this value when the requested shift falls outside the indicator buffer.
        /// </summary>
        protected const double EMPTY_VALUE = 2147483647.0;

        /// <summary>
        /// Stays null until Bagla has built the series.
        /// </summary>
        protected Mql4Seri Open, High, Low, Close;
        protected Mql4SeriL Volume, Time;

        protected string Symbol() => ActiveHost.Symbol;
        /// <summary>
        /// Turns the host's timeframe string into minutes, e.g. "H4" becomes 240.
        /// </summary>
        protected int Period() => ZamanDk(ActiveHost.Period);
        protected string _Symbol => ActiveHost.Symbol;
        protected int _Period => Period();
        protected double Bid => ActiveHost.Bid;
        protected double Ask => ActiveHost.Ask;
        protected int Digits => ActiveHost.Digits;
        protected int _Digits => ActiveHost.Digits;
        /// <summary>
        /// Derived from the digit count: Digits 5 gives 0.00001, Digits 3 gives 0.001.
        /// </summary>
        protected double Point => Math.Pow(10, -ActiveHost.Digits);
        protected double _Point => Point;
        /// <summary>
        /// Counts every bar the host holds, not only closed ones.
        /// </summary>
        protected int Bars => ActiveHost.Bars.Length;

        /// <summary>
        /// Runs the base binding first, then builds the series. Their lambdas read ActiveHost.Bars
        /// at each access, so they follow new bars without being rebuilt.
        /// </summary>
        internal override void Bagla(IExpertHost h)
        {
            base.Bagla(h);
            Open = new Mql4Seri(s => Mum(s).open, () => ActiveHost.Bars.Length);
            High = new Mql4Seri(s => Mum(s).high, () => ActiveHost.Bars.Length);
            Low = new Mql4Seri(s => Mum(s).low, () => ActiveHost.Bars.Length);
            Close = new Mql4Seri(s => Mum(s).close, () => ActiveHost.Bars.Length);
            // Volume and Time get no length delegate, unlike the four price series.
            Volume = new Mql4SeriL(s => Mum(s).tick_volume);
            Time = new Mql4SeriL(s => Mum(s).time);
        }

        /// <summary>
        /// Converts an MQL4 shift into an array index counted from the end. With 100 bars, shift 0
        /// maps to index 99 and shift 5 to index 94. Any index outside the array returns a default
        /// Bar with all fields zero.
        /// </summary>
        private Bar Ham(int shift)
        {
            var b = ActiveHost.Bars; int i = b.Length - 1 - shift;
            return (i < 0 || i >= b.Length) ? default(Bar) : b[i];
        }
        private MqlRates Mum(int shift)
        {
            var ms = Ham(shift);
            // Bar time goes through Saniye, the same conversion the order time getters use.
            return new MqlRates { time = Saniye(ms.Time), open = ms.Open, high = ms.High, low = ms.Low, close = ms.Close, tick_volume = ms.Volume };
        }

        /// <summary>
        /// Any timeframe string not listed, including null, is reported as 60 minutes, the same as
        /// H1.
        /// </summary>
        private static int ZamanDk(string tf)
        {
            switch (tf)
            {
                case "M1": return 1; case "M5": return 5; case "M15": return 15; case "M30": return 30;
                case "H1": return 60; case "H4": return PERIOD_H4; case "D1": return PERIOD_D1; case "W1": return PERIOD_W1; case "MN": return PERIOD_MN1;
                default: return 60;
            }
        }

        // --- Hesap/Piyasa/Alışveriş -----
        protected double AccountBalance() => ActiveHost.Balance;
        protected double AccountEquity() => ActiveHost.Equity;
        protected double AccountMargin() => ActiveHost.Margin;
        protected double AccountFreeMargin() => ActiveHost.FreeMargin;
        /// <summary>
        /// Derived as equity minus balance, e.g. 10250 − 10000 = 250.
        /// </summary>
        protected double AccountProfit() => ActiveHost.Equity - ActiveHost.Balance;
        protected string AccountCurrency() => ActiveHost.Currency;
        /// <summary>
        /// A login that does not parse as a number is reported as 0.
        /// </summary>
        protected long AccountNumber() => long.TryParse(ActiveHost.Login, out var l) ? l : 0;
        protected double AccountFreeMarginCheck(string symbol, int cmd, double volume)
        {
            // Only OP_BUY is passed as a buy priced at Ask. Every other cmd value, pending buy
            // types included, is passed as a sell priced at Bid. The result is free margin minus
            // the margin the host says the trade would add.
            double margin = ActiveHost.MarginIncrease(symbol, cmd == OP_BUY, volume, cmd == OP_BUY ? ActiveHost.Ask : ActiveHost.Bid);
            return ActiveHost.FreeMargin - margin;
        }
        protected double MarketInfo(string symbol, int tur)
        {
            // Bid and ask come from the requested symbol, while Point, Digits and volume limits
            // come from the active host's own symbol.
            double bid = ActiveHost.SymbolBid(symbol), ask = ActiveHost.SymbolAsk(symbol);
            switch (tur)
            {
                case MODE_BID: return bid;
                case MODE_ASK: return ask;
                case MODE_POINT: return Point;
                case MODE_DIGITS: return ActiveHost.Digits;
                // Spread is in points: bid 1.10000, ask 1.10012 and Point 0.00001 give 12.
                case MODE_SPREAD: return Math.Round((ask - bid) / Point);
                case MODE_LOTSIZE: return ActiveHost.ContractSize;
                case MODE_MINLOT: return ActiveHost.MinVolume;
                case MODE_MAXLOT: return ActiveHost.MaxVolume;
                case MODE_LOTSTEP: return Adim();
                // The stop level is always reported as 0.
                case MODE_STOPLEVEL: return 0;
                default: return 0;
            }
        }

        /// <summary>
        /// Lot step is MinVolume when that is positive and below 0.01, otherwise 0.01. For example,
        /// MinVolume 0.001 gives 0.001, and 0.1 gives 0.01.
        /// </summary>
        private double Adim() => (ActiveHost.MinVolume > 0 && ActiveHost.MinVolume < 0.01) ? ActiveHost.MinVolume : 0.01;

        // --- İndikatörler -----
        protected double iMA(string s, int tf, int period, int maShift, int method, int price, int shift)
            => Ind("ma", new[] { period, 0, 0, maShift }, new double[0], MqlBase.MaYontem(method), MqlBase.FiyatAlan(price), 0, shift);
        /// <summary>
        /// In all the indicator wrappers here, the symbol and timeframe arguments are not passed
        /// on, so values come from the active host's chart. Each call packs up to four integer
        /// periods and an array of real parameters for Ind.
        /// </summary>
        protected double iMACD(string s, int tf, int fast, int slow, int signal, int price, int mode, int shift)
            => Ind("macd", new[] { fast, slow, signal, 0 }, new double[0], "ema", MqlBase.FiyatAlan(price), mode == MODE_SIGNAL ? 1 : 0, shift);
        protected double iRSI(string s, int tf, int period, int price, int shift)
            => Ind("rsi", new[] { period, 0, 0, 0 }, new double[0], "sma", MqlBase.FiyatAlan(price), 0, shift);
        /// <summary>
        /// K, slowing and D go into the integer slots in that order, which differs from the
        /// parameter order. The price argument is replaced by "close".
        /// </summary>
        protected double iStochastic(string s, int tf, int k, int d, int slowing, int method, int price, int mode, int shift)
            => Ind("stoch", new[] { k, slowing, d, 0 }, new double[0], MqlBase.MaYontem(method), "close", mode == MODE_SIGNAL ? 1 : 0, shift);
        /// <summary>
        /// The mode is passed through unchanged, so 0, 1 and 2 select the main, upper and lower
        /// lines.
        /// </summary>
        protected double iBands(string s, int tf, int period, double dev, int bandsShift, int price, int mode, int shift)
            => Ind("bb", new[] { period, 0, 0, bandsShift }, new double[] { dev }, "sma", MqlBase.FiyatAlan(price), mode, shift);
        protected double iATR(string s, int tf, int period, int shift)
            => Ind("atr", new[] { period, 0, 0, 0 }, new double[0], "sma", "close", 0, shift);
        protected double iCCI(string s, int tf, int period, int price, int shift)
            => Ind("cci", new[] { period, 0, 0, 0 }, new double[0], "sma", MqlBase.FiyatAlan(price), 0, shift);
        protected double iMomentum(string s, int tf, int period, int price, int shift)
            => Ind("mom", new[] { period, 0, 0, 0 }, new double[0], "sma", MqlBase.FiyatAlan(price), 0, shift);
        protected double iWPR(string s, int tf, int period, int shift)
            => Ind("wpr", new[] { period, 0, 0, 0 }, new double[0], "sma", "close", 0, shift);
        /// <summary>
        /// Step and maximum go into slots 1 and 2 of the real array; slot 0 is 0.
        /// </summary>
        protected double iSAR(string s, int tf, double step, double max, int shift)
            => Ind("sar", new[] { 0, 0, 0, 0 }, new double[] { 0, step, max }, "sma", "close", 0, shift);
        protected double iAO(string s, int tf, int shift)
            => Ind("ao", new[] { 0, 0, 0, 0 }, new double[0], "sma", "median", 0, shift);
        /// <summary>
        /// Ignores its arguments and returns the active host's bar count.
        /// </summary>
        protected int iBars(string s, int tf) => ActiveHost.Bars.Length;
        /// <summary>
        /// Scans count bars starting at shift start, stopping at Bars, and returns the shift of the
        /// largest value. Because the comparison is strict, ties keep the lower shift. If no bar is
        /// scanned, the result is 0. Type MODE_LOW reads Low; any other type reads High.
        /// </summary>
        protected int iHighest(string s, int tf, int type, int count, int start)
        {
            int safi = 0; double en = double.MinValue;
            for (int i = start; i < start + count && i < Bars; i++) { double d = type == MODE_LOW ? Low[i] : High[i]; if (d > en) { en = d; safi = i; } }
            return safi;
        }
        /// <summary>
        /// Mirror of iHighest for the smallest value. Here type MODE_HIGH reads High and any other
        /// type reads Low.
        /// </summary>
        protected int iLowest(string s, int tf, int type, int count, int start)
        {
            int safi = 0; double en = double.MaxValue;
            for (int i = start; i < start + count && i < Bars; i++) { double d = type == MODE_HIGH ? High[i] : Low[i]; if (d < en) { en = d; safi = i; } }
            return safi;
        }
        /// <summary>
        /// These accessors ignore symbol and timeframe and index the active series by shift.
        /// </summary>
        protected double iOpen(string s, int tf, int shift) => Open[shift];
        protected double iHigh(string s, int tf, int shift) => High[shift];
        protected double iLow(string s, int tf, int shift) => Low[shift];
        protected double iClose(string s, int tf, int shift) => Close[shift];
        protected long iTime(string s, int tf, int shift) => Time[shift];
        protected long iVolume(string s, int tf, int shift) => Volume[shift];

        /// <summary>
        /// The last two arguments are the buffer index and the shift; everything before them goes
        /// to OzelKopru.Bagla. Fewer than two arguments, no bridge, or no buffer each give 0.
        /// </summary>
        protected double iCustom(string s, int tf, string name, params object[] args)
        {
            if (args == null || args.Length < 2) return 0;
            int buffer = Convert.ToInt32(args[args.Length - 2]);
            int shift = Convert.ToInt32(args[args.Length - 1]);
            var dis = OzelKopru.Bagla(ActiveHost, name, args.Take(args.Length - 2).ToArray());
            if (dis == null) return 0;
            double[] d = dis(buffer);
            if (d == null) return 0;
            // The buffer is indexed from its end, as in Ham. A 50-element buffer read at shift 0
            // gives d[49], and an out-of-range shift gives EMPTY_VALUE.
            int i = d.Length - 1 - shift;
            return (i < 0 || i >= d.Length) ? EMPTY_VALUE : d[i];
        }

        /// <summary>
        /// Uses the first total elements, or the whole array when total ≤ 0. The window starts at
        /// index shift + maShift and needs period elements, otherwise the result is 0. For example,
        /// 10 elements with period 3 allow a start of at most 7.
        /// </summary>
        protected double iMAOnArray(MqlArray<double> a, int total, int period, int maShift, int method, int shift)
        {
            if (a == null || period <= 0) return 0;
            int boyut = total <= 0 ? a.Length : Math.Min(total, a.Length);
            int sondan = shift + maShift;
            if (sondan < 0 || sondan + period > boyut) return 0;
            switch (method)
            {
                case MODE_EMA:
                case MODE_SMMA:
                    {
                        // With period 3, the EMA factor is 2/4 = 0.5 and the SMMA factor is 1/3.
                        double f = method == MODE_EMA ? 2.0 / (period + 1) : 1.0 / period;
                        int t = boyut - 1;
                        double ort = 0;
                        // The average is seeded with the simple mean of the period elements at the
                        // highest indices, then walked toward lower indices down to sondan. With
                        // 10 elements, period 3 and sondan 0, the seed uses a[9], a[8], a[7], and
                        // the loop applies the factor for a[6] through a[0].
                        for (int i = t; i > t - period; i--) ort += a[i];
                        ort /= period;
                        for (int y = t - period; y >= sondan; y--) ort = a[y] * f + ort * (1 - f);
                        return ort;
                    }
                case MODE_LWMA:
                    {
                        double t = 0, sayac = 0;
                        // The weight is period − j, so a[sondan] weighs most. For period 3 the
                        // weights are 3, 2 and 1, and the divisor is 6.
                        for (int j = 0; j < period; j++) { double z = period - j; t += a[sondan + j] * z; sayac += z; }
                        return t / sayac;
                    }
                // Covers MODE_SMA and any unknown method: a plain mean of period elements starting
                // at sondan.
                default:
                    {
                        double t = 0;
                        for (int j = 0; j < period; j++) t += a[sondan + j];
                        return t / period;
                    }
            }
        }

        // --- Emirler / geçmiş -----
        private List<object> Havuz(int pool)
        {
            // In the trades pool, open positions come first and pending orders follow, so index
            // positions span both in that order. Any pool value other than MODE_HISTORY gives the
            // trades pool.
            var l = new List<object>();
            if (pool == MODE_HISTORY) l.AddRange(Gecmis().Cast<object>());
            else { l.AddRange(ActiveHost.Positions.Cast<object>()); l.AddRange(ActiveHost.Orders.Cast<object>()); }
            return l;
        }
        /// <summary>
        /// Matches the size of the trades pool that OrderSelect indexes.
        /// </summary>
        protected int OrdersTotal() => ActiveHost.Positions.Length + ActiveHost.Orders.Length;
        protected int OrdersHistoryTotal() => Gecmis().Length;
        protected int HistoryTotal() => Gecmis().Length;
        /// <summary>
        /// Selecting by ticket ignores pool. It searches positions and pending orders first, then
        /// history, and compares tickets through BiletOf. Selecting by position indexes the chosen
        /// pool. A miss returns false and leaves the previous selection in place.
        /// </summary>
        protected bool OrderSelect(int index, int select, int pool)
        {
            var s = Havuz(select == SELECT_BY_TICKET ? MODE_TRADES : pool);
            if (select == SELECT_BY_TICKET)
            {
                long biletNo = index;
                foreach (var o in s) if (BiletOf(o) == biletNo) return Sec(o);
                foreach (var d in Gecmis()) if (BiletOf(d) == biletNo) return Sec(d);
                return false;
            }
            if (index < 0 || index >= s.Count) return false;
            return Sec(s[index]);
        }
        /// <summary>
        /// secili is the one selection that every OrderXxx getter reads; it stays null until
        /// OrderSelect succeeds.
        /// </summary>
        private object secili; private int seciliTur; // 0 Position, 1 Order, 2 Deal
        private bool Sec(object o) { secili = o; seciliTur = o is Position ? 0 : (o is Order ? 1 : 2); return true; }
        /// <summary>
        /// Derives the numeric ticket through BiletVer. Orders pass an empty ticket string plus
        /// their Id, and deals pass their PositionId. Any object that is neither a Position nor an
        /// Order is cast to Deal.
        /// </summary>
        private long BiletOf(object o) => o is Position p ? BiletVer(p.Ticket, p.Id) : (o is Order oo ? BiletVer("", oo.Id) : BiletVer(((Deal)o).Ticket, ((Deal)o).PositionId));
        /// <summary>
        /// Returns -1 when nothing is selected. Otherwise the long ticket is cast to int, the same
        /// cast OrderSend applies to the ticket it returns.
        /// </summary>
        protected int OrderTicket() => secili == null ? -1 : (int)BiletOf(secili);
        protected string OrderSymbol()
        {
            if (secili is Position p) return p.Symbol; if (secili is Order o) return o.Symbol; if (secili is Deal d) return d.Symbol; return "";
        }
        protected long OrderMagicNumber()
        {
            if (secili is Position p) return p.Magic; if (secili is Order o) return o.Magic; if (secili is Deal d) return d.Magic; return 0;
        }
        protected int OrderType()
        {
            if (secili is Position p) return p.Type == PositionType.Buy ? OP_BUY : OP_SELL;
            // Any pending order type not listed is reported as OP_BUYLIMIT.
            if (secili is Order o) switch (o.Type) { case ZalvaRa.Ea.OrderType.BuyLimit: return OP_BUYLIMIT; case ZalvaRa.Ea.OrderType.SellLimit: return OP_SELLLIMIT; case ZalvaRa.Ea.OrderType.BuyStop: return OP_BUYSTOP; case ZalvaRa.Ea.OrderType.SellStop: return OP_SELLSTOP; default: return OP_BUYLIMIT; }
            if (secili is Deal d) return d.Type == PositionType.Buy ? OP_BUY : OP_SELL;
            return -1;
        }
        protected double OrderLots()
        {
            if (secili is Position p) return p.Volume; if (secili is Order o) return o.Volume; if (secili is Deal d) return d.Volume; return 0;
        }
        protected double OrderOpenPrice()
        {
            if (secili is Position p) return p.PriceOpen; if (secili is Order o) return o.Price; if (secili is Deal d) return d.PriceOpen; return 0;
        }
        /// <summary>
        /// For an open position this is the current price; a pending order gives 0.
        /// </summary>
        protected double OrderClosePrice() => (secili is Position p) ? p.PriceCurrent : (secili is Deal d ? d.PriceClose : 0);
        protected double OrderStopLoss() => (secili is Position p) ? p.StopLoss : (secili is Order o ? o.StopLoss : 0);
        protected double OrderTakeProfit() => (secili is Position p) ? p.TakeProfit : (secili is Order o ? o.TakeProfit : 0);
        protected double OrderProfit() => (secili is Position p) ? p.Profit : (secili is Deal d ? d.Profit : 0);
        protected double OrderSwap() => (secili is Position p) ? p.Swap : (secili is Deal d ? d.Swap : 0);
        protected double OrderCommission() => (secili is Position p) ? p.Commission : (secili is Deal d ? d.Commission : 0);
        protected string OrderComment()
        {
            if (secili is Position p) return p.Comment; if (secili is Order o) return o.Comment; if (secili is Deal d) return d.Comment; return "";
        }
        protected long OrderOpenTime() => (secili is Position p) ? Saniye(p.Time) : (secili is Deal d ? Saniye(d.TimeOpen) : 0);
        /// <summary>
        /// Only deals have a close time; positions and orders give 0.
        /// </summary>
        protected long OrderCloseTime() => (secili is Deal d) ? Saniye(d.TimeClose) : 0;

        /// <summary>
        /// OP_BUY and OP_SELL open at market. Every other cmd value is sent as a pending order, and
        /// a value that is not one of the three named pending types becomes "sellStop". Expiration
        /// is added only when positive. On failure, _sonHata is set and -1 is returned.
        /// </summary>
        protected int OrderSend(string symbol, int cmd, double volume, double price, int slippage, double sl, double tp, string comment, int magic, long expiration, int arrow)
        {
            TradeResult t;
            if (cmd == OP_BUY || cmd == OP_SELL)
            {
                t = Trade("/api/trade/open", "POST", Args("symbol", symbol, "direction", cmd == OP_BUY ? "BUY" : "SELL", "lot", volume, "stopLoss", sl, "takeProfit", tp), magic, comment);
            }
            else
            {
                string tipTel = cmd == OP_BUYLIMIT ? "buyLimit" : cmd == OP_SELLLIMIT ? "sellLimit" : cmd == OP_BUYSTOP ? "buyStop" : "sellStop";
                var f = Args("symbol", symbol, "orderType", tipTel, "lot", volume, "price", price, "stopLoss", sl, "takeProfit", tp);
                if (expiration > 0) f["expiration"] = expiration;
                t = Trade("/api/trade/pending", "POST", f, magic, comment);
            }
            if (!t.Ok) { _sonHata = HataKodu(t); return -1; }
            // The returned ticket string is used only if it parses as a long; otherwise an empty
            // string is passed. The id comes from PositionId, or OrderId when that is null.
            long bilet = BiletVer(long.TryParse(t.Ticket ?? "", out var l) ? (t.Ticket ?? "") : "", t.PositionId ?? t.OrderId);
            return (int)bilet;
        }
        /// <summary>
        /// The shorter overloads fill in an empty comment, magic 0, expiration 0 and arrow -1.
        /// </summary>
        protected int OrderSend(string symbol, int cmd, double volume, double price, int slippage, double sl, double tp) => OrderSend(symbol, cmd, volume, price, slippage, sl, tp, "", 0, 0, -1);
        protected int OrderSend(string symbol, int cmd, double volume, double price, int slippage, double sl, double tp, string comment, int magic) => OrderSend(symbol, cmd, volume, price, slippage, sl, tp, comment, magic, 0, -1);
        protected int OrderSend(string symbol, int cmd, double volume, double price, int slippage, double sl, double tp, string comment, int magic, long expiration) => OrderSend(symbol, cmd, volume, price, slippage, sl, tp, comment, magic, expiration, -1);
        /// <summary>
        /// An unknown ticket sets error 4108. The whole position is closed when no open position
        /// has the id, or when lots equals its volume within 1e-9. Otherwise only lots is closed,
        /// e.g. 0.4 of a 1.0 position.
        /// </summary>
        protected bool OrderClose(int ticket, double lots, double price, int slippage, int arrow)
        {
            string id = FindIdByTicket(ticket);
            if (id == null) { _sonHata = 4108; return false; }
            var pos = ActiveHost.Positions.FirstOrDefault(x => x.Id == id);
            bool tumu = pos == null || Math.Abs(lots - pos.Volume) < 1e-9;
            var t = tumu ? Trade("/api/trade/close", "POST", Args("positionId", id), 0, "") : Trade("/api/trade/close-partial", "POST", Args("positionId", id, "lot", lots), 0, "");
            if (!t.Ok) _sonHata = HataKodu(t);
            return t.Ok;
        }
        protected bool OrderClose(int ticket, double lots, double price, int slippage) => OrderClose(ticket, lots, price, slippage, -1);
        protected bool OrderModify(int ticket, double price, double sl, double tp, long expiration, int arrow)
        {
            string id = FindIdByTicket(ticket);
            if (id == null) { _sonHata = 4108; return false; }
            // A ticket that resolves to a pending order is updated by PUT with its new price.
            // Otherwise only stop loss and take profit are sent, so price is ignored. Expiration
            // is sent in neither case.
            bool bk = ActiveHost.Orders.Any(x => x.Id == id);
            var t = bk ? Trade("/api/trade/pending/" + Uri.EscapeDataString(id), "PUT", Args("price", price, "stopLoss", sl, "takeProfit", tp), 0, "") : Trade("/api/trade/edit-sltp", "POST", Args("positionId", id, "stopLoss", sl, "takeProfit", tp), 0, "");
            if (!t.Ok) _sonHata = HataKodu(t);
            return t.Ok;
        }
        protected bool OrderModify(int ticket, double price, double sl, double tp, long expiration) => OrderModify(ticket, price, sl, tp, expiration, -1);
        protected bool OrderDelete(int ticket)
        {
            string id = FindIdByTicket(ticket);
            if (id == null) { _sonHata = 4108; return false; }
            // The id is URL-escaped into the path, and the request has no body.
            var t = Trade("/api/trade/pending/" + Uri.EscapeDataString(id), "DELETE", null, 0, "");
            if (!t.Ok) _sonHata = HataKodu(t);
            return t.Ok;
        }
        protected bool OrderDelete(int ticket, int arrow) => OrderDelete(ticket);

        private TradeResult Trade(string yol, string metod, Dictionary<string, object> g, long magic, string yorum) => ActiveHost.Trade(yol, metod, g, magic, yorum);
        /// <summary>
        /// Builds a map from alternating key/value arguments. Pairs with a null value are skipped,
        /// a trailing unpaired key is ignored, and a repeated key keeps its last value. For
        /// example, ("a", 1, "b", null) gives {a: 1}.
        /// </summary>
        private static Dictionary<string, object> Args(params object[] kv)
        {
            var g = new Dictionary<string, object>();
            for (int i = 0; i + 1 < kv.Length; i += 2) if (kv[i + 1] != null) g[(string)kv[i]] = kv[i + 1];
            return g;
        }
        /// <summary>
        /// Translates host retcodes into MQL4-style error numbers through a fixed table; any
        /// unlisted retcode becomes 4109.
        /// </summary>
        private static int HataKodu(TradeResult r)
        {
            switch (r.Retcode)
            {
                case 10019: return 134;
                case 10014: return 131;
                case 10016: return 130;
                case 10018: return 132;
                case 10017: return 133;
                case 10031: return 6;
                default: return 4109;
            }
        }
    }
}
