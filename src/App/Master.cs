using System.Collections.Generic;
using System.Reflection;
using ZalvaRa.Terminal;

namespace App
{
    /// <summary>
    /// What this build is: product name, version, build and update channel, the settings-folder
    /// name, and the white-label ("master") setup — a fixed server list and an institution filter,
    /// both empty in this build, so every server and institution is allowed.
    /// </summary>
    public static class Master
    {
        private static readonly AssemblyName Assembly = typeof(Master).Assembly.GetName();

        public static readonly string Name = Assembly.Name;
        public static string ProductName { get { return Name; } }
        /// <summary>Short name used in file names and mail subjects.</summary>
        public static string a { get { return Name; } }
        public static readonly string Version = Assembly.Version.ToString(3);
        public static readonly int Build = Assembly.Version.Build;
        public const string Channel = "stable";
        /// <summary>Name of the settings folder under the user's application data.</summary>
        public static string c { get { return Name; } }
        /// <summary>Institution filter for the server directory; empty keeps every institution.</summary>
        public static readonly string d = string.Empty;
        /// <summary>The white-label server list; empty outside a white-label build.</summary>
        public static readonly List<TSunucu> fyb = new List<TSunucu>();

        /// <summary>True in a white-label build, whose servers are only those of fyb.</summary>
        public static bool A()
        {
            return fyb.Count > 0;
        }

        /// <summary>Whether a server (by name) or an institution (by its key) may be used: always
        /// outside a white-label build, else only the white-label ones.</summary>
        public static bool A(string name)
        {
            return !A() || fyb.Exists(s => s.Ad == name || s.Kurum == name);
        }

        /// <summary>No licence exists in this build and none can be made, so it runs unlicensed.</summary>
        public static bool IsLicensed()
        {
            return false;
        }
    }
}
