/*
 * Reads and caches the application settings for the logged-in user's tenant from the database,
 * using SQL text built from the db object's prefixes and the user's ids. The applicationsetting
 * class keeps one loaded row set; load or loadbyapplicationid fills it, and the id properties then
 * read columns from its first row. GetAllRepository, GetAllSearch, GetBoxForSearch and
 * GetBookmarkCount build on those ids, so one of the two load methods must run first.
 * GetAllApplications lists the applications the user can open and calls loadbyapplicationid once
 * per application, so it overwrites the cached row set as it goes. ApplicationContent shares the
 * same db, user and dispose plumbing but has no queries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Fendetec.Util;
using Fendetec.Security;
using Fendetec.Version5.Security;
using Fendetec.Version5.ApplicationContent;


namespace Fendetec.Version5.Application
{
    public class applicationsetting : IDisposable
    {
        /// <summary>
        /// Supplies the data and config database prefixes, the NOLOCK hint text, the tenant id and
        /// the query and logging calls used by every method here; it must be set before any query
        /// runs.
        /// </summary>
        private karomidb obj_db;
        /// <summary>
        /// Supplies tenantid, user_kid and kusertype, which scope most queries, so it must be set
        /// before any query runs.
        /// </summary>
        private Fendetec.Security.user obj_user;
        /// <summary>
        /// Result of the last load or loadbyapplicationid call; every column property reads only
        /// its first row.
        /// </summary>
        private DataSet obj_dataset;
        /// <summary>
        /// Set only by Dispose(true), so a later Dispose call does nothing.
        /// </summary>
        private bool IsDisposed = false;

        public applicationsetting()
        {

        }

        #region public properties
        public karomidb db
        {
            get { return obj_db; }
            set { obj_db = value; }
        }
        public Fendetec.Security.user loggedinuser
        {
            get { return obj_user; }
            set { obj_user = value; }
        }
        #endregion

        #region Private properties

        /// <summary>
        /// Column order here fixes the indexes used by the properties below: 0 version, 1
        /// repository, 2 box, 3 search, 4 tenant, 5 folder. Reordering or inserting a column shifts
        /// every one of them.
        /// </summary>
        private string selectedcolumns
        {
            get
            {
                string sqlSelect = string.Empty;
                sqlSelect = "appl_primary_repository.appl_version_id" + "," + "appl_primary_repository.repository_id" + "," + "appl_primary_repository.box_id" + "," + "appl_primary_repository.search_id" + "," + "appl_primary_repository.tenant_id" + "," + "appl_primary_repository.folder_id" + " ";
                return sqlSelect;
            }
        }
        /// <summary>
        /// False until a load method has filled obj_dataset with at least one row. It assumes the
        /// set has a first table, which each call to GetDataSet here is expected to supply.
        /// </summary>
        public bool ifexists
        {
            get
            {
                if (obj_dataset != null && obj_dataset.Tables[0].Rows.Count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Returns null when nothing is loaded, otherwise the text of column 0 of the first row; a
        /// database NULL becomes an empty string through ToString.
        /// </summary>
        public string applVersionId
        {
            get
            {
                if (ifexists)
                {
                    return obj_dataset.Tables[0].Rows[0][0].ToString();
                }
                else
                {
                    return null;
                }
            }
        }
        public string primaryRepositoryId
        {
            get
            {
                if (ifexists)
                {
                    return obj_dataset.Tables[0].Rows[0][1].ToString();
                }
                else
                {
                    return null;
                }
            }
        }
        public string primaryBoxId
        {
            get
            {
                if (ifexists)
                {
                    return obj_dataset.Tables[0].Rows[0][2].ToString();
                }
                else
                {
                    return null;
                }
            }
        }
        public string primarySearchId
        {
            get
            {
                if (ifexists)
                {
                    return obj_dataset.Tables[0].Rows[0][3].ToString();
                }
                else
                {
                    return null;
                }
            }
        }
        public string tenantId
        {
            get
            {
                if (ifexists)
                {
                    return obj_dataset.Tables[0].Rows[0][4].ToString();
                }
                else
                {
                    return null;
                }
            }
        }
        public string primaryFolderId
        {
            get
            {
                if (ifexists)
                {
                    return obj_dataset.Tables[0].Rows[0][5].ToString();
                }
                else
                {
                    return null;
                }
            }
        }


        /// <summary>
        /// Runs a query on every read, using the box id from the loaded row; with nothing loaded
        /// the box id is null and is joined in as an empty string. Errors are logged and an empty
        /// string is returned.
        /// </summary>
        public string primaryContentTypeId
        {
            get
            {
                string sqlQuery = string.Empty;
                string s_ContentTypeId = string.Empty;
                try
                {
                    sqlQuery = "select content_typeid" + " from " + obj_db.datadb + " kb_ref_contenttype " + obj_db.nolock + " where object_id='" + primaryBoxId + "' ";
                    obj_db.GetSingleValue(sqlQuery, 0, ref s_ContentTypeId);
                }
                catch (Exception Ex)
                {
                    obj_db.logerror(Ex, "Fendetec.Version5.Application.primaryContentTypeId", sqlQuery);
                }
                return s_ContentTypeId;
            }
        }

        /// <summary>
        /// Costs two database round trips per read, because building its where clause reads
        /// primaryContentTypeId, which runs its own query first.
        /// </summary>
        public string primaryContentFormVersionId
        {
            get
            {
                string sqlQuery = string.Empty;
                string s_formVersionId = string.Empty;
                try
                {

                    sqlQuery = "select item_id" + " from " + obj_db.datadb + " kb_contenttype_items " + obj_db.nolock + " where content_typeid='" + primaryContentTypeId + "' ";
                    obj_db.GetSingleValue(sqlQuery, 0, ref s_formVersionId);
                }
                catch (Exception Ex)
                {
                    obj_db.logerror(Ex, "Fendetec.Version5.Application.formVersionIdQuery", sqlQuery);
                }
                return s_formVersionId;
            }

        }

        /// <summary>
        /// Doubles each single quote so the value stays inside its quoted SQL literal, for example
        /// O'Neil becomes O''Neil. Null is passed through, and joining null into a string adds
        /// nothing.
        /// </summary>
        private static string EscapeSql(string value)
        {
            if (value == null)
            {
                return null;
            }
            return value.Replace("'", "''");
        }

        #endregion

        #region public functions

        /// <summary>
        /// Loads the row for one application version, limited to the logged-in user's tenant.
        /// Returns the code from GetDataSet; an exception is logged and gives -1, and with no
        /// matching row the id properties return null.
        /// </summary>
        public int load(string applVersionId)
        {
            string sqlQuery = string.Empty;
            int ires = -1;
            try
            {
                sqlQuery = "Select " + this.selectedcolumns + " from " + obj_db.datadb + " appl_primary_repository " + obj_db.nolock + " where appl_primary_repository.appl_version_id='" + EscapeSql(applVersionId) + "' and appl_primary_repository.tenant_id='" + obj_user.tenantid + "'";
                ires = obj_db.GetDataSet(sqlQuery, out obj_dataset);
                if (ires != 0)
                {
                    return ires;
                }

            }
            catch (Exception Ex)
            {
                obj_db.logerror(Ex, "Fendetec.Version5.Application.load", sqlQuery);
                ires = -1;
            }
            return ires;
        }

        /// <summary>
        /// Finds the version rows through appl_version by application id. If several versions of
        /// one application have a primary repository row, several rows come back and the properties
        /// use only the first.
        /// </summary>
        public int loadbyapplicationid(string applId)
        {
            string sqlQuery = string.Empty;
            int ires = -1;
            try
            {
                sqlQuery = "Select " + this.selectedcolumns + " from " + obj_db.datadb + " appl_primary_repository " + obj_db.nolock + " inner join " + obj_db.datadb + " appl_version " + obj_db.nolock + " on appl_version.appl_id='" + EscapeSql(applId) + "' and  appl_primary_repository.appl_version_id=appl_version.version_id  and appl_primary_repository.tenant_id='" + obj_user.tenantid + "'";
                ires = obj_db.GetDataSet(sqlQuery, out obj_dataset);
                if (ires != 0)
                {
                    return ires;
                }
            }
            catch (Exception Ex)
            {
                obj_db.logerror(Ex, "Fendetec.Version5.Application.load", sqlQuery);
                ires = -1;
            }
            return ires;
        }

        /// <summary>
        /// Uses applVersionId and tenantId from the loaded row, not from the user, so load or
        /// loadbyapplicationid must run first. Returns the link_data values whose object_type
        /// matches the literal in the query.
        /// </summary>
        public int GetAllRepository(out DataSet repositoryList)
        {


            string sqlQuery = string.Empty;
            int ires = -1;
            repositoryList = null;

            try
            {
                sqlQuery = "select link_data from " + obj_db.datadb + " appl_primary_repository " + obj_db.nolock + " inner join " + obj_db.datadb + "  appl_link_data " + obj_db.nolock + " on appl_link_data.version_id=appl_primary_repository.appl_version_id and version_id='" + this.applVersionId + "' and object_type='2001'  and appl_primary_repository.tenant_id='" + tenantId + "' ";
                ires = obj_db.GetDataSet(sqlQuery, out repositoryList);
                if (ires != 0)
                {
                    return ires;
                }



            }
            catch (Exception Ex)
            {
                obj_db.logerror(Ex, "Fendetec.Version5.Application.GetAllRepository", sqlQuery);
                ires = -1;
            }


            return ires;

        }

        /// <summary>
        /// Same join and preconditions as GetAllRepository; only the object_type literal in the
        /// query differs.
        /// </summary>
        public int GetAllSearch(out DataSet searchList)
        {
            string sqlQuery = string.Empty;
            int ires = -1;
            searchList = null;

            try
            {


                sqlQuery = "select link_data from " + obj_db.datadb + " appl_primary_repository " + obj_db.nolock + " inner join " + obj_db.datadb + "  appl_link_data " + obj_db.nolock + " on appl_link_data.version_id=appl_primary_repository.appl_version_id and version_id='" + this.applVersionId + "' and object_type='2104'  and appl_primary_repository.tenant_id='" + tenantId + "' ";
                ires = obj_db.GetDataSet(sqlQuery, out searchList);
                if (ires != 0)
                {
                    return ires;
                }



            }
            catch (Exception Ex)
            {
                obj_db.logerror(Ex, "Fendetec.Version5.Application.GetAllSearch", sqlQuery);
                ires = -1;
            }


            return ires;

        }

        /// <summary>
        /// Joins the search links of the loaded version to their search master rows and then to
        /// every box whose repository is the search's objectid. The box tenant comes from the user,
        /// while the version id comes from the loaded row.
        /// </summary>
        public int GetBoxForSearch(string searchId, out DataSet boxList)
        {
            string sqlQuery = string.Empty;
            int ires = -1;
            boxList = null;

            try
            {


                // Only searchId comes from the caller and is escaped; the other values are read
                // from the loaded row and the user.
                sqlQuery = "select kb_box.* from " + obj_db.datadb + " appl_link_data " + obj_db.nolock + " inner join portal_sys_search_master " + obj_db.nolock + " on appl_link_data.link_data=portal_sys_search_master.search_id and link_data='" + EscapeSql(searchId) + "' and object_type='2104'  inner join " + obj_db.datadb + "kb_box " + obj_db.nolock + " on portal_sys_search_master.objectid=kb_box.repository_id and appl_link_data.version_id='" + this.applVersionId + "' and kb_box.tenant_id='" + obj_user.tenantid + "'";
                ires = obj_db.GetDataSet(sqlQuery, out boxList);
                if (ires != 0)
                {
                    return ires;
                }



            }
            catch (Exception Ex)
            {
                obj_db.logerror(Ex, "Fendetec.Version5.Application.GetAllSearch", sqlQuery);
                ires = -1;
            }


            return ires;

        }

        /// <summary>
        /// Counts the favourites the user added in the loaded primary box whose file has binflag
        /// '0'. The nested selects only feed the outer count(*). On an exception the count stays
        /// empty and -1 is returned.
        /// </summary>
        public int GetBookmarkCount(out string bookmarkCount)
        {
            int ires = -1;
            string sqlQuery = string.Empty;
            bookmarkCount = string.Empty;

            try
            {


                // The box filter sits in the kb_box join; it still limits the favourites, because
                // kb_favourite.boxid must equal both the primary box id and kb_box.box_id.
                sqlQuery = "select count(*) from (select object_id,type,title,vpath,addeddate,box_id" +
                    " from (select kb_favourite.objectid as 'object_id',kb_favourite.objecttype as 'type'," +
                    "kb_file.title,kb_file.vpath,kb_favourite.added_date as addeddate,kb_favourite.boxid as 'box_id',kb_box.repository_id " +
                    "from " + obj_db.datadb + "kb_favourite kb_favourite " + obj_db.nolock + " inner join " +
                    "" + obj_db.datadb + "kb_file kb_file " + obj_db.nolock + " on kb_file.fileid=kb_favourite.objectid inner join " +
                    "" + obj_db.datadb + "kb_box kb_box " + obj_db.nolock + "  on kb_favourite.boxid='" + this.primaryBoxId + "'and kb_favourite.boxid=kb_box.box_id " +
                    "where kb_favourite.addedby='" + this.loggedinuser.user_kid + "' and kb_file.binflag='0') as a " +
                    " ) as b";

                ires = obj_db.GetSingleValue(sqlQuery, 0, ref bookmarkCount);



            }
            catch (Exception Ex)
            {
                Fendetec.Util.errorlogger.logerror(Ex);
            }
            return ires;

        }


        /// <summary>
        /// Gives back column 0 of the result through defaultApplId and returns the code from
        /// GetSingleValue; errors are logged and leave -1 with an empty id.
        /// </summary>
        public int GetDefaultApplication(out string defaultApplId)
        {
            int ires = -1;
            string sqlQuery = string.Empty;
            defaultApplId = string.Empty;

            try
            {


                sqlQuery = "select appl_id from " + obj_db.datadb + "appl_master " + obj_db.nolock + " where default_flag=0";
                ires = obj_db.GetSingleValue(sqlQuery, 0, ref defaultApplId);

            }
            catch (Exception Ex)
            {
                Fendetec.Util.errorlogger.logerror(Ex, "GetDefaultApplication : " + Ex.Message);
            }

            return ires;

        }

        /// <returns>Returns all the applications that is available for logged in user</returns>
        public List<applicationUsers> GetAllApplications()
        {
            string sqlQuery = string.Empty;
            DataSet data = null;
            applicationUsers obj_applicationusers = null;
            List<applicationUsers> l_applicationusers = new List<applicationUsers>();
            SecurityConfig obj_securityConfig = new SecurityConfig();
            int i_const_extnd = 0;
            try
            {
                // When kusertype is 1, the query lists every application the tenant owns or has
                // mapped through appl_tenant_map, at its current version, with fixed permission
                // values '1' and '7'. Any other user type goes through the security tables.
                if (this.loggedinuser.kusertype == 1)
                {

                    sqlQuery = "select distinct appl_master.appl_id,disp_name,'1' as Primary_perm,'7' as Ext_perm from " + obj_db.configdb + "appl_master appl_master " + obj_db.nolock + "  inner join " + obj_db.configdb + "appl_version appl_version " + obj_db.nolock + " on (appl_master.tenant_id='" + obj_db.tenantid + "' or appl_version.version_id in (select appl_versionid from " + obj_db.configdb + "appl_tenant_map appl_tenant_map " + obj_db.nolock + " where appl_tenant_map.tenant_id='" + obj_db.tenantid + "')) and appl_version.appl_id=appl_master.appl_id and appl_version.version_no=appl_master.version_no order by disp_name";
                }
                else
                {
                    // The inner union takes grants made to the user directly (Entity_type 'u') and
                    // grants made to collections (Entity_type 'c'); a collection grant counts only
                    // when count(*) reaches no_of_col. The OUTER APPLY splits each Ext_perm into
                    // its bits 2^0 to 2^8, and sum(distinct p) joins them. For example, rows with
                    // 5 and 6 give bits 1, 4 and 2, 4, so the sum is 1+2+4 = 7.
                    sqlQuery = "select appl_id,disp_name,object_id,max(primary_perm) as Primary_perm,sum(distinct p) as Ext_perm from (select appl_security.security_id,appl_master.appl_id,appl_master.disp_name,appl_security.object_id,Primary_perm, Ext_perm,Entity_id from  " + obj_db.datadb + "appl_security " + obj_db.nolock + " inner join " + obj_db.datadb + "appl_security_list " + obj_db.nolock + " on appl_security.Security_id = appl_security_list.Security_id inner join " + obj_db.datadb + "appl_master " + obj_db.nolock + " on appl_master.appl_id = appl_security.object_id inner join " + obj_db.datadb + "appl_version " + obj_db.nolock + " on appl_version.appl_id = appl_security.object_id inner join " + obj_db.datadb + "appl_tenant_map " + obj_db.nolock + " on appl_tenant_map.appl_versionid = appl_version.version_id  and appl_tenant_map.tenant_id = appl_security.tenant_id and appl_security.object_type = '21' and appl_security.Entity_type = 'u' and appl_security.tenant_id = '" + obj_db.tenantid + "' and appl_security_list.Entity_id = '" + this.loggedinuser.user_kid + "' union  select appl_security.security_id,appl_master.appl_id,appl_master.disp_name,appl_security.object_id,max(Primary_perm) as Primary_perm, max(Ext_perm) as Ext_perm,max(Entity_id)  as Entity_id from appl_security inner join " + obj_db.datadb + "appl_security_list " + obj_db.nolock + " on appl_security.Security_id  = appl_security_list.Security_id inner join " + obj_db.datadb + "appl_master " + obj_db.nolock + " on appl_master.appl_id = appl_security.object_id inner join " + obj_db.datadb + "appl_version " + obj_db.nolock + " on appl_version.appl_id = appl_security.object_id inner join  " + obj_db.datadb + "appl_tenant_map " + obj_db.nolock + " on appl_tenant_map.appl_versionid = appl_version.version_id  and appl_tenant_map.tenant_id  = appl_security.tenant_id and appl_security.object_type = '21' and appl_security.Entity_type = 'c' and appl_security.tenant_id = '" + obj_db.tenantid + "' inner join " + obj_db.datadb + "portal_collection_user " + obj_db.nolock + " on portal_collection_user.collection_id   = appl_security_list.Entity_id and (portal_collection_user.user_kid = '000' or portal_collection_user.user_kid = '" + this.loggedinuser.user_kid + "')  group by appl_master.appl_id,appl_master.disp_name,appl_security.object_id,appl_security.security_id having count(*) >= max(appl_security.no_of_col) ) a  OUTER APPLY (SELECT p FROM(SELECT POWER(2, n) FROM(VALUES(0), (1), (2), (3), (4), (5), (6), (7), (8)) Nos(n)) Powers(p) WHERE p &a.Ext_perm = p) Bitmask group by appl_id,disp_name,object_id";
                }

                if (obj_db.GetDataSet(sqlQuery, out data) == 0)
                {
                    // These are copied into the checker once, before the loop, so
                    // CheckAppModuleRights runs with the same db and user as this object.
                    obj_securityConfig.db = this.db;
                    obj_securityConfig.loggedinuser = this.loggedinuser;
                    if (data != null && data.Tables[0].Rows.Count > 0)
                    {
                        Fendetec.Security.usermodules obj_usermodules = new Fendetec.Security.usermodules();
                        obj_usermodules.loggedinuser = obj_user;
                        obj_usermodules.db = obj_db;

                        for (int i_app = 0; i_app < data.Tables[0].Rows.Count; i_app++)
                        {
                            obj_applicationusers = new applicationUsers();
                            obj_applicationusers.applicationId = Convert.ToString(data.Tables[0].Rows[i_app]["appl_id"]);
                            obj_applicationusers.applicationName = Convert.ToString(data.Tables[0].Rows[i_app]["disp_name"]);
                            if (!data.Tables[0].Rows[i_app].IsNull("Primary_perm"))
                            {
                                int i_primaryPermission = Convert.ToInt32(data.Tables[0].Rows[i_app]["Primary_perm"]);
                            }
                            // A null Ext_perm counts as no extended rights (0), so the module
                            // flags come from an empty bit set.
                            if (data.Tables[0].Rows[i_app].IsNull("Ext_perm"))
                            {
                                i_const_extnd = 0;
                            }
                            else
                            {
                                i_const_extnd = Convert.ToInt32(data.Tables[0].Rows[i_app]["Ext_perm"]);
                            }

                            // Replaces obj_dataset with this application's primary repository row,
                            // so the next two lines read this application's ids. After the loop
                            // the object holds the last application's row. If no row matches, both
                            // ids are null.
                            loadbyapplicationid(obj_applicationusers.applicationId);

                            obj_applicationusers.primarRepositoryId = this.primaryRepositoryId;
                            obj_applicationusers.primarBoxid = this.primaryBoxId;
                            // Turns the extended permission bits into the DMS, workflow and report
                            // flags written straight into the new item.
                            obj_securityConfig.CheckAppModuleRights(i_const_extnd,
                                                              out obj_applicationusers.hasDMS, out obj_applicationusers.hasWorkflow, out obj_applicationusers.hasReport);


                            l_applicationusers.Add(obj_applicationusers);
                        }
                    }
                    else { throw new Exception("Application list empty"); }
                }
            }
            catch (Exception Ex)
            {
                Fendetec.Util.errorlogger.logerror(Ex, Ex.StackTrace);
            }
            return l_applicationusers;
        }

        /// <summary>
        /// Returns -1 without querying when objectId is null or empty or objectType is blank.
        /// Otherwise securityValue receives column 0 of the result and the code from GetSingleValue
        /// is returned; an exception is logged and leaves -1.
        /// </summary>
        public int checkExtendedSecurity(string objectType, string objectId, string securityParam, string securityType, out string securityValue)
        {
            int ires = -1;
            string sqlQuery = string.Empty;


            securityValue = string.Empty;
            string sqlSelect = string.Empty;

            try
            {
                if ((string.IsNullOrEmpty(objectId)) || (string.IsNullOrWhiteSpace(objectType)))
                {
                    return -1;
                }

                // The first branch fixes object_type at '21' and filters by the caller's
                // securityType. The collection branch uses the caller's objectType and keeps a
                // grant only when the matching rows equal no_of_col exactly, where
                // GetAllApplications accepts any count at or above it.
                sqlSelect = "select Ext_perm from (select Ext_perm from  appl_security inner join appl_security_list "
                    +" on appl_security.Security_id = appl_security_list.Security_id" +
                   " where appl_security.object_id='" + EscapeSql(objectId) + "' and appl_security.object_type='21' and appl_security.Entity_type='" + EscapeSql(securityType) + "' and appl_security_list.entity_id='" + this.loggedinuser.user_kid + "' union " +
                   "  select max(appl_security.Ext_perm)as Ext_perm from appl_security " + obj_db.nolock + "  inner join appl_security_list " + obj_db.nolock + "   on appl_security.object_id='" + EscapeSql(objectId) + "' and appl_security.object_type='" + EscapeSql(objectType) + "' and appl_security.Entity_type='c' and appl_security.Security_id = appl_security_list.Security_id inner join portal_collection_user " + obj_db.nolock + "  on  portal_collection_user.collection_id = appl_security_list.Entity_id and (portal_collection_user.user_kid='000' or portal_collection_user.user_kid='" + this.loggedinuser.user_kid + "') group by appl_security.object_id  having count(*) = max(appl_security.no_of_col )" +
                   "  ) as a";

                ires = obj_db.GetSingleValue(sqlSelect, 0, ref securityValue);

            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex, ex.StackTrace);               
            }

          

            return ires;
        }

        /// <summary>
        /// When several content types map to the application, the loop leaves the out values from
        /// the last row. With no rows both stay empty and the code from GetDataSet is still
        /// returned; an exception gives -1.
        /// </summary>
        public int GetApplicationContentType(string applicationId, out string contentTypeId, out string formVersionId)
        {

            int ires = -1;
            contentTypeId = string.Empty;
            formVersionId = string.Empty;
            string sqlQuery = string.Empty;
            DataSet dataset = null;

            try
            {

                sqlQuery = "select item_id,kb_contenttype_items.content_typeid" + " from " + obj_db.datadb
                    + "kb_contenttype_items " + obj_db.nolock + " inner join " + obj_db.datadb + " application_contenttype_map " + obj_db.nolock
                    + " on kb_contenttype_items.content_typeid=application_contenttype_map.contenttypeid and application_contenttype_map.tenantid='" + obj_db.tenantid + "' and application_contenttype_map.applicationid='" + EscapeSql(applicationId) + "'";
                ires = obj_db.GetDataSet(sqlQuery, out dataset);

                if (dataset != null)
                {
                    if (dataset.Tables[0].Rows.Count > 0)
                    {
                        for (int i_contenttype = 0; i_contenttype < dataset.Tables[0].Rows.Count; i_contenttype++)
                        {
                            contentTypeId = Convert.ToString(dataset.Tables[0].Rows[i_contenttype]["content_typeid"]);
                            formVersionId = Convert.ToString(dataset.Tables[0].Rows[i_contenttype]["item_id"]);
                        }
                    }

                }

                return ires;
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex, ex.StackTrace);
                return ires = -1;
            }
        }

        /// <summary>
        /// Returns -1 when objectId is null or empty or objectType is blank.
        /// </summary>
        public int GetExtendedSecurity(String objectId, String objectType)
        {

            string securityValue = string.Empty;
            string sqlSelect = string.Empty;

            try
            {
                if ((string.IsNullOrEmpty(objectId)) || (string.IsNullOrWhiteSpace(objectType)))
                {
                    return -1;
                }

                // Reads Ext_perm from the data database for one object type and id pair.
                sqlSelect = "select Ext_perm from " + " " + obj_db.datadb + "appl_security " + obj_db.nolock +
                    " where object_type='" + EscapeSql(objectType) + "' and object_id='" + EscapeSql(objectId) + "'";

                obj_db.GetSingleValue(sqlSelect, 0, ref securityValue);

            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex, ex.StackTrace);



            }

            

            return 0;
        }
        #endregion


        #region IDisposable Members
        /// <summary>
        /// Releases only the cached row set; db and user stay set, so the object can be loaded
        /// again.
        /// </summary>
        public void Close()
        {
            if (obj_dataset != null)
            {
                obj_dataset.Dispose();
            }
            obj_dataset = null;
        }
        /// <summary>
        /// Only a call with true clears the references and sets IsDisposed, so the finalizer call
        /// with false changes nothing.
        /// </summary>
        protected virtual void Dispose(bool disposedStatus)
        {
            if (!IsDisposed)
            {
                if (disposedStatus)
                {
                    obj_user = null;
                    obj_db = null;
                    if (obj_dataset != null)
                    {
                        obj_dataset.Dispose();
                    }
                    obj_dataset = null;
                    IsDisposed = true;

                }
            }
        }

        /// <summary>
        /// GC.SuppressFinalize after the cleanup stops the finalizer from running a second pass on
        /// an object already cleaned.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        // Use C# destructor syntax for finalization code.
        ~applicationsetting()
        {
            // Simply call Dispose(false).
            Dispose(false);
        }
        #endregion
    }

}

namespace Fendetec.Version5.ApplicationContent
{
    /// <summary>
    /// Holds the same db, user and row-set fields as applicationsetting and the same Close and
    /// Dispose behaviour, but has no members that query or fill the row set.
    /// </summary>
    public class ApplicationContent : IDisposable
    {
        private karomidb obj_db;
        private Fendetec.Security.user obj_user;
        private DataSet obj_dataset;
        private bool IsDisposed = false;

        public ApplicationContent()
        {

        }

        #region public properties
        public karomidb db
        {
            get { return obj_db; }
            set { obj_db = value; }
        }
        public Fendetec.Security.user loggedinuser
        {
            get { return obj_user; }
            set { obj_user = value; }
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Disposes and clears the row set while db and user stay assigned.
        /// </summary>
        public void Close()
        {
            if (obj_dataset != null)
            {
                obj_dataset.Dispose();
            }
            obj_dataset = null;
        }
        /// <summary>
        /// As in applicationsetting, only a call with true clears the fields and marks the object
        /// as disposed.
        /// </summary>
        protected virtual void Dispose(bool disposedStatus)
        {
            if (!IsDisposed)
            {
                if (disposedStatus)
                {
                    obj_user = null;
                    obj_db = null;
                    if (obj_dataset != null)
                    {
                        obj_dataset.Dispose();
                    }
                    obj_dataset = null;
                    IsDisposed = true;

                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        // Use C# destructor syntax for finalization code.
        ~ApplicationContent()
        {
            // Simply call Dispose(false).
            Dispose(false);
        }
        #endregion
    }
}
