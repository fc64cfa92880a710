// Part of the Solr stand-in (a stand-in for Apache Solr, which can't be had here), not product code.
// The query syntax of q and fq: field:value terms (value with * and ? wildcards, "a phrase" or [a TO b]), bare terms
// (any field), * and *:* (every document), ( ), AND/&&/&, OR/||/|, NOT/!/-, + and a leading {!tag=…} local
// parameter. Operators are read in any case; a missing operand (as in "(a and b and )") is left out.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace SolrStandIn
{
    internal abstract class Query
    {
        public abstract bool Matches(JObject doc);

        /// <summary>The query of a q or fq value; defaultAnd: q.op=AND.</summary>
        public static Query Parse(string text, bool defaultAnd)
        {
            text = Regex.Replace(text ?? "", @"^\s*\{![^}]*\}", "");
            var parser = new Parser { Tokens = Tokenize(text), DefaultAnd = defaultAnd };
            return parser.Or() ?? new All();
        }

        /// <summary>The tag of a leading {!tag=name} ("" for none).</summary>
        public static string Tag(string text)
        {
            Match m = Regex.Match(text ?? "", @"^\s*\{![^}]*\btag=([^\s}]+)");
            return m.Success ? m.Groups[1].Value : "";
        }

        static List<string> Tokenize(string s)
        {
            var list = new List<string>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '(' || c == ')') { list.Add(c.ToString()); i++; continue; }
                if ((c == '&' || c == '|') && i + 1 < s.Length && s[i + 1] == c) { list.Add(c == '&' ? "AND" : "OR"); i += 2; continue; }
                if (c == '&' || c == '|' || c == '!') { list.Add(c == '&' ? "AND" : c == '|' ? "OR" : "NOT"); i++; continue; }
                var sb = new StringBuilder();
                while (i < s.Length && !char.IsWhiteSpace(s[i]) && s[i] != '(' && s[i] != ')')
                {
                    if (s[i] == '\\' && i + 1 < s.Length) { sb.Append(s[i]).Append(s[i + 1]); i += 2; continue; }
                    if (s[i] == '"')
                    {
                        int e = s.IndexOf('"', i + 1);
                        e = e < 0 ? s.Length - 1 : e;
                        sb.Append(s, i, e - i + 1); i = e + 1; continue;
                    }
                    if (s[i] == '[' || s[i] == '{')
                    {
                        int e = s.IndexOfAny(new[] { ']', '}' }, i + 1);
                        e = e < 0 ? s.Length - 1 : e;
                        sb.Append(s, i, e - i + 1); i = e + 1; continue;
                    }
                    sb.Append(s[i]); i++;
                }
                string word = sb.ToString();
                string upper = word.ToUpperInvariant();
                // Operator words are taken in any case here, while Solr's standard query parser
                // treats only upper-case AND, OR and NOT as operators and reads lower-case ones as
                // terms.
                list.Add(upper == "AND" || upper == "OR" || upper == "NOT" ? upper : word);
            }
            return list;
        }

        sealed class Parser
        {
            public List<string> Tokens;
            public bool DefaultAnd;
            int pos;

            string Peek { get { return pos < Tokens.Count ? Tokens[pos] : null; } }

            public Query Or()
            {
                Query left = And();
                while (Peek == "OR") { pos++; Query right = And(); left = left == null ? right : right == null ? left : new Bool(false, left, right); }
                return left;
            }

            Query And()
            {
                Query left = Unary();
                while (Peek != null && Peek != ")" && Peek != "OR")
                {
                    bool and = DefaultAnd;
                    if (Peek == "AND") { pos++; and = true; }
                    Query right = Unary();
                    // A missing operand is silently dropped, whereas Solr rejects such a query
                    // with a syntax error.
                    if (right == null) continue;
                    left = left == null ? right : new Bool(and, left, right);
                }
                return left;
            }

            Query Unary()
            {
                string t = Peek;
                if (t == null || t == ")") return null;
                if (t == "AND" || t == "OR") return null;
                pos++;
                if (t == "NOT") { Query q = Unary(); return q == null ? null : new Not(q); }
                if (t == "(") { Query q = Or(); if (Peek == ")") pos++; return q; }
                if (t.Length > 1 && t[0] == '-') return new Not(Term(t.Substring(1)));
                if (t.Length > 1 && t[0] == '+') t = t.Substring(1);
                return Term(t);
            }

            static Query Term(string t)
            {
                if (t == "*" || t == "*:*") return new All();
                int colon = -1;
                for (int i = 0; i < t.Length; i++) { if (t[i] == '\\') { i++; continue; } if (t[i] == ':') { colon = i; break; } if (t[i] == '"' || t[i] == '[') break; }
                string field = colon > 0 ? t.Substring(0, colon) : null;
                string value = colon > 0 ? t.Substring(colon + 1) : t;
                return new Term { Field = field, Value = value };
            }
        }
    }

    internal sealed class All : Query { public override bool Matches(JObject doc) { return true; } }

    internal sealed class Not : Query
    {
        readonly Query inner;
        public Not(Query q) { inner = q; }
        public override bool Matches(JObject doc) { return !inner.Matches(doc); }
    }

    internal sealed class Bool : Query
    {
        readonly bool and; readonly Query left, right;
        public Bool(bool and, Query left, Query right) { this.and = and; this.left = left; this.right = right; }
        public override bool Matches(JObject doc) { return and ? left.Matches(doc) && right.Matches(doc) : left.Matches(doc) || right.Matches(doc); }
    }

    internal sealed class Term : Query
    {
        public string Field, Value;

        public override bool Matches(JObject doc)
        {
            // A term with no field is tried against every field of the document, while Solr
            // searches only the default field (df) or the fields given to the parser.
            IEnumerable<string> values = Field == null
                ? doc.Properties().SelectMany(p => Values(p.Value))
                : Values(doc[Field]);
            if (Value == "*") return values.Any(v => v != "");
            return values.Any(Match);
        }

        public static IEnumerable<string> Values(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null) return new string[0];
            if (token is JArray) return token.Select(v => Text(v));
            return new[] { Text(token) };
        }

        public static string Text(JToken v)
        {
            return v.Type == JTokenType.Date ? ((DateTime)v).ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture) : v.ToString();
        }

        /// <summary>
        /// Matching ignores case and splits text into words at anything but letters, digits and
        /// underscores, whatever the field's type, where Solr applies each field's schema analysis.
        /// </summary>
        bool Match(string text)
        {
            string v = Regex.Replace(Value, @"\\(.)", "$1");
            // A phrase here matches any case-insensitive substring, even part of a word, unlike
            // Solr, which matches the phrase's tokens in sequence.
            if (v.Length > 1 && v[0] == '"') return text.IndexOf(v.Trim('"'), StringComparison.OrdinalIgnoreCase) >= 0;
            if (v.Length > 1 && (v[0] == '[' || v[0] == '{'))
            {
                string[] range = v.Substring(1, v.Length - 2).Split(new[] { " TO " }, StringSplitOptions.None);
                if (range.Length != 2) return false;
                int lo = range[0].Trim() == "*" ? 1 : Compare(text, range[0].Trim()), hi = range[1].Trim() == "*" ? -1 : Compare(text, range[1].Trim());
                return (v[0] == '[' ? lo >= 0 : lo > 0) && (v[v.Length - 1] == ']' ? hi <= 0 : hi < 0);
            }
            if (v.IndexOf('*') >= 0 || v.IndexOf('?') >= 0)
            {
                string pattern = "^" + Regex.Escape(v).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
                return Regex.IsMatch(text, pattern, RegexOptions.IgnoreCase) || Words(text).Any(w => Regex.IsMatch(w, pattern, RegexOptions.IgnoreCase));
            }
            return string.Equals(text, v, StringComparison.OrdinalIgnoreCase) || Words(text).Contains(v.ToLowerInvariant());
        }

        static IEnumerable<string> Words(string text)
        {
            return Regex.Split(text.ToLowerInvariant(), @"[^\p{L}\p{N}_]+").Where(w => w != "");
        }

        /// <summary>Numbers compare as numbers, anything else as text ignoring case.</summary>
        public static int Compare(string a, string b)
        {
            double x, y;
            if (double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out x) && double.TryParse(b, NumberStyles.Float, CultureInfo.InvariantCulture, out y)) return x.CompareTo(y);
            return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
