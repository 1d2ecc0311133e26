/*
 * Runs the one-time setup wizard that creates the administrator account. Index redirects to page 1
 * of Init, which shows the form only while the domain initializer reports a first run. The posted
 * form creates a SuperUser with login "admin" and redirects to page 2, the confirmation view. Both
 * the page 1 GET and the POST check first-run state through their own EF context, so once that
 * check fails they answer 404.
 */
using SimpleTaskManager.Domain.Abstract;
using SimpleTaskManager.Domain.Concrete;
using SimpleTaskManager.Domain.SampleData;
using SimpleTaskManager.WebUI.Models;
using System.Web.Mvc;
using SimpleTaskManager.Domain.Entities;
using System;

namespace SimpleTaskManager.WebUI.Controllers
{
    public class SetupController : Controller
    {
        private IUserRepository repository;
        private ITaskRepository taskRepository;
        private IPasswordEncrypter passEncrypter;

        public SetupController(IUserRepository uRep, ITaskRepository taskRepository, IPasswordEncrypter encrypter)
        {
            repository = uRep;
            this.taskRepository = taskRepository;
            this.passEncrypter = encrypter;
        }
        
        // GET: /Setup/
        public ActionResult Index()
        {
            return RedirectToAction("Init", new { page = 1 });
        }

        public ActionResult Init(int page)
        {
            // Page 2 is served without a first-run check, and any other page number gives 404.
            if (page == 1)
            {
                if (!IsFirstRun())
                    return HttpNotFound();
                return View();
            }
            else if (page == 2)
                return View("AdminCreated");
            else
                return HttpNotFound();
        }

        [HttpPost]
        public ActionResult Init(SetupModel model)
        {
            if (!IsFirstRun())
                return HttpNotFound();
            // The password match is checked only once the other validation passes, so this error
            // shows up only when the form has no other errors.
            if (ModelState.IsValid && model.AdminPass != model.AdminPassRep)
                ModelState.AddModelError("AdminPassRep", "Passwords don't match.");

            if (ModelState.IsValid)
            {
                // Only the password comes from the form, so every other required profile field
                // gets a fixed placeholder.
                User admin = new User();
                admin.Login = "admin";
                admin.Password = model.AdminPass;
                admin.Address = "unknown";
                admin.City = "unknown";
                admin.Country = "unknown";
                admin.DateOfBirth = new DateTime(1900, 01, 01);
                admin.Email = "un@kno.wn";
                admin.FirstName = "Administrator";
                admin.LastName = "System";
                admin.PersonalIdentifier = "unknown";
                admin.Position = "unknown";
                admin.Role = UserRole.SuperUser;
                admin.Status = StatusEnum.Hired;
                admin.ZIP = "unknown";

                // The password from the form goes on the user as entered, and the encrypter is
                // handed to the repository along with it.
                repository.CreateUser(admin, passEncrypter);
                
                // Redirecting after a successful post stops a browser refresh from resubmitting
                // the form and creating a second admin.
                return RedirectToAction("Init", new { page = 2 });
            }

            return View(model);
        }

        /// <summary>
        /// Opens a separate context just for the check and disposes it at once, independent of the
        /// injected repositories.
        /// </summary>
        private bool IsFirstRun()
        {
            using (var context = new EFDbContext())
                return Initializer.IsFirstRun(context);
        }
    }
}
