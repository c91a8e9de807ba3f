/*
 * Drives the main window through a scripted sequence of UI steps and records whether each observed
 * state matches what is expected. Each ActionContext step method works a toolbar drop-down, opens
 * the tool-order dialog, or applies a template to a chart, then passes a check name, a boolean
 * outcome and a detail string to LogEntry, and returns the form to capture. OnStepTimerTick walks
 * Counter through Steps, one step per tick, saving a screenshot of the form the previous step
 * returned before running the next. When the steps run out it writes Log to OutputFolder and
 * closes the owner. StepClosure checks object hit-testing under one FiboUzat mode, and
 * PresetTimerSetup holds the step list, name filters and logging helpers for a timer-driven run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using App;
using ZalvaRa.Terminal;
using Resources;

namespace Charting
{
    public partial class MainForm : Form
    {
        private sealed partial class ActionContext
        {
            /// <summary>
            /// Checks the timeframe drop-down, then changes timeframe through it: the menu must
            /// list one item per period code, with the checked item's text starting with the active
            /// chart's Tf. It then clicks the first item with a fixed text prefix and checks the
            /// chart's new Tf.
            /// </summary>
            public Form ClickFirstMenuItem()
            {
                var button = (ToolStripDropDownButton)Owner.ToolItemsByKey[StringTable.GetString27()];
                button.ShowDropDown();
                // Pumps pending messages so the drop-down is actually shown before its items are
                // read and captured.
                Application.DoEvents();

                // One item is excluded by name, so the count compared with
                // TimeFrames.AllPeriodCodes covers only the remaining menu items.
                var items = button.DropDownItems.OfType<ToolStripMenuItem>().Where(IsNotNamedMenu).ToList();
                // Null when nothing is checked, which fails the check and puts a fallback string
                // in the detail instead of item text.
                var checkedItem = items.FirstOrDefault(IsChecked);
                LogEntry(StringTable.GetString3760(),
                    items.Count == TimeFrames.AllPeriodCodes.Length && checkedItem != null && checkedItem.Text.StartsWith(Owner.chartHost2.ActiveDocument.Settings.Tf + StringTable.GetString323()),
                    string.Concat(items.Count, StringTable.GetString854(), checkedItem == null ? StringTable.GetString1726() : checkedItem.Text));
                // The capture has to happen while the drop-down is still open, before it is hidden
                // below.
                DropDownSelected(StringTable.GetString3761(), button);

                // First throws when no item has the prefix; OnStepTimerTick catches that, logs it
                // and takes no screenshot for this step.
                var target = items.First(TextStartsWithPrefix);
                button.HideDropDown();
                target.PerformClick();
                LogEntry(StringTable.GetString3762(), Owner.chartHost2.ActiveDocument.Settings.Tf == StringTable.Fr(), Owner.chartHost2.ActiveDocument.Settings.Tf);
                return Owner;
            }

            /// <summary>
            /// Puts the chart on a known timeframe first, then opens another toolbar drop-down and
            /// checks that its first two entries carry the expected translated labels.
            /// </summary>
            public Form ReadToolStripItems()
            {
                Owner.SetActiveTimeframe(StringTable.FX());
                var button = (ToolStripDropDownButton)Owner.ToolItemsByKey[StringTable.GetString237()];
                button.ShowDropDown();
                Application.DoEvents();
                // All item kinds are included, so positions 0 and 1 are the first two entries of
                // whatever type.
                var names = button.DropDownItems.Cast<ToolStripItem>().Select(GetItemLabel).ToArray();
                LogEntry(StringTable.GetString3763(),
                    names.Length >= 2 && names[0] == Translations.Translate(StringTable.GetString926()) && names[1] == Translations.Translate(StringTable.GetString928()),
                    string.Join(StringTable.GetString1038(), names));
                DropDownSelected(StringTable.GetString3764(), button);
                button.HideDropDown();
                return Owner;
            }

            public Form OpenSettingsDialog()
            {
                // Four groups, each pairing a caption and its default key list with a getter and
                // setter for the matching order list in Owner.settings.
                var groups = new[]
                {
                    new Setting(StringTable.GetString53(), Owner.StandardToolKeys, GetStandardToolOrder, SetStandardToolOrder),
                    new Setting(StringTable.GetString54(), Owner.OperationToolKeys, GetProcessToolOrder, SetProcessToolOrder),
                    new Setting(StringTable.GetString55(), Owner.DrawToolKeys, GetDrawToolOrder, SetDrawToolOrder),
                    new Setting(StringTable.GetString56(), Owner.DefaultTimeToolOrder, GetTimeToolOrder, SetTimeToolOrder)
                };
                // Shown modeless at a fixed offset of 120, 90 from the owner's corner; Manual
                // start position is needed for Location to take effect.
                CurrentForm = new PageOrderDialog(groups, Owner.ToolItemsByKey, RefreshAfterSettings) { StartPosition = FormStartPosition.Manual, Location = new Point(Owner.Left + 120, Owner.Top + 90) };
                CurrentForm.Show(Owner);
                var combo = FindControls(CurrentForm).OfType<ComboBox>().First();
                // The check below expects item 1 to be the second group's translated caption, so
                // index 3 picks the fourth, time-tool group when the combo keeps array order.
                combo.SelectedIndex = 3;
                var lists = FindControls(CurrentForm).OfType<ListBox>().ToList();
                // Passes only with exactly four groups, the expected second caption, and at least
                // one list box holding nine or more keys.
                bool ok = combo.Items.Count == 4 && combo.Items[1].ToString() == Translations.Translate(StringTable.GetString54()) && lists.Any(HasNineItems);
                LogEntry(StringTable.GetString3765(), ok, string.Join(StringTable.GetString333(), combo.Items.Cast<object>().Select(ToTextAlt).ToArray()));
                // Returns the dialog, not the owner, so the next tick captures the dialog.
                return CurrentForm;
            }

            public Form InvokeCompletion()
            {
                OnComplete();
                return Owner;
            }

            public Form ExportSettingsReport()
            {
                ChartPanel chart = Owner.chartHost2.ActiveDocument;
                // The instrument name comes from an environment variable, with a constant fallback
                // when it is unset.
                string sourceName = Environment.GetEnvironmentVariable(StringTable.GetString3766()) ?? StringTable.GetString3767();
                if (chart.Settings.Kod != sourceName)
                {
                    Instrument instrument;
                    // The catalog is read under its SyncRoot lock; if no instrument matches, the
                    // current chart is kept.
                    lock (Owner.itemCatalog.SyncRoot)
                        instrument = Owner.itemCatalog.SortedInstruments.FirstOrDefault(x => x.DefaultName == sourceName);
                    if (instrument != null)
                    {
                        Owner.OpenChart(instrument, null);
                        // Re-read because opening a chart changes which document is active.
                        chart = Owner.chartHost2.ActiveDocument;
                    }
                }

                var symbols = ChartDataLoader.FetchSymbols(Owner.session.apiClient, chart.Settings.Kod);
                LogEntry(StringTable.GetString3768(), symbols.Any(IsBndMatch), string.Join(StringTable.GetString333(), symbols.Select(GetBndCode).ToArray()));

                // With no matching symbol the step stops here; the check logged just above already
                // records the failure.
                var symbol = symbols.FirstOrDefault(IsBndMatchAlt);
                if (symbol == null) return Owner;

                // IsPublished is raised only for the duration of the ApplyTemplate call.
                Owner.IsPublished = true;
                string tag = Owner.ApplyTemplate(chart, symbol);
                Owner.IsPublished = false;
                // Re-read so the checks below inspect whichever document is active after the
                // template is applied.
                chart = Owner.chartHost2.ActiveDocument;

                var labels = chart.Settings.Gostergeler.Select(GetGaugeKey).ToArray();
                var types = chart.Settings.Nesneler.Select(GetObjectType).ToArray();
                Log.AppendLine(string.Concat(StringTable.GetString3769(), tag, StringTable.GetString3770(), string.Join(StringTable.GetString599(), labels),
                    StringTable.GetString3771(), string.Join(StringTable.GetString599(), types), StringTable.GetString3772(), chart.Settings.Tf));

                var indicators = chart.Settings.Gostergeler;
                // Needs three indicators: one type with period 21, another with period 50, and a
                // third with period 20 and Sapma 2.5 to within 1e-9.
                LogEntry(StringTable.GetString3773(), indicators.Any(IsPeriod21Gauge) && indicators.Any(IsPeriod50Gauge) && indicators.Any(IsSapmaGauge), string.Join(StringTable.GetString599(), labels));

                var expectedTypes = new[] { StringTable.GetString121(), StringTable.GetString120(), StringTable.GetString129(), StringTable.GetString139() };
                // Each of the four types must appear at least once; duplicates and extra types do
                // not affect the result.
                LogEntry(StringTable.GetString3774(), expectedTypes.All(x => types.Contains(x)), string.Join(StringTable.GetString599(), types));

                var marker = chart.Settings.Nesneler.FirstOrDefault(IsTypeBiObject);
                // Only the red and green channels are compared (255 and 152), and the two times
                // must be positive and strictly increasing.
                LogEntry(StringTable.GetString3775(),
                    marker != null && Color.FromArgb(marker.Renk).R == 255 && Color.FromArgb(marker.Renk).G == 152 && marker.T1 > 0 && marker.T2 > marker.T1,
                    marker == null ? StringTable.GetString1726() : string.Concat(Color.FromArgb(marker.Renk).Name, StringTable.GetString323(), marker.T1, StringTable.GetString3743(), marker.T2));
                LogEntry(StringTable.GetString3776(), chart.Settings.Tf == StringTable.FX(), chart.Settings.Tf);
                // Requests a repaint so the screenshot taken on the next tick shows the templated
                // chart.
                chart.Invalidate();
                return Owner;
            }

            /// <summary>
            /// Counter starts below zero, so the first tick captures nothing and only runs step 0.
            /// With three steps: tick 1 runs step 0; ticks 2 and 3 save shots 1 and 2 and run steps
            /// 1 and 2; tick 4 saves shot 3, reaches Count and finishes.
            /// </summary>
            public void OnStepTimerTick(object sender, EventArgs e)
            {
                // The file name is the 1-based step number, formatted, plus a separator, the step
                // key and an extension; a null CurrentForm2 skips the shot.
                if (Counter >= 0 && CurrentForm2 != null)
                    Program.SaveFormScreenshot(CurrentForm2, Path.Combine(OutputFolder, (Counter + 1).ToString(StringTable.GetString1017()) + StringTable.GetString239() + Steps[Counter].Key + StringTable.GetString164()));
                Counter++;
                if (Counter >= Steps.Count)
                {
                    StepTimer.Stop();
                    // Write errors are swallowed so OnComplete and closing the owner still happen.
                    try { File.WriteAllText(Path.Combine(OutputFolder, StringTable.GetString3609()), Log.ToString()); } catch { }
                    OnComplete();
                    Owner.Close();
                    return;
                }
                try { CurrentForm2 = Steps[Counter].Value(); }
                catch (Exception ex) { Log.AppendLine(Steps[Counter].Key + StringTable.GetString3610() + ex); CurrentForm2 = null; }
                // The next tick comes 1500 ms later, giving the UI time to settle before the
                // screenshot.
                StepTimer.Interval = 1500;
            }

            private static bool IsNamedObject(NesneAyar setting) { return setting.Ad == StringTable.GetString3694(); }
            private static bool HasFourItems(ComboBox combo) { return combo.Items.Count == 4; }
            private static string ToText(object value) { return value.ToString(); }
            private static bool IsOtherNamedObject(NesneAyar setting) { return setting.Ad == StringTable.GetString3706(); }
            private static bool HasMatchingTag(Control control) { return control.Tag as string == StringTable.GetString2118(); }
            private static bool HasMatchingTagControl(Control control) { return control.Tag as string == StringTable.GetString2118(); }
            private static bool IsTaggedControl(Control control) { return control.Tag as string == StringTable.GetString2118(); }
            private static bool IsButtonWithText(Button button) { return button.Text == Translations.Translate(StringTable.GetString698()); }
            private static bool IsNotButton(Control control) { return !(control is Button); }
            private static string GetPairKey(KeyValuePair<string, int> pair) { return pair.Key; }
            private static bool ContainsIgnoreCase(string text) { return text.IndexOf(StringTable.GetString3725(), StringComparison.OrdinalIgnoreCase) >= 0; }
            private static string GetItemText(ToolStripItem item) { return item.Text; }
            private static string GetTabText(TabPage page) { return page.Text; }
            private static bool HasNodeName(TreeNode node) { return node.Name == StringTable.GetString3265(); }
            private static bool HasDifferentNodeName(TreeNode node) { return node.Name != StringTable.GetString3265(); }
            private static string GetNodeText(TreeNode node) { return node.Text; }
            private static bool TagStartsWithFirst(TreeNode node) { return ((string)node.Tag).StartsWith(StringTable.GetString3262()); }
            private static bool TagStartsWithSecond(TreeNode node) { return ((string)node.Tag).StartsWith(StringTable.GetString418()); }
            private static string GetNodeTextAlt(TreeNode node) { return node.Text; }
            private static string Identity(string text) { return text; }

            /// <summary>
            /// True only when the prefixed key exists in Owner.Aliases and maps to one specific
            /// value; a missing key gives false.
            /// </summary>
            private bool IsTrackedKey(string key)
            {
                string value;
                return Owner.Aliases.TryGetValue(StringTable.GetString418() + key, out value) && value == StringTable.GetString320();
            }

            private static bool HasTagValue(TreeNode node) { return (string)node.Tag == StringTable.GetString3777(); }
            private static IEnumerable<ToolStripButton> GetToolButtons(ToolStrip strip) { return strip.Items.OfType<ToolStripButton>(); }
            private static bool HasButtonText(ToolStripButton button) { return button.Text == Translations.Translate(StringTable.GetString248()); }
            private static bool HasNameFirst(ToolStripItem item) { return item.Name == StringTable.GetString240(); }
            private static bool HasNameSecond(ToolStripItem item) { return item.Name == StringTable.GetString242(); }
            private static bool HasEitherName(ToolStripItem item) { return item.Name == StringTable.GetString240() || item.Name == StringTable.GetString242(); }
            private static IEnumerable<ToolStripItem> GetDropDownItems(ToolStripDropDownItem item) { return item.DropDownItems.Cast<ToolStripItem>(); }
            private static string GetItemName(ToolStripItem item) { return item.Name; }
            private static bool HasNameCl(ToolStripItem item) { return item.Name == StringTable.GetString283(); }
            private static bool IsVisibleOverflow(ToolStripItem item) { return item.Available && item.IsOnOverflow; }
            private static bool IsOnOverflow(ToolStripItem item) { return item.IsOnOverflow; }
            private static bool IsVisible(ToolStripItem item) { return item.Visible; }
            /// <summary>
            /// Width including the left and right margins, the space the item takes along a
            /// horizontal strip.
            /// </summary>
            private static int GetWidthWithMargin(ToolStripItem item) { return item.Width + item.Margin.Horizontal; }
            private static bool IsNotNamedMenu(ToolStripMenuItem item) { return item.Name != StringTable.GetString3778(); }
            private static bool IsChecked(ToolStripMenuItem item) { return item.Checked; }
            private static bool TextStartsWithPrefix(ToolStripMenuItem item) { return item.Text.StartsWith(StringTable.GetString3779()); }
            private static string GetItemLabel(ToolStripItem item) { return item.Text; }

            /// <summary>
            /// Each setter replaces the whole list reference in Owner.settings rather than editing
            /// the existing list.
            /// </summary>
            private List<string> GetStandardToolOrder() { return Owner.settings.AracStdSira; }
            private void SetStandardToolOrder(List<string> order) { Owner.settings.AracStdSira = order; }
            private List<string> GetProcessToolOrder() { return Owner.settings.AracIslemSira; }
            private void SetProcessToolOrder(List<string> order) { Owner.settings.AracIslemSira = order; }
            private List<string> GetDrawToolOrder() { return Owner.settings.AracCizSira; }
            private void SetDrawToolOrder(List<string> order) { Owner.settings.AracCizSira = order; }
            private List<string> GetTimeToolOrder() { return Owner.settings.AracZamanSira; }
            private void SetTimeToolOrder(List<string> order) { Owner.settings.AracZamanSira = order; }

            /// <summary>
            /// Handed to PageOrderDialog as its refresh callback; the strip is rebuilt first, then
            /// toolbar visibility is applied.
            /// </summary>
            private void RefreshAfterSettings()
            {
                Owner.RebuildToolStrip();
                Owner.ApplyToolbarVisibility();
            }

            /// <summary>
            /// Accepts nine or more items, not exactly nine.
            /// </summary>
            private static bool HasNineItems(ListBox list) { return list.Items.Count >= 9; }
            private static string ToTextAlt(object value) { return value.ToString(); }
            private static bool IsBndMatch(ChartDataLoader.SymbolInfo symbol) { return symbol.Code == StringTable.GetString3780(); }
            private static string GetBndCode(ChartDataLoader.SymbolInfo symbol) { return symbol.Code; }
            private static bool IsBndMatchAlt(ChartDataLoader.SymbolInfo symbol) { return symbol.Code == StringTable.GetString3780(); }
            private static string GetGaugeKey(GostergeAyar setting) { return IndicatorCatalog.BuildLabel(setting); }
            private static string GetObjectType(NesneAyar setting) { return setting.Tur; }
            private static bool IsPeriod21Gauge(GostergeAyar setting) { return setting.Tur == StringTable.GetString1437() && setting.Periyot == 21; }
            private static bool IsPeriod50Gauge(GostergeAyar setting) { return setting.Tur == StringTable.GetString2072() && setting.Periyot == 50; }
            private static bool IsSapmaGauge(GostergeAyar setting) { return setting.Tur == StringTable.GetString2074() && setting.Periyot == 20 && Math.Abs(setting.Sapma - 2.5) < 1e-9; }
            private static bool IsTypeBiObject(NesneAyar setting) { return setting.Tur == StringTable.GetString121(); }

            /// <summary>
            /// Holds one mode for the shared PatternObject. Bit 2 of Mode means the probe point
            /// labelled right should hit the object, bit 1 means the left probe should, and the
            /// middle probe must always hit.
            /// </summary>
            private sealed class StepClosure
            {
                public ActionContext Context;
                public int Mode;
                public string Label;

                public Form Run()
                {
                    ChartPanel chart = Context.Owner.chartHost2.ActiveDocument;
                    // The mode is written onto the object shared through Context, so later steps
                    // see the last mode set.
                    Context.PatternObject.FiboUzat = Mode;
                    chart.Invalidate();
                    // Update forces the pending repaint to run now, before the object is described
                    // and hit-tested.
                    chart.Update();
                    string description = chart.DescribeObject(Context.PatternObject);
                    Context.Log.AppendLine(Label + StringTable.GetString401() + description);
                    // Tokens 0 and 2 of the space-separated description each hold two integers
                    // after an equals sign.
                    string[] parts = description.Split(' ');
                    int[] first = ParsePair(parts[0]);
                    int[] last = ParsePair(parts[2]);
                    // Every probe uses the y coordinate of the object's 50 percent level.
                    int y = (int)chart.PercentToY(Context.PatternObject, 50d);
                    // The three probes sit at midpoints: first values of both pairs, second values
                    // of both pairs, and the two values of the first pair.
                    bool rightHit = chart.IsObjectAt(Context.PatternObject, new Point((last[0] + first[0]) / 2, y));
                    bool leftHit = chart.IsObjectAt(Context.PatternObject, new Point((first[1] + last[1]) / 2, y));
                    bool middleHit = chart.IsObjectAt(Context.PatternObject, new Point((first[0] + first[1]) / 2, y));
                    string name = Label + StringTable.GetString4912() + ((Mode & 2) != 0 ? StringTable.GetString2579() : StringTable.GetString1726())
                        + StringTable.GetString4913() + ((Mode & 1) != 0 ? StringTable.GetString2579() : StringTable.GetString1726());
                    // For Mode 2, the check passes when the middle and right probes hit and the
                    // left one misses.
                    Context.LogEntry(name, middleHit && rightHit == ((Mode & 2) != 0) && leftHit == ((Mode & 1) != 0),
                        string.Concat(StringTable.GetString4914(), middleHit, StringTable.GetString4915(), rightHit, StringTable.GetString4916(), leftHit));
                    return Context.Owner;
                }

                private static int[] ParsePair(string text)
                {
                    // Takes the text after the first equals sign (the whole text when there is
                    // none) and splits it on a separator; int.Parse throws on non-numeric parts
                    // and fewer than two values throws an index error.
                    string[] values = text.Substring(text.IndexOf('=') + 1).Split(new[] { StringTable.GetString2361() }, StringSplitOptions.None);
                    return new[] { int.Parse(values[0]), int.Parse(values[1]) };
                }
            }
        }

        private sealed partial class PresetTimerSetup
        {
            public string OutputDirectory;
            public string[] Filters;
            public StringBuilder Log;
            public List<KeyValuePair<string, Func<Form>>> Steps;
            public Action<string, bool, string> LogEntry;
            public Action<string, ToolStripDropDownItem> DropDownCapture;
            public string[][] MenuPaths;
            public Func<string, ToolStripItem> FindItem;
            public CodeEditor ActiveEditor;
            public string TempFilePath;
            public MethodInfo Method;
            public Func<Keys, bool> KeyHandler;
            public Func<int> GetMatchCount;
            public Dictionary<string, object> Values;
            public int StepIndex;
            public Form CurrentForm;
            public Timer StepTimer;
            public MainForm Owner;

            /// <summary>
            /// An empty filter list registers every step; otherwise the name must start with at
            /// least one filter, using culture-sensitive StartsWith.
            /// </summary>
            public void RegisterStep(string name, Func<Form> step)
            {
                if (Filters.Length == 0 || Filters.Any(x => name.StartsWith(x)))
                    Steps.Add(new KeyValuePair<string, Func<Form>>(name, step));
            }

            /// <summary>
            /// Writes one line: a prefix chosen by ok, then the name, then either the detail
            /// wrapped between two fixed strings or a fixed ending when the detail is null or
            /// empty.
            /// </summary>
            public void LogResult(string name, bool ok, string detail)
            {
                Log.AppendLine((ok ? StringTable.GetString3535() : StringTable.GetString3534()) + name
                    + (string.IsNullOrEmpty(detail) ? StringTable.GetString18() : StringTable.GetString3536() + detail + StringTable.GetString171()));
            }

            public void CaptureDropDown(string name, ToolStripDropDownItem item)
            {
                item.ShowDropDown();
                Application.DoEvents();
                var dropDown = item.DropDown;
                // Clamped to at least 1x1 because a Bitmap cannot have zero width or height; the
                // using block disposes it after saving.
                using (var bitmap = new Bitmap(Math.Max(1, dropDown.Width), Math.Max(1, dropDown.Height)))
                {
                    dropDown.DrawToBitmap(bitmap, new Rectangle(0, 0, dropDown.Width, dropDown.Height));
                    bitmap.Save(Path.Combine(OutputDirectory, name + StringTable.GetString164()));
                }
                // Closes the drop-down again so the next step starts from a closed menu.
                item.HideDropDown();
            }
        }
    }
}
