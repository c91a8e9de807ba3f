/*
 * Lets the user pick one of several Setting objects and edit the ordered list of item keys it
 * holds, using two owner-drawn lists. The left list offers the separator entry plus keys that are
 * in the setting's Items, are not already placed and exist in toolItems; the right list shows the
 * setting's current order. Each edit (add, remove, move, reset) builds a new list from the
 * right-hand rows, writes it back through SetItems, calls onChanged, then rebuilds both lists with
 * RefreshLists so the display always matches the stored setting. Rows show each key's tool item
 * icon and caption, or the bare key when no tool item matches.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using App;
using Resources;

namespace Charting
{
    /// <summary>Üst bar düzenini seçmek ve sıralamak için açılır pencere.</summary>
    public class PageOrderDialog : Form
    {
        private const string Separator = "-";
        /// <summary>
        /// Must hold at least one element: the constructor selects index 0, and CurrentSetting
        /// indexes this array directly.
        /// </summary>
        private readonly Setting[] settings;
        /// <summary>
        /// Maps item keys to tool items; used both to filter which keys appear and to draw their
        /// icon and caption.
        /// </summary>
        private readonly Dictionary<string, ToolStripItem> toolItems;
        /// <summary>
        /// Invoked after every change written to the current setting, including reset.
        /// </summary>
        private readonly Action onChanged;
        /// <summary>
        /// The setting chosen in the combo; while the combo has no selection (index -1) this falls
        /// back to the first setting.
        /// </summary>
        private Setting CurrentSetting
        {
            get { return settings[Math.Max(0, settingCombo.SelectedIndex)]; }
        }

        /// <summary>
        /// Static so the field initializers below can call it; owner-draw mode means rows are
        /// painted only by DrawEntry, and IntegralHeight false keeps the list at exactly 215×300
        /// pixels.
        /// </summary>
        private static ListBox CreateList()
        {
            return new ListBox { DrawMode = DrawMode.OwnerDrawFixed, ItemHeight = 22, IntegralHeight = false, Size = new Size(215, 300) };
        }

        private readonly ComboBox settingCombo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 220 };
        private readonly ListBox availableList = CreateList();
        private readonly ListBox orderList = CreateList();
        private readonly Button addButton = new Button();
        private readonly Button removeButton = new Button();
        private readonly Button upButton = new Button();
        private readonly Button downButton = new Button();
        private readonly Button resetButton = new Button();
        private readonly Button closeButton = new Button();

        public PageOrderDialog(Setting[] settings, Dictionary<string, ToolStripItem> toolItems, Action onChanged)
        {
            this.settings = settings;
            this.toolItems = toolItems;
            this.onChanged = onChanged;
            Text = Translations.Translate(StringTable.GetString1932());
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(660, 404);
            Font = new Font(StringTable.GetString13(), 9f);

            Controls.Add(new Label
            {
                Text = Translations.Translate(StringTable.GetString1933()) + StringTable.GetString703(),
                AutoSize = true,
                Location = new Point(12, 15)
            });
            settingCombo.Location = new Point(100, 11);
            foreach (Setting setting in this.settings)
                settingCombo.Items.Add(Translations.Translate(setting.Name));
            Controls.Add(new Label
            {
                Text = Translations.Translate(StringTable.GetString1934()) + StringTable.GetString703(),
                AutoSize = true,
                Location = new Point(12, 48)
            });
            Controls.Add(new Label
            {
                Text = Translations.Translate(StringTable.GetString1935()) + StringTable.GetString703(),
                AutoSize = true,
                Location = new Point(325, 48)
            });
            availableList.Location = new Point(12, 68);
            orderList.Location = new Point(325, 68);

            // Sets caption, position and a fixed 26-pixel height on a button and adds it to the
            // form.
            Action<Button, string, int, int, int> placeButton = delegate(Button button, string caption, int x, int y, int width)
            {
                button.Text = caption;
                button.Location = new Point(x, y);
                button.Size = new Size(width, 26);
                Controls.Add(button);
            };
            placeButton(addButton, Translations.Translate(StringTable.GetString1936()) + StringTable.GetString1937(), 235, 150, 84);
            placeButton(removeButton, StringTable.GetString1938() + Translations.Translate(StringTable.GetString948()), 235, 184, 84);
            placeButton(upButton, Translations.Translate(StringTable.GetString1939()), 552, 68, 96);
            placeButton(downButton, Translations.Translate(StringTable.GetString1940()), 552, 100, 96);
            placeButton(resetButton, Translations.Translate(StringTable.GetString25()), 552, 132, 96);
            placeButton(closeButton, Translations.Translate(StringTable.GetString12()), 552, 368, 96);
            Controls.AddRange(new Control[] { settingCombo, availableList, orderList });
            // Makes Escape close the dialog the same way as the close button.
            CancelButton = closeButton;
            closeButton.DialogResult = DialogResult.Cancel;

            // Both lists share one painter; the list is passed in so DrawEntry reads that list's
            // items and font.
            availableList.DrawItem += delegate(object sender, DrawItemEventArgs e) { DrawEntry(availableList, e); };
            orderList.DrawItem += delegate(object sender, DrawItemEventArgs e) { DrawEntry(orderList, e); };
            // Any change of setting discards both list selections (-1, -1) and reloads from the
            // newly chosen setting.
            settingCombo.SelectedIndexChanged += delegate { RefreshLists(-1, -1); };
            availableList.SelectedIndexChanged += delegate { UpdateButtons(); };
            orderList.SelectedIndexChanged += delegate { UpdateButtons(); };
            availableList.DoubleClick += delegate { AddSelected(); };
            orderList.DoubleClick += delegate { RemoveSelected(); };
            addButton.Click += delegate { AddSelected(); };
            removeButton.Click += delegate { RemoveSelected(); };
            upButton.Click += delegate { MoveSelected(-1); };
            downButton.Click += delegate { MoveSelected(1); };
            // Reset passes null to SetItems, notifies, then reloads the lists from whatever the
            // setting now holds.
            resetButton.Click += delegate
            {
                CurrentSetting.SetItems(null);
                this.onChanged();
                RefreshLists(-1, -1);
            };
            // Must run after the handlers above are attached: this raises SelectedIndexChanged,
            // which fills both lists for the first time.
            settingCombo.SelectedIndex = 0;
        }

        /// <summary>Listede gösterilecek öğe adı; öğe bulunamazsa anahtarın kendisi gösterilir.</summary>
        private static string GetDisplayText(ToolStripItem item, string key)
        {
            // A key with no tool item shows the key itself; text-only items show their text joined
            // to the tooltip; others prefer a string Tag, then the text if the tooltip is empty,
            // else the tooltip.
            if (item == null)
                return key;
            if (item.DisplayStyle == ToolStripItemDisplayStyle.Text)
                return item.Text + StringTable.GetString1941() + item.ToolTipText;
            string text = item.Tag as string;
            if (!string.IsNullOrEmpty(text))
                return text;
            if (string.IsNullOrEmpty(item.ToolTipText))
                return item.Text;
            return item.ToolTipText;
        }

        private void DrawEntry(ListBox list, DrawItemEventArgs e)
        {
            // DrawItem can arrive with index -1 (for instance on an empty list), so out-of-range
            // indexes draw nothing.
            if (e.Index < 0 || e.Index >= list.Items.Count)
                return;
            string text = (string)list.Items[e.Index];
            bool flag = (e.State & DrawItemState.Selected) != 0;
            using (SolidBrush solidBrush = new SolidBrush(flag ? ThemeManager.currentTheme.SelectedBack : ThemeManager.currentTheme.ListBack))
                e.Graphics.FillRectangle(solidBrush, e.Bounds);
            Color color = flag ? ThemeManager.currentTheme.SelectedFore : ThemeManager.currentTheme.ListFore;
            // Text starts 28 pixels in, leaving room for the 16-pixel icon drawn at 6 pixels from
            // the left edge.
            Rectangle rect = new Rectangle(e.Bounds.X + 28, e.Bounds.Y, e.Bounds.Width - 30, e.Bounds.Height);
            // The separator row gets a short horizontal line between x+6 and x+22 at mid-height
            // and a translated caption instead of an icon.
            if (text == StringTable.GetString239())
            {
                int y = e.Bounds.Y + (e.Bounds.Height / 2);
                using (Pen pen = new Pen(flag ? ThemeManager.currentTheme.SelectedFore : ThemeManager.currentTheme.SeparatorLine))
                {
                    e.Graphics.DrawLine(pen, e.Bounds.X + 6, y, e.Bounds.X + 22, y);
                }
                TextRenderer.DrawText(e.Graphics, Translations.Translate(StringTable.GetString1942()), list.Font, rect, flag ? color : ThemeManager.currentTheme.MutedFore, TextFormatFlags.VerticalCenter);
            }
            else
            {
                ToolStripItem value;
                // A missing key leaves value null, so no icon is drawn and GetDisplayText falls
                // back to the key.
                toolItems.TryGetValue(text, out value);
                if (value != null && value.Image != null)
                    e.Graphics.DrawImage(value.Image, e.Bounds.X + 6, e.Bounds.Y + 3, 16, 16);
                // NoPrefix keeps an ampersand in a caption visible instead of turning it into a
                // mnemonic underline.
                TextRenderer.DrawText(e.Graphics, GetDisplayText(value, text), list.Font, rect, color, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);
            }
            e.DrawFocusRectangle();
        }

        /// <summary>Seçili düzeni tüm öğelerle yeniden doldur: sol = kullanılabilir, sağ = şu anki sıra.</summary>
        private void RefreshLists(int availableIndex, int orderIndex)
        {
            // Negative indexes mean "leave that list unselected"; larger ones are clamped to the
            // last row below.
            List<string> list = CurrentSetting.CopyItems();
            orderList.BeginUpdate();
            orderList.Items.Clear();
            foreach (string text in list)
            {
                // Keys no longer in Items or toolItems are hidden here; since GetOrder reads only
                // visible rows, the next edit saves the order without them.
                if (text == StringTable.GetString239() || toolItems.ContainsKey(text) && CurrentSetting.Items.Contains(text))
                    orderList.Items.Add(text);
            }
            orderList.EndUpdate();
            availableList.BeginUpdate();
            availableList.Items.Clear();
            // The separator is always the first available row, so it can be added any number of
            // times, while every other key leaves this list once placed.
            availableList.Items.Add(StringTable.GetString239());
            foreach (string text2 in CurrentSetting.Items)
            {
                if (text2 != StringTable.GetString239() && toolItems.ContainsKey(text2) && !list.Contains(text2))
                    availableList.Items.Add(text2);
            }
            availableList.EndUpdate();
            // Example: adding the last of four available rows (index 3) leaves three rows, so the
            // selection is clamped to index 2.
            if (availableIndex >= 0 && availableList.Items.Count > 0)
                availableList.SelectedIndex = Math.Min(availableIndex, availableList.Items.Count - 1);
            if (orderIndex >= 0 && orderList.Items.Count > 0)
                orderList.SelectedIndex = Math.Min(orderIndex, orderList.Items.Count - 1);
            UpdateButtons();
        }

        private List<string> GetOrder()
        {
            List<string> list = new List<string>();
            foreach (object obj in orderList.Items)
            {
                list.Add((string)obj);
            }
            return list;
        }

        /// <summary>
        /// Every edit funnels through here so the setting and the onChanged callback stay in step
        /// with the lists.
        /// </summary>
        private void ApplyOrder(List<string> order)
        {
            CurrentSetting.SetItems(order);
            onChanged();
        }

        /// <summary>Düğmelerin etkinliğini liste seçimlerine göre günceller.</summary>
        private void UpdateButtons()
        {
            addButton.Enabled = availableList.SelectedIndex >= 0;
            removeButton.Enabled = orderList.SelectedIndex >= 0;
            // Up needs a row above the selection; down needs a row below it.
            upButton.Enabled = orderList.SelectedIndex > 0;
            downButton.Enabled = orderList.SelectedIndex >= 0 && orderList.SelectedIndex < orderList.Items.Count - 1;
        }

        private void AddSelected()
        {
            int selectedIndex = availableList.SelectedIndex;
            if (selectedIndex < 0)
                return;
            string text = (string)availableList.Items[selectedIndex];
            List<string> list = GetOrder();
            // Inserts just after the selected order row, or appends when nothing is selected.
            // Example: with four rows and row 1 selected, the new key goes to index 2 and becomes
            // the selected row.
            int num = orderList.SelectedIndex >= 0 ? orderList.SelectedIndex + 1 : list.Count;
            list.Insert(num, text);
            ApplyOrder(list);
            // Adding the separator keeps the left selection on it at index 0; other keys vanish
            // from the left list, so the same index then points at the next key.
            RefreshLists(text == StringTable.GetString239() ? 0 : selectedIndex, num);
        }

        private void RemoveSelected()
        {
            int selectedIndex = orderList.SelectedIndex;
            if (selectedIndex < 0)
                return;
            List<string> list = GetOrder();
            list.RemoveAt(selectedIndex);
            ApplyOrder(list);
            // Keeps the same index selected, which lands on the following row, or on the new last
            // row when the last one was removed.
            RefreshLists(-1, selectedIndex);
        }

        private void MoveSelected(int offset)
        {
            int selectedIndex = orderList.SelectedIndex;
            int num = selectedIndex + offset;
            // offset is -1 for up and +1 for down; a move past either end does nothing.
            if (selectedIndex < 0 || num < 0 || num >= orderList.Items.Count)
                return;
            List<string> list = GetOrder();
            string value = list[selectedIndex];
            // Swapping with the neighbour keeps every other row in place; the selection then
            // follows the moved key to index num.
            list[selectedIndex] = list[num];
            list[num] = value;
            ApplyOrder(list);
            RefreshLists(-1, num);
        }
    }
}
