/*
 * Records one user's part as reviewer of a review, with that reviewer's own status. It follows the
 * same pattern as ReviewAssignee: both sides are stored as ids, the owning Review is an optional
 * attached reference, and User is resolved through that review's Context. Once a Review is
 * attached, ReviewId is locked to its Id and any other value throws InvalidOperationException.
 * Setters skip unchanged values and wrap real changes in BeginUpdate and EndUpdate.
 */
using System;
using System.Runtime.Serialization;
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.Models {
  [DataContract]
  public class Reviewer : ModelBase<Reviewer>, IGuidItem, IParticipantItem {
    private Guid _id;
    private ReviewerStatus _status;
    private Guid _reviewId;
    private Guid _userId;

    private Review _review;
    /// <summary>
    /// Initializes a new instance of the <see cref="Reviewer"/> class.
    /// </summary>
    public Reviewer() {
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
    public ReviewerStatus Status {
      get {
        return _status;
      }
      set {
        // Changes of this reviewer's own status raise the change notification like any other
        // field.
        if (_status != value) {
          BeginUpdate();
          try {
            _status = value;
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
          // The check runs before BeginUpdate, so a rejected id leaves the reviewer unchanged and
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
        // The reference is set first so that the following ReviewId assignment passes
        // OnReviewIdChanging. Moving from review A to review B sets _review to B, then ReviewId to
        // B.Id.
        _review = value;
        ReviewId = _review.Id;
      }
    }

    public User User {
      get {
        // Reads through Review, so it throws when no Review is attached and also needs that
        // review's Context to be set.
        return Review.Context.Users.GetItemById(UserId);
      }
      set {
        // Null clears the user to Guid.Empty rather than throwing, unlike the Review setter.
        if (value == null)
          UserId = Guid.Empty;
        else
          UserId  = value.Id;
      }
    }

    #region Methods

    protected override void AssignInternal(Reviewer obj) {
      Id = obj.Id;
      Status = obj.Status;
      // Throws if this reviewer already has a Review attached whose Id differs from obj.ReviewId.
      ReviewId = obj.ReviewId;
      UserId = obj.UserId;
    }

    #endregion

    private void ComplexTypeValuesChanged(Object sender, EventArgs e) {
      OnChange();
    }

    private void OnReviewIdChanging(Guid value) {
      // With no Review attached, any id is accepted. With one attached, only its Id passes.
      if (_review != null && value != _review.Id)
        throw new InvalidOperationException();
    }
  }

  public class ReviewerCollection : ItemCollection<Reviewer> {
  }
}
