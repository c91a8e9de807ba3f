using System;
using System.Collections.Generic;

namespace App
{
    /// <summary>
    /// The update check: asks the configured server (GET &lt;server url&gt;/update, through
    /// ApiClient like every other call) for the newest version of this build's channel and answers
    /// it only when it is newer than the running one. The main window remembers the last answer
    /// (Latest) and the last version it showed (LastShownVersion).
    /// </summary>
    public static class Updater
    {
        public const string UpdatePath = "/update";

        public static string Channel { get { return Master.Channel; } }
        public static UpdateInfo Latest;
        public static string LastShownVersion;
        private static string lastServerUrl = string.Empty;

        public class UpdateInfo
        {
            public string version = string.Empty;
            public string sha256 = string.Empty;
            public string Url = string.Empty;
            public string notes = string.Empty;
            public long size;
            public string date = string.Empty;
        }

        public static string CurrentVersion()
        {
            return Master.Version;
        }

        /// <summary>The newer version the server offers, or null when there is none; server and
        /// network errors are thrown to the caller.</summary>
        public static UpdateInfo CheckForUpdate(string serverUrl)
        {
            if (string.IsNullOrEmpty(serverUrl)) throw new ArgumentException("no server to ask for updates");
            lastServerUrl = serverUrl.TrimEnd('/');
            var reply = JsonHelper.AsDictionary(new ApiClient(serverUrl, null).Get(UpdatePath + "?channel=" + Uri.EscapeDataString(Channel)));
            string offered = JsonHelper.GetString(reply, "version");
            if (!IsNewer(offered, CurrentVersion())) return null;
            return new UpdateInfo
            {
                version = offered,
                sha256 = JsonHelper.GetString(reply, "sha256"),
                Url = JsonHelper.GetString(reply, "url"),
                notes = JsonHelper.GetString(reply, "notes"),
                size = (long)JsonHelper.GetDouble(reply, "size"),
                date = JsonHelper.GetString(reply, "date")
            };
        }

        public static bool IsNewer(string offered, string current)
        {
            Version a, b;
            if (!System.Version.TryParse(offered ?? string.Empty, out a)) return false;
            return !System.Version.TryParse(current ?? string.Empty, out b) || a > b;
        }

        /// <summary>Where to get the program: the latest offer's address, else the server's update address.</summary>
        public static string DownloadUrl()
        {
            return Latest != null && Latest.Url.Length > 0 ? Latest.Url : lastServerUrl + UpdatePath;
        }
    }
}
