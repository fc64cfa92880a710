// Part of the SQL Server stand-in (a stand-in for Microsoft SQL Server that runs T-SQL on SQLite), not product code.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>A DbCommand whose T-SQL text is translated for SQLite at execute time; parameters are SqliteParameters named @x.</summary>
    public sealed class SqlServerCommand : DbCommand
    {
        readonly SqliteCommand inner = new SqliteCommand();
        SqlServerConnection connection;
        SqlServerTransaction transaction;

        public SqlServerCommand() { CommandType = CommandType.Text; }
        public SqlServerCommand(string commandText) : this() { CommandText = commandText; }
        public SqlServerCommand(string commandText, SqlServerConnection connection) : this(commandText) { this.connection = connection; }
        public SqlServerCommand(string commandText, SqlServerConnection connection, SqlServerTransaction transaction) : this(commandText, connection) { this.transaction = transaction; }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get { return inner.CommandTimeout; } set { inner.CommandTimeout = value; } }
        public override CommandType CommandType { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        public override bool DesignTimeVisible { get; set; }
        protected override DbConnection DbConnection { get { return connection; } set { connection = (SqlServerConnection)value; } }
        protected override DbTransaction DbTransaction { get { return transaction; } set { transaction = (SqlServerTransaction)value; } }
        protected override DbParameterCollection DbParameterCollection { get { return inner.Parameters; } }
        internal SqliteTransaction InnerTransaction { get { return transaction != null && transaction.Active ? transaction.Inner : null; } }

        public override void Cancel() { inner.Cancel(); }
        /// <summary>
        /// Does nothing here; SqlCommand.Prepare needs an open connection and throws without one.
        /// </summary>
        public override void Prepare() { }
        /// <summary>
        /// Gives a SqliteParameter rather than a SqlParameter, so SqlDbType cannot be set.
        /// </summary>
        protected override DbParameter CreateDbParameter() { return new SqliteParameter(); }

        public override int ExecuteNonQuery()
        {
            Procedures.Result proc;
            if (TryProcedure(true, out proc)) return proc.RowsAffected;
            return Prepare(inner) ? inner.ExecuteNonQuery() : -1;
        }

        public override object ExecuteScalar()
        {
            using (var r = ExecuteDbDataReader(CommandBehavior.Default))
                return r.Read() && r.FieldCount > 0 ? r.GetValue(0) : null;
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            Procedures.Result proc;
            if (TryProcedure(false, out proc))
            {
                // The connection closes at once, as the procedure's rows are already held in
                // tables; SqlClient closes it only when the reader is closed.
                if ((behavior & CommandBehavior.CloseConnection) != 0) connection.Close();
                return new DataTableReader(proc.Tables.ToArray());
            }
            return Prepare(inner) ? inner.ExecuteReader(behavior) : (DbDataReader)new DataTableReader(new DataTable());
        }

        /// <summary>Sets up the inner command; false when nothing is left to run (e.g. only "set nocount on").</summary>
        bool Prepare(SqliteCommand c)
        {
            c.Connection = connection.Inner;
            c.Transaction = InnerTransaction;
            c.CommandText = TSql.Translate(CommandText, Columns);
            return !TSql.IsBlank(c.CommandText);
        }

        /// <summary>A table's columns, lower case (none for a name that is no table).</summary>
        ICollection<string> Columns(string table)
        {
            var names = new HashSet<string>();
            using (var c = new SqliteCommand("pragma table_info(\"" + table.Replace("\"", "") + "\")", connection.Inner, InnerTransaction))
            using (var r = c.ExecuteReader())
                while (r.Read()) names.Add(r.GetString(1).ToLowerInvariant());
            return names;
        }

        /// <summary>Handles create/drop procedure and procedure calls; false for ordinary statements.</summary>
        bool TryProcedure(bool nonQuery, out Procedures.Result result)
        {
            if (connection == null || connection.State != ConnectionState.Open) throw new InvalidOperationException("ExecuteReader/ExecuteNonQuery requires an open connection.");
            result = null;
            string text = CommandText ?? "";
            if (Procedures.TryDefine(connection.Inner, InnerTransaction, text)) { result = new Procedures.Result { RowsAffected = -1 }; return true; }
            var call = Procedures.ParseCall(text, CommandType == CommandType.StoredProcedure);
            if (call == null) return false;
            var proc = Procedures.Find(connection.Inner, InnerTransaction, call.Name);
            if (proc == null)
            {
                // Throws InvalidOperationException here, where SqlClient throws a SqlException for
                // an unknown procedure.
                if (call.Exec || CommandType == CommandType.StoredProcedure) throw new InvalidOperationException("Could not find stored procedure '" + call.Name + "'.");
                return false;
            }
            result = Procedures.Run(connection.Inner, InnerTransaction, proc, call, inner.Parameters, CommandType == CommandType.StoredProcedure, nonQuery);
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
