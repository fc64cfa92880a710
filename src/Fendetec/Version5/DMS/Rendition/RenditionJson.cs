/*
 * Builds the lists behind the rendition setup screens and saves or deletes renditions. Results
 * come back either as an integer status with a filled output object or as a response wrapper. Each
 * public method copies the db and loggedinuser set on this instance into a helper object such as
 * pageconfig, documentgroup, contentmap, sysviewer, adminrepository or rendition, or it queries
 * obj_db directly, so both properties must be set before any call. The list methods build their
 * entries from the first table of a DataSet and read columns by position. Addrendition stores a
 * rendition and then its view, download and share settings, which Getfinegrainlists reads back per
 * event id.
 */
using Fendetec.Artwork;
using Fendetec.DMS;
using Fendetec.Global;
using Fendetec.Security;
using Fendetec.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace Fendetec.Version5.DMS.Rendition
{
    /// <summary>
    /// Keeps a database handle, a user, a language object and a disposal flag, and hands the handle
    /// and the user to each helper it creates, so one instance serves every call made with the same
    /// connection and user.
    /// </summary>
    public class RenditionJson
    {
        #region Declarations

        /// <summary>
        /// The database handle set through the db property. Every query in this class and every
        /// helper it creates use this same handle, so it must be assigned before any list or save
        /// method runs.
        /// </summary>
        karomidb obj_db;
        /// <summary>
        /// The user passed on to each helper. Getrenditiontypelists also reads its userculture to
        /// pick the language file it loads.
        /// </summary>
        user obj_loggedinuser;
        /// <summary>
        /// Set only by Dispose(true); it is the only thing disposal changes in this class.
        /// </summary>
        bool IsDisposed;
        /// <summary>
        /// Created again on each Getrenditiontypelists call from the dms language folder under the
        /// server install directory; no other method reads it.
        /// </summary>
        language obj_language;
        #endregion

        #region Constructor
        /// <summary>
        /// Leaves every field unset; callers assign db and loggedinuser afterwards.
        /// </summary>
        public RenditionJson()
        {

        }
        #endregion

        #region properties

        /// <summary>
        /// gets or sets db
        /// </summary>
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
        /// <summary>
        /// gets or sets loggedinuser
        /// </summary>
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

        #region Service list values

        /// <summary>
        /// To Get Document Type List to Populate in drop down
        /// </summary>
        /// <returns></returns>
        public int Getdocumenttypelists(out documenttypelistDetails doctypelistdetails)
        {
            // Holds the loadbyobjecttype status, and the row loop below does not change it. A
            // successful load therefore returns its code even when getdoctypeds logged an error
            // and returned no rows.
            int result = -1;
            doctypelistdetails = new documenttypelistDetails();
            DataSet obj_ds = new DataSet();
            pageconfig obj_pageconfig = null;
            try
            {
                obj_pageconfig = new pageconfig();
                obj_pageconfig.db = obj_db;
                obj_pageconfig.loggedinuser = obj_loggedinuser;
                // Loads the page texts for object type 2001 so that gettext can translate names in
                // the loop below; this return code becomes the method's result.
                result = obj_pageconfig.loadbyobjecttype("", "2001");
                List<documenttypeDetail> doctypedetail = new List<documenttypeDetail>();
                // The first entry is always "All" with id and type "0", so the list holds at least
                // this entry whenever no exception occurs.
                documenttypeDetail newDetail = new documenttypeDetail();
                newDetail.doc_id = "0";
                newDetail.doc_name = "All";
                newDetail.doc_type = "0";
                doctypedetail.Add(newDetail);
                // Fills obj_ds with document groups merged with content maps. Columns are read by
                // position: 0 is the id, 1 the name and 2 the type.
                getdoctypeds(out obj_ds);
                if (obj_ds != null && obj_ds.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < obj_ds.Tables[0].Rows.Count; i++)
                    {
                        string str_Name = "";
                        string str_type = "";
                        str_type = obj_ds.Tables[0].Rows[i][2].ToString();
                        // Only rows of type "2015" have their name column passed to gettext as a
                        // text key. Rows of any other type show the stored name as it is.
                        if (str_type == "2015")
                            str_Name = obj_pageconfig.gettext(obj_ds.Tables[0].Rows[i][1].ToString());
                        else
                            str_Name = obj_ds.Tables[0].Rows[i][1].ToString();
                        documenttypeDetail docvalues = new documenttypeDetail();
                        docvalues.doc_id = obj_ds.Tables[0].Rows[i][0].ToString();
                        docvalues.doc_name = str_Name;
                        docvalues.doc_type = str_type;
                        doctypedetail.Add(docvalues);
                    }
                }
                // Assigned only when no exception occurred; on failure the caller gets the empty
                // details object created at the top and the status set so far.
                doctypelistdetails.doctypelist = doctypedetail;
                doctypedetail = null;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            finally
            {
                // Runs on success and failure alike and releases the page config and the DataSet
                // whichever path was taken.
                if (obj_pageconfig != null)
                    obj_pageconfig.Dispose();
                obj_pageconfig = null;

                if (obj_ds != null)
                {
                    obj_ds.Clear();
                    obj_ds.Dispose();
                }
                obj_ds = null;
            }
            return result;
        }
        /// <summary>
        /// populating doctypelist to Get Document Type Lists
        /// </summary>
        /// <param name="obj_ds"></param>
        void getdoctypeds(out DataSet obj_ds)
        {
            // Starts as null so the caller can see when no document groups came back.
            obj_ds = null;
            DataSet obj_cm = null;
            Fendetec.DMS.contentmap obj_contetnmap = null;
            Fendetec.DMS.documentgroup obj_docgroup = null;
            try
            {
                obj_docgroup = new Fendetec.DMS.documentgroup();
                obj_docgroup.db = obj_db;
                obj_docgroup.loggedinuser = obj_loggedinuser;

                // The document group rows form the base DataSet that the content maps are merged
                // into.
                obj_docgroup.getdocumentgroupobjects(ref obj_ds);
                // Each helper is disposed and set to null as soon as it has filled its DataSet, so
                // the finally block only cleans up a helper left over by an exception.
                obj_docgroup.Dispose();
                obj_docgroup = null;

                obj_contetnmap = new Fendetec.DMS.contentmap();
                obj_contetnmap.db = obj_db;
                obj_contetnmap.loggedinuser = obj_loggedinuser;
                obj_contetnmap.getcontentmapobjects(ref obj_cm);
                obj_contetnmap.Dispose();
                obj_contetnmap = null;

                // Merging happens only when both sets exist. With no document groups obj_ds stays
                // null and the content maps are dropped. DataSet.Merge matches tables by name, so
                // content map rows reach Tables[0], the table the caller reads, only when their
                // table has the same name.
                if (obj_ds != null && obj_cm != null)
                    obj_ds.Merge(obj_cm);

                // Merge copies the rows into obj_ds, so the content map set can be released right
                // away. Setting it to null keeps the finally block from disposing it again.
                if (obj_cm != null)
                {
                    obj_cm.Clear();
                    obj_cm.Dispose();
                }
                obj_cm = null;

            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, and obj_ds keeps whatever was filled
                // before the failure.
                errorlogger.logerror(ex);

            }
            finally
            {
                if (obj_cm != null)
                {
                    obj_cm.Clear();
                    obj_cm.Dispose();
                }
                obj_cm = null;

                if (obj_contetnmap != null)
                    obj_contetnmap.Dispose();
                obj_contetnmap = null;

                if (obj_docgroup != null)
                    obj_docgroup.Dispose();
                obj_docgroup = null;

            }
        }

        /// <summary>
        /// To Get Useraccess typeList to Populate in drop down
        /// </summary>
        /// <returns></returns>
        public int Getuseraccesstypelists(out useraccesstypelistDetails useraccesstypelistdetails)
        {
            int result = -1;
            useraccesstypelistdetails = new useraccesstypelistDetails();
            pageconfig obj_pageconfig = null;
            try
            {
                obj_pageconfig = new pageconfig();
                obj_pageconfig.db = obj_db;
                obj_pageconfig.loggedinuser = obj_loggedinuser;
                // Loads the object type 2001 texts so the four security labels below can be
                // translated. The return code is replaced by 0 once the list is built.
                result = obj_pageconfig.loadbyobjecttype("", "2001");
                // Labels and ids are paired by index, so both arrays must keep the same length and
                // order: READ goes with 2016, WRITE with 2017, MODIFY with 2018 and FULLCONTROL
                // with 2019.
                string[] alltext = new string[] { obj_pageconfig.gettext("DMS_SECURITY_READ"), obj_pageconfig.gettext("DMS_SECURITY_WRITE"),
                    obj_pageconfig.gettext("DMS_SECURITY_MODIFY"), obj_pageconfig.gettext("DMS_SECURITY_FULLCONTROL")
                };
                // These are the same ids that Getfinegrainlists turns into permission levels 1 to
                // 4.
                string[] allvalue = new string[] { "2016", "2017", "2018", "2019" };
                List<useraccesstypeDetail> useraccesstypedetail = new List<useraccesstypeDetail>();
                for (int i = 0; i < allvalue.Length; i++)
                {
                    useraccesstypeDetail useraccesstypevalues = new useraccesstypeDetail();
                    useraccesstypevalues.accesstype_id = allvalue[i];
                    useraccesstypevalues.accesstype_name = alltext[i];
                    useraccesstypedetail.Add(useraccesstypevalues);
                }
                useraccesstypelistdetails.useraccesstypelist = useraccesstypedetail;
                useraccesstypedetail = null;
                // Overwrites the load status, so a built list counts as success even if
                // loadbyobjecttype returned a non-zero code. Only an exception leaves the result
                // at -1.
                result = 0;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            finally
            {

            }
            return result;
        }

        /// <summary>
        /// To Get Rendition Type List to Populate in drop down
        /// </summary>
        /// <returns></returns>
        public int Getrenditiontypelists(out renditiontypelistDetails rendtypelistdetails)
        {
            int result = -1;
            rendtypelistdetails = new renditiontypelistDetails();
            string str_documenttype = string.Empty, str_global = string.Empty, str_repository = string.Empty;
            // Runs before the try block, so an exception raised while building the language object
            // is not logged here and passes to the caller. It needs db.serverconfig and
            // loggedinuser to be set.
            obj_language = new language("dms_lang", obj_db.serverconfig.installdir + "\\languages\\dms\\", loggedinuser.userculture);

            try
            {
                // Only non-empty translations are collected, so a key with no text shortens the
                // list.
                List<string> allText = new List<string>();
                str_global = obj_language.getvalue("GLOBAL");
                if (!string.IsNullOrEmpty(str_global))
                    allText.Add(str_global);
                str_repository = obj_language.getvalue("REPOSITORY");
                if (!string.IsNullOrEmpty(str_repository))
                    allText.Add(str_repository);
                str_documenttype = obj_language.getvalue("BOX");
                if (!string.IsNullOrEmpty(str_documenttype))
                    allText.Add(str_documenttype);
                string[] alltext = allText.ToArray();
                // Values are paired with the collected texts by index: GLOBAL goes with 35,
                // REPOSITORY with 36 and BOX with 37.
                int[] allvalue = new int[] { 35, 36, 37 };
                List<renditiontypeDetail> rendtypedetail = new List<renditiontypeDetail>();
                // If any of the three keys had no text, the lengths differ and every later label
                // would move up one place. Throwing sends control to the catch, which logs the
                // error and returns -1 with an empty list.
                if (alltext.Length != allvalue.Length)
                {
                    throw new Exception("Error in Getting Rendition Typelists");
                }
                for (int i = 0; i < allvalue.Length; i++)
                {
                    renditiontypeDetail rendtypevalues = new renditiontypeDetail();
                    rendtypevalues.type_id = allvalue[i].ToString();
                    rendtypevalues.type_name = alltext[i];
                    rendtypedetail.Add(rendtypevalues);
                }
                rendtypelistdetails.renditiontypelist = rendtypedetail;
                rendtypedetail = null;
                result = 0;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            finally
            {

            }
            return result;
        }


        /// <summary>
        /// Lists the viewers for a document id, with a first entry "None" whose id is "0". The
        /// method returns the loadbyobjecttype status for object type 2024, not the status of the
        /// viewer lookup.
        /// </summary>
        public int GetDefaultviewerlists(string str_documentid, out viewerlistDetails defaultviewerlist)
        {
            int result = -1;
            defaultviewerlist = new viewerlistDetails();
            DataSet viewerDataSet = null;
            try
            {
                pageconfig obj_pageconfig = new pageconfig();
                obj_pageconfig.db = obj_db;
                obj_pageconfig.loggedinuser = obj_loggedinuser;
                // This code is what the method returns; the status from getdefaultviewerds is not
                // used.
                result = obj_pageconfig.loadbyobjecttype("", "2024");
                List<viewerDetail> viewerDetailsList = new List<viewerDetail>();
                viewerDetail newDetail = new viewerDetail();
                newDetail.viewer_id = "0";
                newDetail.viewer_name = "None";
                viewerDetailsList.Add(newDetail);
                // Columns are read by position: 0 is the viewer id and 1 the viewer name.
                getdefaultviewerds(str_documentid, out viewerDataSet);
                if (viewerDataSet != null)
                {
                    if (viewerDataSet.Tables[0].Rows.Count > 0)
                    {
                        for (int i = 0; i < viewerDataSet.Tables[0].Rows.Count; i++)
                        {
                            viewerDetail viewerValues = new viewerDetail();
                            viewerValues.viewer_id = viewerDataSet.Tables[0].Rows[i][0].ToString();
                            viewerValues.viewer_name = viewerDataSet.Tables[0].Rows[i][1].ToString();
                            viewerDetailsList.Add(viewerValues);
                        }
                    }
                    // Released and set to null here, so the finally block, which covers the
                    // exception path, finds nothing left to free.
                    viewerDataSet.Clear();
                    viewerDataSet.Dispose();
                }
                viewerDataSet = null;
                defaultviewerlist.viewerlist = viewerDetailsList;
                viewerDetailsList = null;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            finally
            {
                if (viewerDataSet != null)
                {
                    viewerDataSet.Clear();
                    viewerDataSet.Dispose();
                }
                viewerDataSet = null;
            }
            return result;
        }
        /// <summary>
        /// Asks sysviewer for the viewers of the given document id. If the call throws, the error
        /// is logged, obj_ds stays null and -1 is returned.
        /// </summary>
        int getdefaultviewerds(string str_documentid, out DataSet obj_ds)
        {
            obj_ds = null;
            int result = -1;

            try
            {
                Fendetec.DMS.sysviewer objSysViewer = new Fendetec.DMS.sysviewer();
                objSysViewer.db = obj_db;
                objSysViewer.loggedinuser = obj_loggedinuser;
                result = objSysViewer.getviewersbydocumenttype(str_documentid, ref obj_ds);
                objSysViewer.Dispose();

            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return result;
        }

        /// <summary>
        /// To Add/Update New Rendition
        /// </summary>
        /// <param name="renditionParam"></param>
        /// <returns></returns>

        public response<renditiondetail> Addrendition(renditiondetail renditionParam)
        {
            // Starts with default values; a null request gets this untouched object back.
            response<renditiondetail> rendResponse = new response<renditiondetail>();
            // Created before the try block so the finally block can dispose it on every path.
            Fendetec.DMS.rendition rendition = new Fendetec.DMS.rendition();
            string str_OutRenditionId = string.Empty;
            string str_RenditionId = string.Empty;
            string str_Renditionname = string.Empty;
            string str_Documentid = string.Empty;
            string str_DocumentType = string.Empty;
            string str_Convertorid = string.Empty;
            string str_Useraccesstype = string.Empty;
            string str_Viewerid = string.Empty;
            string str_Renditiontype = string.Empty;
            string str_repositoryid = string.Empty;
            string str_boxid = string.Empty;
            int int_renditiontype = 0;
            int result = -1;
            string str_LabelText = string.Empty;
            try
            {

                if (renditionParam != null)
                {
                    #region Get All Listvalues 

                    str_RenditionId = renditionParam.renditionid;
                    str_Renditionname = renditionParam.renditionname;
                    str_Documentid = renditionParam.documentid;
                    str_Convertorid = renditionParam.convertorid;
                    str_Useraccesstype = renditionParam.useraccesstype;
                    str_Viewerid = renditionParam.viewerid;
                    string str_renditiontype = renditionParam.renditiontype;
                    str_repositoryid = renditionParam.repositoryid;
                    str_boxid = renditionParam.boxid;
                    // An empty or non-numeric rendition type leaves int_renditiontype at 0.
                    int.TryParse(str_renditiontype, out int_renditiontype);
                    // The document type comes from the id length. An id of 16 or more characters
                    // gets "2015" and a shorter one gets "2014", so "12345" gives "2014". A null
                    // or empty id leaves the type empty.
                    if (str_Documentid != "" && str_Documentid != null)
                    {
                        if (str_Documentid.Length >= 16)
                        {
                            str_DocumentType = "2015";
                        }
                        else
                        {
                            str_DocumentType = "2014";
                        }
                    }

                    rendition.db = obj_db;
                    rendition.loggedinuser = obj_loggedinuser;
                    // A rendition id selects edit mode; without one a new rendition is added.
                    if (str_RenditionId != "" && str_RenditionId != null)
                    {
                        result = rendition.load(str_RenditionId);
                        // If the id matches no stored rendition, nothing is written and no label
                        // is set. The status then follows the load code alone, and the message
                        // stays empty.
                        if (rendition.ifexists)
                        {
                            // edit takes the rendition type right after the document type, while
                            // add takes it after the viewer id, so the argument order differs
                            // between the two calls.
                            result = rendition.edit(str_Renditionname, str_Documentid, str_DocumentType, int_renditiontype,
                                        str_Convertorid, str_Useraccesstype, str_Viewerid, str_repositoryid, str_boxid);

                            #region "Config Values"

                            if (result == 0)
                            {
                                // Event 3 carries the view values, 22 the download values and 35
                                // the share values. Each step runs only if the previous one
                                // returned 0, so the first failure skips the rest and selects the
                                // update error label.
                                result = editconfig(ref rendition, "3", renditionParam.viewintput, renditionParam.viewoutput);
                                if (result == 0)
                                    result = editconfig(ref rendition, "22", renditionParam.downloadinput, renditionParam.downloadoutput);
                                if (result == 0)
                                    result = editconfig(ref rendition, "35", renditionParam.shareinput, renditionParam.shareoutput);
                                if (result == 0)
                                {
                                    str_LabelText = "RENDITION_UPDATE_SUCCESS";
                                }
                                else
                                {
                                    str_LabelText = "RENDITION_UPDATE_ERROR";
                                }
                            }
                            else
                            {
                                str_LabelText = "RENDITION_UPDATE_ERROR";
                            }


                            #endregion
                        }
                    }
                    else
                    {
                        // add may report the new id through str_OutRenditionId. If it comes back
                        // empty, str_RenditionId is still empty and the load below finds nothing.
                        result = rendition.add(str_Renditionname, str_Documentid, str_DocumentType, str_Convertorid, str_Useraccesstype,
                        str_Viewerid, int_renditiontype, str_repositoryid, str_boxid, ref str_OutRenditionId);

                        if (str_OutRenditionId != "" && str_OutRenditionId != null)
                        {
                            str_RenditionId = str_OutRenditionId;
                        }

                        if (result == 0)
                        {
                            // The new rendition is loaded again so its config rows can be
                            // attached. If it is not found, no config is written and result keeps
                            // the load code.
                            result = rendition.load(str_RenditionId);

                            #region "Config Values"
                            if (rendition.ifexists)
                            {
                                result = addconfig(ref rendition, "3", renditionParam.viewintput, renditionParam.viewoutput);
                                if (result == 0)
                                    result = addconfig(ref rendition, "22", renditionParam.downloadinput, renditionParam.downloadoutput);
                                if (result == 0)
                                    result = addconfig(ref rendition, "35", renditionParam.shareinput, renditionParam.shareoutput);
                            }
                            #endregion

                            if (result == 0)
                            {
                                str_LabelText = "RENDITION_ADD_SUCCESS";
                            }
                            else
                            {
                                str_LabelText = "RENDITION_CONFIGADD_ERROR";
                            }
                        }
                        else if (result == 8001)
                        {
                            // Code 8001 from add gets its own label instead of the general add
                            // error.
                            str_LabelText = "RENDITION_ALREADYEXISTS";
                        }
                        else
                        {
                            str_LabelText = "RENDITION_ADD_ERROR";
                        }
                    }

                    #endregion
                    
                    // The label is a text key such as RENDITION_ADD_SUCCESS and is placed in
                    // errormessage whether the call succeeded or failed.
                    if (result == 0)
                    {
                        rendResponse.errormessage = str_LabelText;
                        rendResponse.requeststatus = status.success;
                    }
                    else
                    {
                        rendResponse.errormessage = str_LabelText;
                        rendResponse.requeststatus = status.fail;
                    }

                    return rendResponse;
                }
                else
                {
                    return rendResponse;
                }
            }
            catch (Exception ex)
            {
                // Any exception gives a fixed message and a failed status; the finally block still
                // disposes the rendition.
                errorlogger.logerror(ex, ex.StackTrace);
                rendResponse.errormessage = "Error occured while adding/updating rendition";
                rendResponse.requeststatus = status.fail;
                return rendResponse;
            }
            finally
            {
                // Runs after every return above, including the one in the catch.
                rendition.Dispose();
                rendition = null;
            }
        }

        /// <summary>
        /// To Delete rendition
        /// </summary>
        /// <param name="RenditionId"></param>
        /// <returns></returns>
        public response<int> DeleteRendition(string RenditionId)
        {
            response<int> rendResponse = new response<int>();
            int result = -1;
            Fendetec.DMS.rendition rendition = new Fendetec.DMS.rendition();
            string str_RenditionId = string.Empty;
            string str_LabelText = string.Empty;
            try
            {
                // A null or empty id skips the whole block and reaches the final return with a
                // default response.
                if (!string.IsNullOrEmpty(RenditionId))
                {
                    #region Get All Listvalues 

                    str_RenditionId = RenditionId;

                    rendition.db = obj_db;
                    rendition.loggedinuser = obj_loggedinuser;

                    if (str_RenditionId != "" && str_RenditionId != null)
                    {
                        result = rendition.load(str_RenditionId);
                        // Only a rendition that loaded and exists is deleted; the label then
                        // reflects the delete result.
                        if (rendition.ifexists)
                        {
                            result = rendition.delete();
                            if (result == 0)
                            {
                                str_LabelText = "Rendition Deleted successfully";
                            }
                            else
                            {
                                str_LabelText = "Error occured while Deleting rendition config";
                            }
                        }
                        else
                        {
                            // Both fields are set again below from result. If load returned 0, the
                            // response ends as a success with an empty message; otherwise it
                            // becomes the generic delete error.
                            rendResponse.requeststatus = status.fail;
                            rendResponse.errormessage = "Rendition doesn't exists";
                        }
                    }
                    #endregion
                    
                    if (result == 0)
                    {
                        rendResponse.errormessage = str_LabelText;
                        rendResponse.requeststatus = status.success;
                    }
                    else
                    {
                        // On failure the label chosen above is not used, and every failure gets
                        // this one message.
                        rendResponse.errormessage = "Error occured while Deleting rendition";
                        rendResponse.requeststatus = status.fail;
                    }

                    return rendResponse;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, ex.StackTrace);
                rendResponse.errormessage = "Error occured while Deleting rendition";
                rendResponse.requeststatus = status.fail;
                return rendResponse;
            }
            return rendResponse;
        }



        /// <summary>
        /// Writes one event's input and output values for the rendition. If the event id, input or
        /// output is null or empty, nothing is written and 0 is returned, so a missing pair does
        /// not stop the chain in Addrendition. Non-numeric values become 0 through TryParse, and an
        /// exception is logged with -1 returned.
        /// </summary>
        int addconfig(ref Fendetec.DMS.rendition obj_rendition, string str_eventid, string str_input, string str_output)
        {
            int result = -1, int_input = 0, int_output = 0;
            try
            {
                if (str_eventid != "" && str_eventid != null && str_input != "" && str_input != null && str_output != ""
                && str_output != null)
                {
                    int.TryParse(str_input, out int_input);
                    int.TryParse(str_output, out int_output);
                    // The rendition must already be loaded, as Addrendition does before calling
                    // this.
                    result = obj_rendition.addrenditionconfig(str_eventid, int_input, int_output);
                }
                else
                {
                    result = 0;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, ex.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// Follows the same rules as addconfig: null or empty values write nothing and return 0,
        /// and non-numeric values become 0. The difference is that it updates the stored values
        /// through editrenditionconfig.
        /// </summary>
        int editconfig(ref Fendetec.DMS.rendition obj_rendition, string str_eventid, string str_input, string str_output)
        {
            int result = -1, int_input = 0, int_output = 0;
            try
            {
                if (str_eventid != "" && str_eventid != null && str_input != "" && str_input != null && str_output != ""
                && str_output != null)
                {
                    int.TryParse(str_input, out int_input);
                    int.TryParse(str_output, out int_output);
                    result = obj_rendition.editrenditionconfig(str_eventid, int_input, int_output);
                }
                else
                {
                    result = 0;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, ex.StackTrace);
            }
            return result;
        }


        /// <summary>
        /// To Get Fine fine grain List to Populate in drop down
        /// </summary>
        /// <param name="str_renditionid"></param>
        /// <param name="str_useraccsetype"></param>
        /// <param name="finegrainlist"></param>
        /// <returns></returns>

        public int Getfinegrainlists(string str_renditionid, string str_useraccsetype, out finegrainlistDetails finegrainlist)
        {
            // Stays -1 unless an access type is given, in which case it becomes the status of the
            // rights query.
            int result = -1;
            DataSet finegrainDS = null;
            finegrainlist = new finegrainlistDetails();

            List<finegrainDetail> fineList = new List<finegrainDetail>();
            string str_query = "";
            int int_outputsize = 0, int_contentsize = 0, int_permission = 0;
            try
            {
                // With no access type the list on the output object is never assigned, and -1 is
                // returned.
                if (str_useraccsetype != "" && str_useraccsetype != null)
                {
                    // Maps access type ids to levels: 2016 is 1, 2017 is 2, 2018 is 3 and 2019 is
                    // 4. Any other id leaves the level at 0.
                    if (str_useraccsetype == "2016")
                    {
                        int_permission = 1;
                    }
                    else if (str_useraccsetype == "2017")
                    {
                        int_permission = 2;
                    }
                    else if (str_useraccsetype == "2018")
                    {
                        int_permission = 3;
                    }
                    else if (str_useraccsetype == "2019")
                    {
                        int_permission = 4;
                    }
                    // Reads the rights config. Only the first row is used: the view threshold is
                    // in column 0 and the download threshold in column 1.
                    str_query = "select readcontent as 'view',allowdown as 'download' from " + obj_db.datadb + "kb_rights_config "
                        + obj_db.nolock;
                    result = obj_db.GetDataSet(str_query, out finegrainDS);
                    if (finegrainDS != null && finegrainDS.Tables[0].Rows.Count > 0)
                    {
                        int int_permat = 0;
                        int.TryParse(finegrainDS.Tables[0].Rows[0][0].ToString(), out int_permat);
                        // An entry is offered when its threshold is at or below the user's level.
                        // For example, a view threshold of 2 shows view for 2017 (level 2) and
                        // above, but not for 2016 (level 1).
                        if (int_permat <= int_permission)
                        {
                            finegrainDetail finerights = new finegrainDetail();
                            finerights.permission_id = "3";
                            // The entry name is the column alias from the query, so it reads
                            // "view" here and "download" below.
                            finerights.permission_name = finegrainDS.Tables[0].Columns[0].ColumnName;
                            if (str_renditionid != "" && str_renditionid != null)
                            {
                                // With a rendition id, the stored input and output values for
                                // event 3 are filled in; without one, both stay 0.
                                getcontentvalue(str_renditionid, "3", out int_contentsize,
                                    out int_outputsize);
                            }
                            finerights.inputcontent = int_contentsize;
                            finerights.outputcontent = int_outputsize;
                            fineList.Add(finerights);
                        }

                        // Counters are reset so the download entry does not carry over the view
                        // entry's values.
                        int_permat = 0;
                        int_outputsize = 0;
                        int_contentsize = 0;
                        int.TryParse(finegrainDS.Tables[0].Rows[0][1].ToString(), out int_permat);
                        if (int_permat <= int_permission)
                        {
                            finegrainDetail finerights = new finegrainDetail();
                            finerights.permission_id = "22";
                            finerights.permission_name = finegrainDS.Tables[0].Columns[1].ColumnName;
                            if (str_renditionid != "" && str_renditionid != null)
                            {
                                getcontentvalue(str_renditionid, "22", out int_contentsize,
                                    out int_outputsize);
                            }
                            finerights.inputcontent = int_contentsize;
                            finerights.outputcontent = int_outputsize;
                            fineList.Add(finerights);
                        }

                        int_permat = 0;
                        int_outputsize = 0;
                        int_contentsize = 0;
                        // Share has a fixed threshold of 1, so each of the four mapped access
                        // types gets it, while an unknown type at level 0 does not.
                        int_permat = 1;
                        if (int_permat <= int_permission)
                        {
                            finegrainDetail finerights = new finegrainDetail();
                            finerights.permission_id = "35";
                            finerights.permission_name = "share";
                            if (str_renditionid != "" && str_renditionid != null)
                            {
                                getcontentvalue(str_renditionid, "35", out int_contentsize,
                                    out int_outputsize);
                            }
                            finerights.inputcontent = int_contentsize;
                            finerights.outputcontent = int_outputsize;
                            fineList.Add(finerights);
                        }
                    }

                    // Assigned whenever an access type was given; if the rights query returned no
                    // rows, the list is empty.
                    finegrainlist.finegrainlist = fineList;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            finally
            {
                // Releases the rights DataSet whether or not an exception occurred.
                if (finegrainDS != null)
                {
                    finegrainDS.Clear();
                    finegrainDS.Dispose();
                    finegrainDS = null;
                }
                fineList = null;
            }
            return result;
        }
        /// <summary>
        /// Fetches the input and output content values stored for one rendition and event id. Both
        /// outputs stay 0 when no row matches or a value is not numeric, and the return value is
        /// the query status.
        /// </summary>
        int getcontentvalue(string str_renditionid, string str_eventid, out int int_inputcontent, out int int_outputcontent)
        {
            int result = -1;
            string query = "";
            DataSet obj_ds = null;
            int_outputcontent = 0;
            int_inputcontent = 0;
            try
            {
                // Single quotes are doubled in both ids before they are placed inside the quoted
                // literals of the query.
                query = "select inputcontent,outputcontent from " + obj_db.datadb + "kb_rendition_config "
                    + obj_db.nolock + " where rendition_id='" + str_renditionid.Replace("'", "''") + "' and event_id='" + str_eventid.Replace("'", "''") + "'";
                result = obj_db.GetDataSet(query, out obj_ds);
                if (obj_ds != null)
                {
                    if (obj_ds.Tables[0].Rows.Count > 0)
                    {
                        // Only the first matching row is read: column 0 is the input value and
                        // column 1 the output value.
                        int.TryParse(obj_ds.Tables[0].Rows[0][0].ToString(), out int_inputcontent);
                        int.TryParse(obj_ds.Tables[0].Rows[0][1].ToString(), out int_outputcontent);
                    }
                    obj_ds.Clear();
                    obj_ds.Dispose();
                }
                obj_ds = null;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return result;
        }

        /// <summary>
        /// To Get Convert List to Populate in drop down
        /// </summary>
        /// <param name="str_documentid"></param>
        /// <param name="convertorlist"></param>
        public int Getconvertorlists(string str_documentid,out convertorlistDetails convertorlist)
        {
            int result = -1;
            DataSet convertorDS = null;
            convertorlist = new convertorlistDetails();
            try
            {
                List<convertorDetail> convertordetail = new List<convertorDetail>();
                // A first entry "All" with id "0" is always present, followed by one entry per
                // convertor row.
                convertorDetail conditem = new convertorDetail();
                conditem.convertor_id = "0";
                conditem.convertor_name = "All";
                convertordetail.Add(conditem);
                // Unlike several other list methods, the result here is the query status itself.
                result = getconvertords(str_documentid, out convertorDS);
                if (convertorDS != null)
                {
                    
                    if (convertorDS.Tables[0].Rows.Count > 0)
                    {
                        for (int i = 0; i < convertorDS.Tables[0].Rows.Count; i++)
                        {
                            convertorDetail convertorvalues = new convertorDetail();
                            convertorvalues.convertor_id = convertorDS.Tables[0].Rows[i][0].ToString();
                            convertorvalues.convertor_name = convertorDS.Tables[0].Rows[i][1].ToString();
                            convertordetail.Add(convertorvalues);
                        }
                    }
                    convertorDS.Clear();
                    convertorDS.Dispose();
                }
                convertorlist.convertorlist = convertordetail;
                convertordetail = null;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            finally
            {
                
            }
            return result;
        }
        /// <summary>
        /// Selects the id and name of the convertors tied to one document id, in the column order
        /// that Getconvertorlists reads.
        /// </summary>
        int getconvertords(string str_documentid, out DataSet obj_ds)
        {
            obj_ds = null;
            int result = -1;
            string query = "";
            try
            {
                // A null document id makes Replace throw; the exception is logged and -1 is
                // returned with obj_ds still null.
                query = "select convertor_id, convertor_name from " + obj_db.datadb + "kb_convertor kb_convertor "
                    + obj_db.nolock + " where document_id='" + str_documentid.Replace("'", "''") + "'";

                result = obj_db.GetDataSet(query, out obj_ds);
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return result;
        }

        /// <summary>
        /// To Get Repositorylist to Populate in drop down
        /// </summary>
        /// <returns></returns>
        public int Getrepositorylists(out repositorylistDetails replistdetails)
        {
            int result = -1;
            replistdetails = new repositorylistDetails();
            DataSet replistDS = new DataSet();
            try
            {
                List<repositorylistDetail> replist = new List<repositorylistDetail>();
                // Only db is assigned on this helper; the logged-in user is not passed to it.
                Fendetec.DMS.adminrepository objRepository = new Fendetec.DMS.adminrepository();
                objRepository.db = obj_db;
                objRepository.getitems("", ref replistDS);

                objRepository.Dispose();
                if (replistDS != null)
                {
                    if (replistDS.Tables[0].Rows.Count > 0)
                    {
                        for (int i = 0; i < replistDS.Tables[0].Rows.Count; i++)
                        {
                            repositorylistDetail reposvalues = new repositorylistDetail();
                            // Column 0 is the repository id and column 1 its name.
                            reposvalues.reposiotory_id = replistDS.Tables[0].Rows[i][0].ToString();
                            reposvalues.reposiotory_name = replistDS.Tables[0].Rows[i][1].ToString();
                            replist.Add(reposvalues);
                        }
                    }
                    replistDS.Clear();
                    replistDS.Dispose();
                }
                replistDS = null;
                replistdetails.replist = replist;
                replist = null;
                // 0 is returned even when there are no repositories; only an exception leaves -1.
                result = 0;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            finally
            {
                if (replistDS != null)
                {
                    replistDS.Clear();
                    replistDS.Dispose();
                }
                replistDS = null;
            }
            return result;
        }

        /// <summary>
        /// To Get Box details to Populate in drop down
        /// </summary>
        /// <returns></returns>
        public int Getboxlists(string str_repositoryid, out boxlistDetails boxlistdetails)
        {
            int result = -1;
            boxlistdetails = new boxlistDetails();
            DataSet boxlistDS = new DataSet();
            try
            {
                List<boxlistDetail> boxlist = new List<boxlistDetail>();
                // The DataSet created above is replaced through the out parameter, which is null
                // if getboxds threw.
                getboxds(str_repositoryid, out boxlistDS);

                if (boxlistDS != null)
                {
                    if (boxlistDS.Tables[0].Rows.Count > 0)
                    {
                        for (int i = 0; i < boxlistDS.Tables[0].Rows.Count; i++)
                        {
                            boxlistDetail boxvalues = new boxlistDetail();
                            // Column 0 is the box id and column 1 the box name, matching the
                            // select order in getboxds.
                            boxvalues.box_id = boxlistDS.Tables[0].Rows[i][0].ToString();
                            boxvalues.box_name = boxlistDS.Tables[0].Rows[i][1].ToString();
                            boxlist.Add(boxvalues);
                        }
                    }
                    boxlistDS.Clear();
                    boxlistDS.Dispose();
                }
                boxlistDS = null;

                boxlistdetails.boxlist = boxlist;
                boxlist = null;
                // 0 is returned even when the query failed or found no boxes; the list is simply
                // empty then.
                result = 0;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            finally
            {
                if (boxlistDS != null)
                {
                    boxlistDS.Clear();
                    boxlistDS.Dispose();
                }
                boxlistDS = null;
            }
            return result;
        }
        /// <summary>
        /// Lists the boxes of the current tenant joined with their repository and sorted by name.
        /// When a repository id is given, only that repository's boxes are returned.
        /// </summary>
        int getboxds(string str_repositoryid, out DataSet obj_ds)
        {
            obj_ds = null;
            string query = "";
            string repositoryquery = "";
            int result = -1;
            try
            {
                // A null or empty repository id leaves out the filter, so every box of the tenant
                // is listed.
                if (str_repositoryid != "" && str_repositoryid != null)
                {
                    repositoryquery = " and kb_box.repository_id='" + str_repositoryid.Replace("'", "''") + "' ";
                }
                // Boxes come from datadb and repositories from configdb. The repository filter and
                // the tenant id from obj_db are appended to the join condition.
                query = "Select box_id,box_name from " + obj_db.datadb + "kb_box kb_box" + obj_db.nolock + "inner join " + obj_db.configdb + "kb_repository kb_repository" +
                    obj_db.nolock + "on kb_repository.repository_id = kb_box.repository_id " + repositoryquery + " and kb_box.tenant_id='" + obj_db.tenantid + "' order by kb_box.box_name asc";
                result = obj_db.GetDataSet(query, out obj_ds);
            }
            catch (Exception ex)
            {
                // This method logs through obj_db together with the query text, while the other
                // methods use errorlogger.
                obj_db.logerror(ex, "RenditionJson.getallitems", query);
                result = -1;
            }
            return result;
        }
        #endregion

        #region Core Properties

        /// <summary>
        /// Only records that disposal happened: the first call with true sets the flag, and later
        /// calls, or any call with false, change nothing.
        /// </summary>
        protected virtual void Dispose(bool disposedStatus)
        {
            if (!this.IsDisposed)
            {
                if (disposedStatus)
                {
                    this.IsDisposed = true;
                }
            }
        }
        public virtual void Dispose()
        {
            this.Dispose(true);
            // Tells the runtime to skip the finalizer, since Dispose has already run.
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The finalizer calls Dispose(false), which leaves the flag unchanged.
        /// </summary>
        ~RenditionJson()
        {
            this.Dispose(false);
        }
        #endregion
    }
}
