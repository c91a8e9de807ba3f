/*
 * Holds the main chart window's menu, toolbar and timer handlers as small nested classes, each
 * carrying the state its callback needs. ActionRegistry drives a sequence of steps. On each tick
 * of a poll timer, OnStepTick screenshots the form the previous step returned, moves PageIndex
 * forward, runs the next entry's factory and appends results to a shared Report. After the last
 * entry it writes the report and closes the host. The other classes bind a captured value (a
 * template name, timeframe, chart or price) to an event handler, rebuild a menu each time it
 * opens, or save the chart layout when a serialized snapshot changes. Their Host, Chart and Owner
 * fields are not checked for null, so they must be set before the handler runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using ZalvaRa.Terminal;
using App;
using Resources;

namespace Charting {
    public partial class MainForm : Form {
        private sealed partial class ActionRegistry {
            /// <summary>
            /// Finds the first indicator whose Dosya matches the template file name. It replaces
            /// that indicator's inputs with a single key/value pair and its colors with one
            /// OrangeRed entry, clears the chart's indicator cache, saves, and logs the
            /// custom-indicator count. First() throws InvalidOperationException when no indicator
            /// matches; when this runs as a step, OnStepTick catches that and records it under the
            /// step's key. Returning ChartHost gives OnStepTick a form to capture.
            /// </summary>
            public Form AppendSummary() {
                BeforeStep();
                ChartPanel chart = ContextProvider();
                List<GostergeAyar> indicators = chart.Settings.Gostergeler;
                GostergeAyar indicator = indicators.First(UsesTemplateFile);
                indicator.Girdiler = new Dictionary<string, string>() { { StringTable.anw(), StringTable.anX() } };
                // Colors are stored as ARGB ints; AppendIndicatorReport reads element 0 back
                // through Color.FromArgb, so this one-element array reports as OrangeRed.
                indicator.CizimRenk = new int[] { Color.OrangeRed.ToArgb() };
                chart.ClearIndicatorCache();
                // The layout is saved before settings.Save() runs, so that call sees the changed
                // indicator.
                ChartHost.SaveChartLayout();
                ChartHost.settings.Save();
                // The count is taken after saving, over chart.Settings.Gostergeler filtered by
                // IndicatorCatalog.IsCustom. With two matching indicators, for example, the line
                // holds 2 between the two fixed strings.
                Report.AppendLine(string.Concat(StringTable.anx(), chart.Settings.Gostergeler.Count(IndicatorCatalog.IsCustom), StringTable.anY()));
                return ChartHost;
            }

            /// <summary>
            /// Gathers the custom indicators and forces a synchronous repaint: Invalidate marks the
            /// panel and Update paints it at once, so painting finishes before labels and cached
            /// results are read. It then writes one report line with the count, each indicator's
            /// label and error flag, the template indicator's inputs and first color name, and a
            /// closing string picked by the final check.
            /// </summary>
            public Form AppendIndicatorReport() {
                ChartPanel chart = ContextProvider();
                List<GostergeAyar> customIndicators = chart.Settings.Gostergeler.Where(IndicatorCatalog.IsCustom).ToList();
                chart.Invalidate();
                chart.Update();
                // FirstOrDefault yields null when no custom indicator uses the template file. The
                // ternaries below then write GetString239() for both the inputs and the color, as
                // they also do when Girdiler or CizimRenk is null.
                GostergeAyar indicator = customIndicators.FirstOrDefault(UsesTemplateFileAlt);
                // The last element is amh() only when there are exactly three custom indicators, a
                // template indicator was found, and its label contains anX(), the same value
                // AppendSummary writes as an input. Otherwise it is amH(); two custom indicators,
                // for example, always give amH().
                Report.AppendLine(string.Concat(new object[] {
                    StringTable.any(),
                    customIndicators.Count,
                    StringTable.amQ(),
                    string.Join(StringTable.jZ(), customIndicators.Select(DescribeWithErrorFlag).ToArray()),
                    StringTable.anZ(),
                    indicator == null || indicator.Girdiler == null
                        ? StringTable.GetString239()
                        : string.Join(StringTable.fn(), indicator.Girdiler.Select(FormatPair).ToArray()),
                    StringTable.anz(),
                    indicator != null && indicator.CizimRenk != null ? Color.FromArgb(indicator.CizimRenk[0]).Name : StringTable.GetString239(),
                    customIndicators.Count == 3 && indicator != null && IndicatorCatalog.BuildLabel(indicator).Contains(StringTable.anX()) ? StringTable.amh() : StringTable.amH()
                }));
                return ChartHost;
            }

            /// <summary>
            /// Deletes one cache file per key of MainForm.accountLabels, then a subdirectory of the
            /// cache directory, then one file in the experts folder. Each deletion has its own try,
            /// so a missing or locked item does not stop the rest. Returning null means OnStepTick
            /// takes no screenshot for this step.
            /// </summary>
            public Form DeleteTempFiles() {
                BeforeStep();
                // Only the keys are used. Each one is treated as a file name relative to the cache
                // directory, and the values are ignored.
                foreach (KeyValuePair<string, string> entry in MainForm.accountLabels) {
                    try {
                        File.Delete(Path.Combine(ResultCache.GetCacheDirectory(), entry.Key));
                    } catch {
                    }
                }
                try {
                    // Directory.Delete without the recursive flag throws when the directory still
                    // has content, and that exception is swallowed here. The directory is
                    // therefore removed only when it is already empty.
                    Directory.Delete(Path.Combine(ResultCache.GetCacheDirectory(), StringTable.IP()));
                } catch {
                }
                try {
                    File.Delete(Path.Combine(ExpertCompiler.ExpertsFolder(), StringTable.aMr()));
                } catch {
                }
                return null;
            }

            /// <summary>
            /// Each tick finishes the previous step and starts the next. A negative PageIndex skips
            /// the screenshot. Starting from -1, the first tick runs Entries[0]; the next tick
            /// saves that form as file number 1 and runs Entries[1]. With N entries, the tick after
            /// Entries[N-1] captures it, sets PageIndex to N and shuts down.
            /// </summary>
            public void OnStepTick(object sender, EventArgs e) {
                if (PageIndex >= 0 && CurrentForm != null) {
                    // The file name is PageIndex+1 formatted with jo(), then GetString239(), the
                    // entry key and GetString164(). This numbers the files from 1 in step order.
                    Program.SaveFormScreenshot(CurrentForm, Path.Combine(Folder, string.Concat((PageIndex + 1).ToString(StringTable.jo()), StringTable.GetString239(), Entries[PageIndex].Key, StringTable.GetString164())));
                }
                PageIndex++;
                // The end check comes after the screenshot and the increment, so the last step's
                // form is still captured before the host closes.
                if (PageIndex >= Entries.Count) {
                    // The timer is stopped before the report is written and the host closed, so it
                    // does not tick again past the end of Entries.
                    PollTimer.Stop();
                    try {
                        File.WriteAllText(Path.Combine(Folder, StringTable.ann()), Report.ToString());
                    } catch {
                    }
                    BeforeStep();
                    ChartHost.Close();
                    return;
                }
                // A step that throws is logged with its key and the full exception text.
                // CurrentForm is then cleared, so the next tick skips the screenshot instead of
                // capturing a stale form.
                try {
                    CurrentForm = Entries[PageIndex].Value();
                } catch (Exception ex) {
                    Report.AppendLine(Entries[PageIndex].Key + StringTable.aiL() + ex);
                    CurrentForm = null;
                }
                // This interval is the wait before the next tick, which is how long this step's
                // form stays up before it is captured. It is 4000 ms for the entry keyed eZ() and
                // 2000 ms for every other entry.
                PollTimer.Interval = Entries[PageIndex].Key == StringTable.eZ() ? 4000 : 2000;
            }

            /// <summary>
            /// string.StartsWith(string) without a StringComparison compares using the current
            /// culture.
            /// </summary>
            private static bool StartsWithMarker(string text) {
                return text.StartsWith(StringTable.aOA());
            }

            private static bool StartsWithMarkerAlt(string text) {
                return text.StartsWith(StringTable.aOA());
            }

            /// <summary>
            /// string.Contains(string) is an ordinal, case-sensitive match, unlike the
            /// culture-sensitive StartsWith above.
            /// </summary>
            private static bool ContainsFirstMarker(string text) {
                return text.Contains(StringTable.Yd());
            }

            public double[] GetLineValues(OzelSonuc result, int line) {
                if (result.Hata != null) {
                    Report.AppendLine(StringTable.aOa() + result.Hata);
                    return null;
                }
                if (line >= result.Duz.Count) {
                    return null;
                }
                return result.Duz[line];
            }

            /// <summary>
            /// Only NaN is rejected; positive and negative infinity count as numbers.
            /// </summary>
            private static bool IsNumber(double value) {
                return !double.IsNaN(value);
            }

            /// <summary>
            /// Uses exact floating-point equality, so a value such as 0.9999999 does not count as
            /// one.
            /// </summary>
            private static bool IsOne(double value) {
                return value == 1d;
            }

            private static bool IsNumber2(double value) {
                return !double.IsNaN(value);
            }

            private static bool IsNumber3(double value) {
                return !double.IsNaN(value);
            }

            private static bool IsNumber4(double value) {
                return !double.IsNaN(value);
            }

            private static bool ContainsFirstMarkerAlt(string text) {
                return text.Contains(StringTable.Yd());
            }

            private static bool ContainsSecondMarker(string text) {
                return text.Contains(StringTable.aOB());
            }

            private static bool ContainsThirdMarker(string text) {
                return text.Contains(StringTable.NY());
            }

            private static bool ContainsThirdMarkerAlt(string text) {
                return text.Contains(StringTable.NY());
            }

            /// <summary>
            /// Builds three lines from a two-part input. The first joins aOb(), the index and the
            /// C# file extension. The second prefixes parts[0]. The third places the index and
            /// parts[1] between fixed strings. With index 2, for example, the first line has 2
            /// directly before FileExtensions.CSharp. parts needs at least two elements, or
            /// indexing throws IndexOutOfRangeException.
            /// </summary>
            private static string[] BuildScriptLines(string[] parts, int index) {
                return new string[] { string.Concat(StringTable.aOb(), index, global::App.FileExtensions.CSharp), StringTable.aOC() + parts[0], string.Concat(new object[] { StringTable.aOc(), index, StringTable.aOD(), parts[1], StringTable.eq() }) };
            }

            /// <summary>
            /// Exact, case-sensitive equality on the server name.
            /// </summary>
            private static bool IsOnTargetServer(THesap account) {
                return account.SunucuAd == StringTable.aNI();
            }

            /// <summary>
            /// A path qualifies only when it starts with the aOA() marker (culture-sensitive) and
            /// ExpertCompiler.IsScriptsPath returns false for it.
            /// </summary>
            private static bool IsMarkedNonScript(string path) {
                return path.StartsWith(StringTable.aOA()) && !ExpertCompiler.IsScriptsPath(path);
            }

            private static bool ContainsMarker(string text) {
                return text.Contains(StringTable.aOA());
            }

            private static bool ContainsFourthMarker(string text) {
                return text.Contains(StringTable.aOd());
            }

            /// <summary>
            /// The || stops at the first hit, so the Yd() search runs only when aOE() is absent.
            /// </summary>
            private static bool ContainsFifthOrFirstMarker(string text) {
                return text.Contains(StringTable.aOE()) || text.Contains(StringTable.Yd());
            }

            private static bool UsesSecondFile(GostergeAyar indicator) {
                return indicator.Dosya == StringTable.anN();
            }

            /// <summary>
            /// Appends the cached error text after aOe() when a cached result exists and has Hata
            /// set. Otherwise it appends GetString18(). The null check and the appended text come
            /// from separate GetCachedResult calls.
            /// </summary>
            private static string DescribeWithError(GostergeAyar indicator) {
                return IndicatorCatalog.BuildLabel(indicator) + (ResultCache.GetCachedResult(indicator) != null && ResultCache.GetCachedResult(indicator).Hata != null ? StringTable.aOe() + ResultCache.GetCachedResult(indicator).Hata : StringTable.GetString18());
            }

            private static string DescribeWithErrorAlt(GostergeAyar indicator) {
                return IndicatorCatalog.BuildLabel(indicator) + (ResultCache.GetCachedResult(indicator) != null && ResultCache.GetCachedResult(indicator).Hata != null ? StringTable.aOe() + ResultCache.GetCachedResult(indicator).Hata : StringTable.GetString18());
            }

            /// <summary>
            /// Cast is needed because TreeNodeCollection implements only the non-generic
            /// IEnumerable.
            /// </summary>
            private static IEnumerable<TreeNode> ChildNodes(TreeNode node) {
                return node.Nodes.Cast<TreeNode>();
            }

            /// <summary>
            /// `is string` is false for a null Tag, so nodes without a tag are excluded along with
            /// nodes tagged with other types.
            /// </summary>
            private static bool HasStringTag(TreeNode node) {
                return node.Tag is string;
            }

            private static string TabText(TabPage page) {
                return page.Text;
            }

            /// <summary>
            /// AppendSummary passes this to First to choose the indicator it edits. The comparison
            /// on Dosya is exact and case-sensitive, so a name that differs only in case is not
            /// matched.
            /// </summary>
            private static bool UsesTemplateFile(GostergeAyar indicator) {
                return indicator.Dosya == StringTable.amA();
            }

            /// <summary>
            /// AppendIndicatorReport uses this. It compares with the same amA() name as
            /// UsesTemplateFile, so the report reads the indicator that AppendSummary changed.
            /// </summary>
            private static bool UsesTemplateFileAlt(GostergeAyar indicator) {
                return indicator.Dosya == StringTable.amA();
            }

            /// <summary>
            /// Unlike DescribeWithError, this appends only the fixed alD() flag when the cached
            /// result has an error, not the error text.
            /// </summary>
            private static string DescribeWithErrorFlag(GostergeAyar indicator) {
                return IndicatorCatalog.BuildLabel(indicator) + (ResultCache.GetCachedResult(indicator) != null && ResultCache.GetCachedResult(indicator).Hata != null ? StringTable.alD() : StringTable.GetString18());
            }

            /// <summary>
            /// AppendIndicatorReport uses this to render each input as key, np(), value; the
            /// rendered pairs are then joined with fn().
            /// </summary>
            private static string FormatPair(KeyValuePair<string, string> pair) {
                return pair.Key + StringTable.np() + pair.Value;
            }

            /// <summary>
            /// Captures a file name chosen at run time so that Matches can be passed as a
            /// predicate, in the same way as UsesTemplateFile.
            /// </summary>
            private sealed class FileMatcher {
                public ActionRegistry Owner;
                public string FileName;

                public bool Matches(GostergeAyar indicator) {
                    return indicator.Dosya == FileName;
                }
            }
        }

        /// <summary>
        /// Runs on a timer and saves settings only in compact mode and only while chartHost2
        /// exists. Any exception during a tick is swallowed, so one failed save does not stop later
        /// ticks.
        /// </summary>
        private sealed class GraphAutoSaver {
            /// <summary>
            /// Null until the first comparison. The concatenated snapshot is never null, so the
            /// first tick that reaches the comparison always saves.
            /// </summary>
            public string LastSnapshot;
            public MainForm Chart;

            public void OnAutoSaveTick(object sender, EventArgs e) {
                if (!Chart.IsCompact || Chart.chartHost2 == null) {
                    return;
                }
                try {
                    // The layout is written into settings before serializing, so the snapshot
                    // reflects the current window arrangement.
                    Chart.SaveChartLayout();
                    // MaxJsonLength is raised to int.MaxValue because the serializer throws when
                    // its default output limit is exceeded, which many charts could reach. The
                    // string is only compared, never parsed back.
                    string snapshot = string.Concat(new JavaScriptSerializer() { MaxJsonLength = int.MaxValue }.Serialize(Chart.settings.Grafikler), Chart.settings.AktifGrafik, Chart.settings.GrafikDuzen);
                    // settings.Save() is called only when the snapshot differs from the last one, so
                    // ticks with no change do nothing further.
                    if (snapshot != LastSnapshot) {
                        // LastSnapshot is stored before settings.Save(). If B() throws, the same
                        // snapshot is not tried again until something changes. An exception thrown
                        // earlier leaves LastSnapshot unchanged, so the next tick retries.
                        LastSnapshot = snapshot;
                        Chart.settings.Save();
                    }
                } catch {
                }
            }
        }

        /// <summary>
        /// Adapts a parameterless Action to the EventHandler signature; sender and e are ignored.
        /// </summary>
        private sealed class ActionHandler {
            public Action Callback;

            public void OnInvoked(object sender, EventArgs e) {
                Callback();
            }
        }

        /// <summary>
        /// Binds one drawing template name to a control. When no chart is active, chart is null and
        /// the name is always passed on, so the mode is set, not toggled.
        /// </summary>
        private sealed class ActionBinder {
            public string TemplateName;
            public MainForm Host;

            public void ApplySelectedTemplate() {
                ChartPanel chart = Host.chartHost2.ActiveDocument;
                // Choosing the template that is already pending on the chart returned by
                // chartHost2.ActiveDocument passes null instead, so a second click toggles it off.
                Host.SetDrawingMode(chart != null && chart.PendingLabel == TemplateName ? null : TemplateName);
            }
        }

        /// <summary>
        /// Looks a button up in Host.ButtonsByKey, and unknown keys are ignored. Every button
        /// except the one keyed GetString269() is enabled only when Snapshot holds a chart; that
        /// one keeps its current Enabled state.
        /// </summary>
        private sealed class ToolButtonUpdater {
            public ChartPanel Snapshot;
            public MainForm Host;

            public void SetButtonState(string key, bool isChecked) {
                ToolStripButton button;
                if (Host.ButtonsByKey.TryGetValue(key, out button)) {
                    button.Checked = isChecked;
                    if (key != StringTable.GetString269()) {
                        button.Enabled = Snapshot != null;
                    }
                }
            }
        }

        /// <summary>
        /// Captures a chart type string so Apply can run later against any GrafikAyar. It only sets
        /// Tur.
        /// </summary>
        private sealed class ChartStyleApplier {
            public string ChartType;

            public void Apply(GrafikAyar settings) {
                settings.Tur = ChartType;
            }
        }

        /// <summary>
        /// Before the view menu drops down, copies the active chart's settings onto the check
        /// marks. With no active chart the method returns early, and the items keep their previous
        /// state.
        /// </summary>
        private sealed class ViewMenuBuilder {
            public ToolStripMenuItem FirstTypeItem;
            public ToolStripMenuItem SecondTypeItem;
            public ToolStripMenuItem ThirdTypeItem;
            public ToolStripMenuItem FourthTypeItem;
            public ToolStripMenuItem LogItem;
            public ToolStripMenuItem GridItem;
            public ToolStripMenuItem AutoScrollItem;
            public ToolStripMenuItem ScrollItem;
            public ToolStripMenuItem VolumeItem;
            public ToolStripMenuItem TradeLevelsItem;
            public MainForm Host;

            public void OnDropDownOpening(object sender, EventArgs e) {
                ChartPanel chart = Host.chartHost2.ActiveDocument;
                if (chart == null) {
                    return;
                }
                // Each of the four type items is checked only when Tur equals its own string. A
                // Tur matching none of them leaves all four unchecked.
                FirstTypeItem.Checked = chart.Settings.Tur == StringTable.GetString257();
                SecondTypeItem.Checked = chart.Settings.Tur == StringTable.GetString259();
                ThirdTypeItem.Checked = chart.Settings.Tur == StringTable.GetString261();
                FourthTypeItem.Checked = chart.Settings.Tur == StringTable.Fe();
                LogItem.Checked = chart.Settings.Log;
                GridItem.Checked = chart.Settings.Izgara;
                AutoScrollItem.Checked = chart.Settings.OtoKaydir;
                ScrollItem.Checked = chart.Settings.Kaydirma;
                VolumeItem.Checked = chart.Settings.Hacim;
                TradeLevelsItem.Checked = chart.Settings.IslemSeviyeleri;
            }
        }

        /// <summary>
        /// Same adapter shape as ActionHandler, used for menu item clicks.
        /// </summary>
        private sealed class MenuActionBinder {
            public Action Callback;

            public void OnClick(object sender, EventArgs e) {
                Callback();
            }
        }

        /// <summary>
        /// Same adapter shape as ActionHandler, used for shortcut clicks.
        /// </summary>
        private sealed class ShortcutBinder {
            public Action Callback;

            public void OnClick(object sender, EventArgs e) {
                Callback();
            }
        }

        /// <summary>
        /// Passes the menu item captured at construction, not sender, to UpdateMenuCheckState.
        /// </summary>
        private sealed class DropDownItemHandler {
            public ToolStripMenuItem MenuItem;
            public MainForm Host;

            public void OnClick(object sender, EventArgs e) {
                Host.UpdateMenuCheckState(MenuItem);
            }
        }

        /// <summary>
        /// The captured string is passed straight to SetActiveTimeframe.
        /// </summary>
        private sealed class SymbolMenuBinder {
            public string Symbol;
            public MainForm Host;

            public void OnClick(object sender, EventArgs e) {
                Host.SetActiveTimeframe(Symbol);
            }
        }

        private sealed class RecentChartsMenuUpdater {
            public ToolStripMenuItem RecentChartsMenu;
            public ToolStripSeparator Separator;
            public MainForm Host;

            /// <summary>
            /// Rebuilds the list of open charts each time. Items below Separator are removed and
            /// the fixed items above it are kept. Then one numbered item per open chart is added,
            /// and the active one is checked.
            /// </summary>
            public void Populate(object sender, EventArgs e) {
                // Removes items from the end, so indices stay valid. The loop stops at Separator;
                // if Separator is not in the menu, every item is removed.
                while (RecentChartsMenu.DropDownItems.Count > 0 && RecentChartsMenu.DropDownItems[RecentChartsMenu.DropDownItems.Count - 1] != Separator) {
                    RecentChartsMenu.DropDownItems.RemoveAt(RecentChartsMenu.DropDownItems.Count - 1);
                }
                // Separator is hidden when no charts are open, so the fixed part of the menu does
                // not end in a lone divider.
                Separator.Visible = Host.chartHost2.Charts.Count > 0;
                int number = 0;
                foreach (ChartPanel chart in Host.chartHost2.Charts) {
                    RecentChartItemHandler handler = new RecentChartItemHandler();
                    handler.Owner = this;
                    handler.Chart = chart;
                    // Numbering starts at 1 because of the pre-increment: three charts give items
                    // 1, 2 and 3.
                    ToolStripMenuItem item = new ToolStripMenuItem(string.Concat(new object[] { StringTable.aBn(), ++number, StringTable.GetString323(), chart.GetTitle() }));
                    // Reference equality with ActiveDocument decides which item carries the check
                    // mark.
                    item.Checked = chart == Host.chartHost2.ActiveDocument;
                    item.Click += handler.OnClick;
                    RecentChartsMenu.DropDownItems.Add(item);
                }
            }

            private sealed class RecentChartItemHandler {
                public RecentChartsMenuUpdater Owner;
                public ChartPanel Chart;

                public void OnClick(object sender, EventArgs e) {
                    Owner.Host.chartHost2.CurrentLayout = StringTable.fS();
                    Owner.Host.chartHost2.ActivateDocument(Chart);
                }
            }
        }

        private sealed class RecentlyDeletedMenuUpdater {
            public ToolStripMenuItem DeletedMenu;
            public MainForm Chart;

            /// <summary>
            /// Clears and refills the menu on each opening, so it always shows the current deleted
            /// list.
            /// </summary>
            public void Populate(object sender, EventArgs e) {
                DeletedMenu.DropDownItems.Clear();
                // Reverse then Take(10) shows the last ten entries of SilinenGrafikler, most
                // recently added first. With 12 entries, for example, indices 11 down to 2 appear.
                foreach (GrafikAyar deleted in Enumerable.Reverse<GrafikAyar>(Chart.settings.SilinenGrafikler).Take(10).ToList()) {
                    RestoreItemHandler handler = new RestoreItemHandler();
                    handler.Owner = this;
                    handler.Settings = deleted;
                    Instrument instrument = Chart.itemCatalog.Find(deleted.Kod);
                    // When itemCatalog no longer knows Kod, the raw Kod is shown and the item is
                    // disabled. Its handler then cannot run, so OpenChart is not reached with a
                    // null instrument.
                    ToolStripMenuItem item = new ToolStripMenuItem((instrument != null ? instrument.Name : deleted.Kod) + StringTable.fn() + TimeFrames.GetPeriodUnitName(deleted.Tf)) { Enabled = instrument != null };
                    item.Click += handler.OnClick;
                    DeletedMenu.DropDownItems.Add(item);
                }
                // An empty list gets one disabled, translated placeholder item.
                if (DeletedMenu.DropDownItems.Count == 0) {
                    DeletedMenu.DropDownItems.Add(new ToolStripMenuItem(Translations.Translate(StringTable.OF())) { Enabled = false });
                }
            }

            private sealed class RestoreItemHandler {
                public RecentlyDeletedMenuUpdater Owner;
                public GrafikAyar Settings;

                public void OnClick(object sender, EventArgs e) {
                    // The entry is removed before the chart reopens, so it is gone the next time
                    // the menu opens. Find runs again at click time instead of reusing the lookup
                    // from Populate.
                    Owner.Chart.settings.SilinenGrafikler.Remove(Settings);
                    Owner.Chart.OpenChart(Owner.Chart.itemCatalog.Find(Settings.Kod), Settings);
                }
            }
        }

        /// <summary>
        /// Rebuilds the chart's context menu on each opening as one of three menus. The first is
        /// the document menu, used when showScrollbar is set and an expert is attached. The second
        /// is the settings items of a preselected indicator. Otherwise it is the full chart menu.
        /// </summary>
        private sealed class ChartContextMenuBuilder {
            public ContextMenuStrip ContextMenu;
            /// <summary>
            /// Supplied by the caller; the full menu builds most of its entries through it.
            /// </summary>
            public Func<string, string, Action, bool, ToolStripMenuItem> CreateMenuItem;
            public MainForm Host;
            public ChartPanel Chart;

            /// <summary>
            /// Wraps callback in a ToggleItemHandler. A null callback gives an item with no click
            /// handler at all.
            /// </summary>
            public ToolStripMenuItem CreateToggleItem(string text, string shortcut, Action callback, bool isChecked) {
                ToggleItemHandler handler = new ToggleItemHandler();
                handler.Owner = this;
                handler.Callback = callback;
                ToolStripMenuItem item = MainForm.CreateMenuItemWithShortcutText(text, shortcut, handler.Callback == null ? null : new EventHandler(handler.OnClick));
                item.Checked = isChecked;
                return item;
            }

            public void OnOpening(object sender, CancelEventArgs e) {
                ContextMenu.Items.Clear();
                // showScrollbar is reset here, so the document menu appears for one opening only.
                // Later openings fall through unless the flag is set again.
                if (Chart.showScrollbar && Chart.Settings.Uzman != null) {
                    Chart.showScrollbar = false;
                    ContextMenu.Items.AddRange(Host.CreateDocumentMenuItems(Chart));
                    return;
                }
                // Chart.Indicator is read and then cleared, so the indicator menu is shown once.
                // The next opening falls back to the general menu.
                GostergeAyar indicator = Chart.Indicator;
                Chart.Indicator = null;
                if (indicator != null) {
                    // Separators returned by BuildSettingsMenuItems are left out of this menu.
                    ContextMenu.Items.AddRange(Host.BuildSettingsMenuItems(Chart, indicator).Where(IsNotSeparator).ToArray());
                    return;
                }
                ToolStripMenuItem timeframeMenu = MainForm.CreateSubmenu(StringTable.GetString56(), new ToolStripItem[0]);
                // One item per period code; an item is checked when its code equals the chart's
                // Tf.
                foreach (string code in TimeFrames.ChartPeriodCodes) {
                    TemplateItemHandler handler = new TemplateItemHandler();
                    handler.Owner = this;
                    handler.Timeframe = code;
                    ToolStripMenuItem item = new ToolStripMenuItem(Translations.Translate(TimeFrames.FormatPeriodLabel(code))) { Checked = Chart.Settings.Tf == code };
                    item.Click += handler.OnClick;
                    timeframeMenu.DropDownItems.Add(item);
                }
                ToolStripMenuItem chartMenu = MainForm.CreateSubmenu(StringTable.GetString54(), new ToolStripItem[] { MainForm.CreateMenuItemWithShortcutText(StringTable.GetString221(), StringTable.gb(), OnOpenChartWindow) });
                // Price-level items need an instrument and both Zoom and Instrument.Bid above zero.
                // When Zoom is below Low(), the first pair of kinds is used, otherwise the second
                // pair.
                if (Chart.Instrument != null && Chart.Zoom > 0d && Chart.Instrument.Bid > 0d) {
                    // Both level handlers below share this one holder, filled with the Zoom value
                    // read while the menu opens.
                    ValueHolder price = new ValueHolder();
                    bool below = Chart.Zoom < Chart.Instrument.Bid;
                    price.Value = Chart.Zoom;
                    string priceText = Chart.Instrument.FormatPrice(price.Value);
                    chartMenu.DropDownItems.Add(MainForm.CreateSeparator());
                    // The below flag decides which of GetString657() and GetString656() starts
                    // each kind, so the two items always carry opposite prefixes. With Zoom 1.05
                    // and Bid 1.10, below is true and the first kind starts with GetString657().
                    string[] kinds = new string[] { (below ? StringTable.GetString657() : StringTable.GetString656()) + StringTable.GetString1222(), (below ? StringTable.GetString656() : StringTable.GetString657()) + StringTable.GetString1429() };
                    foreach (string kind in kinds) {
                        LevelItemHandler handler = new LevelItemHandler();
                        handler.Holder = price;
                        handler.Owner = this;
                        handler.Kind = kind;
                        // The visible text is the kind split into spaced words, a separator and
                        // the formatted price. The handler keeps the raw kind string.
                        chartMenu.DropDownItems.Add(new ToolStripMenuItem(string.Concat(CaseConverter.ToSpacedWords(handler.Kind), StringTable.GetString323(), priceText), (Image)null, handler.OnClick));
                    }
                }
                ToolStripMenuItem undoItem = CreateMenuItem(StringTable.Yl(), StringTable.aOH(), UndoChart, false);
                undoItem.Enabled = Chart.HasUndo();
                // Check states are read now, so they reflect the settings at the moment the menu
                // opens. The two items built with a null EventHandler appear in the menu but do
                // nothing when clicked.
                ContextMenu.Items.AddRange(new ToolStripItem[] {
                    chartMenu,
                    MainForm.CreateSeparator(),
                    undoItem,
                    MainForm.CreateSeparator(),
                    MainForm.CreateMenuItemWithShortcutText(StringTable.GetString216(), StringTable.Fi(), (EventHandler)null),
                    CreateMenuItem(StringTable.aOh(), StringTable.GetString18(), OnToggleOrderPanel, Host.settings.IslemPaneli),
                    CreateMenuItem(StringTable.Ff(), StringTable.aOI(), OnToggleSingleClick, Host.settings.TekTik),
                    CreateMenuItem(StringTable.FJ(), StringTable.eO(), OnShowSeriesSummary, false),
                    CreateMenuItem(StringTable.Fj(), StringTable.aOi(), OnShowIndicatorDialog, false),
                    Host.CreateExpertMenu(Chart),
                    MainForm.CreateSeparator(),
                    CreateMenuItem(StringTable.GetString258(), StringTable.aOJ(), SetFirstChartType, Chart.Settings.Tur == StringTable.GetString257()),
                    CreateMenuItem(StringTable.GetString260(), StringTable.aOj(), SetSecondChartType, Chart.Settings.Tur == StringTable.GetString259()),
                    CreateMenuItem(StringTable.GetString262(), StringTable.aOK(), SetThirdChartType, Chart.Settings.Tur == StringTable.GetString261()),
                    CreateMenuItem(StringTable.GetString264(), StringTable.aOk(), SetFourthChartType, Chart.Settings.Tur == StringTable.Fe()),
                    CreateMenuItem(StringTable.FG(), StringTable.GetString18(), ToggleLog, Chart.Settings.Log),
                    MainForm.CreateSeparator(),
                    timeframeMenu,
                    Host.BuildDynamicMenu(),
                    CreateMenuItem(StringTable.EM(), StringTable.GetString18(), ReloadChart, false),
                    MainForm.CreateSeparator(),
                    CreateMenuItem(StringTable.Fg(), StringTable.aOL(), ToggleGrid, Chart.Settings.Izgara),
                    CreateMenuItem(StringTable.GetString272(), StringTable.GetString18(), ToggleAutoScroll, Chart.Settings.OtoKaydir),
                    CreateMenuItem(StringTable.GetString274(), StringTable.GetString18(), ToggleScrolling, Chart.Settings.Kaydirma),
                    MainForm.CreateSeparator(),
                    MainForm.CreateMenuItemWithShortcutText(StringTable.eA(), StringTable.FO(), (EventHandler)null),
                    CreateMenuItem(StringTable.FH(), StringTable.aOl(), ToggleVolume, Chart.Settings.Hacim),
                    CreateMenuItem(StringTable.Fh(), StringTable.GetString18(), ToggleTradeLevels, Chart.Settings.IslemSeviyeleri),
                    CreateMenuItem(StringTable.Fo(), StringTable.GetString18(), OnToggleHistoryChart, Host.settings.GecmisGrafikte),
                    MainForm.CreateSeparator(),
                    CreateMenuItem(StringTable.GetString266(), StringTable.FP(), ScaleUp, false),
                    CreateMenuItem(StringTable.GetString268(), StringTable.GetString239(), ScaleDown, false),
                    CreateMenuItem(StringTable.Fp(), StringTable.aOM(), OnMoveHoverNext, false),
                    MainForm.CreateSeparator(),
                    CreateMenuItem(StringTable.GetString181(), StringTable.GetString18(), OnSaveChartImage, false),
                    MainForm.CreateSeparator(),
                    CreateMenuItem(StringTable.FQ(), StringTable.aOm(), OnShowChartSettings, false)
                });
            }

            private static bool IsNotSeparator(ToolStripItem item) {
                return !(item is ToolStripSeparator);
            }

            public void OnOpenChartWindow(object sender, EventArgs e) {
                Host.OpenOrderWindow(Chart.Instrument, (string)null);
            }

            public void UndoChart() {
                Chart.Undo();
            }

            private void OnToggleOrderPanel() {
                Host.ToggleOrderPanel();
            }

            private void OnToggleSingleClick() {
                Host.ToggleSingleClickMode();
            }

            public void OnShowSeriesSummary() {
                Host.ShowSeriesSummary(Chart);
            }

            public void OnShowIndicatorDialog() {
                Host.ShowIndicatorDialog(Chart);
            }

            public void SetFirstChartType() {
                Chart.Settings.Tur = StringTable.GetString257();
            }

            public void SetSecondChartType() {
                Chart.Settings.Tur = StringTable.GetString259();
            }

            public void SetThirdChartType() {
                Chart.Settings.Tur = StringTable.GetString261();
            }

            public void SetFourthChartType() {
                Chart.Settings.Tur = StringTable.Fe();
            }

            public void ToggleLog() {
                Chart.Settings.Log = !Chart.Settings.Log;
            }

            public void ReloadChart() {
                // Passing the chart's current Tf reloads it at the same period.
                Host.ChangeChartTimeframe(Chart, Chart.Settings.Tf);
            }

            public void ToggleGrid() {
                Chart.Settings.Izgara = !Chart.Settings.Izgara;
            }

            public void ToggleAutoScroll() {
                Chart.Settings.OtoKaydir = !Chart.Settings.OtoKaydir;
                if (Chart.Settings.OtoKaydir) {
                    Chart.ClearHover();
                }
            }

            public void ToggleScrolling() {
                Chart.Settings.Kaydirma = !Chart.Settings.Kaydirma;
            }

            public void ToggleVolume() {
                Chart.Settings.Hacim = !Chart.Settings.Hacim;
            }

            public void ToggleTradeLevels() {
                Chart.Settings.IslemSeviyeleri = !Chart.Settings.IslemSeviyeleri;
            }

            private void OnToggleHistoryChart() {
                Host.ToggleChart();
            }

            /// <summary>
            /// ChangeScale takes a signed step: +1 here and -1 in ScaleDown.
            /// </summary>
            public void ScaleUp() {
                Chart.ChangeScale(1);
            }

            public void ScaleDown() {
                Chart.ChangeScale(-1);
            }

            public void OnMoveHoverNext() {
                Chart.MoveHoverNext();
            }

            private void OnSaveChartImage() {
                Host.SaveChartImage();
            }

            public void OnShowChartSettings() {
                Host.ShowChartSettings(Chart);
            }

            private sealed class ToggleItemHandler {
                public ChartContextMenuBuilder Owner;
                public Action Callback;

                /// <summary>
                /// Activates Owner.Chart first, so the chart the menu was opened on is the active
                /// one while the callback runs. It then repaints that chart and refreshes the
                /// host's menu state so check marks follow the change.
                /// </summary>
                public void OnClick(object sender, EventArgs e) {
                    Owner.Host.chartHost2.ActivateDocument(Owner.Chart);
                    Callback();
                    Owner.Chart.Invalidate();
                    Owner.Host.RefreshMenuState();
                }
            }

            private sealed class TemplateItemHandler {
                public ChartContextMenuBuilder Owner;
                public string Timeframe;

                /// <summary>
                /// Activates the menu's chart before changing the timeframe, so the change is
                /// applied while that chart is the active one.
                /// </summary>
                public void OnClick(object sender, EventArgs e) {
                    Owner.Host.chartHost2.ActivateDocument(Owner.Chart);
                    Owner.Host.SetActiveTimeframe(Timeframe);
                }
            }

            /// <summary>
            /// Reference wrapper that lets several handlers share one price value.
            /// </summary>
            private sealed class ValueHolder {
                public double Value;
            }

            private sealed class LevelItemHandler {
                public ValueHolder Holder;
                public ChartContextMenuBuilder Owner;
                public string Kind;

                /// <summary>
                /// Records at the price captured when the menu opened, not at any price current at
                /// click time.
                /// </summary>
                public void OnClick(object sender, EventArgs e) {
                    Owner.Host.chartHost2.ActivateDocument(Owner.Chart);
                    Owner.Host.RecordTrade(Owner.Chart, Kind, Holder.Value);
                }
            }
        }

        /// <summary>
        /// Repaints one chart. When that chart is the active one, it also refreshes the info panel
        /// and status labels. GetSpread returns the instrument's HalfSpread.
        /// </summary>
        private sealed class GraphInvalidator {
            public Instrument Instrument;
            public MainForm Host;
            public ChartPanel Chart;

            public double GetSpread() {
                return Instrument.HalfSpread;
            }

            public void Refresh() {
                Chart.Invalidate();
                // The info panel is updated only for the chart returned by chartHost2.ActiveDocument and only
                // while the panel is visible. Both calls pass -1.
                if (Chart == Host.chartHost2.ActiveDocument && Host.infoPanel.Visible) {
                    Host.infoPanel.ShowDetails(Chart, -1);
                }
                // Status labels are refreshed only while Host.selectedIndex is negative.
                if (Chart == Host.chartHost2.ActiveDocument && Host.selectedIndex < 0) {
                    Host.UpdateStatusLabels(Chart, -1);
                }
            }
        }

        private sealed class AxisLabelFormatter {
            public Instrument Instrument;
            public CultureInfo Culture;

            /// <summary>
            /// Without an instrument, the value uses the captured culture's default numeric format;
            /// a null Culture falls back to the current culture. Otherwise Instrument.FormatPrice
            /// applies the instrument's own price format.
            /// </summary>
            public string Format(double value) {
                if (Instrument == null) {
                    return value.ToString(Culture);
                }
                return Instrument.FormatPrice(value);
            }
        }

        private sealed class SymbolMatcher {
            public string Symbol;

            /// <summary>
            /// Ordinal, case-insensitive comparison, so a symbol that differs only in letter case
            /// still matches.
            /// </summary>
            public bool Matches(Instrument item) {
                return string.Equals(item.Name, Symbol, StringComparison.OrdinalIgnoreCase);
            }
        }

        private sealed class ReloadBinder {
            public string Title;
            public MainForm Host;

            /// <summary>
            /// Adds a translated log entry with Title appended, skipped while the host is closing
            /// so nothing is logged during shutdown.
            /// </summary>
            public void Notify() {
                if (!Host.IsClosing) {
                    Host.AddLogEntry(Translations.Translate(StringTable.GetString319()), string.Concat(Translations.Translate(StringTable.aON()), StringTable.ds(), Title), StringTable.GetString324());
                }
            }
        }
    }
}
