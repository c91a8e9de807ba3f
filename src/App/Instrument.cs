/*
 * Models tradable instruments that are filled from server dictionaries, and keeps their live quote
 * state. Instrument.LoadSettings maps the dictionary fields to settings, then UpdatePosition and
 * RecordPosition store the latest quote in Volume and derive from it the bid, ask, direction,
 * daily extremes and a capped history. Price and Decimals feed PointOffset and HalfSpread, which
 * every quote getter uses. InstrumentSet holds all instruments by code behind SyncRoot. Refresh
 * adds, updates and drops instruments to match each server batch and rebuilds the display order,
 * while Find, GetPriceOf and CalculateProfit read them to convert currencies to USD and to value
 * open orders.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace App
{
    public class Instrument
    {
        public const double DefaultLotSize = 1000000.0;
        public const int MaxHistoryLength = 2000;

        public int Rank;
        public Dictionary<string, object> Extras;
        /// <summary>
        /// Set in LoadSettings to the quote's Date minus the local UTC clock, in milliseconds, so
        /// that the Price getter asks for the value at the server's time instead of the local time.
        /// </summary>
        public long ServerTimeOffset;
        private double price;
        public double Spread;
        public double ContractSize;
        public double Margin;
        public double Commission;
        public double Pip;
        public bool IsLocked;
        public bool IsVisible;
        public bool IsReadOnly;
        public bool IsHidden;
        public bool IsEnabled;

        public double Volume = 0;
        public long LastTimestamp = 0;
        public int Direction = 0;
        public double MaxPrice = 0;
        public double MinPrice = 0;
        public double MaxUpperBound = 0;
        public double MinLowerBound = 0;
        public double DayOpen = 0;
        public int LastDay = 0;

        public double Price
        {
            get
            {
                // When Extras holds schedule data and ScheduleCalculator gives a value for the
                // current server time, that value takes the place of the stored price. The stored
                // price is used only when no such value exists.
                if (Extras != null)
                {
                    double? nominal = ScheduleCalculator.GetNominalValue(Extras, ScheduleCalculator.UtcNowMilliseconds() + ServerTimeOffset);
                    if (nominal != null)
                        return (double)nominal;
                }
                return price;
            }
            set { price = value; }
        }

        public double LotSize
        {
            // A non-positive ContractSize, which LoadSettings leaves at 0, falls back to
            // DefaultLotSize.
            get { return ContractSize > 0 ? ContractSize : DefaultLotSize; }
        }

        public override string ToString()
        {
            return Name + (Suffix.Length > 0 ? " - " + Suffix : "");
        }

        public double PointOffset
        {
            // Example: with Price 2 and Decimals 5, this gives 2 × 10^-5 = 0.00002.
            get { return Price * Math.Pow(10, -Decimals); }
        }

        public double HalfSpread
        {
            // Example: with Spread 20 and Decimals 5, this gives 20 × 0.00001 / 2 = 0.0001. A
            // zero, negative or NaN spread gives 0.
            get { return !(Spread > 0) ? 0 : Spread * Math.Pow(10, -Decimals) / 2; }
        }

        public double Mid
        {
            // With no recorded quote (Volume 0), Mid, Bid and Ask are all 0, and code downstream
            // reads 0 as "no price".
            get { return !(Volume > 0) ? 0 : Volume + PointOffset; }
        }

        public double Bid
        {
            get { return !(Volume > 0) ? 0 : Mid - HalfSpread; }
        }

        public double Ask
        {
            get { return !(Volume > 0) ? 0 : Mid + HalfSpread; }
        }

        public int SpreadPoints
        {
            // When a quote exists, Ask - Bid equals 2 × HalfSpread, so this turns back into
            // Spread. For example, Spread 20 at 5 decimals gives 0.0002 × 10^5 = 20. With no
            // quote, it is 0.
            get { return (int)Math.Round((Ask - Bid) * Math.Pow(10, Decimals)); }
        }

        public string FormatPrice(double value)
        {
            // Zero, negative and NaN values show as "-". Decimals is capped at 8, and the
            // invariant culture always uses "." for decimals and "," between thousands, so
            // 1.234567 at 5 decimals becomes "1.23457".
            return !(value > 0) ? "-" : value.ToString("N" + Math.Min(Decimals, 8), CultureInfo.InvariantCulture);
        }

        public double ChangePercent
        {
            get
            {
                // Example: with DayOpen 1.1000 and Bid 1.1110, this gives 0.0110 / 1.1000 × 100 =
                // 1%.
                if (!(DayOpen > 0 && Bid > 0)) return 0;
                return (Bid - DayOpen) / DayOpen * 100.0;
            }
        }

        public static Instrument CreateFrom(Dictionary<string, object> data)
        {
            Instrument instrument = new Instrument();
            // Settings must load first, because UpdatePosition subtracts PointOffset, which
            // depends on the Price and Decimals set here.
            instrument.LoadSettings(data);
            instrument.UpdatePosition(data);
            return instrument;
        }

        public bool UpdatePosition(Dictionary<string, object> data)
        {
            double bid = JsonHelper.GetDouble(data, "Bid");
            // Written as !(bid > 0), so NaN is rejected as well as zero and negative values.
            if (!(bid > 0)) return false;
            long time = (long)JsonHelper.GetDouble(data, "SonGuncelleme");
            // The first quote is accepted whatever its timestamp. After that, a quote must carry a
            // positive time that is newer than LastTimestamp, so repeated or out-of-order updates
            // are ignored.
            if (Volume > 0 && (time <= 0 || time <= LastTimestamp)) return false;

            // Subtracting PointOffset means that Mid later adds it back and equals the received
            // bid, so Bid and Ask end up half a spread below and above it.
            RecordPosition(bid - PointOffset, time);
            return true;
        }

        public string DefaultName = "-";
        public string Name = "-";
        public string Suffix = "-";
        public string Description = "-";
        public string BaseCurrency = "-";
        public string QuoteCurrency = "-";
        public string Exchange = "-";
        public int Decimals = 5;
        public double Multiplier = 1;
        public double MinStep = 0.01;
        public double MaxPercent = 100;
        public readonly List<PricePoint> History = new List<PricePoint>();

        public void LoadSettings(Dictionary<string, object> data)
        {
            DefaultName = JsonHelper.GetString(data, "Kod");
            Name = JsonHelper.GetString(data, "Aciklama");
            // An empty Aciklama falls back to the Kod value, so ToString never shows an empty name
            // while Kod is set.
            if (Name.Length == 0) Name = DefaultName;
            Suffix = JsonHelper.GetString(data, "Isim");
            Description = JsonHelper.GetString(data, "Kategori");
            Rank = (int)JsonHelper.GetDouble(data, "Sira");
            // Decimals changes only when Digits is present; otherwise it keeps its default of 5 or
            // the last value loaded.
            if (JsonHelper.HasKey(data, "Digits")) Decimals = (int)JsonHelper.GetDouble(data, "Digits");
            Price = JsonHelper.GetDouble(data, "Bid");
            Spread = JsonHelper.GetDouble(data, "Spread");
            Extras = JsonHelper.AsDictionary(JsonHelper.GetValue(data, "Quote"));
            ServerTimeOffset = Extras != null && JsonHelper.HasKey(Extras, "Date") ? (long)JsonHelper.GetDouble(Extras, "Date") - ScheduleCalculator.UtcNowMilliseconds() : 0;
            Multiplier = JsonHelper.HasKey(data, "Kontrat") ? JsonHelper.GetDouble(data, "Kontrat") : 1;
            MinStep = JsonHelper.HasKey(data, "Lot") ? JsonHelper.GetDouble(data, "Lot") : 0.01;
            // Only a positive LimitOrderStep is kept. Anything else leaves ContractSize at 0, so
            // LotSize uses DefaultLotSize.
            ContractSize = JsonHelper.HasKey(data, "LimitOrderStep") && JsonHelper.GetDouble(data, "LimitOrderStep") > 0 ? JsonHelper.GetDouble(data, "LimitOrderStep") : 0;
            Margin = JsonHelper.GetDouble(data, "SwapUzun");
            Commission = JsonHelper.GetDouble(data, "SwapKisa");
            Pip = JsonHelper.GetDouble(data, "EnIyiSiranakGun");
            MaxPercent = JsonHelper.HasKey(data, "KalemKarsiligi") ? JsonHelper.GetDouble(data, "KalemKarsiligi") : 100;
            BaseCurrency = JsonHelper.GetString(data, "ProfitCalcMode");
            QuoteCurrency = JsonHelper.GetString(data, "MarginCalcMode");
            Exchange = JsonHelper.GetString(data, "CashCalcMode");
            IsLocked = JsonHelper.GetBool(data, "ForexMod");
            IsVisible = JsonHelper.GetBool(data, "KaraPara");
            IsReadOnly = JsonHelper.GetBool(data, "Favori");
            IsHidden = JsonHelper.GetBool(data, "Gelecek");
            IsEnabled = JsonHelper.GetBool(data, "Fiyatkarti");
        }

        public void RecordPosition(double value, long time)
        {
            // Zero or negative values are ignored, so Volume never holds a non-positive quote once
            // set.
            if (value <= 0) return;

            // The bid is read before Volume changes, so the new bid can be compared with the old
            // one.
            double previousLow = Bid;
            Volume = value;
            if (time > 0) LastTimestamp = time;
            double low = Bid;
            double high = Ask;

            // The first quote (old Bid 0) gives 0. After that, a rising bid gives 1, a falling bid
            // gives -1, and an unchanged bid keeps the last direction.
            Direction = previousLow <= 0 ? 0 : (low > previousLow ? 1 : (low < previousLow ? -1 : Direction));

            int day = DateTime.UtcNow.DayOfYear;
            // On the first quote of a UTC day, or while DayOpen is unset, the opening value and
            // both pairs of extremes restart from this quote. MaxPrice and MinPrice track the bid,
            // and MaxUpperBound and MinLowerBound track the ask.
            if (day != LastDay || DayOpen <= 0)
            {
                LastDay = day;
                DayOpen = low; MaxPrice = MinPrice = low; MaxUpperBound = MinLowerBound = high;
            }
            if (low > MaxPrice) MaxPrice = low;
            if (low < MinPrice) MinPrice = low;
            if (high > MaxUpperBound) MaxUpperBound = high;
            if (high < MinLowerBound) MinLowerBound = high;

            // Quotes without a positive time update the current values but are not added to
            // History.
            if (time > 0)
            {
                History.Add(new PricePoint { Time = time, Low = low, High = high });
                // Once the history passes MaxHistoryLength, the oldest points are removed, so the
                // 2001st point drops the first and the list stays at 2000.
                if (History.Count > MaxHistoryLength) History.RemoveRange(0, History.Count - MaxHistoryLength);
            }
        }
    }

    public class InstrumentSet
    {
        public readonly Dictionary<string, Instrument> Instruments = new Dictionary<string, Instrument>();
        public readonly List<Instrument> SortedInstruments = new List<Instrument>();
        public readonly object SyncRoot = new object();

        public void Refresh(object[] items)
        {
            // The whole rebuild runs under SyncRoot, so Find and GetPriceOf never see a
            // half-updated dictionary or sort list.
            lock (SyncRoot)
            {
                HashSet<string> codes = new HashSet<string>();

                foreach (object item in items)
                {
                    Dictionary<string, object> data = JsonHelper.AsDictionary(item);
                    if (data == null) continue;
                    string code = JsonHelper.GetString(data, "Kod");
                    // Entries without a Kod are skipped entirely. They are neither stored nor put
                    // in the display order.
                    if (code.Length == 0) continue;
                    codes.Add(code);

                    Instrument instrument;
                    // An existing instrument keeps its object identity and its quote state
                    // (history, extremes, direction). Only its settings are reloaded and its quote
                    // updated. A code that appears twice in one batch is updated twice.
                    if (Instruments.TryGetValue(code, out instrument))
                    {
                        instrument.LoadSettings(data);
                        instrument.UpdatePosition(data);
                    }
                    else
                    {
                        instrument = Instrument.CreateFrom(data);
                        Instruments[code] = instrument;
                    }
                }

                // The keys are copied first, because a Dictionary cannot be changed while it is
                // being enumerated. Any code missing from this batch is dropped.
                foreach (string key in new List<string>(Instruments.Keys))
                    if (!codes.Contains(key)) Instruments.Remove(key);

                // Görüntü sırası
                SortedInstruments.Clear();
                // Each instrument's first position in the batch is recorded, and duplicates are
                // skipped through ContainsKey, so every instrument appears once.
                Dictionary<Instrument, int> ranks = new Dictionary<Instrument, int>();
                foreach (object item in items)
                {
                    Dictionary<string, object> data = JsonHelper.AsDictionary(item);
                    Instrument instrument;
                    if (data != null && Instruments.TryGetValue(JsonHelper.GetString(data, "Kod"), out instrument) && !ranks.ContainsKey(instrument))
                    {
                        ranks[instrument] = SortedInstruments.Count;
                        SortedInstruments.Add(instrument);
                    }
                }
                // The list is sorted by Rank, and ties keep their order from the batch. The
                // explicit tie-break is needed because List.Sort is not a stable sort.
                SortedInstruments.Sort((left, right) =>
                {
                    int order = left.Rank.CompareTo(right.Rank);
                    return order != 0 ? order : ranks[left].CompareTo(ranks[right]);
                });
            }
        }

        /// <summary>
        /// Matches a trailing run of periods, # or $, optionally followed by digits at the very end
        /// of the code. So "ABC#" and "ABC.2" both shorten to "ABC", while a trailing letter, as in
        /// "ABC.m", blocks the match.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex SuffixPattern =
            new System.Text.RegularExpressions.Regex(@"[\x2E#$]+[0-9]*$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        /// <summary>Kod ile arar: önce tam, yoksa sonekleri atıp arar.</summary>
        public Instrument Find(string code)
        {
            lock (SyncRoot)
            {
                if (code == null) return null;
                Instrument found;
                if (Instruments.TryGetValue(code, out found)) return found;
                string trimmed = SuffixPattern.Replace(code, "");
                // The second lookup runs only when the pattern actually removed something.
                // Otherwise the code is unknown and null is returned.
                return trimmed != code && Instruments.TryGetValue(trimmed, out found) ? found : null;
            }
        }

        private static bool IsUsd(string currency)
        {
            // The comparison is exact and case-sensitive: only "USD" and "USDb" count as USD.
            return currency == "USD" || currency == "USDb";
        }

        /// <summary>Bir kurun 1 birimi kaç USD eder (yoksa 0).</summary>
        public double GetPriceOf(string currency)
        {
            if (IsUsd(currency)) return 1;
            if (string.IsNullOrEmpty(currency)) return 0;
            lock (SyncRoot)
            {
                // The first instrument with a quote that pairs the currency with USD wins, in
                // dictionary enumeration order. The result comes from Volume, not from Bid or Ask.
                // For example, Volume 1.25 on a GBP base with a USD quote gives 1.25, and Volume
                // 150 on a USD base with a JPY quote gives 1/150 for JPY.
                foreach (Instrument instrument in Instruments.Values)
                {
                    if (instrument.Volume <= 0) continue;
                    if (instrument.BaseCurrency == currency && IsUsd(instrument.QuoteCurrency)) return instrument.Volume;
                    if (IsUsd(instrument.BaseCurrency) && instrument.QuoteCurrency == currency) return 1 / instrument.Volume;
                }
            }
            return 0;
        }

        public double GetConversionFactor(Instrument instrument, double price)
        {
            if (instrument == null) return 0;
            if (IsUsd(instrument.QuoteCurrency)) return 1;
            // For a USD-based pair, the value in USD comes from the given price. For example, 150
            // gives 1/150. With no positive price, the quote currency is looked up instead.
            if (IsUsd(instrument.BaseCurrency) && price > 0) return 1 / price;
            return GetPriceOf(instrument.QuoteCurrency);
        }

        public double CalculateProfit(Dictionary<string, object> order, out double price)
        {
            price = 0;
            // Any side other than the sell word is treated as a buy (+1).
            double side = JsonHelper.GetString(order, Resources.StringTable.GetString654()) == Resources.StringTable.GetString650() ? -1 : 1;
            Instrument instrument = Find(JsonHelper.GetString(order, Resources.StringTable.GetString386()));

            double current = 0;
            if (instrument != null && instrument.Volume > 0)
                current = instrument.Volume + instrument.PointOffset - side * instrument.HalfSpread;
            else if (JsonHelper.HasKey(order, Resources.StringTable.GetString1239()) && order[Resources.StringTable.GetString1239()] != null && JsonHelper.GetDouble(order, Resources.StringTable.GetString1239()) > 0)
                current = JsonHelper.GetDouble(order, Resources.StringTable.GetString1239());
            // With no usable price, NaN is returned and the out price stays 0.
            if (!(current > 0)) return double.NaN;
            price = current;

            // Without a local instrument or a conversion rate, the order's own profit value is
            // returned unchanged.
            if (instrument == null) return JsonHelper.GetDouble(order, Resources.StringTable.GetString687());
            // The order's GetString708 value is used when present; otherwise the instrument's
            // Multiplier is used.
            double contract = JsonHelper.HasKey(order, Resources.StringTable.GetString708()) ? JsonHelper.GetDouble(order, Resources.StringTable.GetString708()) : instrument.Multiplier;
            double factor = JsonHelper.GetDouble(order, Resources.StringTable.GetString353());
            double conversion = GetConversionFactor(instrument, current);
            if (!(conversion > 0)) return JsonHelper.GetDouble(order, Resources.StringTable.GetString687());

            // Example: a buy priced at 1.1050 against an order value of 1.1000, with factor 2,
            // contract 100000 and conversion 1, gives 0.0050 × 1 × 2 × 100000 = 1000. The order's
            // GetString1241 and GetString1240 values are then added to that.
            return (current - JsonHelper.GetDouble(order, Resources.StringTable.GetString1239())) * side * factor * contract * conversion + JsonHelper.GetDouble(order, Resources.StringTable.GetString1241()) + JsonHelper.GetDouble(order, Resources.StringTable.GetString1240());
        }
    }
}
