/*
 * Wraps a Project for editing, exposing its name, workflow flags, member list and repositories,
 * and committing edits through the projects change context. The user and repository child view
 * models are created lazily from the editable copy. They forward their Changed events so the
 * project shows as modified, and they are dropped when the editable copy is replaced. Applying
 * first collects each repository's working directory, then commits the project if the user may
 * modify it. Only on success does it write the directory mappings to options, reset the child
 * lists and, for a new project, make it the current project filter. Removing a saved project asks
 * for confirmation and may reload storage afterwards.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Threading;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;
using Devart.ReviewAssistant.View;

namespace Devart.ReviewAssistant {
  public class ProjectViewModel : StorageEntityViewModel<Project>, ISelectableItem {
    private ProjectUsersViewModel _projectUsers;
    private RepositoriesViewModel _repositories;
    private ICommand _setAsCurrentCommand;

    public ProjectViewModel(Project project)
      : base(project) {
      // OnRemoving can cancel removal of a saved project. It is detached in Dispose.
      Removing.AddHandler(this, OnRemoving);
      Removed.AddHandler(this, (_, b) => {
        if (!IsNew) {
          Project removedEntity = b.Param;
          ProjectFilter projectFilter = ReviewAssistantOptions.Instance.FilterOptions.ProjectFilter;
          // After a saved project is removed, storage is reloaded when the filter is not a single
          // specified project, or when it names the removed project. Otherwise a reload happens
          // only when the removed project was writable and some remaining project is read-only.
          // For example, with the filter on project A, removing writable B while C is read-only
          // triggers a reload.
          if (projectFilter.FilterType != ProjectFilterType.Specified || projectFilter.ProjectId == removedEntity.Id) {
            Storage.Instance.GetData(true, true);
          } else {
            if (!removedEntity.IsReadOnly) {
              // The break after the first read-only project means GetData runs at most once.
              foreach (Project item in Storage.Instance.Projects.Items) {
                if (item.IsReadOnly) {
                  Storage.Instance.GetData(true, true);
                  break;
                }
              }
            }
          }
        }
      });
    }

    /// <summary>
    /// Both the base check and the project-specific access check on the editable copy must pass.
    /// </summary>
    public override bool CanModifyEntity {
      get { return base.CanModifyEntity && AccessHelper.CanModifyProject(Editable); }
    }

    public override bool CanRemoveEntity {
      get { return base.CanRemoveEntity && AccessHelper.CanRemoveProject(Editable); }
    }

    public string Name {
      get { return Editable.Name; }

      set { Editable.Name = value; }
    }

    /// <summary>
    /// True only when the filter type is Specified and its id matches. A filter that is not
    /// Specified makes this false for every project.
    /// </summary>
    public bool IsCurrentProject {
      get {
        ProjectFilter currentId = ReviewAssistantOptions.Instance.FilterOptions.ProjectFilter;
        return currentId.FilterType == ProjectFilterType.Specified && currentId.ProjectId == Editable.Id;
      }
    }

    public bool SimpleWorkflow {
      get { return Editable.SimpleWorkflow; }

      set { Editable.SimpleWorkflow = value; }
    }

    public bool AllowReviewWithoutReviewers {
      get { return Editable.AllowReviewWithoutReviewers; }

      set { Editable.AllowReviewWithoutReviewers = value; }
    }

    /// <summary>
    /// Built on first access from Editable. Its Changed event calls OnChanged, so edits to the
    /// member list mark the project as changed. OnEditableReplaced nulls the field so the next read
    /// binds to the new copy.
    /// </summary>
    public ProjectUsersViewModel Users {
      get {
        if (_projectUsers == null) {
          _projectUsers = new ProjectUsersViewModel(Editable);
          _projectUsers.Changed += (a, b) => OnChanged();
        }
        return _projectUsers;
      }
    }

    public RepositoriesViewModel Repositories {
      get {
        if (_repositories == null) {
          // IsNew is captured when the list is first built and keeps that value until the editable
          // copy is replaced.
          _repositories = new RepositoriesViewModel(Editable, IsNew);
          _repositories.Changed += (a, b) => OnChanged();
        }
        return _repositories;
      }
    }

    public ICommand SetAsCurrentCommand {
      get {
        if (_setAsCurrentCommand == null) {
          _setAsCurrentCommand = new DelegateCommand(DoSetAsCurrent);
        }
        return _setAsCurrentCommand;
      }
    }

    /// <summary>
    /// Returns false at once if the options change check fails, before any errors are gathered.
    /// Otherwise the result is false when base validation failed or when any name, user or
    /// repository error was added.
    /// </summary>
    public override bool Validate() {
      bool isValid = base.Validate();

      // Check if config files is modified
      if (!Storage.Instance.CheckAndResolveChanges(ChangeSource.Options, false, true, true)) {
        return false;
      }

      if (string.IsNullOrEmpty(Name)) {
        Errors.Add(new EntityViewModelError(Resources.Strings.ProjectNameEmptyError));
      }

      // Child errors are copied into this view model's Errors, so a single list reports problems
      // from the project, its users and its repositories.
      Users.Validate();
      foreach (EntityViewModelError error in Users.Errors) {
        Errors.Add(error);
      }

      Repositories.Validate();
      foreach (EntityViewModelError error in Repositories.Errors) {
        Errors.Add(error);
      }

      isValid &= Errors.Count == 0;
      return isValid;
    }

    /// <summary>
    /// Matches by id only; a null entity never matches.
    /// </summary>
    public override bool ContainEntity(Project entity) {
      if (entity == null) {
        return false;
      }
      return Entity.Id == entity.Id;
    }

    protected override void Dispose(bool disposing) {
      Removing.RemoveHandler(this, OnRemoving);
      base.Dispose(disposing);
    }

    /// <summary>
    /// Dropping the cached child view models forces Users and Repositories to be rebuilt against
    /// the replaced editable project.
    /// </summary>
    protected override void OnEditableReplaced(ParamEventArgs<Project, Project> eventArgs) {
      base.OnEditableReplaced(eventArgs);
      _repositories = null;
      _projectUsers = null;
    }

    protected override StorageChangeContext GetParentChangeContext() {
      return ChangeContexts.Projects.StorageContext;
    }

    protected override ItemsChangeContext<Project> GetChangeContext(StorageChangeContext storageChangeContext) {
      return storageChangeContext.Projects;
    }

    protected override OperationResult ApplyEntity() {
      // Taken before the commit, and used afterwards to decide whether the project becomes
      // current.
      bool isItemNew = ChangeContexts.Projects.IsItemNew(Entity.Id);

      OperationResult result = OperationResult.Ok;

      #region processing repositories
      // Maps each repository id to its custom working directory, or to null when it follows the
      // default. These entries are written to the directory mapping options only after a
      // successful commit.
      Dictionary<Guid, string> wdirDictionary = new Dictionary<Guid, string>();
      foreach (RepositoryViewModel repositoryViewModel in Repositories.Entities) {
        repositoryViewModel.CheckDescription();
        if (CanModifyEntity) {
          // A repository's directory becomes its stored default when SaveAsDefault is set, or when
          // the repository is new and has a non-empty directory. It then stops using a custom
          // directory, so its map entry is null.
          bool saveAsDefault = Repositories.SaveAsDefault || (repositoryViewModel.IsNew && !string.IsNullOrEmpty(repositoryViewModel.WorkingDirectory));

          if (saveAsDefault) {
            repositoryViewModel.Entity.DefaultWorkingDirectory = repositoryViewModel.WorkingDirectory;
            repositoryViewModel.UseCustomWorkingDirectory = false;
          }
        }
        // Dictionary.Add throws if two view models carry the same repository id.
        wdirDictionary.Add(repositoryViewModel.Entity.Id, repositoryViewModel.UseCustomWorkingDirectory ? repositoryViewModel.WorkingDirectory : null);
      }
      #endregion

      // Without modify rights nothing is committed and result stays Ok. Only the local directory
      // mappings and child state are then updated.
      if (CanModifyEntity) {
        result = ChangeContext.CommitItem(Editable);
      }

      if (result.IsOk) {
        #region set working directories
        DirectoryMappingOptions mappingOptions = ReviewAssistantOptions.Instance.DirectoryMappingOptions;
        // The finally block ensures EndUpdate runs even if a SetDirectoryMapping call throws.
        mappingOptions.BeginUpdate();
        try {
          foreach (KeyValuePair<Guid, string> item in wdirDictionary) {
            ReviewAssistantOptions.Instance.DirectoryMappingOptions.SetDirectoryMapping(item.Key, item.Value);
          }
        } finally {
          mappingOptions.EndUpdate();
        }

        // Set working directory to repositories to prevent displaying wrong wdir irrespective of saving in options
        foreach (Repository repository in Entity.Repositories) {
          string wdir;
          if (wdirDictionary.TryGetValue(repository.Id, out wdir)) {
            // A null entry means the repository follows its default, so custom use is switched
            // off; otherwise the custom path is copied back. Repositories without an entry are
            // left unchanged.
            if (wdir == null) {
              repository.UseCustomWorkingDirectory = false;
            } else {
              repository.WorkingDirectory = wdir;
            }
          }
        }
        #endregion

        // Runs only after a successful commit, clearing pending user changes and the repositories'
        // dirty flag and reloading both lists.
        Cleanup();

        // If new project created, then set this project as current
        if (isItemNew) {
          // Posted to the dispatcher rather than run inline, so the filter change happens after
          // this method has returned.
          SafeInvoker.BeginInvoke(new Action(DoSetAsCurrent), DispatcherPriority.DataBind);
        }
      }

      // Runs whether or not the commit succeeded, so bound properties refresh either way.
      UpdateAllProperties();
      return result;
    }

    protected override bool CancelEntity() {
      // Child state is reset only when the base cancel succeeded.
      bool result = base.CancelEntity();
      if (!result) {
        return false;
      }
      Cleanup();
      return true;
    }

    private void Cleanup() {
      Users.ClearPendingChanges();
      Users.Update();
      Repositories.ClearChangedFlag();
      Repositories.Update();
    }

    private void OnRemoving(object sender, CancelParamEventArgs<Project> e) {
      // New projects are removed without a prompt. For saved ones, removal is cancelled if the
      // user declines; the options change check runs only after the user agrees.
      if (!IsNew) {
        e.Cancel =
          !MessageWindow.ShowPromptYesNo(Resources.Strings.RemoveUserQuestion) ||
          !Storage.Instance.CheckAndResolveChanges(ChangeSource.Options, false, false, true);
      }
    }

    /// <summary>
    /// Replacing the filter with one naming this project makes IsCurrentProject true for it and
    /// false for all others.
    /// </summary>
    private void DoSetAsCurrent() {
      ReviewAssistantOptions.Instance.FilterOptions.ProjectFilter = new ProjectFilter(Entity.Id);
    }

    /// <summary>
    /// Reads the committed Entity rather than Editable, so lists show the saved name until changes
    /// are applied.
    /// </summary>
    public string ListItemName {
      get { return Entity.Name; }
    }

    public ISelectableItemIdentifier ListItemId {
      get { return new GuidSelectableItemIdentifier(Entity.Id); }
    }
  }
}
