/*
 * Holds the main form's options dialog and a helper that packs two 16-bit values into an LParam.
 * ShowSettingsDialog builds a modal form with seven tabs and fills each control from settings,
 * session or server data; nothing is written back unless the dialog closes with OK. On OK it
 * applies changes in a fixed order. The feature and algorithm switches go through
 * SetFeatureEnabled and DataCache, and only when they changed. Chart, algorithm and mail values
 * are copied into settings and saved, and a language change comes last through ChangeLanguage. A
 * SaveDialog helper holds the mail fields and builds the record that is read back on OK.
 */
namespace Charting {
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows.Forms;
    using App;
    using ZalvaRa.Terminal;
    using Resources;

    public partial class MainForm : Form {
        /// <summary>
        /// Shift binds tighter than &amp; and &amp; binds tighter than |, so this is (high &lt;&lt;
        /// 16) | (low &amp; 65535): high goes to the upper 16 bits and low is cut to its lower 16
        /// bits. For example, low 10 and high 20 give 20*65536 + 10 = 1310730, and a low of -1
        /// becomes 65535 because of the mask.
        /// </summary>
        private static IntPtr MakeLParam(int low, int high) {
            return (IntPtr)(high << 16 | low & 65535);
        }

        /// <summary>
        /// Shows the options dialog modally and applies its values only on OK. The form is kept in
        /// a DialogHost so SaveDialog can reach it through Holder. The using block disposes the
        /// form and its controls on every exit, including the early return when the dialog is not
        /// accepted.
        /// </summary>
        private void ShowSettingsDialog() {
            var host = new DialogHost();
            // The fixed 620x370 client area holds the 604x318 tab control at (8,8), with the OK
            // and Cancel buttons at y 334 below it.
            host.Form = new Form {
                Text = Translations.Translate(StringTable.GetString225()),
                FormBorderStyle = FormBorderStyle.FixedDialog,
                MaximizeBox = false, MinimizeBox = false,
                StartPosition = FormStartPosition.CenterParent,
                ClientSize = new Size(620, 370),
                Font = this.Font, ShowInTaskbar = false,
            };
            using (host.Form) {
                // eposta collects the SMTP controls as they are created further down, so its
                // fields are filled before the save button's handler is attached.
                var eposta = new SaveDialog();
                eposta.Holder = host;
                var st = new TabControl {
                    Bounds = new Rectangle(8, 8, 604, 318),
                };
                // This first tab is read only. One label joins server name, URL, a tenant part
                // (added only when Tenant is non-empty), server version, user code and branding
                // title.
                var t1 = new TabPage(Translations.Translate(StringTable.GetString717()));
                t1.Controls.Add(new Label {
                    AutoSize = false, Bounds = new Rectangle(16, 16, 560, 120),
                    Text = Translations.Translate(StringTable.GetString717()) + StringTable.GetString401() + this.server.Ad + StringTable.GetString327() +
                           this.server.Url + (this.server.Tenant.Length > 0 ? StringTable.GetString172() + this.server.Tenant + StringTable.GetString174() : StringTable.GetString18()) +
                           StringTable.GetString718() + Translations.Translate(StringTable.GetString719()) + StringTable.GetString401() + this.session.ServerVersion +
                           StringTable.GetString329() + this.session.UserCode + StringTable.GetString327() + this.Branding.Title,
                });
                var t2 = new TabPage(Translations.Translate(StringTable.GetString720()));
                // The checkbox starts from settings.TekTik. On OK a change is passed to
                // SetFeatureEnabled instead of being assigned here.
                var tekTik = new CheckBox {
                    Text = Translations.Translate(StringTable.GetString531()),
                    Checked = this.settings.TekTik, Location = new Point(20, 20), AutoSize = true,
                };
                t2.Controls.Add(tekTik);
                t2.Controls.Add(new Label {
                    AutoSize = false, Bounds = new Rectangle(38, 44, 520, 48), ForeColor = ThemeManager.currentTheme.MutedText,
                    Text = Translations.Translate(StringTable.GetString710()),
                });
                var t3 = new TabPage(Translations.Translate(StringTable.GetString721()));
                var tema = new ComboBox {
                    DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(120, 18), Width = 160,
                };
                tema.Items.AddRange(new object[] { StringTable.GetString196(), StringTable.GetString198(), StringTable.GetString200() });
                // The current language is mapped to an index: the GetString199 code gives 1, the
                // GetString201 code gives 2 and any other value gives 0. The same indices are
                // mapped back to codes on OK.
                tema.SelectedIndex = Translator.CurrentLanguage == StringTable.GetString199() ? 1 : Translator.CurrentLanguage == StringTable.GetString201() ? 2 : 0;
                t3.Controls.Add(new Label {
                    Text = Translations.Translate(StringTable.GetString722()) + StringTable.GetString703(), Location = new Point(20, 21), AutoSize = true,
                });
                t3.Controls.Add(tema);
                t3.Controls.Add(new Label {
                    AutoSize = false, Bounds = new Rectangle(20, 56, 540, 40), ForeColor = ThemeManager.currentTheme.MutedText,
                    Text = Translations.Translate(StringTable.GetString723()) + StringTable.GetString401() + TAyar.YolGoster,
                });
                var t7 = new TabPage(Translations.Translate(StringTable.GetString724()));
                var sesAcik = new CheckBox {
                    Text = Translations.Translate(StringTable.GetString725()), Checked = this.settings.SesAcik,
                    Location = new Point(20, 20), AutoSize = true,
                };
                t7.Controls.Add(sesAcik);
                t7.Controls.Add(new Label {
                    AutoSize = false, Bounds = new Rectangle(38, 44, 520, 40), ForeColor = ThemeManager.currentTheme.MutedText,
                    Text = Translations.Translate(StringTable.GetString726()),
                });
                var sesDenem = new Button {
                    Text = Translations.Translate(StringTable.GetString727()), Location = new Point(20, 92), Size = new Size(90, 26),
                };
                // The test button is wired straight to PlayAlertSound and does not depend on the
                // checkbox state.
                sesDenem.Click += PlayAlertSound;
                t7.Controls.Add(sesDenem);
                var t5 = new TabPage(Translations.Translate(StringTable.GetString536()));
                var vSema = new ComboBox {
                    DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(190, 16), Width = 200,
                };
                foreach (var gs in GrafikRenk.Semalar) {
                    _ = vSema.Items.Add(gs);
                }
                // If the saved scheme name is not in GrafikRenk.Semalar, nothing is selected and
                // the first entry is picked, so the combo is never blank while it has items.
                vSema.SelectedItem = this.settings.VarsSema;
                if (vSema.SelectedIndex < 0 && vSema.Items.Count > 0) {
                    vSema.SelectedIndex = 0;
                }
                var vTur = new ComboBox {
                    DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(190, 46), Width = 200,
                };
                vTur.Items.AddRange(new object[] {
                    Translations.Translate(StringTable.GetString258()),
                    Translations.Translate(StringTable.GetString260()),
                    Translations.Translate(StringTable.GetString262()),
                });
                // Saved VarsTur gives an index: GetString257 gives 0, GetString261 gives 2 and any
                // other value gives 1. On OK index 1 is written back as GetString259, so an
                // unrecognised value is saved as that.
                vTur.SelectedIndex = this.settings.VarsTur == StringTable.GetString257() ? 0 : this.settings.VarsTur == StringTable.GetString261() ? 2 : 1;
                // The saved bar limit is clamped before it is assigned because NumericUpDown
                // throws if Value falls outside Minimum..Maximum, so 500 shows as 1000 and
                // 2,500,000 as 1,000,000. Increment only sets the arrow step, so a typed value
                // need not be a multiple of 1000.
                var vMax = new NumericUpDown {
                    Location = new Point(190, 76), Width = 120,
                    Minimum = 1000, Maximum = 1000000, Increment = 1000,
                    Value = Math.Max(1000, Math.Min(1000000, this.settings.EnFazlaCubuk)),
                };
                var vIzg = new CheckBox {
                    Text = Translations.Translate(StringTable.GetString533()), Checked = this.settings.VarsIzgara,
                    Location = new Point(20, 112), AutoSize = true,
                };
                var vHac = new CheckBox {
                    Text = Translations.Translate(StringTable.GetString534()), Checked = this.settings.VarsHacim,
                    Location = new Point(20, 136), AutoSize = true,
                };
                var vAsk = new CheckBox {
                    Text = Translations.Translate(StringTable.GetString728()), Checked = this.settings.VarsAsk,
                    Location = new Point(20, 160), AutoSize = true,
                };
                var vSev = new CheckBox {
                    Text = Translations.Translate(StringTable.GetString535()), Checked = this.settings.VarsSeviye,
                    Location = new Point(300, 112), AutoSize = true,
                };
                var vOhlc = new CheckBox {
                    Text = Translations.Translate(StringTable.GetString729()), Checked = this.settings.VarsOHLC,
                    Location = new Point(300, 136), AutoSize = true,
                };
                t5.Controls.Add(new Label {
                    Text = Translations.Translate(StringTable.GetString730()) + StringTable.GetString703(), Location = new Point(20, 19), AutoSize = true,
                });
                t5.Controls.Add(vSema);
                t5.Controls.Add(new Label {
                    Text = Translations.Translate(StringTable.GetString731()) + StringTable.GetString703(), Location = new Point(20, 49), AutoSize = true,
                });
                t5.Controls.Add(vTur);
                t5.Controls.Add(new Label {
                    Text = Translations.Translate(StringTable.GetString732()) + StringTable.GetString703(), Location = new Point(20, 79), AutoSize = true,
                });
                t5.Controls.Add(vMax);
                t5.Controls.Add(vIzg);
                t5.Controls.Add(vHac);
                t5.Controls.Add(vAsk);
                t5.Controls.Add(vSev);
                t5.Controls.Add(vOhlc);
                t5.Controls.Add(new Label {
                    AutoSize = false, Bounds = new Rectangle(20, 196, 560, 34), ForeColor = ThemeManager.currentTheme.MutedText,
                    Text = Translations.Translate(StringTable.GetString733()),
                });
                var t6 = new TabPage(Translations.Translate(StringTable.GetString442()));
                // algoAcik is the main switch; the three indented checkboxes are saved on OK
                // whatever its state.
                var algoAcik = new CheckBox {
                    Text = Translations.Translate(StringTable.GetString734()), Checked = this.settings.AlgoAcik,
                    Location = new Point(20, 20), AutoSize = true,
                };
                var algoHesap = new CheckBox {
                    Text = Translations.Translate(StringTable.GetString735()), Checked = this.settings.AlgoHesapDegisince,
                    Location = new Point(38, 50), AutoSize = true,
                };
                var algoProfil = new CheckBox {
                    Text = Translations.Translate(StringTable.GetString736()), Checked = this.settings.AlgoProfilDegisince,
                    Location = new Point(38, 74), AutoSize = true,
                };
                var algoGrafik = new CheckBox {
                    Text = Translations.Translate(StringTable.GetString737()), Checked = this.settings.AlgoGrafikDegisince,
                    Location = new Point(38, 98), AutoSize = true,
                };
                t6.Controls.Add(algoAcik);
                t6.Controls.Add(algoHesap);
                t6.Controls.Add(algoProfil);
                t6.Controls.Add(algoGrafik);
                t6.Controls.Add(new Label {
                    AutoSize = false, Bounds = new Rectangle(20, 136, 560, 48), ForeColor = ThemeManager.currentTheme.MutedText,
                    Text = Translations.Translate(StringTable.GetString738()),
                });
                var t8 = new TabPage(Translations.Translate(StringTable.GetString739()));
                var epAcik = new CheckBox {
                    Text = Translations.Translate(StringTable.GetString740()), Checked = this.settings.EpostaAcik,
                    Location = new Point(20, 16), AutoSize = true,
                };
                // CreateInputBox takes the y position. The boxes sit at 46 to 166 in steps of 30,
                // each 3 pixels above its label at 49 to 169.
                Func<int, TextBox> tx = CreateInputBox;
                eposta.NameBox = tx(46);
                eposta.NameBox.Text = this.settings.SmtpSunucu;
                // The port is clamped to 1..65535 by the same NumericUpDown range rule, so a saved
                // 0 shows as 1.
                eposta.CountInput = new NumericUpDown {
                    Location = new Point(460, 46), Width = 70,
                    Minimum = 1, Maximum = 65535,
                    Value = Math.Max(1, Math.Min(65535, this.settings.SmtpPort)),
                };
                eposta.EnabledCheck = new CheckBox {
                    Text = StringTable.GetString741(), Checked = this.settings.SmtpSsl,
                    Location = new Point(460, 76), AutoSize = true,
                };
                eposta.FieldTwo = tx(76);
                eposta.FieldTwo.Text = this.settings.SmtpKullanici;
                eposta.FieldThree = tx(106);
                // The box masks what it shows, but the stored value is still loaded into it in
                // full.
                eposta.FieldThree.UseSystemPasswordChar = true;
                eposta.FieldThree.Text = this.settings.SmtpParola;
                eposta.FieldFour = tx(136);
                eposta.FieldFour.Text = this.settings.EpostaKimden;
                eposta.FieldFive = tx(166);
                eposta.FieldFive.Text = this.settings.EpostaKime;
                // SaveButton has the same caption string as the sound button and runs
                // eposta.OnSave. Builder points at BuildRecord, which is also used to read the
                // fields back on OK.
                eposta.SaveButton = new Button {
                    Text = Translations.Translate(StringTable.GetString727()), Location = new Point(190, 200), Size = new Size(90, 26),
                };
                eposta.StatusLabel = new Label {
                    AutoSize = false, Bounds = new Rectangle(290, 204, 300, 40), ForeColor = ThemeManager.currentTheme.MutedText,
                };
                eposta.Builder = eposta.BuildRecord;
                eposta.SaveButton.Click += eposta.OnSave;
                t8.Controls.Add(epAcik);
                t8.Controls.Add(new Label {
                    Text = Translations.Translate(StringTable.GetString742()) + StringTable.GetString703(), Location = new Point(20, 49), AutoSize = true,
                });
                t8.Controls.Add(eposta.NameBox);
                t8.Controls.Add(eposta.CountInput);
                t8.Controls.Add(eposta.EnabledCheck);
                t8.Controls.Add(new Label {
                    Text = Translations.Translate(StringTable.GetString743()) + StringTable.GetString703(), Location = new Point(20, 79), AutoSize = true,
                });
                t8.Controls.Add(eposta.FieldTwo);
                t8.Controls.Add(new Label {
                    Text = Translations.Translate(StringTable.GetString744()) + StringTable.GetString703(), Location = new Point(20, 109), AutoSize = true,
                });
                t8.Controls.Add(eposta.FieldThree);
                t8.Controls.Add(new Label {
                    Text = Translations.Translate(StringTable.GetString745()) + StringTable.GetString703(), Location = new Point(20, 139), AutoSize = true,
                });
                t8.Controls.Add(eposta.FieldFour);
                t8.Controls.Add(new Label {
                    Text = Translations.Translate(StringTable.GetString746()) + StringTable.GetString703(), Location = new Point(20, 169), AutoSize = true,
                });
                t8.Controls.Add(eposta.FieldFive);
                t8.Controls.Add(eposta.SaveButton);
                t8.Controls.Add(eposta.StatusLabel);
                // Tab indices follow this order, not the t numbers: 0 t1, 1 t2, 2 t5, 3 t6, 4 t8,
                // 5 t7, 6 t3.
                st.TabPages.AddRange(new TabPage[] { t1, t2, t5, t6, t8, t7, t3 });
                // Opens on index 1 by default. An in-range FocusedIndex overrides that once and is
                // then reset to -1, so the next opening falls back to 1; for example, 4 opens the
                // SMTP tab. An out-of-range value leaves index 1 and FocusedIndex unchanged.
                st.SelectedIndex = 1;
                if (this.FocusedIndex >= 0 && this.FocusedIndex < st.TabCount) {
                    st.SelectedIndex = this.FocusedIndex;
                    this.FocusedIndex = -1;
                }
                var tamam = new Button {
                    Text = Translations.Translate(StringTable.GetString330()), DialogResult = DialogResult.OK, Location = new Point(444, 334), Size = new Size(80, 26),
                };
                var iptal = new Button {
                    Text = Translations.Translate(StringTable.GetString704()), DialogResult = DialogResult.Cancel, Location = new Point(532, 334), Size = new Size(80, 26),
                };
                host.Form.Controls.Add(st);
                host.Form.Controls.Add(tamam);
                host.Form.Controls.Add(iptal);
                // AcceptButton and CancelButton make Enter and Esc act like clicking OK and
                // Cancel.
                host.Form.AcceptButton = tamam; host.Form.CancelButton = iptal;
                // Any result other than OK returns here, leaving settings as they were.
                if (host.Form.ShowDialog(this) != DialogResult.OK) {
                    return;
                }
                // Only a change is forwarded; settings.TekTik itself is not assigned in this
                // method.
                if (tekTik.Checked != this.settings.TekTik) {
                    this.SetFeatureEnabled(tekTik.Checked);
                }
                // The sound flag is saved at once when it changed, separately from the single Save
                // further down.
                if (sesAcik.Checked != this.settings.SesAcik) {
                    this.settings.SesAcik = sesAcik.Checked;
                    this.settings.Save();
                }
                // SelectedItem can only be null when the scheme list is empty, and then the old
                // value is kept.
                this.settings.VarsSema = (string)vSema.SelectedItem ?? this.settings.VarsSema;
                this.settings.VarsTur = vTur.SelectedIndex == 0 ? StringTable.GetString257() : vTur.SelectedIndex == 2 ? StringTable.GetString261() : StringTable.GetString259();
                this.settings.VarsIzgara = vIzg.Checked;
                this.settings.VarsHacim = vHac.Checked;
                this.settings.VarsAsk = vAsk.Checked;
                this.settings.VarsSeviye = vSev.Checked;
                this.settings.VarsOHLC = vOhlc.Checked;
                this.settings.EnFazlaCubuk = (int)vMax.Value;
                // CandleSeries.MaxBars is set from the value just stored, so the new limit is
                // applied without reloading settings.
                CandleSeries.MaxBars = this.settings.EnFazlaCubuk;
                this.settings.AlgoHesapDegisince = algoHesap.Checked;
                this.settings.AlgoProfilDegisince = algoProfil.Checked;
                this.settings.AlgoGrafikDegisince = algoGrafik.Checked;
                // As with TekTik, AlgoAcik is not assigned here; a change is passed to DataCache
                // with the new state.
                if (algoAcik.Checked != this.settings.AlgoAcik) {
                    this.DataCache(algoAcik.Checked);
                }
                // The mail values are read through Builder (BuildRecord) and copied field by
                // field. One Save then stores the chart, algorithm and mail settings together.
                var smtp = eposta.Builder();
                this.settings.EpostaAcik = epAcik.Checked;
                this.settings.SmtpSunucu = smtp.Host;
                this.settings.SmtpPort = smtp.Port;
                this.settings.SmtpSsl = smtp.EnableSsl;
                this.settings.SmtpKullanici = smtp.UserName;
                this.settings.SmtpParola = smtp.Password;
                this.settings.EpostaKimden = smtp.FromAddress;
                this.settings.EpostaKime = smtp.ToAddress;
                this.settings.Save();
                // The language is handled last, after Save, and ChangeLanguage is called only when
                // the chosen code differs from the current one.
                var tm = tema.SelectedIndex == 1 ? StringTable.GetString199() : tema.SelectedIndex == 2 ? StringTable.GetString201() : StringTable.GetString197();
                if (tm != Translator.CurrentLanguage) {
                    this.ChangeLanguage(tm);
                }
            }
        }
    }
}
