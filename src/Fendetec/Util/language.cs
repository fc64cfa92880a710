/*
 * Loads one language's texts from a KEY=text file into a case-insensitive dictionary, once, in the
 * constructor, and answers lookups by key. A file that cannot be read leaves the dictionary empty,
 * so every lookup then gives null.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Fendetec.Util
{
    /// <summary>
    /// The texts of one language file: &lt;folder&gt;&lt;name&gt;.&lt;locale&gt;.txt, one KEY=text per line
    /// (lines starting with # are comments). getvalue gives null for a key that is absent.
    /// </summary>
    public class language : IDisposable
    {
        #region variables
        private Dictionary<string, string> obj_texts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        #endregion variables

        #region constructor
        public language(string str_name, string str_folder, string str_locale)
        {
            try
            {
                // str_folder is joined as it is, so it must end with a separator: folder "lang\",
                // name "menu" and locale "en" give lang/menu.en.txt on Linux.
                string str_file = (str_folder ?? "").Replace('\\', Path.DirectorySeparatorChar) + str_name + "." + str_locale + ".txt";
                foreach (string str_line in File.ReadAllLines(str_file))
                {
                    int int_pos = str_line.IndexOf('=');
                    // A line with no = or with = first (an empty key) is skipped, and a later
                    // duplicate key replaces the earlier text.
                    if (int_pos > 0 && !str_line.StartsWith("#"))
                    {
                        obj_texts[str_line.Substring(0, int_pos).Trim()] = str_line.Substring(int_pos + 1).Trim();
                    }
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "language " + str_name);
            }
        }
        #endregion constructor

        #region methods
        public string getvalue(string str_key)
        {
            string str_value = null;
            obj_texts.TryGetValue(str_key, out str_value);
            return str_value;
        }

        public void Dispose()
        {
            obj_texts = null;
        }
        #endregion methods
    }
}
