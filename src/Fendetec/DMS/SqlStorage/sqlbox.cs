using System;
using System.Data;
using Fendetec.Util;

namespace Fendetec.DMS.SqlStorage
{
    /// <summary>
    /// A box of a repository (kb_box): a tenant's part of the storage, with its root folder (the folder of the
    /// box without a parent, kb_folder).
    /// </summary>
    public class sqlbox : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        private bool bool_ifexists = false;
        private string str_id = "";
        private string str_boxfullname = "";
        #endregion variables

        #region properties
        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        public bool ifexists { get { return bool_ifexists; } }
        public string id { get { return str_id; } }
        /// <summary>The box's name after its repository's: repository/box.</summary>
        public string boxfullname { get { return str_boxfullname; } }

        /// <summary>The box's root folder, loaded (null when the box is not loaded).</summary>
        public sqlfolder rootfolder
        {
            get
            {
                string str_folderid = "";
                if (!bool_ifexists || obj_db.GetSingleValue("select folderid from " + obj_db.datadb + "kb_folder" + obj_db.nolock + "where box_id=@p0 and parent_id=''", 0, ref str_folderid, str_id) != 0)
                {
                    return null;
                }
                sqlfolder obj_folder = new sqlfolder();
                obj_folder.db = obj_db;
                obj_folder.loggedinuser = obj_loggedinuser;
                obj_folder.loadfolder(str_folderid);
                return obj_folder;
            }
        }
        #endregion properties

        #region methods
        /// <summary>Loads box str_boxid. 0 when the query ran; ifexists tells whether the box was found.</summary>
        public int load(string str_boxid)
        {
            DataSet obj_ds = null;
            bool_ifexists = false;
            int int_return = obj_db.GetDataSet("select kb_box.box_id, kb_repository.repository_name, kb_box.box_name from " + obj_db.datadb + "kb_box kb_box" + obj_db.nolock + "left join " + obj_db.datadb + "kb_repository kb_repository" + obj_db.nolock + "on kb_repository.repository_id=kb_box.repository_id where kb_box.box_id=@p0", out obj_ds, str_boxid);
            if (int_return == 0 && obj_ds.Tables[0].Rows.Count > 0)
            {
                bool_ifexists = true;
                str_id = obj_ds.Tables[0].Rows[0]["box_id"].ToString();
                str_boxfullname = obj_ds.Tables[0].Rows[0]["repository_name"] + "/" + obj_ds.Tables[0].Rows[0]["box_name"];
            }
            return int_return;
        }

        /// <summary>
        /// Loads the db's tenant's box named str_boxname, in repository str_repositoryid (in any repository when
        /// that is empty). 0 when the query ran; ifexists tells whether the box was found.
        /// </summary>
        public int loadbyname(string str_repositoryid, string str_boxname)
        {
            bool_ifexists = false;
            int int_return = obj_db.GetSingleValue("select box_id from " + obj_db.datadb + "kb_box" + obj_db.nolock + "where box_name=@p0 and tenant_id=@p1 and (@p2='' or repository_id=@p2)", 0, ref str_id, str_boxname, obj_db.tenantid, str_repositoryid ?? "");
            bool_ifexists = int_return == 0 && str_id != "";
            return int_return;
        }

        public void Dispose()
        {
            obj_db = null;
            obj_loggedinuser = null;
        }
        #endregion methods
    }
}
