/*
 * Nested helper classes for MainForm, most of them small objects that hold a few fields and expose
 * one method with the shape of an event handler, a `Func` callback or a queued step. CommandHost
 * runs a list of named steps on a WinForms timer, saves a screenshot of the form each step
 * returns, and writes a text log when the list is done. It also holds predicates, a weighted
 * average and label and series calculators that read CommandHost state. The request holders build
 * parameter dictionaries and call `session.apiClient`, and TimedAction runs such a call, times it
 * and posts the outcome back through `UiDispatch.BeginInvokeSafe`. Exporter, ExportStep,
 * InputSimulator and AddStep share one Exporter, whose Current order window they open, drive with
 * window messages, log and close, one queued action per timer tick.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Charting;
using App;
using ZalvaRa.Terminal;
using Resources;

namespace Charting
{
    public partial class MainForm : Form
    {
        private sealed partial class CommandHost
        {
            /// <summary>
            /// Reads the chart count at five points: at the start, after SwitchProfile plus removal
            /// of the last chart, and after each of three ChangeProfile calls that alternate
            /// between two profiles. It then deletes a stored chart and logs the counts. It returns
            /// Owner, so the caller receives a form. After SwitchProfile there must be at least one
            /// chart, because Count - 1 would otherwise be -1 and not a valid index.
            /// </summary>
            public Form BuildSummary()
            {
                int pataBas = Owner.chartHost2.Charts.Count;
                Owner.SwitchProfile(StringTable.aoX(), true);
                Owner.RemoveChart(Owner.chartHost2.Charts[Owner.chartHost2.Charts.Count - 1]);
                int pywZaman = Owner.chartHost2.Charts.Count;
                Owner.ChangeProfile(StringTable.GetString314());
                int pywJRS = Owner.chartHost2.Charts.Count;
                Owner.ChangeProfile(StringTable.aoX());
                int pywGFF = Owner.chartHost2.Charts.Count;
                Owner.ChangeProfile(StringTable.GetString314());
                int pataSon = Owner.chartHost2.Charts.Count;
                // The stored chart is deleted only after every count has been read, so the
                // deletion cannot change any logged number.
                ChartStorage.DeleteChart(StringTable.Jg(), StringTable.aoX());
                // Each later count is printed next to an earlier one it can be checked against,
                // which is why pataBas and pywZaman each appear twice. pywGFF sits beside pataBas,
                // and pywJRS and pataSon sit beside pywZaman.
                Log.AppendLine(StringTable.aox() + pataBas + StringTable.aoY() + pywZaman + StringTable.aoy() + pywJRS + StringTable.aoZ()
                    + pataBas + StringTable.aoz() + pywGFF + StringTable.aoZ() + pywZaman + StringTable.aPA() + pataSon);
                return Owner;
            }

            /// <summary>
            /// Each tick does three things: it saves a screenshot of the form built by the previous
            /// step, advances Counter, and then either finishes or runs the next MenuItems entry.
            /// Starting from Counter = -1, the first tick takes no screenshot and runs item 0. The
            /// second tick saves file number 1, named with item 0's key, and runs item 1.
            /// </summary>
            public void OnStepTimerTick(object sender, EventArgs e)
            {
                // The Counter >= 0 check skips the first tick. The null check skips steps that
                // threw. The file number is Counter + 1, so numbering starts at 1.
                if (Counter >= 0 && CurrentForm2 != null)
                    Program.SaveFormScreenshot(CurrentForm2, Path.Combine(this.OutputFolder, (Counter + 1).ToString(StringTable.jo()) + StringTable.GetString239() + this.MenuItems[Counter].Key + StringTable.GetString164()));
                Counter++;
                // This branch runs only after the last item's screenshot is taken. It stops the
                // timer, writes the log, calls OnComplete and closes Owner, in that order.
                if (Counter >= MenuItems.Count)
                {
                    RefreshTimer.Stop();
                    // A failed log write is swallowed so that OnComplete and the close still run.
                    try { File.WriteAllText(Path.Combine(OutputFolder, StringTable.aik()), Log.ToString()); } catch { }
                    OnComplete();
                    Owner.Close();
                    return;
                }
                // A step that throws is logged under its key and leaves CurrentForm2 null, so the
                // next tick saves no screenshot for it.
                try { CurrentForm2 = MenuItems[Counter].Value(); }
                catch (Exception ex) { Log.AppendLine(MenuItems[Counter].Key + StringTable.aiL() + ex); CurrentForm2 = null; }
                // The next tick, and with it the screenshot of the form just built, comes 1500 ms
                // after this step ran.
                RefreshTimer.Interval = 1500;
            }

            private static int GetTop(ColorPickerControl control) { return control.Top; }
            private static string GetText(ColorPickerControl control) { return control.Text; }
            /// <summary>
            /// The texts are compared with their translated forms, so these predicates match
            /// buttons and menu items under the current UI language.
            /// </summary>
            private static bool IsOkButton(Button button) { return button.Text == Translations.Translate(StringTable.uf()); }
            private static bool IsOpenMenuItem(ToolStripMenuItem item) { return item.Text == Translations.Translate(StringTable.GetString179()); }
            /// <summary>
            /// Separators have no meaningful Text, so a fixed table string stands in for them.
            /// </summary>
            private static string GetMenuItemText(ToolStripItem item) { return item is ToolStripSeparator ? StringTable.alO() : item.Text; }
            private static bool IsCloseMenuItem(ToolStripMenuItem item) { return item.Text == Translations.Translate(StringTable.FG()); }
            /// <summary>
            /// These settings predicates use an exact, case-sensitive string comparison of Tur
            /// against a table entry.
            /// </summary>
            private static bool IsTypeOne(NesneAyar setting) { return setting.Tur == StringTable.GetString129(); }
            private static bool IsTypeTwo(NesneAyar setting) { return setting.Tur == StringTable.ed(); }
            private static bool IsTypeThree(NesneAyar setting) { return setting.Tur == StringTable.eE(); }
            private static bool IsTypeTwoAlt(NesneAyar setting) { return setting.Tur == StringTable.ed(); }
            /// <summary>
            /// Unlike the predicates above, this one delegates to ChartObjectTypes.IsAliasToken
            /// instead of comparing against a single string.
            /// </summary>
            private static bool IsKnownType(NesneAyar setting) { return ChartObjectTypes.IsAliasToken(setting.Tur); }
            /// <summary>
            /// Linear weighted average of the count values ending at index, where the newest value
            /// gets weight count and the oldest gets weight 1. For count 3 and index 10 the result
            /// is (v(10)*3 + v(9)*2 + v(8)*1) / 6. Index must be at least count - 1, or values
            /// receives a negative index. A count of 0 gives 0/0, which is NaN.
            /// </summary>
            private static double WeightedAverage(Func<int, double> values, int count, int index)
            {
                double toplam = 0, agirlik = 0;
                for (int k = 0; k < count; k++) { toplam += values(index - k) * (count - k); agirlik += (count - k); }
                return toplam / agirlik;
            }

            /// <summary>
            /// Holds the row list so that a step can pick an entry in one ColorPickerControl by
            /// index. The index must be within Rows.
            /// </summary>
            private sealed class RowUpdater
            {
                public MainForm.CommandHost Owner;
                public List<ColorPickerControl> Rows;

                public void SetRowText(int index, string text)
                {
                    this.Rows[index].SelectByName(text);
                }
            }
            /// <summary>
            /// Interpolates a price between P2, at 0 percent, and P1, at 100 percent, formats it
            /// with the instrument's rules and hands it to FormatLevelLabel together with the level
            /// and the percent. For P2 = 100, P1 = 200 and percent = 61.8, the price is 100 + 100 *
            /// 0.618 = 161.8.
            /// </summary>
            private sealed class AxisLabeler
            {
                public MainForm.CommandHost Owner;
                public ChartPanel Data;
                public string FormatAxisLabel(double percent, int level)
                {
                    return this.Owner.CurrentObject.FormatLevelLabel(level, percent, this.Data.Instrument.FormatPrice(this.Owner.CurrentObject.P2 + (this.Owner.CurrentObject.P1 - this.Owner.CurrentObject.P2) * percent / 100.0));
                }
            }
            /// <summary>
            /// A null setting gives a fixed table string. Otherwise the text is built from Tur, the
            /// three formatted prices, the P1–P2 distance divided by Data.Resolution(), and
            /// ChartPanel.GetRatio. For P1 = 1.1000, P2 = 1.1050 and a Resolution of 0.0001, the
            /// distance term is 50.
            /// </summary>
            private sealed class SettingLabeler
            {
                public MainForm.CommandHost Owner;
                public ChartPanel Data;
                public string DescribeSetting(NesneAyar setting)
                {
                    return setting == null ? StringTable.alA() : setting.Tur + StringTable.GetString4932() + this.Data.Instrument.FormatPrice(setting.P1) + StringTable.GetString4933() + this.Data.Instrument.FormatPrice(setting.P2) + StringTable.GetString4934() + this.Data.Instrument.FormatPrice(setting.P3) + StringTable.GetString4935() + (Math.Abs(setting.P2 - setting.P1) / this.Data.Resolution()).ToString(StringTable.Kb()) + StringTable.GetString4936() + ChartPanel.GetRatio(setting).ToString(StringTable.hg());
                }
            }
            /// <summary>
            /// Computes values over Measurements. Averager is supplied from outside and has the
            /// same shape as WeightedAverage.
            /// </summary>
            private sealed class SeriesCalculator
            {
                public MainForm.CommandHost Owner;
                public List<Candle> Measurements;
                public int Period;
                public Func<Func<int, double>, int, int, double> Averager;
                public double ComputeSeriesValue(string name, int index)
                {
                    // First throws InvalidOperationException when no indicator has that Tur. When
                    // several match, the earliest wins.
                    GostergeAyar setting = this.Owner.Indicators.First((GostergeAyar indicator) => indicator.Tur == name);
                    // Each call recalculates the whole indicator and then picks one cell, so
                    // Period must be at least 1 and index must be in range.
                    return IndicatorCatalog.Calculate(this.Measurements, setting)[index][this.Period - 1];
                }

                /// <summary>
                /// Twice the 4-value average minus the 9-value average, both taken at the same
                /// index. With WeightedAverage as Averager, index must be at least 8.
                /// </summary>
                public double ComputeTrend(int index)
                {
                    return 2.0 * this.Averager(this.GetFirstValue, 4, index) - this.Averager(this.GetSecondValue, 9, index);
                }

                /// <summary>
                /// Both value readers return the C field of the candle at index. They are passed as
                /// method groups wherever a Func&lt;int, double&gt; is needed.
                /// </summary>
                public double GetFirstValue(int index)
                {
                    return this.Measurements[index].C;
                }
                public double GetSecondValue(int index)
                {
                    return this.Measurements[index].C;
                }
            }
        }
        /// <summary>
        /// Holds the state for one instrument and its panel, so that a single handler or predicate
        /// can act on them later.
        /// </summary>
        private sealed class ItemRemover
        {
            public Instrument Item;
            public ChartPanel Panel;
            public MainForm Owner;
            public string Key;
            /// <summary>
            /// The comparison is ordinal and ignores case, so "abc" matches "ABC".
            /// </summary>
            public bool MatchesKey(Instrument instrument)
            {
                return string.Equals(instrument.Name, this.Key, StringComparison.OrdinalIgnoreCase);
            }

            public double GetItemValue()
            {
                return this.Item.HalfSpread;
            }

            public void RefreshPanel()
            {
                Panel.Invalidate();
            }

            /// <summary>
            /// Has an event handler's signature. It removes this Panel from the owner's ItemsList.
            /// </summary>
            public void RemoveFromList(object sender, EventArgs e)
            {
                Owner.ItemsList.Remove(Panel);
            }
        }
        /// <summary>
        /// Each Fetch posts the stored Parameters to a fixed endpoint string and returns the raw
        /// response. It matches the Func&lt;object&gt; shape that TimedAction.Work expects.
        /// </summary>
        private sealed class SettingsFetcher
        {
            public Dictionary<string, object> Parameters;
            public MainForm Owner;
            public object Fetch()
            {
                return Owner.session.apiClient.Post(StringTable.GetString1059(), this.Parameters);
            }
        }
        private sealed class ProfileFetcher
        {
            public Dictionary<string, object> Parameters;
            public MainForm Owner;
            public object Fetch()
            {
                return Owner.session.apiClient.Post(StringTable.GetString2487(), this.Parameters);
            }
        }
        private sealed class HistoryFetcher
        {
            public Dictionary<string, object> Parameters;
            public MainForm Owner;
            public object Fetch()
            {
                return Owner.session.apiClient.Post(StringTable.GetString2489(), this.Parameters);
            }
        }
        /// <summary>
        /// Unlike the other fetchers, this one uses Put, and the caller chooses the endpoint
        /// through Name.
        /// </summary>
        private sealed class NamedFetcher
        {
            public Dictionary<string, object> Parameters;
            public string Name;
            public MainForm Owner;
            public object Fetch()
            {
                return Owner.session.apiClient.Put(Name, this.Parameters);
            }
        }
        /// <summary>
        /// Run matches the WaitCallback signature and ignores its state argument, so it can be
        /// queued on the thread pool. StartTime is set by whoever creates the object, so the
        /// elapsed time includes any time spent waiting in the queue.
        /// </summary>
        private sealed class TimedAction
        {
            public DateTime StartTime;
            public MainForm Owner;
            public string Title;
            public Func<object> Work;
            public void Run(object state)
            {
                var result = new TimedActionResult();
                result.Parent = this;
                result.ErrorMessage = null;
                object response = null;
                // A thrown exception is kept only as its message, and response stays null.
                try { response = this.Work(); }
                catch (Exception ex) { result.ErrorMessage = ex.Message; }
                // Elapsed time is measured whether Work succeeded or failed.
                result.ElapsedMs = (int)(DateTime.Now - this.StartTime).TotalMilliseconds;
                result.Output = JsonHelper.GetString(JsonHelper.AsDictionary(response), StringTable.aPa());
                // The response is handed to StoreRecordForSync even after a failure, when it is
                // still null.
                Owner.StoreRecordForSync(JsonHelper.AsDictionary(response));
                // Run can execute away from the UI thread, so the display of the outcome is posted
                // to the form's thread.
                UiDispatch.BeginInvokeSafe(Owner, result.ShowResult);
            }

            /// <summary>
            /// Carries one run's outcome to the UI thread and shows it in the order report and the
            /// status bar.
            /// </summary>
            private sealed class TimedActionResult
            {
                public MainForm.TimedAction Parent;
                public string ErrorMessage;
                public int ElapsedMs;
                public string Output;
                public void ShowResult()
                {
                    // A non-empty Output is appended to the title between two table strings. When
                    // Output is empty, a different table string is appended instead.
                    this.Parent.Owner.ReportOrderResult(this.Parent.Title + ((this.Output != null && this.Output.Length > 0) ? ((StringTable.GetString172() + this.Output) + StringTable.GetString174()) : StringTable.GetString18()), this.ErrorMessage, this.ElapsedMs);
                    // The status bar shows the error if there is one, otherwise a non-empty
                    // Output, otherwise the title.
                    this.Parent.Owner.statusLabel.Text = ((this.ErrorMessage == null) ? ((this.Output != null && this.Output.Length > 0) ? this.Output : this.Parent.Title) : this.ErrorMessage);
                }
            }
        }
        /// <summary>
        /// Keeps two menu items mutually exclusive. IsScrolling is false for the first item and
        /// true for the second, and RefreshItems redraws the list in the chosen mode.
        /// </summary>
        private sealed class ViewModeSwitch
        {
            public ToolStripMenuItem OptionOne;
            public ToolStripMenuItem OptionTwo;
            public MainForm Owner;
            public void SelectFirstMode(object sender, EventArgs e)
            {
                this.Owner.IsScrolling = false;
                this.OptionOne.Checked = true;
                this.OptionTwo.Checked = false;
                this.Owner.RefreshItems();
            }

            public void SelectSecondMode(object sender, EventArgs e)
            {
                this.Owner.IsScrolling = true;
                this.OptionOne.Checked = false;
                this.OptionTwo.Checked = true;
                this.Owner.RefreshItems();
            }
        }
        /// <summary>
        /// Because of short-circuit evaluation, the confirmation prompt appears only after
        /// EnsureAuthorized succeeds, and nothing is sent if either check fails.
        /// </summary>
        private sealed class ConnectAction
        {
            public string Title;
            public string Value;
            public string Key;
            public MainForm Owner;
            public void OnConnect(object sender, EventArgs e)
            {
                if (!this.Owner.EnsureAuthorized() || !this.Owner.ConfirmAction(Translations.Translate(this.Key)))
                    return;
                // Value is copied to a local variable first, and the lambda captures that copy.
                string value = this.Value;
                this.Owner.ProcessFilteredRecords(Translations.Translate(this.Title), () => this.Owner.session.apiClient.Post(StringTable.GetString4937(), new Dictionary<string, object> { { StringTable.GetString4895(), value } }));
            }
        }
        private sealed class FilterAction
        {
            public string Name;
            public Func<string, bool> Filter;
            public MainForm Owner;
            /// <summary>
            /// Forwards the stored name and filter to ProcessFilteredRecords.
            /// </summary>
            public void ApplyFilter(object sender, EventArgs e)
            {
                Owner.ProcessFilteredRecords(this.Name, this.Filter);
            }
        }
        /// <summary>
        /// Reaches the owning form through Switch and sends Mode as the row limit.
        /// </summary>
        private sealed class ViewModeSetter
        {
            public ViewModeSwitch Switch;
            public int Mode;
            public void SetMode(object sender, EventArgs e)
            {
                this.Switch.Owner.SendRowLimitRequest(this.Mode);
            }
        }
        private sealed class RequestSender
        {
            public string Name;
            public MainForm Owner;
            public int Value;
            public object Send()
            {
                // Posts Name and Value together under two table keys.
                return this.Owner.session.apiClient.Post(StringTable.aPB(), new Dictionary<string, object> { { StringTable.Gv(), this.Name }, { StringTable.aPb(), this.Value } });
            }
        }
        private sealed class FocusSelector
        {
            public NumericUpDown Input;
            /// <summary>
            /// Selects the whole text before focusing, so typing replaces the current number
            /// instead of inserting into it.
            /// </summary>
            public void SelectAndFocus(object sender, EventArgs e)
            {
                this.Input.Select(0, this.Input.Text.Length);
                this.Input.Focus();
            }
        }
        private sealed class BulkDeleter
        {
            public List<string> Names;
            public MainForm Owner;
            public Func<string, bool> Filter;
            /// <summary>
            /// A null record never matches. Otherwise Filter receives one string field of the
            /// record.
            /// </summary>
            public bool MatchesRecord(Dictionary<string, object> record)
            {
                return record != null && this.Filter(JsonHelper.GetString(record, StringTable.GR()));
            }

            /// <summary>
            /// Deletes the names one at a time and escapes each with Uri.EscapeDataString, so
            /// spaces or slashes stay inside one path segment. A failed delete does not stop the
            /// loop. Only when none succeeded and at least one failed does it throw, with the last
            /// error message. With 3 names and 1 failure it returns "2", a separator and "3". With
            /// an empty list it returns 0 of 0 and does not throw.
            /// </summary>
            public object DeleteAll()
            {
                var silindi = 0;
                string sonHata = null;
                foreach (string no in this.Names)
                {
                    try { this.Owner.session.apiClient.Delete(StringTable.Gx() + Uri.EscapeDataString(no)); silindi++; }
                    catch (Exception ex) { sonHata = ex.Message; }
                }
                if (silindi == 0 && sonHata != null) throw new Exception(sonHata);
                return new Dictionary<string, object> { { StringTable.aPa(), silindi + StringTable.du() + this.Names.Count } };
            }
        }
        private sealed class DeleteRequest
        {
            public string Name;
            public MainForm Owner;
            public object Send()
            {
                // Posts a single field holding Name.
                return this.Owner.session.apiClient.Post(StringTable.GetString1066(), new Dictionary<string, object> { { StringTable.GetString667(), this.Name } });
            }
        }
        private sealed class UpdateRequest
        {
            public double Amount;
            public string Name;
            public MainForm Owner;
            /// <summary>
            /// A Flag above zero selects one table string. Zero and negative values select the
            /// other.
            /// </summary>
            public int Flag;
            public object Send()
            {
                var istek = new Dictionary<string, object>
                {
                    { StringTable.GetString386(), this.Name },
                    { StringTable.GetString654(), (this.Flag > 0 ? StringTable.GetString651() : StringTable.GetString650()) },
                    { StringTable.GetString353(), this.Amount }
                };
                // Posts to the same endpoint string as SettingsFetcher.
                return this.Owner.session.apiClient.Post(StringTable.GetString1059(), istek);
            }
        }
        private sealed class ValueUpdater
        {
            public ComboBox Selector;
            public NumericUpDown Input;
            public double Amount;
            public string Name;
            public string Id;
            public MainForm Owner;
            public void OnSelectionChanged(object sender, EventArgs e)
            {
                // The input's precision follows the instrument: 3 decimals give an increment of
                // 10^-3 = 0.001. The value is Bid, raised to 0 if negative. NumericUpDown throws
                // if that value lies outside its Minimum–Maximum range.
                if (this.Selector.SelectedItem is Instrument instrument) { this.Input.DecimalPlaces = instrument.Decimals; this.Input.Increment = (decimal)Math.Pow(10, -instrument.Decimals); this.Input.Value = (decimal)Math.Max(0, instrument.Bid); }
            }
            /// <summary>
            /// The Delete runs only after the Post returns without throwing, so a failed Post
            /// removes nothing. Id must not be null, and an empty Id skips the Delete. The reload
            /// of watched items is posted to the form's thread.
            /// </summary>
            public object Send()
            {
                object sonuc = this.Owner.session.apiClient.Post(StringTable.Of(), new Dictionary<string, object> { { StringTable.dL(), this.Name }, { StringTable.Gr(), this.Amount } });
                if (this.Id.Length > 0)
                    this.Owner.session.apiClient.Delete(StringTable.aPC() + Uri.EscapeDataString(this.Id));
                UiDispatch.BeginInvokeSafe(this.Owner, this.Owner.ReloadWatchedItems);
                return sonuc;
            }
        }
        private sealed class BulkRemover
        {
            public List<string> Ids;
            public MainForm Owner;
            /// <summary>
            /// An exception from any Delete leaves this loop, so the later ids are not deleted and
            /// the reload is not posted. The return value is always null.
            /// </summary>
            public object RemoveAll()
            {
                foreach (string no in this.Ids)
                {
                    this.Owner.session.apiClient.Delete(StringTable.aPC() + Uri.EscapeDataString(no));
                }
                UiDispatch.BeginInvokeSafe(this.Owner, this.Owner.ReloadWatchedItems);
                return null;
            }
        }
        /// <summary>
        /// Shared holder for a form reference, used so that a background callback can post back to
        /// that form.
        /// </summary>
        private sealed class DialogHost
        {
            public Form Form;
        }
        private sealed class SaveDialog
        {
            public DialogHost Holder;
            public TextBox NameBox;
            public NumericUpDown CountInput;
            public CheckBox EnabledCheck;
            public TextBox FieldTwo;
            public TextBox FieldThree;
            public TextBox FieldFour;
            public TextBox FieldFive;
            public Button SaveButton;
            public Label StatusLabel;
            public Func<MailSettings> Builder;
            /// <summary>
            /// Every text field is trimmed except Password, which is used as typed. The port is the
            /// numeric value cast to int.
            /// </summary>
            public MailSettings BuildRecord()
            {
                var yapilandirma = new MailSettings
                {
                    Host = this.NameBox.Text.Trim(),
                    Port = (int)this.CountInput.Value,
                    EnableSsl = this.EnabledCheck.Checked,
                    UserName = this.FieldTwo.Text.Trim(),
                    Password = this.FieldThree.Text,
                    FromAddress = this.FieldFour.Text.Trim(),
                    ToAddress = this.FieldFive.Text.Trim()
                };
                return yapilandirma;
            }
            /// <summary>
            /// The status is set and the button disabled first, so the user sees the pending state
            /// and cannot start a second send.
            /// </summary>
            public void OnSave(object sender, EventArgs e)
            {
                this.StatusLabel.ForeColor = ThemeManager.currentTheme.MutedText;
                this.StatusLabel.Text = Translations.Translate(StringTable.aPc());
                this.SaveButton.Enabled = false;
                // Builder runs here, on the UI thread, because the record is read from controls.
                // Only the finished record reaches the worker.
                var arka = this.Builder();
                var olusturucu = this.Holder.Form;
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    // A non-null result from MailSender.Send is treated as an error text, and null
                    // as success.
                    string sonuc = MailSender.Send(arka, Master.ProductName + StringTable.GetString325() + Translations.Translate(StringTable.gz()), Translations.Translate(StringTable.GetString4938()));
                    // The status update is posted to the captured dialog form, because this
                    // callback runs on a pool thread.
                    UiDispatch.BeginInvokeSafe(olusturucu, () =>
                    {
                        this.SaveButton.Enabled = true;
                        this.StatusLabel.ForeColor = sonuc != null ? ThemeManager.currentTheme.Error : ThemeManager.currentTheme.Success;
                        this.StatusLabel.Text = sonuc != null ? sonuc : Translations.Translate(StringTable.GetString4949());
                    });
                });
            }
        }
        /// <summary>
        /// Drives order windows step by step. Queue holds the steps, Timer runs one per tick, and
        /// Delay starts Timer once. Current is the window the steps share. The constants are the
        /// standard Win32 message codes for left button down and up and for a typed character, sent
        /// synchronously with SendMessage.
        /// </summary>
        private sealed class Exporter
        {
            private const int WmLButtonDown = 0x0201;
            private const int WmLButtonUp = 0x0202;
            private const int WmChar = 0x0102;
            public string OutputFolder;
            public System.Text.StringBuilder Log;
            public Func<string, Instrument> Lookup;
            public Queue<Action> Queue;
            public TradeForm Current;
            public int Counter;
            public Action<TradeForm, string> Closer;
            public System.Windows.Forms.Timer Timer;
            public System.Windows.Forms.Timer Delay;
            public MainForm Owner;
            /// <summary>
            /// Logs the quantity box's properties, then clicks its non-TextBox child at a quarter
            /// and at three quarters of its height, one point in each half, logging the value
            /// before and after each click. It then types a number into its TextBox, moves focus
            /// away and saves a numbered screenshot. Its signature matches the Closer field.
            /// </summary>
            public void ExportItem(TradeForm form, string label)
            {
                var box = form.QuantityBox;
                var textBox = box.Controls.OfType<TextBox>().FirstOrDefault();
                var button = box.Controls.Cast<Control>().FirstOrDefault(control => !(control is TextBox));
                Log.AppendLine(StringTable.aPD() + label + StringTable.Ii() + form.Text + StringTable.GetString174());
                Log.AppendLine(StringTable.aPd() + box.Minimum + StringTable.aPE() + box.Maximum + StringTable.aPe() + box.Increment + StringTable.aPF() + box.Value + StringTable.aPf() + box.Enabled + StringTable.aPG() + box.ReadOnly + StringTable.aPg() + box.Text + StringTable.GK());
                if (button != null)
                {
                    var before = box.Value;
                    // A wParam of 1 marks the left button as held during the down message.
                    // MakeLParam packs the x and y click point.
                    SendMessage(button.Handle, WmLButtonDown, (IntPtr)1, MakeLParam(button.Width / 2, button.Height / 4));
                    SendMessage(button.Handle, WmLButtonUp, IntPtr.Zero, MakeLParam(button.Width / 2, button.Height / 4));
                    Log.AppendLine(StringTable.aPH() + before + StringTable.aPh() + box.Value + StringTable.aPI() + box.Text + StringTable.aPi());
                    before = box.Value;
                    SendMessage(button.Handle, WmLButtonDown, (IntPtr)1, MakeLParam(button.Width / 2, button.Height * 3 / 4));
                    SendMessage(button.Handle, WmLButtonUp, IntPtr.Zero, MakeLParam(button.Width / 2, button.Height * 3 / 4));
                    Log.AppendLine(StringTable.aPJ() + before + StringTable.aPh() + box.Value + StringTable.aPI() + box.Text + StringTable.aPi());
                }
                else
                    Log.AppendLine(StringTable.aPj());
                if (textBox != null)
                {
                    var before = box.Value;
                    textBox.Focus();
                    textBox.SelectAll();
                    // The typed number is built around the current culture's decimal separator, so
                    // it parses under the culture the box uses.
                    string typed = StringTable.fK() + CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + StringTable.aPK();
                    for (int i = 0; i < typed.Length; i++)
                    {
                        char ch = typed[i];
                        // Each character is sent as its own character message, as if it were typed
                        // one key at a time.
                        SendMessage(textBox.Handle, WmChar, (IntPtr)(int)ch, IntPtr.Zero);
                    }
                    // The raw typed text is read before focus leaves, because leaving the box can
                    // commit and reformat it.
                    var typedText = textBox.Text;
                    form.SelectNextControl(box, true, true, true, true);
                    Log.AppendLine(StringTable.aPk() + before + StringTable.aPh() + box.Value + StringTable.aPL() + typedText + StringTable.aPl() + box.Text + StringTable.aPi());
                }
                // Counter is incremented before use, so the first screenshot file is numbered 1.
                Program.SaveFormScreenshot(form, this.OutputFolder + StringTable.GetString239() + ++this.Counter + StringTable.GetString164());
            }
            public void OpenCurrent()
            {
                // When the first lookup returns null, the second name is tried. The result can
                // still be null and is passed on as it is.
                var aktif = this.Lookup(StringTable.HL()) ?? this.Lookup(StringTable.fQ());
                this.Current = Owner.OpenOrderWindow(aktif, StringTable.gq());
            }
            /// <summary>
            /// Runs one queued action per tick. The log is written before and after each action, so
            /// the file stays current even if an action hangs or ends the process. An empty queue
            /// stops the timer, writes the log and closes the owner.
            /// </summary>
            public void OnTimerTick(object sender, EventArgs e)
            {
                if (this.Queue.Count == 0)
                {
                    this.Timer.Stop();
                    try { File.WriteAllText(this.OutputFolder + StringTable.Hk(), this.Log.ToString()); } catch { }
                    Owner.Close();
                }
                else
                {
                    this.Log.AppendLine(StringTable.aPM() + this.Queue.Count);
                    try { File.WriteAllText(this.OutputFolder + StringTable.Hk(), this.Log.ToString()); } catch { }
                    // An action that throws is logged, and the queue continues on the next tick.
                    try { this.Queue.Dequeue()(); } catch (Exception ex) { this.Log.AppendLine(StringTable.nH() + ex); }
                    try { File.WriteAllText(this.OutputFolder + StringTable.Hk(), this.Log.ToString()); } catch { }
                }
            }

            /// <summary>
            /// A one-shot delay: it stops itself and starts the main timer, so the queue begins
            /// after a pause.
            /// </summary>
            public void OnDelayElapsed(object sender, EventArgs e)
            {
                Delay.Stop();
                Timer.Start();
            }
        }
        private sealed class ItemFinderBinder
        {
            public string Name;
            public bool MatchesNameOrCode(Instrument instrument)
            {
                // The comparison is exact and case-sensitive, and either the default name or the
                // current name can match.
                return instrument.DefaultName == this.Name || instrument.Name == this.Name;
            }
        }
        private sealed class ExportStep
        {
            public Exporter Exporter;
            public string Name;
            /// <summary>
            /// A missing instrument is logged and returns without touching Current. Otherwise the
            /// instrument's figures are logged and its order window becomes Current.
            /// </summary>
            public void Run()
            {
                var instrument = Exporter.Lookup(Name);
                if (instrument == null)
                {
                    Exporter.Log.AppendLine(StringTable.aPD() + Name + StringTable.aPm());
                    return;
                }
                Exporter.Log.AppendLine(StringTable.aPN() + Name + StringTable.aPn() + instrument.MinStep + StringTable.aPO() + instrument.ContractSize + StringTable.aPo() + instrument.Margin + StringTable.aPP() + instrument.Multiplier);
                Exporter.Current = Exporter.Owner.OpenOrderWindow(instrument, StringTable.gq());
            }

            /// <summary>
            /// Runs Closer on the window before closing it, then clears Current so that later steps
            /// cannot reach a disposed form. Null or already disposed windows are skipped.
            /// </summary>
            public void Close()
            {
                if (Exporter.Current != null && !Exporter.Current.IsDisposed)
                {
                    Exporter.Closer(Exporter.Current, StringTable.aPp() + Name);
                    Exporter.Current.Close();
                    Exporter.Current = null;
                }
            }
        }
        /// <summary>
        /// Its three methods are meant to run as separate queued steps in order. EnterText sets
        /// Input, which PressKey and CloseWithValue then use, so running either of those first
        /// would read a null Input.
        /// </summary>
        private sealed class InputSimulator
        {
            private const int WmKeyDown = 0x0100;
            private const int WmKeyUp = 0x0101;
            private const int WmChar = 0x0102;
            public Exporter Exporter;
            public TextBox Input;
            public void EnterText()
            {
                var box = Exporter.Current.QuantityBox;
                // First throws if the quantity box has no TextBox child.
                Input = box.Controls.OfType<TextBox>().First();
                Exporter.Log.AppendLine(StringTable.aPQ() + Exporter.Current.Text + StringTable.aPq() + Input.Text + StringTable.GK());
                Input.Focus();
                Input.SelectAll();
                // The text is selected first, so the key down/up pair acts on the whole selection.
                // Input.Text is logged before and after.
                SendMessage(Input.Handle, WmKeyDown, (IntPtr)46, IntPtr.Zero);
                SendMessage(Input.Handle, WmKeyUp, (IntPtr)46, IntPtr.Zero);
                Exporter.Log.AppendLine(StringTable.aPR() + Input.Text + StringTable.GK());
            }
            public void PressKey()
            {
                Exporter.Log.AppendLine(StringTable.aPr() + Input.Text + StringTable.GK());
                // Sends one character message, with its text logged on both sides, to see how the
                // box handles a single typed character.
                SendMessage(Input.Handle, WmChar, (IntPtr)53, IntPtr.Zero);
                Exporter.Log.AppendLine(StringTable.aPS() + Input.Text + StringTable.GK());
            }
            public void CloseWithValue()
            {
                // Logs the raw text next to the box's numeric Value before the window closes.
                Exporter.Log.AppendLine(StringTable.aPs() + Input.Text + StringTable.aPT() + Exporter.Current.QuantityBox.Value);
                Exporter.Current.Close();
                Exporter.Current = null;
            }
        }
        private sealed class AddStep
        {
            public Exporter Exporter;
            public string Name;
            public void Run()
            {
                // A missing instrument returns silently, leaving Current as it was and opening no
                // window.
                var instrument = Exporter.Lookup(Name);
                if (instrument == null) return;
                // Builds a row from the instrument. The quantity is 1.0 for one specific name and
                // 0.01 for any other. The price is Bid, or 1.0 when Bid is not positive. Two
                // further fields are 0.0.
                var cw = new Dictionary<string, object>
                {
                    { StringTable.Gs(), StringTable.aPt() },
                    { StringTable.GT(), StringTable.aPU() },
                    { StringTable.dL(), instrument.DefaultName },
                    { StringTable.GP(), StringTable.Gn() },
                    { StringTable.GetString353(), (Name == StringTable.Hl() ? 1.0 : 0.01) },
                    { StringTable.lv(), (instrument.Bid > 0 ? instrument.Bid : 1.0) },
                    { StringTable.GW(), 0.0 },
                    { StringTable.Gw(), 0.0 }
                };
                Exporter.Current = Exporter.Owner.OpenOrderWindowForRow(cw, StringTable.nL());
            }

            /// <summary>
            /// Same closing sequence as ExportStep.Close, with a different label passed to Closer.
            /// </summary>
            public void Close()
            {
                if (Exporter.Current != null && !Exporter.Current.IsDisposed)
                {
                    Exporter.Closer(Exporter.Current, StringTable.aPu() + Name + StringTable.aPV());
                    Exporter.Current.Close();
                    Exporter.Current = null;
                }
            }
        }
        private sealed partial class DiagnosticsRunner
        {
            public string OutputFolder;
            public System.Text.StringBuilder Log;
            /// <summary>
            /// OnResult has the same shape as AppendResult, so results can be routed into the log.
            /// </summary>
            public Action<bool, string> OnResult;
            public Action OnDone;
            public Queue<Action> PendingActions;
            public List<string> Names;
            public Dictionary<string, object> Parameters;
            public System.Windows.Forms.Timer QueueTimer;
            public System.Windows.Forms.Timer DelayTimer;
            public MainForm Owner;
            public void AppendResult(bool passed, string message)
            {
                // Each result line begins with one of two table strings, chosen by passed.
                Log.AppendLine((passed ? StringTable.aPW() : StringTable.aPv()) + message);
            }

            /// <summary>
            /// Overwrites the whole file with the full log each time and swallows write errors, so
            /// a failed write never stops a run.
            /// </summary>
            public void WriteLog()
            {
                try { File.WriteAllText(this.OutputFolder + StringTable.Hk(), Log.ToString()); } catch { }
            }
        }
    }
}
