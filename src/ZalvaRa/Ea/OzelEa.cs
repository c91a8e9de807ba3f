/*
 * Lets C# ports of MQL5 experts and indicators call MQL5-style market, indicator, account,
 * position and history functions, answering each call from the ActiveHost object. Indicator
 * functions such as iMA only store their parameters in a handle table and return an integer
 * handle. CopyBuffer later looks the handle up, asks the host, or a delegate bound by iCustom, for
 * the whole series, and copies the requested shifts into an MqlArray. Position getters read a
 * selection set beforehand by PositionGetSymbol or PositionSelect. Deal getters read tickets
 * issued by HistoryDealGetTicket after HistorySelect. Mql5Indicator adds buffer and plot settings
 * routed to one GostergeCekirdek, plus moving-average helpers.
 */
using ZalvaRa.Ea;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalvaRa.Ea
{
    /// <summary>
    /// Base for ported programs: keeps the indicator handle table, the selected position and the
    /// history ticket map as per-instance state that the MQL5-style calls below read and write.
    /// </summary>
    public abstract class Mql5Object : MqlBase
    {
        /// <summary>
        /// Selected position, shared by the PositionGet* readers. It is null until a selection call
        /// succeeds, and those readers then return 0 or "". A PositionSelect that finds no match
        /// also resets it to null.
        /// </summary>
        private Position seciliPoz;

        /// <summary>
        /// Only FiyatAlan2 reads these. Codes 2 to 7 pick a named price field, and any other code,
        /// PRICE_CLOSE included, falls through to "close".
        /// </summary>
        protected const int PRICE_CLOSE = 1;
        protected const int PRICE_OPEN = 2;
        protected const int PRICE_HIGH = 3;
        protected const int PRICE_LOW = 4;
        protected const int PRICE_MEDIAN = 5;
        protected const int PRICE_TYPICAL = 6;
        protected const int PRICE_WEIGHTED = 7;

        // MA yontem kodlari (ENUM_MA_METHOD) - MetaTrader ile birebir
        protected const int MODE_SMA = 0;
        /// <summary>
        /// MaYontem2 maps 1, 2 and 3 to ema, smma and lwma, and any other value, MODE_SMA included,
        /// to sma.
        /// </summary>
        protected const int MODE_EMA = 1;
        protected const int MODE_SMMA = 2;
        protected const int MODE_LWMA = 3;

        // Cok cizgili indikatorlerde tampon (cizgi) indeksi
        protected const int MODE_MAIN = 0;
        /// <summary>
        /// MODE_SIGNAL and MODE_UPPER share the value 1. The buffer number is handed to the host
        /// unchanged, so its meaning depends on which indicator the handle describes.
        /// </summary>
        protected const int MODE_SIGNAL = 1;
        protected const int MODE_UPPER = 1;
        protected const int MODE_LOWER = 2;

        // iX indikatorlerinin hata degeri
        protected const int INVALID_HANDLE = -1;

        // CopyBuffer/CopyRates basarisizlik degeri (MQL5: ==-1)
        protected const int WRONG_VALUE = -1;

        // Emir tipleri (MetaTrader ile birebir)
        protected const int ORDER_TYPE_BUY = 0;
        protected const int ORDER_TYPE_SELL = 1;
        protected const int ORDER_TYPE_BUY_LIMIT = 2;
        protected const int ORDER_TYPE_SELL_LIMIT = 3;
        protected const int ORDER_TYPE_BUY_STOP = 4;
        protected const int ORDER_TYPE_SELL_STOP = 5;
        /// <summary>
        /// Position and deal type codes reuse the values of ORDER_TYPE_BUY and ORDER_TYPE_SELL. The
        /// readers below turn any nonzero stored type into POSITION_TYPE_SELL.
        /// </summary>
        protected const int POSITION_TYPE_BUY = 0;
        protected const int POSITION_TYPE_SELL = 1;
        /// <summary>
        /// The bar and indicator functions below take a timeframe argument but never read it, so
        /// every series comes from ActiveHost.Bars whatever PERIOD_ value is passed.
        /// </summary>
        protected const int PERIOD_CURRENT = 0;
        protected const int PERIOD_M1 = 1;
        protected const int PERIOD_M2 = 2;
        protected const int PERIOD_M3 = 3;
        protected const int PERIOD_M4 = 4;
        protected const int PERIOD_M5 = 5;
        protected const int PERIOD_M6 = 6;
        protected const int PERIOD_M10 = 10;
        protected const int PERIOD_M12 = 12;
        protected const int PERIOD_M15 = 15;
        protected const int PERIOD_M20 = 20;
        protected const int PERIOD_M30 = 30;
        protected const int PERIOD_H1 = 16385;
        protected const int PERIOD_H2 = 16386;
        protected const int PERIOD_H3 = 16387;
        protected const int PERIOD_H4 = 16388;
        protected const int PERIOD_H6 = 16390;
        protected const int PERIOD_H8 = 16392;
        protected const int PERIOD_H12 = 16396;
        protected const int PERIOD_D1 = 16408;
        protected const int PERIOD_W1 = 32769;
        protected const int PERIOD_MN1 = 49153;

        // SymbolInfo*/PositionGet* ozellik kimlikleri
        protected const int SYMBOL_BID = 1;
        protected const int SYMBOL_ASK = 2;
        protected const int SYMBOL_POINT = 3;
        protected const int SYMBOL_TRADE_TICK_SIZE = 4;
        protected const int SYMBOL_TRADE_TICK_VALUE = 5;
        protected const int SYMBOL_VOLUME_MIN = 6;
        protected const int SYMBOL_VOLUME_MAX = 7;
        protected const int SYMBOL_VOLUME_STEP = 8;
        protected const int SYMBOL_DIGITS = 9;
        protected const int SYMBOL_TRADE_CONTRACT_SIZE = 10;
        protected const int SYMBOL_TRADE_STOPS_LEVEL = 11;
        protected const int ACCOUNT_BALANCE = 1;
        protected const int ACCOUNT_EQUITY = 2;
        protected const int ACCOUNT_MARGIN = 3;
        protected const int ACCOUNT_MARGIN_FREE = 4;
        protected const int ACCOUNT_PROFIT = 5;
        protected const int ACCOUNT_LEVERAGE = 6;
        protected const int ACCOUNT_MARGIN_MODE = 7;
        protected const int ACCOUNT_LOGIN = 8;
        protected const int ACCOUNT_MARGIN_MODE_RETAIL_NETTING = 0;
        protected const int ACCOUNT_MARGIN_MODE_EXCHANGE = 1;
        protected const int ACCOUNT_MARGIN_MODE_RETAIL_HEDGING = 2;
        protected const int POSITION_TYPE = 1;
        protected const int POSITION_MAGIC = 2;
        protected const int POSITION_VOLUME = 3;
        protected const int POSITION_PRICE_OPEN = 4;
        protected const int POSITION_SL = 5;
        protected const int POSITION_TP = 6;
        protected const int POSITION_SYMBOL = 7;
        protected const int POSITION_PROFIT = 8;
        protected const int POSITION_PRICE_CURRENT = 9;
        protected const int POSITION_SWAP = 10;
        protected const int POSITION_COMMENT = 11;
        protected const int POSITION_TIME = 12;
        protected const int POSITION_IDENTIFIER = 13;
        protected const int POSITION_TICKET = 14;
        protected const int DEAL_SYMBOL = 1;
        protected const int DEAL_MAGIC = 2;
        protected const int DEAL_PROFIT = 3;
        protected const int DEAL_VOLUME = 4;
        protected const int DEAL_PRICE = 5;
        protected const int DEAL_ENTRY = 6;
        protected const int DEAL_TYPE = 7;
        protected const int TERMINAL_TRADE_ALLOWED = 1;
        protected const int TERMINAL_CONNECTED = 2;

        // MQL5 buffer bos degeri
        protected const double EMPTY_VALUE = 1.7976931348623157e+308;
        protected const double DBL_MAX = 1.7976931348623157e+308;
        protected const double DBL_MIN = 2.2250738585072014e-308;
        protected const double DBL_EPSILON = 2.220446049250313e-16;
        protected const int INT_MAX = 2147483647;
        protected const int INT_MIN = -2147483648;

        // Grafik kosesi (CORNER_*)
        protected const int CORNER_LEFT_UPPER = 0;
        protected const int CORNER_LEFT_LOWER = 1;
        protected const int CORNER_RIGHT_LOWER = 2;
        protected const int CORNER_RIGHT_UPPER = 3;
        protected const int OBJ_NO_PERIODS = 0;
        /// <summary>
        /// Each OBJ_PERIOD_ flag is one bit, doubling from 1 up to 1048576. OBJ_ALL_PERIODS,
        /// 2097151, is 2^21-1, the OR of all 21 flags.
        /// </summary>
        protected const int OBJ_ALL_PERIODS = 2097151;
        protected const int OBJ_PERIOD_M1 = 1;
        protected const int OBJ_PERIOD_M2 = 2;
        protected const int OBJ_PERIOD_M3 = 4;
        protected const int OBJ_PERIOD_M4 = 8;
        protected const int OBJ_PERIOD_M5 = 16;
        protected const int OBJ_PERIOD_M6 = 32;
        protected const int OBJ_PERIOD_M10 = 64;
        protected const int OBJ_PERIOD_M12 = 128;
        protected const int OBJ_PERIOD_M15 = 256;
        protected const int OBJ_PERIOD_M20 = 512;
        protected const int OBJ_PERIOD_M30 = 1024;
        protected const int OBJ_PERIOD_H1 = 2048;
        protected const int OBJ_PERIOD_H2 = 4096;
        protected const int OBJ_PERIOD_H3 = 8192;
        protected const int OBJ_PERIOD_H4 = 16384;
        protected const int OBJ_PERIOD_H6 = 32768;
        protected const int OBJ_PERIOD_H8 = 65536;
        protected const int OBJ_PERIOD_H12 = 131072;
        protected const int OBJ_PERIOD_D1 = 262144;
        protected const int OBJ_PERIOD_W1 = 524288;
        protected const int OBJ_PERIOD_MN1 = 1048576;

        protected string Symbol() => ActiveHost.Symbol;
        protected string _Symbol => ActiveHost.Symbol;
        protected int Period() => _DonemKodu(ActiveHost.Period);
        protected int _Period => Period();
        /// <summary>
        /// Recomputed from the host's digit count on every call, so 5 digits gives 0.00001 and 3
        /// digits gives 0.001.
        /// </summary>
        protected double Point() => Math.Pow(10, -ActiveHost.Digits);
        protected double _Point => Math.Pow(10, -ActiveHost.Digits);
        protected int Digits() => ActiveHost.Digits;
        protected int _Digits => ActiveHost.Digits;

        /// <summary>
        /// Symbol and timeframe are ignored, and the result is the host's bar count.
        /// </summary>
        protected int Bars(string s, int tf) => ActiveHost.Bars.Length;

        /// <summary>
        /// Turns an MQL shift, which counts back from the newest bar, into an index into the host's
        /// oldest-first bar array. With 100 bars, shift 0 gives index 99 and shift 99 gives index
        /// 0. A shift of 100 or more, or a negative shift, gives a new default Bar instead of
        /// throwing.
        /// </summary>
        Bar HamBar(int shift)
        {
            var b = ActiveHost.Bars;
            int i = (b.Length - 1) - shift; // MQL shift=0 -> son bar
            return i < 0 || i >= b.Length ? new Bar() : b[i];
        }

        /// <summary>
        /// The i* bar readers ignore symbol and timeframe and read through HamBar, so shifts out of
        /// range yield the default Bar's fields. iVolume and iTickVolume return the same Volume
        /// field.
        /// </summary>
        protected long iTime(string s, int tf, int shift) => Saniye(HamBar(shift).Time);
        protected double iOpen(string s, int tf, int shift) => HamBar(shift).Open;
        protected double iHigh(string s, int tf, int shift) => HamBar(shift).High;
        protected double iLow(string s, int tf, int shift) => HamBar(shift).Low;
        protected double iClose(string s, int tf, int shift) => HamBar(shift).Close;
        protected long iVolume(string s, int tf, int shift) => HamBar(shift).Volume;
        protected long iTickVolume(string s, int tf, int shift) => HamBar(shift).Volume;
        protected int iBars(string s, int tf) => ActiveHost.Bars.Length;

        /// <summary>
        /// Asks OzelKopru.Bagla for a delegate that produces a buffer series by buffer number. If
        /// it gives none, the result is -1, equal to INVALID_HANDLE. It draws from the same counter
        /// as the built-in indicators, so custom and built-in handles never collide. CopyBuffer
        /// prefers the Ozel delegate, so the "ozel" code itself is never sent to the host.
        /// </summary>
        protected int iCustom(string s, int tf, string name, params object[] args)
        {
            var f = OzelKopru.Bagla(ActiveHost, name, args);
            if (f == null) return -1;
            var h = ++handleSayac;
            handleler[h] = new GTanim { Code = "ozel", Ozel = f };
            return h;
        }

        /// <summary>
        /// Handles are never reused, because the counter only grows. After release, CopyBuffer on
        /// that handle returns -1, and releasing twice returns false.
        /// </summary>
        protected bool IndicatorRelease(int handle) => handleler.Remove(handle);

        // iX -> ActiveHost.Indicator yerlesik yontem kodlarina cevrilir: sma/ema/smma/lwma; fiyat: open/high/low/close/median/typical/weighted.
        readonly Dictionary<int, GTanim> handleler = new Dictionary<int, GTanim>();
        /// <summary>
        /// Pre-incremented before use, so the first handle is 1 and neither 0 nor -1 is ever
        /// issued.
        /// </summary>
        int handleSayac;

        /// <summary>
        /// Nothing is computed here. The host calculates the whole series again on every CopyBuffer
        /// call for the handle.
        /// </summary>
        int Handle(string kod, int[] ti, double[] di, string yontem, string fiyat)
        {
            var h = ++handleSayac;
            handleler[h] = new GTanim { Code = kod, IntParams = ti, DoubleParams = di, Yontem = yontem, Fiyat = fiyat };
            return h;
        }
        /// <summary>
        /// The int parameter slots are [period or first length, second, third, shift]. iMA uses the
        /// shift slot, iMACD fills fast, slow and signal, and iStochastic stores its arguments as
        /// k, slowing, d, in that order.
        /// </summary>
        protected int iMA(string s, int tf, int period, int maShift, int method, int price)
            => Handle("ma", new[] { period, 0, 0, maShift }, new double[0], MaYontem2(method), FiyatAlan2(price));
        protected int iMACD(string s, int tf, int fast, int slow, int signal, int price)
            => Handle("macd", new[] { fast, slow, signal, 0 }, new double[0], "ema", FiyatAlan2(price));
        protected int iRSI(string s, int tf, int period, int price)
            => Handle("rsi", new[] { period, 0, 0, 0 }, new double[0], "sma", FiyatAlan2(price));
        /// <summary>
        /// The pricefield argument is not read, and the price is always "close". The method code
        /// goes through the same mapping as iMA.
        /// </summary>
        protected int iStochastic(string s, int tf, int k, int d, int slowing, int method, int pricefield)
            => Handle("stoch", new[] { k, slowing, d, 0 }, new double[0], MaYontem2(method), "close");
        protected int iBands(string s, int tf, int period, int shift, double dev, int price)
            => Handle("bb", new[] { period, 0, 0, shift }, new[] { dev }, "sma", FiyatAlan2(price));
        /// <summary>
        /// iATR's only input is the period. Method and price are fixed strings.
        /// </summary>
        protected int iATR(string s, int tf, int period)
            => Handle("atr", new[] { period, 0, 0, 0 }, new double[0], "sma", "close");
        protected int iCCI(string s, int tf, int period, int price)
            => Handle("cci", new[] { period, 0, 0, 0 }, new double[0], "sma", FiyatAlan2(price));
        /// <summary>
        /// Returns the current bar count for any handle, including released or never-issued ones.
        /// </summary>
        protected int BarsCalculated(int handle) => ActiveHost.Bars.Length;

        /// <summary>
        /// An unknown code falls back rather than failing: 3 gives "lwma", 7 gives "sma", and
        /// FiyatAlan2(9) gives "close".
        /// </summary>
        static string MaYontem2(int m) => m == 1 ? "ema" : m == 2 ? "smma" : m == 3 ? "lwma" : "sma";
        static string FiyatAlan2(int p)
            => p == 2 ? "open" : p == 3 ? "high" : p == 4 ? "low" : p == 5 ? "median" : p == 6 ? "typical" : p == 7 ? "weighted" : "close";

        /// <summary>
        /// Fetches the full series for the handle, newest value last, and reads shift start+i at
        /// arr.Length-1-(start+i). A missing handle, a null dest or a null series gives -1. Shifts
        /// beyond the series are written as 0 rather than failing.
        /// </summary>
        protected int CopyBuffer(int handle, int buffer, int start, int count, MqlArray<double> dest)
        {
            if (!handleler.TryGetValue(handle, out var t) || dest == null) return -1;
            var arr = t.Ozel != null ? t.Ozel(buffer) : ActiveHost.Indicator(t.Code, t.IntParams, t.DoubleParams, t.Yontem, t.Fiyat, buffer);
            if (arr == null) return -1;
            // A fixed-size destination keeps its length and is filled from its end. With len 300,
            // start 0, count 10 and a 500-value series: n=10, dest[299]=arr[499] and so on down to
            // dest[290]=arr[490]. A start of 300 or more gives n=0.
            if (dest.Sabit)
            {
                // SABIT boyutlu dizilere (ornegin minBuffer[300]) yazarken sabit uzunluk asilmaz.
                int len = dest.Length;
                int n = Math.Min(count, Math.Max(0, len - start));
                for (int i = 0; i < n; i++)
                {
                    int src = arr.Length - 1 - (start + i);
                    dest.HamYaz(len - 1 - (start + i), (src >= 0 && src < arr.Length) ? arr[src] : 0d);
                }
                return n;
            }
            // A resizable destination is resized to count by Doldur. The return is count even when
            // the series is shorter, in which case the extra slots hold 0.
            Doldur(dest, count, s =>
            {
                int i = arr.Length - 1 - (start + s);
                return (i >= 0 && i < arr.Length) ? arr[i] : 0d;
            });
            return count;
        }

        /// <summary>
        /// Count is capped at the bar count but not reduced by start. Shifts past the oldest bar
        /// therefore come from HamBar as default bars. The return value is the capped count.
        /// </summary>
        protected int CopyRates(string sym, int tf, int start, int count, MqlArray<MqlRates> dest)
        {
            int n = ActiveHost.Bars.Length;
            count = Math.Min(count, n);
            Doldur(dest, count, s => { var b = HamBar(start + s); return new MqlRates { time = Saniye(b.Time), open = b.Open, high = b.High, low = b.Low, close = b.Close, tick_volume = b.Volume }; });
            return count;
        }

        /// <summary>
        /// Resizes dest to count and then fills it. shiftDeger receives a shift relative to the
        /// start of the request. When dest is AsSeries, dest[0] is shift 0, the newest. Otherwise
        /// the order is reversed: with count 3, dest[0]=shift 2, dest[1]=shift 1 and dest[2]=shift
        /// 0.
        /// </summary>
        static void Doldur<T>(MqlArray<T> dest, int count, Func<int, T> shiftDeger)
        {
            dest.Resize(count);
            // MQL buffer'i as-series DEGIL dogrudan endeksler (index0 = en eski bar; son bar = indeks ArraySize-1).
            // AsSeries ise: shift direk, degilse: shift tersten (en eski..en yeni).
            for (int i = 0; i < count; i++)
                dest[i] = shiftDeger(dest.AsSeries ? i : (count - 1 - i));
        }

        /// <summary>
        /// Bid and ask are looked up for sym on every call, whichever property is asked for. Every
        /// other property comes from the host regardless of sym. POINT and TICK_SIZE both return
        /// Point(). STOPS_LEVEL and unknown ids give 0.
        /// </summary>
        protected double Deger(string sym, int prop)
        {
            double bid = ActiveHost.SymbolBid(sym), ask = ActiveHost.SymbolAsk(sym);
            switch (prop)
            {
                case SYMBOL_BID: return bid;
                case SYMBOL_ASK: return ask;
                case SYMBOL_POINT:
                case SYMBOL_TRADE_TICK_SIZE: return Point();
                case SYMBOL_VOLUME_MIN: return ActiveHost.MinVolume;
                case SYMBOL_VOLUME_MAX: return ActiveHost.MaxVolume;
                // Volume step is the minimum volume when that lies strictly between 0 and 0.01,
                // otherwise 0.01. A minimum of 0.001 gives 0.001, and a minimum of 0.1 gives 0.01.
                case SYMBOL_VOLUME_STEP: return ActiveHost.MinVolume > 0 && ActiveHost.MinVolume < 0.01 ? ActiveHost.MinVolume : 0.01;
                case SYMBOL_TRADE_CONTRACT_SIZE: return ActiveHost.ContractSize;
                // Tick value is contract size times point, so 100000 × 0.00001 = 1.
                case SYMBOL_TRADE_TICK_VALUE: return ActiveHost.ContractSize * Point();
                case SYMBOL_DIGITS: return ActiveHost.Digits;
                case SYMBOL_TRADE_STOPS_LEVEL: return 0;
                default: return 0;
            }
        }
        /// <summary>
        /// The out overloads always return true, even for unsupported ids, which yield 0. The
        /// integer forms truncate the double, so 5 digits comes back as 5.
        /// </summary>
        protected double SymbolInfoDouble(string sym, int prop) => 0 + Deger(sym, prop);
        protected bool SymbolInfoDouble(string sym, int prop, out double val) { val = 0 + Deger(sym, prop); return true; }
        protected long SymbolInfoInteger(string sym, int prop) => (long)Deger(sym, prop);
        protected bool SymbolInfoInteger(string sym, int prop, out long val) { val = (long)Deger(sym, prop); return true; }

        /// <summary>
        /// Profit is derived as equity minus balance: an equity of 10250 with a balance of 10000
        /// gives 250. Any id not listed here, leverage included, gives 0.
        /// </summary>
        protected double AccountInfoDouble(int prop)
        {
            switch (prop)
            {
                case ACCOUNT_BALANCE: return ActiveHost.Balance;
                case ACCOUNT_EQUITY: return ActiveHost.Equity;
                case ACCOUNT_MARGIN: return ActiveHost.Margin;
                case ACCOUNT_MARGIN_FREE: return ActiveHost.FreeMargin;
                case ACCOUNT_PROFIT: return ActiveHost.Equity - ActiveHost.Balance;
                default: return 0;
            }
        }
        /// <summary>
        /// Margin mode is always reported as retail hedging. The login string from the host is
        /// parsed as a number, and a non-numeric login gives 0.
        /// </summary>
        protected long AccountInfoInteger(int prop)
        {
            if (prop == ACCOUNT_MARGIN_MODE) return ACCOUNT_MARGIN_MODE_RETAIL_HEDGING;
            if (prop == ACCOUNT_LOGIN)
            {
                long l;
                return long.TryParse(ActiveHost.Login, out l) ? l : 0;
            }
            return 0;
        }
        /// <summary>
        /// Connection is always reported as 1, and trade permission follows the host flag.
        /// </summary>
        protected long TerminalInfoInteger(int prop)
        {
            if (prop == TERMINAL_TRADE_ALLOWED) return (ActiveHost.TradeAllowed ? 1 : 0);
            if (prop == TERMINAL_CONNECTED) return 1;
            return 0;
        }

        /// <summary>
        /// Any action other than ORDER_TYPE_BUY, limit and stop buys included, is priced as a sell.
        /// Success means the host returned a positive margin, so a zero or negative result returns
        /// false.
        /// </summary>
        protected bool OrderCalcMargin(int action, string sym, double volume, double price, out double margin)
        {
            margin = ActiveHost.MarginRequired(sym, action == ORDER_TYPE_BUY, volume, price);
            return margin > 0;
        }

        protected int PositionsTotal() => ActiveHost.Positions.Length;
        /// <summary>
        /// An out-of-range index returns "" and leaves any earlier selection in place. A valid
        /// index also selects that position for the PositionGet* readers.
        /// </summary>
        protected string PositionGetSymbol(int index)
        {
            var p = ActiveHost.Positions;
            if (index < 0 || index >= p.Length) return "";
            seciliPoz = p[index];
            return seciliPoz.Symbol;
        }
        /// <summary>
        /// Selects the first host position whose symbol matches exactly, comparing strings with ==.
        /// </summary>
        protected bool PositionSelect(string sym)
        {
            seciliPoz = ActiveHost.Positions.FirstOrDefault(x => x.Symbol == sym);
            return seciliPoz != null;
        }
        /// <summary>
        /// Returns 0 if nothing is selected or for ids not listed, such as POSITION_TICKET and
        /// POSITION_IDENTIFIER. Time goes through Saniye, the same conversion the bar time readers
        /// use.
        /// </summary>
        protected long PositionGetInteger(int prop)
        {
            if (seciliPoz == null) return 0;
            switch (prop)
            {
                case POSITION_TYPE: return (int)seciliPoz.Type == POSITION_TYPE_BUY ? POSITION_TYPE_BUY : POSITION_TYPE_SELL;
                case POSITION_MAGIC: return seciliPoz.Magic;
                case POSITION_TIME: return Saniye(seciliPoz.Time);
                default: return 0;
            }
        }
        /// <summary>
        /// Reads fields of the current selection. Unselected or unlisted ids give 0.
        /// </summary>
        protected double PositionGetDouble(int prop)
        {
            if (seciliPoz == null) return 0;
            switch (prop)
            {
                case POSITION_VOLUME: return seciliPoz.Volume;
                case POSITION_PRICE_OPEN: return seciliPoz.PriceOpen;
                case POSITION_PRICE_CURRENT: return seciliPoz.PriceCurrent;
                case POSITION_SL: return seciliPoz.StopLoss;
                case POSITION_TP: return seciliPoz.TakeProfit;
                case POSITION_PROFIT: return seciliPoz.Profit;
                case POSITION_SWAP: return seciliPoz.Swap;
                default: return 0;
            }
        }
        /// <summary>
        /// Only the symbol and the comment are exposed. Every other case gives "".
        /// </summary>
        protected string PositionGetString(int prop)
        {
            if (seciliPoz == null) return "";
            switch (prop)
            {
                case POSITION_SYMBOL: return seciliPoz.Symbol;
                case POSITION_COMMENT: return seciliPoz.Comment;
                default: return "";
            }
        }

        /// <summary>
        /// Maps ticket numbers issued by HistoryDealGetTicket to deals. These numbers count up per
        /// selection and are not deal identifiers from the host.
        /// </summary>
        readonly Dictionary<long, Deal> histBilet = new Dictionary<long, Deal>();
        /// <summary>
        /// Snapshot taken by HistorySelect. While it is null, the count and ticket calls read
        /// Gecmis() live each time.
        /// </summary>
        Deal[] histSecili;
        long histSayac;
        /// <summary>
        /// The from and to bounds are ignored, and every deal Gecmis returns is taken. Clearing the
        /// ticket map invalidates tickets from earlier selections. The method always returns true.
        /// </summary>
        protected bool HistorySelect(long from, long to)
        {
            histSecili = Gecmis();
            histBilet.Clear();
            histSayac = 0;
            return true;
        }
        protected int HistoryDealsTotal() => (histSecili ?? Gecmis()).Length;
        /// <summary>
        /// Every call issues a new ticket, even for the same index. Asking for index 0 twice gives
        /// tickets 1 and 2, both mapped to the same deal, and the map keeps growing until the next
        /// HistorySelect.
        /// </summary>
        protected long HistoryDealGetTicket(int index)
        {
            var d = histSecili ?? Gecmis();
            if (index < 0 || index >= d.Length) return 0;
            var t = ++histSayac;
            histBilet[t] = d[index];
            return t;
        }
        /// <summary>
        /// An unknown ticket gives "", and only DEAL_SYMBOL is answered.
        /// </summary>
        protected string HistoryDealGetString(long ticket, int prop)
        {
            if (!histBilet.TryGetValue(ticket, out var d)) return "";
            return prop == DEAL_SYMBOL ? d.Symbol : "";
        }
        /// <summary>
        /// DEAL_ENTRY and other unlisted ids give 0. The type uses the same buy-or-sell collapse as
        /// positions.
        /// </summary>
        protected long HistoryDealGetInteger(long ticket, int prop)
        {
            if (!histBilet.TryGetValue(ticket, out var d)) return 0;
            switch (prop)
            {
                case DEAL_MAGIC: return d.Magic;
                case DEAL_TYPE: return (int)d.Type == POSITION_TYPE_BUY ? POSITION_TYPE_BUY : POSITION_TYPE_SELL;
                default: return 0;
            }
        }
        /// <summary>
        /// DEAL_PRICE reports the deal's closing price.
        /// </summary>
        protected double HistoryDealGetDouble(long ticket, int prop)
        {
            if (!histBilet.TryGetValue(ticket, out var d)) return 0;
            switch (prop)
            {
                case DEAL_PROFIT: return d.Profit;
                case DEAL_VOLUME: return d.Volume;
                case DEAL_PRICE: return d.PriceClose;
                default: return 0;
            }
        }

        /// <summary>
        /// Forwards a trade request unchanged to the host and returns the host's result.
        /// </summary>
        internal TradeResult Gonder(string yol, string metod, Dictionary<string, object> g, long magic, string yorum)
            => ActiveHost.Trade(yol, metod, g, magic, yorum);

        /// <summary>
        /// Stored description of one handle. Either Ozel is set, for iCustom, or Code, the
        /// parameter arrays, Yontem and Fiyat describe a built-in host indicator.
        /// </summary>
        private class GTanim
        {
            public string Code;
            public string Yontem;
            public string Fiyat;
            public int[] IntParams;
            public double[] DoubleParams;
            public Func<int, double[]> Ozel;
        }
    }

    /// <summary>
    /// Declares no members of its own. Mql5Indicator derives from it.
    /// </summary>
    public abstract class Mql5Program : Mql5Object
    {
    }

    /// <summary>
    /// Adds indicator-side calls: buffer binding, plot and indicator properties, level texts and
    /// moving-average helpers, all stored through the single Core instance.
    /// </summary>
    public abstract class Mql5Indicator : Mql5Program
    {
        protected const int DRAW_NONE = 0;
        protected const int DRAW_LINE = 1;
        protected const int DRAW_SECTION = 2;
        protected const int DRAW_HISTOGRAM = 3;
        protected const int DRAW_HISTOGRAM2 = 4;
        protected const int DRAW_ARROW = 5;
        protected const int DRAW_ZIGZAG = 6;
        protected const int DRAW_FILLING = 7;
        protected const int DRAW_BARS = 8;
        protected const int DRAW_CANDLES = 9;
        protected const int DRAW_COLOR_LINE = 10;
        protected const int DRAW_COLOR_SECTION = 11;
        protected const int DRAW_COLOR_HISTOGRAM = 12;
        protected const int DRAW_COLOR_HISTOGRAM2 = 13;
        protected const int DRAW_COLOR_ARROW = 14;
        protected const int DRAW_COLOR_ZIGZAG = 15;
        protected const int DRAW_COLOR_BARS = 16;
        protected const int DRAW_COLOR_CANDLES = 17;
        protected const int INDICATOR_DATA = 0;
        protected const int INDICATOR_COLOR_INDEX = 1;
        protected const int INDICATOR_CALCULATIONS = 2;
        protected const int PLOT_ARROW = 0;
        protected const int PLOT_ARROW_SHIFT = 1;
        protected const int PLOT_DRAW_BEGIN = 2;
        protected const int PLOT_DRAW_TYPE = 3;
        protected const int PLOT_SHOW_DATA = 4;
        protected const int PLOT_SHIFT = 5;
        protected const int PLOT_LINE_STYLE = 6;
        protected const int PLOT_LINE_WIDTH = 7;
        protected const int PLOT_COLOR_INDEXES = 8;
        protected const int PLOT_LINE_COLOR = 9;
        protected const int PLOT_EMPTY_VALUE = 10;
        protected const int PLOT_LABEL = 11;
        protected const int INDICATOR_DIGITS = 0;
        protected const int INDICATOR_HEIGHT = 1;
        protected const int INDICATOR_LEVELS = 2;
        protected const int INDICATOR_LEVELCOLOR = 3;
        protected const int INDICATOR_LEVELSTYLE = 4;
        protected const int INDICATOR_LEVELWIDTH = 5;
        protected const int INDICATOR_MINIMUM = 6;
        protected const int INDICATOR_MAXIMUM = 7;
        protected const int INDICATOR_LEVELVALUE = 8;
        protected const int INDICATOR_SHORTNAME = 9;
        protected const int INDICATOR_LEVELTEXT = 10;
        protected const int STYLE_SOLID = 0;
        protected const int STYLE_DASH = 1;
        protected const int STYLE_DOT = 2;
        protected const int STYLE_DASHDOT = 3;
        protected const int STYLE_DASHDOTDOT = 4;

        /// <summary>
        /// The buffer, plot and indicator setters and getters below all act on this one instance.
        /// </summary>
        internal readonly GostergeCekirdek Core = new GostergeCekirdek(5);

        /// <summary>
        /// Empty by default. The _Ozellik call below passes a name and value pair to Core.Ozellik.
        /// </summary>
        public virtual void _Ozellikler()
        {
        }

        protected void _Ozellik(string ad, string deger) => Core.Ozellik(ad, deger);

        /// <summary>
        /// Both OnCalculate defaults return INT_MIN, a value no valid bar count can take.
        /// </summary>
        public virtual int OnCalculate(int rates_total, int prev_calculated, MqlArray<long> time, MqlArray<double> open, MqlArray<double> high, MqlArray<double> low, MqlArray<double> close, MqlArray<long> tick_volume, MqlArray<long> volume, MqlArray<int> spread)
            => INT_MIN;

        public virtual int OnCalculate(int rates_total, int prev_calculated, int begin, MqlArray<double> price)
            => INT_MIN;

        /// <summary>
        /// Without a type argument the buffer is bound with type 0, the value of INDICATOR_DATA.
        /// </summary>
        protected bool SetIndexBuffer(int index, MqlArray<double> buffer) => Core.TamponBagla(index, buffer, 0);
        protected bool SetIndexBuffer(int index, MqlArray<double> buffer, int type) => Core.TamponBagla(index, buffer, type);

        /// <summary>
        /// A modifier of -1 is passed when none is given, and the bool overload stores true as 1
        /// and false as 0.
        /// </summary>
        protected bool PlotIndexSetInteger(int plot, int prop, int value) => Core.CizimTam(plot, prop, -1, value);
        protected bool PlotIndexSetInteger(int plot, int prop, bool value) => Core.CizimTam(plot, prop, -1, value ? 1 : 0);
        protected bool PlotIndexSetInteger(int plot, int prop, int modifier, int value) => Core.CizimTam(plot, prop, modifier, value);

        /// <summary>
        /// Only the empty value is stored. Any other property returns false and changes nothing.
        /// </summary>
        protected bool PlotIndexSetDouble(int plot, int prop, double value)
        {
            if (prop != PLOT_EMPTY_VALUE) return false;
            Core.Cizim(plot).EmptyValue = value;
            return true;
        }

        /// <summary>
        /// Only the plot label is stored. Any other property returns false.
        /// </summary>
        protected bool PlotIndexSetString(int plot, int prop, string value)
        {
            if (prop != PLOT_LABEL) return false;
            Core.Cizim(plot).Etiket = value;
            return true;
        }

        protected int PlotIndexGetInteger(int plot, int prop) => Core.CizimOku(plot, prop);

        /// <summary>
        /// A line-color query with a modifier inside the Renkler array returns that entry. Every
        /// other case, including a missing array or a modifier out of range, falls back to
        /// Core.CizimOku.
        /// </summary>
        protected int PlotIndexGetInteger(int plot, int prop, int modifier)
        {
            var cizim = Core.Cizim(plot);
            if (prop == PLOT_LINE_COLOR && cizim.Renkler != null && modifier >= 0 && modifier < cizim.Renkler.Length)
                return cizim.Renkler[modifier];
            return Core.CizimOku(plot, prop);
        }

        /// <summary>
        /// The overloads without a modifier pass -1 to Core.GostergeTam, as the plot setters do.
        /// </summary>
        protected bool IndicatorSetInteger(int prop, int value) => Core.GostergeTam(prop, -1, value);
        protected bool IndicatorSetInteger(int prop, int modifier, int value) => Core.GostergeTam(prop, modifier, value);
        protected bool IndicatorSetDouble(int prop, double value) => Core.GostergeTam(prop, -1, value);
        protected bool IndicatorSetDouble(int prop, int modifier, double value) => Core.GostergeTam(prop, modifier, value);

        protected bool IndicatorSetString(int prop, string value)
        {
            if (prop != INDICATOR_SHORTNAME) return false;
            Core.KisaAd = value;
            return true;
        }

        /// <summary>
        /// For level text, the modifier is passed to Core as the level number. Other properties
        /// drop the modifier and go to the two-argument form, which stores only the short name.
        /// </summary>
        protected bool IndicatorSetString(int prop, int modifier, string value)
        {
            if (prop == INDICATOR_LEVELTEXT)
            {
                Core.SeviyeMetniYaz(modifier, value);
                return true;
            }
            return IndicatorSetString(prop, value);
        }

        /// <summary>
        /// Returns 1 when Core.AltPencere is set and 0 otherwise. The chart id and short name are
        /// not read.
        /// </summary>
        protected int ChartWindowFind() => Core.AltPencere ? 1 : 0;
        protected int ChartWindowFind(long chart, string kisaAd) => ChartWindowFind();

        /// <summary>
        /// Averages the period values ending at position. With period 3 and position 4, it returns
        /// (p[4]+p[3]+p[2])/3. It returns 0 when fewer than period values lie at or before
        /// position, or when period is not positive.
        /// </summary>
        protected static double SimpleMA(int position, int period, MqlArray<double> price)
        {
            if (period <= 0 || position - period + 1 < 0) return 0;
            double toplam = 0;
            for (int i = 0; i < period; i++)
                toplam += price[position - i];
            return toplam / period;
        }

        /// <summary>
        /// Weight k = 2/(1+period), so period 9 gives 0.2, mixing 20% of the current price with 80%
        /// of prev_value. Position 0 returns price[0] and ignores prev_value.
        /// </summary>
        protected static double ExponentialMA(int position, int period, double prev_value, MqlArray<double> price)
        {
            if (period <= 0) return 0;
            if (position == 0) return price[0];
            double k = 2.0 / (1.0 + period);
            return price[position] * k + prev_value * (1.0 - k);
        }

        /// <summary>
        /// Seeds with the simple average at position period-1 and returns 0 before it. After that,
        /// with period 4, prev 10 and price 14, it gives (10×3+14)/4 = 11.
        /// </summary>
        protected static double SmoothedMA(int position, int period, double prev_value, MqlArray<double> price)
        {
            if (period <= 0) return 0;
            if (position == period - 1) return SimpleMA(position, period, price);
            if (position < period - 1) return 0;
            return (prev_value * (period - 1) + price[position]) / period;
        }

        /// <summary>
        /// Weights run from period down to 1, the newest value heaviest. Period 3 gives
        /// (3p[pos]+2p[pos-1]+p[pos-2])/6. Too few values, or a non-positive period, gives 0.
        /// </summary>
        protected static double LinearWeightedMA(int position, int period, MqlArray<double> price)
        {
            if (period <= 0 || position - period + 1 < 0) return 0;
            double toplam = 0, agirlikToplam = 0;
            for (int i = 0; i < period; i++)
            {
                double agirlik = period - i;
                toplam += price[position - i] * agirlik;
                agirlikToplam += agirlik;
            }
            return toplam / agirlikToplam;
        }

        /// <summary>
        /// Period 1 or less, or fewer than period values after begin, returns 0 and writes nothing.
        /// Otherwise the result is rates_total, which a later call passes back as prev_calculated.
        /// </summary>
        protected static int SimpleMAOnBuffer(int rates_total, int prev_calculated, int begin, int period, MqlArray<double> price, MqlArray<double> buffer)
        {
            if (period <= 1 || rates_total - begin < period) return 0;
            int baslangic;
            // On the first run, indices below begin+period-1 are zeroed and the seed is the mean
            // of price[begin..begin+period-1]. With begin 0 and period 3, buffer[2]=(p0+p1+p2)/3.
            if (prev_calculated == 0)
            {
                baslangic = period + begin;
                for (int i = 0; i < baslangic - 1; i++)
                    buffer[i] = 0;
                double toplam = 0;
                for (int i = begin; i < baslangic; i++)
                    toplam += price[i];
                buffer[baslangic - 1] = toplam / period;
            }
            else
            {
                // A later run restarts one bar back and recomputes the last bar from before. This
                // relies on buffer[prev_calculated-2] still holding the earlier result.
                baslangic = prev_calculated - 1;
            }
            // Running sum: add the newest price and drop the one period back. With period 3,
            // buffer[3]=buffer[2]+(p3-p0)/3.
            for (int i = baslangic; i < rates_total; i++)
                buffer[i] = buffer[i - 1] + (price[i] - price[i - period]) / period;
            return rates_total;
        }

        /// <summary>
        /// The guards and the return value match SimpleMAOnBuffer. k follows the same formula as
        /// ExponentialMA, so period 3 gives 0.5.
        /// </summary>
        protected static int ExponentialMAOnBuffer(int rates_total, int prev_calculated, int begin, int period, MqlArray<double> price, MqlArray<double> buffer)
        {
            if (period <= 1 || rates_total - begin < period) return 0;
            double k = 2.0 / (1.0 + period);
            int baslangic;
            // Unlike the simple version, warm-up bars are filled, not zeroed. The series starts at
            // price[begin] and is smoothed forward, and only indices below begin are set to 0.
            if (prev_calculated == 0)
            {
                baslangic = period + begin;
                for (int i = 0; i < begin; i++)
                    buffer[i] = 0;
                buffer[begin] = price[begin];
                for (int i = begin + 1; i < baslangic; i++)
                    buffer[i] = price[i] * k + buffer[i - 1] * (1.0 - k);
            }
            else
            {
                // Restarting at prev_calculated-1 needs the value one slot earlier from the
                // previous run.
                baslangic = prev_calculated - 1;
            }
            for (int i = baslangic; i < rates_total; i++)
                buffer[i] = price[i] * k + buffer[i - 1] * (1.0 - k);
            return rates_total;
        }

        /// <summary>
        /// Same seeding as SimpleMAOnBuffer. After the seed, each value is
        /// (previous×(period-1)+price)/period.
        /// </summary>
        protected static int SmoothedMAOnBuffer(int rates_total, int prev_calculated, int begin, int period, MqlArray<double> price, MqlArray<double> buffer)
        {
            if (period <= 1 || rates_total - begin < period) return 0;
            int baslangic;
            if (prev_calculated == 0)
            {
                baslangic = period + begin;
                for (int i = 0; i < baslangic - 1; i++)
                    buffer[i] = 0;
                double toplam = 0;
                for (int i = begin; i < baslangic; i++)
                    toplam += price[i];
                buffer[baslangic - 1] = toplam / period;
            }
            else
            {
                baslangic = prev_calculated - 1;
            }
            // With period 4, a previous value of 10 and a price of 14, this writes (30+14)/4 = 11.
            for (int i = baslangic; i < rates_total; i++)
                buffer[i] = (buffer[i - 1] * (period - 1) + price[i]) / period;
            return rates_total;
        }

        /// <summary>
        /// Each value is computed from scratch by LinearWeightedMA, which reads the period prices
        /// ending at i and does not look at begin. Each bar therefore costs period multiplications
        /// instead of a rolling update.
        /// </summary>
        protected static int LinearWeightedMAOnBuffer(int rates_total, int prev_calculated, int begin, int period, MqlArray<double> price, MqlArray<double> buffer)
        {
            if (period <= 1 || rates_total - begin < period) return 0;
            // On a first run the loop starts at the first full window: begin 2 and period 4 give
            // index 5. Later runs start at prev_calculated-1.
            int baslangic = prev_calculated == 0 ? period + begin - 1 : prev_calculated - 1;
            if (prev_calculated == 0)
            {
                // On a first run every slot before the first full window is set to 0.
                for (int i = 0; i < baslangic; i++)
                    buffer[i] = 0;
            }
            for (int i = baslangic; i < rates_total; i++)
                buffer[i] = LinearWeightedMA(i, period, price);
            return rates_total;
        }
    }
}
