using System;
using Fendetec.Util;

namespace Fendetec.DMS.SqlStorage
{
    /// <summary>
    /// The metadata of a DMS object for a content type: the model XML of the form data kb_contentdatalink links to the
    /// object, or, for an object without its own, the model of the content type's form (its default values).
    /// </summary>
    public class metadata : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        private string str_dataxml = "";
        #endregion variables

        #region properties
        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        public string repositoryid { get; set; }
        public string objectid { get; set; }
        public string objecttype { get; set; }
        public string contenttypeid { get; set; }
        public string dataxml { get { return str_dataxml; } }
        #endregion properties

        #region methods
        public int load()
        {
            str_dataxml = "";
            int int_return = obj_db.GetSingleValue("select form_data_master.model_xml from " + obj_db.datadb + "kb_contentdatalink" + obj_db.nolock + "inner join " + obj_db.datadb + "form_data_master" + obj_db.nolock +
                "on form_data_master.master_id=kb_contentdatalink.master_id where kb_contentdatalink.item_id=@p0 and kb_contentdatalink.item_type=@p1", 0, ref str_dataxml, objectid, objecttype);
            if (int_return == 0 && str_dataxml == "")
            {
                int_return = obj_db.GetSingleValue("select form_version.form_model from " + obj_db.datadb + "kb_contenttype_items" + obj_db.nolock + "inner join " + obj_db.datadb + "form_version" + obj_db.nolock +
                    "on form_version.version_id=kb_contenttype_items.item_id where kb_contenttype_items.content_typeid=@p0", 0, ref str_dataxml, contenttypeid);
            }
            return int_return;
        }

        public void Dispose()
        {
            obj_db = null;
        }
        #endregion methods
    }
}
