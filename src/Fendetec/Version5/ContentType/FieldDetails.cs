/*
 * Data for one form field: its name, its control type, the properties that BuildBindXmlString
 * turns into bind attributes, and the language entries that SaveLanguage stores as tags.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Fendetec.Util;
using System.Collections.Generic;

namespace Fendetec.Version5.ContentType
{
    public class FieldDetails
    {

        public string name { get; set; }

        public string controltype { get; set; }

        public List<FieldProperty> languages { get; set; }

        public List<FieldProperty> properties { get; set; }

        /// <summary>
        /// Both lists start empty, so callers can add to them at once.
        /// </summary>
        public FieldDetails()
        {
            properties = new List<FieldProperty>();
            languages = new List<FieldProperty>();
        }

    }
    public class FieldProperty
    {
        public string name { get; set; }

        public string value { get; set; }

    }

}
