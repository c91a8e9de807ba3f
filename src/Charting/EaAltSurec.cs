/*
 * Lets a sandboxed expert call back into the host with full code-access permission.
 * PermissionRunner asserts an unrestricted permission set, runs a delegate, and reverts the assert
 * in a finally block, so the elevation lasts only for that one call. KumEaGeri derives from
 * MarshalByRefObject, so callers in another application domain reach it by reference, and each of
 * its members forwards to the Experts.ExpertHost it was built with through RunUnrestricted.
 * ScriptRecord pairs a label with a KumTanim.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Security.Permissions;
using System.Security.Policy;
using System.Windows.Forms;
using ZalvaRa.Ea;
using ZalvaRa.Terminal;

namespace Charting
{
    public sealed class ScriptRecord
    {
        public string Label;
        public KumTanim Definition;

        public bool IsScript
        {
            // A record without a definition counts as not a script, so callers need no separate
            // null check.
            get { return Definition != null && Definition.Betik; }
        }
    }

    internal static class PermissionRunner
    {
        internal static T RunUnrestricted<T>(Func<T> action)
        {
            PermissionSet permissions = new PermissionSet(PermissionState.Unrestricted);
            // Assert stops the code-access stack walk at this frame, so permission demands made
            // inside the action pass even when the sandboxed callers above lack those permissions.
            permissions.Assert();
            try
            {
                return action();
            }
            finally
            {
                // In finally, so the assert is removed even when the action throws.
                CodeAccessPermission.RevertAssert();
            }
        }

        internal static void RunUnrestricted(Action action)
        {
            // Wraps the Action in a Func that returns a dummy 0, so both overloads share one
            // assert-and-revert path.
            RunUnrestricted<int>(delegate
            {
                action();
                return 0;
            });
        }
    }
}

namespace ZalvaRa.Terminal
{
    // Kum içindeki expert'in geri çağırımları; her çağrı tam yetkiyle çalışır.
    public sealed class KumEaGeri : MarshalByRefObject
    {
        private readonly Experts.ExpertHost host;
        public KumEaGeri(Experts.ExpertHost expertHost) { host = expertHost; }

        /// <summary>
        /// Each member forwards one argument list unchanged to the host, and only the host call
        /// itself runs elevated.
        /// </summary>
        public TradeResult Trade(string yol, string metod,
            Dictionary<string, object> govde, long magic, string yorum)
        { return Charting.PermissionRunner.RunUnrestricted(() => host.Trade(yol, metod, govde, magic, yorum)); }
        public Deal[] History(DateTime from, DateTime to)
        { return Charting.PermissionRunner.RunUnrestricted(() => host.History(from, to)); }
        public double MarginRequired(string s, bool buy, double v, double p)
        { return Charting.PermissionRunner.RunUnrestricted(() => host.MarginRequired(s, buy, v, p)); }
        public double MarginIncrease(string s, bool buy, double v, double p)
        { return Charting.PermissionRunner.RunUnrestricted(() => host.MarginIncrease(s, buy, v, p)); }
        public double SymbolBid(string s) { return Charting.PermissionRunner.RunUnrestricted(() => host.SymbolBid(s)); }
        public double SymbolAsk(string s) { return Charting.PermissionRunner.RunUnrestricted(() => host.SymbolAsk(s)); }
        /// <summary>
        /// Members that return nothing go through the Action overload of RunUnrestricted.
        /// </summary>
        public void Log(string m, string t) { Charting.PermissionRunner.RunUnrestricted(() => host.Log(m, t)); }
        public void SetComment(string m) { Charting.PermissionRunner.RunUnrestricted(() => host.SetComment(m)); }
        public void SetTimer(int ms) { Charting.PermissionRunner.RunUnrestricted(() => host.SetTimer(ms)); }
        public void Remove() { Charting.PermissionRunner.RunUnrestricted(() => host.Remove()); }
    }
}
