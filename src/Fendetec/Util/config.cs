using System;
using System.IO;
using System.Xml;

namespace Fendetec.Util
{
    /// <summary>
    /// The server config of one company: the XML file config\&lt;companyid&gt;.config in the install
    /// folder, one element per key under the root.
    /// </summary>
    public class config : IDisposable
    {
        #region variables
        private XmlDocument obj_xml;
        private string str_installdir = "";
        private string str_companyid = "";
        private string str_tenantid = "";
        #endregion variables

        #region constructor
        public config(string str_installdir, string str_tenantid, string str_companyid)
        {
            this.str_installdir = str_installdir;
            this.str_tenantid = str_tenantid ?? "";
            this.str_companyid = str_companyid ?? "";
            obj_xml = new XmlDocument();
            obj_xml.XmlResolver = null;
            obj_xml.Load(Path.Combine(Path.Combine(str_installdir, "config"), this.str_companyid + ".config"));
        }
        #endregion constructor

        #region properties
        public string installdir { get { return str_installdir; } }
        public string companyid { get { return str_companyid; } }
        public string tenantid { get { return str_tenantid; } set { str_tenantid = value; } }
        /// <summary>The tenant's name (karomidb.loadtenantdetails sets it).</summary>
        public string tenantname { get; set; }
        public string weburi { get { return getnodevalue("weburi"); } }
        public string virtualfolderpath { get { return getnodevalue("virtualfolderpath"); } }
        public string title { get { return getnodevalue("title"); } }
        public string companyname { get { return getnodevalue("companyname"); } }
        public string locale { get { return getnodevalue("locale"); } }
        public string localeid { get { return getnodevalue("localeid"); } }
        public string mailsendor { get { return getnodevalue("mailsendor"); } }
        /// <summary>How users sign in again for an e-signature (key authenticationtype).</summary>
        public string getauthenticationtype { get { return getnodevalue("authenticationtype"); } }
        #endregion properties

        #region methods
        /// <summary>The search server's URL (key solrurl; %NAME% in it is the environment variable NAME, as start.sh sets it).</summary>
        public string solrurl()
        {
            return Environment.ExpandEnvironmentVariables(getnodevalue("solrurl"));
        }

        /// <summary>
        /// The text of the key's element, or "" when the key is absent.
        /// </summary>
        public string getnodevalue(string str_key)
        {
            XmlNode obj_node = obj_xml.DocumentElement.SelectSingleNode(str_key);
            return obj_node == null ? "" : obj_node.InnerText;
        }

        /// <summary>
        /// The URL of page str_page ("/video/getthumb1.aspx") of the site for the current request's session:
        /// &lt;virtualfolderpath&gt;&lt;page&gt;?kid=&lt;session id&gt;, so that callers append their values with "&amp;".
        /// </summary>
        public string createurl(string str_page)
        {
            System.Web.HttpContext obj_context = System.Web.HttpContext.Current;
            string str_kid = obj_context == null ? "" : obj_context.Request.QueryString["kid"];
            return virtualfolderpath + str_page + "?kid=" + System.Web.HttpUtility.UrlEncode(str_kid ?? "");
        }

        /// <summary>The folder of temporary files (key tempfolderpath, from the install folder unless rooted).</summary>
        public string tempfolderpath()
        {
            return Path.Combine(str_installdir, getnodevalue("tempfolderpath").Replace('\\', Path.DirectorySeparatorChar));
        }

        /// <summary>The folder of temporary files under its other name: the same folder as tempfolderpath().</summary>
        public string karomienterprisetemppath()
        {
            return tempfolderpath();
        }

        /// <summary>The install folder (the site folder), as glbfunctions.karomienterprisedirectory() gives it.</summary>
        public string karomienterprisedirectory()
        {
            return str_installdir;
        }

        /// <summary>The URL of the tenant's search core: key solrurl, then the tenant id.</summary>
        public string solrtenanturl()
        {
            return solrurl().TrimEnd('/') + "/" + str_tenantid;
        }

        /// <summary>
        /// Checks a value from the client, as WorkflowConversion.checkinput does: an empty value is refused when
        /// bool_isempty, and so is one longer than int_maxlength. Answers errorval.returnval.inputvalid (0) or
        /// inputinvalid (30000).
        /// </summary>
        public int checkinput(string str_input, bool bool_isempty, int int_maxlength = 0)
        {
            if (str_input == null || str_input.Trim() == "")
            {
                return bool_isempty ? (int)errorval.returnval.inputinvalid : (int)errorval.returnval.inputvalid;
            }
            if (int_maxlength > 0 && str_input.Length > int_maxlength)
            {
                return (int)errorval.returnval.inputinvalid;
            }
            return (int)errorval.returnval.inputvalid;
        }

        public void Dispose()
        {
            obj_xml = null;
        }
        #endregion methods
    }
}
