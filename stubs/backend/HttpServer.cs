// Stand-in for the broker backend (see README "Backend stand-in"): the HTTP side. Requests arrive
// as base URL + hidden path, with hidden method names, headers and JSON keys; each route is found
// by its method and the longest matching path prefix under "/api" (the broker) or "/dir" (the
// server directory).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace Backend
{
    /// <summary>A refusal: HTTP status plus the JSON payload the client reads (message under Yd()).</summary>
    class ApiError : Exception
    {
        public readonly int Status;
        public readonly Dictionary<string, object> Payload;

        public ApiError(int status, string message, Dictionary<string, object> payload = null) : base(message)
        {
            Status = status;
            Payload = payload ?? new Dictionary<string, object>();
            Payload[S.Of("Yd")] = message;
        }
    }

    class Request
    {
        public HttpListenerRequest Http;
        public HttpListenerResponse Response;
        /// <summary>The path after the matched route prefix (its parameters, still escaped).</summary>
        public string Rest;
        public Dictionary<string, object> Body;
        public Session Session;
        /// <summary>The broker's base URL as the client reached it, e.g. http://127.0.0.1:5080/api.</summary>
        public string ApiBase { get { return "http://" + Http.Url.Authority + HttpServer.ApiPrefix; } }

        public string Text(string key) { object v; return Body != null && Body.TryGetValue(key, out v) && v != null ? Convert.ToString(v) : ""; }
        public bool Flag(string key) { object v; return Body != null && Body.TryGetValue(key, out v) && v is bool && (bool)v; }
    }

    class HttpServer
    {
        public const string ApiPrefix = "/api", DirectoryPrefix = "/dir";
        /// <summary>Returned by a handler that keeps the response open and writes it itself.</summary>
        public static readonly object Streamed = new object();

        class Route
        {
            public string Area, Method, Path;
            public bool Exact, SignedIn;
            public Func<Request, object> Handler;
        }

        readonly List<Route> routes = new List<Route>();
        readonly HttpListener listener = new HttpListener();
        readonly Func<HttpListenerRequest, Session> authenticate;
        static readonly JavaScriptSerializer Json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };

        public HttpServer(int port, Func<HttpListenerRequest, Session> authenticate)
        {
            this.authenticate = authenticate;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        /// <summary>A broker call at exactly <paramref name="path"/>; signedIn calls need a session token.</summary>
        public void Api(string method, string path, bool signedIn, Func<Request, object> handler) { Add(ApiPrefix, method, path, true, signedIn, handler); }
        /// <summary>A broker call whose parameters follow <paramref name="path"/> in the URL.</summary>
        public void ApiPrefixed(string method, string path, bool signedIn, Func<Request, object> handler) { Add(ApiPrefix, method, path, false, signedIn, handler); }
        /// <summary>A directory call; ServerLocator sends plain GET requests with the query after the path.</summary>
        public void Directory(string path, Func<Request, object> handler) { Add(DirectoryPrefix, "GET", path, false, false, handler); }

        void Add(string area, string method, string path, bool exact, bool signedIn, Func<Request, object> handler)
        {
            routes.Add(new Route { Area = area, Method = method, Path = path, Exact = exact, SignedIn = signedIn, Handler = handler });
        }

        public void Start()
        {
            listener.Start();
            var thread = new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch { break; }
                    ThreadPool.QueueUserWorkItem(_ => Serve(context));
                }
            }) { IsBackground = true };
            thread.Start();
        }

        public void Stop() { listener.Close(); }

        void Serve(HttpListenerContext context)
        {
            int status = 200;
            object result;
            try
            {
                result = Dispatch(context);
                if (result == Streamed)
                {
                    Console.WriteLine("{0:HH:mm:ss} {1} {2} -> stream", DateTime.Now, context.Request.HttpMethod, context.Request.RawUrl);
                    return;
                }
            }
            catch (ApiError e)
            {
                status = e.Status;
                result = e.Payload;
            }
            catch (Exception e)
            {
                status = 500;
                result = new Dictionary<string, object> { { S.Of("Yd"), e.Message } };
            }
            Console.WriteLine("{0:HH:mm:ss} {1} {2} -> {3}", DateTime.Now, context.Request.HttpMethod, context.Request.RawUrl, status);
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(result == null ? "" : Json.Serialize(result));
                context.Response.StatusCode = status;
                // Mono's HttpListener drops a kept-alive connection after 15 s idle, the client's
                // poll interval, so a poll could go out on a connection being closed; each reply
                // closes its connection instead.
                context.Response.KeepAlive = false;
                context.Response.ContentType = S.Of("To");
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception) { }
        }

        object Dispatch(HttpListenerContext context)
        {
            HttpListenerRequest http = context.Request;
            string path = http.RawUrl;
            string area = path.StartsWith(ApiPrefix) ? ApiPrefix : path.StartsWith(DirectoryPrefix) ? DirectoryPrefix : null;
            Route best = null;
            if (area != null)
            {
                string local = path.Substring(area.Length);
                foreach (Route route in routes)
                {
                    if (route.Area != area || route.Method != http.HttpMethod || !local.StartsWith(route.Path)) continue;
                    if (route.Exact && local.Length != route.Path.Length) continue;
                    if (best == null || route.Path.Length > best.Path.Length) best = route;
                }
            }
            if (best == null) throw new ApiError(404, "no such call");
            var request = new Request { Http = http, Response = context.Response, Rest = path.Substring(area.Length + best.Path.Length) };
            if (http.HasEntityBody)
            {
                string text;
                using (var reader = new StreamReader(http.InputStream, Encoding.UTF8)) text = reader.ReadToEnd();
                request.Body = text.Trim().Length == 0 ? null : Json.DeserializeObject(text) as Dictionary<string, object>;
            }
            if (best.SignedIn)
            {
                request.Session = authenticate(http);
                if (request.Session == null) throw new ApiError(401, "not signed in or the session expired");
            }
            return best.Handler(request);
        }
    }
}
