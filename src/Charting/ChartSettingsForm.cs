/*
 * Builds a modal dialog that edits a chart's settings in three tabs: chart type and behaviour,
 * which chart parts are shown, and colour theme. Each control either captures or registers a
 * deferred write in applyActions, and FormClosing runs those writes, in the order they were
 * registered, only when the dialog ends with DialogResult.OK. Colour edits go straight into the
 * theme object taken from settings.Renk.Clone(), so the embedded preview can redraw at once, and
 * that object is assigned back to settings.Renk only on OK. Choosing a colour scheme copies its
 * fields into the same theme object and then resyncs every picker.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using ZalvaRa.Terminal;
using App;

namespace Charting
{
    /// <summary>
    /// Dialog whose edits reach the chart settings only through the deferred actions collected
    /// while the controls are built.
    /// </summary>
    public class ChartSettingsForm : Form
    {
        /// <summary>
        /// Whatever chart.Settings returned; every deferred action writes here when OK is pressed.
        /// </summary>
        private readonly GrafikAyar settings;
        /// <summary>
        /// Working theme from settings.Renk.Clone(); pickers and scheme changes write into it at
        /// once, and the settings receive it only on OK.
        /// </summary>
        private readonly GrafikRenk theme;
        /// <summary>
        /// Deferred writes, one per control or group, run in registration order by the FormClosing
        /// handler.
        /// </summary>
        private readonly List<Action> applyActions;
        /// <summary>
        /// Static, so its value is shared by every instance; -1 or any index outside the tab range
        /// leaves the default tab selected.
        /// </summary>
        public static int InitialTabIndex = -1;

        /// <summary>
        /// All controls, closures and deferred actions are wired here; nothing reaches settings
        /// until the form closes with OK.
        /// </summary>
        public ChartSettingsForm(ChartPanel chart)
        {
            applyActions = new List<Action>();
            settings = chart.Settings;
            theme = settings.Renk.Clone();
            {
                #region s2(options)
                var tabs = new TabControl() { Dock = DockStyle.Top, Height = 422 };
                // Running vertical position shared by the option rows; it is reset at the start of
                // each tab.
                int rowTop = 16;
                // Pending chart type: radio changes update it at once so the preview label follows
                // before anything is saved.
                string chartStyle = settings.Tur;
                CheckBox bid, ask, grid, vol;
                Action manage;

                #region chart behavior (on top)
                    #region panel behavior
                    var tabPanel = new TabPage(Translations.Translate(Resources.StringTable.uv()));
                {
                    // Pairs of [stored type value, displayed text]; the first element is compared
                    // with settings.Tur and later written back to it.
                    var radioTypes = new[] { new[]{Resources.StringTable.GetString257(), Resources.StringTable.GetString258()}, new[] { Resources.StringTable.GetString259(), Resources.StringTable.GetString260() }, new[] { Resources.StringTable.GetString261(), Resources.StringTable.GetString262() }, new[] { Resources.StringTable.Fe(), Resources.StringTable.GetString264() } };

                    foreach (var x in radioTypes)
                    {
                        // Radios on the same TabPage exclude each other; if settings.Tur matches
                        // none of the pairs, none starts checked and Tur is left unchanged on OK.
                        var c = new RadioButton() { Text = Translations.Translate(x[1]), Checked = settings.Tur == x[0], Location = new Point(20, rowTop), AutoSize = true };
                        // Copied into a local so each closure below keeps the value from its own
                        // iteration.
                        string type = x[0];
                        tabPanel.Controls.Add(c);
                        c.CheckedChanged += delegate { if (c.Checked) { chartStyle = type; } };
                        // Only the radio checked at close writes settings.Tur.
                        applyActions.Add(delegate { if (c.Checked) { settings.Tur = type; } });

                        rowTop += 26;
                    }

                    // With four radios from 16 at steps of 26, rowTop reaches 120 and this gap
                    // makes it 130 for the first checkbox.
                    rowTop += 10;

                    AddOption(tabPanel, ref rowTop, Resources.StringTable.GetString274(), settings.Kaydirma, delegate(bool _) { settings.Kaydirma = _; });
                    AddOption(tabPanel, ref rowTop, Resources.StringTable.GetString272(), settings.OtoKaydir, delegate(bool _) { settings.OtoKaydir = _; });
                    AddOption(tabPanel, ref rowTop, Resources.StringTable.uW(), settings.Log, delegate(bool _) { settings.Log = _; });
                }
                    #endregion

                    #region parts behavior
                    var tabParts = new TabPage(Translations.Translate(Resources.StringTable.Il()));
                {
                    rowTop = 16;
                    AddOption(tabParts, ref rowTop, Resources.StringTable.uw(), settings.Ticker, delegate(bool _) { settings.Ticker = _; });
                    AddOption(tabParts, ref rowTop, Resources.StringTable.Ha(), settings.OHLC, delegate(bool _) { settings.OHLC = _; });
                    // The returned checkboxes for bid, ask, grid and volume are kept so the
                    // preview can read their current, unsaved state.
                    bid = AddOption(tabParts, ref rowTop, Resources.StringTable.uX(), settings.BidCizgi, delegate(bool _) { settings.BidCizgi = _; });
                    ask = AddOption(tabParts, ref rowTop, Resources.StringTable.ux(), settings.AskCizgi, delegate(bool _) { settings.AskCizgi = _; });
                    AddOption(tabParts, ref rowTop, Resources.StringTable.uY(), settings.DonemAyirici, delegate(bool _) { settings.DonemAyirici = _; });
                    grid = AddOption(tabParts, ref rowTop, Resources.StringTable.uy(), settings.Izgara, delegate(bool _) { settings.Izgara = _; });
                    vol = AddOption(tabParts, ref rowTop, Resources.StringTable.uZ(), settings.Hacim, delegate(bool _) { settings.Hacim = _; });
                    AddOption(tabParts, ref rowTop, Resources.StringTable.uz(), settings.IslemSeviyeleri, delegate(bool _) { settings.IslemSeviyeleri = _; });
                }
                    #endregion
                    #region theme
                    var tabTheme = new TabPage(Translations.Translate(Resources.StringTable.tm()));
                {
                    //color chooser
                    var colorChoose = new PriceChartControl() { Bounds = new Rectangle(10, 44, 262, 336), Theme = theme};
                    // The preview pulls these values through callbacks, so it shows the pending
                    // choices rather than the saved settings.
                    colorChoose.LabelProvider = delegate { return chartStyle; };
                    colorChoose.ShowGrid = delegate { return grid.Checked; };
                    colorChoose.ShowVolume = delegate { return vol.Checked; };
                    colorChoose.ShowBidLine = delegate { return bid.Checked; };
                    colorChoose.ShowAskLine = delegate { return ask.Checked; };
                    tabTheme.Controls.Add(colorChoose);

                    //schema
                    var colorSchema = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(410, 12), Width = 200};
                    colorSchema.Items.AddRange(GrafikRenk.Semalar);
                    colorSchema.SelectedItem = settings.Sema;
                    // If the saved scheme name is not in the list, SelectedItem leaves the index
                    // at -1, so the first scheme is shown; the change handler is attached later,
                    // so this does not overwrite theme.
                    if (colorSchema.SelectedIndex < 0) colorSchema.SelectedIndex = 0;
                    tabTheme.Controls.Add(new Label() { Text = Translations.Translate(Resources.StringTable.HB()) + Resources.StringTable.gn(), Location = new Point(286, 15), AutoSize = true });
                    tabTheme.Controls.Add(colorSchema);

                    //otomatik colors
                    var colors = new List<KeyValuePair<ColorPickerControl, Func<int>>>();
                    rowTop = 50;

                    // Adds a label and colour picker row: a reads the caption, b reads the current
                    // theme value, c writes it, d goes to the ColorPickerControl constructor; the
                    // picker and getter are kept in colors for later resync.
                    Action<string, Func<int>, Action<int>, bool> addColor = delegate(string a, Func<int> b, Action<int> c, bool d)
                    {
                        tabTheme.Controls.Add(new Label() { Text = Translations.Translate(a) + Resources.StringTable.gn(), Location = new Point(286, rowTop+4), AutoSize = true });

                        var _ = new ColorPickerControl(d) { Location = new Point(410, rowTop), Width = 200 };
                        _.SelectedArgb = b.Invoke();
                        // Writing into theme at once and invalidating keeps the preview in step
                        // with each picker change.
                        _.ValueChanged += delegate(int z) { c.Invoke(z); colorChoose.Invalidate(); };
                        tabTheme.Controls.Add(_);
                        colors.Add(new KeyValuePair<ColorPickerControl, Func<int>>(_, b));

                        // Rows start at 50 and step 27, so the twelfth row sits at 347.
                        rowTop += 27;
                    };
                    #region renk ayarlarý

                    addColor(Resources.StringTable.VA(), delegate { return theme.Zemin; }, delegate(int i) { theme.Zemin = i; }, false);
                    addColor(Resources.StringTable.Va(), delegate { return theme.OnPlan; }, delegate(int i) { theme.OnPlan = i; }, false);
                    addColor(Resources.StringTable.Fg(), delegate { return theme.Izgara; }, delegate(int i) { theme.Izgara = i; }, true);
                    addColor(Resources.StringTable.VB(), delegate { return theme.CubukYukari; }, delegate(int i) { theme.CubukYukari = i; }, true);
                    addColor(Resources.StringTable.Vb(), delegate { return theme.CubukAsagi; }, delegate(int i) { theme.CubukAsagi = i; }, true);
                    addColor(Resources.StringTable.VC(), delegate { return theme.BogaMum; }, delegate(int i) { theme.BogaMum = i; }, true);
                    addColor(Resources.StringTable.Vc(), delegate { return theme.AyiMum; }, delegate(int i) { theme.AyiMum = i; }, true);
                    addColor(Resources.StringTable.VD(), delegate { return theme.Cizgi; }, delegate(int i) { theme.Cizgi = i; }, true);
                    addColor(Resources.StringTable.eA(), delegate { return theme.Hacim; }, delegate(int i) { theme.Hacim = i; }, true);
                    addColor(Resources.StringTable.Vd(), delegate { return theme.BidCizgi; }, delegate(int i) { theme.BidCizgi = i; }, true);
                    addColor(Resources.StringTable.VE(), delegate { return theme.AskCizgi; }, delegate(int i) { theme.AskCizgi = i; }, true);
                    addColor(Resources.StringTable.Ve(), delegate { return theme.StopSeviye; }, delegate(int i) { theme.StopSeviye = i; }, true);

                    //who'll populate it
                    manage = delegate
                    {
                        //copy values to current instance
                        GrafikRenk selected = GrafikRenk.FromName((string)colorSchema.SelectedItem);

                        // Copies every field that GetFields returns from the selected scheme's
                        // GrafikRenk into the shared theme object, so the preview keeps its
                        // reference and sees the new colours.
                        foreach (var f in typeof(GrafikRenk).GetFields())
                            f.SetValue(theme, f.GetValue(selected));

                        //update custom items
                        foreach (var w in colors)
                            w.Key.SelectedArgb = w.Value.Invoke();

                        // Pickers are refreshed from the getters first, then the preview is
                        // redrawn with the updated theme.
                        colorChoose.Invalidate();
                    };

                    //events
                    colorSchema.SelectedIndexChanged += delegate { manage(); };
                    // Toggling these checkboxes only redraws the preview; their settings are
                    // written on OK through the actions AddOption registered.
                    foreach (var cb in new[] { bid, ask, grid, vol }) cb.CheckedChanged += delegate { colorChoose.Invalidate(); };
                    #endregion
                    //once ok pressed, apply tada!
                    applyActions.Add(delegate
                    {
                        // Registered last, after the AddOption actions, so scheme name and theme
                        // are written after the other settings.
                        settings.Sema = (string)colorSchema.SelectedItem;
                        settings.Renk = theme;
                    });
                }
                    #endregion
                #endregion

                // Tab order here sets the indexes that InitialTabIndex refers to: 0 panel, 1
                // parts, 2 theme.
                tabs.TabPages.AddRange(new TabPage[] { tabPanel, tabParts, tabTheme });

                // Altta butonlar
                var bKaydet = new Button() { Text = Translations.Translate(Resources.StringTable.GetString25()), Location = new Point(10, 416 + 20), Size = new Size(90, 26) };
                // This button re-applies the selected scheme, replacing any custom colour edits in
                // theme and in the pickers.
                bKaydet.Click += delegate
                {
                    manage();
                };

                // Setting DialogResult lets the button close the modal dialog with that result
                // without a click handler.
                var bOkey = new Button() { Text = Translations.Translate(Resources.StringTable.GetString330()), DialogResult = DialogResult.OK, Location = new Point(460, 416 + 20), Size = new Size(80, 26) };
                var bIptal = new Button() { Text = Translations.Translate(Resources.StringTable.gO()), DialogResult = DialogResult.Cancel, Location = new Point(548, 416 + 20), Size = new Size(80, 26) };

                // Son ayarlar
                this.Text = Translations.Translate(Resources.StringTable.FQ()) + Resources.StringTable.GetString325() + chart.GetTitle();
                FormBorderStyle = FormBorderStyle.FixedDialog;
                MaximizeBox = MinimizeBox = false;
                ShowInTaskbar = false;
                StartPosition = FormStartPosition.CenterParent;
                // Height 470 leaves room below the 422-pixel tab control for the buttons at y 436,
                // which end at 462.
                ClientSize = new Size(640, 470);
                this.Font = new Font(Resources.StringTable.GetString13(), 9f);
                Controls.AddRange(new Control[] { tabs, bKaydet, bOkey, bIptal });
                AcceptButton = bOkey;
                CancelButton = bIptal;

                //apply changes
                this.FormClosing += delegate(object _, FormClosingEventArgs __)
                {
                    // Any other result, such as Cancel, drops every pending write; only theme
                    // itself has already been changed.
                    if (DialogResult == DialogResult.OK)
                    {
                        foreach (var i in applyActions) i.Invoke();
                    }
                };

                //select last tab
                if (InitialTabIndex >= 0 && InitialTabIndex < tabs.TabCount) tabs.SelectedIndex = InitialTabIndex;
                #endregion s2(options)
            }

        }
        /// <summary>
        /// seçenek satırı ekler; değer form OK ile kapanınca uygulanır
        /// </summary>
        private CheckBox AddOption(TabPage page, ref int top, string text, bool value, Action<bool> apply)
        {
            // Row of one checkbox at the current top; the caption string is translated before
            // display.
            var c = new CheckBox { Text = Translations.Translate(text), Checked = value, Location = new Point(20, top), AutoSize = true };
            page.Controls.Add(c);
            // The checkbox state is read only when the action runs at close, so toggling it back
            // and forth before OK has no effect until then.
            applyActions.Add(delegate { apply(c.Checked); });
            // Advances the caller's position by one 26-pixel row for the next option.
            top += 26;
            return c;
        }
    }
}
