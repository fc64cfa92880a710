// Part of the SQL Server stand-in (a stand-in for Microsoft SQL Server that runs T-SQL on SQLite), not product code.
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>A DbConnection over a SQLite file; "Data Source=|DataDirectory|fendetec.db".</summary>
    public sealed class SqlServerConnection : DbConnection
    {
        internal readonly SqliteConnection Inner = new SqliteConnection();
        string connectionString = "";

        static SqlServerConnection() { TSqlFunctions.Register(); }

        public SqlServerConnection() { }
        public SqlServerConnection(string connectionString) { ConnectionString = connectionString; }

        public override string ConnectionString { get { return connectionString; } set { connectionString = value ?? ""; } }
        /// <summary>
        /// Always "main", and ChangeDatabase below ignores its argument, where SqlConnection
        /// reports and switches the current database.
        /// </summary>
        public override string Database { get { return "main"; } }
        public override string DataSource { get { return Inner.DataSource; } }
        public override string ServerVersion { get { return Inner.State == ConnectionState.Open ? Inner.ServerVersion : ""; } }
        public override ConnectionState State { get { return Inner.State; } }
        protected override DbProviderFactory DbProviderFactory { get { return SqlServerFactory.Instance; } }

        public override void ChangeDatabase(string databaseName) { }

        public override void Open()
        {
            if (Inner.State == ConnectionState.Open) throw new InvalidOperationException("The connection is already open.");
            Inner.ConnectionString = ToSqlite(connectionString);
            Inner.Open();
            using (var c = Inner.CreateCommand())
            {
                // Foreign keys are not enforced here, where SQL Server rejects a row that breaks
                // one.
                c.CommandText = "PRAGMA busy_timeout=5000; PRAGMA foreign_keys=OFF;";
                c.ExecuteNonQuery();
            }
        }

        public override void Close() { Inner.Close(); }

        public new SqlServerTransaction BeginTransaction() { return (SqlServerTransaction)BeginDbTransaction(IsolationLevel.Unspecified); }

        /// <summary>
        /// Whatever level is asked for, SQLite runs the transaction as serializable, where SQL
        /// Server uses the requested level.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            // SQLite has one writer; BEGIN IMMEDIATE (Serializable) avoids lock-upgrade deadlocks between connections.
            return new SqlServerTransaction(this, Inner.BeginTransaction(IsolationLevel.Serializable), isolationLevel);
        }

        public new SqlServerCommand CreateCommand() { return new SqlServerCommand { Connection = this }; }
        protected override DbCommand CreateDbCommand() { return CreateCommand(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>Expands |DataDirectory| (AppDomain data "DataDirectory") and adds Version=3.</summary>
        internal static string ToSqlite(string cs)
        {
            var b = new DbConnectionStringBuilder { ConnectionString = cs };
            object ds;
            if (b.TryGetValue("Data Source", out ds) && ds != null)
            {
                string path = ds.ToString();
                const string token = "|DataDirectory|";
                if (path.StartsWith(token, StringComparison.OrdinalIgnoreCase))
                {
                    string dir = AppDomain.CurrentDomain.GetData("DataDirectory") as string ?? AppDomain.CurrentDomain.BaseDirectory;
                    path = Path.Combine(dir, path.Substring(token.Length).TrimStart('\\', '/'));
                }
                if (Path.DirectorySeparatorChar == '/') path = path.Replace('\\', '/');
                b["Data Source"] = path;
            }
            b["Version"] = "3";
            return b.ConnectionString;
        }
    }
}
