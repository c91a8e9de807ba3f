/*
 * Nested timer handlers that script runs of the main form. Each one holds a Timer and a
 * back-reference, either Owner or a SessionHost whose Owner is the form. On the tick where it
 * acts, it stops its timer and performs one step. It then either changes its own interval for a
 * later tick or hands off to a follow-up handler on a fresh short timer. Most steps exercise a
 * chart, dialog, menu or branding routine, collect results in a StringBuilder and write them to a
 * path built from Program.TestArgA or a StringTable default. Most also save screenshots and end by
 * closing the form. Text-file writes sit in empty catch blocks, so a failed write does not stop
 * the close.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using ZalvaRa.Terminal;

using App;
using Resources;

namespace Charting
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Reschedules itself: each tick calls StartBackgroundTask(false) with the timer paused,
        /// then restarts it.
        /// </summary>
        private sealed class FirstRunTimerHost
        {
            public Timer RefreshTimer;
            public MainForm Owner;

            public void OnRefreshTick(object sender, EventArgs e)
            {
                RefreshTimer.Stop();
                Owner.StartBackgroundTask(false);
                // Every tick sets the interval to 60000 ms. Whatever interval the timer was
                // created with therefore governs only the first tick, and later ticks come one
                // minute apart.
                RefreshTimer.Interval = 60000;
                RefreshTimer.Start();
            }
        }

        /// <summary>
        /// One-shot: the timer is stopped before DispatchStartupMode runs, so each Start yields a
        /// single dispatch.
        /// </summary>
        private sealed class ReloadTimerHandler
        {
            public Timer ReloadTimer;
            public MainForm Owner;

            public void OnReloadTick(object sender, EventArgs e)
            {
                ReloadTimer.Stop();
                Owner.DispatchStartupMode();
            }
        }

        /// <summary>
        /// One-shot in the same way: one StartScanLoop call per Start of ResetTimer.
        /// </summary>
        private sealed class ModeTimerHost
        {
            public Timer ResetTimer;
            public MainForm Owner;

            public void OnResetTick(object sender, EventArgs e)
            {
                ResetTimer.Stop();
                Owner.StartScanLoop();
            }
        }

        /// <summary>
        /// One-shot: stops ClearTimer, then calls ExportPositions once.
        /// </summary>
        private sealed class ClearTimerHandler
        {
            public Timer ClearTimer;
            public MainForm Owner;

            public void OnClearTick(object sender, EventArgs e)
            {
                ClearTimer.Stop();
                Owner.ExportPositions();
            }
        }

        /// <summary>
        /// Shared back-reference to the main form, held by the scripted handlers below. Its own
        /// tick optionally screenshots Window to TestArgA, then closes Window and Owner.
        /// </summary>
        private sealed class SessionHost
        {
            public Form Window;
            public Timer CloseTimer;
            public MainForm Owner;

            public void OnCloseTick(object sender, EventArgs e)
            {
                CloseTimer.Stop();
                // Any exception from the screenshot is discarded, so the Close calls below are
                // still reached.
                try
                {
                    if (Program.TestArgA != null)
                    {
                        Program.SaveFormScreenshot(Window, Program.TestArgA);
                    }
                }
                catch
                {
                }
                Window.Close();
                Owner.Close();
            }
        }

        /// <summary>
        /// Polls Target.StatusMessage until it contains the GetString3882 value, starts with the
        /// GetString3403 or GetString3883 value, or the attempt cap is reached. It then dumps and
        /// captures the browser form once.
        /// </summary>
        private sealed class CaptureAndCloseHandler
        {
            public SessionHost Closer;
            public RecordBrowserForm Target;
            public int Attempts;
            public Timer PollTimer;

            public void OnPollTick(object sender, EventArgs e)
            {
                // Attempts counts every tick, including the one that proceeds. On ticks 1 to 39
                // the handler waits unless a status condition holds; on the 40th it proceeds
                // regardless.
                Attempts++;
                if (!Target.StatusMessage.Contains(StringTable.GetString3882()) && !Target.StatusMessage.StartsWith(StringTable.GetString3403()) && !Target.StatusMessage.StartsWith(StringTable.GetString3883()) && Attempts < 40)
                {
                    return;
                }
                PollTimer.Stop();

                // Falls back to the GetString3884 value when no TestArgA was given. The screenshot
                // uses this path unchanged, while the text dump uses a copy with each GetString164
                // substring replaced by the GetString749 value.
                string path = Program.TestArgA ?? StringTable.GetString3884();

                try
                {
                    // The dump joins the status message, the form's caption and a translated
                    // string, separated by two StringTable values.
                    File.WriteAllText(path.Replace(StringTable.GetString164(), StringTable.GetString749()), Target.StatusMessage + StringTable.GetString3885() + Target.Text + StringTable.GetString3886() + Translations.Translate(StringTable.GetString231()));
                }
                catch
                {
                }
                Program.SaveFormScreenshot(Target, path);
                // The browser form is closed before the main form. Closing the main form is
                // deferred to a new 300 ms one-shot timer.
                Target.Close();

                CloseTimerHandler handler = new CloseTimerHandler();
                handler.Parent = this;
                handler.Closer = Closer;
                handler.CloseTimer = new Timer { Interval = 300 };
                handler.CloseTimer.Tick += handler.OnCloseTick;
                handler.CloseTimer.Start();
            }

            /// <summary>
            /// Follow-up one-shot that stops its own timer and closes the main form through
            /// Closer.Owner.
            /// </summary>
            private sealed class CloseTimerHandler
            {
                public CaptureAndCloseHandler Parent;
                public SessionHost Closer;
                public Timer CloseTimer;

                public void OnCloseTick(object sender, EventArgs e)
                {
                    CloseTimer.Stop();
                    Closer.Owner.Close();
                }
            }
        }

        /// <summary>
        /// Searches the open forms once for the target window, screenshots and closes it if
        /// present, then closes the main form 300 ms later whether or not it was found.
        /// </summary>
        private sealed class FindWindowCloseHandler
        {
            public SessionHost Closer;
            public Timer FindTimer;

            public void OnFindTick(object sender, EventArgs e)
            {
                FindTimer.Stop();
                // FirstOrDefault takes only the first match in Application.OpenForms order. With
                // no match, form is null and the capture is skipped.
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(IsTargetForm);
                if (form != null)
                {
                    // The screenshot path falls back to the GetString3887 value when TestArgA is
                    // null.
                    Program.SaveFormScreenshot(form, Program.TestArgA ?? StringTable.GetString3887());
                    form.Close();
                }

                CloseAfterDelayHandler handler = new CloseAfterDelayHandler();
                handler.Parent = this;
                handler.Closer = Closer;
                handler.CloseTimer = new Timer { Interval = 300 };
                handler.CloseTimer.Tick += handler.OnCloseTick;
                handler.CloseTimer.Start();
            }

            private bool IsTargetForm(Form form)
            {
                // The reference comparison excludes the main form itself, even if its caption
                // equals the translated GetString232 value.
                return (object)form != (object)Closer.Owner && form.Text == Translations.Translate(StringTable.GetString232());
            }

            private sealed class CloseAfterDelayHandler
            {
                public FindWindowCloseHandler Parent;
                public SessionHost Closer;
                public Timer CloseTimer;

                public void OnCloseTick(object sender, EventArgs e)
                {
                    CloseTimer.Stop();
                    Closer.Owner.Close();
                }
            }
        }

        /// <summary>
        /// Three-tick script against the active chart, with TickCount choosing the step. Tick 1
        /// adds a set of drawing objects, probes each object's tooltip and logs the results. Tick 2
        /// screenshots, then replaces them with a single object. Tick 3 screenshots, clears, resets
        /// and closes the form.
        /// </summary>
        private sealed class ChartExportHandler
        {
            public SessionHost Closer;
            public string OutputPath;
            public Timer ExportTimer;
            public int TickCount;

            public void OnExportTick(object sender, EventArgs e)
            {
                // A new context is built on every tick, so the chart is re-read from
                // chartHost2.ActiveDocument each time.
                ChartContext context = new ChartContext();
                TickCount++;
                context.Chart = Closer.Owner.chartHost2.ActiveDocument;
                StringBuilder log = new StringBuilder();
                try
                {
                    ShapeFactory factory = new ShapeFactory();
                    factory.Context = context;
                    factory.Parent = this;
                    factory.Closer = Closer;
                    factory.Candles = context.Chart.Series.Bars;
                    factory.Count = factory.Candles.Count;

                    // High/low over the last 70 bars, so the chart needs at least 70 bars. With
                    // fewer, or with no active chart, the exception lands in the catch below,
                    // which logs it, stops the timer and closes the form.
                    double max = double.MinValue, min = double.MaxValue;
                    for (int i = factory.Count - 70; i < factory.Count; i++)
                    {
                        max = Math.Max(max, factory.Candles[i].H);
                        min = Math.Min(min, factory.Candles[i].L);
                    }
                    // For example, a high of 110 and a low of 90 give mid 100, and the quarter
                    // level used for the second object is 90 + 20 × 0.25 = 95.
                    double mid = (max + min) / 2;

                    // Only the first tick clears existing objects, so tick 1's objects are the
                    // only ones present when they are probed.
                    if (TickCount == 1)
                    {
                        context.Chart.Settings.Nesneler.Clear();
                    }

                    // Runs on every tick before the step checks. It overwrites a fixed temp file
                    // with a 40x40 steel-blue bitmap carrying a gold circle, and the picture and
                    // icon objects point at that file through Metin.
                    string imagePath = Path.Combine(Path.GetTempPath(), StringTable.GetString3888());
                    using (Bitmap bmp = new Bitmap(40, 40))
                    {
                        using (Graphics g = Graphics.FromImage(bmp))
                        {
                            g.Clear(Color.SteelBlue);
                            g.FillEllipse(Brushes.Gold, 6, 6, 28, 28);
                        }
                        bmp.Save(imagePath);
                    }

                    // Each call adds a gold object with a unique name to the chart's Nesneler and
                    // returns it, so callers can adjust it afterwards.
                    Func<string, int, double, int, double, NesneAyar> addObject = factory.CreateShape;
                    ChartPanel chart = context.Chart;

                    if (TickCount == 1)
                    {
                        // Offsets count back from the newest bar: 68 means Candles[Count - 68].
                        // Larger numbers therefore sit further left; offset 1 is the last bar.
                        addObject(StringTable.GetString135(), 68, min, 58, mid);
                        addObject(StringTable.GetString136(), 50, min, 44, min + (max - min) * 0.25);

                        // Spans from the low 36 bars back to the high 20 bars back. Its colour is
                        // overridden to cyan before DistributeAnchors is called on it.
                        NesneAyar first = addObject(StringTable.GetString472(), 36, min, 20, max);
                        first.Renk = Color.Cyan.ToArgb();
                        chart.DistributeAnchors(first);

                        NesneAyar second = addObject(StringTable.GetString473(), 16, max, 6, min);
                        second.Renk = Color.Magenta.ToArgb();
                        chart.DistributeAnchors(second);

                        // These objects keep anchors at the last bar and price 0. Their placement
                        // fields EX/EY, plus EW/EH for the box, are set directly.
                        NesneAyar label = addObject(StringTable.GetString151(), 1, 0d, 1, 0d);
                        label.EX = 20;
                        label.EY = 60;
                        label.Metin = StringTable.GetString3889();
                        label.Renk = Color.White.ToArgb();

                        NesneAyar box = addObject(StringTable.GetString482(), 1, 0d, 1, 0d);
                        box.EX = 20;
                        box.EY = 90;
                        box.EW = 180;
                        box.EH = 50;
                        box.Metin = StringTable.GetString3890();
                        box.Renk = Color.DodgerBlue.ToArgb();

                        NesneAyar note = addObject(StringTable.GetString483(), 25, 0d, 25, 0d);
                        note.Metin = StringTable.GetString3891();
                        note.Renk = Color.Orange.ToArgb();

                        NesneAyar picture = addObject(StringTable.GetString484(), 60, max, 60, max);
                        picture.Metin = imagePath;

                        NesneAyar icon = addObject(StringTable.GetString485(), 1, 0d, 1, 0d);
                        icon.EX = 220;
                        icon.EY = 90;
                        icon.Metin = imagePath;

                        // Invalidate marks the chart for repaint and Update processes that paint
                        // immediately, before any object geometry is read back.
                        chart.ResetCacheAndSave();
                        chart.Invalidate();
                        chart.Update();

                        // Iterates a ToList snapshot of the chart's objects rather than the live
                        // list.
                        foreach (NesneAyar item in chart.Settings.Nesneler.ToList())
                        {
                            List<PointF> points = chart.GetObjectPoints(item);
                            // The probe starts at the first point, and later checks override
                            // earlier ones. The four listed types shift it 5 px right and down.
                            // The GetString483 type moves it to 30 px above the chart's bottom at
                            // the same X. Types GetString135 and GetString136, and any starting
                            // with the GetString2120 value, use the midpoint of the first two
                            // points. For example, (100,200) and (140,160) give (120,180); this
                            // branch needs at least two points.
                            PointF probe = points[0];
                            if (item.Tur == StringTable.GetString151() || item.Tur == StringTable.GetString482() || item.Tur == StringTable.GetString485() || item.Tur == StringTable.GetString484())
                            {
                                probe = new PointF(probe.X + 5f, probe.Y + 5f);
                            }
                            if (item.Tur == StringTable.GetString483())
                            {
                                probe = new PointF(probe.X, chart.Height - 30);
                            }
                            if (item.Tur == StringTable.GetString135() || item.Tur == StringTable.GetString136() || item.Tur.StartsWith(StringTable.GetString2120()))
                            {
                                probe = new PointF((points[0].X + points[1].X) / 2f, (points[0].Y + points[1].Y) / 2f);
                            }
                            // One row per object: type padded to 16 characters, point count, then
                            // the tooltip text found at the probe.
                            log.AppendLine(item.Tur.PadRight(16) + StringTable.GetString3892() + points.Count + StringTable.GetString3893() + chart.GetTooltipText(probe));
                        }

                        // With the cyan object selected, the tooltip is read at its fifth returned
                        // point, so the selected object must then report at least five points.
                        chart.SelectedObject = first;
                        List<PointF> selectedPoints = chart.GetObjectPoints(first);
                        log.AppendLine(StringTable.GetString3894() + chart.GetTooltipText(selectedPoints[4]));
                        // The next tick comes 1500 ms later. This branch writes its own log and
                        // returns, so it skips the shared write-and-close at the end.
                        ExportTimer.Interval = 1500;
                        try
                        {
                            File.AppendAllText(OutputPath + StringTable.GetString749(), log.ToString());
                        }
                        catch
                        {
                        }
                        return;
                    }

                    if (TickCount == 2)
                    {
                        // Captures the chart with tick 1's objects, then deselects and clears
                        // them. It adds one GetString137 object from the low 40 bars back to 30%
                        // up the range 30 bars back; a range of 90 to 110 gives 96.
                        Program.SaveFormScreenshot(Closer.Owner, OutputPath + StringTable.GetString3895());
                        chart.SelectedObject = null;
                        chart.Settings.Nesneler.Clear();
                        addObject(StringTable.GetString137(), 40, min, 30, min + (max - min) * 0.3);
                        chart.ResetCacheAndSave();
                        chart.Invalidate();
                        return;
                    }

                    if (TickCount == 3)
                    {
                        Program.SaveFormScreenshot(Closer.Owner, OutputPath + StringTable.GetString3896());
                        chart.Settings.Nesneler.Clear();
                        // Final step: clears the objects, calls RequestReset and stops the timer
                        // before closing, so no fourth tick runs.
                        chart.RequestReset();
                        ExportTimer.Stop();
                        Closer.Owner.Close();
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // Logs the full exception text, including the stack trace, and stops the timer
                    // so the failing step is not retried.
                    log.AppendLine(StringTable.GetString1418() + ex);
                    ExportTimer.Stop();
                }
                // Reached only after an exception, because each of the three steps returns on its
                // own. It appends the log and closes the form.
                try
                {
                    File.AppendAllText(OutputPath + StringTable.GetString749(), log.ToString());
                }
                catch
                {
                }
                Closer.Owner.Close();
            }

            /// <summary>
            /// Per-tick holder for the active chart, shared with the shape factory.
            /// </summary>
            private sealed class ChartContext
            {
                public ChartPanel Chart;
            }

            /// <summary>
            /// Builds objects against the candle list captured at the start of the tick; Count is
            /// that list's length.
            /// </summary>
            private sealed class ShapeFactory
            {
                public ChartContext Context;
                public ChartExportHandler Parent;
                public SessionHost Closer;
                public List<Candle> Candles;
                public int Count;

                /// <summary>
                /// Anchor times come from Candles[Count - back]; with Count 500 and firstBack 68,
                /// T1 is Candles[432].Ts. The third anchor repeats the first. A back value of 0 or
                /// above Count is out of range for the list.
                /// </summary>
                public NesneAyar CreateShape(string type, int firstBack, double firstPrice, int secondBack, double secondPrice)
                {
                    NesneAyar o = new NesneAyar()
                    {
                        Tur = type,
                        Ad = ChartObjectTypes.MakeUniqueName(type),
                        T1 = Candles[Count - firstBack].Ts,
                        P1 = firstPrice,
                        T2 = Candles[Count - secondBack].Ts,
                        P2 = secondPrice,
                        T3 = Candles[Count - firstBack].Ts,
                        P3 = firstPrice,
                        Renk = Color.Gold.ToArgb()
                    };
                    Context.Chart.Settings.Nesneler.Add(o);
                    return o;
                }
            }
        }

        /// <summary>
        /// Single pass. On a chart with more than 80 bars it adds a fixed set of three-anchor
        /// objects, then one object per ChartObjectTypes.AllTypes entry, logging each type. It then
        /// writes the log and closes the form 1500 ms later.
        /// </summary>
        private sealed class IndicatorDrawHandler
        {
            public SessionHost Closer;
            public Timer DrawTimer;

            public void OnDrawTick(object sender, EventArgs e)
            {
                IndicatorCloseContext context = new IndicatorCloseContext();
                context.Parent = this;
                context.Closer = Closer;
                DrawTimer.Stop();
                context.Chart = Closer.Owner.chartHost2.ActiveDocument;
                context.Log = new StringBuilder();
                // Null-safe fetch: either a missing chart or missing series leaves Candles null,
                // which sends control to the else branch.
                context.Candles = context.Chart != null && context.Chart.Series != null ? context.Chart.Series.Bars : null;
                // More than 80 bars covers the 70-bar high/low window and the fixed offsets, which
                // reach back at most 70 bars.
                if (context.Candles != null && context.Candles.Count > 80)
                {
                    IndicatorDrawer drawer = new IndicatorDrawer();
                    drawer.Context = context;
                    drawer.Parent = this;
                    drawer.Closer = Closer;
                    drawer.Count = context.Candles.Count;

                    double max = double.MinValue, min = double.MaxValue;
                    for (int i = drawer.Count - 70; i < drawer.Count; i++)
                    {
                        max = Math.Max(max, context.Candles[i].H);
                        min = Math.Min(min, context.Candles[i].L);
                    }

                    // Unlike CreateShape, the third anchor has its own offset and price, and
                    // nothing is returned, so these objects are not adjusted afterwards.
                    Action<string, int, double, int, double, int, double> addObject = drawer.DrawIndicator;

                    double mid = (max + min) / 2;

                    addObject(StringTable.GetString122(), 70, min, 55, max, 70, min);
                    addObject(StringTable.GetString279(), 68, max, 58, mid, 68, max);
                    addObject(StringTable.GetString280(), 66, mid, 62, mid, 66, mid);
                    addObject(StringTable.GetString125(), 60, min, 40, max, 60, min);
                    addObject(StringTable.GetString126(), 38, min, 20, max, 38, min);
                    addObject(StringTable.GetString127(), 50, min, 42, max, 42, mid);
                    addObject(StringTable.GetString130(), 30, mid, 26, mid, 30, mid);
                    addObject(StringTable.GetString131(), 34, min, 24, max, 34, min);
                    addObject(StringTable.GetString132(), 20, min, 14, max, 20, min);
                    addObject(StringTable.GetString285(), 18, min, 8, mid, 18, max);
                    addObject(StringTable.GetString133(), 16, min, 10, max, 6, mid);

                    int upDown = 3;
                    // Each catalogued type gets all three anchors on one bar at mid price,
                    // stepping two bars further back per type: 3, 5, 7 and so on.
                    foreach (string s in ChartObjectTypes.AllTypes)
                    {
                        addObject(s, upDown, mid, upDown, mid, upDown, mid);
                        upDown += 2;
                    }

                    context.Chart.ResetCacheAndSave();
                    context.Chart.Invalidate();
                }
                else
                {
                    // With no chart or too few bars, only the GetString3897 line is logged and no
                    // objects are added.
                    context.Log.AppendLine(StringTable.GetString3897());
                }
                try
                {
                    // The log path is TestArgA, or the GetString341 value, plus the GetString749
                    // suffix.
                    File.WriteAllText((Program.TestArgA ?? StringTable.GetString341()) + StringTable.GetString749(), context.Log.ToString());
                }
                catch
                {
                }
                // Closing is deferred to IndicatorCloseContext on a 1500 ms one-shot timer.
                context.CloseTimer = new Timer { Interval = 1500 };
                context.CloseTimer.Tick += context.OnCloseTick;
                context.CloseTimer.Start();
            }

            private sealed class IndicatorCloseContext
            {
                public IndicatorDrawHandler Parent;
                public SessionHost Closer;
                public ChartPanel Chart;
                public StringBuilder Log;
                public List<Candle> Candles;
                public Timer CloseTimer;

                /// <summary>
                /// Screenshots only when TestArgA is set. It clears the chart's objects only when a
                /// chart was found, then closes the form.
                /// </summary>
                public void OnCloseTick(object sender, EventArgs e)
                {
                    CloseTimer.Stop();
                    if (Program.TestArgA != null)
                    {
                        Program.SaveFormScreenshot(Closer.Owner, Program.TestArgA);
                    }
                    if (Chart != null)
                    {
                        Chart.Settings.Nesneler.Clear();
                    }
                    Closer.Owner.Close();
                }
            }

            private sealed class IndicatorDrawer
            {
                public IndicatorCloseContext Context;
                public IndicatorDrawHandler Parent;
                public SessionHost Closer;
                public int Count;

                /// <summary>
                /// Same anchor arithmetic as CreateShape, but with a separate third anchor. Each
                /// added type is also logged after the GetString4921 prefix.
                /// </summary>
                public void DrawIndicator(string type, int firstBack, double firstPrice, int secondBack, double secondPrice, int thirdBack, double thirdPrice)
                {
                    NesneAyar o = new NesneAyar()
                    {
                        Tur = type,
                        Ad = ChartObjectTypes.MakeUniqueName(type),
                        T1 = Context.Candles[Count - firstBack].Ts,
                        P1 = firstPrice,
                        T2 = Context.Candles[Count - secondBack].Ts,
                        P2 = secondPrice,
                        T3 = Context.Candles[Count - thirdBack].Ts,
                        P3 = thirdPrice,
                        Renk = Color.Gold.ToArgb()
                    };
                    Context.Chart.Settings.Nesneler.Add(o);
                    Context.Log.AppendLine(StringTable.GetString4921() + type);
                }
            }
        }

        /// <summary>
        /// For charts with more than 50 bars, runs every catalogued indicator and logs its lines'
        /// last values. It then attaches four named indicators to the chart, writes the log and
        /// closes the form 1500 ms later.
        /// </summary>
        private sealed class IndicatorStatsHandler
        {
            public SessionHost Closer;
            public Timer StatsTimer;

            public void OnStatsTick(object sender, EventArgs e)
            {
                StatsCloseHandler handler = new StatsCloseHandler();
                handler.Parent = this;
                handler.Closer = Closer;
                StatsTimer.Stop();

                StringBuilder log = new StringBuilder();
                ChartPanel chart = Closer.Owner.chartHost2.ActiveDocument;
                List<Candle> dataList = chart != null && chart.Series != null ? chart.Series.Bars : null;
                // The bar count is logged first; it reads 0 when no chart or series is available.
                log.AppendLine(StringTable.GetString3898() + (dataList == null ? 0 : dataList.Count));
                if (dataList != null && dataList.Count > 50)
                {
                    foreach (IndicatorInfo info in IndicatorCatalog.Catalog)
                    {
                        // Each catalog entry is computed with its default settings from
                        // CreateSettings(info.Key).
                        List<double[]> lines = IndicatorCatalog.Calculate(dataList, IndicatorCatalog.CreateSettings(info.Key));
                        List<string> lastValues = new List<string>();
                        foreach (double[] line in lines)
                        {
                            // Scans each line backwards for the last non-NaN value.
                            int last = -1;
                            for (int k = line.Length - 1; k >= 0; k--)
                            {
                                if (!double.IsNaN(line[k]))
                                {
                                    last = k;
                                    break;
                                }
                            }
                            // The value is formatted with the GetString3899 pattern in invariant
                            // culture, followed by how many bars before the end it sits. For
                            // example, length 100 with the last value at index 97 gives 2. A line
                            // that is entirely NaN logs the GetString3900 value instead.
                            lastValues.Add(last < 0 ? StringTable.GetString3900() : line[last].ToString(StringTable.GetString3899(), CultureInfo.InvariantCulture) + StringTable.GetString2014() + (line.Length - 1 - last));
                        }
                        // Each row is marked by whether the number of lines matches the count
                        // info.LineNames declares.
                        log.AppendLine((lines.Count == info.LineNames.Length ? StringTable.GetString3902() : StringTable.GetString3901()) + info.Name.PadRight(10) + string.Join(StringTable.GetString854(), lastValues.ToArray()));
                    }

                    string[] names = new string[] { StringTable.GetString2338(), StringTable.GetString2339(), StringTable.GetString3350(), StringTable.GetString2348() };
                    foreach (string name in names)
                    {
                        // The four indicators are added to the live chart, which is then
                        // invalidated for the screenshot taken at close.
                        chart.AddIndicator(IndicatorCatalog.CreateSettings(name));
                    }
                    chart.Invalidate();
                }
                try
                {
                    File.WriteAllText((Program.TestArgA ?? StringTable.GetString434()) + StringTable.GetString749(), log.ToString());
                }
                catch
                {
                }
                // Closing is deferred to StatsCloseHandler by 1500 ms.
                handler.CloseTimer = new Timer { Interval = 1500 };
                handler.CloseTimer.Tick += handler.OnCloseTick;
                handler.CloseTimer.Start();
            }

            private sealed class StatsCloseHandler
            {
                public IndicatorStatsHandler Parent;
                public SessionHost Closer;
                public Timer CloseTimer;

                /// <summary>
                /// Screenshots only when TestArgA is set, then closes the form.
                /// </summary>
                public void OnCloseTick(object sender, EventArgs e)
                {
                    CloseTimer.Stop();
                    if (Program.TestArgA != null)
                    {
                        Program.SaveFormScreenshot(Closer.Owner, Program.TestArgA);
                    }
                    Closer.Owner.Close();
                }
            }
        }

        /// <summary>
        /// Runs two round-trip checks and marks each with the GetString3907 or GetString3906 value.
        /// Afterwards it deletes the two stored entries, writes the log, optionally screenshots and
        /// closes the form.
        /// </summary>
        private sealed class ProfileTestHandler
        {
            public SessionHost Closer;
            public Timer ProfileTimer;

            public void OnProfileTick(object sender, EventArgs e)
            {
                ProfileTimer.Stop();
                StringBuilder log = new StringBuilder();
                try
                {
                    ChartPanel c = Closer.Owner.chartHost2.ActiveDocument;
                    // The chart is saved with type GetString261 and one added indicator. Its
                    // settings are then changed to type GetString259 with no indicators before
                    // AppConfig loads the saved name.
                    c.Settings.Tur = StringTable.GetString261();
                    c.AddIndicator(IndicatorCatalog.CreateSettings(StringTable.GetString1437()));
                    ChartStorage.SaveChart(StringTable.GetString3903(), c.Settings);
                    c.Settings.Tur = StringTable.GetString259();
                    c.Settings.Gostergeler.Clear();
                    c.ResetCacheAndSave();
                    Closer.Owner.AppConfig(StringTable.GetString3903());

                    // The pass marker appears only if, after AppConfig, the type is the
                    // GetString261 value and exactly one indicator is present, that is, the saved
                    // state replaced the changed one.
                    log.AppendLine(StringTable.GetString3904() + c.Settings.Tur + StringTable.GetString3905() + c.Settings.Gostergeler.Count +
                        (c.Settings.Tur == StringTable.GetString261() && c.Settings.Gostergeler.Count == 1 ? StringTable.GetString3907() : StringTable.GetString3906()));

                    // Records the chart count, switches to the GetString3908 profile and away to
                    // GetString314, then returns. It passes only if the count matches the first
                    // reading and settings.Profil is the GetString3908 value; the intermediate
                    // count is logged but not checked.
                    int before = Closer.Owner.chartHost2.Charts.Count;
                    Closer.Owner.SwitchProfile(StringTable.GetString3908(), true);
                    Closer.Owner.ChangeProfile(StringTable.GetString314());
                    int other = Closer.Owner.chartHost2.Charts.Count;
                    Closer.Owner.ChangeProfile(StringTable.GetString3908());

                    log.AppendLine(StringTable.GetString3909() + before + StringTable.GetString3910() + other + StringTable.GetString3911() + Closer.Owner.chartHost2.Charts.Count + StringTable.GetString3912() + Closer.Owner.settings.Profil +
                        (Closer.Owner.chartHost2.Charts.Count == before && Closer.Owner.settings.Profil == StringTable.GetString3908() ? StringTable.GetString3907() : StringTable.GetString3906()));
                }
                catch (Exception ex)
                {
                    // Only the message is logged. The deletions below run whether or not either
                    // check threw.
                    log.AppendLine(StringTable.GetString3913() + ex.Message);
                }
                // Cleanup removes both names saved during the checks, using the iv() and Jg()
                // values as the first argument.
                ChartStorage.DeleteChart(StringTable.iv(), StringTable.GetString3903());
                ChartStorage.DeleteChart(StringTable.Jg(), StringTable.GetString3908());
                try
                {
                    File.WriteAllText((Program.TestArgA ?? StringTable.GetString237()) + StringTable.GetString749(), log.ToString());
                }
                catch
                {
                }
                if (Program.TestArgA != null)
                {
                    Program.SaveFormScreenshot(Closer.Owner, Program.TestArgA);
                }
                Closer.Owner.Close();
            }
        }

        /// <summary>
        /// Draws a logo bitmap and applies it as the form's icon and branding. It captures the
        /// report text that Apply returns, then writes that report and closes the form 12000 ms
        /// later.
        /// </summary>
        private sealed class IconHandler
        {
            public SessionHost Closer;
            public Timer IconTimer;

            public void OnIconTick(object sender, EventArgs e)
            {
                IconSaveHandler saver = new IconSaveHandler();
                saver.Parent = this;
                saver.Closer = Closer;
                IconTimer.Stop();

                // The report path is TestArgA, or the GetString3914 value, with each GetString164
                // substring replaced by the GetString18 value before the suffix is added.
                saver.OutputPath = (Program.TestArgA ?? StringTable.GetString3914()).Replace(StringTable.GetString164(), StringTable.GetString18());

                // 128x128 with a transparent background, an orange-red circle inset 4 px and one
                // line of bold white text.
                Bitmap bmp = new Bitmap(128, 128);
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    g.Clear(Color.Transparent);

                    g.FillEllipse(Brushes.OrangeRed, 4, 4, 120, 120);
                    g.DrawString(StringTable.GetString3915(), new Font(StringTable.GetString13(), 60, FontStyle.Bold), Brushes.White, 22, 6);
                }

                ServerBranding img = new ServerBranding();
                img.Title = StringTable.GetString3916();
                img.LogoImage = bmp;

                // The window icon is produced by CreateIcon(256) from the ServerBranding holding
                // the bitmap.
                Closer.Owner.Icon = img.CreateIcon(256);

                saver.ReportText = BrandingApplier.Apply(Closer.Owner, img);

                Closer.Owner.Visible = false;
                Closer.Owner.Visible = true;

                // The report is written and the form closed only after 12000 ms.
                saver.SaveTimer = new Timer { Interval = 12000 };
                saver.SaveTimer.Tick += saver.OnSaveTick;
                saver.SaveTimer.Start();
            }

            private sealed class IconSaveHandler
            {
                public IconHandler Parent;
                public SessionHost Closer;
                public string OutputPath;
                public string ReportText;
                public Timer SaveTimer;

                public void OnSaveTick(object sender, EventArgs e)
                {
                    SaveTimer.Stop();
                    try
                    {
                        File.WriteAllText(OutputPath + StringTable.GetString749(), ReportText);
                    }
                    catch
                    {
                    }
                    Closer.Owner.Close();
                }
            }
        }

        /// <summary>
        /// Step counter driven by StepTimer. Step 1 opens a RecordDialog, step 2 adds a record, and
        /// any later tick captures the dialog and closes both windows. Each step sets the wait
        /// before the next tick.
        /// </summary>
        private sealed class DialogHandler
        {
            public SessionHost Closer;
            public Timer StepTimer;
            public RecordDialog Dialog;
            public int Step;

            public void OnStepTick(object sender, EventArgs e)
            {
                Step++;
                if (Step == 1)
                {
                    Dialog = new RecordDialog(Closer.Owner.session, RecordDialog.TabKind.Primary);
                    Dialog.StartPosition = FormStartPosition.Manual;
                    // A manual location with x = -3000 places the dialog left of the primary
                    // screen's origin. It is shown owned by the main form.
                    Dialog.Location = new Point(-3000, 100);
                    Dialog.Show(Closer.Owner);
                    StepTimer.Interval = 3000;
                    return;
                }
                if (Step == 2)
                {
                    // Six fields, four strings and two doubles (100 and 50000), keyed by
                    // StringTable values.
                    Dialog.AddRecord(new Dictionary<string, object>
                    {
                        { StringTable.GetString1981(), StringTable.GetString3917() },
                        { StringTable.GetString1983(), StringTable.GetString3918() },
                        { StringTable.GetString1984(), StringTable.GetString3919() },
                        { StringTable.GetString1986(), 100d },
                        { StringTable.GetString1987(), 50000d },
                        { StringTable.GetString1311(), StringTable.GetString3920() }
                    });
                    StepTimer.Interval = 1200;
                    return;
                }
                // Reached on the third tick. Dialog exists because step 1 created it on the first
                // tick.
                StepTimer.Stop();
                Program.SaveFormScreenshot(Dialog, Program.TestArgA ?? StringTable.GetString3921());
                Dialog.Close();
                Closer.Owner.Close();
            }
        }

        /// <summary>
        /// Dumps the main menu: top-level names, then the items of two specific menus along with a
        /// bitmap of each open dropdown. It then screenshots the form, writes the log and closes.
        /// Log must be assigned before the tick fires, because it is only appended to here.
        /// </summary>
        private sealed class MenuDumpHandler
        {
            public SessionHost Closer;
            public string OutputPath;
            public StringBuilder Log;
            public Timer DumpTimer;

            public void OnDumpTick(object sender, EventArgs e)
            {
                DumpTimer.Stop();
                // Top-level items are joined by the GetString1038 value, and ItemName substitutes
                // the GetString3927 value for any empty caption.
                Log.AppendLine(StringTable.GetString3922() + string.Join(StringTable.GetString1038(), Closer.Owner.MenuBar.Items.Cast<ToolStripItem>().Select(item => ItemName(item)).ToArray()));

                foreach (ToolStripItem c in Closer.Owner.MenuBar.Items)
                {
                    ToolStripMenuItem tsmi = c as ToolStripMenuItem;
                    if (tsmi != null && tsmi.DropDownItems.Count > 0)
                    {
                        // Only items with drop-down children whose text equals the translated
                        // GetString179 or GetString192 value are opened and dumped.
                        if (tsmi.Text == Translations.Translate(StringTable.GetString179()) || tsmi.Text == Translations.Translate(StringTable.GetString192()))
                        {
                            // The dropdown is opened before it is listed, measured and drawn, and
                            // hidden again afterwards.
                            tsmi.ShowDropDown();
                            Log.AppendLine(tsmi.Text + StringTable.GetString401() + string.Join(StringTable.GetString405(), tsmi.DropDownItems.Cast<ToolStripItem>().Select(item => SeparatorAwareName(item)).ToArray()));

                            try
                            {
                                ToolStripDropDown tsdd = tsmi.DropDown;
                                Bitmap bmp = new Bitmap(tsdd.Width, tsdd.Height);
                                tsdd.DrawToBitmap(bmp, new Rectangle(0, 0, tsdd.Width, tsdd.Height));
                                // The bitmap matches the dropdown's current size. The file name is
                                // OutputPath plus the GetString239 value, then a middle part, then
                                // the GetString164 value. The middle part is GetString361 when the
                                // text equals the untranslated GetString3923 value, GetString759
                                // when it equals the translated GetString1714 value, and otherwise
                                // GetString3924.
                                bmp.Save(OutputPath + StringTable.GetString239() + (tsmi.Text == StringTable.GetString3923() ? StringTable.GetString361() : tsmi.Text == Translations.Translate(StringTable.GetString1714()) ? StringTable.GetString759() : StringTable.GetString3924()) + StringTable.GetString164());
                            }
                            catch (Exception ex)
                            {
                                // Capture failures are logged by message, and the dropdown is
                                // still hidden afterwards.
                                Log.AppendLine(StringTable.GetString3925() + ex.Message);
                            }
                            tsmi.HideDropDown();
                        }
                    }
                }

                Program.SaveFormScreenshot(Closer.Owner, OutputPath + StringTable.GetString3926());

                try
                {
                    File.WriteAllText(OutputPath + StringTable.GetString749(), Log.ToString());
                }
                catch
                {
                }
                Closer.Owner.Close();
            }

            /// <summary>
            /// Substitutes the GetString3927 value for items whose Text is null or empty.
            /// </summary>
            private static string ItemName(ToolStripItem item)
            {
                if (string.IsNullOrEmpty(item.Text))
                {
                    return StringTable.GetString3927();
                }
                return item.Text;
            }

            /// <summary>
            /// Separators are logged as the GetString3928 value instead of their Text.
            /// </summary>
            private static string SeparatorAwareName(ToolStripItem item)
            {
                if (!(item is ToolStripSeparator))
                {
                    return item.Text;
                }
                return StringTable.GetString3928();
            }
        }
    }
}
