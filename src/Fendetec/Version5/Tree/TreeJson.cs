/*
 * Builds the navigation tree data for a module. It reads the tree ids linked to a module, loads
 * each tree's labels and items through a recursive SQL query limited by the logged-in user's
 * object security rows, and reshapes the flat rows into TreeResponseJson objects with root
 * objects, folders and subfolders. getTree drives the path through getAllTreeInModule,
 * getAllObjectInTree and formLabelAndObject, and then getobjectdetails, which sends each item by
 * its type code to the view, report or form loader. All queries go through the shared db object
 * and most use the logged-in user, so both properties must be set before any call. Each method
 * reports its status as an int, with 0 for success, and logs exceptions instead of throwing them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Collections;
using System.Web;

using Fendetec.Util;
namespace Fendetec.Version5.Tree
{
    public class TreeJson
    {
        /// <summary>
        /// Database access object used for every query and handed to each loaded view, report, form
        /// and label; the datadb prefix and nolock hint spliced into the SQL text come from it.
        /// </summary>
        private karomidb obj_db;
        /// <summary>
        /// User whose user_kid limits the object query and whose tenantid and rights shape view and
        /// report loading.
        /// </summary>
        private Fendetec.Security.user obj_loggedinuser;
        public TreeJson()
        {
            
        }
        /// <summary>
        /// Exposes the same field that the queries read as obj_db, so setting this property is what
        /// equips the query methods.
        /// </summary>
        public karomidb db
        {
            get { return obj_db; }
            set { obj_db = value; }
        }
        /// <summary>
        /// Wraps obj_loggedinuser; the view loader reads it through this property and the other
        /// loaders through the field, so both paths see the same user.
        /// </summary>
        public Fendetec.Security.user loggedinuser
        {
            get { return obj_loggedinuser; }
            set { obj_loggedinuser = value; }
        }

        /// <summary>
        /// Doubles each apostrophe so the value can sit inside a single-quoted SQL literal, for
        /// example O'Brien becomes O''Brien; null passes through as null, which string
        /// concatenation then treats as an empty string.
        /// </summary>
        private static string sqlstring(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        ///  this function will get all libray trees that are exist in the module.
        ///  </summary>
        /// <param name="moduleID"> Id of the module. </param>
        /// <param name="applicationId"> Id of the application. </param>
        /// <param name="treeJsonList"> out parameter containing the List of the libarary Trees in the module. </param>
        /// <returns> returns the int value.
        /// returns 0 on success and non zero on failure </returns>
        public int getTree(string moduleID, string applicationId, out List<TreeResponseJson> treeJsonList)
        {
            // Starts as failure so that an exception before the first call leaves -1 as the
            // result.
            int iRetVal = -1;

            treeJsonList = new List<TreeResponseJson>();
            try
            {
                string strTreeResponseJson = string.Empty;
                System.Data.DataSet listOfTrees = null;

                // The module lookup status gates all further work; on failure only a log line is
                // written and the empty list is returned with that status.
                iRetVal = getAllTreeInModule(moduleID, applicationId, out listOfTrees);
                if (iRetVal == 0)
                {

                    if (listOfTrees != null)
                    {
                        // When the module has no trees the list stays empty and the result stays 0
                        // from the lookup.
                        if (listOfTrees.Tables[0].Rows.Count > 0)
                        {
                            // Each row's column 0 holds a tree id, used both to load the root
                            // label and to fetch that tree's objects.
                            for (int tre = 0; tre < listOfTrees.Tables[0].Rows.Count; tre++)
                            {
                                System.Data.DataSet objectList = null;
                                TreeResponseJson treeResponse = new TreeResponseJson();
                                Fendetec.Application.treelabel objLabel = new Fendetec.Application.treelabel();
                                objLabel.db = db;
                                objLabel.loggedinuser = loggedinuser;
                                // The root label must load before the tree's objects are read; a
                                // failed load skips this tree and the loop moves on to the next
                                // one.
                                iRetVal = objLabel.loadroottree(listOfTrees.Tables[0].Rows[tre][0].ToString());

                                if (iRetVal == 0)
                                {
                                    string treeLabel = objLabel.id;
                                    objLabel.Dispose();
                                    objLabel = null;

                                    iRetVal = getAllObjectInTree(listOfTrees.Tables[0].Rows[tre][0].ToString(), out objectList);

                                    if (iRetVal == 0)
                                    {
                                       // The tree is added only when formLabelAndObject reports 0;
                                       // that status is the one left by the last lookup it made,
                                       // so a tree whose final row fails to resolve is logged and
                                       // left out.
                                       iRetVal = formLabelAndObject(objectList,out treeResponse);
                                       if (iRetVal == 0)
                                       {
                                           treeJsonList.Add(treeResponse);
                                       }
                                       else
                                       {
                                           errorlogger.logmessage("getTree unable to traverse tree and folder rights :" + iRetVal);
                                       }
                                        
                                    }
                                    else
                                    {
                                        errorlogger.logmessage("getTree unable to get label and object :" + iRetVal);
                                    }
                                }
                                else
                                {
                                    errorlogger.logmessage("getTree Unable to load tree : " + listOfTrees.Tables[0].Rows[tre][0].ToString() + " status : " + iRetVal);
                                }
                                // The per-tree DataSet is released whether or not the tree was
                                // added, before the next pass replaces it.
                                if (objectList != null)
                                {
                                    objectList.Clear();
                                    objectList.Dispose();

                                }
                                objectList = null;
                            }
                            // The module's tree DataSet is released only after all trees are
                            // processed, since the loop reads tree ids from it on each pass.
                            listOfTrees.Clear();
                            listOfTrees.Dispose();
                        }
                        listOfTrees = null;
                    }
                }
                else
                {
                    errorlogger.logmessage("getTree Unable to get all tree of module : " + iRetVal);
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            // Per-tree failures do not stop the loop, so the returned status is the one left by
            // the last tree processed; for example trees A and B where A fails to load and B
            // succeeds return 0 with only B in the list.
            return iRetVal;
        }
        /// <summary>
        /// this function will get all treeid  in the module.    
        /// </summary>
        /// <param name="moduleID"> Id of the module. </param>
        /// <param name="applicationId"> Id of the application. </param>
        /// <param name="treeList"> out parameter containing trees list in the module. </param>
        /// <returns> returns the int value.
        /// returns 0 on success and non zero on failure </returns>
        public int getAllTreeInModule(string moduleID, string applicationId, out DataSet treeList)
        {
            int iRetVal = -1;
            treeList = null;
            string strsql = string.Empty;
            string strApplicationWhereClause = string.Empty;
            try
            {

                // Module id 16 is queried across all applications; any other module adds an
                // applicationid filter, so moduleID "9" with applicationId "A1" yields where
                // module_id='9' and applicationid='A1'.
                if (moduleID != 16.ToString())
                {
                    strApplicationWhereClause = "and applicationid='" + sqlstring(applicationId) + "'";
                }


                // Both ids are embedded as quoted literals after apostrophe doubling; the result
                // set has a single treeid column that getTree reads by index 0.
                strsql = "select treeid from " + obj_db.datadb + "appl_module_tree " + obj_db.nolock + " where module_id='" + sqlstring(moduleID) + "' " + strApplicationWhereClause + " ";

                iRetVal = obj_db.GetDataSet(strsql, out treeList);
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }

            return iRetVal;

        }

      

        /// <summary>
        /// Same treeid query as getAllTreeInModule but always filtered by application, including
        /// for module 16; the application id comes first in the parameter list.
        /// </summary>
        public int getAllTreeInModuleByApplicationId(string applicationID, string moduleID, out System.Data.DataSet treeList)
        {
            int iRetVal = -1;
            treeList = null;

            string strsql = string.Empty;
            try
            {
                strsql = "select treeid from " + obj_db.datadb + "appl_module_tree " + obj_db.nolock + " where module_id='" + sqlstring(moduleID) + "' and  applicationid='" + sqlstring(applicationID) + "'";

                iRetVal = obj_db.GetDataSet(strsql, out treeList);
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }

            return iRetVal;

        }


        /// <summary>
        /// Function to get label and other objects ordered by the level and orderid
        /// </summary>
        /// <param name="treeID">Id of the tree</param>
        /// <param name="objectList">out parameter containing object list in the tree</param>
        /// <returns>returns the function result; 
        /// returns 0 if success
        /// returns -1 if any process fails.
        /// </returns>
        public int getAllObjectInTree(string treeID, out DataSet objectList)
        {
            int iRetVal = -1;
            objectList = null;
            string strsql = string.Empty;
            try
            {
                // The recursive common table expression starts from every label of the tree,
                // tagged with object type '0', and then repeatedly adds tree items whose labelid
                // matches an objectid already in the list, carrying the item's order_id as lid.
                // The final select keeps only objects that have a portal_objectsecurity row for
                // the logged-in user's user_kid, removes duplicates, and sorts by level, text,
                // parent label and lid; sorting by level first puts level 2 rows ahead of level 3
                // rows, which formLabelAndObject needs so folders exist before subfolder rows look
                // them up.
                strsql = "with labellist as (" +
                                            "select labelid as objectid,Cast('0'   AS varchar(5)) as objecttype ," +
                                                   "parent_labelid,text,lid,level from " + obj_db.datadb + "appl_tree_label " +
                                            " where tree_id='" + sqlstring(treeID) + "' \t" +
                                        "union all " +
                                        "select appl_treeitems.objectid, " +
                                               "appl_treeitems.objecttype, " +
                                               "appl_treeitems.labelid as parent_labelid," +
                                               "text," +
                                               "order_id as lid," +
                                               "level " +
                                        "from labellist  " +
                                        "inner join " + obj_db.datadb + "appl_treeitems " +
                                        "on appl_treeitems.labelid=labellist.objectid " +

                              ")" +
                              "select distinct labellist.objectid,objecttype,parent_labelid,text,level,lid from labellist " + obj_db.nolock + " inner join " + obj_db.datadb + "portal_objectsecurity " + obj_db.nolock + " on labellist.objectid=portal_objectsecurity.objectid" +
                              " and portal_objectsecurity.user_kid='" + sqlstring(obj_loggedinuser.user_kid) + "' order by  level, text,parent_labelid,lid";
                // The status from GetDataSet is returned as is; an exception while building the
                // query, for example from a null logged-in user, is logged and gives -1.
                iRetVal = obj_db.GetDataSet(strsql, out objectList);
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return iRetVal;
        }
        
        /// <summary>
        /// function to get objects into labels
        /// </summary>
        /// <param name="objectList">object List in tree</param>
        /// <returns>Label with objects</returns>
        private int formLabelAndObject(DataSet objectList, out TreeResponseJson treeResponse)
        {
            // Stays -1 when there are no rows or no row has level 1, 2 or 3; otherwise it holds
            // the status of the last lookup made inside the loop.
            int iRetVal = -1;
            treeResponse = new TreeResponseJson();

            List<folderDetails> folderObjectList = new List<folderDetails>() ;
            List<objectDetails> rootRecordList = new List<objectDetails>();
            
            objectDetails objectDetail;
            
            try
            {
                // A null or empty object list leaves folderlist unassigned here and returns -1,
                // which makes getTree log the tree and leave it out.
                if (objectList != null && objectList.Tables[0].Rows.Count > 0)
                {
                    for (int obj = 0; obj < objectList.Tables[0].Rows.Count; obj++)
                    {
                        string objectId = string.Empty;
                        string objectType = string.Empty;
                       

                        objectId = objectList.Tables[0].Rows[obj]["objectid"].ToString();
                        objectType = objectList.Tables[0].Rows[obj]["objecttype"].ToString();
                        // Level 1 rows become root objects. Only a null check guards the add, so
                        // the empty object with no oid that getobjectdetails returns for type 9001
                        // is still added here, unlike at levels 2 and 3.
                        if (objectList.Tables[0].Rows[obj]["level"].ToString() == "1")
                        {
                            objectDetail = new objectDetails();
                            iRetVal = getobjectdetails(objectId, objectType, out objectDetail);
                            if (iRetVal == 0)
                            {
                                if (objectDetail != null)
                                    treeResponse.objectlist.Add(objectDetail);
                            }
                            objectDetail = null;
                        }
                        else if (objectList.Tables[0].Rows[obj]["level"].ToString() == "2")
                        {
                           
                            // Level 2 rows are grouped into folders keyed by their parent label
                            // id; the query is lazy and is evaluated again by each Count call and
                            // by the foreach below.
                            var folders = folderObjectList.Where(folder => folder.oid == objectList.Tables[0].Rows[obj]["parent_labelid"].ToString());
                            // The first row for a parent creates the folder, with the text of that
                            // row, type "folder" and otype "2103"; the folder is kept only when
                            // the object lookup returns 0, so after a failed first lookup a later
                            // row for the same parent creates it again.
                            if (folders.Count() == 0)
                            {
                                folderDetails folder = new folderDetails();
                                folder.oid = objectList.Tables[0].Rows[obj]["parent_labelid"].ToString();
                                folder.text = objectList.Tables[0].Rows[obj]["text"].ToString();
                                folder.type = "folder";
                                folder.otype = "2103";
                                objectDetails objectDetail1 = new objectDetails();
                                iRetVal = getobjectdetails(objectId, objectType, out objectDetail1);
                                if (iRetVal == 0)
                                {
                                    if (objectDetail1 != null && objectDetail1.oid != null)
                                        folder.subobject.Add(objectDetail1);
                                    folderObjectList.Add(folder);
                                }
                                objectDetail1 = null;
                                folder = null;
                            }
                            else if (folders.Count() == 1)
                            {
                                // At most one folder matches a parent id because a folder is
                                // created only when none exists, so this loop adds the object to
                                // that single folder.
                                foreach (folderDetails fol in folders)
                                {
                                    objectDetails objectDetail1 = new objectDetails();
                                    iRetVal = getobjectdetails(objectId, objectType, out objectDetail1);
                                    if (iRetVal == 0)
                                    {
                                        if (objectDetail1 != null && objectDetail1.oid != null)
                                            fol.subobject.Add(objectDetail1);
                                    }
                                    objectDetail1 = null;
                                }
                            }
                           
                            
                        }

                        else if (objectList.Tables[0].Rows[obj]["level"].ToString() == "3")
                        {
                            string parentfolderID = string.Empty;
                            // Level 3 rows sit under a subfolder label; that label's own parent is
                            // looked up so the row can be attached under the matching level 2
                            // folder.
                            iRetVal = GetParentlabelIdforSubbolders(objectList.Tables[0].Rows[obj]["parent_labelid"].ToString(), out parentfolderID);
                            if (iRetVal == 0)
                            {
                                // If no level 2 folder with that id has been built yet, the row is
                                // dropped.
                                var folders = folderObjectList.Where(folder => folder.oid == parentfolderID );
                                if (folders.Count() > 0)
                                {
                                    foreach (folderDetails fol in folders)
                                    {
                                        // Inside the folder, subfolders are matched by the row's
                                        // parent label id and built the same way as folders one
                                        // level up: the first row creates the subfolder, later
                                        // rows add to it.
                                        var subfolders = fol.subfolder.Where(sfol => sfol.oid == objectList.Tables[0].Rows[obj]["parent_labelid"].ToString());
                                        if (subfolders.Count() == 0)
                                        {
                                            folderDetails subfolder = new folderDetails();
                                            subfolder.oid = objectList.Tables[0].Rows[obj]["parent_labelid"].ToString();
                                            subfolder.text = objectList.Tables[0].Rows[obj]["text"].ToString();
                                            subfolder.type = "folder";
                                            subfolder.otype = "2103";
                                            objectDetails objectDetail1 = new objectDetails();
                                            
                                            iRetVal = getobjectdetails(objectId, objectType, out objectDetail1);
                                            if (iRetVal == 0)
                                            {
                                                if (objectDetail1 != null && objectDetail1.oid != null)
                                                    subfolder.subobject.Add(objectDetail1);
                                                fol.subfolder.Add(subfolder);
                                            }
                                            objectDetail1 = null;
                                            subfolder = null;
                                        }
                                        else if (subfolders.Count() == 1)
                                        {
                                            foreach (folderDetails sfol in subfolders)
                                            {
                                                objectDetails objectDetail1 = new objectDetails();
                                                iRetVal = getobjectdetails(objectId, objectType, out objectDetail1);
                                                
                                                if (iRetVal == 0)
                                                {
                                                    if (objectDetail1 != null && objectDetail1.oid != null)
                                                        sfol.subobject.Add(objectDetail1);
                                                }
                                                objectDetail1 = null;
                                            }
                                        }


                                    }
                                }

                            }
                        }
                    }
                    // Assigned only after all rows are placed, and only when rows existed.
                    treeResponse.folderlist = folderObjectList;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            finally
            {
                folderObjectList = null;
            }
            return iRetVal;
        }

      
        /// <summary>
        /// function to get object details based on ids
        /// </summary>
        /// <param name="objectId">view/report/form/workflow id</param>
        /// <param name="objectType">type of object</param>
        /// <param name="objectList">otu parameter of object list</param>
        /// <returns>object list</returns>
        private int getobjectdetails(string objectId, string objectType, out objectDetails objectList)
        {
            int iRetVal = -1;
            objectList = null;
            string tableName = string.Empty;
            string cnt = string.Empty;

            try
            {
                // A null or empty id or type leaves the out value null and the status -1.
                if (objectId != null && objectId != string.Empty && objectType != null && objectType != string.Empty)
                {
                    // The caller receives this empty object unless a loader replaces it; for type
                    // codes that match none of the branches below, the status stays -1 with this
                    // empty object.
                    objectList = new objectDetails();
                    // The branches are separate if statements, but a given type string can match
                    // at most one. Each loader sets its out value to null first and fills it only
                    // when its existence or access check passes, so a status of 0 can come back
                    // with a null result; the log line is written only when the status is non zero
                    // and the result is null.
                    if (objectType == 2101.ToString())
                    {
                        iRetVal = getviewjson(objectId, out objectList);
                        if (iRetVal != 0 && objectList == null)
                        {
                            errorlogger.logmessage("Error in getting view json : " + iRetVal);

                        }
                    }
                    // Type 9001 returns status 0 with the empty object from above, which has no
                    // oid, so folder and subfolder adds skip it while the level 1 path keeps it.
                    if (objectType == 9001.ToString())
                    {
                        iRetVal = 0;
                    }
                    // Same pattern as views; the report result also carries the report url.
                    if (objectType == 2102.ToString())
                    {
                        iRetVal = getreportjson(objectId, out objectList);
                        if (iRetVal != 0 && objectList == null)
                        {
                            errorlogger.logmessage("Error in getting view json : " + iRetVal);

                        }
                    }

                    // Forms are checked only for existence, with no access check.
                    if (objectType == 1702.ToString())
                    {

                        iRetVal = getformjson(objectId, out objectList);

                        if (iRetVal != 0 && objectList == null)
                        {
                            errorlogger.logmessage("Error in getting view json : " + iRetVal);

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return iRetVal;
        }

        /// <summary>
        /// Reads the parent label id of one label from appl_tree_label; the out value stays empty
        /// if the query fails before filling it.
        /// </summary>
        private int GetParentlabelIdforSubbolders(string labelID, out string parentLabelID)
        {
            int iRetVal = -1;

            string strsql = string.Empty;
            parentLabelID = string.Empty;
            try
            {
                strsql = "select parent_labelid from " + obj_db.datadb + "appl_tree_label " + obj_db.nolock + " where labelid='" + sqlstring(labelID) + "' ";

                // The value at column index 0 is read into the ref string, and the status of the
                // lookup is returned unchanged.
                iRetVal = obj_db.GetSingleValue(strsql, 0, ref parentLabelID);
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return iRetVal;

        }

        /// <summary>
        /// function to get details of view in json format
        /// </summary>
        /// <param name="viewId">Id of the view</param>
        /// <param name="viewJson">out parameter of the object containing view details</param>
        /// <returns>function result. 
        /// return 0 if success
        /// return non zero value if failure</returns>
        public int getviewjson(string viewId, out objectDetails viewJson)
        {
            int iRetVal = -1;
            viewJson = null;
            string name = "";
            Fendetec.Application.clientview obj_clientview = new Fendetec.Application.clientview();
            List<KeyValuePair<String, String>> objKeyValuePairs = new List<KeyValuePair<string, string>>();
            try
            {
                obj_clientview.db = obj_db;
                obj_clientview.loggedinuser = obj_loggedinuser;

                // The status of load is what the method returns, even when the view is missing or
                // not accessible and viewJson stays null.
                iRetVal = obj_clientview.load(viewId);

                if (obj_clientview.ifexists && obj_clientview.hasaccess)
                {
                    Fendetec.Version5.View.ViewJson obj_view = new Version5.View.ViewJson();
                    obj_view.db = db;
                    obj_view.loggedinuser = loggedinuser;

                    ArrayList inputVariables = new ArrayList();
                    string viewWhereCondition = string.Empty;

                    // Views whose objecttype is "25" receive the user's tenantid as a key value
                    // pair for the condition builder.
                    if (obj_clientview.objecttype == "25")
                    {
                        objKeyValuePairs.Add(new KeyValuePair<string, string>("tenantid", loggedinuser.tenantid));
                    }

                    // GetViewCondition fills the input variables and where SQL, which are stored
                    // on the client view before counting so the count uses the same filter.
                    obj_view.GetViewCondition(viewId, objKeyValuePairs, ref obj_clientview, out inputVariables, out viewWhereCondition);

                    obj_clientview.inputvariables = inputVariables;
                    obj_clientview.wheresql = viewWhereCondition;


                    viewJson = new objectDetails();
                    int count = 0;
                    name = obj_clientview.displayname;
                    obj_clientview.getviewcount(ref count);
                    // The shown text joins name and row count, for example a view named Orders
                    // with 12 rows gives "Orders (12)" before formatjson is applied, while
                    // displayName keeps the plain name.
                    viewJson.text = glbfunctions.formatjson(name + " (" + count + ")");
                    viewJson.displayName = name;
                    viewJson.oid = viewId;
                    viewJson.otype = 2101.ToString();
                    viewJson.type = "view";
                    viewJson.url = obj_clientview.viewurl;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            finally
            {
                // The client view is disposed in every path, including after an exception.
                if (obj_clientview != null)
                {
                    obj_clientview.Dispose();
                }
                obj_clientview = null;
            }

            return iRetVal;
        }

        /// <summary>
        /// function to get details of process in json format
        /// </summary>
        /// <param name="definitionID">Id of the process</param>
        /// <param name="processJson">out parameter of the object containing process details</param>
        /// <returns>function result. 
        /// return 0 if success
        /// return non zero value if failure</returns>
        private int getprocessjson(string definitionID, out objectDetails processJson)
        {
            int iRetVal = -1;
            Fendetec.Workflow.definition process = null;
            processJson = null;
            try
            {
                process = new Fendetec.Workflow.definition();
                process.db = obj_db;
                process.loggedinuser = obj_loggedinuser;
                iRetVal = process.load(definitionID);
                if (process.ifexists && process.hascreaterights)
                {
                    processJson = new objectDetails();
                    processJson.text = process.name;
                    processJson.oid = definitionID;
                    processJson.otype = 9.ToString();
                    processJson.type = "workflow";
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            finally
            {
                if (process != null)
                {
                    process.Dispose();
                }
                process = null;
            }
            return iRetVal;

        }

        /// <summary>
        /// function to get the details of the form as json
        /// </summary>
        /// <param name="formId">id of the form</param>
        /// <param name="formJson">out parameter of the object containing form details</param>
        /// <returns></returns>
        private int getformjson(string formId, out objectDetails formJson)
        {
            formJson = null;
            Fendetec.Forms.formversion form = null;
            int iRetVal = -1;
            try
            {
                form = new Fendetec.Forms.formversion();
                form.db = obj_db;
                form.loggedinuser = obj_loggedinuser;
                iRetVal = form.load(formId);
                // Unlike views and reports, only existence is checked before the form is returned.
                if (form.ifexists)
                {
                    formJson = new objectDetails();
                    formJson.text = form.name;
                    formJson.oid = formId;
                    formJson.otype = 1702.ToString();
                    formJson.type = "form";
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            finally
            {
                // The form is closed and then disposed in every path.
                if (form != null)
                {
                    form.Close();
                    form.Dispose();
                }
                form = null;
            }
            return iRetVal;

        }
        /// <summary>
        /// function to get details of report in json format
        /// </summary>
        /// <param name="reportId">Id of the report</param>
        /// <param name="reportJson">out parameter of the object containing report details</param>
        /// <returns>function result. 
        /// return 0 if success
        /// return non zero value if failure</returns>
        private int getreportjson(string reportId, out objectDetails reportJson)
        {
            reportJson = null;
            Fendetec.Application.clientreport report = null;
            int iRetVal = -1;

            try
            {
                report = new Fendetec.Application.clientreport();
                report.db = obj_db;
                report.loggedinuser = obj_loggedinuser;
                iRetVal = report.load(reportId);

                // Both existence and access are required before the report is returned with its
                // url.
                if (report.ifexists && report.hasaccess)
                {
                    reportJson = new objectDetails();
                    reportJson.text = report.name;
                    reportJson.oid = reportId;
                    reportJson.otype = 2102.ToString();
                    reportJson.type = "report";
                    reportJson.url = report.reporturl;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            finally
            {
                if (report != null)
                {
                    report.Dispose();
                }
                report = null;
            }
            return iRetVal;
        }


      

        /// <summary>
        /// Returns entries for views that hang off tree items in the application's module 9 tree
        /// and that carry the given definition id as item_id, each entry's text showing its row
        /// count as built by getviewjson.
        /// </summary>
        public int GetWorkflowViewCount(string applId, string definitionId, out List<objectDetails> listViewJson)
        {
            int iRetVal = -1;
            listViewJson = new List<objectDetails>();
            DataSet dsViewList = null;
            try
            {
                iRetVal = GetAllObjectViewsInApplication(applId, definitionId, out dsViewList);
                // With no rows the list stays empty and the query status, normally 0, is returned.
                if (iRetVal == 0 && dsViewList != null && dsViewList.Tables[0].Rows.Count > 0)
                {
                    for (int vc = 0; vc < dsViewList.Tables[0].Rows.Count; vc++)
                    {
                        objectDetails objViewJson = null;
                        string viewID = dsViewList.Tables[0].Rows[vc][0].ToString();
                        // Views that fail or come back null are skipped; the final status is that
                        // of the last view loaded, so a failure on an earlier view is not
                        // reflected when a later one succeeds.
                        iRetVal = getviewjson(viewID, out objViewJson);
                        if (iRetVal == 0 && objViewJson != null)
                        {
                            listViewJson.Add(objViewJson);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "Fendetec.Version5.Tree.GetWorkflowViewCount" + ex.Message);
            }

            return iRetVal;
        }

        public int GetAllObjectViewsInApplication(string applId,string definitionId, out DataSet dsViews)
        {
            int iRetVal = -1;
            string strSql = string.Empty;
            dsViews = null;
            try
            {
                // The join links module 9 trees of the given application to their tree items and
                // then to system views whose view_id equals the item objectid and whose item_id
                // equals the definition id; column 0 of the result is the view id read by
                // GetWorkflowViewCount.
                strSql = "select portal_sys_views.view_id from appl_module_tree " + obj_db.nolock + " inner join appl_treeitems " + obj_db.nolock + " on appl_treeitems.treeid = appl_module_tree.treeid and appl_module_tree.module_id = 9 and appl_module_tree.applicationid = '"+sqlstring(applId)+"' inner join portal_sys_views " + obj_db.nolock + " on portal_sys_views.view_id = appl_treeitems.objectid and item_id = '"+sqlstring(definitionId)+"'";

                iRetVal = obj_db.GetDataSet(strSql, out dsViews);
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "Fendetec.Version5.Tree.GetAllObjectViewsInApplication" + ex.Message);
            }
            return iRetVal;
        }

        /// <summary>
        /// Only marks the instance as disposed when called with true; no field is released, and the
        /// false path from the finalizer changes nothing.
        /// </summary>
        protected virtual void Dispose(bool disposedStatus)
        {
            if (!IsDisposed)
            {
                if (disposedStatus)
                {
                    this.IsDisposed = true;
                }
            }
        }
        /// <summary>
        /// Sets the disposed flag and removes the instance from finalization, so the finalizer
        /// below no longer runs.
        /// </summary>
        public virtual void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Guards Dispose(bool) so the flag is set at most once.
        /// </summary>
        private bool IsDisposed = false;
        /// <summary>
        /// Runs only if Dispose was never called; it passes false, which leaves the state as it is.
        /// </summary>
        ~TreeJson()
        {
            Dispose(false);
        }
    }
}
