/*
 * Registers MVC routing: .axd handler requests are ignored, and other paths map to
 * controller/action/id, so "/" reaches Home.Index and "/Home/Index/5" passes id 5.
 */
using System;
using System.Web.Mvc;
using System.Web.Routing;

namespace CalendarioReservas
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { controller = "Home", action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
