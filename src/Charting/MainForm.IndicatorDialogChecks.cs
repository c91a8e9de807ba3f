using System;
using System.Windows.Forms;
namespace Charting {
    public partial class MainForm : Form {
        private sealed partial class ActionContext {
            public Form OpenFirstGauge () {
                ZalvaRa.Terminal.NesneAyar cu = new ZalvaRa.Terminal.NesneAyar {Tur = Resources.StringTable.GetString121(), Renk = System.Drawing.Color.DodgerBlue.ToArgb()};
                // The settings dialog is shown modeless with Show(Owner), so this step returns
                // while it stays open and later steps keep acting on MainDialog and the picker
                // kept in Context. The check passes only if a ColorPickerControl was found and its
                // starting text matches the expected string.
                MainDialog = new ObjectSettingsForm(cu, Owner.chartHost2.ActiveDocument.Instrument, null) {StartPosition = FormStartPosition.Manual, Location = new System.Drawing.Point(Owner.Left + 120, Owner.Top + 90)}; MainDialog.Show(Owner); Context = System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.OfType<ColorPickerControl>(FindControls(MainDialog))); LogEntry(Resources.StringTable.ajn(), Context != null && Context.Text == Resources.StringTable.vK(), Context == null ? Resources.StringTable.qF() : Context.Text);
                return MainDialog;
            }
            public Form ClickFirstGauge () {
                // DoEvents lets the palette drop-down create and lay out its hosted control before
                // it is searched. If ShowPalette leaves dropDown null, cv stays null and the
                // button check below is false.
                Context.ShowPalette(); ToolStripDropDown cu = Context.dropDown; Application.DoEvents(); Control cv = cu == null ? null : FindControls(MainDialog).Count >= 0 ? System.Linq.Enumerable.First(System.Linq.Enumerable.OfType<ToolStripControlHost>(cu.Items)).Control : null; bool dc; if (cv != null) {
                    System.Collections.Generic.IEnumerable<Button> db = System.Linq.Enumerable.OfType<Button>(cv.Controls); if (buttonFilter == null) {
                        buttonFilter = IsButtonWithText;
                    }
                    dc = System.Linq.Enumerable.Any(db, buttonFilter);
                } else {
                    dc = false;
                }
                // The hosted control's non-public handler is called by reflection with a single
                // left click at (63, 99) in that control's own coordinates. This picks a colour
                // without real mouse input. It passes only if the picker's text changes to the
                // expected value and the drop-down has been released (dropDown == null).
                bool cw = dc; LogEntry(Resources.StringTable.ajO(), cu != null && cv.Tag as string == Resources.StringTable.VF() ? cw : false, cu == null ? Resources.StringTable.qF() : cu.Width + Resources.StringTable.ajo() + cu.Height); SaveDropDownImage(Resources.StringTable.ajP(), cu); System.Collections.Generic.IEnumerable<Control> dh = System.Linq.Enumerable.Cast<Control>(cv.Controls); if (controlEnabledFilter == null) {
                    controlEnabledFilter = IsNotButton;
                } Control cx = System.Linq.Enumerable.First(dh, controlEnabledFilter); System.Reflection.MethodInfo cy = cx.GetType().GetMethod(Resources.StringTable.ajp(), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic); cy.Invoke(cx, new object[] {new MouseEventArgs(MouseButtons.Left, 1, 63, 99, 0)}); LogEntry(Resources.StringTable.ajQ(), Context.Text == Resources.StringTable.vC() && Context.dropDown == null, Context.Text);
                return MainDialog;
            }
            public Form ReadListItems () {
                // The item count is read once before the filter text is set and once after, with
                // DoEvents in between so the filter can run. The list items are read as
                // KeyValuePair<string, int>, and only their keys are compared.
                Context.ShowSearchPopup(); ToolStripDropDown cu = Context.dropDown; Application.DoEvents(); Control cv = System.Linq.Enumerable.First(System.Linq.Enumerable.OfType<ToolStripControlHost>(cu.Items)).Control; TextBox cw = System.Linq.Enumerable.First(System.Linq.Enumerable.OfType<TextBox>(cv.Controls)); ListBox cx = System.Linq.Enumerable.First(System.Linq.Enumerable.OfType<ListBox>(cv.Controls)); int cy = cx.Items.Count; cw.Text = Resources.StringTable.ajq(); Application.DoEvents(); int cz = cx.Items.Count; System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, int>> de = System.Linq.Enumerable.Cast<System.Collections.Generic.KeyValuePair<string, int>>(cx.Items); if (keyToName == null) {
                    keyToName = GetPairKey;
                } string[] da = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(de, keyToName)); Action<string, bool, string> df = LogEntry; string dg = Resources.StringTable.ajR(); bool di; if (cy > 100 && cz > 0 && cz < 10) {
                    string[] dh = da; if (stringFilter == null) {
                        stringFilter = ContainsIgnoreCase;
                    } di = System.Linq.Enumerable.All(dh, stringFilter);
                } else {
                    di = false;
                }
                // Return is sent through the text box's non-public key handler. The pass condition
                // expects the picker to take the first filtered key and close its popup.
                df(dg, di, cy + Resources.StringTable.KM() + cz + Resources.StringTable.ds() + string.Join(Resources.StringTable.fn(), da)); SaveDropDownImage(Resources.StringTable.ajr(), cu); System.Reflection.MethodInfo db = cw.GetType().GetMethod(Resources.StringTable.aIS(), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic); db.Invoke(cw, new object[] {new KeyEventArgs(Keys.Return)}); LogEntry(Resources.StringTable.ajS(), Context.Text == da[0] && Context.dropDown == null, Context.Text);
                return MainDialog;
            }
            public Form CloseAndCompare () {
                // The dialog is closed with OK, then disposed, and the field is cleared so later
                // steps cannot touch it. Two fresh pickers, built with true and with false, are
                // given the same name. The check passes only if the true one accepts the name and
                // yields a transparent colour, and the false one rejects it.
                _ = Context.SelectedArgb; MainDialog.DialogResult = DialogResult.OK; MainDialog.Close(); MainDialog.Dispose(); MainDialog = null; ColorPickerControl cu = new ColorPickerControl(true); bool cv = cu.SelectByName(Resources.StringTable.uC()); ColorPickerControl cw = new ColorPickerControl(false); bool cx = cw.SelectByName(Resources.StringTable.uC()); LogEntry(Resources.StringTable.ajs(), cv && ColorPickerControl.IsTransparent(cu.SelectedArgb) && !cx, cv + Resources.StringTable.GetString318() + cx);
                return Owner;
            }
            public Form OpenOptionsPopup () {
                // InitialTabIndex is static. It is set just for this construction and reset to -1
                // right after, so later ChartSettingsForm instances open on their default tab. At
                // least 8 colour pickers must be present on the opened tab.
                ChartSettingsForm.InitialTabIndex = 2; CurrentForm = new ChartSettingsForm(Owner.chartHost2.ActiveDocument); ChartSettingsForm.InitialTabIndex = -1; CurrentForm.StartPosition = FormStartPosition.Manual; CurrentForm.Location = new System.Drawing.Point(Owner.Left + 80, Owner.Top + 80); CurrentForm.Show(Owner); System.Collections.Generic.List<ColorPickerControl> cu = System.Linq.Enumerable.ToList(System.Linq.Enumerable.OfType<ColorPickerControl>(FindControls(CurrentForm))); LogEntry(Resources.StringTable.ajT(), cu.Count >= 8, cu.Count.ToString());
                return CurrentForm;
            }
            public Form InvokeCallback () {
                OnComplete();
                return Owner;
            }
            public Form CheckGaugeTexts () {
                // Update runs after both indicators are added so that GetIndicatorPoint works on
                // laid-out data (point index 10 of each). The third probe moves 120 px up when Y >
                // 150 and down otherwise. For example, Y = 200 → 80, Y = 100 → 220. That position
                // must show no tooltip. The first tooltip must start with the indicator label and
                // span at least 3 lines. Newlines become '|' so each detail fits on one log line.
                // The last move returns the pointer to the second indicator.
                ChartPanel cu = Owner.chartHost2.ActiveDocument; FirstGauge = IndicatorCatalog.CreateSettings(Resources.StringTable.tW()); SecondGauge = IndicatorCatalog.CreateSettings(Resources.StringTable.nq()); cu.AddIndicator(FirstGauge); cu.AddIndicator(SecondGauge); cu.Update(); System.Drawing.Point cv = cu.GetIndicatorPoint(FirstGauge, 10); cu.SimulateMouseMove(cv); string cw = cu.TooltipText(); System.Drawing.Point cx = cu.GetIndicatorPoint(SecondGauge, 10); cu.SimulateMouseMove(cx); string cy = cu.TooltipText(); cu.SimulateMouseMove(new System.Drawing.Point(cv.X, cv.Y > 150 ? cv.Y - 120 : cv.Y + 120)); string cz = cu.TooltipText(); LogEntry(Resources.StringTable.ajt(), cw != null && cw.StartsWith(IndicatorCatalog.BuildLabel(FirstGauge)) && cw.Split('\n').Length >= 3, (cw ?? Resources.StringTable.qF()).Replace('\n', '|')); LogEntry(Resources.StringTable.ajU(), cy != null && cy.StartsWith(IndicatorCatalog.BuildLabel(SecondGauge)), (cy ?? Resources.StringTable.qF()).Replace('\n', '|')); LogEntry(Resources.StringTable.aju(), cz == null, cz ?? Resources.StringTable.GetString18()); cu.SimulateMouseMove(cx);
                return Owner;
            }
            public Form CaptureContextMenu () {
                // The right click sets up the hit state, and the menu is then shown explicitly at
                // the same point. Four of the first five items are checked by index, so the menu
                // needs at least four items.
                ChartPanel cu = Owner.chartHost2.ActiveDocument; System.Drawing.Point cv = cu.GetIndicatorPoint(SecondGauge, 10); cu.SimulateClick(MouseButtons.Right, false, cv); ContextMenuStrip cw = cu.ContextMenuStrip; cw.Show(cu, cv); Application.DoEvents(); System.Collections.Generic.IEnumerable<ToolStripItem> da = System.Linq.Enumerable.Take(System.Linq.Enumerable.Cast<ToolStripItem>(cw.Items), 5); if (itemNameSelector == null) {
                    itemNameSelector = GetItemText;
                } string[] cx = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(da, itemNameSelector)); LogEntry(Resources.StringTable.ajV(), cx[0].StartsWith(IndicatorCatalog.BuildLabel(SecondGauge)) && cx[1] == global::App.Translations.Translate(Resources.StringTable.em()) && cx[2] == global::App.Translations.Translate(Resources.StringTable.eN()) && cx[3] == global::App.Translations.Translate(Resources.StringTable.en()), string.Join(Resources.StringTable.jZ(), cx)); using(System.Drawing.Bitmap cy = new System.Drawing.Bitmap(cw.Width, System.Math.Min(cw.Height, 260))) {
                    // The bitmap height is capped at 260 px, so a taller menu is cut off in the
                    // saved image.
                    cw.DrawToBitmap(cy, new System.Drawing.Rectangle(0, 0, cw.Width, cw.Height)); cy.Save(System.IO.Path.Combine(OutputFolder, Resources.StringTable.ajv()));
                } cw.Close(); cu.SimulateClick(MouseButtons.Right, false, new System.Drawing.Point(cv.X, 30)); cw.Show(cu, new System.Drawing.Point(cv.X, 30)); Application.DoEvents(); string cz = cw.Items.Count > 0 ? cw.Items[0].Text : Resources.StringTable.GetString18(); cw.Close(); LogEntry(Resources.StringTable.ajW(), !cz.StartsWith(IndicatorCatalog.BuildLabel(SecondGauge)), cz);
                return Owner;
            }
            public Form SelectSettingsTab () {
                // The callback is attached only around the simulated click and detached right
                // after, so no later click reports into this capture. The settings form must have
                // exactly 4 tabs, with the fourth matching the translated title. That tab is
                // selected before the target check box is searched for. If the check box is found,
                // it is cleared.
                TabControl cu; string[] cv; CheckBox cw; GaugeCapture cz = new GaugeCapture(); cz.Parent = this; cz.Chart = Owner.chartHost2.ActiveDocument; cz.Selected = null; Owner.OnIndicatorSettings = cz.Capture; cz.Chart.SimulateClick(MouseButtons.Left, true, cz.Chart.GetIndicatorPoint(FirstGauge, 10)); Owner.OnIndicatorSettings = null; LogEntry(Resources.StringTable.ajw(), cz.Selected == FirstGauge, cz.Selected == null ? Resources.StringTable.ajX() : IndicatorCatalog.BuildLabel(cz.Selected)); CurrentForm = new SettingsForm(SecondGauge) {StartPosition = FormStartPosition.Manual, Location = new System.Drawing.Point(Owner.Left + 120, Owner.Top + 90)}; CurrentForm.Show(Owner); cu = System.Linq.Enumerable.First(System.Linq.Enumerable.OfType<TabControl>(FindControls(CurrentForm))); System.Collections.Generic.IEnumerable<TabPage> de = System.Linq.Enumerable.Cast<TabPage>(cu.TabPages); if (tabPageNameSelector == null) {
                    tabPageNameSelector = GetTabText;
                } cv = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(de, tabPageNameSelector)); LogEntry(Resources.StringTable.ajx(), cv.Length == 4 && cv[3] == global::App.Translations.Translate(Resources.StringTable.UQ()), string.Join(Resources.StringTable.jZ(), cv)); cu.SelectedIndex = 3; cw = System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.OfType<CheckBox>(FindControls(CurrentForm)), cz.IsTarget); if (cw != null) {
                    cw.Checked = false;
                }
                return CurrentForm;
            }
            public Form CloseAndVerify () {
                // The legend count is taken before closing. ClearIndicatorCache precedes Update so
                // visibility is recomputed from the saved settings. The check passes only if the
                // current timeframe is in GizliTf, the indicator is hidden, and exactly one legend
                // entry is gone (for example, 5 → 4).
                ChartPanel cu = Owner.chartHost2.ActiveDocument; int cv = cu.LegendCount(); CurrentForm.DialogResult = DialogResult.OK; CurrentForm.Close(); CurrentForm.Dispose(); CurrentForm = null; cu.ClearIndicatorCache(); cu.Update(); LogEntry(Resources.StringTable.ajY(), SecondGauge.GizliTf != null && System.Linq.Enumerable.Contains(SecondGauge.GizliTf, cu.Settings.Tf) && !cu.IsIndicatorVisible(SecondGauge) && cu.LegendCount() == cv - 1, Resources.StringTable.ajy() + string.Join(Resources.StringTable.fn(), SecondGauge.GizliTf ?? new string[0]) + Resources.StringTable.ajZ() + cv + Resources.StringTable.ajz() + cu.LegendCount());
                return Owner;
            }
            public Form ResetGauges () {
                // Both indicators are removed so later steps start from a chart without them.
                ChartPanel cu = Owner.chartHost2.ActiveDocument; cu.RemoveIndicator(FirstGauge); cu.RemoveIndicator(SecondGauge);
                return Owner;
            }
            public Form ValidateTree () {
                // NavAcik is set before ApplyPanelVisibility so the tree is shown and expanded
                // before it is read. Root children are split by the name filter. The rest must be
                // exactly 5 nodes, and the first child's name must differ from the given key.
                System.Collections.Generic.List<TreeNode> cu; string[] cv; int cw, cx; System.Collections.Generic.List<string> cy, cz; int da; TreeNode db; ToolStripButton dc; MessageCapture dd = new MessageCapture(); dd.Parent = this; Owner.settings.NavAcik = true; Owner.ApplyPanelVisibility(); Owner.Outline.NavTree.Nodes[0].Expand(); Owner.Outline.NavTree.SelectedNode = Owner.Outline.NavTree.Nodes[0]; Owner.Outline.NavTree.Nodes[0].EnsureVisible(); System.Collections.Generic.IEnumerable<TreeNode> de = System.Linq.Enumerable.Cast<TreeNode>(Owner.Outline.NavTree.Nodes[0].Nodes); if (nodeFilter == null) {
                    nodeFilter = HasNodeName;
                } cu = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(de, nodeFilter)); System.Collections.Generic.IEnumerable<TreeNode> df = System.Linq.Enumerable.Cast<TreeNode>(Owner.Outline.NavTree.Nodes[0].Nodes); if (rootNodeFilter == null) {
                    rootNodeFilter = HasDifferentNodeName;
                } System.Collections.Generic.IEnumerable<TreeNode> dg = System.Linq.Enumerable.Where(df, rootNodeFilter); if (nodeNameSelector == null) {
                    nodeNameSelector = GetNodeText;
                } cv = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(dg, nodeNameSelector)); System.Collections.Generic.List<TreeNode> dh = cu; if (nodeCountFilter == null) {
                    nodeCountFilter = TagStartsWithFirst;
                } cw = System.Linq.Enumerable.Count(dh, nodeCountFilter); System.Collections.Generic.List<TreeNode> di = cu; if (leafNodeFilter == null) {
                    leafNodeFilter = TagStartsWithSecond;
                } cx = System.Linq.Enumerable.Count(di, leafNodeFilter); System.Collections.Generic.List<TreeNode> dj = cu; if (nodeTextSelector == null) {
                    nodeTextSelector = GetNodeTextAlt;
                } cy = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(dj, nodeTextSelector)); System.Collections.Generic.List<string> dk = cy; if (stringSelector == null) {
                    stringSelector = Identity;
                } cz = System.Linq.Enumerable.ToList(System.Linq.Enumerable.OrderBy(dk, stringSelector, System.StringComparer.Create(System.Globalization.CultureInfo.CurrentUICulture, true))); LogEntry(Resources.StringTable.aKA(), cv.Length == 5 && Owner.Outline.NavTree.Nodes[0].Nodes[0].Name != Resources.StringTable.aFu(), string.Join(Resources.StringTable.GetString333(), cv)); LogEntry(Resources.StringTable.aKa(), cw == IndicatorCatalog.Catalog.Count, cw + Resources.StringTable.du() + IndicatorCatalog.Catalog.Count); LogEntry(Resources.StringTable.aKB(), System.Linq.Enumerable.SequenceEqual(cy, cz), string.Join(Resources.StringTable.GetString333(), System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Take(cy, 6))) + Resources.StringTable.he()); da = System.Linq.Enumerable.Count(global::App.ResultCache.GetCachedFiles()); LogEntry(Resources.StringTable.aKb(), cx == da - System.Linq.Enumerable.Count(global::App.ResultCache.GetCachedFiles(), IsTrackedKey), cx + Resources.StringTable.du() + da); dd.Message = null; Owner.OnMessage = dd.Capture; System.Collections.Generic.List<TreeNode> @do = cu; if (nodeMatchFilter == null) {
                    nodeMatchFilter = HasTagValue;
                } db = System.Linq.Enumerable.First(@do, nodeMatchFilter); Owner.Outline.NavTree.SelectedNode = db; Owner.Outline.OnNodeActivated(db); Owner.OnMessage = null; LogEntry(Resources.StringTable.aKC(), dd.Message == Resources.StringTable.nq(), dd.Message ?? Resources.StringTable.qF()); Owner.Outline.NavTree.SelectedNode = Owner.Outline.NavTree.Nodes[0]; Owner.Outline.NavTree.Nodes[0].EnsureVisible(); System.Collections.Generic.IEnumerable<ToolStrip> dt = System.Linq.Enumerable.OfType<ToolStrip>(FindControls(Owner)); if (toolStripButtonSelector == null) {
                    toolStripButtonSelector = GetToolButtons;
                } System.Collections.Generic.IEnumerable<ToolStripButton> du = System.Linq.Enumerable.SelectMany(dt, toolStripButtonSelector); if (buttonItemFilter == null) {
                    buttonItemFilter = HasButtonText;
                } dc = System.Linq.Enumerable.FirstOrDefault(du, buttonItemFilter); LogEntry(Resources.StringTable.aKc(), dc != null && dc.DisplayStyle == ToolStripItemDisplayStyle.ImageAndText, dc == null ? Resources.StringTable.qF() : dc.Text);
                return Owner;
            }
            public void Automation (string cu, ToolStripDropDownItem cv) {
                ToolStripDropDown cw = cv.DropDown;
                // Bitmap rejects a zero width or height, so each side is at least 1 px even for a
                // drop-down that has not been laid out.
                using(System.Drawing.Bitmap cx = new System.Drawing.Bitmap(System.Math.Max(1, cw.Width), System.Math.Max(1, cw.Height))) {
                    cw.DrawToBitmap(cx, new System.Drawing.Rectangle(0, 0, cw.Width, cw.Height)); cx.Save(System.IO.Path.Combine(OutputFolder, cu + Resources.StringTable.GetString164()));
                }
            }
            public Form ValidateToolbar () {
                bool cu, cv, cw; string[] cx, cy; ToolStripSplitButton cz; ChartPanel da; string db; ItemNameCheck dc = new ItemNameCheck(); dc.Parent = this; System.Collections.Generic.List<ToolStripItem> df = Owner.OperationToolItems;
                if (hasItemFilter == null) {
                    hasItemFilter = HasNameFirst;
                } cu = System.Linq.Enumerable.Any(df, hasItemFilter) && System.Linq.Enumerable.Any(Owner.OperationToolItems, hasItemFilterB = HasNameSecond); cv = System.Linq.Enumerable.Any(Owner.StandardToolItems, hasSecondFilter = HasEitherName); LogEntry(Resources.StringTable.aKD(), cu && !cv, cu + Resources.StringTable.GetString318() + cv); Owner.settings.AracIslem = false; Owner.ApplyToolbarVisibility(); cw = !Owner.ButtonsByKey[Resources.StringTable.GetString242()].Visible && Owner.ButtonsByKey[Resources.StringTable.GetString252()].Visible && !Owner.AccountMenu.Checked; Owner.settings.AracIslem = true; Owner.ApplyToolbarVisibility(); LogEntry(Resources.StringTable.aKd(), cw && Owner.ButtonsByKey[Resources.StringTable.GetString242()].Visible, cw.ToString()); cx = new string[] {Resources.StringTable.GetString122(), Resources.StringTable.GetString124(), Resources.StringTable.GetString126(), Resources.StringTable.GetString125(), Resources.StringTable.GetString127(), Resources.StringTable.GetString135(), Resources.StringTable.GetString136(), Resources.StringTable.GetString137()}; ItemNameCheck dq = dc; System.Collections.Generic.IEnumerable<ToolStripDropDownItem> dr = System.Linq.Enumerable.OfType<ToolStripDropDownItem>(Owner.DrawToolItems);
                if (dropDownChildrenSelector == null) {
                    dropDownChildrenSelector = GetDropDownItems;
                } System.Collections.Generic.IEnumerable<ToolStripItem> ds = System.Linq.Enumerable.SelectMany(dr, dropDownChildrenSelector); if (itemNameSelector2 == null) {
                    itemNameSelector2 = GetItemName;
                } dq.ItemNames = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(ds, itemNameSelector2)); cy = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(cx, dc.IsMissing)); LogEntry(Resources.StringTable.aKE(), cy.Length == 0, cy.Length == 0 ? Resources.StringTable.GetString18() : Resources.StringTable.aKe() + string.Join(Resources.StringTable.fn(), cy)); cz = (ToolStripSplitButton)System.Linq.Enumerable.First(Owner.DrawToolItems, splitButtonFilter = HasNameCl); cz.DropDownItems[Resources.StringTable.aKF()].PerformClick(); da = Owner.chartHost2.ActiveDocument; db = da.PendingLabel; Owner.SetDrawingMode(null); LogEntry(Resources.StringTable.aKf(), db == Resources.StringTable.GetString136() && cz.ToolTipText == global::App.Translations.Translate(Resources.StringTable.acO()), db ?? Resources.StringTable.qF()); LogEntry(Resources.StringTable.aKG() + Owner.IsToolStripFlowLayout() + Resources.StringTable.GetString174(), !System.Linq.Enumerable.Any(System.Linq.Enumerable.Cast<ToolStripItem>(Owner.toolStrip.Items), placementFilter = IsVisibleOverflow) && Owner.SecondaryButtonsByKey[Resources.StringTable.fb()].Placement == ToolStripItemPlacement.Main, Resources.StringTable.aKg() + System.Linq.Enumerable.Count(System.Linq.Enumerable.Cast<ToolStripItem>(Owner.toolStrip.Items), countFilter = IsOnOverflow) + Resources.StringTable.aKH() + System.Linq.Enumerable.Sum(System.Linq.Enumerable.Where(System.Linq.Enumerable.Cast<ToolStripItem>(Owner.toolStrip.Items), toolStripItemFilterG = IsVisible), sumSelector = GetWidthWithMargin) + Resources.StringTable.aKh() + Owner.toolStrip.Width);
                return Owner;
            }
        }
    }
}
