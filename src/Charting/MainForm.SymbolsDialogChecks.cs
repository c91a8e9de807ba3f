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
            /// Returning null sets Dialog to null, so OnStepTimerTick takes no screenshot for this
            /// step. The same holds for every step that returns null.
            /// </summary>
            public Form RunChecks()
            {
                // A missing global value reads as NaN. NaN compares false with everything, so the
                // == 11 and >= 1 checks below fail instead of throwing. If Objects is null, all three
                // objects are null and their checks fail.
                Func<string, double> cu = (s) => { double dd; return GlobalDegiskenler.TryGet(s, out dd) ? dd : double.NaN; }; PNesne[] cv = CurrentChart.Objects; PNesne cw = cv?.FirstOrDefault((p) => p.Ad == StringTable.asd()); PNesne cx = cv?.FirstOrDefault((p) => p.Ad == StringTable.aSJ()); PNesne cy = cv?.FirstOrDefault((p) => p.Ad == StringTable.aSK());
                ReportCheck(StringTable.aSN(), cx != null && cx.Int(1018, 0L) == 1, StringTable.GetString18());
                ReportCheck(StringTable.aSn(), cy != null && cy.Str(1003, StringTable.GetString18()) == StringTable.aSm() && cw != null && cw.Str(1003, StringTable.GetString18()) == StringTable.aSO(), cw == null ? StringTable.GetString18() : cw.Str(1003, StringTable.GetString18()));
                ReportCheck(StringTable.aSo(), cu(StringTable.aqj()) == 11D, cu(StringTable.aqj()).ToString(Culture)); ReportCheck(StringTable.aSP(), cu(StringTable.aqm()) >= 1D, cu(StringTable.aqm()).ToString(Culture));
                ReportCheck(StringTable.aSp(), cu(StringTable.aqN()) >= 1D && cu(StringTable.aqK()) >= 1D, cu(StringTable.aqN()) + StringTable.du() + cu(StringTable.aqK()));
                // After StopExpert, eqt must be empty. A null array counts as empty.
                CurrentChart.SetHoverIndex(-1); Owner.StopExpert(CurrentChart, 1); Owner.StopExpert(CurrentChart, 1); ReportCheck(StringTable.aSQ(), CurrentChart.Objects == null || CurrentChart.Objects.Length == 0, StringTable.GetString18());
                return null;
            }

            public Form OpenScenarioFile()
            {
                // Only the top-level nodes are expanded. If loading returns null, no expert is
                // activated and the step still returns null.
                Owner.Outline.NavTree.ContextMenuStrip.Close(); foreach (TreeNode cu in Owner.Outline.NavTree.Nodes) cu.Expand(); ScriptRecord cv = Owner.LoadExpertFile(StringTable.aRl(), true, false);
                if (cv != null) { CurrentChart.Settings.Uzman = new UzmanAyar { Dosya = StringTable.aRl() }; Owner.ActivateExpert(CurrentChart, cv); }
                return null;
            }

            public Form RefreshView()
            {
                // Update paints at once after Invalidate, so the next tick's screenshot shows the
                // current chart. Returning Owner makes the main form the captured form.
                CurrentChart.Invalidate(); CurrentChart.Update(); return Owner;
            }

            /// <summary>
            /// Callers pass the untranslated key. Only buttons directly inside a Panel are
            /// searched, and the result is null if none matches.
            /// </summary>
            public Button FindButtonByText(string cu) { return Window.Controls.OfType<Panel>().SelectMany((p) => p.Controls.OfType<Button>()).FirstOrDefault((b) => b.Text == Translations.Translate(cu)); }

            /// <summary>
            /// First throws if the window holds no TreeView.
            /// </summary>
            public TreeView GetTreeView() { return Window.Controls.OfType<TreeView>().First(); }

            public Form RunTreeValidation()
            {
                // Names is a copy of the hidden list taken before any change. Later steps compare
                // counts against it, and ValidateContextMenu restores it.
                Names = new List<string>(Owner.settings.GizliSemboller); Window = Owner.BuildSelectionDialog(); Window.Show(Owner);
                // In each group, known index symbols must all come before the others. For example,
                // [known, known, other] passes and [known, other, known] fails. An empty group
                // passes because IndexOf returns -1.
                TreeView cu = GetTreeView(); List<string> cv = cu.Nodes.Cast<TreeNode>().Select((n) => n.Text).ToList(); bool cw = cu.Nodes.Cast<TreeNode>().All((n) => { List<bool> known = n.Nodes.Cast<TreeNode>().Select((c) => MainForm.IsKnownIndexSymbol((Instrument)c.Tag)).ToList(); int first = known.IndexOf(false); return first < 0 || !known.Skip(first).Contains(true); });
                ReportCheck(StringTable.aSq(), cv.Count > 0 && !cv.Any((s) => s.EndsWith(StringTable.asE()) || s.EndsWith(StringTable.ase())) && cw, string.Join(StringTable.jZ(), cv.Take(8).ToArray()));
                TreeNode cx = null;
                // The loop does not break, so the last matching child wins.
                foreach (TreeNode cy in cu.Nodes) foreach (TreeNode cz in cy.Nodes) { if (((Instrument)cz.Tag).Name == StringTable.fQ()) cx = cz; }
                // && binds tighter than ||. An absent symbol passes; otherwise it must be at index
                // 0–6 and contain the marker text.
                ReportCheck(StringTable.aSR(), cx == null || cx.Index < 7 && cx.Text.Contains(StringTable.aSr()), cx == null ? StringTable.aSS() : cx.Parent.Text + StringTable.GV() + cx.Index + StringTable.du() + cx.Text);
                ReportCheck(StringTable.aSs(), FindButtonByText(StringTable.Il()) != null && FindButtonByText(StringTable.HW()) != null && FindButtonByText(StringTable.HV()) != null && FindButtonByText(StringTable.GetString12()) != null, StringTable.GetString18()); Window.PerformLayout();
                // PerformLayout runs first so that Bounds are current. The button must lie fully
                // inside its parent's client area.
                Button da = FindButtonByText(StringTable.GetString12()); ReportCheck(StringTable.aST(), da != null && da.Visible && da.Parent.ClientRectangle.Contains(da.Bounds), da == null ? StringTable.GetString18() : da.Bounds + StringTable.du() + da.Parent.ClientSize);
                LogBuilder.AppendLine(StringTable.aSt() + string.Join(StringTable.IL(), cu.Nodes.Cast<TreeNode>().Select((n) => n.Text + StringTable.ds() + string.Join(StringTable.fn(), n.Nodes.Cast<TreeNode>().Take(12).Select((c) => ((Instrument)c.Tag).Name).ToArray())).ToArray())); return Window;
            }

            public Form UnhideFirstSymbol()
            {
                // Only the first non-hidden child, in tree order, is kept.
                TreeView cu = GetTreeView(); TreeNode cv = null; foreach (TreeNode cw in cu.Nodes) foreach (TreeNode cx in cw.Nodes) if (cv == null && !Owner.settings.GizliSemboller.Contains(((Instrument)cx.Tag).DefaultName)) cv = cx;
                // With no candidate, the check is recorded as failed and the window is still
                // returned for the screenshot.
                if (cv == null) { ReportCheck(StringTable.aSU(), false, StringTable.qF()); return Window; }
                // A missing button throws here. OnStepTimerTick logs the exception as that step's
                // failure.
                Instrument cy = (Instrument)cv.Tag; cu.SelectedNode = cv; ReportCheck(StringTable.aSu(), !FindButtonByText(StringTable.Il()).Enabled && FindButtonByText(StringTable.HW()).Enabled, StringTable.GetString18()); FindButtonByText(StringTable.HW()).PerformClick();
                // The hidden count must be exactly one more than the snapshot in Names.
                ReportCheck(StringTable.aSV(), Owner.settings.GizliSemboller.Contains(cy.DefaultName) && !Owner.ListItemsByKey.ContainsKey(cy.DefaultName) && Owner.settings.GizliSemboller.Count == Names.Count + 1 && cv.ImageKey == StringTable.Ik(), cy.Name + StringTable.aSv() + Names.Count + StringTable.ajz() + Owner.settings.GizliSemboller.Count);
                // The second click must undo the first, both in the list and in the node's image.
                FindButtonByText(StringTable.Il()).PerformClick(); ReportCheck(StringTable.aSW(), !Owner.settings.GizliSemboller.Contains(cy.DefaultName) && Owner.ListItemsByKey.ContainsKey(cy.DefaultName) && cv.ImageKey == StringTable.IK(), cy.Name);
                return Window;
            }

            public Form CheckSymbolChildren()
            {
                TreeView cu = GetTreeView(); TreeNode cv = cu.Nodes.Cast<TreeNode>().FirstOrDefault((n) => n.Nodes.Count >= 2);
                if (cv == null) { ReportCheck(StringTable.aSw(), false, StringTable.qF()); return Window; }
                cu.SelectedNode = cv; List<string> cw = cv.Nodes.Cast<TreeNode>().Select((n) => ((Instrument)n.Tag).DefaultName).ToList(); FindButtonByText(StringTable.HW()).PerformClick();
                bool cx = cw.All(IsHiddenSymbol); FindButtonByText(StringTable.Il()).PerformClick(); bool cy = cw.All(IsVisibleSymbol);
                ReportCheck(StringTable.aSX(), !cx ? false : cy, cv.Text + StringTable.GetString172() + cw.Count + StringTable.GetString174()); TreeNode cz = cv.Nodes[0]; string da = ((Instrument)cz.Tag).DefaultName; cu.SelectedNode = cz;
                // If the method name is not found, db is null and Invoke throws, which the step
                // handler logs.
                MethodInfo db = typeof(Control).GetMethod(StringTable.aIS(), BindingFlags.Instance | BindingFlags.NonPublic);
                db.Invoke(cu, new object[] { new KeyEventArgs(Keys.Return) }); bool dc = Owner.settings.GizliSemboller.Contains(da);
                // Two Return presses must toggle the state: the first hides the symbol, the second
                // restores it.
                db.Invoke(cu, new object[] { new KeyEventArgs(Keys.Return) }); ReportCheck(StringTable.aSx(), dc && !Owner.settings.GizliSemboller.Contains(da), StringTable.GetString18());
                cu.SelectedNode = cz; return Window;
            }

            public Form ValidateContextMenu()
            {
                DialogWatcher cz = new DialogWatcher(); cz.Owner = this;
                // The dialog closes before the snapshot is restored. The selection is cleared so
                // the menu below is checked with nothing selected.
                Window.Close(); Window.Dispose(); Window = null; Owner.settings.GizliSemboller = Names; Owner.settings.Save(); Owner.RebuildSymbolList(); Owner.PrimaryPane.SelectedItems.Clear(); Owner.PrimaryPane.Focus();
                // y is clamped to at least 40. For example, height 300 gives 280 and height 50
                // gives 40.
                cz.Menu = Owner.PrimaryPane.ContextMenuStrip; cz.Menu.Show(Owner.PrimaryPane, new Point(40, Math.Max(40, Owner.PrimaryPane.ClientSize.Height - 20)));
                cz.MenuFinder = cz.FindMenuItem;
                // Each list collects failing entries, and the check passes only when both are
                // empty.
                List<string> cu = new[] { StringTable.GetString221(), StringTable.GetString214(), StringTable.hC(), StringTable.HY(), StringTable.hB(), StringTable.hb(), StringTable.Hw(), StringTable.HX() }.Where(cz.IsMenuItemMissingOrDisabled).ToList();
                List<string> cv = new[] { StringTable.HU(), StringTable.HV(), StringTable.HW() }.Where(cz.IsMenuItemMissingOrEnabled).ToList();
                ReportCheck(StringTable.aSY(), cu.Count == 0 && cv.Count == 0, StringTable.aSy() + string.Join(StringTable.fn(), cu.ToArray()) + StringTable.aSZ() + string.Join(StringTable.fn(), cv.ToArray()));
                cz.Menu.Close();
                ToolStripMenuItem cw = Owner.BuildMenuItems().OfType<ToolStripMenuItem>().FirstOrDefault((m) => m.Text == Translations.Translate(StringTable.gK()));
                ReportCheck(StringTable.aSz(), cw != null && cw.DropDownItems.OfType<ToolStripMenuItem>().Any((m) => m.Text == Translations.Translate(StringTable.gL())), StringTable.GetString18());
                // WinForms timer ticks still fire inside a modal message loop, so this timer runs
                // while PromptRowLimit is in progress.
                cz.CheckTimer = new System.Windows.Forms.Timer { Interval = 900 }; cz.CheckTimer.Tick += cz.OnTimerTick; cz.CheckTimer.Start();
                int cx = Owner.PromptRowLimit(); ReportCheck(StringTable.asA(), cx == 73, cx.ToString());
                return Owner;
            }

            public Form ClearTempFiles()
            {
                // File.Delete does not throw for a missing file, and any other failure is
                // swallowed below.
                if (CurrentChart != null) Owner.StopExpert(CurrentChart, 1); ApplyFiles(new string[0]); string[] cu = { Path.Combine(DataFolder, StringTable.apN()), Path.Combine(DataFolder, StringTable.apn()), Path.Combine(DataFolder, StringTable.aqc()), Path.Combine(DataFolder, StringTable.aQT()), Path.Combine(DataFolder, StringTable.aQm()), Path.Combine(DataFolder, StringTable.aQj()), Path.Combine(DataFolder, StringTable.aQk()), Path.Combine(DataFolder, StringTable.aQi()), Path.Combine(DataFolder, StringTable.aQc()), Path.Combine(DataFolder, StringTable.apZ()), Path.Combine(DataFolder, StringTable.apU()), Path.Combine(DataFolder, StringTable.apo()), Path.Combine(DataFolder, StringTable.app()), Path.Combine(CacheFolder, StringTable.aqd()) };
                foreach (string cv in cu) { try { File.Delete(cv); } catch { } } return null;
            }

            public void OnStepTimerTick(object cu, EventArgs cv)
            {
                // This captures the form returned by the previous step, numbered Counter+1. A
                // negative Counter or a null Dialog skips the capture.
                if (Counter >= 0 && Dialog != null) { string cw = Path.Combine(BaseTitle, (Counter + 1).ToString(StringTable.jo()) + StringTable.GetString239() + MenuEntries[Counter].Key + StringTable.GetString164()); if (MenuEntries[Counter].Key.StartsWith(StringTable.asa())) Owner.SaveFormScreenshot(Dialog, cw); else Program.SaveFormScreenshot(Dialog, cw); }
                // After the last entry, the log is written (write errors ignored) and the
                // application closes.
                Counter++; if (Counter >= MenuEntries.Count) { RefreshTimer.Stop(); try { File.WriteAllText(Path.Combine(BaseTitle, StringTable.asB()), LogBuilder.ToString()); } catch { } Owner.Close(); return; }
                // A step that throws is logged and leaves Dialog null. Three named steps get 5000
                // ms before the next tick; all others get 2500 ms.
                try { Dialog = MenuEntries[Counter].Value(); } catch (Exception cw) { LogBuilder.AppendLine(StringTable.ahZ() + MenuEntries[Counter].Key + StringTable.ds() + cw); Dialog = null; } RefreshTimer.Interval = MenuEntries[Counter].Key == StringTable.@if() || MenuEntries[Counter].Key == StringTable.iJ() || MenuEntries[Counter].Key == StringTable.iH() ? 5000 : 2500;
            }

            private bool IsHiddenSymbol(string cu) { return Owner.settings.GizliSemboller.Contains(cu); }

            private bool IsVisibleSymbol(string cu) { return !Owner.settings.GizliSemboller.Contains(cu) && Owner.ListItemsByKey.ContainsKey(cu); }

            private sealed partial class DialogWatcher
            {
                public ModalDialogHandler Owner;
                public ContextMenuStrip Menu;
                public Func<string, ToolStripMenuItem> MenuFinder;
                public System.Windows.Forms.Timer CheckTimer;
                private static Func<Form, bool> targetDialogFilter;

                public ToolStripMenuItem FindMenuItem(string cu)
                {
                    MenuItemMatcher cv = new MenuItemMatcher { Parent = this, Host = Owner, MenuText = cu };
                    // Only top-level ToolStripMenuItems are searched, and the result is null if
                    // none matches.
                    return Menu.Items.OfType<ToolStripMenuItem>().FirstOrDefault(cv.MatchesMenuText);
                }
            }
        }
    }
}
