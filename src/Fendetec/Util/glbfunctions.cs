using System;
using System.Configuration;
using System.IO;

namespace Fendetec.Util
{
    /// <summary>
    /// Install-wide settings (appSettings of web.config) and small helpers.
    /// </summary>
    public class glbfunctions
    {
        #region methods
        /// <summary>
        /// The install folder (the site folder), ending with a path separator. appSettings "installdir"
        /// overrides the application's base folder.
        /// </summary>
        public static string karomienterprisedirectory()
        {
            string str_dir = ConfigurationManager.AppSettings["installdir"];
            if (str_dir == null || str_dir == "")
            {
                str_dir = AppDomain.CurrentDomain.BaseDirectory;
            }
            if (!str_dir.EndsWith(Path.DirectorySeparatorChar.ToString()) && !str_dir.EndsWith("\\"))
            {
                str_dir += Path.DirectorySeparatorChar;
            }
            return str_dir;
        }

        public static string defaultcompany()
        {
            return ConfigurationManager.AppSettings["defaultcompany"] ?? "";
        }

        public static string dbid()
        {
            return ConfigurationManager.AppSettings["dbid"] ?? "";
        }

        public static int debugmode()
        {
            int int_debugmode = 0;
            int.TryParse(ConfigurationManager.AppSettings["debugmode"], out int_debugmode);
            return int_debugmode;
        }

        /// <summary>
        /// A new 30 character key for a row (mails, sessions, users).
        /// </summary>
        public static string getuniquenumber(string str_seed)
        {
            return (DateTime.Now.ToString("yyMMddHHmmss") + Guid.NewGuid().ToString("N")).Substring(0, 30).ToUpper();
        }

        /// <summary>A key as getuniquenumber(str_seed) gives, for a row of obj_db.</summary>
        public static string getuniquenumber(string str_seed, karomidb obj_db)
        {
            return getuniquenumber(str_seed);
        }

        /// <summary>Text with the XML special characters written as entities, as names are kept.</summary>
        public static string encodexml(string str_text)
        {
            return str_text == null ? null : System.Security.SecurityElement.Escape(str_text);
        }

        /// <summary>The reverse of encodexml.</summary>
        public static string decodexml(string str_text)
        {
            return str_text == null ? null : str_text.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'").Replace("&amp;", "&");
        }

        /// <summary>The extension of a file name, without the dot ("" when it has none): "a.PDF" gives "PDF".</summary>
        public static string getFileExtension(string str_filename)
        {
            string str_extension = Path.GetExtension(str_filename ?? "");
            return str_extension.Length > 0 ? str_extension.Substring(1) : "";
        }

        /// <summary>A file name without its extension: "label.v2.pdf" gives "label.v2".</summary>
        public static string getfilename(string str_filename)
        {
            return Path.GetFileNameWithoutExtension(str_filename ?? "");
        }

        /// <summary>The MIME type of an extension without the dot: "pdf" gives "application/pdf".</summary>
        public static string getcontenttype(string str_extension)
        {
            return System.Web.MimeMapping.GetMimeMapping("file." + (str_extension ?? ""));
        }

        /// <summary>
        /// Text made fit for one line of a JSON answer: line breaks and tabs become spaces.
        /// </summary>
        public static string formatjson(string str_text)
        {
            return str_text == null ? null : str_text.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ').Replace('\t', ' ');
        }
        #endregion methods
    }
}
