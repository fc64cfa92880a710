/*
 * Runs user administration for a JSON-facing layer: a caller fills the public string properties or
 * useridList and then calls one operation, such as adding, editing, activating, locking or
 * unlocking users, changing a password, managing the password policy, counting tenant users or
 * formatting dates. Add and edit first normalise the properties through one of the SetProperty
 * overloads. They then check the mail address against a regex and the language and geo ids against
 * the portal_languages and portal_geo tables. After that they hand persistence to a `user` object
 * that shares this instance's db. Results are integer status codes, turned into text by
 * displayerror in the logged-in user's culture, so db and loggedinuser must be set before any
 * call. AddUser also creates a random password and mails the new user a create-password link built
 * by sendmail.
 */
using Fendetec.Artwork;
using Fendetec.Security;
using Fendetec.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace Fendetec.Version5.User
{
    /// <summary>
    /// Request data lives in mutable properties that the operations trim or default in place, so
    /// reusing one instance for a second call starts from the values left by the first.
    /// </summary>
    public class UserJson
    {

        /// <summary>
        /// Backing field for db; several methods read obj_db directly and others read db, and both
        /// refer to the same object.
        /// </summary>
        private karomidb obj_db;
        /// <summary>
        /// Backing field for loggedinuser; its user_kid, tenantid, userculture and timezone drive
        /// displayerror, the tenant counts and the date conversions.
        /// </summary>
        private user obj_loggedinuser;
        /// <summary>
        /// Set only inside sendmail, where it holds the localised strings loaded from the user
        /// language folder.
        /// </summary>
        private Fendetec.Util.language obj_language;
        public karomidb db
        {
            get { return obj_db; }
            set { obj_db = value; }
        }
        public user loggedinuser
        {
            get { return obj_loggedinuser; }
            set { obj_loggedinuser = value; }
        }
        public UserJson()
        {

        }
        public string domainName { get; set; }
        public string loginName { get; set; }
        public string password { get; set; }
        public string mailId { get; set; }
        public string fullName { get; set; }
        public string roleId { get; set; }
        public string locationId { get; set; }
        public string departmentId { get; set; }
        public string dob { get; set; }
        public string doj { get; set; }
        public string empNo { get; set; }
        public string sex { get; set; }
        public string language { get; set; }
        public string geo { get; set; }
        public string mobileNo { get; set; }
        /// <summary>
        /// Key of the user that EditUser loads and updates.
        /// </summary>
        public string userKid { get; set; }
        /// <summary>
        /// AddUser overwrites this with 4 before creating the user, so a caller-supplied value has
        /// no effect there.
        /// </summary>
        public int userType { get; set; }
        /// <summary>
        /// Keys handled by the activate, deactivate, lock and unlock methods, in list order;
        /// processing stops at the first failing entry, and entries already handled keep their new
        /// state.
        /// </summary>
        public List<string> useridList { get; set; }

        /// <summary>
        /// SetProperty
        /// </summary>
        /// <param name="objUser"></param>
        /// <returns></returns>
        private int SetProperty(user objUser)
        {
            int int_status = -1;
            try
            {

                if (fullName != null)
                {
                    fullName = fullName.Trim();

                }
                if (fullName == null)
                {
                    fullName = objUser.fullname;
                }
                if (mailId != null)
                {
                    mailId = mailId.Trim();

                }
                if (mailId == null)
                {
                    mailId = objUser.mailid;
                }
                if (dob != null)
                {
                    dob.Trim();
                }
                if (dob == null)
                {
                    dob = objUser.dob;
                }
                if (doj != null)
                {
                    doj.Trim();
                }
                if (doj == null)
                {
                    doj = objUser.doj;
                }
                if (departmentId != null)
                {
                    departmentId.Trim();
                }
                if (departmentId == null)
                {
                    departmentId = "";
                }
                if (roleId != null)
                {
                    roleId.Trim();
                }
                if (roleId == null)
                {
                    roleId = "";
                }
                if (locationId != null)
                {
                    locationId.Trim();
                }
                if (locationId == null)
                {
                    locationId = "";
                }
                if (empNo != null)
                {
                    empNo.Trim();
                }
                if (empNo == null)
                {
                    empNo = objUser.employeeid;
                }
                if (sex != null)
                {
                    sex.Trim();
                }
                if (sex == null)
                {
                    // The stored sex value is converted to its string form, since the property is
                    // a string.
                    sex = objUser.sex.ToString();
                }
                if (language != null)
                {
                    language = language.Trim();
                }
                if (language == null)
                {
                    language = objUser.languageid;
                }
                if (geo != null)
                {
                    geo = geo.Trim();
                }
                if (geo == null)
                {
                    geo = objUser.timezone;
                }
                if (mobileNo != null)
                {
                    mobileNo.Trim();
                }
                if (mobileNo == null)
                {
                    mobileNo = objUser.mobileno;
                }


                // Reached only when no property access threw; EditUser relies on -1 here to skip
                // the edit call.
                int_status = 0;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return int_status;
        }

        /// <summary>
        /// Prepares properties for AddUser. Required fields are checked in a fixed order:
        /// loginName, fullName, mailId, language, geo. The first empty one returns -1 with a
        /// message key, so only one problem is reported per call. For example, loginName "   "
        /// trims to "" and yields LOGINNAME_EMPTY before fullName is looked at. Optional fields
        /// that are null become empty strings, so the add call never receives null for them.
        /// </summary>
        private int SetProperty(out string str_message)
        {
            int intStatus = -1;
            str_message = string.Empty;
            try
            {
                // A null domain becomes an empty string; an empty domain is accepted.
                if (this.domainName == null)
                {
                    domainName = "";
                }
                if (this.loginName != null)
                {
                    loginName = loginName.Trim();
                }
                // Trimming happens first, so for loginName, fullName, mailId and geo a value made
                // only of spaces counts as empty.
                if (this.loginName == null || this.loginName == string.Empty || this.loginName == "")
                {
                    intStatus = -1;
                    str_message = "LOGINNAME_EMPTY";
                    return intStatus;
                }
                if (this.fullName != null)
                {
                    fullName = fullName.Trim();
                }
                if (this.fullName == null || this.fullName == string.Empty || this.fullName == "")
                {
                    intStatus = -1;
                    str_message = "FULLNAME_EMPTY";
                    return intStatus;
                }
                if (this.mailId != null)
                {
                    mailId = mailId.Trim();
                }
                if (this.mailId == null || this.mailId == string.Empty || this.mailId == "")
                {
                    intStatus = -1;
                    str_message = "MAILID_EMPTY";
                    return intStatus;
                }
                if (this.dob == null)
                {
                    dob = "";
                }
                if (this.doj == null)
                {
                    doj = "";
                }
                if (this.departmentId == null)
                {
                    departmentId = "";
                }
                if (this.roleId == null)
                {
                    roleId = "";
                }
                if (this.locationId == null)
                {
                    locationId = "";
                }
                if (this.empNo == null)
                {
                    empNo = "";
                }
                if (this.sex == null)
                {
                    sex = "";
                }
                if (this.language != null)
                {
                    language.Trim();
                }
                if (this.language == null || this.language == string.Empty || this.language == "")
                {
                    intStatus = -1;
                    str_message = "LANGUAGE_EMPTY";
                    return intStatus;
                }
                if (this.geo != null)
                {
                    geo = geo.Trim();
                }
                if (this.geo == null || this.geo == string.Empty || this.geo == "")
                {
                    intStatus = -1;
                    str_message = "GEO_EMPTY";
                    return intStatus;
                }
                if (this.mobileNo == null)
                {
                    mobileNo = "";
                }
                // Success is reported only after every required check passed; an exception leaves
                // -1 with an empty message.
                intStatus = 0;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return intStatus;
        }

        /// <summary>
        /// ValidateMail
        /// </summary>
        /// <param name="mailid"></param>
        /// <returns></returns>
        private bool ValidateMail(string mailid)
        {
            bool retVal = false;
            try
            {
                retVal = Regex.IsMatch(mailid, @"^(?("")("".+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$", RegexOptions.IgnoreCase);
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return retVal;
        }

        /// <summary>
        /// Returns true only when languageid parses as an integer and at least one portal_languages
        /// row has that locale_id. Text that does not parse, such as "en", returns false without
        /// touching the database. Because the id is parsed first, only the integer's digits reach
        /// the query text; for example "42" becomes "where locale_id=42".
        /// </summary>
        private bool ValidateLanguage(string languageid)
        {
            bool retVal = false;
            try
            {
                string strLanguageCount = string.Empty;
                int intLanguageCount = 0;
                int intLanguageId;
                if (!int.TryParse(languageid, out intLanguageId))
                {
                    return retVal;
                }
                // db.datadb and db.nolock are placed around the table name as given by the db
                // object.
                string strQuery = "select count(*) from " + db.datadb + " portal_languages " + db.nolock + " where locale_id=" + intLanguageId;
                db.GetSingleValue(strQuery, 0, ref strLanguageCount);
                // If the query fails and leaves the string empty, TryParse gives 0 and the check
                // returns false.
                int.TryParse(strLanguageCount, out intLanguageCount);
                if (intLanguageCount > 0)
                {
                    retVal = true;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return retVal;
        }

        /// <summary>
        /// Same pattern as ValidateLanguage against portal_geo.geo_index; the accepted ids are the
        /// geo_id values that GetTimeZoneOptions lists.
        /// </summary>
        private bool ValidateGeo(string geoid)
        {
            bool retVal = false;
            try
            {
                string strGeoCount = string.Empty;
                int intGeoCount = 0;
                int intGeoId;
                if (!int.TryParse(geoid, out intGeoId))
                {
                    return retVal;
                }
                string strQuery = "select count(*) from " + db.datadb + " portal_geo " + db.nolock + " where geo_index=" + intGeoId;
                db.GetSingleValue(strQuery, 0, ref strGeoCount);
                int.TryParse(strGeoCount, out intGeoCount);
                if (intGeoCount > 0)
                {
                    retVal = true;
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return retVal;
        }

        /// <summary>
        /// EscapeSqlValue
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// displayerror
        /// </summary>
        /// <param name="int_status"></param>
        /// <returns></returns>
        private string displayerror(int int_status)
        {
            user obj_user = null;
            string str_message = "";

            try
            {
                obj_user = new user();

                obj_user.db = obj_db;
                obj_user.loaduser(this.loggedinuser.user_kid);

                constants obj_const = new constants();

                obj_const.loadlanguage(obj_user.userculture, obj_db.serverconfig.installdir);

                str_message = obj_const.getstatustext(int_status);
                obj_const.Dispose();

                obj_user.Dispose();
                obj_user = null;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return str_message;
        }
        /// <summary>
        /// AddUser
        /// </summary>
        /// <param name="str_message"></param>
        /// <returns></returns>
        public int AddUser(out string str_message)
        {
            int int_status = -1;
            str_message = string.Empty;
            string str_userkid = string.Empty;
            user obj_user = new user();

            try
            {
                obj_user.db = db;
                userType = 4;
                geo = geo;

                // Runs before the regex and the lookups, so they never receive null; a missing
                // mail address is reported as MAILID_EMPTY, not as status 3.
                int_status = SetProperty(out str_message);
                if (int_status != 0)
                {
                    int_status = -1;
                    errorlogger.logmessage("Add User===>" + str_message);
                    return int_status;
                }
                // validating the email id
                bool checkMailId = ValidateMail(this.mailId);
                if (checkMailId == false)
                {
                    int_status = 3;
                    str_message = displayerror(int_status);
                    errorlogger.logmessage("Add User===>" + str_message);
                    return int_status;
                }
                bool checkLanguage = ValidateLanguage(this.language);
                if (checkLanguage == false)
                {
                    int_status = -1;
                    str_message = "LANGUAGE_INVALID";
                    errorlogger.logmessage("Add User===>" + str_message);
                    return int_status;
                }
                bool checkGeo = ValidateGeo(this.geo);
                if (checkGeo == false)
                {
                    int_status = -1;
                    str_message = "GEO_INVALID";
                    errorlogger.logmessage("Add User===>" + str_message);
                    return int_status;
                }

                // The generated password replaces any caller value in the password property and
                // goes to user.add; the mail carries a create-password link rather than this
                // value.
                password = GenerateRandomPassword();
                // str_userkid receives the new user's key, which sendmail puts into the JSON
                // payload and the link.
                int_status = obj_user.@add(this.domainName, this.loginName, this.password, this.mailId, this.fullName,
                                this.roleId, this.locationId, this.departmentId, this.dob, this.doj, this.empNo, this.sex,
                                this.language, this.geo, this.userType, this.db.tenantid, ref str_userkid);
                if (int_status == 0)
                {
                    int_status = sendmail(str_userkid, this.mailId, this.fullName, this.loginName);
                    if (int_status != 0)
                    {
                        return int_status;
                    }
                    // On the success path the code is replaced by 14, so callers of this method
                    // must treat 14 as the success result.
                    int_status = 14;
                    str_message = displayerror(int_status);
                    errorlogger.logmessage("Add User===>" + str_message);
                }
                else
                {
                    str_message = displayerror(int_status);
                    errorlogger.logmessage("Add User===>" + str_message);
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            finally
            {
                obj_user.Dispose();
                obj_user = null;
            }
            return int_status;
        }

        /// <summary>
        /// Builds a password whose length comes from the tenant password policy. If the stored
        /// length does not parse, length is 0 and the result is empty. The first four characters
        /// come from uppercase, lowercase, digits and specials in that order, so a length of 4 or
        /// more contains one of each. Later positions use a randomly chosen set. No character
        /// repeats, because a candidate already present is redrawn. With 73 distinct characters
        /// across the sets, the length must not exceed 73 for the redraw loop to finish.
        /// </summary>
        internal string GenerateRandomPassword()
        {
            passwordpolicy objpwdPolicy = null;
            objpwdPolicy = new passwordpolicy();
            objpwdPolicy.db = obj_db;
            objpwdPolicy.load();
            int length;
            int.TryParse(objpwdPolicy.length, out length);

            string upperCase = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            string lowerCase = "abcdefghijklmnopqrstuvwxyz";
            string digits = "1234567890";
            string specialChars = "!@#$%^&*()+";

            string[] characterSets = { upperCase, lowerCase, digits, specialChars };


            string strPassword = string.Empty;

            // Example for length 6: positions 0 to 3 give something like "Qe7#", and positions 4
            // and 5 each draw from a random set, such as "k" and "B".
            for (int i = 0; i < length; i++)
            {
                string passwordChar = string.Empty;
                string characterSet = string.Empty;
                do
                {
                    int setIndex;
                    // Indexes 0 to 3 map straight onto the four sets; from index 4 the set is
                    // picked at random.
                    if (i >= characterSets.Length)
                    {
                        setIndex = GetSecureRandomNumber(0, characterSets.Length);
                    }
                    else
                    {
                        setIndex = i;
                    }
                    characterSet = characterSets[setIndex];
                    int charIndex = GetSecureRandomNumber(0, characterSet.Length);
                    passwordChar = characterSet.ToCharArray()[charIndex].ToString();
                }
                while (strPassword.IndexOf(passwordChar) != -1);
                strPassword += passwordChar;
            }
            // The policy object is released only after the loop, because length is read from it
            // first.
            objpwdPolicy.Dispose(); objpwdPolicy = null;
            return strPassword;
        }

        /// <summary>
        /// GetSecureRandomNumber
        /// </summary>
        /// <param name="minValue"></param>
        /// <param name="maxValue"></param>
        /// <returns></returns>
        private static int GetSecureRandomNumber(int minValue, int maxValue)
        {
            uint range = (uint)(maxValue - minValue);
            if (range == 0)
            {
                return minValue;
            }
            // A new generator is created and disposed on every call; GenerateRandomPassword calls
            // this at least once per character.
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                byte[] buffer = new byte[4];
                uint limit = uint.MaxValue - (uint.MaxValue % range);
                uint value;
                do
                {
                    rng.GetBytes(buffer);
                    value = BitConverter.ToUInt32(buffer, 0);
                }
                while (value >= limit);
                return (int)(minValue + (value % range));
            }
        }

        /// <summary>
        /// EditUser
        /// </summary>
        /// <param name="str_message"></param>
        /// <returns></returns>
        public int EditUser(out string str_message)
        {
            int int_status = -1;
            str_message = string.Empty;
            user obj_user = new user();

            try
            {
                obj_user.db = db;

                int_status = obj_user.loaduser(this.userKid);
                if (obj_user.ifexists)
                {
                    int_status = SetProperty(obj_user);
                    bool checkMailId = ValidateMail(this.mailId);
                    if (checkMailId == false)
                    {
                        int_status = 3;
                        str_message = displayerror(int_status);
                        errorlogger.logmessage("Edit User===>" + str_message);
                        return int_status;
                    }
                    bool checkLanguage = ValidateLanguage(this.language);
                    if (checkLanguage == false)
                    {
                        int_status = -1;
                        str_message = "Language Invalid";
                        errorlogger.logmessage("Edit User===>" + str_message);
                        return int_status;
                    }
                    bool checkGeo = ValidateGeo(this.geo);
                    if (checkGeo == false)
                    {
                        int_status = -1;
                        str_message = "Timezone Invalid";
                        errorlogger.logmessage("Edit User===>" + str_message);
                        return int_status;
                    }
                    // SetProperty returns -1 only when it threw; then edit is skipped and the
                    // status text for -1 is returned.
                    if (int_status != -1)
                    {
                        int_status = obj_user.edit(fullName, mailId, locationId, departmentId, roleId, dob, doj, empNo, sex, language, geo, mobileNo);
                    }
                    if (int_status == 0)
                    {
                        str_message = displayerror(int_status);
                        errorlogger.logmessage("Edit User===>" + str_message);
                    }
                    else
                    {
                        str_message = displayerror(int_status);
                        errorlogger.logmessage("Edit User===>" + str_message);
                    }
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            finally
            {
                obj_user.Dispose();
                obj_user = null;
            }
            return int_status;
        }
        /// <summary>
        /// GetTimeZoneLanguageOptions
        /// </summary>
        /// <param name="geoDetails"></param>
        /// <returns></returns>
        public int GetTimeZoneLanguageOptions(out TimeZoneLanguageDetails geoDetails)
        {
            int int_status = -1;
            geoDetails = new TimeZoneLanguageDetails();
            DataSet ds_timezone_language = new DataSet();
            try
            {
                geoDetails.geo = GetTimeZoneOptions();
                geoDetails.language = GetLanguageOptions();
                int_status = 0;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return int_status;
        }
        /// <summary>
        /// GetLanguageOptions
        /// </summary>
        /// <returns></returns>
        public List<LanguageDetail> GetLanguageOptions()
            {
                List<LanguageDetail> lstLanguage = new List<LanguageDetail>();
                DataSet ds_language = new DataSet();
                try
                {
                    string strQuery = "select language_name,locale_id as language_id from " + obj_db.datadb + " portal_languages " + obj_db.nolock;
                    int int_status = db.GetDataSet(strQuery, out ds_language);
                    // Rows are read only when the query reported 0; if a table is missing, the
                    // index on Tables[0] throws and the error is logged.
                    if (int_status == 0 && ds_language.Tables != null)
                    {
                        for (int i = 0; i < ds_language.Tables[0].Rows.Count; i++)
                        {
                            LanguageDetail objLanguage = new LanguageDetail();
                            objLanguage.language_id = ds_language.Tables[0].Rows[i]["language_id"].ToString();
                            objLanguage.language_name = ds_language.Tables[0].Rows[i]["language_name"].ToString();
                            lstLanguage.Add(objLanguage);
                        }
                    }
                }
                catch (Exception ex)
                {
                    errorlogger.logerror(ex);
                }
                finally
                {
                    ds_language.Clear();
                    ds_language = null;
                }
                return lstLanguage;
        }
        /// <summary>
        /// GetTimeZoneOptions
        /// </summary>
        /// <returns></returns>
        public List<TimeZoneDetail> GetTimeZoneOptions()
            {
                List<TimeZoneDetail> lstTimeZone = new List<TimeZoneDetail>();
                DataSet ds_geo = new DataSet();
                try
                {
                    string strQuery = "select (portal_geo.geo_display + ' ' + portal_geo.geo_place) as geo_name,geo_index as geo_id from " + obj_db.datadb + " portal_geo " + obj_db.nolock;
                    int int_status = db.GetDataSet(strQuery, out ds_geo);
                    if (int_status == 0 && ds_geo.Tables != null)
                    {
                        for (int i = 0; i < ds_geo.Tables[0].Rows.Count; i++)
                        {
                            TimeZoneDetail objTimeZone = new TimeZoneDetail();
                            objTimeZone.geo_id = ds_geo.Tables[0].Rows[i]["geo_id"].ToString();
                            objTimeZone.geo_name = ds_geo.Tables[0].Rows[i]["geo_name"].ToString();
                            lstTimeZone.Add(objTimeZone);
                        }
                    }
                }
                catch (Exception ex)
                {
                    errorlogger.logerror(ex);
                }
                finally
                {
                    ds_geo.Clear();
                    ds_geo = null;
                }
                return lstTimeZone;
            }

        /// <summary>
        /// ActivateUser
        /// </summary>
        /// <param name="str_message"></param>
        /// <returns></returns>
        public int ActivateUser(out string str_message)
        {
            int int_status = -1;
            user obj_user = new user();
            str_message = string.Empty;
            try
            {
                obj_user.db = db;
                if (useridList != null && useridList.Count > 0)
                {

                    foreach (string user_kid in useridList)
                    {
                        string userid = string.Empty;
                        if (user_kid != null)
                        {
                            userid = user_kid.Trim();
                        }
                        if (userid == null || userid == string.Empty || userid == "")
                        {
                            int_status = -1;
                            str_message = "Empty value in useridList";
                            return int_status;
                        }
                        int_status = obj_user.activateuser(user_kid);
                        if (int_status != 0)
                        {
                            str_message = displayerror(int_status);
                            str_message = "Error occured while activate the user " + user_kid + " Error:" + str_message;
                            return int_status;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            finally
            {
                obj_user.Dispose();
                obj_user = null;
            }
            return int_status;
        }
        /// <summary>
        /// DeactivateUser
        /// </summary>
        /// <param name="str_message"></param>
        /// <returns></returns>
        public int DeactivateUser(out string str_message)
        {
            int int_status = -1;
            user obj_user = new user();
            str_message = string.Empty;
            try
            {
                obj_user.db = db;
                if (useridList != null && useridList.Count > 0)
                {

                    foreach (string user_kid in useridList)
                    {
                        string userid = string.Empty;
                        if (user_kid != null)
                        {
                            userid = user_kid.Trim();
                        }
                        if (userid == null || userid == string.Empty || userid == "")
                        {
                            int_status = -1;
                            str_message = "Empty value in useridList";
                            return int_status;
                        }
                        int_status = obj_user.deactivateuser(user_kid);
                        if (int_status != 0)
                        {
                            str_message = displayerror(int_status);
                            str_message = "Error occured while deactivate the user " + user_kid + " Error:" + str_message;
                            return int_status;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            finally
            {
                obj_user.Dispose();
                obj_user = null;
            }
            return int_status;
        }

        /// <summary>
        /// UnlockUser
        /// </summary>
        /// <param name="str_message"></param>
        /// <returns></returns>
        public int UnlockUser(out string str_message)
        {
            int int_status = -1;
            user obj_user = new user();
            str_message = string.Empty;
            try
            {
                obj_user.db = db;
                if (useridList != null && useridList.Count > 0)
                {

                    foreach (string user_kid in useridList)
                    {
                        string userid = string.Empty;
                        if (user_kid != null)
                        {
                            userid = user_kid.Trim();
                        }
                        if (userid == null)
                        {
                            int_status = -1;
                            str_message = "Empty value in useridList";
                            return int_status;
                        }
                        int_status = obj_user.loaduser(user_kid);
                        if (!obj_user.ifexists)
                        {
                            int_status = 27;
                            str_message = displayerror(int_status);
                            str_message = "Error occured while loading the user " + user_kid + " Error:" + str_message;
                            return int_status;
                        }
                        int_status = obj_user.unlockuser(user_kid);
                        if (int_status != 0)
                        {
                            str_message = displayerror(int_status);
                            str_message = "Error occured while unlock the user " + user_kid + " Error:" + str_message;
                            return int_status;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            finally
            {
                obj_user.Dispose();
                obj_user = null;
            }
            return int_status;
        }

        /// <summary>
        /// LockUser
        /// </summary>
        /// <param name="str_message"></param>
        /// <returns></returns>
        public int LockUser(out string str_message)
        {
            int int_status = -1;
            user obj_user = new user();
            str_message = string.Empty;
            try
            {
                obj_user.db = db;
                if (useridList != null && useridList.Count > 0)
                {

                    foreach (string user_kid in useridList)
                    {
                        string userid = string.Empty;
                        if (user_kid != null)
                        {
                            userid = user_kid.Trim();
                        }
                        if (userid == null)
                        {
                            int_status = -1;
                            str_message = "Empty value in useridList";
                            return int_status;
                        }
                        int_status = obj_user.loaduser(user_kid);
                        if (!obj_user.ifexists)
                        {
                            int_status = 27;
                            str_message = displayerror(int_status);
                            str_message = "Error occured while unlock the user " + user_kid + " Error:" + str_message;
                            return int_status;
                        }
                        int_status = obj_user.lockuser(user_kid);
                        if (int_status != 0)
                        {
                            str_message = displayerror(int_status);
                            str_message = "Error occured while unlock the user " + user_kid + " Error:" + str_message;
                            return int_status;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            finally
            {
                obj_user.Dispose();
                obj_user = null;
            }
            return int_status;
        }

        /// <summary>
        /// TenantUserCount
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        public int TenantUserCount(out string count)
        {
            count = "0";
            int int_status = -1;
            try
            {
                string strQuery = "select count(*) from " + obj_db.datadb + " portal_user " + obj_db.nolock + " where tenant_id='" + EscapeSqlValue(loggedinuser.tenantid) + "' and kusertype!='1'";
                int_status = obj_db.GetSingleValue(strQuery, 0, ref count);
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return int_status;
        }

        /// <summary>
        /// TenantActiveUserCount
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        public int TenantActiveUserCount(out string count)
        {
            count = "0";
            int int_status = -1;
            try
            {
                string strQuery = "select count(*) from " + obj_db.datadb + " portal_user " + obj_db.nolock + " where tenant_id='" + EscapeSqlValue(loggedinuser.tenantid) + "' and user_isactivated=1  and kusertype!='1'";
                int_status = obj_db.GetSingleValue(strQuery, 0, ref count);
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return int_status;
        }

        /// <summary>
        /// TenantDeActiveUserCount
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        public int TenantDeActiveUserCount(out string count)
        {
            count = "0";
            int int_status = -1;
            try
            {
                string strQuery = "select count(*) from " + obj_db.datadb + " portal_user " + obj_db.nolock + " where tenant_id='" + EscapeSqlValue(loggedinuser.tenantid) + "' and user_isactivated <> 1 ";
                int_status = obj_db.GetSingleValue(strQuery, 0, ref count);
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return int_status;
        }

        /// <summary>
        /// TenantLockedUserCount
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        public int TenantLockedUserCount(out string count)
        {
            count = "0";
            int int_status = -1;
            try
            {
                string strQuery = "select count(*) from " + obj_db.datadb + " portal_user " + obj_db.nolock + " where tenant_id='" + EscapeSqlValue(loggedinuser.tenantid) + "' and user_locked=3 ";
                int_status = obj_db.GetSingleValue(strQuery, 0, ref count);
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return int_status;
        }

        /// <summary>
        /// CreatePasswordPolicy
        /// </summary>
        /// <param name="passwordPolicyParam"></param>
        /// <returns></returns>
        public response<PasswordPolicy> CreatePasswordPolicy(PasswordPolicy passwordPolicyParam)
        {
            response<PasswordPolicy> objResponse = new response<PasswordPolicy>();
            passwordpolicy objPwdPolicy = new passwordpolicy();
            string passwordExpiry = string.Empty;
            string passwordHistory = string.Empty;
            string passwordLength = string.Empty;
            string alphaNumeric = string.Empty;
            string specialCharacter = string.Empty;
            string upperCase = string.Empty;
            string incorrectPwdAttempt = string.Empty;
            string pwdResetAttempts = string.Empty;
            int int_status = -1;
            try
            {
                passwordExpiry = passwordPolicyParam.passwordExpiry;
                passwordHistory = passwordPolicyParam.passwordHistory;
                passwordLength = passwordPolicyParam.passwordLength;
                // Example: " on " becomes "ON" and sets "1"; "off" or "" leaves the value empty.
                if (passwordPolicyParam.alphaNumeric.Trim().ToUpper() == "ON")
                {
                    alphaNumeric = "1";
                }
                if (passwordPolicyParam.specialCharacter.Trim().ToUpper() == "ON")
                {
                    specialCharacter = "1";
                }
                if (passwordPolicyParam.upperCase.Trim().ToUpper() == "ON")
                {
                    upperCase = "1";
                }
                incorrectPwdAttempt = passwordPolicyParam.incorrectPwdAttempt;
                pwdResetAttempts = passwordPolicyParam.pwdResetAttempts;
                objPwdPolicy.db = obj_db;
                objPwdPolicy.load();
                if (objPwdPolicy.ifexists == true)
                {
                    int_status = objPwdPolicy.edit(passwordExpiry, passwordHistory, passwordLength, alphaNumeric, upperCase, specialCharacter, incorrectPwdAttempt, pwdResetAttempts);
                    if (int_status == 0)
                    {
                        objResponse.errormessage = "Password policy added successfully";
                        objResponse.requeststatus = Artwork.status.success;
                    }
                    else
                    {
                        objResponse.errormessage = "Error occured while adding password policy";
                        objResponse.requeststatus = Artwork.status.failed;
                    }
                }
                else
                {
                    int_status = objPwdPolicy.add(passwordExpiry, passwordHistory, passwordLength, alphaNumeric, upperCase, specialCharacter, incorrectPwdAttempt, pwdResetAttempts);
                    if (int_status == 0)
                    {
                        objResponse.errormessage = "Password policy added successfully";
                        objResponse.requeststatus = Artwork.status.success;
                    }
                    else
                    {
                        objResponse.errormessage = "Error occured while adding password policy";
                        objResponse.requeststatus = Artwork.status.failed;
                    }
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, ex.StackTrace);
                objResponse.errormessage = "Error occured while adding password policy";
                objResponse.requeststatus = Artwork.status.failed;
            }
            finally
            {
                objPwdPolicy.Dispose();
                objPwdPolicy = null;
            }
            return objResponse;
        }
        /// <summary>
        /// GetPasswordPolicy
        /// </summary>
        /// <returns></returns>
        public response<PasswordPolicy> GetPasswordPolicy()
        {
            response<PasswordPolicy> objResponse = new response<PasswordPolicy>();
            string passwordExpiry = string.Empty;
            string passwordHistory = string.Empty;
            string passwordLength = string.Empty;
            string alphaNumeric = string.Empty;
            string specialCharacter = string.Empty;
            string upperCase = string.Empty;
            string incorrectPwdAttempt = string.Empty;
            string pwdResetAttempts = string.Empty;
            string strCount = string.Empty;
            int intCount = 0;
            PasswordPolicy objPasswordPolicy = null;
            DataSet ds = null;
            string strQuery = string.Empty;
            try
            {
                // Uses obj_db.tenantid, while the tenant counts use loggedinuser.tenantid.
                strQuery = "select count(tenant_id) from " + obj_db.datadb + "portal_passwordpolicy " + obj_db.nolock + " where tenant_id='" + EscapeSqlValue(obj_db.tenantid) + "'";
                obj_db.GetSingleValue(strQuery, 0, ref strCount);
                int.TryParse(strCount, out intCount);
                if (intCount > 0)
                {
                    strQuery = "select * from " + obj_db.datadb + "portal_passwordpolicy " + obj_db.nolock + " where tenant_id='" + EscapeSqlValue(obj_db.tenantid) + "'";
                    obj_db.GetDataSet(strQuery, out ds);
                    if (ds != null && ds.Tables[0].Rows.Count > 0)
                    {
                        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                        {
                            objPasswordPolicy = new PasswordPolicy();
                            if (ds.Tables[0].Rows[i]["tenant_id"].ToString() == obj_db.tenantid)
                            {
                                objPasswordPolicy.passwordExpiry = ds.Tables[0].Rows[i]["password_expirein"].ToString();
                                objPasswordPolicy.passwordHistory = ds.Tables[0].Rows[i]["password_history"].ToString();
                                objPasswordPolicy.passwordLength = ds.Tables[0].Rows[i]["password_length"].ToString();
                                objPasswordPolicy.alphaNumeric = ds.Tables[0].Rows[i]["password_alphanumeric"].ToString();
                                objPasswordPolicy.specialCharacter = ds.Tables[0].Rows[i]["password_special"].ToString();
                                objPasswordPolicy.upperCase = ds.Tables[0].Rows[i]["password_uppercase"].ToString();
                                objPasswordPolicy.incorrectPwdAttempt = ds.Tables[0].Rows[i]["password_incorrect"].ToString();
                                objPasswordPolicy.pwdResetAttempts = ds.Tables[0].Rows[i]["pwd_reset_attempt"].ToString();
                            }
                        }
                        if (objPasswordPolicy != null)
                        {
                            objResponse.data = objPasswordPolicy;
                            objResponse.requeststatus = Artwork.status.success;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex, ex.StackTrace);
                objResponse.errormessage = "Error occured while adding password policy";
                objResponse.requeststatus = Artwork.status.failed;
            }
            finally
            {
                objPasswordPolicy = null;
                if (ds != null)
                {
                    ds.Dispose();
                }
                ds = null;
            }
            return objResponse;
        }
        /// <summary>
        /// ChangePassword
        /// </summary>
        /// <param name="password"></param>
        /// <param name="str_message"></param>
        /// <returns></returns>
        public int ChangePassword(PasswordChange password, out string str_message)
        {
            int int_status = -1;
            str_message = string.Empty;
            user obj_user = new user();
            try
            {
                obj_user.db = db;
                if (password.userKid != null)
                {
                    password.userKid = password.userKid.Trim();
                }
                if (password.userKid == null || password.userKid == "" || password.userKid == string.Empty)
                {
                    str_message = "Userkid is empty";
                    errorlogger.logmessage("ChangePassword===>" + str_message);
                    return int_status;
                }
                // Both a missing user and a nonzero load status are reported as 27, so the caller
                // cannot tell them apart.
                int_status = obj_user.loaduser(password.userKid);
                if (!obj_user.ifexists || int_status != 0)
                {
                    int_status = 27;
                    str_message = displayerror(int_status);
                    errorlogger.logmessage("ChangePassword===>" + str_message);
                    return int_status;
                }

                if (password.password != null)
                {
                    password.password = password.password.Trim();
                }
                if (password.password == null || password.password == "" || password.password == string.Empty)
                {
                    int_status = -1;
                    str_message = "Password is empty";
                    errorlogger.logmessage("ChangePassword===>" + str_message);
                    return int_status;
                }
                int_status = obj_user.updatepassword(password.userKid, password.password);
                str_message = displayerror(int_status);
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            finally
            {
                obj_user.Dispose();
                obj_user = null;
            }
            return int_status;
        }

        /// <summary>
        /// ConvertDateFormat
        /// </summary>
        /// <param name="ipDate"></param>
        /// <param name="ipFormat"></param>
        /// <param name="opFormat"></param>
        /// <param name="opDate"></param>
        /// <returns></returns>
        public int ConvertDateFormat(string ipDate, string ipFormat, string opFormat, out string opDate)
        {
            TenantConfig objconfig = new TenantConfig();
            int intStatus = -1;
            opDate = string.Empty;
            string strTimeZoneName = string.Empty;
            try
            {
                CultureInfo loadculture = new CultureInfo(loggedinuser.userculture);
                DateTime dateTime;
                dateTime = default(DateTime);
                // The tenant configuration is loaded before any parsing because its utcFlag
                // decides whether the label is appended.
                objconfig.LoadTenantConfiguration(db);
                if (ipDate != null && ipDate != "")
                {
                    if (!DateTime.TryParseExact(ipDate, ipFormat, loadculture, DateTimeStyles.None, out dateTime))
                    {
                        errorlogger.logmessage("Error while converting date");
                        opDate = ipDate;
                        return intStatus;
                    }
                    if (opFormat == string.Empty)
                    {
                        opFormat = db.serverconfig.getnodevalue("uidateformat");
                    }
                    // The offset is added to the parsed value, for example 10:00 with an offset of
                    // +05:30 becomes 15:30.
                    TimeSpan ts = loggedinuser.gettimezone();
                    dateTime = dateTime.Add(ts);
                    ipDate = dateTime.ToString(opFormat);
                    obj_loggedinuser.gettimezone();
                    if (objconfig.utcFlag == 1)
                    {
                        // Builds the label by removing "(", inserting a space after the third
                        // character and removing ")", so "(UTC+05:30)" becomes "UTC +05:30". Text
                        // shorter than three characters after the first removal makes Insert
                        // throw, and the error is logged.
                        strTimeZoneName = obj_loggedinuser.geo_display.ToString();
                        strTimeZoneName = strTimeZoneName.Replace("(", "");
                        strTimeZoneName = strTimeZoneName.Insert(3, " ");
                        strTimeZoneName = strTimeZoneName.Replace(")", "");
                        if (strTimeZoneName == "UTC")
                        {
                            strTimeZoneName = "UTC 00:00";
                        }
                        opDate = ipDate + ", " + strTimeZoneName;
                    }
                    else
                    {
                        opDate = ipDate;
                    }
                }
                loadculture = null;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return intStatus;

        }

        /// <summary>
        /// ConvertDateFormat
        /// </summary>
        /// <param name="ipDate"></param>
        /// <param name="inputFormat"></param>
        /// <param name="opDate"></param>
        /// <returns></returns>
        public int ConvertDateFormat(string ipDate, InputDateFormat inputFormat, out string opDate)
        {
            TenantConfig objconfig = new TenantConfig();
            int intStatus = -1;
            opDate = string.Empty;
            string strTimeZoneName = string.Empty;
            try
            {
                CultureInfo loadCulture = new CultureInfo(loggedinuser.userculture);
                DateTime dateTime;
                dateTime = default(DateTime);
                string strInputDate = string.Empty;
                string strFormat = string.Empty;
                DateTimeFormatInfo dtfiUS = new DateTimeFormatInfo();
                dtfiUS.LongDatePattern = "dd-MMM-yyyy HH:mm tt";
                dtfiUS.ShortDatePattern = "dd-MMM-yyyy";
                List<string> dateFormat = new List<string>();
                if (inputFormat == InputDateFormat.jsondateformat)
                {
                    dateFormat.Add("d/M/yyyy");
                    dateFormat.Add("d/M/yyyy h:mm");
                    dateFormat.Add("d/M/yyyy H:mm");
                    dateFormat.Add("d/M/yyyy h:mm tt");
                    dateFormat.Add("d/M/yyyy H:mm tt");
                    dateFormat.Add("d/M/yyyy h:mm:ss");
                    dateFormat.Add("d/M/yyyy H:mm:ss");
                    dateFormat.Add("d/M/yyyy h:mm:ss tt");
                    dateFormat.Add("d/M/yyyy H:mm:ss tt");
                    dateFormat.Add("M/d/yyyy");
                    dateFormat.Add("M/d/yyyy h:mm");
                    dateFormat.Add("M/d/yyyy H:mm");
                    dateFormat.Add("M/d/yyyy h:mm tt");
                    dateFormat.Add("M/d/yyyy H:mm " +
                        "tt");
                    dateFormat.Add("M/d/yyyy h:mm:ss");
                    dateFormat.Add("M/d/yyyy H:mm:ss");
                    dateFormat.Add("M/d/yyyy h:mm:ss tt");
                    dateFormat.Add("M/d/yyyy H:mm:ss tt");

                }
                else if (inputFormat == InputDateFormat.isodateformat)
                {
                    dateFormat.Add("M/d/yyyy");
                    dateFormat.Add("M/d/yyyy h:mm");
                    dateFormat.Add("M/d/yyyy H:mm");
                    dateFormat.Add("M/d/yyyy h:mm tt");
                    dateFormat.Add("M/d/yyyy H:mm tt");
                    dateFormat.Add("M/d/yyyy h:mm:ss");
                    dateFormat.Add("M/d/yyyy H:mm:ss");
                    dateFormat.Add("M/d/yyyy h:mm:ss tt");
                    dateFormat.Add("M/d/yyyy H:mm:ss tt");
                    dateFormat.Add("d/M/yyyy");
                    dateFormat.Add("d/M/yyyy h:mm");
                    dateFormat.Add("d/M/yyyy H:mm");
                    dateFormat.Add("d/M/yyyy h:mm tt");
                    dateFormat.Add("d/M/yyyy H:mm tt");
                    dateFormat.Add("d/M/yyyy h:mm:ss");
                    dateFormat.Add("d/M/yyyy H:mm:ss");
                    dateFormat.Add("d/M/yyyy h:mm:ss tt");
                    dateFormat.Add("d/M/yyyy H:mm:ss tt");
                }
                objconfig.LoadTenantConfiguration(db);
                if (ipDate != null && ipDate != "")
                {
                    if (inputFormat == InputDateFormat.isodateformat)
                    {
                        strFormat = db.serverconfig.getnodevalue("isodateformat");
                    }
                    else if (inputFormat == InputDateFormat.jsondateformat)
                    {
                        strFormat = db.serverconfig.getnodevalue("jsondateformat");
                    }
                    // Whatever the mode, the output pattern used below is the server's
                    // uidateformat value.
                    strFormat = db.serverconfig.getnodevalue("uidateformat");
                    foreach (string format in dateFormat)
                    {
                        // Every pattern in the list is tried; after a match, ipDate holds the
                        // formatted output, so the remaining patterns are tried against that new
                        // text rather than the original input.
                        if (DateTime.TryParseExact(ipDate, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime))
                        {
                            TimeSpan ts = loggedinuser.gettimezone();
                            dateTime = dateTime.Add(ts);
                            ipDate = dateTime.ToString(strFormat);
                            obj_loggedinuser.gettimezone();
                            if (objconfig.utcFlag == 1)
                            {
                                strTimeZoneName = obj_loggedinuser.geo_display.ToString();
                                strTimeZoneName = strTimeZoneName.Replace("(", "");
                                strTimeZoneName = strTimeZoneName.Insert(3, " ");
                                strTimeZoneName = strTimeZoneName.Replace(")", "");
                                if (strTimeZoneName == "UTC")
                                {
                                    strTimeZoneName = "UTC 00:00";
                                }
                                opDate = ipDate + ", " + strTimeZoneName;
                            }
                            else
                            {
                                opDate = ipDate;
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Logs the stack trace, then the message with the input date (already replaced if
                // a pattern had matched), then the exception itself.
                errorlogger.logerror(ex, "ConvertDateFormat :: " + ex.StackTrace);
                errorlogger.logerror(ex, "ConvertDateFormat :: " + ex.Message + "Input date :: " + ipDate);
                errorlogger.logerror(ex);
            }
            return intStatus;

        }

        /// <summary>
        /// sendmail
        /// </summary>
        /// <param name="userKid"></param>
        /// <param name="mailId"></param>
        /// <param name="fullName"></param>
        /// <param name="loginName"></param>
        /// <returns></returns>
        private int sendmail(string userKid, string mailId, string fullName, string loginName)
        {
            user obj_user = null;
            string mailsendor = "";
            string strquery = "";
            string emailtemplate = "";
            string content = string.Empty;
            string link = string.Empty;
            int intStatus = -1;
            string str_userkid = string.Empty;
            string str_message = string.Empty;
            string jsondata = "";
            string enc = string.Empty;
            string hashkey = string.Empty;
            string CMSUrl = string.Empty;
            string subject = "";
            string userAddedText = "";
            string worldsFirstMAText = "";
            string pleaseText = "";
            string loginText = "";
            string linkText = "";
            string wwwWebsiteText = "";
            string userNameText = "";
            string happyArtworkText = "";
            string clickHereText = "";
            string createPasswordLink = "";

            try
            {
                // Loads the user language resources for the db locale from the install directory;
                // the getvalue calls below read from it.
                obj_language = new Fendetec.Util.language("user_lang", this.obj_db.serverconfig.installdir + "\\languages\\user\\", this.obj_db.locale);
                // loadadminuser fills obj_user by reference; that user becomes the email's
                // logged-in user and is disposed once the mail is queued.
                this.obj_loggedinuser.loadadminuser(ref obj_user);

                // Get Mail Sendor from Server Config file
                mailsendor = this.obj_db.serverconfig.getnodevalue("mailsendor");
                // Reads only the first column of the first row for the fixed template id; if no
                // row matches, emailtemplate stays empty and the replacements below have nothing
                // to fill.
                strquery = "select message_body from " + this.obj_db.datadb + " portal_msg_email_template " + obj_db.nolock + "  where template_id='" + "001CV1BTQ1XMTIWMD7BW2KZJG82DB4" + "'";
                this.obj_db.GetSingleValue(strquery, 0, ref emailtemplate);

                // Login page address with the company id, shown in the mail under the configured
                // website text.
                string href = this.obj_db.serverconfig.weburi + "/" + this.obj_db.serverconfig.getnodevalue("virtualfolder") + this.obj_db.serverconfig.getnodevalue("mafolderpath") + "/login/login.aspx" + "?companyid=" + this.obj_db.companyid;
                subject = obj_language.getvalue("USER_SUBJECT");
                userAddedText = obj_language.getvalue("USER_WELCOME");
                worldsFirstMAText = obj_language.getvalue("USER_WORLDSFIRSTMA");
                pleaseText = obj_language.getvalue("USER_PLEASE");
                loginText = obj_language.getvalue("USER_LOGIN");
                linkText = obj_language.getvalue("USER_LINK");
                wwwWebsiteText = obj_language.getvalue("USER_URL");
                userNameText = obj_language.getvalue("USER_USERID");
                string passwordText = obj_language.getvalue("USER_PSWD");
                happyArtworkText = obj_language.getvalue("USER_HAPPYARTWORK");
                createPasswordLink = obj_language.getvalue("USER_PSWD_LINK");
                string clickHereTocreatepassword = obj_language.getvalue("USER_CREATE_PSWD");

                // Payload that identifies the new user and the moment the link was made; link_date
                // uses local server time.
                var objUserPasswordChange = new UserPasswordChange()
                {
                    user_kid = userKid,
                    user_emailID = mailId,
                    tenantID = this.obj_db.serverconfig.tenantid,
                    link_date = System.DateTime.Now
                };
                jsondata = JsonConvert.SerializeObject(objUserPasswordChange);
                Fendetec.Security.password pwd = new Fendetec.Security.password();
                pwd.createpassword(jsondata, ref enc);
                // The hash is taken from the plain JSON, not from the createpassword output, and
                // travels beside it in the link as the h parameter.
                hashkey = CalculateMD5Hash(jsondata);

                link = link + this.obj_db.serverconfig.weburi + this.obj_db.serverconfig.virtualfolderpath + "/login/resetpassword.aspx?data=";
                // enc is URL-encoded because it sits in a query string, where characters such as +
                // or & would otherwise change how the parameters are read.
                link += System.Web.HttpUtility.UrlEncode(enc);
                link = link + "&h=" + hashkey;
                link = link + "&companyid=" + this.obj_db.companyid;
                link += "&firstlogin=true";
                link = link + "&tenantid=" + this.obj_db.tenantid;
                link = link + "&kid=" + userKid;
                // HTML body placed into the template's {content} slot; loginName is shown as the
                // user id, and the create-password link is the clickable text at the end.
                content = "<br/>" +
                    userAddedText + " " + "<b>ManageArtworks</b> - " + worldsFirstMAText + "<br/><br/>" +
                    pleaseText + " " + "<b>" + loginText + "</b> " + linkText + "<br/><br/>" +
                    "<b>" +
                    "&nbsp;&nbsp;&nbsp;&nbsp;" +
                    wwwWebsiteText + " " +
                    "</b>" +
                    "<a href=" + href + ">" +
                    this.obj_db.serverconfig.getnodevalue("website") + "</a>" +
                    "<br>" +
                    "<b>" +
                    "&nbsp;&nbsp;&nbsp;&nbsp;" +
                    userNameText + " " +
                    "</b>" + loginName + "<br/>" +
                    "<br/>" + "&nbsp;&nbsp;&nbsp;&nbsp;" +
                    "<b>" + createPasswordLink + "&nbsp;&nbsp;" + "</b>" +
                    "<a href=" +
                        "\"" + link + "\"" +
                        ">" + "<u>" + clickHereTocreatepassword + "</u>" + "</a>" +
                    "<br/><br/>" +
                    happyArtworkText +
                    "</p>";

                // Replace title,content and users in email template
                string message_body = emailtemplate;
                // Each Replace swaps every exact, case-sensitive occurrence, and a placeholder
                // missing from the template is simply not filled.
                message_body = message_body.Replace("{title}", "");
                string greetingText = "Hello";
                message_body = message_body.Replace("{users}", greetingText + " " + fullName + ",");
                message_body = message_body.Replace("{heading}", "");
                message_body = message_body.Replace("{content}", content);
                message_body = message_body.Replace("{FREE_TOCONTACT}", "Please feel free to contact us at");
                message_body = message_body.Replace("{FURTHER_HELP}", "if you need further help.");
                message_body = message_body.Replace("{ManageArtworks Team}", "ManageArtworks Team.");
                message_body = message_body.Replace("{HELPLINK}", "Please click here for accessing ManageArtworks Help Center");

                // send mail
                Fendetec.Messaging.email obj_email = new Fendetec.Messaging.email();
                obj_email.db = this.obj_db;
                obj_email.loggedinuser = obj_user;
                // str_message here is local, so any text email.add returns does not reach AddUser;
                // only the status code does.
                intStatus = obj_email.add(mailId, subject, message_body, mailsendor, "", "", "", ref str_message);
                obj_email.Dispose();
                obj_user.Dispose();
                obj_user = null;
            }
            catch (Exception ex)
            {
                obj_db.logerror(ex, "Fendetec.Security.user.sendmail", "");
            }
            return intStatus;
        }

        /// <summary>
        /// CalculateMD5Hash
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private static string CalculateMD5Hash(string input)
        {
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] hashbt = md5.ComputeHash(inputBytes);
            StringBuilder sbuild = new StringBuilder();
            for (int i = 0; i < hashbt.Length; i++)
            {
                sbuild.Append(hashbt[i].ToString("X2"));
            }
            return sbuild.ToString();
        }

        /// <summary>
        /// GetUserAddedDate
        /// </summary>
        public string GetUserAddedDate()
        {
            string strQuery = string.Empty;
            string strResult = string.Empty;
            try
            {
                strQuery = "select user_addeddate from " + obj_db.sessiondb + "portal_user " + obj_db.nolock + " where user_kid='" + EscapeSqlValue(obj_loggedinuser.user_kid) + "'";
                obj_db.GetSingleValue(strQuery, 0, ref strResult);
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return strResult;
        }

        #region dispose
        /// <summary>
        /// Only this flag is tracked; neither Dispose overload releases any resource, and once the
        /// flag is set later calls have no effect.
        /// </summary>
        private bool IsDisposed;
        protected virtual void Dispose(bool disposedStatus)
        {
            if (!IsDisposed)
            {
                if (disposedStatus == true)
                {
                    IsDisposed = true;
                }
            }
        }
        public virtual void Dispose()
        {
            Dispose(true);
            // Take yourself off the Finalization queue
            // to prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Calls Dispose(false), which leaves the flag unchanged; Dispose suppresses this call once
        /// it has run.
        /// </summary>
        ~UserJson()
        {
            Dispose(false);
        }

        #endregion
    }
}
