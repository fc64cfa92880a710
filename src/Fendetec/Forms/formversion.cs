using System;
using System.Data;
using Fendetec.Util;

namespace Fendetec.Forms
{
    /// <summary>
    /// A version of a form (form_version): its name and the table its records are kept in.
    /// </summary>
    public class formversion : IDisposable
    {
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        private bool bool_ifexists = false;
        private string str_name = "";

        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        public bool ifexists { get { return bool_ifexists; } }
        public string name { get { return str_name; } }

        public int load(string str_versionid)
        {
            string str_found = "";
            int int_return = obj_db.GetSingleValue("select form_name from " + obj_db.datadb + "form_version" + obj_db.nolock + "where version_id=@p0", 0, ref str_found, str_versionid);
            bool_ifexists = int_return == 0 && str_found != "";
            str_name = str_found;
            return int_return;
        }

        /// <summary>Releases the loaded form.</summary>
        public void Close()
        {
            bool_ifexists = false;
            str_name = "";
        }

        public void Dispose()
        {
            obj_db = null;
        }
    }
}
