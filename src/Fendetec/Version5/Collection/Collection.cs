/*
 * Keeps the database rows for collections, collection attributes, user assignments, aggregate
 * membership and view rights, using the karomidb helper held in obj_db. Each write builds SQL text
 * by concatenation, passing user-supplied values through SqlText to double their quotes. Writes
 * that span several statements (adding an attribute, replacing a collection's users, replacing an
 * aggregate's children) call begintran on the helper and then committran or rollbacktran. The read
 * methods fill lists or screen models from DataSets, decoding names that are stored xml-encoded,
 * and several screen models are built by calling those readers in turn. Failures are logged
 * through errorlogger and reported as status codes or messages in a response object rather than
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Data;
using ASB = Fendetec.Util;
using ASSC = Fendetec.Security;
using Fendetec.Util;
using Fendetec.Version5.Session;
using Fendetec.Version5.View;
using Fendetec.Security;
using Fendetec.Artwork;

namespace Fendetec.Version5.Collection
{
    /// <summary>
    /// Works through one database helper and one user, which are set through the db and
    /// loggedinuser properties. Every data method dereferences obj_db or obj_user without a null
    /// check, so both must be assigned before the first call. The data methods wrap their work in
    /// try/catch and log through errorlogger. They hand back a response, a status number or a list,
    /// filled as far as the work got, instead of letting the exception escape.
    /// </summary>
    public class Collection
    {
        /// <summary>
        /// Reads and writes the same field as obj_db, and the methods below use db and obj_db
        /// interchangeably. A transaction begun through one name is therefore committed or rolled
        /// back through the other, and Execute calls made through either name act on the same
        /// helper.
        /// </summary>
        public Fendetec.Util.karomidb db
        {
            get
            {
                return obj_db;
            }
            set
            {
                obj_db = value;
            }
        }

        /// <summary>
        /// Its user_kid fills the created_by and lastmodifiedby columns and seeds getuniquenumber.
        /// Its tenantid is the tenant filter in GetcollectionAttributesExcept and
        /// GetAttributebasedCollection, while most other queries filter on obj_db.tenantid.
        /// </summary>
        public ASSC.user loggedinuser
        {
            get
            {
                return obj_user;
            }
            set
            {
                obj_user = value;

            }

        }
        /// <summary>
        /// The helper supplies the datadb prefix, the nolock and rowlock hints, the current tenant
        /// id, and query and transaction calls that return 0 on success.
        /// </summary>
        private ASB.karomidb obj_db;
        private ASSC.user obj_user;


        /// <summary>
        /// Adds a new attribute or renames an existing one, depending on json.actionType ("ADD" or
        /// "UPDATE", compared after Trim and ToUpper). Both paths first count rows with the same
        /// attribute name and the same display name, and they write only when both counts are zero.
        /// The write then happens inside a transaction that is committed on success. The outcome is
        /// a code in errormessage, for example ATTRIBUTENAME_EXISTS or ATTRIBUTE_ADD_SUCCESS, and
        /// on a successful ADD the response data carries the new attribute id.
        /// </summary>
        public response<CollectionType> AddCollectionAttribute(CollectionType json)
        {
            int result = -1;
            string attributeId = string.Empty, attributeName = string.Empty; string collectionTypeId = string.Empty; string tenantId = string.Empty; string actionType = string.Empty; string sql = string.Empty;
            bool isSystemAttribute = false;
            string userKid = string.Empty;
            string countNumber = string.Empty; string displayName; string displayNameCheck = string.Empty;
            int numberOfAttName = 0; int numberOfDisplayname = 0;
            response<CollectionType> _response = new response<CollectionType>();
            CollectionType addList = new CollectionType();
            string leftExpression = string.Empty; string rightExpression = string.Empty; string condadds = string.Empty;

            try
            {

                // Get Attribute details
                attributeName = json.attributeName;
                displayName = json.displayName;
                collectionTypeId = Convert.ToString(json.collectionTypeId);
                tenantId = json.tenantId;
                // An empty tenant in the request falls back to the helper's tenant, and this
                // defaulted value is what gets written. The duplicate filters built below use
                // json.tenantId exactly as it was sent.
                if (string.IsNullOrEmpty(tenantId))
                {
                    tenantId = obj_db.tenantid;
                }

                userKid = loggedinuser.user_kid;

                // Varification
                if (string.IsNullOrWhiteSpace(attributeName.Trim()))
                {
                    // Whitespace-only names are rejected here as well. A null name throws at Trim
                    // before this test, and the catch block answers it with ATTRIBUTE_ADD_ERROR.
                    _response.errormessage = "ATTRIBUTENAME_EMPTY";
                    _response.requeststatus = status.error;
                    return _response;
                }
                if (json.actionType.Trim().ToUpper() == "UPDATE")
                {
                    // For UPDATE, the duplicate counts leave out the attribute's own row and look
                    // only within its tenant. Keeping the current name or display name is
                    // therefore not reported as a clash.
                    condadds = " and attribute_id!='" + SqlText(json.attributeId) + "' and tenant_id='" + SqlText(json.tenantId) + "'";
                }
                if (json.actionType.Trim().ToUpper() == "ADD" && (json.tenantId != "ALL"))
                {
                    // For an ADD to one tenant, names already used in that tenant or by shared
                    // "ALL" attributes count as clashes. An ADD with tenant "ALL" leaves condadds
                    // empty, so matching names in every tenant are counted.
                    condadds = " and tenant_id IN ('" + SqlText(json.tenantId) + "','ALL')";
                }

                System.DateTime CurrentTime = DateTime.Now;
                string strCurrentTime = CurrentTime.ToString("dd-MMM-yyyy HH:mm:ss");

                // Each path compares against the form it will store. AddAttribute saves
                // StoredAttributeName, while the UPDATE statement below saves only the xml-encoded
                // name. For example, adding "Sales Region" is checked against "salesregion", but
                // renaming to "Sales Region" is checked against the encoded text with its space
                // and capitals kept.
                string checkName = json.actionType.Trim().ToUpper() == "ADD" ? StoredAttributeName(attributeName) : glbfunctions.encodexml(attributeName);
                sql = "select count(attributename) from " + obj_db.datadb + "portal_collection_attribute_master " + obj_db.nolock + " where attributename='" + SqlText(checkName) + "'" + condadds;
                // GetSingleValue fills countNumber through ref and returns a status. If the text
                // is not a number, TryParse leaves the count at 0.
                result = obj_db.GetSingleValue(sql, 0, ref countNumber);
                int.TryParse(countNumber, out numberOfAttName);

                displayNameCheck = "select count(displayname) from " + obj_db.datadb + "portal_collection_attribute_master " + obj_db.nolock + " where displayname='" + SqlText(displayName) + "'" + condadds;
                // countNumber is reused for this lookup, and result is overwritten here, so the
                // test below checks the status of this display-name lookup. Display names are
                // compared exactly as given, with no encoding or case folding.
                result = obj_db.GetSingleValue(displayNameCheck, 0, ref countNumber);
                int.TryParse(countNumber, out numberOfDisplayname);

                // A non-zero status skips every write, and control falls through to the
                // ERROR_ADD_ATTRIBUTE block at the end.
                if (result == 0)
                {
                    // The attribute-name clash is checked first, so a request that clashes on both
                    // name and display name gets ATTRIBUTENAME_EXISTS.
                    if (numberOfAttName > 0)
                    {
                        _response.errormessage = "ATTRIBUTENAME_EXISTS";
                        _response.requeststatus = status.error;
                        return _response;
                    }
                    if (numberOfDisplayname > 0)
                    {
                        _response.errormessage = "DISPLAYNAME_EXISTS";
                        _response.requeststatus = status.error;
                        return _response;
                    }
                    if (json.actionType.Trim().ToUpper() == "ADD")
                    {
                        if (collectionTypeId.Trim() == "" || collectionTypeId.Trim() == null)
                        {
                            _response.errormessage = "COLLECTIONTYPE_EMPTY";
                            _response.requeststatus = status.error;
                            return _response;
                        }


                        if (numberOfAttName == 0)
                        {

                            // One transaction covers the attribute insert and, for a system
                            // attribute, its default collections. A failure in any of them rolls
                            // back all of those rows together.
                            db.begintran();
                            // A collection type of 4 marks a system attribute, which gets default collections
                            if (collectionTypeId == "4")
                                isSystemAttribute = true;


                            // AddAttribute returns 0 on success and passes the generated id out.
                            // That id is copied into json so the caller can use it for later
                            // calls.
                            result = AddAttribute(attributeName, collectionTypeId, isSystemAttribute, tenantId, displayName, out attributeId);
                            if (result == 0)
                            {
                                ViewJson viewjson = new ViewJson(); viewjson.db = db; viewjson.loggedinuser = loggedinuser;

                                if (result == 0)
                                {
                                    db.committran();
                                    json.attributeId = attributeId;
                                    _response.data = json;
                                    _response.errormessage = "ATTRIBUTE_ADD_SUCCESS";
                                    _response.requeststatus = status.success;
                                    return _response;
                                }
                                else
                                {
                                    db.rollbacktran();
                                    _response.errormessage = "ATTRIBUTE_ADD_ERROR";
                                    _response.requeststatus = status.error;
                                    return _response;
                                }
                            }
                            // Reached when AddAttribute returns non-zero. result keeps that value,
                            // so after the rollback control drops to the ERROR_ADD_ATTRIBUTE
                            // block.
                            db.rollbacktran();

                        }
                        else
                        {
                            _response.errormessage = "ATTRIBUTENAME_EXISTS";
                            _response.requeststatus = status.error;
                            return _response;
                        }
                    }
                    else if (json.actionType.Trim().ToUpper() == "UPDATE")
                    {

                        // The update path takes the id straight from the request. It is written
                        // into the where clause without SqlText, so it must pass IsValidData:
                        // exactly 30 ASCII letters or digits.
                        attributeId = json.attributeId;
                        if (!IsValidData(attributeId))
                        {
                            _response.errormessage = "INVALID_ATTRIBUTEID";
                            _response.requeststatus = status.error;
                            return _response;
                        }
                        db.begintran();
                        // Quotes in the name are doubled before encodexml runs, and the display
                        // name is stored as given. tenant_id is set from the defaulted tenantId,
                        // so an UPDATE sent with an empty tenant writes obj_db.tenantid into the
                        // row.
                        sql = "update portal_collection_attribute_master" + " set attributename='" + glbfunctions.encodexml(attributeName.Replace("'", "''")) + "'" + ",collectiontypeid='" + SqlText(collectionTypeId) + "'" + ",tenant_id='" + SqlText(tenantId) + "'" + ", displayname='" + SqlText(displayName) + "' where attribute_id='" + attributeId + "'";
                        result = db.Execute(sql);
                        if (result == 0)
                        {
                            db.committran();
                            _response.data = json;
                            _response.errormessage = "ATTRIBUTE_UPDATE_SUCCESS";
                            _response.requeststatus = status.success;
                            return _response;
                        }
                        // A failed update is rolled back. The non-zero result then leads to
                        // ERROR_ADD_ATTRIBUTE below.
                        db.rollbacktran();

                    }
                }

                // An actionType other than ADD or UPDATE reaches this point with result 0. It
                // returns a response with no status or message set.
                if (result != 0)
                {
                    _response.errormessage = "ERROR_ADD_ATTRIBUTE";
                    _response.requeststatus = status.error;
                }
                return _response;
            }
            catch (Exception errObj)
            {
                // The catch rolls back whatever transaction is open on the helper before it logs
                // the error.
                db.rollbacktran();
                errorlogger.logerror(errObj, errObj.StackTrace);
                _response.errormessage = "ATTRIBUTE_ADD_ERROR";
                _response.requeststatus = status.error;
                return _response;

            }
            finally
            {
                // Assigning null here does not change the object that return has already taken, so
                // callers still get the filled response. The same pattern appears in several
                // methods below.
                _response = null;

            }
        }





        #region Get Attribute and Tenant
        /// <summary>
        /// Builds the choices for the attribute editor. They are the collection types other than
        /// ids 1, 5, 6 and 7, and every tenant that has at least one portal_user row. Both lists
        /// are created empty up front, so an empty or failed query leaves an empty list rather than
        /// null.
        /// </summary>
        public CollectionType GetCollectionAttributesMaster()
        {
            List<CollectionAttributeMaster> collectionAttributeView = new List<CollectionAttributeMaster>();
            CollectionAttributeMaster collectionObj;
            List<CollectionType> collectionAttributeListDropDown = new List<CollectionType>();
            CollectionType responseObj = new CollectionType();
            responseObj.tenantList = new List<TenantDetail>();
            responseObj.collectionTypeList = new List<CollectionType>();
            CollectionType _collectionTypeObj = null;
            string findQuery = string.Empty; string query = string.Empty;
            DataSet findResult = null;
            DataSet queryResult = null;
            try
            {
                findQuery = "select  Portal_Collection_Type.collectiontypename as collectionTypeName,portal_collection_type.collectiontypeid as collectionTypeId from " + obj_db.datadb + "portal_collection_type " + obj_db.nolock + "  where collectionTypeId not in('1', '5', '6', '7')";
                obj_db.GetDataSet(findQuery, out findResult);
                if (findResult != null && findResult.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < findResult.Tables[0].Rows.Count; i++)
                    {
                        _collectionTypeObj = new CollectionType();
                        // Convert.ToInt32 throws on a non-numeric id. The catch then returns
                        // responseObj with the types read up to that row.
                        _collectionTypeObj.collectionTypeId = Convert.ToInt32(findResult.Tables[0].Rows[i]["collectionTypeId"]);
                        _collectionTypeObj.collectionTypeName = glbfunctions.decodexml(findResult.Tables[0].Rows[i]["collectionTypeName"].ToString());
                        responseObj.collectionTypeList.Add(_collectionTypeObj);
                    }
                }
                // The subquery keeps only tenants that appear in portal_user, and its group by
                // serves as a distinct list of tenant ids.
                query = "select tenant_master.tenant_name,tenant_master.tenant_id from tenant_master where tenant_id in (select tenant_id from portal_user group by tenant_id) ";
                obj_db.GetDataSet(query, out queryResult);
                if (queryResult != null && queryResult.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < queryResult.Tables[0].Rows.Count; i++)
                    {
                        TenantDetail _tenant = new TenantDetail();
                        _tenant.tenantId = queryResult.Tables[0].Rows[i]["tenant_id"].ToString();
                        _tenant.tenantName = queryResult.Tables[0].Rows[i]["tenant_name"].ToString();
                        responseObj.tenantList.Add(_tenant);
                    }
                }
                return responseObj;
            }
            catch (Exception errObj)
            {
                errorlogger.logerror(errObj, errObj.StackTrace);
                return responseObj;
            }
            finally
            {
                // Clear memory
                _collectionTypeObj = null;
                // finally runs after return has captured responseObj, so clearing the local here
                // leaves the caller's copy intact.
                responseObj = null;
                _collectionTypeObj = null;
                if (findResult != null)
                    findResult.Dispose();
                findResult = null;

                if (queryResult != null)
                    queryResult.Dispose();
                queryResult = null;
            }

            return responseObj;


        }


        #endregion


        /// <summary>
        /// Lists the attributes visible to the helper's tenant, which are its own plus those stored
        /// with tenant "ALL". Names added through AddAttribute are stored lower case with
        /// whitespace removed, so after decodexml the name comes back in that form, e.g.
        /// "salesregion". The display name keeps the caller's spelling.
        /// </summary>
        public List<CollectionAttribute> GetcollectionAttributes()
        {
            List<CollectionAttribute> collectionAttributeView = new List<CollectionAttribute>();
            CollectionAttribute collectionObj = null;
            string query = string.Empty;
            DataSet queryResult = null;
            try
            {
                // Only the tenant filter narrows this list, so system attributes (type 4) are
                // included. GetAttributes(int) is the variant that can leave them out.
                query = "select attribute_id,attributename,collectiontypeid,displayname from " + obj_db.datadb + "portal_collection_attribute_master " + obj_db.nolock + " where tenant_id in ('" + obj_db.tenantid + "','ALL')";
                obj_db.GetDataSet(query, out queryResult);
                if (queryResult != null && queryResult.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < queryResult.Tables[0].Rows.Count; i++)
                    {
                        collectionObj = new CollectionAttribute();
                        collectionObj.attributeId = queryResult.Tables[0].Rows[i]["attribute_id"].ToString();
                        collectionObj.attributeName = glbfunctions.decodexml(queryResult.Tables[0].Rows[i]["attributename"].ToString());
                        collectionObj.attributeDisplayName = glbfunctions.decodexml(queryResult.Tables[0].Rows[i]["displayname"].ToString());
                        collectionObj.collectionTypeId = queryResult.Tables[0].Rows[i]["collectiontypeid"].ToString();
                        collectionAttributeView.Add(collectionObj);
                    }
                }
            }
            catch (Exception errObj)
            {
                errorlogger.logerror(errObj, errObj.StackTrace);
            }
            finally
            {
                if (queryResult != null)
                    queryResult.Dispose();
                queryResult = null;
                collectionObj = null;
            }

            return collectionAttributeView;
        }

        /// <summary>
        /// Returns an id/label option for each attribute visible to the logged-in user's tenant
        /// whose type differs from collectionType. The label is the decoded attributename column.
        /// The displayname column is selected but not read.
        /// </summary>
        public List<option> GetcollectionAttributesExcept(string collectionType)
        {
            List<option> collectionAttributeView = new List<option>();
            option collectionObj = null;
            string query = string.Empty;
            DataSet queryResult = null;
            try
            {
                query = "select attribute_id,attributename,collectiontypeid,displayname from " + obj_db.datadb + "portal_collection_attribute_master " + obj_db.nolock + "where portal_collection_attribute_master.collectiontypeid<>'" + SqlText(collectionType) + "' and tenant_id in ('ALL','" + loggedinuser.tenantid + "')";
                obj_db.GetDataSet(query, out queryResult);
                if (queryResult.Tables[0].Rows.Count > 0 && queryResult != null)
                {
                    for (int i = 0; i < queryResult.Tables[0].Rows.Count; i++)
                    {

                        collectionObj = new option();
                        collectionObj.id = queryResult.Tables[0].Rows[i]["attribute_id"].ToString();
                        collectionObj.displayName = glbfunctions.decodexml(queryResult.Tables[0].Rows[i]["attributename"].ToString());
                        collectionAttributeView.Add(collectionObj);

                    }
                }
            }
            catch (Exception errObj)
            {
                errorlogger.logerror(errObj, errObj.StackTrace);
            }
            finally
            {
                queryResult.Dispose();
                queryResult = null;
                collectionObj = null;
            }

            return collectionAttributeView;
        }


        #region Attribute based Collection

        /// <summary>
        /// Lists the collections built on one attribute, as id/label options. Because the tenant
        /// comparison is an exact match on the logged-in user's tenant, collections stored under
        /// other tenant ids are not returned. Rows are read only when GetDataSet returns 0.
        /// </summary>
        public List<option> GetAttributebasedCollection(string attributeId)
        {
            List<option> List = new List<option>();
            try
            {
                DataSet queryResult = new DataSet();
                string query = "select portal_collection_list.collection_id as collectionId,portal_collection_list.collectionname as collectionName from " + obj_db.datadb + " portal_collection_list " + obj_db.nolock + " where attribute_id='" + SqlText(attributeId) + "' and tenant_id='" + loggedinuser.tenantid + "'";
                int result = obj_db.GetDataSet(query, out queryResult);
                if (result == 0 && queryResult != null && queryResult.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow row in queryResult.Tables[0].Rows)
                    {
                        option listobj = new option();
                        listobj.id = row["collectionId"].ToString();
                        listobj.displayName = glbfunctions.decodexml(row["collectionName"].ToString());
                        List.Add(listobj);
                        listobj = null;
                    }
                }
                queryResult.Dispose();
                queryResult.Clear();
            }
            catch (Exception errObj)
            {
                errorlogger.logerror(errObj);
            }
            return List;
        }


        #endregion

        /// <summary>
        /// Creates one collection from the request. The steps run in order: validate the fields,
        /// reject a name already used by any collection, take the collection type from the
        /// attribute (except for type 5), map application "0" to "ALL", and insert. If the type
        /// lookup or the insert fails, the method returns the response produced by validation,
        /// which has no status or message set.
        /// </summary>
        public response<CollectionInfo> AddCollectionList(CollectionInfo newCollection)
        {
            string collectionId = string.Empty; string attributeId = string.Empty; string collectionName = string.Empty; string collectionTypeId = string.Empty;
            string tenantId = string.Empty; string query = string.Empty;
            string collectionDescription = string.Empty;
            string userKid = string.Empty;
            string applicationId = string.Empty;
            string singleControl; string conditionOp = string.Empty; string activestatus;
            bool isValidParam = false;
            CollectionInfo _collectionInfo = new CollectionInfo();
            response<CollectionInfo> _response = new response<CollectionInfo>();
            try
            {

                // On success, ValidateCollectionParam returns a fresh response with nothing set.
                // The steps below write their own status and code into it.
                _response = ValidateCollectionParam(newCollection, out isValidParam);
                if (!isValidParam)
                {

                    return _response;
                }

                // Names are stored xml-encoded. GetAttributebasedCollection and the other readers
                // decode them again.
                collectionName = glbfunctions.encodexml(newCollection.collectionName);
                // An empty id excludes no row from the count, so the name is checked against every
                // collection in every tenant.
                bool checkIsExists = IsCollectionExist(collectionName, "");
                if (checkIsExists)
                {
                    _response.data = newCollection;
                    _response.requeststatus = status.error;
                    _response.errormessage = "COLLECTION_NAMEEXISTS";
                    return _response;

                }

                attributeId = newCollection.attributeId;
                tenantId = obj_db.tenantid;
                collectionTypeId = newCollection.collectionTypeId;
                collectionDescription = newCollection.collectionDescription;
                userKid = loggedinuser.user_kid;
                applicationId = newCollection.applicationId;
                activestatus = newCollection.activeStatus;
                // For every type except 5, the type sent by the client is replaced by the
                // attribute's stored type. For example, a request sent with type "3" for an
                // attribute stored as type "4" inserts a type "4" collection. For type 5, res is
                // set to 0 without a lookup.
                int res = collectionTypeId == "5" ? 0 : GetCollectionTypeId(attributeId, out collectionTypeId);
                if (applicationId == "0")
                    applicationId = "ALL";

                if (res == 0)
                {
                    // Type 5 collections store the condition operator and an empty attribute id.
                    // For other types conditionOp stays empty, so the operator column is written
                    // as an empty string.
                    if (collectionTypeId == "5")
                    {
                        conditionOp = newCollection.conditionoperator;
                        attributeId = "";
                    }
                    if (AddCollection(collectionName, collectionTypeId, attributeId, applicationId, collectionDescription, activestatus, conditionOp, out collectionId) == 0)
                    {
                        newCollection.collectionId = collectionId;
                        _response.data = newCollection;
                        _response.requeststatus = status.success;
                        _response.errormessage = "COLLECTIONLIST_ADD_SUCCESS";
                        return _response;

                    }

                }
                return _response;
            }
            catch (Exception errObj)
            {
                errorlogger.logerror(errObj, errObj.StackTrace);
                _response.data = null;
                _response.requeststatus = status.error;
                _response.errormessage = "COLLECTIONLIST_ADD_ERROR";
                return _response;
            }
            finally
            {
                _response = null;
            }
        }




        /// <summary>
        /// Rewrites a collection's name, type, application, active flag and operator, and stamps
        /// the modifying user and time. Unlike AddCollectionList, it stores the client's type id as
        /// sent and does not look at the attribute. It also sets tenant_id to the helper's tenant
        /// on every update. The name check leaves out the collection's own id, so keeping its
        /// current name passes.
        /// </summary>
        public response<CollectionInfo> UpdateCollectionList(CollectionInfo updateCollection)
        {
            string collectionName = "";
            string collectionTypeId = "";
            string tenantId = string.Empty; string query = string.Empty;
            string userKid = string.Empty;
            string collectionDescription = string.Empty;
            string applicationId = string.Empty;
            string conditionoperator;
            string collectionId = string.Empty; string activestatus;
            bool isValidParam = false;
            response<CollectionInfo> _response = new response<CollectionInfo>();
            try
            {

                // Validation is shared with AddCollectionList, so an update must also carry an
                // attribute id, unless its type is 5, and an operator when it is type 5.
                _response = ValidateCollectionParam(updateCollection, out isValidParam);
                if (!isValidParam)
                {

                    return _response;
                }

                tenantId = obj_db.tenantid;
                collectionName = glbfunctions.encodexml(updateCollection.collectionName);
                collectionTypeId = updateCollection.collectionTypeId;
                collectionDescription = updateCollection.collectionDescription;
                userKid = loggedinuser.user_kid;
                applicationId = updateCollection.applicationId;
                activestatus = updateCollection.activeStatus;
                conditionoperator = updateCollection.conditionoperator;
                collectionId = updateCollection.collectionId;
                bool checkIsExists = IsCollectionExist(collectionName, collectionId);
                if (checkIsExists)
                {

                    _response.data = null;
                    _response.requeststatus = status.error;
                    _response.errormessage = "COLLECTION_NAMEEXISTS";
                    return _response;

                }

                // collectionName is already xml-encoded, and its quotes are doubled after
                // encoding. CONVERT style 121 writes lastmodified_date as text in the form
                // yyyy-mm-dd hh:mi:ss.mmm, which is 23 characters and fits VARCHAR(24).
                query = "update  " + obj_db.datadb + "portal_collection_list " + obj_db.rowlock +
                    " set tenant_id='" + tenantId + "',collectiontypeid='" + SqlText(collectionTypeId) + "', collectionname='" + collectionName.Replace("'", "''") + "',lastmodifiedby='" + userKid + "',lastmodified_date=CONVERT(VARCHAR(24),GETDATE(),121),application_id='" + SqlText(applicationId) + "',active='" + SqlText(activestatus) + "',operator='" + SqlText(conditionoperator) + "' where collection_id='" + SqlText(collectionId) + "'";

                if (db.Execute(query) == 0)
                {
                    _response.data = updateCollection;
                    _response.requeststatus = status.success;
                    _response.errormessage = "COLLECTION_UPDATE_SUCCESS";
                    return _response;

                }
                _response.data = updateCollection;
                _response.requeststatus = status.error;
                _response.errormessage = "COLLECTION_UPDATE_ERROR";
                // The log line names the collection by its encoded name. Unlike the coded messages
                // elsewhere, the catch below returns the exception's own text to the caller.
                errorlogger.logmessage("Error in updating collection " + collectionName);

                return _response;

            }
            catch (Exception errObj)
            {
                errorlogger.logerror(errObj, errObj.StackTrace);
                _response.requeststatus = status.error;
                _response.errormessage = errObj.Message;
                return _response;
            }
            finally
            {
                _response = null;
            }


        }

        /// <summary>
        /// Changes only the active flag and the last-modified user and time of one collection. It
        /// performs no name or parameter validation and has no tenant filter, so the row is found
        /// by collection_id alone.
        /// </summary>
        public response<CollectionInfo> UpdateCollectionActiveStatus(CollectionInfo updateCollection)
        {

            string tenantId = string.Empty; string query = string.Empty;
            string userKid = string.Empty;
            string activestatus; string collectionId;
            response<CollectionInfo> _response = new response<CollectionInfo>();

            try
            {
                tenantId = obj_db.tenantid;
                userKid = loggedinuser.user_kid;
                activestatus = updateCollection.activeStatus;
                collectionId = updateCollection.collectionId;

                query = "update  " + obj_db.datadb + "portal_collection_list " + obj_db.rowlock +
                    " set lastmodifiedby='" + userKid + "',lastmodified_date=CONVERT(VARCHAR(24),GETDATE(),121),active='" + SqlText(activestatus) + "' where collection_id='" + SqlText(collectionId) + "'";

                if (db.Execute(query) == 0)
                {
                    _response.data = updateCollection;
                    _response.requeststatus = status.success;
                    _response.errormessage = "ACTIVESTATUS_UPDATE_SUCCESS";
                    return _response;

                }
                _response.data = updateCollection;
                _response.requeststatus = status.error;
                _response.errormessage = "ACTIVESTATUS_UPDATE_ERROR";
                errorlogger.logmessage("Error in Updating Collection status");

                return _response;

            }
            catch (Exception errObj)
            {
                errorlogger.logerror(errObj, errObj.StackTrace);
                _response.requeststatus = status.error;
                _response.errormessage = errObj.Message;
                return _response;
            }
            finally
            {
                _response = null;
            }


        }




        /// <summary>
        /// Returns a one-element list whose single entry bundles tenants, collection types, the
        /// helper tenant's attributes and applications. addList is left as an empty CollectionInfo.
        /// Each getter catches its own errors, so the entry is added even when some of its lists
        /// come back empty.
        /// </summary>
        public List<CollectionList> GetCollectionList()
        {
            List<CollectionList> collectionView = new List<CollectionList>();
            CollectionList ViewCollections = new CollectionList();
            string query = string.Empty;
            ViewCollections.collectionAttribute = new List<CollectionAttribute>();
            ViewCollections.collectionType = new List<CollectionTypeData>();
            ViewCollections.tenantList = new List<TenantDetail>();
            ViewCollections.application = new List<ApplicationDetail>();
            ViewCollections.addList = new CollectionInfo();


            try
            {
                ViewCollections.tenantList = GetTenantList();
                ViewCollections.collectionType = GetcollectionTypeMaster();
                ViewCollections.collectionAttribute = GetcollectionAttributes();
                ViewCollections.application = GetApplicationList();
                collectionView.Add(ViewCollections);
            }
            catch (Exception errObj)
            {
                errorlogger.logerror(errObj, errObj.StackTrace);
            }
            return collectionView;
        }

        /// <summary>
        /// The return value is the status of the view-to-attribute lookup only. The application,
        /// tenant, attribute and type lists are filled whatever that status is.
        /// </summary>
        public int GetCollectionDetail(string viewId, out CollectionDetails collectionDetails)
        {
            int result = -1;
            collectionDetails = new CollectionDetails();
            try
            {
                CollectionAttribute _attribute = new CollectionAttribute();
                result = GetCurrentCollectionAttribute(viewId, out _attribute);
                collectionDetails.collectionAttribute = _attribute;
                collectionDetails.applicationList = GetApplicationList();
                collectionDetails.tenantList = GetTenantList();
                collectionDetails.attributeList = GetcollectionAttributes();
                collectionDetails.collectionTypeList = GetcollectionTypeMaster();
            }
            catch (Exception errObj)
            {
                errorlogger.logerror(errObj);
            }
            return result;
        }


        /// <summary>
        /// Finds the attribute belonging to a view by matching the stored attribute name against
        /// the view's display_name. If several rows match, each one overwrites the fields, so the
        /// last row wins. No match leaves an empty CollectionAttribute while result is still 0.
        /// </summary>
        public int GetCurrentCollectionAttribute(string viewid, out CollectionAttribute collectionAttribute)
        {
            int result = -1;
            collectionAttribute = new CollectionAttribute();
            DataSet queryResult = new DataSet();
            try
            {
                // Because the join compares against stored names, a view's display_name has to
                // equal the lower-case, space-free, encoded form for attributes that were added
                // through AddAttribute.
                string query = "select portal_collection_attribute_master.attribute_id as attributeId,portal_collection_attribute_master.collectiontypeid as collectionType,portal_collection_attribute_master.attributename as attributeName from " + db.datadb + " portal_collection_attribute_master " + db.nolock + " inner join " + db.datadb + " portal_sys_views " + db.nolock + " on portal_collection_attribute_master.attributename=portal_sys_views.display_name where view_id='" + SqlText(viewid) + "'";
                result = db.GetDataSet(query, out queryResult);
                if (queryResult != null && queryResult.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow row in queryResult.Tables[0].Rows)
                    {
                        collectionAttribute.attributeId = row["attributeId"].ToString();
                        collectionAttribute.collectionTypeId = row["collectionType"].ToString();
                        collectionAttribute.attributeName = glbfunctions.decodexml((row["attributeName"].ToString()));
                    }
                }
                queryResult.Clear();
                queryResult.Dispose();
            }
            catch (Exception errObj)
            {
                errorlogger.logerror(errObj);
            }
            return result;
        }


        /// <summary>
        /// Lists the collections of types 3 and 4 in all tenants, with decoded names. GetAggregate
        /// offers them as the children an aggregate can hold.
        /// </summary>
        public List<CollectionTypeData> GetCollections()
        {
            List<CollectionTypeData> collectionView = new List<CollectionTypeData>();
            CollectionTypeData collectionObj = null;
            string query = string.Empty;
            DataSet queryResult = null;
            try
            {
                query = "select collection_id,collectionname,collectiontypeid from " + obj_db.datadb + "portal_collection_list " + obj_db.nolock + " where collectiontypeid in ('3','4')";
                obj_db.GetDataSet(query, out queryResult);

                if (queryResult != null && queryResult.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < queryResult.Tables[0].Rows.Count; i++)
                    {
                        collectionObj = new CollectionTypeData();
                        collectionObj.Id = queryResult.Tables[0].Rows[i]["collection_id"].ToString();
                        collectionObj.Name = glbfunctions.decodexml(queryResult.Tables[0].Rows[i]["collectionname"].ToString());
                        collectionObj.TypeId = queryResult.Tables[0].Rows[i]["collectiontypeid"].ToString();
                        collectionView.Add(collectionObj);
                    }
                }
            }
            catch (Exception errObj)
            {
                errorlogger.logerror(errObj, errObj.StackTrace);
            }
            finally
            {
                queryResult.Dispose();
                queryResult = null;
            }
            return collectionView;
        }

        /// <summary>
        /// Stores a file id as the collection's icon and returns the helper's Execute status. It
        /// returns -1 when an exception is thrown before Execute returns.
        /// </summary>
        public int AddCollectionIcon(string collectionID, string fileID)
        {
            int result = -1;
            string query = string.Empty;
            try
            {
                query = "Update " + obj_db.datadb + "portal_collection_list " + obj_db.rowlock + " set collection_icon_id='" + SqlText(fileID) + "' where collection_id='" + SqlText(collectionID) + "'";
                result = obj_db.Execute(query);
            }
            catch (Exception errObj)
            {
                errorlogger.logerror(errObj, "AddCollectionIconId : " + errObj.StackTrace);
            }
            return result;
        }


        /// <summary>
        /// Replaces a collection's entire user list in one transaction: it deletes every assignment
        /// and then inserts each selected user. A null or empty selection commits right after the
        /// delete, which leaves the collection with no users. Any failed insert rolls back the
        /// delete as well, so the previous assignments survive.
        /// </summary>
        public response<CollectionUsers> AddUserCollection(CollectionUsers collectionUsers)
        {
            string collectionId = string.Empty; string users = string.Empty; string CollectionName = string.Empty;
            string tenantId = string.Empty; string countQuery = string.Empty; string COlactuid = string.Empty; string userKid;
            string count = string.Empty; string updateRights = string.Empty; int colCountNumber = 0; int updateCountNumber = 0; int userAdded = 0; string removeUser = string.Empty;
            response<CollectionUsers> _response = new response<CollectionUsers>();
            string createdby = string.Empty;
            try
            {

                collectionId = collectionUsers.collectionId;
                // The collection id is concatenated without SqlText into the delete, count and
                // insert statements below, so it is checked against the 30-character rule first.
                if (!IsValidData(collectionId))
                {
                    _response.requeststatus = status.error;
                    _response.errormessage = "INVALID_COLLCTIONID";
                    return _response;
                }
                tenantId = obj_db.tenantid;
                obj_db.begintran();

                // Query to remove User
                removeUser = "delete from " + obj_db.datadb + "portal_collection_user where collection_id='" + collectionId + "'";
                // The delete has no tenant filter, so assignments for this collection in every
                // tenant are removed. The inserts that follow write only the helper's tenant.
                if (obj_db.Execute(removeUser) == 0)
                {
                    if (collectionUsers.selectUser == null || collectionUsers.selectUser.Count == 0)
                    {
                        obj_db.committran();
                        _response.requeststatus = status.success;
                        _response.errormessage = "USERS_UPDATE_SUCCESS";
                        return _response;
                    }

                    else
                    {
                        if (collectionUsers.selectUser != null && collectionUsers.selectUser.Count > 0)
                        {
                            for (int i = 0; i < collectionUsers.selectUser.Count; i++)
                            {
                                string selectUFquery = string.Empty;
                                try
                                {

                                    userKid = collectionUsers.selectUser[i].userId;
                                    createdby = obj_user.user_kid;
                                    // This count runs after the delete in the same transaction, so
                                    // it finds rows that earlier iterations of this loop inserted.
                                    // With a selection [A, B, A], A and B are inserted and the
                                    // second A counts 1 and is skipped.
                                    countQuery = "select count(user_kid) from " + obj_db.datadb + "portal_collection_user " + obj_db.nolock + " where collection_id='" + collectionId + "' and user_kid='" + SqlText(userKid) + "' and tenant_id='" + tenantId + "'";
                                    obj_db.GetSingleValue(countQuery, 0, ref count);
                                    if (count != null && count != "")
                                    {
                                        Int32.TryParse(count, out colCountNumber);
                                        // Already assigned users are counted without inserting again
                                        if (colCountNumber > 0)
                                        {
                                            // Skipped duplicates are still counted in userAdded.
                                            // In the [A, B, A] case userAdded reaches 3, which
                                            // equals the selection count, so the commit test below
                                            // passes.
                                            userAdded++;
                                            continue;
                                        }
                                    }
                                    // Insert Query
                                    selectUFquery = "insert into " + obj_db.datadb + "portal_collection_user " + obj_db.rowlock +
                                        " (collection_id,user_kid,tenant_id,createdby,createddate)" +
                                        " values ('" + collectionId + "','" + SqlText(userKid) + "','" + tenantId + "','" + createdby + "',CONVERT(VARCHAR(24),GETDATE(),121))";

                                    // The insert goes through db while the count uses obj_db. Both
                                    // are the same helper, so it runs inside the transaction begun
                                    // above.
                                    if (db.Execute(selectUFquery) == 0)
                                    {
                                        userAdded++;
                                    }
                                    else
                                    {
                                        // The first failed insert stops the loop. Rolling back
                                        // here also undoes the delete, leaving the old assignments
                                        // in place.
                                        obj_db.rollbacktran();
                                        _response.requeststatus = status.error;
                                        _response.errormessage = "USERS_ADD_UNSUCCESSFUL";
                                        errorlogger.logmessage("Error while adding user:" + userKid + " for collection :" + collectionId + " in AddUserCollection");
                                        return _response;
                                    }
                                }
                                catch (Exception errObj)
                                {
                                    errorlogger.logerror(errObj, errObj.StackTrace);
                                    _response.requeststatus = status.error;
                                    _response.errormessage = errObj.Message;
                                    return _response;
                                }

                            }
                            // The commit happens only when every selected entry was either
                            // inserted or found already inserted.
                            if (userAdded == collectionUsers.selectUser.Count)
                            {
                                obj_db.committran();
                                _response.requeststatus = status.success;
                                _response.errormessage = "USERS_ASSIGN_COMPLETED";
                                return _response;

                            }

                            obj_db.rollbacktran();
                            _response.requeststatus = status.error;
                            _response.errormessage = "USERS_ASSIGN_ERROR";
                            errorlogger.logmessage("Error in Assigning users for collection" + collectionId);
                            return _response;
                        }

                    }
                }
                else
                {
                    obj_db.rollbacktran();
                    _response.requeststatus = status.error;
                    _response.errormessage = "USERS_EDIT_ERROR";
                    errorlogger.logmessage("Error while Editing user for collection in AddUserCollection " + collectionId);
                    return _response;
                }

                return _response;
            }
            catch (Exception errObj)
            {
                obj_db.rollbacktran();

                errorlogger.logerror(errObj, errObj.StackTrace);
                _response.requeststatus = status.error;
                _response.errormessage = errObj.Message;
                return _response;
            }
        }

        /// <summary>
        /// Lists the users assigned to a collection in the helper's tenant, with their last names
        /// taken from portal_user. A null id gives an empty list. Assignments whose user has no
        /// portal_user row are dropped by the inner join.
        /// </summary>
        public List<CollectionUsersList> GetCollectionUsers(string collectionId)
        {
            string tenantId = string.Empty;
            string query = string.Empty;
            DataSet queryResult = null;
            CollectionUsersList collectionView = null;
            List<CollectionUsersList> List = new List<CollectionUsersList>();

            try
            {

                tenantId = obj_db.tenantid;

                if (collectionId != null)
                {
                    query = "select portal_collection_user.collection_id, portal_collection_user.user_kid,portal_user.user_lastname from " + obj_db.datadb + "portal_collection_user " + obj_db.nolock + " inner join " + obj_db.datadb + "portal_user " + obj_db.nolock + " on portal_collection_user.user_kid=portal_user.user_kid where portal_collection_user.collection_id='" + SqlText(collectionId) + "' and portal_collection_user.tenant_id='" + tenantId + "'";
                    obj_db.GetDataSet(query, out queryResult);
                    if (queryResult != null && queryResult.Tables[0].Rows.Count > 0)
                    {
                        for (int i = 0; i < queryResult.Tables[0].Rows.Count; i++)
                        {
                            collectionView = new CollectionUsersList();

                            collectionView.user_kid = queryResult.Tables[0].Rows[i]["user_kid"].ToString();
                            collectionView.user_lastname = queryResult.Tables[0].Rows[i]["user_lastname"].ToString();
                            collectionView.collectionId = queryResult.Tables[0].Rows[i]["collection_id"].ToString();
                            List.Add(collectionView);
                        }
                    }
                }
                return List;
            }
            catch (Exception errObj)
            {

                errorlogger.logerror(errObj, errObj.StackTrace);
            }
            finally
            {
                collectionView = null;
                List = null;
            }

            return List;
        }



        #region View the collection for selected users

        /// <summary>
        /// Lists the collections one user is assigned to in the helper's tenant. A null or empty
        /// user id gives an empty list. The user and tenant tests sit in the ON clause of an inner
        /// join, which filters the same way a WHERE clause would.
        /// </summary>
        public List<CollectionInfo> GetCollectionsByUser(string userkid)
        {
            string query = string.Empty;
            DataSet queryResult = null;
            CollectionInfo ListObj = null;
            List<CollectionInfo> List = new List<CollectionInfo>();
            try
            {
                if (userkid != "" && userkid != null)
                {
                    // The user id has its quotes doubled inline here rather than through SqlText.
                    // The tenant id comes from the helper and is not escaped.
                    query = "select portal_collection_list.collection_id,portal_collection_list.collectionname,portal_collection_list.attribute_id,portal_collection_list.collectiontypeid from " + obj_db.datadb + "portal_collection_list portal_collection_list " + obj_db.nolock + " inner join " + obj_db.datadb + "portal_collection_user portal_collection_user " + obj_db.nolock + " on portal_collection_user.user_kid = '" + userkid.Replace("'", "''") + "' and portal_collection_user.tenant_id = '" + obj_db.tenantid + "' and portal_collection_user.collection_id = portal_collection_list.collection_id";
                    obj_db.GetDataSet(query, out queryResult);
                    if (queryResult != null && queryResult.Tables[0].Rows.Count > 0)
                    {
                        for (int i = 0; i < queryResult.Tables[0].Rows.Count; i++)
                        {
                            ListObj = new CollectionInfo();
                            ListObj.collectionId = queryResult.Tables[0].Rows[i]["collection_id"].ToString();
                            ListObj.collectionName = glbfunctions.decodexml(queryResult.Tables[0].Rows[i]["collectionname"].ToString());
                            ListObj.collectionTypeId = queryResult.Tables[0].Rows[i]["collectiontypeid"].ToString();
                            ListObj.attributeId = queryResult.Tables[0].Rows[i]["attribute_id"].ToString();

                            List.Add(ListObj);
                        }
                    }

                }
                return List;
            }
            catch (Exception errObj)
            {
                errorlogger.logerror(errObj, errObj.StackTrace);
            }
            return List;
        }
        #endregion


        /// <summary>
        /// Assembles the data for the user-assignment screen: all tenants with users, the helper
        /// tenant's users, and the helper tenant's collections as id and decoded name. selectUser
        /// is filled with every user of the tenant, not with the users already assigned.
        /// </summary>
        public CollectionUsers GetUserCollection()
        {
            CollectionUsers collectionList = new CollectionUsers();
            string query = string.Empty;
            collectionList.tenants = new List<TenantDetail>();
            collectionList.collections = new List<CollectionTypeData>();
            collectionList.selectUser = new List<UserDetail>();
            DataSet queryResult = null;
            try
            {

                collectionList.tenants = GetTenantList();
                collectionList.selectUser = GetUsers();
                query = "select collection_id,collectionname from " + obj_db.datadb + "portal_collection_list " + obj_db.nolock + " where tenant_id='" + obj_db.tenantid + "'";
                obj_db.GetDataSet(query, out queryResult);
                if (queryResult != null && queryResult.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < queryResult.Tables[0].Rows.Count; i++)
                    {
                        CollectionTypeData collections = new CollectionTypeData();
                        collections.Name = glbfunctions.decodexml(queryResult.Tables[0].Rows[i]["collectionname"].ToString());
                        collections.Id = queryResult.Tables[0].Rows[i]["collection_id"].ToString();
                        collectionList.collections.Add(collections);
                    }
                }

            }
            catch (Exception errObj)
            {
                errorlogger.logerror(errObj, errObj.StackTrace);
            }
            return collectionList;
        }

        /// <summary>
        /// Pairs the candidate child collections (types 3 and 4, from GetCollections) with the
        /// collections that can act as aggregates (types 5, 2 and 8, from GetAggregateList).
        /// </summary>
        public AggregateCollection GetAggregate()
        {
            AggregateCollection collectionlist = new AggregateCollection();
            collectionlist.collectionList = new List<CollectionTypeData>();
            collectionlist.aggregateList = new List<CollectionTypeData>();

            try
            {
                collectionlist.collectionList = GetCollections();
                collectionlist.aggregateList = GetAggregateList();
            }
            catch (Exception errObj)
            {
                errorlogger.logerror(errObj, errObj.Message);
            }
            return (collectionlist);
        }

        /// <summary>
        /// Lists collections of types 5, 2 and 8 in all tenants. Unlike GetCollections, it returns
        /// the names as stored, without decodexml.
        /// </summary>
        public List<CollectionTypeData> GetAggregateList()
        {
            List<CollectionTypeData> collectionView = new List<CollectionTypeData>();
            CollectionTypeData collectionObj = null;
            string query = string.Empty;
            DataSet queryResult = null;
            try
            {
                query = "select collection_id,collectionname from " + obj_db.datadb + "portal_collection_list " + obj_db.nolock + " where collectiontypeid in ('5','2','8')";
                obj_db.GetDataSet(query, out queryResult);

                if (queryResult != null && queryResult.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < queryResult.Tables[0].Rows.Count; i++)
                    {
                        collectionObj = new CollectionTypeData();
                        collectionObj.Id = queryResult.Tables[0].Rows[i]["collection_id"].ToString();
                        collectionObj.Name = queryResult.Tables[0].Rows[i]["collectionname"].ToString();
                        collectionView.Add(collectionObj);
                    }
                }
            }
            catch (Exception errObj)
            {
                errorlogger.logerror(errObj, errObj.StackTrace);
            }
            finally
            {
                queryResult.Dispose();
                queryResult = null;
            }
            return collectionView;
        }

        /// <summary>
        /// Lists the children recorded for one aggregate, with their names. A child id with no row
        /// in portal_collection_list is dropped by the inner join, and names are returned as
        /// stored.
        /// </summary>
        public List<CollectionTypeData> AggregateCollections(string aggregateId)
        {
            List<CollectionTypeData> collectionView = new List<CollectionTypeData>();
            CollectionTypeData collectionObj = null;
            string query = string.Empty;
            DataSet queryResult = null;
            try
            {
                query = "select portal_collection_list.collectionname,childcollectionid from " + obj_db.datadb + "portal_collection_list_aggregate " + obj_db.nolock + " inner join " + obj_db.datadb + "portal_collection_list " + obj_db.nolock + " on portal_collection_list_aggregate.childcollectionid=portal_collection_list.collection_id where parentcollectionid='" + SqlText(aggregateId) + "'";
                obj_db.GetDataSet(query, out queryResult);

                if (queryResult != null && queryResult.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < queryResult.Tables[0].Rows.Count; i++)
                    {
                        collectionObj = new CollectionTypeData();
                        collectionObj.Id = queryResult.Tables[0].Rows[i]["childcollectionid"].ToString();
                        collectionObj.Name = queryResult.Tables[0].Rows[i]["collectionname"].ToString();
                        collectionView.Add(collectionObj);
                    }
                }
            }
            catch (Exception errObj)
            {
                errorlogger.logerror(errObj, errObj.StackTrace);
            }
            finally
            {
                queryResult.Dispose();
                queryResult = null;
            }
            return collectionView;
        }

        /// <summary>
        /// Replaces an aggregate's children using the same pattern as AddUserCollection. It deletes
        /// the parent's rows, inserts one row per listed child, and commits only when every insert
        /// returned 0. An empty list commits the delete alone, so the aggregate is left with no
        /// children. The messages here are plain sentences rather than codes.
        /// </summary>
        public response<AggregateCollection> AddAggregateCollection(AggregateCollection collections)
        {
            string aggcollectionid = string.Empty; string collectionid = string.Empty; string finduid = string.Empty; string findaggid = string.Empty; string query = string.Empty;
            int collectionadd = 0;
            string result = string.Empty;

            response<AggregateCollection> _response = new response<AggregateCollection>();
            AggregateCollection _aggregateResponse = new AggregateCollection();

            try
            {
                aggcollectionid = collections.aggregateCollectionId;
                obj_db.begintran();
                query = "delete from " + obj_db.datadb + "portal_collection_list_aggregate where parentcollectionid='" + SqlText(aggcollectionid) + "'";
                if (obj_db.Execute(query) == 0)
                {

                    // There is no duplicate check in this loop, so a child id listed twice is
                    // inserted twice.
                    if (collections.collectionList.Count > 0)
                    {
                        for (int i = 0; i < collections.collectionList.Count; i++)
                        {
                            try
                            {
                                collectionid = collections.collectionList[i].Id;
                                query = "insert into " + obj_db.datadb + "portal_collection_list_aggregate " + obj_db.rowlock + " (parentcollectionid,childcollectionid) values ('" + SqlText(aggcollectionid) + "','" + SqlText(collectionid) + "')";
                                if (db.Execute(query) == 0)
                                {
                                    collectionadd++;
                                }
                                else
                                {
                                    obj_db.rollbacktran();
                                    _response.requeststatus = status.error;
                                    _response.errormessage = "Error while adding Collection : " + collectionid + " for aggregate Collection : " + aggcollectionid;
                                    errorlogger.logmessage("Error while adding Collection : " + collectionid + " for aggregate Collection : " + aggcollectionid);

                                    return _response;
                                }
                            }
                            catch (Exception errObj)
                            {
                                errorlogger.logerror(errObj, errObj.StackTrace);
                                obj_db.rollbacktran();
                                _response.requeststatus = status.error;
                                _response.errormessage = "error while adding Collection :" + collectionid + " for  aggregate collection :" + aggcollectionid ?? "";
                                return _response;
                            }

                        }
                        // collectionadd counts successful inserts. Since any failure has already
                        // returned, it equals the list count whenever the loop finishes.
                        if (collectionadd == collections.collectionList.Count)
                        {
                            obj_db.committran();
                            _response.requeststatus = status.success;
                            _response.errormessage = "collections added successfully";
                            return _response;


                        }
                        obj_db.rollbacktran();
                        _response.requeststatus = status.error;
                        _response.errormessage = "Error in adding collection to aggregate";
                    }
                    else
                    {
                        obj_db.committran();
                        _response.requeststatus = status.success;
                        _response.errormessage = "collections added successfully";
                    }
                }
                else
                {
                    obj_db.rollbacktran();
                    _response.requeststatus = status.error;
                    _response.errormessage = "Error while Editing Aggregatecollection for :" + aggcollectionid;
                    errorlogger.logmessage("Error while Editing Aggregatecollection for : " + aggcollectionid);
                    return _response;
                }
                return _response;
            }
            catch (Exception errObj)
            {
                errorlogger.logerror(errObj, errObj.StackTrace);
                _response.requeststatus = status.error;
                _response.errormessage = "Error in adding collection to aggregate";
                return _response;
            }

        }

        /// <summary>
        /// Returns the helper tenant's views and collections as two id/name lists for the
        /// view-rights screen. Each list is filled only when its query returns 0 with rows.
        /// Reaching the end marks the response as success, even when both lists are empty.
        /// </summary>
        public response<Views> GetViews()
        {
            response<Views> _response = new response<Views>();
            Views _view = new Views();
            _view.collectionList = new List<CollectionTypeData>();
            _view.viewList = new List<CollectionTypeData>();
            string result = string.Empty;
            string query = string.Empty; string query1 = string.Empty; string result1 = string.Empty;
            DataSet queryResult = null;
            DataSet queryResult1 = null;
            try
            {
                // create multiple dataset object for 2 resultset
                query = "select view_id,view_name from " + obj_db.datadb + "portal_sys_views " + obj_db.nolock + " where tenant_id='" + obj_db.tenantid + "'";
                if (obj_db.GetDataSet(query, out queryResult) == 0 && queryResult != null && queryResult.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < queryResult.Tables[0].Rows.Count; i++)
                    {
                        CollectionTypeData viewobj = new CollectionTypeData();
                        viewobj.Id = queryResult.Tables[0].Rows[i]["view_id"].ToString();
                        viewobj.Name = queryResult.Tables[0].Rows[i]["view_name"].ToString();
                        _view.viewList.Add(viewobj);
                    }
                }
                query1 = "select collection_id,collectionname from " + obj_db.datadb + "portal_collection_list " + obj_db.nolock + " where tenant_id='" + obj_db.tenantid + "'";
                if (obj_db.GetDataSet(query1, out queryResult1) == 0 && queryResult1 != null && queryResult1.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < queryResult1.Tables[0].Rows.Count; i++)
                    {
                        CollectionTypeData viewobj = new CollectionTypeData();
                        viewobj.Id = queryResult1.Tables[0].Rows[i]["collection_id"].ToString();
                        viewobj.Name = queryResult1.Tables[0].Rows[i]["collectionname"].ToString();
                        _view.collectionList.Add(viewobj);
                    }
                }
                if (_view != null)
                {
                    _response.data = _view;
                    _response.requeststatus = status.success;
                }
                return _response;

            }
            catch (Exception errObj)
            {

                errorlogger.logerror(errObj, errObj.StackTrace);
                _response.data = _view;
                _response.requeststatus = status.success;
                return _response;
            }
        }

        /// <summary>
        /// Grants one view to one collection. data.collectionId is stored as user_group_id, held
        /// here in the variable userkid, together with a new instance id from getuniquenumber.
        /// Collections of type 5 or 2 get user_type "g", and every other type, including an empty
        /// result from a failed lookup, gets "u". For example, a type "4" collection is recorded as
        /// "u". When the insert returns non-zero, the response comes back with no status set.
        /// </summary>
        public response<Views> AddViewRights(Views data)
        {
            response<Views> _response = new response<Views>();
            Views _view = new Views();
            string queryString = string.Empty;
            string viewId = string.Empty;
            string userkid = string.Empty;
            string ug = string.Empty;
            string rightsid = string.Empty;
            string collectiontypeid = string.Empty;
            string query = string.Empty;
            try
            {
                rightsid = glbfunctions.getuniquenumber(obj_user.user_kid);
                viewId = data.viewId;
                userkid = data.collectionId;
                query = "select collectiontypeid from " + obj_db.datadb + "portal_collection_list " + obj_db.nolock + " where collection_id='" + SqlText(userkid) + "'";
                obj_db.GetSingleValue(query, 0, ref collectiontypeid);
                if (collectiontypeid == "5" || collectiontypeid == "2")
                {
                    ug = "g";
                }
                else { ug = "u"; }

                queryString = "insert into " + obj_db.datadb + "portal_sys_viewrights " + obj_db.rowlock + " (view_id,user_group_id,user_type,instance_id,tenant_id) values('" + SqlText(viewId) + "','" + SqlText(userkid) + "','" + ug + "','" + rightsid + "','" + obj_db.tenantid + "')";
                if (obj_db.Execute(queryString) == 0)
                {
                    _response.requeststatus = status.success;
                    _response.errormessage = "Rights successfully added for the view";
                    return _response;
                }
                return _response;
            }
            catch (Exception errObj)
            {
                errorlogger.logerror(errObj, errObj.StackTrace);
                _response.data = _view;
                _response.requeststatus = status.success;
                return _response;
            }
            finally
            {
                _response = null;
                _view = null;
            }
        }





        #region Get Attributes

        /// <summary>
        /// Lists each collection that has an attribute, in all tenants, labelled as "collectionname
        /// [attributename]". For example, collection "East" on the attribute "salesregion" becomes
        /// "East [salesregion]". Ordering by attribute id groups the options by attribute, and
        /// collections whose attribute id matches no attribute row are dropped by the inner join.
        /// </summary>
        public List<option> GetAttributes()
        {
            List<option> collectionAttributeView = new List<option>();
            option collectionObj = null;
            string query = string.Empty;
            DataSet queryResult = null;
            try
            {
                // The label is built from the stored values, so neither the collection name nor
                // the attribute name is xml-decoded.
                query = "select distinct portal_collection_list.attribute_id AS attribute_id,portal_collection_list.collection_id AS Collection_ID,(portal_collection_list.collectionname +' [' +portal_collection_attribute_master.attributename +']') As collections from " + obj_db.datadb + "portal_collection_list " + obj_db.nolock + " INNER JOIN " + obj_db.datadb + "portal_collection_attribute_master " + obj_db.nolock + " on portal_collection_attribute_master.attribute_id=portal_collection_list.attribute_id ORDER BY portal_collection_list.attribute_id asc";
                obj_db.GetDataSet(query, out queryResult);
                if (queryResult.Tables[0].Rows.Count > 0 && queryResult != null)
                {
                    for (int i = 0; i < queryResult.Tables[0].Rows.Count; i++)
                    {
                        collectionObj = new option();
                        collectionObj.id = queryResult.Tables[0].Rows[i]["Collection_ID"].ToString();
                        collectionObj.displayName = queryResult.Tables[0].Rows[i]["collections"].ToString();
                        collectionObj.attribute = queryResult.Tables[0].Rows[i]["attribute_id"].ToString();
                        collectionAttributeView.Add(collectionObj);
                    }
                }
            }
            catch (Exception errObj)
            {
                errorlogger.logerror(errObj, errObj.StackTrace);
            }
            finally
            {
                queryResult.Dispose();
                queryResult = null;
                collectionObj = null;
            }

            return collectionAttributeView;
        }


        #endregion


        #region GetTenantList and GetcollectionTypeMaster and applicationList and GetUsers

        /// <summary>
        /// Lists each tenant that has at least one portal_user row. It is the same set that
        /// GetCollectionAttributesMaster reads, but this query uses the helper's datadb prefix and
        /// nolock hints.
        /// </summary>
        public List<TenantDetail> GetTenantList()
        {
            List<TenantDetail> List = new List<TenantDetail>();
            TenantDetail tenantList = null;
            string query = string.Empty;
            DataSet queryResult = null;
            try
            {
                query = "select tenant_master.tenant_name,tenant_master.tenant_id from " + obj_db.datadb + "tenant_master " + obj_db.nolock + " where tenant_id in (select tenant_id from " + obj_db.datadb + "portal_user " + obj_db.nolock + " group by tenant_id) ";
                obj_db.GetDataSet(query, out queryResult);
                if (queryResult.Tables[0].Rows.Count > 0 && queryResult != null)
                {
                    for (int i = 0; i < queryResult.Tables[0].Rows.Count; i++)
                    {
                        tenantList = new TenantDetail();
                        tenantList.tenantId = queryResult.Tables[0].Rows[i]["tenant_id"].ToString();
                        tenantList.tenantName = queryResult.Tables[0].Rows[i]["tenant_name"].ToString();
                        List.Add(tenantList);
                    }
                }
            }
            catch (Exception errObj)
            {
                errorlogger.logerror(errObj, errObj.StackTrace);
            }
            finally
            {
                queryResult.Dispose();
                queryResult = null;
                tenantList = null;
            }

            return List;
        }

        /// <summary>
        /// Lists every collection type with its decoded name. Unlike GetCollectionAttributesMaster,
        /// it excludes no type ids.
        /// </summary>
        public List<CollectionTypeData> GetcollectionTypeMaster()
        {
            List<CollectionTypeData> collectionTypeList = new List<CollectionTypeData>();
            CollectionTypeData collectionObj = null;
            string query = string.Empty;
            DataSet queryResult = null;
            try
            {
                query = "select  Portal_Collection_Type.collectiontypename as collectionTypeName,portal_collection_type.collectiontypeid as collectionTypeId from " + obj_db.datadb + "portal_collection_type " + obj_db.nolock + "";
                obj_db.GetDataSet(query, out queryResult);

                if (queryResult.Tables[0].Rows.Count > 0 && queryResult != null)
                {
                    for (int i = 0; i < queryResult.Tables[0].Rows.Count; i++)
                    {
                        collectionObj = new CollectionTypeData();
                        collectionObj.Id = queryResult.Tables[0].Rows[i]["collectionTypeId"].ToString();
                        collectionObj.Name = glbfunctions.decodexml(queryResult.Tables[0].Rows[i]["collectionTypeName"].ToString());
                        collectionTypeList.Add(collectionObj);
                    }
                }
            }
            catch (Exception errObj)
            {
                errorlogger.logerror(errObj, errObj.StackTrace);
            }
            finally
            {
                queryResult.Dispose();
                queryResult = null;
                collectionObj = null;
            }

            return collectionTypeList;
        }

        /// <summary>
        /// Lists the applications that have a version mapped to the helper's tenant, sorted by
        /// name. The rows come from a join on versions, so an application with two mapped versions
        /// appears twice. version_id is selected but not read.
        /// </summary>
        public List<ApplicationDetail> GetApplicationList()
        {
            List<ApplicationDetail> List = new List<ApplicationDetail>();
            ApplicationDetail applist = null;
            string query = string.Empty;
            DataSet queryResult = null;
            try
            {
                query = "select appl_master.appl_id,appl_master.appl_name,appl_version.version_id from " + obj_db.datadb + "appl_master " + obj_db.nolock +
                    " inner join " + obj_db.datadb + "appl_version " + obj_db.nolock + " on appl_master.appl_id = appl_version.appl_id inner join " + obj_db.datadb + "appl_tenant_map " + obj_db.nolock + " on " +
                    " appl_version.version_id= appl_tenant_map.appl_versionid and appl_tenant_map.tenant_id='" + obj_db.tenantid + "' order by appl_master.appl_name";
                obj_db.GetDataSet(query, out queryResult);
                if (queryResult.Tables[0].Rows.Count > 0 && queryResult != null)
                {

                    for (int i = 0; i < queryResult.Tables[0].Rows.Count; i++)
                    {
                        applist = new ApplicationDetail();
                        applist.applicationId = queryResult.Tables[0].Rows[i]["appl_id"].ToString();
                        applist.applicationName = queryResult.Tables[0].Rows[i]["appl_name"].ToString();
                        List.Add(applist);
                    }
                }
            }
            catch (Exception errObj)
            {
                errorlogger.logerror(errObj, errObj.StackTrace);
            }
            finally
            {

                queryResult.Dispose();
                queryResult = null;
                applist = null;
            }

            return List;
        }

        /// <summary>
        /// Lists the users of the helper's tenant as user id and last name, which AddUserCollection
        /// later reads back through selectUser.
        /// </summary>
        public List<UserDetail> GetUsers()
        {
            List<UserDetail> userObjList = new List<UserDetail>();
            UserDetail listObj = null;
            string query = string.Empty;
            DataSet queryResult = null;
            try
            {

                query = "select user_lastname,user_kid from " + obj_db.datadb + "portal_user " + obj_db.nolock + " where tenant_id='" + obj_db.tenantid + "' ";
                obj_db.GetDataSet(query, out queryResult);
                if (queryResult.Tables[0].Rows.Count > 0 && queryResult != null)
                {

                    for (int i = 0; i < queryResult.Tables[0].Rows.Count; i++)
                    {
                        listObj = new UserDetail();
                        listObj.userId = queryResult.Tables[0].Rows[i]["user_kid"].ToString();
                        listObj.userName = queryResult.Tables[0].Rows[i]["user_lastname"].ToString();
                        userObjList.Add(listObj);
                    }
                }
            }
            catch (Exception errObj)
            {
                errorlogger.logerror(errObj, errObj.StackTrace);
            }
            finally
            {
                queryResult.Dispose();
                queryResult = null;
                listObj = null;
            }

            return userObjList;
        }











        #endregion




        #region "Private Function"
        /// <summary>
        /// Reports whether any collection in any tenant, other than the one with the given id,
        /// already uses the name. A failed count or an exception gives false, so a lookup error
        /// lets the caller go ahead.
        /// </summary>
        private bool IsCollectionExist(string collectionName, string collectionId)
        {
            bool result = false;
            string query = string.Empty;
            string count = string.Empty;
            int collectioncount = 0;
            try
            {
                collectionName = glbfunctions.encodexml(collectionName);
                // The not in list holds a single id. When callers pass "" for a new collection, no
                // row is excluded, unless a row's collection_id is itself empty.
                query = "select count(collectionName) from " + obj_db.datadb + "Portal_Collection_List where collectionname='" + SqlText(collectionName) + "' and collection_id not in('" + SqlText(collectionId) + "')";

                obj_db.GetSingleValue(query, 0, ref count);
                Int32.TryParse(count, out collectioncount);
                if (collectioncount > 0)
                {
                    result = true;
                }

            }
            catch (Exception errObj)
            {
                errorlogger.logerror(errObj, errObj.StackTrace);
            }
            return result;
        }



        /// <summary>
        /// Validate Collection Param
        /// </summary>
        /// <param name="Collection"></param>
        /// <param name="isValidParam"></param>
        /// <returns></returns>
        private response<CollectionInfo> ValidateCollectionParam(CollectionInfo Collection, out bool isValidParam)
        {
            // Starts from valid and switches to invalid at the first failing check. The checks run
            // in order: name, attribute id (waived for type 5), type id, and for type 5 the
            // operator. For example, name "East", attribute "", type "5" and operator "=" passes.
            // A null type id with an empty attribute id throws at the first Trim, as does a null
            // operator on a type 5 request. The catch then marks the request invalid and returns
            // the exception text.
            isValidParam = true;
            response<CollectionInfo> _response = new response<CollectionInfo>();
            try
            {

                if (Collection.collectionName == null || Collection.collectionName.Trim() == "")
                {
                    isValidParam = false;
                    _response.data = null;
                    _response.requeststatus = status.error;
                    _response.errormessage = " Collection Name Empty";
                    return _response;

                }
                if (Collection.attributeId == null || Collection.attributeId.Trim() == "")
                {
                    if (Collection.collectionTypeId.Trim() != "5")
                    {
                        isValidParam = false;
                        _response.data = null;
                        _response.requeststatus = status.error;
                        _response.errormessage = " Collection AttributeId Invalid";
                        return _response;
                    }


                }
                if (Collection.collectionTypeId == null || Collection.collectionTypeId.Trim() == "")
                {
                    isValidParam = false;
                    _response.data = null;
                    _response.requeststatus = status.error;
                    _response.errormessage = "CollectionTypeId Invalid";
                    return _response;

                }
                if (Collection.collectionTypeId.Trim() == "5")
                {
                    if (Collection.conditionoperator.Trim() == "" || Collection.conditionoperator.Trim() == null)
                    {
                        isValidParam = false;
                        _response.data = null;
                        _response.requeststatus = status.error;
                        _response.errormessage = "Operator Empty";
                        return _response;
                    }

                }
            }

            catch (Exception errObj)
            {
                errorlogger.logerror(errObj, errObj.StackTrace);
                isValidParam = false;
                _response.requeststatus = status.error;
                _response.errormessage = errObj.Message;
            }
            return _response;
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a SQL string literal
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string SqlText(string value)
        {
            // For example, O'Neil becomes O''Neil. Null stays null, and C# string concatenation
            // treats null as empty, so a null value ends up as '' in the SQL text.
            return value == null ? null : value.Replace("'", "''");
        }





        #region CollectionValidation

        /// <summary>
        /// Checks that an id is 30 alphanumeric characters
        /// </summary>
        /// <param name="str_data"></param>
        /// <returns></returns>
        public bool IsValidData(string str_data)
        {

            // The length test uses the untrimmed string, so an id padded with spaces is longer
            // than 30 and fails. For example, 30 letters and digits pass, 29 fail, and 30
            // characters containing a hyphen fail the pattern.
            bool result = false;
            if (str_data == null || str_data.Trim() == "") { result = false; return result; }
            if (str_data.Trim() != "" && str_data.Trim() != null)
            {
                if (str_data.Length == 30)
                {
                    if (System.Text.RegularExpressions.Regex.IsMatch(str_data, "^[a-zA-Z0-9]+$"))
                    {
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                }
                else
                {
                    result = false;
                }
            }
            return result;

        }


        #endregion


        /// <summary>
        /// Create Default Collection
        /// </summary>
        /// <param name="attributeName"></param>
        /// <param name="collectionAttributeId"></param>
        /// <param name="collectionTypeId"></param>
        /// <returns></returns>
        public int CreateDefaultCollection(string attributeName, string collectionAttributeId, string collectionTypeId)
        {
            // Inserts two collections for an attribute: "My <name>" with type 6 and "All <name>"
            // with type 7. Both go into the helper's tenant, active, with application "ALL". Only
            // the status of the second insert is returned. AddAttribute calls this with the stored
            // name, so "Sales Region" produces "My salesregion" and "All salesregion" inside
            // AddCollectionAttribute's transaction.
            int result = -1;
            string query = string.Empty;
            string collectionName = string.Empty;
            string userKid = string.Empty;
            string collectionId = string.Empty;
            string collectionType = string.Empty;
            string country = string.Empty;
            try
            {
                string[] arrays = { "My", "All" };
                for (int ArrayCount = 0; ArrayCount < arrays.Length; ArrayCount++)
                {
                    string myCollectionType = string.Empty;
                    collectionName = arrays[ArrayCount] + " " + attributeName;
                    // Each pass asks getuniquenumber for a fresh id from the user's kid, so the
                    // two collections get separate ids.
                    collectionId = glbfunctions.getuniquenumber(loggedinuser.user_kid);
                    if (arrays[ArrayCount] == "My")
                    {
                        myCollectionType = "6";
                    }
                    else if (arrays[ArrayCount] == "All")
                    {
                        myCollectionType = "7";
                    }
                    userKid = loggedinuser.user_kid;
                    // The attribute id and user kid are written without SqlText, and the name has
                    // its quotes doubled inline. created_by is filled, but lastmodified columns
                    // are not set here.
                    query = "insert into " + obj_db.datadb + "Portal_Collection_List " + obj_db.rowlock + " (collection_id,tenant_id,collectiontypeid,attribute_id,collectionname,created_by,Created_date,active,application_id) values ('" +
                        collectionId + "','" + obj_db.tenantid + "','" + myCollectionType + "','" + collectionAttributeId + "','" + collectionName.Replace("'", "''") + "','" + userKid + "',CONVERT(VARCHAR(24),GETDATE(),121),'1','ALL')";
                    result = db.Execute(query);
                }
            }
            catch (Exception errObj)
            {
                errorlogger.logerror(errObj, errObj.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// An attribute's name as AddAttribute stores it (xml-encoded, lower case, without spaces); the duplicate check
        /// of an added attribute compares this.
        /// </summary>
        private static string StoredAttributeName(string attributeName)
        {
            // For example, "Sales Region" becomes "salesregion". Tabs and line breaks are removed
            // along with spaces, and lower-casing runs after xml encoding.
            return System.Text.RegularExpressions.Regex.Replace(glbfunctions.encodexml(attributeName), @"\s+", "").ToLower();
        }

        /// <summary>
        /// Method to AddAttribute
        /// </summary>
        /// <param name="collectionAttributeName"></param>
        /// <param name="collectionTypeId"></param>
        /// <param name="isSystemAttribute"></param>
        /// <param name="collectionAttributeId"></param>
        /// <returns></returns>
        private int AddAttribute(string collectionAttributeName, string collectionTypeId, bool isSystemAttribute, string tenantId, string displayName, out string collectionAttributeId)
        {
            // Inserts one attribute row under a fresh id, using the stored name form. Tenant "0"
            // and any casing of "all" are normalised to "ALL". For a system attribute, result is
            // then replaced by CreateDefaultCollection's status, so for type 4 a return of 0
            // reflects the second default insert and not the attribute insert. A thrown exception
            // returns -1 with whatever id had been generated.
            int result = -1;
            string sqlQuery = string.Empty;
            collectionAttributeId = string.Empty;
            string userKid = string.Empty;
            try
            {
                userKid = obj_user.user_kid;
                collectionAttributeName = StoredAttributeName(collectionAttributeName);
                collectionAttributeId = glbfunctions.getuniquenumber(obj_user.user_kid, obj_db);
                if (tenantId == "0" || tenantId.ToLower() == "all")
                    tenantId = "ALL";
                // The stored name contains no spaces and is already encoded, so doubling its
                // quotes is the only escaping it needs. created_date comes from getDate() on the
                // server.
                sqlQuery = "insert into " + obj_db.datadb + "Portal_Collection_Attribute_master " + obj_db.rowlock + " (attribute_id,attributename,collectiontypeid,tenant_id,created_by,created_date,displayname) values ('" +
                    collectionAttributeId + "','" + collectionAttributeName.Replace("'", "''") + "','" + SqlText(collectionTypeId) + "','" + SqlText(tenantId) + "','" + userKid + "',getDate(),'" + SqlText(displayName) + "')";
                
                result = db.Execute(sqlQuery);

                // System attributes get their default collections
                if (isSystemAttribute == true)
                    result = CreateDefaultCollection(collectionAttributeName, collectionAttributeId, collectionTypeId);


            }
            catch (Exception errObj)
            {
                errorlogger.logerror(errObj, errObj.StackTrace);
            }
            return result;


        }

        /// <summary>
        /// Method to AddCollection
        /// </summary>
        /// <param name="collectionName"></param>
        /// <param name="collectionTypeId"></param>
        /// <param name="collectionAttributeId"></param>
        /// <param name="description"></param>
        /// <param name="collectionId"></param>
        /// <returns></returns>
        public int AddCollection(string collectionName, string collectionTypeId, string collectionAttributeId, string applicationId, string description, string active_Inactive, string conditionalOperator, out string collectionId)
        {
            // Inserts one collection row under a new id in the helper's tenant and returns
            // Execute's status, or -1 if something throws. The name is stored exactly as passed
            // apart from doubled quotes, so callers pass the xml-encoded form, as
            // AddCollectionList does. lastmodifiedby is written as an empty string, Created_date
            // comes from GETDATE(), and lastmodified_date is the style-121 text.
            int result = -1;
            string sqlQuery = string.Empty;
            collectionId = string.Empty;
            string tenantId = string.Empty; string userKid = string.Empty; string lastModifiedby = string.Empty;
            try
            {
                userKid = obj_user.user_kid;
                collectionId = glbfunctions.getuniquenumber(obj_user.user_kid, this.obj_db);
                tenantId = obj_db.tenantid;

                sqlQuery = "insert into " + obj_db.datadb + "Portal_Collection_List " + obj_db.rowlock + " (collection_id,tenant_id,collectiontypeid,attribute_id,collectionname,description,created_by,Created_date,lastmodifiedby,lastmodified_date,application_id,active,operator) values ('" +
                    collectionId + "','" + tenantId + "','" + SqlText(collectionTypeId) + "','" + SqlText(collectionAttributeId) + "','" + collectionName.Replace("'", "''") + "','" + SqlText(description) + "','" + userKid + "',GETDATE(),'" + lastModifiedby + "',CONVERT(VARCHAR(24),GETDATE(),121),'" + SqlText(applicationId) + "','" + SqlText(active_Inactive) + "','" + SqlText(conditionalOperator) + "')";
                
                result = db.Execute(sqlQuery);
            }
            catch (Exception errObj)
            {
                errorlogger.logerror(errObj, errObj.StackTrace);
            }
            return result;


        }


        /// <summary>
        /// Reads the type stored on an attribute and returns GetSingleValue's status.
        /// collectionTypeId starts as "", so an exception leaves it empty alongside the -1 result.
        /// </summary>
        private int GetCollectionTypeId(string collectionAttributeId, out string collectionTypeId)
        {
            int result = -1;
            collectionTypeId = "";
            string query = string.Empty;
            try
            {
                query = "select collectiontypeid from " + obj_db.datadb + "portal_collection_attribute_master " + obj_db.nolock + " where attribute_id='" + SqlText(collectionAttributeId) + "' ";
                result = obj_db.GetSingleValue(query, 0, ref collectionTypeId);
            }
            catch (Exception errObj)
            {
                errorlogger.logerror(errObj, "GetCollectionTypeId : " + errObj.StackTrace);
            }
            return result;
        }

        #region Collection List

        /// <summary>
        /// Method used to get the collection attributes for a module type
        /// </summary>
        /// <returns></returns>
        /// 

        public List<CollectionAttribute> GetAttributes(int moduleType)
        {
            // Lists the attributes of the helper's tenant plus shared "ALL" ones, always leaving
            // out type 1. A moduleType of 2 keeps system attributes (type 4), and any other value
            // leaves them out as well. Names and display names are decoded as in
            // GetcollectionAttributes.
            List<CollectionAttribute> collectionAttributeView = new List<CollectionAttribute>();
            CollectionAttribute collectionObj = null;
            string query = string.Empty;
            DataSet queryResult = null;
            try
            {
                if (moduleType == 2)
                {
                    query = "select attribute_id,attributename,collectiontypeid,displayname from " + obj_db.datadb + "portal_collection_attribute_master " + obj_db.nolock + " where tenant_id in ('" + this.obj_db.tenantid + "','ALL') and collectiontypeid != 1";
                }
                else
                {
                    query = "select attribute_id,attributename,collectiontypeid,displayname from " + obj_db.datadb + "portal_collection_attribute_master " + obj_db.nolock + " where tenant_id in ('" + this.obj_db.tenantid + "','ALL') and collectiontypeid !=4 and collectiontypeid != 1";
                }
                obj_db.GetDataSet(query, out queryResult);
                if (queryResult.Tables[0].Rows.Count > 0 && queryResult != null)
                {
                    for (int i = 0; i < queryResult.Tables[0].Rows.Count; i++)
                    {
                        collectionObj = new CollectionAttribute();
                        collectionObj.attributeId = queryResult.Tables[0].Rows[i]["attribute_id"].ToString();
                        collectionObj.attributeName = glbfunctions.decodexml(queryResult.Tables[0].Rows[i]["attributename"].ToString());
                        collectionObj.attributeDisplayName = glbfunctions.decodexml(queryResult.Tables[0].Rows[i]["displayname"].ToString());
                        collectionObj.collectionTypeId = queryResult.Tables[0].Rows[i]["collectiontypeid"].ToString();
                        collectionAttributeView.Add(collectionObj);
                    }
                }
            }
            catch (Exception errObj)
            {
                errorlogger.logerror(errObj, errObj.StackTrace);
            }
            finally
            {
                queryResult.Dispose();
                queryResult = null;
                collectionObj = null;
            }
            return collectionAttributeView;
        }

        #endregion

        /// <summary>
        /// Does nothing beyond setting IsDisposed when called with true, and no field is released.
        /// The call from the finalizer passes false and so changes nothing.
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


        public virtual void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose the runtime is told to skip the finalizer, which would
            // otherwise call Dispose(false).
            GC.SuppressFinalize(this);
        }

        ~Collection()
        {
            Dispose(false);
        }

        /// <summary>
        /// Read only by Dispose(bool), so it prevents that method from setting the flag a second
        /// time and has no effect on the data methods.
        /// </summary>
        private bool IsDisposed;
        #endregion

    }
}
