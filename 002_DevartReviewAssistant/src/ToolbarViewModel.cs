/*
 * Backs the review toolbar by exposing search text, data filter, project selection and board
 * layout as bindable properties. Their values live in the shared ViewOptions and
 * ReviewAssistantOptions singletons rather than in fields. The constructor subscribes to those
 * options, to storage, to the board view model and to clipboard and URI events, and each handler
 * turns an outside change into property-change notifications, often for every property at once.
 * Project choices are cached in a list that is rebuilt lazily after each reset. Clipboard text
 * that looks like a link is offered as ClipboardUrl until it is navigated to or dismissed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant
{
	public class ToolbarViewModel : ViewModelBase
	{
		private readonly BoardViewModel boardViewModel;

		/// <summary>
		/// Set when the user dismisses the search alarm; it is cleared only when SearchText is set
		/// to null or empty through this class's setter.
		/// </summary>
		private bool closeCommentFilterAlarm;

		private ICommand addReviewCommand;

		/// <summary>
		/// Link found in the clipboard; an empty string means no link is offered.
		/// </summary>
		private string clipboardUrl = string.Empty;

		private ICommand addInitialReviewCommand;

		private ICommand changeLayoutCommand;

		/// <summary>
		/// Re-entry guard for the Project setter while pending changes are checked and the list is
		/// restored.
		/// </summary>
		private bool ignoreSelectedProjectChange;

		private DelegateCommand refreshCommand;

		private ICommand clearFilterCommand;

		private ICommand closeCommentFilterAlarmCommand;

		private ICommand closeFilterToolTipCommand;

		private ICommand optionsCommand;

		private ICommand clearSearchTextCommand;

		private ICommand resetClipboardUrlCommand;

		private ICommand navigateToClipboardUrlCommand;

		private ICommand navigateToNextLayoutCommand;

		/// <summary>
		/// Cached project choices, null until EnsureProjectsListLoaded builds them; reset whenever
		/// filter, layout, store or project list change.
		/// </summary>
		private IList<ProjectItem> projects;

		/// <summary>
		/// Backing delegate for ClipboardUrlChanged, invoked from the ClipboardUrl setter.
		/// </summary>
		private EventHandler clipboardUrlChangedHandler;

		public ToolbarViewModel(BoardViewModel boardViewModel)
		{
			this.boardViewModel = boardViewModel;
			// Forwards one board property change, identified by a resolved name, as notifications
			// for two names and for IsFilterToolTipVisible, which depends on the board through
			// HasAccess.
			boardViewModel.PropertyChanged += (object sender, PropertyChangedEventArgs e) =>
			{
				if (e.PropertyName == StringResolver.GetString(1489250105))
				{
					this.OnPropertyChanged(StringResolver.GetString(1489250105), false);
					this.OnPropertyChanged(StringResolver.GetString(1489246202), false);
					this.OnPropertyIsFilterToolTipVisibleChanged();
				}
			};
			boardViewModel.CurrentReviewVisibleChanged += this.OnBoardViewModelCurrentReviewVisibleChanged;
			// The same handler serves both filter and layout changes; Dispose detaches these
			// option, storage, clipboard and URI subscriptions.
			ViewOptions.Instance.FilterOptions.Changed.AddHandler<ToolbarViewModel>(this, this.OnFilterOptionsChanged);
			ReviewAssistantOptions.Instance.LayoutOptions.Changed.AddHandler<ToolbarViewModel>(this, this.OnFilterOptionsChanged);
			Storage.Instance.Updated.AddHandler<ToolbarViewModel>(this, this.OnStoreUpdated);
			Storage.Instance.Projects.Changed.AddHandler<ToolbarViewModel>(this, this.OnProjectsChanged);
			ReviewUriHandler.UriNavigating += this.OnReviewUriHandlerUriNavigating;
			ClipboardService.ClipboardChanged += this.OnClipboardServiceClipboardChanged;

			// Reads the clipboard once at startup; a failure is reported through
			// IOperationFailedProvider instead of aborting construction.
			try
			{
				this.ClipboardChanged();
			}
			catch (Exception ex)
			{
				GlobalServiceProvider.GetService<IOperationFailedProvider>().HandleException(ex, StringResolver.GetString(1489245274));
			}
		}

		public string SearchText
		{
			get
			{
				return ViewOptions.Instance.FilterOptions.SearchText;
			}
			set
			{
				ViewOptions.Instance.FilterOptions.SearchText = value;

				// Clearing the search text re-arms the alarm so it can show again for the next
				// search.
				if (string.IsNullOrEmpty(value) && this.closeCommentFilterAlarm)
				{
					this.closeCommentFilterAlarm = false;
				}

				this.OnPropertyChanged("SearchText");
			}
		}

		public EnumDescription<DataFilterType> FilterType
		{
			get
			{
				return EnumDescription.FromValue<DataFilterType>(ViewOptions.Instance.FilterOptions.FilterType);
			}
			set
			{
				ViewOptions.Instance.FilterOptions.FilterType = value.Value;
				this.OnPropertyChanged("FilterType");
				this.OnPropertyIsFilterToolTipVisibleChanged();
			}
		}

		public List<EnumDescription<DataFilterType>> FilterTypes
		{
			get
			{
				// Rebuilt on each read; enum values with an empty description are left out of the
				// choices.
				List<EnumDescription<DataFilterType>> result = new List<EnumDescription<DataFilterType>>();
				foreach (EnumDescription<DataFilterType> item in EnumDescription<DataFilterType>.GetAllDescriptions())
				{
					if (!string.IsNullOrEmpty(item.Description))
					{
						result.Add(item);
					}
				}

				return result;
			}
		}

		public event EventHandler ClipboardUrlChanged
		{
			add
			{
				// Lock-free subscribe: the combine is retried whenever another thread swapped the
				// delegate between the read and CompareExchange.
				EventHandler handler = this.clipboardUrlChangedHandler;
				EventHandler changedHandler;
				do
				{
					changedHandler = handler;
					EventHandler newHandler = (EventHandler)Delegate.Combine(changedHandler, value);
					handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.clipboardUrlChangedHandler, newHandler, changedHandler);
				}
				while (handler != changedHandler);
			}
			remove
			{
				EventHandler handler = this.clipboardUrlChangedHandler;
				EventHandler changedHandler;
				do
				{
					changedHandler = handler;
					EventHandler newHandler = (EventHandler)Delegate.Remove(changedHandler, value);
					handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.clipboardUrlChangedHandler, newHandler, changedHandler);
				}
				while (handler != changedHandler);
			}
		}

		public IList<ProjectItem> Projects
		{
			get
			{
				this.EnsureProjectsListLoaded();
				return this.projects;
			}
		}

		public ProjectItem Project
		{
			get
			{
				ProjectFilter filter = ReviewAssistantOptions.Instance.FilterOptions.ProjectFilter;
				this.EnsureProjectsListLoaded();
				// With only the leading null-project entry, a filter that is not Specified, or no
				// id match, the getter falls through to projects[0]. Example: for items [null, A
				// id 7, B id 9] with Specified id 9 it returns B, while id 4 returns the null
				// entry.
				if (this.projects.Count > 1 && filter.FilterType == ProjectFilterType.Specified)
				{
					foreach (ProjectItem item in this.projects)
					{
						if (item.Project != null && item.Project.Id == filter.ProjectId)
						{
							return item;
						}
					}
				}

				return this.projects[0];
			}
			set
			{
				// Ignores writes made while the guard is set, such as a bound selector pushing a
				// value back during RestoreProjectListUi's notifications.
				if (ignoreSelectedProjectChange)
				{
					return;
				}

				this.ignoreSelectedProjectChange = true;
				try
				{
					// If pending changes are not resolved, the stored filter stays and the list is
					// rebuilt so the UI shows the previous selection again.
					if (!Storage.Instance.CheckAndResolveChanges(true))
					{
						RestoreProjectListUi();
						return;
					}
				}
				finally
				{
					this.ignoreSelectedProjectChange = false;
				}

				this.EnsureProjectsListLoaded();
				ProjectFilter filter;
				// A null item or the null-project entry selects ProjectFilter(true); any other
				// item targets that project's id.
				if (value == null || value.Project == null)
				{
					filter = new ProjectFilter(true);
				}
				else
				{
					filter = new ProjectFilter(value.Project.Id);
				}

				ReviewAssistantOptions.Instance.FilterOptions.ProjectFilter = filter;
			}
		}

		public LayoutType Layout
		{
			get
			{
				return ReviewAssistantOptions.Instance.LayoutOptions.Layout;
			}
			set
			{
				// Raises nothing here; the LayoutOptions.Changed subscription raises notifications
				// for all properties.
				ReviewAssistantOptions.Instance.LayoutOptions.Layout = value;
			}
		}

		public LayoutType NextLayout
		{
			get
			{
				// Cycles OneColumn to TwoColumns to ThreeColumns and back to OneColumn; any other
				// value also maps to OneColumn.
				switch (ReviewAssistantOptions.Instance.LayoutOptions.Layout)
				{
					case LayoutType.OneColumn:
						return LayoutType.TwoColumns;
					case LayoutType.TwoColumns:
						return LayoutType.ThreeColumns;
					default:
						return LayoutType.OneColumn;
				}
			}
		}

		public bool HasAccess
		{
			get
			{
				return this.boardViewModel.HasAccess;
			}
		}

		public bool HasAvailableProjects
		{
			get
			{
				return Storage.Instance.Projects.Items.Count > 0;
			}
		}

		public bool IsFilterToolTipVisible
		{
			get
			{
				// Visible only when the tip is still enabled in options, the board grants access,
				// and the filter is neither AllReviews nor MyReviews.
				return ReviewAssistantOptions.Instance.ConfirmnationOptions.ShowFilterToolTip &&
					this.HasAccess &&
					ToolbarViewModel.IsDataFilterToolTipAvailable(ViewOptions.Instance.FilterOptions.FilterType);
			}
		}

		public string ClipboardUrl
		{
			get
			{
				return this.clipboardUrl;
			}
			set
			{
				// Only a real change raises ClipboardUrl and then ClipboardUrlChanged; assigning
				// the same value is silent.
				if (value != this.clipboardUrl)
				{
					this.clipboardUrl = value;
					this.OnPropertyChanged("ClipboardUrl");
					if (this.clipboardUrlChangedHandler != null)
					{
						this.clipboardUrlChangedHandler(this, EventArgs.Empty);
					}
				}
			}
		}

		public bool CanCreateReview
		{
			get
			{
				// Asks the add-review command, passing this view model as the parameter.
				return this.AddReviewCommand.CanExecute(this);
			}
		}

		public ICommand AddReviewCommand
		{
			get
			{
				if (this.addReviewCommand == null)
				{
					this.addReviewCommand = ActionsManager.CreateDelegateCommand<AddReviewAction>(this);
				}

				return this.addReviewCommand;
			}
		}

		public ICommand AddInitialReviewCommand
		{
			get
			{
				if (this.addInitialReviewCommand == null)
				{
					this.addInitialReviewCommand = ActionsManager.CreateDelegateCommand<AddInitialReviewAction>(this);
				}
				return this.addInitialReviewCommand;
			}
		}

		public DelegateCommand RefreshCommand
		{
			get
			{
				if (this.refreshCommand == null)
				{
					this.refreshCommand = ActionsManager.CreateDelegateCommand<SynchronizationAction>(this);
				}

				return this.refreshCommand;
			}
		}

		public ICommand ClearFilterCommand
		{
			get
			{
				if (this.clearFilterCommand == null)
				{
					// Writes the option directly, so unlike ClearSearchTextCommand it leaves
					// closeCommentFilterAlarm unchanged.
					this.clearFilterCommand = new DelegateCommand(
						() => ViewOptions.Instance.FilterOptions.SearchText = string.Empty);
				}

				return this.clearFilterCommand;
			}
		}

		public ICommand ChangeLayoutCommand
		{
			get
			{
				if (this.changeLayoutCommand == null)
				{
					this.changeLayoutCommand = new DelegateCommand(
						(param) => this.ExecuteChangeLayoutCommand(param));
				}

				return this.changeLayoutCommand;
			}
		}

		public bool IsCommentFilterAlarmVisible
		{
			get
			{
				// Shown for a non-empty search that has not been dismissed; in OneColumn layout it
				// also needs the current review to be visible, while in other layouts it does not.
				return !string.IsNullOrEmpty(this.SearchText) &&
					!this.closeCommentFilterAlarm &&
					((ReviewAssistantOptions.Instance.LayoutOptions.Layout == LayoutType.OneColumn && this.boardViewModel.LayoutViewModel.IsCurrentReviewVisible)
					|| ReviewAssistantOptions.Instance.LayoutOptions.Layout != LayoutType.OneColumn);
			}
		}

		public ICommand CloseFilterAlarmCommand
		{
			get
			{
				if (this.closeCommentFilterAlarmCommand == null)
				{
					this.closeCommentFilterAlarmCommand = new DelegateCommand(
						() =>
						{
							this.closeCommentFilterAlarm = true;
							this.OnPropertyChanged("IsCommentFilterAlarmVisible");
						});
				}

				return this.closeCommentFilterAlarmCommand;
			}
		}

		public ICommand CloseFilterToolTipCommand
		{
			get
			{
				if (this.closeFilterToolTipCommand == null)
				{
					this.closeFilterToolTipCommand = new DelegateCommand(this.CloseFilterToolTip);
				}

				return this.closeFilterToolTipCommand;
			}
		}

		public ICommand OptionsCommand
		{
			get
			{
				if (this.optionsCommand == null)
				{
					this.optionsCommand = ActionsManager.CreateDelegateCommand<ShowOptionsAction>(this);
				}

				return this.optionsCommand;
			}
		}

		public ICommand ClearSearchTextCommand
		{
			get
			{
				if (this.clearSearchTextCommand == null)
				{
					this.clearSearchTextCommand = new DelegateCommand(() => this.SearchText = string.Empty);
				}

				return this.clearSearchTextCommand;
			}
		}

		public ICommand CollapseAllCommand
		{
			get
			{
				return this.boardViewModel.CollapseAllCommand;
			}
		}

		public ICommand ResetClipboardUrlCommand
		{
			get
			{
				if (this.resetClipboardUrlCommand == null)
				{
					this.resetClipboardUrlCommand = new DelegateCommand(this.ResetClipboardUrl);
				}

				return this.resetClipboardUrlCommand;
			}
		}

		public ICommand NavigateToClipboardUrlCommand
		{
			get
			{
				if (this.navigateToClipboardUrlCommand == null)
				{
					this.navigateToClipboardUrlCommand = new DelegateCommand(() =>
						{
							// Registers the parser before navigating; new Uri requires
							// ClipboardUrl to be an absolute URI and throws otherwise. If
							// UriNavigating fires for this Uri, its handler already clears
							// ClipboardUrl, and ResetClipboardUrl still broadcasts the hide
							// command.
							ReviewUriParser.Register();
							ReviewUriHandler.NavigateToUri(new Uri(this.ClipboardUrl));
							this.ResetClipboardUrl();
						});
				}

				return this.navigateToClipboardUrlCommand;
			}
		}

		public ICommand NavigateToNextLayoutCommand
		{
			get
			{
				if (this.navigateToNextLayoutCommand == null)
				{
					this.navigateToNextLayoutCommand = new DelegateCommand(() =>
					{
						// NextLayout is always a LayoutType, so ExecuteChangeLayoutCommand accepts
						// it.
						this.ChangeLayoutCommand.Execute(this.NextLayout);
					});
				}

				return this.navigateToNextLayoutCommand;
			}
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			// Mirrors the constructor's subscriptions on the shared singletons and static events.
			ViewOptions.Instance.FilterOptions.Changed.RemoveHandler<ToolbarViewModel>(this, this.OnFilterOptionsChanged);
			ReviewAssistantOptions.Instance.LayoutOptions.Changed.RemoveHandler<ToolbarViewModel>(this, this.OnFilterOptionsChanged);
			Storage.Instance.Updated.RemoveHandler<ToolbarViewModel>(this, this.OnStoreUpdated);
			Storage.Instance.Projects.Changed.RemoveHandler<ToolbarViewModel>(this, this.OnProjectsChanged);
			ClipboardService.ClipboardChanged -= this.OnClipboardServiceClipboardChanged;
			ReviewUriHandler.UriNavigating -= this.OnReviewUriHandlerUriNavigating;
		}

		private void OnReviewUriHandlerUriNavigating(object sender, Devart.Common.ParamEventArgs<Uri> e)
		{
			// Uri's == compares the parsed URIs, so navigating to the offered link by any route
			// hides it.
			if (!string.IsNullOrEmpty(this.ClipboardUrl) && e.Param == new Uri(this.ClipboardUrl))
			{
				this.ClipboardUrl = string.Empty;
			}
		}

		private void OnClipboardServiceClipboardChanged(object sender, EventArgs e)
		{
			this.ClipboardChanged();
		}

		private void EnsureProjectsListLoaded()
		{
			if (this.projects != null)
			{
				return;
			}

			// Sorts by project name, then inserts the null-project entry at index 0 so it stays
			// first; the Project getter relies on that entry existing.
			List<ProjectItem> list = new List<ProjectItem>();
			foreach (Project item in Storage.Instance.Projects.Items)
			{
				list.Add(new ProjectItem(item));
			}

			list.Sort((a, b) => a.Name.CompareTo(b.Name));
			list.Insert(0, new ProjectItem(null));

			this.projects = list;
		}

		private void OnBoardViewModelCurrentReviewVisibleChanged(object sender, EventArgs e)
		{
			this.OnPropertyChanged("IsCommentFilterAlarmVisible", false);
		}

		private void ClipboardChanged()
		{
			// Only text under 1024 characters is examined. After trimming, the resolved marker
			// must start within the first six characters, and the text is cut from there.
			string text = ClipboardService.GetText();
			if (text != null && text.Length < 1024)
			{
				text = text.Trim();
				int start = text.IndexOf(StringResolver.GetString(1489246117));
				if (start >= 0 && start <= 5)
				{
					text = text.Substring(start);
					List<FormattedTextStyles> styles = TextHelper.GetCharStyles(text);
					// Styles are treated as one entry per character. i ends after the leading run
					// of hyperlink characters, and the run is accepted when at most five
					// characters follow it. Example: 30 styles with 27 hyperlinks give i = 27,
					// which is at least 25, so the first 27 characters become the URL; 20
					// hyperlinks would be rejected.
					if (styles[0] == FormattedTextStyles.Hyperlink)
					{
						int i = 1;
						for (; i < styles.Count && styles[i] == FormattedTextStyles.Hyperlink; i++)
						{
						}

						// allow a few trailing characters after the url
						if (i >= styles.Count - 5)
						{
							this.ClipboardUrl = text.Substring(0, i);
							return;
						}
					}
				}
			}

			// Any failed check clears the offered link.
			this.ClipboardUrl = string.Empty;
		}

		private void ResetClipboardUrl()
		{
			this.ClipboardUrl = string.Empty;
			// Also tells other processes over IPC to hide their clipboard link.
			IpcService.Instance.SendBroadcast(new IpcHideClipboardLinkCommand());
		}

		private static bool IsDataFilterToolTipAvailable(DataFilterType type)
		{
			if (type == DataFilterType.AllReviews ||
				type == DataFilterType.MyReviews)
			{
				return false;
			}

			return true;
		}

		private void ExecuteChangeLayoutCommand(object param)
		{
			// Accepts only a boxed LayoutType; null or any other type throws ArgumentException.
			if (param is LayoutType)
			{
				ReviewAssistantOptions.Instance.LayoutOptions.Layout = (LayoutType)param;
			}
			else
			{
				throw new ArgumentException("param");
			}
		}

		private void OnFilterOptionsChanged(object sender, EventArgs e)
		{
			// Dropping the cache makes the next Projects or Project read rebuild it from storage.
			this.projects = null;
			base.OnPropertyChanged(null); // Notify all members invalid(Layout, FilterType, SearchText)
		}

		private void OnStoreUpdated(object sender, StorageChangeEventArgs e)
		{
			this.RestoreProjectListUi();
		}

		private void OnProjectsChanged(object sender, ItemChangesEventArgs<Project> e)
		{
			this.RestoreProjectListUi();
		}

		private void RestoreProjectListUi()
		{
			// EndUpdate runs in finally so the update bracket is closed even if a step throws.
			this.BeginUpdate();
			try
			{
				this.projects = null;

				if (Storage.Instance.IsEmpty)
				{
					// An empty store also clears the search, which re-arms the comment filter
					// alarm.
					this.SearchText = string.Empty;
				}

				// A null name notifies all properties, including Projects and Project.
				base.OnPropertyChanged(null);
				this.RefreshCommand.Refresh();
			}
			finally
			{
				this.EndUpdate();
			}
		}

		private void OnPropertyIsFilterToolTipVisibleChanged()
		{
			this.OnPropertyChanged("IsFilterToolTipVisible", false);
		}

		private void CloseFilterToolTip(object param)
		{
			// Persists the dismissal in options, so IsFilterToolTipVisible stays false until the
			// option is enabled again.
			ReviewAssistantOptions.Instance.ConfirmnationOptions.ShowFilterToolTip = false;
			this.OnPropertyIsFilterToolTipVisibleChanged();
		}

		/// <summary>
		/// Entry in the project selector; a null Project stands for the entry that selects
		/// ProjectFilter(true) and takes its name from a resolved string.
		/// </summary>
		public class ProjectItem
		{
			public ProjectItem(Project project)
			{
				this.Project = project;
			}

			public Project Project { get; private set; }

			public string Name
			{
				get
				{
					if (this.Project != null)
					{
						return this.Project.Name;
					}

					return StringResolver.GetString(1489245239);
				}
			}
		}
	}
}
