/*
 * Builds the list of collection attributes that the logged-in user's tenant can group users by,
 * each wrapped as a usermodules object that reads and writes object rights. db and loggedinuser
 * must be set before getmodules, which takes the tenant id from loggedinuser.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Fendetec.Util;

namespace Fendetec.Security
{
    /// <summary>
    /// The user modules of the tenant: the collection attributes (portal_collection_attribute_master) by whose lists a
    /// participant or security item may name users.
    /// </summary>
    public class usermodulelist : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private user obj_loggedinuser;
        private List<usermodules> obj_items = new List<usermodules>();
        #endregion variables

        #region properties
        public karomidb db { set { obj_db = value; } }
        public user loggedinuser { set { obj_loggedinuser = value; } }
        public ICollection items { get { return obj_items; } }
        #endregion properties

        #region methods
        /// <summary>Loads the tenant's modules into items; 0 when done.</summary>
        public int getmodules()
        {
            DataSet obj_ds = null;
            // Cleared first, so a repeated call or a failed query leaves no modules from an
            // earlier call.
            obj_items.Clear();
            // Rows with tenant 'ALL' are attributes shared by every tenant and are listed together
            // with the tenant's own, by name.
            int int_return = obj_db.GetDataSet("select attributename from " + obj_db.datadb + "portal_collection_attribute_master" + obj_db.nolock + "where tenant_id in (@p0, 'ALL') order by attributename", out obj_ds, obj_loggedinuser.tenantid);
            if (int_return == 0)
            {
                foreach (DataRow obj_row in obj_ds.Tables[0].Rows)
                {
                    usermodules obj_module = new usermodules();
                    // Each module keeps its own reference to this list's db and logged-in user;
                    // Dispose of the list clears only the list's references.
                    obj_module.db = obj_db;
                    obj_module.loggedinuser = obj_loggedinuser;
                    obj_module.attributename = obj_row["attributename"].ToString();
                    obj_items.Add(obj_module);
                }
            }
            return int_return;
        }

        public void Dispose()
        {
            obj_items.Clear();
            obj_db = null;
            obj_loggedinuser = null;
        }
        #endregion methods
    }
}
