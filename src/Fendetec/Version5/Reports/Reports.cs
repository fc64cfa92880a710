/*
 * Builds chart data for the uploaded files of an application and for the requests, activities and
 * turnaround times of a workflow definition. Each report follows the same path: a private method
 * concatenates SQL text, runs it through the db object and returns a DataSet, and a public method
 * walks the rows of that DataSet's first table and copies or aggregates the values into arrays,
 * lists or a StatusReportData. The db object and the logged in user must both be assigned through
 * the properties before any report method is called, because the queries read database prefixes,
 * the nolock hint and tenant ids from them. Every method returns an integer status that callers
 * compare with Constants.RETURN_SUCCESS. Exceptions are logged and not rethrown, so a failure
 * shows up only as the status value that was current when the exception was raised.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

//added namespaces
using Fendetec.Security;
using Fendetec.Util;

namespace Fendetec.Version5.Reports
{
    /// <summary>
    /// Builds the report data of applications and workflow definitions
    /// </summary>
    public class Reports
    {
        /// <summary>
        /// Database access object. It supplies the datadb and logdb name prefixes, the nolock hint
        /// text, the locale, the date format and one of the two tenant ids that are concatenated
        /// into the queries. It also runs the queries through GetDataSet and GetSingleValue.
        /// </summary>
        private karomidb obj_db;
        /// <summary>
        /// Current user. Its tenantid is the second tenant filter, and most queries use it together
        /// with obj_db.tenantid.
        /// </summary>
        private user obj_user;
        /// <summary>
        /// Set only by Dispose(true), so any Dispose call after the first one does nothing.
        /// </summary>
        private bool IsDisposed = false;

        /// <summary>
        /// constructor to create a new instance of the Reports class
        /// </summary>
        public Reports()
        {
        }

        /// <summary>
        /// gets or sets the db object.
        /// </summary>
        /// <value>db object</value>
        public karomidb db
        {
            // Must be assigned before any report method is called. GetLast12MonthList reads its
            // locale outside a try block, and every query string is built from its prefixes and
            // nolock text.
            set
            {
                obj_db = value;
            }
            get
            {
                return obj_db;
            }
        }

        /// <summary>
        /// gets logged in user
        /// </summary>
        /// <value>logged in user</value>
        public user loggedinuser
        {
            // Must be assigned before any report method that filters by user tenant is called.
            // GetFormDataTableName builds its query outside its try block, so a null user makes it
            // throw into the caller's try block instead of being logged there.
            set
            {
                obj_user = value;
            }
            get
            {
                return obj_user;
            }
        }

        /// <summary>
        /// Escapes a value that is placed inside a quoted sql string.
        /// </summary>
        /// <param name="value">value</param>
        /// <returns>escaped value</returns>
        private static string EscapeSqlValue(string value)
        {
            // A null value passes through unchanged. When the result is concatenated into a query
            // with +, null adds nothing, so the literal becomes two adjacent quotes.
            if (value == null)
            {
                return null;
            }
            // Doubling each single quote keeps the value inside its surrounding quoted SQL
            // literal. For example, O'Neil becomes O''Neil. Other characters pass through
            // unchanged.
            return value.Replace("'", "''");
        }

        /// <summary>
        /// This method will Get Files Uploaded Report.
        /// </summary>
        /// <param name="applicationId">Application Id</param>
        /// <param name="monthList">month list</param>
        /// <param name="filesData">files data</param>
        /// <returns>returns zero on success</returns>
        public int GetFilesUploadedReport(string applicationId, out string[] monthList, out int[] filesData)
        {
            // Starts as failure, and each later step overwrites it. The value returned is
            // therefore the code from the last step that ran, or the code current when an
            // exception was raised.
            int returnValue = -1;
            monthList = null;
            string formTableName = string.Empty;
            DataSet fileData = null;
            // One slot per month label. Each slot stays 0 unless a query row with the same label
            // is found, so months without uploads report 0.
            filesData = new int[12];
            string fromDate = string.Empty;
            string toDate = string.Empty;
            try
            {
                // Must run first, because it produces both the twelve labels that filesData is
                // aligned with and the two date strings that bound the count query.
                returnValue = GetLast12MonthList(out monthList, out fromDate, out toDate);
                if (returnValue == Constants.RETURN_SUCCESS)
                {
                    // The form data table name is needed because the count query joins that table
                    // to exclude files whose asset version name belongs to a system asset.
                    returnValue = GetFormDataTableName(applicationId, out formTableName);
                    // If either date string is empty, the count query is skipped. The method then
                    // returns whatever code the table lookup produced, with filesData left at all
                    // zeros.
                    if (returnValue == Constants.RETURN_SUCCESS && fromDate != null && fromDate != string.Empty
                        && toDate != null && toDate != string.Empty)
                    {
                        // fromDate holds today and toDate holds the date eleven months back. The
                        // query therefore places toDate first in its BETWEEN clause so that the
                        // earlier bound comes first.
                        returnValue = GetFilesCountMonthWise(applicationId, formTableName, fromDate, toDate, out fileData);
                        if (returnValue == Constants.RETURN_SUCCESS && fileData != null)
                        {
                            if (monthList.Length > 0)
                            {
                                // For each label, every result row is scanned. A row is copied
                                // into the slot whose label equals its dmonth string exactly, so
                                // the position in the array comes from the label, not from the row
                                // order.
                                for (int i = 0; i < monthList.Length; i++)
                                {
                                    if (fileData.Tables[Constants.TABLE_FIRST].Rows.Count > Constants.COUNT_ZERO)
                                    {
                                        for (int j = 0; j < fileData.Tables[Constants.TABLE_FIRST].Rows.Count; j++)
                                        {
                                            // Exact string comparison: the query's rebuilt dmonth
                                            // text must have the same month abbreviation, spacing
                                            // and year as the label. A row whose text differs in
                                            // any character is silently ignored.
                                            if (monthList[i] ==
                                                fileData.Tables[Constants.TABLE_FIRST].Rows[j]["dmonth"].ToString())
                                            {
                                                // Example: if monthList[11] is the current month's
                                                // label and a row carries the same dmonth with total
                                                // 14, then filesData[11] becomes 14. If two rows
                                                // matched one label, the later row would overwrite
                                                // the earlier one.
                                                filesData[i] = Convert.ToInt32(fileData.Tables[Constants.TABLE_FIRST].Rows[j]["total"]);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                returnValue = -1;
                            }
                            // Drops the reference to the DataSet once its values have been copied
                            // into filesData.
                            fileData = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown. The caller receives the code from the
                // last completed step, and filesData keeps any slots filled before the failure.
                errorlogger.logerror(ex, "Fendetec.Version5.Reports.GetLast12MonthList : " + ex.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// This method will Get Last 12 Month List.
        /// </summary>
        /// <param name="monthList">month list</param>
        /// <param name="dbFromDate">database from date</param>
        /// <param name="dbToDate">database todate</param>
        /// <returns>returns zero on success</returns>
        private int GetLast12MonthList(out string[] monthList, out string dbFromDate, out string dbToDate)
        {
            // Always twelve entries. Slot 0 ends up holding the oldest month and slot 11 the
            // current month.
            int returnValue = -1;
            monthList = new string[12];

            dbFromDate = string.Empty;
            dbToDate = string.Empty;
            DateTime lastDate;
            string locale = obj_db.locale;

            // indexListTo is the month offset from now, starting at 0 and moving backwards.
            // monthCount is the slot being written, walking from 11 down to 0.
            int indexListTo = 0;
            int monthCount = 11;

            try
            {
                // The culture comes from the db object's locale. Passing false builds it without
                // the machine user's overrides.
                DateTimeFormatInfo dtFormat = new CultureInfo(locale, false).DateTimeFormat;
                // currentDate is today's date at midnight. It becomes the later bound of the
                // range.
                DateTime currentDate = Convert.ToDateTime(DateTime.Today, dtFormat);

                lastDate = Convert.ToDateTime(DateTime.Today, dtFormat);
                // The range starts on the same day of the month eleven months earlier, not on the
                // first of that month. As a result, the oldest label only covers the part of its
                // month from that day onwards.
                lastDate = lastDate.AddMonths(-11);

                // Converts both bounds to database date strings using the db object's date format
                // and locale. Only the status of the second conversion is kept in returnValue.
                returnValue = date.systemtodb(currentDate, obj_db.DbDateFormat, obj_db.locale, ref dbFromDate);
                returnValue = date.systemtodb(lastDate, obj_db.DbDateFormat, obj_db.locale, ref dbToDate);

                // Worked trace: at i = 0, slot 11 gets offset 0 (this month). At i = 1, the offset
                // becomes -1 and slot 10 gets last month. At i = 11, the offset is -11 and slot 0
                // gets the oldest month. The labels therefore read oldest first.
                for (int i = 0; i <= 11; i++)
                {
                    // Skips the decrement on the first pass so that slot 11 gets offset 0, the
                    // current month.
                    if (i != 0)
                    {
                        indexListTo--;
                    }

                    // Each label is the abbreviated month name, a space and the four digit year,
                    // taken from DateTime.Now and formatted with the thread's current culture
                    // rather than the db locale. The report methods match these labels against the
                    // dmonth column text.
                    monthList[monthCount] = DateTime.Now.AddMonths(indexListTo).ToString("MMM") + " " + DateTime.Now.AddMonths(indexListTo).ToString("yyyy");
                    monthCount--;
                }
            }
            catch (Exception ex)
            {
                // On an exception, monthList keeps the labels written so far, and any unwritten
                // slots stay null.
                errorlogger.logerror(ex, "Fendetec.Version5.Reports.GetLast12MonthList : " + ex.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// This method will Get Form Data TableName.
        /// </summary>
        /// <param name="applicationId">application id</param>
        /// <param name="formTableName">form tablename</param>
        /// <returns>return zero on success</returns>
        private int GetFormDataTableName(string applicationId, out string formTableName)
        {
            int returnValue = -1;
            formTableName = string.Empty;
            string qryGetFormTable = string.Empty;
            // Built outside the try block, so a null db object or user throws into the caller. The
            // joins run from the application's content type map, through the content type items,
            // to the form version of each item, filtered by the user's tenant. table_name is the
            // only column selected.
            qryGetFormTable = "select table_name from " + obj_db.datadb + "application_contenttype_map " +
                              "inner join " + obj_db.datadb + "kb_contenttype_items " + obj_db.nolock + " " +
                              "on kb_contenttype_items.content_typeid=application_contenttype_map.contenttypeid and applicationid='" + EscapeSqlValue(applicationId) + "' " +
                              "inner join " + obj_db.datadb + "form_version " + obj_db.nolock + " on form_version.version_id=kb_contenttype_items.item_id and " +
                              "application_contenttype_map.tenantid='" + obj_user.tenantid + "' ";

            try
            {
                // GetSingleValue fills formTableName from the result. This name is later inserted
                // into the count query as a table name.
                returnValue = obj_db.GetSingleValue(qryGetFormTable, Constants.FIRST_INDEX, ref formTableName);
            }
            catch (Exception ex)
            {
                // formTableName stays empty when the lookup throws.
                errorlogger.logerror(ex, "Fendetec.Version5.Reports.GetFormDataTableName : " + ex.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// This method will get Files Count Month Wise
        /// </summary>
        /// <param name="applicationId">application id</param>
        /// <param name="formTableName">form table name</param>
        /// <param name="fromDate">from date</param>
        /// <param name="toDate">to date</param>
        /// <param name="fileData">files data</param>
        /// <returns>returns zero on success</returns>
        private int GetFilesCountMonthWise(string applicationId, string formTableName, string fromDate, string toDate, out DataSet fileData)
        {
            int returnValue = -1;
            fileData = null;
            string qryGetFilesCount = string.Empty;

            try
            {
                // Counts files per month. The joins chain the application's primary repository,
                // box and folder, then files with binflag 0, then the portal_date row whose sdate
                // to edate range contains the file's added date. Next come content data links of
                // item type '2002', the form data master, and the form data table. Rows are kept
                // only when the table's assetversionname is set and is not the name of a system
                // asset. The dmonth column is rebuilt from the leading characters and the last
                // five characters of portal_date.dmonth, so that it compares equal to the labels.
                qryGetFilesCount = "select   SUBSTRING(portal_date.dmonth,0,4)+''+RIGHT(portal_date.dmonth,5) as 'dmonth',count(kb_file.fileid) total from " +
                obj_db.datadb + "appl_version " +
                "inner join " + obj_db.datadb + "appl_primary_repository on appl_primary_repository.appl_version_id=appl_version.version_id and appl_version.appl_id= '" + EscapeSqlValue(applicationId) + "' " +
                "inner join  " + obj_db.datadb + "kb_repository   " + obj_db.nolock + " on appl_primary_repository.repository_id= kb_repository.repository_id  and  " +
                "appl_primary_repository.tenant_id='" + obj_db.tenantid + "' " +
                "inner join " + obj_db.datadb + "kb_box " + obj_db.nolock + "  on appl_primary_repository.box_id=kb_box.box_id " +
                "inner join " + obj_db.datadb + "kb_folder " + obj_db.nolock + "  on kb_folder.box_id=kb_box.box_id and kb_folder.folderid= appl_primary_repository.folder_id " +
                "inner join " + obj_db.datadb + "kb_file  " + obj_db.nolock + "   on kb_file.folderid=kb_folder.folderid and kb_file.binflag= 0  " +
                "inner join " + obj_db.datadb + "portal_date   " + obj_db.nolock + "  on(kb_file.added_date between portal_date.sdate and portal_date.edate) " +
                "inner join " + obj_db.datadb + "kb_contentdatalink " + obj_db.nolock + " on kb_contentdatalink.item_id= kb_file.fileid and kb_contentdatalink.repository_id=appl_primary_repository.repository_id and item_type='2002' " +
                "inner join " + obj_db.datadb + "form_data_master  on form_data_master.master_id=kb_contentdatalink.master_id " +
                "inner join " + obj_db.datadb + formTableName + " " + obj_db.nolock + " on form_data_master.form_data_id=" + formTableName + ".form_data_id and " +
                formTableName + ".assetversionname is not null and " +
                formTableName + ".assetversionname not in (select asset_version.assetname from asset_version " +
                "inner join asset_master on asset_version.assetid=asset_master.assetid and asset_master.issystem = 1 " +
                " ) " +
                " where (kb_file.added_date between '" + EscapeSqlValue(toDate) + "' and '" + EscapeSqlValue(fromDate) + "') and kb_box.tenant_id='" + obj_user.tenantid + "' group by portal_date.dmonth";

                // The first table of fileData holds one row per portal_date month with its dmonth
                // text and file total.
                returnValue = obj_db.GetDataSet(qryGetFilesCount, out fileData);
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "Fendetec.Version5.Reports.GetFilesCountMonthWise : " + ex.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// This method will get Request Count Month Wise.
        /// </summary>
        /// <param name="definitionId">definition id</param>
        /// <param name="fromDate">from date</param>
        /// <param name="toDate">to date</param>
        /// <param name="requestData">request data</param>
        /// <returns>returns zero on success</returns>
        private int GetRequestCountMonthWise(string definitionId, string fromDate, string toDate, out DataSet requestData)
        {
            int returnValue = -1;
            requestData = null;
            string qryGetFilesCount = string.Empty;

            try
            {
                // Counts the definition's packages created within each portal_date month, limited
                // to the date range and the user's tenant. Because the join is an inner join, the
                // definition_id condition in its ON clause filters rows just as a WHERE clause
                // would. dmonth is rebuilt in the same way as in the file count query, so the
                // labels can match it.
                qryGetFilesCount = "select SUBSTRING(portal_date.dmonth, 0, 4)+'' + RIGHT(portal_date.dmonth, 5) as 'dmonth',count(wf_package.package_id) total " +
                                "from " + obj_db.datadb + "wf_package " + obj_db.nolock +
                                " inner join " + obj_db.datadb + "portal_date " + obj_db.nolock + " on definition_id = '" + EscapeSqlValue(definitionId) + "' " +
                                "and(wf_package.package_createddate between portal_date.sdate and portal_date.edate) " +
                                " where (wf_package.package_createddate between '" + EscapeSqlValue(toDate) + "' and '" + EscapeSqlValue(fromDate) + "') and wf_package.tenant_id='" + obj_user.tenantid + "' group by portal_date.dmonth";

                // The first table of requestData holds one row per month that has at least one
                // package.
                returnValue = obj_db.GetDataSet(qryGetFilesCount, out requestData);
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "Fendetec.Version5.Reports.GetRequestCountMonthWise : " + ex.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// This method will Get Request Created In Definition Report.
        /// </summary>
        /// <param name="definitionId">definition id</param>
        /// <param name="monthList">month list</param>
        /// <param name="requestCountData">requestCount Data</param>
        /// <returns>returns zero on success</returns>
        public int GetRequestCreatedInDefinitionReport(string definitionId, out string[] monthList, out int[] requestCountData)
        {
            int returnValue = -1;
            monthList = null;
            DataSet requestData = null;
            // Twelve zeros, aligned with the labels. Months without packages stay 0.
            requestCountData = new int[12];
            string fromDate = string.Empty;
            string toDate = string.Empty;
            try
            {
                // Provides both the labels and the bounds of the date range, so it must run before
                // the count query.
                returnValue = GetLast12MonthList(out monthList, out fromDate, out toDate);
                if (returnValue == Constants.RETURN_SUCCESS)
                {
                    // This report needs no form table lookup. It uses only the date range from
                    // GetLast12MonthList.
                    returnValue = GetRequestCountMonthWise(definitionId, fromDate, toDate, out requestData);
                    if (returnValue == Constants.RETURN_SUCCESS && requestData != null)
                    {
                        if (monthList.Length > 0)
                        {
                            // Uses the same label matching as the files report: each label scans
                            // all rows and takes the total of the row whose dmonth text is equal
                            // to it.
                            for (int i = 0; i < monthList.Length; i++)
                            {
                                if (requestData.Tables[Constants.TABLE_FIRST].Rows.Count > Constants.COUNT_ZERO)
                                {
                                    for (int j = 0; j < requestData.Tables[Constants.TABLE_FIRST].Rows.Count; j++)
                                    {
                                        if (monthList[i] ==
                                            requestData.Tables[Constants.TABLE_FIRST].Rows[j]["dmonth"].ToString())
                                        {
                                            // Example: if the row labelled like monthList[0] has
                                            // total 5, then requestCountData[0] becomes 5. All
                                            // other slots keep their previous values.
                                            requestCountData[i] = Convert.ToInt32(requestData.Tables[Constants.TABLE_FIRST].Rows[j]["total"]);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            returnValue = -1;
                        }
                        // Drops the DataSet reference after its totals have been copied.
                        requestData = null;
                    }
                }
            }
            catch (Exception ex)
            {
                // The status from the last completed step is returned, and any counts already
                // copied remain in place.
                errorlogger.logerror(ex, "Fendetec.Version5.Reports.GetRequestCreatedInDefinitionReport : " + ex.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// This method will Get Request By Status.
        /// </summary>
        /// <param name="definitionId">definition id</param>
        /// <param name="requestData">request data</param>
        /// <returns>returns zero on success</returns>
        public int GetRequestByStatus(string definitionId, out DataSet requestData)
        {
            int returnValue = -1;
            requestData = null;
            string qryGetFilesCount = string.Empty;

            try
            {
                // Groups the definition's packages for the user's tenant by package_status. The
                // percentage is computed as count times 100 divided by the number of packages of
                // the definition, using integer arithmetic. Example: with groups of 3 and 5 out of
                // 8 packages, the percentages are 300 / 8 = 37 and 500 / 8 = 62. Because each
                // value is truncated, the percentages can add up to less than 100.
                qryGetFilesCount = "select Count(package_id) as package_count,Count(package_id)* 100 / (Select Count(*) From " + obj_db.datadb + "wf_package " + obj_db.nolock + " where definition_id='" + EscapeSqlValue(definitionId) + "' ) as package_percentage,package_status " +
                                "from " + obj_db.datadb + "wf_package " + obj_db.nolock + " where definition_id='" + EscapeSqlValue(definitionId) + "' and wf_package.tenant_id='" + obj_user.tenantid + "' group by package_status ";

                // The first table of requestData has the columns package_count, package_percentage
                // and package_status.
                returnValue = obj_db.GetDataSet(qryGetFilesCount, out requestData);
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "Fendetec.Version5.Reports.GetRequestByStatus : " + ex.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// This method will Get Request Based On Status Report.
        /// </summary>
        /// <param name="definitionId">definition id</param>
        /// <param name="packageStatusList">packageStatus List</param>
        /// <returns>returns zero on success</returns>
        public int GetRequestBasedOnStatusReport(string definitionId, out List<StatusReportData> packageStatusList)
        {
            int returnValue = -1;
            DataSet requestData = null;
            // The list is created before the query runs, so the caller receives an empty list
            // rather than null when the query fails or returns no rows.
            packageStatusList = new List<StatusReportData>();
            try
            {
                returnValue = GetRequestByStatus(definitionId, out requestData);
                if (returnValue == Constants.RETURN_SUCCESS && requestData != null)
                {
                    if (requestData.Tables[Constants.TABLE_FIRST].Rows.Count > Constants.COUNT_ZERO)
                    {
                        for (int i = 0; i < requestData.Tables[Constants.TABLE_FIRST].Rows.Count; i++)
                        {
                            int packageCount;
                            int packagePercentage;

                            // One StatusReportData object per status group. statusName is not set
                            // by this report.
                            StatusReportData obj_statusReport = new StatusReportData();

                            // package_status is copied as text. A DBNull status becomes an empty
                            // string.
                            obj_statusReport.statusId = requestData.Tables[Constants.TABLE_FIRST].Rows[i]["package_status"].ToString();

                            // A count that does not parse as an integer leaves packageCount at its
                            // default value. The other fields are still filled.
                            if (int.TryParse(requestData.Tables[Constants.TABLE_FIRST].Rows[i]["package_count"].ToString(), out packageCount))
                            {
                                obj_statusReport.packageCount = packageCount;
                            }

                            // The percentage is already computed by the query and is only parsed
                            // here. A value that does not parse leaves the field at its default.
                            if (int.TryParse(requestData.Tables[Constants.TABLE_FIRST].Rows[i]["package_percentage"].ToString(), out packagePercentage))
                            {
                                obj_statusReport.packagePercentage = packagePercentage;
                            }

                            packageStatusList.Add(obj_statusReport);
                            // Clearing the local variable only drops this reference. The list
                            // still holds the object.
                            obj_statusReport = null;
                        }
                    }
                    // Drops the DataSet reference once all rows have been copied into the list.
                    requestData = null;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "Fendetec.Version5.Reports.GetRequestBasedOnStatusReport : " + ex.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// This method will Get Metadata Collection List in Application
        /// </summary>
        /// <param name="applicationId">application Id</param>
        /// <param name="metadataCollectionData">metadataCollectionData</param>
        /// <returns>returns zero on success</returns>
        private int GetMetadataCollectionListinApplication(string applicationId, out DataSet metadataCollectionData)
        {
            int returnValue = -1;
            metadataCollectionData = null;
            string qryGetCollectionDetails = string.Empty;
            try
            {
                // Returns one row for each form parameter flagged as both an attribute and a
                // collection, across every content type mapped to the application. Each row
                // carries the parameter's column name, element id and parent, the form version's
                // table name, and the attribute id and display name of the collection.
                // IsCollectionInApplication reruns this same query to check a caller's selection.
                qryGetCollectionDetails = "select form_parameter.column_name,form_parameter.element_id,form_version.table_name,portal_collection_attribute_master.displayname,portal_collection_attribute_master.attribute_id,form_parameter.parent " +
                            "from " + obj_db.datadb + "application_contenttype_map " +
                            "inner join " + obj_db.datadb + "kb_contenttype_items " + obj_db.nolock + " " +
                            "on application_contenttype_map.contenttypeid=kb_contenttype_items.content_typeid and application_contenttype_map.applicationid='" + EscapeSqlValue(applicationId) + "' " +
                            "inner join " + obj_db.datadb + "form_parameter " + obj_db.nolock + " " +
                            "on kb_contenttype_items.item_id=form_parameter.form_version_id and isattribute=1 and iscollection=1 " +
                            "inner join " + obj_db.datadb + "portal_collection_attribute_master " + obj_db.nolock + " " +
                            "on attribute_id=form_parameter.collection_attribute_id " +
                            "inner join " + obj_db.datadb + "form_version " + obj_db.nolock + " on form_version.version_id=form_parameter.form_version_id ";

                // The first table of metadataCollectionData is read by both
                // GetMetadataCollectionAttributeInApplication and IsCollectionInApplication.
                returnValue = obj_db.GetDataSet(qryGetCollectionDetails, out metadataCollectionData);
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "Fendetec.Version5.Reports.GetMetadataCollectionListinApplication : " + ex.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// This method will Get Metadata Collection Attribute In Application.
        /// </summary>
        /// <param name="applicationId">application id</param>
        /// <param name="metadataAttributeList">metadata AttributeList</param>
        /// <returns>returns zero on success</returns>
        public int GetMetadataCollectionAttributeInApplication(string applicationId, out List<MetadataCollection> metadataAttributeList)
        {
            int returnValue = -1;
            DataSet metadataCollectionData = null;
            // The list is created up front, so the caller always receives a list, which is empty
            // on failure or when no rows are returned.
            metadataAttributeList = new List<MetadataCollection>();
            try
            {
                returnValue = GetMetadataCollectionListinApplication(applicationId, out metadataCollectionData);
                if (returnValue == Constants.RETURN_SUCCESS && metadataCollectionData != null)
                {
                    if (metadataCollectionData.Tables[Constants.TABLE_FIRST].Rows.Count > Constants.COUNT_ZERO)
                    {
                        for (int i = 0; i < metadataCollectionData.Tables[Constants.TABLE_FIRST].Rows.Count; i++)
                        {
                            MetadataCollection obj_metadata = new MetadataCollection();

                            // Copies the fields that GetFilesCountUsingCollection later needs:
                            // attributeId, columnName, elementId and tableName. attributeName
                            // carries the display name for the caller.
                            obj_metadata.attributeId = metadataCollectionData.Tables[Constants.TABLE_FIRST].Rows[i]["attribute_id"].ToString();
                            obj_metadata.attributeName = metadataCollectionData.Tables[Constants.TABLE_FIRST].Rows[i]["displayname"].ToString();
                            obj_metadata.columnName = metadataCollectionData.Tables[Constants.TABLE_FIRST].Rows[i]["column_name"].ToString();
                            obj_metadata.elementId = metadataCollectionData.Tables[Constants.TABLE_FIRST].Rows[i]["element_id"].ToString();
                            obj_metadata.tableName = metadataCollectionData.Tables[Constants.TABLE_FIRST].Rows[i]["table_name"].ToString();
                            // ToString turns a DBNull parent into an empty string. Only a
                            // parameter with a non-empty parent is marked isRepeat, which selects
                            // the query branch that joins a repeat table.
                            if (metadataCollectionData.Tables[Constants.TABLE_FIRST].Rows[i]["parent"].ToString() != string.Empty
                                && metadataCollectionData.Tables[Constants.TABLE_FIRST].Rows[i]["parent"].ToString() != null)
                            {
                                obj_metadata.isRepeat = true;
                            }
                            else
                            {
                                obj_metadata.isRepeat = false;
                            }

                            // Rows are added in query order, and no duplicates are removed.
                            metadataAttributeList.Add(obj_metadata);
                            obj_metadata = null;
                        }
                    }
                    // Drops the DataSet reference once the list is built.
                    metadataCollectionData = null;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "Fendetec.Version5.Reports.GetDefinitionInApplication : " + ex.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// This method will get Definitions In Application.
        /// </summary>
        /// <param name="applicationId">application Id</param>
        /// <param name="definitionData">definition Data</param>
        /// <returns>returns zero on success</returns>
        private int GetDefinitionsInApplication(string applicationId, out DataSet definitionData)
        {
            int returnValue = -1;
            definitionData = null;
            string qryGetDefinition = string.Empty;
            try
            {
                // Finds workflow definitions linked to any version of the application through link
                // rows of object type '9001'. link_data holds the definition id, which is joined
                // to wf_definition to get its name. The query returns one row per link row, so a
                // definition linked from several versions appears more than once.
                qryGetDefinition = "select appl_link_data.link_data,wf_definition.definition_name from " + obj_db.datadb + "appl_link_data " +
                            "inner join " + obj_db.datadb + "appl_version " + obj_db.nolock + " " +
                            "on appl_version.appl_id='" + EscapeSqlValue(applicationId) + "' and appl_version.version_id=appl_link_data.version_id " +
                            "and object_type='9001' inner join " + obj_db.datadb + "wf_definition " + obj_db.nolock + " on wf_definition.definition_id=appl_link_data.link_data";

                // The first table of definitionData has the columns link_data and definition_name.
                returnValue = obj_db.GetDataSet(qryGetDefinition, out definitionData);
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "Fendetec.Version5.Reports.GetDefinitionsInApplication : " + ex.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// This method will get Definition In Application.
        /// </summary>
        /// <param name="applicationId">application id</param>
        /// <param name="definitionList">definition List</param>
        /// <returns>returns zero on success</returns>
        public int GetDefinitionInApplication(string applicationId, out List<DataItem> definitionList)
        {
            int returnValue = -1;
            DataSet definitionData = null;
            // The list is created up front, so it is empty rather than null when nothing is found.
            definitionList = new List<DataItem>();
            try
            {
                returnValue = GetDefinitionsInApplication(applicationId, out definitionData);
                if (returnValue == Constants.RETURN_SUCCESS && definitionData != null)
                {
                    if (definitionData.Tables[Constants.TABLE_FIRST].Rows.Count > Constants.COUNT_ZERO)
                    {
                        for (int i = 0; i < definitionData.Tables[Constants.TABLE_FIRST].Rows.Count; i++)
                        {
                            DataItem obj_definition = new DataItem();
                            // oid takes the definition id from link_data, and text takes the
                            // definition name. A caller can pass oid back as definitionId to the
                            // request reports.
                            obj_definition.oid = definitionData.Tables[Constants.TABLE_FIRST].Rows[i]["link_data"].ToString();
                            obj_definition.text = definitionData.Tables[Constants.TABLE_FIRST].Rows[i]["definition_name"].ToString();

                            definitionList.Add(obj_definition);
                            obj_definition = null;
                        }
                    }
                    // Drops the DataSet reference once the list is built.
                    definitionData = null;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "Fendetec.Version5.Reports.GetDefinitionInApplication : " + ex.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// This method will get Files Count By Metadata Collection.
        /// </summary>
        /// <param name="applicationId">application id</param>
        /// <param name="formTableName">form tablename</param>
        /// <param name="repeatformTableName">repeatformTableName</param>
        /// <param name="elementId">element id</param>
        /// <param name="attributeId">attribute id</param>
        /// <param name="isRepeat">Is Repeat</param>
        /// <param name="fileData">file data</param>
        /// <returns>returns zero on success</returns>
        private int GetFilesCountByMetadataCollection(string applicationId, string formTableName, string repeatformTableName, string elementId, string attributeId, bool isRepeat, out DataSet fileData)
        {
            int returnValue = -1;
            fileData = null;
            string qryGetFilesCount = string.Empty;
            try
            {
                // Chooses how the grouped value is produced. A repeating element is mapped through
                // the collection list to its collection name, while a plain element is grouped by
                // its raw column value.
                if (isRepeat)
                {
                    // For a repeating element, the query joins the repeat table on form_data_id.
                    // It then joins portal_collection_list where the element column equals
                    // collection_id and the list's attribute_id matches, and counts files per
                    // collectionname. The file, repository, folder and system asset joins are the
                    // same as in the monthly file count, but without a date range or month
                    // grouping.
                    qryGetFilesCount = "select   portal_collection_list.collectionname  as elementValue,count(kb_file.fileid) as total from " +
                    obj_db.datadb + "appl_version " +
                    "inner join " + obj_db.datadb + "appl_primary_repository on appl_primary_repository.appl_version_id=appl_version.version_id and appl_version.appl_id= '" + EscapeSqlValue(applicationId) + "' " +
                    "inner join  " + obj_db.datadb + "kb_repository   " + obj_db.nolock + " on appl_primary_repository.repository_id= kb_repository.repository_id  and  " +
                    "appl_primary_repository.tenant_id='" + obj_db.tenantid + "' " +
                    "inner join " + obj_db.datadb + "kb_box " + obj_db.nolock + "  on appl_primary_repository.box_id=kb_box.box_id " +
                    "inner join " + obj_db.datadb + "kb_folder " + obj_db.nolock + "  on kb_folder.box_id=kb_box.box_id and kb_folder.folderid= appl_primary_repository.folder_id " +
                    "inner join " + obj_db.datadb + "kb_file  " + obj_db.nolock + "   on kb_file.folderid=kb_folder.folderid and kb_file.binflag= 0 " +
                    "inner join " + obj_db.datadb + "kb_contentdatalink " + obj_db.nolock + " on kb_contentdatalink.item_id= kb_file.fileid  and kb_contentdatalink.repository_id=appl_primary_repository.repository_id and item_type='2002' " +
                    "inner join " + obj_db.datadb + "form_data_master  on form_data_master.master_id=kb_contentdatalink.master_id " +
                    "inner join " + obj_db.datadb + formTableName + " " + obj_db.nolock + " on form_data_master.form_data_id=" + formTableName + ".form_data_id and " +
                    formTableName + ".assetversionname is not null and " +
                    formTableName + ".assetversionname not in (select asset_version.assetname from asset_version " +
                    "inner join asset_master on asset_version.assetid=asset_master.assetid and asset_master.issystem = 1 " +
                    " )  and kb_box.tenant_id='" + obj_user.tenantid + "' inner join " + obj_db.datadb + repeatformTableName + "  " + obj_db.nolock + " on " +
                    repeatformTableName + ".form_data_id=" + formTableName + ".form_data_id inner join " + obj_db.datadb + "portal_collection_list " + obj_db.nolock +
                    " on " + elementId + "=portal_collection_list.collection_id and portal_collection_list.attribute_id='" + EscapeSqlValue(attributeId) + "' group by portal_collection_list.collectionname";
                }
                else
                {
                    // For a plain element, the element column itself is both the selected
                    // elementValue and the GROUP BY key. The query returns one row per distinct
                    // stored value, together with the count of files whose form data carries that
                    // value.
                    qryGetFilesCount = "select   " + elementId + " as elementValue,count(kb_file.fileid) as total from " +
                    obj_db.datadb + "appl_version " +
                    "inner join " + obj_db.datadb + "appl_primary_repository on appl_primary_repository.appl_version_id=appl_version.version_id and appl_version.appl_id= '" + EscapeSqlValue(applicationId) + "' " +
                    "inner join  " + obj_db.datadb + "kb_repository   " + obj_db.nolock + " on appl_primary_repository.repository_id= kb_repository.repository_id  and  " +
                    "appl_primary_repository.tenant_id='" + obj_db.tenantid + "' " +
                    "inner join " + obj_db.datadb + "kb_box " + obj_db.nolock + "  on appl_primary_repository.box_id=kb_box.box_id " +
                    "inner join " + obj_db.datadb + "kb_folder " + obj_db.nolock + "  on kb_folder.box_id=kb_box.box_id and kb_folder.folderid= appl_primary_repository.folder_id " +
                    "inner join " + obj_db.datadb + "kb_file  " + obj_db.nolock + "   on kb_file.folderid=kb_folder.folderid and kb_file.binflag= 0 " +
                    "inner join " + obj_db.datadb + "kb_contentdatalink " + obj_db.nolock + " on kb_contentdatalink.item_id= kb_file.fileid  and kb_contentdatalink.repository_id=appl_primary_repository.repository_id and item_type='2002' " +
                    "inner join " + obj_db.datadb + "form_data_master  on form_data_master.master_id=kb_contentdatalink.master_id " +
                    "inner join " + obj_db.datadb + formTableName + " " + obj_db.nolock + " on form_data_master.form_data_id=" + formTableName + ".form_data_id and " +
                    formTableName + ".assetversionname is not null and " +
                    formTableName + ".assetversionname not in (select asset_version.assetname from asset_version " +
                    "inner join asset_master on asset_version.assetid=asset_master.assetid and asset_master.issystem = 1 " +
                    " )  and kb_box.tenant_id='" + obj_user.tenantid + "' group by " + elementId;
                }

                // The first table of fileData has the columns elementValue and total, whichever
                // branch built the query.
                returnValue = obj_db.GetDataSet(qryGetFilesCount, out fileData);
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "Fendetec.Version5.Reports.GetFilesCountMonthWise : " + ex.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// This method will Get Files Count Using Collection.
        /// </summary>
        /// <param name="applicationId">application Id</param>
        /// <param name="collectionDetails">collection Details</param>
        /// <param name="collectionList">collection List</param>
        /// <param name="filesData">files Data</param>
        /// <returns>returns zero on success</returns>
        public int GetFilesCountUsingCollection(string applicationId, MetadataCollection collectionDetails, out string[] collectionList, out int[] filesData)
        {
            int returnValue = -1;
            DataSet fileData = null;
            collectionList = null;
            // Both arrays stay null unless rows are returned, so callers must test them for null
            // as well as checking the status.
            filesData = null;
            string repeatformTableName = string.Empty;
            try
            {
                // Derives the repeat table name by removing "." followed by the element id from
                // the column name. For example, a columnName of repTable.el5 with an elementId of
                // el5 gives repTable.
                repeatformTableName = collectionDetails.columnName.Replace("." + collectionDetails.elementId, "");
                // The count query runs only when this exact column, table and element id
                // combination appears among the application's metadata collections. Otherwise
                // returnValue stays at its initial failure value and both arrays stay null.
                if (IsCollectionInApplication(applicationId, collectionDetails))
                {
                    // columnName, not elementId, is passed as the element argument. The qualified
                    // column name is therefore what the count query selects and groups by.
                    returnValue = GetFilesCountByMetadataCollection(applicationId, collectionDetails.tableName, repeatformTableName, collectionDetails.columnName, collectionDetails.attributeId, collectionDetails.isRepeat, out fileData);
                }
                if (returnValue == Constants.RETURN_SUCCESS && fileData != null)
                {
                    if (fileData.Tables[Constants.TABLE_FIRST].Rows.Count > Constants.COUNT_ZERO)
                    {
                        // Both arrays have one entry per result row, and the same index pairs a
                        // value with its file count.
                        collectionList = new string[fileData.Tables[Constants.TABLE_FIRST].Rows.Count];
                        filesData = new int[fileData.Tables[Constants.TABLE_FIRST].Rows.Count];
                        for (int i = 0; i < fileData.Tables[Constants.TABLE_FIRST].Rows.Count; i++)
                        {
                            // The grouped value, or the collection name for repeating elements. A
                            // DBNull value becomes an empty string.
                            collectionList[i] = fileData.Tables[Constants.TABLE_FIRST].Rows[i]["elementValue"].ToString();
                            int filesCount;
                            // A total that does not parse leaves that entry at 0, while the
                            // matching label is still filled.
                            if (int.TryParse(fileData.Tables[Constants.TABLE_FIRST].Rows[i]["total"].ToString(), out filesCount))
                            {
                                filesData[i] = filesCount;
                            }
                        }
                    }
                    // Drops the DataSet reference once both arrays are filled.
                    fileData = null;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "Fendetec.Version5.Reports.GetDefinitionInApplication : " + ex.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// Checks that the table and column of the collection belong to the metadata collections of the application.
        /// </summary>
        /// <param name="applicationId">application Id</param>
        /// <param name="collectionDetails">collection Details</param>
        /// <returns>true when the collection is found in the application</returns>
        private bool IsCollectionInApplication(string applicationId, MetadataCollection collectionDetails)
        {
            // Runs the application's metadata collection query again rather than trusting the
            // details the caller supplies.
            DataSet metadataCollectionData = null;
            // A failed query or a null DataSet is treated as "not found", which makes
            // GetFilesCountUsingCollection skip its count query.
            if (GetMetadataCollectionListinApplication(applicationId, out metadataCollectionData) != Constants.RETURN_SUCCESS
                || metadataCollectionData == null)
            {
                return false;
            }
            foreach (DataRow row in metadataCollectionData.Tables[Constants.TABLE_FIRST].Rows)
            {
                // All three values must equal a single row exactly, as text. A match on column and
                // table with a different element id still fails.
                if (row["column_name"].ToString() == collectionDetails.columnName
                    && row["table_name"].ToString() == collectionDetails.tableName
                    && row["element_id"].ToString() == collectionDetails.elementId)
                {
                    // Returns at the first matching row. Any duplicate rows do not change the
                    // result.
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This method will Get Request Based On Actvity Report.
        /// </summary>
        /// <param name="definitionId">definition id</param>
        /// <param name="packageStatusList">packageStatus list</param>
        /// <returns>returns zero on success</returns>
        public int GetRequestBasedOnActvityReport(string definitionId, out List<StatusReportData> packageStatusList)
        {
            int returnValue = -1;
            DataSet requestData = null;
            // The list is created up front, so it is empty rather than null on failure.
            packageStatusList = new List<StatusReportData>();
            try
            {
                returnValue = GetRequestByActvity(definitionId, out requestData);
                if (returnValue == Constants.RETURN_SUCCESS && requestData != null)
                {
                    if (requestData.Tables[Constants.TABLE_FIRST].Rows.Count > Constants.COUNT_ZERO)
                    {
                        for (int i = 0; i < requestData.Tables[Constants.TABLE_FIRST].Rows.Count; i++)
                        {
                            int packageCount;
                            int packagePercentage;

                            StatusReportData obj_statusReport = new StatusReportData();

                            // statusId carries the activity id and statusName carries the activity
                            // name, which lets the status report type describe activities as well.
                            obj_statusReport.statusId = requestData.Tables[Constants.TABLE_FIRST].Rows[i]["activity_id"].ToString();
                            obj_statusReport.statusName = requestData.Tables[Constants.TABLE_FIRST].Rows[i]["activity_name"].ToString();

                            // activityCount is the number of open work items in this activity. A
                            // value that does not parse leaves packageCount at its default.
                            if (int.TryParse(requestData.Tables[Constants.TABLE_FIRST].Rows[i]["activityCount"].ToString(), out packageCount))
                            {
                                obj_statusReport.packageCount = packageCount;
                            }

                            // The query returns the percentage as text padded on the left with
                            // spaces. int.TryParse with its default style accepts leading and
                            // trailing spaces, so a value such as "   33" parses as 33.
                            if (int.TryParse(requestData.Tables[Constants.TABLE_FIRST].Rows[i]["package_percentage"].ToString(), out packagePercentage))
                            {
                                obj_statusReport.packagePercentage = packagePercentage;
                            }

                            packageStatusList.Add(obj_statusReport);
                            obj_statusReport = null;
                        }
                    }
                    // Drops the DataSet reference after the list is built.
                    requestData = null;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "Fendetec.Version5.Reports.GetRequestBasedOnActvityReport : " + ex.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// This method will Get Request By Actvity.
        /// </summary>
        /// <param name="definitionId">definition id</param>
        /// <param name="requestData">request data</param>
        /// <returns>returns zero on success</returns>
        private int GetRequestByActvity(string definitionId, out DataSet requestData)
        {
            int returnValue = -1;
            requestData = null;
            string qryGetFilesCount = string.Empty;

            try
            {
                // Counts, per activity, the work items of type 3 with status 1 that belong to
                // packages with status 1 for this definition and the user's tenant. The window
                // SUM(...) OVER () adds up the counts of all groups, so each row gets its share of
                // the total, rounded to a whole number by STR(...,5,0). Example: with counts 1 and
                // 2, the shares are 33.3 and 66.7, which give "33" and "67".
                qryGetFilesCount = "select wf_workitem.activity_id,wf_workitem.activity_name,count(wf_workitem.activity_id) as activityCount,str(((100.0*count(wf_workitem.activity_id)) " +
                    "/ sum(count(wf_workitem.activity_id)) over ()), 5, 0)  as package_percentage " +
                                "from " + obj_db.datadb + "wf_package " + obj_db.nolock + " inner join " + obj_db.datadb + "wf_instance  " + obj_db.nolock + "  " +
                                "on wf_instance.package_id=wf_package.package_id  and definition_id='" + EscapeSqlValue(definitionId) + "'  and wf_package.tenant_id='" + obj_user.tenantid + "' and wf_package.package_status=1 " +
                                "inner join " + obj_db.datadb + "wf_workitem " + obj_db.nolock + " on wf_instance.instance_id=wf_workitem.instance_id " +
                                " and wf_workitem.workitem_type=3 and wf_workitem.workitem_status=1 group by wf_workitem.activity_id,wf_workitem.activity_name";

                // The first table of requestData has the columns activity_id, activity_name,
                // activityCount and package_percentage.
                returnValue = obj_db.GetDataSet(qryGetFilesCount, out requestData);
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "Fendetec.Version5.Reports.GetRequestByActvity : " + ex.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// This method will Get Activity In Definition.
        /// </summary>
        /// <param name="definitionId">definition id</param>
        /// <param name="activityList">ActivityList</param>
        /// <returns>returns zero on success</returns>
        public int GetActivityInDefinition(string definitionId, out List<DataItem> activityList)
        {
            int returnValue = -1;
            DataSet activityData = null;
            // The list is created up front, so it is empty rather than null on failure.
            activityList = new List<DataItem>();
            try
            {
                returnValue = GetActivityListInDefinition(definitionId, out activityData);
                if (returnValue == Constants.RETURN_SUCCESS && activityData != null)
                {
                    if (activityData.Tables[Constants.TABLE_FIRST].Rows.Count > Constants.COUNT_ZERO)
                    {
                        for (int i = 0; i < activityData.Tables[Constants.TABLE_FIRST].Rows.Count; i++)
                        {
                            DataItem obj_definition = new DataItem();
                            // oid takes the activity id, which a caller can pass as activityId to
                            // GetIterationUsingActivity, and text takes the activity name.
                            obj_definition.oid = activityData.Tables[Constants.TABLE_FIRST].Rows[i]["activity_id"].ToString();
                            obj_definition.text = activityData.Tables[Constants.TABLE_FIRST].Rows[i]["activity_name"].ToString();

                            activityList.Add(obj_definition);
                            obj_definition = null;
                        }
                    }
                    // Drops the DataSet reference after the list is built.
                    activityData = null;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "Fendetec.Version5.Reports.GetActivityInDefinition : " + ex.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// This method will Get Activity List In Definition.
        /// </summary>
        /// <param name="definitionId">definition id</param>
        /// <param name="activityData">activity data</param>
        /// <returns>returns zero on success</returns>
        private int GetActivityListInDefinition(string definitionId, out DataSet activityData)
        {
            int returnValue = -1;
            activityData = null;
            string qryGetDefinition = string.Empty;
            try
            {
                // process_id is matched against the definition id. Only activities of type 3 are
                // listed, activity ids '1' and '2' are left out, and the rows are sorted by name.
                qryGetDefinition = "select activity_name,activity_id from " + obj_db.datadb + "wf_definition_activity " + obj_db.nolock +
                                " where process_id='" + EscapeSqlValue(definitionId) + "' and activity_type=3 and activity_id not in ('1','2') order by activity_name";

                returnValue = obj_db.GetDataSet(qryGetDefinition, out activityData);
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "Fendetec.Version5.Reports.GetActivityListInDefinition : " + ex.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// This method will Get Iteration With Activity.
        /// </summary>
        /// <param name="definitionId">definition id</param>
        /// <param name="activityId">activityId</param>
        /// <param name="activityData">activity Data</param>
        /// <returns>returns zero on success</returns>
        private int GetIterationWithActivity(string definitionId, string activityId, out DataSet activityData)
        {
            int returnValue = -1;
            activityData = null;
            string qryGetDefinition = string.Empty;
            try
            {
                // Counts rows per work item instance_no for the given activity in the definition,
                // keeping only work items whose status is not 0 and filtering by the db object's
                // tenant. The rows are ordered by instance_no, so the arrays built from them run
                // from the lowest iteration number upwards.
                qryGetDefinition = "select count (wf_package.package_id) as packageCount, wf_workitem.instance_no " +
                                 "from wf_package " + obj_db.nolock +
                                 " inner join wf_instance " + obj_db.nolock +
                                 " on wf_instance.package_id=wf_package.package_id and definition_id='" + EscapeSqlValue(definitionId) + "' and wf_package.tenant_id='" + obj_db.tenantid + "' " +
                                 "inner join wf_workitem " + obj_db.nolock + " on wf_workitem.instance_id = wf_instance.instance_id and activity_id='" + EscapeSqlValue(activityId) + "' and wf_workitem.workitem_status <>0 group by wf_workitem.instance_no order by wf_workitem.instance_no";

                // The first table of activityData has the columns packageCount and instance_no.
                returnValue = obj_db.GetDataSet(qryGetDefinition, out activityData);
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "Fendetec.Version5.Reports.GetActivityListInDefinition : " + ex.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// This method will Get Iteration Using Activity.
        /// </summary>
        /// <param name="definitionId">defintion id</param>
        /// <param name="activityId">activity id</param>
        /// <param name="packageList">package list</param>
        /// <param name="requestData">request Data</param>
        /// <param name="averageIteration">average Iteration</param>
        /// <returns>returns zero on success</returns>
        public int GetIterationUsingActivity(string definitionId, string activityId, out string[] packageList, out int[] requestData, out int averageIteration)
        {
            int returnValue = -1;
            averageIteration = 0;
            int totalIteration = 0;
            int totalPackageCount = 0;
            // Both arrays stay null unless rows are returned, and averageIteration then stays 0.
            DataSet iterationData = null;
            packageList = null;
            requestData = null;
            try
            {
                returnValue = GetIterationWithActivity(definitionId, activityId, out iterationData);
                if (returnValue == Constants.RETURN_SUCCESS && iterationData != null)
                {
                    if (iterationData.Tables[Constants.TABLE_FIRST].Rows.Count > Constants.COUNT_ZERO)
                    {
                        // packageList holds each row's packageCount as text, and requestData holds
                        // that row's instance_no. The same index pairs a count with its iteration
                        // number.
                        packageList = new string[iterationData.Tables[Constants.TABLE_FIRST].Rows.Count];
                        requestData = new int[iterationData.Tables[Constants.TABLE_FIRST].Rows.Count];
                        for (int i = 0; i < iterationData.Tables[Constants.TABLE_FIRST].Rows.Count; i++)
                        {
                            packageList[i] = iterationData.Tables[Constants.TABLE_FIRST].Rows[i]["packageCount"].ToString();
                            int iteration;
                            // An instance_no that does not parse leaves requestData[i] at 0, so
                            // that row adds nothing to totalIteration.
                            if (int.TryParse(iterationData.Tables[Constants.TABLE_FIRST].Rows[i]["instance_no"].ToString(), out iteration))
                            {
                                requestData[i] = iteration;
                            }

                            int totalPackage;
                            // Weighted average: totalIteration accumulates instance_no times
                            // packageCount, and totalPackageCount accumulates packageCount.
                            // Example: rows (iteration 1, 4 packages) and (iteration 2, 2
                            // packages) give 4 + 4 = 8 over 6 packages, so the average is 1 after
                            // integer division.
                            if (int.TryParse(iterationData.Tables[Constants.TABLE_FIRST].Rows[i]["packageCount"].ToString(), out totalPackage))
                            {
                                totalPackageCount += totalPackage;
                                totalIteration += requestData[i] * totalPackage;
                            }
                            // The average is recomputed after every row, and the value left after
                            // the last row is the one returned.
                            averageIteration = totalIteration / totalPackageCount;
                        }
                    }
                    // Drops the DataSet reference after the arrays and the average are filled.
                    iterationData = null;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "Fendetec.Version5.Reports.GetIterationUsingActivity : " + ex.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// This method will GetTurnAround Time Using Definition.
        /// </summary>
        /// <param name="definitionId">definition id</param>
        /// <param name="activityData">activity data</param>
        /// <returns>returns zero on success</returns>
        private int GetTurnAroundTimeUsingDefinition(string definitionId, out DataSet activityData)
        {
            int returnValue = -1;
            activityData = null;
            string qryGetTAT = string.Empty;
            try
            {
                // The inner query groups the definition's completed packages (status 2, with a
                // completed date) by the number of days from creation to completion, and counts
                // the packages in each group. NTILE(5) splits these distinct day values into up to
                // five ranks, in increasing order of days. Example: seven distinct values 0 to 6
                // give ranks {0,1}, {2,3}, {4}, {5} and {6}. For each rank, the outer query
                // reports the package count, the lowest and highest day value, and the sum of days
                // times packages.
                qryGetTAT = " select ranks,sum(No_of_flows) as Flows,min(dates) x_axis_start,max(dates) as x_axis_end,sum(dates*No_of_flows) as total_days from ( select " +
                         "DATEDIFF(day, package_createddate, package_completeddate) as dates, count(package_id) as No_of_flows, ntile(5) over(order by DATEDIFF(day, package_createddate, package_completeddate)) as ranks  " +
                         " from " + obj_db.datadb + "wf_package " + obj_db.nolock + "  where definition_id='" + EscapeSqlValue(definitionId) + "' and " +
                         "  package_completeddate is not null and package_status = 2 and wf_package.tenant_id='" + obj_db.tenantid + "' group by DATEDIFF(day, package_createddate, package_completeddate)) as a " +
                         " group by ranks";

                // The first table of activityData has the columns ranks, Flows, x_axis_start,
                // x_axis_end and total_days.
                returnValue = obj_db.GetDataSet(qryGetTAT, out activityData);
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "Fendetec.Version5.Reports.GetTurnAroundTimeUsingDefinition : " + ex.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// This method will Get TAT Using Definition.
        /// </summary>
        /// <param name="definitionId">definition id</param>
        /// <param name="daysList">days List</param>
        /// <param name="requestData">request Data</param>
        /// <param name="averageDays">average Days</param>
        /// <returns>returns zero on success</returns>
        public int GetTATUsingDefinition(string definitionId, out string[] daysList, out int[] requestData, out int averageDays)
        {
            int returnValue = -1;
            averageDays = 0;
            int totalDays = 0;
            int totalRequestsCount = 0;
            DataSet turnAroundData = null;
            // Both arrays stay null unless rows are returned, and averageDays then stays 0.
            daysList = null;
            requestData = null;
            try
            {
                returnValue = GetTurnAroundTimeUsingDefinition(definitionId, out turnAroundData);
                if (returnValue == Constants.RETURN_SUCCESS && turnAroundData != null)
                {
                    if (turnAroundData.Tables[Constants.TABLE_FIRST].Rows.Count > Constants.COUNT_ZERO)
                    {
                        daysList = new string[turnAroundData.Tables[Constants.TABLE_FIRST].Rows.Count];
                        requestData = new int[turnAroundData.Tables[Constants.TABLE_FIRST].Rows.Count];
                        for (int i = 0; i < turnAroundData.Tables[Constants.TABLE_FIRST].Rows.Count; i++)
                        {
                            string tat = string.Empty;
                            int startAxisCount;
                            int endAxisCount = 0;

                            // Each label is the rank's lowest and highest day count joined by " -
                            // ". For example, a rank covering days 2 to 3 gives the label "2 - 3".
                            tat = turnAroundData.Tables[Constants.TABLE_FIRST].Rows[i]["x_axis_start"].ToString() + " - " + turnAroundData.Tables[Constants.TABLE_FIRST].Rows[i]["x_axis_end"].ToString();
                            daysList[i] = tat;

                            int requestCount;
                            // Flows is the number of packages in the rank. It fills the chart
                            // value and adds to the divisor of the average.
                            if (int.TryParse(turnAroundData.Tables[Constants.TABLE_FIRST].Rows[i]["Flows"].ToString(), out requestCount))
                            {
                                requestData[i] = requestCount;
                                totalRequestsCount += requestCount;
                            }

                            int.TryParse(turnAroundData.Tables[Constants.TABLE_FIRST].Rows[i]["x_axis_start"].ToString(), out startAxisCount);
                            int.TryParse(turnAroundData.Tables[Constants.TABLE_FIRST].Rows[i]["x_axis_end"].ToString(), out endAxisCount);

                            int groupDays;
                            // total_days already weights each day value by its package count, so
                            // summing it across ranks gives the total number of days for all
                            // counted packages.
                            if (int.TryParse(turnAroundData.Tables[Constants.TABLE_FIRST].Rows[i]["total_days"].ToString(), out groupDays))
                            {
                                totalDays += groupDays;
                            }
                        }
                        // Integer average number of days per completed package. Example: a rank
                        // with 3 packages and 2 total days plus a rank with 1 package and 3 total
                        // days give 5 / 4 = 1.
                        averageDays = totalDays / totalRequestsCount;
                    }
                    // Drops the DataSet reference after the arrays and the average are filled.
                    turnAroundData = null;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "Fendetec.Version5.Reports.GetTATUsingDefinition : " + ex.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// This method will Get Average Time Per Activity Using Definition.
        /// </summary>
        /// <param name="definitionId">definition id</param>
        /// <param name="activityList">activity List</param>
        /// <param name="averageTimeList">average Time List</param>
        /// <returns>returns zero on success</returns>
        public int GetAverageTimePerActivityUsingDefinition(string definitionId, out string[] activityList, out int[] averageTimeList)
        {
            int returnValue = -1;
            DataSet activityData = null;
            activityList = null;
            // Both arrays stay null unless rows are returned.
            averageTimeList = null;
            try
            {
                returnValue = GetAverageTimePerActivity(definitionId, out activityData);
                if (returnValue == Constants.RETURN_SUCCESS && activityData != null)
                {
                    if (activityData.Tables[Constants.TABLE_FIRST].Rows.Count > Constants.COUNT_ZERO)
                    {
                        activityList = new string[activityData.Tables[Constants.TABLE_FIRST].Rows.Count];
                        averageTimeList = new int[activityData.Tables[Constants.TABLE_FIRST].Rows.Count];
                        for (int i = 0; i < activityData.Tables[Constants.TABLE_FIRST].Rows.Count; i++)
                        {
                            // One entry per activity name. The same index in averageTimeList holds
                            // that activity's time.
                            activityList[i] = activityData.Tables[Constants.TABLE_FIRST].Rows[i]["activity_name"].ToString();
                            int averageTime;
                            // total_minutes comes from the query. A value that does not parse as
                            // an integer leaves the entry at 0.
                            if (int.TryParse(activityData.Tables[Constants.TABLE_FIRST].Rows[i]["total_minutes"].ToString(), out averageTime))
                            {
                                // A parsed zero is reported as 1, so a value of 1 can stand for
                                // any time that rounded down to zero.
                                if (averageTime == 0)
                                {
                                    averageTime = 1;
                                }
                                averageTimeList[i] = averageTime;
                            }
                        }
                    }
                    // Drops the DataSet reference after both arrays are filled.
                    activityData = null;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "Fendetec.Version5.Reports.GetTATUsingDefinition : " + ex.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// This method will Get Average Time Per Activity.
        /// </summary>
        /// <param name="definitionId">definition id</param>
        /// <param name="activityData">activity data</param>
        /// <returns>returns zero on success</returns>
        private int GetAverageTimePerActivity(string definitionId, out DataSet activityData)
        {
            int returnValue = -1;
            string qryForGetAverageTime = string.Empty;
            activityData = null;
            try
            {
                // The innermost query measures, for each work item history row of type 3
                // (excluding activity '2') in the definition's completed packages, the seconds
                // from workitem_asd to workitem_aed. These come from the logdb tables for the db
                // object's tenant. Each row's seconds are divided by 60 in integer arithmetic,
                // then averaged per activity id and name. The averages are summed per activity
                // name, rounded, and divided by the number of completed package instances.
                // Example: 150 seconds gives 2 minutes.
                qryForGetAverageTime = "select activity_name, " +
                                    "(Round(totaltime,0)/(select " +
                                    "count(wf_package.package_id) as totlrequest from " + obj_db.datadb + "wf_package wf_package  " + obj_db.nolock + " " +
                                    "inner join " + obj_db.datadb + "wf_instance wf_instance " + obj_db.nolock + "  " +
                                    "on wf_package.package_id= wf_instance.package_id  and wf_package.package_completeddate is not null and " +
                                    "wf_package.package_status=2 and wf_package.tenant_id='" + obj_db.tenantid + "' and " +
                                    " wf_package.definition_id = '" + EscapeSqlValue(definitionId) + "'))  " +
                                    " as total_minutes from " +
                                    "(select activity_name, SUM(total) as totaltime from" +
                                    "(select   activity_id, activity_name, SUM(diffinsec/60) / COUNT(a.activity_name) as total" +
                                    " from(select wf_package.package_id, wf_workitem_history.activity_name, workitem_asd, workitem_aed," +
                                    " DATEDIFF(ss, workitem_asd, workitem_aed) AS diffinsec, wf_workitem_history.activity_id " +
                                    " from " + obj_db.datadb + "wf_package wf_package  " + obj_db.nolock + " inner join " + obj_db.datadb + "wf_instance wf_instance  " + obj_db.nolock + "  " +
                                    "on wf_package.package_id = wf_instance.package_id" +
                                    " and wf_package.package_completeddate is not null " +
                                    " and wf_package.package_status = 2 " +
                                    " and wf_package.tenant_id = '" + obj_db.tenantid + "'" +
                                    " inner join " + obj_db.logdb + "wf_workitem_history wf_workitem_history  " + obj_db.nolock + "  " +
                                    "on wf_workitem_history.instance_id = wf_instance.instance_id " +
                                    " left outer join " + obj_db.logdb + "wf_participant_history wf_participant_history  " + obj_db.nolock + "  " +
                                    "on  wf_workitem_history.workitem_history_id = wf_participant_history.workitem_history_id " +
                                    "left outer join " + obj_db.datadb + "portal_user as participant_user  " + obj_db.nolock + "  " +
                                    "on  wf_participant_history.participant_name = participant_user.user_kid and " +
                                    "wf_participant_history.participant_type = 5" +
                                    " where wf_package.definition_id = '" + EscapeSqlValue(definitionId) + "' " +
                                    "and wf_workitem_history.activity_id not in ('2') " +
                                    "and wf_workitem_history.workitem_type = 3) as a group by a.activity_id, a.activity_name) as b " +
                                    "group by activity_name) as c";

                // The first table of activityData has the columns activity_name and total_minutes.
                returnValue = obj_db.GetDataSet(qryForGetAverageTime, out activityData);
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "Fendetec.Version5.Reports.GetAverageTimePerActivity : " + ex.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// This method will Get Average Time Per User Using Definition.
        /// </summary>
        /// <param name="definitionId">definition id</param>
        /// <param name="userList">user list</param>
        /// <param name="averageTimeList">average Time List</param>
        /// <returns>returns zero on success</returns>
        public int GetAverageTimePerUserUsingDefinition(string definitionId, out string[] userList, out int[] averageTimeList)
        {
            int returnValue = -1;
            DataSet activityData = null;
            userList = null;
            // Both arrays stay null unless rows are returned.
            averageTimeList = null;
            try
            {
                returnValue = GetAverageTimePerUser(definitionId, out activityData);
                if (returnValue == Constants.RETURN_SUCCESS && activityData != null)
                {
                    if (activityData.Tables[Constants.TABLE_FIRST].Rows.Count > Constants.COUNT_ZERO)
                    {
                        userList = new string[activityData.Tables[Constants.TABLE_FIRST].Rows.Count];
                        averageTimeList = new int[activityData.Tables[Constants.TABLE_FIRST].Rows.Count];
                        for (int i = 0; i < activityData.Tables[Constants.TABLE_FIRST].Rows.Count; i++)
                        {
                            // Users are identified by last name only. A participant with no
                            // matching portal user, including any participant whose type is not 5,
                            // has a DBNull last name, which becomes an empty label.
                            userList[i] = activityData.Tables[Constants.TABLE_FIRST].Rows[i]["user_lastname"].ToString();
                            int averageTime;
                            // total_seconds comes from the query. A value that does not parse
                            // leaves the entry at 0.
                            if (int.TryParse(activityData.Tables[Constants.TABLE_FIRST].Rows[i]["total_seconds"].ToString(), out averageTime))
                            {
                                // A parsed zero is reported as 1, in the same way as in the per
                                // activity report.
                                if (averageTime == 0)
                                {
                                    averageTime = 1;
                                }
                                averageTimeList[i] = averageTime;
                            }
                        }
                    }
                    // Drops the DataSet reference after both arrays are filled.
                    activityData = null;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "Fendetec.Version5.Reports.GetTATUsingDefinition : " + ex.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// This method will Get Average Time Per User.
        /// </summary>
        /// <param name="definitionId">definition id</param>
        /// <param name="activityData">activity data</param>
        /// <returns>returns zero on success</returns>
        private int GetAverageTimePerUser(string definitionId, out DataSet activityData)
        {
            int returnValue = -1;
            string qryForGetAverageTime = string.Empty;
            activityData = null;
            try
            {
                // Uses the same structure as the per activity query, but each row measures the
                // seconds from workitem_asd to participant_aed, keeps them as seconds, and
                // averages them per participant name and last name. The outer level then groups by
                // last name alone, so two participants with the same last name are summed into one
                // row before the division by the number of completed package instances.
                qryForGetAverageTime = "select user_lastname, " +
                                    "(Round(totaltime,0)/(select " +
                                    "count(wf_package.package_id) as totlrequest from " + obj_db.datadb + "wf_package wf_package  " + obj_db.nolock + " " +
                                    "inner join " + obj_db.datadb + "wf_instance wf_instance " + obj_db.nolock + "  " +
                                    "on wf_package.package_id= wf_instance.package_id  and wf_package.package_completeddate is not null and " +
                                    "wf_package.package_status=2 and wf_package.tenant_id='" + obj_db.tenantid + "' and " +
                                    " wf_package.definition_id = '" + EscapeSqlValue(definitionId) + "'))  " +
                                    " as total_seconds from " +
                                    "(select user_lastname, SUM(total) as totaltime from" +
                                    "(select    participant_name, user_lastname, SUM(diffinsec) / COUNT(a.user_lastname) as total" +
                                    " from(select wf_package.package_id, participant_user.user_lastname, workitem_asd, participant_aed," +
                                    " DATEDIFF(ss, workitem_asd, participant_aed) AS diffinsec, wf_participant_history.participant_name " +
                                    " from " + obj_db.datadb + "wf_package wf_package  " + obj_db.nolock + " inner join " + obj_db.datadb + "wf_instance wf_instance  " + obj_db.nolock + "  " +
                                    "on wf_package.package_id = wf_instance.package_id" +
                                    " and wf_package.package_completeddate is not null " +
                                    " and wf_package.package_status = 2 " +
                                    " and wf_package.tenant_id = '" + obj_db.tenantid + "'" +
                                    " inner join " + obj_db.logdb + "wf_workitem_history wf_workitem_history  " + obj_db.nolock + "  " +
                                    "on wf_workitem_history.instance_id = wf_instance.instance_id " +
                                    " left outer join " + obj_db.logdb + "wf_participant_history wf_participant_history  " + obj_db.nolock + "  " +
                                    "on  wf_workitem_history.workitem_history_id = wf_participant_history.workitem_history_id " +
                                    "left outer join " + obj_db.datadb + "portal_user as participant_user  " + obj_db.nolock + "  " +
                                    "on  wf_participant_history.participant_name = participant_user.user_kid and " +
                                    "wf_participant_history.participant_type = 5" +
                                    " where wf_package.definition_id = '" + EscapeSqlValue(definitionId) + "' " +
                                    "and wf_workitem_history.activity_id not in ('2') " +
                                    "and wf_workitem_history.workitem_type = 3) as a group by a.participant_name, a.user_lastname) as b " +
                                    "group by user_lastname) as c";

                // The first table of activityData has the columns user_lastname and total_seconds.
                returnValue = obj_db.GetDataSet(qryForGetAverageTime, out activityData);
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "Fendetec.Version5.Reports.GetAverageTimePerActivity : " + ex.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// This method will Get ReasonFor Artwork Reject
        /// </summary>
        /// <param name="definitionId">definition id</param>
        /// <param name="reasonData">reason data</param>
        /// <returns>returns zero on success</returns>
        private int GetReasonForArtworkReject(string definitionId, out DataSet reasonData)
        {
            int returnValue = -1;
            reasonData = null;
            string qryForGetReason = string.Empty;
            try
            {
                // Takes the five checklist item names that occur most often in checklists with
                // action status 1, for packages of this definition and the db object's tenant. The
                // rows are ordered by count, highest first. When counts tie at fifth place, the
                // query does not decide which name is kept.
                qryForGetReason = "select top 5 artwork_checklistitems.name,count(artwork_checklistitems.name) as reasonCount " +
                                    " from " + obj_db.datadb + "artwork_checklist " + obj_db.nolock + " " +
                                    "inner join " + obj_db.datadb + "wf_package " + obj_db.nolock + " on wf_package.package_id=artwork_checklist.package_id " +
                                    "and wf_package.definition_id='" + EscapeSqlValue(definitionId) + "' and wf_package.tenant_id='" + obj_db.tenantid + "' and action_status=1 " +
                                    " inner join " + obj_db.datadb + "artwork_checklistitems " + obj_db.nolock + " on artwork_checklistitems.checklistid=artwork_checklist.checklist_itemid " +
                                    " group by artwork_checklistitems.name order by count(artwork_checklistitems.name) desc";

                // The first table of reasonData has the columns name and reasonCount.
                returnValue = obj_db.GetDataSet(qryForGetReason, out reasonData);
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "Fendetec.Version5.Reports.GetReasonForArtworkReject : " + ex.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// This method will Get Reject Reasons.
        /// </summary>
        /// <param name="definitionId">definition id </param>
        /// <param name="reasonList">reason List</param>
        /// <returns>returns zero on success</returns>
        public int GetRejectReasons(string definitionId, out List<DataItem> reasonList)
        {
            int returnValue = -1;
            DataSet reasonData = null;
            // The list is created up front, so it is empty rather than null on failure.
            reasonList = new List<DataItem>();
            try
            {
                returnValue = GetReasonForArtworkReject(definitionId, out reasonData);
                if (returnValue == Constants.RETURN_SUCCESS && reasonData != null)
                {
                    if (reasonData.Tables[Constants.TABLE_FIRST].Rows.Count > Constants.COUNT_ZERO)
                    {
                        for (int i = 0; i < reasonData.Tables[Constants.TABLE_FIRST].Rows.Count; i++)
                        {
                            DataItem obj_reason = new DataItem();
                            // oid carries the occurrence count as text, not an id, and text
                            // carries the checklist item name.
                            obj_reason.oid = reasonData.Tables[Constants.TABLE_FIRST].Rows[i]["reasonCount"].ToString();
                            obj_reason.text = reasonData.Tables[Constants.TABLE_FIRST].Rows[i]["name"].ToString();

                            reasonList.Add(obj_reason);
                            obj_reason = null;
                        }
                    }
                    // Drops the DataSet reference after the list is built.
                    reasonData = null;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "Fendetec.Version5.Reports.GetRejectReasons : " + ex.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// This method will Get First Time Right Artwork.
        /// </summary>
        /// <param name="definitionId">definition Id</param>
        /// <param name="firstTimeData">first Time Data</param>
        /// <returns>returns zero on success</returns>
        private int GetFirstTimeRightArtwork(string definitionId, out DataSet firstTimeData)
        {
            int returnValue = -1;
            firstTimeData = null;
            string qryForGetFirstTime = string.Empty;
            try
            {
                // For each package of the definition, the inner query takes the highest work item
                // instance_no (filtered to values of 0 or more) as that package's iteration
                // number. NTILE is partitioned by that same value, so it never leaves a row null.
                // COUNT(Quartile) therefore counts packages per iteration number. totalCount is
                // the number of all packages of the definition and is repeated on every row. The
                // rows are sorted by iteration number.
                qryForGetFirstTime = "select iteration_no,count(Quartile) as iterationCount,(select count(*) from " + obj_db.datadb + "wf_package " + obj_db.nolock + " where definition_id='" + EscapeSqlValue(definitionId) + "' ) as totalCount from " +
                                    "(select wf_package.package_id, max(instance_no) as iteration_no,NTILE(5) OVER(PARTITION BY max(instance_no) ORDER BY max(instance_no) DESC) AS Quartile " +
                                    " from " + obj_db.datadb + "wf_package " + obj_db.nolock + " inner join " + obj_db.datadb + "wf_instance " + obj_db.nolock + " " +
                                    "on wf_instance.package_id = wf_package.package_id and definition_id = '" + EscapeSqlValue(definitionId) + "' " +
                                    " inner join " + obj_db.datadb + "wf_workitem " + obj_db.nolock + " on wf_instance.instance_id = wf_workitem.instance_id and instance_no >= 0 " +
                                    " group by wf_package.package_id) x group by iteration_no order by iteration_no";

                // The first table of firstTimeData has the columns iteration_no, iterationCount
                // and totalCount.
                returnValue = obj_db.GetDataSet(qryForGetFirstTime, out firstTimeData);
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "Fendetec.Version5.Reports.GetFirstTimeRightArtwork : " + ex.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// This method will Get FTR Record
        /// </summary>
        /// <param name="definitionId">definitionId</param>
        /// <param name="ftrDetails">ftrDetails</param>
        /// <returns>returns zero on success</returns>
        public int GetFTRRecord(string definitionId, out StatusReportData ftrDetails)
        {
            int returnValue = -1;
            DataSet firstTimeData = null;
            // ftrDetails is always created, so the caller receives an object with default fields
            // when the query fails or returns no rows.
            ftrDetails = new StatusReportData();
            try
            {
                returnValue = GetFirstTimeRightArtwork(definitionId, out firstTimeData);
                if (returnValue == Constants.RETURN_SUCCESS && firstTimeData != null)
                {
                    if (firstTimeData.Tables[Constants.TABLE_FIRST].Rows.Count > Constants.COUNT_ZERO)
                    {
                        int totalCount = 0;
                        int totalIteration = 0;
                        // Only the first row is read. Because the rows are sorted by iteration
                        // number, this is the lowest iteration present, and totalCount is the same
                        // on every row.
                        if (int.TryParse(firstTimeData.Tables[Constants.TABLE_FIRST].Rows[Constants.FIRST_INDEX]["totalCount"].ToString(), out totalCount))
                        {
                            ftrDetails.packageCount = totalCount;
                        }
                        // packagePercentage receives a raw count of packages at the lowest
                        // iteration, not a percentage. Example: rows (0, 6, 10) and (1, 4, 10)
                        // give packageCount 10 and packagePercentage 6.
                        if (int.TryParse(firstTimeData.Tables[Constants.TABLE_FIRST].Rows[Constants.FIRST_INDEX]["iterationCount"].ToString(), out totalIteration))
                        {
                            ftrDetails.packagePercentage = totalIteration;
                        }
                    }
                    // Drops the DataSet reference after the two values have been copied.
                    firstTimeData = null;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, "Fendetec.Version5.Reports.GetRejectReasons : " + ex.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// This method will Dispose all objects used Unmanagd resources which are cleaned up by the Garbage Collector
        /// should implement the IDisposable interface.
        /// </summary>
        /// <param name="disposedStatus">disposedStatus</param>
        protected virtual void Dispose(bool disposedStatus)
        {
            // The flag makes repeated Dispose calls do nothing after the first disposing call.
            if (!IsDisposed)
            {
                // Only a call with true clears the references. The finalizer passes false, so in
                // that case neither the fields nor the flag change.
                if (disposedStatus)
                {
                    //objects
                    obj_user = null;
                    // After this, every report method fails: the query builders read prefixes and
                    // tenant ids through the now null references.
                    obj_db = null;
                    IsDisposed = true;
                }
            }
        }

        /// <summary>
        /// This Dispose method is exposed to the client to call to clean up resources and surpass the finalize method call.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Stops the finalizer from running for this instance, since its resources have already
            // been released.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Destructor - destructs the instance of the Reports class.
        /// </summary>
        ~Reports()
        {
            // Passes false, which leaves the references and the flag unchanged.
            Dispose(false);
        }
    }
}
