/*
 * Bundles one project with its users and repositories as a single serializable unit, the element
 * type of HierarchyData.Projects.
 */
using System.Runtime.Serialization;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant.Contracts
{
    [DataContract]
	public class ProjectInfo
	{
		public ProjectInfo()
		{
		}

        [DataMember]
        public Project Project { get; set; }

        [DataMember]
        public ProjectUser[] Users { get; set; }

        [DataMember]
        public Repository[] Repositories { get; set; }
    }
}
