using System;
using System.Data;
using System.IO;
using Fendetec.Util;

namespace Fendetec.DMS.SqlStorage
{
    /// <summary>
    /// A folder of a box (kb_folder). Its folder on disk is the box's storage path and the folder's vpath (the
    /// names of the folders from the root down, each after a backslash; the root's is empty).
    /// </summary>
    public class sqlfolder : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        private bool bool_ifexists = false;
        private string str_id = "";
        private string str_boxid = "";
        private string str_vpath = "";
        private string str_boxpath = "";
        private string str_name = "";
        #endregion variables

        #region properties
        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        public bool ifexists { get { return bool_ifexists; } }
        public string id { get { return str_id; } }
        public string name { get { return str_name; } }
        #endregion properties

        #region methods
        /// <summary>0 when the folder was found.</summary>
        public int loadfolder(string str_folderid)
        {
            DataSet obj_ds = null;
            bool_ifexists = false;
            int int_return = obj_db.GetDataSet("select kb_folder.folderid, kb_folder.box_id, kb_folder.folder_name, kb_folder.vpath, kb_box.storage_path from " + obj_db.datadb + "kb_folder kb_folder" + obj_db.nolock + "inner join " + obj_db.datadb + "kb_box kb_box" + obj_db.nolock + "on kb_box.box_id=kb_folder.box_id where kb_folder.folderid=@p0", out obj_ds, str_folderid);
            if (int_return != 0 || obj_ds.Tables[0].Rows.Count == 0)
            {
                return -1;
            }
            DataRow obj_row = obj_ds.Tables[0].Rows[0];
            bool_ifexists = true;
            str_id = obj_row["folderid"].ToString();
            str_boxid = obj_row["box_id"].ToString();
            str_vpath = obj_row["vpath"].ToString();
            str_name = obj_row["folder_name"].ToString();
            str_boxpath = obj_row["storage_path"].ToString();
            return 0;
        }

        /// <summary>
        /// Adds a folder named str_name in this folder, and its folder on disk; obj_folder is loaded with it.
        /// </summary>
        public int addchildfolder(string str_name, string str_description, ref sqlfolder obj_folder)
        {
            if (!bool_ifexists)
            {
                return -1;
            }
            string str_folderid = glbfunctions.getuniquenumber(str_name);
            string str_childvpath = str_vpath + "\\" + str_name;
            int int_return = obj_db.Execute("insert into " + obj_db.datadb + "kb_folder (folderid, box_id, folder_name, parent_id, vpath, description) values (@p0, @p1, @p2, @p3, @p4, @p5)", str_folderid, str_boxid, str_name, str_id, str_childvpath, str_description);
            if (int_return != 0)
            {
                return int_return;
            }
            try
            {
                Directory.CreateDirectory(sqlrepository.fullpath(str_boxpath + str_childvpath));
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "sqlfolder.addchildfolder " + str_childvpath);
                return -1;
            }
            obj_folder = new sqlfolder();
            obj_folder.db = obj_db;
            obj_folder.loggedinuser = obj_loggedinuser;
            return obj_folder.loadfolder(str_folderid);
        }

        public void Dispose()
        {
            obj_db = null;
            obj_loggedinuser = null;
        }
        #endregion methods
    }
}
