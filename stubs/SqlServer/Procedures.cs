// Part of the SQL Server stand-in (a stand-in for Microsoft SQL Server that runs T-SQL on SQLite), not product code.
// Stored procedures: "create procedure" text is kept in the table __procedures of the same SQLite file,
// and calls (exec name 'a', 1 / name 'a', 1 / CommandType.StoredProcedure) run its body with @parameters bound.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    internal static class Procedures
    {
        internal sealed class Proc { public string Name, Body; public string[] Params; }
        internal sealed class Arg { public string Name, ParamRef; public object Value; }
        internal sealed class Call { public string Name; public bool Exec; public List<Arg> Args = new List<Arg>(); }
        internal sealed class Result { public int RowsAffected; public List<DataTable> Tables = new List<DataTable>(); }

        static SqliteCommand Cmd(SqliteConnection c, SqliteTransaction tx, string sql, params object[] nameValues)
        {
            var cmd = new SqliteCommand(sql, c) { Transaction = tx };
            for (int i = 0; i + 1 < nameValues.Length; i += 2) cmd.Parameters.Add(new SqliteParameter((string)nameValues[i], nameValues[i + 1] ?? DBNull.Value));
            return cmd;
        }

        /// <summary>Stores create [or alter] procedure / alter procedure, deletes on drop procedure. False if the text is neither.</summary>
        internal static bool TryDefine(SqliteConnection c, SqliteTransaction tx, string sql)
        {
            var t = TSql.Tokenize(sql);
            bool drop;
            int k = TSql.CreateProcName(t, out drop);
            if (k < 0) return false;
            string name = TSql.ReadName(t, ref k);
            if (drop)
            {
                // Dropping a procedure that does not exist succeeds silently here, while SQL
                // Server raises an error unless DROP PROCEDURE IF EXISTS is used.
                if (TableExists(c, tx)) using (var cmd = Cmd(c, tx, "delete from __procedures where name = @n", "@n", name)) cmd.ExecuteNonQuery();
                return true;
            }
            var ps = new List<string>();
            int asAt = -1, depth = 0;
            for (k = TSql.Next(t, k); k >= 0; k = TSql.Next(t, k))
            {
                if (TSql.Sym(t, k, '(')) depth++;
                else if (TSql.Sym(t, k, ')')) depth--;
                else if (t[k].Kind == TK.Var) ps.Add(t[k].Text);
                else if (depth == 0 && TSql.Word(t, k, "as")) { asAt = k; break; }
            }
            if (asAt < 0) throw new InvalidOperationException("create procedure " + name + ": missing AS.");
            string body;
            int b = TSql.Next(t, asAt), last = TSql.Prev(t, t.Count);
            if (TSql.Sym(t, last, ';')) last = TSql.Prev(t, last);
            if (TSql.Word(t, b, "begin") && TSql.Word(t, last, "end") && last > b) body = sql.Substring(t[b].End, t[last].Pos - t[b].End);
            else body = sql.Substring(t[asAt].End);
            using (var cmd = Cmd(c, tx, "create table if not exists __procedures (name text primary key collate nocase, params text, body text)")) cmd.ExecuteNonQuery();
            // insert or replace overwrites an existing procedure even for a plain CREATE, where
            // SQL Server fails because the object already exists.
            using (var cmd = Cmd(c, tx, "insert or replace into __procedures (name, params, body) values (@n, @p, @b)", "@n", name, "@p", string.Join(",", ps), "@b", body.Trim()))
                cmd.ExecuteNonQuery();
            return true;
        }

        static bool TableExists(SqliteConnection c, SqliteTransaction tx)
        {
            using (var cmd = Cmd(c, tx, "select count(*) from sqlite_master where type = 'table' and name = '__procedures'"))
                return Convert.ToInt64(cmd.ExecuteScalar()) > 0;
        }

        internal static Proc Find(SqliteConnection c, SqliteTransaction tx, string name)
        {
            if (!TableExists(c, tx)) return null;
            using (var cmd = Cmd(c, tx, "select name, params, body from __procedures where name = @n", "@n", name))
            using (var r = cmd.ExecuteReader())
            {
                if (!r.Read()) return null;
                string ps = r.IsDBNull(1) ? "" : r.GetString(1);
                return new Proc { Name = r.GetString(0), Params = ps.Length == 0 ? new string[0] : ps.Split(','), Body = r.IsDBNull(2) ? "" : r.GetString(2) };
            }
        }

        /// <summary>
        /// Parses "[exec|execute] [schema.]name [arg[, arg...]]" where an arg is [@p =] 'text' | N'text' | number | null | @param.
        /// Returns null when the text is not of that form.
        /// </summary>
        internal static Call ParseCall(string text, bool storedProcedure)
        {
            var t = TSql.Tokenize(text);
            int k = TSql.First(t);
            if (k < 0) return null;
            var call = new Call();
            if (TSql.Word(t, k, "exec") || TSql.Word(t, k, "execute")) { call.Exec = true; k = TSql.Next(t, k); }
            if (k < 0 || t[k].Kind != TK.Word) return null;
            call.Name = TSql.ReadName(t, ref k);
            for (k = TSql.Next(t, k); k >= 0; )
            {
                if (TSql.Sym(t, k, ';') && TSql.Next(t, k) < 0) break;
                var arg = new Arg();
                if (t[k].Kind == TK.Var && TSql.Sym(t, TSql.Next(t, k), '=')) { arg.Name = t[k].Text; k = TSql.Next(t, TSql.Next(t, k)); if (k < 0) return null; }
                string sign = "";
                if ((TSql.Sym(t, k, '-') || TSql.Sym(t, k, '+')) && TSql.Next(t, k) >= 0 && t[TSql.Next(t, k)].Kind == TK.Num) { sign = t[k].Text; k = TSql.Next(t, k); }
                if (t[k].Kind == TK.Str) arg.Value = TSql.Unquote(TSql.DateLiteral(t[k].Text));
                else if (t[k].Kind == TK.Num)
                {
                    long l; double d;
                    if (long.TryParse(sign + t[k].Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) arg.Value = l;
                    else if (double.TryParse(sign + t[k].Text, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) arg.Value = d;
                    else return null;
                }
                else if (TSql.Word(t, k, "null")) arg.Value = DBNull.Value;
                else if (t[k].Kind == TK.Var && !t[k].Text.StartsWith("@@")) arg.ParamRef = t[k].Text;
                else return null;
                call.Args.Add(arg);
                k = TSql.Next(t, k);
                if (k < 0) break;
                if (TSql.Sym(t, k, ',')) { k = TSql.Next(t, k); if (k < 0) return null; }
                else if (!(TSql.Sym(t, k, ';') && TSql.Next(t, k) < 0)) return null;
            }
            return call;
        }

        static string At(string name) { return name.StartsWith("@") ? name : "@" + name; }

        internal static Result Run(SqliteConnection c, SqliteTransaction tx, Proc proc, Call call, DbParameterCollection cmdParams, bool storedProcedure, bool nonQuery)
        {
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            Func<string, object> paramValue = n =>
            {
                foreach (DbParameter p in cmdParams)
                    if (string.Equals(At(p.ParameterName), At(n), StringComparison.OrdinalIgnoreCase)) return p.Value ?? DBNull.Value;
                return DBNull.Value;
            };
            for (int i = 0; i < call.Args.Count; i++)
            {
                var a = call.Args[i];
                object v = a.ParamRef != null ? paramValue(a.ParamRef) : a.Value;
                if (a.Name != null) values[At(a.Name)] = v;
                else if (i < proc.Params.Length) values[proc.Params[i]] = v;
                else throw new InvalidOperationException("Procedure " + proc.Name + " has too many arguments specified.");
            }
            if (storedProcedure)
                foreach (DbParameter p in cmdParams)
                    if (p.Direction != ParameterDirection.ReturnValue && !string.IsNullOrEmpty(p.ParameterName)) values[At(p.ParameterName)] = p.Value ?? DBNull.Value;

            var result = new Result();
            foreach (string stmt in TSql.SplitStatements(proc.Body))
            {
                string sql = TSql.Translate(stmt);
                if (TSql.IsBlank(sql)) continue;
                using (var cmd = Cmd(c, tx, sql))
                {
                    foreach (string p in proc.Params)
                    {
                        object v;
                        // A parameter that was not passed is bound as NULL, while SQL Server uses
                        // its declared default or raises an error that the parameter was not
                        // supplied.
                        cmd.Parameters.Add(new SqliteParameter(p, values.TryGetValue(p, out v) ? v : DBNull.Value));
                    }
                    var t = TSql.Tokenize(stmt);
                    int f = TSql.First(t);
                    bool rows = TSql.Word(t, f, "select") || TSql.Word(t, f, "with");
                    if (rows && !nonQuery)
                        using (var r = cmd.ExecuteReader()) result.Tables.Add(ReadTable(r));
                    else
                    {
                        int n = cmd.ExecuteNonQuery();
                        if (!rows && n > 0) result.RowsAffected += n;
                    }
                }
            }
            return result;
        }

        static DataTable ReadTable(DbDataReader r)
        {
            var t = new DataTable();
            for (int i = 0; i < r.FieldCount; i++)
            {
                string n = r.GetName(i), u = string.IsNullOrEmpty(n) ? "Column" + (i + 1) : n;
                for (int k = 1; t.Columns.Contains(u); k++) u = n + k;
                t.Columns.Add(u, r.GetFieldType(i) ?? typeof(object));
            }
            var vals = new object[r.FieldCount];
            while (r.Read()) { r.GetValues(vals); t.Rows.Add(vals); }
            return t;
        }
    }
}
