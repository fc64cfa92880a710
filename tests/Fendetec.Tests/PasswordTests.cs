/*
 * Checks the password flows through the web pages and the API. These are the forgot-password mail
 * and its one-time reset link, refusal of a tampered or expired link, the first sign-in change,
 * and the expired-password reset. Each test builds users through SignInTests.AddUser and reads
 * mailed links back from portal_msg_email. Where a link must be forged, the tests serialize a
 * UserPasswordChange, encrypt it with Fendetec.Security.password, and add the MD5 hex hash of the
 * plain JSON as the h parameter.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Xunit;

namespace Fendetec.Tests
{
    /// <summary>J3 set or reset a password, J4 forgot password, and the rules of the e-mailed link.</summary>
    [Collection("site")]
    public class PasswordTests
    {
        /// <summary>
        /// Requests a reset for the mail id and returns the href of the newest "Reset your
        /// password" mail.
        /// </summary>
        private static string resetlink(string mailid)
        {
            Browser browser = new Browser();
            string answer = browser.PostJson("api/ForgetPassword/Forgetpassword/Forgetpassword", "{\"companyid\":\"0001\",\"data\":\"" + mailid + "\"}");
            Assert.Contains("\"errormessage\":\"success\"", answer);
            // Newest first, so a mail from an earlier reset request for the same address is not
            // the one used.
            string body = Site.Sql("select body from portal_msg_email where to_address=@p0 and subject='Reset your password' order by created_date desc", mailid);
            // The href is HTML-encoded in the mail body, so the decode turns "&amp;" back into
            // "&". The tampering test needs that, to find "&h=".
            return System.Net.WebUtility.HtmlDecode(Regex.Match(body, "href=\"([^\"]+)\"").Groups[1].Value);
        }

        [Fact]
        public void ForgotPasswordMailsALinkThatSetsANewPassword()
        {
            SignInTests.AddUser("U9201", "forgetful", 4, passwordAgeDays: 1);
            string link = resetlink("forgetful@fendetec.test");
            Assert.Contains("/fendetec/login/Resetpassword.aspx?data=", link);

            Browser browser = new Browser().Get(link).Submit("newpwd", "Brand@new1", "confirmpwd", "Brand@new1", "btnResetPassword", "Reset Password");

            Assert.Contains("Your Password has been set successfully", browser.Html);
            Assert.Contains("/fendetec/HomePage/UserLogin.aspx", new Browser().SignIn("forgetful", "Brand@new1").Location);
            // Opening the same link after it was used is refused.
            Assert.Contains("This Link can be used only once", new Browser().Get(link).Html);
        }

        [Fact]
        public void TamperedOrExpiredLinksAreRefused()
        {
            string link = resetlink("jsmith@fendetec.test");
            // Prepending "0" to the h value makes the hash no longer match the data.
            Assert.Contains("Invalid link data", new Browser().Get(link.Replace("&h=", "&h=0")).Html);

            // link_date is four days in the past, which the test expects to be refused.
            string data = JsonConvert.SerializeObject(new Fendetec.Artwork.UserPasswordChange { user_kid = "U0002", user_emailID = "jsmith@fendetec.test", tenantID = "T0001", link_date = DateTime.Now.AddDays(-4), id = "1033" });
            string encrypted = "";
            new Fendetec.Security.password().createpassword(data, ref encrypted);
            // This is the h value the page checks: the uppercase hex MD5 of the ASCII JSON, with
            // BitConverter's dashes removed.
            string hash = BitConverter.ToString(MD5.Create().ComputeHash(Encoding.ASCII.GetBytes(data))).Replace("-", "");
            Browser old = new Browser().Get("login/Resetpassword.aspx?data=" + Uri.EscapeDataString(encrypted) + "&h=" + hash + "&companyid=0001");
            Assert.Contains("This Link can be used only once", old.Html);
        }

        [Fact]
        public void ALinkThatExpiresWhileItsFormIsOpenSetsNoPassword()
        {
            SignInTests.AddUser("U9203", "lapsed", 4, passwordAgeDays: 5);
            string data = JsonConvert.SerializeObject(new Fendetec.Artwork.UserPasswordChange { user_kid = "U9203", user_emailID = "lapsed@fendetec.test", tenantID = "T0001", link_date = DateTime.Now.AddDays(-4), id = "1033" });
            string encrypted = "";
            new Fendetec.Security.password().createpassword(data, ref encrypted);
            string hash = BitConverter.ToString(MD5.Create().ComputeHash(Encoding.ASCII.GetBytes(data))).Replace("-", "");
            // With link_valid at 5, the four-day-old link still opens the form. Lowering it to 3
            // before the submit makes the same link expire while the form is open.
            Site.Sql("update artwork_usersetting set link_valid=5 where userkid='U9203'");
            Browser browser = new Browser().Get("login/Resetpassword.aspx?data=" + Uri.EscapeDataString(encrypted) + "&h=" + hash + "&companyid=0001");
            Site.Sql("update artwork_usersetting set link_valid=3 where userkid='U9203'");

            browser.Submit("newpwd", "Brand@new1", "confirmpwd", "Brand@new1", "btnResetPassword", "Reset Password");
            Assert.DoesNotContain("Your Password has been set successfully", browser.Html);
            // The user can still sign in with the old password, so nothing was changed.
            Assert.Contains("/fendetec/HomePage/UserLogin.aspx", new Browser().SignIn("lapsed", "User@1234").Location);
        }

        [Fact]
        public void FirstSignInAsksForANewPasswordUnderThePolicy()
        {
            Browser browser = new Browser().SignIn("newuser", "Welcome@123");
            Assert.Contains("/fendetec/login/Resetpassword.aspx?firstlogin=true&companyid=0001&kid=U0003&tenantid=T0001", browser.Location);
            // A new Browser that did not sign in is refused when it posts the first-login form.
            Assert.Contains("Invalid link data", new Browser().Get(browser.Location).Submit("newpwd", "Other@1234", "confirmpwd", "Other@1234", "btnResetPassword", "Submit").Html);

            // Policy checks run in turn: the current password is refused as a repeat, and a
            // password with no special character is refused; the third attempt is accepted.
            browser.Get(browser.Location).Submit("newpwd", "Welcome@123", "confirmpwd", "Welcome@123", "btnResetPassword", "Submit");
            Assert.Contains("Old password(s) cannot be repeated", browser.Html);
            browser.Submit("newpwd", "Welcome1234", "confirmpwd", "Welcome1234", "btnResetPassword", "Submit");
            Assert.Contains("Password must contain atleast one special character", browser.Html);
            browser.Submit("newpwd", "Settled@12", "confirmpwd", "Settled@12", "btnResetPassword", "Submit");

            Assert.Contains("/fendetec/login/login.aspx", browser.Location);
            Assert.Contains("/fendetec/HomePage/UserLogin.aspx", new Browser().SignIn("newuser", "Settled@12").Location);
        }

        [Fact]
        public void ExpiredPasswordIsResetWithTheOldOne()
        {
            SignInTests.AddUser("U9202", "stale", 4, passwordAgeDays: 40);
            Browser browser = new Browser().SignIn("stale", "User@1234");
            Assert.Contains("/fendetec/login/Resetpassword.aspx?passwordexpired=True&companyid=0001&kid=U9202&tenantid=T0001", browser.Location);

            browser.Get(browser.Location).Submit("oldpwd", "Wrong@123", "newpwd", "Fresh@pass1", "confirmpwd", "Fresh@pass1", "btnResetPassword", "Reset Password");
            Assert.Contains("Invalid old password", browser.Html);
            browser.Submit("oldpwd", "User@1234", "newpwd", "Fresh@pass1", "confirmpwd", "Fresh@pass1", "btnResetPassword", "Reset Password");

            Assert.Contains("/fendetec/login/login.aspx", browser.Location);
            // A successful reset queues a "Reset Password" mail to the user.
            Assert.Equal("Reset Password", Site.Sql("select subject from portal_msg_email where to_address='stale@fendetec.test'"));
            Assert.Contains("/fendetec/HomePage/UserLogin.aspx", new Browser().SignIn("stale", "Fresh@pass1").Location);
        }
    }
}
