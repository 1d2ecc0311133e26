/*
 * Handles user accounts over ASP.NET MVC: listing, details with hour totals, creation, editing,
 * password changes, deletion, working-hour entries, skills and skill ratings. Each action reads
 * users through the injected user repository and usually finds the signed-in user by matching
 * Login to User.Identity.Name. Many GET actions treat id 0 as "the signed-in user". POST actions
 * check roles or ownership, then write through the user, hours or user-skill repository. When
 * model state is invalid, they rebuild the view data and show the form again. Rating permission
 * depends on IsUserBossOfUser, which walks task leadership recursively.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using SimpleTaskManager.Domain.Abstract;
using SimpleTaskManager.Domain.Entities;
using SimpleTaskManager.WebUI.Models;

namespace SimpleTaskManager.WebUI.Controllers
{
    public class UserController : Controller
    {
        /// <summary>
        /// Set once by the constructor and shared read-only by every action below.
        /// </summary>
        IUserRepository repository;
        IWorkingHoursEntryRepository hoursRep;
        IPasswordEncrypter passwordEncrypter;
        ISkillRepository skillsRepo;
        IUser_SkillRepository userSkillRepo;

        public UserController(IUserRepository userRepository, IWorkingHoursEntryRepository hours,
            IPasswordEncrypter encrypter, ISkillRepository skills, IUser_SkillRepository userSkills)
        {
            repository = userRepository;
            hoursRep = hours;
            passwordEncrypter = encrypter;
            skillsRepo = skills;
            userSkillRepo = userSkills;
        }

        [Authorize]
        public ViewResult Index(bool showInactive = false)
        {
            ViewBag.ShowEdit = User.IsInRole("SuperUser");
            IQueryable<User> users;
            // The "baseUser" login is left out in both branches, and inactive users appear only
            // when showInactive is true.
            if (showInactive)
                users = repository.Users.Where(u => !u.Login.Equals("baseUser"));
            else users = repository.Users.Where(u => u.StatusRep != (int)StatusEnum.InActive && !u.Login.Equals("baseUser"));
            ViewBag.showInactive = showInactive;
            // The query stays an IQueryable, so the filter and the sort are composed here and run
            // only when the view enumerates the result.
            users = users.OrderBy(u => u.FirstName);
            return View(users);
        }

        [Authorize(Roles = "Manager, SuperUser")]
        public ActionResult Details(int id = 0)
        {
            User model = null;
            // With id 0, Single throws unless exactly one user has the signed-in login. An
            // explicit id uses SingleOrDefault, so an unknown id gives null and then a 404.
            if (id == 0)
                model = repository.Users.Single(u => u.Login.Equals(User.Identity.Name));
            else
                model = repository.Users.SingleOrDefault(u => u.UserID == id);
            if (model == null)
                return HttpNotFound();
            ViewBag.UserSkills = model.User_Skills.Count > 0;
            ViewBag.UserTasks = model.Tasks.Count > 0;

            // Year is compared as well as Month because in January, AddMonths(-1) lands in
            // December of the previous year.
            DateTime previousMonth = DateTime.Now.AddMonths(-1);
            ViewBag.LastMonth = ((from x in model.WorkingHoursEntries
                                where (x.Date.Year == previousMonth.Year) && (x.Date.Month == previousMonth.Month)
                                select x.Hours).Sum());

            ViewBag.ThisMonth = ((from x in model.WorkingHoursEntries
                                where (x.Date.Year == DateTime.Now.Year) && (x.Date.Month == DateTime.Now.Month)
                                select x.Hours).Sum());

            // DayOfWeek counts Sunday as 0, so weeks start on Sunday. On a Wednesday (3), three
            // days are subtracted and .Date drops the time, giving Sunday at midnight. Entries
            // from then up to now are summed, and entries dated after now are excluded.
            DateTime firstDayOfThisWeek = DateTime.Now.AddDays(-(int)DateTime.Now.DayOfWeek).Date;
            ViewBag.ThisWeek = ((from x in model.WorkingHoursEntries
                                where x.Date.CompareTo(DateTime.Now) <= 0 && x.Date.CompareTo(firstDayOfThisWeek) >= 0
                                select x.Hours).Sum());

            return View(model);
        }

        //
        // GET: /User/Create

        [Authorize(Roles = "SuperUser")]
        public ActionResult Create()
        {
            return View();
        }

        //
        // POST: /User/Create

        [HttpPost]
        [Authorize(Roles = "SuperUser")]
        public ActionResult Create(User user)
        {
            // The uniqueness check runs only after Login passes its own field validation. Both
            // sides are lower-cased, so "Admin" clashes with an existing "admin".
            if (ModelState.IsValidField("Login"))
            {
                if (repository.Users.Where(x => x.Login.ToLower().Equals(user.Login.ToLower())).Count() > 0)
                    ModelState.AddModelError("Login", "That login is already taken.");
            }

            if (ModelState.IsValid)
            {
                // The password encrypter is passed to the repository together with the new user.
                repository.CreateUser(user, passwordEncrypter);
                return RedirectToAction("Index");
            }

            return View(user);
        }

        //
        // GET: /User/Edit/5
        [Authorize]
        [ActionName("Edit")]
        public ActionResult Edit(int id = 0)
        {
            ViewBag.Admin = User.IsInRole("SuperUser");
            ViewBag.Manager = User.IsInRole("Manager");
            User user;
            // A Worker always gets their own record, whatever id is requested. For other roles, an
            // unknown nonzero id makes Single throw.
            if (id == 0 || User.IsInRole("Worker"))
            {
                string username = User.Identity.Name;
                user = repository.Users.Single(x => x.Login.Equals(username));
            }
            else
                user = repository.Users.Single(u => u.UserID == id);
            // Only a SuperUser or the account's owner sees the password-change option.
            ViewBag.CanChangePassword = (ViewBag.Admin || user.Login.Equals(User.Identity.Name));
            return View(user);
        }

        //
        // POST: /User/Edit/5
        [Authorize]
        [HttpPost]
        public ActionResult Edit(User user)
        {
            // A Worker may only post their own record, so the posted UserID must belong to the
            // signed-in login. Other roles are not restricted here.
            if (User.IsInRole("Worker") && !repository.Users.Any(x => x.UserID == user.UserID && x.Login.Equals(User.Identity.Name)))
                return View("InsufficientPermissions");
            ViewBag.Admin = User.IsInRole("SuperUser");
            ViewBag.Manager = User.IsInRole("Manager");
            if (ModelState.IsValidField("Login"))
            {
                // The user's own row is excluded, so saving with an unchanged login passes the
                // duplicate check.
                if (repository.Users.Where(x => (x.Login.ToLower().Equals(user.Login.ToLower())) && (x.UserID != user.UserID)).Count() > 0)
                    ModelState.AddModelError("Login", "That login is already taken.");
            }

            if (ModelState.IsValid)
            {
                repository.EditUser(user);
                return RedirectToAction("Index");
            }

            // Recomputed because the redisplayed form needs the same flags the GET action set.
            ViewBag.CanChangePassword = 
                (ViewBag.Admin || user.Login.Equals(User.Identity.Name));
            
            return View(user);
        }

        [Authorize]
        public ActionResult ChangePassword(int id=0)
        {
            User model;
            if (id == 0)
                model = repository.Users.Single(u => u.Login.Equals(User.Identity.Name));
            else
                model = repository.Users.Single(u => u.UserID == id);
            // Only a SuperUser or the owner gets the form, and the model carries just the target
            // UserId.
            if (User.IsInRole("SuperUser") || model.Login.Equals(User.Identity.Name))
            {
                ChangePasswordModel changePassword = new ChangePasswordModel();
                changePassword.UserId = model.UserID;
                return View(changePassword);
            }
            else
                return View("InsufficientPermissions");
        }

        [Authorize]
        [HttpPost]
        public ActionResult ChangePassword(ChangePasswordModel model)
        {
            // The permission check is repeated on POST because UserId comes back from the form.
            User user = repository.Users.Single(u => u.UserID == model.UserId);
            if(!User.IsInRole("SuperUser") && !user.Login.Equals(User.Identity.Name))
                return View("InsufficientPermissions");
            if (ModelState.IsValidField("OldPassword"))
            {
                // The typed old password is hashed with the same encrypter and compared to the
                // stored Password string.
                if (!user.Password.Equals(passwordEncrypter.HashPassword(model.OldPassword)))
                {
                    ModelState.AddModelError("OldPassword", "The password is not correct.");
                }
            }

            // The match check runs only when both fields passed validation, and any mismatch is
            // reported on ConfirmPassword.
            if (ModelState.IsValidField("NewPassword") && ModelState.IsValidField("ConfirmPassword"))
            {
                if (!model.NewPassword.Equals(model.ConfirmPassword))
                {
                    ModelState.AddModelError("ConfirmPassword", "The passwords don't match.");
                }
            }

            if (ModelState.IsValid)
            {
                repository.ChangeUserPassword(user, model.NewPassword, passwordEncrypter);
                // Redirects to Edit with id 0, which is the signed-in user's own page, even after
                // a SuperUser changes another user's password.
                return RedirectToAction("Edit", new { id = 0 });
            }

            return View(model);
        }

        // GET: /User/Delete/5
        [Authorize(Roles="SuperUser")]
        public ActionResult Delete(int id)
        {
            // Single throws for an unknown id instead of returning a 404.
            return View(repository.Users.Single(u => u.UserID == id));
        }

        // POST: /User/Delete/5
        [Authorize(Roles="SuperUser")]
        [HttpPost, ActionName("Delete")]
        public ActionResult DeleteConfirmed(int id)
        {
            // Deletion is left to the repository. No lookup is done here first.
            repository.DeleteUser(id);
            return RedirectToAction("Index");
        }

        [Authorize]
        public ActionResult Hours(int id = 0)
        {
            User user = null;
            // id 0 means the user's own page with edit controls. Any other id shows that
            // employee's hours without them.
            if (id == 0)
            {
                string username = User.Identity.Name;
                user = repository.Users.Single(x => x.Login.Equals(username));
                ViewBag.DisplayEdit = true;
                // On user page
            }
            else
            {
                user = repository.Users.Single(x => x.UserID == id);
                ViewBag.DisplayEdit = false;
                // On Employee page
            }
            
            WorkingHoursModel model = new WorkingHoursModel();
            // The dropdown lists only the tasks this user is assigned to, with TaskID as the value
            // and Name as the text.
            model.UserTasks = new SelectList(user.Tasks.ToList(), "TaskID", "Name");
            model.Date = DateTime.Now;
            model.UserID = user.UserID;
            return View(model);
        }

        [HttpPost]
        [Authorize]
        [ActionName("Hours")]
        public ActionResult Hours(WorkingHoursModel workingHours)
        {
            // Hours may be posted for another user's UserID only by a SuperUser or a Manager.
            if (workingHours.UserID != repository.Users.Single(u => u.Login.Equals(User.Identity.Name)).UserID && !User.IsInRole("SuperUser") && !User.IsInRole("Manager"))
                return View("InsufficientPermissions");
            if (ModelState.IsValid)
            {
                // The entity is copied field by field from the view model, so the task list and
                // other view-only data never reach the repository.
                WorkingHoursEntry working = new WorkingHoursEntry();
                working.Hours = workingHours.Hours;
                working.Date = workingHours.Date;
                working.UserID = workingHours.UserID;
                working.TaskID = workingHours.TaskID;
                hoursRep.Add(working);
                // After saving, a fresh form dated now is returned directly instead of
                // redirecting. DisplayEdit is true only when the hours belong to the signed-in
                // user.
                WorkingHoursModel model = new WorkingHoursModel();
                User user = repository.Users.Single(x => x.UserID == workingHours.UserID);
                ViewBag.DisplayEdit = user.Login.Equals(User.Identity.Name);
                model.UserTasks = new SelectList(user.Tasks.ToList(), "TaskID", "Name");               
                model.Date = DateTime.Now;
                model.UserID = user.UserID;
                return View(model);
            }
            else
            {
                // The SelectList is not posted back, so the task list is rebuilt before the form
                // is shown again.
                workingHours.UserTasks = new SelectList(repository.Users.Single(x => x.UserID == workingHours.UserID).Tasks.ToList(), "TaskID", "Name");
                return View(workingHours);
            }
        }

        [Authorize]
        public PartialViewResult WorkingHoursList(int id = 0)
        {
            User model = null;
            // Same id 0 convention as Hours: the signed-in user's list gets edit controls, and any
            // other user's list does not.
            if (id == 0)
            {
                string username = User.Identity.Name;
                model = repository.Users.Single(x => x.Login.Equals(username));
                ViewBag.DisplayEdit = true;
                // On user page
            }
            else
            {
                model = repository.Users.Single(x => x.UserID == id);
                ViewBag.DisplayEdit = false;
                // On Employee page
            }
            
            return PartialView(model);
        }

        [Authorize]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteHours(int id)
        {
            // A single query checks both the entry id and that its owner is the signed-in login,
            // so only owners can delete entries. SuperUsers and Managers get no exception here.
            if (!hoursRep.WorkingHoursEntries.Any(w => w.WorkingHoursEntryID == id && w.User.Login.Equals(User.Identity.Name)))
                return View("InsufficientPermissions");
            hoursRep.Delete(id);
            // Redirecting without an id lands on the signed-in user's own hours page.
            return RedirectToAction("Hours");
        }

        [Authorize]
        public ActionResult RelatedUsers()
        {

            User user = repository.Users.Single(u => u.Login.Equals(User.Identity.Name));
            List<RelatedUsersModel> model = new List<RelatedUsersModel>();
            // Combines the tasks the user works on, except one named "Internal project", with the
            // tasks the user leads. Union drops tasks that appear in both under the task type's
            // default equality.
            foreach (var task in user.Tasks.Where(t => t.Name != "Internal project").Union(user.LeaderOf))
            {
                // Every other member of each task is added. Someone sharing several tasks appears
                // once per task, because the list is never de-duplicated.
                foreach (var us in task.Group.Where(us => us.UserID != user.UserID))
                {
                    model.Add(new RelatedUsersModel(us));
                }
                // The task's leader is listed unless the signed-in user is that leader.
                if (user.UserID != task.LeaderId || task.LeaderId == null)
                {
                    model.Add(new RelatedUsersModel(task.Leader));
                }
            }

            return PartialView("_RelatedUsersPartial", model);
        }

        [Authorize]
        public ActionResult MyWorkingHours()
        {
            User user = repository.Users.Single(u => u.Login.Equals(User.Identity.Name));
            // The window is 30 days: TimeSpan.Days truncates, so an entry 30 days and some hours
            // old counts and one 31 days old does not. Future-dated entries give negative Days and
            // are counted too.
            IEnumerable<WorkingHoursEntry> lastMonth = user.WorkingHoursEntries.Where(w => new TimeSpan((DateTime.Now).Ticks - w.Date.Ticks).Days <= 30);
            ViewBag.WorkedHours = lastMonth.Sum(e => e.Hours);
            return PartialView("_MyWorkingHoursPartial");
        }
        
        [Authorize]
        public ActionResult Skills(int id = 0)
        {
            User_Skill model = new User_Skill();
            // id 0 selects the signed-in user. The rating starts at 0, so a newly added skill
            // begins unrated.
            model.UserId = id != 0 ? id : repository.Users.Single(u => u.Login.Equals(User.Identity.Name)).UserID;
            model.Rating = 0;

            // Every skill is offered in the dropdown, not just those the user lacks.
            ViewBag.Skills = skillsRepo.Skills.ToList();
            var user = repository.Users.Single(u => u.UserID == model.UserId);
            ViewBag.UserName = user.FirstName + " " + user.LastName;
            return View(model);
        }

        [HttpPost]
        [Authorize]
        [ActionName("Skills")]
        public ActionResult Skills(User_Skill skill)
        {
            // Same rule as posting hours: only the owner, a SuperUser or a Manager may add a skill
            // to this UserId.
            if (skill.UserId != repository.Users.Single(u => u.Login.Equals(User.Identity.Name)).UserID && !User.IsInRole("SuperUser") && !User.IsInRole("Manager"))
                return View("InsufficientPermissions");
            if (ModelState.IsValid)
            {
                repository.AddSkill(skill.UserId, skill);
                // Redirecting back to the GET form for the same user clears the posted values.
                return RedirectToAction("Skills", new {id = skill.UserId});
            }
            else
            {
                // The view data from the GET action is rebuilt so the invalid form can be shown
                // again.
                ViewBag.Skills = skillsRepo.Skills.ToList();
                var user = repository.Users.Single(u => u.UserID == skill.UserId);
                ViewBag.UserName = user.FirstName + " " + user.LastName;
                return View(skill);
            }
        }

        [Authorize]
        public ActionResult SkillsList(int id = 0)
        {
            User user = null;
            if (id == 0)
            {
                string username = User.Identity.Name;
                user = repository.Users.Single(x => x.Login.Equals(username));
                // On user page
            }
            else
            {
                user = repository.Users.Single(x => x.UserID == id);
                // We will shoe the delete button only when we are at the user's own profile
            }
            // The delete button shows only when the listed user is the signed-in user.
            ViewBag.DisplayDelete = User.Identity.Name.Equals(user.Login);
            // Rating is allowed for SuperUsers, Managers, or anyone who leads this user directly
            // or through a chain of task leaders. The requested id is passed as it stands.
            ViewBag.CanRate = (User.IsInRole("SuperUser") || User.IsInRole("Manager")) ||
                IsUserBossOfUser(repository.Users.Single(u => u.Login.Equals(User.Identity.Name)).UserID, id);
            return PartialView(user);
        }

        [Authorize]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteSkill(int id)
        {
            // Single throws for an unknown id. Only the skill's owner may delete it.
            User_Skill skill = userSkillRepo.User_Skills.Single(s => s.User_SkillID == id);
            if (!skill.User.Login.Equals(User.Identity.Name))
                return View("InsufficientPermissions");
            userSkillRepo.Delete(id);
            // skill was loaded before the delete, so its UserId is still available for the
            // redirect.
            return RedirectToAction("Skills", new { id = skill.UserId });
        }

        [Authorize]
        public ActionResult RateSkill(int id)
        {
            // Only loads the skill for the rating form. Permission is checked when the rating is
            // posted.
            User_Skill skill = userSkillRepo.User_Skills.Single(s => s.User_SkillID == id);
            return View(skill);
        }

        [Authorize]
        [ActionName("RateSkill")]
        [HttpPost]
        public ActionResult RateSkill(User_Skill skill)
        {
            // Uses the same three-way permission test as CanRate in SkillsList.
            if (!User.IsInRole("SuperUser") && !User.IsInRole("Manager") &&
                !IsUserBossOfUser(repository.Users.Single(u => u.Login.Equals(User.Identity.Name)).UserID, skill.UserId))
                return View("InsufficientPermissions");
            if (ModelState.IsValid)
            {
                // The signed-in user is recorded as the approver before the edit is saved.
                skill.ApprovedById = repository.Users.Single(u => u.Login.Equals(User.Identity.Name)).UserID;
                userSkillRepo.EditSkill(skill);
                return RedirectToAction("Skills", new { id = skill.UserId });
            }
            return View(skill);
        }

        /// <summary>
        /// This methed cheks recursively if the user with id bosId is a boss
        /// (directly or undirectly) of the user with id subordinateId; visited holds the bosses
        /// already asked, so a leader in their own group, or a circle of leaders, ends the search
        /// </summary>
        private bool IsUserBossOfUser(int bossId, int subordinateId, HashSet<int> visited = null)
        {
            // One set is shared by the whole recursion, so each boss is expanded at most once. Add
            // returns false for an id already seen, which ends that branch.
            visited = visited ?? new HashSet<int>();
            if (!visited.Add(bossId))
                return false;
            User boss = repository.Users.Single(u => u.UserID == bossId);
            // True if any group of a task the boss leads contains the subordinate directly, or
            // contains someone who is in turn the subordinate's boss. For example, if A leads a
            // task with B and B leads a task with C, then asking about A and C fails the direct
            // test, recurses into B, and finds C. Any stops at the first match.
            return boss.LeaderOf.Any(t => t.Group.Any(g => g.UserID == subordinateId) || 
                        t.Group.Any(g => IsUserBossOfUser(g.UserID, subordinateId, visited)));
        }
    }
}
