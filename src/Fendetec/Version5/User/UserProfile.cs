/*
 * Builds the data shown on a user's profile: personal details, collection memberships, recent
 * activity and object permissions for the user held in loggedinuser. A caller assigns db and
 * loggedinuser, then calls any of the four public Get…Details methods. Each of those fills an out
 * parameter and returns an integer code taken from the underlying database or loader calls. Every
 * query is assembled as SQL text from the db object's datadb, logdb and nolock values, with
 * user_kid passed through EscapeSqlValue and numeric keys appended as they are. The audit and
 * security methods share GetObjectName, which turns an object type code and id into a display name
 * by loading the matching domain object. Exceptions caught in each try block are logged through
 * errorlogger and not rethrown, so callers get partly filled results and a code instead of an
 * error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fendetec.Security;
using Fendetec.Util;
using System.Data;
using Fendetec.Workflow;
using Fendetec.Application;
using Fendetec.Forms;
using Fendetec.DMS.SqlStorage;
using Fendetec.DMS;
using Fendetec.Portal;
using Fendetec.Messaging;

namespace Fendetec.Version5.User
{
    /// <summary>
    /// Holds no state beyond the two assigned references and a disposed flag, so one instance can
    /// serve several Get…Details calls for the same user in any order.
    /// </summary>
    public class UserProfile : IDisposable
    {
        /// <summary>
        /// Database access object used for every query here and handed on to each helper and loader
        /// object this class creates.
        /// </summary>
        private karomidb obj_db;
        /// <summary>
        /// The user whose profile is read; its user_kid, timezone and languageid feed the query
        /// filters, and it is also passed to every helper object.
        /// </summary>
        private user obj_loggedinuser;
        /// <summary>
        /// Set only by Dispose(true), and read only by Dispose itself.
        /// </summary>
        private bool IsDisposed;

        /// <summary>
        /// Leaves both references null. db and loggedinuser must be assigned before any Get method;
        /// otherwise the first dereference throws inside a try block, is logged, and the method
        /// returns -1.
        /// </summary>
        public UserProfile()
        {

        }

        /// <summary>
        /// Plain accessor with no validation; the same object is given to UserJson and to every
        /// loader in GetObjectName.
        /// </summary>
        public karomidb db
        {
            set { obj_db = value; }
            get { return obj_db; }

        }
        /// <summary>
        /// Plain accessor with no validation; the same user is assigned to UserJson and to every
        /// loader except the user loader in GetObjectName.
        /// </summary>
        public user loggedinuser
        {
            set { obj_loggedinuser = value; }
            get { return obj_loggedinuser; }
        }

        /// <summary>
        /// Converts the value with Convert.ToString and doubles every single quote, so the text can
        /// sit inside a quoted SQL literal without ending it early; for example O'Neil becomes
        /// O''Neil. Only the quoted user_kid values go through this; timezone and languageid are
        /// appended unquoted.
        /// </summary>
        private static string EscapeSqlValue(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Fills profileDetails from loggedinuser fields plus three single-value lookups run in a
        /// fixed order: language, geo text, last login. Each lookup overwrites intResult, so the
        /// returned code is the one from GetLoginDetails, and the earlier codes are not kept.
        /// </summary>
        public int GetUserSpecificDetails(out ProfileUserDetails profileDetails)
        {
            int intResult = -1;
            string strLanguage = string.Empty;
            string strLoginTime = string.Empty;
            string strLastSuccessfullLogin = string.Empty;
            // Created before the try so the out parameter is always assigned, even when
            // loggedinuser is null and the first property read throws.
            profileDetails = new ProfileUserDetails();

            try
            {
                profileDetails.userName = loggedinuser.lastname;
                profileDetails.loginName = loggedinuser.user_fendetec_id;

                profileDetails.emailId = loggedinuser.mailid;

                // IsActive and IsLocked catch their own exceptions, so a failure there yields
                // false instead of stopping the lookups that follow.
                profileDetails.isActive = IsActive();

                profileDetails.isLocked = IsLocked();

                // The helpers also catch and log their own exceptions, so one failed lookup leaves
                // its field empty while the later lookups still run.
                intResult = GetLanguage(out strLanguage);
                profileDetails.language = strLanguage;

                // The value stored as timeZone is the geo display text and place joined by a
                // space, as built by the query in GetGeo.
                intResult = GetGeo(out strLoginTime);
                profileDetails.timeZone = strLoginTime;

                intResult = GetLoginDetails(out strLastSuccessfullLogin);
                profileDetails.lastSuccessfulLogin = strLastSuccessfullLogin;


            }
            catch (Exception exGetUserSpecificDetails)
            {
                errorlogger.logerror(exGetUserSpecificDetails);
            }

            return intResult;
        }

        /// <summary>
        /// Returns true only when isactivated equals 1; any other value, or an exception while
        /// reading loggedinuser, gives false.
        /// </summary>
        private bool IsActive()
        {
            bool status = false;

            try
            {
                if (loggedinuser.isactivated == 1)
                {
                    status = true;
                }
            }
            catch (Exception exIsActive)
            {
                errorlogger.logerror(exIsActive);
            }

            return status;
        }

        /// <summary>
        /// Returns true only when userlocked equals 3; every other value counts as not locked, and
        /// a failed read also gives false.
        /// </summary>
        private bool IsLocked()
        {
            bool status = false;

            try
            {
                if (loggedinuser.userlocked == 3)
                {
                    status = true;
                }
            }
            catch (Exception exIsLocked)
            {
                errorlogger.logerror(exIsLocked);
            }
            return status;
        }

        /// <summary>
        /// Reads the portal_geo row whose geo_index equals the user's timezone value, which is
        /// appended unquoted and so must be numeric text. The SQL joins geo_display, a space and
        /// geo_place into one column. The return code is whatever GetSingleValue reports, or -1 if
        /// building or running the query throws.
        /// </summary>
        private int GetGeo(out string geo)
        {
            int intResult = -1;
            geo = string.Empty;

            try
            {
                string strSql = "select portal_geo.geo_display + ' ' + portal_geo.geo_place as geo_name from " + db.datadb + " portal_geo " + db.nolock + " where portal_geo.geo_index=" + loggedinuser.timezone;
                intResult = db.GetSingleValue(strSql, 0, ref geo);
            }
            catch (Exception exGeo)
            {
                errorlogger.logerror(exGeo);
            }

            return intResult;
        }

        /// <summary>
        /// Same pattern as GetGeo: the user's languageid is appended unquoted, matched against
        /// portal_languages.locale_id, and that row's language_name is written to language.
        /// </summary>
        private int GetLanguage(out string language)
        {
            int intResult = -1;
            language = string.Empty;

            try
            {
                string strSql = "select portal_languages.language_name from " + db.datadb + " portal_languages " + db.nolock + " where portal_languages.locale_id=" + loggedinuser.languageid;
                intResult = db.GetSingleValue(strSql, 0, ref language);
            }
            catch (Exception exGeo)
            {
                errorlogger.logerror(exGeo);
            }

            return intResult;
        }

        /// <summary>
        /// Reads the newest session start for the user: portal_session rows are ordered by
        /// session_logged_in_time descending and top 1 keeps only the latest. The raw value is then
        /// passed to ConvertDateFormat with isodateformat, which writes its result back into the
        /// same out variable, so the caller receives the converted text.
        /// </summary>
        private int GetLoginDetails(out string loginStatus)
        {
            int intResult = -1;
            loginStatus = string.Empty;

            try
            {
                string strSql = "select top 1 session_logged_in_time from " + db.datadb + " portal_session " + db.nolock + " where user_kid='" + EscapeSqlValue(loggedinuser.user_kid) + "' order by session_logged_in_time desc";
                intResult = db.GetSingleValue(strSql, 0, ref loginStatus);
                // A short-lived UserJson with the same user and db is built only to reach
                // ConvertDateFormat and is disposed right after the conversion.
                UserJson userjsonobj = new UserJson() { loggedinuser = loggedinuser, db = obj_db };
                userjsonobj.ConvertDateFormat(loginStatus, InputDateFormat.isodateformat, out loginStatus);
                userjsonobj.Dispose();
            }
            catch (Exception exLogin)
            {
                errorlogger.logerror(exLogin);
            }
            // The code returned is the query's code, not anything from the date conversion.
            return intResult;
        }

        /// <summary>
        /// Returns one ProfileCollectionDetails per attribute, each listing the names of the
        /// collections the user belongs to under that attribute. The query joins the user's
        /// memberships to the collection list and then to the attribute master, ordered by
        /// attribute name so that rows for one attribute arrive next to each other.
        /// </summary>
        public int GetCollectionSpecificDetails(out List<ProfileCollectionDetails> collectionDetailList)
        {
            int intResult = -1;
            collectionDetailList = new List<ProfileCollectionDetails>();
            DataSet objCollectionDataSet = new DataSet();

            try
            {
                string strCollectionQuery = "select portal_collection_attribute_master.attributename as attributeName, portal_collection_list.collectionname as collectionName, portal_collection_attribute_master.displayname " +
                                            "from " + db.datadb + " portal_collection_user " + db.nolock + " " +
                                            "inner join " + db.datadb + " portal_collection_list " + db.nolock + " on " +
                                            "portal_collection_user.collection_id=portal_collection_list.collection_id and portal_collection_user.user_kid='" + EscapeSqlValue(loggedinuser.user_kid) + "' " +
                                            "inner join " + db.datadb + " portal_collection_attribute_master " + db.nolock + " " +
                                            "on portal_collection_attribute_master.attribute_id = portal_collection_list.attribute_id order by portal_collection_attribute_master.attributename";
                // GetDataSet's code becomes the method's return value; the rows are examined
                // afterwards regardless of that code.
                intResult = db.GetDataSet(strCollectionQuery, out objCollectionDataSet);

                // Only the first table is read, and the loop runs only when it has rows, so an
                // empty result leaves collectionDetailList empty.
                if (objCollectionDataSet != null && objCollectionDataSet.Tables[0] != null && objCollectionDataSet.Tables[0].Rows.Count > 0)
                {
                    // groupSeparator holds the decoded attribute name of the group being built; a
                    // change in that name closes the current group and opens a new one.
                    string groupSeparator = string.Empty;
                    List<string> collectionListGroup = null;
                    ProfileCollectionDetails profileCollectionObj = null;

                    for (int intCount = 0; intCount < objCollectionDataSet.Tables[0].Rows.Count; intCount++)
                    {
                        // Grouping depends on the ORDER BY, because equal names that are not
                        // adjacent would form separate groups. For example, rows (Region, North),
                        // (Region, South), (Team, Sales) give two entries: Region with [North,
                        // South] and Team with [Sales].
                        if (groupSeparator != glbfunctions.decodexml(objCollectionDataSet.Tables[0].Rows[intCount]["attributeName"].ToString()))
                        {
                            // On the first row there is no finished group yet, so nothing is
                            // added; each later change of name adds the completed group before it
                            // is replaced.
                            if (intCount != 0)
                            {
                                profileCollectionObj.collectionName = collectionListGroup;
                                collectionDetailList.Add(profileCollectionObj);
                            }
                            profileCollectionObj = new ProfileCollectionDetails();
                            groupSeparator = glbfunctions.decodexml(objCollectionDataSet.Tables[0].Rows[intCount]["attributeName"].ToString());
                            profileCollectionObj.attributeName = groupSeparator;
                            collectionListGroup = new List<string>();
                            // Collection names are stored as read; only the attribute name goes
                            // through decodexml.
                            collectionListGroup.Add(objCollectionDataSet.Tables[0].Rows[intCount]["collectionName"].ToString());
                        }
                        else
                        {
                            collectionListGroup.Add(objCollectionDataSet.Tables[0].Rows[intCount]["collectionName"].ToString());
                        }
                    }
                    // Inside the loop a group is added only when a new name appears, so the last
                    // group is added here once the loop ends.
                    profileCollectionObj.collectionName = collectionListGroup;
                    collectionDetailList.Add(profileCollectionObj);
                }
            }
            catch (Exception exGetCollectionSpecificDetails)
            {
                errorlogger.logerror(exGetCollectionSpecificDetails);
            }
            finally
            {
                // Runs after success or a caught exception, emptying the DataSet before the code
                // is returned.
                objCollectionDataSet.Clear();
                objCollectionDataSet = null;
            }
            return intResult;
        }



        /// <summary>
        /// Lists the user's actions from the event history over the ten days up to the current
        /// local time, newest first. Each entry carries the action description key, the event date
        /// converted to ISO format, and an activity name made of the localized text for that key, a
        /// comma, and the affected object's name.
        /// </summary>
        public int GetAuditSpecificDetails(out List<ProfileAuditDetails> profileAuditDetails)
        {
            int intResult = -1;
            DataSet objAudtDataSet = new DataSet();

            profileAuditDetails = new List<ProfileAuditDetails>();

            try
            {
                // Both ends of the window come from one DateTime.Now reading. They are
                // concatenated into the SQL text, so their string form follows the current
                // culture's default DateTime format.
                DateTime currentDate = DateTime.Now;
                DateTime datebefore10Days = currentDate.AddDays(-10);
                // Event history is read from the logdb prefix and action descriptions from datadb.
                // The performed_by and date filters sit in the inner join's ON clause, which for
                // an inner join returns the same rows as a WHERE clause would.
                string strAuditDetails = "select portal_msg_actions.action_desc as activityKey,msg_event_history.event_date as activityDate," +
                                          "msg_event_history.object_id as objectId,msg_event_history.object_type as objectType, msg_event_history.event_xml as xml " +
                                          "from " + obj_db.logdb + " msg_event_history " + obj_db.nolock + " " +
                                          "inner join " + obj_db.datadb + " portal_msg_actions " + obj_db.nolock + " " +
                                          "on performed_by='" + EscapeSqlValue(obj_loggedinuser.user_kid) + "' and event_date between '" + datebefore10Days + "' and '" + currentDate + "' and " +
                                          "portal_msg_actions.internal_id=msg_event_history.action_id order by event_date desc";

                intResult = db.GetDataSet(strAuditDetails, out objAudtDataSet);

                // With no rows the list stays empty and the method returns the query's code.
                if (objAudtDataSet != null && objAudtDataSet.Tables[0].Rows.Count > 0)
                {
                    // One UserJson serves the date conversion for every row and is disposed after
                    // the loop.
                    UserJson userjsonobj = new UserJson();
                    userjsonobj.loggedinuser = loggedinuser;
                    userjsonobj.db = obj_db;
                    foreach (DataRow dr in objAudtDataSet.Tables[0].Rows)
                    {
                        string strAuditDate = string.Empty;
                        ProfileAuditDetails profileAudit = new ProfileAuditDetails();
                        
                        profileAudit.activityKey = dr["activityKey"].ToString();
                        userjsonobj.ConvertDateFormat(dr["activityDate"].ToString(), InputDateFormat.isodateformat, out strAuditDate);
                        profileAudit.activityDate = strAuditDate;
                        // A new language object is created for each row, reading global_lang
                        // resources from the install directory's global\language folder for the
                        // user's culture.
                        language langobj = new language("global_lang", obj_db.serverconfig.installdir + "\\global\\language\\", loggedinuser.userculture);
                        // The action description is trimmed before it is used as the lookup key,
                        // so trailing spaces from the column do not change the match.
                        profileAudit.activityName = langobj.getvalue(profileAudit.activityKey.Trim()) ;
                        string strObjectName=string.Empty;
                        // intResult is overwritten for each row, so when rows exist the method
                        // returns the code of the last row's name lookup, not the query's code.
                        intResult = GetObjectName(dr["objectType"].ToString(), dr["objectId"].ToString(), out strObjectName);
                        // For an unrecognised type code the object name is empty, so the activity
                        // name ends in a comma and a space.
                        profileAudit.activityName += ", " + strObjectName;
                        
                        profileAuditDetails.Add(profileAudit);
                        profileAudit = null;
                    }
                    userjsonobj.Dispose();
                    userjsonobj = null;
                }

            }
            catch (Exception exGetAuditSpecificDetails)
            {
                errorlogger.logerror(exGetAuditSpecificDetails);
            }
            finally
            {
                objAudtDataSet.Clear();
                objAudtDataSet = null;
            }
            return intResult;

        }
        
        /// <summary>
        /// Lists distinct object id and type pairs for which the user has an entry in
        /// portal_objectsecurity, limited by the join to ids that also appear in appl_treeitems.
        /// Each pair becomes a ProfileSecurityDetails holding the raw type code and the name found
        /// by GetObjectName.
        /// </summary>
        public int GetSecuritySpecificDetails(out List<ProfileSecurityDetails> profileSecurityDetails)
        {
            profileSecurityDetails = new List<ProfileSecurityDetails>();

            int intResult = -1;
            DataSet objSecurityDataSet = new DataSet();

            try
            {
                string strSecurityDetails = "select distinct portal_objectsecurity.objectid as objectId,objecttype as objectType from " + db.datadb + " portal_objectsecurity " + db.nolock + " " +
                                                "inner join " + db.datadb + " appl_treeitems " + db.nolock + " on portal_objectsecurity.user_kid='" + EscapeSqlValue(loggedinuser.user_kid) + "' and portal_objectsecurity.objectid=appl_treeitems.objectid";
                intResult = db.GetDataSet(strSecurityDetails, out objSecurityDataSet);

                if (objSecurityDataSet != null && objSecurityDataSet.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow dr in objSecurityDataSet.Tables[0].Rows)
                    {
                        ProfileSecurityDetails profileSecurity = new ProfileSecurityDetails();
                        profileSecurity.securityObjectType = dr["objectType"].ToString();

                        string strObjectName = string.Empty;
                        // The name lookup's return code is discarded, so the method's code
                        // reflects only the query; a lookup that finds nothing or throws just
                        // leaves the name empty.
                        GetObjectName(dr["objectType"].ToString(), dr["objectId"].ToString(), out strObjectName);
                        profileSecurity.securityObjectName = strObjectName;
                        profileSecurityDetails.Add(profileSecurity);
                        profileSecurity = null;
                    }
                }
            }
            catch (Exception exGetSecuritySpecificDetails)
            {
                errorlogger.logerror(exGetSecuritySpecificDetails);
            }
            finally
            {
                objSecurityDataSet.Clear();
                objSecurityDataSet = null;
            }
            return intResult;
        }

        /// <summary>
        /// Chooses a loader class from the exact type code string, loads the id, and reads the name
        /// property only when ifexists is set afterwards. Each loader branch then disposes its
        /// loader and returns that loader's load code. Codes are compared as exact strings, so
        /// leading zeros matter: "0002" matches a branch but "2" does not.
        /// </summary>
        private int GetObjectName(string objectType, string objectId, out string objectName)
        {
            objectName = string.Empty;
            int intResult = -1;
            try
            {
                if (objectType == "9011")
                {
                    package onepackage = new package();
                    onepackage.db = db;
                    onepackage.loggedinuser = loggedinuser;
                    intResult = onepackage.load(objectId);
                    if (onepackage.ifexists)
                    {
                        objectName = onepackage.definitionname;
                    }
                    if (onepackage != null)
                    {
                        onepackage.Dispose();
                    }
                    onepackage = null;
                    return intResult;

                }
                else if (objectType == "9001")
                {
                    definition onedefinition = new definition();
                    onedefinition.db = db;
                    onedefinition.loggedinuser = loggedinuser;
                    intResult = onedefinition.load(objectId);
                    if (onedefinition.ifexists)
                    {
                        objectName = onedefinition.name;
                    }

                    if (onedefinition != null)
                    {
                        onedefinition.Dispose();
                    }
                    onedefinition = null;
                    return intResult;

                }
                else if (objectType == "9091")
                {
                    // This code needs no lookup: it returns the fixed text Workitem with code 0
                    // and ignores objectId.
                    intResult = 0;
                    objectName = "Workitem";
                    return 0;
                }

                else if (objectType == "2101" || objectType == "0002")
                {
                    clientview oneview = new clientview();
                    oneview.db = db;
                    oneview.loggedinuser = loggedinuser;
                    intResult = oneview.load(objectId);
                    if (oneview.ifexists)
                    {
                        objectName = oneview.displayname;
                    }
                    if (oneview != null)
                    {
                        oneview.Dispose();
                    }
                    oneview = null;
                    return intResult;

                }

                else if (objectType == "1703")
                {
                    formdata form = new formdata();
                    form.db = db;
                    form.loggedinuser = loggedinuser;
                    intResult = form.load(objectId);
                    if (form.ifexists)
                    {
                        objectName = form.formname;
                    }
                    if (form != null)
                    {
                        form.Dispose();
                    }
                    form = null;
                    return intResult;
                }
                else if (objectType == "1704")
                {
                    // The version is loaded first, then its formdataid is used to load the parent
                    // form, whose formname is returned. When the version exists the returned code
                    // is the form load's code; otherwise it is the version load's code.
                    formdataversion formversion = new formdataversion();
                    formversion.db = db;
                    formversion.loggedinuser = loggedinuser;
                    intResult = formversion.load(objectId);
                    if (formversion.ifexists)
                    {
                        formdata form = new formdata();
                        form.db = db;
                        form.loggedinuser = loggedinuser;
                        intResult = form.load(formversion.formdataid);
                        if (form.ifexists)
                        {
                            objectName = form.formname;
                        }
                        if (form != null)
                        {
                            form.Dispose();
                        }
                        form = null;
                    }
                    if (formversion != null)
                    {
                        formversion.Dispose();
                    }
                    formversion = null;
                    return intResult;

                }
                else if (objectType == "2002")
                {
                    sqlfile objfile = new sqlfile();
                    objfile.db = db;
                    objfile.loggedinuser = loggedinuser;
                    intResult = objfile.load(objectId);
                    if (objfile.ifexists)
                    {
                        objectName = objfile.name;
                    }
                    if (objfile != null)
                    {
                        objfile.Dispose();
                    }
                    objfile = null;
                    return intResult;
                }
                else if (objectType == "2010")
                {
                    sqlfileversion objfileversion = new sqlfileversion();
                    objfileversion.db = db;
                    objfileversion.loggedinuser = loggedinuser;
                    intResult = objfileversion.load(objectId);
                    if (objfileversion.ifexists)
                    {
                        objectName = objfileversion.title;
                    }
                    if (objfileversion != null)
                    {
                        objfileversion.Dispose();
                    }
                    objfileversion = null;
                    return intResult;
                }
                else if (objectType == "2024")
                {
                    sqlbox objbox = new sqlbox();
                    objbox.db = db;
                    objbox.loggedinuser = loggedinuser;
                    intResult = objbox.load(objectId);
                    if (objbox.ifexists)
                    {
                        objectName = objbox.boxfullname;
                    }
                    if (objbox != null)
                    {
                        objbox.Dispose();
                    }
                    objbox = null;
                    return intResult;
                }
                else if (objectType == "2001")
                {
                    sqlrepository objrepo = new sqlrepository();
                    objrepo.db = db;
                    objrepo.loggedinuser = loggedinuser;
                    intResult = objrepo.load(objectId);
                    if (objrepo.ifexists)
                    {
                        objectName = objrepo.name;
                    }
                    if (objrepo != null)
                    {
                        objrepo.Dispose();
                    }
                    objrepo = null;
                    return intResult;
                }
                else if (objectType == "2003")
                {
                    sqlfolder objfolder = new sqlfolder();
                    objfolder.db = db;
                    objfolder.loggedinuser = loggedinuser;
                    // Folders load through loadfolder rather than load.
                    intResult = objfolder.loadfolder(objectId);
                    if (objfolder.ifexists)
                    {
                        objectName = objfolder.name;
                    }
                    if (objfolder != null)
                    {
                        objfolder.Dispose();
                    }
                    objfolder = null;
                    return intResult;
                }
                else if (objectType == "2006")
                {
                    contenttype objcontenttype = new contenttype();
                    objcontenttype.db = db;
                    objcontenttype.loggedinuser = loggedinuser;
                    intResult = objcontenttype.load(objectId);
                    if (objcontenttype.ifexists)
                    {
                        objectName = objcontenttype.typename;
                    }
                    if (objcontenttype != null)
                    {
                        objcontenttype.Dispose();
                    }
                    objcontenttype = null;
                    return intResult;
                }
                else if (objectType == "21")
                {
                    application onedfmapplication = new application();
                    onedfmapplication.db = db;
                    onedfmapplication.loggedinuser = loggedinuser;
                    intResult = onedfmapplication.load(objectId);
                    if (onedfmapplication.ifexists)
                    {
                        objectName = onedfmapplication.name;
                    }
                    if (onedfmapplication != null)
                    {
                        onedfmapplication.Dispose();
                    }
                    onedfmapplication = null;
                    return intResult;
                }
                else if (objectType == "2102")
                {
                    report objReport = new report();
                    objReport.db = db;
                    objReport.loggedinuser = loggedinuser;
                    intResult = objReport.load(objectId);
                    if (objReport.ifexists)
                    {
                        objectName = objReport.name;
                    }
                    if (objReport != null)
                    {
                        objReport.Dispose();
                    }
                    objReport = null;
                    return intResult;
                }
                else if (objectType == "2108")
                {
                    version onedfmversion = new version();
                    onedfmversion.db = db;
                    onedfmversion.loggedinuser = loggedinuser;
                    intResult = onedfmversion.load(objectId);
                    if (onedfmversion.ifexists)
                    {
                        objectName = onedfmversion.name;
                    }
                    if (onedfmversion != null)
                    {
                        onedfmversion.Dispose();
                    }
                    onedfmversion = null;
                    return intResult;
                }
                else if (objectType == "2106")
                {
                    relation onedfmrelation = new relation();
                    onedfmrelation.db = db;
                    onedfmrelation.loggedinuser = loggedinuser;
                    intResult = onedfmrelation.load(objectId);
                    if (onedfmrelation.ifexists)
                    {
                        objectName = onedfmrelation.name;
                    }
                    if (onedfmrelation != null)
                    {
                        onedfmrelation.Dispose();
                    }
                    onedfmrelation = null;
                    return intResult;
                }
                else if (objectType == "0001")
                {
                    clienttab oneclienttab = new clienttab();
                    oneclienttab.db = db;
                    oneclienttab.loggedinuser = loggedinuser;
                    intResult = oneclienttab.load(objectId);
                    if (oneclienttab.ifexists)
                    {
                        objectName = oneclienttab.name;
                    }
                    if (oneclienttab != null)
                    {
                        oneclienttab.Dispose();
                    }
                    oneclienttab = null;
                    return intResult;
                }
                else if (objectType == "0005")
                {
                    // Unlike the other loaders, the user loader is given only db, not
                    // loggedinuser, and loads through loaduser; the name returned is the user's
                    // lastname.
                    user oneuser = new user();
                    oneuser.db = db;
                    intResult = oneuser.loaduser(objectId);
                    if (oneuser.ifexists)
                    {
                        objectName = oneuser.lastname;
                    }
                    if (oneuser != null)
                    {
                        oneuser.Dispose();
                    }
                    oneuser = null;
                    return intResult;
                }
                else if (objectType == "0014")
                {
                    group onegroup = new group();
                    onegroup.db = db;
                    onegroup.loggedinuser = loggedinuser;
                    // Groups load through loadbyid rather than load.
                    intResult = onegroup.loadbyid(objectId);
                    if (onegroup.ifexists)
                    {
                        objectName = onegroup.groupname;
                    }
                    if (onegroup != null)
                    {
                        onegroup.Dispose();
                    }
                    onegroup = null;
                    return intResult;
                }
                else if (objectType == "0008")
                {
                    role onerole = new role();
                    onerole.db = db;
                    onerole.loggedinuser = loggedinuser;
                    intResult = onerole.load(objectId);
                    if (onerole.ifexists)
                    {
                        objectName = onerole.rolename;
                    }
                    if (onerole != null)
                    {
                        onerole.Dispose();
                    }
                    onerole = null;
                    return intResult;
                }
                else if (objectType == "0006")
                {
                    department objdepartment = new department();
                    objdepartment.db = db;
                    objdepartment.loggedinuser = loggedinuser;
                    intResult = objdepartment.load(objectId);
                    if (objdepartment.ifexists)
                    {
                        objectName = objdepartment.departmentname;
                    }
                    if (objdepartment != null)
                    {
                        objdepartment.Dispose();
                    }
                    objdepartment = null;
                    return intResult;
                }
                else if (objectType == "0004")
                {
                    page objPage = new page();
                    objPage.db = db;
                    objPage.loggedinuser = loggedinuser;
                    intResult = objPage.load(objectId);
                    if (objPage.ifexists)
                    {
                        objectName = objPage.name;
                    }
                    if (objPage != null)
                    {
                        objPage.Dispose();
                    }
                    objPage = null;
                    return intResult;
                }
                else if (objectType == "2201")
                {
                    emailtemplate objemailtemplate = new emailtemplate();
                    objemailtemplate.db = db;
                    objemailtemplate.loggedinuser = loggedinuser;
                    intResult = objemailtemplate.load(objectId);
                    if (objemailtemplate.ifexists)
                    {
                        objectName = objemailtemplate.name;
                    }
                    if (objemailtemplate != null)
                    {
                        objemailtemplate.Dispose();
                    }
                    objemailtemplate = null;
                    return intResult;
                }
                else if (objectType == "0019")
                {
                    stylesheet objstylesheet = new stylesheet();
                    objstylesheet.db = db;
                    objstylesheet.loggedinuser = loggedinuser;
                    intResult = objstylesheet.load(objectId);
                    if (objstylesheet.ifexists)
                    {
                        objectName = objstylesheet.name;
                    }
                    if (objstylesheet != null)
                    {
                        objstylesheet.Dispose();
                    }
                    objstylesheet = null;
                    return intResult;
                }
                else
                {
                    // An unrecognised code is not treated as an error: the name stays empty and
                    // the code is 0.
                    intResult = 0;
                    objectName = "";
                }
            }
            catch (Exception exGetObjectName)
            {
                // After an exception the method returns -1 if no load had finished, otherwise the
                // code of the last load that completed.
                errorlogger.logerror(exGetObjectName);
            }
            return intResult;
        }

        #region IDisposable Members

        /// <summary>
        /// Only marks the instance as disposed when called with true. It releases nothing itself,
        /// and the db and loggedinuser objects are left to whoever assigned them.
        /// </summary>
        protected virtual void Dispose(bool disposedStatus)
        {
            if (!IsDisposed)
            {
                if (disposedStatus)
                {


                    IsDisposed = true;
                }
            }
        }

        /// <summary>
        /// A second call does nothing further because the flag is already set; SuppressFinalize
        /// stops the finalizer from running once disposal has happened.
        /// </summary>
        public virtual void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs only if Dispose was never called; Dispose(false) leaves the flag unset and does
        /// nothing else.
        /// </summary>
        ~UserProfile()
        {
            Dispose(false);
        }

        #endregion
    }
}
