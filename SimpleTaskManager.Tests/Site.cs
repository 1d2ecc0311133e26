/*
 * Each test class derives from Site, so xUnit's new instance per test gets its own temporary
 * folder as DataDirectory and a database built by the configured initializer before the test body
 * runs. Get and Post go through Run, which finds the controller by name, swaps in an invoker that
 * records the result, builds a fake request and principal, and returns what MVC would have
 * executed. CreateAdmin, CreateUser and CreateTask fill in the site's own forms, so they work only
 * while those actions accept them, and CreateUser and CreateTask need the administrator made
 * first. HttpContext.Current is replaced on every call, so Cookies reflects only the latest
 * request.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.Helpers;
using System.Web.Hosting;
using System.Web.Mvc;
using System.Web.Routing;
using SimpleTaskManager.Domain.Concrete;
using SimpleTaskManager.Domain.Entities;
using SimpleTaskManager.WebUI.Infrastructure;

namespace SimpleTaskManager.Tests
{
    /// <summary>
    /// A fresh database made by the site's initializer, and requests run through MVC's own action
    /// invoker (routing values, model binding, validation, [Authorize]) on controllers made by
    /// EFControllerFactory. The action's result is kept instead of being rendered.
    /// </summary>
    public class Site : IDisposable
    {
        /// <summary>
        /// A new Guid in "N" format, 32 hex digits without dashes, gives every instance its own
        /// folder, so tests never share a database file.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "stm-test-" + Guid.NewGuid().ToString("N"));

        // The site's web root, so that FormsAuthentication and the configuration read it as the host would.
        static Site()
        {
            // Resolved from the test output directory four levels up; if the output folder sits at
            // a different depth, this misses the WebUI project.
            string webRoot = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../SimpleTaskManager.WebUI/"));
            // Worker reads ".appPath" back as the physical directory of each faked POST.
            AppDomain.CurrentDomain.SetData(".appPath", webRoot);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
        }

        public Site()
        {
            Directory.CreateDirectory(folder);
            // Set before any EFDbContext is made, so the "|DataDirectory|" part of the connection
            // string resolves into this instance's folder.
            AppDomain.CurrentDomain.SetData("DataDirectory", folder);
            // Initialize(true) forces the initializer to run even though Entity Framework has
            // already initialized this context type earlier in the AppDomain.
            using (var context = new EFDbContext())
                context.Database.Initialize(true);
        }

        public void Dispose()
        {
            // An IOException, for instance from a file still held open, leaves the folder in the
            // temp directory instead of failing the test.
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        public EFDbContext Db()
        {
            // A new context on every call, so it sees what earlier requests committed; callers
            // dispose it with using.
            return new EFDbContext();
        }

        public ActionResult Get(string login, string controller, string action, string query = "")
        {
            return Run(login, controller, action, "GET", query, null, null);
        }

        public ActionResult Post(string login, string controller, string action, string query, string form, HttpPostedFileBase file = null)
        {
            return Run(login, controller, action, "POST", query, form, file);
        }

        /// <summary>The cookies that the last request set through FormsAuthentication.</summary>
        public HttpCookieCollection Cookies { get { return HttpContext.Current.Response.Cookies; } }

        /// <summary>Makes admin, password "secret", through Setup.</summary>
        public void CreateAdmin()
        {
            // Posts page 1 of setup with matching passwords, producing the login "admin" with the
            // password "secret".
            Post(null, "Setup", "Init", "page=1", "AdminPass=secret&AdminPassRep=secret");
        }

        /// <summary>Adds a user through User/Create as admin, with the password "pass-" + login, then sets the role.</summary>
        public int CreateUser(string login, UserRole role, string position = "Developer")
        {
            // Every field is filled because the user tests show each of them is required; login
            // goes into the password, email and identifier, so two calls with the same login
            // clash.
            Post("admin", "User", "Create", "", "Login=" + login + "&Password=pass-" + login
                + "&FirstName=First" + login + "&LastName=Last&Address=Street 1&City=Town&Country=Land&ZIP=11000"
                + "&Email=" + login + "@example.com&Position=" + position + "&PersonalIdentifier=ID-" + login
                + "&DateOfBirth=1990-05-05&Status=Hired");
            using (var db = Db())
            {
                // Single throws when the post above made no user, so a refused form fails here.
                // The role is written straight to the database, and Principal reads it on the next
                // request.
                var user = db.Users.Single(u => u.Login == login);
                user.Role = role;
                db.SaveChanges();
                return user.UserID;
            }
        }

        public int CreateTask(string login, int parentId, string name)
        {
            // parentId -1 makes a top-level project. The deadline is a year ahead to pass the
            // future-date check, and the acting user becomes leader; UserId runs while the string
            // is built, before the post.
            Post(login, "Task", "Create", "parentId=" + parentId, "Name=" + name + "&GroupSize=2&EndDate="
                + DateTime.Now.AddYears(1).ToString("yyyy-MM-dd") + "&LeaderId=" + UserId(login));
            // Looked up by name, so the tests give every task a distinct name.
            using (var db = Db())
                return db.Tasks.Single(t => t.Name == name).TaskID;
        }

        public int UserId(string login)
        {
            using (var db = Db())
                return db.Users.Single(u => u.Login == login).UserID;
        }

        private ActionResult Run(string login, string controllerName, string action, string method, string query, string form, HttpPostedFileBase file)
        {
            // Controllers are found by the "<Name>Controller" naming convention in the WebUI
            // assembly.
            var type = typeof(EFControllerFactory).Assembly.GetType("SimpleTaskManager.WebUI.Controllers." + controllerName + "Controller");
            var controller = (Controller)EFControllerFactory.Create(type);
            var invoker = new KeepingInvoker();
            controller.ActionInvoker = invoker;
            // The request is built by hand, so MVC's request validation is switched off;
            // Request.ValidateInput is empty for the same reason.
            controller.ValidateRequest = false;

            // ParseQueryString url-decodes the text, so "+" and "%20" both become spaces; a GET
            // passes a null form, which becomes an empty collection.
            var request = new Request(method, HttpUtility.ParseQueryString(query), HttpUtility.ParseQueryString(form ?? ""), file);
            // Route data carries only controller and action; ids travel in the query string. The
            // providers set next are searched form, route, query, so a key sent in both form and
            // query binds from the form.
            var routeData = new RouteData();
            routeData.Values["controller"] = controllerName;
            routeData.Values["action"] = action;
            // MVC's own form and query value providers need a hosted HttpContext; these read the same values.
            controller.ValueProvider = new ValueProviderCollection {
                new NameValueCollectionValueProvider(request.Form, CultureInfo.CurrentCulture),
                new DictionaryValueProvider<object>(routeData.Values, CultureInfo.InvariantCulture),
                new NameValueCollectionValueProvider(request.QueryString, CultureInfo.InvariantCulture) };
            // [Authorize] and the controllers see this Context's principal, while
            // HttpContext.Current gets the same principal for code that reads the static context.
            var context = new Context(request, Principal(login));
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null)) { User = context.User };
            // Only POSTs get a token pair, so GET requests carry no anti-forgery data.
            if (method == "POST")
            {
                // As a browser posts a form that the site rendered: with its anti-forgery token and
                // cookie, which ValidateAntiForgeryToken reads from HttpContext.Current.
                string cookieToken, formToken;
                // Makes a new matching cookie token and form token; the form token is appended to
                // the body under AntiForgeryConfig.CookieName and the cookie token goes into the
                // Cookie header. For a form "Name=SQL" the body becomes "Name=SQL&" + name + "=" +
                // token. The token reaches only this HttpContext, not request.Form, which feeds
                // model binding.
                AntiForgery.GetTokens(null, out cookieToken, out formToken);
                HttpContext.Current = new HttpContext(new Worker(form + "&" + AntiForgeryConfig.CookieName + "=" + formToken,
                    AntiForgeryConfig.CookieName + "=" + cookieToken)) { User = context.User };
            }
            ((IController)controller).Execute(new RequestContext(context, routeData));
            // Filter results, such as HttpUnauthorizedResult from [Authorize], also pass through
            // InvokeActionResult, so the tests see them here; exceptions thrown by an action reach
            // the caller, as Assert.Throws in the catalogue tests expects.
            return invoker.Result;
        }

        // As MvcApplication.Application_PostAuthenticateRequest: the role is the user's stored Role.
        private IPrincipal Principal(string login)
        {
            // An empty name makes an unauthenticated identity, so anonymous calls pass null.
            if (login == null)
                return new GenericPrincipal(new GenericIdentity(""), new string[0]);
            using (var db = Db())
            {
                // ToList comes first so the enum's ToString runs in memory, which LINQ to Entities
                // cannot translate. An unknown login, such as "nobody" in the user tests, gets an
                // authenticated identity with no roles.
                var roles = db.Users.Where(u => u.Login == login).ToList().Select(u => u.Role.ToString());
                return new GenericPrincipal(new GenericIdentity(login, "Forms"), roles.ToArray());
            }
        }

        /// <summary>A file posted with a form.</summary>
        public class PostedFile : HttpPostedFileBase
        {
            private readonly byte[] data;
            private readonly string name, type;

            public PostedFile(string name, string type, byte[] data)
            {
                this.name = name;
                this.type = type;
                this.data = data;
            }

            public override int ContentLength { get { return data.Length; } }
            public override string ContentType { get { return type; } }
            public override string FileName { get { return name; } }
            /// <summary>
            /// A new MemoryStream on every read, so each reader starts at position zero; an empty
            /// array gives ContentLength 0.
            /// </summary>
            public override Stream InputStream { get { return new MemoryStream(data); } }
        }

        private class Worker : SimpleWorkerRequest
        {
            private readonly byte[] body;
            private readonly string cookie;

            /// <summary>
            /// The application's virtual directory is "/", its physical folder is the one set in
            /// the static constructor, and the page and query are empty.
            /// </summary>
            public Worker(string form, string cookie) : base("/", AppDomain.CurrentDomain.GetData(".appPath").ToString(), "", "", TextWriter.Null)
            {
                body = System.Text.Encoding.UTF8.GetBytes(form);
                this.cookie = cookie;
            }

            public override string GetHttpVerbName() { return "POST"; }
            /// <summary>
            /// The whole body is handed over up front, so HttpRequest parses the form from these
            /// bytes without reading further.
            /// </summary>
            public override byte[] GetPreloadedEntityBody() { return body; }
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }

            /// <summary>
            /// The content type lets HttpRequest parse the body as form fields, and the Cookie
            /// header carries the anti-forgery cookie token.
            /// </summary>
            public override string GetKnownRequestHeader(int index)
            {
                switch (index)
                {
                    case HeaderContentType: return "application/x-www-form-urlencoded";
                    case HeaderContentLength: return body.Length.ToString();
                    case HeaderCookie: return cookie;
                    default: return base.GetKnownRequestHeader(index);
                }
            }
        }

        private class KeepingInvoker : ControllerActionInvoker
        {
            public ActionResult Result;

            /// <summary>
            /// Stores the result instead of executing it, so no view is rendered and no view files
            /// are needed; Result stays null if this is never called.
            /// </summary>
            protected override void InvokeActionResult(ControllerContext controllerContext, ActionResult actionResult)
            {
                Result = actionResult;
            }
        }

        private class Context : HttpContextBase
        {
            private readonly HttpRequestBase request;
            private readonly HttpResponseBase response = new Response();
            /// <summary>
            /// A fresh dictionary per request, so nothing stored in Items carries over between
            /// calls.
            /// </summary>
            private readonly Dictionary<object, object> items = new Dictionary<object, object>();

            public Context(HttpRequestBase request, IPrincipal user)
            {
                this.request = request;
                User = user;
            }

            public override HttpRequestBase Request { get { return request; } }
            public override HttpResponseBase Response { get { return response; } }
            public override System.Collections.IDictionary Items { get { return items; } }
            /// <summary>
            /// There is no session, so any code reading Session gets null.
            /// </summary>
            public override HttpSessionStateBase Session { get { return null; } }
            public override IPrincipal User { get; set; }
        }

        private class Request : HttpRequestBase
        {
            private readonly string method;
            private readonly NameValueCollection query, form;
            private readonly Files files;

            public Request(string method, NameValueCollection query, NameValueCollection form, HttpPostedFileBase file)
            {
                this.method = method;
                this.query = query;
                this.form = form;
                files = new Files(file);
            }

            public override string HttpMethod { get { return method; } }
            public override NameValueCollection QueryString { get { return query; } }
            public override NameValueCollection Form { get { return form; } }
            /// <summary>
            /// A new empty collection on every read, so the request reports no headers.
            /// </summary>
            public override NameValueCollection Headers { get { return new NameValueCollection(); } }
            public override HttpFileCollectionBase Files { get { return files; } }
            public override string ContentType { get { return "application/x-www-form-urlencoded"; } }
            public override void ValidateInput() { }
        }

        private class Files : HttpFileCollectionBase
        {
            private readonly HttpPostedFileBase file;

            public Files(HttpPostedFileBase file) { this.file = file; }

            /// <summary>
            /// The request holds at most one file.
            /// </summary>
            public override int Count { get { return file == null ? 0 : 1; } }
            /// <summary>
            /// The index is ignored; whatever is asked for, the one posted file is returned.
            /// </summary>
            public override HttpPostedFileBase this[int index] { get { return file; } }
        }

        private class Response : HttpResponseBase
        {
            /// <summary>
            /// A new do-nothing policy on every read.
            /// </summary>
            public override HttpCachePolicyBase Cache { get { return new Cache(); } }
        }

        private class Cache : HttpCachePolicyBase
        {
            /// <summary>
            /// AuthorizeAttribute calls these two methods on an authorized request; here they have
            /// no effect.
            /// </summary>
            public override void SetProxyMaxAge(TimeSpan delta) { }
            public override void AddValidationCallback(HttpCacheValidateHandler handler, object data) { }
        }
    }
}
