/*
 * Loads one report by id for the user set in loggedinuser, and the same query works out whether
 * that user may open it. Both db and loggedinuser must be set before load, which reads the user's
 * user_kid.
 */
using System;
using System.Data;
using Fendetec.Util;

namespace Fendetec.Application
{
    /// <summary>
    /// A report filed in a module tree (portal_sys_reports). Access type 0 opens it to every user;
    /// otherwise the user needs a right on it (portal_objectsecurity).
    /// </summary>
    public class clientreport : IDisposable
    {
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        private bool bool_ifexists = false;
        private bool bool_hasaccess = false;
        private string str_name = "";
        private string str_reporturl = "";

        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        public bool ifexists { get { return bool_ifexists; } }
        public bool hasaccess { get { return bool_hasaccess; } }
        public string name { get { return str_name; } }
        public string reporturl { get { return str_reporturl; } }

        public int load(string str_reportid)
        {
            DataSet obj_ds = null;
            // The subquery counts this user's portal_objectsecurity rows for the report and
            // returns the count as the rights column.
            int int_return = obj_db.GetDataSet("select report_name, report_url, access_type, (select count(*) from " + obj_db.datadb + "portal_objectsecurity where objectid=report_id and user_kid=@p1) as rights from " + obj_db.datadb + "portal_sys_reports" + obj_db.nolock + "where report_id=@p0", out obj_ds, str_reportid, obj_loggedinuser.user_kid);
            // The fields change only when a row is found; a non-zero int_return is passed back as
            // it is.
            if (int_return == 0 && obj_ds.Tables[0].Rows.Count > 0)
            {
                DataRow obj_row = obj_ds.Tables[0].Rows[0];
                bool_ifexists = true;
                str_name = obj_row["report_name"].ToString();
                str_reporturl = obj_row["report_url"].ToString();
                // Example: access_type 2 with rights 0 gives no access, while access_type 2 with
                // rights 1, or access_type 0 with rights 0, gives access.
                bool_hasaccess = obj_row["access_type"].ToString() == "0" || obj_row["rights"].ToString() != "0";
            }
            return int_return;
        }

        public void Dispose()
        {
            obj_db = null;
        }
    }
}
