/*
 * Lists a review's assignees, drawing them from the editable review's Assignees collection and
 * wrapping each in a ReviewAssigneeViewModel owned by this list.
 */
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant
{
    /// <summary>
    /// ViewModel для работы со списком исполнителей ревью.
    /// </summary>
    public class ReviewAssigneesViewModel : ReviewMultiUsersViewModel<ReviewAssignee, ReviewAssigneeViewModel>
    {
        public ReviewAssigneesViewModel(ReviewViewModel review)
            : base(review)
        {
        }

        protected override ItemCollection<ReviewAssignee> EditableParticipants
        {
            get { return Review.Editable.Assignees; }
        }

        protected override ReviewAssigneeViewModel CreateViewModel(ReviewAssignee model, bool canModifyEntity)
        {
            // The owner passed is this list, so each row can refer back to it.
            return new ReviewAssigneeViewModel(this, model, canModifyEntity);
        }
    }
}
