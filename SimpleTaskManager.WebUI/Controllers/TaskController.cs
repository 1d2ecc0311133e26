/*
 * Serves the pages, partial views and AJAX endpoints for a tree of tasks. Each task has an
 * optional ParentTask, SubTasks, a Leader, a Group of users, sibling Requirements and uploaded
 * Reports. Nearly every action first loads the task through GetTaskByID. Actions that change data
 * then check IsUserLeader, which walks up the parent chain, so a leader of any ancestor counts as
 * a leader of the task. When a permission check fails, the action returns 404 rather than an
 * authorization error. Reports also let the task's group members upload, and report downloads are
 * limited to leaders and the report's author.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using System.Web;
using System.Web.Mvc;
using SimpleTaskManager.Domain.Abstract;
using SimpleTaskManager.Domain.Entities;
using SimpleTaskManager.WebUI.Models;

namespace SimpleTaskManager.WebUI.Controllers
{
    public class TaskController : Controller
    {
        /// <summary>
        /// Source of all task reads and every task write (create, edit, delete, requirements, group
        /// membership, reports).
        /// </summary>
        private ITaskRepository repository;
        /// <summary>
        /// Supplies user lists for the views and resolves the signed-in user by matching Login
        /// against User.Identity.Name.
        /// </summary>
        private IUserRepository userRepository;

        public TaskController(ITaskRepository taskRepository, IUserRepository userRepository)
        {
            repository = taskRepository;
            this.userRepository = userRepository;
        }

        //
        // GET: /Task/Details/5
        [Authorize]
        public ActionResult Details(int id)
        {
            Domain.Entities.Task task = GetTaskByID(id);
            if (task == null)
            {
                // An unknown id ends here, before IsUserLeader or the view see a null task.
                return HttpNotFound();
            }
            // Tells the view whether to show leader-only controls.
            ViewBag.IsLeader = IsUserLeader(task);
            return View(task);
        }

        //
        // GET: /Task/Header/5
        public ActionResult Header(int id, int page)
        {
            Domain.Entities.Task task = GetTaskByID(id);
            if (task == null)
            {
                return HttpNotFound();
            }
            // The page number is passed through to the view unchanged.
            ViewBag.SelectedPage = page;
            return View(task);
        }

        //
        // GET: /Task/Footer/5
        public ActionResult Footer(int id)
        {
            Domain.Entities.Task task = GetTaskByID(id);
            // IsUserLeader returns false for a null task, so the flag is false when the id is
            // unknown.
            ViewBag.IsLeader = IsUserLeader(task);
            return View(task);
        }

        //
        // GET: /Task/Create/5
        [Authorize]
        public ActionResult Create(int parentId)
        {
            Domain.Entities.Task parentTask = GetTaskByID(parentId);
            // A parentId of -1 means a new top-level task, so the leader check is skipped.
            // Otherwise the user must lead the parent or one of its ancestors. A parent id that
            // matches no task gives a null task, which makes IsUserLeader false and returns 404.
            if (parentId != -1 && !IsUserLeader(parentTask))
            {
                return HttpNotFound();
            }    

            // ViewBag does not survive to the POST, so the parent id goes to the view and is
            // posted back.
            ViewBag.ParentId = parentId;
            ViewBag.UserList = userRepository.Users.AsEnumerable();
            return View();
        }

        //
        // POST: /Task/Create/5
        [HttpPost]
        [Authorize]
        public ActionResult Create(Domain.Entities.Task task, int parentId)
        {
            // Repeats the GET check, because the POST can be sent without loading the form first.
            if (parentId != -1 && !IsUserLeader(GetTaskByID(parentId)))
            {
                return HttpNotFound();
            }

            // Runs only if Name already passed binding and validation, so a field holds at most
            // one error. The match is case-insensitive across all tasks, not only siblings:
            // "Design" is rejected when "design" exists anywhere.
            if (ModelState.IsValidField("Name") && repository.Tasks.Any(x => x.Name.Equals(task.Name, StringComparison.OrdinalIgnoreCase)))
            {
                ModelState.AddModelError("Name", "That name is already taken.");
            }

            // The deadline must be strictly later than the server's local time. A value equal to
            // now gives CompareTo 0 and is rejected.
            if (ModelState.IsValidField("EndDate") && task.EndDate.CompareTo(DateTime.Now) <= 0) 
            {
                ModelState.AddModelError("EndDate", "The deadline has to be in the future.");
            }

            if (ModelState.IsValid)
            {
                // The -1 sentinel goes to CreateSubTask as-is. The redirect returns to the
                // parent's details, or to the project list for a top-level task.
                repository.CreateSubTask(parentId, task);
                return (parentId != -1) ? RedirectToAction("Details", new {id = parentId}) : RedirectToAction("Index", "Projects");
            }

            // The user list and parent id are rebuilt before the form is redisplayed with its
            // errors.
            ViewBag.ParentId = parentId;
            ViewBag.UserList = userRepository.Users.AsEnumerable();
            return View(task);
        }

        //
        // GET: /Task/Edit/5
        [Authorize]
        [ActionName("Edit")]
        public ActionResult Edit(int id)
        {
            Domain.Entities.Task task = GetTaskByID(id);
            if (!IsUserLeader(task))
            {
                return HttpNotFound();    
            }

            ViewBag.UserList = userRepository.Users.AsEnumerable();
            return View(task);
        }

        //
        // POST: /Task/Edit/5
        [Authorize]
        [HttpPost]
        public ActionResult Edit(Domain.Entities.Task task)
        {
            // The stored task is loaded without change tracking, so the leader check uses the
            // saved Leader and parents, not values from the posted form. The context also keeps no
            // extra tracked copy of this task.
            if (!IsUserLeader(repository.Tasks.AsNoTracking().SingleOrDefault(t => t.TaskID == task.TaskID)))
            {
                return HttpNotFound();
            }

            if (ModelState.IsValidField("Name"))
            {
                // Excludes the task itself, so saving without renaming does not collide with its
                // own name.
                if (repository.Tasks.Any(x => x.Name.Equals(task.Name, StringComparison.OrdinalIgnoreCase) && x.TaskID != task.TaskID))
                {
                    ModelState.AddModelError("Name", "That name is already taken.");   
                }
            }

            if (ModelState.IsValid)
            {
                repository.EditTask(task);
                // Returns to the parent's details when the posted task carries a ParentTask;
                // otherwise returns to its own details.
                return RedirectToAction("Details", new { id = (task.ParentTask != null) ? task.ParentTask.TaskID : task.TaskID });
            }

            ViewBag.UserList = userRepository.Users.AsEnumerable();
            return View(task);
        }

        //
        // GET: /Task/Delete/5
        [Authorize]
        public ActionResult Delete(int id)
        {
            Domain.Entities.Task task = GetTaskByID(id);
            if (!IsUserLeader(task))
            {
                return HttpNotFound();
            }
            return View(task);
        }

        //
        // POST: /Task/Delete/5
        [Authorize]
        [HttpPost, ActionName("Delete")]
        public ActionResult DeleteConfirmed(int id)
        {
            Domain.Entities.Task task = GetTaskByID(id);
            if (!IsUserLeader(task))
            {
                return HttpNotFound();
            }
            // The parent is read before the delete, because the redirect needs its id afterwards.
            Domain.Entities.Task parentTask = task.ParentTask;
            repository.DeleteTask(id);
            return (parentTask != null) ? RedirectToAction("Details", new {id = parentTask.TaskID}) : RedirectToAction("Index", "Projects");
        }

        //
        // GET: /Task/AddRequirement/5
        [Authorize]
        public ActionResult AddRequirement(int id)
        {
            Domain.Entities.Task task = GetTaskByID(id);

            // Siblings are all subtasks of the same parent, ordered by name, including this task.
            // A top-level task gets an empty list.
            ViewBag.Siblings = (task.ParentTask != null) ? task.ParentTask.SubTasks.OrderBy(t => t.Name).AsEnumerable() : new List<Domain.Entities.Task>().AsEnumerable();

            return PartialView(task);
        }

        //
        // POST: /Task/AddRequirement/5
        [HttpPost]
        [Authorize]
        public ActionResult AddRequirement(FormCollection formData, int id)
        {
            Domain.Entities.Task task = GetTaskByID(id);
            if (!IsUserLeader(task))
            {
                return HttpNotFound();
            }

            // GetValues returns null when no "tasks" field was posted. That means every box was
            // cleared, so all requirements are removed.
            string[] tasks = Request.Form.GetValues("tasks");

            if (tasks == null)
            {
                // Re-reads the collection on each pass and ends only once the Requirements seen
                // through this task are empty.
                while (task.Requirements.Count > 0)
                {
                    repository.RemoveRequirement(task.TaskID, task.Requirements.First().TaskID);
                }
            }
            else
            {
                List<int> convertedTaskIds = new List<int>();
                // int.Parse throws a FormatException if a posted value is not an integer.
                tasks.ToList().ForEach(t => convertedTaskIds.Add(int.Parse(t)));
                foreach (int reqId in convertedTaskIds)
                {
                    // Adds only ids that are not yet requirements, so ones already present are
                    // left alone.
                    if (!task.Requirements.Any(t => t.TaskID.Equals(reqId)))
                    {
                        repository.AddRequirement(task.TaskID, reqId);       
                    }
                }

                // Removes requirements missing from the post, one per pass, until the stored set
                // matches the posted one. Example: existing {2,5} and posted {5,7}: the loop above
                // adds 7, and this loop removes 2.
                while (task.Requirements.Any(t => !convertedTaskIds.Contains(t.TaskID)))
                {
                    repository.RemoveRequirement(task.TaskID, task.Requirements.First(t => !convertedTaskIds.Contains(t.TaskID)).TaskID);
                }
            }

            // The caller is an AJAX form and only receives a success flag.
            return Json(new { success = true });
        }


        // GET: /Task/SubTaskList/5
        public ActionResult SubTaskList(int id)
        {
            Domain.Entities.Task task = GetTaskByID(id);

            ViewBag.IsLeader = IsUserLeader(task);
            return PartialView("_SubTaskListPartial", task);
        }


        //
        // GET: /Task/People/5
        [Authorize]
        public ActionResult People(int id)
        {
            Domain.Entities.Task task = GetTaskByID(id);

            ViewBag.IsLeader = IsUserLeader(task);
            return View(task);
        }

        //
        // GET: /Task/PeopleListPartial/5
        public ActionResult PeopleListPartial(int id)
        {
            Domain.Entities.Task task = GetTaskByID(id);

            return PartialView("_PeopleListPartial", task.Group.AsEnumerable());
        }

        //
        // GET: /Task/AssignPeople/5
        public ActionResult AssignPeople(int id)
        {
            Domain.Entities.Task task = GetTaskByID(id);

            // A subtask can only draw people from its parent's group. A top-level task can draw
            // from all users. In both cases only users whose stored status equals StatusEnum.Hired
            // are offered.
            ViewBag.UserList = (task.ParentTask != null) ? task.ParentTask.Group.Where(u => u.StatusRep == (int)StatusEnum.Hired).AsEnumerable() : userRepository.Users.Where(u => u.StatusRep == (int)StatusEnum.Hired).AsEnumerable();

            return PartialView(task);
        }

        //
        // POST: /Task/AssignPeople/5
        [HttpPost]
        public ActionResult AssignPeople(FormCollection formData, int id)
        {
            Domain.Entities.Task task = GetTaskByID(id);
            if (!IsUserLeader(task))
            {
                return HttpNotFound();
            }

            // Same synchronisation as AddRequirement, applied to group membership. A null result
            // means everyone was unchecked and the group is emptied.
            string[] users = Request.Form.GetValues("users");

            if (users == null)
            {
                while (task.Group.Count > 0)
                {
                    repository.RemoveUserFromGroup(task.TaskID, task.Group.First().UserID);
                }
            }
            else
            {
                List<int> convertedUserIds = new List<int>();
                users.ToList().ForEach(u => convertedUserIds.Add(int.Parse(u)));
                foreach (int userId in convertedUserIds)
                {
                    if (!task.Group.Any(u => u.UserID.Equals(userId)))
                    {
                        repository.AssignUserToTask(task.TaskID, userId);
                    }
                }

                // Removes members who were not posted until the group matches the posted ids.
                // Example: group {1,4} and posted {4}: user 1 is removed.
                while (task.Group.Any(u => !convertedUserIds.Contains(u.UserID)))
                {
                    repository.RemoveUserFromGroup(task.TaskID, task.Group.First(u => !convertedUserIds.Contains(u.UserID)).UserID);
                }
            }

            return Json(new { success = true });
        }

        //
        // GET: /Task/GroupList/5
        public ActionResult GroupList(int id)
        {
            Domain.Entities.Task task = GetTaskByID(id);

            return PartialView("_GroupListPartial", task);
        }

        //
        // GET: /Task/SubtaskPeopleList/5
        public ActionResult SubtaskPeopleList(int id)
        {
            Domain.Entities.Task task = GetTaskByID(id);

            ViewBag.IsLeader = IsUserLeader(task);
            return PartialView("_SubtaskPeopleListPartial", task);
        }

        // 
        // GET: /Task/Reports/5
        [Authorize]
        public ActionResult Reports(int id)
        {
            Domain.Entities.Task task = GetTaskByID(id);

            ViewBag.Reports = task.Reports;
            // Unlike leader checks, this looks only at this task's group and its own Leader, not
            // at ancestors.
            ViewBag.CanAddReport = IsUserInGroupOrLeader(task);

            return View(task);
        }

        //
        // GET: /Task/UploadReport/5
        [Authorize]
        public ActionResult UploadReport(int id)
        {
            Domain.Entities.Task task = GetTaskByID(id);
            // Same membership rule as the POST, so only people who could store a report see the
            // form.
            if (!IsUserInGroupOrLeader(task))
            {
                return HttpNotFound();
            }

            ViewBag.TaskId = id;
            
            return View();
        }

        //
        // POST: /Task/UploadReport/5
        [Authorize]
        [HttpPost]
        public ActionResult UploadReport(ReportHeader report, int id)
        {
            Domain.Entities.Task task = GetTaskByID(id);
            // A user who fails the check gets the form back with no added error, and nothing is
            // stored.
            if (IsUserInGroupOrLeader(task))
            {
                UploadedFile file = RetrieveFileFromRequest();
                // Requires a non-empty file from either upload path plus a valid report model. The
                // File error below is added when any of these fails.
                if (file != null && file.FileSize > 0 && ModelState.IsValid)
                {
                    // PrepareReport combines the posted header fields, the file and the uploader
                    // into what AddReport stores.
                    repository.AddReport(id, report.PrepareReport(file, GetCurrentUser()));
                    return RedirectToAction("Reports", new {id = id});
                }
                ModelState.AddModelError("File", "Select a file with a length greater than 0.");
            }
            
            ViewBag.TaskId = id;
            return View(report);
        }

        //
        // GET: /Task/ReportDetails/2/0
        [Authorize]
        public ActionResult ReportDetails(int taskId, int reportId)
        {
            Domain.Entities.Task task = GetTaskByID(taskId);
            // Single throws if this task has no report with that id.
            ReportHeader report = task.Reports.Single(r => r.ReportHeaderID.Equals(reportId));
            ViewBag.CanApprove = IsUserLeader(task);
            // ViewBag is dynamic, so this ORs the leader flag with an author check. Leaders of any
            // ancestor and the report's author may open it.
            ViewBag.CanOpen = ViewBag.CanApprove || report.CreatedBy.Login.Equals(User.Identity.Name);
            ViewBag.TaskId = taskId;

            return View(report);
        }

        //
        // GET: /Task/ReportData/2/0
        [Authorize]
        public ActionResult ReportData(int taskId, int reportId)
        {
            Domain.Entities.Task task = GetTaskByID(taskId);
            ReportHeader report = task.Reports.Single(r => r.ReportHeaderID.Equals(reportId));

            // Only leaders or the author may download. A report without Details also ends in 404.
            if (IsUserLeader(task) || report.CreatedBy.Login.Equals(User.Identity.Name))
            {
                if (report.Details != null)
                {
                    // Streams the stored bytes with their saved content type and file name.
                    return new BinaryResult(report.Details.Data, report.Details.ContentType, report.Details.FileName);
                }
            }
            return HttpNotFound();
        }

        //
        // GET: /Task/ApproveReport/2/0
        [Authorize]
        public ActionResult ApproveReport(int taskId, int reportId)
        {
            Domain.Entities.Task task = GetTaskByID(taskId);
            ReportHeader report = task.Reports.Single(r => r.ReportHeaderID.Equals(reportId));
            // The report is looked up before the check, so a bad reportId throws even for
            // non-leaders.
            if (!IsUserLeader(task))
            {
                return HttpNotFound();
            }

            ViewBag.TaskId = taskId;
            return View(report);
        }

        //
        // POST: /Task/ApproveReport/2/0
        [ActionName("ApproveReport")]
        [HttpPost]
        [Authorize]
        public ActionResult ApproveReportConfirmed(int taskId, int reportId)
        {
            if (!IsUserLeader(GetTaskByID(taskId)))
            {
                return HttpNotFound();
            }

            // Records the approving user's id with the approval.
            repository.ApproveReport(taskId, reportId, GetCurrentUser().UserID);

            // Redirects after the POST so refreshing the details page does not resend the
            // approval.
            return RedirectToAction("ReportDetails", new { taskId = taskId, reportId = reportId });
        }

        //
        // GET: /Task/TaskStructure/5
        public ActionResult TaskStructure(int id)
        {
            Domain.Entities.Task task = GetTaskByID(id);

            // Builds a breadcrumb of ancestors only, without the task itself. Example: for chain A
            // > B > C, id of C yields [A, B] after Reverse. An unknown id yields an empty list.
            List<Domain.Entities.Task> taskStructure = new List<Domain.Entities.Task>();
            if (task != null)
            {
                Domain.Entities.Task parent = task.ParentTask;
                while (parent != null)
                {
                    taskStructure.Add(parent);
                    parent = parent.ParentTask;
                }
                taskStructure.Reverse();
            }

            return PartialView("_TaskStructurePartial", taskStructure.AsEnumerable());
        }

        /////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        //////////////////////////  HELPERS  ////////////////////////////////////////////////////////////////////////////////////////////////

        private Domain.Entities.Task GetTaskByID(int id)
        {
            // Returns null when no task has the id, and throws if more than one does.
            return repository.Tasks.SingleOrDefault(p => p.TaskID.Equals(id));
        }

        /// <summary>
        /// Recursive leader test. A null task is false, and a task without a leader defers to its
        /// parent. Example: the user leads A, and C sits under leaderless B under A. C's leader is
        /// someone else, so the test checks B, which has no leader and defers to A, which matches.
        /// The login comparison is ordinal and case-sensitive.
        /// </summary>
        private bool IsUserLeader(Domain.Entities.Task task)
        {
            if (task == null)
            {
                return false;
            }
            
            if (task.Leader == null)
            {
                return IsUserLeader(task.ParentTask);
            }
            
            return task.Leader.Login.Equals(User.Identity.Name) || IsUserLeader(task.ParentTask);
        }

        private bool IsUserInGroupOrLeader(Domain.Entities.Task task)
        {
            // True for direct group members or this task's own leader. Matching uses the same
            // case-sensitive login comparison.
            return task.Group.Any(u => u.Login.Equals(User.Identity.Name)) || (task.Leader != null && task.Leader.Login.Equals(User.Identity.Name));
        }

        private User GetCurrentUser()
        {
            // Single throws unless exactly one user has the signed-in login.
            return userRepository.Users.Single(u => u.Login.Equals(User.Identity.Name));
        }

        /// <summary>
        /// Reads an upload in one of two ways. A multipart form uses its first file. Otherwise the
        /// raw request body is used, with name and type taken from the X-File-Name and X-File-Type
        /// headers. It always returns an object. FileSize is 0 when neither source has data, which
        /// UploadReport rejects.
        /// </summary>
        private UploadedFile RetrieveFileFromRequest()
        {
            string filename = null;
            string contentType = null;
            byte[] fileContents = null;

            if (Request.Files.Count > 0)
            {
                // Only the first posted file is used; any others are ignored.
                HttpPostedFileBase file = Request.Files[0];
                fileContents = new Byte[file.ContentLength];
                file.InputStream.Read(fileContents, 0, file.ContentLength);
                contentType = file.ContentType;
                filename = file.FileName;
            }
            else if (Request.ContentLength > 0)
            {
                // The buffer is sized from the request's declared content length.
                fileContents = new Byte[Request.ContentLength];
                Request.InputStream.Read(fileContents, 0, Request.ContentLength);
                filename = Request.Headers["X-File-Name"];
                contentType = Request.Headers["X-File-Type"];
            }

            return new UploadedFile
                       {
                           Filename = filename,
                           ContentType = contentType,
                           FileSize = (fileContents != null) ? fileContents.Length : 0,
                           Contents = fileContents
                       };
        }
    }
}
