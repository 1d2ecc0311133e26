/*
 * Lists all projects to signed-in users only. The Authorize attribute turns anonymous requests
 * away, and ToList runs the repository query before the view renders.
 */
using System.Linq;
using System.Web.Mvc;
using SimpleTaskManager.Domain.Abstract;

namespace SimpleTaskManager.WebUI.Controllers
{
    public class ProjectsController : Controller
    {
        private IProjectRepository repository;

        public ProjectsController(IProjectRepository projectRepository)
        {
            repository = projectRepository;
        }

        // GET: /Projects/
        [Authorize]
        public ViewResult Index()
        {
            return View(repository.Projects.ToList());
        }
    }
}
