/*
 * Serves view headers, search filters, paged view rows, workflow history and external-view
 * creation for callers that consume JSON-ready objects, built on clientview, version,
 * conditionsql, UserJson and sqlfileversion. Callers set db and loggedinuser first, and every
 * method passes these same two on to each helper object it creates. A view request typically calls
 * GetViewHeader for column settings, then GetViewCondition or GetSearchCondition to turn request
 * key/value pairs into a where text or, for sqltype 2 views, name/value pairs, and passes those to
 * GetViewDataSet. The view methods log failures and return codes, while the workflow and
 * file-history methods log and rethrow.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Xml;
using Fendetec.Util;
using Fendetec.Security;
using Fendetec.Application;
using Fendetec.Version5.User;
using Fendetec.DMS.SqlStorage;

namespace Fendetec.Version5.View
{
    /// <summary>
    /// One instance carries a single database context and a single user through a whole sequence of
    /// calls, and every query or helper object it creates is scoped by those two values. No field
    /// other than IsDisposed changes once the two properties are set.
    /// </summary>
    public class ViewJson
    {
        #region Members
        /// <summary>
        /// Database context used directly for SQL text (datadb prefix, nolock text, tenantid, date
        /// formats) and handed to every helper object. It must be assigned through db before any
        /// method runs. Methods that read it directly throw on null, and their catch blocks log
        /// that.
        /// </summary>
        private Fendetec.Util.karomidb obj_db;
        /// <summary>
        /// User whose tenantid, user_kid and userculture are read by GetValueofKey and
        /// GetViewDataSet, and which is passed to every helper object these methods create.
        /// </summary>
        private Fendetec.Security.user obj_loggedinuser;
        /// <summary>
        /// To track whether the object has been disposed.
        /// </summary>
        private bool IsDisposed = false;
        #endregion       
        /// <summary>
        /// To initialize members in the constructor
        /// </summary>
        public ViewJson()
        {
        } //end-ViewJson-constructor

        #region Properties
        /// <summary>
        /// Plain pass-through to obj_db with no validation. A null assignment is accepted and only
        /// surfaces when a method uses the context.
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
        /// Plain pass-through to obj_loggedinuser with no validation, shared by all methods of the
        /// instance.
        /// </summary>
        public Fendetec.Security.user loggedinuser
        {
            get
            {
                return obj_loggedinuser;
            }
            set
            {
                obj_loggedinuser = value;
            }
        }

        #endregion

        #region Dispose functions
        /// <summary>
        /// To dispose the objects that are no longer required
        /// </summary>
        /// <param name="disposedStatus"></param>
        protected virtual void Dispose(bool disposedStatus)
        {
            // Releases nothing itself. The first call with disposedStatus true only flips
            // IsDisposed, and a call with false, as made by the finalizer, leaves the state
            // unchanged.
            if (!this.IsDisposed)
            {
                if (disposedStatus)
                {
                    this.IsDisposed = true;
                }
            }
        }
        #endregion

        /// <summary>
        /// To get the view header by view ID
        /// </summary>
        /// <param name="viewId">view ID</param>
        /// <param name="viewHeaderJson">List of JSON objects of view header</param>
        /// <returns></returns>
        public int GetViewHeader(string viewId, out List<ViewHeader> viewHeaderJson)
        {
            // Stays -1 when the view does not exist. Otherwise it ends up holding the result of
            // the last call that assigned it, which for a view with at least one column is the
            // final GetThumbDetails call rather than exportheader.
            int iReturn = -1;
            viewHeaderJson = new List<ViewHeader>();
            try
            {
                if (viewId != null || viewId != string.Empty)
                {
                    // A fresh clientview is created for each call, wired to this instance's db and
                    // user, and loaded by id. Everything below runs only when ifexists is true
                    // after that load.
                    clientview view = new clientview();
                    view.db = db;
                    view.loggedinuser = loggedinuser;
                    view.load(viewId);
                    if (view.ifexists)
                    {
                        string xmlModel = string.Empty;
                        string headerJson = string.Empty;
                        string defaultSort = string.Empty;
                        string orderJson = string.Empty;
                        DataSet headerData = null;
                        // exportheader fills headerJson with a JSON array. The code below reads
                        // its elements at positions 1, 2 and 3 as the column definitions (id,
                        // dataIndex, header, hidden, width), the sort entries (name, sortDir) and
                        // the data type entries (dataIndex, type). Position 0 is not read.
                        iReturn = view.exportheader(1, 0, 0, 0, 0, "", ref xmlModel, ref headerJson, headerData);
                        if (headerData != null)
                        {
                            headerData.Dispose();
                        }
                        headerData = null;
                        //read json
                        JArray json = new JArray();
                        // If headerJson is empty, DeserializeObject gives null and the indexing
                        // below throws. If headerJson is not an array, the cast throws. In both
                        // cases the catch block logs the error and the method returns -1 with an
                        // empty viewHeaderJson.
                        json = (JArray)JsonConvert.DeserializeObject(headerJson);

                        // Indexing past the end of the array throws, so a header array with fewer
                        // than four elements also ends in the catch block.
                        JToken tokenHeader = json[1];
                        JToken tokenOrder = json[2];
                        JToken tokenDataType = json[3];

                        // Produces one ViewHeader per column definition, in the order exportheader
                        // produced them. Each column costs two extra queries,
                        // setColumnVisibleSetting and GetThumbDetails.
                        foreach (JToken header in tokenHeader)
                        {
                            ViewHeader viewHeader = new ViewHeader();
                            VisibleSetting descVisible = null;
                            ViewOrder descOrder = null;
                            ThumbDeatils descThumbDetails = null;
                            // Each copy is guarded, so a column that lacks id, dataIndex or header
                            // just leaves that ViewHeader property unset.
                            if (header.SelectToken("id") != null)
                            {
                                viewHeader.orderid = header.SelectToken("id").ToString();
                            }
                            if (header.SelectToken("dataIndex") != null)
                            {
                                viewHeader.data = header.SelectToken("dataIndex").ToString();
                            }
                            if (header.SelectToken("header") != null)
                            {
                                viewHeader.title = header.SelectToken("header").ToString();
                            }
                            // The presence of hidden decides both visibility and orderability.
                            // Example: hidden true gives gridVisibility false and orderable false.
                            // Hidden false gives gridVisibility true and orderable false. With no
                            // hidden key the column gets gridVisibility true and orderable true.
                            if (header.SelectToken("hidden") != null)
                            {
                                iReturn = setColumnVisibleSetting(viewId, viewHeader.orderid.ToString(), !(Boolean)header.SelectToken("hidden"), out descVisible, out descOrder);
                                // GetThumbDetails gives null for columns without thumb settings,
                                // so thumbDetail may be null in the output.
                                iReturn = GetThumbDetails(viewId, viewHeader.orderid.ToString(), out descThumbDetails);
                                viewHeader.thumbDetail = descThumbDetails;
                                viewHeader.visibility = descVisible;
                                viewHeader.vieworder = descOrder;
                                viewHeader.orderable = false;
                            }
                            else
                            {
                                iReturn = setColumnVisibleSetting(viewId, viewHeader.orderid.ToString(), true, out descVisible, out descOrder);
                                iReturn = GetThumbDetails(viewId, viewHeader.orderid.ToString(), out descThumbDetails);
                                viewHeader.thumbDetail = descThumbDetails;
                                viewHeader.visibility = descVisible;
                                viewHeader.vieworder = descOrder;
                                viewHeader.orderable = true;
                            }
                            // Width is copied for every view except those whose objecttype is
                            // "25", which get no width even when the column defines one.
                            if (header.SelectToken("width") != null && view.objecttype!="25")
                            {
                                viewHeader.width = header.SelectToken("width").ToString();
                            }

                            // The sort direction comes from the order entry whose name equals this
                            // column's dataIndex. If several entries match, the last one wins, and
                            // a match without sortDir sets an empty string. With no match, order
                            // stays unset. A column with no dataIndex, or an entry with no name,
                            // throws here.
                            foreach (JToken headerOrder in tokenOrder)
                            {
                                if (headerOrder.SelectToken("name").ToString() == header.SelectToken("dataIndex").ToString())
                                {
                                    if (headerOrder.SelectToken("sortDir") != null)
                                    {
                                        viewHeader.order = headerOrder.SelectToken("sortDir").ToString();
                                    }
                                    else
                                    {
                                        viewHeader.order = "";
                                    }
                                }
                            }

                            // The type is matched the same way, by dataIndex. The type "date" is
                            // what GetDateColumns later looks for when GetViewDataSet converts
                            // cell values.
                            foreach (JToken dataType in tokenDataType)
                            {
                                if (dataType.SelectToken("dataIndex").ToString() == header.SelectToken("dataIndex").ToString())
                                {
                                    if (dataType.SelectToken("type") != null)
                                    {
                                        viewHeader.type = dataType.SelectToken("type").ToString();
                                    }
                                }
                            }
                            viewHeaderJson.Add(viewHeader);
                        }
                        tokenHeader = null;
                        tokenOrder = null;
                        tokenDataType = null;
                    }
                    view.Dispose();
                    view = null;
                }

            }
            catch (Exception ex)
            {
                // Any failure discards the return code and reports -1, but viewHeaderJson keeps
                // the columns that were added before the failure.
                errorlogger.logerror(ex);
                iReturn = -1;
            }
            return iReturn;
        }

        /// <summary>
        /// To get the search condition for a particular view using where condition as input
        /// </summary>
        /// <param name="viewId">View ID</param>
        /// <param name="inputKeyValue"> Where condition data</param>
        /// <returns></returns>        
        public int GetSearchCondition(string viewId, List<KeyValuePair<string, string>> inputKeyValue, ref clientview view, out ArrayList arr_input, out string searchCondition)
        {
            //local variables
            int iReturn = -1;
            // Both outputs are reset first, so the caller sees empty values when the view does not
            // exist or an early step throws.
            searchCondition = string.Empty;
            arr_input = new ArrayList();

            try
            {
                // The clientview must already be loaded by the caller. viewId is not read by this
                // method.
                if (view.ifexists)
                {
                    StringBuilder whereCondition = new StringBuilder();
                    version obj_version = new version();
                    obj_version.db = db;
                    obj_version.loggedinuser = loggedinuser;
                    DataSet dset_parameters = new DataSet();
                    // Parameter definitions are fetched by the view's own id when objecttype is
                    // "25" and by its objectid otherwise. GetDataType then looks up each request
                    // key in this set by parameter_id.
                    if (view.objecttype == "25")
                    {
                        obj_version.getparameters(view.objecttype, view.id, view.relationshipid, ref dset_parameters);
                    }
                    else
                    {
                        obj_version.getparameters(view.objecttype, view.objectid, view.relationshipid, ref dset_parameters);
                    }
                    obj_version.Dispose();
                    obj_version = null;
                    // Every request pair is treated as a search term whose key is a parameter id.
                    // Keys with no matching parameter row get an empty column name and are dropped
                    // on the SQL path, but for sqltype 2 they still reach arr_input. With no pairs
                    // at all, iReturn stays -1 even for an existing view.
                    foreach (KeyValuePair<string, string> conditionkey in inputKeyValue)
                    {
                        string str_columnName = string.Empty;
                        string str_value = string.Empty;
                        string str_fromDt = string.Empty;
                        string str_toDt = string.Empty;
                        string str_whereCondition = string.Empty;
                        int str_dataType = 0;
                        // After the loop, iReturn holds the code from the last call made for the
                        // last pair.
                        iReturn = GetDataType(dset_parameters, conditionkey.Key, out str_columnName, out str_dataType);
                        iReturn = GetInputValue(conditionkey.Key, str_dataType, inputKeyValue, out str_value, out str_fromDt, out str_toDt);
                        if (view.sqltype == 2)
                        {
                            // For sqltype 2, each pair is passed on as a two-element string array
                            // of key and resolved value instead of SQL text, so searchCondition
                            // stays empty for such views.
                            string[] arr_str_input = { conditionkey.Key, str_value };
                            arr_input.Add(arr_str_input);
                        }
                        else
                        {
                            // Each term uses condition type "co" in custom mode. Fragments are
                            // joined with or, so any one term may match. Example: terms producing
                            // A, B and C give "A or B or C".
                            iReturn = GetWhereCondition(str_columnName, "co", "custom", str_value, str_fromDt, str_toDt, str_dataType, out str_whereCondition);
                            if (str_columnName != "" && str_whereCondition != "")
                            {
                                if (whereCondition.ToString() == "")
                                {
                                    whereCondition.Append(str_whereCondition);
                                }
                                else
                                {
                                    whereCondition.Append(" or " + str_whereCondition);
                                }
                            }
                        }
                    }
                    searchCondition = whereCondition.ToString();
                    whereCondition.Remove(0, whereCondition.Length);
                    whereCondition = null;
                    if (dset_parameters != null)
                    {
                        dset_parameters.Dispose();
                    }
                    dset_parameters = null;
                }
            }
            catch (Exception exception)
            {
                errorlogger.logerror(exception);
                iReturn = -1;
            }
            return iReturn;
        }


        /// <summary>
        /// To get the view condition for a particular view
        /// </summary>
        /// <param name="ViewId"></param>
        /// <param name="viewCondition"></param>
        /// <returns></returns>
        public int GetViewCondition(string viewId, List<KeyValuePair<string, string>> inputKeyValue, ref clientview view, out ArrayList arr_input, out string viewCondition)
        {
            //Local variables
            int iReturn = -1;

            // Unlike GetSearchCondition, the terms here come from the view's stored input
            // parameters, and the request pairs only supply their values.
            viewCondition = string.Empty;
            arr_input = new ArrayList();
            try
            {
                if (view.ifexists)
                {
                    DataSet dset_inputparams = new DataSet();
                    // Each row of the first table describes one input. parameter_id names the
                    // parameter definition, cond_exttype names the request key that supplies the
                    // value, and condition_type and condition_extend shape the SQL fragment and
                    // its connector.
                    iReturn = view.loadinputparam(ref dset_inputparams);
                    if (dset_inputparams != null)
                    {
                        // Tables[0] is indexed without checking the table count, so a DataSet with
                        // no tables throws and ends in the catch block. With zero rows, both
                        // outputs stay empty.
                        if (dset_inputparams.Tables[0].Rows.Count > 0)
                        {
                            StringBuilder viewCnd = new StringBuilder();
                            version obj_version = new version();
                            obj_version.db = db;
                            obj_version.loggedinuser = loggedinuser;
                            DataSet dset_parameters = new DataSet();
                            if (view.objecttype == "25")
                            {
                                obj_version.getparameters(view.objecttype, view.id, view.relationshipid, ref dset_parameters);
                            }
                            else
                            {
                                obj_version.getparameters(view.objecttype, view.objectid, view.relationshipid, ref dset_parameters);
                            }
                            obj_version.Dispose();
                            obj_version = null;
                            //loop through input parameters
                            for (int i = 0; i < dset_inputparams.Tables[0].Rows.Count; i++)
                            {
                                string str_sql = string.Empty;
                                string str_input = string.Empty;
                                string str_fromDate = string.Empty;
                                string str_toDate = string.Empty;
                                string str_conditionType = string.Empty;
                                string str_conditionExtend = string.Empty;
                                string str_conditionText = string.Empty;
                                string colName = string.Empty;
                                string inputVarName = string.Empty;
                                string str_dataParam = string.Empty;
                                string str_columnName = string.Empty;
                                string str_value = string.Empty;

                                colName = dset_inputparams.Tables[0].Rows[i]["parameter_id"].ToString();
                                str_conditionType = dset_inputparams.Tables[0].Rows[i]["condition_type"].ToString();
                                str_conditionExtend = dset_inputparams.Tables[0].Rows[i]["condition_extend"].ToString();
                                str_conditionText = dset_inputparams.Tables[0].Rows[i]["condition_text"].ToString();
                                inputVarName = dset_inputparams.Tables[0].Rows[i]["cond_exttype"].ToString();
                                int str_dataType;
                                iReturn = GetDataType(dset_parameters, colName, out str_columnName, out str_dataType);
                                // An input is applied only when the request has at least one pair
                                // whose key equals cond_exttype. Inputs that the request does not
                                // mention add nothing to the condition.
                                if (inputKeyValue.Where(condtionkey => condtionkey.Key == inputVarName).Count() > 0)
                                {
                                    // The value is resolved using the parameter's data type, so a
                                    // data type 4 input can fall back to its key_dtfrom and
                                    // key_dtto pairs.
                                    iReturn = GetInputValue(inputVarName, str_dataType, inputKeyValue, out str_value, out str_fromDate, out str_toDate);
                                    if (view.sqltype == 2)
                                    {
                                        string[] arr_str_input = { inputVarName, str_value };
                                        arr_input.Add(arr_str_input);
                                    }
                                    else
                                    {
                                        // The stored condition_type is used here, whereas
                                        // GetSearchCondition always passes "co". GetWhereCondition
                                        // may still replace it with "bt" when both range bounds
                                        // are present.
                                        iReturn = GetWhereCondition(str_columnName, str_conditionType, "custom", str_value, str_fromDate, str_toDate, str_dataType, out str_sql);
                                        if (str_columnName != "" && str_sql != "")
                                        {
                                            // The connector before a fragment defaults to and when
                                            // empty, is lower-cased when it reads and or or in any
                                            // case, and is used as stored otherwise. Example: A
                                            // first, then B with "OR", then C with an empty
                                            // connector gives "A or B and C". The first fragment's
                                            // connector is never written.
                                            if ((str_conditionExtend == "") || (str_conditionExtend == null))
                                            {
                                                str_conditionExtend = "and";
                                            }
                                            else if ((str_conditionExtend.ToLower() == "and") || (str_conditionExtend.ToLower() == "or"))
                                            {
                                                str_conditionExtend = str_conditionExtend.ToLower();
                                            }
                                            if (viewCnd.ToString() == "")
                                            {
                                                viewCnd.Append(str_sql);
                                            }
                                            else
                                            {
                                                viewCnd.Append(" " + str_conditionExtend + " " + str_sql);
                                            }
                                        }
                                    }
                                }
                            }
                            viewCondition = viewCnd.ToString();
                            viewCnd.Remove(0, viewCnd.Length);
                            viewCnd = null;
                            if (dset_parameters != null)
                            {
                                dset_parameters.Dispose();
                            }
                            dset_parameters = null;
                        }
                        if (dset_inputparams != null)
                        {
                            dset_inputparams.Dispose();
                        }
                        dset_inputparams = null;
                    }
                }
            }
            catch (Exception exception)
            {
                errorlogger.logerror(exception);
                iReturn = -1;
            }
            return iReturn;
        }

        /// <summary>
        /// To get the data type of an input
        /// </summary>
        /// <param name="ds">Dataset</param>
        /// <param name="parameterId">parameter ID</param>
        /// <param name="columnName">Return Column Name</param>
        /// <param name="dataType">Return Data Type</param>
        /// <returns></returns>
        private int GetDataType(DataSet ds, string parameterId, out string columnName, out int dataType)
        {
            // These are the results when the parameter is not found: an empty column name and data
            // type 2. The method still returns 0, so callers can only tell a missing parameter by
            // the empty column name.
            int iReturn = -1;
            columnName = string.Empty;
            dataType = 2;
            try
            {
                if (ds != null)
                {
                    // The id is escaped before it goes into a DataTable.Select filter, where an
                    // unescaped quote would end the string literal.
                    string str_whereCondition = "(parameter_id='" + EscapeSqlValue(parameterId) + "')";
                    DataRow[] dr_parameters = ds.Tables[0].Select(str_whereCondition);
                    if (dr_parameters.Length > 0)
                    {
                        // display_type must parse as an integer. An empty or non-numeric value
                        // throws FormatException, which is logged and turns the return into -1,
                        // while dataType stays 2 and columnName stays empty.
                        dataType = Convert.ToInt32(dr_parameters[0]["display_type"].ToString());
                        // Example of the trimming below: workitem.name becomes name and a.b.c
                        // becomes c. A name without a dot is kept whole, because LastIndexOf
                        // returns -1 and Substring(0) copies everything.
                        columnName = dr_parameters[0]["column_name"].ToString();
                        // the filter stands outside the view's query (clientview wraps it as viewdata), where a
                        // column table.column shows as column
                        columnName = columnName.Substring(columnName.LastIndexOf('.') + 1);
                    }
                    dr_parameters = null;
                }
                // 0 is reported whenever no exception occurs, including when ds is null or no row
                // matches.
                iReturn = 0;
            }
            catch (Exception exception)
            {
                errorlogger.logerror(exception);
                iReturn = -1;
            }
            return iReturn;
        }

        /// <summary>
        /// To get the input value as string
        /// </summary>
        /// <param name="key"></param>
        /// <param name="dataType"></param>
        /// <param name="inputKeyValue"></param>
        /// <param name="value"></param>
        /// <param name="str_fromDate"></param>
        /// <param name="str_toDate"></param>
        /// <returns></returns>
        private int GetInputValue(string key, int dataType, List<KeyValuePair<string, string>> inputKeyValue, out string value, out string str_fromDate, out string str_toDate)
        {
            int iReturn = -1;
            value = string.Empty;
            str_fromDate = string.Empty;
            str_toDate = string.Empty;
            try
            {
                if (key != null || key != "")
                {
                    // The direct value is tried first. For data type 4, only an empty direct value
                    // triggers the range lookup. Example: key created with no created pair, but
                    // with created_dtfrom = a and created_dtto = b, gives an empty value and
                    // bounds a and b. If created itself has a value, both bounds stay empty.
                    value = GetValueofKey(key, inputKeyValue);
                    if (dataType == 4)
                    {
                        if (value == "")
                        {
                            str_fromDate = GetValueofKey(key + "_dtfrom", inputKeyValue);
                            str_toDate = GetValueofKey(key + "_dtto", inputKeyValue);
                        }
                    }
                }
                // 0 is returned unless an exception occurs. A key with no matching pair simply
                // yields empty outputs.
                iReturn = 0;
            }
            catch (Exception exception)
            {
                errorlogger.logerror(exception);
                iReturn = -1;
            }
            return iReturn;
        }

        /// <summary>
        /// To search in inputkeyvalue array and returns the value of corrosponding key
        /// </summary>
        /// <param name="key"></param>
        /// <param name="inputKeyValue"></param>
        /// <returns></returns>
        private string GetValueofKey(string key, List<KeyValuePair<string, string>> inputKeyValue)
        {
            // Returns an empty string when the key or the list is null or no pair matches. It
            // returns null only when a matched pair's value, or the user field read, is null.
            string value = string.Empty;
            try
            {
                if (key != null && inputKeyValue != null)
                {
                    // The keys tenantid and userkid are not read from the request. They resolve to
                    // the logged-in user's tenantid and user_kid, so the request cannot supply
                    // other values for them. This applies only when inputKeyValue is not null.
                    if (key == "tenantid")
                    {
                        value = loggedinuser.tenantid;
                    }
                    else if (key == "userkid")
                    {
                        value = loggedinuser.user_kid;
                    }
                    else
                    {
                        // The loop does not stop at the first match, so with duplicate keys the
                        // last pair's value wins.
                        foreach (KeyValuePair<string, string> conditionkey in inputKeyValue)
                        {
                            if (conditionkey.Key == key)
                            {
                                value = conditionkey.Value;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Errors are logged and whatever value had been found so far is returned.
                errorlogger.logerror(exception);
            }
            return value;
        }
        /// <summary>
        /// To get the where condition string for given input
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="conditionType"></param>
        /// <param name="customCond"></param>
        /// <param name="value"></param>
        /// <param name="str_fromDate"></param>
        /// <param name="str_toDate"></param>
        /// <param name="dataType"></param>
        /// <param name="whereCondition"></param>
        /// <returns></returns>
        private int GetWhereCondition(string columnName, string conditionType, string customCond, string value, string str_fromDate, string str_toDate, int dataType, out string whereCondition)
        {
            int iReturn = -1;
            whereCondition = string.Empty;
            try
            {
                string fromDate = string.Empty;
                string toDate = string.Empty;
                // Each bound is converted from the database's input date format to its system date
                // format using its locale. A null or empty bound is skipped and stays empty.
                if (str_fromDate != null && str_fromDate != "")
                {
                    date.inputtosystem(str_fromDate, obj_db.InputDateFormat, obj_db.SysDateFormat, obj_db.locale, ref fromDate);
                }
                if (str_toDate != null && str_toDate != "")
                {
                    date.inputtosystem(str_toDate, obj_db.InputDateFormat, obj_db.SysDateFormat, obj_db.locale, ref toDate);
                }

                // Only when both converted bounds are non-empty is the condition type replaced by
                // "bt", overriding whatever the caller passed. With one bound, the caller's type
                // is kept and both bounds are still passed on.
                if (fromDate != null && fromDate != "" && toDate != null && toDate != "")
                {
                    conditionType = "bt";
                }
                // A fresh conditionsql per call builds the fragment from column, type, mode,
                // value, data type and bounds. It gets this instance's db and user and is disposed
                // right after.
                conditionsql obj_condition = new conditionsql();
                obj_condition.db = this.db;
                obj_condition.loggedinuser = this.loggedinuser;
                obj_condition.getconditionsql(columnName, conditionType, customCond, value, dataType, fromDate, toDate, ref whereCondition);
                obj_condition.Dispose();
                obj_condition = null;

                iReturn = 0;
            }
            catch (Exception exception)
            {
                errorlogger.logerror(exception);
                iReturn = -1;
            }
            return iReturn;
        }

        /// <summary>
        /// To get the View DataSet
        /// </summary> 
        /// <param name="view">View Details</param>
        /// <param name="viewCondition"> View condition from app_link_data</param>
        /// <param name="viewInputVariables"> View input variables values from view search</param>
        /// <param name="viewHeader">View Header values</param>
        /// <param name="viewDatasetJson"> Return List of view dataset objects</param>
        /// <returns></returns>
        public int GetViewDataSet(ViewRequest view, string viewCondition, ArrayList viewInputVariables, List<ViewHeader> viewHeader, out List<object> viewDatasetJson, out int viewCount)
        {
            // Holds only the code from clientview.load. Later steps, including the access check
            // and the export, do not change it, and neither does the catch block. When those steps
            // do not run or fail, viewDatasetJson stays null and viewCount stays 0.
            int iReturn = -1;
            viewDatasetJson = null;
            ArrayList parameter = new ArrayList();
            string countSql = string.Empty;
            viewCount = 0;
            string retrunResponse = string.Empty;
            int endDisp = 0;
            int beginDisp = 0;
            try
            {
                // The paging window is derived from the request: begin is start and end is start
                // plus length. Example: start 20 and length 10 pass 20 and 30 to exportdata.
                beginDisp = (view.datatableParam.start);
                endDisp = (view.datatableParam.start + view.datatableParam.length);

                if (view.viewId != null || view.viewId != string.Empty)
                {
                    clientview obj_clientView = new clientview();
                    obj_clientView.db = db;
                    obj_clientView.loggedinuser = loggedinuser;
                    iReturn = obj_clientView.load(view.viewId);
                    // Rows are exported only when the loaded view exists and hasaccess is true.
                    // Otherwise viewDatasetJson stays null.
                    if (obj_clientView.ifexists)
                    {
                        if (obj_clientView.hasaccess)
                        {
                            // The date columns are the request's datatableParam.columns entries
                            // whose type is exactly "date".
                            List<string> dateColumns = GetDateColumns(view.datatableParam.columns);
                            // The where text and the input variables are set on the view before
                            // exportdata runs, so the export uses them.
                            obj_clientView.wheresql = viewCondition;
                            obj_clientView.inputvariables = viewInputVariables;
                            // Sort column and direction override the view's order only when they
                            // are non-empty. The direction is lower-cased, so DESC becomes desc.
                            if (view.sortCondition != null)
                            {
                                if (view.sortCondition.column != null && view.sortCondition.column != string.Empty)
                                {
                                    obj_clientView.externalorderparameter = view.sortCondition.column;
                                }
                                if (view.sortCondition.dir != null && view.sortCondition.dir != string.Empty)
                                {
                                    obj_clientView.externalorderdirection = view.sortCondition.dir.ToLower();
                                }
                            }
                            // exportdata writes a JSON object text into retrunResponse. This
                            // method reads that object's rows array and its rCnt total.
                            obj_clientView.exportdata(false, 1, beginDisp, endDisp, ref retrunResponse, ref countSql);
                            JObject jsonData = (JObject)JsonConvert.DeserializeObject(retrunResponse);
                            JArray jsonData1 = (JArray)jsonData.SelectToken("rows");
                            UserJson objUser = new UserJson();
                            objUser.db = db;
                            objUser.loggedinuser = loggedinuser;
                            // Every date column in every row is rewritten in place through
                            // UserJson.ConvertDateFormat with the JSON date format. A row that
                            // lacks a listed column throws at SelectToken(...).ToString(), which
                            // aborts the whole page.
                            foreach (var dataset in jsonData1)
                            {
                                foreach (string columns in dateColumns)
                                {
                                    // estimated_enddate also sets customstatusid. The text is
                                    // parsed as dd/MM/yyyy hh:mm tt in the user's culture, and a
                                    // time later than now sets "0", otherwise "1". A failed parse
                                    // yields DateTime.MinValue, so such rows get "1". Rows without
                                    // customstatusid are untouched. An empty date skips this step
                                    // but is still converted below.
                                    if (columns == "estimated_enddate")
                                    {
                                        string str_ConvertedDate;
                                        string str_date = dataset.SelectToken(columns).ToString();
                                        if (str_date != null && str_date != "")
                                        {
                                            DateTime conDate = DateTime.Now;
                                            // A userculture that is not a valid culture name makes
                                            // CultureInfo throw, and the whole method then ends in
                                            // the catch block.
                                            CultureInfo culture = new CultureInfo(loggedinuser.userculture);
                                            DateTime.TryParseExact(str_date, "dd/MM/yyyy hh:mm tt", culture, DateTimeStyles.None, out conDate);
                                            DateTime dateTime = DateTime.Now;
                                            if (DateTime.Compare(conDate, dateTime) > 0)
                                            {
                                                if (dataset["customstatusid"] != null)
                                                {
                                                    dataset["customstatusid"] = "0";
                                                }
                                            }
                                            else
                                            {
                                                if (dataset["customstatusid"] != null)
                                                {
                                                    dataset["customstatusid"] = "1";
                                                }
                                            }
                                        }
                                        // The conversion runs on the original text even when it is
                                        // empty, and its output replaces the cell.
                                        objUser.ConvertDateFormat(str_date, InputDateFormat.jsondateformat, out str_ConvertedDate);
                                        dataset[columns] = str_ConvertedDate;
                                    }
                                    else
                                    {
                                        string value = dataset.SelectToken(columns).ToString();
                                        objUser.ConvertDateFormat(value, InputDateFormat.jsondateformat, out value);
                                        dataset[columns] = value;
                                    }
                                }
                            }
                            // The edited rows are serialized and deserialized again into a plain
                            // List<object> for the caller.
                            retrunResponse = jsonData1.ToString();
                            viewDatasetJson = JsonConvert.DeserializeObject<List<object>>(retrunResponse);
                            // viewCount is the total reported by rCnt, not the page size. A
                            // non-numeric rCnt leaves it at 0, while a missing rCnt throws.
                            Int32.TryParse(jsonData.SelectToken("rCnt").ToString(), out viewCount);
                            objUser.Dispose();
                            objUser = null;
                            dateColumns.Clear();
                            dateColumns = null;
                            jsonData = null;
                            jsonData1 = null;
                        }
                    }
                    obj_clientView.Dispose();
                    obj_clientView = null;
                }
            }
            catch (Exception exception)
            {
                errorlogger.logerror(exception);
            }
            return iReturn;
        }

        /// <summary>
        /// Collects, in header order, the data names of headers whose type is exactly "date"
        /// (case-sensitive). A null list throws inside the loop, which is logged, and an empty list
        /// is returned.
        /// </summary>
        private List<string> GetDateColumns(List<ViewHeader> viewheader)
        {
            List<string> datecolumns = new List<string>();
            try
            {
                foreach (ViewHeader header in viewheader)
                {
                    if (header.type == "date")
                    {
                        datecolumns.Add(header.data);
                    }
                }
            }
            catch (Exception exception)
            {
                errorlogger.logerror(exception);
            }
            return datecolumns;
        }
        /// <summary>
        /// To get List of Applications ID,Name and tenant ID
        /// </summary>
        /// <param></param>
        /// <returns></returns> 
        public List<Applications> GetApplications()
        {
            // Lists the applications of the tenant given by obj_db.tenantid. Only appl_id,
            // appl_name and tenant_id are copied into each Applications object. An empty list, not
            // null, is returned when there are no rows or an error occurs.
            List<Applications> applications = new List<Applications>();
            DataSet ds = null;
            Applications app = null;
            string strSql = string.Empty;
            try
            {
                strSql = "select appl_id,appl_name,disp_name,version_no,tenant_id from appl_master  where tenant_id='" + obj_db.tenantid + "'";
                obj_db.GetDataSet(strSql, out ds);
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        app = new Applications();
                        app.applicationId = ds.Tables[0].Rows[i]["appl_id"].ToString();
                        app.applicationName = ds.Tables[0].Rows[i]["appl_name"].ToString();
                        app.tenantId = ds.Tables[0].Rows[i]["tenant_id"].ToString();
                        applications.Add(app);
                    }
                    if (applications != null && applications.Count > 0)
                    {
                        return applications;
                    }
                }
            }
            catch (Exception exception)
            {
                errorlogger.logerror(exception, exception.StackTrace);
            }
            return applications;
        }





        /// <summary>
        /// Reads the workflow history rows for one package as plain objects. The view is found by
        /// definition id and type "2", loaded again by its id, run without paging, and every
        /// DateTime column is rewritten in ISO date format. Returns 903801 for an empty packageID
        /// and 901101 for an empty definitionID, checked in that order. Exceptions are logged and
        /// rethrown.
        /// </summary>
        public int GetWorkflowHistoryView(string packageID, string definitionID, out List<object> viewDatasetJson)
        {
            int iReturn = -1;
            DataSet dset_HistoryView = null;
            string stringResponse = string.Empty;
            string viewID = string.Empty;
            string countsql = string.Empty;
            clientview obj_clientView = new clientview();
            viewDatasetJson = null;
            try
            {
                if (packageID != null && packageID != string.Empty)
                {
                    if (definitionID != null && definitionID != string.Empty)
                    {
                        obj_clientView.db = this.db;
                        obj_clientView.loggedinuser = this.obj_loggedinuser;
                        // The package id is registered as the view variable wf_packageid on the
                        // same clientview instance, before that instance is loaded and run.
                        obj_clientView.addvariables("wf_packageid", packageID);
                        // loadbytype sets obj_clientView.id, and the view is then loaded again by
                        // that id before its dataset is read.
                        iReturn = obj_clientView.loadbytype(definitionID, "2");
                        if (iReturn == 0)
                        {
                            viewID = obj_clientView.id;
                            if (viewID != null && viewID != string.Empty)
                            {
                                iReturn = obj_clientView.load(viewID);
                                if (iReturn == 0)
                                {
                                    // Called with true and zero for both paging arguments. The
                                    // rows come back in dset_HistoryView.
                                    iReturn = obj_clientView.getviewdataset(true, 0, 0, ref countsql, ref dset_HistoryView, ref stringResponse);
                                    if (iReturn == 0)
                                    {
                                        if (dset_HistoryView != null)
                                        {
                                            if (dset_HistoryView.Tables[0].Rows.Count > 0)
                                            {
                                                // Json.NET writes a DataSet as an object keyed by
                                                // table name. The rows are read under the key Table,
                                                // so the first table must carry that name, or
                                                // jsonHistoryView is null and the loop throws.
                                                stringResponse = JsonConvert.SerializeObject(dset_HistoryView);
                                                JObject jsonView = (JObject)JsonConvert.DeserializeObject(stringResponse);
                                                JArray jsonHistoryView = (JArray)jsonView.SelectToken("Table");
                                                UserJson objUser = new UserJson();
                                                objUser.db = db;
                                                objUser.loggedinuser = obj_loggedinuser;
                                                foreach (var dataset in jsonHistoryView)
                                                {
                                                    // Column types come from the DataTable schema, so
                                                    // only columns typed System.DateTime are converted,
                                                    // whatever their names. String columns that hold
                                                    // dates are left as they are.
                                                    foreach (DataColumn column in dset_HistoryView.Tables[0].Rows[0].Table.Columns)
                                                    {
                                                        if (column.DataType.FullName == "System.DateTime")
                                                        {
                                                            string value = dataset[column.ColumnName].ToString();
                                                            string str_ConvertedDate = string.Empty;
                                                            objUser.ConvertDateFormat(value, InputDateFormat.isodateformat, out str_ConvertedDate);
                                                            dataset[column.ColumnName] = str_ConvertedDate;
                                                        }
                                                    }
                                                }
                                                if (objUser != null)
                                                {
                                                    objUser.Dispose();
                                                    objUser = null;
                                                }
                                                stringResponse = jsonHistoryView.ToString();
                                                viewDatasetJson = JsonConvert.DeserializeObject<List<object>>(stringResponse);
                                                dset_HistoryView.Clear();
                                                dset_HistoryView.Dispose();
                                            }
                                            // When the query returns no rows, viewDatasetJson
                                            // stays null and the return code is still 0.
                                            dset_HistoryView = null;
                                        }
                                    }
                                    else
                                    {
                                        errorlogger.logmessage("GetWorkflowHistoryView : unable to get view dataset :" + iReturn);
                                    }
                                }
                                else
                                {
                                    errorlogger.logmessage("GetWorkflowHistoryView : unable to load view:" + iReturn);
                                }
                            }
                            else
                            {
                                iReturn = -1;
                                // iReturn is set to -1 first, so the logged message always shows
                                // -1 for this case.
                                errorlogger.logmessage("GetWorkflowHistoryView : unable to load view by definition ID :" + iReturn);
                            }
                        }
                        else
                        {
                            errorlogger.logmessage("GetWorkflowHistoryView : View ID is null :" + iReturn);
                        }
                        obj_clientView.Dispose();
                        obj_clientView = null;
                    }
                    else
                    {
                        iReturn = 901101;
                    }
                }
                else
                {
                    iReturn = 903801;
                }
            }
            catch (Exception exception)
            {
                // The exception is logged three ways and then rethrown, so callers of this method
                // must handle exceptions, unlike callers of the view methods above.
                errorlogger.logmessage("GetWorkflowHistory :" + exception.Message);
                errorlogger.logerror(exception);
                errorlogger.logerror(exception, exception.StackTrace);
                throw exception;
            }
            return iReturn;
        }

        /// <summary>
        /// Builds the same workflow history as WfHistoryData entries with their file lists. Extra
        /// Save entries are added for files recorded under iteration 0. It uses the same view
        /// lookup, return codes and rethrow behaviour as GetWorkflowHistoryView, and shows -- for
        /// empty start or end dates.
        /// </summary>
        public int GetWorkflowHistoryViewWithFiles(string packageID, string definitionID, out List<WfHistoryData> viewDatasetJson)
        {
            int iReturn = -1;
            DataSet dset_HistoryView = null;
            string stringResponse = string.Empty;
            string viewID = string.Empty;
            string countsql = string.Empty;
            clientview obj_clientView = new clientview();
            viewDatasetJson = new List<WfHistoryData>();
            try
            {

                if (packageID != null && packageID != string.Empty)
                {
                    if (definitionID != null && definitionID != string.Empty)
                    {
                        obj_clientView.db = this.db;
                        obj_clientView.loggedinuser = this.obj_loggedinuser;
                        obj_clientView.addvariables("wf_packageid", packageID);
                        iReturn = obj_clientView.loadbytype(definitionID, "2");
                        if (iReturn == 0)
                        {
                            viewID = obj_clientView.id;
                            if (viewID != null && viewID != string.Empty)
                            {
                                iReturn = obj_clientView.load(viewID);
                                if (iReturn == 0)
                                {
                                    iReturn = obj_clientView.getviewdataset(true, 0, 0, ref countsql, ref dset_HistoryView, ref stringResponse);
                                    if (iReturn == 0)
                                    {
                                        if (dset_HistoryView != null)
                                        {
                                            if (dset_HistoryView.Tables[0].Rows.Count > 0)
                                            {
                                                // iCount gates the save-data lookup. While it is 0,
                                                // each row queries iteration 0 files added between
                                                // its start and end dates. The first row with an
                                                // empty end date raises it to 1, and every later row
                                                // takes the else branch without the lookup. Example:
                                                // rows R1 (ended), R2 (open) and R3 get lookups for
                                                // R1 and R2 only.
                                                int iCount = 0;
                                                for (int i = 0; i < dset_HistoryView.Tables[0].Rows.Count; i++)
                                                {
                                                    string workitemName = string.Empty;
                                                    string transitionName = string.Empty;
                                                    string startDate = string.Empty;
                                                    string endDate = string.Empty;
                                                    List<WfFileHistoy> workitemFiles = null;
                                                    // Column names carry their table prefix, such as
                                                    // workitem.actualstartdate, and must exist in the
                                                    // view's result, or the row access throws.
                                                    startDate = dset_HistoryView.Tables[0].Rows[i]["workitem.actualstartdate"].ToString();
                                                    endDate = dset_HistoryView.Tables[0].Rows[i]["workitem.actualenddate"].ToString();
                                                    if (iCount == 0)
                                                    {
                                                        int saveCount;
                                                        // startDate and endDate are the raw column texts,
                                                        // placed into CONVERT(datetime, ...) in the query,
                                                        // so their format must be one the database can
                                                        // parse.
                                                        iReturn = GetListFilesInSaveData(packageID, startDate.ToString(), endDate.ToString(), out saveCount, out workitemFiles);
                                                        if (endDate == null || endDate == string.Empty)
                                                        {
                                                            iCount = iCount + 1;
                                                        }
                                                        // Within this branch, a row is added only when the
                                                        // save-data lookup returned 0. Otherwise nothing is
                                                        // added for that row.
                                                        if (iReturn == 0)
                                                        {
                                                            // With no saved files, the row becomes a single
                                                            // entry that carries its own work item files.
                                                            if (saveCount == 0)
                                                            {

                                                                List<WfFileHistoy> workitemFilesSave = null;
                                                                WfHistoryData wfhisData = new WfHistoryData();
                                                                UserJson objUserStart = new UserJson();
                                                                objUserStart.db = db;
                                                                objUserStart.loggedinuser = obj_loggedinuser;
                                                                // -- marks a missing date. A present date is
                                                                // converted to ISO format through a UserJson created
                                                                // for this row.
                                                                if (startDate == null || startDate == "")
                                                                {
                                                                    wfhisData.startDate = "--";
                                                                }
                                                                else
                                                                {
                                                                    string value = startDate;
                                                                    string str_ConvertedDate = string.Empty;
                                                                    objUserStart.ConvertDateFormat(value, InputDateFormat.isodateformat, out str_ConvertedDate);
                                                                    wfhisData.startDate = str_ConvertedDate;
                                                                }
                                                                if (endDate == null || endDate == "")
                                                                {
                                                                    wfhisData.endDate = "--";
                                                                }
                                                                else
                                                                {
                                                                    string value = endDate;
                                                                    string str_ConvertedDate = string.Empty;
                                                                    objUserStart.ConvertDateFormat(value, InputDateFormat.isodateformat, out str_ConvertedDate);
                                                                    wfhisData.endDate = str_ConvertedDate;
                                                                }
                                                                wfhisData.activityName = dset_HistoryView.Tables[0].Rows[i]["workitem.name"].ToString();
                                                                wfhisData.transitionName = dset_HistoryView.Tables[0].Rows[i]["link.name"].ToString();
                                                                wfhisData.participantName = dset_HistoryView.Tables[0].Rows[i]["participant.fullname"].ToString();
                                                                // The work item id and the instance number are
                                                                // passed to GetListFilesInWorkitem as the work item
                                                                // and the iteration.
                                                                workitemName = dset_HistoryView.Tables[0].Rows[i]["workitem.workitemid"].ToString();
                                                                transitionName = dset_HistoryView.Tables[0].Rows[i]["workitem.instanceno"].ToString();

                                                                iReturn = GetListFilesInWorkitem(packageID, workitemName, transitionName, out workitemFilesSave);
                                                                // When the file lookup fails, the entry is still
                                                                // added, with fileList left at WfHistoryData's
                                                                // initial value.
                                                                if (iReturn == 0)
                                                                {
                                                                    wfhisData.fileList = workitemFilesSave;
                                                                }
                                                                viewDatasetJson.Add(wfhisData);
                                                            }
                                                            else if (saveCount > 0)
                                                            {
                                                                // Saved files found: a Save entry with activity
                                                                // Project Manager, empty dates and those files is
                                                                // added first. The row's own entry follows, built
                                                                // exactly as in the branch above, so the Save entry
                                                                // always precedes it.
                                                                WfHistoryData wfhisSave = new WfHistoryData();
                                                                wfhisSave.activityName = "Project Manager";
                                                                wfhisSave.transitionName = "Save";
                                                                wfhisSave.startDate = "";
                                                                wfhisSave.endDate = "";
                                                                wfhisSave.fileList = workitemFiles;
                                                                viewDatasetJson.Add(wfhisSave);
                                                                List<WfFileHistoy> workitemFilesSave = null;
                                                                WfHistoryData wfhisData = new WfHistoryData();
                                                                UserJson objUserStart = new UserJson();
                                                                objUserStart.db = db;
                                                                objUserStart.loggedinuser = obj_loggedinuser;
                                                                if (startDate == null || startDate == "")
                                                                {
                                                                    wfhisData.startDate = "--";
                                                                }
                                                                else
                                                                {
                                                                    string value = startDate;
                                                                    string str_ConvertedDate = string.Empty;
                                                                    objUserStart.ConvertDateFormat(value, InputDateFormat.isodateformat, out str_ConvertedDate);
                                                                    wfhisData.startDate = str_ConvertedDate;
                                                                }
                                                                if (endDate == null || endDate == "")
                                                                {
                                                                    wfhisData.endDate = "--";
                                                                }
                                                                else
                                                                {
                                                                    string value = endDate;
                                                                    string str_ConvertedDate = string.Empty;
                                                                    objUserStart.ConvertDateFormat(value, InputDateFormat.isodateformat, out str_ConvertedDate);
                                                                    wfhisData.endDate = str_ConvertedDate;
                                                                }
                                                                wfhisData.activityName = dset_HistoryView.Tables[0].Rows[i]["workitem.name"].ToString();
                                                                wfhisData.transitionName = dset_HistoryView.Tables[0].Rows[i]["link.name"].ToString();
                                                                wfhisData.participantName = dset_HistoryView.Tables[0].Rows[i]["participant.fullname"].ToString();
                                                                workitemName = dset_HistoryView.Tables[0].Rows[i]["workitem.workitemid"].ToString();
                                                                transitionName = dset_HistoryView.Tables[0].Rows[i]["workitem.instanceno"].ToString();

                                                                iReturn = GetListFilesInWorkitem(packageID, workitemName, transitionName, out workitemFilesSave);
                                                                if (iReturn == 0)
                                                                {
                                                                    wfhisData.fileList = workitemFilesSave;
                                                                }
                                                                viewDatasetJson.Add(wfhisData);
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Rows after the first open row get the same entry
                                                        // as above, without any save-data lookup.
                                                        List<WfFileHistoy> workitemFile = null;
                                                        WfHistoryData wfhisData = new WfHistoryData();
                                                        UserJson objUserStart = new UserJson();
                                                        objUserStart.db = db;
                                                        objUserStart.loggedinuser = obj_loggedinuser;
                                                        if (startDate == null || startDate == "")
                                                        {
                                                            wfhisData.startDate = "--";
                                                        }
                                                        else
                                                        {
                                                            string value = startDate;
                                                            string str_ConvertedDate = string.Empty;
                                                            objUserStart.ConvertDateFormat(value, InputDateFormat.isodateformat, out str_ConvertedDate);
                                                            wfhisData.startDate = str_ConvertedDate;
                                                        }
                                                        if (endDate == null || endDate == "")
                                                        {
                                                            wfhisData.endDate = "--";
                                                        }
                                                        else
                                                        {
                                                            string value = endDate;
                                                            string str_ConvertedDate = string.Empty;
                                                            objUserStart.ConvertDateFormat(value, InputDateFormat.isodateformat, out str_ConvertedDate);
                                                            wfhisData.endDate = str_ConvertedDate;
                                                        }
                                                        wfhisData.activityName = dset_HistoryView.Tables[0].Rows[i]["workitem.name"].ToString();
                                                        wfhisData.transitionName = dset_HistoryView.Tables[0].Rows[i]["link.name"].ToString();
                                                        wfhisData.participantName = dset_HistoryView.Tables[0].Rows[i]["participant.fullname"].ToString();
                                                        workitemName = dset_HistoryView.Tables[0].Rows[i]["workitem.workitemid"].ToString();
                                                        transitionName = dset_HistoryView.Tables[0].Rows[i]["workitem.instanceno"].ToString();

                                                        iReturn = GetListFilesInWorkitem(packageID, workitemName, transitionName, out workitemFile);
                                                        if (iReturn == 0)
                                                        {
                                                            wfhisData.fileList = workitemFile;
                                                        }
                                                        viewDatasetJson.Add(wfhisData);
                                                    }
                                                }

                                                dset_HistoryView.Clear();
                                                dset_HistoryView.Dispose();
                                            }
                                            dset_HistoryView = null;
                                        }
                                    }
                                    else
                                    {
                                        errorlogger.logmessage("GetWorkflowHistoryView : unable to get view dataset :" + iReturn);
                                    }
                                }
                                else
                                {
                                    errorlogger.logmessage("GetWorkflowHistoryView : unable to load view:" + iReturn);
                                }
                            }
                            else
                            {
                                iReturn = -1;
                                errorlogger.logmessage("GetWorkflowHistoryView : unable to load view by definition ID :" + iReturn);
                            }
                        }
                        else
                        {
                            errorlogger.logmessage("GetWorkflowHistoryView : View ID is null :" + iReturn);
                        }
                        obj_clientView.Dispose();
                        obj_clientView = null;
                    }
                    else
                    {
                        iReturn = 901101;
                    }
                }
                else
                {
                    iReturn = 903801;
                }
            }
            catch (Exception exception)
            {
                errorlogger.logmessage("GetWorkflowHistory :" + exception.Message);
                errorlogger.logerror(exception);
                errorlogger.logerror(exception, exception.StackTrace);
                throw exception;
            }
            return iReturn;
        }



        /// <summary>
        /// Lists the file history recorded for one work item iteration of a package, joined with
        /// portal_user for the uploader's last name. Each row's file version is loaded to get its
        /// title and version number. Rows whose version fails to load are skipped. The return code
        /// is that of the last load, or of the query when there are no rows. Exceptions are
        /// rethrown.
        /// </summary>
        private int GetListFilesInWorkitem(string packageID, string workitemID, string iteration, out List<WfFileHistoy> workitemFiles)
        {
            int iReturn = -1;
            workitemFiles = new List<WfFileHistoy>();
            string str_sql = string.Empty;
            DataSet resultSet = null;
            try
            {
                // All three values are escaped with EscapeSqlValue before being placed in quotes.
                // datadb prefixes both table names, and nolock is inserted after the first one.
                str_sql = "select * from " + obj_db.datadb + "wf_file_history " + obj_db.nolock + " inner join " + obj_db.datadb + "portal_user on portal_user.user_kid =wf_file_history.addedby  where  workitemid='" + EscapeSqlValue(workitemID) + "' and package_id='" + EscapeSqlValue(packageID) + "' and iteration='" + EscapeSqlValue(iteration) + "'";
                iReturn = obj_db.GetDataSet(str_sql, out resultSet);
                if (iReturn == 0)
                {
                    if (resultSet.Tables[0].Rows.Count > 0)
                    {
                        for (int count = 0; count < resultSet.Tables[0].Rows.Count; count++)
                        {
                            WfFileHistoy wfFile = new WfFileHistoy();
                            String fileVersionid = string.Empty;
                            fileVersionid = resultSet.Tables[0].Rows[count]["fileversionid"].ToString();
                            // A new sqlfileversion is created for each row, wired to this
                            // instance's db and user.
                            sqlfileversion obj_Filesversion = new sqlfileversion();
                            obj_Filesversion.db = this.obj_db;
                            obj_Filesversion.loggedinuser = this.obj_loggedinuser;
                            errorlogger.logmessage("Deleted File History Log Starts");
                            this.obj_db.logall();
                            iReturn = obj_Filesversion.load(fileVersionid);
                            errorlogger.logmessage("Deleted File History Log Ends");
                            if (iReturn == 0)
                            {
                                wfFile.fileName = obj_Filesversion.versiontitle;
                                wfFile.fileVersionNo = obj_Filesversion.versionno;
                                wfFile.fileType = resultSet.Tables[0].Rows[count]["filetype"].ToString();
                                wfFile.actionName = resultSet.Tables[0].Rows[count]["fileaction"].ToString();
                                // addeddate is passed on as the raw column text without date
                                // conversion, unlike the history start and end dates.
                                wfFile.uploadedDate = resultSet.Tables[0].Rows[count]["addeddate"].ToString();
                                wfFile.uploadedBy = resultSet.Tables[0].Rows[count]["user_lastname"].ToString();
                                workitemFiles.Add(wfFile);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                errorlogger.logmessage("GetListFilesInWorkitem :" + exception.Message);
                errorlogger.logerror(exception, exception.StackTrace);
                // Logged and rethrown, so GetWorkflowHistoryViewWithFiles ends in its own catch
                // block and rethrows again.
                throw exception;
            }
            return iReturn;
        }



        /// <summary>
        /// Lists iteration 0 file history of a package added between startData and endDate, or
        /// between startData and the database's current time when endDate is empty. fileCount is
        /// the number of rows the query returned, counted before any version is loaded, so it can
        /// exceed the entries in workitemFiles when a version fails to load.
        /// </summary>
        private int GetListFilesInSaveData(string packageID, string startData, string endDate, out int fileCount, out List<WfFileHistoy> workitemFiles)
        {
            int iReturn = -1;
            workitemFiles = new List<WfFileHistoy>();
            string str_sql = string.Empty;
            DataSet resultSet = null;
            fileCount = 0;
            try
            {


                // An open work item, meaning an empty end date, uses getDate() as the upper bound.
                // BETWEEN includes both bounds.
                if (endDate == null || endDate == string.Empty)
                {
                    str_sql = "select * from " + obj_db.datadb + "wf_file_history " + obj_db.nolock + " inner join " + obj_db.datadb + "portal_user on portal_user.user_kid =wf_file_history.addedby where  addeddate between CONVERT(datetime,'" + EscapeSqlValue(startData) + "') and getDate() and package_id='" + EscapeSqlValue(packageID) + "' and iteration='0'";
                }
                else
                {
                    str_sql = "select * from " + obj_db.datadb + "wf_file_history " + obj_db.nolock + " inner join " + obj_db.datadb + "portal_user on portal_user.user_kid =wf_file_history.addedby where  addeddate between CONVERT(datetime,'" + EscapeSqlValue(startData) + "') and CONVERT(datetime,'" + EscapeSqlValue(endDate) + "') and package_id='" + EscapeSqlValue(packageID) + "' and iteration='0'";
                }

                iReturn = obj_db.GetDataSet(str_sql, out resultSet);
                if (iReturn == 0)
                {
                    // fileCount is set only when the query succeeds. On failure it stays 0, and
                    // the caller adds no entry for that row.
                    fileCount = resultSet.Tables[0].Rows.Count;
                    if (resultSet.Tables[0].Rows.Count > 0)
                    {
                        for (int count = 0; count < resultSet.Tables[0].Rows.Count; count++)
                        {
                            WfFileHistoy wfFile = new WfFileHistoy();
                            String fileVersionid = string.Empty;
                            fileVersionid = resultSet.Tables[0].Rows[count]["fileversionid"].ToString();
                            sqlfileversion obj_Filesversion = new sqlfileversion();
                            obj_Filesversion.db = this.obj_db;
                            obj_Filesversion.loggedinuser = this.obj_loggedinuser;
                            iReturn = obj_Filesversion.load(fileVersionid);
                            if (iReturn == 0)
                            {
                                wfFile.fileName = obj_Filesversion.versiontitle;
                                wfFile.fileVersionNo = obj_Filesversion.versionno;
                                wfFile.fileType = resultSet.Tables[0].Rows[count]["filetype"].ToString();
                                wfFile.actionName = resultSet.Tables[0].Rows[count]["fileaction"].ToString();
                                wfFile.uploadedDate = resultSet.Tables[0].Rows[count]["addeddate"].ToString();
                                wfFile.uploadedBy = resultSet.Tables[0].Rows[count]["user_lastname"].ToString();
                                workitemFiles.Add(wfFile);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                errorlogger.logmessage("GetListFilesInSaveData :" + exception.Message);
                errorlogger.logerror(exception, exception.StackTrace);
                throw exception;
            }
            return iReturn;
        }

        /// <summary>
        /// This function return visible setting of column in grid
        /// </summary>
        /// <param name="viewId"></param>
        /// <param name="parameterId"></param>
        /// <param name="gridviewvisible"></param>
        /// <param name="paramVisible"></param>
        /// <param name="paramOrder"></param>
        /// <returns></returns>
        private int setColumnVisibleSetting(string viewId, string parameterId, bool gridviewvisible, out VisibleSetting paramVisible, out ViewOrder paramOrder)
        {
            // Reads the list and tile display settings of one view column from
            // portal_sys_view_display_parameter. Only the first matching row is used.
            int iReturn = -1;
            paramVisible = new VisibleSetting();
            paramOrder = new ViewOrder();
            string str_sql = string.Empty;
            DataSet ds = null;
            try
            {
                str_sql = "select showlistparam,showtileparam,orderlist,ordertile from " + obj_db.datadb + "portal_sys_view_display_parameter " + obj_db.nolock + " where view_id='" + EscapeSqlValue(viewId) + "' and parameter_id='" + EscapeSqlValue(parameterId) + "'";
                iReturn = obj_db.GetDataSet(str_sql, out ds);
                if (iReturn == 0)
                {
                    if (ds != null)
                    {
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            // A flag counts as shown only when its text is exactly 1. Any other
                            // value, including NULL, leaves the property as VisibleSetting
                            // initializes it.
                            if (ds.Tables[0].Rows[0]["showlistparam"].ToString() != null && ds.Tables[0].Rows[0]["showlistparam"].ToString() != string.Empty && ds.Tables[0].Rows[0]["showlistparam"].ToString() == "1")
                            {
                                paramVisible.listVisibility = true;
                            }
                            if (ds.Tables[0].Rows[0]["showtileparam"].ToString() != null && ds.Tables[0].Rows[0]["showtileparam"].ToString() != string.Empty && ds.Tables[0].Rows[0]["showtileparam"].ToString() == "1")
                            {
                                paramVisible.tileVisibility = true;
                            }
                            // An empty order value leaves the property at ViewOrder's initial
                            // value, while non-numeric text becomes 0. Example: orderlist 3 gives
                            // listOrder 3, and orderlist abc gives 0.
                            if (ds.Tables[0].Rows[0]["orderlist"].ToString() != null && ds.Tables[0].Rows[0]["orderlist"].ToString() != string.Empty)
                            {
                                int orderListValue = 0;
                                if (!Int32.TryParse(ds.Tables[0].Rows[0]["orderlist"].ToString(), out orderListValue))
                                {
                                    orderListValue = 0;
                                }
                                paramOrder.listOrder = orderListValue;
                            }
                            if (ds.Tables[0].Rows[0]["ordertile"].ToString() != null && ds.Tables[0].Rows[0]["ordertile"].ToString() != string.Empty)
                            {
                                int orderTileValue = 0;
                                if (!Int32.TryParse(ds.Tables[0].Rows[0]["ordertile"].ToString(), out orderTileValue))
                                {
                                    orderTileValue = 0;
                                }
                                paramOrder.tileOrder = orderTileValue;
                            }
                            // Grid visibility comes from the caller, which derives it from the
                            // header's hidden flag, not from this table.
                            if (gridviewvisible.ToString() != null && gridviewvisible.ToString() != string.Empty)
                            {
                                paramVisible.gridVisibility = gridviewvisible;
                            }
                        }
                        else
                        {
                            // With no row, the column still gets a full setting: grid visibility
                            // from the caller, list and tile hidden, and both orders 0. The null
                            // DataSet and failed query branches below do the same.
                            paramVisible.gridVisibility = gridviewvisible;
                            paramVisible.listVisibility = false;
                            paramVisible.tileVisibility = false;
                            paramOrder.listOrder = 0;
                            paramOrder.tileOrder = 0;
                        }
                    }
                    else
                    {
                        paramVisible.gridVisibility = gridviewvisible;
                        paramVisible.listVisibility = false;
                        paramVisible.tileVisibility = false;
                        paramOrder.listOrder = 0;
                        paramOrder.tileOrder = 0;
                    }
                }
                else
                {
                    paramVisible.gridVisibility = gridviewvisible;
                    paramVisible.listVisibility = false;
                    paramVisible.tileVisibility = false;
                    paramOrder.listOrder = 0;
                    paramOrder.tileOrder = 0;
                }
            }
            catch (Exception exception)
            {
                // Errors are logged. The out objects keep whatever was set, and the return is the
                // query's code, or -1 if the query itself threw.
                errorlogger.logmessage("Error in getting column visibility :" + iReturn);
                errorlogger.logerror(exception);
                errorlogger.logerror(exception, exception.Message);
            }
            return iReturn;
        }

        /// <summary>
        /// This function return thumb details of a given field
        /// </summary>
        /// <param name="viewId"></param>
        /// <param name="parameterId"></param>
        /// <param name="thumbDetails"></param>
        /// <returns></returns>
        private int GetThumbDetails(string viewId, string parameterId, out ThumbDeatils thumbDetails)
        {
            int iReturn = -1;
            // thumbDetails stays null unless a row is found, which is how GetViewHeader ends up
            // with null for columns that have no thumb settings.
            thumbDetails = null;
            String strSql = String.Empty;
            DataSet dset_thumbDetails = null;
            try
            {
                // The inner query joins this view's thumb settings for the column with
                // form_parameter on the default parameter, to get its element id. The outer left
                // join adds the collection attribute id of the column's own parameter, which reads
                // as empty text when there is none. Both ids are escaped.
                strSql = " select a.*,form_parameter.collection_attribute_id" +
                    " from ( select portal_sys_view_display_thumb.*,form_parameter.element_id as default_element_id" +
                    " from " + this.obj_db.datadb + "portal_sys_view_display_thumb inner join " + this.obj_db.datadb + "form_parameter" +
                    " on form_parameter.parameter_id = portal_sys_view_display_thumb.thumb_default_parameter_id " +
                    " and portal_sys_view_display_thumb.view_id = '" + EscapeSqlValue(viewId) + "'" +
                    " and thumb_parameter_id = '" + EscapeSqlValue(parameterId) + "' " +
                    " ) " +
                    " as a " +
                    " left outer join " + this.obj_db.datadb + " form_parameter" +
                    " on form_parameter.parameter_id = a.thumb_parameter_id " +
                    " where a.view_id = '" + EscapeSqlValue(viewId) + "'";
                iReturn = this.obj_db.GetDataSet(strSql, out dset_thumbDetails);
                if (iReturn == 0)
                {
                    if (dset_thumbDetails != null && dset_thumbDetails.Tables[0].Rows.Count > 0)
                    {
                        thumbDetails = new ThumbDeatils();
                        // Only the first row is read, even if several match.
                        thumbDetails.thumbField = dset_thumbDetails.Tables[0].Rows[0]["thumb_parameter_id"].ToString();
                        thumbDetails.defaultFormData = dset_thumbDetails.Tables[0].Rows[0]["default_element_id"].ToString();
                        thumbDetails.defaultFormElement = dset_thumbDetails.Tables[0].Rows[0]["thumb_default_parameter_id"].ToString();
                        thumbDetails.collectionAttributeId = dset_thumbDetails.Tables[0].Rows[0]["collection_attribute_id"].ToString();
                        string thumbOption = dset_thumbDetails.Tables[0].Rows[0]["thumb_option"].ToString();
                        int thumbOptionValue = 0;
                        // A thumb_option that is empty, NULL or non-numeric becomes 0.
                        if (!Int32.TryParse(thumbOption, out thumbOptionValue))
                        {
                            thumbOptionValue = 0;
                        }
                        thumbDetails.thumbOption = thumbOptionValue;
                    }
                }
            }
            catch (Exception exception)
            {
                // Failures are logged. The return code is the query's, or -1 when the query threw,
                // and thumbDetails may then be null or partly filled.
                errorlogger.logerror(exception);
            }
            return iReturn;
        }


        /// <summary>
        /// To create external view
        /// </summary>
        /// <param name="name"></param>
        /// <param name="id"></param>
        /// <param name="labelid"></param>
        /// <param name="viewId"></param>
        /// <returns></returns>
        public int CreateExternalView(string name, string id, string labelid, out string viewId)
        {
            // Copies a template view into a new external view. The template's settings come from
            // portal_sys_views under a fixed view id, and its XML is personalised with name and
            // id. The view is added to the version that appl_link_data links to that id,
            // published, and attached to tree label labelid. viewId is set once addview succeeds,
            // even if later steps fail. The return code is that of the last step run.
            int iReturn = -1;

            string strSql = string.Empty;
            string strObjectType = string.Empty;
            string strItemId = string.Empty;
            string strRxXml = string.Empty;
            int int_openin = 0;
            int int_access_type = 0;
            int int_sqltype = 0;
            int int_disableexporttoexcel = 0;
            string verId = string.Empty;
            Fendetec.Application.view obj_view = new Fendetec.Application.view();
            DataSet ds = new DataSet();
            viewId = string.Empty;
            try
            {
                // The template's object type, item id, XML and four integer options are reused.
                // Options that do not parse stay 0.
                strSql = "select object_type, item_id, rs_xml, openin, sqltype, access_type, disableexporttoexcel from " + db.datadb + " portal_sys_views " + db.nolock + " where view_id = '001KM1J1K6B9W3TCVIP8ABQPVLIZA8'";
                iReturn = db.GetDataSet(strSql, out ds);

                // ds.Tables[0] is indexed after this check, so a result with no tables throws and
                // is logged. With no template row, the later steps still run with empty values,
                // and the XML step then yields an empty string.
                if (ds.Tables != null)
                {
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        // If several rows match, the last row's values are used.
                        foreach (DataRow drow in ds.Tables[0].Rows)
                        {
                            strObjectType = drow["object_type"].ToString();
                            strItemId = drow["item_id"].ToString();
                            strRxXml = drow["rs_xml"].ToString();
                            Int32.TryParse(drow["openin"].ToString(), out int_openin);
                            Int32.TryParse(drow["sqltype"].ToString(), out int_sqltype);
                            Int32.TryParse(drow["disableexporttoexcel"].ToString(), out int_disableexporttoexcel);
                            Int32.TryParse(drow["access_type"].ToString(), out int_access_type);
                        }
                    }

                    // Get Process App
                    strSql = "select version_id from " + db.datadb + " appl_link_data " + db.nolock + " where link_data= '001KM1J1K6B9W3TCVIP8ABQPVLIZA8'";
                    // GetSingleValue reads one value into verId. The version is then loaded by
                    // that id and addview is called on it.
                    iReturn = db.GetSingleValue(strSql, 0, ref verId);

                    // Update XML
                    strRxXml = GetUpdatedXml(name, id, strRxXml);

                    // Create View
                    Fendetec.Application.version obj_version = new version();
                    obj_version.db = db;
                    obj_version.loggedinuser = loggedinuser;
                    obj_version.load(verId);
                    // name is passed in two argument positions, and the remaining literals fix the
                    // other addview options. obj_view receives the new view.
                    iReturn = obj_version.addview(strObjectType, strItemId, loggedinuser.user_kid, name, String.Empty, 1, String.Empty, 0, 1, 0, 0, String.Empty, 0, 1, name, String.Empty, String.Empty, strRxXml, String.Empty, int_openin, 0, 0, 0, "", "", "", "", 0, 1, int_sqltype, "", 0, int_access_type, int_disableexporttoexcel, 0, ref obj_view);

                    if (iReturn == 0)
                    {
                        viewId = obj_view.id;
                        // The personalised XML is stored as the view's temporary XML before
                        // publishexternalview runs. Its code is replaced by the publish result, so
                        // only publishing decides whether the label step runs.
                        iReturn = obj_view.updateviewtempxml(strRxXml);
                        iReturn = obj_view.publishexternalview();
                        if (iReturn == 0)
                        {
                            Fendetec.Application.treelabel objTreeLabel = new treelabel();
                            objTreeLabel.db = db;
                            objTreeLabel.loggedinuser = loggedinuser;
                            iReturn = objTreeLabel.load(labelid);
                            // In this path, the method's return code is the result of adding the
                            // new view to the loaded label with type "2101".
                            iReturn = objTreeLabel.addobject(viewId, "2101");
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                errorlogger.logerror(exception);
            }
            finally
            {
                // The finally block disposes the new view object and the template DataSet on every
                // path, including after an exception.
                obj_view.Dispose();
                obj_view = null;
                ds.Dispose();
                ds = null;
            }
            return iReturn;
        }

        /// <summary>
        /// To create xml for external view based on mswl xml
        /// </summary>
        /// <param name="name"></param>
        /// <param name="id"></param>
        /// <param name="xml"></param>
        /// <returns></returns>
        private string GetUpdatedXml(string name, string id, string xml)
        {
            XmlDocument xmlInnerWorkDoc = new XmlDocument();
            // Clearing XmlResolver stops LoadXml from resolving external DTDs or entities.
            xmlInnerWorkDoc.XmlResolver = null;
            string str_outputxml = string.Empty;

            try
            {
                // Makes three edits to the model XML. {AttributeId} in model/Query/CommandText
                // becomes the escaped id, so O'x becomes O''x. model/datasetname becomes name.
                // {collection_name} in the collectionName field's DisplayName becomes name. A
                // missing node gives a null reference, which is logged, and an empty string is
                // returned.
                xmlInnerWorkDoc.LoadXml(xml);
                XmlNode querystmt = xmlInnerWorkDoc.SelectSingleNode("model/Query/CommandText");
                querystmt.InnerText = querystmt.InnerText.Replace("{AttributeId}", EscapeSqlValue(id));
                xmlInnerWorkDoc.SelectSingleNode("model/datasetname").InnerText = name;
                XmlNode CollectionNameColumn = xmlInnerWorkDoc.SelectSingleNode("model/Fields/Field[@Name='collectionName']/DisplayName");
                CollectionNameColumn.InnerText = CollectionNameColumn.InnerText.Replace("{collection_name}", name);
                str_outputxml = xmlInnerWorkDoc.OuterXml.ToString();
                return str_outputxml;
            }
            catch (Exception exception)
            {
                errorlogger.logerror(exception);
                return str_outputxml;
            }
            finally
            {
                xmlInnerWorkDoc = null;
            }
        }

        /// <summary>
        /// To escape a value placed inside single quotes in a query or filter
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSqlValue(string value)
        {
            // Doubles every single quote, the convention for a quote inside a quoted literal in
            // SQL and DataTable filters. Example: a'b'c becomes a''b''c. null passes through as
            // null. The surrounding quotes are added by the callers.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Runs Dispose(true) and suppresses finalization, so ~ViewJson runs only for instances
        /// that were never disposed.
        /// </summary>
        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The finalizer calls Dispose(false), which changes nothing.
        /// </summary>
        ~ViewJson()
        {
            Dispose(false);
        }


    }
}
