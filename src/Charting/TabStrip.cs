/*
 * Draws a custom strip of document tabs for a DocumentTabPanel and turns mouse input into
 * activate, close, single-view and restore requests on it. OnPaint lays the tabs out left to right
 * and records each rectangle in tabRects. Hit testing and the close-box checks in the mouse
 * handlers read those rectangles, so they reflect the layout of the last paint. Mouse move and
 * leave update the hover fields and repaint only when one of them changes. A restore button
 * appears at the right end only while the manager reports siblings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using App;
using Resources;

namespace Charting
{
    public class TabStrip : Control
    {
        /// <summary>
        /// Supplies Charts, ActiveDocument and the layout commands. Every click action is delegated
        /// to it.
        /// </summary>
        private readonly DocumentTabPanel tabManager;

        private readonly List<Rectangle> tabRects = new List<Rectangle>();

        /// <summary>
        /// Left as Empty when no restore button is drawn. An empty rectangle contains no point, so
        /// clicks and hovers on it never match.
        /// </summary>
        private Rectangle addButtonRect = Rectangle.Empty;

        /// <summary>
        /// A value of -1 means the pointer is over no tab.
        /// </summary>
        private int hoveredTabIndex = -1;

        private bool isCloseButtonHovered;

        private bool isAddButtonHovered;

        private readonly ToolTip toolTip = new ToolTip();

        /// <summary>
        /// Cached so that SetToolTip is called only when the text actually changes.
        /// </summary>
        private string currentTooltip = StringTable.GetString18();

        public TabStrip(DocumentTabPanel tabManager)
        {
            this.tabManager = tabManager;
            // Tabs are drawn Height - 2 = 20 pixels tall.
            Height = 22;
            // Double-buffered custom painting. ResizeRedraw makes the right-anchored restore
            // button get recomputed after a resize.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Font = new Font(StringTable.GetString13(), 9f);
            BackColor = ThemeManager.Palette.Panel;
        }

        /// <summary>
        /// The close box is 14 pixels wide, ends 3 pixels before the tab's right edge and is inset
        /// 3 pixels at the top and bottom. For a tab at x=2, 80 wide and 20 tall, the box is (65,
        /// 3, 14, 14).
        /// </summary>
        private static Rectangle CloseRect(Rectangle tab)
        {
            return new Rectangle(tab.Right - 17, tab.Y + 3, 14, tab.Height - 6);
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            Graphics g = pe.Graphics;
            g.Clear(BackColor);
            // Cleared here and refilled in document order, so index i of tabRects is always
            // Charts[i] as of the last paint.
            tabRects.Clear();
            int x = 2;
            for (int i = 0; i < tabManager.Charts.Count; i++)
            {
                ChartPanel tab = tabManager.Charts[i];
                string text = tab.GetTitle();
                // The 30 extra pixels make room for the 4-pixel left text margin and the close
                // box. With 50-pixel text, the tab is 80 wide and the text area is 58 wide.
                int w = TextRenderer.MeasureText(g, text, Font).Width + 30;
                Rectangle tabRect = new Rectangle(x, 0, w, Height - 2);
                tabRects.Add(tabRect);
                bool isActive = (object)tab == (object)tabManager.ActiveDocument;
                // Fill priority is the active tab, then the hovered tab, then the background
                // color.
                var b2 = new SolidBrush(isActive ? ThemeManager.Palette.Selection : ((i == hoveredTabIndex) ? ThemeManager.Palette.SelectionLight : BackColor));
                try
                {
                    g.FillRectangle(b2, (Rectangle)tabRect);
                }
                finally
                {
                    if (b2 != null)
                    {
                        b2.Dispose();
                    }
                }
                // The active tab gets a border on its left, right and bottom. Other tabs get only
                // a short divider on the right, inset 4 pixels at each end.
                if (isActive)
                {
                    var p = new Pen(ThemeManager.Palette.Accent);
                    try
                    {
                        g.DrawLine(p, tabRect.Left, tabRect.Top, tabRect.Left, tabRect.Bottom);
                        g.DrawLine(p, tabRect.Right, tabRect.Top, tabRect.Right, tabRect.Bottom);
                        g.DrawLine(p, tabRect.Left, tabRect.Bottom, tabRect.Right, tabRect.Bottom);
                    }
                    finally
                    {
                        if (p != null)
                        {
                            p.Dispose();
                        }
                    }
                }
                else
                {
                    var p2 = new Pen(ThemeManager.Palette.Accent);
                    try
                    {
                        g.DrawLine(p2, tabRect.Right, tabRect.Top + 4, tabRect.Right, tabRect.Bottom - 4);
                    }
                    finally
                    {
                        if (p2 != null)
                        {
                            p2.Dispose();
                        }
                    }
                }
                TextRenderer.DrawText(g, text, Font, new Rectangle(tabRect.X + 4, tabRect.Y, tabRect.Width - 22, tabRect.Height), ThemeManager.Palette.ButtonText, TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter);
                Rectangle closeRect = CloseRect(tabRect);
                // The close box turns red only on the hovered tab and only while the pointer is
                // inside that box.
                bool closeHovered = i == hoveredTabIndex && isCloseButtonHovered;
                if (closeHovered)
                {
                    var b8 = new SolidBrush(Color.FromArgb(232, 17, 35));
                    try
                    {
                        g.FillRectangle(b8, (Rectangle)closeRect);
                    }
                    finally
                    {
                        if (b8 != null)
                        {
                            b8.Dispose();
                        }
                    }
                }
                // The glyph is white on red, normal text color on the active or hovered tab, and
                // dim text color elsewhere.
                DocumentTabPanel.DrawButtonGlyph(g, closeRect, true, closeHovered ? Color.White : ((isActive || i == hoveredTabIndex) ? ThemeManager.Palette.ButtonText : ThemeManager.Palette.TextDim), 3);
                // Each tab is followed by a 1-pixel gap, so the tab rectangles never overlap.
                x += (w + 1);
            }
            // Reset on every paint so a button that is no longer drawn cannot still be hovered or
            // clicked.
            addButtonRect = Rectangle.Empty;
            if (tabManager.HasSiblings)
            {
                // Anchored 24 pixels from the right edge, independent of where the tabs end.
                addButtonRect = new Rectangle(Width - 24, 2, 20, Height - 5);
                if (isAddButtonHovered)
                {
                    var b9 = new SolidBrush(ThemeManager.Palette.SelectionLight);
                    try
                    {
                        g.FillRectangle(b9, (Rectangle)addButtonRect);
                    }
                    finally
                    {
                        if (b9 != null)
                        {
                            b9.Dispose();
                        }
                    }
                }
                DocumentTabPanel.DrawRestoreIcon(g, addButtonRect, ThemeManager.Palette.ButtonText);
            }
            // A full-width line along the top edge of the strip.
            var sepPen = new Pen(ThemeManager.Palette.Accent);
            try
            {
                g.DrawLine(sepPen, 0, 0, Width, 0);
            }
            finally
            {
                if (sepPen != null)
                {
                    sepPen.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the index of the first tab rectangle containing the point, or -1 if none does.
        /// </summary>
        private int HitTest(Point p)
        {
            for (int i = 0; i < tabRects.Count; i++)
            {
                if (((Rectangle)tabRects[i]).Contains(p))
                {
                    return i;
                }
            }
            return -1;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            int idx = HitTest(e.Location);
            // The close-box hover can only be true inside the hovered tab.
            bool closeHover = idx >= 0 && CloseRect((Rectangle)tabRects[idx]).Contains(e.Location);
            bool addHover = addButtonRect.Contains(e.Location);
            // Invalidates only when any hover state changed, so ordinary movement within one
            // region does not repaint.
            if (idx != hoveredTabIndex || closeHover != isCloseButtonHovered || addHover != isAddButtonHovered)
            {
                hoveredTabIndex = idx;
                isCloseButtonHovered = closeHover;
                isAddButtonHovered = addHover;
                Invalidate();
            }
            // The close label takes priority, then the restore label, otherwise the default text.
            string tip = closeHover ? Translations.Translate(StringTable.GetString12()) : (addHover ? Translations.Translate(StringTable.GetRestoreText()) : StringTable.GetString18());
            if (tip != currentTooltip)
            {
                currentTooltip = tip;
                toolTip.SetToolTip(this, tip);
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            // Clears all hover state so nothing stays highlighted after the pointer leaves.
            hoveredTabIndex = -1;
            isCloseButtonHovered = (isAddButtonHovered = false);
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // The restore button is checked before tab hit testing and takes the click.
            if (e.Button == MouseButtons.Left && addButtonRect.Contains(e.Location))
            {
                tabManager.RestoreLayout();
                return;
            }
            int i = HitTest(e.Location);
            // The count check guards against documents removed since the last paint, which would
            // make tabRects longer than Charts.
            if (i >= 0 && i < tabManager.Charts.Count)
            {
                var tab = tabManager.Charts[i];
                // A middle click closes from anywhere on the tab, while a left click closes only
                // on the close box.
                if (e.Button == MouseButtons.Middle)
                {
                    tabManager.RequestClose(tab);
                    return;
                }
                if (e.Button == MouseButtons.Left && CloseRect((Rectangle)tabRects[i]).Contains(e.Location))
                {
                    tabManager.RequestClose(tab);
                    return;
                }
                // Any other click first activates the tab. A right click then also opens a menu.
                tabManager.ActivateDocument(tab);
                if (e.Button == MouseButtons.Right)
                {
                    var menu = new ContextMenuStrip();
                    // "Single view" is offered only when the panel is not already in single view,
                    // and "Restore" only when siblings exist.
                    if (!tabManager.IsSingleView)
                    {
                        menu.Items.Add(Translations.Translate(StringTable.GetSingleViewText()), null, delegate
                        {
                            tabManager.ShowSingle(tab);
                        });
                    }
                    if (tabManager.HasSiblings)
                    {
                        menu.Items.Add(Translations.Translate(StringTable.GetRestoreText()), null, delegate
                        {
                            tabManager.RestoreLayout();
                        });
                    }
                    // A separator is added only if an item came before it, so the close item never
                    // follows a stray separator.
                    if (menu.Items.Count > 0)
                    {
                        menu.Items.Add(new ToolStripSeparator());
                    }
                    // Close is always offered, whatever the layout.
                    menu.Items.Add(Translations.Translate(StringTable.GetString12()), null, delegate
                    {
                        tabManager.RequestClose(tab);
                    });
                    menu.Show(this, e.Location);
                }
            }
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            // A left double-click toggles between single view of the clicked tab and the restored
            // layout.
            if (e.Button != MouseButtons.Left)
            {
                return;
            }
            int i = HitTest(e.Location);
            // Double-clicks on the close box are excluded so they do not also toggle the layout.
            if (i >= 0 && i < tabManager.Charts.Count && !CloseRect((Rectangle)tabRects[i]).Contains(e.Location))
            {
                if (tabManager.IsSingleView)
                {
                    tabManager.RestoreLayout();
                }
                else
                {
                    tabManager.ShowSingle(tabManager.Charts[i]);
                }
            }
        }
    }
}
