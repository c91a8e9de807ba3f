/*
 * Shows the shared named numbers kept by GlobalDegiskenler in a sortable grid with name, value and
 * last-access time, and lets the user add, edit and delete them. Input comes from the girdiCal
 * callback, which takes a caption and a default text and returns what was typed. Changes are
 * written straight to the store; the grid itself is never edited but rebuilt by Yenile whenever
 * the store's static Degisti event fires. That handler is moved onto the UI thread with
 * BeginInvoke and unsubscribed when the form closes.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using App;
using ZalvaRa.Ea;
using Resources;

namespace Charting
{
    public class VariableEditorForm : Form
    {
        readonly SortableListView liste;
        readonly Func<string, string, string> girdiCal;

        public VariableEditorForm(Func<string, string, string> girdiCal)
        {
            this.girdiCal = girdiCal;
            Text = Translations.Translate(StringTable.GetString224());
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(620, 360); MinimumSize = new Size(480, 260);
            Font = new Font(StringTable.GetString13(), 9f);
            // KeyPreview lets the form's KeyDown handler see Delete, Insert and Escape even while
            // the grid has focus.
            ShowInTaskbar = false; MinimizeBox = false; KeyPreview = true;

            liste = SortableListView.CreateGrid(new[] { ColumnSpec.Create(StringTable.NameColumn(), 240), ColumnSpec.CreateRightAligned(StringTable.ValueColumn(), 150), ColumnSpec.Create(StringTable.GetString4(), 160) });
            liste.Dock = DockStyle.Fill; liste.AutoFit(true);
            // With right-to-left flow, the first button added sits at the right edge, so the
            // buttons read, from left to right: add, edit, delete, close.
            var alt = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft,
                                            Padding = new Padding(8, 6, 8, 6) };
            var kapat = new Button { Text = Translations.Translate(StringTable.GetString12()), Size = new Size(86, 26) };
            kapat.Click += delegate { Close(); };
            var sil = new Button { Text = Translations.Translate(StringTable.DeleteText()), Size = new Size(86, 26) }; sil.Click += delegate { SeciliSil(); };
            var dzn = new Button { Text = Translations.Translate(StringTable.EditText()), Size = new Size(86, 26) }; dzn.Click += delegate { SeciliDuzenle(); };
            var ekle = new Button { Text = Translations.Translate(StringTable.AddText()), Size = new Size(86, 26) }; ekle.Click += delegate { Ekle(); };
            alt.Controls.AddRange(new Control[] { kapat, sil, dzn, ekle });
            // The Fill grid is added before the bottom panel so the panel claims its strip first
            // and the grid does not run underneath it.
            Controls.Add(liste); Controls.Add(alt);

            liste.DoubleClick += delegate { SeciliDuzenle(); };
            KeyDown += delegate(object k, KeyEventArgs e)
            {
                if (e.KeyCode == Keys.Delete)   { SeciliSil(); e.Handled = true; }
                if (e.KeyCode == Keys.Insert)   { Ekle(); e.Handled = true; }
                if (e.KeyCode == Keys.Escape)   Close();
            };
            // Degisti runs on whichever thread changed the store, so the rebuild is queued onto
            // the UI thread. The handle check drops events that arrive before the window exists or
            // after it is disposed.
            Action degisti = delegate { if (IsHandleCreated && !IsDisposed) BeginInvoke((Action)Yenile); };
            GlobalDegiskenler.Degisti += degisti;
            // The event is static, so without this the closed form would stay referenced and keep
            // getting refresh calls.
            FormClosed += delegate { GlobalDegiskenler.Degisti -= degisti; };
            Yenile();
        }

        public int ItemCount => liste.Items.Count;

        /// <summary>The rows as "name=value" pairs, as the list shows them.</summary>
        public string Summary() => string.Join("; ", liste.Items.Cast<ListViewItem>().Select(x => x.SubItems[0].Text + "=" + x.SubItems[1].Text).ToArray());

        void Yenile()
        {
            // The selection is remembered by its Tag, which holds the raw key rather than the
            // displayed name with the temporary marker. Only the first selected row is restored
            // after the rebuild.
            var secili = liste.SelectedItems.Count > 0 ? liste.SelectedItems[0].Tag as string : null;
            liste.BeginUpdate();
            liste.Items.Clear();
            foreach (var kv in GlobalDegiskenler.Liste())
            {
                // Temporary values get a marker appended to their name. Access times are UTC Unix
                // milliseconds shown in local time, with a placeholder when the stamp is not
                // positive.
                var satir = new ListViewItem(new[] { kv.Key + (kv.Value.Gecici ? StringTable.TemporaryPrefix() + Translations.Translate(StringTable.TemporaryText()) + StringTable.GetString174() : StringTable.GetString18()),
                                                     kv.Value.Number.ToString(StringTable.NumberFormat(), CultureInfo.InvariantCulture),
                                                     kv.Value.ErisimMs > 0 ? DateTimeOffset.FromUnixTimeMilliseconds(kv.Value.ErisimMs).LocalDateTime.ToString(StringTable.TimeFormat()) : StringTable.GetString18() });
                satir.Tag = kv.Key;
                liste.Items.Add(satir);
                if (kv.Key == secili) satir.Selected = true;
            }
            liste.EndUpdate();
            liste.ApplyStripes();
        }

        string Secili() => liste.SelectedItems.Count > 0 ? liste.SelectedItems[0].Tag as string : null;

        static bool SayiCozumle(string yaziSayi, out double sonuc)
        {
            // Commas become dots so "1,5" parses as 1.5 under the invariant culture. As a result,
            // "1,000" reads as 1, not 1000.
            return double.TryParse((yaziSayi ?? StringTable.GetString18()).Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out sonuc);
        }

        void Ekle()
        {
            // A blank name or an unparsable value ends the action silently. A successful Ayarla
            // raises Degisti, and that refreshes the grid.
            var ad = girdiCal(Translations.Translate(StringTable.NameColumn()), StringTable.GetString18());
            if (string.IsNullOrWhiteSpace(ad)) return;
            var s = girdiCal(Translations.Translate(StringTable.ValueColumn()), StringTable.DefaultValueText());
            double deger;
            if (!SayiCozumle(s, out deger)) return;
            GlobalDegiskenler.Ayarla(ad.Trim(), deger);
        }

        void SeciliDuzenle()
        {
            var ad = Secili();
            if (ad == null) return;
            double mevcut;
            // If the name was removed after the grid was filled, mevcut stays 0 and the prompt
            // offers 0. The lookup also refreshes the value's access time.
            GlobalDegiskenler.TryGet(ad, out mevcut);
            var s = girdiCal(ad, mevcut.ToString(StringTable.NumberFormat(), CultureInfo.InvariantCulture));
            double deger;
            if (s == null || !SayiCozumle(s, out deger)) return;
            GlobalDegiskenler.Ayarla(ad, deger);
        }

        void SeciliSil()
        {
            // The keys are copied out before any removal. Each Remove raises its own notification,
            // so one refresh is queued per deleted row.
            foreach (var s in liste.SelectedItems.Cast<ListViewItem>().Select(x => x.Tag as string).Where(t => t != null).ToList())
                GlobalDegiskenler.Remove(s);
        }
    }
}
