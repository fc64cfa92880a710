/*
 * Exercises the user API under api/user/User: profile details, password changes, adding, editing,
 * locking and deactivating users, and the tenant's password policy. signin turns a fresh sign-in
 * into a session id. post wraps the payload in the company and session envelope, optionally inside
 * a typed jsonobject, and users sends a one-user id list to the bulk actions. Outcomes are checked
 * through the API answers, direct database queries and further sign-ins. Both tests that save a
 * changed policy end by saving SeededPolicy again, because the policy belongs to the tenant that
 * every test in the site collection uses.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Fendetec.Tests
{
    /// <summary>J7 my profile and change password, J8 user administration, J9 password policy (api/user/User/…).</summary>
    [Collection("site")]
    public class UserTests
    {
        /// <summary>
        /// The tenant's starting policy. Only passwordLength holds "6", so replacing that quoted
        /// text changes the length and nothing else.
        /// </summary>
        private const string SeededPolicy = "{\"passwordExpiry\":\"30\",\"passwordHistory\":\"3\",\"passwordLength\":\"6\",\"alphaNumeric\":\"on\",\"specialCharacter\":\"on\",\"upperCase\":\"on\",\"incorrectPwdAttempt\":\"3\",\"pwdResetAttempts\":\"3\"}";

        private static string signin(string user, string password)
        {
            string location = new Browser().SignIn(user, password).Location;
            // Keeps everything after the first kid=, so any later query parameters would stay
            // attached to the session id.
            return location.Substring(location.IndexOf("kid=") + 4);
        }

        /// <summary>Posts data to an action; an object is sent as the jsonobject of the given type.</summary>
        private static JObject post(string kid, string action, string data, string type = null)
        {
            // With a type, the payload becomes {"type":type,"data":data}; without one, data goes
            // in unchanged, for example "" for the getters.
            string body = type == null ? data : "{\"type\":\"" + type + "\",\"data\":" + data + "}";
            return JObject.Parse(new Browser().PostJson("api/user/User/" + action, "{\"companyid\":\"0001\",\"sessionid\":\"" + kid + "\",\"data\":" + body + "}"));
        }

        private static JObject users(string kid, string action, string userkid)
        {
            // The bulk actions take a list of user kids; this helper always sends exactly one.
            return post(kid, action, "{\"useridList\":[\"" + userkid + "\"]}", "UserJson");
        }

        [Fact]
        public void ProfileShowsTheUsersDetailsAndAChangedPasswordSignsIn()
        {
            string kid = signin("jsmith", "User@1234");
            JToken profile = post(kid, "GetUserSpecificProfileDetails", "\"\"")["data"];
            Assert.Equal("John Smith", profile.Value<string>("userName"));
            Assert.Equal("(UTC+05:30) Chennai, Kolkata, Mumbai, New Delhi", profile.Value<string>("timeZone"));
            Assert.False(profile.Value<bool>("isLocked"));
            JToken collections = post(kid, "GetCollectionSpecificProfileDetails", "\"\"")["data"];
            Assert.Equal("brand,market,team", string.Join(",", collections.Select(c => c.Value<string>("attributeName"))));
            // collectionName is an array; joining its values to the single expected name shows
            // that the first attribute has exactly one collection.
            Assert.Equal("Acme", string.Join(",", collections[0]["collectionName"]));
            // The second attribute may hold several collections; only one of them is checked.
            Assert.Contains("Asia", collections[1]["collectionName"].Values<string>());
            JToken audit = post(kid, "GetAuditSpecificProfileDetails", "\"\"")["data"];
            Assert.Equal("Opened view, My tasks|Started request, Artwork approval", string.Join("|", audit.Select(a => a.Value<string>("activityName"))));
            // Every audit entry must carry a non-empty date.
            Assert.DoesNotContain(audit, a => a.Value<string>("activityDate") == "");
            Assert.Equal("My tasks,All requests", string.Join(",", post(kid, "GetSecuritySpecificProfileDetails", "\"\"")["data"].Select(s => s.Value<string>("securityObjectName"))));

            // The password change uses a freshly added user, so the shared logins keep the
            // passwords the other tests sign in with.
            SignInTests.AddUser("U9701", "changer", 4);
            string own = signin("changer", "User@1234");
            // ChangePassword answers data 0 when the password is set for the posted userKid.
            Assert.Equal(0, post(own, "ChangePassword", "{\"userKid\":\"U9701\",\"password\":\"Changed@2027\"}", "PasswordChange").Value<int>("data"));
            Assert.Contains("/fendetec/HomePage/UserLogin.aspx", new Browser().SignIn("changer", "Changed@2027").Location);
        }

        [Fact]
        public void AddedUserIsMailedAFirstLoginLinkAndIsLockedAndUnlocked()
        {
            string admin = signin("admin", "Admin@123");
            JObject added = post(admin, "AddUser", "{\"loginName\":\"mlee\",\"fullName\":\"Mary Lee\",\"mailId\":\"mlee@fendetec.test\",\"language\":\"1033\",\"geo\":\"3\"}", "UserJson");
            // For a created user, AddUser answers 14 in data.
            Assert.Equal(14, added.Value<int>("data"));
            string userkid = Site.Sql("select user_kid from portal_user where user_id_fendetec='mlee'");
            string body = Site.Sql("select body from portal_msg_email where to_address='mlee@fendetec.test' and subject=@p0", "Welcome to Fendetec: create your password");
            // Keeps only the path from /fendetec/login/resetpassword.aspx to the closing quote,
            // dropping any scheme and host in the href, so the Browser can follow it against the
            // test site.
            string link = Regex.Match(body, "href=\"[^\"]*(/fendetec/login/resetpassword.aspx[^\"]+)\"").Groups[1].Value;
            Assert.EndsWith("&firstlogin=true&tenantid=T0001&kid=" + userkid, link);

            // Following the first-login link and submitting two matching passwords sets the new
            // user's password.
            new Browser().Get(link).Submit("newpwd", "Maryl@1234", "confirmpwd", "Maryl@1234", "btnResetPassword", "Submit");
            Assert.Contains("/fendetec/HomePage/UserLogin.aspx", new Browser().SignIn("mlee", "Maryl@1234").Location);

            // The locked count is read first, so the check is relative and holds however many
            // other users are already locked.
            int locked = int.Parse(post(admin, "GetDashBoard", "\"\"")["data"].Value<string>("lockusercount"));
            Assert.Equal(0, users(admin, "LockUser", userkid).Value<int>("data"));
            Assert.Equal(locked + 1, int.Parse(post(admin, "GetDashBoard", "\"\"")["data"].Value<string>("lockusercount")));
            // A locked user gets the page back with a message instead of a redirect.
            Assert.Contains("User is Locked", new Browser().SignIn("mlee", "Maryl@1234").Html);
            Assert.Equal(0, users(admin, "UnlockUser", userkid).Value<int>("data"));
            Assert.Contains("/fendetec/HomePage/UserLogin.aspx", new Browser().SignIn("mlee", "Maryl@1234").Location);
        }

        [Fact]
        public void SavedPolicyIsReadBackAndAppliedWhenAPasswordIsSet()
        {
            string admin = signin("admin", "Admin@123");
            SignInTests.AddUser("U9702", "strict", 4);
            try
            {
                // Raises the minimum length from 6 to 10; the finally block saves the seeded
                // policy again even when an assertion fails.
                Assert.Equal("Password policy added successfully", post(admin, "PasswordPolicy", SeededPolicy.Replace("\"6\"", "\"10\""), "PasswordPolicy").Value<string>("errormessage"));
                Assert.Equal("10", post(admin, "GetPasswordPolicy", "\"\"")["data"].Value<string>("passwordLength"));

                Site.Sql("delete from portal_passwordhistory where user_kid='U9702'");
                Browser page = new Browser().SignIn("strict", "User@1234");
                // Short@12a has nine characters: enough for the seeded 6 but short of the saved
                // 10, so only the length rule can refuse it.
                page.Get(page.Location).Submit("newpwd", "Short@12a", "confirmpwd", "Short@12a", "btnResetPassword", "Submit");
                Assert.Contains("Password is shorter than the password policy allows", page.Html);
            }
            finally
            {
                post(admin, "PasswordPolicy", SeededPolicy, "PasswordPolicy");
            }
        }

        [Fact]
        public void AddUserRefusesATakenNameABadMailAndALanguageNotListed()
        {
            string admin = signin("admin", "Admin@123");
            JObject answer = post(admin, "GetGeoLanguageDetails", "\"\"");
            Assert.Null(answer.Value<string>("errormessage"));
            JToken lists = answer["data"];
            // Geo ids are compared in the order the API lists them, which is not sorted.
            Assert.Equal("1,5,2,3", string.Join(",", lists["geo"].Select(g => g.Value<string>("geo_id"))));
            Assert.Equal("1033,1031,1036", string.Join(",", lists["language"].Select(l => l.Value<string>("language_id"))));

            string user = "\"loginName\":\"jsmith\",\"fullName\":\"Someone\",\"mailId\":\"someone@fendetec.test\",\"geo\":\"1\",\"language\":";
            Assert.Equal("This user name is taken", post(admin, "AddUser", "{" + user + "\"1033\"}", "UserJson").Value<string>("errormessage"));
            Assert.Equal(3, post(admin, "AddUser", "{" + user.Replace("jsmith", "someone").Replace("someone@", "someone.") + "\"1033\"}", "UserJson").Value<int>("data"));
            // Sends a language id that is not in the list. The answer is not checked; the next
            // line shows that neither this call nor the previous one created the user.
            post(admin, "AddUser", "{" + user.Replace("jsmith", "someone") + "\"9999\"}", "UserJson");
            Assert.Null(Site.Sql("select user_kid from portal_user where user_id_fendetec='someone'"));
        }

        [Fact]
        public void EditedDetailsShowInTheProfileAndADeactivatedUserCannotSignIn()
        {
            string admin = signin("admin", "Admin@123");
            SignInTests.AddUser("U9703", "moved", 4);
            // Moving the user to geo 2 changes the time zone the profile shows.
            Assert.Equal(0, post(admin, "EditUser", "{\"userKid\":\"U9703\",\"fullName\":\"Moved User\",\"geo\":\"2\",\"language\":\"1033\"}", "UserJson").Value<int>("data"));
            JToken profile = post(signin("moved", "User@1234"), "GetUserSpecificProfileDetails", "\"\"")["data"];
            Assert.Equal("Moved User", profile.Value<string>("userName"));
            Assert.Equal("(UTC-05:00) Eastern Time (US and Canada)", profile.Value<string>("timeZone"));

            // Deactivation and activation take the same one-user list as locking; their answers
            // are not checked, only the sign-ins that follow.
            users(admin, "DeactiveUser", "U9703");
            Assert.Contains("User is De-activated", new Browser().SignIn("moved", "User@1234").Html);
            users(admin, "ActiveUser", "U9703");
            Assert.Contains("/fendetec/HomePage/UserLogin.aspx", new Browser().SignIn("moved", "User@1234").Location);
        }

        [Fact]
        public void ATenantWithoutAPolicyGetsTheOneSaved()
        {
            string admin = signin("admin", "Admin@123");
            // Removes the tenant's policy row, so the save has to create a new one.
            Site.Sql("delete from portal_passwordpolicy where tenant_id='T0001'");
            JObject saved = post(admin, "PasswordPolicy", SeededPolicy, "PasswordPolicy");
            Assert.Equal("Password policy added successfully", saved.Value<string>("errormessage"));
            // The stored length comes from the posted 6.
            Assert.Equal("6", Site.Sql("select password_length from portal_passwordpolicy where tenant_id='T0001'"));
        }
    }
}
