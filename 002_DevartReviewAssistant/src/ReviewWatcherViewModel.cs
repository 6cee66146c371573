/*
 * Presents a single watcher in the review's user list and adds nothing beyond the shared user view
 * model base.
 */
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant
{
  public class ReviewWatcherViewModel : ReviewUserViewModel<Watcher>
  {
    public ReviewWatcherViewModel(IMultiUsersViewModel usersViewModel, Watcher watcher, bool canModifyEntity) : base(usersViewModel, watcher, canModifyEntity)
    {
    }

  }
}
