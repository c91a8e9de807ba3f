using System;
using System.Collections.Generic;
using Resources;

namespace Charting
{
    /// <summary>
    /// What the chart object types are: their display names and which drawing rules each one
    /// follows (placed with one click, anchored to the screen, three anchors, ...).
    /// </summary>
    public static class TokenClassifier
    {
        private static readonly Dictionary<string, string> Names = new Dictionary<string, string>
        {
            { StringTable.GetString119(), "Vertical Line" }, { StringTable.GetString120(), "Horizontal Line" }, { StringTable.GetString121(), "Trendline" },
            { StringTable.GetString122(), "Trend By Angle" }, { StringTable.GetString280(), "Cycle Lines" }, { StringTable.GetString279(), "Arrowed Line" },
            { StringTable.GetString124(), "Equidistant Channel" }, { StringTable.GetString125(), "StdDev Channel" }, { StringTable.GetString126(), "Regression Channel" },
            { StringTable.GetString127(), "Andrews Pitchfork" }, { StringTable.GetString135(), "Gann Line" }, { StringTable.GetString136(), "Gann Fan" },
            { StringTable.GetString137(), "Gann Grid" }, { StringTable.GetString129(), "Fibonacci Retracement" }, { StringTable.GetString130(), "Fibonacci Time Zones" },
            { StringTable.GetString131(), "Fibonacci Fan" }, { StringTable.GetString132(), "Fibonacci Arcs" }, { StringTable.GetString285(), "Fibonacci Channel" },
            { StringTable.GetString133(), "Fibonacci Expansion" }, { StringTable.GetString472(), "Elliott Motive Wave" }, { StringTable.GetString473(), "Elliott Correction Wave" },
            { StringTable.GetString475(), "Long Position" }, { StringTable.GetString476(), "Short Position" }, { StringTable.GetString139(), "Rectangle" },
            { StringTable.GetString140(), "Triangle" }, { StringTable.GetString141(), "Ellipse" }, { StringTable.GetString142(), "Thumbs Up" },
            { StringTable.GetString143(), "Thumbs Down" }, { StringTable.GetString144(), "Arrow Up" }, { StringTable.GetString145(), "Arrow Down" },
            { StringTable.GetString146(), "Stop Sign" }, { StringTable.GetString147(), "Check Sign" }, { StringTable.GetString148(), "Left Price Label" },
            { StringTable.GetString149(), "Right Price Label" }, { StringTable.GetString478(), "Buy Sign" }, { StringTable.GetString479(), "Sell Sign" },
            { StringTable.GetString480(), "Arrow" }, { StringTable.GetString150(), "Text" }, { StringTable.GetString151(), "Text Label" },
            { StringTable.GetString482(), "Rectangle Label" }, { StringTable.GetString483(), "Event" }, { StringTable.GetString484(), "Bitmap" },
            { StringTable.GetString485(), "Bitmap Label" }
        };

        /// <summary>Every drawable object type.</summary>
        public static readonly List<string> KnownTokens = new List<string>(Names.Keys);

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

        /// <summary>The display name of a type (to be translated), or the type itself.</summary>
        public static string Translate(string type)
        {
            string name;
            return type != null && Names.TryGetValue(type, out name) ? name : type;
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
