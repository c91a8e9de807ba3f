/*
 * Shows a scrollable grid of fixed-height instrument cards, each with a name and time, two trade
 * buttons around a value stepper, two large price boxes and a footer of three figures. OnPaint
 * lays cards out in as many 171 px columns as fit and sizes the scrollbar to the rows. It skips
 * cards that are off screen. OnMouseClick redoes the same layout arithmetic to find the card and
 * the zone under the pointer. It raises ItemSelected, then either TradeRequested with -1 or +1, or
 * steps that card's value through AdjustPrice. The stepped value is kept per instrument in
 * adjustedValues and takes precedence over ValueProvider in GetPrice, so the stepper shows
 * whatever was last set for that instrument.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;

using Resources;

namespace App
{
    public class QuoteGrid : Panel
    {
        private static readonly Font titleFont = new Font(StringTable.GetString13(), 8.25f, FontStyle.Bold);
        private static readonly Font textFont = new Font(StringTable.GetString13(), 8.25f);
        private static readonly Font bigPriceFont = new Font(StringTable.GetString13(), 20f);
        private static readonly Font smallPriceFont = new Font(StringTable.GetString13(), 7.5f);
        /// <summary>
        /// CardHeight doubles as the row pitch for drawing, hit testing, scrolling and the wheel
        /// step, so changing it moves all of them together.
        /// </summary>
        public const int MaxCardWidth = 191;
        public const int CardHeight = 120;
        public const int DefaultScrollOffset = 0;

        /// <summary>
        /// Read anew on every paint and click; when null the grid behaves as empty.
        /// </summary>
        public System.Func<List<Instrument>> ItemsProvider;
        private Action<Instrument, int>         tradeRequested;
        private Action<Instrument>              itemSelected;
        public Func<Instrument, double>         ValueProvider;
        public Func<bool>              IsDarkTheme;
        /// <summary>
        /// Values set with the stepper, keyed by Instrument.DefaultName, so instruments sharing a
        /// DefaultName share one value.
        /// </summary>
        readonly Dictionary<string, double> adjustedValues = new Dictionary<string, double>();

        private readonly VScrollBar scrollBar = new VScrollBar { Dock = DockStyle.Right };
        private int scrollOffset;

        public event Action<Instrument, int> TradeRequested { add { tradeRequested += value; } remove { tradeRequested -= value; } }
        public event Action<Instrument>     ItemSelected { add { itemSelected += value; } remove { itemSelected -= value; } }

        /// <summary>
        /// Order of precedence: a stepped value, then ValueProvider, then a floor of MinStep or
        /// 0.01, whichever is larger.
        /// </summary>
        public double GetPrice(Instrument instrument)
        {
            double value;
            if (adjustedValues.TryGetValue(instrument.DefaultName, out value)) return value;
            if (ValueProvider == null) return System.Math.Max(instrument.MinStep, 0.01);
            return ValueProvider(instrument);
        }

        private void AdjustPrice(Instrument instrument, int steps)
        {
            // The step is MinStep only when it lies strictly between 0 and 1, otherwise 0.01.
            double step = (instrument.MinStep > 0 && instrument.MinStep < 1) ? instrument.MinStep : 0.01;
            // The result is rounded to two decimals, so with MinStep 0.005 a step from 0.10 gives
            // 0.105, which rounds to 0.1 or 0.11 under Math.Round's default midpoint rule rather
            // than moving by exactly one step.
            double value = System.Math.Round(GetPrice(instrument) + steps * step, 2);
            // Clamped to at most LotSize and at least max(MinStep, 0.01); the lower bound is
            // applied last, so it wins when LotSize is below it. Example: value 0.10, MinStep
            // 0.01, +1 gives 0.11.
            adjustedValues[instrument.DefaultName] = System.Math.Max(System.Math.Max(instrument.MinStep, 0.01), System.Math.Min(instrument.LotSize, value));
            Invalidate();
        }

        public QuoteGrid()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                     ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.White;
            Controls.Add(scrollBar);
            // Dragging the scrollbar sets the offset directly from its Value; the wheel goes
            // through ScrollTo, which clamps.
            scrollBar.Scroll     += delegate (object sender, ScrollEventArgs args) { scrollOffset = scrollBar.Value; Invalidate(); };
            // Each full 120-unit wheel notch moves half a card height, 60 px, and scrolling up
            // (positive Delta) lowers the offset; integer division drops any delta under 120.
            MouseWheel     += delegate (object sender, MouseEventArgs args) { ScrollTo(scrollOffset - args.Delta / 120 * (CardHeight + 2 * DefaultScrollOffset) / 2); };
        }

        private void ScrollTo(int offset)
        {
            // Maximum - LargeChange + 1 is the largest Value a WinForms scrollbar can reach by
            // user action, so the offset is clamped to the same limit the thumb has.
            int maxOffset = System.Math.Max(0, scrollBar.Maximum - scrollBar.LargeChange + 1);
            scrollOffset = System.Math.Max(0, System.Math.Min(maxOffset, offset));
            scrollBar.Value = scrollOffset;
            Invalidate();
        }

        private int   AvailableWidth()  { return Width - scrollBar.Width - 4; }
        /// <summary>
        /// Columns of at least 171 px, never fewer than one.
        /// </summary>
        private int   ColumnCount()  { return System.Math.Max(1, AvailableWidth() / 171); }
        /// <summary>
        /// With DefaultScrollOffset at 0 this is min(191, AvailableWidth / columns - 1): 579 px
        /// available gives 3 columns of 192 - 1 = 191 px.
        /// </summary>
        private int   CardWidth()  { return System.Math.Min(MaxCardWidth + 2 * DefaultScrollOffset, (AvailableWidth() / ColumnCount()) - (1 + 2 * DefaultScrollOffset)); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics graphics = e.Graphics;
            graphics.Clear(ThemeManager.currentTheme.Background);
            List<Instrument> items = ItemsProvider != null ? ItemsProvider() : new List<Instrument>();
            int columns = ColumnCount();
            // Ceiling division: 7 items in 3 columns need 3 rows, giving 3 * 120 + 4 = 364 px of
            // content.
            int rows = (items.Count + columns - 1) / columns;
            int contentHeight = rows * CardHeight + 4;
            scrollBar.Maximum    = System.Math.Max(0, contentHeight);
            // A page is the control height, so the thumb shows how much of the content fits on
            // screen.
            scrollBar.LargeChange= System.Math.Max(1, Height);
            scrollBar.SmallChange= 40;
            // When the content shrinks, for example fewer items or a taller window, the offset is
            // pulled back so the last row is not scrolled past.
            if (scrollOffset > System.Math.Max(0, contentHeight - Height)) scrollOffset = System.Math.Max(0, contentHeight - Height);
            for (int index = 0; index < items.Count; index++)
            {
                int x = 2 + (index % columns) * (CardWidth() + 1);
                // Cards are 1 px apart horizontally and touch vertically; the same x and y
                // arithmetic is inverted in OnMouseClick.
                int y = 2 + (index / columns) * CardHeight - scrollOffset;
                // Cards wholly above or below the visible area are not drawn.
                if (y + CardHeight < 0 || y > Height) continue;
                DrawCard(graphics, items[index], new Rectangle(x, y, CardWidth(), CardHeight));
            }
        }

        private static void DrawGradientBox(Graphics graphics, Rectangle box, Color border, Color top, Color bottom)
        {
            using (LinearGradientBrush brush = new LinearGradientBrush(box, top, bottom, LinearGradientMode.Vertical)) graphics.FillRectangle(brush, box);
            using (Pen pen = new Pen(border)) graphics.DrawRectangle(pen, box.X, box.Y, box.Width - 1, box.Height - 1);
        }

        private static void GetDirectionColors(int direction, out Color border, out Color gradientTop, out Color gradientBottom, out Color buttonFill)
        {
            // A positive direction gives a blue set, negative a red set, and zero a grey set
            // chosen by ThemeManager.IsDarkThemeActive.
            if (direction > 0) { border = Color.FromArgb(0, 0, 175); gradientTop = Color.FromArgb(47, 47, 222); gradientBottom = Color.FromArgb(16, 16, 191); buttonFill = Color.FromArgb(66, 66, 243); return; }
            if (direction < 0) { border = Color.FromArgb(160, 0, 0); gradientTop = Color.FromArgb(222, 47, 47); gradientBottom = Color.FromArgb(184, 9, 9); buttonFill = Color.FromArgb(241, 66, 66); return; }
            if (ThemeManager.IsDarkThemeActive) { border = Color.FromArgb(0x54, 0x54, 0x5a); gradientTop = Color.FromArgb(0x46, 0x46, 0x4c); gradientBottom = Color.FromArgb(0x38, 0x38, 0x3d); buttonFill = Color.FromArgb(0x40, 0x40, 0x46); }
            else { border = Color.FromArgb(164, 164, 164); gradientTop = Color.FromArgb(208, 208, 208); gradientBottom = Color.FromArgb(173, 173, 173); buttonFill = Color.FromArgb(230, 230, 230); }
        }

        private void DrawCard(Graphics graphics, Instrument instrument, Rectangle bounds)
        {
            using (var borderPen = new Pen(ThemeManager.SelectByTheme(Color.FromArgb(0xA0, 0xA0, 0xA0), ThemeManager.DarkPalette.Border))) graphics.DrawRectangle(borderPen, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
            TextRenderer.DrawText(graphics, instrument.Name, titleFont, new Rectangle(bounds.X + 3, bounds.Y + 1, 120, 15), ThemeManager.currentTheme.Text, TextFormatFlags.VerticalCenter);
            TextRenderer.DrawText(graphics, instrument.LastTimestamp > 0 ? Formatter.FormatTimestamp(instrument.LastTimestamp).Substring(11) : StringTable.GetString18(), textFont,
                                  new Rectangle(bounds.Right - 70, bounds.Y + 1, 67, 15), ThemeManager.currentTheme.Text, TextFormatFlags.Right | TextFormatFlags.VerticalCenter);

            Color border, gradientTop, gradientBottom, buttonFill;
            GetDirectionColors(instrument.Direction, out border, out gradientTop, out gradientBottom, out buttonFill);
            // A card is active when Direction is not zero: its buttons take the direction's fill
            // colour and white text.
            bool active = instrument.Direction != 0;
            // These rectangles set the click zones in OnMouseClick: left button at local x 3 to
            // 43, right button at width-43 to width-3, both at local y 22 to 42.
            var sellButton = new Rectangle(bounds.X + 3, bounds.Y + 22, 40, 20);
            var buyButton = new Rectangle(bounds.Right - 43, bounds.Y + 22, 40, 20);
            DrawGradientBox(graphics, sellButton, ThemeManager.SelectByTheme(Color.FromArgb(0xAC, 0xAC, 0xAC), ThemeManager.DarkPalette.Border), active ? buttonFill : ThemeManager.SelectByTheme(Color.FromArgb(0xF0, 0xF0, 0xF0), ThemeManager.DarkPalette.Disabled), active ? buttonFill : ThemeManager.SelectByTheme(Color.FromArgb(0xE5, 0xE5, 0xE5), ThemeManager.DarkPalette.Surface));
            DrawGradientBox(graphics, buyButton, ThemeManager.SelectByTheme(Color.FromArgb(0xAC, 0xAC, 0xAC), ThemeManager.DarkPalette.Border), active ? buttonFill : ThemeManager.SelectByTheme(Color.FromArgb(0xF0, 0xF0, 0xF0), ThemeManager.DarkPalette.Disabled), active ? buttonFill : ThemeManager.SelectByTheme(Color.FromArgb(0xE5, 0xE5, 0xE5), ThemeManager.DarkPalette.Surface));
            TextRenderer.DrawText(graphics, Translations.Translate(StringTable.GN()), textFont, sellButton, active ? Color.White : ThemeManager.currentTheme.Text, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            TextRenderer.DrawText(graphics, Translations.Translate(StringTable.Gn()), textFont, buyButton, active ? Color.White : ThemeManager.currentTheme.Text, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);

            // The stepper fills the gap between the buttons, from local x 45 to width-45, with a
            // 14 px arrow cell at each end that OnMouseClick treats as -1 and +1.
            var stepperBox = new Rectangle(sellButton.Right + 2, bounds.Y + 22, buyButton.Left - sellButton.Right - 4, 20);
            DrawGradientBox(graphics, stepperBox, ThemeManager.SelectByTheme(Color.FromArgb(0xAC, 0xAC, 0xAC), ThemeManager.DarkPalette.Border), ThemeManager.currentTheme.Background, ThemeManager.currentTheme.Background);
            TextRenderer.DrawText(graphics, StringTable.tb(),  textFont, new Rectangle(stepperBox.X, stepperBox.Y, 14, 20), ThemeManager.currentTheme.Text, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            TextRenderer.DrawText(graphics, StringTable.ado(),  textFont, new Rectangle(stepperBox.Right - 14, stepperBox.Y, 14, 20), ThemeManager.currentTheme.Text, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            TextRenderer.DrawText(graphics, Formatter.FormatScaled(GetPrice(instrument), instrument.Multiplier),  textFont, new Rectangle(stepperBox.X + 14, stepperBox.Y, stepperBox.Width - 28, 20), ThemeManager.currentTheme.Text, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);

            // The two price boxes split the card width less 7 px of margins, Bid on the left and
            // Ask on the right, coloured by direction.
            int priceBoxWidth = (bounds.Width - 7) / 2;
            var lowBox = new Rectangle(bounds.X + 3, bounds.Y + 44, priceBoxWidth, 43);
            var highBox = new Rectangle(bounds.Right - 4 - priceBoxWidth, bounds.Y + 44, priceBoxWidth, 43);
            DrawGradientBox(graphics, lowBox, border, gradientTop, gradientBottom); DrawGradientBox(graphics, highBox, border, gradientTop, gradientBottom);
            DrawSplitPrice(graphics, instrument, instrument.Bid,  lowBox, active);
            DrawSplitPrice(graphics, instrument, instrument.Ask, highBox, active);

            int footerTop = bounds.Y + 88;
            int columnWidth = (bounds.Width - 6) / 3;
            var leftCell = new Rectangle(bounds.X + 3, footerTop, columnWidth, 15);
            var middleCell = new Rectangle(bounds.X + 3 + columnWidth, footerTop, columnWidth, 15);
            var rightCell = new Rectangle(bounds.X + 3 + 2 * columnWidth, footerTop, columnWidth, 15);
            TextRenderer.DrawText(graphics, Translations.Translate(StringTable.adP()), textFont, leftCell, ThemeManager.currentTheme.Text, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            // The middle footer cell shows SpreadPoints only when Volume is above zero, otherwise
            // a placeholder string.
            TextRenderer.DrawText(graphics, Translations.Translate(StringTable.GetString3()) + StringTable.ds() + (instrument.Volume > 0 ? instrument.SpreadPoints.ToString() : StringTable.GetString239()), textFont, middleCell, ThemeManager.currentTheme.Text, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            TextRenderer.DrawText(graphics, Translations.Translate(StringTable.adp()), textFont, rightCell, ThemeManager.currentTheme.Text, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);

            int valueTop = footerTop + 15;
            using (Pen separatorPen = new Pen(ThemeManager.SelectByTheme(Color.FromArgb(0xC8, 0xC8, 0xC8), ThemeManager.DarkPalette.Grid))) { graphics.DrawLine(separatorPen, middleCell.X, footerTop, middleCell.X, valueTop + 14); graphics.DrawLine(separatorPen, rightCell.X, footerTop, rightCell.X, valueTop + 14); }
            TextRenderer.DrawText(graphics, instrument.FormatPrice(instrument.MinPrice), textFont, new Rectangle(leftCell.X, valueTop, columnWidth, 14), ThemeManager.currentTheme.Text, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            // MaxPercent is formatted with the invariant culture so the decimal separator does not
            // change with the user's locale.
            TextRenderer.DrawText(graphics, instrument.MaxPercent > 0 ? (StringTable.hP() + instrument.MaxPercent.ToString(StringTable.fK(), CultureInfo.InvariantCulture)) : StringTable.GetString18(), textFont, new Rectangle(middleCell.X, valueTop, columnWidth, 14), ThemeManager.currentTheme.Text, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            TextRenderer.DrawText(graphics, instrument.FormatPrice(instrument.MaxPrice), textFont, new Rectangle(rightCell.X, valueTop, columnWidth, 14), ThemeManager.currentTheme.Text, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }

        private static void DrawSplitPrice(Graphics graphics, Instrument instrument, double price, Rectangle box, bool active)
        {
            Color textColor = active ? Color.White : ThemeManager.currentTheme.Text;
            // A price of zero or less shows a placeholder string in the large font instead of
            // digits.
            if (price <= 0) { TextRenderer.DrawText(graphics, StringTable.GetString239(), bigPriceFont, box, textColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter); return; }
            string text = instrument.FormatPrice(price), head, body, tail;
            // With three or more decimals the last character becomes a small tail and the two
            // before it the large body: "1.23456" gives head "1.23", body "45", tail "6".
            // Otherwise the last two characters form the body and tail is
            // StringTable.GetString18().
            if (instrument.Decimals >= 3 && text.Length >= 4) { tail = text.Substring(text.Length - 1); body = text.Substring(text.Length - 3, 2); head = text.Substring(0, text.Length - 3); }
            else if (text.Length >= 3) { tail = StringTable.GetString18(); body = text.Substring(text.Length - 2); head = text.Substring(0, text.Length - 2); }
            else { tail = StringTable.GetString18(); body = text; head = StringTable.GetString18(); }
            Size headSize = TextRenderer.MeasureText(graphics, head, textFont, Size.Empty, TextFormatFlags.NoPadding);
            Size bodySize = TextRenderer.MeasureText(graphics, body, bigPriceFont, Size.Empty, TextFormatFlags.NoPadding);
            Size tailSize = tail.Length > 0 ? TextRenderer.MeasureText(graphics, tail, smallPriceFont, Size.Empty, TextFormatFlags.NoPadding) : Size.Empty;
            int totalWidth = headSize.Width + bodySize.Width + tailSize.Width + 2;
            // The head, body and tail are centred together, with at least a 2 px inset when they
            // are wider than the box.
            int x = box.X + System.Math.Max(2, (box.Width - totalWidth) / 2);
            // The head sits on a baseline 6 px above the box bottom, the body is centred
            // vertically, and the tail sits near the top, like a superscript.
            int baseline = box.Bottom - 6;
            TextRenderer.DrawText(graphics, head, textFont, new Point(x, baseline - headSize.Height), textColor, TextFormatFlags.NoPadding);
            x += headSize.Width + 1;
            TextRenderer.DrawText(graphics, body, bigPriceFont, new Point(x, box.Y + (box.Height - bodySize.Height) / 2 + 1), textColor, TextFormatFlags.NoPadding);
            x += bodySize.Width + 1;
            if (tail.Length > 0) TextRenderer.DrawText(graphics, tail, smallPriceFont, new Point(x, box.Y + 6), textColor, TextFormatFlags.NoPadding);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            List<Instrument> items = ItemsProvider != null ? ItemsProvider() : new List<Instrument>();
            int columns = ColumnCount();
            int cardWidth = CardWidth();
            // Integer division gives the column and row under the pointer; a click in the 1 px gap
            // right of a card falls to that card's column.
            int column = (e.X - 2) / (cardWidth + 1);
            int row = (e.Y + scrollOffset - 2) / CardHeight;
            int index = row * columns + column;
            // e.X below 2 is rejected because integer division truncates toward zero, so -1 /
            // (cardWidth + 1) would otherwise land in column 0.
            if (e.X < 2 || column >= columns || index < 0 || index >= items.Count) return;
            Instrument instrument = items[index];
            // Selection fires for a click anywhere on a card, before and apart from any button
            // handling.
            if (itemSelected != null) itemSelected(instrument);
            int localX = e.X - (2 + column * (cardWidth + 1));
            int localY = e.Y + scrollOffset - (2 + row * CardHeight);
            // Only the 20 px button row, local y 22 to 42, reacts further; the zones below mirror
            // the rectangles drawn in DrawCard and must change with them.
            if (localY < 22 || localY > 42) return;
            if (localX >= 3 && localX <= 43)        { if (tradeRequested != null) tradeRequested(instrument, -1); }
            else if (localX >= cardWidth - 43 && localX <= cardWidth - 3) { if (tradeRequested != null) tradeRequested(instrument, 1); }
            else if (localX >= 45 && localX <= 59)  { AdjustPrice(instrument, -1); }
            else if (localX >= cardWidth - 59 && localX <= cardWidth - 45) { AdjustPrice(instrument, 1); }
        }
    }
}
