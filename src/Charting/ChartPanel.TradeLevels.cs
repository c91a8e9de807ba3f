/*
 * Wires a draggable trade panel with a volume input and two trade buttons, draws past trades and
 * order levels on the plot, and offers helpers that drive the chart without real input. Rows from
 * RowProvider are matched to the current Instrument by a name field, and their prices are turned
 * into Y with PriceToY and compared with a point to within 4 pixels. DrawTrendLines rebuilds
 * hitTargets on each paint and UpdateHover reads that list, so hovering reflects the last painted
 * frame. DescribeLevel sets and clears the selection fields itself before passing the moved row
 * and its new price to rowAction.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using App;
using ZalvaRa.Terminal;

namespace Charting
{
    public partial class ChartPanel : Control
    {
        /// <summary>
        /// Hooks the panel's paint and mouse handlers so it can be dragged, and the chart's Resize
        /// to OnGripLayoutChanged, then nests the input and buttons in the panel before adding the
        /// panel to the chart.
        /// </summary>
        private void WireControls()
        {
            TradePanel.Location = new Point(3, 18);
            VolumeInput.ValueChanged += OnVolumeChanged;
            sellButton.Click += OnSellClicked;
            buyButton.Click += OnBuyClicked;
            TradePanel.Cursor = Cursors.SizeAll;
            TradePanel.Paint += OnGripPaint;
            TradePanel.MouseDown += OnGripMouseDown;
            TradePanel.MouseMove += OnGripMouseMove;
            TradePanel.MouseUp += OnGripMouseUp;
            TradePanel.Controls.AddRange(new Control[] { VolumeInput, sellButton, buyButton });
            Controls.Add(TradePanel);
            Resize += OnGripLayoutChanged;
        }

        private void UpdateButtonTexts()
        {
            UpdateVolumeRange();
            // UpdateVolumeRange runs before this early return, so volume limits refresh even while
            // the panel is hidden or no instrument is set.
            if (!TradePanel.Visible || Instrument == null) return;
            // A Bid of zero or less shows a fixed placeholder instead of a price; the buy text
            // below uses Ask in the same way.
            var lowText = Translations.Translate(Resources.StringTable.GetString650()) + Resources.StringTable.GetString323() + (Instrument.Bid > 0 ? Instrument.FormatPrice(Instrument.Bid) : Resources.StringTable.GetString833());
            var highText = Translations.Translate(Resources.StringTable.GetString651()) + Resources.StringTable.GetString323() + (Instrument.Ask > 0 ? Instrument.FormatPrice(Instrument.Ask) : Resources.StringTable.GetString833());
            // Text is assigned only when it differs, so unchanged quotes do not reset the button
            // text.
            if (sellButton.Text != lowText) sellButton.Text = lowText;
            if (buyButton.Text != highText) buyButton.Text = highText;
        }

        public Point GetCenter()
        {
            // Integer division: with Left 10 and Width 51 the centre X is 10 + 25 = 35.
            return new Point(LabelBounds.Left + LabelBounds.Width / 2, LabelBounds.Top + LabelBounds.Height / 2);
        }

        public void SimulateMouseMove(Point location)
        {
            // Sends a move with no buttons and no clicks through the chart's own OnMouseMove.
            OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, location.X, location.Y, 0));
        }

        public void RaiseMouseLeave()
        {
            // isLocked is true only for the duration of OnMouseLeave; finally resets it even if
            // the handler throws.
            isLocked = true;
            try { OnMouseLeave(EventArgs.Empty); }
            finally { isLocked = false; }
        }

        public string DescribeObject(NesneAyar setting)
        {
            var start = BarPoint(setting.T1, setting.P1);
            var end = BarPoint(setting.T2, setting.P2);
            float left, right;
            GetFiboBounds(setting, plotBounds, start, end, out left, out right);
            // Reports the anchors' pixel span, the span after GetFiboBounds extends it, and the
            // plot's left and right edges, joined by fixed strings.
            return Resources.StringTable.GetString2360() + (int)Math.Min(start.X, end.X) + Resources.StringTable.GetString2361() + (int)Math.Max(start.X, end.X) + Resources.StringTable.GetString2362() + (int)left + Resources.StringTable.GetString2361() + (int)right + Resources.StringTable.GetString2363() + plotBounds.Left + Resources.StringTable.GetString2361() + plotBounds.Right;
        }

        public Color GetObjectColor(NesneAyar setting)
        {
            return ObjectColor(setting);
        }

        public Color GetIndicatorColor(GostergeAyar indicator)
        {
            return IndicatorColor(indicator);
        }

        public bool IsObjectAt(NesneAyar setting, Point location)
        {
            int index;
            // Compares the object HitTestObject finds at the point with setting by reference; the
            // index is discarded.
            return HitTestObject(location, out index) == setting;
        }

        public float PercentToY(NesneAyar setting, double percent)
        {
            // Percent 100 maps to P1 and 0 to P2; with P1 110, P2 100 and percent 50 the price is
            // 105 before conversion to Y.
            return PriceToY(setting.P2 + (setting.P1 - setting.P2) * percent / 100d);
        }

        public int PointToIndex(Point location)
        {
            int first, last;
            GetVisibleRange(plotBounds, out first, out last);
            // Clamps to the visible bars: with first 20 and last 80, a point mapping to bar 95
            // returns 80.
            return Math.Max(first, Math.Min(last, XToBarIndex(plotBounds, location.X)));
        }

        public void SimulateClick(MouseButtons button, bool doubleClick, Point location)
        {
            var args = new MouseEventArgs(button, doubleClick ? 2 : 1, location.X, location.Y, 0);
            // A double click only calls OnMouseDoubleClick with a click count of 2; a single click
            // sends down then up with the same arguments.
            if (doubleClick)
            {
                OnMouseDoubleClick(args);
                return;
            }
            OnMouseDown(args);
            OnMouseUp(args);
        }

        public string ClickButton(bool apply)
        {
            if (!TradePanel.Visible) return Resources.StringTable.GetString2364();
            // apply true selects the buy button, false the sell button.
            var button = apply ? buyButton : sellButton;
            if (!button.Visible || button.Text.Length == 0) return Resources.StringTable.GetString2365();
            // PerformClick raises the Click event wired in WireControls, so the trade goes through
            // OnBuyClicked or OnSellClicked.
            button.PerformClick();
            return Resources.StringTable.GetString2366() + button.Text + Resources.StringTable.GetString2367() + global::App.Formatter.FormatInvariant(GetVolume());
        }

        public string DescribeLevel(string target, int offset)
        {
            // Finds the first row for the instrument with a positive price for target and probes
            // the chart at that price's Y. The result is a message string, not an exception, in
            // every failure case.
            if (RowProvider == null || Instrument == null || RangeEnd <= RangeStart) return Resources.StringTable.GetString2368();
            foreach (var row in RowProvider())
            {
                if (JsonHelper.GetString(row, Resources.StringTable.GetString386()) != Instrument.DefaultName) continue;
                // Two target values select their own price fields; any other target reads a third
                // price field.
                var price = target == Resources.StringTable.GetString663() ? JsonHelper.GetDouble(row, Resources.StringTable.GetString668()) : target == Resources.StringTable.GetString664() ? JsonHelper.GetDouble(row, Resources.StringTable.GetString669()) : JsonHelper.GetDouble(row, Resources.StringTable.GetString659());
                if (price <= 0) continue;
                // The probe sits 40 pixels right of the plot's left edge so it passes FindRowAt's
                // plotBounds.Contains check horizontally.
                var point = new Point(plotBounds.X + 40, (int)Math.Round(PriceToY(price)));
                string foundTarget;
                var found = FindRowAt(point, out foundTarget);
                if (found == null) return Resources.StringTable.GetString2369() + point.Y + Resources.StringTable.GetString174();
                // FindRowAt tests levels in a fixed order, so another level within 4 pixels can be
                // found first; that case reports the found kind.
                if (foundTarget != target) return Resources.StringTable.GetString2370() + foundTarget;
                selectedRow = found;
                activeTarget = foundTarget;
                activeKey = JsonHelper.GetString(found, Resources.StringTable.GetString661());
                isActive = true;
                // offset is in pixels: a level at Y 200 with offset 15 takes the price at Y 215.
                activeValue = YToPrice(point.Y + offset);
                var oldPrice = price;
                var newPrice = activeValue;
                // Selection state is cleared before rowAction runs, so the callback sees no active
                // drag.
                isActive = false;
                var movedRow = selectedRow;
                selectedRow = null;
                activeTarget = null;
                activeKey = null;
                Invalidate();
                if (rowAction != null) rowAction(this, movedRow, target, newPrice);
                return Resources.StringTable.GetString2371() + Instrument.FormatPrice(oldPrice) + Resources.StringTable.GetString2372() + Instrument.FormatPrice(newPrice);
            }
            return Resources.StringTable.GetString2373() + target + Resources.StringTable.GetString174();
        }

        private Dictionary<string, object> FindRowAt(Point location, out string target)
        {
            target = null;
            // Returns null when the IslemSeviyeleri setting is off, inputs are missing, the point
            // lies outside the plot or the range is empty.
            if (!Settings.IslemSeviyeleri || RowProvider == null || Instrument == null || !plotBounds.Contains(location) || RangeEnd <= RangeStart) return null;
            foreach (var row in RowProvider())
            {
                if (JsonHelper.GetString(row, Resources.StringTable.GetString386()) != Instrument.DefaultName) continue;
                // Within each row the flagged price is checked first, then two optional levels
                // that count only when positive; the first row in provider order within 4 pixels
                // wins.
                if (JsonHelper.GetBool(row, Resources.StringTable.GetString584()) && Math.Abs(PriceToY(JsonHelper.GetDouble(row, Resources.StringTable.GetString659())) - location.Y) <= 4) { target = Resources.StringTable.GetString670(); return row; }
                if (JsonHelper.GetDouble(row, Resources.StringTable.GetString668()) > 0 && Math.Abs(PriceToY(JsonHelper.GetDouble(row, Resources.StringTable.GetString668())) - location.Y) <= 4) { target = Resources.StringTable.GetString663(); return row; }
                if (JsonHelper.GetDouble(row, Resources.StringTable.GetString669()) > 0 && Math.Abs(PriceToY(JsonHelper.GetDouble(row, Resources.StringTable.GetString669())) - location.Y) <= 4) { target = Resources.StringTable.GetString664(); return row; }
            }
            return null;
        }

        private static void DrawLabelIfVisible(Graphics g, Rectangle bounds, string text, Font font, Point location, Color color)
        {
            // Skips text placed above the top, within 12 pixels of the bottom, or at or past the
            // right edge.
            if (location.Y < bounds.Top || location.Y > bounds.Bottom - 12 || location.X >= bounds.Right) return;
            TextRenderer.DrawText(g, text, font, location, color);
        }

        private static Pen CreateLevelPen(NesneAyar setting)
        {
            // Returns null when no level colour is set, so callers must handle a missing pen;
            // width is at least 1.
            if (!setting.SeviyeRenk.HasValue) return null;
            var pen = new Pen(Color.FromArgb(setting.SeviyeRenk.Value), Math.Max(1, setting.SeviyeKalinlik));
            ApplyDashStyle(pen, setting.SeviyeStil);
            return pen;
        }

        private static void GetFiboBounds(NesneAyar setting, Rectangle bounds, PointF start, PointF end, out float left, out float right)
        {
            // FiboUzat is a two-bit mask: 2 extends to the left edge, 1 to the right edge, 3 spans
            // the plot, 0 stays between anchors; values outside 0 to 3 act as 1.
            var extend = setting.FiboUzat < 0 || setting.FiboUzat > 3 ? 1 : setting.FiboUzat;
            left = (extend & 2) != 0 ? bounds.Left : Math.Min(start.X, end.X);
            right = (extend & 1) != 0 ? bounds.Right : Math.Max(start.X, end.X);
        }

        private void DrawFiboLabel(Graphics g, Rectangle bounds, NesneAyar setting, string text, float left, float right, float y, Color color)
        {
            // Transparent colours draw no label at all.
            if (ColorPickerControl.IsTransparent(color.ToArgb())) return;
            var width = TextRenderer.MeasureText(g, text, Font).Width;
            float x;
            // FiboEtiket 1 centres the text, 2 right-aligns it with a 2-pixel gap, anything else
            // left-aligns with a 2-pixel gap.
            if (setting.FiboEtiket == 1) x = (left + right) / 2 - width / 2f;
            else if (setting.FiboEtiket == 2) x = right - width - 2;
            else x = left + 2;
            // Keeps x between Left + 2 and Right minus the text width, and places the text 13
            // pixels above the level.
            DrawLabelIfVisible(g, bounds, text, Font, new Point((int)Math.Max(bounds.Left + 2, Math.Min(bounds.Right - width, x)), (int)y - 13), color);
        }

        public int HitCount
        {
            // Each drawn trade adds an entry for both its open and its close, so halving gives the
            // trade count.
            get { return hitTargets.Count / 2; }
        }

        private void DrawTrendLines(Graphics g, Rectangle bounds)
        {
            // Cleared first so trades not drawn in this frame cannot be hovered.
            hitTargets.Clear();
            if (TradeHistoryRows == null || Instrument == null || Series == null || Series.Bars.Count == 0) return;
            var firstTime = Series.Bars[0].Ts;
            var state = g.Save();
            g.SetClip(bounds);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            var buyColor = Color.FromArgb(30, 144, 255);
            var sellColor = Color.FromArgb(235, 60, 60);
            foreach (var trade in TradeHistoryRows)
            {
                // Skips other symbols and trades that closed before the first loaded bar.
                if (trade.Symbol != Instrument.DefaultName || trade.CloseTime < firstTime) continue;
                var start = BarPoint(trade.OpenTime, trade.OpenPrice);
                var end = BarPoint(trade.CloseTime, trade.ClosePrice);
                // Skips segments lying wholly left or wholly right of the plot.
                if (Math.Max(start.X, end.X) < bounds.Left || Math.Min(start.X, end.X) > bounds.Right) continue;
                var color = trade.IsSell ? sellColor : buyColor;
                using (var pen = new Pen(color, 1.2f) { DashStyle = DashStyle.Dash })
                    g.DrawLine(pen, start, end);
                using (var brush = new SolidBrush(color))
                {
                    // The opening marker points up for buys and the closing marker points up for
                    // sells.
                    DrawArrowMarker(g, brush, start, !trade.IsSell);
                    DrawArrowMarker(g, brush, end, trade.IsSell);
                }
                hitTargets.Add(new KeyValuePair<PointF, ChartRow>(start, trade));
                hitTargets.Add(new KeyValuePair<PointF, ChartRow>(end, trade));
            }
            // Restoring undoes the clip and antialiasing so later drawing is unaffected.
            g.Restore(state);
        }

        private static void DrawArrowMarker(Graphics g, Brush brush, PointF point, bool up)
        {
            // The up arrow's tip is 2 pixels below the point and its base 10 pixels below; the
            // down arrow mirrors this above.
            if (up)
                g.FillPolygon(brush, new[] { new PointF(point.X, point.Y + 2), new PointF(point.X - 5, point.Y + 10), new PointF(point.X + 5, point.Y + 10) });
            else
                g.FillPolygon(brush, new[] { new PointF(point.X, point.Y - 2), new PointF(point.X - 5, point.Y - 10), new PointF(point.X + 5, point.Y - 10) });
        }

        private void UpdateHover(Point location)
        {
            ChartRow hovered = null;
            foreach (var target in hitTargets)
            {
                var point = target.Key;
                // A hit needs X within 7 pixels and Y within 12; the first match in list order is
                // used.
                if (Math.Abs(point.X - location.X) > 7) continue;
                if (Math.Abs(target.Key.Y - location.Y) <= 12) { hovered = target.Value; break; }
            }
            // An unchanged hover returns early so the tooltip is not shown again on every move.
            if (hovered == activeSeries) return;
            activeSeries = hovered;
            if (hovered == null) { tooltip.Hide(this); return; }
            // Shown 14 pixels right of and below the cursor for 6000 milliseconds.
            tooltip.Show(hovered.Tooltip, this, location.X + 14, location.Y + 14, 6000);
        }
    }
}
