/*
 * Row view model for one review assignee; all behaviour comes from the generic ReviewUserViewModel
 * base.
 */
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant
{
    /// <summary>
    /// ViewModel для исполнителя ревью.
    /// </summary>
    public class ReviewAssigneeViewModel : ReviewUserViewModel<ReviewAssignee>
    {
        public ReviewAssigneeViewModel(IMultiUsersViewModel usersViewModel, ReviewAssignee reviewAssignee, bool canModifyEntity)
            : base(usersViewModel, reviewAssignee, canModifyEntity)
        {
        }
    }
}
