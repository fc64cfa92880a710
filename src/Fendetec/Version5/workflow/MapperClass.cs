/*
 * Holds one document mapping as plain public string fields: a mapping name and ids, a Source that
 * says where the document comes from (package, form, file, folder, repository and box), and a
 * Target that gives the destination form, location and content type.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using Newtonsoft.Json;
using System.Web.Script.Serialization;


namespace Fendetec.Version5.workflow
{
    public class MapperClass
    {
        

        
        public string mappingname;
        public string mappingformversionid;
        public string mappingid;
        public Source source;
        public Target target;

        /// <summary>
        /// Both parts are created here, so source and target are non-null after construction unless
        /// a caller reassigns them.
        /// </summary>
        public MapperClass()
        {
            source = new Source();
            target = new Target();
        }
    }

    public class Source
    {
        public string rowid;
        public string packageid;
        public string doclookupname;
        public string formversionid;
        public string formname;
        public string fileid;
        public string folderid;
        public string repositoryid;
        public string boxid;
        public Source() 
        {
        }
    }

    public class Target
    {

        public string formname;
        public string formversionid;
        public string folderid;
        public string repositoryid;
        public string boxid;
        public string contenttypeid;
        public string contenttype;
        public Target()
        {
        }
    }
   
}
