/*
 * Shows a task list for either the signed-in user or a user picked by id, returned as a partial
 * view that the authenticated Index page hosts.
 */
using System.Linq;
using System.Web.Mvc;
using SimpleTaskManager.Domain.Abstract;
using SimpleTaskManager.Domain.Entities;

namespace SimpleTaskManager.WebUI.Controllers
{
    public class MyTasksController : Controller
    {
        private IUserRepository uRepository;

        public MyTasksController(IUserRepository userRepository)
        {
            this.uRepository = userRepository;
        }

        [Authorize]
        public ViewResult Index() 
        {
            return View();
        }

        [Authorize]
        public ActionResult MyTasks(int id = 0)
        {
            User user = null;
            // An id of 0, the default, means the current user. Single throws if no user, or more
            // than one, has that login. The id lookup returns null instead, which leads to the
            // UserDoesntExist view.
            if (id == 0)
            {
                string username = User.Identity.Name;
                user = uRepository.Users.Single(x => x.Login.Equals(username));
            }
            else
            {
                user = uRepository.Users.SingleOrDefault(x => x.UserID == id);
            }

            if (user == null)
                return View("UserDoesntExist");

            return PartialView(user);
        }
    }
}
