/*
 * Backs a JSON service that supplies the dropdown lists for a convertor setup screen and adds,
 * edits or deletes convertor records. The caller must set db and loggedinuser before calling any
 * method, because every SQL string and helper object (pageconfig, documentgroup, contentmap,
 * actionlist, adminrepository, convertor) is built from those two values. Each public list method
 * works the same way. It builds a typed list, often seeded with a placeholder row, fills it from a
 * DataSet that a private helper returns, and hands back an int status where 0 means success.
 * Exceptions are logged and not rethrown. Addconvertor and DeleteConvertor wrap the DMS convertor
 * object and return a response holding a message key and an OperationSuccess or OperationFailed
 * status.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Fendetec.Artwork;
using Fendetec.DMS;
using Fendetec.Global;
using Fendetec.Security;
using Fendetec.Util;

namespace Fendetec.Version5.DMS.Convertor
{
    /// <summary>
    /// Class for service request in json format
    /// </summary>
    public class ConvertorJson
    {
        /// <summary>
        /// Database handle used for table prefixes (datadb, configdb), the nolock hint, the tenant
        /// id and query execution, and passed to every helper object; if it is null, each method
        /// fails inside its try block, logs the exception and returns its failure value.
        /// </summary>
        private karomidb obj_db;

        private user obj_loggedinuser;

        /// <summary>
        /// Set only by Dispose(true), so repeated Dispose calls do no further work.
        /// </summary>
        private bool IsDisposed;
        #region Constructor and Intializing Properties
        /// <summary>
        /// Does nothing; db and loggedinuser stay null until assigned through the properties.
        /// </summary>
        public ConvertorJson()
        {
        }

        public karomidb db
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

        public user loggedinuser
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

        #region Get Documenttype Dropdownlist 

        /// <summary>
        /// Get the all Document type
        /// </summary>
        public int Getdocumenttypelists(out documenttypelistDetails doctypelistdetails)
        {
            // The returned status comes only from the page configuration load, not from building
            // the list, so a 0 can come back with a partly built list if a later step throws.
            int i_result = -1;
            // Created up front so the caller always gets a non-null object, even when an exception
            // leaves its doctypelist unset.
            doctypelistdetails = new documenttypelistDetails();
            DataSet obj_ds = new DataSet();
            pageconfig obj_pageconfig = null;

            try
            {
                obj_pageconfig = new pageconfig();
                obj_pageconfig.db = obj_db;
                obj_pageconfig.loggedinuser = obj_loggedinuser;
                // The page configuration for object type "2001" is kept open for the whole loop
                // because gettext on it supplies the labels for type "2015" rows.
                i_result = obj_pageconfig.loadbyobjecttype("", "2001");
             
                List<documenttypeDetail> doctypelist = new List<documenttypeDetail>();
                // Placeholder first entry with id and type "0" so the dropdown can offer no
                // filtering.
                documenttypeDetail doctypedetail = new documenttypeDetail();
                doctypedetail.doc_id = Convert.ToString("0");
                doctypedetail.doc_name = "All";
                doctypedetail.doc_type = Convert.ToString("0");
                doctypelist.Add(doctypedetail);

                //Get DocumentType of BPM DocumentTypes  & CMS ContentType
                getdoctypeds(out obj_ds);
                // The helper leaves this null when both lookups fail or the document group lookup
                // returns nothing; the code assumes Tables[0] exists whenever the set is non-null.
                if (obj_ds != null)
                {
                    if (obj_ds.Tables[0].Rows.Count > 0)
                    {
                        for (int i = 0; i < obj_ds.Tables[0].Rows.Count; i++)
                        {
                            string labelname = "";
                            string doctype = "";
                            // Column layout expected from the merged set: 0 is the id, 1 is the
                            // name or text key, 2 is the type code. Only rows of type "2015" have
                            // their name passed through gettext; all other rows show the stored
                            // name unchanged.
                            doctype = Convert.ToString(obj_ds.Tables[0].Rows[i][2]);
                            if (doctype == "2015")
                                labelname = obj_pageconfig.gettext(Convert.ToString(obj_ds.Tables[0].Rows[i][1]));
                            else
                                labelname = Convert.ToString(obj_ds.Tables[0].Rows[i][1]);
                           
                            documenttypeDetail obj_doctypedetail = new documenttypeDetail();
                            obj_doctypedetail.doc_id = Convert.ToString(obj_ds.Tables[0].Rows[i][0]);
                            obj_doctypedetail.doc_name = labelname;
                            obj_doctypedetail.doc_type = doctype;
                            doctypelist.Add(obj_doctypedetail);
                        }                       
                    }
                    // Cleared and disposed here, then nulled at the next step so the finally block
                    // does not dispose the set a second time.
                    obj_ds.Clear();
                    obj_ds.Dispose();
                }
                obj_ds = null;
                doctypelistdetails.doctypelist = doctypelist;
                doctypelist = null;
            }
            catch (Exception obj_ex)
            {
                // On failure the out object keeps whatever list was assigned before the throw,
                // often none.
                errorlogger.logerror(obj_ex);
            }
            finally
            {
                // The page configuration is disposed here rather than in the try block so it is
                // released on both the success and the failure paths.
                if (obj_pageconfig != null)
                {
                    obj_pageconfig.Dispose();
                }
                obj_pageconfig = null;
                if (obj_ds != null)
                {
                    obj_ds.Clear();
                    obj_ds.Dispose();
                }
                obj_ds = null;
            }
            return i_result;
        }

        //Get DocumentType of BPM DocumentTypes  & CMS ContentType
        private void getdoctypeds(out DataSet obj_ds)
        {
            // Combines two sources into one DataSet: document group objects first, then content
            // map objects merged into them.
            obj_ds = null;
            DataSet obj_ds_1 = null;
            contentmap obj_contentmap = null;
            documentgroup obj_documentgroup = null;
            try
            {
                obj_documentgroup = new documentgroup();
                obj_documentgroup.db = obj_db;
                obj_documentgroup.loggedinuser = obj_loggedinuser;
                obj_documentgroup.getdocumentgroupobjects(ref obj_ds);
                // Disposed and nulled straight after use so the finally block only cleans up
                // objects left open by an exception.
                obj_documentgroup.Dispose();
                obj_documentgroup = null;

                obj_contentmap = new contentmap();
                obj_contentmap.db = obj_db;
                obj_contentmap.loggedinuser = obj_loggedinuser;
                obj_contentmap.getcontentmapobjects(ref obj_ds_1);
                obj_contentmap.Dispose();
                obj_contentmap = null;

                // If the document group lookup gave null, the content map rows are dropped and the
                // caller gets null. If the content map lookup gave null, the document groups come
                // back alone.
                if (obj_ds != null && obj_ds_1 != null)
                {
                    // DataSet.Merge pairs tables by name. Content map rows therefore reach
                    // Tables[0], the only table the caller reads, when both sets use the same
                    // table name. Otherwise they are added as a separate table.
                    obj_ds.Merge(obj_ds_1);
                }

                // The secondary set is not needed after the merge, so it is released here, while
                // obj_ds goes back to the caller, which must dispose it.
                if (obj_ds_1 != null)
                {
                    obj_ds_1.Clear();
                    obj_ds_1.Dispose();
                }
                obj_ds_1 = null;
            }
            catch (Exception obj_ex)
            {
                errorlogger.logerror(obj_ex);
            }
            finally
            {
                if (obj_ds_1 != null)
                {
                    obj_ds_1.Clear();
                    obj_ds_1.Dispose();
                }
                obj_ds_1 = null;
                if (obj_contentmap != null)
                {
                    obj_contentmap.Dispose();
                }
                obj_contentmap = null;
                if (obj_documentgroup != null)
                {
                    obj_documentgroup.Dispose();
                }
                obj_documentgroup = null;
            }
        }
        #endregion

        #region Get Asset type Dropdownlist

        /// <summary>
        /// Get the all Asset type
        /// </summary>
        public int GetAssettypelists(out assettypelistDetails assettypelistdetails)
        {
            // Starts at -1 and becomes 0 only after the whole list is assigned; the catch resets
            // it to -1.
            int i_result = -1;
            assettypelistdetails = new assettypelistDetails();
            DataSet obj_ds = new DataSet();
            try
            { 
                List<assettypeDetail> assettypelist = new List<assettypeDetail>();
                // "All" placeholder with id "0" always comes first, before any database rows.
                assettypeDetail assettypedetail = new assettypeDetail();
                assettypedetail.assettype_id = Convert.ToString("0");
                assettypedetail.assettype_name = "All";
                assettypelist.Add(assettypedetail);
                // Replaces the DataSet created above with the one the helper produces, which may
                // be null.
                getassettypeds(out obj_ds);
                if (obj_ds != null )
                {
                    if (obj_ds.Tables[0].Rows.Count > 0)
                    {
                        for (int i = 0; i < obj_ds.Tables[0].Rows.Count; i++)
                        {
                            assettypeDetail obj_assettypedetail = new assettypeDetail();
                            obj_assettypedetail.assettype_id = Convert.ToString(obj_ds.Tables[0].Rows[i][0]);
                            obj_assettypedetail.assettype_name = Convert.ToString(obj_ds.Tables[0].Rows[i][1]);
                            assettypelist.Add(obj_assettypedetail);
                        }
                    }
                }

                assettypelistdetails.assettypelist = assettypelist;
                assettypelist = null;
                // Success is reported even when the query returned nothing; the list then holds
                // only the "All" entry.
                i_result = 0;
            }
            catch (Exception obj_ex)
            {
                errorlogger.logerror(obj_ex);
                i_result = -1;
            }
            finally
            {
                if (obj_ds != null)
                {
                    obj_ds.Clear();
                    obj_ds.Dispose();
                }
                obj_ds = null;
            }
            return i_result;
        }

        //Get all Asset types
        private void getassettypeds(out DataSet obj_ds)
        {
            obj_ds = null;
            string str_sql = "";
            try
            {
                // Selects every asset id and name with no filter. The datadb prefix and nolock
                // suffix come from the database handle, so the text is valid only for the server
                // that handle describes.
                str_sql = "select assetid,assetname from " + obj_db.datadb + "asset_master asset_master" + obj_db.nolock;
              
                // The status returned by GetDataSet is not checked here; a failed query shows up
                // to the caller only as a null or empty DataSet.
                obj_db.GetDataSet(str_sql, out obj_ds);
            }
            catch (Exception obj_ex)
            {
                errorlogger.logerror(obj_ex);
            }
        }
        #endregion

        #region Get convertor type Dropdownlist

        /// <summary>
        /// Get the all convertortype type
        /// </summary>
        public int Getconvertortypelists(out convertortypelistDetails contypelistdetails)
        {
            int i_result = -1;
            contypelistdetails = new convertortypelistDetails();
            try
            {
                // Parallel arrays: index i pairs a name with a type id, giving Global→35,
                // Repository→36 and Box→37. Both arrays must keep the same length and order,
                // because the loop runs over contypelist and reads conidlist at the same index.
                string[] conidlist = { "Global", "Repository", "Box" };
                int[] contypelist = { 35, 36, 37 };
                List<convertortypeDetail> convertorlist = new List<convertortypeDetail>();
                for (int i = 0; i < contypelist.Length; i++)
                {
                    convertortypeDetail convertordetail = new convertortypeDetail();
                    convertordetail.type_id = Convert.ToString(contypelist[i]);
                    convertordetail.type_name = conidlist[i];
                    convertorlist.Add(convertordetail);
                }
                contypelistdetails.convertortypelist = convertorlist;
                convertorlist = null;
                // No database access happens here, so only an unexpected exception can turn this
                // into -1.
                i_result = 0;
            }
            catch (Exception obj_ex)
            {
                errorlogger.logerror(obj_ex);
                i_result = -1;
            }
            finally
            {
                
            }
            return i_result;
        }

        #endregion

        #region Get Assetprocessor Dropdownlist

        /// <summary>
        /// Get the all Asset processor
        /// </summary>
        public int GetAssetProcessorlists(string str_doctypeid, out assetprocessorlistDetails assetprocessorlistDetails)
        {
            int i_result = -1;
            assetprocessorlistDetails = new assetprocessorlistDetails();
            DataSet obj_ds = null;
            try
            {
                // "All" placeholder with id "0" leads the processor list.
                List<assetprocessorlistDetail> assetprocessorlist = new List<assetprocessorlistDetail>();
                assetprocessorlistDetail assetprocessordetail = new assetprocessorlistDetail();
                assetprocessordetail.processor_id = Convert.ToString("0");
                assetprocessordetail.processor_name = "All";
                assetprocessorlist.Add(assetprocessordetail);
                // An empty or null document type id makes the helper skip the query, so the list
                // ends up holding only the placeholder and the method still returns 0.
                getassetprocessords(str_doctypeid, out obj_ds);
                // Rows are read by position: column 0 is the processor id, column 1 its name.
                if (obj_ds != null && obj_ds.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < obj_ds.Tables[0].Rows.Count; i++)
                    {
                        assetprocessorlistDetail obj_assetprocessorlistdetail = new assetprocessorlistDetail();
                        obj_assetprocessorlistdetail.processor_id = Convert.ToString(obj_ds.Tables[0].Rows[i][0]);
                        obj_assetprocessorlistdetail.processor_name = Convert.ToString(obj_ds.Tables[0].Rows[i][1]);
                        assetprocessorlist.Add(obj_assetprocessorlistdetail);
                    }
                }

                assetprocessorlistDetails.assetprocessorlist = assetprocessorlist;
                assetprocessorlist = null;
                i_result = 0;
            }
            catch (Exception obj_ex)
            {
                // i_result stays -1 here, and assetprocessorlist may be left unset on the out
                // object.
                errorlogger.logerror(obj_ex);

            }
            finally
            {
                if (obj_ds != null)
                {
                    obj_ds.Clear();
                    obj_ds.Dispose();
                }
                obj_ds = null;
            }
            return i_result;
        }

        //Get all Asset processors for a document type
        private void getassetprocessords(string str_doctypeid, out DataSet obj_ds)
        {
            obj_ds = null;
            string str_sql = "";
            try
            {
                // With no document type id no query runs and obj_ds stays null.
                if (!string.IsNullOrEmpty(str_doctypeid))
                {
                    // The inner join keeps only processors that appear in
                    // kb_assetprocessor_inputlist for this document id. Single quotes are doubled
                    // so the id stays inside the SQL literal, e.g. a'b becomes 'a''b'.
                    str_sql = "select portal_eventprocessor.processor_id,portal_eventprocessor.processor_name from "
                    + obj_db.datadb + "portal_eventprocessor portal_eventprocessor " + obj_db.nolock
                    + " inner join " + obj_db.datadb + "kb_assetprocessor_inputlist kb_assetprocessor_inputlist " + obj_db.nolock
                    + " on kb_assetprocessor_inputlist.processor_id = portal_eventprocessor.processor_id and kb_assetprocessor_inputlist.document_id = '" + str_doctypeid.Replace("'", "''") + "'";
                    // The result code is not used; callers treat a null DataSet as no rows.
                    obj_db.GetDataSet(str_sql, out obj_ds);
                }
            }
            catch (Exception obj_ex)
            {
                errorlogger.logerror(obj_ex);
            }
        }

        #endregion

        #region Get Assetprofile Dropdownlist

        /// <summary>
        /// Get the all Profilelist
        /// </summary>
        public int GetProfilelists(string str_processorid, out profilelistDetails profilelistdetails)
        {
            int i_result = -1;
            profilelistdetails = new profilelistDetails();
            // This list's placeholder is "None" with id "0", not "All", so a convertor can be
            // saved without any profile.
            profilelistDetail profilelistdetail = new profilelistDetail();
            List<profilelistDetail> profilelist = new List<profilelistDetail>();
            DataSet obj_ds = null;
            try
            {
                profilelistdetail.profile_id = Convert.ToString("0");
                profilelistdetail.profile_name = "None";
                profilelist.Add(profilelistdetail);
                // An empty processor id skips the query, leaving just the "None" row and a return
                // value of 0.
                getprofileds(str_processorid, out obj_ds);
                if (obj_ds != null && obj_ds.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < obj_ds.Tables[0].Rows.Count; i++)
                    {
                        profilelistDetail obj_profilelistdetail = new profilelistDetail();
                        obj_profilelistdetail.profile_id = Convert.ToString(obj_ds.Tables[0].Rows[i][0]);
                        obj_profilelistdetail.profile_name = Convert.ToString(obj_ds.Tables[0].Rows[i][1]);
                        profilelist.Add(obj_profilelistdetail);
                    }
                }
                profilelistdetails.profilelist = profilelist;
                // Set only after the list is attached to the out object; an exception before this
                // keeps -1.
                i_result = 0;
            }
            catch (Exception obj_ex)
            {
                errorlogger.logerror(obj_ex);
            }
            finally
            {
                if (obj_ds != null)
                {
                    obj_ds.Clear();
                    obj_ds.Dispose();
                }
                obj_ds = null;
                // Only the local reference is cleared; the out object still holds the list.
                profilelist = null;
            }

            return i_result;
        }

        //Get all profile
        private void getprofileds(string str_processorid, out DataSet obj_ds)
        {
            obj_ds = null;
            string str_sql = "";
            try
            {
                // Profiles depend on the chosen processor, so nothing is queried until one is
                // given.
                if (!string.IsNullOrEmpty(str_processorid))
                {
                    // Returns only enabled profiles (isenable=1) whose assetprocessorid matches,
                    // with quotes in the id doubled to keep it inside the literal.
                    str_sql = "select profile_id,profile_name from " + obj_db.datadb + "kb_profilemaster " + obj_db.nolock
                        + " where assetprocessorid='" + str_processorid.Replace("'", "''") + "' AND isenable=1";
                    obj_db.GetDataSet(str_sql, out obj_ds);
                }
            }
            catch (Exception obj_ex)
            {
                errorlogger.logerror(obj_ex);
            }
        }
        #endregion

        #region Get Event Dropdownlist

        /// <summary>
        /// Get the all Eventlist
        /// </summary>
        public int GetEventlists(out eventlistDetails eventlistdetails)
        {
            int i_result = -1;
            eventlistdetails = new eventlistDetails();
            DataSet obj_ds = null;
            try
            {
                // Loads the global language resources from the install directory for the user's
                // culture. It reads the db and loggedinuser properties, so a missing value throws
                // here and the method returns -1 with the out list unset.
                language obj_language = new language("global_lang", db.serverconfig.installdir + @"\global\language\", loggedinuser.userculture);
                List<eventlistDetail> eventlist = new List<eventlistDetail>();
                // "All" placeholder with id "0" leads the event list.
                eventlistDetail eventlistdetail = new eventlistDetail();
                eventlistdetail.event_id = Convert.ToString("0");
                eventlistdetail.event_name = "All";
                eventlist.Add(eventlistdetail);
                geteventds(out obj_ds);
                if (obj_ds != null && obj_ds.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < obj_ds.Tables[0].Rows.Count; i++)
                    {
                        eventlistDetail obj_eventlistdetail = new eventlistDetail();
                        // Event rows are read by position: column 4 supplies the id and column 3 a
                        // text key. The key is trimmed before lookup so trailing padding from the
                        // database does not cause a miss.
                        obj_eventlistdetail.event_id = Convert.ToString(obj_ds.Tables[0].Rows[i][4]);
                        // Event names come from the language resources rather than from stored
                        // text, so they follow the user's culture.
                        obj_eventlistdetail.event_name = obj_language.getvalue(Convert.ToString(obj_ds.Tables[0].Rows[i][3]).Trim());
                        eventlist.Add(obj_eventlistdetail);
                    }
                }

                eventlistdetails.eventlist = eventlist;
                eventlist = null;
                i_result = 0;
            }
            catch (Exception obj_ex)
            {
                errorlogger.logerror(obj_ex);
            }
            finally
            {
                if (obj_ds != null)
                {
                    obj_ds.Clear();
                    obj_ds.Dispose();
                }
                obj_ds = null;
            }
            return i_result;
        }

        //Get all Event TypeListS
        private void geteventds(out DataSet obj_ds)
        {
            obj_ds = null;
            // Same object type code that Getdocumenttypelists uses when it loads the page
            // configuration.
            string str_objtype = "2001";
            try
            {
                actionlist obj_actionlist = new actionlist();
                obj_actionlist.db = obj_db;
                obj_actionlist.loggedinuser = obj_loggedinuser;
                obj_actionlist.objecttype = str_objtype;
                // The module id is derived from the object type, so the two values always stay
                // consistent.
                obj_actionlist.moduleid = objects.getmoduleid(str_objtype);

                // The events come back through the out DataSet, which the caller must dispose.
                obj_actionlist.getsubscribevents(out obj_ds);
                // This Dispose is inside the try block, so it runs only when getsubscribevents
                // does not throw.
                obj_actionlist.Dispose();
            }
            catch (Exception obj_ex)
            {
                errorlogger.logerror(obj_ex);
            }
        }
        #endregion

        #region Get Repository Dropdownlist

        /// <summary>
        /// Get the all Repository
        /// </summary>
        public int Getrepositorylists(out repositorylistDetails replistdetails)
        {
            int i_result = -1;
            replistdetails = new repositorylistDetails();
            DataSet obj_ds = new DataSet();
            try
            {
                // No placeholder entry here, unlike most other lists, so the first repository is a
                // real one.
                List<repositorylistDetail> replist = new List<repositorylistDetail>();
                Fendetec.DMS.adminrepository objadminrepository = new Fendetec.DMS.adminrepository();
                objadminrepository.db = obj_db;
                // An empty string is passed as the first argument of getitems, and the result is
                // filled through the ref DataSet.
                objadminrepository.getitems("", ref obj_ds);
                objadminrepository.Dispose();

                if (obj_ds != null && obj_ds.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < obj_ds.Tables[0].Rows.Count; i++)
                    {
                        repositorylistDetail repdetail = new repositorylistDetail();
                        // Column 0 is the repository id and column 1 its name. The reposiotory_
                        // field names are used as they stand in the result type.
                        repdetail.reposiotory_id = Convert.ToString(obj_ds.Tables[0].Rows[i][0]);
                        repdetail.reposiotory_name = Convert.ToString(obj_ds.Tables[0].Rows[i][1]);
                        replist.Add(repdetail);
                    }
                }
                // Nulling the reference here means the finally block has nothing to release on the
                // success path.
                obj_ds = null;
                replistdetails.replist = replist;
                replist = null;
                i_result = 0;
            }
            catch (Exception obj_ex)
            {
                errorlogger.logerror(obj_ex);
            }
            finally
            {
                if (obj_ds != null)
                {
                    obj_ds.Clear();
                    obj_ds.Dispose();
                }
                obj_ds = null;
            }
            return i_result;
        }
        #endregion

        #region Get Box Dropdownlist
        /// <summary>
        /// Get the all Box of a Repository
        /// </summary>

        public int Getboxlists(string str_repositoryid, out boxlistDetails boxlistdetails)
        {
            // The status is taken from getboxds, so it stays -1 when no repository id is given and
            // the query is never run.
            int i_result = -1;
            boxlistdetails = new boxlistDetails();
            DataSet obj_ds = new DataSet();
            try
            {
                // Without a repository id the boxlist on the out object stays unset, not empty.
                if (!string.IsNullOrEmpty(str_repositoryid))
                {
                    List<boxlistDetail> replist = new List<boxlistDetail>();
                    // A repository id limits the query to that repository's boxes, sorted by name.
                    i_result = getboxds(str_repositoryid, out obj_ds);
                    if (obj_ds != null && obj_ds.Tables[0].Rows.Count > 0)
                    {
                        for (int i = 0; i < obj_ds.Tables[0].Rows.Count; i++)
                        {
                            boxlistDetail replsitdetail = new boxlistDetail();
                            replsitdetail.box_id = Convert.ToString(obj_ds.Tables[0].Rows[i][0]);
                            replsitdetail.box_name = Convert.ToString(obj_ds.Tables[0].Rows[i][1]);
                            replist.Add(replsitdetail);
                        }
                    }
                    // Assigned even when the query failed, giving an empty list alongside a
                    // non-zero status.
                    boxlistdetails.boxlist = replist;
                    replist = null;
                }
            }
            catch (Exception obj_ex)
            {
                errorlogger.logerror(obj_ex);
            }
            finally
            {
                if (obj_ds != null)
                {
                    obj_ds.Clear();
                    obj_ds.Dispose();
                }
                obj_ds = null;
            }
            return i_result;
        }

        /// <summary>
        /// Get all Box
        /// </summary>

        public int GetAllBoxList(out boxlistDetails boxlistdetails)
        {
            // Holds the status returned by getboxds; on failure it keeps that non-zero code,
            // because the catch block does not reset it.
            int i_result = -1;
            boxlistdetails = new boxlistDetails();
            DataSet obj_ds = new DataSet();
            try
            {
                    List<boxlistDetail> replist = new List<boxlistDetail>();
                     // An empty repository id leaves out the repository filter, so all boxes for
                     // the current tenant are returned.
                     i_result = getboxds("", out obj_ds);
                    // A non-zero status is turned into an exception so that the catch block logs
                    // it; boxlist is then never assigned.
                    if (i_result != 0)
                    {
                        throw new Exception("Error while getting Box details");
                    }
                    else
                    {
                        if (obj_ds != null && obj_ds.Tables[0].Rows.Count > 0)
                        {
                            for (int i = 0; i < obj_ds.Tables[0].Rows.Count; i++)
                            {
                                boxlistDetail replsitdetail = new boxlistDetail();
                                replsitdetail.box_id = Convert.ToString(obj_ds.Tables[0].Rows[i][0]);
                                replsitdetail.box_name = Convert.ToString(obj_ds.Tables[0].Rows[i][1]);
                                replist.Add(replsitdetail);
                            }
                        }
                    }
                    // Clearing the reference before the finally block means a successful DataSet
                    // is not cleared or disposed there.
                    obj_ds = null;
                    boxlistdetails.boxlist = replist;
                    replist = null;
                
            }
            catch (Exception obj_ex)
            {
                errorlogger.logerror(obj_ex);
            }
            finally
            {
                if (obj_ds != null)
                {
                    obj_ds.Clear();
                    obj_ds.Dispose();
                }
                obj_ds = null;
            }
            return i_result;
        }

        //Get all boxList
        private int getboxds(string str_repositoryid, out DataSet obj_ds)
        {
            // Starts null so callers can test for a failed or skipped query.
            obj_ds = null;
            string str_sql = "";
            string str_boxwhere = "";
            int i_result = -1;
            try
            {
                // A repository filter is added only for a non-empty id; quotes are doubled so the
                // id stays inside its literal.
                if (str_repositoryid != "" && str_repositoryid != null)
                {
                    str_boxwhere=" and kb_box.repository_id='"+str_repositoryid.Replace("'","''")+"' ";
                }

                // Joins boxes (data database) with repositories (config database). The optional
                // repository filter and the tenant filter are appended to the ON clause, and rows
                // are sorted by box name. Column 0 is box_id and column 1 box_name, matching the
                // readers above.
                str_sql = @"Select box_id,box_name from " + obj_db.datadb + "kb_box kb_box" + obj_db.nolock +
                         "inner join " + obj_db.configdb + "kb_repository kb_repository" + obj_db.nolock +
                        "on kb_repository.repository_id = kb_box.repository_id " + str_boxwhere +
                        " and kb_box.tenant_id='" + obj_db.tenantid + "'" +
                        " order by kb_box.box_name asc";

                // GetDataSet's return code is passed up unchanged; callers treat 0 as success.
                i_result = obj_db.GetDataSet(str_sql, out obj_ds);
            }
            catch (Exception obj_ex)
            {
                // Logged through the database handle together with a method label and the SQL
                // text, so the failing statement can be seen in the log.
                obj_db.logerror(obj_ex, "ConvertorJson.getallitems", str_sql);
                i_result = -1;
            }
            return i_result;
        }
        #endregion

        #region Add  Convertor
        /// <summary>
        /// addorupdate convertor
        /// </summary>
        public response<convertordetail> Addconvertor(convertordetail convertorParam)
        {
            // The response is returned from inside both the try and catch blocks, so the caller
            // always gets a response object, never an exception.
            response<convertordetail> webresponse = new response<convertordetail>();
            string str_convertorid = string.Empty;
            string str_convertorid_lab = string.Empty;
            string str_convertorname = string.Empty;
            string str_documenttypeid = string.Empty;
            string str_processorid = string.Empty;
            string str_profileid = string.Empty;
            string str_assettypeid = string.Empty;
            string str_eventid = string.Empty;
            string str_doctype = string.Empty;
            string str_reporesultmsg = string.Empty;
            string str_reposiotoryid = string.Empty;
            string str_boxid = string.Empty;
            string str_boxname = string.Empty;
            string str_boxid_lab = string.Empty;
            string str_reporesult = string.Empty;
            int i_type = 0;
            int i_result = -1;
            try
            {
                str_convertorid = convertorParam.convertorid;
                str_convertorname = convertorParam.convertorname;
                str_documenttypeid = convertorParam.documentid;
                str_processorid = convertorParam.processorid;
                str_profileid = convertorParam.profileid;
                str_assettypeid = convertorParam.assettypeid;
                str_eventid = convertorParam.eventid;
                string str_type = convertorParam.convertortype;
                str_reposiotoryid = convertorParam.repositoryid;
                str_boxid = convertorParam.boxid;

                // A convertor type that is not a number leaves i_type at 0 and does not fail the
                // request.
                int.TryParse(str_type, out i_type);
                // The document type is inferred from the id's length: ids of 16 characters or more
                // are treated as "2015", shorter ones as "2014". For example, a 20-character id
                // gives "2015" and "12" gives "2014". A null or empty id leaves str_doctype empty.
                if (str_documenttypeid != "" && str_documenttypeid != null)
                {
                    if (str_documenttypeid.Length >= 16)
                        str_doctype = "2015";
                    else
                        str_doctype = "2014";
                }
                
                Fendetec.DMS.convertor objconvertor = new Fendetec.DMS.convertor();
                objconvertor.db = obj_db;
                objconvertor.loggedinuser = obj_loggedinuser;
                // A supplied convertor id selects the edit path; a missing one creates a new
                // convertor.
                if (str_convertorid != "" && str_convertorid != null)
                {
                    // The existing record is loaded before edit is called with the same id and the
                    // new values.
                    objconvertor.load(str_convertorid);
                    i_result = objconvertor.edit(str_convertorid, str_convertorname,
                        str_documenttypeid, str_doctype, str_processorid, str_profileid,
                        str_assettypeid, str_eventid, i_type, str_reposiotoryid, str_boxid);
                    if (i_result == 0)
                         str_reporesult = "CONVERTOR_UPDATE_SUCCESS";
                  
                    else
                         str_reporesult = "CONVERTOR_UPDATE_ERROR";
                    
                }
                else
                {
                    // add also writes a message through str_reporesult, but every branch below
                    // replaces it with one of the fixed keys.
                    i_result = objconvertor.add(str_convertorname,
                            str_documenttypeid, str_doctype, str_processorid, str_profileid, str_assettypeid,
                            str_eventid, i_type, str_reposiotoryid, str_boxid, out str_reporesult);
                    if (i_result == 0) 
                        str_reporesult = "CONVERTOR_ADD_SUCCESS";
                    else if (i_result == 9001)
                        str_reporesult = "CONVERTOR_ALREADYEXISTS";
                    else
                        str_reporesult = "CONVERTOR_ADD_ERROR";
                       
                }

                // The message key goes into errormessage on success as well, so clients read it as
                // a result key rather than only as an error text.
                if (i_result == 0)
                {
                    webresponse.errormessage = str_reporesult;
                    webresponse.requeststatus = (Fendetec.Artwork.status)errorCodes.OperationSuccess;
                }
                else
                {
                    webresponse.errormessage = str_reporesult;
                    webresponse.requeststatus = (Fendetec.Artwork.status)errorCodes.OperationFailed;
                }
                // Disposal runs only on the normal path; if add or edit throws, the catch block
                // returns without disposing objconvertor.
                objconvertor.Dispose();
                objconvertor = null;

                return webresponse;
            }
            catch (Exception exe)
            {
                errorlogger.logerror(exe, exe.StackTrace);
                // A single combined error key is used here, whichever path threw.
                webresponse.errormessage = "CONVERTOR_ADDUPDATE_ERROR";
                webresponse.requeststatus = (Fendetec.Artwork.status)errorCodes.OperationFailed;
                return webresponse;
            }
            finally
            {
            }
        }
        #endregion

        #region delete Convertor
        /// <summary>
        /// delete convertor
        /// </summary>
        public response<int> DeleteConvertor(string Convertorid)
        {
            response<int> webresponse = new response<int>();
            string str_convertorid = string.Empty;
            string str_reporesult = string.Empty;
            // Stays -1 when no id is given, so an empty id yields OperationFailed with an empty
            // message.
            int i_result = -1;
            try
            {
                str_convertorid = Convertorid; ;
                Fendetec.DMS.convertor objconvertor = new Fendetec.DMS.convertor();
                objconvertor.db = obj_db;
                objconvertor.loggedinuser = obj_loggedinuser;
                if (str_convertorid != "" && str_convertorid != null)
                {
                    // The record must be loaded first because delete takes no id and works on the
                    // loaded convertor.
                    objconvertor.load(str_convertorid);
                    i_result = objconvertor.delete();
                    // The failure key is spelled CONVETOR_DELETE_ERROR, and clients must match
                    // that exact spelling.
                    if (i_result == 0)
                        str_reporesult = "CONVERTOR_DELETE_SUCCESS";
                    else
                        str_reporesult = "CONVETOR_DELETE_ERROR";

                }

                if (i_result == 0)
                {
                    webresponse.errormessage = str_reporesult;
                    webresponse.requeststatus = (Fendetec.Artwork.status)errorCodes.OperationSuccess;
                }
                else
                {
                    webresponse.errormessage = str_reporesult;
                    webresponse.requeststatus = (Fendetec.Artwork.status)errorCodes.OperationFailed;
                }
                // Disposed only when no exception occurs, as in Addconvertor.
                objconvertor.Dispose();
                objconvertor = null;

                return webresponse;
            }
            catch (Exception exe)
            {
                errorlogger.logerror(exe, exe.StackTrace);
                webresponse.errormessage = "CONVETOR_DELETE_ERROR";
                webresponse.requeststatus = (Fendetec.Artwork.status)errorCodes.OperationFailed;
                return webresponse;
            }
            finally
            {

            }
        }
        #endregion

        #region Dispose

        //Dispose members
        protected virtual void Dispose(Boolean disposedStatus)
        {
            // A second call finds the flag set and returns at once.
            if (!IsDisposed)
            {
                // Only the explicit Dispose path sets the flag; there are no resources to release,
                // because the db handle and user are owned by the caller.
                if (disposedStatus)
                {
                    IsDisposed = true;
                }
            }
        }

        //Dispose class instance
        public virtual void Dispose()
        {
            // Finalization is suppressed after an explicit dispose, so the finalizer does not run
            // for that instance.
            Dispose(true);
            // Suppress finalization.
            System.GC.SuppressFinalize(this);
        }

        //destructor
        ~ConvertorJson()
        {
            // Called with false, which leaves IsDisposed unchanged and releases nothing.
            Dispose(false);
        }

        #endregion
    }
}
