/*
 * Covers first-run setup, which creates the administrator, and signing in and out. Unlike the
 * other test classes, these tests start without an administrator, so the first test sees the site
 * before setup and the others call CreateAdmin themselves.
 */
using System.Linq;
using System.Web.Mvc;
using SimpleTaskManager.Domain.Concrete;
using SimpleTaskManager.Domain.Entities;
using Xunit;

namespace SimpleTaskManager.Tests
{
    public class FoundationTests : Site
    {
        [Fact]
        public void FirstRunCreatesTheAdministratorOnce()
        {
            // With no administrator yet, the home page redirects to the Setup controller.
            var start = (RedirectToRouteResult)Get(null, "Home", "Index");
            Assert.Equal("Setup", start.RouteValues["controller"]);

            var mismatch = (ViewResult)Post(null, "Setup", "Init", "page=1", "AdminPass=one&AdminPassRep=two");
            // A password mismatch is reported on the repeat field, and no administrator is made.
            Assert.Equal("Passwords don't match.", mismatch.ViewData.ModelState["AdminPassRep"].Errors.Single().ErrorMessage);

            var created = (RedirectToRouteResult)Post(null, "Setup", "Init", "page=1", "AdminPass=secret&AdminPassRep=secret");
            // A successful setup redirects to page 2, carried as an int route value.
            Assert.Equal(2, created.RouteValues["page"]);
            Assert.Equal("AdminCreated", ((ViewResult)Get(null, "Setup", "Init", "page=2")).ViewName);
            using (var db = Db())
            {
                var admin = db.Users.Single(u => u.Login == "admin");
                Assert.Equal(UserRole.SuperUser, admin.Role);
                Assert.Equal(StatusEnum.Hired, admin.Status);
                // The expected value is computed with the same encrypter, so the test needs
                // HashPassword to give the same output for the same input.
                Assert.Equal(new SHA1PasswordEncrypter().HashPassword("secret"), admin.Password);
                Assert.Contains(admin.Tasks, t => t.Name == "Internal project");
            }

            // Once the administrator exists, page 1 of setup answers Not Found to both GET and
            // POST.
            Assert.IsType<HttpNotFoundResult>(Get(null, "Setup", "Init", "page=1"));
            Assert.IsType<HttpNotFoundResult>(Post(null, "Setup", "Init", "page=1", "AdminPass=x&AdminPassRep=x"));
        }

        [Fact]
        public void SignInReachesTheDashboard()
        {
            CreateAdmin();
            // With setup done, the home page sends anonymous visitors on to the Dashboard, which
            // itself still demands sign-in.
            Assert.Equal("Dashboard", ((RedirectToRouteResult)Get(null, "Home", "Index")).RouteValues["action"]);
            Assert.IsType<HttpUnauthorizedResult>(Get(null, "Home", "Dashboard"));

            // "ADMIN" signs in, yet the ticket below names "admin", so the login lookup ignores
            // case and the cookie keeps the stored login.
            var signedIn = (RedirectToRouteResult)Post(null, "Account", "Login", "", "login=ADMIN&password=secret");
            Assert.Equal("Dashboard", signedIn.RouteValues["action"]);
            // Cookies reads HttpContext.Current, which Run replaced for this POST, so it holds the
            // cookie that Login set.
            Assert.Equal("admin", System.Web.Security.FormsAuthentication.Decrypt(Cookies[System.Web.Security.FormsAuthentication.FormsCookieName].Value).Name);
            // Run builds the principal from the login argument, not from the cookie above.
            Assert.Equal("Index", ((ViewResult)Get("admin", "Home", "Dashboard")).ViewName);

            Get("admin", "Account", "LogOff");
            // LogOff overwrites the forms cookie with an empty value.
            Assert.Equal("", Cookies[System.Web.Security.FormsAuthentication.FormsCookieName].Value);
        }

        [Fact]
        public void SignInRefusesAWrongPasswordOrAnEmptyField()
        {
            CreateAdmin();
            // A wrong password, an empty password and an empty login must each redisplay the view
            // with invalid ModelState.
            foreach (var form in new[] { "login=admin&password=wrong", "login=admin&password=", "login=&password=secret" })
            {
                var refused = (ViewResult)Post(null, "Account", "Login", "", form);
                Assert.False(refused.ViewData.ModelState.IsValid);
            }
        }
    }
}
