// Stand-in for the broker backend (see README "Backend stand-in"): the broker's state, in memory,
// and its calls. Each area of calls registers its routes in its own file (Broker.*.cs); later
// areas (settings, messages) add theirs the same way.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace Backend
{
    class Session
    {
        public string Token;
        public Account Account;
        public DateTime Expires;
        public bool Online;
    }

    partial class Broker
    {
        public static readonly TimeSpan TokenLifetime = TimeSpan.FromMinutes(30);

        readonly Config config;
        readonly Market market;
        readonly HttpServer http;
        readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        readonly Random random = new Random();

        public Broker(Config config, int port, int seed)
        {
            this.config = config;
            market = new Market(config.Instruments, seed);
            http = new HttpServer(port, Authenticate);
            RegisterSessionCalls();
            RegisterMarketCalls();
            RegisterDirectoryCalls();
            RegisterSettingsCalls();
            RegisterTradingCalls();
            RegisterUpdateCalls();
            RegisterMessageCalls();
            RegisterAccountCalls();
            RegisterProfileCalls();
            RegisterToolboxCalls();
            RegisterExpertCalls();
        }

        /// <summary>The value a per-account map keeps for the key, made empty on first use.</summary>
        static T Kept<TKey, T>(Dictionary<TKey, T> map, TKey key) where T : new()
        {
            T value;
            if (!map.TryGetValue(key, out value)) map[key] = value = new T();
            return value;
        }

        public void Start() { market.Start(); http.Start(); }
        public void Stop() { http.Stop(); market.Stop(); }

        public IEnumerable<string> Servers()
        {
            foreach (ServerEntry server in config.Servers) yield return server.Name + " " + server.Kind + " tenant " + server.Tenant;
        }

        static string GET { get { return S.Of("afA"); } }
        static string POST { get { return S.Of("KP"); } }

        /// <summary>The session of the token the client sends as aFx(): aFY() + token; null if unknown or expired.</summary>
        Session Authenticate(HttpListenerRequest request)
        {
            string header = request.Headers[S.Of("aFx")] ?? "";
            if (!header.StartsWith(S.Of("aFY"))) return null;
            string token = header.Substring(S.Of("aFY").Length);
            lock (sessions)
            {
                Session session;
                if (!sessions.TryGetValue(token, out session)) return null;
                if (session.Expires < DateTime.UtcNow) { sessions.Remove(token); return null; }
                return session;
            }
        }

        /// <summary>
        /// A new token: its first segment is base64url JSON with the expiry (agO, Unix seconds) and the
        /// subject (dm), as ApiSession reads them; the second is random.
        /// </summary>
        Session OpenSession(Account account)
        {
            var session = new Session { Account = account, Expires = DateTime.UtcNow + TokenLifetime, Online = true };
            long expiry = (long)(session.Expires - new DateTime(1970, 1, 1)).TotalSeconds;
            string claims = new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(new Dictionary<string, object> { { S.Of("agO"), expiry }, { S.Of("dm"), account.Email } });
            var secret = new byte[16];
            lock (random) random.NextBytes(secret);
            session.Token = Base64Url(Encoding.UTF8.GetBytes(claims)) + "." + Base64Url(secret);
            lock (sessions) sessions[session.Token] = session;
            return session;
        }

        static string Base64Url(byte[] bytes) { return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_'); }
    }
}
