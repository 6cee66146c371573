/*
 * Manages the review's watcher list and offers up to five saved watcher groups for quick reuse. A
 * user can be a watcher only when they are not already an assignee, reviewer or moderator of the
 * edited review, and that one check filters both the user picker and the recent groups. The recent
 * group list is built on first read and cached. Whenever the recent watchers options change, the
 * cache is dropped and change notifications are raised so the view reads the list again.
 * SaveRecentUsers records the current watchers as a new group, but only for a new review.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Resources;
using Devart.ReviewAssistant.Store;
using Devart.ReviewAssistant.View;

namespace Devart.ReviewAssistant
{
  public class ReviewWatchersViewModel : ReviewMultiUsersViewModel<Watcher, ReviewWatcherViewModel>, IRecentUsers
  {
    /// <summary>
    /// Null means the list has not been built yet, so the next read of RecentParticipants rebuilds
    /// it.
    /// </summary>
    private List<IDropDownItem> _recentParticipantsCache;

    public ReviewWatchersViewModel(ReviewViewModel review)
      : base(review)
    {
      ReviewAssistantOptions.Instance.RecentWatchersOptions.Changed.AddHandler(this, (a, b) =>
        {
          // The cache is cleared before refreshing so that the RecentParticipants notification
          // raised by RefreshParticipants makes the view read a rebuilt list.
          _recentParticipantsCache = null;
          RefreshParticipants();
        });
    }

    public string Title
    {
      get { return EditableParticipants.Count > 0 ? Strings.Review_MultiUsers_Watchers_Items : Strings.Review_MultiUsers_Watchers; }
    }

    public List<IDropDownItem> RecentParticipants
    {
      get
      {
        if (_recentParticipantsCache == null)
        {
          _recentParticipantsCache = new List<IDropDownItem>();
          // When roles cannot be changed, an empty list is cached and stays empty until the
          // options change again.
          if (!Review.CanModifyUserRoles)
            return _recentParticipantsCache;
          var project = Review.Editable.Project;
          var createIsAbleFunc = CreateIsAbleFunc();
          foreach (var watchers in ReviewAssistantOptions.Instance.RecentWatchersOptions.Watchers)
          {
            var isAble = true;
            foreach (var userId in watchers.Users)
            {
              var user = project.Users.GetProjectUser(userId);
              // A whole group is skipped if any member is missing from the project, is only a
              // viewer, or already holds another role in this review; for example, a three-user
              // group with one reviewer is not offered.
              if (user == null || user.Role == ProjectRole.Viewer || !createIsAbleFunc(user.UserId))
              {
                isAble = false;
                break;
              }
            }
            if (isAble)
              _recentParticipantsCache.Add(new UserGroupViewModel(watchers, this));
            // Groups are taken in stored order and capped at five, so later groups are dropped
            // once five eligible ones are found.
            if (_recentParticipantsCache.Count >= 5)
              break;
          }
        }
        return _recentParticipantsCache;
      }
    }

    protected override ItemCollection<Watcher> EditableParticipants
    {
      get { return Review.Editable.Watchers; }
    }

    public void AddUsersGroup(List<User> users)
    {
      // Any pending participant edit is cancelled first, and users who are already watchers are
      // left out.
      CancelEditParticipants();
      foreach (var user in users)
      {
        if (Review.Editable.Watchers.FindIndex(a => a.User.Id == user.Id) < 0)
          AddAndApplyNewParticipant(user);
      }
    }

    public void SaveRecentUsers()
    {
      // An empty watcher list or an existing review adds no group.
      if (Review.IsNew && Review.Editable.Watchers.Count > 0)
      {
        var usersId = new List<Guid>();
        foreach (var watcher in Review.Editable.Watchers)
          usersId.Add(watcher.UserId);
        ReviewAssistantOptions.Instance.RecentWatchersOptions.Watchers.Add(new UserGroup(usersId));
      }
    }

    public override Predicate<object> GetUsersFilter()
    {
      return a =>
        {
          var vm = a as UserPresentationViewModel;
          // The eligibility check is created on each call, so it uses the current assignees,
          // reviewers and moderator rather than those present when the filter was made.
          return vm != null && vm.Item != null && CreateIsAbleFunc()(vm.Item.Id);
        };
    }

    internal override void RefreshParticipants()
    {
      base.RefreshParticipants();
      OnPropertyChanged("RecentParticipants");
      OnPropertyChanged("Title");
    }

    protected override ReviewWatcherViewModel CreateViewModel(Watcher model, bool canModifyEntity)
    {
      return new ReviewWatcherViewModel(this, model, canModifyEntity);
    }

    private Func<Guid, bool> CreateIsAbleFunc()
    {
      return a =>
        {
          // Returns true only when the user is in neither role list and is not the moderator.
          if (!Review.Editable.Assignees.Any(b => b.UserId == a) &&
            !Review.Editable.Reviewers.Any(b => b.UserId == a) &&
               Review.Editable.ModeratorId != a)
            return true;
          return false;
        };
    }
  }
}
