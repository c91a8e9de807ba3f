/*
 * Nested helpers of the main form. DiagnosticsRunner walks the window through a scripted
 * self-test: each step checks some visible state, reports pass or fail through OnResult with a
 * message, may save a screenshot into OutputFolder, and undoes changes it made. The steps share
 * state. CaptureDropDown keeps the original state map in Parameters for RestoreSnapshot, and
 * BackupSortOrder keeps the symbol order in Names for ReorderAndVerify, so each pair must run in
 * that order. OnQueueTick runs one queued step per tick and closes the form when the queue is
 * empty. The other classes are small holders of state behind menu, list and tree event handlers.
 */
using App;
using App.Hosting;
using Resources;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Charting
{
    public partial class MainForm : Form
    {
        private sealed partial class DiagnosticsRunner
        {
            public void RunLayoutChecks()
            {
                // The settings version must be at least 3, and the failure message includes the
                // actual version.
                OnResult(Owner.settings.AyarSurumu >= 3, StringTable.aPw() + Owner.settings.AyarSurumu);
                // All() is true on an empty chart list, so with no charts only the global flag
                // decides this check.
                OnResult(!Owner.settings.IslemPaneli && Owner.chartHost2.Charts.All(q => !q.GetPanelVisible()), StringTable.aPX() + Owner.chartHost2.Charts.Count + StringTable.aPx());
                OnResult(!Owner.settings.VarsHacim && Owner.chartHost2.Charts.All(q => !q.Settings.Hacim), StringTable.aPY());
                OnResult(Owner.MainSplit.SplitterWidth >= 7, StringTable.aPy() + Owner.MainSplit.SplitterWidth + StringTable.aPZ());
                var menuTexts = Owner.MenuBar.Items.Cast<ToolStripItem>().Select(item => item.Text).ToList();
                // The menu bar passes only when the translated GetString192 menu is present and
                // neither the translated QZ text nor the untranslated all() text appears as a
                // top-level item.
                var menuOk = menuTexts.Contains(Translations.Translate(StringTable.GetString192())) && !menuTexts.Contains(Translations.Translate(StringTable.QZ())) && !menuTexts.Contains(StringTable.all());
                OnResult(menuOk, StringTable.aPz() + string.Join(StringTable.jZ(), menuTexts.Where(text => text.Length > 0)));
                // The same menu is matched by its translated text. If it is found, its items are
                // logged and it is left open so CaptureDropDown can photograph it.
                if (Owner.MenuBar.Items.OfType<ToolStripMenuItem>().FirstOrDefault(item => item.Text == Translations.Translate(StringTable.GetString192())) is ToolStripMenuItem toolsMenu)
                {
                    Log.AppendLine(StringTable.apA() + string.Join(StringTable.jZ(), toolsMenu.DropDownItems.Cast<ToolStripItem>().Select(item => item.Text)));
                    toolsMenu.ShowDropDown();
                }
                // These last steps leave page 0 selected and the toolbox shown, so the next
                // screenshot sees the same layout.
                Owner.BackupWorkspace.SelectPage(0);
                Owner.settings.ToolboxAcik = true;
                Owner.ApplyPanelVisibility();
            }

            public void CaptureDropDown()
            {
                // The whole form is saved first, while the drop-down opened by RunLayoutChecks is
                // still showing.
                Program.SaveFormScreenshot(Owner, OutputFolder + StringTable.alN());
                if (Owner.MenuBar.Items.OfType<ToolStripMenuItem>().FirstOrDefault(item => item.Text == Translations.Translate(StringTable.GetString192())) is ToolStripMenuItem toolsMenu)
                {
                    // Rendering the drop-down is attempted separately. Any exception is swallowed,
                    // so the menu is still hidden and the order checks below still run.
                    try
                    {
                        var d = toolsMenu.DropDown;
                        var b = new Bitmap(d.Width, d.Height);
                        d.DrawToBitmap(b, new Rectangle(0, 0, d.Width, d.Height));
                        b.Save(OutputFolder + StringTable.apa());
                    }
                    catch { }
                    toolsMenu.HideDropDown();
                }
                // This uses the fQ instrument if the catalog has it, otherwise the first sorted
                // instrument. Without an instrument or a state map the step only logs and stops,
                // and Parameters is left unchanged.
                var candidate = Owner.itemCatalog.Find(StringTable.fQ()) ?? Owner.itemCatalog.SortedInstruments.FirstOrDefault();
                if (candidate == null || Owner.StateMap == null) { Log.AppendLine(StringTable.apB()); return; }
                Parameters = Owner.StateMap;
                // This builds one fake order entry for side d at price f. The Gn side gets the
                // positive value 12.34 and its own type string, and the other side gets -5.67. The
                // colour checks below depend on this difference.
                Func<string, double, Dictionary<string, object>> secif = (d, f) => new Dictionary<string, object> { { StringTable.Gs(), StringTable.GetString4939() + d }, { StringTable.gp(), candidate.Name }, { StringTable.GT(), d == StringTable.Gn() ? StringTable.GetString4941() : StringTable.GetString4940() }, { StringTable.dL(), candidate.DefaultName }, { StringTable.GP(), d }, { StringTable.GetString353(), 0.1 }, { StringTable.gQ(), candidate.Multiplier }, { StringTable.lv(), f }, { StringTable.Le(), candidate.Bid }, { StringTable.gf(), d == StringTable.Gn() ? 12.34 : -5.67 }, { StringTable.lz(), (double)DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }, { StringTable.lW(), 0.0 }, { StringTable.lw(), 0.0 } };
                // A copy receives the test orders, so the saved map in Parameters is left as it
                // was. Both orders are priced 0.002 below candidate.Bid.
                Owner.StateMap = new Dictionary<string, object>(Owner.StateMap) { [StringTable.fF()] = new object[] { secif(StringTable.Gn(), candidate.Bid - 0.002), secif(StringTable.GN(), candidate.Bid - 0.002) } };
                // After the refresh the left list should hold one row per injected order. Rows are
                // found by their dictionary tag's GP value rather than by position.
                Owner.RefreshItems();
                var siparisler = Owner.DockLeft.Items.Cast<ListViewItem>().Where(item => item.Tag is Dictionary<string, object>).ToList();
                var ilkSiparis = siparisler.FirstOrDefault(item => JsonHelper.GetString((Dictionary<string, object>)item.Tag, StringTable.GP()) == StringTable.Gn());
                var sonSiparis = siparisler.FirstOrDefault(item => JsonHelper.GetString((Dictionary<string, object>)item.Tag, StringTable.GP()) == StringTable.GN());
                // Sub-item 11 must show the Palette.RisingPrice colour for the Gn order and
                // Palette.FallingPrice for the GN order.
                OnResult(ilkSiparis != null && ilkSiparis.SubItems[11].ForeColor == ThemeManager.currentTheme.RisingPrice, StringTable.apb() + (ilkSiparis != null ? ilkSiparis.SubItems[11].Text + StringTable.GetString323() + ilkSiparis.SubItems[11].ForeColor.Name : StringTable.GetString239()) + StringTable.GetString174());
                // A missing row fails the check, and the message shows GetString239 in place of
                // the cell text and colour.
                OnResult(sonSiparis != null && sonSiparis.SubItems[11].ForeColor == ThemeManager.currentTheme.FallingPrice, StringTable.apC() + (sonSiparis != null ? sonSiparis.SubItems[11].Text + StringTable.GetString323() + sonSiparis.SubItems[11].ForeColor.Name : StringTable.GetString239()) + StringTable.GetString174());
            }

            public void RestoreSnapshot()
            {
                // The screenshot captures the injected orders before the saved map is put back. If
                // CaptureDropDown stopped early, Parameters may be null and nothing is restored.
                Program.SaveFormScreenshot(Owner, OutputFolder + StringTable.apc());
                if (Parameters != null)
                {
                    Owner.StateMap = Parameters;
                    Owner.RefreshItems();
                }
            }

            public void BackupSortOrder()
            {
                // A copy is taken so that later reordering of MwSira cannot change the backup that
                // ReorderAndVerify writes back.
                Names = new List<string>(Owner.settings.MwSira);
                Owner.ShowSearch();
                // Setting the text is what filters the primary pane, and VerifyVisibleItems checks
                // the result.
                Owner.SearchBox.Text = StringTable.apD();
            }

            public void VerifyVisibleItems()
            {
                // Only rows tagged with an Instrument are tested. The check needs at least one
                // row, and every name must contain apD, ignoring case.
                var fiyatYazilar = Owner.PrimaryPane.Items.Cast<ListViewItem>().Where(item => item.Tag is Instrument).Select(item => ((Instrument)item.Tag).Name).ToList();
                OnResult(fiyatYazilar.Count > 0 && fiyatYazilar.All(text => text.IndexOf(StringTable.apD(), StringComparison.OrdinalIgnoreCase) >= 0), StringTable.apd() + fiyatYazilar.Count + StringTable.apE() + string.Join(StringTable.GetString333(), fiyatYazilar.Take(4)) + StringTable.GetString174());
                OnResult(Owner.SearchBox.Visible && Owner.SearchBox.Focused, StringTable.ape());
                Program.SaveFormScreenshot(Owner, OutputFolder + StringTable.apF());
                Owner.HideSearch();
                // After the search is hidden, the pane must hold every sorted symbol plus exactly
                // one extra row, such as the trailing row that BatchAppender adds after the last
                // batch.
                OnResult(!Owner.SearchBox.Visible && Owner.PrimaryPane.Items.Count - 1 == Owner.GetSortedSymbols().Count, StringTable.apf() + (Owner.PrimaryPane.Items.Count - 1) + StringTable.GetString174());
            }

            public void CheckColumnOrder()
            {
                // Three calls on column 1 cycle the sort. The first should give ascending bids
                // with the header ending in apG, the second descending bids ending in aph, and the
                // third no sort, with a negative SearchCaret and neither marker.
                Owner.ApplyColumnSort(1);
                var fiyatlar1 = Owner.PrimaryPane.Items.Cast<ListViewItem>().Where(item => item.Tag is Instrument).Select(item => ((Instrument)item.Tag).Bid).ToList();
                // Zip pairs each bid with its successor. For bids 1.1, 1.2 and 1.2 the pairs are
                // (1.1, 1.2) and (1.2, 1.2), and both pass. Empty or one-item lists pass
                // trivially.
                OnResult(fiyatlar1.Zip(fiyatlar1.Skip(1), (prev, next) => prev <= next).All(o => o) && Owner.PrimaryPane.Columns[1].Text.EndsWith(StringTable.apG()), StringTable.apg() + (fiyatlar1.Count > 0 ? fiyatlar1[0].ToString() : StringTable.GetString239()) + StringTable.GetString174());
                Program.SaveFormScreenshot(Owner, OutputFolder + StringTable.apH());
                Owner.ApplyColumnSort(1);
                var fiyatlar2 = Owner.PrimaryPane.Items.Cast<ListViewItem>().Where(item => item.Tag is Instrument).Select(item => ((Instrument)item.Tag).Bid).ToList();
                OnResult(fiyatlar2.Zip(fiyatlar2.Skip(1), (prev, next) => prev >= next).All(o => o) && Owner.PrimaryPane.Columns[1].Text.EndsWith(StringTable.aph()), StringTable.apI());
                Owner.ApplyColumnSort(1);
                OnResult(Owner.SearchCaret < 0 && !Owner.PrimaryPane.Columns[1].Text.Contains(StringTable.apG()) && !Owner.PrimaryPane.Columns[1].Text.Contains(StringTable.aph()), StringTable.api());
            }

            public void ReorderAndVerify()
            {
                var mevcutMunzuller = Owner.GetSortedSymbols().Select(g => g.DefaultName).ToList();
                // At least three symbols are needed. With A, B, C, D, moving C in front of A must
                // give C, A, … at the front.
                if (mevcutMunzuller.Count >= 3)
                {
                    Owner.ReorderSelected(new List<string>() { mevcutMunzuller[2] }, mevcutMunzuller[0], false);
                    var mevcutMunzuller2 = Owner.GetSortedSymbols().Select(g => g.DefaultName).ToList();
                    OnResult(mevcutMunzuller2[0] == mevcutMunzuller[2] && mevcutMunzuller2[1] == mevcutMunzuller[0], StringTable.apJ() + mevcutMunzuller[2] + StringTable.apj() + string.Join(StringTable.GetString333(), mevcutMunzuller2.Take(3)) + StringTable.GetString174());
                }
                // Restoring Names undoes the reorder and the search-driven state. It is saved and
                // rebuilt so the list matches the stored order again.
                Owner.settings.MwSira = Names;
                Owner.settings.Save();
                Owner.RebuildSymbolList();
                Log.AppendLine(StringTable.apK());
            }

            /// <summary>
            /// Each tick runs at most one queued action, which gives the form time to repaint
            /// between steps.
            /// </summary>
            public void OnQueueTick(object sender, EventArgs e)
            {
                if (PendingActions.Count == 0)
                {
                    // With nothing left, the timer is stopped before OnDone and Close, so no
                    // further tick arrives during shutdown.
                    QueueTimer.Stop();
                    OnDone.Invoke();
                    Owner.Close();
                    return;
                }
                try
                {
                    var tupl = PendingActions.Dequeue();
                    tupl();
                }
                catch (Exception er) { Log.AppendLine(StringTable.nH() + er); }
                OnDone.Invoke();
            }

            /// <summary>
            /// This is a one-shot pause: the delay timer stops itself and hands control back to the
            /// queue timer.
            /// </summary>
            public void OnPauseTick(object sender, EventArgs e)
            {
                DelayTimer.Stop();
                QueueTimer.Start();
            }
        }

        private sealed class ViewToggleHandler
        {
            public ToolStripMenuItem ToggleMenuItem;
            public MainForm Owner;

            public void OnToggleClick(object sender, EventArgs e)
            {
                // The flag and the check mark are kept in step, and then the list is refreshed.
                // The cast selects the HashSet overload of RefreshItems.
                Owner.bus = !Owner.bus;
                ToggleMenuItem.Checked = Owner.bus;
                Owner.RefreshItems((HashSet<string>)null);
            }
        }

        private sealed class FilterApplyHandler
        {
            public ViewToggleHandler Toggle;
            public string FilterText;

            public void OnApplyFilter(object sender, EventArgs e)
            {
                Toggle.Owner.SortKey = FilterText;
                // A non-negative SearchCaret is treated by CheckColumnOrder as an active column
                // sort, and that sort is reset with -2 before the list is rebuilt under the new
                // key.
                if (Toggle.Owner.SearchCaret >= 0) Toggle.Owner.ApplyColumnSort(-2);
                Toggle.Owner.RebuildSymbolList();
            }
        }

        private sealed class SetsMenuBuilder
        {
            public ToolStripMenuItem SetsMenu;
            public MainForm Owner;

            /// <summary>
            /// The menu is rebuilt each time it opens, so sets added or removed since the last
            /// opening show up without any other update.
            /// </summary>
            public void OnDropDownOpening(object sender, EventArgs e)
            {
                List<ToolStripItem> liste = new List<ToolStripItem>();
                foreach (var set in Owner.settings.MwSetleri.Keys.OrderBy(name => name, StringComparer.CurrentCultureIgnoreCase))
                {
                    var menuItem = new ToolStripMenuItem(set);
                    // Each loop pass has its own set variable, so every item applies the set whose
                    // name it shows.
                    menuItem.Click += (s, args) =>
                    {
                        Owner.ApplySymbolSet(set);
                    };
                    liste.Add(menuItem);
                }
                // The separator is added only when at least one set item precedes it.
                if (liste.Count > 0) liste.Add(MainForm.CreateSeparator());
                liste.Add(MainForm.CreateMenuItem(StringTable.apk(), Keys.None, (s, args) =>
                {
                    var setAdi = Owner.PromptForName(StringTable.apL(), StringTable.GetString18());
                    // A blank or cancelled name does nothing. Otherwise the trimmed name is saved,
                    // and an existing set with the same trimmed name is overwritten with the
                    // current sorted symbol names.
                    if (string.IsNullOrWhiteSpace(setAdi)) return;
                    Owner.settings.MwSetleri[setAdi.Trim()] = Owner.GetSortedSymbols().Select(g => g.DefaultName).ToList();
                    Owner.settings.Save();
                    Owner.statusLabel.Text = Translations.Translate(StringTable.apl()) + StringTable.ds() + setAdi.Trim();
                }));
                var favsetlerItem = MainForm.CreateSubmenu(StringTable.JG(), new ToolStripItem[0]);
                // The delete submenu is disabled when there are no sets. Its items remove a set
                // and save, and the change appears at the next opening.
                favsetlerItem.Enabled = Owner.settings.MwSetleri.Count > 0;
                foreach (var set in Owner.settings.MwSetleri.Keys.OrderBy(name => name, StringComparer.CurrentCultureIgnoreCase))
                {
                    var menuItem = new ToolStripMenuItem(set);
                    menuItem.Click += (s, args) => { Owner.settings.MwSetleri.Remove(set); Owner.settings.Save(); };
                    favsetlerItem.DropDownItems.Add(menuItem);
                }
                liste.Add(favsetlerItem);
                // The old items are cleared only after the new list is fully built, then replaced
                // in one AddRange.
                SetsMenu.DropDownItems.Clear();
                SetsMenu.DropDownItems.AddRange(liste.ToArray());
            }
        }

        private sealed class SortOrderComparer
        {
            public List<string> Order;

            /// <summary>
            /// This returns the instrument's position in Order, found by DefaultName, and
            /// int.MaxValue when it is not listed. As a sort key this puts unlisted instruments
            /// after all listed ones. With Order X, Y: Y gives 1 and Z gives int.MaxValue.
            /// </summary>
            public int GetOrderIndex(Instrument g)
            {
                int index = Order.IndexOf(g.DefaultName);
                if (index >= 0) return index;
                return int.MaxValue;
            }
        }

        private sealed class BatchAppender
        {
            public MainForm Owner;
            public List<ListViewItem> Items;
            public int Offset;
            public ListViewItem TrailingItem;
            public string Group;
            public int Version;

            public void AppendBatch()
            {
                // A fill started under an older SortDirection value is abandoned, as is one still
                // running when the form is closing or the pane has been disposed.
                if (Version != Owner.SortDirection || Owner.IsClosing || Owner.PrimaryPane.IsDisposed) return;
                // Items go in chunks of at most 100. With 250 items the offsets are 0, 100 and
                // 200, and the last chunk of 50 reaches the end and adds TrailingItem.
                int count = Math.Min(100, Items.Count - Offset);
                // BeginUpdate and EndUpdate wrap the chunk, so the pane redraws once per batch
                // rather than once per row.
                Owner.PrimaryPane.BeginUpdate();
                Owner.PrimaryPane.Items.AddRange(Items.GetRange(Offset, count).ToArray());
                if (Offset + count >= Items.Count) Owner.PrimaryPane.Items.Add(TrailingItem);
                Owner.PrimaryPane.EndUpdate();
                Owner.ContinueListFill(Items, Offset + count, TrailingItem, Group, Version);
            }
        }

        private sealed class ImageRowAdder
        {
            public ReportGrid Sink;

            public void AddImageRow(string key, string tx)
            {
                // Sink must actually be a SortableListView, or the cast throws. The row has two
                // cells: the translated key and the raw text.
                var item = ((SortableListView)Sink).AddRow(new[] { Translations.Translate(key), tx }, null);
                item.ImageKey = StringTable.dX();
            }
        }

        private sealed partial class NodeSelectionHandler
        {
            public ImageList ImageList;
            public TreeView Tree;
            public HashSet<string> MarkedKeys;
            public Action<TreeNode> NodeUpdated;
            public Button PrevButton;
            public Button NextButton;
            public Button RemoveButton;
            public Action OnRefresh;
            public Action<bool> EnableCallback;
            public MainForm Owner;
            private static Func<TreeNode, bool> HasChartTag2;

            /// <summary>
            /// The image list is owned here and is freed once the form it serves has closed.
            /// </summary>
            public void OnFormClosed(object sender, EventArgs e)
            {
                ImageList.Dispose();
            }

            /// <summary>
            /// Nodes not tagged with an Instrument are left alone. The image is changed only when
            /// the marked or unmarked key differs, so unchanged nodes are not touched.
            /// </summary>
            public void UpdateNodeImage(TreeNode node)
            {
                Instrument g = node.Tag as Instrument;
                if (g == null) return;
                string ek = MarkedKeys.Contains(g.DefaultName) ? StringTable.Ik() : StringTable.IK();
                if (node.ImageKey != ek)
                {
                    node.ImageKey = ek;
                    node.SelectedImageKey = ek;
                }
            }

            public bool IsUnmarked(Instrument g)
            {
                return !MarkedKeys.Contains(g.DefaultName);
            }

            /// <summary>
            /// With nothing selected, all three buttons are disabled. On an instrument node,
            /// exactly one of Prev and Next is enabled, according to whether it is marked, and
            /// Remove is enabled.
            /// </summary>
            public void UpdateButtons()
            {
                TreeNode node = Tree.SelectedNode;
                Instrument g = node == null ? null : node.Tag as Instrument;
                if (node == null)
                {
                    PrevButton.Enabled = NextButton.Enabled = RemoveButton.Enabled = false;
                    return;
                }
                if (g != null)
                {
                    PrevButton.Enabled = MarkedKeys.Contains(g.DefaultName);
                    NextButton.Enabled = !MarkedKeys.Contains(g.DefaultName);
                    RemoveButton.Enabled = true;
                    return;
                }
                // For a group node, only direct children are scanned. Children A (marked) and B
                // (unmarked) enable both Prev and Next. Remove stays disabled for groups.
                bool hasNoted = false, hasNonNoted = false;
                foreach (TreeNode childNode in node.Nodes)
                {
                    Instrument childG = childNode.Tag as Instrument;
                    if (childG != null)
                    {
                        if (MarkedKeys.Contains(childG.DefaultName)) hasNoted = true;
                        else hasNonNoted = true;
                    }
                }
                PrevButton.Enabled = hasNoted;
                NextButton.Enabled = hasNonNoted;
                RemoveButton.Enabled = false;
            }
        }
    }
}
