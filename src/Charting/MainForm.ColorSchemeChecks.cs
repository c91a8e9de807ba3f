/*
 * Runs a sequence of scripted chart checks. Each step changes chart state, may open a settings
 * dialog, logs pass or fail lines, and returns the Form to be captured next. OnTimerTick drives
 * the sequence: on each tick it saves a screenshot of the form the previous step returned,
 * advances PageIndex and runs the next step, and after the last step it writes the log and closes
 * the owner. ActionContext carries state between steps, so their order matters. PatternObject is
 * created by ScanPatternObject and removed by TestObjectSerialization, and AuxObject is created by
 * ApplyColorScheme and removed by ConfirmTextColor. SavedPalette is taken before a palette switch
 * and restored later, and CurrentForm is opened by one step and closed by the next.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Web.Script.Serialization;
using ZalvaRa.Terminal;
using App;
using Resources;

namespace Charting
{
    public partial class MainForm
    {
        private sealed partial class CheckRunner
        {
            /// <summary>
            /// Takes the setting matched by HasAdName, closes the dialog left open by the previous
            /// step with OK, then runs three checks on captured bitmaps: the Stil and Aciklama
            /// values, the dash and gap lengths along the drawn line, and whether the label changes
            /// pixels just above the line.
            /// </summary>
            public Form AnalyzeBarPattern()
            {
                ChartPanel chart = CreateChart();
                // First throws InvalidOperationException when no setting matches HasAdName.
                NesneAyar line = chart.Settings.Nesneler.First(HasAdName);
                // CurrentForm is dereferenced without a null check, so this step must follow one
                // that left a dialog open.
                CurrentForm.DialogResult = DialogResult.OK;
                CurrentForm.Close();
                CurrentForm.Dispose();
                CurrentForm = null;
                ChartUpdated(chart);
                
                // Passes only when Stil is 1 and Aciklama equals the StringTable value; the detail
                // joins both actual values so a failure shows what was found.
                Report(StringTable.aJu(), line.Stil == 1 && line.Aciklama == StringTable.aJU(), line.Stil + StringTable.aJV() + line.Aciklama + StringTable.GK());

                Rectangle plot = chart.PlotArea();
                // Every pixel scan below uses this single row, the P1 value mapped to screen space
                // and rounded.
                int y = (int)Math.Round(chart.ValueToPixelY(line.P1));
                List<int> dashes = new List<int>();
                List<int> gaps = new List<int>();

                using (Bitmap bitmap = chart.CaptureBitmap())
                {
                    // Trims 150 px on the left and 80 px on the right of the plot. For a plot
                    // spanning x 50 to 850, x runs from 200 to 769.
                    int start = plot.Left + 150;
                    int end = plot.Right - 80;
                    bool? previous = null;
                    int run = 0;
                    for (int x = start; x < end; x++)
                    {
                        Color pixel = bitmap.GetPixel(x, y);
                        // A pixel counts as green only when G exceeds both R and B by more than
                        // 60. For example, (40,180,60) counts, but (100,150,100) does not, because
                        // 150 is not above 160.
                        bool green = pixel.G > pixel.R + 60 && pixel.G > pixel.B + 60;

                        // Run-length encoding: at each colour switch, the finished run goes to
                        // dashes if it was green and to gaps otherwise. The run still open when
                        // the loop ends is not added.
                        if (previous != null && green != previous.Value)
                        {
                            (previous.Value ? dashes : gaps).Add(run);
                            run = 0;
                        }

                        previous = green;
                        run++;
                    }
                }

                // The first dash and first gap may be cut short by the arbitrary start column, so
                // they are dropped; the last stored dash is dropped too. RemoveAt(0) throws
                // ArgumentOutOfRangeException if the row produced no dash or no gap. Example: runs
                // G4 N3 G6 N3 G6 N3 G6 store dashes [4,6,6] and gaps [3,3,3], which trim to dashes
                // [6] and gaps [3,3].
                dashes.RemoveAt(0);
                gaps.RemoveAt(0);
                if (dashes.Count > 0) dashes.RemoveAt(dashes.Count - 1);
                double dashAverage = dashes.Count > 0 ? dashes.Average() : 0;
                double gapAverage = gaps.Count > 0 ? gaps.Average() : 0;

                // Passes when the average dash is 5 to 7 px and the average gap is 2 to 4 px, both
                // inclusive. The detail shows both averages formatted with Culture, plus the
                // number of dashes kept.
                Report(StringTable.aJv(), dashAverage >= 5 && dashAverage <= 7 && gapAverage >= 2 && gapAverage <= 4, StringTable.aJW() + dashAverage.ToString(StringTable.Kb(), Culture) + StringTable.aJw() + gapAverage.ToString(StringTable.Kb(), Culture) + StringTable.GetString172() + dashes.Count + StringTable.aJX());

                int changed = 0;
                using (Bitmap withLabel = chart.CaptureBitmap())
                {            
                    string label = line.Aciklama;
                    line.Aciklama = StringTable.GetString18();
                    // Compares an area 88 px wide and 14 px high just above the left end of the
                    // line, rows y-16 to y-3. The row > 0 test skips rows at or above the top edge
                    // when the line is near the top.
                    using (Bitmap withoutLabel = chart.CaptureBitmap())
                        for (int x = plot.Left + 2; x < plot.Left + 90; x++)
                            for (int row = y - 16; row < y - 2; row++)
                                if (row > 0 && withLabel.GetPixel(x, row) != withoutLabel.GetPixel(x, row))
                                    changed++;
                    line.Aciklama = label;
                }
                // Passes when more than 20 of the at most 1232 compared pixels differ.
                Report(StringTable.aJx(), changed > 20, changed + StringTable.aih());

                // The returned form becomes CurrentDialog in OnTimerTick, so the owner window is
                // what gets captured for this step.
                return Owner;
            }

            /// <summary>
            /// Finds a recent candle with a tall body and samples the pixel in its middle. It then
            /// adds a DeepPink marker over the candle and checks that the marker changes that pixel
            /// when drawn normally. It also checks that the pixel matches the original once
            /// ArkaPlan is true, and that ArkaPlan survives a JSON round trip.
            /// </summary>
            public Form CreateMarkerObject()
            {
                ChartPanel chart = CreateChart();
                chart.ClearHover();
                ChartUpdated(chart);

                List<Candle> candles = chart.Series.Bars;
                int count = candles.Count;
                chart.PlotArea();

                int index = -1;
                // Walks backward from index count-5 to count-39 and stops at the first candle
                // whose O and C map more than 12 px apart. With 200 candles it tries 195 down to
                // 161. Fewer than 39 candles drives the index negative and throws.
                for (int i = count - 5; i > count - 40; i--)
                    if (Math.Abs(chart.ValueToPixelY(candles[i].O) - chart.ValueToPixelY(candles[i].C)) > 12) { index = i; break; }

                // With no candle tall enough, it reports a failure and returns before any object
                // is added.
                if (index < 0)
                {
                    Report(StringTable.aJY(), false, StringTable.GetString18());                 
                    return Owner;
                }

                // The sample point sits at the candle's Ts column, halfway between O and C, which
                // lies inside a body more than 12 px tall.
                int x = (int)Math.Round(chart.IndexToPixelX(candles[index].Ts));
                int y = (int)Math.Round(chart.ValueToPixelY((candles[index].O + candles[index].C) / 2));

                // Captured before the marker exists, this colour is the baseline for both
                // comparisons below.
                Color original;
                using (Bitmap bitmap = chart.CaptureBitmap())
                    original = bitmap.GetPixel(x, y);
                
                // The marker spans three candles before and three after, with the later end
                // clamped to the last index. Vertically it extends one H-L range above H and one
                // below L. For H=110 and L=100, P1 is 120 and P2 is 90.
                NesneAyar marker = new NesneAyar()
                {
                    Tur = StringTable.GetString139(), Ad = StringTable.aJy(),
                    T1 = candles[index - 3].Ts, P1 = candles[index].H + (candles[index].H - candles[index].L), T2 = candles[Math.Min(count - 1, index + 3)].Ts, P2 = candles[index].L - (candles[index].H - candles[index].L),

                    Renk = Color.DeepPink.ToArgb()
                };
                chart.Settings.Nesneler.Add(marker); 

                Color foreground, background;

                using (Bitmap bitmap = chart.CaptureBitmap())
                    foreground = bitmap.GetPixel(x, y);
               
                // Only ArkaPlan changes between the two captures, so any difference between
                // foreground and background comes from that flag.
                marker.ArkaPlan = true;
                using (Bitmap bitmap = chart.CaptureBitmap())
                    background = bitmap.GetPixel(x, y);

                Report(StringTable.aJZ(),  foreground != original, original + StringTable.KM() + foreground);
                Report(StringTable.aJz(),  background == original, background.ToString());

                JavaScriptSerializer serializer = new JavaScriptSerializer();
                // Serializing and then deserializing must keep ArkaPlan true for the check to
                // pass.
                NesneAyar copy = serializer.Deserialize<NesneAyar>(serializer.Serialize(marker));
                Report(StringTable.ajA(),  copy.ArkaPlan, StringTable.GetString18());
                chart.SelectedObject = marker;
                ChartUpdated(chart);
                
                return Owner;
            }

            /// <summary>
            /// Builds and applies a chart view without any checks; returning Owner makes the main
            /// window the next screenshot.
            /// </summary>
            public Form ProcessChartOnly()
            {
                ApplyView(CreateChart());

                return Owner;
            }

            /// <summary>
            /// On the first tick PageIndex is below zero, so nothing is saved. Later ticks save
            /// CurrentDialog under the one-based page number, the step key and a suffix.
            /// </summary>
            public void OnTimerTick(object sender, EventArgs e)
            {
                if (PageIndex >= 0 && CurrentDialog != null)
                    Program.SaveFormScreenshot(CurrentDialog, Path.Combine(OutputFolder, (PageIndex + 1).ToString(StringTable.jo()) + StringTable.GetString239() + Pages[PageIndex].Key + StringTable.GetString164()));
                PageIndex++;
                // After the last step: stop the timer, write Log to the output folder, run
                // OnComplete and close the owner. A failed log write is swallowed so shutdown
                // still happens.
                if (PageIndex >= Pages.Count)
                {
                    StepTimer.Stop();
                    try { File.WriteAllText(Path.Combine(OutputFolder, StringTable.aik()), Log.ToString()); } catch { }
                    OnComplete();
                    Owner.Close();
                    return;
                }
                StepTimer.Stop();
                // A step that throws is logged with its key and the exception text. CurrentDialog
                // is set to null so the next tick saves no screenshot, and the sequence continues.
                try { CurrentDialog = Pages[PageIndex].Value(); }
                catch (Exception ex) { Log.AppendLine(Pages[PageIndex].Key + StringTable.aiL() + ex); CurrentDialog = null; }
                // The 1500 ms delay gives the returned form time to render before it is captured.
                StepTimer.Interval = 1500; 
                StepTimer.Start();
            }

            /// <summary>
            /// A null Ad yields false instead of throwing.
            /// </summary>
            private static bool IsPrefixedObject(NesneAyar setting)
            {
                return setting.Ad != null && setting.Ad.StartsWith(StringTable.aja());
            }

            private static bool IsPrefixedObjectAlt(NesneAyar setting)
            {
                return setting.Ad != null && setting.Ad.StartsWith(StringTable.aja());
            }

            private static bool IsNotSeparator(ToolStripItem item)
            {
                return !(item is ToolStripSeparator);
            }

            private static string GetItemName(ToolStripItem item)
            {
                return item.Name;
            }

            private static bool HasMenuName(ToolStripMenuItem item)
            {
                return item.Name == StringTable.GetString58();
            }

            private static bool HasOtherMenuName(ToolStripMenuItem item)
            {
                return item.Name == StringTable.aIh();
            }

            private static bool IsLeftVisible(ToolStripItem item)
            {
                return item.Visible && item.Alignment == ToolStripItemAlignment.Left;
            }

            private static int GetRightBound(ToolStripItem item)
            {
                return item.Bounds.Right;
            }

            /// <summary>
            /// Formats X and Y with the same format string and joins them with a StringTable
            /// separator.
            /// </summary>
            private static string FormatPoint(PointF point)
            {
                return point.X.ToString(StringTable.fK()) + StringTable.fn() + point.Y.ToString(StringTable.fK());
            }

            private static bool MatchesPrefix(NesneAyar setting)
            {
                // Unlike IsPrefixedObject, this has no null check, so a setting with a null Ad
                // throws NullReferenceException.
                return setting.Ad.StartsWith(StringTable.aja());
            }

            private static bool MatchesPrefixAlt(NesneAyar setting)
            {
                return setting.Ad.StartsWith(StringTable.aja());
            }

            private static bool MatchesPrefixThird(NesneAyar setting)
            {
                return setting.Ad.StartsWith(StringTable.aja());
            }

            private static string GetObjectName(NesneAyar setting)
            {
                return setting.Ad;
            }

            /// <summary>
            /// Compares against the translated text, so the result follows the current translation.
            /// </summary>
            private static bool CheckBoxTextMatches(CheckBox box)
            {
                return box.Text == Translations.Translate(StringTable.uh());
            }

            private static bool ControlTagMatches(Control control)
            {
                // The as-cast turns a null or non-string Tag into null, which fails the comparison
                // instead of throwing.
                return control.Tag as string == StringTable.UV();
            }

            private static bool ComboBoxTagMatches(ComboBox box)
            {
                return box.Tag as string == StringTable.uS();
            }

            private static bool ComboBoxTagMatchesAlt(ComboBox box)
            {
                return box.Tag as string == StringTable.us();
            }

            private static bool TextBoxTagMatches(TextBox box)
            {
                return box.Tag as string == StringTable.Nr();
            }

            private static bool CheckBoxTagMatches(CheckBox box)
            {
                return box.Tag as string == StringTable.uJ();
            }

            private static bool HasAdName(NesneAyar setting)
            {
                return setting.Ad == StringTable.aJS();
            }
        }

        private sealed partial class ActionContext
        {
            public string OutputFolder;
            /// <summary>
            /// Step-name prefixes; an empty array keeps every step.
            /// </summary>
            public string[] Filters;
            public StringBuilder Log;
            /// <summary>
            /// Steps in the order AddStep was called; each pairs a name with the function that runs
            /// it and returns the form to capture.
            /// </summary>
            public List<KeyValuePair<string, Func<Form>>> Steps;
            public Action<string, Func<Form>> RunStep;
            /// <summary>
            /// The dialog one step opens and a later step closes; null when none is open.
            /// </summary>
            public Form CurrentForm;
            public Action OnComplete;
            public Action<string, bool, string> LogEntry;
            public Func<Control, List<Control>> FindControls;
            /// <summary>
            /// Created by ScanPatternObject, edited through the dialog steps, checked and then
            /// removed in TestObjectSerialization.
            /// </summary>
            public NesneAyar PatternObject;
            /// <summary>
            /// Created by ApplyColorScheme, used by the colour steps and removed in
            /// ConfirmTextColor.
            /// </summary>
            public NesneAyar AuxObject;
            /// <summary>
            /// Palette saved by ApplyColorScheme before switching schemes and restored by
            /// VerifyCheckBoxes.
            /// </summary>
            public GrafikRenk SavedPalette;
            public ColorPickerControl Context;
            public Form MainDialog;
            public Action<string, ToolStripDropDown> SaveDropDownImage;
            public GostergeAyar FirstGauge;
            public GostergeAyar SecondGauge;
            public Action<string, ToolStripDropDownItem> DropDownSelected;
            public int Counter;
            public Form CurrentForm2;
            public System.Windows.Forms.Timer StepTimer;
            public MainForm Owner;

            public void AddStep(string name, Func<Form> step)
            {
                // A name is kept when no filters are set or when it starts with any prefix. With
                // Filters {"Fib"}, "FibDialog" is kept and "Cursor" is not. StartsWith here is
                // case-sensitive.
                if (Filters.Length == 0 || Filters.Any(prefix => name.StartsWith(prefix))) Steps.Add(new KeyValuePair<string, Func<Form>>(name, step));
            }

            /// <summary>
            /// Closes with Cancel rather than OK, and does nothing when no dialog is open.
            /// </summary>
            public void CloseDialog()
            {
                if (CurrentForm != null)
                {
                    CurrentForm.DialogResult = DialogResult.Cancel;
                    CurrentForm.Close();
                    CurrentForm.Dispose();
                    CurrentForm = null;
                }
            }

            public void ReportResult(string name, bool passed, string detail)
            {                
                // Writes one line per check: a pass or fail marker, the name, and the detail
                // wrapped in StringTable strings only when the detail is non-empty.
                Log.AppendLine((passed ? StringTable.ahz() : StringTable.ahZ()) + name + (string.IsNullOrEmpty(detail) ? StringTable.GetString18() : StringTable.aIA() + detail + StringTable.GetString171()));
            }

            /// <summary>
            /// Removes earlier objects matched by IsNamedObject, so reruns do not stack copies,
            /// then adds PatternObject sized to recent candles. At least 55 candles are needed, or
            /// the indexes go negative.
            /// </summary>
            public Form ScanPatternObject()
            {          
                ChartPanel chart = Owner.chartHost2.ActiveDocument;
                List<Candle> candles = chart.Series.Bars;
                int count = candles.Count;

                // The extreme seeds mean the first candle read replaces both values.
                double high = double.MinValue;
                double low = double.MaxValue;

                // Scans 25 candles. With 100 candles, i runs 45 to 69, yet T2 comes from candle
                // 70, one past the scanned range.
                for (int i = count - 55; i < count - 30; i++)
                {
                    high = Math.Max(high, candles[i].H);
                    low = Math.Min(low, candles[i].L);
                }
               
                chart.Settings.Nesneler.RemoveAll(IsNamedObject);
                // FiboUzat starts at 0. The dialog steps later set the combo to index 2, and
                // ConfirmDialog expects FiboUzat 2.
                PatternObject = new NesneAyar() { Tur = StringTable.GetString129(), Ad = StringTable.ajB(),
                                        T1 = candles[count - 55].Ts, P1 = low,
                                        T2 = candles[count - 30].Ts, P2 = high,
                                        Renk = Color.Gold.ToArgb(), FiboEtiket = 2, FiboUzat = 0 };
                chart.Settings.Nesneler.Add(PatternObject);
                chart.RequestReset();
                chart.Invalidate();
                // Control.Update paints the invalidated area right away, so the object is drawn
                // before the step returns.
                chart.Update();

                Log.AppendLine(StringTable.ajb() + chart.DescribeObject(PatternObject));

                return Owner;
            }

            public void RunNamedStep(int index, string name)
            {
                // The lambda reads CurrentForm and PatternObject at the time it runs, not when
                // RunNamedStep is called.
                RunStep(name, () => {
                // Show(Owner) opens the dialog without blocking, so the step can return and the
                // timer keeps running; the fixed offset from the owner keeps screenshots
                // consistent.
                CurrentForm = new ObjectSettingsForm(PatternObject, Owner.chartHost2.ActiveDocument.Instrument, null) { StartPosition = FormStartPosition.Manual, Location = new Point(Owner.Left + 120, Owner.Top + 90) };
                CurrentForm.Show(Owner);

                ComboBox combo = FindControls(CurrentForm).OfType<ComboBox>().FirstOrDefault(box => box.Tag as string == StringTable.uS());

                // Passes when the combo exists and starts at index 3. The detail lists every item
                // followed by the index, or a StringTable value when the combo is missing.
                LogEntry(StringTable.ajC(), combo != null && combo.SelectedIndex == 3, (combo == null ? StringTable.qF() : string.Join(StringTable.GetString318(), combo.Items.Cast<object>().Select(item => item.ToString()).ToArray()) + StringTable.IL() + combo.SelectedIndex));
                if (combo != null) combo.SelectedIndex = 2;
                return CurrentForm;
                });
            }

            public Form ShowStepDialog()
            {
                CurrentForm = new ObjectSettingsForm(PatternObject, Owner.chartHost2.ActiveDocument.Instrument, null) { StartPosition = FormStartPosition.Manual, Location = new Point(Owner.Left + 120, Owner.Top + 90) };
                CurrentForm.Show(Owner);

                // Finds the combo with HasFourItems instead of by Tag; otherwise this does the
                // same work as the lambda in RunNamedStep.
                ComboBox combo = FindControls(CurrentForm).OfType<ComboBox>().FirstOrDefault(HasFourItems);

                LogEntry(StringTable.ajC(), combo != null && combo.SelectedIndex == 3, (combo == null ? StringTable.qF() : string.Join(StringTable.GetString318(), combo.Items.Cast<object>().Select(ToText).ToArray()) + StringTable.IL() + combo.SelectedIndex));
                // Index 2 is the value ConfirmDialog later expects to find in FiboUzat.
                if (combo != null) combo.SelectedIndex = 2;

                return CurrentForm;
            }

            public Form ConfirmDialog()
            {
                // Needs the dialog opened by the previous step; a null CurrentForm throws here.
                CurrentForm.DialogResult = DialogResult.OK;
                CurrentForm.Close();
                CurrentForm.Dispose();
                CurrentForm = null;
                LogEntry(StringTable.ajc(), PatternObject.FiboUzat == 2, PatternObject.FiboUzat.ToString());

                Owner.chartHost2.ActiveDocument.Invalidate();

                return Owner;
            }

            /// <summary>
            /// Runs three FiboUzat checks: a stored JSON string must read back as 1, a round trip
            /// of PatternObject must keep its value, and ApplyTemplate must copy 3 from source to
            /// target. Then PatternObject is taken off the chart.
            /// </summary>
            public Form TestObjectSerialization()
            {
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                NesneAyar stored = serializer.Deserialize<NesneAyar>(StringTable.ajD());

                LogEntry(StringTable.ajd(), stored.FiboUzat == 1, stored.FiboUzat.ToString());
                NesneAyar copy = serializer.Deserialize<NesneAyar>(serializer.Serialize(PatternObject));
                LogEntry(StringTable.ajE(), copy.FiboUzat == PatternObject.FiboUzat, copy.FiboUzat.ToString());
                NesneAyar source = new NesneAyar() { Tur = StringTable.GetString129(), FiboUzat = 3 };
                NesneAyar target = new NesneAyar() { Tur = StringTable.GetString129() };
                target.ApplyTemplate(source);
                LogEntry(StringTable.aje(), target.FiboUzat == 3, target.FiboUzat.ToString());

                ChartPanel chart = Owner.chartHost2.ActiveDocument;
                chart.Settings.Nesneler.Remove(PatternObject);
                chart.RequestReset();
                chart.Invalidate();

                return Owner;
            }

            public Form CheckCursorBehavior()
            {
                ChartPanel chart = Owner.chartHost2.ActiveDocument;
                // Inside sits at one third of the width and half the height, and the axis point is
                // 15 px from the right edge. On a 900x600 chart these are (300,300) and (885,300).
                Point inside = new Point(chart.Width / 3, chart.Height / 2);
                Point axis = new Point((chart.Width - 15), chart.Height / 2);
               
                // Each mode change is followed by a mouse move so the cursor is re-evaluated
                // before IsCursorDefault is read.
                chart.CrosshairMode = false;
                chart.SimulateMouseMove(inside);
                bool unlockedDefault = chart.IsCursorDefault();
                chart.CrosshairMode = true;
                chart.SimulateMouseMove(inside);
                bool lockedDefault = chart.IsCursorDefault();
                Cursor cursor = chart.Cursor;
                chart.SimulateMouseMove(axis);
                bool axisDefault = chart.IsCursorDefault();
                chart.SimulateMouseMove(inside);
                chart.CrosshairMode = false;
                chart.SimulateMouseMove(inside);
                bool releasedDefault = chart.IsCursorDefault();

                // The expectations are: no default cursor with CrosshairMode off, a default cursor
                // inside with it on, none over the axis, and none again after switching it off.
                LogEntry(StringTable.ajF(), unlockedDefault == false, unlockedDefault.ToString());
                LogEntry(StringTable.ajf(), lockedDefault, lockedDefault.ToString());
                LogEntry(StringTable.ajG(), axisDefault == false, axisDefault.ToString());
                LogEntry(StringTable.ajg(), releasedDefault == false, releasedDefault.ToString());
                // Ends with CrosshairMode on and the pointer inside for the steps that follow.
                chart.CrosshairMode = true;
                chart.SimulateMouseMove(inside);
                chart.Invalidate();
             
                return Owner;
            }

            public Form ApplyColorScheme()
            {
                ChartPanel chart = Owner.chartHost2.ActiveDocument;
                List<Candle> candles = chart.Series.Bars;
                int count = candles.Count;

                // Saved before the switch so VerifyCheckBoxes can put the palette back.
                SavedPalette = chart.Settings.Renk.Clone();
                chart.Settings.Renk = GrafikRenk.FromName(StringTable.WX());
                
                double high = double.MinValue;
                double low = double.MaxValue;

                for (int i = count - 55; i < count - 30; i++)
                {
                    high = Math.Max(high, candles[i].H);
                    low = Math.Min(low, candles[i].L);
                }

                // Uses the same candle window as ScanPatternObject, but with FiboUzat 1 and its
                // own Ad. Objects matched by IsOtherNamedObject are removed first.
                AuxObject = new NesneAyar() { Tur = StringTable.GetString129(), Ad = StringTable.ajH(),
                                        T1 = candles[count - 55].Ts, P1 = low,
                                        T2 = candles[count - 30].Ts, P2 = high,
                                        Renk = Color.Gold.ToArgb(), FiboEtiket = 2, FiboUzat = 1 };
                chart.Settings.Nesneler.RemoveAll(IsOtherNamedObject);
                chart.Settings.Nesneler.Add(AuxObject);
                chart.RequestReset();
                chart.Invalidate();
                chart.Update();

                Color color = chart.GetObjectColor(AuxObject);
                // Passes only when all three channels are above 240, that is, near white under the
                // new palette.
                LogEntry(StringTable.ajh(), color.R > 240 && color.G > 240 && color.B > 240, color.Name);
              
                return Owner;
            }

            public Form CheckTextColor()
            {
                ChartPanel chart = Owner.chartHost2.ActiveDocument;

                AuxObject.YaziRenk = Color.DeepSkyBlue.ToArgb();
                chart.Invalidate();
                chart.Update();
               
                // Compares ToArgb values because Color equality also compares named-colour state.
                // It also requires Renk to remain Gold, so setting YaziRenk must not overwrite
                // Renk.
                LogEntry(StringTable.ajI(), chart.GetObjectColor(AuxObject).ToArgb() == Color.DeepSkyBlue.ToArgb() && AuxObject.Renk == Color.Gold.ToArgb(), chart.GetObjectColor(AuxObject).Name);

                return Owner;
            }

            public Form CheckColorRestore()
            {          
                ChartPanel chart = Owner.chartHost2.ActiveDocument;
         
                chart.Settings.Renk = GrafikRenk.FromName(StringTable.WW());
                // A fresh object of another Tur with no colours set must come out Black, while
                // AuxObject keeps its DeepSkyBlue text colour after the palette switch.
                NesneAyar probe = new NesneAyar() { Tur = StringTable.GetString120(), P1 = AuxObject.P1 };
                LogEntry(StringTable.aji(), chart.GetObjectColor(probe).ToArgb() == Color.Black.ToArgb(), chart.GetObjectColor(probe).Name);
                LogEntry(StringTable.ajJ(), chart.GetObjectColor(AuxObject).ToArgb() == Color.DeepSkyBlue.ToArgb(), chart.GetObjectColor(AuxObject).Name);
                chart.Invalidate();
                chart.Update();

                return Owner;
            }

            public Form VerifyCheckBoxes()
            {
                // Restores the palette saved by ApplyColorScheme before any further dialogs open.
                Owner.chartHost2.ActiveDocument.Settings.Renk = SavedPalette;
                Owner.chartHost2.ActiveDocument.Invalidate();

                bool found = false;
                // This dialog is never shown; it is only searched and then disposed. It passes
                // when no control matches HasMatchingTag.
                ObjectSettingsForm form = new ObjectSettingsForm(new NesneAyar() { Tur = StringTable.GetString119() }, Owner.chartHost2.ActiveDocument.Instrument, null);
                found = FindControls(form).Any(HasMatchingTag);
                form.Dispose();
                LogEntry(StringTable.ajj(),  found == false, found.ToString());

                CurrentForm = new ObjectSettingsForm(AuxObject, Owner.chartHost2.ActiveDocument.Instrument, null) { StartPosition = FormStartPosition.Manual, Location = new Point(Owner.Left + 120, Owner.Top + 90) };
                CurrentForm.Show(Owner);

                Control control = FindControls(CurrentForm).FirstOrDefault(HasMatchingTagControl);

                LogEntry(StringTable.ajK(), control != null, StringTable.GetString18());
                // First throws if the matched container holds no CheckBox. The box is checked so
                // that ConfirmTextColor can see its effect.
                if (control != null) control.Controls.OfType<CheckBox>().First().Checked = true;
                
                return CurrentForm;
            }

            public Form ConfirmTextColor()
            {
                CurrentForm.DialogResult = DialogResult.OK;
                CurrentForm.Close();
                CurrentForm.Dispose();
                CurrentForm = null;
                // After OK, YaziRenk is expected to be null, following the box checked in
                // VerifyCheckBoxes.
                LogEntry(StringTable.ajk(), AuxObject.YaziRenk == null, AuxObject.YaziRenk.ToString());

                JavaScriptSerializer serializer = new JavaScriptSerializer();
                // setting and AuxObject are the same reference, so the Red assigned next is
                // serialized from AuxObject.
                NesneAyar setting = AuxObject;
                setting.YaziRenk = Color.Red.ToArgb();
                NesneAyar copy = serializer.Deserialize<NesneAyar>(serializer.Serialize(AuxObject));
                // Also requires that the stored StringTable JSON deserializes with a null
                // YaziRenk.
                LogEntry(StringTable.ajL(), copy.YaziRenk == Color.Red.ToArgb() && copy.YaziRenk != null && serializer.Deserialize<NesneAyar>(StringTable.ajl()).YaziRenk == null, copy.YaziRenk.ToString());
                
                ChartPanel chart = Owner.chartHost2.ActiveDocument;
                chart.Settings.Nesneler.Remove(AuxObject);
                chart.RequestReset();
                chart.Invalidate();

                return Owner;
            }

            public Form ShowIndicatorDialog()
            {
                GostergeAyar indicator = new GostergeAyar() { Tur = StringTable.UB() };
               
                // Not shown modally, so the step can return the dialog for its screenshot.
                CurrentForm = new SettingsForm(indicator) { StartPosition = FormStartPosition.Manual, Location = new Point(Owner.Left + 120, Owner.Top + 90) };
                CurrentForm.Show(Owner);

                // First throws if the dialog has no TabControl; the second tab is selected before
                // the tagged control is searched for.
                TabControl tabs = FindControls(CurrentForm).OfType<TabControl>().First();
                tabs.SelectedIndex = 1;
                Control control = FindControls(CurrentForm).FirstOrDefault(IsTaggedControl);

                LogEntry(StringTable.ajM(), control != null, StringTable.GetString18());
                // Passes when the new indicator's colour equals the palette's OnPlan value as an
                // ARGB integer.
                LogEntry(StringTable.ajm(),  Owner.chartHost2.ActiveDocument.GetIndicatorColor(indicator).ToArgb() == Owner.chartHost2.ActiveDocument.Settings.Renk.OnPlan, Owner.chartHost2.ActiveDocument.GetIndicatorColor(indicator).Name);

                return CurrentForm;
            }

            public Form Finish()
            {
                OnComplete();
             
                return Owner;
            }

            public void SaveDropDownBitmap(string name, ToolStripDropDown dropDown)
            {
                if (dropDown == null)
                {
                    Log.AppendLine(name + StringTable.ajN());
                    return;
                }
                // The bitmap takes the drop-down's current size; a zero width or height makes the
                // Bitmap constructor throw ArgumentException.
                using (Bitmap bitmap = new Bitmap(dropDown.Width, dropDown.Height))
                {
                    dropDown.DrawToBitmap(bitmap, new Rectangle(0, 0, dropDown.Width, dropDown.Height));
                    bitmap.Save(Path.Combine(OutputFolder, name + StringTable.GetString164()));
                }
            }
        }
    }
}
