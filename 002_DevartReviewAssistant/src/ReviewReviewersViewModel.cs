/*
 * Manages the reviewer list of a review being edited. It builds on the shared multi-user base by
 * pointing it at the editable review's Reviewers collection and wrapping each reviewer in a
 * ReviewerViewModel. It offers up to five recently used reviewer groups for quick selection and
 * caches that list until the recent-reviewers options change. When a new review is saved, its
 * current reviewer set is recorded as a new group. Replacing a reviewer on an already saved review
 * raises ParticipantReplacing with the old and new user ids before the participant is swapped.
 */
using System;
using System.Collections.Generic;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;
using Devart.ReviewAssistant.View;

namespace Devart.ReviewAssistant
{
    public class ReviewReviewersViewModel : ReviewMultiUsersViewModel<Reviewer, ReviewerViewModel>, IRecentUsers
    {
        /// <summary>
        /// Lazily built cache behind RecentParticipants; null means it must be rebuilt on the next
        /// read.
        /// </summary>
        private List<IDropDownItem> recentParticipants;
        private ParamEventHandler<Guid, Guid> participantReplacing;

        public ReviewReviewersViewModel(ReviewViewModel review)
            : base(review)
        {
            // Clearing the cache makes the next RecentParticipants read rebuild it from the
            // changed options, and RefreshParticipants raises notifications so bound views read it
            // again.
            ReviewAssistantOptions.Instance.RecentReviewersOptions.Changed.AddHandler(this, (o, e) =>
                                                                                                 {
                                                                                                     recentParticipants = null;
                                                                                                     RefreshParticipants();
                                                                                                 });

            // A new review in a project that requires reviewers starts with one empty participant
            // entry rather than an empty list.
            if (!review.Editable.Project.AllowReviewWithoutReviewers
                && review.IsNew
                && this.EditableParticipants.Count == 0)
            {
                this.AddNewParticipant();
            }
        }

        public event ParamEventHandler<Guid, Guid> ParticipantReplacing
        {
            add { participantReplacing += value; }
            remove { participantReplacing -= value; }
        }

        public List<IDropDownItem> RecentParticipants
        {
            get
            {
                if (recentParticipants == null)
                {
                    recentParticipants = new List<IDropDownItem>();
                    // Users who cannot change roles get an empty list, and that empty list is
                    // cached until the options change.
                    if (!this.Review.CanModifyUserRoles)
                        return recentParticipants;

                    var project = this.Review.Editable.Project;
                    foreach (var ug in ReviewAssistantOptions.Instance.RecentReviewersOptions.Reviewers)
                    {
                        bool allowed = true;
                        // A whole group is skipped if any member is missing from the project or is
                        // only a Viewer there; for example, a group of three in which one user has
                        // left the project is not offered.
                        foreach (Guid u in ug.Users)
                        {
                            var pu = project.Users.GetProjectUser(u);
                            if (pu == null || pu.Role == ProjectRole.Viewer)
                            {
                                allowed = false;
                                break;
                            }
                        }
                        if (allowed)
                            recentParticipants.Add(new UserGroupViewModel(ug, this));

                        // Groups are taken in the order the options hold them, and at most five
                        // are offered.
                        if (recentParticipants.Count >= 5)
                            break;
                    }
                }
                return recentParticipants;
            }
        }

        public string Title
        {
            get { return this.EditableParticipants.Count > 0 ? "Reviewers" : "Add Reviewers"; }
        }

        protected override ItemCollection<Reviewer> EditableParticipants
        {
            get { return this.Review.Editable.Reviewers; }
        }

        /// <summary>
        /// Only a new review with at least one reviewer is recorded, and all of its reviewer ids
        /// are stored together as one group.
        /// </summary>
        public void SaveRecentUsers()
        {
            if (this.Review.IsNew && this.Review.Editable.Reviewers.Count > 0)
            {
                List<Guid> reviewerIds = new List<Guid>();
                foreach (Reviewer reviewer in this.Review.Editable.Reviewers)
                {
                    reviewerIds.Add(reviewer.UserId);
                }
                ReviewAssistantOptions.Instance.RecentReviewersOptions.Reviewers.Add(new UserGroup(reviewerIds));
            }
        }

        public void AddUsersGroup(List<User> users)
        {
            // Pending participant edits are canceled first, then each user is added and applied
            // unless a reviewer with the same user id already exists, so duplicates are skipped.
            CancelEditParticipants();
            foreach (User u in users)
            {
                if (this.Review.Editable.Reviewers.FindIndex(a => a.User != null && a.User.Id == u.Id) < 0)
                    AddAndApplyNewParticipant(u);
            }
        }

        public override void ReplaceUser(User oldUser, User newUser)
        {
            var user = oldUser;
            // A null old user, or a review that has not been saved yet, takes the base replacement
            // path without raising ParticipantReplacing.
            if (user == null || this.Review.IsNew)
            {
                base.ReplaceUser(user, newUser);
                return;
            }
            if (this.participantReplacing != null)
                this.participantReplacing(this, new ParamEventArgs<Guid, Guid>(user.Id, newUser.Id));

            // Every reviewer entry with the old user's id is removed before the new user is added
            // and applied.
            EditableParticipants.RemoveAll(a => a.UserId == user.Id);
            AddAndApplyNewParticipant(newUser);
        }

        /// <summary>
        /// Title depends on the reviewer count, so it is re-notified together with Review after the
        /// base refresh.
        /// </summary>
        internal override void RefreshParticipants()
        {
            base.RefreshParticipants();
            this.OnPropertyChanged("Review");
            this.OnPropertyChanged("Title");
        }

        protected override ReviewerViewModel CreateViewModel(Reviewer model, bool canModifyEntity)
        {
            return new ReviewerViewModel(this, model, canModifyEntity);
        }
    }
}
