/*
 * Exposes three POST actions that read, save and delete display-field settings through a
 * Displayfield helper. Each action runs the same gate: reject an empty session or company ID,
 * resolve the session to a connection and user with getsessionbyid, and stop with a FAILURE
 * message key if either is null. The helper's integer result then decides the envelope: 0 gives
 * SUCCESS with data, and anything else gives ERROR with the code. The read action gives the helper
 * only the connection, while save and delete also pass the session user. The finally block
 * disposes the session checker and closes the connection; the user object is not disposed here.
 */
using System;
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Fendetec.Artwork;
using Fendetec.Util;
using Fendetec.Security;
using Fendetec.Version5.Tree;
using Fendetec.Version5.Metadata;
using Fendetec.Version5.Session;

namespace valrilio.Controllers.displayfield
{
    public class displayfieldController : ApiController
    {
        /// <summary>
        /// Method Gets the Saved DisplayFields in DB based on the request
        /// </summary>
        /// <param name="displayFieldRequest">
        /// sessionid - Session ID between client & server
        /// companyid - current user company's name
        /// data - 1 - Defaut View 2 - Advance View
        /// </param>
        /// <returns>Display Fields based on the search criteria</returns>
        [HttpPost]
        [ActionName("GetSavedDisplayFields")]
        public Fendetec.Artwork.response<DisplayFields> GetSavedDisplayFields(request<string> displayFieldRequest)
        {
            // Placeholder that the getsessionbyid out argument replaces once the ID check passes.
            Fendetec.Util.karomidb karomidb = new Fendetec.Util.karomidb();
            Fendetec.Security.user userdata = new Fendetec.Security.user();
            Fendetec.Version5.Session.checksession objchk = new Fendetec.Version5.Session.checksession();
            Fendetec.Artwork.response<DisplayFields> strJson = new Fendetec.Artwork.response<DisplayFields>();
            // Replaced by the out argument of GetSelectedDisplayField, so this empty instance is
            // never sent on its own.
            DisplayFields displayFields = new DisplayFields();
            // Starts nonzero so that no path reads a success value before the helper has run.
            int nresult = -1;

            try
            {
                ///To check whether session ID is valid or not
                if (displayFieldRequest.sessionid == null || displayFieldRequest.sessionid == "" || displayFieldRequest.companyid == null || displayFieldRequest.companyid == "")
                {
                    // The same FAILURE key covers missing IDs and an unresolved session database.
                    strJson.requeststatus = Fendetec.Artwork.status.FAILURE;
                    strJson.errormessage = "DMS.SESSIONDB_INVALID";
                    return strJson;
                }
                // Both out parameters are assigned on a normal return, so the null checks below
                // test the session result.
                objchk.getsessionbyid(displayFieldRequest.sessionid, displayFieldRequest.companyid, out karomidb, out userdata);
                if (karomidb == null)
                {
                    strJson.requeststatus = Fendetec.Artwork.status.FAILURE;
                    strJson.errormessage = "DMS.SESSIONDB_INVALID";
                    return strJson;
                }
                if (userdata == null)
                {
                    strJson.requeststatus = Fendetec.Artwork.status.FAILURE;
                    strJson.errormessage = "DMS.SESSIONUSER_INVALID";
                    return strJson;
                }

                // data is passed on without an emptiness check, so a null or empty view selector
                // reaches GetSelectedDisplayField unchanged.
                string strData = displayFieldRequest.data;
                Displayfield objDisplayfield = new Displayfield();
                // Only the connection is set here; unlike save and delete, the read helper is not
                // given the session user.
                objDisplayfield.db = karomidb;
                // Fills displayFields through the out parameter; the returned code alone decides
                // SUCCESS or ERROR below.
                nresult = objDisplayfield.GetSelectedDisplayField(strData, out displayFields);

                ///Transfering the retrieved data into response to send it to client side
                if (nresult == 0)
                {
                    strJson.requeststatus = Fendetec.Artwork.status.SUCCESS;
                    // The envelope carries the helper's DisplayFields instance as returned by the
                    // out parameter.
                    strJson.data = displayFields;
                }
                else
                {
                    // The nonzero helper code goes to the client unchanged, and data stays unset.
                    strJson.errorcode = nresult;
                    strJson.requeststatus = Fendetec.Artwork.status.ERROR;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and the method falls through to the final return,
                // keeping whatever envelope fields were set before the throw.
                Fendetec.Util.errorlogger.logerror(ex);
            }
            finally
            {
                objchk.Dispose();
                objchk = null;
                // The null check prevents a NullReferenceException when getsessionbyid returned no
                // connection and the action stopped with FAILURE.
                if (karomidb != null)
                    karomidb.close();
                karomidb = null;
            }
            return strJson;
        }

        /// <summary>
        /// Method saved the Display Fields in the DB
        /// </summary>
        /// <param name="displayFieldRequest">sessionid-Session ID between client & server
        ///                                   companyid - current user company's name
        ///                                   data - display fields to save
        /// </param>
        /// <returns>Confirmation message when the display fields are saved</returns>
        [HttpPost]
        [ActionName("SaveDisplayField")]
        public Fendetec.Artwork.response<string> SaveDisplayField(request<DisplayFieldsToSave> displayFieldRequest)
        {
            Fendetec.Util.karomidb karomidb = new Fendetec.Util.karomidb();
            Fendetec.Security.user userdata = new Fendetec.Security.user();
            Fendetec.Version5.Session.checksession objchk = new Fendetec.Version5.Session.checksession();
            Fendetec.Artwork.response<string> strJson = new Fendetec.Artwork.response<string>();
            DisplayFields displayFields = new DisplayFields();
            int nresult = -1;

            try
            {
                ///To check whether session ID is valid or not
                if (displayFieldRequest.sessionid == null || displayFieldRequest.sessionid == "" || displayFieldRequest.companyid == null || displayFieldRequest.companyid == "")
                {
                    strJson.requeststatus = Fendetec.Artwork.status.FAILURE;
                    strJson.errormessage = "DMS.SESSIONDB_INVALID";
                    return strJson;
                }
                objchk.getsessionbyid(displayFieldRequest.sessionid, displayFieldRequest.companyid, out karomidb, out userdata);
                if (karomidb == null)
                {
                    strJson.requeststatus = Fendetec.Artwork.status.FAILURE;
                    strJson.errormessage = "DMS.SESSIONDB_INVALID";
                    return strJson;
                }
                if (userdata == null)
                {
                    strJson.requeststatus = Fendetec.Artwork.status.FAILURE;
                    strJson.errormessage = "DMS.SESSIONUSER_INVALID";
                    return strJson;
                }

                // The whole DisplayFieldsToSave payload goes to the helper as received, with no
                // null check here.
                DisplayFieldsToSave displayField = displayFieldRequest.data;
                Displayfield objDisplayfield = new Displayfield();
                objDisplayfield.db = karomidb;
                // Save needs the session user as well as the connection, so both must be set
                // before SaveDisplayField runs.
                objDisplayfield.loggeduser = userdata;
                // A return value of 0 means the save completed; any other value is treated as an
                // error code.
                nresult = objDisplayfield.SaveDisplayField(displayField);

                ///Transfering the result into response to send it to client side
                if (nresult == 0)
                {
                    strJson.requeststatus = Fendetec.Artwork.status.SUCCESS;
                    // On success the client gets a fixed confirmation string instead of the saved
                    // fields.
                    strJson.data = "Saved Successfully";
                }
                else
                {
                    strJson.errorcode = nresult;
                    strJson.requeststatus = Fendetec.Artwork.status.ERROR;
                }
            }
            catch (Exception ex)
            {
                // As in the read action, the exception is logged and the response returns in
                // whatever state it reached.
                Fendetec.Util.errorlogger.logerror(ex);
            }
            finally
            {
                // The same cleanup runs on every exit, closing the connection only if the session
                // lookup produced one.
                objchk.Dispose();
                objchk = null;
                if (karomidb != null)
                    karomidb.close();
                karomidb = null;
            }
            return strJson;
        }

        /// <summary>
        /// Method Deletes the Display Fields in the DB
        /// </summary>
        /// <param name="displayFieldRequest">sessionid-Session ID between client & server
        ///                                   companyid - current user company's name
        ///                                   data - display fields to delete
        /// </param>
        /// <returns>Confirmation message when the display fields are deleted</returns>
        [HttpPost]
        [ActionName("DeleteDisplayField")]
        public Fendetec.Artwork.response<string> DeleteDisplayField(request<DisplayFieldsToSave> displayFieldRequest)
        {
            Fendetec.Util.karomidb karomidb = new Fendetec.Util.karomidb();
            Fendetec.Security.user userdata = new Fendetec.Security.user();
            Fendetec.Version5.Session.checksession objchk = new Fendetec.Version5.Session.checksession();
            Fendetec.Artwork.response<string> strJson = new Fendetec.Artwork.response<string>();
            DisplayFields displayFields = new DisplayFields();
            int nresult = -1;

            try
            {
                ///To check whether session ID is valid or not
                if (displayFieldRequest.sessionid == null || displayFieldRequest.sessionid == "" || displayFieldRequest.companyid == null || displayFieldRequest.companyid == "")
                {
                    strJson.requeststatus = Fendetec.Artwork.status.FAILURE;
                    strJson.errormessage = "DMS.SESSIONDB_INVALID";
                    return strJson;
                }
                objchk.getsessionbyid(displayFieldRequest.sessionid, displayFieldRequest.companyid, out karomidb, out userdata);
                if (karomidb == null)
                {
                    strJson.requeststatus = Fendetec.Artwork.status.FAILURE;
                    strJson.errormessage = "DMS.SESSIONDB_INVALID";
                    return strJson;
                }
                if (userdata == null)
                {
                    strJson.requeststatus = Fendetec.Artwork.status.FAILURE;
                    strJson.errormessage = "DMS.SESSIONUSER_INVALID";
                    return strJson;
                }

                // Delete takes the same DisplayFieldsToSave type as save, so the client identifies
                // what to remove with the same shape it saves with.
                DisplayFieldsToSave displayField = displayFieldRequest.data;
                Displayfield objDisplayfield = new Displayfield();
                objDisplayfield.db = karomidb;
                objDisplayfield.loggeduser = userdata;
                // The helper gets the connection and user set just above; a nonzero return is
                // reported as ERROR.
                nresult = objDisplayfield.RemoveDisplayField(displayField);

                ///Transfering the result into response to send it to client side
                if (nresult == 0)
                {
                    strJson.requeststatus = Fendetec.Artwork.status.SUCCESS;
                    // On success the client gets a fixed confirmation string, and no data about
                    // the deleted fields.
                    strJson.data = "Deleted Successfully";
                }
                else
                {
                    strJson.errorcode = nresult;
                    strJson.requeststatus = Fendetec.Artwork.status.ERROR;
                }
            }
            catch (Exception ex)
            {
                // Logged exceptions do not set an error status here; the response keeps its state
                // from before the throw.
                Fendetec.Util.errorlogger.logerror(ex);
            }
            finally
            {
                objchk.Dispose();
                objchk = null;
                // The null check avoids calling close on a connection that the session lookup did
                // not return.
                if (karomidb != null)
                    karomidb.close();
                karomidb = null;
            }
            return strJson;
        }
    }
}
