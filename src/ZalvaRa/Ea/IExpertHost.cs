/*
 * Declares the shared types an expert advisor in ZalvaRa.Ea works with: price structs, a
 * non-generic array contract, chart and indicator enums, and IExpertHost, the only route shown
 * here for indicators, trading, history, margin, logging and symbol and account state. Nothing
 * here has behaviour, so every result comes from whichever class implements IExpertHost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ZalvaRa.Ea
{
    /// <summary>
    /// Copies come back as object and items as a non-generic IEnumerable, so callers can treat
    /// arrays of any element type the same way.
    /// </summary>
    public interface IMqlDizi
    {
        object KopyaNesne();
        System.Collections.IEnumerable Ogeler();
    }

    /// <summary>
    /// Time is a long here, while Bar uses DateTime, so moving data between the two needs an
    /// explicit conversion.
    /// </summary>
    public struct MqlRates
    {
        public long time;
        public double open;
        public double high;
        public double low;
        public double close;
        public long tick_volume;
        public long real_volume;
        public int spread;
    }

    /// <summary>
    /// Bar has one Volume field and no spread, so converting from MqlRates drops either tick_volume
    /// or real_volume, and always drops spread.
    /// </summary>
    [Serializable]
    public struct Bar
    {
        public DateTime Time;
        public double Open;
        public double High;
        public double Low;
        public double Close;
        public long Volume;
    }
}

namespace ZalvaRa.Ea
{
    public interface IExpertHost
    {
        /// <summary>
        /// Method and price are passed as strings, not as the MaMethod and AppliedPrice enums
        /// below.
        /// </summary>
        double[] Indicator(string kod, int[] tamsayi, double[] ondalik,
            string yontem, string fiyat, int tampon);

        /// <summary>
        /// The request body is a loose string-to-object map, so key names and value types are
        /// checked only by the implementation.
        /// </summary>
        TradeResult Trade(string yol, string metod,
            Dictionary<string, object> govde, long magic, string comment);

        Deal[] History(DateTime from, DateTime to);

        double MarginRequired(string symbol, bool buy, double volume, double price);

        double MarginIncrease(string symbol, bool buy, double volume, double price);

        double SymbolBid(string symbol);

        double SymbolAsk(string symbol);

        void Log(string mesaj, string tur);

        void SetComment(string metin);

        void SetTimer(int ms);

        void Remove();

        /// <summary>Sembolün görünen adı.</summary>
        string Symbol { get; }
        string SymbolName { get; }
        /// <summary>Zaman dilimi metni (H1, M15...).</summary>
        string Period { get; }
        int Digits { get; }
        double Bid { get; }
        double Ask { get; }
        double ContractSize { get; }
        double MinVolume { get; }
        double MaxVolume { get; }
        /// <summary>Son fiyatın sunucu zamanı (UTC).</summary>
        DateTime LastTick { get; }
        /// <summary>En eskiden en yeniye çubuklar.</summary>
        Bar[] Bars { get; }
        double Balance { get; }
        double Equity { get; }
        double Margin { get; }
        double FreeMargin { get; }
        string Currency { get; }
        string Login { get; }
        Position[] Positions { get; }
        Order[] Orders { get; }
        bool TradeAllowed { get; }
    }

    public struct MqlTick
    {
        public long time;
        public double bid;
        public double ask;
        public double last;
        public long volume;
    }

    public enum MaMethod
    {
        /// <summary>
        /// Explicit values fix each member's integer, so casting to int gives the same number
        /// whatever order the members are in.
        /// </summary>
        Sma = 0,
        Ema = 1,
        Smma = 2,
        Lwma = 3,
    }


    public enum AppliedPrice
    {
        Close = 0,
        Open = 1,
        High = 2,
        Low = 3,
        Median = 4,
        Typical = 5,
        Weighted = 6,
    }


    public enum LineStyle
    {
        Solid = 0,
        Dash = 1,
        Dot = 2,
        DashDot = 3,
        DashDotDot = 4,
    }


    /// <summary>
    /// There are no members for 6 and 8, so casting either number gives an unnamed DrawType value.
    /// </summary>
    public enum DrawType
    {
        None = 0,
        Line = 1,
        Section = 2,
        Histogram = 3,
        Histogram2 = 4,
        Arrow = 5,
        Filling = 7,
        Candles = 9,
    }
}
