/*
 * Gives an expert its view of symbol, account and price data and sends its trading, logging and
 * timer calls out through KumEaGeri. Apply merges a KumEaVeri update: it replaces symbol and
 * account when they are sent, splices candles in from StartIndex, rebuilds the Bar array while
 * reusing the unchanged prefix, and empties the indicator cache. Indicator computes buffers over
 * Candles through IndicatorCatalog and caches every buffer it gets. The Bars and Indicator results
 * reflect only the data from the last successful Apply.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Security.Policy;
using System.Windows.Forms;
using ZalvaRa.Ea;
using ZalvaRa.Terminal;

namespace Hosting
{
    internal sealed class ExpertHost : IExpertHost
    {
        private readonly KumEaGeri callbacks;
        public ExpertHost(KumEaGeri kb) { callbacks = kb; }

        /// <summary>
        /// Placeholder symbol with five digits and an H1 timeframe, used until an update supplies a
        /// symbol.
        /// </summary>
        public SembolAnlik Symbol = new SembolAnlik
            { Kod = "", Ad = "", Tf = "H1", Fp = 5 };
        public HesapAnlik Account = new HesapAnlik();
        public bool TradingEnabled;

        public Bar[] Rates = new Bar[0];
        public readonly List<Candle> Candles = new List<Candle>();

        /// <summary>
        /// Keyed by the indicator's parameters plus a buffer index; cleared on every Apply that
        /// carries candles.
        /// </summary>
        private readonly Dictionary<string, double[]> indicatorCache = new Dictionary<string, double[]>();

        /// <summary>
        /// Invariant culture keeps keys identical whatever the locale, so 2.5 never turns into
        /// "2,5".
        /// </summary>
        private static string FormatInvariant(double value)
        { return value.ToString(System.Globalization.CultureInfo.InvariantCulture); }

        /// <summary>
        /// Candle Ts and Symbol.Zaman are read as milliseconds from this UTC epoch.
        /// </summary>
        private static readonly DateTime Epoch =
            new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public bool Apply(KumEaVeri data)
        {
            if (data.Symbol != null) Symbol = data.Symbol;
            if (data.Hesap != null) Account = data.Hesap;
            TradingEnabled = data.IslemIzni;
            // Without candles only symbol, account and trading flag change; Rates and the
            // indicator cache are left as they were.
            if (data.Candles == null) return true;

            List<Candle> candles = Candles;
            int start;
            // A reset flag or StartIndex 0 replaces the whole candle list.
            if (data.Sifirla || data.StartIndex == 0)
            { candles.Clear(); start = 0; }
            else
            {
                // An update that starts past the end would leave a gap, so it is refused with the
                // list unchanged.
                if (data.StartIndex > candles.Count) return false;
                // Drops the tail being resent; with 100 candles and StartIndex 98, two are
                // removed, three new ones give 101, and BarCount must then be 101.
                candles.RemoveRange(data.StartIndex, candles.Count - data.StartIndex);
                start = data.StartIndex;
            }
            candles.AddRange(data.Candles);
            // On a mismatch the list is emptied, so every later update with StartIndex above 0
            // fails the check above until a full reload arrives.
            if (candles.Count != data.BarCount) { candles.Clear(); return false; }

            // Bar dizisini yeniden inşa et; değişmeyen baştaki
            // Bar örneklerini yeniden kullan.
            int count = candles.Count;
            Bar[] bars = Rates;
            // When the length is unchanged the existing array is overwritten in place, so an array
            // obtained earlier from Bars sees the new values.
            if (bars.Length != count)
            {
                Bar[] resized = new Bar[count];
                // Copies only bars before start; going from 100 to 101 bars with start 98 keeps 98
                // and rebuilds indices 98 to 100.
                Array.Copy(bars, resized, Math.Min(bars.Length, start));
                bars = resized; Rates = bars;
            }
            for (int i = start; i < count; i++)
            {
                Candle candle = candles[i];
                bars[i] = new Bar
                {
                    Time = Epoch.AddMilliseconds(candle.Ts),
                    Open = candle.O, High = candle.H, Low = candle.L, Close = candle.C,
                    Volume = candle.V
                };
            }
            // Gösterge önbelleği önceki mum kuyruğuna ait, bayat.
            indicatorCache.Clear();
            return true;
        }

        // ---- expert için sembol erişicileri
        public string SymbolName { get { return Symbol.Ad; } }
        public string SymbolLabel { get { return Symbol.Ad; } }
        string IExpertHost.Symbol { get { return Symbol.Ad; } }
        public string Period { get { return Symbol.Tf; } }
        public int Digits { get { return Symbol.Fp; } }
        public double Bid { get { return Symbol.Bid; } }
        public double Ask { get { return Symbol.Ask; } }
        public double ContractSize { get { return Symbol.Cs; } }
        public double MinVolume { get { return Symbol.MinLot; } }
        public double MaxVolume { get { return Symbol.MaxLot; } }
        public DateTime LastTick
        {
            // A time of zero or below counts as no tick yet and falls back to the current UTC
            // time.
            get { return Symbol.Zaman <= 0 ? DateTime.UtcNow : Epoch.AddMilliseconds(Symbol.Zaman); }
        }
        public Bar[] Bars { get { return Rates; } }

        public double[] Indicator(string name, int[] periods, double[] values, string method, string price, int buffer)
        {
            // The key leaves out the buffer index, so it names the whole calculation; for example
            // "RSI|14,0,0,0||m|p" covers every buffer of that run.
            string key = name + "|" + string.Join(",", periods) + "|" + string.Join(",", System.Linq.Enumerable.Select(values, v => FormatInvariant(v))) + "|" + method + "|" + price;
            double[] cached;
            // A hit returns the cached array instance itself.
            if (indicatorCache.TryGetValue(key + "|" + buffer, out cached)) return cached;

            // periods must hold at least four entries; the fourth becomes the shift.
            ZalvaRa.Terminal.GostergeAyar settings = new ZalvaRa.Terminal.GostergeAyar
            { Tur = name, Periyot = periods[0], Periyot2 = periods[1], Periyot3 = periods[2],
              Kaydirma = periods[3], Yontem = method, Fiyat = price };
            // values is optional, and only as many of the three extra settings as are supplied get
            // set.
            if (values.Length > 0) settings.Sapma = values[0];
            if (values.Length > 1) settings.Adim = values[1];
            if (values.Length > 2) settings.Maks = values[2];

            List<double[]> buffers = Charting.IndicatorCatalog.Calculate(Candles, settings);
            // Every buffer is stored, so a later call for another buffer with the same parameters
            // is served from the cache.
            for (int i = 0; i < buffers.Count; i++) indicatorCache[key + "|" + i] = buffers[i];

            // A buffer index past the end gives an empty array; no key exists for it, so each such
            // request runs the calculation again.
            return buffer >= buffers.Count ? new double[0] : buffers[buffer];
        }
        public double Balance { get { return Account.Bakiye; } }
        public double Equity { get { return Account.Varlik; } }
        public double Margin { get { return Account.Marj; } }
        public double FreeMargin { get { return Account.Serbest; } }
        public string Currency { get { return Account.ParaBirimi; } }
        public string Login { get { return Account.Login; } }

        /// <summary>
        /// Null lists come back as new empty arrays, so experts can iterate without null checks.
        /// </summary>
        public Position[] Positions { get { return Account.Pozisyonlar ?? new Position[0]; } }
        public Order[] Orders { get { return Account.Emirler ?? new Order[0]; } }
        public bool TradeAllowed { get { return TradingEnabled; } }

        /// <summary>
        /// Outbound calls go to KumEaGeri, which runs the outer host's method under an unrestricted
        /// assert.
        /// </summary>
        public TradeResult Trade(string yol, string metod,
            Dictionary<string, object> govde, long magic, string yorum)
        { return callbacks.Trade(yol, metod, govde, magic, yorum); }
        public Deal[] History(DateTime from, DateTime to)
        { return callbacks.History(from, to); }
        public double MarginRequired(string s, bool buy, double v, double p)
        { return callbacks.MarginRequired(s, buy, v, p); }
        public double MarginIncrease(string s, bool buy, double v, double p)
        { return callbacks.MarginIncrease(s, buy, v, p); }
        public double SymbolBid(string s) { return callbacks.SymbolBid(s); }
        public double SymbolAsk(string s) { return callbacks.SymbolAsk(s); }
        public void Log(string m, string t) { callbacks.Log(m, t); }
        public void SetComment(string m) { callbacks.SetComment(m); }
        public void SetTimer(int ms) { callbacks.SetTimer(ms); }
        public void Remove() { callbacks.Remove(); }
    }
}
