/*
 * Provides a WinForms control that shows a color swatch with the color's name and lets the user
 * choose a color in several ways: a fixed grid of named colors (opened by clicking the swatch), a
 * searchable list of known colors (opened by clicking the rest of the control or by keys), or the
 * system color dialog. Both popups are built as panels and shown through ShowDropDown, which
 * closes any popup still open in the dropDown field first. Every choice made in the control goes
 * through SetColorAndNotify, which sets SelectedArgb (updating Text and repainting) and then
 * raises ValueChanged. Colors are plain ARGB ints, and an alpha byte of 0 is the None state, which
 * is offered only when allowNone is set. The nested grid reads the owner's selectedArgb to mark
 * the current cell and reports clicks through its own ValueChanged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Charting
{
    /// <summary> Button allows picking predefined or custom color, or none color if allowed. </summary>
    public class ColorPickerControl : Control
    {
        private const int CellSize = 18; // color cell size
        private const int ColumnCount = 8; // cols count
        /// <summary>
        /// Win32 edit-control message that sets the grey hint text of a TextBox; it is sent by
        /// SetCueBanner.
        /// </summary>
        private const int EM_SETCUEBANNER = 0x1501;
        /// <summary>
        /// Lazily built cache behind KnownColors; it is shared by all instances and filled once, on
        /// first read.
        /// </summary>
        private static List<KeyValuePair<string, int>> knownColors;
        /// <summary>
        /// Declared with a string lParam so the cue text is marshalled as a Unicode pointer for
        /// EM_SETCUEBANNER.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, string lParam);
        /// <summary> List of all known colors in {Name, Value} format. </summary>
        public static List<KeyValuePair<string, int>> KnownColors
        {
            // Builds the list on first access and returns the same list instance on later calls,
            // so callers share it and must not modify it.
            get
            {
                if (knownColors != null) return knownColors;
                var list = new List<KeyValuePair<string, int>>();
                // The seen set keeps only the first name for each ARGB value in KnownColor enum
                // order, so two names with equal values (such as Aqua and Cyan) yield one entry.
                // Lookups by value therefore return that first name.
                var seen = new HashSet<int>(); foreach (var known in (KnownColor[]) Enum.GetValues(typeof(KnownColor))) {
                    var color = Color.FromKnownColor(known);
                    // System colors are left out because their values follow the current theme,
                    // and Transparent is left out because alpha 0 is reserved for the None state.
                    if (!color.IsSystemColor && known != KnownColor.Transparent && seen.Add(color.ToArgb()))
                        list.Add(new KeyValuePair<string, int>(color.Name, color.ToArgb()));
                }
                // Assigning inside the return stores the list in the cache and returns it in one
                // step.
                return knownColors = list;
            }
        }
        /// <summary> True if color is None (alpha==0). </summary>
        public static bool IsTransparent(int argb) { return (argb >> 24) == 0; }
        /// <summary> Get color name if any, RGB components otherwise. </summary>
        public static string ColorName(int argb)
        {
            // Alpha 0 is checked first, so any transparent value, whatever its RGB bytes, is named
            // by uC() rather than by a known color.
            if (IsTransparent(argb)) return Resources.StringTable.uC();
            // Linear search over the cached list; the first name with an equal ARGB wins.
            foreach (var item in KnownColors)
                if (item.Value == argb) return item.Key; var color = Color.FromArgb(argb);
            // Unnamed colors become the three decimal components joined by fn(); for example, an
            // opaque color with R=10, G=20, B=30 gives "10", fn(), "20", fn(), "30". Alpha is not
            // part of the text.
            return color.R + Resources.StringTable.fn() + color.G + Resources.StringTable.fn() + color.B;
        }
        /// <summary> Occurs after color changed. </summary>
        public event Action<int> ValueChanged;
        /// <summary>
        /// Fixed at construction; it decides whether the palette gets the extra button, the search
        /// list gets the uC() entry, and SelectByName accepts uC().
        /// </summary>
        private readonly bool allowNone;
        /// <summary>
        /// Starts as opaque red, so a new control is never in the None state until a value is set.
        /// </summary>
        private int selectedArgb = Color.Red.ToArgb();
        /// <summary>
        /// The popup currently open, or null once it has closed; ShowDropDown closes it before
        /// opening another.
        /// </summary>
        public ToolStripDropDown dropDown;
        private ToolStripDropDown closedDropDown; // disposed once the next popup is shown
        /// <summary> Create instance. </summary>
        /// <param name="allowNone"> Whether None color available. </param>
        public ColorPickerControl(bool allowNone)
        {
            // Must be set before any popup is built, since both popups read it.
            this.allowNone = allowNone;
            // UserPaint with double buffering lets OnPaint draw everything, ResizeRedraw repaints
            // on any resize, and Selectable lets the control take focus for the key handling
            // below.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                ControlStyles.Selectable | ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer, true);
            // Default size fits the 26-pixel swatch, the text and the drop arrow drawn in OnPaint.
            Size = new Size(160, 22); TabStop = true; Font = SystemFonts.MessageBoxFont;
        }
        /// <summary> Currently selected color. </summary>
        public int SelectedArgb
        {
            get { return selectedArgb; }
            set
            {
                // Text is what OnPaint draws: the translated uC() string when transparent,
                // otherwise the known name or the R, G, B text from ColorName. Setting this
                // property alone does not raise ValueChanged.
                selectedArgb = value; Text = IsTransparent(value) ? App.Translations.Translate(Resources.StringTable.uC()) : ColorName(value);
                Invalidate();
            }
        }
        /// <summary> Set and notify by color. </summary>
        private void SetColorAndNotify(int argb)
        {
            // The property is set first so handlers of ValueChanged already see the new value and
            // Text.
            this.SelectedArgb = argb;
            // Raised on every call, even when the color does not change, for example when an arrow
            // key is pressed at the end of the list.
            if (ValueChanged != null) ValueChanged(argb);
        }
        /// <summary> Set color by name. Unnamed and not known colors accepted to. </summary>
        public bool SelectByName(string name)
        {
            // Exact ordinal match against uC(); when None is not allowed the call fails and the
            // color is left unchanged. Success sets 0, i.e. alpha 0.
            if (name == Resources.StringTable.uC()) { if (!allowNone) return false; this.SetColorAndNotify(0); return true; }
            // Known names match without regard to case, so "red" and "RED" both select the Red
            // entry.
            foreach (var item in KnownColors) if (string.Equals(item.Key, name, StringComparison.OrdinalIgnoreCase)) {
                this.SetColorAndNotify(item.Value); return true;
            }
            // Any other name, including R, G, B text produced by ColorName, is rejected and the
            // color is left as it is.
            return false;
        }
        /// <summary> Rectangle of color sample in client coordinates. </summary>
        private Rectangle SampleRect
        {
            // The swatch is 26 pixels wide with a 3-pixel margin; at the default height of 22 it
            // spans y 3 to 18. OnMouseDown and OnPaint both use it.
            get { return new Rectangle(3, 3, 26, Height - 7); }
        }
        /// <summary> Paint. </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Drawing order matters: background, border, swatch, swatch frame, text, then the
            // arrow on top.
            var g = e.Graphics; var client = ClientRectangle;
            // A disabled control gets the Control background so it looks inactive.
            g.Clear(Enabled ? SystemColors.Window : SystemColors.Control);
            ControlPaint.DrawBorder(g, client,
                Focused ? SystemColors.Highlight : SystemColors.ControlDark, ButtonBorderStyle.Solid);
            var sample = this.SampleRect;
            // The None state is drawn as white with a red diagonal from bottom-left to top-right;
            // the same mark is used in the search list.
            if (IsTransparent(selectedArgb)) // def color white
            {
                g.FillRectangle(Brushes.White, sample);
                using (var pen = new Pen(Color.Red)) g.DrawLine(pen, sample.Left, sample.Bottom, sample.Right, sample.Top);
            }
            else using (var brush = new SolidBrush(Enabled ? Color.FromArgb(255, Color.FromArgb(selectedArgb)) : SystemColors.ControlLight))
                    g.FillRectangle(brush, sample);
            // Text starts at x 34, just right of the swatch, and its width stops 18 pixels short
            // of the right edge so EndEllipsis trims it before the arrow.
            g.DrawRectangle(Pens.Gray, sample); TextRenderer.DrawText(g, Text, Font,
                new Rectangle(34, 0, Width - 52, Height), Enabled ? SystemColors.WindowText : SystemColors.GrayText,
                TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);
            {
                // The arrow is a small downward triangle, 8 pixels wide and 4 high, centred 12
                // pixels from the right edge.
                var center = new Point(Width - 12, Height / 2 + 1);
                using (var arrowBrush = new SolidBrush(Enabled ? SystemColors.ControlText : SystemColors.GrayText))
                    g.FillPolygon(arrowBrush, new Point[] { new Point(center.X - 4, center.Y - 2), new Point(center.X + 4, center.Y - 2), new Point(center.X, center.Y + 2) });
            }
        }
        /// <summary> Invalidate and raise events. </summary>
        protected override void OnGotFocus(EventArgs e) { base.OnGotFocus(e); Invalidate(); }
        /// <summary>
        /// Repaints so the border switches between the Highlight and ControlDark colors.
        /// </summary>
        protected override void OnLostFocus(EventArgs e) { base.OnLostFocus(e); Invalidate(); }
        /// <summary>
        /// Repaints so the swatch, text and arrow switch to their disabled colors.
        /// </summary>
        protected override void OnEnabledChanged(EventArgs e) { base.OnEnabledChanged(e); Invalidate(); }
        /// <summary> On mouse click. </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Only a left click on an enabled control reacts, and focus is taken first so the
            // border shows focus while the popup is open.
            base.OnMouseDown(e); if (!(e.Button == MouseButtons.Left && Enabled)) return; Focus();
            // A click up to 2 pixels right of the swatch (x at most 31 at the default layout)
            // opens the color grid; anywhere else opens the search list.
            if (e.X <= this.SampleRect.Right + 2) this.ShowPalette(); else this.ShowSearchPopup();
        }
        /// <summary> Process arrows and others keys. </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            // Without this the form would use Up and Down to move focus between controls, and
            // OnKeyDown would not receive them.
            return keyData == Keys.Down || keyData == Keys.Up || base.IsInputKey(keyData);
        }
        /// <summary> Process keys. </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Alt+Down is tested here, before the plain Up/Down branch, so it opens the list
            // instead of stepping the color.
            if (e.KeyCode == Keys.F4 || e.KeyCode == Keys.Space || e.KeyCode == Keys.Return || (e.Alt && e.KeyCode == Keys.Down))
            {
                this.ShowSearchPopup(); e.Handled = true; return;
            }
            // Steps through KnownColors only; the palette grid and the None state are not part of
            // this order.
            if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Up)
            { // switch
                // FindIndex gives -1 when the current color is not a known color, for example a
                // custom color or None.
                var index = KnownColors.FindIndex(IsSelected);
                // The new index is clamped to the list bounds: from -1, Down gives 0 and Up gives
                // -2, clamped to 0, so either key jumps to the first color; at the last color,
                // Down stays on it.
                index = Math.Max(0, Math.Min(KnownColors.Count - 1, index + (e.KeyCode == Keys.Down ? 1 : -1)));
                this.SetColorAndNotify(KnownColors[index].Value); e.Handled = true;
            }
        }
        /// <summary>
        /// Predicate for FindIndex; matches on exact ARGB, so alpha must match too.
        /// </summary>
        private bool IsSelected(KeyValuePair<string, int> item)
        {
            return item.Value == selectedArgb;
        }
        /// <summary> Get drop down showing controls. </summary>
        private ToolStripDropDown ShowDropDown(Control content)
        {
            // Any popup still open is closed first, and errors from closing are ignored so the new
            // popup can still open.
            if (dropDown != null) { try { dropDown.Close(); } catch { } }
            // AutoClose lets a click outside the popup or focus loss close it without extra
            // handling.
            var popup = new ToolStripDropDown { Padding = Padding.Empty, AutoClose = true };
            // AutoSize is off and the host takes the panel's size, so the popup is exactly as big
            // as the panel built by the caller.
            var host = new ToolStripControlHost(content) {
                Margin = Padding.Empty, Padding = Padding.Empty, AutoSize = false,
                Size = content.Size
            };
            // The Closed handler captures this popup, not the field, so it can compare it with
            // dropDown when it runs.
            popup.Items.Add(host); popup.Closed += delegate (object sender, ToolStripDropDownClosedEventArgs args) {
                // The field is cleared only if no newer popup has replaced it. Disposal waits for
                // the next popup: Mono's message loop keeps a popup closed by a click in it as its
                // keyboard capture and reads its handle on the next click.
                if (dropDown == popup) dropDown = null; closedDropDown = popup; }; dropDown = popup;
            // The popup opens directly below the control's bottom edge; the caller receives it so
            // its handlers can close it later.
            popup.Show(this, new Point(0, Height)); if (closedDropDown != null) closedDropDown.Dispose(); return popup;
        }
        /// <summary> Show color dialog and set color. </summary>
        private void ShowColorDialog()
        {
            // The dialog opens on white for None, otherwise on the opaque current color; the
            // result is forced to alpha 255, so this path can never choose None.
            using (var dialog = new ColorDialog { Color = IsTransparent(selectedArgb) ? Color.White : Color.FromArgb(255, Color.FromArgb(selectedArgb)), FullOpen = true })
                if (dialog.ShowDialog(FindForm()) == DialogResult.OK) this.SetColorAndNotify(Color.FromArgb(255, dialog.Color).ToArgb());
        }
        /// <summary> Show color choosing panel. </summary>
        public void ShowPalette()
        {
            // Rows round up to whole rows of eight: for example 20 names give (20 + 7) / 8 = 3
            // rows. The width of 152 fits the 8 × 18 = 144-pixel grid plus 4-pixel margins.
            var rows = (PaletteNames.Length + ColumnCount - 1) / ColumnCount; var width = 152;
            // With None allowed, the grid starts at 30 to leave room for the 23-pixel button at
            // the top.
            int top = allowNone ? 30 : 4;
            // Height adds the grid rows and 36 pixels for the 25-pixel button under the grid.
            var panel = new Panel { Size = new Size(width, top + rows * CellSize + 36), BackColor = SystemColors.Window };
            panel.Tag = Resources.StringTable.VF();
            // Declared before the handlers so they can capture it; it is assigned only at the end
            // by ShowDropDown, which is before any click can reach them.
            ToolStripDropDown popup = null;
            if (allowNone)
            {
                var noneButton = new Button { Text = App.Translations.Translate(Resources.StringTable.uC()), Bounds = new Rectangle(4, 4, panel.Width - 8, 23), FlatStyle = FlatStyle.System };
                // The popup is closed before the color is set, so ValueChanged handlers run with
                // no popup open.
                noneButton.Click += delegate (object sender, EventArgs args) { popup.Close(); this.SetColorAndNotify(0); }; panel.Controls.Add(noneButton);
            }
            {
                // The grid is exactly ColumnCount by rows cells, so its HitTest coordinates line
                // up with the cells it paints.
                var grid = new ColorGridControl(this) { Location = new Point(4, top), Size = new Size(ColumnCount * CellSize, rows * CellSize) }; grid.ValueChanged += delegate (int argb)
                { popup.Close(); this.SetColorAndNotify(argb); }; panel.Controls.Add(grid);
                {
                    // Placed 6 pixels below the last grid row.
                    var moreButton = new Button { Text = App.Translations.Translate(Resources.StringTable.gL()), Bounds = new Rectangle(4, top + rows * CellSize + 6, panel.Width - 8, 25), FlatStyle = FlatStyle.System };
                    moreButton.Click += delegate (object sender, EventArgs args) {
                        // The dialog is opened by BeginInvoke so it starts only after this click
                        // handler returns and the popup has finished closing, rather than running
                        // a modal loop inside the popup's click.
                        popup.Close(); this.BeginInvoke((Action)this.ShowColorDialog); };
                    // ShowDropDown runs last so every control and handler is in place before the
                    // popup appears.
                    panel.Controls.Add(moreButton); popup = this.ShowDropDown(panel);
                }
            }
        }
        /// <summary> Show colors list dialog. </summary>
        public void ShowSearchPopup()
        {
            // At least 230 pixels wide, or as wide as the control if wider, so the popup lines up
            // under a wide picker.
            var panel = new Panel { Size = new Size(Math.Max(Width, 230), 310), BackColor = SystemColors.Window };
            panel.Tag = Resources.StringTable.Vf();
            var searchBox = new TextBox { Bounds = new Rectangle(4, 4, panel.Width - 8, 23) };
            // Placed 27 pixels below the search box top and stretched to 4 pixels above the
            // panel's bottom; IntegralHeight is off so the list keeps exactly that height.
            var listBox = new ListBox
            {
                Bounds = new Rectangle(4, 4 + 27, panel.Width - 8, panel.Height - 35),
                DrawMode = DrawMode.OwnerDrawFixed, ItemHeight = CellSize,
                IntegralHeight = false, BorderStyle = BorderStyle.FixedSingle
            };
            // items is built once per popup; refreshList filters it into the ListBox again on
            // every text change.
            var cueText = App.Translations.Translate(Resources.StringTable.VG()); var items = new List<KeyValuePair<string, int>>();
            // zero color
            if (allowNone) items.Add(new KeyValuePair<string, int>(Resources.StringTable.uC(), 0));
            // known colors (named)
            items.AddRange(KnownColors);
            // fill listbox
            Action refreshList = delegate () {
                // The filter is trimmed, so text made only of spaces shows every item.
                var filter = searchBox.Text.Trim(); listBox.BeginUpdate(); listBox.Items.Clear();
                foreach (KeyValuePair<string, int> item in items) {
                    // The uC() entry is matched by its translated caption and by its raw key, so
                    // either spelling finds it.
                    var caption = item.Key == Resources.StringTable.uC() ? App.Translations.Translate(Resources.StringTable.uC()) : item.Key;
                    if (filter.Length == 0 || caption.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0 ||
                        item.Key.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0)
                        listBox.Items.Add(item);
                }
                // After filling, the current color is searched among the visible entries only.
                listBox.EndUpdate(); int selected = -1;
                for (int i = 0; i < listBox.Items.Count; i++)
                { var entry = (KeyValuePair<string, int>)listBox.Items[i]; if (entry.Key == Resources.StringTable.uC() ? ColorPickerControl.IsTransparent(this.selectedArgb) : entry.Value == this.selectedArgb) { selected = i; break; } }
                // If the current color is not visible, the first entry is preselected only while a
                // filter is typed, so Return takes the top match; with an empty filter nothing is
                // selected.
                listBox.SelectedIndex = selected >= 0 ? selected : listBox.Items.Count > 0 && filter.Length > 0 ? 0 : -1; }; listBox.DrawItem += delegate (object sender, DrawItemEventArgs args) {
                    // The background is drawn before the index check, because the ListBox can ask
                    // to draw index -1 when it is empty.
                    args.DrawBackground(); if (args.Index < 0) return; var entry = (KeyValuePair<string, int>)listBox.Items[args.Index]; var bounds = args.Bounds;
                    var sample = new Rectangle(bounds.X + 3, bounds.Y + 2, 26, bounds.Height - 5);
                    if (entry.Key == Resources.StringTable.uC())
                    {
                        args.Graphics.FillRectangle(Brushes.White, sample);
                        using (var pen = new Pen(Color.Red)) args.Graphics.DrawLine(pen, sample.Left, sample.Bottom, sample.Right, sample.Top);
                    }
                    else using (var brush = new SolidBrush(Color.FromArgb(entry.Value))) args.Graphics.FillRectangle(brush, sample);
                    args.Graphics.DrawRectangle(Pens.Gray, sample);
                    // The text starts 34 pixels in, matching the control's own layout beside the
                    // swatch.
                    TextRenderer.DrawText(args.Graphics, entry.Key == Resources.StringTable.uC() ? App.Translations.Translate(Resources.StringTable.uC()) : entry.Key,
                        listBox.Font, new Rectangle(bounds.X + 34, bounds.Y, bounds.Width - 36, bounds.Height),
                        (args.State & DrawItemState.Selected) != 0 ? SystemColors.HighlightText : SystemColors.WindowText,
                        TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);
                }; ToolStripDropDown popup = null; Action commitSelection = delegate () {
                    // Does nothing when no entry is selected, so Return with an empty result
                    // leaves the popup open.
                    if (listBox.SelectedIndex < 0) return;
                    var entry = (KeyValuePair<string, int>)listBox.Items[listBox.SelectedIndex];
                    // Closes the popup before setting the color; the uC() entry always yields 0.
                    popup.Close(); this.SetColorAndNotify(entry.Key == Resources.StringTable.uC() ? 0 : entry.Value); }; listBox.MouseClick += delegate (object sender, MouseEventArgs args) {
                        // Any click in the list commits the entry under the selection at that
                        // moment.
                        commitSelection(); }; searchBox.TextChanged += delegate (object sender, EventArgs args) {
                    // The list is rebuilt on each change in the search text.
                    refreshList(); }; searchBox.KeyDown += delegate (object sender, KeyEventArgs args) {
                        // Up and Down move the list selection within its bounds while keyboard
                        // focus stays in the search box, so typing and navigation work together.
                        if (args.KeyCode == Keys.Down) { if (listBox.SelectedIndex < listBox.Items.Count - 1) listBox.SelectedIndex += 1; args.Handled = true; }
                        else if (args.KeyCode == Keys.Up) { if (listBox.SelectedIndex > 0) listBox.SelectedIndex -= 1; args.Handled = true; }
                        else if (args.KeyCode == Keys.Return) { commitSelection(); args.Handled = args.SuppressKeyPress = true; }
                        else if (args.KeyCode == Keys.Escape) { popup.Close(); args.Handled = true; } }; ColorPickerControl.SetCueBanner(searchBox, cueText);
            // refreshList runs once before the popup opens so the list starts filled and the
            // current color is selected.
            panel.Controls.Add(searchBox); panel.Controls.Add(listBox); refreshList();
            // Focus is moved after Show, since the search box can only take focus once the popup
            // is visible.
            popup = this.ShowDropDown(panel); searchBox.Focus();
        }
        /// <summary> Set grey hint text shown in empty text box. </summary>
        private static void SetCueBanner(TextBox textBox, string cueText)
        {
            // Handles can be recreated, so the hint is sent again each time a new handle is
            // created.
            textBox.HandleCreated += delegate (object sender, EventArgs args) { SendMessage(textBox.Handle, EM_SETCUEBANNER, (IntPtr)1, cueText); };
            // If the handle already exists the hint is applied at once; wParam 1 keeps the hint
            // visible while the box has focus.
            if (textBox.IsHandleCreated) SendMessage(textBox.Handle, EM_SETCUEBANNER, (IntPtr)1, cueText);
        }
        /// <summary>
        /// Colors of the grid in row-major order, each resolved with Color.FromName; the array
        /// length sets the number of cells and rows.
        /// </summary>
        public static readonly string[] PaletteNames = { Resources.StringTable.Vg(), Resources.StringTable.VH(), Resources.StringTable.Vh(), Resources.StringTable.VI(), Resources.StringTable.Vi(), Resources.StringTable.VJ(), Resources.StringTable.Vj(), Resources.StringTable.VK(), Resources.StringTable.Vk(), Resources.StringTable.VL(), Resources.StringTable.Vl(), Resources.StringTable.VM(), Resources.StringTable.Vm(), Resources.StringTable.VN(), Resources.StringTable.Vn(), Resources.StringTable.VO(), Resources.StringTable.Vo(), Resources.StringTable.VP(), Resources.StringTable.Vp(), Resources.StringTable.VQ(), Resources.StringTable.Vq(), Resources.StringTable.VR(), Resources.StringTable.Vr(), Resources.StringTable.VS(), Resources.StringTable.Vs(), Resources.StringTable.VT(), Resources.StringTable.Vt(), Resources.StringTable.VU(), Resources.StringTable.Vu(), Resources.StringTable.VV(), Resources.StringTable.Vv(), Resources.StringTable.VW(), Resources.StringTable.Vw(), Resources.StringTable.VX(), Resources.StringTable.Vx(), Resources.StringTable.VY(), Resources.StringTable.Vy(), Resources.StringTable.VZ(), Resources.StringTable.Vz(), Resources.StringTable.vA(), Resources.StringTable.va(), Resources.StringTable.vB(), Resources.StringTable.vb(), Resources.StringTable.vC(), Resources.StringTable.vc(), Resources.StringTable.vD(), Resources.StringTable.vd(), Resources.StringTable.vE(), Resources.StringTable.ve(), Resources.StringTable.vF(), Resources.StringTable.vf(), Resources.StringTable.vG(), Resources.StringTable.vg(), Resources.StringTable.vH(), Resources.StringTable.vh(), Resources.StringTable.vI(), Resources.StringTable.vi(), Resources.StringTable.vJ(), Resources.StringTable.vj(), Resources.StringTable.vK(), Resources.StringTable.vk(), Resources.StringTable.vL(), Resources.StringTable.vl(), Resources.StringTable.vM(), Resources.StringTable.vm(), Resources.StringTable.vN(), Resources.StringTable.vn(), Resources.StringTable.vO(), Resources.StringTable.vo(), Resources.StringTable.vP(), Resources.StringTable.vp(), Resources.StringTable.vQ(), Resources.StringTable.vq(), Resources.StringTable.vR(), Resources.StringTable.vr(), Resources.StringTable.vS(), Resources.StringTable.vs(), Resources.StringTable.vT(), Resources.StringTable.vt(), Resources.StringTable.vU(), Resources.StringTable.vu(), Resources.StringTable.vV(), Resources.StringTable.vv(), Resources.StringTable.vW(), Resources.StringTable.vw(), Resources.StringTable.vX(), Resources.StringTable.vx(), Resources.StringTable.vY(), Resources.StringTable.vy(), Resources.StringTable.vZ(), Resources.StringTable.vz(), Resources.StringTable.WA(), Resources.StringTable.Wa(), Resources.StringTable.WB(), Resources.StringTable.Wb(), Resources.StringTable.WC(), Resources.StringTable.Wc(), Resources.StringTable.WD(), Resources.StringTable.Wd(), Resources.StringTable.WE(), Resources.StringTable.We(), Resources.StringTable.WF(), Resources.StringTable.Wf(), Resources.StringTable.WG(), Resources.StringTable.Wg(), Resources.StringTable.WH(), Resources.StringTable.Wh(), Resources.StringTable.WI(), Resources.StringTable.Wi(), Resources.StringTable.WJ(), Resources.StringTable.Wj(), Resources.StringTable.WK(), Resources.StringTable.Wk(), Resources.StringTable.WL(), Resources.StringTable.Wl(), Resources.StringTable.WM(), Resources.StringTable.Wm(), Resources.StringTable.WN(), Resources.StringTable.Wn(), Resources.StringTable.WO(), Resources.StringTable.Wo(), Resources.StringTable.WP(), Resources.StringTable.Wp(), Resources.StringTable.WQ(), Resources.StringTable.Wq(), Resources.StringTable.WR(), Resources.StringTable.Wr(), Resources.StringTable.WS(), Resources.StringTable.Ws(), Resources.StringTable.WT(), Resources.StringTable.Wt(), Resources.StringTable.WU() };
        /// <summary> Colors mosaic. </summary>
        private class ColorGridControl : Control
        {
            /// <summary>
            /// Gives access to the owner's selectedArgb so the grid can mark the current color.
            /// </summary>
            private readonly ColorPickerControl owner;
            /// <summary>
            /// Index of the cell under the mouse, or -1 when the mouse is over no cell.
            /// </summary>
            private int hoverIndex = -1; // highlighted color
            /// <summary>
            /// Raised with the clicked cell's ARGB; ShowPalette handles it by closing the popup and
            /// setting the owner's color.
            /// </summary>
            public event Action<int> ValueChanged;
            /// <summary>
            /// Only paint styles are set; the grid takes no focus and handles only mouse input.
            /// </summary>
            public ColorGridControl(ColorPickerControl owner)
            {
                this.owner = owner;
                SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            }
            /// <summary>
            /// The index is row × 8 + column; for example the point (40, 20) gives row 1 and column
            /// 2, so index 10. An X outside the eight columns returns -1, since it would otherwise
            /// wrap into the next row, as does an index past the palette.
            /// </summary>
            private int HitTest(Point point) { int index = point.Y / CellSize * ColumnCount + point.X / CellSize; if (point.X < 0 || point.X >= ColumnCount * CellSize || index < 0 || index >= PaletteNames.Length) return -1; return index; }
            protected override void OnPaint(PaintEventArgs e)
            {
                var g = e.Graphics; g.Clear(SystemColors.Window);
                for (int i = 0; i < PaletteNames.Length; i++)
                {
                    // Each cell is inset 2 pixels inside its 18-pixel slot, which leaves a
                    // 14-pixel square with a gap between cells.
                    var color = Color.FromName(PaletteNames[i]); var cell = new Rectangle(i % ColumnCount * CellSize + 2, i / ColumnCount * CellSize + 2, CellSize - 4, CellSize - 4);
                    using (var brush = new SolidBrush(color)) g.FillRectangle(brush, cell);
                    {
                        // A cell counts as selected only on an exact ARGB match with the owner's
                        // color.
                        var selected = color.ToArgb() == owner.selectedArgb;
                        g.DrawRectangle(selected || i == hoverIndex ? Pens.Black : Pens.DarkGray, cell);
                        // The selected cell gets a black outer and white inner frame; a hovered
                        // cell that is not selected gets two black frames.
                        if (selected || i == hoverIndex) g.DrawRectangle(selected ? Pens.White : Pens.Black, Rectangle.Inflate(cell, -1, -1));
                    }
                }
            }
            protected override void OnMouseMove(MouseEventArgs e)
            {
                base.OnMouseMove(e);
                int index = this.HitTest(e.Location);
                // Repaints only when the hovered cell changes, not on every mouse move.
                if (index != hoverIndex) { hoverIndex = index; Invalidate(); }
            }
            /// <summary>
            /// Clears the hover mark when the mouse leaves the grid.
            /// </summary>
            protected override void OnMouseLeave(EventArgs e) { base.OnMouseLeave(e); hoverIndex = -1; Invalidate(); }
            protected override void OnMouseUp(MouseEventArgs e)
            {
                base.OnMouseUp(e);
                int index = this.HitTest(e.Location);
                // The color is chosen on release over a valid cell; a release outside the cells,
                // or with no handler, does nothing.
                if (index >= 0 && ValueChanged != null) ValueChanged(Color.FromName(PaletteNames[index]).ToArgb());
            }
        }
    }
}
