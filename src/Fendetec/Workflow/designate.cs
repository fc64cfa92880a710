using System;
using System.Data;
using Fendetec.Util;

namespace Fendetec.Workflow
{
    /// <summary>
    /// A delegation (out of office): while it is active, from fromdate to todate, the work of its creator on the
    /// requests of one definition (itemid) goes to the users it is assigned to. The delegation is its row in
    /// wf_user_schedule, its users are in wf_user_schedule_allot.
    /// </summary>
    public class designate : IDisposable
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
        public string id { get { return value("schedule_id"); } }
        /// <summary>The user whose work is delegated.</summary>
        public string creator { get { return value("user_kid"); } }
        public string fromdate { get { return value("from_date"); } }
        public string todate { get { return value("to_date"); } }
        /// <summary>The definition whose requests are delegated.</summary>
        public string itemid { get { return value("item_id"); } }
        public int isactivate { get { int int_value; int.TryParse(value("isactivate"), out int_value); return int_value; } }
        #endregion properties

        #region methods
        public int load(string str_scheduleid)
        {
            DataSet obj_ds = null;
            obj_row = null;
            int int_return = obj_db.GetDataSet("select schedule_id, user_kid, from_date, to_date, item_id, isactivate from " + obj_db.datadb + "wf_user_schedule" + obj_db.nolock + "where schedule_id=@p0", out obj_ds, str_scheduleid);
            if (int_return == 0 && obj_ds.Tables[0].Rows.Count > 0)
            {
                obj_row = obj_ds.Tables[0].Rows[0];
            }
            return int_return;
        }

        /// <summary>Adds a delegation of str_userkid's work on the requests of str_itemid; its id comes back in str_newid.</summary>
        public int add(string str_userkid, string str_fromdate, string str_todate, string str_itemid, int int_isactivate, ref string str_newid)
        {
            string str_id = glbfunctions.getuniquenumber(str_userkid);
            int int_return = obj_db.Execute("insert into " + obj_db.datadb + "wf_user_schedule (schedule_id, user_kid, from_date, to_date, item_id, isactivate, created_by, created_date) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, getdate())", str_id, str_userkid, asdate(str_fromdate), asdate(str_todate), str_itemid, int_isactivate, obj_loggedinuser.user_kid);
            if (int_return == 0)
            {
                str_newid = str_id;
            }
            return int_return;
        }

        /// <summary>Changes the loaded delegation.</summary>
        public int edit(string str_userkid, string str_fromdate, string str_todate, string str_itemid, int int_isactivate)
        {
            return obj_db.Execute("update " + obj_db.datadb + "wf_user_schedule set user_kid=@p1, from_date=@p2, to_date=@p3, item_id=@p4, isactivate=@p5 where schedule_id=@p0", id, str_userkid, asdate(str_fromdate), asdate(str_todate), str_itemid, int_isactivate);
        }

        /// <summary>Deletes the loaded delegation with its users.</summary>
        public int delete()
        {
            int int_return = truncateusers(id);
            if (int_return == 0)
            {
                int_return = obj_db.Execute("delete from " + obj_db.datadb + "wf_user_schedule where schedule_id=@p0", id);
            }
            return int_return;
        }

        /// <summary>Assigns the users of str_userkids (comma separated) to delegation str_scheduleid.</summary>
        public int assignusers(string str_scheduleid, string str_userkids)
        {
            int int_return = 0;
            foreach (string str_userkid in (str_userkids ?? "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int_return = obj_db.Execute("insert into " + obj_db.datadb + "wf_user_schedule_allot (schedule_id, alloted_userid) values (@p0, @p1)", str_scheduleid, str_userkid.Trim());
                if (int_return != 0)
                {
                    break;
                }
            }
            return int_return;
        }

        /// <summary>Removes the users of delegation str_scheduleid.</summary>
        public int truncateusers(string str_scheduleid)
        {
            return obj_db.Execute("delete from " + obj_db.datadb + "wf_user_schedule_allot where schedule_id=@p0", str_scheduleid);
        }

        /// <summary>The users of the loaded delegation (alloted_userid).</summary>
        public int getAssignedUsers(ref DataSet obj_ds)
        {
            return obj_db.GetDataSet("select alloted_userid from " + obj_db.datadb + "wf_user_schedule_allot" + obj_db.nolock + "where schedule_id=@p0", out obj_ds, id);
        }

        private string value(string str_column)
        {
            return obj_row == null || obj_row[str_column] == DBNull.Value ? null : obj_row[str_column].ToString();
        }

        private static object asdate(string str_date)
        {
            DateTime obj_date;
            return DateTime.TryParse(str_date, out obj_date) ? (object)obj_date : str_date;
        }

        public void Dispose()
        {
            obj_db = null;
            obj_row = null;
        }
        #endregion methods
    }
}
