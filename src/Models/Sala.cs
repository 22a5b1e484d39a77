/*
 * Describes a room with its campus, building, block and type as serialized to JSON, with an Id
 * composed from the four codes and value equality over every field.
 */
using System;
using System.Runtime.Serialization;

namespace CalendarioReservas.Models
{
    [DataContract()]
    public class Sala 
    {
        [DataMember(Name = "id", Order = 1)]
        public string Id
        {
            // Example: codes "1", "2", "3" and "4" give "1-2-3-4", and a null code leaves an empty
            // slot, e.g. "1--3-4". The empty setter discards incoming values, so the Id always
            // follows the codes.
            get { return string.Format("{0}-{1}-{2}-{3}", this.CodCampus, this.CodPredio, this.CodBloco, this.CodSala); }
            set { }
        }

        [DataMember(Name = "codCampus", Order = 2)]
        public string CodCampus { get; set; }

        [DataMember(Name = "campus", Order = 3)]
        public string Campus { get; set; }

        [DataMember(Name = "codPredio", Order = 4)]
        public string CodPredio { get; set; }

        [DataMember(Name = "predio", Order = 5)]
        public string Predio { get; set; }

        [DataMember(Name = "codBloco", Order = 6)]
        public string CodBloco { get; set; }

        [DataMember(Name = "bloco", Order = 7)]
        public string Bloco { get; set; }

        [DataMember(Name = "codSala", Order = 8)]
        public string CodSala { get; set; }

        [DataMember(Name = "sala", Order = 9)]
        public string NomeSala { get; set; }

        [DataMember(Name = "tipoSala", Order = 10)]
        public TipoSala TipoSala { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
                return false;

            var obj2 = (Sala)obj;

            // Names are compared as well as codes, so the same room with a differently spelled
            // name is not equal. TipoSala matches when both are null, or both are set and
            // TipoSala.Equals agrees; one null and one set is unequal.
            return this.CodCampus == obj2.CodCampus
                && this.Campus == obj2.Campus
                && this.CodPredio == obj2.CodPredio
                && this.Predio == obj2.Predio
                && this.CodBloco == obj2.CodBloco
                && this.Bloco == obj2.Bloco
                && this.CodSala == obj2.CodSala
                && this.NomeSala == obj2.NomeSala
                && ((this.TipoSala == null && obj2.TipoSala == null)
                    || ((this.TipoSala != null && obj2.TipoSala != null)
                        && this.TipoSala.Equals(obj2.TipoSala)));
        }

        public override int GetHashCode()
        {
            // Built from the fields that Equals compares; a null field, TipoSala included,
            // counts as 0.
            return (this.CodCampus?.GetHashCode() ?? 0)
                ^ (this.Campus?.GetHashCode() ?? 0)
                ^ (this.CodPredio?.GetHashCode() ?? 0)
                ^ (this.Predio?.GetHashCode() ?? 0)
                ^ (this.CodBloco?.GetHashCode() ?? 0)
                ^ (this.Bloco?.GetHashCode() ?? 0)
                ^ (this.CodSala?.GetHashCode() ?? 0)
                ^ (this.NomeSala?.GetHashCode() ?? 0)
                ^ (this.TipoSala?.GetHashCode() ?? 0);
        }
    }
}
