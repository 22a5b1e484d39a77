/*
 * Index and PreencheVariaveis return their default views. ListaSalas returns rooms filtered by an
 * optional date window and location codes, and TiposSala returns room types; each list is passed
 * through CalendarioReservasJsonSerializer.
 */
using System;
using System.Web.Mvc;
using CalendarioReservas.Models;

namespace CalendarioReservas.Controllers
{
    public class SalasController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }

        public ContentResult ListaSalas(DateTime? start, DateTime? end, string codcampus, string codpredio, string codbloco, string codsala, short? codtiposala)
        {
            // start and end may be null here, and GetSalas then binds them to the query as SQL
            // NULL.
            SalasList salaslist = SalasList.GetSalas(start, end, codcampus, codpredio, codbloco, codsala, codtiposala);
            return CalendarioReservasJsonSerializer<SalasList>.Serializa(salaslist);
        }

        public ContentResult TiposSala()
        {
            TiposSalaList tipossalalist = TiposSalaList.GetTiposSala();
            return CalendarioReservasJsonSerializer<TiposSalaList>.Serializa(tipossalalist);
        }

        public ActionResult PreencheVariaveis()
        {
            return View();
        }
    }
}
