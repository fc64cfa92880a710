using System;
using System.Data;
using Fendetec.Util;

namespace Fendetec.DMS.SqlStorage
{
    /// <summary>
    /// A version of a file kept in the database storage (kb_version).
    /// </summary>
    public class sqlfileversion : IDisposable
    {
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        private bool bool_ifexists = false;
        private string str_versiontitle = "";
        private string str_versionno = "";

        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        public bool ifexists { get { return bool_ifexists; } }
        public string versiontitle { get { return str_versiontitle; } }
        public string versionno { get { return str_versionno; } }
        /// <summary>The version's title, as versiontitle.</summary>
        public string title { get { return str_versiontitle; } }

        /// <summary>0 when the version was found.</summary>
        public int load(string str_versionid)
        {
            DataSet obj_ds = null;
            bool_ifexists = false;
            int int_return = obj_db.GetDataSet("select versiontitle, version_no from " + obj_db.datadb + "kb_version" + obj_db.nolock + "where versionid=@p0", out obj_ds, str_versionid);
            if (int_return != 0 || obj_ds.Tables[0].Rows.Count == 0)
            {
                return -1;
            }
            bool_ifexists = true;
            str_versiontitle = obj_ds.Tables[0].Rows[0]["versiontitle"].ToString();
            str_versionno = obj_ds.Tables[0].Rows[0]["version_no"].ToString();
            return 0;
        }

        public void Dispose()
        {
            obj_db = null;
        }
    }
}
