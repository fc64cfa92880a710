/*
 * Plain data-holder classes for rendition settings, with no methods and no shared state. Each
 * class whose name ends in listDetails wraps a List of one matching detail class. Most detail
 * classes pair an id with a name, both as strings. The only logic is in the wrapper constructors,
 * which create an empty list so callers can add items at once without a null check.
 * renditiondetail gathers in one object the ids chosen for a single rendition.
 */
using System.Web;
using System.Web.Services;

using System.Data.SqlClient;
using System.Collections.Generic;

namespace Fendetec.Version5.DMS.Rendition
{
    public class documenttypelistDetails
    {
        /// <summary>
        /// The setter is public, so a caller can replace this list or set it to null. The empty
        /// list from the constructor only holds until that happens.
        /// </summary>
        public List<documenttypeDetail> doctypelist { get; set; }
        /// <summary>
        /// Starts the list empty rather than null, so adding to or looping over a new instance
        /// works with no extra set-up. The other list wrappers below do the same.
        /// </summary>
        public documenttypelistDetails()
        {
            doctypelist = new List<documenttypeDetail>();
        }

    }
    public class documenttypeDetail
    {
        public string doc_id { get; set; }
        public string doc_name { get; set; }
        public string doc_type { get; set; }
        


      
    }

    public class useraccesstypelistDetails
    {
        public List<useraccesstypeDetail> useraccesstypelist { get; set; }
        public useraccesstypelistDetails()
        {
            useraccesstypelist = new List<useraccesstypeDetail>();
        }

    }
    public class useraccesstypeDetail
    {
        public string accesstype_id { get; set; }
        public string accesstype_name { get; set; }
       
    }

    public class renditiontypelistDetails
    {
        public List<renditiontypeDetail> renditiontypelist { get; set; }
        public renditiontypelistDetails()
        {
            renditiontypelist = new List<renditiontypeDetail>();
        }

    }
    public class renditiontypeDetail
    {
        public string type_id { get; set; }
        public string type_name { get; set; }

    }
    public class viewerlistDetails
    {
        public List<viewerDetail> viewerlist { get; set; }
        public viewerlistDetails()
        {
            viewerlist = new List<viewerDetail>();
        }

    }
    public class viewerDetail
    {
        public string viewer_id { get; set; }
        public string viewer_name { get; set; }

    }
    public class finegrainlistDetails
    {
        public List<finegrainDetail> finegrainlist { get; set; }
        public finegrainlistDetails()
        {
            finegrainlist = new List<finegrainDetail>();
        }

    }
    public class finegrainDetail
    {
        public string permission_id { get; set; }
        public string permission_name { get; set; }
        /// <summary>
        /// Unlike the id and name fields, these two are ints, so they start at 0 when never
        /// assigned.
        /// </summary>
        public int inputcontent { get; set; }
        public int outputcontent { get; set; }
      

    }
    /// <summary>
    /// Every id here is kept as a string, so any numeric check or conversion is left to the code
    /// that reads or writes these values.
    /// </summary>
    public class renditiondetail
    {
        public string renditionid { get; set; }
        public string renditionname { get; set; }
        public string documentid { get; set; }
        public string convertorid { get; set; }
        public string useraccesstype { get; set; }
        public string viewerid { get; set; }
        public string renditiontype { get; set; }
        /// <summary>
        /// View, download and share each have an input and an output field, stored as strings.
        /// </summary>
        public string viewintput { get; set; }
        public string viewoutput { get; set; }
        public string downloadinput { get; set; }
        public string downloadoutput { get; set; }
        public string shareinput { get; set; }
        public string shareoutput { get; set; }
        public string repositoryid { get; set; }
        public string boxid { get; set; }
    }
    public class convertorlistDetails
    {
        public List<convertorDetail> convertorlist { get; set; }
        public convertorlistDetails()
        {
            convertorlist = new List<convertorDetail>();
        }

    }
    public class convertorDetail
    {
        public string convertor_id { get; set; }
        public string convertor_name { get; set; }

    }

    /// <summary>
    /// Holds only an access type and a rendition id, both strings.
    /// </summary>
    public class renditionqsdata
    {
        public string accesstype { get; set; }
        public string renditionid { get; set; }
    }

    public class repositorylistDetails
    {
        public List<repositorylistDetail> replist { get; set; }
        public repositorylistDetails()
        {
            replist = new List<repositorylistDetail>();
        }

    }
    public class repositorylistDetail
    {
        /// <summary>
        /// These names are used as they stand. Renaming them changes the public member names that
        /// callers bind to.
        /// </summary>
        public string reposiotory_id { get; set; }
        public string reposiotory_name { get; set; }

    }

    public class boxlistDetails
    {
        public List<boxlistDetail> boxlist { get; set; }
        public boxlistDetails()
        {
            boxlist = new List<boxlistDetail>();
        }

    }
    public class boxlistDetail
    {
        public string box_id { get; set; }
        public string box_name { get; set; }

    }

   

 }
