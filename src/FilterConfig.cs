/*
 * Registers the MVC HandleErrorAttribute as a global filter, so exceptions left unhandled by
 * controller actions pass through it.
 */
using System.Web;
using System.Web.Mvc;

namespace CalendarioReservas
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
    }
}
