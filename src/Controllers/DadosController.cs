/*
 * Two actions take a date window and optional filter codes and load the matching room or resource
 * bookings as a CalendarEventList through static model getters. Each returns that list passed
 * through CalendarioReservasJsonSerializer as the response content.
 */
using System;
using System.Web.Mvc;
using CalendarioReservas.Models;

namespace CalendarioReservas.Controllers
{
    public class DadosController : Controller
    {
        //Devolve todas as reservas de salas e auditórios
        public ContentResult ReservasInstalacoes(DateTime start, DateTime end, string codcampus, string codpredio, string codbloco, string codsala, short? codtiposala)
        {
            // The filters are passed on unchanged; GetReservasInstalacoes decides how null or
            // empty codes are treated.
            CalendarEventList eventlist = ReservasInstalacoesList.GetReservasInstalacoes(start, end, codcampus, codpredio, codbloco, codsala, codtiposala);
            return CalendarioReservasJsonSerializer<CalendarEventList>.Serializa(eventlist);
        }

        //Devolve todas as reservas de recursos
        public ContentResult ReservasRecursos(DateTime start, DateTime end, string codtiporecurso, string codrecurso)
        {
            CalendarEventList eventlist = ReservasRecursosList.GetReservasRecursos(start, end, codtiporecurso, codrecurso);
            return CalendarioReservasJsonSerializer<CalendarEventList>.Serializa(eventlist);
        }
    }
}
