/*
 * Base for report cells that refer to a model object by identifier and show its description.
 * Ordering goes by description first and identifier second, while hashing uses the identifier
 * alone.
 */
using System;
using System.Runtime.Serialization;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant.Contracts
{
    [DataContract]
    public abstract class ReportModelValue<TModel, TIdentifier> : ReportValue<ReportModelValue<TModel, TIdentifier>>
        where TIdentifier : IComparable<TIdentifier>
        where TModel : ModelBase<TModel>, IRowInfoItem, new()
    {
        public ReportModelValue(TIdentifier id, String description)
        {
            this.Id = id;
            this.Description = description;
        }

        public override string DisplayString
        {
            get
            {
                return Description;
            }
        }

        [DataMember]
        public TIdentifier Id { get; private set; }

        [DataMember]
        public String Description { get; private set; }
        
        /// <summary>
        /// Values that are equal under CompareTo share the same Id, so they also share this hash.
        /// </summary>
        public override int HashCode
        {
            get
            {
                return Id.GetHashCode();
            }
        }

        public override int CompareTo(ReportModelValue<TModel, TIdentifier> other)
        {
            // Null descriptions count as empty strings. Example: "Ann" with id 2 against "Ann"
            // with id 1 ties on the text, falls back to the ids and gives a positive result.
            var result = (Description ?? String.Empty).CompareTo(other.Description ?? String.Empty);
            if (result == 0)
            {
                result = Id.CompareTo(other.Id);
            }
            return result;
        }
    }
}
