// Stand-in for the broker backend (see README "Backend stand-in"): the trading accounts of a login,
// as the accounts list (Charting.HistoryDialog) shows them, and the new-account requests its form
// (Charting.SubmitForm) sends. A demo account opens at once with the balance asked for; a live one
// waits for approval.
using System;
using System.Collections.Generic;

namespace Backend
{
    class TradingAccount
    {
        public int Number;
        public string Type, Status;
        public double Balance;
        public int Leverage;
    }

    partial class Broker
    {
        readonly Dictionary<Account, List<TradingAccount>> requested = new Dictionary<Account, List<TradingAccount>>();
        int nextNumber = 200001;

        void RegisterAccountCalls()
        {
            http.Api(GET, S.Of("aHG"), true, ListAccounts);
            http.Api(POST, S.Of("aHg"), true, OpenAccount);
        }

        /// <summary>
        /// GET aHG() → {aHf: [{agv: number, dn: login, Mz: type, Mb: balance, mc: status, OG: the
        /// one signed in}]}: the login's own account first, then the ones it asked for.
        /// </summary>
        object ListAccounts(Request r)
        {
            Account login = r.Session.Account;
            var rows = new List<object> { Row(login, login.Number, login.Role, login.Balance, "", true) };
            lock (requested)
            {
                List<TradingAccount> list;
                if (requested.TryGetValue(login, out list))
                    foreach (TradingAccount a in list) rows.Add(Row(login, a.Number, a.Type, a.Balance, a.Status, false));
            }
            return new Dictionary<string, object> { { S.Of("aHf"), rows } };
        }

        static Dictionary<string, object> Row(Account login, int number, string type, double balance, string status, bool current)
        {
            return new Dictionary<string, object> { { S.Of("agv"), number.ToString() }, { S.Of("dn"), login.Email }, { S.Of("Mz"), type },
                { S.Of("Mb"), balance }, { S.Of("mc"), status }, { S.Of("OG"), current } };
        }

        /// <summary>
        /// POST aHg() {Mz: type, [Mb: balance], [adw: leverage]} → the new account. The demo type
        /// (GetString166, as SubmitForm sends it) needs a balance above zero and opens funded; any
        /// other type opens empty and pending (GetString4821).
        /// </summary>
        object OpenAccount(Request r)
        {
            string type = r.Text(S.Of("Mz"));
            bool demo = type == S.Of("GetString166");
            double balance = 0;
            object value;
            if (r.Body != null && r.Body.TryGetValue(S.Of("Mb"), out value)) balance = Convert.ToDouble(value);
            if (type.Length == 0) throw new ApiError(400, "no account type");
            if (demo && balance <= 0) throw new ApiError(400, "a demo account needs a starting balance");
            var account = new TradingAccount { Type = type, Balance = demo ? balance : 0, Status = demo ? "" : S.Of("GetString4821") };
            if (r.Body != null && r.Body.TryGetValue(S.Of("adw"), out value)) account.Leverage = Convert.ToInt32(value);
            lock (requested)
            {
                account.Number = nextNumber++;
                Kept(requested, r.Session.Account).Add(account);
            }
            return Row(r.Session.Account, account.Number, account.Type, account.Balance, account.Status, false);
        }
    }
}
