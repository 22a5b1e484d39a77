/*
 * Reads room bookings for a date range and turns them into calendar events. One SQL query unions
 * three sources: class-plan lessons tagged P, room reservations tagged A or T, and offered
 * activities tagged O. It attaches room data through the SALA expression and sorts the rows by
 * room, type and ID. GetReservasInstalacoes creates the list and calls CarregaReservasInstalacoes,
 * which checks the range, binds the filters and builds one event per row with details from
 * GeraDetalhesReservasInstalacoes. A row is folded into the previously added event when
 * CalendarEvent.PodeCombinarEventos allows it, so the folding depends on the ORDER BY putting
 * related rows next to each other.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Web;

namespace CalendarioReservas.Models
{
    /// <summary>
    /// Lista de reservas de instalações
    /// </summary>
    public class ReservasInstalacoesList : CalendarEventList
    {
        /// <summary>
        /// Este método carrega os compromissos filhos  da  lista
        /// de compromissos.
        /// </summary>
        /// <param name="start">Início da faixa de datas a pesquisar</param>
        /// <param name="end">Fim da faixa de datas a pesquisar</param>
        /// <param name="codcampus">Código do campus</param>
        /// <param name="codpredio">Código do prédio</param>
        /// <param name="codbloco">Código do bloco</param>
        /// <param name="codsala">Código da sala</param>
        /// <param name="codtiposala">Tipo da sala</param>
        protected void CarregaReservasInstalacoes(DateTime start, DateTime end,
            string codcampus, string codpredio, string codbloco, string codsala, short? codtiposala)
        {
            // TimeSpan.Days truncates toward zero, so the gap must be at least 24 whole hours. For
            // example, start at 10:00 and end at 09:00 the next day is 23 hours apart, Days is 0
            // and the call throws. Math.Abs makes the test ignore which value comes first, so the
            // order of start and end is not checked here.
            if (Math.Abs(start.Subtract(end).Days) < 1)
                throw new ArgumentException(
                  "Os parâmetros start e end devem estar distanciados" +
                  " em pelo menos 1 dia entre si");

            // grava a sql. Os filtros são aplicados por meio das variáveis declaradas no início da query
            string cmdSql = @"
declare @DATAINICIO datetime = @XINICIO;
declare @DATAFIM datetime = @XFIM;
declare @CODCAMPUS varchar(10) = @XCODCAMPUS;
declare @CODPREDIO varchar(5) = @XCODPREDIO;
declare @CODBLOCO varchar(5) = @XCODBLOCO;
declare @CODSALA varchar(10) = @XCODSALA;
declare @CODTIPOSALA smallint = @XCODTIPOSALA;

/* Campos chave: do início até o campo CODSALA (inclusive) */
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
)

select x.TIPO, x.ID, x.INICIO, x.FIM, x.CODPREDIO, x.CODBLOCO, x.CODSALA, x.CODCAMPUS, x.CODTIPOSALA, x.PREDIO, x.BLOCO, x.SALA, x.CAMPUS, x.TIPOSALA, x.RESPONSAVEL, x.DATARESERVA, x.RECURSOS, x.CODTURMA, x.DISCIPLINA, x.QTDEALUNOS, x.ATIVIDADEAGENDADA, x.ATIVIDADEAGENDADA, x.DESCRICAOATIVIDADEAGENDADA, x.ATIVIDADEOFERTADA
from (select distinct 'P' as TIPO, p.CODCOLIGADA, concat_ws(';', p.CODCOLIGADA, p.IDTURMADISC, right('00000' + cast(p.AULA as varchar), 6)) as ID,
             /* Data e hora de início e fim da reserva */
             convert(datetime, convert(char(8), p.DATA, 112) + ' ' + convert(char(8), h.HORAINICIAL, 108)) as INICIO,
             convert(datetime, convert(char(8), p.DATA, 112) + ' ' + convert(char(8), h.HORAFINAL, 108)) as FIM,
             /* Informações da sala */
             s.CODPREDIO, s.CODBLOCO, s.CODSALA, s.CODCAMPUS, s.CODTIPOSALA, s.PREDIO, s.BLOCO, s.SALA, s.CAMPUS, s.TIPOSALA,
             /* Responsável pela criação da reserva */
             case t.CODTIPOCURSO
               when 1 then o.PROFESSOR
               when 2 then o2.PROFESSOR_VISITANTE
             end as RESPONSAVEL,
             /* Data em que o registro de reserva foi criado */
             null as DATARESERVA,
             /* Recursos extras necessários */
             null as RECURSOS,
             /* Informações para reservas originadas no plano de aula */
             t.CODTURMA,
             d.CODDISC + ' - ' + d.NOME as DISCIPLINA,
             q.QTDE as QTDEALUNOS,
             /* Informações para reservas originadas de atividades agendadas */
             null as ATIVIDADEAGENDADA,
             null as DESCRICAOATIVIDADEAGENDADA,
             /* Informações para reservas originadas de atividades ofertadas */
             null as ATIVIDADEOFERTADA
      from SPLANOAULA p
      join SHORARIOTURMA ht on p.CODCOLIGADA = ht.CODCOLIGADA
                               and p.IDHORARIOTURMA = ht.IDHORARIOTURMA
      join SHORARIO h on ht.CODCOLIGADA = h.CODCOLIGADA
                         and ht.CODHOR = h.CODHOR
      join STURMADISC t on p.CODCOLIGADA = t.CODCOLIGADA
                           and p.IDTURMADISC = t.IDTURMADISC
      left join STURMADISCGERENCIADA tg on t.CODCOLIGADA = tg.CODCOLIGADA
                                           and t.IDTURMADISC = tg.IDTURMADISCGERENCIADA
      join SDISCIPLINA d on t.CODCOLIGADA = d.CODCOLIGADA
                            and t.CODDISC = d.CODDISC
      outer apply (select top 1 pt.CODCOLIGADA, pt.IDTURMADISC, pp.NOME as PROFESSOR
                   from SPROFESSORTURMA pt
                   join SPROFESSOR pr on pt.CODCOLIGADA = pr.CODCOLIGADA
                                         and pt.CODPROF = pr.CODPROF
                   join PPESSOA pp on pr.CODPESSOA = pp.CODIGO
                   where pt.CODCOLIGADA = t.CODCOLIGADA
                         and pt.IDTURMADISC = t.IDTURMADISC
                   order by case when exists(select 1
                                             from SHORARIOPROFESSOR hp
                                             where hp.CODCOLIGADA = pt.CODCOLIGADA
                                                   and hp.IDPROFESSORTURMA = pt.IDPROFESSORTURMA
                                                   and hp.IDHORARIOTURMA = ht.IDHORARIOTURMA) then 0 else 1 end,
                            case when TIPOPROF = 'T' then 0 else 1 end,
                            case when AULASSEMANAISPROF > 0 then 0 else 1 end) o
      left join STURMADISCCOMPL o2 on t.CODCOLIGADA = o2.CODCOLIGADA
                                      and t.IDTURMADISC = o2.IDTURMADISC
      outer apply (/* Quantidade para turmas não-gerenciais*/
                   select count(*) as QTDE
                   from SMATRICULA mi
                   left join STURMADISCGERENCIADA tgi on mi.CODCOLIGADA = tgi.CODCOLIGADA
                                                         and mi.IDTURMADISC = tgi.IDTURMADISCGERENCIADA
                   join SSTATUS si on mi.CODCOLIGADA = si.CODCOLIGADA
                                      and mi.CODSTATUS = si.CODSTATUS
                   where mi.CODCOLIGADA = p.CODCOLIGADA
                         and mi.IDTURMADISC = p.IDTURMADISC
                         and si.DIINCALUNODISC = 'S'
                         and tgi.CODCOLIGADA is null -- Considera apenas turmas não-gerenciadas
                   having count(*) > 0
                   
                   union all
                   
                   /* Quantidade para turmas gerenciais */
                   select count(*) as QTDE
                   from STURMADISCGERENCIADA tgi
                   join SMATRICULA mi on tgi.CODCOLIGADA = mi.CODCOLIGADA
                                         and tgi.IDTURMADISCGERENCIADA = mi.IDTURMADISC
                   join SSTATUS si on mi.CODCOLIGADA = si.CODCOLIGADA
                                      and mi.CODSTATUS = si.CODSTATUS
                   where tgi.CODCOLIGADA = p.CODCOLIGADA
                         and tgi.IDTURMADISC = p.IDTURMADISC
                         and si.DIINCALUNODISC = 'S'
                   having count(*) > 0) q
      cross apply (select case
                            when p.CODCOLIGADA is not null and p.CODFILIAL is not null and p.CODPREDIO is not null and p.CODSALA is not null and p.CODBLOCO is not null then 1
                            when ht.CODCOLIGADA is not null and ht.CODFILIAL is not null and ht.CODPREDIO is not null and ht.CODSALA is not null and ht.CODBLOCO is not null then 2
                            when t.CODCOLIGADA is not null and t.CODFILIAL is not null and t.CODPREDIO is not null and t.CODSALA is not null and t.CODBLOCO is not null then 3
                          end as QUALCOMPLETO) qc
      cross apply (select p.CODCOLIGADA, p.CODFILIAL, p.CODPREDIO, p.CODSALA, p.CODBLOCO where qc.QUALCOMPLETO = 1
                   union all
                   select ht.CODCOLIGADA, ht.CODFILIAL, ht.CODPREDIO, ht.CODSALA, ht.CODBLOCO where qc.QUALCOMPLETO = 2
                   union all
                   select t.CODCOLIGADA, t.CODFILIAL, t.CODPREDIO, t.CODSALA, t.CODBLOCO where qc.QUALCOMPLETO = 3) pk
      left join SALA s on pk.CODCOLIGADA = s.CODCOLIGADA
                          and pk.CODFILIAL = s.CODFILIAL
                          and pk.CODPREDIO = s.CODPREDIO
                          and pk.CODSALA = s.CODSALA
                          and pk.CODBLOCO = s.CODBLOCO
      where t.CODCOLIGADA = 1
            and t.CODFILIAL in (7, 8)
            and @DATAINICIO <= p.DATA and p.DATA < @DATAFIM
            and tg.IDTURMADISCGERENCIADA is null /*Não considera as turmas gerenciadas (pois elas tem o mesmo horário que as turmas gerenciais*/
            and (@CODCAMPUS is null or s.CODCAMPUS = @CODCAMPUS)
            and (@CODPREDIO is null or s.CODPREDIO = @CODPREDIO)
            and (@CODBLOCO is null or s.CODBLOCO = @CODBLOCO)
            and (@CODSALA is null or s.CODSALA = @CODSALA)
            and (@CODTIPOSALA is null or s.CODTIPOSALA = @CODTIPOSALA)
            and s.CODPREDIO is not null
            and s.CODBLOCO is not null
            and s.CODSALA is not null
      
      union all
      
      select distinct
             case
               when r.IDATIVIDADEAGENDADA = 15 then 'T' /* TFC */
               else 'A'
             end,
             r.CODCOLIGADA, cast(r.CODCOLIGADA as varchar) + ';' + cast(r.IDRESERVAINSTALACAO as varchar) as ID,
             /* Data e hora de início e fim da reserva */
             r.DATAINICIO as INICIO, r.DATAFIM as FIM,
             /* Informações da sala */
             s.CODPREDIO, s.CODBLOCO, s.CODSALA, s.CODCAMPUS, s.CODTIPOSALA, s.PREDIO, s.BLOCO, s.SALA, s.CAMPUS, s.TIPOSALA,
             /* Responsável pela criação da reserva */
             p.NOME as RESPONSAVEL,
            /* Data em que o registro de reserva foi criado */
             r.RECCREATEDON as DATARESERVA,
             /* Recursos extras necessários */
             stuff((select ',' + bi.NOME
                    from SRESERVARECURSO ii
                    join  SBEM bi on ii.CODCOLIGADA = bi.CODCOLIGADA
                                     and ii.IDBEM = bi.IDBEM
                    where ii.CODCOLIGADA = r.CODCOLIGADA
                          and ii.IDRESERVAINSTALACAO = r.IDRESERVAINSTALACAO
                    order by bi.NOME
                    for xml path(''), type).value('.', 'varchar(max)'), 1, 1, '') as RECURSOS,
             /* Informações para reservas originadas no plano de aula */
             null, null, null,
             /* Informações para reservas originadas de atividades agendadas */
             a.DESCRICAO,
             coalesce(cast(r.DESCRICAO as varchar(max)), ''),
             /* Informações para reservas originadas de atividades ofertadas */
             null
      from SRESERVAINSTALACAO r
      left join PPESSOA p on r.CODPESSOA = p.CODIGO
      join SATIVIDADEAGENDADA a on r.CODCOLIGADA = a.CODCOLIGADA
                                   and r.IDATIVIDADEAGENDADA = a.IDATIVIDADEAGENDADA
      join SALA s on r.CODCOLIGADA = s.CODCOLIGADA
                     and r.CODFILIAL = s.CODFILIAL
                     and r.CODPREDIO = s.CODPREDIO
                     and r.CODSALA = s.CODSALA
                     and r.CODBLOCO = s.CODBLOCO
      where r.CODCOLIGADA = 1
            and r.CODFILIAL in (7, 8)
            and ((@DATAINICIO <= r.DATAINICIO and r.DATAINICIO < @DATAFIM)
                  or (@DATAINICIO <= r.DATAFIM and r.DATAFIM < @DATAFIM)
                  or (r.DATAINICIO <= @DATAINICIO and @DATAINICIO < r.DATAFIM)
                  or (r.DATAINICIO <= @DATAFIM and @DATAFIM < r.DATAFIM))
            and (@CODCAMPUS is null or s.CODCAMPUS = @CODCAMPUS)
            and (@CODPREDIO is null or s.CODPREDIO = @CODPREDIO)
            and (@CODBLOCO is null or s.CODBLOCO = @CODBLOCO)
            and (@CODSALA is null or s.CODSALA = @CODSALA)
            and (@CODTIPOSALA is null or s.CODTIPOSALA = @CODTIPOSALA)
      
      union all
      
      select distinct 'O' as TIPO, a.CODCOLIGADA, cast(a.CODCOLIGADA as varchar) + ';' + cast(a.IDOFERTA as varchar) as ID,
             /* Data e hora de início e fim da reserva */
             h.DTINICIAL as INICIO, h.DTFINAL as FIM,
             /* Informações da sala */
             s.CODPREDIO, s.CODBLOCO, s.CODSALA, s.CODCAMPUS, s.CODTIPOSALA, s.PREDIO, s.BLOCO, s.SALA, s.CAMPUS, s.TIPOSALA,
             /* Responsável pela criação da reserva */
             u.NOME as RESPONSAVEL,
             /* Data em que o registro de reserva foi criado */
             a.RECCREATEDON as DATARESERVA,
             /* Recursos extras necessários */
             null,
             /* Informações para reservas originadas no plano de aula */
             null, null, null,
             /* Informações para reservas originadas de atividades agendadas */
             null, null,
             /* Informações para reservas originadas de atividades ofertadas */
             a.DESCRICAO
      from SATIVIDADE a
      left join GUSUARIO u on a.RECCREATEDBY = u.CODUSUARIO
      cross apply (select cast(left(convert(varchar, ha.DTINICIOATIVIDADE, 120), 11) + hi.HORAINICIAL as datetime) as DTINICIAL,
                          cast(left(convert(varchar, ha.DTINICIOATIVIDADE, 120), 11) + hi.HORAFINAL as datetime) as DTFINAL
                   from SHORARIOATIVIDADE ha
                   join SHORARIO hi on ha.CODCOLIGADA = hi.CODCOLIGADA
                                       and ha.CODHOR = hi.CODHOR
                   where ha.CODCOLIGADA = a.CODCOLIGADA
                         and ha.IDOFERTA = a.IDOFERTA) h
      join SALA s on a.CODCOLIGADA = s.CODCOLIGADA
                     and a.CODFILIAL = s.CODFILIAL
                     and a.CODPREDIO = s.CODPREDIO
                     and a.CODSALA = s.CODSALA
                     and a.CODBLOCO = s.CODBLOCO
      where a.CODCOLIGADA = 1
            and a.CODFILIAL in (7, 8)
            and ((@DATAINICIO <= h.DTINICIAL and h.DTINICIAL < @DATAFIM)
                  or (@DATAINICIO <= h.DTFINAL and h.DTFINAL < @DATAFIM)
                  or (h.DTINICIAL <= @DATAINICIO and @DATAINICIO < h.DTFINAL)
                  or (h.DTINICIAL <= @DATAFIM and @DATAFIM < h.DTFINAL))
            and a.DTINICIAL is not null
            and a.DTFINAL is not null
            and (@CODCAMPUS is null or s.CODCAMPUS = @CODCAMPUS)
            and (@CODPREDIO is null or s.CODPREDIO = @CODPREDIO)
            and (@CODBLOCO is null or s.CODBLOCO = @CODBLOCO)
            and (@CODSALA is null or s.CODSALA = @CODSALA)
            and (@CODTIPOSALA is null or s.CODTIPOSALA = @CODTIPOSALA)) x
order by x.CODTIPOSALA, x.CAMPUS, x.CODPREDIO, x.CODBLOCO, x.CODSALA, x.TIPO, x.ID, cast(x.INICIO as time), cast(x.FIM as time);";

            // obtém o comando SQL a partir da consulta acima
            using (DbCommand cmd = BDUtils.RetornaDbCommand(cmdSql))
            {
                // adiciona parâmetros
                BDUtils.AdicionaParametro(cmd, "XINICIO", DbType.DateTime, Utils.ValueOrDbNull(start));
                // Start and end reach the query as @DATAINICIO and @DATAFIM. Lesson rows match
                // when the lesson date D satisfies start <= D < end, so end is exclusive.
                // Reservation and offered-activity rows match when their own interval overlaps the
                // range by any of four tests. For example, a reservation that begins the day
                // before start and runs into the range matches through DATAINICIO <= start <
                // DATAFIM.
                BDUtils.AdicionaParametro(cmd, "XFIM", DbType.DateTime, Utils.ValueOrDbNull(end));
                // Each text filter is copied into a local variable and applied as "(@X is null or
                // s.COL = @X)", so a filter that reaches SQL as NULL leaves that criterion open.
                // The locals are varchar(10) for campus and room and varchar(5) for building and
                // block. SQL Server silently truncates a longer value on assignment, so such a
                // value is compared in shortened form.
                BDUtils.AdicionaParametro(cmd, "XCODCAMPUS", DbType.String, Utils.ValueOrDbNull(codcampus));
                // For lesson rows, the room comes from the first complete key among the lesson
                // plan, the class schedule and the class itself (QUALCOMPLETO 1, 2 and 3). A
                // lesson with no complete key is dropped by the cross apply. One whose room is not
                // found in SALA is dropped by the "s.CODPREDIO is not null" tests, so these
                // filters never see either case.
                BDUtils.AdicionaParametro(cmd, "XCODPREDIO", DbType.String, Utils.ValueOrDbNull(codpredio));
                // The same filters apply in all three branches of the union, and always to the
                // room's own columns from SALA, not to the columns of the booking table.
                BDUtils.AdicionaParametro(cmd, "XCODBLOCO", DbType.String, Utils.ValueOrDbNull(codbloco));
                // The room code is matched on its own, not combined with building or block, so
                // passing only codsala can match rooms with that code in several buildings or
                // blocks.
                BDUtils.AdicionaParametro(cmd, "XCODSALA", DbType.String, Utils.ValueOrDbNull(codsala));
                // The room type is sent as Int16 to match the smallint local. Rooms with no type
                // have a null CODTIPOSALA and are excluded whenever this filter is set.
                BDUtils.AdicionaParametro(cmd, "XCODTIPOSALA", DbType.Int16, Utils.ValueOrDbNull(codtiposala));

                // recupera listagem
                using (IDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    // Holds the event most recently added to the list; merges always compare
                    // against it, never against earlier entries. Rows arrive sorted by
                    // CODTIPOSALA, CAMPUS, building, block, room, TIPO, ID and then the time of
                    // day of INICIO and FIM, so rows of one room sit together. The reader was
                    // opened with CommandBehavior.CloseConnection, so disposing it also closes the
                    // connection.
                    CalendarEvent oLastCalendarEvent = null;

                    // A leitura de dados se processa em um laço de repetição
                    while (dr.Read())
                    {
                        // Instancia um novo evento com base no resultado obtido do banco de dados
                        CalendarEvent oCalendarEvent = new CalendarEvent
                        {
                            ID = BDUtils.AsString(dr, "ID"),
                            Start = BDUtils.AsDateTime(dr, "INICIO"),
                            End = BDUtils.AsDateTime(dr, "FIM"),
                            EventInformation = GeraDetalhesReservasInstalacoes(dr),
                            RoomInformation = new Sala
                            {
                                CodCampus = BDUtils.AsString(dr, "CODCAMPUS"),
                                Campus = BDUtils.AsString(dr, "CAMPUS"),
                                CodPredio = BDUtils.AsString(dr, "CODPREDIO"),
                                Predio = BDUtils.AsString(dr, "PREDIO"),
                                CodBloco = BDUtils.AsString(dr, "CODBLOCO"),
                                Bloco = BDUtils.AsString(dr, "BLOCO"),
                                CodSala = BDUtils.AsString(dr, "CODSALA"),
                                NomeSala = BDUtils.AsString(dr, "SALA")
                            }
                        };

                        // CODTIPOSALA comes from the room record, while the type name comes from a
                        // left join. A row with a code but no matching type record still gets a
                        // TipoSala, whose Nome is read from a null column; rows without a code
                        // leave TipoSala unassigned.
                        if (BDUtils.AsNullableInt16(dr, "CODTIPOSALA").HasValue)
                            oCalendarEvent.RoomInformation.TipoSala = new TipoSala
                            {
                                CodTipoSala = BDUtils.AsInt16(dr, "CODTIPOSALA"),
                                Nome = BDUtils.AsString(dr, "TIPOSALA")
                            };

                        // Um controle é usado para forçar a inclusão do evento na lista ao final
                        // da instrução if
                        bool oFinalInsert = true;

                        // The first row has nothing to compare with and is always added.
                        if (oLastCalendarEvent != null)
                        {
                            // Este bloco determina se algum evento na lista possui início em uma hora
                            // subsequente ao final do último evento inserido no calendário e se ele pode
                            // ser "engordado" com uma alteração no último horário

                            if (CalendarEvent.PodeCombinarEventos(oLastCalendarEvent, oCalendarEvent))
                            {
                                // The IDs of merged rows are chained with "-". A lesson ID is
                                // coligada;class;lesson, with the lesson number zero-padded to six
                                // digits by right('00000' + AULA, 6). So lessons 3 and 4 of class
                                // 10 give "1;10;000003-1;10;000004". The padding also makes text
                                // sorting of IDs follow numeric lesson order up to 999999.
                                oLastCalendarEvent.ID += "-" + oCalendarEvent.ID;
                                // Only End is widened. The merged event keeps its own Start, room
                                // and details, and the incoming row's details are discarded along
                                // with the new object.
                                oLastCalendarEvent.End = oCalendarEvent.End;
                                // Clearing the flag keeps the absorbed row out of the list.
                                oFinalInsert = false;
                            }
                        }

                        // Reached when there is no previous event or when the two rows could not
                        // be combined.
                        if (oFinalInsert)
                        {
                            // Adiciona o evento como um item da coleção de eventos
                            this.Add(oCalendarEvent);
                            // After a merge, this reference still points at the widened event,
                            // which is the same object held in the list. A third consecutive row
                            // can therefore extend it again; for example, 08:00-09:00, 09:00-10:00
                            // and 10:00-11:00 end as one event if PodeCombinarEventos accepts each
                            // pair.
                            oLastCalendarEvent = oCalendarEvent;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Este método de classe recupera as reservas de instalações na faixa de datas
        /// informada e as retorna como uma lista de compromissos
        /// </summary>
        /// <param name="start">Início da faixa de datas a pesquisar</param>
        /// <param name="end">Fim da faixa de datas a pesquisar</param>
        /// <param name="codcampus">Código do campus</param>
        /// <param name="codpredio">Código do prédio</param>
        /// <param name="codbloco">Código do bloco</param>
        /// <param name="codsala">Código da sala</param>
        /// <param name="codtiposala">Tipo da sala</param>
        /// <returns>Uma lista de compromissos</returns> 
        public static CalendarEventList GetReservasInstalacoes(DateTime start, DateTime end,
            string codcampus, string codpredio, string codbloco, string codsala, short? codtiposala)
        {
            // Each call creates a fresh instance, so results from earlier calls never mix in,
            // since CarregaReservasInstalacoes only appends.
            ReservasInstalacoesList oAgenda = new ReservasInstalacoesList();
            // Any exception from the range check, the database or an unknown TIPO propagates from
            // here, and no partial list is returned.
            oAgenda.CarregaReservasInstalacoes(start, end, codcampus, codpredio, codbloco, codsala, codtiposala);
            // Returned as the base CalendarEventList type.
            return oAgenda;
        }

        /// <summary>
        /// Builds the details object for the current reader row and picks the subclass from TIPO.
        /// Column names in a SQL UNION come from its first SELECT, so values from the reservation
        /// and offered-activity branches are read under the lesson branch's names. For example, a
        /// scheduled activity's description arrives as ATIVIDADEAGENDADA. Text values use ToString,
        /// which turns a DBNull into an empty string.
        /// </summary>
        private static DetalhesDaAtividade GeraDetalhesReservasInstalacoes(IDataReader dr)
        {
            // TIPO is set by the query: 'P' for lessons, 'O' for offered activities, and 'T' or
            // 'A' for reservations, depending on whether IDATIVIDADEAGENDADA equals 15.
            string tipo = dr["TIPO"].ToString();
            switch (tipo)
            {
                case "P":
                    // RECURSOS is always NULL in the lesson branch, so RecursosAdicionais is null
                    // here. QTDEALUNOS counts enrollments whose status has DIINCALUNODISC = 'S'.
                    // Both halves of that count use HAVING count(*) > 0, so a class with no such
                    // enrollments yields NULL, which becomes 0. Professor is empty when the course
                    // type is neither 1 nor 2, because the CASE then returns NULL.
                    return new AtividadeDoPlanoDeAula
                    {
                        Turma = dr["CODTURMA"].ToString(),
                        Disciplina = dr["DISCIPLINA"].ToString(),
                        Professor = dr["RESPONSAVEL"].ToString(),
                        RecursosAdicionais = dr["RECURSOS"] is DBNull ? null :
              dr["RECURSOS"].ToString().Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries),
                        QtdeAlunos = dr["QTDEALUNOS"] is DBNull ? 0 : Convert.ToInt32(dr["QTDEALUNOS"])
                    };

                case "A":
                    // RECURSOS holds the reservation's resource names, sorted and joined with
                    // commas through FOR XML PATH, with the leading comma removed by STUFF. For
                    // example, "A,B" becomes { "A", "B" }. With no resources the value is NULL and
                    // the array stays null. Complemento comes from a COALESCE to '', so it is
                    // never null.
                    return new AtividadeAgendada
                    {
                        NomeAtividade = dr["ATIVIDADEAGENDADA"].ToString(),
                        Responsavel = dr["RESPONSAVEL"].ToString(),
                        DataReserva = BDUtils.AsNullableDateTime(dr, "DATARESERVA"),
                        RecursosAdicionais = dr["RECURSOS"] is DBNull ? null :
              dr["RECURSOS"].ToString().Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries),
                        Complemento = dr["DESCRICAOATIVIDADEAGENDADA"].ToString()
                    };

                case "T":
                    // Same fields and sources as the 'A' case; only the result type differs, which
                    // lets callers tell these reservations apart.
                    return new AtividadeTFCAgendada
                    {
                        NomeAtividade = dr["ATIVIDADEAGENDADA"].ToString(),
                        Responsavel = dr["RESPONSAVEL"].ToString(),
                        DataReserva = BDUtils.AsNullableDateTime(dr, "DATARESERVA"),
                        RecursosAdicionais = dr["RECURSOS"] is DBNull ? null :
                        dr["RECURSOS"].ToString().Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries),
                        Complemento = dr["DESCRICAOATIVIDADEAGENDADA"].ToString()
                    };

                case "O":
                    // Offered activities carry no resources or complement. Responsavel is the name
                    // of the user who created the activity, found through a left join, so it is
                    // empty when that user is not found. Each schedule row of the activity yields
                    // its own row with the same ID. Its Start and End are the activity's start
                    // date plus that schedule's start and end hour, and consecutive rows become
                    // candidates for merging.
                    return new AtividadeOfertada
                    {
                        NomeAtividade = dr["ATIVIDADEOFERTADA"].ToString(),
                        Responsavel = dr["RESPONSAVEL"].ToString(),
                        DataReserva = BDUtils.AsNullableDateTime(dr, "DATARESERVA")
                    };

                // Only reached if the query emits a TIPO outside these four. The exception leaves
                // the read loop, and disposing the reader closes the connection.
                default:
                    throw new Exception(String.Format("Tipo de registro desconhecido retornado do banco: {0}",
                      tipo));
            }
        }
    }
}
