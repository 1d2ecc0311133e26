using System;
using System.Linq;
using System.Web.Mvc;
using System.Web.Routing;
using SimpleTaskManager.Domain.Concrete;

namespace SimpleTaskManager.WebUI.Infrastructure
{
    /// <summary>
    /// Creates each controller with, for every interface its constructor asks for, the class of
    /// SimpleTaskManager.Domain.Concrete that implements it (the EF repositories, SHA1PasswordEncrypter).
    /// </summary>
    public class EFControllerFactory : DefaultControllerFactory
    {
        protected override IController GetControllerInstance(RequestContext requestContext, Type controllerType)
        {
            if (controllerType == null)
                return base.GetControllerInstance(requestContext, controllerType);
            return Create(controllerType);
        }

        public static IController Create(Type controllerType)
        {
            var constructor = controllerType.GetConstructors().Single();
            var arguments = constructor.GetParameters().Select(p => Activator.CreateInstance(
                typeof(EFDbContext).Assembly.GetTypes().Single(t => t.IsClass && p.ParameterType.IsAssignableFrom(t))));
            return (IController)constructor.Invoke(arguments.ToArray());
        }
    }
}
