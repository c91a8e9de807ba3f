/*
 * Fills four dock list views from JSON-like dictionaries and routes toolbar, navigator and menu
 * events to other members of the main form. Each Fetch method parses a GET response from
 * session.apiClient into a dictionary, and the matching Fill method rebuilds one list from it. A
 * Fill method always clears its list between BeginUpdate and EndUpdate, adds one row per valid
 * record and then calls RefreshGridIfReady. Navigator handlers read the current selection from
 * Outline and pass a path to an operation on chartHost2.ActiveDocument. Small nested classes hold
 * the state that event handlers and calls posted through UiDispatch.BeginInvokeSafe need.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using ZalvaRa.Terminal;
using App;
using App.Hosting;
using Experts;
using Resources;

namespace Charting
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Six key/value pairs are built once, when the class is first initialised. The collection
        /// initializer calls Dictionary.Add, so a repeated key in the table would throw inside the
        /// type initializer.
        /// </summary>
        private static readonly Dictionary<string, string> accountLabels = new Dictionary<string, string> { { StringTable.GetString1481(), StringTable.GetString1482() }, { StringTable.GetString1483(), StringTable.GetString1484() }, { StringTable.GetString1485(), StringTable.GetString1486() }, { StringTable.GetString1487(), StringTable.GetString1488() }, { StringTable.GetString1489(), StringTable.GetString1490() }, { StringTable.GetString1491(), StringTable.GetString1492() } };
        /// <summary>
        /// An array of ten pairs rather than a dictionary, so entries keep their order and a key
        /// may appear more than once without failing.
        /// </summary>
        private static readonly KeyValuePair<string, string>[] taskLabels = new[] { new KeyValuePair<string, string>(StringTable.GetString1493(), StringTable.GetString1494()), new KeyValuePair<string, string>(StringTable.GetString1495(), StringTable.GetString1496()), new KeyValuePair<string, string>(StringTable.GetString1497(), StringTable.GetString1498()), new KeyValuePair<string, string>(StringTable.GetString1499(), StringTable.GetString1500()), new KeyValuePair<string, string>(StringTable.GetString1501(), StringTable.GetString1502()), new KeyValuePair<string, string>(StringTable.GetString1503(), StringTable.GetString1504()), new KeyValuePair<string, string>(StringTable.GetString1505(), StringTable.GetString1506()), new KeyValuePair<string, string>(StringTable.GetString1507(), StringTable.GetString1508()), new KeyValuePair<string, string>(StringTable.GetString1509(), StringTable.GetString1510()), new KeyValuePair<string, string>(StringTable.GetString1511(), StringTable.GetString1512()) };
        /// <summary>
        /// Seven status strings tested by membership. A repeated value would just collapse into one
        /// entry, and lookups use the default case-sensitive string comparer.
        /// </summary>
        private static readonly HashSet<string> doneStatusKeys = new HashSet<string> { StringTable.GetString604(), StringTable.GetString605(), StringTable.GetString606(), StringTable.GetString607(), StringTable.GetString1513(), StringTable.GetString1514(), StringTable.GetString1515() };
        /// <summary>
        /// A large set of code strings pulled from the string table, including one entry outside
        /// the contiguous range. Membership tests are exact and case-sensitive, and duplicates
        /// collapse silently.
        /// </summary>
        private static readonly HashSet<string> knownIndexCodes = new HashSet<string> { StringTable.GetString1516(), StringTable.GetString1517(), StringTable.GetString1518(), StringTable.GetString1519(), StringTable.GetString1520(), StringTable.GetString1521(), StringTable.GetString1522(), StringTable.GetString1523(), StringTable.GetString1524(), StringTable.GetString1525(), StringTable.GetString1526(), StringTable.GetString1527(), StringTable.GetString1528(), StringTable.GetString1529(), StringTable.GetString1530(), StringTable.GetString1531(), StringTable.GetString1532(), StringTable.GetString750(), StringTable.GetString1533(), StringTable.GetString1534(), StringTable.GetString1535(), StringTable.GetString1536(), StringTable.GetString1537(), StringTable.GetString1538(), StringTable.GetString1539(), StringTable.GetString1540(), StringTable.GetString1541(), StringTable.GetString1542(), StringTable.GetString1543(), StringTable.GetString1544(), StringTable.GetString1545(), StringTable.GetString1546(), StringTable.GetString1547(), StringTable.GetString1548(), StringTable.GetString1549(), StringTable.GetString1550(), StringTable.GetString1551(), StringTable.GetString1552(), StringTable.GetString1553(), StringTable.GetString1554(), StringTable.GetString1555(), StringTable.GetString1556(), StringTable.GetString1557(), StringTable.GetString1558(), StringTable.GetString1559(), StringTable.GetString1560(), StringTable.GetString1561(), StringTable.GetString1562(), StringTable.GetString1563(), StringTable.GetString1564(), StringTable.GetString1565(), StringTable.GetString1566(), StringTable.GetString1567(), StringTable.GetString1568(), StringTable.GetString1569(), StringTable.GetString1570(), StringTable.GetString1571(), StringTable.GetString1572(), StringTable.GetString1573(), StringTable.GetString1574(), StringTable.GetString1575(), StringTable.GetString1576(), StringTable.GetString1577(), StringTable.GetString1578(), StringTable.GetString1579(), StringTable.GetString1580(), StringTable.GetString1581(), StringTable.GetString1582(), StringTable.GetString1583(), StringTable.GetString1584(), StringTable.GetString1585(), StringTable.GetString1586(), StringTable.GetString1587(), StringTable.GetString1588(), StringTable.GetString1589(), StringTable.GetString1590(), StringTable.GetString1591(), StringTable.GetString1592(), StringTable.GetString1593(), StringTable.GetString1594(), StringTable.GetString1595(), StringTable.GetString1596(), StringTable.GetString1597(), StringTable.GetString1598(), StringTable.GetString1599(), StringTable.GetString1600(), StringTable.GetString1601(), StringTable.GetString1602(), StringTable.GetString1603(), StringTable.GetString1604(), StringTable.GetString1605(), StringTable.GetString1606(), StringTable.GetString1607(), StringTable.GetString1608(), StringTable.GetString1609(), StringTable.GetString1610(), StringTable.GetString1611(), StringTable.GetString1612(), StringTable.GetString1613(), StringTable.GetString1614(), StringTable.GetString1615(), StringTable.GetString1616(), StringTable.GetString1617(), StringTable.GetString1618(), StringTable.GetString1619(), StringTable.GetString1620(), StringTable.GetString1621(), StringTable.GetString1622(), StringTable.GetString1623(), StringTable.GetString1624(), StringTable.GetString1625(), StringTable.GetString1626(), StringTable.GetString1627(), StringTable.GetString1628(), StringTable.GetString1629(), StringTable.GetString1630(), StringTable.GetString1631(), StringTable.GetString1632(), StringTable.GetString1633(), StringTable.GetString1634(), StringTable.GetString1635(), StringTable.GetString1636(), StringTable.GetString1637(), StringTable.GetString1638(), StringTable.GetString1639(), StringTable.GetString1640(), StringTable.GetString1641(), StringTable.GetString1642(), StringTable.GetString1643(), StringTable.GetString1644(), StringTable.GetString1645(), StringTable.GetString1646(), StringTable.GetString1647(), StringTable.GetString1648(), StringTable.GetString1649() };
        /// <summary>
        /// Maps codes to display names. Two different keys share the same value, which a dictionary
        /// allows, but a duplicate key would throw when the type is initialised.
        /// </summary>
        private static readonly Dictionary<string, string> codeNames = new Dictionary<string, string> { { StringTable.GetString1197(), StringTable.GetString1650() }, { StringTable.GetString1651(), StringTable.GetString1652() }, { StringTable.GetString1653(), StringTable.GetString1654() }, { StringTable.GetString1655(), StringTable.GetString1656() }, { StringTable.GetString1657(), StringTable.GetString1658() }, { StringTable.GetString1659(), StringTable.GetString1660() }, { StringTable.GetString1661(), StringTable.GetString1662() }, { StringTable.GetString1663(), StringTable.GetString1664() }, { StringTable.GetString1665(), StringTable.GetString1666() }, { StringTable.GetString1667(), StringTable.GetString1668() }, { StringTable.GetString1669(), StringTable.GetString1670() }, { StringTable.GetString1671(), StringTable.GetString1672() }, { StringTable.GetString1673(), StringTable.GetString1674() }, { StringTable.GetString1675(), StringTable.GetString1676() }, { StringTable.GetString1677(), StringTable.GetString1678() }, { StringTable.GetString1679(), StringTable.GetString1680() }, { StringTable.GetString1681(), StringTable.GetString1682() }, { StringTable.GetString1683(), StringTable.GetString1684() }, { StringTable.GetString1685(), StringTable.GetString1686() }, { StringTable.GetString1687(), StringTable.GetString1688() }, { StringTable.GetString1689(), StringTable.GetString1688() }, { StringTable.GetString1690(), StringTable.GetString1691() }, { StringTable.GetString1692(), StringTable.GetString1693() }, { StringTable.GetString1694(), StringTable.GetString1695() }, { StringTable.GetString1696(), StringTable.GetString1697() }, { StringTable.GetString1698(), StringTable.GetString1699() }, { StringTable.GetString1700(), StringTable.GetString1701() }, { StringTable.GetString1702(), StringTable.GetString1703() }, { StringTable.GetString1704(), StringTable.GetString1705() }, { StringTable.GetString1706(), StringTable.GetString1707() }, { StringTable.GetString1708(), StringTable.GetString1709() }, { StringTable.GetString1710(), StringTable.GetString1711() } };
        /// <summary>
        /// Each of the three period selectors writes a different table string into
        /// settings.GecmisDonem and only then calls LoadHistory, so the reload runs after the
        /// setting has changed.
        /// </summary>
        private void SelectPreviousPeriod()
        {
            settings.GecmisDonem = StringTable.GetString684();
            LoadHistory();
        }

        private void SelectCurrentPeriod()
        {
            settings.GecmisDonem = StringTable.GetString1266();
            LoadHistory();
        }

        private void SelectNextPeriod()
        {
            settings.GecmisDonem = StringTable.GetString1268();
            LoadHistory();
        }

        /// <summary>
        /// Forwards straight to ShowDateRangeDialog, with no state of its own.
        /// </summary>
        private void RefreshAccounts2()
        {
            ShowDateRangeDialog();
        }

        private void ReloadRecords()
        {
            ToggleChart();
        }

        /// <summary>
        /// Opens the order window with both arguments null, meaning no preselected values are
        /// passed from this button.
        /// </summary>
        private void OnOpenClick(object sender, EventArgs e)
        {
            OpenOrderWindow(null, null);
        }

        private void OnRefreshClick(object sender, EventArgs e)
        {
            ShowHistory();
        }

        /// <summary>
        /// Key selector for pairs of long and string arrays. It shares its name with the
        /// string-keyed overload further down, and C# picks between them by parameter type.
        /// </summary>
        private static long GetConfigKey(KeyValuePair<long, string[]> pair)
        {
            return pair.Key;
        }

        /// <summary>
        /// Reads one numeric field of a record through JsonHelper. It is static so it can serve as
        /// a method group in LINQ projections.
        /// </summary>
        private static double GetAmount(Dictionary<string, object> record)
        {
            return JsonHelper.GetDouble(record, StringTable.GetString1272());
        }

        /// <summary>
        /// Issues a GET through the session's API client and converts the parsed response to a
        /// dictionary for FillAccountList.
        /// </summary>
        private Dictionary<string, object> FetchAccountRecord()
        {
            return JsonHelper.AsDictionary(session.apiClient.Get(StringTable.GetString1452()));
        }

        /// <summary>
        /// Rebuilds the bottom dock list from the array stored under one key of the response.
        /// Entries that do not convert to a dictionary are skipped.
        /// </summary>
        private void FillAccountList(Dictionary<string, object> data)
        {
            DockBottom.BeginUpdate();
            DockBottom.Items.Clear();
            foreach (var entry in JsonHelper.AsArray(JsonHelper.GetValue(data, StringTable.GetString1453())))
            {
                var record = JsonHelper.AsDictionary(entry);
                if (record == null)
                {
                    continue;
                }

                // The third column holds a timestamp-like string with each '-' turned into '.'.
                // When the result is at least 16 characters long it is cut to its first 16. A
                // 19-character value keeps 16 characters with dots, while a value shorter than 16
                // is shown as it came, dashes included. The row tag is another string field of the
                // record.
                var item = DockBottom.AddRow(new[] { JsonHelper.GetString(record, StringTable.GetString1317()), JsonHelper.GetString(record, StringTable.GetString1454()), JsonHelper.GetString(record, StringTable.GetString1455()).Replace('-', '.').Length >= 16 ? JsonHelper.GetString(record, StringTable.GetString1455()).Replace('-', '.').Substring(0, 16) : JsonHelper.GetString(record, StringTable.GetString1455()) }, JsonHelper.GetString(record, StringTable.GetString1456()));
                item.ImageKey = StringTable.GetString758();
            }

            DockBottom.EndUpdate();
            RefreshGridIfReady(DockBottom);
        }

        /// <summary>
        /// GET call whose parsed dictionary is passed to FillMessageList.
        /// </summary>
        private Dictionary<string, object> FetchProfile()
        {
            return JsonHelper.AsDictionary(session.apiClient.Get(StringTable.GetString1457()));
        }

        /// <summary>
        /// Rebuilds the centre dock list of messages. It counts unread entries, shows those rows in
        /// bold and keeps the user's selection across the rebuild. The unread count then drives the
        /// tool button icon and tooltip.
        /// </summary>
        private void FillMessageList(Dictionary<string, object> data)
        {
            // Captures the id of the first selected row before Items.Clear discards it, so the
            // same record can be reselected once the list is filled again.
            var selectedId = DockCenter.SelectedItems.Count > 0 ? JsonHelper.GetString(DockCenter.SelectedItems[0].Tag as Dictionary<string, object>, StringTable.GetString661()) : null;
            DockCenter.BeginUpdate();
            DockCenter.Items.Clear();
            var unreadCount = 0;
            foreach (var entry in JsonHelper.AsArray(JsonHelper.GetValue(data, StringTable.GetString1453())))
            {
                var record = JsonHelper.AsDictionary(entry);
                if (record == null)
                {
                    continue;
                }

                // A record counts as unread when this boolean field is false. Each unread record
                // adds one to unreadCount and gets the unread image key.
                var isRead = JsonHelper.GetBool(record, StringTable.GetString1319());
                if (!isRead)
                {
                    unreadCount++;
                }

                // The second and third columns are the same for every row: the branding title and
                // the session's full user name. Only the first and fourth columns come from the
                // record.
                var item = DockCenter.AddRow(new[] { JsonHelper.GetString(record, StringTable.GetString1317()), Branding.Title, session.FullUserName, Formatter.FormatDateStringLong(JsonHelper.GetString(record, StringTable.GetString1248())) }, record);
                item.ImageKey = isRead ? StringTable.GetString756() : StringTable.GetString757();
                if (!isRead)
                {
                    // Each unread row gets its own bold Font built from the list's current font.
                    item.Font = new Font(DockCenter.Font, FontStyle.Bold);
                }

                // The selection is restored by comparing the same id field, so a record that
                // vanished from the response leaves nothing selected.
                if (selectedId != null && JsonHelper.GetString(record, StringTable.GetString661()) == selectedId)
                {
                    item.Selected = true;
                }
            }

            DockCenter.EndUpdate();
            RefreshGridIfReady(DockCenter);
            // With three unread messages, the tooltip is the translated base text, then a table
            // prefix, then "3", then a table suffix. With zero unread it is the base text followed
            // by another table string, and the icon switches accordingly.
            ToolButton.Image = IconFactory.GetIcon(unreadCount > 0 ? StringTable.GetString757() : StringTable.GetString309());
            ToolButton.ToolTipText = Translations.Translate(StringTable.GetString310()) + (unreadCount > 0 ? StringTable.GetString172() + unreadCount + StringTable.GetString174() : StringTable.GetString18());
        }

        /// <summary>
        /// GET call whose parsed dictionary feeds FillTaskList.
        /// </summary>
        private Dictionary<string, object> FetchTaskRecord()
        {
            return JsonHelper.AsDictionary(session.apiClient.Get(StringTable.GetString1458()));
        }

        /// <summary>
        /// Rebuilds the floating dock list of tasks in ascending order of a millisecond timestamp
        /// field. It colours the level column and scrolls to the first task that is not yet in the
        /// past.
        /// </summary>
        private void FillTaskList(Dictionary<string, object> data)
        {
            DockFloating.BeginUpdate();
            DockFloating.Items.Clear();
            // Non-dictionary entries are filtered out before sorting, so tasks.Count counts only
            // usable records. OrderBy is a stable sort, so tasks with equal timestamps keep their
            // response order.
            var tasks = JsonHelper.AsArray(JsonHelper.GetValue(data, StringTable.GetString1459())).Select(JsonHelper.AsDictionary).Where(task => task != null).OrderBy(task => JsonHelper.GetDouble(task, StringTable.GetString380())).ToList();
            // Unix milliseconds in UTC, the same unit that the timestamp field is compared against
            // below.
            var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            ListViewItem firstUpcoming = null;
            foreach (var task in tasks)
            {
                // The cast truncates toward zero, so 2.9 becomes level 2. Levels 3 and above take
                // the first label, exactly 2 takes the second, and anything lower, including 0 or
                // a missing value, takes the third.
                var level = (int)JsonHelper.GetDouble(task, StringTable.GetString1460());
                var item = DockFloating.AddRow(new[] { Formatter.FormatTimestampLong(JsonHelper.GetDouble(task, StringTable.GetString380())), JsonHelper.GetString(task, StringTable.GetString1461()), JsonHelper.GetString(task, StringTable.GetString1317()), level >= 3 ? StringTable.GetString765() : level == 2 ? StringTable.GetString9() : StringTable.GetString766(), JsonHelper.GetString(task, StringTable.GetString1462()), JsonHelper.GetString(task, StringTable.GetString1463()), JsonHelper.GetString(task, StringTable.GetString1464()), JsonHelper.GetString(task, StringTable.GetString1465()) }, task);
                // SubItems[3] is the level cell, the fourth array element above. Level 3 or more
                // is coloured red and level 2 orange. Other levels use the theme's muted text
                // colour.
                item.SubItems[3].ForeColor = level >= 3 ? Color.FromArgb(200, 0, 0) : level == 2 ? Color.FromArgb(210, 120, 0) : ThemeManager.currentTheme.MutedText;
                if (JsonHelper.GetString(task, StringTable.GetString1463()).Length > 0)
                {
                    // SubItems[5] is the sixth cell. It is bolded only when its source field is a
                    // non-empty string.
                    item.SubItems[5].Font = new Font(DockFloating.Font, FontStyle.Bold);
                }

                // Because the list is sorted ascending, the first task whose timestamp is at or
                // after now is the earliest upcoming one. The null check keeps later matches from
                // replacing it.
                if (firstUpcoming == null && JsonHelper.GetDouble(task, StringTable.GetString380()) >= now)
                {
                    firstUpcoming = item;
                }
            }

            DockFloating.EndUpdate();
            RefreshGridIfReady(DockFloating);
            if (firstUpcoming != null)
            {
                // EnsureVisible runs after EndUpdate, once the rows are laid out, so the view can
                // scroll to the upcoming task.
                firstUpcoming.EnsureVisible();
            }
            if (tasks.Count == 0)
            {
                // The translated empty message is assigned only when no usable task came back. A
                // non-empty rebuild leaves EmptyMessage at its previous value.
                DockFloating.EmptyMessage = Translations.Translate(StringTable.GetString1466());
            }
        }

        /// <summary>
        /// GET call whose parsed dictionary feeds FillAlertList.
        /// </summary>
        private Dictionary<string, object> FetchCounters()
        {
            return JsonHelper.AsDictionary(session.apiClient.Get(StringTable.GetString1467()));
        }

        /// <summary>
        /// Rebuilds the hidden dock list and, at the same time, refills pendingRecords with the
        /// records whose status field matches one specific table string. The list and the pending
        /// collection therefore describe the same response.
        /// </summary>
        private void FillAlertList(Dictionary<string, object> data)
        {
            DockHidden.BeginUpdate();
            DockHidden.Items.Clear();
            // pendingRecords is cleared together with the list, so records from an earlier
            // response never remain beside the new ones.
            pendingRecords.Clear();
            foreach (var entry in JsonHelper.AsArray(JsonHelper.GetValue(data, StringTable.GetString1219())))
            {
                var record = JsonHelper.AsDictionary(entry);
                if (record == null)
                {
                    continue;
                }

                // Find may return null for an unknown code. The price column then falls back to
                // the raw string instead of instrument formatting.
                var instrument = itemCatalog.Find(JsonHelper.GetString(record, StringTable.GetString386()));
                var name = JsonHelper.GetString(record, StringTable.GetString707());
                // An empty display name falls back to the code field used for the catalog lookup.
                if (name.Length == 0)
                {
                    name = JsonHelper.GetString(record, StringTable.GetString386());
                }

                var isActive = JsonHelper.GetString(record, StringTable.GetString1305()) == StringTable.GetString1468();
                if (isActive)
                {
                    pendingRecords.Add(record);
                }

                var price = instrument != null ? instrument.FormatPrice(JsonHelper.GetDouble(record, StringTable.GetString659())) : JsonHelper.GetString(record, StringTable.GetString659());
                // The second cell joins one of two table prefixes, chosen by comparing a side
                // field to a table string, with the formatted price. Active rows get fixed labels
                // in the third and last cells, while inactive rows show their raw status text in
                // the last cell.
                var item = DockHidden.AddRow(new[] { name, (JsonHelper.GetString(record, StringTable.GetString1320()) == StringTable.GetString1321() ? StringTable.GetString1470() : StringTable.GetString1469()) + price, isActive ? StringTable.GetString592() : StringTable.GetString1471(), StringTable.GetString1471(), StringTable.GetString18(), StringTable.GetString18(), isActive ? StringTable.GetString716() : JsonHelper.GetString(record, StringTable.GetString1305()) }, record);
                item.ImageKey = StringTable.GetString309();
                if (!isActive)
                {
                    // Inactive rows are drawn in the theme's muted colour, and active ones keep
                    // the list's default colour.
                    item.ForeColor = ThemeManager.currentTheme.MutedText;
                }
            }

            DockHidden.EndUpdate();
            RefreshGridIfReady(DockHidden);
        }

        /// <summary>
        /// Opens a web page whose address is a single string-table value. The event arguments are
        /// not used.
        /// </summary>
        private void OnLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            OpenWebPage(StringTable.GetString18());
        }

        /// <summary>
        /// Writes NavAcik before calling ApplyPanelVisibility, so the layout is applied from the
        /// updated flag. OnToggleNavigation flips the same flag in the same order.
        /// </summary>
        private void CollapseNavigation()
        {
            settings.NavAcik = false;
            ApplyPanelVisibility();
        }

        /// <summary>
        /// The four navigator callbacks each pass the activated name or path to a different
        /// operation, and three of them target the active chart document.
        /// </summary>
        private void OnNavigatorPageActivated(string name)
        {
            EditExpertSettings(chartHost2.ActiveDocument, name);
        }

        private void OnNavigatorFolderActivated(string name)
        {
            RunExpert(chartHost2.ActiveDocument, name);
        }

        private void OnNavigatorItemActivated(string name)
        {
            OpenDisplaySettingsByName(name);
        }

        private void OnNavigatorFileActivated(string path)
        {
            LoadGraphicFile(chartHost2.ActiveDocument, path);
        }

        private void OnArchiveExpanding()
        {
            StartBackgroundWork();
        }

        private void OnNavigatorProfileActivated(string text)
        {
            QueueReport(text);
        }

        /// <summary>
        /// Stores the height of the second panel as Height minus SplitterDistance minus
        /// SplitterWidth. A height of 600, a distance of 400 and a splitter width of 4 give 196.
        /// The value is not stored while either panel is collapsed, so a collapsed layout does not
        /// overwrite the saved height.
        /// </summary>
        private void OnSplitterMoved(object sender, SplitterEventArgs e)
        {
            if (SplitView.Panel2Collapsed || SplitView.Panel1Collapsed)
            {
                return;
            }

            settings.NavYukseklik = SplitView.Height - SplitView.SplitterDistance - SplitView.SplitterWidth;
        }

        private void OnSplitViewSizeChanged(object sender, EventArgs e)
        {
            ApplySplitterLayout();
        }

        private void OnToggleNavigation(object sender, EventArgs e)
        {
            settings.NavAcik = !settings.NavAcik;
            ApplyPanelVisibility();
        }

        /// <summary>
        /// A selected file takes precedence over a selected page. The early return keeps both
        /// actions from running when Outline reports a file.
        /// </summary>
        private void OnAttachExpertClick(object sender, EventArgs e)
        {
            var filePath = Outline.GetSelectedFilePath();
            if (filePath != null)
            {
                LoadGraphicFile(chartHost2.ActiveDocument, filePath);
                return;
            }
            var pagePath = Outline.GetSelectedPagePath();
            if (pagePath != null)
            {
                EditExpertSettings(chartHost2.ActiveDocument, pagePath);
            }
        }

        /// <summary>
        /// Starts the expert only when a folder node is selected. Any other selection does nothing.
        /// </summary>
        private void OnToggleAlgoClick(object sender, EventArgs e)
        {
            var folderPath = Outline.GetSelectedFolderPath();
            if (folderPath != null)
            {
                RunExpert(chartHost2.ActiveDocument, folderPath);
            }
        }

        /// <summary>
        /// Files open through OpenSavedFile. Otherwise the page path is tried first and the folder
        /// path second, because of ??, and the first non-null one goes to OpenInEditor.
        /// </summary>
        private void OnOpenRecordClick(object sender, EventArgs e)
        {
            var filePath = Outline.GetSelectedFilePath();
            if (filePath != null)
            {
                OpenSavedFile(filePath);
                return;
            }
            var otherPath = Outline.GetSelectedPagePath() ?? Outline.GetSelectedFolderPath();
            if (otherPath != null)
            {
                OpenInEditor(otherPath);
            }
        }

        /// <summary>
        /// Uses the same precedence as the open handler, file first and then page or folder, but
        /// both branches pass true, true to their loaders.
        /// </summary>
        private void OnOpenInNewWindowClick(object sender, EventArgs e)
        {
            var filePath = Outline.GetSelectedFilePath();
            if (filePath != null)
            {
                EvaluateFile(filePath, true, true);
                return;
            }
            var otherPath = Outline.GetSelectedPagePath() ?? Outline.GetSelectedFolderPath();
            if (otherPath != null)
            {
                LoadExpertFile(otherPath, true, true);
            }
        }

        private void OnNewClick(object sender, EventArgs e)
        {
            SaveNewExpert();
        }

        private void OnDeleteClick(object sender, EventArgs e)
        {
            SaveNewTemplate();
        }

        private void OnExportClick(object sender, EventArgs e)
        {
            ImportExpertFiles();
        }

        /// <summary>
        /// The folder depends on whether the selection lies in the files group. CreateDirectory
        /// does nothing when the folder already exists, so the process always gets an existing
        /// target. The path is wrapped in the same table string on both sides. Any exception from
        /// creating the folder or starting the process is caught, and the click then has no effect.
        /// </summary>
        private void OnOpenFolderClick(object sender, EventArgs e)
        {
            var folder = Outline.IsSelectionInFilesGroup() ? ResultCache.GetCacheDirectory() : ExpertCompiler.ExpertsFolder();
            try
            {
                Directory.CreateDirectory(folder);
                Process.Start(StringTable.GetString321(), StringTable.GetString1472() + folder + StringTable.GetString1472());
            }
            catch
            {
            }
        }

        private void OnPrintClick(object sender, EventArgs e)
        {
            RefreshSuggestions();
        }

        /// <summary>
        /// The arguments are copied into a ConfigOpener so the call posted to this form's thread
        /// still has them when Execute runs later.
        /// </summary>
        private void OpenNodeDocument(ExpertHost host, string caption, string detail)
        {
            var opener = new ConfigOpener { Printer = host, Caption = caption, Detail = detail, Owner = this };
            UiDispatch.BeginInvokeSafe(this, opener.Execute);
        }

        /// <summary>
        /// Like OpenNodeDocument, this packs its arguments into an object whose Run method is
        /// posted to the form's thread.
        /// </summary>
        private void OpenRecordAt(string path, string label)
        {
            var action = new OpenFileAction { Path = path, Label = label, Owner = this };
            UiDispatch.BeginInvokeSafe(this, action.Run);
        }

        /// <summary>
        /// StatusText is set right away on the calling thread, and only the Refresh is posted to
        /// the chart control's thread through BeginInvokeSafe.
        /// </summary>
        private static void ApplyNodeName(ExpertHost host, string name)
        {
            var closure = new NodeNameClosure { Panel = host };
            closure.Panel.Chart.StatusText = name;
            UiDispatch.BeginInvokeSafe(closure.Panel.Chart, closure.Refresh);
        }

        /// <summary>
        /// Apply is posted to the form's thread rather than run inline.
        /// </summary>
        private void ProcessNode(ExpertHost host)
        {
            var action = new ApplyAction { Panel = host, Owner = this };
            UiDispatch.BeginInvokeSafe(this, action.Apply);
        }

        /// <summary>
        /// LatestSnapshot is replaced inside cacheLock, so any reader that takes the same lock sees
        /// either the old or the new dictionary, never a partial update.
        /// </summary>
        private void SetPendingData(Dictionary<string, object> data)
        {
            lock (cacheLock)
            {
                LatestSnapshot = data;
            }
        }

        /// <summary>
        /// The state argument is ignored. The handler only asks Selection to restore its meta
        /// cache.
        /// </summary>
        private void OnSelectionChanged(object state)
        {
            Selection.RestoreMetaCache();
        }

        /// <summary>
        /// Returns early when the chosen account is the current one: its Email matches
        /// session.UserCode ignoring case, and its SunucuAd equals server.Ad exactly. Otherwise it
        /// records the account and sets AccountChanged before Close, so both values are in place
        /// when the form closes.
        /// </summary>
        private void ChangeAccount(THesap account)
        {
            if (string.Equals(account.Email, session.UserCode, StringComparison.OrdinalIgnoreCase) && account.SunucuAd == server.Ad)
            {
                return;
            }

            Account = account;
            AccountChanged = true;
            Close();
        }

        /// <summary>
        /// Change and rename events both just restart the debounce timer, so a burst of file events
        /// leads to one later action, not one per event.
        /// </summary>
        private void OnFileChanged2(object sender, FileSystemEventArgs e)
        {
            StartDebounceTimer();
        }

        private void OnFileRenamed2(object sender, RenamedEventArgs e)
        {
            StartDebounceTimer();
        }

        private void OnBackgroundRefresh(object sender, EventArgs e)
        {
            OpenSelectedFile();
        }

        /// <summary>
        /// Parsing follows C# precedence, where &amp;&amp; binds tighter than ||. Copy is allowed
        /// when the text is non-null and starts with a table prefix, or when any dropped file has a
        /// supported extension. Every other drag shows no effect.
        /// </summary>
        private static void OnDragEnter(object sender, DragEventArgs e)
        {
            var text = e.Data.GetData(DataFormats.StringFormat) as string;
            var files = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (text != null && text.StartsWith(StringTable.GetString1473()) || (files != null && files.Any(FileExtensions.IsSupportedExtension)))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        private void OnTimerElapsed(object sender, EventArgs e)
        {
            // The timer is stopped before the refresh runs, so each Start leads to at most one
            // call.
            AutoRefreshTimer.Stop();
            RefreshSuggestions();
        }

        /// <summary>
        /// Returns null for a key missing from Aliases, never an empty string.
        /// </summary>
        private string GetConfigValue(string key)
        {
            string value;
            return !Aliases.TryGetValue(key, out value) ? null : value;
        }

        /// <summary>
        /// Looks up the key with a fixed table prefix added to its front, and returns null when the
        /// combined key is absent.
        /// </summary>
        private string GetPrefixedConfigValue(string key)
        {
            string value;
            return !Aliases.TryGetValue(StringTable.GetString418() + key, out value) ? null : value;
        }

        /// <summary>
        /// Ordinal, case-insensitive prefix test. A null text throws, because StartsWith is an
        /// instance call.
        /// </summary>
        private static bool StartsWithPrefix(string text)
        {
            return text.StartsWith(StringTable.GetString1474(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Both of these predicates test the same table string with string.Contains, which is
        /// ordinal and case-sensitive.
        /// </summary>
        private static bool ContainsNyToken(string text)
        {
            return text.Contains(StringTable.GetString1400());
        }

        private static bool ContainsNyMarker(string text)
        {
            return text.Contains(StringTable.GetString1400());
        }

        /// <summary>
        /// Case-sensitive ordinal containment test against a different table string.
        /// </summary>
        private static bool ContainsIqMarker(string text)
        {
            return text.Contains(StringTable.GetString916());
        }

        private string ResolvePath(string first, string second)
        {
            return PromptForName(first, second);
        }

        /// <summary>
        /// Key selector for string pairs, used as a method group. The long-keyed overload above has
        /// the same name.
        /// </summary>
        private static string GetConfigKey(KeyValuePair<string, string> pair)
        {
            return pair.Key;
        }

        private static string GetLookupKey(KeyValuePair<string, string> pair)
        {
            return pair.Key;
        }

        /// <summary>
        /// Only charts whose Settings.Uzman is non-null get a row. Each one becomes a pair whose
        /// key is the ChartPanel itself, so click handlers can cast it back.
        /// </summary>
        private List<KeyValuePair<object, string[]>> BuildNodeStatusList()
        {
            return chartHost2.Charts.Where(panel => panel.Settings.Uzman != null).Select(BuildNodeStatus).ToList();
        }

        /// <summary>
        /// The node is the ChartPanel key from BuildNodeStatus, and a node of any other type would
        /// make the cast throw.
        /// </summary>
        private void OnNodeClicked(object node)
        {
            ConfigureExpert((ChartPanel)node);
        }

        private void OnNodeActivated(object node)
        {
            StopExpert((ChartPanel)node, 1);
        }

        /// <summary>
        /// The status label is chosen in order. A running host in ExtraMap gives one of two labels,
        /// picked by settings.AlgoAcik together with Uzman.AlgoIzin. A panel with no running host
        /// that is listed in OrderedItems gives a third label. Anything else gives a fourth. The
        /// row is the file stem of Uzman.Dosya, the panel title and that status.
        /// </summary>
        private KeyValuePair<object, string[]> BuildNodeStatus(ChartPanel panel)
        {
            ExpertHost host;
            var status = ExtraMap.TryGetValue(panel, out host) && host.IsRunning
                ? (settings.AlgoAcik && panel.Settings.Uzman.AlgoIzin ? Translations.Translate(StringTable.GetString1478()) : Translations.Translate(StringTable.GetString1477()))
                : OrderedItems.Contains(panel)
                    ? Translations.Translate(StringTable.GetString1476())
                    : Translations.Translate(StringTable.GetString1475());
            return new KeyValuePair<object, string[]>(panel, new[] { ExpertCompiler.GetFileStem(panel.Settings.Uzman.Dosya), panel.GetTitle(), status });
        }

        /// <summary>
        /// Both the reload and rebuild buttons open the same module dialog.
        /// </summary>
        private void OnReloadClick(object sender, EventArgs e)
        {
            ShowModuleDialog();
        }

        private void OnRebuildClick(object sender, EventArgs e)
        {
            ShowModuleDialog();
        }

        /// <summary>
        /// The fetch runs on whatever thread calls this method, and its result or error is posted
        /// to the form's thread. On failure Data stays null and ErrorText holds the exception
        /// message. On success ErrorText stays null. Refresh is posted in both cases.
        /// </summary>
        private void LoadAccountInfo(object state)
        {
            var closure = new AccountInfoClosure { Owner = this, Data = null, ErrorText = null };
            try
            {
                closure.Data = JsonHelper.AsArray(JsonHelper.GetValue(JsonHelper.AsDictionary(session.apiClient.Get(StringTable.GetString1479())), StringTable.GetString1480()));
            }
            catch (Exception ex)
            {
                closure.ErrorText = ex.Message;
            }
            UiDispatch.BeginInvokeSafe(this, closure.Refresh);
        }

        /// <summary>
        /// Plain data holder with a label, a boolean condition delegate and an integer priority,
        /// and no behaviour of its own.
        /// </summary>
        private class DeferredAction
        {
            public string Label;
            public Func<bool> Condition;
            public int Priority;
        }

        /// <summary>
        /// Shared state for the time-frame menu handlers: the owning form, the parent menu and the
        /// collection of sibling items they walk through.
        /// </summary>
        private sealed class MenuSyncHandler
        {
            public ToolStripMenuItem ParentMenu;
            public MainForm Owner;
            public ToolStripItemCollection MenuItems;

            /// <summary>
            /// First marks every period code as checked through SetToolChecked, then ticks each
            /// sibling item whose name has the table prefix. The parent menu and one named item are
            /// left out.
            /// </summary>
            public void OnEnableAllMenus(object sender, EventArgs e)
            {
                foreach (var code in TimeFrames.AllPeriodCodes)
                {
                    Owner.SetToolChecked(StringTable.GetString20() + code, true);
                }

                foreach (ToolStripItem item in MenuItems)
                {
                    var menuItem = item as ToolStripMenuItem;
                    if (menuItem != null && menuItem.Name.StartsWith(StringTable.GetString22()) && menuItem != ParentMenu && menuItem.Name != StringTable.GetString26())
                    {
                        menuItem.Checked = true;
                    }
                }
            }

            /// <summary>
            /// Clears settings.AracZamanSira before rebuilding the tool strip and applying toolbar
            /// visibility, so the rebuild starts from the cleared order. Matching items with names
            /// of at most 11 characters are then checked when their name, minus its first seven
            /// characters, is a chart period code. A 10-character name gives a 3-character code.
            /// </summary>
            public void OnResetMenuChecks(object sender, EventArgs e)
            {
                Owner.settings.AracZamanSira = null;
                Owner.RebuildToolStrip();
                Owner.ApplyToolbarVisibility();
                foreach (ToolStripItem item in MenuItems)
                {
                    var menuItem = item as ToolStripMenuItem;
                    if (menuItem != null && menuItem.Name.StartsWith(StringTable.GetString22()) && menuItem.Name.Length <= 11 && menuItem != ParentMenu)
                    {
                        menuItem.Checked = TimeFrames.ChartPeriodCodes.Contains(menuItem.Name.Substring(7));
                    }
                }
            }
        }

        /// <summary>
        /// Links one menu item to its tool key and to the shared handler that holds the owning
        /// form.
        /// </summary>
        private sealed class MenuToggleHandler
        {
            public MenuSyncHandler Menu;
            public string Key;
            public ToolStripMenuItem MenuItem;

            /// <summary>
            /// SetToolChecked receives the inverse of the current check before the check itself
            /// flips, so both end with the same value. An item that was checked calls
            /// SetToolChecked with false and then becomes unchecked.
            /// </summary>
            public void OnToggleMenuItem(object sender, EventArgs e)
            {
                Menu.Owner.SetToolChecked(Key, !MenuItem.Checked);
                MenuItem.Checked = !MenuItem.Checked;
            }
        }

        private sealed class ItemFocusHandler
        {
            public MainForm Owner;
            public ChartPanel Node;

            /// <summary>
            /// A resolved instrument takes precedence and is applied to the node. Only when it is
            /// null does a non-null timeframe activate the node's document and set the active
            /// timeframe. When both are null, nothing changes except focus. Node.Focus runs in
            /// every case.
            /// </summary>
            public void OnResolved(Instrument item, string timeframe)
            {
                if (item != null)
                {
                    Owner.ApplyStoredItem(Node, item);
                }
                else if (timeframe != null)
                {
                    Owner.chartHost2.ActivateDocument(Node);
                    Owner.SetActiveTimeframe(timeframe);
                }
                Node.Focus();
            }
        }

        private sealed partial class ProcessWindowSearch
        {
            /// <summary>
            /// Mutable fields with no behaviour in this declaration. Until they are assigned, Index
            /// is 0, ClassName is null, Bounds is an empty Rectangle and Handle is IntPtr.Zero.
            /// </summary>
            public int Index;
            public string ClassName;
            public Rectangle Bounds;
            public IntPtr Handle;
        }
    }
}
