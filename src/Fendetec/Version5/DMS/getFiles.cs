/*
 * Runs document searches, facet and folder browsing, thumbnail and download lookups, and archive
 * actions for one logged-in user against a SQL database and a Solr index. The caller assigns db
 * and loggedinuser first; the methods that touch data reuse both and hand them to each settings,
 * storage, browse and security helper they create. A search goes loadforstartsearch, startsearch,
 * parseQuery, getjsonresponse, while GetAllFacetsDisplayInfo and GetAllVirtaulFolderDisplayInfo
 * build facet counts and a pivot folder tree. All three paths first load the application's primary
 * settings and facet fields, then call GetSecurity, which can append a security filter to
 * searchInput.fq that is later sent as an fq parameter. Most methods log exceptions through
 * Util.errorlogger and return an int code instead of throwing, with 0 meaning success.
 */
using System;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Web;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using SearchApp;

namespace Fendetec.Version5.DMS
{
    public class getFiles
    {
        #region "declaration"
        /// <summary>
        /// Database handle set through the db property. Its datadb prefix and nolock hint are
        /// spliced into the SQL text built in this class, and the same instance is assigned to each
        /// helper object created here, so they all work on one connection and transaction.
        /// </summary>
        private Util.karomidb obj_db;
        /// <summary>
        /// Current user set through loggedinuser. Its user_kid is used for the bookmark query, for
        /// the userid filter added when sort is 1, and for the collection-membership SQL in
        /// CheckOtherSecurity; it is also passed to every helper that receives db.
        /// </summary>
        private Fendetec.Security.user obj_user;

        /// <summary>
        /// Set to true only by Dispose(true), so a second Dispose call finds it set and does
        /// nothing.
        /// </summary>
        private bool IsDisposed;

        #endregion

        #region "constructor"

        /// <summary>
        /// Does no setup: db and loggedinuser must be assigned before any data method runs, because
        /// those methods read obj_db and obj_user without a null check and an exception would only
        /// surface as a logged error and a failure code.
        /// </summary>
        public getFiles()
        { }

        #endregion

        #region "public properties"

        /// <summary>
        /// Plain accessor over obj_db with no validation; ArchiveFile's helpers read it through
        /// this property while the rest of the class uses the field directly, and both see the same
        /// object.
        /// </summary>
        public Util.karomidb db
        {
            get
            {
                return this.obj_db;
            }
            set
            {
                this.obj_db = value;
            }
        }

        /// <summary>
        /// Plain accessor over obj_user; getjsonresponse and getAlljsonresponse read user_kid
        /// through this property rather than the field, so both names must refer to the same user.
        /// </summary>
        public Fendetec.Security.user loggedinuser
        {
            get
            {
                return this.obj_user;
            }
            set
            {
                this.obj_user = value;
            }
        }

        #endregion

        #region "public methods"

        #region "GetApplicationPrimarySettings"
        /// <summary>
        /// Loads the application's settings and turns its six primary ids into a Repository, then
        /// asks the same settings object for the boxes linked to that repository's SearchID. The
        /// result is -1 for a null or empty id, the code from loadbyapplicationid when that fails,
        /// or else the code from GetBoxForSearch. Because the repository is built before
        /// GetBoxForSearch runs, selectedRepository can be non-null while the method still returns
        /// a nonzero code, so callers test the code before using either output.
        /// </summary>
        public int GetApplicationPrimarySettings(string applicationId, out Fendetec.Artwork.Repository selectedRepository, out DataSet searchBoxList)
        {
            // Starts at -1 so a null or empty applicationId falls through the guard and returns -1
            // with both outputs left null.
            int int_return = -1;
            string str_sql = string.Empty;
            selectedRepository = null;
            searchBoxList = null;
            try
            {
                if (applicationId != null && applicationId != string.Empty)
                {
                    // The settings object gets this instance's db and user so the lookup runs in
                    // the same database context and under the same user as the caller.
                    Fendetec.Version5.Application.applicationsetting obj_applicationsetting = new Fendetec.Version5.Application.applicationsetting();
                    obj_applicationsetting.db = this.obj_db;
                    obj_applicationsetting.loggedinuser = this.obj_user;
                    int_return = obj_applicationsetting.loadbyapplicationid(applicationId);
                    if (int_return == 0)
                    {
                        selectedRepository = new Fendetec.Artwork.Repository();
                        selectedRepository.RepositoryID = obj_applicationsetting.primaryRepositoryId;
                        selectedRepository.BoxID = obj_applicationsetting.primaryBoxId;
                        selectedRepository.FolderID = obj_applicationsetting.primaryFolderId;
                        selectedRepository.SearchID = obj_applicationsetting.primarySearchId;
                        selectedRepository.ContentTypeID = obj_applicationsetting.primaryContentTypeId;
                        selectedRepository.FormVersionID = obj_applicationsetting.primaryContentFormVersionId;
                        // searchBoxList ends up as the box DataSet that the search methods turn
                        // into parentid filters; callers of this method take ownership of it.
                        int_return = obj_applicationsetting.GetBoxForSearch(selectedRepository.SearchID, out searchBoxList);
                    }

                }
            }
            catch (Exception exc)
            {
                // The out values may be partly set when the exception happens after the repository
                // was created, so a -1 here does not mean both outputs are null.
                Util.errorlogger.logerror(exc);
                Util.errorlogger.logmessage("GetApplicationPrimarySettings :: " + exc.Message);
                int_return = -1;
            }
            return int_return;

        }


        #endregion

        #region "loadforstartsearch"

        /// <summary>
        /// Entry point for a paged search. Real work happens only when generateFacetItems is true;
        /// otherwise it returns the code from GetApplicationPrimarySettings and leaves
        /// selectedObjects null. Before searching it writes the computed page number and start
        /// offset back into searchInput, so the caller sees the page it actually got.
        /// </summary>
        public int loadforstartsearch(searchvalues searchInput, out SelectedObjects selectedObjects)
        {
            Fendetec.Artwork.Repository objRepository = null;

            // Starts at 0 and is overwritten by GetApplicationPrimarySettings before use, so any
            // failure there skips the search.
            int int_return = 0;
            selectedObjects = null;

            string str_query = string.Empty;
            string str_QueryString = string.Empty;
            DataSet searchBoxList = null;

            int int_Page = 0,
                int_Start = 0,
                int_TotalCount = 0;
            try
            {
                int_return = this.GetApplicationPrimarySettings(searchInput.applicationId, out objRepository, out searchBoxList);
                if (int_return == 0)
                {
                    // A non-null q is copied with trailing whitespace removed; a null q leaves
                    // str_query empty, and startsearch then returns -1 without contacting the
                    // index.
                    if (searchInput.q != null || searchInput.q == "")
                    {
                        str_query = searchInput.q;
                        str_query = str_query.TrimEnd();
                    }

                    if (searchInput.generateFacetItems == true)
                    {
                        int int_quotient = 0;
                        // A non-empty generateNextFacetItems asks for the following page: the page
                        // number is currentPage plus one and the offset is that page times
                        // maxRecords. Example: currentPage 2 and maxRecords 20 give page 3 and
                        // start 60. Without it the request restarts at page 0, offset 0.
                        if (searchInput.generateNextFacetItems != null && searchInput.generateNextFacetItems != string.Empty)
                        {
                            int_Page = searchInput.currentPage;
                            int_Page++;
                            int_quotient = searchInput.maxRecords * int_Page;
                            if (int_quotient > int_TotalCount && int_TotalCount > 0)
                            {
                                return int_return;
                            }
                        }
                        else
                        {
                            int_Page = 0;
                            int_quotient = 0;
                        }
                        // Both values are stored on searchInput before the search so the caller
                        // can render paging from the same numbers that were sent as Solr's start
                        // parameter.
                        searchInput.currentPage = int_Page;
                        searchInput.start = int_quotient;

                        // Passes an empty base URL and true for bool_checkquerystring, so the
                        // caller's fq filters, including any security filter, are sent with the
                        // query.
                        int_return = this.startsearch(str_query, str_QueryString, int_quotient, true, true, objRepository, searchBoxList, searchInput.maxRecords, searchInput, out selectedObjects);
                    }




                }

            }
            catch (Exception exc)
            {
                Util.errorlogger.logerror(exc);
                int_return = -1;
            }
            return int_return;
        }

        #endregion

        #region "startsearch"

        #region "startsearch overload1"

        /// <summary>
        /// Builds the Solr field list, applies security, and only then runs the query through
        /// parseQuery. It returns -1 at once for an empty query, otherwise the first nonzero code
        /// from GetFacets, GetSecurity or parseQuery. When the user has neither full access nor an
        /// added security filter it returns 0 with selectedObjects still null, so callers must
        /// check for null as well as the code.
        /// </summary>
        private int startsearch(string str_query, string str_baseurl, int int_pagestartcount, bool bool_checkquerystring, bool bool_response, Fendetec.Artwork.Repository selectedRepository, DataSet obj_searchitems, int int_maxrecords, searchvalues searchInput, out SelectedObjects selectedObjects)
        {
            int int_return = -1;
            string str_pagequerystring = "";
            string str_querywithoutstart = "";
            string str_totalcount = "";
            int int_count = 0;
            DataSet obj_fields = null;
            selectedObjects = null;
            // Base fields requested from Solr. Facet fields are appended after these so each
            // result document carries the values needed for display.
            string str_returnFields = "id,objtype,name,parentid,parenttype,score";
            bool fullAccess = true;
            int extSecurity = 0;



            try
            {
                if (str_query == "" || str_query == null)
                {
                    return int_return;
                }

                // Loads the facet definitions for the repository's search; the same DataSet later
                // supplies both the facet.field list and the extra return fields.
                int_return = GetFacets(selectedRepository.SearchID, out obj_fields);
                if (int_return == 0)
                {
                    if (obj_fields != null)
                    {
                        for (int i = 0; i < obj_fields.Tables[0].Rows.Count; i++)
                        {
                            string fieldName = obj_fields.Tables[0].Rows[i]["facet_name"].ToString();
                            // Facet names that duplicate five of the base fields are skipped.
                            // Example: facets "author" and "name" make the list
                            // "id,objtype,name,parentid,parenttype,score,author".
                            if (fieldName != "name" && fieldName != "objtype" && fieldName != "id" && fieldName != "parentid" && fieldName != "parenttype")
                            {
                                if (str_returnFields != "")
                                {
                                    str_returnFields = str_returnFields + ",";
                                }
                                str_returnFields = str_returnFields + fieldName;
                            }
                        }
                    }
                    // The fq count is taken before GetSecurity so a larger count afterwards shows
                    // that a security filter was appended for this user.
                    int int_fqCount = (searchInput.fq != null) ? searchInput.fq.Count : 0;
                    // GetSecurity can add a filter to searchInput.fq and reports fullAccess and
                    // extSecurity; the FormVersionID field is passed by ref so the security
                    // helpers read the repository's form version.
                    int_return = GetSecurity(selectedRepository.BoxID, ref searchInput, ref selectedRepository.FormVersionID, out fullAccess, out extSecurity);
                    if (int_return == 0)
                    {
                        // Searching is allowed only with full access or when GetSecurity actually
                        // narrowed the query with a filter; without either the query is never
                        // sent.
                        if (fullAccess || (searchInput.fq != null && searchInput.fq.Count > int_fqCount))
                        {
                            // The facet DataSet is passed twice, as facet fields and as search
                            // fields, and the box list becomes the parentid filter inside
                            // getjsonresponse.
                            int_return = parseQuery(str_query, ref str_baseurl, int_pagestartcount, ref str_querywithoutstart, ref str_pagequerystring, ref str_totalcount, int_maxrecords, str_returnFields, ref int_count, ref obj_searchitems, ref obj_fields, ref obj_fields, bool_checkquerystring, bool_response, searchInput, out selectedObjects);
                            // Copies the extended security value from GetSecurity onto the result
                            // so the caller can apply it when rendering documents.
                            selectedObjects.DMSSecutiy = extSecurity;
                        }
                    }

                    // Both DataSets are cleared and disposed here, including the box list that the
                    // caller passed in, so the caller must not reuse its searchBoxList after this
                    // call.
                    if (obj_fields != null) { obj_fields.Clear(); obj_fields.Dispose(); }
                    obj_fields = null;
                    if (obj_searchitems != null) { obj_searchitems.Clear(); obj_searchitems.Dispose(); }
                    obj_searchitems = null;
                }
            }
            catch (Exception exc)
            {
                Util.errorlogger.logerror(exc);
                int_return = -1;
            }


            return int_return;

        }

        #endregion
        #endregion
        /// <summary>
        /// Returns every portal_classification column for the search's parameters that have a
        /// non-empty classification_name, by joining search parameters to form parameters and then
        /// to classifications. The facet_name column of each row becomes a Solr facet.field, and
        /// GenerateFacetNames reads columns by position from these rows. The result is the code
        /// from GetDataSet, or -1 when building or running the query throws.
        /// </summary>
        public int GetFacets(string searchID, out DataSet facetFeilds)
        {
            int int_return = -1;
            string str_sql = string.Empty;
            facetFeilds = null;
            try
            {
                // Only searchID comes from the caller and it is quoted through SqlEscape; the
                // datadb prefix and nolock hint come from the database object.
                str_sql = "select portal_classification.* from " + this.obj_db.datadb + "portal_sys_search_param " + this.obj_db.nolock + " " +
                            " inner join " + obj_db.datadb + "form_parameter " + obj_db.nolock + " on  form_parameter.parameter_id=portal_sys_search_param.parameter_id " +
                            " and  search_id='" + SqlEscape(searchID) + "' and classification_name<> '' "
                            + " inner join  " + obj_db.datadb + "portal_classification " + obj_db.nolock + " on portal_classification.classification_name=form_parameter.classification_name";

                int_return = obj_db.GetDataSet(str_sql, out facetFeilds);

            }
            catch (Exception exc)
            {
                // Logs the return code before the exception, which tells whether the failure came
                // before or after GetDataSet ran.
                Util.errorlogger.logmessage("loadfacets ::" + int_return);
                Util.errorlogger.logerror(exc);
                int_return = -1;
            }
            return int_return;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal; example: it's
        /// becomes it''s. Convert.ToString turns a null object into an empty string, so null input
        /// gives ''.
        /// </summary>
        private static string SqlEscape(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /* called from startsearch */
        private int parseQuery(string str_query, ref string str_baseurl, int int_pagestartcount, ref string str_querywithoutstart, ref string str_pagequerystring, ref string str_totalcount, int int_maxreqrecords, string str_returnfields, ref int int_count, ref DataSet obj_searchitems, ref DataSet obj_facetfields, ref DataSet obj_searchfields, bool bool_checkquerystring, bool bool_response, searchvalues searchInput, out SelectedObjects selectedObjects)
        {
            // Sends the search through getjsonresponse and packs the reply into a SelectedObjects.
            // If the first attempt fails with the maxClauseCount flag set, it turns highlighting
            // off and tries once more. A reply with a response node yields 0 and a populated
            // result with numFound as totalCount; otherwise the code stays -1.
            int int_return = -1;
            int totalCount = 0;

            bool bool_json = false;
            bool bool_hiterror = false;
            JObject jObject = null;

            selectedObjects = null;
            try
            {
                bool_json = getjsonresponse(str_query, ref str_baseurl, int_pagestartcount, ref str_querywithoutstart, ref str_pagequerystring, ref str_totalcount, int_maxreqrecords, str_returnfields, ref int_count, ref obj_searchitems, ref obj_facetfields, ref obj_searchfields, out jObject, out bool_hiterror, searchInput.showminor, searchInput.sort, bool_checkquerystring, searchInput.chkSearch, 0, searchInput);
                if (bool_json == false)
                {
                    if (bool_hiterror == true)
                    {
                        // Setting showhit to "0" makes getjsonresponse leave out the hl, hl.fl and
                        // debugQuery parameters, giving a smaller request for the single retry;
                        // the change stays on searchInput after this call.
                        searchInput.showhit = "0";
                        bool_json = getjsonresponse(str_query, ref str_baseurl, int_pagestartcount, ref str_querywithoutstart, ref str_pagequerystring, ref str_totalcount, int_maxreqrecords, str_returnfields, ref int_count, ref obj_searchitems, ref obj_facetfields, ref obj_searchfields, out jObject, out bool_hiterror, searchInput.showminor, searchInput.sort, bool_checkquerystring, searchInput.chkSearch, 0, searchInput);
                    }
                }

                if (jObject != null)
                {
                    JToken obj_jtokenhiglight = jObject.SelectToken("highlighting");
                    JToken obj_debugObject = jObject.SelectToken("debug");
                    JToken obj_response = jObject["response"];

                    if (obj_response != null)
                    {
                        // numFound is read as text and parsed; a value that does not parse as
                        // Int32 leaves totalCount at 0 while the result is still built.
                        str_totalcount = obj_response["numFound"].ToString();
                        Int32.TryParse(str_totalcount, out totalCount);

                        // The result keeps the whole reply plus shortcuts to its debug,
                        // highlighting and response parts, so callers need not walk the JSON
                        // themselves.
                        selectedObjects = new SelectedObjects();
                        selectedObjects.objects = jObject;
                        selectedObjects.debug = obj_debugObject;
                        selectedObjects.highlights = obj_jtokenhiglight;
                        selectedObjects.totalCount = totalCount;
                        selectedObjects.response = obj_response;
                        selectedObjects.boxList = obj_searchfields;
                        int_return = 0;
                    }
                    else if (bool_json == true)
                    {
                        selectedObjects.totalCount = 0;
                        int_return = 0;
                    }
                    else
                    {
                        Util.errorlogger.logmessage("Response is null");
                    }
                }
                else if (bool_json == true)
                {
                    selectedObjects.totalCount = 0;
                    int_return = 0;
                }
                else
                {
                    Util.errorlogger.logmessage("Error in fetching data from Slor");
                }
            }
            catch (Exception exp)
            {
                Util.errorlogger.logerror(exp);
                int_return = -1;
            }
            return int_return;
        }

        #region "getjsonresponse"
        /* called from parseQuery */
        private bool getjsonresponse(string str_query, ref string str_baseurl, int int_pagestartcount, ref string str_querywithoutstart, ref string str_pagequerystring, ref string str_totalcount, int int_maxreqrecords, string str_returnfields, ref int int_count, ref DataSet obj_searchitems, ref DataSet obj_facetfields, ref DataSet obj_searchfields, out JObject obj_object, out bool bool_hiterror, int int_showminor, string str_sort, bool bool_checkquerystring, string str_chksearch, int int_recursivecall, searchvalues searchInput)
        {
            // Builds the Solr select URL and sends it twice. The first reply is used only to read
            // back the echoed facet.field parameters; those names are appended again with
            // {!ex=name} so each facet's counts ignore filters carrying its own tag, an optional
            // bookmark filter is added, and the second reply becomes obj_object. It returns true
            // once the second request completes; on any exception it returns false and sets
            // bool_hiterror when the message contains maxClauseCount.
            obj_object = null;
            bool_hiterror = false;
            bool returnFlag = false;
            string str_return = string.Empty;
            string str_searchUrl = null;
            String str_SolrResulturl = null;

            try
            {
                // The tenant-specific Solr base URL comes from the server configuration on the
                // database object.
                str_SolrResulturl = obj_db.serverconfig.solrtenanturl() + "/select";
                QueryStringHelper qs = new QueryStringHelper();
                qs.Add("wt", "json");
                // An empty query becomes allText:*, which matches every document with any allText
                // value.
                if (str_query == "")
                {
                    str_query = "allText:*";
                }
                qs.Add("q", str_query);
                qs.Add("rows", int_maxreqrecords.ToString());
                // The caller's fq list, including any security filter from GetSecurity, is sent
                // only when bool_checkquerystring is true.
                if (bool_checkquerystring == true)
                {
                    GetFacetQueryString(searchInput.fq, qs);
                }
                string str_boxid;
                // Box ids become one OR filter on parentid, and the same ids are gathered as a
                // quoted SQL list for the bookmark lookup. Example: boxes 10 and 11 give fq
                // "parentid:10 OR parentid:11" and str_return "'10' , '11'". An id already found
                // in the query string past its first character is left out of both.
                if (obj_searchitems != null)
                {

                    str_boxid = "";
                    if (obj_searchitems.Tables[0].Rows.Count > 0)
                    {
                        for (int i = 0; i < obj_searchitems.Tables[0].Rows.Count; i++)
                        {
                            if (qs.ToString().IndexOf(obj_searchitems.Tables[0].Rows[i]["box_id"].ToString()) <= 0)
                            {
                                if (str_boxid != "")
                                {
                                    str_boxid = str_boxid + " OR ";
                                    str_return = str_return + " , ";
                                }
                                str_boxid = str_boxid + "parentid:" + obj_searchitems.Tables[0].Rows[i]["box_id"];
                                str_return = str_return + "'" + SqlEscape(obj_searchitems.Tables[0].Rows[i]["box_id"]) + "'";
                            }
                        }
                    }
                    if (str_boxid != "" && str_boxid != null)
                    {
                        qs.Add("fq", str_boxid);
                    }
                }

                // Results are limited to objtype 2002, and the asset-name filter is tagged
                // fs_assetversionname so a facet of that name can exclude it through {!ex} in the
                // second request.
                qs.Add("fq", "objtype:2002");
                qs.Add("fq", "{!tag=fs_assetversionname}" + GetUrlCustomFilter(searchInput.applicationId));
                int sortOrder;
                // Sort value 1 also limits results to the current user's documents through a
                // filter tagged userid.
                if (Int32.TryParse(str_sort, out sortOrder))
                {
                    if (sortOrder == 1)
                    {
                        qs.Add("fq", "{!tag=userid}userid:" + this.loggedinuser.user_kid);
                    }
                }
                // Any integer sort value adds a sort parameter; BuildSortOrderQuery gives
                // "last_modified desc" for 1 and 2 and an empty string for other values.
                if (str_sort != null)
                {
                    if (Int32.TryParse(str_sort, out sortOrder))
                    {
                        qs.Add("sort", BuildSortOrderQuery(sortOrder));
                    };
                }
                // Each configured facet becomes a plain facet.field; the {!ex} variants are added
                // later from the echoed parameters.
                if (obj_facetfields != null)
                {
                    for (int i = 0; i < obj_facetfields.Tables[0].Rows.Count; i++)
                    {
                        string str_fieldname = obj_facetfields.Tables[0].Rows[i]["facet_name"].ToString();

                        qs.Add("facet.field", str_fieldname);
                    }
                }
                qs.Add("facet.mincount", "0");
                // The query string is captured without start and then with start, but only on a
                // non-recursive call; both calls from parseQuery pass 0, so both captures happen
                // there.
                if (int_recursivecall == 0)
                {
                    str_querywithoutstart = qs.ToString();
                }
                qs.Add("start", int_pagestartcount.ToString());
                if (int_recursivecall == 0)
                {
                    str_pagequerystring = qs.ToString();
                }

                // Highlighting on content and author is requested only when showhit is "1";
                // parseQuery sets it to "0" before its retry.
                if (searchInput.showhit == "1")
                {
                    qs.Add("hl", "on");
                    qs.Add("hl.fl", "content,author");
                }
                if (str_returnfields != null)
                {
                    qs.Add("fl", str_returnfields);
                }
                // When minor versions are hidden and the query holds no "versionno:" past its
                // first character, the q value gets " & versionno:0" appended. Example: "report"
                // becomes "report & versionno:0".
                if (int_showminor == 0 && str_query.IndexOf("versionno:") <= 0)
                {
                    qs.Replace("q", str_query, str_query + " & versionno:0");
                }
                string str_qsitems = qs.ToString();

                str_searchUrl = str_SolrResulturl + str_qsitems;
                if (searchInput.showhit == "1")
                {
                    str_searchUrl += "&debugQuery=on";
                }
                // The first reply is needed because Solr echoes the sent parameters in
                // responseHeader, and these supply the facet names used below.
                obj_object = HttpJson.Get(str_searchUrl);
                returnFlag = true;

                // Takes the last property of responseHeader and strips its "params": prefix to
                // turn it into a stand-alone object. Example: "params":{"facet.field":["a","b"]}
                // becomes {"facet.field":["a","b"]}. This relies on params being the last property
                // of responseHeader.
                var json = JsonConvert.SerializeObject(obj_object.SelectToken("responseHeader").Last());

                var responseHeader = new JObject();
                responseHeader = (JObject)JsonConvert.DeserializeObject(json.Replace("\"params\":", ""));

                // Solr echoes a repeated parameter as an array and a single one as a string, so
                // the code below handles both shapes.
                var token = responseHeader["facet.field"];

                #region "added to get all facet fields separately"
                string fieldFilter = "";
                if (token != null)
                {
                    // Array form: each name n adds &facet.field={!ex=n}n. Example: a and b give
                    // "&facet.field={!ex=a}a&facet.field={!ex=b}b". The single-value branch below
                    // does the same for one name.
                    if (token.ToString().Contains("["))
                    {
                        foreach (string filterItems in token)
                        {
                            fieldFilter = fieldFilter + "&facet.field={!ex=" + filterItems + "}" + filterItems;
                        }
                        str_searchUrl += fieldFilter;
                    }
                    else
                    {
                        str_searchUrl += "&facet.field={!ex=" + token.ToString() + "}" + token.ToString();
                    }
                }
                #endregion  "added to get all facet fields separately"

                // For the bookmark view, only documents the user bookmarked in the collected boxes
                // are kept. The return code of GetBookmarkedFiles is ignored; an empty result
                // becomes "&fq=-id:*", which excludes every document, so an empty bookmark list
                // shows no results rather than all results.
                if ((searchInput.bookmark == true))
                {
                    string queryForBookmark = string.Empty;
                    GetBookmarkedFiles(str_return, out queryForBookmark);
                    if (queryForBookmark == null || queryForBookmark == string.Empty)
                    {
                        queryForBookmark = "&fq=-id:*";
                    }
                    str_searchUrl += queryForBookmark;
                }

                // The second request replaces the first reply, so obj_object holds the faceted,
                // bookmark-filtered response that parseQuery reads.
                obj_object = HttpJson.Get(str_searchUrl);
                returnFlag = true;
            }
            catch (Exception exp)
            {
                returnFlag = false;

                Util.errorlogger.logerror(exp);
                // Only a message with text before "maxClauseCount" sets the retry flag; the base
                // URL's showhit parameter is switched off as well.
                if (exp.Message.IndexOf("maxClauseCount") > 0)
                {
                    bool_hiterror = true;
                    str_baseurl = str_baseurl.Replace("&showhit=1", "&showhit=0");
                }

            }
            return returnFlag;

        }
        #endregion

        /// <summary>
        /// Appends each entry of the fq list as its own fq parameter with Append; both branches do
        /// the same, and a null or empty list, or a null helper, adds nothing.
        /// </summary>
        private void GetFacetQueryString(List<string> fq, QueryStringHelper qs)
        {
            if (fq != null && fq.Count > 0)
            {
                if (fq.Count > 1)
                {
                    for (int i = 0; i < fq.Count; i++)
                    {
                        string str_fq = (string)fq[i];
                        if (qs != null)
                        {
                            qs.Append("fq", str_fq);
                        }
                    }
                }
                else
                {
                    string str_fq = (string)fq[0];
                    if (qs != null)
                    {
                        qs.Append("fq", str_fq);
                    }
                }
            }
        }
        /// <summary>
        /// Returns, in str_return, an fq fragment that limits results to the current user's
        /// bookmarked files in the given boxes. allBoxId is placed inside IN ( ) as it stands, so
        /// it must already be a quoted SQL list such as "'10' , '11'", which getjsonresponse
        /// builds. The result is the code from GetDataSet; no matching rows leaves str_return
        /// empty.
        /// </summary>
        public int GetBookmarkedFiles(string allBoxId, out string str_return)
        {
            int int_return = -1;
            string str_sql = string.Empty;
            str_return = string.Empty;
            DataSet ds = null;
            try
            {
                // Matches favourites added by the current user whose file has binflag 0 and lies
                // in one of the listed boxes.
                str_sql = "select objectid from " + this.obj_db.datadb + " kb_favourite " + this.obj_db.nolock + " " +
                            " inner join " + obj_db.datadb + "kb_file on kb_file.fileid=kb_favourite.objectid " +
                            " and kb_file.binflag=0 and boxid in (" + allBoxId + ") and kb_favourite.addedby='" + SqlEscape(this.obj_user.user_kid) + "'";

                int_return = obj_db.GetDataSet(str_sql, out ds);
                if ((int_return == 0) && (ds != null))
                {
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        // All branches add "id:" plus the value, and every row except the last
                        // also adds " OR ". Example: rows 7 and 9 give "id:7 OR id:9".
                        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                        {
                            string strValue = ds.Tables[0].Rows[i]["objectid"].ToString().Trim();
                            if (ds.Tables[0].Rows.Count == 1)
                            {
                                str_return = (str_return + "id:" + strValue);
                            }
                            else if (i == ds.Tables[0].Rows.Count - 1)
                            {
                                str_return = (str_return + "id:" + strValue);
                            }
                            else if (i == 0)
                            {
                                str_return = (str_return + "id:" + strValue + " OR ");
                            }
                            else
                            {
                                str_return = (str_return + "id:" + strValue + " OR ");
                            }
                        }
                        // The whole clause is URL-encoded once and prefixed with &fq= so it can be
                        // appended straight onto the search URL.
                        str_return = "&fq=" + HttpUtility.UrlEncode(str_return);
                        ds.Clear();
                        ds.Dispose();
                    }
                    // The DataSet is cleared and disposed only when it had rows; an empty one is
                    // just dropped.
                    ds = null;
                }
            }
            catch (Exception exp)
            {
                Util.errorlogger.logmessage(exp.Message);
                Util.errorlogger.logerror(exp);
            }
            return int_return;
        }

        #region "setting security url parameter"
        /// <summary>
        /// This method is to get the customvars for seaching.
        /// </summary>
        public string GetUrlCustomFilter(string applicationID)
        {
            // Builds a URL-encoded OR list of fs_assetversionname:"name" for the distinct asset
            // names whose version belongs to the application and has issearch 1 and active 1.
            // Example: names A and B give the encoded form of fs_assetversionname:"A" OR
            // fs_assetversionname:"B". With no rows, a failed query or an exception the result is
            // empty, and the callers then send the tag prefix with nothing after it.
            string str_return = string.Empty;
            string str_sql = string.Empty;
            DataSet ds = null;

            try
            {
                str_sql = "select distinct asset_version.assetname from " + obj_db.datadb + "asset_master " + obj_db.nolock + " " +
                        "inner join " + obj_db.datadb + "asset_version " + obj_db.nolock + " on asset_master.assetid=asset_version.assetid " +
                        " where asset_version.applicationid='" + SqlEscape(applicationID) + "' and issearch='1' and active=1";
                if (obj_db.GetDataSet(str_sql, out ds) == 0)
                {
                    if (ds.Tables[0].Rows.Count != 0)
                    {
                        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                        {
                            if (i == ds.Tables[0].Rows.Count - 1)
                            {
                                // Each name is Solr-escaped before being quoted and URL-encoded;
                                // pieces are encoded one at a time and joined, which gives the
                                // same text as encoding the whole list.
                                str_return = str_return + HttpUtility.UrlEncode("fs_assetversionname:\"" + SolrEscapeSpecialChar(ds.Tables[0].Rows[i][0].ToString()) + "\"");
                            }
                            else
                            {
                                str_return = str_return + HttpUtility.UrlEncode("fs_assetversionname:\"" + SolrEscapeSpecialChar(ds.Tables[0].Rows[i][0].ToString()) + "\" OR ");
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Util.errorlogger.logerror(exp, exp.Message);
            }
            return str_return;
        }

        /// <summary>
        /// This method escapes the special char in the Input string
        /// </summary>
        /// <param name="solrvalue">value which needs to be processed</param>
        /// <returns></returns>
        private string SolrEscapeSpecialChar(string solrvalue)
        {
            // A null or empty value is returned unchanged; only the characters listed below gain a
            // leading backslash and all others pass through.
            if (solrvalue == null || solrvalue == "")
            {
                return solrvalue;
            }
            else
            {
                // Backslash is handled first because every later replacement inserts a backslash
                // that would otherwise be doubled again. Example: a(b becomes a\(b, and a\b
                // becomes a\\b.
                solrvalue = solrvalue.Replace(@"\", @"\\");
                solrvalue = solrvalue.Replace("&", @"\&");
                solrvalue = solrvalue.Replace("!", @"\!");
                solrvalue = solrvalue.Replace("(", @"\(");
                solrvalue = solrvalue.Replace(")", @"\)");
                solrvalue = solrvalue.Replace("{", @"\{");
                solrvalue = solrvalue.Replace("}", @"\}");
                solrvalue = solrvalue.Replace("[", @"\[");
                solrvalue = solrvalue.Replace("]", @"\]");
                solrvalue = solrvalue.Replace("^", @"\^");
                solrvalue = solrvalue.Replace("\"", @"\""");
                solrvalue = solrvalue.Replace("~", @"\~");
                solrvalue = solrvalue.Replace("?", @"\?");
            }
            return solrvalue;
        }
        #endregion

        /// <summary>
        /// Maps 1 and 2 to the same "last_modified desc" order; any other number gives UrlEncode of
        /// an empty string, which is empty. Sort 1 and 2 differ only by the userid filter that the
        /// query builders add for 1.
        /// </summary>
        private string BuildSortOrderQuery(int sort)
        {
            string str_return = string.Empty;
            try
            {
                if (sort == 1)
                {
                    str_return = "last_modified desc";
                }
                else if (sort == 2)
                {
                    str_return = "last_modified desc";
                }
                else
                {
                    str_return = HttpUtility.UrlEncode("");
                }
            }
            catch (Exception exp)
            {
                Util.errorlogger.logerror(exp, "BuildSortOrderQuery : " + exp.Message);
            }
            return str_return;
        }

        #endregion

        #region "get all facets"
        /// <summary>
        /// Gets facet counts for the query, without documents, and turns them into SolrFacet
        /// objects, then marks the caller's selections and optionally builds auto-complete
        /// suggestions. Setup matches startsearch: primary settings, facet fields, the extended
        /// field list and GetSecurity. solrData stays null when access is denied or the request
        /// fails; the return code reports only the setup steps and does not reflect a failed Solr
        /// request.
        /// </summary>
        public int GetAllFacetsDisplayInfo(string query, string showhit, string applicationId, searchvalues searchInput, out List<Fendetec.Artwork.SolrFacet> solrData, out List<Fendetec.Artwork.facetJson> facetList)
        {

            int int_return = 0;
            DataSet obj_facetfields = null;
            DataSet searchBoxList = null;
            Fendetec.Artwork.Repository selectedRepository = null;
            string str_returnFields = "id,objtype,name,parentid,parenttype,score";
            solrData = null;
            facetList = null;
            bool fullAccess = false;
            try
            {
                // An empty query becomes "*", which getAlljsonresponse sends as allText:* &
                // versionno:0.
                if (query == "" || query == null)
                {
                    query = "*";
                }
                int_return = GetApplicationPrimarySettings(applicationId, out selectedRepository, out searchBoxList);
                if (int_return == 0)
                {
                    int_return = GetFacets(selectedRepository.SearchID, out obj_facetfields);
                    if (int_return == 0)
                    {
                        if (obj_facetfields != null)
                        {
                            for (int i = 0; i < obj_facetfields.Tables[0].Rows.Count; i++)
                            {
                                string fieldName = obj_facetfields.Tables[0].Rows[i]["facet_name"].ToString();
                                if (fieldName != "name" && fieldName != "objtype" && fieldName != "id" && fieldName != "parentid" && fieldName != "parenttype")
                                {
                                    if (str_returnFields != "")
                                    {
                                        str_returnFields = str_returnFields + ",";
                                    }
                                    str_returnFields = str_returnFields + fieldName;
                                }
                            }
                        }
                        JObject jObject = null;
                        bool hitError = false;
                        int extSecurity = 0;

                        // Same before-and-after fq count test as in startsearch: a larger count
                        // means a security filter narrows the facet query.
                        int int_fqCount = (searchInput.fq != null) ? searchInput.fq.Count : 0;
                        int_return = GetSecurity(selectedRepository.BoxID, ref searchInput, ref selectedRepository.FormVersionID, out fullAccess, out extSecurity);

                        if (int_return == 0)
                        {
                            if (fullAccess || (searchInput.fq != null && searchInput.fq.Count > int_fqCount))
                            {
                                // The request must report success and also return an object before
                                // facets are built.
                                if (getAlljsonresponse(query, str_returnFields, showhit, ref searchBoxList, ref obj_facetfields, ref obj_facetfields, searchInput,out jObject, out hitError)
                                    && jObject != null)
                                {
                                    // GenerateFacetNames keeps only facets that have a display
                                    // name in the facet DataSet, so unconfigured fields never
                                    // reach the caller.
                                    GenerateFacetNames(ref obj_facetfields, ref jObject, out solrData);

                                    if (solrData != null)
                                    {
                                        MarkSelectedItems(ref solrData, searchInput);
                                    }
                                    // Suggestions are built only when generateAutoComplete is
                                    // "true" in any letter case and searchdata holds the typed
                                    // text.
                                    if (solrData != null && searchInput.generateAutoComplete != null && searchInput.generateAutoComplete.ToLower() == "true" && searchInput.searchdata != null)
                                    {
                                        facetList = GenerateAutoCompleteJSON(searchInput.searchdata, jObject, ref solrData);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        Util.errorlogger.logmessage("Unable to get primary repository:: " + int_return);
                    }

                }
                else
                {
                    Util.errorlogger.logmessage("Unable to get primary repository:: " + int_return);
                }

            }
            catch (Exception exp)
            {
                Util.errorlogger.logmessage("GetAllFacetsDisplayInfo:: " + int_return);
                Util.errorlogger.logerror(exp);
            }

            return int_return;

        }

        /// <summary>
        /// Builds a counts-only facet request: rows 0, facet on, every facet value with facet.limit
        /// -1 and mincount 0, sorted by count. Unlike getjsonresponse it always applies the
        /// caller's fq list, always adds versionno:0 to q, and sends no sort or bookmark
        /// parameters. It makes the same two requests, the second adding {!ex} facet fields taken
        /// from the echoed parameters, and returns true once that finishes.
        /// </summary>
        private bool getAlljsonresponse(string str_Query, string str_returnfields, string showhit, ref DataSet obj_searchitems, ref DataSet obj_facetfields, ref DataSet obj_searchfields, searchvalues searchInput, out JObject obj_object, out bool bool_hiterror)
        {
            string str_item = "";
            bool bool_return = false;
            string str_SolrResulturl = null;
            string str_searchUrl = null;
            obj_object = null;
            bool_hiterror = false;

            try
            {
                str_SolrResulturl = obj_db.serverconfig.solrtenanturl() + "/select";
                QueryStringHelper qs = new QueryStringHelper();
                qs.Add("wt", "json");
                if (str_Query == null || str_Query.Trim() == "")
                {
                    qs.Add("q", "allText:* & versionno:0");
                }
                else
                {
                    // The trimmed query is prefixed with allText: and limited to version 0.
                    // Example: "invoice" becomes "allText:invoice & versionno:0".
                    qs.Add("q", "allText:" + str_Query.Trim() + " & versionno:0");
                }
                // No documents are returned; only facet_counts in the reply is used.
                qs.Add("rows", "0");

                qs.Add("facet", "true");
                int sortOrder;
                if (Int32.TryParse(searchInput.sort, out sortOrder))
                {
                    if (sortOrder == 1)
                    {
                        // Sort value 1 limits the counts to documents of the current user,
                        // matching the search path.
                        qs.Add("fq", "{!tag=userid}userid:" + this.loggedinuser.user_kid);
                    }
                }
                GetFacetQueryString(searchInput.fq, qs);

                if (obj_searchitems != null)
                {
                    str_item = "";
                    if (obj_searchitems.Tables[0].Rows.Count > 0)
                    {
                        for (int i = 0; i < obj_searchitems.Tables[0].Rows.Count; i++)
                        {
                            if (qs.ToString().IndexOf(obj_searchitems.Tables[0].Rows[i]["box_id"].ToString()) <= 0)
                            {
                                if (str_item != "")
                                {
                                    str_item = str_item + " OR ";
                                }
                                str_item = str_item + "parentid:" + obj_searchitems.Tables[0].Rows[i]["box_id"];
                            }
                        }
                    }
                    if (str_item != "" && str_item != null)
                    {
                        qs.Add("fq", str_item);
                    }
                }
                qs.Add("fq", "objtype:2002");
                qs.Add("fq", "{!tag=fs_assetversionname}" + GetUrlCustomFilter(searchInput.applicationId));
                if (obj_facetfields != null)
                {
                    for (int i = 0; i < obj_facetfields.Tables[0].Rows.Count; i++)
                    {
                        string str_fieldname = obj_facetfields.Tables[0].Rows[i]["facet_name"].ToString();
                        qs.Add("facet.field", str_fieldname);
                    }
                }
                // Limit -1 returns all values of each field and mincount 0 keeps zero-count
                // values, so every configured value can be listed.
                qs.Add("facet.limit", "-1");
                qs.Add("facet.mincount", "0");
                qs.Add("facet.sort", "count");
                qs.Add("start", "0");
                if (showhit == "1")
                {
                    qs.Add("hl", "on");
                    qs.Add("hl.fl", "content,author");
                }
                if (str_returnfields != null)
                {
                    qs.Add("fl", str_returnfields);
                }
                string str_qsitems = qs.ToString();

                str_searchUrl = str_SolrResulturl + str_qsitems;
                if (showhit == "1")
                {
                    str_searchUrl += "&debugQuery=on";
                }

                obj_object = HttpJson.Get(str_searchUrl);
                bool_return = true;
                var json = JsonConvert.SerializeObject(obj_object.SelectToken("responseHeader").Last());

                var responseHeader = new JObject();
                responseHeader = (JObject)JsonConvert.DeserializeObject(json.Replace("\"params\":", ""));

                var token = responseHeader["facet.field"];

                #region "added to get all facet fields separately"
                string fieldFilter = "";
                // Same array-or-string handling of the echoed facet.field as in getjsonresponse,
                // producing one {!ex=name}name entry per facet.
                if (token.ToString().Contains("["))
                {
                    foreach (string filterItems in token)
                    {
                        fieldFilter = fieldFilter + "&facet.field={!ex=" + filterItems + "}" + filterItems;
                    }
                    str_searchUrl += fieldFilter;
                }
                else
                {
                    str_searchUrl += "&facet.field={!ex=" + token.ToString() + "}" + token.ToString();
                }
                #endregion  "added to get all facet fields separately"

                obj_object = HttpJson.Get(str_searchUrl);
                bool_return = true;
            }
            catch (Exception exp)
            {
                Util.errorlogger.logmessage(exp.Message);
                Util.errorlogger.logerror(exp);
            }
            return bool_return;

        }

        /// <summary>
        /// Converts facet_counts.facet_fields into SolrFacet objects. Each field is matched to its
        /// row in the facet DataSet by facet_name; fields with no row or an empty display name are
        /// dropped. Solr returns each field's values as a flat array that alternates value and
        /// count, so the loop toggles between starting an item and completing it with its count. On
        /// an exception solrData keeps the facets finished so far.
        /// </summary>
        private void GenerateFacetNames(ref DataSet obj_facetfieldds, ref JObject obj_object, out List<Fendetec.Artwork.SolrFacet> solrData)
        {
            string str_fieldShowName = "";
            int int_fieldDataType = 0;
            int int_displayType = 0;
            int int_uid = 0;
            solrData = null;
            try
            {
                solrData = new List<Fendetec.Artwork.SolrFacet>();
                // Indexes facet_counts directly, so a reply without it throws and ends in the
                // catch with an empty list.
                var jToken = obj_object["facet_counts"].SelectToken("facet_fields");

                if (jToken != null)
                {
                    foreach (var fieldItemList in jToken)
                    {
                        Fendetec.Artwork.SolrFacet solroutput = new Fendetec.Artwork.SolrFacet();
                        str_fieldShowName = "";
                        int_fieldDataType = 0;
                        int_displayType = 0;


                        var jobjList = (JProperty)fieldItemList;

                        string str_fieldname = jobjList.Name.ToString();

                        if (obj_facetfieldds != null)
                        {
                            string str_filter = "(facet_name='" + str_fieldname + "')";
                            DataRow[] foundrows = obj_facetfieldds.Tables[0].Select(str_filter);
                            if (foundrows.Length != 0)
                            {
                                // Columns are read by position: 2 gives the display name, 6 the
                                // data type and 7 the display type. A value in 6 or 7 that is not
                                // numeric throws in Convert.ToInt32.
                                str_fieldShowName = foundrows[0][2].ToString();
                                int_fieldDataType = Convert.ToInt32(foundrows[0][6].ToString());
                                int_displayType = Convert.ToInt32(foundrows[0][7].ToString());
                            }
                            foundrows = null;
                        }
                        solroutput.Name = str_fieldname;
                        if (str_fieldShowName != null && str_fieldShowName != "")
                        {
                            solroutput.DisplayName = str_fieldShowName;
                            solroutput.DisplayType = int_displayType;
                            solroutput.DataType = int_fieldDataType;
                            bool index = false;
                            Fendetec.Artwork.SolrFacet.Item item = null;
                            // Example: ["pdf",3,"doc",0] gives item pdf with count 3 and item doc
                            // with count 0.
                            foreach (var fieldList in jobjList.Values())
                            {
                                var obj_fieldname = (JValue)fieldList;
                                if (index == true)
                                {
                                    item.MatchedCount = int.Parse(obj_fieldname.Value.ToString());
                                    // FacetValue holds the field name, not the item value; the
                                    // value is in NodeValue and Name.
                                    item.FacetValue = solroutput.Name.Trim();
                                    solroutput.Items.Add(item);
                                }
                                else
                                {
                                    item = new Fendetec.Artwork.SolrFacet.Item();
                                    // Each value is run through decodexml before being stored as
                                    // NodeValue, Name and DisplayName.
                                    string nodeValue = Util.glbfunctions.decodexml(obj_fieldname.Value.ToString().Trim());
                                    item.NodeValue = nodeValue;
                                    item.Name = nodeValue.Trim();
                                    item.DisplayName = nodeValue.Trim();
                                    // int_uid is not reset per facet, so items get 0, 1, 2 and so
                                    // on across all facets in one call; GetSelectionTabsHTML sends
                                    // this UID back for unchecking.
                                    item.UID = int_uid;
                                    int_uid++;
                                }
                                index = (index == true ? false : true);
                            }
                            solrData.Add(solroutput);

                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Util.errorlogger.logmessage("GenerateFacetNames ::" + exp.Message);
                Util.errorlogger.logerror(exp);
            }
        }

        /// <summary>
        /// Sets IsSelected on facet items named in searchInput. Nothing happens unless chkSearch is
        /// set; it is parsed with Convert.ToBoolean, so only true or false in any letter case is
        /// accepted and other text throws into the catch. Every checkedItems entry sets its item to
        /// that flag; when the flag is false, the single facetType and ItemName pair is also set to
        /// false.
        /// </summary>
        public void MarkSelectedItems(ref List<Fendetec.Artwork.SolrFacet> solrData, searchvalues searchInput)
        {
            List<Fendetec.Artwork.checkedFacets> searchEntries = null;
            try
            {
                searchEntries = searchInput.checkedItems;
                if (searchInput.chkSearch != null && searchInput.chkSearch != string.Empty)
                {
                    bool isChecked = Convert.ToBoolean(searchInput.chkSearch);
                    if (searchEntries != null && searchEntries.Count > 0)
                    {
                        foreach (Fendetec.Artwork.checkedFacets cf in searchEntries)
                        {
                            Predicate<Fendetec.Artwork.SolrFacet> findSearchInFacet =
                                  delegate(Fendetec.Artwork.SolrFacet s)
                                  {
                                      // Facet and item names are compared after trimming and
                                      // upper-casing, so "Type " matches "TYPE".
                                      return s.Name.Trim().ToUpper() == cf.FacetType.Trim().ToUpper();
                                  };

                            // FindLastIndex picks the last match, so when names repeat only the
                            // last facet or item is changed.
                            int facetIndex = solrData.FindLastIndex(findSearchInFacet);
                            if (facetIndex >= 0)
                            {
                                {
                                    Predicate<Fendetec.Artwork.SolrFacet.Item> findItemInfacet =
                                     delegate(Fendetec.Artwork.SolrFacet.Item s)
                                     {
                                         return s.Name.Trim().ToUpper() == cf.ItemName.Trim().ToUpper();
                                     };

                                    int itemIndex = solrData[facetIndex].Items.FindLastIndex(findItemInfacet);
                                    if (itemIndex >= 0)
                                    {
                                        solrData[facetIndex].Items[itemIndex].IsSelected = isChecked;
                                    }
                                }
                            }
                        }
                    }
                    // This second pass handles a single unchecked item named directly on
                    // searchInput rather than in checkedItems.
                    if (isChecked == false && searchInput.facetType != null)
                    {
                        Predicate<Fendetec.Artwork.SolrFacet> findSearchInFacet =
                                 delegate(Fendetec.Artwork.SolrFacet s)
                                 {
                                     return s.Name.Trim().ToUpper() == searchInput.facetType.Trim().ToUpper();
                                 };

                        int facetIndex = solrData.FindLastIndex(findSearchInFacet);
                        if (facetIndex >= 0)
                        {
                            {
                                Predicate<Fendetec.Artwork.SolrFacet.Item> findItemInfacet =
                                 delegate(Fendetec.Artwork.SolrFacet.Item s)
                                 {
                                     return s.Name.Trim().ToUpper() == searchInput.ItemName.Trim().ToUpper();
                                 };

                                int itemIndex = solrData[facetIndex].Items.FindLastIndex(findItemInfacet);
                                if (itemIndex >= 0)
                                {
                                    solrData[facetIndex].Items[itemIndex].IsSelected = isChecked;
                                }
                            }
                        }


                    }

                }
            }
            catch (Exception exp)
            {
                Util.errorlogger.logmessage("MarkSelectedItems ::" + exp.Message);
                Util.errorlogger.logerror(exp);
            }
            return;
        }
        /*Call Initiated from GetAllFacetsDisplayInfo*/
        public List<Fendetec.Artwork.facetJson> GenerateAutoCompleteJSON(string value, JToken obj_response, ref List<Fendetec.Artwork.SolrFacet> solrData)
        {

            // Returns null when there are no facets or the typed value is blank. Otherwise it
            // takes, per facet, up to four items whose name contains the value ignoring case and
            // whose count is above 0, and builds a suggestion holding the item name, the facet
            // display name and the facet name. Example: value "in" with items Invoice (5) and
            // Print (0) yields only Invoice. The list then ends up ordered by label.
            List<Fendetec.Artwork.facetJson> facetList = null;
            // Per-facet cap on suggestions; minLength counts matches and is reset after each
            // facet.
            int length = 4;
            int minLength = 0;
            try
            {
                if ((solrData == null || solrData.Count == 0))
                {
                    return facetList;
                }
                else if (value == null || value.Trim() == "")
                {
                    return facetList;
                }

                {
                    facetList = new List<Fendetec.Artwork.facetJson>();
                    foreach (var solrDatalist in solrData)
                    {
                        foreach (Fendetec.Artwork.SolrFacet.Item items in solrDatalist.Items)
                        {
                            if (items.Name.IndexOf(value, StringComparison.CurrentCultureIgnoreCase) >= 0 && items.MatchedCount > 0)
                            {
                                // The cap is checked before counting, so the fifth match in a
                                // facet stops that facet's loop and the next facet starts again
                                // from 0.
                                if (minLength == length)
                                {
                                    break;
                                }
                                minLength++;
                                Fendetec.Artwork.facetJson facet = new Fendetec.Artwork.facetJson();
                                facet.label = items.Name;
                                facet.labelValue = items.Name;
                                facet.value = solrDatalist.DisplayName;
                                facet.facet = solrDatalist.Name;
                                facetList.Add(facet);

                            }
                        }
                        minLength = 0;
                    }

                    if (facetList.Count > 0)
                    {
                        // Two sorts run, first by facet display name and then by label; the final
                        // order is by label.
                        facetList.Sort(delegate(Fendetec.Artwork.facetJson a, Fendetec.Artwork.facetJson b)
                        {
                            return a.value.CompareTo(b.value);
                        });
                        facetList.Sort(delegate(Fendetec.Artwork.facetJson a, Fendetec.Artwork.facetJson b)
                        {
                            return a.label.CompareTo(b.label);
                        });
                    }
                }

            }
            catch (Exception exp)
            {
                Util.errorlogger.logmessage(exp.Message);
                Util.errorlogger.logerror(exp);
            }
            return facetList;
        }

        #region GetSolrResentDocumentList


        private List<Fendetec.Artwork.SolrDocument> GetSolrResentDocumentList(ref JToken obj_response)
        {
            string str_name = null;
            int int_totalcount = 5;
            List<Fendetec.Artwork.SolrDocument> Docs = null;
            DataSet obj_content = null;
            try
            {
                var val = obj_response.SelectToken("docs");
                Docs = new List<Fendetec.Artwork.SolrDocument>();
                foreach (var doclist in val)
                {
                    // Builds a quoted, comma-separated id list from the docs array. Example: ids 4
                    // and 8 give "'4','8'," and TrimEnd removes the final comma.
                    str_name = str_name + "'" + SqlEscape(doclist["id"].ToString()) + "',";
                }
                str_name = str_name.TrimEnd(',');
                // A blank id list returns null without querying; so do a null DataSet and an empty
                // table below.
                if (str_name.Trim() == "")
                {
                    return null;
                }
                obj_db.GetDataSet("select top " + int_totalcount + " fileid,title from " + this.obj_db.datadb + "kb_file  innerjoin kb_folder on kb_folder.folder_id=kb_file.folder_id" + this.obj_db.nolock + " where fileid in(" + str_name + " ) order by added_date desc,title desc", out obj_content);
                if (obj_content == null)
                {
                    return null;
                }
                if (obj_content.Tables.Count == 0 || obj_content.Tables[0].Rows.Count == 0)
                {
                    return null;
                }
                Fendetec.Artwork.SolrDocument solroutput = null;
                foreach (DataRow datarows in obj_content.Tables[0].Rows)
                {
                    solroutput = new Fendetec.Artwork.SolrDocument();
                    solroutput.ID = datarows["fileid"].ToString();
                    solroutput.Name = datarows["title"].ToString();
                    Docs.Add(solroutput);
                }
                if (obj_content != null)
                {
                    obj_content.Clear();
                    obj_content.Dispose();
                }
                obj_content = null;
                return Docs;
            }
            catch (Exception exc)
            {
                Util.errorlogger.logerror(exc);
            }
            return Docs;
        }

        #endregion
        #region "GetSelectionTabsHTML"
        /// <summary>
        /// Builds HTML tabs for the selected facet items: one block per facet that has selections,
        /// holding the facet display name and, for each selected item, its name and a cross link
        /// that calls dmsPage.uncheckFacetItems with the facet name and item UID. Returns null when
        /// nothing is selected or the list is empty.
        /// </summary>
        public string GetSelectionTabsHTML(List<Fendetec.Artwork.SolrFacet> solrData)
        {
            string str_html = null;
            string str_FieldItems = null;

            string tabData = "<div class=\"inlinetab \" runat=\"server\"><div class=\"searchlist\" runat=\"server\">$TabData$</div></div>";
            string str_TabItemHTML = "<span style=\"padding-left: 4px;\">$ItemName$</span><a onclick=\"dmsPage.uncheckFacetItems('$FacetName$','$UID$');\"><img src=\"/fendetec/assets/images/cross-btn.png\" class=\"crossbtn\"></a>";
            string str_TabHTML = "<span style=\"padding-right: 5px; border-right: 1px solid #000\" >$FacetName$</span>";
            try
            {
                if (solrData != null && solrData.Count > 0)
                {
                    foreach (Fendetec.Artwork.SolrFacet facetFields in solrData)
                    {
                        List<Fendetec.Artwork.SolrFacet.Item> selectedFields = facetFields.GetSelectedItems();
                        if (selectedFields != null && selectedFields.Count > 0)
                        {
                            // Display names and item names go into element text, so they are
                            // HTML-encoded.
                            str_FieldItems = str_TabHTML.Replace("$FacetName$", HttpUtility.HtmlEncode(facetFields.DisplayName));
                            foreach (Fendetec.Artwork.SolrFacet.Item fieldsItem in selectedFields)
                            {
                                string itemValue = string.Empty;
                                itemValue = fieldsItem.Name;
                                // The facet name sits inside a quoted JavaScript argument inside
                                // an onclick attribute, so it is JavaScript-string-encoded first
                                // and attribute-encoded second; the UID is an integer and is
                                // inserted as is.
                                str_FieldItems = str_FieldItems + str_TabItemHTML.Replace("$ItemName$", HttpUtility.HtmlEncode(itemValue)).Replace("$FacetName$", HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(facetFields.Name))).Replace("$UID$", fieldsItem.UID.ToString());
                            }
                            // Each facet's spans are wrapped in its own tab container and
                            // appended; str_FieldItems is reset so the next facet starts empty.
                            str_FieldItems = tabData.Replace("$TabData$", str_FieldItems);
                            str_html = str_html + str_FieldItems;
                            str_FieldItems = "";

                        }
                    }
                }

                return str_html;
            }
            catch (Exception exp)
            {
                Util.errorlogger.logmessage("GetSelectionTabsHTML ::" + exp.Message);
                Util.errorlogger.logerror(exp);
            }

            return str_html;
        }
        #endregion
        /// <summary>
        /// Dispatches on object type: "2002" loads the thumbnail through GetThumbByFile and "2010"
        /// through GetThumbByFileVersionID. An empty id or any other type returns -1 with null
        /// content.
        /// </summary>
        public int GetThumb(string objectId, string objectType, string thumbId, out byte[] obj_content)
        {
            int int_return = -1;
            obj_content = null;
            try
            {
                if (objectId != null && objectId != "")
                {
                    if (objectType == "2002")
                    {
                        int_return = GetThumbByFile(objectId, thumbId, out obj_content);
                    }
                    else if (objectType == "2010")
                    {
                        int_return = GetThumbByFileVersionID(objectId, thumbId, out obj_content);
                    }
                }
            }
            catch (Exception exc)
            {
                Util.errorlogger.logerror(exc);
                Util.errorlogger.logmessage(exc.Message);
            }
            return int_return;
        }

        #region "GetThumbByFile"

        /*
        * called from GetThumb
        */
        private int GetThumbByFile(string fileID, string thumbId, out byte[] obj_content)
        {
            // Loads the file under this instance's db and user and returns the requested
            // thumbnail. Codes: the load code when nonzero, 209030 when the file does not exist,
            // -1 when thumbId is empty, 205020 when no thumbnail bytes come back, and 0 with
            // content otherwise.
            int int_return = -1;
            Fendetec.DMS.SqlStorage.sqlfile obj_getfiles = new Fendetec.DMS.SqlStorage.sqlfile();
            obj_content = null;
            try
            {
                obj_getfiles.db = this.obj_db;
                obj_getfiles.loggedinuser = this.obj_user;
                int_return = obj_getfiles.load(fileID);
                if (int_return == 0)
                {
                    if (obj_getfiles.ifexists)
                    {
                        if (thumbId != null && thumbId != "")
                        {
                            obj_content = obj_getfiles.thumbcontent(thumbId);
                            if (obj_content == null)
                            {
                                int_return = 205020;
                            }
                        }
                        else
                        {
                            int_return = -1;
                        }
                    }
                    else
                    {
                        int_return = 209030;
                    }
                }
                // The storage object is disposed only on the normal path; an exception skips this
                // line.
                obj_getfiles.Dispose();
                obj_getfiles = null;
            }
            catch (Exception exc)
            {
                Util.errorlogger.logerror(exc);
                Util.errorlogger.logmessage(exc.Message);
                Util.errorlogger.logerror(exc, exc.StackTrace);
            }
            return int_return;
        }

        #endregion

        #region "GetThumbByFileVersionID"
        /*
         * called from GetThumb
         */
        private int GetThumbByFileVersionID(string fileVersionID, string thumbId, out byte[] obj_content)
        {
            // Same steps and codes as GetThumbByFile, but through a file-version storage object,
            // so objectId is a file version id.
            int int_return = -1;
            Fendetec.DMS.SqlStorage.sqlfileversion obj_getfiles = new Fendetec.DMS.SqlStorage.sqlfileversion();
            obj_content = null;
            try
            {
                obj_getfiles.db = this.obj_db;
                obj_getfiles.loggedinuser = this.obj_user;
                int_return = obj_getfiles.load(fileVersionID);
                if (int_return == 0)
                {
                    if (obj_getfiles.ifexists)
                    {
                        if (thumbId != null && thumbId != "")
                        {
                            obj_content = obj_getfiles.thumbcontent(thumbId);
                            if (obj_content == null)
                            {
                                int_return = 205020;
                            }
                        }
                        else
                        {
                            int_return = -1;
                        }
                    }
                    else
                    {
                        int_return = 209030;
                    }
                }
                obj_getfiles.Dispose();
                obj_getfiles = null;
            }
            catch (Exception exc)
            {
                Util.errorlogger.logerror(exc);
                Util.errorlogger.logmessage(exc.Message);
                Util.errorlogger.logerror(exc, exc.StackTrace);
            }
            return int_return;
        }
        #endregion "GetThumbByFileVersionID"

        #region "GetObjectDownloaded"
        /// <summary>
        /// Dispatches like GetThumb: "2002" downloads the current file and "2010" a specific
        /// version. An empty id or other type returns -1 with an empty name and null content.
        /// </summary>
        public int GetObjectDownloaded(string objectId, string objectType, out string objectName, out Fendetec.DMS.IFileContent obj_content, out byte[] obj_bytecontent)
        {
            int int_return = -1;
            obj_content = null;
            obj_bytecontent = null;
            objectName = string.Empty;
            try
            {
                if (objectId != null && objectId != "")
                {
                    if (objectType == "2002")
                    {
                        int_return = GetFileDownloaded(objectId, out objectName, out obj_content, out obj_bytecontent);
                    }
                    else if (objectType == "2010")
                    {
                        int_return = GetFileVersionDownloaded(objectId, out objectName, out obj_content, out obj_bytecontent);
                    }
                }

            }
            catch (Exception exc)
            {
                Util.errorlogger.logerror(exc);
                Util.errorlogger.logmessage(exc.Message);

            }
            return int_return;
        }
        #endregion

        #region "GetFileDownloaded"
        private int GetFileDownloaded(string fileID, out string str_filetitle, out Fendetec.DMS.IFileContent obj_content, out byte[] obj_bytecontent)
        {
            // Returns the file's name and native content when it may be downloaded. The name is
            // the current version's title or, when that is empty, the file title, and it is set
            // before the doctype and access checks, so it is filled even when one of their codes
            // is returned. Codes: the load code, 205007 when missing, 203002 when doctype is 1,
            // 208026 without download access, 205020 when content or its bytes are null.
            int int_return = -1;
            Fendetec.DMS.SqlStorage.sqlfile obj_getfiles = new Fendetec.DMS.SqlStorage.sqlfile();
            obj_content = null;
            obj_bytecontent = null;
            str_filetitle = string.Empty;
            try
            {

                obj_getfiles.db = this.obj_db;
                obj_getfiles.loggedinuser = this.obj_user;
                int_return = obj_getfiles.load(fileID);

                if (int_return == 0)
                {
                    if (obj_getfiles.ifexists)
                    {
                        str_filetitle = obj_getfiles.currentversion.versiontitle;
                        if ((str_filetitle == null) || (str_filetitle == ""))
                        {
                            str_filetitle = obj_getfiles.title;
                        }
                        // Doctype 1 is refused before access is checked, so such a file returns
                        // 203002 whatever the user's rights.
                        if (obj_getfiles.doctype != 1)
                        {
                            if (obj_getfiles.hasaccess(Util.objectAccess.Download))
                            {
                                obj_content = obj_getfiles.nativecontent;
                                if (obj_content != null)
                                {
                                    obj_bytecontent = obj_content.content;
                                    if (obj_bytecontent == null) { int_return = 205020; }
                                }
                                else { int_return = 205020; }
                            }
                            else { int_return = 208026; }
                        }
                        else { int_return = 203002; }
                    }
                    else { int_return = 205007; }
                }

                obj_getfiles.Dispose();
                obj_getfiles = null;
            }
            catch (Exception exc)
            {
                Util.errorlogger.logerror(exc);
                Util.errorlogger.logmessage(exc.Message);
                Util.errorlogger.logerror(exc, exc.StackTrace);
            }
            return int_return;
        }

        #endregion

        #region "GetFileVersionDownloaded"
        private int GetFileVersionDownloaded(string fileVersionID, out string str_filetitle, out Fendetec.DMS.IFileContent obj_content, out byte[] obj_bytecontent)
        {
            // Loads a file version and returns its title, falling back to the file title, together
            // with its downloadcontent and its bytes. Codes: the load code when nonzero, 205007
            // when the version does not exist, 205020 when content or bytes are null, 0 otherwise.
            int int_return = -1;
            Fendetec.DMS.SqlStorage.sqlfileversion obj_getfiles = new Fendetec.DMS.SqlStorage.sqlfileversion();
            obj_content = null;
            obj_bytecontent = null;
            str_filetitle = string.Empty;
            try
            {

                obj_getfiles.db = this.obj_db;
                obj_getfiles.loggedinuser = this.obj_user;
                int_return = obj_getfiles.load(fileVersionID);

                if (int_return == 0)
                {
                    if (obj_getfiles.ifexists)
                    {
                        str_filetitle = obj_getfiles.versiontitle;
                        if ((str_filetitle == null) || (str_filetitle == ""))
                        {
                            str_filetitle = obj_getfiles.title;
                        }


                        obj_content = obj_getfiles.downloadcontent;
                        if (obj_content != null)
                        {
                            obj_bytecontent = obj_content.content;
                            if (obj_bytecontent == null)
                            {
                                int_return = 205020;
                            }
                        }
                        else
                        {
                            int_return = 205020;
                        }
                    }
                    else { int_return = 205007; }
                }

                obj_getfiles.Dispose();
                obj_getfiles = null;
            }
            catch (Exception exc)
            {
                Util.errorlogger.logerror(exc);
                Util.errorlogger.logmessage(exc.Message);
                Util.errorlogger.logerror(exc, exc.StackTrace);
            }
            return int_return;
        }

        #endregion

        #endregion
        #region "getAllVirtualFolders"
        /// <summary>
        /// Builds the browse folder tree from a Solr pivot facet. Setup matches
        /// GetAllFacetsDisplayInfo, including GetSecurity, whose extSecurity value is returned to
        /// the caller; then getAllfolderjsonresponse sends the pivot request and
        /// GenerateFolderNames turns the nested pivot reply into SolrFolder objects. solrData stays
        /// null when access is denied, no pivot fields are configured or the request fails; the
        /// return code reflects only the setup steps.
        /// </summary>
        public int GetAllVirtaulFolderDisplayInfo(string query, string showhit, string applicationId, searchvalues searchInput, out List<SolrFolder> solrData, out List<Fendetec.Artwork.facetJson> facetList, out List<PivotFields> pivotFieldsList,out int extSecurity)
        {

            int int_return = 0;
            DataSet obj_facetfields = null;
            DataSet obj_pivotlist = null;
            DataSet searchBoxList = null;
            Fendetec.Artwork.Repository selectedRepository = null;
            string str_returnFields = "id,objtype,name,parentid,parenttype,score";
            solrData = null;
            facetList = null;
            string str_pivotFields = string.Empty;
            pivotFieldsList = null;
            bool fullAccess = false;
            extSecurity = 0;

            try
            {
                if (query == "" || query == null)
                {
                    query = "*";
                }
                int_return = GetApplicationPrimarySettings(applicationId, out selectedRepository, out searchBoxList);
                if (int_return == 0)
                {
                    int_return = GetFacets(selectedRepository.SearchID, out obj_facetfields);
                    if (int_return == 0)
                    {
                        if (obj_facetfields != null)
                        {
                            for (int i = 0; i < obj_facetfields.Tables[0].Rows.Count; i++)
                            {
                                string fieldName = obj_facetfields.Tables[0].Rows[i]["facet_name"].ToString();
                                if (fieldName != "name" && fieldName != "objtype" && fieldName != "id" && fieldName != "parentid" && fieldName != "parenttype")
                                {
                                    if (str_returnFields != "")
                                    {
                                        str_returnFields = str_returnFields + ",";
                                    }
                                    str_returnFields = str_returnFields + fieldName;
                                }
                            }
                        }
                        JObject jObject = null;
                        bool hitError = false;
                        int int_fqCount = (searchInput.fq != null) ? searchInput.fq.Count : 0;
                        int_return = GetSecurity(selectedRepository.BoxID, ref searchInput, ref selectedRepository.FormVersionID, out fullAccess, out extSecurity);
                        if (int_return == 0)
                        {
                            if (fullAccess || (searchInput.fq != null && searchInput.fq.Count > int_fqCount))
                            {
                                // On success the pivot field string and the pivot DataSet from
                                // GetPivotOrder drive GenerateFolderNames; pivotFieldsList goes
                                // straight to the caller.
                                if (getAllfolderjsonresponse(query, str_returnFields, showhit, ref searchBoxList, ref obj_facetfields, ref obj_facetfields, searchInput, out jObject, out hitError, out str_pivotFields, out pivotFieldsList, out obj_pivotlist))
                                {
                                    if (jObject != null)
                                    {
                                        GenerateFolderNames(ref obj_pivotlist, ref jObject, ref str_pivotFields, out solrData);
                                    }
                                }
                                else
                                {
                                    // A false result with no pivot string means the browse had no
                                    // field order configured; with a pivot string it means the
                                    // Solr step failed, and the two are logged differently.
                                    if (str_pivotFields == null || str_pivotFields == string.Empty)
                                    {
                                        Util.errorlogger.logmessage("No pivot order settings");
                                    }
                                    else
                                    {
                                        Util.errorlogger.logmessage("error in pivot solr query");
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        Util.errorlogger.logmessage("Unable to get primary repository:: " + int_return);
                    }

                }
                else
                {
                    Util.errorlogger.logmessage("Unable to get primary repository:: " + int_return);
                }

            }
            catch (Exception)
            {
                Util.errorlogger.logmessage("GetAllFacetsDisplayInfo:: " + int_return);
            }

            finally
            {
                if (obj_facetfields != null){
                    obj_facetfields = null;
                }
                if (obj_pivotlist != null){
                    obj_pivotlist= null;
                }
                if (searchBoxList != null){
                    searchBoxList = null; 
                }
                if (selectedRepository != null){
                    selectedRepository = null;
                }
                
            }

            return int_return;

        }
        #region "Generate selected folder displayed in the browse portlet"
        /// <summary>
        /// Returns a one-item list holding the first folder's facet name and folder field as the
        /// current selection. A null argument gives an empty list; an empty list throws on index 0
        /// and the catch also returns an empty list.
        /// </summary>
        public List<SelectedData> GenerateSelectedFolder(ref List<SolrFolder> currentFolders)
        {
            List<SelectedData> searchedItem = new List<SelectedData>();
            try
            {
                if (currentFolders != null)
                {
                    SelectedData item = new SelectedData();
                    item.facetValue = currentFolders[0].facetName;    
                    item.itemName = currentFolders[0].folderfield;
                    searchedItem.Add(item);
                }
            }
            catch (Exception exp)
            {
                Util.errorlogger.logerror(exp, "GenerateSelectedFolder : " + exp.Message);
            }

            return searchedItem;
        }
        #endregion

        private bool getAllfolderjsonresponse(string str_Query, string str_returnfields, string showhit, ref DataSet obj_searchitems, ref DataSet obj_facetfields, ref DataSet obj_searchfields, searchvalues searchInput, out JObject obj_object, out bool bool_hiterror, out string pivotFields, out List<PivotFields> pivotFieldsList, out DataSet obj_pivotList)
        {
            // Builds and sends a counts-only pivot request: rows 0, box, objtype and asset-name
            // filters, the caller's fq list, all facet values, and facet.pivot from GetPivotOrder.
            // It returns false without contacting Solr when GetPivotOrder fails or yields no
            // fields, and true once the request and header parsing complete. Unlike the facet
            // request it sends no facet.field and no userid filter.
            string str_item = "";
            pivotFields = string.Empty;
            obj_object = null;
            obj_pivotList = null;
            bool_hiterror = false;
            bool bool_return = false;
            string str_SolrResulturl = null;
            string str_searchUrl = null;
            pivotFieldsList = null;
            try
            {
                str_SolrResulturl = obj_db.serverconfig.solrtenanturl() + "/select";
                QueryStringHelper qs = new QueryStringHelper();
                qs.Add("wt", "json");
                if (str_Query == null || str_Query.Trim() == "")
                {
                    // As in getAlljsonresponse, the query is searched in allText and limited to
                    // version 0.
                    qs.Add("q", "allText:* & versionno:0");
                }
                else
                {
                    qs.Add("q", "allText:" + str_Query.Trim() + " & versionno:0");
                }

                qs.Add("rows", "0");

                qs.Add("facet", "true");

                if (obj_searchitems != null)
                {

                    str_item = "";
                    if (obj_searchitems.Tables[0].Rows.Count > 0)
                    {
                        for (int i = 0; i < obj_searchitems.Tables[0].Rows.Count; i++)
                        {
                            if (qs.ToString().IndexOf(obj_searchitems.Tables[0].Rows[i]["box_id"].ToString()) <= 0)
                            {
                                if (str_item != "")
                                {
                                    str_item = str_item + " OR ";
                                }
                                str_item = str_item + "parentid:" + obj_searchitems.Tables[0].Rows[i]["box_id"];
                            }
                        }
                    }
                    if (str_item != "" && str_item != null)
                    {
                        qs.Add("fq", str_item);
                    }
                }

                qs.Add("fq", "objtype:2002");
                qs.Add("fq", "{!tag=fs_assetversionname}" + GetUrlCustomFilter(searchInput.applicationId));
                GetFacetQueryString(searchInput.fq, qs);

                qs.Add("facet.limit", "-1");
                qs.Add("facet.mincount", "0");
                qs.Add("facet.sort", "count");
                // The pivot string lists facet names in browse order, such as "fs_region,fs_year",
                // and Solr nests the counts in that order, outermost first.
                if (GetPivotOrder(searchInput.applicationId, searchInput.isDefaultBrowse, searchInput.browseId, out pivotFields, out pivotFieldsList, out obj_pivotList) == 0)
                {
                    if (pivotFields != null && pivotFields != string.Empty)
                    {
                        qs.Add("facet.pivot", pivotFields);
                    }
                    else
                    {
                        bool_return = false;
                        return bool_return;
                    }
                }
                else
                {
                    bool_return = false;
                    return bool_return;
                }

                qs.Add("start", "0");
                if (showhit == "1")
                {
                    qs.Add("hl", "on");
                    qs.Add("hl.fl", "content,author");
                }
                if (str_returnfields != null)
                {
                    qs.Add("fl", str_returnfields);
                }
                string str_qsitems = qs.ToString();

                str_searchUrl = str_SolrResulturl + str_qsitems;
                if (showhit == "1")
                {
                    str_searchUrl += "&debugQuery=on";
                }
                
                obj_object = HttpJson.Get(str_searchUrl);
                bool_return = true;
                var json = JsonConvert.SerializeObject(obj_object.SelectToken("responseHeader").Last());

                var responseHeader = new JObject();
                responseHeader = (JObject)JsonConvert.DeserializeObject(json.Replace("\"params\":", ""));
                bool_return = true;
            }
            catch (Exception exc)
            {
                Util.errorlogger.logmessage(exc.Message);
                Util.errorlogger.logerror(exc);
            }
            return bool_return;

        }

        private void GenerateFolderNames(ref DataSet obj_pivotlist, ref JObject obj_object, ref string pivotFields, out List<SolrFolder> solrFolders)
        {
            // The list is created before anything can fail, so callers get an empty or partial
            // list rather than null.
            solrFolders = new List<SolrFolder>();
            try
            {
                // Solr keys each pivot result by its comma-joined field list, so the same string
                // sent as facet.pivot is used to find the result.
                var jToken = obj_object["facet_counts"].SelectToken("facet_pivot").SelectToken(pivotFields);

                if (jToken != null)
                {
                    foreach (var folderList in jToken)
                    {

                        SolrFolder output = null;
                        output = GetFolderDetails(folderList, ref obj_pivotlist);
                        if (output != null)
                        {
                            solrFolders.Add(output);
                        }
                    }

                }
            }
            catch (Exception exp)
            {
                Util.errorlogger.logmessage("GenerateFacetNames ::" + exp.Message);
                Util.errorlogger.logerror(exp);
            }
        }
        /*
         * This method is used for getting folder/collection details from the solr response based on the pivot fields.
         * It calls itself recursively for the inner details of the pivot fields.
         */
        private SolrFolder GetFolderDetails(JToken obj_facetfield, ref DataSet obj_pivotlist)
        {
            // Turns one pivot entry, with its field, value, count and optional nested pivot, into
            // a SolrFolder, recursing into the nested entries. An entry with an empty field or
            // value returns null and is dropped by the caller. The nesting depth matches the
            // number of pivot fields, and a missing field, value or count token throws and also
            // yields null.
            SolrFolder solroutput = null;

            try
            {
                string fieldName =obj_facetfield.SelectToken("field").ToString();
                string fieldValue =obj_facetfield.SelectToken("value").ToString();
                string fieldCount =obj_facetfield.SelectToken("count").ToString();

                if (fieldValue != string.Empty && fieldValue != null && fieldName != string.Empty && fieldName != null)
                {
                    
                    solroutput = new SolrFolder();
                    solroutput.facetName = fieldName;
                    solroutput.fieldValue = fieldValue;
                    solroutput.itemCount = fieldCount;
                    if (obj_pivotlist != null)
                    {
                        // The DataSet row is found by classification_name, which is the field name
                        // with "fs_" and "rs_" removed. Example: "fs_region" looks up "region".
                        string str_filter = "(classification_name='" +fieldName.Replace("fs_", "").Replace("rs_", "") + "')";
                        DataRow[] foundrows = obj_pivotlist.Tables[0].Select(str_filter);
                        if (foundrows.Length != 0)
                        {
                            // Column 2 of the browse row gives the folder field label; a non-empty
                            // collection_attribute leads to an icon lookup for this folder value.
                            solroutput.folderfield = foundrows[0][2].ToString();
                            if(foundrows[0]["collection_attribute"].ToString() != null && foundrows[0]["collection_attribute"].ToString()!= string.Empty)
                            {
                                string iconFileId =string.Empty;
                                GetFolderIconId(foundrows[0]["collection_attribute"].ToString(), fieldValue, out iconFileId);
                                if (iconFileId != string.Empty && iconFileId != null)
                                {
                                    solroutput.folderIconId = iconFileId;
                                }
                            }
                        }
                        foundrows = null;
                    }
                    //This section get the details of the inner pivot fields

                    var  pivotField= obj_facetfield.SelectToken("pivot");
                    if (pivotField != null)
                    {
                        // The subFolder list is created only when a nested pivot exists, so leaf
                        // folders keep a null subFolder.
                        solroutput.subFolder = new List<SolrFolder>();
                        foreach (var pivotFieldsList in pivotField)
                        {
                            SolrFolder subOutput = null;
                            subOutput = GetFolderDetails(pivotFieldsList, ref obj_pivotlist);
                            if (subOutput != null)
                            {
                                solroutput.subFolder.Add(subOutput);
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Util.errorlogger.logmessage("GetFolderDetails ::" + exp.Message);
                Util.errorlogger.logerror(exp);
            }

            return solroutput;

        }

        #region "GetPivotOrder"
        private int GetPivotOrder(string applicationId, bool isDefalutBrowse, string browseId, out string privotfields, out List<PivotFields> pivotFields, out DataSet browseFieldList)
        {
            // Resolves the browse to use and returns its fields as a comma-joined facet list and
            // as PivotFields objects. With isDefalutBrowse set, the browseId argument is replaced
            // by the application's default. The result is -1 for an empty browse id, the code of
            // the first failing step, or 0; a browse with no fields returns 0 with an empty
            // string, which the caller treats as no pivot order.
            int int_return = -1;
            privotfields = string.Empty;
            browseFieldList = null; 
            pivotFields = null;
            try
            {
                Fendetec.Version5.DMS.Browse.BrowseSetting browseSetting = new Browse.BrowseSetting();
                browseSetting.db = this.obj_db;
                browseSetting.loggedinuser = this.obj_user;
                if (isDefalutBrowse)
                {
                    int_return = browseSetting.GetDefaultBrowseSetting(applicationId, out browseId);
                    if (int_return != 0)
                    {
                        Util.errorlogger.logmessage("Error in getting Browse id");
                        return int_return;
                    }
                }
                if (browseId != string.Empty && browseId != null)
                {
                    int_return = browseSetting.Load(browseId);
                    if (int_return == 0)
                    {
                        int_return = browseSetting.GetBrowseFieldList(out browseFieldList);
                        if (int_return == 0)
                        {
                            if (browseFieldList != null)
                            {
                                if (browseFieldList.Tables[0].Rows.Count > 0)
                                {
                                    pivotFields = new List<PivotFields>();
                                    for (int i = 0; i < browseFieldList.Tables[0].Rows.Count; i++)
                                    {
                                        // The first facet name has no leading comma and later ones
                                        // do. Example: rows fs_region then fs_year give
                                        // "fs_region,fs_year"; row order here fixes the folder
                                        // nesting order.
                                        if (i == 0)
                                        {
                                            privotfields = privotfields + browseFieldList.Tables[0].Rows[i]["facet_name"].ToString();
                                        }
                                        else
                                        {
                                            privotfields = privotfields + "," + browseFieldList.Tables[0].Rows[i]["facet_name"].ToString();
                                        }
                                        // Each row also becomes a PivotFields object with the
                                        // facet name, classification name, position and metadata
                                        // field id, all as strings.
                                        PivotFields obj_pivotfields =new PivotFields();
                                        obj_pivotfields.facetName = browseFieldList.Tables[0].Rows[i]["facet_name"].ToString();
                                        obj_pivotfields.fieldName = browseFieldList.Tables[0].Rows[i]["classification_name"].ToString();
                                        obj_pivotfields.fieldOrder = browseFieldList.Tables[0].Rows[i]["position"].ToString();
                                        obj_pivotfields.fieldId = browseFieldList.Tables[0].Rows[i]["metadatafield_id"].ToString();
                                        pivotFields.Add(obj_pivotfields);
                                    }
                                }
                            }
                        }
                        else
                        {
                            Util.errorlogger.logmessage("Error in getting Browse fields");
                            return int_return;
                        }
                    }
                    else
                    {
                        Util.errorlogger.logmessage("Error in loading Browse");
                        return int_return;
                    }
                }
                else
                {
                    Util.errorlogger.logmessage("Invalid Browse id");
                    int_return = -1;
                    return int_return;
                }
                browseSetting.Dispose();
                if (browseSetting != null)
                {
                    browseSetting = null;
                }
            }
            catch (Exception exp)
            {
                Util.errorlogger.logmessage("GetPivotOrder ::" + exp.Message);
                Util.errorlogger.logerror(exp);
            }
            return int_return;
        }
        #endregion

        #region "collection icon display"
        /*
         * This method returns the file id of icon if the collection is created collection 
        */
        public int GetFolderIconId(string attributeId, string collectionName, out string collectionIconId)
        {
            // Looks up the icon file id for a collection from its attribute id and name. The name
            // is converted with encodexml before comparing, so the match is on that encoded form.
            // GetSingleValue puts column 0 of the first row into collectionIconId and its code is
            // returned.
            int int_return = 0;
            string str_sql = string.Empty;
            collectionIconId = string.Empty;
            try
            {
                collectionName = Util.glbfunctions.encodexml(collectionName);
                str_sql = "select collection_icon_id from " + this.obj_db.datadb + "portal_collection_list " + obj_db.nolock + " where attribute_id='" + SqlEscape(attributeId) + "' and collectionname='" + SqlEscape(collectionName) + "'";
                int_return = obj_db.GetSingleValue(str_sql, 0, ref collectionIconId);
            }
            catch (Exception exp)
            {
                Util.errorlogger.logmessage("GetFolderIconId ::" + exp.Message);
                Util.errorlogger.logerror(exp);
            }
            return int_return;
        }
        #endregion
        #region "GetFolderThumb"
        /// <summary>
        /// Dispatches like GetThumb, "2002" to the file path and "2010" to the version path, but
        /// returns the native content and its content type instead of a stored thumbnail.
        /// </summary>
        public int GetFolderThumb(string objectId, string objectType, out byte[] obj_content, out string contentType)
        {
            int int_return = -1;
            obj_content = null;
            contentType = string.Empty;
            try
            {
                if (objectId != null && objectId != "")
                {
                    if (objectType == "2002")
                    {
                        int_return = GetThumbByFolder(objectId, out obj_content, out contentType);
                    }
                    else if (objectType == "2010")
                    {
                        int_return = GetThumbForFolderByVersion(objectId, out obj_content, out contentType);
                    }
                }
            }
            catch (Exception exc)
            {
                Util.errorlogger.logerror(exc);
                Util.errorlogger.logmessage(exc.Message);
            }
            return int_return;
        }
        private int GetThumbByFolder(string fileID, out byte[] obj_content, out string contentType)
        {
            // Loads the file and returns its native content bytes and content type as the folder
            // image. Codes: the load code when nonzero, 209030 when the file does not exist,
            // 205020 when the bytes are null.
            int int_return = -1;
            Fendetec.DMS.SqlStorage.sqlfile obj_getfiles = new Fendetec.DMS.SqlStorage.sqlfile();
            obj_content = null;
            contentType = string.Empty;
            try
            {
                obj_getfiles.db = this.obj_db;
                obj_getfiles.loggedinuser = this.obj_user;
                int_return = obj_getfiles.load(fileID);
                if (int_return == 0)
                {
                    if (obj_getfiles.ifexists)
                    {
                        obj_content = obj_getfiles.nativecontent.content;
                        contentType = obj_getfiles.nativecontent.contenttype;
                        if (obj_content == null)
                        {
                            int_return = 205020;
                        }
                    }
                    else
                    {
                        int_return = 209030;
                    }
                }
                obj_getfiles.Dispose();
                obj_getfiles = null;
            }
            catch (Exception exc)
            {
                Util.errorlogger.logerror(exc);
                Util.errorlogger.logmessage(exc.Message);
                Util.errorlogger.logerror(exc, exc.StackTrace);
            }
            return int_return;
        }
        private int GetThumbForFolderByVersion(string fileVersionID, out byte[] obj_content, out string contentType)
        {
            // Same as GetThumbByFolder but loads a file version by its id and reads that version's
            // native content.
            int int_return = -1;
            Fendetec.DMS.SqlStorage.sqlfileversion obj_getfiles = new Fendetec.DMS.SqlStorage.sqlfileversion();
            obj_content = null;
            contentType = string.Empty;
            try
            {
                obj_getfiles.db = this.obj_db;
                obj_getfiles.loggedinuser = this.obj_user;
                int_return = obj_getfiles.load(fileVersionID);
                if (int_return == 0)
                {
                    if (obj_getfiles.ifexists)
                    {
                        obj_content = obj_getfiles.nativecontent.content;
                        contentType = obj_getfiles.nativecontent.contenttype;
                        if (obj_content == null)
                        {
                            int_return = 205020;
                        }
                    }
                    else
                    {
                        int_return = 209030;
                    }
                }
                obj_getfiles.Dispose();
                obj_getfiles = null;
            }
            catch (Exception exc)
            {
                Util.errorlogger.logerror(exc);
                Util.errorlogger.logmessage(exc.Message);
                Util.errorlogger.logerror(exc, exc.StackTrace);
            }
            return int_return;
        }
        #endregion

        #endregion

        #region "Security related solr query"

        /*
         * called from startsearch, GetAllFacetsDisplayInfo, GetAllVirtaulFolderDisplayInfo
         */
        private int GetSecurity(string BoxId, ref searchvalues searchInput, ref string formVersionId, out bool fullAccess, out int extSecurity)
        {
            // Decides how the user may search a box. Any row in the non-metadata security
            // collection grants full access. Otherwise CheckOtherSecurity builds a Solr filter
            // from the user's metadata security, and a non-empty one is added to searchInput.fq,
            // creating the list when needed. Because searchInput is passed by ref, the caller sees
            // the added filter and compares fq.Count before and after. The code comes from the
            // first lookup or from CheckOtherSecurity.
            int int_return = -1;
            DataSet obj_securityCollection = null;
            fullAccess = false;
            string securityFQ = string.Empty;
            extSecurity = 0;
            try
            {
                Fendetec.Version5.Security.MetadataSecurity obj_getAllSecurity = new Security.MetadataSecurity();
                obj_getAllSecurity.db = this.obj_db;
                obj_getAllSecurity.loggedinuser = this.obj_user;
                int_return = obj_getAllSecurity.GetNonMetadataSecurityCollection(BoxId, out obj_securityCollection,out extSecurity);
                if (int_return == 0)
                {
                    if (obj_securityCollection != null)
                    {
                        if (obj_securityCollection.Tables[0].Rows.Count > 0)
                        {
                            fullAccess = true;
                        }
                    }
                    if (!fullAccess)
                    {
                        int_return = CheckOtherSecurity(BoxId, ref formVersionId, out securityFQ);
                        if (securityFQ != string.Empty && securityFQ != null)
                        {
                            if (searchInput.fq == null)
                            {
                                searchInput.fq = new List<string>();
                            }
                            searchInput.fq.Add(securityFQ);
                        }
                    }
                }
                // Disposed only on the normal path; an exception skips it and is logged with the
                // code still -1 or the last value set.
                obj_getAllSecurity.Dispose();
            }
            catch (Exception exp)
            {
                Util.errorlogger.logerror(exp, exp.Message);
            }
            return int_return;
        }

        /*
         * called from the method GetSecurity
         */
        private int CheckOtherSecurity(string boxId, ref string formVersionId, out string securityFQ)
        {
            // Builds the metadata security filter for a box. For each security id, the active
            // collections of that security and form version are turned into one bracketed clause:
            // types 4 and 7 through GetMetadataQuery joined with AND, type 8 through
            // GetMetadataQueryInLC and type 6 through GetMetadataQueryInMC. Types 1, 2 and 3
            // instead build a membership query, and that security's clause counts only if the user
            // belongs to every such collection. Clauses from different security ids are joined
            // with OR, as in "(A) OR (B)".
            int int_return = -1;
            DataSet obj_securityCollection = null;
            securityFQ = string.Empty;
            try
            {
                Fendetec.Version5.Security.MetadataSecurity obj_getAllSecurity = new Fendetec.Version5.Security.MetadataSecurity();
                obj_getAllSecurity.db = this.obj_db;
                obj_getAllSecurity.loggedinuser = this.obj_user;
                int_return = obj_getAllSecurity.GetAllSecuritId(boxId, out obj_securityCollection);

                if (int_return == 0 && obj_securityCollection != null)
                {
                    if (obj_securityCollection.Tables[0].Rows.Count > 0)
                    {
                        for (int int_loop = 0; int_loop < obj_securityCollection.Tables[0].Rows.Count; int_loop++)
                        {
                            string securityId = string.Empty;
                            securityId = obj_securityCollection.Tables[0].Rows[int_loop]["security_id"].ToString();
                            // The clause and the membership SQL are declared inside the loop, so
                            // each security id starts with both empty.
                            DataSet obj_metadataSecurityCollection = null;
                            string str_sqlCollectionUser = string.Empty;
                            int_return = obj_getAllSecurity.GetAllCollectionInSecurity(securityId, formVersionId, out obj_metadataSecurityCollection);
                            if (obj_metadataSecurityCollection != null)
                            {
                                if (obj_metadataSecurityCollection.Tables[0].Rows.Count > 0)
                                {
                                    string str_securityCollectionFq = string.Empty;

                                    for (int int_loopCollection = 0; int_loopCollection < obj_metadataSecurityCollection.Tables[0].Rows.Count; int_loopCollection++)
                                    {
                                        string str_classificationName = string.Empty;
                                        string str_collectionName = string.Empty;
                                        string str_collectionTypeId = string.Empty;
                                        str_collectionTypeId = obj_metadataSecurityCollection.Tables[0].Rows[int_loopCollection]["collectiontypeid"].ToString().Trim();
                                        str_collectionName = obj_metadataSecurityCollection.Tables[0].Rows[int_loopCollection]["collection_id"].ToString().Trim();
                                        if (obj_metadataSecurityCollection.Tables[0].Rows[int_loopCollection]["active"].ToString().Trim() == "1")
                                        {
                                            // Example: a type 4 row for fs_dept named Sales and
                                            // then a type 7 row for fs_region give
                                            // "(fs_dept:\"Sales\" AND fs_region:['' TO *]"; the
                                            // closing bracket is added here only when this is the
                                            // last row.
                                            if (str_collectionTypeId == "4" || str_collectionTypeId == "7")
                                            {
                                                string str_collectionName2 = string.Empty;
                                                string str_classificationName2 = string.Empty;
                                                string str_facetName = string.Empty;
                                                str_collectionName2 = obj_metadataSecurityCollection.Tables[0].Rows[int_loopCollection]["collectionname"].ToString().Trim();
                                                str_classificationName2 = obj_metadataSecurityCollection.Tables[0].Rows[int_loopCollection]["classification_name"].ToString().Trim();
                                                str_facetName = obj_metadataSecurityCollection.Tables[0].Rows[int_loopCollection]["facet_name"].ToString().Trim();
                                                GetMetadataQuery(str_collectionTypeId, str_facetName, str_collectionName2, false, ref str_securityCollectionFq);
                                                if (int_loopCollection == obj_metadataSecurityCollection.Tables[0].Rows.Count - 1)
                                                {
                                                    if (str_securityCollectionFq != null && str_securityCollectionFq != string.Empty)
                                                    {
                                                        str_securityCollectionFq = str_securityCollectionFq + ")";
                                                    }
                                                }
                                            }
                                            else if (str_collectionTypeId == "1" || str_collectionTypeId == "2" || str_collectionTypeId == "3")
                                            {
                                                // The first collection starts the query and each
                                                // further one adds an intersect. Example:
                                                // collections c1 and c2 return the user's id only
                                                // when the user is listed in both.
                                                if (str_sqlCollectionUser == null || str_sqlCollectionUser == string.Empty)
                                                {
                                                    str_sqlCollectionUser = str_sqlCollectionUser + " select user_kid" + " from " + this.obj_db.datadb + "portal_collection_user " + this.obj_db.nolock + " where user_kid='" + SqlEscape(this.loggedinuser.user_kid) + "' "
             + "and collection_id='" + SqlEscape(str_collectionName) + "'";
                                                }
                                                else
                                                {
                                                    str_sqlCollectionUser = str_sqlCollectionUser + " intersect select user_kid from " + this.obj_db.datadb + "portal_collection_user " + this.obj_db.nolock + " where user_kid='" + SqlEscape(this.loggedinuser.user_kid) + "' "
          + "and collection_id='" + SqlEscape(str_collectionName) + "'";
                                                }
                                            }
                                            else if (str_collectionTypeId == "8")
                                            {
                                                // Any open group is closed before the LC helper
                                                // appends its own clauses and closing bracket.
                                                if (str_securityCollectionFq != null && str_securityCollectionFq != string.Empty)
                                                {
                                                    str_securityCollectionFq = str_securityCollectionFq + ")";
                                                }
                                                int_return = GetMetadataQueryInLC(str_collectionName, formVersionId, ref obj_getAllSecurity, ref str_securityCollectionFq);
                                                if (int_return == 0)
                                                {
                                                    continue;
                                                }
                                                else
                                                {
                                                    Util.errorlogger.logmessage("Error in Getting LC query");
                                                    // A failing LC or MC lookup ends the whole method
                                                    // with that code and whatever filter has been built
                                                    // so far.
                                                    return int_return;
                                                }
                                            }
                                            else if (str_collectionTypeId == "6")
                                            {
                                                if (str_securityCollectionFq != null && str_securityCollectionFq != string.Empty)
                                                {
                                                    str_securityCollectionFq = str_securityCollectionFq + ")";
                                                }
                                                int_return = GetMetadataQueryInMC(str_collectionName, formVersionId, ref obj_getAllSecurity, ref str_securityCollectionFq);

                                                if (int_return != 0)
                                                {
                                                    Util.errorlogger.logmessage("Error in Getting LC query");
                                                    return int_return;
                                                }
                                            }
                                        }
                                    }
                                    // Closes a group that no row closed, which happens when the
                                    // last row was not of type 4 or 7.
                                    if (str_securityCollectionFq != null && str_securityCollectionFq != string.Empty && !str_securityCollectionFq.EndsWith(")"))
                                    {
                                        str_securityCollectionFq = str_securityCollectionFq + ")";
                                    }
                                    if (str_sqlCollectionUser != null && str_sqlCollectionUser != string.Empty)
                                    {
                                        string str_collectionUser = string.Empty;
                                        // A non-empty first value from the membership query means
                                        // the user is in every listed collection; only then is
                                        // this security's clause added.
                                        int_return = this.obj_db.GetSingleValue(str_sqlCollectionUser, 0, ref str_collectionUser);

                                        if (int_return == 0 && str_collectionUser != null && str_collectionUser != string.Empty)
                                        {
                                            if (str_securityCollectionFq != null && str_securityCollectionFq != string.Empty)
                                            {
                                                // The first clause is taken as is and later ones are
                                                // joined with OR, so meeting any one security's
                                                // conditions is enough.
                                                if (securityFQ == null || securityFQ == string.Empty)
                                                {
                                                    securityFQ = securityFQ + str_securityCollectionFq;
                                                }
                                                else
                                                {
                                                    securityFQ = securityFQ + " OR " + str_securityCollectionFq;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (str_securityCollectionFq != null && str_securityCollectionFq != string.Empty)
                                        {
                                            if (securityFQ == null || securityFQ == string.Empty)
                                            {
                                                securityFQ = securityFQ + str_securityCollectionFq;
                                            }
                                            else
                                            {
                                                securityFQ = securityFQ + " OR " + str_securityCollectionFq;
                                            }
                                        }

                                    }

                                }
                                obj_metadataSecurityCollection = null;
                            }
                        }
                    }
                    obj_securityCollection = null;
                }
                if (obj_getAllSecurity != null)
                {
                    obj_getAllSecurity.Dispose();
                    obj_getAllSecurity = null;
                }
            }
            catch (Exception exp)
            {
                Util.errorlogger.logerror(exp, "Get Files.CheckOtherSecurity :: " + exp.Message);
            }
            return int_return;
        }

        /*
         * called from the method CheckOtherSecurity
         */
        public void GetMetadataQuery(string collectionTypeId, string facetName, string collectionName, bool isLC, ref string securityCollectionFQ)
        {
            // Appends one metadata clause to securityCollectionFQ. The first clause opens a
            // bracket and has no operator; later ones are joined with AND, or OR when isLC is
            // true. Type 4 adds facetName:"collectionName" and type 7 adds facetName:['' TO *];
            // other types leave the string unchanged. The bracket is never closed here; the
            // callers add ")".
            string str_opertor = string.Empty;
            try
            {
                if (isLC)
                {
                    str_opertor = "OR";
                }
                else
                {
                    str_opertor = "AND";
                }

                // Example: an empty string with type 4, fs_dept and Sales gives
                // "(fs_dept:\"Sales\""; a following type 7 call for fs_region with isLC false adds
                // " AND fs_region:['' TO *]".
                if (securityCollectionFQ == null || securityCollectionFQ == string.Empty)
                {
                    if (collectionTypeId == "4")
                    {
                        securityCollectionFQ = securityCollectionFQ + "(" + facetName + ":\"" + collectionName + "\"";
                    }
                    else if (collectionTypeId == "7")
                    {
                        securityCollectionFQ = securityCollectionFQ + "(" + facetName + ":['' TO *]";
                    }
                }
                else
                {
                    if (collectionTypeId == "4")
                    {
                        securityCollectionFQ = securityCollectionFQ + " " + str_opertor + " " + facetName + ":\"" + collectionName + "\"";
                    }
                    else if (collectionTypeId == "7")
                    {
                        securityCollectionFQ = securityCollectionFQ + " " + str_opertor + " " + facetName + ":['' TO *]";
                    }
                }
            }
            catch (Exception exp)
            {
                Util.errorlogger.logerror(exp, "Get Files.GetMetadataQuery :: " + exp.Message);
            }
        }

        /*
         * called from the method CheckOtherSecurity
         */
        public int GetMetadataQueryInLC(string collectionId, string formVersionId, ref Fendetec.Version5.Security.MetadataSecurity objSecuirty, ref string securityCollectionFQ)
        {
            // Appends the clauses of one type 8 collection, joined with OR. The collection's rows
            // come from GetAllCollectionDetailsInLC; active rows of type 4 or 7 go through
            // GetMetadataQuery with isLC true, and after the last row a ")" is added whether or
            // not that row was used. No rows or a failing lookup add nothing. Returns the lookup
            // code, or -1 when objSecuirty is null.
            int int_return = -1;
            DataSet obj_metadataSecurityCollection = null;
            try
            {
                if (objSecuirty != null)
                {
                    int_return = objSecuirty.GetAllCollectionDetailsInLC(collectionId, formVersionId, out obj_metadataSecurityCollection);
                    if (int_return == 0)
                    {
                        if (obj_metadataSecurityCollection != null && obj_metadataSecurityCollection.Tables[0].Rows.Count > 0)
                        {
                            for (int int_loop = 0; int_loop < obj_metadataSecurityCollection.Tables[0].Rows.Count; int_loop++)
                            {
                                string str_collectionTypeId = obj_metadataSecurityCollection.Tables[0].Rows[int_loop]["collectiontypeid"].ToString().Trim();
                                if (obj_metadataSecurityCollection.Tables[0].Rows[int_loop]["active"].ToString().Trim() == "1")
                                {
                                    if (str_collectionTypeId == "4" || str_collectionTypeId == "7")
                                    {
                                        string str_collectionName = string.Empty;
                                        string str_classificationName = string.Empty;
                                        string str_facetName = string.Empty;
                                        str_collectionName = obj_metadataSecurityCollection.Tables[0].Rows[int_loop]["collectionname"].ToString().Trim();
                                        str_classificationName = obj_metadataSecurityCollection.Tables[0].Rows[int_loop]["classification_name"].ToString().Trim();
                                        str_facetName = obj_metadataSecurityCollection.Tables[0].Rows[int_loop]["facet_name"].ToString().Trim();
                                        GetMetadataQuery(str_collectionTypeId, str_facetName, str_collectionName, true, ref securityCollectionFQ);
                                    }
                                }
                                if (int_loop == obj_metadataSecurityCollection.Tables[0].Rows.Count - 1)
                                {
                                    securityCollectionFQ = securityCollectionFQ + ")";
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Util.errorlogger.logerror(exp, "GetMetadataQuery :: " + exp.Message);
            }
            return int_return;
        }

        /*
         * called from the method CheckOtherSecurity
         */
        public int GetMetadataQueryInMC(string collectionId, string formVersionId, ref Fendetec.Version5.Security.MetadataSecurity objSecuirty, ref string securityCollectionFQ)
        {
            // Same as GetMetadataQueryInLC for a type 6 collection, but details come from
            // GetAllCollectionDetailsInMC and only active type 4 rows add clauses, joined with OR,
            // with ")" added after the last row.
            int int_return = -1;
            DataSet obj_metadataSecurityCollection = null;
            try
            {
                if (objSecuirty != null)
                {
                    int_return = objSecuirty.GetAllCollectionDetailsInMC(collectionId, formVersionId, out obj_metadataSecurityCollection);

                    if (int_return == 0)
                    {
                        if (obj_metadataSecurityCollection != null && obj_metadataSecurityCollection.Tables[0].Rows.Count > 0)
                        {
                            for (int intLoopMC = 0; intLoopMC < obj_metadataSecurityCollection.Tables[0].Rows.Count; intLoopMC++)
                            {
                                string str_collectionTypeId = obj_metadataSecurityCollection.Tables[0].Rows[intLoopMC]["collectiontypeid"].ToString().Trim();

                                if (obj_metadataSecurityCollection.Tables[0].Rows[intLoopMC]["active"].ToString().Trim() == "1" && str_collectionTypeId == "4")
                                {
                                    string str_collectionName = string.Empty;
                                    string str_classificationName = string.Empty;
                                    string str_facetName = string.Empty;
                                    str_collectionName = obj_metadataSecurityCollection.Tables[0].Rows[intLoopMC]["collectionname"].ToString().Trim();
                                    str_classificationName = obj_metadataSecurityCollection.Tables[0].Rows[intLoopMC]["classification_name"].ToString().Trim();
                                    str_facetName = obj_metadataSecurityCollection.Tables[0].Rows[intLoopMC]["facet_name"].ToString().Trim();
                                    GetMetadataQuery(str_collectionTypeId, str_facetName, str_collectionName, true, ref securityCollectionFQ);
                                }
                                if (intLoopMC == obj_metadataSecurityCollection.Tables[0].Rows.Count - 1)
                                {
                                    securityCollectionFQ = securityCollectionFQ + ")";
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Util.errorlogger.logerror(exp, "GetMetadataQuery :: " + exp.Message);
            }
            return int_return;
        }
        #endregion


        #region "ArchiveFile"
        public int ArchiveFile(string fileId,string fileVersionId,int archiveStatus,string subStatus,string supersededBy)
        {
            // Archives a file inside one database transaction. subStatus 12 or 13 supersedes the
            // version and 11 obsoletes the file; the transaction commits only when that step
            // returns 0. Any other subStatus leaves the code at -1, and a subStatus that is not an
            // integer throws in Convert.ToInt32; both end in a rollback.
            int int_return = -1;
            string str_sql = string.Empty;
            try
            {
                 this.obj_db.begintran();

                    if (Convert.ToInt32(subStatus) == 12 || Convert.ToInt32(subStatus) == 13 )
                    {
                        int_return = SetFileSupersede(fileId,fileVersionId,archiveStatus,subStatus,supersededBy);
                    }
                    if (Convert.ToInt32(subStatus) == 11)
                    {
                        int_return = SetFileObsolete(fileId, fileVersionId, archiveStatus, subStatus); 
                    }
                if (int_return == 0)
                {
                    this.obj_db.committran();
                }
                else
                {
                    // Throwing on a nonzero code sends every failure through the catch, so the
                    // rollback is done in one place.
                    throw new Exception("error in file archive insert----> " + str_sql);
                }
                
                return int_return;
                
            }
            catch (Exception exp)
            {
                Util.errorlogger.logerror(exp,exp.StackTrace );
                // The code returned after a rollback is the one from the failing step, or -1 when
                // no step ran.
                this.obj_db.rollbacktran();
                return int_return;
            }
        }

        private int SetFileObsolete(string fileId,string fileVersionId, int archiveStatus,string substatus)
        {
            // Loads the file under this instance's db and user and asks it to obsolete the given
            // version. A nonzero result is thrown, logged and turned into -1, so ArchiveFile sees
            // -1 for any failure here.
            int int_return = -1;
            string str_sql = string.Empty;
            string str_fileId = string.Empty;
            Fendetec.DMS.SqlStorage.sqlfile obj_sqlfile =new Fendetec.DMS.SqlStorage.sqlfile (); 
            try
            {
                obj_sqlfile.db = this.db;
                obj_sqlfile.loggedinuser = this.loggedinuser;
                obj_sqlfile.load(fileId);

                int_return = obj_sqlfile.ObsoleteFile(fileId,fileVersionId,archiveStatus,substatus);
                if (int_return == 0)
                {
                    return int_return;
                }
                else
                {
                    throw new Exception ("error in obsoleting file");  
                }
            }
            catch (Exception exp)
            {
                Util.errorlogger.logerror(exp,exp.StackTrace);
                return int_return=-1;
            }
        }
        private int SetFileSupersede (string fileId,string fileVersionId,int archiveStatus,string substatus,string supersededBy)
        {
            // Supersedes a file version with the one named in supersededBy. An empty supersededBy
            // throws before anything is loaded and returns -1. A nonzero result from
            // SupersedeVersion is thrown and logged, but that code, not -1, is returned to
            // ArchiveFile.
            int int_return = -1;
            string str_sql = string.Empty;
            Fendetec.DMS.SqlStorage.sqlfileversion obj_sqlFileVersion = new Fendetec.DMS.SqlStorage.sqlfileversion ();
            try
            {
                if (string.IsNullOrEmpty(supersededBy) == true)
                {
                    throw new Exception("supersede by version value is empty");
                }
                obj_sqlFileVersion.db = this.db;
                obj_sqlFileVersion.loggedinuser =this.loggedinuser;

                obj_sqlFileVersion.load(fileVersionId); 
                int_return = obj_sqlFileVersion.SupersedeVersion(fileId, fileVersionId, archiveStatus, substatus, supersededBy);
                if (int_return == 0)
                {
                    return int_return;
                }
                else
                {
                    throw new Exception("error in archive file version ");
                }
            }
            catch (Exception exp)
            {
                Util.errorlogger.logerror(exp,exp.StackTrace);
                return int_return;
            }
        }

        #endregion


        #region "dispose"
        /// <summary>
        /// Only the managed path does work: it drops the user and database references and sets
        /// IsDisposed. Called with false, from the finalizer, it changes nothing and leaves the
        /// flag unset. After Dispose, methods that use obj_db fail on the null reference and most
        /// report it as a failure code.
        /// </summary>
        protected virtual void Dispose(bool disposedStatus)
        {
            if (!this.IsDisposed)
            {
                if (disposedStatus)
                {
                    this.obj_user = null;
                    this.obj_db = null;
                    this.IsDisposed = true;
                }
            }
        }

        public void Dispose()
        {
            // SuppressFinalize keeps the finalizer from running later, since the managed cleanup
            // is already done.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Calls Dispose(false), which skips the managed branch, so the finalizer releases nothing.
        /// </summary>
        ~getFiles()
        {
            Dispose(false);
        }

        #endregion
    }
}
