/*
 * Sets per-language texts of tags for one object, named by the objectid and objecttype setters.
 * add deletes any existing row for that object, type, tag and language, then inserts the new text
 * only when the delete returned 0. db, objectid and objecttype must be set before add is called.
 */
using System;
using Fendetec.Util;

namespace Fendetec.Global
{
    /// <summary>The texts of the tags of an object (a form version's field names) in each language (portal_globaltagbytag).</summary>
    public class globaltagbytag : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        private string str_objectid = "";
        private string str_objecttype = "";
        #endregion variables

        #region properties
        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }
        public string objectid { set { str_objectid = value; } }
        public string objecttype { set { str_objecttype = value; } }
        #endregion properties

        #region methods
        /// <summary>Sets the text of tag str_tagname in language str_language (a culture, de-DE) to str_value.</summary>
        public int add(string str_tagname, string str_language, string str_value)
        {
            // Deleting first keeps one row per object, type, tag and language, so a second add
            // with the same keys replaces the text instead of adding another row.
            int int_return = obj_db.Execute("delete from " + obj_db.datadb + "portal_globaltagbytag where object_id=@p0 and object_type=@p1 and tag_name=@p2 and language=@p3", str_objectid, str_objecttype, str_tagname, str_language);
            if (int_return == 0)
            {
                int_return = obj_db.Execute("insert into " + obj_db.datadb + "portal_globaltagbytag (object_id, object_type, tag_name, language, tag_value) values (@p0, @p1, @p2, @p3, @p4)", str_objectid, str_objecttype, str_tagname, str_language, str_value);
            }
            // The delete's code when it failed, otherwise the insert's code.
            return int_return;
        }

        public void Dispose()
        {
            obj_db = null;
        }
        #endregion methods
    }
}
