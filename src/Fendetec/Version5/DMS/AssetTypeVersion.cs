/*
 * Loads one asset version row, joined with its asset master row, and exposes each column as a
 * read-only property. Callers set db (and optionally loggedinuser), call load, and then read the
 * properties; every property returns null (or 0) until a row has been loaded. GetFormVersion
 * builds its query from the versionid of that loaded row, so it must run after a successful load.
 * Close drops only the loaded data, so the object can be loaded again, while Dispose also releases
 * the database and user references.
 */
namespace Fendetec.Version5.DMS
{
    public class AssetTypeVersion
    {
        private Fendetec.Util.karomidb obj_db;
        private Fendetec.Security.user obj_user;
        /// <summary>
        /// Result of the last load call: null before load and after Close or Dispose, and every
        /// column property reads row 0 of its first table.
        /// </summary>
        private System.Data.DataSet obj_dataset;
        private bool IsDisposed = false;
        public AssetTypeVersion()
        {
        }

        public Fendetec.Util.karomidb db
        {
            get { return obj_db; }
            set { obj_db = value; }
        }

        public Fendetec.Security.user loggedinuser
        {
            get { return obj_user; }
            set { obj_user = value; }
        }

        /// <summary>
        /// The column order here fixes the ordinals the properties read (assetid is 0, versionid is
        /// 1, through scope_objectid at 14), so inserting or reordering a column shifts every
        /// property after it.
        /// </summary>
        public string selectedcolumns
        {
            get
            {
                string str_temp = string.Empty;
                return " asset_version.assetid"
                    + ",asset_version.versionid"
                    + ",asset_version.versionno"
                    + ",asset_version.assetname"
                    + ",asset_version.schemaxml"
                    + ",asset_version.applicationid"
                    + ",asset_version.tenantid"
                    + ",asset_version.created_by"
                    + ",asset_version.created_date"
                    + ",asset_master.indexasset"
                    + ",asset_master.issearch"
                    + ",asset_master.issystem"
                    + ",asset_master.active"
                    + ",asset_master.scope_objecttype"
                    + ",asset_master.scope_objectid";

            }
        }

        /// <summary>
        /// False when load has not run or failed (dataset still null) or when the query matched no
        /// row; each column property checks this before indexing.
        /// </summary>
        public bool ifexists
        {
            get
            {
                if (obj_dataset != null)
                {
                    if (obj_dataset.Tables[0].Rows.Count > 0)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Like the other string properties, returns null when no row is loaded; a database NULL in
        /// the column comes back as an empty string, because DBNull converts to "".
        /// </summary>
        public string assetid
        {
            get
            {
                if (ifexists)
                {
                    return obj_dataset.Tables[0].Rows[0][0].ToString();
                }
                return null;
            }

        }

        public string versionid
        {
            get
            {
                if (ifexists)
                {
                    return obj_dataset.Tables[0].Rows[0][1].ToString();
                }
                return null;
            }
        }

        public string versionno
        {
            get
            {
                if (ifexists)
                {
                    return obj_dataset.Tables[0].Rows[0][2].ToString();
                }
                return null;
            }
        }

        public string assetname
        {
            get
            {
                if (ifexists)
                {
                    return obj_dataset.Tables[0].Rows[0][3].ToString();
                }
                return null;
            }
        }

        public string schemaxml
        {
            get
            {
                if (ifexists)
                {
                    return obj_dataset.Tables[0].Rows[0][4].ToString();
                }
                return null;
            }
        }

        public string applicationid
        {
            get
            {
                if (ifexists)
                {
                    return obj_dataset.Tables[0].Rows[0][5].ToString();
                }
                return null;
            }
        }

        public string tenantid
        {
            get
            {
                if (ifexists)
                {
                    return obj_dataset.Tables[0].Rows[0][6].ToString();
                }
                return null;
            }
        }

        public string created_by
        {
            get
            {
                if (ifexists)
                {
                    return obj_dataset.Tables[0].Rows[0][7].ToString();
                }
                return null;
            }
        }

        public string created_date
        {
            get
            {
                if (ifexists)
                {
                    return obj_dataset.Tables[0].Rows[0][8].ToString();
                }
                return null;
            }
        }

        public string indexasset
        {
            get
            {
                if (ifexists)
                {
                    return obj_dataset.Tables[0].Rows[0][9].ToString();
                }
                return null;
            }
        }

        public string issearch
        {
            get
            {
                if (ifexists)
                {
                    return obj_dataset.Tables[0].Rows[0][10].ToString();
                }
                return null;
            }
        }

        public string issystem
        {
            get
            {
                if (ifexists)
                {
                    return obj_dataset.Tables[0].Rows[0][11].ToString();
                }
                return null;
            }
        }

        public string active
        {
            get
            {
                if (ifexists)
                {
                    return obj_dataset.Tables[0].Rows[0][12].ToString();
                }
                return null;
            }
        }

        /// <summary>
        /// Returns 0 when no row is loaded; otherwise the text is parsed as a 16-bit integer, so an
        /// empty value (database NULL) throws a format error and anything outside -32768..32767
        /// throws an overflow error.
        /// </summary>
        public int scopeobjecttype
        {
            get
            {
                if (ifexists)
                {
                    return System.Convert.ToInt16(obj_dataset.Tables[0].Rows[0][13].ToString());
                }
                return 0;
            }
        }

        public string scopeobjectid
        {
            get
            {
                if (ifexists)
                {
                    return obj_dataset.Tables[0].Rows[0][14].ToString();
                }
                return null;
            }
        }

        /// <summary>
        /// Runs the select for one version id and keeps the result in obj_dataset; returns the
        /// status from GetDataSet, or -1 after logging when an exception is thrown.
        /// </summary>
        public int load(string assetVersionId)
        {
            string str_sql = string.Empty;
            int intstatus = -1;
            try
            {
                // Single quotes in the id are doubled, so O'Brien becomes 'O''Brien', and a null
                // id becomes '' and matches no row; the version filter sits in the join condition,
                // so only that version's row and its master row come back.
                str_sql = "Select " + selectedcolumns + " from " + obj_db.datadb + " asset_version " +obj_db.nolock+ " inner join "
                    + obj_db.datadb + "asset_master on asset_version.versionid='" + (assetVersionId ?? "").Replace("'", "''") + "' and asset_version.assetid=asset_master.assetid";
                intstatus = obj_db.GetDataSet(str_sql, out obj_dataset);
                if (intstatus != 0)
                {
                    return intstatus;
                }
                return intstatus;
            }
            catch (System.Exception e)
            {
                // The failing SQL text is logged along with the exception, so the exact query can
                // be read back from the error log.
                obj_db.logerror(e, "Fendetec.Version5.DMS.AssetVersionId.load", str_sql);
                intstatus = -1;
            }
            return intstatus;
        }

        /// <summary>
        /// Looks up asset_parentversionid on the master of the currently loaded version;
        /// formVersionId stays empty unless the lookup writes a value.
        /// </summary>
        public int GetFormVersion(out string formVersionId)
        {
            string str_sql = string.Empty;
            formVersionId = string.Empty;
            int intstatus = -1;
            try
            {
                // versionid comes from the loaded row; when nothing is loaded it is null,
                // concatenates as an empty string, and the query matches nothing.
                str_sql = "select asset_parentversionid from " + obj_db.datadb + "asset_master " +obj_db.nolock+" inner join "
                           + obj_db.datadb + "asset_version on asset_master.assetid=asset_version.assetid and asset_version.versionid='" + versionid + "'";
                intstatus = obj_db.GetSingleValue(str_sql, 0, ref formVersionId);
                if (intstatus != Constants.sucess)
                {
                    return intstatus;
                }
                return intstatus;
            }
            catch (System.Exception e)
            {
                obj_db.logerror(e, "Fendetec.Version5.DMS.AssetVersionId.load", str_sql);
                intstatus = -1;
            }
            return intstatus;
        }


        /// <summary>
        /// Frees only the loaded data and leaves db and loggedinuser set, so load can be called
        /// again on the same object.
        /// </summary>
        public void Close()
        {
            if (obj_dataset != null)
            {
                obj_dataset.Dispose();
            }

            obj_dataset = null;
        }
        /// <summary>
        /// Only an explicit Dispose (true) clears the references and sets IsDisposed; a call with
        /// false changes nothing, so a second explicit call is a no-op.
        /// </summary>
        protected virtual void Dispose(bool disposedStatus)
        {
            if (!IsDisposed)
            {
                if (disposedStatus)
                {
                    obj_user = null;
                    obj_db = null;
                    if (obj_dataset != null)
                    {
                        obj_dataset.Dispose();
                    }
                    obj_dataset = null;
                    IsDisposed = true;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer passes false, which leaves all fields untouched.
        /// </summary>
        ~AssetTypeVersion()
        {
            Dispose(false);
        }
    }
}
