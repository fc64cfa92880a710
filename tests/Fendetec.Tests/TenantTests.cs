/*
 * Drives tenant signup, tenant creation, application listing and the developer console through the
 * running site, and checks the results against the database, the stored welcome mails and the
 * disk. Each test signs in with a fresh Browser, takes the session id out of the redirect Location
 * with kid, and posts JSON envelopes to the HomePage API with post. create chains these steps as
 * the signup user and returns errormessage, which carries the success text as well as each
 * refusal. mailed reads the generated password back out of the stored welcome mail so that later
 * sign-ins can use it.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Fendetec.Tests
{
    /// <summary>
    /// J2 the signup gateway, J6 create a tenant, J11 my applications, J12 the developer console; the field checks of
    /// CreateTenant and the licensed users of a new tenant.
    /// </summary>
    [Collection("site")]
    public class TenantTests
    {
        private static Browser gateway(string user, string password)
        {
            // Loads the signup page and submits the sign-in form with the given credentials and
            // button value; callers inspect the returned Location and Html.
            return new Browser().Get("ManageArtworksSignup.aspx").Submit("UserName", user, "Password", password, "LoginButton", "Sign in");
        }

        private static string kid(string location)
        {
            // Takes the text after the first kid= up to the next ampersand; for example
            // ...signup.aspx?kid=ABC&ttype=11 gives ABC.
            return location.Substring(location.IndexOf("kid=") + 4).Split('&')[0];
        }

        private static JObject post(string kid, string action, string data)
        {
            // data is spliced in as raw JSON, so callers pass a quoted string such as "" or an
            // object's text; the company id is fixed at 0001.
            return JObject.Parse(new Browser().PostJson("api/home_page/HomePage/" + action, "{\"companyid\":\"0001\",\"sessionid\":\"" + kid + "\",\"data\":" + data + "}"));
        }

        /// <summary>CreateTenant with the signup user's session; the user's name is userName, the login loginId.</summary>
        private static string create(string company, string mail, string login, string contact = "+1-555-0100")
        {
            // Each call opens its own signup session, so no two creations share one.
            string session = kid(gateway("SIGNUPUSER", "Signup@123").Location);
            // The company name doubles as the tenant name and the login as the user name; the two
            // flags are sent as fixed values.
            JObject tenant = new JObject { ["companyName"] = company, ["tenantName"] = company, ["emailId"] = mail, ["loginId"] = login, ["userName"] = login, ["contactNumber"] = contact, ["pharmaFlag"] = 1, ["cfFlag"] = 0 };
            return post(session, "CreateTenant", tenant.ToString()).Value<string>("errormessage");
        }

        /// <summary>The password that the welcome mail to the mail id gives.</summary>
        private static string mailed(string mail)
        {
            // Captures the text between a closing bold tag and the mailto link that follows it;
            // when nothing matches, Groups[1].Value is an empty string.
            return Regex.Match(Site.Sql("select body from portal_msg_email where to_address=@p0", mail), "</b>([^<]+)<br/><br/> <a href=\"mailto:").Groups[1].Value;
        }

        [Fact]
        public void SignupUserLandsOnTheSignupPageWithASession()
        {
            Browser browser = gateway("SIGNUPUSER", "Signup@123");

            // A signup sign-in redirects to signup.aspx with the session in kid and ttype=11 last,
            // and that session is stored for the user kid U0004.
            Assert.Contains("/fendetec/custom/ManageArtworksDev/pages/signup/signup.aspx?kid=", browser.Location);
            Assert.EndsWith("&ttype=11", browser.Location);
            Assert.Equal("U0004", Site.Sql("select user_kid from portal_session where session_id=@p0", kid(browser.Location)));
            Assert.Contains("CreateTenant", browser.Get(browser.Location).Html);
            // A plain user is refused at the gateway: there is no redirect, and the page reports
            // an invalid signup user.
            Browser other = gateway("jsmith", "User@1234");
            Assert.Null(other.Location);
            Assert.Contains("Invalid signup user", other.Html);
        }

        [Fact]
        public void NewTenantsAdminAndUserSignIn()
        {
            Assert.Equal("Tenant created successfully", create("Acme", "jane@acme.test", "jane"));

            string tenant = Site.Sql("select tenant_id from portal_tenant where tenant_name='Acme'");
            string password = mailed("jane@acme.test");
            Assert.NotEqual("Welcome@123", password);
            // One creation yields two sign-ins with the same mailed password: an admin login made
            // of admin_ plus the mail id, and the chosen login.
            Assert.Contains("/fendetec/HomePage/UserLogin.aspx", new Browser().SignIn("admin_jane@acme.test", password).Location);
            Assert.Contains("/fendetec/HomePage/UserLogin.aspx", new Browser().SignIn("jane", password).Location);
            Assert.Contains(password, Site.Sql("select body from portal_msg_email where to_address='jane@acme.test' and tenant_id=@p0", tenant));
            // A box named after the company gets a folder whose vpath is /root/ plus the name, and
            // a matching folder exists on disk under web/App_Data/dms.
            string box = Site.Sql("select box_id from kb_box where box_name='Acme' and tenant_id=@p0", tenant);
            Assert.Equal("/root/Acme", Site.Sql("select vpath from kb_folder where box_id=@p0 and folder_name='Acme'", box));
            Assert.True(Directory.Exists(Path.Combine(Site.Root, "web/App_Data/dms/Acme/Acme")));
            Assert.Equal("APV000000000000000000000000001", Site.Sql("select appl_versionid from appl_tenant_map where tenant_id=@p0", tenant));
            // A second tenant is refused when its company name is taken, and also when its name is
            // new but its mail id is taken.
            Assert.Equal("Company name already exist", create("Acme", "joe@acme.test", "joe"));
            Assert.Equal("Mail id already exist", create("Acme Two", "jane@acme.test", "jane2"));
        }

        [Fact]
        public void PlainUserGetsTheApplicationsOfHisSecurity()
        {
            // GetAllApplications takes an empty string as data; the list it returns depends on the
            // session's user.
            JToken apps = post(kid(new Browser().SignIn("jsmith", "User@1234").Location), "GetAllApplications", "\"\"")["data"];

            Assert.Equal("Artwork,Labels", string.Join(",", apps.Select(a => a.Value<string>("applicationName"))));
            Assert.Equal("BOX000000000000000000000000001", apps[0].Value<string>("primarBoxid"));
            Assert.True(apps[0].Value<bool>("hasReport"));
            Assert.True(apps[1].Value<bool>("hasWorkflow"));
            Assert.False(apps[1].Value<bool>("hasReport"));
            // A signup session gets no applications: data comes back as JSON null, not as an empty
            // array.
            Assert.Equal(JTokenType.Null, post(kid(gateway("SIGNUPUSER", "Signup@123").Location), "GetAllApplications", "\"\"")["data"].Type);
        }

        [Fact]
        public void DeveloperConsoleListsTenantsApplicationsAndAttributes()
        {
            string session = kid(new Browser().SignIn("admin", "Admin@123").Location);

            JToken tenants = post(session, "GetAllTenants", "\"\"")["data"];
            // Only ids starting with T000 are compared, so other tenants in the list do not affect
            // the check; each entry reads name:activeStatus:tenantType.
            Assert.Equal("Fendetec demo:1:1,Fendetec trial:0:2", string.Join(",", tenants.Where(t => t.Value<string>("tenantId").StartsWith("T000")).Select(t => t["tenantName"] + ":" + t["activeStatus"] + ":" + t["tenantType"])));
            JToken modules = post(session, "GetDeveloperModules", "\"\"")["data"];
            Assert.Equal("Artwork,Labels", string.Join(",", modules["applicationList"].Select(a => a.Value<string>("applicationName"))));
            Assert.Equal("Brand,Market,Team", string.Join(",", modules["collectionAttributeList"].Select(a => a.Value<string>("attributeDisplayName"))));
            // The console's tenantList holds as many entries as GetAllTenants returns.
            Assert.Equal(tenants.Count(), modules["tenantList"].Count());
        }

        [Fact]
        public void CreateTenantChecksItsFields()
        {
            // Each bad field gives its own message: an empty name, a mail without @, a
            // two-character login, a contact of letters and spaces, and a name with an ampersand.
            Assert.Equal("Tenant name cannot be Empty", create("", "a@b.test", "abc"));
            Assert.Equal("Invalid Email Id", create("Checks", "not-a-mail", "abc"));
            Assert.Equal("Login name should contain minimum 3 to 30 characters. And can only contain alphanumeric, hyphen and underscore.", create("Checks", "a@b.test", "ab"));
            Assert.Equal("Contact Number Is Not Valid.", create("Checks", "a@b.test", "abc", "call me"));
            Assert.Equal("Company Name can only contain Alphanumeric characters, hyphen and underscore.", create("Checks & co", "a@b.test", "abc"));
            // None of the refused calls may leave a tenant behind; the like pattern matches any
            // name starting with Checks.
            Assert.Null(Site.Sql("select tenant_id from portal_tenant where tenant_name like 'Checks%'"));
        }

        [Fact]
        public void NewTenantHasFiftyLicensedUsersThatSignInChecks()
        {
            Assert.Equal("Tenant created successfully", create("Licensed", "lee@licensed.test", "lee"));
            string tenant = Site.Sql("select tenant_id from portal_tenant where tenant_name='Licensed'");
            Assert.Equal("50", Site.Sql("select licensed_users from portal_tenant where tenant_id=@p0", tenant));

            // Lowering the limit to one makes the new login's sign-in fail the licence check
            // instead of redirecting.
            Site.Sql("update portal_tenant set licensed_users=1 where tenant_id=@p0", tenant);
            Assert.Contains("User License Exceeded", new Browser().SignIn("lee", mailed("lee@licensed.test")).Html);
        }
    }
}
