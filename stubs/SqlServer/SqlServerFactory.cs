// Part of the SQL Server stand-in (a stand-in for Microsoft SQL Server that runs T-SQL on SQLite), not product code.
using System.Data.Common;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>Provider factory; register with invariant "SqlServerStandIn", type "SqlServerStandIn.SqlServerFactory, SqlServerStandIn".</summary>
    public sealed class SqlServerFactory : DbProviderFactory
    {
        public static readonly SqlServerFactory Instance = new SqlServerFactory();

        static SqlServerFactory() { TSqlFunctions.Register(); }

        public override DbConnection CreateConnection() { return new SqlServerConnection(); }
        public override DbCommand CreateCommand() { return new SqlServerCommand(); }
        public override DbParameter CreateParameter() { return new SqliteParameter(); }
        public override DbDataAdapter CreateDataAdapter() { return new SqlServerDataAdapter(); }
        public override DbConnectionStringBuilder CreateConnectionStringBuilder() { return new DbConnectionStringBuilder(); }
    }
}
