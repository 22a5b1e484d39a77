/*
 * Index returns its default view with no model.
 */
using System.Web.Mvc;

namespace CalendarioReservas.Controllers
{
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }
    }
}
