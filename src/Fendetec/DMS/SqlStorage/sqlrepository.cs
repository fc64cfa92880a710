using System;
using System.Data;
using System.IO;
using Fendetec.Util;

namespace Fendetec.DMS.SqlStorage
{
    /// <summary>
    /// A repository of the database storage (kb_repository): its boxes (kb_box) keep their folders and files
    /// on disk under the repository's storage path. A storage path that is not rooted is taken from the
    /// install folder.
    /// </summary>
    public class sqlrepository : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        private bool bool_ifexists = false;
        private string str_id = "";
        private string str_name = "";
        private string str_storagepath = "";
        private int int_storagetype = 0;
        #endregion variables

        #region properties
        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        public bool ifexists { get { return bool_ifexists; } }
        public string id { get { return str_id; } }
        public string name { get { return str_name; } }
        /// <summary>The folder of the repository on disk.</summary>
        public string storagepath { get { return fullpath(str_storagepath); } }
        public int storagetype { get { return int_storagetype; } }
        #endregion properties

        #region methods
        /// <summary>0 when the query ran; ifexists tells whether the repository was found.</summary>
        public int load(string str_repositoryid)
        {
            DataSet obj_ds = null;
            bool_ifexists = false;
            int int_return = obj_db.GetDataSet("select repository_id, repository_name, storage_path, storage_type from " + obj_db.datadb + "kb_repository" + obj_db.nolock + "where repository_id=@p0", out obj_ds, str_repositoryid);
            if (int_return == 0 && obj_ds.Tables[0].Rows.Count > 0)
            {
                DataRow obj_row = obj_ds.Tables[0].Rows[0];
                bool_ifexists = true;
                str_id = obj_row["repository_id"].ToString();
                str_name = obj_row["repository_name"].ToString();
                str_storagepath = obj_row["storage_path"].ToString();
                int.TryParse(obj_row["storage_type"].ToString(), out int_storagetype);
            }
            return int_return;
        }

        /// <summary>
        /// Adds a box of the db's tenant to the loaded repository, with its root folder, and makes its folder
        /// str_storagepath on disk; obj_box is loaded with the new box.
        /// </summary>
        public int addbox(string str_boxname, string str_storagepath, int int_boxstoragetype, ref sqlbox obj_box)
        {
            if (!bool_ifexists)
            {
                return -1;
            }
            string str_boxid = glbfunctions.getuniquenumber(str_boxname);
            int int_return = obj_db.Execute("insert into " + obj_db.datadb + "kb_box (box_id, tenant_id, repository_id, box_name, storage_path, storage_type) values (@p0, @p1, @p2, @p3, @p4, @p5)", str_boxid, obj_db.tenantid, str_id, str_boxname, str_storagepath, int_boxstoragetype);
            if (int_return == 0)
            {
                int_return = obj_db.Execute("insert into " + obj_db.datadb + "kb_folder (folderid, box_id, folder_name, parent_id, vpath) values (@p0, @p1, @p2, '', '')", glbfunctions.getuniquenumber(str_boxid), str_boxid, str_boxname);
            }
            if (int_return == 0)
            {
                try
                {
                    Directory.CreateDirectory(fullpath(str_storagepath));
                }
                catch (Exception ex)
                {
                    errorlogger.logerror(ex, "sqlrepository.addbox " + str_storagepath);
                    return -1;
                }
                obj_box = new sqlbox();
                obj_box.db = obj_db;
                obj_box.loggedinuser = obj_loggedinuser;
                int_return = obj_box.loadbyname(str_id, str_boxname);
            }
            return int_return;
        }

        /// <summary>A storage path as a path on this machine: rooted, from the install folder when it is not.</summary>
        internal static string fullpath(string str_path)
        {
            string str_local = (str_path ?? "").Replace('\\', Path.DirectorySeparatorChar);
            return Path.IsPathRooted(str_local) ? str_local : Path.Combine(glbfunctions.karomienterprisedirectory(), str_local);
        }

        public void Dispose()
        {
            obj_db = null;
            obj_loggedinuser = null;
        }
        #endregion methods
    }
}
