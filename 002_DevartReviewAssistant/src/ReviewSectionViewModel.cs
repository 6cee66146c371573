/*
 * Base for the collapsible sections of a review view. Each section is keyed by an id and a section
 * type, and its expanded state is read from and written back to the shared ViewStateTracker, so a
 * new instance for the same section restores it. IsDirty reads and writes the owning review view
 * model's flag.
 */
using System;
using Devart.ReviewAssistant.Store;
using Devart.ReviewAssistant.View;

namespace Devart.ReviewAssistant
{
    public abstract class ReviewSectionViewModel : ViewModelBase
    {
        private readonly ReviewViewModel reviewViewModel;
        private readonly Guid sectionId;
        private readonly ReviewViewEntityType sectionType;
        private bool isExpanded;

        protected ReviewSectionViewModel(ReviewViewModel review, Guid? innerEntityId, ReviewViewEntityType entityType)
        {
            if (review == null)
                throw new ArgumentNullException("review");

            this.reviewViewModel = review;
            this.sectionType = entityType;

            // Sections without an inner entity use the review's id, so their state is keyed by the
            // review id together with the section type.
            this.sectionId = innerEntityId == null ? review.Editable.Id : innerEntityId.Value;

            // The stored state is applied without a property notification. Because isExpanded
            // starts false, a stored true value still passes through SetExpanded, is written back
            // to the tracker and reaches OnExpandedChanged.
            SetExpanded(ViewStateTracker.GetInstance().IsEntityEnabled(this.sectionId, this.sectionType), false);
        }

        public ReviewViewModel Review
        {
            get { return this.reviewViewModel; }
        }

        public bool IsDirty
        {
            get { return this.reviewViewModel.IsDirty; }
            set { this.reviewViewModel.IsDirty = value; }
        }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set { this.SetExpanded(value, true); }
        }

        /// <summary>
        /// Hook for derived sections; SetExpanded calls it only when the value actually changes.
        /// </summary>
        internal virtual void OnExpandedChanged(bool value)
        {
        }

        private void SetExpanded(bool value, bool notify)
        {
            // Setting the current value again does nothing, so neither the tracker nor the hook is
            // touched.
            if (isExpanded != value)
            {
                isExpanded = value;
                ViewStateTracker.GetInstance().SetEntityToggle(sectionId, sectionType, value);
                this.OnPropertyChanged("IsExpanded", notify);
                this.OnExpandedChanged(value);
            }
        }
    }
}
