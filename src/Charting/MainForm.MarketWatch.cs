using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;
using App;
using App.Hosting;
using Resources;

namespace Charting
{
    public partial class MainForm : Form
    {
        #region Sembol listesi
        public void ApplySymbolSet(string cu)
        {
            List<string> cv;
            // An unknown set name changes nothing and saves nothing.
            if (!settings.MwSetleri.TryGetValue(cu, out cv)) { return; }
            var cw = new HashSet<string>(cv);
            // The hidden set is rebuilt from scratch: every catalog instrument not named in the
            // chosen set is hidden, and all others become visible. Names in the set that the
            // catalog lacks hide nothing but stay in MwSira.
            lock (itemCatalog.SyncRoot)
            {
                settings.GizliSemboller.Clear();
                foreach (var cx in itemCatalog.SortedInstruments) { if (!cw.Contains(cx.DefaultName)) { settings.GizliSemboller.Add(cx.DefaultName); } }
            }
            settings.MwSira = new List<string>(cv);
            SortKey = StringTable.GetString18();
            // Settings are saved before the list is rebuilt from them.
            settings.Save();
            RebuildSymbolList();
            statusLabel.Text = Translations.Translate(StringTable.hF()) + StringTable.ds() + cu;
        }

        private List<Instrument> GetSortedSymbols()
        {
            List<Instrument> cu;
            lock (itemCatalog.SyncRoot) { cu = itemCatalog.SortedInstruments.Where(IsNotHidden).ToList(); }
            // The saved order is applied only while SortKey has zero length.
            if (settings.MwSira.Count > 0 && SortKey.Length == 0)
            {
                var cv = settings.MwSira;
                // Names missing from the saved order sort after all listed names. OrderBy is
                // stable, so they keep catalog order among themselves.
                cu = cu.OrderBy(cw => { var cy = cv.IndexOf(cw.DefaultName); return cy < 0 ? int.MaxValue : cy; }).ToList();
            }
            // A matching sort key replaces the saved order. These sorts are stable, so ties keep
            // their previous order.
            if (this.SortKey == StringTable.GetString777()) { cu = cu.OrderBy(cv => cv.Name, StringComparer.OrdinalIgnoreCase).ToList(); }
            else if (this.SortKey == StringTable.GetString779()) { cu = cu.OrderByDescending(cv => cv.ChangePercent).ToList(); }
            else if (this.SortKey == StringTable.GetString781()) { cu = cu.OrderBy(cv => cv.LastTimestamp).ToList(); }
            return cu;
        }

        private Instrument GetSelectedSymbol()
        {
            if (PrimaryPane.SelectedItems.Count > 0) { return PrimaryPane.SelectedItems[0].Tag as Instrument; }
            return itemCatalog.Find(settings.MwSecili);
        }

        private void RebuildSymbolList()
        {
            // SortDirection is bumped on every rebuild and serves as a generation number. The
            // captured value travels with each queued batch, so batches from an earlier rebuild
            // stop once a newer rebuild has started.
            string cu = settings.MwSecili; int cv = ++this.SortDirection;
            PrimaryPane.BeginUpdate();
            PrimaryPane.Items.Clear(); ListItemsByKey.Clear();
            var cw = GetSortedItems();
            var cx = new List<ListViewItem>(cw.Count);
            foreach (var cy in cw)
            {
                // UseItemStyleForSubItems is false so each cell can keep the colour UpdateRow
                // gives it.
                var cz = new ListViewItem(GetRowValues(cy)) { Tag = cy, UseItemStyleForSubItems = false, ImageKey = StringTable.dX() };
                ListItemsByKey[cy.DefaultName] = cz;
                UpdateRow(cz, cy);
                // While a search text is entered, hidden symbols still appear, and their name cell
                // is recoloured to set them apart.
                if (this.SearchText.Length > 0 && settings.GizliSemboller.Contains(cy.DefaultName)) { cz.SubItems[0].ForeColor = ThemeManager.currentTheme.MutedText; }
                cx.Add(cz);
            }
            // The footer row is left out of ListItemsByKey, so row refreshes never reach it. Its
            // null Tag makes GetSelectedSymbol return null while it is selected.
            var db = new ListViewItem(new[] { StringTable.hf() + Translations.Translate(StringTable.hG()), StringTable.GetString18(), cw.Count + StringTable.du() + itemCatalog.Instruments.Count, StringTable.GetString18(), StringTable.GetString18(), StringTable.GetString18(), StringTable.GetString18(), StringTable.GetString18() }) { ForeColor = ThemeManager.currentTheme.MutedText, UseItemStyleForSubItems = true, Tag = null };
            // Only the first 80 rows are added now. The footer goes in here only when every row
            // fits in this first batch; otherwise the last queued batch adds it.
            int dc = Math.Min(cx.Count, 80);
            PrimaryPane.Items.AddRange(cx.GetRange(0, dc).ToArray());
            if (dc == cx.Count) { PrimaryPane.Items.Add(db); }
            PrimaryPane.EndUpdate();
            RefreshGridIfReady(PrimaryPane);
            ContinueListFill(cx, dc, db, cu, cv);
        }

        private void ContinueListFill(List<ListViewItem> cu, int cv, ListViewItem cw, string cx, int cy)
        {
            // Selection is restored only after the final batch, since the saved row may not be in
            // the list before then.
            if (cv >= cu.Count)
            {
                ListViewItem cz;
                if (cx.Length > 0 && ListItemsByKey.TryGetValue(cx, out cz)) { cz.Selected = true; cz.Focused = true; cz.EnsureVisible(); }
                else if (PrimaryPane.Items.Count > 1) { PrimaryPane.Items[0].Selected = true; }
                RefreshGridIfReady(PrimaryPane); quoteGrid.Invalidate();
                if (QuoteMonitor != null && !QuoteMonitor.IsDisposed) { QuoteMonitor.RefreshItems(); }
                return;
            }
            // Each further batch of 80 is posted through the message loop, so input and painting
            // run between batches rather than the whole list being added in one call.
            BeginInvoke((Action)delegate
            {
                // A batch from a superseded rebuild, or one arriving after the list was disposed,
                // is dropped without touching the list.
                if (SortDirection != cy || PrimaryPane.IsDisposed) { return; }
                // With 250 rows, the first 80 are added synchronously. Batches then cover 80–159,
                // 160–239 and 240–249, and the last batch also appends the footer.
                int db = Math.Min(cv + 80, cu.Count);
                for (int i = cv; i < db; i++)
                {
                    PrimaryPane.Items.Add(cu[i]);
                }
                if (db == cu.Count) { PrimaryPane.Items.Add(cw); }
                RefreshGridIfReady(PrimaryPane);
                ContinueListFill(cu, db, cw, cx, cy);
            });
        }
        #endregion

        #region Satır dizgeleri ve koloru
        private string[] GetRowValues(Instrument cu)
        {
            double cv = cu.ChangePercent;
            string[] cw = new string[8];
            cw[0] = cu.Name;
            cw[1] = cu.FormatPrice(cu.Bid);
            cw[2] = cu.FormatPrice(cu.Ask);
            // Spread and change percent are shown only for instruments with positive Volume.
            cw[3] = cu.Volume > 0 ? cu.SpreadPoints.ToString(System.Globalization.CultureInfo.InvariantCulture) : StringTable.GetString18();
            cw[4] = cu.FormatPrice(cu.MaxPrice);
            cw[5] = cu.FormatPrice(cu.MinPrice);
            // LastTimestamp is in milliseconds since the Unix epoch and is shown in local time.
            // The bus flag picks the format.
            cw[6] = cu.LastTimestamp > 0 ? DateTimeOffset.FromUnixTimeMilliseconds(cu.LastTimestamp).LocalDateTime.ToString(this.bus ? StringTable.dQ() : StringTable.GetString19()) : StringTable.GetString18();
            cw[7] = cu.Volume > 0 ? cv.ToString(StringTable.hg(), System.Globalization.CultureInfo.InvariantCulture) + StringTable.hH() : StringTable.GetString18();
            return cw;
        }

        private void UpdateRow(ListViewItem cu, Instrument cv)
        {
            string[] cw = GetRowValues(cv);
            Color cx = cv.Direction > 0 ? RisingColor : cv.Direction < 0 ? FallingColor : ThemeManager.currentTheme.Text;
            String cz = cv.Direction > 0 ? StringTable.HN() : cv.Direction < 0 ? StringTable.Hn() : StringTable.dX();
            // da collects whether anything changed, so the row is invalidated only when it differs
            // from what is drawn.
            bool da = false;
            if (cu.ImageKey != cz) { cu.ImageKey = cz; da = true; }
            da |= UpdateSubItem(cu, 1, cw[1], cx);
            da |= UpdateSubItem(cu, 2, cw[2], cx);
            da |= UpdateSubItem(cu, 3, cw[3], ThemeManager.currentTheme.Text);
            da |= UpdateSubItem(cu, 4, cw[4], ThemeManager.currentTheme.Text);
            da |= UpdateSubItem(cu, 5, cw[5], ThemeManager.currentTheme.Text);
            da |= UpdateSubItem(cu, 6, cw[6], ThemeManager.currentTheme.Text);
            double db = cv.ChangePercent;
            // The change column is coloured by the sign of ChangePercent, independently of
            // Direction.
            da |= UpdateSubItem(cu, 7, cw[7], db > 0 ? RisingColor : db < 0 ? FallingColor : ThemeManager.currentTheme.Text);
            if (cv.IsReadOnly || cv.IsHidden)
            {
                if (cu.SubItems[0].ForeColor != ThemeManager.currentTheme.MutedText) { cu.SubItems[0].ForeColor = ThemeManager.currentTheme.MutedText; da = true; }
            }
            if (da) { (cu.ListView as SortableListView)?.InvalidateItem(cu); }
        }

        private static bool UpdateSubItem(ListViewItem cu, int cv, string cw, Color cx)
        {
            var cy = cu.SubItems[cv];
            // The return value counts as the change flag; a colour change sets it too.
            bool cz = SortableListView.SetSubItemText(cu, cv, cw, false);
            if (cy.ForeColor != cx) { cy.ForeColor = cx; cz = true; }
            return cz;
        }

        private static void RefreshItem(ListViewItem cu, bool cv)
        {
            if (!cv || cu == null) { return; }
            var cw = cu.ListView as SortableListView;
            if (cw != null) { cw.InvalidateItem(cu); }
        }
        #endregion

        #region Sembol işlemleri
        /// <summary>
        /// A null set means every row changed. The active symbol view and the alert check receive
        /// the set before the disposal check, so they still run after the list is gone.
        /// </summary>
        private void RefreshItems(HashSet<string> cu)
        {
            if (this.QuoteMonitor != null && !this.QuoteMonitor.IsDisposed) { this.QuoteMonitor.RefreshChangedItems(cu); }
            this.CheckAlertThresholds(cu);
            if (PrimaryPane.IsDisposed) { return; }
            if (cu == null)
            {
                foreach (var cv in ListItemsByKey) { UpdateRow(cv.Value, (Instrument)cv.Value.Tag); }
            }
            else
            {
                ListViewItem cw;
                foreach (var cx in cu)
                {
                    if (ListItemsByKey.TryGetValue(cx, out cw)) { UpdateRow(cw, (Instrument)cw.Tag); }
                }
            }
            if (Workspace.GetSelectedPageIndex() == 1) { ShowDetails(); return; }
            if (Workspace.GetSelectedPageIndex() == 2) { quoteGrid.Invalidate(); return; }
            if (Workspace.GetSelectedPageIndex() == 3)
            {
                var cy = InfoView.SelectedQuote;
                // The info page repaints only on a full refresh or when its selected quote is
                // among the changed names.
                if (cy != null && (cu == null || cu.Contains(cy.DefaultName))) { InfoView.Invalidate(); }
            }
        }

        private void HideSymbols(bool cu)
        {
            // When true, every catalog instrument that EnumerateRows does not return is hidden;
            // when false, this applies only to the selected rows. The Contains checks keep names
            // from being added twice.
            if (cu)
            {
                var cv = new HashSet<string>(EnumerateRows());
                lock (itemCatalog.SyncRoot)
                {
                    foreach (var cw in itemCatalog.SortedInstruments) { if (!cv.Contains(cw.DefaultName) && !settings.GizliSemboller.Contains(cw.DefaultName)) { settings.GizliSemboller.Add(cw.DefaultName); } }
                }
            }
            else
            {
                var cv = new HashSet<string>(EnumerateRows());
                foreach (ListViewItem cw in PrimaryPane.SelectedItems)
                {
                    // The footer row carries no instrument and is skipped here.
                    var cx = cw.Tag as Instrument;
                    if (cx != null && !cv.Contains(cx.DefaultName) && !settings.GizliSemboller.Contains(cx.DefaultName)) { settings.GizliSemboller.Add(cx.DefaultName); }
                }
            }
            settings.Save();
            RebuildSymbolList();
        }
        #endregion

        #region Dışa aktarma
        /// <summary>
        /// Rows follow GetSortedSymbols, so hidden symbols are left out and the current sort
        /// applies. Cancelling writes nothing, and a failed write is reported rather than rethrown.
        /// </summary>
        private void ExportToCsv()
        {
            using (var cu = new SaveFileDialog { Filter = StringTable.hh(), FileName = StringTable.hI() })
            {
                if (cu.ShowDialog(this) != DialogResult.OK) { return; }
                var cv = new StringBuilder(StringTable.hi());
                foreach (var cw in GetSortedSymbols())
                {
                    cv.AppendLine(string.Join(StringTable.hJ(), cw.Name, cw.FormatPrice(cw.Bid), cw.FormatPrice(cw.Ask), cw.Volume > 0 ? cw.SpreadPoints.ToString() : StringTable.GetString18(), cw.LastTimestamp > 0 ? Formatter.FormatTimestamp(cw.LastTimestamp) : StringTable.GetString18()));
                }
                try { File.WriteAllText(cu.FileName, cv.ToString(), Encoding.UTF8); }
                catch (Exception cw) { AddLogEntry(Translations.Translate(StringTable.GetString319()), cw.Message, StringTable.GetString320()); }
            }
        }
        #endregion

        #region Detay paneli (seçili sembolün anlık görüntüsü)
        private void ShowDetails()
        {
            var cu = GetSelectedSymbol();
            if (cu == null || detailList.IsDisposed) { return; }
            // cv is one price step, 10^-Decimals, and cw scales it by Multiplier and the
            // conversion factor at Low(). With Decimals 5, Multiplier 100000 and factor 1, cv is
            // 0.00001 and cw is 1, shown with 2 decimals; a cw below 1 gets 5.
            double cv = Math.Pow(10, -cu.Decimals), cw = cu.Multiplier * cv * itemCatalog.GetConversionFactor(cu, cu.Bid);
            var cx = new List<string[]>
            {
                new[] { StringTable.dX(), Translations.Translate(StringTable.hj()), cu.FormatPrice(cv), StringTable.GetString18() },
                new[] { StringTable.dX(), Translations.Translate(StringTable.hK()), cw > 0 ? Formatter.FormatFixed(cw, cw < 1 ? 5 : 2) : StringTable.GetString18(), StringTable.GetString18() },
                new[] { cu.Direction < 0 ? StringTable.Hn() : StringTable.HN(), Translations.Translate(StringTable.GetString1()), cu.FormatPrice(cu.Bid), cu.Direction < 0 ? StringTable.hL() : StringTable.hk() },
                new[] { StringTable.HN(), Translations.Translate(StringTable.hl()), cu.FormatPrice(cu.MaxPrice), StringTable.hk() },
                new[] { StringTable.Hn(), Translations.Translate(StringTable.hM()), cu.FormatPrice(cu.MinPrice), StringTable.hL() },
                new[] { cu.Direction < 0 ? StringTable.Hn() : StringTable.HN(), Translations.Translate(StringTable.GetString2()), cu.FormatPrice(cu.Ask), cu.Direction < 0 ? StringTable.hL() : StringTable.hk() },
                new[] { StringTable.HN(), Translations.Translate(StringTable.hm()), cu.FormatPrice(cu.MaxUpperBound), StringTable.hk() },
                new[] { StringTable.Hn(), Translations.Translate(StringTable.hN()), cu.FormatPrice(cu.MinLowerBound), StringTable.hL() },
                new[] { StringTable.dX(), Translations.Translate(StringTable.hn()), cu.FormatPrice(cu.DayOpen), StringTable.GetString18() },
                new[] { StringTable.dX(), Translations.Translate(StringTable.hO()), Formatter.FormatFixed(cu.Multiplier, cu.Multiplier % 1 == 0 ? 0 : 2) + (cu.BaseCurrency.Length > 0 ? StringTable.GetString323() + cu.BaseCurrency : StringTable.GetString18()), StringTable.GetString18() },
                new[] { StringTable.dX(), Translations.Translate(StringTable.ho()), StringTable.hP() + cu.MaxPercent.ToString(StringTable.fK(), System.Globalization.CultureInfo.InvariantCulture), StringTable.GetString18() },
            };
            string cy = cu.Name + (cu.Suffix.Length > 0 ? StringTable.GetString333() + cu.Suffix : StringTable.GetString18());
            // Rows are recreated only when the row count (values plus one title row) or the title
            // differs; otherwise values are updated in place. Items[0] is read only when the count
            // already matches, so an empty list is never indexed.
            bool cz = detailList.Items.Count != cx.Count + 1 || detailList.Items[0].Text != cy;
            if (cz)
            {
                detailList.BeginUpdate();
                detailList.Items.Clear();
                var da = new ListViewItem(new[] { cy, StringTable.GetString18() }) { ForeColor = ThemeManager.currentTheme.Accent, UseItemStyleForSubItems = true };
                detailList.Items.Add(da);
                for (int i = 0; i < cx.Count; i++)
                {
                    var db = new ListViewItem(new[] { cx[i][1], StringTable.GetString18() }) { UseItemStyleForSubItems = false, ImageKey = cx[i][0] };
                    // Even rows are striped on the item and on the value cell, because
                    // UseItemStyleForSubItems is false and cells keep their own colours.
                    if ((i & 1) == 0) { db.BackColor = SortableListView.StripeColor; db.SubItems[1].BackColor = SortableListView.StripeColor; }
                    detailList.Items.Add(db);
                }
                detailList.EndUpdate();
                RefreshGridIfReady(detailList);
            }
            for (int i = 0; i < cx.Count; i++)
            {
                // Index i+1 skips the title row.
                var da = detailList.Items[i + 1];
                if (da.ImageKey != cx[i][0]) { da.ImageKey = cx[i][0]; }
                // The fourth entry of each row picks the value colour: hk gives RisingColor, hL
                // gives FallingColor, and anything else the theme colour.
                RefreshItem(da, UpdateSubItem(da, 1, cx[i][2], cx[i][3] == StringTable.hk() ? RisingColor : cx[i][3] == StringTable.hL() ? FallingColor : ThemeManager.currentTheme.Text));
            }
        }

        private void FillDetailList(ReportGrid cu, Instrument cv)
        {
            cu.BeginUpdate();
            cu.Items.Clear();
            // With no instrument the grid stays empty; EndUpdate still balances BeginUpdate.
            if (cv == null) { cu.EndUpdate(); return; }
            cu.Items.Add(new ListViewItem(new[] { cv.Name + (cv.Suffix.Length > 0 ? StringTable.GetString333() + cv.Suffix : StringTable.GetString18()), StringTable.GetString18() }) { ForeColor = ThemeManager.currentTheme.Accent });
            Action<string, string> cw = delegate (string cx, string cy) { cu.Items.Add(new ListViewItem(new[] { cx, cy })); };
            cw(StringTable.hp(), cv.Suffix);
            cw(StringTable.hQ(), cv.Decimals.ToString());
            // A whole-number Multiplier such as 100 is shown without decimals; 0.5 is shown with
            // two.
            cw(StringTable.hO(), Formatter.FormatFixed(cv.Multiplier, cv.Multiplier % 1 == 0 ? 0 : 2) + (cv.BaseCurrency.Length > 0 ? StringTable.GetString323() + cv.BaseCurrency : StringTable.GetString18()));
            cw(StringTable.GetString3(), cv.Spread > 0 ? cv.Spread.ToString(StringTable.fK(), System.Globalization.CultureInfo.InvariantCulture) : Translations.Translate(StringTable.hq()));
            cw(StringTable.hR(), cv.Exchange == StringTable.hr() ? cv.QuoteCurrency : cv.BaseCurrency);
            cw(StringTable.hS(), cv.QuoteCurrency);
            cw(StringTable.ho(), StringTable.hP() + cv.MaxPercent.ToString(StringTable.fK(), System.Globalization.CultureInfo.InvariantCulture));
            cw(StringTable.hs(), cv.Exchange == StringTable.hr() ? StringTable.ht() : StringTable.hT());
            cw(StringTable.hU(), Translations.Translate(StringTable.hu()));
            // Read-only takes priority, then locked and visible, then locked, then visible, then
            // the rest.
            cw(StringTable.gW(), Translations.Translate(cv.IsReadOnly ? StringTable.hX() : cv.IsLocked && cv.IsVisible ? StringTable.hw() : cv.IsLocked ? StringTable.hW() : cv.IsVisible ? StringTable.hv() : StringTable.hV()));
            cw(StringTable.hx(), Translations.Translate(StringTable.hY()));
            cw(Formatter.IsScaled && cv.Multiplier > 0 ? StringTable.hZ() : StringTable.hy(), Formatter.FormatScaled(cv.MinStep, cv.Multiplier));
            cw(Formatter.IsScaled && cv.Multiplier > 0 ? StringTable.IA() : StringTable.hz(), cv.ContractSize > 0 ? Formatter.FormatScaled(cv.ContractSize, cv.Multiplier) : StringTable.Ia());
            // The margin row appears only for a positive Margin.
            if (cv.Margin > 0) { cw(Formatter.IsScaled && cv.Multiplier > 0 ? StringTable.Ib() : StringTable.IB(), Formatter.FormatScaled(cv.Margin, cv.Multiplier)); }
            // Commission and pip rows are shown together whenever either is nonzero.
            if (cv.Commission != 0 || cv.Pip != 0)
            {
                cw(StringTable.IC(), cv.Commission.ToString(StringTable.Ic(), System.Globalization.CultureInfo.InvariantCulture));
                cw(StringTable.ID(), cv.Pip.ToString(StringTable.Ic(), System.Globalization.CultureInfo.InvariantCulture));
            }
            cw(StringTable.Id(), Translations.Translate(cv.IsEnabled ? StringTable.Ie() : StringTable.IE()));
            cu.EndUpdate();
        }
        #endregion

        #region Detay diyaloğu
        private void ShowDetailDialog(Instrument cu)
        {
            if (cu == null) { return; }
            using (var cv = new Form { Text = Translations.Translate(StringTable.HV()), FormBorderStyle = FormBorderStyle.SizableToolWindow, StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(560, 520), Font = this.Font, ShowInTaskbar = false, MinimizeBox = false })
            {
                var cw = ReportGrid.Build(StringTable.IF(), new ColumnSpec[] { ColumnSpec.Create(StringTable.eo(), 280), ColumnSpec.CreateRightAligned(StringTable.gt(), 250) });
                cw.HeaderStyle = ColumnHeaderStyle.None;
                cw.SmallImageList = iconList;
                cw.Sortable = false;
                cw.AutoFit(true);
                FillDetailList(cw, cu);
                cv.Controls.Add(cw);
                var cy = new Button { Text = Translations.Translate(StringTable.GetString12()), DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom, Height = 28 };
                cv.Controls.Add(cy);
                cv.CancelButton = cy;
                cv.ShowDialog(this);
            }
        }
        #endregion

        #region Hakkında
        private void ShowSymbolsDialog()
        {
            var cu = BuildSelectionDialog();
            cu.ShowDialog(this);
            // A form shown with ShowDialog is not disposed when it closes, so it is disposed here.
            cu.Dispose();
        }
        #endregion

        #region Sembol kodu çözme
        private static bool IsPairedSymbol(Instrument cu)
        {
            String cv = cu.BaseCurrency.ToUpperInvariant();
            String cw = cu.QuoteCurrency.ToUpperInvariant();
            // Both codes must be three characters long, differ from each other, be keys of
            // codeNames, and together start the normalized name. For example, base "abc", quote
            // "xyz" and name "ABCXYZ.m" normalize to "ABCXYZ" and match, provided both codes are
            // keys.
            return cv.Length == 3 && cw.Length == 3 && cv != cw && codeNames.ContainsKey(cv) && codeNames.ContainsKey(cw) &&
                NormalizeCode(cu.Name).StartsWith(cv + cw);
        }

        private static string NormalizeCode(string cu)
        {
            String cv = (cu ?? StringTable.GetString18()).ToUpperInvariant();
            int cw = cv.IndexOf('.');
            // Text from the first dot on is cut only when the dot is not the first character. A
            // leading dot is instead removed by the letter-and-digit filter, so ".abc" becomes
            // "ABC".
            if (cw > 0) { cv = cv.Substring(0, cw); }
            return new string(cv.Where(char.IsLetterOrDigit).ToArray());
        }

        private static bool IsKnownIndexSymbol(Instrument cu)
        {
            // A paired symbol is judged only by doneStatusKeys and never reaches the index-code
            // checks.
            if (IsPairedSymbol(cu)) { return doneStatusKeys.Contains(cu.BaseCurrency.ToUpperInvariant() + cu.QuoteCurrency.ToUpperInvariant()); }
            String cv = NormalizeCode(cu.Name);
            if (knownIndexCodes.Contains(cv)) { return true; }
            String[] cz = { StringTable.If(), StringTable.IG(), StringTable.Ig(), StringTable.IH(), StringTable.Ih(), StringTable.II() };
            foreach (String cw in cz)
            {
                // A suffix is stripped only if at least three characters remain. With a
                // 3-character suffix, a 6-character code is tried and a 5-character one is not.
                if (cv.Length > cw.Length + 2 && cv.EndsWith(cw) && knownIndexCodes.Contains(cv.Substring(0, cv.Length - cw.Length))) { return true; }
            }
            return false;
        }

        private static string GetDisplayName(Instrument cu)
        {
            // The codeNames lookups cannot miss here, because IsPairedSymbol already checked both
            // keys.
            return IsPairedSymbol(cu)
                ? cu.Name + StringTable.Ii() + codeNames[cu.BaseCurrency.ToUpperInvariant()] + StringTable.IJ() + codeNames[cu.QuoteCurrency.ToUpperInvariant()] + StringTable.GetString174()
                : cu.Name;
        }
        #endregion
    }
}
