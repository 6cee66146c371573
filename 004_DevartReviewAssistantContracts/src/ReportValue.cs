/*
 * Defines the report cell hierarchy. A non-generic base is used in arrays and for serialization. A
 * self-typed generic base routes ToString, Equals, GetHashCode and object comparison to the three
 * members that each subclass supplies.
 */
using System;
using System.Runtime.Serialization;


namespace Devart.ReviewAssistant.Contracts
{
    /// <summary>
    /// DataContractSerializer accepts only the listed subclasses in a ReportValue member, so any
    /// new cell type must be added here.
    /// </summary>
    [DataContract]
    [KnownType(typeof(ReportIntValue))]
    [KnownType(typeof(ReportStringValue))]
    [KnownType(typeof(ReportDateTimeValue))]
    [KnownType(typeof(ReportDoubleValue))]
    [KnownType(typeof(ReportRevisionStatusValue))]
    [KnownType(typeof(ReportProjectValue))]
    [KnownType(typeof(ReportUserValue))]
    [KnownType(typeof(ReportReviewValue))]
    public abstract class ReportValue : IComparable
    {
        public abstract String DisplayString { get; }
        public abstract int CompareTo(Object obj);
    }

    [DataContract]
    public abstract class ReportValue<TReportValue> : ReportValue, IComparable<TReportValue>,
        IEquatable<TReportValue>, IComparable
        where TReportValue : ReportValue<TReportValue>
    {
        public sealed override string ToString()
        {
            return DisplayString;
        }

        public abstract Int32 HashCode { get; }

        public abstract Int32 CompareTo(TReportValue other);

        /// <summary>
        /// Equality means CompareTo returns 0, so a subclass's HashCode must agree with its
        /// CompareTo.
        /// </summary>
        public bool Equals(TReportValue other)
        {
            return other != null && CompareTo(other) == 0;
        }

        public sealed override int GetHashCode()
        {
            return HashCode;
        }

        public sealed override bool Equals(object obj)
        {
            // A null or differently typed object becomes null here, which makes Equals return
            // false.
            var other = obj as TReportValue;
            return Equals(other);
        }

        public sealed override int CompareTo(Object obj)
        {
            var other = obj as TReportValue;
            // An object of another type, or null, sorts as -1 instead of throwing.
            if (other == null)
            {
                return -1;
            }
            return CompareTo(other);
        }
    }
}
