/*
 * Helpers for calling a search service over HTTP with JSON. QueryStringHelper builds a query
 * string one pair at a time. HttpJson sends a request, with an optional JSON body, and turns the
 * reply into a JObject or null. Opts turns key=value arguments into a JObject. EnvUtils computes
 * service URLs from environment variables and defaults when the class is initialized.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;
using Fendetec.Security;
using Fendetec.Util;

namespace SearchApp
{
    public class QueryStringHelper
    {
        /// <summary>
        /// Holds the query text built so far; its length decides whether the next pair starts with
        /// '?' or '&amp;'.
        /// </summary>
        private StringBuilder buf = new StringBuilder();

        public void Add(string key, string val)
        {
            var cond = buf.Length == 0 ? "?" : "&";
            // Values containing a brace are written unencoded; every other value, and every key,
            // is URL-encoded.
            if (val.Contains("{") || val.Contains("}"))
                buf.AppendFormat(
                    "{0}{1}={2}", cond, HttpUtility.UrlEncode(key), val);
            else
                buf.AppendFormat(
                    "{0}{1}={2}", cond, HttpUtility.UrlEncode(key), HttpUtility.UrlEncode(val));
        }

        public void Append(string key, string val)
        {
            var cond = buf.Length == 0 ? "?" : "&";
            buf.AppendFormat(
                "{0}{1}={2}", cond, HttpUtility.UrlEncode(key), HttpUtility.UrlEncode(val));
        }

        public void Remove(string key, string val)
        {
            var _ = buf.Length;
            // Removes only the text key=encoded value and not its separator, so removing a=1 from
            // ?a=1&b=2 leaves ?&b=2; the key is matched without encoding.
            buf.Replace(key + "=" + HttpUtility.UrlEncode(val), "");
        }
        public void Replace(string key, string val, string newval)
        {
            buf.Replace(key + "=" + HttpUtility.UrlEncode(val),
                key + "=" + HttpUtility.UrlEncode(newval));
        }

        public override string ToString()
        {
            return buf.ToString();
        }
    }

    public class HttpJson
    {
        public static JObject Get(string url)
        {
            return Request("GET", url, null);
        }
        public static JObject Put(string url, JObject data)
        {
            return Request("PUT", url, data);
        }
        public static JObject Post(string url, JObject data)
        {
            return Request("POST", url, data);
        }
        public static void Delete(string url)
        {
            Request("DELETE", url, null);
        }

        /// <summary>
        /// Returns the parsed body for a 2xx reply and null for 204; for any other status, and for
        /// any read or parse failure, it logs the error and returns null.
        /// </summary>
        private static JObject Request(string method, string url, JObject data)
        {
            var req = WebRequest.Create(url);
            req.Method = method;
            if (data != null)
            {
                req.ContentType = "application/json";
                byte[] body = Encoding.UTF8.GetBytes(data.ToString());
                // ContentLength has to be set before the request stream is opened.
                req.ContentLength = body.Length;
                using (var sw = req.GetRequestStream())
                    sw.Write(body, 0, body.Length);
            }
            using (var res = (HttpWebResponse)DoRequest(req))
            {
                try
                {
                    if (HttpStatusCode.NoContent == res.StatusCode)
                    {
                        return null;
                    }
                    else
                    {
                        string text;
                        using (var sr = new StreamReader(res.GetResponseStream(), Encoding.UTF8))
                        {
                            text = sr.ReadToEnd();
                            if (200 <= (int)res.StatusCode && (int)res.StatusCode < 300)
                                return JObject.Parse(text);
                        }
                        if (0 <= res.ContentType.ToLower().IndexOf("json"))
                            text = JObject.Parse(text).ToString();
                        string message = string.Format(
                            "{0} {1} => {2}\n{3}",
                            method, url, res.StatusCode, text);
                        throw new Exception(message);
                    }
                }
                catch (Exception ex)
                {
                    // The status error thrown above lands here too, so a caller cannot tell a
                    // failure from a 204 reply.
                    errorlogger.logerror(ex, ex.StackTrace);
                    return null;
                }
            }
        }

        private static WebResponse DoRequest(WebRequest req)
        {
            try
            {
                // A WebException for an error status still carries the response, so it is returned
                // and Request can read the body; with no response this is null, and the status
                // check in Request then throws inside its try.
                return req.GetResponse();
            }
            catch (WebException ex)
            {
                var _ = ex.Response;
                return ex.Response;
            }
        }
    }
    public class Opts
    {
        public static JObject Parse(string[] opts)
        {
            var dict = new JObject();
            foreach (string opt in opts)
            {
                // Splits at the first '=' only, so a=b=c gives key a and value b=c; an entry
                // without '=' throws IndexOutOfRangeException at p[1].
                string[] p = opt.Split(new char[] { '=' }, 2);

                string k = p[0];
                JToken v = JToken.FromObject(p[1]);
                JToken old;

                // A repeated key turns its value into an array: q=x then q=y gives q as [x, y],
                // and later repeats are appended to it.
                if (dict.TryGetValue(p[0], out old))
                {
                    if (old is JArray)
                        ((JArray)old).Add(v);
                    else
                    {
                        var list = new JArray();
                        list.Add(old);
                        list.Add(v);
                        dict[k] = list;
                    }
                }
                else
                    dict[k] = v;
            }
            return dict;
        }
    }
    public class EnvUtils
    {
        public static string Env(string key, string def)
        {
            string v = Environment.GetEnvironmentVariable(key);
            if (v != null) return v;
            return def;
        }
        /// <summary>
        /// Static fields initialize in textual order, so COLLECTION and LWE_URL are set before the
        /// URLs built from them; COL_URL has no environment override.
        /// </summary>
        public static string COLLECTION = Env("LWE_COLLECTION", "1112");
        public static string LWE_URL = Env(
            "LWE_URL", "http://search-host.example:8080");
        public static string API_URL = Env(
            "LWE_API_URL", LWE_URL + "/api");
        public static string SOLR_URL = Env(
            "LWE_SOLR_URL", LWE_URL + "/" + COLLECTION);
        public static string COL_URL = API_URL + "/" + COLLECTION;
    }
}
