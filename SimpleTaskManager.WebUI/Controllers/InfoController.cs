/*
 * Serves the general information page and the partial views it is assembled from. Each action
 * reads from the user, project and task repositories injected through the constructor and hands
 * the data to a view. The overview and employee list need no login, while the
 * employees-in-projects and position chart partials require an authenticated user.
 */
using SimpleTaskManager.Domain.Abstract;
using SimpleTaskManager.WebUI.Models;
using System.Linq;
using System.Web.Mvc;
namespace SimpleTaskManager.WebUI.Controllers
{
    public class InfoController : Controller
    {
        private IUserRepository userRep;
        private IProjectRepository projectRep;
        private ITaskRepository taskRep;

        public InfoController(IUserRepository userRepository, 
            IProjectRepository projectRepository, ITaskRepository taskRepository)
        {
            this.userRep = userRepository;
            this.projectRep = projectRepository;
            this.taskRep = taskRepository;
        }
        
        // GET: /Info/
        public ActionResult Index()
        {
            return View("GeneralInfo");
        }

        public PartialViewResult WhatWeDo()
        {
            return PartialView();
        }

        public PartialViewResult Employees()
        {
            // Reuses the search result model as a container for every user, project and task; its
            // Reports list is left unset, so the partial view must not rely on it.
            var searchResult = new SearchResultModel();
            searchResult.Users = userRep.Users.ToList();
            searchResult.Projects = projectRep.Projects.ToList();
            searchResult.Tasks = taskRep.Tasks.ToList();
            return PartialView(searchResult);
        }

        [Authorize]
        public PartialViewResult EmployeesInProjects()
        {
            // The repository's Projects sequence is passed as is, without ToList, so the view
            // enumerates it itself.
            return PartialView(projectRep.Projects);
        }

        [Authorize]
        public PartialViewResult ChartEmployeesPositions()
        {
            return PartialView(userRep.Users);
        }
	}
}
