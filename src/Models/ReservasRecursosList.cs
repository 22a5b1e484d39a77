/*
 * Builds the calendar events for resource reservations that overlap a date window, optionally
 * filtered by resource type and by grouped resource id. GetReservasRecursos creates the list and
 * fills it through CarregaReservasRecursos, which checks the window, runs one query and maps each
 * row into a CalendarEvent. Each event carries a Recurso, a DetalhesRecurso and, when the
 * reservation is tied to a room, a Sala. The DetalhesRecurso is linked to the same Recurso
 * instance as the event, because its title depends on it.
 */
using System;
using System.Data.Common;
using System.Linq;
using System.Data;

namespace CalendarioReservas.Models
{
    /// <summary>
    /// Retorna uma lista de objetos do tipo CalendarEvent com os dados das reservas
    /// solicitadas em um determinado recurso
    /// </summary>
    public class ReservasRecursosList : CalendarEventList
    {
        protected void CarregaReservasRecursos(DateTime start, DateTime end,
            string codtiporecurso, string codrecurso)
        {
            // TimeSpan.Days truncates toward zero, so the window needs at least 24 hours: 23 hours
            // gives 0 and throws, while 36 hours gives 1 and passes. Because of Math.Abs, the
            // order of start and end is not checked here.
            if (Math.Abs(start.Subtract(end).Days) < 1)
                throw new ArgumentException("Os parâmetros " +
                    "start e end devem estar distanciados em " +
                    "pelo menos 1 dia entre si");

            // SALA joins each room with its block, building, optional type and campus; IDS_BEM
            // groups same-named resources of one type into ';'-joined prefixed ids, as in
            // RecursosList. The four OR branches pick reservations that start or end inside
            // [start, end) or that contain the window's start or end, which together catch any
            // overlap, e.g. a reservation running from the day before the window to the day after.
            var sql = @"
declare @DATAINICIO datetime = @XINICIO;
declare @DATAFIM datetime = @XFIM;
declare @CODTIPORECURSO varchar(10) = @XCODTIPORECURSO;
declare @CODRECURSO varchar(100) = @XCODRECURSO;

with SALA (CODCOLIGADA, CODFILIAL, CODPREDIO, CODBLOCO, CODSALA, CODCAMPUS, CODTIPOSALA, PREDIO, BLOCO, SALA, CAMPUS, TIPOSALA) as (
  select s.CODCOLIGADA, s.CODFILIAL, s.CODPREDIO, s.CODBLOCO, s.CODSALA, c.CODCAMPUS, s.CODTIPOSALA, r.NOME as PREDIO, b.DESCRICAO as BLOCO, s.DESCRICAO as SALA, c.DESCRICAO as CAMPUS, ts.NOME as TIPOSALA
  from SSALA s
  left join STIPOSALA ts on s.CODCOLIGADA = ts.CODCOLIGADA
                            and s.CODTIPOSALA = ts.CODTIPOSALA
  join SBLOCO b on s.CODCOLIGADA = b.CODCOLIGADA
                   and s.CODFILIAL = b.CODFILIAL
                   and s.CODPREDIO = b.CODPREDIO
                   and s.CODBLOCO = b.CODBLOCO
  join SPREDIO r on b.CODCOLIGADA = r.CODCOLIGADA
                    and b.CODFILIAL = r.CODFILIAL
                    and b.CODPREDIO = r.CODPREDIO
  left join SCAMPUS c on r.CODCAMPUS = c.CODCAMPUS
),

IDS_BEM as (
  select b.CODCOLIGADA, b.IDBEM,
         string_agg(f.IDBEM, ';') within group (order by f.IDBEM) as IDBEM_AGRUPADO,
         string_agg(f.CODBEM, ';') within group (order by f.IDBEM) as CODBEM_AGRUPADO
  from SBEM b
  join SBEM bi on (b.NOME = bi.NOME
                   and b.CODTIPORECURSO = bi.CODTIPORECURSO)
  cross apply (select concat(bi.CODFILIAL, '-', bi.IDBEM) as IDBEM,
                      concat(bi.CODFILIAL, '-', bi.CODBEM) as CODBEM) f
  where b.CODCOLIGADA = 1
        and bi.CODFILIAL in (7, 8)
        and bi.PERMITERESERVA = 'S'
  group by b.CODCOLIGADA, b.IDBEM
)

select r.IDRESERVARECURSO as ID, r.DATAINICIO as INICIO, r.DATAFIM as FIM, bi.IDBEM_AGRUPADO as IDBEM, bi.CODBEM_AGRUPADO as CODBEM, b.CODTIPORECURSO, t.NOME as NOME_TIPORECURSO, b.NOME as NOME_RECURSO, p.NOME as RESPONSAVEL, r.RECCREATEDON as DATARESERVA, r.DESCRICAO as COMPLEMENTO, a.DESCRICAO as ATIVIDADEAGENDADA, s.CODFILIAL, s.CODPREDIO, s.CODBLOCO, s.CODSALA, s.CODCAMPUS, s.CODTIPOSALA, s.PREDIO, s.BLOCO, s.SALA, s.CAMPUS, s.TIPOSALA
from SRESERVARECURSO r
join SBEM b on r.CODCOLIGADA = b.CODCOLIGADA
               and r.IDBEM = b.IDBEM
join IDS_BEM bi on (b.CODCOLIGADA = bi.CODCOLIGADA
                    and b.IDBEM = bi.IDBEM)
left join STIPORECURSO t on b.CODCOLIGADA = t.CODCOLIGADA
                            and b.CODTIPORECURSO = t.CODTIPORECURSO
join PPESSOA p on r.CODPESSOA = p.CODIGO
join SATIVIDADEAGENDADA a on r.CODCOLIGADA = a.CODCOLIGADA
                             and r.IDATIVIDADEAGENDADA = a.IDATIVIDADEAGENDADA
left join SRESERVAINSTALACAO i on r.CODCOLIGADA = i.CODCOLIGADA
                                  and r.IDRESERVAINSTALACAO = i.IDRESERVAINSTALACAO
left join SALA s on i.CODCOLIGADA = s.CODCOLIGADA
                    and i.CODFILIAL = s.CODFILIAL
                    and i.CODPREDIO = s.CODPREDIO
                    and i.CODSALA = s.CODSALA
                    and i.CODBLOCO = s.CODBLOCO
where r.CODCOLIGADA = 1
      and r.CODFILIAL in (7, 8)
      and ((@DATAINICIO <= r.DATAINICIO and r.DATAINICIO < @DATAFIM)
            or (@DATAINICIO <= r.DATAFIM and r.DATAFIM < @DATAFIM)
            or (r.DATAINICIO <= @DATAINICIO and @DATAINICIO < r.DATAFIM)
            or (r.DATAINICIO <= @DATAFIM and @DATAFIM < r.DATAFIM))
      and (@CODTIPORECURSO is null or b.CODTIPORECURSO = @CODTIPORECURSO)
      and (@CODRECURSO is null or bi.IDBEM_AGRUPADO = @CODRECURSO)
order by r.DATAINICIO, r.DATAFIM, t.NOME, b.NOME;";

            using (DbCommand comm = BDUtils.RetornaDbCommand(sql))
            {
                BDUtils.AdicionaParametro(comm, "XINICIO", DbType.DateTime, Utils.ValueOrDbNull(start));
                BDUtils.AdicionaParametro(comm, "XFIM", DbType.DateTime, Utils.ValueOrDbNull(end));
                BDUtils.AdicionaParametro(comm, "XCODTIPORECURSO", DbType.String, Utils.ValueOrDbNull(codtiporecurso));
                BDUtils.AdicionaParametro(comm, "XCODRECURSO", DbType.String, Utils.ValueOrDbNull(codrecurso));

                // CloseConnection closes the command's connection when the reader is disposed.
                using (IDataReader reader = comm.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (reader.Read())
                    {
                        // ID is the reservation's integer key as text. NomeAtividade comes from
                        // ToString on the raw column, so a NULL description becomes an empty
                        // string.
                        var item = new CalendarEvent
                        {
                            ID = BDUtils.AsInt(reader, "ID").ToString(),
                            Start = BDUtils.AsDateTime(reader, "INICIO"),
                            End = BDUtils.AsDateTime(reader, "FIM"),
                            ResourceInformation = new Recurso
                            {
                                CodBem = BDUtils.AsString(reader, "CODBEM"),
                                IdBem = BDUtils.AsString(reader, "IDBEM"),
                                Nome = BDUtils.AsString(reader, "NOME_RECURSO")
                            },
                            EventInformation = new DetalhesRecurso
                            {
                                Responsavel = BDUtils.AsString(reader, "RESPONSAVEL"),
                                DataReserva = BDUtils.AsNullableDateTime(reader, "DATARESERVA"),
                                Complemento = BDUtils.AsString(reader, "COMPLEMENTO"),
                                NomeAtividade = reader["ATIVIDADEAGENDADA"].ToString()
                            }
                        };

                        // A null or empty type code leaves TipoRecurso null.
                        if (!string.IsNullOrEmpty(BDUtils.AsString(reader, "CODTIPORECURSO")))
                            item.ResourceInformation.TipoRecurso = new TipoRecurso
                            {
                                CodTipoRecurso = BDUtils.AsString(reader, "CODTIPORECURSO"),
                                Nome = BDUtils.AsString(reader, "NOME_TIPORECURSO")
                            };

                        // SALA comes through two left joins, so it is null when the reservation
                        // has no linked room reservation, and RoomInformation then stays null;
                        // when a room exists, a TipoSala is always created, even if the room has
                        // no type.
                        if (!string.IsNullOrEmpty(BDUtils.AsString(reader, "SALA")))
                            item.RoomInformation = new Sala
                            {
                                CodCampus = BDUtils.AsString(reader, "CODCAMPUS"),
                                Campus = BDUtils.AsString(reader, "CAMPUS"),

                                CodPredio = BDUtils.AsString(reader, "CODPREDIO"),
                                Predio = BDUtils.AsString(reader, "PREDIO"),

                                CodBloco = BDUtils.AsString(reader, "CODBLOCO"),
                                Bloco = BDUtils.AsString(reader, "BLOCO"),

                                CodSala = BDUtils.AsString(reader, "CODSALA"),
                                NomeSala = BDUtils.AsString(reader, "SALA"),
                                TipoSala = new TipoSala
                                {
                                    CodTipoSala = BDUtils.AsNullableInt16(reader, "CODTIPOSALA"),
                                    Nome = BDUtils.AsString(reader, "TIPOSALA")
                                }
                            };

                        ((DetalhesRecurso)item.EventInformation).Recurso = item.ResourceInformation;

                        // At this point the details hold the same Recurso object as
                        // ResourceInformation, so TituloEvento can read its name; events are added
                        // in the query's order of start, end, type name and resource name.
                        this.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the filled list typed as the base CalendarEventList; the window check throws
        /// ArgumentException before any query runs.
        /// </summary>
        public static CalendarEventList GetReservasRecursos(DateTime start, DateTime end,
            string codtiporecurso, string codrecurso)
        {
            var lista = new ReservasRecursosList();
            lista.CarregaReservasRecursos(start, end, codtiporecurso, codrecurso);

            return lista;
        }
    }
}
