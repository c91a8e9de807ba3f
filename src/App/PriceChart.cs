/*
 * Draws a price history chart for the instrument in SelectedQuote: a step line for the Low values
 * and another for the High values, a dashed grid with price and time labels, and coloured tags
 * holding the latest High and Low. OnPaint copies the instrument's History under a lock and pads a
 * one-point or empty history up to two points. It then keeps only as many recent points as fit at
 * three pixels apart and builds a ChartScale from their range. Every price is turned into a
 * vertical pixel through ChartScale.ToScreenY. DrawPriceTag paints the two end-of-series tags in
 * the right margin.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Resources;

namespace App
{
    public class PriceChart : Control
    {
        private static readonly Color lowColor = Color.FromArgb(0, 102, 255);
        private static readonly Color highColor   = Color.FromArgb(240, 80, 80);
        private static Color GridColor()  { return ThemeManager.SelectByTheme(gridBaseColor, ThemeManager.DarkPalette.Grid); }

        /// <summary>
        /// Read once into a local at the start of OnPaint, so a whole paint uses one instrument
        /// even if this field is reassigned meanwhile.
        /// </summary>
        public Instrument SelectedQuote;
        static readonly Color gridBaseColor = Color.FromArgb(225, 225, 225);

        public PriceChart()
        {
            // UserPaint with AllPaintingInWmPaint and OptimizedDoubleBuffer paints into an
            // off-screen buffer in one pass, and ResizeRedraw repaints the whole control on every
            // resize.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                     ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.White;
            Font = new Font(StringTable.GetString13(), 7.5f);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics graphics = e.Graphics;
            graphics.Clear(ThemeManager.currentTheme.Background);
            Instrument instrument = SelectedQuote;
            if (instrument == null) return;

            TextRenderer.DrawText(graphics, instrument.Name, new Font(StringTable.GetString13(), 8.25f), new Point(3, 3), ThemeManager.currentTheme.Text);

            List<PricePoint> history;
            // Copies the list while holding a lock on it, so the rest of the paint enumerates a
            // private snapshot, and any other code locking the same list waits only for the copy.
            lock ((instrument).History) history = new List<PricePoint>((instrument).History);

            const int rightMargin = 46;
            const int bottomMargin = 18;
            // The plot starts 18 px down, below the instrument name, and leaves 46 px on the right
            // for price labels and 18 px at the bottom for time labels.
            var scale = new ChartScale { PlotArea = new Rectangle(0, 18, Width - rightMargin, Height - 18 - bottomMargin) };
            using (Pen axisPen = new Pen(ThemeManager.currentTheme.Text))
            {
                graphics.DrawLine(axisPen, scale.PlotArea.Right, scale.PlotArea.Top, scale.PlotArea.Right, scale.PlotArea.Bottom);
                graphics.DrawLine(axisPen, 0, scale.PlotArea.Bottom, scale.PlotArea.Right, scale.PlotArea.Bottom);
            }

            // A single point gets a twin 1000 ms later with the same Low and High, so it still
            // passes the two-point check below and draws as a flat segment.
            if (history.Count == 1) history.Add(new PricePoint { Time = history[0].Time + 1000, Low = history[0].Low, High = history[0].High });
            // With no history but Volume above zero, two points 1000 ms apart are made from Bid
            // (as Low) and Ask (as High), stamped at LastTimestamp or, if that is not positive,
            // the current UTC time.
            if (history.Count == 0 && (instrument).Volume > 0)
            {
                long timestamp = (instrument).LastTimestamp > 0 ? (instrument).LastTimestamp : Charting.TimeFrames.ToUnixMs(DateTime.UtcNow);
                history.Add(new PricePoint { Time = timestamp, Low = (instrument).Bid, High = (instrument).Ask });
                history.Add(new PricePoint { Time = timestamp + 1000, Low = (instrument).Bid, High = (instrument).Ask });
            }
            // Fewer than two points, or a plot narrower or shorter than 20 px, shows a centred
            // message instead of a chart.
            if (history.Count < 2 || scale.PlotArea.Width < 20 || scale.PlotArea.Height < 20)
            {
                TextRenderer.DrawText(graphics, Translations.Translate(StringTable.GetString315()), Font, scale.PlotArea, ThemeManager.currentTheme.MutedText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
                return;
            }

            const int pointSpacing = 3;
            // One point per 3 px, newest kept: a 300 px wide plot holds 100 points, so a 250-point
            // history shows only its last 100.
            int visibleCount = System.Math.Min(history.Count, scale.PlotArea.Width / pointSpacing);
            var visible = history.GetRange(history.Count - visibleCount, visibleCount);
            scale.MinValue = double.MaxValue;
            scale.MaxValue = double.MinValue;
            foreach (PricePoint point in visible) { scale.MinValue = System.Math.Min(scale.MinValue, point.Low); scale.MaxValue = System.Math.Max(scale.MaxValue, point.High); }
            // A flat range would make ToScreenY divide by zero, so it is widened by one unit of
            // the last decimal each way: with Decimals 2 it becomes ±0.01.
            if (scale.MaxValue - scale.MinValue < 1e-12) { scale.MaxValue += System.Math.Pow(10, -(instrument).Decimals); scale.MinValue -= System.Math.Pow(10, -(instrument).Decimals); }
            // Adds 8% headroom at both ends: a range 1.00 to 2.00 becomes 0.92 to 2.08, keeping
            // the lines off the plot edges.
            double padding = (scale.MaxValue - scale.MinValue) * 0.08; scale.MinValue -= padding; scale.MaxValue += padding;
            Func<double, float> toY = scale.ToScreenY;

            // One horizontal grid line per 60 px of height, at least two divisions; the loop draws
            // only the interior lines, so a 180 px plot gets 3 divisions and 2 dashed lines with
            // price labels.
            int gridLines = System.Math.Max(2, scale.PlotArea.Height / 60);
            double gridStep = (scale.MaxValue - scale.MinValue) / gridLines;
            using (Pen gridPen = new Pen(GridColor()) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dash })
            {
                for (int line = 1; line < gridLines; line++)
                {
                    double level = scale.MinValue + gridStep * line;
                    float y = toY(level);
                    graphics.DrawLine(gridPen, 0, y, scale.PlotArea.Right, y);
                    TextRenderer.DrawText(graphics, (instrument).FormatPrice(level), Font, new Point(scale.PlotArea.Right + 3, (int)y - 6), ThemeManager.currentTheme.Text);
                }
                // A vertical grid line every 30 points (90 px); its time label, a five-character
                // slice from index 11 of the formatted timestamp, is drawn only when 30 more
                // points follow it.
                for (int pointIndex = 0; pointIndex < visibleCount; pointIndex += 30)
                {
                    int x = scale.PlotArea.Left + pointIndex * pointSpacing;
                    graphics.DrawLine(gridPen, x, scale.PlotArea.Top, x, scale.PlotArea.Bottom);
                    if (pointIndex + 30 < visibleCount)
                        TextRenderer.DrawText(graphics, Formatter.FormatTimestamp(visible[pointIndex].Time).Substring(11, 5), Font, new Point(x + 1, scale.PlotArea.Bottom + 3), ThemeManager.currentTheme.Text);
                }
            }
            using (Pen lowPen = new Pen(lowColor))
            using (Pen highPen = new Pen(highColor))
            {
                // Each segment is a step: a horizontal run at the previous value, then a vertical
                // jump at the current x to the new value, done separately for Low and High.
                for (int pointIndex = 1; pointIndex < visibleCount; pointIndex++)
                {
                    float previousX = scale.PlotArea.Left + (pointIndex - 1) * pointSpacing;
                    float currentX = scale.PlotArea.Left + pointIndex * pointSpacing;
                    graphics.DrawLine(lowPen, previousX, toY(visible[pointIndex - 1].Low), currentX, toY(visible[pointIndex - 1].Low));
                    graphics.DrawLine(lowPen, currentX, toY(visible[pointIndex - 1].Low), currentX, toY(visible[pointIndex].Low));
                    graphics.DrawLine(highPen, previousX, toY(visible[pointIndex - 1].High),   currentX, toY(visible[pointIndex - 1].High));
                    graphics.DrawLine(highPen, currentX, toY(visible[pointIndex - 1].High),   currentX, toY(visible[pointIndex].High));
                }
            }

            // The tags show the newest visible point; the text from index 11 of its formatted time
            // is printed under the right edge of the plot.
            PricePoint last = visible[visibleCount - 1];
            DrawPriceTag(graphics, (instrument).FormatPrice(last.High),   toY(last.High),   scale.PlotArea.Right, highColor);
            DrawPriceTag(graphics, (instrument).FormatPrice(last.Low), toY(last.Low), scale.PlotArea.Right, lowColor);
            TextRenderer.DrawText(graphics, Formatter.FormatTimestamp(last.Time).Substring(11), Font, new Point(scale.PlotArea.Right - 2, scale.PlotArea.Bottom + 3), ThemeManager.currentTheme.Text);
        }

        private void DrawPriceTag(Graphics graphics, string text, float y, int left, Color color)
        {
            // The tag runs from just right of the plot to the control's right edge and is 14 px
            // tall, centred on y.
            var tag = new Rectangle(left + 1, (int)y - 7, Width - left - 1, 14);
            using (SolidBrush brush = new SolidBrush(color)) graphics.FillRectangle(brush, tag);
            TextRenderer.DrawText(graphics, text, Font, tag, Color.White, TextFormatFlags.VerticalCenter);
        }

        private sealed class ChartScale
        {
            public Rectangle PlotArea;
            public double MinValue, MaxValue;
            /// <summary>
            /// Linear map with y growing downward: MinValue lands on PlotArea.Bottom and MaxValue
            /// on PlotArea.Top; with Top 18 and Height 100, the midpoint value gives 118 - 50 = 68.
            /// </summary>
            public float ToScreenY(double value) { return (float)(PlotArea.Bottom - ((value - MinValue) / (this.MaxValue - MinValue)) * PlotArea.Height); }
        }
    }
}
