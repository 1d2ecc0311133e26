/*
 * Drives the skills catalogue, the search page and the info pages through Site's request runner,
 * reading each action's model, ViewBag or status result instead of rendered HTML. Every test
 * starts from a fresh database with the administrator, the worker "amy" and the manager "max". Ids
 * such as SkillID=1 and id=2 rely on the fresh database numbering the skills from one in the order
 * the test creates them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using SimpleTaskManager.Domain.Entities;
using SimpleTaskManager.WebUI.Models;
using Xunit;

namespace SimpleTaskManager.Tests
{
    public class CatalogueTests : Site
    {
        /// <summary>
        /// CreateAdmin has to run first, because CreateUser posts its form as "admin".
        /// </summary>
        public CatalogueTests()
        {
            CreateAdmin();
            CreateUser("amy", UserRole.Worker);
            CreateUser("max", UserRole.Manager);
        }

        [Fact]
        public void ManagersKeepTheSkillsCatalogue()
        {
            // A worker is refused both the create form and the create post, so only max's posts
            // below add skills.
            Assert.IsType<HttpUnauthorizedResult>(Get("amy", "Skills", "Create"));
            Assert.IsType<HttpUnauthorizedResult>(Post("amy", "Skills", "Create", "", "Name=SQL"));
            Post("max", "Skills", "Create", "", "Name=SQL");
            Post("max", "Skills", "Create", "", "Name=Go");
            // Renames the first skill made, "SQL", so the final list is expected to read "SQLite".
            Post("max", "Skills", "Edit", "", "SkillID=1&Name=SQLite");
            // The GET form of Delete is expected to throw an HttpException; only the POST below
            // removes skill 2.
            Assert.Throws<HttpException>(() => Get("max", "Skills", "Delete", "id=2"));
            // Before the delete, the worker sees both skills.
            Assert.Equal(2, ((List<Skill>)((ViewResult)Get("amy", "Skills", "Index")).Model).Count);
            Post("max", "Skills", "Delete", "id=2", "");

            var seen = (ViewResult)Get("amy", "Skills", "Index");
            Assert.Equal(new[] { "SQLite" }, ((List<Skill>)seen.Model).Select(s => s.Name).ToArray());
            // CanEdit follows the viewer's role: false for the worker, true for the manager on the
            // next line.
            Assert.False(seen.ViewBag.CanEdit);
            Assert.True(((ViewResult)Get("max", "Skills", "Index")).ViewBag.CanEdit);
        }

        [Fact]
        public void SearchMatchesNamesSkillsTasksAndReportsWithoutCase()
        {
            int amy = UserId("amy");
            Post("max", "Skills", "Create", "", "Name=Welding");
            // Gives amy skill 1, "Welding", which is how the "WELD" search below finds her.
            Post("amy", "User", "Skills", "", "UserId=" + amy + "&SkillId=1&Rating=3");
            int project = CreateTask("amy", -1, "Bridge");
            CreateTask("amy", project, "Pylons");
            Post("amy", "Task", "UploadReport", "id=" + project, "Name=Survey", new PostedFile("steel.pdf", "application/pdf", Encoding.UTF8.GetBytes("x")));

            // Upper-case "WELD" matching "Welding" shows the search ignores case.
            var result = (SearchResultModel)((ViewResult)Get("admin", "Search", "Index", "search=WELD")).Model;
            Assert.Equal("amy", result.Users.Single().Login);
            result = (SearchResultModel)((ViewResult)Get("admin", "Search", "Index", "search=bRIDGE")).Model;
            Assert.Equal("Bridge", result.Projects.Single().MainTask.Name);
            // Only "Bridge" contains the text, yet its subtask "Pylons" is expected too; the names
            // are sorted because the order is not asserted.
            Assert.Equal(new[] { "Bridge", "Pylons" }, result.Tasks.Select(t => t.Name).OrderBy(n => n).ToArray());
            Assert.Equal("Survey", result.Reports.Single().Name);
            // "STEEL" matches only the uploaded file's name "steel.pdf", so reports are expected
            // to be found by file name as well as by report name.
            var byFile = (ViewResult)Get("amy", "Search", "Index", "search=STEEL");
            Assert.Equal("Survey", ((SearchResultModel)byFile.Model).Reports.Single().Name);
            Assert.False(byFile.ViewBag.ShowEdit);

            var none = (ViewResult)Get("admin", "Search", "Index", "search=nothing-like-it");
            Assert.False(none.ViewBag.Found);
            Assert.Equal("Sorry. No results found.", none.ViewBag.Message);
            Assert.True(none.ViewBag.ShowEdit);
        }

        [Fact]
        public void InfoShowsTheCompanyAndMoreWhenSignedIn()
        {
            Assert.Equal("GeneralInfo", ((ViewResult)Get(null, "Info", "Index")).ViewName);
            var company = (SearchResultModel)((PartialViewResult)Get(null, "Info", "Employees")).Model;
            // Expected in this exact order, with an account "baseUser" ahead of the administrator
            // and the two users made in the constructor.
            Assert.Equal(new[] { "baseUser", "admin", "amy", "max" }, company.Users.Select(u => u.Login).ToArray());
            Assert.Equal("Internal project", company.Projects.Single().MainTask.Name);

            // Anonymous visitors get the general page and the employee list, but these two parts
            // need a signed-in user.
            Assert.IsType<HttpUnauthorizedResult>(Get(null, "Info", "EmployeesInProjects"));
            Assert.IsType<HttpUnauthorizedResult>(Get(null, "Info", "ChartEmployeesPositions"));
            Assert.IsType<PartialViewResult>(Get("amy", "Info", "EmployeesInProjects"));
            // The chart model counts all four accounts listed above.
            Assert.Equal(4, ((IQueryable<User>)((PartialViewResult)Get("amy", "Info", "ChartEmployeesPositions")).Model).Count());
        }
    }
}
