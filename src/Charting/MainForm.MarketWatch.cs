/*
 * Keeps the market-watch symbol list and the panels that show one symbol's details. Symbol sets,
 * hide actions and sort keys change the settings. RebuildSymbolList then fills the list with rows
 * built by GetRowValues and UpdateRow, adding them in batches of 80 on the UI thread. RefreshItems
 * redraws only the rows whose instrument changed, then refreshes the active workspace page.
 * ListItemsByKey maps each instrument's DefaultName to its row, and the rebuild and the updates
 * share it. Helpers at the end sort symbols into paired-currency and known-index kinds and build a
 * display name from the currency codes.
 */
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
        /// <summary>
        /// Hides every catalog instrument whose DefaultName is not in the named set, after clearing
        /// the old hidden list. It saves the set's order as MwSira, sets SortKey to the
        /// StringTable.GetString18 value, saves and rebuilds. An unknown set name returns before
        /// anything is touched.
        /// </summary>
        public void ApplySymbolSet(string setName)
        {
            List<string> setSymbols;
            if (!settings.MwSetleri.TryGetValue(setName, out setSymbols)) { return; }
            var setSymbolLookup = new HashSet<string>(setSymbols);
            // The lock covers only the walk over the catalog's sorted instruments; the settings
            // are saved and the list is rebuilt after it is released.
            lock (itemCatalog.SyncRoot)
            {
                settings.GizliSemboller.Clear();
                foreach (var instrument in itemCatalog.SortedInstruments) { if (!setSymbolLookup.Contains(instrument.DefaultName)) { settings.GizliSemboller.Add(instrument.DefaultName); } }
            }
            // A copy, so that later edits to MwSira do not change the stored set.
            settings.MwSira = new List<string>(setSymbols);
            SortKey = StringTable.GetString18();
            settings.Save();
            RebuildSymbolList();
            statusLabel.Text = Translations.Translate(StringTable.hF()) + StringTable.ds() + setName;
        }

        /// <summary>
        /// Returns the instruments that pass IsNotHidden, in catalog order unless a saved order or
        /// a sort key applies. ExportToCsv uses it, so the file rows follow the same rules.
        /// </summary>
        private List<Instrument> GetSortedSymbols()
        {
            List<Instrument> instruments;
            lock (itemCatalog.SyncRoot) { instruments = itemCatalog.SortedInstruments.Where(IsNotHidden).ToList(); }
            // The saved order applies only while SortKey has zero length. Names missing from
            // MwSira get int.MaxValue, and because OrderBy is stable they keep catalog order at
            // the end. With MwSira [B, A] and instruments [A, C, B], the result is B, A, C.
            if (settings.MwSira.Count > 0 && SortKey.Length == 0)
            {
                var savedOrder = settings.MwSira;
                instruments = instruments.OrderBy(cw => { var cy = savedOrder.IndexOf(cw.DefaultName); return cy < 0 ? int.MaxValue : cy; }).ToList();
            }
            // A recognised sort key replaces any saved order: name A–Z ignoring case, change
            // percent from highest down, or last timestamp from oldest up. Any other key leaves
            // the order as it is.
            if (this.SortKey == StringTable.GetString777()) { instruments = instruments.OrderBy(cv => cv.Name, StringComparer.OrdinalIgnoreCase).ToList(); }
            else if (this.SortKey == StringTable.GetString779()) { instruments = instruments.OrderByDescending(cv => cv.ChangePercent).ToList(); }
            else if (this.SortKey == StringTable.GetString781()) { instruments = instruments.OrderBy(cv => cv.LastTimestamp).ToList(); }
            return instruments;
        }

        /// <summary>
        /// The first selected row of the list wins. With nothing selected it falls back to the
        /// saved MwSecili name through itemCatalog.Find, which may give null.
        /// </summary>
        private Instrument GetSelectedSymbol()
        {
            if (PrimaryPane.SelectedItems.Count > 0) { return PrimaryPane.SelectedItems[0].Tag as Instrument; }
            return itemCatalog.Find(settings.MwSecili);
        }

        /// <summary>
        /// Rebuilds the list from scratch. The first 80 rows are added at once inside
        /// BeginUpdate/EndUpdate and ContinueListFill adds the rest, so a long list shows its top
        /// without waiting.
        /// </summary>
        private void RebuildSymbolList()
        {
            // Each rebuild increments SortDirection and passes the new value along as its
            // generation. Batches queued by an earlier rebuild see a different value and stop
            // adding rows.
            string selectedName = settings.MwSecili; int generation = ++this.SortDirection;
            PrimaryPane.BeginUpdate();
            PrimaryPane.Items.Clear(); ListItemsByKey.Clear();
            var instruments = GetSortedItems();
            var rows = new List<ListViewItem>(instruments.Count);
            foreach (var instrument in instruments)
            {
                var row = new ListViewItem(GetRowValues(instrument)) { Tag = instrument, UseItemStyleForSubItems = false, ImageKey = StringTable.dX() };
                ListItemsByKey[instrument.DefaultName] = row;
                UpdateRow(row, instrument);
                // While a search is active, hidden symbols that still appear in the result get
                // their name cell muted.
                if (this.SearchText.Length > 0 && settings.GizliSemboller.Contains(instrument.DefaultName)) { row.SubItems[0].ForeColor = ThemeManager.currentTheme.MutedText; }
                rows.Add(row);
            }
            // The footer row has a null Tag, which lets code reading rows with "as Instrument"
            // skip it. Its third cell shows the number of rows listed beside the catalog's total
            // count.
            var footerRow = new ListViewItem(new[] { StringTable.hf() + Translations.Translate(StringTable.hG()), StringTable.GetString18(), instruments.Count + StringTable.du() + itemCatalog.Instruments.Count, StringTable.GetString18(), StringTable.GetString18(), StringTable.GetString18(), StringTable.GetString18(), StringTable.GetString18() }) { ForeColor = ThemeManager.currentTheme.MutedText, UseItemStyleForSubItems = true, Tag = null };
            int firstBatchCount = Math.Min(rows.Count, 80);
            PrimaryPane.Items.AddRange(rows.GetRange(0, firstBatchCount).ToArray());
            // The footer goes in here only when all rows fit in the first batch. Otherwise the
            // last batch in ContinueListFill adds it, so it is always the final row.
            if (firstBatchCount == rows.Count) { PrimaryPane.Items.Add(footerRow); }
            PrimaryPane.EndUpdate();
            RefreshGridIfReady(PrimaryPane);
            ContinueListFill(rows, firstBatchCount, footerRow, selectedName, generation);
        }

        /// <summary>
        /// Adds rows from nextIndex in batches of 80, each posted with BeginInvoke so the UI thread
        /// handles other messages between them. With 200 rows the first batch adds 0–79, then
        /// 80–159, then 160–199 and the footer, and then the final call restores the selection.
        /// </summary>
        private void ContinueListFill(List<ListViewItem> rows, int nextIndex, ListViewItem footerRow, string selectedName, int generation)
        {
            if (nextIndex >= rows.Count)
            {
                ListViewItem selectedRow;
                // Selection is restored only after all rows are in place. If the saved name has no
                // row, the first row is selected, but only when the list holds more than the
                // footer alone.
                if (selectedName.Length > 0 && ListItemsByKey.TryGetValue(selectedName, out selectedRow)) { selectedRow.Selected = true; selectedRow.Focused = true; selectedRow.EnsureVisible(); }
                else if (PrimaryPane.Items.Count > 1) { PrimaryPane.Items[0].Selected = true; }
                RefreshGridIfReady(PrimaryPane); quoteGrid.Invalidate();
                if (QuoteMonitor != null && !QuoteMonitor.IsDisposed) { QuoteMonitor.RefreshItems(); }
                return;
            }
            BeginInvoke((Action)delegate
            {
                // A newer rebuild or a disposed list ends the chain without adding rows.
                if (SortDirection != generation || PrimaryPane.IsDisposed) { return; }
                int db = Math.Min(nextIndex + 80, rows.Count);
                for (int i = nextIndex; i < db; i++)
                {
                    PrimaryPane.Items.Add(rows[i]);
                }
                if (db == rows.Count) { PrimaryPane.Items.Add(footerRow); }
                RefreshGridIfReady(PrimaryPane);
                ContinueListFill(rows, db, footerRow, selectedName, generation);
            });
        }
        #endregion

        #region Satır dizgeleri ve koloru
        /// <summary>
        /// Builds the eight cell texts. Spread and change percent show only when Volume is
        /// positive, and the time shows only for a positive millisecond Unix timestamp, converted
        /// to local time with a format chosen by the bus flag.
        /// </summary>
        private string[] GetRowValues(Instrument instrument)
        {
            double changePercent = instrument.ChangePercent;
            string[] cells = new string[8];
            cells[0] = instrument.Name;
            cells[1] = instrument.FormatPrice(instrument.Bid);
            cells[2] = instrument.FormatPrice(instrument.Ask);
            cells[3] = instrument.Volume > 0 ? instrument.SpreadPoints.ToString(System.Globalization.CultureInfo.InvariantCulture) : StringTable.GetString18();
            cells[4] = instrument.FormatPrice(instrument.MaxPrice);
            cells[5] = instrument.FormatPrice(instrument.MinPrice);
            cells[6] = instrument.LastTimestamp > 0 ? DateTimeOffset.FromUnixTimeMilliseconds(instrument.LastTimestamp).LocalDateTime.ToString(this.bus ? StringTable.dQ() : StringTable.GetString19()) : StringTable.GetString18();
            cells[7] = instrument.Volume > 0 ? changePercent.ToString(StringTable.hg(), System.Globalization.CultureInfo.InvariantCulture) + StringTable.hH() : StringTable.GetString18();
            return cells;
        }

        /// <summary>
        /// Brings an existing row up to date with its instrument. Bid and ask take the direction
        /// colour, change percent takes the colour of its own sign, and column 0 is left unchanged
        /// except for muting.
        /// </summary>
        private void UpdateRow(ListViewItem row, Instrument instrument)
        {
            string[] cells = GetRowValues(instrument);
            Color priceColor = instrument.Direction > 0 ? RisingColor : instrument.Direction < 0 ? FallingColor : ThemeManager.currentTheme.Text;
            String directionImageKey = instrument.Direction > 0 ? StringTable.HN() : instrument.Direction < 0 ? StringTable.Hn() : StringTable.dX();
            // changed collects whether anything changed, so the row is invalidated only when it differs
            // from what is drawn.
            bool changed = false;
            if (row.ImageKey != directionImageKey) { row.ImageKey = directionImageKey; changed = true; }
            changed |= UpdateSubItem(row, 1, cells[1], priceColor);
            changed |= UpdateSubItem(row, 2, cells[2], priceColor);
            changed |= UpdateSubItem(row, 3, cells[3], ThemeManager.currentTheme.Text);
            changed |= UpdateSubItem(row, 4, cells[4], ThemeManager.currentTheme.Text);
            changed |= UpdateSubItem(row, 5, cells[5], ThemeManager.currentTheme.Text);
            changed |= UpdateSubItem(row, 6, cells[6], ThemeManager.currentTheme.Text);
            double changePercent = instrument.ChangePercent;
            changed |= UpdateSubItem(row, 7, cells[7], changePercent > 0 ? RisingColor : changePercent < 0 ? FallingColor : ThemeManager.currentTheme.Text);
            // Read-only or hidden instruments have their name cell set to the muted colour. This
            // method only ever sets the muted colour and does not set it back.
            if (instrument.IsReadOnly || instrument.IsHidden)
            {
                if (row.SubItems[0].ForeColor != ThemeManager.currentTheme.MutedText) { row.SubItems[0].ForeColor = ThemeManager.currentTheme.MutedText; changed = true; }
            }
            if (changed) { (row.ListView as SortableListView)?.InvalidateItem(row); }
        }

        /// <summary>
        /// Reports a change when SortableListView.SetSubItemText returns true or when the cell's
        /// colour has to be changed.
        /// </summary>
        private static bool UpdateSubItem(ListViewItem row, int columnIndex, string cellText, Color color)
        {
            var cell = row.SubItems[columnIndex];
            bool changed = SortableListView.SetSubItemText(row, columnIndex, cellText, false);
            if (cell.ForeColor != color) { cell.ForeColor = color; changed = true; }
            return changed;
        }

        /// <summary>
        /// Invalidates the row only when something changed and the row belongs to a
        /// SortableListView; a null row or no change does nothing.
        /// </summary>
        private static void RefreshItem(ListViewItem row, bool changed)
        {
            if (!changed || row == null) { return; }
            var listView = row.ListView as SortableListView;
            if (listView != null) { listView.InvalidateItem(row); }
        }
        #endregion

        #region Sembol işlemleri
        /// <summary>
        /// A null changedNames means every row is updated; otherwise only rows whose names are in
        /// the set. Names without a row in ListItemsByKey are ignored.
        /// </summary>
        private void RefreshItems(HashSet<string> changedNames)
        {
            // The quote monitor and the alert check run before the disposed check, so they still
            // get the changes after the list is gone.
            if (this.QuoteMonitor != null && !this.QuoteMonitor.IsDisposed) { this.QuoteMonitor.RefreshChangedItems(changedNames); }
            this.CheckAlertThresholds(changedNames);
            if (PrimaryPane.IsDisposed) { return; }
            if (changedNames == null)
            {
                foreach (var entry in ListItemsByKey) { UpdateRow(entry.Value, (Instrument)entry.Value.Tag); }
            }
            else
            {
                ListViewItem row;
                foreach (var changedName in changedNames)
                {
                    if (ListItemsByKey.TryGetValue(changedName, out row)) { UpdateRow(row, (Instrument)row.Tag); }
                }
            }
            // Only the active workspace page is refreshed. Page 1 rebuilds the details, page 2
            // redraws quoteGrid, and page 3 redraws InfoView only when its selected quote is among
            // the changes.
            if (Workspace.GetSelectedPageIndex() == 1) { ShowDetails(); return; }
            if (Workspace.GetSelectedPageIndex() == 2) { quoteGrid.Invalidate(); return; }
            if (Workspace.GetSelectedPageIndex() == 3)
            {
                var selectedQuote = InfoView.SelectedQuote;
                if (selectedQuote != null && (changedNames == null || changedNames.Contains(selectedQuote.DefaultName))) { InfoView.Invalidate(); }
            }
        }

        /// <summary>
        /// Adds names to the hidden list, then saves and rebuilds. hideAllUnused hides every
        /// catalog instrument whose name EnumerateRows does not return; otherwise only the selected
        /// rows are hidden. In both cases names from EnumerateRows stay visible, and names already
        /// hidden are not added again.
        /// </summary>
        private void HideSymbols(bool hideAllUnused)
        {
            if (hideAllUnused)
            {
                var keptNames = new HashSet<string>(EnumerateRows());
                lock (itemCatalog.SyncRoot)
                {
                    foreach (var item in itemCatalog.SortedInstruments) { if (!keptNames.Contains(item.DefaultName) && !settings.GizliSemboller.Contains(item.DefaultName)) { settings.GizliSemboller.Add(item.DefaultName); } }
                }
            }
            else
            {
                var keptNames = new HashSet<string>(EnumerateRows());
                foreach (ListViewItem item in PrimaryPane.SelectedItems)
                {
                    var instrument = item.Tag as Instrument;
                    if (instrument != null && !keptNames.Contains(instrument.DefaultName) && !settings.GizliSemboller.Contains(instrument.DefaultName)) { settings.GizliSemboller.Add(instrument.DefaultName); }
                }
            }
            settings.Save();
            RebuildSymbolList();
        }
        #endregion

        #region Dışa aktarma
        /// <summary>
        /// Writes the header from StringTable.hi and one line per symbol from GetSortedSymbols.
        /// Cancelling the dialog writes nothing, and a write failure is logged with its message
        /// instead of being thrown.
        /// </summary>
        private void ExportToCsv()
        {
            using (var fileDialog = new SaveFileDialog { Filter = StringTable.hh(), FileName = StringTable.hI() })
            {
                if (fileDialog.ShowDialog(this) != DialogResult.OK) { return; }
                var csv = new StringBuilder(StringTable.hi());
                foreach (var instrument in GetSortedSymbols())
                {
                    csv.AppendLine(string.Join(StringTable.hJ(), instrument.Name, instrument.FormatPrice(instrument.Bid), instrument.FormatPrice(instrument.Ask), instrument.Volume > 0 ? instrument.SpreadPoints.ToString() : StringTable.GetString18(), instrument.LastTimestamp > 0 ? Formatter.FormatTimestamp(instrument.LastTimestamp) : StringTable.GetString18()));
                }
                try { File.WriteAllText(fileDialog.FileName, csv.ToString(), Encoding.UTF8); }
                catch (Exception ex) { AddLogEntry(Translations.Translate(StringTable.GetString319()), ex.Message, StringTable.GetString320()); }
            }
        }
        #endregion

        #region Detay paneli (seçili sembolün anlık görüntüsü)
        /// <summary>
        /// Shows the selected symbol's details. The list is rebuilt only when its row count or
        /// title no longer match; otherwise the values are updated in place, so a tick does not
        /// clear the list.
        /// </summary>
        private void ShowDetails()
        {
            var instrument = GetSelectedSymbol();
            if (instrument == null || detailList.IsDisposed) { return; }
            // priceStep is 10^-Decimals, and stepValue scales it by Multiplier and the conversion
            // factor at the bid. With Decimals 5, Multiplier 100000 and factor 1, priceStep is
            // 0.00001 and stepValue is 1, shown with 2 decimals; a stepValue below 1 gets 5.
            double priceStep = Math.Pow(10, -instrument.Decimals), stepValue = instrument.Multiplier * priceStep * itemCatalog.GetConversionFactor(instrument, instrument.Bid);
            // Each entry is the image key, the label, the value text and the colour tag read in
            // the update loop below.
            var detailRows = new List<string[]>
            {
                new[] { StringTable.dX(), Translations.Translate(StringTable.hj()), instrument.FormatPrice(priceStep), StringTable.GetString18() },
                new[] { StringTable.dX(), Translations.Translate(StringTable.hK()), stepValue > 0 ? Formatter.FormatFixed(stepValue, stepValue < 1 ? 5 : 2) : StringTable.GetString18(), StringTable.GetString18() },
                new[] { instrument.Direction < 0 ? StringTable.Hn() : StringTable.HN(), Translations.Translate(StringTable.GetString1()), instrument.FormatPrice(instrument.Bid), instrument.Direction < 0 ? StringTable.hL() : StringTable.hk() },
                new[] { StringTable.HN(), Translations.Translate(StringTable.hl()), instrument.FormatPrice(instrument.MaxPrice), StringTable.hk() },
                new[] { StringTable.Hn(), Translations.Translate(StringTable.hM()), instrument.FormatPrice(instrument.MinPrice), StringTable.hL() },
                new[] { instrument.Direction < 0 ? StringTable.Hn() : StringTable.HN(), Translations.Translate(StringTable.GetString2()), instrument.FormatPrice(instrument.Ask), instrument.Direction < 0 ? StringTable.hL() : StringTable.hk() },
                new[] { StringTable.HN(), Translations.Translate(StringTable.hm()), instrument.FormatPrice(instrument.MaxUpperBound), StringTable.hk() },
                new[] { StringTable.Hn(), Translations.Translate(StringTable.hN()), instrument.FormatPrice(instrument.MinLowerBound), StringTable.hL() },
                new[] { StringTable.dX(), Translations.Translate(StringTable.hn()), instrument.FormatPrice(instrument.DayOpen), StringTable.GetString18() },
                new[] { StringTable.dX(), Translations.Translate(StringTable.hO()), Formatter.FormatFixed(instrument.Multiplier, instrument.Multiplier % 1 == 0 ? 0 : 2) + (instrument.BaseCurrency.Length > 0 ? StringTable.GetString323() + instrument.BaseCurrency : StringTable.GetString18()), StringTable.GetString18() },
                new[] { StringTable.dX(), Translations.Translate(StringTable.ho()), StringTable.hP() + instrument.MaxPercent.ToString(StringTable.fK(), System.Globalization.CultureInfo.InvariantCulture), StringTable.GetString18() },
            };
            string title = instrument.Name + (instrument.Suffix.Length > 0 ? StringTable.GetString333() + instrument.Suffix : StringTable.GetString18());
            // Because || stops at the first true operand, Items[0] is read only when the list
            // already holds exactly detailRows.Count + 1 rows, so an empty list never reaches that
            // index.
            bool needsRebuild = detailList.Items.Count != detailRows.Count + 1 || detailList.Items[0].Text != title;
            if (needsRebuild)
            {
                detailList.BeginUpdate();
                detailList.Items.Clear();
                var row = new ListViewItem(new[] { title, StringTable.GetString18() }) { ForeColor = ThemeManager.currentTheme.Accent, UseItemStyleForSubItems = true };
                detailList.Items.Add(row);
                for (int i = 0; i < detailRows.Count; i++)
                {
                    var newRow = new ListViewItem(new[] { detailRows[i][1], StringTable.GetString18() }) { UseItemStyleForSubItems = false, ImageKey = detailRows[i][0] };
                    // Rows at even indexes (the first, third and so on after the title) get the
                    // stripe colour on both cells.
                    if ((i & 1) == 0) { newRow.BackColor = SortableListView.StripeColor; newRow.SubItems[1].BackColor = SortableListView.StripeColor; }
                    detailList.Items.Add(newRow);
                }
                detailList.EndUpdate();
                RefreshGridIfReady(detailList);
            }
            for (int i = 0; i < detailRows.Count; i++)
            {
                // Data rows start at index 1 because the title row takes index 0.
                var row = detailList.Items[i + 1];
                if (row.ImageKey != detailRows[i][0]) { row.ImageKey = detailRows[i][0]; }
                // The fourth entry of each row picks the value colour: hk gives RisingColor, hL
                // gives FallingColor, and anything else the theme colour.
                RefreshItem(row, UpdateSubItem(row, 1, detailRows[i][2], detailRows[i][3] == StringTable.hk() ? RisingColor : detailRows[i][3] == StringTable.hL() ? FallingColor : ThemeManager.currentTheme.Text));
            }
        }

        /// <summary>
        /// Clears the grid and fills it with a title and one label/value row per property. A null
        /// instrument leaves it empty, and EndUpdate is still called so that it pairs with
        /// BeginUpdate.
        /// </summary>
        private void FillDetailList(ReportGrid grid, Instrument instrument)
        {
            grid.BeginUpdate();
            grid.Items.Clear();
            if (instrument == null) { grid.EndUpdate(); return; }
            grid.Items.Add(new ListViewItem(new[] { instrument.Name + (instrument.Suffix.Length > 0 ? StringTable.GetString333() + instrument.Suffix : StringTable.GetString18()), StringTable.GetString18() }) { ForeColor = ThemeManager.currentTheme.Accent });
            Action<string, string> addRow = delegate (string cx, string cy) { grid.Items.Add(new ListViewItem(new[] { cx, cy })); };
            addRow(StringTable.hp(), instrument.Suffix);
            addRow(StringTable.hQ(), instrument.Decimals.ToString());
            // The multiplier shows no decimals when it is whole and 2 otherwise: 100000 gives
            // "100000", and 0.5 is shown with 2 decimals.
            addRow(StringTable.hO(), Formatter.FormatFixed(instrument.Multiplier, instrument.Multiplier % 1 == 0 ? 0 : 2) + (instrument.BaseCurrency.Length > 0 ? StringTable.GetString323() + instrument.BaseCurrency : StringTable.GetString18()));
            addRow(StringTable.GetString3(), instrument.Spread > 0 ? instrument.Spread.ToString(StringTable.fK(), System.Globalization.CultureInfo.InvariantCulture) : Translations.Translate(StringTable.hq()));
            // Which currency this row shows depends on whether Exchange equals StringTable.hr: the
            // quote currency if it does, the base currency if not.
            addRow(StringTable.hR(), instrument.Exchange == StringTable.hr() ? instrument.QuoteCurrency : instrument.BaseCurrency);
            addRow(StringTable.hS(), instrument.QuoteCurrency);
            addRow(StringTable.ho(), StringTable.hP() + instrument.MaxPercent.ToString(StringTable.fK(), System.Globalization.CultureInfo.InvariantCulture));
            addRow(StringTable.hs(), instrument.Exchange == StringTable.hr() ? StringTable.ht() : StringTable.hT());
            addRow(StringTable.hU(), Translations.Translate(StringTable.hu()));
            // The first matching case sets the status: read-only, then locked and visible, then
            // locked, then visible, then the last option.
            addRow(StringTable.gW(), Translations.Translate(instrument.IsReadOnly ? StringTable.hX() : instrument.IsLocked && instrument.IsVisible ? StringTable.hw() : instrument.IsLocked ? StringTable.hW() : instrument.IsVisible ? StringTable.hv() : StringTable.hV()));
            addRow(StringTable.hx(), Translations.Translate(StringTable.hY()));
            // When Formatter.IsScaled is on and Multiplier is positive, the scaled label set is
            // used for the step, contract size and margin rows.
            addRow(Formatter.IsScaled && instrument.Multiplier > 0 ? StringTable.hZ() : StringTable.hy(), Formatter.FormatScaled(instrument.MinStep, instrument.Multiplier));
            addRow(Formatter.IsScaled && instrument.Multiplier > 0 ? StringTable.IA() : StringTable.hz(), instrument.ContractSize > 0 ? Formatter.FormatScaled(instrument.ContractSize, instrument.Multiplier) : StringTable.Ia());
            if (instrument.Margin > 0) { addRow(Formatter.IsScaled && instrument.Multiplier > 0 ? StringTable.Ib() : StringTable.IB(), Formatter.FormatScaled(instrument.Margin, instrument.Multiplier)); }
            // Commission and pip are shown together whenever either one is non-zero.
            if (instrument.Commission != 0 || instrument.Pip != 0)
            {
                addRow(StringTable.IC(), instrument.Commission.ToString(StringTable.Ic(), System.Globalization.CultureInfo.InvariantCulture));
                addRow(StringTable.ID(), instrument.Pip.ToString(StringTable.Ic(), System.Globalization.CultureInfo.InvariantCulture));
            }
            addRow(StringTable.Id(), Translations.Translate(instrument.IsEnabled ? StringTable.Ie() : StringTable.IE()));
            grid.EndUpdate();
        }
        #endregion

        #region Detay diyaloğu
        /// <summary>
        /// Shows the details in a modal tool window. The using block disposes the dialog along with
        /// the grid and button it contains.
        /// </summary>
        private void ShowDetailDialog(Instrument instrument)
        {
            if (instrument == null) { return; }
            using (var dialog = new Form { Text = Translations.Translate(StringTable.HV()), FormBorderStyle = FormBorderStyle.SizableToolWindow, StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(560, 520), Font = this.Font, ShowInTaskbar = false, MinimizeBox = false })
            {
                var grid = ReportGrid.Build(StringTable.IF(), new ColumnSpec[] { ColumnSpec.Create(StringTable.eo(), 280), ColumnSpec.CreateRightAligned(StringTable.gt(), 250) });
                grid.HeaderStyle = ColumnHeaderStyle.None;
                grid.SmallImageList = iconList;
                grid.Sortable = false;
                grid.AutoFit(true);
                FillDetailList(grid, instrument);
                dialog.Controls.Add(grid);
                var closeButton = new Button { Text = Translations.Translate(StringTable.GetString12()), DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom, Height = 28 };
                dialog.Controls.Add(closeButton);
                // As CancelButton, the close button also answers the Escape key.
                dialog.CancelButton = closeButton;
                dialog.ShowDialog(this);
            }
        }
        #endregion

        #region Hakkında
        /// <summary>
        /// Modal forms shown with ShowDialog are not disposed when closed, so Dispose is called
        /// here after the dialog returns.
        /// </summary>
        private void ShowSymbolsDialog()
        {
            var dialog = BuildSelectionDialog();
            dialog.ShowDialog(this);
            dialog.Dispose();
        }
        #endregion

        #region Sembol kodu çözme
        /// <summary>
        /// A symbol counts as paired when both currency codes have three letters, differ, appear in
        /// codeNames, and the normalised name starts with base plus quote. With base "eur", quote
        /// "usd" and name "EURUSD.m", "EURUSD" starts with "EURUSD", so the symbol qualifies if
        /// both codes are in codeNames.
        /// </summary>
        private static bool IsPairedSymbol(Instrument instrument)
        {
            String baseCode = instrument.BaseCurrency.ToUpperInvariant();
            String quoteCode = instrument.QuoteCurrency.ToUpperInvariant();
            return baseCode.Length == 3 && quoteCode.Length == 3 && baseCode != quoteCode && codeNames.ContainsKey(baseCode) && codeNames.ContainsKey(quoteCode) &&
                NormalizeCode(instrument.Name).StartsWith(baseCode + quoteCode);
        }

        /// <summary>
        /// Upper-cases the name, cuts it at its first dot when the dot is not the first character,
        /// and keeps only letters and digits. "eur/usd.pro" gives "EURUSD"; ".abc" keeps its text
        /// and gives "ABC".
        /// </summary>
        private static string NormalizeCode(string symbolName)
        {
            String code = (symbolName ?? StringTable.GetString18()).ToUpperInvariant();
            int dotIndex = code.IndexOf('.');
            if (dotIndex > 0) { code = code.Substring(0, dotIndex); }
            return new string(code.Where(char.IsLetterOrDigit).ToArray());
        }

        /// <summary>
        /// Paired symbols are checked only against doneStatusKeys using base plus quote. Other
        /// names match knownIndexCodes directly or after one of six suffixes is removed.
        /// </summary>
        private static bool IsKnownIndexSymbol(Instrument instrument)
        {
            if (IsPairedSymbol(instrument)) { return doneStatusKeys.Contains(instrument.BaseCurrency.ToUpperInvariant() + instrument.QuoteCurrency.ToUpperInvariant()); }
            String code = NormalizeCode(instrument.Name);
            if (knownIndexCodes.Contains(code)) { return true; }
            String[] suffixes = { StringTable.If(), StringTable.IG(), StringTable.Ig(), StringTable.IH(), StringTable.Ih(), StringTable.II() };
            foreach (String suffix in suffixes)
            {
                // At least three characters must remain after the suffix is removed, since the
                // length must exceed the suffix length plus 2.
                if (code.Length > suffix.Length + 2 && code.EndsWith(suffix) && knownIndexCodes.Contains(code.Substring(0, code.Length - suffix.Length))) { return true; }
            }
            return false;
        }

        /// <summary>
        /// Indexing codeNames cannot fail here, since IsPairedSymbol has already checked that both
        /// upper-cased codes are keys.
        /// </summary>
        private static string GetDisplayName(Instrument instrument)
        {
            return IsPairedSymbol(instrument)
                ? instrument.Name + StringTable.Ii() + codeNames[instrument.BaseCurrency.ToUpperInvariant()] + StringTable.IJ() + codeNames[instrument.QuoteCurrency.ToUpperInvariant()] + StringTable.GetString174()
                : instrument.Name;
        }
        #endregion
    }
}
