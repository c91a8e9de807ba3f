using System;
using System.Globalization;
using S = Resources.StringTable;

/// <summary>
/// MQL5 EA'ları C#'a taşıma taban sınıfı — komutlar `ExpertBase` elemanlarının ÖZGÜN MQL adlarıyla.
/// Alım–satım, pozisyon/emir, sembol bilgisi, geçmiş, hesap, göstergeler,
/// global değişkenler ve yardımcı fonksiyonların tamamı burada `Expert`'te.
/// </summary>
namespace ZalvaRa.Ea
{
    // ---------------- MQL5 global niteliklerinin C# karşılıkları (EA bunları alan/sınıf üzerinde [Input]/[ExpertInfo]/[EaMain] ile işaretler) ----------------
    [AttributeUsage(AttributeTargets.Field)] public class InputAttribute : Attribute
    {
        /// <summary>
        /// The attribute only carries Name, Default and Options. Reading and applying them happens
        /// elsewhere.
        /// </summary>
        public string Name; public string Default; public string Options;
        public InputAttribute() { }
        public InputAttribute(string name) { Name = name; }
    }
    [AttributeUsage(AttributeTargets.Class)] public class ExpertInfoAttribute : Attribute
    {
        public string Description; public string Author; public string Version;
    }
    [AttributeUsage(AttributeTargets.Class)] public class EaMainAttribute : Attribute { }

    // ---------------- Tipler ----------------
    /// <summary>Açık pozisyon.</summary>
    [Serializable]
    public sealed class Position
    {
        public string Id;            // borsa kimliği
        public string Ticket;        // gösterilen numara
        public string Symbol;
        public long Magic;
        public PositionType Type;
        public double Volume;
        public double PriceOpen;
        public double PriceCurrent;
        public double StopLoss;
        public double TakeProfit;
        /// <summary>
        /// Defaults to an empty string so callers can concatenate or test Length without a null
        /// check.
        /// </summary>
        public string Comment = "";
        public double Profit;
        public double Swap;
        public double Commission;
        public DateTime Time;
        /// <summary>
        /// Uses invariant culture with at most two decimals, e.g. volume 0.5 prints "0.5" and 1.234
        /// prints "1.23".
        /// </summary>
        public override string ToString() => "#" + Ticket + " " + (Type == PositionType.Buy ? "buy" : "sell")
            + " " + Volume.ToString("0.##", CultureInfo.InvariantCulture) + " " + Symbol;
    }

    /// <summary>Bekleyen emir — MQL5'teki order_* ailesinin hali.</summary>
    [Serializable]
    public sealed class Order
    {
        public string Id;
        public string Symbol;
        public long Magic;
        public OrderType Type;
        public double Volume;
        public double Price;
        public double StopLimit;
        public double StopLoss;
        public double TakeProfit;
        public string Comment = "";
        public DateTime Time;
        public DateTime Expiration;
    }

    /// <summary>Alım–satım sonucu — MQL5'teki MqlTradeResult karşılığı (sade).</summary>
    [Serializable]
    public sealed class TradeResult
    {
        /// <summary>true = işlem başarılı; false = ret/hata.</summary>
        public bool Ok;
        /// <summary>MQL5 retcode eşdeğeri.</summary>
        public int Retcode;
        public string PositionId;     // yeni pozisyonun kimliği (open için)
        public string Ticket;         // gösterilen numara
        public string OrderId;        // yeni emrin kimliği (place için)
        public string Message = "";
        public string Code = "";
        public double Price;          // gerçekleşen fiyat (varsa)
        /// <summary>
        /// Code defaults to empty so the Length test cannot hit null. A null Ticket is simply left
        /// out of the "done" text.
        /// </summary>
        public override string ToString() => Ok ? "done" + (Ticket != null ? " #" + Ticket : "")
            : "failed [" + Retcode + (Code.Length > 0 ? " " + Code : "") + "] " + Message;
    }

    /// <summary>Geçmiş işlem kaydı — MQL5 history_deal_* ailesinin sade hali.</summary>
    [Serializable]
    public sealed class Deal
    {
        public string PositionId;
        public string Ticket;
        public string Symbol;
        public long Magic;
        public PositionType Type;
        public double Volume;
        public double PriceOpen;
        public double PriceClose;
        public double Profit;
        public double Swap;
        public double Commission;
        public DateTime TimeOpen;
        public DateTime TimeClose;
        public string Comment = "";
        public string Reason = "";
    }

    // ---------------- Taban ----------------
    /// <summary>
    /// MQL5-uyumlu komut katmanı. Tüm çağrılar EA'nın bağlı olduğu host üzerinden yürür.
    /// </summary>
    public abstract class Expert : ExpertBase
    {
        /// <summary>
        /// Sent with every trade request through T, together with TradeComment.
        /// </summary>
        public long Magic;

        public string TradeComment = "";

        /// <summary>
        /// Every member below reads live values from Host on each access. Nothing is cached here.
        /// </summary>
        private IExpertHost host => Host;

        // ================= SEMBOL / GÖSTERGE / GLOBAL —— MQL5 ÖZGÜN ADIYLA =================

        /// <summary><b>Symbol()</b> — grafiğin sembol adı ("BTC_USDT").</summary>
        public string Symbol => host.Symbol;

        /// <summary><b>SymbolInfoString(symbol, SYMBOL_DESCRIPTION)</b> karşılığı — sembolün adı.</summary>
        public string SymbolName => host.SymbolName;

        /// <summary><b>Period()</b> — grafiğin periyodu ("M1", "H1"…).</summary>
        public string Period => host.Period;

        /// <summary><b>Digits()</b> — fiyatın ondalık hanesi.</summary>
        public int Digits => host.Digits;

        /// <summary><b>_Point</b> — tipik bir fiyat artımı (1/10^digits).</summary>
        public double Point => Math.Pow(10, -host.Digits);

        /// <summary><b>SymbolInfoDouble(..., SYMBOL_BID)</b> — satış fiyatı.</summary>
        public double Bid => host.Bid;

        /// <summary><b>SYMBOL_ASK</b> — alış fiyatı.</summary>
        public double Ask => host.Ask;

        /// <summary><b>(Ask-Bid)/_Point</b> — spread (nokta). MQL5'te SymbolInfoInteger(SYMBOL_SPREAD) — burada türetildi.</summary>
        public double SpreadPoints => Math.Round((host.Ask - host.Bid) / Point);

        /// <summary><b>SYMBOL_TRADE_CONTRACT_SIZE</b>. 1 lot = contractSize adet.</summary>
        public double ContractSize => host.ContractSize;

        /// <summary><b>SYMBOL_VOLUME_MIN</b>.</summary>
        public double MinVolume => host.MinVolume;

        /// <summary><b>SYMBOL_VOLUME_MAX</b>.</summary>
        public double MaxVolume => host.MaxVolume;

        /// <summary><b>SYMBOL_VOLUME_STEP</b> — lot artımı; MinVolume 0 ile 0.01 arasındaysa o, değilse 0.01 döner.</summary>
        public double VolumeStep => host.MinVolume > 0 && host.MinVolume < 0.01 ? host.MinVolume : 0.01;

        /// <summary><b>SymbolInfoDouble(sym, SYMBOL_BID)</b>.</summary>
        public double SymbolBid(string symbol) => host.SymbolBid(symbol);

        /// <summary><b>SymbolInfoDouble(sym, SYMBOL_ASK)</b>.</summary>
        public double SymbolAsk(string symbol) => host.SymbolAsk(symbol);

        /// <summary><b>TimeCurrent()</b> — son tikin zamanı.</summary>
        public DateTime TimeCurrent() => host.LastTick;

        /// <summary><b>TimeLocal()</b> — yerel makine zamanı.</summary>
        public DateTime TimeLocal() => DateTime.Now;

        // ---------------- OHLCV ----------------

        /// <summary><b>Bars</b> — sembole gelmiş toplam mum sayısı (MQL5: iBars).</summary>
        public int Bars => host.Bars.Length;

        /// <summary>shift'e göre mum (0 = son mum); aralık dışındaysa ArgumentOutOfRangeException.</summary>
        private Bar Mum(int shift)
        {
            Bar[] dizi = host.Bars;
            // Shift counts back from the newest bar. With 100 bars, shift 0 reads index 99 and
            // shift 100 gives -1, which throws.
            int indeks = dizi.Length - 1 - shift;
            if (shift < 0 || indeks < 0)
                throw new ArgumentOutOfRangeException(nameof(shift), "shift " + shift + " / bars " + dizi.Length);
            return dizi[indeks];
        }

        /// <summary><b>Open(shift)</b> — mumun açılış fiyatı.</summary>
        public double Open(int shift) => Mum(shift).Open;

        /// <summary><b>High(shift)</b> — mumun en yüksek.</summary>
        public double High(int shift) => Mum(shift).High;

        /// <summary><b>Low(shift)</b> — mumun en düşük.</summary>
        public double Low(int shift) => Mum(shift).Low;

        /// <summary><b>Close(shift)</b> — mumun kapanış fiyatı.</summary>
        public double Close(int shift) => Mum(shift).Close;

        /// <summary><b>Volume(shift)</b> — mumun hacmi.</summary>
        public long Volume(int shift) => Mum(shift).Volume;

        /// <summary><b>Time(shift)</b> — mumun açılış zamanı.</summary>
        public DateTime Time(int shift) => Mum(shift).Time;

        /// <summary><b>CopyRates(count)</b> — son N mumun dizisi (eskiden yeniye).</summary>
        public Bar[] CopyRates(int count)
        {
            Bar[] hepsi = host.Bars;
            // A count larger than the bar total is clamped, so fewer bars may come back. A
            // negative count makes the array allocation fail.
            count = Math.Min(count, hepsi.Length);
            var kopya = new Bar[count];
            Array.Copy(hepsi, hepsi.Length - count, kopya, 0, count);
            return kopya;
        }

        /// <summary>Host'tan gösterge serisini alır; shift aralık dışındaysa NaN döner.</summary>
        private double IndicatorValue(string kod, int[] ti, double[] di, string yontem, string fiyat, int tampon, int shift)
        {
            double[] serisi = host.Indicator(kod, ti, di, yontem, fiyat, tampon);
            // Shift is turned into an index from the end. A negative shift yields an index past
            // the end, so it also returns NaN instead of throwing.
            int indeks = serisi.Length - 1 - shift;
            return indeks >= 0 && indeks < serisi.Length ? serisi[indeks] : double.NaN;
        }

        // ---------------- Gösterge yardımcıları ----------------
        private static string MaMethodName(MaMethod m) => m.ToString().ToLowerInvariant();
        /// <summary>
        /// The host receives enum names in lower case, e.g. AppliedPrice.Close becomes "close".
        /// </summary>
        private static string AppliedPriceName(AppliedPrice p) => p.ToString().ToLowerInvariant();

        /// <summary><b>iMA</b>(period, shift) — kapanış fiyatı üzerinden SMA.</summary>
        public double iMA(int period, int shift) => iMA(period, 0, MaMethod.Sma, AppliedPrice.Close, shift);

        /// <summary><b>iMA</b> — hareketli ortalama; yöntem ve fiyat küçük harfli adlarıyla iletilir. Tampon 0.</summary>
        public double iMA(int period, int maShift, MaMethod method, AppliedPrice price, int shift)
            => IndicatorValue("ma", new[] { period, 0, 0, maShift }, Array.Empty<double>(), MaMethodName(method), AppliedPriceName(price), 0, shift);

        /// <summary><b>iRSI</b>(period, shift) — kapanış fiyatı üzerinden RSI.</summary>
        public double iRSI(int period, int shift) => iRSI(period, AppliedPrice.Close, shift);

        /// <summary><b>iRSI</b>(period, price, shift) — RSI serisi.</summary>
        public double iRSI(int period, AppliedPrice price, int shift)
            => IndicatorValue("rsi", new[] { period, 0, 0, 0 }, Array.Empty<double>(), "sma", AppliedPriceName(price), 0, shift);

        /// <summary><b>iMACD</b>(fast, slow, signal, buffer, shift) — EMA tabanlı MACD, istenen tampon.</summary>
        public double iMACD(int fast, int slow, int signal, int buffer, int shift)
            => IndicatorValue("macd", new[] { fast, slow, signal, 0 }, Array.Empty<double>(), "ema", "close", buffer, shift);

        /// <summary><b>iBands</b>(period, deviation, buffer, shift) — Bollinger bantları.</summary>
        public double iBands(int period, double deviation, int buffer, int shift)
            => IndicatorValue("bb", new[] { period, 0, 0, 0 }, new[] { deviation }, "sma", "close", buffer, shift);

        /// <summary><b>iStochastic</b>(%K, %D, slowing, buffer, shift) — stokastik osilatör.</summary>
        public double iStochastic(int kPeriod, int dPeriod, int slowing, int buffer, int shift)
            => IndicatorValue("stoch", new[] { kPeriod, slowing, dPeriod, 0 }, Array.Empty<double>(), "sma", "close", buffer, shift);

        /// <summary><b>iATR</b> — Average True Range.</summary>
        public double iATR(int period, int shift)
            => IndicatorValue("atr", new[] { period, 0, 0, 0 }, Array.Empty<double>(), "sma", "close", 0, shift);

        /// <summary><b>iCCI</b> — Commodity Channel Index (tipik fiyat).</summary>
        public double iCCI(int period, int shift)
            => IndicatorValue("cci", new[] { period, 0, 0, 0 }, Array.Empty<double>(), "sma", "typical", 0, shift);

        /// <summary><b>iMomentum</b> — momentum.</summary>
        public double iMomentum(int period, int shift)
            => IndicatorValue("mom", new[] { period, 0, 0, 0 }, Array.Empty<double>(), "sma", "close", 0, shift);

        /// <summary><b>iWPR</b> — Williams' Percent Range (0..-100).</summary>
        public double iWPR(int period, int shift)
            => IndicatorValue("wpr", new[] { period, 0, 0, 0 }, Array.Empty<double>(), "sma", "close", 0, shift);

        /// <summary><b>iSAR</b> — Parabolic SAR(step, maximum).</summary>
        public double iSAR(double step, double maximum, int shift)
            => IndicatorValue("sar", new[] { 0, 0, 0, 0 }, new[] { 0.0, step, maximum }, "sma", "close", 0, shift);

        /// <summary><b>iAO</b> — Awesome Oscillator (medyan fiyat).</summary>
        public double iAO(int shift)
            => IndicatorValue("ao", new[] { 0, 0, 0, 0 }, Array.Empty<double>(), "sma", "median", 0, shift);

        // ================= ALIM–SATIM / POZİSYON / EMİR / HESAP —— MQL5 ÖZGÜN ADIYLA =================

        /// <summary>AccountInfoDouble(ACCOUNT_BALANCE).</summary>
        public double AccountBalance => host.Balance;
        /// <summary>AccountInfoDouble(ACCOUNT_EQUITY).</summary>
        public double AccountEquity => host.Equity;
        /// <summary>AccountInfoDouble(ACCOUNT_MARGIN).</summary>
        public double AccountMargin => host.Margin;
        /// <summary>AccountInfoDouble(ACCOUNT_MARGIN_FREE).</summary>
        public double AccountFreeMargin => host.FreeMargin;
        /// <summary>AccountInfoString(ACCOUNT_CURRENCY).</summary>
        public string AccountCurrency => host.Currency;
        /// <summary>AccountInfoInteger(ACCOUNT_LOGIN).</summary>
        public string AccountLogin => host.Login;

        /// <summary>PositionsTotal()/PositionGetSymbol/PositionGetInteger — açık pozisyon dizisi.</summary>
        public Position[] Positions => host.Positions;
        /// <summary>OrdersTotal()/OrderGetInteger — bekleyen emir dizisi.</summary>
        public Order[] Orders => host.Orders;

        /// <summary>OrdersTotal() — bekleyen emir sayısı.</summary>
        public int OrdersTotal() => host.Orders.Length;

        /// <summary>PositionsTotal() — açık pozisyon sayısı.</summary>
        public int PositionsTotal() => host.Positions.Length;

        /// <summary>PositionSelect(_Symbol) — bu sembol için tüm açık pozisyonlar.</summary>
        public Position[] PositionsBySymbol()
            => System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(host.Positions, delegate(Position p) { return p.Symbol == host.Symbol; }));

        /// <summary>
        /// Matches either the Id or the displayed Ticket, and returns the first hit or null.
        /// </summary>
        public Position PositionGet(string idOrTicket)
            => System.Linq.Enumerable.FirstOrDefault(host.Positions, delegate(Position p) { return p.Id == idOrTicket || p.Ticket == idOrTicket; });

        /// <summary>TerminalInfoInteger(TERMINAL_TRADE_ALLOWED) — işlem açık mı.</summary>
        public bool IsTradeAllowed() => host.TradeAllowed;

        /// <summary>HistorySelect(from,to) + history_deal_* — geçmiş işlem kayıtları [from,to].</summary>
        public Deal[] HistoryDeals(DateTime from, DateTime to) => host.History(from, to);

        /// <summary>OrderCalcMargin — lot/alış/satış başına gereken marjin.</summary>
        public double OrderCalcMargin(bool buy, double volume, double price)
            => host.MarginRequired(host.Symbol, buy, volume, price);

        // -------- işlem sonucu --------
        /// <summary>LastResult — son gönderilen alım–satım metodunun sonucu (MQL5'teki trade.ResultRetcode/ResultPrice).</summary>
        public TradeResult LastResult { get; private set; }

        /// <summary>İşlemi host'a iletir ve sonucu LastResult'a yazar.</summary>
        private TradeResult SendTrade(string yol, string metod, System.Collections.Generic.Dictionary<string, object> g)
        {
            // LastResult is overwritten on every call, whether the trade succeeds or fails.
            TradeResult sonuc = host.Trade(yol, metod, g, Magic, TradeComment);
            LastResult = sonuc;
            return sonuc;
        }

        private static System.Collections.Generic.Dictionary<string, object> Args(params object[] kv)
        {
            var d = new System.Collections.Generic.Dictionary<string, object>();
            // Arguments are read as key/value pairs. Pairs with a null value are dropped so the
            // key is not sent, and an odd trailing key is ignored.
            for (int i = 0; i + 1 < kv.Length; i += 2) if (kv[i + 1] != null) d[(string)kv[i]] = kv[i + 1];
            return d;
        }

        /// <summary><b>Buy(lot, sl, tp)</b> — bu sembol için piyasa alışı.</summary>
        public TradeResult Buy(double volume) => Buy(volume, 0, 0);
        /// <summary>
        /// Zero sl and tp are still sent, because D only drops null values.
        /// </summary>
        public TradeResult Buy(double volume, double sl, double tp) => PositionOpen(host.Symbol, PositionType.Buy, volume, sl, tp);

        /// <summary><b>Sell(lot, sl, tp)</b> — bu sembol için piyasa satışı.</summary>
        public TradeResult Sell(double volume) => Sell(volume, 0, 0);
        public TradeResult Sell(double volume, double sl, double tp) => PositionOpen(host.Symbol, PositionType.Sell, volume, sl, tp);

        /// <summary><b>PositionOpen(symbol, type, volume, sl, tp)</b> — pozisyon aç. MQL5'te trade.PositionOpen.</summary>
        public TradeResult PositionOpen(string symbol, PositionType type, double volume, double sl, double tp)
            => SendTrade(S.GetString1059(), "POST", Args(
                S.GetString386(), symbol, S.GetString654(), type == PositionType.Buy ? S.GetString651() : S.GetString650(),
                S.GetString353(), volume, S.GetString668(), sl, S.GetString669(), tp));

        /// <summary><b>PositionClose(id|ticket)</b> — pozisyonu tamamen kapat.</summary>
        public TradeResult PositionClose(string positionId)
            => SendTrade(S.GetString1066(), "POST", Args(S.GetString667(), Kimlik(positionId)));

        /// <summary><b>PositionClosePartial(id|ticket, volume)</b> — pozisyonu kısmi kapat.</summary>
        public TradeResult PositionClosePartial(string positionId, double volume)
            => SendTrade(S.GetString2488(), "POST", Args(S.GetString667(), Kimlik(positionId), S.GetString353(), volume));

        /// <summary><b>PositionModify(id|ticket, sl, tp)</b> — pozisyonun SL/TP'sini düzenle.</summary>
        public TradeResult PositionModify(string positionId, double sl, double tp)
            => SendTrade(S.GetString2489(), "POST", Args(S.GetString667(), Kimlik(positionId), S.GetString668(), sl, S.GetString669(), tp));

        /// <summary><b>PositionCloseAll(filter)</b> — filtreye uyan tüm pozisyonları kapat (filtre yoksa "all").</summary>
        public TradeResult PositionCloseAll(string filter)
            => SendTrade("/api/trade/close-all", "POST", Args("filter", filter ?? "all"));

        /// <summary><b>OrderPlace(type, volume, price, sl, tp)</b> — bu sembol için bekleyen emir ver (limit/stop).</summary>
        public TradeResult OrderPlace(OrderType type, double volume, double price, double sl, double tp)
            => OrderPlace(host.Symbol, type, volume, price, 0, sl, tp, DateTime.MinValue);

        /// <summary>Bekleyen emir ver; stop-limit türlerinde limit fiyatı, süre verilirse son geçerlilik zamanı da gönderilir.</summary>
        public TradeResult OrderPlace(string symbol, OrderType type, double volume, double price, double stopLimit, double sl, double tp, DateTime expiration)
        {
            bool tekrarPimli = type == OrderType.BuyStopLimit || type == OrderType.SellStopLimit;
            string tur = OrderTypeText(type);
            System.Collections.Generic.Dictionary<string, object> g = Args(
                S.GetString386(), symbol, S.GetString658(), tur,
                S.GetString353(), volume, S.GetString659(), price, S.GetString668(), sl, S.GetString669(), tp);
            // limitPrice is added only for the two stop-limit types. For all other types stopLimit
            // is not sent.
            if (tekrarPimli) g[S.GetString1243()] = stopLimit;
            // DateTime.MinValue means no expiration. Other values are sent as UTC Unix seconds,
            // and an Unspecified kind is treated as local time by ToUniversalTime.
            if (expiration > DateTime.MinValue) g[S.GetString1244()] = (long)(expiration.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds;
            return SendTrade(S.GetString2487(), "POST", g);
        }

        /// <summary>The server's text of an order type: the side word, then the kind: limit, stop or stop-limit.</summary>
        public static string OrderTypeText(OrderType type)
            => ((int)type % 2 == 0 ? S.GetString657() : S.GetString656()) + (type <= OrderType.SellLimit ? S.GetString1222() : type >= OrderType.BuyStopLimit ? S.GetString2486() : S.GetString1429());

        /// <summary>OrderModify(ticket, price, sl, tp) — bekleyen emri düzenle.</summary>
        public TradeResult OrderModify(string orderId, double price, double sl, double tp)
            => SendTrade(S.GetString671() + Uri.EscapeDataString(orderId), "PUT",
                 Args(S.GetString659(), price, S.GetString668(), sl, S.GetString669(), tp));

        /// <summary>OrderDelete(ticket) — bekleyen emri sil.</summary>
        public TradeResult OrderDelete(string orderId)
            => SendTrade(S.GetString671() + Uri.EscapeDataString(orderId), "DELETE", null);

        /// <summary>
        /// A ticket is translated to its position Id when an open position matches it. Otherwise
        /// the input is passed through unchanged.
        /// </summary>
        private string Kimlik(string idOrTicket) { Position p = PositionGet(idOrTicket); return p != null ? p.Id : idOrTicket; }

        // ================= GLOBAL DEĞİŞKENLER —— MQL5 ÖZGÜN ADIYLA =================

        /// <summary>GlobalVariableSet — değeri yazar, yazma zamanını döner.</summary>
        public DateTime GlobalVariableSet(string name, double value) => Fmt0Ms(GlobalDegiskenler.Ayarla(name, value));
        /// <summary>GlobalVariableGet — değeri döner (yoksa varsayılan).</summary>
        public double GlobalVariableGet(string name) { double v; GlobalDegiskenler.TryGet(name, out v); return v; }
        /// <summary>GlobalVariableGet (out) — değişken varsa true.</summary>
        public bool GlobalVariableGet(string name, out double value) { return GlobalDegiskenler.TryGet(name, out value); }

        /// <summary>GlobalVariableCheck — değişken var mı.</summary>
        public bool GlobalVariableCheck(string name) => GlobalDegiskenler.Var(name);
        /// <summary>GlobalVariableTime — son yazma zamanı.</summary>
        public DateTime GlobalVariableTime(string name) => Fmt0Ms(GlobalDegiskenler.Zaman(name));
        /// <summary>GlobalVariableDel — değişkeni sil.</summary>
        public bool GlobalVariableDel(string name) => GlobalDegiskenler.Remove(name);
        /// <summary>
        /// The handling of a null prefix is decided by HepsiniSil.
        /// </summary>
        public int GlobalVariablesDeleteAll(string prefix = null) => GlobalDegiskenler.HepsiniSil(prefix);

        /// <summary>GlobalVariablesTotal — değişken sayısı.</summary>
        public int GlobalVariablesTotal() => GlobalDegiskenler.Toplam;
        /// <summary>GlobalVariableName — sıradaki değişkenin adı.</summary>
        public string GlobalVariableName(int index) => GlobalDegiskenler.Isim(index);
        /// <summary>GlobalVariableTemp — geçici değişken oluştur.</summary>
        public bool GlobalVariableTemp(string name) => GlobalDegiskenler.Gecici(name);
        /// <summary>GlobalVariableSetOnCondition — mevcut değer checkValue'ya eşitse yeni değeri yazar.</summary>
        public bool GlobalVariableSetOnCondition(string name, double value, double checkValue) => GlobalDegiskenler.KosulluAyarla(name, value, checkValue);

        /// <summary>GlobalVariablesFlush — değişkenleri diske yazar.</summary>
        public void GlobalVariablesFlush() => GlobalDegiskenler.Diske();

        /// <summary>
        /// A stored time of zero or less becomes DateTime.MinValue, meaning no time. Positive
        /// values are Unix milliseconds read as UTC.
        /// </summary>
        private static DateTime Fmt0Ms(long ms)
            => ms <= 0 ? DateTime.MinValue : System.DateTimeOffset.FromUnixTimeMilliseconds(ms).UtcDateTime;

        // ---------------- log / yorum ----------------

        /// <summary><b>Print(...)</b> — bilgi log satırı (MQL5'teki Print).</summary>
        public void Print(params object[] args)
            => host.Log(string.Concat(System.Linq.Enumerable.Select(args, delegate(object o) { return Yaz(o); })), "bilgi");

        /// <summary><b>PrintFormat(format, ...)</b> — .NET {0} şablonuyla bilgi log satırı.</summary>
        public void PrintFormat(string format, params object[] args)
            => host.Log(string.Format(System.Globalization.CultureInfo.InvariantCulture, format, args), "bilgi");

        /// <summary><b>Alert(...)</b> — uyarı log satırı + uyarı sesi.</summary>
        public void Alert(params object[] args)
        {
            // The values are joined with no separator, so callers must supply their own spaces.
            host.Log(string.Concat(System.Linq.Enumerable.Select(args, delegate(object o) { return Yaz(o); })), "uyari");
            // A sound is played after the log line is written.
            if (App.MessageDialogs.SoundAvailable) System.Media.SystemSounds.Exclamation.Play();
        }

        /// <summary><b>Comment(...)</b> — grafikte sabit bilgi satırı.</summary>
        public void Comment(params object[] args)
            => host.SetComment(string.Concat(System.Linq.Enumerable.Select(args, delegate(object o) { return Yaz(o); })));

        // ---------------- olay/zaman yardımcıları ----------------

        /// <summary><b>EventSetTimer(saniye)</b> — periyodik OnTimer; saniye ≤ 0 ise false.</summary>
        public bool EventSetTimer(int seconds)
        {
            // A timer of zero or less is rejected here, because SetTimer(0) is what stops the
            // timer.
            if (seconds <= 0) return false;
            host.SetTimer(seconds * 1000);
            return true;
        }

        /// <summary><b>EventSetMillisecondTimer(ms)</b> — en az 10 ms'lik periyodik OnTimer.</summary>
        public bool EventSetMillisecondTimer(int ms)
        {
            if (ms <= 0) return false;
            // Requests under 10 ms are raised to 10, e.g. 3 becomes 10.
            host.SetTimer(Math.Max(10, ms));
            return true;
        }

        /// <summary>EventKillTimer — zamanlayıcıyı durdurur.</summary>
        public void EventKillTimer() => host.SetTimer(0);

        /// <summary>ExpertRemove — EA'yı kaldırır.</summary>
        public void ExpertRemove() => host.Remove();

        /// <summary>NormalizeDouble — 0..15 haneye, sıfırdan uzağa yuvarlar.</summary>
        public double NormalizeDouble(double v, int digits)
            => Math.Round(v, Math.Max(0, Math.Min(15, digits)), MidpointRounding.AwayFromZero);

        /// <summary>NormalizeDouble(v, Digits) — fiyatı sembolün hanesine yuvarlar.</summary>
        public double NormalizePrice(double v) => NormalizeDouble(v, Digits);

        /// <summary>Log için değeri sabit kültürle metne çevirir (sayı/tarih biçimli).</summary>
        private static string Yaz(object o)
        {
            // Invariant culture always gives '.' as the decimal point. Trailing zeros are dropped,
            // e.g. 1.50 prints "1.5", with up to 8 decimals.
            if (o is double d) return d.ToString("0.########", System.Globalization.CultureInfo.InvariantCulture);
            if (o is float f) return f.ToString("0.#####", System.Globalization.CultureInfo.InvariantCulture);
            if (o is DateTime t) return t.ToString("yyyy.MM.dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            // Convert.ToString with a null argument returns an empty string, so a null argument
            // adds nothing to the line.
            return System.Convert.ToString(o, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
