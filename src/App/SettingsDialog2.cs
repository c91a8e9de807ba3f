/*
 * Builds a modal settings form for one indicator with four parts: an info page, a grid of input
 * values with an optional price-source box, per-plot colour, width and style controls, and a
 * levels box for indicators drawn in their own pane. The constructor reads stored overrides from
 * the GostergeAyar passed in and falls back to the definition's defaults. GirdileriDoldur fills
 * the grid at construction and again when the reset button is pressed. All saving happens in the
 * FormClosing handler, and every write to the settings object comes after both validation loops,
 * so a rejected value cancels the close and leaves the object unchanged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ZalvaRa.Terminal;

namespace App
{
    /// <summary>Göstergenin kullanıcı ayar penceresi: özel çizimlerin renk/kalınlık/stil atanması, bazı göstergelerin giriş alanları, seviyeler ve bilgi.</summary>
    public class SettingsDialog2 : Form
    {
        /// <summary>
        /// fiyatKaynaklari and fiyatEtiketleri are parallel arrays: combo index i is shown with
        /// fiyatEtiketleri[i] and saved as fiyatKaynaklari[i], so both must keep the same order and
        /// length.
        /// </summary>
        private static readonly string[] fiyatKaynaklari = { Resources.StringTable.@is(), Resources.StringTable.tr(), Resources.StringTable.tS(), Resources.StringTable.ts(), Resources.StringTable.tT(), Resources.StringTable.tt(), Resources.StringTable.tU() };
        private static readonly string[] fiyatEtiketleri = { Resources.StringTable.GetString12(), Resources.StringTable.Ie(), Resources.StringTable.Hs(), Resources.StringTable.HT(), Resources.StringTable.tu(), Resources.StringTable.tV(), Resources.StringTable.tv() };
        /// <summary>
        /// Exactly five styles, matching the 0..4 clamp used below; stored style values are the
        /// combo index plus one, so that 0 can mean "not set".
        /// </summary>
        private static readonly string[] stilEtiketleri = { Resources.StringTable.aDy(), Resources.StringTable.aDZ(), Resources.StringTable.aDz(), Resources.StringTable.adA(), Resources.StringTable.ada() };

        /// <summary>
        /// Settings object edited in place; it is only written inside the FormClosing handler,
        /// after validation succeeds.
        /// </summary>
        private readonly GostergeAyar ayar;
        private readonly OzelSonuc meta;
        private readonly DataGridView girdiTablosu;
        private readonly List<KumGirdi> girdiler;
        private readonly ComboBox fiyatKutusu;
        /// <summary>
        /// One entry per plot that received a row, pairing the plot with its controls in the order
        /// colour picker, width, style; FormClosing casts them back by that position.
        /// </summary>
        private readonly List<KeyValuePair<OzelCizim, Control[]>> cizimKontrolleri = new List<KeyValuePair<OzelCizim, Control[]>>();
        private readonly TextBox seviyeKutusu;

        public SettingsDialog2(GostergeAyar gostergeAyar, KumTanim tanim, string altBaslik)
        {
            ayar = gostergeAyar;
            meta = tanim.Meta;
            bool kisa = tanim.Kisa;
            // A null input list becomes empty so that the later Count checks and loops need no
            // null test.
            girdiler = (tanim.Girdiler ?? new KumGirdi[0]).ToList();
            string dosyaAdi = Path.GetFileNameWithoutExtension(ayar.Dosya ?? Resources.StringTable.GetString18());
            Text = dosyaAdi + (altBaslik != null ? Resources.StringTable.GetString172() + altBaslik + Resources.StringTable.GetString174() : Resources.StringTable.GetString18());
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(560, 420);
            Font = new Font(Resources.StringTable.GetString13(), 9f);

            var sekmeler = new TabControl { Bounds = new Rectangle(8, 8, 544, 364) };
            var sihirbaz = new TabPage(Translations.Translate(Resources.StringTable.GetString232()));
            var girdi = new TabPage(Translations.Translate(Resources.StringTable.aDU()));
            var renkler = new TabPage(Translations.Translate(Resources.StringTable.tm()));
            var seviyeSekmesi = new TabPage(Translations.Translate(Resources.StringTable.tN()));
            // The levels tab is only shown when meta.AltPencere is set, but seviyeKutusu is still
            // created, so FormClosing can always read it.
            sekmeler.TabPages.AddRange(new[] { sihirbaz, girdi, renkler });
            if (meta.AltPencere) { sekmeler.TabPages.Add(seviyeSekmesi); }

            string aciklama = tanim.Hakkinda ?? Resources.StringTable.GetString18();
            sihirbaz.Controls.Add(new PictureBox { Image = Charting.IconFactory.GetIcon(Resources.StringTable.GetString261()), SizeMode = PictureBoxSizeMode.CenterImage, Bounds = new Rectangle(14, 14, 32, 32) });
            sihirbaz.Controls.Add(new Label { Text = meta.KisaAd ?? dosyaAdi, Font = new Font(Resources.StringTable.GetString13(), 10f, FontStyle.Bold), Bounds = new Rectangle(54, 16, 460, 22) });
            sihirbaz.Controls.Add(new Label
            {
                Text = (aciklama.Length > 0 ? aciklama + Resources.StringTable.gV() : Resources.StringTable.GetString18()) + Translations.Translate(Resources.StringTable.GetString179()) + Resources.StringTable.aDQ() + ayar.Dosya + Resources.StringTable.GetString327() + Translations.Translate(Resources.StringTable.gX()) + Resources.StringTable.ds() + FileExtensions.GetKindLabel(ayar.Dosya) + Resources.StringTable.GetString327() + Translations.Translate(Resources.StringTable.el()) + Resources.StringTable.ds() + Translations.Translate(meta.AltPencere ? Resources.StringTable.aDV() : Resources.StringTable.aDu()),
                Bounds = new Rectangle(54, 44, 460, 200)
            });

            // Top offset of the grid: 40 leaves room for the price-source row when kisa is set;
            // the height shrinks by the same amount so the bottom edge stays at 326.
            int en = kisa ? 40 : 8;
            girdiTablosu = new DataGridView
            {
                Bounds = new Rectangle(8, en, 520, 326 - en),
                AllowUserToAddRows = false, AllowUserToDeleteRows = false, AllowUserToResizeRows = false, RowHeadersVisible = false,
                SelectionMode = DataGridViewSelectionMode.CellSelect, BackgroundColor = ThemeManager.Palette.Background,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                EditMode = DataGridViewEditMode.EditOnEnter, BorderStyle = BorderStyle.FixedSingle
            };
            // Column 0 shows the read-only name and column 1 the editable value; FormClosing reads
            // Cells[1] by row position, which matches the girdiler order because GirdileriDoldur
            // adds rows in that order.
            girdiTablosu.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = Translations.Translate(Resources.StringTable.tE()), ReadOnly = true, FillWeight = 60 });
            girdiTablosu.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = Translations.Translate(Resources.StringTable.gt()), FillWeight = 40 });
            girdi.Controls.Add(girdiTablosu);

            if (kisa)
            {
                girdi.Controls.Add(new Label { Text = Translations.Translate(Resources.StringTable.Ud()) + Resources.StringTable.gn(), AutoSize = true, Location = new Point(10, 12) });
                fiyatKutusu = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Bounds = new Rectangle(90, 8, 220, 23) };
                foreach (string etiketAdi in fiyatEtiketleri) { fiyatKutusu.Items.Add(Translations.Translate(etiketAdi)); }
                // IndexOf gives -1 when the stored source is not in the list, and Math.Max turns
                // that into 0, so the first entry is selected; a null stored source also resolves
                // to the first entry.
                fiyatKutusu.SelectedIndex = Math.Max(0, Array.IndexOf(fiyatKaynaklari, ayar.Fiyat ?? Resources.StringTable.@is()));
                girdi.Controls.Add(fiyatKutusu);
            }
            if (girdiler.Count == 0) { girdi.Controls.Add(new Label { Text = Translations.Translate(Resources.StringTable.aDv()), AutoSize = true, Location = new Point(14, en + 32), BackColor = ThemeManager.Palette.Background }); }
            GirdileriDoldur(false);

            // Renkler & kalınlık
            int y = 12;
            renkler.Controls.Add(new Label { Text = Translations.Translate(Resources.StringTable.aDW()), Bounds = new Rectangle(12, y, 180, 18), ForeColor = ThemeManager.Palette.MutedText });
            renkler.Controls.Add(new Label { Text = Translations.Translate(Resources.StringTable.UW()), Bounds = new Rectangle(200, y, 90, 18), ForeColor = ThemeManager.Palette.MutedText });
            renkler.Controls.Add(new Label { Text = Translations.Translate(Resources.StringTable.Uo()), Bounds = new Rectangle(300, y, 60, 18), ForeColor = ThemeManager.Palette.MutedText });
            renkler.Controls.Add(new Label { Text = Translations.Translate(Resources.StringTable.Uv()), Bounds = new Rectangle(370, y, 120, 18), ForeColor = ThemeManager.Palette.MutedText });
            y += 22;
            foreach (OzelCizim cizim in meta.Cizimler)
            {
                // Plots of Tur 0 get no row, and rows stop once y passes 300; starting at y = 34
                // with a step of 30, that allows 9 rows (y = 34 to 274). Plots left out here keep
                // their stored values through the first loop in FormClosing.
                if (cizim.Tur == 0 || y > 300) { continue; }
                OzelCizim atom = cizim;
                var etiket = new Label { Text = cizim.Etiket, AutoEllipsis = true, Bounds = new Rectangle(12, y + 4, 180, 18) };
                // A stored colour is used only if the array exists, the index is in range and the
                // entry is non-zero; otherwise the plot's first default colour is used, or red if
                // it has none.
                Color mevcut = (ayar.CizimRenk != null && cizim.Indeks < ayar.CizimRenk.Length && ayar.CizimRenk[cizim.Indeks] != 0) ? Color.FromArgb(ayar.CizimRenk[cizim.Indeks]) : (cizim.Renkler.Length > 0 ? cizim.Renkler[0] : Color.Red);
                var renk = new Charting.ColorPickerControl(false) { Bounds = new Rectangle(200, y, 150, 24) };
                renk.SelectedArgb = mevcut.ToArgb();
                // The width is clamped to 1..5 before assignment because NumericUpDown throws on a
                // Value outside Minimum..Maximum; for example, a stored 8 shows as 5, and a stored
                // 0 falls back to cizim.Kalinlik.
                var kalinlik = new NumericUpDown { Bounds = new Rectangle(300, y + 1, 56, 23), Minimum = 1, Maximum = 5, Value = Math.Max(1, Math.Min(5, (ayar.CizimKalinlik != null && cizim.Indeks < ayar.CizimKalinlik.Length && ayar.CizimKalinlik[cizim.Indeks] > 0) ? ayar.CizimKalinlik[cizim.Indeks] : cizim.Kalinlik)) };
                var stil = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Bounds = new Rectangle(370, y + 1, 140, 23) };
                foreach (string stilAdi in stilEtiketleri) { stil.Items.Add(Translations.Translate(stilAdi)); }
                // Stored styles are one-based, so 1 is subtracted, while cizim.Stil is used as a
                // zero-based index directly; for example, a stored 3 selects index 2. The result
                // is clamped to 0..4.
                stil.SelectedIndex = Math.Max(0, Math.Min(4, (ayar.CizimStil != null && cizim.Indeks < ayar.CizimStil.Length && ayar.CizimStil[cizim.Indeks] > 0) ? ayar.CizimStil[cizim.Indeks] - 1 : cizim.Stil));
                // The style box is enabled only for Tur 1, 2, 6, 10 and 11; on save, a disabled
                // box is ignored, so no style override is written for other plot types.
                bool stilAnlamli = cizim.Tur == 1 || cizim.Tur == 10 || cizim.Tur == 2 || cizim.Tur == 11 || cizim.Tur == 6;
                stil.Enabled = stilAnlamli;
                renkler.Controls.AddRange(new Control[] { etiket, renk, kalinlik, stil });
                cizimKontrolleri.Add(new KeyValuePair<OzelCizim, Control[]>(atom, new Control[] { renk, kalinlik, stil }));
                y += 30;
            }
            if (cizimKontrolleri.Count == 0) { renkler.Controls.Add(new Label { Text = Translations.Translate(Resources.StringTable.aDw()), AutoSize = true, Location = new Point(14, 40) }); }

            // Stored levels take precedence over the definition's levels, and the text box starts
            // empty when both are null.
            double[] seviyeler = ayar.Seviyeler ?? meta.Seviyeler;
            seviyeSekmesi.Controls.Add(new Label { Text = Translations.Translate(Resources.StringTable.Up()) + Resources.StringTable.gn(), AutoSize = true, Location = new Point(12, 18) });
            seviyeKutusu = new TextBox { Bounds = new Rectangle(110, 14, 300, 23), Text = string.Join(Resources.StringTable.KZ(), (seviyeler ?? new double[0]).Select(SeviyeMetni).ToArray()) };
            seviyeSekmesi.Controls.Add(seviyeKutusu);
            seviyeSekmesi.Controls.Add(new Label { Text = Translations.Translate(Resources.StringTable.aDX()), ForeColor = ThemeManager.Palette.MutedText, AutoSize = true, Location = new Point(110, 44) });

            var tamam = new Button { Text = Translations.Translate(Resources.StringTable.GetString330()), Bounds = new Rectangle(284, 382, 84, 28), DialogResult = DialogResult.OK };
            var iptal = new Button { Text = Translations.Translate(Resources.StringTable.gO()), Bounds = new Rectangle(374, 382, 84, 28), DialogResult = DialogResult.Cancel };
            var varsayilan = new Button { Text = Translations.Translate(Resources.StringTable.GetString25()), Bounds = new Rectangle(464, 382, 84, 28) };
            // Reset only reloads the input grid from the definition defaults; colours, levels and
            // the price source stay as they are, and nothing is saved until OK.
            varsayilan.Click += (sender, e) => GirdileriDoldur(true);

            Controls.AddRange(new Control[] { sekmeler, tamam, iptal, varsayilan });
            AcceptButton = tamam; CancelButton = iptal;
            // Opens on the inputs tab when there is anything to edit there (inputs or the price
            // box), otherwise on the colours tab.
            sekmeler.SelectedTab = girdiler.Count > 0 || kisa ? girdi : renkler;

            FormClosing += (sender, e) =>
            {
                // Cancel, or a close with any other result, skips all validation and saving.
                if (DialogResult != DialogResult.OK) { return; }
                // Giriş alanları
                girdiTablosu.EndEdit();
                var yeni = new Dictionary<string, string>();
                for (int sira = 0; sira < girdiler.Count; sira++)
                {
                    KumGirdi kg = girdiler[sira];
                    string deg = Convert.ToString(girdiTablosu.Rows[sira].Cells[1].Value) ?? Resources.StringTable.GetString18();
                    if (!GecerliMi(deg, kg))
                    {
                        MessageDialogs.Show(this, string.Format(Translations.Translate(Resources.StringTable.aDx()), kg.Ad, deg), Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        e.Cancel = true; return;
                    }
                    // Only values that differ from the default as exact strings are stored; for
                    // example, with default "14", typing "14.0" is still saved as an override.
                    if (deg != kg.Varsayilan) { yeni[kg.Alan] = deg; }
                }
                // Seviyeler
                var sev = new List<double>();
                // Both ';' and ',' separate values, so decimals must use '.'; for example, "30;
                // 70,," yields 30 and 70. An empty box gives an empty list.
                foreach (string parca in seviyeKutusu.Text.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (!double.TryParse(parca.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double sayi)) { MessageDialogs.Show(this, string.Format(Translations.Translate(Resources.StringTable.aDY()), parca.Trim()), Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation); e.Cancel = true; return; }
                    sev.Add(sayi);
                }
                // An empty override set is stored as null rather than an empty dictionary.
                ayar.Girdiler = yeni.Count > 0 ? yeni : null;
                if (fiyatKutusu != null) { ayar.Fiyat = fiyatKaynaklari[Math.Max(0, fiyatKutusu.SelectedIndex)]; }
                // Levels are stored only for separate-pane indicators and only when they differ
                // from the defaults element by element, in order; otherwise null is stored,
                // meaning use the defaults.
                ayar.Seviyeler = meta.AltPencere && !sev.SequenceEqual(meta.Seviyeler) ? sev.ToArray() : null;
                // The arrays are sized to the largest plot index plus one so every Indeks fits;
                // slots not used by any plot stay 0, meaning unset.
                int boyut = meta.Cizimler.Count > 0 ? meta.Cizimler.Max(CizimIndeksi) + 1 : 0;
                int[] renkDizisi = new int[boyut], kalinlikDizisi = new int[boyut], stilDizisi = new int[boyut];
                // Set whenever any slot receives a non-zero value, either kept from storage or
                // newly chosen.
                bool degisti = false;
                foreach (OzelCizim gizli in meta.Cizimler)
                {
                    // Plots without a row keep whatever was stored for them before.
                    if (cizimKontrolleri.Any(k => k.Key.Indeks == gizli.Indeks)) { continue; }
                    if (ayar.CizimRenk != null && gizli.Indeks < ayar.CizimRenk.Length && ayar.CizimRenk[gizli.Indeks] != 0) { renkDizisi[gizli.Indeks] = ayar.CizimRenk[gizli.Indeks]; degisti = true; }
                    if (ayar.CizimKalinlik != null && gizli.Indeks < ayar.CizimKalinlik.Length && ayar.CizimKalinlik[gizli.Indeks] != 0) { kalinlikDizisi[gizli.Indeks] = ayar.CizimKalinlik[gizli.Indeks]; degisti = true; }
                    if (ayar.CizimStil != null && gizli.Indeks < ayar.CizimStil.Length && ayar.CizimStil[gizli.Indeks] != 0) { stilDizisi[gizli.Indeks] = ayar.CizimStil[gizli.Indeks]; degisti = true; }
                }
                foreach (KeyValuePair<OzelCizim, Control[]> kv in cizimKontrolleri)
                {
                    OzelCizim kayitCizim = kv.Key; var renk = (Charting.ColorPickerControl)kv.Value[0]; var kalinlik = (NumericUpDown)kv.Value[1]; var stil = (ComboBox)kv.Value[2];
                    Color mevcut = kayitCizim.Renkler.Length > 0 ? kayitCizim.Renkler[0] : Color.Red;
                    // A colour is stored only when it is not transparent and differs from the
                    // plot's first default colour; picking the default again leaves the slot at 0,
                    // which removes the override.
                    if (!Charting.ColorPickerControl.IsTransparent(renk.SelectedArgb) && renk.SelectedArgb != mevcut.ToArgb()) { renkDizisi[kayitCizim.Indeks] = renk.SelectedArgb; degisti = true; }
                    // The width is compared with the plot default, not with the previously stored
                    // value, so returning to the default clears the override.
                    if ((int)kalinlik.Value != kayitCizim.Kalinlik) { kalinlikDizisi[kayitCizim.Indeks] = (int)kalinlik.Value; degisti = true; }
                    // Saved one-based (SelectedIndex + 1) so that 0 keeps meaning unset.
                    if (stil.Enabled && stil.SelectedIndex != kayitCizim.Stil) { stilDizisi[kayitCizim.Indeks] = stil.SelectedIndex + 1; degisti = true; }
                }
                // Each array is kept only if at least one slot is non-zero; otherwise null is
                // stored so that no override remains.
                ayar.CizimRenk = degisti && renkDizisi.Any(RenkAtandi) ? renkDizisi : null;
                ayar.CizimKalinlik = degisti && kalinlikDizisi.Any(KalinlikAtandi) ? kalinlikDizisi : null;
                ayar.CizimStil = degisti && stilDizisi.Any(StilAtandi) ? stilDizisi : null;
            };
        }

        /// <summary>
        /// Accepts a value according to kg.Tur after turning commas into dots, so "1,5" passes the
        /// floating-point check; the dictionary still receives the text as typed. A null or
        /// unrecognised type always passes. The choice type accepts any listed option, ignoring
        /// case.
        /// </summary>
        private static bool GecerliMi(string deger, KumGirdi kg)
        {
            string v = (deger ?? Resources.StringTable.GetString18()).Replace(',', '.');
            string tur = kg.Tur;
            if (tur == null) { return true; }
            if (tur == Resources.StringTable.yF()) { return int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out _); }
            if (tur == Resources.StringTable.yG()) { return long.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out _); }
            if (tur == Resources.StringTable.yj()) { return double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out _); }
            if (tur == Resources.StringTable.yJ()) { return v == Resources.StringTable.Yu() || v == Resources.StringTable.YV() || v == Resources.StringTable.Oh() || v == Resources.StringTable.fK(); }
            if (tur == Resources.StringTable.YX()) { return kg.Secenekler.Any(delegate (string s) { return s.Equals(v, StringComparison.OrdinalIgnoreCase); }); }
            return true;
        }

        /// <summary>
        /// When varsayilanlar is true, stored values are ignored. The rows are cleared and rebuilt
        /// so that row index and girdiler index always match.
        /// </summary>
        private void GirdileriDoldur(bool varsayilanlar)
        {
            girdiTablosu.Rows.Clear();
            foreach (KumGirdi kg in girdiler)
            {
                // The stored value is used only when the dictionary has an entry for kg.Alan;
                // otherwise the default is used.
                string deger = kg.Varsayilan; if (varsayilanlar || ayar.Girdiler == null || !ayar.Girdiler.TryGetValue(kg.Alan, out deger)) { deger = kg.Varsayilan; }
                int sira = girdiTablosu.Rows.Add(kg.Ad, deger);
                if (kg.Tur == Resources.StringTable.yJ())
                {
                    var hucre = new DataGridViewComboBoxCell();
                    hucre.Items.AddRange(Resources.StringTable.Yu(), Resources.StringTable.YV());
                    // Any value other than Yu, compared in lower case, or Oh shows as YV, so the
                    // cell always holds one of its two items.
                    hucre.Value = deger.ToLowerInvariant() == Resources.StringTable.Yu() || deger == Resources.StringTable.Oh() ? Resources.StringTable.Yu() : Resources.StringTable.YV();
                    girdiTablosu.Rows[sira].Cells[1] = hucre;
                }
                else if (kg.Tur == Resources.StringTable.YX() && kg.Secenekler.Length > 0)
                {
                    var hucre = new DataGridViewComboBoxCell();
                    hucre.Items.AddRange((object[])kg.Secenekler);
                    // The stored value is matched to an option ignoring case, and the first option
                    // is used when none matches.
                    hucre.Value = kg.Secenekler.FirstOrDefault(delegate (string s) { return s.Equals(deger, StringComparison.OrdinalIgnoreCase); }) ?? kg.Secenekler[0];
                    girdiTablosu.Rows[sira].Cells[1] = hucre;
                }
            }
        }

        /// <summary>
        /// Formats with the invariant culture so the decimal mark is '.', which does not clash with
        /// the ',' separator when the text is parsed back.
        /// </summary>
        private static string SeviyeMetni(double deger) { return deger.ToString(CultureInfo.InvariantCulture); }
        private static int CizimIndeksi(OzelCizim cizim) { return cizim.Indeks; }
        /// <summary>
        /// In all three plot arrays, 0 marks an unset slot.
        /// </summary>
        private static bool RenkAtandi(int deger) { return deger != 0; }
        private static bool KalinlikAtandi(int deger) { return deger != 0; }
        private static bool StilAtandi(int deger) { return deger != 0; }
    }
}
