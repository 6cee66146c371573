/*
 * Links one user to a review as an assignee, storing both sides as ids and keeping an optional
 * in-memory reference to the owning Review. Once that reference is attached, ReviewId can change
 * only to the attached review's Id, and any other value throws InvalidOperationException. User is
 * resolved through the attached review's Context, so reading it needs both a Review and a Context.
 */
using System;
using System.Runtime.Serialization;
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.Models {
  /// <summary>
  /// Represents a review assignee.
  /// </summary>
  [DataContract]
  public class ReviewAssignee : ModelBase<ReviewAssignee>, IGuidItem, IParticipantItem {
    private Guid _id;
    private Guid _reviewId;
    private Guid _userId;

    private Review _review;
    /// <summary>
    /// Initializes a new instance of the <see cref="ReviewAssignee"/> class.
    /// </summary>
    public ReviewAssignee() {
    }

    /// <summary>
    /// Gets or sets a primary key. The primary key is an unique value that identifies the object within the persistent storage.
    /// </summary>
    /// <value>
    /// An unique universal identifier
    /// </value>
    /// <see cref="IGuidItem"/>
    [DataMember]
    public Guid Id {
      get {
        return _id;
      }
      set {
        if (_id != value) {
          BeginUpdate();
          try {
            _id = value;
            OnChange();
          }
          finally {
            EndUpdate();
          }
        }
      }
    }

    [DataMember]
    public Guid ReviewId {
      get {
        return _reviewId;
      }
      set {
        if (_reviewId != value) {
          // The check runs before BeginUpdate, so a rejected id leaves the object unchanged and
          // opens no update.
          OnReviewIdChanging(value);
          BeginUpdate();
          try {
            _reviewId = value;
            OnChange();
          }
          finally {
            EndUpdate();
          }
        }
      }
    }

    [DataMember]
    public Guid UserId {
      get {
        return _userId;
      }
      set {
        if (_userId != value) {
          BeginUpdate();
          try {
            _userId = value;
            OnChange();
          }
          finally {
            EndUpdate();
          }
        }
      }
    }

    public Review Review {
      get {
        // Throws instead of returning null until a Review has been attached.
        if (_review == null)
          throw new InvalidOperationException(Resources_En.NoContextError);
        return _review;
      }
      set {
        if (value == null)
          throw new ArgumentNullException();
        // The reference is stored before ReviewId is set, so OnReviewIdChanging compares against
        // the new review and passes. For example, moving from review A to review B sets _review to
        // B and then ReviewId to B.Id.
        _review = value;
        ReviewId = _review.Id;
      }
    }

    public User User {
      get {
        // Throws if no Review is attached, and also depends on that review's Context being set.
        return Review.Context.Users.GetItemById(UserId);
      }
      set {
        if (value == null)
          UserId = Guid.Empty;
        else
          UserId  = value.Id;
      }
    }

    #region Methods

    protected override void AssignInternal(ReviewAssignee obj) {
      Id = obj.Id;
      // Throws if this assignee already has a Review attached whose Id differs from obj.ReviewId.
      ReviewId = obj.ReviewId;
      UserId = obj.UserId;
    }

    #endregion

    private void ComplexTypeValuesChanged(Object sender, EventArgs e) {
      OnChange();
    }

    private void OnReviewIdChanging(Guid value) {
      // With no Review attached, any value is accepted. With one attached, only that review's Id
      // passes.
      if (_review != null && value != _review.Id)
        throw new InvalidOperationException();
    }
  }

  public class ReviewAssigneeCollection : ItemCollection<ReviewAssignee> {
  }
}
