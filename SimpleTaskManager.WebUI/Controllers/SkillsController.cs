/*
 * Manages the skills catalogue through the injected skill repository. Any signed-in user can list
 * skills, while creating, editing and deleting are limited to the Manager and SuperUser roles.
 * Create and Edit use a GET form followed by a POST. On valid input they save and redirect to the
 * list, and otherwise they redisplay the posted values with their errors.
 */
using SimpleTaskManager.Domain.Abstract;
using System.Linq;
using System.Web.Mvc;
using SimpleTaskManager.Domain.Entities;

namespace SimpleTaskManager.WebUI.Controllers
{
    public class SkillsController : Controller
    {
        private ISkillRepository repository;

        public SkillsController(ISkillRepository skillRepository)
        {
            repository = skillRepository;
        }
        
        // GET: /Skills/
        [Authorize]
        public ViewResult Index()
        {
            // Repeats the role check of the edit actions so the view can hide edit controls from
            // users who would be refused anyway.
            ViewBag.CanEdit = User.IsInRole("Manager") || User.IsInRole("SuperUser");
            return View(repository.Skills.ToList());
        }

        [Authorize(Roles = "Manager, SuperUser")]
        public ActionResult Create()
        {
            return View();
        }

        [HttpPost]
        [Authorize(Roles = "Manager, SuperUser")]
        public ActionResult Create(Skill skill)
        {
            if (ModelState.IsValid)
            {
                repository.Add(skill);
                return RedirectToAction("Index");
            }
            return View(skill);
        }

        [Authorize(Roles = "Manager, SuperUser")]
        public ActionResult Edit(int id)
        {
            // An unknown id gives 404 rather than an empty edit form.
            Skill skill = repository.Skills.SingleOrDefault(s => s.SkillID == id);
            if (skill == null)
                return HttpNotFound();
            return View(skill);
        }

        [HttpPost]
        [Authorize(Roles = "Manager, SuperUser")]
        public ActionResult Edit(Skill skill)
        {
            if (ModelState.IsValid)
            {
                repository.Edit(skill);
                return RedirectToAction("Index");
            }

            return View(skill);
        }

        /// <summary>
        /// Deletion accepts only a POST that carries an anti-forgery token, so a plain link or a
        /// form from another site cannot trigger it.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [Authorize(Roles = "Manager, SuperUser")]
        public ActionResult Delete(int id)
        {
            repository.Delete(id);
            return RedirectToAction("Index");
        }
	}
}
