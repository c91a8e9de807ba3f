/*
 * Scripted chart checks that a host menu can run one by one: each step acts on the owner's active
 * chart (chartHost2.ActiveDocument), appends a result line to the shared Log, and returns the form
 * that should be in focus next: the owner, a newly shown dialog, or null. Steps share state
 * through fields rather than arguments. TestFibonacciSerialization stores the object that
 * HideFiboLabels, OpenObjectSettings and CheckFiboTemplate later read. CheckFiboTemplate works on
 * the dialog OpenObjectSettings left in CurrentForm. Indicators added through AddIndicator are
 * kept so AppendPivotReport and ClearIndicators can find and remove them, so the steps depend on
 * running in a sensible order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using App;
using ZalvaRa.Terminal;
using Resources;

namespace Charting
{
    public partial class MainForm : Form
    {
        private sealed partial class CommandHost
        {
            public string OutputFolder;
            /// <summary>
            /// Name filter for AddMenuItem; an empty array admits every name, and the field must be
            /// non-null because its Length is read first.
            /// </summary>
            public string[] AllowedNames;
            /// <summary>
            /// Accumulates every report line the steps write.
            /// </summary>
            public StringBuilder Log;
            /// <summary>
            /// Ordered name and factory pairs; each factory runs one step and yields the form to
            /// focus next.
            /// </summary>
            public List<KeyValuePair<string, Func<Form>>> MenuItems;
            /// <summary>
            /// Dialog opened by the last step that showed one; CloseCurrentForm and
            /// CheckFiboTemplate act on it.
            /// </summary>
            public Form CurrentForm;
            /// <summary>
            /// Supplies the controls of a form so CheckFiboTemplate can search them for a button.
            /// </summary>
            public Func<Form, IEnumerable<Control>> ControlFinder;
            public Action OnComplete;
            /// <summary>
            /// Drawing object created by TestFibonacciSerialization and reused by the steps after
            /// it.
            /// </summary>
            public NesneAyar CurrentObject;
            public Func<string> GetTitle;
            public Func<string> GetFooter;
            /// <summary>
            /// Indicator settings added through AddIndicator, kept as the same instances so they
            /// can later be passed back to RemoveIndicator.
            /// </summary>
            public List<GostergeAyar> Indicators;
            public Action<string> LogAction;
            public int Counter;
            public Form CurrentForm2;
            public System.Windows.Forms.Timer RefreshTimer;
            public MainForm Owner;

            public CommandHost()
            {
            }

            public void AddMenuItem(string name, Func<Form> factory)
            {
                // With an empty filter every name passes; otherwise only names listed in
                // AllowedNames are added.
                if (AllowedNames.Length == 0 || AllowedNames.Contains(name))
                {
                    MenuItems.Add(new KeyValuePair<string, Func<Form>>(name, factory));
                }
            }

            public void CloseCurrentForm()
            {
                if (CurrentForm != null)
                {
                    // DialogResult is set to Cancel before Close, so a form closed this way
                    // reports a cancel. Clearing the field afterwards makes repeated calls do
                    // nothing.
                    CurrentForm.DialogResult = DialogResult.Cancel;
                    CurrentForm.Close();
                    CurrentForm.Dispose();
                    CurrentForm = null;
                }
            }

            public Form OpenReportForm()
            {
                // The static tab index is set only around the constructor call and restored to -1
                // straight after, so later constructions of the form see -1.
                ChartSettingsForm.InitialTabIndex = 2;
                CurrentForm = new ChartSettingsForm(Owner.chartHost2.ActiveDocument);
                ChartSettingsForm.InitialTabIndex = -1;
                CurrentForm.StartPosition = FormStartPosition.Manual;
                // The dialog is placed 80 pixels right of and below the owner's top-left corner.
                CurrentForm.Location = new Point(Owner.Left + 80, Owner.Top + 80);
                CurrentForm.Show(Owner);
                return CurrentForm;
            }

            public Form ResetChart()
            {
                OnComplete();
                return Owner;
            }

            public Form AppendPriceAtCursor()
            {
                ChartPanel chart = Owner.chartHost2.ActiveDocument;
                // The probe point is the chart's horizontal middle, one third of the way down; for
                // a 900 by 600 chart it is (450, 200).
                var point = new Point(chart.Width / 2, chart.Height / 3);
                // The mouse move is simulated before GetStatusText is read, so the logged status
                // comes after the chart has handled that move. PointToIndex then maps the same
                // point to the bar whose prices are logged.
                chart.SimulateMouseMove(point);
                int index = chart.PointToIndex(point);
                Candle candle = chart.Series.Bars[index];
                Log.AppendLine(StringTable.aOO() + Owner.GetStatusText() + StringTable.aOo() + index + StringTable.aOP() + candle.O + StringTable.aOp() + candle.H + StringTable.aOQ() + candle.L + StringTable.aOq() + candle.C + StringTable.aOR() + candle.V);
                return Owner;
            }

            public Form AppendLastCandle()
            {
                ChartPanel chart = Owner.chartHost2.ActiveDocument;
                // Mouse leave is raised before the status text is read, so the logged status comes
                // after the chart's leave handling. It is paired with the close of the last bar in
                // the list.
                chart.RaiseMouseLeave();
                Candle last = chart.Series.Bars[chart.Series.Bars.Count - 1];
                Log.AppendLine(StringTable.aOr() + Owner.GetStatusText() + StringTable.aOS() + last.C);
                return Owner;
            }

            public Form TestFibonacciSerialization()
            {
                var labeler = new AxisLabeler();
                labeler.Owner = this;
                labeler.Data = Owner.chartHost2.ActiveDocument;
                List<Candle> candles = labeler.Data.Series.Bars;
                int count = candles.Count;
                double high = double.MinValue;
                double low = double.MaxValue;
                // High and low are taken over the last 60 bars, so the series needs at least 60
                // bars or the list indexer throws.
                for (int i = count - 60; i < count; i++)
                {
                    high = Math.Max(high, candles[i].H);
                    low = Math.Min(low, candles[i].L);
                }
                var setting = new NesneAyar();
                setting.Tur = StringTable.GetString129();
                setting.Ad = StringTable.aOs();
                // The object is anchored 50 bars back at the 60-bar low and 12 bars back at the
                // 60-bar high, so both anchors lie inside the scanned window.
                setting.T1 = candles[count - 50].Ts;
                setting.P1 = low;
                setting.T2 = candles[count - 12].Ts;
                setting.P2 = high;
                setting.Renk = Color.Gold.ToArgb();
                setting.FiboEtiket = 2;
                setting.SeviyeRenk = Color.DodgerBlue.ToArgb();
                setting.SeviyeStil = 2;
                // Level values and their descriptions are matched by index, so both arrays hold
                // seven entries.
                setting.FiboSeviye = new double[] { 0, 23.6, 38.2, 50, 61.8, 78.6, 100 };
                setting.FiboAciklama = new string[] { StringTable.aOT(), StringTable.GetString18(), StringTable.GetString18(), StringTable.aOt(), StringTable.GetString18(), StringTable.aOU(), StringTable.GetString18() };
                CurrentObject = setting;
                // The object is added to the chart's settings, then a reset and a repaint are
                // requested so it shows up.
                labeler.Data.Settings.Nesneler.Add(CurrentObject);
                labeler.Data.RequestReset();
                labeler.Data.Invalidate();
                var serializer = new JavaScriptSerializer();
                // A separate object is deserialized from a stored JSON string; it is not tied to
                // the one just added. The log reports its label setting, whether a level colour
                // came through, and its formatted label for level index 1 at 50.
                var restored = serializer.Deserialize<NesneAyar>(StringTable.ajD());
                Log.AppendLine(StringTable.aOu() + restored.FiboEtiket + StringTable.aOV() + (restored.SeviyeRenk.HasValue ? StringTable.yp() : StringTable.LF()) + StringTable.aOv() + restored.FormatLevelLabel(1, 50d, StringTable.aOW()));
                // Each level in the added object's FiboKullan is formatted by the labeler with its
                // position, and the results are joined into one line.
                Log.AppendLine(StringTable.aOw() + string.Join(StringTable.jZ(), CurrentObject.FiboKullan.Select((level, index) => labeler.FormatAxisLabel(level, index)).ToArray()));
                return Owner;
            }

            public Form HideFiboLabels()
            {
                // The label setting of the shared object is changed in place, and only a repaint
                // is requested.
                CurrentObject.FiboEtiket = 1;
                Owner.chartHost2.ActiveDocument.Invalidate();
                return Owner;
            }

            public Form OpenObjectSettings()
            {
                // The object editor opens on the shared object at a fixed offset of 120 by 90
                // pixels from the owner and becomes CurrentForm.
                CurrentForm = new ObjectSettingsForm(CurrentObject, Owner.chartHost2.ActiveDocument.Instrument, null) { StartPosition = FormStartPosition.Manual, Location = new Point(Owner.Left + 120, Owner.Top + 90) };
                CurrentForm.Show(Owner);
                return CurrentForm;
            }

            public Form CheckFiboTemplate()
            {
                // The first button on CurrentForm that passes IsOkButton is clicked, if there is
                // one.
                var okButton = ControlFinder(CurrentForm).OfType<Button>().FirstOrDefault(button => IsOkButton(button));
                if (okButton != null)
                {
                    okButton.PerformClick();
                }
                // A fresh object of the same type receives the static template, so the log can
                // show what the template alone supplies. A null level array is logged as 0 levels,
                // next to the label setting left on CurrentObject.
                var template = new NesneAyar() { Tur = StringTable.GetString129() };
                template.ApplyTemplate(NesneAyar.FiboSablon);
                Log.AppendLine(StringTable.aOX() + (okButton != null) + StringTable.aOx() + (NesneAyar.FiboSablon != null) + StringTable.aOY() + (Owner.settings.FiboVarsayilan != null) + StringTable.aOy() + (template.FiboSeviye != null ? template.FiboSeviye.Length : 0) + StringTable.aOZ() + template.FiboEtiket + StringTable.aOz() + CurrentObject.FiboEtiket);
                return CurrentForm;
            }

            public Form ResetAndReturn()
            {
                OnComplete();
                return Owner;
            }

            public Form AddSampleObjects()
            {
                var chart = Owner.chartHost2.ActiveDocument;
                var candles = chart.Series.Bars;
                var count = candles.Count;
                // The timeframe is switched before anything is added, then two catalog indicators
                // and two objects are placed.
                Owner.SetActiveTimeframe(StringTable.FV());
                chart.AddIndicator(IndicatorCatalog.CreateSettings(StringTable.nq()));
                chart.AddIndicator(IndicatorCatalog.CreateSettings(StringTable.tX()));
                // Anchors are counted back from the last bar (40 and 5 bars for the first object,
                // 30 and 2 for the second), so at least 40 bars are needed.
                chart.Settings.Nesneler.Add(new NesneAyar() { Tur = StringTable.GetString129(), Ad = StringTable.aoA(), T1 = candles[count - 40].Ts, P1 = candles[count - 40].L, T2 = candles[count - 5].Ts, P2 = candles[count - 5].H, FiboEtiket = 2, FiboAciklama = new string[] { StringTable.aoa() } });
                chart.Settings.Nesneler.Add(new NesneAyar() { Tur = StringTable.GetString121(), Ad = StringTable.aoB(), T1 = candles[count - 30].Ts, P1 = candles[count - 30].C, T2 = candles[count - 2].Ts, P2 = candles[count - 2].C });
                chart.RequestReset();
                // Sema and the colour set come from the same name, and the background colour is
                // overwritten after GrafikRenk.FromName has built the set.
                chart.Settings.Sema = StringTable.WW();
                chart.Settings.Renk = GrafikRenk.FromName(StringTable.WW());
                chart.Settings.Renk.Zemin = Color.WhiteSmoke.ToArgb();
                chart.Settings.Tur = StringTable.GetString257();
                chart.ChangeScale(1);
                Log.AppendLine(StringTable.aob() + GetTitle());
                return Owner;
            }

            public Form AppendTitle()
            {
                Log.AppendLine(StringTable.aoC() + GetTitle());
                return Owner;
            }

            public Form SaveAndReloadChartSettings()
            {
                var chart = Owner.chartHost2.ActiveDocument;
                // Chart, object and indicator counts are captured before the save so the log can
                // set them against the reloaded chart.
                var chartCount = Owner.chartHost2.Charts.Count;
                var objectCount = chart.Settings.Nesneler.Count;
                var indicatorCount = chart.Settings.Gostergeler.Count;
                ChartStorage.SaveChartTemplate(StringTable.nf(), chart.Settings);
                var loaded = ChartStorage.LoadChartTemplate(StringTable.nf());
                // The loaded settings open as a chart through the catalog item found by their
                // code, and ActiveDocument is read again afterwards to get that chart.
                Owner.OpenChart(Owner.itemCatalog.Find(loaded.Kod), loaded);
                var reloaded = Owner.chartHost2.ActiveDocument;
                Log.AppendLine(StringTable.aoc() + ChartStorage.ListNames(StringTable.Jh()).Contains(StringTable.nf()) + StringTable.aoD() + reloaded.GetTitle() + StringTable.aod() + chartCount + StringTable.aoE() + Owner.chartHost2.Charts.Count + StringTable.aoe() + objectCount + StringTable.np() + reloaded.Settings.Nesneler.Count + StringTable.aoF() + indicatorCount + StringTable.np() + reloaded.Settings.Gostergeler.Count + StringTable.nc() + reloaded.Settings.Sema);
                return Owner;
            }

            public Form SaveMenuScreenshot()
            {
                // First throws if no menu item passes IsOpenMenuItem. The drop-down is shown
                // before capture so it has a laid-out size to draw.
                var menu = Owner.MenuBar.Items.OfType<ToolStripMenuItem>().First(item => IsOpenMenuItem(item));
                menu.ShowDropDown();
                var dropDown = menu.DropDown;
                using (var bitmap = new Bitmap(dropDown.Width, dropDown.Height))
                {
                    dropDown.DrawToBitmap(bitmap, new Rectangle(0, 0, dropDown.Width, dropDown.Height));
                    // The drop-down is drawn into a bitmap of its own size and saved into
                    // OutputFolder; the using block disposes the bitmap after the save.
                    bitmap.Save(Path.Combine(OutputFolder, StringTable.aof()));
                }
                Log.AppendLine(StringTable.aoG() + string.Join(StringTable.du(), menu.DropDownItems.Cast<ToolStripItem>().Select(item => GetMenuItemText(item)).ToArray()));
                menu.HideDropDown();
                // Returns null, so no form is handed on to receive focus next.
                return null;
            }

            public Form SaveChartTemplate()
            {
                // The same settings are written twice, once through SaveChart and once through
                // SaveChartTemplate under a second name. SettingsSync.LastStatus and a built file
                // name are then logged.
                ChartStorage.SaveChart(StringTable.nh(), Owner.chartHost2.ActiveDocument.Settings);
                ChartStorage.SaveChartTemplate(StringTable.nI(), Owner.chartHost2.ActiveDocument.Settings);
                Log.AppendLine(StringTable.aog() + SettingsSync.LastStatus + StringTable.aoH() + SettingsSync.BuildFileName(StringTable.GetString237(), StringTable.nh()));
                return Owner;
            }

            public Form AppendIndicatorList()
            {
                // Logs the sync status, the names listed for two storage categories, and the
                // footer text on one line.
                Log.AppendLine(StringTable.aoh() + SettingsSync.LastStatus + StringTable.aoI() + string.Join(StringTable.fn(), ChartStorage.ListNames(StringTable.iv()).ToArray()) + StringTable.aoi() + string.Join(StringTable.fn(), ChartStorage.ListNames(StringTable.Jh()).ToArray()) + StringTable.aoJ() + GetFooter() + StringTable.GetString171());
                return Owner;
            }

            public Form AppendOhlcReport()
            {
                var chart = Owner.chartHost2.ActiveDocument;
                // Timeframe and style are set before the bars and Heikin-Ashi arrays are read, so
                // both come from the new settings.
                Owner.SetActiveTimeframe(StringTable.FX());
                Owner.ApplyChartStyle(StringTable.Fe());
                var candles = chart.Series.Bars;
                int count = candles.Count;
                double[][] heikinAshi = chart.GetHeikinAshi();
                // The last bar's four-price average is what element 3 of its Heikin-Ashi row is
                // logged against. The midpoint of the previous row's elements 0 and 3 is set
                // against element 0. Elements 1 and 2 are set against the raw high and low; for
                // O=10, H=14, L=8, C=12 the average is 11.
                var average = (candles[count - 1].O + candles[count - 1].H + candles[count - 1].L + candles[count - 1].C) / 4d;
                var openEstimate = (heikinAshi[count - 2][0] + heikinAshi[count - 2][3]) / 2d;
                Log.AppendLine(StringTable.aoj() + heikinAshi[count - 1][0] + StringTable.aoK() + openEstimate + StringTable.aok() + heikinAshi[count - 1][3] + StringTable.aoK() + average + StringTable.aoL() + heikinAshi[count - 1][1] + StringTable.aol() + candles[count - 1].H + StringTable.aoM() + heikinAshi[count - 1][2] + StringTable.aom() + candles[count - 1].L);
                return Owner;
            }

            public Form SaveContextMenuScreenshot()
            {
                ChartPanel chart = Owner.chartHost2.ActiveDocument;
                ContextMenuStrip menu = chart.ContextMenuStrip;
                // The chart's context menu is shown at (500, 200) relative to the owner, so its
                // items and size exist before they are inspected and drawn.
                menu.Show(Owner, new Point(500, 200));
                ToolStripMenuItem item = menu.Items.OfType<ToolStripMenuItem>().FirstOrDefault(menuItem => IsCloseMenuItem(menuItem));
                // Logs whether the item found by IsCloseMenuItem exists, whether it is checked,
                // and the chart's Log setting.
                Log.AppendLine(StringTable.aoN() + (item != null) + StringTable.aon() + (item != null && item.Checked) + StringTable.aoO() + chart.Settings.Log);
                using (var bitmap = new Bitmap(menu.Width, menu.Height))
                {
                    menu.DrawToBitmap(bitmap, new Rectangle(0, 0, menu.Width, menu.Height));
                    bitmap.Save(Path.Combine(OutputFolder, StringTable.aoo()));
                }
                menu.Close();
                // After the capture the menu is closed, the Log setting is turned off, and
                // timeframe and style are set again.
                chart.Settings.Log = false;
                Owner.SetActiveTimeframe(StringTable.FX());
                Owner.ApplyChartStyle(StringTable.GetString259());
                return null;
            }

            public Form TestObjectMovement()
            {
                var labeler = new SettingLabeler();
                labeler.Owner = this;
                labeler.Data = Owner.chartHost2.ActiveDocument;
                // Objects matching IsTypeOne are removed first, so the count before the clicks
                // does not include them.
                labeler.Data.Settings.Nesneler.RemoveAll(setting => IsTypeOne(setting));
                var countBefore = labeler.Data.Settings.Nesneler.Count;
                Owner.SetDrawingMode(StringTable.ed());
                // Two simulated left clicks in two drawing modes: one at the chart centre, one 260
                // pixels left of centre at a third of the height.
                labeler.Data.SimulateClick(MouseButtons.Left, false, new Point(labeler.Data.Width / 2, labeler.Data.Height / 2));
                Owner.SetDrawingMode(StringTable.eE());
                labeler.Data.SimulateClick(MouseButtons.Left, false, new Point(labeler.Data.Width / 2 - 260, labeler.Data.Height / 3));
                var first = labeler.Data.Settings.Nesneler.FirstOrDefault(setting => IsTypeTwo(setting));
                var second = labeler.Data.Settings.Nesneler.FirstOrDefault(setting => IsTypeThree(setting));
                var describe = labeler.DescribeSetting;
                Log.AppendLine(StringTable.aoP() + countBefore + StringTable.aoE() + labeler.Data.Settings.Nesneler.Count + StringTable.jZ() + describe(first) + StringTable.jZ() + describe(second));
                if (first != null)
                {
                    // P3 is placed half the P1 to P2 span beyond P1, away from P2; with P1 = 100
                    // and P2 = 120 it becomes 90.
                    first.P3 = first.P1 - (first.P2 - first.P1) / 2d;
                    labeler.Data.Invalidate();
                    Log.AppendLine(StringTable.aop() + describe(first));
                }
                return Owner;
            }

            public Form OpenFirstObjectSettings()
            {
                var setting = Owner.chartHost2.ActiveDocument.Settings.Nesneler.FirstOrDefault(item => IsTypeTwoAlt(item));
                // Without a matching object no dialog opens and null is returned.
                if (setting == null)
                {
                    return null;
                }
                else
                {
                    CurrentForm = new ObjectSettingsForm(setting, Owner.chartHost2.ActiveDocument.Instrument, null) { StartPosition = FormStartPosition.Manual, Location = new Point(Owner.Left + 150, Owner.Top + 120) };
                    CurrentForm.Show(Owner);
                    return CurrentForm;
                }
            }

            public Form RemoveObjects()
            {
                // OnComplete runs before objects matching IsKnownType are removed and the chart is
                // repainted.
                OnComplete();
                var chart = Owner.chartHost2.ActiveDocument;
                chart.Settings.Nesneler.RemoveAll(setting => IsKnownType(setting));
                chart.Invalidate();
                return null;
            }

            public void AddIndicator(string name)
            {
                // The same settings instance goes into Indicators and onto the chart, so a later
                // RemoveIndicator call receives the object the chart holds.
                var setting = IndicatorCatalog.CreateSettings(name);
                Indicators.Add(setting);
                Owner.chartHost2.ActiveDocument.AddIndicator(setting);
            }

            public Form AppendTrendAnalysis()
            {
                var calculator = new SeriesCalculator();
                calculator.Owner = this;
                var chart = Owner.chartHost2.ActiveDocument;
                Owner.SetActiveTimeframe(StringTable.FX());
                // Objects and indicators are cleared from the chart's settings only; the
                // Indicators list itself is not touched.
                chart.Settings.Nesneler.Clear();
                chart.Settings.Gostergeler.Clear();
                var names = new string[] { StringTable.Ua(), StringTable.UC(), StringTable.UO(), StringTable.UN() };
                foreach (var name in names)
                {
                    LogAction(name);
                }
                calculator.Measurements = chart.Series.Bars;
                // Period is set to the full bar count, so the calculator covers the whole series.
                calculator.Period = calculator.Measurements.Count;
                var candles = calculator.Measurements;
                var count = calculator.Period;
                Func<string, int, double> seriesValue = calculator.ComputeSeriesValue;
                var high = double.MinValue;
                var low = double.MaxValue;
                // High and low over the last 20 bars are logged next to the values of series UO at
                // slots 1 and 2.
                for (int i = count - 20; i < count; i++)
                {
                    high = Math.Max(high, candles[i].H);
                    low = Math.Min(low, candles[i].L);
                }
                Log.AppendLine(StringTable.aoQ() + seriesValue(StringTable.UO(), 1) + StringTable.aoq() + high + StringTable.aoR() + seriesValue(StringTable.UO(), 2) + StringTable.aoq() + low);
                // Averager must be set before it is called; it combines ComputeTrend results with
                // arguments 3 and the last bar index.
                calculator.Averager = WeightedAverage;
                Func<int, double> trend = calculator.ComputeTrend;
                Log.AppendLine(StringTable.aor() + seriesValue(StringTable.UN(), 0) + StringTable.aoq() + calculator.Averager(trend, 3, count - 1));
                // The average starts at the close 400 bars back, so the series needs more than 400
                // bars. Each step moves it 2/21 of the way toward the next close: from 100 with a
                // close of 121 it goes to 102.
                var average = candles[count - 400].C;
                for (int i = count - 399; i < count; i++)
                {
                    average += 0.09523809523809523 * (candles[i].C - average);
                }
                var range = 0d;
                // Each term is the larger of high and previous close minus the smaller of low and
                // previous close. The first ten are averaged, and every later bar then counts for
                // one tenth: from 5 with a new term of 15 the value becomes 6.
                for (int i = count - 400; i < count - 390; i++)
                {
                    range += Math.Max(candles[i].H, candles[i - 1].C) - Math.Min(candles[i].L, candles[i - 1].C);
                }
                range /= 10;
                for (int i = count - 390; i < count; i++)
                {
                    range = (range * 9 + Math.Max(candles[i].H, candles[i - 1].C) - Math.Min(candles[i].L, candles[i - 1].C)) / 10;
                }
                // Logs the average against series UC slot 0, and the average plus twice the range
                // against slot 1.
                Log.AppendLine(StringTable.aoS() + seriesValue(StringTable.UC(), 0) + StringTable.aoq() + average + StringTable.aos() + seriesValue(StringTable.UC(), 1) + StringTable.aoq() + (average + 2 * range));
                // Bars whose Ts gives the same quotient by 86400000 (a day's worth of
                // milliseconds) as the last bar are treated as the last day.
                var lastDay = candles[count - 1].Ts / 86400000L;
                var weightedSum = 0d;
                var volumeSum = 0d;
                for (int i = 0; i < count; i++)
                {
                    if (candles[i].Ts / 86400000L == lastDay)
                    {
                        // Volume is floored at 1, so zero-volume bars still count. The last bar
                        // always matches, so volumeSum is at least 1 and the division below cannot
                        // divide by zero.
                        double weight = Math.Max(1L, candles[i].V);
                        // Each bar's (H+L+C)/3 is weighted by its volume, so the result is a
                        // volume-weighted typical price.
                        weightedSum += (candles[i].H + candles[i].L + candles[i].C) / 3 * weight;
                        volumeSum += weight;
                    }
                }
                Log.AppendLine(StringTable.aoT() + seriesValue(StringTable.Ua(), 0) + StringTable.aoq() + (weightedSum / volumeSum));
                return Owner;
            }

            public Form AppendPivotReport()
            {
                var chart = Owner.chartHost2.ActiveDocument;
                // A snapshot of Indicators is removed from the chart before the list is emptied.
                // Indicators[0] and [1] below then refer to whatever the two LogAction calls leave
                // in the list.
                foreach (var indicator in Indicators.ToList())
                {
                    chart.RemoveIndicator(indicator);
                }
                Indicators.Clear();
                LogAction(StringTable.Ub());
                LogAction(StringTable.UB());
                var candles = chart.Series.Bars;
                var count = candles.Count;
                var lastDay = candles[count - 1].Ts / 86400000L;
                var high = double.MinValue;
                var low = double.MaxValue;
                var close = 0d;
                for (int i = 0; i < count; i++)
                {
                    // Only bars from the day before the last bar's day feed high, low and close,
                    // and close ends as that day's final bar. If no bar matches, the seeds
                    // MinValue, MaxValue and 0 remain.
                    if (candles[i].Ts / 86400000L == lastDay - 1)
                    {
                        high = Math.Max(high, candles[i].H);
                        low = Math.Min(low, candles[i].L);
                        close = candles[i].C;
                    }
                }
                var pivot = (high + low + close) / 3;
                var pivotValues = IndicatorCatalog.Calculate(candles, Indicators[1]);
                Log.AppendLine(StringTable.aot() + pivotValues[0][count - 1] + StringTable.aoq() + pivot + StringTable.aoU() + pivotValues[1][count - 1] + StringTable.aoq() + (2 * pivot - low) + StringTable.aou() + pivotValues[2][count - 1] + StringTable.aoq() + (2 * pivot - high) + StringTable.aoV() + pivotValues[5][count - 1] + StringTable.aoq() + (high + 2 * (pivot - low)));
                var atr = IndicatorCatalog.AverageTrueRange(candles, 10);
                var lowerBand = double.NaN;
                var upperBand = double.NaN;
                var direction = 1;
                var trendValues = IndicatorCatalog.Calculate(candles, Indicators[0]);
                var mismatches = 0;
                var checkedCount = 0;
                for (int i = 0; i < count; i++)
                {
                    if (!double.IsNaN(atr[i]))
                    {
                        // Raw bands sit three range values either side of the bar's midpoint. A
                        // band is only tightened toward the previous one while the previous close
                        // stays on its side.
                        var middle = (candles[i].H + candles[i].L) / 2;
                        var lower = middle - 3 * atr[i];
                        var upper = middle + 3 * atr[i];
                        // On the first bar with a range value both stored bands are still NaN.
                        // That skips the tightening and the direction test, so candles[i-1] is
                        // only read once a previous band exists.
                        if (!double.IsNaN(lowerBand) && candles[i - 1].C > lowerBand)
                        {
                            lower = Math.Max(lower, lowerBand);
                        }
                        if (!double.IsNaN(upperBand) && candles[i - 1].C < upperBand)
                        {
                            upper = Math.Min(upper, upperBand);
                        }
                        if (!double.IsNaN(lowerBand))
                        {
                            // Direction still compares against the previous bar's bands, because
                            // they are overwritten only after this line. A down trend turns up
                            // when the close rises above the old upper band, and an up trend turns
                            // down when it falls below the old lower band.
                            direction = direction == -1 && candles[i].C > upperBand ? 1 : direction == 1 && candles[i].C < lowerBand ? -1 : direction;
                        }
                        lowerBand = lower;
                        upperBand = upper;
                        // Only the last 200 bars are compared. The indicator line matching the
                        // computed direction must equal the computed band within 1e-9, and a NaN
                        // there counts as a mismatch.
                        if (i >= count - 200)
                        {
                            checkedCount++;
                            var actual = direction == 1 ? trendValues[0][i] : trendValues[1][i];
                            var expected = direction == 1 ? lower : upper;
                            if (double.IsNaN(actual) || Math.Abs(actual - expected) > 0.000000001)
                            {
                                mismatches++;
                            }
                        }
                    }
                }
                Log.AppendLine(StringTable.aov() + checkedCount + StringTable.amg() + mismatches + StringTable.aoW() + direction + StringTable.aow() + (direction == 1 ? trendValues[0][count - 1] : trendValues[1][count - 1]));
                return Owner;
            }

            /// <summary>
            /// One line per indicator on the active chart: its label, then its error or the count
            /// of values its lines hold.
            /// </summary>
            public Form AppendIndicatorStatistics()
            {
                var chart = Owner.chartHost2.ActiveDocument;
                foreach (GostergeAyar indicator in chart.Settings.Gostergeler)
                {
                    // A null cached result prints "-". A non-null Hata text is printed instead of
                    // the count; otherwise non-NaN values are counted across all lines, so lines
                    // [1, NaN, 2] and [NaN, 3] give 3.
                    OzelSonuc result = ResultCache.GetCachedResult(indicator);
                    Log.AppendLine(IndicatorCatalog.BuildLabel(indicator) + ": " + (result == null ? "-" : result.Hata ?? result.Duz.Sum(line => line.Count(value => !double.IsNaN(value))).ToString()));
                }
                return Owner;
            }

            public Form ClearIndicators()
            {
                var chart = Owner.chartHost2.ActiveDocument;
                // A snapshot is iterated, so a change to Indicators during RemoveIndicator cannot
                // break the loop. The list is emptied afterwards either way.
                foreach (var indicator in Indicators.ToList())
                {
                    chart.RemoveIndicator(indicator);
                }
                Indicators.Clear();
                return null;
            }
        }
    }
}
