/*
 * Drives the sign-in page through a Browser and checks the redirect, the page text or the database
 * rows that each outcome leaves. The outcomes are success, first sign-in, sign-out, unknown user,
 * deactivated user, lockout after wrong passwords and the tenant licence limit. AddUser makes
 * extra users by copying the password and history rows of user U0002, so each new user signs in
 * with that user's password. The licence test restores the tenant row in a finally block, because
 * every test in the collection shares one database.
 */
using System;
using Xunit;

namespace Fendetec.Tests
{
    /// <summary>J1 sign in, J5 sign out, and the status codes of sign-in.</summary>
    [Collection("site")]
    public class SignInTests
    {
        /// <summary>A user of tenant T0001 with jsmith's password (User@1234) and password history.</summary>
        internal static void AddUser(string kid, string login, int kusertype, int activated = 1, int passwordAgeDays = 0)
        {
            // The insert … select copies the stored password of U0002. password_setdate is set
            // passwordAgeDays days before now, and the mail address is the login followed by a
            // fixed domain. The SQL uses || for concatenation and datetime() for the date.
            Site.Sql("insert into portal_user (user_kid, user_id_fendetec, user_lastname, user_mailid, tenant_id, kusertype, user_isactivated, user_locked, user_password, password_setdate, user_culture) select @p0, @p1, @p1, @p1 || '@fendetec.test', 'T0001', @p2, @p3, 0, user_password, datetime('now', 'localtime', '-' || @p4 || ' days'), 'en-US' from portal_user where user_kid='U0002'", kid, login, kusertype, activated, passwordAgeDays);
            // The history rows are copied too, because a user without any, as in
            // FirstSignInGivesNoSessionBeforeThePasswordIsSet, is sent to set a password instead
            // of being signed in.
            Site.Sql("insert into portal_passwordhistory (user_kid, user_password, created_date) select @p0, user_password, created_date from portal_passwordhistory where user_kid='U0002'", kid);
            Site.Sql("insert into artwork_usersetting (userkid, link_valid) values (@p0, 3)", kid);
        }

        [Fact]
        public void SignInRedirectsToTheHomePageWithALiveSession()
        {
            Browser browser = new Browser().SignIn("jsmith", "User@1234");

            Assert.Equal(302, (int)browser.Response.StatusCode);
            Assert.Contains("/fendetec/HomePage/UserLogin.aspx?kid=", browser.Location);
            string kid = browser.Location.Substring(browser.Location.IndexOf("kid=") + 4);
            // The session row names the signed-in user, which shows that the id in the redirect is
            // a live session.
            Assert.Equal("U0002", Site.Sql("select user_kid from portal_session where session_id=@p0", kid));
        }

        [Fact]
        public void FirstSignInGivesNoSessionBeforeThePasswordIsSet()
        {
            AddUser("U9104", "firsttimer", 4);
            // Removing the copied history is what makes this user's sign-in a first sign-in.
            Site.Sql("delete from portal_passwordhistory where user_kid='U9104'");
            Browser browser = new Browser().SignIn("firsttimer", "User@1234");
            Assert.Contains("/fendetec/login/Resetpassword.aspx?firstlogin=true", browser.Location);
            // No _userKID cookie is set, and Home.aspx then redirects to the sign-in page with
            // sessionExpired, so no session was made.
            Assert.Null(browser.Cookie("_userKID"));

            Assert.Contains("login/login.aspx?sessionExpired=true", browser.Get("Home.aspx").Location);
        }

        [Fact]
        public void SignOutEndsTheSession()
        {
            Browser browser = new Browser().SignIn("admin", "Admin@123");
            string kid = browser.Location.Substring(browser.Location.IndexOf("kid=") + 4);

            browser.Get("login/kaomiLogout.aspx?kid=" + kid);

            Assert.Equal(302, (int)browser.Response.StatusCode);
            Assert.Contains("/fendetec/login/login.aspx?companyid=0001", browser.Location);
            // The session row is gone after sign-out. Site.Sql gives null when no row matches.
            Assert.Null(Site.Sql("select user_kid from portal_session where session_id=@p0", kid));
            // A fresh browser asking for the sign-out page with the ended id gets the sign-in
            // form, which carries LoginButton.
            Assert.Contains("LoginButton", new Browser().Get("login/kaomiLogout.aspx?kid=" + kid).Html);
        }

        [Fact]
        public void UnknownUserAndDeactivatedUserAreRefused()
        {
            // user_isactivated 2 is the value this test uses for a deactivated user.
            AddUser("U9101", "gone", 4, activated: 2);

            Assert.Contains("User id is invalid", new Browser().SignIn("nobody", "User@1234").Html);
            Assert.Contains("User is De-activated", new Browser().SignIn("gone", "User@1234").Html);
        }

        [Fact]
        public void WrongPasswordsCountDownThenLockTheUser()
        {
            AddUser("U9102", "locky", 4);

            // Each wrong password lowers the remaining attempts, 2 and then 1, and the third locks
            // the user.
            Assert.Contains("You have 2 more attempt(s)", new Browser().SignIn("locky", "Wrong@123").Html);
            Assert.Contains("You have 1 more attempt", new Browser().SignIn("locky", "Wrong@123").Html);
            Assert.Contains("User is Locked", new Browser().SignIn("locky", "Wrong@123").Html);

            // The lock is kept as user_locked = 3, a mail to the admin's address quotes the user's
            // mail as login id, and one notification row is written for the user.
            Assert.Equal("3", Site.Sql("select user_locked from portal_user where user_kid='U9102'"));
            Assert.Contains("Login ID:locky@fendetec.test", Site.Sql("select body from portal_msg_email where subject='User Locked' and to_address='admin@fendetec.test'"));
            Assert.Equal("1", Site.Sql("select count(*) from artwork_notification where userkid='U9102'"));
            // Once the user is locked, even the right password is refused, with a 200 page instead
            // of a redirect.
            Browser right = new Browser().SignIn("locky", "User@1234");
            Assert.Equal(200, (int)right.Response.StatusCode);
            Assert.Contains("User is Locked", right.Html);
        }

        [Fact]
        public void SignInIsRefusedPastTheTenantsLicensedUsers()
        {
            // A limit of 1 is enough for this sign-in to be refused. The finally block sets it
            // back to 50 for the other tests.
            Site.Sql("update portal_tenant set licensed_users=1 where tenant_id='T0001'");
            try
            {
                Browser browser = new Browser().SignIn("jsmith", "User@1234");
                Assert.Equal(200, (int)browser.Response.StatusCode);
                Assert.Contains("User License Exceeded", browser.Html);
            }
            finally
            {
                Site.Sql("update portal_tenant set licensed_users=50 where tenant_id='T0001'");
            }
        }
    }
}
