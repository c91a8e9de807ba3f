// Stand-in for the broker backend (see README "Backend stand-in"): the trader profile that the
// main window's profile page looks up, first the code of the signed-in login's profile under its
// institution, then the profile by that code.
using System;
using System.Collections.Generic;

namespace Backend
{
    partial class Broker
    {
        void RegisterProfileCalls()
        {
            http.Api(GET, S.Of("agy"), true, ProfileCodes);
            http.ApiPrefixed(GET, S.Of("aHA"), true, ProfileByCode);
        }

        /// <summary>
        /// The login's profile code. It takes the form the client checks codes against: its pattern
        /// agZ() is a plain word here, so the code is that word followed by the account number.
        /// </summary>
        static string ProfileCode(Account account) { return S.Of("agZ") + account.Number; }

        /// <summary>GET agy() → {institution name (dN of the server info): profile code}.</summary>
        object ProfileCodes(Request r)
        {
            return new Dictionary<string, object> { { config.Institution, ProfileCode(r.Session.Account) } };
        }

        /// <summary>GET aHA() CODE → the profile's figures; 404 for a code that is no account's.</summary>
        object ProfileByCode(Request r)
        {
            string code = Uri.UnescapeDataString(r.Rest);
            Account account = config.Accounts.Find(a => ProfileCode(a) == code);
            if (account == null) throw new ApiError(404, "no profile " + code);
            lock (requested)
            {
                List<TradingAccount> opened;
                int accounts = 1 + (requested.TryGetValue(account, out opened) ? opened.Count : 0);
                return new Dictionary<string, object>
                {
                    { "Account", account.Number.ToString() }, { "Login", account.Email }, { "Balance", account.Balance },
                    { "Accounts", accounts }, { "Restricted", account.Restricted }
                };
            }
        }
    }
}
