using System;
using Fendetec.Util;

namespace Fendetec.Security
{
    /// <summary>
    /// The texts of status codes, from the language file global\language\status_lang.&lt;culture&gt;.txt
    /// of the install folder (keys are the codes).
    /// </summary>
    public class constants : IDisposable
    {
        #region variables
        /// <summary>The status code of a step that worked (0, as karomidb answers).</summary>
        public const int success = 0;
        private language obj_language;
        #endregion variables

        #region methods
        public void loadlanguage(string str_culture, string str_installdir)
        {
            obj_language = new language("status_lang", str_installdir + "global\\language\\", str_culture);
        }

        public string getstatustext(int int_status)
        {
            string str_text = obj_language == null ? null : obj_language.getvalue(int_status.ToString());
            return str_text ?? "Error " + int_status;
        }

        public void Dispose()
        {
            if (obj_language != null)
            {
                obj_language.Dispose();
            }
            obj_language = null;
        }
        #endregion methods
    }
}
