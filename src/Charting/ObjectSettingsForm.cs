/*
 * Builds a modal dialog for editing one chart object's NesneAyar, choosing which rows to show from
 * the value of settings.Tur. Rows are stacked by a shared y cursor and the addRow closure, and the
 * two private helpers advance that same cursor through a ref parameter. Each editor registers a
 * deferred writer in saveActions, and nothing in settings changes until those writers run. They
 * run when the form closes with DialogResult.OK, or briefly inside the apply button's handler,
 * which then restores the previous field values. The time-range helper keeps working copies of
 * both endpoints and keeps an angle box in step with them through the ChartPanel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using App;
using ZalvaRa.Terminal;
using Resources;

namespace Charting
{
    public class ObjectSettingsForm : Form
    {
        /// <summary>
        /// Unix epoch in UTC, the base for the millisecond conversions used by the time-range
        /// pickers.
        /// </summary>
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Assigned only in AddLineTextRows, where it holds the multiline line-text box, so it
        /// stays null for types without line text.
        /// </summary>
        public TextBox NameBox;
        public ComboBox LineVerticalAlign;
        public ComboBox LineHorizontalAlign;
        public ComboBox LineFontSize;
        public CheckBox LineBoldCheck;
        public CheckBox LineItalicCheck;
        /// <summary>
        /// These three are assigned only in AddTimeRangeRows and stay null for other object types.
        /// </summary>
        public NumericUpDown AngleBox;
        public NumericUpDown EndPriceBox;
        public DateTimePicker EndTimePicker;

        /// <summary>
        /// A CheckBox with Button appearance behaves as a toggle button, and its caption is drawn
        /// in the given style so it previews bold or italic.
        /// </summary>
        private static CheckBox CreateToggleButton(string text, bool isChecked, FontStyle style)
        {
            var button = new CheckBox { Appearance = Appearance.Button, Text = text, Checked = isChecked, Size = new Size(28, 23),
                TextAlign = ContentAlignment.MiddleCenter, Font = new Font(StringTable.GetString13(), 9f, style) };
            return button;
        }

        /// <summary>
        /// The 140-pixel width matches CreateTimePriceRow, where the price label starts at x=146.
        /// </summary>
        private static DateTimePicker CreateDateTimePicker() { return new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = StringTable.fg(), Width = 140 }; }
        /// <summary>
        /// Repositions the caller's picker and price box inside a 340x25 panel: picker at 0,
        /// right-aligned label from 146 to 212, price box at 216.
        /// </summary>
        private static Panel CreateTimePriceRow(DateTimePicker picker, NumericUpDown priceBox)
        {
            var panel = new Panel { Size = new Size(340, 25) };
            picker.Location = new Point(0, 0);
            var priceLabel = new Label { Text = Translations.Translate(StringTable.gt()) + StringTable.gn(), AutoSize = false,
                Bounds = new Rectangle(146, 3, 66, 18), TextAlign = ContentAlignment.MiddleRight };
            priceBox.Location = new Point(216, 0);
            panel.Controls.AddRange(new Control[] { picker, priceLabel, priceBox });
            return panel;
        }

        /// <summary>
        /// chart may be null; only AddTimeRangeRows uses it, and without it the angle box is
        /// disabled.
        /// </summary>
        public ObjectSettingsForm(NesneAyar settings, Instrument instrument, ChartPanel chart = null)
        {
            Text = Translations.Translate(ChartObjectTypes.Translate(settings.Tur));
            FormBorderStyle = FormBorderStyle.FixedDialog; MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false; StartPosition = FormStartPosition.CenterParent; ClientSize = new Size(480, 230);
            Font = new Font(StringTable.GetString13(), 9f);
            // The next row's top edge. Because addRow captures it and the helpers take it by ref,
            // every row added anywhere moves the same cursor.
            int y = 14;
            // Deferred writers into settings. Keeping edits here means a cancelled dialog leaves
            // settings exactly as it was passed in.
            var saveActions = new List<Action>();
            // Draws a 110-wide right-aligned caption at x=12 and the control at x=130, then moves
            // down 30. The first row at y=14 puts its label top at 17 and the next row at 44.
            Action<string, Control> addRow = (caption, control) =>
            {
                Controls.Add(new Label { Text = Translations.Translate(caption) + StringTable.gn(), AutoSize = false,
                    Bounds = new Rectangle(12, y + 3, 110, 18), TextAlign = ContentAlignment.MiddleRight });
                control.Location = new Point(130, y);
                Controls.Add(control);
                y += 30;
            };
            // The name row is added for every object type.
            var nameTextBox = new TextBox { Width = 330, Text = settings.Ad }; addRow(StringTable.eo(), nameTextBox); saveActions.Add(() => settings.Ad = nameTextBox.Text);
            // Types that are flagged, or equal to either of the two text type values, get no notes
            // row below, and flagged types also get no background checkbox later.
            bool isFlagged = ChartObjectTypes.IsFlagged(settings.Tur);
            bool isText = settings.Tur == StringTable.GetString150() || settings.Tur == StringTable.eh();
            if (!isFlagged && !isText)
            {
                // A null Aciklama falls back to the empty default, and the saved text is trimmed.
                var notesBox = new TextBox { Width = 330, Text = settings.Aciklama ?? StringTable.GetString18(), Tag = StringTable.Nr() }; addRow(StringTable.Uu(), notesBox); saveActions.Add(() => settings.Aciklama = notesBox.Text.Trim());
            }
            // Created before the branch because both branches place this same picker.
            var colorPicker = new ColorPickerControl(false) { Size = new Size(160, 23) }; colorPicker.SelectedArgb = settings.Renk;
            {
                // For all but three type values, color, style and thickness share one panel row.
                // The three excluded types get a separate color row and a numeric thickness row.
                if (settings.Tur != StringTable.GetString150() && settings.Tur != StringTable.GetString144() && settings.Tur != StringTable.GetString145())
                {
                    var styleBox = ComboFactory.CreateZeroBasedPicker(settings.Stil);
                    // The save writes SelectedIndex + 1, so list index 2 stores thickness 3.
                    var thicknessBox = ComboFactory.CreateOneBasedPicker(settings.Kalinlik);
                    var stylePanel = new Panel { Size = new Size(340, 25), Tag = StringTable.UV() };
                    colorPicker.Location = new Point(0, 0); styleBox.Location = new Point(166, 0); thicknessBox.Location = new Point(266, 0);
                    stylePanel.Controls.AddRange(new Control[] { colorPicker, styleBox, thicknessBox });
                    addRow(StringTable.Uv(), stylePanel);
                    saveActions.Add(() => { settings.Renk = colorPicker.SelectedArgb; settings.Stil = styleBox.SelectedIndex; settings.Kalinlik = thicknessBox.SelectedIndex + 1; });
                }
                else
                {
                    addRow(StringTable.UW(), colorPicker);
                    saveActions.Add(() => settings.Renk = colorPicker.SelectedArgb);
                    // The stored thickness is clamped into 1..5 before assignment, because
                    // NumericUpDown rejects a Value outside Minimum and Maximum. For example, 0
                    // shows as 1 and 9 shows as 5.
                    var thicknessUpDown = new NumericUpDown { Minimum = 1, Maximum = 5, Value = Math.Max(1, Math.Min(5, settings.Kalinlik)), Width = 60 };
                    addRow(StringTable.Uo(), thicknessUpDown);
                    saveActions.Add(() => settings.Kalinlik = (int)thicknessUpDown.Value);
                }
            }
            {
                if (ColorOptions.IsSpecialValue(settings.Tur))
                {
                    Func<int?> colorGetter;
                    // Returns the control and, through the out parameter, a getter that is called
                    // only at save time; its int? result may store null in YaziRenk.
                    Control colorControl = ColorOptions.CreateColorOption(settings.YaziRenk, out colorGetter);
                    addRow(StringTable.UP(), colorControl); saveActions.Add(() => settings.YaziRenk = colorGetter());
                }
            }
            {
                // Time-range rows are added for a single type value, and y is passed by ref so the
                // rows they add move this method's cursor.
                if (settings.Tur == StringTable.GetString122()) this.AddTimeRangeRows(settings, instrument, chart, ref y, addRow, saveActions);
            }
            // Both assignments use 480, which is later used to right-align the OK and Cancel
            // buttons and size the client area.
            int width = 480;
            // Stays null unless the level block below creates it; when set, it is placed at the
            // bottom left next to OK and Cancel.
            Button applyButton = null;
            {
                // A level grid with its own editors is shown for five type values.
                if (settings.Tur == StringTable.GetString129() || settings.Tur == StringTable.GetString131() || settings.Tur == StringTable.GetString132() || settings.Tur == StringTable.GetString285() || settings.Tur == StringTable.GetString133())
                {
                    width = 480;
                    // The grid is placed directly at full width rather than through addRow, so y
                    // is advanced by hand: 168 of height plus 6 of spacing.
                    var levelGrid = new DataGridView { Bounds = new Rectangle(12, y, 456, 168), AllowUserToAddRows = false,
                        AllowUserToResizeRows = false, RowHeadersVisible = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                        MultiSelect = false, BackgroundColor = SystemColors.Window, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                        ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing };
                    levelGrid.Columns.Add(StringTable.Uw(), Translations.Translate(StringTable.UX())); levelGrid.Columns.Add(StringTable.Ux(), Translations.Translate(StringTable.Uu()));
                    levelGrid.Columns[0].FillWeight = 30f; levelGrid.Columns[1].FillWeight = 70f;
                    // Stored levels are percentages and are shown divided by 100 in invariant
                    // culture, so 61.8 is shown as 0.618. A description is used only if one exists
                    // at that index and is non-empty; otherwise NesneAyar.LevelName supplies it.
                    Action<double[], string[]> fillLevels = (levels, descriptions) =>
                    {
                        levelGrid.Rows.Clear();
                        for (int i = 0; i < levels.Length; i++) levelGrid.Rows.Add((levels[i] / 100.0).ToString(StringTable.ww(), CultureInfo.InvariantCulture),
                            descriptions != null && i < descriptions.Length && !string.IsNullOrEmpty(descriptions[i]) ? descriptions[i] : NesneAyar.LevelName(levels[i]));
                    };
                    // The grid is filled from FiboKullan and FiboAciklama, while the save below
                    // writes FiboSeviye and FiboAciklama.
                    fillLevels(settings.FiboKullan, settings.FiboAciklama);
                    this.Controls.Add(levelGrid); y += 174;
                    var addButton = new Button { Text = Translations.Translate(StringTable.sG()), Bounds = new Rectangle(12, y, 90, 25) };
                    var removeButton = new Button { Text = Translations.Translate(StringTable.Fl()), Bounds = new Rectangle(108, y, 90, 25) };
                    var resetButton = new Button { Text = Translations.Translate(StringTable.UY()), Bounds = new Rectangle(204, y, 90, 25) };
                    // Appends a row with a preset first cell, moves the current cell to it and
                    // opens it for editing.
                    addButton.Click += (s, e) => { levelGrid.Rows.Add(StringTable.fK(), StringTable.GetString18()); var newRow = levelGrid.Rows[levelGrid.Rows.Count - 1]; levelGrid.CurrentCell = newRow.Cells[0]; levelGrid.BeginEdit(true); };
                    // Does nothing when no row is current.
                    removeButton.Click += (s, e) => { if (levelGrid.CurrentRow != null) { levelGrid.Rows.Remove(levelGrid.CurrentRow); } };
                    // Reloads the static FiboSeviyeleri with null descriptions, so every row takes
                    // its LevelName text.
                    resetButton.Click += (s, e) => { fillLevels(NesneAyar.FiboSeviyeleri, null); };
                    this.Controls.AddRange(new Control[] { addButton, removeButton, resetButton }); y += 34;
                    // Whether SeviyeRenk has a value decides all three level controls. Without it,
                    // the level color, style and thickness start from the object's own Renk, Stil
                    // and Kalinlik.
                    var levelColor = new ColorPickerControl(false) { Size = new Size(90, 23) }; levelColor.SelectedArgb = settings.SeviyeRenk ?? settings.Renk;
                    var levelStyle = ComboFactory.CreateZeroBasedPicker(settings.SeviyeRenk.HasValue ? settings.SeviyeStil : settings.Stil); levelStyle.Tag = StringTable.Uy();
                    var levelThickness = ComboFactory.CreateOneBasedPicker(settings.SeviyeRenk.HasValue ? settings.SeviyeKalinlik : settings.Kalinlik);
                    // Placed by hand with the same geometry addRow uses, because three controls
                    // share this row at x=130, 226 and 332.
                    this.Controls.Add(new Label { Text = Translations.Translate(StringTable.UZ()) + StringTable.gn(), AutoSize = false,
                        Bounds = new Rectangle(12, y + 3, 110, 18), TextAlign = ContentAlignment.MiddleRight });
                    levelColor.Location = new Point(130, y); levelStyle.Location = new Point(226, y); levelThickness.Location = new Point(332, y);
                    this.Controls.AddRange(new Control[] { levelColor, levelStyle, levelThickness }); y += 30;
                    var labelBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
                    // FiboEtiket is clamped into 0..2 to match the three items.
                    labelBox.Items.AddRange(new object[] { Translations.Translate(StringTable.Uz()), Translations.Translate(StringTable.uA()), Translations.Translate(StringTable.ua()) }); labelBox.SelectedIndex = Math.Max(0, Math.Min(2, settings.FiboEtiket));
                    addRow(StringTable.uB(), labelBox);
                    // addRow has already moved y down 30, so y - 26 aligns this hint with the
                    // label row just added, to the right of the 120-wide combo that ends at x=250.
                    this.Controls.Add(new Label { Text = Translations.Translate(StringTable.ub()), AutoSize = true, Location = new Point(258, y - 26), ForeColor = SystemColors.GrayText });
                    ComboBox extendBox = null;
                    if (settings.Tur == StringTable.GetString129())
                    {
                        extendBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
                        // An FiboUzat outside 0..3 selects item 1.
                        extendBox.Items.AddRange(new object[] { Translations.Translate(StringTable.uC()), Translations.Translate(StringTable.uc()), Translations.Translate(StringTable.uD()), Translations.Translate(StringTable.ud()) }); extendBox.SelectedIndex = settings.FiboUzat < 0 || settings.FiboUzat > 3 ? 1 : settings.FiboUzat;
                        addRow(StringTable.uE(), extendBox);
                        var crossColor = new ColorPickerControl(true) { Size = new Size(160, 23), Tag = StringTable.ue() };
                        crossColor.SelectedArgb = settings.CaprazRenk ?? settings.Renk; addRow(StringTable.uF(), crossColor);
                        // CaprazRenk is stored only when it differs from Renk and is null
                        // otherwise. The Renk writer was registered earlier and runs first, so the
                        // comparison uses the newly chosen color.
                        saveActions.Add(() => { settings.CaprazRenk = crossColor.SelectedArgb != settings.Renk ? (int?)crossColor.SelectedArgb : null; });
                    }
                    // Rows whose first cell does not parse are skipped together with their
                    // description, which keeps the two arrays aligned. A comma is accepted as the
                    // decimal mark: "0,382" becomes 0.382 and is stored as 38.2 after the multiply
                    // and 6-place rounding. If no row parses, both arrays become null.
                    saveActions.Add(() =>
                    {
                        var levels = new List<double>();
                        var descriptions = new List<string>();
                        foreach (DataGridViewRow row in levelGrid.Rows)
                        {
                            string cellText = Convert.ToString(row.Cells[0].Value ?? StringTable.GetString18()).Trim().Replace(',', '.');
                            double level;
                            if (double.TryParse(cellText, NumberStyles.Any, CultureInfo.InvariantCulture, out level))
                            {
                                levels.Add(Math.Round(level * 100.0, 6));
                                descriptions.Add(Convert.ToString(row.Cells[1].Value ?? StringTable.GetString18()));
                            }
                        }
                        settings.FiboSeviye = levels.Count > 0 ? levels.ToArray() : null;
                        settings.FiboAciklama = levels.Count > 0 ? descriptions.ToArray() : null;
                        // SeviyeRenk is always given a value here, so on the next opening the
                        // level style and thickness come from SeviyeStil and SeviyeKalinlik.
                        settings.SeviyeRenk = levelColor.SelectedArgb;
                        settings.SeviyeStil = levelStyle.SelectedIndex;
                        settings.SeviyeKalinlik = levelThickness.SelectedIndex + 1;
                        settings.FiboEtiket = labelBox.SelectedIndex;
                        if (extendBox != null) settings.FiboUzat = extendBox.SelectedIndex;
                    });
                    if (settings.Tur == StringTable.GetString129())
                    {
                        // Created only for the one type that also has the extension and
                        // cross-color rows.
                        applyButton = new Button { Text = Translations.Translate(StringTable.uf()), Size = new Size(160, 26) };
                        applyButton.Click += (s, e) =>
                        {
                            // Snapshots settings, runs every writer, and clones the result as a
                            // template with Ad, Metin, TEk and PEk cleared. Each public instance
                            // field is then copied back from the snapshot. The list is read at
                            // click time, so writers registered after this handler are included.
                            // Settings therefore ends with its earlier public field values, while
                            // the template reaches the static FiboSablonKaydet hook when one is
                            // assigned.
                            var original = settings.Clone();
                            foreach (var save in saveActions) save();
                            var template = settings.Clone();
                            template.Ad = StringTable.GetString18();
                            template.Metin = StringTable.GetString18();
                            template.TEk = null;
                            template.PEk = null;
                            foreach (var field in typeof(NesneAyar).GetFields())
                                if (!field.IsStatic) field.SetValue(settings, field.GetValue(original));
                            if (NesneAyar.FiboSablonKaydet != null) NesneAyar.FiboSablonKaydet(template);
                            // The dialog stays open; only the caption changes to acknowledge the
                            // action.
                            applyButton.Text = Translations.Translate(StringTable.Yc());
                        };
                    }
                }
                {
                    if (settings.Tur == StringTable.GetString150())
                    {
                        var contentBox = new TextBox { Width = 210, Text = settings.Metin }; addRow(StringTable.GetString301(), contentBox);
                        saveActions.Add(() => settings.Metin = contentBox.Text);
                    }
                    {
                        if (settings.Tur == StringTable.GetString120() && instrument != null)
                        {
                            // Decimals come from the instrument, so 2 decimals gives an increment
                            // of 0.01. A negative P1 is raised to 0, the default Minimum.
                            var priceBox = new NumericUpDown { Maximum = 100000000, DecimalPlaces = instrument.Decimals, Increment = (decimal)Math.Pow(10, -instrument.Decimals), Value = (decimal)Math.Max(0, settings.P1), Width = 110 };
                            addRow(StringTable.ep(), priceBox); saveActions.Add(() => settings.P1 = (double)priceBox.Value);
                        }
                        {
                            if (ChartObjectTypes.IsAliasToken(settings.Tur) && instrument != null)
                            {
                                // Each value is clamped into 0..1e8 before assignment so the box
                                // accepts it.
                                Func<double, NumericUpDown> createPriceBox = value => new NumericUpDown { Maximum = 100000000, DecimalPlaces = instrument.Decimals, Increment = (decimal)Math.Pow(10, -instrument.Decimals), Value = (decimal)Math.Max(0, Math.Min(1e8, value)), Width = 110 };
                                var price1Box = createPriceBox(settings.P1); addRow(StringTable.uG(), price1Box);
                                var price2Box = createPriceBox(settings.P2); addRow(StringTable.ug(), price2Box);
                                var price3Box = createPriceBox(settings.P3); addRow(StringTable.uH(), price3Box);
                                saveActions.Add(() => { settings.P1 = (double)price1Box.Value; settings.P2 = (double)price2Box.Value; settings.P3 = (double)price3Box.Value; });
                            }
                            if (settings.Tur == StringTable.GetString121() || settings.Tur == StringTable.GetString124())
                            {
                                var extendCheckBox = new CheckBox { Text = Translations.Translate(StringTable.uh()), Checked = settings.SagaUzat, AutoSize = true };
                                addRow(StringTable.uI(), extendCheckBox); saveActions.Add(() => settings.SagaUzat = extendCheckBox.Checked);
                            }
                            // Adds the line-text rows and moves y past them through the shared ref
                            // cursor.
                            if (NesneAyar.SupportsLineText(settings.Tur)) this.AddLineTextRows(settings, ref y, addRow, saveActions);
                            {
                                if (!isFlagged)
                                {
                                    // Placed at the control column with no caption and a 28-pixel
                                    // step, instead of going through addRow.
                                    var backgroundCheckBox = new CheckBox { Text = Translations.Translate(StringTable.ui()), Checked = settings.ArkaPlan, AutoSize = true, Tag = StringTable.uJ() };
                                    backgroundCheckBox.Location = new Point(130, y);
                                    this.Controls.Add(backgroundCheckBox); y += 28; saveActions.Add(() => settings.ArkaPlan = backgroundCheckBox.Checked);
                                }
                                {
                                    // The initial location is replaced below once the final y is
                                    // known.
                                    var okButton = new Button { Text = Translations.Translate(StringTable.GetString330()), DialogResult = DialogResult.OK, Size = new Size(80, 26), Location = new Point(180, 194) };
                                    {
                                        var cancelButton = new Button { Text = Translations.Translate(StringTable.gO()), DialogResult = DialogResult.Cancel, Size = new Size(80, 26), Location = new Point(268, 194) };
                                        // The form height becomes y + 50. With width 480, OK sits
                                        // at x=300 and Cancel at x=388, both at y + 12.
                                        ClientSize = new Size(width, y + 50); okButton.Top = cancelButton.Top = y + 12; okButton.Left = width - 180; cancelButton.Left = width - 92;
                                        if (applyButton != null) { applyButton.Location = new Point(12, y + 12); this.Controls.Add(applyButton); }
                                        this.Controls.AddRange(new Control[] { okButton, cancelButton });
                                        AcceptButton = okButton; CancelButton = cancelButton;
                                        // The buttons' DialogResult values set the form's result,
                                        // so OK or Enter commits every writer. Cancel, Escape or
                                        // closing the window commits nothing.
                                        FormClosing += (s, e) =>
                                        {
                                            if (this.DialogResult == DialogResult.OK) foreach (var save in saveActions) save();
                                        };
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the multiline text row, then a font row and an alignment row. Its writer is
        /// appended to the shared list.
        /// </summary>
        private void AddLineTextRows(NesneAyar settings, ref int y, Action<string, Control> addRow, List<Action> saveActions)
        {
            // Converts between the stored separator and the one edited in the box; the writer
            // reverses this on save.
            var lineTextBox = new TextBox { Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical, Size = new Size(330, 54), Text = (settings.CizgiMetni ?? StringTable.GetString18()).Replace(StringTable.Es(), StringTable.GetString327()), Tag = StringTable.uj() };
            // The box is 54 pixels tall, so an extra 30 is added beyond addRow's 30.
            addRow(StringTable.GetString301(), lineTextBox); y += 30;
            var fontPanel = new Panel { Size = new Size(340, 25), Tag = StringTable.uK() };
            var colorPicker = new ColorPickerControl(false) { Size = new Size(120, 23), Location = new Point(0, 0) };
            // hasLineColor is true only if a text color was already stored or the picker changes.
            // Otherwise the writer stores null, so the text keeps following Renk.
            colorPicker.SelectedArgb = settings.CizgiMetinRenk ?? settings.Renk; bool hasLineColor = settings.CizgiMetinRenk.HasValue;
            colorPicker.ValueChanged += color => hasLineColor = true;
            var sizeBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 60, Location = new Point(126, 0), Tag = StringTable.uk() };
            foreach (int size in new[] { 10, 11, 12, 14, 16, 20, 24, 28, 32, 40 }) sizeBox.Items.Add(size);
            // A stored size that is not among the presets is appended so SelectedItem can match
            // it; the items are boxed ints, so the match is by value.
            if (!sizeBox.Items.Contains(settings.CizgiMetinBoyut)) sizeBox.Items.Add(settings.CizgiMetinBoyut);
            sizeBox.SelectedItem = settings.CizgiMetinBoyut;
            var boldCheckBox = CreateToggleButton(StringTable.uL(), settings.CizgiMetinKalin, FontStyle.Bold); boldCheckBox.Location = new Point(192, 0); boldCheckBox.Tag = StringTable.ul();
            var italicCheckBox = CreateToggleButton(StringTable.uM(), settings.CizgiMetinItalik, FontStyle.Italic); italicCheckBox.Location = new Point(224, 0); italicCheckBox.Tag = StringTable.um();
            new ToolTip().SetToolTip(boldCheckBox, Translations.Translate(StringTable.uN())); new ToolTip().SetToolTip(italicCheckBox, Translations.Translate(StringTable.un()));
            fontPanel.Controls.AddRange(new Control[] { colorPicker, sizeBox, boldCheckBox, italicCheckBox });
            addRow(StringTable.uO(), fontPanel);
            var alignPanel = new Panel { Size = new Size(340, 25), Tag = StringTable.uo() };
            var verticalBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 110, Location = new Point(0, 0), Tag = StringTable.nA() };
            // Both alignment indexes are clamped into 0..2 to fit the three items.
            verticalBox.Items.AddRange(new object[] { Translations.Translate(StringTable.uP()), Translations.Translate(StringTable.up()), Translations.Translate(StringTable.uQ()) }); verticalBox.SelectedIndex = Math.Max(0, Math.Min(2, settings.CizgiMetinDikey));
            var horizontalBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 110, Location = new Point(116, 0), Tag = StringTable.Nz() };
            horizontalBox.Items.AddRange(new object[] { Translations.Translate(StringTable.Uz()), Translations.Translate(StringTable.uA()), Translations.Translate(StringTable.ua()) }); horizontalBox.SelectedIndex = Math.Max(0, Math.Min(2, settings.CizgiMetinYatay));
            alignPanel.Controls.AddRange(new Control[] { verticalBox, horizontalBox });
            addRow(StringTable.uq(), alignPanel);
            // Exposes the row's controls through the public fields.
            NameBox = lineTextBox; LineVerticalAlign = verticalBox; LineHorizontalAlign = horizontalBox; LineFontSize = sizeBox; LineBoldCheck = boldCheckBox; LineItalicCheck = italicCheckBox;
            // Trailing whitespace is trimmed, and text that ends up empty is stored as null.
            saveActions.Add(() => { string lineText = lineTextBox.Text.Replace(StringTable.GetString327(), StringTable.Es()).TrimEnd(); settings.CizgiMetni = lineText.Length > 0 ? lineText : null;
                settings.CizgiMetinRenk = hasLineColor ? (int?)colorPicker.SelectedArgb : null; settings.CizgiMetinBoyut = (int)sizeBox.SelectedItem;
                settings.CizgiMetinKalin = boldCheckBox.Checked; settings.CizgiMetinItalik = italicCheckBox.Checked; settings.CizgiMetinDikey = verticalBox.SelectedIndex; settings.CizgiMetinYatay = horizontalBox.SelectedIndex; });
        }

        /// <summary>
        /// Adds the milliseconds to the UTC epoch and converts to local time for display, so 0
        /// shows the epoch instant in local time.
        /// </summary>
        private static DateTime FromUnixMilliseconds(long milliseconds) { DateTime epoch = Epoch; return epoch.AddMilliseconds((double)milliseconds).ToLocalTime(); }
        /// <summary>
        /// Treats the picker's value as local time, converts it to UTC, and truncates the
        /// millisecond difference to a long.
        /// </summary>
        private static long ToUnixMilliseconds(DateTime value) { return (long)(DateTime.SpecifyKind(value, DateTimeKind.Local).ToUniversalTime() - Epoch).TotalMilliseconds; }

        /// <summary>
        /// Works on local copies of T1, T2, P1 and P2, which the controls and the angle box update.
        /// They reach settings only when the writer runs.
        /// </summary>
        private void AddTimeRangeRows(NesneAyar settings, Instrument instrument, ChartPanel chart, ref int y, Action<string, Control> addRow, List<Action> saveActions)
        {
            long startTime = settings.T1;
            long endTime = settings.T2;
            double startPrice = settings.P1;
            double endPrice = settings.P2;
            // Set while code writes into the controls, so the change handlers skip their own
            // updates.
            bool isUpdating = false;
            // Decimals are capped at 8 and default to 5 when there is no instrument.
            int decimals = instrument != null ? Math.Min(8, instrument.Decimals) : 5;
            Func<double, NumericUpDown> createPriceBox = value => new NumericUpDown { Minimum = 0, Maximum = 100000000, DecimalPlaces = decimals, Increment = (decimal)Math.Pow(10, -decimals), Width = 120, Value = (decimal)Math.Max(0, Math.Min(1e8, value)) };
            var startPicker = CreateDateTimePicker();
            var endPicker = CreateDateTimePicker();
            var startPriceBox = createPriceBox(startPrice);
            var endPriceBox = createPriceBox(endPrice);
            startPicker.Value = FromUnixMilliseconds(startTime);
            endPicker.Value = FromUnixMilliseconds(endTime);
            addRow(StringTable.GetString4(), CreateTimePriceRow(startPicker, startPriceBox));
            addRow(StringTable.GetString4(), CreateTimePriceRow(endPicker, endPriceBox));
            var extendCheckBox = new CheckBox { Text = Translations.Translate(StringTable.uh()), Checked = settings.SagaUzat, AutoSize = true };
            addRow(StringTable.uI(), extendCheckBox);
            var angleBox = new NumericUpDown { Minimum = -90, Maximum = 90, DecimalPlaces = 1, Increment = 1, Width = 80, Tag = StringTable.uR() };
            // The angle box works only with a chart that reports CanScroll(); otherwise angle
            // changes are ignored.
            bool angleEnabled = chart != null && chart.CanScroll();
            angleBox.Enabled = angleEnabled;
            addRow(StringTable.ur(), angleBox);
            AngleBox = angleBox;
            EndPriceBox = endPriceBox;
            EndTimePicker = endPicker;
            // Asks the chart for the angle between the two points, clamps it to ±90 and rounds to
            // one decimal. The write happens under isUpdating so the angle handler does not
            // recompute the end point.
            Action recalculateAngle = () =>
            {
                if (!angleEnabled) return;
                isUpdating = true;
                try
                {
                    angleBox.Value = (decimal)Math.Round(Math.Max(-90, Math.Min(90, chart.GetAngle(startTime, startPrice, endTime, endPrice))), 1);
                }
                finally
                {
                    isUpdating = false;
                }
            };
            // The initial angle is set before the handlers are attached, so it triggers neither of
            // them.
            recalculateAngle();
            EventHandler onValueChanged = (s, e) =>
            {
                if (isUpdating) return;
                // Times are compared by whole minutes (ms / 60000). A stored time is replaced only
                // when its minute changes, so its seconds survive edits to other controls.
                if (ToUnixMilliseconds(startPicker.Value) / 60000L != startTime / 60000L) startTime = ToUnixMilliseconds(startPicker.Value);
                if (ToUnixMilliseconds(endPicker.Value) / 60000L != endTime / 60000L) endTime = ToUnixMilliseconds(endPicker.Value);
                // A price is replaced only when the box differs from the stored value rounded to
                // the box's decimals. A stored 1.234567 shown as 1.23457 therefore keeps its full
                // value unless the user edits it.
                if (Math.Round((decimal)startPrice, decimals) != startPriceBox.Value) startPrice = (double)startPriceBox.Value;
                if (Math.Round((decimal)endPrice, decimals) != endPriceBox.Value) endPrice = (double)endPriceBox.Value;
                recalculateAngle();
            };
            startPicker.ValueChanged += onValueChanged;
            endPicker.ValueChanged += onValueChanged;
            startPriceBox.ValueChanged += onValueChanged;
            endPriceBox.ValueChanged += onValueChanged;
            // Typing an angle keeps the start point and moves the end point. If the end is not
            // after the start, it is first moved to chart.OffsetTime(startTime, 20).
            angleBox.ValueChanged += (s, e) =>
            {
                if (isUpdating || !angleEnabled) return;
                if (endTime <= startTime) endTime = chart.OffsetTime(startTime, 20);
                endPrice = chart.GetYAtX(startTime, startPrice, endTime, (double)angleBox.Value);
                // The new end point is written back under the guard, so onValueChanged neither
                // overwrites the working copies nor recalculates the angle.
                isUpdating = true;
                try
                {
                    endPicker.Value = FromUnixMilliseconds(endTime);
                    endPriceBox.Value = (decimal)Math.Max(0, Math.Min(1e8, endPrice));
                }
                finally
                {
                    isUpdating = false;
                }
            };
            saveActions.Add(() =>
            {
                // Reading NumericUpDown.Value commits text still being typed and raises
                // ValueChanged. This refreshes the working copies, angle first, before they are
                // written.
                _ = angleBox.Value;
                _ = startPriceBox.Value;
                _ = endPriceBox.Value;
                settings.T1 = startTime;
                settings.P1 = startPrice;
                settings.T2 = endTime;
                settings.P2 = endPrice;
                settings.SagaUzat = extendCheckBox.Checked;
            });
        }
    }

}
