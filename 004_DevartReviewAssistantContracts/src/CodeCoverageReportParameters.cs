/*
 * Carries a code coverage report request: the base report parameters plus, per repository Guid,
 * the list of revisions to cover, serialized as a data contract.
 */
using System;
using System.Collections.Generic;
using Devart.ReviewAssistant.Models;
using System.Runtime.Serialization;

namespace Devart.ReviewAssistant.Contracts
{
    [DataContract]
    public class CodeCoverageReportParameters : ReportParameters
    {
        public CodeCoverageReportParameters() 
            : base() 
        { }

        [DataMember]
        public Dictionary<Guid, List<RevisionData>> RepositoriesAndRevisions { get; set; }
    }
}
