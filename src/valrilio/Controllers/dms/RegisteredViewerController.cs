/*
 * Serves POST endpoints for the registered viewer: listing extensions, listing the extensions
 * mapped to a profile, adding an extension, and working out what a viewer should open for a file.
 * Each action checks the session and company ids, resolves them through checksession into a
 * database handle and a user, and assigns both to a worker object before calling it. GetViewerUrl
 * holds most of the logic. It asks Clientrendition for a viewer URL, loads the file version, and
 * then picks between a modified PDF folder and native content. For non-PDF files it may clear the
 * URL and flag the file as not generated.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;

namespace valrilio.Controllers.dms
{
    /// <summary>
    /// Keeps no fields. Every action creates and releases its own session, database and user
    /// objects.
    /// </summary>
    public class RegisteredViewerController : ApiController
    {

        #region GetExtensionlists
        /// <summary>
        /// Returns all extensions from RegisteredviewerJson.Getextensionslist. A zero return code
        /// means success, and the list is attached whatever the code.
        /// </summary>
        [System.Web.Http.ActionName("GetExtensionlists")]
        [System.Web.Http.HttpPost]
        public Fendetec.Artwork.response<Fendetec.Version5.DMS.Registeredviewer.extensionDetails> GetExtensionlists([FromBody]Fendetec.Version5.Session.request<string> extensionRequest)
        {
            Fendetec.Artwork.response<Fendetec.Version5.DMS.Registeredviewer.extensionDetails> response = new Fendetec.Artwork.response<Fendetec.Version5.DMS.Registeredviewer.extensionDetails>();

            Fendetec.Version5.Session.checksession checksession = new Fendetec.Version5.Session.checksession();
            Fendetec.Util.karomidb db = new Fendetec.Util.karomidb();
            Fendetec.Security.user loggedinuser = new Fendetec.Security.user();
            Fendetec.Version5.DMS.Registeredviewer.extensionDetails list = new Fendetec.Version5.DMS.Registeredviewer.extensionDetails();
            try
            {
                // A missing id sets only errormessage here. GetProfileExtensions, AddExtension and
                // GetViewerUrl also set AUTHENTICATIONFAILED for the same case.
                if (extensionRequest.sessionid == null || extensionRequest.sessionid == "" || extensionRequest.companyid == null || extensionRequest.companyid == "")
                {
                    response.errormessage = "session Empty";
                    return response;
                }
                checksession.getsessionbyid(extensionRequest.sessionid, extensionRequest.companyid, out db, out loggedinuser);
                if (db == null)
                {
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    response.requeststatus = Fendetec.Artwork.status.AUTHENTICATIONFAILED;
                    return response;
                }

                if (loggedinuser == null)
                {
                    response.errormessage = "DMS.SESSIONUSER_INVALID";
                    response.requeststatus = Fendetec.Artwork.status.AUTHENTICATIONFAILED;
                    return response;
                }

                // The worker reads db and loggedinuser from its fields, so both are assigned
                // before Getextensionslist is called.
                Fendetec.Version5.DMS.Registeredviewer.RegisteredviewerJson RegViewerJson = new Fendetec.Version5.DMS.Registeredviewer.RegisteredviewerJson();
                RegViewerJson.db = db;
                RegViewerJson.loggedinuser = loggedinuser;

                int ret = RegViewerJson.Getextensionslist(out list);
                if (ret != 0)
                {
                    response.errormessage = "Error while getting AssetProcessorlist";
                    response.requeststatus = Fendetec.Artwork.status.FAILED;
                }
                else
                {
                    response.requeststatus = Fendetec.Artwork.status.SUCCESS;
                }
                // The list is attached even when ret is nonzero, alongside the FAILED status.
                response.data = list;
            }
            catch (Exception ex)
            {
                Fendetec.Util.errorlogger.logerror(ex);
                response.requeststatus = Fendetec.Artwork.status.FAILED;
                return response;
            }
            finally
            {
                // Runs on every exit, including the early authentication returns, so the session
                // checker, database handle and user are released each time.
                checksession.Dispose();
                checksession = null;
                if (db != null) db.close();
                db = null;
                if (loggedinuser != null) loggedinuser.Dispose();
                loggedinuser = null;
                list = null;
            }
            return response;
        }
        #endregion GetExtensionlists

        #region GetProfileExtensions
        /// <summary>
        /// To Fetch the List of Profile mapped Extensions
        /// </summary>
        /// <param name="extMessage"></param>
        /// <returns></returns>

        [System.Web.Http.ActionName("GetProfileExtensions")]
        [System.Web.Http.HttpPost]
        public Fendetec.Artwork.response<Fendetec.Version5.DMS.Registeredviewer.extensionDetails> GetProfileExtensions([FromBody]Fendetec.Version5.Session.request<string> extMessage)
        {
            // As in the other endpoints, the session objects are released in the finally block.
            Fendetec.Artwork.response<Fendetec.Version5.DMS.Registeredviewer.extensionDetails> response = new Fendetec.Artwork.response<Fendetec.Version5.DMS.Registeredviewer.extensionDetails>();

            // The database handle and user created below are replaced by the out arguments of
            // getsessionbyid once the ids pass validation.
            Fendetec.Version5.Session.checksession checksession = new Fendetec.Version5.Session.checksession();
            Fendetec.Version5.DMS.Registeredviewer.extensionDetails list = new Fendetec.Version5.DMS.Registeredviewer.extensionDetails();
            Fendetec.Version5.DMS.Registeredviewer.RegisteredviewerJson process = new Fendetec.Version5.DMS.Registeredviewer.RegisteredviewerJson();
            Fendetec.Util.karomidb db = new Fendetec.Util.karomidb();
            Fendetec.Security.user loggedinuser = new Fendetec.Security.user();

            string systemProfile = string.Empty;

            try
            {
                // Missing ids are reported with the same status and message as a null database
                // handle below, so the caller cannot tell the two apart.
                if (extMessage.sessionid == null || extMessage.sessionid == "" || extMessage.companyid == null || extMessage.companyid == "")
                {
                    response.requeststatus = Fendetec.Artwork.status.AUTHENTICATIONFAILED;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                checksession.getsessionbyid(extMessage.sessionid, extMessage.companyid, out db, out loggedinuser);
                if (db == null)
                {
                    response.requeststatus = Fendetec.Artwork.status.AUTHENTICATIONFAILED;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }

                if (loggedinuser == null)
                {
                    response.requeststatus = Fendetec.Artwork.status.AUTHENTICATIONFAILED;
                    response.errormessage = "DMS.SESSIONUSER_INVALID";
                    return response;
                }

                // The request's data string is used unchanged as the profile whose mapped
                // extensions are fetched.
                systemProfile = extMessage.data;

                process.db = db;
                process.loggedinuser = loggedinuser;
                // The return value of Getprofileextensionlist is not read. Success is decided only
                // by whether the out list comes back non-null.
                process.Getprofileextensionlist(systemProfile, out list);

                // When the list is null, the response goes back with no data and requeststatus as
                // constructed.
                if (list != null)
                {
                    response.data = list;
                    response.requeststatus = Fendetec.Artwork.status.SUCCESS;
                }

            }
            catch (Exception ex)
            {
                // The exception is only logged. Status and message are left as they were when it
                // was thrown.
                Fendetec.Util.errorlogger.logerror(ex);
            }
            finally
            {
                checksession.Dispose();
                checksession = null;
                // The database handle is closed rather than disposed, matching GetExtensionlists
                // and GetViewerUrl.
                if (db != null) db.close();
                db = null;
                if (loggedinuser != null) loggedinuser.Dispose();
                loggedinuser = null;
            }
            return response;
        }


        #endregion

        #region AddExtension
        /// <summary>
        /// Deserializes the posted jsonobject into a RegviewerExtensions and passes it to
        /// AddRegviewerExtension. The return value of that call is not read. On success the
        /// response goes back without data and with requeststatus as constructed. Only the catch
        /// block sets FAILED and a message.
        /// </summary>
        [System.Web.Http.ActionName("AddExtension")]
        [System.Web.Http.HttpPost]
        public Fendetec.Artwork.response<Fendetec.Version5.DMS.Registeredviewer.RegviewerExtensions> AddExtension([FromBody]Fendetec.Version5.Session.request<Fendetec.Version5.Object.jsonobject> extensionMessage)
        {
            Fendetec.Artwork.response<Fendetec.Version5.DMS.Registeredviewer.RegviewerExtensions> response = new Fendetec.Artwork.response<Fendetec.Version5.DMS.Registeredviewer.RegviewerExtensions>();

            Fendetec.Version5.Session.checksession checksession = new Fendetec.Version5.Session.checksession();
            Fendetec.Version5.DMS.Registeredviewer.RegviewerExtensions extensionDetail = new Fendetec.Version5.DMS.Registeredviewer.RegviewerExtensions();
            Fendetec.Version5.DMS.Registeredviewer.RegisteredviewerJson extensionProcess = new Fendetec.Version5.DMS.Registeredviewer.RegisteredviewerJson();
            Fendetec.Util.karomidb db = new Fendetec.Util.karomidb();
            Fendetec.Security.user loggedinuser = new Fendetec.Security.user();
            Fendetec.Version5.Object.ObjectJsonConversion objJsonConversion = new Fendetec.Version5.Object.ObjectJsonConversion();

            try
            {
                if (extensionMessage.sessionid == null || extensionMessage.sessionid == "" || extensionMessage.companyid == null || extensionMessage.companyid == "")
                {
                    response.requeststatus = Fendetec.Artwork.status.AUTHENTICATIONFAILED;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                checksession.getsessionbyid(extensionMessage.sessionid, extensionMessage.companyid, out db, out loggedinuser);
                if (db == null)
                {
                    response.requeststatus = Fendetec.Artwork.status.AUTHENTICATIONFAILED;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }

                if (loggedinuser == null)
                {
                    response.requeststatus = Fendetec.Artwork.status.AUTHENTICATIONFAILED;
                    response.errormessage = "DMS.SESSIONUSER_INVALID";
                    return response;
                }

                extensionProcess.db = db;
                extensionProcess.loggedinuser = loggedinuser;
                // Happens after db and user are assigned to the worker. A malformed payload that
                // makes JsontoObject throw lands in the catch below.
                objJsonConversion.JsontoObject(extensionMessage.data, out extensionDetail);
                extensionProcess.AddRegviewerExtension(extensionDetail);

                return response;
            }
            catch (Exception ex)
            {
                // Unlike the other actions, this passes the stack trace to the logger and returns
                // the exception's message text to the caller.
                Fendetec.Util.errorlogger.logerror(ex, ex.StackTrace);
                response.requeststatus = Fendetec.Artwork.status.FAILED;
                response.errormessage = ex.Message;
                return response;
            }
            finally
            {
                // This block disposes the database handle and the user. The session checker is
                // only set to null.
                checksession = null;
                extensionProcess = null;
                if (db != null) db.Dispose();
                if (loggedinuser != null) loggedinuser.Dispose();
            }
        }
        #endregion

        #region GetViewerUrl
        /// <summary>
        /// Works out what the registered viewer should open for the file named in data: a viewer
        /// URL, whether to show native content, which system folder to use, and whether the file is
        /// flagged as not generated. The result is built even when the lookup reports an error.
        /// </summary>
        [System.Web.Http.ActionName("GetViewerUrl")]
        [System.Web.Http.HttpPost]
        public Fendetec.Artwork.response<Fendetec.Version5.DMS.Registeredviewer.viewerdetails> GetViewerUrl([FromBody]Fendetec.Version5.Session.request<string> viewerUrlDetails)
        {
            Fendetec.Artwork.response<Fendetec.Version5.DMS.Registeredviewer.viewerdetails> response = new Fendetec.Artwork.response<Fendetec.Version5.DMS.Registeredviewer.viewerdetails>();

            Fendetec.Version5.Session.checksession checksession = new Fendetec.Version5.Session.checksession();
            Fendetec.Util.karomidb db = new Fendetec.Util.karomidb();
            Fendetec.Security.user loggedinuser = new Fendetec.Security.user();
            // Starts at -1 so that a request with empty data, which skips every lookup, ends as
            // FAILED. Its viewer details then hold isNative true, with an empty URL, folder and
            // file name.
            int ret = -1;
            string viewerurl = string.Empty;
            // Native content is the default. Only the modified-PDF branch leaves it false.
            bool isNative = true;
            string sysFolderName = string.Empty;
            string systemfilename = string.Empty;
            // Set to true only in the two branches that also consider clearing the viewer URL.
            bool isFileNotGenerated = false; //task:25367
            try
            {
                if (viewerUrlDetails.sessionid == null || viewerUrlDetails.sessionid == "" || viewerUrlDetails.companyid == null || viewerUrlDetails.companyid == "")
                {
                    response.requeststatus = Fendetec.Artwork.status.AUTHENTICATIONFAILED;
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    return response;
                }
                checksession.getsessionbyid(viewerUrlDetails.sessionid, viewerUrlDetails.companyid, out db, out loggedinuser);
                if (db == null)
                {
                    response.errormessage = "DMS.SESSIONDB_INVALID";
                    response.requeststatus = Fendetec.Artwork.status.AUTHENTICATIONFAILED;
                    return response;
                }

                if (loggedinuser == null)
                {
                    response.errormessage = "DMS.SESSIONUSER_INVALID";
                    response.requeststatus = Fendetec.Artwork.status.AUTHENTICATIONFAILED;
                    return response;
                }

                // Every lookup depends on this file identifier. Without it, the response carries
                // only the default viewer details.
                if (viewerUrlDetails.data != string.Empty && viewerUrlDetails.data != null)
                {
                    var fileDetails = viewerUrlDetails.data;
                    systemfilename = viewerUrlDetails.data;
                    Fendetec.DMS.Clientrendition crendition = new Fendetec.DMS.Clientrendition();
                    crendition.db = db;
                    crendition.loggedinuser = loggedinuser;
                    // Fills viewerurl by reference, and its return code becomes the provisional
                    // result.
                    ret = crendition.getviewerurl(fileDetails, "2010", ref viewerurl);

                    Fendetec.DMS.SqlStorage.sqlfileversion sqlfileversion = new Fendetec.DMS.SqlStorage.sqlfileversion();
                    sqlfileversion.db = db;
                    sqlfileversion.loggedinuser = loggedinuser;
                    // Loads the file version with the same identifier. Its id and versiontitle
                    // drive the folder lookup and the extension checks below.
                    sqlfileversion.load(fileDetails);

                    //Task-23379-For storing the editted pdf for registered viewer.
                    //Enable the isDataModified flag to avoid caching
                    bool isModified = crendition.ismodifiedpdfcontent(ref sqlfileversion);
                    // Modified PDF content takes precedence. The viewer is pointed at the "_pdf"
                    // folder, and getcontentfolder is not consulted.
                    if (isModified)
                    {
                        isNative = false;
                        sysFolderName = "_pdf";
                    }
                    else
                    {
                        // Overwrites ret, so on this path the final status follows
                        // getcontentfolder rather than getviewerurl. The call may change isNative
                        // and sysFolderName through its ref arguments.
                        ret = crendition.getcontentfolder(sqlfileversion.id, "2010", (int)Fendetec.Artwork.clientframe.PREVIEW, ref isNative, ref sysFolderName);

                        // A non-native result with a folder name is turned back into native
                        // content. The folder is cleared and the file is flagged as not generated.
                        if (!isNative && sysFolderName != string.Empty && sysFolderName != null)
                        {
                            //Except ADP file - By default pdf viewer need to show native content 
                            //and isNative is equal to true
                            if (!isModified)
                            {
                                isNative = true;
                                sysFolderName = string.Empty;
                                isFileNotGenerated = true;
                                //task-25367 - To handle file generation
                                if (Fendetec.Util.glbfunctions.getFileExtension(sqlfileversion.versiontitle).ToUpper() != "PDF")
                                {
                                    // For example, a version title whose extension uppercases to
                                    // PDF keeps its URL. A Word document here gets an empty URL
                                    // and only the fileNotGenerated flag.
                                    viewerurl = string.Empty;
                                }
                            }

                        }
                        // '.PDF' files should not be cached by the registered viewer.
                        else if (isNative && viewerurl != string.Empty && viewerurl != null && Fendetec.Util.glbfunctions.getFileExtension(sqlfileversion.versiontitle).ToUpper() != "PDF")
                        {
                            // A native result with a URL keeps it only for PDF version titles. Any
                            // other extension loses the URL and is flagged as not generated.
                            viewerurl = string.Empty;
                            isFileNotGenerated = true;
                        }
                    }

                    // The rendition helper is released inside the branch that created it. The
                    // database handle and user wait for the finally block.
                    crendition.Dispose();
                    crendition = null;
                }

                // A failed lookup is reported as FAILED. The viewer details are still built from
                // whatever values were reached.
                if (ret != 0)
                {
                    // A nonzero ret still falls through to build the viewer details, so the caller
                    // receives FAILED together with whatever values were reached.
                    response.errormessage = "Error while getting getviewerurl";
                    response.requeststatus = Fendetec.Artwork.status.FAILED;
                }
                Fendetec.Version5.DMS.Registeredviewer.viewerdetails viewerDetail = new Fendetec.Version5.DMS.Registeredviewer.viewerdetails();
                viewerDetail.isnativecontent = isNative;
                viewerDetail.sysfoldername = sysFolderName;
                viewerDetail.viewerurl = viewerurl;
                viewerDetail.fileNotGenerated = isFileNotGenerated;
                viewerDetail.systemfilename = systemfilename;
                // SUCCESS is set only when ret is zero. Otherwise the FAILED status set above
                // stays in place.
                if (ret == 0)
                    response.requeststatus = Fendetec.Artwork.status.SUCCESS;
                response.data = viewerDetail;
            }
            catch (Exception ex)
            {
                // Only the log receives the exception. The returned response has FAILED and no
                // viewer details.
                Fendetec.Util.errorlogger.logerror(ex);
                response.requeststatus = Fendetec.Artwork.status.FAILED;
                return response;
            }
            finally
            {
                // Runs after both the early returns and the normal return, releasing the session
                // checker, closing the database handle and disposing the user.
                checksession.Dispose();
                checksession = null;
                if (db != null) db.close();
                db = null;
                if (loggedinuser != null) loggedinuser.Dispose();
                loggedinuser = null;
            }
            return response;
        }
        #endregion GetViewerUrl
    }
}
