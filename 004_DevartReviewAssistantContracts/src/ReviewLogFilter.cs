/*
 * Serializable criteria for review log queries: Guid lists of projects, authors, reviewers and
 * reviews, plus a start and end date, each of which is DateTime.MinValue when unset.
 */
using System;
using System.Runtime.Serialization;


namespace Devart.ReviewAssistant.Contracts
{
    [DataContract]
    public class ReviewLogFilter
    {
        public ReviewLogFilter()
        {
        }

        [DataMember]
        public Guid[] Projects { get; set; }

        [DataMember]
        public Guid[] Authors { get; set; }

        [DataMember]
        public Guid[] Reviewers { get; set; }

        [DataMember]
        public Guid[] Reviews { get; set; }

        [DataMember]
        public DateTime StartDate { get; set; }

        [DataMember]
        public DateTime EndDate { get; set; }
    }
}
