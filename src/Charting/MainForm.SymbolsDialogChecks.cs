/*
 * Steps of a timed UI self-test, each returning the form to screenshot or null. OnStepTimerTick
 * runs one MenuEntries delegate per tick, saves a screenshot of the form returned by the previous
 * step, and when the list ends writes LogBuilder to a file and closes Owner. The steps check chart
 * objects and global values, load an expert script, exercise the symbol selection dialog's tree
 * and hide/show buttons, and check the symbol list's context menu. RunTreeValidation creates
 * Window and copies GizliSemboller into Names; the later dialog steps read Window, and
 * ValidateContextMenu puts Names back into the settings.
 */
using App;
using ZalvaRa.Ea;
using ZalvaRa.Terminal;
using Resources;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Charting
{
    public partial class MainForm : Form
    {
        private sealed partial class ModalDialogHandler
        {
            /// <summary>
            /// The result goes through ReportCheck; the null return means OnStepTimerTick's Dialog
            /// != null test skips the screenshot after this step.
            /// </summary>
            public Form RunChecks()
            {
                // A missing global value reads as NaN. NaN compares false with everything, so the
                // == 11 and >= 1 checks below fail instead of throwing. If Objects is null, all three
                // objects are null and their checks fail.
                Func<string, double> getGlobal = (s) => { double dd; return GlobalDegiskenler.TryGet(s, out dd) ? dd : double.NaN; }; PNesne[] chartObjects = CurrentChart.Objects; PNesne textObject = chartObjects?.FirstOrDefault((p) => p.Ad == StringTable.asd()); PNesne stateObject = chartObjects?.FirstOrDefault((p) => p.Ad == StringTable.aSJ()); PNesne secondTextObject = chartObjects?.FirstOrDefault((p) => p.Ad == StringTable.aSK());
                // Fails when the object is missing or when its integer property 1018 is not 1.
                ReportCheck(StringTable.aSN(), stateObject != null && stateObject.Int(1018, 0L) == 1, StringTable.GetString18());
                // Both text objects must exist and hold the expected property 1003 values; the
                // detail shows the first object's value, or the default string when it is missing.
                ReportCheck(StringTable.aSn(), secondTextObject != null && secondTextObject.Str(1003, StringTable.GetString18()) == StringTable.aSm() && textObject != null && textObject.Str(1003, StringTable.GetString18()) == StringTable.aSO(), textObject == null ? StringTable.GetString18() : textObject.Str(1003, StringTable.GetString18()));
                ReportCheck(StringTable.aSo(), getGlobal(StringTable.aqj()) == 11D, getGlobal(StringTable.aqj()).ToString(Culture)); ReportCheck(StringTable.aSP(), getGlobal(StringTable.aqm()) >= 1D, getGlobal(StringTable.aqm()).ToString(Culture));
                // Both globals must be at least 1; the detail joins the two values with a
                // separator.
                ReportCheck(StringTable.aSp(), getGlobal(StringTable.aqN()) >= 1D && getGlobal(StringTable.aqK()) >= 1D, getGlobal(StringTable.aqN()) + StringTable.du() + getGlobal(StringTable.aqK()));
                // After the hover index is reset and StopExpert is called twice, the chart must
                // have no objects left, either a null array or an empty one.
                CurrentChart.SetHoverIndex(-1); Owner.StopExpert(CurrentChart, 1); Owner.StopExpert(CurrentChart, 1); ReportCheck(StringTable.aSQ(), CurrentChart.Objects == null || CurrentChart.Objects.Length == 0, StringTable.GetString18());
                return null;
            }

            public Form OpenScenarioFile()
            {
                // Loading happens after the navigation tree's context menu is closed and every
                // root node is expanded.
                Owner.Outline.NavTree.ContextMenuStrip.Close(); foreach (TreeNode rootNode in Owner.Outline.NavTree.Nodes) rootNode.Expand(); ScriptRecord expertScript = Owner.LoadExpertFile(StringTable.aRl(), true, false);
                // Only a non-null script is stored in Settings.Uzman and activated; a failed load
                // leaves the chart unchanged.
                if (expertScript != null) { CurrentChart.Settings.Uzman = new UzmanAyar { Dosya = StringTable.aRl() }; Owner.ActivateExpert(CurrentChart, expertScript); }
                return null;
            }

            public Form RefreshView()
            {
                // Update repaints right away after Invalidate, so the Owner returned here is
                // already redrawn when the next tick captures it.
                CurrentChart.Invalidate(); CurrentChart.Update(); return Owner;
            }

            /// <summary>
            /// Looks only at buttons directly inside panels that sit directly on Window, matched
            /// against the translated text; returns null when none match.
            /// </summary>
            public Button FindButtonByText(string textKey) { return Window.Controls.OfType<Panel>().SelectMany((p) => p.Controls.OfType<Button>()).FirstOrDefault((b) => b.Text == Translations.Translate(textKey)); }

            /// <summary>
            /// First throws when Window has no TreeView; inside a step the step handler logs that
            /// exception.
            /// </summary>
            public TreeView GetTreeView() { return Window.Controls.OfType<TreeView>().First(); }

            public Form RunTreeValidation()
            {
                // Names is a separate copy of the hidden list taken before the dialog changes it,
                // so later steps can compare counts and ValidateContextMenu can restore it.
                Names = new List<string>(Owner.settings.GizliSemboller); Window = Owner.BuildSelectionDialog(); Window.Show(Owner);
                // Per group, a child list passes when no known symbol follows an unknown one.
                // Example: known flags [T,T,F,F] pass; [T,F,T] fail, because the first false is at
                // index 1 and a true follows at index 2.
                TreeView symbolTree = GetTreeView(); List<string> groupNames = symbolTree.Nodes.Cast<TreeNode>().Select((n) => n.Text).ToList(); bool knownSymbolsFirst = symbolTree.Nodes.Cast<TreeNode>().All((n) => { List<bool> known = n.Nodes.Cast<TreeNode>().Select((c) => MainForm.IsKnownIndexSymbol((Instrument)c.Tag)).ToList(); int first = known.IndexOf(false); return first < 0 || !known.Skip(first).Contains(true); });
                // Needs at least one group, no group name ending in either suffix, and the
                // ordering above; the detail lists at most 8 group names.
                ReportCheck(StringTable.aSq(), groupNames.Count > 0 && !groupNames.Any((s) => s.EndsWith(StringTable.asE()) || s.EndsWith(StringTable.ase())) && knownSymbolsFirst, string.Join(StringTable.jZ(), groupNames.Take(8).ToArray()));
                TreeNode matchedNode = null;
                // The loop has no break, so when several nodes match, the last one is kept.
                foreach (TreeNode groupNode in symbolTree.Nodes) foreach (TreeNode symbolNode in groupNode.Nodes) { if (((Instrument)symbolNode.Tag).Name == StringTable.fQ()) matchedNode = symbolNode; }
                // && binds tighter than ||, so the check passes when nothing matches, or when the
                // match's index is below 7 and its text contains the marker.
                ReportCheck(StringTable.aSR(), matchedNode == null || matchedNode.Index < 7 && matchedNode.Text.Contains(StringTable.aSr()), matchedNode == null ? StringTable.aSS() : matchedNode.Parent.Text + StringTable.GV() + matchedNode.Index + StringTable.du() + matchedNode.Text);
                // PerformLayout runs after the four buttons are found so that the bounds read by
                // the next check are up to date.
                ReportCheck(StringTable.aSs(), FindButtonByText(StringTable.Il()) != null && FindButtonByText(StringTable.HW()) != null && FindButtonByText(StringTable.HV()) != null && FindButtonByText(StringTable.GetString12()) != null, StringTable.GetString18()); Window.PerformLayout();
                // The button must be visible and lie wholly inside its parent's client area; the
                // detail shows its bounds and the parent's client size.
                Button layoutButton = FindButtonByText(StringTable.GetString12()); ReportCheck(StringTable.aST(), layoutButton != null && layoutButton.Visible && layoutButton.Parent.ClientRectangle.Contains(layoutButton.Bounds), layoutButton == null ? StringTable.GetString18() : layoutButton.Bounds + StringTable.du() + layoutButton.Parent.ClientSize);
                // Logs each group with at most its first 12 symbol names, and returns Window so
                // the dialog is captured.
                LogBuilder.AppendLine(StringTable.aSt() + string.Join(StringTable.IL(), symbolTree.Nodes.Cast<TreeNode>().Select((n) => n.Text + StringTable.ds() + string.Join(StringTable.fn(), n.Nodes.Cast<TreeNode>().Take(12).Select((c) => ((Instrument)c.Tag).Name).ToArray())).ToArray())); return Window;
            }

            public Form UnhideFirstSymbol()
            {
                // The null test keeps the first node whose DefaultName is not yet hidden, even
                // though the loops go on over every node.
                TreeView symbolTree = GetTreeView(); TreeNode firstVisibleNode = null; foreach (TreeNode groupNode in symbolTree.Nodes) foreach (TreeNode symbolNode in groupNode.Nodes) if (firstVisibleNode == null && !Owner.settings.GizliSemboller.Contains(((Instrument)symbolNode.Tag).DefaultName)) firstVisibleNode = symbolNode;
                if (firstVisibleNode == null) { ReportCheck(StringTable.aSU(), false, StringTable.qF()); return Window; }
                // With a visible symbol selected, the Il button must be disabled and the HW button
                // enabled before HW is clicked.
                Instrument instrument = (Instrument)firstVisibleNode.Tag; symbolTree.SelectedNode = firstVisibleNode; ReportCheck(StringTable.aSu(), !FindButtonByText(StringTable.Il()).Enabled && FindButtonByText(StringTable.HW()).Enabled, StringTable.GetString18()); FindButtonByText(StringTable.HW()).PerformClick();
                // The count test assumes the hidden list still equals Names, so hiding one symbol
                // makes it Names.Count + 1.
                ReportCheck(StringTable.aSV(), Owner.settings.GizliSemboller.Contains(instrument.DefaultName) && !Owner.ListItemsByKey.ContainsKey(instrument.DefaultName) && Owner.settings.GizliSemboller.Count == Names.Count + 1 && firstVisibleNode.ImageKey == StringTable.Ik(), instrument.Name + StringTable.aSv() + Names.Count + StringTable.ajz() + Owner.settings.GizliSemboller.Count);
                // Clicking Il must undo the hide: the symbol leaves the hidden list, returns to
                // ListItemsByKey and gets the IK image key.
                FindButtonByText(StringTable.Il()).PerformClick(); ReportCheck(StringTable.aSW(), !Owner.settings.GizliSemboller.Contains(instrument.DefaultName) && Owner.ListItemsByKey.ContainsKey(instrument.DefaultName) && firstVisibleNode.ImageKey == StringTable.IK(), instrument.Name);
                return Window;
            }

            public Form CheckSymbolChildren()
            {
                // Only a group with at least two children is used, so the group-wide hide and show
                // test covers more than one symbol.
                TreeView symbolTree = GetTreeView(); TreeNode groupNode = symbolTree.Nodes.Cast<TreeNode>().FirstOrDefault((n) => n.Nodes.Count >= 2);
                if (groupNode == null) { ReportCheck(StringTable.aSw(), false, StringTable.qF()); return Window; }
                symbolTree.SelectedNode = groupNode; List<string> childSymbols = groupNode.Nodes.Cast<TreeNode>().Select((n) => ((Instrument)n.Tag).DefaultName).ToList(); FindButtonByText(StringTable.HW()).PerformClick();
                // allHidden is read before Il is clicked, because that click is expected to make
                // every child visible again.
                bool allHidden = childSymbols.All(IsHiddenSymbol); FindButtonByText(StringTable.Il()).PerformClick(); bool allVisible = childSymbols.All(IsVisibleSymbol);
                // !allHidden ? false : allVisible is the same as allHidden && allVisible.
                ReportCheck(StringTable.aSX(), !allHidden ? false : allVisible, groupNode.Text + StringTable.GetString172() + childSymbols.Count + StringTable.GetString174()); TreeNode firstChild = groupNode.Nodes[0]; string firstSymbolName = ((Instrument)firstChild.Tag).DefaultName; symbolTree.SelectedNode = firstChild;
                // If the method name is not found, keyHandler is null and Invoke throws, which the step
                // handler logs.
                MethodInfo keyHandler = typeof(Control).GetMethod(StringTable.aIS(), BindingFlags.Instance | BindingFlags.NonPublic);
                // Calls a non-public Control method twice with the Return key: the first call must
                // hide firstSymbolName, and the second must show it again.
                keyHandler.Invoke(symbolTree, new object[] { new KeyEventArgs(Keys.Return) }); bool hiddenAfterReturn = Owner.settings.GizliSemboller.Contains(firstSymbolName);
                keyHandler.Invoke(symbolTree, new object[] { new KeyEventArgs(Keys.Return) }); ReportCheck(StringTable.aSx(), hiddenAfterReturn && !Owner.settings.GizliSemboller.Contains(firstSymbolName), StringTable.GetString18());
                symbolTree.SelectedNode = firstChild; return Window;
            }

            public Form ValidateContextMenu()
            {
                DialogWatcher dialogWatcher = new DialogWatcher(); dialogWatcher.Owner = this;
                // Window is disposed and nulled, and Names itself is assigned back and saved,
                // which undoes the hide and show steps before the list is rebuilt.
                Window.Close(); Window.Dispose(); Window = null; Owner.settings.GizliSemboller = Names; Owner.settings.Save(); Owner.RebuildSymbolList(); Owner.PrimaryPane.SelectedItems.Clear(); Owner.PrimaryPane.Focus();
                // Example: with a pane 300 pixels tall the menu opens at (40, 280); with a pane 50
                // pixels tall, Math.Max keeps it at (40, 40).
                dialogWatcher.Menu = Owner.PrimaryPane.ContextMenuStrip; dialogWatcher.Menu.Show(Owner.PrimaryPane, new Point(40, Math.Max(40, Owner.PrimaryPane.ClientSize.Height - 20)));
                dialogWatcher.MenuFinder = dialogWatcher.FindMenuItem;
                // With nothing selected, the check passes only when both lists are empty, that is,
                // when no name is caught by either predicate.
                List<string> notEnabledItems = new[] { StringTable.GetString221(), StringTable.GetString214(), StringTable.hC(), StringTable.HY(), StringTable.hB(), StringTable.hb(), StringTable.Hw(), StringTable.HX() }.Where(dialogWatcher.IsMenuItemMissingOrDisabled).ToList();
                List<string> notDisabledItems = new[] { StringTable.HU(), StringTable.HV(), StringTable.HW() }.Where(dialogWatcher.IsMenuItemMissingOrEnabled).ToList();
                ReportCheck(StringTable.aSY(), notEnabledItems.Count == 0 && notDisabledItems.Count == 0, StringTable.aSy() + string.Join(StringTable.fn(), notEnabledItems.ToArray()) + StringTable.aSZ() + string.Join(StringTable.fn(), notDisabledItems.ToArray()));
                dialogWatcher.Menu.Close();
                // The menu items are built again and searched by translated text, and one of them
                // must have the translated submenu entry.
                ToolStripMenuItem parentMenuItem = Owner.BuildMenuItems().OfType<ToolStripMenuItem>().FirstOrDefault((m) => m.Text == Translations.Translate(StringTable.gK()));
                ReportCheck(StringTable.aSz(), parentMenuItem != null && parentMenuItem.DropDownItems.OfType<ToolStripMenuItem>().Any((m) => m.Text == Translations.Translate(StringTable.gL())), StringTable.GetString18());
                // This WinForms timer ticks on the UI thread, so OnTimerTick can only run while
                // PromptRowLimit pumps messages or after it returns.
                dialogWatcher.CheckTimer = new System.Windows.Forms.Timer { Interval = 900 }; dialogWatcher.CheckTimer.Tick += dialogWatcher.OnTimerTick; dialogWatcher.CheckTimer.Start();
                int rowLimit = Owner.PromptRowLimit(); ReportCheck(StringTable.asA(), rowLimit == 73, rowLimit.ToString());
                return Owner;
            }

            public Form ClearTempFiles()
            {
                // Builds 13 paths in DataFolder and 1 in CacheFolder, after stopping any running
                // expert and applying an empty file list.
                if (CurrentChart != null) Owner.StopExpert(CurrentChart, 1); ApplyFiles(new string[0]); string[] tempFiles = { Path.Combine(DataFolder, StringTable.apN()), Path.Combine(DataFolder, StringTable.apn()), Path.Combine(DataFolder, StringTable.aqc()), Path.Combine(DataFolder, StringTable.aQT()), Path.Combine(DataFolder, StringTable.aQm()), Path.Combine(DataFolder, StringTable.aQj()), Path.Combine(DataFolder, StringTable.aQk()), Path.Combine(DataFolder, StringTable.aQi()), Path.Combine(DataFolder, StringTable.aQc()), Path.Combine(DataFolder, StringTable.apZ()), Path.Combine(DataFolder, StringTable.apU()), Path.Combine(DataFolder, StringTable.apo()), Path.Combine(DataFolder, StringTable.app()), Path.Combine(CacheFolder, StringTable.aqd()) };
                // File.Delete does not throw for a missing file; any other error is swallowed, so
                // one locked file does not stop the others from being deleted.
                foreach (string filePath in tempFiles) { try { File.Delete(filePath); } catch { } } return null;
            }

            public void OnStepTimerTick(object sender, EventArgs e)
            {
                // While Counter is negative no step has run yet, so nothing is captured; otherwise
                // the name is the 1-based step number plus the step's key.
                if (Counter >= 0 && Dialog != null) { string cw = Path.Combine(BaseTitle, (Counter + 1).ToString(StringTable.jo()) + StringTable.GetString239() + MenuEntries[Counter].Key + StringTable.GetString164()); if (MenuEntries[Counter].Key.StartsWith(StringTable.asa())) Owner.SaveFormScreenshot(Dialog, cw); else Program.SaveFormScreenshot(Dialog, cw); }
                // After the last step the timer stops, the log is written (a failed write is
                // ignored) and Owner is closed.
                Counter++; if (Counter >= MenuEntries.Count) { RefreshTimer.Stop(); try { File.WriteAllText(Path.Combine(BaseTitle, StringTable.asB()), LogBuilder.ToString()); } catch { } Owner.Close(); return; }
                // A throwing step is logged with its key and Dialog is set to null, so the next
                // tick takes no screenshot. Three keys get 5000 ms before the next tick and all
                // others 2500 ms.
                try { Dialog = MenuEntries[Counter].Value(); } catch (Exception cw) { LogBuilder.AppendLine(StringTable.ahZ() + MenuEntries[Counter].Key + StringTable.ds() + cw); Dialog = null; } RefreshTimer.Interval = MenuEntries[Counter].Key == StringTable.@if() || MenuEntries[Counter].Key == StringTable.iJ() || MenuEntries[Counter].Key == StringTable.iH() ? 5000 : 2500;
            }

            private bool IsHiddenSymbol(string symbolName) { return Owner.settings.GizliSemboller.Contains(symbolName); }

            /// <summary>
            /// Visible means both absent from GizliSemboller and present in ListItemsByKey, so a
            /// symbol that is only unhidden in the settings does not count.
            /// </summary>
            private bool IsVisibleSymbol(string symbolName) { return !Owner.settings.GizliSemboller.Contains(symbolName) && Owner.ListItemsByKey.ContainsKey(symbolName); }

            private sealed partial class DialogWatcher
            {
                public ModalDialogHandler Owner;
                public ContextMenuStrip Menu;
                public Func<string, ToolStripMenuItem> MenuFinder;
                public System.Windows.Forms.Timer CheckTimer;
                /// <summary>
                /// Static, so every DialogWatcher instance shares one value.
                /// </summary>
                private static Func<Form, bool> targetDialogFilter;

                public ToolStripMenuItem FindMenuItem(string menuText)
                {
                    MenuItemMatcher matcher = new MenuItemMatcher { Parent = this, Host = Owner, MenuText = menuText };
                    // Only top-level ToolStripMenuItems of Menu are searched, so Menu must be set
                    // first; returns null when no item matches.
                    return Menu.Items.OfType<ToolStripMenuItem>().FirstOrDefault(matcher.MatchesMenuText);
                }
            }
        }
    }
}
