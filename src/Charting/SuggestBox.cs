/*
 * A popup search panel laid over a chart that filters an instrument list as the user types and
 * reports the chosen instrument or period code, plus a tool strip that raises an event on
 * right-button release. The constructor parents the panel to the chart, seeds the text box and
 * builds the first list. Every text change rebuilds the rows and re-runs the layout, which sizes
 * the panel to its rows and pins it near the chart's bottom-left corner. Enter, a list click,
 * Escape or focus leaving both inner controls ends it through Close. On a pick, Close runs before
 * OnPicked is raised.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using App;

namespace Charting
{
    public class SuggestBox : Panel
    {
        private const int PanelWidth = 240;
        /// <summary>
        /// Caps the total row count, including the period row, so a period match leaves room for at
        /// most nine instruments.
        /// </summary>
        private const int MaxSuggestions = 10;
        private Action<Instrument, string> picked;
        private Action<SuggestBox> closed;
        public readonly TextBox SearchBox;
        public readonly ListBox ResultList;
        private readonly ChartPanel chart;
        private readonly List<Instrument> instruments;
        /// <summary>
        /// Set once by Close. It stops later Resize or queued focus callbacks from laying out a
        /// removed panel, and makes a second Close do nothing.
        /// </summary>
        private bool isClosed;

        public event Action<Instrument, string> OnPicked
        {
            // The explicit accessors keep the handlers in a private field, so the class can invoke
            // it directly after a null check.
            add { picked = (Action<Instrument, string>)Delegate.Combine(picked, value); }
            remove { picked = (Action<Instrument, string>)Delegate.Remove(picked, value); }
        }

        public event Action<SuggestBox> Closed
        {
            add { closed = (Action<SuggestBox>)Delegate.Combine(closed, value); }
            remove { closed = (Action<SuggestBox>)Delegate.Remove(closed, value); }
        }

        public SuggestBox(ChartPanel chartPanel, List<Instrument> list, string initial)
        {
            chart = chartPanel;
            instruments = list;
            BackColor = ThemeManager.Palette.BorderColor;
            Padding = new Padding(1);

            SearchBox = new TextBox { BorderStyle = BorderStyle.FixedSingle };
            ResultList = new ListBox { BorderStyle = BorderStyle.None, IntegralHeight = false, ItemHeight = 18, DrawMode = DrawMode.OwnerDrawFixed };
            Font = new Font(Resources.StringTable.GetString13(), 9f);
            SearchBox.Font = Font;
            ResultList.Font = Font;

            ResultList.BackColor = ThemeManager.Palette.InputBack;
            ResultList.ForeColor = ThemeManager.Palette.InputFore;
            SearchBox.BackColor = ThemeManager.Palette.InputBack;
            SearchBox.ForeColor = ThemeManager.Palette.InputFore;

            Controls.Add(ResultList);
            Controls.Add(SearchBox);

            ResultList.DrawItem += OnDrawItem;
            SearchBox.TextChanged += OnSearchTextChanged;
            // Down and Up move the selection clamped to the list bounds: Down on the last row
            // stays there, Up on row 0 stays at 0. Suppressing the key press keeps the text box
            // from handling these keys itself.
            SearchBox.KeyDown += delegate(object sender, KeyEventArgs e)
            {
                if (e.KeyCode == Keys.Down) { if (ResultList.Items.Count > 0) ResultList.SelectedIndex = Math.Min(ResultList.Items.Count - 1, ResultList.SelectedIndex + 1); e.Handled = e.SuppressKeyPress = true; }
                else if (e.KeyCode == Keys.Up) { if (ResultList.Items.Count > 0) ResultList.SelectedIndex = Math.Max(0, ResultList.SelectedIndex - 1); e.Handled = e.SuppressKeyPress = true; }
                else if (e.KeyCode == Keys.Return) { CommitSelection(); e.Handled = e.SuppressKeyPress = true; }
                else if (e.KeyCode == Keys.Escape) { Close(); chart.Focus(); e.Handled = e.SuppressKeyPress = true; }
            };
            ResultList.MouseClick += OnResultClick;
            SearchBox.LostFocus += OnSearchBoxLostFocus;
            ResultList.LostFocus += OnResultListLostFocus;
            chart.Resize += OnChartResize;

            // The panel is parented and brought to the front before SearchBox.Focus, because a
            // control that is not yet in the chart's control tree cannot take focus.
            chart.Controls.Add(this);
            BringToFront();

            // Setting Text raises TextChanged only when the value actually changes, so the
            // explicit refresh below still builds the list when the initial text matches the
            // current one.
            SearchBox.Text = initial;
            RefreshSuggestions();
            SearchBox.Focus();
            // Places the caret at the end so typing appends to the seeded text.
            SearchBox.SelectionStart = SearchBox.Text.Length;
        }

        private void OnChartResize(object sender, EventArgs e)
        {
            UpdateLayout();
        }

        private static string Normalize(string value)
        {
            return (value ?? Resources.StringTable.GetString18()).ToUpperInvariant().Replace('İ', 'I').Replace('ı', 'I');
        }

        /// <summary>
        /// A row holds either an instrument in Entry or a period code in text; ToString supplies
        /// the row text returned by GetItemTexts.
        /// </summary>
        private class SuggestionItem
        {
            public Instrument Entry;
            public string text;

            public override string ToString()
            {
                return Entry == null ? text : Entry.Name;
            }
        }

        private void RefreshSuggestions()
        {
            string prefix = Normalize(SearchBox.Text.Trim());
            List<SuggestionItem> list = new List<SuggestionItem>();
            // The period row appears only when the whole normalized query equals a code, and it is
            // always the first row.
            string period = TimeFrames.AllPeriodCodes.FirstOrDefault(delegate(string s)
            {
                return s == prefix;
            });
            if (period != null) list.Add(new SuggestionItem { text = period });

            // An empty query yields no instrument rows.
            if (prefix.Length > 0)
            {
                List<Instrument> startsWith = new List<Instrument>();
                List<Instrument> contains = new List<Instrument>();
                // Names that start with the query rank ahead of names that contain it elsewhere or
                // whose suffix starts with it. For query "AB", "ABC" lands in the first group and
                // "XABY" in the second, and each group is sorted by name, ignoring case.
                foreach (Instrument g in instruments)
                {
                    string name = Normalize(g.Name);
                    if (name.StartsWith(prefix)) startsWith.Add(g);
                    else if (name.Contains(prefix) || Normalize(g.Suffix).StartsWith(prefix)) contains.Add(g);
                }
                Comparison<Instrument> sort = CompareByName;
                startsWith.Sort(sort);
                contains.Sort(sort);
                foreach (Instrument g in startsWith.Concat(contains))
                {
                    if (list.Count >= MaxSuggestions) break;
                    list.Add(new SuggestionItem { Entry = g });
                }
            }
            // Batching the updates avoids a repaint for each added row. Selecting row 0 means
            // Enter commits the top match.
            ResultList.BeginUpdate();
            ResultList.Items.Clear();
            foreach (SuggestionItem item in list) ResultList.Items.Add(item);
            ResultList.EndUpdate();
            if (ResultList.Items.Count > 0) ResultList.SelectedIndex = 0;
            UpdateLayout();
        }

        private static int CompareByName(Instrument g1, Instrument g2)
        {
            return string.Compare(g1.Name, g2.Name, StringComparison.OrdinalIgnoreCase);
        }

        private void UpdateLayout()
        {
            if (isClosed) return;
            // Height is the text box plus 18 pixels per row plus 2 for the one-pixel border. With
            // tbH 20 and 3 rows, lbH is 54 and h is 76. The search box sits at y 55 under the
            // list, and the panel sits at chart.Height - 22 - 76, never above y 2.
            int tbH = SearchBox.PreferredHeight;
            int lbH = ResultList.Items.Count * ResultList.ItemHeight;
            int h = tbH + lbH + 2;
            // The list is hidden when there are no rows, so the panel shrinks to just the search
            // box.
            ResultList.Visible = lbH > 0;
            SearchBox.SetBounds(1, h - tbH - 1, PanelWidth - 2, tbH);
            ResultList.SetBounds(1, 1, PanelWidth - 2, lbH);
            SetBounds(4, Math.Max(2, chart.Height - 18 - 4 - h), PanelWidth, h);
        }

        private void OnDrawItem(object sender, DrawItemEventArgs e)
        {
            // Index is -1 when an empty list is asked to paint.
            if (e.Index < 0) return;
            SuggestionItem item = (SuggestionItem)ResultList.Items[e.Index];
            bool selected = (e.State & DrawItemState.Selected) != 0;
            using (SolidBrush bg = new SolidBrush(selected ? ThemeManager.Palette.HighlightBack : ThemeManager.Palette.InputBack))
                e.Graphics.FillRectangle(bg, e.Bounds);
            Color fc = selected ? ThemeManager.Palette.HighlightFore : ThemeManager.Palette.InputFore;
            Color sec = selected ? ThemeManager.Palette.HighlightFore : ThemeManager.Palette.MutedFore;
            Rectangle tr = new Rectangle(e.Bounds.X + 6, e.Bounds.Y, e.Bounds.Width - 12, e.Bounds.Height);
            // Instrument rows show the name on the left and the suffix right-aligned in a muted
            // colour, ellipsized. Period rows show the code followed by its translated label.
            if (item.Entry != null)
            {
                TextRenderer.DrawText(e.Graphics, item.Entry.Name, Font, tr, fc, TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);
                if (item.Entry.Suffix.Length > 0) TextRenderer.DrawText(e.Graphics, item.Entry.Suffix, Font, tr, sec, TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter | TextFormatFlags.Right | TextFormatFlags.EndEllipsis);
            }
            else
            {
                TextRenderer.DrawText(e.Graphics, item.text + Resources.StringTable.GetString21() + Translations.Translate(TimeFrames.FormatPeriodLabel(item.text)), Font, tr, fc, TextFormatFlags.VerticalCenter);
            }
        }

        public void CommitSelection()
        {
            // With no selection, the first row is used. On an empty list the panel still closes,
            // but nothing is reported.
            SuggestionItem item = ResultList.SelectedItem as SuggestionItem;
            if (item == null && ResultList.Items.Count > 0) item = (SuggestionItem)ResultList.Items[0];
            Close();
            // Handlers receive a null Entry for a period row and a null text for an instrument
            // row.
            if (item != null && picked != null) picked(item.Entry, item.text);
        }

        public void Close()
        {
            if (isClosed) return;
            isClosed = true;
            chart.Resize -= OnChartResize;
            if (Parent != null) Parent.Controls.Remove(this);
            if (closed != null) closed(this);
            // Disposal is queued to the message loop, so the control is not disposed inside the
            // key or mouse handler that called Close.
            BeginInvoke((Action)Dispose);
        }

        public bool IsClosed()
        {
            return isClosed;
        }

        public string[] GetItemTexts()
        {
            return ResultList.Items.Cast<object>().Select(delegate(object o) { return o.ToString(); }).ToArray();
        }

        private void OnResultClick(object sender, MouseEventArgs e)
        {
            CommitSelection();
        }

        private void OnSearchTextChanged(object sender, EventArgs e)
        {
            RefreshSuggestions();
        }

        private void OnSearchBoxLostFocus(object sender, EventArgs e)
        {
            // The focus check is deferred so that focus moving between the search box and the list
            // has settled by then, and such a move does not close the panel.
            BeginInvoke((Action)CloseIfSearchFocusLost);
        }

        private void OnResultListLostFocus(object sender, EventArgs e)
        {
            BeginInvoke((Action)CloseIfListFocusLost);
        }

        private void CloseIfSearchFocusLost()
        {
            if (!ResultList.Focused && !SearchBox.Focused) Close();
        }

        private void CloseIfListFocusLost()
        {
            if (!ResultList.Focused && !SearchBox.Focused) Close();
        }
    }
}

namespace Charting
{
    /// <summary>
    /// A ToolStrip that, after normal mouse-up handling, raises RightClick with the release point
    /// in its client coordinates, only for the right button.
    /// </summary>
    public class RightClickToolStrip : ToolStrip
    {
        private Action<Point> rightClick;

        public event Action<Point> RightClick
        {
            add { rightClick = (Action<Point>)Delegate.Combine(rightClick, value); }
            remove { rightClick = (Action<Point>)Delegate.Remove(rightClick, value); }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button == MouseButtons.Right && rightClick != null) rightClick(e.Location);
        }
    }
}
