/*
 * Checks the landing page links, the error view of a failing action and the room and resource type
 * lists built from rows seeded through Banco.
 */
using System.Net;
using Xunit;

namespace CalendarioReservas.Tests;

public class SiteTests
{
    [Fact]
    public void LandingPageLinksToTheFormsAndCalendars()
    {
        var (estado, corpo) = Site.Get("");
        Assert.Equal(HttpStatusCode.OK, estado);
        // The entries ending in a quote match only the bare calendar links, not the
        // PreencheVariaveis links that start the same way.
        foreach (var link in new[] { "/Salas/PreencheVariaveis", "/Salas\"", "/Recursos/PreencheVariaveis", "/Recursos\"" })
            Assert.Contains("href=\"" + link, corpo);
    }

    [Fact]
    public void FailingActionAnswersTheErrorView()
    {
        // Without start and end the feed fails, and the error view names the requested path.
        var (estado, corpo) = Site.Get("Dados/ReservasInstalacoes");
        Assert.Equal(HttpStatusCode.InternalServerError, estado);
        Assert.Contains("Ocorreu um erro ao processar a requisição (Dados/ReservasInstalacoes)", corpo);
    }

    [Fact]
    public void TiposSalaListsTheTypesOfTheBranchesRooms()
    {
        Banco.Cenario();
        Banco.Insere("STIPOSALA", 1, 5, "Quadra");
        // Type 5 is used only by room 900 of branch 9, so it stays out of the list. The rest come
        // in name order, Auditório (4) before Laboratório (3).
        Banco.Sala("900", 5, "S", filial: 9);
        var tipos = Site.Json("Salas/TiposSala");
        Assert.Equal(new[] { "Auditório", "Laboratório" }, Site.Lista(tipos, "nome"));
        Assert.Equal(new[] { "4", "3" }, Site.Lista(tipos, "codTipoSala"));
    }

    [Fact]
    public void TiposRecursoListsTheTypesOfBookableResources()
    {
        Banco.Cenario();
        Banco.Insere("STIPORECURSO", 1, "PROJ", "Projetor");
        Banco.Insere("STIPORECURSO", 1, "NOTE", "Notebook");
        Banco.Insere("STIPORECURSO", 1, "CAM", "Câmera");
        Banco.Insere("SBEM", 1, 7, 10, "B10", "Projetor Epson", "PROJ", "S");
        // NOTE's only resource has a null flag and still counts, while CAM, whose only resource is
        // flagged N, is left out.
        Banco.Insere("SBEM", 1, 8, 20, "B20", "Notebook Dell", "NOTE", null);
        Banco.Insere("SBEM", 1, 7, 30, "B30", "Câmera Sony", "CAM", "N");
        var tipos = Site.Json("Recursos/TiposRecurso");
        Assert.Equal(new[] { "NOTE", "PROJ" }, Site.Lista(tipos, "codTipoRecurso"));
    }
}
