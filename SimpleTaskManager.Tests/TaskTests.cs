/*
 * Exercises tasks and projects: the name and deadline rules, progress, which actions only leaders
 * may use, deletion with subtasks, requirements among siblings, group membership and report files.
 * Every test starts with the administrator and the workers amy and bob, whose ids are kept in
 * fields. CreateTask runs as amy, so she leads every task unless an edit hands it to bob.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using SimpleTaskManager.Domain.Entities;
using SimpleTaskManager.WebUI.Models;
using Xunit;

namespace SimpleTaskManager.Tests
{
    public class TaskTests : Site
    {
        /// <summary>
        /// Set in the constructor, which xUnit runs again for every test, so the ids belong to this
        /// test's database.
        /// </summary>
        private readonly int amy, bob;

        public TaskTests()
        {
            CreateAdmin();
            amy = CreateUser("amy", UserRole.Worker);
            bob = CreateUser("bob", UserRole.Worker);
        }

        [Fact]
        public void CreateProjectChecksNameAndDeadline()
        {
            // Two faults in one post: the name differs from the existing "Internal project" only
            // in case, and the deadline is in the past. Both errors are expected in the same
            // response.
            var refused = (ViewResult)Post("amy", "Task", "Create", "parentId=-1", "Name=INTERNAL project&GroupSize=1&EndDate=2001-01-01");
            Assert.Equal("That name is already taken.", refused.ViewData.ModelState["Name"].Errors.Single().ErrorMessage);
            Assert.Equal("The deadline has to be in the future.", refused.ViewData.ModelState["EndDate"].Errors.Single().ErrorMessage);

            CreateTask("amy", -1, "Website");
            var projects = (List<Project>)((ViewResult)Get("amy", "Projects", "Index")).Model;
            // Projects are listed in creation order, with the existing "Internal project" first.
            Assert.Equal(new[] { "Internal project", "Website" }, projects.Select(p => p.MainTask.Name).ToArray());
        }

        [Fact]
        public void DetailsShowProgressFromSubTasksAndTheParents()
        {
            int project = CreateTask("amy", -1, "Website");
            int design = CreateTask("amy", project, "Design");
            int mockups = CreateTask("amy", design, "Mockups");
            CreateTask("amy", project, "Build");
            using (var db = Db())
            {
                // Tree: Website has Design (with Mockups under it) and Build. Only Mockups is
                // finished, written straight to the database.
                db.Tasks.Single(t => t.TaskID == mockups).Status = TaskStatusEnum.Finished;
                db.SaveChanges();
            }

            var details = (ViewResult)Get("bob", "Task", "Details", "id=" + project);
            // With the Design branch finished and Build not started, the project is expected at
            // 0.5.
            Assert.Equal(0.5m, ((Task)details.Model).Progress);
            Assert.False(details.ViewBag.IsLeader);
            var parents = (IEnumerable<Task>)((PartialViewResult)Get("bob", "Task", "TaskStructure", "id=" + mockups)).Model;
            // TaskStructure returns the ancestors of Mockups from the top down, without Mockups
            // itself.
            Assert.Equal(new[] { "Website", "Design" }, parents.Select(t => t.Name).ToArray());
            Assert.IsType<HttpNotFoundResult>(Get("bob", "Task", "Details", "id=999"));
            // Built in memory, with no subtasks and a start and end on the same day; its progress
            // is expected to be 0.
            var sameDay = new Task { SubTasks = new List<Task>(), Status = TaskStatusEnum.InProgress, StartDate = DateTime.Today, EndDate = DateTime.Today };
            Assert.Equal(0m, sameDay.Progress);
        }

        [Fact]
        public void OnlyLeadersAboveCreateSubTasks()
        {
            int project = CreateTask("amy", -1, "Website");
            int design = CreateTask("amy", project, "Design");
            // amy, who leads Design, hands it to bob; the post carries every field so none is
            // blanked.
            Post("amy", "Task", "Edit", "", "TaskID=" + design + "&Name=Design&LeaderId=" + bob + "&GroupSize=1&EndDate=2099-01-01&StartDate=2020-01-01&Status=New&Rating=0");

            // bob leads Design but not the project, so he may add subtasks only under Design.
            Assert.IsType<HttpNotFoundResult>(Get("bob", "Task", "Create", "parentId=" + project));
            Assert.IsType<HttpNotFoundResult>(Post("bob", "Task", "Create", "parentId=" + project, "Name=Sneak&GroupSize=1&EndDate=2099-01-01"));
            Assert.IsType<ViewResult>(Get("bob", "Task", "Create", "parentId=" + design));
            // amy may still add under Design, since she leads the project above it.
            Assert.IsType<ViewResult>(Get("amy", "Task", "Create", "parentId=" + design));
            // "website" clashes with the project "Website" although it sits at a different level,
            // so name uniqueness ignores case and is not limited to siblings.
            var sameName = (ViewResult)Post("bob", "Task", "Create", "parentId=" + design, "Name=website&GroupSize=1&EndDate=2099-01-01");
            Assert.False(sameName.ViewData.ModelState.IsValidField("Name"));
        }

        [Fact]
        public void EditKeepsHiddenFieldsAndRefusesATakenName()
        {
            int project = CreateTask("amy", -1, "Website");
            CreateTask("amy", -1, "Shop");
            Assert.IsType<HttpNotFoundResult>(Get("bob", "Task", "Edit", "id=" + project));
            // Ends with "Name=" so each call below appends its own name; StartDate, Status, Rating
            // and Description are the fields checked afterwards.
            string form = "TaskID=" + project + "&LeaderId=" + amy + "&GroupSize=3&EndDate=2099-01-01&Description=New&StartDate=2020-02-02&Status=InProgress&Rating=4&Name=";

            // A non-leader's post answers Not Found rather than an error view.
            Assert.IsType<HttpNotFoundResult>(Post("bob", "Task", "Edit", "", form + "Bobs"));
            // "SHOP" clashes with "Shop" regardless of case.
            Assert.False(((ViewResult)Post("amy", "Task", "Edit", "", form + "SHOP")).ViewData.ModelState.IsValid);
            // Keeping its own name is accepted; the task does not clash with itself.
            Assert.IsType<RedirectToRouteResult>(Post("amy", "Task", "Edit", "", form + "Website"));
            using (var db = Db())
            {
                var task = db.Tasks.Single(t => t.TaskID == project);
                Assert.Equal(new DateTime(2020, 2, 2), task.StartDate);
                Assert.Equal(TaskStatusEnum.InProgress, task.Status);
                Assert.Equal(4, task.Rating);
                Assert.Equal("New", task.Description);
            }
        }

        [Fact]
        public void DeleteTakesTheSubTasksAlong()
        {
            int project = CreateTask("amy", -1, "Website");
            int design = CreateTask("amy", project, "Design");
            CreateTask("amy", design, "Mockups");
            // bob leads nothing here, so both the delete form and the delete post answer Not
            // Found.
            Assert.IsType<HttpNotFoundResult>(Get("bob", "Task", "Delete", "id=" + design));
            Assert.IsType<HttpNotFoundResult>(Post("bob", "Task", "Delete", "id=" + design, ""));

            var toParent = (RedirectToRouteResult)Post("amy", "Task", "Delete", "id=" + design, "");
            // Deleting a subtask returns to its parent, whose id is in the route values.
            Assert.Equal(project, toParent.RouteValues["id"]);
            var toProjects = (RedirectToRouteResult)Post("amy", "Task", "Delete", "id=" + project, "");
            Assert.Equal("Projects", toProjects.RouteValues["controller"]);
            using (var db = Db())
            {
                // Only the existing task and project remain, so Mockups went with Design.
                Assert.Equal(new[] { "Internal project" }, db.Tasks.Select(t => t.Name).ToArray());
                Assert.Equal(1, db.Projects.Count());
            }
        }

        [Fact]
        public void RequirementsFollowTheTickedSiblings()
        {
            int project = CreateTask("amy", -1, "Website");
            int build = CreateTask("amy", project, "Build");
            int design = CreateTask("amy", project, "Design");
            int test = CreateTask("amy", project, "Test");
            // Reads the requirement ids with a new context each time, sorted, so every check sees
            // what the last post saved.
            Func<int[]> required = () => { using (var db = Db()) return db.Tasks.Single(t => t.TaskID == test).Requirements.Select(t => t.TaskID).OrderBy(i => i).ToArray(); };

            var siblings = (IEnumerable<Task>)((PartialViewResult)Get("amy", "Task", "AddRequirement", "id=" + test)).ViewBag.Siblings;
            // The sibling list includes Test itself, in creation order.
            Assert.Equal(new[] { "Build", "Design", "Test" }, siblings.Select(t => t.Name).ToArray());
            Assert.IsType<HttpNotFoundResult>(Post("bob", "Task", "AddRequirement", "id=" + test, "tasks=" + build));
            // The repeated "tasks" key binds as a list. The next post, with only Design, replaces
            // the set instead of adding to it.
            Post("amy", "Task", "AddRequirement", "id=" + test, "tasks=" + build + "&tasks=" + design);
            Assert.Equal(new[] { build, design }, required());
            Post("amy", "Task", "AddRequirement", "id=" + test, "tasks=" + design);
            Assert.Equal(new[] { design }, required());
            // A post with no ticked task returns JSON and clears every requirement.
            Assert.IsType<JsonResult>(Post("amy", "Task", "AddRequirement", "id=" + test, ""));
            Assert.Empty(required());
        }

        [Fact]
        public void PeopleComeFromTheParentGroup()
        {
            int project = CreateTask("amy", -1, "Website");
            int design = CreateTask("amy", project, "Design");
            // Deleting bob makes him inactive, which drops him from the candidates below.
            Post("admin", "User", "Delete", "id=" + UserId("bob"), "");
            var hired = (IEnumerable<User>)((PartialViewResult)Get("amy", "Task", "AssignPeople", "id=" + project)).ViewBag.UserList;
            Assert.Equal(new[] { "admin", "amy" }, hired.Select(u => u.Login).ToArray());

            // An anonymous post answers Not Found, not Unauthorized.
            Assert.IsType<HttpNotFoundResult>(Post(null, "Task", "AssignPeople", "id=" + project, "users=" + amy));
            Post("amy", "Task", "AssignPeople", "id=" + project, "users=" + amy);
            var fromParent = (IEnumerable<User>)((PartialViewResult)Get("amy", "Task", "AssignPeople", "id=" + design)).ViewBag.UserList;
            // Once the project's group holds only amy, Design's candidates are that group.
            Assert.Equal(new[] { "amy" }, fromParent.Select(u => u.Login).ToArray());
            Post("amy", "Task", "AssignPeople", "id=" + design, "users=" + amy);
            // SubtaskPeopleList shows each subtask's group.
            var subtaskPeople = (Task)((PartialViewResult)Get("amy", "Task", "SubtaskPeopleList", "id=" + project)).Model;
            Assert.Equal("amy", subtaskPeople.SubTasks.Single().Group.Single().Login);

            // Posting no users empties the project's group.
            Post("amy", "Task", "AssignPeople", "id=" + project, "");
            Assert.Empty((IEnumerable<User>)((PartialViewResult)Get("amy", "Task", "PeopleListPartial", "id=" + project)).Model);
        }

        [Fact]
        public void ReportsAreUploadedDownloadedAndApproved()
        {
            int project = CreateTask("amy", -1, "Website");
            Post("amy", "Task", "AssignPeople", "id=" + project, "users=" + bob);
            byte[] bytes = Encoding.UTF8.GetBytes("week one");

            // An empty file marks the File field invalid.
            var empty = (ViewResult)Post("bob", "Task", "UploadReport", "id=" + project, "Name=Week 1", new PostedFile("w1.txt", "text/plain", new byte[0]));
            Assert.False(empty.ViewData.ModelState.IsValidField("File"));
            var noName = (ViewResult)Post("bob", "Task", "UploadReport", "id=" + project, "Name=", new PostedFile("w1.txt", "text/plain", bytes));
            Assert.Equal("Please enter a name for the report", noName.ViewData.ModelState["Name"].Errors.Single().ErrorMessage);
            // The administrator neither leads this project nor belongs to it, so the upload form
            // answers Not Found.
            Assert.IsType<HttpNotFoundResult>(Get("admin", "Task", "UploadReport", "id=" + project));
            Post("bob", "Task", "UploadReport", "id=" + project, "Name=Week 1", new PostedFile("w1.txt", "text/plain", bytes));

            var reports = (IEnumerable<ReportHeader>)((ViewResult)Get("admin", "Task", "Reports", "id=" + project)).ViewBag.Reports;
            int report = reports.Single().ReportHeaderID;
            string ids = "taskId=" + project + "&reportId=" + report;
            // Both the leader and the uploading member can download the file with its bytes,
            // content type and name unchanged.
            foreach (var login in new[] { "amy", "bob" })
            {
                var file = (BinaryResult)Get(login, "Task", "ReportData", ids);
                Assert.Equal(bytes, file.FileContents);
                Assert.Equal("text/plain", file.ContentType);
                Assert.Equal("w1.txt", file.FileDownloadName);
            }
            // The administrator may list reports but not download them.
            Assert.IsType<HttpNotFoundResult>(Get("admin", "Task", "ReportData", ids));
            Assert.IsType<HttpNotFoundResult>(Get("bob", "Task", "ApproveReport", ids));

            // Only the leader, amy, can approve; bob's GET and POST both answer Not Found.
            Assert.IsType<HttpNotFoundResult>(Post("bob", "Task", "ApproveReport", ids, ""));
            Post("amy", "Task", "ApproveReport", ids, "");
            var details = (ViewResult)Get("admin", "Task", "ReportDetails", ids);
            Assert.Equal(amy, ((ReportHeader)details.Model).ApprovedById);
            // The approver is recorded, and the administrator's details view gets CanOpen false.
            Assert.False(details.ViewBag.CanOpen);
        }
    }
}
