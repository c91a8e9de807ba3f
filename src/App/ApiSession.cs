/*
 * Wraps an ApiClient with sign-in, silent re-authentication, server-info queries and a set of
 * request helpers. SignIn posts the credentials, stores the returned token and the credentials,
 * then loads server info, which the role, admin and permission checks read. When the client
 * reports an unauthorized reply, the handler set in the constructor either ends the session or
 * calls RefreshSession, which posts the stored credentials again under a lock. Session-ended and
 * token-refreshed listeners live in delegate fields that change without locks, and EndSession
 * notifies them only once per sign-in.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;
using Resources;

namespace App
{
    public class ApiSession
    {
        public readonly ApiClient apiClient;
        public readonly ZalvaRa.Terminal.TSunucu server;
        /// <summary>
        /// Filled by LoadServerInfo; GetRole, IsAdmin and HasPermission read it, so their answers
        /// follow the last loaded copy.
        /// </summary>
        public Dictionary<string, object> ServerInfo;
        public string TenantName=StringTable.GetString18(), ServerVersion=StringTable.GetString18(), UserCode=StringTable.GetString18(), FullUserName=StringTable.GetString18();
        /// <summary>
        /// Set from the sign-in reply and possibly forced true by LoadServerInfo, which never
        /// clears it; while true, HasPermission denies everything.
        /// </summary>
        public bool IsRestricted;
        public string ServerMessage;
        /// <summary>
        /// Kept from the last SignIn so RefreshSession can post them again; loginUser stays null
        /// until SignIn receives a token, and RefreshSession refuses while it is null.
        /// </summary>
        private string loginUser, loginPassword;
        /// <summary>
        /// A session signed in with a one-time code cannot be renewed, because that code is not
        /// stored; RefreshSession ends such a session instead.
        /// </summary>
        private bool usesOneTimeCode;
        /// <summary>
        /// Latched by EndSession so its listeners run once, and reset by SignIn. It is volatile
        /// because the unauthorized handler can call EndSession outside the lock.
        /// </summary>
        private volatile bool sessionEnded;
        /// <summary>
        /// UTC ticks of the last successful refresh, used for a 15-second throttle: 150000000 ticks
        /// at 100 ns each.
        /// </summary>
        private long lastRefreshTicks;
        private readonly object syncRoot=new object();
        /// <summary>
        /// Each chain is replaced as a whole by the Add and Remove methods. Readers copy the field
        /// to a local before invoking it, so a concurrent removal cannot null it between the check
        /// and the call.
        /// </summary>
        private Action<string> sessionEndedHandlers; private Action tokenRefreshedHandlers;

        public ApiSession(ZalvaRa.Terminal.TSunucu serverEntry)
        {
            server = serverEntry;
            apiClient = new ApiClient(serverEntry.Url, serverEntry.Tenant);
            // Runs when the client reports an unauthorized reply. A failure on the sign-in path
            // itself returns false at once, so a rejected password does not start another sign-in.
            // A payload code equal to StringTable.agP() ends the session. Any other failure asks
            // for a throttled refresh with no failed token and returns its result.
            apiClient.UnauthorizedHandler = delegate(string path, ApiException error) {
                if (path.StartsWith(StringTable.ago())) return false;
                if (error.Payload != null && JsonHelper.GetString(error.Payload,StringTable.KQ())==StringTable.agP()) {
                    EndSession(Translations.Translate(StringTable.dO())); return false; }
                return RefreshSession((string)null); };
            apiClient.TokenProvider = delegate(){ return Translator.CurrentLanguage; };
        }

        /// <summary>
        /// Lock-free update: read the current chain, build a combined delegate, and publish it only
        /// if the field still holds the chain that was read. If another thread changed it
        /// meanwhile, CompareExchange returns a different value and the loop retries. The three
        /// methods below work the same way.
        /// </summary>
        public void AddSessionEndedListener(Action<string> handler)
        { Action<string> h; do { h=sessionEndedHandlers; } while(Interlocked.CompareExchange(ref sessionEndedHandlers,(Action<string>)Delegate.Combine(h,handler),h)!=h); }
        public void RemoveSessionEndedListener(Action<string> handler)
        { Action<string> h; do { h=sessionEndedHandlers; } while(Interlocked.CompareExchange(ref sessionEndedHandlers,(Action<string>)Delegate.Remove(h,handler),h)!=h); }
        public void AddTokenRefreshedListener(Action handler)
        { Action h; do { h=tokenRefreshedHandlers; } while(Interlocked.CompareExchange(ref tokenRefreshedHandlers,(Action)Delegate.Combine(h,handler),h)!=h); }
        public void RemoveTokenRefreshedListener(Action handler)
        { Action h; do { h=tokenRefreshedHandlers; } while(Interlocked.CompareExchange(ref tokenRefreshedHandlers,(Action)Delegate.Remove(h,handler),h)!=h); }

        /// <summary>
        /// Reads a numeric claim from the session token. It takes the text before the first dot and
        /// maps '-' and '_' back to '+' and '/'. It pads the text to a multiple of four, so a
        /// 22-character segment gets two pad strings. It then decodes the bytes as UTF-8 JSON and
        /// truncates the claim to long. A missing token, bad base64 or bad JSON returns 0.
        /// </summary>
        public long GetTokenExpiry()
        {
            try{
                string js = (apiClient.SessionToken??StringTable.GetString18()).Split('.')[0].Replace('-','+').Replace('_','/');
                while(js.Length%4!=0) js+=StringTable.np();
                var claims=JsonHelper.AsDictionary(new JavaScriptSerializer().DeserializeObject(Encoding.UTF8.GetString(Convert.FromBase64String(js))));
                return (long)JsonHelper.GetDouble(claims,StringTable.agO());
            }catch{return 0;}
        }
        /// <summary>
        /// Posts the stored credentials for a new token, all under syncRoot so concurrent callers
        /// trigger a single request. It returns true when a usable token is in place, whether it is
        /// new or another caller already obtained it. It returns false when no refresh is possible.
        /// Only ApiExceptions with a non-zero status end the session, and exceptions of other types
        /// propagate.
        /// </summary>
        public bool RefreshSession(string failedToken)
        {
            lock(syncRoot)
            {
                if(sessionEnded || loginUser==null) return false;
                // Another thread already replaced the token that failed, so the caller can retry
                // with the current token without a new sign-in.
                if(failedToken!=null && apiClient.SessionToken!=failedToken) return true;
                // Untargeted refreshes within 15 seconds of the last one are skipped. A call 10 s
                // after a refresh sees 100000000 ticks, which is under the limit, so it returns
                // true without a request.
                if(failedToken==null && lastRefreshTicks!=0 && (DateTime.UtcNow.Ticks-lastRefreshTicks)<150000000L) return true;
                if(usesOneTimeCode) { EndSession(Translations.Translate(StringTable.agp())); return false; }
                try{
                    var body=new Dictionary<string,object>{{StringTable.dn(),loginUser},{StringTable.agQ(),loginPassword}};
                    // This is the same conditional field that SignIn sends, so the renewal request
                    // matches the original sign-in.
                    if(server.Tur==StringTable.Tw()||server.Tur==StringTable.GetString166()) body[StringTable.agq()]=server.Tur;
                    var response=JsonHelper.AsDictionary(apiClient.Post(StringTable.ago(),body));
                    string token=JsonHelper.GetString(response,StringTable.agR());
                    // Status 0 marks a reply without a token; the catch below returns false for it
                    // and leaves the session open.
                    if(token.Length==0) throw new ApiException(0,StringTable.agR(),response);
                    // Token-refreshed listeners run while syncRoot is still held.
                    apiClient.SessionToken=token; lastRefreshTicks=DateTime.UtcNow.Ticks; var handlers=tokenRefreshedHandlers; if(handlers!=null) handlers(); return true;
                }catch(ApiException ex){ if(ex.StatusCode==0) return false; EndSession(Translations.Translate(StringTable.agr())+StringTable.GetString172()+ex.Message+StringTable.GetString174()); return false; }
            }
        }
        /// <summary>
        /// Runs listeners only on the first call; later calls return early until SignIn clears the
        /// flag.
        /// </summary>
        private void EndSession(string reason) { if(sessionEnded) return; sessionEnded=true; var handlers=sessionEndedHandlers; if(handlers!=null) handlers(reason); }
        /// <summary>
        /// Takes the lock so that ending cannot interleave with a refresh in progress.
        /// </summary>
        public void ForceEndSession(string reason) { lock(syncRoot) EndSession(reason); }

        /// <summary>
        /// Decodes the token segment the same way as GetTokenExpiry but returns a string claim, or
        /// StringTable.GetString18() on any failure.
        /// </summary>
        public string GetTokenSubject()
        {
            try{
                string js = (apiClient.SessionToken??StringTable.GetString18()).Split('.')[0].Replace('-','+').Replace('_','/');
                while(js.Length%4!=0) js+=StringTable.np();
                var claims=JsonHelper.AsDictionary(new JavaScriptSerializer().DeserializeObject(Encoding.UTF8.GetString(Convert.FromBase64String(js))));
                return JsonHelper.GetString(claims,StringTable.dm());
            }catch{return StringTable.GetString18();}
        }
        /// <summary>
        /// A reply without the token field throws ApiException with status 0 before any state
        /// changes. Credentials and the one-time-code flag are stored only after a token arrives.
        /// sessionEnded is reset so that a later EndSession notifies again.
        /// </summary>
        public void SignIn(string user, string password, string oneTimeCode)
        {
            var body=new Dictionary<string,object>{{StringTable.dn(),user.Trim()},{StringTable.agQ(),password}};
            if(!string.IsNullOrEmpty(oneTimeCode)) body[StringTable.agS()]=oneTimeCode.Trim();
            if(server.Tur==StringTable.Tw()||server.Tur==StringTable.GetString166()) body[StringTable.agq()]=server.Tur;
            var response=JsonHelper.AsDictionary(apiClient.Post(StringTable.ago(),body));
            if(response==null||!response.ContainsKey(StringTable.agR())) throw new ApiException(0,StringTable.agR(),response);
            apiClient.SessionToken=JsonHelper.GetString(response,StringTable.agR());
            IsRestricted=JsonHelper.GetBool(response,StringTable.ags());
            loginUser=user.Trim(); loginPassword=password; usesOneTimeCode=!string.IsNullOrEmpty(oneTimeCode); sessionEnded=false;
            LoadServerInfo();
            // On servers whose Tur is one of the two values also sent in the body, the account's
            // role must equal Tur unless the account is an admin. Otherwise the stream is
            // disconnected and the token is cleared. A 403 ApiException is thrown, with the role's
            // label as its message and the role in its payload.
            if(server.Tur==StringTable.Tw()||server.Tur==StringTable.GetString166())
                if(GetRole()!=server.Tur && !IsAdmin()) {
                    var role=GetRole(); Disconnect(); apiClient.SessionToken=null;
                    throw new ApiException(403,GetRoleLabel(role),new Dictionary<string,object>{{StringTable.KQ(),StringTable.agT()},{StringTable.agt(),role}});
                }
        }

        /// <summary>
        /// A role equal to StringTable.GetString166() gets one label; every other role, including
        /// GetRole's default, gets the other.
        /// </summary>
        public static string GetRoleLabel(string role) { return Translations.Translate(role==StringTable.GetString166()?StringTable.agu():StringTable.agU()); }
        /// <summary>
        /// Replaces ServerInfo and the name, version and user fields taken from it.
        /// Formatter.IsScaled is process-wide and turns on from either the server flag or the
        /// environment variable.
        /// </summary>
        public void LoadServerInfo()
        {
            ServerInfo=JsonHelper.AsDictionary(apiClient.Get(StringTable.agV()));
            TenantName=JsonHelper.GetString(ServerInfo,StringTable.dN()); ServerVersion=JsonHelper.GetString(ServerInfo,StringTable.agv());
            Formatter.IsScaled=JsonHelper.GetBool(ServerInfo,StringTable.agW()) || Environment.GetEnvironmentVariable(StringTable.agw())==StringTable.Oh();
            var user=JsonHelper.AsDictionary(JsonHelper.GetValue(ServerInfo,StringTable.agX()));
            UserCode=JsonHelper.GetString(user,StringTable.dn()); FullUserName=(JsonHelper.GetString(user,StringTable.Zi())+StringTable.GetString323()+JsonHelper.GetString(user,StringTable.agx())).Trim();
            if(JsonHelper.GetBool(ServerInfo,StringTable.ags())) IsRestricted=true;
        }
        /// <summary>
        /// Restriction overrides everything: while IsRestricted is true the result is false.
        /// Otherwise a missing map or an unlisted permission counts as granted, and a listed
        /// permission uses its boolean value.
        /// </summary>
        public bool HasPermission(string permission)
        {
            var permissions=JsonHelper.AsDictionary(JsonHelper.GetValue(ServerInfo,StringTable.agY()));
            if(permissions==null||!permissions.ContainsKey(permission)) return !IsRestricted;
            return JsonHelper.GetBool(permissions,permission) && !IsRestricted;
        }
        /// <summary>
        /// An empty or missing role falls back to StringTable.Tw(), one of the two values that
        /// SignIn compares against.
        /// </summary>
        public string GetRole()
        {
            string role=JsonHelper.GetString(ServerInfo,StringTable.agt()); return role.Length==0?StringTable.Tw():role;
        }
        /// <summary>
        /// Returns false before server info is loaded. It returns true when the flag named
        /// StringTable.GetString339() is set, or when the role field equals that same name.
        /// </summary>
        public bool IsAdmin() { return ServerInfo!=null && (JsonHelper.GetBool(ServerInfo,StringTable.GetString339()) || JsonHelper.GetString(ServerInfo,StringTable.agt())==StringTable.GetString339()); }

        public Dictionary<string, object> GetProfile()
        { return JsonHelper.AsDictionary(apiClient.GetWithHeader(StringTable.agy(),Translator.CurrentLanguage)); }
        public Dictionary<string, object> GetProfileByCode(string code)
        {
            // The code must match the pattern before it is appended to the path; an empty or
            // non-matching code throws without sending a request.
            if(string.IsNullOrEmpty(code) || !Regex.IsMatch(code, StringTable.agZ())) throw new ArgumentException(StringTable.agz());
            return JsonHelper.AsDictionary(apiClient.GetWithHeader(StringTable.aHA()+code,Translator.CurrentLanguage));
        }
        public object[] GetMenuItems()
        { return JsonHelper.AsArray(JsonHelper.GetValue(JsonHelper.AsDictionary(apiClient.Get(StringTable.aHa())),StringTable.aHB())); }
        /// <summary>
        /// Retries only on status 503, at most five times, sleeping 700 + 300 × attempt ms between
        /// tries. That gives waits of 700, 1000, 1300, 1600 and 1900 ms, 6.5 s in total over six
        /// requests. Any other status, or a sixth 503, is rethrown.
        /// </summary>
        public Dictionary<string, object> GetStatusWithRetry()
        {
            int attempt=0;
            while(true){
                try{ return JsonHelper.AsDictionary(apiClient.Get(StringTable.aHb())); }
                catch(ApiException ex){ if(ex.StatusCode!=503 || attempt>=5) throw; Thread.Sleep(700+attempt*300); }
                attempt++;
            }
        }
        public void SendHeartbeat() { apiClient.Get(StringTable.aHC()); }
        public Dictionary<string, object> GetSummary()
        { return JsonHelper.AsDictionary(apiClient.Get(StringTable.aHc())); }
        public void SubmitTransaction(double z, string aa, string ab, string ac)
        {
            var body=new Dictionary<string,object>{{StringTable.mE(),z},{StringTable.aHD(),aa},{StringTable.mf(),ab}};
            if(!string.IsNullOrEmpty(ac)) body[StringTable.aHd()]=ac;
            apiClient.Post(StringTable.aHE(),body);
        }
        public void SubmitDetailedTransaction(double z, string aa, string ab, string ac, string ad, string ae)
        { apiClient.Post(StringTable.aHe(),new Dictionary<string,object>{{StringTable.mE(),z},{StringTable.mF(),aa},{StringTable.TD(),ab},{StringTable.Tl(),ac},{StringTable.TM(),ad},{StringTable.mf(),ae}}); }
        public object[] GetHistory()
        { return JsonHelper.AsArray(JsonHelper.GetValue(JsonHelper.AsDictionary(apiClient.Get(StringTable.aHF())),StringTable.aHf())); }
        public Dictionary<string, object> GetAccountInfo()
        { return JsonHelper.AsDictionary(apiClient.Get(StringTable.aHG())); }
        public Dictionary<string, object> QueryItems(string z, double aa, int ab)
        {
            var body=new Dictionary<string,object>{{StringTable.Mz(),z}};
            // aa and ab go into the body only when positive; zero or negative values are left out.
            if(aa>0) body[StringTable.Mb()]=aa; if(ab>0) body[StringTable.adw()]=ab;
            return JsonHelper.AsDictionary(apiClient.Post(StringTable.aHg(),body));
        }
        public string RequestToken(string z)
        { var response=JsonHelper.AsDictionary(apiClient.Post(StringTable.aHH(),new Dictionary<string,object>{{StringTable.dN(),z}})); return JsonHelper.GetString(response,StringTable.agR()); }
        public Dictionary<string, object> QueryPage(long from, long to, int ab, int ac)
        {
            // ac is placed before ab in the path. from and to are appended only when positive, so
            // 0 omits that bound.
            string path=StringTable.aHh()+ac+StringTable.aHI()+ab;
            if(from>0) path+=StringTable.Xx()+from; if(to>0) path+=StringTable.XY()+to;
            return JsonHelper.AsDictionary(apiClient.Get(path));
        }
        /// <summary>
        /// Events with an empty name never reach onEvent; their payload can only update
        /// ServerMessage. Named events are forwarded as received.
        /// </summary>
        public void Subscribe(Action<string,object> onEvent, Action<string> onStatus)
        { apiClient.StartStream(delegate(string name, object payload){ if(name.Length==0){ var aj=JsonHelper.AsDictionary(payload); if(aj!=null && aj.ContainsKey(StringTable.GetString4904())) ServerMessage=JsonHelper.GetString(aj,StringTable.GetString4904()); } else onEvent(name,payload); }, onStatus); }
        public void SetPresence(bool online)
        { try{ apiClient.Post(StringTable.aHi(),new Dictionary<string,object>{{StringTable.aHJ(),StringTable.aHj()},{StringTable.aHK(),online},{StringTable.aHk(),online},{StringTable.aHL(),false}}); }catch{} }
        public void Disconnect()
        {
            // Any failure of the offline presence post is ignored, so the stream is stopped even
            // when the request throws.
            try{ apiClient.Post(StringTable.aHi(),new Dictionary<string,object>{{StringTable.aHJ(),StringTable.aHj()},{StringTable.aHK(),false},{StringTable.aHk(),false},{StringTable.aHL(),true}}); }catch{}
            apiClient.StopStream();
        }
    }
    /// <summary>
    /// StatusCode 0 is used here for replies that lack a token, and RefreshSession treats that case
    /// as non-fatal.
    /// </summary>
    public class ApiException : Exception
    {
        public int StatusCode; public Dictionary<string, object> Payload;
        public ApiException(int statusCode, string message, Dictionary<string, object> payload) : base(message) { StatusCode=statusCode; Payload=payload; }
    }
}
