/*
 * Serves profile data for a REST layer. It turns the asset-processor and thumbnail tables into
 * lists of id/name pairs, and it adds, edits or deletes a profile through profilemaster. Callers
 * must set db and loggedinuser before any call, because every query and every helper object built
 * here takes them from these two fields. Add and update build an XML settings string from the
 * request, with the asset processor id choosing the template, and pass it to profilemaster
 * together with the name and enable flag. Exceptions are caught and logged rather than rethrown,
 * so callers see them only as a return code or a response status.
 */
using System;
using System.Collections.Generic;
using Fendetec.Util;
using Fendetec.Artwork;
using Fendetec.Global;
using Fendetec.DMS;
using System.Data;
using Fendetec.Security;

namespace Fendetec.Version5.DMS.Profile
{
    /// <summary>
    /// Iva3 Web API to Rest Services class.
    /// </summary>
    public class ProfileJson
    {
        // Db object
        private karomidb obj_db;

        // Loggedinuser object
        private user obj_loggedinuser;

        /// <summary>
        /// Set only by Dispose(true), so a second Dispose call does nothing. Nothing else in the
        /// class reads it.
        /// </summary>
        private bool IsDisposed;

        /// <summary>
        /// REST Service Constructor.
        /// </summary>
        public ProfileJson()
        {

        }

        /// <summary>
        /// Karomidb object
        /// </summary>
        public karomidb db
        {
            // Each helper created in the methods below is handed this same db object, so their
            // queries run on it.
            get { return obj_db; }
            set { obj_db = value; }
        }

        /// <summary>
        /// Loggedinuser object
        /// </summary>
        public user loggedinuser
        {
            get { return obj_loggedinuser; }
            set { obj_loggedinuser = value; }
        }

        #region Asset Processor

        /// <summary>
        /// get assetprocessor list
        /// </summary>
        public int GetAssetProcessorlists(out assetprocessorDetails assetprocessorDetails)
        {
            // Stays -1 only if an exception is thrown before getprocessor returns; later it holds
            // getprocessor's result and then 0.
            int int_return = -1;
            // The out parameter is assigned before the try block, so the caller always gets an
            // object. Its list stays null if an exception is thrown before the list is assigned.
            assetprocessorDetails = new assetprocessorDetails();
            DataSet obj_ds = null;
            try
            {
                List<assetprocessorDetail> assetprocessorlist = new List<assetprocessorDetail>() { };
                assetprocessorDetail assetprocessorDetail = new assetprocessorDetail();

                assetprocessor assetprocessorMaster = new assetprocessor();
                assetprocessorMaster.db = obj_db;
                assetprocessorMaster.loggedinuser = loggedinuser; 
                // getprocessor fills obj_ds through ref. Its return code is overwritten with 0
                // further down, so a failed query shows up only as an empty list.
                int_return = assetprocessorMaster.getprocessor(ref obj_ds);
                assetprocessorMaster.Dispose();
                if (obj_ds != null)
                {
                    // Only the first table is read, and columns are taken by position: column 0 is
                    // the id and column 1 is the name.
                    if (obj_ds.Tables[0].Rows.Count > 0)
                    {
                        for (int index = 0; index < obj_ds.Tables[0].Rows.Count; index++)
                        {
                            assetprocessorDetail rendition = new assetprocessorDetail();                            
                            rendition.assetprocessor_id = obj_ds.Tables[0].Rows[index][0].ToString();
                            rendition.assetprocessor_name = obj_ds.Tables[0].Rows[index][1].ToString();
                            assetprocessorlist.Add(rendition);
                        }
                    }
                }
                assetprocessorDetails.assetprocessorlist = assetprocessorlist;
                assetprocessorlist = null;
                // Success is reported once the list is attached, even with zero rows. For example,
                // a query that returns no table rows gives 0 and an empty list.
                int_return = 0;               
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            finally
            {

            }
            return int_return;
        }

        #endregion

        #region Resution list

        /// <summary>
        /// Returns the thumbnail texts as resolution choices, with a fixed "All" entry first. The
        /// result is 0 whenever the list is built, whatever getresolutions returned.
        /// </summary>
        public int GetResolutionlists(out ResolutionDetails resolutiondetails)
        {
            int int_return = -1;
            resolutiondetails = new ResolutionDetails();
            DataSet obj_thumbids = null;
            try
            {                
                List<ResolutionDetail> resolutionList = new List<ResolutionDetail>() { };
                ResolutionDetail resolutioLst = new ResolutionDetail();
                // The "All" entry with id "0" always comes first, so two thumbnail rows give three
                // entries.
                resolutioLst.resolution_id = "0";
                resolutioLst.resolution_name = "All";
                resolutionList.Add(resolutioLst);

                // The helper gets this object's db and user, because getresolutions builds its
                // query from obj_db.
                ProfileJson obj_profilejson = new ProfileJson();
                obj_profilejson.db = this.obj_db;
                obj_profilejson.loggedinuser = this.loggedinuser;

                int_return = obj_profilejson.getresolutions(out obj_thumbids);
                obj_profilejson.Dispose();

                if (obj_thumbids != null)
                {
                    if (obj_thumbids.Tables[0].Rows.Count > 0)
                    {
                        for (int index = 0; index < obj_thumbids.Tables[0].Rows.Count; index++)
                        {
                            ResolutionDetail lst = new ResolutionDetail();
                            lst.resolution_id = obj_thumbids.Tables[0].Rows[index][0].ToString();
                            lst.resolution_name = obj_thumbids.Tables[0].Rows[index][1].ToString();
                            resolutionList.Add(lst);
                        }                       
                    }
                }
                resolutiondetails.resolutionList = resolutionList;
                int_return = 0;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            finally
            {

            }
            return int_return;
        }

        /// <summary>
        /// Reads id and text from kb_thumbnails into a new DataSet. Returns the result of
        /// GetDataSet, or -1 if building or running the query throws.
        /// </summary>
        private int getresolutions(out DataSet obj_thumbids)
        {
            obj_thumbids = null;
            string str_sqlquery = "";
            int int_return = -1;
            try
            {
                // datadb is put in front of the table name, so the query targets the database that
                // the db object names.
                str_sqlquery = "select thumb_id,thumb_text from " + obj_db.datadb + "kb_thumbnails";
                int_return = obj_db.GetDataSet(str_sqlquery, out obj_thumbids);
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }

            return int_return;
        }
		#endregion

	    #region ADD and Update Profile

        /// <summary>
        /// Creates a profile when profileid is empty or null, and otherwise updates the existing
        /// one. The outcome is reported as a message key and a status in the response rather than
        /// as an exception.
        /// </summary>
        public response<profiledetail> Addprofile(profiledetail profileParam)
        {
            response<profiledetail> _response = new response<profiledetail>();
            Fendetec.DMS.profilemaster profilemaster_obj = new Fendetec.DMS.profilemaster();

            string str_newprofileid = string.Empty;
            string str_profilename = string.Empty;
            string str_profileid = string.Empty;
            string str_assetprocessorid = string.Empty;
            string str_settings = string.Empty;
            string str_enabletoggle = string.Empty;
            string str_resolutiontoggle = string.Empty;
            string str_opacitytoggle = string.Empty;
            string str_slidetoggle = string.Empty;
            string str_sqlquery = string.Empty;
            string str_message = string.Empty;
            int int_enable = 0;
            int int_return = -1;
	        try
	        {
                if (profileParam != null)
                {
                    str_profileid = profileParam.profileid;
                    str_profilename = profileParam.profilename;
                    str_assetprocessorid = profileParam.assetprocessorid;
                    str_enabletoggle = profileParam.EnableToggle;
                    // Only the exact lowercase "on" enables the profile; "On", "true" or null all
                    // give 0.
                    if (profileParam.EnableToggle == "on")
                        int_enable = 1;
                    else
                        int_enable = 0;
                    //Images
                    if (str_assetprocessorid == "001YV85UMR3BJV34")
                    {
                        // resolution is written inside an attribute, so double quotes are also
                        // turned into &quot; there. The other values go into element text, where
                        // xmlescape alone is applied.
                        str_settings = @"<setting><conversion output=""jpg"" content=""native"">" +
                            @"<watermark set=""true"" resolution=""" + xmlescape(profileParam.resolution).Replace("\"", "&quot;") + @"""><visibleimage>on</visibleimage><imagefile></imagefile>" +
                            @"<imageopacity>40</imageopacity><scalewatermark>" + xmlescape(profileParam.watermarkToggle) + @"</scalewatermark>" +
                            @"<scaleedge>long</scaleedge><scaleup>on</scaleup><horizontalimageposition>left</horizontalimageposition>" +
                            @"<verticalimageposition>top</verticalimageposition><visibletext>on</visibletext><content>" + xmlescape(profileParam.content) + "</content>" +
                            @"<textopacity>" + xmlescape(profileParam.opacity) + @"</textopacity><fontfamily>""Arial""</fontfamily>" +
                            @"<fontweight>bold</fontweight><fontstyle>normal</fontstyle><decoration>none</decoration><fontsize>30</fontsize>" +
                            @"<textcolor>#000000</textcolor><horizontalposition>" + xmlescape(profileParam.horizontal) + @"</horizontalposition>" +
                            @"<verticalposition>" + xmlescape(profileParam.vertical) + @"</verticalposition>" +
                            @"<textslide>" + xmlescape(profileParam.SlideToggle) + @"</textslide></watermark></conversion></setting>";

                    }
                    //Video
                    else if (str_assetprocessorid == "001YV85UMR3CQQAR")
                    {
                        // Same template as the image branch, with flv output, no resolution
                        // attribute, and a fixed advancevideo block before the closing watermark
                        // tag.
                        str_settings = @"<setting><conversion output=""flv"" content=""native"">" +
                            @"<watermark set=""true""><visibleimage>on</visibleimage><imagefile></imagefile>" +
                            @"<imageopacity>40</imageopacity><scalewatermark>" + xmlescape(profileParam.watermarkToggle) + @"</scalewatermark>" +
                            @"<scaleedge>long</scaleedge><scaleup>on</scaleup><horizontalimageposition>left</horizontalimageposition>" +
                            @"<verticalimageposition>top</verticalimageposition><visibletext>on</visibletext><content>" + xmlescape(profileParam.content) + "</content>" +
                            @"<textopacity>" + xmlescape(profileParam.opacity) + @"</textopacity><fontfamily>""Arial""</fontfamily>" +
                            @"<fontweight>bold</fontweight><fontstyle>normal</fontstyle><decoration>none</decoration><fontsize>30</fontsize>" +
                            @"<textcolor>#000000</textcolor><horizontalposition>" + xmlescape(profileParam.horizontal) + @"</horizontalposition>" +
                            @"<verticalposition>" + xmlescape(profileParam.vertical) + @"</verticalposition>" +
                            @"<textslide>" + xmlescape(profileParam.SlideToggle) + @"</textslide>" +
                            @"<advancevideo set=""true""><movavioptions><presetid>533</presetid></movavioptions></advancevideo>" +
                            @"</watermark></conversion></setting>";
                    }
                    //PDF
                    else if (str_assetprocessorid == "001YV85UMR3BJPDF")
                    {
                        str_settings = @"<setting><conversion output=""pdf"" content=""native"">" +
                            @"<watermark set=""true""><visibleimage>on</visibleimage><imagefile></imagefile>" +
                            @"<imageopacity>40</imageopacity><scalewatermark>" + xmlescape(profileParam.watermarkToggle) + @"</scalewatermark>" +
                            @"<scaleedge>long</scaleedge><scaleup>on</scaleup><horizontalimageposition>left</horizontalimageposition>" +
                            @"<verticalimageposition>top</verticalimageposition><visibletext>on</visibletext><content>" + xmlescape(profileParam.content) + "</content>" +
                            @"<textopacity>" + xmlescape(profileParam.opacity) + @"</textopacity><fontfamily>""Arial""</fontfamily>" +
                            @"<fontweight>bold</fontweight><fontstyle>normal</fontstyle><decoration>none</decoration><fontsize>30</fontsize>" +
                            @"<textcolor>#000000</textcolor><horizontalposition>" + xmlescape(profileParam.horizontal) + @"</horizontalposition>" +
                            @"<verticalposition>" + xmlescape(profileParam.vertical) + @"</verticalposition>" +
                            @"<textslide>" + xmlescape(profileParam.SlideToggle) + @"</textslide></watermark></conversion></setting>";
                    }
                    //JPEG
                    else if (str_assetprocessorid == "001YV85UMR3BJPEG")
                    {
                        str_settings = @"<setting><conversion output=""jpg"" content=""native""><watermark set=""true"">" +
                            @"<visibleimage>on</visibleimage><imagefile></imagefile>" +
                            @"<imageopacity>40</imageopacity><scalewatermark>" + xmlescape(profileParam.watermarkToggle) + @"</scalewatermark>" +
                            @"<scaleedge>long</scaleedge><scaleup>on</scaleup><horizontalimageposition>left</horizontalimageposition>" +
                            @"<verticalimageposition>top</verticalimageposition><visibletext>on</visibletext><content>" + xmlescape(profileParam.content) + "</content>" +
                            @"<textopacity>" + xmlescape(profileParam.opacity) + @"</textopacity><fontfamily>""Arial""</fontfamily>" +
                            @"<fontweight>bold</fontweight><fontstyle>normal</fontstyle><decoration>none</decoration><fontsize>30</fontsize>" +
                            @"<textcolor>#000000</textcolor><horizontalposition>" + xmlescape(profileParam.horizontal) + @"</horizontalposition>" +
                            @"<verticalposition>" + xmlescape(profileParam.vertical) + @"</verticalposition>" +
                            @"<textslide>" + xmlescape(profileParam.SlideToggle) + @"</textslide></watermark></conversion></setting>";
                    }
                    //Zip
                    else if (str_assetprocessorid == "001YV85UMR3CQQAO")
                    {
                        // This template uses none of the request fields, so every profile saved
                        // with this processor gets identical settings.
                        str_settings = @"<setting><conversion output=""pdf"" content=""native""><zip set=""true"">" +
                            @"<encoding>dos-latin-1</encoding>" +
                            @"<archivename>Untitled</archivename></zip></conversion></setting>";
                    }
                    else
                    {
                        // An unknown processor id still reaches add or edit, with empty settings.
                        str_settings = "";
                    }
                    
                    profilemaster_obj.db = this.obj_db;
                    profilemaster_obj.loggedinuser = this.obj_loggedinuser;

                    // A non-empty id selects update; an empty or null id selects insert.
                    if (str_profileid != "" && str_profileid != null)
                    {
                        int_return = profilemaster_obj.load(str_profileid);
                        // If no profile is found, no edit runs and str_message stays empty. The
                        // status then follows load's return code, so a load that returns 0 gives
                        // success with an empty message.
                        if (profilemaster_obj.ifexists)
                        {
                            // edit receives no processor id, so an update changes only the name,
                            // settings and enable flag.
                            int_return = profilemaster_obj.edit(str_profilename, str_settings, int_enable);
 
                            if (int_return == 0)
                            {
                                str_message = "PROFILE_UPDATE_SUCCESS";
                            }
                            else
                                str_message = "PROFILE_UPDATE_ERROR";
                        }
                    }
                    else
                    {
                        // add returns the new id through ref; a return of 8001 is mapped below to
                        // PROFILE_ALREADYEXISTS.
                        int_return = profilemaster_obj.add(str_profilename, str_assetprocessorid, str_settings, int_enable, ref str_newprofileid);
                        if (str_newprofileid != "" && str_newprofileid != null)
                        {
                            str_profileid = str_newprofileid;
                        }
                        if (int_return == 0)
                        {
                            str_message = "PROFILE_ADD_SUCCESS";
                        }
                        else if (int_return == 8001)
                        {
                            str_message = "PROFILE_ALREADYEXISTS";
                        }
                        else
                            str_message = "PROFILE_ADD_ERROR";
                    }

                    // Both branches set the same message field; only the status differs, depending
                    // on whether the last profilemaster call returned 0.
                    if (int_return == 0)
                    {
                        _response.errormessage = str_message;
                        _response.requeststatus = status.success;
                    }
                    else
                    {
                        _response.errormessage = str_message;
                        _response.requeststatus = status.error;
                    }

                    // Returning from inside try still runs the finally block, so profilemaster is
                    // disposed on this path too.
                    return _response;
                }
	        }
            catch (Exception ex)
            {
                // Any exception replaces the specific message with a single combined add/update
                // error key.
                errorlogger.logerror(ex, ex.StackTrace);

                _response.errormessage = "PROFILE_ADDUPDATE_ERROR";
                _response.requeststatus = status.error;
                return _response;
	        }
            finally
            {
                // Runs on every path, including a null request, so the profilemaster created at
                // the top is always disposed.
                profilemaster_obj.Dispose();
                profilemaster_obj = null;
            }

            // Reached only when profileParam is null. The response comes back with no message or
            // status set by this method.
            return _response;
        }
        #endregion

        #region DeleteProfile
        /// <summary>
        /// to Delete Profile 
        /// </summary>
        /// <param name="profileParam">profile id</param>
        /// <returns>respond </returns>
        public response<int> DeleteProfile(string profileParam)
        {
            response<int> _response = new response<int>();
            Fendetec.DMS.profilemaster profilemaster_obj = new Fendetec.DMS.profilemaster();

            string str_profilename = string.Empty;
            string str_profileid = string.Empty;
            int int_return = -1;
            try
            {
                // A null or empty id skips everything and falls through to the final return, with
                // the response left as constructed.
                if (!string.IsNullOrEmpty(profileParam))
                {
                    str_profileid = profileParam;

                    profilemaster_obj.db = this.obj_db;
                    profilemaster_obj.loggedinuser = this.obj_loggedinuser;

                    if (str_profileid != "" && str_profileid != null)
                    {
                        int_return = profilemaster_obj.load(str_profileid);
                        // When the profile is not found, no delete runs and int_return keeps
                        // load's result. A load returning 0 would therefore be reported as
                        // success.
                        if (profilemaster_obj.ifexists)
                        {
                            int_return = profilemaster_obj.delete();                            
                        }                        
                    }

                    // No message is set here on either outcome; only the catch block fills
                    // errormessage.
                    if (int_return == 0)
                    {
                        _response.requeststatus = status.success;
                    }
                    else
                    {
                        _response.requeststatus = status.error;
                    }

                    return _response;
                }

            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, ex.StackTrace);

                _response.errormessage = "PROFILE_DELETE_ERROR";
                _response.requeststatus = status.error;
                return _response;
            }
            finally
            {
                profilemaster_obj.Dispose();
                profilemaster_obj = null;
            }

            return _response;
        }
        #endregion

        /// <summary>
        /// Escapes a value for use as XML text (empty for null).
        /// </summary>
        private static string xmlescape(object obj_value)
        {
            // Replaces & first so that the entities added afterwards are not escaped again. For
            // example, "A&B<C" becomes "A&amp;B&lt;C". Quotes are left as they are.
            return obj_value == null ? "" : obj_value.ToString().Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
        }

        // Code to clear the memory (by implementing the Idisposable interface)
       
        /// <summary>
        /// This function disposes the objects used in this class.
        /// </summary>
        protected virtual void Dispose(bool disposedStatus)
        {
            // The flag is set only on an explicit Dispose; a call from the finalizer (false)
            // leaves the flag unset.
            if (!this.IsDisposed)
            {
                if (disposedStatus)
                {
                    this.IsDisposed = true;
                }
            }
        }

        /// <summary>
        /// This function releases the memory used for the current object.
        /// </summary>
        public virtual void Dispose()
        {
            this.Dispose(true);
            // Stops the finalizer from running after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        ~ProfileJson()
        {
            // Passes false, which in Dispose(bool) changes nothing.
            this.Dispose(false);
        }
    }
}
