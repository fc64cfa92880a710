/*
 * Exposes checklist, checklist-group and collection-attribute operations as ASP.NET Web API POST
 * actions. Each request carries a session id, a company id and a payload. Every action rejects
 * blank ids, resolves them through checksession.getsessionbyid into a database handle and a user,
 * hands both to a Collection, Checklist or ObjectJsonConversion object, calls one domain method,
 * and maps its result onto the response's status, message and data. Write actions first convert
 * the JSON payload into a domain object and cast it to ChecklistItem or ChecklistGroup before
 * calling Checklist. Actions share no state: each builds its own session checker, database handle
 * and user, and its finally block releases them on every exit path.
 */
using Fendetec.Artwork;
using Fendetec.Security;
using Fendetec.Util;
using Fendetec.Version5.Checklist;
using Fendetec.Version5.Collection;
using Fendetec.Version5.Object;
using Fendetec.Version5.Session;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;

namespace valrilio.Controllers.checklist
{
    /// <summary>
    /// The controller has no fields, so actions are independent of one another. All per-request
    /// objects live in local variables of the action that created them.
    /// </summary>
    public class ChecklistController : ApiController
    {
        /// <summary>
        /// Returns the option list from Collection.GetcollectionAttributesExcept for the session's
        /// database and user. SUCCESS is set only when that list is non-null and has at least one
        /// entry. An empty or null list leaves data unset, leaves requeststatus at whatever the
        /// response constructor gives it, and sets no error message.
        /// </summary>
        [HttpPost, ActionName("GetCollectionAttribute")]
        public response<List<option>> GetCollectionAttribute([FromBody] request<string> collectionAttributeRequest)
        {
            response<List<option>> _response = new response<List<option>>();
            List<option> _collectionData = new List<option>();
            // These objects are created up front so the finally block has something to release if
            // the method returns before getsessionbyid runs. Once getsessionbyid is called, its
            // out parameters replace _db and _loggedinuser.
            checksession _checksession = new checksession();
            karomidb _db = new karomidb();
            user _loggedinuser = new user();
            try
            {
                // Blank ids fail fast with only an error message. requeststatus is not set on this
                // path, unlike the two session checks below, which mark SYSFAIL.
                if (collectionAttributeRequest.sessionid == null ||
                      (collectionAttributeRequest.sessionid == "") ||
                       collectionAttributeRequest.companyid == null ||
                       (collectionAttributeRequest.companyid == ""))
                {
                    _response.errormessage = "DMS.SESSIONDB_INVALID";
                    return _response;
                }
                // As an out-parameter call, getsessionbyid must assign both variables. It may
                // assign null, and the null checks that follow are how the action learns that the
                // session or company did not resolve.
                _checksession.getsessionbyid(collectionAttributeRequest.sessionid, collectionAttributeRequest.companyid,
                    out _db, out _loggedinuser);
                // The database check runs before the user check. If both are null, the caller sees
                // only the database message.
                if (_db == null)
                {
                    _response.errormessage = "DMS.SESSIONDB_INVALID";
                    _response.requeststatus = status.SYSFAIL;
                    return _response;
                }
                if (_loggedinuser == null)
                {
                    _response.errormessage = "DMS.SESSIONUSER_INVALID";
                    _response.requeststatus = status.SYSFAIL;
                    return _response;
                }
                // The Collection receives the session's database and user through its initializer
                // before any query runs.
                Collection _collection = new Collection()
                {
                    db = _db,
                    loggedinuser = _loggedinuser
                };
                // The fixed argument "1" is passed as it stands. The result is used only if it is
                // non-null and non-empty.
                _collectionData = _collection.GetcollectionAttributesExcept("1");
                if (_collectionData != null && _collectionData.Count > 0)
                {
                    _response.data = _collectionData;
                    _response.requeststatus = status.SUCCESS;
                }
            }
            catch (Exception e)
            {
                // Any exception in the try, including one thrown by getsessionbyid or the query,
                // becomes SYSFAIL with a fixed message. The exception details go only to the error
                // log.
                _response.errormessage = "GETCOLLECTIONATTRIBUTE_ERROR";
                _response.requeststatus = status.SYSFAIL;
                errorlogger.logerror(e);
            }
            finally
            {
                // finally runs on every exit, including the early returns inside the try. That way
                // the session checker is disposed, the database closed and the user disposed once
                // per request. The null checks are needed because getsessionbyid may have assigned
                // null to either out parameter.
                _checksession.Dispose();
                _checksession = null;
                if (_db != null) _db.close();
                _db = null;
                if (_loggedinuser != null) _loggedinuser.Dispose();
                _loggedinuser = null;
            }
            // This return is reached after success, after an empty result, or after the catch. The
            // response object is returned by reference, so nulling the locals in finally does not
            // affect it.
            return _response;
        }

        /// <summary>
        /// Fetches options from Collection.GetAttributebasedCollection, using the request's data
        /// string as its argument. Session handling, error mapping and cleanup are the same as in
        /// GetCollectionAttribute.
        /// </summary>
        [HttpPost, ActionName("GetCollectionList")]
        public response<List<option>> GetCollectionList([FromBody] request<string> collectionListRequest)
        {
            response<List<option>> _response = new response<List<option>>();
            List<option> _collectionData = new List<option>();
            checksession _checksession = new checksession();
            karomidb _db = new karomidb();
            user _loggedinuser = new user();
            try
            {
                // A blank session or company id returns the DMS.SESSIONDB_INVALID message with no
                // status.
                if (collectionListRequest.sessionid == null ||
                      (collectionListRequest.sessionid == "") ||
                       collectionListRequest.companyid == null ||
                       (collectionListRequest.companyid == ""))
                {
                    _response.errormessage = "DMS.SESSIONDB_INVALID";
                    return _response;
                }
                // The session is resolved before data is inspected, so a bad session is reported
                // even when data is also empty.
                _checksession.getsessionbyid(collectionListRequest.sessionid, collectionListRequest.companyid,
                    out _db, out _loggedinuser);
                if (_db == null)
                {
                    _response.errormessage = "DMS.SESSIONDB_INVALID";
                    _response.requeststatus = status.SYSFAIL;
                    return _response;
                }
                if (_loggedinuser == null)
                {
                    _response.errormessage = "DMS.SESSIONUSER_INVALID";
                    _response.requeststatus = status.SYSFAIL;
                    return _response;
                }
                // A null or empty data string skips the query. The response then comes back with
                // neither data nor a status set, even though the session was valid.
                if (collectionListRequest.data != null && collectionListRequest.data != string.Empty)
                {
                    Collection _collection = new Collection()
                    {
                        db = _db,
                        loggedinuser = _loggedinuser
                    };
                    // The request string goes to the collection method unchanged.
                    _collectionData = _collection.GetAttributebasedCollection(collectionListRequest.data);
                    // An empty list is treated like no result: no data and no SUCCESS.
                    if (_collectionData != null && _collectionData.Count > 0)
                    {
                        _response.data = _collectionData;
                        _response.requeststatus = status.SUCCESS;
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions become SYSFAIL with GETCOLLECTIONLIST_ERROR and are logged.
                _response.errormessage = "GETCOLLECTIONLIST_ERROR";
                _response.requeststatus = status.SYSFAIL;
                errorlogger.logerror(e);
            }
            finally
            {
                // The same release sequence as every action runs here, whether the method returns
                // early, fails or succeeds.
                _checksession.Dispose();
                _checksession = null;
                if (_db != null) _db.close();
                _db = null;
                if (_loggedinuser != null) _loggedinuser.Dispose();
                _loggedinuser = null;
            }
            return _response;
        }

        /// <summary>
        /// Returns ChecklistSecurity entries for the key given in the request's data, using
        /// Checklist.GetChecklistSecurity. Blank ids here produce the message "session Empty"
        /// rather than the DMS code used by the two collection actions.
        /// </summary>
        [HttpPost, ActionName("GetChecklistSecurity")]
        public response<List<ChecklistSecurity>> GetChecklistSecurity([FromBody] request<string> checklistSecurityRequest)
        {
            response<List<ChecklistSecurity>> _response = new response<List<ChecklistSecurity>>();
            List<ChecklistSecurity> _security = new List<ChecklistSecurity>();
            checksession _checksession = new checksession();
            karomidb _db = new karomidb();
            user _loggedinuser = new user();
            try
            {
                // The only effect of this check is the error message; requeststatus stays at its
                // initial value.
                if (checklistSecurityRequest.sessionid == null ||
                      (checklistSecurityRequest.sessionid == "") ||
                       checklistSecurityRequest.companyid == null ||
                       (checklistSecurityRequest.companyid == ""))
                {
                    _response.errormessage = "session Empty";
                    return _response;
                }
                _checksession.getsessionbyid(checklistSecurityRequest.sessionid, checklistSecurityRequest.companyid,
                    out _db, out _loggedinuser);
                if (_db == null)
                {
                    _response.errormessage = "DMS.SESSIONDB_INVALID";
                    _response.requeststatus = status.SYSFAIL;
                    return _response;
                }
                if (_loggedinuser == null)
                {
                    _response.errormessage = "DMS.SESSIONUSER_INVALID";
                    _response.requeststatus = status.SYSFAIL;
                    return _response;
                }
                // As in GetCollectionList, a null or empty data string skips the lookup entirely
                // and returns a bare response.
                if (checklistSecurityRequest.data != null && checklistSecurityRequest.data != string.Empty)
                {
                    // Checklist takes the user through a property named loggeduser, not
                    // loggedinuser as on Collection.
                    Checklist _checklist = new Checklist()
                    {
                        db = _db,
                        loggeduser = _loggedinuser
                    };
                    // Success needs three things at once: a return code of 0, a non-null list, and
                    // at least one entry. For example, a return of 0 with an empty list still
                    // leaves the response without data or SUCCESS, and so does a non-zero code
                    // with a full list.
                    int result = _checklist.GetChecklistSecurity(checklistSecurityRequest.data, out _security);
                    if (result == 0 && _security != null && _security.Count > 0)
                    {
                        _response.data = _security;
                        _response.requeststatus = status.SUCCESS;
                    }
                }
            }
            catch (Exception e)
            {
                // The read action reports exceptions as SYSFAIL with ERROR_FETCHDATA.
                _response.errormessage = "ERROR_FETCHDATA";
                _response.requeststatus = status.SYSFAIL;
                // A fixed message is logged before the exception itself, so the log entry
                // identifies this action.
                errorlogger.logmessage("Error while Getting ChecklistSecurity");
                errorlogger.logerror(e);
            }
            finally
            {
                _checksession.Dispose();
                _checksession = null;
                if (_db != null) _db.close();
                _db = null;
                if (_loggedinuser != null) _loggedinuser.Dispose();
                _loggedinuser = null;
            }
            return _response;
        }

        /// <summary>
        /// Builds one ChecklistItemsandRelatedItems from two Checklist calls: the checklist items,
        /// then the related items, both fetched without an argument. The request's data is not
        /// used.
        /// </summary>
        [HttpPost, ActionName("GetChecklistItems")]
        public response<ChecklistItemsandRelatedItems> GetChecklistItems([FromBody] request<String> checklistItemRequest)
        {
            response<ChecklistItemsandRelatedItems> _response = new response<ChecklistItemsandRelatedItems>();
            ChecklistItemsandRelatedItems _collectionData = new ChecklistItemsandRelatedItems();
            checksession _checksession = new checksession();
            karomidb _db = new karomidb();
            user _loggedinuser = new user();
            try
            {
                // Blank ids return "session Empty" with no status.
                if (checklistItemRequest.sessionid == null ||
                      (checklistItemRequest.sessionid == "") ||
                       checklistItemRequest.companyid == null ||
                       (checklistItemRequest.companyid == ""))
                {
                    _response.errormessage = "session Empty";
                    return _response;
                }
                _checksession.getsessionbyid(checklistItemRequest.sessionid, checklistItemRequest.companyid,
                    out _db, out _loggedinuser);
                if (_db == null)
                {
                    _response.errormessage = "DMS.SESSIONDB_INVALID";
                    _response.requeststatus = status.SYSFAIL;
                    return _response;
                }
                if (_loggedinuser == null)
                {
                    _response.errormessage = "DMS.SESSIONUSER_INVALID";
                    _response.requeststatus = status.SYSFAIL;
                    return _response;
                }
                Checklist _collection = new Checklist()
                {
                    db = _db,
                    loggeduser = _loggedinuser
                };
                // The same list variable receives both out results.
                List<option> item = new List<option>();
                _collection.GetChecklistItems(out item);
                // The first list is stored in checklistItems before the second call reassigns the
                // variable. This order is what keeps the two lists separate in the response.
                _collectionData.checklistItems = item;
                // Only GetRelatedItems's return code is kept and compared. The GetChecklistItems
                // call's return value is discarded.
                int dbresult = _collection.GetRelatedItems(out item);
                _collectionData.relatedItems = item;
                // Success needs a related-items code other than -1 and at least one entry in each
                // list. If either out list came back null, Count would throw, and the catch would
                // report GETCHECKLISTITEM_ERROR.
                if (dbresult != -1 && _collectionData.relatedItems.Count > 0 && _collectionData.checklistItems.Count > 0)
                {
                    _response.data = _collectionData;
                    _response.requeststatus = status.SUCCESS;
                }
            }
            catch (Exception e)
            {
                // Exceptions are SYSFAIL with GETCHECKLISTITEM_ERROR.
                _response.errormessage = "GETCHECKLISTITEM_ERROR";
                _response.requeststatus = status.SYSFAIL;
                errorlogger.logerror(e);
            }
            finally
            {
                _checksession.Dispose();
                _checksession = null;
                if (_db != null) _db.close();
                _db = null;
                if (_loggedinuser != null) _loggedinuser.Dispose();
                _loggedinuser = null;
            }
            return _response;
        }

        /// <summary>
        /// Creates a checklist item from the JSON payload. The payload is converted by
        /// ObjectJsonConversion, cast to ChecklistItem and passed to Checklist.SaveChecklist. Once
        /// the save runs, its integer result is returned in data in every outcome.
        /// </summary>
        [HttpPost, ActionName("SaveChecklistItem")]
        public response<int> SaveChecklistItem([FromBody] request<jsonobject> saveChecklistItemRequest)
        {
            response<int> _response = new response<int>();
            checksession _checksession = new checksession();
            karomidb _db = new karomidb();
            user _loggedinuser = new user();
            try
            {
                // Blank ids return "session Empty"; requeststatus and data keep their initial
                // values.
                if (saveChecklistItemRequest.sessionid == null ||
                     (saveChecklistItemRequest.sessionid == "") ||
                      saveChecklistItemRequest.companyid == null ||
                      (saveChecklistItemRequest.companyid == ""))
                {
                    _response.errormessage = "session Empty";
                    return _response;
                }
                _checksession.getsessionbyid(
                      saveChecklistItemRequest.sessionid, saveChecklistItemRequest.companyid,
                      out _db, out _loggedinuser);

                if (_db == null)
                {
                    _response.errormessage = "DMS.SESSIONDB_INVALID";
                    _response.requeststatus = status.SYSFAIL;
                    return _response;
                }
                if (_loggedinuser == null)
                {
                    _response.errormessage = "DMS.SESSIONUSER_INVALID";
                    _response.requeststatus = status.SYSFAIL;
                    return _response;
                }
                // A null payload skips all work and falls through to the final return with status
                // and data untouched.
                if (saveChecklistItemRequest.data != null)
                {
                    int result = -1;
                    object _currentobject = null;
                    // The converter needs the session's database and user before JsontoObject is
                    // called.
                    ObjectJsonConversion objconversion = new ObjectJsonConversion();
                    objconversion.db = _db;
                    objconversion.loggedinuser = _loggedinuser;
                    // JsontoObject reports failure as -1. Any other value lets the code go on to
                    // use the converted object.
                    result = objconversion.JsontoObject(saveChecklistItemRequest.data, out _currentobject);
                    if (result != -1 && objconversion != null)
                    {
                        ChecklistItem _checklist = new ChecklistItem();
                        // The cast throws InvalidCastException if the payload converts to some
                        // other type. That exception lands in the catch and yields FAIL with
                        // ADDCHECKLISTEXCEPTION.
                        _checklist = (ChecklistItem)_currentobject;
                        Checklist _collection = new Checklist();
                        _collection.db = _db;
                        _collection.loggeduser = _loggedinuser;

                        // SaveChecklist's result is mapped as follows: -1 is failure, 60 is a
                        // duplicate, and any other value is success returned unchanged in data.
                        // For example, a result of 0 or 15 yields SUCCESS with data 0 or 15.
                        result = _collection.SaveChecklist(_checklist);
                        if (result == -1)
                        {
                            _response.requeststatus = status.FAIL;
                            _response.errormessage = "CHECKLISTITEMADD_ERROR";
                            _response.data = result;
                            return _response;
                        }
                        else if (result == 60)
                        {
                            _response.requeststatus = status.FAIL;
                            _response.errormessage = "CHECKLIST_ALREADY_EXISTS";
                            _response.data = result;
                            return _response;
                        }
                        else
                        {
                            // Success carries a message key as well as the code, unlike the edit
                            // and status actions.
                            _response.requeststatus = status.SUCCESS;
                            _response.errormessage = "CHECKLISTITEM_ADD_SUCCESS";
                            _response.data = result;
                        }
                    }
                    else
                    {
                        // When conversion fails, the action answers FAIL with the fixed code 8965
                        // in data and no error message.
                        result = 8965;
                        _response.requeststatus = status.FAIL;
                        _response.data = result;
                        return _response;
                    }
                }
            }
            catch (Exception e)
            {
                // Write actions report exceptions as FAIL, while the read actions use SYSFAIL.
                _response.errormessage = "ADDCHECKLISTEXCEPTION";
                _response.requeststatus = status.FAIL;
                errorlogger.logerror(e);
            }
            finally
            {
                _checksession.Dispose();
                _checksession = null;
                if (_db != null) _db.close();
                _db = null;
                if (_loggedinuser != null) _loggedinuser.Dispose();
                _loggedinuser = null;
            }
            return _response;
        }

        /// <summary>
        /// Updates a checklist item along the same conversion path as SaveChecklistItem, but
        /// through Checklist.EditChecklist. Only a result of exactly 0 counts as success.
        /// </summary>
        [HttpPost, ActionName("EditChecklistItem")]
        public response<int> EditChecklistItem([FromBody] request<jsonobject> saveChecklistItemRequest)
        {
            response<int> _response = new response<int>();
            checksession _checksession = new checksession();
            karomidb _db = new karomidb();
            user _loggedinuser = new user();
            try
            {
                if (saveChecklistItemRequest.sessionid == null ||
                     (saveChecklistItemRequest.sessionid == "") ||
                      saveChecklistItemRequest.companyid == null ||
                      (saveChecklistItemRequest.companyid == ""))
                {
                    _response.errormessage = "session Empty";
                    return _response;
                }
                _checksession.getsessionbyid(
                      saveChecklistItemRequest.sessionid, saveChecklistItemRequest.companyid,
                      out _db, out _loggedinuser);

                if (_db == null)
                {
                    _response.errormessage = "DMS.SESSIONDB_INVALID";
                    _response.requeststatus = status.SYSFAIL;
                    return _response;
                }
                if (_loggedinuser == null)
                {
                    _response.errormessage = "DMS.SESSIONUSER_INVALID";
                    _response.requeststatus = status.SYSFAIL;
                    return _response;
                }
                // A null payload returns a response with no status or data set.
                if (saveChecklistItemRequest.data != null)
                {
                    int result = -1;
                    object _currentobject = null;
                    ObjectJsonConversion objconversion = new ObjectJsonConversion();
                    objconversion.db = _db;
                    objconversion.loggedinuser = _loggedinuser;
                    // A -1 from conversion skips the edit and returns 8965.
                    result = objconversion.JsontoObject(saveChecklistItemRequest.data, out _currentobject);
                    if (result != -1 && objconversion != null)
                    {
                        ChecklistItem _checklist = new ChecklistItem();
                        // A payload that does not convert to a ChecklistItem throws here and ends
                        // in the catch with UPDATECHECKLISTEXCEPTION.
                        _checklist = (ChecklistItem)_currentobject;
                        Checklist _collection = new Checklist();
                        _collection.db = _db;
                        _collection.loggeduser = _loggedinuser;

                        // Any non-zero result, whether -1, 60 or another value, is FAIL with
                        // UPDATECHECKLISTERRROR and the code in data. The edit path has no
                        // separate duplicate case.
                        result = _collection.EditChecklist(_checklist);
                        if (result != 0)
                        {
                            _response.requeststatus = status.FAIL;
                            _response.errormessage = "UPDATECHECKLISTERRROR";
                            _response.data = result;
                            return _response;
                        }
                        else
                        {
                            // On success data holds 0 and errormessage stays unset.
                            _response.requeststatus = status.SUCCESS;
                            _response.data = result;
                        }
                    }
                    else
                    {
                        result = 8965;
                        _response.requeststatus = status.FAIL;
                        _response.data = result;
                        return _response;
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are FAIL with UPDATECHECKLISTEXCEPTION and are logged.
                _response.errormessage = "UPDATECHECKLISTEXCEPTION";
                _response.requeststatus = status.FAIL;
                errorlogger.logerror(e);
            }
            finally
            {
                _checksession.Dispose();
                _checksession = null;
                if (_db != null) _db.close();
                _db = null;
                if (_loggedinuser != null) _loggedinuser.Dispose();
                _loggedinuser = null;
            }
            return _response;
        }

        /// <summary>
        /// Changes a checklist item's status through Checklist.ChangeChecklistStatus after the same
        /// JSON conversion and cast as the other item write actions. Only a result of 0 is SUCCESS.
        /// </summary>
        [HttpPost, ActionName("ChangeChecklistStatus")]
        public response<int> ChangeChecklistStatus([FromBody] request<jsonobject> checklistStatusRequest)
        {
            response<int> _response = new response<int>();
            checksession _checksession = new checksession();
            karomidb _db = new karomidb();
            user _loggedinuser = new user();
            try
            {
                if (checklistStatusRequest.sessionid == null ||
                     (checklistStatusRequest.sessionid == "") ||
                      checklistStatusRequest.companyid == null ||
                      (checklistStatusRequest.companyid == ""))
                {
                    _response.errormessage = "session Empty";
                    return _response;
                }
                _checksession.getsessionbyid(
                      checklistStatusRequest.sessionid, checklistStatusRequest.companyid,
                      out _db, out _loggedinuser);

                if (_db == null)
                {
                    _response.errormessage = "DMS.SESSIONDB_INVALID";
                    _response.requeststatus = status.SYSFAIL;
                    return _response;
                }
                if (_loggedinuser == null)
                {
                    _response.errormessage = "DMS.SESSIONUSER_INVALID";
                    _response.requeststatus = status.SYSFAIL;
                    return _response;
                }
                // A null payload skips the change; the response keeps its initial status and data.
                if (checklistStatusRequest.data != null)
                {
                    int result = -1;
                    // resource starts empty and nothing in this method assigns it another value. A
                    // failed status change therefore carries an empty error message, and the
                    // caller must read the code in data.
                    string resource = string.Empty;
                    object _currentobject = null;
                    ObjectJsonConversion objconversion = new ObjectJsonConversion();
                    objconversion.db = _db;
                    objconversion.loggedinuser = _loggedinuser;
                    // Conversion failure returns FAIL with 8965 in data, as in the other write
                    // actions.
                    result = objconversion.JsontoObject(checklistStatusRequest.data, out _currentobject);
                    if (result != -1 && objconversion != null)
                    {
                        ChecklistItem _checklist = new ChecklistItem();
                        _checklist = (ChecklistItem)_currentobject;
                        Checklist _collection = new Checklist();
                        _collection.db = _db;
                        _collection.loggeduser = _loggedinuser;

                        resource = string.Empty;
                        // The whole converted ChecklistItem is passed, so any fields the status
                        // change reads must be present in the JSON payload.
                        result = _collection.ChangeChecklistStatus(_checklist);
                        // Any non-zero code is FAIL, with the code returned in data.
                        if (result != 0)
                        {
                            _response.requeststatus = status.FAIL;
                            _response.errormessage = resource;
                            _response.data = result;
                            return _response;
                        }
                        else
                        {
                            // Success returns 0 in data and sets no message.
                            _response.requeststatus = status.SUCCESS;
                            _response.data = result;
                        }
                    }
                    else
                    {
                        result = 8965;
                        _response.requeststatus = status.FAIL;
                        _response.data = result;
                        return _response;
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions, including a failed cast to ChecklistItem, yield FAIL with
                // EXCEPTION_STATUS_CHANGE.
                _response.errormessage = "EXCEPTION_STATUS_CHANGE";
                _response.requeststatus = status.FAIL;
                errorlogger.logerror(e);
            }
            finally
            {
                _checksession.Dispose();
                _checksession = null;
                if (_db != null) _db.close();
                _db = null;
                if (_loggedinuser != null) _loggedinuser.Dispose();
                _loggedinuser = null;
            }
            return _response;
        }

        /// <summary>
        /// Creates a checklist group from the JSON payload through Checklist.SaveChecklistGroup.
        /// Its result mapping differs from SaveChecklistItem: 60 means the group exists, only 0 is
        /// success, and every other value, -1 included, is CHECKLISTGROUP_ADD_ERROR.
        /// </summary>
        [HttpPost, ActionName("SaveChecklistGroup")]
        public response<int> SaveChecklistGroup([FromBody] request<jsonobject> saveChecklistGroupRequest)
        {
            response<int> _response = new response<int>();
            checksession _checksession = new checksession();
            karomidb _db = new karomidb();
            user _loggedinuser = new user();
            try
            {
                if (saveChecklistGroupRequest.sessionid == null ||
                     (saveChecklistGroupRequest.sessionid == "") ||
                      saveChecklistGroupRequest.companyid == null ||
                      (saveChecklistGroupRequest.companyid == ""))
                {
                    _response.errormessage = "session Empty";
                    return _response;
                }
                _checksession.getsessionbyid(
                      saveChecklistGroupRequest.sessionid, saveChecklistGroupRequest.companyid,
                      out _db, out _loggedinuser);

                if (_db == null)
                {
                    _response.errormessage = "DMS.SESSIONDB_INVALID";
                    _response.requeststatus = status.SYSFAIL;
                    return _response;
                }
                if (_loggedinuser == null)
                {
                    _response.errormessage = "DMS.SESSIONUSER_INVALID";
                    _response.requeststatus = status.SYSFAIL;
                    return _response;
                }
                // A null payload returns a response with no status or data set.
                if (saveChecklistGroupRequest.data != null)
                {
                    int result = -1;
                    object _currentobject = null;
                    ObjectJsonConversion objconversion = new ObjectJsonConversion();
                    objconversion.db = _db;
                    objconversion.loggedinuser = _loggedinuser;
                    // Conversion shares the -1 failure convention with the item actions.
                    result = objconversion.JsontoObject(saveChecklistGroupRequest.data, out _currentobject);
                    if (result != -1 && objconversion != null)
                    {
                        ChecklistGroup _checklistGroup = new ChecklistGroup();
                        // The payload must convert to a ChecklistGroup. Any other type throws here
                        // and becomes FAIL with CHECKLISTGROUP_EXCEPTION.
                        _checklistGroup = (ChecklistGroup)_currentobject;
                        Checklist _collection = new Checklist();

                        _collection.db = _db;
                        _collection.loggeduser = _loggedinuser;

                        result = _collection.SaveChecklistGroup(_checklistGroup);
                        // The duplicate check comes first, so 60 is never treated as a generic
                        // failure.
                        if (result == 60)
                        {
                            _response.requeststatus = status.FAIL;
                            _response.errormessage = "CHECKLISTGROUP_EXISTS";
                            _response.data = result;
                            return _response;
                        }
                        else if (result == 0)
                        {
                            _response.requeststatus = status.SUCCESS;
                            _response.errormessage = "CHECKLISTGROUP_ADD_SUCCESS";
                            _response.data = result;
                            return _response;
                        }
                        else
                        {
                            _response.requeststatus = status.FAIL;
                            _response.errormessage = "CHECKLISTGROUP_ADD_ERROR";
                            _response.data = result;
                        }
                    }
                    else
                    {
                        // Conversion failure returns FAIL with 8965 and no message.
                        result = 8965;
                        _response.requeststatus = status.FAIL;
                        _response.data = result;
                        return _response;
                    }
                }
            }
            catch (Exception e)
            {
                _response.errormessage = "CHECKLISTGROUP_EXCEPTION";
                _response.requeststatus = status.FAIL;
                errorlogger.logerror(e);
            }
            finally
            {
                _checksession.Dispose();
                _checksession = null;
                if (_db != null) _db.close();
                _db = null;
                if (_loggedinuser != null) _loggedinuser.Dispose();
                _loggedinuser = null;
            }
            return _response;
        }

        /// <summary>
        /// Updates a checklist group through Checklist.EditChecklistGroup after converting the
        /// payload. Only 0 is success, and every branch in the try returns directly.
        /// </summary>
        [HttpPost, ActionName("EditChecklistGroup")]
        public response<int> EditChecklistGroup([FromBody] request<jsonobject> editChecklistGroupRequest)
        {
            response<int> _response = new response<int>();
            checksession _checksession = new checksession();
            karomidb _db = new karomidb();
            user _loggedinuser = new user();
            try
            {
                if (editChecklistGroupRequest.sessionid == null ||
                     (editChecklistGroupRequest.sessionid == "") ||
                      editChecklistGroupRequest.companyid == null ||
                      (editChecklistGroupRequest.companyid == ""))
                {
                    _response.errormessage = "session Empty";
                    return _response;
                }
                _checksession.getsessionbyid(
                      editChecklistGroupRequest.sessionid, editChecklistGroupRequest.companyid,
                      out _db, out _loggedinuser);

                if (_db == null)
                {
                    _response.errormessage = "DMS.SESSIONDB_INVALID";
                    _response.requeststatus = status.SYSFAIL;
                    return _response;
                }
                if (_loggedinuser == null)
                {
                    _response.errormessage = "DMS.SESSIONUSER_INVALID";
                    _response.requeststatus = status.SYSFAIL;
                    return _response;
                }
                // A null payload is the only path in the try that reaches the final return.
                if (editChecklistGroupRequest.data != null)
                {
                    int result = -1;
                    // resource remains an empty string, so a failed edit sends an empty message
                    // with the code in data.
                    string resource = string.Empty;
                    object _currentobject = null;
                    ObjectJsonConversion objconversion = new ObjectJsonConversion();
                    objconversion.db = _db;
                    objconversion.loggedinuser = _loggedinuser;
                    result = objconversion.JsontoObject(editChecklistGroupRequest.data, out _currentobject);
                    if (result != -1 && objconversion != null)
                    {
                        ChecklistGroup _checklist = new ChecklistGroup();
                        // A payload that converts to a type other than ChecklistGroup throws here
                        // and becomes FAIL with EXCEPTION_EDIT_GROUP.
                        _checklist = (ChecklistGroup)_currentobject;
                        Checklist _collection = new Checklist();
                        _collection.db = _db;
                        _collection.loggeduser = _loggedinuser;

                        resource = string.Empty;
                        result = _collection.EditChecklistGroup(_checklist);
                        // Any non-zero code, for example -1 or 60, is FAIL with the code in data.
                        if (result != 0)
                        {
                            _response.requeststatus = status.FAIL;
                            _response.errormessage = resource;
                            _response.data = result;
                            return _response;
                        }
                        else
                        {
                            // Success sets 0 in data with no message.
                            _response.requeststatus = status.SUCCESS;
                            _response.data = result;
                            return _response;
                        }
                    }
                    else
                    {
                        result = 8965;
                        _response.requeststatus = status.FAIL;
                        _response.data = result;
                        return _response;
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are FAIL with EXCEPTION_EDIT_GROUP and are logged.
                _response.errormessage = "EXCEPTION_EDIT_GROUP";
                _response.requeststatus = status.FAIL;
                errorlogger.logerror(e);
            }
            finally
            {
                _checksession.Dispose();
                _checksession = null;
                if (_db != null) _db.close();
                _db = null;
                if (_loggedinuser != null) _loggedinuser.Dispose();
                _loggedinuser = null;
            }
            return _response;
        }

        /// <summary>
        /// Changes a checklist group's status through Checklist.ChangeChecklistGroupStatus after
        /// the same conversion path. Only a result of 0 is SUCCESS, and the error message on
        /// failure is empty.
        /// </summary>
        [HttpPost, ActionName("ChangeChecklistGroupStatus")]
        public response<int> ChangeChecklistGroupStatus([FromBody] request<jsonobject> checklistGroupStatusRequest)
        {
            response<int> _response = new response<int>();
            checksession _checksession = new checksession();
            karomidb _db = new karomidb();
            user _loggedinuser = new user();
            try
            {
                if (checklistGroupStatusRequest.sessionid == null ||
                     (checklistGroupStatusRequest.sessionid == "") ||
                      checklistGroupStatusRequest.companyid == null ||
                      (checklistGroupStatusRequest.companyid == ""))
                {
                    _response.errormessage = "session Empty";
                    return _response;
                }
                _checksession.getsessionbyid(
                      checklistGroupStatusRequest.sessionid, checklistGroupStatusRequest.companyid,
                      out _db, out _loggedinuser);

                if (_db == null)
                {
                    _response.errormessage = "DMS.SESSIONDB_INVALID";
                    _response.requeststatus = status.SYSFAIL;
                    return _response;
                }
                if (_loggedinuser == null)
                {
                    _response.errormessage = "DMS.SESSIONUSER_INVALID";
                    _response.requeststatus = status.SYSFAIL;
                    return _response;
                }
                // A null payload leaves the response with its initial status and data.
                if (checklistGroupStatusRequest.data != null)
                {
                    int result = -1;
                    // resource stays an empty string and becomes the error message on failure.
                    string resource = string.Empty;
                    object _currentobject = null;
                    ObjectJsonConversion objconversion = new ObjectJsonConversion();
                    objconversion.db = _db;
                    objconversion.loggedinuser = _loggedinuser;
                    result = objconversion.JsontoObject(checklistGroupStatusRequest.data, out _currentobject);
                    if (result != -1 && objconversion != null)
                    {
                        ChecklistGroup _checklistGroup = new ChecklistGroup();
                        // The converted object must be a ChecklistGroup; otherwise the cast throws
                        // and the catch reports EXCEPTION_GROUPSTATUS_CHANGE.
                        _checklistGroup = (ChecklistGroup)_currentobject;
                        Checklist _collection = new Checklist();
                        _collection.db = _db;
                        _collection.loggeduser = _loggedinuser;

                        resource = string.Empty;
                        // The full converted group is passed to the status change.
                        result = _collection.ChangeChecklistGroupStatus(_checklistGroup);
                        // Any non-zero code is FAIL with the code in data.
                        if (result != 0)
                        {
                            _response.requeststatus = status.FAIL;
                            _response.errormessage = resource;
                            _response.data = result;
                            return _response;
                        }
                        else
                        {
                            _response.requeststatus = status.SUCCESS;
                            _response.data = result;
                        }
                    }
                    else
                    {
                        // Conversion failure returns FAIL with 8965 in data.
                        result = 8965;
                        _response.requeststatus = status.FAIL;
                        _response.data = result;
                        return _response;
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are FAIL and are logged.
                _response.errormessage = "EXCEPTION_GROUPSTATUS_CHANGE";
                _response.requeststatus = status.FAIL;
                errorlogger.logerror(e);
            }
            finally
            {
                _checksession.Dispose();
                _checksession = null;
                if (_db != null) _db.close();
                _db = null;
                if (_loggedinuser != null) _loggedinuser.Dispose();
                _loggedinuser = null;
            }
            return _response;
        }

        /// <summary>
        /// Returns the same pair of lists as GetChecklistItems, but both Checklist calls receive
        /// the request's data as their argument. data is not checked for null or empty, so whatever
        /// arrives is passed straight through.
        /// </summary>
        [HttpPost, ActionName("GetChecklistItemsbyGroupid")]
        public response<ChecklistItemsandRelatedItems> GetChecklistItemsbyGroupid([FromBody] request<string> checklistItemRequest)
        {
            response<ChecklistItemsandRelatedItems> _response = new response<ChecklistItemsandRelatedItems>();
            ChecklistItemsandRelatedItems _collectionData = new ChecklistItemsandRelatedItems();
            List<option> _checklistItems = new List<option>();
            checksession _checksession = new checksession();
            karomidb _db = new karomidb();
            user _loggedinuser = new user();
            try
            {
                if (checklistItemRequest.sessionid == null ||
                      (checklistItemRequest.sessionid == "") ||
                       checklistItemRequest.companyid == null ||
                       (checklistItemRequest.companyid == ""))
                {
                    _response.errormessage = "session Empty";
                    return _response;
                }
                _checksession.getsessionbyid(checklistItemRequest.sessionid, checklistItemRequest.companyid,
                    out _db, out _loggedinuser);
                if (_db == null)
                {
                    _response.errormessage = "DMS.SESSIONDB_INVALID";
                    _response.requeststatus = status.SYSFAIL;
                    return _response;
                }
                if (_loggedinuser == null)
                {
                    _response.errormessage = "DMS.SESSIONUSER_INVALID";
                    _response.requeststatus = status.SYSFAIL;
                    return _response;
                }
                Checklist _collection = new Checklist()
                {
                    db = _db,
                    loggeduser = _loggedinuser
                };
                // The return code of this first call is not kept.
                _collection.GetChecklistItems(checklistItemRequest.data, out _checklistItems);
                // The first list is stored in checklistItems before the same variable is reused
                // for the related items.
                _collectionData.checklistItems = _checklistItems;
                // After this call, _checklistItems refers to the related-items list.
                int dbresult = _collection.GetRelatedItems(checklistItemRequest.data, out _checklistItems);
                _collectionData.relatedItems = _checklistItems;
                // Because of that reuse, the Count test looks at the related items only. A
                // non-empty related list with an empty checklist-items list still yields SUCCESS,
                // while an empty related list does not.
                if (dbresult != -1 && _checklistItems.Count > 0)
                {
                    _response.data = _collectionData;
                    _response.requeststatus = status.SUCCESS;
                }
            }
            catch (Exception e)
            {
                // Exceptions are SYSFAIL with EXCEPTION_GETCHECKLIST_BYGROUPID.
                _response.errormessage = "EXCEPTION_GETCHECKLIST_BYGROUPID";
                _response.requeststatus = status.SYSFAIL;
                errorlogger.logerror(e);
            }
            finally
            {
                _checksession.Dispose();
                _checksession = null;
                if (_db != null) _db.close();
                _db = null;
                if (_loggedinuser != null) _loggedinuser.Dispose();
                _loggedinuser = null;
            }
            return _response;
        }

        /// <summary>
        /// Returns the option list from Collection.GetAttributes, which takes no argument. The
        /// request's data is not used.
        /// </summary>
        [HttpPost, ActionName("CollectionAttribute")]
        public response<List<option>> CollectionAttribute([FromBody] request<string> collectionAttributeRequest)
        {
            response<List<option>> _response = new response<List<option>>();
            List<option> _collectionData = new List<option>();
            checksession _checksession = new checksession();
            karomidb _db = new karomidb();
            user _loggedinuser = new user();
            try
            {
                // Blank ids return "session Empty" with no status.
                if (collectionAttributeRequest.sessionid == null ||
                      (collectionAttributeRequest.sessionid == "") ||
                       collectionAttributeRequest.companyid == null ||
                       (collectionAttributeRequest.companyid == ""))
                {
                    _response.errormessage = "session Empty";
                    return _response;
                }
                _checksession.getsessionbyid(collectionAttributeRequest.sessionid, collectionAttributeRequest.companyid,
                    out _db, out _loggedinuser);
                if (_db == null)
                {
                    _response.errormessage = "DMS.SESSIONDB_INVALID";
                    _response.requeststatus = status.SYSFAIL;
                    return _response;
                }
                if (_loggedinuser == null)
                {
                    _response.errormessage = "DMS.SESSIONUSER_INVALID";
                    _response.requeststatus = status.SYSFAIL;
                    return _response;
                }
                Collection _collection = new Collection()
                {
                    db = _db,
                    loggedinuser = _loggedinuser
                };
                // The list is used only if it is non-null and has entries. Otherwise the response
                // has neither data nor a status.
                _collectionData = _collection.GetAttributes();
                if (_collectionData != null && _collectionData.Count > 0)
                {
                    _response.data = _collectionData;
                    _response.requeststatus = status.SUCCESS;
                }
            }
            catch (Exception e)
            {
                // Exceptions are SYSFAIL with ADDCOLLECTIONATTRIBUTE_ERROR and are logged.
                _response.errormessage = "ADDCOLLECTIONATTRIBUTE_ERROR";
                _response.requeststatus = status.SYSFAIL;
                errorlogger.logerror(e);
            }
            finally
            {
                // Release happens here as in every other action, on every exit path.
                _checksession.Dispose();
                _checksession = null;
                if (_db != null) _db.close();
                _db = null;
                if (_loggedinuser != null) _loggedinuser.Dispose();
                _loggedinuser = null;
            }
            return _response;
        }
    }
}
