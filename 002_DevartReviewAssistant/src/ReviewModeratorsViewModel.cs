/*
 * Handles the single moderator of a review. The list of candidates is built on first use and
 * cached until ResetModerators clears it. ApplyUser stores the chosen moderator, marks the review
 * dirty only when the id changes, and then leaves edit mode. RefreshParticipants stays silent
 * while a user is being applied or while in edit mode.
 */
using System;
using System.Windows.Data;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant
{
    /// <summary>
    /// ViewModel для работы со списком модераторов ревью.
    /// </summary>
    public class ReviewModeratorsViewModel : ReviewUsersViewModel, IEditParticipant
    {
        private CollectionView _moderators;
        /// <summary>
        /// While true, RefreshParticipants raises nothing, so the moderator change does not
        /// announce values that are half updated.
        /// </summary>
        private bool _moderatorApplyUserRunning;
        private bool _isInEditMode;

        public ReviewModeratorsViewModel(ReviewViewModel review)
            : base(review)
        {
            // A new review starts in edit mode so a moderator can be picked at once.
            if (review.IsNew)
            {
                _isInEditMode = true;
                RefreshParticipants();
            }
        }

        public CollectionView Moderators
        {
            get
            {
                if (_moderators == null)
                {
                    // Candidates are users whose role can modify reviews; without the right to
                    // change user roles, only the current moderator qualifies.
                    bool canModifyEntity = Review.CanModifyUserRoles;
                    _moderators = UserHelper.GetUsers(Review.Editable.ProjectId, Review.Editable.Moderator,
                        item => ProjectAccessHelper.CanModifyReviews(item.Role) &&
                                (canModifyEntity || item.UserId == Review.Editable.ModeratorId));
                }
                return _moderators;
            }
        }

        public string Moderator
        {
            get { return Review.Editable.Moderator == null ? string.Empty : Review.Editable.Moderator.FullName; }
        }

        public bool ShowModerator
        {
            // In the simple workflow, the moderator shows only when one is set.
            get { return Review.SimpleWorkflow ? Review.Editable.ModeratorId.HasValue : true; }
        }

        public bool IsInEditMode
        {
            get { return _isInEditMode; }
            set
            {
                if (_isInEditMode != value)
                {
                    _isInEditMode = value;
                    OnPropertyChanged("IsInEditMode");
                    if (_isInEditMode)
                    {
                        // Entering edit mode rebuilds the candidate list.
                        ResetModerators();
                    }
                }
            }
        }

        public bool CanModifyEntity
        {
            get { return Review.CanModifyUserRoles; }
        }

        public Guid? CurrentUserId
        {
            get { return Review.Editable.ModeratorId; }
        }

        public bool AllowNullUsers
        {
            get { return Review.SimpleWorkflow; }
        }

        public void ApplyUser(User newModerator)
        {
            // A null user clears the moderator; choosing the same id changes nothing and does not
            // mark the review dirty.
            Guid? newModeratorId = newModerator == null ? (Guid?)null : newModerator.Id;
            if (newModeratorId != Review.Editable.ModeratorId)
            {
                _moderatorApplyUserRunning = true;
                try
                {
                    Review.IsDirty = true;
                    Review.Editable.Moderator = newModerator;
                    Review.UpdateRoleProperties();
                }
                finally
                {
                    _moderatorApplyUserRunning = false;
                }
            }
            // Edit mode has to be left before RefreshParticipants, because that method does
            // nothing while in edit mode.
            IsInEditMode = false;
            RefreshParticipants();
        }

        public void Cancel()
        {
            IsInEditMode = false;
            ResetModerators();
        }

        internal override void RefreshParticipants()
        {
            // Moderator and ShowModerator are announced only when no apply is running and edit
            // mode is off.
            if (!_moderatorApplyUserRunning && !IsInEditMode)
            {
                OnPropertyChanged("Moderator");
                OnPropertyChanged("ShowModerator");
            }
        }

        /// <summary>
        /// Builds the moderator list again and announces the moderator.
        /// </summary>
        public void ForceUpdate()
        {
            ResetModerators();
            RefreshParticipants();
        }

        private void ResetModerators()
        {
            _moderators = null;
            OnPropertyChanged("Moderators");
        }
    }
}
