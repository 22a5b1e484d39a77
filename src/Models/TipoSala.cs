using System.Runtime.Serialization;

namespace CalendarioReservas.Models
{
    /// <summary>
    /// Room type as sent to the front end; the JSON keys are camelCase and ordered.
    /// </summary>
    [DataContract()]
    public class TipoSala
    {
        [DataMember(Name = "codTipoSala", Order = 1)]
        public short? CodTipoSala { get; set; }
        [DataMember(Name = "nome", Order = 2)]
        public string Nome { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
                return false;

            TipoSala x = (TipoSala)obj;

            return CodTipoSala == x.CodTipoSala && Nome == x.Nome;
        }

        /// <summary>
        /// Built from code and name, as Equals compares them; a null name counts as 0.
        /// </summary>
        public override int GetHashCode()
        {
            return CodTipoSala.GetHashCode() ^ (Nome?.GetHashCode() ?? 0);
        }
    }
}
