using System.ComponentModel;

namespace Devart.ReviewAssistant.Contracts
{
  /// <summary>
  /// Статус ревизии
  /// </summary>
  public enum RevisionStatus
  {
    /// <summary>
    /// "Needs Review"
    /// </summary>
    [Description("")] NeedsReview,
    /// <summary>
    /// "Open"
    /// </summary>
    [Description("Open")] Open, 
    /// <summary>
    /// "Accepted"
    /// </summary>
    [Description("Accepted")] Accepted,
    /// <summary>
    /// "Rework Needed"
    /// </summary>
    [Description("Rework Needed")] Rejected,

    // Other names callers use for the same statuses.
    [Description("")] None = NeedsReview,
    [Description("")] NotChecked = NeedsReview,
    [Description("")] NotChanged = NeedsReview,
    [Description("")] Removed = NeedsReview,
    [Description("Open")] Pending = Open,
    [Description("Open")] InProgress = Open,
    [Description("Accepted")] Done = Accepted,
    [Description("Accepted")] Checked = Accepted,
    [Description("Accepted")] ResolvedProblems = Accepted,
    [Description("Rework Needed")] ToFix = Rejected,
    [Description("Rework Needed")] HaveProblems = Rejected
  }
}
