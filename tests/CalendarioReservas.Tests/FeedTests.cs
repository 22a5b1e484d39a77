/*
 * Seeds the database through Banco and asks the site through Site for the two booking feeds and
 * for the room and resource lists, then checks the JSON that comes back. Tests that need rows
 * start with Banco.Cenario and insert only what their case adds. Feed requests cover the week
 * given by Semana. Events of one feed are told apart by their eventInformation.tipo, and resources
 * by their grouped idBem.
 */
using System.Net;
using System.Text.Json;
using Xunit;

namespace CalendarioReservas.Tests;

public class FeedTests
{
    /// <summary>
    /// Monday, 2 March 2026. Bookings are placed by adding days and hours to it, so AddDays(1) is
    /// Tuesday and AddDays(4) is Friday.
    /// </summary>
    static readonly DateTime Segunda = new DateTime(2026, 3, 2);
    /// <summary>
    /// A one-week window starting on Segunda. A booking nine days later falls outside it, as
    /// RoomFeedFiltersByRoomAndType checks.
    /// </summary>
    const string Semana = "start=2026-03-02&end=2026-03-09";

    /// <summary>Resource 10 (branch 7) and 20 (branch 8) are one projector; 30 is a notebook.</summary>
    static void Recursos()
    {
        Banco.Insere("STIPORECURSO", 1, "PROJ", "Projetor");
        Banco.Insere("STIPORECURSO", 1, "NOTE", "Notebook");
        // Resources 10 and 20 share description and type. The lists show them as one item with
        // idBem 7-10;8-20 and codBem 7-B10;8-B20, while 30 stays alone as 7-30.
        Banco.Insere("SBEM", 1, 7, 10, "B10", "Projetor Epson", "PROJ", "S");
        Banco.Insere("SBEM", 1, 8, 20, "B20", "Projetor Epson", "PROJ", "S");
        Banco.Insere("SBEM", 1, 7, 30, "B30", "Notebook Dell", "NOTE", "S");
        // João Funcionário is the name the tests expect as responsavel, and activity 1 gives the
        // title Atividade: Reunião.
        Banco.Insere("PPESSOA", 2, "João Funcionário");
        Banco.Insere("SATIVIDADEAGENDADA", 1, 1, "Reunião");
    }

    static JsonElement Evento(JsonElement eventos, string tipo)
    {
        // Single throws unless exactly one event has the given tipo, so each kind must appear once
        // in the feed.
        return eventos.EnumerateArray().Single(e => e.GetProperty("eventInformation").GetProperty("tipo").GetString() == tipo);
    }

    [Fact]
    public void ReservasInstalacoesReturnsTheFourKindsOfBooking()
    {
        // Seeds one booking of each kind in the week: a lesson on Tuesday, a meeting on Wednesday
        // with a projector attached, a defence (activity 15) on Thursday and an offered activity
        // on Friday.
        Banco.Cenario();
        Banco.Turma();
        Banco.Aula(3, Segunda.AddDays(1), "08:00", "08:50", "101");
        Recursos();
        Banco.Insere("SATIVIDADEAGENDADA", 1, 15, "Defesa de TFC");
        Banco.Reserva(700, 1, "102", Segunda.AddDays(2).AddHours(14), Segunda.AddDays(2).AddHours(16), "Colegiado");
        // Resource booking 800 points at reservation 700, which is how Projetor Epson ends up in
        // the meeting's recursosAdicionais.
        Banco.Insere("SRESERVARECURSO", 1, 800, 7, 10, 700, 1, 2, Segunda.AddDays(2).AddHours(14), Segunda.AddDays(2).AddHours(16), null, null);
        Banco.Reserva(701, 15, "102", Segunda.AddDays(3).AddHours(14), Segunda.AddDays(3).AddHours(16), null);
        Banco.Insere("GUSUARIO", "ana", "Ana Usuária");
        // Activity 600 runs for 30 days from Monday, but its only schedule row is slot 9 (10:00 to
        // 11:40) on Friday. That row gives the expected start and end of the ofertada event.
        Banco.Insere("SATIVIDADE", 1, 600, 7, "P1", "B1", "101", "Oficina", Segunda, Segunda.AddDays(30), "ana", new DateTime(2026, 2, 10, 9, 0, 0));
        Banco.Insere("SHORARIO", 1, 9, "10:00", "11:40");
        Banco.Insere("SHORARIOATIVIDADE", 1, 600, 9, Segunda.AddDays(4));

        var eventos = Site.Json("Dados/ReservasInstalacoes?" + Semana);
        Assert.Equal(4, eventos.GetArrayLength());

        var aula = Evento(eventos, "plano");
        Assert.Equal("fc-event-plano", aula.GetProperty("className").GetString());
        Assert.Equal("Aula: T01 - MAT1 - Cálculo I", aula.GetProperty("title").GetString());
        // The lesson's number 3 appears zero-padded to six digits at the end of the id.
        Assert.Equal("1;500;000003", aula.GetProperty("id").GetString());
        Assert.Equal(Segunda.AddDays(1).AddHours(8), Site.Data(aula.GetProperty("start")));
        var plano = aula.GetProperty("eventInformation");
        Assert.Equal("Maria Professora", plano.GetProperty("professor").GetString());
        Assert.Equal(2, plano.GetProperty("qtdeAlunos").GetInt32());
        Assert.Equal("Sala 101", aula.GetProperty("roomInformation").GetProperty("sala").GetString());

        var agendada = Evento(eventos, "agendada");
        Assert.Equal("fc-event-agendada", agendada.GetProperty("className").GetString());
        Assert.Equal("Atividade: Reunião", agendada.GetProperty("title").GetString());
        Assert.Equal("Projetor Epson", agendada.GetProperty("eventInformation").GetProperty("recursosAdicionais")[0].GetString());
        Assert.Equal("Colegiado", agendada.GetProperty("eventInformation").GetProperty("complemento").GetString());

        var tfc = Evento(eventos, "tfc");
        Assert.Equal("fc-event-tfc", tfc.GetProperty("className").GetString());
        Assert.Equal("Atividade: Defesa de TFC", tfc.GetProperty("title").GetString());
        Assert.Equal("João Funcionário", tfc.GetProperty("eventInformation").GetProperty("responsavel").GetString());

        var ofertada = Evento(eventos, "ofertada");
        Assert.Equal("fc-event-ofertada", ofertada.GetProperty("className").GetString());
        Assert.Equal("Atividade: Oficina", ofertada.GetProperty("title").GetString());
        Assert.Equal(Segunda.AddDays(4).AddHours(10), Site.Data(ofertada.GetProperty("start")));
        Assert.Equal(Segunda.AddDays(4).AddHours(11).AddMinutes(40), Site.Data(ofertada.GetProperty("end")));
        Assert.Equal("Ana Usuária", ofertada.GetProperty("eventInformation").GetProperty("responsavel").GetString());
        Assert.Equal(new DateTime(2026, 2, 10, 9, 0, 0), Site.Data(ofertada.GetProperty("eventInformation").GetProperty("dataReserva")));
    }

    [Fact]
    public void BackToBackEventsOfOneRoomAreJoined()
    {
        Banco.Cenario();
        Banco.Sala("103", 3, "S");
        Banco.Turma();
        var terca = Segunda.AddDays(1);
        // Lessons 1 to 3 meet end to start in room 101, from 08:00 to 10:30. They join into one
        // event whose id lists the three parts with hyphens and whose end is 10:30. Lesson 4
        // starts after a 10-minute gap, and lesson 5 follows it at once but in room 103, so both
        // stay separate.
        Banco.Aula(1, terca, "08:00", "08:50", "101");
        Banco.Aula(2, terca, "08:50", "09:40", "101");
        Banco.Aula(3, terca, "09:40", "10:30", "101");
        Banco.Aula(4, terca, "10:40", "11:30", "101");
        Banco.Aula(5, terca, "11:30", "12:20", "103");

        var eventos = Site.Json("Dados/ReservasInstalacoes?" + Semana);
        Assert.Equal(new[] { "1;500;000001-1;500;000002-1;500;000003", "1;500;000004", "1;500;000005" }, Site.Lista(eventos, "id"));
        Assert.Equal(terca.AddHours(10).AddMinutes(30), Site.Data(eventos[0].GetProperty("end")));
    }

    [Fact]
    public void FeedsRefuseARangeUnderOneDay()
    {
        foreach (var feed in new[] { "ReservasInstalacoes", "ReservasRecursos" })
        {
            // 00:00 to 23:00 of one day spans 23 hours, short of a day, so both feeds answer
            // status 500 with the error view.
            var (estado, corpo) = Site.Get($"Dados/{feed}?start=2026-03-02T00:00&end=2026-03-02T23:00");
            Assert.Equal(HttpStatusCode.InternalServerError, estado);
            Assert.Contains("Ocorreu um erro", corpo);
        }
    }

    [Fact]
    public void RoomFeedFiltersByRoomAndType()
    {
        Banco.Cenario();
        Banco.Insere("PPESSOA", 2, "João Funcionário");
        Banco.Insere("SATIVIDADEAGENDADA", 1, 1, "Reunião");
        Banco.Reserva(700, 1, "101", Segunda.AddHours(8), Segunda.AddHours(10), null);
        Banco.Reserva(701, 1, "102", Segunda.AddHours(8), Segunda.AddHours(10), null);
        // Reservation 702 is also in room 102, but nine days after Monday, outside the week, so
        // the room filter returns only 701.
        Banco.Reserva(702, 1, "102", Segunda.AddDays(9), Segunda.AddDays(9).AddHours(1), null);

        Assert.Equal(new[] { "1;701" }, Site.Lista(Site.Json($"Dados/ReservasInstalacoes?{Semana}&codcampus=C1&codsala=102"), "id"));
        // An empty codsala filters nothing. Type 3 alone keeps only 700 in room 101, so 701 in
        // room 102 is left out.
        Assert.Equal(new[] { "1;700" }, Site.Lista(Site.Json($"Dados/ReservasInstalacoes?{Semana}&codtiposala=3&codsala="), "id"));
    }

    [Fact]
    public void ReservasRecursosReturnsTheBookingWithItsResourceAndRoom()
    {
        Banco.Cenario();
        Recursos();
        Banco.Reserva(700, 1, "102", Segunda.AddHours(14), Segunda.AddHours(16), null);
        Banco.Insere("SRESERVARECURSO", 1, 800, 7, 10, 700, 1, 2, Segunda.AddHours(14), Segunda.AddHours(16), new DateTime(2026, 2, 20, 10, 0, 0), "Levar cabo");
        // Booking 801 has no reservation, so its event carries no roomInformation at all, as
        // checked further down.
        Banco.Insere("SRESERVARECURSO", 1, 801, 7, 30, null, 1, 2, Segunda.AddHours(15), Segunda.AddHours(17), null, null);
        // Room 104 has no type, yet booking 802 still shows Sala 104 through reservation 701.
        Banco.Sala("104", null, "S");
        Banco.Reserva(701, 1, "104", Segunda.AddHours(18), Segunda.AddHours(19), null);
        Banco.Insere("SRESERVARECURSO", 1, 802, 7, 30, 701, 1, 2, Segunda.AddHours(18), Segunda.AddHours(19), null, null);

        var eventos = Site.Json("Dados/ReservasRecursos?" + Semana);
        Assert.Equal(new[] { "800", "801", "802" }, Site.Lista(eventos, "id"));
        var projetor = eventos[0];
        Assert.Equal("Recurso: Projetor Epson", projetor.GetProperty("title").GetString());
        Assert.Equal("fc-event-recurso", projetor.GetProperty("className").GetString());
        // The booking names only resource 10, but the event reports the grouped idBem of both
        // branches' projectors.
        Assert.Equal("7-10;8-20", projetor.GetProperty("resourceInformation").GetProperty("idBem").GetString());
        Assert.Equal("Projetor", projetor.GetProperty("resourceInformation").GetProperty("tipoRecurso").GetProperty("nome").GetString());
        Assert.Equal("Sala 102", projetor.GetProperty("roomInformation").GetProperty("sala").GetString());
        var detalhes = projetor.GetProperty("eventInformation");
        Assert.Equal("João Funcionário", detalhes.GetProperty("responsavel").GetString());
        Assert.Equal("Levar cabo", detalhes.GetProperty("complemento").GetString());
        Assert.Equal(new DateTime(2026, 2, 20, 10, 0, 0), Site.Data(detalhes.GetProperty("dataReserva")));
        Assert.False(eventos[1].TryGetProperty("roomInformation", out _));
        Assert.Equal("Sala 104", eventos[2].GetProperty("roomInformation").GetProperty("sala").GetString());
    }

    [Fact]
    public void ResourceFeedFiltersByGroupedIdAndType()
    {
        Banco.Cenario();
        Recursos();
        Banco.Insere("SRESERVARECURSO", 1, 800, 7, 10, null, 1, 2, Segunda.AddHours(14), Segunda.AddHours(16), null, null);
        Banco.Insere("SRESERVARECURSO", 1, 801, 7, 30, null, 1, 2, Segunda.AddHours(15), Segunda.AddHours(17), null, null);

        // %3B is the escaped semicolon, so codrecurso carries the grouped id as the list gives it
        // and matches booking 800 of resource 10.
        Assert.Equal(new[] { "800" }, Site.Lista(Site.Json($"Dados/ReservasRecursos?{Semana}&codrecurso=7-10%3B8-20"), "id"));
        Assert.Equal(new[] { "801" }, Site.Lista(Site.Json($"Dados/ReservasRecursos?{Semana}&codtiporecurso=NOTE"), "id"));
    }

    [Fact]
    public void ListaSalasReturnsBookedAndBookableRooms()
    {
        Banco.Cenario();
        Banco.Sala("103", 3, "N");
        Banco.Insere("PPESSOA", 2, "João Funcionário");
        Banco.Insere("SATIVIDADEAGENDADA", 1, 1, "Reunião");
        // Room 103 is created with flag N. Without a range it is left out of the list, but with
        // start and end its booking in the week brings it in.
        Banco.Reserva(700, 1, "103", Segunda.AddHours(8), Segunda.AddHours(10), null);

        Assert.Equal(new[] { "101", "102", "103" }, Site.Lista(Site.Json("Salas/ListaSalas?" + Semana), "codSala"));
        var salas = Site.Json("Salas/ListaSalas");
        Assert.Equal(new[] { "101", "102" }, Site.Lista(salas, "codSala"));
        // The id joins the campus, predio, bloco and room codes with hyphens.
        Assert.Equal("C1-P1-B1-101", salas[0].GetProperty("id").GetString());
        Assert.Equal("Laboratório", salas[0].GetProperty("tipoSala").GetProperty("nome").GetString());
    }

    [Fact]
    public void ListaRecursosGroupsAResourceOfBothBranches()
    {
        Banco.Cenario();
        Recursos();
        var recursos = Site.Json("Recursos/ListaRecursos");
        // The grouped projector lists both branches' ids, and the type filter PROJ keeps only it.
        Assert.Equal(new[] { "7-30", "7-10;8-20" }, Site.Lista(recursos, "idBem"));
        Assert.Equal("7-B10;8-B20", recursos[1].GetProperty("codBem").GetString());
        Assert.Equal(new[] { "7-10;8-20" }, Site.Lista(Site.Json("Recursos/ListaRecursos?codtiporecurso=PROJ"), "idBem"));
    }
}
