/*
 * Loads the bookable resources from the database into a list of Recurso, optionally narrowed by
 * resource type code and by grouped resource id. The query merges resources that share name and
 * type across filial codes 7 and 8 into one row, so callers get one entry per name and type,
 * ordered by type name and then resource name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace CalendarioReservas.Models
{
    public class RecursosList : List<Recurso>
    {
        public static RecursosList GetRecursos(string codtiporecurso, string codrecurso)
        {
            var lista = new RecursosList();
            // For each resource, IDS_BEM joins with ';' every reservable resource of the same name
            // and type, each prefixed with its filial and sorted, e.g. "7-12;8-40"; select
            // distinct then collapses the same-named rows. A null parameter disables its filter,
            // and @CODRECURSO must equal the whole grouped string.
            var sql = @"
declare @CODTIPORECURSO varchar(10) = @XCODTIPORECURSO;
declare @CODRECURSO varchar(100) = @XCODRECURSO;

with IDS_BEM as (
  select b.CODCOLIGADA, b.IDBEM,
         string_agg(f.IDBEM, ';') within group (order by f.IDBEM) as IDBEM_AGRUPADO,
         string_agg(f.CODBEM, ';') within group (order by f.IDBEM) as CODBEM_AGRUPADO
  from SBEM b
  join SBEM bi on (b.NOME = bi.NOME
                   and b.CODTIPORECURSO = bi.CODTIPORECURSO)
  cross apply (select concat(bi.CODFILIAL, '-', bi.IDBEM) as IDBEM,
                      cast(bi.CODFILIAL as varchar) + '-' + bi.CODBEM as CODBEM) f
  where b.CODCOLIGADA = 1
        and bi.CODFILIAL in (7, 8)
        and bi.PERMITERESERVA = 'S'
  group by b.CODCOLIGADA, b.IDBEM
)

select distinct
       bi.IDBEM_AGRUPADO as IDBEM,
       bi.CODBEM_AGRUPADO as CODBEM,
       b.NOME, b.CODTIPORECURSO, t.NOME as TIPORECURSO
from SBEM b
left join STIPORECURSO t on b.CODCOLIGADA = t.CODCOLIGADA
                            and b.CODTIPORECURSO = t.CODTIPORECURSO
join IDS_BEM bi on (b.CODCOLIGADA = bi.CODCOLIGADA
                    and b.IDBEM = bi.IDBEM)
where b.CODCOLIGADA = 1
      and b.CODFILIAL in (7, 8)
      and coalesce(b.PERMITERESERVA, 'S') = 'S'
      and (@CODRECURSO is null or bi.IDBEM_AGRUPADO = @CODRECURSO)
      and (@CODTIPORECURSO is null or b.CODTIPORECURSO = @CODTIPORECURSO)
order by t.NOME, b.NOME;";
            using (DbCommand comm = BDUtils.RetornaDbCommand(sql))
            {
                BDUtils.AdicionaParametro(comm, "XCODTIPORECURSO", DbType.String, Utils.ValueOrDbNull(codtiporecurso));
                BDUtils.AdicionaParametro(comm, "XCODRECURSO", DbType.String, Utils.ValueOrDbNull(codrecurso));
                // CloseConnection closes the command's connection when the reader is disposed.
                using (IDataReader reader = comm.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (reader.Read())
                    {
                        var item = new Recurso
                        {
                            IdBem = BDUtils.AsString(reader, "IDBEM"),
                            CodBem = BDUtils.AsString(reader, "CODBEM"),
                            Nome = BDUtils.AsString(reader, "NOME")
                        };
                        // Rows without a type code keep TipoRecurso null, which Recurso.Equals and
                        // GetHashCode accept.
                        if (BDUtils.AsString(reader, "CODTIPORECURSO") != null)
                            item.TipoRecurso = new TipoRecurso
                            {
                                CodTipoRecurso = BDUtils.AsString(reader, "CODTIPORECURSO"),
                                Nome = BDUtils.AsString(reader, "TIPORECURSO")
                            };
                        lista.Add(item);
                    }
                }
            }
            return lista;
        }
    }
}
