using System;
using System.Data;
using Fendetec.Util;

namespace Fendetec.Forms
{
    /// <summary>
    /// What the logged-in user may do with the records of a form version: the primary permissions
    /// (Fendetec.Version5.Security.FormSecurity: 1 read, 2 write, 4 modify, 8 full control) that the rights on the
    /// version's form give him (appl_security, through his rows of portal_objectsecurity). A record must be of the
    /// form version to be read, written or deleted.
    /// </summary>
    public class resolvesecurity : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        private string str_formversionid = "";
        #endregion variables

        #region properties
        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        public string formversionid { set { str_formversionid = value ?? ""; } }
        #endregion properties

        #region methods
        /// <summary>May add records: write or full control.</summary>
        public int check_create(ref bool bool_allowed)
        {
            return check("", 2 | 8, ref bool_allowed);
        }

        /// <summary>May read the record: any permission.</summary>
        public int check_read(string str_masterid, ref bool bool_allowed)
        {
            return check(str_masterid, 1 | 2 | 4 | 8, ref bool_allowed);
        }

        /// <summary>May change the record: modify or full control.</summary>
        public int check_write(string str_masterid, ref bool bool_allowed)
        {
            return check(str_masterid, 4 | 8, ref bool_allowed);
        }

        /// <summary>May delete the record: full control.</summary>
        public int check_delete(string str_masterid, ref bool bool_allowed)
        {
            return check(str_masterid, 8, ref bool_allowed);
        }

        private int check(string str_masterid, int int_needed, ref bool bool_allowed)
        {
            DataSet obj_ds = null;
            bool_allowed = false;
            int int_return = obj_db.GetDataSet("select appl_security.Primary_perm from " + obj_db.datadb + "form_version" + obj_db.nolock +
                "inner join " + obj_db.datadb + "appl_security" + obj_db.nolock + "on appl_security.object_id=form_version.form_id" +
                " inner join " + obj_db.datadb + "portal_objectsecurity" + obj_db.nolock + "on portal_objectsecurity.objectid=appl_security.object_id and portal_objectsecurity.instance_id=appl_security.Security_id and portal_objectsecurity.user_kid=@p1" +
                " where form_version.version_id=@p0 and (@p2='' or exists (select master_id from " + obj_db.datadb + "form_data_master where master_id=@p2 and form_version_id=@p0))",
                out obj_ds, str_formversionid, obj_loggedinuser.user_kid, str_masterid ?? "");
            for (int i = 0; int_return == 0 && i < obj_ds.Tables[0].Rows.Count; i++)
            {
                int int_permission;
                if (int.TryParse(obj_ds.Tables[0].Rows[i][0].ToString(), out int_permission) && (int_permission & int_needed) != 0)
                {
                    bool_allowed = true;
                }
            }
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
