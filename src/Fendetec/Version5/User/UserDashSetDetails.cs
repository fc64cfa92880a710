/*
 * Data-transfer shapes for user administration. They cover dashboard user counts, time zone and
 * language choices, password policy settings, a password-change request, and a user profile with
 * its collections, audit entries and security objects. Nearly every value is a string, and only
 * the active and locked profile flags are booleans. Classes holding lists create them in their
 * constructors, so callers can add items straight away.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;

using Fendetec.Application;
using Fendetec.Security;
using Fendetec.Util;

namespace Fendetec.Version5.User
{
    #region UserDashBoard

    /// <summary>
    /// Counts are carried as strings. Nothing here parses them or checks that they add up.
    /// </summary>
    public class UserDashboard
    {
        public string usercount { get; set; }
        public string activeusercount { get; set; }
        public string deactiveusercount { get; set; }
        public string lockusercount { get; set; }
    }

    #endregion UserDashBoard

    #region TimeZone

    public class TimeZoneLanguageDetails
    {
        public List<TimeZoneDetail> geo { get; set; }
        public List<LanguageDetail> language { get; set; }

        /// <summary>
        /// Creates both lists empty, so serialisers and callers never meet a null list on a new
        /// instance.
        /// </summary>
        public TimeZoneLanguageDetails()
        {
            geo = new List<TimeZoneDetail>();
            language = new List<LanguageDetail>();
        }
    }

    public class TimeZoneDetail
    {
        public string geo_id { get; set; }
        public string geo_name { get; set; }
    }

    public class LanguageDetail
    {
        public string language_id { get; set; }
        public string language_name { get; set; }
    }
    #endregion TimeZone

    #region PasswordPolicy
    /// <summary>
    /// Each policy setting is a string. Turning it into a number or flag is left to the code
    /// reading it.
    /// </summary>
    public class PasswordPolicy
    {
        public string passwordExpiry { get; set; }
        public string passwordHistory { get; set; }
        public string passwordLength { get; set; }
        public string alphaNumeric { get; set; }
        public string specialCharacter { get; set; }
        public string upperCase { get; set; }
        public string incorrectPwdAttempt { get; set; }
        public string pwdResetAttempts { get; set; }
    }
    #endregion PasswordPolicy

    #region PasswordChange
    public class PasswordChange
    {
        public string userKid { get; set; }
        public string password { get; set; }
    }
    #endregion PasswordChange

    #region Profile
    public class ProfileUserDetails
    {
        public string userName { get; set; }
        public string loginName { get; set; }
        public string emailId { get; set; }
        public string timeZone { get; set; }
        public string language { get; set; }
        public bool isActive { get; set; }
        public bool isLocked { get; set; }
        /// <summary>
        /// The format of this timestamp is set by whoever fills it.
        /// </summary>
        public string lastSuccessfulLogin { get; set; }
    }
    #endregion Profile

    #region Profile - Collection
    public class ProfileCollectionDetails
    {
        public string attributeName { get; set; }
        public List<string> collectionName { get; set; }

        /// <summary>
        /// Creates the list empty so names can be added under one attribute without a null check.
        /// </summary>
        public ProfileCollectionDetails()
        {
            collectionName = new List<string>();
        }
    }
    #endregion Profile - Collection

    #region Profile - Audit
    public class ProfileAuditDetails
    {
        public string activityKey { get; set; }
        public string activityName { get; set; }
        public string activityDate { get; set; }
    }
    #endregion Profile - Audit

    #region Profile - Security
    public class ProfileSecurityDetails
    {
        public string securityObjectType { get; set; }
        public string securityObjectName { get; set; }
        public string securityLevel { get; set; }
    }
    #endregion Profile - Security
}
