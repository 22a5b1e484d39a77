/*
 * A resource type, serialized under the data-contract names codTipoRecurso and nome. Two instances
 * are equal when both code and name match, and GetHashCode hashes the same two fields to stay
 * consistent with that.
 */
using System.Runtime.Serialization;

namespace CalendarioReservas.Models
{
    [DataContract()]
    public class TipoRecurso
    {
        [DataMember(Name = "codTipoRecurso", Order = 1)]
        public string CodTipoRecurso { get; set; }
        [DataMember(Name = "nome", Order = 2)]
        public string Nome { get; set; }

        public override bool Equals(object obj)
        {
            // Because GetType is compared, an instance of a derived class never equals a plain
            // TipoRecurso.
            if (obj == null || GetType() != obj.GetType())
                return false;

            TipoRecurso x = (TipoRecurso)obj;

            return CodTipoRecurso == x.CodTipoRecurso && Nome == x.Nome;
        }

        public override int GetHashCode()
        {
            // Built from code and name, as Equals compares them; a null one counts as 0.
            return (CodTipoRecurso?.GetHashCode() ?? 0) ^ (Nome?.GetHashCode() ?? 0);
        }
    }
}
