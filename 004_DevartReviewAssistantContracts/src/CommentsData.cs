/*
 * Carries a batch of comment changes in one serializable object: new or edited comments, replies
 * and their positions travel as full objects, while deletions travel only as Guid identifiers.
 */
using System;
using System.Runtime.Serialization;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant.Contracts
{
    [DataContract]
    public class CommentsData
    {
        public CommentsData()
        {
        }

        [DataMember]
        public Comment[] Comments { get; set; }

        [DataMember]
        public Reply[] Replies { get; set; }

        [DataMember]
        public CommentPosition[] Positions { get; set; }

        [DataMember]
        public Guid[] RemovedComments { get; set; }

        [DataMember]
        public Guid[] RemovedReplies { get; set; }
    }
}
