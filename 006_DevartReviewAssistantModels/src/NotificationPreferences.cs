using System;
using System.Runtime.Serialization;
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.Models {
  /// <summary>
  /// The mail notifications a user asks for.
  /// </summary>
  [DataContract]
  public class NotificationPreferences : ModelBase<NotificationPreferences> {
    private NotificationLevel _notifyNewReviews;
    private NotificationLevel _notifyOldReviews;
    private NotificationLevel _notifyComments;
    private NotificationLevel _notifyReplies;

    /// <summary>
    /// Initializes a new instance of the <see cref="NotificationPreferences"/> class with the defaults of a new user.
    /// </summary>
    public NotificationPreferences() {
      _notifyNewReviews = NotificationLevel.OnlyUserIsInvolved;
      _notifyOldReviews = NotificationLevel.OnlyUserIsInvolved;
      _notifyComments = NotificationLevel.OnlyUserIsInvolved;
      _notifyReplies = NotificationLevel.OnlyUserIsInvolved;
    }

    [DataMember]
    public NotificationLevel NotifyNewReviews {
      get {
        return _notifyNewReviews;
      }
      set {
        if (_notifyNewReviews != value) {
          BeginUpdate();
          try {
            _notifyNewReviews = value;
            OnChange();
          }
          finally {
            EndUpdate();
          }
        }
      }
    }

    [DataMember]
    public NotificationLevel NotifyOldReviews {
      get {
        return _notifyOldReviews;
      }
      set {
        if (_notifyOldReviews != value) {
          BeginUpdate();
          try {
            _notifyOldReviews = value;
            OnChange();
          }
          finally {
            EndUpdate();
          }
        }
      }
    }

    [DataMember]
    public NotificationLevel NotifyComments {
      get {
        return _notifyComments;
      }
      set {
        if (_notifyComments != value) {
          BeginUpdate();
          try {
            _notifyComments = value;
            OnChange();
          }
          finally {
            EndUpdate();
          }
        }
      }
    }

    [DataMember]
    public NotificationLevel NotifyReplies {
      get {
        return _notifyReplies;
      }
      set {
        if (_notifyReplies != value) {
          BeginUpdate();
          try {
            _notifyReplies = value;
            OnChange();
          }
          finally {
            EndUpdate();
          }
        }
      }
    }

    protected override void AssignInternal(NotificationPreferences obj) {
      NotifyNewReviews = obj.NotifyNewReviews;
      NotifyOldReviews = obj.NotifyOldReviews;
      NotifyComments = obj.NotifyComments;
      NotifyReplies = obj.NotifyReplies;
    }
  }
}
