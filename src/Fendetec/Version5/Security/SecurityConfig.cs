/*
 * Reads and writes per-object access rules kept in two table pairs, appl_security with
 * appl_security_list and kb_dmssecurity with kb_dmssecurity_list. In each pair a header row holds
 * the primary and extended permission values, and its list rows name the users ('u') or
 * collections the rule applies to. Queries are built as strings from the db handle's datadb,
 * tenantid and lock hints, with quoted caller values passed through EscapeSql, so db and
 * loggedinuser must be set before any query method runs. A module value of "2", or object type
 * "2024" in AddSecurity, routes the work to the DMS tables or to MetadataSecurity; other values
 * use the appl_security tables or usermodules. Extended permissions are bit sets combined with OR
 * and tested with AND. The query methods log their failures and report them as -1, null, an empty
 * list or a failure status instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.Services;
using System.Web.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace Fendetec.Version5.Security
{
    /// <summary>
    /// Every method works through the two values held here, the database handle and the logged-in
    /// user. Each helper object the methods create (collection, usermodules, MetadataSecurity,
    /// applicationsetting, getFiles) is given the same two values before it is used.
    /// </summary>
    public class SecurityConfig
    {
        #region Private variables
        /// <summary>
        /// Database handle used for every query and transaction in this class, and copied onto each
        /// helper object before that helper is called.
        /// </summary>
        private Fendetec.Util.karomidb obj_db;
        /// <summary>
        /// Logged-in user. Its user_kid filters the per-user queries, and AddDMSExtendedSecurity
        /// also uses it to generate the new security id.
        /// </summary>
        private Fendetec.Security.user obj_user;
        private string str_message = string.Empty;
        /// <summary>
        /// Only Dispose(true) sets this flag; once it is set, later Dispose calls change nothing.
        /// </summary>
        private bool IsDisposed = false;
        #endregion

        #region properties
        public Fendetec.Util.karomidb db
        {
            get { return obj_db; }
            set { obj_db = value; }
        }
        public Fendetec.Security.user loggedinuser
        {
            get { return obj_user; }
            set { obj_user = value; }
        }
        public string message
        {
            get { return str_message; }
            set { str_message = value; }
        }
        #endregion

        #region Functions
        #region function to load entire security list
        /// <summary>
        /// Gathers three things for one object: the module's secured attributes with their active
        /// collections, the tenant's active users, and the object's current security XML. The
        /// return value depends only on the XML step: 0 when non-blank XML was found, otherwise -1.
        /// The attribute and user lookups can leave members unset without changing the result, but
        /// a null or empty attribute list from GetAttributes throws and gives -1. Any exception is
        /// logged as a stack trace only, and -1 is returned.
        /// </summary>
        public int LoadSecurityItems(JToken token, out SecurityElements SecurityItems)
        {
            int intReturn = -1;
            string objId = string.Empty;
            string objType = string.Empty;
            string applId = string.Empty;
            string module = string.Empty;
            Fendetec.Version5.Collection.Collection obj_collection = new Fendetec.Version5.Collection.Collection();
            List<Fendetec.Version5.Collection.CollectionAttribute> attlist = new List<Fendetec.Version5.Collection.CollectionAttribute>();
            List<collectionElements> collectionList = new List<collectionElements>();
            List<AttributeElements> attributeList = new List<AttributeElements>();
            string securityXml = string.Empty;
            int securityLevel = -1;
            List<Fendetec.Version5.Collection.UserDetail> users = new List<Fendetec.Version5.Collection.UserDetail>();
            SecurityItems = new SecurityElements();
            try
            {
                // Each key is read only when present, so absent keys keep their empty defaults. A
                // null token leaves objectId and objectType empty, and the check below then turns
                // that into -1.
                if (token != null)
                {
                    //express array to access values dynamically using key and value
                    if (token.SelectToken("objectId") != null)
                        objId = (string)token.SelectToken("objectId");
                    if (token.SelectToken("objectType") != null)
                        objType = (string)token.SelectToken("objectType");
                    if (token.SelectToken("securityLevel") != null)
                        securityLevel = (int)token.SelectToken("securityLevel");
                    if (token.SelectToken("applicationId") != null)
                        applId = (string)token.SelectToken("applicationId");
                    if (token.SelectToken("moduleType") != null)
                        module = (string)token.SelectToken("moduleType");
                }

                //load collection by type 
                obj_collection.db = obj_db;
                // The collection helper needs this instance's handle and user before GetAttributes
                // runs, because it queries on their behalf.
                obj_collection.loggedinuser = loggedinuser;

                if (string.IsNullOrEmpty(objId) || string.IsNullOrEmpty(objType))
                {
                    throw new Exception(" objectId or objectType is empty or null");
                }

                // module holds the raw moduleType text. If that key was absent, it is still an
                // empty string, Convert.ToInt16 throws a FormatException, and the catch returns
                // -1. A value such as "2" becomes 2 and selects that module's attribute list.
                short moduleType = Convert.ToInt16(module);
                List<Fendetec.Version5.Collection.CollectionAttribute> securedAttribute = obj_collection.GetAttributes(moduleType);
                if (securedAttribute == null)
                {
                    throw new Exception("Error in getiing attribute list");
                }
                else if (securedAttribute.Count == 0)
                {
                    throw new Exception("Attribute list empty");
                }


                // The ids are copied only after the attribute list proved non-empty, so an early
                // failure hands back an out object without them.
                SecurityItems.objectId = objId;
                SecurityItems.objectType = objType;

                // Each attribute gets its own collection list, because GetCollectionsByAttribute
                // assigns a new list to its out parameter on every call. An attribute whose lookup
                // returns nonzero or finds no active collections is left out. intReturn is
                // overwritten here and again by the XML step, so these per-attribute codes never
                // reach the caller.
                foreach (Fendetec.Version5.Collection.CollectionAttribute atrt in securedAttribute)
                {

                    AttributeElements attrt = new AttributeElements();
                    attrt.attributeid = atrt.attributeId;
                    // The attribute names are run through decodexml before being returned.
                    attrt.attributename = Util.glbfunctions.decodexml(atrt.attributeName);
                    attrt.attributeDisplayName = Util.glbfunctions.decodexml(atrt.attributeDisplayName);
                    intReturn = GetCollectionsByAttribute(attrt.attributeid, applId, out collectionList);
                    if (intReturn == 0 && collectionList.Count > 0)
                    {
                        attrt.collections = collectionList;
                        attributeList.Add(attrt);
                    }
                }
                // attributes is assigned only when at least one attribute kept collections;
                // otherwise it keeps whatever SecurityElements starts with.
                if (attributeList != null && attributeList.Count > 0)
                {
                    SecurityItems.attributes = attributeList;
                }

                //users
                users = GetAllUsers();
                // GetAllUsers returns null on failure and an empty list when there are no rows. In
                // both cases users is left unset instead of holding an empty list.
                if (users != null && users.Count > 0)
                {
                    SecurityItems.users = users;
                }

                //get security
                securityXml = GetSecurity(objId, objType, module);

                // GetSecurity yields null or an empty string on any failure, so IsNullOrWhiteSpace
                // covers both outcomes.
                if (!string.IsNullOrWhiteSpace(securityXml))
                {
                    SecurityItems.securityXml = securityXml;
                    intReturn = 0;
                }
                else
                {
                    intReturn = -1;
                    Util.errorlogger.logmessage("Security XML is NULL or Empty");
                }
                return intReturn;
            }
            catch (Exception ex)
            {
                Util.errorlogger.logmessage(ex.StackTrace);
                intReturn = -1;
                return intReturn;
            }
        }
        #endregion



        #region function to load collections by attribute
        /// <summary>
        /// Lists the active collections under one attribute for the tenant, matching either the
        /// given application id or the 'ALL' marker, ordered by collection name. It returns
        /// GetDataSet's code, or -1 without querying when id is blank. The out list is assigned a
        /// new list before the try, so callers never receive null.
        /// </summary>
        public int GetCollectionsByAttribute(string id, string applicationId, out List<collectionElements> collectionList)
        {
            int intReturn = -1;
            collectionList = new List<collectionElements>();
            DataSet ds_collection = null;
            string strQuery = string.Empty;
            try
            {
                if (!string.IsNullOrWhiteSpace(id))
                {
                    ds_collection = new DataSet();
                    // Quoted caller values pass through EscapeSql, while tenantid is taken from
                    // the handle unchanged. A null applicationId becomes an empty literal, giving
                    // application_id in ('','ALL'), so only 'ALL' collections match.
                    strQuery = "select collectionname,collection_id,collectiontypeid from " + obj_db.datadb + " portal_collection_list " + obj_db.nolock + " where attribute_id='" + EscapeSql(id) + "' AND application_id in ('" + EscapeSql(applicationId) + "','ALL') AND tenant_id='" + obj_db.tenantid + "' AND active='1' order by collectionname";
                    intReturn = obj_db.GetDataSet(strQuery, out ds_collection);

                    // Tables[0] is read only after a zero code and a non-null set. A failed query
                    // therefore returns its code with an empty list.
                    if (intReturn == 0 && ds_collection != null && ds_collection.Tables[0].Rows.Count > 0)
                    {
                        foreach (DataRow dr_row in ds_collection.Tables[0].Rows)
                        {
                            collectionElements collection = new collectionElements();
                            collection.collectionid = dr_row["collection_id"].ToString();
                            collection.collectionname = Fendetec.Util.glbfunctions.decodexml(dr_row["collectionname"].ToString());
                            //get collection type detail
                            int coltnTypeId = Convert.ToInt32(dr_row["collectiontypeid"]);
                            // collectiontypeid is mapped to short codes: 6 gives "mc", 7 gives
                            // "ac", 8 gives "lc", and anything else gives "c". For example, a row
                            // with type 3 comes back as "c". These are the same four codes
                            // GetDMSSecurity accepts as collection entity types.
                            if (coltnTypeId == 6) { 
                                collection.collectionTypeId = "mc"; 
                            }
                            else if (coltnTypeId == 7) {
                                collection.collectionTypeId = "ac"; 
                            }
                            else if (coltnTypeId == 8) { 
                                collection.collectionTypeId = "lc"; 
                            }
                            else { 
                            collection.collectionTypeId = "c";
                            }
                            collectionList.Add(collection);
                        }
                    }
                }
                // Reached both on success and when id was blank; in the blank case -1 comes back
                // with an empty list.
                return intReturn;
            }
            catch (Exception ex)
            {
                Util.errorlogger.logmessage(ex.StackTrace);
            }
            return intReturn;
        }
        #endregion functions to get attributes


        /// <summary>
        /// Returns every activated user of the tenant, sorted by last name, except the two fixed
        /// account names excluded in the query. Each user is returned as login id, user_kid and
        /// last name. A null dataset gives an empty list, and an exception is logged and gives
        /// null, so callers must handle both.
        /// </summary>
        public List<Fendetec.Version5.Collection.UserDetail> GetAllUsers()
        {
            List<Fendetec.Version5.Collection.UserDetail> allowedUser = new List<Fendetec.Version5.Collection.UserDetail>();
            DataSet dsUsers = null;
            string strQuery = string.Empty;
            try
            {

                strQuery = "select user_id_fendetec,user_lastname,user_kid from " + obj_db.datadb + "portal_user " + obj_db.nolock + " where  user_isactivated='1' and tenant_id='" + obj_db.tenantid + "' and user_lastname not in('monitoringadmin','signupuser') order by user_lastname asc";


                // The return code of GetDataSet is not checked; only a null dataset or a table
                // with no rows leads to an empty list.
                obj_db.GetDataSet(strQuery, out dsUsers);
                if (dsUsers != null && dsUsers.Tables[0].Rows.Count > 0)
                {
                    for (int count = 0; count < dsUsers.Tables[0].Rows.Count; count++)
                    {
                        Fendetec.Version5.Collection.UserDetail obj_userDetail = new Fendetec.Version5.Collection.UserDetail();
                        // The login id column becomes userloginId, user_kid becomes userId and
                        // user_lastname becomes userName.
                        obj_userDetail.userloginId = Convert.ToString(dsUsers.Tables[0].Rows[count]["user_id_fendetec"]);
                        obj_userDetail.userId = Convert.ToString(dsUsers.Tables[0].Rows[count]["user_kid"]);
                        obj_userDetail.userName = Convert.ToString(dsUsers.Tables[0].Rows[count]["user_lastname"]);
                        allowedUser.Add(obj_userDetail);
                    }
                }
            }
            catch (Exception e)
            {
                Fendetec.Util.errorlogger.logerror(e, e.StackTrace);
                allowedUser = null;
                return null;
            }
            return allowedUser;
        }

    
        #region function to add security

        /// <summary>
        /// Saves an object's security XML through one of two writers and reports only success or
        /// failure; response.data is never filled. Object type "2024" goes to
        /// MetadataSecurity.addobject_rights and every other type to usermodules.addobject_rights,
        /// both with the same XML, object id and type. A null request or a null collectionSecurity
        /// is rejected before any write.
        /// </summary>
        public Fendetec.Artwork.response<SecurityData> AddSecurity(SecurityData security)
        {
            Fendetec.Artwork.response<SecurityData> response = new Fendetec.Artwork.response<SecurityData>();
            SecurityData securityData = new SecurityData();
            List<CollectionType> objectCollection = new List<CollectionType>();
            List<CollectionType> collectionSecurity = new List<CollectionType>();
            List<string> masterAttribute = new List<string>();
            Fendetec.Security.usermodules objUserSecurity = new Fendetec.Security.usermodules();
            string objectType = string.Empty;
            string objectId = string.Empty;
            string securityXml = string.Empty;
            int intReturn = -1;
            try
            {
                if (security == null)
                {
                    throw new Exception("passed parameter, security data is null");
                }
                else if (security.collectionSecurity == null)
                {
                    throw new Exception("passed parameter, security.collectionSecurity is null");
                }

                objectType = security.objectType;
                objectId = security.objectId;
                securityXml = security.securityXml;

                // The usermodules helper is set up before the branch and disposed after it, even
                // when the metadata writer does the work.
                objUserSecurity.db = obj_db;
                objUserSecurity.loggedinuser = obj_user;
                if (!string.IsNullOrWhiteSpace(objectType) && objectType == "2024")
                {
                    MetadataSecurity _objmetadataSecurity = new MetadataSecurity();
                    _objmetadataSecurity.db = obj_db;
                    _objmetadataSecurity.loggedinuser = loggedinuser;
                    intReturn = _objmetadataSecurity.addobject_rights(securityXml, objectId, objectType);
                }
                else
                    intReturn = objUserSecurity.addobject_rights(securityXml, objectId, objectType);


                objUserSecurity.Dispose();
                objUserSecurity = null;

                // Both writers signal success with 0; any other code becomes a failure status.
                if (intReturn == 0)
                {
                    response.requeststatus = Artwork.status.success;
                }
                else
                {
                    response.requeststatus = Artwork.status.failure;
                }
            }



            catch (Exception e)
            {
                // An exception is logged and reported as a failure status, never rethrown to the
                // caller.
                Fendetec.Util.errorlogger.logerror(e, e.StackTrace);
                response.requeststatus = Artwork.status.failure;
                return response;
            }
            return response;
        }
        #endregion
        #region function to add DMS Extended Rights

        /// <summary>
        /// Creates a new DMS extended-rights rule on an application's primary box. The collection
        /// ids linked to the given securityId become the entries of the new rule, and primaryValue
        /// and secondaryValue become its primary and extended permissions. If an existing rule on
        /// the box already holds exactly that set of collections, nothing is written. All writes
        /// are grouped between begintran and committran, and the catch calls rollbacktran on any
        /// exception.
        /// </summary>
        public Fendetec.Artwork.response<applSecurity> AddDMSExtendedSecurity(applSecurity security)
        {
            List<applSecurity> appSecurity = null;
            Fendetec.Version5.Application.applicationsetting appSetting = new Fendetec.Version5.Application.applicationsetting();
            Fendetec.Artwork.response<applSecurity> response = new Fendetec.Artwork.response<applSecurity>();
            List<string> collectionIds = null;

            string security_id = string.Empty;
            string str_object_id = string.Empty;
            string str_Query = string.Empty;
            string get_collectionId = string.Empty;

            int intReturn = -1;
            string str_securityid = string.Empty;
            string[] collectionIdArray = null;
            string str_userlogin_id = string.Empty;
            string str_SecurityQuery = string.Empty;
            int securityLength = 0;
            int securitycount = 0;
            int int_count = 0;
            string str_securityType = string.Empty;
            string str_module = "2";
            bool canSecurityExist;
            string str_objectType = string.Empty;
            string appSecurityId = string.Empty;

            int unmatchedCount = 0;

            try
            {
                // user_collection_id must be non-empty, although the collection ids actually
                // written come from the security id below.
                if (security == null)
                {
                    throw new Exception("passed parameter, security data is null");
                }
                else if (security.user_collection_id == null || security.user_collection_id == "")
                {
                    throw new Exception("passed parameter, security.user_collection_id is null");
                }
                appSetting.db = obj_db;
                appSetting.loggedinuser = loggedinuser;

                str_object_id = security.objectId;
                str_userlogin_id = security.user_collection_id;
                str_securityid = security.securityId;
                // The request's primaryValue and secondaryValue are later stored as Primary_perm
                // and Ext_perm of the new kb_dmssecurity row.
                securityLength = security.primaryValue;
                securitycount = security.secondaryValue;
                // The collection ids come from the appl_security_list rows of the given security
                // id. When there are none, the list is empty, and the insert branch below does not
                // run.
                collectionIds = GetCollectionIdFromSecurityIdDms(str_securityid);
                collectionIdArray = collectionIds.ToArray();

                str_securityType = security.securityType;
                var str_category = security.user_collection;

                security_id = "";

                // The incoming objectId is an application id. After its settings are loaded, the
                // rule is attached to the application's primaryBoxId with the fixed object type
                // "2024".
                intReturn = appSetting.loadbyapplicationid(str_object_id);
                str_object_id = appSetting.primaryBoxId;
                str_objectType = "2024";

                // The new id is generated before the duplicate check, so it is simply dropped if
                // no row is written.
                string newId = Fendetec.Util.glbfunctions.getuniquenumber(obj_user.user_kid);

                // Module "2" makes ApplicationUsers read the kb_dmssecurity tables, returning one
                // entry per security id and entity on the box.
                appSecurity = ApplicationUsers(str_object_id, str_objectType, str_securityType, str_module);

                // Entity ids of every existing entry on the box, one per entry, with duplicates
                // kept.
                List<string> existingCollectionIds = appSecurity.Select(C => C.user_collection_id).ToList();

                // If any requested collection id is absent from the box's existing entries, no
                // existing rule can match, and a new one is written.
                var anyCollectionMissing = collectionIds.Except(existingCollectionIds).Any();
                if (!anyCollectionMissing)
                {

                    // Find the security ids holding at least one requested collection, take all
                    // entries of those ids, count the entries per id, and keep only ids whose
                    // count equals the number of requested collections. Example: the request is
                    // {A,B}, rule S1 holds A and B, and rule S2 holds A, B and C. S1 counts 2 and
                    // is kept; S2 counts 3 and is dropped.
                    var matchingSecurity = appSecurity.Where(p => collectionIds.Contains(p.user_collection_id)).ToList();

                    var distinctSecurityId = (matchingSecurity.Select(p => p.securityId)).Distinct().ToList();

                    var securityOfMatches = appSecurity.Where(p => distinctSecurityId.Contains(p.securityId)).ToList();


                    var securityIdCounts = securityOfMatches.Select(entry => entry.securityId)

                        .GroupBy(securityId => securityId)

                        .Select(grouping => new { SecurityId = grouping.Key, Count = grouping.Count() })

                        .Where(item => item.Count == collectionIds.Count)
                        .ToArray();



                    if (securityIdCounts != null && securityIdCounts.Length > 0)
                    {
                        var fullSecurityIds = securityIdCounts.Select(p => p.SecurityId).ToArray();
                        // Each kept candidate's collections must all lie in the requested set. The
                        // first candidate that passes resets unmatchedCount to 0 and stops the
                        // loop, so one exact match is enough. The collections are taken from
                        // entries whose securityId is contained in the candidate's id string.
                        for (int k = 0; k < securityIdCounts.Length; k++)
                        {
                            var collectionsOfSecurity = appSecurity.Where(p => fullSecurityIds[k].Contains(p.securityId)).Select(p => p.user_collection_id).ToList();
                            bool onlyRequestedCollections = collectionsOfSecurity.All(collectionIds.Contains);

                            if (!onlyRequestedCollections)
                            {
                                unmatchedCount = unmatchedCount + 1;
                            }
                            else
                            {
                                unmatchedCount = 0;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // No candidate had the right entry count, so the requested set is treated
                        // as new.
                        unmatchedCount = unmatchedCount + 1;

                    }

                    // canSecurityExist is true only when the loop found a candidate whose
                    // collections all lie in the requested set.
                    canSecurityExist = unmatchedCount == 0;

                }
                else
                {
                    canSecurityExist = false;
                }

                // A matching rule leaves intReturn at -1. No transaction is opened, nothing is
                // committed, and the response keeps its initial status.
                if (canSecurityExist)
                {
                    intReturn = -1;
                }
                else if (collectionIdArray.Length > 0)
                {
                    // The header row and its list rows are written inside one transaction. Any
                    // Execute that returns nonzero throws, and the catch rolls the writes back.
                    obj_db.begintran();

                    //query to insert into appl_security table  
                    str_SecurityQuery = "insert into " + obj_db.datadb + "kb_dmssecurity " + obj_db.rowlock + " (Security_id,object_id,object_type,Primary_perm,Ext_perm,no_of_col,tenant_id) values ";
                    // no_of_col starts at '0' and is raised below as collection entries are added.
                    str_SecurityQuery = str_SecurityQuery + "('" + newId + "','" + EscapeSql(str_object_id) + "','" + str_objectType + "','" + securityLength + "','" + securitycount + "','0','" + obj_db.tenantid + "')";

                    intReturn = obj_db.Execute(str_SecurityQuery);
                    if (intReturn != 0)
                    {
                        throw new Exception("error in adding dms extended security " + str_SecurityQuery);
                    }

                    // int_count counts every item iterated, including blank ones. For type "u"
                    // with a non-blank id, only the list row is inserted. Every other case inserts
                    // the list row and then sets no_of_col to int_count, so a rule of another type
                    // with three collections ends with no_of_col = 3.
                    foreach (var item in collectionIdArray)
                    {
                        str_Query = "";
                        int_count++;
                        if (str_securityType == "u" && item != "")
                        {
                            str_Query = "insert into " + obj_db.datadb + "kb_dmssecurity_list " + obj_db.rowlock + " (Security_id,entity_type,entity_id) values ('" + newId + "','" + EscapeSql(str_securityType) + "','" + EscapeSql(item) + "')";
                            intReturn = obj_db.Execute(str_Query);
                            if (intReturn != 0)
                            {
                                throw new Exception("error in adding dms extended security " + str_Query);
                            }
                        }
                        else
                        {
                            str_Query = "insert into " + obj_db.datadb + "kb_dmssecurity_list " + obj_db.rowlock + " (Security_id,entity_type,entity_id) values ('" + newId + "','" + EscapeSql(str_securityType) + "','" + EscapeSql(item) + "')";
                            intReturn = obj_db.Execute(str_Query);
                            if (intReturn != 0)
                            {
                                throw new Exception("error in adding dms extended security " + str_Query);
                            }


                            str_SecurityQuery = "update " + obj_db.datadb + "kb_dmssecurity " + obj_db.rowlock + " set no_of_col=" + int_count + " where Security_id='" + newId + "'";
                            intReturn = obj_db.Execute(str_SecurityQuery);
                            if (intReturn != 0)
                            {
                                throw new Exception("error in adding dms extended security " + str_SecurityQuery);
                            }

                        }
                    }
                }

                // The commit and the success status happen together, and only when the final step
                // returned 0.
                if (intReturn == 0)
                {
                    obj_db.committran();
                    response.requeststatus = Artwork.status.success;
                }
                return response;
            }
            catch (Exception ex)
            {
                // An exception from validation or from a failed insert or update is rolled back,
                // logged and reported as a failure status.
                obj_db.rollbacktran();
                Fendetec.Util.errorlogger.logerror(ex, ex.StackTrace);
                response.requeststatus = Artwork.status.failure;
                return response;
            }
        }
        #endregion
        #region function to get object security in form of xml (getsetsecurityxml)

        /// <summary>
        /// Returns the object's security as XML, or null or an empty string when an id is missing
        /// or the underlying call fails; errors are logged, not thrown. Module "2" reads through
        /// MetadataSecurity.dms_getsetsecurityxml, and other modules through
        /// usermodules.getsetsecurityxml.
        /// </summary>
        private string GetSecurity(string objectId, string objectType, string moduleType)
        {
            string xmlResult = string.Empty;
            int intReturn = -1;
            Fendetec.Security.usermodules objUserSecurity = new Fendetec.Security.usermodules();
            try
            {
                if (string.IsNullOrEmpty(objectId) || string.IsNullOrEmpty(objectType))
                {
                    xmlResult = null;
                    throw new Exception(" objectId or objectType is empty or null");
                }

                // The usermodules helper is set up in both cases but is called only outside module
                // "2".
                objUserSecurity.db = db;
                objUserSecurity.loggedinuser = loggedinuser;

                if (moduleType == "2")
                {
                    MetadataSecurity obj_metadataSecurity = new MetadataSecurity();
                    obj_metadataSecurity.db = db;
                    obj_metadataSecurity.loggedinuser = loggedinuser;
                    intReturn = obj_metadataSecurity.dms_getsetsecurityxml(objectId, objectType, out xmlResult);
                }
                else
                    intReturn = objUserSecurity.getsetsecurityxml(objectId, objectType, ref xmlResult);

                // Only a 0 code returns the XML. A nonzero code sets the result to null and
                // throws, so the failure is logged with a stack trace.
                if (intReturn == 0)
                {
                    return xmlResult;
                }
                else
                {
                    xmlResult = null;
                    throw new Exception("Error in getting object security");
                }
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex, ex.StackTrace);
            }
            return xmlResult;
        }
        #endregion
        #region Function to get users/collections with extended permission for an object
        /// <summary>
        /// Lists every user and collection entry of an object's security, with its security id,
        /// entity type, display name, type label and both permission values. Module "2" reads the
        /// DMS tables through GetDMSSecurity; anything else reads the appl_security tables through
        /// GetSecurityForObjects. The result is never null: a failed query gives an empty list, and
        /// an exception leaves the entries read so far.
        /// </summary>
        public List<applSecurity> ApplicationUsers(string objectId, string objectType, string securityType, string module)
        {
            
            string strJsonMessage = string.Empty;
            string strUserReturnValue = string.Empty;
            System.Data.DataSet ds_security = null;
            List<applSecurity> appSecurity = new List<applSecurity>();

            try
            {

                if (module == "2")
                {
                    GetDMSSecurity(objectId, objectType, out ds_security);
                }
                else
                {
                    GetSecurityForObjects(objectId, objectType, out ds_security);
                }

                if (ds_security != null && ds_security.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < ds_security.Tables[0].Rows.Count; i++)
                    {

                        applSecurity appApp = new applSecurity();

                        string collectionName = string.Empty;
                        string attributeType = string.Empty;
                        appApp.objectId = objectId;
                        appApp.objectType = objectType;
                        // Column names come from the first SELECT of the union in either query.
                        // Collection rows therefore also expose their collection name as "name"
                        // and their attribute display name as "Type", and both are XML-decoded
                        // below.
                        appApp.securityId = Convert.ToString(ds_security.Tables[0].Rows[i]["Security_id"]);
                        appApp.securityType = Convert.ToString(ds_security.Tables[0].Rows[i]["Entity_type"]);
                        collectionName = Convert.ToString(ds_security.Tables[0].Rows[i]["name"]);
                        appApp.user_collection = Fendetec.Util.glbfunctions.decodexml(collectionName);
                        attributeType = Convert.ToString(ds_security.Tables[0].Rows[i]["Type"]);
                        appApp.user_attribute_type = Fendetec.Util.glbfunctions.decodexml(attributeType);
                        appApp.user_collection_id = Convert.ToString(ds_security.Tables[0].Rows[i]["Entity_id"]);
                        // Convert.ToInt32 throws on a null permission value. That exception ends
                        // the loop, and the entries already added are returned.
                        appApp.primaryValue = Convert.ToInt32(ds_security.Tables[0].Rows[i]["Primary_perm"]);
                        appApp.secondaryValue = Convert.ToInt32(ds_security.Tables[0].Rows[i]["Ext_perm"]);
                        appSecurity.Add(appApp);

                    }
                }
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex, ex.StackTrace);
            }

            return appSecurity;
        }
        #endregion
        #region Function to update security 

        /// <summary>
        /// Sets one permission column of an appl_security row: Ext_perm when isExtended is true,
        /// otherwise Primary_perm. Only securityId selects the row; objectId and objectType are not
        /// part of the WHERE clause. Returns Execute's code, or -1 after a logged exception.
        /// </summary>
        public int updateExtendedSecurity(string securityId, string objectId, string objectType, int securityValue, bool isExtended)
        {
            int intReturn = -1;
            string strQuery = string.Empty;
            string strPermissionType = string.Empty;
            int perm = 0;

            try
            {

                perm = securityValue;

                if (isExtended)
                {
                    strPermissionType = "Ext_perm";
                }
                else
                {
                    strPermissionType = "Primary_perm";
                }

                // The column name is one of two fixed strings, never caller text. The value is
                // written as a quoted literal; for example, 5 becomes '5'.
                strQuery = "update " + obj_db.datadb + "appl_security " + obj_db.rowlock + " set " + strPermissionType + "='" + perm + "' where security_id='" + EscapeSql(securityId) + "'";
                intReturn = obj_db.Execute(strQuery);


            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex, ex.StackTrace);
                intReturn = -1;
            }

            return intReturn;
        }

        /// <summary>
        /// Chooses the permission from permissionType and the table from objectModuleType, then
        /// returns the request as data with a success status. permissionType 0 writes primaryValue
        /// to Primary_perm, and 1 writes secondaryValue to Ext_perm. Any other value keeps the
        /// defaults, so Primary_perm is set to 0. Module "2" goes to updateDMSExtendedSecurity on
        /// kb_dmssecurity, and anything else to the appl_security overload.
        /// </summary>
        public Fendetec.Artwork.response<applSecurity> updateExtendedSecurity(applSecurity security)
        {
            Fendetec.Artwork.response<applSecurity> response = new Fendetec.Artwork.response<applSecurity>();
            int intReturn = -1;
            string securityId = string.Empty;
            string objectId = string.Empty;
            string objectType = string.Empty;
            int permissionType = 0;
            int primaryValue = 0;
            int secondaryValue = 0;
            string tenantId = string.Empty;
            string module = string.Empty;
            bool isExtended = false;
            int securityValue = 0;
            try
            {
                securityId = security.securityId;
                objectId = security.objectId;
                objectType = security.objectType;
                permissionType = security.permissionType;
                primaryValue = security.primaryValue;
                secondaryValue = security.secondaryValue;
                tenantId = security.tenantId;
                module = security.objectModuleType;


                if (permissionType == 0)
                {
                    isExtended = false;
                    securityValue = primaryValue;
                }
                if (permissionType == 1)
                {
                    isExtended = true;
                    securityValue = secondaryValue;
                }
                if (module == "2")
                {
                    intReturn = updateDMSExtendedSecurity(securityId, objectId, objectType, securityValue, isExtended);
                }
                else
                {
                    intReturn = updateExtendedSecurity(securityId, objectId, objectType, securityValue, isExtended);
                }

                if (intReturn == 0)
                {

                    response.data = security;
                    response.requeststatus = Artwork.status.success;
                    response.errormessage = "security update successfully";

                }
                else {
                    // A nonzero code is logged through the catch. The response then comes back
                    // without data, message or success status, as it also does when security is
                    // null.
                    throw new Exception("error in adding security");
                }
              
                return response;
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex, ex.StackTrace);
                return response;
            }
            finally
            {
                response = null;
            }
        }

        #endregion
        #region function to load module security 
        /// <summary>
        /// Reads the object id, type and module from the request and returns ApplicationUsers'
        /// list, with an empty security type. Null comes back only when reading the request throws,
        /// for example when security is null, because ApplicationUsers never returns null.
        /// </summary>
        public List<applSecurity> LoadModuleSecurity(SecurityData security)
        {
            System.Collections.Generic.List<applSecurity> allowedUser = null;
            string objectId = string.Empty;
            string objectType = string.Empty;
            string securityType = string.Empty;
            string returnValue = string.Empty;
            string module = string.Empty;
            try
            {
                objectId = security.objectId;
                objectType = security.objectType;
                module = security.objectModuleType;
                allowedUser = ApplicationUsers(objectId, objectType, securityType, module);
                
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex, ex.StackTrace);            
            }

            return allowedUser;
        }

        #endregion
        #region Functions to check app/module extended rights
        /// <summary>
        /// Function to check whether dms,workflow and  report module enabled for the given extended right security
        /// </summary>
        public int CheckAppModuleRights(int securityValue, out bool hasDMSRights, out bool hasWorkflowRights, out bool hasReportRights)
        {
            // All three flags are cleared first, so a zero value, which returns straight away,
            // reports no rights.
            int intReturn = -1;
            hasDMSRights = false;
            hasWorkflowRights = false;
            hasReportRights = false;

            try
            {

                if (securityValue == 0)
                {
                    return intReturn = 0;
                }

                // Bit 1 sets hasDMSRights, bit 2 sets hasWorkflowRights and bit 4 sets
                // hasReportRights; higher bits are ignored. Example: 5 is binary 101, so the DMS
                // and report flags become true and the workflow flag stays false.
                if ((1 & securityValue) == 1)
                {
                    hasDMSRights = true;
                }
                if ((2 & securityValue) == 2)
                {
                    hasWorkflowRights = true;
                }
                if ((4 & securityValue) == 4)
                {
                    hasReportRights = true;
                }
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex, ex.StackTrace);
            }
            return intReturn;
        }
        /// <summary>
        /// Function to get extended rights group by object id
        /// </summary>
        public int GetExtendedSecurity(string objectId, string objectType, out DataSet ds_security)
        {
            int intReturn = -1;
            ds_security = null;
            string strQuery = string.Empty;
            try
            {
                // An empty objectId or a blank objectType returns -1 without a query and leaves
                // ds_security null.
                if (string.IsNullOrEmpty(objectId) || string.IsNullOrWhiteSpace(objectType))
                {
                    return -1;
                }

                // Combines the logged-in user's direct 'u' rules with collection rules. A
                // collection rule counts only when its membership rows for the user, or for
                // user_kid '000', number at least no_of_col. Primary_perm takes the highest value.
                // For Ext_perm, OUTER APPLY splits each value into its 1, 2 and 4 bits, and
                // sum(distinct p) adds each bit once, which acts as a bitwise OR: 3 and 6 give
                // {1,2} and {2,4}, so 1+2+4 = 7. A rule with none of those bits adds only null,
                // which SUM ignores.
                strQuery = "select object_id,max(Primary_perm) as Primary_perm,sum(distinct p) as Ext_perm  from (select appl_security.security_id,appl_security.object_id,Primary_perm,Ext_perm from  appl_security inner join appl_security_list " +
                        " on appl_security.Security_id = appl_security_list.Security_id where appl_security.object_id='" + EscapeSql(objectId) + "' and appl_security.object_type='" + EscapeSql(objectType) + "' and appl_security.Entity_type='u' and appl_security_list.entity_id='" + loggedinuser.user_kid + "' " +
                        " union  select appl_security.security_id,appl_security.object_id, " +
                        " max(appl_security.Primary_perm) as Primary_perm, " +
                        " max(appl_security.Ext_perm)as Ext_perm " +
                        " from appl_security " +
                        " inner join appl_security_list " +
                        " on appl_security.object_id='" + EscapeSql(objectId) + "' and appl_security.object_type='" + EscapeSql(objectType) + "' and appl_security.Entity_type='c' and appl_security.Security_id = appl_security_list.Security_id " +
                        " inner join portal_collection_user " +
                        "  on portal_collection_user.collection_id = appl_security_list.Entity_id and (portal_collection_user.user_kid='000' or portal_collection_user.user_kid='" + loggedinuser.user_kid + "') " +
                        "group by appl_security.object_id,appl_security.security_id " +
                        "having count(*)>=max(appl_security.no_of_col)) as a " +
                         " OUTER APPLY  (SELECT p FROM(SELECT POWER(2, n) FROM(VALUES(0), (1), (2)) Nos(n)) Powers(p) WHERE p & a.Ext_perm = p) Bitmas " +
                        "group by object_id";
                intReturn = obj_db.GetDataSet(strQuery, out ds_security);

                return intReturn;
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex, ex.StackTrace);
            }
            return intReturn;
        }
        /// <summary>
        ///Function to get extended rights for an object used by GetAppl_ExtendedSecurity
        /// </summary>
        public applicationUsers GetAppl_ExtendedSecurity(string objectId, string objectType)
        {
            applicationUsers appSecurity = null;
            DataSet ds_security = null;
            int extendedSecurity = 0;
            Fendetec.Artwork.Repository objrepo = null;
            DataSet _ds_repo = null;
            Fendetec.Version5.DMS.getFiles objFile = new DMS.getFiles();
            MetadataSecurity obj_metadataSecurity = new MetadataSecurity();
            DataSet  dsUserWise_Collection = new DataSet();
            int intdmssecuritydetailid = 0;
            try
            {
                // The query groups by object_id under a single-object filter, so at most one row
                // is expected, and each row replaces appSecurity. With no rows the method returns
                // null, and a nonzero code throws and also returns null.
                if (GetExtendedSecurity(objectId, objectType, out ds_security) == 0)
                {
                    if (ds_security != null && ds_security.Tables[0].Rows.Count > 0)
                    {
                        for (int count = 0; count < ds_security.Tables[0].Rows.Count; count++)
                        {
                            appSecurity = new applicationUsers();

                            appSecurity.applicationId = Convert.ToString(ds_security.Tables[0].Rows[count]["object_id"]);

                            if (!ds_security.Tables[0].Rows[count].IsNull("Primary_perm"))
                            {
                                Convert.ToInt32(ds_security.Tables[0].Rows[count]["Primary_perm"]);                            
                            }

                            // A null Ext_perm, which the query produces when no rule carries bit
                            // 1, 2 or 4, counts as no extended rights.
                            if (ds_security.Tables[0].Rows[count].IsNull("Ext_perm"))
                            {
                                extendedSecurity = 0;
                            }
                            else {

                                extendedSecurity = Convert.ToInt32(ds_security.Tables[0].Rows[count]["Ext_perm"]);
                        
                            }
                            //get has dms,workflow and reporting rights
                            CheckAppModuleRights(extendedSecurity, out appSecurity.hasDMS, out appSecurity.hasWorkflow, out appSecurity.hasReport);


                            // The repository settings are loaded only when the DMS bit is set. The
                            // BoxID from those settings is used to look up the non-metadata
                            // collection security, whose detail id is stored in DMSSecurity. If
                            // the settings lookup returns nonzero, DMSSecurity keeps its initial
                            // value.
                            if (appSecurity.hasDMS)
                            {
                                objFile.db = db;
                                objFile.loggedinuser = loggedinuser;
                                if (objFile.GetApplicationPrimarySettings(objectId, out objrepo, out _ds_repo) == 0)  
				                {
                                    obj_metadataSecurity.db = db;
                                    obj_metadataSecurity.loggedinuser = loggedinuser;
                                    obj_metadataSecurity.GetNonMetadataSecurityCollection(objrepo.BoxID, out dsUserWise_Collection, out intdmssecuritydetailid);
                                   
                                    appSecurity.DMSSecurity = intdmssecuritydetailid ;
                                }
                            
                            }
                        }
                    }
                    return appSecurity;
                }
                else
                { throw new Exception("error in getting addtional permissions"); }
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex, ex.StackTrace);
                appSecurity = null;
                return null;
            }
            finally
            {
                appSecurity = null;
                objrepo=null;
                _ds_repo=null;
                objFile=null;
                obj_metadataSecurity=null;
                dsUserWise_Collection=null;
                // The dataset from GetExtendedSecurity is disposed here on every exit path,
                // including after an exception.
                if (ds_security != null)
                    ds_security.Dispose();
            }
        }

        /// <summary>
        /// Function to get all user and collection security for an object
        /// </summary>
        public int GetSecurityForObjects(string objectId, string objectType, out DataSet ds_security)
        {
            int intReturn = -1;
            string strQuery = string.Empty;
            ds_security = null;

            try
            {
                // The union has two shapes. User entries are joined to portal_user, and both name
                // and Type hold the user's last name. Collection entries of type 'c' are joined to
                // the collection and attribute tables, with name holding the collection name and
                // Type the attribute display name. UNION drops rows that are identical in every
                // column, and only 'c' collections appear here.
                strQuery = "select  appl_security.Security_id,Entity_id,portal_user.user_lastname as name,appl_security.Entity_type,appl_security.Primary_perm,appl_security.Ext_perm,portal_user.user_lastname as Type from appl_security inner join appl_security_list on appl_security.Security_id = appl_security_list.Security_id and appl_security.object_id = '" + EscapeSql(objectId) + "'" +
                " and object_type = '" + EscapeSql(objectType) + "' and tenant_id = '" + obj_db.tenantid + "' and Entity_type = 'u' " +
                "inner join portal_user on Entity_id = portal_user.user_kid union " +
                "select  appl_security.Security_id,Entity_id,portal_collection_list.collectionname,appl_security.Entity_type,appl_security.Primary_perm,appl_security.Ext_perm,portal_collection_attribute_master.displayname from appl_security inner join appl_security_list on appl_security.Security_id = appl_security_list.Security_id and appl_security.object_id = '" + EscapeSql(objectId) + "' and object_type = '" + EscapeSql(objectType) + "' and tenant_id = '" + obj_db.tenantid + "' and Entity_type = 'c' inner join portal_collection_list on appl_security_list.Entity_id = portal_collection_list.collection_id" +
                "  inner join " + obj_db.datadb + "portal_collection_attribute_master " + obj_db.nolock + " on portal_collection_attribute_master.attribute_id = portal_collection_list.attribute_id";

                intReturn = obj_db.GetDataSet(strQuery, out ds_security);



                // A nonzero code is logged through the throw and catch and then returned;
                // ds_security keeps whatever GetDataSet assigned.
                if (intReturn == 0)
                {
                    return intReturn;
                }
                else { throw new Exception("Error in getting securoty details for object" + objectId); }
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex, ex.StackTrace);
                return intReturn;
            }
        }

        /// <summary>
        /// Same columns as GetSecurityForObjects, limited to entries that involve the logged-in
        /// user: direct user entries for that user, and collection entries whose collection has the
        /// user as a member. No no_of_col condition is applied, so one matching collection is
        /// enough for its entry to appear.
        /// </summary>
        public int GetSecurityByUserForObjects(string objectId, string objectType, out DataSet ds_security)
        {
            int intReturn = -1;
            string strQuery = string.Empty;
            ds_security = null;

            try
            {
                strQuery = "select  appl_security.Security_id,Entity_id,portal_user.user_lastname as name,appl_security.Entity_type,appl_security.Primary_perm,appl_security.Ext_perm,portal_user.user_lastname as Type from appl_security inner join appl_security_list on appl_security.Security_id = appl_security_list.Security_id and appl_security.object_id = '" + EscapeSql(objectId) + "'" +
                " and object_type = '" + EscapeSql(objectType) + "' and tenant_id = '" + obj_db.tenantid + "' and Entity_type = 'u' " +
                "inner join portal_user on Entity_id = portal_user.user_kid and portal_user.user_kid='" + loggedinuser.user_kid + "' union" +
                " select  appl_security.Security_id,Entity_id,portal_collection_list.collectionname,appl_security.Entity_type,appl_security.Primary_perm,appl_security.Ext_perm,portal_collection_attribute_master.displayname from appl_security inner join appl_security_list on appl_security.Security_id = appl_security_list.Security_id and appl_security.object_id = '" + EscapeSql(objectId) + "' and object_type = '" + EscapeSql(objectType) + "' and tenant_id = '" + obj_db.tenantid + "' and Entity_type = 'c' inner join portal_collection_list on appl_security_list.Entity_id = portal_collection_list.collection_id" +
                "  inner join " + obj_db.datadb + "portal_collection_attribute_master " + obj_db.nolock + " on portal_collection_attribute_master.attribute_id = portal_collection_list.attribute_id" +
                 " inner join portal_collection_user on portal_collection_user.collection_id=Entity_id and portal_collection_user.user_kid='" + loggedinuser.user_kid + "'";

                intReturn = obj_db.GetDataSet(strQuery, out ds_security);



                if (intReturn == 0)
                {
                    return intReturn;
                }
                else { throw new Exception("Error in getting securoty details for object" + objectId); }
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex, ex.StackTrace);
                return intReturn;
            }
        }
        /// <summary>
        /// ORs the Ext_perm of every entry returned for the logged-in user into extendedSecurity.
        /// The value stays 0 on failure or when nothing matches. Example: entries with 1 and 4 give
        /// 5, and a second entry with 1 leaves it at 5.
        /// </summary>
        public int GetExtendedRightsForObjects(string objectId, string objectType, out int extendedSecurity)
        {
            int intReturn = -1;
            string strJsonMessage = string.Empty;
            DataSet ds_security = null;
            extendedSecurity = 0;
            try
            {
                intReturn = GetSecurityByUserForObjects(objectId, objectType, out ds_security);
                if (intReturn == 0)
                {

                    if (ds_security != null && ds_security.Tables[0].Rows.Count > 0)
                    {
                        for (int i = 0; i < ds_security.Tables[0].Rows.Count; i++)
                        {

                            int extendedPerm;
                            var extendedPermText = ds_security.Tables[0].Rows[i]["Ext_perm"].ToString();
                            // Values that do not parse as integers, such as empty text from a null
                            // column, are skipped.
                            if (int.TryParse(extendedPermText, out extendedPerm))
                            {
                                extendedSecurity = extendedSecurity | extendedPerm;
                            }


                        }
                    }
                }

                else { throw new Exception("Error in getting securoty details for object" + objectId); }
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex, ex.StackTrace);
                return intReturn;
            }
            return intReturn;
        }

        #endregion
        /// <summary>
        /// DMS counterpart of GetSecurityForObjects over kb_dmssecurity and kb_dmssecurity_list. It
        /// keeps the same column layout so that ApplicationUsers can read either result. Collection
        /// entries of types 'c', 'mc', 'ac' and 'lc' are included, matching the codes
        /// GetCollectionsByAttribute produces.
        /// </summary>
        public int GetDMSSecurity(string objectId, string objectType, out DataSet ds_security)
        {
            List<applicationUsers> allowedUser = new List<applicationUsers>();
            string strQuery = string.Empty;
            int intReturn = -1;
            ds_security = null;

            try
            {
                strQuery = "select  kb_dmssecurity.Security_id,Entity_id,portal_user.user_lastname as name,kb_dmssecurity_list.Entity_type,kb_dmssecurity.Primary_perm,kb_dmssecurity.Ext_perm,portal_user.user_lastname as Type from " + obj_db.datadb + "kb_dmssecurity " + obj_db.nolock + " inner join " + obj_db.datadb + "kb_dmssecurity_list " + obj_db.nolock + " " +
                   "on kb_dmssecurity.Security_id = kb_dmssecurity_list.Security_id and kb_dmssecurity.object_id = '" + EscapeSql(objectId) + "'" +
                   " and kb_dmssecurity.object_type = '" + EscapeSql(objectType) + "' and tenant_id = '" + obj_db.tenantid + "' and Entity_type ='u' inner join  " + obj_db.datadb + "portal_user " + obj_db.nolock + " " +
                    "on Entity_id = portal_user.user_kid union " +
                    "select  kb_dmssecurity.Security_id,Entity_id,portal_collection_list.collectionname,kb_dmssecurity_list.Entity_type,kb_dmssecurity.Primary_perm,kb_dmssecurity.Ext_perm,portal_collection_attribute_master.displayname from " + obj_db.datadb + "kb_dmssecurity " + obj_db.nolock + " inner join " + obj_db.datadb + "kb_dmssecurity_list " + obj_db.nolock + " on kb_dmssecurity.Security_id = kb_dmssecurity_list.Security_id and kb_dmssecurity.object_id = '" + EscapeSql(objectId) + "' and kb_dmssecurity.object_type = '" + EscapeSql(objectType) + "' and tenant_id = '" + obj_db.tenantid + "' and Entity_type in ('c','mc','ac','lc') inner join " + obj_db.datadb + "portal_collection_list  " + obj_db.nolock + " on kb_dmssecurity_list.Entity_id = portal_collection_list.collection_id" +
                    " inner join " + obj_db.datadb + "portal_collection_attribute_master " + obj_db.nolock + " on portal_collection_attribute_master.attribute_id = portal_collection_list.attribute_id";

                // Returns GetDataSet's code. A nonzero code is also logged through the throw and
                // catch before being returned.
                intReturn = obj_db.GetDataSet(strQuery, out ds_security);

                if (intReturn == 0)
                {
                    return intReturn;
                }
                else { throw new Exception("Error in getting securoty details for object" + objectId); }
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex, ex.StackTrace);
                return intReturn;
            }
        }


        #region Function to delete object rights
        /// <summary>
        /// Deletes the appl_security rule that applies to one user on an object, using the
        /// objectId, objectType and userId keys of the JSON. Returns 0 on success. A null data
        /// value, or any failure, is logged and returns -1.
        /// </summary>
        public int RemoveObjectsSecurity(JToken data)
        {

            int intReturn = -1;
            string objType = string.Empty;
            string securityId = string.Empty;
            string str_oid = string.Empty;
            string str_appl_query = string.Empty;
            string userKids = string.Empty;
            string collectionKids = string.Empty;
            string kidstr = string.Empty;
            Fendetec.Security.usermodules _objusermodules = new Fendetec.Security.usermodules();

            try
            {
                if (data != null)
                {
                    //express array to access values dynamically using key and value
                    if (data.SelectToken("objectId") != null)
                        str_oid = (string)data.SelectToken("objectId");
                    if (data.SelectToken("objectType") != null)
                        objType = (string)data.SelectToken("objectType");
                    if (data.SelectToken("objectType") != null)
                        userKids = (string)data.SelectToken("userId");

                    _objusermodules.db = db;
                    _objusermodules.loggedinuser = loggedinuser;
                  
                    // deleteobjectrights resolves one security id for the object and user, then
                    // removes that rule's header and entries.
                    intReturn = deleteobjectrights(str_oid, objType, userKids);
                    if (intReturn == 0)
                    {
                        return intReturn;
                    }
                    else
                    {
                        throw new Exception("error in removing dms extended rights"); 
                    }
                }
                else
                {
                    throw new Exception("error in removing dms extended. parameter data empty"); 
                }
              
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex, ex.StackTrace);
                return intReturn = -1;
            }

        }

        /// <summary>
        /// Removes only the security id that GetSecurityID returns. When that id is blank, the
        /// throw is logged and -1 is returned.
        /// </summary>
        private int deleteobjectrights(string str_objectid, string str_objecttype, string userKid)
        {
            int int_return_value = -1;
            string strReturn = string.Empty;
            string securityId = string.Empty;

            try
            {
                // The code from GetSecurityID is not checked; an empty securityId is the only sign
                // that nothing was found.
                GetSecurityID(str_objectid, str_objecttype, userKid, out securityId);
                if (!string.IsNullOrWhiteSpace(securityId))
                {
                    int_return_value = DeleteObjectRightsbySecurityId(securityId);
                }
                else
                {
                    throw new Exception("error in delecting object security");
                }

                return int_return_value;
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex, ex.StackTrace);

            }
            return int_return_value;
        }
        /// <summary>
        /// Deletes the appl_security_list entries first and then the appl_security header for one
        /// id, outside any transaction. If the first delete returns nonzero, that code is returned
        /// and the header remains; otherwise the second delete's code is returned.
        /// </summary>
        public int DeleteObjectRightsbySecurityId(string securityId)
        {
            string strQuery = string.Empty;
            int intReturn = -1;

            try
            {
                strQuery = "delete from " + obj_db.datadb + "appl_security_list " + obj_db.rowlock + " where security_id='" + EscapeSql(securityId) + "'";
                intReturn = obj_db.Execute(strQuery);
                if (intReturn != 0)
                {
                    return intReturn;
                }
                strQuery = "delete from " + obj_db.datadb + "appl_security " + obj_db.rowlock + " where security_id='" + EscapeSql(securityId) + "'";
                intReturn = obj_db.Execute(strQuery);
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex, ex.StackTrace);

            }
            return intReturn;
        }

        /// <summary>
        /// Deletes each listed security id, through MetadataSecurity for module "2" and through the
        /// appl_security tables otherwise. The returned code is that of the last id processed. An
        /// empty list returns -1, and a null list is logged and returns -1.
        /// </summary>
        public int DeleteSecurity(List<string> securityId, string moduleType)
        {
            int intReturn = -1;

            try
            {
                foreach (string item in securityId)
                {
                    if (moduleType == "2")
                    {
                        MetadataSecurity objMetadataSecurity = new MetadataSecurity();
                        objMetadataSecurity.db = obj_db;
                        objMetadataSecurity.loggedinuser = loggedinuser;
                        intReturn = objMetadataSecurity.DeleteObjectRightsbySecurityId(item);
                    }
                    else
                    {
                        intReturn = DeleteObjectRightsbySecurityId(item);
                    }

                }
                return intReturn;
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex, ex.StackTrace);
                return intReturn;
            }

        }

        /// <summary>
        /// Finds a security id on the object that applies to userKid. It matches direct 'u' entries
        /// for that user, or collection rules where the membership rows for the user or for '000'
        /// equal no_of_col exactly. GetSingleValue fills securityId from column 0; the value starts
        /// empty, and deleteobjectrights treats empty as not found.
        /// </summary>
        private int GetSecurityID(string str_objectid, string str_objecttype,
        string userKid, out string securityId)
        {

            int intReturn = -1;
            string strQuery = string.Empty;
            securityId = string.Empty;
            try
            {
                // Here the collection count must equal no_of_col, whereas GetExtendedSecurity
                // accepts a count of at least no_of_col.
                strQuery = "select Security_id from (select appl_security.Security_id from " + obj_db.datadb + "appl_security " + obj_db.nolock + " " +
                    "inner join " + obj_db.datadb + "appl_security_list  " + obj_db.nolock + " on " + obj_db.datadb + "appl_security.Security_id = " + obj_db.datadb + "appl_security_list.Security_id where " + obj_db.datadb + "appl_security.object_id='" + EscapeSql(str_objectid) + "' and "+ obj_db.datadb + " appl_security.object_type='" + EscapeSql(str_objecttype) + "' and appl_security.Entity_type='u' and appl_security_list.entity_id='" + EscapeSql(userKid) + "' " +
                    "union  select appl_security.Security_id from " + obj_db.datadb + "appl_security  " + obj_db.nolock + " inner join appl_security_list  on " + obj_db.datadb + "appl_security.object_id='" + EscapeSql(str_objectid) + "' and " + obj_db.datadb + "appl_security.object_type='" + EscapeSql(str_objecttype) + "' and " + obj_db.datadb + "appl_security.Entity_type='c' and " + obj_db.datadb + "appl_security.Security_id = " + obj_db.datadb + "appl_security_list.Security_id " +
                     "inner join " + obj_db.datadb + "portal_collection_user  " + obj_db.nolock + " on " + obj_db.datadb + "portal_collection_user.collection_id = " + obj_db.datadb + "appl_security_list.Entity_id and (" + obj_db.datadb + "portal_collection_user.user_kid='000' or " + obj_db.datadb + "portal_collection_user.user_kid='" + EscapeSql(userKid) + "') group by " + obj_db.datadb + "appl_security.Security_id  having count(*) = max(" + obj_db.datadb + "appl_security.no_of_col ) " +
                    " ) as a group by Security_id";

                intReturn = obj_db.GetSingleValue(strQuery, 0, ref securityId);
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex, ex.StackTrace);
            }

            return intReturn;
        }

        #endregion

        #region function to add DMS Extended Rights

        /// <summary>
        /// Returns the Entity_Id of every appl_security_list row for the security id, in the order
        /// the rows come back. The list is empty, never null, when there are no rows or the query
        /// fails. AddDMSExtendedSecurity uses these ids as the collection set of a new DMS rule.
        /// </summary>
        public List<string> GetCollectionIdFromSecurityIdDms(string securityId)
        {
            string strQuery = string.Empty;
            DataSet ds = null;
            List<string> collectionId = new List<string>();
            try
            {
                strQuery = "select * from " + obj_db.datadb + "appl_security_list " + obj_db.rowlock + " where Security_id='" + EscapeSql(securityId) + "'";
                obj_db.GetDataSet(strQuery, out ds);

                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        string str = string.Empty;
                        str = Convert.ToString(ds.Tables[0].Rows[i]["Entity_Id"]);
                        collectionId.Add(str);
                    }
                }
            }

            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex, ex.StackTrace);
            }
            return collectionId;

        }



        /// <summary>
        /// kb_dmssecurity counterpart of updateExtendedSecurity. It makes the same column choice,
        /// writes the value as the same quoted literal, and selects the row by securityId alone.
        /// Returns Execute's code, or -1 after a logged exception.
        /// </summary>
        public int updateDMSExtendedSecurity(string securityId, string objectId, string objectType, int securityValue, bool isExtended)
        {
            int intReturn = -1;
            string strQuery = string.Empty;
            string strPermissionType = string.Empty;
            int perm = 0;

            try
            {

                perm = securityValue;

                if (isExtended)
                {
                    strPermissionType = "Ext_perm";
                }
                else
                {
                    strPermissionType = "Primary_perm";
                }

                strQuery = "update " + obj_db.datadb + "kb_dmssecurity " + obj_db.rowlock + " set " + strPermissionType + "='" + perm + "' where security_id='" + EscapeSql(securityId) + "'";
                intReturn = obj_db.Execute(strQuery);


            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex, ex.StackTrace);
                intReturn = -1;
            }

            return intReturn;
        }



        #endregion
        /// <summary>
        /// Function to check whether user has extended permission
        /// </summary>
        public bool HasAccess(DMSSecurity selectedArea, int userSecurity)
        {
            bool hasAccess = false;
            try
            {
                // Access requires every bit of selectedArea to be set in userSecurity, not just
                // one of them. Example: an area worth 3 against userSecurity 5 gives 5 & 3 = 1,
                // which is not 3, so the result is false; an area worth 4 gives 4, so the result
                // is true. An area worth 0 always passes.
                if ((userSecurity & (int)selectedArea) == (int)selectedArea)
                {
                    hasAccess = true;
                }
                else
                {
                    hasAccess = false;
                }
            }
            catch (Exception ex)
            {
                Util.errorlogger.logerror(ex, "Fendetec.Version5.Security.HasAccess :" + ex.StackTrace);
                hasAccess = false;
            }
            return hasAccess;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal; for example,
        /// a'b becomes a''b. Null stays null, and string concatenation then writes it as an empty
        /// literal.
        /// </summary>
        private static string EscapeSql(string value)
        {
            if (value == null)
            {
                return null;
            }
            return value.Replace("'", "''");
        }

        #region disposing

        /// <summary>
        /// Only a Dispose(true) call clears the handle and user and marks the instance disposed.
        /// The finalizer's Dispose(false) releases nothing on that path.
        /// </summary>
        protected virtual void Dispose(bool disposedStatus)
        {
            if (!IsDisposed)
            {
                if (disposedStatus)
                {
                    obj_user = null;
                    obj_db = null;

                    IsDisposed = true;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // SuppressFinalize keeps the finalizer from running after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        ~SecurityConfig()
        {
           Dispose(false);
        }

        #endregion
        #endregion
    }
}
