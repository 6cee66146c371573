/*
 * Combines hierarchy, review and comment data with a version number in one response object.
 */
using System;
using System.Runtime.Serialization;

namespace Devart.ReviewAssistant.Contracts
{
    [DataContract]
    public class ReviewAssistantData
    {
        public ReviewAssistantData()
        {
            // Only objects built in code get -1; a deserialized instance takes its Version from
            // the message.
            this.Version = -1;
        }

        [DataMember]
        public HierarchyData HierarchyData { get; set; }

        [DataMember]
        public ReviewsData ReviewsData { get; set; }

        [DataMember]
        public CommentsData CommentsData { get; set; }

        [DataMember]
        public Int32 Version { get; set; }
    }
}
