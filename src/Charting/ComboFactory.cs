/*
 * Builds two owner-drawn drop-down lists for chart line settings: one offering five dash styles
 * numbered 0 to 4 and one offering five widths from 1 to 5. Each item is painted as a sample
 * horizontal line by DrawLineItem, which hands the style to ChartPanel.ApplyDashStyle and the
 * width to the pen. The requested selection is clamped into the list, and each combo carries a
 * StringTable tag.
 */
using Resources;
using System;
using System.Drawing;
using System.Windows.Forms;
namespace Charting
{
    public static class ComboFactory
    {
        public static ComboBox CreateZeroBasedPicker(int selected)
        {
            var combo = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                DrawMode = DrawMode.OwnerDrawFixed,
                ItemHeight = 17,
                Width = 94,
                Tag = StringTable.LineStyleTag()
            };
            Int32 item;
            for (item = 0; item < 5; item++)
            {
                combo.Items.Add(item);
            }
            // Out-of-range requests are clamped: 7 selects index 4 and -2 selects index 0.
            combo.SelectedIndex = Math.Max(0, Math.Min(4, selected));
            combo.DrawItem += OnDrawStyleItem;
            return combo;
        }

        public static ComboBox CreateOneBasedPicker(int selected)
        {
            var combo = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                DrawMode = DrawMode.OwnerDrawFixed,
                ItemHeight = 17,
                Width = 70,
                Tag = StringTable.LineWidthTag()
            };
            Int32 item;
            for (item = 1; item <= 5; item++)
            {
                combo.Items.Add(item);
            }
            // Values start at 1, so a requested width of 3 selects index 2; 0 or less selects the
            // first item.
            combo.SelectedIndex = Math.Max(0, Math.Min(4, selected - 1));
            combo.DrawItem += OnDrawWidthItem;
            return combo;
        }

        static void DrawLineItem(DrawItemEventArgs e, Int32 style, Int32 width)
        {
            // An index of -1 comes with a paint request that has no item to draw.
            if (e.Index < 0) return;
            // The highlight applies only to rows in the open list; the closed box's edit part is
            // always drawn in the window colours.
            var highlighted = (e.State & DrawItemState.Selected) != 0
                && (e.State & DrawItemState.ComboBoxEdit) == 0;
            using (var brush = new SolidBrush(highlighted
                ? SystemColors.Highlight : SystemColors.Window))
                e.Graphics.FillRectangle(brush, e.Bounds);
            // The sample line runs across the item's vertical middle, 6 pixels in from each side.
            Int32 middle = e.Bounds.Top + e.Bounds.Height / 2;
            using (var pen = new Pen(highlighted
                ? SystemColors.HighlightText : SystemColors.WindowText, width))
            {
                ChartPanel.ApplyDashStyle(pen, style);
                e.Graphics.DrawLine(pen, e.Bounds.Left + 6, middle,
                    e.Bounds.Right - 6, middle);
            }
        }

        static void OnDrawStyleItem(object sender, DrawItemEventArgs e)
        {
            // The item index is the dash style, drawn at width 1.
            DrawLineItem(e, e.Index, 1);
        }

        static void OnDrawWidthItem(object sender, DrawItemEventArgs e)
        {
            // Solid style 0 with the index plus one as width, so the first item draws a 1-pixel
            // line to match its value.
            DrawLineItem(e, 0, e.Index + 1);
        }
    }

}
