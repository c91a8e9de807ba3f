/*
 * Defines nested classes of MainForm that each drive a scripted run of the main window from a
 * Windows Forms timer and then close it. Most tick handlers either run once or advance a Step
 * counter, and each step works a dialog, chart, menu or API call. Along the way they save
 * screenshots and a text log under an output prefix. Helper classes created inside a tick hold the
 * state that later timers or worker threads need. Owner, Timer and any other fields must be
 * assigned before the first tick. CacheSyncChecker fetches menu items in a thread-pool callback
 * and hands them to a UI dispatch helper.
 */
using System;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Globalization;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Windows.Forms;
using App;
using Resources;

namespace Charting
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Runs three ticks. Step 1 opens a SyncDialog and lengthens the interval to 2500 ms. Step
        /// 2 logs its summary, screenshots it and uploads a small bitmap. Step 3 logs again,
        /// uploads a large file, screenshots the dialog, writes the log and closes both forms. The
        /// timer is stopped in step 3, so no later tick reaches the step checks.
        /// </summary>
        private sealed class ScreenshotSequence
        {
            public SessionHost Owner;
            public string OutputPrefix;
            public StringBuilder Log;
            public SyncDialog Preview;
            public int Step;
            public System.Windows.Forms.Timer Timer;

            public void OnTimerTick(object sender, EventArgs e)
            {
                Step++;
                if (Step == 1)
                {
                    // An x of -3000 puts the dialog left of the primary screen's origin, so it
                    // normally lies outside the visible desktop; the next tick arrives 2500 ms
                    // later.
                    Preview = new SyncDialog(Owner.Owner.session) { StartPosition = FormStartPosition.Manual, Location = new Point(-3000, 100) };
                    Preview.Show(Owner.Owner);
                    Timer.Interval = 2500;
                    return;
                }
                if (Step == 2)
                {
                    Log.AppendLine(StringTable.GetString3929() + Preview.summaryText);
                    Program.SaveFormScreenshot(Preview, OutputPrefix + StringTable.GetString3930());
                    string smallFile = Path.Combine(Path.GetTempPath(), StringTable.GetString3931());
                    // A blank 20 × 20 bitmap saved to the temp folder gives StartUpload a small
                    // file, and the using block disposes the bitmap once it is written.
                    using (Bitmap bitmap = new Bitmap(20, 20))
                    {
                        bitmap.Save(smallFile);
                    }
                    Preview.StartUpload(StringTable.GetString3932(), smallFile);
                    return;
                }
                if (Step == 3)
                {
                    Log.AppendLine(StringTable.GetString3933() + Preview.summaryText + StringTable.GetString3934());
                    string largeFile = Path.Combine(Path.GetTempPath(), StringTable.GetString3935());
                    using (FileStream stream = new FileStream(largeFile, FileMode.Create))
                    {
                        // SetLength on the newly created file makes it 11,534,336 bytes (11 ×
                        // 1,048,576) without writing any content, and the stream is closed before
                        // StartUpload receives the path.
                        stream.SetLength(11534336L);
                    }
                    Preview.StartUpload(StringTable.GetString2607(), largeFile);
                    // The screenshot is taken right after StartUpload returns, so it shows the
                    // dialog as that call left it; a failed delete of the large file is ignored.
                    Program.SaveFormScreenshot(Preview, OutputPrefix + StringTable.GetString3936());
                    Log.AppendLine(StringTable.GetString3937());
                    try
                    {
                        File.Delete(largeFile);
                    }
                    catch
                    {
                    }
                    // Stopping the timer before Close keeps a later tick from reaching the closed
                    // dialog.
                    Timer.Stop();
                    Preview.Close();
                    try
                    {
                        // A failed log write is swallowed so the main form still closes.
                        File.WriteAllText(OutputPrefix + StringTable.GetString749(), Log.ToString());
                    }
                    catch
                    {
                    }
                    Owner.Owner.Close();
                }
            }
        }

        /// <summary>
        /// Works in two phases. The first tick applies a theme and shows a RecordDialog on its
        /// Records tab at (200, 150). Only Step == 1 returns early, so every later tick takes the
        /// capture path and shuts everything down.
        /// </summary>
        private sealed class DialogCaptureSequence
        {
            public SessionHost Owner;
            public System.Windows.Forms.Timer Timer;
            public Form Dialog;
            public int Step;

            public void OnTimerTick(object sender, EventArgs e)
            {
                Step++;
                if (Step == 1)
                {
                    ThemeManager.ApplyTheme(StringTable.GetString1163());
                    Dialog = new RecordDialog(Owner.Owner.session, RecordDialog.TabKind.Records);
                    Dialog.StartPosition = FormStartPosition.Manual;
                    Dialog.Location = new Point(200, 150);
                    Dialog.Show(Owner.Owner);
                    // Activate brings the dialog to the front before the screen copy taken 2500 ms
                    // later.
                    Dialog.Activate();
                    Timer.Interval = 2500;
                    return;
                }
                // The prefix is Program.TestArgA when set, otherwise a default, with one substring
                // replaced by another; every file this tick writes is named from it.
                string prefix = (Program.TestArgA ?? StringTable.GetString3938()).Replace(StringTable.GetString164(), StringTable.GetString18());
                // Two captures are taken. SaveFormScreenshot captures the form, and the block
                // below copies the real screen pixels under the dialog, which show the dialog only
                // if nothing covers it.
                Program.SaveFormScreenshot(Dialog, prefix + StringTable.GetString3939());
                try
                {
                    // The side file records ThemeManager's OS version text and whether dark mode
                    // is supported.
                    File.WriteAllText(prefix + StringTable.GetString749(), StringTable.GetString3940() + ThemeManager.osVersionText + StringTable.GetString3941() + ThemeManager.IsDarkModeSupported);
                }
                catch
                {
                }
                // When IsFormUnobscured reports the dialog as covered, no screen copy is made and
                // a fixed note goes to a separate file instead.
                if (Program.IsFormUnobscured(Dialog))
                {
                    try
                    {
                        // The bitmap matches the dialog's size, and CopyFromScreen reads from
                        // Dialog.Location, which for a top-level form is in screen coordinates.
                        Bitmap bitmap = new Bitmap(Dialog.Width, Dialog.Height);
                        using (Graphics graphics = Graphics.FromImage(bitmap))
                        {
                            graphics.CopyFromScreen(Dialog.Location, Point.Empty, Dialog.Size);
                        }
                        bitmap.Save(prefix + StringTable.GetString3942());
                    }
                    catch (Exception ex)
                    {
                        Program.LogException(ex);
                    }
                }
                else
                {
                    try
                    {
                        File.WriteAllText(prefix + StringTable.GetString3943(), StringTable.GetString3944());
                    }
                    catch
                    {
                    }
                }
                // The timer is stopped first so a tick cannot run again against the closed dialog.
                Timer.Stop();
                Dialog.Close();
                Owner.Owner.Close();
            }
        }

        /// <summary>
        /// Runs once. It stops its timer and writes the active chart's CSV with its bar count and
        /// title to a file, then closes the main form.
        /// </summary>
        private sealed class StateExportHandler
        {
            public SessionHost Owner;
            public System.Windows.Forms.Timer Timer;

            public void OnTimerTick(object sender, EventArgs e)
            {
                Timer.Stop();
                ChartPanel chart = Owner.Owner.chartHost2.ActiveDocument;
                try
                {
                    // The path is built from TestArgA or a default by the same kind of substring
                    // replacement. The text is UTF-8 without a byte order mark. With no active
                    // chart, evaluating the arguments throws before File.WriteAllText runs, so no
                    // file is written and the exception is logged.
                    string path = (Program.TestArgA ?? StringTable.GetString3945()).Replace(StringTable.GetString164(), StringTable.GetString600());
                    File.WriteAllText(path, BuildChartCsv(chart) + StringTable.GetString3946() + chart.Series.Bars.Count + StringTable.GetString3947() + chart.GetTitle(), new UTF8Encoding(false));
                }
                catch (Exception ex)
                {
                    Program.LogException(ex);
                }
                Owner.Owner.Close();
            }
        }

        /// <summary>
        /// Runs once against the active chart's drawing objects. It clears them and adds three
        /// objects of different types. It then edits one, removes one, removes the rest and presses
        /// Ctrl+Z seven times, logging the object list after each step. It ends by saving a
        /// screenshot, clearing the objects, writing the log and closing the main form.
        /// </summary>
        private sealed class TerminalTestSequence
        {
            public SessionHost Owner;
            public string OutputPrefix;
            public System.Windows.Forms.Timer Timer;

            public void OnTimerTick(object sender, EventArgs e)
            {
                // The context holds the active chart so that JoinSettings can later be passed as a
                // delegate that reads its objects.
                TerminalTestContext context = new TerminalTestContext();
                context.Parent = this;
                context.Owner = Owner;
                Timer.Stop();
                context.Terminal = Owner.Owner.chartHost2.ActiveDocument;
                StringBuilder log = new StringBuilder();
                try
                {
                    // Starting from an empty object list means the object lists and the undo depth
                    // difference reflect only the steps below.
                    context.Terminal.Settings.Nesneler.Clear();
                    context.Terminal.RequestReset();
                    // The depth before any change is the baseline. The summary line after the
                    // loop logs how many undo entries the changes added.
                    int initialDepth = context.Terminal.UndoDepth();
                    List<ZalvaRa.Terminal.Candle> candles = context.Terminal.Series.Bars;
                    int count = candles.Count;
                    // At least 30 bars are needed, since candles[count - 30] is read below. Fewer
                    // bars throw ArgumentOutOfRangeException, which the catch records, and the log
                    // file is still written.
                    double price = candles[count - 1].C;
                    Func<string> describe = context.JoinSettings;
                    string[] types = new string[] { StringTable.GetString120(), StringTable.GetString121(), StringTable.GetString139() };
                    foreach (string type in types)
                    {
                        // Each object spans from the bar 30 back to the bar 5 back, rising by
                        // 0.1%. With a last close of 100, P1 is 100 and P2 is 100.1.
                        // MakeUniqueName gives each object a distinct Ad.
                        context.Terminal.Settings.Nesneler.Add(new ZalvaRa.Terminal.NesneAyar
                        {
                            Tur = type,
                            Ad = ChartObjectTypes.MakeUniqueName(type),
                            T1 = candles[count - 30].Ts,
                            P1 = price,
                            T2 = candles[count - 5].Ts,
                            P2 = price * 1.001
                        });
                        context.Terminal.RequestReset();
                    }
                    log.AppendLine(StringTable.GetString3948() + describe());
                    // Moves the first object's P1 to price × 1.002 (100.2 in the example), which
                    // the next log line shows as that entry's value.
                    context.Terminal.Settings.Nesneler[0].P1 = price * 1.002;
                    context.Terminal.RequestReset();
                    log.AppendLine(StringTable.GetString3949() + describe());
                    // Removes the second object. The next call passes a ToList snapshot, so
                    // RemoveObjects is not handed the same list it removes from.
                    context.Terminal.RemoveObject(context.Terminal.Settings.Nesneler[1]);
                    log.AppendLine(StringTable.GetString3950() + describe());
                    context.Terminal.RemoveObjects(context.Terminal.Settings.Nesneler.ToList());
                    // UndoDepth minus initialDepth is the number of undo entries that the
                    // additions, edit and removals added.
                    log.AppendLine(StringTable.GetString3951() + describe() + StringTable.GetString3952() + (context.Terminal.UndoDepth() - initialDepth) + StringTable.GetString3953());
                    context.Terminal.Focus();
                    // Seven simulated Ctrl+Z presses. After each one the current objects are
                    // logged, plus an extra marker string once HasUndo returns false.
                    for (int i = 1; i <= 7; i++)
                    {
                        context.Terminal.SimulateKeyDown(Keys.Z | Keys.Control);
                        log.AppendLine(StringTable.GetString3954() + i + StringTable.GetString3955() + describe() + (context.Terminal.HasUndo() ? StringTable.GetString18() : StringTable.GetString3956()));
                    }
                    // The screenshot shows the chart after the undo presses, and the objects are
                    // then cleared so the chart ends empty.
                    Program.SaveFormScreenshot(Owner.Owner, OutputPrefix + StringTable.GetString164());
                    context.Terminal.Settings.Nesneler.Clear();
                    context.Terminal.RequestReset();
                }
                catch (Exception ex)
                {
                    // The full exception text goes into the log, and the log is still written and
                    // the form closed below.
                    log.AppendLine(StringTable.GetString1418() + ex);
                }
                try
                {
                    File.WriteAllText(OutputPrefix + StringTable.GetString749(), log.ToString());
                }
                catch
                {
                }
                Owner.Owner.Close();
            }

            /// <summary>
            /// Holds the chart so that JoinSettings, handed out as a Func&lt;string&gt;, rereads
            /// the current objects each time it is called.
            /// </summary>
            private sealed class TerminalTestContext
            {
                public TerminalTestSequence Parent;
                public SessionHost Owner;
                public ChartPanel Terminal;

                public string JoinSettings()
                {
                    // Produces one entry per object and returns an empty string when there are
                    // none.
                    return string.Join(StringTable.GetString599(), Terminal.Settings.Nesneler.Select(setting => FormatSetting(setting)).ToArray());
                }

                private static string FormatSetting(ZalvaRa.Terminal.NesneAyar setting)
                {
                    // P1 is formatted with the invariant culture, so the decimal separator does
                    // not depend on the machine's locale.
                    return setting.Tur + StringTable.GetString2014() + setting.P1.ToString(StringTable.GetString2337(), CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// Runs four ticks. Step 1 applies a theme. Step 2 captures the main form, opens an order
        /// window and the settings dialog with helper timers ready to capture and close them, and
        /// captures the chart's context menu. Step 3 applies a second theme. Step 4 captures the
        /// main form again and closes it.
        /// </summary>
        private sealed class MenuCaptureSequence
        {
            public SessionHost Owner;
            public string OutputPrefix;
            public int Step;
            public System.Windows.Forms.Timer Timer;

            public void OnTimerTick(object sender, EventArgs e)
            {
                Step++;
                if (Step == 1)
                {
                    // The interval is raised to 2500 ms so the theme is applied before step 2
                    // captures the window.
                    ThemeManager.ApplyTheme(StringTable.GetString1163());
                    Timer.Interval = 2500;
                    return;
                }
                if (Step == 2)
                {
                    FormCloseHandlers handlers = new FormCloseHandlers();
                    handlers.Parent = this;
                    handlers.Owner = Owner;
                    Program.SaveFormScreenshot(Owner.Owner, OutputPrefix + StringTable.GetString3957());
                    // The helper timers start before OpenOrderWindow and ShowSettingsDialog. If
                    // those calls show modal windows, they return only once the window closes.
                    // Windows Forms timers still tick inside the modal loop, so OnFirstTick at
                    // 2500 ms and OnSecondTick 2000 ms after its own start capture and close
                    // whichever other form is visible.
                    handlers.FirstTimer = new System.Windows.Forms.Timer { Interval = 2500 };
                    handlers.FirstTimer.Tick += handlers.OnFirstTick;
                    handlers.FirstTimer.Start();
                    // The main timer is stopped while these calls run, so its tick cannot advance
                    // Step during a modal loop. It is started again once the menu capture is done.
                    Timer.Stop();
                    Owner.Owner.OpenOrderWindow((Instrument)null, (string)null);
                    handlers.SecondTimer = new System.Windows.Forms.Timer { Interval = 2000 };
                    handlers.SecondTimer.Tick += handlers.OnSecondTick;
                    handlers.SecondTimer.Start();
                    Owner.Owner.ShowSettingsDialog();
                    ChartPanel chart = Owner.Owner.chartHost2.ActiveDocument;
                    // The menu is captured only when a chart and its ContextMenuStrip exist. It is
                    // shown at client point (300, 200), drawn with DrawToBitmap with any error
                    // ignored, and then closed.
                    if (chart != null && chart.ContextMenuStrip != null)
                    {
                        chart.ContextMenuStrip.Show(chart, new Point(300, 200));
                        try
                        {
                            ContextMenuStrip menu = chart.ContextMenuStrip;
                            Bitmap bitmap = new Bitmap(menu.Width, menu.Height);
                            menu.DrawToBitmap(bitmap, new Rectangle(0, 0, menu.Width, menu.Height));
                            bitmap.Save(OutputPrefix + StringTable.GetString3958());
                        }
                        catch
                        {
                        }
                        chart.ContextMenuStrip.Close();
                    }
                    Timer.Start();
                    return;
                }
                // Each of these steps arrives one 2500 ms interval after the previous one.
                if (Step == 3)
                {
                    ThemeManager.ApplyTheme(StringTable.GetString2127());
                    return;
                }
                if (Step == 4)
                {
                    Program.SaveFormScreenshot(Owner.Owner, OutputPrefix + StringTable.GetString3959());
                    Timer.Stop();
                    Owner.Owner.Close();
                }
            }

            /// <summary>
            /// Holds the two helper timers and the link back to the sequence for the output prefix.
            /// </summary>
            private sealed class FormCloseHandlers
            {
                public MenuCaptureSequence Parent;
                public SessionHost Owner;
                public System.Windows.Forms.Timer FirstTimer;
                public System.Windows.Forms.Timer SecondTimer;

                public void OnFirstTick(object sender, EventArgs e)
                {
                    FirstTimer.Stop();
                    // The first open form, in Application.OpenForms order, that is visible and not
                    // the main form is taken; if there is none, the tick only stops its timer.
                    Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(IsOtherVisibleForm);
                    if (form != null)
                    {
                        Program.SaveFormScreenshot(form, Parent.OutputPrefix + StringTable.GetString4922());
                        try
                        {
                            // Appends, rather than overwrites, a line comparing ThemeManager's
                            // attribute description of the found form with that of the main form.
                            File.AppendAllText(Parent.OutputPrefix + StringTable.GetString3217(), StringTable.GetString4923() + ThemeManager.DescribeFormAttributes(form) + StringTable.GetString4924() + ThemeManager.DescribeFormAttributes(Owner.Owner) + Environment.NewLine);
                        }
                        catch
                        {
                        }
                        form.Close();
                    }
                }

                public void OnSecondTick(object sender, EventArgs e)
                {
                    SecondTimer.Stop();
                    Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(IsOtherVisibleFormAlt);
                    if (form != null)
                    {
                        Program.SaveFormScreenshot(form, Parent.OutputPrefix + StringTable.GetString4925());
                        form.Close();
                    }
                }

                /// <summary>
                /// Excludes the main form so that it is never the one captured and closed by these
                /// handlers.
                /// </summary>
                private bool IsOtherVisibleForm(Form form)
                {
                    return form != Owner.Owner && form.Visible;
                }

                private bool IsOtherVisibleFormAlt(Form form)
                {
                    return form != Owner.Owner && form.Visible;
                }
            }
        }

        /// <summary>
        /// Runs one tick. It logs how long until the session token expires, alters the token and
        /// sends five concurrent history queries. It then logs the results and whether the token
        /// changed, and re-applies the chart timeframe. A LatencyWorker timer finishes 4000 ms
        /// later.
        /// </summary>
        private sealed class LatencyCheckSequence
        {
            public SessionHost Owner;
            public string OutputPrefix;
            public StringBuilder Log;
            public int Counter;
            public System.Windows.Forms.Timer Timer;

            /// <summary>
            /// Interlocked keeps concurrent callers from losing increments; Counter is read for the
            /// report after the queries finish.
            /// </summary>
            public void IncrementCounter()
            {
                Interlocked.Increment(ref Counter);
            }

            public void OnTimerTick(object sender, EventArgs e)
            {
                LatencyWorker worker = new LatencyWorker();
                worker.Parent = this;
                worker.Owner = Owner;
                Timer.Stop();
                // StartMillis is milliseconds since the Unix epoch in UTC and sets the time range
                // of every query.
                worker.StartMillis = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
                // The remaining time is the expiry minus StartMillis, divided by 60,000 and
                // rounded to one decimal; a difference of 5,430,000 logs 90.5.
                Log.AppendLine(StringTable.GetString3960() + Math.Round((Owner.Owner.session.GetTokenExpiry() - worker.StartMillis) / 60000d, 1));
                string originalToken = Owner.Owner.session.apiClient.SessionToken;
                // The token must have at least three characters, or Substring throws. Its last
                // three characters are swapped for a fixed suffix, and a later report line logs
                // whether the token still differs from the original.
                Owner.Owner.session.apiClient.SessionToken = originalToken.Substring(0, originalToken.Length - 3) + StringTable.GetString3961();
                worker.CurrentTerminal = Owner.Owner.chartHost2.ActiveDocument;
                // With no chart or no instrument, a fixed fallback key is used so the query always
                // has a value.
                worker.TerminalKey = worker.CurrentTerminal != null && worker.CurrentTerminal.Instrument != null ? worker.CurrentTerminal.Instrument.DefaultName : StringTable.GetString604();
                worker.SuccessCount = 0;
                worker.Errors = new ConcurrentBag<string>();
                // All five threads share one worker, which is why SuccessCount uses Interlocked
                // and Errors is a ConcurrentBag.
                List<Thread> threads = new List<Thread>();
                for (int i = 0; i < 5; i++)
                {
                    Thread thread = new Thread(worker.RunQueries);
                    thread.Start();
                    threads.Add(thread);
                }
                // This runs on the UI thread, and the joins happen in turn, each waiting up to
                // 30,000 ms. A thread still running after its join times out keeps running, and
                // its result may be missing from the next line.
                foreach (Thread thread in threads)
                {
                    thread.Join(30000);
                }
                Log.AppendLine(StringTable.GetString3962() + worker.SuccessCount + StringTable.GetString3963() + string.Join(StringTable.GetString599(), worker.Errors.ToArray()));
                Log.AppendLine(StringTable.GetString3964() + Counter + StringTable.GetString3965() + (Owner.Owner.session.apiClient.SessionToken != originalToken));
                if (worker.CurrentTerminal != null)
                {
                    // Calls ChangeChartTimeframe with the chart's own timeframe; the bar count
                    // logged 4000 ms later reflects the chart after this call.
                    Owner.Owner.ChangeChartTimeframe(worker.CurrentTerminal, worker.CurrentTerminal.Settings.Tf);
                }
                worker.Timer = new System.Windows.Forms.Timer { Interval = 4000 };
                worker.Timer.Tick += worker.OnTimerTick;
                worker.Timer.Start();
            }

            /// <summary>
            /// Holds the shared query state for the worker threads and the final timer.
            /// </summary>
            private sealed class LatencyWorker
            {
                public LatencyCheckSequence Parent;
                public SessionHost Owner;
                public long StartMillis;
                public ChartPanel CurrentTerminal;
                public string TerminalKey;
                public int SuccessCount;
                public ConcurrentBag<string> Errors;
                public System.Windows.Forms.Timer Timer;

                public void RunQueries()
                {
                    try
                    {
                        // The range runs in seconds from 259,200 (3 × 86,400) before the start
                        // time up to the start time. A StartMillis of 1,000,000,000,000 gives
                        // 999,740,800 to 1,000,000,000. The key is escaped with
                        // Uri.EscapeDataString.
                        string query = StringTable.GetString2437() + Uri.EscapeDataString(TerminalKey) + StringTable.GetString4926() + (StartMillis / 1000L - 259200L) + StringTable.GetString2440() + StartMillis / 1000L;
                        Dictionary<string, object> response = JsonHelper.AsDictionary(Owner.Owner.session.apiClient.Get(query));
                        // A query counts as a success only when the array in the response has at
                        // least one element. An empty array records a fixed error, and an
                        // exception records its message.
                        if (((IEnumerable<object>)JsonHelper.AsArray(JsonHelper.GetValue(response, StringTable.GetString2441()))).Count() > 0)
                        {
                            Interlocked.Increment(ref SuccessCount);
                        }
                        else
                        {
                            Errors.Add(StringTable.GetString4927());
                        }
                    }
                    catch (Exception ex)
                    {
                        Errors.Add(ex.Message);
                    }
                }

                public void OnTimerTick(object sender, EventArgs e)
                {
                    Timer.Stop();
                    // Logs the bar count, or -1 when there is no chart or no series.
                    Parent.Log.AppendLine(StringTable.GetString4928() + (CurrentTerminal != null && CurrentTerminal.Series != null ? CurrentTerminal.Series.Bars.Count : -1));
                    Program.SaveFormScreenshot(Owner.Owner, Parent.OutputPrefix + StringTable.GetString4700());
                    try
                    {
                        File.WriteAllText(Parent.OutputPrefix + StringTable.GetString749(), Parent.Log.ToString());
                    }
                    catch
                    {
                    }
                    Owner.Owner.Close();
                }
            }
        }

        /// <summary>
        /// Ticks 1 to 4 each perform one step and return. A fifth tick, or an exception in any
        /// step, falls through to stop the timer, write the log and close the main form.
        /// </summary>
        private sealed class ContextMenuSequence
        {
            public SessionHost Owner;
            public StringBuilder Log;
            public string OutputPrefix;
            public System.Windows.Forms.Timer Timer;
            public int Step;

            public void OnTimerTick(object sender, EventArgs e)
            {
                ChartPanel chart = Owner.Owner.chartHost2.ActiveDocument;
                Step++;
                try
                {
                    if (Step == 1)
                    {
                        // Prefers the first expert file whose name contains a fixed substring,
                        // ignoring case, and otherwise takes the first file. When the list is
                        // empty, file is null and nothing is loaded. ListExpertFiles is called
                        // twice when no name matches.
                        string file = ExpertCompiler.ListExpertFiles().FirstOrDefault(MatchesFileName) ?? ExpertCompiler.ListExpertFiles().FirstOrDefault();
                        ScriptRecord expert = file == null ? null : Owner.Owner.LoadExpertFile(file, false, false);
                        Log.AppendLine(StringTable.GetString3966() + file + StringTable.GetString3967() + (expert != null));
                        // The expert is attached only when it loaded and a chart exists; the
                        // chart's Uzman setting records the file before ActivateExpert runs.
                        if (expert != null && chart != null)
                        {
                            chart.Settings.Uzman = new ZalvaRa.Terminal.UzmanAyar { Dosya = file };
                            Owner.Owner.ActivateExpert(chart, expert);
                        }
                        return;
                    }
                    if (Step == 2)
                    {
                        Program.SaveFormScreenshot(Owner.Owner, OutputPrefix + StringTable.GetString3968());
                        // If no chart is active, this throws and the catch ends the sequence.
                        Point center = chart.GetCenter();
                        Log.AppendLine(StringTable.GetString3969() + chart.Caption + StringTable.GetString3970() + chart.LabelBounds);
                        // The menu is opened twice, once at GetCenter and once at the geometric
                        // middle, for example (400, 300) on an 800 × 600 chart. Only the first
                        // opening is drawn to a bitmap; the second only logs its item count.
                        chart.SimulateClick(MouseButtons.Right, false, center);
                        chart.ContextMenuStrip.Show(chart, center);
                        // The item texts are joined into one log line together with their count.
                        string[] texts = chart.ContextMenuStrip.Items.Cast<ToolStripItem>().Select(item => GetItemText(item)).ToArray();
                        Log.AppendLine(StringTable.GetString3971() + texts.Length + StringTable.GetString3972() + string.Join(StringTable.GetString1038(), texts));
                        try
                        {
                            ContextMenuStrip menu = chart.ContextMenuStrip;
                            Bitmap bitmap = new Bitmap(menu.Width, menu.Height);
                            menu.DrawToBitmap(bitmap, new Rectangle(0, 0, menu.Width, menu.Height));
                            bitmap.Save(OutputPrefix + StringTable.GetString3973());
                        }
                        catch (Exception ex)
                        {
                            Log.AppendLine(StringTable.GetString3974() + ex.Message);
                        }
                        chart.ContextMenuStrip.Close();
                        Point middle = new Point(chart.Width / 2, chart.Height / 2);
                        chart.SimulateClick(MouseButtons.Right, false, middle);
                        chart.ContextMenuStrip.Show(chart, middle);
                        Log.AppendLine(StringTable.GetString3975() + chart.ContextMenuStrip.Items.Count);
                        chart.ContextMenuStrip.Close();
                        return;
                    }
                    if (Step == 3)
                    {
                        // The handler's timer starts before the left click. If that click opens a
                        // modal dialog and does not return until it closes, the handler still runs
                        // after 1500 ms and cancels any SettingsDialog it finds.
                        ContextMenuCloseHandler handler = new ContextMenuCloseHandler();
                        handler.Parent = this;
                        handler.Owner = Owner;
                        handler.Timer = new System.Windows.Forms.Timer { Interval = 1500 };
                        handler.Timer.Tick += handler.OnTimerTick;
                        handler.Timer.Start();
                        chart.SimulateClick(MouseButtons.Left, true, chart.GetCenter());
                        return;
                    }
                    if (Step == 4)
                    {
                        chart.SimulateClick(MouseButtons.Right, false, chart.GetCenter());
                        chart.ContextMenuStrip.Show(chart, chart.GetCenter());
                        // Picks the first menu item whose text matches IsCloseItem, and
                        // PerformClick runs its Click handler. The log line then records the
                        // caption, with a fallback when it is null, and whether the expert setting
                        // is now null.
                        ToolStripItem closeItem = chart.ContextMenuStrip.Items.Cast<ToolStripItem>().FirstOrDefault(IsCloseItem);
                        if (closeItem != null)
                        {
                            closeItem.PerformClick();
                        }
                        chart.ContextMenuStrip.Close();
                        Log.AppendLine(StringTable.GetString3976() + (chart.Caption ?? StringTable.GetString1154()) + StringTable.GetString3977() + (chart.Settings.Uzman == null ? StringTable.GetString1154() : StringTable.GetString3978()));
                        Program.SaveFormScreenshot(Owner.Owner, OutputPrefix + StringTable.GetString3979());
                        return;
                    }
                }
                catch (Exception ex)
                {
                    Log.AppendLine(StringTable.GetString3980() + Step + StringTable.GetString401() + ex);
                }
                Timer.Stop();
                try
                {
                    File.WriteAllText(OutputPrefix + StringTable.GetString749(), Log.ToString());
                }
                catch
                {
                }
                Owner.Owner.Close();
            }

            private static bool MatchesFileName(string file)
            {
                // Matches when the file name contains the fixed substring anywhere, ignoring case.
                return file.IndexOf(StringTable.GetString3337(), StringComparison.OrdinalIgnoreCase) >= 0;
            }

            private static string GetItemText(ToolStripItem item)
            {
                return item.Text;
            }

            private static bool IsCloseItem(ToolStripItem item)
            {
                // Compares against the translated text, so the match follows the current UI
                // language; the comparison is exact and case-sensitive.
                return item.Text == Translations.Translate(StringTable.GetString948());
            }

            private sealed class ContextMenuCloseHandler
            {
                public ContextMenuSequence Parent;
                public SessionHost Owner;
                public System.Windows.Forms.Timer Timer;

                public void OnTimerTick(object sender, EventArgs e)
                {
                    Timer.Stop();
                    // IsAppForm picks the first open SettingsDialog. Setting DialogResult to
                    // Cancel ends ShowDialog for a form shown modally.
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(IsAppForm);
                    Parent.Log.AppendLine(StringTable.GetString4929() + (dialog != null) + (dialog != null ? StringTable.GetString4930() + dialog.Text : StringTable.GetString18()));
                    if (dialog != null)
                    {
                        Program.SaveFormScreenshot(dialog, Parent.OutputPrefix + StringTable.GetString4931());
                        dialog.DialogResult = DialogResult.Cancel;
                    }
                }

                private static bool IsAppForm(Form form)
                {
                    return form is SettingsDialog;
                }
            }
        }

        /// <summary>
        /// Runs once. It captures the main form when TestArgA is set, records the chart's
        /// ClickButton result and times three API round trips. It then writes the report and closes
        /// the main form 2500 ms later through BenchmarkCloseHandler.
        /// </summary>
        private sealed class BenchmarkSequence
        {
            public SessionHost Owner;
            public System.Windows.Forms.Timer Timer;

            public void OnTimerTick(object sender, EventArgs e)
            {
                BenchmarkCloseHandler closer = new BenchmarkCloseHandler();
                closer.Parent = this;
                closer.Owner = Owner;
                Timer.Stop();
                ChartPanel chart = Owner.Owner.chartHost2.ActiveDocument;
                if (Program.TestArgA != null)
                {
                    Program.SaveFormScreenshot(Owner.Owner, Program.TestArgA);
                }
                // The report starts from chart.ClickButton(true), or from a fixed string when no
                // chart is active.
                string report = chart == null ? StringTable.GetString930() : chart.ClickButton(true);
                try
                {
                    string symbol = chart != null && chart.Instrument != null ? chart.Instrument.DefaultName : StringTable.GetString18();
                    StringBuilder timings = new StringBuilder();
                    // Each of the three rounds posts a request with the symbol, a fixed value and
                    // 0.01 and appends the elapsed milliseconds. When the response holds a
                    // non-empty id, a second post with that id is timed and appended as well.
                    for (int i = 0; i < 3; i++)
                    {
                        Stopwatch watch = Stopwatch.StartNew();
                        Dictionary<string, object> request = new Dictionary<string, object>
                        {
                            { StringTable.GetString386(), symbol },
                            { StringTable.GetString654(), StringTable.GetString651() },
                            { StringTable.GetString353(), 0.01 }
                        };
                        Dictionary<string, object> response = JsonHelper.AsDictionary(Owner.Owner.session.apiClient.Post(StringTable.GetString1059(), (object)request));
                        timings.Append(watch.ElapsedMilliseconds + StringTable.GetString323());
                        Dictionary<string, object> order = JsonHelper.AsDictionary(JsonHelper.GetValue(response, StringTable.GetString672()));
                        string orderId = order != null ? JsonHelper.GetString(order, StringTable.GetString661()) : StringTable.GetString18();
                        if (orderId.Length > 0)
                        {
                            Stopwatch closeWatch = Stopwatch.StartNew();
                            Owner.Owner.session.apiClient.Post(StringTable.GetString1066(), (object)new Dictionary<string, object> { { StringTable.GetString667(), orderId } });
                            timings.Append(StringTable.GetString3981() + closeWatch.ElapsedMilliseconds + StringTable.GetString3160());
                        }
                    }
                    report = report + StringTable.GetString3982() + timings;
                }
                catch (Exception ex)
                {
                    // An exception adds only its message, so the timings already collected are not
                    // added to the report.
                    report = report + StringTable.GetString3983() + ex.Message;
                }
                try
                {
                    // The report file name is TestArgA or a default, followed by a fixed suffix.
                    File.WriteAllText((Program.TestArgA ?? StringTable.GetString373()) + StringTable.GetString749(), report);
                }
                catch
                {
                }
                closer.Timer = new System.Windows.Forms.Timer { Interval = 2500 };
                closer.Timer.Tick += closer.OnTimerTick;
                closer.Timer.Start();
            }

            private sealed class BenchmarkCloseHandler
            {
                public BenchmarkSequence Parent;
                public SessionHost Owner;
                public System.Windows.Forms.Timer Timer;

                public void OnTimerTick(object sender, EventArgs e)
                {
                    Timer.Stop();
                    Owner.Owner.Close();
                }
            }
        }

        /// <summary>
        /// Runs once. It writes the chart's DescribeLevel output, or a fixed string when no chart
        /// is active, to a file, then closes the main form 2500 ms later through
        /// StatusCloseHandler.
        /// </summary>
        private sealed class StatusDumpSequence
        {
            public SessionHost Owner;
            public System.Windows.Forms.Timer Timer;

            public void OnTimerTick(object sender, EventArgs e)
            {
                StatusCloseHandler closer = new StatusCloseHandler();
                closer.Parent = this;
                closer.Owner = Owner;
                Timer.Stop();
                ChartPanel chart = Owner.Owner.chartHost2.ActiveDocument;
                string report = chart == null ? StringTable.GetString930() : chart.DescribeLevel(StringTable.GetString663(), 40);
                try
                {
                    File.WriteAllText((Program.TestArgA ?? StringTable.GetString374()) + StringTable.GetString749(), report);
                }
                catch
                {
                }
                closer.Timer = new System.Windows.Forms.Timer { Interval = 2500 };
                closer.Timer.Tick += closer.OnTimerTick;
                closer.Timer.Start();
            }

            private sealed class StatusCloseHandler
            {
                public StatusDumpSequence Parent;
                public SessionHost Owner;
                public System.Windows.Forms.Timer Timer;

                public void OnTimerTick(object sender, EventArgs e)
                {
                    Timer.Stop();
                    Owner.Owner.Close();
                }
            }
        }

        /// <summary>
        /// ReportForm must be assigned before the tick, because it is closed unconditionally.
        /// Screenshots are taken only when TestArgA is set, and the second file name is made by
        /// replacing a substring in it.
        /// </summary>
        private sealed class ShutdownSequence
        {
            public SessionHost Owner;
            public PageOrderDialog ReportForm;
            public System.Windows.Forms.Timer Timer;

            public void OnTimerTick(object sender, EventArgs e)
            {
                Timer.Stop();
                if (Program.TestArgA != null)
                {
                    Program.SaveFormScreenshot(Owner.Owner, Program.TestArgA);
                    Program.SaveFormScreenshot(ReportForm, Program.TestArgA.Replace(StringTable.GetString164(), StringTable.GetString3984()));
                }
                ReportForm.Close();
                Owner.Owner.Close();
            }
        }

        /// <summary>
        /// Screenshot errors are swallowed so that the main form is always closed.
        /// </summary>
        private sealed class ForcedCloseSequence
        {
            public SessionHost Owner;
            public System.Windows.Forms.Timer Timer;

            public void OnTimerTick(object sender, EventArgs e)
            {
                Timer.Stop();
                try
                {
                    if (Program.TestArgA != null)
                    {
                        Program.SaveFormScreenshot(Owner.Owner, Program.TestArgA);
                    }
                }
                catch
                {
                }
                Owner.Owner.Close();
            }
        }

        private sealed partial class CacheSyncChecker
        {
            public int Counter;
            /// <summary>
            /// The form whose session supplies the menu items and which is passed to
            /// UiDispatch.BeginInvokeSafe.
            /// </summary>
            public MainForm Owner;

            /// <summary>
            /// The object parameter matches the thread-pool callback signature. If session.GetMenuItems()
            /// throws, the check ends silently and no UI work is queued.
            /// </summary>
            public void RunAsync(object state)
            {
                CacheSyncAction action = new CacheSyncAction();
                action.Owner = this;
                action.Arguments = null;
                try
                {
                    // The fetch runs in the callback thread and is stored in action.Arguments
                    // before the hand-off, so CheckSyncState receives the items with the action.
                    action.Arguments = Owner.session.GetMenuItems();
                }
                catch
                {
                    return;
                }
                // Passes the form and action.CheckSyncState to UiDispatch.BeginInvokeSafe instead
                // of calling it directly from this thread.
                UiDispatch.BeginInvokeSafe(Owner, action.CheckSyncState);
            }

            private sealed partial class CacheSyncAction
            {
                public CacheSyncChecker Owner;
                /// <summary>
                /// Holds the menu items fetched in RunAsync; it stays null only if the fetch threw,
                /// and in that case the action is never dispatched.
                /// </summary>
                public object[] Arguments;
                private static Func<string, string> normalizeText;
                private static Func<string, string> identitySelector;
            }
        }
    }
}
