// Stand-in for the broker backend (see README "Backend stand-in"): the server directory that
// Charting.ServerLocator lists and searches (its base URL is this server + "/dir").
using System;
using System.Collections.Generic;

namespace Backend
{
    partial class Broker
    {
        void RegisterDirectoryCalls()
        {
            http.Directory(S.Of("TQ"), ListServers);
            http.Directory(S.Of("Tr"), FindServer);
        }

        /// <summary>
        /// GET TQ() QUERY → {OM: [{Hy: institution, Tq: brand, TR: [server]}]}: the institution
        /// with every server if its name or tax number matches, else with the servers whose name
        /// contains the query.
        /// </summary>
        object ListServers(Request r)
        {
            string query = Uri.UnescapeDataString(r.Rest).Trim();
            bool whole = Contains(config.Institution, query) || config.TaxNumber == query;
            var servers = new List<object>();
            foreach (ServerEntry server in config.Servers)
                if (whole || Contains(server.Name, query)) servers.Add(Describe(server, r));
            var institutions = new List<object>();
            if (servers.Count > 0)
                institutions.Add(new Dictionary<string, object> { { S.Of("Hy"), config.Institution }, { S.Of("Tq"), Brand() }, { S.Of("TR"), servers } });
            return new Dictionary<string, object> { { S.Of("OM"), institutions } };
        }

        /// <summary>GET Tr() NAME-OR-TAX-NUMBER → {TS: server, Hy: institution}; 404 when nothing fits.</summary>
        object FindServer(Request r)
        {
            string key = Uri.UnescapeDataString(r.Rest).Trim();
            ServerEntry found = config.Servers.Find(s => string.Equals(s.Name, key, StringComparison.OrdinalIgnoreCase));
            if (found == null && key == config.TaxNumber && config.Servers.Count > 0) found = config.Servers[0];
            if (found == null) throw new ApiError(404, "no server " + key);
            return new Dictionary<string, object> { { S.Of("TS"), Describe(found, r) }, { S.Of("Hy"), config.Institution } };
        }

        /// <summary>{Hy: name, TP: this broker's URL, Tp: tenant, sm: kind}.</summary>
        static Dictionary<string, object> Describe(ServerEntry server, Request r)
        {
            return new Dictionary<string, object> { { S.Of("Hy"), server.Name }, { S.Of("TP"), r.ApiBase }, { S.Of("Tp"), server.Tenant }, { S.Of("sm"), server.Kind } };
        }

        static bool Contains(string text, string part) { return part.Length > 0 && text.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0; }

        /// <summary>The program keeps only institutions of its own brand (Master.d); the directory lists this one under it.</summary>
        static string Brand()
        {
            try
            {
                Type master = S.App.GetType("App.Master");
                var field = master?.GetField("d", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                if (field != null) return Convert.ToString(field.GetValue(null));
                var property = master?.GetProperty("d", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                return property != null ? Convert.ToString(property.GetValue(null)) : "";
            }
            catch (Exception) { return ""; }
        }
    }
}
