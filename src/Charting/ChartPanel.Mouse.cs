/*
 * Handles mouse, wheel and simulated input for a chart panel by turning each left press into one
 * exclusive gesture. The gestures are a splitter drag, a scrollbar drag, object creation, a
 * measurement, price-axis scaling, time-axis scaling, an object move or resize, a row value drag,
 * or panning. OnMouseDown picks the gesture and records it in state fields (pointerMode, isOnPlan,
 * IsMeasuring, DraggedObject, LastObject, isActive, isMouseDown) while taking mouse capture.
 * OnMouseMove reads the same fields to update the view or the object, and OnMouseUp clears them
 * and commits results such as new objects or row callbacks. Indicator tooltips come from
 * hit-testing line segments near the hovered bar and appear after a 2000 ms timer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using ZalvaRa.Terminal;
using App;
using Resources;

namespace Charting
{
    public partial class ChartPanel : Control
    {
        /// <summary>
        /// Starts at most one gesture per press; each branch that begins one returns, so the first
        /// matching test wins. Focus is taken and Redrawn is raised before any data check, so both
        /// happen even for an empty chart.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            if (Redrawn != null)
            {
                Redrawn(this);
            }

            // With no series or no bars, nothing after the Redrawn notification runs, including
            // the middle-button toggle below.
            if (Series == null || Series.Bars.Count == 0)
            {
                return;
            }

            // The middle button toggles crosshair mode and never starts a drag. The cursor is only
            // customised while crosshair mode is on and the pointer is over the legend.
            if (e.Button == MouseButtons.Middle)
            {
                CrosshairMode = !CrosshairMode;
                Cursor = CrosshairMode && HitTestLegend(e.Location) ? LoadCustomCursor() : Cursors.Default;
                Invalidate();
                return;
            }

            string target;
            // The right button never starts a drag: it records the indicator under the pointer,
            // sets showScrollbar from whether the caption label was hit, and stores the price
            // under the pointer in Zoom when inside the plot.
            if (e.Button == MouseButtons.Right)
            {
                Indicator = FindIndicatorAt(e.Location, out target);
                showScrollbar = Caption != null && LabelBounds.Contains(e.Location);
                if (plotBounds.Contains(e.Location))
                {
                    Zoom = YToPrice(e.Y);
                }
                return;
            }
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            // The splitter, scrollbar, pending creation and HandleMouseDown are tried before
            // crosshair, axes, objects, rows and panning, so a press they claim never reaches the
            // plot logic below.
            if (TryBeginSplitterDrag(e))
            {
                return;
            }
            // Scrollbar drag: isOnPlan marks it, OnMouseMove turns the pointer X into
            // Settings.KaydirmaOran, and OnMouseUp clears it and raises the refreshed event.
            if (IsOverScrollbar(e.Location))
            {
                isOnPlan = true;
                Capture = true;
                Cursor = Cursors.SizeWE;
                Invalidate();
                return;
            }
            // While a PendingLabel is set, a left press in the plot creates that object instead of
            // selecting or panning.
            if (PendingLabel != null && plotBounds.Contains(e.Location))
            {
                BeginObjectCreation(e.Location);
                return;
            }

            if (HandleMouseDown(e))
            {
                return;
            }
            // In crosshair mode, a press in the plot starts a measurement. The anchor is kept
            // as a fractional bar index and a price rather than as pixels, so it stays on the same
            // bar and price if the view scrolls.
            if (CrosshairMode && plotBounds.Contains(e.Location))
            {
                IsMeasuring = true;
                measureStartPoint = e.Location;
                measureStartBar = XToIndex(plotBounds, e.X);
                measureStartPrice = YToPrice(e.Y);
                Capture = true;
                Invalidate();
                return;
            }
            // A press outside the plot while crosshair mode is on only leaves crosshair mode.
            if (CrosshairMode)
            {
                CrosshairMode = false;
                Cursor = Cursors.Default;
                Invalidate();
                return;
            }
            // Price-axis drag (pointerMode 1) saves the starting bounds in pointerX and pointerY.
            // These are the zoom limits when a price zoom is active and RangeStart/RangeEnd
            // otherwise. OnMouseMove scales from this fixed base on every move, so factors never
            // compound.
            if (IsOverRightAxis(e.Location))
            {
                pointerMode = 1;
                pointerLocation = e.Location;
                pointerX = hasPriceLimits ? limitMin : RangeStart;
                pointerY = hasPriceLimits ? limitMax : RangeEnd;
                Capture = true;
                Cursor = Cursors.SizeNS;
                return;
            }
            // Time-axis drag (pointerMode 2): pointerIndex counts the scale steps already applied
            // and starts at zero, so OnMouseMove applies only the difference.
            if (IsOverBottomAxis(e.Location))
            {
                pointerMode = 2;
                pointerLocation = e.Location;
                pointerIndex = 0;
                Capture = true;
                Cursor = Cursors.SizeWE;
                return;
            }

            // HitTestObject reports the grabbed handle in handle; -1 means the body, which moves
            // the whole object.
            int handle = -1;
            NesneAyar hitObject = (plotBounds.Contains(e.Location)) ? HitTestObject(e.Location, out handle) : null;
            if (hitObject != null)
            {
                // For this Tur, handle 4 is treated as the body, so grabbing it moves the whole
                // object.
                if (hitObject.Tur == StringTable.GetString139() && handle == 4)
                {
                    handle = -1;
                }
                // The object is edited in place through LastObject, while hoveredObject keeps a
                // clone of its press-time state. OnMouseMove recomputes every coordinate from that
                // clone plus the total offset, instead of adding per-move increments.
                SelectedObject = hitObject;
                LastObject = hitObject;
                dragIndex = handle;
                // The press anchor is kept as a fractional bar index and a price, matching the
                // units of the offsets computed in OnMouseMove.
                dragStartValue = XToIndex(plotBounds, e.X);
                dragEndValue = YToPrice(e.Y);
                hoveredObject = hitObject.Clone();
                mouseDownPoint = e.Location;
                Capture = true;
                Invalidate();
                return;
            }

            // A hit on a row starts a vertical value drag; on release the last price is handed to
            // rowAction together with the row and target.
            Dictionary<string, object> row = FindRowAt(e.Location, out target);
            if (row != null)
            {
                selectedRow = row;
                activeTarget = target;
                activeKey = JsonHelper.GetString(row, StringTable.GetString661());
                activeValue = YToPrice(e.Y);
                isActive = true;
                Capture = true;
                Cursor = Cursors.SizeNS;
                Invalidate();
                return;
            }

            // A press on empty space drops any selection before panning starts.
            if (SelectedObject != null)
            {
                SelectedObject = null;
                Invalidate();
            }

            // Panning records panOriginIndex, which is hoverIndex, or the last bar while
            // hoverIndex is negative. It also records rotateDelta and rotateLimit, the price
            // limits used for vertical panning when a price zoom is active. The SizeAll cursor
            // signals that both axes will move.
            isMouseDown = true;
            panStart = e.Location;
            panOriginIndex = ((hoverIndex >= 0) ? hoverIndex : (Series.Bars.Count - 1));
            Cursor = hasPriceLimits ? Cursors.SizeAll : Cursors.SizeWE;
            rotateDelta = limitMin;
            rotateLimit = limitMax;
        }

        /// <summary>
        /// Chooses black or white text by weighted luminance 0.299 R + 0.587 G + 0.114 B against
        /// 150. For example, yellow (255,255,0) gives about 225.9 and returns black, while blue
        /// (0,0,255) gives about 29.1 and returns white.
        /// </summary>
        private static Color GetContrastColor(Color color)
        {
            if (color.R * 0.299 + (double)color.G * 0.587 + (double)color.B * 0.114 > 150.0)
            {
                return Color.Black;
            }
            return Color.White;
        }

        /// <summary>
        /// Both X limits are exclusive, so the plot's right edge column belongs to neither the plot
        /// strip nor the axis.
        /// </summary>
        private bool IsOverRightAxis(Point point)
        {
            return point.X > plotBounds.Right && point.X < Width && point.Y >= plotBounds.Top && point.Y < plotBounds.Bottom;
        }

        /// <summary>
        /// bottomY marks the top of the time-axis strip; when it is zero or less, no point counts
        /// as over the bottom axis. The strip runs from the left edge up to the plot's right edge.
        /// </summary>
        private bool IsOverBottomAxis(Point point)
        {
            if (bottomY > 0 && point.Y > bottomY && point.Y < Height)
            {
                return point.X < plotBounds.Right;
            }
            return false;
        }

        public bool IsZoomed()
        {
            return hasPriceLimits;
        }

        /// <summary>
        /// Builds MouseEventArgs and calls the matching protected handler directly, so callers can
        /// drive input without window messages. The click count is 2 only for the double-click
        /// name, and an unrecognised name does nothing.
        /// </summary>
        public void SimulateMouseEvent(string eventName, MouseButtons button, Point location, int delta = 0)
        {
            var args = new MouseEventArgs(button, (eventName == StringTable.GetString2398()) ? 2 : 1, location.X, location.Y, delta);
            if (eventName == StringTable.GetString2399())
            {
                OnMouseDown(args);
            }
            else if (eventName == StringTable.GetString2400())
            {
                OnMouseMove(args);
            }
            else if (eventName == StringTable.GetString2401())
            {
                OnMouseUp(args);
            }
            else if (eventName == StringTable.GetString2398())
            {
                OnMouseDoubleClick(args);
            }
            else if (eventName == StringTable.GetString2402())
            {
                OnMouseWheel(args);
            }
        }

        public void SendKeyPress(char keyChar)
        {
            OnKeyPress(new KeyPressEventArgs(keyChar));
        }

        public Rectangle PlotArea()
        {
            return plotBounds;
        }

        public int TopMargin2()
        {
            return bottomY;
        }

        public double BaseMinimum()
        {
            return RangeStart;
        }

        public double BaseMaximum()
        {
            return RangeEnd;
        }

        public float ValueToPixelY(double value)
        {
            return PriceToY(value);
        }

        /// <summary>
        /// The timestamp goes through a fractional bar index, so times between bars map to X
        /// positions between those bars.
        /// </summary>
        public float IndexToPixelX(long time)
        {
            return FractionalBarX(plotBounds, TimeToIndex(time));
        }

        public double GetValueAtPixelY(int y)
        {
            return YToPrice(y);
        }

        /// <summary>
        /// Repaints only when a price zoom was actually active.
        /// </summary>
        public void ResetZoom()
        {
            if (!hasPriceLimits)
            {
                return;
            }
            hasPriceLimits = false;
            Invalidate();
        }

        /// <summary>
        /// The anchor is rebuilt from measureStartBar and measureStartPrice on every paint, so it
        /// stays on its bar and price while the view scrolls.
        /// </summary>
        private void DrawCrosshair(Graphics g, Rectangle area, Color foreColor, Color backColor)
        {
            PointF anchor = new PointF(FractionalBarX(area, measureStartBar), PriceToY(measureStartPrice));
            PointF cursorPoint = new PointF(lastMouse.X, lastMouse.Y);
            using (var pen = new Pen(foreColor)
            {
                DashStyle = System.Drawing.Drawing2D.DashStyle.Dash
            })
            {
                g.DrawLine(pen, anchor, cursorPoint);
            }

            string text = BuildMeasureText();
            if (text == null)
            {
                return;
            }
            Size size = TextRenderer.MeasureText(g, text, Font);
            // The label sits 12 px right of the pointer, above it when the pointer is above the
            // anchor and below otherwise. If the label would cross the plot's right edge, it flips
            // to the left: with the pointer at X 900, a 120 px label and area.Right 1000,
            // 900+12+120+8 = 1040 exceeds 1000, so x becomes 900-120-20 = 760.
            int x = lastMouse.X + 12;
            int y = lastMouse.Y + ((lastMouse.Y < anchor.Y) ? (-size.Height - 10) : 10);
            if (x + size.Width + 8 > area.Right)
            {
                x = lastMouse.X - size.Width - 20;
            }
            // Clamps the label vertically into the plot, with 2 px spare at the top and 6 px at
            // the bottom.
            y = Math.Max(area.Top + 2, Math.Min(area.Bottom - size.Height - 6, y));
            var rect = new Rectangle(x, y, size.Width + 8, size.Height + 4);
            using (var brush = new SolidBrush(backColor))
            {
                g.FillRectangle(brush, rect);
            }
            using (var borderPen = new Pen(foreColor))
            {
                g.DrawRectangle(borderPen, rect);
            }
            TextRenderer.DrawText(g, text, Font, rect, foreColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }

        /// <summary>
        /// Returns null when no measurement is running or the plot is 8 px tall or less. Otherwise
        /// the text holds three values: the bar distance, the price change divided by Resolution(),
        /// and the absolute change with a sign prefix. The absolute change uses the instrument's
        /// decimal count capped at 8, or 5 without an instrument.
        /// </summary>
        public string BuildMeasureText()
        {
            if (!IsMeasuring || plotBounds.Height <= 8)
            {
                return null;
            }
            // Bars are the rounded difference of fractional indices: an anchor at 10.4 and the
            // pointer at 15.2 give 4.8, shown as 5. Math.Round uses banker's rounding here, so 2.5
            // becomes 2.
            double bars = Math.Round(XToIndex(plotBounds, lastMouse.X) - measureStartBar);
            double change = YToPrice(lastMouse.Y) - measureStartPrice;
            double resolution = Resolution();
            return Math.Abs(bars).ToString(StringTable.GetString592(), CultureInfo.InvariantCulture) + StringTable.GetString323() + Translations.Translate(StringTable.GetString2387()) + StringTable.GetString405() + (change / resolution).ToString(StringTable.GetString1043(), CultureInfo.InvariantCulture) + StringTable.GetString323() + Translations.Translate(StringTable.GetString2388()) + StringTable.GetString405() + ((change < 0.0) ? StringTable.GetString239() : StringTable.GetString18()) + Math.Abs(change).ToString(StringTable.GetString2403() + ((Instrument != null) ? Math.Min(Instrument.Decimals, 8) : 5), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Ends whichever gesture is active, in this order: splitter, HandleMouseUp, measurement,
        /// axis drag, scrollbar, object creation, row drag, object move, pan. HandleMouseUp runs on
        /// every release not taken by the splitter, before any local state is examined.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (EndSplitterDrag())
            {
                return;
            }
            HandleMouseUp(e);
            if (IsMeasuring)
            {
                IsMeasuring = false;
                Capture = false;
                // A release within 3 px of the press on both axes counts as a click rather than a
                // measurement and also leaves crosshair mode.
                if (Math.Abs(e.X - measureStartPoint.X) < 3 && Math.Abs(e.Y - measureStartPoint.Y) < 3)
                {
                    CrosshairMode = false;
                    Cursor = Cursors.Default;
                }
                Invalidate();
                return;
            }
            if (pointerMode != 0)
            {
                pointerMode = 0;
                Capture = false;
                Cursor = Cursors.Default;
                Invalidate();
                return;
            }
            if (isOnPlan)
            {
                isOnPlan = false;
                Capture = false;
                Cursor = Cursors.Default;
                Invalidate();
                RaiseRefreshed();
                return;
            }

            // The object under construction is adjusted before it is added to Settings.Nesneler
            // and selected, and the creation tool is reset afterwards.
            if (DraggedObject != null)
            {
                NesneAyar created = DraggedObject;
                DraggedObject = null;
                Capture = false;
                PointF start = BarPoint(created.T1, created.P1);
                // When both endpoints are within 3 px of each other on both axes, as after a click
                // without a drag, point 2 is moved 20 bars later and 10% of the visible price
                // range higher. For a range of 100 to 120, P2 becomes P1 + 2.
                if (Math.Abs(start.X - BarPoint(created.T2, created.P2).X) < 3f)
                {
                    PointF startAgain = BarPoint(created.T1, created.P1);
                    if (Math.Abs(startAgain.Y - BarPoint(created.T2, created.P2).Y) < 3f)
                    {
                        created.T2 = IndexToTime(TimeToIndex(created.T1) + 20.0);
                        created.P2 = created.P1 + (RangeEnd - RangeStart) * 0.1;
                    }
                }
                // For this Tur, a third point is placed at T1, 8% of the visible price range below
                // P1.
                if (created.Tur == StringTable.GetString124())
                {
                    created.T3 = created.T1;
                    created.P3 = created.P1 - (RangeEnd - RangeStart) * 0.08;
                }
                // For alias-token types, the width is at least 3 bars (otherwise extended to 20)
                // and the height is at least 6 px on screen (otherwise 8% of the price range). P2
                // and P3 are then mirrored around P1, with the direction set by Tur. T3 follows
                // T2, and Renk gets one of two fixed colours chosen by the same Tur test.
                if (ChartObjectTypes.IsAliasToken(created.Tur))
                {
                    if (TimeToIndex(created.T2) - TimeToIndex(created.T1) < 3.0)
                    {
                        created.T2 = IndexToTime(TimeToIndex(created.T1) + 20.0);
                    }
                    double height = Math.Abs(created.P2 - created.P1);
                    PointF origin = BarPoint(created.T1, created.P1);
                    PointF top = BarPoint(created.T1, created.P1 + height);
                    if (origin.Y - top.Y < 6f)
                    {
                        height = (RangeEnd - RangeStart) * 0.08;
                    }
                    created.P2 = ((created.Tur == StringTable.GetString475()) ? (created.P1 + height) : (created.P1 - height));
                    created.P3 = ((created.Tur == StringTable.GetString475()) ? (created.P1 - height) : (created.P1 + height));
                    created.T3 = created.T2;
                    if (created.Tur == StringTable.GetString475())
                    {
                        created.Renk = Color.FromArgb(38, 166, 91).ToArgb();
                    }
                    else
                    {
                        created.Renk = Color.FromArgb(222, 58, 58).ToArgb();
                    }
                }
                // These two types pass through DistributeAnchors and one other through
                // NormalizeCorner; both calls happen before the object is stored.
                if (created.Tur == StringTable.GetString472() || created.Tur == StringTable.GetString473())
                {
                    DistributeAnchors(created);
                }
                if (created.Tur == StringTable.GetString140())
                {
                    NormalizeCorner(created);
                }
                Settings.Nesneler.Add(created);
                SelectedObject = created;
                ResetTool();
                RaiseReset();
                Invalidate();
                return;
            }
            // Row drag state is copied into locals and cleared before rowAction runs, so the panel
            // is already out of drag mode when the callback executes.
            if (isActive)
            {
                isActive = false;
                Capture = false;
                Cursor = Cursors.Default;
                Dictionary<string, object> row = selectedRow;
                string target = activeTarget;
                double value = activeValue;
                selectedRow = null;
                activeTarget = null;
                activeKey = null;
                Invalidate();
                if (row != null && rowAction != null)
                {
                    rowAction(this, row, target, value);
                }
                return;
            }

            // Ending an object move: the object already holds its new coordinates from
            // OnMouseMove, so only the move state is cleared and RaiseReset announces the change.
            if (LastObject != null)
            {
                LastObject = null;
                Capture = false;
                RaiseReset();
            }
            isMouseDown = false;
            // The cursor returns to Cross while a creation tool is still pending.
            Cursor = ((PendingLabel != null) ? Cursors.Cross : Cursors.Default);
        }

        /// <summary>
        /// Lock-free subscribe: combines the handler into a snapshot and publishes it only if the
        /// field still holds that snapshot. If another thread changed the field in between, the
        /// loop retries with the value it observed.
        /// </summary>
        public void AddIndicatorChanged(Action<ChartPanel, GostergeAyar> handler)
        {
            Action<ChartPanel, GostergeAyar> current = indicatorChanged;
            Action<ChartPanel, GostergeAyar> previous;
            do
            {
                previous = current;
                var value = (Action<ChartPanel, GostergeAyar>)Delegate.Combine(previous, handler);
                current = System.Threading.Interlocked.CompareExchange(ref indicatorChanged, value, previous);
            }
            while (current != previous);
        }

        /// <summary>
        /// This is a lock-free unsubscribe, mirroring AddIndicatorChanged.
        /// </summary>
        public void RemoveIndicatorChanged(Action<ChartPanel, GostergeAyar> handler)
        {
            Action<ChartPanel, GostergeAyar> current = indicatorChanged;
            Action<ChartPanel, GostergeAyar> previous;
            do
            {
                previous = current;
                var value = (Action<ChartPanel, GostergeAyar>)Delegate.Remove(previous, handler);
                current = System.Threading.Interlocked.CompareExchange(ref indicatorChanged, value, previous);
            }
            while (current != previous);
        }

        /// <summary>
        /// The bar index is clamped into the visible range. Separate-pane rectangles are checked
        /// first, and the first one containing the point decides the result; it yields null when
        /// the pane has no stored range or a zero or negative span. Indicators in the price plot
        /// are then tried from the end of Settings.Gostergeler, so later entries win when lines
        /// overlap.
        /// </summary>
        public GostergeAyar FindIndicatorAt(Point point, out string tooltip)
        {
            tooltip = null;
            if (Series == null || Series.Bars.Count == 0)
            {
                return null;
            }
            GetVisibleRange(plotBounds, out var first, out var last);
            int index = Math.Max(first, Math.Min(last, XToBarIndex(plotBounds, point.X)));
            foreach (KeyValuePair<Rectangle, GostergeAyar> item in indicatorPanels)
            {
                if (item.Key.Contains(point))
                {
                    // The pane's range and rectangle go into a RangeMapper whose ToPixelY serves
                    // as the Y conversion for that pane.
                    RangeMapper mapper = new RangeMapper();
                    if (!indicatorRanges.TryGetValue(item.Value, out mapper.Range) || mapper.Range[1] - mapper.Range[0] <= 0.0)
                    {
                        return null;
                    }
                    mapper.Bounds = item.Key;
                    return TryGetSeriesTooltip(item.Value, point, index, mapper.ToPixelY, out tooltip) ? item.Value : null;
                }
            }
            if (!plotBounds.Contains(point))
            {
                return null;
            }
            for (int i = Settings.Gostergeler.Count - 1; i >= 0; i--)
            {
                GostergeAyar indicator = Settings.Gostergeler[i];
                if (!IndicatorCatalog.GetInfo(indicator).SeparatePane && IsIndicatorVisible(indicator) && TryGetSeriesTooltip(indicator, point, index, PriceToY, out tooltip))
                {
                    return indicator;
                }
            }
            return null;
        }

        private bool TryGetSeriesTooltip(GostergeAyar indicator, Point point, int index, Func<double, float> toY, out string tooltip)
        {
            tooltip = null;
            if (IndicatorCatalog.IsCustom(indicator))
            {
                return false;
            }
            List<double[]> lines;
            // Any failure while computing the lines counts as no hit.
            try
            {
                lines = GetIndicatorLines(indicator);
            }
            catch
            {
                return false;
            }
            if (lines == null || lines.Count == 0)
            {
                return false;
            }
            bool hit = false;
            for (int line = 0; line < lines.Count && !hit; line++)
            {
                int shift = ((indicator.Tur == StringTable.GetString2076() && (line == 2 || line == 3)) ? indicator.Periyot2 : 0);
                for (int offset = -1; offset <= 0 && !hit; offset++)
                {
                    int startIndex = index + offset - shift;
                    int endIndex = startIndex + 1;
                    // Segments that run past either end of the array are skipped, and segments
                    // with a NaN endpoint are ignored.
                    if (startIndex < 0 || endIndex >= lines[line].Length)
                    {
                        continue;
                    }
                    double startValue = lines[line][startIndex];
                    double endValue = lines[line][endIndex];
                    if (!double.IsNaN(startValue) && !double.IsNaN(endValue) && DistanceToSegment(point, new PointF(FractionalBarX(plotBounds, index + offset), toY(startValue)), new PointF(FractionalBarX(plotBounds, index + offset + 1), toY(endValue))) <= 4.0)
                    {
                        hit = true;
                    }
                }
            }
            // For these four types, the column between zero and the value at this bar also counts
            // as a hit. Horizontally the tolerance is half the step width but at least 3 px, and
            // vertically there is 2 px of slack.
            if (!hit && (indicator.Tur == StringTable.GetString2079() || indicator.Tur == StringTable.GetString2080() || indicator.Tur == StringTable.GetString2077() || indicator.Tur == StringTable.GetString2347()) && index < lines[0].Length && !double.IsNaN(lines[0][index]))
            {
                float zeroY = toY(0.0);
                float valueY = toY(lines[0][index]);
                if (Math.Abs(point.X - FractionalBarX(plotBounds, index)) <= (float)Math.Max(3, GetStepWidth() / 2) && point.Y >= Math.Min(zeroY, valueY) - 2f && point.Y <= Math.Max(zeroY, valueY) + 2f)
                {
                    hit = true;
                }
            }
            if (!hit)
            {
                return false;
            }
            var info = IndicatorCatalog.GetInfo(indicator);
            StringBuilder stringBuilder = new StringBuilder(IndicatorCatalog.BuildLabel(indicator));
            stringBuilder.Append(StringTable.GetString453()).Append(FormatDateLabel(Series.Bars[index].Ts, true));
            for (int k = 0; k < lines.Count && k < info.LineNames.Length; k++)
            {
                int valueIndex = ((indicator.Tur == StringTable.GetString2076() && (k == 2 || k == 3)) ? (index - indicator.Periyot2) : index);
                double value = ((valueIndex >= 0 && valueIndex < lines[k].Length) ? lines[k][valueIndex] : double.NaN);
                if (!double.IsNaN(value))
                {
                    stringBuilder.Append(StringTable.GetString453()).Append(Translations.Translate(info.LineNames[k])).Append(StringTable.GetString401())
                        .Append((Instrument != null && !info.SeparatePane) ? Instrument.FormatPrice(value) : value.ToString(StringTable.GetString2337(), CultureInfo.InvariantCulture));
                }
            }
            tooltip = stringBuilder.ToString();
            return true;
        }

        /// <summary>
        /// A miss hides any tooltip. New text closes a visible tooltip and restarts the lazily
        /// created 2000 ms RedrawTimer, whose Disposed hook is attached once. HeaderText and
        /// FooterText receive diagnostic strings, and FooterText grows only while it is under 200
        /// characters.
        /// </summary>
        private void UpdateHoverTooltip(Point point)
        {
            string tooltip;
            FindIndicatorAt(point, out tooltip);
            if (tooltip == null)
            {
                if (titleText != null)
                {
                    HeaderText = StringTable.GetString2404() + point;
                }
                HideTooltip();
                return;
            }
            // The same text leaves the running timer alone, so small pointer moves along one line
            // do not postpone the tooltip.
            if (tooltip == titleText)
            {
                return;
            }
            if (isAnimating)
            {
                hintTooltip.Hide(this);
                isAnimating = false;
            }
            titleText = tooltip;
            if (RedrawTimer == null)
            {
                RedrawTimer = new Timer
                {
                    Interval = 2000
                };
                RedrawTimer.Tick += OnRefreshRequested;
                Disposed += OnRedrawTimerDisposed;
            }
            RedrawTimer.Stop();
            RedrawTimer.Start();
            if (FooterText.Length < 200)
            {
                FooterText += StringTable.GetString2154() + point.X + StringTable.GetString599() + point.Y + StringTable.GetString323();
            }
        }

        /// <summary>
        /// Stops the timer so it fires once. The tooltip is skipped when the pointer has left
        /// (isPanning is cleared in OnMouseLeave), when there is no pending text, or when the
        /// control is disposed. The indicator under lastMouse must still produce the pending text
        /// before the tooltip is shown for 8000 ms, offset 16 px from the pointer.
        /// </summary>
        private void ShowTooltip()
        {
            RedrawTimer.Stop();
            if (!isPanning || titleText == null || IsDisposed)
            {
                HeaderText = StringTable.GetString2405();
                return;
            }
            FindIndicatorAt(lastMouse, out var tooltip);
            if (tooltip != titleText)
            {
                HeaderText = StringTable.GetString2406();
                titleText = null;
                return;
            }
            isAnimating = true;
            HeaderText = StringTable.GetString2407();
            try
            {
                hintTooltip.Show(tooltip, this, lastMouse.X + 16, lastMouse.Y + 16, 8000);
            }
            catch (Exception ex)
            {
                HeaderText = StringTable.GetString2408() + ex.Message;
            }
        }

        /// <summary>
        /// Always clears titleText, so the next hover starts a fresh delay even if the same
        /// indicator is hit again.
        /// </summary>
        private void HideTooltip()
        {
            if (RedrawTimer != null && RedrawTimer.Enabled && FooterText.Length < 200)
            {
                FooterText += StringTable.GetString2409();
            }
            RedrawTimer?.Stop();
            if (isAnimating)
            {
                hintTooltip.Hide(this);
            }
            isAnimating = false;
            titleText = null;
        }

        public bool IsTooltipVisible()
        {
            return isAnimating;
        }

        public bool IsTooltipTimerRunning()
        {
            if (RedrawTimer != null)
            {
                return RedrawTimer.Enabled;
            }
            return false;
        }

        public Point GetIndicatorPoint(GostergeAyar indicator, int barsBack)
        {
            GetVisibleRange(plotBounds, out _, out var last);
            int index = last - barsBack;
            double value = GetIndicatorLines(indicator)[0][index];
            if (!IndicatorCatalog.GetInfo(indicator).SeparatePane)
            {
                return Point.Round(new PointF(FractionalBarX(plotBounds, index), PriceToY(value)));
            }
            foreach (KeyValuePair<Rectangle, GostergeAyar> item in indicatorPanels)
            {
                if (item.Value == indicator)
                {
                    double[] range = indicatorRanges[indicator];
                    Rectangle area = item.Key;
                    return Point.Round(new PointF(FractionalBarX(plotBounds, index), (float)(area.Top + 2 + (range[1] - value) / (range[1] - range[0]) * (area.Height - 4))));
                }
            }
            return Point.Empty;
        }

        public int LegendCount()
        {
            return indicatorPanels.Count;
        }

        public string TooltipText()
        {
            return titleText;
        }

        /// <summary>
        /// Checked in order: a left double-click on the price axis drops the price zoom, one on the
        /// caption raises selectionChanged, one on an object calls ObjectSelected, and otherwise an
        /// indicator under a left double-click raises indicatorChanged after hiding the tooltip.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (e.Button == MouseButtons.Left && IsOverRightAxis(e.Location))
            {
                pointerMode = 0;
                Capture = false;
                hasPriceLimits = false;
                Invalidate();
                return;
            }
            if (e.Button == MouseButtons.Left && Caption != null && LabelBounds.Contains(e.Location))
            {
                selectionChanged?.Invoke(this);
                return;
            }
            int handle = -1;
            NesneAyar hitObject = plotBounds.Contains(e.Location) ? HitTestObject(e.Location, out handle) : null;
            if (hitObject != null && ObjectSelected != null)
            {
                // The second press of the double-click already began a move in OnMouseDown;
                // clearing LastObject and capture ends it, so the following release does not raise
                // RaiseReset.
                LastObject = null;
                Capture = false;
                ObjectSelected(this, hitObject);
                return;
            }
            string tooltip;
            GostergeAyar indicator = ((e.Button == MouseButtons.Left) ? FindIndicatorAt(e.Location, out tooltip) : null);
            if (indicator != null && indicatorChanged != null)
            {
                HideTooltip();
                indicatorChanged(this, indicator);
            }
        }

        /// <summary>
        /// Records lastMouse and sets isPanning, which here means the pointer is over the control.
        /// Active gestures are then served in the same precedence as OnMouseDown, and hover work
        /// runs only with no button held.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            lastMouse = e.Location;
            isPanning = true;
            NotifyMouseMove(e);
            if (UpdateSplitterDrag(e))
            {
                return;
            }
            if (IsMeasuring)
            {
                Invalidate();
                return;
            }
            // The ratio is the pointer's distance from the plot's right edge over the plot width,
            // passed through ClampZoom. With width 800, Right 900 and X 700, it is 200/800 = 0.25.
            if (isOnPlan)
            {
                if (plotBounds.Width > 0)
                {
                    Settings.KaydirmaOran = ClampZoom((plotBounds.Right - e.X) / (double)plotBounds.Width);
                    Invalidate();
                }
                return;
            }
            // Moves under 2 px are ignored until a zoom exists, so a plain click on the axis does
            // not zoom. The factor exp(delta/150) scales around the midpoint of the starting
            // bounds. For base 100 to 110 and 150 px down, the half-span 5 becomes about 13.59,
            // giving about 91.41 to 118.59; dragging up shrinks the span instead.
            if (pointerMode == 1)
            {
                int delta = e.Y - pointerLocation.Y;
                if (Math.Abs(delta) < 2 && !hasPriceLimits)
                {
                    return;
                }
                double factor = Math.Exp(delta / 150.0);
                double center = (pointerX + pointerY) / 2.0;
                double halfRange = (pointerY - pointerX) / 2.0 * factor;
                limitMin = center - halfRange;
                limitMax = center + halfRange;
                hasPriceLimits = true;
                Invalidate();
                return;
            }
            // One ChangeScale step per whole 40 px, with integer division truncating toward zero.
            // The loops apply only the difference from pointerIndex: dx 95 gives 2 steps, and
            // moving back to dx 30 applies two ChangeScale(-1) calls.
            if (pointerMode == 2)
            {
                int steps = (e.X - pointerLocation.X) / 40;
                while (pointerIndex < steps)
                {
                    ChangeScale(1);
                    pointerIndex++;
                }
                while (pointerIndex > steps)
                {
                    ChangeScale(-1);
                    pointerIndex--;
                }
                return;
            }
            if (hitTargets.Count > 0 && e.Button == MouseButtons.None)
            {
                UpdateHover(e.Location);
            }

            if (e.Button == MouseButtons.None && PendingLabel == null && DraggedObject == null && !isMouseDown && Settings.Gostergeler.Count > 0)
            {
                UpdateHoverTooltip(e.Location);
            }
            if (Caption != null && PendingLabel == null && LastObject == null && !isMouseDown && e.Button == MouseButtons.None)
            {
                bool overCaption = LabelBounds.Contains(e.Location);
                if (overCaption && Cursor != Cursors.Hand)
                {
                    Cursor = Cursors.Hand;
                }
                else if (!overCaption && Cursor == Cursors.Hand)
                {
                    Cursor = Cursors.Default;
                }
            }
            // While creating, the second point follows the pointer in bar and price units.
            if (DraggedObject != null)
            {
                DraggedObject.T2 = IndexToTime(XToIndex(plotBounds, e.X));
                DraggedObject.P2 = YToPrice(e.Y);
                Invalidate();
                return;
            }
            // shiftTime moves a timestamp by the bar offset from the press anchor, and priceShift
            // is the price offset. Both are applied to the press-time clone, never to the current
            // values.
            if (LastObject != null)
            {
                XTransform transform = new XTransform();
                transform.Owner = this;
                transform.Offset = XToIndex(plotBounds, e.X) - dragStartValue;
                double priceShift = YToPrice(e.Y) - dragEndValue;
                Func<long, long> shiftTime = transform.Transform;
                NesneAyar original = hoveredObject;
                NesneAyar moved = LastObject;
                // Flagged types are placed in pixels (EX, EY, EW, EH) rather than time and price.
                // Handle 1 of this Tur resizes with a floor of 20 × 12 px; any other grab moves
                // the object by the pixel delta.
                if (ChartObjectTypes.IsFlagged(moved.Tur))
                {
                    int dx = e.X - mouseDownPoint.X;
                    int dy = e.Y - mouseDownPoint.Y;
                    if (dragIndex == 1 && moved.Tur == StringTable.GetString482())
                    {
                        moved.EW = Math.Max(20, original.EW + dx);
                        moved.EH = Math.Max(12, original.EH + dy);
                    }
                    else
                    {
                        moved.EX = original.EX + dx;
                        moved.EY = original.EY + dy;
                    }
                    Invalidate();
                    return;
                }
                // A body drag shifts every point, including the extra TEk and PEk points, by the
                // same offsets.
                if (dragIndex < 0)
                {
                    moved.T1 = shiftTime(original.T1);
                    moved.T2 = shiftTime(original.T2);
                    moved.T3 = shiftTime(original.T3);
                    moved.P1 = original.P1 + priceShift;
                    moved.P2 = original.P2 + priceShift;
                    moved.P3 = original.P3 + priceShift;
                    if (original.TEk != null)
                    {
                        for (int i = 0; i < original.TEk.Length; i++)
                        {
                            moved.TEk[i] = shiftTime(original.TEk[i]);
                            moved.PEk[i] = original.PEk[i] + priceShift;
                        }
                    }
                }
                else
                {
                    // For Tur 139, handles 2 and 3 are corners that pair T1 with P2 and T2 with
                    // P1. For other types, handles from 3 upward address TEk/PEk at handle - 3,
                    // handle 0 is point 1 and handle 1 is point 2. Remaining handles move point 3,
                    // and only its price for alias-token types.
                    if (moved.Tur == StringTable.GetString139() && dragIndex == 2)
                    {
                        moved.T1 = shiftTime(original.T1);
                        moved.P2 = original.P2 + priceShift;
                    }
                    else if (moved.Tur == StringTable.GetString139() && dragIndex == 3)
                    {
                        moved.T2 = shiftTime(original.T2);
                        moved.P1 = original.P1 + priceShift;
                    }
                    else if (dragIndex >= 3 && original.TEk != null && dragIndex - 3 < original.TEk.Length)
                    {
                        moved.TEk[dragIndex - 3] = shiftTime(original.TEk[dragIndex - 3]);
                        moved.PEk[dragIndex - 3] = original.PEk[dragIndex - 3] + priceShift;
                    }
                    else if (dragIndex == 0)
                    {
                        // With handle 0, one type keeps T1 fixed and another keeps P1 fixed, so
                        // each of these slides along a single axis.
                        if (moved.Tur != StringTable.GetString120())
                        {
                            moved.T1 = shiftTime(original.T1);
                        }
                        if (moved.Tur != StringTable.GetString119())
                        {
                            moved.P1 = original.P1 + priceShift;
                        }
                    }
                    else if (dragIndex == 1)
                    {
                        moved.T2 = shiftTime(original.T2);
                        moved.P2 = original.P2 + priceShift;
                    }
                    else if (ChartObjectTypes.IsAliasToken(moved.Tur))
                    {
                        moved.P3 = original.P3 + priceShift;
                    }
                    else
                    {
                        moved.T3 = shiftTime(original.T3);
                        moved.P3 = original.P3 + priceShift;
                    }
                }
                Invalidate();
                return;
            }
            // Bars shifted = pixel delta / step width, truncated, so a drag to the right moves
            // hoverIndex toward earlier bars, clamped to the data. With a price zoom, vertical
            // movement shifts both limits by the matching price. Limits 100 to 110, plot height
            // 208 and dy 40 give 40·10/200 = 2, so 102 to 112.
            if (isMouseDown && Series != null && Series.Bars.Count > 0)
            {
                int barShift = (e.X - panStart.X) / GetStepWidth();
                hoverIndex = Math.Max(0, Math.Min(Series.Bars.Count - 1, panOriginIndex - barShift));
                if (hasPriceLimits)
                {
                    if (plotBounds.Height > 8)
                    {
                        double priceOffset = (e.Y - panStart.Y) * (rotateLimit - rotateDelta) / (plotBounds.Height - 8);
                        limitMin = rotateDelta + priceOffset;
                        limitMax = rotateLimit + priceOffset;
                    }
                }
                Invalidate();
            }
            if (isActive)
            {
                activeValue = YToPrice(e.Y);
                Invalidate();
                return;
            }
            // Without a pan in progress, the cursor shows what a press at this point would do,
            // tested in the same order OnMouseDown uses.
            if (!isMouseDown)
            {
                int handle = -1;
                Cursor = (IsOverScrollbar(e.Location) ? Cursors.SizeWE : ((PendingLabel != null) ? Cursors.Cross : ((CrosshairMode && HitTestLegend(e.Location)) ? LoadCustomCursor() : (IsOverRightAxis(e.Location) ? Cursors.SizeNS : (IsOverBottomAxis(e.Location) ? Cursors.SizeWE : ((plotBounds.Contains(e.Location) && HitTestObject(e.Location, out handle) != null) ? Cursors.SizeAll : ((FindRowAt(e.Location, out var _) != null) ? Cursors.SizeNS : Cursors.Default)))))));
            }
            // Repaints on every move while crosshair mode is on or separate panes exist.
            if (CrosshairMode || indicatorPanels.Count > 0)
            {
                Invalidate();
            }
            // Listeners get the clamped visible bar index under the pointer, or -1 when the
            // pointer is right of the plot.
            if (HoverIndexChanged != null && Series != null && Series.Bars.Count > 0)
            {
                GetVisibleRange(plotBounds, out var first, out var last);
                HoverIndexChanged(this, (e.X < plotBounds.Right) ? Math.Max(first, Math.Min(last, XToBarIndex(plotBounds, e.X))) : (-1));
            }
        }

        /// <summary>
        /// Leave can arrive while the pointer is still over this control's own window. Unless
        /// isLocked is set, such an event is ignored. Otherwise the tooltip is hidden, isPanning is
        /// cleared so a pending ShowTooltip aborts, and listeners get -1.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            Point point = PointToClient(Cursor.Position);
            if (!isLocked && IsHandleCreated)
            {
                if (ClientRectangle.Contains(point) && WindowFromPoint(Cursor.Position) == Handle)
                {
                    return;
                }
            }
            if (titleText != null)
            {
                IntPtr window = WindowFromPoint(Cursor.Position);
                HeaderText = string.Concat(StringTable.GetString2410(), point, StringTable.GetString2411(), (window == Handle) ? StringTable.GetString2412() : WindowFromPoint(Cursor.Position).ToString(), isLocked ? StringTable.GetString2413() : StringTable.GetString18());
            }
            HideTooltip();
            isPanning = false;
            Invalidate();
            if (HoverIndexChanged != null)
            {
                HoverIndexChanged(this, -1);
            }
        }

        /// <summary>
        /// HandleMouseWheel runs first on every wheel event. Over the price axis each notch scales
        /// the span by 0.9 (wheel up) or 1/0.9 around its centre: 100 to 110 becomes 100.5 to
        /// 109.5. With Ctrl held, the wheel changes the scale. Otherwise it scrolls a tenth of
        /// Width/step bars, at least 1; Width 1000 and step 8 give 12 bars, with wheel up moving to
        /// earlier bars.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            HandleMouseWheel(e);
            if (IsOverRightAxis(e.Location))
            {
                double low = ((!hasPriceLimits) ? RangeStart : limitMin);
                double high = ((!hasPriceLimits) ? RangeEnd : limitMax);
                double factor = ((e.Delta > 0) ? 0.9 : (1.0 / 0.9));
                double center = (low + high) / 2.0;
                limitMin = center - (high - low) / 2.0 * factor;
                limitMax = center + (high - low) / 2.0 * factor;
                hasPriceLimits = true;
                Invalidate();
                return;
            }
            if ((Control.ModifierKeys & Keys.Control) != 0)
            {
                ChangeScale((e.Delta > 0) ? 1 : (-1));
                return;
            }
            int step = Math.Max(1, Width / GetStepWidth() / 10);
            ScrollByIndex((e.Delta > 0) ? (-step) : step);
        }

        /// <summary>
        /// A negative hoverIndex is first turned into the last bar so the delta has a base, and the
        /// result is clamped to the data.
        /// </summary>
        private void ScrollByIndex(int delta)
        {
            if (Series == null || Series.Bars.Count == 0)
            {
                return;
            }
            if (hoverIndex < 0)
            {
                hoverIndex = Series.Bars.Count - 1;
            }
            hoverIndex = Math.Max(0, Math.Min(Series.Bars.Count - 1, hoverIndex + delta));
            Invalidate();
        }
    }
}
