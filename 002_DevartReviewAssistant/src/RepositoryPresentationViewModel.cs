/*
 * Presents a repository as a drop-down entry that starts a new review or adds files, depending on
 * the flag given at construction. Executing it calls UpdateRepositoryRevisions on the review view
 * model with the repository id and that flag. The entry is enabled only while the review allows
 * modifying file items.
 */
using System;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.View;

namespace Devart.ReviewAssistant {
  public class RepositoryPresentationViewModel : ModelPresentationViewModel<Repository>, IDropDownItem {
    private ReviewViewModel _reviewViewModel;
    private bool _isUsedForAddFilesCommand;

    public RepositoryPresentationViewModel(Repository repository, ReviewViewModel reviewViewModel, bool isUsedForAddFilesCommand)
      : base(repository) {
      _reviewViewModel = reviewViewModel;
      _isUsedForAddFilesCommand = isUsedForAddFilesCommand;
    }

    #region Overrides of ModelPresentationViewModel<Repository>

    public override string Description {
      get {
        // Uses the last part of the working directory when the description is empty, and appends a
        // deleted marker for deleted repositories. A null item gives an empty string.
        if (Item != null) {
          string description = Item.Description;

          if (string.IsNullOrEmpty(description)) {
            description = Devart.Common.PathHelper.GetLastPart(Item.WorkingDirectory);
          }

          if (Item.IsDeleted) {
            description += Resources.Strings.RespositoryNameDeleted;
          }

          return description;
        }
        return string.Empty;
      }
    }

    #endregion

    #region Implementation of IDropDownItem

    string IDropDownItem.Text {
      get { return Description + Resources.Strings.DropDownListPostfixRepository; }
    }

    string IDropDownItem.AlternativeText {
      get {
        if (_isUsedForAddFilesCommand) {
          return Resources.Strings.CommandAddFiles;
        }
        return Resources.Strings.CommandNewReview;
      }
    }

    /// <summary>
    /// Subscriptions are ignored, so this entry never raises Changed.
    /// </summary>
    event EventHandler IDropDownItem.Changed {
      add { }
      remove { }
    }

    public bool IsEnabled {
      get { return _reviewViewModel.CanModifyFileItems; }
    }

    public bool IsVisible {
      get { return true; }
    }

    public void Execute() {
      _reviewViewModel.UpdateRepositoryRevisions(Item.Id, _isUsedForAddFilesCommand);
    }

    #endregion
  }
}
