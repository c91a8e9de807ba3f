using System;
using System.Collections.Generic;
using Resources;

namespace Charting
{
    /// <summary>
    /// What the chart object types are: their display names and which drawing rules each one
    /// follows (placed with one click, anchored to the screen, three anchors, ...).
    /// </summary>
    public static class ChartObjectTypes
    {
        /// <summary>Every drawable object type. A type is its own display name (to be translated).</summary>
        public static readonly List<string> AllTypes = new List<string>
        {
            StringTable.GetString119(), StringTable.GetString120(), StringTable.GetString121(), StringTable.GetString122(), StringTable.GetString280(),
            StringTable.GetString279(), StringTable.GetString124(), StringTable.GetString125(), StringTable.GetString126(), StringTable.GetString127(),
            StringTable.GetString135(), StringTable.GetString136(), StringTable.GetString137(), StringTable.GetString129(), StringTable.GetString130(),
            StringTable.GetString131(), StringTable.GetString132(), StringTable.GetString285(), StringTable.GetString133(), StringTable.GetString472(),
            StringTable.GetString473(), StringTable.GetString475(), StringTable.GetString476(), StringTable.GetString139(), StringTable.GetString140(),
            StringTable.GetString141(), StringTable.GetString142(), StringTable.GetString143(), StringTable.GetString144(), StringTable.GetString145(),
            StringTable.GetString146(), StringTable.GetString147(), StringTable.GetString148(), StringTable.GetString149(), StringTable.GetString478(),
            StringTable.GetString479(), StringTable.GetString480(), StringTable.GetString150(), StringTable.GetString151(), StringTable.GetString482(),
            StringTable.GetString483(), StringTable.GetString484(), StringTable.GetString485()
        };

        /// <summary>
        /// Drawing toolbar button keys and the object type each one arms. The two line buttons have
        /// keys of their own; the others are keyed by their type.
        /// </summary>
        public static readonly Dictionary<string, string> Aliases = new Dictionary<string, string>
        {
            { StringTable.GetString294(), StringTable.GetString119() }, { StringTable.GetString296(), StringTable.GetString120() },
            { StringTable.GetString121(), StringTable.GetString121() }, { StringTable.GetString124(), StringTable.GetString124() },
            { StringTable.GetString129(), StringTable.GetString129() }, { StringTable.GetString150(), StringTable.GetString150() },
            { StringTable.GetString151(), StringTable.GetString151() }, { StringTable.GetString139(), StringTable.GetString139() },
            { StringTable.GetString141(), StringTable.GetString141() }, { StringTable.GetString140(), StringTable.GetString140() }
        };

        // Placed by pixel offsets from the top left of the plot, not by time and price.
        private static readonly HashSet<string> ScreenAnchored = new HashSet<string> { StringTable.GetString151(), StringTable.GetString482(), StringTable.GetString485() };
        // Placed with a single click instead of a drag.
        private static readonly HashSet<string> OneClick = new HashSet<string>
        {
            StringTable.GetString119(), StringTable.GetString120(), StringTable.GetString150(), StringTable.GetString151(), StringTable.GetString482(),
            StringTable.GetString483(), StringTable.GetString484(), StringTable.GetString485(), StringTable.GetString142(), StringTable.GetString143(),
            StringTable.GetString144(), StringTable.GetString145(), StringTable.GetString146(), StringTable.GetString147(), StringTable.GetString148(),
            StringTable.GetString149(), StringTable.GetString478(), StringTable.GetString479(), StringTable.GetString480()
        };
        // Drawn from a third anchor (T3, P3) as well.
        private static readonly HashSet<string> ThreeAnchors = new HashSet<string> { StringTable.GetString124(), StringTable.GetString127(), StringTable.GetString285(), StringTable.GetString133() };

        private static readonly object NameLock = new object();
        private static int nextNumber = new Random().Next(10000, 60000);

        /// <summary>The display name of a type (to be translated): the type itself.</summary>
        public static string Translate(string type)
        {
            return type;
        }

        /// <summary>A new object name: the type's display name and a number not handed out before.</summary>
        public static string MakeUniqueName(string type)
        {
            lock (NameLock)
            {
                return Translate(type) + " " + nextNumber++;
            }
        }

        public static bool IsFlagged(string type) { return type != null && ScreenAnchored.Contains(type); }

        public static bool IsSpecialToken(string type) { return type != null && OneClick.Contains(type); }

        /// <summary>The long and short position tools: entry P1, target P2, stop P3.</summary>
        public static bool IsAliasToken(string type) { return type == StringTable.GetString475() || type == StringTable.GetString476(); }

        public static bool IsGroupTwo(string type) { return type != null && ThreeAnchors.Contains(type); }

        /// <summary>The picture types, which ask for an image file.</summary>
        public static bool IsBooleanToken(string type) { return type == StringTable.GetString484() || type == StringTable.GetString485(); }
    }
}
