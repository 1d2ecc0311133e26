/*
 * Handles sign-in and sign-out with forms authentication. The POST Login hashes the submitted
 * password with the injected encrypter and looks for a user whose login and stored hash both
 * match. Any failure is recorded in ModelState and the form is shown again. On success it issues
 * the auth cookie, then redirects to returnUrl or the dashboard.
 */
using System.Linq;
using System.Web.Mvc;
using System.Web.Security;
using SimpleTaskManager.Domain.Abstract;
using SimpleTaskManager.Domain.Entities;

namespace SimpleTaskManager.WebUI.Controllers
{
    public class AccountController : Controller
    {
        private IUserRepository repository;
        private IPasswordEncrypter passwordEncrypter;

        public AccountController(IUserRepository userRepository, IPasswordEncrypter encrypter)
        {
            repository = userRepository;
            passwordEncrypter = encrypter;
        }

        // GET: /Account/Login
        public ViewResult Login()
        {
            return View();
        }

        // POST: /Account/Login
        [HttpPost]
        public ActionResult Login(string login, string password, string returnUrl)
        {
            User user = null;
            if (string.IsNullOrEmpty(login) || string.IsNullOrEmpty(password))
                ModelState.AddModelError("", "Please enter your login and password.");
            else
            {
                string hash = passwordEncrypter.HashPassword(password);
                user = repository.Users.FirstOrDefault(u => u.Login == login && u.Password == hash);
                if (user == null)
                    ModelState.AddModelError("", "Wrong login or password.");
            }

            // Getting past this check means no error was added, so user is non-null here, because
            // every path that leaves it null adds an error.
            if (!ModelState.IsValid)
                return View();

            // Passing false issues a session cookie rather than a persistent one.
            FormsAuthentication.SetAuthCookie(user.Login, false);
            // Only local URLs are followed. A null, empty or off-site returnUrl falls back to the
            // dashboard.
            if (Url.IsLocalUrl(returnUrl))
                return Redirect(returnUrl);
            return RedirectToAction("Dashboard", "Home");
        }

        // GET: /Account/LogOff
        public ActionResult LogOff()
        {
            FormsAuthentication.SignOut();
            return RedirectToAction("Login");
        }
    }
}
