/*
 * Runs a chain of interface self-checks on the chart panel and main form, each driving the panel
 * with simulated mouse, key and menu input and recording a pass or fail line through LogCheck.
 * CheckContext carries the state the scenarios hand to each other, so their order matters.
 * CheckGaugeScale sets StartPoint and EndPoint for CheckMeasureRelease. CheckContextMenu adds
 * GaugeSetting for ApplyGaugeSetting to remove, CheckInputField stores LastTarget for
 * RestoreFocus, and CheckSliderDelta stores BaselineValue for CheckWheelZoom. Screenshots go to
 * OutputDirectory, and MatchWindow records a visible window of one process whose title contains a
 * fixed string.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using App;
using ZalvaRa.Terminal;
using Strings = Resources.StringTable;

namespace Charting
{
    public partial class MainForm : Form
    {
        private sealed partial class ProcessWindowSearch
        {
            /// <summary>
            /// Returns true for every window, so a caller walking windows never stops early, and a
            /// later qualifying window overwrites the fields set by an earlier one.
            /// </summary>
            public bool MatchWindow(IntPtr window, IntPtr parameter)
            {
                int processId;
                // The owning process id is compared with Index, so only windows of the process
                // held in Index can match.
                MainForm.GetWindowThreadProcessId(window, out processId);
                if (processId == Index && MainForm.IsWindowVisible(window) && MainForm.GetWindowTitle(window).Contains(Strings.GetString3532()))
                {
                    WindowRect rect;
                    MainForm.GetWindowRect(window, out rect);
                    // The four WindowRect fields are passed as left, top, right and bottom, so
                    // Width and Height are differences of them; for 100,50,130,70 this gives a 30
                    // by 20 rectangle.
                    Rectangle bounds = Rectangle.FromLTRB(rect.OriginX, rect.OriginY, rect.SizeX, rect.SizeY);
                    // Windows at most 20 pixels wide or 10 pixels tall are skipped, leaving
                    // ClassName, Bounds and Handle as they were.
                    if (bounds.Width > 20 && bounds.Height > 10)
                    {
                        ClassName = Strings.GetString3533();
                        Bounds = bounds;
                        Handle = window;
                    }
                }
                return true;
            }
        }

        private sealed partial class CheckContext
        {
            /// <summary>
            /// Folder that every saved screenshot is combined with; it is not created or checked
            /// here.
            /// </summary>
            public string OutputDirectory;
            /// <summary>
            /// An empty array lets AddScenario accept every scenario; otherwise a scenario is kept
            /// only when MatchesPrefix accepts at least one filter.
            /// </summary>
            public string[] TitleFilters;
            public StringBuilder Log;
            public List<KeyValuePair<string, Func<Form>>> Scenarios;
            public Form ActiveDialog;
            public Action Finish;
            public Action<string, bool, string> LogCheck;
            public Func<Control, List<Control>> FindListBoxes;
            public Func<ChartPanel> CreateDriver;
            public Action<ChartPanel> PrepareDriver;
            public Action<int> Wait;
            public Func<Color, Color, bool> ColorsMatch;
            public CultureInfo Culture;
            /// <summary>
            /// Set by CheckGaugeScale and reused by CheckMeasureRelease; if that check has not run
            /// first, both are still the default point (0, 0).
            /// </summary>
            public Point StartPoint;
            public Point EndPoint;
            /// <summary>
            /// Indicator added by CheckContextMenu and left on the chart until ApplyGaugeSetting
            /// removes it.
            /// </summary>
            public GostergeAyar GaugeSetting;
            /// <summary>
            /// Instrument captured before the keyboard checks change the chart's instrument, so
            /// RestoreFocus can put it back.
            /// </summary>
            public Instrument LastTarget;
            /// <summary>
            /// Plot range after ResetZoom, recorded by CheckSliderDelta and later used as the
            /// reference by CheckWheelZoom.
            /// </summary>
            public double BaselineValue;
            public GostergeAyar TargetGaugeSetting;
            public NesneAyar PrimaryObjectSetting;
            public NesneAyar SecondaryObjectSetting;
            public Func<ChartPanel, NesneAyar, int> ReadObjectValue;
            public Func<Color, bool> IsHighlightColor;
            public int Attempts;
            public Form HostForm;
            public Timer PollTimer;
            public MainForm Owner;

            /// <summary>
            /// Scenarios are stored with their factory delegate and are not run here; a repeated
            /// name is added again rather than replaced.
            /// </summary>
            public void AddScenario(string name, Func<Form> run)
            {
                PrefixMatcher matcher = new PrefixMatcher();
                matcher.Parent = this;
                matcher.Text = name;
                // A PrefixMatcher is built per call so that MatchesPrefix can compare each filter
                // against this one name.
                if (TitleFilters.Length == 0 || TitleFilters.Any(matcher.MatchesPrefix))
                {
                    Scenarios.Add(new KeyValuePair<string, Func<Form>>(matcher.Text, run));
                }
            }

            /// <summary>
            /// Sets a Cancel result before closing so the dialog does not report acceptance, then
            /// disposes and clears the field so a second call does nothing.
            /// </summary>
            public void CloseDialog()
            {
                if (ActiveDialog != null)
                {
                    ActiveDialog.DialogResult = DialogResult.Cancel;
                    ActiveDialog.Close();
                    ActiveDialog.Dispose();
                    ActiveDialog = null;
                }
            }

            public void LogResult(string name, bool passed, string detail)
            {
                // Writes one line per check: the prefix depends on passed, and the detail, with
                // its wrapping text, is added only when it is not null or empty.
                Log.AppendLine((passed ? Strings.GetString3535() : Strings.GetString3534()) + name + (string.IsNullOrEmpty(detail) ? Strings.GetString18() : Strings.GetString3536() + detail + Strings.GetString171()));
            }

            public void SaveControlImage(string fileName, Control control)
            {
                // Sizes are raised to at least 1 because Bitmap rejects a zero width or height,
                // which would make a collapsed control throw.
                using (Bitmap bitmap = new Bitmap(Math.Max(1, control.Width), Math.Max(1, control.Height)))
                {
                    control.DrawToBitmap(bitmap, new Rectangle(0, 0, control.Width, control.Height));
                    bitmap.Save(Path.Combine(OutputDirectory, fileName + Strings.GetString164()));
                }
            }

            /// <summary>
            /// Drags a measurement in crosshair mode and compares the readout with values computed
            /// from the chart's own pixel-to-value mapping.
            /// </summary>
            public Form CheckGaugeScale()
            {
                ChartPanel chart = CreateDriver();
                chart.ClearHover();
                PrepareDriver(chart);
                Rectangle area = chart.PlotArea();
                // The drag starts one third into the plot area and runs 160 pixels right and 90
                // pixels down, so both the bar count and the value change are nonzero.
                StartPoint = new Point(area.Left + area.Width / 3, area.Top + area.Height / 3);
                EndPoint = new Point(StartPoint.X + 160, StartPoint.Y + 90);
                chart.CrosshairMode = true;
                chart.SimulateMouseEvent(Strings.GetString2400(), MouseButtons.None, StartPoint, 0);
                chart.SimulateMouseEvent(Strings.GetString2399(), MouseButtons.Left, StartPoint, 0);
                chart.SimulateMouseEvent(Strings.GetString2400(), MouseButtons.Left, EndPoint, 0);
                // The panel is prepared again after the drag so BuildMeasureText reflects the new
                // end point rather than the state before the mouse events.
                PrepareDriver(chart);
                string tooltip = chart.BuildMeasureText();
                // A null readout becomes an empty array, so the three-part check fails instead of
                // Split throwing.
                string[] parts = tooltip == null ? new string[0] : tooltip.Split('/');
                // Value difference between the end and start rows divided by Resolution, giving
                // the expected readout in the same units as the tooltip.
                double expectedValue = (chart.GetValueAtPixelY(EndPoint.Y) - chart.GetValueAtPixelY(StartPoint.Y)) / chart.Resolution();
                // Because + binds tighter than <<, the divisor is 1 << (Olcek + 1); with Olcek 2
                // it is 8, so 160 pixels expect 20 bars, and a readout of 19 to 21 passes.
                double expectedBars = Math.Abs(Math.Round(160d / (1 << chart.Settings.Olcek + 1)));
                LogCheck(Strings.GetString3537(), parts.Length == 3, tooltip ?? Strings.GetString1726());
                if (parts.Length == 3)
                {
                    // Only the first space-separated token of each part is parsed, using Culture;
                    // a token that is not a number throws FormatException out of this scenario.
                    double value = double.Parse(parts[1].Trim().Split(' ')[0], Culture);
                    double bars = double.Parse(parts[0].Trim().Split(' ')[0], Culture);
                    // The value must be within 0.11 of the computed one and also negative,
                    // matching the downward drag.
                    LogCheck(Strings.GetString3538(), Math.Abs(value - expectedValue) < 0.11 && value < 0d, value + Strings.GetString3539() + expectedValue.ToString(Strings.GetString1043(), Culture));
                    LogCheck(Strings.GetString3540(), Math.Abs(bars - expectedBars) <= 1d, bars + Strings.GetString3539() + expectedBars);
                }
                return Owner;
            }

            /// <summary>
            /// Continues the drag left open by CheckGaugeScale: releasing at EndPoint must clear
            /// the readout but keep crosshair mode, and a separate press and release at StartPoint
            /// must then turn crosshair mode off.
            /// </summary>
            public Form CheckMeasureRelease()
            {
                ChartPanel chart = CreateDriver();
                chart.SimulateMouseEvent(Strings.GetString2401(), MouseButtons.Left, EndPoint, 0);
                PrepareDriver(chart);
                LogCheck(Strings.GetString3541(), chart.BuildMeasureText() == null && chart.CrosshairMode, chart.CrosshairMode.ToString());
                chart.SimulateMouseEvent(Strings.GetString2399(), MouseButtons.Left, StartPoint, 0);
                chart.SimulateMouseEvent(Strings.GetString2401(), MouseButtons.Left, StartPoint, 0);
                LogCheck(Strings.GetString3542(), !chart.CrosshairMode, chart.CrosshairMode.ToString());
                return Owner;
            }

            /// <summary>
            /// Right-clicks on an indicator and then on another point in the same column, to
            /// compare the indicator menu with the general chart menu.
            /// </summary>
            public Form CheckContextMenu()
            {
                ChartPanel chart = CreateDriver();
                GaugeSetting = IndicatorCatalog.CreateSettings(Strings.GetString1437());
                chart.AddIndicator(GaugeSetting);
                PrepareDriver(chart);
                // Point on the indicator at index 10, used both for the right-click and as the
                // menu position.
                Point point = chart.GetIndicatorPoint(GaugeSetting, 10);
                chart.SimulateClick(MouseButtons.Right, false, point);
                ContextMenuStrip menu = chart.ContextMenuStrip;
                menu.Show(chart, point);
                // DoEvents lets the shown menu build and lay out its items before they are read
                // and drawn.
                Application.DoEvents();
                string[] items = menu.Items.Cast<ToolStripItem>().Select(item => GetItemText(item)).ToArray();
                // The indicator menu must have exactly four items, start with the indicator's
                // label and not contain the translated entry.
                LogCheck(Strings.GetString3543(), items.Length == 4 && items[0].StartsWith(IndicatorCatalog.BuildLabel(GaugeSetting)) && !items.Contains(Translations.Translate(Strings.GetString54())), string.Join(Strings.GetString1038(), items));
                using (Bitmap bitmap = new Bitmap(menu.Width, menu.Height))
                {
                    menu.DrawToBitmap(bitmap, new Rectangle(0, 0, menu.Width, menu.Height));
                    bitmap.Save(Path.Combine(OutputDirectory, Strings.GetString3544()));
                }
                menu.Close();
                // Same x at y 30; the general menu must list more than 20 items.
                chart.SimulateClick(MouseButtons.Right, false, new Point(point.X, 30));
                menu.Show(chart, new Point(point.X, 30));
                Application.DoEvents();
                int count = menu.Items.Count;
                menu.Close();
                LogCheck(Strings.GetString3545(), count > 20, count.ToString());
                return Owner;
            }

            public Form ApplyGaugeSetting()
            {
                CreateDriver().RemoveIndicator(GaugeSetting);
                return Owner;
            }

            public Form CheckMenusAndDialog()
            {
                // The stored order is set to null so RebuildToolStrip falls back to the default
                // toolbar, which must match ChartPeriodCodes exactly; the saved list is put back
                // at the end.
                List<string> savedOrder = Owner.settings.AracZamanSira;
                Owner.settings.AracZamanSira = null;
                Owner.RebuildToolStrip();
                Owner.ApplyToolbarVisibility();
                List<string> defaults = Owner.ToolItemNames();
                LogCheck(Strings.GetString3546(), defaults.SequenceEqual(TimeFrames.ChartPeriodCodes), string.Join(Strings.GetString599(), defaults));
                Owner.SetToolChecked(Strings.GetString1396(), true);
                Owner.SetToolChecked(Strings.GetString3547(), false);
                List<string> names = Owner.ToolItemNames();
                // Checks relative positions: the Fx item must directly follow FX and Fy directly
                // follow Fx, while FR must be absent.
                LogCheck(Strings.GetString3548(), names.IndexOf(Strings.Fx()) == names.IndexOf(Strings.FX()) + 1 && names.IndexOf(Strings.Fy()) == names.IndexOf(Strings.Fx()) + 1 && !names.Contains(Strings.FR()), string.Join(Strings.GetString599(), names));

                ContextMenuStrip menu = new ContextMenuStrip();
                Owner.PopulateToolItems(menu.Items, menu);
                menu.Show(Owner, new Point(300, 60));
                Application.DoEvents();
                int toolItems = menu.Items.OfType<ToolStripMenuItem>().Count(item => IsChecked(item));
                // The tool menu must hold exactly 23 menu items, and the number of checked ones
                // must equal the number of toolbar items.
                LogCheck(Strings.GetString3549(), menu.Items.OfType<ToolStripMenuItem>().Count() == 23 && toolItems == names.Count, toolItems + Strings.GetString3550());
                ToolStripMenuItem toggled = (ToolStripMenuItem)menu.Items[Strings.GetString3551()];
                // Clicking the item looked up by key must add FR to the toolbar and leave the item
                // checked.
                toggled.PerformClick();
                LogCheck(Strings.GetString3552(), Owner.ToolItemNames().Contains(Strings.FR()) && toggled.Checked, string.Join(Strings.GetString599(), Owner.ToolItemNames()));
                using (Bitmap bitmap = new Bitmap(menu.Width, menu.Height))
                {
                    menu.DrawToBitmap(bitmap, new Rectangle(0, 0, menu.Width, menu.Height));
                    bitmap.Save(Path.Combine(OutputDirectory, Strings.GetString3553()));
                }
                menu.Close();
                menu.Dispose();

                Setting[] entries = new Setting[]
                {
                    new Setting(Strings.GetString56(), Owner.DefaultTimeToolOrder, GetTimeToolOrder, SetTimeToolOrder) { OverrideItems = Owner.TimeToolKeys }
                };
                using (PageOrderDialog dialog = new PageOrderDialog(entries, Owner.ToolItemsByKey, RefreshToolbars))
                {
                    dialog.Show(Owner);
                    // FindListBoxes may return other controls, so only ListBox instances are kept;
                    // the entries across all lists must total exactly 21.
                    List<ListBox> lists = FindListBoxes(dialog).OfType<ListBox>().ToList();
                    int total = lists.Sum(list => CountListEntries(list));
                    LogCheck(Strings.GetString3554(), total == 21, total.ToString());
                    dialog.Close();
                }

                Owner.settings.AracZamanSira = savedOrder;
                Owner.RebuildToolStrip();
                Owner.ApplyToolbarVisibility();
                return Owner;
            }

            /// <summary>
            /// Compares where the bid line is drawn inside and outside the plot edge with where its
            /// price label sits, all read from one captured bitmap.
            /// </summary>
            public Form MeasureLineEdges()
            {
                ChartPanel chart = CreateDriver();
                chart.Settings.BidCizgi = true;
                chart.ClearHover();
                PrepareDriver(chart);
                Rectangle area = chart.PlotArea();
                ColorSample sample = new ColorSample();
                sample.Target = Color.FromArgb(chart.Settings.Renk.BidCizgi);
                // Expected screen row of the bid price; it is only logged, since the checks
                // compare the scanned rows with each other.
                sample.Y = chart.ValueToPixelY(chart.Instrument.Bid);
                ColumnScanner scanner = new ColumnScanner();
                scanner.Sample = sample;
                scanner.Parent = this;
                scanner.Image = chart.CaptureBitmap();
                try
                {
                    // Columns 4 pixels left and right of the plot's right edge are scanned, one
                    // across the line itself and one across the label area.
                    List<int> inside = scanner.FindMatchingRows(area.Right - 4);
                    List<int> outside = scanner.FindMatchingRows(area.Right + 4);
                    double insideCenter = inside.Count > 0 ? inside.Average() : -1d;
                    // Centre of the outside band, equal to (min + max) / 2; rows 100 to 102 give
                    // (100 + 102 + 1) / 2 - 0.5 = 101.
                    double outsideCenter = outside.Count > 0 ? (outside.Min() + outside.Max() + 1) / 2d - 0.5 : -1d;
                    List<int> labelRows = new List<int>();
                    if (outside.Count > 0)
                    {
                        // Only rows strictly between the band's first and last row are searched,
                        // leaving out its edges.
                        for (int y = outside.Min() + 1; y < outside.Max(); y++)
                        {
                            // Scans from 6 to 60 pixels right of the edge, bounded by the image
                            // width minus 2; a row counts as label text once any pixel differs
                            // from the line colour.
                            for (int x = area.Right + 6; x < Math.Min(scanner.Image.Width - 2, area.Right + 60); x++)
                            {
                                if (!ColorsMatch(scanner.Image.GetPixel(x, y), sample.Target))
                                {
                                    labelRows.Add(y);
                                    break;
                                }
                            }
                        }
                    }
                    // Midpoint of the rows holding label text, or -1 when none were found, which
                    // fails the label check through its labelCenter >= 0 test.
                    double labelCenter = labelRows.Count > 0 ? (labelRows.Min() + labelRows.Max()) / 2d : -1d;
                    Log.AppendLine(Strings.GetString3555() + string.Join(Strings.GetString599(), inside)
                        + Strings.GetString3556() + (outside.Count > 0 ? outside.Min() + Strings.GetString2361() + outside.Max() : Strings.GetString1726())
                        + Strings.GetString3557() + (labelRows.Count > 0 ? labelRows.Min() + Strings.GetString2361() + labelRows.Max() : Strings.GetString1726())
                        + Strings.GetString3558() + sample.Y.ToString(Strings.GetString793(), Culture));
                    // A line one pixel thick matches exactly one row in the inside column.
                    LogCheck(Strings.GetString3559(), inside.Count == 1, inside.Count + Strings.GetString1036());
                    // The inside line and the outside band must share a centre within half a
                    // pixel, so they line up across the edge.
                    LogCheck(Strings.GetString3560(), inside.Count > 0 && outside.Count > 0 && Math.Abs(insideCenter - outsideCenter) <= 0.5, Strings.GetString3561() + insideCenter + Strings.GetString3562() + outsideCenter);
                    LogCheck(Strings.GetString3563(), labelCenter >= 0d && Math.Abs(insideCenter - labelCenter) <= 1d, Strings.GetString3561() + insideCenter + Strings.GetString3564() + labelCenter);
                    scanner.Image.Save(Path.Combine(OutputDirectory, Strings.GetString3565()));
                    // Crop starts 120 pixels left of the edge and 30 above the line, with its
                    // width limited to what the image has left, at most 200.
                    Rectangle zoomArea = new Rectangle(Math.Max(0, area.Right - 120), Math.Max(0, (int)sample.Y - 30), Math.Min(scanner.Image.Width - Math.Max(0, area.Right - 120), 200), 60);
                    using (Bitmap crop = scanner.Image.Clone(zoomArea, scanner.Image.PixelFormat))
                    using (Bitmap zoomed = new Bitmap(crop.Width * 4, crop.Height * 4))
                    {
                        using (Graphics graphics = Graphics.FromImage(zoomed))
                        {
                            // Nearest-neighbour scaling with a half-pixel offset keeps each source
                            // pixel a sharp 4 by 4 block in the 4x enlargement.
                            graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                            graphics.PixelOffsetMode = PixelOffsetMode.Half;
                            graphics.DrawImage(crop, 0, 0, zoomed.Width, zoomed.Height);
                        }
                        zoomed.Save(Path.Combine(OutputDirectory, Strings.GetString3566()));
                    }
                }
                finally
                {
                    // The captured bitmap is disposed even when a check or save throws.
                    if (scanner.Image != null)
                    {
                        scanner.Image.Dispose();
                    }
                }
                return Owner;
            }

            /// <summary>
            /// Typing a space on the chart must open a focused suggestion box near its lower left
            /// corner; the box is left open for CheckKeyboardSelection.
            /// </summary>
            public Form CheckInputField()
            {
                ChartPanel chart = CreateDriver();
                LastTarget = chart.Instrument;
                chart.Focus();
                chart.SendKeyPress(' ');
                SuggestBox box = Owner.GetActiveTool();
                LogCheck(Strings.GetString3567(), box != null && !box.IsClosed() && box.SearchBox.Focused, box == null ? Strings.GetString1726() : Strings.GetString3568() + box.SearchBox.Focused);
                // Without a box the remaining checks cannot run, so the scenario ends after
                // recording the failure.
                if (box == null)
                {
                    return Owner;
                }
                LogCheck(Strings.GetString3569(), box.Left < 20 && box.Bottom > chart.Height - 40, box.Bounds.ToString());
                box.SearchBox.Text = Strings.GetString3570();
                // DoEvents lets the box refresh its suggestions for the new text before they are
                // read.
                Application.DoEvents();
                LogCheck(Strings.GetString3571(), box.GetItemTexts().Length > 0 && box.GetItemTexts()[0].ToUpperInvariant().StartsWith(Strings.GetString1653()), string.Join(Strings.GetString333(), box.GetItemTexts()));
                return Owner;
            }

            /// <summary>
            /// Relies on the suggestion box left open by CheckInputField and returns without checks
            /// if none is active.
            /// </summary>
            public Form CheckKeyboardSelection()
            {
                ChartPanel chart = CreateDriver();
                SuggestBox box = Owner.GetActiveTool();
                if (box == null)
                {
                    return Owner;
                }
                // Expects the second suggestion, or the first when only one exists; an empty list
                // gives index -1 and throws.
                string expected = box.GetItemTexts()[Math.Min(1, box.GetItemTexts().Length - 1)];
                // The key handler is not public, so it is found by reflection and called directly
                // with key arguments to mimic Down then Return.
                MethodInfo keyDown = box.SearchBox.GetType().GetMethod(Strings.GetString3572(), BindingFlags.Instance | BindingFlags.NonPublic);
                keyDown.Invoke(box.SearchBox, new object[] { new KeyEventArgs(Keys.Down) });
                keyDown.Invoke(box.SearchBox, new object[] { new KeyEventArgs(Keys.Return) });
                Application.DoEvents();
                // Selecting must switch the chart to the expected instrument, close the box and
                // set Kod to the instrument's DefaultName.
                LogCheck(Strings.GetString3573(), chart.Instrument.Name == expected && Owner.GetActiveTool() == null && chart.Settings.Kod == chart.Instrument.DefaultName, chart.Instrument.Name + Strings.GetString3574() + expected + Strings.GetString174());

                // A letter key opens a second box; Escape on it must close it and leave the
                // instrument chosen above unchanged.
                chart.SendKeyPress('h');
                SuggestBox second = Owner.GetActiveTool();
                if (second != null)
                {
                    second.SearchBox.Text = Strings.Fy();
                    Application.DoEvents();
                }
                LogCheck(Strings.GetString3575(), second != null && second.GetItemTexts().Length > 0 && second.GetItemTexts()[0] == Strings.Fy(), second == null ? Strings.GetString1726() : string.Join(Strings.GetString333(), second.GetItemTexts()));
                if (second != null)
                {
                    MethodInfo escape = second.SearchBox.GetType().GetMethod(Strings.GetString3572(), BindingFlags.Instance | BindingFlags.NonPublic);
                    escape.Invoke(second.SearchBox, new object[] { new KeyEventArgs(Keys.Escape) });
                }
                LogCheck(Strings.GetString3576(), Owner.GetActiveTool() == null && chart.Instrument.Name == expected, Strings.GetString18());
                return Owner;
            }

            /// <summary>
            /// Puts back the instrument stored by CheckInputField; does nothing if that scenario
            /// did not run.
            /// </summary>
            public Form RestoreFocus()
            {
                ChartPanel chart = CreateDriver();
                if (LastTarget != null)
                {
                    Owner.ApplyStoredItem(chart, LastTarget);
                }
                return Owner;
            }

            /// <summary>
            /// Starting from a reset zoom, drags the price axis grip 120 pixels down, which must
            /// zoom and give a range more than 1.8 times the baseline; a baseline of 10 needs a
            /// range above 18.
            /// </summary>
            public Form CheckSliderDelta()
            {
                ChartPanel chart = CreateDriver();
                chart.ResetZoom();
                chart.ClearHover();
                PrepareDriver(chart);
                Rectangle area = chart.PlotArea();
                BaselineValue = chart.BaseMaximum() - chart.BaseMinimum();
                Point grip = new Point(area.Right + 15, area.Top + area.Height / 2);
                chart.SimulateMouseEvent(Strings.GetString2399(), MouseButtons.Left, grip, 0);
                chart.SimulateMouseEvent(Strings.GetString2400(), MouseButtons.Left, new Point(grip.X, grip.Y + 120), 0);
                chart.SimulateMouseEvent(Strings.GetString2401(), MouseButtons.Left, new Point(grip.X, grip.Y + 120), 0);
                PrepareDriver(chart);
                double range = chart.BaseMaximum() - chart.BaseMinimum();
                LogCheck(Strings.GetString3577(), chart.IsZoomed() && range > BaselineValue * 1.8, (range / BaselineValue).ToString(Strings.GetString793(), Culture) + Strings.GetString3578());
                return Owner;
            }

            /// <summary>
            /// Drags 60 pixels down from near the top centre of the plot, starting from the zoomed
            /// state left by the previous scenario, and expects BaseMinimum to rise.
            /// </summary>
            public Form CheckSliderCentered()
            {
                ChartPanel chart = CreateDriver();
                Rectangle area = chart.PlotArea();
                double minimum = chart.BaseMinimum();
                Point start = new Point(area.Left + area.Width / 2, area.Top + 40);
                chart.SimulateMouseEvent(Strings.GetString2399(), MouseButtons.Left, start, 0);
                chart.SimulateMouseEvent(Strings.GetString2400(), MouseButtons.Left, new Point(start.X, start.Y + 60), 0);
                chart.SimulateMouseEvent(Strings.GetString2401(), MouseButtons.Left, new Point(start.X, start.Y + 60), 0);
                PrepareDriver(chart);
                LogCheck(Strings.GetString3579(), chart.BaseMinimum() > minimum, minimum.ToString(Strings.GetString2337(), Culture) + Strings.GetString1064() + chart.BaseMinimum().ToString(Strings.GetString2337(), Culture));
                return Owner;
            }

            /// <summary>
            /// One event near the top of the axis grip must leave the chart unzoomed with a range
            /// within 2% of BaselineValue; a baseline of 10 accepts 9.8 to 10.2, and a zero
            /// baseline makes the ratio fail.
            /// </summary>
            public Form CheckWheelZoom()
            {
                ChartPanel chart = CreateDriver();
                Rectangle area = chart.PlotArea();
                chart.SimulateMouseEvent(Strings.GetString2398(), MouseButtons.Left, new Point(area.Right + 15, area.Top + 30), 0);
                PrepareDriver(chart);
                double range = chart.BaseMaximum() - chart.BaseMinimum();
                LogCheck(Strings.GetString3580(), !chart.IsZoomed() && Math.Abs(range - BaselineValue) / BaselineValue < 0.02, (range / BaselineValue).ToString(Strings.GetString3581(), Culture));
                return Owner;
            }

            public Form CheckZoomLevels()
            {
                ChartPanel chart = CreateDriver();
                Rectangle area = chart.PlotArea();
                int savedScale = chart.Settings.Olcek;
                // Scale is lowered by 5 first so that two steps of widening are still possible;
                // the original Olcek is restored after the check.
                chart.ChangeScale(-5);
                int baseScale = chart.Settings.Olcek;
                // Point 8 pixels below TopMargin2, where the drag is expected to change Olcek.
                Point axis = new Point(area.Left + area.Width / 2, chart.TopMargin2() + 8);
                chart.SimulateMouseEvent(Strings.GetString2399(), MouseButtons.Left, axis, 0);
                chart.SimulateMouseEvent(Strings.GetString2400(), MouseButtons.Left, new Point(axis.X + 85, axis.Y), 0);
                int widened = chart.Settings.Olcek;
                // Still holding the button, moving back to 5 pixels from the start must return
                // Olcek to its base value before the release.
                chart.SimulateMouseEvent(Strings.GetString2400(), MouseButtons.Left, new Point(axis.X + 5, axis.Y), 0);
                int restored = chart.Settings.Olcek;
                chart.SimulateMouseEvent(Strings.GetString2401(), MouseButtons.Left, new Point(axis.X + 5, axis.Y), 0);
                LogCheck(Strings.GetString3582(), widened == baseScale + 2 && restored == baseScale, baseScale + Strings.GetString1064() + widened + Strings.GetString1064() + restored);
                chart.Settings.Olcek = savedScale;
                chart.Invalidate();

                chart.SimulateMouseEvent(Strings.GetString2400(), MouseButtons.None, new Point(area.Right + 10, area.Top + 50), 0);
                Cursor axisCursor = chart.Cursor;
                chart.SimulateMouseEvent(Strings.GetString2400(), MouseButtons.None, axis, 0);
                Cursor timeCursor = chart.Cursor;
                // Hovering over the price axis must show the vertical resize cursor and hovering
                // over the time strip the horizontal one.
                LogCheck(Strings.GetString3583(), axisCursor == Cursors.SizeNS && timeCursor == Cursors.SizeWE, axisCursor + Strings.GetString405() + timeCursor);

                Point grip = new Point(area.Right + 15, area.Top + area.Height / 2);
                // One wheel notch of -120 over the grip must zoom the chart; the chart is then
                // reset and dragged again, leaving a zoomed state for ResetView.
                chart.SimulateMouseEvent(Strings.GetString2402(), MouseButtons.None, grip, -120);
                PrepareDriver(chart);
                LogCheck(Strings.GetString3584(), chart.IsZoomed(), Strings.GetString18());
                chart.ResetZoom();
                chart.SimulateMouseEvent(Strings.GetString2399(), MouseButtons.Left, grip, 0);
                chart.SimulateMouseEvent(Strings.GetString2400(), MouseButtons.Left, new Point(grip.X, grip.Y + 100), 0);
                chart.SimulateMouseEvent(Strings.GetString2401(), MouseButtons.Left, new Point(grip.X, grip.Y + 100), 0);
                PrepareDriver(chart);
                return Owner;
            }

            public Form ResetView()
            {
                CreateDriver().ResetZoom();
                return Owner;
            }

            /// <summary>
            /// Checks the hover tooltip's delay, position, text and cancellation using the real
            /// cursor and wall-clock waits.
            /// </summary>
            public Form CheckWindowCapture()
            {
                // TopMost and Activate keep the form in front so the real cursor position lands on
                // the chart.
                Owner.TopMost = true;
                Owner.Activate();
                Wait(100);
                ChartPanel chart = CreateDriver();
                TargetGaugeSetting = IndicatorCatalog.CreateSettings(Strings.GetString2072());
                chart.AddIndicator(TargetGaugeSetting);
                PrepareDriver(chart);
                Point point = chart.GetIndicatorPoint(TargetGaugeSetting, 10);
                Cursor.Position = chart.PointToScreen(point);
                Wait(700);
                chart.SimulateMouseMove(point);
                // 700 milliseconds after the cursor arrives, the tooltip must still be hidden
                // while its timer runs.
                LogCheck(Strings.GetString3585(), !chart.IsTooltipVisible() && chart.IsTooltipTimerRunning(), Strings.GetString3586() + chart.IsTooltipVisible());
                IntPtr window = MainForm.WindowFromPoint(chart.PointToScreen(point));
                // Diagnostic line naming the window under the point and whether the form is
                // active, to explain a failed hover.
                Log.AppendLine(Strings.GetString3587() + (window == chart.Handle ? Strings.GetString3588() : MainForm.GetWindowTitle(window)) + Strings.GetString3589() + (Form.ActiveForm == Owner));

                Wait(1200);
                bool shownEarly = chart.IsTooltipVisible();
                Wait(1100);
                bool shownLater = chart.IsTooltipVisible();
                // Hidden after a further 1200 milliseconds but shown after another 1100, which
                // places the tooltip delay inside that window.
                LogCheck(Strings.GetString3590(), !shownEarly && shownLater, shownEarly + Strings.GetString405() + shownLater + Strings.GetString854() + chart.HeaderText + Strings.GetString3591() + chart.FooterText);

                Rectangle tooltipBounds;
                string tooltipClass = MainForm.FindProcessWindow(out tooltipBounds);
                Point screenPoint = chart.PointToScreen(point);
                // The tooltip's top-left corner must lie 0 to 40 pixels right of and below the
                // cursor's screen point.
                bool nearCursor = tooltipBounds.Left >= screenPoint.X && tooltipBounds.Left <= screenPoint.X + 40 && tooltipBounds.Top >= screenPoint.Y && tooltipBounds.Top <= screenPoint.Y + 40;
                LogCheck(Strings.GetString3592() + (chart.TooltipText() ?? Strings.GetString18()).Replace('\n', '|') + Strings.GetString174(),
                    tooltipClass != null && nearCursor && (chart.TooltipText() ?? Strings.GetString18()).StartsWith(IndicatorCatalog.BuildLabel(TargetGaugeSetting)),
                    tooltipClass == null ? Strings.GetString3594() : tooltipBounds + Strings.GetString3593() + screenPoint);

                try
                {
                    Rectangle popupBounds;
                    IntPtr popupHandle;
                    MainForm.FindProcessWindowDetails(out popupBounds, out popupHandle);
                    // Capture covers a small area above and left of the point plus the popup
                    // enlarged by 20 pixels, or a 260 by 120 area when no popup was found.
                    Rectangle captureArea = Rectangle.Union(
                        chart.RectangleToScreen(new Rectangle(point.X - 60, point.Y - 60, 10, 10)),
                        popupBounds.Width > 0 ? Rectangle.Inflate(popupBounds, 20, 20) : chart.RectangleToScreen(new Rectangle(point.X, point.Y, 260, 120)));
                    Program.SaveWindowsImage(captureArea, Path.Combine(OutputDirectory, Strings.GetString3595()), new IntPtr[] { chart.Handle, popupHandle });
                }
                catch (Exception ex)
                {
                    // A failed capture is only logged so the tooltip checks that follow still run.
                    Log.AppendLine(Strings.GetString3596() + ex.Message);
                }

                // Moves 120 pixels up when there is room above the point, otherwise down, so the
                // cursor leaves the indicator.
                Point away = new Point(point.X, point.Y > 150 ? point.Y - 120 : point.Y + 120);
                Cursor.Position = chart.PointToScreen(away);
                chart.SimulateMouseMove(away);
                LogCheck(Strings.GetString3597(), !chart.IsTooltipVisible() && !chart.IsTooltipTimerRunning(), Strings.GetString18());
                // Hovering for 800 milliseconds and then leaving must cancel the pending tooltip,
                // so it is still hidden 1500 milliseconds later.
                Cursor.Position = chart.PointToScreen(point);
                chart.SimulateMouseMove(point);
                Wait(800);
                Cursor.Position = chart.PointToScreen(away);
                chart.SimulateMouseMove(away);
                Wait(1500);
                LogCheck(Strings.GetString3598(), !chart.IsTooltipVisible(), Strings.GetString18());
                return Owner;
            }
        }
    }
}
