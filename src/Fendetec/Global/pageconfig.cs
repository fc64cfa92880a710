using System;
using System.Collections.Generic;
using System.Data;
using Fendetec.Util;

namespace Fendetec.Global
{
    /// <summary>The page settings of an object (a workflow definition's pages, held by the workflow engine) and the texts of its pages.</summary>
    public class pageconfig : IDisposable
    {
        #region variables
        private karomidb obj_db;
        private Fendetec.Security.user obj_loggedinuser;
        private Dictionary<string, string> obj_texts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        #endregion variables

        public karomidb db { set { obj_db = value; } }
        public Fendetec.Security.user loggedinuser { set { obj_loggedinuser = value; } }

        /// <summary>Loads the page texts (portal_pageconfig) of object str_objectid ("" for every object) of type str_objecttype.</summary>
        public int loadbyobjecttype(string str_objectid, string str_objecttype)
        {
            DataSet obj_ds = null;
            obj_texts.Clear();
            int int_return = obj_db.GetDataSet("select text_key, text_value from " + obj_db.datadb + "portal_pageconfig" + obj_db.nolock + "where object_id=@p0 and object_type=@p1", out obj_ds, str_objectid ?? "", str_objecttype);
            if (int_return == 0)
            {
                foreach (DataRow obj_row in obj_ds.Tables[0].Rows)
                {
                    obj_texts[obj_row["text_key"].ToString()] = obj_row["text_value"].ToString();
                }
            }
            return int_return;
        }

        /// <summary>The loaded text of str_key; the key itself when the pages hold no text for it.</summary>
        public string gettext(string str_key)
        {
            string str_text = null;
            return str_key != null && obj_texts.TryGetValue(str_key, out str_text) ? str_text : str_key;
        }

        public void Dispose()
        {
            obj_db = null;
        }
    }
}
