/*
 * Runs one expert script on its own background thread, feeding it market and account snapshots and
 * turning its results into chart updates, trades and log notices. Start launches Run, which sets
 * the script up through the shared motor, fires event 0 (or, in tester mode, only event 4), then
 * loops on an AutoResetEvent woken by Tick, RequestRefresh, QueueGraphEvent, Stop or the timer
 * deadline. Other threads only post data into the volatile pending fields, the interlocked flags
 * and the graph queue; Run copies the data into its own symbol, candle, bar and account fields
 * through TakeSnapshot before each motor call. Stop, Remove and Fail set stopRequested, after
 * which Run fires event 5 with stopReason, releases the script and reports the outcome. The public
 * members form the IExpertHost surface handed to the motor through KumEaGeri.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using App;
using Charting;
using Resources;
using ZalvaRa.Ea;
using ZalvaRa.Terminal;


namespace Experts
{
    public class ExpertHost : IExpertHost
    {
        /// <summary>
        /// Supplies Girdiler for setup, AlgoIzin for trade permission and Dosya for the program
        /// name.
        /// </summary>
        public readonly UzmanAyar Settings;

        /// <summary>
        /// Receives drawn objects and program output, and supplies LiveFeed to every event sent to
        /// the motor.
        /// </summary>
        public readonly ChartPanel Chart;

        public readonly string ProgramName;

        /// <summary>
        /// Set before Start: Run then fires only event 4 and returns without looping, ApplyResult
        /// writes to ObjectsSnapshot, and graph events are refused.
        /// </summary>
        public bool IsTester;

        private readonly ScriptRecord script;

        /// <summary>
        /// Turns false as soon as a stop is requested, even while the thread is still running event
        /// 5 and releasing the script.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return thread != null && thread.IsAlive && !stopRequested;
            }
        }

        /// <summary>
        /// Holds the message of the most recent Fail.
        /// </summary>
        public string LastError = StringTable.GetString18();

        private readonly AccountMonitor monitor;

        /// <summary>
        /// Assigned on the worker thread, so Stop can still find it null if the thread was aborted
        /// before setup.
        /// </summary>
        private KumMotor motor;

        /// <summary>
        /// Taken from the static counter, so each host started in this process gets its own id;
        /// every motor call for this host passes it.
        /// </summary>
        private int expertId;

        /// <summary>
        /// Set only after EaKur succeeds; gates graph-event processing and the final event 5 and
        /// release block in Run.
        /// </summary>
        private bool started;

        private static int nextId;

        /// <summary>
        /// Together with firstBarTime and lastBarTime, describes the candle array last sent to the
        /// motor so InvokeEvent can send only the changed tail.
        /// </summary>
        private int lastBarCount;

        private long firstBarTime;

        private long lastBarTime;

        private Thread thread;

        /// <summary>
        /// Written from any thread and rechecked by Run between every step of its loop.
        /// </summary>
        private volatile bool stopRequested;

        /// <summary>
        /// Passed to event 5 and DescribeStatus; Fail and Remove set 0, a nonzero Deger from event
        /// 0 sets 8, Stop sets its argument.
        /// </summary>
        private int stopReason = 1;

        /// <summary>
        /// Because it is auto-reset, several Set calls before a wait merge into one wake-up, which
        /// is why each kind of work is tracked by its own flag or queue.
        /// </summary>
        private readonly AutoResetEvent signal = new AutoResetEvent(initialState: false);

        /// <summary>
        /// 1 while a tick waits for Run; set by Tick through CompareExchange and cleared by Run
        /// through Exchange.
        /// </summary>
        private int tickPending;

        /// <summary>
        /// 1 while event 1 runs, making Tick drop incoming ticks instead of queueing another behind
        /// the running one.
        /// </summary>
        private int tickRunning;

        private int refreshPending;

        /// <summary>
        /// Milliseconds between timer events; zero or less disables them and lets Run wait without
        /// a timeout.
        /// </summary>
        private volatile int timerInterval;

        /// <summary>
        /// UTC deadline of the next timer event; DateTime.MaxValue when no timer is set.
        /// </summary>
        private DateTime nextTimer = DateTime.MaxValue;

        /// <summary>
        /// Latest data posted by other threads; Run reads it only through TakeSnapshot, so the
        /// script sees one consistent copy during an event.
        /// </summary>
        private volatile SembolAnlik pendingSymbol;

        private volatile Candle[] pendingCandles;

        /// <summary>
        /// Worker-thread copies made by TakeSnapshot and read by the public getters.
        /// </summary>
        private SembolAnlik symbol;

        private Candle[] candles;

        /// <summary>
        /// Rebuilt from candles only when the candle array reference changes.
        /// </summary>
        private Bar[] bars;

        private HesapAnlik account;

        /// <summary>
        /// Keyed by indicator settings plus component index; cleared whenever a new candle array is
        /// taken, so cached values never outlive the candles they came from.
        /// </summary>
        private readonly Dictionary<string, double[]> indicatorCache = new Dictionary<string, double[]>();

        /// <summary>
        /// Chart events posted from other threads, each a five-element array in the layout
        /// ProcessGraphEvents unboxes.
        /// </summary>
        private readonly ConcurrentQueue<object[]> graphEvents = new ConcurrentQueue<object[]>();

        public ExpertHost(AccountMonitor accountMonitor, ChartPanel chartPanel, UzmanAyar settings, ScriptRecord scriptRecord)
        {
            monitor = accountMonitor;
            Chart = chartPanel;
            Settings = settings;
            script = scriptRecord;
            // The file stem of the script file, used in the thread name, log lines, trade requests
            // and trade metadata.
            ProgramName = ExpertCompiler.GetFileStem(settings.Dosya);
        }

        /// <summary>
        /// Stores the first data before the thread starts, so Run's initial TakeSnapshot already
        /// sees it.
        /// </summary>
        public void Start(SembolAnlik symbol, Candle[] candles)
        {
            pendingSymbol = symbol;
            pendingCandles = candles;
            // Background, so an expert thread does not keep the process alive on exit.
            thread = new Thread(Run)
            {
                IsBackground = true,
                Name = StringTable.GetString4860() + ProgramName
            };
            thread.Start();
        }

        /// <summary>
        /// The symbol is always updated, but candles and the wake-up are posted only when event 1
        /// is not running and no tick is already pending; ticks arriving during event 1 therefore
        /// only refresh the symbol quotes.
        /// </summary>
        public void Tick(SembolAnlik symbol, Candle[] candles)
        {
            if (!stopRequested)
            {
                pendingSymbol = symbol;
                if (Thread.VolatileRead(ref tickRunning) != 1 && Interlocked.CompareExchange(ref tickPending, 1, 0) != 1)
                {
                    pendingCandles = candles;
                    signal.Set();
                }
            }
        }

        /// <summary>
        /// Updates the pending data without waking Run; whichever event runs next picks it up.
        /// </summary>
        public void SetData(SembolAnlik symbol, Candle[] candles)
        {
            pendingSymbol = symbol;
            pendingCandles = candles;
        }

        /// <summary>
        /// Flags event 3 for the next loop pass; several requests before that pass merge into one
        /// event.
        /// </summary>
        public void RequestRefresh()
        {
            if (!stopRequested)
            {
                Interlocked.Exchange(ref refreshPending, 1);
                signal.Set();
            }
        }

        /// <summary>
        /// reason becomes the reason passed to the deinit event and shown by DescribeStatus.
        /// </summary>
        public void Stop(int reason)
        {
            // Start was never called, so there is no thread to stop.
            if (thread == null)
            {
                return;
            }
            stopReason = reason;
            stopRequested = true;
            signal.Set();
            // On the worker thread itself a Join would wait for its own end, so Run is left to
            // notice the flag after the current step.
            if (Thread.CurrentThread == thread)
            {
                return;
            }
            // Run gets three seconds to fire event 5 and release the script; past that the thread
            // is aborted, the script is released here instead and a notice is raised.
            if (!thread.Join(3000))
            {
                // Failures of the abort and of the release are swallowed so the notice below still
                // goes out.
                try
                {
                    thread.Abort();
                }
                catch
                {
                }
                try
                {
                    if (motor != null)
                    {
                        motor.EaBirak(expertId);
                    }
                }
                catch
                {
                }
                monitor.RaiseTradeNotified(this, Translations.Translate(StringTable.GetString4861()), StringTable.GetString409());
            }
        }

        private void Run()
        {
            // Culture-sensitive formatting and parsing on this thread then do not follow the
            // machine's locale.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            // Taken before setup, so the getters already hold data if the script reads them during
            // EaKur.
            TakeSnapshot();
            string setupError;
            KumEaSonuc kumEaSonuc;
            try
            {
                motor = SandboxHost.GetOrCreateMotor();
                expertId = Interlocked.Increment(ref nextId);
                // EaKur returns an error text, or null when the script was set up.
                setupError = motor.EaKur(expertId, script.Label, Settings.Girdiler, new KumEaGeri(this));
                if (setupError != null)
                {
                    Fail(setupError, StringTable.GetString2648());
                }
                else
                {
                    started = true;
                    // The tester path runs event 4 between two notices, releases the script and
                    // returns, never entering the loop or the final event 5 block.
                    if (IsTester)
                    {
                        monitor.RaiseTradeNotified(this, Translations.Translate(StringTable.GetString4862()), StringTable.GetString324());
                        FireEvent(StringTable.GetString2884(), 4);
                        monitor.RaiseTradeNotified(this, Translations.Translate(StringTable.GetString4863()), StringTable.GetString324());
                        try
                        {
                            motor.EaBirak(expertId);
                        }
                        catch
                        {
                        }
                        monitor.RaiseDealNotified(this);
                        return;
                    }
                    // Start-up event: a non-null Hata fails the expert, a nonzero Deger stops it
                    // with reason 8 and a notice showing the value, any other result logs a start
                    // notice.
                    kumEaSonuc = InvokeEvent(0, 0);
                    if (kumEaSonuc != null && kumEaSonuc.Hata != null)
                    {
                        Fail(kumEaSonuc.Hata, StringTable.GetString2648());
                    }
                    else if (kumEaSonuc != null && kumEaSonuc.Deger != 0)
                    {
                        monitor.RaiseTradeNotified(this, string.Format(Translations.Translate(StringTable.GetString4864()), kumEaSonuc.Deger), StringTable.GetString320());
                        stopReason = 8;
                        stopRequested = true;
                    }
                    else
                    {
                        monitor.RaiseTradeNotified(this, Translations.Translate(StringTable.GetString4865()) + StringTable.GetString172() + Translations.Translate(StringTable.GetString4085()) + StringTable.GetString174(), StringTable.GetString324());
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // Aborts are rethrown so a forced Stop is not reported as a script error.
                throw;
            }
            catch (Exception ex)
            {
                // Any other setup exception fails the expert, which sets stopRequested so the loop
                // below is skipped.
                Fail(Translations.Translate(StringTable.GetString3049()) + StringTable.GetString401() + SandboxHost.DescribeException(ex), StringTable.GetString2648());
            }
            int waitMs;
            double msUntilTimer;
            // Each pass waits, then handles refresh, graph events, one tick and the timer in that
            // order, rechecking stopRequested between steps so a stop or failure in one step
            // prevents the next.
            while (!stopRequested)
            {
                // -1 makes WaitOne wait indefinitely.
                waitMs = -1;
                if (timerInterval > 0)
                {
                    msUntilTimer = (nextTimer - DateTime.UtcNow).TotalMilliseconds;
                    // Time left until nextTimer, clamped to 0..int.MaxValue; a deadline 250.7 ms
                    // away gives 250, a deadline already past gives 0 so the timer fires at once.
                    waitMs = (int)Math.Max(0.0, Math.Min(2147483647.0, msUntilTimer));
                }
                signal.WaitOne(waitMs);
                if (stopRequested)
                {
                    break;
                }
                // Exchange reads and clears the flag in one step, so a request made during event 3
                // sets it again and is handled on a later pass.
                if (Interlocked.Exchange(ref refreshPending, 0) == 1)
                {
                    FireEvent(StringTable.GetString2883(), 3);
                }
                if (stopRequested)
                {
                    break;
                }
                if (started)
                {
                    ProcessGraphEvents();
                }
                if (stopRequested)
                {
                    break;
                }
                if (Interlocked.Exchange(ref tickPending, 0) == 1)
                {
                    // tickRunning is held at 1 around event 1 so Tick ignores ticks that arrive
                    // meanwhile.
                    Interlocked.Exchange(ref tickRunning, 1);
                    FireEvent(StringTable.GetString2880(), 1);
                    Interlocked.Exchange(ref tickRunning, 0);
                }
                if (stopRequested)
                {
                    break;
                }
                if (timerInterval > 0 && DateTime.UtcNow >= nextTimer)
                {
                    // The next deadline is measured from now, not from the old deadline, so a slow
                    // event delays later ones instead of causing a burst of catch-up events.
                    nextTimer = DateTime.UtcNow.AddMilliseconds(timerInterval);
                    FireEvent(StringTable.GetString2882(), 2);
                }
            }
            // Event 5 gets stopReason as opts; its errors are only logged, and the script is
            // released whether or not event 5 succeeded.
            if (started)
            {
                try
                {
                    kumEaSonuc = InvokeEvent(5, stopReason);
                    if (kumEaSonuc != null && kumEaSonuc.Hata != null)
                    {
                        monitor.RaiseTradeNotified(this, StringTable.GetString4866() + kumEaSonuc.Hata, StringTable.GetString320());
                    }
                }
                catch (ThreadAbortException)
                {
                    throw;
                }
                catch (Exception deinitException)
                {
                    monitor.RaiseTradeNotified(this, StringTable.GetString4866() + deinitException.Message, StringTable.GetString320());
                }
                try
                {
                    motor.EaBirak(expertId);
                }
                catch
                {
                }
            }
            // Raised on every non-tester exit, including a failed setup, with the stop reason
            // described.
            monitor.RaiseTradeNotified(this, Translations.Translate(StringTable.GetString4867()) + StringTable.GetString172() + DescribeStatus(stopReason) + StringTable.GetString174(), StringTable.GetString324());
            monitor.RaiseDealNotified(this);
        }

        /// <summary>
        /// Candle arrays are compared by reference: only a different array rebuilds bars and clears
        /// the indicator cache, so new candle data must be posted as a new array for bars and
        /// indicators to follow.
        /// </summary>
        private void TakeSnapshot()
        {
            symbol = pendingSymbol;
            Candle[] latestCandles = pendingCandles;
            if (!ReferenceEquals(latestCandles, candles))
            {
                candles = latestCandles;
                indicatorCache.Clear();
                Bar[] newBars = new Bar[latestCandles.Length];
                for (int i = 0; i < latestCandles.Length; i++)
                {
                    newBars[i] = new Bar
                    {
                        Time = UnixTime.ToDateTime(latestCandles[i].Ts),
                        Open = latestCandles[i].O,
                        High = latestCandles[i].H,
                        Low = latestCandles[i].L,
                        Close = latestCandles[i].C,
                        Volume = latestCandles[i].V
                    };
                }
                bars = newBars;
            }
            // Account data is refreshed on every snapshot, whether or not the candles changed.
            account = monitor.Snapshot;
        }

        /// <summary>
        /// Runs one loop event with opts 0; a Hata in the result or any exception stops the expert
        /// through Fail, labelled with eventName.
        /// </summary>
        private void FireEvent(string eventName, int eventId)
        {
            try
            {
                KumEaSonuc kumEaSonuc = InvokeEvent(eventId, 0);
                if (kumEaSonuc != null && kumEaSonuc.Hata != null)
                {
                    Fail(kumEaSonuc.Hata, eventName);
                }
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Fail(ex, eventName);
            }
        }

        /// <summary>
        /// Sends event n with only the candles that may have changed since the last call. Example:
        /// 100 bars sent before, now 101 with the same first time and the same time at index 99, so
        /// startIndex is 99 and two candles go out with BarCount 101 and Sifirla false; the bar at
        /// 99 is resent since it may have been updated.
        /// </summary>
        private KumEaSonuc InvokeEvent(int n, int opts)
        {
            TakeSnapshot();
            Candle[] currentCandles = candles ?? new Candle[0];
            int barCount = currentCandles.Length;
            // A full resend is chosen when nothing was sent yet, bars shrank or are empty, the
            // first bar's time changed, or the previously last bar's time changed; the index
            // lastBarCount - 1 is read only after the earlier tests have ensured 0 < lastBarCount
            // <= barCount.
            bool fullResend = lastBarCount == 0 || barCount < lastBarCount || barCount == 0 || currentCandles[0].Ts != firstBarTime || !(currentCandles[lastBarCount - 1].Ts == lastBarTime);
            int startIndex = (fullResend ? 0 : (lastBarCount - 1));
            KumEaVeri kumEaVeri = new KumEaVeri
            {
                Symbol = symbol,
                Hesap = account,
                IslemIzni = TradeAllowed,
                Candles = Slice(currentCandles, startIndex),
                StartIndex = startIndex,
                BarCount = barCount,
                Sifirla = fullResend,
                Grafik = Chart.LiveFeed
            };
            KumEaSonuc kumEaSonuc = motor.EaOlay(expertId, n, opts, kumEaVeri);
            // When the result sets TamVeri, the same event is sent again with all candles from
            // index 0 and Sifirla set.
            if (kumEaSonuc != null && kumEaSonuc.TamVeri)
            {
                kumEaVeri.Candles = Slice(currentCandles, 0);
                kumEaVeri.StartIndex = 0;
                kumEaVeri.Sifirla = true;
                kumEaSonuc = motor.EaOlay(expertId, n, opts, kumEaVeri);
            }
            // Recorded after the calls, also for a null result, so the next call compares against
            // what was just sent.
            lastBarCount = barCount;
            firstBarTime = ((barCount <= 0) ? 0 : currentCandles[0].Ts);
            lastBarTime = ((barCount <= 0) ? 0 : currentCandles[barCount - 1].Ts);
            ApplyResult(kumEaSonuc);
            return kumEaSonuc;
        }

        /// <summary>
        /// Objects replace the live set (or ObjectsSnapshot in tester mode), program output is
        /// labelled by mode, and a repaint is posted only when objects were returned.
        /// </summary>
        private void ApplyResult(KumEaSonuc son)
        {
            if (son == null)
            {
                return;
            }
            if (son.Nesneler != null)
            {
                if (IsTester)
                {
                    Chart.ObjectsSnapshot = son.Nesneler;
                }
                else
                {
                    Chart.Objects = son.Nesneler;
                }
            }
            if (son.Program != null)
            {
                Chart.OnProgramOutput(IsTester ? (StringTable.GetString4868() + ProgramName) : StringTable.GetString4168(), son.Program);
            }
            if (son.Nesneler != null)
            {
                ChartPanel chart = Chart;
                try
                {
                    if (chart.IsHandleCreated)
                    {
                        // BeginInvoke marshals the repaint onto the chart's UI thread; any failure
                        // there is swallowed so it cannot stop the expert.
                        chart.BeginInvoke(new Action(chart.Invalidate));
                    }
                }
                catch
                {
                }
            }
        }

        public void QueueGraphEvent(int a, long ts, double p, string sym, string per)
        {
            // Drops events while stopping, in tester mode, or once more than 256 are waiting,
            // keeping the backlog bounded when Run falls behind.
            if (!stopRequested && !IsTester && graphEvents.Count <= 256)
            {
                graphEvents.Enqueue(new object[5] { a, ts, p, sym, per });
                signal.Set();
            }
        }

        /// <summary>
        /// Drains the queue in arrival order; the first error fails the expert and leaves the
        /// remaining events queued.
        /// </summary>
        private void ProcessGraphEvents()
        {
            object[] result;
            while (!stopRequested && graphEvents.TryDequeue(out result))
            {
                try
                {
                    KumEaSonuc kumEaSonuc = motor.EaGrafikOlay(expertId, (int)result[0], (long)result[1], (double)result[2], (string)result[3], (string)result[4], Chart.LiveFeed);
                    if (kumEaSonuc != null && kumEaSonuc.Hata != null)
                    {
                        Fail(kumEaSonuc.Hata, StringTable.GetString2703());
                        break;
                    }
                    ApplyResult(kumEaSonuc);
                }
                catch (ThreadAbortException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Fail(ex, StringTable.GetString2703());
                    break;
                }
            }
        }

        /// <summary>
        /// Copies source from index from to the end; from equal to the length gives an empty array,
        /// and 101 candles from index 99 give two.
        /// </summary>
        private static Candle[] Slice(Candle[] source, int from)
        {
            Candle[] tail = new Candle[Math.Max(0, source.Length - from)];
            Array.Copy(source, from, tail, 0, tail.Length);
            return tail;
        }

        /// <summary>
        /// A translated label is prefixed only when the message does not already start with one of
        /// two translated prefixes. Fail only sets flags, so Run stops at its next stopRequested
        /// check.
        /// </summary>
        private void Fail(string errorMessage, string baslik)
        {
            monitor.RaiseTradeNotified(this, (errorMessage.StartsWith(Translations.Translate(StringTable.GetString4869())) || errorMessage.StartsWith(Translations.Translate(StringTable.GetString4870())) ? StringTable.GetString18() : (Translations.Translate(StringTable.GetString4869()) + StringTable.GetString401())) + errorMessage + StringTable.GetString4036() + baslik + StringTable.GetString171(), StringTable.GetString320());
            LastError = errorMessage;
            stopReason = 0;
            stopRequested = true;
        }

        /// <summary>
        /// Unwraps a TargetInvocationException to the exception it carries, and appends the first
        /// stack frame that has a line number, which needs debug symbols; without them no location
        /// is shown.
        /// </summary>
        private void Fail(Exception ex, string baslik)
        {
            Exception rootException = ((ex is TargetInvocationException && ex.InnerException != null) ? ex.InnerException : ex);
            StackFrame[] frames = new StackTrace(rootException, fNeedFileInfo: true).GetFrames();
            string frameText = ((frames != null) ? string.Join(StringTable.GetString18(), frames.Where(HasLineNumber).Take(1).Select(FormatFrame).ToArray()) : StringTable.GetString18());
            monitor.RaiseTradeNotified(this, Translations.Translate(StringTable.GetString4869()) + StringTable.GetString647() + baslik + StringTable.GetString401() + rootException.GetType().Name + StringTable.GetString401() + rootException.Message + frameText, StringTable.GetString320());
            LastError = rootException.Message;
            stopReason = 0;
            stopRequested = true;
        }

        /// <summary>
        /// Maps stop reasons to display text; 7 and any unlisted value share the default text.
        /// </summary>
        public static string DescribeStatus(int status)
        {
            int statusCode = status;
            switch (statusCode)
            {
                case 0:
                    return StringTable.GetString4871();
                case 1:
                    return StringTable.GetString4872();
                case 2:
                    return StringTable.GetString4873();
                case 3:
                    return StringTable.GetString4874();
                case 4:
                    return StringTable.GetString4875();
                case 5:
                    return StringTable.GetString4876();
                case 6:
                    return StringTable.GetString4877();
                case 8:
                    return StringTable.GetString4878();
                default:
                    return StringTable.GetString4879();
            }
        }

        /// <summary>
        /// These getters read the worker-thread snapshot, so during an event they show the state
        /// from that event's start, not later ticks.
        /// </summary>
        public string SymbolName
        {
            get
            {
                return symbol.Ad;
            }
        }

        internal string SymbolCode
        {
            get
            {
                return symbol.Kod;
            }
        }

        string IExpertHost.Symbol => symbol.Ad;

        internal SembolAnlik Symbol
        {
            get
            {
                return symbol;
            }
        }

        /// <summary>
        /// Gives an empty array rather than null before the first snapshot.
        /// </summary>
        internal Candle[] RawBars
        {
            get
            {
                return candles ?? new Candle[0];
            }
        }

        internal AccountMonitor GetHost
        {
            get
            {
                return monitor;
            }
        }

        public string Name
        {
            get
            {
                return symbol.Ad;
            }
        }

        public string Period
        {
            get
            {
                return symbol.Tf;
            }
        }

        public int Digits
        {
            get
            {
                return symbol.Fp;
            }
        }

        public double Bid
        {
            get
            {
                return symbol.Bid;
            }
        }

        public double Ask
        {
            get
            {
                return symbol.Ask;
            }
        }

        public double ContractSize
        {
            get
            {
                return symbol.Cs;
            }
        }

        public double MinVolume
        {
            get
            {
                return symbol.MinLot;
            }
        }

        public double MaxVolume
        {
            get
            {
                return symbol.MaxLot;
            }
        }

        public DateTime LastTick
        {
            get
            {
                // A Zaman of zero or less falls back to the current UTC time.
                if (symbol.Zaman <= 0)
                {
                    return DateTime.UtcNow;
                }
                return UnixTime.ToDateTime(symbol.Zaman);
            }
        }

        public Bar[] Bars
        {
            get
            {
                return bars ?? new Bar[0];
            }
        }

        /// <summary>
        /// Returns one output series of an indicator over the current candles. The key joins type,
        /// integer parameters, invariant-formatted double parameters, method and price; each
        /// component is cached under the key plus its index, so one calculation fills the cache for
        /// all components.
        /// </summary>
        public double[] Indicator(string tur, int[] intP, double[] dblP, string yontem, string fiyat, int bileseni)
        {
            string cacheKey = tur + StringTable.GetString609() + string.Join(StringTable.GetString599(), intP) + StringTable.GetString609() + string.Join(StringTable.GetString599(), dblP.Select(FormatDouble)) + StringTable.GetString609() + yontem + StringTable.GetString609() + fiyat;
            if (indicatorCache.TryGetValue(cacheKey + StringTable.GetString609() + bileseni, out var value))
            {
                return value;
            }
            // intP must hold at least four values; dblP may be shorter than three and leaves the
            // missing settings at their defaults.
            GostergeAyar gostergeAyar = new GostergeAyar
            {
                Tur = tur,
                Periyot = intP[0],
                Periyot2 = intP[1],
                Periyot3 = intP[2],
                Kaydirma = intP[3],
                Yontem = yontem,
                Fiyat = fiyat
            };
            if (dblP.Length > 0)
            {
                gostergeAyar.Sapma = dblP[0];
            }
            if (dblP.Length > 1)
            {
                gostergeAyar.Adim = dblP[1];
            }
            if (dblP.Length > 2)
            {
                gostergeAyar.Maks = dblP[2];
            }
            // Calculated over a new list copied from the worker's candle snapshot.
            List<double[]> list = IndicatorCatalog.Calculate(new List<Candle>(candles ?? new Candle[0]), gostergeAyar);
            for (int i = 0; i < list.Count; i++)
            {
                indicatorCache[cacheKey + StringTable.GetString609() + i] = list[i];
            }
            // A component index past the result count returns an empty array; that miss is not
            // cached, so each such call recalculates.
            if (bileseni >= list.Count)
            {
                return new double[0];
            }
            return list[bileseni];
        }

        /// <summary>
        /// Account getters read the snapshot from the event's start, or the one refreshed after a
        /// successful Trade.
        /// </summary>
        public double Balance
        {
            get
            {
                return account.Bakiye;
            }
        }

        public double Equity
        {
            get
            {
                return account.Varlik;
            }
        }

        public double Margin
        {
            get
            {
                return account.Marj;
            }
        }

        public double FreeMargin
        {
            get
            {
                return account.Serbest;
            }
        }

        public string Currency
        {
            get
            {
                return account.ParaBirimi;
            }
        }

        public string Login
        {
            get
            {
                return account.Login;
            }
        }

        public Position[] Positions
        {
            get
            {
                return account.Pozisyonlar;
            }
        }

        public Order[] Orders
        {
            get
            {
                return account.Emirler;
            }
        }

        /// <summary>
        /// Sent to the script as IslemIzni with every event; Trade checks the same conditions
        /// itself to return separate retcodes.
        /// </summary>
        public bool TradeAllowed
        {
            get
            {
                return monitor.IsBusy && Settings.AlgoIzin && monitor.IsRunning;
            }
        }

        private static bool HasLineNumber(StackFrame sf)
        {
            return sf.GetFileLineNumber() > 0;
        }

        /// <summary>
        /// Shows only the file name from the frame, not its full path.
        /// </summary>
        private static string FormatFrame(StackFrame sf)
        {
            return StringTable.GetString172() + Path.GetFileName(sf.GetFileName()) + StringTable.GetString703() + sf.GetFileLineNumber() + StringTable.GetString174();
        }

        public Deal[] History(DateTime from, DateTime to)
        {
            return monitor.GetDeals(from, to);
        }

        /// <summary>
        /// buy is not passed on; the value depends only on symbol, lot and price.
        /// </summary>
        public double MarginRequired(string sym, bool buy, double lot, double price)
        {
            return monitor.ComputeSymbolValue(sym, lot, price);
        }

        public double MarginIncrease(string sym, bool buy, double lot, double price)
        {
            // Judged against the current account snapshot.
            return monitor.CalculateHedgeImpact(account, sym, buy, lot, price);
        }

        public double SymbolBid(string sym)
        {
            return monitor.GetSymbolPrice(sym, false);
        }

        public double SymbolAsk(string sym)
        {
            return monitor.GetSymbolPrice(sym, true);
        }

        public void Log(string baslik, string metin)
        {
            monitor.RaiseTradeNotified(this, baslik, metin);
        }

        public void SetComment(string t)
        {
            monitor.RaisePositionNotified(this, t);
        }

        /// <summary>
        /// The first timer event is due ms after this call; ms of zero or less resets the deadline
        /// to MaxValue so Run waits indefinitely.
        /// </summary>
        public void SetTimer(int ms)
        {
            timerInterval = ms;
            nextTimer = ((ms > 0) ? DateTime.UtcNow.AddMilliseconds(ms) : DateTime.MaxValue);
        }

        /// <summary>
        /// Only flags a stop with reason 0; unlike Stop it neither signals nor waits, so a waiting
        /// Run ends at its next wake-up.
        /// </summary>
        public void Remove()
        {
            stopReason = 0;
            stopRequested = true;
        }

        /// <summary>
        /// Sends one trade request and maps the outcome to a numeric retcode; every path logs a
        /// line, and a success refreshes the account snapshot.
        /// </summary>
        public TradeResult Trade(string islem, string kaynak, Dictionary<string, object> akn, long magic, string comment)
        {
            string description = DescribeTrade(islem, akn);
            TradeResult tradeResult = new TradeResult();
            // Not busy or not allowed gives 10027 and a stopped monitor gives 10006, each logged
            // and returned without sending anything.
            if (!monitor.IsBusy || !Settings.AlgoIzin)
            {
                tradeResult.Retcode = 10027;
                tradeResult.Code = StringTable.GetString4880();
                tradeResult.Message = Translations.Translate(StringTable.GetString4881());
                monitor.RaiseMessageLogged(StringTable.GetString644() + monitor.ReadLogin + StringTable.GetString645() + description + StringTable.GetString323() + Translations.Translate(StringTable.GetString942()) + StringTable.GetString4036() + tradeResult.Message + StringTable.GetString171(), StringTable.GetString409());
                return tradeResult;
            }
            if (!monitor.IsRunning)
            {
                tradeResult.Retcode = 10006;
                tradeResult.Code = StringTable.GetString4882();
                tradeResult.Message = Translations.Translate(StringTable.GetString675());
                monitor.RaiseMessageLogged(StringTable.GetString644() + monitor.ReadLogin + StringTable.GetString645() + description + StringTable.GetString323() + Translations.Translate(StringTable.GetString942()) + StringTable.GetString4036() + tradeResult.Message + StringTable.GetString171(), StringTable.GetString409());
                return tradeResult;
            }
            DateTime utcNow = DateTime.UtcNow;
            // The symbol argument is replaced by the monitor's resolved code before sending; this
            // changes the caller's dictionary.
            if (akn != null && akn.ContainsKey(StringTable.GetString386()))
            {
                akn[StringTable.GetString386()] = monitor.ResolveSymbolCode(Convert.ToString(akn[StringTable.GetString386()]));
            }
            try
            {
                Dictionary<string, object> val = JsonHelper.AsDictionary(RestClient.SendRequest(monitor.ReadAccount, islem, kaynak, akn, ProgramName));
                tradeResult.Ok = true;
                tradeResult.Retcode = 10009;
                tradeResult.Message = JsonHelper.GetString(val, StringTable.GetString4265());
                // Result fields come from the first of three nested objects that is present.
                Dictionary<string, object> resultData = JsonHelper.AsDictionary(JsonHelper.GetValue(val, StringTable.GetString672())) ?? JsonHelper.AsDictionary(JsonHelper.GetValue(val, StringTable.GetString673())) ?? JsonHelper.AsDictionary(JsonHelper.GetValue(val, StringTable.GetString4883()));
                if (resultData != null)
                {
                    tradeResult.PositionId = JsonHelper.GetString(resultData, StringTable.GetString661());
                    tradeResult.Ticket = JsonHelper.GetString(resultData, StringTable.GetString662());
                    tradeResult.OrderId = JsonHelper.GetString(resultData, StringTable.GetString661());
                    // The price falls back to a second field when the first is zero or less.
                    tradeResult.Price = ((JsonHelper.GetDouble(resultData, StringTable.GetString1239()) > 0.0) ? JsonHelper.GetDouble(resultData, StringTable.GetString1239()) : JsonHelper.GetDouble(resultData, StringTable.GetString1273()));
                }
            }
            catch (ApiException ex)
            {
                tradeResult.Message = ex.Message;
                tradeResult.Code = JsonHelper.GetString(ex.Payload, StringTable.GetString1072());
                // Status 0 gives 10031, a specific error code gives 10026, 429 gives 10024, 400
                // gives 10013 and anything else 10006.
                tradeResult.Retcode = ((ex.StatusCode == 0) ? 10031 : ((tradeResult.Code == StringTable.GetString1074()) ? 10026 : ((ex.StatusCode == 429) ? 10024 : ((ex.StatusCode == 400) ? 10013 : 10006))));
            }
            catch (Exception unexpectedEx)
            {
                tradeResult.Retcode = 10031;
                tradeResult.Message = unexpectedEx.Message;
            }
            int elapsedMs = (int)(DateTime.UtcNow - utcNow).TotalMilliseconds;
            AccountMonitor q = monitor;
            q.RaiseMessageLogged(StringTable.GetString644() + monitor.ReadLogin + StringTable.GetString645() + description + (tradeResult.Ok ? (StringTable.GetString323() + Translations.Translate(StringTable.GetString646()) + ((tradeResult.Ticket != null && tradeResult.Ticket.Length > 0) ? (StringTable.GetString666() + tradeResult.Ticket) : StringTable.GetString18())) : (StringTable.GetString323() + Translations.Translate(StringTable.GetString942()) + StringTable.GetString4036() + tradeResult.Message + StringTable.GetString171())) + StringTable.GetString172() + elapsedMs + StringTable.GetString4884() + ProgramName + StringTable.GetString174(), tradeResult.Ok ? StringTable.GetString324() : StringTable.GetString320());
            if (tradeResult.Ok)
            {
                // Metadata goes to the position id or, for a matching kaynak, the order id, and is
                // saved only when that id exists and a magic number or comment is set.
                string metaTargetId = (islem.EndsWith(StringTable.GetString4885()) ? tradeResult.PositionId : ((islem.EndsWith(StringTable.GetString4886()) && kaynak == StringTable.GetString1070()) ? tradeResult.OrderId : null));
                if (!string.IsNullOrEmpty(metaTargetId) && (magic != 0L || !string.IsNullOrEmpty(comment)))
                {
                    monitor.SaveTradeMeta(metaTargetId, magic, comment ?? StringTable.GetString18(), ProgramName);
                }
                // Refreshed at once so the account getters show the trade's effect within the same
                // event.
                monitor.RefreshSnapshot();
                account = monitor.Snapshot;
            }
            return tradeResult;
        }

        /// <summary>
        /// Builds a log description chosen by the operation's suffix; its kaynak parameter receives
        /// Trade's islem, and missing arguments become a table string, formatted with invariant
        /// culture.
        /// </summary>
        private string DescribeTrade(string kaynak, Dictionary<string, object> akn)
        {
            CultureInfo cik = CultureInfo.InvariantCulture;
            Func<string, string> tsl = delegate (string b)
            {
                if (akn != null && akn.ContainsKey(b))
                {
                    return Convert.ToString(akn[b], cik);
                }
                return StringTable.GetString18();
            };
            if (kaynak.EndsWith(StringTable.GetString4885()))
            {
                return StringTable.GetString4887() + tsl(StringTable.GetString654()).ToLowerInvariant() + StringTable.GetString323() + tsl(StringTable.GetString353()) + StringTable.GetString323() + monitor.ResolveSymbolName(tsl(StringTable.GetString386()));
            }
            if (kaynak.EndsWith(StringTable.GetString4888()))
            {
                return StringTable.GetString4889() + monitor.ResolvePositionTicket(tsl(StringTable.GetString667()));
            }
            if (kaynak.EndsWith(StringTable.GetString4890()))
            {
                return StringTable.GetString4891() + tsl(StringTable.GetString353()) + StringTable.GetString4892() + monitor.ResolvePositionTicket(tsl(StringTable.GetString667()));
            }
            if (kaynak.EndsWith(StringTable.GetString4893()))
            {
                return StringTable.GetString4894() + tsl(StringTable.GetString4895()) + StringTable.GetString174();
            }
            if (kaynak.EndsWith(StringTable.GetString4896()))
            {
                return StringTable.GetString4897() + monitor.ResolvePositionTicket(tsl(StringTable.GetString667())) + StringTable.GetString2482() + tsl(StringTable.GetString668()) + StringTable.GetString4898() + tsl(StringTable.GetString669());
            }
            if (kaynak.EndsWith(StringTable.GetString4886()) && akn != null)
            {
                return CaseConverter.ToSpacedWords(tsl(StringTable.GetString658())) + StringTable.GetString323() + tsl(StringTable.GetString353()) + StringTable.GetString323() + monitor.ResolveSymbolName(tsl(StringTable.GetString386())) + StringTable.GetString4899() + tsl(StringTable.GetString659());
            }
            // Fallback uses the text after the last '/', or the whole string when there is none,
            // since LastIndexOf then returns -1.
            return ((akn == null) ? StringTable.GetString4901() : StringTable.GetString4900()) + kaynak.Substring(kaynak.LastIndexOf('/') + 1);
        }

        /// <summary>
        /// Invariant formatting keeps cache keys the same under any locale, 2.5 staying 2.5 rather
        /// than 2,5.
        /// </summary>
        private static string FormatDouble(double v)
        {
            return v.ToString(CultureInfo.InvariantCulture);
        }
    }
}
