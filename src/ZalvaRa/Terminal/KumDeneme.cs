/*
 * Test object that is created inside the sandbox domain and called through a remoting proxy. It
 * reports which domain runs it and tries an HTTP probe, either under the domain's own permissions
 * or with all permissions asserted.
 */
using System;
using System.IO;
using System.Net;
using System.Security;
using System.Security.Permissions;

namespace ZalvaRa.Terminal
{
    public sealed class KumDeneme : MarshalByRefObject
    {
        public string Yankı(string s) { return Resources.StringTable.GetEchoPrefix() + s + Resources.StringTable.GetString172() + AppDomain.CurrentDomain.FriendlyName + Resources.StringTable.GetString174(); }
        public string CheckConnectivity(bool tam)
        {
            // Returns a prefix plus the numeric HTTP status, or the exception's type name if the
            // request fails or times out after five seconds.
            Func<string> f = delegate()
            {
                try
                {
                    HttpWebRequest r = (HttpWebRequest)WebRequest.Create(Resources.StringTable.GetProbeUrl());
                    r.Timeout = 5000;
                    using (HttpWebResponse s = (HttpWebResponse)r.GetResponse()) return Resources.StringTable.GetProbeStatusPrefix() + (int)s.StatusCode;
                }
                catch (Exception e) { return e.GetType().Name; }
            };
            if (!tam) return f();
            // The assert is reverted in finally, so it does not outlast the probe even if the
            // probe throws.
            new System.Security.PermissionSet(PermissionState.Unrestricted).Assert();
            try { return f(); } finally { CodeAccessPermission.RevertAssert(); }
        }
    }
}
