/*
 * Loads an indicator class from a compiled assembly, runs it against an IndicatorHost and turns
 * its buffers into an OzelSonuc for the chart. Candles arrive through PushSymbolData, as
 * kept-plus-new candle arrays, or through SyncBars, as a Bar array from an expert host. Both
 * rewrite host.Candles, record firstChangedBar, then call UpdateHostBars and Calculate. Calculate
 * loads the type and runs Initialize the first time, then RunCalculation fills the series and
 * calls whichever OnCalculate form Initialize detected, with prevCalculated and lastBarCount
 * carried between calls. Once Fail sets failed, pushes only return the stored error result until
 * SyncBars sees a symbol or timeframe change. Every call into indicator code goes through SafeRun.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Threading;
using App.Hosting;
using ZalvaRa.Ea;
using ZalvaRa.Terminal;

namespace App {
    // Derlenmiş bir MT5 / MT4 göstergesi (tam) — çalışma yaşam döngüsü.
    internal sealed class IndicatorRunner {
        /// <summary>
        /// Put in Hata when the rebuilt candle list does not hold totalCount candles; the list is
        /// cleared first, so the next push takes the full-replacement path because keepCount then
        /// exceeds the list count.
        /// </summary>
        internal const string DataMismatchMarker = "#tam-veri";
        public readonly string AssemblyName;

        private Type indicatorType;
        private ExpertBase expert;
        private GostergeCekirdek core;
        private int language;
        private bool hasFullCalculate, hasShortCalculate, hasOnTick;      // hangi hesap imzasını kullanır?
        private Mql5Indicator mql5;
        private Mql4Indicator mql4;
        private Indicator indicator;
        /// <summary>
        /// Once true, PushSymbolData and SyncBars skip calculation and keep LastResult; only the
        /// chart-change branch in SyncBars clears it.
        /// </summary>
        private bool failed;
        /// <summary>
        /// Set by DescribeInputs and not cleared anywhere here; while set, Initialize skips its
        /// success log message.
        /// </summary>
        private bool describeOnly;
        /// <summary>
        /// prevCalculated is passed as prev_calculated and holds the last accepted OnCalculate
        /// return, with 0 forcing a full recalculation; lastBarCount is the bar count of the
        /// previous run and feeds IndicatorCounted.
        /// </summary>
        private int prevCalculated, lastBarCount;
        /// <summary>
        /// Fingerprint of the last Bar array seen by SyncBars, so identical repeated calls return
        /// without recalculating.
        /// </summary>
        private string lastSyncKey;

        /// <summary>
        /// Used only for indicators that derive from Indicator rather than the MQL4/MQL5 bases;
        /// Time holds seconds, not milliseconds.
        /// </summary>
        private readonly IndicatorData data = new IndicatorData {
            Time = new long[0], Open = new double[0], High = new double[0],
            Low = new double[0], Close = new double[0], Volume = new long[0]
        };
        /// <summary>
        /// Series handed to the full OnCalculate form; their AsSeries flag is set in Initialize
        /// from the core language.
        /// </summary>
        private readonly MqlArray<long> times = new MqlArray<long>(0), tickVolumes = new MqlArray<long>(0), realVolumes = new MqlArray<long>(0);
        private readonly MqlArray<double> opens = new MqlArray<double>(0), highs = new MqlArray<double>(0), lows = new MqlArray<double>(0), closes = new MqlArray<double>(0), appliedPrices = new MqlArray<double>(0);
        private readonly MqlArray<int> spreads = new MqlArray<int>(0);

        /// <summary>
        /// Candle.Ts values are milliseconds since this instant; Bar times are rebuilt from it.
        /// </summary>
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly IndicatorHost host = new IndicatorHost();

        private readonly object[] inputValues;
        /// <summary>
        /// When inputs is non-null, ApplyInputs uses its entries by position and ignores the
        /// dictionary passed later; a null prefix becomes an empty string.
        /// </summary>
        public IndicatorRunner(string assemblyPath, string prefix, object[] inputs) { AssemblyName = assemblyPath; inputValues = inputs; host.Prefix = prefix ?? ""; }
        private GrafikAnlik chart;
        /// <summary>
        /// Index of the first candle that may differ from the previous calculation; UpdateHostBars
        /// and FillSeries rewrite from here onward when working incrementally.
        /// </summary>
        private int firstChangedBar;
        public string LastError { get; private set; }
        public OzelSonuc LastResult { get; private set; }

        /// <summary>
        /// Keeps the first keepCount candles and appends the new ones, e.g. a 100-candle list with
        /// keepCount 99 and two new candles drops one, appends two and ends with 101, which
        /// totalCount must equal. Chart state is stored even when the runner has already failed.
        /// </summary>
        public OzelSonuc PushSymbolData(SembolAnlik symbol, Candle[] candles, int keepCount, int totalCount, bool reset,
                            Dictionary<string, string> inputs, string priceType, GrafikAnlik chartState = null) {
            if (symbol != null) host.Symbol = symbol;
            if (chartState != null) {
                chart = chartState;
                MqlBase mqlBase;
                if ((mqlBase = expert as MqlBase) != null) mqlBase._Grafik = chartState;
            }
            if (failed) return LastResult;
            var list = host.Candles;
            bool incremental;
            // keepCount 0, a keepCount larger than the current list, or an explicit reset rebuilds
            // the list from scratch and forces a non-incremental calculation.
            if (reset || keepCount > list.Count || keepCount == 0) {
                list.Clear();
                list.AddRange(candles);
                firstChangedBar = 0;
                incremental = false;
            } else {
                // Drops everything after the kept prefix, including a last bar that the incoming
                // candles replace.
                list.RemoveRange(keepCount, list.Count - keepCount);
                list.AddRange(candles);
                firstChangedBar = keepCount;
                incremental = true;
            }
            if (list.Count != totalCount) {
                list.Clear();
                return new OzelSonuc { Hata = DataMismatchMarker };
            }
            // Host bars are refreshed before Calculate so the indicator reads the same data
            // through the host as through its series.
            UpdateHostBars(incremental);
            Calculate(incremental, inputs, priceType);
            return LastResult;
        }

        public void SyncBars(Bar[] bars, IExpertHost expertHost) {
            int count = bars.Length;
            // The "R" format round-trips the doubles, so any change in the last bar's close, high
            // or low gives a different key, as do count, first and last times, volume, symbol and
            // period.
            string key = count == 0
                ? "0"
                : count + "|" + bars[0].Time.Ticks + "|" + bars[count - 1].Time.Ticks + "|"
                  + bars[count - 1].Close.ToString("R") + "|" + bars[count - 1].High.ToString("R")
                  + "|" + bars[count - 1].Low.ToString("R") + "|" + bars[count - 1].Volume
                  + "|" + expertHost.Symbol + "|" + expertHost.Period;
            if (key == lastSyncKey) return;
            lastSyncKey = key;
            // A symbol or timeframe change tears the indicator down with REASON_CHARTCHANGE and clears the
            // failure, so the next Calculate builds a fresh instance for the new series.
            if (host.Symbol.Ad != expertHost.Symbol || host.Symbol.Tf != expertHost.Period) {
                Deinitialize(ExpertBase.REASON_CHARTCHANGE);
                failed = false;
                LastError = null;
            }
            // Rebuilt on every changed call so Bid, Ask and the other symbol properties stay
            // current, even when the runner has failed.
            host.Symbol = new SembolAnlik {
                Kod = expertHost.Symbol, Ad = expertHost.Symbol, Tf = expertHost.Period, Fp = expertHost.Digits,
                Bid = expertHost.Bid, Ask = expertHost.Ask, Cs = expertHost.ContractSize, MinLot = expertHost.MinVolume, MaxLot = expertHost.MaxVolume
            };
            if (failed) return;

            var list = host.Candles;
            int known = list.Count;
            // Converts a Bar to a Candle with Ts in milliseconds since the epoch, matching what
            // PushSymbolData supplies.
            Func<int, Candle> toCandle = (int index) => new Candle {
                Ts = (long) (bars[index].Time - Epoch).TotalMilliseconds,
                O = bars[index].Open, H = bars[index].High, L = bars[index].Low, C = bars[index].Close, V = bars[index].Volume
            };
            // Incremental only if the new array is at least as long and its first and last known
            // timestamps match, e.g. 100 known candles and 101 new bars with equal bar 0 and bar
            // 99 times; count 0 with known candles falls to a full rebuild.
            bool incremental = known > 0 && count >= known && toCandle(0).Ts == list[0].Ts && toCandle(known - 1).Ts == list[known - 1].Ts;
            if (!incremental) {
                list.Clear();
                for (int index = 0; index < count; index++) list.Add(toCandle(index));
                firstChangedBar = 0;
            } else {
                // The last known bar is rewritten because it may still be forming; bars past it
                // are appended.
                firstChangedBar = known - 1;
                list[firstChangedBar] = toCandle(firstChangedBar);
                for (int index = known; index < count; index++) list.Add(toCandle(index));
            }
            UpdateHostBars(incremental);
            Calculate(incremental, null, "close");
        }

        /// <summary>
        /// Loads the type, reads its description and input descriptors, then runs Initialize once
        /// with the given inputs to collect display metadata, and finally deinitializes with
        /// REASON_PROGRAM. Meta becomes the init exception text, the failure result or a normal
        /// BuildResult, so no calculation runs here.
        /// </summary>
        public KumTanim DescribeInputs(Dictionary<string, string> inputs) {
            var result = new KumTanim();
            describeOnly = true;

            string loadError = LoadIndicatorType();
            if (loadError != null) {
                result.Meta = new OzelSonuc { Hata = loadError, Ad = host.Prefix, KisaAd = host.Prefix };
                return result;
            }
            try {
                result.Hakkinda = ExpertCompiler.GetExpertDescription(indicatorType) ?? "";
                result.Girdiler = ExpertCompiler.GetInputParameters(indicatorType).Select(ToInput).ToArray();
            } catch (Exception ex) {
                result.Meta = new OzelSonuc { Hata = DescribeException(ex), Ad = host.Prefix, KisaAd = host.Prefix };
                return result;
            }

            string initError = SafeRun(delegate {
                Initialize(inputs);
            });
            result.Meta = initError != null ? new OzelSonuc { Hata = initError, Ad = host.Prefix, KisaAd = host.Prefix } : (failed ? LastResult : BuildResult());
            // Tells the caller whether the indicator uses the short single-price OnCalculate form.
            result.Kisa = hasShortCalculate;
            Deinitialize(ExpertBase.REASON_PROGRAM);
            return result;
        }

        /// <summary>
        /// Returns null before initialization or when no buffer is registered under that index.
        /// </summary>
        public double[] GetBuffer(int index) {
            if (core == null) return null;
            if (!core.Tamponlar.TryGetValue(index, out GostergeTampon buffer)) return null;
            return buffer.Dizi.Ham();
        }

        /// <summary>
        /// Mirrors host.Candles into host.BarData. When the length changes it allocates a new array
        /// and, if incremental, copies only the bars before firstChangedBar, e.g. old length 100,
        /// new 101, firstChangedBar 99: 99 bars are copied and bars 99 and 100 rebuilt. ClearCache
        /// runs after every update.
        /// </summary>
        private void UpdateHostBars(bool incremental) {
            var list = host.Candles;
            int count = list.Count;
            var bars = host.BarData;
            if (bars.Length != count) {
                var resized = new Bar[count];
                int keep = incremental ? Math.Min(bars.Length, firstChangedBar) : 0;
                Array.Copy(bars, resized, Math.Max(0, keep));
                bars = resized;
                host.BarData = bars;
            }
            for (int index = incremental ? firstChangedBar : 0; index < count; index++) {
                var candle = list[index];
                bars[index] = new Bar {
                    Time = Epoch.AddMilliseconds(candle.Ts), Open = candle.O, High = candle.H, Low = candle.L, Close = candle.C, Volume = candle.V
                };
            }
            host.ClearCache();
        }

        private void FillSeries(string priceType) {
            var list = host.Candles;
            int count = list.Count;
            int start = firstChangedBar;
            // A shrinking list or a start at bar 0 resets the series completely, and the write
            // loop then starts at 0.
            bool resetAll = times.Length > count || start == 0;
            times.Boyutla(count, 0L, resetAll);
            opens.Boyutla(count, 0.0, resetAll);
            highs.Boyutla(count, 0.0, resetAll);
            lows.Boyutla(count, 0.0, resetAll);
            closes.Boyutla(count, 0.0, resetAll);
            tickVolumes.Boyutla(count, 0L, resetAll);
            realVolumes.Boyutla(count, 0L, resetAll);
            spreads.Boyutla(count, 0, resetAll);
            appliedPrices.Boyutla(count, 0.0, resetAll);
            if (resetAll) start = 0;
            for (int index = start; index < count; index++) {
                var candle = list[index];
                // Candle times are milliseconds but the series hold seconds, e.g. 1700000000123
                // becomes 1700000000.
                long seconds = candle.Ts / 1000;
                times.HamYaz(index, seconds);
                opens.HamYaz(index, candle.O);
                highs.HamYaz(index, candle.H);
                lows.HamYaz(index, candle.L);
                closes.HamYaz(index, candle.C);
                tickVolumes.HamYaz(index, candle.V);
                appliedPrices.HamYaz(index, AppliedPrice(candle, priceType));
            }
            // Array.Resize keeps existing values, so only bars from start onward need rewriting.
            if (indicator != null) {
                if (data.Close.Length != count) {
                    Array.Resize(ref data.Time, count);
                    Array.Resize(ref data.Open, count);
                    Array.Resize(ref data.High, count);
                    Array.Resize(ref data.Low, count);
                    Array.Resize(ref data.Close, count);
                    Array.Resize(ref data.Volume, count);
                }
                for (int index = start; index < count; index++) {
                    var candle = list[index];
                    data.Time[index] = candle.Ts / 1000;
                    data.Open[index] = candle.O;
                    data.High[index] = candle.H;
                    data.Low[index] = candle.L;
                    data.Close[index] = candle.C;
                    data.Volume[index] = candle.V;
                }
                data.Count = count;
            }
        }

        /// <summary>
        /// Unknown names, including "close", give the close; e.g. H 12, L 8, C 11 gives typical
        /// 31/3 ≈ 10.33 and weighted 42/4 = 10.5.
        /// </summary>
        private static double AppliedPrice(Candle candle, string priceType) {
            switch (priceType) {
                case "open":    return candle.O;
                case "high":    return candle.H;
                case "low":     return candle.L;
                case "median":  return (candle.H + candle.L) / 2;
                case "typical": return (candle.H + candle.L + candle.C) / 3;
                case "weighted":return (candle.H + candle.L + 2 * candle.C) / 4;
                default:        return candle.C;
            }
        }

        /// <summary>
        /// Runs only until a type is found. It prefers a type marked EaMain, otherwise the first
        /// candidate with top-level types before nested ones. Returns null on success, or error
        /// text.
        /// </summary>
        private string LoadIndicatorType() {
            if (indicatorType != null) return null;
            try {
                var assembly = Assembly.Load(AssemblyName);
                var candidates = assembly.GetTypes().Where(IsCandidate).ToList();
                indicatorType = candidates.FirstOrDefault(IsMainClass) ?? candidates.OrderBy(NestingOrder).FirstOrDefault();
                return indicatorType == null ? Translations.Translate("no class derived from ZalvaRa.Ea.Indicator") : null;
            } catch (Exception ex) {
                return DescribeException(ex);
            }
        }

        /// <summary>
        /// The first call after construction or Deinitialize loads the type and zeroes the
        /// counters. Initialization and calculation then run in one SafeRun, and any exception text
        /// fails the runner with logging.
        /// </summary>
        private void Calculate(bool incremental, Dictionary<string, string> inputs, string priceType) {
            if (expert == null) {
                string loadError = LoadIndicatorType();
                if (loadError != null) {
                    Fail(loadError, true);
                    return;
                }
                prevCalculated = 0;
                lastBarCount = 0;
            }
            // Captured before the delegate runs, because Initialize assigns expert.
            bool needsExpert = expert == null;
            // A non-incremental update makes the indicator recalculate every bar.
            if (!incremental) prevCalculated = 0;
            string error = SafeRun(delegate {
                if (needsExpert) Initialize(inputs);
                if (failed) return;
                RunCalculation(priceType);
            });
            if (error != null) {
                Fail(error, true);
                return;
            }
            // Initialize can call Fail without throwing, so failed is checked rather than relying
            // on error alone.
            if (!failed) LastResult = BuildResult();
        }

        /// <summary>
        /// Makes the current expert MqlBase.Aktif for the call and restores the previous value in
        /// finally, also when an exception propagates. Thread aborts and CozumGerekli, including
        /// one wrapped in TargetInvocationException, propagate; any other exception becomes message
        /// text.
        /// </summary>
        private string SafeRun(Action action) {
            MqlBase previous = MqlBase.Aktif;
            try {
                MqlBase.Aktif = expert as MqlBase;
                action();
                return null;
            } catch (ThreadAbortException) {
                throw;
            } catch (CozumGerekli) {
                throw;
            } catch (TargetInvocationException ex) {
                if (ex.InnerException is CozumGerekli) throw ex.InnerException;
                return DescribeException(ex);
            } catch (Exception ex) {
                return DescribeException(ex);
            } finally {
                MqlBase.Aktif = previous;
            }
        }

        /// <summary>
        /// Accepts concrete types that IndicatorCache.IsIndicatorType recognises.
        /// </summary>
        private static bool IsCandidate(Type type) {
            return !type.IsAbstract && IndicatorCache.IsIndicatorType(type);
        }

        private static bool IsMainClass(Type type) {
            return Attribute.IsDefined(type, typeof(EaMainAttribute));
        }

        /// <summary>
        /// Sort key that puts top-level types before nested ones.
        /// </summary>
        private static int NestingOrder(Type type) {
            return type.IsNested ? 1 : 0;
        }

        /// <summary>
        /// Walks the input descriptors in order. Positional inputValues win; the position only
        /// advances for parameters whose field exists, and a failed conversion leaves the value
        /// null. Otherwise a dictionary entry keyed by field name is parsed, with failures logged
        /// as warnings. A static parameter still without a value gets its descriptor default. A
        /// non-static one keeps its field initializer, and failures to set a field are ignored.
        /// </summary>
        private void ApplyInputs(Dictionary<string, string> inputs) {
            var parameters = ExpertCompiler.GetInputParameters(indicatorType);
            int position = 0;
            foreach (var parameter in parameters) {
                var field = indicatorType.GetField(parameter.FieldName,
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                if (field == null) continue;
                object value = null;
                if (inputValues != null) {
                    if (position < inputValues.Length) {
                        try { value = Convert.ChangeType(inputValues[position], field.FieldType, System.Globalization.CultureInfo.InvariantCulture); } catch { }
                    }
                    position++;
                } else if (inputs != null && inputs.TryGetValue(parameter.FieldName, out string text)) {
                    try { value = ExpertCompiler.ParseValue(text, parameter.ValueType); }
                    catch { host.Log(string.Format(Translations.Translate("invalid input value {0}={1}"), parameter.DisplayName, text), "uyari"); }
                }
                if (value == null && parameter.IsStatic) {
                    try { value = ExpertCompiler.ParseValue(parameter.Value, parameter.ValueType); } catch { }
                }
                if (value != null) {
                    try { field.SetValue(field.IsStatic ? (object) null : expert, value); } catch { }
                }
            }
        }

        /// <summary>
        /// Order matters: inputs are applied before Bagla and OnInit so OnInit sees them, and
        /// _Ozellikler runs before OnInit. A nonzero OnInit result fails the runner with logging.
        /// Wrong-kind and missing-OnCalculate failures are not logged.
        /// </summary>
        private void Initialize(Dictionary<string, string> inputs) {
            expert = (ExpertBase) Activator.CreateInstance(indicatorType);
            ApplyInputs(inputs);
            expert.Bagla(host);
            MqlBase.Aktif = expert as MqlBase;
            if (chart != null && expert is MqlBase mqlBase) mqlBase._Grafik = chart;
            mql5 = expert as Mql5Indicator;
            mql4 = expert as Mql4Indicator;
            indicator = expert as Indicator;
            core = mql5 != null ? mql5.Core : mql4 != null ? mql4.Core : indicator != null ? indicator.Core : null;
            if (core == null) {
                Fail(Translations.Translate("not an indicator"), false);
                return;
            }
            language = core.Language;
            if (mql5 != null) mql5._Ozellikler();
            else if (mql4 != null) mql4._Ozellikler();
            int initResult = expert.OnInit();
            if (initResult != 0) {
                Fail(string.Format(Translations.Translate("initialization failed ({0})"), initResult), true);
                return;
            }
            core.Yerlestir();

            Type type = indicatorType;
            // An overload counts only if a method with that exact signature is declared somewhere
            // other than the given base class, i.e. the indicator supplies it.
            Func<Type[], Type, bool> hasOverload = (signature, baseType) => {
                MethodInfo method = type.GetMethod("OnCalculate", signature);
                return method != null && method.DeclaringType != baseType;
            };
            Type[] fullSignature = { typeof(int), typeof(int), typeof(MqlArray<long>), typeof(MqlArray<double>), typeof(MqlArray<double>), typeof(MqlArray<double>), typeof(MqlArray<double>), typeof(MqlArray<long>), typeof(MqlArray<long>), typeof(MqlArray<int>) };
            // MQL5 prefers the full form and falls back to the four-argument single-price form;
            // MQL4 falls back to an OnTick not declared on ExpertBase. Indicator subclasses skip
            // this check.
            if (mql5 != null) {
                hasFullCalculate = hasOverload(fullSignature, typeof(Mql5Indicator));
                hasShortCalculate = !hasFullCalculate && hasOverload(
                    new[] { typeof(int), typeof(int), typeof(int), typeof(MqlArray<double>) }, typeof(Mql5Indicator));
            } else if (mql4 != null) {
                hasFullCalculate = hasOverload(fullSignature, typeof(Mql4Indicator));
                MethodInfo onTick = type.GetMethod("OnTick", Type.EmptyTypes);
                hasOnTick = !hasFullCalculate && onTick != null && onTick.DeclaringType != typeof(ExpertBase);
            }
            if (mql5 != null && !hasFullCalculate && !hasShortCalculate || mql4 != null && !hasFullCalculate && !hasOnTick) {
                Fail(Translations.Translate("the indicator has no OnCalculate() function"), false);
                return;
            }

            // Only core language 4 flags the series arrays AsSeries.
            bool asSeries = language == 4;
            times.AsSeries = tickVolumes.AsSeries = realVolumes.AsSeries = asSeries;
            opens.AsSeries = highs.AsSeries = lows.AsSeries = closes.AsSeries = appliedPrices.AsSeries = asSeries;
            spreads.AsSeries = asSeries;

            if (!describeOnly) {
                Log(Translations.Translate("loaded successfully") + " (" + Translations.Translate("restricted area") + ")", "bilgi");
            }
        }

        /// <summary>
        /// Fills the series from firstChangedBar and prepares the core, resetting it when
        /// prevCalculated is 0. IndicatorCounted is one less than the previous bar count so the
        /// last bar is recounted, e.g. 100 bars last run gives 99. The short MQL5 form gets begin 0
        /// and the applied prices, and the OnTick path reports every bar as calculated.
        /// </summary>
        private void RunCalculation(string priceType) {
            int count = host.Candles.Count;
            FillSeries(priceType);
            core.Hazirla(count, prevCalculated == 0);
            core.IndicatorCounted = prevCalculated > 0 ? Math.Max(0, lastBarCount - 1) : 0;
            int calculated;
            if (mql5 != null) {
                calculated = hasFullCalculate
                    ? mql5.OnCalculate(count, prevCalculated, times, opens, highs, lows, closes, tickVolumes, realVolumes, spreads)
                    : mql5.OnCalculate(count, prevCalculated, 0, appliedPrices);
            } else if (mql4 != null) {
                if (hasFullCalculate) {
                    calculated = mql4.OnCalculate(count, prevCalculated, times, opens, highs, lows, closes, tickVolumes, realVolumes, spreads);
                } else {
                    mql4.OnTick();
                    calculated = count;
                }
            } else {
                calculated = indicator.OnCalculate(count, prevCalculated, data);
            }
            // A return outside 0..count is stored as 0, e.g. 105 for 101 bars, so the next run
            // recalculates everything.
            prevCalculated = calculated < 0 || calculated > count ? 0 : calculated;
            lastBarCount = count;
        }

        /// <summary>
        /// Copies a buffer into a count-length array, marking bars as NaN before the drawing's
        /// Baslangic, past the raw buffer's end, or at the empty value, at magnitudes of 1e300 or
        /// more, or at int.MaxValue. E.g. Baslangic 14 blanks bars 0 to 13. A missing buffer gives
        /// an all-NaN series.
        /// </summary>
        private double[] ReadBuffer(int bufferIndex, GostergeCizim drawing, int count) {
            if (!core.Tamponlar.TryGetValue(bufferIndex, out GostergeTampon buffer))
                return EmptySeries(count);
            double[] raw = buffer.Dizi.Ham();
            double[] result = new double[count];
            double empty = drawing.EmptyValue;
            for (int index = 0; index < count; index++) {
                double value = index < raw.Length ? raw[index] : double.NaN;
                result[index] = index < drawing.Baslangic || double.IsNaN(value) || value == empty
                         || value >= 1e300 || value <= -1e300 || value == int.MaxValue
                         ? double.NaN : value;
            }
            return result;
        }

        private static double[] EmptySeries(int count) {
            var result = new double[count];
            for (int index = 0; index < count; index++) result[index] = double.NaN;
            return result;
        }

        /// <summary>
        /// Unwraps reflection and type-initializer wrappers to the real cause. Security and
        /// member-access errors are reported as blocked by the restricted area; anything else shows
        /// its type name and message.
        /// </summary>
        internal static string DescribeException(Exception exception) {
            Exception e = exception;
            while ((e is TargetInvocationException || e is TypeInitializationException) && e.InnerException != null)
                e = e.InnerException;
            if (e is SecurityException || e is MemberAccessException)
                return Translations.Translate("blocked by the restricted area") + ": " + e.Message;
            return Translations.Translate("critical error") + ": " + e.GetType().Name + ": " + e.Message;
        }

        private void Fail(string message, bool log) {
            LastError = message;
            failed = true;
            // Keeps the previous AltPencere value so the error result targets the same kind of
            // pane.
            LastResult = new OzelSonuc { Hata = message, Ad = host.Prefix, KisaAd = host.Prefix, AltPencere = LastResult != null && LastResult.AltPencere };
            if (log) Log(message, "hata");
        }

        private void Log(string message, string level) {
            host.Log(message, level);
        }

        /// <summary>
        /// Returns null when the indicator is not running, has failed, or is not an MqlBase.
        /// _OlayOncesi runs before OnChartEvent, and its output is then read with _CiktiAl. An
        /// exception fails the runner and is returned in Hata.
        /// </summary>
        public ProgramCikti SendChartEvent(int id, long lparam, double dparam, string sparam, string detail, GrafikAnlik chartState) {
            var mqlBase = expert as MqlBase;
            if (expert == null || failed) return null;
            if (chartState != null) {
                chart = chartState;
                if (mqlBase != null) mqlBase._Grafik = chartState;
            }
            if (mqlBase != null) mqlBase._OlayOncesi(id, sparam, detail);
            string error = SafeRun(delegate { expert.OnChartEvent(id, lparam, dparam, sparam); });
            if (error != null) { Fail(error, true); return new ProgramCikti { Hata = error }; }
            return mqlBase == null ? null : mqlBase._CiktiAl();
        }

        /// <summary>
        /// Clears the references and counters before calling OnDeinit, so the runner is reset even
        /// if OnDeinit throws; errors from SafeRun are discarded. failed and the loaded type are
        /// left as they are. _GlobalYik runs only when OnDeinit returns normally.
        /// </summary>
        public void Deinitialize(int reason) {
            var previous = expert;
            expert = null;
            core = null;
            mql4 = null;
            mql5 = null;
            indicator = null;
            prevCalculated = 0;
            lastBarCount = 0;
            if (previous == null) return;
            SafeRun(delegate {
                MqlBase.Aktif = previous as MqlBase;
                previous.OnDeinit(reason);
                (previous as MqlBase)?._GlobalYik();
            });
        }

        /// <summary>
        /// Maps a descriptor to a KumGirdi, naming the value type for bool and string directly,
        /// taking other known types from the string table, and falling back to the type name. Enum
        /// types also list their names as options.
        /// </summary>
        private static KumGirdi ToInput(ExpertCompiler.InputDescriptor descriptor) {
            return new KumGirdi { Alan = descriptor.FieldName, Ad = descriptor.DisplayName, Varsayilan = descriptor.Value, Statik = descriptor.IsStatic,
                Tur = descriptor.ValueType == typeof(bool) ? "bool" : descriptor.ValueType.IsEnum ? Resources.StringTable.YX()
                    : descriptor.ValueType == typeof(int) ? Resources.StringTable.yF() : descriptor.ValueType == typeof(long) ? Resources.StringTable.yG()
                    : descriptor.ValueType == typeof(double) || descriptor.ValueType == typeof(float) ? Resources.StringTable.yj()
                    : descriptor.ValueType == typeof(string) ? "string" : descriptor.ValueType.Name,
                Secenekler = descriptor.ValueType.IsEnum ? Enum.GetNames(descriptor.ValueType) : new string[0] };
        }

        private static bool IsNotNaN(double value) {
            return !double.IsNaN(value);
        }

        /// <summary>
        /// Copies pane, range, digits and level settings from the core, dropping NaN levels and
        /// setting a level color only when SeviyeRenk is not negative. Each drawing with a
        /// nonnegative DrawType becomes a plot with one value series per slot its draw type needs,
        /// and buffers missing for a slot give an all-NaN series. For MqlBase indicators the
        /// program output and objects are attached.
        /// </summary>
        private OzelSonuc BuildResult() {
            int count = host.Candles.Count;
            var result = new OzelSonuc {
                Ad = host.Prefix,
                AltPencere = core.AltPencere,
                Min = core.Min, Max = core.Max, Basamak = core.Basamak,
                KisaAd = string.IsNullOrEmpty(core.KisaAd) ? host.Prefix : core.KisaAd,
                Seviyeler = core.Seviyeler.Where(IsNotNaN).ToArray(),
                SeviyeMetin = core.SeviyeMetin.ToArray(),
                SeviyeRenk = core.SeviyeRenk >= 0 ? (System.Drawing.Color?) GostergeSabit.Argb(core.SeviyeRenk) : null,
                SeviyeStil = core.SeviyeStil,
                SeviyeKalinlik = core.SeviyeKalinlik
            };
            for (int index = 0; index < core.Cizimler.Count; index++) {
                var drawing = core.Cizimler[index];
                if (drawing.DrawType < 0) continue;
                int valueCount = GostergeSabit.VeriSayisi(drawing.DrawType);
                var plot = new OzelCizim {
                    Tur = drawing.DrawType, Stil = drawing.Stil, Kalinlik = drawing.Kalinlik,
                    Ok = drawing.ArrowCode, OkKaydir = drawing.OkKaydir, Kaydirma = drawing.Kaydirma, Indeks = index,
                    Etiket = string.IsNullOrEmpty(drawing.Etiket) ? (core.Cizimler.Count > 1 ? result.KisaAd + " " + (index + 1) : result.KisaAd) : drawing.Etiket,
                    Renkler = (drawing.Renkler ?? new[] { GostergeSabit.Palet[index % GostergeSabit.Palet.Length] }).Select(GostergeSabit.Argb).ToArray(),
                    V = new double[valueCount][]
                };
                for (int valueIndex = 0; valueIndex < valueCount; valueIndex++)
                    plot.V[valueIndex] = valueIndex < drawing.Tampon.Length ? ReadBuffer(drawing.Tampon[valueIndex], drawing, count) : EmptySeries(count);
                // For colored draw types the buffer right after the value buffers holds per-bar
                // color indexes, copied up to count entries.
                if (GostergeSabit.Renkli(drawing.DrawType) && drawing.Tampon.Length > valueCount && core.Tamponlar.TryGetValue(drawing.Tampon[valueCount], out var colorBuffer)) {
                    double[] colorIndexes = colorBuffer.Dizi.Ham();
                    plot.RenkIdx = new double[count];
                    Array.Copy(colorIndexes, plot.RenkIdx, Math.Min(count, colorIndexes.Length));
                }
                result.Cizimler.Add(plot);
                // Adds data-window columns. Four-value drawings get Open/High/Low/Close suffixes.
                // Otherwise a ';'-separated label is used only when it has exactly valueCount
                // parts, e.g. "Upper;Lower" gives two names, while "Band" with two values gives
                // "Band" and "Band 2".
                if (drawing.VeriGoster) {
                    if (valueCount == 4) {
                        string[] names = { "Open", "High", "Low", "Close" };
                        for (int part = 0; part < 4; part++) { result.Duz.Add(plot.V[part]); result.Etiketler.Add(plot.Etiket + " " + names[part]); }
                    } else {
                        var labels = (plot.Etiket ?? "").Split(';');
                        for (int part = 0; part < valueCount; part++) {
                            result.Duz.Add(plot.V[part]);
                            result.Etiketler.Add(part < labels.Length && labels.Length == valueCount ? labels[part] : plot.Etiket + (part > 0 ? " " + (part + 1) : ""));
                        }
                    }
                }
            }
            var mqlBase = expert as MqlBase;
            // NesneAyni is true when the program output reports no change.
            if (mqlBase != null) { result.Program = mqlBase._CiktiAl(); result.Nesneler = result.Program.Nesneler; result.NesneAyni = !result.Program.Degisti; }
            return result;
        }
    }
}
