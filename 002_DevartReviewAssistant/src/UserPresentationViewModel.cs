/*
 * Wraps a user for selection lists; Description builds the display text from the full name plus
 * status markers.
 */
using System;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant
{
  public class UserPresentationViewModel : ModelPresentationViewModel<User>
  {
    private readonly bool _isExcluded;
    private readonly bool _isCurrentUser;

    public UserPresentationViewModel(User user, bool isExcluded) : this(user, isExcluded, false)
    {
    }

    /// <summary>
    /// Конструктор класса UserPresentationViewModel
    /// </summary>
    public UserPresentationViewModel(User user, bool isExcluded, bool isCurrentUser) : base(user)
    {
      _isExcluded = isExcluded;
      _isCurrentUser = isCurrentUser;
    }

    public override String Description
    {
      get
      {
        // A current user gets a "* " prefix, and " (Deleted)" takes precedence over " (Excluded)".
        if (Item == null)
          return "N/A";
        String fullName = Item.FullName;
        if (_isCurrentUser)
          fullName = "* " + fullName;
        if (Item.IsDeleted)
          fullName += " (Deleted)";
        else
          if (_isExcluded)
            fullName += " (Excluded)";
        return fullName;
      }
    }
  }
}
