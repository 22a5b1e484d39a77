/*
 * Loads the distinct resource types that have at least one SBEM row allowing reservation
 * (PERMITERESERVA null or 'S') under the fixed CODCOLIGADA and CODFILIAL filter. The types are
 * sorted by name and returned as TipoRecurso objects in that order.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace CalendarioReservas.Models
{
    public class TiposRecursoList : List<TipoRecurso>
    {
        public static TiposRecursoList GetTiposRecurso()
        {
            TiposRecursoList tiposrecursolist = new TiposRecursoList();

            string query = @"
select distinct t.CODTIPORECURSO, t.NOME as TIPORECURSO
from SBEM b
join STIPORECURSO t on b.CODCOLIGADA = t.CODCOLIGADA
                       and b.CODTIPORECURSO = t.CODTIPORECURSO
where b.CODCOLIGADA = 1
      and b.CODFILIAL in (7, 8)
      and coalesce(b.PERMITERESERVA, 'S') = 'S'
order by t.NOME;";

            using (DbCommand cmd = BDUtils.RetornaDbCommand(query))
            {
                // CloseConnection closes the connection when the reader is disposed. With no
                // matching row, the list comes back empty.
                using (IDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (reader.Read())
                    {
                        TipoRecurso tiporecurso = new TipoRecurso();
                        tiporecurso.CodTipoRecurso = BDUtils.AsString(reader, "CODTIPORECURSO");
                        tiporecurso.Nome = BDUtils.AsString(reader, "TIPORECURSO");

                        tiposrecursolist.Add(tiporecurso);
                    }
                }
            }

            return tiposrecursolist;
        }
    }
}
