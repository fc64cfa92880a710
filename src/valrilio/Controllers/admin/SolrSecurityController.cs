/*
 * Exposes an admin POST action that turns a caller's session into a database handle and user, then
 * runs a Solr query parse with them. The solr object gets db and loggedinuser only after both pass
 * their null checks, and the caller learns only whether it worked.
 */
using System;
using System.Web.Http;
using Fendetec.Artwork;
using Fendetec.Security;
using Fendetec.Util;
using Fendetec.Version5.Session;
using Fendetec.Version5.Solr;
using Collection = Fendetec.Version5.Collection;

namespace valrilio.Controllers.admin
{
    public class SolrSecurityController : ApiController
    {
     [HttpPost]  
        [ActionName("SolrQuery")]
        public response<Collection.CollectionType> SolrQuery(
        [FromBody] request<object> collectionMessage)
        {
            response<Collection.CollectionType> collectionResponse = new response<Collection.CollectionType>();

            checksession check = new checksession();

            solr solr = new solr();

            karomidb db;
            user loggedinuser;

            try
            {
                // Both out values come from the session lookup. A null request body makes this
                // line throw, which lands in the catch below.
                check.getsessionbyid(collectionMessage.sessionid, collectionMessage.companyid, out db,
                    out loggedinuser);

                if (db == null)
                {
                    collectionResponse.requeststatus = status.nok;
                    collectionResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return collectionResponse;
                }

                // The database check runs first, so a response carries at most one of the two
                // error codes.
                if (loggedinuser == null)
                {
                    collectionResponse.requeststatus = status.nok;
                    collectionResponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    return collectionResponse;
                }

                solr.db = db;
                solr.loggedinuser = loggedinuser;
                // Only a zero return counts as ok; any other value, such as 1 or -1, becomes nok
                // with no error message.
                collectionResponse.requeststatus = solr.ParseQuery() == 0 ? status.ok : status.nok;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and reported to the caller as a failed request.
                errorlogger.logerror(ex, ex.StackTrace);
                collectionResponse.requeststatus = status.nok;
                collectionResponse.errormessage = ex.Message;
            }
            // After a query this response carries its status (ok or nok) and no data.
            return collectionResponse;
        }
    }
}
