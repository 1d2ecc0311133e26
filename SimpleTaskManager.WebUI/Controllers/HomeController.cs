/*
 * Decides where a visitor lands: Index asks the domain initializer, through a short-lived EF
 * context, whether first setup is still pending and redirects to the setup wizard or to the
 * dashboard.
 */
using SimpleTaskManager.Domain.Concrete;
using SimpleTaskManager.Domain.Entities;
using SimpleTaskManager.Domain.SampleData;
using System.Web.Mvc;
namespace SimpleTaskManager.WebUI.Controllers
{
    public class HomeController: Controller
    {
        public ActionResult Index()
        {
            using (var context = new EFDbContext())
            {
                // The context only serves this check and is disposed by the using block before the
                // redirect runs.
                if (Initializer.IsFirstRun(context))
                    return RedirectToAction("Index", "Setup");
                else
                    return RedirectToAction("Dashboard");
            }
        }

        [Authorize]
        public ActionResult Dashboard()
        {
            // Dashboard renders the Index view rather than a view named after itself, and only
            // signed-in users reach it.
            return View("Index");
        }
    }
}
