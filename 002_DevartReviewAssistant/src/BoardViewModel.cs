/*
 * Root view model of the review board: it builds the toolbar, reviews, comments and layout child
 * view models, hands each a back reference to this object, and registers itself in the global
 * service provider. It keeps HasAccess in step with the storage's project data. It raises
 * IsEnabled notifications as storage updates start and finish, and re-raises the layout's
 * current-review visibility change as its own event. Commands are created on first read and reused
 * afterwards.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;
using Devart.ReviewAssistant.View;

namespace Devart.ReviewAssistant
{
  public class BoardViewModel : ViewModelBase
  {
    private readonly ToolbarViewModel toolbarViewModel;
    private readonly CommentsViewModel commentsViewModel;
    private readonly ReviewsViewModel reviewsViewModel;
    private readonly LayoutViewModel layoutViewModel;

    private bool hasAccess;
    private ICommand loginCommand;
    private ICommand optionsCommand;
    private ICommand collapseAllCommand;
    private EventHandler currentReviewVisibleChanged;
    /// <summary>
    /// Adds and removes handlers without a lock: the compare-exchange loop retries whenever another
    /// thread replaced the delegate between the read and the write, so a concurrent subscription is
    /// not lost.
    /// </summary>
    public event EventHandler CurrentReviewVisibleChanged {
      add {
        EventHandler handler;
        EventHandler eventHandler = currentReviewVisibleChanged;
        do {
          handler = eventHandler;
          var newHandler = (EventHandler)Delegate.Combine(handler, value);
          eventHandler = System.Threading.Interlocked.CompareExchange(ref currentReviewVisibleChanged, newHandler, handler);
        } while (eventHandler != handler);
      }
      remove {
        EventHandler handler;
        EventHandler eventHandler = currentReviewVisibleChanged;
        do {
          handler = eventHandler;
          var newHandler = (EventHandler)Delegate.Remove(handler, value);
          eventHandler = System.Threading.Interlocked.CompareExchange(ref currentReviewVisibleChanged, newHandler, handler);
        } while (eventHandler != handler);
      }
    }


    public BoardViewModel()
    {
      toolbarViewModel = new ToolbarViewModel(this);
      reviewsViewModel = new ReviewsViewModel(this);
      commentsViewModel = new CommentsViewModel(this);
      layoutViewModel = new LayoutViewModel(this);

      // The Update calls below go through the properties, which read the fields assigned above, so
      // the children must be created first.
      GlobalServiceProvider.AddService<BoardViewModel>(this);

      ReviewsViewModel.Update();
      CommentsViewModel.Update();
      UpdateHasAccess();

      // Both project notifications lead to UpdateHasAccess. Both storage update notifications lead
      // to an IsEnabled change notification, because IsEnabled is computed from Storage.IsInUpdate
      // rather than stored.
      layoutViewModel.CurrentReviewVisibleChanged += OnCurrentReviewVisibleChanged;
      Storage.Instance.Projects.DataChanged += ProjectsDataChanged;
      Storage.Instance.Projects.Changed.AddHandler(this, (sender, args) => UpdateHasAccess());
      Storage.Instance.Updated.AddHandler(this, (sender, args) => OnIsEnabledChanged());
      Storage.Instance.Updating.AddHandler(this, StorageUpdating);
    }

    public ICommand ShowReviewListCommand
    {
      get { return layoutViewModel.ShowReviewListCommand; }
    }

    public ToolbarViewModel ToolbarViewModel
    {
      get { return toolbarViewModel; }
    }

    public CommentsViewModel CommentsViewModel
    {
      get { return commentsViewModel; }
    }

    public ReviewsViewModel ReviewsViewModel
    {
      get { return reviewsViewModel; }
    }

    public LayoutViewModel LayoutViewModel
    {
      get { return layoutViewModel; }
    }

    public bool HasAccess
    {
      get { return hasAccess; }
      private set {
        if (value != hasAccess) {
          hasAccess = value;
          OnPropertyChanged("HasAccess");
        }
      }
    }

    /// <summary>
    /// False while the storage is in an update; with no backing field, bindings learn of changes
    /// only through OnIsEnabledChanged.
    /// </summary>
    public bool IsEnabled
    {
      get { return !Storage.Instance.IsInUpdate; }
    }

    public bool IsDirty
    {
      get { return CommentsViewModel.IsDirty || ReviewsViewModel.IsDirty; }
    }


    public ICommand LoginCommand
    {
      get {
        if (loginCommand == null) {
          loginCommand = new DelegateCommand(OnLogin);
        }
        return loginCommand;
      }
    }
    public ICommand OptionsCommand
    {
      get {
        if (optionsCommand == null) {
          optionsCommand = new DelegateCommand(
            () => ActionsManager.Get<ShowOptionsAction>().Execute(new object[] { typeof(ProjectsControl) }));
        }
        return optionsCommand;
      }
    }
    public ICommand CollapseAllCommand
    {
      get {
        if (collapseAllCommand == null) {
          collapseAllCommand = new DelegateCommand(CanCollapseAll, CollapseAll);
        }
        return collapseAllCommand;
      }
    }

    /// <summary>
    /// Enabled when at least one comment is listed or a review is loaded, even if nothing is
    /// currently expanded.
    /// </summary>
    private bool CanCollapseAll()
    {
      return CommentsViewModel != null && (CommentsViewModel.Entities.Count > 0 || CommentsViewModel.ReviewViewModel != null);
    }

    /// <summary>
    /// Collapses each comment, then the loaded review if it is expanded. Each collapse command
    /// receives CancelEventArgs; if a handler sets Cancel, the whole run stops at once, leaving
    /// earlier comments collapsed and the rest, including the review, untouched.
    /// </summary>
    private void CollapseAll()
    {
      foreach (StorageEntityViewModel<Comment> entity in CommentsViewModel.Entities) {
        var args = new CancelEventArgs(false);
        entity.CollapseCommand.Execute(args);
        if (args.Cancel) {
          return;
        }
        entity.IsExpanded = false;
      }

      var reviewViewModel = CommentsViewModel.ReviewViewModel;
      if (reviewViewModel != null && reviewViewModel.IsExpanded) {
        var args = new CancelEventArgs(false);
        CommentsViewModel.ReviewViewModel.CollapseCommand.Execute(args);
        if (args.Cancel) {
          return;
        }
        reviewViewModel.IsExpanded = false;
      }
    }

    /// <summary>
    /// Forwards the layout's event with this object as sender and null event data.
    /// </summary>
    private void OnCurrentReviewVisibleChanged(object sender, EventArgs e)
    {
      if (currentReviewVisibleChanged != null) {
        currentReviewVisibleChanged(this, null);
      }
    }

    private void ProjectsDataChanged(object sender, EventArgs e)
    {
      UpdateHasAccess();
    }

    /// <summary>
    /// The predicate accepts every project, so the result depends only on whether AccessHelper
    /// finds an active project; the setter notifies only on an actual change.
    /// </summary>
    private void UpdateHasAccess()
    {
      HasAccess = AccessHelper.AnyActiveProject((a) => true);
    }

    /// <summary>
    /// When a non-default login is saved and the storage accepts it, refreshes the connection
    /// options and fetches data as an automatic, not manual, load. Otherwise the connection
    /// settings dialog opens; with a default login CheckLogin is not even called.
    /// </summary>
    private void OnLogin()
    {
      if (!ReviewAssistantOptions.Instance.IsLoginDefault() && Storage.Instance.CheckLogin()) {
        ReviewAssistantOptions.Instance.ConnectionOptions.Update();
        Storage.Instance.GetData(isManual: false);
      }
      else {
        DialogHelper.ShowDialog(new BehaviorHelpers.ConnectionSettingsWindow { ShowInTaskbar = false });
      }
    }

    private void StorageUpdating(object sender, EventArgs e)
    {
      OnIsEnabledChanged();
    }

    private void OnIsEnabledChanged()
    {
      OnPropertyChanged("IsEnabled", explicitlyChanged: false);
    }
  }
}
