/*
 * Bundles projects with their users and repositories, the user list, the Guids of removed projects
 * and the caller's user Guid into one serializable package.
 */
using System;
using System.Runtime.Serialization;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.Contracts
{
    [DataContract]
    public class HierarchyData
    {
        public HierarchyData()
        {
        }

        [DataMember]
        public ProjectInfo[] Projects { get; set; }

        [DataMember]
        public User[] Users { get; set; }

        [DataMember]
        public Guid[] RemovedProjects { get; set; }

        [DataMember]
        public Guid CurrentUserGuid { get; set; }
    }
}
