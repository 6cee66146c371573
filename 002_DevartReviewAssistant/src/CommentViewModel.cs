/*
 * A view model for one review comment that wraps a Comment entity for a WPF view, exposing its
 * text, status, type, assignee, file position and replies, plus commands bound to them. Edits go
 * to the base class's Editable copy while Entity keeps the stored state. Applying commits the
 * replies first and then the comment through its change context. Status commands each set a status
 * and apply it at once, rolling back on failure. Read/unread state and expanded state live in the
 * process-wide UnreadTracker and ViewStateTracker singletons, so instances subscribe to their
 * events in the constructor and unsubscribe in Dispose.
 */
namespace Devart.ReviewAssistant
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Web;
	using System.Windows.Data;
	using System.Windows.Input;

	using Devart.Common;
	using Devart.ReviewAssistant.Common;
	using Devart.ReviewAssistant.Contracts;
	using Devart.ReviewAssistant.Models;
	using Devart.ReviewAssistant.Resources;
	using Devart.ReviewAssistant.Store;
	using Devart.ReviewAssistant.View;

	public class CommentViewModel : StorageEntityViewModel<Comment>, IAdornmentHeightProvider
	{
		private static readonly ReviewViewEntityType _expandingType = ReviewViewEntityType.Comment;
		/// <summary>
		/// Shared by all instances and keyed by review id. ApplyEntity writes the type of each
		/// newly created comment that belongs to a review, and TryGetRecentCommentType reads it
		/// back, so a later comment in the same review can start with that type.
		/// </summary>
		private static Dictionary<Guid, CommentType> _recentCommentTypes = new Dictionary<Guid, CommentType>();
	
		/// <summary>
		/// Keyed by target status: Open, Fixed and Closed, each filled once by InitStatusCommand in
		/// the constructor and read by ReopenCommand, FinishCommand and CloseCommand.
		/// </summary>
		private readonly Dictionary<CommentStatus, ICommand> _statusCommands;
		private readonly Dictionary<CommentStatus, Func<bool>> _statusCanExecuteDelegates;
		private readonly bool _showReplies;
		/// <summary>
		/// False until the constructor ends, so setting the initial IsExpanded value does not mark
		/// the comment as read in OnIsExpandedChanged.
		/// </summary>
		private bool _allowExpandedChangeHandling;
		private ICommand _addReplyCommand;
		private ICommand _navigateToEditorCommand;
		private ICommand _markAsReadCommand;
		private ICommand _copyLinkCommand;
		private ICommand _markAsUnreadCommand;
		private ICommand _editCommand;
		private bool _inEdit;
		private string _revision;
		private CollectionView _assignees;
		private List<ReplyViewModel> _replies;
		private ICommand _openRevisionCommand;
		private ICommand _openWorkingCopyCommand;
		private ICommand _openEndRevisionCommand;
		private ICommand _openCompareCommand;
		private ReplyViewModel _currentReply;

		public CommentViewModel(Comment comment, bool showReplies)
			: base(comment)
		{
			_showReplies = showReplies;
			// New comments always open expanded and in edit mode. Existing ones reopen in the
			// expanded state that OnIsExpandedChanged last saved for this id.
			IsExpanded = IsNew || ViewStateTracker.GetInstance().IsEntityEnabled(this.Entity.Id, _expandingType);
			_inEdit = IsNew;
			// Paired with the RemoveHandler call in Dispose. Without it, the singleton tracker
			// keeps calling this instance.
			UnreadTracker.Instance.Changed.AddHandler(this, HandleUnreadChanged);
			Revision = Entity.Revision;

			_statusCommands = new Dictionary<CommentStatus, ICommand>();
			_statusCanExecuteDelegates = new Dictionary<CommentStatus, Func<bool>>();
			InitStatusCommand(CommentStatus.Open, () => this.CanReopen);
			InitStatusCommand(CommentStatus.Fixed, () => this.CanFinish);
			InitStatusCommand(CommentStatus.Closed, () => this.CanClose);
			// Enabled last, after all state above is set up, so later expand and collapse actions
			// by the user mark the comment as read.
			_allowExpandedChangeHandling = true;
		}


		public ReplyViewModel CurrentReply
		{
			get { return _currentReply; }
			set { _currentReply = value; }
		}

		public static bool TryGetRecentCommentType(Guid reviewId, out CommentType type)
		{
			return _recentCommentTypes.TryGetValue(reviewId, out type);
		}

		public string Revision
		{
			get { return _revision; }
			set { _revision = value; }
		}

		public override bool CanModifyEntity
		{
			get
			{
				// All three checks must pass: the base rule, project access for the comment's
				// project, and the workflow rule for the roles GetUserRoles derives for the
				// current user.
				return base.CanModifyEntity && AccessHelper.CanModifyComment(Editable.ProjectId) &&
					CommentWorkflow.CanModifyComment(GetUserRoles());
			}
		}

		public override bool CanRemoveEntity
		{
			get { return base.CanRemoveEntity && CommentWorkflow.CanRemoveComment(GetUserRoles()); }
		}

		public override bool CanCancelEntity
		{
			// A comment in edit mode can be cancelled even when the base class would not allow it,
			// so leaving edit mode is always offered.
			get { return base.CanCancelEntity || IsInEdit; }
		}

		public bool CanNavigateToEditor
		{
			get
			{
				// A comment counts as navigable only when stored positions map its id to a
				// non-empty file path.
				return !string.IsNullOrEmpty(Storage.Instance.Positions.GetFilePathByComment(this.Editable.Id));
			}
		}

		public bool CanPerformReviewOperation
		{
			get { return CanNavigateToEditor && Editable.Repository != null && Editable.Repository.Info.Type != RepositoryType.None; }
		}

		public string Text
		{
			get { return Editable.Text; }
			set
			{
				Editable.Text = value;
				OnPropertyChanged("Text");
			}
		}

		public string ReplyCountText
		{
			get
			{
				// Only committed replies are counted. For example, 0 gives an empty string, 1 the
				// singular text, and 5 the plural format filled with 5.
				int count = ChangeContexts.Replies.GetCommitedRepliesCount(this.Entity.Id);
				if (count < 1)
				{
					return string.Empty;
				}
				if (count == 1)
				{
					return Strings.ReplyCount;
				}
				return string.Format(CultureInfo.CurrentCulture, Strings.ReplyCountN, count);
			}
		}

		public string Header
		{
			get { return TextHelper.GetPlainText(this.Entity.Text, true); }
		}


		public string FileName
		{
			get { return Storage.Instance.Positions.GetFilePathByComment(this.Editable.Id); }
		}

		public string BriefFileName
		{
			get { return Path.GetFileName(FileName); }
		}

		public bool IsContainFileName
		{
			get { return !string.IsNullOrEmpty(FileName); }
		}

		public CommentStatus StatusValue
		{
			get { return Editable.Status; }
		}

		public CommentStatusWithDefect StatusWithDefect
		{
			get { return Editable.StatusWithDefect; }
		}

		public EnumDescription<CommentStatus> Status
		{
			// EnumDescription wraps the raw status for display binding. The setter ignores null
			// and unchanged values, so re-selecting the current status raises no notifications.
			get { return EnumDescription.FromValue(Editable.Status); }
			set
			{
				if (value != null && Editable.Status != value.Value)
				{
					Editable.Status = value.Value;
					InvalidateCommands("Status");
				}
			}
		}

		public bool HasDefect
		{
			get { return Editable.HasDefect; }
		}

		public CommentType TypeValue
		{
			get { return Editable.Type; }
			set
			{
				if (Editable.Type != value)
				{
					Editable.Type = value;
					InvalidateCommands("TypeValue");
				}
			}
		}

		public EnumDescription<CommentType> SelectedCommentType
		{
			get { return EnumDescription.FromValue(TypeValue); }
			// Unlike the Status setter, this does not check value for null before reading Value.
			set { if (TypeValue != value.Value) TypeValue = value.Value; }
		}

		public List<EnumDescription<CommentType>> AllCommentTypes
		{
			get
			{
				List<EnumDescription<CommentType>> list = new List<EnumDescription<CommentType>>();
				// The list is rebuilt on each read, in this fixed display order.
				foreach (CommentType ct in new[] { CommentType.Defect, CommentType.Comment, CommentType.Recommendation, CommentType.Question })
				{
					list.Add(EnumDescription.FromValue(ct));
				}
				return list;
			}
		}

		public string CommentAuthor
		{
			get { return (this.Entity.Author == null) ? string.Empty : this.Entity.Author.FullName; }
		}

		public string ModifiedDateToolTip
		{
			get { return Strings.ModifiedDate + DateTimeFormatter.GetTimeText(GetLastModified()); }
		}

		public string ModifiedDateText
		{
			get { return DateTimeFormatter.GetPassedTimeText(DateTimeHelper.Now - GetLastModified()); }
		}

		public CollectionView Assignees
		{
			get
			{
				// Each read builds a new view. The handler is detached from the previous view
				// first so a stale view cannot still change the assignee.
				if (_assignees != null)
				{
					_assignees.CurrentChanged -= HandleAssigneeChanged;
				}
				bool canModifyThis = CanModifyEntity;
				Func<Guid, bool> notInvolvedExceptionComparator;
				var review = Editable.Review;
				// Without a review, or when the user cannot modify the comment, the filter returns
				// canModifyThis for every user. A user who cannot modify then sees only the
				// current assignee, while one who can sees every user whose project role may
				// modify comments.
				if (review == null || !canModifyThis)
				{
					notInvolvedExceptionComparator = a => canModifyThis;
				}
				else
				{
					// Within a review, candidates are limited to the moderator, the review's
					// assignees and its reviewers. The HashSet removes users who hold more than
					// one of these roles.
					HashSet<Guid> coReviewers = new HashSet<Guid>();
					if (review.ModeratorId != null)
					{
						coReviewers.Add(Editable.Review.ModeratorId.Value);
					}
					foreach (ReviewAssignee revAssignee in review.Assignees)
					{
						coReviewers.Add(revAssignee.UserId);
					}
					foreach (Reviewer revReviewer in review.Reviewers)
					{
						coReviewers.Add(revReviewer.UserId);
					}
					notInvolvedExceptionComparator = coReviewers.Contains;
				}

				_assignees = UserHelper.GetUsers(Editable.ProjectId, Editable.Assignee, b => 
					ProjectAccessHelper.CanModifyComments(b.Role) && (notInvolvedExceptionComparator(b.UserId) || b.UserId == Entity.AssigneeId));
				_assignees.CurrentChanged += HandleAssigneeChanged;
				return _assignees;
			}
		}

		public string AssigneeText
		{
			get { return this.Entity.Assignee == null ? null : Strings.SinglePartyReviewAssigneeName + this.Entity.Assignee.FullName; }
		}

		public bool AreRepliesDirty
		{
			get
			{
				foreach (ReplyViewModel reply in Replies)
				{
					if (reply.IsDirty)
					{
						// A single dirty reply with empty text, such as a freshly launched reply
						// the user has not typed into, does not count. If there are two replies, a
						// dirty one counts even when its text is empty.
						if (Replies.Count != 1 || !string.IsNullOrEmpty(reply.Text))
						{
							return true;
						}
					}
				}
				return false;
			}
		}

		public bool CanAddReply
		{
			get
			{
				return _showReplies && !IsNew && Editable.Status != CommentStatus.Closed && AccessHelper.CanAddReply(Editable) &&
					ChangeContexts.Replies.GetAddedRepliesCount(Entity.Id) == 0;
			}
		}

		public int NumericId
		{
			get { return this.Editable.NumericId; }
		}

		public IList<ReplyViewModel> Replies
		{
			get
			{
				if (!_showReplies)
				{
					return null;
				}
				// Built lazily from the change context, skipping deleted replies. OnCanceled
				// resets the field to null so the list is rebuilt on the next read.
				if (_replies == null)
				{
					_replies = new List<ReplyViewModel>();
					foreach (Reply reply in ChangeContexts.Replies.GetReplies(Entity.Id))
					{
						if (!reply.IsDeleted)
						{
							this.AddReplyViewModel(reply, false);
						}
					}
				}
				// Callers get a read-only wrapper, so replies are added and removed only through
				// AddReplyViewModel and RemoveViewModel.
				return ReadOnlyCollection.Create((IList<ReplyViewModel>)_replies);
			}
		}

		public bool HasReplies
		{
			// Checks _showReplies first because Replies returns null when replies are hidden.
			get { return _showReplies && this.Replies.Count > 0; }
		}

		public ICommand AddReplyCommand
		{
			get { return _addReplyCommand ?? (_addReplyCommand = new DelegateCommand(() => CanAddReply, this.LaunchReply)); }
		}

		public ICommand NavigateToEditorCommand
		{
			get
			{
				return _navigateToEditorCommand ?? (_navigateToEditorCommand = new DelegateCommand(
					() =>
					{
						if (CanNavigateToEditor)
						{
							DiffToolOptions.ComparerType type = ReviewAssistantOptions.Instance.DiffToolOptions.ComparisonType;
							int vsVersion = GlobalServiceProvider.GetService<IResourceManager>().GetVsVersion();
							// Because && binds tighter than ||, CodeCompare qualifies on any
							// Visual Studio version, while Internal needs a version above 10. For
							// example, Internal on version 10 falls through to
							// UnopenableFileAction.
							bool useVs201x = type == DiffToolOptions.ComparerType.CodeCompare ||
								type == DiffToolOptions.ComparerType.Internal
								&& vsVersion > 10;
							RepositoryType repType = Editable.Repository != null ? Editable.Repository.Info.Type : RepositoryType.None;
							// The revision-based action needs a stored revision, a qualifying
							// comparer and a real repository type. Otherwise the file is opened
							// through UnopenableFileAction.
							if (!string.IsNullOrEmpty(Revision) && useVs201x && repType != RepositoryType.None)
							{
								ActionsManager.Get<OpenRemovedFileAction>().Execute(this);
							}
							else
							{
								ActionsManager.Get<UnopenableFileAction>().Execute(this);
							}

							// Runs after either action without checking its result, unlike the
							// open commands below, which mark the comment as read only on success.
							UnreadTracker.Instance.Comments.MarkAsRead(this.Entity.Id);
						}
					}));
			}
		}

		public ICommand OpenCompareCommand
		{
			get
			{
				return _openCompareCommand ?? (_openCompareCommand = ActionsManager.CreateDelegateCommand<OpenAlwaysCompareAction>(this));
			}
		}


		public ICommand OpenRevisionCommand
		{
			get { return _openRevisionCommand ?? (_openRevisionCommand = new DelegateCommand(LetShowRevision)); }
		}


		public ICommand OpenEndRevision
		{
			get
			{
				return _openEndRevisionCommand ?? (_openEndRevisionCommand = new DelegateCommand(
					() =>
					{
						RemovedFileAction action = new RemovedFileAction();
						// The comment is marked read only when the action reports it opened the
						// file.
						bool success = action.Execute(this);
						if (success)
						{
							UnreadTracker.Instance.Comments.MarkAsRead(this.Entity.Id);
						}
					}));
			}
		}

		public ICommand OpenWorkingCopyCommand
		{
			get
			{
				return _openWorkingCopyCommand ?? (_openWorkingCopyCommand = new DelegateCommand(
					() =>
					{
						UnopenableFileAction action = new UnopenableFileAction();
						bool success = action.Execute(this);
						if (success)
						{
							UnreadTracker.Instance.Comments.MarkAsRead(this.Entity.Id);
						}
					}));
			}
		}


		public ICommand FinishCommand
		{
			get { return _statusCommands[CommentStatus.Fixed]; }
		}

		public ICommand CloseCommand
		{
			get { return _statusCommands[CommentStatus.Closed]; }
		}

		public ICommand ReopenCommand
		{
			get { return _statusCommands[CommentStatus.Open]; }
		}

		public ICommand MarkAsReadCommand
		{
			get
			{
				return _markAsReadCommand ?? (_markAsReadCommand = new DelegateCommand(() => this.IsRead == false, () => UnreadTracker.Instance.Comments.MarkAsRead(this.Entity.Id)));
			}
		}

		
		public ICommand CopyLinkCommand
		{
			get
			{
				return _copyLinkCommand ?? (_copyLinkCommand = new DelegateCommand(() =>
				{
					ClipboardService.SetText(ReviewUriHandler.GetReviewUri(
						 this.Editable.Review != null ? this.Editable.Review.NumericId : 0,
						 this.NumericId,
						 this.Editable.Project.Name));
				}));
			}
		}

		public ICommand MarkAsUnreadCommand
		{
			get
			{
				return _markAsUnreadCommand ?? (_markAsUnreadCommand = new DelegateCommand(() => this.IsRead, () => UnreadTracker.Instance.Comments.MarkAsUnread(this.Entity.Id)));
			}
		}

		public ICommand MarkAllAsReadCommand
		{
			get
			{
				BoardViewModel vm = GlobalServiceProvider.GetService<BoardViewModel>();
				// Returns null when no BoardViewModel is registered, which leaves the bound
				// control without a command.
				return vm == null ? null : vm.CommentsViewModel.MarkAllAsReadCommand;
			}
		}

		public ICommand EditCommand
		{
			get
			{
				_editCommand = _editCommand ?? (_editCommand = new DelegateCommand(() => CanEdit, () => { IsInEdit = true; }));
				return _editCommand;
			}
		}

		public bool ShowFinish
		{
			get { return CanFinish; }
		}

		public string FinishLinkText
		{
			get
			{
				return TypeValue == CommentType.Defect || TypeValue == CommentType.Recommendation
					? Strings.FinishDefect
					: Strings.FinishNonDefect;
			}
		}

		public string FixedTagText
		{
			get
			{
				return TypeValue == CommentType.Defect || TypeValue == CommentType.Recommendation
					? Strings.DefectFixedTag
					: Strings.NonDefectFixedTag;
			}
		}

		public bool ShowClose
		{
			// When the comment has a defect and Finish is available, Close is hidden so only
			// Finish is offered.
			get { return CanClose && (!HasDefect || !ShowFinish); }
		}

		public bool ShowReopen
		{
			get { return CanReopen; }
		}

		public bool CanFinish
		{
			get { return CanDoTransition(CommentTransitionType.Finish); }
		}

		public bool CanClose
		{
			get
			{
				// A comment with no project is treated as using the simple workflow when the close
				// transition is chosen.
				return CanDoTransition(CommentStatusRules.GetCloseTransition(HasDefect, Editable.Project == null || Editable.Project.SimpleWorkflow));
			}
		}

		public bool CanReopen
		{
			get { return CanDoTransition(CommentTransitionType.Reopen); }
		}

		public bool CanEdit
		{
			get { return !IsInEdit && CanModifyEntity; }
		}

		public bool ShowAssignee
		{
			get { return this.Editable.Review == null || this.Editable.Review.Assignees.Count > 1; }
		}

		public bool IsRead
		{
			get { return UnreadTracker.Instance.Comments.IsRead(this.Entity.Id); }
		}

		public bool IsInEdit
		{
			get { return _inEdit; }
			set
			{
				if (value != _inEdit)
				{
					if (value)
					{
						// Expands before switching into edit mode, so the editor is visible when
						// IsInEdit is reported.
						IsExpanded = true;
					}
					_inEdit = value;
					this.OnPropertyChanged("IsInEdit", "CanCancelEntity");
					if (value)
					{
						// Entering edit mode marks the view model dirty. Leaving edit mode does
						// not clear the flag.
						this.IsDirty = true;
					}
				}
			}
		}

		public override bool Validate()
		{
			bool res = base.Validate();
			// Both checks always run so every error is collected at once. A comment outside a
			// review must name an assignee.
			if (Editable.Assignee == null && Editable.Review == null)
			{
				this.Errors.Add(new EntityViewModelError(Strings.CommentEmptyAssignee));
				res = false;
			}
			if (string.IsNullOrEmpty(Text))
			{
				this.Errors.Add(new EntityViewModelError(Strings.CommentEmptyDescription));
				res = false;
			}
			return res;
		}

		public bool CommitReplies()
		{
			if (!_showReplies)
			{
				return true;
			}
			
			// Dirty replies are gathered first because applying or cancelling a reply can reach
			// HandleViewModelApplied or HandleViewModelRemoved, which edit _replies during
			// iteration. Clean replies simply leave editing mode.
			List<ReplyViewModel> dirtyReplies = new List<ReplyViewModel>();
			foreach (ReplyViewModel reply in Replies)
			{
				if (reply.IsDirty)
				{
					dirtyReplies.Add(reply);
				}
				else
				{
					reply.IsEditing = false;
				}
			}
			foreach (ReplyViewModel reply in dirtyReplies)
			{
				// An empty dirty reply is discarded rather than saved. The first reply that fails
				// to apply stops the loop, and the replies after it stay uncommitted.
				if (string.IsNullOrEmpty(reply.Text))
				{
					reply.Cancel(true);
				}
				else if (!reply.Apply(false))
				{
					return false;
				}
			}
			return true;
		}

		public override bool ContainEntity(Comment entity)
		{
			if (entity == null) return false;
			return this.Entity.Id == entity.Id;
		}

		public double GetEstimatedHeight(double availableWidth)
		{
			// Assumes about 6 pixels per character after 40 pixels of margin, with at least 1
			// character per line. For example, a width of 640 gives 100 characters per line.
			int charsInLine = Math.Max(1, (int)((availableWidth - 40) / 6));
			int linesCount = TextHelper.GetLineCount(this.Editable.Text, charsInLine);
			// Fixed heights are 42 when collapsed and 68 when expanded. Each reply adds 56 when
			// dirty and 17 otherwise, and every text line adds 15. For example, expanded text of 3
			// lines with one clean 2-line reply gives 68 + 17 + 15 × 5 = 160.
			double height = this.IsExpanded ? 68 : 42;
			if (this.IsExpanded && this.Replies != null)
			{
				foreach (ReplyViewModel reply in this.Replies)
				{
					height += reply.IsDirty ? 56 : 17;
					linesCount += TextHelper.GetLineCount(reply.Editable.Text, charsInLine);
				}
			}
			return height + 15 * linesCount;
		}

		internal void RefreshAllProperties()
		{
			this.UpdateAllProperties();
		}

		internal void RefreshStatus()
		{
			InvalidateCommands(null);
		}

		protected override void Dispose(bool disposing)
		{
			UnreadTracker.Instance.Changed.RemoveHandler(this, HandleUnreadChanged);
			base.Dispose(disposing);
		}

		protected override void OnApplied()
		{
			this.IsInEdit = false;
		}

		protected override bool OnRemoving()
		{
			// New, never-stored comments are removed without a confirmation prompt.
			return base.OnRemoving() && (IsNew || MessageWindow.ShowPromptYesNo(Strings.CommentDeleteConfirmation));
		}

		protected override bool OnCanceling()
		{
			// The prompt appears only when the edited copy differs from the stored entity.
			return base.OnCanceling() && (this.Editable.MemberwiseEquals(this.Entity) || MessageWindow.ShowPromptYesNo(Strings.CancelChangesQuestion));
		}

		protected override void OnCanceled()
		{
			base.OnCanceled();
			if (_replies != null)
			{
				// New replies exist only in the change context, so they are removed there. The
				// list itself is dropped and rebuilt on the next Replies read.
				foreach (ReplyViewModel reply in _replies)
				{
					if (reply.IsNew)
					{
						ChangeContexts.Replies.RemoveItem(reply.Entity);
					}
				}
				_replies = null;
			}
			IsInEdit = false;
		}

		protected override StorageChangeContext GetParentChangeContext()
		{
			return ChangeContexts.Comments.StorageContext;
		}

		protected override ItemsChangeContext<Comment> GetChangeContext(StorageChangeContext storageChangeContext)
		{
			if (storageChangeContext == null)
			{
				throw new ArgumentNullException("storageChangeContext");
			}
			return storageChangeContext.Comments;
		}

		protected override void Collapse(CancelEventArgs args)
		{
			if (args == null)
			{
				throw new ArgumentNullException("args");
			}
			// Collapsing an unchanged comment commits its replies first. If that fails, the
			// collapse is cancelled so the reply edits stay visible.
			if (!IsApplying && !IsDirty && !CommitReplies())
			{
				args.Cancel = true;
				return;
			}
			base.Collapse(args);
		}

		protected override OperationResult ApplyEntity()
		{
			// Replies are committed before the comment. A reply failure returns ConstraintViolated
			// and leaves the comment itself uncommitted.
			if (!CommitReplies())
			{
				return new OperationResult(OperationResultStatus.ConstraintViolated);
			}
			// An unchanged comment returns Ok without touching the change context, so saving
			// replies alone does not rewrite the comment.
			if (Entity.MemberwiseEquals(Editable))
			{
				return OperationResult.Ok;
			}
			if (IsNew)
			{
				if (Editable.ReviewId.HasValue)
				{
					_recentCommentTypes[Editable.ReviewId.Value] = Editable.Type;
				}
			}
			return ChangeContext.CommitItem(Editable);
		}

		protected override void OnIsExpandedChanged()
		{
			// Collapsing ends edit mode. The new expanded state is then saved per comment id, and
			// the constructor reads it back.
			if (!IsExpanded)
			{
				IsInEdit = false;
			}
			if (_allowExpandedChangeHandling)
			{
				UnreadTracker.Instance.Comments.MarkAsRead(Entity.Id);
			}
			ViewStateTracker.GetInstance().SetEntityToggle(this.Entity.Id, _expandingType, this.IsExpanded);
		}

		private DateTime GetLastModified()
		{
			DateTime res = Editable.RowInfo.Modified;
			List<Reply> replies = ChangeContexts.Replies.GetReplies(Entity.Id);
			// Only the last reply in the list is compared, so the result relies on GetReplies
			// returning replies in modification order.
			if (replies.Count > 0)
			{
				DateTime lastReplyModified = replies[replies.Count - 1].RowInfo.Modified;
				if (lastReplyModified > res)
				{
					res = lastReplyModified;
				}
			}
			return res;
		}

		private void HandleAssigneeChanged(object sender, EventArgs e)
		{
			var selUser = UserHelper.GetCurrentUser(_assignees);
			// A null selection always writes through and clears the assignee. A non-null selection
			// writes only when it differs from the current assignee id.
			if (selUser == null || !(selUser.Id == this.Editable.AssigneeId))
			{
				this.Editable.Assignee = selUser;
				InvalidateAssignee();
			}
		}

		private void LaunchReply()
		{
			if (!_showReplies) return;

			IsExpanded = true;
			// The reply gets a new id, the current user as author and the comment's context. It
			// goes into the change context first and then gets a view model marked as manually
			// added.
			Devart.ReviewAssistant.Models.Reply newReply = new Reply
			{
				Id = GuidHelper.NewGuid(), 
				Comment = this.Entity, 
				Author = Storage.Instance.CurrentUser, 
				Context = Editable.Context
			};
			ChangeContexts.Replies.AddItem(newReply);
			AddReplyViewModel(newReply, true);
			InvalidateReplies();
		}

		private void HandleViewModelRemoved(object sender, ParamEventArgs<Reply> e)
		{
			RemoveViewModel(e.Param);
			InvalidateReplies();
		}

		private void HandleViewModelApplied(object sender, ParamEventArgs<Reply> e)
		{
			ReplyViewModel vm = (ReplyViewModel)sender;
			Reply entity = e.Param;
			// A newly applied reply's view model is replaced by one built from the stored item, so
			// the list holds a view model over the committed reply rather than the new one.
			if (vm.IsNew)
			{
				RemoveViewModel(e.Param);
				AddReplyViewModel(ChangeContexts.Replies.GetItemById(entity.Id), false);
				InvalidateReplies();
			}
			OnPropertyChanged("ReplyCountText");
			OnPropertyChanged("IsRead");
		}

		private void HandleStatusChangeCommand(CommentStatus statusChangeTo)
		{
			// On a failed apply, a comment that already had unsaved edits gets back only its
			// stored status, keeping the other edits. A clean comment is cancelled outright.
			bool previousIsDirty = this.IsDirty;
			this.Status = EnumDescription.FromValue(statusChangeTo);
			if (!this.Apply(false))
			{
				if (previousIsDirty)
				{
					this.Status = EnumDescription.FromValue(Entity.Status);
				}
				else
				{
					this.Cancel(true);
				}
			}
		}

		private void InitStatusCommand(CommentStatus status, Func<bool> canExecute)
		{
			// The command captures the status it moves to, and the same canExecute delegate is
			// also stored in _statusCanExecuteDelegates. Dictionary.Add throws if a status is
			// registered twice.
			var cmd = new DelegateCommand(canExecute, () => HandleStatusChangeCommand(status));
			_statusCommands.Add(status, cmd);
			_statusCanExecuteDelegates.Add(status, canExecute);
		}

		private IList<CommentRole> GetUserRoles()
		{
			var roles = new List<CommentRole>();
			User currentUser = Storage.Instance.CurrentUser;
			// No roles are granted without a current user, when storage is empty, or for a project
			// viewer, so every role-based transition is refused in those cases.
			if (currentUser == null)
			{
				return roles;
			}
			if (Storage.Instance.IsEmpty)
			{
				return roles;
			}
			if (Storage.Instance.Projects.GetProjectUserRole(Editable.ProjectId) == ProjectRole.Viewer)
			{
				return roles;
			}
			if (Editable.AuthorId == currentUser.Id)
			{
				roles.Add(CommentRole.Creator);
			}
			// Without a review, project owners act as moderator and assignment comes from the
			// comment itself. Inside a review, the roles come from the review's moderator,
			// assignees and reviewers.
			if(this.Editable.Review == null)
			{
				if (AccessHelper.IsOwner(Editable.ProjectId))
				{
					roles.Add(CommentRole.Moderator);
				}

				if(Editable.AssigneeId == currentUser.Id)
				{
					roles.Add(CommentRole.Assignee);
				}
			}
			else
			{
				if (Editable.Review.ModeratorId == currentUser.Id)
				{
					roles.Add(CommentRole.Moderator);
				}
				if (Editable.Review.Assignees.Any(a => a.UserId == currentUser.Id))
				{
					roles.Add(CommentRole.Assignee);
				}
				foreach (Reviewer r in Editable.Review.Reviewers)
				{
					if (r.UserId == currentUser.Id)
					{
						roles.Add(CommentRole.Reviewer);
						// Stops at the first match so Reviewer is added at most once.
						break;
					}
				}
			}
			return roles;
		}

		private bool CanDoTransition(CommentTransitionType type)
		{
			IList<CommentRole> roles = GetUserRoles();
			// Uses the edited status, not the stored one, so availability follows unsaved status
			// changes.
			return CommentStatusRules.CanDoTransition(type, roles, this.Status.Value, HasDefect);
		}

		private void AddReplyViewModel(Reply reply, bool wasAdded)
		{
			// Does nothing until the Replies list has been built.
			if (_replies != null)
			{
				var m = new ReplyViewModel(reply);
				// New replies open straight in editing mode.
				m.IsEditing = m.IsNew;
				m.IsManuallyAdded = wasAdded;
				m.Removed.AddHandler(this, HandleViewModelRemoved);
				m.Applied.AddHandler(this, HandleViewModelApplied);
				m.OpeningReplyMenu += HandleOpeningReplyMenu;
				_replies.Add(m);
			}
		}

		private void HandleOpeningReplyMenu(object sender, EventArgs e)
		{
			ReplyViewModel vm = sender as ReplyViewModel;
			if(vm != null)
			{
				// Remembers which reply opened its context menu, so menu commands can act on
				// CurrentReply.
				this.CurrentReply = vm;
			}
		}

		private void RemoveViewModel(Reply reply)
		{
			if (_replies != null)
			{
				for (int i = 0; i < _replies.Count; i++)
				{
					ReplyViewModel vm = _replies[i];
					// Only the first match is removed, and its Removed and Applied handlers are
					// detached so the reply no longer calls back into this comment.
					if (vm.Entity.Id == reply.Id)
					{
						_replies.RemoveAt(i);
						vm.Removed.RemoveHandler(this, HandleViewModelRemoved);
						vm.Applied.RemoveHandler(this, HandleViewModelApplied);
						return;
					}
				}
			}
		}

		private void HandleUnreadChanged(object sender, ParamEventArgs<HashSet<Guid>> e)
		{
			// The event carries the set of changed ids, and only a change to this comment's id
			// refreshes its unread-dependent properties.
			if (e.Param.Contains(Entity.Id))
			{
				this.OnPropertyChanged(null, "IsRead", "ReplyCountText", "ModifiedDateToolTip");
			}
		}

		private void InvalidateReplies()
		{
			this.OnPropertyChanged(null, "Replies", "HasReplies", "ReplyCountText", "AddReplyCommand");
		}

		private void InvalidateAssignee()
		{
			OnPropertyChanged(null, "AssigneeText");
		}

		private void InvalidateCommands(string propertyChanged)
		{
			// RefreshStatus passes null as the first property name. All the listed status and
			// command properties are raised together because they derive from status, type, roles
			// and edit state.
			OnPropertyChanged(propertyChanged,
				"ShowFinish",
				"ShowClose",
				"ShowReopen",
				"CanFinish",
				"CanClose",
				"CanReopen",
				"CanEdit",
				"CanModifyEntity",
				"CanApplyEntity",
				"CanCancelEntity",
				"IsInEdit",
				"Status",
				"HasDefect",
				"TypeValue",
				"CanEdit",
				"FinishLinkText",
				"FixedTagText"
				);
		}

		private void LetShowRevision()
		{
			AddedFileAction a = new AddedFileAction();
			// The comment is marked read only when the action reports it opened the file.
			bool successShowVs = a.Execute(this);
			if (successShowVs)
			{
				UnreadTracker.Instance.Comments.MarkAsRead(this.Entity.Id);
			}
		}
	}
}
