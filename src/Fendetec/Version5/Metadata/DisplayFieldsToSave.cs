/*
 * Carries display-field settings to save, along with the application, user and tenant ids; the
 * constructor fills all three members.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net.Http;

namespace Fendetec.Version5.Metadata
{
    public class DisplayFieldsToSave
    {

        public DisplayFieldsToSave()
        {
            fields = new List<DisplayFieldDetails>();
            field = new DisplayFieldDetails();
            application = new ApplicationDetails();
        }
        public List<DisplayFieldDetails> fields { get; set; }

        public DisplayFieldDetails field { get; set; }

        public ApplicationDetails application { get; set; }


        /// <summary>
        /// This nested type hides the namespace-level DisplayFieldDetails, so fields and field hold
        /// displayType and assetTypeList rather than columnName or value; assetTypeList starts
        /// null.
        /// </summary>
        public class DisplayFieldDetails
        {
            public DisplayType displayType { get; set; }

            public List<string> assetTypeList { get; set; }

            public string metadataId { get; set; }

            public string position { get; set; }

        }

        public class ApplicationDetails
        {
            public string userKid { get; set; }

            public string applicationId { get; set; }

            public string tenantId { get; set; }
        }
    }

   
}
