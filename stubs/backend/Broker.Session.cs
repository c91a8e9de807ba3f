// Stand-in for the broker backend (see README "Backend stand-in"): sign-in, server info, presence,
// heartbeat and account status, as ApiSession, LoginForm and AccountMonitor call them.
using System;
using System.Collections.Generic;

namespace Backend
{
    partial class Broker
    {
        class PendingCode { public string Code; public DateTime Expires; }
        readonly Dictionary<Account, PendingCode> codes = new Dictionary<Account, PendingCode>();

        void RegisterSessionCalls()
        {
            http.Api(POST, S.Of("ago"), false, SignIn);
            http.Api(GET, S.Of("agV"), true, ServerInfo);
            http.Api(POST, S.Of("aHi"), true, Presence);
            http.Api(GET, S.Of("aHC"), true, Heartbeat);
            http.Api(GET, S.Of("aHb"), true, Status);
        }

        /// <summary>
        /// POST ago() {dn: user, agQ: password, [agS: one-time code], [agq: server kind]} →
        /// {agR: token, ags: restricted}. Refusals: 401 wrong credentials; 403 {KQ: agT, agt: role}
        /// when the account's role does not fit the server kind (admins fit every kind); 401
        /// {GetString4817: true} while the account's one-time code is missing or wrong.
        /// </summary>
        object SignIn(Request r)
        {
            string tenant = r.Http.Headers[S.Of("ZI")];
            if (!string.IsNullOrEmpty(tenant) && !config.Servers.Exists(s => s.Tenant == tenant))
                throw new ApiError(404, "unknown tenant " + tenant);
            Account account = config.FindAccount(r.Text(S.Of("dn")).Trim());
            if (account == null || account.Password != r.Text(S.Of("agQ")))
                throw new ApiError(401, "wrong e-mail or password");

            string kind = r.Text(S.Of("agq"));
            if (kind.Length > 0 && kind != account.Role && account.Role != S.Of("GetString339"))
                throw new ApiError(403, "this account signs in on another kind of server",
                    new Dictionary<string, object> { { S.Of("KQ"), S.Of("agT") }, { S.Of("agt"), account.Role } });

            if (account.NeedsCode) CheckCode(account, r.Text(S.Of("agS")).Trim());

            Session session = OpenSession(account);
            return new Dictionary<string, object> { { S.Of("agR"), session.Token }, { S.Of("ags"), account.Restricted } };
        }

        /// <summary>
        /// Without a code a new one is made, valid five minutes, and "sent" to the account on the
        /// console; a code is accepted once.
        /// </summary>
        void CheckCode(Account account, string code)
        {
            var needsCode = new Dictionary<string, object> { { S.Of("GetString4817"), true } };
            lock (codes)
            {
                PendingCode pending;
                bool known = codes.TryGetValue(account, out pending) && pending.Expires > DateTime.UtcNow;
                if (code.Length == 0)
                {
                    lock (random) pending = new PendingCode { Code = random.Next(0, 1000000).ToString("D6"), Expires = DateTime.UtcNow.AddMinutes(5) };
                    codes[account] = pending;
                    Console.WriteLine("one-time code for {0}: {1}", account.Email, pending.Code);
                    throw new ApiError(401, "enter the one-time code sent to " + account.Email, needsCode);
                }
                if (!known || pending.Code != code) throw new ApiError(401, "wrong or expired one-time code", needsCode);
                codes.Remove(account);
            }
        }

        /// <summary>
        /// GET agV() → {dN: institution, agv: account number, agW: scaled prices, agX: {dn: user,
        /// Zi: first name, agx: last name}, ags: restricted, agY: {permission: allowed}, agt: role,
        /// GetString339: admin}.
        /// </summary>
        object ServerInfo(Request r)
        {
            Account account = r.Session.Account;
            string[] name = account.Email.Split('@')[0].Split('.');
            var permissions = new Dictionary<string, object>();
            foreach (string permission in new[] { S.Of("GetString674"), S.Of("GetString2484") })
                permissions[permission] = !account.Denied.Contains(permission);
            return new Dictionary<string, object>
            {
                { S.Of("dN"), config.Institution },
                { S.Of("agv"), account.Number.ToString() },
                { S.Of("agW"), false },
                { S.Of("agX"), new Dictionary<string, object> { { S.Of("dn"), account.Email }, { S.Of("Zi"), name[0] }, { S.Of("agx"), name.Length > 1 ? name[1] : "" } } },
                { S.Of("ags"), account.Restricted },
                { S.Of("agY"), permissions },
                { S.Of("agt"), account.Role },
                { S.Of("GetString339"), account.Role == S.Of("GetString339") }
            };
        }

        /// <summary>POST aHi() {aHJ, aHK: online, aHk, aHL: signing out}: signing out ends the token.</summary>
        object Presence(Request r)
        {
            r.Session.Online = r.Flag(S.Of("aHK"));
            if (r.Flag(S.Of("aHL"))) lock (sessions) sessions.Remove(r.Session.Token);
            return null;
        }

        /// <summary>GET aHC(): the main window's heartbeat; the session counts as online again.</summary>
        object Heartbeat(Request r)
        {
            r.Session.Online = true;
            return null;
        }

        /// <summary>
        /// GET aHb(): the account status: balance (laye17), credit (GetString1251, added to equity)
        /// and margin (laye19); positions and orders come from Broker.Trading.cs.
        /// </summary>
        object Status(Request r)
        {
            var status = new Dictionary<string, object>
            {
                { "laye17", r.Session.Account.Balance },
                { S.Of("GetString1251"), 0.0 },
                { "laye19", 0.0 }
            };
            AddTrading(r.Session.Account, status);
            return status;
        }
    }
}
