/*
 * Site is the xUnit collection fixture for every class marked [Collection("site")]. It is built
 * once: it stops any running site, deletes the database file, runs start.sh and asserts that the
 * script's output shows the sign-in URL. Dispose stops the site again. Sql opens a new connection
 * for each statement, so the tests can seed, read and clean rows directly. Browser wraps an
 * HttpClient with its own cookie jar and no redirect following, so tests assert on the 302 and its
 * Location. Submit posts a WebForms form, and it needs a Get or another Submit first, because it
 * reads the Html and Url they leave.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Fendetec.Tests
{
    /// <summary>
    /// Starts the site with the README's start script on a fresh database (web/App_Data/fendetec.db is made anew
    /// from db/schema.sql and db/seed.sql) and stops it after the tests.
    /// </summary>
    public class Site : IDisposable
    {
        /// <summary>
        /// Root is the nearest directory above the test binaries that holds start.sh.
        /// </summary>
        public static readonly string Root = findroot();
        /// <summary>
        /// FENDETEC_PORT picks the port, 8080 when it is unset. run passes the same value to the
        /// scripts, so the site and the tests agree on it.
        /// </summary>
        public static readonly string Port = Environment.GetEnvironmentVariable("FENDETEC_PORT") ?? "8080";
        public static readonly string BaseUrl = "http://127.0.0.1:" + Port + "/fendetec/";

        public Site()
        {
            // Any site still running is stopped before its database file is deleted, and start.sh
            // then runs on the empty location.
            run("stop.sh");
            File.Delete(Path.Combine(Root, "web/App_Data/fendetec.db"));
            string output = run("start.sh");
            // The script's output is the assertion message, so a failed start shows what the
            // script printed.
            Assert.True(output.Contains("/fendetec/login/login.aspx"), output);
        }

        public void Dispose()
        {
            run("stop.sh");
        }

        private static string run(string script)
        {
            ProcessStartInfo info = new ProcessStartInfo("bash", Path.Combine(Root, script)) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            info.EnvironmentVariables["FENDETEC_PORT"] = Port;
            using (Process process = Process.Start(info))
            {
                // Standard output and standard error are read in that order and returned as one
                // string.
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        private static string findroot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // TrimEnd('/') matters because BaseDirectory ends with a slash. "/a/b/bin/" trims to
            // "/a/b/bin", and GetDirectoryName then gives "/a/b", one level up.
            while (!File.Exists(Path.Combine(dir, "start.sh")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            return dir;
        }

        #region database
        public static DbConnection Open()
        {
            DbConnection connection = SqlServerStandIn.SqlServerFactory.Instance.CreateConnection();
            // The connection points at the database file under Root that start.sh created.
            connection.ConnectionString = "Data Source=" + Path.Combine(Root, "web/App_Data/fendetec.db");
            connection.Open();
            return connection;
        }

        /// <summary>Runs SQL with values bound to @p0, @p1, …; gives the first column of the first row.</summary>
        public static string Sql(string sql, params object[] values)
        {
            // Each call opens its own connection and disposes it afterwards, so no connection is
            // held between statements. Values are bound by position as @p0, @p1 and so on.
            // ExecuteScalar gives null when no row comes back, and a NULL column comes back as
            // DBNull, whose ToString is "". A missing row and a NULL value therefore differ: null
            // against "".
            using (DbConnection connection = Open())
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                for (int i = 0; i < values.Length; i++)
                {
                    DbParameter parameter = command.CreateParameter();
                    parameter.ParameterName = "@p" + i;
                    parameter.Value = values[i];
                    command.Parameters.Add(parameter);
                }
                object value = command.ExecuteScalar();
                return value == null ? null : value.ToString();
            }
        }
        #endregion database
    }

    /// <summary>
    /// ICollectionFixture makes xUnit build one Site for the "site" collection and share it. xUnit
    /// runs the tests of one collection one after another, so they never race on the database.
    /// </summary>
    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<Site>
    {
    }

    /// <summary>
    /// A browser of the site: keeps cookies, does not follow redirects, and posts WebForms forms back with their
    /// hidden fields.
    /// </summary>
    public class Browser
    {
        private readonly HttpClient client;

        public Browser()
        {
            // Redirects are not followed, so Response and Location are the 302 itself. Each
            // Browser has its own CookieContainer, so a new Browser has no session cookies.
            client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() });
            client.Timeout = TimeSpan.FromMinutes(3);
        }

        public HttpResponseMessage Response { get; private set; }
        public string Html { get; private set; }
        public string Url { get; private set; }

        public string Location
        {
            // OriginalString keeps the Location as the server sent it, relative or absolute.
            get { return Response.Headers.Location == null ? null : Response.Headers.Location.OriginalString; }
        }

        public Browser Get(string url)
        {
            // A relative URL is joined to BaseUrl after a leading slash and any "fendetec/" are
            // removed, because BaseUrl already ends with that segment.
            // "/fendetec/login/login.aspx" becomes BaseUrl + "login/login.aspx".
            Url = url.StartsWith("http") ? url : Site.BaseUrl + url.TrimStart('/').Replace("fendetec/", "");
            Response = client.GetAsync(Url).Result;
            Html = Response.Content.ReadAsStringAsync().Result;
            return this;
        }

        /// <summary>Posts the page's form back, with the fields whose names end with the given keys set.</summary>
        public Browser Submit(params string[] namesAndValues)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            // Hidden inputs are collected first with their values HTML-decoded, so the form goes
            // back with the state fields the page gave it.
            foreach (Match hidden in Regex.Matches(Html, "<input[^>]*type=\"hidden\"[^>]*>"))
            {
                fields[attribute(hidden.Value, "name")] = WebUtility.HtmlDecode(attribute(hidden.Value, "value"));
            }
            // Every name attribute on the page is collected, so short keys can be resolved to full
            // control names.
            List<string> names = Regex.Matches(Html, "name=\"([^\"]+)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                // A key matches a name exactly or as its last "$" segment, as WebForms names
                // controls inside containers. "UserName" matches "Login1$UserName". First throws
                // when nothing matches.
                string name = names.First(n => n == namesAndValues[i] || n.EndsWith("$" + namesAndValues[i]));
                fields[name] = namesAndValues[i + 1];
            }
            // The action of the post form is HTML-decoded and resolved against the URL of the
            // current page.
            string action = WebUtility.HtmlDecode(Regex.Match(Html, "<form[^>]*method=\"post\"[^>]*action=\"([^\"]*)\"").Groups[1].Value);
            Uri target = new Uri(new Uri(Url), action);
            Response = client.PostAsync(target, new FormUrlEncodedContent(fields)).Result;
            Html = Response.Content.ReadAsStringAsync().Result;
            // Url becomes the post target, so a further Submit resolves a relative action against
            // it.
            Url = target.ToString();
            return this;
        }

        public string PostJson(string url, string json)
        {
            // PostJson changes Response but not Html or Url, and returns the body for the caller
            // to parse.
            Response = client.PostAsync(Site.BaseUrl + url, new StringContent(json, Encoding.UTF8, "application/json")).Result;
            return Response.Content.ReadAsStringAsync().Result;
        }

        public string Cookie(string name)
        {
            IEnumerable<string> values;
            // Only the Set-Cookie headers of the last response are searched. The whole header
            // value of the first cookie with the name comes back, or null when there is none.
            Response.Headers.TryGetValues("Set-Cookie", out values);
            return (values ?? new string[0]).FirstOrDefault(v => v.StartsWith(name + "="));
        }

        /// <summary>Signs in through the login page.</summary>
        public Browser SignIn(string user, string password)
        {
            // The button's name and value are posted too, so the server sees the button pressed.
            // The result is the post's own response, a 302 on success.
            return Get("login/login.aspx").Submit("UserName", user, "Password", password, "LoginButton", "Sign in");
        }

        private static string attribute(string tag, string name)
        {
            // Only double-quoted attributes are read. A missing attribute gives "".
            return Regex.Match(tag, name + "=\"([^\"]*)\"").Groups[1].Value;
        }
    }
}
