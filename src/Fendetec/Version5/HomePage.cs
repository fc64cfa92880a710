/*
 * Provisions and lists tenants for a multi-tenant portal through string-built SQL and helper
 * objects, all driven by a database connection (db) and an acting user (loggedinuser) that the
 * caller must set first. AddTenant checks the submitted fields, rejects duplicate company names
 * and mail ids, and then hands off to AddNewTenant. AddNewTenant creates the tenant and its admin,
 * opens a tenant-scoped connection, and then runs a fixed chain of steps on it: user,
 * request-number seed, application share, tree share, view rights, tab rights, folder and
 * settings. Each step reports 0 for success, and the first nonzero status ends the chain.
 * LoadDeveloperModules separately gathers applications, tenants and collection attributes into one
 * response.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Security;
using System.Data;
using System.Text;
using Fendetec.Util;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;

namespace Fendetec.Version5
{
    namespace HomePage
    {
        /// <summary>
        /// Each public entry point reads obj_db and obj_user directly, so both properties must be
        /// assigned before any call; most private helpers also receive a separate tenant-scoped
        /// connection by ref and run their work on it.
        /// </summary>
        public class HomePage
        {
            /// <summary>
            /// Connection shared by every method of the instance; it is the source of datadb,
            /// sessiondb, nolock, rowlock, tenantid and serverconfig used to build queries and read
            /// configuration.
            /// </summary>
            Fendetec.Util.karomidb obj_db;
            /// <summary>
            /// Acting user: read by displayerror for its culture, by add for its user_kid, and
            /// passed as the logged-in user to share and security objects.
            /// </summary>
            Fendetec.Security.user obj_user;
            bool IsDisposed;

            /// <summary>
            /// Leaves both fields null; a method called before db is set fails on its first obj_db
            /// access and takes its catch path.
            /// </summary>
            public HomePage()
            {

            }

            /// <summary>
            /// Plain accessor; the value assigned here is also handed to the service objects in
            /// LoadDeveloperModules.
            /// </summary>
            public Fendetec.Util.karomidb db
            {
                get { return obj_db; }

                set { this.obj_db = value; }
            }

            /// <summary>
            /// Plain accessor for obj_user; it is propagated to other services and used as the
            /// acting user for shares and security.
            /// </summary>
            public Fendetec.Security.user loggedinuser
            {
                get { return obj_user; }

                set { this.obj_user = value; }
            }
            /// <summary>
            /// Returns one TenantDetail per row of tenant_master, or null when the query yields no
            /// rows; on an exception it returns whatever rows were added before the failure.
            /// </summary>
            public List<Collection.TenantDetail> GetTenants()
            {

                List<Collection.TenantDetail> Tenant = new List<Collection.TenantDetail>();
                Collection.TenantDetail objTenant = null;
                DataSet objdataset = null;
                string strQuery = string.Empty;

                try
                {

                    // The table name is prefixed with the connection's datadb value and followed
                    // by its nolock hint, so the final SQL text depends on how obj_db is
                    // configured.
                    strQuery = "select tenant_id,tenant_name,tenant_isactivated,tenant_type";
                     strQuery+=" from " + this.obj_db.datadb + " tenant_master " + this.obj_db.nolock + " ";
                     obj_db.GetDataSet(strQuery, out objdataset);

                    // Guards against a null DataSet before Tables[0] is touched; an empty table
                    // skips the loop, leaving objTenant null.
                    if (objdataset != null && objdataset.Tables[0].Rows.Count > 0)
                    {
                        foreach(DataRow attr in objdataset.Tables[0].Rows)
                        {
                            objTenant = new Collection.TenantDetail();
                            objTenant.tenantId = Convert.ToString(attr["tenant_id"]);
                            objTenant.tenantName = Convert.ToString(attr["tenant_name"]);
                            objTenant.activeStatus = Convert.ToInt32(attr["tenant_isactivated"]);
                            objTenant.tenantType = Convert.ToInt32(attr["tenant_type"]);
                            Tenant.Add(objTenant);
                        }
                    }

                    // objTenant is non-null only if at least one row was read, so an empty result
                    // returns null rather than an empty list; callers must handle null.
                    if (objTenant != null && Tenant.Count >0 )
                    {
                        return Tenant;
                    }
                    else
                    {
                        Tenant = null;
                        return null;

                    }

                }
                catch (Exception ex)
                {
                    // The return value is captured before the finally block runs, so nulling
                    // Tenant there does not affect the list returned here.
                    errorlogger.logerror(ex, ex.StackTrace);
                    return Tenant;
                }
                finally
                {
                    // Clears locals and disposes the DataSet on every path, including the early
                    // returns above.
                    objTenant = null;
                    Tenant = null;
                    if (objdataset != null)
                    {
                        objdataset.Dispose();
                    }
                    objdataset = null;
                }
            }

            /// <summary>
            /// Builds a DevData with applications, tenants and collection attributes; on any
            /// exception data is null and the status is error, otherwise the status is success.
            /// </summary>
            public Fendetec.Artwork.response<DevData> LoadDeveloperModules()
            {
                Fendetec.Artwork.response<DevData> Response = new Fendetec.Artwork.response<DevData>();
                DevData Requestdata = new DevData();
                Fendetec.Version5.Application.applicationsetting ObjappService = new Application.applicationsetting();
                Collection.Collection ObjCollectionService = new Fendetec.Version5.Collection.Collection();
                Requestdata.tenantList = new List<Collection.TenantDetail>();
                Requestdata.collectionAttributeList = new List<Collection.CollectionAttribute>();
                Requestdata.applicationList = new List<Security.applicationUsers>();
                try
                {
                    // Both service objects get this instance's connection and user before use,
                    // because their getters depend on them.
                    ObjappService.db = this.db;
                    ObjappService.loggedinuser = this.loggedinuser;
                    ObjCollectionService.db = this.db;
                    ObjCollectionService.loggedinuser = this.loggedinuser;


                    Requestdata.applicationList = ObjappService.GetAllApplications();
                    // GetTenants returns null on an empty result, so tenantList can be null even
                    // on a success response, despite the empty list assigned earlier.
                    Requestdata.tenantList = GetTenants();
                    Requestdata.collectionAttributeList = ObjCollectionService.GetcollectionAttributes();
                    Response.data = Requestdata;
                    Response.requeststatus = Fendetec.Artwork.status.success;
                    return Response;
                }
                catch (Exception ex)
                {
                    errorlogger.logerror(ex, ex.Message);
                    Response.data = null;
                    Response.requeststatus = Artwork.status.error;
                    return Response;
                }
                finally
                {

                    // Disposes both services on every path; setting Response to null here does not
                    // change the object already returned.
                    ObjappService.Dispose();
                    ObjappService = null;
                    ObjCollectionService.Dispose();
                    ObjCollectionService = null;
                    Requestdata = null;
                    Response = null;
                }
            }

            /// <summary>
            /// Entry point for sign-up: each required field is checked in turn, the first empty one
            /// ends the call with an error response, then format checks and duplicate checks run
            /// before AddNewTenant.
            /// </summary>
            public Fendetec.Artwork.response<TenantInfo> AddTenant(TenantInfo tenantDetails)
            {
                Fendetec.Artwork.response<TenantInfo> objResponse = new Artwork.response<TenantInfo>();
                string strTenantName = string.Empty;
                string strloginID = string.Empty;
                string strEmailID = string.Empty;
                string strcontactNumber = string.Empty;
                string strcompanyName = string.Empty;
                string strmessage = string.Empty;
                string strQuery = string.Empty;
                string strCode = string.Empty;
                string strConac_kid = string.Empty;
                string strUserName = string.Empty;
                int intcfrStatus = 0;
                int intpharmaStatus = 0;
                try
                {
                    // A null tenantDetails throws here and lands in the catch, which returns the
                    // exception message as the error.
                    strTenantName = tenantDetails.tenantName;
                    strloginID = tenantDetails.loginId;
                    strUserName = tenantDetails.userName;
                    strEmailID = tenantDetails.emailId;
                    strcompanyName = tenantDetails.companyName;
                    intcfrStatus = tenantDetails.cfFlag;
                    intpharmaStatus = tenantDetails.pharmaFlag;
                    strcontactNumber = tenantDetails.contactNumber;

                    // These checks accept whitespace-only values; CheckTenantData later rejects
                    // them with IsNullOrWhiteSpace.
                    if (string.IsNullOrEmpty(strTenantName))
                    {
                        objResponse.errormessage = "Tenant name cannot be Empty";
                        Util.errorlogger.logmessage("Tenant Name is Null or Empty in AddTenant");
                        objResponse.requeststatus = Artwork.status.error;
                        return objResponse;
                    }
                    if (string.IsNullOrEmpty(strloginID))
                    {
                        objResponse.errormessage = "LoginId cannot be empty";
                        Util.errorlogger.logmessage("LoginId cannot be empty");
                        objResponse.requeststatus = Artwork.status.error;
                        return objResponse;
                    }
                    if (string.IsNullOrEmpty(strEmailID))
                    {
                        objResponse.errormessage = "EmailId cannot be empty";
                        Util.errorlogger.logmessage("EmailId cannot be empty");
                        objResponse.requeststatus = Artwork.status.error;
                        return objResponse;
                    }
                    if (string.IsNullOrEmpty(strcontactNumber))
                    {
                        objResponse.errormessage = "Contact number cannot be empty";
                        Util.errorlogger.logmessage("Contact number cannot be empty");
                        objResponse.requeststatus = Artwork.status.error;
                        return objResponse;
                    }
                    if (string.IsNullOrEmpty(strcompanyName))
                    {
                        objResponse.errormessage = "Tenant name cannot be Empty";
                        Util.errorlogger.logmessage("Tenant name cannot be Empty");
                        objResponse.requeststatus = Artwork.status.error;
                        return objResponse;
                    }
                    if (string.IsNullOrEmpty(strUserName))
                    {
                        objResponse.errormessage = "User name cannot be empty";
                        Util.errorlogger.logmessage("User name cannot be empty");
                        objResponse.requeststatus = Artwork.status.error;
                        return objResponse;
                    }
                    // On failure CheckTenantData puts the reason into strmessage, and that reason
                    // becomes the response error in the else branch.
                    if (CheckTenantData(strTenantName, strloginID, strUserName, strEmailID, strcompanyName, intcfrStatus, intpharmaStatus, strcontactNumber, out strmessage))
                    {
                        // Counts existing rows with the same box name or mail id; both strings are
                        // built from input that CheckTenantData has already checked for
                        // apostrophes.
                        string strCheckCompanyDuplicate = "select count(box_name) from  kb_box with(nolock) where  box_name='" +
                            strcompanyName + "'";
                        string strCheckEmailDuplicate = "select count(user_mailid) from  portal_user with(nolock) where user_mailid='" +
                            strEmailID + "'";
                        this.obj_db.GetSingleValue(strCheckCompanyDuplicate, 0, ref strCode);
                        this.obj_db.GetSingleValue(strCheckEmailDuplicate, 0, ref strConac_kid);
                        // Convert.ToInt32 turns the count text into a number; a value of "0"
                        // passes, and any other count, such as "2", rejects the request. A
                        // non-numeric or empty value throws and is reported through the catch.
                        if (Convert.ToInt32(strCode) != 0)
                        {
                            objResponse.errormessage = "Company name already exist";
                            Util.errorlogger.logmessage("Company name already exist");
                            objResponse.requeststatus = Artwork.status.error;
                            return objResponse;
                        }
                        if (Convert.ToInt32(strConac_kid) != 0)
                        {
                            objResponse.errormessage = "Mail id already exist";
                            Util.errorlogger.logmessage("Mail id already exist");
                            objResponse.requeststatus = Artwork.status.error;
                            return objResponse;
                        }

                        // The fixed "1033" is passed as the language id, and the cf and pharma
                        // flags are forwarded unchanged.
                        objResponse = AddNewTenant(strEmailID, strcompanyName, strloginID, strUserName, strcontactNumber, "1033", intcfrStatus, intpharmaStatus);
                    }
                    else
                    {
                        // Carries the specific validation message, such as "Invalid Email Id",
                        // back to the caller.
                        objResponse.errormessage = strmessage;
                        objResponse.requeststatus = Artwork.status.error;
                    }

                    return objResponse;
                }
                catch (Exception ex)
                {
                    // Any exception becomes an error response whose message is the exception text,
                    // so nothing propagates to the caller.
                    Util.errorlogger.logerror(ex, ex.StackTrace);
                    objResponse.errormessage = ex.Message;
                    objResponse.requeststatus = Artwork.status.error;
                    return objResponse;
                }
            }

            /// <summary>
            /// Runs tenant provisioning in a strict order, each step needing the one before it. The
            /// steps are: tenant and admin, tenant connection, user, request number, application
            /// share, tree share, view and tab rights, folder, group and security, and settings.
            /// Any nonzero step status returns an error response.
            /// </summary>
            public Fendetec.Artwork.response<TenantInfo> AddNewTenant(string emailId, string companyName, string loginId, string userName, string contactNo, string languageid,
                int cfrFlag, int pharmaStatus)
            {

                Fendetec.Artwork.response<TenantInfo> objresponse = new Artwork.response<TenantInfo>();
                StringBuilder sb = null;
                int i_status = -1;
                string str_Pwd = string.Empty;
                string str_id = string.Empty;
                string str_tenantid = string.Empty;
                string str_tenant_password = string.Empty;
                string str_tenant_timezone = string.Empty;
                string str_folder_name = string.Empty;
                string str_userKid = string.Empty;
                string str_box_id = string.Empty;


                try
                {
                    // A second connection for the same company id and install directory; once
                    // loaded with the new tenant it carries the tenant-specific work and the
                    // commit or rollback.
                    Fendetec.Util.karomidb obj_tenantdb = new Fendetec.Util.karomidb(obj_db.companyid, getinstalleddir());
                    // These checks repeat those in AddTenant because AddNewTenant is public and
                    // can be called directly.
                    if (string.IsNullOrEmpty(emailId))
                    {
                        objresponse.errormessage = "Tenant Email ID is Null or Empty";
                        Util.errorlogger.logmessage("Tenant Name is Null or Empty in AddTenant");
                        objresponse.requeststatus = Artwork.status.error;
                        return objresponse;
                    }

                    if (string.IsNullOrEmpty(companyName))
                    {
                        objresponse.errormessage = "Company name is Null or Empty";
                        Util.errorlogger.logmessage("Tenant Name is Null or Empty in AddTenant");
                        objresponse.requeststatus = Artwork.status.error;
                        return objresponse;
                    }

                    if (string.IsNullOrEmpty(loginId))
                    {
                        objresponse.errormessage = "Login ID is Null or Empty";
                        Util.errorlogger.logmessage("Tenant Name is Null or Empty in AddTenant");
                        objresponse.requeststatus = Artwork.status.error;
                        return objresponse;
                    }

                    if (string.IsNullOrEmpty(userName))
                    {
                        objresponse.errormessage = "UserName is Null or Empty";
                        Util.errorlogger.logmessage("Tenant Name is Null or Empty in AddTenant");
                        objresponse.requeststatus = Artwork.status.error;
                        return objresponse;
                    }

                    if (string.IsNullOrEmpty(contactNo))
                    {
                        objresponse.errormessage = "Contact Number is Null or Empty";
                        Util.errorlogger.logmessage("Tenant Name is Null or Empty in AddTenant");
                        objresponse.requeststatus = Artwork.status.error;
                        return objresponse;
                    }

                    if (string.IsNullOrEmpty(languageid))
                    {
                        objresponse.errormessage = "Language Id is Null or Empty";
                        Util.errorlogger.logmessage("Tenant Name is Null or Empty in AddTenant");
                        objresponse.requeststatus = Artwork.status.error;
                        return objresponse;
                    }

                    string str_techadministratoremailid = "";
                    // The URL is built from the virtualfolder setting and the company id, then
                    // prefixed with the current request's host and its port when Port is positive.
                    // HttpContext.Current is null outside a web request, and that case ends in the
                    // catch.
                    string urlForTenant = "/" + this.obj_db.serverconfig.getnodevalue("virtualfolder") + "/login/login.aspx?companyid=" + obj_db.companyid;
                    if (HttpContext.Current.Request.Url.Port > 0)
                    {
                        urlForTenant = HttpContext.Current.Request.Url.Host + ":" + HttpContext.Current.Request.Url.Port + urlForTenant;
                    }
                    else
                    {
                        urlForTenant = HttpContext.Current.Request.Url.Host + urlForTenant;

                    }
                    // The same generated password is used for the tenant admin, for the new user,
                    // and in the welcome message.
                    str_Pwd = new Fendetec.Version5.User.UserJson() { db = obj_db }.GenerateRandomPassword();
                    // addtenant also prefixes the user name and email with "admin_" for the admin
                    // account; its tenant id output feeds every later step.
                    i_status = addtenant(companyName, emailId, userName, str_Pwd, "", contactNo, cfrFlag, pharmaStatus, out str_tenantid, out str_tenant_password);
                    if (i_status != 0)
                    {
                        Fendetec.Util.errorlogger.logmessage("Error when creating user. Error code:-- " + displayerror(i_status) + "int_status--" + i_status);
                        objresponse.errormessage = "Error while creating tenant";
                        objresponse.requeststatus = Artwork.status.error;
                        return objresponse;
                    }
                    // Opens the tenant connection using its own session connection and database
                    // type; the later steps and the rollbacktran and committran calls all run on
                    // this connection.
                    obj_tenantdb.open(obj_tenantdb.sessionconn, obj_tenantdb.dbtype);

                    // Binds the tenant connection to the new tenant so that its tenantid and
                    // database prefixes apply to the queries that follow.
                    obj_tenantdb.loadtenantdetails(str_tenantid);

                    //  create user;

                    i_status = CreateUser(emailId, companyName, loginId, userName, str_Pwd, "", contactNo, languageid, str_techadministratoremailid, str_id, str_tenantid, out str_userKid, ref obj_tenantdb);
                    // When user creation fails, this branch returns without calling rollbacktran.
                    if (i_status != 0)
                    {
                        Fendetec.Util.errorlogger.logmessage("Error when creating user. Error code:-- " + displayerror(i_status) + "int_status--" + i_status);
                        objresponse.errormessage = "Error while creating user";
                        objresponse.requeststatus = Artwork.status.error;
                        return objresponse;
                    }

                    // updating form number to create serial number
                    i_status = form_requestno(str_tenantid, ref obj_tenantdb);
                    // form_requestno seeds the request counter for the tenant; from this step on,
                    // every failure calls rollbacktran on the tenant connection before returning.
                    if (i_status != 0)
                    {
                        Fendetec.Util.errorlogger.logmessage("Error when setting request number. Error code:-- " + displayerror(i_status) + "int_status--" + i_status);
                        objresponse.errormessage = "Error while setting request number";
                        objresponse.requeststatus = Artwork.status.error;
                        // Rollback comes before return so that the rows already written on the
                        // tenant connection are discarded.
                        obj_tenantdb.rollbacktran();
                        return objresponse;
                    }

                    // Shares the configured application version into the tenant's box; the order
                    // matters, because the tree share and rights steps read data tied to that
                    // version.
                    i_status = share_application(str_tenantid, ref obj_tenantdb);
                    if (i_status != 0)
                    {
                        Fendetec.Util.errorlogger.logmessage("Error when sharing application. Error code:-- " + displayerror(i_status) + "int_status--" + i_status);
                        obj_tenantdb.rollbacktran();
                        objresponse.errormessage = "Error while sharing application";
                        objresponse.requeststatus = Artwork.status.error;
                        return objresponse;
                    }

                    // Passes the trimmed-later company name as the box name, and the new user key
                    // from CreateUser as the acting user.
                    i_status = share_tree(str_tenantid, str_userKid, str_box_id, ref obj_tenantdb, companyName);
                    if (i_status != 0)
                    {
                        Fendetec.Util.errorlogger.logmessage("Error when sharing application. Error code:-- " + displayerror(i_status) + "int_status--" + i_status);
                        obj_tenantdb.rollbacktran();
                        objresponse.errormessage = "Error while sharing tree";
                        objresponse.requeststatus = Artwork.status.error;
                        return objresponse;
                    }

                    // View rights and then tab rights are granted to the new user key; both read
                    // applversionid from configuration.
                    i_status = addviewrights(ref obj_tenantdb, ref str_userKid);
                    if (i_status != 0)
                    {
                        Fendetec.Util.errorlogger.logmessage("Error when sharing application. Error code:-- " + displayerror(i_status) + "int_status--" + i_status);
                        obj_tenantdb.rollbacktran();
                        objresponse.errormessage = "Error while setting view rights";
                        objresponse.requeststatus = Artwork.status.error;
                        return objresponse;
                    }

                    i_status = addtabrights(ref obj_tenantdb, ref str_userKid);
                    if (i_status != 0)
                    {
                        Fendetec.Util.errorlogger.logmessage("Error when sharing application. Error code:-- " + displayerror(i_status) + "int_status--" + i_status);
                        obj_tenantdb.rollbacktran();
                        objresponse.errormessage = "Error while setting Tab Rights";
                        objresponse.requeststatus = Artwork.status.error;
                        return objresponse;
                    }

                    // Loads the new user on the tenant connection so that folder and group
                    // creation run as that user.
                    Fendetec.Security.user obj_newuser = null;
                    obj_newuser = new Fendetec.Security.user();
                    obj_newuser.db = obj_tenantdb;
                    obj_newuser.loaduser(str_userKid);

                    // Each earlier nonzero status has already returned, so i_status is 0 here and
                    // the folder block always runs.
                    if (i_status == 0)
                    {
                        sb = new StringBuilder();
                        companyName = companyName.Trim();
                        // createfolder also creates a group named after the company and adds the
                        // new user to it, then applies security to the folder.
                        i_status = createfolder(ref obj_tenantdb, ref obj_newuser, str_box_id, companyName, ref sb);
                        if (i_status != 0)
                        {
                            obj_tenantdb.rollbacktran();
                            Fendetec.Util.errorlogger.logmessage("Error when creating folder. Error code : -- " + displayerror(i_status) + "int_status--" + i_status);
                            objresponse.errormessage = "Error while creating folder";
                            objresponse.requeststatus = Artwork.status.error;
                            return objresponse;
                        }
                        // Inserts a settings row keyed by the new user key, with fixed default
                        // values. It runs on obj_db rather than the tenant connection, and a
                        // nonzero result rolls back the tenant connection.
                        string strquery = "insert into artwork_settings values ('" + str_userKid + "','smtag_brand','smtag_skuname','Blue theme');";
                        i_status = obj_db.Execute(strquery);
                        if (i_status != 0)
                        {
                            obj_tenantdb.rollbacktran();
                            Fendetec.Util.errorlogger.logmessage("Error when creating user settings. Error code : -- " + displayerror(i_status) + "int_status--" + i_status);
                            objresponse.errormessage = "Error while creating user settings";
                            objresponse.requeststatus = Artwork.status.error;
                            return objresponse;
                        }
                    }


                    if (i_status == 0)
                    {
                        // Commits the tenant connection only after every step has returned 0.
                        obj_tenantdb.committran();
                        // tenant created successfully
                        if (obj_db.serverconfig.getnodevalue("website") == "http://demo.signup-portal.example")
                        {
                            // The status is set to success only when the configured website equals
                            // this fixed value; otherwise requeststatus is left as the response
                            // object started, while the message still reports creation.
                            objresponse.requeststatus = Artwork.status.success;
                        }
                        // When Signup Process Resposnse Message need to changed to Tenant created successfully and resposne message redirect to login page
                        objresponse.errormessage = "Tenant created successfully";
                    }
                    else
                    {
                        objresponse.requeststatus = Artwork.status.error;
                        objresponse.errormessage = "Error in creating tenant";
                        obj_tenantdb.rollbacktran();
                        Fendetec.Util.errorlogger.logmessage("Error on signup. Error code :-- " + displayerror(i_status) + "int_status--" + i_status);
                    }

                    // Disposes the loaded user on the normal path; early returns and exceptions
                    // skip this.
                    obj_newuser.Dispose();
                    obj_newuser = null;
                }
                catch (Exception ex)
                {
                    // Exceptions are turned into an error response carrying the exception message,
                    // and the single return below serves both paths.
                    Util.errorlogger.logerror(ex, ex.StackTrace);
                    objresponse.requeststatus = Artwork.status.error;
                    objresponse.errormessage = ex.Message;
                }

                return objresponse;
            }

            /// <summary>
            /// Supplies the install directory that the tenant connection is constructed with.
            /// </summary>
            private static string getinstalleddir()
            {
                return Util.glbfunctions.karomienterprisedirectory();
            }


            /// <summary>
            /// Returns true only if all five values are present and every format check passes. Each
            /// failed check throws with a message, and the catch copies that message to the out
            /// value and returns false, so a caller reads the reason only from the out parameter.
            /// </summary>
            private bool CheckTenantData(string tenantName, string loginId, string userName, string emailId, string companyName, int cfrFlag, int pharmaFlag,
                string contact, out string message)
            {
                message = string.Empty;
                bool value = false;
                try
                {
                    // userName, cfrFlag and pharmaFlag are accepted but not checked here.
                    if (!String.IsNullOrWhiteSpace(tenantName) && !String.IsNullOrWhiteSpace(companyName) && !String.IsNullOrWhiteSpace(loginId) &&
                        !String.IsNullOrWhiteSpace(emailId) && !String.IsNullOrWhiteSpace(contact))
                    {
                        value = true;
                        // The company and tenant pattern allows 1 to 121 letters, digits,
                        // whitespace, dots, at signs, underscores and hyphens. The login pattern
                        // allows 3 to 30 letters, digits or whitespace. The contact pattern allows
                        // 3 to 16 digits, hyphens, parentheses or plus signs.
                        Regex regCompanyTenant = new Regex("^[A-Za-z0-9\\s.@_-]{1,121}$");
                        Regex regEmail = new Regex("^([A-Za-z0-9_\\-\\.])+\\@([A-Za-z0-9_\\-\\.])+\\.([A-Za-z]{2,4})$");
                        Regex regLoginName = new Regex("^[A-Za-z0-9\\s]{3,30}$");
                        Regex regContact = new Regex("^[0-9-()+]{3,16}$");
                        // Matches any apostrophe; each field is tested against it as well as
                        // against its own format pattern.
                        Regex regExpression = new Regex(@"[']");
                        // The company name is checked first, then the tenant name, login, email
                        // and contact, so only the first failure is reported. For example, login
                        // "ab" fails with the login message because it has fewer than 3
                        // characters.
                        if (!regCompanyTenant.IsMatch(companyName) || regExpression.IsMatch(companyName))
                        {
                            throw new System.Exception("Company Name can only contain Alphanumeric characters, hyphen and underscore.");
                        }

                        if (!regCompanyTenant.IsMatch(tenantName) || regExpression.IsMatch(tenantName))
                        {
                            throw new System.Exception("Company Name can only contain Alphanumeric characters, hyphen and underscore.");
                        }

                        if (!regLoginName.IsMatch(loginId) || regExpression.IsMatch(loginId))
                        {
                            throw new System.Exception("Login name should contain minimum 3 to 30 characters. And can only contain alphanumeric, hyphen and underscore.");
                        }

                        if (!regEmail.IsMatch(emailId) || regExpression.IsMatch(emailId))
                        {
                            throw new System.Exception("Invalid Email Id");
                        }

                        if (!regContact.IsMatch(contact) || regExpression.IsMatch(contact))
                        {
                            throw new System.Exception("Contact Number Is Not Valid.");
                        }
                    }
                    else
                    {
                        throw new System.Exception("Mandatory Fields Are Cannot Be Empty.");
                    }
                    // Reached only when all checks passed, so value is true here.
                    return value;
                }
                catch (Exception ex)
                {
                    Util.errorlogger.logerror(ex, ex.StackTrace);
                    // Copies the thrown message to the out parameter, so the caller can show the
                    // exact rule that failed.
                    message = ex.Message;
                    return false;
                }
            }

            /// <summary>
            /// Creates the tenant record, sets its password policy, adds the admin user, renames
            /// that user, and sets its language. Each stage runs only if the one before returned 0;
            /// the last status is returned, and an exception leaves the status as it was when the
            /// exception occurred.
            /// </summary>
            private int addtenant(string str_tenantname, string str_emailid, string str_username, string str_password, string str_roleid, string str_contactno, int int_cfrStatus, int int_pharmaStatus, out string str_tenantid, out string str_adminuser_kid)
            {

                str_tenantid = "";
                str_adminuser_kid = "";
                int i_timezone = 5;
                int i_status = -1;
                string geo_index = "";
                string offset = "";
                try
                {
                    // Builds the server's UTC offset as "hours.minutes". For example, +05:30 gives
                    // "5.30" and UTC gives "0.0". This is matched against geo_time to pick a geo
                    // index for the admin user.
                    offset = System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Hours + "." + System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Minutes;
                    // The offset is placed in the SQL unquoted, so geo_time is compared as a
                    // number; if no row matches, geo_index stays empty.
                    string strSelectQuery = "select top 1 geo_index from " + this.db.datadb + "portal_geo " + this.obj_db.nolock + " where geo_time = " + offset;
                    obj_db.GetSingleValue(strSelectQuery, 0, ref geo_index);

                    str_username = "admin_" + str_username;
                    str_emailid = "admin_" + str_emailid;

                    Fendetec.Portal.tenant obj_tenant = new Portal.tenant();
                    obj_tenant.db = this.obj_db;
                    // The fixed arguments (1, the dbid from glbfunctions, timezone 5, and 50) are
                    // passed as they stand; on success the out value holds the new tenant id.
                    i_status = obj_tenant.add(str_tenantname, 1, Fendetec.Util.glbfunctions.dbid(), str_username, str_password, i_timezone, str_emailid, "", "", "", "", "", "", str_roleid, 50, int_cfrStatus, int_pharmaStatus, out str_tenantid);

                    // The tenant id must be non-empty before tenant details can be loaded onto
                    // obj_db.
                    if (i_status == 0 && str_tenantid != "" && str_tenantid != null)
                    {
                        // once we have the tenant id, the tenant details are loaded explicitly
                        this.obj_db.loadtenantdetails(str_tenantid);

                        // Loads the password policy as eight fixed string values; a nonzero status
                        // is looked up by displayerror, but the text is discarded.
                        i_status = obj_tenant.addpasswordpolicy("30", "3", "6", "1", "1", "1", "3", "3");
                        if (i_status != 0)
                        {
                            displayerror(i_status);
                        }

                        if (i_status == 0)
                        {
                            // The admin is first created with the login "temp"; the update below
                            // replaces the user id columns with the prefixed user name.
                            i_status = obj_tenant.addadmin(str_tenantname, 1, Fendetec.Util.glbfunctions.dbid(), "temp", str_password, i_timezone, str_emailid, "", "", "",
                                "", "", "", str_roleid, 50, geo_index, out str_adminuser_kid);
                            if (i_status != 0)
                            {
                                // If adding the admin fails, the tenant record created above is
                                // undone through rollbacktenant.
                                obj_tenant.rollbacktenant();
                            }

                            if (i_status == 0)
                            {
                                string str_query = "";
                                // Doubling each apostrophe lets a name such as O'Neil sit inside
                                // the single-quoted SQL literal.
                                string str_safeusername = str_username.Replace("'", "''");
                                str_query = "update " + obj_db.sessiondb + "portal_user " + obj_db.rowlock + " set user_id_fendetec='" + str_safeusername + "',user_id_nt='" + str_safeusername + "',user_lastname='" + str_safeusername + "' where user_kid='" + str_adminuser_kid + "'";
                                i_status = obj_db.Execute(str_query);
                                if (i_status == 0)
                                {
                                    // Runs only after the rename succeeds; its status becomes the
                                    // method's result.
                                    i_status = updatelanguageid(str_tenantid, str_adminuser_kid);
                                }
                            }
                        }
                    }

                    obj_tenant.Dispose();
                    obj_tenant = null;
                }
                catch (Exception ex)
                {
                    Util.errorlogger.logerror(ex);
                }
                // A -1 here can come either from a failed stage or from an exception thrown before
                // any stage set the status.
                return i_status;

            }

            /// <summary>
            /// Looks up the localized text for a status code using the acting user's culture and
            /// the install directory; any failure, such as obj_user being null, is logged and
            /// yields an empty string.
            /// </summary>
            private string displayerror(int int_status)
            {
                string str_message = "";
                try
                {
                    Fendetec.Global.errorconstants error_constant = new Fendetec.Global.errorconstants();
                    // The language must be loaded before getstatustext, since the text comes from
                    // the loaded language.
                    error_constant.loadlanguage(this.obj_user.userculture, this.obj_db.serverconfig.installdir);
                    str_message = error_constant.getstatustext(int_status);
                    return str_message;
                }
                catch (Exception ex)
                {
                    Util.errorlogger.logerror(ex);

                }
                return str_message;
            }
            /// <summary>
            /// Sets language_id to the fixed "1033" for one user in one tenant; returns -1 without
            /// touching the database if either id is empty.
            /// </summary>
            private int updatelanguageid(string str_tenantid, string str_userkid)
            {
                string strQuery = "";
                int int_status = -1;
                try
                {
                    // Both ids are required because the WHERE clause filters on both and would
                    // otherwise match no row.
                    if (String.IsNullOrEmpty(str_tenantid) || String.IsNullOrEmpty(str_userkid))
                    {
                        return int_status;
                    }

                    // The rowlock hint is appended directly after the table name with no space, so
                    // the resulting SQL depends on how that value is formatted.
                    strQuery = "update " + this.obj_db.sessiondb + "portal_user" + this.obj_db.rowlock + " set language_id='1033'  where user_kid='" + str_userkid + "' and portal_user.tenant_id='" +
                        str_tenantid + "'";
                    int_status = this.obj_db.Execute(strQuery);
                }
                catch (Exception ex)
                {
                    Util.errorlogger.logerror(ex);
                    obj_db.logerror(ex, "Fendetec.Security.user.updatemobileno", strQuery);
                }
                return int_status;
            }

            /// <summary>
            /// Prepares a search core for a tenant by creating a directory named after the tenant
            /// under the configured catalog's cores folder, copying the sample core into it, and
            /// registering the core through CreateCorexml.
            /// </summary>
            private int CreateCoreFolder(string tenantId, ref Fendetec.Util.karomidb obj_tenantdb)
            {
                int Status = -1;
                try
                {
                    // for new core creation

                    string Coredatacatalog = obj_tenantdb.serverconfig.getnodevalue("dmscatalog");
                    // For example, with catalog D:\cat and tenant T1, the core goes to
                    // D:\cat\cores\T1 and is copied from D:\cat\cores\sample.
                    string storedPath = Coredatacatalog + @"\cores\" + tenantId;
                    string samplecorepath = Coredatacatalog + @"\cores\sample";


                    Util.errorlogger.logmessage("strpath :" + storedPath);

                    Util.errorlogger.logmessage("maincorepath :" + samplecorepath);

                    // Create Directory for requested path if not exist.
                    if (!System.IO.Directory.Exists(storedPath))
                    {
                        // CreateDirectory is skipped when the path exists, and CopyAll overwrites
                        // files, so a second run refreshes the copy rather than failing.
                        System.IO.Directory.CreateDirectory(storedPath);
                    }
                    // Copy Sample core to this Folder.
                    System.IO.DirectoryInfo source = new DirectoryInfo(samplecorepath);
                    System.IO.DirectoryInfo target = new DirectoryInfo(storedPath);
                    // CopyAll handles IOException itself, so a partial copy is not reported here
                    // and the method goes on to register the core.
                    CopyAll(source, target);

                    // The status of the core registration becomes the method's result; an
                    // exception before this point gives -1.
                    Status = CreateCorexml(tenantId, ref obj_tenantdb);

                }
                catch (Exception ex)
                {
                    Util.errorlogger.logerror(ex);
                    Status = -1;
                    Util.errorlogger.logmessage("Error in creating core folder : " + ex.Message);
                }
                return Status;
            }

            /// <summary>
            /// Copies a directory tree depth-first, overwriting files that exist; only an
            /// IOException is caught and logged, so other exceptions, such as access denial,
            /// propagate to the caller.
            /// </summary>
            public void CopyAll(DirectoryInfo source, DirectoryInfo target)
            {
                try
                {
                    if (!Directory.Exists(target.FullName))
                    {
                        Directory.CreateDirectory(target.FullName);
                    }

                    // Copy each file into the new directory.
                    foreach (FileInfo fi in source.GetFiles())
                    {
                        // Passing true as the overwrite argument lets the copy succeed when the
                        // target file already exists.
                        fi.CopyTo(Path.Combine(target.ToString(), fi.Name), true);
                    }

                    // Copy each subdirectory using recursion.
                    foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
                    {
                        // CreateSubdirectory returns the existing directory if it is already
                        // there, so the recursion can merge into a tree that already exists.
                        DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
                        CopyAll(diSourceSubDir, nextTargetSubDir);
                    }
                }
                catch (IOException ex)
                {
                    // The copy stops at the first IOException, leaving whatever was copied before
                    // it in place.
                    Util.errorlogger.logmessage("Error in copy files to new core folder: " + ex.Message);
                }
            }

            /// <summary>
            /// Asks the configured Solr server to create a core named after the tenant, with
            /// cores/&lt;tenant id&gt; as its instance directory; returns 0 on HTTP 200 and -1
            /// otherwise.
            /// </summary>
            private int CreateCorexml(string str_tenantid, ref Fendetec.Util.karomidb obj_tenantdb)
            {

                int int_status = -1;
                string str_solrurl = obj_tenantdb.serverconfig.solrurl();
                string str_url = str_solrurl + "/admin/cores?action=create&name=" + str_tenantid + "&instanceDir=cores/" + str_tenantid;

                Util.errorlogger.logmessage("str_url " + str_url);
                try
                {

                    System.Net.HttpWebRequest obj_solrrequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(str_url);
                    obj_solrrequest.Method = "GET";
                    // HttpWebRequest raises a WebException for error status codes, so most
                    // failures reach the catch rather than the status check below.
                    System.Net.HttpWebResponse obj_solrresponse = (System.Net.HttpWebResponse)obj_solrrequest.GetResponse();
                    System.IO.StreamReader obj_reader = new System.IO.StreamReader(obj_solrresponse.GetResponseStream());
                    obj_reader.ReadToEnd();
                    // Reading the body before the check makes sure the request completed; any
                    // non-200 status is logged with its description and mapped to -1.
                    if (obj_solrresponse.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        int_status = -1;
                        Util.errorlogger.logmessage("Error in accessing solr: " + obj_solrresponse.StatusCode + " - " + obj_solrresponse.StatusDescription);
                    }
                    else
                    {
                        int_status = 0;
                    }
                }
                catch (Exception exp)
                {
                    Util.errorlogger.logerror(exp);
                    Util.errorlogger.logmessage("Error in accessing solr: " + exp.Message);
                    int_status = -1;
                }

                return int_status;
            }

            /// <summary>
            /// Adds the portal user on the tenant connection, then stores the mobile number,
            /// creates user settings, and queues the welcome email. Returns -1 on the first failing
            /// step or on an exception, otherwise the status from queuing the email; the finally
            /// block disposes the helpers on every path.
            /// </summary>
            private int CreateUser(string emailId, string companyName, string loginId, string userName, string password, string roleId, string mobileNumber, string languageId, string cc, string bcc, string tenantId, out string userKid, ref Fendetec.Util.karomidb obj_tenantdb)
            {
                userKid = string.Empty;
                Fendetec.Artwork.usersettings obj_usersetting = null;
                Fendetec.Security.user user = null;
                try
                {
                    string str_userkid = string.Empty;
                    string str_xmldata = string.Empty;
                    string str_today = System.DateTime.Now.ToString();
                    string str_timezoneid = string.Empty;
                    string str_temp = string.Empty;
                    string str_address1 = "";
                    string str_address2 = "";
                    string str_address3 = "";
                    string str_logo = "";
                    string str_user_email = string.Empty;
                    string str_query = string.Empty;
                    string str_subject = "";
                    string str_message = "";
                    string str_emailtitle = "";
                    string str_contenttext = "";
                    string strMailId = string.Empty;
                    string offset = string.Empty;
                    int randomnuniquemumber = 0;
                    int noofdays_forexpiry = 3;
                    // Uses the same "hours.minutes" offset as addtenant; for example, +05:30 gives
                    // "5.30", looked up against geo_time on the tenant connection.
                    offset = System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Hours + "." +
                        System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Minutes;
                    string geo_index = "select top 1 geo_index from " + obj_tenantdb.datadb + "portal_geo " + obj_tenantdb.nolock + " where geo_time = " + offset + "";
                    obj_tenantdb.GetSingleValue(geo_index, 0, ref str_timezoneid);
                    // A timezone id is required for user.add, so an empty lookup throws and the
                    // method returns -1.
                    if (str_timezoneid.TrimEnd() == "")
                    {
                        throw new System.Exception("Unable to get timezone geo index");
                    }
                    int intStatusCode = -1;
                    user = new Fendetec.Security.user();
                    user.db = obj_tenantdb;
                    // Emails of 30 characters or fewer are stored directly through user.add. A
                    // longer one, such as a 35-character address, takes the other branch: the user
                    // is added with "computer" placeholders, and the real address is then written
                    // by updateuser.
                    if (emailId.Length <= 30)
                    {
                        intStatusCode = user.add(str_xmldata, loginId, password, emailId, userName, roleId, str_address1, str_address2, str_address3, str_logo, str_user_email, str_contenttext, languageId, str_timezoneid, 1, tenantId, ref userKid);
                        if (intStatusCode != 0)
                        {
                            return -1;
                        }
                        intStatusCode = updatemobileno(mobileNumber, userKid, ref obj_tenantdb);
                        if (intStatusCode != 0)
                        {
                            return -1;
                        }
                    }
                    else
                    {
                        // The placeholders only satisfy user.add; updateuser then writes the email
                        // into the mail and user id columns.
                        intStatusCode = user.add(str_xmldata, "computer", password, "computer", userName, roleId, str_address1, str_address2,
                            str_address3, str_logo, str_user_email, str_contenttext, languageId, str_timezoneid, 1, tenantId, ref userKid);
                        if (intStatusCode != 0)
                        {
                            return -1;
                        }
                        // Unlike updatemobileno, updateuser writes through the tenant connection
                        // and filters by its tenantid.
                        intStatusCode = updateuser(mobileNumber, userKid, emailId, ref obj_tenantdb);

                        if (intStatusCode != 0)
                        {
                            return -1;
                        }

                    }
                    if (intStatusCode == 0)
                    {
                        randomnuniquemumber = 0;
                        obj_usersetting = new Fendetec.Artwork.usersettings();
                        obj_usersetting.db = obj_db;
                        // Creates the settings row with the user key, 3 for noofdays_forexpiry,
                        // and 0 for the unique number; this runs on obj_db, not the tenant
                        // connection.
                        intStatusCode = obj_usersetting.add(userKid, noofdays_forexpiry, randomnuniquemumber);
                        if (intStatusCode != 0)
                        {
                            return -1;
                        }
                    }
                    if (intStatusCode == 0)
                    {
                        string website = this.obj_db.serverconfig.getnodevalue("website");
                        string supportmailid = this.obj_db.serverconfig.getnodevalue("supportmailid");
                        // The message body comes from a single template row selected by its fixed
                        // id; an empty result throws, so no email is queued without a template.
                        str_query = "select message_body from portal_msg_email_template with(nolock) where template_id='001372A1C6KQ6LAMFSG1KXY768W2CG'";
                        this.obj_db.GetSingleValue(str_query, 0, ref str_message);

                        // Null is checked before TrimEnd so that a missing value throws the
                        // template exception rather than a NullReferenceException.
                        if (str_message == null || str_message.TrimEnd() == "")
                        {
                            throw new System.Exception("template data is empty. Check the email template");
                        }
                        string loginPageContent = string.Empty;

                        // The login text key depends on the configured website: one fixed value
                        // selects SIGNUP_CONTENT3, and any other selects
                        // SIGNUP_CONTENT3LICENSEUSER.
                        if (website == "http://demo.signup-portal.example")
                        {
                            loginPageContent = getEmailText("SIGNUP_CONTENT3", languageId);
                        }
                        else
                        {
                            loginPageContent = getEmailText("SIGNUP_CONTENT3LICENSEUSER", languageId);
                        }
                        str_subject = getEmailText("SIGNUP_SUBJECT", languageId);

                        // The HTML body embeds the website link, the email as the user id, the
                        // generated password, and the support mail link between the localized text
                        // pieces.
                        str_emailtitle = "<br/>" + getEmailText("SIGNUP_WELCOMETO", languageId) + " <b>" +
                            getEmailText("SIGNUP_MANAGEARTWORKS", languageId) + "</b> -" + getEmailText("SIGNUP_CONTENT1", languageId) + "<br/><br/>" +
                            getEmailText("SIGNUP_CONTENT2", languageId) + " <b>" + getEmailText("SIGNUP_LOGIN", languageId) + "</b> " + loginPageContent + " <b>" +
                            getEmailText("SIGNUP_MANAGEARTWORKS", languageId) + "</b> –" + getEmailText("SIGNUP_CONTENT4", languageId) + " <br/><br/><b>&nbsp;&nbsp;&nbsp;&nbsp;" +
                            getEmailText("SIGNUP_URL", languageId) + "</b><a href=" + website + ">" + website + "</a><br/><br/>&nbsp;&nbsp;&nbsp;&nbsp;<b>" +
                            getEmailText("SIGNUP_USERID", languageId) + " </b>" + emailId + "<br/><br/>&nbsp;&nbsp;&nbsp;&nbsp;<b>" +
                            getEmailText("SIGNUP_PASSWORD", languageId) + " </b>" + password + "<br/><br/>" + getEmailText("SIGNUP_SUPPORT", languageId) + " <a href=\"mailto:" + supportmailid + "\">" + supportmailid +
                            "</a><br/><br/>" + getEmailText("SIGNUP_HAPPYARTWORK", languageId) + "</p>";
                        // Each placeholder in the template is replaced once per Replace call;
                        // placeholders missing from the template are left as they are.
                        str_message = str_message.Replace("{USERS}", getEmailText("SIGNUP_HELLO", languageId) + " " + userName + ",");
                        str_message = str_message.Replace("{CONTENT}", str_emailtitle);
                        str_message = str_message.Replace("{FREE_TOCONTACT}", getEmailText("FREE_TOCONTACT", languageId));
                        str_message = str_message.Replace("{FURTHER_HELP}", getEmailText("FURTHER_HELP", languageId));
                        str_message = str_message.Replace("{HELPLINK}", getEmailText("EMAIL_TEMPLATE_HELPLINK", languageId));
                        // The sender is read from the mailsendor setting; cc and bcc come from the
                        // caller, and the status from queuing becomes the method's result.
                        intStatusCode = add(emailId, str_subject, str_message, this.obj_db.serverconfig.getnodevalue("mailsendor"), cc, bcc, "", out strMailId);
                    }
                    return intStatusCode;
                }
                catch (Exception ex)
                {
                    Fendetec.Util.errorlogger.logerror(ex, ex.StackTrace);
                    return -1;
                }
                finally
                {
                    // Helpers are disposed only if they were created, since the early returns can
                    // happen before obj_usersetting exists.
                    if (obj_usersetting != null)
                    {
                        obj_usersetting.Dispose();
                        obj_usersetting = null;
                    }
                    if (user != null)
                    {
                        user.Dispose();
                        user = null;
                    }
                }
            }

            /// <summary>
            /// Writes the mobile number for one user, with apostrophes doubled. The update runs on
            /// obj_db and filters by obj_db.tenantid; the obj_tenantdb argument is not used.
            /// </summary>
            public int updatemobileno(string str_mobileno, string str_userkid, ref Fendetec.Util.karomidb obj_tenantdb)
            {
                string strQuery = "";
                int int_status = -1;
                try
                {
                    // The user key and tenant id are placed in quotes as given; only the mobile
                    // number is escaped.
                    strQuery = "update " + this.obj_db.sessiondb + "portal_user" + this.obj_db.rowlock + " set mobileno='" + str_mobileno.Replace("'", "''") + "' where user_kid='" + str_userkid + "' and portal_user.tenant_id='" +
                        this.obj_db.tenantid + "'";
                    int_status = this.obj_db.Execute(strQuery);
                }
                catch (Exception ex)
                {
                    Util.errorlogger.logerror(ex);
                    obj_db.logerror(ex, "Fendetec.Security.user.updatemobileno", strQuery);
                }
                return int_status;
            }
            /// <summary>
            /// Sets the mobile number, mail id and both login id columns for one user on the tenant
            /// connection, which lets a login equal to the full email replace the placeholders from
            /// CreateUser.
            /// </summary>
            public int updateuser(string str_mobileno, string str_userkid, string str_mailid, ref Fendetec.Util.karomidb obj_tenantdb)
            {
                string str_query = "";
                int int_status = -1;
                try
                {
                    // The mail id is written to the mail and both user id columns without
                    // escaping; only the mobile number has its apostrophes doubled.
                    str_query = "update " + this.obj_db.sessiondb + "portal_user" + this.obj_db.rowlock + " set mobileno='" + str_mobileno.Replace("'", "''") + "', user_mailid='" + str_mailid + "', user_id_fendetec='" + str_mailid + "',user_id_nt = '" + str_mailid + "' where user_kid='" + str_userkid + "' and portal_user.tenant_id='" +
                        obj_tenantdb.tenantid + "'";
                    int_status = obj_tenantdb.Execute(str_query);
                }
                catch (Exception ex)
                {
                    Util.errorlogger.logerror(ex);
                    return -1;
                }
                return int_status;
            }
            public string getEmailText(string str_key, string str_lang)
            {
                return "";
            }
            /// <summary>
            /// Queues one email through the msg_addEmail procedure and returns its status, or -1 if
            /// an exception occurs before the call.
            /// </summary>
            public int add(string str_ito, string str_isubject, string str_ibody, string str_ifrom,
                string str_icc, string str_ibcc, string str_iobjectxml,
                out string str_mailid)
            {
                str_mailid = string.Empty;
                int int_status = -1;
                string str_to = str_ito;
                string str_subject = str_isubject;
                string str_body = str_ibody;
                string str_from = str_ifrom;
                string str_cc = str_icc;
                string str_bcc = str_ibcc;
                string str_objectxml = str_iobjectxml;
                // Each null argument becomes an empty string so that the Replace calls and
                // concatenation below cannot throw.
                if (str_to == null)
                {
                    str_to = "";
                }
                if (str_subject == null)
                {
                    str_subject = "";
                }
                if (str_body == null)
                {
                    str_body = "";
                }
                if (str_from == null)
                {
                    str_from = "";
                }
                if (str_cc == null)
                {
                    str_cc = "";
                }
                if (str_bcc == null)
                {
                    str_bcc = "";
                }
                if (str_objectxml == null)
                {
                    str_objectxml = "";
                }
                string str_param = string.Empty;
                try
                {
                    // The mail id is derived from the acting user's key, so obj_user must be set;
                    // otherwise the exception is logged and -1 is returned.
                    str_mailid = Util.glbfunctions.getuniquenumber(obj_user.user_kid);
                    // Builds the procedure's argument list in positional order, with apostrophes
                    // doubled. The N prefix makes SQL Server treat the subject and body as Unicode
                    // literals, and the fixed '',1,0 values sit between the body and the object
                    // XML.
                    str_param = "'" + str_mailid + "','" + str_to.Replace("'", "''") + "','" + str_from.Replace("'", "''") + "','" + str_cc.Replace("'", "''") + "','" + str_bcc.Replace("'", "''") + "',N'" + str_subject.Replace("'", "''") + "',N'" + str_body.Replace("'", "''") + "','',1,0,'" + str_objectxml.Replace("'", "''") + "','" +
                        obj_db.tenantid + "'";
                    // Runs on obj_db with its tenantid as the final argument, so the email is
                    // recorded under that connection's tenant.
                    int_status = obj_db.ExecuteProcedure(obj_db.datadb + "msg_addEmail", str_param);
                    if (int_status != 0)
                    {
                        return int_status;
                    }
                }
                catch (Exception ex)
                {
                    Util.errorlogger.logerror(ex);
                    this.obj_db.logerror(ex, "Fendetec.Mesaging.email.add", "");
                }
                return int_status;
            }

            /// <summary>
            /// Inserts the starting counter row, snno '0' for the form 'artwork_details', for the
            /// new tenant; returns the insert status, or -1 on an exception.
            /// </summary>
            private int form_requestno(string str_tenantid, ref Fendetec.Util.karomidb obj_tenantdb)
            {

                int i_status = -1;
                string strQuery = "";
                try
                {
                    // Uses the tenant connection's datadb prefix and rowlock hint around the table
                    // name.
                    strQuery = "insert into " + obj_tenantdb.datadb + " form_uniquenumber " + obj_tenantdb.rowlock + " (snno,form_name,tenant_id) values('0','artwork_details','" +
                        str_tenantid + "')";
                    i_status = obj_tenantdb.Execute(strQuery);
                }
                catch (Exception ex)
                {
                    Util.errorlogger.logerror(ex);
                    return -1;
                }
                return i_status;
            }
            /// <summary>
            /// Loads the tenant and shares the configured application version into the tenant's box
            /// through Application.share.
            /// </summary>
            private int share_application(string str_tenantid, ref Fendetec.Util.karomidb obj_tenantdb)
            {
                int i_status = -1;
                string str_tenant_boxid = "";
                string str_versionid = "";
                try
                {
                    Fendetec.Application.share obj_share = new Fendetec.Application.share();
                    obj_share.db = obj_tenantdb;
                    obj_share.loggedinuser = this.obj_user;

                    Fendetec.Portal.tenant obj_tenant = new Fendetec.Portal.tenant();
                    obj_tenant.db = obj_tenantdb;
                    // A failed load leaves its nonzero status as the result, and the share is
                    // skipped.
                    i_status = obj_tenant.load(str_tenantid);

                    // If the tenant loads but does not exist, or its box id is empty, i_status
                    // stays at the 0 from load and the method reports success without sharing.
                    if (i_status == 0 && obj_tenant.ifexists)
                    {
                        str_tenant_boxid = obj_tenant.tenantdbid;
                        str_versionid = obj_tenantdb.serverconfig.getnodevalue("applversionid");
                        // Both null and empty box ids are rejected before addobject is called.
                        if (str_tenant_boxid != "" && str_tenant_boxid != null)
                        {
                            i_status = obj_share.addobject(str_versionid, str_tenantid, str_tenant_boxid);
                        }
                    }
                    obj_tenant.Dispose();
                    obj_tenant = null;
                    obj_share.Dispose();
                    obj_share = null;
                    // Disposes both helpers before returning on the normal path; an exception
                    // skips disposal and returns -1.
                    return i_status;
                }
                catch (Exception ex)
                {
                    Util.errorlogger.logerror(ex);
                    return -1;
                }
            }

            /// <summary>
            /// Finds the tenant's box by name, then adds it to the configured tree as a type "2024"
            /// object, acting as the new user. Returns -1 when applversionid or treeid is not
            /// configured, and the addobjects status otherwise.
            /// </summary>
            private int share_tree(string str_tenantid, string str_userkid, string str_repositoryid, ref Fendetec.Util.karomidb obj_tenantdb,
                string str_boxname)
            {
                int i_status = -1;
                string str_version_id = "";
                string str_tree_id = "";
                string str_boxid = "";
                Fendetec.DMS.SqlStorage.sqlbox obj_sqlbox = null;
                Fendetec.Security.user obj_user = null;
                try
                {
                    obj_user = new Fendetec.Security.user();
                    obj_user.db = obj_tenantdb;
                    obj_user.loaduser(str_userkid);

                    obj_sqlbox = new Fendetec.DMS.SqlStorage.sqlbox();
                    obj_sqlbox.db = obj_tenantdb;
                    obj_sqlbox.loggedinuser = obj_user;
                    // str_boxid stays empty if no box matches the repository id and name, and an
                    // empty id makes addobjects add nothing.
                    obj_sqlbox.loadbyname(str_repositoryid, str_boxname);
                    if (obj_sqlbox.ifexists)
                    {
                        str_boxid = obj_sqlbox.id;
                    }
                    // Both configuration values must be non-empty; otherwise i_status keeps its
                    // initial -1.
                    str_version_id = obj_tenantdb.serverconfig.getnodevalue("applversionid");
                    if (str_version_id != null && str_version_id != "")
                    {
                        str_tree_id = obj_tenantdb.serverconfig.getnodevalue("treeid");
                        if (str_tree_id != null && str_tree_id != "")
                        {
                            Fendetec.Application.treesearchitems obj_treesearchitems = new Fendetec.Application.treesearchitems();
                            obj_treesearchitems.db = obj_tenantdb;
                            obj_treesearchitems.loggedinuser = obj_user;
                            obj_treesearchitems.treeid = str_tree_id;
                            // The box id string may be a comma-separated list; addobjects adds
                            // each non-empty entry.
                            i_status = this.addobjects(obj_treesearchitems, str_boxid, "2024");
                            obj_treesearchitems.Dispose();
                        }
                    }
                    obj_user.Dispose();
                    obj_user = null;
                    obj_sqlbox.Dispose();
                    obj_sqlbox = null;
                    return i_status;
                }
                catch (Exception ex)
                {
                    Util.errorlogger.logerror(ex);
                    return -1;
                }
            }

            /// <summary>
            /// Splits str_data on commas and adds each non-empty entry to the tree with the given
            /// object type, returning the status of the last add that ran, or -1 if none ran.
            /// </summary>
            private int addobjects(Fendetec.Application.treesearchitems obj_treesearchitems, string str_data, string str_objecttype)
            {
                int i_status = -1;
                // Split always returns at least one element; for example, "" gives [""], so no add
                // runs and -1 is returned, while "a,,b" adds "a" and then "b".
                string[] array = str_data.Split(new char[] { ',' });
                if (array.Length != 0)
                {
                    foreach (string item in array)
                    {
                        // Empty entries from consecutive commas are skipped, so they neither call
                        // addobject nor change the status.
                        if (item != "")
                        {
                            i_status = obj_treesearchitems.addobject(item, str_objecttype);
                        }
                    }
                }
                // An earlier failure is hidden if a later add succeeds, because only the last
                // status is kept.
                return i_status;
            }

            /// <summary>
            /// For every view linked to the configured application version with object type '2101',
            /// grants rights on that view to the new user. Returns the last addrights status, the
            /// query status when no rows match, or -1 on an exception.
            /// </summary>
            private int addviewrights(ref Fendetec.Util.karomidb obj_tenantdb, ref string str_userkid)
            {
                int i_status = -1;
                DataSet dataset = null;
                string str_security_xml = "";
                string str_query = "";
                string str_appl_versionid = "";
                string str_viewid = "";
                string str_moduleid = "";
                try
                {
                    Fendetec.Security.user obj_user = new Fendetec.Security.user();
                    obj_user.db = obj_tenantdb;
                    obj_user.loaduser(str_userkid);
                    str_appl_versionid = obj_db.serverconfig.getnodevalue("applversionid");
                    // The subquery selects link_data from appl_link_data for the version, and only
                    // views whose id is in that list are returned, with their object type.
                    str_query = "select view_id,object_type from " + obj_tenantdb.datadb + " portal_sys_views " +
                                obj_tenantdb.nolock + " where  view_id in (select link_data from appl_link_data   where version_id='" + str_appl_versionid + "'  and object_type='2101')";
                    i_status = obj_tenantdb.GetDataSet(str_query, out dataset);
                    if (i_status == 0 && dataset != null)
                    {
                        if (dataset.Tables[0].Rows.Count > 0)
                        {
                            for (int i = 0; i < dataset.Tables[0].Rows.Count; i++)
                            {
                                str_viewid = dataset.Tables[0].Rows[i][0].ToString();
                                // The view's object type selects the module id: "9" gives "9",
                                // "1702" gives "17", and "2001" gives "2". Any other type keeps
                                // the value from the previous row, or "" on the first row.
                                if ((dataset.Tables[0].Rows[i][1].ToString()) == "9")
                                {
                                    str_moduleid = Convert.ToString(9);
                                }
                                else if ((dataset.Tables[0].Rows[i][1].ToString()) == "1702")
                                {
                                    str_moduleid = Convert.ToString(17);
                                }
                                else if ((dataset.Tables[0].Rows[i][1].ToString()) == "2001")
                                {
                                    str_moduleid = Convert.ToString(2);
                                }

                                // The rights XML names the user by last name and key, with type
                                // "u"; the other attributes are left empty.
                                str_security_xml = "<items><item name=\"" + obj_user.lastname + "\" value=\"" + str_userkid + "\" type=\"u\" role=\"\" role_id=\"\"" +
                                                    " location=\"\" location_id=\"\" department=\"\" department_id=\"\"/></items>";

                                Fendetec.Application.view obj_view = new Fendetec.Application.view();
                                obj_view.db = obj_tenantdb;
                                obj_view.loggedinuser = obj_user;
                                obj_view.moduleid = str_moduleid;
                                obj_view.versionid = str_appl_versionid;
                                obj_view.load(str_viewid);
                                // Each view is loaded with the module id and version set before
                                // addrights, and only the last view's status survives the loop.
                                i_status = obj_view.addrights(str_security_xml);
                                obj_view.Dispose();
                            }
                            dataset.Clear();
                            dataset.Dispose();
                        }
                        dataset = null;
                    }
                    obj_user.Dispose();
                    obj_user = null;
                    // With no matching rows, i_status stays at the 0 returned by GetDataSet, so
                    // the step succeeds without granting anything.
                    return i_status;
                }
                catch (Exception ex)
                {
                    Fendetec.Util.errorlogger.logerror(ex);
                    return -1;
                }
            }

            /// <summary>
            /// Grants rights on every tab of the configured application version to the new user,
            /// following the same pattern as addviewrights but with type "g" in the rights XML.
            /// </summary>
            private int addtabrights(ref Fendetec.Util.karomidb obj_tenantdb, ref string str_userkid)
            {
                int i_status = -1;
                DataSet dataset = null;
                string str_security_xml = "";
                string str_query = "";
                string str_appl_versionid = "";
                string str_tabid = "";
                try
                {
                    Fendetec.Security.user obj_user = new Fendetec.Security.user();
                    obj_user.db = obj_tenantdb;
                    obj_user.loaduser(str_userkid);
                    str_appl_versionid = obj_db.serverconfig.getnodevalue("applversionid");
                    // Unlike the view query, tabs are selected directly by their appl_versionid
                    // column.
                    str_query = "select tab_id from " + obj_tenantdb.datadb + "portal_tabs " + obj_tenantdb.nolock + " where appl_versionid='" +
                        str_appl_versionid + "'";
                    i_status = obj_tenantdb.GetDataSet(str_query, out dataset);
                    if (i_status == 0 && dataset != null)
                    {
                        if (dataset.Tables[0].Rows.Count > 0)
                        {
                            for (int i = 0; i < dataset.Tables[0].Rows.Count; i++)
                            {
                                str_tabid = dataset.Tables[0].Rows[i][0].ToString();
                                // The XML is rebuilt on each pass with the same content, since it
                                // does not depend on the tab.
                                str_security_xml = "<items><item name=\"" + obj_user.lastname + "\" value=\"" + str_userkid + "\" type=\"g\" role=\"\" role_id=\"\"" +
                                    " location=\"\" location_id=\"\" department=\"\" department_id=\"\"/></items>";
                                Fendetec.Portal.tab obj_tab = new Fendetec.Portal.tab();
                                obj_tab.db = obj_tenantdb;
                                obj_tab.loggedinuser = obj_user;
                                obj_tab.load(str_tabid);
                                i_status = obj_tab.addrights(str_security_xml);
                                obj_tab.Dispose();
                            }
                            dataset.Clear();
                            dataset.Dispose();
                        }
                        dataset = null;
                    }
                    obj_user.Dispose();
                    obj_user = null;
                    return i_status;
                }
                catch (Exception ex)
                {
                    Fendetec.Util.errorlogger.logerror(ex);
                    return -1;
                }
            }

            /// <summary>
            /// Inserts one portal_roleuser row per role in portal_role_master, linking each role to
            /// the given user under the tenant connection's tenantid.
            /// </summary>
            private int Assign_Role(string str_userkid, ref Fendetec.Util.karomidb obj_tenantdb)
            {
                string strQuery = "";
                int int_status = -1;
                try
                {
                    // For example, with three roles in portal_role_master, three rows are
                    // inserted, each with the same tenant id and user key.
                    strQuery = "insert into " + obj_tenantdb.sessiondb + "portal_roleuser (portal_roleuser.role_id,portal_roleuser.tenant_id,portal_roleuser.user_kid)" +
               "(select portal_role_master.role_id,'" + obj_tenantdb.tenantid + "','" + str_userkid + "'from portal_role_master)";
                    int_status = obj_tenantdb.Execute(strQuery);
                }
                catch (Exception ex)
                {
                    Util.errorlogger.logerror(ex);
                    return -1;
                }
                return int_status;
            }
            /// <summary>
            /// Creates a group named after the trimmed company name and adds the new user to it;
            /// returns the last status, and an exception keeps the status reached before it.
            /// </summary>
            private int create_group(string str_companyname, ref Fendetec.Security.user obj_newuser, ref Fendetec.Util.karomidb obj_tenantdb)
            {
                Fendetec.Security.group obj_group = null;
                string str_sp = "";
                string str_groupkid = "";
                int int_status = -1;
                try
                {
                    obj_group = new Fendetec.Security.group();
                    obj_group.db = obj_tenantdb;
                    obj_group.loggedinuser = obj_newuser;
                    str_sp = str_companyname.Trim();
                    // The "0" and "NULL" arguments are passed as they stand; the new group's key
                    // comes back in the out value.
                    int_status = obj_group.addgroup(str_sp, "0", "NULL", out str_groupkid);
                    // The user is added only when the group was created and the user key is
                    // non-empty.
                    if (int_status == 0 && obj_newuser.user_kid != null && obj_newuser.user_kid != "")
                    {
                        int_status = obj_group.adduser(obj_newuser.user_kid);
                    }
                }
                catch (Exception ex)
                {
                    Util.errorlogger.logerror(ex);
                }
                return int_status;
            }
            /// <summary>
            /// Finds the company's box, adds a child folder named after the company under the box's
            /// root folder, then creates the company group and applies security to the new folder.
            /// obj_sb is not used.
            /// </summary>
            private int createfolder(ref Fendetec.Util.karomidb obj_tenantdb, ref Fendetec.Security.user obj_newuser,
                string str_repositoryid, string str_companyname, ref System.Text.StringBuilder obj_sb)
            {

                string str_box_id = "";
                int int_status = -1;
                Fendetec.DMS.SqlStorage.sqlfolder obj_folder1 = null;
                string str_folder_id = "";
                try
                {
                    Fendetec.DMS.SqlStorage.sqlbox obj_sqlbox = new Fendetec.DMS.SqlStorage.sqlbox();
                    obj_sqlbox.db = obj_tenantdb;
                    obj_sqlbox.loggedinuser = obj_newuser;
                    // A nonzero load status ends the method at once; a box that is not found
                    // leaves the status at 0 and skips the folder work.
                    int_status = obj_sqlbox.loadbyname(str_repositoryid, str_companyname);
                    if (int_status != 0)
                    {
                        return int_status;
                    }
                    // All folder, group and security work depends on the box existing and having a
                    // root folder.
                    if (obj_sqlbox.ifexists)
                    {
                        str_box_id = obj_sqlbox.id;
                        Fendetec.DMS.SqlStorage.sqlfolder obj_folder = null;
                        obj_folder = obj_sqlbox.rootfolder;
                        if (obj_folder != null)
                        {
                            // The new child folder comes back through the ref argument; its id is
                            // kept only if it exists.
                            int_status = obj_folder.addchildfolder(str_companyname, "", ref obj_folder1);
                            if (int_status != 0)
                            {
                                return int_status;
                            }
                            if (obj_folder1 != null)
                            {
                                if (obj_folder1.ifexists)
                                {
                                    str_folder_id = obj_folder1.id;
                                }
                                obj_folder1.Dispose();
                            }
                            obj_folder1 = null;
                            obj_folder.Dispose();
                            if (int_status == 0)
                            {
                                // The group must exist before addsecurity, because addsecurity
                                // looks the group up by the company name.
                                int_status = create_group(str_companyname, ref obj_newuser, ref obj_tenantdb);
                            }
                            if (int_status == 0)
                            {
                                // An empty folder id is passed through if the child folder did not
                                // report existence.
                                int_status = addsecurity(str_box_id, str_folder_id, str_companyname);
                            }
                        }
                        obj_folder = null;
                    }
                    obj_sqlbox.Dispose();
                    obj_sqlbox = null;
                }
                catch (Exception ex)
                {
                    Util.errorlogger.logerror(ex);
                }
                return int_status;
            }

            /// <summary>
            /// Gives a fixed admin entry and the company group security level 4 on a folder (object
            /// type "2003"), then deletes that folder's inherited rights rows. Returns the delete
            /// status; exceptions are logged and rethrown.
            /// </summary>
            private int addsecurity(string str_boxid, string str_objectid, string str_companyname)
            {
                Fendetec.Security.group obj_group = new Fendetec.Security.group();
                obj_group.db = this.obj_db;
                obj_group.loggedinuser = this.obj_user;
                // Loads the group by name on obj_db; the group must already exist, as create_group
                // ensures.
                obj_group.loadbyname(str_companyname);
                string str_groupid = obj_group.groupid;
                // The first item is a fixed user entry with value "001"; the second is the company
                // group, with type "g".
                string str_datalist = "<items><item name=\"Fendetec Admin\" value=\"001\" type=\"u\" role=\"\" role_id=\"\"  security=\"4\" deny=\"0\" location=\"\" location_id=\"\" department=\"\" department_id=\"\"/>" +
                    "<item name=\"" + str_companyname + "\" value=\"" + str_groupid + "\" type=\"g\" role=\"\" role_id=\"\"  security=\"4\" deny=\"0\" location=\"\" location_id=\"\" department=\"\" department_id=\"\"/></items>";
                string str_datalist_sub = "<items></items>";
                int status = -1;
                Fendetec.DMS.dmssecurity obj_dmssecurity = new Fendetec.DMS.dmssecurity();
                try
                {
                    obj_dmssecurity.db = this.obj_db;
                    obj_dmssecurity.loggedinuser = this.obj_user;
                    // The setsecurity status is overwritten by the delete below, so only the
                    // delete's status is returned.
                    status = obj_dmssecurity.setsecurity(str_boxid, str_objectid, "2003", str_datalist, str_datalist_sub, 1);
                    // Deletes rows with inherit=1 for this object under obj_db's tenant, so only
                    // the rights set explicitly above remain.
                    string str_query = "delete from " + obj_db.datadb + "kb_rights " + obj_db.rowlock + " where object_id='" + str_objectid +
                        "' and object_type='2003' and inherit=1 and tenant_id='" + obj_db.tenantid + "'";
                    // A nonzero status is looked up by displayerror, but the text is not used.
                    status = obj_db.Execute(str_query);
                    obj_dmssecurity.Dispose();
                    obj_dmssecurity = null;
                    if (status != 0)
                    {
                        displayerror(status);
                    }
                }
                catch (Exception ex)
                {
                    Util.errorlogger.logerror(ex);
                    // Rethrows after logging, so the caller's catch decides the outcome; the
                    // finally block still disposes the security object.
                    throw ex;
                }
                finally
                {
                    if (obj_dmssecurity != null)
                    {
                        obj_dmssecurity.Dispose();
                    }
                    obj_dmssecurity = null;
                }
                return status;
            }

        }
    }
}
