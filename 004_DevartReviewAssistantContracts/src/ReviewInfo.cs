/*
 * Carries one review together with its repositories, editions, file items, reviewers, assignees
 * and watchers as arrays. It is the object SendReview passes by ref and the element type of
 * ReviewsData.Reviews.
 */
using System.Runtime.Serialization;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant.Contracts
{
    [DataContract]
	public class ReviewInfo
	{
        public ReviewInfo()
        {
        }

        [DataMember]
        public Review Review { get; set; }

        [DataMember]
        public ReviewRepository[] Repositories { get; set; }

        [DataMember]
        public ReviewEdition[] Editions { get; set; }

        [DataMember]
        public FileItem[] FileItems { get; set; }

        [DataMember]
        public Reviewer[] Reviewers { get; set; }

        [DataMember]
        public ReviewAssignee[] Assignees { get; set; }

        [DataMember]
        public Watcher[] Watchers { get; set; }
    }
}
