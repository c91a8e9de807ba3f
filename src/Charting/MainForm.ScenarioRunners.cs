/*
 * Nested helper classes let MainForm run scripted scenarios against itself without user input. A
 * runner keeps an ordered list of Action steps and a WinForms Timer. Each tick runs one step, adds
 * its results to a StringBuilder log, and writes that log to a file under BasePath once the list
 * is exhausted, then closes the host form. Watcher objects with their own one-shot timers are
 * started before a call that opens a modal dialog. When they fire, they find the dialog among
 * Application.OpenForms by its translated title, screenshot it, and then accept or cancel it so
 * the blocked step can return.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using App;
using ZalvaRa.Ea;
using ZalvaRa.Terminal;
using Resources;

namespace Charting
{
    public partial class MainForm : Form
    {
        private sealed partial class ModalDialogHandler
        {
            private sealed partial class DialogWatcher
            {
                /// <summary>
                /// MenuFinder is evaluated up to twice; short-circuiting on null keeps the second
                /// call from dereferencing a missing item.
                /// </summary>
                public bool IsMenuItemMissingOrDisabled(string text)
                {
                    return MenuFinder(text) == null || !MenuFinder(text).Enabled;
                }

                /// <summary>
                /// Mirror of IsMenuItemMissingOrDisabled: true when the item is absent or currently
                /// enabled, false only for a present but disabled item.
                /// </summary>
                public bool IsMenuItemMissingOrEnabled(string text)
                {
                    return MenuFinder(text) == null || MenuFinder(text).Enabled;
                }

                /// <summary>
                /// One-shot handler: the timer is stopped and disposed first, so if the target
                /// dialog is not open yet this tick, nothing retries.
                /// </summary>
                public void OnTimerTick(object sender, EventArgs e)
                {
                    CheckTimer.Stop();
                    CheckTimer.Dispose();
                    // The filter delegate is created lazily on first use and reused afterwards.
                    if (targetDialogFilter == null)
                    {
                        targetDialogFilter = IsTargetDialog;
                    }
                    // Only a form whose title equals the translated caption and which is shown
                    // modally qualifies (see IsTargetDialog).
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(targetDialogFilter);
                    if (dialog == null)
                    {
                        return;
                    }
                    // First() throws if the dialog holds no NumericUpDown; the value set is a
                    // fixed test input.
                    NumericUpDown input = dialog.Controls.OfType<NumericUpDown>().First();
                    input.Value = 73m;
                    // Refresh repaints the new value before the screenshot is captured, so the
                    // image shows it.
                    dialog.Refresh();
                    Program.SaveFormScreenshot(dialog, Path.Combine(Owner.BaseTitle, StringTable.GetString4942()));
                    // Clicking the accept button ends the modal loop, returning control to the
                    // code that opened the dialog.
                    dialog.AcceptButton.PerformClick();
                }

                private static bool IsTargetDialog(Form form)
                {
                    // Title comparison uses the translation at call time, so it follows the
                    // current UI language.
                    return form.Text == Translations.Translate(StringTable.GetString696()) && form.Modal;
                }

                /// <summary>
                /// Holds the menu text to match plus references to its enclosing objects;
                /// MatchesMenuText suits use as a predicate over ToolStripMenuItem collections.
                /// </summary>
                private sealed class MenuItemMatcher
                {
                    public DialogWatcher Parent;
                    public ModalDialogHandler Host;
                    public string MenuText;

                    public bool MatchesMenuText(ToolStripMenuItem item)
                    {
                        // The stored text is translated on each call before an exact,
                        // case-sensitive comparison with the item text.
                        return item.Text == Translations.Translate(MenuText);
                    }
                }
            }
        }

        private sealed class NameMatcher2
        {
            public string ExpectedName;

            /// <summary>
            /// String == is an ordinal, case-sensitive comparison of Ad against ExpectedName; a
            /// null on both sides also counts as a match.
            /// </summary>
            public bool MatchesName(PNesne item)
            {
                return item.Ad == ExpectedName;
            }
        }

        /// <summary>
        /// Runs a scripted scenario around global variables and expert execution; Prepare,
        /// RunSearch, SaveReport, Finish and Cleanup are queued with AddStep and executed one per
        /// timer tick by OnTimerTick.
        /// </summary>
        private sealed class ScenarioRunner
        {
            public string BasePath;
            public StringBuilder Log;
            public List<Action> Steps;
            public int StepIndex;
            public string OutputPath;
            public Timer StepTimer;
            /// <summary>
            /// Value of a global variable captured in RunSearch before the expert runs; SaveReport
            /// logs it next to the later value and Cleanup uses it to restore or remove that
            /// variable.
            /// </summary>
            public double SavedValue;
            public Timer Timer;
            public MainForm Host;

            public void AddStep(Action step)
            {
                Steps.Add(step);
            }

            /// <summary>
            /// Seeds two global variables that Cleanup later removes again.
            /// </summary>
            public void Prepare()
            {
                GlobalDegiskenler.Ayarla(StringTable.GetString1432(), 1.5);
                GlobalDegiskenler.Ayarla(StringTable.GetString1433(), 42d);
                Host.ShowExpertCatalog();
                // A FormStartPosition of Manual is needed for Location to be honoured when the
                // form is shown; the x of -3000 keeps the window off-screen while screenshots can
                // still be taken.
                Host.VariableEditor.StartPosition = FormStartPosition.Manual;
                Host.VariableEditor.Location = new Point(-3000, 100);
                Log.AppendLine(StringTable.GetString4638() + Host.VariableEditor.Summary() + StringTable.GetString4639());
            }

            public void Finish()
            {
                // The screenshot is taken before the editor is closed, since Close ends the form
                // the capture needs.
                Program.SaveFormScreenshot(Host.VariableEditor, BasePath + StringTable.GetString4640());
                double value;
                // The first variable is read through TryGet and the second through Var, and both
                // are logged together with the editor summary.
                GlobalDegiskenler.TryGet(StringTable.GetString1432(), out value);
                Log.AppendLine(StringTable.GetString4641() + value + StringTable.GetString4642()
                    + GlobalDegiskenler.Var(StringTable.GetString1433()) + StringTable.GetString4643()
                    + Host.VariableEditor.Summary() + StringTable.GetString4644());
                Host.VariableEditor.Close();
            }

            public void RunSearch()
            {
                Host.ExtractEmbeddedResources();
                Host.RefreshSuggestions();
                // Only expert files for which IsScriptsPath is true are listed; the log also
                // records how many root nodes the outline tree has.
                List<string> files = ExpertCompiler.ListExpertFiles().Where(file => ExpertCompiler.IsScriptsPath(file)).ToList();
                Log.AppendLine(StringTable.GetString4645() + string.Join(StringTable.GetString333(), files.ToArray())
                    + StringTable.GetString4646() + Host.Outline.NavTree.Nodes.Count);
                // The value is stored in the SavedValue field so SaveReport and Cleanup can
                // compare it with or restore it after the expert changes it.
                GlobalDegiskenler.TryGet(StringTable.GetString4647(), out SavedValue);
                Host.RunExpert(Host.chartHost2.ActiveDocument, StringTable.GetString4648());
                Log.AppendLine(StringTable.GetString4649() + Host.Caption);
            }

            public void SaveReport()
            {
                double value;
                GlobalDegiskenler.TryGet(StringTable.GetString4647(), out value);
                ChartPanel chart = Host.chartHost2.ActiveDocument;
                // A null StatusText is replaced with a fallback string before one substring is
                // replaced with another, keeping the status text on one log entry.
                Log.AppendLine(StringTable.GetString4650() + SavedValue + StringTable.GetString1064() + value
                    + StringTable.GetString4651()
                    + (chart.StatusText ?? StringTable.GetString18()).Replace(StringTable.GetString453(), StringTable.GetString405())
                    + StringTable.GetString4652() + Host.PublicPanels.Count);
                Program.SaveFormScreenshot(Host, BasePath + StringTable.GetString4653());
                // The output file is written before the expert runs; Cleanup deletes it
                // afterwards.
                File.WriteAllText(OutputPath, StringTable.GetString4654());
                Host.RunExpert(chart, StringTable.GetString4655());
                Log.AppendLine(StringTable.GetString4656() + Host.Caption);
            }

            /// <summary>
            /// Reports two variables the scenario may have created, logging a placeholder for each
            /// one missing, then removes every test variable and puts the pre-run value back.
            /// </summary>
            public void Cleanup()
            {
                double first;
                double second;
                bool hasFirst = GlobalDegiskenler.TryGet(StringTable.GetString4657(), out first);
                bool hasSecond = GlobalDegiskenler.TryGet(StringTable.GetString4658(), out second);
                Log.AppendLine(StringTable.GetString4659() + (hasFirst ? first.ToString() : StringTable.GetString3900())
                    + StringTable.GetString4660() + (hasSecond ? second.ToString() : StringTable.GetString3900())
                    + StringTable.GetString4661());
                string[] names = new string[]
                {
                    StringTable.GetString1432(),
                    StringTable.GetString1433(),
                    StringTable.GetString4657(),
                    StringTable.GetString4658()
                };
                foreach (string name in names)
                {
                    GlobalDegiskenler.Remove(name);
                }
                // Only a positive saved value is written back; zero or a negative value makes the
                // variable be removed instead.
                if (SavedValue > 0d)
                {
                    GlobalDegiskenler.Ayarla(StringTable.GetString4647(), SavedValue);
                }
                else
                {
                    GlobalDegiskenler.Remove(StringTable.GetString4647());
                }
                // A failure to delete the output file is swallowed so the remaining cleanup still
                // runs.
                try
                {
                    File.Delete(OutputPath);
                }
                catch
                {
                }
                // Clearing the status text and invalidating repaints the chart without the text
                // the experts left.
                Host.chartHost2.ActiveDocument.StatusText = null;
                Host.chartHost2.ActiveDocument.Invalidate();
                // StepTimer is a separate field from Timer, the timer OnTimerTick drives.
                StepTimer.Stop();
            }

            /// <summary>
            /// Each tick resets the interval to 3000 ms, so only the first tick uses whatever
            /// interval the timer was created with.
            /// </summary>
            public void OnTimerTick(object sender, EventArgs e)
            {
                Timer.Interval = 3000;
                // Once every step has run, the log is written to BasePath plus a suffix and the
                // host form is closed; a failed write is ignored so Close still happens.
                if (StepIndex >= Steps.Count)
                {
                    Timer.Stop();
                    try
                    {
                        File.WriteAllText(BasePath + StringTable.GetString749(), Log.ToString());
                    }
                    catch
                    {
                    }
                    Host.Close();
                    return;
                }
                // StepIndex is advanced before the step runs, so an error log shows a one-based
                // number: a failure in the first step logs 1.
                Action step = Steps[StepIndex++];
                // Stopping the timer while a step runs keeps further ticks from starting the next
                // step while a modal dialog opened by the step pumps messages.
                Timer.Stop();
                try
                {
                    step();
                }
                catch (Exception ex)
                {
                    Log.AppendLine(StringTable.GetString3980() + StepIndex + StringTable.GetString401() + ex);
                }
                Timer.Start();
            }
        }

        /// <summary>
        /// Checks a control if it is a CheckBox and hands each direct child to OnControl.
        /// </summary>
        private sealed class CheckboxChecker
        {
            /// <summary>
            /// CheckRecursively reaches nested controls only if this delegate leads back to it.
            /// </summary>
            public Action<Control> OnControl;

            public void CheckRecursively(Control control)
            {
                CheckBox box = control as CheckBox;
                if (box != null)
                {
                    // Only CheckBox instances are changed; other control types are passed through
                    // untouched.
                    box.Checked = true;
                }
                foreach (Control child in control.Controls)
                {
                    OnControl(child);
                }
            }
        }

        /// <summary>
        /// Scenario for mail alerts, chart loading and expert activation; it changes several host
        /// settings and restores them from the Settings snapshot in RestoreSettings.
        /// </summary>
        private sealed class MailScenarioRunner
        {
            public string BasePath;
            public StringBuilder Log;
            /// <summary>
            /// Snapshot of settings taken before the run: Item1 to Item7 map to the mail-enabled
            /// flag, SMTP host, port, SSL flag, recipient, sender and theme setting; Item8 is the
            /// bar limit, Item9 the algorithm-on-chart-change flag and Item10 the data cache flag.
            /// </summary>
            public SettingsSnapshot<bool, string, int, bool, string, string, string, int, bool, bool> Settings;
            public List<Action> Steps;
            public int StepIndex;
            public Timer Timer;
            public MainForm Host;

            public void AddStep(Action step)
            {
                Steps.Add(step);
            }

            /// <summary>
            /// Sends one test message straight through MailSender, then copies the same server
            /// values into the host settings so the alert path uses them.
            /// </summary>
            public void ConfigureMailTest()
            {
                MailSettings mail = new MailSettings();
                mail.Host = StringTable.GetString4662();
                mail.Port = 2526;
                mail.EnableSsl = false;
                mail.ToAddress = StringTable.GetString4663();
                mail.FromAddress = StringTable.GetString4664();
                // A null result from Send is logged as a fallback string, so the log always holds
                // an entry for the send attempt.
                Log.AppendLine(StringTable.GetString4665()
                    + (MailSender.Send(mail, StringTable.GetString727(), StringTable.GetString4666()) ?? StringTable.GetString4667()));
                Host.settings.EpostaAcik = true;
                Host.settings.SmtpSunucu = StringTable.GetString4662();
                Host.settings.SmtpPort = 2526;
                Host.settings.SmtpSsl = false;
                Host.settings.EpostaKime = StringTable.GetString4663();
                Host.settings.EpostaKimden = StringTable.GetString4664();
                // Picks the first sorted symbol whose Bid is above zero; if there is none,
                // instrument is null and the next statement throws, and OnTimerTick logs that.
                Instrument instrument = Host.GetSortedSymbols().FirstOrDefault(HasPositiveValue);
                // The queued record's price is 1% above the bid, for example a Bid of 100 gives
                // 101, and the record uses the fixed test key that RunMailTest removes later.
                Host.pendingRecords.Add(new Dictionary<string, object>
                {
                    { StringTable.GetString661(), StringTable.GetString4668() },
                    { StringTable.GetString386(), instrument.DefaultName },
                    { StringTable.GetString1320(), StringTable.GetString4669() },
                    { StringTable.GetString659(), instrument.Bid * 1.01 }
                });
                // Only the chosen symbol is checked; the log then shows whether the test key
                // reached HistoryKeys.
                Host.CheckAlertThresholds(new HashSet<string> { instrument.DefaultName });
                Log.AppendLine(StringTable.GetString4670() + instrument.Name + StringTable.GetString4671()
                    + Host.HistoryKeys.Contains(StringTable.GetString4668()));
            }

            public void RunMailTest()
            {
                Log.AppendLine(StringTable.GetString4672() + Host.BaseTitle);
                // Despite its name, the predicate matches rows whose key field equals the test
                // value, so this removes the rows ConfigureMailTest queued.
                Host.pendingRecords.RemoveAll(IsNotTestRow);
                Host.HistoryKeys.Remove(StringTable.GetString4668());
                ChartPanel chart = Host.chartHost2.ActiveDocument;
                // The bar limit is lowered to 300 just for this LoadMore call and reset from
                // Settings.Item8 right after.
                CandleSeries.MaxBars = 300;
                int barCount = chart.Series.Bars.Count;
                // IsExhausted is cleared first so LoadMore is attempted even if the series was
                // already marked exhausted; the log records the bar count from before the call and
                // the flag from after it.
                chart.Series.IsExhausted = false;
                chart.Series.LoadMore();
                Log.AppendLine(StringTable.GetString4673() + barCount + StringTable.GetString4674() + chart.Series.IsExhausted);
                CandleSeries.MaxBars = Settings.Item8();
                Host.settings.VarsSema = StringTable.GetString2332();
                // Opens the fourth symbol in sorted order; First throws when fewer than four
                // symbols exist.
                Instrument instrument = Host.GetSortedSymbols().Skip(3).First();
                Host.OpenChart(instrument, null);
                Log.AppendLine(StringTable.GetString4675() + Host.chartHost2.ActiveDocument.Settings.Sema + StringTable.GetString4676());
                Program.SaveFormScreenshot(Host, BasePath + StringTable.GetString4677());
                // The chart opened for the theme check is removed again after its screenshot.
                Host.RemoveChart(Host.chartHost2.ActiveDocument);
            }

            public void RunAlgorithmTest()
            {
                ChartPanel chart = Host.chartHost2.ActiveDocument;
                // Takes the first expert file whose path contains the test name, ignoring case; if
                // none matches, file is null and loading depends on LoadExpertFile.
                string file = ExpertCompiler.ListExpertFiles().FirstOrDefault(ContainsTestName);
                ScriptRecord expert = Host.LoadExpertFile(file, false, false);
                // The chart's expert setting is pointed at the same file before the expert is
                // activated on it.
                chart.Settings.Uzman = new UzmanAyar { Dosya = file };
                Host.ActivateExpert(chart, expert);
                Host.DataCache(true);
                Host.settings.AlgoGrafikDegisince = true;
                Log.AppendLine(StringTable.GetString4678() + Host.ExtraMap.ContainsKey(chart) + StringTable.GetString4679() + Host.settings.AlgoAcik);
                // Switches to whichever of two timeframe values the chart is not using now, so the
                // timeframe always changes; the log before and after shows how AlgoAcik reacts.
                Host.SetActiveTimeframe(chart.Settings.Tf == StringTable.FX() ? StringTable.Fy() : StringTable.FX());
                Log.AppendLine(StringTable.GetString4680() + Host.settings.AlgoAcik + StringTable.GetString4681());
            }

            /// <summary>
            /// Stops the test expert, returns the timeframe to its first value and writes the
            /// snapshot values back.
            /// </summary>
            public void RestoreSettings()
            {
                ChartPanel chart = Host.chartHost2.ActiveDocument;
                Host.StopExpert(chart, 1);
                Host.SetActiveTimeframe(StringTable.FX());
                Host.settings.EpostaAcik = Settings.Item1();
                Host.settings.SmtpSunucu = Settings.Item2();
                Host.settings.SmtpPort = Settings.Item3();
                Host.settings.SmtpSsl = Settings.Item4();
                Host.settings.EpostaKime = Settings.Item5();
                Host.settings.EpostaKimden = Settings.Item6();
                Host.settings.VarsSema = Settings.Item7();
                // Item8 is left out here because RunMailTest already restored the bar limit.
                Host.settings.AlgoGrafikDegisince = Settings.Item9();
                Host.DataCache(Settings.Item10());
            }

            /// <summary>
            /// Same step loop as ScenarioRunner.OnTimerTick, with a 2500 ms interval after the
            /// first tick.
            /// </summary>
            public void OnTimerTick(object sender, EventArgs e)
            {
                Timer.Interval = 2500;
                if (StepIndex >= Steps.Count)
                {
                    Timer.Stop();
                    try
                    {
                        File.WriteAllText(BasePath + StringTable.GetString749(), Log.ToString());
                    }
                    catch
                    {
                    }
                    Host.Close();
                    return;
                }
                Action step = Steps[StepIndex++];
                Timer.Stop();
                try
                {
                    step();
                }
                catch (Exception ex)
                {
                    Log.AppendLine(StringTable.GetString3980() + StepIndex + StringTable.GetString401() + ex);
                }
                Timer.Start();
            }

            private static bool HasPositiveValue(Instrument instrument)
            {
                // Used with FirstOrDefault to skip symbols that have no bid yet.
                return instrument.Bid > 0d;
            }

            private static bool IsNotTestRow(Dictionary<string, object> row)
            {
                // True for rows whose key field equals the test value.
                return JsonHelper.GetString(row, StringTable.GetString661()) == StringTable.GetString4668();
            }

            private static bool ContainsTestName(string file)
            {
                // Ordinal, case-insensitive search for the test name anywhere in the path.
                return file.IndexOf(StringTable.GetString3337(), StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }

        /// <summary>
        /// Opens the settings dialog at a given starting index and arranges for it to be captured
        /// and cancelled.
        /// </summary>
        private sealed class OpenFormRunner
        {
            public MailScenarioRunner Owner;
            public int StartIndex;

            public void Start()
            {
                CancelDialogTimer watcher = new CancelDialogTimer();
                watcher.Owner = this;
                watcher.Scenario = Owner;
                // The watcher timer starts before the dialog opens, because ShowSettingsDialog
                // may block in a modal loop while timer ticks still arrive.
                watcher.Timer = new Timer { Interval = 900 };
                watcher.Timer.Tick += watcher.OnTimerTick;
                watcher.Timer.Start();
                // FocusedIndex is set before the dialog opens, so the dialog starts at StartIndex.
                Owner.Host.FocusedIndex = StartIndex;
                Owner.Host.ShowSettingsDialog();
            }

            /// <summary>
            /// One-shot watcher: it stops its timer on the first tick and does not look again if
            /// the dialog has not appeared yet.
            /// </summary>
            private sealed class CancelDialogTimer
            {
                public OpenFormRunner Owner;
                public MailScenarioRunner Scenario;
                public Timer Timer;

                public void OnTimerTick(object sender, EventArgs e)
                {
                    Timer.Stop();
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(IsCancelDialog);
                    if (dialog != null)
                    {
                        // The dialog is moved off-screen before its screenshot, and the file name
                        // includes StartIndex so captures for different indexes stay apart.
                        dialog.Location = new Point(-3000, 100);
                        Program.SaveFormScreenshot(dialog, Scenario.BasePath + StringTable.GetString4943() + Owner.StartIndex + StringTable.GetString164());
                        // Setting DialogResult on a modal form closes it, which lets
                        // ShowSettingsDialog return.
                        dialog.DialogResult = DialogResult.Cancel;
                    }
                }

                private static bool IsCancelDialog(Form form)
                {
                    return form.Text == Translations.Translate(StringTable.GetString225());
                }
            }
        }

        /// <summary>
        /// Two-phase timer handler that opens the trade report, captures its metrics, and closes
        /// the application.
        /// </summary>
        private sealed class ResultWindowWriter
        {
            public string BasePath;
            public Timer Timer;
            public int TickCount;
            public MainForm Host;

            public void OnTimerTick(object sender, EventArgs e)
            {
                TickCount++;
                // The first tick only opens the history window off-screen and lengthens the
                // interval to 2000 ms, giving it time to fill before the next tick reads it.
                if (TickCount == 1)
                {
                    Host.ShowHistory();
                    Host.TradeReportWindow.StartPosition = FormStartPosition.Manual;
                    Host.TradeReportWindow.Location = new Point(-3000, 100);
                    Timer.Interval = 2000;
                    return;
                }
                StringBuilder report = new StringBuilder(StringTable.GetString4682() + Host.TradeReportWindow.Text + StringTable.GetString4683());
                // Each metric key and value pair becomes one line in the report, after a header
                // holding the window title.
                foreach (KeyValuePair<string, string> entry in Host.TradeReportWindow.metrics)
                {
                    report.AppendLine(StringTable.GetString21() + entry.Key + StringTable.GetString2755() + entry.Value);
                }
                Program.SaveFormScreenshot(Host.TradeReportWindow, BasePath + StringTable.GetString4684());
                Host.TradeReportWindow.Close();
                // The timer is stopped before the file write and Host.Close, so no third tick
                // follows; a failed write is ignored.
                Timer.Stop();
                try
                {
                    File.WriteAllText(BasePath + StringTable.GetString749(), report.ToString());
                }
                catch
                {
                }
                Host.Close();
            }
        }

        /// <summary>
        /// Scenario for the trade history view; the Saved fields hold settings from before the run
        /// so RestoreSettings can put them back at the end.
        /// </summary>
        private sealed class HistoryScenarioRunner
        {
            public string BasePath;
            public StringBuilder Log;
            public string SavedKip;
            public string SavedPeriod;
            public long SavedStart;
            public long SavedEnd;
            public bool SavedGraphed;
            public List<Action> Steps;
            public int StepIndex;
            public Timer Timer;
            public MainForm Host;

            public void AddStep(Action step)
            {
                Steps.Add(step);
            }

            public void WriteSummary()
            {
                // Rows whose Tag is a string are left out; the rest are counted by the status text
                // in sub-item 4, which throws for a row with fewer than five sub-items.
                List<ListViewItem> items = Host.FocusedPane.Items.Cast<ListViewItem>().Where(IsNotTagged).ToList();
                Log.AppendLine(StringTable.GetString4685() + items.Count
                    + StringTable.GetString4686() + Host.HistoryDeals.Count
                    + StringTable.GetString4687() + items.Count(HasMUStatus)
                    + StringTable.GetString4688() + items.Count(HasMZStatus)
                    + StringTable.GetString4689() + items.Count(HasDefaultStatus));
                // Logs at most the last four rows; Math.Max keeps the skip count from going
                // negative, so 10 rows skip 6 and 2 rows skip 0.
                foreach (ListViewItem item in items.Skip(Math.Max(0, items.Count - 4)))
                {
                    string[] texts = item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(GetSubItemText).ToArray();
                    Log.AppendLine(StringTable.GetString21() + string.Join(StringTable.GetString1038(), texts));
                }
                Log.AppendLine(StringTable.GetString4690() + (Host.FocusedPane.Visible ? StringTable.GetString4692() : StringTable.GetString4691()));
                Program.SaveFormScreenshot(Host, BasePath + StringTable.GetString4693());
                // Sets a range of the last seven days in Unix milliseconds, a span of 604,800,000
                // ms, before reloading the history.
                Host.settings.GecmisBas = DateTimeOffset.UtcNow.AddDays(-7d).ToUnixTimeMilliseconds();
                Host.settings.GecmisBit = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                Host.settings.GecmisDonem = StringTable.GetString920();
                Host.LoadHistory();
            }

            /// <summary>
            /// The watcher timer starts before ShowDateRangeDialog, which can block in a modal loop
            /// while the watcher's tick still arrives to cancel it.
            /// </summary>
            public void StartMonitor()
            {
                HistoryDialogTimer watcher = new HistoryDialogTimer();
                watcher.Host = this;
                Log.AppendLine(StringTable.GetString4694() + Host.HistoryDeals.Count
                    + StringTable.GetString4695() + Host.FocusedPane.Items.Cast<ListViewItem>().Count(IsUntagged));
                watcher.Timer = new Timer { Interval = 900 };
                watcher.Timer.Tick += watcher.OnTimerTick;
                watcher.Timer.Start();
                Host.ShowDateRangeDialog();
                // After the dialog returns, the period is changed and the history reloaded
                // regardless of the dialog result.
                Host.settings.GecmisDonem = StringTable.GetString684();
                Host.LoadHistory();
            }

            public void ProcessGroups()
            {
                // Groups deals by the name field and takes the group with the most deals;
                // OrderByDescending is stable, so on a tie the group met first wins.
                IGrouping<string, Dictionary<string, object>> largest = Host.HistoryDeals
                    .GroupBy(GetRecordName)
                    .OrderByDescending(CountGroupItems)
                    .FirstOrDefault();
                // When no deals exist or the name is not found in the catalog, no chart is opened
                // and a fallback string is logged.
                Instrument instrument = largest != null ? Host.itemCatalog.Find(largest.Key) : null;
                Log.AppendLine(StringTable.GetString4696() + (instrument != null
                    ? instrument.Name + StringTable.GetString172() + largest.Count() + StringTable.GetString174()
                    : StringTable.GetString1726()));
                if (instrument != null)
                {
                    Host.SetChartLayout(StringTable.GetString608());
                    Host.OpenChart(instrument, null);
                }
                // The flag is cleared right before ToggleChart.
                Host.settings.GecmisGrafikte = false;
                Host.ToggleChart();
            }

            public void WriteSelection()
            {
                ChartPanel chart = Host.chartHost2.ActiveDocument;
                // Each value is guarded against a missing active chart; a hit count of -1 in the
                // log means there was no chart.
                Log.AppendLine(StringTable.GetString4697() + (chart != null ? chart.Settings.Kod : StringTable.GetString239())
                    + StringTable.GetString4698() + (chart != null && chart.TradeHistoryRows != null)
                    + StringTable.GetString4699() + (chart != null ? chart.HitCount : -1));
                Program.SaveFormScreenshot(Host, BasePath + StringTable.GetString4700());
            }

            /// <summary>
            /// Writes the saved history settings back; the chart flag is written inverted right
            /// before ToggleChart, the same set-then-toggle order ProcessGroups uses.
            /// </summary>
            public void RestoreSettings()
            {
                Host.settings.GecmisKip = SavedKip;
                Host.settings.GecmisDonem = SavedPeriod;
                Host.settings.GecmisBas = SavedStart;
                Host.settings.GecmisBit = SavedEnd;
                Host.settings.GecmisGrafikte = !SavedGraphed;
                Host.ToggleChart();
                Host.ToggleListViews();
            }

            /// <summary>
            /// Same step loop as the other runners: interval reset to 3000 ms, timer stopped while
            /// a step runs, errors logged by one-based step number.
            /// </summary>
            public void OnTimerTick(object sender, EventArgs e)
            {
                Timer.Interval = 3000;
                if (StepIndex >= Steps.Count)
                {
                    Timer.Stop();
                    try
                    {
                        File.WriteAllText(BasePath + StringTable.GetString749(), Log.ToString());
                    }
                    catch
                    {
                    }
                    Host.Close();
                    return;
                }
                Action step = Steps[StepIndex++];
                Timer.Stop();
                try
                {
                    step();
                }
                catch (Exception ex)
                {
                    Log.AppendLine(StringTable.GetString3980() + StepIndex + StringTable.GetString401() + ex);
                }
                Timer.Start();
            }

            /// <summary>
            /// Rows tagged with a string are excluded from the counts and the listing.
            /// </summary>
            private static bool IsNotTagged(ListViewItem item)
            {
                return !(item.Tag is string);
            }

            private static bool HasMUStatus(ListViewItem item)
            {
                return item.SubItems[4].Text == StringTable.GetString1288();
            }

            private static bool HasMZStatus(ListViewItem item)
            {
                return item.SubItems[4].Text == StringTable.GetString1298();
            }

            private static bool HasDefaultStatus(ListViewItem item)
            {
                return item.SubItems[4].Text == StringTable.GetString18();
            }

            private static string GetSubItemText(ListViewItem.ListViewSubItem subItem)
            {
                return subItem.Text;
            }

            /// <summary>
            /// Same test as IsNotTagged; it is used for the row count StartMonitor logs.
            /// </summary>
            private static bool IsUntagged(ListViewItem item)
            {
                return !(item.Tag is string);
            }

            /// <summary>
            /// The key comes from the deal's name field, read through JsonHelper.
            /// </summary>
            private static string GetRecordName(Dictionary<string, object> row)
            {
                return JsonHelper.GetString(row, StringTable.GetString386());
            }

            private static int CountGroupItems(IGrouping<string, Dictionary<string, object>> group)
            {
                return group.Count();
            }

            /// <summary>
            /// One-shot watcher for the date range dialog: it screenshots the dialog and cancels it
            /// so StartMonitor can go on.
            /// </summary>
            private sealed class HistoryDialogTimer
            {
                public HistoryScenarioRunner Host;
                public Timer Timer;

                public void OnTimerTick(object sender, EventArgs e)
                {
                    // Stopped at once, so only one lookup is made; a dialog that opens after this
                    // tick stays open.
                    Timer.Stop();
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(IsTargetForm);
                    if (dialog != null)
                    {
                        Program.SaveFormScreenshot(dialog, Host.BasePath + StringTable.GetString4944());
                        dialog.DialogResult = DialogResult.Cancel;
                    }
                }

                private static bool IsTargetForm(Form form)
                {
                    // Matches by translated title alone, unlike DialogWatcher, which also requires
                    // a modal form.
                    return form.Text == Translations.Translate(StringTable.GetString1281());
                }
            }
        }

        private sealed partial class InitializeContext
        {
            public string BasePath;
            public StringBuilder Log;
            public List<Action> Steps;
            public int StepIndex;
            public Timer StepTimer;
            public string OutputPath;
            /// <summary>
            /// The static delegate fields below hold reusable predicates and selectors for menu
            /// items, instruments and dictionary rows.
            /// </summary>
            public HashSet<string> ExistingKeys;
            public MainForm Host;
            private static Predicate<ToolStripItem> separatorFilter;
            private static Func<ToolStripItem, string> itemTextSelector;
            private static Func<Instrument, string> orderIdSelector;
            private static Func<Instrument, string> orderNameSelector;
            private static Func<object, Dictionary<string, object>> asDictionary;
            private static Func<Dictionary<string, object>, bool> isNotNull;
            private static Func<Dictionary<string, object>, string> keyTextSelector;

            public void AddStep(Action step)
            {
                Steps.Add(step);
            }
        }
    }
}
