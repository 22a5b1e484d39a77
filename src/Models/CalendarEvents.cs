/*
 * Defines the calendar event shape that web services return, serialized as a data contract with
 * fixed member names and order. ResourceId, Title and ClassName are computed from
 * ResourceInformation, RoomInformation and EventInformation rather than stored, so a caller sets
 * them by setting those objects. PodeCombinarEventos tests whether two events are back-to-back and
 * otherwise identical, so that they can be combined.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Web;

namespace CalendarioReservas.Models
{
    // Identifica um tipo que pode ser usado como valor de retorno em métodos de web service
    [DataContract]
    [KnownType(typeof(AtividadeDoPlanoDeAula))]
    [KnownType(typeof(AtividadeAgendada))]
    [KnownType(typeof(AtividadeTFCAgendada))]
    [KnownType(typeof(AtividadeOfertada))]
    [KnownType(typeof(DetalhesRecurso))]
    [KnownType(typeof(AtividadeLivre))]
    public class CalendarEvent
    {
        [DataMember(Name = "id", EmitDefaultValue = false, Order = 1)]
        public string ID { get; set; }

        [DataMember(Name = "roomInformation", EmitDefaultValue = false, Order = 2)]
        public Sala RoomInformation { get; set; }

        [DataMember(Name = "resourceInformation", EmitDefaultValue = false, Order = 3)]
        public Recurso ResourceInformation { get; set; }

        /// <summary>
        /// A resource takes precedence over a room: when both are set, the resource's IdBem is
        /// used, and when neither is set, an empty string is written. The empty setter lets the
        /// serializer treat the property as a data member while discarding incoming values.
        /// </summary>
        [DataMember(Name = "resourceId", Order = 4)]
        public string ResourceId
        {
            get
            {
                if (ResourceInformation != null)
                    return ResourceInformation.IdBem.ToString();
                else if (RoomInformation != null)
                    return RoomInformation.Id;
                else
                    return String.Empty;
            }
            set { }
        }

        [DataMember(Name = "title", Order = 5)]
        public string Title
        {
            get
            {
                return EventInformation != null ? EventInformation.Descricao : String.Empty;
            }
            set { }
        }

        [DataMember(Name = "className", EmitDefaultValue = false, Order = 6)]
        public string ClassName
        {
            get
            {
                return EventInformation != null ? EventInformation.ClassName : String.Empty;
            }
            // Any assignment throws NotSupportedException, so deserializing a payload that
            // contains className fails instead of being ignored the way resourceId and title are.
            set { throw new NotSupportedException("Não é possível definir o valor da propriedade CssClass (ela é definida automaticamente com base nas informações prestadas no campo \"EventInformation\")"); }
        }

        [DataMember(Name = "start", Order = 7)]
        public DateTime Start { get; set; }

        /// <summary>
        /// With EmitDefaultValue false, an End, DescriptionStart or DescriptionEnd left at
        /// DateTime.MinValue is left out of the output, while Start is always written.
        /// </summary>
        [DataMember(Name = "end", EmitDefaultValue = false, Order = 8)]
        public DateTime End { get; set; }

        [DataMember(Name = "descriptionStart", EmitDefaultValue = false, Order = 9)]
        public DateTime DescriptionStart { get; set; }

        [DataMember(Name = "descriptionEnd", EmitDefaultValue = false, Order = 10)]
        public DateTime DescriptionEnd { get; set; }

        [DataMember(Name = "url", EmitDefaultValue = false, Order = 11)]
        public string Url { get; set; }

        [DataMember(Name = "eventInformation", EmitDefaultValue = false, Order = 12)]
        public DetalhesDaAtividade EventInformation { get; set; }

        /// <summary>
        /// Requires exact adjacency: an event ending at 09:00 combines with one starting at 09:00
        /// but not with one starting at 09:05. Title, CSS class, URL and the three detail objects
        /// must also match. A null argument throws when its Title is read.
        /// </summary>
        public static bool PodeCombinarEventos(CalendarEvent EventoAnterior, CalendarEvent NovoEvento)
        {
            return
                EventoAnterior.Title == NovoEvento.Title &&
                EventoAnterior.ClassName == NovoEvento.ClassName &&
                EventoAnterior.End == NovoEvento.Start &&
                EventoAnterior.Url == NovoEvento.Url &&
                EventoAnterior.RoomInformation.NullAwareEquals(NovoEvento.RoomInformation) &&
                EventoAnterior.ResourceInformation.NullAwareEquals(NovoEvento.ResourceInformation) &&
                EventoAnterior.EventInformation.NullAwareEquals(NovoEvento.EventInformation);
        }
    }

    /// <summary>
    /// Adds no members and behaves exactly as List&lt;CalendarEvent&gt;.
    /// </summary>
    public class CalendarEventList : List<CalendarEvent>
    {
    }
}
