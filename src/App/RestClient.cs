using System;
using System.Collections.Generic;
using Resources;

namespace App
{
    /// <summary>Sends one backend request with a method named at run time (trading from programs).</summary>
    public static class RestClient
    {
        /// <summary>
        /// The method is matched, ignoring case, against the client's own GET/POST/PUT/DELETE
        /// tokens or the plain verbs; anything else is posted. Returns the parsed JSON answer and
        /// throws ApiException on an error answer. The tag names the sender in the trace log.
        /// </summary>
        public static object SendRequest(ApiClient api, string path, string method, Dictionary<string, object> body, string tag)
        {
            if (api == null) throw new ApiException(0, Translations.Translate("not connected"), null);
            DebugLog.Log(tag + " " + method + " " + path);
            Func<string, string, bool> ayni = (a, b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
            if (ayni(method, StringTable.afA()) || ayni(method, "GET")) return api.Get(path);
            if (ayni(method, StringTable.xx()) || ayni(method, "DELETE")) return api.Delete(path);
            if (ayni(method, StringTable.xX()) || ayni(method, "PUT")) return api.Put(path, body);
            return api.Post(path, body);
        }
    }
}
