/*
 * Builds the account views of the main form: net holdings valued in an exposure grid, a
 * time-ordered list of deal openings, closings and cash movements, a positions list with a balance
 * summary, and deal rows handed to chart panels. Deal, position and order records are dictionaries
 * read through JsonHelper and resolved against itemCatalog for multiplier, decimals and
 * currencies. The history period is kept in settings (GecmisDonem, GecmisBas, GecmisBit);
 * LoadHistory turns it into bounds and queues a DataLoader, ShowPortfolio stores the start bound
 * in HistoryFrom, and RefreshTransactions and ShowHistory reuse HistoryFrom and HistoryTo. Menu
 * items made by CreateGroupedMenuItem are registered in menuGroups so UpdateMenuChecks can tick
 * them whenever a setting changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ZalvaRa.Terminal;
using App;
using App.Hosting;
using Resources;

namespace Charting
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Rebuilds the exposure grid from the array held under GetString582 in StateMap. Each
        /// record adds a signed quantity per currency or per name, each key is then valued at a
        /// price, and the rows are listed largest value first. When StateMap is null the grid is
        /// cleared and only the trailing item is added.
        /// </summary>
        private void RefreshHoldings()
        {
            // Totals holds the running sum per key and Keys holds the keys to list; both start
            // empty on every call, so nothing carries over from the previous refresh.
            var accumulator = new Accumulator();
            accumulator.Totals = new Dictionary<string, double>();
            accumulator.Keys = new List<string>();
            Action<string, double> add = accumulator.Add;
            if (StateMap != null)
            {
                foreach (object entry in JsonHelper.AsArray(JsonHelper.GetValue(StateMap, StringTable.GetString582())))
                {
                    // Entries that are not dictionaries are skipped, not counted as zero.
                    var record = JsonHelper.AsDictionary(entry);
                    if (record == null)
                        continue;
                    var instrument = itemCatalog.Find(JsonHelper.GetString(record, StringTable.GetString386()));
                    // The sign is -1 when the side field equals GetString650, otherwise +1, so
                    // opposite sides offset each other in the totals.
                    double sign = JsonHelper.GetString(record, StringTable.GetString654()) == StringTable.GetString650() ? -1 : 1;
                    // Quantity is the amount field times a size: the record's GetString708 value
                    // if present, else the instrument's Multiplier, else 1. For example, an amount
                    // of 0.5 with Multiplier 100000 and no GetString708 field gives 50000.
                    var quantity = JsonHelper.GetDouble(record, StringTable.GetString353()) *
                                   (JsonHelper.HasKey(record, StringTable.GetString708())
                                       ? JsonHelper.GetDouble(record, StringTable.GetString708())
                                       : (instrument != null ? instrument.Multiplier : 1d));
                    // Instruments with a base currency that are not on exchange GetString815 are
                    // split into two currency legs; every other record, including an unknown
                    // instrument, counts under a single name.
                    if (instrument != null && instrument.Exchange != StringTable.GetString815() && instrument.BaseCurrency.Length > 0)
                    {
                        // Base leg gets +sign*quantity and quote leg gets -sign*quantity*price
                        // field GetString1239. For example, sign +1, quantity 2 and price 1.1 add
                        // +2 to the base and -2.2 to the quote currency.
                        add(instrument.BaseCurrency, sign * quantity);
                        add(instrument.QuoteCurrency, -sign * quantity * JsonHelper.GetDouble(record, StringTable.GetString1239()));
                    }
                    else
                    {
                        // Without a catalog match the raw GetString386 value of the record is used
                        // as the key.
                        add(instrument != null ? instrument.Name : JsonHelper.GetString(record, StringTable.GetString386()), sign * quantity);
                    }
                }
            }

            accumulator.AbsoluteTotals = new Dictionary<string, double>();
            var prices = new Dictionary<string, double>();
            double maxValue = 0;
            // Values each key: the catalog price by name, or when that is zero or negative, the
            // Bid of the first sorted instrument that the filter accepts, times its conversion
            // factor.
            foreach (var key in accumulator.Keys)
            {
                var filter = new ItemNameFilter();
                filter.Totals = accumulator;
                filter.Name = key;
                var price = itemCatalog.GetPriceOf(filter.Name);
                if (price <= 0)
                {
                    Instrument match;
                    // SortedInstruments is read under itemCatalog.SyncRoot, so the search and any
                    // writer that locks SyncRoot do not overlap.
                    lock (itemCatalog.SyncRoot)
                    {
                        match = itemCatalog.SortedInstruments.FirstOrDefault(filter.Matches);
                    }

                    if (match != null)
                        price = match.Bid * itemCatalog.GetConversionFactor(match, match.Bid);
                }

                // A key with no price and no match keeps a price of zero, so its value is zero and
                // its price column shows GetString18.
                prices[filter.Name] = price;
                accumulator.AbsoluteTotals[filter.Name] = accumulator.Totals[filter.Name] * price;
                // maxValue tracks the largest absolute value across all keys and scales the bar
                // column below.
                maxValue = Math.Max(maxValue, Math.Abs(accumulator.AbsoluteTotals[filter.Name]));
            }

            ExposureGrid.BeginUpdate();
            ExposureGrid.Items.Clear();
            // FocusedItem is cleared before the rebuild and reassigned to the new trailing item
            // afterwards.
            FocusedItem = null;

            // Rows are ordered descending by accumulator.GetAbsolute over each key.
            foreach (var key in accumulator.Keys.OrderByDescending<string, double>(accumulator.GetAbsolute))
            {
                // Prices under 10 are shown with 5 decimals and others with 2; 1.08 becomes
                // 1.08000 and 152.3 becomes 152.30.
                var item = ExposureGrid.AddRow(
                    new[]
                    {
                        key, Formatter.FormatNumber(accumulator.Totals[key]),
                        prices[key] > 0 ? Formatter.FormatFixed(prices[key], prices[key] < 10 ? 5 : 2) : StringTable.GetString18(),
                        Formatter.FormatNumber(accumulator.AbsoluteTotals[key]), StringTable.GetString18()
                    }, key);
                item.ImageKey = accumulator.Totals[key] >= 0 ? StringTable.GetString760() : StringTable.GetString761();
                // The fifth column's Tag holds the value as a fraction of maxValue, from -1 to 1;
                // a value of -500 with maxValue 1000 gives -0.5, and all rows get 0 when maxValue
                // is 0.
                item.SubItems[4].Tag = maxValue > 0 ? accumulator.AbsoluteTotals[key] / maxValue : 0d;
            }

            FocusedItem = ExposureGrid.CreateItem(StringTable.GetString18(), StringTable.GetString759());
            ExposureGrid.EndUpdate();
            RefreshGridIfReady((SortableListView) ExposureGrid);
            // UpdateSummary receives the valued totals of every key.
            UpdateSummary(accumulator.AbsoluteTotals.Values);
        }

        /// <summary>
        /// Makes a menu item whose click runs action through an ActionHandler2, and files it under
        /// key in menuGroups. Several items may share a key; all of them are ticked or unticked
        /// together by UpdateMenuChecks.
        /// </summary>
        private ToolStripMenuItem CreateGroupedMenuItem(string key, string text, Action action)
        {
            var handler = new ActionHandler2();
            handler.Callback = action;
            // Tag is set to true on the item, as on the view submenu built later in this file.
            var item = new ToolStripMenuItem(Translations.Translate(text)) {Tag = true};
            item.Click += handler.Invoke;
            List<ToolStripMenuItem> items;
            if (!menuGroups.TryGetValue(key, out items))
                menuGroups[key] = items = new List<ToolStripMenuItem>();
            items.Add(item);
            return item;
        }

        /// <summary>
        /// Syncs every check mark with the current settings; call it after any change to
        /// GecmisGrafikte, GecmisDonem or GecmisKip.
        /// </summary>
        private void UpdateMenuChecks()
        {
            if (ActiveMenu != null)
                ActiveMenu.Checked = settings.GecmisGrafikte;
            // An item is ticked when its group key is GetString1263 plus the period, or
            // GetString1264 plus the view, or, since && binds tighter than ||, the key
            // GetString1265 while GecmisGrafikte is true.
            foreach (var group in menuGroups)
                foreach (var item in group.Value)
                    item.Checked = group.Key == (StringTable.GetString1263() + settings.GecmisDonem) ||
                                   group.Key == (StringTable.GetString1264() + settings.GecmisKip) ||
                                   group.Key == StringTable.GetString1265() && settings.GecmisGrafikte;
        }

        /// <summary>
        /// Returns the text describing the selected period: a translated label for each of the two
        /// fixed periods, a from-to range of local dates for the custom period GetString920, and a
        /// translated fallback for anything else.
        /// </summary>
        private string GetPeriodLabel()
        {
            var period = settings.GecmisDonem;
            if (period == StringTable.GetString1266())
                return Translations.Translate(StringTable.GetString1267());
            if (period == StringTable.GetString1268())
                return Translations.Translate(StringTable.GetString1269());
            if (period == StringTable.GetString920())
            {
                // GecmisBas and GecmisBit are Unix milliseconds, shown as local dates in format
                // GetString595.
                var from = DateTimeOffset.FromUnixTimeMilliseconds(settings.GecmisBas).LocalDateTime;
                var to = DateTimeOffset.FromUnixTimeMilliseconds(settings.GecmisBit).LocalDateTime;
                return from.ToString(StringTable.GetString595()) + StringTable.GetString1270() + to.ToString(StringTable.GetString595());
            }

            return Translations.Translate(StringTable.GetString1271());
        }

        /// <summary>
        /// Only one trade report window is kept: an open one is closed before a new one is built
        /// from the current deals, orders, period label and HistoryFrom/HistoryTo bounds.
        /// </summary>
        public void ShowHistory()
        {
            if (TradeReportWindow != null && !TradeReportWindow.IsDisposed)
                TradeReportWindow.Close();
            // itemCatalog.Find is passed as a delegate, so the report resolves instruments against
            // the live catalog.
            TradeReportWindow = new TradeReportForm(HistoryDeals, HistoryOrders, itemCatalog.Find, GetPeriodLabel(), HistoryFrom, HistoryTo);
            TradeReportWindow.Show(this);
        }

        /// <summary>
        /// Flips GecmisGrafikte and saves it before refreshing check marks and chart rows, so the
        /// menu and charts both reflect the stored value.
        /// </summary>
        private void ToggleChart()
        {
            settings.GecmisGrafikte = !settings.GecmisGrafikte;
            settings.Save();
            UpdateMenuChecks();
            RebuildChartRows();
        }

        /// <summary>
        /// Builds one ChartRow per deal whose instrument is in the catalog, with open and close
        /// times and prices and a tooltip, then attaches the list to every chart panel.
        /// </summary>
        public void RebuildChartRows()
        {
            HistoryChartRows = new List<ChartRow>();
            foreach (var record in HistoryDeals)
            {
                var instrument = itemCatalog.Find(JsonHelper.GetString(record, StringTable.GetString386()));
                // Deals with an unknown instrument are left off the charts, unlike in
                // RefreshTransactions, which still lists them.
                if (instrument == null) continue;
                var isSell = JsonHelper.GetString(record, StringTable.GetString654()) == StringTable.GetString650();
                var row = new ChartRow();
                row.Symbol = instrument.DefaultName;
                row.OrderId = JsonHelper.GetString(record, StringTable.GetString662());
                row.IsSell = isSell;
                // Times arrive as doubles and are truncated to long.
                row.OpenTime = (long) JsonHelper.GetDouble(record, StringTable.GetString1247());
                row.CloseTime = (long) JsonHelper.GetDouble(record, StringTable.GetString1272());
                row.OpenPrice = JsonHelper.GetDouble(record, StringTable.GetString1239());
                row.ClosePrice = JsonHelper.GetDouble(record, StringTable.GetString1273());
                // Tooltip text joins order id, side, scaled amount, instrument name, open and
                // close price and the translated GetString1192 value from field GetString687.
                row.Tooltip = StringTable.GetString958() + JsonHelper.GetString(record, StringTable.GetString662()) + StringTable.GetString323() +
                              (isSell ? StringTable.GetString656() : StringTable.GetString657()) + StringTable.GetString323() +
                              Formatter.FormatScaled(JsonHelper.GetDouble(record, StringTable.GetString353()), instrument.Multiplier) + StringTable.GetString323() +
                              instrument.Name + StringTable.GetString453() +
                              instrument.FormatPrice(JsonHelper.GetDouble(record, StringTable.GetString1239())) + StringTable.GetString1064() +
                              instrument.FormatPrice(JsonHelper.GetDouble(record, StringTable.GetString1273())) + StringTable.GetString21() +
                              Translations.Translate(StringTable.GetString1192()) + StringTable.GetString401() +
                              Formatter.FormatNumber(JsonHelper.GetDouble(record, StringTable.GetString687()));
                HistoryChartRows.Add(row);
            }

            foreach (ChartPanel chart in chartHost2.Charts)
            {
                // All panels share the same list; when GecmisGrafikte is false they get null, and
                // each panel is invalidated so it repaints either way.
                chart.TradeHistoryRows = settings.GecmisGrafikte ? HistoryChartRows : null;
                chart.Invalidate();
            }
        }

        private void ToggleListViews()
        {
            // Exactly one of the two lists is visible, chosen by whether GecmisKip equals kP, the
            // view whose menu item reloads the transactions. The visible one is brought to the front.
            DockTop.Visible = settings.GecmisKip != StringTable.kP();
            FocusedPane.Visible = settings.GecmisKip == StringTable.kP();
            (settings.GecmisKip == StringTable.kP() ? FocusedPane : DockTop).BringToFront();
            // Refreshes check marks so the item for the current GecmisKip view is ticked.
            UpdateMenuChecks();
        }

        /// <summary>
        /// Returns the toolbar menu items. Items made through CreateGroupedMenuItem are registered
        /// in menuGroups so their check marks follow the history settings.
        /// </summary>
        private ToolStripItem[] BuildToolbarItems()
        {
            // ToolbarMenuState holds the Details and Icons items and this form, and their click
            // handlers run on it.
            var state = new ToolbarMenuState();
            state.Owner = this;

            var resetItem = CreateGroupedMenuItem(StringTable.GetString1274(), StringTable.GetString474(), ResetHistory);

            var clearItem = CreateGroupedMenuItem(StringTable.GetString1275(), StringTable.GetString1276(), ClearHistoryAndRefresh);

            var previousItem = CreateGroupedMenuItem(StringTable.GetString1277(), StringTable.GetString1271(), SelectPreviousPeriod);

            var currentItem = CreateGroupedMenuItem(StringTable.GetString1278(), StringTable.GetString1267(), SelectCurrentPeriod);

            var nextItem = CreateGroupedMenuItem(StringTable.GetString1279(), StringTable.GetString1269(), SelectNextPeriod);

            var accountsItem = CreateGroupedMenuItem(StringTable.GetString1280(), StringTable.GetString1281(), RefreshAccounts2);

            var reloadItem = CreateGroupedMenuItem(StringTable.GetString1265(), StringTable.GetString1282(), ReloadRecords);

            // The view submenu starts empty and is filled with the two mode items below; Details
            // starts checked.
            var viewMenu = CreateSubmenu(StringTable.GetString468(), new ToolStripItem[0]);
            state.DetailsItem = new ToolStripMenuItem(Translations.Translate(StringTable.GetString677())) {Checked = true};
            state.IconsItem = new ToolStripMenuItem(Translations.Translate(StringTable.GetString678()));
            state.DetailsItem.Click += state.SetDetailsMode;
            state.IconsItem.Click += state.SetIconsMode;
            viewMenu.DropDownItems.Add(state.DetailsItem);
            viewMenu.DropDownItems.Add(state.IconsItem);
            viewMenu.Tag = true;
            // When Formatter.IsScaled is true the view submenu is left out and a separator takes
            // its slot. Two items have no click handler.
            return new ToolStripItem[]
            {
                MarkAsChecked(CreateMenuItemWithShortcutText(StringTable.GetString221(), StringTable.GetString679(), OnOpenClick)),
                CreateSeparator(),
                resetItem,
                clearItem,
                CreateMenuItem(StringTable.GetString1283(), Keys.None, (EventHandler) null),
                CreateMenuItem(StringTable.GetString1284(), Keys.None, (EventHandler) null), CreateSeparator(),
                Formatter.IsScaled ? CreateSeparator() : viewMenu, CreateSeparator(), previousItem, currentItem, nextItem, accountsItem, CreateSeparator(),
                CreateSubmenu(StringTable.GetString699(), new ToolStripItem[] {CreateMenuItemWithShortcutText(StringTable.GetString700(), StringTable.GetString701(), OnRefreshClick)}),
                reloadItem
            };
        }

        /// <summary>
        /// Starts loading history for the period in settings. The start bound is three months or
        /// one month back from now for the two fixed periods and GecmisBas for the custom period;
        /// the end bound is GecmisBit only for the custom period, and 0 is used where no bound is
        /// set.
        /// </summary>
        private void LoadHistory()
        {
            var loader = new DataLoader();
            loader.Owner = this;
            // ColumnCount is incremented first, so each load gets a RequestId one larger than the
            // one before.
            loader.RequestId = ++ColumnCount;
            var period = settings.GecmisDonem;
            // Check marks are updated before the load is queued, so the menu shows the new period
            // at once.
            UpdateMenuChecks();
            loader.Offset = period == StringTable.GetString1266()
                ? DateTimeOffset.UtcNow.AddMonths(-3).ToUnixTimeMilliseconds()
                : period == StringTable.GetString1268()
                    ? DateTimeOffset.UtcNow.AddMonths(-1).ToUnixTimeMilliseconds()
                    : period == StringTable.GetString920() ? settings.GecmisBas : 0L;
            loader.Cursor = period == StringTable.GetString920() ? settings.GecmisBit : 0L;
            // Load runs on a thread-pool thread, not on the UI thread.
            ThreadPool.QueueUserWorkItem(loader.Load);
        }

        /// <summary>
        /// Reads the GetString380 date text with the invariant culture and returns it as Unix
        /// milliseconds in UTC, or 0 when it cannot be parsed.
        /// </summary>
        private static long ParseDateToUnixMs(Dictionary<string, object> record)
        {
            DateTime date;
            return !DateTime.TryParse(JsonHelper.GetString(record, StringTable.GetString380()), CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal, out date)
                ? 0L
                : new DateTimeOffset(date, TimeSpan.Zero).ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// A bound of 0 or less means that side is open; both bounds are inclusive. A record whose
        /// date fails to parse gets time 0 and is therefore dropped whenever from is positive.
        /// </summary>
        private static bool IsInDateRange(Dictionary<string, object> record, long from, long to)
        {
            var time = ParseDateToUnixMs(record);
            return (from <= 0 || time >= from) && (to <= 0 || !(time > to));
        }

        /// <summary>
        /// Shows a modal from/to date dialog and, on OK, stores the range as the custom period and
        /// reloads history. Cancel leaves settings unchanged.
        /// </summary>
        private void ShowDateRangeDialog()
        {
            var dialog = new Form
            {
                Text = Translations.Translate(StringTable.GetString1281()), FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false,
                MinimizeBox = false, StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(300, 118),
                Font = Font, ShowInTaskbar = false
            };
            try
            {
                // With no stored start the picker defaults to one month before today; with no
                // stored end it defaults to today.
                var fromPicker = new DateTimePicker
                {
                    Format = DateTimePickerFormat.Short, Location = new Point(110, 14), Width = 170,
                    Value = settings.GecmisBas <= 0
                        ? DateTime.Today.AddMonths(-1)
                        : DateTimeOffset.FromUnixTimeMilliseconds(settings.GecmisBas).LocalDateTime.Date
                };
                var toPicker = new DateTimePicker
                {
                    Format = DateTimePickerFormat.Short, Location = new Point(110, 46), Width = 170,
                    Value = settings.GecmisBit <= 0
                        ? DateTime.Today
                        : DateTimeOffset.FromUnixTimeMilliseconds(settings.GecmisBit).LocalDateTime.Date
                };
                var okButton = new Button
                    {Text = Translations.Translate(StringTable.GetString330()), DialogResult = DialogResult.OK, Location = new Point(116, 82), Size = new Size(80, 25)};
                var cancelButton = new Button
                    {Text = Translations.Translate(StringTable.GetString704()), DialogResult = DialogResult.Cancel, Location = new Point(204, 82), Size = new Size(80, 25)};
                dialog.Controls.AddRange(new Control[]
                {
                    new Label {Text = Translations.Translate(StringTable.GetString1285()) + StringTable.GetString703(), Location = new Point(14, 18), AutoSize = true}, fromPicker,
                    new Label {Text = Translations.Translate(StringTable.GetString1286()) + StringTable.GetString703(), Location = new Point(14, 50), AutoSize = true}, toPicker, okButton, cancelButton
                });
                dialog.AcceptButton = okButton;
                dialog.CancelButton = cancelButton;
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                var from = fromPicker.Value.Date;
                var to = toPicker.Value.Date;
                // A reversed range is swapped rather than rejected.
                if (to < from)
                {
                    var swap = from;
                    from = to;
                    to = swap;
                }

                // The start is local midnight of the first day, and the end is one millisecond
                // before local midnight after the last day, so the whole last day is included.
                // Picking the 5th to the 7th covers 5th 00:00:00.000 to 7th 23:59:59.999.
                settings.GecmisBas = new DateTimeOffset(from).ToUnixTimeMilliseconds();
                settings.GecmisBit = new DateTimeOffset(to.AddDays(1)).ToUnixTimeMilliseconds() - 1;
                // The period switches to GetString920 so GetPeriodLabel and LoadHistory use
                // GecmisBas and GecmisBit.
                settings.GecmisDonem = StringTable.GetString920();
                settings.Save();
                LoadHistory();
            }
            finally
            {
                // The dialog is disposed even when it was cancelled or an exception was thrown.
                if (dialog != null) dialog.Dispose();
            }
        }

        /// <summary>
        /// Fills FocusedPane with an opening row and a closing row per deal plus cash and bonus
        /// movements, each keyed by a time, then lists them ordered by GetConfigKey and scrolls to
        /// the last row. Nothing happens when FocusedPane is null.
        /// </summary>
        public void RefreshTransactions()
        {
            if (FocusedPane == null) return;
            var rows = new List<KeyValuePair<long, string[]>>();
            foreach (var record in HistoryDeals)
            {
                var instrument = itemCatalog.Find(JsonHelper.GetString(record, StringTable.GetString386()));
                // Decimals come from the record's GetString1246 field if present, else the
                // instrument, else 5.
                var decimals = JsonHelper.HasKey(record, StringTable.GetString1246()) ? (int) JsonHelper.GetDouble(record, StringTable.GetString1246()) : (instrument != null ? instrument.Decimals : 5);
                var symbol = JsonHelper.GetString(record, StringTable.GetString707());
                // The display symbol falls back to the GetString386 field when GetString707 is
                // empty.
                if (symbol.Length == 0) symbol = JsonHelper.GetString(record, StringTable.GetString386());
                var isSell = JsonHelper.GetString(record, StringTable.GetString654()) == StringTable.GetString650();
                var orderId = JsonHelper.GetString(record, StringTable.GetString662());
                var amount = FormatValue(JsonHelper.GetDouble(record, StringTable.GetString353()), instrument != null ? instrument.Multiplier : 1d);
                var openTime = (long) JsonHelper.GetDouble(record, StringTable.GetString1247());
                var closeTime = (long) JsonHelper.GetDouble(record, StringTable.GetString1272());
                // The opening row takes the side as recorded and shows the open price, and its
                // suffix GetString1287 follows the order id.
                rows.Add(new KeyValuePair<long, string[]>(openTime,
                    new[]
                    {
                        openTime > 0 ? Formatter.FormatTimestamp(openTime) : StringTable.GetString833(),
                        orderId.Length > 0 ? orderId + StringTable.GetString1287() : StringTable.GetString833(), symbol,
                        FormatLabel(isSell ? StringTable.GetString650() : StringTable.GetString651(), null), StringTable.GetString1288(),
                        amount, Formatter.FormatFixed(JsonHelper.GetDouble(record, StringTable.GetString1239()), decimals), orderId,
                        Formatter.FormatNumber(JsonHelper.GetDouble(record, StringTable.GetString1241())), StringTable.GetString18(), StringTable.GetString18(), StringTable.GetString18(),
                        isSell ? StringTable.GetString761() : StringTable.GetString760()
                    }));

                // The closing note depends on the close kind: two kinds show the close price
                // inside their own text, two other kinds share one fixed text, and any other kind
                // gives GetString18.
                var closeKind = JsonHelper.GetString(record, StringTable.GetString1289());
                var note = closeKind == StringTable.GetString1290()
                    ? StringTable.GetString1296() + Formatter.FormatFixed(JsonHelper.GetDouble(record, StringTable.GetString1273()), decimals) + StringTable.GetString171()
                    : closeKind == StringTable.GetString1291()
                        ? StringTable.GetString1295() + Formatter.FormatFixed(JsonHelper.GetDouble(record, StringTable.GetString1273()), decimals) + StringTable.GetString171()
                        : closeKind == StringTable.GetString1292() || closeKind == StringTable.GetString1293()
                            ? StringTable.GetString1294()
                            : StringTable.GetString18();
                // The closing row shows the opposite side and the close price with suffix
                // GetString1297 on the order id, and takes its time from the close field.
                rows.Add(new KeyValuePair<long, string[]>(closeTime,
                    new[]
                    {
                        Formatter.FormatTimestamp(closeTime), orderId.Length > 0 ? orderId + StringTable.GetString1297() : StringTable.GetString833(), symbol,
                        FormatLabel(isSell ? StringTable.GetString651() : StringTable.GetString650(), null), StringTable.GetString1298(),
                        amount, Formatter.FormatFixed(JsonHelper.GetDouble(record, StringTable.GetString1273()), decimals), orderId,
                        StringTable.GetString18(), Formatter.FormatNumber(JsonHelper.GetDouble(record, StringTable.GetString1240())),
                        Formatter.FormatNumber(JsonHelper.GetDouble(record, StringTable.GetString687())), note,
                        isSell ? StringTable.GetString760() : StringTable.GetString761()
                    }));
            }

            if (HistoryOrders != null)
                foreach (var value in HistoryOrders)
                {
                    var entry = JsonHelper.AsDictionary(value);
                    if (entry == null) continue;
                    // Only movements of the five cash types or with the GetString1252 prefix are
                    // listed.
                    var type = JsonHelper.GetString(entry, StringTable.GetString1299());
                    var isCash = type == StringTable.GetString1300() || type == StringTable.GetString1301() || type == StringTable.GetString1302() ||
                                 type == StringTable.GetString1303() || type == StringTable.GetString1304();
                    var isBonus = type.StartsWith(StringTable.GetString1252());
                    if (!isCash && !isBonus) continue;
                    var status = JsonHelper.GetString(entry, StringTable.GetString1305());
                    // Status is either empty or one of three accepted values; any other status
                    // skips the movement.
                    if (status.Length > 0 && status != StringTable.GetString1306() && status != StringTable.GetString1307() && status != StringTable.GetString646())
                        continue;
                    // Movements are filtered by HistoryFrom to HistoryTo, the same bounds
                    // ShowPortfolio uses. HistoryFrom is set by ShowPortfolio.
                    if (!IsInDateRange(entry, HistoryFrom, HistoryTo)) continue;
                    var amount = JsonHelper.GetDouble(entry, StringTable.GetString1308());
                    // For these types a positive amount is turned negative, so an amount of 50
                    // becomes -50; amounts already negative stay as they are.
                    if (type == StringTable.GetString1301() || type == StringTable.GetString1302() || type == StringTable.GetString1304() || type == StringTable.GetString1309())
                        if (amount > 0)
                            amount = -amount;
                    var time = ParseDateToUnixMs(entry);
                    var description = JsonHelper.GetString(entry, StringTable.GetString1310());
                    var extra = JsonHelper.GetString(entry, StringTable.GetString1311());
                    // The extra text is joined to the description with GetString854, or stands
                    // alone when the description is empty.
                    if (extra.Length > 0)
                        description = description.Length > 0 ? description + StringTable.GetString854() + extra : extra;
                    var id = JsonHelper.GetString(entry, StringTable.GetString661());
                    rows.Add(new KeyValuePair<long, string[]>(time,
                        new[]
                        {
                            Formatter.FormatTimestamp(time),
                            id.Length > 8 ? id.Substring(0, 8) : id, StringTable.GetString18(),
                            Translations.Translate(isBonus ? StringTable.GetString1312() : StringTable.GetString1251()), StringTable.GetString18(),
                            StringTable.GetString18(), StringTable.GetString18(), StringTable.GetString18(), StringTable.GetString18(), StringTable.GetString18(),
                            Formatter.FormatNumber(amount), description, amount >= 0 ? StringTable.GetString760() : StringTable.GetString761()
                        }));
                }

            FocusedPane.BeginUpdate();
            FocusedPane.Items.Clear();
            foreach (var row in rows.OrderBy<KeyValuePair<long, string[]>, long>(GetConfigKey))
            {
                var values = row.Value;
                // Take(12) passes the first twelve strings of each row as columns.
                FocusedPane.AddRow(values.Take(12).ToArray(), null);
            }

            FocusedPane.EndUpdate();
            RefreshGridIfReady((SortableListView) FocusedPane);
            if (FocusedPane.Items.Count > 0)
                FocusedPane.Items[FocusedPane.Items.Count - 1].EnsureVisible();
        }

        /// <summary>
        /// Fills DockTop with one row per position and a trailing summary row of balance, bonus,
        /// deposits, withdrawals and credit. An error is logged, but the list is still rebuilt from
        /// the data given.
        /// </summary>
        private void ShowPortfolio(List<Dictionary<string, object>> positions, double balance, object[] movements, long from, string error)
        {
            // HistoryFrom keeps this start bound for RefreshTransactions and the trade report.
            HistoryFrom = from;
            // Logging the error does not stop the rest of the method, so partial data is still
            // shown.
            if (error != null) AddLogEntry(Translations.Translate(StringTable.GetString1313()), error, StringTable.GetString409());
            DockTop.BeginUpdate();
            DockTop.Items.Clear();
            // Positions are ordered by GetAmount over each record.
            foreach (var record in positions.OrderBy<Dictionary<string, object>, double>(GetAmount))
            {
                var instrument = itemCatalog.Find(JsonHelper.GetString(record, StringTable.GetString386()));
                var decimals = JsonHelper.HasKey(record, StringTable.GetString1246()) ? (int) JsonHelper.GetDouble(record, StringTable.GetString1246()) : (instrument != null ? instrument.Decimals : 5);
                var symbol = JsonHelper.GetString(record, StringTable.GetString707());
                if (symbol.Length == 0) symbol = JsonHelper.GetString(record, StringTable.GetString386());
                var openPrice = JsonHelper.GetDouble(record, StringTable.GetString1239());
                var closePrice = JsonHelper.GetDouble(record, StringTable.GetString1273());
                double sign = (JsonHelper.GetString(record, StringTable.GetString654()) == StringTable.GetString650()) ? -1 : 1;
                // The change is a percent of the open price, flipped for the -1 side; open 100,
                // close 110 and sign -1 give -10. It is 0 when the open price is 0 or less.
                var changePercent = openPrice > 0 ? (closePrice - openPrice) / openPrice * 100 * sign : 0;
                var item = DockTop.AddRow(new[]
                {
                    JsonHelper.GetDouble(record, StringTable.GetString1247()) > 0 ? Formatter.FormatTimestamp(JsonHelper.GetDouble(record, StringTable.GetString1247())) : StringTable.GetString833(),
                    symbol,
                    JsonHelper.GetString(record, StringTable.GetString662()).Length > 0 ? JsonHelper.GetString(record, StringTable.GetString662()) : StringTable.GetString833(),
                    FormatLabel(JsonHelper.GetString(record, StringTable.GetString654()), null),
                    FormatValue(JsonHelper.GetDouble(record, StringTable.GetString353()), instrument != null ? instrument.Multiplier : 1d),
                    Formatter.FormatFixed(openPrice, decimals),
                    JsonHelper.GetDouble(record, StringTable.GetString668()) > 0 ? Formatter.FormatFixed(JsonHelper.GetDouble(record, StringTable.GetString668()), decimals) : StringTable.GetString18(),
                    JsonHelper.GetDouble(record, StringTable.GetString669()) > 0 ? Formatter.FormatFixed(JsonHelper.GetDouble(record, StringTable.GetString669()), decimals) : StringTable.GetString18(),
                    Formatter.FormatTimestamp(JsonHelper.GetDouble(record, StringTable.GetString1272())),
                    Formatter.FormatFixed(closePrice, decimals),
                    Formatter.FormatNumber(JsonHelper.GetDouble(record, StringTable.GetString1241())),
                    Formatter.FormatNumber(JsonHelper.GetDouble(record, StringTable.GetString1240())),
                    Formatter.FormatNumber(JsonHelper.GetDouble(record, StringTable.GetString687())),
                    changePercent.ToString(StringTable.GetString793(), CultureInfo.InvariantCulture) + StringTable.GetString1261()
                }, record);
                // Column 13 holds the change and is coloured rising, falling or plain text by its
                // sign.
                item.SubItems[13].ForeColor = changePercent > 0 ? RisingColor : changePercent < 0 ? FallingColor : ThemeManager.currentTheme.TextColor;
            }

            double deposits = 0, withdrawals = 0, bonus = 0;
            if (movements != null)
                foreach (var value in movements)
                {
                    var entry = JsonHelper.AsDictionary(value);
                    // Movements outside from to HistoryTo, or that are not dictionaries, are
                    // skipped.
                    if (entry == null || !IsInDateRange(entry, from, HistoryTo)) continue;
                    var type = JsonHelper.GetString(entry, StringTable.GetString1299());
                    var amount = JsonHelper.GetDouble(entry, StringTable.GetString1308());
                    // Deposits and withdrawals add absolute amounts, while bonus movements add
                    // their signed amount.
                    if (type == StringTable.GetString1300() || type == StringTable.GetString1303())
                        deposits += Math.Abs(amount);
                    else if (type == StringTable.GetString1301() || type == StringTable.GetString1302() || type == StringTable.GetString1304())
                        withdrawals += Math.Abs(amount);
                    else if (type.StartsWith(StringTable.GetString1252()))
                        bonus += amount;
                }

            // Credit is read from StateMap and is 0 when StateMap is null.
            var credit = StateMap != null ? JsonHelper.GetDouble(StateMap, StringTable.GetString1251()) : 0;
            var summary = DockTop.CreateItem(Translations.Translate(StringTable.GetString1314()) + StringTable.GetString323() + Formatter.FormatNumber(balance) + StringTable.GetString591() +
                                             Translations.Translate(StringTable.GetString1256()) + StringTable.GetString323() + Formatter.FormatNumber(bonus) + StringTable.GetString591() +
                                             Translations.Translate(StringTable.GetString1315()) + StringTable.GetString323() + Formatter.FormatNumber(deposits) + StringTable.GetString591() +
                                             Translations.Translate(StringTable.GetString1316()) + StringTable.GetString323() + Formatter.FormatNumber(-withdrawals) + StringTable.GetString591() +
                                             Translations.Translate(StringTable.GetString1254()) + StringTable.GetString323() + Formatter.FormatNumber(credit), StringTable.GetString410());
            // Column 12 of the summary row repeats the balance.
            summary.SubItems[12].Text = Formatter.FormatNumber(balance);
            DockTop.EndUpdate();
            RefreshGridIfReady((SortableListView) DockTop);
            // The summary row alone gives a count of 1, so scrolling happens only when there is at
            // least one position row.
            if (DockTop.Items.Count > 1)
                DockTop.Items[DockTop.Items.Count - 1].EnsureVisible();
        }

        /// <summary>
        /// FetchAccountRecord's result is passed to FillAccountList through RunInBackground.
        /// </summary>
        private void RunSummaryQuery()
        {
            RunInBackground<Dictionary<string, object>>(FetchAccountRecord, FillAccountList);
        }

        /// <summary>
        /// FetchProfile's result is passed to FillMessageList through RunInBackground.
        /// </summary>
        private void RunDetailQuery()
        {
            RunInBackground<Dictionary<string, object>>(FetchProfile, FillMessageList);
        }
    }
}
