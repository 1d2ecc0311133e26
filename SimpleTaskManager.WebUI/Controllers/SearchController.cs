/*
 * Runs a case-insensitive substring search over users, projects, tasks and reports and renders the
 * combined results, while SearchEngine supplies the search box partial. The term is lowercased
 * once and each compared field is lowercased before Contains, so "ann" matches a last name
 * "Hanna". ViewBag.Found starts false with a default no-results message and turns true only when
 * at least one of the four result lists is non-empty.
 */
using SimpleTaskManager.Domain.Abstract;
using SimpleTaskManager.Domain.Entities;
using SimpleTaskManager.WebUI.Models;
using System.Linq;
using System.Web.Mvc;

namespace SimpleTaskManager.WebUI.Controllers
{
    public class SearchController : Controller
    {
        private IProjectRepository projects;
        private ITaskRepository tasks;
        private IUserRepository users;
        private IReportRepository reports;

        public SearchController(IProjectRepository projects, ITaskRepository tasks, 
            IUserRepository users, IReportRepository reports)
        {
            this.projects = projects;
            this.tasks = tasks;
            this.users = users;
            this.reports = reports;
        }

        // GET: /Search/
        public PartialViewResult SearchEngine()
        {
            return PartialView();
        }

        [Authorize]
        public ViewResult Index (string search = null)
        {
            var searchResult = new SearchResultModel();

            ViewBag.Found = false;
            ViewBag.Message = "Sorry. No results found.";
            // ShowEdit lets the view offer edit links only to members of the SuperUser role.
            ViewBag.ShowEdit = User.IsInRole("SuperUser");

            // Without a term, all four lists stay unset and the view receives Found false.
            if (search != null)
            {
                search = search.ToLower();
                // A user matches on first name, last name, or the name of any skill linked to
                // them.
                searchResult.Users = users.Users.Where(u => u.FirstName.ToLower().Contains(search)
                    || u.LastName.ToLower().Contains(search)
                    || u.User_Skills.Count(s => s.Skill.Name.ToLower().Contains(search)) > 0).ToList();
                // A project has no searchable fields of its own here, so it is matched through its
                // main task: the task name, description, leader names or parent task name.
                searchResult.Projects = projects.Projects.Where
                    (p => p.MainTask.Name.ToLower().Contains(search) || p.MainTask.Leader.FirstName.ToLower().Contains(search)
                        || p.MainTask.Leader.LastName.ToLower().Contains(search) || p.MainTask.ParentTask.Name.ToLower().Contains(search)
                        || p.MainTask.Description.ToLower().Contains(search)).ToList();
                searchResult.Tasks = tasks.Tasks.Where
                   (t => t.Name.ToLower().Contains(search) || t.Leader.FirstName.ToLower().Contains(search)
                        || t.Leader.LastName.ToLower().Contains(search) || t.ParentTask.Name.ToLower().Contains(search)
                        || t.Description.ToLower().Contains(search)).ToList();
                // The creator's first and last names are joined with a space before matching, so
                // "jo sm" finds a report created by Jo Smith.
                searchResult.Reports = reports.ReportHeaders.Where
                    (r => r.Name.ToLower().Contains(search) || r.Details.FileName.ToLower().Contains(search)
                        || (r.CreatedBy.FirstName + " " + r.CreatedBy.LastName).ToLower().Contains(search) || r.Task.Name.ToLower().Contains(search)).ToList();
                if (searchResult.Users.Count > 0 || searchResult.Tasks.Count > 0 || searchResult.Projects.Count > 0 || searchResult.Reports.Count > 0)
                    ViewBag.Found = true;
            }   
           
            return View(searchResult);
        }
	}
}
