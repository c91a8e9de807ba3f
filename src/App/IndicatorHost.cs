/*
 * Gives an indicator running in the sandbox the expert host interface over one symbol's data.
 * Symbol properties and Bars read straight from the public fields the runner sets. Indicator
 * computes built-in indicators through Charting.IndicatorCatalog and memoises each output buffer,
 * and Log forwards entries to IndicatorCache under Prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalvaRa.Ea;
using ZalvaRa.Terminal;

namespace App
{
    /// <summary>
    /// The host an indicator runs against in the sandbox: the runner fills Symbol, Candles and
    /// BarData. Built-in indicators are calculated here; indicators cannot trade, so trading,
    /// account and history calls answer empty, and timers, comments and removal do nothing.
    /// </summary>
    internal sealed class IndicatorHost : IExpertHost
    {
        /// <summary>The indicator's name; log entries are filed under it.</summary>
        public string Prefix = "";
        /// <summary>
        /// Starts with empty strings, so name and period reads return "" rather than null until the
        /// runner assigns a real symbol.
        /// </summary>
        public SembolAnlik Symbol = new SembolAnlik { Kod = "", Ad = "", Tf = "" };
        public readonly List<Candle> Candles = new List<Candle>();
        public Bar[] BarData = new Bar[0];

        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// Keyed by the indicator settings text followed by "|" and a buffer index. It holds every
        /// buffer that a calculation returned.
        /// </summary>
        private readonly Dictionary<string, double[]> onbellek = new Dictionary<string, double[]>();

        /// <summary>Drops cached built-in indicator values; called when the bars change.</summary>
        public void ClearCache() { onbellek.Clear(); }

        public void Log(string mesaj, string tur) { IndicatorCache.AddLogEntry(Prefix, mesaj, tur); }

        /// <summary>
        /// This member is implemented explicitly so that the interface's string Symbol can coexist
        /// with the public Symbol field; read through the interface, it yields the symbol's Ad.
        /// </summary>
        string IExpertHost.Symbol { get { return Symbol.Ad; } }
        public string SymbolName { get { return Symbol.Ad; } }
        public string Period { get { return Symbol.Tf; } }
        public int Digits { get { return Symbol.Fp; } }
        public double Bid { get { return Symbol.Bid; } }
        public double Ask { get { return Symbol.Ask; } }
        public double ContractSize { get { return Symbol.Cs; } }
        public double MinVolume { get { return Symbol.MinLot; } }
        public double MaxVolume { get { return Symbol.MaxLot; } }
        /// <summary>
        /// Zaman is milliseconds since the Unix epoch in UTC, so 86400000 gives one day past the
        /// epoch. A value of zero or less falls back to the current UTC time.
        /// </summary>
        public DateTime LastTick { get { return Symbol.Zaman <= 0 ? DateTime.UtcNow : Epoch.AddMilliseconds(Symbol.Zaman); } }
        public Bar[] Bars { get { return BarData; } }
        public double Balance { get { return 0; } }
        public double Equity { get { return 0; } }
        public double Margin { get { return 0; } }
        public double FreeMargin { get { return 0; } }
        public string Currency { get { return ""; } }
        public string Login { get { return ""; } }
        public Position[] Positions { get { return new Position[0]; } }
        public Order[] Orders { get { return new Order[0]; } }
        public bool TradeAllowed { get { return false; } }

        /// <summary>
        /// Calculates a built-in indicator over Candles; every buffer is cached until ClearCache.
        /// periods holds period 1 to 3 and the shift.
        /// </summary>
        public double[] Indicator(string kod, int[] periods, double[] values, string yontem, string fiyat, int tampon)
        {
            // Doubles are written as round-trip "R" text in invariant culture, so distinct values
            // never share a key. For example, periods {14,0,0,0} and values {2.5} give
            // "…|14,0,0,0|2.5|…".
            string anahtar = kod + "|" + string.Join(",", periods) + "|" + string.Join(",", values.Select(v => v.ToString("R", System.Globalization.CultureInfo.InvariantCulture))) + "|" + yontem + "|" + fiyat;
            double[] sonuc;
            if (onbellek.TryGetValue(anahtar + "|" + tampon, out sonuc)) return sonuc;
            // periods must hold at least four entries (three periods and the shift). values may
            // hold zero to three, and any beyond the third are ignored.
            var ayar = new GostergeAyar { Tur = kod, Periyot = periods[0], Periyot2 = periods[1], Periyot3 = periods[2], Kaydirma = periods[3], Yontem = yontem, Fiyat = fiyat };
            if (values.Length > 0) ayar.Sapma = values[0];
            if (values.Length > 1) ayar.Adim = values[1];
            if (values.Length > 2) ayar.Maks = values[2];
            List<double[]> tamponlar = Charting.IndicatorCatalog.Calculate(Candles, ayar);
            // Every buffer is cached, so a later request for another buffer with the same settings
            // needs no recalculation. A buffer index past the end returns an empty array that is
            // not cached, so such a request recalculates on every call.
            for (int i = 0; i < tamponlar.Count; i++) onbellek[anahtar + "|" + i] = tamponlar[i];
            return tampon < tamponlar.Count ? tamponlar[tampon] : new double[0];
        }

        public TradeResult Trade(string yol, string metod, Dictionary<string, object> govde, long magic, string comment)
        { return new TradeResult { Ok = false, Retcode = 10017, Message = "trading is not allowed from an indicator" }; }
        public Deal[] History(DateTime from, DateTime to) { return new Deal[0]; }
        public double MarginRequired(string symbol, bool buy, double volume, double price) { return 0; }
        public double MarginIncrease(string symbol, bool buy, double volume, double price) { return 0; }
        /// <summary>
        /// Only the host's own symbol, matched by Ad or Kod, has a price; any other name gives 0.
        /// </summary>
        public double SymbolBid(string symbol) { return symbol == Symbol.Ad || symbol == Symbol.Kod ? Symbol.Bid : 0; }
        public double SymbolAsk(string symbol) { return symbol == Symbol.Ad || symbol == Symbol.Kod ? Symbol.Ask : 0; }
        public void SetComment(string metin) { }
        public void SetTimer(int ms) { }
        public void Remove() { }
    }
}
