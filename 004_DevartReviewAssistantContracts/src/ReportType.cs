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
    [Description("Code Review Details")] CodeReviewDetails,

    // Other names callers use for the same reports.
    [Description("Reviewers Statistics")] Reviewers = ReviewersStatistics,
    [Description("Reviewers Statistics")] ReviewAnalysis = ReviewersStatistics,
    [Description("Authors Statistics")] Authors = AuthorsStatistics,
    [Description("Authors Statistics")] CommonReviews = AuthorsStatistics,
    [Description("Users Status")] UserWorkload = UserStatus,
    [Description("Users Status")] ProjectStructure = UserStatus,
    [Description("Reviews Status")] OpenReviews = ReviewStatus,
    [Description("Reviews Status")] UserActivity = ReviewStatus,
    [Description("Code Coverage")] ProgrammerActivity = CodeCoverage,
    [Description("Code Review Details")] DetailedReviews = CodeReviewDetails,
    [Description("Code Review Details")] Personal = CodeReviewDetails,
    [Description("Code Review Details")] ClosedReviews = CodeReviewDetails
  }
}
