using Fendetec.Version5.Collection;
using Fendetec.Version5.Security;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;
using System.Web.Http;
using System.Web.Script.Serialization;

namespace Fendetec.Version5.HomePage
{
    /// <summary>
    /// 
    /// This class holds the details required to display the dashboard
    /// Users, Collections
    /// 
    /// </summary>
    public class DevData
    {
        /// <summary>
        /// Public fields rather than properties; Newtonsoft.Json serializes both, so renaming any
        /// member changes the JSON key the dashboard reads.
        /// </summary>
        public List<applicationUsers> applicationList;
        public List<CollectionAttribute> collectionAttributeList;
        public List<TenantDetail> tenantList;

    }

    /// <summary>
    /// 
    /// This class holds all the information required to load the app: 
    /// Tenant details and user details
    /// 
    /// </summary>
    /// 
    public class TenantInfo
    {

        public string emailId { get; set; }
        public string tenantName { get; set; }
        public string companyName { get; set; }
        public string loginId { get; set; }
        public string userName { get; set; }
        public string contactNumber { get; set; }
        /// <summary>
        /// Kept as an int flag rather than a bool, so the JSON carries a number and any nonzero
        /// value reaches the client unchanged.
        /// </summary>
        public int pharmaFlag { get; set; }
        public int cfFlag { get; set; }

    }
}
