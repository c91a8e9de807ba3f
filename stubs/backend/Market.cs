// Stand-in for the broker backend (see README "Backend stand-in"): its own market. Each
// instrument's bid follows a random walk, one step a second (the history of the last days drawn the
// same way at startup); every step goes into one-minute bars, from which the candles of any
// bar size are built on request.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Backend
{
    struct Bar
    {
        public long Time; // bar start, Unix ms
        public double Open, High, Low, Close;
        public long Ticks;
    }

    class Quote
    {
        public readonly InstrumentSpec Spec;
        public readonly List<Bar> Minutes = new List<Bar>();
        public double Bid;
        public long Updated; // Unix ms of the last step

        public Quote(InstrumentSpec spec) { Spec = spec; Bid = spec.Price; }

        /// <summary>Records a price at time <paramref name="ms"/> into its minute bar.</summary>
        public void Add(double price, long ms)
        {
            Bid = price;
            Updated = ms;
            long minute = ms / 60000 * 60000;
            int last = Minutes.Count - 1;
            if (last >= 0 && Minutes[last].Time == minute)
            {
                Bar bar = Minutes[last];
                if (price > bar.High) bar.High = price;
                if (price < bar.Low) bar.Low = price;
                bar.Close = price;
                bar.Ticks++;
                Minutes[last] = bar;
            }
            else Minutes.Add(new Bar { Time = minute, Open = price, High = price, Low = price, Close = price, Ticks = 1 });
        }
    }

    class Market
    {
        public const int HistoryDays = 60;
        const double StepPerSecond = 0.00001; // relative standard deviation of one second's move
        const int HistoryStepSeconds = 5;

        public readonly List<Quote> Quotes = new List<Quote>();
        /// <summary>Raised after every live step with its time (Unix ms).</summary>
        public event Action<long> Moved;
        readonly Random random;
        Timer timer;

        public Market(IEnumerable<InstrumentSpec> specs, int seed)
        {
            random = new Random(seed);
            long now = NowMs();
            int steps = HistoryDays * 86400 / HistoryStepSeconds;
            foreach (InstrumentSpec spec in specs)
            {
                // The walk is drawn backwards from the configured price, so that price is where
                // the live walk starts.
                var path = new double[steps];
                double price = spec.Price;
                for (int i = steps - 1; i >= 0; i--) { path[i] = price; price = Step(price, spec.Digits, HistoryStepSeconds); }
                var quote = new Quote(spec);
                for (int i = 0; i < steps; i++) quote.Add(path[i], now - (steps - i) * HistoryStepSeconds * 1000L);
                Quotes.Add(quote);
            }
        }

        public static long NowMs() { return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds; }

        double Step(double price, int digits, int seconds)
        {
            // Box-Muller normal draw scaled to the step's length.
            double normal = Math.Sqrt(-2 * Math.Log(1 - random.NextDouble())) * Math.Cos(2 * Math.PI * random.NextDouble());
            return Math.Round(price * Math.Exp(normal * StepPerSecond * Math.Sqrt(seconds)), digits);
        }

        /// <summary>Starts the live walk: every instrument moves once a second.</summary>
        public void Start()
        {
            timer = new Timer(_ =>
            {
                long now = NowMs();
                foreach (Quote quote in Quotes)
                    lock (quote) quote.Add(Step(quote.Bid, quote.Spec.Digits, 1), now);
                var moved = Moved;
                if (moved != null) moved(now);
            }, null, 1000, 1000);
        }

        public void Stop() { if (timer != null) timer.Dispose(); }

        public Quote Find(string code)
        {
            return Quotes.Find(q => string.Equals(q.Spec.Code, code, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Candles of <paramref name="minutes"/> minutes (1440 = UTC days) between two Unix-ms
        /// times, built from the minute bars; a bucket is stamped with its start time.
        /// </summary>
        public List<Bar> Candles(Quote quote, int minutes, long fromMs, long toMs)
        {
            var result = new List<Bar>();
            long size = minutes * 60000L;
            lock (quote)
            {
                List<Bar> bars = quote.Minutes;
                int lo = 0, hi = bars.Count;
                while (lo < hi) { int mid = (lo + hi) / 2; if (bars[mid].Time < fromMs / size * size) lo = mid + 1; else hi = mid; }
                for (int i = lo; i < bars.Count && bars[i].Time <= toMs; i++)
                {
                    Bar bar = bars[i];
                    long bucket = bar.Time / size * size;
                    int last = result.Count - 1;
                    if (last >= 0 && result[last].Time == bucket)
                    {
                        Bar c = result[last];
                        if (bar.High > c.High) c.High = bar.High;
                        if (bar.Low < c.Low) c.Low = bar.Low;
                        c.Close = bar.Close;
                        c.Ticks += bar.Ticks;
                        result[last] = c;
                    }
                    else
                    {
                        bar.Time = bucket;
                        result.Add(bar);
                    }
                }
            }
            return result;
        }
    }
}
