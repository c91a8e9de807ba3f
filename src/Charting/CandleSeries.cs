/*
 * Keeps a time-ordered list of OHLCV candles for one symbol and period, fetched from an HTTP API
 * on a thread-pool thread and merged on the owner control's thread. LoadHistory and RefreshLatest
 * fetch a window that ends five minutes after now, while LoadMore fetches the window that ends at
 * the oldest stored bar to extend the series backwards. Each result is sorted, shifted by the
 * price offset, regrouped into the period by RescaleBars and merged by timestamp, and then the
 * registered update handlers run. Live prices go through UpdateLastBar, and the static helpers do
 * the same work for callers that hold their own lists.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using App;
using ZalvaRa.Terminal;
using Resources;

namespace Charting
{
    public class CandleSeries
    {
        /// <summary>
        /// Number of bars each fetch aims to cover; BeginFetch turns it into a time span rather
        /// than a row limit.
        /// </summary>
        private const int RequestBars = 800;

        public readonly string Symbol, Period;
        public bool IsLoading, IsExhausted; // yükleniyor, önceki geçmiş tükendi
        public bool IsLoaded; // geçmiş en az bir kez yüklendiyse doldurma işi dinlenebilir
        public string LastError;

        private Action updated;

        /// <summary>
        /// Lock-free add: combines with the value read, swaps only if the field still holds that
        /// value, and otherwise retries with the newer delegate, so concurrent adds never lose a
        /// handler.
        /// </summary>
        public void AddUpdatedHandler(Action handler)
        {
            Action current = updated;
            Action previous;
            do
            {
                previous = current;
                Action combined = previous + handler;
                current = Interlocked.CompareExchange(ref updated, combined, previous);
            } while ((object)current != (object)previous);
        }

        /// <summary>
        /// Same retry loop as AddUpdatedHandler; removing the last handler leaves the field null,
        /// which OnFetched checks before invoking.
        /// </summary>
        public void RemoveUpdatedHandler(Action handler)
        {
            Action current = updated;
            Action previous;
            do
            {
                previous = current;
                Action reduced = previous - handler;
                current = Interlocked.CompareExchange(ref updated, reduced, previous);
            } while ((object)current != (object)previous);
        }

        /// <summary>
        /// After every merge this list is ascending by Ts with one bar per timestamp, because it is
        /// rebuilt from a SortedDictionary keyed on Ts.
        /// </summary>
        public readonly List<Candle> Bars = new List<Candle>();

        private readonly ApiSession session;
        private readonly Control owner;
        /// <summary>
        /// Read at each merge and subtracted from open, high, low and close; a null function means
        /// an offset of zero.
        /// </summary>
        private readonly Func<double> priceOffset;
        /// <summary>
        /// Consecutive backward fetches that added no bar; two in a row set IsExhausted.
        /// </summary>
        private int unchangedCount;
        /// <summary>
        /// Static, so the cap is shared by every series; LoadMore stops extending once Bars reaches
        /// it.
        /// </summary>
        public static int MaxBars = 100000;

        public CandleSeries(ApiSession session, Control owner, string symbol, string period, Func<double> priceOffset)
        {
            this.session = session; this.owner = owner; Symbol = symbol; Period = period; this.priceOffset = priceOffset;
        }

        /// <summary>
        /// Overwrite is on, so fetched bars replace stored bars that have the same timestamp.
        /// </summary>
        public void LoadHistory() { BeginFetch(DateTime.UtcNow.AddMinutes(5), true, false); }
        /// <summary>
        /// Runs only after one successful load and while no fetch is pending; trimNewer drops
        /// stored bars at or after the earliest fetched bar, so bars the server no longer reports
        /// in that range disappear.
        /// </summary>
        public void RefreshLatest() { if (!IsLoading && IsLoaded) BeginFetch(DateTime.UtcNow.AddMinutes(5), true, true); }

        public void LoadMore()
        {
            // Needs at least one bar, because the oldest bar's Ts becomes the end of the next
            // window.
            if (IsLoading || IsExhausted || Bars.Count == 0) return;
            if (Bars.Count >= MaxBars) { IsExhausted = true; return; }
            // Ts is in Unix milliseconds; overwrite is off, so stored bars win when timestamps
            // collide.
            BeginFetch(TimeFrames.FromUnixMs(Bars[0].Ts), false, false);
        }

        private void BeginFetch(DateTime end, bool overwrite, bool trimNewer = false)
        {
            // Cleared only in OnFetched, which also blocks RefreshLatest and LoadMore in the
            // meantime.
            IsLoading = true;
            string group = TimeFrames.GetPeriodGroup(Period);
            int groupMinutes = TimeFrames.ParseDayOrMinutes(group);
            // Span is max(period minutes, group minutes) × 800 × 1.6. Example: a 15-minute period
            // in a 15-minute group gives 15 × 800 × 1.6 = 19200 minutes.
            double spanMinutes = Math.Max(TimeFrames.PeriodToMinutes(Period), groupMinutes) * RequestBars * 1.6;
            // Most groups are capped at 4800 group bars (15 × 4800 = 72000, so 19200 stays). The
            // two groups named here use a fixed cap of 1.14e6 minutes instead.
            if (group != StringTable.XS() && group != StringTable.Xr()) spanMinutes = Math.Min(spanMinutes, groupMinutes * 4800d);
            else spanMinutes = Math.Min(spanMinutes, 1.14e+6);

            DateTime start = end.AddMinutes(-spanMinutes);
            // The query sends start and end as whole Unix seconds, while stored bar timestamps are
            // handled as milliseconds.
            string url = StringTable.Xw() + Uri.EscapeDataString(Symbol) + StringTable.XX() + group + StringTable.Xx() + (long)((start - new DateTime(1970, 1, 1)).TotalSeconds) + StringTable.XY() + (long)((end - new DateTime(1970, 1, 1)).TotalSeconds);
            // The worker thread only downloads and parses into a local list, and it leaves Bars
            // and the flags untouched.
            ThreadPool.QueueUserWorkItem(state => {
                var fetched = new List<Candle>();
                string error = null;
                try {
                    var response = JsonHelper.AsDictionary(session.apiClient.Get(url));
                    foreach (var item in JsonHelper.AsArray(JsonHelper.GetValue(response, StringTable.Xy()))) {
                        var row = JsonHelper.AsDictionary(item);
                        if (row == null) continue;
                        fetched.Add(new Candle {
                            Ts = (long)JsonHelper.GetDouble(row, StringTable.dI()),
                            O = JsonHelper.GetDouble(row, StringTable.nU()),
                            H = JsonHelper.GetDouble(row, StringTable.XZ()),
                            L = JsonHelper.GetDouble(row, StringTable.Xz()),
                            C = JsonHelper.GetDouble(row, StringTable.xA()),
                            V = (long)JsonHelper.GetDouble(row, StringTable.xa())
                        });
                    }
                }
                catch (Exception ex) {
                    // Any failure, network or parsing, becomes an error message; OnFetched then
                    // ignores whatever rows were parsed before it.
                    error = ex.Message;
                }
                // Merging is handed to the owner control's thread, so Bars changes there and not
                // on the pool thread.
                UiDispatch.BeginInvokeSafe(owner, delegate {
                    OnFetched(fetched, error, overwrite, trimNewer);
                });
            });
        }

        private void OnFetched(List<Candle> fetched, string error, bool overwrite, bool trimNewer = false)
        {
            // These flags are reset even on error; Bars then stays unchanged, but the handlers
            // still run so a view can show LastError.
            IsLoading = false; LastError = error;
            if (error == null)
            {
                double offset = priceOffset != null ? priceOffset() : 0d;
                // Sorting must come before RescaleBars, which merges only neighbouring rows that
                // share an aligned timestamp.
                fetched.Sort(CompareByTime);
                var rescaled = RescaleBars(fetched, offset);
                var previousCount = Bars.Count;

                var byTime = new SortedDictionary<long, Candle>();
                foreach (var bar in Bars) byTime[bar.Ts] = bar;

                // Example: stored bars 10:00–10:30 and fetched earliest 10:10 → stored 10:10–10:30
                // are removed, then refilled from the fetch.
                if (trimNewer && rescaled.Count > 0)
                {
                    long earliest = long.MaxValue;
                    foreach (var bar in rescaled) if (bar.Ts < earliest) earliest = bar.Ts;
                    // Keys are gathered first because removing from the SortedDictionary while
                    // enumerating it would throw.
                    var stale = new List<long>();
                    foreach (var ts in byTime.Keys) if (ts >= earliest) stale.Add(ts);
                    foreach (var ts in stale) byTime.Remove(ts);
                }

                foreach (var bar in rescaled)
                {
                    if (!byTime.ContainsKey(bar.Ts) || overwrite) byTime[bar.Ts] = bar;
                }

                // The same List instance is refilled, so anyone holding Bars sees the merged
                // content in ascending order.
                Bars.Clear(); Bars.AddRange(byTime.Values);

                if (!overwrite)
                {
                    // Only backward fetches count toward exhaustion, and any growth resets the
                    // count.
                    if (Bars.Count == previousCount) { if (++unchangedCount >= 2) IsExhausted = true; } else unchangedCount = 0;
                }

                // Set only on success; it gates RefreshLatest and UpdateLastBar.
                IsLoaded = true;
            }
            if (updated != null) updated();
        }

        #region Statik Yardımcılar

        private List<Candle> RescaleBars(List<Candle> bars, double offset) { return RescaleBars(bars, offset, Period); }

        /// <summary>
        /// Subtracts the offset and aligns timestamps. When the period is not the group's own
        /// resolution, neighbouring rows with the same aligned time merge: first open, highest
        /// high, lowest low, last close, summed volume. Example: 15-minute period from 5-minute
        /// rows at 10:00, 10:05, 10:10 → one bar at 10:00. Empty input gives an empty list.
        /// </summary>
        public static List<Candle> RescaleBars(List<Candle> bars, double offset, string period)
        {
            var result = new List<Candle>();
            // In the day group, only the day code maps rows one to one; the week and month codes
            // merge daily rows.
            bool direct = TimeFrames.GetPeriodGroup(period) == StringTable.XS() ? period == StringTable.fa() : TimeFrames.ParseDayOrMinutes(TimeFrames.GetPeriodGroup(period)) == TimeFrames.PeriodToMinutes(period);
            Candle current = default(Candle); bool hasCurrent = false;
            foreach (var source in bars)
            {
                Candle e = source;
                e.O -= offset; e.H -= offset; e.L -= offset; e.C -= offset;
                if (direct) { e.Ts = TimeFrames.AlignToPeriod(e.Ts, period); result.Add(e); }
                else
                {
                    var aligned = TimeFrames.AlignToPeriod(e.Ts, period);
                    if (!hasCurrent || aligned != current.Ts)
                    {
                        if (hasCurrent) result.Add(current);
                        current = new Candle { Ts = aligned, O = e.O, H = e.H, L = e.L, C = e.C, V = e.V };
                        hasCurrent = true;
                    }
                    else
                    {
                        if (e.H > current.H) current.H = e.H;
                        if (e.L < current.L) current.L = e.L;
                        current.C = e.C; current.V += e.V;
                    }
                }
            }
            // Flushes the last open bucket, which the loop adds only when a new bucket starts.
            if (hasCurrent) result.Add(current);
            return result;
        }

        /// <summary>
        /// Synchronous version of BeginFetch with a caller-chosen bar count; it blocks the caller,
        /// and exceptions reach the caller.
        /// </summary>
        public static List<Candle> FetchBars(ApiSession session, string symbol, string period, int count, double offset)
        {
            var group = TimeFrames.GetPeriodGroup(period); int groupMinutes = TimeFrames.ParseDayOrMinutes(group);
            double spanMinutes = Math.Max(TimeFrames.PeriodToMinutes(period), groupMinutes) * count * 1.6;
            if (group != StringTable.XS() && group != StringTable.Xr()) spanMinutes = Math.Min(spanMinutes, groupMinutes * 4800d);
            else spanMinutes = Math.Min(spanMinutes, 1.14e+6);
            var end = DateTime.UtcNow.AddMinutes(5); var start = end.AddMinutes(-spanMinutes);
            string url = StringTable.Xw() + Uri.EscapeDataString(symbol) + StringTable.XX() + group + StringTable.Xx() + (long)((start - new DateTime(1970, 1, 1)).TotalSeconds) + StringTable.XY() + (long)((end - new DateTime(1970, 1, 1)).TotalSeconds);

            var bars = new List<Candle>();
            var response = JsonHelper.AsDictionary(session.apiClient.Get(url));
            foreach (var item in JsonHelper.AsArray(JsonHelper.GetValue(response, StringTable.Xy()))) {
                var row = JsonHelper.AsDictionary(item);
                if (row == null) continue;
                bars.Add(new Candle {
                    Ts = (long)JsonHelper.GetDouble(row, StringTable.dI()),
                    O = JsonHelper.GetDouble(row, StringTable.nU()),
                    H = JsonHelper.GetDouble(row, StringTable.XZ()),
                    L = JsonHelper.GetDouble(row, StringTable.Xz()),
                    C = JsonHelper.GetDouble(row, StringTable.xA()),
                    V = (long)JsonHelper.GetDouble(row, StringTable.xa())
                });
            }
            bars.Sort(CompareByTime);
            return RescaleBars(bars, offset, period);
        }

        /// <summary>
        /// Returns true only when a new bar is appended. A price in the last bar's bucket updates
        /// high, low and close and adds one to volume; a price older than the last bar, or a
        /// non-positive price or time, changes nothing. Example: last bar 10:00 with a 5-minute
        /// period, price at 10:06 → new bar at 10:05 with V = 1.
        /// </summary>
        public static bool TryAddBar(List<Candle> bars, string period, double price, long time)
        {
            if (price <= 0 || time <= 0) return false;
            long aligned = TimeFrames.AlignToPeriod(time, period); int count = bars.Count;
            if (count > 0 && bars[count - 1].Ts == aligned)
            {
                Candle last = bars[count - 1];
                if (price > last.H) last.H = price; if (price < last.L) last.L = price; last.C = price; last.V++;
                bars[count - 1] = last; return false;
            }
            if (count > 0 && aligned < bars[count - 1].Ts) return false;
            bars.Add(new Candle { Ts = aligned, O = price, H = price, L = price, C = price, V = 1 });
            return true;
        }

        /// <summary>
        /// Same rules as TryAddBar applied to Bars, but refused until the first successful load.
        /// </summary>
        public bool UpdateLastBar(double price, long time)
        {
            if (!IsLoaded || price <= 0 || time <= 0) return false;
            long aligned = TimeFrames.AlignToPeriod(time, Period); int count = Bars.Count;
            if (count > 0 && Bars[count - 1].Ts == aligned)
            {
                Candle last = Bars[count - 1];
                if (price > last.H) last.H = price; if (price < last.L) last.L = price; last.C = price; last.V++;
                Bars[count - 1] = last; return false;
            }
            if (count > 0 && aligned < Bars[count - 1].Ts) return false;
            Bars.Add(new Candle { Ts = aligned, O = price, H = price, L = price, C = price, V = 1 });
            return true;
        }

        /// <summary>
        /// List.Sort is not stable, so rows with equal Ts may end up in any order.
        /// </summary>
        private static int CompareByTime(Candle left, Candle right) { return left.Ts.CompareTo(right.Ts); }

        #endregion
    }
}
