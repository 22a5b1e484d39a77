/*
 * Runs once at application start and registers areas, Web API routes, global MVC filters and then
 * MVC routes.
 */
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;

namespace CalendarioReservas
{
    public class MvcApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            AreaRegistration.RegisterAllAreas();
            // Register the configuration of the API Controllers
            WebApiConfig.Register(GlobalConfiguration.Configuration);
            FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
            // Runs after the Web API registration, so the catch-all Default route sits behind the
            // api/... route in the shared route table and cannot claim those URLs first.
            RouteConfig.RegisterRoutes(RouteTable.Routes);
        }
    }
}
