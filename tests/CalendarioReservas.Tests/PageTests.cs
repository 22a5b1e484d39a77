/*
 * Fetches the site's form and calendar pages and checks their HTML for the form targets, the lists
 * their scripts load and the filter values handed on to the feeds.
 */
using System.Net;
using Xunit;

namespace CalendarioReservas.Tests;

public class PageTests
{
    /// <summary>
    /// Fails the test on any status other than 200 and returns the body for the string checks.
    /// </summary>
    static string Pagina(string url)
    {
        var (estado, corpo) = Site.Get(url);
        Assert.Equal(HttpStatusCode.OK, estado);
        return corpo;
    }

    [Fact]
    public void RoomFormReadsItsSourcesAndTargetsTheRoomCalendar()
    {
        var corpo = Pagina("Salas/PreencheVariaveis");
        Assert.Contains("<form method=\"get\" action=\"/Salas\">", corpo);
        Assert.Contains("'/Salas/TiposSala'", corpo);
        Assert.Contains("'/Salas/ListaSalas'", corpo);
        // Every filter field must be named in the form, as its GET submits them to /Salas.
        foreach (var campo in new[] { "codtiposala", "codcampus", "codpredio", "codbloco", "codsala" })
            Assert.Contains($"name=\"{campo}\"", corpo);
    }

    [Fact]
    public void ResourceFormReadsItsSourcesAndTargetsTheResourceCalendar()
    {
        var corpo = Pagina("Recursos/PreencheVariaveis");
        Assert.Contains("<form method=\"get\" action=\"/Recursos\">", corpo);
        Assert.Contains("'/Recursos/TiposRecurso'", corpo);
        Assert.Contains("'/Recursos/ListaRecursos'", corpo);
        // The script takes idBem from each resource, the grouped id that the resource feed filters
        // on.
        Assert.Contains("return r.idBem;", corpo);
        Assert.Contains("name=\"codrecurso\"", corpo);
    }

    [Fact]
    public void RoomCalendarPassesItsFiltersToTheRoomFeed()
    {
        var corpo = Pagina("Salas?codsala=102&codtiposala=4");
        // The query values reach the page as a JSON object passed with the feed URL, in the order
        // they were given.
        Assert.Contains("'/Dados/ReservasInstalacoes', {\"codsala\":\"102\",\"codtiposala\":\"4\"}", corpo);
        Assert.Contains("/node_modules/fullcalendar/index.global.min.js", corpo);
        Assert.Contains("href=\"/Salas/PreencheVariaveis\"", corpo);
    }

    [Fact]
    public void ResourceCalendarPassesItsFiltersToTheResourceFeed()
    {
        // %3B arrives decoded as the semicolon of the grouped id.
        var corpo = Pagina("Recursos?codrecurso=7-10%3B8-20");
        Assert.Contains("'/Dados/ReservasRecursos', {\"codrecurso\":\"7-10;8-20\"}", corpo);
        Assert.Contains("href=\"/Recursos/PreencheVariaveis\"", corpo);
    }
}
