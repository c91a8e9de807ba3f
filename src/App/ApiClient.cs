/*
 * Wraps HttpWebRequest for a JSON backend. Every call builds its request through Req, which sets
 * the timeout, accept and user-agent values, compression, and the auth, session and provider
 * headers. Send then reads the body as UTF-8 and parses it with one shared JavaScriptSerializer.
 * The public verbs run inside Retry, so a 401 can go to UnauthorizedHandler and be replayed once.
 * Login posts for a session token, then fetches the profile that the permission and plan members
 * read. The event stream runs on its own background thread and stops once streamGen moves past the
 * generation it started with.
 */
using System;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using Resources;

namespace App
{
    // HTTP-клиент к бэкенду терминала: JSON-запросы и поток событий.
    public class ApiClient
    {
        /// <summary>
        /// Stored without a trailing slash, because the constructor trims it. Request URLs are
        /// plain concatenation, so paths passed to the verbs should start with one.
        /// </summary>
        public string BaseUrl;
        public string AuthToken;
        /// <summary>
        /// Null until Login succeeds. While it is null, Req sends no session header and StreamPath
        /// escapes the fallback string instead.
        /// </summary>
        public string SessionToken;
        /// <summary>
        /// IsVerified, HasPermission, IsSubscribed, HasLicenses, IsAllowed and PlanName all read
        /// this and treat null as no profile.
        /// </summary>
        public Dictionary<string, object> Profile;      // профиль после входа
        /// <summary>
        /// Incremented in Send once per attempt, so a request that Retry replays after a 401 counts
        /// twice.
        /// </summary>
        public long RequestCount;        // запросов (метрика трафика)
        /// <summary>
        /// Counts decoded characters, not bytes on the wire. Stream lines that carry the data
        /// prefix are added here too.
        /// </summary>
        public long BytesReceived;       // входящих символов (метрика трафика)
        /// <summary>
        /// Volatile, so the reader thread sees a StopStream made on another thread at its next loop
        /// check.
        /// </summary>
        volatile int streamGen; // moved on by every start and stop: a stream reader runs while it holds the newest
        /// <summary>
        /// Called on every request build, including each stream reconnect. A null or empty result
        /// leaves its header out.
        /// </summary>
        public Func<string> TokenProvider;
        /// <summary>
        /// For the verbs it runs on the calling thread; for the event stream it runs on the stream
        /// thread, and its return value is ignored there.
        /// </summary>
        public Func<string, ApiException, bool> UnauthorizedHandler; // (path, ошибка) → true: повторить запрос

        /// <summary>
        /// One instance is shared by every request and the stream thread. MaxJsonLength is raised
        /// to int.MaxValue so large replies are not rejected by the serializer's length limit.
        /// </summary>
        static readonly JavaScriptSerializer Serializer = new JavaScriptSerializer() { MaxJsonLength = 2147483647 };

        /// <summary>
        /// baseUrl must not be null, because TrimEnd is called on it; a null authToken falls back
        /// to the string-table default. The ServicePointManager settings are process-wide, so each
        /// ApiClient created resets them for all HTTP traffic in the process: TLS 1.0 to 1.2, up to
        /// 16 connections per host, and no Expect: 100-continue round trip before request bodies.
        /// </summary>
        public ApiClient(string baseUrl, string authToken)
        {
            BaseUrl = baseUrl.TrimEnd('/');
            AuthToken = authToken ?? StringTable.GetString18();
            ServicePointManager.SecurityProtocol =
                SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            ServicePointManager.DefaultConnectionLimit = 16;
            ServicePointManager.Expect100Continue = false;
        }

        /// <summary>
        /// Builds a request with a 20-second timeout and the shared headers. The provider header is
        /// written last, and GetWithHeader may then overwrite that same header with its access
        /// code.
        /// </summary>
        HttpWebRequest Req(string path, string method)
        {
            var r = (HttpWebRequest)WebRequest.Create(BaseUrl + path);
            r.Method = method;
            r.Timeout = 20000;
            r.Accept = StringTable.To();
            r.UserAgent = StringTable.aHl() + Charting.AppDefaults.DefaultText + StringTable.GetString174();
            r.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            // An empty AuthToken sends no auth header.
            if (AuthToken.Length > 0) r.Headers[StringTable.ZI()] = AuthToken;
            // The session header value is a fixed prefix followed by the token.
            if (SessionToken != null) r.Headers[StringTable.aFx()] = StringTable.aFY() + SessionToken;
            if (TokenProvider != null) {
                var ac = TokenProvider();
                if (!string.IsNullOrEmpty(ac)) r.Headers[StringTable.aFZ()] = ac;
            }
            return r;
        }

        public object Get(string path)
        {
            return Retry(path, () => Send(Req(path, StringTable.afA())));
        }

        /// <summary>
        /// A null or empty accessCode leaves whatever TokenProvider put under that header.
        /// </summary>
        public object GetWithHeader(string path, string accessCode)             // доп. заголовок для этого запроса
        {
            // The request is rebuilt inside the lambda, so a replay after a 401 gets fresh
            // headers, including any session token the handler has just renewed.
            return Retry(path, () => {
                var r = Req(path, StringTable.afA());
                if (!string.IsNullOrEmpty(accessCode)) r.Headers[StringTable.aFZ()] = accessCode;
                return Send(r);
            });
        }

        public object Post(string path, object body)
        {
            // SendJson also runs inside the lambda, so the body is serialized again for a replay.
            return Retry(path, () => SendJson(path, StringTable.KP(), body));
        }

        public object Delete(string path)
        {
            return Retry(path, () => Send(Req(path, StringTable.xx())));
        }

        public object Put(string path, object body)
        {
            return Retry(path, () => SendJson(path, StringTable.xX(), body));
        }

        // 401: обработчик может обновить сессию, тогда запрос повторяется один раз.
        object Retry(string path, Func<object> act)
        {
            try { return act(); }
            catch (ApiException e)
            {
                var h = UnauthorizedHandler;
                // act rebuilds the request, so the replay picks up a SessionToken or TokenProvider
                // value that the handler changed. A failure of the replay, 401 or not, propagates,
                // because it happens outside this try.
                if (e.StatusCode == 401 && h != null && h(path, e)) return act();
                // Any other status, a null handler, or a handler that returns false rethrows the
                // original exception with its stack.
                throw;
            }
        }

        /// <summary>
        /// A null body is sent as an empty JSON object. ContentLength has to be set before
        /// GetRequestStream, and the stream is closed before Send calls GetResponse, so the whole
        /// body has been written by then.
        /// </summary>
        object SendJson(string path, string method, object body)
        {
            var r = Req(path, method);
            r.ContentType = StringTable.To();
            var bytes = Encoding.UTF8.GetBytes(Serializer.Serialize(body ?? new Dictionary<string, object>()));
            r.ContentLength = bytes.Length;
            using (var s = r.GetRequestStream()) s.Write(bytes, 0, bytes.Length);
            return Send(r);
        }

        /// <summary>
        /// A success returns the parsed body. An HTTP error status throws ApiException with the
        /// status code, the message from the error body when it has one, and the parsed body. A
        /// failure with no response at all (DNS, timeout, TLS) throws ApiException with status 0
        /// and the exception text.
        /// </summary>
        object Send(HttpWebRequest r)
        {
            Interlocked.Increment(ref RequestCount);
            try
            {
                using (var resp = (HttpWebResponse)r.GetResponse())
                    return Read(resp);
            }
            catch (WebException ex)
            {
                var resp = ex.Response as HttpWebResponse;
                if (resp != null)
                {
                    // The error body is read and counted like a success body. When it is not a
                    // JSON object, obj is null and the status description becomes the message.
                    var obj = JsonHelper.AsDictionary(Read(resp));
                    string msg = obj != null && obj.ContainsKey(StringTable.Yd()) ? Convert.ToString(obj[StringTable.Yd()]) : resp.StatusDescription;
                    throw new ApiException((int)resp.StatusCode, msg, obj);
                }
                throw new ApiException(0, ex.Message, null);
            }
        }

        /// <summary>
        /// Reads the whole body as UTF-8 and adds its character count to BytesReceived before
        /// parsing.
        /// </summary>
        object Read(HttpWebResponse resp)
        {
            using (var sr = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
            {
                string text = sr.ReadToEnd();
                Interlocked.Add(ref BytesReceived, text.Length);
                return Parse(text);
            }
        }

        /// <summary>
        /// Empty bodies, whitespace-only bodies and unparseable bodies all return null, so callers
        /// cannot tell them apart. A JSON object comes back as Dictionary&lt;string, object&gt; and
        /// an array as object[].
        /// </summary>
        object Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            try { return Serializer.DeserializeObject(text); }
            catch { return null; }
        }

        // --- высокоуровневые вызовы бэкенда ---
        public string UserId { get; private set; }
        internal string UserName { get; private set; }

        /// <summary>
        /// True only when the profile holds a real boolean true under that key; a string or a
        /// number counts as false (see GetBool).
        /// </summary>
        public bool IsVerified { get { return Profile != null && JsonHelper.GetBool(Profile, StringTable.aHp()); } }
        public bool HasPermission(string tid){
            if (IsVerified) return false;
            // No profile, or no array under the key, allows every id. Otherwise the id must equal
            // one entry's string form exactly, case-sensitively.
            var l = Profile != null ? JsonHelper.GetValue(Profile, StringTable.aHQ()) as object[] : null;
            if (l == null) return true;
            foreach (var t in l) if (System.Convert.ToString(t) == tid) return true;
            return false;
        }
        /// <summary>
        /// The == comparison is ordinal and case-sensitive. A missing key compares the GetString
        /// fallback instead.
        /// </summary>
        public bool IsSubscribed { get { return Profile != null && JsonHelper.GetString(Profile, StringTable.aHq()) == StringTable.aHR(); } }
        /// <summary>
        /// A value that is not a JSON array, such as an object or a string, counts as no licences.
        /// </summary>
        public bool HasLicenses { get { var l = Profile != null ? JsonHelper.GetValue(Profile, StringTable.aHr()) as object[] : null; return l != null && l.Length > 0; } }
        public bool IsAllowed(string acc){
            // Same rule as HasPermission's list: no profile or no array allows every account,
            // otherwise an exact string match is needed.
            var l = Profile != null ? JsonHelper.GetValue(Profile, StringTable.aHS()) as object[] : null;
            if (l == null) return true;
            foreach (var a in l) if (System.Convert.ToString(a) == acc) return true;
            return false;
        }
        public string PlanName { get { return Profile != null ? JsonHelper.GetString(Profile, StringTable.aHs()) : StringTable.GetString18(); } }

        /// <summary>
        /// The order matters: the session token is stored before the profile GET so that Req sends
        /// it. If the reply lacks the token, ApiException is thrown with status 0 and SessionToken
        /// is left unchanged. If the profile GET fails, the token and user fields are already set
        /// and Profile keeps its old value.
        /// </summary>
        public void Login(string username, string password, string email, string access_code)
        {
            var body = new Dictionary<string, object> { { StringTable.dn(), username }, { StringTable.agQ(), password } };
            if (!string.IsNullOrEmpty(email)) body[StringTable.agS()] = email;
            if (!string.IsNullOrEmpty(access_code)) body[StringTable.aHM()] = access_code;
            DebugLog.Log(StringTable.aHm());
            // This goes through Post, so a 401 here can reach UnauthorizedHandler as well.
            var obj = JsonHelper.AsDictionary(Post(StringTable.aHN(), body));
            DebugLog.Log(StringTable.aHn());
            if (obj == null || !obj.ContainsKey(StringTable.agR())) throw new ApiException(0, StringTable.aHO(), obj);
            SessionToken = Convert.ToString(obj[StringTable.agR()]);
            // Both UserId and UserName are the typed username, not values from the server.
            UserId = username;
            UserName = username;
            Profile = JsonHelper.AsDictionary(Get(StringTable.aHo()));
            // Formatter.IsScaled is static, so this sets it for the whole process. It is on when
            // the profile flag is a real boolean true or the environment variable equals the
            // expected string; a null profile reads as false.
            Formatter.IsScaled = JsonHelper.GetBool(Profile, StringTable.agW()) || System.Environment.GetEnvironmentVariable(StringTable.agw()) == StringTable.Oh();
            DebugLog.Log(StringTable.aHP());
        }

        public void StartStream(Action<string,object> onEvent, Action<string> onStatus)
        {
            // StreamPath is passed as a delegate, so each reconnect rebuilds the URL from the
            // current SessionToken.
            StartStreamWith(StreamPath, onEvent, onStatus);
        }

        public void StartStream(string path, Action<string,object> onEvent, Action<string> onStatus)
        {
            // The path stays fixed for the life of this stream.
            StartStreamWith(() => path, onEvent, onStatus);
        }

        // Поток событий: построчное чтение, на обрыв — переподключение через 3 с.
        public void StartStreamWith(Func<string> makeUrl, Action<string,object> onEvent, Action<string> onStatus)
        {
            // Taking a new generation makes any older reader exit at its next check. A reader
            // blocked in ReadLine only notices after its next line or a disconnect.
            int gen = ++streamGen;
            var th = new Thread(delegate() {
                while (gen == streamGen) {
                    try {
                        // Req runs once per connection, so headers and the TokenProvider value are
                        // fresh after each reconnect. The timeouts are lifted because the response
                        // stays open indefinitely.
                        var r = Req(makeUrl(), StringTable.afA());
                        r.Timeout = -1; r.ReadWriteTimeout = -1; r.Accept = StringTable.GetString4905();
                        using (var resp = r.GetResponse())
                        using (var sr = new StreamReader(resp.GetResponseStream(), Encoding.UTF8)) {
                            // onStatus and onEvent run on this background thread, so UI callers
                            // have to marshal their own work.
                            onStatus(StringTable.dT());
                            string line;
                            while (gen == streamGen && (line = sr.ReadLine()) != null) {
                                // Lines without the prefix are skipped and not counted.
                                // Substring(5) drops the first five characters, which must match
                                // the prefix's length.
                                if (!line.StartsWith(StringTable.GetString4827())) continue;
                                Interlocked.Add(ref BytesReceived, line.Length);
                                Dictionary<string, object> d = null;
                                // A line that fails to parse, or parses to something other than an
                                // object, is dropped silently.
                                try { d = JsonHelper.AsDictionary(Serializer.DeserializeObject(line.Substring(5).Trim())); } catch { }
                                // An object with the type key is dispatched as its type plus the
                                // value under the payload key (null if that key is absent). An
                                // object without the type key is passed whole, with the fallback
                                // string as its type.
                                if (d != null && d.ContainsKey(StringTable.GetString4906())) onEvent(Convert.ToString(d[StringTable.GetString4906()]), JsonHelper.GetValue(d, StringTable.GetString4883()));
                                else if (d != null) onEvent(StringTable.GetString18(), d);
                            }
                        }
                    } catch (WebException wx) {
                        // A generation that is no longer current reports nothing, so a stopped
                        // stream stays quiet.
                        if (gen == streamGen) onStatus(StringTable.GetString4907() + wx.Message);
                        var hr = wx.Response as HttpWebResponse;
                        var hook = UnauthorizedHandler;
                        // A 401 on the stream hands the hook a fixed path and a fresh
                        // ApiException. Its return value is ignored, the loop retries after the
                        // pause, and any exception from the hook is swallowed to keep the thread
                        // alive.
                        if (gen == streamGen && hook != null && hr != null && hr.StatusCode == HttpStatusCode.Unauthorized) {
                            Dictionary<string, object> payload = null;
                            try { payload = JsonHelper.AsDictionary(Read(hr)); } catch { }
                            try { hook(StringTable.GetString4908(), new ApiException(401, wx.Message, payload)); } catch { }
                        }
                        // Closes the error response so its connection goes back to the per-host
                        // pool.
                        if (wx.Response != null) wx.Response.Close();
                    } catch (Exception ex) { if (gen == streamGen) onStatus(StringTable.GetString4907() + ex.Message); }
                    // Every exit from a connection, whether a clean end of stream or a failure, is
                    // followed by a 3-second pause before reconnecting. A stop made during the
                    // sleep is only seen after it ends.
                    if (gen == streamGen) { onStatus(StringTable.GetString165()); Thread.Sleep(3000); }
                }
            });
            // A background thread does not keep the process alive at exit.
            th.IsBackground = true; th.Start();
        }
        /// <summary>
        /// Moves the generation on without waiting for the thread. A line that has already been
        /// read past the loop check is still delivered.
        /// </summary>
        public void StopStream() { streamGen++; }

        string StreamPath()
        {
            // The token is URI-escaped so characters such as + or / survive inside the URL.
            return StringTable.aHT() + Uri.EscapeDataString(SessionToken ?? StringTable.GetString18());
        }
    }

    public static class JsonHelper
    {
        /// <summary>
        /// Returns null for anything that is not a JSON object, including arrays and null.
        /// </summary>
        public static Dictionary<string, object> AsDictionary(object o) { return o as Dictionary<string, object>; }
        /// <summary>
        /// Never returns null: non-arrays give an empty array, so callers can loop over the result
        /// directly.
        /// </summary>
        public static object[] AsArray(object v) { return (v as object[]) ?? new object[0]; }
        public static object GetValue(Dictionary<string, object> d, string k)
        { object v; return d != null && d.TryGetValue(k, out v) ? v : null; }
        public static string GetString(Dictionary<string, object> d, string k)
        { var v = GetValue(d, k); return v != null ? Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture) : StringTable.GetString18(); }
        public static double GetDouble(Dictionary<string, object> d, string k)
        { var v = GetValue(d, k); if (v == null) return 0; try { return Convert.ToDouble(v, System.Globalization.CultureInfo.InvariantCulture); } catch { return 0; } }
        public static bool GetBool(Dictionary<string, object> d, string k)
        { var v = GetValue(d, k); return v is bool && (bool)v; }
        public static bool HasKey(Dictionary<string, object> d, string k)
        { return GetValue(d, k) != null; }
    }
}
