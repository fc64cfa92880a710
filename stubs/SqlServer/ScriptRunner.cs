// Part of the SQL Server stand-in (a stand-in for Microsoft SQL Server that runs T-SQL on SQLite), not product code.
using System;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    /// <summary>Runs a whole .sql script (schema.sql, seed.sql): batches split on "go" lines, statements on ';'.</summary>
    public static class ScriptRunner
    {
        static readonly Regex Go = new Regex(@"^[ \t]*go[ \t]*;?[ \t]*\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase);

        public static void Run(string connectionString, string scriptText)
        {
            using (var c = new SqlServerConnection(connectionString))
            {
                c.Open();
                Run(c, scriptText);
            }
        }

        /// <summary>Runs every statement in one transaction; on failure rolls back and throws with the failing statement in the message.</summary>
        public static void Run(DbConnection connection, string scriptText)
        {
            bool opened = false;
            if (connection.State != ConnectionState.Open) { connection.Open(); opened = true; }
            try
            {
                using (var tx = connection.BeginTransaction())
                {
                    foreach (string batch in Go.Split(scriptText ?? ""))
                        foreach (string stmt in TSql.SplitStatements(batch))
                            using (var cmd = connection.CreateCommand())
                            {
                                cmd.Transaction = tx;
                                cmd.CommandText = stmt;
                                try { cmd.ExecuteNonQuery(); }
                                catch (Exception e) { throw new InvalidOperationException("Script statement failed: " + e.Message + Environment.NewLine + stmt, e); }
                            }
                    tx.Commit();
                }
            }
            finally { if (opened) connection.Close(); }
        }
    }
}
