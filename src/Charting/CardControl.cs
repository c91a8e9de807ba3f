/*
 * Paints a card model as a bold detail line, a dimmed subtitle, caption/value rows and a footer
 * pinned to the bottom edge. The Model setter asks for a repaint; OnPaint walks the model from top
 * to bottom, moving a running y position down after each line. A null model draws nothing but the
 * base background. All drawing is owner-drawn into a double buffer and redone on every resize, so
 * the footer and the right-aligned values follow the control's size.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Charting
{
    /// <summary>
    /// A card: a title line, a subtitle, a list of caption/value rows and a footer.
    /// </summary>
    public class CardControl : Control
    {
        public sealed class MetricItem
        {
            public string Caption;
            public string Value;
        }

        public sealed class CardModel
        {
            public string Detail;
            public string Subtitle;
            public string Footer;
            public readonly List<MetricItem> Items = new List<MetricItem>();
        }

        private CardModel model;

        public CardControl()
        {
            // UserPaint with AllPaintingInWmPaint and OptimizedDoubleBuffer puts all drawing in
            // OnPaint on an off-screen buffer; ResizeRedraw repaints the whole control on resize,
            // because the bottom footer and right-aligned values depend on the size.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
        }

        public CardModel Model
        {
            get { return model; }
            // Only a new assignment repaints; adding to the Items list of the current model does
            // not pass through here.
            set { model = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (model == null)
            {
                return;
            }
            Graphics g = e.Graphics;
            // The margin is 8 pixels on each side, so a 200-pixel-wide card gets a text width of
            // 184.
            int y = 8, width = ClientSize.Width - 16;
            using (Font bold = new Font(Font, FontStyle.Bold))
            {
                TextRenderer.DrawText(g, model.Detail ?? "", bold, new Rectangle(8, y, width, bold.Height), ForeColor, TextFormatFlags.EndEllipsis);
                y += bold.Height + 2;
                // An alpha of 160 draws secondary text as a faded copy of ForeColor.
                TextRenderer.DrawText(g, model.Subtitle ?? "", Font, new Rectangle(8, y, width, Font.Height), Color.FromArgb(160, ForeColor), TextFormatFlags.EndEllipsis);
                y += Font.Height + 8;
                foreach (MetricItem item in model.Items)
                {
                    TextRenderer.DrawText(g, item.Caption ?? "", Font, new Rectangle(8, y, width / 2, Font.Height), Color.FromArgb(160, ForeColor), TextFormatFlags.EndEllipsis);
                    // The value column takes width minus width / 2 so an odd width loses no pixel:
                    // a width of 185 gives a 92-pixel caption column and a 93-pixel value column
                    // starting at x 100.
                    TextRenderer.DrawText(g, item.Value ?? "", Font, new Rectangle(8 + width / 2, y, width - width / 2, Font.Height), ForeColor, TextFormatFlags.Right | TextFormatFlags.EndEllipsis);
                    y += Font.Height + 4;
                }
                // The footer's position comes from the client height alone, not from y, so it
                // stays at the bottom however many rows were drawn.
                TextRenderer.DrawText(g, model.Footer ?? "", Font, new Rectangle(8, ClientSize.Height - Font.Height - 8, width, Font.Height), Color.FromArgb(160, ForeColor), TextFormatFlags.EndEllipsis);
            }
        }
    }
}
