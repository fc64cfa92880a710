/*
 * Gives the business layer one connection to the product's database, whatever its ADO.NET
 * provider. A caller builds it with a company id, which loads that company's server config and its
 * locale, then calls open, usually with sessionconn and dbtype. After that it may call
 * loadtenantdetails and load_systemformats before running statements. Every statement goes through
 * createcommand, which binds positional @pN values and any matching namedvalues and enlists the
 * open transaction. A failure is stored in error for the caller to read and written to the log.
 * Dispose rolls back a transaction left open, then closes the connection.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Fendetec.Util
{
    /// <summary>
    /// One connection to the product's database. The connection string and the ADO.NET provider come
    /// from the connection string "fendetec" of the application's config; the table prefixes and the
    /// lock hints come from the company's server config. Methods return 0 when done and -1 when they
    /// failed (the exception is logged).
    /// </summary>
    public class karomidb : IDisposable
    {
        #region variables
        /// <summary>
        /// The entry under connectionStrings that both sessionconn and dbtype read.
        /// </summary>
        private const string str_connectionname = "fendetec";

        private DbProviderFactory obj_factory;
        private DbConnection obj_connection;
        /// <summary>
        /// Set by begintran and cleared by committran or rollbacktran; each command created while
        /// it is set joins it.
        /// </summary>
        private DbTransaction obj_transaction;
        private config obj_serverconfig;

        private string str_companyid = "";
        private string str_dbid = "";
        private string str_tenantid = "";
        private string str_locale = "";
        private string str_localeid = "";
        private string str_dbdateformat = "";
        private string str_inputdateformat = "";
        private string str_sysdateformat = "";
        /// <summary>
        /// 1 while a transaction is open, 0 after a commit or rollback, and -1 after begin, commit
        /// or rollback failed.
        /// </summary>
        private int int_transactionstatus = 0;
        private dberror obj_error = new dberror();
        /// <summary>
        /// Lives as long as this db, so values stay bound to every later command whose text names
        /// them until the caller removes them.
        /// </summary>
        private Dictionary<string, object> obj_namedvalues = new Dictionary<string, object>();
        private bool bool_logall = false;
        #endregion variables

        #region constructor
        /// <summary>
        /// Leaves the server config unset, so the table prefix properties, loadtenantdetails and
        /// load_systemformats need one of the other constructors.
        /// </summary>
        public karomidb()
        {
        }

        /// <summary>
        /// The db id comes from appSettings "dbid" of the application's config.
        /// </summary>
        public karomidb(string str_companyid, string str_installdir)
            : this(str_companyid, glbfunctions.dbid(), str_installdir)
        {
        }

        public karomidb(string str_companyid, string str_dbid, string str_installdir)
        {
            this.str_companyid = str_companyid ?? "";
            this.str_dbid = str_dbid ?? "";
            // Loading the company's XML file happens here and isn't caught, so a missing or broken
            // config file makes the constructor throw.
            obj_serverconfig = new config(str_installdir, "", this.str_companyid);
            // The install's locale applies until loadtenantdetails finds a tenant with its own.
            str_locale = obj_serverconfig.locale;
            str_localeid = obj_serverconfig.localeid;
        }
        #endregion constructor

        #region properties
        public config serverconfig { get { return obj_serverconfig; } }
        public string companyid { get { return str_companyid; } }
        public string tenantid { get { return str_tenantid; } }
        public string locale { get { return str_locale; } }
        public string localeid { get { return str_localeid; } }
        public int transactionstatus { get { return int_transactionstatus; } }
        public dberror error { get { return obj_error; } }
        /// <summary>
        /// Named values (such as "@cond0") bound on every command whose text names them: how the
        /// conditions and variables of a view reach its query as parameters.
        /// </summary>
        public Dictionary<string, object> namedvalues { get { return obj_namedvalues; } }

        public string sessionconn { get { return ConfigurationManager.ConnectionStrings[str_connectionname].ConnectionString; } }
        public string dbtype { get { return ConfigurationManager.ConnectionStrings[str_connectionname].ProviderName; } }

        public string sessiondb { get { return obj_serverconfig.getnodevalue("sessiondb"); } }
        public string datadb { get { return obj_serverconfig.getnodevalue("datadb"); } }
        public string defaultdb { get { return obj_serverconfig.getnodevalue("defaultdb"); } }
        public string logdb { get { return obj_serverconfig.getnodevalue("logdb"); } }
        public string configdb { get { return obj_serverconfig.getnodevalue("configdb"); } }
        /// <summary>
        /// Padded with spaces so it can sit between a table name and "where": with the key empty,
        /// "portal_tenant" + nolock + "where" gives "portal_tenant  where", which is still valid
        /// SQL.
        /// </summary>
        public string nolock { get { return " " + obj_serverconfig.getnodevalue("nolock") + " "; } }
        public string rowlock { get { return " " + obj_serverconfig.getnodevalue("rowlock") + " "; } }

        public string DbDateFormat { get { return str_dbdateformat; } }
        public string InputDateFormat { get { return str_inputdateformat; } }
        public string SysDateFormat { get { return str_sysdateformat; } }
        #endregion properties

        #region connection
        public int open(string str_connectionstring, string str_dbtype)
        {
            try
            {
                // str_dbtype is a provider's invariant name, such as the ProviderName of the
                // connection string. A name with no registered provider throws, and that is caught
                // below.
                obj_factory = DbProviderFactories.GetFactory(str_dbtype);
                obj_connection = obj_factory.CreateConnection();
                obj_connection.ConnectionString = str_connectionstring;
                obj_connection.Open();
                return 0;
            }
            catch (Exception ex)
            {
                // Records the failure in error as well as in the log.
                logerror(ex, "karomidb.open", "");
                return -1;
            }
        }

        public void close()
        {
            // An uncommitted transaction is rolled back before the connection closes, so its work
            // is never kept.
            if (obj_transaction != null)
            {
                rollbacktran();
            }
            if (obj_connection != null)
            {
                obj_connection.Close();
            }
        }

        public void Dispose()
        {
            close();
            // close has already rolled back and closed, so only the connection object remains to
            // release.
            if (obj_connection != null)
            {
                obj_connection.Dispose();
            }
            obj_connection = null;
        }
        #endregion connection

        #region tenant
        /// <summary>
        /// Loads the tenant's name and locale; the server config then speaks for that tenant.
        /// </summary>
        public int loadtenantdetails(string str_tenantid)
        {
            DataSet obj_ds = null;
            // The tenant's row is read from the session database prefix with the lock hint of the
            // server config, and the tenant id is bound as @p0.
            int int_return = GetDataSet("select tenant_name, locale, locale_id from " + sessiondb + "portal_tenant" + nolock + "where tenant_id=@p0", out obj_ds, str_tenantid);
            // With no matching row this answers -1 and keeps the earlier tenant and locale.
            if (int_return == 0 && obj_ds.Tables[0].Rows.Count > 0)
            {
                DataRow obj_row = obj_ds.Tables[0].Rows[0];
                // The tenant id is set both here and on the server config so that
                // config.solrtenanturl builds the tenant's search core from it.
                this.str_tenantid = str_tenantid;
                obj_serverconfig.tenantid = str_tenantid;
                obj_serverconfig.tenantname = obj_row["tenant_name"].ToString();
                // An empty locale keeps the install's locale, and locale_id is replaced only
                // together with locale.
                if (obj_row["locale"].ToString() != "")
                {
                    str_locale = obj_row["locale"].ToString();
                    str_localeid = obj_row["locale_id"].ToString();
                }
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Loads the date formats of the install (server config keys dbdateformat, inputdateformat,
        /// sysdateformat).
        /// </summary>
        public void load_systemformats()
        {
            // Absent keys give "". For an empty database format, date.systemtodb then uses
            // "yyyy-MM-dd HH:mm:ss".
            str_dbdateformat = obj_serverconfig.getnodevalue("dbdateformat");
            str_inputdateformat = obj_serverconfig.getnodevalue("inputdateformat");
            str_sysdateformat = obj_serverconfig.getnodevalue("sysdateformat");
        }

        /// <summary>
        /// Passwords are stored as salted hashes (Fendetec.Security.password), which can't be turned
        /// back into the password: this gives the stored value.
        /// </summary>
        public void getpassword(string str_storedpassword, ref string str_password)
        {
            // The stored value is passed through unchanged.
            str_password = str_storedpassword;
        }
        #endregion tenant

        #region commands
        /// <summary>From now on every statement this db runs is written to the error log.</summary>
        public void logall()
        {
            bool_logall = true;
        }

        private DbCommand createcommand(string str_sql, object[] obj_values)
        {
            DbCommand obj_command = obj_connection.CreateCommand();
            obj_command.CommandText = str_sql;
            // While no transaction is open this is null, so the statement runs on its own.
            obj_command.Transaction = obj_transaction;
            // Values bind by position, so obj_values[1] becomes @p1. A null becomes DBNull.Value
            // so that it reaches the database as SQL NULL.
            for (int i = 0; obj_values != null && i < obj_values.Length; i++)
            {
                DbParameter obj_parameter = obj_command.CreateParameter();
                obj_parameter.ParameterName = "@p" + i;
                obj_parameter.Value = obj_values[i] ?? DBNull.Value;
                obj_command.Parameters.Add(obj_parameter);
            }
            // A named value is bound only when its key appears in the text followed by a word
            // boundary. For example, "@cond1" is not bound to a statement that names only
            // "@cond10", because "0" follows with no boundary.
            foreach (KeyValuePair<string, object> obj_value in obj_namedvalues)
            {
                if (Regex.IsMatch(str_sql, Regex.Escape(obj_value.Key) + @"\b"))
                {
                    DbParameter obj_parameter = obj_command.CreateParameter();
                    obj_parameter.ParameterName = obj_value.Key;
                    obj_parameter.Value = obj_value.Value ?? DBNull.Value;
                    obj_command.Parameters.Add(obj_parameter);
                }
            }
            // The statement is logged before it runs, so it also appears when it then fails.
            if (bool_logall)
            {
                errorlogger.logmessage("karomidb: " + str_sql);
            }
            return obj_command;
        }

        /// <summary>
        /// Runs a statement; obj_values are bound to @p0, @p1, … in order.
        /// </summary>
        public int Execute(string str_sql, params object[] obj_values)
        {
            try
            {
                using (DbCommand obj_command = createcommand(str_sql, obj_values))
                {
                    obj_command.ExecuteNonQuery();
                }
                return 0;
            }
            catch (Exception ex)
            {
                logerror(ex, "karomidb.Execute", str_sql);
                return -1;
            }
        }

        /// <summary>
        /// Before open, obj_connection is null and createcommand throws. The catch then makes this
        /// answer -1.
        /// </summary>
        public int GetDataSet(string str_sql, out DataSet obj_ds, params object[] obj_values)
        {
            obj_ds = null;
            try
            {
                using (DbCommand obj_command = createcommand(str_sql, obj_values))
                {
                    // The adapter comes from the same factory as the connection, so it matches the
                    // provider.
                    DbDataAdapter obj_adapter = obj_factory.CreateDataAdapter();
                    obj_adapter.SelectCommand = obj_command;
                    obj_ds = new DataSet();
                    obj_adapter.Fill(obj_ds);
                    // A statement that returns no result set leaves the DataSet with no tables. An
                    // empty one is added so callers can read Tables[0].Rows.Count without a check.
                    if (obj_ds.Tables.Count == 0)
                    {
                        obj_ds.Tables.Add();
                    }
                }
                return 0;
            }
            catch (Exception ex)
            {
                logerror(ex, "karomidb.GetDataSet", str_sql);
                // On failure the DataSet is null, so callers test the return value before touching
                // it.
                obj_ds = null;
                return -1;
            }
        }

        /// <summary>
        /// The value of column int_column of the first row, as text ("" when there is no row).
        /// </summary>
        public int GetSingleValue(string str_sql, int int_column, ref string str_value, params object[] obj_values)
        {
            DataSet obj_ds = null;
            int int_return = GetDataSet(str_sql, out obj_ds, obj_values);
            // str_value is "" whenever the query failed or found no row.
            str_value = "";
            if (int_return == 0 && obj_ds.Tables[0].Rows.Count > 0)
            {
                // int_column counts from 0 within the selected columns, and a NULL column gives
                // "".
                str_value = obj_ds.Tables[0].Rows[0][int_column].ToString();
            }
            return int_return;
        }

        /// <summary>
        /// Runs a procedure called as "name 'a','b'".
        /// </summary>
        public int GetStoredProcedureDataSet(string str_call, out DataSet obj_ds)
        {
            return GetDataSet(str_call, out obj_ds);
        }

        /// <summary>
        /// Runs procedure str_procedure with str_params, the list of its values as SQL text.
        /// </summary>
        public int ExecuteProcedure(string str_procedure, string str_params)
        {
            // str_params is placed in the text as written, with nothing bound, so the caller
            // writes each value's quoting itself.
            return Execute(str_procedure + " " + str_params);
        }

        /// <summary>
        /// Runs procedure str_procedure with obj_values bound to its parameters in order.
        /// </summary>
        public int ExecuteProcedure(string str_procedure, params object[] obj_values)
        {
            // Values ("sp_x", 5, "a") give "exec sp_x @p0,@p1", with 5 bound to @p0 and "a" bound
            // to @p1. With no values the call is just "exec sp_x ".
            string[] str_names = new string[obj_values.Length];
            for (int i = 0; i < obj_values.Length; i++)
            {
                str_names[i] = "@p" + i;
            }
            return Execute("exec " + str_procedure + " " + string.Join(",", str_names), obj_values);
        }
        #endregion commands

        #region transactions
        public void begintran()
        {
            try
            {
                obj_transaction = obj_connection.BeginTransaction();
                int_transactionstatus = 1;
            }
            catch (Exception ex)
            {
                // On failure obj_transaction keeps its previous value, and statements carry on
                // outside any new transaction.
                int_transactionstatus = -1;
                logerror(ex, "karomidb.begintran", "");
            }
        }

        /// <summary>Commits the open transaction; with none open each statement has already been kept.</summary>
        public void committran()
        {
            if (obj_transaction == null)
            {
                return;
            }
            try
            {
                obj_transaction.Commit();
                int_transactionstatus = 0;
            }
            catch (Exception ex)
            {
                int_transactionstatus = -1;
                logerror(ex, "karomidb.committran", "");
            }
            // The transaction is cleared even when the commit failed, so later statements run on
            // their own. In that case transactionstatus is -1.
            obj_transaction = null;
        }

        /// <summary>Rolls the open transaction back; with none open there is nothing to undo.</summary>
        public void rollbacktran()
        {
            if (obj_transaction == null)
            {
                return;
            }
            try
            {
                obj_transaction.Rollback();
                int_transactionstatus = 0;
            }
            catch (Exception ex)
            {
                int_transactionstatus = -1;
                logerror(ex, "karomidb.rollbacktran", "");
            }
            obj_transaction = null;
        }
        #endregion transactions

        #region errors
        public void logerror(Exception ex, string str_functionname, string str_details)
        {
            // Only the last failure is kept here, and a later success doesn't clear it, so error
            // describes the most recent failed call.
            obj_error.description = ex.Message;
            obj_error.source = ex.Source;
            obj_error.functionname = str_functionname;
            errorlogger.logerror(ex, str_functionname + " " + str_details);
        }
        #endregion errors
    }
}
