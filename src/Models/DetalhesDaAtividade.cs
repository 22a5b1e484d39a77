/*
 * Defines the activity details attached to calendar events: an abstract base plus one subclass per
 * activity kind, each of which fixes a kind code in its constructor through _tipo. The base
 * derives the CSS class name and the event title from that code and the activity name, and the
 * DataContract attributes choose which members reach the JSON. Equality works in layers: the base
 * checks the runtime type and the shared members, and each subclass calls it first before
 * comparing its own fields. Hash codes follow the same layering.
 */
using System;
using System.Runtime.Serialization;

namespace CalendarioReservas.Models
{
    [DataContract()]
    public abstract class DetalhesDaAtividade
    {
        /// <summary>
        /// Read-only in practice: the value is whatever _tipo a subclass constructor stored, and
        /// the setter throws, including when a serializer tries to assign it.
        /// </summary>
        [DataMember(Name = "tipo", Order=1)]
        public virtual string TipoAtividade
        {
            get { return _tipo; }
            set { throw new NotSupportedException("Não é possível definir o valor da propriedade TipoAtividade (ela é definida automaticamente com base na classe utilizada)"); }
        }

        [DataMember(Name = "nomeAtividade", Order=2)]
        public virtual string NomeAtividade { get; set; }

        /// <summary>
        /// Null on the base class, where ClassName becomes just "fc-event-"; each subclass
        /// constructor sets it, e.g. "agendada".
        /// </summary>
        protected string _tipo = null;

        /// <summary>
        /// Not a data member, so it stays out of the JSON. Example: an AtividadeAgendada yields
        /// "fc-event-agendada".
        /// </summary>
        public virtual string ClassName
        {
            get { return "fc-event-" + this.TipoAtividade; }
        }

        /// <summary>
        /// EmitDefaultValue false leaves the key out of the JSON when the array is null.
        /// </summary>
        [DataMember(Name = "recursosAdicionais", EmitDefaultValue = false)]
        public string[] RecursosAdicionais { get; set; }

        /// <summary>
        /// Computed: NomeAtividade "Sala" gives "Atividade: Sala", and a null name gives
        /// "Atividade: ". Assigning it throws.
        /// </summary>
        [DataMember(Name="tituloEvento")]
        public virtual string TituloEvento
        {
            get { return "Atividade: " + this.NomeAtividade; }
            set { throw new NotSupportedException("Não é possível definir o valor da propriedade TituloEvento (ela é determinada automaticamente)"); }
        }

        /// <summary>
        /// Defaults to the title; AtividadeDoPlanoDeAula replaces it with class and subject.
        /// </summary>
        public virtual string Descricao
        {
            get { return TituloEvento; }
        }

        public override bool Equals(object obj)
        {
            // An exact runtime type match is required, so two different subclasses are never
            // equal, even with identical shared fields.
            if (obj == null || this.GetType() != obj.GetType())
                return false;

            var obj2 = (DetalhesDaAtividade)obj;
            // ClassName depends only on TipoAtividade, and TituloEvento, unless overridden,
            // depends only on NomeAtividade; DetalhesRecurso takes its title from Recurso.Nome
            // instead.
            return this.TipoAtividade == obj2.TipoAtividade
                && this.NomeAtividade == obj2.NomeAtividade
                && this.ClassName == obj2.ClassName
                && Utils.ArrayEquals(this.RecursosAdicionais, obj2.RecursosAdicionais)
                && this.TituloEvento == obj2.TituloEvento;
        }

        public override int GetHashCode()
        {
            // Built from the compared members only, as Equals reads them: a null member counts
            // as 0 and RecursosAdicionais by its items, so equal instances get equal hashes.
            return (this.TipoAtividade?.GetHashCode() ?? 0)
                ^ (this.NomeAtividade?.GetHashCode() ?? 0)
                ^ this.ClassName.GetHashCode()
                ^ (this.RecursosAdicionais == null ? 0 : string.Join(";", this.RecursosAdicionais).GetHashCode())
                ^ this.TituloEvento.GetHashCode();
        }

        /// <summary>
        /// MemberwiseClone is shallow: the copy shares the RecursosAdicionais array and, in
        /// DetalhesRecurso, the Recurso object with the source.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    [DataContract()]
    public class AtividadeDoPlanoDeAula : DetalhesDaAtividade
    {
        /// <summary>
        /// Only the getter is overridden, so the name is always "Aula" and the title reads
        /// "Atividade: Aula"; a value set through the inherited setter is stored but never
        /// returned.
        /// </summary>
        public override string NomeAtividade
        {
            get { return "Aula"; }
        }

        [DataMember(Name = "turma")]
        public string Turma { get; set; }

        [DataMember(Name = "disciplina")]
        public string Disciplina { get; set; }

        [DataMember(Name = "professor")]
        public string Professor { get; set; }

        /// <summary>
        /// With EmitDefaultValue false, a count of 0 is left out of the JSON.
        /// </summary>
        [DataMember(Name = "qtdeAlunos", EmitDefaultValue = false)]
        public int QtdeAlunos { get; set; }

        public override string Descricao
        {
            get
            {
                // Example: Turma "T1" and Disciplina "D1" give "Aula: T1 - D1"; a null part
                // appears as empty text.
                return string.Format("Aula: {0} - {1}", this.Turma, this.Disciplina);
            }
        }

        public override bool Equals(object obj)
        {
            // base.Equals has already rejected other runtime types, so the cast below cannot fail.
            if (base.Equals(obj))
            {
                var obj2 = (AtividadeDoPlanoDeAula)obj;
                return this.Turma == obj2.Turma
                    && this.Disciplina == obj2.Disciplina
                    && this.Professor == obj2.Professor
                    && this.QtdeAlunos == obj2.QtdeAlunos;
            }
            else
                return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode()
                ^ (this.Turma?.GetHashCode() ?? 0)
                ^ (this.Disciplina?.GetHashCode() ?? 0)
                ^ (this.Professor?.GetHashCode() ?? 0)
                ^ this.QtdeAlunos;
        }

        public AtividadeDoPlanoDeAula()
        {
            // The kind code "plano" makes ClassName "fc-event-plano".
            this._tipo = "plano";
        }
    }

    [DataContract()]
    public class AtividadeAgendada : DetalhesDaAtividade
    {
        [DataMember(Name = "responsavel", EmitDefaultValue = false)]
        public string Responsavel { get; set; }

        /// <summary>
        /// Null dates are omitted from the JSON.
        /// </summary>
        [DataMember(Name = "dataReserva", EmitDefaultValue = false)]
        public DateTime? DataReserva { get; set; }

        [DataMember(Name = "complemento", EmitDefaultValue = false)]
        public string Complemento { get; set; }

        public override bool Equals(object obj)
        {
            if (base.Equals(obj))
            {
                var obj2 = (AtividadeAgendada)obj;
                return this.Responsavel == obj2.Responsavel
                    && this.DataReserva == obj2.DataReserva
                    && this.Complemento == obj2.Complemento;
            }
            else
                return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode()
                ^ (this.Responsavel?.GetHashCode() ?? 0)
                ^ this.DataReserva.GetHashCode()
                ^ (this.Complemento?.GetHashCode() ?? 0);
        }

        public AtividadeAgendada()
        {
            this._tipo = "agendada";
        }
    }

    [DataContract()]
    public class AtividadeTFCAgendada : DetalhesDaAtividade
    {
        [DataMember(Name = "responsavel", EmitDefaultValue = false)]
        public string Responsavel { get; set; }

        [DataMember(Name = "dataReserva", EmitDefaultValue = false)]
        public DateTime? DataReserva { get; set; }

        [DataMember(Name = "complemento", EmitDefaultValue = false)]
        public string Complemento { get; set; }

        public override bool Equals(object obj)
        {
            if (base.Equals(obj))
            {
                var obj2 = (AtividadeTFCAgendada)obj;
                return this.Responsavel == obj2.Responsavel
                    && this.DataReserva == obj2.DataReserva
                    && this.Complemento == obj2.Complemento;
            }
            else
                return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode()
                ^ (this.Responsavel?.GetHashCode() ?? 0)
                ^ this.DataReserva.GetHashCode()
                ^ (this.Complemento?.GetHashCode() ?? 0);
        }

        public AtividadeTFCAgendada()
        {
            this._tipo = "tfc";
        }
    }

    [DataContract()]
    public class AtividadeOfertada : DetalhesDaAtividade
    {
        [DataMember(Name = "responsavel", EmitDefaultValue = false)]
        public string Responsavel { get; set; }

        [DataMember(Name = "dataReserva", EmitDefaultValue = false)]
        public DateTime? DataReserva { get; set; }

        public override bool Equals(object obj)
        {
            if (base.Equals(obj))
            {
                var outroEvento = (AtividadeOfertada)obj;
                return this.Responsavel == outroEvento.Responsavel
                    && this.DataReserva == outroEvento.DataReserva;
            }
            else
                return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode()
                ^ (this.Responsavel?.GetHashCode() ?? 0)
                ^ this.DataReserva.GetHashCode();
        }

        public AtividadeOfertada()
        {
            this._tipo = "ofertada";
        }
    }

    [DataContract()]
    public class DetalhesRecurso : DetalhesDaAtividade
    {
        /// <summary>
        /// Uses the linked Recurso's name, so Recurso has to be assigned before the title, Equals
        /// or GetHashCode is used; ReservasRecursosList assigns it after building each event.
        /// Assigning still goes to the base setter, which throws.
        /// </summary>
        public override string TituloEvento
        {
            get { return string.Format("Recurso: {0}", Recurso.Nome); }
        }

        /// <summary>
        /// No DataMember attribute, so the resource itself is left out of this object's JSON and
        /// only its name surfaces in the title.
        /// </summary>
        public Recurso Recurso { get; set; }

        [DataMember(Name = "responsavel", EmitDefaultValue = false)]
        public string Responsavel { get; set; }
        
        [DataMember(Name = "dataReserva", EmitDefaultValue = false)]
        public DateTime? DataReserva { get; set; }
        
        [DataMember(Name = "complemento", EmitDefaultValue = false)]
        public string Complemento { get; set; }

        public override bool Equals(object obj)
        {
            if (base.Equals(obj))
            {
                var o = (DetalhesRecurso)obj;
                return this.Recurso.Equals(o.Recurso)
                    && this.Responsavel == o.Responsavel
                    && this.DataReserva == o.DataReserva
                    && this.Complemento == o.Complemento;
            }
            else
                return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode()
                ^ this.Recurso.GetHashCode()
                ^ (this.Responsavel?.GetHashCode() ?? 0)
                ^ this.DataReserva.GetHashCode()
                ^ (this.Complemento?.GetHashCode() ?? 0);
        }

        public DetalhesRecurso()
        {
            this._tipo = "recurso";
        }
    }
    
    /// <summary>
    /// Only the name and kind code differ from the base: the title is "Atividade: Período livre"
    /// and ClassName is "fc-event-livre".
    /// </summary>
    public class AtividadeLivre : DetalhesDaAtividade
    {
        public override string NomeAtividade
        {
            get { return "Período livre"; }
        }

        public AtividadeLivre()
        {
            this._tipo = "livre";
        }
    }
}
