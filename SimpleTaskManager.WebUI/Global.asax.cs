/*
 * At start-up this sets up routing and the controller factory. On each authenticated request it
 * then replaces the principal with one whose roles come from the stored user record.
 */
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using SimpleTaskManager.Domain.Concrete;
using SimpleTaskManager.WebUI.Infrastructure;

namespace SimpleTaskManager.WebUI
{
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            // This is registered before the default route so that .axd handler requests are not
            // mapped to controllers.
            RouteTable.Routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}",
                new { controller = "Home", action = "Index", id = UrlParameter.Optional });

            ControllerBuilder.Current.SetControllerFactory(new EFControllerFactory());
        }

        // The signed-in user's role is the Role stored with their login.
        protected void Application_PostAuthenticateRequest()
        {
            if (!Request.IsAuthenticated)
                return;
            string login = User.Identity.Name;
            // ToList loads the matching rows before Select, so Role.ToString runs in memory. A
            // login with no stored user gets an empty role list.
            var roles = new EFUserRepository().Users.Where(u => u.Login == login).ToList().Select(u => u.Role.ToString());
            Context.User = new GenericPrincipal(User.Identity, roles.ToArray());
        }
    }
}
