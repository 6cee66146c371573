/*
 * Report cell that lists the reviews behind a row, displayed as their titles joined with commas.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Devart.ReviewAssistant.Contracts
{
    [DataContract]
    public class ReportReviewValue : ReportValue
    {
        public ReportReviewValue(List<ReviewDetails> reviewDetails)
        {
            this.Value = reviewDetails;
        }

        [DataMember]
        public List<ReviewDetails> Value { get; private set; }

        /// <summary>
        /// DisplayString and ToString give the same text.
        /// </summary>
        public override string DisplayString
        {
            get
            {
                return this.ToString();
            }
        }
        public override string ToString()
        {
            // A null or empty list shows "<empty>"; reviews titled "A" and "B" give "A, B".
            if (Value == null || Value.ToArray() == null || Value.ToArray().Length == 0)
            {
                return "<empty>";
            }
            return String.Join(", ", Array.ConvertAll(Value.ToArray(), x => x.ReviewTitle));
        }

        public override int CompareTo(Object obj)
        {
            return -1;
        }
    }
}
