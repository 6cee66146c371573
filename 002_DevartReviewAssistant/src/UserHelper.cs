/*
 * Helpers for picking users. They build WPF collection views for selection lists, copy integration
 * data onto a user, match free-text names to project members, and compute the license user limit.
 * CreateCollectionView turns lazy user sequences into views: it drops deleted users, sorts by full
 * name and keeps the selected user current. Name matching ranks project members by email, full
 * name and login name through GetUserScore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant
{
  public static class UserHelper
  {
    private const int TrialLicenseMaxUsers = 3;

    public static bool IsFixedAdminProjectMember 
    {
      get
      {
        return Storage.Instance.Projects.Items.Any(project =>
          !project.IsDeleted && project.Users.Any(user =>
            !user.IsDeleted && user.UserId == GuidHelper.FixedAdminId));
      }
    }

    /// <summary>
    /// Without canModify, only the user whose id matches currentUser is offered.
    /// </summary>
    public static CollectionView GetAllUsers(User currentUser, bool canModify)
    {
      return CreateCollectionView(currentUser, IterateAllUsers(canModify, currentUser));
    }

    public static CollectionView GetUsers(
      Guid projectId, User selectedUser, Func<ProjectUser, bool> roleMatch)
    {
      return CreateCollectionView(selectedUser, IterateProjectUsers(projectId, roleMatch));
    }

    /// <summary>
    /// Expects a view built by this class, whose items are UserPresentationViewModel; returns null
    /// when nothing is current.
    /// </summary>
    public static User GetCurrentUser(CollectionView collectionView)
    {
      if (collectionView.CurrentItem != null)
        return ((UserPresentationViewModel) collectionView.CurrentItem).Item;
      else
        return null;
    }

    public static void UpdateUser(User user, IntegrationUser integrationUser)
    {
      // The finally makes EndUpdate run even if a setter throws. Password and initials are always
      // cleared, while full name and email are overwritten only by non-empty integration values.
      user.BeginUpdate();
      try
      {
        user.Name = integrationUser.ShortLogOn;
        user.Password = string.Empty;
        user.Initials = string.Empty;
        if (!string.IsNullOrEmpty(integrationUser.FullName))
          user.FullName = integrationUser.FullName;
        if (!string.IsNullOrEmpty(integrationUser.Mail))
          user.Email = integrationUser.Mail;
      }
      finally
      {
        user.EndUpdate();
      }
    }

    /// <summary>
    /// Names without a match are skipped, and a user matched by several names is added once.
    /// </summary>
    public static List<User> GuessUsers(Project project, IEnumerable<string> names, bool includeViewers = false)
    {
      List<User> users = new List<User>();
      foreach (string name in names)
      {
        User user = GuessUser(project, name, includeViewers);
        if (user != null && !users.Contains(user))
          users.Add(user);
      }
      return users;
    }

    /// <summary>
    /// Starts at the trial limit of 3, takes the largest user count among unexpired licenses, then
    /// adds one seat when the fixed admin is not a project member. For example, licenses for 5 and
    /// 10 users with the 10 expired give 5, or 6 without the admin membership.
    /// </summary>
    public static int GetMaxUsersByLicense()
    {
      int maxUsers = TrialLicenseMaxUsers;
      foreach (LicenseInfo licenseInfo in Storage.Instance.LicensesInfo)
      {
        if (!licenseInfo.IsExpired && maxUsers < licenseInfo.UserCount)
        {
          maxUsers = licenseInfo.UserCount;
        }
      }
      if (!IsFixedAdminProjectMember && maxUsers < int.MaxValue)
        maxUsers++;
      return maxUsers;
    }

    public static User GuessUser(Project project, string name, bool includeViewers)
    {
      if (project == null || name == null)
        return null;
      name = name.Trim();
      if (name.Length == 0)
        return null;
      string shortName = DomainUtils.GetShortUserName(name);
      // The short form is used only as a fallback when it differs from the trimmed input.
      if (shortName == name)
        shortName = null;
      int bestScore = 0;
      User bestUser = null;
      foreach (ProjectUser projectUser in project.Users)
      {
        if (!includeViewers && projectUser.Role == ProjectRole.Viewer)
          continue;
        // Scaling by 10 makes any full-input match outrank every short-name match: a
        // case-insensitive full-name hit scores 900, while the best short-name hit scores 105. On
        // a tie the earlier member wins, because only a strictly higher score replaces bestUser.
        int score = GetUserScore(projectUser, name) * 10;
        if (score == 0 && shortName != null)
          score = GetUserScore(projectUser, shortName);
        if (score > bestScore)
        {
          bestScore = score;
          bestUser = projectUser.User;
        }
      }
      return bestUser;
    }

    private static IEnumerable<User> IterateProjectUsers(Guid projectId, Func<ProjectUser, bool> roleMatch)
    {
      Project project = Storage.Instance.Projects.GetItemById(projectId);
      if (project == null)
        yield break;
      foreach (ProjectUser projectUser in project.Users)
      {
        if (roleMatch(projectUser))
          yield return projectUser.User;
      }
    }

    private static IEnumerable<User> IterateAllUsers(bool canModify, User currentUser)
    {
      Guid currentUserId = currentUser == null ? Guid.Empty : currentUser.Id;
      foreach (User user in Storage.Instance.Users.Items)
      {
        if (canModify || user.Id == currentUserId)
          yield return user;
      }
    }

    private static CollectionView CreateCollectionView(User selectedUser, IEnumerable<User> users)
    {
      List<UserPresentationViewModel> list = new List<UserPresentationViewModel>();

      UserPresentationViewModel selectedVM = null;
      foreach (User user in users)
      {
        if (user.IsDeleted)
          continue;

        UserPresentationViewModel vm = new UserPresentationViewModel(user, false);
        list.Add(vm);
        
        if (selectedUser != null && user.Id == selectedUser.Id)
          selectedVM = vm;
      }
      // The list is sorted before the fallback insert, so a selected user missing from the
      // sequence sits at the top, marked excluded.
      list.Sort((first, second) => first.Item.FullName.CompareTo(second.Item.FullName));

      if (selectedVM == null && selectedUser != null)
      {
        selectedVM = new UserPresentationViewModel(selectedUser, true);
        list.Insert(0, selectedVM);
      }

      ListCollectionView view = new ListCollectionView(list);
      view.MoveCurrentTo(selectedVM);
      return view;
    }

    /// <summary>
    /// Email outranks full name, which outranks login name, and an exact-case match adds 5: for the
    /// name "ann", an email "ANN" scores 100 and "ann" scores 105.
    /// </summary>
    private static int GetUserScore(ProjectUser user, string name)
    {
      User u = user.User;
      if (string.Equals(u.Email, name, StringComparison.InvariantCultureIgnoreCase))
        return 100 + (u.Email == name ? 5 : 0);
      if (string.Equals(u.FullName, name, StringComparison.InvariantCultureIgnoreCase))
        return 90 + (u.FullName == name ? 5 : 0);
      if (string.Equals(u.Name, name, StringComparison.InvariantCultureIgnoreCase))
        return 80 + (u.Name == name ? 5 : 0);
      return 0;
    }
  }
}
