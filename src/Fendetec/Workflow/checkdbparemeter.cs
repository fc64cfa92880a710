using System;
using System.Data;
using System.Xml;
using Fendetec.Util;

namespace Fendetec.Workflow
{
    /// <summary>
    /// Keeps the read-only elements of a step's forms as they were in the database: a submitted form cannot change the
    /// elements its activity may not change (package.getdbreadonly).
    /// </summary>
    public class checkdbparemeter : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        #endregion variables

        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }

        /// <summary>
        /// str_updatedxml gets str_formxml with each element of obj_readonly (form_name: the id of its instance,
        /// element_id) as str_oldxml has it.
        /// </summary>
        public int setreadonly(DataSet obj_readonly, string str_formxml, string str_oldxml, ref string str_updatedxml)
        {
            str_updatedxml = str_formxml;
            if (obj_readonly == null || obj_readonly.Tables.Count == 0 || obj_readonly.Tables[0].Rows.Count == 0)
            {
                return 0;
            }
            try
            {
                XmlDocument obj_form = new XmlDocument();
                XmlDocument obj_old = new XmlDocument();
                obj_form.XmlResolver = null;
                obj_old.XmlResolver = null;
                obj_form.LoadXml(str_formxml);
                obj_old.LoadXml(str_oldxml);
                foreach (DataRow obj_row in obj_readonly.Tables[0].Rows)
                {
                    string str_path = "//instance[@id='" + obj_row["form_name"].ToString().Replace("'", "") + "']/" + obj_row["element_id"];
                    XmlNode obj_new = obj_form.SelectSingleNode(str_path);
                    XmlNode obj_kept = obj_old.SelectSingleNode(str_path);
                    if (obj_new != null && obj_kept != null)
                    {
                        obj_new.InnerXml = obj_kept.InnerXml;
                    }
                }
                str_updatedxml = obj_form.OuterXml;
                return 0;
            }
            catch (Exception ex)
            {
                obj_db.logerror(ex, "Fendetec.Workflow.checkdbparemeter.setreadonly", "");
                return -1;
            }
        }

        public void Dispose()
        {
            obj_db = null;
        }
    }
}
