/*
 * Loads the distinct room types used by at least one SSALA row under the fixed CODCOLIGADA and
 * CODFILIAL filter, sorted by name, and returns them as TipoSala objects. Unlike the resource
 * types, reservability is not checked here.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace CalendarioReservas.Models
{
    public class TiposSalaList : List<TipoSala>
    {
        public static TiposSalaList GetTiposSala()
        {
            TiposSalaList tiposlist = new TiposSalaList();

            string query = @"
select distinct t.CODTIPOSALA, t.NOME as TIPOSALA
from SSALA s
join STIPOSALA t on (s.CODCOLIGADA = t.CODCOLIGADA
                     and s.CODTIPOSALA = t.CODTIPOSALA)
where s.CODCOLIGADA = 1
      and s.CODFILIAL in (7, 8)
order by NOME;";

            using (DbCommand cmd = BDUtils.RetornaDbCommand(query))
            {
                using (IDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (reader.Read())
                    {
                        TipoSala tiposala = new TipoSala();
                        // The inner join to STIPOSALA means CODTIPOSALA is never null here, so the
                        // non-nullable read is used and stored into the nullable CodTipoSala.
                        tiposala.CodTipoSala = BDUtils.AsInt16(reader, "CODTIPOSALA");
                        tiposala.Nome = BDUtils.AsString(reader, "TIPOSALA");

                        tiposlist.Add(tiposala);
                    }
                }
            }

            return tiposlist;
        }
    }
}
