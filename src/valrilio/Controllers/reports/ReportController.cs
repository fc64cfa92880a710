/*
 * Exposes HTTP POST actions that turn a session-scoped request into chart axes, lists or
 * reject-reason data taken from a Reports object. Every action runs the same pipeline. It rejects
 * a request whose sessionid or companyid is null or empty, then resolves the session through
 * checksession.getsessionbyid into a karomidb connection and a user, and checks both. It then
 * checks the request data, hands the connection and user to a Reports instance, and maps the
 * integer codes that Reports returns onto a response. A code of 0 gives status.success with data
 * attached; any other code gives status.fail with that code in errorcode. Null or empty data gives
 * errorcode 10101, and an exception is logged and its message returned. Each finally block closes
 * the connection and disposes the session checker, user and Reports object on every exit path.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Fendetec.Artwork;
using Fendetec.Util;
using Fendetec.Version5.Session;
using Fendetec.Security;
using Fendetec.Version5.Reports;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace valrilio.Controllers.reports
{
    /// <summary>
    /// Declares no fields. Each action builds its own response, session checker, connection, user
    /// and Reports object as locals, so the controller itself carries no state from one call to the
    /// next.
    /// </summary>
    public class ReportController : ApiController
    {
        /// <summary>
        /// HttpPost limits the action to POST. ActionName sets the name that Web API action
        /// selection matches; here it equals the method name, so renaming the method alone leaves
        /// the endpoint name unchanged, while editing the attribute changes it.
        /// </summary>
        [HttpPost]
        [ActionName("GetFilesInDMSRepository")]
        public response<ReportData> GetFilesInDMSRepository([FromBody] request<string> filesreportrequest)
        {
            // The response is created first so that every exit, including the catch, has an object
            // to fill and return. Only the fields each path needs are set: on the invalid-session
            // paths, errorcode keeps whatever value a new response gives it.
            response<ReportData> objresponse = new response<ReportData>();
            ReportData responseData = new ReportData();
            // This checker, connection and user are replaced by getsessionbyid's out arguments
            // once that call runs. If the method returns before then, for example on an empty
            // sessionid, the finally block still disposes and closes these freshly constructed
            // instances.
            checksession objchecksession = new checksession();
            karomidb objdb = new karomidb();
            user loggedinuser = new user();
            string strParam = string.Empty;
            // returncode starts at -1 but is read only after a Reports call has assigned it, so
            // the initial value never reaches the client.
            int returncode = -1;
            Reports reports = new Reports();
            // Unlike the other actions, this one declares the axis arrays outside the try so the
            // finally block can set them to null. An assignment in finally needs no earlier
            // definite assignment.
            string[] xAxis;
            int[] yAxis;
            try
            {
                // Null and empty are treated alike for both ids. For example, sessionid "" returns
                // requeststatus invalidsession with the DMS.SESSIONDB_INVALID key without touching
                // the database. If the body is missing and the parameter itself is null, reading
                // sessionid throws, and the catch returns status.fail instead.
                if (filesreportrequest.sessionid == null || filesreportrequest.sessionid == string.Empty || filesreportrequest.companyid == null || filesreportrequest.companyid == string.Empty)
                {
                    objresponse.requeststatus = status.invalidsession;
                    objresponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return objresponse;
                }

                // getsessionbyid hands back the connection and user through out parameters. Its
                // return value is not read, so the two null checks that follow are the only way
                // this action learns that the lookup failed.
                objchecksession.getsessionbyid(filesreportrequest.sessionid, filesreportrequest.companyid, out objdb, out loggedinuser);  //instantiates objdb
                // A null connection and a null user get different message keys, so a client can
                // tell which part of the lookup failed. The connection is checked first, so when
                // both are null the client sees the database key.
                if (objdb == null)
                {
                    objresponse.requeststatus = status.invalidsession;
                    objresponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return objresponse;
                }

                if (loggedinuser == null)
                {
                    objresponse.requeststatus = status.invalidsession;
                    objresponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    return objresponse;
                }

                // The data string reaches the report untouched. Its format is whatever
                // GetFilesUploadedReport expects; this action only requires it to be neither null
                // nor empty.
                strParam = filesreportrequest.data;

                if (strParam != null && strParam != string.Empty)
                {
                    // The Reports call takes no connection or user argument, so these assignments
                    // are how it receives the session's database and user, and they must stay
                    // before the call. Reports then holds the same karomidb reference that the
                    // finally block closes through objdb.
                    reports.db = objdb;
                    reports.loggedinuser = loggedinuser;

                    // Only a return of exactly 0 counts as success. Any other value, negative or
                    // positive, is copied into errorcode: a result of 5 gives the client
                    // status.fail, errorcode 5, the generic report message and null data.
                    returncode = reports.GetFilesUploadedReport(strParam, out xAxis, out yAxis);
                    if (returncode == 0)
                    {
                        objresponse.requeststatus = status.success;
                        // The 12-element arrays made here are replaced on the next two lines by
                        // the arrays the report returned. The client therefore sees the report's
                        // lengths, not 12: seven labels from the report give seven entries. Null
                        // arrays from a successful call arrive as null axes.
                        responseData.xAxis = new string[12];
                        responseData.yAxis = new int[12];
                        responseData.xAxis = xAxis;
                        responseData.yAxis = yAxis;
                        objresponse.data = responseData;

                        return objresponse;
                    }
                    else
                    {
                        objresponse.requeststatus = status.fail;
                        objresponse.data = null;
                        objresponse.errorcode = returncode;
                        objresponse.errormessage = "Error while fetching report data";

                        return objresponse;
                    }
                }
                else
                {
                    // This branch covers a null or empty data string. 10101 shares the errorcode
                    // field with the codes Reports returns, and the errormessage text "Invalid
                    // Parameter" is what tells it apart from a report failure.
                    objresponse.requeststatus = status.fail;
                    objresponse.errorcode = 10101;
                    objresponse.errormessage = "Invalid Parameter";
                    return objresponse;
                }
            }
            catch (Exception ex)
            {
                // Any exception in the try lands here, whether from the session lookup, the report
                // call or a null request. It is passed to errorlogger, and the client gets
                // status.fail with the exception's Message text. This path sets no errorcode.
                errorlogger.logerror(ex);
                objresponse.requeststatus = status.fail;
                objresponse.data = null;
                objresponse.errormessage = ex.Message;
                return objresponse;
            }
            finally
            {
                // finally runs after the return value has already been chosen. Nulling
                // responseData and the request here therefore does not clear objresponse.data,
                // which keeps its own reference to the ReportData and its arrays.
                xAxis = null;
                yAxis = null;
                filesreportrequest = null;
                responseData = null;
                // Cleanup runs in this order: session checker, connection, user, then Reports.
                // Each step is null-guarded because getsessionbyid may have set objdb or
                // loggedinuser to null. The steps run on every exit, including the early
                // invalid-session returns and the catch.
                if (objchecksession != null) { objchecksession.Dispose(); objchecksession = null; }
                if (objdb != null) { objdb.close(); objdb = null; }
                if (loggedinuser != null) { loggedinuser.Dispose(); loggedinuser = null; }
                if (reports != null) { reports.Dispose(); reports = null; }
            }
        }

        /// <summary>
        /// Follows the same guard and cleanup sequence as GetFilesInDMSRepository but fills the
        /// axes from GetRequestCreatedInDefinitionReport. Its axis arrays are declared inside the
        /// valid-data branch, so the finally block does not touch them.
        /// </summary>
        [HttpPost]
        [ActionName("GetTotalRequestInDefinition")]
        public response<ReportData> GetTotalRequestInDefinition([FromBody] request<string> requestreportrequest)
        {
            response<ReportData> objresponse = new response<ReportData>();
            ReportData responseData = new ReportData();
            checksession objchecksession = new checksession();
            // As in every action, this connection is a placeholder. The session lookup overwrites
            // it unless an earlier return skips that call, in which case finally closes this
            // unused instance.
            karomidb objdb = new karomidb();
            user loggedinuser = new user();
            string strParam = string.Empty;
            int returncode = -1;
            Reports reports = new Reports();
            try
            {
                if (requestreportrequest.sessionid == null || requestreportrequest.sessionid == string.Empty || requestreportrequest.companyid == null || requestreportrequest.companyid == string.Empty)
                {
                    objresponse.requeststatus = status.invalidsession;
                    objresponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return objresponse;
                }

                // After this call, objdb and loggedinuser refer to what the session lookup
                // produced, possibly null, and no longer to the objects constructed above. That is
                // why both are checked again before use.
                objchecksession.getsessionbyid(requestreportrequest.sessionid, requestreportrequest.companyid, out objdb, out loggedinuser);  //instantiates objdb
                if (objdb == null)
                {
                    objresponse.requeststatus = status.invalidsession;
                    objresponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return objresponse;
                }

                if (loggedinuser == null)
                {
                    objresponse.requeststatus = status.invalidsession;
                    objresponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    return objresponse;
                }

                strParam = requestreportrequest.data;

                if (strParam != null && strParam != string.Empty)
                {
                    // Both assignments must precede the report call, since Reports gets the
                    // session's database and user only through them.
                    reports.db = objdb;
                    reports.loggedinuser = loggedinuser;

                    string[] xAxis;
                    int[] yAxis;
                    // The report reads the same data string. xAxis and yAxis are read only when it
                    // returns 0; on any other code the arrays it wrote are dropped.
                    returncode = reports.GetRequestCreatedInDefinitionReport(strParam, out xAxis, out yAxis);
                    if (returncode == 0)
                    {
                        objresponse.requeststatus = status.success;
                        // As in the uploaded-files action, the fixed-length arrays are replaced at
                        // once, so the payload length follows the report's arrays. A return of 0
                        // with null arrays gives the client null axes rather than an error,
                        // because no Length is read here.
                        responseData.xAxis = new string[12];
                        responseData.yAxis = new int[12];
                        responseData.xAxis = xAxis;
                        responseData.yAxis = yAxis;
                        objresponse.data = responseData;
                        return objresponse;
                    }
                    else
                    {
                        objresponse.requeststatus = status.fail;
                        objresponse.data = null;
                        objresponse.errorcode = returncode;
                        objresponse.errormessage = "Error while fetching report data";
                        return objresponse;
                    }
                }
                else
                {
                    objresponse.requeststatus = status.fail;
                    objresponse.errorcode = 10101;
                    objresponse.errormessage = "Invalid Parameter";
                    return objresponse;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                objresponse.requeststatus = status.fail;
                objresponse.data = null;
                objresponse.errormessage = ex.Message;
                return objresponse;
            }
            finally
            {
                // Only responseData is nulled here; the request parameter is left as it is and the
                // axis arrays are scoped to the try branch. None of this affects the response
                // already being returned.
                responseData = null;
                if (objchecksession != null) { objchecksession.Dispose(); objchecksession = null; }
                if (objdb != null) { objdb.close(); objdb = null; }
                if (loggedinuser != null) { loggedinuser.Dispose(); loggedinuser = null; }
                if (reports != null) { reports.Dispose(); reports = null; }
            }
        }

        /// <summary>
        /// Returns a list of StatusReportData instead of axis arrays, handing the report method's
        /// output list directly to the response.
        /// </summary>
        [HttpPost]
        [ActionName("GetRequestByStatusInDefinition")]
        public response<List<StatusReportData>> GetRequestByStatusInDefinition([FromBody] request<string> requestreportrequest)
        {
            response<List<StatusReportData>> objresponse = new response<List<StatusReportData>>();
            // This empty list is overwritten by the out argument of GetRequestBasedOnStatusReport.
            // On success the response carries exactly what that out parameter holds, without any
            // check for null or empty.
            List<StatusReportData> responseData = new List<StatusReportData>();
            checksession objchecksession = new checksession();
            karomidb objdb = new karomidb();
            user loggedinuser = new user();
            string strParam = string.Empty;
            int returncode = -1;
            Reports reports = new Reports();
            try
            {
                if (requestreportrequest.sessionid == null || requestreportrequest.sessionid == string.Empty || requestreportrequest.companyid == null || requestreportrequest.companyid == string.Empty)
                {
                    objresponse.requeststatus = status.invalidsession;
                    objresponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return objresponse;
                }

                objchecksession.getsessionbyid(requestreportrequest.sessionid, requestreportrequest.companyid, out objdb, out loggedinuser);  //instantiates objdb
                if (objdb == null)
                {
                    objresponse.requeststatus = status.invalidsession;
                    objresponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return objresponse;
                }

                if (loggedinuser == null)
                {
                    objresponse.requeststatus = status.invalidsession;
                    objresponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    return objresponse;
                }

                strParam = requestreportrequest.data;

                if (strParam != null && strParam != string.Empty)
                {
                    reports.db = objdb;
                    reports.loggedinuser = loggedinuser;

                    // responseData is an out argument, so C# requires the report to assign it
                    // before any normal return. On a non-zero code that list is discarded and data
                    // is set to null.
                    returncode = reports.GetRequestBasedOnStatusReport(strParam, out responseData);
                    if (returncode == 0)
                    {
                        objresponse.requeststatus = status.success;
                        objresponse.data = responseData;
                        return objresponse;
                    }
                    else
                    {
                        // The failure response keeps the report's own code, so callers must read
                        // errorcode to learn why the status report failed; the message is the same
                        // generic text for every code.
                        objresponse.requeststatus = status.fail;
                        objresponse.data = null;
                        objresponse.errorcode = returncode;
                        objresponse.errormessage = "Error while fetching report data";
                        return objresponse;
                    }
                }
                else
                {
                    objresponse.requeststatus = status.fail;
                    objresponse.errorcode = 10101;
                    objresponse.errormessage = "Invalid Parameter";
                    return objresponse;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                objresponse.requeststatus = status.fail;
                objresponse.data = null;
                objresponse.errormessage = ex.Message;
                return objresponse;
            }
            finally
            {
                responseData = null;
                if (objchecksession != null) { objchecksession.Dispose(); objchecksession = null; }
                if (objdb != null) { objdb.close(); objdb = null; }
                if (loggedinuser != null) { loggedinuser.Dispose(); loggedinuser = null; }
                if (reports != null) { reports.Dispose(); reports = null; }
            }
        }

        /// <summary>
        /// Lists DataItem entries from GetDefinitionInApplication. Whatever its parameter name
        /// suggests, the string the request carries is simply the argument to that definition
        /// lookup.
        /// </summary>
        [HttpPost]
        [ActionName("GetAlldefinition")]
        public response<List<DataItem>> GetAlldefinition([FromBody] request<string> filesreportrequest)
        {
            response<List<DataItem>> objresponse = new response<List<DataItem>>();
            List<DataItem> responseData = new List<DataItem>();
            checksession objchecksession = new checksession();
            karomidb objdb = new karomidb();
            user loggedinuser = new user();
            string strParam = string.Empty;
            int returncode = -1;
            Reports reports = new Reports();
            try
            {
                if (filesreportrequest.sessionid == null || filesreportrequest.sessionid == string.Empty || filesreportrequest.companyid == null || filesreportrequest.companyid == string.Empty)
                {
                    objresponse.requeststatus = status.invalidsession;
                    objresponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return objresponse;
                }

                objchecksession.getsessionbyid(filesreportrequest.sessionid, filesreportrequest.companyid, out objdb, out loggedinuser);  //instantiates objdb
                if (objdb == null)
                {
                    objresponse.requeststatus = status.invalidsession;
                    objresponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return objresponse;
                }

                if (loggedinuser == null)
                {
                    objresponse.requeststatus = status.invalidsession;
                    objresponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    return objresponse;
                }

                strParam = filesreportrequest.data;

                if (strParam != null && strParam != string.Empty)
                {
                    reports.db = objdb;
                    reports.loggedinuser = loggedinuser;

                    // A non-zero return from the definition lookup goes out as errorcode with the
                    // same generic report message used by the other single-call actions.
                    returncode = reports.GetDefinitionInApplication(strParam, out responseData);
                    if (returncode == 0)
                    {
                        objresponse.requeststatus = status.success;
                        // On code 0 the list written by the lookup is returned as is, whether
                        // empty or not.
                        objresponse.data = responseData;
                        return objresponse;
                    }
                    else
                    {
                        objresponse.requeststatus = status.fail;
                        objresponse.data = null;
                        objresponse.errorcode = returncode;
                        objresponse.errormessage = "Error while fetching report data";
                        return objresponse;
                    }
                }
                else
                {
                    objresponse.requeststatus = status.fail;
                    objresponse.errorcode = 10101;
                    objresponse.errormessage = "Invalid Parameter";
                    return objresponse;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                objresponse.requeststatus = status.fail;
                objresponse.data = null;
                objresponse.errormessage = ex.Message;
                return objresponse;
            }
            finally
            {
                responseData = null;
                if (objchecksession != null) { objchecksession.Dispose(); objchecksession = null; }
                if (objdb != null) { objdb.close(); objdb = null; }
                if (loggedinuser != null) { loggedinuser.Dispose(); loggedinuser = null; }
                if (reports != null) { reports.Dispose(); reports = null; }
            }
        }

        /// <summary>
        /// Returns MetadataCollection entries from GetMetadataCollectionAttributeInApplication.
        /// This is the same type that GetFilesCountByCollection deserializes from its
        /// attributeDetails token.
        /// </summary>
        [HttpPost]
        [ActionName("GetAllMetadataCollection")]
        public response<List<MetadataCollection>> GetAllMetadataCollection([FromBody] request<string> filesreportrequest)
        {
            response<List<MetadataCollection>> objresponse = new response<List<MetadataCollection>>();
            List<MetadataCollection> responseData = new List<MetadataCollection>();
            checksession objchecksession = new checksession();
            karomidb objdb = new karomidb();
            user loggedinuser = new user();
            string strParam = string.Empty;
            int returncode = -1;
            Reports reports = new Reports();
            try
            {
                if (filesreportrequest.sessionid == null || filesreportrequest.sessionid == string.Empty || filesreportrequest.companyid == null || filesreportrequest.companyid == string.Empty)
                {
                    objresponse.requeststatus = status.invalidsession;
                    objresponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return objresponse;
                }

                objchecksession.getsessionbyid(filesreportrequest.sessionid, filesreportrequest.companyid, out objdb, out loggedinuser);  //instantiates objdb
                if (objdb == null)
                {
                    objresponse.requeststatus = status.invalidsession;
                    objresponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return objresponse;
                }

                if (loggedinuser == null)
                {
                    objresponse.requeststatus = status.invalidsession;
                    objresponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    return objresponse;
                }

                strParam = filesreportrequest.data;

                if (strParam != null && strParam != string.Empty)
                {
                    reports.db = objdb;
                    reports.loggedinuser = loggedinuser;

                    // The data string is forwarded unchanged. On code 0 the list written to
                    // responseData becomes the payload with no filtering or reshaping.
                    returncode = reports.GetMetadataCollectionAttributeInApplication(strParam, out responseData);
                    if (returncode == 0)
                    {
                        objresponse.requeststatus = status.success;
                        objresponse.data = responseData;
                        return objresponse;
                    }
                    else
                    {
                        objresponse.requeststatus = status.fail;
                        objresponse.data = null;
                        objresponse.errorcode = returncode;
                        objresponse.errormessage = "Error while fetching report data";
                        return objresponse;
                    }
                }
                else
                {
                    objresponse.requeststatus = status.fail;
                    objresponse.errorcode = 10101;
                    objresponse.errormessage = "Invalid Parameter";
                    return objresponse;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                objresponse.requeststatus = status.fail;
                objresponse.data = null;
                objresponse.errormessage = ex.Message;
                return objresponse;
            }
            finally
            {
                responseData = null;
                if (objchecksession != null) { objchecksession.Dispose(); objchecksession = null; }
                if (objdb != null) { objdb.close(); objdb = null; }
                if (loggedinuser != null) { loggedinuser.Dispose(); loggedinuser = null; }
                if (reports != null) { reports.Dispose(); reports = null; }
            }
        }

        /// <summary>
        /// Takes request&lt;object&gt; rather than request&lt;string&gt;: data is JSON that this
        /// action parses itself to extract an application id and a MetadataCollection before
        /// calling GetFilesCountUsingCollection.
        /// </summary>
        [HttpPost]
        [ActionName("GetFilesCountByCollection")]
        public response<ReportData> GetFilesCountByCollection([FromBody] request<object> filesreportrequest)
        {
            response<ReportData> objresponse = new response<ReportData>();
            ReportData responseData = new ReportData();
            checksession objchecksession = new checksession();
            karomidb objdb = new karomidb();
            user loggedinuser = new user();
            string applicationid = string.Empty;
            int returncode = -1;
            Reports reports = new Reports();
            // strParam is an object here, and this placeholder instance is overwritten by the
            // request data before anything reads it.
            object strParam = new object();
            // This default MetadataCollection is replaced by the deserialized attributeDetails,
            // which is null when that token is absent.
            MetadataCollection metadataCollection = new MetadataCollection();
            try
            {
                if (filesreportrequest.sessionid == null || filesreportrequest.sessionid == string.Empty || filesreportrequest.companyid == null || filesreportrequest.companyid == string.Empty)
                {
                    objresponse.requeststatus = status.invalidsession;
                    objresponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return objresponse;
                }

                objchecksession.getsessionbyid(filesreportrequest.sessionid, filesreportrequest.companyid, out objdb, out loggedinuser);  //instantiates objdb
                if (objdb == null)
                {
                    objresponse.requeststatus = status.invalidsession;
                    objresponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return objresponse;
                }

                if (loggedinuser == null)
                {
                    objresponse.requeststatus = status.invalidsession;
                    objresponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    return objresponse;
                }                

                strParam = filesreportrequest.data;

                // Only null is rejected, since an object has no empty-string form. An empty JSON
                // object passes this check and fails later when applicationId is looked up.
                if (strParam != null)
                {
                    // data holds whatever the JSON body carried, and ToString turns a parsed
                    // object back into JSON text for JObject.Parse. If data is not a JSON object,
                    // for example a bare string or an array, Parse throws and the catch returns
                    // status.fail with the parser's message.
                    JObject jsondata = JObject.Parse(strParam.ToString());
                    // The attributeDetails token is serialized and deserialized to turn it into a
                    // MetadataCollection. If the token is missing, SelectToken gives null,
                    // SerializeObject gives the text null, and deserializing that yields a null
                    // collection, which is passed to the report unchecked.
                    metadataCollection = JsonConvert.DeserializeObject<MetadataCollection>(JsonConvert.SerializeObject(jsondata.SelectToken("attributeDetails")));                   
                    // applicationId must be present: if it is absent, SelectToken returns null and
                    // ToString throws, ending in the catch. A number is accepted and converted to
                    // text, so {"applicationId": 7} gives "7", while a string value gives its
                    // content without quotes.
                    applicationid = jsondata.SelectToken("applicationId").ToString();

                    // Set only after both JSON values were read, so a malformed body fails before
                    // Reports is handed the session.
                    reports.db = objdb;
                    reports.loggedinuser = loggedinuser;

                    string[] xAxis;
                    int[] yAxis;

                    // The application id and collection go to the report as separate arguments.
                    // Nothing else from the JSON object reaches the report.
                    returncode = reports.GetFilesCountUsingCollection(applicationid, metadataCollection, out xAxis, out yAxis);
                    if (returncode == 0)
                    {
                        objresponse.requeststatus = status.success;
                        // Here the arrays are sized from the report's output before being replaced
                        // by it. A success code with a null xAxis or yAxis therefore throws on
                        // Length and becomes status.fail through the catch, unlike the fixed-size
                        // actions above.
                        responseData.xAxis = new string[xAxis.Length];
                        responseData.yAxis = new int[yAxis.Length];
                        responseData.xAxis = xAxis;
                        responseData.yAxis = yAxis;
                        objresponse.data = responseData;

                        return objresponse;
                    }
                    else
                    {
                        objresponse.requeststatus = status.fail;
                        objresponse.data = null;
                        objresponse.errorcode = returncode;
                        objresponse.errormessage = "Error while fetching report data";

                        return objresponse;
                    }
                }
                else
                {
                    objresponse.requeststatus = status.fail;
                    objresponse.errorcode = 10101;
                    objresponse.errormessage = "Invalid Parameter";
                    return objresponse;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                objresponse.requeststatus = status.fail;
                objresponse.data = null;
                objresponse.errormessage = ex.Message;
                return objresponse;
            }
            finally
            {
                // The extra locals from the JSON path are nulled along with the request. This
                // changes nothing already placed in objresponse, which is returned intact.
                filesreportrequest = null;
                metadataCollection = null;
                strParam = null;
                responseData = null;
                if (objchecksession != null) { objchecksession.Dispose(); objchecksession = null; }
                if (objdb != null) { objdb.close(); objdb = null; }
                if (loggedinuser != null) { loggedinuser.Dispose(); loggedinuser = null; }
                if (reports != null) { reports.Dispose(); reports = null; }
            }
        }

        /// <summary>
        /// Mirrors the status breakdown action but takes its list from
        /// GetRequestBasedOnActvityReport, so its payload has the same StatusReportData shape.
        /// </summary>
        [HttpPost]
        [ActionName("GetRequestByActivityInDefinition")]
        public response<List<StatusReportData>> GetRequestByActivityInDefinition([FromBody] request<string> requestreportrequest)
        {
            response<List<StatusReportData>> objresponse = new response<List<StatusReportData>>();
            List<StatusReportData> responseData = new List<StatusReportData>();
            checksession objchecksession = new checksession();
            karomidb objdb = new karomidb();
            user loggedinuser = new user();
            string strParam = string.Empty;
            int returncode = -1;
            Reports reports = new Reports();
            try
            {
                if (requestreportrequest.sessionid == null || requestreportrequest.sessionid == string.Empty || requestreportrequest.companyid == null || requestreportrequest.companyid == string.Empty)
                {
                    objresponse.requeststatus = status.invalidsession;
                    objresponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return objresponse;
                }

                objchecksession.getsessionbyid(requestreportrequest.sessionid, requestreportrequest.companyid, out objdb, out loggedinuser);  //instantiates objdb
                if (objdb == null)
                {
                    objresponse.requeststatus = status.invalidsession;
                    objresponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return objresponse;
                }

                if (loggedinuser == null)
                {
                    objresponse.requeststatus = status.invalidsession;
                    objresponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    return objresponse;
                }

                strParam = requestreportrequest.data;

                if (strParam != null && strParam != string.Empty)
                {
                    reports.db = objdb;
                    reports.loggedinuser = loggedinuser;

                    // The list written to responseData is returned only with code 0. With any
                    // other code the client sees null data and that code in errorcode.
                    returncode = reports.GetRequestBasedOnActvityReport(strParam, out responseData);
                    if (returncode == 0)
                    {
                        objresponse.requeststatus = status.success;
                        objresponse.data = responseData;
                        return objresponse;
                    }
                    else
                    {
                        objresponse.requeststatus = status.fail;
                        objresponse.data = null;
                        objresponse.errorcode = returncode;
                        objresponse.errormessage = "Error while fetching report data";
                        return objresponse;
                    }
                }
                else
                {
                    objresponse.requeststatus = status.fail;
                    objresponse.errorcode = 10101;
                    objresponse.errormessage = "Invalid Parameter";
                    return objresponse;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                objresponse.requeststatus = status.fail;
                objresponse.data = null;
                objresponse.errormessage = ex.Message;
                return objresponse;
            }
            finally
            {
                responseData = null;
                if (objchecksession != null) { objchecksession.Dispose(); objchecksession = null; }
                if (objdb != null) { objdb.close(); objdb = null; }
                if (loggedinuser != null) { loggedinuser.Dispose(); loggedinuser = null; }
                if (reports != null) { reports.Dispose(); reports = null; }
            }
        }

        /// <summary>
        /// Returns DataItem entries from GetActivityInDefinition, the same element type as the
        /// definition list from GetAlldefinition.
        /// </summary>
        [HttpPost]
        [ActionName("GetActivityListInDefinition")]
        public response<List<DataItem>> GetActivityListInDefinition([FromBody] request<string> activityreportrequest)
        {
            response<List<DataItem>> objresponse = new response<List<DataItem>>();
            List<DataItem> responseData = new List<DataItem>();
            checksession objchecksession = new checksession();
            karomidb objdb = new karomidb();
            user loggedinuser = new user();
            string strParam = string.Empty;
            int returncode = -1;
            Reports reports = new Reports();
            try
            {
                if (activityreportrequest.sessionid == null || activityreportrequest.sessionid == string.Empty || activityreportrequest.companyid == null || activityreportrequest.companyid == string.Empty)
                {
                    objresponse.requeststatus = status.invalidsession;
                    objresponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return objresponse;
                }

                objchecksession.getsessionbyid(activityreportrequest.sessionid, activityreportrequest.companyid, out objdb, out loggedinuser);  //instantiates objdb
                if (objdb == null)
                {
                    objresponse.requeststatus = status.invalidsession;
                    objresponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return objresponse;
                }

                if (loggedinuser == null)
                {
                    objresponse.requeststatus = status.invalidsession;
                    objresponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    return objresponse;
                }

                strParam = activityreportrequest.data;

                if (strParam != null && strParam != string.Empty)
                {
                    reports.db = objdb;
                    reports.loggedinuser = loggedinuser;

                    // Any list the activity lookup assigns, including an empty one, is sent back
                    // with status.success as long as the code is 0.
                    returncode = reports.GetActivityInDefinition(strParam, out responseData);
                    if (returncode == 0)
                    {
                        objresponse.requeststatus = status.success;
                        objresponse.data = responseData;
                        return objresponse;
                    }
                    else
                    {
                        objresponse.requeststatus = status.fail;
                        objresponse.data = null;
                        objresponse.errorcode = returncode;
                        objresponse.errormessage = "Error while fetching report data";
                        return objresponse;
                    }
                }
                else
                {
                    objresponse.requeststatus = status.fail;
                    objresponse.errorcode = 10101;
                    objresponse.errormessage = "Invalid Parameter";
                    return objresponse;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                objresponse.requeststatus = status.fail;
                objresponse.data = null;
                objresponse.errormessage = ex.Message;
                return objresponse;
            }
            finally
            {
                responseData = null;
                if (objchecksession != null) { objchecksession.Dispose(); objchecksession = null; }
                if (objdb != null) { objdb.close(); objdb = null; }
                if (loggedinuser != null) { loggedinuser.Dispose(); loggedinuser = null; }
                if (reports != null) { reports.Dispose(); reports = null; }
            }
        }

        /// <summary>
        /// Reads two ids out of a JSON object and returns axis arrays plus an overall average, all
        /// taken from GetIterationUsingActivity.
        /// </summary>
        [HttpPost]
        [ActionName("GetIterationByActivity")]
        public response<ReportData> GetIterationByActivity([FromBody] request<object> activityreportrequest)
        {
            response<ReportData> objresponse = new response<ReportData>();
            ReportData responseData = new ReportData();
            checksession objchecksession = new checksession();
            karomidb objdb = new karomidb();
            user loggedinuser = new user();
            string definitionid = string.Empty;
            string activityid = string.Empty;
            int returncode = -1;
            Reports reports = new Reports();
            object strParam = new object();

            try
            {
                if (activityreportrequest.sessionid == null || activityreportrequest.sessionid == string.Empty || activityreportrequest.companyid == null || activityreportrequest.companyid == string.Empty)
                {
                    objresponse.requeststatus = status.invalidsession;
                    objresponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return objresponse;
                }

                objchecksession.getsessionbyid(activityreportrequest.sessionid, activityreportrequest.companyid, out objdb, out loggedinuser);  //instantiates objdb
                if (objdb == null)
                {
                    objresponse.requeststatus = status.invalidsession;
                    objresponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return objresponse;
                }

                if (loggedinuser == null)
                {
                    objresponse.requeststatus = status.invalidsession;
                    objresponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    return objresponse;
                }

                strParam = activityreportrequest.data;

                // As in the collection count action, only a null data value is rejected. The
                // required keys are checked only through the ToString calls below.
                if (strParam != null)
                {
                    // For data {"activityId": "a1", "definitionId": "d1"}, activityid becomes "a1"
                    // and definitionid "d1". A missing key makes SelectToken return null and
                    // ToString throw, which the catch reports as status.fail with no errorcode.
                    JObject jsondata = JObject.Parse(strParam.ToString());
                    activityid = jsondata.SelectToken("activityId").ToString();
                    definitionid = jsondata.SelectToken("definitionId").ToString();

                    reports.db = objdb;
                    reports.loggedinuser = loggedinuser;

                    string[] xAxis;
                    int[] yAxis;
                    // overallAverage starts at 0 even though it is an out argument. The report
                    // must assign it before returning normally, so this 0 is never what a
                    // successful response carries.
                    int overallAverage = 0;

                    // The definition id is passed first, then the activity id, which is the
                    // reverse of the order in which they were read from the JSON.
                    returncode = reports.GetIterationUsingActivity(definitionid, activityid, out xAxis, out yAxis, out overallAverage);
                    if (returncode == 0)
                    {
                        objresponse.requeststatus = status.success;
                        // Sized from the report's arrays, so null axes on a 0 code throw here and
                        // reach the client as a failure.
                        responseData.xAxis = new string[xAxis.Length];
                        responseData.yAxis = new int[yAxis.Length];
                        responseData.xAxis = xAxis;
                        responseData.yAxis = yAxis;
                        // averageCount carries the overall average alongside the axes. Apart from
                        // this action, only GetTATByDefinition sets it; the other chart actions
                        // leave it at ReportData's default.
                        responseData.averageCount = overallAverage;
                        objresponse.data = responseData;

                        return objresponse;
                    }
                    else
                    {
                        objresponse.requeststatus = status.fail;
                        objresponse.data = null;
                        objresponse.errorcode = returncode;
                        objresponse.errormessage = "Error while fetching report data";

                        return objresponse;
                    }
                }
                else
                {
                    objresponse.requeststatus = status.fail;
                    objresponse.errorcode = 10101;
                    objresponse.errormessage = "Invalid Parameter";
                    return objresponse;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                objresponse.requeststatus = status.fail;
                objresponse.data = null;
                objresponse.errormessage = ex.Message;
                return objresponse;
            }
            finally
            {
                // Nulling the request and data references here happens after the response is
                // fixed, so it has no effect on what the client receives.
                activityreportrequest = null;           
                strParam = null;
                responseData = null;
                if (objchecksession != null) { objchecksession.Dispose(); objchecksession = null; }
                if (objdb != null) { objdb.close(); objdb = null; }
                if (loggedinuser != null) { loggedinuser.Dispose(); loggedinuser = null; }
                if (reports != null) { reports.Dispose(); reports = null; }
            }
        }

        /// <summary>
        /// Takes a plain string rather than a JSON object and returns axes plus an average from
        /// GetTATUsingDefinition.
        /// </summary>
        [HttpPost]
        [ActionName("GetTATByDefinition")]
        public response<ReportData> GetTATByDefinition([FromBody] request<string> activityreportrequest)
        {
            response<ReportData> objresponse = new response<ReportData>();
            ReportData responseData = new ReportData();
            checksession objchecksession = new checksession();
            karomidb objdb = new karomidb();
            user loggedinuser = new user();
            string strParam = string.Empty;
            int returncode = -1;
            Reports reports = new Reports();
            try
            {
                if (activityreportrequest.sessionid == null || activityreportrequest.sessionid == string.Empty || activityreportrequest.companyid == null || activityreportrequest.companyid == string.Empty)
                {
                    objresponse.requeststatus = status.invalidsession;
                    objresponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return objresponse;
                }

                objchecksession.getsessionbyid(activityreportrequest.sessionid, activityreportrequest.companyid, out objdb, out loggedinuser);  //instantiates objdb
                if (objdb == null)
                {
                    objresponse.requeststatus = status.invalidsession;
                    objresponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return objresponse;
                }

                if (loggedinuser == null)
                {
                    objresponse.requeststatus = status.invalidsession;
                    objresponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    return objresponse;
                }

                strParam = activityreportrequest.data;

                if (strParam != null && strParam != string.Empty)
                {
                    reports.db = objdb;
                    reports.loggedinuser = loggedinuser;

                    string[] xAxis;
                    int[] yAxis;
                    // averageTat is not initialized, which C# allows for an out argument; the
                    // compiler ensures the report assigns it on every normal return.
                    int averageTat;
                    returncode = reports.GetTATUsingDefinition(strParam, out xAxis, out yAxis, out averageTat);
                    if (returncode == 0)
                    {
                        objresponse.requeststatus = status.success;
                        responseData.xAxis = new string[xAxis.Length];
                        responseData.yAxis = new int[yAxis.Length];
                        responseData.xAxis = xAxis;
                        responseData.yAxis = yAxis;
                        // The average goes into the same averageCount field that
                        // GetIterationByActivity fills, so clients read either average from one
                        // place.
                        responseData.averageCount = averageTat;
                        objresponse.data = responseData;

                        return objresponse;
                    }
                    else
                    {
                        objresponse.requeststatus = status.fail;
                        objresponse.data = null;
                        objresponse.errorcode = returncode;
                        objresponse.errormessage = "Error while fetching report data";

                        return objresponse;
                    }
                }
                else
                {
                    objresponse.requeststatus = status.fail;
                    objresponse.errorcode = 10101;
                    objresponse.errormessage = "Invalid Parameter";
                    return objresponse;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                objresponse.requeststatus = status.fail;
                objresponse.data = null;
                objresponse.errormessage = ex.Message;
                return objresponse;
            }
            finally
            {
                // Releasing the request reference here does not reach the caller's copy; only this
                // method's local parameter is cleared.
                activityreportrequest = null;
                responseData = null;
                if (objchecksession != null) { objchecksession.Dispose(); objchecksession = null; }
                if (objdb != null) { objdb.close(); objdb = null; }
                if (loggedinuser != null) { loggedinuser.Dispose(); loggedinuser = null; }
                if (reports != null) { reports.Dispose(); reports = null; }
            }
        }

        /// <summary>
        /// Returns axes only, taken from GetAverageTimePerActivityUsingDefinition. averageCount is
        /// not set on any path of this action.
        /// </summary>
        [HttpPost]
        [ActionName("GetAverageTimePerActivityByDefinition")]
        public response<ReportData> GetAverageTimePerActivityByDefinition([FromBody] request<string> activityreportrequest)
        {
            response<ReportData> objresponse = new response<ReportData>();
            ReportData responseData = new ReportData();
            checksession objchecksession = new checksession();
            karomidb objdb = new karomidb();
            user loggedinuser = new user();
            string strParam = string.Empty;
            int returncode = -1;
            Reports reports = new Reports();
            try
            {
                if (activityreportrequest.sessionid == null || activityreportrequest.sessionid == string.Empty || activityreportrequest.companyid == null || activityreportrequest.companyid == string.Empty)
                {
                    objresponse.requeststatus = status.invalidsession;
                    objresponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return objresponse;
                }

                objchecksession.getsessionbyid(activityreportrequest.sessionid, activityreportrequest.companyid, out objdb, out loggedinuser);  //instantiates objdb
                if (objdb == null)
                {
                    objresponse.requeststatus = status.invalidsession;
                    objresponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return objresponse;
                }

                if (loggedinuser == null)
                {
                    objresponse.requeststatus = status.invalidsession;
                    objresponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    return objresponse;
                }

                strParam = activityreportrequest.data;

                if (strParam != null && strParam != string.Empty)
                {
                    reports.db = objdb;
                    reports.loggedinuser = loggedinuser;

                    string[] xAxis;
                    int[] yAxis;

                    returncode = reports.GetAverageTimePerActivityUsingDefinition(strParam, out xAxis, out yAxis);
                    if (returncode == 0)
                    {
                        objresponse.requeststatus = status.success;
                        // As in the other actions that size arrays from Length, a success code
                        // with null arrays raises an exception here, and the client gets
                        // status.fail with that message instead of empty axes.
                        responseData.xAxis = new string[xAxis.Length];
                        responseData.yAxis = new int[yAxis.Length];
                        responseData.xAxis = xAxis;
                        responseData.yAxis = yAxis;
                        objresponse.data = responseData;

                        return objresponse;
                    }
                    else
                    {
                        objresponse.requeststatus = status.fail;
                        objresponse.data = null;
                        objresponse.errorcode = returncode;
                        objresponse.errormessage = "Error while fetching report data";

                        return objresponse;
                    }
                }
                else
                {
                    objresponse.requeststatus = status.fail;
                    objresponse.errorcode = 10101;
                    objresponse.errormessage = "Invalid Parameter";
                    return objresponse;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                objresponse.requeststatus = status.fail;
                objresponse.data = null;
                objresponse.errormessage = ex.Message;
                return objresponse;
            }
            finally
            {
                activityreportrequest = null;
                responseData = null;
                if (objchecksession != null) { objchecksession.Dispose(); objchecksession = null; }
                if (objdb != null) { objdb.close(); objdb = null; }
                if (loggedinuser != null) { loggedinuser.Dispose(); loggedinuser = null; }
                if (reports != null) { reports.Dispose(); reports = null; }
            }
        }

        /// <summary>
        /// Has the same shape as the per-activity action but takes its axes from
        /// GetAverageTimePerUserUsingDefinition.
        /// </summary>
        [HttpPost]
        [ActionName("GetAverageTimePerUserByDefinition")]
        public response<ReportData> GetAverageTimePerUserByDefinition([FromBody] request<string> activityreportrequest)
        {
            response<ReportData> objresponse = new response<ReportData>();
            ReportData responseData = new ReportData();
            checksession objchecksession = new checksession();
            karomidb objdb = new karomidb();
            user loggedinuser = new user();
            string strParam = string.Empty;
            int returncode = -1;
            Reports reports = new Reports();
            try
            {
                if (activityreportrequest.sessionid == null || activityreportrequest.sessionid == string.Empty || activityreportrequest.companyid == null || activityreportrequest.companyid == string.Empty)
                {
                    objresponse.requeststatus = status.invalidsession;
                    objresponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return objresponse;
                }

                objchecksession.getsessionbyid(activityreportrequest.sessionid, activityreportrequest.companyid, out objdb, out loggedinuser);  //instantiates objdb
                if (objdb == null)
                {
                    objresponse.requeststatus = status.invalidsession;
                    objresponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return objresponse;
                }

                if (loggedinuser == null)
                {
                    objresponse.requeststatus = status.invalidsession;
                    objresponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    return objresponse;
                }

                strParam = activityreportrequest.data;

                if (strParam != null && strParam != string.Empty)
                {
                    reports.db = objdb;
                    reports.loggedinuser = loggedinuser;

                    string[] xAxis;
                    int[] yAxis;
                    // The y values are the ints the report returns. This controller does no
                    // averaging or unit conversion of its own; it only moves the arrays into
                    // ReportData.
                    returncode = reports.GetAverageTimePerUserUsingDefinition(strParam, out xAxis, out yAxis);
                    if (returncode == 0)
                    {
                        objresponse.requeststatus = status.success;
                        responseData.xAxis = new string[xAxis.Length];
                        responseData.yAxis = new int[yAxis.Length];
                        responseData.xAxis = xAxis;
                        responseData.yAxis = yAxis;
                        objresponse.data = responseData;

                        return objresponse;
                    }
                    else
                    {
                        objresponse.requeststatus = status.fail;
                        objresponse.data = null;
                        objresponse.errorcode = returncode;
                        objresponse.errormessage = "Error while fetching report data";

                        return objresponse;
                    }
                }
                else
                {
                    objresponse.requeststatus = status.fail;
                    objresponse.errorcode = 10101;
                    objresponse.errormessage = "Invalid Parameter";
                    return objresponse;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                objresponse.requeststatus = status.fail;
                objresponse.data = null;
                objresponse.errormessage = ex.Message;
                return objresponse;
            }
            finally
            {
                activityreportrequest = null;
                responseData = null;
                if (objchecksession != null) { objchecksession.Dispose(); objchecksession = null; }
                if (objdb != null) { objdb.close(); objdb = null; }
                if (loggedinuser != null) { loggedinuser.Dispose(); loggedinuser = null; }
                if (reports != null) { reports.Dispose(); reports = null; }
            }
        }

        /// <summary>
        /// Combines two report calls into one ArtworkReject: a list of reject reasons and a set of
        /// FTR details, both read with the same data string.
        /// </summary>
        [HttpPost]
        [ActionName("GetArtworkRejectReason")]
        public response<ArtworkReject> GetArtworkRejectReason([FromBody] request<string> reasonreportrequest)
        {
            response<ArtworkReject> objresponse = new response<ArtworkReject>();
            // responseData must exist before the calls, because its itemList and reportDetails
            // fields are written directly as out arguments. C# allows this for fields but not
            // properties, so turning either into a property would break these calls.
            ArtworkReject responseData = new ArtworkReject();
            checksession objchecksession = new checksession();
            karomidb objdb = new karomidb();
            user loggedinuser = new user();
            string strParam = string.Empty;
            int returncode = -1;
            Reports reports = new Reports();
            try
            {
                if (reasonreportrequest.sessionid == null || reasonreportrequest.sessionid == string.Empty || reasonreportrequest.companyid == null || reasonreportrequest.companyid == string.Empty)
                {
                    objresponse.requeststatus = status.invalidsession;
                    objresponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return objresponse;
                }

                objchecksession.getsessionbyid(reasonreportrequest.sessionid, reasonreportrequest.companyid, out objdb, out loggedinuser);  //instantiates objdb
                if (objdb == null)
                {
                    objresponse.requeststatus = status.invalidsession;
                    objresponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return objresponse;
                }

                if (loggedinuser == null)
                {
                    objresponse.requeststatus = status.invalidsession;
                    objresponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    return objresponse;
                }

                strParam = reasonreportrequest.data;

                if (strParam != null && strParam != string.Empty)
                {
                    reports.db = objdb;
                    reports.loggedinuser = loggedinuser;
                    // The reasons are fetched first. If this returns anything but 0, the FTR call
                    // is skipped, and the client gets that code with the reason-specific failure
                    // message.
                    returncode = reports.GetRejectReasons(strParam, out responseData.itemList);
                    if (returncode == 0)
                    {
                        // The second call runs only after the first one succeeded and reuses the
                        // same strParam. A failure here discards the reasons already written into
                        // itemList, because data is set to null.
                        returncode = reports.GetFTRRecord(strParam, out responseData.reportDetails);
                        if (returncode == 0)
                        {
                            objresponse.requeststatus = status.success;
                            // On full success, data carries both the reasons and the FTR details
                            // filled by the two calls.
                            objresponse.data = responseData;

                            return objresponse;
                        }
                        else
                        {
                            objresponse.requeststatus = status.fail;
                            objresponse.data = null;
                            objresponse.errorcode = returncode;
                            // The two failure messages differ so that a caller can tell which
                            // report call produced the code, since both put their code in the same
                            // errorcode field.
                            objresponse.errormessage = "Error while fetching ftr report data";

                            return objresponse;
                        }
                    }
                    else
                    {
                        objresponse.requeststatus = status.fail;
                        objresponse.data = null;
                        objresponse.errorcode = returncode;
                        objresponse.errormessage = "Error while fetching reason report data";

                        return objresponse;
                    }
                }
                else
                {
                    objresponse.requeststatus = status.fail;
                    objresponse.errorcode = 10101;
                    objresponse.errormessage = "Invalid Parameter";
                    return objresponse;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from either report call, or from the session lookup, end here with
                // status.fail and the exception text. No partial ArtworkReject is returned.
                errorlogger.logerror(ex);
                objresponse.requeststatus = status.fail;
                objresponse.data = null;
                objresponse.errormessage = ex.Message;
                return objresponse;
            }
            finally
            {
                reasonreportrequest = null;
                // Nulling responseData after the return value is set does not affect
                // objresponse.data, which still refers to the ArtworkReject holding both results.
                responseData = null;
                if (objchecksession != null) { objchecksession.Dispose(); objchecksession = null; }
                if (objdb != null) { objdb.close(); objdb = null; }
                if (loggedinuser != null) { loggedinuser.Dispose(); loggedinuser = null; }
                if (reports != null) { reports.Dispose(); reports = null; }
            }
        }
    }
}
