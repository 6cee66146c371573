/*
 * Lists one project's repositories as RepositoryViewModel items and rebuilds the list whenever the
 * project's repository collection raises Changed. Ids of repositories added here are remembered so
 * their view models are created as new, and new ones sort after saved ones. A local dirty flag set
 * by collection changes combines with the base dirty state until ClearChangedFlag resets it.
 * Validation adds the repository validator's messages to Errors once base checks pass.
 * SaveAsDefault and ResetToDefaultsCommand control whether working directories become the stored
 * defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Resources;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant {
  public class RepositoriesViewModel : EntityListViewModel<Repository> {
    private readonly Project _project;

    private bool _isDirty;
    /// <summary>
    /// Ids of repositories added through AddNewEntity. This class only adds to the list, so those
    /// repositories stay new for the lifetime of this view model.
    /// </summary>
    private List<Guid> _newItemIDs;
    private ICommand _resetToDefaultsCommand;
    private bool _saveAsDefault;
    private bool _isNew;

    /// <summary>
    /// Throws on a null project, subscribes to its repository collection and builds the item list
    /// immediately.
    /// </summary>
    public RepositoriesViewModel(Project project, bool isNew) {
      if (project == null) {
        throw new ArgumentNullException("project");
      }

      _newItemIDs = new List<Guid>();
      _project = project;
      _isNew = isNew;
      project.Repositories.Changed += OnRepositoriesChanged;
      Update();
    }

    public override bool CanAddNewEntity {
      get { return AccessHelper.CanModifyProject(_project); }
    }

    public override bool NewEntityAllowed {
      get { return CanAddNewEntity; }
    }

    public override bool IsDirty {
      // True after any collection change until ClearChangedFlag, or whenever the base reports
      // dirty.
      get { return _isDirty || base.IsDirty; }
    }

    public bool SaveAsDefault {
      get { return _saveAsDefault; }

      set {
        // OnChanged and PropertyChanged fire only on an actual change.
        if (_saveAsDefault != value) {
          _saveAsDefault = value;
          OnChanged();
          OnPropertyChanged("SaveAsDefault");
        }
      }
    }

    public bool IsResetToDefaultVisible {
      get {
        // Hidden for a new project. Otherwise it is shown when any saved repository is dirty or
        // its working directory differs from its default path. New repositories are ignored.
        if (IsNew) {
          return false;
        }

        foreach (RepositoryViewModel repositoryViewModel in Entities) {
          if (!repositoryViewModel.IsNew) {
            if (repositoryViewModel.IsDirty || !PathHelper.PathsAreEqual(repositoryViewModel.Entity.DefaultWorkingDirectory, repositoryViewModel.WorkingDirectory)) {
              return true;
            }
          }
        }

        return false;
      }
    }

    public bool CanSaveAsDefault {
      get {

        // Admin and users with Administer role can save wdir as default
        if (!_isNew && Storage.Instance.CurrentUser != null) {
          if (Storage.Instance.CurrentUser.IsAdmin) {
            return true;
          }

          foreach (ProjectUser projectUser in _project.Users) {
            if (projectUser.User.Id == Storage.Instance.CurrentUser.Id) {
              if (ProjectAccessHelper.CanModifyProject(projectUser.Role)) {
                return true;
              }
            }
          }
        }

        return false;
      }
    }

    public bool IsNew {
      get { return _isNew; }
    }

    public ICommand ResetToDefaultsCommand {
      get {
        if (_resetToDefaultsCommand == null) {
          // Always executable. It resets every repository and clears SaveAsDefault.
          _resetToDefaultsCommand = new DelegateCommand(() => true, () => {
                                                                      foreach (RepositoryViewModel repositoryViewModel in Entities) {
                                                                        repositoryViewModel.ResetToDefaults();
                                                                      }
                                                                      SaveAsDefault = false;
                                                                    });
        }
        return _resetToDefaultsCommand;
      }
    }

    public override void AddNewEntity() {
      Repository newRepository = CreateEntity();
      // The id is recorded before the repository joins the project, so any rebuild caused by the
      // addition already finds it in the list and creates it as new.
      _newItemIDs.Add(newRepository.Id);
      _project.Repositories.Add(newRepository);
    }

    public override bool Validate() {
      bool isValid = base.Validate();

      // The repository validator runs only when base validation left no errors, and it receives
      // the entities behind the current view models. The result is false if the validator fails or
      // any error exists.
      if (Errors.Count == 0) {
        IEnumerable<Repository> repositories = Entities.Select(vm => vm.Entity);
        IList<string> message;

        isValid &= Store.RepositoryValidatorService.Validate(repositories.ToArray(), out message);

        if (message != null) {
          foreach (string s in message) {
            Errors.Add(new EntityViewModelError(s));
          }
        }
      }

      isValid &= Errors.Count == 0;
      return isValid;
    }

    internal void ClearChangedFlag() {
      _isDirty = false;
    }

    protected override IEnumerable<Repository> GetEntities() {
      return _project.Repositories;
    }

    protected override void FillViewModels(IList<EntityViewModel<Repository>> collection) {
      base.FillViewModels(collection);
      // Sort repository list
      (collection as List<EntityViewModel<Repository>>).Sort((a, b) => {
        RepositoryViewModel ra = a as RepositoryViewModel;
        RepositoryViewModel rb = b as RepositoryViewModel;

        if (ra.IsNew && !rb.IsNew) { return 1; }
        if (!ra.IsNew && rb.IsNew) { return -1; }

        if (!ra.IsNew && !rb.IsNew) {
          return ra.Description.CompareTo(rb.Description);
        }
        return 0;
      });
    }

    protected override EntityViewModel<Repository> CreateViewModel(Repository repository) {
      // A repository counts as new only if its id was recorded by AddNewEntity.
      bool isNew = _newItemIDs.Any(id => id == repository.Id);
      RepositoryViewModel repositoryViewModel = new RepositoryViewModel(this, repository, isNew);
      // Listen to model
      repositoryViewModel.Changed.AddHandler(this, (a, b) => OnChanged());
      return repositoryViewModel;
    }

    protected override void OnChanged() {
      base.OnChanged();
      // A null property name signals that all properties changed, so derived flags such as
      // IsResetToDefaultVisible re-evaluate.
      OnPropertyChanged(null);
    }

    protected Repository CreateEntity() {
      // Each new repository gets a fresh id and starts with an Unknown type.
      return new Repository() { Id = Guid.NewGuid(), Project = _project, Info = { Type = RepositoryType.Unknown } };
    }

    private void OnRepositoriesChanged(object sender, EventArgs e) {
      // Marks the list dirty, rebuilds the items from the project, then notifies listeners.
      _isDirty = true;
      // Update Entity list
      Update();
      OnChanged();
    }
  }
}
