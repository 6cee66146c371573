/*
 * Selects no project, all projects or one project by Guid, and compares two filters by their type
 * and project id.
 */
using System;
using System.Runtime.Serialization;

namespace Devart.ReviewAssistant.Contracts
{
    [DataContract]
    public class ProjectFilter : IEquatable<ProjectFilter>
    {
        public ProjectFilter()
        {
        }

        public ProjectFilter(Boolean all)
        {
            // Only the type is set here; ProjectId keeps its default, so two All filters compare
            // equal.
            this.FilterType = all ? ProjectFilterType.All : ProjectFilterType.None;
        }

        public ProjectFilter(Guid projectId)
        {
            this.FilterType = ProjectFilterType.Specified;
            this.ProjectId = projectId;
        }

        [DataMember]
        public ProjectFilterType FilterType { get; set; }

        [DataMember]
        public Guid ProjectId { get; set; }
        
        public static bool Equals(ProjectFilter first, ProjectFilter second)
        {
            // Null-tolerant comparison: two nulls are equal, while a null and a non-null filter
            // are not.
            return (first != null) ? first.Equals(second) : (second == null);
        }

        public bool Equals(ProjectFilter other)
        {
            // Both fields must match, so a Specified filter and an All filter that share the same
            // ProjectId still differ.
            return (other != null) && (this.ProjectId == other.ProjectId) &&
                (this.FilterType == other.FilterType);
        }        
    }
}
