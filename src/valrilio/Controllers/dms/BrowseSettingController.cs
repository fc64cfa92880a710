// INCLUDE STATEMENTS
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Http;

using Fendetec.Artwork;
using Fendetec.Version5;
using Fendetec.Security;
using Fendetec.Version5.DMS;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Fendetec.Util;
using Fendetec.Version5.DMS.Browse;
using Fendetec.Version5.DMS.Assets;
using Fendetec.Version5.Session;
using Fendetec.Version5.Object;

namespace valrilio.Controllers.dms
{
    /// <summary>
    /// Exposes four POST actions that add or update a DMS browse setting, change its status, read
    /// its fields and delete it. Every action follows one path: reject a request whose sessionid or
    /// companyid is null or empty, resolve the session into a database handle and logged-in user
    /// through checksession, give both to a new BrowseSetting, then call its operation. A return
    /// value of 0 maps to success and anything else to a warning. The status, get and delete
    /// actions first Load the setting by its browse ID and check ifexists before acting. Each
    /// finally block disposes the session checker, BrowseSetting, database and user, so they live
    /// for one request only.
    /// </summary>
    public class BrowseSettingController : System.Web.Http.ApiController
    {
        #region BROWSE-METHODS

        /// <summary>
        /// Converts the JSON in data into a BrowseFieldsSetting and either updates or adds it,
        /// depending on its actionToPerform. On success, and also when the add or update fails, the
        /// response carries the converted object with the operation's return value as errorcode. A
        /// failed conversion returns no data. An exception returns data null and leaves errorcode
        /// at its default.
        /// </summary>
        [System.Web.Http.HttpPost]
        [System.Web.Http.ActionName("AddBrowseSetting")]
        public Fendetec.Artwork.response<BrowseFieldsSetting> AddBrowseSetting([System.Web.Http.FromBody] Fendetec.Version5.Session.request<jsonobject> browseDetails)
        {
            response<BrowseFieldsSetting> _returnResponse = new response<BrowseFieldsSetting>();
            Fendetec.Version5.Session.checksession _checkSession = new Fendetec.Version5.Session.checksession();
            BrowseSetting _browse = new BrowseSetting();
            // These instances are only placeholders, because getsessionbyid assigns both through
            // out parameters and the finally block disposes whatever it returned. If the early
            // session check returns first, these initial instances are the ones disposed.
            karomidb _appdb = new karomidb();
            user _loggedinuser = new user();
            BrowseFieldsSetting _browsesettings = new BrowseFieldsSetting();
            ObjectJsonConversion _conversion = new ObjectJsonConversion();
            string _sessionid = string.Empty;
            string _companyid = string.Empty;
            int _retvalue = -1;

            // JsontoObject replaces this value through its out parameter. The code below casts it
            // to BrowseFieldsSetting, so a result of any other type throws an
            // InvalidCastException, which the catch reports.
            object _browseObject = new BrowseFieldsSetting();

            try
            {
                // Both identifiers are needed to find the session, so a null or empty value in
                // either returns a warning at once. The finally block still runs on this return.
                // If browseDetails itself is null, reading sessionid throws and the request ends
                // in the catch.
                if (browseDetails.sessionid == null || browseDetails.sessionid == "" || browseDetails.companyid == null || browseDetails.companyid == "")
                {
                    _returnResponse.requeststatus = status.warning;
                    _returnResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return _returnResponse;
                }

                // Resolves the session for this company and returns, through out parameters, the
                // database handle and the user the request acts as. A null in either is treated as
                // an invalid session below.
                _checkSession.getsessionbyid(browseDetails.sessionid, browseDetails.companyid, out _appdb, out _loggedinuser);

                if (_appdb == null)
                {
                    _returnResponse.requeststatus = status.warning;
                    _returnResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return _returnResponse;
                }

                if (_loggedinuser == null)
                {
                    _returnResponse.requeststatus = status.warning;
                    _returnResponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    return _returnResponse;
                }

                // BrowseSetting works against this database as this user, so both must be set
                // before any add, update, load or delete call.
                _browse.db = _appdb;
                _browse.loggedinuser = _loggedinuser;

                // Only a return value of 0 goes on to add or update. Any other value is reported
                // as a conversion warning with the return value as errorcode.
                _retvalue = _conversion.JsontoObject(browseDetails.data, out _browseObject);
                if (_retvalue == 0)
                {
                    // The action is compared in upper case, so "update", "Update" and "UPDATE" all
                    // update an existing setting. Any other value, such as "ADD" or an empty
                    // string, adds a new one. A null actionToPerform throws on ToUpper and ends in
                    // the catch.
                    if (((BrowseFieldsSetting)_browseObject).actionToPerform.ToUpper() == "UPDATE")
                    {
                        _retvalue = _browse.UpdateBrowseSetting((BrowseFieldsSetting)_browseObject);
                    }
                    else
                    {
                        _retvalue = _browse.AddBrowseSetting((BrowseFieldsSetting)_browseObject);
                    }

                    // Both branches send back the converted object with the return value as
                    // errorcode; only requeststatus tells the caller whether the add or update
                    // succeeded.
                    if (_retvalue == 0)
                    {
                        _returnResponse.errorcode = _retvalue;
                        _returnResponse.data = (BrowseFieldsSetting)_browseObject;
                        _returnResponse.requeststatus = status.success;
                    }
                    else
                    {
                        _returnResponse.errorcode = _retvalue;
                        _returnResponse.data = (BrowseFieldsSetting)_browseObject;
                        _returnResponse.requeststatus = status.warning;
                    }
                }
                else
                {
                    // No data is returned here because the conversion gave no usable setting;
                    // errorcode carries the converter's nonzero value.
                    _returnResponse.errorcode = _retvalue;
                    _returnResponse.requeststatus = status.warning;
                    _returnResponse.errormessage = "Error in converting the browse setting";
                }
            }
            catch (Exception _e)
            {
                // The exception is logged before the warning response is built, and this return
                // still passes through the finally block, so cleanup happens on every path.
                errorlogger.logerror(_e, _e.StackTrace);
                _returnResponse.data = null;
                _returnResponse.requeststatus = status.warning;
                _returnResponse.errormessage = "Error while adding browse setting";
                return _returnResponse;
            }
            finally
            {
                // Setting the parameter to null affects only this method's local reference. The
                // disposals below release the session checker, browse setting, database, user and
                // converter in that order.
                browseDetails = null;

                if (_checkSession != null)
                {
                    _checkSession.Dispose();
                    _checkSession = null;
                }

                if (_browse != null)
                {
                    _browse.Dispose();
                    _browse = null;
                }

                if (_appdb != null)
                {
                    _appdb.Dispose();
                    _appdb = null;
                }

                if (_loggedinuser != null)
                {
                    _loggedinuser.Dispose();
                    _loggedinuser = null;
                }

                if (_conversion != null)
                {
                    _conversion.Dispose();
                    _conversion = null;
                }

                if (_browseObject != null)
                {
                    _browseObject = null;
                }
            }

            return _returnResponse;
        }

        /// <summary>
        /// Sets the active status of an existing browse setting. The body's data must hold browseID
        /// and browseStatus. The setting is loaded by ID and checked for existence, then
        /// UpdateBrowseStatus is called with the parsed integer. The response's data field, not
        /// errorcode, carries the last return value: -1 when the input checks fail before any call,
        /// otherwise the Load or update result.
        /// </summary>
        [System.Web.Http.HttpPost]
        [System.Web.Http.ActionName("UpdateBrowseStatus")]
        public Fendetec.Artwork.response<int> UpdateBrowseStatus([System.Web.Http.FromBody] Fendetec.Version5.Session.request<object> browseDetails)
        {
            response<int> _returnResponse = new response<int>();
            Fendetec.Version5.Session.checksession _checkSession = new Fendetec.Version5.Session.checksession();
            BrowseSetting _browse = new BrowseSetting();
            karomidb _appdb = new karomidb();
            user _loggedinuser = new user();
            object _browseData = new object();
            string _sessionid = string.Empty;
            string _browseId = string.Empty;
            string _companyid = string.Empty;
            // Starts at -1, so a response that fails before any BrowseSetting call reports -1.
            int _retvalue = -1;
            int _browseStatus;

            try
            {
                if (browseDetails.sessionid == null || browseDetails.sessionid == "" || browseDetails.companyid == null || browseDetails.companyid == "")
                {
                    _returnResponse.requeststatus = status.warning;
                    _returnResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return _returnResponse;
                }

                _checkSession.getsessionbyid(browseDetails.sessionid, browseDetails.companyid, out _appdb, out _loggedinuser);

                if (_appdb == null)
                {
                    _returnResponse.requeststatus = status.warning;
                    _returnResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return _returnResponse;
                }

                if (_loggedinuser == null)
                {
                    _returnResponse.requeststatus = status.warning;
                    _returnResponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    return _returnResponse;
                }


                // A request with no data is answered with a warning and data -1.
                if (browseDetails.data != null)
                {
                    _browseData = browseDetails.data;
                    // data is bound as a plain object, so it is turned back into text and parsed
                    // as a JSON object. Text that is not a JSON object makes Parse throw into the
                    // catch. SelectToken returns null for a missing property, so an absent
                    // browseID is passed on as null.
                    JObject _objectClient = JObject.Parse(_browseData.ToString());
                    _browseId = (string)_objectClient.SelectToken("browseID");

                    // browseStatus is read as a string and parsed. For example, "1" gives 1, while
                    // a missing value or "active" fails TryParse and returns the conversion
                    // warning with data -1.
                    if (Int32.TryParse((string)_objectClient.SelectToken("browseStatus"), out _browseStatus))
                    {
                        _browse.db = _appdb;
                        _browse.loggedinuser = _loggedinuser;

                        // Load looks the setting up by ID. Here ifexists is checked before Load's
                        // return value, so a setting that is not found is reported as not existing
                        // whatever Load returned, and data carries that return value.
                        _retvalue = _browse.Load(_browseId);

                        if (_browse.ifexists)
                        {
                            if (_retvalue == 0)
                            {
                                // Reached only when the setting exists and Load returned 0, so the
                                // update acts on the setting just loaded.
                                _retvalue = _browse.UpdateBrowseStatus(_browseStatus);
                                if (_retvalue == 0)
                                {
                                    _returnResponse.data = _retvalue;
                                    _returnResponse.requeststatus = status.success;
                                }
                                else
                                {
                                    _returnResponse.data = _retvalue;
                                    _returnResponse.requeststatus = status.warning;
                                    _returnResponse.errormessage = "Error in Updating the browse status";
                                }
                            }
                            else
                            {
                                _returnResponse.data = _retvalue;
                                _returnResponse.requeststatus = status.warning;
                                _returnResponse.errormessage = "Error in loading the browse";
                            }
                        }
                        else
                        {
                            _returnResponse.data = _retvalue;
                            _returnResponse.requeststatus = status.warning;
                            _returnResponse.errormessage = "Browse setting doesnot exists";
                        }
                    }
                    else
                    {
                        _returnResponse.data = _retvalue;
                        _returnResponse.requeststatus = status.warning;
                        _returnResponse.errormessage = "Error in converting the browse status";
                    }
                }
                else
                {
                    _returnResponse.data = _retvalue;
                    _returnResponse.requeststatus = status.warning;
                    _returnResponse.errormessage = "Error in browse input data";
                }
            }
            catch (Exception _ex)
            {
                // Unlike the add action, data keeps the last return value reached before the
                // exception instead of being cleared.
                errorlogger.logerror(_ex, _ex.StackTrace);
                _returnResponse.data = _retvalue;
                _returnResponse.requeststatus = status.warning;
                _returnResponse.errormessage = "Error while Updating browse status";
                return _returnResponse;
            }
            finally
            {
                browseDetails = null;

                if (_checkSession != null)
                {
                    _checkSession.Dispose();
                    _checkSession = null;
                }

                if (_browse != null)
                {
                    _browse.Dispose();
                    _browse = null;
                }

                if (_appdb != null)
                {
                    _appdb.Dispose();
                    _appdb = null;
                }

                if (_loggedinuser != null)
                {
                    _loggedinuser.Dispose();
                    _loggedinuser = null;
                }

                if (_browseData != null)
                {
                    _browseData = null;
                }

            }

            return _returnResponse;
        }

        /// <summary>
        /// Loads a browse setting by browseID and returns its field list, name, active status,
        /// collection and default flag, packed into a new BrowseFieldsSetting. Unlike the status
        /// action, Load's return value is checked before ifexists, so a nonzero Load result is
        /// reported as a load error before existence is considered. Failures set errorcode to the
        /// last return value and data to null.
        /// </summary>
        [System.Web.Http.HttpPost]
        [System.Web.Http.ActionName("GetBrowseFields")]
        public Fendetec.Artwork.response<BrowseFieldsSetting> GetBrowseFields([System.Web.Http.FromBody] Fendetec.Version5.Session.request<object> browseDetails)
        {
            response<BrowseFieldsSetting> _returnResponse = new response<BrowseFieldsSetting>();
            Fendetec.Version5.Session.checksession _checkSession = new Fendetec.Version5.Session.checksession();
            BrowseSetting _browse = new BrowseSetting();
            karomidb _appdb = new karomidb();
            user _loggedinuser = new user();
            object _browseData = new object();
            string _sessionid = string.Empty;
            string _browseId = string.Empty;
            string _applicationId = string.Empty;
            string _companyid = string.Empty;
            int _retvalue = -1;

            // Built new for the response instead of reusing the loaded BrowseSetting, so only the
            // properties copied below reach the caller.
            BrowseFieldsSetting _browsefieldsettings = new BrowseFieldsSetting();
            // Filled through the out parameter of GetAllBrowseFields, and stays null if that call
            // is never reached.
            List<MetadataFields> _fields = null;

            try
            {
                if (browseDetails.sessionid == null || browseDetails.sessionid == "" || browseDetails.companyid == null || browseDetails.companyid == "")
                {
                    _returnResponse.requeststatus = status.warning;
                    _returnResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return _returnResponse;
                }

                _checkSession.getsessionbyid(browseDetails.sessionid, browseDetails.companyid, out _appdb, out _loggedinuser);

                if (_appdb == null)
                {
                    _returnResponse.requeststatus = status.warning;
                    _returnResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return _returnResponse;
                }

                if (_loggedinuser == null)
                {
                    _returnResponse.requeststatus = status.warning;
                    _returnResponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    return _returnResponse;
                }


                if (browseDetails.data != null)
                {
                    _browseData = browseDetails.data;
                    JObject _objectClient = JObject.Parse(_browseData.ToString());
                    _browseId = (string)_objectClient.SelectToken("browseID");
                    _applicationId = (string)_objectClient.SelectToken("applicationID");
                    _browse.db = _appdb;
                    _browse.loggedinuser = _loggedinuser;

                    _retvalue = _browse.Load(_browseId);

                    if (_retvalue == 0)
                    {
                        if (_browse.ifexists)
                        {
                            // Called only once the setting has loaded with 0 and exists; the
                            // fields come back through the out parameter.
                            _retvalue = _browse.GetAllBrowseFields(out _fields);

                            if (_retvalue == 0)
                            {
                                _browsefieldsettings.fieldList = new List<MetadataFields>();
                                _browsefieldsettings.fieldList = _fields;
                                _browsefieldsettings.browseName = _browse.browseName;
                                // Convert.ToInt32 turns the stored status into the integer the
                                // response uses. A value it cannot convert throws and ends in the
                                // catch.
                                _browsefieldsettings.browseActiveStatus = Convert.ToInt32(_browse.browseStatus);
                                _browsefieldsettings.collectionID = _browse.collectionId;

                                // The stored flag is compared to the text "1", so "1" becomes "on"
                                // and any other value becomes "off".
                                if (_browse.isDefaultBrowse == 1.ToString())
                                {
                                    _browsefieldsettings.isDefault = "on";
                                }
                                else
                                {
                                    _browsefieldsettings.isDefault = "off";
                                }

                                _returnResponse.data = _browsefieldsettings;
                                _returnResponse.requeststatus = status.success;
                            }
                            else
                            {
                                _returnResponse.data = null;
                                _returnResponse.errorcode = _retvalue;
                                _returnResponse.requeststatus = status.warning;
                                _returnResponse.errormessage = "Error while Getting BrowseFields";
                            }
                        }
                        else
                        {
                            _returnResponse.data = null;
                            _returnResponse.errorcode = _retvalue;
                            _returnResponse.requeststatus = status.warning;
                            _returnResponse.errormessage = "Browse setting doesnot exists";
                        }
                    }
                    else
                    {
                        _returnResponse.data = null;
                        _returnResponse.errorcode = _retvalue;
                        _returnResponse.requeststatus = status.warning;
                        _returnResponse.errormessage = "Error in loading the browse";
                    }
                }
                else
                {
                    _returnResponse.data = null;
                    _returnResponse.errorcode = _retvalue;
                    _returnResponse.requeststatus = status.warning;
                    _returnResponse.errormessage = "Error in browse input data";
                }
            }
            catch (Exception _ex)
            {
                // data is set to null and errorcode is left as it was, so only the message and the
                // warning status mark the failure.
                errorlogger.logerror(_ex, _ex.StackTrace);
                _returnResponse.data = null;
                _returnResponse.requeststatus = status.warning;
                _returnResponse.errormessage = "Error while Getting browse status";
                return _returnResponse;
            }
            finally
            {
                browseDetails = null;

                if (_checkSession != null)
                {
                    _checkSession.Dispose();
                    _checkSession = null;
                }

                if (_browse != null)
                {
                    _browse.Dispose();
                    _browse = null;
                }

                if (_appdb != null)
                {
                    _appdb.Dispose();
                    _appdb = null;
                }

                if (_loggedinuser != null)
                {
                    _loggedinuser.Dispose();
                    _loggedinuser = null;
                }

                if (_browseData != null)
                {
                    _browseData = null;
                }

                if (_fields != null)
                {
                    _fields = null;
                }

            }

            return _returnResponse;
        }

        /// <summary>
        /// Deletes a browse setting whose ID is sent as the whole data string, not inside a JSON
        /// object. The setting is loaded, its Load result is checked and then its existence, and
        /// only then is DeleteBrowse called. The response's data carries the last return value,
        /// with -1 when the ID is empty or missing.
        /// </summary>
        [System.Web.Http.HttpPost]
        [System.Web.Http.ActionName("DeleteBrowseItem")]
        public Fendetec.Artwork.response<int> DeleteBrowseItem([System.Web.Http.FromBody] Fendetec.Version5.Session.request<string> browseDetails)
        {
            response<int> _returnResponse = new response<int>();
            Fendetec.Version5.Session.checksession _checkSession = new Fendetec.Version5.Session.checksession();
            BrowseSetting _browse = new BrowseSetting();
            karomidb _appdb = new karomidb();
            user _loggedinuser = new user();
            string _browseId = string.Empty;
            int _retvalue = -1;

            try
            {
                if (browseDetails.sessionid == null || browseDetails.sessionid == "" || browseDetails.companyid == null || browseDetails.companyid == "")
                {
                    _returnResponse.requeststatus = status.warning;
                    _returnResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return _returnResponse;
                }

                _checkSession.getsessionbyid(browseDetails.sessionid, browseDetails.companyid, out _appdb, out _loggedinuser);

                if (_appdb == null)
                {
                    _returnResponse.requeststatus = status.warning;
                    _returnResponse.errormessage = "DMS.SESSIONDB_INVALID";
                    return _returnResponse;
                }

                if (_loggedinuser == null)
                {
                    _returnResponse.requeststatus = status.warning;
                    _returnResponse.errormessage = "DMS.SESSIONUSER_INVALID";
                    return _returnResponse;
                }

                // Rejects both an empty and a null ID. Whitespace-only text such as " " passes
                // this check and goes on to Load.
                if (browseDetails.data != string.Empty && browseDetails.data != null)
                {
                    _browseId = browseDetails.data;

                    _browse.db = _appdb;
                    _browse.loggedinuser = _loggedinuser;

                    // DeleteBrowse acts on the setting loaded here, so Load must return 0 and find
                    // the setting first.
                    _retvalue = _browse.Load(_browseId);

                    if (_retvalue == 0)
                    {
                        if (_browse.ifexists)
                        {
                            _retvalue = _browse.DeleteBrowse();

                            if (_retvalue == 0)
                            {
                                _returnResponse.data = _retvalue;
                                _returnResponse.requeststatus = status.success;
                            }
                            else
                            {
                                _returnResponse.data = _retvalue;
                                _returnResponse.requeststatus = status.warning;
                                _returnResponse.errormessage = "Error in Deleting the browse Fields";
                            }
                        }
                        else
                        {
                            _returnResponse.data = _retvalue;
                            _returnResponse.requeststatus = status.warning;
                            _returnResponse.errormessage = "Browse setting doesnot exits";
                        }
                    }
                    else
                    {
                        _returnResponse.data = _retvalue;
                        _returnResponse.requeststatus = status.warning;
                        _returnResponse.errormessage = "Error in loading the browse";
                    }
                }
                else
                {
                    _returnResponse.data = _retvalue;
                    _returnResponse.requeststatus = status.warning;
                    _returnResponse.errormessage = "Error in browse input data";
                }
            }
            catch (Exception _ex)
            {
                // As in the status action, data keeps whatever return value had been reached when
                // the exception was thrown.
                errorlogger.logerror(_ex, _ex.StackTrace);
                _returnResponse.data = _retvalue;
                _returnResponse.requeststatus = status.warning;
                _returnResponse.errormessage = "Error while Updating browse status";
                return _returnResponse;
            }
            finally
            {
                // The same per-request cleanup as the other actions, without a converter or parsed
                // data to clear.
                browseDetails = null;

                if (_checkSession != null)
                {
                    _checkSession.Dispose();
                    _checkSession = null;
                }

                if (_browse != null)
                {
                    _browse.Dispose();
                    _browse = null;
                }

                if (_appdb != null)
                {
                    _appdb.Dispose();
                    _appdb = null;
                }

                if (_loggedinuser != null)
                {
                    _loggedinuser.Dispose();
                    _loggedinuser = null;
                }
            }

            return _returnResponse;
        }
        #endregion
    }
}
