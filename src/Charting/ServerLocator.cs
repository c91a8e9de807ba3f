/*
 * Looks up chart servers in a JSON directory service over HTTP, and sends mail over SMTP.
 * ListServers searches by query text and FindServer by a number that is checked first. Both build
 * a URL from GetBaseUrl, fetch it through GetJson and map each entry with ToServer. MailSettings
 * holds the SMTP options that MailSender.Send uses, and Send returns null on success or a message
 * string on failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using App;
using ZalvaRa.Terminal;
using Resources;

namespace Charting
{
    public static class ServerLocator
    {
        /// <summary>Dizin adresi: ortam değişkeninden, yoksa ayardan; sondaki "/" atılır.</summary>
        public static string GetBaseUrl(TAyar settings)
        {
            string overrideUrl = Environment.GetEnvironmentVariable(StringTable.Tn());
            return (string.IsNullOrEmpty(overrideUrl) ? settings.DizinUrl : overrideUrl).TrimEnd('/');
        }

        /// <summary>
        /// One serializer is shared by all calls. A response longer than 4194304 characters makes
        /// DeserializeObject throw instead of being parsed.
        /// </summary>
        private static readonly JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = 4194304 };

        private static object GetJson(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // The 6000 ms limit applies to GetResponse. If it expires, a WebException without a
            // 404 status is rethrown below.
            request.Timeout = 6000;
            request.UserAgent = StringTable.TO();
            request.Accept = StringTable.To();
            try
            {
                using (WebResponse response = request.GetResponse())
                {
                    using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    {
                        // Returns the serializer's raw object graph: dictionaries for objects,
                        // arrays for lists, or primitives. Callers unwrap it through JsonHelper.
                        return serializer.DeserializeObject(reader.ReadToEnd());
                    }
                }
            }
            catch (WebException ex)
            {
                HttpWebResponse errorResponse = ex.Response as HttpWebResponse;
                // A 404 becomes a null result, which the callers pass on to AsDictionary. Any
                // other failure closes the response and rethrows. Neither ListServers nor
                // FindServer catches it, so the exception reaches their callers.
                if (errorResponse != null && errorResponse.StatusCode == HttpStatusCode.NotFound)
                {
                    errorResponse.Close();
                    return null;
                }
                if (ex.Response != null) { ex.Response.Close(); }
                throw;
            }
        }

        /// <summary>
        /// The server URL is trimmed of trailing slashes the same way the base URL is. Kurum is
        /// taken from the enclosing record passed in by the caller, not from the server entry.
        /// </summary>
        private static TSunucu ToServer(Dictionary<string, object> entry, string institution)
        {
            return new TSunucu
            {
                Ad = JsonHelper.GetString(entry, StringTable.Hy()),
                Url = JsonHelper.GetString(entry, StringTable.TP()).TrimEnd('/'),
                Tenant = JsonHelper.GetString(entry, StringTable.Tp()),
                Tur = JsonHelper.GetString(entry, StringTable.sm()),
                Kurum = institution
            };
        }

        public static System.Collections.Generic.List<TSunucu> ListServers(TAyar settings, string query)
        {
            // A null query or one under 3 characters after trimming returns an empty list without
            // any request. For example, " ab " trims to length 2 and is rejected.
            System.Collections.Generic.List<TSunucu> servers = new System.Collections.Generic.List<TSunucu>(); if ((query ?? StringTable.GetString18()).Trim().Length < 3) { return servers; }
            Dictionary<string, object> result = JsonHelper.AsDictionary(GetJson(GetBaseUrl(settings) + StringTable.TQ() + Uri.EscapeDataString(query.Trim())));
            foreach (object item in JsonHelper.AsArray(JsonHelper.GetValue(result, StringTable.OM())))
            {
                Dictionary<string, object> institution = JsonHelper.AsDictionary(item);
                string institutionName = JsonHelper.GetString(institution, StringTable.Hy());
                // When Master.d is empty, every institution is kept. Otherwise only those whose
                // field equals Master.d, ignoring case, contribute servers.
                if (Master.d.Length <= 0 || string.Equals(JsonHelper.GetString(institution, StringTable.Tq()), Master.d, StringComparison.OrdinalIgnoreCase))
                {
                    foreach (object server in JsonHelper.AsArray(JsonHelper.GetValue(institution, StringTable.TR())))
                    {
                        servers.Add(ToServer(JsonHelper.AsDictionary(server), institutionName));
                    }
                }
            }
            return servers;
        }

        public static TSunucu FindServer(TAyar settings, string taxNumber)
        {
            // When Master.A rejects the number, null is returned before any network call.
            if (!Master.A(taxNumber)) { return null; }
            Dictionary<string, object> result = JsonHelper.AsDictionary(GetJson(GetBaseUrl(settings) + StringTable.Tr() + Uri.EscapeDataString((taxNumber ?? StringTable.GetString18()).Trim())));
            Dictionary<string, object> server = JsonHelper.AsDictionary(JsonHelper.GetValue(result, StringTable.TS()));
            // Null also results when the service answers 404 or when the response has no server
            // object.
            if (server != null)
            {
                return ToServer(server, JsonHelper.GetString(result, StringTable.Hy()));
            }
            return null;
        }
    }

    public class MailSettings
    {
        public string Host = StringTable.GetString18();

        public string UserName = StringTable.GetString18();

        public string Password = StringTable.GetString18();

        public string FromAddress = StringTable.GetString18();

        public string ToAddress = StringTable.GetString18();

        /// <summary>
        /// Port 587 together with EnableSsl true is the default pairing used when settings are not
        /// changed.
        /// </summary>
        public int Port = 587;

        public bool EnableSsl = true;
    }

    public static class MailSender
    {
        public static string Send(MailSettings settings, string subject, string body)
        {
            // Without a host or recipient, no connection is attempted and a translated message is
            // returned.
            if (string.IsNullOrEmpty(settings.Host) || string.IsNullOrEmpty(settings.ToAddress))
            {
                return Translations.Translate(StringTable.Ts());
            }
            try
            {
                // The |= adds TLS 1.2 to the protocols already enabled without removing any. The
                // setting is process-wide, so it also affects every later HTTPS or SMTP
                // connection.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                using (System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient(settings.Host, settings.Port))
                {
                    client.EnableSsl = settings.EnableSsl;
                    client.Timeout = 15000;
                    client.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
                    if (!string.IsNullOrEmpty(settings.UserName))
                    {
                        client.Credentials = new System.Net.NetworkCredential(settings.UserName, settings.Password);
                    }

                    // Sender choice: FromAddress if set, otherwise UserName if it contains the TT
                    // text, otherwise ToAddress. For example, with FromAddress empty and a
                    // UserName lacking that text, the recipient address is also used as the
                    // sender.
                    string from = string.IsNullOrEmpty(settings.FromAddress)
                        ? (settings.UserName.Contains(StringTable.TT()) ? settings.UserName : settings.ToAddress)
                        : settings.FromAddress;
                    using (System.Net.Mail.MailMessage message = new System.Net.Mail.MailMessage(from, settings.ToAddress, subject, body))
                    {
                        message.BodyEncoding = Encoding.UTF8;
                        message.SubjectEncoding = Encoding.UTF8;
                        client.Send(message);
                    }
                }
                // Null signals success. The catch below instead returns the exception message,
                // followed by the inner exception's message when there is one.
                return null;
            }
            catch (Exception ex) { System.Exception inner = ex.InnerException; return ex.Message + (inner != null ? StringTable.GetString325() + inner.Message : StringTable.GetString18()); }
        }
    }
}
