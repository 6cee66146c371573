using System.ComponentModel;

namespace Devart.ReviewAssistant.Contracts
{
  public enum ReportType
  {
    /// <summary>
    /// "Reviewers Statistics"
    /// </summary>
    [Description("Reviewers Statistics")] ReviewersStatistics,
    /// <summary>
    /// "Authors Statistics"
    /// </summary>
    [Description("Authors Statistics")] AuthorsStatistics,
    /// <summary>
    /// "Users Status"
    /// </summary>
    [Description("Users Status")] UserStatus,
    /// <summary>
    /// "Reviews Status"
    /// </summary>
    [Description("Reviews Status")] ReviewStatus,
    /// <summary>
    /// "Code Coverage"
    /// </summary>
    [Description("Code Coverage")] CodeCoverage,
    /// <summary>
    /// "Code Review Details"
    /// </summary>
    [Description("Code Review Details")] CodeReviewDetails
  }
}
