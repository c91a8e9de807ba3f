// Stand-in for the broker backend (see README "Backend stand-in"): the update check that
// App.Updater sends to the configured server. The versions it offers come from the "update"
// lines of the configuration file, one per channel.
using System;
using System.Collections.Generic;

namespace Backend
{
    partial class Broker
    {
        void RegisterUpdateCalls()
        {
            // Updater names its path in a plain constant, not in the string table.
            string path = (string)S.App.GetType("App.Updater", true).GetField("UpdatePath").GetValue(null);
            http.ApiPrefixed(GET, path, false, r => OfferUpdate(r, path));
        }

        /// <summary>
        /// GET /update?channel=NAME → {version, url, notes, date} of the newest version configured
        /// for that channel; 404 when the channel has none.
        /// </summary>
        object OfferUpdate(Request r, string path)
        {
            string channel = r.Http.QueryString["channel"] ?? "";
            UpdateEntry offer;
            if (!config.Updates.TryGetValue(channel, out offer)) throw new ApiError(404, "no updates on channel " + channel);
            return new Dictionary<string, object>
            {
                { "version", offer.Version },
                { "url", r.ApiBase + path + "/" + Uri.EscapeDataString(channel) + "/" + offer.Version },
                { "notes", offer.Notes },
                { "date", offer.Date }
            };
        }
    }
}
