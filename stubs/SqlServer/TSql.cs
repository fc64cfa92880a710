// Part of the SQL Server stand-in (a stand-in for Microsoft SQL Server that runs T-SQL on SQLite), not product code.
// Tokenizer, T-SQL -> SQLite rewriting and statement splitting. Rewrites never touch text inside string literals.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    internal enum TK { Space, Comment, Word, Str, Num, Var, Sym }

    internal sealed class Tok
    {
        public TK Kind;
        public string Text;      // output text (rewrites change it)
        public readonly string Low; // original text, lower case (structure checks use this)
        public readonly int Pos, End;
        public bool Gone;        // removed by a rewrite
        public Tok(TK kind, string text, int pos, int end) { Kind = kind; Text = text; Low = text.ToLowerInvariant(); Pos = pos; End = end; }
        public bool Trivia { get { return Gone || Kind == TK.Space || Kind == TK.Comment; } }
    }

    internal static class TSql
    {
        static readonly HashSet<string> Hints = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "nolock", "readuncommitted", "readcommitted", "readcommittedlock", "rowlock", "updlock", "holdlock", "tablock",
            "tablockx", "paglock", "xlock", "readpast", "nowait", "serializable", "repeatableread", "forceseek", "noexpand" };
        static readonly HashSet<string> DateTypes = new HashSet<string> { "datetime", "datetime2", "smalldatetime", "date", "time", "datetimeoffset" };
        static readonly Regex UsDate = new Regex(@"^(\d{1,2})/(\d{1,2})/(\d{4})(?: (\d{1,2}):(\d{2})(?::(\d{2}))?(?:\.\d+)? ?([AaPp][Mm])?)?$");

        public static List<Tok> Tokenize(string s)
        {
            var list = new List<Tok>();
            int i = 0, n = s.Length;
            while (i < n)
            {
                char c = s[i];
                int st = i;
                TK k;
                if (char.IsWhiteSpace(c)) { while (i < n && char.IsWhiteSpace(s[i])) i++; k = TK.Space; }
                else if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; k = TK.Comment; }
                else if (c == '/' && i + 1 < n && s[i + 1] == '*') { int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal); i = e < 0 ? n : e + 2; k = TK.Comment; }
                else if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\''))
                {
                    if (c != '\'') { i++; st = i; } // N'..' -> '..'
                    i = SkipQuoted(s, i, '\''); k = TK.Str;
                }
                else if (c == '"') { i = SkipQuoted(s, i, '"'); k = TK.Word; }
                else if (c == '[') { int e = s.IndexOf(']', i + 1); i = e < 0 ? n : e + 1; k = TK.Word; }
                else if (c == '@') { i++; while (i < n && (IsWordChar(s[i]) || s[i] == '@')) i++; k = TK.Var; }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1]))) { i = NumEnd(s, i); k = TK.Num; }
                else if (char.IsLetter(c) || c == '_' || c == '#') { while (i < n && IsWordChar(s[i])) i++; k = TK.Word; }
                else { i++; k = TK.Sym; }
                list.Add(new Tok(k, s.Substring(st, i - st), st, i));
                if (k == TK.Num && i < n && IsWordChar(s[i])) list.Add(new Tok(TK.Space, " ", i, i)); // "1where": T-SQL ends the number there
            }
            return list;
        }

        /// <summary>The end of a number: digits and '.', an exponent (1e5, 2E-3) or hex (0x1F); a letter after it starts a word.</summary>
        static int NumEnd(string s, int i)
        {
            int n = s.Length;
            if (s[i] == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X')) { i += 2; while (i < n && Uri.IsHexDigit(s[i])) i++; return i; }
            while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
            if (i + 1 < n && (s[i] == 'e' || s[i] == 'E') && (char.IsDigit(s[i + 1]) || ((s[i + 1] == '+' || s[i + 1] == '-') && i + 2 < n && char.IsDigit(s[i + 2]))))
            {
                i += 2;
                while (i < n && char.IsDigit(s[i])) i++;
            }
            return i;
        }

        static bool IsWordChar(char c) { return char.IsLetterOrDigit(c) || c == '_' || c == '$' || c == '#'; }

        static int SkipQuoted(string s, int i, char q)
        {
            for (i++; i < s.Length; i++)
                if (s[i] == q) { if (i + 1 < s.Length && s[i + 1] == q) i++; else return i + 1; }
            return s.Length;
        }

        internal static int Next(List<Tok> t, int i) { for (i++; i >= 0 && i < t.Count; i++) if (!t[i].Trivia) return i; return -1; }
        internal static int Prev(List<Tok> t, int i) { for (i--; i >= 0; i--) if (!t[i].Trivia) return i; return -1; }
        internal static int First(List<Tok> t) { return Next(t, -1); }
        /// <summary>True when the text holds nothing but whitespace, comments and ';'.</summary>
        internal static bool IsBlank(string sql) { foreach (var k in Tokenize(sql)) if (!k.Trivia && !(k.Kind == TK.Sym && k.Text == ";")) return false; return true; }
        internal static bool Sym(List<Tok> t, int i, char c) { return i >= 0 && i < t.Count && t[i].Kind == TK.Sym && !t[i].Gone && t[i].Low[0] == c; }
        internal static bool Word(List<Tok> t, int i, string w) { return i >= 0 && i < t.Count && t[i].Kind == TK.Word && t[i].Low == w; }
        internal static string Unbracket(string w) { return w.Length > 1 && (w[0] == '[' || w[0] == '"') ? w.Substring(1, w.Length - 2) : w; }
        internal static string Unquote(string lit) { return lit.Substring(1, Math.Max(0, lit.Length - 2)).Replace("''", "'"); }

        internal static int MatchClose(List<Tok> t, int open)
        {
            int depth = 0;
            for (int i = open; i < t.Count; i++)
            {
                if (Sym(t, i, '(')) depth++;
                else if (Sym(t, i, ')') && --depth == 0) return i;
            }
            return -1;
        }

        static void Blank(List<Tok> t, int a, int b) { for (int i = a; i <= b; i++) { t[i].Gone = true; t[i].Text = ""; } }

        static string Join(List<Tok> t, int a, int b)
        {
            var sb = new StringBuilder();
            for (int i = a; i <= b; i++) if (!t[i].Gone) sb.Append(t[i].Kind == TK.Space ? " " : t[i].Text);
            return sb.ToString().Trim();
        }

        static string Render(List<Tok> t)
        {
            var sb = new StringBuilder();
            foreach (var k in t) sb.Append(k.Text);
            return sb.ToString();
        }

        /// <summary>Rewrites a T-SQL text into SQLite SQL; columns gives a table's columns (for the columns of a join's on).</summary>
        public static string Translate(string sql, Func<string, ICollection<string>> columns = null)
        {
            var t = Tokenize(sql ?? "");
            for (int i = 0; i < t.Count; i++)
            {
                var k = t[i];
                if (k.Trivia) continue;
                // Every literal in month/day/year form becomes ISO text, even one stored in a text
                // column, where SQL Server keeps the text as written. The month always comes first
                // here, whatever SET DATEFORMAT says in SQL Server.
                if (k.Kind == TK.Str) { k.Text = DateLiteral(k.Text); continue; }
                if (k.Kind == TK.Sym && k.Text == "+") // '+' beside a string literal concatenates (a chain of non-literals is left to SQLite)
                {
                    int l = Prev(t, i), r = Next(t, i);
                    // A chain with no literal, such as col1 + col2 on two text columns, reaches
                    // SQLite as arithmetic and gives a number, where SQL Server concatenates the
                    // strings.
                    if ((l >= 0 && t[l].Kind == TK.Str) || (r >= 0 && t[r].Kind == TK.Str)) { k.Text = "||"; Concat(t, i, -1); Concat(t, i, 1); }
                    continue;
                }
                if (k.Kind == TK.Var)
                {
                    // changes() counts only the rows of the last insert, update or delete, where
                    // @@rowcount also counts the rows a select returned.
                    if (k.Low == "@@identity") k.Text = "last_insert_rowid()";
                    else if (k.Low == "@@rowcount") k.Text = "changes()";
                    continue;
                }
                if (k.Kind != TK.Word) continue;
                int j = Next(t, i);
                bool call = Sym(t, j, '(');
                if (Unbracket(k.Low) == "dbo" && Sym(t, i + 1, '.'))
                {   // [db.]dbo.name -> name
                    Blank(t, i, i + 1);
                    if (i >= 2 && Sym(t, i - 1, '.') && t[i - 2].Kind == TK.Word) Blank(t, i - 2, i - 1);
                    continue;
                }
                if (Sym(t, i + 1, '.') && Sym(t, i + 2, '.') && i + 3 < t.Count && t[i + 3].Kind == TK.Word) { Blank(t, i, i + 2); continue; } // db..name
                switch (k.Low)
                {
                    case "with": // table hints: with (nolock[, ...])
                        if (call)
                        {
                            int c = MatchClose(t, j);
                            // With the hints dropped, nolock does not read other connections'
                            // uncommitted rows here, as it can in SQL Server.
                            if (c > 0 && IsHintList(t, j, c)) Blank(t, i, c);
                        }
                        break;
                    case "isnull": if (call) k.Text = "ifnull"; break;
                    case "left": case "right": case "round": if (call) k.Text = "tsql_" + k.Low; break;
                    // last_insert_rowid gives 0 when the connection has inserted nothing, where
                    // scope_identity() gives null.
                    case "scope_identity": if (call && Sym(t, Next(t, j), ')')) k.Text = "last_insert_rowid"; break;
                    case "dateadd": case "datediff": case "datepart": case "datename":
                        if (call)
                        {
                            int p = Next(t, j);
                            if (p > 0 && t[p].Kind == TK.Word && Sym(t, Next(t, p), ',')) t[p].Text = "'" + t[p].Low + "'";
                        }
                        break;
                    case "convert": // convert(type, expr[, style]) -> tsql_convert('type', expr[, style])
                        if (call)
                        {
                            int c = TopLevel(t, j, ',');
                            if (c > Next(t, j))
                            {
                                string type = Join(t, j + 1, c - 1);
                                Blank(t, j + 1, c - 1);
                                k.Text = "tsql_convert";
                                t[j].Text = "('" + type.ToLowerInvariant() + "'";
                            }
                        }
                        break;
                    case "cast": // cast(x as datetime) -> tsql_convert('datetime', x); other casts are left to SQLite
                        if (call)
                        {
                            int c = MatchClose(t, j), a = -1, depth = 0;
                            for (int x = j + 1; x < c; x++)
                            {
                                if (Sym(t, x, '(')) depth++; else if (Sym(t, x, ')')) depth--;
                                else if (depth == 0 && Word(t, x, "as")) a = x;
                            }
                            if (a < 0) break;
                            string type = Join(t, a + 1, c - 1).ToLowerInvariant();
                            int paren = type.IndexOf('(');
                            // A cast to varchar(n) therefore keeps the whole text, since SQLite
                            // applies no length, where SQL Server cuts it to n characters.
                            if (!DateTypes.Contains((paren < 0 ? type : type.Substring(0, paren)).Trim())) break;
                            Blank(t, a, c - 1);
                            k.Text = "tsql_convert";
                            t[j].Text = "('" + type + "', ";
                        }
                        break;
                    // Other sizes are kept, but SQLite stores text longer than the size, where SQL
                    // Server rejects it with a truncation error.
                    case "varchar": case "nvarchar": case "varbinary": // (max) is not a SQLite type size
                        if (call && Word(t, Next(t, j), "max") && Sym(t, Next(t, Next(t, j)), ')')) Blank(t, j, Next(t, Next(t, j)));
                        break;
                    case "identity": // int identity(1,1) -> integer (a rowid alias when it is the primary key)
                        {
                            int p = Prev(t, i);
                            if (p >= 0 && (t[p].Low == "int" || t[p].Low == "bigint" || t[p].Low == "smallint"))
                            {
                                t[p].Text = "integer";
                                // The seed and increment are dropped, so identity(100,5) numbers
                                // rows 1, 2, 3 as a rowid does. If the column is not the primary
                                // key it gets null instead of a number.
                                Blank(t, i, call ? MatchClose(t, j) : i);
                            }
                        }
                        break;
                    case "default": // default getdate() -> default (getdate())
                        if (j > 0 && t[j].Kind == TK.Word && Sym(t, Next(t, j), '('))
                        {
                            int c = MatchClose(t, Next(t, j));
                            if (c > 0) { t[j].Text = "(" + t[j].Text; t[c].Text += ")"; }
                        }
                        break;
                    case "offset": // offset n rows fetch next m rows only -> limit m offset n
                        {
                            int n = Next(t, i), rows = Next(t, n), fetch = Next(t, rows), next = Next(t, fetch), m = Next(t, next), rows2 = Next(t, m), only = Next(t, rows2);
                            // Only literal numbers are rewritten, so offset @skip rows fetch next
                            // @take rows only reaches SQLite unchanged.
                            if (n > 0 && t[n].Kind == TK.Num && Word(t, fetch, "fetch") && m > 0 && t[m].Kind == TK.Num && Word(t, only, "only"))
                            {
                                k.Text = "limit " + t[m].Text + " offset " + t[n].Text;
                                Blank(t, n, only);
                            }
                        }
                        break;
                    case "set": // set nocount on, set ansi_nulls off, ...
                        // Each set option statement is removed, so set ansi_nulls off or set
                        // xact_abort on has no effect here.
                        if (j > 0 && t[j].Kind == TK.Word && (Word(t, Next(t, j), "on") || Word(t, Next(t, j), "off"))) Blank(t, i, Next(t, j));
                        else if (Word(t, Prev(t, Prev(t, i)), "update")) // update t set t.c = … -> update t set c = …
                        {
                            int depth = 0;
                            for (int x = j; x > 0; x = Next(t, x))
                            {
                                if (Sym(t, x, '(')) depth++;
                                else if (Sym(t, x, ')')) depth--;
                                else if (depth == 0 && (Word(t, x, "where") || Word(t, x, "from") || Sym(t, x, ';'))) break;
                                else if (depth == 0 && t[x].Kind == TK.Word && Sym(t, x + 1, '.') && (Prev(t, x) == i || Sym(t, Prev(t, x), ',')) && Sym(t, Next(t, x + 2), '=')) Blank(t, x, x + 1);
                            }
                        }
                        break;
                }
            }
            // select [distinct] top n ... -> select [distinct] ... limit n (at the end of that select's scope)
            for (int i = 0; i < t.Count; i++)
            {
                if (t[i].Trivia || !Word(t, i, "top")) continue;
                int p = Prev(t, i);
                // Only a top after select, distinct or all is rewritten; update top (n) and delete
                // top (n) reach SQLite unchanged.
                if (!(Word(t, p, "select") || Word(t, p, "distinct") || Word(t, p, "all"))) continue;
                int j = Next(t, i), last;
                string n;
                if (Sym(t, j, '(')) { last = MatchClose(t, j); if (last < 0) continue; n = Join(t, j + 1, last - 1); }
                else if (j > 0 && (t[j].Kind == TK.Num || t[j].Kind == TK.Var)) { last = j; n = t[j].Text; }
                else continue;
                Blank(t, i, last);
                int e = t.Count, depth = 0;
                for (int x = last + 1; x < t.Count; x++)
                {
                    if (Sym(t, x, '(')) depth++;
                    else if (Sym(t, x, ')')) { if (depth == 0) { e = x; break; } depth--; }
                    else if (Sym(t, x, ';') && depth == 0) { e = x; break; }
                }
                int target = Prev(t, e);
                t[target].Text += " limit " + n;
            }
            DerivedColumns(t);
            Apply(t);
            if (columns != null) QualifyOn(t, columns);
            NoCase(t);
            DeleteFrom(t);
            return Render(t);
        }

        /// <summary>delete table … -> delete from table … (T-SQL's from is optional)</summary>
        static void DeleteFrom(List<Tok> t)
        {
            for (int i = 0; i < t.Count; i++)
                if (Word(t, i, "delete") && !t[i].Gone && (Prev(t, i) < 0 || Sym(t, Prev(t, i), ';') || Word(t, Prev(t, i), "begin")) && Next(t, i) > 0 && t[Next(t, i)].Kind == TK.Word && !Word(t, Next(t, i), "from")) t[i].Text += " from";
        }

        static readonly HashSet<string> JoinWords = new HashSet<string> { "inner", "left", "right", "full", "outer", "cross", "join" };
        static readonly HashSet<string> OnEnd = new HashSet<string>(JoinWords) { "where", "group", "order", "having", "union", "on", "limit" };

        /// <summary>
        /// An unqualified column in a join's on names a column of the tables joined so far (SQL Server's scope); SQLite
        /// looks in all the tables of the from, so a column that a later table also has is qualified here.
        /// </summary>
        static void QualifyOn(List<Tok> t, Func<string, ICollection<string>> columns)
        {
            for (int on = 0; on < t.Count; on++)
            {
                if (!Word(t, on, "on") || t[on].Gone) continue;
                int from = -1;
                for (int x = Prev(t, on); x >= 0 && from < 0; x = Prev(t, x))
                {
                    if (Sym(t, x, ')')) { int depth = 0; for (; x >= 0; x--) { if (Sym(t, x, ')')) depth++; else if (Sym(t, x, '(') && --depth == 0) break; } }
                    else if (Sym(t, x, '(') || x < 0) break;
                    else if (Word(t, x, "from")) from = x;
                }
                if (from < 0) continue;
                var scope = new List<KeyValuePair<string, ICollection<string>>>();
                var all = new List<ICollection<string>>();
                int end = t.Count;
                for (int x = Next(t, from), depth = 0; x > 0; x = Next(t, x))
                {
                    if (Sym(t, x, '(')) { if (Word(t, Next(t, x), "select")) { x = MatchClose(t, x); if (x < 0) break; continue; } depth++; continue; }
                    if (Sym(t, x, ')')) { if (depth-- == 0) { end = x; break; } continue; }
                    if (depth > 0) continue;
                    if (Sym(t, x, ';') || (t[x].Kind == TK.Word && x > on && (t[x].Low == "where" || t[x].Low == "group" || t[x].Low == "order" || t[x].Low == "union"))) { end = x; break; }
                    bool table = x == Next(t, from) || Word(t, Prev(t, x), "join") || Sym(t, Prev(t, x), ',');
                    if (!table || t[x].Kind != TK.Word) continue;
                    int a = Next(t, x);
                    if (Word(t, a, "as")) a = Next(t, a);
                    string alias = a > 0 && t[a].Kind == TK.Word && !NotAlias.Contains(t[a].Low) && !OnEnd.Contains(t[a].Low) ? t[a].Text : Unbracket(t[x].Text);
                    ICollection<string> cols = columns(Unbracket(t[x].Text));
                    all.Add(cols);
                    if (x < on) scope.Add(new KeyValuePair<string, ICollection<string>>(alias, cols));
                }
                for (int x = Next(t, on), depth = 0; x > 0 && x < end; x = Next(t, x))
                {
                    if (Sym(t, x, '(')) { if (Word(t, Next(t, x), "select")) x = MatchClose(t, x); else depth++; if (x < 0) break; continue; }
                    if (Sym(t, x, ')')) { depth--; continue; }
                    if (depth == 0 && t[x].Kind == TK.Word && OnEnd.Contains(t[x].Low)) break;
                    if (t[x].Kind != TK.Word || Sym(t, Next(t, x), '(') || Sym(t, Next(t, x), '.') || Sym(t, Prev(t, x), '.')) continue;
                    string name = Unbracket(t[x].Low);
                    var owners = scope.Where(s => s.Value.Contains(name)).ToList();
                    if (owners.Count == 1 && all.Count(c => c.Contains(name)) > 1) t[x].Text = owners[0].Key + "." + t[x].Text;
                }
            }
        }

        static readonly HashSet<string> TextTypes = new HashSet<string> { "char", "nchar", "varchar", "nvarchar", "text", "ntext" };

        /// <summary>
        /// create table: text columns compare as SQL Server's default collation does, ignoring case; a bit column takes
        /// 'True' and 'False' as 1 and 0, as SQL Server converts them (triggers after insert and update).
        /// </summary>
        static void NoCase(List<Tok> t)
        {
            int c = First(t);
            // Only a statement that begins with create table is handled. Columns added later by
            // alter table get neither nocase nor the bit triggers, so they compare
            // case-sensitively, unlike SQL Server's default collation.
            if (!Word(t, c, "create") || !Word(t, Next(t, c), "table")) return;
            int name = Next(t, Next(t, c));
            for (int i = name; i > 0; i = Next(t, i))
            {
                // Only the text 'true' and 'false' are mapped. A number such as 5 stays 5, where
                // SQL Server stores any non-zero value in a bit as 1.
                if (Word(t, i, "bit") && Prev(t, i) > name && t[Prev(t, i)].Kind == TK.Word && (Sym(t, Prev(t, Prev(t, i)), '(') || Sym(t, Prev(t, Prev(t, i)), ',')))
                {
                    string table = t[name].Text, column = t[Prev(t, i)].Text, set = "begin update " + table + " set " + column + " = case lower(new." + column + ") when 'true' then 1 when 'false' then 0 else new." + column + " end where rowid = new.rowid; end";
                    t[Prev(t, t.Count)].Text += "; create trigger \"__bit_" + table + "_" + column + "_i\" after insert on " + table + " when typeof(new." + column + ") = 'text' " + set +
                        "; create trigger \"__bit_" + table + "_" + column + "_u\" after update of " + column + " on " + table + " when typeof(new." + column + ") = 'text' " + set;
                }
                if (t[i].Kind != TK.Word || !TextTypes.Contains(t[i].Low) || Prev(t, i) < 0 || t[Prev(t, i)].Kind != TK.Word) continue;
                int last = Sym(t, Next(t, i), '(') ? MatchClose(t, Next(t, i)) : i;
                // SQLite's nocase folds only ASCII letters, so 'é' and 'É' differ here but match
                // under SQL Server's default case-insensitive collation.
                if (last > 0) t[last].Text += " collate nocase";
            }
        }

        /// <summary>(select …|values …) alias(a, b) -> (with alias(a, b) as (…) select * from alias) alias</summary>
        static void DerivedColumns(List<Tok> t)
        {
            for (int close = 0; close < t.Count; close++)
            {
                if (!Sym(t, close, ')')) continue;
                int alias = Next(t, close), open = Next(t, alias);
                if (alias < 0 || t[alias].Kind != TK.Word || NotAlias.Contains(t[alias].Low) || !Sym(t, open, '(')) continue;
                int end = MatchClose(t, open), start = -1;
                for (int x = close - 1, depth = 0; x >= 0 && start < 0; x--)
                {
                    if (Sym(t, x, ')')) depth++;
                    else if (Sym(t, x, '(') && depth-- == 0) start = x;
                }
                int first = Next(t, start);
                if (end < 0 || start < 0 || !(Word(t, first, "select") || Word(t, first, "values"))) continue;
                bool names = true;
                for (int x = Next(t, open); x > 0 && x < end && names; x = Next(t, x)) names = t[x].Kind == TK.Word || Sym(t, x, ',');
                if (!names) continue;
                string name = t[alias].Text + "(" + Join(t, open + 1, end - 1) + ")";
                Blank(t, open, end);
                t[start].Text = "(with " + name + " as (";
                t[close].Text = ") select * from " + t[alias].Text + ")";
            }
        }

        /// <summary>
        /// outer|cross apply (select … from … where cond) alias -> left join|join (select … from …) alias on cond: the
        /// applied query's where may name the outer query and the columns the applied query selects.
        /// </summary>
        static void Apply(List<Tok> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (!(Word(t, i, "outer") || Word(t, i, "cross")) || !Word(t, Next(t, i), "apply")) continue;
                int open = Next(t, Next(t, i)), close = Sym(t, open, '(') ? MatchClose(t, open) : -1, alias = Next(t, close), where = -1;
                if (close < 0 || alias < 0 || t[alias].Kind != TK.Word) continue;
                for (int x = open + 1, depth = 0; x < close; x++)
                {
                    if (Sym(t, x, '(')) depth++;
                    else if (Sym(t, x, ')')) depth--;
                    else if (depth == 0 && t[x].Kind == TK.Word && !t[x].Gone)
                    {
                        if (t[x].Low == "where") where = x;
                        else if (where > 0 && (t[x].Low == "group" || t[x].Low == "order" || t[x].Low == "union")) where = -2;
                    }
                }
                // An apply with no where, or with group by, order by or union after its where,
                // stays apply, which SQLite does not parse.
                if (where < 0) continue;
                string cond = Join(t, where + 1, close - 1);
                Blank(t, where, close - 1);
                t[i].Text = t[i].Low == "outer" ? "left" : "";
                t[Next(t, i)].Text = "join";
                t[alias].Text += " on " + cond;
            }
        }

        static readonly HashSet<string> ExprEnd = new HashSet<string> { "select", "from", "where", "as", "and", "or", "then", "else", "when", "end", "order", "group", "having", "union", "on", "join", "is", "like", "in", "between", "asc", "desc", "into", "values", "set" };
        static readonly HashSet<string> NotAlias = new HashSet<string>(ExprEnd) { "not", "exists", "over", "case", "by", "limit", "offset" };

        /// <summary>The other '+' of the expression that a concatenating '+' is in (same parenthesis level) concatenate too.</summary>
        static void Concat(List<Tok> t, int i, int step)
        {
            int depth = 0;
            for (int x = i + step; x >= 0 && x < t.Count; x += step)
            {
                if (t[x].Trivia) continue;
                if (Sym(t, x, step > 0 ? '(' : ')')) depth++;
                else if (Sym(t, x, step > 0 ? ')' : '(')) { if (--depth < 0) return; }
                else if (depth == 0 && (Sym(t, x, ',') || Sym(t, x, ';') || (t[x].Kind == TK.Word && ExprEnd.Contains(t[x].Low)))) return;
                else if (depth == 0 && t[x].Kind == TK.Sym && t[x].Text == "+") t[x].Text = "||";
            }
        }

        static int TopLevel(List<Tok> t, int open, char c)
        {
            int depth = 0;
            for (int i = open; i < t.Count; i++)
            {
                if (Sym(t, i, '(')) depth++;
                else if (Sym(t, i, ')')) { if (--depth == 0) return -1; }
                else if (depth == 1 && Sym(t, i, c)) return i;
            }
            return -1;
        }

        static bool IsHintList(List<Tok> t, int open, int close)
        {
            bool wantWord = true;
            for (int i = Next(t, open); i >= 0 && i < close; i = Next(t, i))
            {
                if (wantWord ? !(t[i].Kind == TK.Word && Hints.Contains(t[i].Low)) : !Sym(t, i, ',')) return false;
                wantWord = !wantWord;
            }
            return !wantWord;
        }

        /// <summary>'12/14/2026 6:23:00 AM' (a whole literal in .NET's en-US/invariant print form) -> '2026-12-14 06:23:00'.</summary>
        internal static string DateLiteral(string lit)
        {
            if (lit.Length < 10 || lit.Length > 30) return lit;
            var m = UsDate.Match(lit.Substring(1, lit.Length - 2));
            if (!m.Success) return lit;
            int h = m.Groups[4].Success ? int.Parse(m.Groups[4].Value) : 0;
            string ampm = m.Groups[7].Value.ToUpperInvariant();
            if (ampm == "PM" && h < 12) h += 12; else if (ampm == "AM" && h == 12) h = 0;
            // A date that does not exist, such as '2/30/2026', stays as written here, where SQL
            // Server fails when converting it to a date.
            try
            {
                var d = new DateTime(int.Parse(m.Groups[3].Value), int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value), h,
                    m.Groups[5].Success ? int.Parse(m.Groups[5].Value) : 0, m.Groups[6].Success ? int.Parse(m.Groups[6].Value) : 0);
                return "'" + d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
            }
            catch (ArgumentOutOfRangeException) { return lit; }
        }

        /// <summary>create [or alter] proc|procedure, alter proc|procedure: returns the index of the name token, or -1.</summary>
        internal static int CreateProcName(List<Tok> t, out bool drop)
        {
            int a = First(t);
            drop = Word(t, a, "drop");
            if (Word(t, a, "create")) { a = Next(t, a); if (Word(t, a, "or")) a = Next(t, Next(t, a)); }
            else if (Word(t, a, "alter") || drop) a = Next(t, a);
            else return -1;
            if (!(Word(t, a, "proc") || Word(t, a, "procedure"))) return -1;
            a = Next(t, a);
            if (drop && Word(t, a, "if") && Word(t, Next(t, a), "exists")) a = Next(t, Next(t, a));
            return a >= 0 && t[a].Kind == TK.Word ? a : -1;
        }

        /// <summary>Reads a possibly qualified name (db.schema.name, db..name) starting at i; returns the last part.</summary>
        internal static string ReadName(List<Tok> t, ref int i)
        {
            string name = Unbracket(t[i].Text);
            while (Sym(t, Next(t, i), '.'))
            {
                int j = Next(t, i);
                while (Sym(t, Next(t, j), '.')) j = Next(t, j);
                j = Next(t, j);
                if (j < 0 || t[j].Kind != TK.Word) break;
                i = j;
                name = Unbracket(t[i].Text);
            }
            return name;
        }

        /// <summary>Splits a batch into statements on ';' outside strings; a create procedure/trigger with begin..end stays whole.</summary>
        public static List<string> SplitStatements(string sql)
        {
            var t = Tokenize(sql ?? "");
            var res = new List<string>();
            int i = 0;
            while (true)
            {
                int f = Next(t, i - 1);
                if (f < 0) break;
                if (Sym(t, f, ';')) { i = f + 1; continue; }
                int e = StatementEnd(t, f);
                int endPos = e < t.Count ? t[e].Pos : sql.Length;
                string stmt = sql.Substring(t[f].Pos, endPos - t[f].Pos).Trim();
                if (stmt.Length > 0) res.Add(stmt);
                i = e + 1;
            }
            return res;
        }

        static int StatementEnd(List<Tok> t, int f)
        {
            int s = f;
            if (Word(t, s, "create")) { s = Next(t, s); if (Word(t, s, "or")) s = Next(t, Next(t, s)); }
            else if (Word(t, s, "alter")) s = Next(t, s);
            bool proc = s != f && (Word(t, s, "proc") || Word(t, s, "procedure"));
            bool trig = s != f && (Word(t, s, "trigger") || (Word(t, s, "temp") && Word(t, Next(t, s), "trigger")));
            bool sawAs = false;
            int depth = 0, block = 0;
            for (int k = f; k < t.Count; k++)
            {
                if (t[k].Trivia) continue;
                if (Sym(t, k, '(')) depth++;
                else if (Sym(t, k, ')')) depth--;
                else if (Sym(t, k, ';') && block == 0) return k;
                else if (proc && !sawAs && depth == 0 && Word(t, k, "as"))
                {
                    sawAs = true;
                    if (!Word(t, Next(t, k), "begin")) return t.Count; // body without begin..end runs to the end of the batch
                }
                else if ((trig || (proc && sawAs)) && t[k].Kind == TK.Word)
                {
                    // A procedure ends at the end that closes its first begin, and later
                    // statements in the batch run on their own; in SQL Server the body runs to the
                    // end of the batch.
                    if (t[k].Low == "begin" && !Word(t, Next(t, k), "tran") && !Word(t, Next(t, k), "transaction")) block++;
                    else if (t[k].Low == "case" && block > 0) block++;
                    else if (t[k].Low == "end" && block > 0 && --block == 0) return k + 1;
                }
            }
            return t.Count;
        }
    }
}
