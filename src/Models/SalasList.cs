/*
 * Builds the list of rooms offered for booking, and is called by SalasController.ListaSalas. A
 * single SQL query combines two sources: rooms used by class plans, installation reservations or
 * scheduled activities inside a date window, and every room whose PERMITERESERVA is null or 'S'.
 * GetSalas binds the window and the optional location and type filters as parameters. It then maps
 * each result row to a Sala and returns the list in the query's sort order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace CalendarioReservas.Models
{
    /// <summary>
    /// A List&lt;Sala&gt; whose only addition is the static GetSalas loader.
    /// </summary>
    public class SalasList : List<Sala>
    {
        public static SalasList GetSalas(DateTime? start, DateTime? end, string codcampus, string codpredio, string codbloco, string codsala, short? codtiposala)
        {
            SalasList salaslist = new SalasList();

            // The union has four branches: class-plan rooms, installation-reservation rooms,
            // scheduled-activity rooms, and every reservable room, which has no date test.
            // Activity times are rebuilt by taking the first 11 characters of DTINICIOATIVIDADE in
            // style 120, which is 'yyyy-mm-dd ' with its trailing space, and appending HORAINICIAL
            // or HORAFINAL. Parameters are copied into local variables whose varchar sizes cut
            // longer codes to that length. Every branch applies the same fixed CODCOLIGADA and
            // CODFILIAL limits.
            string query = @"
declare @DATAINICIO datetime = @XINICIO;
declare @DATAFIM datetime = @XFIM;
declare @CODCAMPUS varchar(10) = @XCODCAMPUS;
declare @CODPREDIO varchar(5) = @XCODPREDIO;
declare @CODBLOCO varchar(5) = @XCODBLOCO;
declare @CODSALA varchar(10) = @XCODSALA;
declare @CODTIPOSALA smallint = @XCODTIPOSALA;

select distinct
       c.CODCAMPUS, ht.CODPREDIO, ht.CODBLOCO, ht.CODSALA, s.CODTIPOSALA,
       c.DESCRICAO as CAMPUS, r.NOME as PREDIO, b.DESCRICAO as BLOCO, s.DESCRICAO as SALA, ts.NOME as TIPOSALA
from SPLANOAULA p
join SHORARIOTURMA ht on p.CODCOLIGADA = ht.CODCOLIGADA
                         and p.IDHORARIOTURMA = ht.IDHORARIOTURMA
join SHORARIO h on ht.CODCOLIGADA = h.CODCOLIGADA
                   and ht.CODHOR = h.CODHOR
join SSALA s on ht.CODCOLIGADA = s.CODCOLIGADA
                and ht.CODFILIAL = s.CODFILIAL
                and ht.CODPREDIO = s.CODPREDIO
                and ht.CODSALA = s.CODSALA
                and ht.CODBLOCO = s.CODBLOCO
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
join STURMADISC t on p.CODCOLIGADA = t.CODCOLIGADA
                     and p.IDTURMADISC = t.IDTURMADISC
left join STURMADISCGERENCIADA tg on t.CODCOLIGADA = tg.CODCOLIGADA
                                     and t.IDTURMADISC = tg.IDTURMADISCGERENCIADA
join SDISCIPLINA d on t.CODCOLIGADA = d.CODCOLIGADA
                      and t.CODDISC = d.CODDISC
left join (select x.CODCOLIGADA, x.IDTURMADISC, pp.NOME as PROFESSOR
           from(select row_number() over (partition by CODCOLIGADA, IDTURMADISC 
                                          order by CODCOLIGADA,
                                                   IDTURMADISC,
                                                   case when TIPOPROF = 'T' then 0 else 1 end,
                                                   case when AULASSEMANAISPROF > 0 then 0 else 1 end) as ID,
                       CODCOLIGADA, IDTURMADISC, CODPROF
                from SPROFESSORTURMA) x
           join SPROFESSOR pr on x.CODCOLIGADA = pr.CODCOLIGADA
                                 and x.CODPROF = pr.CODPROF
           join PPESSOA pp on pr.CODPESSOA = pp.CODIGO
           where x.ID = 1) o on t.CODCOLIGADA = o.CODCOLIGADA
                                and t.IDTURMADISC = o.IDTURMADISC
left join STURMADISCCOMPL o2 on t.CODCOLIGADA = o2.CODCOLIGADA
                                and t.IDTURMADISC = o2.IDTURMADISC
where t.CODCOLIGADA = 1
      and t.CODFILIAL in (7, 8)
      and @DATAINICIO <= p.DATA and p.DATA < @DATAFIM
      and tg.IDTURMADISCGERENCIADA is null /*Não considera as turmas gerenciadas (pois elas tem o mesmo horário que as turmas gerenciais*/
      and (@CODCAMPUS is null or c.CODCAMPUS = @CODCAMPUS)
      and (@CODPREDIO is null or ht.CODPREDIO = @CODPREDIO)
      and (@CODBLOCO is null or ht.CODBLOCO = @CODBLOCO)
      and (@CODSALA is null or ht.CODSALA = @CODSALA)
      and (@CODTIPOSALA is null or s.CODTIPOSALA = @CODTIPOSALA)

union

select distinct
       c.CODCAMPUS, s.CODPREDIO, s.CODBLOCO, s.CODSALA, s.CODTIPOSALA,
       c.DESCRICAO, e.NOME, b.DESCRICAO, s.DESCRICAO, ts.NOME as TIPOSALA
from SRESERVAINSTALACAO r
left join PPESSOA p on r.CODPESSOA = p.CODIGO
join SATIVIDADEAGENDADA a on r.CODCOLIGADA = a.CODCOLIGADA
                             and r.IDATIVIDADEAGENDADA = a.IDATIVIDADEAGENDADA
join SSALA s on r.CODCOLIGADA = s.CODCOLIGADA
                and r.CODFILIAL = s.CODFILIAL
                and r.CODPREDIO = s.CODPREDIO
                and r.CODSALA = s.CODSALA
                and r.CODBLOCO = s.CODBLOCO
left join STIPOSALA ts on s.CODCOLIGADA = ts.CODCOLIGADA
                          and s.CODTIPOSALA = ts.CODTIPOSALA
join SBLOCO b on s.CODCOLIGADA = b.CODCOLIGADA
                 and s.CODFILIAL = b.CODFILIAL
                 and s.CODPREDIO = b.CODPREDIO
                 and s.CODBLOCO = b.CODBLOCO
join SPREDIO e on b.CODCOLIGADA = e.CODCOLIGADA
                  and b.CODFILIAL = e.CODFILIAL
                  and b.CODPREDIO = e.CODPREDIO
left join SCAMPUS c on e.CODCAMPUS = c.CODCAMPUS
where r.CODCOLIGADA = 1
      and r.CODFILIAL in (7, 8)
      and ((@DATAINICIO <= r.DATAINICIO and r.DATAINICIO < @DATAFIM)
            or (@DATAINICIO <= r.DATAFIM and r.DATAFIM < @DATAFIM)
            or (r.DATAINICIO <= @DATAINICIO and @DATAINICIO < r.DATAFIM)
            or (r.DATAINICIO <= @DATAFIM and @DATAFIM < r.DATAFIM))
      and (@CODCAMPUS is null or c.CODCAMPUS = @CODCAMPUS)
      and (@CODPREDIO is null or s.CODPREDIO = @CODPREDIO)
      and (@CODBLOCO is null or s.CODBLOCO = @CODBLOCO)
      and (@CODSALA is null or s.CODSALA = @CODSALA)
      and (@CODTIPOSALA is null or s.CODTIPOSALA = @CODTIPOSALA)

union

select distinct 
       c.CODCAMPUS, s.CODPREDIO, s.CODBLOCO, s.CODSALA, s.CODTIPOSALA,
       c.DESCRICAO, r.NOME, b.DESCRICAO, s.DESCRICAO, ts.NOME as TIPOSALA
from SATIVIDADE a
left join GUSUARIO u on a.RECCREATEDBY = u.CODUSUARIO
join SSALA s on a.CODCOLIGADA = s.CODCOLIGADA
                and a.CODFILIAL = s.CODFILIAL
                and a.CODPREDIO = s.CODPREDIO
                and a.CODSALA = s.CODSALA
                and a.CODBLOCO = s.CODBLOCO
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
cross apply (select cast(left(convert(varchar, ha.DTINICIOATIVIDADE, 120), 11) + hi.HORAINICIAL as datetime) as DTINICIAL,
                    cast(left(convert(varchar, ha.DTINICIOATIVIDADE, 120), 11) + hi.HORAFINAL as datetime) as DTFINAL
             from SHORARIOATIVIDADE ha
             join SHORARIO hi on ha.CODCOLIGADA = hi.CODCOLIGADA
                                 and ha.CODHOR = hi.CODHOR
             where ha.CODCOLIGADA = a.CODCOLIGADA
                   and ha.IDOFERTA = a.IDOFERTA) h
where a.CODCOLIGADA = 1
      and a.CODFILIAL in (7, 8)
      and ((@DATAINICIO <= h.DTINICIAL and h.DTINICIAL < @DATAFIM)
            or (@DATAINICIO <= h.DTFINAL and h.DTFINAL < @DATAFIM)
            or (h.DTINICIAL <= @DATAINICIO and @DATAINICIO < h.DTFINAL)
            or (h.DTINICIAL <= @DATAFIM and @DATAFIM < h.DTFINAL))
      and a.DTINICIAL is not null
      and a.DTFINAL is not null
      and (@CODCAMPUS is null or c.CODCAMPUS = @CODCAMPUS)
      and (@CODPREDIO is null or s.CODPREDIO = @CODPREDIO)
      and (@CODBLOCO is null or s.CODBLOCO = @CODBLOCO)
      and (@CODSALA is null or s.CODSALA = @CODSALA)
      and (@CODTIPOSALA is null or s.CODTIPOSALA = @CODTIPOSALA)

union

select distinct
       c.CODCAMPUS, s.CODPREDIO, s.CODBLOCO, s.CODSALA, t.CODTIPOSALA,
       c.DESCRICAO as CAMPUS, p.NOME as PREDIO, b.DESCRICAO As BLOCO, s.DESCRICAO as SALA, t.NOME as TIPOSALA
from SSALA s
join SBLOCO b on s.CODCOLIGADA = b.CODCOLIGADA
                 and s.CODFILIAL = b.CODFILIAL
                 and s.CODPREDIO = b.CODPREDIO
                 and s.CODBLOCO = b.CODBLOCO
join SPREDIO p on b.CODCOLIGADA = p.CODCOLIGADA
                  and b.CODFILIAL = p.CODFILIAL
                  and b.CODPREDIO = p.CODPREDIO
left join SCAMPUS c on p.CODCAMPUS = c.CODCAMPUS
left join STIPOSALA t on s.CODCOLIGADA = t.CODCOLIGADA
                         and s.CODTIPOSALA = t.CODTIPOSALA
where s.CODCOLIGADA = 1
      and s.CODFILIAL in (7, 8)
      and coalesce(s.PERMITERESERVA, 'S') = 'S'
      and (@CODCAMPUS is null or c.CODCAMPUS = @CODCAMPUS)
      and (@CODPREDIO is null or s.CODPREDIO = @CODPREDIO)
      and (@CODBLOCO is null or s.CODBLOCO = @CODBLOCO)
      and (@CODSALA is null or s.CODSALA = @CODSALA)
      and (@CODTIPOSALA is null or t.CODTIPOSALA = @CODTIPOSALA)
order by CAMPUS, PREDIO, BLOCO, SALA, TIPOSALA;";

            using (DbCommand cmd = BDUtils.RetornaDbCommand(query))
            {
                // Class plans count only when start <= DATA < end. Reservations and activities
                // count when their interval overlaps the window under four OR'd tests, which also
                // accept intervals that only touch it. With a window of 08:00 to 09:00, a
                // reservation from 09:00 to 11:00 matches through 'DATAINICIO <= end and end <
                // DATAFIM'. One from 07:00 to 08:00 matches through 'start <= DATAFIM and DATAFIM
                // < end'.
                BDUtils.AdicionaParametro(cmd, "XINICIO", System.Data.DbType.DateTime, Utils.ValueOrDbNull(start));
                BDUtils.AdicionaParametro(cmd, "XFIM", System.Data.DbType.DateTime, Utils.ValueOrDbNull(end));
                // An empty string is bound as DBNull just like null, so an empty codcampus selects
                // all campuses. A given campus code also drops rooms whose building has no SCAMPUS
                // row, because c.CODCAMPUS is then null.
                BDUtils.AdicionaParametro(cmd, "XCODCAMPUS", System.Data.DbType.String, Utils.ValueOrDbNull(codcampus));
                BDUtils.AdicionaParametro(cmd, "XCODPREDIO", System.Data.DbType.String, Utils.ValueOrDbNull(codpredio));
                BDUtils.AdicionaParametro(cmd, "XCODBLOCO", System.Data.DbType.String, Utils.ValueOrDbNull(codbloco));
                BDUtils.AdicionaParametro(cmd, "XCODSALA", System.Data.DbType.String, Utils.ValueOrDbNull(codsala));
                // The type filter compares s.CODTIPOSALA in the three usage branches but
                // t.CODTIPOSALA from the left-joined STIPOSALA in the reservable-room branch.
                BDUtils.AdicionaParametro(cmd, "XCODTIPOSALA", System.Data.DbType.Int16, Utils.ValueOrDbNull(codtiposala));

                // CloseConnection ties the connection to the reader, so leaving this using block
                // closes it. UNION takes its column names from the first select, so CAMPUS,
                // PREDIO, BLOCO, SALA and TIPOSALA exist for every row even where later branches
                // leave them unaliased. Rows arrive sorted by those names, and the list keeps that
                // order.
                using (IDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (reader.Read())
                    {
                        Sala sala = new Sala();
                        // Campus code and name can be null because SCAMPUS is left-joined;
                        // BDUtils.AsString decides what a null column becomes.
                        sala.CodCampus = BDUtils.AsString(reader, "CODCAMPUS");
                        sala.Campus = BDUtils.AsString(reader, "CAMPUS");
                        sala.CodPredio = BDUtils.AsString(reader, "CODPREDIO");
                        sala.Predio = BDUtils.AsString(reader, "PREDIO");
                        sala.CodBloco = BDUtils.AsString(reader, "CODBLOCO");
                        sala.Bloco = BDUtils.AsString(reader, "BLOCO");
                        sala.CodSala = BDUtils.AsString(reader, "CODSALA");
                        sala.NomeSala = BDUtils.AsString(reader, "SALA");
                        // A TipoSala is built only when the row has a type code; rooms without one
                        // keep Sala's default TipoSala. The type name can still be null, because
                        // STIPOSALA is left-joined in every branch.
                        if (BDUtils.AsNullableInt16(reader, "CODTIPOSALA").HasValue)
                            sala.TipoSala = new TipoSala() {
                                CodTipoSala = BDUtils.AsNullableInt16(reader, "CODTIPOSALA"),
                                Nome = BDUtils.AsString(reader, "TIPOSALA") };
                        salaslist.Add(sala);
                    }
                }
            }

            // When no row matches, this is an empty list, not null.
            return salaslist;
        }
    }
}
