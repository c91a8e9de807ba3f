// Stand-in for the broker backend (see README "Backend stand-in"): the account's stored settings
// that Charting.SettingsSync keeps in step with the local chart, template and profile files.
using System;
using System.Collections.Generic;

namespace Backend
{
    partial class Broker
    {
        class Stored { public object Value; public long Version; }

        /// <summary>Per account (e-mail): key → stored value with the time it was written.</summary>
        readonly Dictionary<string, Dictionary<string, Stored>> settings = new Dictionary<string, Dictionary<string, Stored>>();

        void RegisterSettingsCalls()
        {
            http.Api(GET, S.Of("GetString1416"), true, ListSettings);
            http.Api(PUT, S.Of("GetString1416"), true, PutSetting);
            http.ApiPrefixed(GET, S.Of("GetString1952"), true, GetSetting);
        }

        Dictionary<string, Stored> SettingsOf(Session session) { return Kept(settings, session.Account.Email); }

        /// <summary>GET GetString1416() → {GetString1417: [{GetString1423: key, GetString660: version ms}]}.</summary>
        object ListSettings(Request r)
        {
            var list = new List<object>();
            lock (settings)
                foreach (var entry in SettingsOf(r.Session))
                    list.Add(new Dictionary<string, object> { { S.Of("GetString1423"), entry.Key }, { S.Of("GetString660"), entry.Value.Version } });
            return new Dictionary<string, object> { { S.Of("GetString1417"), list } };
        }

        /// <summary>PUT GetString1416() {GetString1423: key, GetString1951: value} stores it (a null value removes it) → {GetString660: version ms}.</summary>
        object PutSetting(Request r)
        {
            object key, value;
            if (r.Body == null || !r.Body.TryGetValue(S.Of("GetString1423"), out key) || !(key is string) || ((string)key).Length == 0)
                throw new ApiError(400, "a setting needs a key");
            r.Body.TryGetValue(S.Of("GetString1951"), out value);
            long version = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
            lock (settings)
            {
                if (value == null) SettingsOf(r.Session).Remove((string)key);
                else SettingsOf(r.Session)[(string)key] = new Stored { Value = value, Version = version };
            }
            return new Dictionary<string, object> { { S.Of("GetString660"), version } };
        }

        /// <summary>GET GetString1952() KEY → {GetString1423: key, GetString1951: value, GetString660: version}; 404 if none.</summary>
        object GetSetting(Request r)
        {
            string key = Uri.UnescapeDataString(r.Rest);
            Stored stored;
            lock (settings)
                if (!SettingsOf(r.Session).TryGetValue(key, out stored)) throw new ApiError(404, "no setting " + key);
            return new Dictionary<string, object> { { S.Of("GetString1423"), key }, { S.Of("GetString1951"), stored.Value }, { S.Of("GetString660"), stored.Version } };
        }
    }
}
