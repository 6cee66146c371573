/*
 * Report cell that names a project by Guid and name, ordered by name and then by Guid through
 * ReportModelValue.
 */
using System;
using System.Runtime.Serialization;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant.Contracts
{
    [DataContract]
    public class ReportProjectValue : ReportModelValue<Project, Guid>
    {
        public ReportProjectValue(Guid projectId, String projectName)
            : base(projectId, projectName)
        {
        }
    }
}
