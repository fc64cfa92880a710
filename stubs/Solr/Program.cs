// The Solr stand-in: a stand-in for Apache Solr (the search server of the DMS search and of the Solr security probe),
// which can't be had here; not product code. Usage: mono SolrStandIn.exe <port> <request log file>
// It listens on http://127.0.0.1:<port>/solr/, keeps in memory the documents posted to <core>/update and answers
// <core>/select from them (q, fq, start, rows, sort, fl, q.op, wt=json, facet, facet.field, facet.mincount,
// facet.limit, facet.sort, facet.pivot), in Solr's JSON shape; admin/cores?action=create makes a core (a core
// also comes into being when first named). Each request is written to the log file, one line each.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolrStandIn
{
    internal static class Program
    {
        /// <summary>
        /// Documents live only in this process's memory, keyed by core name without regard to case,
        /// and are gone when it exits; Solr keeps its index on disk.
        /// </summary>
        static readonly Dictionary<string, List<JObject>> Cores = new Dictionary<string, List<JObject>>(StringComparer.OrdinalIgnoreCase);
        static string logFile;

        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: mono SolrStandIn.exe <port> <request log file>");
                return 2;
            }
            logFile = args[1];
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("Solr stand-in on http://127.0.0.1:" + args[0] + "/solr/");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try { Handle(context); }
                catch (Exception e) { Answer(context, 500, Error(500, e.Message)); }
            }
        }

        static void Handle(HttpListenerContext context)
        {
            string raw = context.Request.RawUrl;
            int q = raw.IndexOf('?');
            string path = (q < 0 ? raw : raw.Substring(0, q)).TrimEnd('/');
            var query = Parameters(q < 0 ? "" : raw.Substring(q + 1));
            string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            File.AppendAllText(logFile, DateTime.Now.ToString("s") + " " + context.Request.HttpMethod + " " + path + " " +
                string.Join("&", query.Select(p => p.Key + "=" + p.Value)) + (body == "" ? "" : " " + body.Replace("\n", " ")) + Environment.NewLine);

            string[] parts = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 3 && parts[0] == "solr" && parts[1] == "admin" && parts[2] == "cores")
            {
                string name = One(query, "name", "");
                // A create needs only a name here and makes an empty core, while Solr's CoreAdmin
                // create also needs the core's instance directory or configset.
                if (One(query, "action", "").ToLowerInvariant() == "create" && name != "") Core(name);
                Answer(context, 200, new JObject { ["responseHeader"] = Header(0, null), ["core"] = name, ["cores"] = new JArray(Cores.Keys) });
            }
            else if (parts.Length >= 3 && parts[0] == "solr" && parts[2] == "update")
            {
                Update(Core(parts[1]), body);
                Answer(context, 200, new JObject { ["responseHeader"] = Header(0, null) });
            }
            else if (parts.Length == 3 && parts[0] == "solr" && parts[2] == "select")
            {
                Answer(context, 200, Select(Core(parts[1]), query));
            }
            else
            {
                Answer(context, 404, Error(404, "Not found: " + path));
            }
        }

        static List<JObject> Core(string name)
        {
            List<JObject> docs;
            // Any core name not seen before becomes a new empty core, so asking for an unknown
            // core never gives the 404 that Solr sends for it.
            if (!Cores.TryGetValue(name, out docs)) Cores[name] = docs = new List<JObject>();
            return docs;
        }

        /// <summary>A query string's pairs in order; "+" is a space.</summary>
        static List<KeyValuePair<string, string>> Parameters(string text)
        {
            return text.Split('&').Where(p => p != "").Select(p =>
            {
                int e = p.IndexOf('=');
                Func<string, string> decode = s => Uri.UnescapeDataString(s.Replace('+', ' '));
                return new KeyValuePair<string, string>(decode(e < 0 ? p : p.Substring(0, e)), e < 0 ? "" : decode(p.Substring(e + 1)));
            }).ToList();
        }

        static List<string> All(List<KeyValuePair<string, string>> query, string key)
        {
            return query.Where(p => p.Key == key).Select(p => p.Value).ToList();
        }

        static string One(List<KeyValuePair<string, string>> query, string key, string otherwise)
        {
            return All(query, key).DefaultIfEmpty(otherwise).Last();
        }

        static int Number(List<KeyValuePair<string, string>> query, string key, int otherwise)
        {
            int n;
            return int.TryParse(One(query, key, ""), out n) ? n : otherwise;
        }

        #region update
        /// <summary>[doc, …], a single doc, or {"add": {"doc": …} | [ … ], "delete": {"id"|"query"} | [ids], "commit": {}}.</summary>
        static void Update(List<JObject> docs, string body)
        {
            JToken json = body.Trim() == "" ? new JObject() : JToken.Parse(body);
            if (json is JArray) { foreach (JObject doc in json) Add(docs, doc); return; }
            var command = (JObject)json;
            // Added documents are searchable at once and commit or optimize does nothing here,
            // whereas in Solr new documents become visible only after a hard or soft commit.
            if (command["add"] == null && command["delete"] == null && command["commit"] == null && command["optimize"] == null) { Add(docs, command); return; }
            foreach (JToken add in command["add"] is JArray ? (IEnumerable<JToken>)command["add"] : new[] { command["add"] })
            {
                if (add != null) Add(docs, (JObject)(add["doc"] ?? add));
            }
            JToken delete = command["delete"];
            foreach (JToken d in delete is JArray ? (IEnumerable<JToken>)delete : delete == null ? new JToken[0] : new[] { delete })
            {
                if (d is JValue) docs.RemoveAll(doc => (string)doc["id"] == (string)d);
                else if (d["id"] != null) docs.RemoveAll(doc => (string)doc["id"] == (string)d["id"]);
                else if (d["query"] != null) { Query match = Query.Parse((string)d["query"], false); docs.RemoveAll(match.Matches); }
            }
        }

        static void Add(List<JObject> docs, JObject doc)
        {
            if (doc["id"] != null) docs.RemoveAll(d => (string)d["id"] == (string)doc["id"]);
            docs.Add(doc);
        }
        #endregion update

        #region select
        static JObject Select(List<JObject> docs, List<KeyValuePair<string, string>> query)
        {
            bool and = One(query, "q.op", "OR").ToUpperInvariant() == "AND";
            Query q = Query.Parse(One(query, "q", "*:*"), and);
            var filters = All(query, "fq").Select(f => new { Tag = Query.Tag(f), Match = Query.Parse(f, and) }).ToList();
            Func<IEnumerable<string>, List<JObject>> matching = excluded =>
                docs.Where(d => q.Matches(d) && filters.All(f => excluded.Contains(f.Tag) && f.Tag != "" || f.Match.Matches(d))).ToList();
            List<JObject> found = matching(new string[0]);

            int start = Math.Max(0, Number(query, "start", 0)), rows = Math.Max(0, Number(query, "rows", 10));
            IEnumerable<JObject> sorted = found;
            foreach (string key in One(query, "sort", "").Split(',').Select(s => s.Trim()).Where(s => s != "").Reverse())
            {
                string[] sort = key.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // Score is skipped, so with no other sort key the documents keep the order they
                // were added in; Solr ranks them by relevance score by default.
                if (sort[0] == "score") continue;
                bool desc = sort.Length > 1 && sort[1].ToLowerInvariant() == "desc";
                var comparer = Comparer<JObject>.Create((a, b) => SortCompare(a, b, sort[0]) * (desc ? -1 : 1));
                sorted = sorted.OrderBy(d => d, comparer);
            }
            // Only plain field names and * are understood in fl here; Solr also accepts globs,
            // score and function values.
            string[] fields = One(query, "fl", "*").Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var page = new JArray(sorted.Skip(start).Take(rows).Select(d => fields.Contains("*") ? d : new JObject(d.Properties().Where(p => fields.Contains(p.Name)))));

            // The answer is JSON whatever wt asks for, while Solr can also write XML and other
            // formats.
            var answer = new JObject
            {
                ["responseHeader"] = Header(0, query),
                ["response"] = new JObject { ["numFound"] = found.Count, ["start"] = start, ["docs"] = page }
            };
            string facet = One(query, "facet", "").ToLowerInvariant();
            if (facet == "true" || facet == "on")
            {
                var facetFields = new JObject();
                foreach (string spec in All(query, "facet.field"))
                {
                    string field = LocalField(spec);
                    var excluded = LocalExcluded(spec);
                    facetFields[field] = Counts(docs, excluded.Count == 0 ? found : matching(excluded), field, query);
                }
                var counts = new JObject { ["facet_queries"] = new JObject(), ["facet_fields"] = facetFields, ["facet_ranges"] = new JObject(), ["facet_intervals"] = new JObject(), ["facet_heatmaps"] = new JObject() };
                var pivots = All(query, "facet.pivot");
                if (pivots.Count > 0)
                {
                    var pivot = new JObject();
                    // Pivots here always count over the filtered results, ignoring {!ex=…}
                    // exclusions and facet.limit, both of which Solr applies to pivot facets.
                    foreach (string spec in pivots) pivot[LocalField(spec)] = Pivot(found, LocalField(spec).Split(','), Math.Max(0, Number(query, "facet.pivot.mincount", 1)));
                    counts["facet_pivot"] = pivot;
                }
                answer["facet_counts"] = counts;
            }
            return answer;
        }

        static int SortCompare(JObject a, JObject b, string field)
        {
            string x = Term.Values(a[field]).FirstOrDefault(), y = Term.Values(b[field]).FirstOrDefault();
            if (x == null || y == null) return x == null ? (y == null ? 0 : 1) : -1;
            return Term.Compare(x, y);
        }

        static string LocalField(string spec) { return System.Text.RegularExpressions.Regex.Replace(spec, @"^\s*\{![^}]*\}", "").Trim(); }

        static List<string> LocalExcluded(string spec)
        {
            var m = System.Text.RegularExpressions.Regex.Match(spec, @"^\s*\{![^}]*\bex=([^\s}]+)");
            return m.Success ? m.Groups[1].Value.Split(',').ToList() : new List<string>();
        }

        /// <summary>["value", count, …] of a field over the documents, the index's other values with 0.</summary>
        static JArray Counts(List<JObject> docs, List<JObject> found, string field, List<KeyValuePair<string, string>> query)
        {
            var counts = new Dictionary<string, int>();
            foreach (JObject d in docs) foreach (string v in Term.Values(d[field])) if (!counts.ContainsKey(v)) counts[v] = 0;
            foreach (JObject d in found) foreach (string v in Term.Values(d[field]).Distinct()) counts[v]++;
            int mincount = Number(query, "facet.mincount", 0), limit = Number(query, "facet.limit", 100);
            bool byCount = One(query, "facet.sort", limit > 0 ? "count" : "index").ToLowerInvariant() != "index";
            var ordered = counts.Where(c => c.Value >= mincount).OrderBy(c => byCount ? -c.Value : 0).ThenBy(c => c.Key, StringComparer.Ordinal);
            var list = new JArray();
            foreach (var c in limit < 0 ? ordered : ordered.Take(limit)) { list.Add(c.Key); list.Add(c.Value); }
            return list;
        }

        static JArray Pivot(List<JObject> found, string[] fields, int mincount)
        {
            var list = new JArray();
            foreach (var group in found.SelectMany(d => Term.Values(d[fields[0]]).Distinct().Select(v => new { v, d })).GroupBy(x => x.v).OrderByDescending(g => g.Count()).ThenBy(g => g.Key, StringComparer.Ordinal))
            {
                if (group.Count() < mincount) continue;
                var item = new JObject { ["field"] = fields[0], ["value"] = group.Key, ["count"] = group.Count() };
                if (fields.Length > 1) item["pivot"] = Pivot(group.Select(x => x.d).ToList(), fields.Skip(1).ToArray(), mincount);
                list.Add(item);
            }
            return list;
        }
        #endregion select

        /// <summary>The responseHeader; the request's parameters are echoed as Solr does (a repeated one as a list).</summary>
        static JObject Header(int status, List<KeyValuePair<string, string>> query)
        {
            // QTime is fixed at 0 here, whereas Solr reports how many milliseconds the request
            // took.
            var header = new JObject { ["status"] = status, ["QTime"] = 0 };
            if (query != null)
            {
                var echo = new JObject();
                foreach (var group in query.GroupBy(p => p.Key)) echo[group.Key] = group.Count() == 1 ? (JToken)group.First().Value : new JArray(group.Select(p => p.Value));
                header["params"] = echo;
            }
            return header;
        }

        static JObject Error(int code, string message)
        {
            return new JObject { ["responseHeader"] = Header(code, null), ["error"] = new JObject { ["msg"] = message, ["code"] = code } };
        }

        static void Answer(HttpListenerContext context, int status, JObject json)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(json.ToString(Formatting.None));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json;charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.OutputStream.Close();
        }
    }
}
