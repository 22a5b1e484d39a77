/*
 * Maps Web API requests onto api/{controller}/{id}; for example, api/x/3 selects controller x with
 * id 3, and the action is chosen by HTTP method.
 */
using System.Net.Http.Headers;
using System.Web.Http;

namespace CalendarioReservas
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
        }
    }
}
