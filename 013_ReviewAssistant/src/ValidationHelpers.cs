/*
 * Stateless predicates that compare notification levels and log entry kinds against fixed enum
 * values.
 */
using Common = Devart.ReviewAssistant.Common;
using Contracts = Devart.ReviewAssistant.Contracts;
using Data = Devart.ReviewAssistant.Data;
using Models = Devart.ReviewAssistant.Models;

public static class ValidationHelpers {
  /// <summary>
  /// True only when all four levels are Off; a null argument throws NullReferenceException on the
  /// first property read.
  /// </summary>
  public static bool AllNotificationsOff(Models.NotificationPreferences notificationPreferences) {
    return notificationPreferences.NotifyComments == Common.NotificationLevel.None && notificationPreferences.NotifyNewReviews == Common.NotificationLevel.None && notificationPreferences.NotifyOldReviews == Common.NotificationLevel.None && notificationPreferences.NotifyReplies == Common.NotificationLevel.None;
  }

  /// <summary>
  /// The Windows kinds here and the Host kinds below do not overlap, so no kind is true for both
  /// and every other kind is false for both.
  /// </summary>
  public static bool IsSpecialLogType(Common.LogEntryType logEntryType) {
    return logEntryType == Common.LogEntryType.Windows || logEntryType == Common.LogEntryType.WindowsAudit || logEntryType == Common.LogEntryType.WindowsSecurity;
  }

  public static bool IsOtherLogType(Common.LogEntryType logEntryType) {
    return logEntryType == Common.LogEntryType.Host || logEntryType == Common.LogEntryType.HostAudit || logEntryType == Common.LogEntryType.HostError;
  }
}
