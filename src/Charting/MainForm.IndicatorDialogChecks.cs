/*
 * Runs a sequence of scripted UI checks against the main form's active chart, its dialogs, its
 * navigation tree and its toolbars. Each step drives controls directly, often through
 * Application.DoEvents or reflected handlers, and passes a check name, a pass flag and a detail
 * string to LogEntry. Some steps also write images to OutputFolder. The steps share state through
 * MainDialog, Context, CurrentForm, FirstGauge and SecondGauge, so their order matters:
 * OpenFirstGauge must run before ClickFirstGauge, ReadListItems and CloseAndCompare;
 * CheckGaugeTexts creates the gauges used later; and SelectSettingsTab leaves CurrentForm open for
 * CloseAndVerify. Each Form-returning step returns the form it leaves in front, or Owner.
 */
using System;
using System.Windows.Forms;
namespace Charting {
    public partial class MainForm : Form {
        private sealed partial class ActionContext {
            /// <summary>
            /// Builds a NesneAyar whose Tur comes from the string table and whose Renk is
            /// DodgerBlue. It opens an ObjectSettingsForm for the active chart's instrument and
            /// keeps the dialog's first ColorPickerControl in Context for the next steps.
            /// </summary>
            public Form OpenFirstGauge () {
                // Renk holds the colour as a packed ARGB int, which is why ToArgb is used rather
                // than the Color itself.
                ZalvaRa.Terminal.NesneAyar objectSettings = new ZalvaRa.Terminal.NesneAyar {Tur = Resources.StringTable.GetString121(), Renk = System.Drawing.Color.DodgerBlue.ToArgb()};
                // Show(Owner) is modeless, so the dialog stays open after this returns and later
                // steps can keep working on it. If the dialog has no picker, FirstOrDefault leaves
                // Context null; the check then fails with the fallback detail instead of throwing.
                MainDialog = new ObjectSettingsForm(objectSettings, Owner.chartHost2.ActiveDocument.Instrument, null) {StartPosition = FormStartPosition.Manual, Location = new System.Drawing.Point(Owner.Left + 120, Owner.Top + 90)}; MainDialog.Show(Owner); Context = System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.OfType<ColorPickerControl>(FindControls(MainDialog))); LogEntry(Resources.StringTable.ajn(), Context != null && Context.Text == Resources.StringTable.vK(), Context == null ? Resources.StringTable.qF() : Context.Text);
                return MainDialog;
            }
            /// <summary>
            /// Opens Context's palette drop-down and checks for a matching button and the expected
            /// panel Tag. It then clicks the first non-button child through a reflected non-public
            /// handler and expects the picker text to change and the drop-down to close.
            /// </summary>
            public Form ClickFirstGauge () {
                // DoEvents lets the palette drop-down create and lay out its hosted control before
                // it is searched. If ShowPalette leaves dropDown null, palettePanel stays null and the
                // button check below is false.
                Context.ShowPalette(); ToolStripDropDown paletteDropDown = Context.dropDown; Application.DoEvents(); Control palettePanel = paletteDropDown == null ? null : FindControls(MainDialog).Count >= 0 ? System.Linq.Enumerable.First(System.Linq.Enumerable.OfType<ToolStripControlHost>(paletteDropDown.Items)).Control : null; bool hasMatchingButton; if (palettePanel != null) {
                    // buttonFilter is created from IsButtonWithText on the first call only and
                    // reused afterwards. The other lazily filled delegate fields below work the
                    // same way.
                    System.Collections.Generic.IEnumerable<Button> paletteButtons = System.Linq.Enumerable.OfType<Button>(palettePanel.Controls); if (buttonFilter == null) {
                        buttonFilter = IsButtonWithText;
                    }
                    // Any returns false when the panel hosts no buttons at all, so an empty
                    // palette fails the check.
                    hasMatchingButton = System.Linq.Enumerable.Any(paletteButtons, buttonFilter);
                } else {
                    hasMatchingButton = false;
                }
                // A pass needs three things: the drop-down exists, the panel's Tag read as a
                // string equals the expected value, and a matching button was found. A non-string
                // Tag becomes null under "as" and fails the comparison. The detail string is the
                // drop-down's width and height joined by a separator.
                bool buttonFound = hasMatchingButton; LogEntry(Resources.StringTable.ajO(), paletteDropDown != null && palettePanel.Tag as string == Resources.StringTable.VF() ? buttonFound : false, paletteDropDown == null ? Resources.StringTable.qF() : paletteDropDown.Width + Resources.StringTable.ajo() + paletteDropDown.Height); SaveDropDownImage(Resources.StringTable.ajP(), paletteDropDown); System.Collections.Generic.IEnumerable<Control> panelControls = System.Linq.Enumerable.Cast<Control>(palettePanel.Controls); if (controlEnabledFilter == null) {
                    // The first non-button child gets a simulated single left click at (63, 99) in
                    // its own coordinates. The handler is looked up by name as a non-public
                    // instance method, so the click depends on that method existing on the
                    // control's runtime type.
                    controlEnabledFilter = IsNotButton;
                } Control colorGrid = System.Linq.Enumerable.First(panelControls, controlEnabledFilter); System.Reflection.MethodInfo mouseHandler = colorGrid.GetType().GetMethod(Resources.StringTable.ajp(), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic); mouseHandler.Invoke(colorGrid, new object[] {new MouseEventArgs(MouseButtons.Left, 1, 63, 99, 0)}); LogEntry(Resources.StringTable.ajQ(), Context.Text == Resources.StringTable.vC() && Context.dropDown == null, Context.Text);
                return MainDialog;
            }
            /// <summary>
            /// Opens Context's search popup, types a query and checks that filtering narrows the
            /// list. It then sends Return to the text box and expects the picker to take the first
            /// remaining entry and close the popup.
            /// </summary>
            public Form ReadListItems () {
                // List entries are cast to KeyValuePair<string, int> and only their keys are
                // compared. DoEvents after setting the text lets queued updates run before the
                // list count is read again.
                Context.ShowSearchPopup(); ToolStripDropDown searchDropDown = Context.dropDown; Application.DoEvents(); Control searchPanel = System.Linq.Enumerable.First(System.Linq.Enumerable.OfType<ToolStripControlHost>(searchDropDown.Items)).Control; TextBox searchBox = System.Linq.Enumerable.First(System.Linq.Enumerable.OfType<TextBox>(searchPanel.Controls)); ListBox colorList = System.Linq.Enumerable.First(System.Linq.Enumerable.OfType<ListBox>(searchPanel.Controls)); int countBefore = colorList.Items.Count; searchBox.Text = Resources.StringTable.ajq(); Application.DoEvents(); int countAfter = colorList.Items.Count; System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, int>> listEntries = System.Linq.Enumerable.Cast<System.Collections.Generic.KeyValuePair<string, int>>(colorList.Items); if (keyToName == null) {
                    keyToName = GetPairKey;
                } string[] filteredKeys = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(listEntries, keyToName)); Action<string, bool, string> logCheck = LogEntry; string checkName = Resources.StringTable.ajR(); bool allKeysMatch; if (countBefore > 100 && countAfter > 0 && countAfter < 10) {
                    // The range test guards the key check. For example, 140 entries before and 4
                    // after goes on to test every key with ContainsIgnoreCase, while 140 and 12,
                    // or 80 and 4, fails without looking at the keys. Since countAfter must be
                    // positive, All never runs on an empty set here.
                    string[] keysToCheck = filteredKeys; if (stringFilter == null) {
                        stringFilter = ContainsIgnoreCase;
                    } allKeysMatch = System.Linq.Enumerable.All(keysToCheck, stringFilter);
                } else {
                    allKeysMatch = false;
                }
                // The detail shows the counts before and after, then the remaining keys. The final
                // check reads filteredKeys[0], so it relies on the query leaving at least one
                // entry.
                logCheck(checkName, allKeysMatch, countBefore + Resources.StringTable.KM() + countAfter + Resources.StringTable.ds() + string.Join(Resources.StringTable.fn(), filteredKeys)); SaveDropDownImage(Resources.StringTable.ajr(), searchDropDown); System.Reflection.MethodInfo keyHandler = searchBox.GetType().GetMethod(Resources.StringTable.aIS(), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic); keyHandler.Invoke(searchBox, new object[] {new KeyEventArgs(Keys.Return)}); LogEntry(Resources.StringTable.ajS(), Context.Text == filteredKeys[0] && Context.dropDown == null, Context.Text);
                return MainDialog;
            }
            /// <summary>
            /// Closes and disposes the object dialog, then compares two fresh pickers, one built
            /// with true and one with false. The same name from the string table must be accepted
            /// with a transparent SelectedArgb only by the first, and rejected by the second.
            /// </summary>
            public Form CloseAndCompare () {
                // DialogResult is set before Close so closing handlers see OK. MainDialog is set
                // to null after Dispose, so any later step that needs MainDialog has to open it
                // again first.
                _ = Context.SelectedArgb; MainDialog.DialogResult = DialogResult.OK; MainDialog.Close(); MainDialog.Dispose(); MainDialog = null; ColorPickerControl pickerWithNone = new ColorPickerControl(true); bool noneAccepted = pickerWithNone.SelectByName(Resources.StringTable.uC()); ColorPickerControl pickerWithoutNone = new ColorPickerControl(false); bool noneAcceptedWithout = pickerWithoutNone.SelectByName(Resources.StringTable.uC()); LogEntry(Resources.StringTable.ajs(), noneAccepted && ColorPickerControl.IsTransparent(pickerWithNone.SelectedArgb) && !noneAcceptedWithout, noneAccepted + Resources.StringTable.GetString318() + noneAcceptedWithout);
                return Owner;
            }
            /// <summary>
            /// Opens the chart settings form on tab index 2 and passes when its control tree
            /// contains at least 8 ColorPickerControls.
            /// </summary>
            public Form OpenOptionsPopup () {
                // The static InitialTabIndex is set only around the constructor call and put back
                // to -1 straight after. This keeps the start tab from carrying over to later
                // ChartSettingsForm instances.
                ChartSettingsForm.InitialTabIndex = 2; CurrentForm = new ChartSettingsForm(Owner.chartHost2.ActiveDocument); ChartSettingsForm.InitialTabIndex = -1; CurrentForm.StartPosition = FormStartPosition.Manual; CurrentForm.Location = new System.Drawing.Point(Owner.Left + 80, Owner.Top + 80); CurrentForm.Show(Owner); System.Collections.Generic.List<ColorPickerControl> colorPickers = System.Linq.Enumerable.ToList(System.Linq.Enumerable.OfType<ColorPickerControl>(FindControls(CurrentForm))); LogEntry(Resources.StringTable.ajT(), colorPickers.Count >= 8, colorPickers.Count.ToString());
                return CurrentForm;
            }
            /// <summary>
            /// Runs the OnComplete delegate and hands control back to the main form.
            /// </summary>
            public Form InvokeCallback () {
                OnComplete();
                return Owner;
            }
            /// <summary>
            /// Creates two catalog indicators, stores them in FirstGauge and SecondGauge, and adds
            /// them to the active chart. It then checks the hover tooltips at each gauge's point
            /// for index 10, and at a spot well away from them.
            /// </summary>
            public Form CheckGaugeTexts () {
                // The away point is 120 pixels above the first gauge when its Y is over 150, and
                // below it otherwise. For example, Y 200 gives 80 and Y 100 gives 220, which keeps
                // the point on the chart. Newlines in the tooltip text are replaced with '|' so
                // the detail stays on one line. The final move leaves the pointer on the second
                // gauge.
                ChartPanel chart = Owner.chartHost2.ActiveDocument; FirstGauge = IndicatorCatalog.CreateSettings(Resources.StringTable.tW()); SecondGauge = IndicatorCatalog.CreateSettings(Resources.StringTable.nq()); chart.AddIndicator(FirstGauge); chart.AddIndicator(SecondGauge); chart.Update(); System.Drawing.Point firstPoint = chart.GetIndicatorPoint(FirstGauge, 10); chart.SimulateMouseMove(firstPoint); string firstTooltip = chart.TooltipText(); System.Drawing.Point secondPoint = chart.GetIndicatorPoint(SecondGauge, 10); chart.SimulateMouseMove(secondPoint); string secondTooltip = chart.TooltipText(); chart.SimulateMouseMove(new System.Drawing.Point(firstPoint.X, firstPoint.Y > 150 ? firstPoint.Y - 120 : firstPoint.Y + 120)); string awayTooltip = chart.TooltipText(); LogEntry(Resources.StringTable.ajt(), firstTooltip != null && firstTooltip.StartsWith(IndicatorCatalog.BuildLabel(FirstGauge)) && firstTooltip.Split('\n').Length >= 3, (firstTooltip ?? Resources.StringTable.qF()).Replace('\n', '|')); LogEntry(Resources.StringTable.ajU(), secondTooltip != null && secondTooltip.StartsWith(IndicatorCatalog.BuildLabel(SecondGauge)), (secondTooltip ?? Resources.StringTable.qF()).Replace('\n', '|')); LogEntry(Resources.StringTable.aju(), awayTooltip == null, awayTooltip ?? Resources.StringTable.GetString18()); chart.SimulateMouseMove(secondPoint);
                return Owner;
            }
            /// <summary>
            /// Right-clicks SecondGauge and checks the first context-menu entries against its label
            /// and three translated texts, saving a picture of the menu. It then repeats the click
            /// near the top of the chart, at Y 30, where the first entry must not name the gauge.
            /// </summary>
            public Form CaptureContextMenu () {
                ChartPanel chart = Owner.chartHost2.ActiveDocument; System.Drawing.Point indicatorPoint = chart.GetIndicatorPoint(SecondGauge, 10); chart.SimulateClick(MouseButtons.Right, false, indicatorPoint); ContextMenuStrip chartMenu = chart.ContextMenuStrip; chartMenu.Show(chart, indicatorPoint); Application.DoEvents(); System.Collections.Generic.IEnumerable<ToolStripItem> firstItems = System.Linq.Enumerable.Take(System.Linq.Enumerable.Cast<ToolStripItem>(chartMenu.Items), 5); if (itemNameSelector == null) {
                    // Only the first five items are read, but the check indexes entries 0 to 3.
                    // The menu therefore needs at least four items.
                    itemNameSelector = GetItemText;
                } string[] itemTexts = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(firstItems, itemNameSelector)); LogEntry(Resources.StringTable.ajV(), itemTexts[0].StartsWith(IndicatorCatalog.BuildLabel(SecondGauge)) && itemTexts[1] == global::App.Translations.Translate(Resources.StringTable.em()) && itemTexts[2] == global::App.Translations.Translate(Resources.StringTable.eN()) && itemTexts[3] == global::App.Translations.Translate(Resources.StringTable.en()), string.Join(Resources.StringTable.jZ(), itemTexts)); using(System.Drawing.Bitmap menuImage = new System.Drawing.Bitmap(chartMenu.Width, System.Math.Min(chartMenu.Height, 260))) {
                    // The bitmap height is capped at 260 while the draw rectangle uses the full
                    // menu height, so anything lower than 260 pixels is left out of the saved
                    // image.
                    chartMenu.DrawToBitmap(menuImage, new System.Drawing.Rectangle(0, 0, chartMenu.Width, chartMenu.Height)); menuImage.Save(System.IO.Path.Combine(OutputFolder, Resources.StringTable.ajv()));
                } chartMenu.Close(); chart.SimulateClick(MouseButtons.Right, false, new System.Drawing.Point(indicatorPoint.X, 30)); chartMenu.Show(chart, new System.Drawing.Point(indicatorPoint.X, 30)); Application.DoEvents(); string awayFirstItemText = chartMenu.Items.Count > 0 ? chartMenu.Items[0].Text : Resources.StringTable.GetString18(); chartMenu.Close(); LogEntry(Resources.StringTable.ajW(), !awayFirstItemText.StartsWith(IndicatorCatalog.BuildLabel(SecondGauge)), awayFirstItemText);
                return Owner;
            }
            /// <summary>
            /// Checks that a click on FirstGauge raises the indicator settings callback with that
            /// gauge. It then opens SettingsForm for SecondGauge, expects four tabs with a
            /// translated fourth title, selects that tab and unchecks the box matched by
            /// gaugeCapture.IsTarget.
            /// </summary>
            public Form SelectSettingsTab () {
                // Selected is cleared before the click so a callback that never fires shows up as
                // the fallback detail. OnIndicatorSettings is hooked only around the single
                // SimulateClick and then reset to null.
                TabControl settingsTabs; string[] tabTitles; CheckBox targetCheckBox; GaugeCapture gaugeCapture = new GaugeCapture(); gaugeCapture.Parent = this; gaugeCapture.Chart = Owner.chartHost2.ActiveDocument; gaugeCapture.Selected = null; Owner.OnIndicatorSettings = gaugeCapture.Capture; gaugeCapture.Chart.SimulateClick(MouseButtons.Left, true, gaugeCapture.Chart.GetIndicatorPoint(FirstGauge, 10)); Owner.OnIndicatorSettings = null; LogEntry(Resources.StringTable.ajw(), gaugeCapture.Selected == FirstGauge, gaugeCapture.Selected == null ? Resources.StringTable.ajX() : IndicatorCatalog.BuildLabel(gaugeCapture.Selected)); CurrentForm = new SettingsForm(SecondGauge) {StartPosition = FormStartPosition.Manual, Location = new System.Drawing.Point(Owner.Left + 120, Owner.Top + 90)}; CurrentForm.Show(Owner); settingsTabs = System.Linq.Enumerable.First(System.Linq.Enumerable.OfType<TabControl>(FindControls(CurrentForm))); System.Collections.Generic.IEnumerable<TabPage> tabPages = System.Linq.Enumerable.Cast<TabPage>(settingsTabs.TabPages); if (tabPageNameSelector == null) {
                    tabPageNameSelector = GetTabText;
                } tabTitles = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(tabPages, tabPageNameSelector)); LogEntry(Resources.StringTable.ajx(), tabTitles.Length == 4 && tabTitles[3] == global::App.Translations.Translate(Resources.StringTable.UQ()), string.Join(Resources.StringTable.jZ(), tabTitles)); settingsTabs.SelectedIndex = 3; targetCheckBox = System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.OfType<CheckBox>(FindControls(CurrentForm)), gaugeCapture.IsTarget); if (targetCheckBox != null) {
                    // If no checkbox matches, nothing is changed here, and the effect shows up as
                    // a failure in CloseAndVerify.
                    targetCheckBox.Checked = false;
                }
                return CurrentForm;
            }
            /// <summary>
            /// Needs the SettingsForm left open by SelectSettingsTab. The legend count is read
            /// before the form is closed with OK. The check passes when SecondGauge.GizliTf
            /// contains the chart's Tf, the gauge is no longer visible, and the legend has exactly
            /// one entry fewer, for example 5 before and 4 after.
            /// </summary>
            public Form CloseAndVerify () {
                ChartPanel chart = Owner.chartHost2.ActiveDocument; int legendCountBefore = chart.LegendCount(); CurrentForm.DialogResult = DialogResult.OK; CurrentForm.Close(); CurrentForm.Dispose(); CurrentForm = null; chart.ClearIndicatorCache(); chart.Update(); LogEntry(Resources.StringTable.ajY(), SecondGauge.GizliTf != null && System.Linq.Enumerable.Contains(SecondGauge.GizliTf, chart.Settings.Tf) && !chart.IsIndicatorVisible(SecondGauge) && chart.LegendCount() == legendCountBefore - 1, Resources.StringTable.ajy() + string.Join(Resources.StringTable.fn(), SecondGauge.GizliTf ?? new string[0]) + Resources.StringTable.ajZ() + legendCountBefore + Resources.StringTable.ajz() + chart.LegendCount());
                return Owner;
            }
            /// <summary>
            /// Removes both gauges added by CheckGaugeTexts. It logs no check, and FirstGauge and
            /// SecondGauge keep their references.
            /// </summary>
            public Form ResetGauges () {
                ChartPanel chart = Owner.chartHost2.ActiveDocument; chart.RemoveIndicator(FirstGauge); chart.RemoveIndicator(SecondGauge);
                return Owner;
            }
            /// <summary>
            /// Sets NavAcik, shows the panels and expands the first root node of the navigation
            /// tree. It then splits that node's children with HasNodeName and checks the other
            /// names, catalog and cache counts, sort order, node activation and a toolbar button
            /// style.
            /// </summary>
            public Form ValidateTree () {
                // Every query below reads Nodes[0], so the navigation tree must have at least one
                // root node.
                System.Collections.Generic.List<TreeNode> matchingNodes; string[] otherNodeNames; int catalogNodeCount, cachedNodeCount; System.Collections.Generic.List<string> nodeTexts, sortedNodeTexts; int cachedFileCount; TreeNode activatedNode; ToolStripButton textButton; MessageCapture messageCapture = new MessageCapture(); messageCapture.Parent = this; Owner.settings.NavAcik = true; Owner.ApplyPanelVisibility(); Owner.Outline.NavTree.Nodes[0].Expand(); Owner.Outline.NavTree.SelectedNode = Owner.Outline.NavTree.Nodes[0]; Owner.Outline.NavTree.Nodes[0].EnsureVisible(); System.Collections.Generic.IEnumerable<TreeNode> rootChildren = System.Linq.Enumerable.Cast<TreeNode>(Owner.Outline.NavTree.Nodes[0].Nodes); if (nodeFilter == null) {
                    nodeFilter = HasNodeName;
                } matchingNodes = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(rootChildren, nodeFilter)); System.Collections.Generic.IEnumerable<TreeNode> allRootChildren = System.Linq.Enumerable.Cast<TreeNode>(Owner.Outline.NavTree.Nodes[0].Nodes); if (rootNodeFilter == null) {
                    rootNodeFilter = HasDifferentNodeName;
                } System.Collections.Generic.IEnumerable<TreeNode> otherRootNodes = System.Linq.Enumerable.Where(allRootChildren, rootNodeFilter); if (nodeNameSelector == null) {
                    nodeNameSelector = GetNodeText;
                } otherNodeNames = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(otherRootNodes, nodeNameSelector)); System.Collections.Generic.List<TreeNode> nodesForCatalogCount = matchingNodes; if (nodeCountFilter == null) {
                    // matchingNodes is a materialized list, so both count queries and the text
                    // query below reuse one snapshot of the tree rather than walking it again.
                    nodeCountFilter = TagStartsWithFirst;
                } catalogNodeCount = System.Linq.Enumerable.Count(nodesForCatalogCount, nodeCountFilter); System.Collections.Generic.List<TreeNode> nodesForCachedCount = matchingNodes; if (leafNodeFilter == null) {
                    leafNodeFilter = TagStartsWithSecond;
                } cachedNodeCount = System.Linq.Enumerable.Count(nodesForCachedCount, leafNodeFilter); System.Collections.Generic.List<TreeNode> nodesForTexts = matchingNodes; if (nodeTextSelector == null) {
                    nodeTextSelector = GetNodeTextAlt;
                } nodeTexts = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(nodesForTexts, nodeTextSelector)); System.Collections.Generic.List<string> textsToSort = nodeTexts; if (stringSelector == null) {
                    // OrderBy is stable and compares with the current UI culture, ignoring case,
                    // and SequenceEqual then checks that the tree order already matches. For
                    // example, "alpha, Beta, gamma" passes, and "Beta, alpha" fails.
                    stringSelector = Identity;
                } sortedNodeTexts = System.Linq.Enumerable.ToList(System.Linq.Enumerable.OrderBy(textsToSort, stringSelector, System.StringComparer.Create(System.Globalization.CultureInfo.CurrentUICulture, true))); LogEntry(Resources.StringTable.aKA(), otherNodeNames.Length == 5 && Owner.Outline.NavTree.Nodes[0].Nodes[0].Name != Resources.StringTable.aFu(), string.Join(Resources.StringTable.GetString333(), otherNodeNames)); LogEntry(Resources.StringTable.aKa(), catalogNodeCount == IndicatorCatalog.Catalog.Count, catalogNodeCount + Resources.StringTable.du() + IndicatorCatalog.Catalog.Count); LogEntry(Resources.StringTable.aKB(), System.Linq.Enumerable.SequenceEqual(nodeTexts, sortedNodeTexts), string.Join(Resources.StringTable.GetString333(), System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Take(nodeTexts, 6))) + Resources.StringTable.he()); cachedFileCount = System.Linq.Enumerable.Count(global::App.ResultCache.GetCachedFiles()); LogEntry(Resources.StringTable.aKb(), cachedNodeCount == cachedFileCount - System.Linq.Enumerable.Count(global::App.ResultCache.GetCachedFiles(), IsTrackedKey), cachedNodeCount + Resources.StringTable.du() + cachedFileCount); messageCapture.Message = null; Owner.OnMessage = messageCapture.Capture; System.Collections.Generic.List<TreeNode> @do = matchingNodes; if (nodeMatchFilter == null) {
                    // The cache check expects one node for each cached file that does not pass
                    // IsTrackedKey: 12 cached files with 2 tracked means 10 nodes. OnMessage is
                    // hooked only while the first node with a matching tag is activated.
                    nodeMatchFilter = HasTagValue;
                } activatedNode = System.Linq.Enumerable.First(@do, nodeMatchFilter); Owner.Outline.NavTree.SelectedNode = activatedNode; Owner.Outline.OnNodeActivated(activatedNode); Owner.OnMessage = null; LogEntry(Resources.StringTable.aKC(), messageCapture.Message == Resources.StringTable.nq(), messageCapture.Message ?? Resources.StringTable.qF()); Owner.Outline.NavTree.SelectedNode = Owner.Outline.NavTree.Nodes[0]; Owner.Outline.NavTree.Nodes[0].EnsureVisible(); System.Collections.Generic.IEnumerable<ToolStrip> dt = System.Linq.Enumerable.OfType<ToolStrip>(FindControls(Owner)); if (toolStripButtonSelector == null) {
                    // SelectMany flattens the buttons of every ToolStrip in the owner's control
                    // tree into one sequence, so the search below covers all toolbars.
                    toolStripButtonSelector = GetToolButtons;
                } System.Collections.Generic.IEnumerable<ToolStripButton> du = System.Linq.Enumerable.SelectMany(dt, toolStripButtonSelector); if (buttonItemFilter == null) {
                    // If no button matches, textButton is null and the check fails with the
                    // fallback detail.
                    buttonItemFilter = HasButtonText;
                } textButton = System.Linq.Enumerable.FirstOrDefault(du, buttonItemFilter); LogEntry(Resources.StringTable.aKc(), textButton != null && textButton.DisplayStyle == ToolStripItemDisplayStyle.ImageAndText, textButton == null ? Resources.StringTable.qF() : textButton.Text);
                return Owner;
            }
            /// <summary>
            /// Draws a menu item's drop-down to a bitmap and saves it in OutputFolder, with
            /// imageName plus a suffix from the string table as the file name.
            /// </summary>
            public void Automation (string imageName, ToolStripDropDownItem menuItem) {
                ToolStripDropDown dropDown = menuItem.DropDown;
                // Each side is clamped to at least 1 because Bitmap rejects a zero width or
                // height, as happens with a drop-down that has not been laid out.
                using(System.Drawing.Bitmap image = new System.Drawing.Bitmap(System.Math.Max(1, dropDown.Width), System.Math.Max(1, dropDown.Height))) {
                    dropDown.DrawToBitmap(image, new System.Drawing.Rectangle(0, 0, dropDown.Width, dropDown.Height)); image.Save(System.IO.Path.Combine(OutputFolder, imageName + Resources.StringTable.GetString164()));
                }
            }
            /// <summary>
            /// Checks toolbar contents and behaviour. Both named items must be in the operation
            /// items and neither in the standard ones. Turning AracIslem off must hide the right
            /// button, and the eight draw-tool names must all be present. It also checks a split
            /// button item's pending label and that no visible item overflows.
            /// </summary>
            public Form ValidateToolbar () {
                // nameCheck keeps a reference back to this context through Parent. Its ItemNames
                // list is filled further down, before IsMissing is used.
                bool operationItemsPresent, standardHasOperationItem, hiddenCorrectly; string[] expectedToolNames, missingToolNames; ToolStripSplitButton splitButton; ChartPanel chart; string pendingLabel; ItemNameCheck nameCheck = new ItemNameCheck(); nameCheck.Parent = this; System.Collections.Generic.List<ToolStripItem> operationItems = Owner.OperationToolItems;
                // hasItemFilter is cached only when it is null. The other filters in this method
                // are reassigned inline on every call.
                if (hasItemFilter == null) {
                    hasItemFilter = HasNameFirst;
                } operationItemsPresent = System.Linq.Enumerable.Any(operationItems, hasItemFilter) && System.Linq.Enumerable.Any(Owner.OperationToolItems, hasItemFilterB = HasNameSecond); standardHasOperationItem = System.Linq.Enumerable.Any(Owner.StandardToolItems, hasSecondFilter = HasEitherName); LogEntry(Resources.StringTable.aKD(), operationItemsPresent && !standardHasOperationItem, operationItemsPresent + Resources.StringTable.GetString318() + standardHasOperationItem); Owner.settings.AracIslem = false; Owner.ApplyToolbarVisibility(); hiddenCorrectly = !Owner.ButtonsByKey[Resources.StringTable.GetString242()].Visible && Owner.ButtonsByKey[Resources.StringTable.GetString252()].Visible && !Owner.AccountMenu.Checked; Owner.settings.AracIslem = true; Owner.ApplyToolbarVisibility(); LogEntry(Resources.StringTable.aKd(), hiddenCorrectly && Owner.ButtonsByKey[Resources.StringTable.GetString242()].Visible, hiddenCorrectly.ToString()); expectedToolNames = new string[] {Resources.StringTable.GetString122(), Resources.StringTable.GetString124(), Resources.StringTable.GetString126(), Resources.StringTable.GetString125(), Resources.StringTable.GetString127(), Resources.StringTable.GetString135(), Resources.StringTable.GetString136(), Resources.StringTable.GetString137()}; ItemNameCheck dq = nameCheck; System.Collections.Generic.IEnumerable<ToolStripDropDownItem> dr = System.Linq.Enumerable.OfType<ToolStripDropDownItem>(Owner.DrawToolItems);
                // AracIslem is set back to true and the visibility reapplied right after the
                // hidden state is read, so later steps see the normal toolbar.
                if (dropDownChildrenSelector == null) {
                    dropDownChildrenSelector = GetDropDownItems;
                } System.Collections.Generic.IEnumerable<ToolStripItem> ds = System.Linq.Enumerable.SelectMany(dr, dropDownChildrenSelector); if (itemNameSelector2 == null) {
                    // ToArray runs the IsMissing filter at once, which is why ItemNames must be
                    // set on nameCheck first. After the split-button click, PendingLabel is read
                    // before SetDrawingMode(null) resets the mode. The overflow detail gives the
                    // count of overflow items, the summed width plus margin of visible items, and
                    // the strip width.
                    itemNameSelector2 = GetItemName;
                } dq.ItemNames = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(ds, itemNameSelector2)); missingToolNames = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(expectedToolNames, nameCheck.IsMissing)); LogEntry(Resources.StringTable.aKE(), missingToolNames.Length == 0, missingToolNames.Length == 0 ? Resources.StringTable.GetString18() : Resources.StringTable.aKe() + string.Join(Resources.StringTable.fn(), missingToolNames)); splitButton = (ToolStripSplitButton)System.Linq.Enumerable.First(Owner.DrawToolItems, splitButtonFilter = HasNameCl); splitButton.DropDownItems[Resources.StringTable.aKF()].PerformClick(); chart = Owner.chartHost2.ActiveDocument; pendingLabel = chart.PendingLabel; Owner.SetDrawingMode(null); LogEntry(Resources.StringTable.aKf(), pendingLabel == Resources.StringTable.GetString136() && splitButton.ToolTipText == global::App.Translations.Translate(Resources.StringTable.acO()), pendingLabel ?? Resources.StringTable.qF()); LogEntry(Resources.StringTable.aKG() + Owner.IsToolStripFlowLayout() + Resources.StringTable.GetString174(), !System.Linq.Enumerable.Any(System.Linq.Enumerable.Cast<ToolStripItem>(Owner.toolStrip.Items), placementFilter = IsVisibleOverflow) && Owner.SecondaryButtonsByKey[Resources.StringTable.fb()].Placement == ToolStripItemPlacement.Main, Resources.StringTable.aKg() + System.Linq.Enumerable.Count(System.Linq.Enumerable.Cast<ToolStripItem>(Owner.toolStrip.Items), countFilter = IsOnOverflow) + Resources.StringTable.aKH() + System.Linq.Enumerable.Sum(System.Linq.Enumerable.Where(System.Linq.Enumerable.Cast<ToolStripItem>(Owner.toolStrip.Items), toolStripItemFilterG = IsVisible), sumSelector = GetWidthWithMargin) + Resources.StringTable.aKh() + Owner.toolStrip.Width);
                return Owner;
            }
        }
    }
}
