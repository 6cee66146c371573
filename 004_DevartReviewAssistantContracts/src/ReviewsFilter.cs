/*
 * Criteria for GetReviews: projects, users, titles, comments and revisions as string lists,
 * statuses and roles as lists of ReviewStatus and ReviewRole, creation and modification date
 * ranges, an optional limit and a verbose flag.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant.Contracts
{
    [DataContract]
    public class ReviewsFilter
	{
		public ReviewsFilter()
		{
		}

        [DataMember]
        public List<String> Projects { get; set; }

        [DataMember]
        public List<ReviewStatus> Statuses { get; set; }

        [DataMember]
        public List<String> Users { get; set; }

        [DataMember]
        public List<ReviewRole> Roles { get; set; }

        [DataMember]
        public List<String> Titles { get; set; }

        [DataMember]
        public List<String> Comments { get; set; }

        [DataMember]
        public List<String> Revisions { get; set; }

        /// <summary>
        /// No constructor fills anything, so unset dates keep DateTime.MinValue and unset lists
        /// stay null.
        /// </summary>
        [DataMember]
        public DateTime CreatedSince { get; set; }

        [DataMember]
        public DateTime CreatedTill { get; set; }

        [DataMember]
        public DateTime ModifiedSince { get; set; }

        [DataMember]
        public DateTime ModifiedTill { get; set; }

        /// <summary>
        /// The limit is nullable so that a missing limit can be told apart from zero.
        /// </summary>
        [DataMember]
        public Int32? Limit { get; set; }

        [DataMember]
        public Boolean VerboseMode { get; set; }
	}
}
