/*
 * Links one user to one review as a watcher, storing its own Id and the two identifiers. Review
 * holds an in-memory review reference, and once it is set, ReviewId is locked to that review's Id.
 * User is resolved on every read through the review's storage context. Setters follow the equality
 * check, OnChange and BeginUpdate/EndUpdate pattern.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Devart.Common;

namespace Devart.ReviewAssistant.Models
{
    /// <summary>
    /// Persistent model of watcher.
    /// </summary>
    [DataContract]
    public class Watcher : ModelBase<Watcher>, IGuidItem, IParticipantItem
    {
        private Guid _Id;        
        /// <summary>
        /// Identifier of watcher
        /// </summary>
        [DataMember]
        public Guid Id
        {
            get { return _Id; }
            set
            {
                if (_Id != value)
                {
                    BeginUpdate();
                    try
                    {
                        _Id = value;
                        OnChange();
                    }
                    finally
                    {
                        EndUpdate();
                    }
                }
            }
        }

        private Guid _ReviewId;
        [DataMember]
        public Guid ReviewId
        {
            get { return _ReviewId; }
            set
            {
                if (_ReviewId != value)
                {
                    // Validated before the update starts, so a rejected value leaves the field
                    // unchanged and raises no change.
                    OnReviewIdChanging(value);
                    BeginUpdate();
                    try
                    {
                        _ReviewId = value;
                        OnChange();
                    }
                    finally
                    {
                        EndUpdate();
                    }
                }
            }
        }

        
        private Guid _UserId;
        [DataMember]
        public Guid UserId
        {
            get { return _UserId; }
            set
            {
                if (_UserId != value)
                {
                    BeginUpdate();
                    try
                    {
                        _UserId = value;
                        OnChange();
                    }
                    finally
                    {
                        EndUpdate();
                    }
                }
            }
        }

        /// <summary>
        /// Fires ChangedEvent after current object processed.
        /// </summary>
        private void ComplexTypeValuesChanged(object sender, EventArgs e)
        {
            OnChange();
        }

        /// <summary>
        /// Assigns values of all properties from obj.
        /// </summary>
        protected override void AssignInternal(Watcher obj)
        {
            Id = obj.Id;
            // If a review is attached and obj has a different ReviewId, this throws after Id has
            // already been copied.
            ReviewId = obj.ReviewId;
            UserId = obj.UserId;
        }


        private Review _review;
        /// <summary>
        /// Review to which watcher belongs.
        /// </summary>
        public Review Review
        {
            get
            {
                // Throws until a review is attached. Deserialization and AssignInternal restore
                // only ReviewId, not this reference.
                if (_review == null)
                    throw new InvalidOperationException(Resources_En.NoContextError);
                return _review;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException();
                // Storing the reference before updating ReviewId makes the check in
                // OnReviewIdChanging compare against the new review and pass. In the other order,
                // moving a watcher to a second review would throw.
                _review = value;
                ReviewId = _review.Id;
            }
        }

        /// <summary>
        /// User that belongs to the same context as the review to which this watcher belongs.
        /// </summary>
        public User User
        {
            get
            {
                // Looks up the user on every read, which needs an attached review that has a
                // context.
                return Review.Context.Users.GetItemById(UserId);
            }
            set
            {
                // Null clears the link by storing Guid.Empty.
                if (value == null)
                    UserId = System.Guid.Empty;
                else
                    UserId = value.Id;
            }
        }

        private void OnReviewIdChanging(Guid value)
        {
            // With no review attached, any id is accepted. With one attached, only its own Id is
            // allowed.
            if (_review != null && value != _review.Id)
                throw new InvalidOperationException();
        }
    }
}
