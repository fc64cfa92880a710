// Part of the SQL Server stand-in (a stand-in for Microsoft SQL Server that runs T-SQL on SQLite), not product code.
using System.Data.Common;

namespace SqlServerStandIn
{
    /// <summary>Fill(DataSet) runs SelectCommand through SqlServerCommand, so T-SQL is translated.</summary>
    public sealed class SqlServerDataAdapter : DbDataAdapter
    {
        public SqlServerDataAdapter() { }
        public SqlServerDataAdapter(SqlServerCommand selectCommand) { SelectCommand = selectCommand; }
        public SqlServerDataAdapter(string selectCommandText, SqlServerConnection connection) : this(new SqlServerCommand(selectCommandText, connection)) { }
    }
}
