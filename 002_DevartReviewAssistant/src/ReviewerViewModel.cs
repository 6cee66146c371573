/*
 * Row view model for one reviewer; it adds the reviewer's status, read from the model, to the
 * generic user row.
 */
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant
{
    /// <summary>
    /// ViewModel для ревьюера.
    /// </summary>
    public class ReviewerViewModel : ReviewUserViewModel<Reviewer>
    {
        public ReviewerViewModel(IMultiUsersViewModel usersViewModel, Reviewer reviewer, bool canModifyEntity)
            : base(usersViewModel, reviewer, canModifyEntity)
        {
        }

        public ReviewerStatus StatusValue
        {
            get { return Model.Status; }
        }
    }
}
