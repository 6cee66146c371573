/*
 * Base for view models that list a review's participants. It listens to the edit copy's Changed
 * event and moves that subscription when EditableReplaced swaps copies. It also listens to Applied
 * and Canceled: a change or a cancel calls the derived RefreshParticipants, while an apply only
 * raises a change notice for "Participants". CanModifyParticipants gets the roles on the review
 * entity from AccessHelper and asks ReviewWorkflow whether they allow role changes.
 */
using System;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;


namespace Devart.ReviewAssistant
{
    public abstract class ReviewUsersViewModel : ViewModelBase
    {
        private readonly ReviewViewModel _review;


        public ReviewUsersViewModel(ReviewViewModel review)
        {
            _review = review;

            if (review.Editable != null)
                review.Editable.Changed.AddHandler(this, Review_Changed);

            review.EditableReplaced += Review_EditableReplaced;

            Review.Applied.AddHandler(this, Review_Applied);
            Review.Canceled.AddHandler(this, Review_Canceled);
        }


        public ReviewViewModel Review
        {
            get { return _review; }
        }


        private void Review_Changed(object sender, EventArgs e)
        {
            RefreshParticipants();
        }

        private void Review_Canceled(object sender, ParamEventArgs<Review> e)
        {
            RefreshParticipants();
        }

        private void Review_Applied(object sender, ParamEventArgs<Review> e)
        {
            OnPropertyChanged("Participants");
        }

        private void Review_EditableReplaced(object sender, ParamEventArgs<Review, Review> e)
        {
            // Param1 is the copy being replaced and Param2 the new one. Either may be null, so
            // each is checked before its handler is removed or added.
            Review e0 = e.Param1;
            Review e1 = e.Param2;

            if (e0 != null)
                e0.Changed.RemoveHandler(this, Review_Changed);

            if (e1 != null)
                e1.Changed.AddHandler(this, Review_Changed);
        }


        #region Participant Lists

        public bool CanModifyParticipants
        {
            get { return CanModifyReviewParticipant(); }
        }

        #endregion


        internal abstract void RefreshParticipants();

        protected bool CanModifyReviewParticipant()
        {
            ReviewerStatus? status;
            System.Collections.Generic.IList<ReviewRole> roles;
            AccessHelper.GetReviewRoles(Review.Entity, out roles, out status);

            return ReviewWorkflow.CanModifyUserRoles(roles);
        }
    }
}
