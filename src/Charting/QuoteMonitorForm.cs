/*
 * A tool window lists instruments with their bid, ask, spread and last-update time. It rebuilds
 * all rows from a supplied list, and can also update single rows by key when prices change. The
 * constructor restores the window position, the top-most flag and the font size from the terminal
 * settings. It then builds a context menu that writes changes back and saves them, and fills the
 * grid through RefreshItems. RefreshChangedItems only reaches rows that the last RefreshItems put
 * into the key map. Every close stores the window bounds for the next opening.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Resources;
using ZalvaRa.Terminal;
using App;
namespace Charting
{
    public class QuoteMonitorForm : Form
    {
        private readonly ZalvaRa.Terminal.TAyar settings;
        private readonly Func<List<Instrument>> itemsSource;
        private readonly SortableListView listView;
        /// <summary>
        /// Maps each instrument's DefaultName to its row and is rebuilt on every RefreshItems. If
        /// two instruments share a DefaultName, the later one keeps the key, and the earlier row
        /// stays visible but is no longer updated by key.
        /// </summary>
        private readonly Dictionary<string, ListViewItem> itemsByKey;
        /// <summary>
        /// Indexed by settings.AcilirYazi. The font menu gets one entry per size, reading its label
        /// from sizeNames by the same index.
        /// </summary>
        private static readonly float[] fontSizes = { 10f, 13f, 17f, 22f };

        public QuoteMonitorForm(TAyar terminalSettings, Func<List<Instrument>> source)
        {
            listView = SortableListView.CreateGrid(new ColumnSpec[] { ColumnSpec.Create(StringTable.GetString0(), 130), ColumnSpec.CreateRightAligned(StringTable.GetString1(), 130), ColumnSpec.CreateRightAligned(StringTable.GetString2(), 130), ColumnSpec.CreateRightAligned(StringTable.GetString3(), 70), ColumnSpec.CreateRightAligned(StringTable.GetString4(), 90) });
            itemsByKey = new Dictionary<string, ListViewItem>();
            settings = terminalSettings;
            itemsSource = source;
            Text = Translations.Translate(StringTable.GetString5());
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.Manual;
            KeyPreview = true;
            MinimumSize = new Size(260, 180);

            int[] saved = this.settings.AcilirKonum;
            // Saved bounds are used only with exactly four values and a width and height above
            // 150. For example, {10, 20, 100, 300} is rejected. Otherwise the default is 520x420,
            // placed 560 pixels left of the primary working area's right edge and 140 from the
            // top.
            Rectangle bounds = null != saved && 4 == saved.Length && saved[2] > 150 && saved[3] > 150 ? new Rectangle(saved[0], saved[1], saved[2], saved[3]) : new Rectangle(Screen.PrimaryScreen.WorkingArea.Right - 560, 140, 520, 420);
            Bounds = bounds;
            // If the restored rectangle overlaps no screen's working area, for example after a
            // monitor is removed, only the location moves to 120,120 and the size is kept.
            if (!Screen.AllScreens.Any(this.IntersectsScreen)) Location = new Point(120, 120);

            TopMost = settings.AcilirUstte;
            listView.Dock = DockStyle.Fill;
            listView.AutoFit(true);
            Controls.Add(listView);

            ApplyFontSize();

            ToolStripMenuItem topMostItem = new ToolStripMenuItem(Translations.Translate(StringTable.GetString6())) { Checked = TopMost, CheckOnClick = true };
            // Toggling changes the window at once and saves the flag immediately.
            topMostItem.CheckedChanged += delegate { TopMost = topMostItem.Checked; settings.AcilirUstte = topMostItem.Checked; settings.Save(); };

            ToolStripMenuItem fontMenuItem = new ToolStripMenuItem(Translations.Translate(StringTable.GetString7()));
            string[] sizeNames = { StringTable.GetString8(), StringTable.GetString9(), StringTable.GetString10(), StringTable.GetString11() };
            for (int sizeIndex = 0; sizeIndex < fontSizes.Length; sizeIndex++)
            {
                // The for-loop variable is shared by all iterations. Without this copy, every
                // click handler would see fontSizes.Length.
                int index = sizeIndex;
                ToolStripMenuItem sizeItem = new ToolStripMenuItem(Translations.Translate(sizeNames[sizeIndex]));
                sizeItem.Click += delegate { settings.AcilirYazi = index; settings.Save(); ApplyFontSize(); };
                fontMenuItem.DropDownItems.Add(sizeItem);
            }
            // Check marks are recomputed each time the menu opens, so the stored index is the one
            // shown. An out-of-range index checks nothing.
            fontMenuItem.DropDownOpening += delegate { for (int itemIndex = 0; itemIndex < fontMenuItem.DropDownItems.Count; itemIndex++) ((ToolStripMenuItem)fontMenuItem.DropDownItems[itemIndex]).Checked = itemIndex == this.settings.AcilirYazi; };

            ToolStripMenuItem closeItem = new ToolStripMenuItem(Translations.Translate(StringTable.GetString12()));
            closeItem.Click += OnCloseClick;
            listView.ContextMenuStrip = new ContextMenuStrip();
            listView.ContextMenuStrip.Items.AddRange(new ToolStripItem[] { topMostItem, fontMenuItem, new ToolStripSeparator(), closeItem });
            KeyDown += HandleKeyDown;
            FormClosing += HandleFormClosing;
            RefreshItems();
        }

        private void ApplyFontSize()
        {
            // Clamps the stored index, so 7 gives 22pt and -1 gives 10pt.
            int sizeIndex = Math.Max(0, Math.Min(fontSizes.Length - 1, settings.AcilirYazi));
            listView.Font = new Font(StringTable.GetString13(), fontSizes[sizeIndex], FontStyle.Bold);
            // small image list fixes the native row height
            listView.SmallImageList = new ImageList { ImageSize = new Size(1, (int)(fontSizes[sizeIndex] * 1.9f)) };
            // Each string is measured for its column's width, and both price columns use the same
            // sample. The width is text width plus 16, and it is also kept in the column Tag.
            string[] samples = { StringTable.GetString14(), StringTable.GetString15(), StringTable.GetString15(), StringTable.GetString16(), StringTable.GetString17() };
            for (int column = 0; column < samples.Length && column < listView.Columns.Count; column++)
            {
                int width = TextRenderer.MeasureText(samples[column], listView.Font).Width + 16;
                listView.Columns[column].Tag = width;
                listView.Columns[column].Width = width;
            }
            listView.FitColumns();
            listView.Invalidate();
        }

        public void RefreshItems()
        {
            listView.BeginUpdate();
            listView.Items.Clear();
            itemsByKey.Clear();
            foreach (Instrument instrument in itemsSource())
            {
                // The four value columns start with placeholder text until UpdateItem fills them.
                // Turning off item style lets each cell keep its own color.
                ListViewItem item = new ListViewItem(new[] { instrument.Name, StringTable.GetString18(), StringTable.GetString18(), StringTable.GetString18(), StringTable.GetString18() })
                {
                    Tag = instrument,
                    UseItemStyleForSubItems = false
                };
                listView.Items.Add(item);
                itemsByKey[instrument.DefaultName] = item;
                UpdateItem(item, instrument);
            }
            listView.EndUpdate();
            // Stripes are applied only after a full rebuild, once updating has ended.
            listView.ApplyStripes();
        }

        public void RefreshChangedItems(HashSet<string> changedKeys)
        {
            // Nothing happens while the window is disposed or hidden, and keys without a row are
            // ignored. Rows skipped here stay stale until a later update or a rebuild.
            if (IsDisposed || !Visible) return;
            foreach (string key in changedKeys)
                if (itemsByKey.TryGetValue(key, out ListViewItem item)) UpdateItem(item, (Instrument)item.Tag);
        }

        private static void UpdateItem(ListViewItem item, Instrument instrument)
        {
            // Bid and ask share one color based on the sign of Direction: positive, negative, or
            // the plain text color for zero.
            Color directionColor = instrument.Direction > 0 ? ThemeManager.currentTheme.PositiveColor : instrument.Direction < 0 ? ThemeManager.currentTheme.NegativeColor : ThemeManager.currentTheme.TextColor;
            SetCell(item, 1, instrument.FormatPrice(instrument.Bid), directionColor);
            SetCell(item, 2, instrument.FormatPrice(instrument.Ask), directionColor);
            // The spread shows only when Volume is positive. The time shows only for a positive
            // timestamp, read as Unix milliseconds and converted to local time.
            SetCell(item, 3, instrument.Volume > 0.0 ? instrument.SpreadPoints.ToString(CultureInfo.InvariantCulture) : StringTable.GetString18(), ThemeManager.currentTheme.TextColor);
            SetCell(item, 4, instrument.LastTimestamp > 0L ? DateTimeOffset.FromUnixTimeMilliseconds(instrument.LastTimestamp).LocalDateTime.ToString(StringTable.GetString19()) : StringTable.GetString18(), ThemeManager.currentTheme.DimTextColor);
        }

        private static void SetCell(ListViewItem item, int column, string text, Color color)
        {
            ListViewItem.ListViewSubItem subItem = item.SubItems[column];
            // Only values that differ are written, so unchanged cells are left untouched.
            if (subItem.Text != text) subItem.Text = text;
            if (subItem.ForeColor != color) subItem.ForeColor = color;
        }

        public int ItemCount => listView.Items.Count;

        private bool IntersectsScreen(Screen screen) => screen.WorkingArea.IntersectsWith(Bounds);

        private void OnCloseClick(object sender, EventArgs e) => Close();

        private void HandleKeyDown(object sender, KeyEventArgs e)
        {
            // With KeyPreview on, the form sees keys before the list does. Only Escape and F10
            // close it, and every other key passes through.
            if (e.KeyCode != Keys.Escape && e.KeyCode != Keys.F10) return;
            Close();
            e.Handled = true;
        }

        private void HandleFormClosing(object sender, FormClosingEventArgs e)
        {
            // Runs on every close, whatever the cause. The constructor reads these four values
            // back next time.
            settings.AcilirKonum = new[] { Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height };
            settings.Save();
        }
    }
}
