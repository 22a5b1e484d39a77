using System.Net;
using System.Text.Json;
using Npgsql;
using Xunit;

// Every test empties and fills the same database, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalendarioReservas.Tests;

/// <summary>The site, as start.sh serves it.</summary>
static class Site
{
    static readonly HttpClient Cliente = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:8080/") };

    public static (HttpStatusCode Estado, string Corpo) Get(string url)
    {
        var resposta = Cliente.GetAsync(url).Result;
        return (resposta.StatusCode, resposta.Content.ReadAsStringAsync().Result);
    }

    public static JsonElement Json(string url)
    {
        var (estado, corpo) = Get(url);
        Assert.True(estado == HttpStatusCode.OK, corpo);
        return JsonDocument.Parse(corpo).RootElement;
    }

    public static List<string> Lista(JsonElement lista, string membro)
    {
        return lista.EnumerateArray().Select(e => e.GetProperty(membro).ToString()).ToList();
    }

    /// <summary>Reads DataContractJsonSerializer's "\/Date(ms+zzzz)\/".</summary>
    public static DateTime Data(JsonElement valor)
    {
        var texto = valor.GetString();
        long ms = long.Parse(texto.Substring(6, texto.IndexOfAny(new[] { '+', '-' }, 7) - 6));
        return DateTimeOffset.FromUnixTimeMilliseconds(ms).LocalDateTime;
    }
}

/// <summary>The stand-in's PostgreSQL, where each test puts its own rows.</summary>
static class Banco
{
    static readonly string Conexao = $"Host=127.0.0.1;Port={Environment.GetEnvironmentVariable("PG_PORT") ?? "54330"};" +
        $"Username=postgres;Database={Environment.GetEnvironmentVariable("PG_DATABASE") ?? "erp"}";

    public static void Insere(string tabela, params object[] valores)
    {
        using var conexao = new NpgsqlConnection(Conexao);
        conexao.Open();
        using var cmd = new NpgsqlCommand($"insert into {tabela} values ({string.Join(", ", valores.Select((_, i) => $"@p{i}"))})", conexao);
        for (int i = 0; i < valores.Length; i++)
            cmd.Parameters.AddWithValue($"p{i}", valores[i] ?? DBNull.Value);
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Empties every table, then adds campus C1 with building P1, block B1 and the bookable rooms
    /// 101 (type 3, Laboratório) and 102 (type 4, Auditório) of branch 7.
    /// </summary>
    public static void Cenario()
    {
        using (var conexao = new NpgsqlConnection(Conexao))
        {
            conexao.Open();
            using var cmd = new NpgsqlCommand(@"do $$ declare t text; begin
                for t in select tablename from pg_tables where schemaname = 'public' loop execute 'truncate ' || t; end loop; end $$", conexao);
            cmd.ExecuteNonQuery();
        }
        Insere("SCAMPUS", "C1", "Campus Centro");
        Insere("SPREDIO", 1, 7, "P1", "C1", "Prédio Um");
        Insere("SBLOCO", 1, 7, "P1", "B1", "Bloco A");
        Insere("STIPOSALA", 1, 3, "Laboratório");
        Insere("STIPOSALA", 1, 4, "Auditório");
        Sala("101", 3, "S");
        Sala("102", 4, null);
    }

    public static void Sala(string codsala, short? tipo, string permiteReserva, short filial = 7)
    {
        Insere("SSALA", 1, filial, "P1", "B1", codsala, tipo, "Sala " + codsala, permiteReserva);
    }

    /// <summary>A lesson of class 500 (Cálculo I) on the day, in the room of its class schedule.</summary>
    public static void Aula(int aula, DateTime dia, string inicio, string fim, string codsala)
    {
        Insere("SHORARIO", 1, aula, inicio, fim);
        Insere("SHORARIOTURMA", 1, aula, aula, 7, "P1", "B1", codsala);
        Insere("SPLANOAULA", 1, 7, 500, aula, dia, aula, null, null, null);
    }

    /// <summary>Class 500, its subject, its teacher and two enrolled students.</summary>
    public static void Turma()
    {
        Insere("SDISCIPLINA", 1, "MAT1", "Cálculo I");
        Insere("STURMADISC", 1, 500, 7, "T01", "MAT1", 1, null, null, null);
        Insere("PPESSOA", 1, "Maria Professora");
        Insere("SPROFESSOR", 1, "PR1", 1);
        Insere("SPROFESSORTURMA", 1, 900, 500, "PR1", "T", 4);
        Insere("SSTATUS", 1, 1, "S");
        Insere("SMATRICULA", 1, 500, 1);
        Insere("SMATRICULA", 1, 500, 1);
    }

    /// <summary>A room booking for scheduled activity idAtividade (15 is a TFC), by person 2.</summary>
    public static void Reserva(int id, int idAtividade, string codsala, DateTime inicio, DateTime fim, string descricao)
    {
        Insere("SRESERVAINSTALACAO", 1, id, 7, "P1", "B1", codsala, idAtividade, 2, inicio, fim, new DateTime(2026, 2, 20, 10, 0, 0), descricao);
    }
}
