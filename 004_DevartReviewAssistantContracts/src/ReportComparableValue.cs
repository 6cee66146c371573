/*
 * Base for report cells that hold one comparable value; display text, hash and ordering all come
 * from that value through the ReportValue<T> hooks.
 */
using System;
using System.Runtime.Serialization;

namespace Devart.ReviewAssistant.Contracts
{
    [DataContract]
    public abstract class ReportComparableValue<TValue> : ReportValue<ReportComparableValue<TValue>>
        where TValue : IComparable<TValue>
    {
        public ReportComparableValue(TValue value)
        {
            this.Value = value;
        }

        public override string DisplayString
        {
            get
            {
                return Value.ToString();
            }
        }

        /// <summary>
        /// Sealed so hashing stays tied to Value, which keeps it consistent with equality by
        /// CompareTo.
        /// </summary>
        public sealed override int HashCode
        {
            get
            {
                return Value.GetHashCode();
            }
        }

        [DataMember]
        public TValue Value { get; private set; }
        
        /// <summary>
        /// A null Value sorts before any non-null value and ties with another null; this branch can
        /// only be reached when TValue is a reference type such as String. Example: null against
        /// "a" gives -1.
        /// </summary>
        public sealed override int CompareTo(ReportComparableValue<TValue> other)
        {
            if (Value == null)
            {
                if (other.Value != null)
                {
                    return -1;
                }
                return 0;
            }

            return Value.CompareTo(other.Value);
        }
    }
}
