using System;
using System.Data;
using Fendetec.Util;

namespace Fendetec.DMS
{
    /// <summary>
    /// A processing profile (kb_profilemaster): the settings (an XML &lt;setting&gt;) an asset processor converts a file
    /// with, such as its watermark or resolution; isenable 1 offers it to convertors.
    /// </summary>
    public class profilemaster : IDisposable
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
        public string id { get { return obj_row == null ? null : obj_row["profile_id"].ToString(); } }
        #endregion properties

        #region methods
        /// <summary>Loads the tenant's profile; -1 when it has none of that id.</summary>
        public int load(string str_profileid)
        {
            DataSet obj_ds = null;
            obj_row = null;
            int int_return = obj_db.GetDataSet("select profile_id, profile_name, assetprocessorid, settings, isenable from " + obj_db.datadb + "kb_profilemaster" + obj_db.nolock + "where profile_id=@p0 and tenant_id=@p1", out obj_ds, str_profileid, obj_db.tenantid);
            if (int_return == 0 && obj_ds.Tables[0].Rows.Count > 0)
            {
                obj_row = obj_ds.Tables[0].Rows[0];
            }
            return int_return == 0 && obj_row == null ? -1 : int_return;
        }

        /// <summary>Adds a profile of processor str_processorid; 8001 when the tenant has a profile of that name. str_profileid is the new one's id.</summary>
        public int add(string str_profilename, string str_processorid, string str_settings, int int_enable, ref string str_profileid)
        {
            string str_count = "";
            int int_return = obj_db.GetSingleValue("select count(*) from " + obj_db.datadb + "kb_profilemaster" + obj_db.nolock + "where profile_name=@p0 and tenant_id=@p1", 0, ref str_count, str_profilename, obj_db.tenantid);
            if (int_return == 0 && str_count != "0")
            {
                return 8001;
            }
            if (int_return == 0)
            {
                str_profileid = glbfunctions.getuniquenumber("PROFILE");
                int_return = obj_db.Execute("insert into " + obj_db.datadb + "kb_profilemaster (profile_id, profile_name, assetprocessorid, settings, isenable, tenant_id) values (@p0, @p1, @p2, @p3, @p4, @p5)",
                    str_profileid, str_profilename, str_processorid, str_settings, int_enable, obj_db.tenantid);
            }
            return int_return == 0 ? load(str_profileid) : int_return;
        }

        /// <summary>Renames the loaded profile and replaces its settings and enabled flag.</summary>
        public int edit(string str_profilename, string str_settings, int int_enable)
        {
            if (!ifexists)
            {
                return -1;
            }
            int int_return = obj_db.Execute("update " + obj_db.datadb + "kb_profilemaster set profile_name=@p0, settings=@p1, isenable=@p2 where profile_id=@p3", str_profilename, str_settings, int_enable, id);
            return int_return == 0 ? load(id) : int_return;
        }

        public int delete()
        {
            if (!ifexists)
            {
                return -1;
            }
            int int_return = obj_db.Execute("delete from " + obj_db.datadb + "kb_profilemaster where profile_id=@p0", id);
            if (int_return == 0)
            {
                obj_row = null;
            }
            return int_return;
        }

        public void Dispose()
        {
            obj_db = null;
            obj_row = null;
        }
        #endregion methods
    }
}
