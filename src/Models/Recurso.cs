/*
 * Describes a bookable resource as the calendar serializes it, with Id mirroring IdBem and value
 * equality over the identifying fields and the optional resource type.
 */
using System;
using System.Data.Common;
using System.Runtime.Serialization;

namespace CalendarioReservas.Models
{
    [DataContract()]
    public class Recurso 
    {
        [DataMember(Name = "id", Order = 1)]
        public string Id
        {
            // Id is only a JSON copy of IdBem; the empty setter drops any incoming value, so IdBem
            // stays the sole source.
            get { return this.IdBem.ToString(); }
            set { }
        }

        [DataMember(Name = "idBem", Order=2)]
        public string IdBem { get; set; }

        [DataMember(Name = "codBem", Order = 3)]
        public string CodBem { get; set; }

        [DataMember(Name = "nome", Order = 4)]
        public string Nome { get; set; }

        [DataMember(Name = "tipoRecurso", Order = 5)]
        public TipoRecurso TipoRecurso { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
                return false;

            var obj2 = (Recurso)obj;

            // TipoRecurso counts as equal when both are null, or when this side is set and its
            // Equals accepts the other side's value.
            return this.IdBem == obj2.IdBem
                && this.CodBem == obj2.CodBem
                && this.Nome == obj2.Nome
                && ((this.TipoRecurso == null && obj2.TipoRecurso == null)
                    || (this.TipoRecurso != null && this.TipoRecurso.Equals(obj2.TipoRecurso)));
        }

        public override int GetHashCode()
        {
            // Built from the fields that Equals compares; a null field, TipoRecurso included,
            // counts as 0.
            return (this.IdBem?.GetHashCode() ?? 0)
                ^ (this.CodBem?.GetHashCode() ?? 0)
                ^ (this.Nome?.GetHashCode() ?? 0)
                ^ (this.TipoRecurso?.GetHashCode() ?? 0);
        }
    }
}
