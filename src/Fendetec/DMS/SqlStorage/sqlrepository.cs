using System;
using System.Data;
using System.IO;
using Fendetec.Util;

namespace Fendetec.DMS.SqlStorage
{
    /// <summary>
    /// A repository of the DMS storage (kb_repository): a named store whose files are kept on disk under its
    /// storage path. A storage path that is not rooted is taken from the install folder, so a repository can live
    /// under App_Data. Methods return 0 on success and -1 on failure.
    /// </summary>
    public class sqlrepository : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        private DataRow obj_row;
        #endregion variables

        #region properties
        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        public bool ifexists { get { return obj_row != null; } }
        public string id { get { return value("repository_id"); } }
        public string name { get { return value("repository_name"); } }
        /// <summary>The storage path as stored (relative to the install folder unless rooted).</summary>
        public string storagepath { get { return value("storage_path"); } }
        public int storagetype { get { int int_type; int.TryParse(value("storage_type"), out int_type); return int_type; } }
        #endregion properties

        #region methods
        public int load(string str_repositoryid)
        {
            return loadwhere("repository_id=@p0", str_repositoryid);
        }

        public int loadbyname(string str_name)
        {
            return loadwhere("repository_name=@p0", str_name);
        }

        /// <summary>
        /// Adds a box of the logged-in user's tenant to the repository, with its folder on disk and its root folder.
        /// </summary>
        public int addbox(string str_boxname, string str_storagepath, int int_storagetype, ref sqlbox obj_box)
        {
            int int_return = -1;
            try
            {
                string str_boxid = glbfunctions.getuniquenumber(obj_loggedinuser.user_kid);
                string str_folderid = glbfunctions.getuniquenumber(obj_loggedinuser.user_kid);
                int_return = obj_db.Execute("insert into " + obj_db.datadb + "kb_box (box_id, tenant_id, repository_id, box_name, storage_path, storage_type, root_folderid) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                    str_boxid, obj_loggedinuser.tenantid, id, str_boxname, str_storagepath, int_storagetype, str_folderid);
                if (int_return == 0)
                {
                    int_return = obj_db.Execute("insert into " + obj_db.datadb + "kb_folder (folderid, box_id, repository_id, folder_name, parent_folderid, vpath) values (@p0, @p1, @p2, @p3, '', '/root')",
                        str_folderid, str_boxid, id, "root");
                }
                if (int_return == 0)
                {
                    Directory.CreateDirectory(fullpath(str_storagepath));
                    obj_box = new sqlbox();
                    obj_box.db = obj_db;
                    obj_box.loggedinuser = obj_loggedinuser;
                    int_return = obj_box.load(str_boxid);
                }
            }
            catch (Exception ex)
            {
                obj_db.logerror(ex, "Fendetec.DMS.SqlStorage.sqlrepository.addbox", str_boxname);
                int_return = -1;
            }
            return int_return;
        }

        /// <summary>
        /// The repository and box that hold object str_objectid of type str_objecttype (2002 a file, 2010 a version).
        /// </summary>
        public int getrepositorydetailsbytype(string str_objectid, string str_objecttype, ref string str_repositoryid, ref string str_boxid)
        {
            DataSet obj_ds = null;
            string str_fileid = str_objecttype == "2010" ? "(select fileid from " + obj_db.datadb + "kb_version where versionid=@p0)" : "@p0";
            int int_return = obj_db.GetDataSet("select kb_box.repository_id, kb_box.box_id from " + obj_db.datadb + "kb_file" + obj_db.nolock + "inner join " + obj_db.datadb + "kb_box" + obj_db.nolock + "on kb_box.box_id=kb_file.box_id where kb_file.fileid=" + str_fileid, out obj_ds, str_objectid);
            if (int_return != 0 || obj_ds.Tables[0].Rows.Count == 0)
            {
                return -1;
            }
            str_repositoryid = obj_ds.Tables[0].Rows[0]["repository_id"].ToString();
            str_boxid = obj_ds.Tables[0].Rows[0]["box_id"].ToString();
            return 0;
        }

        /// <summary>
        /// A storage path on disk: a rooted path as it is, any other from the install folder.
        /// </summary>
        public static string fullpath(string str_storagepath)
        {
            string str_path = (str_storagepath ?? "").Replace('\\', Path.DirectorySeparatorChar);
            return Path.IsPathRooted(str_path) ? str_path : Path.Combine(glbfunctions.karomienterprisedirectory(), str_path);
        }

        private int loadwhere(string str_where, string str_value)
        {
            DataSet obj_ds = null;
            obj_row = null;
            int int_return = obj_db.GetDataSet("select repository_id, repository_name, storage_path, storage_type from " + obj_db.datadb + "kb_repository" + obj_db.nolock + "where " + str_where, out obj_ds, str_value);
            if (int_return == 0 && obj_ds.Tables[0].Rows.Count > 0)
            {
                obj_row = obj_ds.Tables[0].Rows[0];
            }
            return int_return;
        }

        private string value(string str_column)
        {
            return obj_row == null ? null : obj_row[str_column].ToString();
        }

        public void Dispose()
        {
            obj_db = null;
            obj_row = null;
        }
        #endregion methods
    }
}
