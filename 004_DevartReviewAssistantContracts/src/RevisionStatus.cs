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
    [Description("Rework Needed")] Rejected
  }
}
