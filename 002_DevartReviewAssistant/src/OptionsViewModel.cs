/*
 * Hosts the options dialog's child pages and coordinates their unsaved edits as one unit. The
 * constructor builds each page with this instance as parent, registers itself as a global service,
 * and subscribes to storage and dirty-flag events. Storage updates re-raise the tab-permission and
 * login properties, and dirty changes re-raise IsDirty. The Apply and Cancel commands, and the
 * change item offered when storage asks for pending changes, all go through ApplyChanges.
 * ApplyChanges commits or reverts the pages in a fixed order and stops at the first page that
 * stays dirty.
 */
using System;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;
using Storage = Devart.ReviewAssistant.Store.Storage;

namespace Devart.ReviewAssistant
{
  public class OptionsViewModel : ViewModelBase
  {
    DelegateCommand applyCommand;
    DelegateCommand cancelCommand;
    /// <summary>
    /// Raised with the page whose apply or revert left it dirty.
    /// </summary>
    ParamEventHandler<ViewModelBase> activateTabOnError;
    ConnectionViewModel connection;
    AccountViewModel account;
    UsersViewModel users;
    ProjectsViewModel projects;
    LicensesViewModel licences;
    VersionControlViewModel versionControl;
    DiffToolViewModel diffTool;

    public event ParamEventHandler<ViewModelBase> ActivateTabOnError
    {
      add { activateTabOnError += value; }
      remove { activateTabOnError -= value; }
    }

    public OptionsViewModel()
    {
      this.Connection = new ConnectionViewModel(this);
      this.Account = new AccountViewModel(this);
      this.Users = new UsersViewModel(this);
      this.Projects = new ProjectsViewModel(this);
      this.Licenses = new LicensesViewModel(this);
      this.VersionControl = new VersionControlViewModel(this);
      this.DiffTool = new DiffToolViewModel(this);

      GlobalServiceProvider.AddService(this);

      Storage.Instance.Updated.AddHandler<OptionsViewModel>(this, OnStorageUpdated);
      Storage.Instance.Users.Changed.AddHandler<OptionsViewModel>(this, OnUsersChanged);
      // Users and Projects expose plain events, while the other pages take handlers registered
      // with this owner; both kinds feed OnFlagChanged.
      this.Users.IsDirtyChanged += OnFlagChanged;
      this.Account.IsDirtyChanged.AddHandler<OptionsViewModel>(this, OnFlagChanged);
      this.Projects.IsDirtyChanged += OnFlagChanged;
      this.VersionControl.IsDirtyChanged.AddHandler<OptionsViewModel>(this, OnFlagChanged);
      this.DiffTool.IsDirtyChanged.AddHandler<OptionsViewModel>(this, OnFlagChanged);

      Storage.Instance.GetChanges += StorageGetChanges;
    }

    /// <summary>
    /// Detaches the three subscriptions made on the shared Storage instance, so storage stops
    /// calling into this view model.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      Storage.Instance.Updated.RemoveHandler<OptionsViewModel>(this, OnStorageUpdated);
      Storage.Instance.Users.Changed.RemoveHandler<OptionsViewModel>(this, OnUsersChanged);
      Storage.Instance.GetChanges -= StorageGetChanges;
      base.Dispose(disposing);
    }

    /// <summary>
    /// Answers a storage request for pending edits. It writes one line per dirty page and, if any
    /// line was written, adds a single Options change item whose first callback applies every page
    /// and whose second reverts them. Example: with only Projects and Account dirty, the item text
    /// is "Projects changed" followed by "User info changed".
    /// </summary>
    protected void StorageGetChanges(object sender, ParamEventArgs<ChangeItemCollection> e)
    {
      var sb = new System.Text.StringBuilder();

      if (this.Projects.IsDirty)
      {
        sb.AppendLine("Projects changed");
      }

      if (this.Users.IsDirty)
      {
        sb.AppendLine("Users changed");
      }

      if (this.VersionControl.IsDirty)
      {
        sb.AppendLine("Version Control changed");
      }

      if (this.DiffTool.IsDirty)
      {
        sb.AppendLine("Diff Tool changed");
      }

      if (this.Account.IsDirty)
      {
        sb.AppendLine("User info changed");
      }

      if (sb.Length > 0)
      {
        e.Param.Add(new ChangeItem(ChangeSource.Options, sb.ToString(), (_) => ApplyChanges(true), () => ApplyChanges(false)));
      }
    }

    /// <summary>
    /// Authentication or storage contents changed, so tab availability and the login text are
    /// re-raised, and all delegate commands are refreshed.
    /// </summary>
    void OnStorageUpdated(object sender, EventArgs e)
    {
      OnPropertyChanged(() => IsAccountTabAllowed);
      OnPropertyChanged(() => IsUsersTabAllowed);
      OnPropertyChanged(() => IsProjectsTabAllowed);
      OnPropertyChanged(() => IsLicensesTabAllowed);
      OnPropertyChanged(() => CurrentLoginInfo);
      DelegateCommand.RefreshAll();
    }

    void OnUsersChanged(object sender, ItemChangesEventArgs<User> e)
    {
      OnPropertyChanged(() => IsUsersTabAllowed);
    }

    void OnFlagChanged(object sender, EventArgs e)
    {
      OnPropertyChanged(() => IsDirty);
    }

    public bool IsAccountTabAllowed
    {
      get
      {
        return Storage.Instance.IsAuthenticated;
      }
    }

    public bool IsUsersTabAllowed
    {
      get
      {
        return Storage.Instance.IsAuthenticated && AccessHelper.CanAddUser();
      }
    }

    /// <summary>
    /// True for an authenticated user with at least one loaded project, or for an administrator
    /// even when the project list is empty.
    /// </summary>
    public bool IsProjectsTabAllowed
    {
      get
      {
        return (Storage.Instance.IsAuthenticated && Storage.Instance.Projects.Items.Count > 0) || Storage.Instance.IsAdminAuthenticated;
      }
    }

    public bool IsLicensesTabAllowed
    {
      get
      {
        return Storage.Instance.IsAuthenticated;
      }
    }

    /// <summary>
    /// Covers five pages; Connection and Licenses do not contribute.
    /// </summary>
    public bool IsDirty
    {
      get
      {
        return this.Users.IsDirty || this.Account.IsDirty || this.Projects.IsDirty || this.VersionControl.IsDirty || this.DiffTool.IsDirty;
      }
    }

    public string CurrentLoginInfo
    {
      get
      {
        var user = Storage.Instance.CurrentUser;
        return user != null ? string.Format("Logged under user: {0}", user.FullName) : "Not connected";
      }
    }

    public ConnectionViewModel Connection
    {
      get { return connection; }
      private set { connection = value; }
    }

    public AccountViewModel Account
    {
      get { return account; }
      private set { account = value; }
    }

    public UsersViewModel Users
    {
      get { return users; }
      private set { users = value; }
    }

    public ProjectsViewModel Projects
    {
      get { return projects; }
      private set { projects = value; }
    }

    public LicensesViewModel Licenses
    {
      get { return licences; }
      private set { licences = value; }
    }

    public VersionControlViewModel VersionControl
    {
      get { return this.versionControl; }
      private set { this.versionControl = value; }
    }

    public DiffToolViewModel DiffTool
    {
      get { return this.diffTool; }
      private set { this.diffTool = value; }
    }

    /// <summary>
    /// Created on first access and then cached; the bool result of ApplyChanges is discarded here.
    /// </summary>
    public DelegateCommand ApplyCommand
    {
      get
      {
        if (applyCommand == null)
          applyCommand = new DelegateCommand(() => ApplyChanges(true));
        return applyCommand;
      }
    }

    public DelegateCommand CancelCommand
    {
      get
      {
        if (cancelCommand == null)
          cancelCommand = new DelegateCommand(() => ApplyChanges(false));
        return cancelCommand;
      }
    }

    /// <summary>
    /// Touches the model only when it is dirty, passing false to Apply or Cancel. If the model is
    /// still dirty afterwards, the step counts as failed: the tab is raised through
    /// ActivateTabOnError when one is given, and false is returned. A clean model returns true.
    /// </summary>
    bool Revert<TModel>(IStorageViewModel<TModel> viewModel, ViewModelBase tab, bool apply)
    {
      if (viewModel.IsDirty)
      {
        if (apply)
          viewModel.Apply(false);
        else
          viewModel.Cancel(false);

        if (viewModel.IsDirty)
        {
          if (tab != null)
            OnActivateTabOnError(tab);
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// List pages decide success themselves and report failing tabs through the callback they
    /// receive.
    /// </summary>
    bool Revert<EntityType>(StorageEntityListViewModel<EntityType> viewModel, bool apply) where EntityType : ModelBase<EntityType>, IRowInfoItem, IStorageContextHolder, new()
    {
      return apply
        ? viewModel.ApplyChanges(OnActivateTabOnError, false)
        : viewModel.RevertChanges(OnActivateTabOnError);
    }

    /// <summary>
    /// Order matters: Projects first, then the account's user when one is loaded, then Users,
    /// VersionControl and DiffTool. The first failure returns false and leaves later pages
    /// untouched. For example, if applying Users fails, VersionControl and DiffTool keep their
    /// pending edits.
    /// </summary>
    private bool ApplyChanges(bool apply)
    {
      if (!Revert(Projects, apply))
      {
        return false;
      }

      if (this.Account.User != null)
      {
				if (!Revert(this.Account.User, this.Account, apply))
				{
					return false;
				}
			}
      
      if (!Revert(Users, apply))
      {
        return false;
      }

      // A null tab means a failure here returns false without activating any tab.
      if (!Revert(VersionControl, null, apply))
      {
        return false;
      }

      if (!Revert(DiffTool, null, apply))
      {
        return false;
      }

      return true;
    }

    private void OnActivateTabOnError(ViewModelBase tab)
    {
      if (activateTabOnError != null)
        activateTabOnError(this, ParamEventArgs.From(tab));
    }
  }
}
