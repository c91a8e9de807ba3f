/*
 * Runs a timed sequence of UI capture steps and builds the menus and background callbacks of the
 * main charting window. PresetTimerSetup's OnTimerTick calls each entry in Steps in turn and
 * screenshots the form that entry returns on the following tick. Some steps inject a synthetic map
 * entry to test list-view repaint regions, or count dark pixels to tell regular from bold text.
 * RestoreSettings puts back the map that CapturePage saved. The other nested classes each hold the
 * fields that a menu handler, thread callback or dispatch delegate needs: theme and timeframe
 * menus, lazily filled instrument submenus, layout insertion, the about-text fetch, update checks
 * and save-completion logging.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using App;
using ZalvaRa.Terminal;
using Resources;

namespace Charting
{
    public partial class MainForm : Form
    {
        private sealed partial class PresetTimerSetup
        {
            /// <summary>
            /// Replaces the owner's map with a copy holding one extra entry and changes some list
            /// cells. It then logs three checks: whether the left dock's pending update rectangle
            /// covers the found row and the selected row vertically, and whether the changed cell
            /// text agrees with the selected row and with the formatted numeric value.
            /// </summary>
            public Form CapturePage()
            {
                // Shows the toolbox and selects the first page before any lookup, so the left dock
                // list is visible and laid out when its row bounds are measured below.
                Owner.settings.ToolboxAcik = true;
                Owner.ApplyPanelVisibility();
                Owner.BackupWorkspace.SelectPage(0);

                // Tries a named instrument first, then falls back to the first sorted instrument
                // with positive Volume; gr is null when neither exists.
                Instrument gr = Owner.itemCatalog.Find(StringTable.GetString604()) ?? Owner.itemCatalog.SortedInstruments.FirstOrDefault(delegate(Instrument q) { return q.Volume > 0; });
                // With no instrument or no map there is nothing to inject, so the step logs a
                // failed entry but still returns Owner for the timer to screenshot.
                if (gr == null || Owner.StateMap == null)
                {
                    LogEntry(StringTable.GetString3860(), false, StringTable.GetString1726());
                    return Owner;
                }

                // Keeps a reference to the original map before it is replaced, so RestoreSettings
                // can put it back.
                Values = Owner.StateMap;

                // The injected key goes into a new dictionary, so the original map held in Values
                // is left unchanged.
                Dictionary<string, object> ayar = new Dictionary<string, object>(Owner.StateMap);
                // The synthetic entry uses gr.Bid + 0.0002 (a bid of 1.1000 gives 1.1002) and
                // the current Unix time in milliseconds as a double.
                ayar[StringTable.GetString582()] = new object[] { new Dictionary<string, object> {
                    { StringTable.GetString661(), StringTable.GetString3861() },
                    { StringTable.GetString707(), gr.Name },
                    { StringTable.GetString662(), StringTable.GetString3862() },
                    { StringTable.GetString386(), gr.DefaultName },
                    { StringTable.GetString654(), StringTable.GetString650() },
                    { StringTable.GetString353(), 0.01 },
                    { StringTable.GetString708(), gr.Multiplier },
                    { StringTable.GetString1239(), gr.Bid + 0.0002 },
                    { StringTable.GetString687(), 0.0 },
                    { StringTable.GetString1247(), (double)DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() },
                    { StringTable.GetString1240(), 0.0 },
                    { StringTable.GetString1241(), 0.0 }
                } };
                // Swaps in the extended map and rebuilds the rows. Update then flushes pending
                // painting, so later update regions reflect only the changes that follow.
                Owner.StateMap = ayar;
                Owner.RefreshItems();
                Owner.DockLeft.Update();

                // Takes the first row whose Tag is a dictionary. First throws when no such row
                // exists, and OnTimerTick catches that and logs it as a step failure.
                ListViewItem sec = Owner.DockLeft.Items.Cast<ListViewItem>().First(delegate(ListViewItem q) { return q.Tag is Dictionary<string, object>; });
                // Writes new text into columns 11 and 8 of the found row and column 11 of the
                // selected row, then repaints the whole control so nothing is left pending.
                SortableListView.SetSubItemText(sec, 11, StringTable.GetString3863(), false);
                SortableListView.SetSubItemText(sec, 8, StringTable.GetString3864(), false);
                SortableListView.SetSubItemText(Owner.SelectedItem, 11, StringTable.GetString3863(), false);
                Owner.DockLeft.Invalidate();
                Owner.DockLeft.Update();

                // Refreshes only the rows tied to the instrument's DefaultName; the update
                // rectangle read next shows the area this call invalidated.
                Owner.RefreshChangedItems(new HashSet<string> { gr.DefaultName });

                UpdateRect rc;
                MainForm.GetUpdateRect(Owner.DockLeft.Handle, out rc, false);
                Rectangle srec = sec.Bounds;
                Rectangle trec = Owner.SelectedItem.Bounds;
                // A row counts as covered when the rectangle has positive width (MaxX > MinX) and
                // the row's top and bottom both lie within MinY..MaxY. For example, MinY 40 and
                // MaxY 80 cover a row spanning 44 to 60 but not one spanning 70 to 86.
                Func<Rectangle, bool> dikeyeSigiyor = delegate(Rectangle r)
                    { return rc.MaxX > rc.MinX && r.Top >= rc.MinY && r.Bottom <= rc.MaxY; };
                LogEntry(StringTable.GetString3865(), dikeyeSigiyor(srec),
                    StringTable.GetString3866() + rc.MinY + StringTable.GetString2361() + rc.MaxY +
                    StringTable.GetString3867() + srec.Top + StringTable.GetString2361() + srec.Bottom);
                LogEntry(StringTable.GetString3868(), dikeyeSigiyor(trec),
                    StringTable.GetString3869() + trec.Top + StringTable.GetString2361() + trec.Bottom);

                // Reads a value from the row's dictionary tag. The check passes only if both
                // column-11 texts are equal to each other and to Formatter.FormatNumber of that
                // value.
                double kyp = System.Convert.ToDouble(((Dictionary<string, object>)sec.Tag)[StringTable.GetString1245()]);
                LogEntry(StringTable.GetString3870(),
                    sec.SubItems[11].Text == Owner.SelectedItem.SubItems[11].Text && sec.SubItems[11].Text == Formatter.FormatNumber(kyp),
                    sec.SubItems[11].Text + StringTable.GetString405() + Owner.SelectedItem.SubItems[11].Text);

                // Flushes any remaining painting so the screenshot taken on the next tick shows
                // the final state.
                Owner.DockLeft.Update();
                return Owner;
            }

            /// <summary>
            /// Decides whether the selected row is drawn in regular or bold type. It counts dark
            /// pixels in the captured row and compares that count with counts from rendering the
            /// same text off-screen in each style.
            /// </summary>
            public Form CaptureFontSample()
            {
                Rectangle rec = Owner.SelectedItem.Bounds;
                // With more than one column, the width is the sum of the first four column widths;
                // otherwise the row's own width is used.
                int gerekenGen = Owner.DockLeft.Columns.Count > 1
                    ? Owner.DockLeft.Columns[0].Width + Owner.DockLeft.Columns[1].Width + Owner.DockLeft.Columns[2].Width + Owner.DockLeft.Columns[3].Width
                    : rec.Width;
                // The sample area starts at x = 24 and is 30 pixels narrower than the smaller
                // width. For example, a row width of 600 and columns of 150+80+90+100 = 420 give a
                // rectangle 390 wide.
                Rectangle rt = new Rectangle(24, rec.Top, Math.Min(rec.Width, gerekenGen) - 30, rec.Height);

                // Counts pixels whose R+G+B sum is under 300. The loops stop at the bitmap's
                // edges, so a rectangle that reaches past the image is clipped rather than read
                // out of range.
                Func<Bitmap, Rectangle, int> koyuPiksel = delegate(Bitmap map, Rectangle r)
                {
                    int say = 0;
                    for (int x = r.Left; x < r.Right && x < map.Width; x++)
                        for (int y = r.Top; y < r.Bottom && y < map.Height; y++)
                        {
                            Color px = map.GetPixel(x, y);
                            if (px.R + px.G + px.B < 300)
                                say++;
                        }
                    return say;
                };

                int hamPiksel;
                // Renders the whole dock control to a bitmap, counts dark pixels inside rt and
                // saves the capture to OutputDirectory before the bitmap is disposed.
                using (Bitmap bmp = new Bitmap(Owner.DockLeft.Width, Owner.DockLeft.Height))
                {
                    Owner.DockLeft.DrawToBitmap(bmp, new Rectangle(0, 0, Owner.DockLeft.Width, Owner.DockLeft.Height));
                    hamPiksel = koyuPiksel(bmp, rt);
                    bmp.Save(Path.Combine(OutputDirectory, StringTable.GetString3871()));
                }

                // Draws the selected item's text in the dock font with the given style onto a
                // bitmap the size of rt, cleared to the item's back colour. It returns that
                // bitmap's dark-pixel count; NoPrefix keeps ampersands as literal characters.
                Func<FontStyle, int> regexPiksel = delegate(FontStyle f)
                {
                    using (Bitmap map = new Bitmap(rt.Width, rt.Height))
                    using (Graphics g = Graphics.FromImage(map))
                    using (Font font = new Font(Owner.DockLeft.Font, f))
                    {
                        g.Clear(Owner.SelectedItem.BackColor);
                        TextRenderer.DrawText(g, Owner.SelectedItem.Text, font, new Rectangle(0, 0, rt.Width, rt.Height), Owner.SelectedItem.ForeColor, TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
                        return koyuPiksel(map, new Rectangle(0, 0, rt.Width, rt.Height));
                    }
                };
                int regular = regexPiksel(FontStyle.Regular);
                int bold = regexPiksel(FontStyle.Bold);

                // Passes only when the captured count is strictly closer to the regular count, so
                // a tie fails. For example, captured 500, regular 480 and bold 620 pass, because
                // 20 < 120.
                LogEntry(StringTable.GetString3872(), Math.Abs(hamPiksel - regular) < Math.Abs(hamPiksel - bold), StringTable.GetString3873() + hamPiksel + StringTable.GetString3874() + regular + StringTable.GetString3875() + bold);
                return Owner;
            }

            /// <summary>
            /// Undoes CapturePage's map swap and clears SelectedText. It does nothing when
            /// CapturePage returned before saving Values.
            /// </summary>
            public Form RestoreSettings()
            {
                if (Values != null)
                {
                    Owner.StateMap = Values;
                    Owner.SelectedText = null;
                    Owner.RefreshItems();
                }
                return Owner;
            }

            /// <summary>
            /// Each tick first screenshots the form the previous step returned, then advances
            /// StepIndex and runs the next step. A StepIndex below zero skips the screenshot on the
            /// first tick.
            /// </summary>
            public void OnTimerTick(object sender, EventArgs e)
            {
                // The file name starts with the one-based step number, so step 0 is saved as
                // number 1, followed by a separator, the step key and a suffix.
                if (StepIndex >= 0 && CurrentForm != null)
                    Program.SaveFormScreenshot(CurrentForm, Path.Combine(OutputDirectory, (StepIndex + 1).ToString(StringTable.GetString1017()) + StringTable.GetString239() + Steps[StepIndex].Key + StringTable.GetString164()));
                StepIndex++;
                // Once the last step has been screenshotted, the timer stops, the accumulated Log
                // is written out with write errors ignored, and the owner closes.
                if (StepIndex >= Steps.Count)
                {
                    StepTimer.Stop();
                    try
                    {
                        File.WriteAllText(Path.Combine(OutputDirectory, StringTable.GetString3609()), Log.ToString());
                    }
                    catch { }
                    Owner.Close();
                    return;
                }
                // A step that throws is logged with its key and the exception. CurrentForm becomes
                // null, so the next tick takes no screenshot for it and the sequence continues.
                try
                {
                    CurrentForm = Steps[StepIndex].Value();
                }
                catch (Exception ex)
                {
                    Log.AppendLine(Steps[StepIndex].Key + StringTable.GetString3610() + ex);
                    CurrentForm = null;
                }
                // Every step gets a fixed 1.5-second interval, giving the returned form time to
                // repaint before the next tick captures it.
                StepTimer.Interval = 1500;
            }

            private static string PrefixWithTag(string text)
            {
                return StringTable.GetString3876() + text;
            }

            private static bool IsNamedDropDown(ToolStripDropDownItem item)
            {
                return item.Name == StringTable.GetString286();
            }

            private static string NameOrSeparator(ToolStripItem item)
            {
                if (!(item is ToolStripSeparator))
                    return item.Name;
                return StringTable.GetString239();
            }

            /// <summary>
            /// True when the setting's Tur appears in ChartObjectTypes.AllTypes; IsTrackedSetting
            /// below applies the same test.
            /// </summary>
            private static bool IsTrackedType(NesneAyar setting)
            {
                return ChartObjectTypes.AllTypes.Contains(setting.Tur);
            }

            private static bool IsTrackedSetting(NesneAyar setting)
            {
                return ChartObjectTypes.AllTypes.Contains(setting.Tur);
            }

            private static bool IsNamedItemOne(ToolStripItem item)
            {
                return item.Name == StringTable.GetString151();
            }

            private static bool IsNamedItemTwo(ToolStripItem item)
            {
                return item.Name == StringTable.GetString286();
            }

            private static bool IsNamedItemThree(ToolStripItem item)
            {
                return item.Name == StringTable.GetString284();
            }

            private static string GetItemName(ToolStripItem item)
            {
                return item.Name;
            }

            /// <summary>
            /// True only for items that are both Available and currently placed on the overflow.
            /// </summary>
            private static bool IsVisibleOverflow(ToolStripItem item)
            {
                return item.Available && item.IsOnOverflow;
            }

            /// <summary>
            /// Linear search of DrawToolItems for an item whose Name matches exactly.
            /// </summary>
            private bool HasToolItem(string name)
            {
                return Owner.DrawToolItems.Any(delegate(ToolStripItem item) { return item.Name == name; });
            }

            private static bool IsNamedItemFour(ToolStripItem item)
            {
                return item.Name == StringTable.GetString141();
            }

            private static bool IsNamedItemFive(ToolStripItem item)
            {
                return item.Name == StringTable.GetString284();
            }

            private sealed class PrefixFilter
            {
                public PresetTimerSetup owner;
                public string prefix;

                public bool StartsWithPrefix(string text)
                {
                    // True when the stored prefix begins with the given text, so the argument is
                    // the shorter string.
                    return prefix.StartsWith(text);
                }
            }

            private sealed class DropDownNameFilter
            {
                public PresetTimerSetup owner;
                public string targetName;

                public bool MatchesTargetName(ToolStripDropDownItem item)
                {
                    return item.Name == targetName;
                }
            }

            private sealed class ExcludeListFilter
            {
                public PresetTimerSetup owner;
                public string[] excludedNames;

                public bool IsNotExcluded(string name)
                {
                    return !excludedNames.Contains(name);
                }
            }

            /// <summary>
            /// Holds the chart, candle samples, anchor index and price range shared by every call
            /// to CreateSetting.
            /// </summary>
            private sealed class ObjectSettingBuilder
            {
                public PresetTimerSetup owner;
                public ChartPanel chartPanel;
                public List<Candle> samples;
                public int baseIndex;
                public double maxValue;
                public double minValue;

                /// <summary>
                /// Times count backwards from baseIndex, so baseIndex must be at least the larger
                /// offset. Prices interpolate between minValue and maxValue: with min 1.10, max
                /// 1.20 and ratio 0.25, P1 is 1.125. textPosition 5 gives vertical 1 and horizontal
                /// 2; only 4 sets italic.
                /// </summary>
                public NesneAyar CreateSetting(int firstOffset, int secondOffset, double firstRatio, double secondRatio, string label, int textPosition)
                {
                    NesneAyar setting = new NesneAyar
                    {
                        Tur = StringTable.GetString121(),
                        Ad = StringTable.GetString4917() + label,
                        T1 = samples[baseIndex - firstOffset].Ts,
                        P1 = minValue + (maxValue - minValue) * firstRatio,
                        T2 = samples[baseIndex - secondOffset].Ts,
                        P2 = minValue + (maxValue - minValue) * secondRatio,
                        Renk = Color.Orange.ToArgb(),
                        CizgiMetni = label,
                        CizgiMetinDikey = textPosition / 3,
                        CizgiMetinYatay = textPosition % 3,
                        CizgiMetinItalik = textPosition == 4,
                        CizgiMetinRenk = Color.Magenta.ToArgb()
                    };
                    // The new setting is added to the chart panel's object list as well as being
                    // returned.
                    chartPanel.Settings.Nesneler.Add(setting);
                    return setting;
                }
            }
        }

        private sealed class PrefixNameMatcher
        {
            public string prefix;

            public bool IsNamedWithPrefix(ToolStripItem item)
            {
                // Matches only names equal to a fixed string followed by prefix, not names that
                // merely contain it.
                return item.Name == StringTable.GetString1398() + prefix;
            }
        }

        private sealed class ErrorDialogAction
        {
            public string message;
            public MainForm owner;

            /// <summary>
            /// Always logs the message. When a StartupArgument is set it stops there; otherwise it
            /// shows the message, sets AccountChanged and closes the owner.
            /// </summary>
            public void ShowErrorAndClose()
            {
                owner.AddLogEntry(Translations.Translate(StringTable.GetString1313()), message, StringTable.GetString320());
                if (Program.StartupArgument != null)
                    return;
                MessageDialogs.Show(owner, message, owner.Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                owner.AccountChanged = true;
                owner.Close();
            }
        }

        private sealed class KeyRemovalAction
        {
            public string key;
            public MainForm owner;

            public void RemoveKey(object state)
            {
                // Deletes key through the session's API client; the state argument is ignored.
                owner.session.apiClient.Delete(key);
            }
        }

        private sealed class MenuHandlers
        {
            public ToolStripMenuItem primaryThemeItem;
            public ToolStripMenuItem secondaryThemeItem;
            public ToolStripMenuItem tertiaryThemeItem;
            public Action themeChanged;
            public Action<string> themeSelected;
            public Func<string, string, bool, ToolStripButton> buttonFactory;
            public ToolStripDropDownButton viewButton;
            public ToolStripDropDownButton toolsButton;
            public ToolStripDropDownButton pageSelectButton;
            public MainForm owner;

            /// <summary>
            /// Each item is checked exactly when the current setting equals its string; a setting
            /// matching none leaves all three unchecked.
            /// </summary>
            public void UpdateThemeChecks()
            {
                primaryThemeItem.Checked = ThemeManager.themeSetting == StringTable.GetString3213();
                secondaryThemeItem.Checked = ThemeManager.themeSetting == StringTable.GetString2127();
                tertiaryThemeItem.Checked = ThemeManager.themeSetting == StringTable.GetString1163();
            }

            /// <summary>
            /// Saves ThemeManager.themeSetting as read after applying, rather than the argument,
            /// then notifies through themeChanged and invalidates every chart so each one repaints.
            /// </summary>
            public void ApplyTheme(string theme)
            {
                ThemeManager.ApplyTheme(theme);
                owner.settings.Tema = ThemeManager.themeSetting;
                owner.settings.Save();
                themeChanged();
                foreach (ChartPanel chart in owner.chartHost2.Charts)
                    chart.Invalidate();
            }

            /// <summary>
            /// The click handlers route through the themeSelected delegate rather than calling
            /// ApplyTheme directly.
            /// </summary>
            public void OnPrimaryThemeClick(object sender, EventArgs e)
            {
                themeSelected(StringTable.GetString3213());
            }

            public void OnSecondaryThemeClick(object sender, EventArgs e)
            {
                themeSelected(StringTable.GetString2127());
            }

            public void OnTertiaryThemeClick(object sender, EventArgs e)
            {
                themeSelected(StringTable.GetString1163());
            }

            public void OnViewButtonClick(object sender, EventArgs e)
            {
                owner.BuildProfileMenu(viewButton.DropDownItems);
            }

            public void OnToolsButtonClick(object sender, EventArgs e)
            {
                owner.BuildTemplatesMenu(toolsButton.DropDownItems);
            }

            /// <summary>
            /// The tooltip is the translated text, a separator and the shortcut. Tag holds the same
            /// string, and clicks run the captured onClick action.
            /// </summary>
            public ToolStripButton CreateToolButton(string name, string text, string shortcut, Action onClick)
            {
                ToolStripButton button = buttonFactory(name, text, false);
                button.Enabled = true;
                button.ToolTipText = Translations.Translate(text) + StringTable.GetString333() + shortcut;
                button.Tag = button.ToolTipText;
                button.Click += delegate { onClick(); };
                return button;
            }

            /// <summary>
            /// Rebuilt from scratch on each call. Every period code gets an item that is checked
            /// when the active chart's Tf matches and disabled when there is no active document. A
            /// separator and the tools submenu follow.
            /// </summary>
            public void RebuildPagesMenu(object sender, EventArgs e)
            {
                pageSelectButton.DropDownItems.Clear();
                ChartPanel active = owner.chartHost2.ActiveDocument;
                foreach (string period in TimeFrames.AllPeriodCodes)
                {
                    // Each click handler captures its own period code.
                    string code = period;
                    ToolStripMenuItem item = new ToolStripMenuItem(code + StringTable.GetString21() + Translations.Translate(TimeFrames.FormatPeriodLabel(code)))
                    {
                        Checked = active != null && active.Settings.Tf == code,
                        Enabled = active != null
                    };
                    item.Click += delegate { owner.SetActiveTimeframe(code); };
                    pageSelectButton.DropDownItems.Add(item);
                }
                pageSelectButton.DropDownItems.Add(new ToolStripSeparator());
                ToolStripMenuItem tools = new ToolStripMenuItem(Translations.Translate(StringTable.GetString3877())) { Name = StringTable.GetString3778() };
                owner.PopulateToolItems(tools.DropDownItems, tools.DropDown);
                pageSelectButton.DropDownItems.Add(tools);
            }
        }

        private sealed class SplitItemHandler
        {
            public ToolStripSplitButton splitButton;
            public string selectedKey;
            public MainForm owner;

            public void OnSplitItemClick(object sender, EventArgs e)
            {
                ChartPanel active = owner.chartHost2.ActiveDocument;
                // Toggles the mode: if the active document's PendingLabel already equals
                // selectedKey, the mode is cleared with null; otherwise it is set.
                owner.SetDrawingMode(active != null && active.PendingLabel == selectedKey ? null : selectedKey);
            }
        }

        private sealed class SplitItemSelector
        {
            public SplitItemHandler splitHandler;
            public string itemKey;

            /// <summary>
            /// Stores the chosen key on the shared handler so later clicks on the split button
            /// reuse it, updates the icon and tooltip, then toggles the mode in the same way as
            /// OnSplitItemClick.
            /// </summary>
            public void OnItemSelected(object sender, EventArgs e)
            {
                splitHandler.selectedKey = itemKey;
                splitHandler.splitButton.Image = IconFactory.GetIcon(itemKey);
                splitHandler.splitButton.ToolTipText = Translations.Translate(ChartObjectTypes.Translate(itemKey));
                ChartPanel active = splitHandler.owner.chartHost2.ActiveDocument;
                splitHandler.owner.SetDrawingMode(active != null && active.PendingLabel == itemKey ? null : itemKey);
            }
        }

        private sealed class PageSelector
        {
            public MenuHandlers themeMenu;
            public string pageKey;

            public void OnPageMenuSelected(object sender, EventArgs e)
            {
                themeMenu.owner.SetActiveTimeframe(pageKey);
            }
        }

        private sealed class DropDownBinding
        {
            public MainForm owner;
            public ToolStripDropDownItem dropDownMenu;

            /// <summary>
            /// Groups instruments not listed in GizliSemboller by Suffix, using a default group
            /// name when the suffix is empty. groupNames keeps groups in first-seen order.
            /// </summary>
            public void PopulateMenus(object sender, EventArgs e)
            {
                List<string> groupNames = new List<string>();
                Dictionary<string, List<Instrument>> groups = new Dictionary<string, List<Instrument>>();
                // The lock covers only the catalog walk; menu items are built afterwards from the
                // collected lists.
                lock (owner.itemCatalog.SyncRoot)
                {
                    foreach (Instrument item in owner.itemCatalog.SortedInstruments)
                    {
                        if (owner.settings.GizliSemboller.Contains(item.DefaultName))
                            continue;
                        string group = item.Suffix.Length > 0 ? item.Suffix : StringTable.GetString833();
                        List<Instrument> members;
                        if (!groups.TryGetValue(group, out members))
                        {
                            members = new List<Instrument>();
                            groups[group] = members;
                            groupNames.Add(group);
                        }
                        members.Add(item);
                    }
                }

                List<ToolStripItem> groupItems = new List<ToolStripItem>();
                foreach (string name in groupNames)
                {
                    ToolStripMenuItem groupMenu = new ToolStripMenuItem(name);
                    List<Instrument> members = groups[name];
                    bool loaded = false;
                    // A disabled placeholder gives the submenu something to open. On first opening
                    // it is replaced by one entry per member, and the per-group loaded flag keeps
                    // that replacement from happening twice.
                    groupMenu.DropDownItems.Add(new ToolStripMenuItem(StringTable.GetString789()) { Enabled = false });
                    groupMenu.DropDownOpening += delegate
                    {
                        if (loaded)
                            return;
                        loaded = true;
                        List<ToolStripItem> entries = new List<ToolStripItem>();
                        foreach (Instrument member in members)
                        {
                            Instrument target = member;
                            ToolStripMenuItem entry = new ToolStripMenuItem(target.Name);
                            entry.Click += delegate { owner.OpenChart(target, null); };
                            entries.Add(entry);
                        }
                        groupMenu.DropDownItems.Clear();
                        groupMenu.DropDownItems.AddRange(entries.ToArray());
                    };
                    groupItems.Add(groupMenu);
                }

                List<ToolStripItem> items = new List<ToolStripItem>();
                // Puts at most 64 entries from GetSortedSymbols first; a separator is added only
                // when both these entries and the groups exist.
                foreach (Instrument recent in owner.GetSortedSymbols())
                {
                    if (items.Count >= 64)
                        break;
                    Instrument target = recent;
                    ToolStripMenuItem item = new ToolStripMenuItem(target.Name);
                    item.Click += delegate { owner.OpenChart(target, null); };
                    items.Add(item);
                }
                if (items.Count > 0 && groupItems.Count > 0)
                    items.Add(new ToolStripSeparator());
                items.AddRange(groupItems);

                dropDownMenu.DropDownItems.Clear();
                // An empty result leaves a single disabled item in the menu.
                if (items.Count == 0)
                {
                    dropDownMenu.DropDownItems.Add(new ToolStripMenuItem(Translations.Translate(StringTable.GetString1466())) { Enabled = false });
                    return;
                }
                dropDownMenu.DropDownItems.AddRange(items.ToArray());
            }
        }

        private sealed class LayoutContext
        {
            public List<string> items;

            /// <summary>
            /// Never adds a duplicate. If after is found, the item goes directly after it;
            /// otherwise it goes before any trailing run of one marker string M. For example,
            /// inserting c into [a, b, M, M] gives [a, b, c, M, M].
            /// </summary>
            public void InsertAfter(string item, string after)
            {
                if (items.Contains(item))
                    return;
                int index = after != null ? items.IndexOf(after) : -1;
                if (index >= 0)
                {
                    items.Insert(index + 1, item);
                    return;
                }
                int position = items.Count;
                while (position > 0 && items[position - 1] == StringTable.GetString239())
                    position--;
                items.Insert(position, item);
            }
        }

        private sealed class AboutFormHolder
        {
            public Form Window;
        }

        private sealed class AboutDialogParts
        {
            public Button CloseButton;
        }

        private sealed class TextLoader
        {
            public AboutDialogParts buttonHolder;
            public AboutFormHolder windowHolder;
            public TextBox outputBox;
            public MainForm owner;

            /// <summary>
            /// Fetches text in the current language and keeps the default string if the call fails.
            /// It then updates the box through the window's dispatcher, skipping the update if the
            /// window is disposed or the text is empty.
            /// </summary>
            public void LoadTextAsync(object state)
            {
                string text = StringTable.GetString18();
                try
                {
                    text = JsonHelper.GetString(JsonHelper.AsDictionary(owner.session.apiClient.GetWithHeader(StringTable.GetString3422(), Translator.CurrentLanguage)), StringTable.GetString344()).Trim();
                }
                catch { }
                UiDispatch.BeginInvokeSafe(windowHolder.Window, delegate
                {
                    if (windowHolder.Window.IsDisposed || text.Length == 0)
                        return;
                    outputBox.Text = text.Replace(StringTable.GetString327(), StringTable.GetString453()).Replace(StringTable.GetString453(), StringTable.GetString327());
                    // The last character's line index is zero-based, so the vertical scrollbar
                    // appears only for eight or more lines.
                    outputBox.ScrollBars = outputBox.GetLineFromCharIndex(outputBox.TextLength) > 6 ? ScrollBars.Vertical : ScrollBars.None;
                    outputBox.Visible = true;
                    // Enlarges the window and moves the close button down to make room for the
                    // now-visible text box.
                    windowHolder.Window.ClientSize = new Size(440, 288);
                    buttonHolder.CloseButton.Top = 250;
                    outputBox.Select(0, 0);
                });
            }
        }

        private sealed class BackgroundCheckContext
        {
            public MainForm owner;
            public bool forceShow;

            /// <summary>
            /// Runs the update check with the server URL and keeps any exception message. Results
            /// are applied through the owner's dispatcher and ignored once the owner is closing.
            /// </summary>
            public void CheckVersion(object state)
            {
                Updater.UpdateInfo info = null;
                string error = null;
                try
                {
                    info = Updater.CheckForUpdate(owner.server.Url);
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                }
                UiDispatch.BeginInvokeSafe(owner, delegate
                {
                    if (owner.IsClosing)
                        return;
                    if (info != null)
                    {
                        Updater.Latest = info;
                        owner.StatusExtra.Text = Translations.Translate(StringTable.GetString4918()) + StringTable.GetString323() + info.version;
                        owner.StatusExtra.Visible = true;
                        owner.AddLogEntry(Translations.Translate(StringTable.GetString319()), Translations.Translate(StringTable.GetString4918()) + StringTable.GetString323() + info.version, StringTable.GetString324());
                        // The version is recorded before the dialog opens, so later background
                        // checks do not show it again. A minimized window is restored first, to
                        // maximized when PencereMax is set.
                        if (forceShow || Updater.LastShownVersion != info.version)
                        {
                            Updater.LastShownVersion = info.version;
                            if (owner.WindowState == FormWindowState.Minimized)
                                owner.WindowState = owner.settings.PencereMax ? FormWindowState.Maximized : FormWindowState.Normal;
                            using (UpdateDialog dialog = new UpdateDialog(info))
                            {
                                dialog.ShowDialog(owner);
                            }
                        }
                    }
                    else if (forceShow)
                    {
                        // With no update info, a message appears only on a forced check: the error
                        // text with an exclamation icon, or a translated notice with the download
                        // URL and an information icon.
                        MessageDialogs.Show(owner,
                            error != null ? error : Translations.Translate(StringTable.GetString4919()) + StringTable.GetString172() + Updater.DownloadUrl() + StringTable.GetString174(),
                            Translations.Translate(StringTable.GetString4920()),
                            MessageBoxButtons.OK,
                            error != null ? MessageBoxIcon.Exclamation : MessageBoxIcon.Information);
                    }
                });
            }
        }

        private sealed class SaveCompletion
        {
            public string errorMessage;
            public object[] savedArgs;
            public long itemCount;
            public MainForm owner;

            /// <summary>
            /// When savedArgs is set, the catalog, charts, symbol list and expert files are
            /// refreshed before logging. An error is logged on its own; otherwise a success entry
            /// names the user, falling back to UserCode when FullUserName is empty, then the server
            /// and the item count.
            /// </summary>
            public void FinishSave()
            {
                if (savedArgs != null)
                {
                    owner.itemCatalog.Refresh(savedArgs);
                    owner.RestoreCharts();
                    owner.RebuildSymbolList();
                    owner.RefreshExpertFiles();
                }
                if (errorMessage != null)
                {
                    owner.AddLogEntry(Translations.Translate(StringTable.GetString1313()), errorMessage, StringTable.GetString320());
                    return;
                }
                owner.AddLogEntry(Translations.Translate(StringTable.GetString1313()),
                    StringTable.GetString644() + (owner.session.FullUserName.Length > 0 ? owner.session.FullUserName : owner.session.UserCode) +
                    StringTable.GetString645() + Translations.Translate(StringTable.GetString3878()) + StringTable.GetString323() + owner.server.Ad +
                    StringTable.GetString172() + itemCount + StringTable.GetString3879(),
                    StringTable.GetString324());
            }
        }

        private sealed class FailureReporter
        {
            public SaveCompletion completion;
            public Exception error;

            public void ShowFailure()
            {
                // Logs only the exception's message, with a different third argument from the
                // success entry in FinishSave.
                completion.owner.AddLogEntry(Translations.Translate(StringTable.GetString1313()), error.Message, StringTable.GetString409());
            }
        }

        private sealed partial class ModeSwitchHandler
        {
            public string Symbol;
            public MainForm Owner;
        }
    }
}
