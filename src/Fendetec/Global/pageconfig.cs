using System;
using Fendetec.Util;

namespace Fendetec.Global
{
    /// <summary>The page settings of an object (a workflow definition's pages); held by the workflow engine.</summary>
    public class pageconfig : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        private language obj_language;
        #endregion variables

        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }

        /// <summary>
        /// Loads the texts of the pages of object type str_objecttype, in the user's language: the language file
        /// pageconfig_&lt;objecttype&gt; in languages\pageconfig\.
        /// </summary>
        public int loadbyobjecttype(string str_objectid, string str_objecttype)
        {
            obj_language = new language("pageconfig_" + str_objecttype, obj_db.serverconfig.installdir + "\\languages\\pageconfig\\", obj_loggedinuser.userculture);
            return 0;
        }

        /// <summary>The text of key str_key (the key itself when the pages have no text for it).</summary>
        public string gettext(string str_key)
        {
            string str_text = obj_language == null ? null : obj_language.getvalue(str_key);
            return str_text ?? str_key;
        }

        public void Dispose()
        {
            obj_db = null;
            obj_language = null;
        }
    }
}
