/*
 * Creates share links for file versions. After checking the session ids and resolving the database
 * and user, it reads version ids, email ids and an application id from the JSON body. It passes
 * them to Share.CreateFileLink when at least one version id parses.
 */
using Fendetec.Artwork;
using Fendetec.Security;
using Fendetec.Util;
using Fendetec.Version5;
using Fendetec.Version5.DMS.Share;
using Fendetec.Version5.Object;
using Fendetec.Version5.Session;
using valrilio.Controllers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using Fendetec.Version5.DMS.Assets;

namespace valrilio.Controllers.dms
{
    public class ShareController : ApiController
    {
        #region Share DMS File
        [HttpPost]
        [ActionName("ShareFile")]
        public response<string> ShareFile([FromBody]request<JObject> fileData)
        {
            response<string> shareResponse = new response<string>();           
            checksession chksession = new checksession();
            karomidb db = new karomidb();
            user loggedinuser = new user();
            AssetType assettype = new AssetType();
            Share share = new Share();
            string errormessage=string.Empty;
            string shareversion = string.Empty;
            string applicationid = string.Empty;
            string emailids = string.Empty;
            List<string> emailid_List = new List<string>();
            string sharefileId = string.Empty;
            List<string> versionid_List = new List<string>();

            try
            {
                // Empty or missing ids report SESSIONDB_INVALID here, while the rendition actions
                // leave the status unset for that case.
                if (fileData.sessionid == null || fileData.sessionid == "" || fileData.companyid == null || fileData.companyid == "")
                {
                    shareResponse.requeststatus = status.SESSIONDB_INVALID;
                    shareResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return shareResponse;
                }
                chksession.getsessionbyid(fileData.sessionid, fileData.companyid, out db, out loggedinuser);
                if (db == null)
                {
                    shareResponse.requeststatus = status.SESSIONDB_INVALID;
                    shareResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return shareResponse;
                }
                if (loggedinuser == null)
                {
                    shareResponse.requeststatus = status.SESSIONDB_INVALID;
                    shareResponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    return shareResponse;
                }
                assettype.db = db;
                assettype.loggedinuser = loggedinuser;
                share.db = db;
                share.loggedinuser = loggedinuser;
                // When the body has no data object, nothing is shared and the response is returned
                // with its default fields.
                if (fileData.data != null)
                {
                    JObject  jsonarray = fileData.data;

                    sharefileId = Convert.ToString(jsonarray.SelectToken("fileId"));
                    // Convert.ToString yields the token's JSON text, such as an array of ids,
                    // which is parsed back into a list of strings below.
                    shareversion = Convert.ToString(jsonarray.SelectToken("fileVersionId"));
                    // The emailId token is serialized to JSON text and then parsed as a
                    // List<string>. For example, ["x","y"] gives a two-item list.
                    emailids = JsonConvert.SerializeObject(jsonarray.SelectToken("emailId"));
                    applicationid = Convert.ToString(jsonarray.SelectToken("applicationId"));
                    emailid_List = JsonConvert.DeserializeObject<List<string>>(emailids);
                    versionid_List = JsonConvert.DeserializeObject<List<string>>(shareversion);

                    // CreateFileLink is called only when the version list parsed and has at least
                    // one entry. For example, with ["a","b"] it is called once with both ids and
                    // the whole email list.
                    if (versionid_List != null && versionid_List.Count>0)
                    {
                        share.CreateFileLink(versionid_List, emailid_List,applicationid);
                    }
                }          

            }
            catch (Exception ex)
            {
                // Errors are logged and their message returned, but the response keeps its default
                // status, and nothing here disposes the session, database or user.
                errorlogger.logerror(ex, ex.StackTrace);
                // The exception's message is returned to the caller as errormessage.
                shareResponse.errormessage = ex.Message;
            }
            return shareResponse;
        }
        #endregion
    }
}
