/*
 * Provides the result list for SearchBox as a borderless, taskbar-less Form containing an
 * owner-drawn ListBox. SearchBox fills it with SetItems, sizes it with GetDesiredHeight, positions
 * it through Bounds and shows it; the rows are the Items entries followed by an optional note row.
 * Selection, MoveSelection and mouse picks all bound indices by Items.Count, so the note row can
 * never be chosen. A mouse press on an entry raises itemChosen.
 */
using App;
using ZalvaRa.Terminal;
using Resources;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Charting
{
    // Arama kutusunun altında etkinleşmeyen ayrı bir pencere olarak gösterilen,
    // tıklanarak seçilebilen sonuç listesi.
    public class SuggestionPopup : Form
    {
        private Action<TSunucu> itemChosen;
        /// <summary>
        /// Replaced wholesale by SetItems, which stores the caller's list reference; SearchBox
        /// reads it back when redisplaying after a failed search.
        /// </summary>
        public List<TSunucu> Items = new List<TSunucu>();
        private string noteText;
        /// <summary>
        /// The fixed 22 px row height feeds GetDesiredHeight; IntegralHeight is false so the list
        /// fills the exact height it is given.
        /// </summary>
        private readonly ListBox listBox = new ListBox
        {
            Dock = DockStyle.Fill,
            DrawMode = DrawMode.OwnerDrawFixed,
            ItemHeight = 22,
            BorderStyle = BorderStyle.None,
            IntegralHeight = false
        };

        public SuggestionPopup()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            BackColor = ThemeManager.SelectByTheme(SystemColors.ActiveBorder, ThemeManager.DarkPalette.Border);
            Padding = new Padding(1);
            Font = new System.Drawing.Font(StringTable.GetString13(), 9f);
            Controls.Add(listBox);
            listBox.DrawItem += this.OnListDrawItem;
            listBox.MouseDown += this.OnListMouseDown;
            listBox.MouseMove += this.OnListMouseMove;
        }

        /// <summary>
        /// Returning true makes Show leave the popup inactive so typing stays in the search box.
        /// </summary>
        protected override bool ShowWithoutActivation
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// ORs a fixed extended-style value into the base parameters before the window handle is
        /// created.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams createParams = base.CreateParams;
                createParams.ExStyle |= 134217856;
                return createParams;
            }
        }

        /// <summary>
        /// Window message 33 is answered with result 3 without base handling; every other message
        /// takes the default path.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 33)
            {
                m.Result = (IntPtr)3;
                return;
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Returns null when nothing is selected or the selection is on the note row.
        /// </summary>
        public TSunucu GetSelectedItem()
        {
            if (listBox.SelectedIndex < 0 || listBox.SelectedIndex >= Items.Count)
            {
                return null;
            }
            return Items[listBox.SelectedIndex];
        }

        /// <summary>
        /// Rows are rebuilt inside BeginUpdate/EndUpdate so the list repaints once; the first entry
        /// is preselected when any exist so Enter picks it.
        /// </summary>
        public void SetItems(List<TSunucu> items, string note)
        {
            Items = items;
            noteText = note;
            listBox.BeginUpdate();
            listBox.Items.Clear();
            foreach (TSunucu item in items)
            {
                listBox.Items.Add(item.Ad);
            }
            if (noteText != null)
            {
                listBox.Items.Add(noteText);
            }
            listBox.EndUpdate();
            if (items.Count > 0)
            {
                listBox.SelectedIndex = 0;
            }
        }

        // En fazla 10 satıra kadar kendini uzatır.
        public int GetDesiredHeight()
        {
            // Example: three items plus a note give 4 × 22 + 2 = 90; fifteen items give 10 × 22 +
            // 2 = 222; no rows still reserve one, 24. The added 2 covers the one-pixel padding at
            // top and bottom.
            return Math.Min(10, Math.Max(1, listBox.Items.Count)) * listBox.ItemHeight + 2;
        }

        /// <summary>
        /// The index is clamped to the item rows: from −1 with +1 it becomes 0, and +1 on the last
        /// item leaves it there.
        /// </summary>
        public void MoveSelection(int offset)
        {
            if (Items.Count == 0)
            {
                return;
            }
            listBox.SelectedIndex = Math.Max(0, Math.Min(Items.Count - 1, listBox.SelectedIndex + offset));
        }

        /// <summary>
        /// The note row is drawn italic in muted text with no selection colors. Item rows show the
        /// bold name on the left and the detail right-aligned in the remaining width.
        /// </summary>
        private void OnListDrawItem(object sender, DrawItemEventArgs e)
        {
            if (e.Index < 0)
            {
                return;
            }
            if (e.Index >= Items.Count)
            {
                using (SolidBrush noteBrush = new SolidBrush(ThemeManager.currentTheme.Background))
                {
                    e.Graphics.FillRectangle(noteBrush, e.Bounds);
                }
                TextRenderer.DrawText(e.Graphics, noteText, new System.Drawing.Font(Font, FontStyle.Italic), e.Bounds, ThemeManager.currentTheme.MutedText, TextFormatFlags.VerticalCenter);
                return;
            }
            TSunucu item = Items[e.Index];
            bool selected = !((e.State & DrawItemState.Selected) == 0);
            using (SolidBrush backBrush = new SolidBrush(selected ? ThemeManager.currentTheme.SelectedBack : ThemeManager.currentTheme.Background))
            {
                e.Graphics.FillRectangle(backBrush, e.Bounds);
            }
            Color nameColor = selected ? ThemeManager.currentTheme.SelectedFore : ThemeManager.currentTheme.Text;
            Color detailColor = selected ? ThemeManager.currentTheme.SelectedFore : ThemeManager.currentTheme.MutedText;
            Rectangle textBounds = new Rectangle(e.Bounds.X + 6, e.Bounds.Y, e.Bounds.Width - 12, e.Bounds.Height);
            using (System.Drawing.Font boldFont = new System.Drawing.Font(Font, FontStyle.Bold))
            {
                // Example: a 300 px row leaves 288 px of text; a name measuring 100 px gets 104
                // px, leaving 288 − 104 − 16 = 168 px for the detail, which is drawn only when it
                // exceeds 30.
                int nameWidth = Math.Min(textBounds.Width, TextRenderer.MeasureText(e.Graphics, item.Ad, boldFont, Size.Empty, TextFormatFlags.NoPadding).Width + 4);
                TextRenderer.DrawText(e.Graphics, item.Ad, boldFont, new Rectangle(textBounds.X, textBounds.Y, nameWidth, textBounds.Height), nameColor, TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
                // Falls back to Url when Kurum, with null replaced by a StringTable string, has
                // zero length.
                string detail = (item.Kurum ?? StringTable.GetString18()).Length > 0 ? item.Kurum : item.Url;
                int detailWidth = textBounds.Width - nameWidth - 16;
                if (detailWidth > 30)
                {
                    TextRenderer.DrawText(e.Graphics, detail, Font, new Rectangle(textBounds.Right - detailWidth, textBounds.Y, detailWidth, textBounds.Height), detailColor, TextFormatFlags.EndEllipsis | TextFormatFlags.Right | TextFormatFlags.VerticalCenter);
                }
            }
        }

        /// <summary>
        /// Chooses on press rather than on click; presses on the note row or on empty space (index
        /// −1) are ignored.
        /// </summary>
        private void OnListMouseDown(object sender, MouseEventArgs e)
        {
            int index = listBox.IndexFromPoint(e.Location);
            if (index >= 0 && index < Items.Count && itemChosen != null)
            {
                itemChosen(Items[index]);
            }
        }

        /// <summary>
        /// Selection follows the hovering mouse over item rows, so Enter in the search box picks
        /// the hovered entry.
        /// </summary>
        private void OnListMouseMove(object sender, MouseEventArgs e)
        {
            int index = listBox.IndexFromPoint(e.Location);
            if (index >= 0 && index < Items.Count && listBox.SelectedIndex != index)
            {
                listBox.SelectedIndex = index;
            }
        }

        public void AddItemChosen(Action<TSunucu> handler)
        {
            itemChosen = (Action<TSunucu>)Delegate.Combine(itemChosen, handler);
        }

        public void RemoveItemChosen(Action<TSunucu> handler)
        {
            itemChosen = (Action<TSunucu>)Delegate.Remove(itemChosen, handler);
        }
    }
}
