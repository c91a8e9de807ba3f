/*
 * Turns chart lookup keys into display text. Localize picks one of two built-in translation tables
 * when the current language matches one of two StringTable values, and otherwise falls back to
 * Translations.Translate. TranslateKey, TranslateAlias and LocalizeWithContext first map an
 * incoming key through an alias table and then call Localize, so each translated string goes
 * through the same language check. FormatNumber, FormatValue and RenderTemplate build display
 * strings from numbers, raw values and data dictionaries by using regex rewrites and localized
 * phrases. Setting, further down, pairs a named default item list with load and save delegates
 * supplied by its creator.
 */
using App;
using Resources;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Charting
{

    /// <summary>
    /// Holds only static, read-only lookup tables, so all callers share them. Every dictionary is
    /// built when the type is first used; a duplicate key in any initializer makes Add throw, and
    /// the type then fails to initialize.
    /// </summary>
    public static class Localizer
    {
        /// <summary>
        /// Used only when Translator.CurrentLanguage equals GetString199. An entry that maps a key
        /// to itself, such as GetString953, makes the lookup succeed and return the key unchanged,
        /// so Translations.Translate is never reached for that key.
        /// </summary>
        private static readonly Dictionary<string, string> FullTranslations = new Dictionary<string, string>
	{
		{ StringTable.GetString953(), StringTable.GetString953() },
		{ StringTable.GetString952(), StringTable.GetString1754() },
		{ StringTable.GetString715(), StringTable.GetString1755() },
		{ StringTable.GetString787(), StringTable.GetString1756() },
		{ StringTable.GetString315(), StringTable.GetString1757() },
		{ StringTable.GetString1434(), StringTable.GetString1758() },
		{ StringTable.GetString968(), StringTable.GetString1759() },
		{ StringTable.GetString967(), StringTable.GetString1760() },
		{ StringTable.GetString1021(), StringTable.GetString1761() },
		{ StringTable.GetString981(), StringTable.GetString1762() },
		{ StringTable.GetString982(), StringTable.GetString1763() },
		{ StringTable.GetString986(), StringTable.GetString1764() },
		{ StringTable.GetString991(), StringTable.GetString1765() },
		{ StringTable.GetString987(), StringTable.GetString1766() },
		{ StringTable.GetString988(), StringTable.GetString1767() },
		{ StringTable.GetString1004(), StringTable.GetString1768() },
		{ StringTable.GetString1003(), StringTable.GetString1769() },
		{ StringTable.GetString1018(), StringTable.GetString1770() },
		{ StringTable.GetString1717(), StringTable.GetString1771() },
		{ StringTable.GetString1714(), StringTable.GetString1772() },
		{ StringTable.GetString1715(), StringTable.GetString1773() },
		{ StringTable.GetString1192(), StringTable.GetString1774() },
		{ StringTable.GetString1716(), StringTable.GetString1775() },
		{ StringTable.GetString1010(), StringTable.GetString1776() },
		{ StringTable.GetString1012(), StringTable.GetString1777() },
		{ StringTable.GetString1015(), StringTable.GetString1778() },
		{ StringTable.GetString1779(), StringTable.GetString1780() },
		{ StringTable.GetString1781(), StringTable.GetString1782() },
		{ StringTable.GetString1783(), StringTable.GetString1784() },
		{ StringTable.GetString1785(), StringTable.GetString1786() },
		{ StringTable.GetString1787(), StringTable.GetString1788() },
		{ StringTable.GetString1789(), StringTable.GetString1790() },
		{ StringTable.GetString840(), StringTable.GetString1791() },
		{ StringTable.GetString1792(), StringTable.GetString1793() },
		{ StringTable.GetString1794(), StringTable.GetString1795() },
		{ StringTable.GetString1720(), StringTable.GetString1796() },
		{ StringTable.GetString1721(), StringTable.GetString1797() },
		{ StringTable.GetString1798(), StringTable.GetString1799() },
		{ StringTable.GetString809(), StringTable.GetString1800() },
		{ StringTable.GetString1801(), StringTable.GetString1802() },
		{ StringTable.GetString1724(), StringTable.GetString1803() },
		{ StringTable.GetString1804(), StringTable.GetString1805() },
		{ StringTable.GetString1806(), StringTable.GetString1807() },
		{ StringTable.GetString1808(), StringTable.GetString1809() },
		{ StringTable.GetString1810(), StringTable.GetString1811() },
		{ StringTable.GetString1812(), StringTable.GetString1813() },
		{ StringTable.GetString1814(), StringTable.GetString1815() },
		{ StringTable.GetString1816(), StringTable.GetString1817() },
		{ StringTable.GetString1818(), StringTable.GetString1819() },
		{ StringTable.GetString1820(), StringTable.GetString1821() },
		{ StringTable.GetString1822(), StringTable.GetString1823() },
		{ StringTable.GetString1824(), StringTable.GetString1825() },
		{ StringTable.GetString1727(), StringTable.GetString1726() },
		{ StringTable.GetString1729(), StringTable.GetString1728() },
		{ StringTable.GetString1731(), StringTable.GetString1826() },
		{ StringTable.GetString1024(), StringTable.GetString1827() },
		{ StringTable.GetString1735(), StringTable.GetString1828() },
		{ StringTable.GetString1737(), StringTable.GetString1829() },
		{ StringTable.GetString1747(), StringTable.GetString1743() },
		{ StringTable.GetString1745(), StringTable.GetString1830() },
		{ StringTable.GetString1746(), StringTable.GetString1831() },
		{ StringTable.GetString1748(), StringTable.GetString1832() },
		{ StringTable.GetString1752(), StringTable.GetString1833() },
		{ StringTable.GetString1749(), StringTable.GetString1834() },
		{ StringTable.GetString1750(), StringTable.GetString1835() },
		{ StringTable.GetString1751(), StringTable.GetString1836() },
		{ StringTable.GetString1837(), StringTable.GetString1838() },
		{ StringTable.GetString1839(), StringTable.GetString1840() },
		{ StringTable.GetString1841(), StringTable.GetString1842() },
		{ StringTable.GetString1843(), StringTable.GetString1844() },
		{ StringTable.GetString1845(), StringTable.GetString1846() },
		{ StringTable.GetString1847(), StringTable.GetString1848() },
		{ StringTable.GetString1849(), StringTable.GetString1850() },
		{ StringTable.GetString1851(), StringTable.GetString1852() },
	};

        /// <summary>
        /// Used only when the current language equals GetString201, and keyed by the same
        /// StringTable entries as FullTranslations. The self-mapped entries for GetString953,
        /// GetString787 and GetString967 keep those keys as they are instead of passing them to the
        /// fallback translator.
        /// </summary>
        private static readonly Dictionary<string, string> ShortTranslations = new Dictionary<string, string>
	{
		{ StringTable.GetString953(), StringTable.GetString953() },
		{ StringTable.GetString952(), StringTable.GetString1853() },
		{ StringTable.GetString715(), StringTable.GetString1854() },
		{ StringTable.GetString787(), StringTable.GetString787() },
		{ StringTable.GetString315(), StringTable.GetString1855() },
		{ StringTable.GetString1434(), StringTable.GetString1856() },
		{ StringTable.GetString968(), StringTable.GetString1857() },
		{ StringTable.GetString967(), StringTable.GetString967() },
		{ StringTable.GetString1021(), StringTable.GetString1858() },
		{ StringTable.GetString981(), StringTable.GetString1859() },
		{ StringTable.GetString982(), StringTable.GetString1860() },
		{ StringTable.GetString986(), StringTable.GetString1861() },
		{ StringTable.GetString991(), StringTable.GetString1862() },
		{ StringTable.GetString987(), StringTable.GetString1222() },
		{ StringTable.GetString988(), StringTable.GetString1863() },
		{ StringTable.GetString1004(), StringTable.GetString1864() },
		{ StringTable.GetString1003(), StringTable.GetString1865() },
		{ StringTable.GetString1018(), StringTable.GetString1866() },
		{ StringTable.GetString1717(), StringTable.GetString1867() },
		{ StringTable.GetString1714(), StringTable.GetString1868() },
		{ StringTable.GetString1715(), StringTable.GetString1869() },
		{ StringTable.GetString1192(), StringTable.GetString1870() },
		{ StringTable.GetString1716(), StringTable.GetString1871() },
		{ StringTable.GetString1010(), StringTable.GetString1872() },
		{ StringTable.GetString1012(), StringTable.GetString1873() },
		{ StringTable.GetString1015(), StringTable.GetString1874() },
		{ StringTable.GetString1779(), StringTable.GetString1875() },
		{ StringTable.GetString1781(), StringTable.GetString1876() },
		{ StringTable.GetString1783(), StringTable.GetString1877() },
		{ StringTable.GetString1785(), StringTable.GetString1878() },
		{ StringTable.GetString1787(), StringTable.GetString1879() },
		{ StringTable.GetString1789(), StringTable.GetString1880() },
		{ StringTable.GetString840(), StringTable.GetString1881() },
		{ StringTable.GetString1792(), StringTable.GetString1882() },
		{ StringTable.GetString1794(), StringTable.GetString1883() },
		{ StringTable.GetString1720(), StringTable.GetString1884() },
		{ StringTable.GetString1721(), StringTable.GetString1885() },
		{ StringTable.GetString1798(), StringTable.GetString1886() },
		{ StringTable.GetString809(), StringTable.GetString1887() },
		{ StringTable.GetString1801(), StringTable.GetString1888() },
		{ StringTable.GetString1724(), StringTable.GetString1889() },
		{ StringTable.GetString1804(), StringTable.GetString1890() },
		{ StringTable.GetString1806(), StringTable.GetString1891() },
		{ StringTable.GetString1808(), StringTable.GetString1892() },
		{ StringTable.GetString1810(), StringTable.GetString1893() },
		{ StringTable.GetString1812(), StringTable.GetString1894() },
		{ StringTable.GetString1814(), StringTable.GetString1895() },
		{ StringTable.GetString1816(), StringTable.GetString1896() },
		{ StringTable.GetString1818(), StringTable.GetString1897() },
		{ StringTable.GetString1820(), StringTable.GetString1898() },
		{ StringTable.GetString1822(), StringTable.GetString1899() },
		{ StringTable.GetString1824(), StringTable.GetString1900() },
		{ StringTable.GetString1727(), StringTable.GetString1901() },
		{ StringTable.GetString1729(), StringTable.GetString1902() },
		{ StringTable.GetString1731(), StringTable.GetString1903() },
		{ StringTable.GetString1024(), StringTable.GetString1904() },
		{ StringTable.GetString1735(), StringTable.GetString1905() },
		{ StringTable.GetString1737(), StringTable.GetString1906() },
		{ StringTable.GetString1747(), StringTable.GetString1907() },
		{ StringTable.GetString1745(), StringTable.GetString1908() },
		{ StringTable.GetString1746(), StringTable.GetString1909() },
		{ StringTable.GetString1748(), StringTable.GetString1910() },
		{ StringTable.GetString1752(), StringTable.GetString1911() },
		{ StringTable.GetString1749(), StringTable.GetString1912() },
		{ StringTable.GetString1750(), StringTable.GetString1913() },
		{ StringTable.GetString1751(), StringTable.GetString1914() },
		{ StringTable.GetString1837(), StringTable.GetString1915() },
		{ StringTable.GetString1839(), StringTable.GetString1916() },
		{ StringTable.GetString1841(), StringTable.GetString1917() },
		{ StringTable.GetString1843(), StringTable.GetString1918() },
		{ StringTable.GetString1845(), StringTable.GetString1919() },
		{ StringTable.GetString1847(), StringTable.GetString1920() },
		{ StringTable.GetString1849(), StringTable.GetString1921() },
		{ StringTable.GetString1851(), StringTable.GetString1922() },
	};

        /// <summary>
        /// Alias table for TranslateKey. Each value, such as GetString1779 or GetString840, is
        /// itself a key in both translation tables, so the second lookup in Localize finds it in
        /// either language.
        /// </summary>
        private static readonly Dictionary<string, string> GroupTitleKeys = new Dictionary<string, string>
	{
		{ StringTable.GetString971(), StringTable.GetString1779() },
		{ StringTable.GetString972(), StringTable.GetString1781() },
		{ StringTable.GetString973(), StringTable.GetString1783() },
		{ StringTable.GetString1013(), StringTable.GetString1785() },
		{ StringTable.GetString1712(), StringTable.GetString1787() },
		{ StringTable.GetString1713(), StringTable.GetString1789() },
		{ StringTable.GetString1923(), StringTable.GetString840() },
	};

        /// <summary>
        /// Alias table for TranslateAlias, whose values GetString1837 to GetString1851 are keys in
        /// both translation tables. Several incoming keys here (GetString1924, GetString1738,
        /// GetString1925, GetString1739, GetString1007) also appear in ShortLabelKeys with
        /// different targets, so the same key gives different text depending on which method is
        /// called.
        /// </summary>
        private static readonly Dictionary<string, string> NameKeys = new Dictionary<string, string>
	{
		{ StringTable.GetString1924(), StringTable.GetString1837() },
		{ StringTable.GetString1738(), StringTable.GetString1839() },
		{ StringTable.GetString1925(), StringTable.GetString1841() },
		{ StringTable.GetString1926(), StringTable.GetString1843() },
		{ StringTable.GetString1739(), StringTable.GetString1845() },
		{ StringTable.GetString1927(), StringTable.GetString1847() },
		{ StringTable.GetString1006(), StringTable.GetString1849() },
		{ StringTable.GetString1007(), StringTable.GetString1851() },
	};

        /// <summary>
        /// Alias table for LocalizeWithContext. Each value is a key of the translation tables, for
        /// example GetString994 to GetString981 and GetString1722 to GetString1801.
        /// </summary>
        private static readonly Dictionary<string, string> ShortLabelKeys = new Dictionary<string, string>
	{
		{ StringTable.GetString994(), StringTable.GetString981() },
		{ StringTable.GetString1924(), StringTable.GetString1792() },
		{ StringTable.GetString1738(), StringTable.GetString1794() },
		{ StringTable.GetString1925(), StringTable.GetString1798() },
		{ StringTable.GetString1928(), StringTable.GetString809() },
		{ StringTable.GetString1722(), StringTable.GetString1801() },
		{ StringTable.GetString1929(), StringTable.GetString1806() },
		{ StringTable.GetString1739(), StringTable.GetString1808() },
		{ StringTable.GetString758(), StringTable.GetString1810() },
		{ StringTable.GetString427(), StringTable.GetString1812() },
		{ StringTable.GetString252(), StringTable.GetString1814() },
		{ StringTable.GetString1741(), StringTable.GetString1816() },
		{ StringTable.GetString1740(), StringTable.GetString1818() },
		{ StringTable.GetString1930(), StringTable.GetString1820() },
		{ StringTable.GetString280(), StringTable.GetString1822() },
		{ StringTable.GetString1007(), StringTable.GetString1824() },
		{ StringTable.GetString1931(), StringTable.GetString1804() },
    };
        /// <summary>
        /// The checks run in a fixed order: the FullTranslations language first, then the
        /// ShortTranslations language. A key missing from the matching table still falls through to
        /// Translations.Translate, and in any other language both tables are skipped. The
        /// &amp;&amp; short-circuits, so a null key reaches Dictionary.TryGetValue, which throws on
        /// null, only when one of the two languages is active.
        /// </summary>
        public static string Localize(string key)
        {
            string translation;
            // An ordinary string equality check, so the language value must match GetString199
            // exactly, including case.
            if (Translator.CurrentLanguage == StringTable.GetString199() && FullTranslations.TryGetValue(key, out translation))
            {
                return translation;
            }
            if (Translator.CurrentLanguage == StringTable.GetString201() && ShortTranslations.TryGetValue(key, out translation))
            {
                return translation;
            }
            return Translations.Translate(key);
        }
        /// <summary>
        /// A null key is replaced by GetString18 only for the lookup, because TryGetValue throws on
        /// null. Any unmapped key, including null, is returned as given. Example: GetString971 maps
        /// to GetString1779, which Localize turns into GetString1780 when the language is
        /// GetString199.
        /// </summary>
        public static string TranslateKey(string key)
        {
            string mappedKey;
            if (!GroupTitleKeys.TryGetValue(key ?? StringTable.GetString18(), out mappedKey))
            {
                return key;
            }
            return Localize(mappedKey);
        }
        /// <summary>
        /// Same pattern as TranslateKey but with NameKeys. Example: GetString1006 maps to
        /// GetString1849, which becomes GetString1921 when the language is GetString201, or
        /// GetString1850 under GetString199.
        /// </summary>
        public static string TranslateAlias(string key)
        {
            string mappedKey;
            if (!NameKeys.TryGetValue(key ?? StringTable.GetString18(), out mappedKey))
            {
                return key;
            }
            return Localize(mappedKey);
        }
        /// <summary>
        /// Two special keys are checked before the alias table, and the order matters.
        /// GetString1718 chooses between two entries by the context text. GetString1722 is
        /// redirected only when the context contains GetString1723; otherwise it continues to
        /// ShortLabelKeys, where it maps to GetString1801. A null context is treated as GetString18
        /// for the Contains checks.
        /// </summary>
        public static string LocalizeWithContext(string key, string context)
        {
            if (key == StringTable.GetString1718())
            {
                // If the context contains GetString1719, the result is the localized
                // GetString1721; otherwise it is the localized GetString1720, and that includes a
                // null context.
                return Localize((context ?? StringTable.GetString18()).Contains(StringTable.GetString1719()) ? StringTable.GetString1721() : StringTable.GetString1720());
            }
            if (key == StringTable.GetString1722() && (context ?? StringTable.GetString18()).Contains(StringTable.GetString1723()))
            {
                return Localize(StringTable.GetString1724());
            }
            string labelKey;
            string str;
            if (ShortLabelKeys.TryGetValue(key ?? StringTable.GetString18(), out labelKey))
            {
                str = Localize(labelKey);
            }
            else
            {
                // A key with no short label yields the caller's context text as it stands, without
                // translation. Only when that context is null does the original key come back
                // instead.
                str = context;
                if (context == null)
                {
                    return key;
                }
            }
            return str;
        }
        /// <summary>
        /// The number is formatted with the GetString837 format in the invariant culture, so
        /// separators do not depend on the thread culture. GetString794 is then attached to it.
        /// </summary>
        public static string FormatNumber(double value)
        {
            string text = value.ToString(StringTable.GetString837(), CultureInfo.InvariantCulture);
            // In every language other than GetString199, GetString794 follows the number; under
            // GetString199 it comes before it.
            if (Translator.CurrentLanguage != StringTable.GetString199())
            {
                return text + StringTable.GetString794();
            }
            return StringTable.GetString794() + text;
        }
        /// <summary>
        /// Replaces each match of the GetString1725 pattern through ReplaceSuffix, which reads
        /// capture group 1. The pattern therefore needs that group for the kept part to be
        /// non-empty.
        /// </summary>
        private static string LocalizeSuffixes(string value)
        {
            string input = value;
            string pattern = StringTable.GetString1725();
            return Regex.Replace(input, pattern, ReplaceSuffix);
        }
        /// <summary>
        /// A null value becomes GetString18. Under language GetString199 the value is returned
        /// untouched, so none of the rewrites below run in that language. Otherwise the checks run
        /// in order and the first hit wins: two exact matches, four regex patterns, and finally the
        /// suffix rewrite.
        /// </summary>
        public static string FormatValue(string key, string value)
        {
            value = (value ?? StringTable.GetString18());
            if (Translator.CurrentLanguage == StringTable.GetString199())
            {
                return value;
            }
            // GetString1726 and GetString1728 are exactly the texts FullTranslations gives for
            // keys GetString1727 and GetString1729. These checks turn such a text back into its
            // key and localize it for the current language.
            if (value == StringTable.GetString1726())
            {
                return Localize(StringTable.GetString1727());
            }
            if (value == StringTable.GetString1728())
            {
                return Localize(StringTable.GetString1729());
            }
            // Each pattern must capture the number or text to keep in group 1. A value matching
            // several patterns takes the earliest branch, so reordering these blocks changes the
            // output.
            Match match = Regex.Match(value, StringTable.GetString1730());
            if (match.Success)
            {
                return match.Groups[1].Value + StringTable.GetString323() + Localize(StringTable.GetString1731());
            }
            match = Regex.Match(value, StringTable.GetString1732());
            if (match.Success)
            {
                return match.Groups[1].Value + StringTable.GetString323() + Localize(StringTable.GetString1024());
            }
            match = Regex.Match(value, StringTable.GetString1733());
            if (match.Success)
            {
                // This branch also puts GetString1734 before the captured text, unlike the two
                // branches above.
                return (StringTable.GetString1734() + match.Groups[1].Value + StringTable.GetString323() + Localize(StringTable.GetString1735()));
            }
            match = Regex.Match(value, StringTable.GetString1736());
            if (match.Success)
            {
                // Here the localized phrase comes first and the captured group follows after
                // GetString666, the reverse of the earlier branches.
                return (Localize(StringTable.GetString1737()) + StringTable.GetString666() + match.Groups[1].Value);
            }
            // The early return above means ReplaceSuffix only runs outside GetString199 on this
            // path, so every suffix match is rewritten here.
            return LocalizeSuffixes(value);
        }
        /// <summary>
        /// Dispatches on kind; an unrecognized kind returns GetString18. Most branches return one
        /// fixed localized phrase, while kinds GetString1738 and GetString252 read fields from data
        /// through JsonHelper.
        /// </summary>
        public static string RenderTemplate(string kind, Dictionary<string, object> data)
        {
            if (kind == StringTable.GetString1738())
            {
                string text = JsonHelper.GetString(data, StringTable.GetString1742());
                // GetString1743 is the FullTranslations text for key GetString1747, so this maps
                // that text back to its key for the current language. After that, text containing
                // GetString1744 gets GetString1746, other non-empty text gets GetString1745, and
                // empty text gives GetString18.
                if (text == StringTable.GetString1743())
                {
                    return Localize(StringTable.GetString1747());
                }
                if (!text.Contains(StringTable.GetString1744()))
                {
                    return (text.Length > 0) ? Localize(StringTable.GetString1745()) : StringTable.GetString18();
                }
                return Localize(StringTable.GetString1746());
            }
            if (kind == StringTable.GetString1739())
            {
                return Localize(StringTable.GetString1748());
            }
            if (kind == StringTable.GetString427())
            {
                return Localize(StringTable.GetString1749());
            }
            if (kind == StringTable.GetString1740())
            {
                return Localize(StringTable.GetString1750());
            }
            if (kind == StringTable.GetString1741())
            {
                return Localize(StringTable.GetString1751());
            }
            if (kind == StringTable.GetString252())
            {
                // Each element of the GetString1023 array is turned into a string in the invariant
                // culture. Convert.ToString returns an empty string for a null element, so
                // IsNotEmpty below never sees null.
                IEnumerable<string> source = from value in JsonHelper.AsArray(JsonHelper.GetValue(data, StringTable.GetString1023()))
                                             select ToInvariantString(value);
                List<string> list = source.Where(IsNotEmpty).ToList();
                if (list.Count <= 0)
                {
                    return Localize(StringTable.GetString1752());
                }
                // At most twelve items are joined with GetString333, and GetString1753 is appended
                // only when more remain. Example: 15 items give the first 12 plus GetString1753;
                // exactly 12 give all 12 with no suffix.
                return string.Join(StringTable.GetString333(), list.Take(12).ToArray()) + ((list.Count > 12) ? StringTable.GetString1753() : StringTable.GetString18());
            }
            return StringTable.GetString18();
        }
        /// <summary>
        /// Outside language GetString199 the match is cut down to group 1 with GetString794
        /// appended; under GetString199 the whole match is kept unchanged.
        /// </summary>
        private static string ReplaceSuffix(Match match)
        {
            if (Translator.CurrentLanguage != StringTable.GetString199())
            {
                return match.Groups[1].Value + StringTable.GetString794();
            }
            return match.Value;
        }
        /// <summary>
        /// The invariant culture keeps numbers such as 1.5 from being written with a
        /// culture-specific decimal separator.
        /// </summary>
        private static string ToInvariantString(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Used as the Where filter in RenderTemplate; it expects a non-null string, which
        /// ToInvariantString provides.
        /// </summary>
        private static bool IsNotEmpty(string value)
        {
            return value.Length > 0;
        }
    }
}


namespace Charting
{

    /// <summary>
    /// A named list of strings with a fixed default and a caller-settable override. Reading and
    /// writing the stored list go through delegates given to the constructor.
    /// </summary>
    public class Setting
    {
        public readonly string Name;
        public readonly List<string> DefaultItems;
        /// <summary>
        /// A null value means Items falls back to DefaultItems. Assigning a list makes Items return
        /// that same list object.
        /// </summary>
        public List<string> OverrideItems;
        private readonly Func<List<string>> loadItems;
        private readonly Action<List<string>> saveItems;

        /// <summary>
        /// Returns the list itself, not a copy, so changes made through Items change OverrideItems
        /// or DefaultItems directly.
        /// </summary>
        public List<string> Items
        {
            get { return OverrideItems ?? DefaultItems; }
        }
        public Setting(string name, List<string> defaultItems, Func<List<string>> load, Action<List<string>> save)
        {
            Name = name;
            DefaultItems = defaultItems;
            loadItems = load;
            saveItems = save;
        }

        /// <summary>
        /// Calls the load delegate on every use. A null result gives a fresh copy of DefaultItems,
        /// and any other result is copied too, so changes to the returned list never reach the
        /// loaded or default list.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public List<string> CopyItems()
        {
            List<string> list = loadItems();
            if (list == null)
            {
                return new List<string>(DefaultItems);
            }
            return new List<string>(list);
        }
        /// <summary>
        /// Only forwards to the save delegate; OverrideItems and DefaultItems are left as they are,
        /// so Items shows the saved list only if OverrideItems is also assigned.
        /// </summary>
        public void SetItems(List<string> items)
        {
            saveItems(items);
        }
    }
}
