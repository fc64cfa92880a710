using System.Data;

namespace Fendetec.Util
{
    /// <summary>
    /// Settings of the db's tenant (portal_tenant): utcFlag 1 shows dates with the user's time
    /// zone name; cfrFlag 1 asks for electronic signatures in workflow steps.
    /// </summary>
    public class TenantConfig
    {
        public int utcFlag { get; private set; }
        public int cfrFlag { get; private set; }

        public void LoadTenantConfiguration(karomidb obj_db)
        {
            DataSet obj_ds = null;
            if (obj_db.GetDataSet("select utc_flag, cfr_flag from " + obj_db.sessiondb + "portal_tenant" + obj_db.nolock + "where tenant_id=@p0", out obj_ds, obj_db.tenantid) == 0 && obj_ds.Tables[0].Rows.Count > 0)
            {
                int int_value;
                int.TryParse(obj_ds.Tables[0].Rows[0]["utc_flag"].ToString(), out int_value);
                utcFlag = int_value;
                int.TryParse(obj_ds.Tables[0].Rows[0]["cfr_flag"].ToString(), out int_value);
                cfrFlag = int_value;
            }
        }
    }
}
