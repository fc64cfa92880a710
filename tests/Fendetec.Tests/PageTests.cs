/*
 * Checks that a signed-in session opens the landing page, the document page and the workflow page
 * with status 200, the first two showing the user's display name. It also checks that a browser
 * with no session, or with a session id that matches none, is redirected with 302 to the sign-in
 * page.
 */
using System;
using Xunit;

namespace Fendetec.Tests
{
    /// <summary>J10 the landing page and the module pages, on the masters' session check.</summary>
    [Collection("site")]
    public class PageTests
    {
        [Fact]
        public void SignedInUserOpensTheLandingAndModulePagesAndAVisitorIsSentToSignIn()
        {
            Browser browser = new Browser().SignIn("jsmith", "User@1234");
            // The session id is everything after "kid=" in the sign-in redirect's Location. Every
            // later page URL passes it back as its kid query value.
            string kid = browser.Location.Substring(browser.Location.IndexOf("kid=") + 4);

            browser.Get(browser.Location);
            Assert.Equal(200, (int)browser.Response.StatusCode);
            Assert.Contains("John Smith", browser.Html);
            browser.Get("dms.aspx?kid=" + kid);
            Assert.Equal(200, (int)browser.Response.StatusCode);
            Assert.Contains("John Smith", browser.Html);
            Assert.Equal(200, (int)browser.Get("workflow/default.aspx?kid=" + kid).Response.StatusCode);

            Browser visitor = new Browser().Get("dms.aspx");
            Assert.Equal(302, (int)visitor.Response.StatusCode);
            Assert.EndsWith("/fendetec/login/login.aspx?sessionExpired=true", visitor.Location);
            // One extra character makes the id match no session, so even the landing page answers
            // with a redirect instead of rendering.
            Assert.Equal(302, (int)visitor.Get("HomePage/UserLogin.aspx?kid=" + kid + "X").Response.StatusCode);
        }
    }
}
