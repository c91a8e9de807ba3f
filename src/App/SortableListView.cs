/*
 * Owner-draws a details-view ListView, so rows, selection and headers follow static colours shared
 * by every instance. A column click sorts through a comparer that prefers numeric order, and the
 * list can share its width among its visible columns. The static Instances list gains each list in
 * the constructor and loses it on dispose, so a host can walk the live lists. PersistedStates maps
 * each StateKey to an auto-fit switch, so lists with the same key share one switch. Each column's
 * default width lives in its Tag, and a zero width marks a column as hidden throughout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace App
{
    /// <summary>
    /// Details-view list of the terminal: theme colours (set by ThemeManager.ApplyTheme), striped
    /// owner-drawn rows, click-to-sort columns and column widths that can follow the list's width
    /// (auto-fit, remembered per StateKey in PersistedStates).
    /// </summary>
    public class SortableListView : ListView
    {
        /// <summary>
        /// These colours apply to every list at once; a change shows at each list's next repaint.
        /// </summary>
        public static Color StripeColor = Color.FromArgb(235, 235, 235);
        public static Color PlainRowColor = Color.White;
        public static Color GroupRowColor = Color.FromArgb(222, 222, 222);
        public static Color GridColor = Color.FromArgb(180, 180, 180);
        /// <summary>
        /// Empty means headers are drawn by the system.
        /// </summary>
        public static Color HeaderFillColor = Color.Empty;
        public static Color HeaderTextColor = Color.Black;
        public static Color HeaderBorderColor = SystemColors.ControlDark;
        public static Color SelectionColor = SystemColors.Highlight;
        public static Color SelectedTextColor = SystemColors.HighlightText;
        public static Color InactiveSelectionColor = SystemColors.ControlLight;
        /// <summary>
        /// Empty means a selected cell in an unfocused list keeps its own text colour.
        /// </summary>
        public static Color UnfocusedTextColor = Color.Empty;

        /// <summary>Auto-fit switch per StateKey; filled from the settings at start-up.</summary>
        public static readonly Dictionary<string, bool> PersistedStates = new Dictionary<string, bool>();
        /// <summary>Every list not yet disposed, so a window can refit its lists on resize.</summary>
        public static readonly List<SortableListView> Instances = new List<SortableListView>();

        public string StateKey = string.Empty;
        public bool Sortable = true;
        /// <summary>
        /// -1 means nothing is sorted yet, so the first click on any column sorts ascending.
        /// </summary>
        private int sortColumn = -1;
        private bool sortDescending;

        /// <summary>
        /// OwnerDraw sends all painting through the OnDraw overrides below. HideSelection false
        /// keeps the selection painted, in the inactive colour, after focus leaves. DoubleBuffered
        /// cuts flicker when cells are repainted on every poll.
        /// </summary>
        public SortableListView()
        {
            View = View.Details;
            FullRowSelect = true;
            HideSelection = false;
            OwnerDraw = true;
            DoubleBuffered = true;
            Instances.Add(this);
        }

        protected override void Dispose(bool disposing)
        {
            // The list drops out of the static list before base disposal, so it is no longer
            // referenced there.
            Instances.Remove(this);
            base.Dispose(disposing);
        }

        /// <summary>One column per spec: its header translated, its width (0 when hidden),
        /// right-aligned when asked; the default width is kept in the column's Tag.</summary>
        public static SortableListView CreateGrid(ColumnSpec[] columns)
        {
            var grid = new SortableListView();
            foreach (ColumnSpec option in columns)
            {
                // A hidden column gets width 0, but its Tag still holds the spec width.
                ColumnHeader column = grid.Columns.Add(Translations.Translate(option.Header), option.Hidden ? 0 : option.Width,
                    option.AlignRight ? HorizontalAlignment.Right : HorizontalAlignment.Left);
                // An int Tag is what DefaultWidth looks for when fitting.
                column.Tag = option.Width;
            }
            return grid;
        }

        public ListViewItem AddRow(string[] values, object tag)
        {
            // UseItemStyleForSubItems false lets each cell carry its own colours, which
            // ApplyStripes and OnDrawSubItem rely on.
            var item = new ListViewItem(values) { Tag = tag, UseItemStyleForSubItems = false };
            Items.Add(item);
            return item;
        }

        /// <summary>A bold-drawn group row; its Tag is the given string, which marks it as a group.</summary>
        public ListViewItem AddGroupRow(string tag, string caption, string value)
        {
            // UseItemStyleForSubItems stays true here, so the row's BackColor applies to all its
            // cells. Because that colour differs from the list background, OnDrawSubItem keeps it
            // instead of striping.
            var item = new ListViewItem(new[] { caption, value }) { Tag = tag, BackColor = GroupRowColor };
            // A group row spans the grid: callers write to any of its columns.
            while (item.SubItems.Count < Columns.Count) item.SubItems.Add(string.Empty);
            Items.Add(item);
            return item;
        }

        /// <summary>Sets one cell's text and answers whether it changed (adding missing cells).</summary>
        public static bool SetSubItemText(ListViewItem item, int index, string text, bool invalidate)
        {
            // A null item is a no-op that returns false. Missing cells are added first: writing
            // index 11 of a 2-cell row adds empty cells 2 to 11.
            if (item == null) return false;
            while (item.SubItems.Count <= index) item.SubItems.Add(string.Empty);
            // Unchanged text returns false without touching the cell, which lets callers skip
            // recolouring.
            if (item.SubItems[index].Text == text) return false;
            item.SubItems[index].Text = text;
            // With invalidate true, only that row's rectangle is repainted. Items whose ListView
            // is not a SortableListView are skipped.
            if (invalidate) (item.ListView as SortableListView)?.InvalidateItem(item);
            return true;
        }

        public void InvalidateItem(ListViewItem item)
        {
            // Before the handle exists, or for a row of another list, there is nothing to repaint.
            if (item != null && item.ListView == this && IsHandleCreated) Invalidate(item.Bounds);
        }

        /// <summary>Alternate rows take the stripe colour, the others the plain one.</summary>
        public void ApplyStripes()
        {
            // Odd indexes get the stripe. A colour written here counts as the row's own colour in
            // OnDrawSubItem when it differs from both the list background and the window colour,
            // so such rows keep it after a sort moves them.
            for (int i = 0; i < Items.Count; i++)
            {
                Color back = (i & 1) == 1 ? StripeColor : PlainRowColor;
                Items[i].BackColor = back;
                foreach (ListViewItem.ListViewSubItem cell in Items[i].SubItems) cell.BackColor = back;
            }
        }

        /// <summary>
        /// Saved non-positive widths are ignored, and hidden columns (width 0) stay hidden. Surplus
        /// widths or surplus columns are left alone, so an array saved with fewer columns still
        /// sizes the first ones.
        /// </summary>
        public void SetColumnWidths(int[] widths)
        {
            if (widths == null) return;
            for (int i = 0; i < widths.Length && i < Columns.Count; i++)
            {
                if (widths[i] > 0 && Columns[i].Width > 0) Columns[i].Width = widths[i];
            }
        }

        public bool AutoFit()
        {
            bool on;
            // A key that was never set reads as off.
            return PersistedStates.TryGetValue(StateKey, out on) && on;
        }

        public void AutoFit(bool on)
        {
            // Turning auto-fit off leaves the current widths as they are.
            PersistedStates[StateKey] = on;
            if (on) FitColumns();
        }

        /// <summary>Shares the client width among the visible columns in proportion to their
        /// default widths; hidden (zero-width) columns stay hidden.</summary>
        public void FitColumns()
        {
            // Example: client width 152 leaves 150 to share. Visible defaults 90, 90 and 120
            // (total 300) become 45, 45 and 60.
            int available = ClientSize.Width - 2;
            int total = 0;
            foreach (ColumnHeader column in Columns) if (column.Width > 0) total += DefaultWidth(column);
            // When nothing is visible or the list is too narrow, the widths are left untouched.
            if (available <= 0 || total <= 0) return;
            int used = 0;
            ColumnHeader last = null;
            foreach (ColumnHeader column in Columns)
            {
                if (column.Width <= 0) continue;
                // Each column gets at least 1 pixel, because a width of 0 would mark it hidden for
                // good.
                column.Width = Math.Max(1, DefaultWidth(column) * available / total);
                used += column.Width;
                last = column;
            }
            // The last visible column takes the rounding remainder. Example: three defaults of 90
            // over 101 pixels give 33 each, 99 used, so the last becomes 35.
            if (last != null) last.Width = Math.Max(1, last.Width + available - used);
        }

        private static int DefaultWidth(ColumnHeader column)
        {
            // Columns that have no int Tag use their current width, so fitting keeps their present
            // proportions.
            return column.Tag is int ? (int)column.Tag : column.Width;
        }

        /// <summary>The given items, then a switch for column auto-fit.</summary>
        public static ContextMenuStrip BuildContextMenu(SortableListView list, ToolStripItem[] items)
        {
            // Each call returns a new menu whose handlers capture the given list.
            var menu = new ContextMenuStrip();
            if (items != null && items.Length > 0)
            {
                menu.Items.AddRange(items);
                menu.Items.Add(new ToolStripSeparator());
            }
            var fit = new ToolStripMenuItem(Translations.Translate("Auto Arrange"));
            // Toggles and stores the switch; turning it on fits the columns at once.
            fit.Click += (s, e) => list.AutoFit(!list.AutoFit());
            // The check mark is refreshed every time the menu opens, so a change made through
            // another list with the same StateKey shows.
            menu.Opening += (s, e) => fit.Checked = list.AutoFit();
            menu.Items.Add(fit);
            return menu;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // While auto-fit is on, widths that the user drags are replaced at the next resize.
            if (AutoFit()) FitColumns();
        }

        protected override void OnColumnClick(ColumnClickEventArgs e)
        {
            base.OnColumnClick(e);
            if (!Sortable) return;
            // Clicking the sorted column flips its direction; clicking any other column starts
            // ascending. Example: column 2 sorts ascending, again descending, a third time
            // ascending, then column 4 ascending.
            sortDescending = e.Column == sortColumn && !sortDescending;
            sortColumn = e.Column;
            // A new comparer is made on each click, because its column and direction are
            // read-only.
            ListViewItemSorter = new CellComparer(sortColumn, sortDescending);
            Sort();
        }

        /// <summary>Compares one column as numbers when both cells read as numbers, else as text.</summary>
        private sealed class CellComparer : IComparer
        {
            private readonly int column;
            private readonly bool descending;

            public CellComparer(int column, bool descending) { this.column = column; this.descending = descending; }

            public int Compare(object x, object y)
            {
                string a = Cell((ListViewItem)x), b = Cell((ListViewItem)y);
                double na, nb;
                // Numbers are compared only when both cells parse. Example: "10" against "9" puts
                // 9 first, but "10" against "abc" is compared as text. NumberStyles.Any with the
                // invariant culture reads "1,200.50" as 1200.5.
                int result = double.TryParse(a, NumberStyles.Any, CultureInfo.InvariantCulture, out na) && double.TryParse(b, NumberStyles.Any, CultureInfo.InvariantCulture, out nb)
                    ? na.CompareTo(nb) : string.Compare(a, b, StringComparison.CurrentCultureIgnoreCase);
                return descending ? -result : result;
            }

            private string Cell(ListViewItem item)
            {
                // Rows with fewer cells than the sorted column sort as empty text.
                return column < item.SubItems.Count ? item.SubItems[column].Text : string.Empty;
            }
        }

        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
        {
            // With no fill colour set, the header is drawn by the system.
            if (HeaderFillColor.IsEmpty) { e.DrawDefault = true; base.OnDrawColumnHeader(e); return; }
            using (var fill = new SolidBrush(HeaderFillColor)) e.Graphics.FillRectangle(fill, e.Bounds);
            // A one-pixel line on the right edge separates the header cells.
            using (var border = new Pen(HeaderBorderColor)) e.Graphics.DrawLine(border, e.Bounds.Right - 1, e.Bounds.Top, e.Bounds.Right - 1, e.Bounds.Bottom);
            // NoPrefix stops an & in a header from turning into a mnemonic underline. The text
            // follows the column's alignment and is cut with an ellipsis when the column is
            // narrow.
            TextRenderer.DrawText(e.Graphics, e.Header.Text, Font, Rectangle.Inflate(e.Bounds, -3, 0), HeaderTextColor,
                (e.Header.TextAlign == HorizontalAlignment.Right ? TextFormatFlags.Right : TextFormatFlags.Left) | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            base.OnDrawColumnHeader(e);
        }

        protected override void OnDrawItem(DrawListViewItemEventArgs e)
        {
            // Other views draw natively. In details view OnDrawSubItem paints the whole row, so
            // nothing is drawn for the item itself.
            if (View != View.Details) e.DrawDefault = true;
            base.OnDrawItem(e);
        }

        /// <summary>Selected rows take the selection colours (dimmer without focus); other rows
        /// keep a colour of their own, else alternate stripe and plain.</summary>
        protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
        {
            ListViewItem item = e.Item;
            bool selected = item.Selected;
            Color back, fore;
            if (selected)
            {
                // Without focus, selected rows use the dimmer inactive colour, and their text uses
                // UnfocusedTextColor or the cell's own colour.
                back = Focused ? SelectionColor : InactiveSelectionColor;
                fore = Focused ? SelectedTextColor : UnfocusedTextColor.IsEmpty ? e.SubItem.ForeColor : UnfocusedTextColor;
            }
            else
            {
                // A row's own colour only counts when it differs from both the list background and
                // the window colour. Otherwise the stripe comes from the current display index, so
                // stripes keep alternating after sorts and removals.
                Color own = item.UseItemStyleForSubItems ? item.BackColor : e.SubItem.BackColor;
                back = own != BackColor && own != SystemColors.Window ? own : (e.ItemIndex & 1) == 1 ? StripeColor : PlainRowColor;
                fore = item.UseItemStyleForSubItems ? item.ForeColor : e.SubItem.ForeColor;
            }
            using (var fill = new SolidBrush(back)) e.Graphics.FillRectangle(fill, e.Bounds);
            // Grid lines are drawn by hand on each cell's right edge, in GridColor.
            if (GridLines) using (var grid = new Pen(GridColor)) e.Graphics.DrawLine(grid, e.Bounds.Right - 1, e.Bounds.Top, e.Bounds.Right - 1, e.Bounds.Bottom - 1);
            // Leaves three pixels of padding on each side of the text.
            Rectangle text = Rectangle.Inflate(e.Bounds, -3, 0);
            // The rows name their image by key (ImageKey), which leaves ImageIndex at -1.
            int image = SmallImageList == null ? -1 : item.ImageIndex >= 0 ? item.ImageIndex : SmallImageList.Images.IndexOfKey(item.ImageKey);
            // Only the first column shows the image, and its text then starts after the image plus
            // a 2-pixel gap. An index outside the image list, or a key that is not found (-1),
            // draws no image.
            if (e.ColumnIndex == 0 && image >= 0 && image < SmallImageList.Images.Count)
            {
                SmallImageList.Draw(e.Graphics, e.Bounds.X + 2, e.Bounds.Y + (e.Bounds.Height - SmallImageList.ImageSize.Height) / 2, image);
                text.X += SmallImageList.ImageSize.Width + 2; text.Width -= SmallImageList.ImageSize.Width + 2;
            }
            // SingleLine keeps multi-line cell text on one row.
            TextRenderer.DrawText(e.Graphics, e.SubItem.Text, e.SubItem.Font ?? Font, text, fore,
                (Columns[e.ColumnIndex].TextAlign == HorizontalAlignment.Right ? TextFormatFlags.Right : TextFormatFlags.Left) | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
            base.OnDrawSubItem(e);
        }
    }
}
