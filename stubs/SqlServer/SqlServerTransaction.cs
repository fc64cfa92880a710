// Part of the SQL Server stand-in (a stand-in for Microsoft SQL Server that runs T-SQL on SQLite), not product code.
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class SqlServerTransaction : DbTransaction
    {
        internal readonly SqliteTransaction Inner;
        readonly SqlServerConnection connection;
        readonly IsolationLevel level;

        internal SqlServerTransaction(SqlServerConnection connection, SqliteTransaction inner, IsolationLevel level)
        {
            this.connection = connection; Inner = inner; this.level = level;
        }

        internal bool Active { get { return Inner.Connection != null; } }
        protected override DbConnection DbConnection { get { return Active ? connection : null; } }
        /// <summary>
        /// Reports ReadCommitted for Unspecified, though the SQLite transaction underneath is
        /// always serializable.
        /// </summary>
        public override IsolationLevel IsolationLevel { get { return level == IsolationLevel.Unspecified ? IsolationLevel.ReadCommitted : level; } }
        public override void Commit() { Inner.Commit(); }
        public override void Rollback() { Inner.Rollback(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
