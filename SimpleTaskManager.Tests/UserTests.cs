/*
 * Covers user accounts: listing, hour totals, creation and edit rules, password change,
 * deactivation, working hours, related users, skills and the MyTasks page. Every test starts with
 * just the administrator; CreateUser adds others with the password "pass-" + login. When a user
 * acts on someone else's data, the tests expect the "InsufficientPermissions" view, Not Found or
 * Unauthorized, depending on the action. LogHours at the end posts hours against task 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using SimpleTaskManager.Domain.Entities;
using SimpleTaskManager.WebUI.Models;
using Xunit;

namespace SimpleTaskManager.Tests
{
    public class UserTests : Site
    {
        public UserTests()
        {
            CreateAdmin();
        }

        [Fact]
        public void EmployeesListShowsActiveUsersByFirstName()
        {
            CreateUser("zed", UserRole.Worker);
            CreateUser("amy", UserRole.Worker);
            // Delete makes zed inactive, which hides him from the default list.
            Post("admin", "User", "Delete", "id=" + UserId("zed"), "");

            var active = (ViewResult)Get("amy", "User", "Index");
            // Sorted by first name, so "Administrator" comes before "Firstamy"; inactive zed is
            // missing.
            Assert.Equal(new[] { "Administrator", "Firstamy" }, ((IQueryable<User>)active.Model).Select(u => u.FirstName).ToArray());
            Assert.False(active.ViewBag.ShowEdit);

            // showInactive=true brings zed back for the administrator.
            var all = (ViewResult)Get("admin", "User", "Index", "showInactive=true");
            Assert.Equal(new[] { "Administrator", "Firstamy", "Firstzed" }, ((IQueryable<User>)all.Model).Select(u => u.FirstName).ToArray());
            Assert.True(all.ViewBag.ShowEdit);
        }

        [Fact]
        public void DetailsSumTheHoursOfThisWeekAndMonthAndLastMonth()
        {
            int amy = CreateUser("amy", UserRole.Worker);
            LogHours("amy", amy, DateTime.Today, 3);
            // One month back always falls in the previous calendar month, so it counts only as
            // last month, while today counts in both this week and this month.
            LogHours("amy", amy, DateTime.Today.AddMonths(-1), 5);
            // A worker may not open even her own details page.
            Assert.IsType<HttpUnauthorizedResult>(Get("amy", "User", "Details", "id=" + amy));

            var details = (ViewResult)Get("admin", "User", "Details", "id=" + amy);
            Assert.Equal(3, details.ViewBag.ThisWeek);
            Assert.Equal(3, details.ViewBag.ThisMonth);
            Assert.Equal(5, details.ViewBag.LastMonth);
        }

        [Fact]
        public void CreateUserChecksFieldsAndLoginAndTheNewUserSignsIn()
        {
            // An almost empty post must mark every required field invalid at once.
            var empty = (ViewResult)Post("admin", "User", "Create", "", "Login=&Password=&DateOfBirth=");
            foreach (var field in new[] { "Login", "Password", "FirstName", "LastName", "Address", "City", "Country", "ZIP", "Email", "Position", "PersonalIdentifier", "DateOfBirth" })
                Assert.False(empty.ViewData.ModelState.IsValidField(field), field);
            Assert.Equal("Please enter a user login", empty.ViewData.ModelState["Login"].Errors.Single().ErrorMessage);

            // "ADMIN" clashes with "admin" regardless of case.
            var taken = (ViewResult)Post("admin", "User", "Create", "", "Login=ADMIN&Password=x&FirstName=A&LastName=B&Address=C&City=D&Country=E&ZIP=1&Email=a@b.cd&Position=P&PersonalIdentifier=I&DateOfBirth=1990-01-01");
            Assert.Equal("That login is already taken.", taken.ViewData.ModelState["Login"].Errors.Single().ErrorMessage);
            // "nobody" is signed in but has no role, and is refused.
            Assert.IsType<HttpUnauthorizedResult>(Get("nobody", "User", "Create"));

            CreateUser("amy", UserRole.Worker);
            using (var db = Db())
            {
                var amy = db.Users.Single(u => u.Login == "amy");
                // The stored password is not the plain text, yet signing in with it works below.
                Assert.NotEqual("pass-amy", amy.Password);
                Assert.Contains(amy.Tasks, t => t.Name == "Internal project");
            }
            Assert.IsType<RedirectToRouteResult>(Post(null, "Account", "Login", "", "login=amy&password=pass-amy"));
        }

        [Fact]
        public void EditKeepsWhatTheFormDoesNotShow()
        {
            int amy = CreateUser("amy", UserRole.Worker);
            CreateUser("bob", UserRole.Worker);
            // A worker who asks for another user's edit form is expected to get her own record.
            Assert.Equal("amy", ((User)((ViewResult)Get("amy", "User", "Edit", "id=" + UserId("bob"))).Model).Login);

            User before;
            using (var db = Db())
                before = db.Users.Single(u => u.UserID == amy);
            // Posts the stored hash, CreationDate in round-trip "o" format, Role and Status, so
            // the edit has every field; it ends with "Login=" for each call to append.
            string form = "UserID=" + amy + "&Password=" + before.Password + "&CreationDate=" + before.CreationDate.ToString("o")
                + "&Role=Worker&Status=Hired&FirstName=Amy&LastName=Last&Address=New 2&City=Town&Country=Land&ZIP=11000"
                + "&Email=amy@example.com&Position=Tester&PersonalIdentifier=ID-amy&DateOfBirth=1990-05-05&Login=";

            // Another worker's edit answers with the "InsufficientPermissions" view.
            Assert.Equal("InsufficientPermissions", ((ViewResult)Post("bob", "User", "Edit", "", form + "amy")).ViewName);
            // "BOB" clashes with "bob" regardless of case.
            var taken = (ViewResult)Post("amy", "User", "Edit", "", form + "BOB");
            Assert.Equal("That login is already taken.", taken.ViewData.ModelState["Login"].Errors.Single().ErrorMessage);

            Assert.IsType<RedirectToRouteResult>(Post("amy", "User", "Edit", "", form + "amy"));
            using (var db = Db())
            {
                var after = db.Users.Single(u => u.UserID == amy);
                Assert.Equal("New 2", after.Address);
                // Password, creation date and status must survive the edit unchanged.
                Assert.Equal(before.Password, after.Password);
                Assert.Equal(before.CreationDate, after.CreationDate);
                Assert.Equal(StatusEnum.Hired, after.Status);
            }
        }

        [Fact]
        public void ChangePasswordChecksTheOldOneAndTheConfirmation()
        {
            int amy = CreateUser("amy", UserRole.Worker);
            // Asking to change another user's password gets the "InsufficientPermissions" view.
            Assert.Equal("InsufficientPermissions", ((ViewResult)Get("amy", "User", "ChangePassword", "id=" + UserId("admin"))).ViewName);

            // A wrong old password and a mismatched confirmation are both reported in one
            // response.
            var wrong = (ViewResult)Post("amy", "User", "ChangePassword", "", "UserId=" + amy + "&OldPassword=bad&NewPassword=n1&ConfirmPassword=n2");
            Assert.Equal("The password is not correct.", wrong.ViewData.ModelState["OldPassword"].Errors.Single().ErrorMessage);
            Assert.Equal("The passwords don't match.", wrong.ViewData.ModelState["ConfirmPassword"].Errors.Single().ErrorMessage);

            Assert.IsType<RedirectToRouteResult>(Post("amy", "User", "ChangePassword", "", "UserId=" + amy + "&OldPassword=pass-amy&NewPassword=n1&ConfirmPassword=n1"));
            // After the change the old password is refused and the new one signs in.
            Assert.IsType<ViewResult>(Post(null, "Account", "Login", "", "login=amy&password=pass-amy"));
            Assert.IsType<RedirectToRouteResult>(Post(null, "Account", "Login", "", "login=amy&password=n1"));
        }

        [Fact]
        public void DeleteUserLeavesGroupsAndLeadership()
        {
            int amy = CreateUser("amy", UserRole.Worker);
            int project = CreateTask("amy", -1, "Website");
            Post("amy", "Task", "AssignPeople", "id=" + project, "users=" + amy);

            // Deletion makes the user inactive, removes her from every group and drops her
            // leadership, leaving the task needing a leader.
            Assert.IsType<RedirectToRouteResult>(Post("admin", "User", "Delete", "id=" + amy, ""));
            using (var db = Db())
            {
                Assert.Equal(StatusEnum.InActive, db.Users.Single(u => u.UserID == amy).Status);
                Assert.Empty(db.Users.Single(u => u.UserID == amy).Tasks);
                var task = db.Tasks.Single(t => t.TaskID == project);
                Assert.Null(task.LeaderId);
                Assert.Equal(TaskStatusEnum.LeaderNeeded, task.Status);
            }
            // RemoveLeader also clears LeaderId on a task built in memory with no Leader loaded.
            var unloaded = new Task { LeaderId = amy };
            unloaded.RemoveLeader();
            Assert.Null(unloaded.LeaderId);
            // The leaderless project's reports page still opens.
            Assert.IsType<ViewResult>(Get("admin", "Task", "Reports", "id=" + project));
        }

        [Fact]
        public void WorkingHoursAreLoggedTwiceListedAndDeleted()
        {
            int amy = CreateUser("amy", UserRole.Worker);
            int bob = CreateUser("bob", UserRole.Worker);
            // The accepted post redisplays the form, so its model's UserID is reused for a second
            // entry.
            var first = (WorkingHoursModel)((ViewResult)LogHours("amy", amy, DateTime.Today, 3)).Model;
            LogHours("amy", first.UserID, DateTime.Today, 2);

            var list = (User)((PartialViewResult)Get("amy", "User", "WorkingHoursList")).Model;
            // Both entries are kept and listed in the order they were logged; MyWorkingHours adds
            // them up to 5.
            Assert.Equal(new[] { 3, 2 }, list.WorkingHoursEntries.Select(e => e.Hours).ToArray());
            Assert.Equal(5, ((PartialViewResult)Get("amy", "User", "MyWorkingHours")).ViewBag.WorkedHours);

            // Logging hours for someone else gets the "InsufficientPermissions" view.
            Assert.Equal("InsufficientPermissions", ((ViewResult)LogHours("amy", bob, DateTime.Today, 1)).ViewName);
            string entry = "id=" + list.WorkingHoursEntries.First().WorkingHoursEntryID;
            Assert.Equal("InsufficientPermissions", ((ViewResult)Post("bob", "User", "DeleteHours", entry, "")).ViewName);
            Post("amy", "User", "DeleteHours", entry, "");
            // Removing the 3-hour entry leaves 2.
            Assert.Equal(2, ((PartialViewResult)Get("amy", "User", "MyWorkingHours")).ViewBag.WorkedHours);

            // A post with empty Hours redisplays the form, and its model must still carry
            // UserTasks, not null.
            var mistake = (ViewResult)Post("amy", "User", "Hours", "", "UserID=" + amy + "&TaskID=1&Date=" + DateTime.Today.ToString("yyyy-MM-dd") + "&Hours=");
            Assert.NotNull(((WorkingHoursModel)mistake.Model).UserTasks);
        }

        [Fact]
        public void RelatedUsersAreTheGroupAndTheLeaders()
        {
            int amy = CreateUser("amy", UserRole.Worker);
            int bob = CreateUser("bob", UserRole.Worker);
            int project = CreateTask("amy", -1, "Website");
            Post("amy", "Task", "AssignPeople", "id=" + project, "users=" + bob);

            // Rows with no User are skipped, leaving ids only.
            Func<string, int[]> related = login => ((List<RelatedUsersModel>)((PartialViewResult)Get(login, "User", "RelatedUsers")).Model)
                .Where(r => r.User != null).Select(r => r.User.UserID).ToArray();
            // amy leads the project and bob is in its group, so each sees only the other.
            Assert.Equal(new[] { bob }, related("amy"));
            Assert.Equal(new[] { amy }, related("bob"));
        }

        [Fact]
        public void UserSkillsAreAddedOnceDeletedAndRated()
        {
            int amy = CreateUser("amy", UserRole.Worker);
            int bob = CreateUser("bob", UserRole.Worker);
            Post("admin", "Skills", "Create", "", "Name=SQL");
            // The second add of skill 1 at rating 4 does not replace the first; the list below
            // still shows 3.
            Post("amy", "User", "Skills", "", "UserId=" + amy + "&SkillId=1&Rating=3");
            Post("amy", "User", "Skills", "", "UserId=" + amy + "&SkillId=1&Rating=4");
            // A rating of 9 is out of range and refused.
            Assert.False(((ViewResult)Post("amy", "User", "Skills", "", "UserId=" + amy + "&SkillId=1&Rating=9")).ViewData.ModelState.IsValid);

            var own = (PartialViewResult)Get("amy", "User", "SkillsList");
            var skill = ((User)own.Model).User_Skills.Single();
            Assert.Equal(3, skill.Rating);
            // The owner may delete her skill but not rate it.
            Assert.True(own.ViewBag.DisplayDelete);
            Assert.False(own.ViewBag.CanRate);
            string rating = "User_SkillID=" + skill.User_SkillID + "&UserId=" + amy + "&SkillId=1&Rating=5";
            // bob may not add, rate or delete amy's skills while they share no project.
            Assert.Equal("InsufficientPermissions", ((ViewResult)Post("bob", "User", "Skills", "", "UserId=" + amy + "&SkillId=1&Rating=1")).ViewName);
            Assert.Equal("InsufficientPermissions", ((ViewResult)Post("bob", "User", "RateSkill", "", rating)).ViewName);
            Assert.Equal("InsufficientPermissions", ((ViewResult)Post("bob", "User", "DeleteSkill", "id=" + skill.User_SkillID, "")).ViewName);

            int project = CreateTask("bob", -1, "Website");
            Post("bob", "Task", "AssignPeople", "id=" + project, "users=" + amy + "&users=" + bob);
            // Once both are in bob's project, he may rate amy's skills but not the
            // administrator's.
            Assert.True(((PartialViewResult)Get("bob", "User", "SkillsList", "id=" + amy)).ViewBag.CanRate);
            Assert.False(((PartialViewResult)Get("bob", "User", "SkillsList", "id=" + UserId("admin"))).ViewBag.CanRate);
            Post("bob", "User", "RateSkill", "", rating);
            using (var db = Db())
            {
                var rated = db.User_Skills.Single();
                Assert.Equal(5, rated.Rating);
                // The rating is stored with bob as the approver.
                Assert.Equal(bob, rated.ApprovedById);
            }

            Post("amy", "User", "DeleteSkill", "id=" + skill.User_SkillID, "");
            using (var db = Db())
                Assert.Empty(db.User_Skills);
        }

        [Fact]
        public void MyTasksListsWorkedAndLedTasks()
        {
            int amy = CreateUser("amy", UserRole.Worker);
            CreateTask("amy", -1, "Website");
            var own = (User)((PartialViewResult)Get("amy", "MyTasks", "MyTasks")).Model;
            // amy is not in Website's group, so her Tasks hold only "Internal project", while she
            // leads Website.
            Assert.Equal("Internal project", own.Tasks.Single().Name);
            Assert.Equal("Website", own.LeaderOf.Single().Name);
            Assert.Equal(amy, ((User)((PartialViewResult)Get("admin", "MyTasks", "MyTasks", "id=" + amy)).Model).UserID);
            // An unknown id gets the "UserDoesntExist" view.
            Assert.Equal("UserDoesntExist", ((ViewResult)Get("admin", "MyTasks", "MyTasks", "id=999")).ViewName);
        }

        private ActionResult LogHours(string login, int userId, DateTime date, int hours)
        {
            // Dates go out as yyyy-MM-dd and hours always go against task 1.
            return Post(login, "User", "Hours", "", "UserID=" + userId + "&TaskID=1&Date=" + date.ToString("yyyy-MM-dd") + "&Hours=" + hours);
        }
    }
}
