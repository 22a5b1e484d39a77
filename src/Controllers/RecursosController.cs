/*
 * Index and PreencheVariaveis only return their default views. ListaRecursos and TiposRecurso load
 * model lists through static getters and return them passed through
 * CalendarioReservasJsonSerializer.
 */
using CalendarioReservas.Models;
using System.Web.Mvc;

namespace CalendarioReservas.Controllers
{
    public class RecursosController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }

        public ContentResult ListaRecursos(string codtiporecurso, string codrecurso)
        {
            RecursosList recursoslist = RecursosList.GetRecursos(codtiporecurso, codrecurso);
            return CalendarioReservasJsonSerializer<RecursosList>.Serializa(recursoslist);
        }

        /// <summary>
        /// Takes no filters; the list comes from GetTiposRecurso's fixed query.
        /// </summary>
        public ContentResult TiposRecurso()
        {
            TiposRecursoList tiposrecursolist = TiposRecursoList.GetTiposRecurso();
            return CalendarioReservasJsonSerializer<TiposRecursoList>.Serializa(tiposrecursolist);
        }

        public ActionResult PreencheVariaveis()
        {
            return View();
        }
    }
}
