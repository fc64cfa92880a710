/*
 * Input to AddNewField: the ids of the form to extend and the field to append.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Fendetec.Util;

namespace Fendetec.Version5.ContentType
{
    public class MetadataDetails
    {
        public ParentElements parentElements { get; set; }

        public FieldDetails field { get; set; }

        /// <summary>
        /// Both members exist from construction, so callers can set their properties directly.
        /// </summary>
        public MetadataDetails()
        {
            parentElements = new ParentElements();
            field = new FieldDetails();
        }

    }
    

}
