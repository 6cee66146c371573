/*
 * Presents a stored user group as a drop-down item. Text lists the members' full names, sorted and
 * joined with commas, and Execute passes the same members to the IRecentUsers instance given at
 * construction. Members are looked up by id in storage on every call, so ids with no stored user
 * are left out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;
using Devart.ReviewAssistant.View;

namespace Devart.ReviewAssistant
{
  public class UserGroupViewModel : IDropDownItem
  {
    private Models.UserGroup myUsers;
    private IRecentUsers myReviewParticipantsViewModel;

    public UserGroupViewModel(Models.UserGroup users, IRecentUsers reviewParticipantsViewModel)
    {
      myUsers = users;
      myReviewParticipantsViewModel = reviewParticipantsViewModel;
    }

    /// <summary>
    /// Add and remove are empty, so handlers are never kept and Changed is never raised.
    /// </summary>
    event EventHandler IDropDownItem.Changed
    {
      add
      {
      }
      remove
      {
      }
    }

    public string Text
    {
      get
      {
        List<string> names = new List<string>();
        foreach(User user in GetUsers())
        {
          names.Add(user.FullName);
        }
        names.Sort();
        return string.Join(", ", names.ToArray());
      }
    }

    public string AlternativeText
    {
      get
      {
        return string.Empty;
      }
    }

    public bool IsEnabled
    {
      get
      {
        return true;
      }
    }

    public bool IsVisible
    {
      get
      {
        return true;
      }
    }

    public void Execute()
    {
      myReviewParticipantsViewModel.AddUsersGroup(GetUsers());
    }

    private List<User> GetUsers()
    {
      List<User> users = new List<User>();
      foreach(Guid userId in myUsers.Users)
      {
        User user = Storage.Instance.Users.GetItemById(userId);
        if (user != null)
          users.Add(user);
      }
      return users;
    }
  }
}
