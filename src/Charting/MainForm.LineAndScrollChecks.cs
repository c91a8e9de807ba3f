/*
 * Runs a chain of UI self-checks on the main chart window and records each result as a pass or
 * fail line in a StringBuilder log. Each step drives a ChartPanel by adding or removing drawing
 * objects in Settings.Nesneler, sending simulated mouse events and capturing bitmaps to test pixel
 * colours. It then returns the window that should appear in the next screenshot. OnTimerTick runs
 * the scenarios one per tick and saves a screenshot of the window the previous step returned.
 * State carries from step to step, so the order matters: CheckPriceLineLabel fills
 * PrimaryObjectSetting for RemovePriceLine, CheckFiboSettings fills SecondaryObjectSetting and
 * ActiveDialog for CloseFiboSettings and RemoveFiboObject, and TestScrollRatio sets LastLine and
 * the scroll ratio that TestScrollDisabled reads. CheckRunner keeps only the steps whose names
 * pass its prefix filters, and ContextMenuContext builds menu items and disposes its menu once the
 * menu closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using ZalvaRa.Terminal;
using Resources;

namespace Charting
{
    public partial class MainForm : Form
    {
        private sealed partial class CheckContext
        {
            // Hedef göstergeyi grafikten kaldırır.
            public Form RemoveTargetGauge()
            {
                // The owner's topmost flag is cleared and a mouse leave is simulated on the chart
                // before the indicator is removed. The owner window is what the next screenshot
                // captures.
                Owner.TopMost = false;
                ChartPanel chart = CreateDriver();
                chart.RaiseMouseLeave();
                chart.RemoveIndicator(TargetGaugeSetting);
                return Owner;
            }

            // Yatay çizginin fiyat etiketinin sağ eksende çizildiğini denetler.
            public Form CheckPriceLineLabel()
            {
                ChartPanel chart = CreateDriver();
                chart.ClearHover();
                // PrepareDriver runs here so that BaseMinimum and BaseMaximum come from a prepared
                // chart. It runs again after the object is added and the chart reset, so the pixel
                // positions below match the new drawing.
                PrepareDriver(chart);
                double price = chart.BaseMinimum() + (chart.BaseMaximum() - chart.BaseMinimum()) * 0.7;
                PrimaryObjectSetting = new NesneAyar { Tur = StringTable.GetString120(), Ad = StringTable.GetString48(), P1 = price, Renk = Color.Red.ToArgb() };
                chart.Settings.Nesneler.Add(PrimaryObjectSetting);
                chart.RequestReset();
                PrepareDriver(chart);
                Rectangle area = chart.PlotArea();
                // Maps the price to a screen row and rounds it to a whole pixel so GetPixel can
                // read that row.
                int y = (int)Math.Round((double)chart.ValueToPixelY(price));
                using (Bitmap bitmap = chart.CaptureBitmap())
                {
                    // The label counts as drawn only when two pixels in the red line colour are
                    // found 4 px right of the plot area: one on the line's row and one 3 px above
                    // it.
                    bool labelDrawn = ColorsMatch(bitmap.GetPixel(area.Right + 4, y), Color.Red) && ColorsMatch(bitmap.GetPixel(area.Right + 4, y - 3), Color.Red);
                    int count = 0;
                    // Scans a band inside the plot area just above the line, rows y−14 to y−3 and
                    // columns Right−60 to Right−6, for the Settings.Renk.OnPlan colour. The check
                    // passes when fewer than 3 such pixels are found.
                    for (int row = y - 14; row < y - 2; row++)
                    {
                        for (int col = area.Right - 60; col < area.Right - 5; col++)
                        {
                            if (ColorsMatch(bitmap.GetPixel(col, row), Color.FromArgb(chart.Settings.Renk.OnPlan)))
                                count++;
                        }
                    }
                    // The detail text is the name of the colour found at the label pixel, so a
                    // failure shows which colour was drawn there.
                    LogCheck(StringTable.aif(), labelDrawn, bitmap.GetPixel(area.Right + 4, y).Name);
                    LogCheck(StringTable.aiG(), count < 3, count + StringTable.aig());
                }
                return Owner;
            }

            /// <summary>
            /// Removes the object by reference, so it only has an effect after CheckPriceLineLabel
            /// has stored that object. List.Remove returns false and changes nothing when the
            /// object is not in the list.
            /// </summary>
            public Form RemovePriceLine()
            {
                ChartPanel chart = CreateDriver();
                chart.Settings.Nesneler.Remove(PrimaryObjectSetting);
                chart.RequestReset();
                chart.Invalidate();
                return Owner;
            }

            // Nesne çizgisinin %26-%34 aralığında vurgulu renkte çizilen nokta sayısını döndürür.
            public int CountLinePixels(ChartPanel chart, NesneAyar setting)
            {
                // Invalidate followed by Update repaints the control at once, so the captured
                // bitmap shows the current settings.
                chart.Invalidate();
                chart.Update();
                int hits = 0;
                chart.PlotArea();
                using (Bitmap bitmap = chart.CaptureBitmap())
                {
                    // The two endpoints are turned into pixel coordinates: T1 and T2 through the
                    // time axis, P1 and P2 through the price axis.
                    float x1 = chart.IndexToPixelX(setting.T1);
                    float x2 = chart.IndexToPixelX(setting.T2);
                    float y1 = chart.ValueToPixelY(setting.P1);
                    float y2 = chart.ValueToPixelY(setting.P2);
                    // Samples the segment from 26% to 34% of its length in steps of 0.004, which
                    // gives up to 21 points. Because t is summed in floating point, the last point
                    // near 0.34 may fall just past the bound and be skipped. Example: with x1 =
                    // 100 and x2 = 300, t = 0.3 gives x = 160.
                    for (double t = 0.26; t <= 0.34; t += 0.004)
                    {
                        int x = (int)Math.Round(x1 + (x2 - x1) * t);
                        int y = (int)Math.Round(y1 + (y2 - y1) * t);
                        // Each sample also tries the row above and the row below, and counts at
                        // most once, thanks to the break. Points on row or column 0, or outside
                        // the bitmap, are never counted, so the result lies between 0 and the
                        // number of samples.
                        for (int dy = -1; dy <= 1; dy++)
                        {
                            if (y + dy > 0 && y + dy < bitmap.Height && x > 0 && x < bitmap.Width && IsHighlightColor(bitmap.GetPixel(x, y + dy)))
                            {
                                hits++;
                                break;
                            }
                        }
                    }
                }
                return hits;
            }

            // Fibonacci nesnesini ekler ve ayar penceresini açar.
            public Form CheckFiboSettings()
            {
                ChartPanel chart = CreateDriver();
                List<Candle> candles = chart.Series.Bars;
                // At least 55 bars are needed, or the indexes below are negative and the list
                // access throws.
                int count = candles.Count;
                chart.ClearHover();
                double high = double.MinValue;
                double low = double.MaxValue;
                // Finds the highest high and lowest low over 25 bars, indexes count−55 to
                // count−31. Example: with 200 bars that is indexes 145 to 169.
                for (int i = count - 55; i < count - 30; i++)
                {
                    high = Math.Max(high, candles[i].H);
                    low = Math.Min(low, candles[i].L);
                }
                // The object runs from the low at the timestamp of bar count−55 to the high at the
                // timestamp of bar count−30. That end bar is one past the last bar scanned above.
                SecondaryObjectSetting = new NesneAyar
                {
                    Tur = StringTable.GetString129(),
                    Ad = StringTable.GetString50(),
                    T1 = candles[count - 55].Ts,
                    P1 = low,
                    T2 = candles[count - 30].Ts,
                    P2 = high,
                    Renk = Color.Gold.ToArgb(),
                    SeviyeRenk = Color.DodgerBlue.ToArgb(),
                    FiboUzat = 0
                };
                // Any object with the same Ad is removed before adding, so running the step again
                // leaves exactly one such object.
                chart.Settings.Nesneler.RemoveAll(IsFiboObject);
                chart.Settings.Nesneler.Add(SecondaryObjectSetting);
                chart.RequestReset();
                int hits = ReadObjectValue(chart, SecondaryObjectSetting);
                LogCheck(StringTable.aiH(), hits >= 6, hits + StringTable.aih());
                // The dialog opens at a fixed offset from the owner and is kept in ActiveDialog,
                // which CloseFiboSettings closes later. It is returned so that the next screenshot
                // shows it.
                ActiveDialog = new ObjectSettingsForm(SecondaryObjectSetting, chart.Instrument, null) { StartPosition = FormStartPosition.Manual, Location = new Point(Owner.Left + 120, Owner.Top + 60) };
                ActiveDialog.Show(Owner);
                // Takes the first ColorPickerControl among the controls returned by FindListBoxes
                // whose Tag string equals the target value. The result is null when none match.
                ColorPickerControl picker = FindListBoxes(ActiveDialog).OfType<ColorPickerControl>().FirstOrDefault(IsTargetPicker);
                // The && chain stops before calling SelectByName on a null picker. The check
                // passes only when the picker exists, the selection by name succeeds and the
                // selected colour is transparent.
                LogCheck(StringTable.aiI(), picker != null && picker.SelectByName(StringTable.uC()) && ColorPickerControl.IsTransparent(picker.SelectedArgb), picker == null ? StringTable.qF() : picker.Text);
                return ActiveDialog;
            }

            // Ayar penceresini onaylayarak kapatır ve çapraz rengin saklandığını denetler.
            public Form CloseFiboSettings()
            {
                // Closes the dialog as OK and disposes it. ActiveDialog must have been set by
                // CheckFiboSettings, or this line throws on null.
                ActiveDialog.DialogResult = DialogResult.OK;
                ActiveDialog.Close();
                ActiveDialog.Dispose();
                ActiveDialog = null;
                ChartPanel chart = CreateDriver();
                int hits = ReadObjectValue(chart, SecondaryObjectSetting);
                // Passes only when CaprazRenk is now set, is transparent, and ReadObjectValue
                // returns 0.
                LogCheck(StringTable.aii(), SecondaryObjectSetting.CaprazRenk.HasValue && ColorPickerControl.IsTransparent(SecondaryObjectSetting.CaprazRenk.Value) && hits == 0, hits + StringTable.aih());
                var serializer = new JavaScriptSerializer();
                // A serialize and deserialize round trip shows whether CaprazRenk survives
                // JavaScriptSerializer. The second deserialization, from a fixed JSON string, has
                // to leave CaprazRenk without a value for the check to pass.
                NesneAyar copy = serializer.Deserialize<NesneAyar>(serializer.Serialize(SecondaryObjectSetting));
                NesneAyar defaults = serializer.Deserialize<NesneAyar>(StringTable.aiJ());
                // string.Concat on a null nullable gives an empty detail rather than throwing.
                LogCheck(StringTable.aij(), copy.CaprazRenk == SecondaryObjectSetting.CaprazRenk && !defaults.CaprazRenk.HasValue, string.Concat(copy.CaprazRenk));
                var applied = new NesneAyar { Tur = StringTable.GetString129() };
                // ApplyTemplate is applied to a new object of the same Tur, and the check expects
                // CaprazRenk to be copied across.
                applied.ApplyTemplate(SecondaryObjectSetting);
                LogCheck(StringTable.aiK(), applied.CaprazRenk == SecondaryObjectSetting.CaprazRenk, StringTable.GetString18());
                return Owner;
            }

            public Form RemoveFiboObject()
            {
                ChartPanel chart = CreateDriver();
                // Like RemovePriceLine, this removes by reference the object stored by
                // CheckFiboSettings.
                chart.Settings.Nesneler.Remove(SecondaryObjectSetting);
                chart.RequestReset();
                chart.Invalidate();
                return Owner;
            }

            // Her adımda önceki formun görüntüsünü kaydeder ve sıradaki senaryoyu çalıştırır.
            public void OnTimerTick(object sender, EventArgs e)
            {
                // Nothing is captured on the first tick, while Attempts is below zero, or after a
                // step that threw and left HostForm null. The file name is built from the 1-based
                // step number, a separator, the scenario key and a suffix.
                if (Attempts >= 0 && HostForm != null)
                    App.Program.SaveFormScreenshot(HostForm, Path.Combine(OutputDirectory, (Attempts + 1).ToString(StringTable.jo()) + StringTable.GetString239() + Scenarios[Attempts].Key + StringTable.GetString164()));

                Attempts++;
                // After the last scenario the timer stops and the log is written. A failed write
                // is ignored so that Finish and closing the owner still happen.
                if (Attempts >= Scenarios.Count)
                {
                    PollTimer.Stop();
                    try { File.WriteAllText(Path.Combine(OutputDirectory, StringTable.aik()), Log.ToString()); } catch { }
                    Finish();
                    Owner.Close();
                    return;
                }

                // The timer is stopped while a step runs. Steps that pump messages with
                // Application.DoEvents could otherwise receive another tick and start the next
                // scenario inside the current one.
                PollTimer.Stop();
                try { HostForm = Scenarios[Attempts].Value(); }
                catch (Exception ex) { Log.AppendLine(Scenarios[Attempts].Key + StringTable.aiL() + ex); HostForm = null; }
                // The 1500 ms interval gives the UI time to paint before the next tick captures
                // it.
                PollTimer.Interval = 1500;
                PollTimer.Start();
            }

            private static string GetItemText(ToolStripItem item) { return item.Text; }

            private static bool IsChecked(ToolStripMenuItem item) { return item.Checked; }

            /// <summary>
            /// Returns the list held in Owner.settings itself, so changes to it change the settings
            /// directly.
            /// </summary>
            private List<string> GetTimeToolOrder() { return Owner.settings.AracZamanSira; }

            private void SetTimeToolOrder(List<string> order) { Owner.settings.AracZamanSira = order; }

            private void RefreshToolbars()
            {
                Owner.RebuildToolStrip();
                Owner.ApplyToolbarVisibility();
            }

            /// <summary>
            /// Cast&lt;string&gt; throws if any item is not a string. Counts the items that start
            /// with one fixed prefix, excluding one exact text.
            /// </summary>
            private static int CountListEntries(ListBox list) { return list.Items.Cast<string>().Count(IsListEntry); }

            private static bool IsListEntry(string text) { return text.StartsWith(StringTable.GetString20()) && text != StringTable.GetString27(); }

            private static bool IsFiboObject(NesneAyar setting) { return setting.Ad == StringTable.GetString50(); }

            private static bool IsTargetPicker(ColorPickerControl picker) { return picker.Tag as string == StringTable.ue(); }

            /// <summary>
            /// Holds a text for prefix matching. StartsWith(string) compares using the current
            /// culture.
            /// </summary>
            private sealed class PrefixMatcher
            {
                public CheckContext Parent;
                public string Text;

                public bool MatchesPrefix(string prefix) { return Text.StartsWith(prefix); }
            }

            private sealed class ColorSample
            {
                public Color Target;
                public float Y;
            }

            private sealed class ColumnScanner
            {
                public ColorSample Sample;
                public CheckContext Parent;
                public Bitmap Image;

                // Verilen sütunda örnek renge uyan satırları döndürür.
                public List<int> FindMatchingRows(int x)
                {
                    var rows = new List<int>();
                    // Scans 19 rows, Sample.Y−9 to Sample.Y+9, clamped to the image. Y is
                    // truncated first. Example: Y = 5.7 becomes 5, which gives rows 0 to 14.
                    for (int y = Math.Max(0, (int)Sample.Y - 9); y < Math.Min(Image.Height, (int)Sample.Y + 10); y++)
                    {
                        if (Parent.ColorsMatch(Image.GetPixel(x, y), Sample.Target))
                            rows.Add(y);
                    }
                    return rows;
                }
            }
        }

        /// <summary>
        /// Builds context menu items whose click handlers each run one stored Action, and cleans
        /// the menu up once it closes.
        /// </summary>
        private sealed class ContextMenuContext
        {
            public ContextMenuStrip Menu;
            public MainForm Owner;

            public void AddMenuItem(string text, bool isChecked, Action action)
            {
                var handler = new MenuClickHandler { Parent = this, Action = action };
                // The visible text is translated, while Name keeps a fixed prefix plus the
                // untranslated text, so the item can be found by name in any language.
                var item = new ToolStripMenuItem(App.Translations.Translate(text)) { Checked = isChecked, Name = StringTable.ail() + text };
                item.Click += handler.OnClick;
                Menu.Items.Add(item);
            }

            public void OnMenuClosed(object sender, ToolStripDropDownClosedEventArgs e)
            {
                // Clears Owner.contextMenu only if it still points to this menu, so a newer menu
                // stored in the field is kept.
                if (ReferenceEquals(Owner.contextMenu, Menu))
                    Owner.contextMenu = null;
                // Dispose is queued with BeginInvoke, so it runs after the closed event returns
                // and not while the menu is still raising it.
                Owner.BeginInvoke(new Action(Menu.Dispose));
            }

            private sealed class MenuClickHandler
            {
                public ContextMenuContext Parent;
                public Action Action;

                public void OnClick(object sender, EventArgs e) { Action(); }
            }
        }

        private sealed class NamedItemMatcher
        {
            public string ItemName;

            /// <summary>
            /// Matches only items that have the exact name and are visible.
            /// </summary>
            public bool IsVisibleNamedItem(ToolStripItem item) { return item.Name == ItemName && item.Visible; }
        }

        private sealed partial class CheckRunner
        {
            public string OutputFolder;
            public string[] Filters;
            public StringBuilder Log;
            /// <summary>
            /// Pages holds the steps that passed the filters, in the order AddStep was called.
            /// </summary>
            public List<KeyValuePair<string, Func<Form>>> Pages;
            public Form CurrentForm;
            public Action OnComplete;
            public Action<string, bool, string> Report;
            public Func<Control, List<Control>> FindControls;
            public Func<ChartPanel> CreateChart;
            public Action<ChartPanel> ChartUpdated;
            public Action<int> OnProgress;
            public CultureInfo Culture;
            public Action<ChartPanel> ApplyView;
            /// <summary>
            /// Set by TestScrollRatio and read by TestScrollDisabled, so those steps must run in
            /// that order.
            /// </summary>
            public NesneAyar LastLine;
            public Func<ToolStripItem, ContextMenuStrip> GetSubMenu;
            public NesneAyar LastObject;
            public Point LastPoint;
            public NesneAyar FirstLine;
            public NesneAyar SecondLine;
            public Func<ChartPanel, NesneAyar, int[]> FindCrossings;
            public int PageIndex;
            public Form CurrentDialog;
            public System.Windows.Forms.Timer StepTimer;
            public MainForm Owner;

            // Süzgece uyan adımı listeye ekler.
            public void AddStep(string name, Func<Form> step)
            {
                // With no filters every step is kept. Otherwise a step is kept when MatchesPrefix
                // accepts at least one filter entry. Adding the same name twice adds two steps.
                var filter = new PrefixFilter { Parent = this, Prefix = name };
                if (Filters.Length == 0 || Filters.Any(filter.MatchesPrefix))
                    Pages.Add(new KeyValuePair<string, Func<Form>>(filter.Prefix, step));
            }

            public void CloseDialog()
            {
                // Does nothing when no form is open. Otherwise the form closes with Cancel and is
                // disposed.
                if (CurrentForm != null)
                {
                    CurrentForm.DialogResult = DialogResult.Cancel;
                    CurrentForm.Close();
                    CurrentForm.Dispose();
                    CurrentForm = null;
                }
            }

            public void LogCheck(string name, bool passed, string detail)
            {
                // Each line is a pass or fail marker followed by the name. The detail, when
                // present, is wrapped in two fixed strings, and an empty or null detail adds one
                // fixed string instead.
                Log.AppendLine((passed ? StringTable.ahz() : StringTable.ahZ()) + name + (string.IsNullOrEmpty(detail) ? StringTable.GetString18() : StringTable.aIA() + detail + StringTable.GetString171()));
            }

            public void ClearLines(ChartPanel chart)
            {
                // Clears the selection as well, so no removed object stays selected. The reset
                // comes before ChartUpdated.
                chart.Settings.Nesneler.RemoveAll(IsPrefixedObject);
                chart.SelectedObject = null;
                chart.RequestReset();
                ChartUpdated(chart);
            }

            // Tüm grafiklerden test çizimlerini kaldırır.
            public Form ResetAllCharts()
            {
                // Objects are removed from every chart the host holds, but ChartUpdated is called
                // only for the chart CreateChart returns.
                foreach (ChartPanel chart in Owner.chartHost2.Charts)
                    chart.Settings.Nesneler.RemoveAll(IsPrefixedObjectAlt);
                ChartUpdated(CreateChart());
                return Owner;
            }

            // Otomatik kaydırmanın son muma döndüğünü denetler.
            public Form TestAutoScroll()
            {
                ChartPanel chart = CreateChart();
                // count is read before any refresh. Later expectations read Bars.Count again
                // because a refresh may add bars. Example: with 500 bars the hover index is set to
                // 420.
                int count = chart.Series.Bars.Count;
                chart.Settings.OtoKaydir = true;
                chart.ClearHover();
                ChartUpdated(chart);
                var symbols = new HashSet<string> { chart.Instrument.DefaultName };
                chart.SetHoverIndex(count - 80);
                ChartUpdated(chart);
                Report(StringTable.aiM(), chart.HoverIndex() == count - 80, "" + chart.HoverIndex());
                // With OtoKaydir on, the refresh for this instrument's name is expected to move
                // the hover index to the last bar.
                Owner.RefreshVisibleCharts(symbols);
                ChartUpdated(chart);

                Report(StringTable.aim(), chart.HoverIndex() == chart.Series.Bars.Count - 1,
                    chart.HoverIndex() + StringTable.du() + (chart.Series.Bars.Count - 1));

                // With OtoKaydir off, the same refresh must leave the hover index at count−80.
                chart.Settings.OtoKaydir = false;
                chart.SetHoverIndex(count - 80);
                Owner.RefreshVisibleCharts(symbols);
                ChartUpdated(chart);

                Report(StringTable.aiN(), chart.HoverIndex() == count - 80, "" + chart.HoverIndex());

                chart.Settings.OtoKaydir = true;
                chart.SetHoverIndex(count - 80);
                ChartUpdated(chart);

                var area = chart.PlotArea();
                // Mouse events are simulated from a point centred horizontally near the bottom of
                // the plot area to a point 40 px to the right. The index read between them must
                // stay unchanged through a refresh. After the last event and another refresh it
                // must reach the last bar.
                var start = new Point(area.Left + area.Width / 2, area.Bottom - 6);
                chart.SimulateMouseEvent(StringTable.Xd(), MouseButtons.Left, start, 0);
                chart.SimulateMouseEvent(StringTable.XE(), MouseButtons.Left, new Point(start.X + 40, start.Y), 0);
                int heldIndex = chart.HoverIndex();
                Owner.RefreshVisibleCharts(symbols);
                bool keptWhileHeld = chart.HoverIndex() == heldIndex;
                chart.SimulateMouseEvent(StringTable.Xe(), MouseButtons.Left, new Point(start.X + 40, start.Y), 0);
                Owner.RefreshVisibleCharts(symbols);
                ChartUpdated(chart);

                Report(StringTable.ain(), keptWhileHeld && chart.HoverIndex() == chart.Series.Bars.Count - 1, heldIndex + StringTable.KM() + chart.HoverIndex());

                chart.SetHoverIndex(chart.Series.Bars.Count - 80);
                ChartUpdated(chart);
                var started = DateTime.Now;
                // Waits up to 20 seconds and pumps messages every 50 ms until the hover index
                // reaches the last bar. It stops early if the index goes negative, and the check
                // then fails.
                while ((DateTime.Now - started).TotalSeconds < 20 && chart.HoverIndex() != chart.Series.Bars.Count - 1)
                {
                    Application.DoEvents();
                    Thread.Sleep(50);
                    if (chart.HoverIndex() < 0)
                        break;
                }
                ChartUpdated(chart);

                // The detail shows the instrument name and the elapsed seconds, formatted with
                // Culture.
                Report(StringTable.aiO(), chart.HoverIndex() == chart.Series.Bars.Count - 1,
                    chart.Instrument.DefaultName + StringTable.GetString323() + (DateTime.Now - started).TotalSeconds.ToString(StringTable.Kb(), Culture) + StringTable.KC());

                return Owner;
            }

            // Kaydırma çubuğunun genişliğini ve sürüklemeyle oranın değiştiğini denetler.
            public Form TestScrollRatio()
            {
                ChartPanel chart = CreateChart();

                chart.Settings.Kaydirma = true;
                // A ratio of 0.1 should make the bar a tenth of the plot width, within 1 px.
                // Example: an 800 px wide area expects 79 to 81 px.
                chart.Settings.KaydirmaOran = 0.1;
                chart.ClearHover();
                ChartUpdated(chart);

                var area = chart.PlotArea();
                var thumb = chart.GetScrollThumbLocation();
                int width = chart.GetScrollBarWidth();

                Report(StringTable.aio(), Math.Abs(width - area.Width / 10) <= 1,
                    width + StringTable.aiP() + area.Width);

                // Moving over the thumb with no button pressed should change the cursor to SizeWE.
                chart.SimulateMouseEvent(StringTable.XE(), MouseButtons.None, thumb, 0);
                Report(StringTable.aip(), chart.Cursor == Cursors.SizeWE, "" + chart.Cursor);

                // The drag target lies 40% of the width left of the right edge, 30 px below the
                // thumb. Example: Left 0, Width 800 gives x = 480. The check expects the ratio to
                // be about 0.4 and the bar about 320 px wide.
                int target = area.Right - (int)(area.Width * 0.4);
                chart.SimulateMouseEvent(StringTable.Xd(), MouseButtons.Left, thumb, 0);
                chart.SimulateMouseEvent(StringTable.XE(), MouseButtons.Left, new Point(target, thumb.Y + 30), 0);
                chart.SimulateMouseEvent(StringTable.Xe(), MouseButtons.Left, new Point(target, thumb.Y + 30), 0);
                ChartUpdated(chart);
                Report(StringTable.aiQ(), Math.Abs(chart.Settings.KaydirmaOran - 0.4) < 0.01 && Math.Abs(chart.GetScrollBarWidth() - area.Width * 0.4) <= 2,
                    chart.Settings.KaydirmaOran.ToString(StringTable.aIw(), Culture));

                // A drag almost to the left edge is expected to leave the ratio at exactly 0.5.
                thumb = chart.GetScrollThumbLocation();
                chart.SimulateMouseEvent(StringTable.Xd(), MouseButtons.Left, thumb, 0);
                chart.SimulateMouseEvent(StringTable.XE(), MouseButtons.Left, new Point(area.Left + 5, thumb.Y), 0);
                chart.SimulateMouseEvent(StringTable.Xe(), MouseButtons.Left, new Point(area.Left + 5, thumb.Y), 0);
                ChartUpdated(chart);
                Report(StringTable.aiq(), Math.Abs(chart.Settings.KaydirmaOran - 0.5) < 1e-9, chart.Settings.KaydirmaOran.ToString(StringTable.aIw(), Culture));

                var candles = chart.Series.Bars;
                int candleCount = candles.Count;
                float lastX = chart.IndexToPixelX(candles[candleCount - 1].Ts);
                // Draws in the empty space right of the last candle, from 60 px past it at mid
                // height to 30 px inside the right edge at quarter height. PendingLabel chooses
                // the object type to create.
                var from = new Point((int)lastX + 60, area.Top + area.Height / 2);
                var to = new Point(area.Right - 30, area.Top + area.Height / 4);
                chart.PendingLabel = StringTable.GetString121();
                chart.SimulateMouseEvent(StringTable.Xd(), MouseButtons.Left, from, 0);
                chart.SimulateMouseEvent(StringTable.XE(), MouseButtons.Left, to, 0);
                chart.SimulateMouseEvent(StringTable.Xe(), MouseButtons.Left, to, 0);
                ChartUpdated(chart);
                // Takes the last object in the list as the new drawing and renames it. The check
                // needs its type to match, T1 to be later than the last candle and T2 to be later
                // than T1. T1 and T2 are shown as Unix millisecond times.
                LastLine = chart.Settings.Nesneler.LastOrDefault();
                if (LastLine != null) LastLine.Ad = StringTable.aiR();
                Report(StringTable.air(), LastLine != null && LastLine.Tur == StringTable.GetString121() && LastLine.T1 > candles[candleCount - 1].Ts && LastLine.T2 > LastLine.T1,
                    LastLine == null ? StringTable.qF() : TimeFrames.FromUnixMs(LastLine.T1).ToString(StringTable.aiS()) + StringTable.KM() + TimeFrames.FromUnixMs(LastLine.T2).ToString(StringTable.aiS()));

                return Owner;
            }

            // Kaydırma kapatılınca çubuğun gizlendiğini ve ayarın saklandığını denetler.
            public Form TestScrollDisabled()
            {
                ChartPanel chart = CreateChart();

                var area = chart.PlotArea();
                var thumb = chart.GetScrollThumbLocation();
                // A drag to 2 px inside the right edge is expected to bring the ratio back to
                // exactly 0.1.
                chart.SimulateMouseEvent(StringTable.Xd(), MouseButtons.Left, thumb, 0);
                chart.SimulateMouseEvent(StringTable.XE(), MouseButtons.Left, new Point(area.Right - 2, thumb.Y), 0);
                chart.SimulateMouseEvent(StringTable.Xe(), MouseButtons.Left, new Point(area.Right - 2, thumb.Y), 0);
                ChartUpdated(chart);
                Report(StringTable.ais(), Math.Abs(chart.Settings.KaydirmaOran - 0.1) < 1e-9, chart.Settings.KaydirmaOran.ToString(StringTable.aIw(), Culture));

                // With the smaller ratio, the end of the line drawn in TestScrollRatio should lie
                // past the right edge of the plot area. lineEnd is 0 when there is no line.
                float lineEnd = LastLine != null ? chart.IndexToPixelX(LastLine.T2) : 0f;
                Report(StringTable.aiT(), LastLine != null && lineEnd > area.Right, lineEnd.ToString(StringTable.fK(), Culture) + StringTable.ait() + area.Right);

                var serializer = new JavaScriptSerializer();
                // A settings round trip must keep KaydirmaOran, and the fixed JSON string must
                // deserialize to a ratio of 0.1.
                var copy = serializer.Deserialize<GrafikAyar>(serializer.Serialize(chart.Settings));
                var defaults = serializer.Deserialize<GrafikAyar>(StringTable.aiU());
                Report(StringTable.aiu(), Math.Abs(copy.KaydirmaOran - chart.Settings.KaydirmaOran) < 1e-9 && Math.Abs(defaults.KaydirmaOran - 0.1) < 1e-9, StringTable.GetString18());
                // With scrolling off, the bar width must be 0. Scrolling is then turned back on
                // with a ratio of 0.3, which ResetScrollRatio sets back to 0.1.
                chart.Settings.Kaydirma = false;
                ChartUpdated(chart);
                Report(StringTable.aiV(), chart.GetScrollBarWidth() == 0, StringTable.GetString18());
                chart.Settings.Kaydirma = true;
                chart.Settings.KaydirmaOran = 0.3;
                ChartUpdated(chart);

                return Owner;
            }

            public Form ResetScrollRatio()
            {
                ChartPanel chart = CreateChart();
                chart.Settings.KaydirmaOran = 0.1;
                ApplyView(chart);

                return Owner;
            }

            // Araç düğmesinin açılır menüsündeki öğeleri denetler.
            public Form CheckToolbarItems()
            {
                ToolStripItem item = Owner.FindToolItem(StringTable.GetString129());
                ContextMenuStrip menu = item != null ? GetSubMenu(item) : null;
                // Separators are skipped. There are no names when the tool item or its menu is
                // missing.
                string[] texts = menu != null ? menu.Items.Cast<ToolStripItem>().Where(IsNotSeparator).Select(GetItemName).ToArray() : new string[0];

                Report(StringTable.aiv(), menu != null && menu.Visible, item == null ? StringTable.aiW() : string.Join(StringTable.fn(), texts));
                // Passes with exactly 6 entries that include both expected names.
                Report(StringTable.aiw(), texts.Length == 6 && texts.Contains(StringTable.GetString60()) && texts.Contains(StringTable.GetString58()), string.Join(StringTable.fn(), texts));
                return Owner;
            }

            // Alt menüdeki seçimin araç listesini değiştirdiğini denetler.
            public Form CheckMenuDropdown()
            {
                // Any open context menu is closed and messages are pumped before the next menu is
                // opened.
                if (Owner.GetContextMenu() != null)
                    Owner.GetContextMenu().Close();
                Application.DoEvents();

                ToolStripItem item = Owner.FindToolItem(StringTable.aiX());
                ContextMenuStrip menu = item != null ? GetSubMenu(item) : null;
                ToolStripMenuItem subMenu = menu != null ? menu.Items.OfType<ToolStripMenuItem>().FirstOrDefault(HasMenuName) : null;
                // Expects exactly 23 menu items in the submenu. The detail shows
                // DropDownItems.Count, which also counts items of other types such as separators.
                Report(StringTable.aix(), menu != null && menu.Visible && subMenu != null && subMenu.DropDownItems.OfType<ToolStripMenuItem>().Count() == 23, subMenu == null ? StringTable.qF() : "" + subMenu.DropDownItems.Count);

                if (subMenu != null)
                {
                    // First throws if no item matches. The option is clicked twice: the first
                    // click must change whether the name is in the tool list, and the second click
                    // changes it back.
                    var option = subMenu.DropDownItems.OfType<ToolStripMenuItem>().First(HasOtherMenuName);
                    bool before = Owner.ToolItemNames().Contains(StringTable.FR());
                    option.PerformClick();
                    Application.DoEvents();
                    Report(StringTable.aiY(), Owner.ToolItemNames().Contains(StringTable.FR()) != before, before + StringTable.KM() + Owner.ToolItemNames().Contains(StringTable.FR()));
                    option.PerformClick();
                }

                if (subMenu != null)
                {
                    // Leaves the submenu open after the checks.
                    subMenu.ShowDropDown();
                    Application.DoEvents();
                }
                return Owner;
            }
        }
    }
}
