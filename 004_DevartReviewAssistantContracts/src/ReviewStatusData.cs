/*
 * Status data that GetReviewStatus returns: project, review and comment Guids, the filter type,
 * and an optional review row version that stays null when absent.
 */
using System;
using System.Runtime.Serialization;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant.Contracts
{
    [DataContract]
    public class ReviewStatusData
    {
        public ReviewStatusData()
        {
        }

        [DataMember]
        public Guid ProjectId { get; set; }

        [DataMember]
        public Guid ReviewId { get; set; }

        [DataMember]
        public Guid CommentId { get; set; }

        [DataMember]
        public DataFilterType FilterType { get; set; }

        [DataMember]
        public int? ReviewRowVersion { get; set; }
    }
}
