/*
 * Runs scripted UI checks against the charting form's chart panel and settings dialogs, with each
 * step recording its outcome through Report as a label, a pass condition and a detail string. Most
 * steps take the panel from CreateChart, change it or feed it simulated mouse events, call
 * ChartUpdated so the drawing and handle positions match the new state, then compare object
 * fields, handle points, tooltip text or captured pixels with values computed here. Steps share
 * state through LastPoint, LastObject, FirstLine, SecondLine and CurrentForm, so they must run in
 * order: RunDialogAdjustTest leaves its dialog open in CurrentForm for RunDragCycleTest to close,
 * and RunDragCycleTest relies on SecondLine from it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using ZalvaRa.Terminal;

namespace Charting {
public partial class MainForm : Form {
    private sealed partial class CheckRunner {
        /// <summary>
        /// Opens the toolstrip context menu by sending a message pair at a point just past the
        /// visible items, then records whether the menu is showing.
        /// </summary>
        public Form ResizeToMenuBar() {
            // Closes any menu left from an earlier step so that the visibility read below reflects
            // only the menu opened here.
            if (Owner.GetContextMenu() != null) {
                Owner.GetContextMenu().Close();
            }
            // Pumps pending messages so the close and any relayout finish before item bounds are
            // measured.
            Application.DoEvents();
            // Goes 30 pixels past the right edge of the furthest visible item, e.g. a last edge at
            // 412 gives a width of 442.
            int width = Owner.toolStrip.Items.Cast<ToolStripItem>().Where(IsLeftVisible).Max(item => GetRightBound(item)) + 30;
            // The computed width is ORed into a fixed constant, and the same lParam goes with both
            // messages so they act on one point.
            IntPtr lParam = (IntPtr) (786432 | width);
            MainForm.SendMessageW(Owner.toolStrip.Handle, 516, (IntPtr) 2, lParam);
            MainForm.SendMessageW(Owner.toolStrip.Handle, 517, IntPtr.Zero, lParam);
            // Lets the toolstrip handle the sent messages before the menu's state is read.
            Application.DoEvents();
            Report(Resources.StringTable.aiy(), Owner.GetContextMenu() != null && Owner.GetContextMenu().Visible, string.Concat(Resources.StringTable.aiZ(), width));
            // Closes the menu again so later steps begin with no popup over the chart.
            if (Owner.GetContextMenu() != null) {
                Owner.GetContextMenu().Close();
            }
            return Owner;
        }

        /// <summary>
        /// Drags a measurement from a quarter into the plot area and checks that the tooltip gives
        /// the horizontal span and the vertical price step count.
        /// </summary>
        public Form CaptureScaleCheck() {
            var qq = CreateChart();
            qq.ClearHover();
            ChartUpdated(qq);
            Rectangle blw = qq.PlotArea();
            var qqs = new Point(blw.Left + blw.Width / 4, blw.Top + blw.Height / 4);
            // The end point sits 200 pixels right and 90 pixels down from the start, and the
            // expected values below are built from those offsets.
            var qqt = new Point(qqs.X + 200, qqs.Y + 90);
            qq.PendingLabel = Resources.StringTable.GetString139();
            qq.SimulateMouseEvent(Resources.StringTable.Xd(), MouseButtons.Left, qqs, 0);
            qq.SimulateMouseEvent(Resources.StringTable.XE(), MouseButtons.Left, qqt, 0);
            ChartUpdated(qq);
            string blx = qq.BuildTooltipText();
            // Shift binds looser than addition, so this is 200 / 2^(Olcek + 1): Olcek 0 gives 100,
            // Olcek 1 gives 50.
            double qqu = Math.Round(200.0 / (1 << qq.Settings.Olcek + 1));
            // Price difference between the two rows divided by Resolution(), i.e. how many
            // resolution units the drag covers vertically.
            double d = Math.Abs(qq.GetValueAtPixelY(qqt.Y) - qq.GetValueAtPixelY(qqs.Y)) / qq.Resolution();
            // The tooltip should have two '/'-separated parts, and a null tooltip gives zero
            // parts, which fails the next check.
            string[] qqv = blx == null ? new string[0] : blx.Split('/');
            Report(Resources.StringTable.aiz(), qqv.Length == 2, blx ?? Resources.StringTable.qF());
            if (qqv.Length == 2) {
                // Reads the leading number of each part with Culture: the first must be within 1.0
                // of qqu and the second within 0.2 of d.
                Report(Resources.StringTable.aJA(), Math.Abs(double.Parse(qqv[0].Trim().Split(' ')[0], Culture) - qqu) <= 1.0 && Math.Abs(double.Parse(qqv[1].Trim().Split(' ')[0], Culture) - d) < 0.2, blx + Resources.StringTable.aIb() + qqu + Resources.StringTable.aJa() + d.ToString(Resources.StringTable.Kb(), Culture));
            }
            // The bitmap is captured while the button is still down, so the saved image shows the
            // measurement in progress.
            using (Bitmap qqw = qq.CaptureBitmap()) {
                qqw.Save(Path.Combine(OutputFolder, Resources.StringTable.aJB()));
            }
            // Keeps the drag end point in LastPoint and releases the button there to finish the
            // gesture.
            LastPoint = qqt;
            qq.SimulateMouseEvent(Resources.StringTable.Xe(), MouseButtons.Left, LastPoint, 0);
            ChartUpdated(qq);
            return Owner;
        }

        /// <summary>
        /// Works on the last object in the chart's list, expects five handle points, and drags
        /// three of them in turn, checking which fields each drag moves.
        /// </summary>
        public Form CheckPolylineShape() {
            var chart = CreateChart();
            ChartUpdated(chart);
            // LastOrDefault takes the most recently added object, so this step relies on an
            // earlier step having added it.
            LastObject = chart.Settings.Nesneler.LastOrDefault();
            LastObject.Ad = Resources.StringTable.aJb();
            chart.SelectedObject = LastObject;
            ChartUpdated(chart);
            List<PointF> pointFs2 = chart.GetObjectPoints(LastObject);
            Report(Resources.StringTable.aJC(), pointFs2.Count == 5, pointFs2.Count.ToString());
            // Field values before the first drag, used to confirm that only T1 and P2 change.
            var qj = LastObject.T1;
            var l = LastObject.T2;
            var d = LastObject.P1;
            var originalP2 = LastObject.P2;
            // Handle 2 is pressed and dragged 50 pixels left and 40 down; the button stays down
            // while tooltip and bitmap are taken.
            var point = Point.Round(pointFs2[2]);
            var pm0 = new Point(point.X - 50, point.Y + 40);
            chart.SimulateMouseEvent(Resources.StringTable.Xd(), MouseButtons.Left, point, 0);
            chart.SimulateMouseEvent(Resources.StringTable.XE(), MouseButtons.Left, pm0, 0);
            ChartUpdated(chart);
            string str = chart.BuildTooltipText();
            Report(Resources.StringTable.aJc(), str != null, str ?? Resources.StringTable.qF());
            using (Bitmap bitmap = chart.CaptureBitmap()) {
                bitmap.Save(Path.Combine(OutputFolder, Resources.StringTable.aJD()));
            }
            chart.SimulateMouseEvent(Resources.StringTable.Xe(), MouseButtons.Left, pm0, 0);
            ChartUpdated(chart);
            // After release, T2 and P1 must be unchanged while T1 and P2 both got smaller.
            Report(Resources.StringTable.aJd(), LastObject.T2 == l && LastObject.P1 == d && LastObject.T1 < qj && LastObject.P2 < originalP2, Resources.StringTable.GetString18());
            // Handle points are fetched again because the drag moved them.
            pointFs2 = chart.GetObjectPoints(LastObject);
            var point2 = Point.Round(pointFs2[3]);
            // Handle 3 is dragged to 60 left and 50 below handle 2, and the result must have T2
            // before T1 and P1 below P2 with five handles still present.
            var p1 = new Point((int) pointFs2[2].X - 60, (int) pointFs2[2].Y + 50);
            chart.SimulateMouseEvent(Resources.StringTable.Xd(), MouseButtons.Left, point2, 0);
            chart.SimulateMouseEvent(Resources.StringTable.XE(), MouseButtons.Left, p1, 0);
            chart.SimulateMouseEvent(Resources.StringTable.Xe(), MouseButtons.Left, p1, 0);
            ChartUpdated(chart);
            pointFs2 = chart.GetObjectPoints(LastObject);
            Report(Resources.StringTable.aJE(), LastObject.T2 < LastObject.T1 && LastObject.P1 < LastObject.P2 && pointFs2.Count == 5, Resources.StringTable.GetString18());
            // Handle 4 drags the whole shape: 64 pixels right and 30 up must raise T1, T2 and P1.
            var point3 = Point.Round(pointFs2[4]);
            var lr = LastObject.T1;
            var r = LastObject.T2;
            var p1_2 = LastObject.P1;
            chart.SimulateMouseEvent(Resources.StringTable.Xd(), MouseButtons.Left, point3, 0);
            chart.SimulateMouseEvent(Resources.StringTable.XE(), MouseButtons.Left, new Point(point3.X + 64, point3.Y - 30), 0);
            chart.SimulateMouseEvent(Resources.StringTable.Xe(), MouseButtons.Left, new Point(point3.X + 64, point3.Y - 30), 0);
            ChartUpdated(chart);
            // The time span T2 - T1 may differ from before by at most one bar, given as minutes
            // times 60000; a 15-minute period allows 900000.
            Report(Resources.StringTable.aJe(), LastObject.T1 > lr && LastObject.T2 > r && LastObject.P1 > p1_2 && Math.Abs(LastObject.T2 - LastObject.T1 - (r - lr)) <= TimeFrames.PeriodToMinutes(chart.Settings.Tf) * 60000L, Resources.StringTable.GetString18());
            chart.SelectedObject = LastObject;
            ChartUpdated(chart);
            return Owner;
        }

        public Form PrepareView() {
            ApplyView(CreateChart());
            return Owner;
        }

        /// <summary>
        /// Checks the three-corner line type: handle placement of an object built in code, then one
        /// drawn by mouse, then dragging two of its handles and a serializer round trip.
        /// </summary>
        public Form CheckThreePointLine() {
            var chart = CreateChart();
            ChartUpdated(chart);
            var qqz = chart.PlotArea();
            List<Candle> qx = chart.Series.Bars;
            var qrc = qx.Count;
            // The object covers bars count-70 to count-50, so the series needs at least 70 bars,
            // with prices taken 40 and 120 pixels below the plot top.
            var n1 = new NesneAyar {
                Tur = Resources.StringTable.GetString140(),
                Ad = Resources.StringTable.aJF(),
                T1 = qx[qrc - 70].Ts,
                P1 = chart.GetValueAtPixelY(qqz.Top + 40),
                T2 = qx[qrc - 50].Ts,
                P2 = chart.GetValueAtPixelY(qqz.Top + 120),
                Renk = Color.Orange.ToArgb()
            };
            // Pixel positions worked out here give expected handles: handle 0 at the X midpoint
            // and the higher price's Y, handle 1 at end X and the lower price's Y, handle 2 at
            // start X.
            var qre = chart.IndexToPixelX(n1.T1);
            var endX = chart.IndexToPixelX(n1.T2);
            var yy = chart.ValueToPixelY(Math.Max(n1.P1, n1.P2));
            var lowPriceY = chart.ValueToPixelY(Math.Min(n1.P1, n1.P2));
            chart.Settings.Nesneler.Add(n1);
            ChartUpdated(chart);
            List<PointF> pointFs4 = chart.GetObjectPoints(n1);
            // X midpoint is allowed 1.5 pixels because the halving can land on a half pixel; the
            // other coordinates are allowed 1.0.
            var q = pointFs4.Count == 3 && Math.Abs(pointFs4[0].X - (qre + endX) / 2f) <= 1.5 && Math.Abs(pointFs4[0].Y - yy) <= 1.0 && Math.Abs(pointFs4[1].X - endX) <= 1.0 && Math.Abs(pointFs4[1].Y - lowPriceY) <= 1.0 && Math.Abs(pointFs4[2].X - qre) <= 1.0;
            // UcKose must also be set on the added object for the check to pass.
            Report(Resources.StringTable.aJf(), n1.UcKose && q, string.Join(Resources.StringTable.GetString323(), pointFs4.Select(FormatPoint)));
            var p1 = new Point(qqz.Left + qqz.Width / 2, qqz.Top + 60);
            var p2 = new Point(p1.X + 160, p1.Y + 110);
            // With PendingLabel set, the press-drag-release below draws a new object of that type
            // from p1 to p2, offset 160 right and 110 down.
            chart.PendingLabel = Resources.StringTable.GetString140();
            chart.SimulateMouseEvent(Resources.StringTable.Xd(), MouseButtons.Left, p1, 0);
            chart.SimulateMouseEvent(Resources.StringTable.XE(), MouseButtons.Left, p2, 0);
            chart.SimulateMouseEvent(Resources.StringTable.Xe(), MouseButtons.Left, p2, 0);
            ChartUpdated(chart);
            // The drawn object is taken as the list's last entry and kept in FirstLine.
            FirstLine = chart.Settings.Nesneler.LastOrDefault();
            FirstLine.Ad = Resources.StringTable.aJG();
            chart.SelectedObject = FirstLine;
            ChartUpdated(chart);
            pointFs4 = chart.GetObjectPoints(FirstLine);
            Report(Resources.StringTable.aJg(), FirstLine.UcKose && pointFs4.Count == 3, pointFs4.Count.ToString());
            var qi = FirstLine.T1;
            var l = FirstLine.T2;
            var d = FirstLine.P1;
            var originalP2 = FirstLine.P2;
            // Handle 2 is dragged 70 left and 40 down, and it must follow the mouse within 2
            // pixels while T1, P1, T2 and P2 all stay unchanged.
            var point = new Point((int) pointFs4[2].X - 70, (int) pointFs4[2].Y + 40);
            chart.SimulateMouseEvent(Resources.StringTable.Xd(), MouseButtons.Left, Point.Round(pointFs4[2]), 0);
            chart.SimulateMouseEvent(Resources.StringTable.XE(), MouseButtons.Left, point, 0);
            chart.SimulateMouseEvent(Resources.StringTable.Xe(), MouseButtons.Left, point, 0);
            ChartUpdated(chart);
            pointFs4 = chart.GetObjectPoints(FirstLine);
            Report(Resources.StringTable.aJH(), FirstLine.T1 == qi && FirstLine.P1 == d && FirstLine.T2 == l && FirstLine.P2 == originalP2 && Math.Abs(pointFs4[2].X - point.X) <= 2.0 && Math.Abs(pointFs4[2].Y - point.Y) <= 2.0, Resources.StringTable.GetString18());
            // Handle 0 is dragged 30 right and 25 up, which must raise P1 and leave the T2/P2 end
            // as it was.
            point = new Point((int) pointFs4[0].X + 30, (int) pointFs4[0].Y - 25);
            chart.SimulateMouseEvent(Resources.StringTable.Xd(), MouseButtons.Left, Point.Round(pointFs4[0]), 0);
            chart.SimulateMouseEvent(Resources.StringTable.XE(), MouseButtons.Left, point, 0);
            chart.SimulateMouseEvent(Resources.StringTable.Xe(), MouseButtons.Left, point, 0);
            ChartUpdated(chart);
            Report(Resources.StringTable.aJh(), FirstLine.T2 == l && FirstLine.P2 == originalP2 && FirstLine.P1 > d, Resources.StringTable.GetString18());
            // Serializing FirstLine and reading it back must keep UcKose true.
            var javaScriptSerializer2 = new JavaScriptSerializer();
            Report(Resources.StringTable.aJI(), javaScriptSerializer2.Deserialize<NesneAyar>(javaScriptSerializer2.Serialize(FirstLine)).UcKose, Resources.StringTable.GetString18());
            chart.SelectedObject = FirstLine;
            ChartUpdated(chart);
            return Owner;
        }

        /// <summary>
        /// Counts objects matching three name filters at three moments around an ApplyView and a
        /// wait, and passes only if the last two counts are zero.
        /// </summary>
        public Form CountObjectChanges() {
            var qh = CreateChart();
            var initialCount = qh.Settings.Nesneler.Count(MatchesPrefix);
            ApplyView(qh);
            var countAfterView = qh.Settings.Nesneler.Count(MatchesPrefixAlt);
            // Hands 3000 to OnProgress before the chart is fetched again for the third count.
            OnProgress(3000);
            var list = CreateChart().Settings.Nesneler;
            var countAfterWait = list.Count(MatchesPrefixThird);
            // The detail string also records whether CreateChart still returns the same panel as
            // qh, plus the total object count and every object's name.
            Report(Resources.StringTable.aJi(), countAfterView == 0 && countAfterWait == 0, "" + initialCount + Resources.StringTable.KM() + countAfterView + Resources.StringTable.aJJ() + countAfterWait + Resources.StringTable.aJj() + (qh == CreateChart()) + Resources.StringTable.aJK() + CreateChart().Settings.Nesneler.Count + Resources.StringTable.aJk() + string.Join(Resources.StringTable.fn(), CreateChart().Settings.Nesneler.Select(GetObjectName)));
            return Owner;
        }

        /// <summary>
        /// Adds a red line of width 2 and opens its settings dialog without closing it, checking
        /// that the dialog's angle matches the chart's, then sets the angle to 45.
        /// </summary>
        public Form RunDialogAdjustTest()
        {
            var chart = CreateChart();
            chart.ClearHover();
            ChartUpdated(chart);
            List<Candle> qx = chart.Series.Bars;
            var qrc = qx.Count;
            var qqz = chart.PlotArea();
            // SecondLine spans bars count-60 to count-30, from two thirds down the plot to halfway
            // down, so it slopes upward on screen.
            SecondLine = new NesneAyar {
                                              Tur = Resources.StringTable.GetString122(),
                                              Ad = Resources.StringTable.aJL(),
                                              T1 = qx[qrc - 60].Ts,
                                              P1 = chart.GetValueAtPixelY(qqz.Top + qqz.Height * 2 / 3),
                                              T2 = qx[qrc - 30].Ts,
                                              P2 = chart.GetValueAtPixelY(qqz.Top + qqz.Height / 2),
                                              Renk = Color.Red.ToArgb(),
                                              Kalinlik = 2
                                           };
            chart.Settings.Nesneler.Add(SecondLine);
            // RequestReset is called before ChartUpdated so the new line is included when the
            // dialog reads the chart.
            chart.RequestReset();
            ChartUpdated(chart);
            // Show rather than ShowDialog, so the step can drive the dialog and return while it is
            // still open.
            var yy = new ObjectSettingsForm(SecondLine, chart.Instrument, chart) {
                                                          StartPosition = FormStartPosition.Manual,
                                                          Location = new Point(Owner.Left + 120, Owner.Top + 60)
                                                      };
            CurrentForm = yy;
            yy.Show(Owner);
            // Lets the dialog load and fill its boxes before AngleBox is read.
            Application.DoEvents();
            var dialogAngle = (double) yy.AngleBox.Value;
            var chartAngle = chart.GetAngle(SecondLine.T1, SecondLine.P1, SecondLine.T2, SecondLine.P2);
            // Dialog and chart angle must agree within 0.06, and the box must be enabled.
            Report(Resources.StringTable.aJl(), yy.AngleBox != null && yy.AngleBox.Enabled && Math.Abs(dialogAngle - chartAngle) < 0.06, dialogAngle.ToString(Resources.StringTable.Kb(), Culture) + Resources.StringTable.aIb() + chartAngle.ToString(Resources.StringTable.hg(), Culture));
            yy.AngleBox.Value = 45;
            Application.DoEvents();
            // Returns the open dialog, and CurrentForm keeps it for RunDragCycleTest, which closes
            // it with OK.
            return yy;
        }

        /// <summary>
        /// Applies several dialog edits to SecondLine, each opened, changed and closed with OK, and
        /// checks the resulting angle or flag after every close.
        /// </summary>
        public Form RunDragCycleTest()
        {
            var chart = CreateChart();
            // T2 is saved so that applying 45 degrees can be checked to keep the end time and move
            // only the price.
            var t = SecondLine.T2;
            // Setting DialogResult to OK before Close makes the dialog apply the angle entered in
            // the previous step.
            CurrentForm.DialogResult = DialogResult.OK;
            CurrentForm.Close();
            CurrentForm.Dispose();
            CurrentForm = null;
            ChartUpdated(chart);
            var angle = chart.GetAngle(SecondLine.T1, SecondLine.P1, SecondLine.T2, SecondLine.P2);
            Report(Resources.StringTable.aJM(), Math.Abs(angle - 45.0) < 0.3 && SecondLine.T2 == t && SecondLine.P2 > SecondLine.P1, angle.ToString(Resources.StringTable.hg(), Culture) + Resources.StringTable.wW());
            var angleDialog = new ObjectSettingsForm(SecondLine, chart.Instrument, chart);
            angleDialog.Show(Owner);
            angleDialog.AngleBox.Value = -45;
            Application.DoEvents();
            angleDialog.DialogResult = DialogResult.OK;
            angleDialog.Close();
            angleDialog.Dispose();
            ChartUpdated(chart);
            angle = chart.GetAngle(SecondLine.T1, SecondLine.P1, SecondLine.T2, SecondLine.P2);
            // After -45 the end price must fall below the start price and the angle must be within
            // 0.3 of -45.
            Report(Resources.StringTable.aJm(), Math.Abs(angle + 45.0) < 0.3 && SecondLine.P2 < SecondLine.P1, angle.ToString(Resources.StringTable.hg(), Culture) + Resources.StringTable.wW());
            var endPriceDialog = new ObjectSettingsForm(SecondLine, chart.Instrument, chart);
            endPriceDialog.Show(Owner);
            var angleBefore = endPriceDialog.AngleBox.Value;
            // Raising the end price by 30 resolution units must increase the angle shown live in
            // the dialog.
            endPriceDialog.EndPriceBox.Value = endPriceDialog.EndPriceBox.Value + (decimal) (chart.Resolution() * 30.0);
            Application.DoEvents();
            Report(Resources.StringTable.aJN(), endPriceDialog.AngleBox.Value > angleBefore, angleBefore + Resources.StringTable.KM() + endPriceDialog.AngleBox.Value);
            // Text is typed into the angle box rather than setting Value, and after OK the chart
            // angle is expected within 0.3 of 30.
            endPriceDialog.AngleBox.Text = Resources.StringTable.afJ();
            endPriceDialog.DialogResult = DialogResult.OK;
            endPriceDialog.Close();
            endPriceDialog.Dispose();
            ChartUpdated(chart);
            angle = chart.GetAngle(SecondLine.T1, SecondLine.P1, SecondLine.T2, SecondLine.P2);
            Report(Resources.StringTable.aJn(), Math.Abs(angle - 30.0) < 0.3, angle.ToString(Resources.StringTable.hg(), Culture) + Resources.StringTable.wW());
            var checkBoxDialog = new ObjectSettingsForm(SecondLine, chart.Instrument, chart);
            checkBoxDialog.Show(Owner);
            // The checkbox is found by its text, and once checked and confirmed it must set
            // SagaUzat.
            var checkBox = FindControls(checkBoxDialog).OfType<CheckBox>().FirstOrDefault(CheckBoxTextMatches);
            Report(Resources.StringTable.aJO(), checkBox != null, Resources.StringTable.GetString18());
            if (checkBox != null) {
                checkBox.Checked = true;
            }
            checkBoxDialog.DialogResult = DialogResult.OK;
            checkBoxDialog.Close();
            checkBoxDialog.Dispose();
            ChartUpdated(chart);
            Report(Resources.StringTable.aJo(), SecondLine.SagaUzat, Resources.StringTable.GetString18());
            return Owner;
        }

        public Form ReloadView()
        {
            ApplyView(CreateChart());
            return Owner;
        }

        /// <summary>
        /// Counts near-black and near-white pixels in the strip right of the plot area, within 5
        /// rows of the row for n.P1, and returns {dark, light}.
        /// </summary>
        public int[] Calibration(ChartPanel emf, NesneAyar n)
        {
            // Redraws first so the captured bitmap reflects the object's current settings.
            ChartUpdated(emf);
            var blw = emf.PlotArea();
            var lineY = (int) Math.Round(emf.ValueToPixelY(n.P1));
            var darkCount = 0;
            var lightCount = 0;
            using (var bitmap = emf.CaptureBitmap()) {
                // Starts 3 pixels right of the plot edge and stops 2 short of the panel width.
                for (var i = blw.Right + 3; i < emf.Width - 2; i++) {
                    for (var j = -5; j <= 5; j++) {
                        // Rows above or below the bitmap are skipped, so a line near the edge
                        // yields fewer than 11 samples per column.
                        if (lineY + j >= 0 && lineY + j < bitmap.Height) {
                            Color pixel = bitmap.GetPixel(i, lineY + j);
                            // Pixels where any channel lies between the two thresholds count as
                            // neither dark nor light.
                            if (pixel.R < 70 && pixel.G < 70 && pixel.B < 70) {
                                darkCount++;
                            }
                            if (pixel.R > 230 && pixel.G > 230 && pixel.B > 230) {
                                lightCount++;
                            }
                        }
                    }
                }
            }
            return new[]
                       {
                           darkCount, lightCount
                       };
        }

        /// <summary>
        /// Draws a red horizontal line a third down the plot and measures it twice, before and
        /// after the text colour is set to black.
        /// </summary>
        public Form CheckTextColors()
        {
            var chart = CreateChart();
            chart.ClearHover();
            ChartUpdated(chart);
            var blw = chart.PlotArea();
            var line = new NesneAyar {
                                       Tur = Resources.StringTable.GetString120(),
                                       Ad = Resources.StringTable.aJP(),
                                       P1 = chart.GetValueAtPixelY(blw.Top + blw.Height / 3),
                                       Renk = Color.Red.ToArgb()
                                   };
            chart.Settings.Nesneler.Add(line);
            var a = FindCrossings(chart, line);
            line.YaziRenk = Color.Black.ToArgb();
            var b = FindCrossings(chart, line);
            // Before the change, index 1 of the result must exceed 10 while index 0 stays below 3,
            // and after it the two must swap.
            Report(Resources.StringTable.aJp(), a[1] > 10 && a[0] < 3, Resources.StringTable.aJQ() + a[0] + Resources.StringTable.aJq() + a[1]);
            Report(Resources.StringTable.aJR(), b[0] > 10 && b[1] < 3, Resources.StringTable.aJQ() + b[0] + Resources.StringTable.aJq() + b[1]);
            return Owner;
        }

        public Form ResetView()
        {
            ApplyView(CreateChart());
            return Owner;
        }

        /// <summary>
        /// Saves a sample image of dash styles, then opens the settings dialog for a new horizontal
        /// line and checks and fills in its controls.
        /// </summary>
        public Form CheckControlLayout()
        {
            // Five rows by two columns: rows 22 pixels apart from y 12 to 100, pen widths 1 and 2
            // at x 8 to 120 and 136 to 248.
            using (var bitmap = new Bitmap(260, 118)) {
                using (Graphics graphics = Graphics.FromImage(bitmap)) {
                    graphics.Clear(Color.White);
                    for (var i = 0; i < 5; i++) {
                        for (var j = 1; j <= 2; j++) {
                            using (var pen = new Pen(Color.Black, j)) {
                                // ApplyDashStyle is given indices 0 to 4 here, one per row.
                                ChartPanel.ApplyDashStyle(pen, i);
                                graphics.DrawLine(pen, 8 + (j - 1) * 128, 12 + i * 22, 120 + (j - 1) * 128, 12 + i * 22);
                            }
                        }
                    }
                    bitmap.Save(Path.Combine(OutputFolder, Resources.StringTable.aJr()));
                }
            }
            var emf = CreateChart();
            emf.ClearHover();
            ChartUpdated(emf);
            var blw = emf.PlotArea();
            var n2 = new NesneAyar {
                                       Tur = Resources.StringTable.GetString120(),
                                       Ad = Resources.StringTable.aJS(),
                                       P1 = emf.GetValueAtPixelY(blw.Top + 30),
                                       Renk = Color.Lime.ToArgb()
                                   };
            emf.Settings.Nesneler.Add(n2);
            CurrentForm = new ObjectSettingsForm(n2, emf.Instrument, emf) {
                                           StartPosition = FormStartPosition.Manual,
                                           Location = new Point(Owner.Left + 120, Owner.Top + 60)
                                       };
            CurrentForm.Show(Owner);
            Application.DoEvents();
            // Controls are looked up through tag or text predicates, and the dialog must have been
            // shown and pumped first so they exist.
            var controls = FindControls(CurrentForm);
            var taggedControl = controls.FirstOrDefault(ControlTagMatches);
            var comboBox = FindControls(CurrentForm).OfType<ComboBox>().FirstOrDefault(ComboBoxTagMatches);
            var comboBox2 = FindControls(CurrentForm).OfType<ComboBox>().FirstOrDefault(ComboBoxTagMatchesAlt);
            Report(Resources.StringTable.aJs(), taggedControl != null && taggedControl.Controls.Count == 3, Resources.StringTable.GetString18());
            // Both owner-drawn combo boxes must hold five items each, the same count as the dash
            // rows drawn above.
            Report(Resources.StringTable.aJT(), comboBox != null && comboBox.Items.Count == 5 && comboBox.DrawMode == DrawMode.OwnerDrawFixed && comboBox2 != null && comboBox2.Items.Count == 5 && comboBox2.DrawMode == DrawMode.OwnerDrawFixed, Resources.StringTable.GetString18());
            var textBox = FindControls(CurrentForm).OfType<TextBox>().FirstOrDefault(TextBoxTagMatches);
            var checkBox = FindControls(CurrentForm).OfType<CheckBox>().FirstOrDefault(CheckBoxTagMatches);
            Report(Resources.StringTable.aJt(), textBox != null && checkBox != null, Resources.StringTable.GetString18());
            // Edits are made only to controls that were found, and the dialog stays open in
            // CurrentForm for the next step.
            if (comboBox != null) {
                comboBox.SelectedIndex = 1;
            }
            if (textBox != null) {
                textBox.Text = Resources.StringTable.aJU();
            }
            return CurrentForm;
        }
    }
}
}
