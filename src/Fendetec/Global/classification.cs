using System;
using Fendetec.Util;

namespace Fendetec.Global
{
    /// <summary>The terms metadata fields are classified by (portal_classification); a field's classification names its search facet.</summary>
    public class classification : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        #endregion variables

        #region properties
        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        #endregion properties

        #region methods
        /// <summary>
        /// Adds classification str_name, its facet named after it; a name already kept is not added again and
        /// str_classificationid is its id. The other attributes (synonyms, parent, level, translation, language,
        /// reference, abbreviation, meta tags, viewable, properties, url, description, keywords, expiry) are
        /// attributes this install keeps no column for and are taken as given.
        /// </summary>
        public int add(string str_name, string str_synonyms, string str_parentid, int int_level, int int_translate, string str_language, string str_reference, string str_abbreviation, string str_metatag, int int_viewable, string str_properties, string str_url, string str_metadesc, string str_keywords, int int_expired, out string str_classificationid)
        {
            str_classificationid = "";
            int int_return = obj_db.GetSingleValue("select classification_id from " + obj_db.datadb + "portal_classification" + obj_db.nolock + "where classification_name=@p0", 0, ref str_classificationid, str_name);
            if (int_return == 0 && str_classificationid == "")
            {
                str_classificationid = glbfunctions.getuniquenumber("CLASSIFICATION");
                int_return = obj_db.Execute("insert into " + obj_db.datadb + "portal_classification (classification_id, classification_name, facet_name) values (@p0, @p1, @p1)", str_classificationid, str_name);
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
