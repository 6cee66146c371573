/*
 * Serves as the view model for one code review shown on the board. It wraps a Review entity and an
 * editable copy of it, and exposes participants, repositories, read state, labels and workflow
 * commands to the view. The constructor builds one command per workflow transition. Each command
 * checks the current user's roles and reviewer status through CanDoTransition and runs
 * ApplyCurrentReviewerStatusTransition, which changes statuses, may prompt, and commits with
 * Apply. ApplyEntity, reached from the base apply path, strips redundant watchers, commits the
 * review and, for a new review, saves its description as a closed comment. The board is held
 * weakly, and storage and option events drive property change notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Devart.Common;
using Devart.ReviewAssistant.Models;
using System.ComponentModel;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Common;
using global::DevExpress.Xpf.Editors;
using Devart.ReviewAssistant.Store;
using Devart.ReviewAssistant.View;
using Devart.ReviewAssistant.Resources;
using Devart.ReviewAssistant.VersionControl;
using System.Collections.ObjectModel;
using Clipboard = System.Windows.Clipboard;
using System.Web;
using System.Windows;
using System.Windows.Input;

namespace Devart.ReviewAssistant
{
    /// <summary>
    /// The base class supplies Entity (the stored review), Editable (the copy under edit), IsNew,
    /// IsDirty, Apply and the apply, cancel and remove hooks that this class overrides.
    /// </summary>
    public class ReviewViewModel : StorageEntityViewModel<Review>
    {
        /// <summary>
        /// Held weakly so this view model does not keep the board alive. Every reader casts Target
        /// and handles null by returning null or false, or by skipping the work.
        /// </summary>
        private readonly WeakReference _boardViewModel;
        private readonly ReviewParticipantsViewModel _participants;
        private readonly ReviewWorkItemsViewModel _workItems;
        /// <summary>
        /// Filled once in the constructor, with one DelegateCommand per transition type. The
        /// command properties index it directly, so reading a type that was not registered would
        /// throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<ReviewTransitionType, ICommand> _viewTransitionCommands;
        /// <summary>
        /// Maps the filter the review falls into for the current user to the label returned by
        /// ViewStatus. Filters missing from this map yield an empty label.
        /// </summary>
        private readonly Dictionary<DataFilterType, string> _viewStatusNames;
        /// <summary>
        /// Cache behind ReviewRepositories. It is rebuilt whenever it no longer matches
        /// Editable.Repositories item for item, and it is cleared by
        /// UpdateReviewRepositoryProperty.
        /// </summary>
        private IList<ReviewRepositoryViewModel> _reviewRepositoryViewModels;
        private ICommand _markAllCommentsAsReadCommand;
        private ICommand _markAsReadCommand;
        private ICommand _markAsUnreadCommand;
        private ICommand _copyLinkCommand;
        private ICommand _exportCommand;
        private ICommand _joinReviewCommand;
        private string _description;
        /// <summary>
        /// Holds one RevisionGroup per repository whose revisions were picked for a new review.
        /// ApplyRevisionsToNewReview replaces a repository's group when its revisions are picked
        /// again, and merges all groups to derive the title, description and assignees.
        /// </summary>
        private List<RevisionGroup> _addingSummaryInformations = new List<RevisionGroup>();
        /// <summary>
        /// Starts true, so setting IsExpanded in the constructor does not mark the review read in
        /// OnIsExpandedChanged. The constructor sets it to false once the child view models exist.
        /// </summary>
        private bool _suppressExpand = true;
        /// <summary>
        /// Set while ApplyCurrentReviewerStatusTransition runs. ApplyEntity, which that method
        /// reaches through Apply, then skips its own ReopenForAll branch instead of starting a
        /// nested transition.
        /// </summary>
        private bool _reviewerUpdating;
        /// <summary>
        /// Set by ApplyRevisionsToNewReview. On an existing review with reviewers not yet Accepted,
        /// this flag makes ApplyEntity reopen the review for all instead of committing directly. It
        /// is cleared on cancel and after a successful commit.
        /// </summary>
        private bool _editingSummaryInformation;
        private ICommand _showReviewListCommand;
        /// <summary>
        /// When true, ApplyRevisionsToNewReview leaves the description as the user typed it. Only
        /// code outside this class sets it.
        /// </summary>
        private bool _isDescriptionSetManually;
        /// <summary>
        /// When true, ApplyRevisionsToNewReview keeps the user's title instead of taking the first
        /// revision description.
        /// </summary>
        private bool _isReviewTitleSetManually;

        public ReviewViewModel(BoardViewModel boardViewModel, Review review)
            : base(review)
        {
            _boardViewModel = new WeakReference(boardViewModel);
            // Restores the saved expand state. Because _suppressExpand is still true here,
            // OnIsExpandedChanged only records the toggle and does not mark the review read.
            IsExpanded = ViewStateTracker.GetInstance().IsEntityEnabled(Entity.Id, ReviewViewEntityType.Review);
            // Project and user changes refresh participant images and all bound properties. Layout
            // changes refresh only the layout-related properties.
            Storage.Instance.Projects.Changed.AddHandler(this, ProjectChanged);
            Storage.Instance.Users.Changed.AddHandler(this, UsersChanged);
            ReviewAssistantOptions.Instance.LayoutOptions.Changed.AddHandler(this, LayoutOptionsChanged);

            // The command table must exist before the command properties are read. It is filled
            // here once and never changed afterwards.
            _viewTransitionCommands = new Dictionary<ReviewTransitionType, ICommand>();
            // Each transition gets a command whose can-execute is the given check. Close and
            // Complete go through lambdas over the public CanClose and CanCompleteReview
            // properties, so each evaluation re-reads the current roles.
            RegisterTransitionCommand(ReviewTransitionType.Reopen, CanReopen);
            RegisterTransitionCommand(ReviewTransitionType.ReopenForMe, CanReopenForMe);
            RegisterTransitionCommand(ReviewTransitionType.Close, () => CanClose);
            RegisterTransitionCommand(ReviewTransitionType.Complete, () => CanCompleteReview);
            RegisterTransitionCommand(ReviewTransitionType.ReopenRequireResponse, CanReopenRequireResponse);

            // Only these eight filters have a label. Any other filter, AllReviews included, gives
            // ViewStatus an empty string.
            _viewStatusNames = new Dictionary<DataFilterType, string>();
            _viewStatusNames.Add(DataFilterType.MyToReview, Strings.ReviewStatusRequested);
            _viewStatusNames.Add(DataFilterType.MyResponseRequired, Strings.ReviewStatusResponseRequired);
            _viewStatusNames.Add(DataFilterType.MyToRework, Strings.ReviewStatusReworkNeeded);
            _viewStatusNames.Add(DataFilterType.MyToSummarize, Strings.ReviewStatusNeedtoClose);
            _viewStatusNames.Add(DataFilterType.MyCompleted, Strings.ReviewStatusFinishedByMe);
            _viewStatusNames.Add(DataFilterType.AuthoredByMe, Strings.ReviewStatusAuthoredByMe);
            _viewStatusNames.Add(DataFilterType.ModeratedByMe, Strings.ReviewStatusModeratedByMe);
            _viewStatusNames.Add(DataFilterType.ReviewedByMe, Strings.ReviewStatusReviewedByMe);

            // The child view models are created with this instance as their owner, after the
            // commands and labels are ready.
            _participants = new ReviewParticipantsViewModel(this);
            _workItems = new ReviewWorkItemsViewModel(this);
            _suppressExpand = false;
            // Keeps ModifiedDateText and ModifiedDateToolTip in step whenever the editable row's
            // timestamps change.
            Editable.RowInfo.Changed.AddHandler(this, OnRowInfoChanged);
        }

        public override bool IsCollapsable
        {
            get
            {
                BoardViewModel boardViewModel = _boardViewModel.Target as BoardViewModel;
                // Collapsing is allowed only while the board exists and its layout is not
                // ThreeColumns. With no board the property reports false.
                return boardViewModel != null && boardViewModel.LayoutViewModel.Layout != LayoutType.ThreeColumns;
            }
        }

        public bool IsDescriptionSetManually
        {
            get { return _isDescriptionSetManually; }
            set { _isDescriptionSetManually = value; }
        }

        public bool IsReviewTitleSetManually
        {
            get { return _isReviewTitleSetManually; }
            set { _isReviewTitleSetManually = value; }
        }

        /// <summary>
        /// Reads true only while ApplyRevisionsToNewReview is writing Title and Description. The
        /// finally block there resets it even if a setter throws.
        /// </summary>
        public bool IsTextSetting { get; private set; }

        public string ApplyText
        {
            // Picks one of two resource strings depending on IsNew, so the value changes once the
            // review has been saved.
            get { return this.IsNew ? StringResolver.GetString(1489242191) : StringResolver.GetString(1489242192); }
        }

        public ReviewParticipantsViewModel Participants
        {
            get { return _participants; }
        }

        public ReviewWorkItemsViewModel WorkItems
        {
            get { return _workItems; }
        }

        /// <summary>
        /// Read straight from the global layout options rather than from the board.
        /// LayoutOptionsChanged raises a change for it.
        /// </summary>
        public LayoutType Layout
        {
            get { return ReviewAssistantOptions.Instance.LayoutOptions.Layout; }
        }

        public string ViewStatus
        {
            get
            {
                // Resolves the current user's roles and reviewer status on the editable copy, asks
                // ReviewFilters which filter the review belongs to, passing AllReviews as the
                // default argument, and then looks that filter up in _viewStatusNames.
                IList<ReviewRole> currentCoderReviewRoles;
                ReviewerStatus? reviewerStatus;
                GetReviewParticipants(out currentCoderReviewRoles, out reviewerStatus);
                DataFilterType filterType = ReviewFilters.GetReviewFilterType
                    (Editable.Status, currentCoderReviewRoles, reviewerStatus, false, DataFilterType.AllReviews);

                string statusName;
                if (_viewStatusNames.TryGetValue(filterType, out statusName))
                {
                    return statusName;
                }
                else
                {
                    return String.Empty;
                }
            }
        }

        public string DistinctiveProjectName
        {
            get { return CommentParent.GetDistinctiveProjectName(Editable.Project); }
        }

        /// <summary>
        /// The five transition command getters read the table built in the constructor, so each
        /// returns the same instance every time.
        /// </summary>
        public ICommand ReopenCommand
        {
            get { return _viewTransitionCommands[ReviewTransitionType.Reopen]; }
        }

        public ICommand ReopenForMeCommand
        {
            get { return _viewTransitionCommands[ReviewTransitionType.ReopenForMe]; }
        }

        public ICommand CloseCommand
        {
            get { return _viewTransitionCommands[ReviewTransitionType.Close]; }
        }

        public ICommand CompleteReviewCommand
        {
            get { return _viewTransitionCommands[ReviewTransitionType.Complete]; }
        }

        public ICommand ReopenRequireResponseCommand
        {
            get { return _viewTransitionCommands[ReviewTransitionType.ReopenRequireResponse]; }
        }

        /// <summary>
        /// Borrowed from the board's comments view model rather than created here. It is null when
        /// the board has been collected.
        /// </summary>
        public ICommand AddUnassociatedCommentCommand
        {
            get
            {
                BoardViewModel boardViewModel = _boardViewModel.Target as BoardViewModel;
                return boardViewModel != null ?
                    boardViewModel.CommentsViewModel.AddUnassociatedCommentCommand : null;
            }
        }

        public ICommand JoinReviewCommand
        {
            get
            {
                // Created lazily on first read and reused afterwards. The command has no
                // can-execute check; ShowJoinReview controls whether it is offered.
                if (_joinReviewCommand == null)
                {
                    _joinReviewCommand = new DelegateCommand(
                        () =>
                        {
                            // The update bracket spans both the add and the possible rollback, and
                            // EndUpdate sits in finally so the collection always leaves update
                            // mode.
                            Editable.Reviewers.BeginUpdate();
                            try
                            {
                                // The current user is added as a reviewer on the editable copy and
                                // committed with Apply(false). If the commit fails, the reviewer
                                // is removed again so the copy matches what was stored.
                                Reviewer currentReviewer = new Reviewer
                                {
                                    Id = GuidHelper.NewGuid(),
                                    Review = Editable,
                                    User = Storage.Instance.CurrentUser
                                };

                                Editable.Reviewers.Add(currentReviewer);
                                if (!Apply(false))
                                {
                                    Editable.Reviewers.Remove(currentReviewer);
                                }
                            }
                            finally
                            {
                                Editable.Reviewers.EndUpdate();
                            }
                            // After the bracket closes, the assignee list, role-dependent
                            // properties and ShowJoinReview are refreshed, because the user's
                            // roles may have changed.
                            Participants.Assignees.ForceUpdate();
                            UpdateRoleProperties();
                            OnPropertyChanged("ShowJoinReview");
                        }
                    );
                }
                return _joinReviewCommand;
            }
        }

        public override bool CanModifyEntity
        {
            get
            {
                // Adds a per-project access check to the base rule. Both must pass.
                return base.CanModifyEntity && AccessHelper.CanModifyReview(this.Editable.ProjectId);
            }
        }

        public bool CanModifyUserRoles
        {
            // A new review always allows role edits. Otherwise the check uses
            // GetReviewRoles(true), where Moderator counts only if the stored Entity grants it,
            // not the edited copy.
            get { return this.IsNew || ReviewWorkflow.CanModifyUserRoles(GetReviewRoles(true)); }
        }

        public bool CanModifyFileItems
        {
            // New reviews allow file edits. Otherwise the current roles, including a Moderator
            // role from unsaved edits, decide.
            get { return IsNew || ReviewWorkflow.CanModifyFileItems(GetCurrentRoles()); }
        }

        /// <summary>
        /// Uses the same pattern as CanModifyFileItems, applied to the title rule.
        /// </summary>
        public bool CanModifyTitle
        {
            get { return IsNew || ReviewWorkflow.CanModifyTitle(GetCurrentRoles()); }
        }

        public override bool CanRemoveEntity
        {
            // Operator precedence makes this IsNew || (base.CanRemoveEntity &&
            // CanRemoveReview(...)), so a new review can always be removed.
            get { return IsNew || base.CanRemoveEntity && ReviewWorkflow.CanRemoveReview(GetCurrentRoles()); }
        }

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                // Null and empty count as equal, so swapping one for the other raises no change.
                // Any other difference stores the value and raises Description.
                if ((_description ?? String.Empty) != (value ?? String.Empty))
                {
                    _description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        public bool IsRead
        {
            get
            {
                // Read state lives in UnreadTracker, keyed by the stored review's id.
                return UnreadTracker.Instance.Reviews.IsRead(this.Entity.Id);
            }
            set
            {
                // The setter always raises IsRead after updating the tracker, even when the
                // tracked state was already the same.
                if (value)
                {
                    UnreadTracker.Instance.Reviews.MarkAsRead(this.Entity.Id);
                }
                else
                {
                    UnreadTracker.Instance.Reviews.MarkAsUnread(this.Entity.Id);
                }
                OnPropertyChanged("IsRead");
            }
        }

        public bool NoChanges
        {
            get
            {
                // True only when the review is read, it has no unread comments, and no repository
                // view model reports unread files. Any one of these makes it false.
                if (!IsRead || UnreadTracker.Instance.GetUnreadCommentCount(new CommentParentId(Editable)) > 0)
                    return false;

                // Reading ReviewRepositories here may rebuild the repository cache.
                foreach (ReviewRepositoryViewModel item in ReviewRepositories)
                {
                    if (item.UnreadFileCount > 0)
                        return false;
                }
                return true;
            }
        }

        public ICommand MarkAllCommentsAsReadCommand
        {
            get
            {
                if (_markAllCommentsAsReadCommand == null)
                {
                    // Marks as read every stored comment whose ReviewId equals this review's id.
                    // The whole loop runs inside one UnreadTracker batch that finally always
                    // closes.
                    _markAllCommentsAsReadCommand = new DelegateCommand(
                        () =>
                        {
                            UnreadTracker.Instance.BeginUpdate();
                            try
                            {
                                foreach (Comment comment in Storage.Instance.Comments.Items)
                                {
                                    if (comment.ReviewId.HasValue && (comment.ReviewId.Value == this.Entity.Id))
                                    {
                                        UnreadTracker.Instance.Comments.MarkAsRead(comment.Id);
                                    }
                                }
                            }
                            finally
                            {
                                UnreadTracker.Instance.EndUpdate();
                            }
                        }
                    );
                }
                return _markAllCommentsAsReadCommand;
            }
        }

        public ICommand MarkAsUnreadCommand
        {
            get
            {
                if (_markAsUnreadCommand == null)
                {
                    // Enabled only when nothing is unread. It then marks only the review itself
                    // unread and leaves comments and files as they are.
                    _markAsUnreadCommand = new DelegateCommand(
                        () =>
                        {
                            return NoChanges;
                        },
                        () =>
                        {
                            IsRead = false;
                        }
                    );
                }
                return _markAsUnreadCommand;
            }
        }

        public ICommand MarkAsReadCommand
        {
            get
            {
                if (_markAsReadCommand == null)
                {
                    // Enabled when anything is unread, the opposite of MarkAsUnreadCommand's
                    // check.
                    _markAsReadCommand = new DelegateCommand(
                        () =>
                        {
                            return !NoChanges;
                        },
                        () =>
                        {
                            // Marks the review, all its stored comments and every repository's
                            // files read inside one tracker batch. IsRead is set only when it is
                            // false, which avoids a redundant IsRead notification.
                            UnreadTracker.Instance.BeginUpdate();
                            try
                            {
                                if (!IsRead)
                                {
                                    IsRead = true;
                                }
                                foreach (Comment comment in Storage.Instance.Comments.Items)
                                {
                                    if (comment.ReviewId.HasValue && (comment.ReviewId.Value == this.Entity.Id))
                                    {
                                        UnreadTracker.Instance.Comments.MarkAsRead(comment.Id);
                                    }
                                }
                                foreach (ReviewRepositoryViewModel item in ReviewRepositories)
                                {
                                    item.MarkAllFilesAsRead();
                                }
                            }
                            finally
                            {
                                UnreadTracker.Instance.EndUpdate();
                            }
                        }
                    );
                }
                return _markAsReadCommand;
            }
        }

        public bool HasUnreadComments
        {
            get
            {
                BoardViewModel boardViewModel = _boardViewModel.Target as BoardViewModel;
                if (boardViewModel != null)
                {
                    // Scans the comment view models the board currently holds rather than storage.
                    // Returns true at the first unread one, and false when there are none or the
                    // board is gone.
                    foreach (CommentViewModel commentViewModel in boardViewModel.CommentsViewModel.Entities)
                    {
                        if (!commentViewModel.IsRead)
                            return true;
                    }
                }
                return false;
            }
        }

        public ICommand CopyLinkCommand
        {
            get
            {
                if (_copyLinkCommand == null)
                {
                    _copyLinkCommand = new DelegateCommand(
                        () =>
                        {
                            // Builds the review link from the numeric id and project name and puts
                            // it on the clipboard.
                            ClipboardService.SetText(ReviewUriHandler.GetReviewUri(NumericId, Editable.Project.Name));
                        }
                    );
                }
                return _copyLinkCommand;
            }
        }

        public ICommand ExportCommand
        {
            get
            {
                if (_exportCommand == null)
                {
                    _exportCommand = new DelegateCommand(
                        () =>
                        {
                            // The IReportManager service is resolved on every run, and only the
                            // review id is passed.
                            GlobalServiceProvider.GetService<IReportManager>().ExportReview(Editable.Id);
                        }
                    );
                }
                return _exportCommand;
            }
        }

        public int NumericId
        {
            get { return Editable.NumericId; }
        }

        #region Wizard

        public string PlainTitle
        {
            get
            {
                // TextHelper converts the stored title to plain text. The boolean argument is
                // passed as it stands.
                var plainTitle = TextHelper.GetPlainText(Editable.Title, true);
                return plainTitle;
            }
        }

        public IList<RepositoryPresentationViewModel> VCRepositories
        {
            get
            {
                // A closed review offers no repositories to add revisions from.
                if (Editable.Status == ReviewStatus.Closed)
                    return new List<RepositoryPresentationViewModel>();

                List<RepositoryPresentationViewModel> repositories = new List<RepositoryPresentationViewModel>();
                foreach (Repository repository in Editable.Project.Repositories)
                {
                    // Only live repositories with a version control type are listed. Each is
                    // wrapped with a final argument of false, unlike RepositoriesForAddFiles,
                    // which passes true.
                    if (!repository.IsDeleted && (repository.Info.Type != RepositoryType.None))
                    {
                        RepositoryPresentationViewModel item = new RepositoryPresentationViewModel(repository, this, false);
                        repositories.Add(item);
                    }
                }

                // A new sorted list is built on each read, ordered by Description with a
                // current-culture, case-insensitive comparison, so "alpha" sorts before "Beta".
                repositories.Sort(delegate(RepositoryPresentationViewModel a, RepositoryPresentationViewModel b)
                {
                    return String.Compare(a.Description, b.Description, StringComparison.CurrentCultureIgnoreCase);
                });

                return repositories;
            }
        }

        public IList<RepositoryPresentationViewModel> RepositoriesForAddFiles
        {
            get
            {
                if (Editable.Status == ReviewStatus.Closed)
                    return new List<RepositoryPresentationViewModel>();

                List<RepositoryPresentationViewModel> repositories = new List<RepositoryPresentationViewModel>();
                foreach (Repository repository in Editable.Project.Repositories)
                {
                    if (!repository.IsDeleted)
                    {
                        // Checks whether the review already contains this repository by matching
                        // RepositoryId. This reads ReviewRepositories, which may rebuild the
                        // cache.
                        bool isRepositoryAdded = ReviewRepositories.FirstOrDefault(a => a.Editable.RepositoryId == repository.Id) != null;
                        // For the initial review, repositories not yet in the review are offered,
                        // whatever their type. For any other review, only repositories whose type
                        // is None are offered, added or not. Example: an initial review holding A
                        // but not B offers only B.
                        if (((IsInitial) && (!isRepositoryAdded)) ||
                            ((!IsInitial) && (repository.Info.Type == RepositoryType.None)))
                        {
                            RepositoryPresentationViewModel item = new RepositoryPresentationViewModel(repository, this, true);
                            repositories.Add(item);
                        }
                    }
                }

                repositories.Sort(delegate(RepositoryPresentationViewModel a, RepositoryPresentationViewModel b)
                {
                    return String.Compare(a.Description, b.Description, StringComparison.CurrentCultureIgnoreCase);
                });

                return repositories;
            }
        }

        public string RepositoryNames
        {
            get
            {
                // Joins each review repository's description and unread-count text, one per line.
                // The newline is added only once the text so far is non-empty, so no list starts
                // with a blank line.
                string repositoriesInfo = String.Empty;
                foreach (ReviewRepositoryViewModel reviewRepositoryViewModel in this.ReviewRepositories)
                {
                    if (!String.IsNullOrEmpty(repositoriesInfo))
                    {
                        repositoriesInfo += Environment.NewLine;
                    }
                    repositoriesInfo += reviewRepositoryViewModel.Editable.Repository.Description + reviewRepositoryViewModel.UnreadFileCountText;
                }
                return repositoriesInfo;
            }
        }

        public string ModifiedDate
        {
            // ModifiedDate and CreatedDate format the editable row's raw timestamps.
            // ModifiedDateText instead shows elapsed time.
            get { return DateTimeFormatter.GetTimeText(this.Editable.RowInfo.Modified); }
        }

        public string CreatedDate
        {
            get { return DateTimeFormatter.GetTimeText(this.Editable.RowInfo.Created); }
        }

        public IList<ReviewRepositoryViewModel> ReviewRepositories
        {
            get
            {
                // The cache is reused only if it has the same count as Editable.Repositories and
                // each view model wraps the very same ReviewRepository object at the same index. A
                // reorder or replacement therefore discards it.
                if (_reviewRepositoryViewModels != null)
                {
                    if (Editable.Repositories.Count != _reviewRepositoryViewModels.Count)
                    {
                        _reviewRepositoryViewModels = null;
                    }
                    else
                    {
                        for (int i = 0; i < _reviewRepositoryViewModels.Count; i++)
                        {
                            if (!Object.ReferenceEquals(_reviewRepositoryViewModels[i].Editable, Editable.Repositories[i]))
                            {
                                _reviewRepositoryViewModels = null;
                                break;
                            }
                        }
                    }
                }
                if (_reviewRepositoryViewModels == null)
                {
                    _reviewRepositoryViewModels = new List<ReviewRepositoryViewModel>();
                    ReviewRepositoryViewModel item;
                    // The role-based flags are computed once and given to every item. They stay
                    // fixed until the cache is rebuilt.
                    bool canModifyFileItems = CanModifyFileItems;
                    bool modify = GetCurrentRoles().Contains(ReviewRole.Assignee);

                    foreach (ReviewRepository editable in Editable.Repositories)
                    {
                        item = new ReviewRepositoryViewModel(this, editable, canModifyFileItems, modify);
                        // When an item reports removal, the matching entry is found by id in
                        // Editable.Repositories, not by reference, and removed. Raising
                        // ReviewRepositories then makes the next read see a count mismatch and
                        // rebuild.
                        item.Removed += delegate(Object sender, ParamEventArgs<ReviewRepository> args)
                        {
                            if (args.Param == null)
                                return;

                            ReviewRepository reviewRepository = null;
                            foreach (ReviewRepository r in Editable.Repositories)
                            {
                                if (args.Param.Id == r.Id)
                                {
                                    reviewRepository = r;
                                    break;
                                }
                            }
                            if (reviewRepository != null)
                            {
                                Editable.Repositories.Remove(reviewRepository);
                            }
                            OnPropertyChanged("ReviewRepositories");
                        };
                        // Any change inside a repository marks the whole review dirty.
                        editable.Changed.AddHandler(this, delegate(Object sender, EventArgs args) { IsDirty = true; });
                        _reviewRepositoryViewModels.Add(item);
                    }
                }

                // Callers get a read-only wrapper over the cached list, so adding and removing
                // must go through AddReviewRepository and RemoveReviewRepositories.
                return new Devart.Common.ReadOnlyCollection<ReviewRepositoryViewModel>(_reviewRepositoryViewModels);
            }
        }

        public bool ShowClose
        {
            // ShowClose and ShowCompleteReview hide their actions on a new review even when the
            // workflow would allow them.
            get { return CanClose && !IsNew; }
        }

        public bool ShowCompleteReview
        {
            get { return !IsNew && CanCompleteReview; }
        }

        public bool ShowCompleteReviewDropdown
        {
            get
            {
                // The dropdown appears when either of its two actions is available.
                return this.ShowCompleteReview || this.ShowClose;
            }
        }

        public bool ShowReopen
        {
            get
            {
                // Hidden when reopening is not allowed, when both Close and Complete are offered,
                // or when the reopen-for-me action already covers a review with exactly one
                // reviewer. Example: CanReopen true, ShowClose false, ShowReopenForCurrentReviewer
                // true and one reviewer gives false.
                if (!CanReopen() || ((ShowClose && ShowCompleteReview) || (ShowReopenForCurrentReviewer && (Editable.Reviewers.Count == 1))))
                {
                    return false;
                }
                return true;
            }
        }

        public bool ShowReopenForCurrentReviewer
        {
            get
            {
                // Shown when the user may reopen the review for themselves and Complete is not
                // offered at the same time.
                return CanReopenForMe() && !ShowCompleteReview;
            }
        }

        public bool ShowReopenRequireResponsed
        {
            get
            {
                // Suppressed whenever the reopen-for-me action is shown, so at most one of these
                // two reopen actions appears.
                return CanReopenRequireResponse() && !ShowReopenForCurrentReviewer;
            }
        }

        public bool ShowResumeReview
        {
            get
            {
                // True if any of the three reopen actions is visible. UpdateRoleProperties raises
                // it when roles change.
                return ShowReopenForCurrentReviewer || ShowReopenRequireResponsed || ShowReopen;
            }
        }

        public ICommand ShowReviewListCommand
        {
            get
            {
                BoardViewModel boardViewModel = _boardViewModel.Target as BoardViewModel;
                // Taken from the board's layout view model on the first read while the board
                // exists. It stays null until then, and once cached it is returned even after the
                // board is gone.
                if ((_showReviewListCommand == null) && (boardViewModel != null))
                {
                    _showReviewListCommand = boardViewModel.LayoutViewModel.ShowReviewListCommand;
                }
                return _showReviewListCommand;
            }
        }

        public bool ShowAddRevisions
        {
            // Needs at least one versioned repository. VCRepositories builds and sorts a new list
            // on each read.
            get { return !IsInitial && VCRepositories.Count > 0; }
        }

        public bool IsInitial
        {
            // A new review whose id equals the id stored by AddInitialReviewAction. Comparing a
            // Guid with that nullable id gives false while the id is null.
            get { return this.IsNew && (Editable.Id == AddInitialReviewAction.NewInitialReviewId); }
        }

        public ReviewStatus Status
        {
            get { return this.Editable.Status; }
        }

        public string Title
        {
            get { return Editable.Title; }
            set
            {
                // A null stored title compares as empty, so setting empty over null does nothing,
                // while setting null over an empty title writes null.
                if ((Editable.Title ?? string.Empty) != value)
                {
                    Editable.Title = value;
                }
            }
        }

        public string ModifiedDateToolTip
        {
            get { return StringResolver.GetString(1489248909) + DateTimeFormatter.GetTimeText(GetLastModifiedTime()); }
        }
        public string ModifiedDateText
        {
            // Gives the elapsed time since the last modification, measured against
            // DateTimeHelper.Now.
            get { return DateTimeFormatter.GetPassedTimeText(DateTimeHelper.Now - GetLastModifiedTime()); }
        }

        public bool SimpleWorkflow
        {
            get
            {
                // Returns false, rather than throwing, when the stored entity or its project is
                // null.
                return Entity != null && Entity.Project != null && Entity.Project.SimpleWorkflow;
            }
        }

        public bool ShowJoinReview
        {
            get
            {
                // Offered only on an existing review where the current user is not a reviewer,
                // assignee or moderator, and is a project member whose role is not Viewer.
                Guid userId = Storage.Instance.CurrentUser.Id;
                if (IsNew || Editable.Reviewers.Any(a => a.UserId == userId) ||
                    Editable.Assignees.Any(a => a.UserId == userId) || Editable.ModeratorId == userId)
                {
                    return false;
                }
                return Editable.Project.Users.Any(a => a.UserId == userId && a.Role != ProjectRole.Viewer);
            }
        }

        #endregion

        private bool CanReopen()
        {
            return CanDoTransition(ReviewTransitionType.Reopen);
        }

        private bool CanReopenForMe()
        {
            return CanDoTransition(ReviewTransitionType.ReopenForMe);
        }

        public override bool ContainEntity(Review entity)
        {
            // Matches by id only, so a different instance of the same review counts. Null never
            // matches.
            if (entity == null)
                return false;

            return this.Entity.Id == entity.Id;
        }

        public void UpdateRoleProperties()
        {
            // Raises the role-dependent properties, then the transition-related ones. Call this
            // after participants change.
            OnPropertyChanged("CurrentPartisipant");
            OnPropertyChanged("ShowResumeReview");
            UpdateReviewTransitionProperties();
        }

        public override bool Validate()
        {
            // Runs the base checks, then appends one error per failed rule and keeps going, so all
            // problems are reported together. The result is false if any rule failed.
            bool valid = base.Validate();

            if (String.IsNullOrEmpty(Title))
            {
                Errors.Add(new EntityViewModelError(Strings.ReviewEmptyTitle));
                valid = false;
            }
            // Fails when there is no author, or when an author row is still being edited.
            if ((Editable.Assignees.Count == 0) || Participants.Assignees.HasParticipantInEditMode)
            {
                Errors.Add(new EntityViewModelError(Strings.ReviewNoAuthor));
                valid = false;
            }

            // A moderator is required only outside the simple workflow, and only for a new review
            // or one whose stored entity already has a moderator. An existing review saved without
            // a moderator may stay that way.
            if (!Editable.Project.SimpleWorkflow && Participants.Moderators.Moderators.CurrentPosition < 0)
            {
                if (IsNew || Entity.ModeratorId != null)
                {
                    Errors.Add(new EntityViewModelError(Strings.ReviewNoModerator));
                    valid = false;
                }
            }
            if (!Editable.Project.AllowReviewWithoutReviewers && Editable.Reviewers.Count == 0)
            {
                Errors.Add(new EntityViewModelError(Strings.ReviewNoReviewers));
                valid = false;
            }
            // At most one missing-reviewer error is added. The loop stops at the first reviewer
            // with no user, and the edit-mode check below is skipped once that error exists.
            bool isEmpty = false;
            foreach (Reviewer reviewer in Editable.Reviewers)
            {
                if (reviewer.User == null)
                {
                    Errors.Add(new EntityViewModelError(Strings.ReviewNoReviewer));
                    isEmpty = true;
                    valid = false;
                    break;
                }
            }
            if (!isEmpty && Participants.Reviewers.HasParticipantInEditMode)
            {
                Errors.Add(new EntityViewModelError(Strings.ReviewNoReviewer));
                valid = false;
            }

            // A watcher row still being edited also blocks saving, with its own error.
            if (Participants.Watchers.HasParticipantInEditMode)
            {
                Errors.Add(new EntityViewModelError(Strings.ReviewNoWatcher));
                valid = false;
            }

            return valid;
        }

        internal ReviewRepositoryViewModel FindReviewRepository(Guid repositoryId)
        {
            // Performs a linear search by repository id over ReviewRepositories, which may rebuild
            // the cache first. Returns null when the repository is absent.
            foreach (ReviewRepositoryViewModel reviewRepository in ReviewRepositories)
            {
                if (reviewRepository.Editable.RepositoryId == repositoryId)
                    return reviewRepository;
            }
            return null;
        }

        internal ReviewRepositoryViewModel AddReviewRepository(Guid repositoryId, bool allowFileAdd)
        {
            // Builds a review repository with one first edition and an empty revision set, stamped
            // with the current row info.
            ReviewRepository repository = new ReviewRepository()
            {
                Id = GuidHelper.NewGuid(),
                Review = Entity,
                RowInfo = RowInfo.Now
            };
            repository.RepositoryId = repositoryId;
            repository.Editions.Add(
                new ReviewEdition()
                {
                    EditionNo = 1,
                    Id = GuidHelper.NewGuid(),
                    ReviewRepository = repository,
                    Revisions = new RevisionSet(String.Empty),
                    RowInfo = RowInfo.Now
                }
            );

            // Adding to the editable review and then clearing the cache lets FindReviewRepository
            // build a view model for the new entry. If none appears, InvalidOperationException is
            // thrown.
            Editable.Repositories.Add(repository);
            UpdateReviewRepositoryProperty();

            ReviewRepositoryViewModel reviewRepositoryViewModel = FindReviewRepository(repositoryId);
            if (reviewRepositoryViewModel == null)
                throw new InvalidOperationException("Can't add repository");

            repository.AllowFileAdd = allowFileAdd;
            return reviewRepositoryViewModel;
        }

        internal void RemoveReviewRepositories(IEnumerable<ReviewRepository> repositories)
        {
            // Removes every given entry first, then clears the cache and raises the change once.
            foreach (ReviewRepository reviewRepository in repositories)
            {
                Editable.Repositories.Remove(reviewRepository);
            }
            UpdateReviewRepositoryProperty();
        }

        internal void UpdateRepositoryRevisions(Guid repositoryId, bool allowFileAdd)
        {
            // A repository not yet in the review is added first and remembered as new in adding.
            ReviewRepositoryViewModel reviewRepositoryViewModel = FindReviewRepository(repositoryId);
            bool adding = reviewRepositoryViewModel == null;
            if (adding)
                reviewRepositoryViewModel = AddReviewRepository(repositoryId, allowFileAdd);

            bool changesApply;
            // With allowFileAdd the user picks files directly; otherwise the revisions dialog
            // opens in Add mode. Both return whether the user applied anything.
            if (allowFileAdd)
            {
                changesApply = reviewRepositoryViewModel.ChooseAndAddFiles(true);
                if (changesApply)
                    OnPropertyChanged(StringResolver.GetString(1489243080));
            }
            else
                changesApply = reviewRepositoryViewModel.ShowRevisionsDialog(RevisionsDialogMode.Add);

            // A repository added by this call is removed again if the user applied nothing, so
            // cancelling leaves the review as it was.
            if (adding && !changesApply)
                RemoveReviewRepositories(new ReviewRepository[] { reviewRepositoryViewModel.Editable });
        }

        internal IList<ReviewRole> GetCurrentRoles()
        {
            // Uses roles from the editable copy, including a Moderator role that exists only in
            // unsaved edits.
            return GetReviewRoles(false);
        }

        internal IList<ReviewRole> GetReviewRoles(bool onlyInitialRole)
        {
            IList<ReviewRole> currentCoderReviewRoles;
            ReviewerStatus? reviewerStatus;
            GetReviewParticipants(out currentCoderReviewRoles, out reviewerStatus);
            // With onlyInitialRole, the Moderator role from the edited copy is replaced by what
            // the stored Entity gives. Example: a user made moderator only in unsaved edits loses
            // Moderator here, and a stored moderator keeps it. The reviewer status from the second
            // lookup is not returned.
            if (onlyInitialRole)
            {
                currentCoderReviewRoles.Remove(ReviewRole.Moderator);
                IList<ReviewRole> implicityRoles;
                AccessHelper.GetReviewRoles(Entity, out implicityRoles, out reviewerStatus);
                if (implicityRoles.Contains(ReviewRole.Moderator))
                {
                    currentCoderReviewRoles.Add(ReviewRole.Moderator);
                }
            }

            return currentCoderReviewRoles;
        }

        internal void ApplyRevisionsToNewReview(Guid repositoryId, IList<VCRevision> revisions)
        {
            // The flag is set before the IsNew check, so it is set on existing reviews too. Only
            // new reviews run the rest.
            _editingSummaryInformation = true;
            if (!IsNew)
                return;

            RevisionGroup revisionGroup = new RevisionGroup(repositoryId);
            // Picking revisions again for the same repository replaces that repository's earlier
            // group instead of adding to it.
            int index = _addingSummaryInformations.FindIndex(a => a.GetOwnerId() == repositoryId);
            if (index >= 0)
                _addingSummaryInformations[index] = revisionGroup;
            else
                _addingSummaryInformations.Add(revisionGroup);

            foreach (VCRevision revision in revisions)
            {
                // Non-empty authors are kept once each per group.
                string author = revision.Author;
                if (!String.IsNullOrEmpty(author) && !revisionGroup.GetAuthors().Contains(author))
                    revisionGroup.GetAuthors().Add(author);

                // Descriptions are trimmed. A blank description on a shelveset falls back to its
                // display id, and blank results and duplicates within the group are skipped.
                string revisionDescription = (revision.Description ?? String.Empty).Trim();
                if (String.IsNullOrEmpty(revisionDescription) && VCShelveset.Parse(revision.Id) != null)
                    revisionDescription = revision.DisplayId;
                if (!String.IsNullOrWhiteSpace(revisionDescription) && !revisionGroup.GetDescriptions().Contains(revisionDescription))
                    revisionGroup.GetDescriptions().Add(revisionDescription);
            }

            // Groups are merged in the order their repositories were first added, then
            // de-duplicated with Distinct, which keeps first occurrences.
            List<string> descriptions = new List<string>();
            List<string> authors = new List<string>();
            foreach (RevisionGroup item in _addingSummaryInformations)
            {
                descriptions.AddRange(item.GetDescriptions());
                authors.AddRange(item.GetAuthors());
            }
            descriptions = descriptions.Distinct().ToList();
            authors = authors.Distinct().ToList();

            // When descriptions exist, the first becomes the title unless the user set one, and
            // the rest are joined into the description unless the user set it. Example: [A, B, C]
            // with no manual edits gives title A and a description of B and C; with a manual
            // title, all three go to the description.
            if (descriptions.Count > 0)
            {
                try
                {
                    IsTextSetting = true;
                    if (!IsReviewTitleSetManually)
                    {
                        Title = descriptions[0];
                        descriptions.RemoveAt(0);
                        OnPropertyChanged(StringResolver.GetString(1489242469));
                    }
                    if (!IsDescriptionSetManually)
                    {
                        Description = String.Join(StringResolver.GetString(1489243114), descriptions.ToArray());
                        OnPropertyChanged("Description");
                    }
                }
                finally
                {
                    IsTextSetting = false;
                }
            }

            // Commit authors are matched to project users. Any match replaces all current
            // assignees, and no match leaves them unchanged.
            List<User> users = UserHelper.GuessUsers(Editable.Project, authors, false);
            if (users.Count > 0)
            {
                ReviewAssigneeCollection assignees = Editable.Assignees;
                assignees.BeginUpdate();
                try
                {
                    assignees.Clear();
                    foreach (User user in users)
                    {
                        ReviewAssignee assignee = new ReviewAssignee
                        {
                            Id = GuidHelper.NewGuid(),
                            Review = Editable,
                            User = user
                        };
                        assignees.Add(assignee);
                    }
                    // The assignee list and role properties are refreshed before EndUpdate closes
                    // the bracket.
                    Participants.Assignees.ForceUpdate();
                    UpdateRoleProperties();
                }
                finally
                {
                    assignees.EndUpdate();
                }
            }
        }

        void ApplyCurrentReviewerStatusTransition(ReviewTransitionType transitionType)
        {
            // Applies a workflow transition for the current user. Targets come from
            // ReviewWorkflow, except for Complete. Reviewer statuses change first, then the review
            // status, possibly after prompts. It returns without committing when nothing changed;
            // otherwise it commits with Apply(false) and resets repository positions on success.
            ReviewTransition transition = ReviewWorkflow.GetTransition(transitionType);
            ReviewStatus? currentReviewStatus = transition.StatusTo;
            ReviewerStatus? currentReviewerStatus = transition.ReviewerStatusTo;
            // For Complete, both targets come from HasCommentsWithDefects, based on the current
            // user's own open comments.
            if (transition.TransitionType == ReviewTransitionType.Complete)
                HasCommentsWithDefects(out currentReviewStatus, out currentReviewerStatus);

            // A forced transition sets every reviewer's status and forces the review status.
            // Otherwise only the current user's reviewer entry changes.
            bool forceApply = transition.ForcedTransition;
            _reviewerUpdating = true;
            try
            {
                Guid userId = Storage.Instance.CurrentUser.Id;
                // Pairs each reviewer with its status at this moment. The pairs are used below to
                // set statuses and to decide whether anything changed.
                List<ReviewerStatusPair<Reviewer, ReviewerStatus>> reviewerStatusTransition = Editable.Reviewers.ToList().ConvertAll(a => new ReviewerStatusPair<Reviewer, ReviewerStatus>(a, a.Status));
                Reviewer currentReviewer = Editable.Reviewers.FirstOrDefault(a => a.UserId == userId);

                if (currentReviewerStatus.HasValue)
                {
                    if (forceApply)
                        reviewerStatusTransition.ForEach(a => a.mb().Status = currentReviewerStatus.Value);
                    else if (currentReviewer != null)
                        currentReviewer.Status = currentReviewerStatus.Value;

                    // For ReopenRequireResponse, reviewers whose status is one of the transition's
                    // source statuses are also moved to its target reviewer status.
                    if (transition.TransitionType == ReviewTransitionType.ReopenRequireResponse)
                    {
                        reviewerStatusTransition.ForEach(pair =>
                        {
                            if (transition.ReviewerStatusesFrom.Contains(pair.mc()))
                                pair.mb().Status = transition.ReviewerStatusTo.Value;
                        });
                    }
                }

                // These two transitions write the review status directly, so the comparison below
                // then finds no difference for them.
                if (transition.TransitionType == ReviewTransitionType.ReopenForMe ||
                    transition.TransitionType == ReviewTransitionType.ReopenRequireResponse)
                {
                    if (Editable.Status != currentReviewStatus)
                        Editable.Status = currentReviewStatus.Value;
                }

                if (Editable.Status != currentReviewStatus)
                {
                    // Forcing a ResponseRequired review back to Pending asks an assignee to
                    // confirm when open defects exist. Declining ends the method without a commit.
                    if (currentReviewStatus == ReviewStatus.Pending && forceApply &&
                        Editable.Status == ReviewStatus.ResponseRequired && !GetLogin())
                        return;

                    // When closing, a moderator who is also a reviewer is set to Accepted. The
                    // user must then confirm if other reviewers have not accepted, and declining
                    // returns without a commit.
                    if (currentReviewStatus == ReviewStatus.Closed)
                    {
                        if (Editable.ModeratorId == userId && currentReviewer != null)
                            currentReviewer.Status = ReviewerStatus.Accepted;
                        if (!PromtForComplete())
                            return;
                    }

                    // Ids of project members who are not deleted, whose user is not deleted, and
                    // whose role is not Viewer. The query is lazy and re-evaluated on each use.
                    IEnumerable<Guid> currentReviewers = (from ProjectUser user in Editable.Project.Users
                                                          where user.User.IsDeleted == false &&
                                                                  user.IsDeleted == false &&
                                                                  user.Role != ProjectRole.Viewer
                                                          select user.User.Id);

                    // In the simple workflow, an Accepted target becomes a forced Closed when
                    // every reviewer who is an active member has accepted and no open, non-deleted
                    // comment on this review was written by a reviewer. All is true on an empty
                    // set, so a review with no active reviewers passes the first check.
                    if (currentReviewStatus == ReviewStatus.Accepted && SimpleWorkflow)
                    {
                        if (Participants.Reviewers.Participants.Where(a => a.CurrentUserId.HasValue && currentReviewers.Contains(a.CurrentUserId.Value)).
                            All(a => a.StatusValue == ReviewerStatus.Accepted))
                        {
                            IEnumerable<Guid> reviewerUserIds = (from Reviewer reviewer in Editable.Reviewers select reviewer.UserId);
                            bool noCommentsForMeFromReviewers = !(from Comment comment in Storage.Instance.Comments.Items
                                                                  where comment.IsDeleted == false &&
                                                                        comment.ReviewId == Editable.Id &&
                                                                        reviewerUserIds.Contains(comment.AuthorId) &&
                                                                        comment.Status == CommentStatus.Open
                                                                  select comment).Any();
                            if (noCommentsForMeFromReviewers)
                            {
                                currentReviewStatus = ReviewStatus.Closed;
                                forceApply = true;
                            }
                        }
                    }
                    // Any move to a status other than Pending closes the diff comparisons that
                    // have no modifications.
                    if (currentReviewStatus != ReviewStatus.Pending)
                    {
                        GlobalServiceProvider.GetService<IDiffExecutor>().CloseUnmodifiedComparisons();
                    }
                }

                // A forced transition writes the status. Otherwise, if every pair's two members
                // compare equal and the transition is not ReopenRequireResponse, nothing is
                // committed.
                if (forceApply && Editable.Status != currentReviewStatus)
                {
                    Editable.Status = currentReviewStatus.Value;
                }
                else if (reviewerStatusTransition.All(a => a.mb().Status == a.mc()) && transitionType != ReviewTransitionType.ReopenRequireResponse)
                {
                    return;
                }

                UpdateReviewTransitionProperties();
                // Commits through Apply, which reaches ApplyEntity with _reviewerUpdating set. On
                // failure, the review status is restored from the stored Entity and the transition
                // properties are raised again.
                if (Apply(false))
                {
                    foreach (ReviewRepositoryViewModel item in ReviewRepositories)
                    {
                        item.ResetPositionsToLatest();
                    }
                }
                else
                {
                    Editable.Status = Entity.Status;
                    UpdateReviewTransitionProperties();
                }
            }
            finally
            {
                // Cleared in finally, so an exception or early return does not leave ApplyEntity's
                // guard set.
                _reviewerUpdating = false;
            }
        }

        private void HasCommentsWithDefects(out ReviewStatus? currentReviewStatus, out ReviewerStatus? currentReviewerStatus)
        {
            // Only the current user's own open, non-deleted comments on this review are
            // considered. Any Defect or Question gives ResponseRequired and ReworkNeeded;
            // otherwise both targets stay Accepted, and the Recommendation branch sets those same
            // values.
            IEnumerable<CommentType> commentTypes = (from Comment comment in Storage.Instance.Comments.Items
                                                     where comment.IsDeleted == false &&
                                                           comment.AuthorId == Storage.Instance.CurrentUser.Id &&
                                                           comment.ReviewId == Editable.Id &&
                                                           comment.Status == CommentStatus.Open
                                                     select comment.Type).Distinct();

            currentReviewStatus = ReviewStatus.Accepted;
            currentReviewerStatus = ReviewerStatus.Accepted;

            if (commentTypes.Contains(CommentType.Defect) || commentTypes.Contains(CommentType.Question))
            {
                currentReviewStatus = ReviewStatus.ResponseRequired;
                currentReviewerStatus = ReviewerStatus.ReworkNeeded;
            }
            else if (commentTypes.Contains(CommentType.Recommendation))
            {
                currentReviewStatus = ReviewStatus.Accepted;
                currentReviewerStatus = ReviewerStatus.Accepted;
            }
        }

        private bool GetLogin()
        {
            Guid userId = Storage.Instance.CurrentUser.Id;
            BoardViewModel boardViewModel = _boardViewModel.Target as BoardViewModel;
            // Asks only when the current user is an assignee, the board exists, and some comment
            // on the board is open with a defect. The first such comment triggers the prompt, and
            // the result is true on OK.
            if (Editable.Assignees.Any(a => a.UserId == userId) && boardViewModel != null)
            {
                foreach (StorageEntityViewModel<Comment> commentViewModel in boardViewModel.CommentsViewModel.Entities)
                {
                    if (commentViewModel.Editable.HasDefect && commentViewModel.Editable.Status == CommentStatus.Open)
                    {
                        return MessageWindow.Show(StringResolver.GetString(1489242990), MessageIconType.Info, MessageBoxButton.OKCancel) == MessageBoxResult.OK;
                    }
                }
            }
            // No prompt was needed, so the transition may proceed.
            return true;
        }

        private bool PromtForComplete()
        {
            bool hasPosibleProblem = false;
            bool shouldBeAccorded = true;
            // Looks for a reviewer other than the current user who has not Accepted. Only then
            // does a prompt appear, and the method returns false only when the user cancels it.
            foreach (Reviewer reviewer in Editable.Reviewers)
            {
                if (reviewer.UserId != Storage.Instance.CurrentUser.Id && reviewer.Status != ReviewerStatus.Accepted)
                {
                    hasPosibleProblem = true;
                    break;
                }
            }
            if (hasPosibleProblem)
            {
                shouldBeAccorded = MessageWindow.Show(StringResolver.GetString(1489242930), MessageIconType.Info, MessageBoxButton.OKCancel) == MessageBoxResult.OK;

            }
            return shouldBeAccorded;
        }

        void RegisterTransitionCommand(ReviewTransitionType transitionType, Func<bool> condition)
        {
            // transitionType is captured separately for each call, so each command applies its own
            // transition.
            _viewTransitionCommands[transitionType] = new DelegateCommand(condition,
                        () =>
                        {
                            ApplyCurrentReviewerStatusTransition(transitionType);
                        }
                    );
        }

        private void UpdateReviewTransitionProperties()
        {
            // Raises change notifications for property names resolved from resources, so bindings
            // re-read the transition and visibility state.
            OnPropertyChanged(StringResolver.GetString(1489251471));
            OnPropertyChanged(StringResolver.GetString(1489242655));
            OnPropertyChanged(StringResolver.GetString(1489242674));
            OnPropertyChanged(StringResolver.GetString(1489251471));
            OnPropertyChanged(StringResolver.GetString(1489242707));
            OnPropertyChanged(StringResolver.GetString(1489251487));
            OnPropertyChanged(StringResolver.GetString(1489242744));
            OnPropertyChanged(StringResolver.GetString(1489249120));
            OnPropertyChanged(StringResolver.GetString(1489245593));
            OnPropertyChanged(StringResolver.GetString(1489243080));
            OnPropertyChanged(StringResolver.GetString(1489245570));
        }

        private void LayoutOptionsChanged(object sender, EventArgs args)
        {
            // Layout changes affect Layout and the two control-visibility properties.
            OnPropertyChanged("Layout");
            OnPropertyChanged("AuthorControlsVisible");
            OnPropertyChanged("ReviewerControlsVisible");
        }

        public bool CanClose
        {
            // CanClose and CanCompleteReview recompute roles on every read, so they reflect
            // participant edits at once.
            get { return CanDoTransition(ReviewTransitionType.Close); }
        }

        public bool CanCompleteReview
        {
            get { return CanDoTransition(ReviewTransitionType.Complete); }
        }

        bool CanReopenRequireResponse()
        {
            return CanDoTransition(ReviewTransitionType.ReopenRequireResponse);
        }

        bool CanDoTransition(ReviewTransitionType transitionType)
        {
            // Uses false for the extra rule, so reviewers who already accepted or asked for rework
            // are not excluded here.
            return CanDoTransition(transitionType, false);
        }

        bool CanDoTransition(ReviewTransitionType transitionType, bool unassigneRole)
        {
            // Without modify rights every transition is refused before any roles are looked at.
            if (!CanModifyEntity)
                return false;

            ReviewerStatus? currentCoderReviewerStatus;
            if (!CanDoTransition(transitionType, out currentCoderReviewerStatus))
                return false;

            // With unassigneRole set, a user whose reviewer status is Accepted or ReworkNeeded is
            // also refused.
            if (unassigneRole && ((currentCoderReviewerStatus == ReviewerStatus.Accepted) ||
                (currentCoderReviewerStatus == ReviewerStatus.ReworkNeeded)))
            {
                return false;
            }
            return true;
        }

        bool CanDoTransition(ReviewTransitionType transitionType, out ReviewerStatus? currentCoderReviewerStatus)
        {
            IList<ReviewRole> currentCoderRoles;
            // Roles and reviewer status are read from the editable copy, and Status is the
            // editable copy's status, so unsaved changes count.
            GetReviewParticipants(out currentCoderRoles, out currentCoderReviewerStatus);

            return CanDoTransition(transitionType, currentCoderRoles, Status, currentCoderReviewerStatus, this.SimpleWorkflow);
        }

        /// <summary>
        /// The rule the transition commands' can-execute checks apply to the current user's roles and
        /// reviewer status: the workflow's, and in the simple workflow the author may also close a
        /// completed review.
        /// </summary>
        public static bool CanDoTransition(ReviewTransitionType transitionType, IList<ReviewRole> currentCoderRoles, ReviewStatus status, ReviewerStatus? currentCoderReviewerStatus, bool simpleWorkflow)
        {
            // Example: simple workflow, Close, status Accepted and the user is an assignee returns
            // true without consulting ReviewWorkflow.
            if (simpleWorkflow && transitionType == ReviewTransitionType.Close && status == ReviewStatus.Accepted && currentCoderRoles.Contains(ReviewRole.Assignee))
            {
                return true;
            }

            // The same reviewer status is passed to both of ReviewWorkflow's status arguments.
            return ReviewWorkflow.CanDoTransition(transitionType, currentCoderRoles, status, currentCoderReviewerStatus, currentCoderReviewerStatus);
        }

        void GetReviewParticipants(out IList<ReviewRole> roles, out ReviewerStatus? reviewerStatus)
        {
            // All role lookups in this class go through here except the stored-entity lookup in
            // GetReviewRoles, and they read the editable copy.
            AccessHelper.GetReviewRoles(Editable, out roles, out reviewerStatus);
        }

        void ProjectChanged(object sender, ItemChangesEventArgs<Project> args)
        {
            foreach (ItemChange<Project> change in args.Changes)
            {
                // Null items are skipped. Only a non-removal change to this review's project
                // refreshes, and the loop stops at the first match.
                if (change.Item == null)
                    continue;

                if (change.Item.Id == Editable.ProjectId && change.ChangeType != ItemChangeType.Removed)
                {
                    Participants.Assignees.UpdateImages();
                    Participants.Reviewers.UpdateImages();
                    Participants.Moderators.ForceUpdate();
                    UpdateAllProperties();
                    break;
                }
            }
        }

        void UpdateReviewRepositoryProperty()
        {
            // The cache is dropped before the event is raised, so a handler that reads
            // ReviewRepositories gets a rebuilt list.
            _reviewRepositoryViewModels = null;
            OnPropertyChanged("ReviewRepositories");
        }

        protected override void OnEditableReplaced(ParamEventArgs<Review, Review> eventArgs)
        {
            // Clears the repository cache before the base handling of the replaced editable runs.
            UpdateReviewRepositoryProperty();

            base.OnEditableReplaced(eventArgs);
        }

        protected override void OnIsExpandedChanged()
        {
            // Any expand change after construction marks the review read. The toggle is saved in
            // every case.
            if (!_suppressExpand)
            {
                IsRead = true;
            }
            ViewStateTracker.GetInstance().SetEntityToggle(Entity.Id, ReviewViewEntityType.Review, IsExpanded);
        }

        protected override bool CancelEntity()
        {
            // Drops the pending summary flag and any moderator edits before the base cancel.
            _editingSummaryInformation = false;
            Participants.Moderators.Cancel();

            return base.CancelEntity();
        }

        protected override OperationResult ApplyEntity()
        {
            // For an existing review whose summary was edited outside a transition, if any stored
            // reviewer has not Accepted, the review is reopened for all instead of being committed
            // here. That transition commits through Apply itself, and a resulting ResponseRequired
            // status is reported as a silent error with the flag still set.
            if (_editingSummaryInformation && (!_reviewerUpdating) && (!IsNew))
            {
                if (Entity.Reviewers.Any(a => a.Status != ReviewerStatus.Accepted))
                {
                    ApplyCurrentReviewerStatusTransition(ReviewTransitionType.ReopenForAll);
                    if (Status == ReviewStatus.ResponseRequired)
                    {
                        return new OperationResult(OperationResultStatus.SilentError);
                    }
                    _editingSummaryInformation = false;
                    return OperationResult.Ok;
                }
            }

            // Watchers who are also reviewers, assignees or the moderator are removed before the
            // commit.
            ApplyReviewers();

            OperationResult result = ChangeContext.CommitItem(Editable);
            // On commit failure, the method returns before clearing the summary flag.
            if (!result.IsOk)
                return result;

            _editingSummaryInformation = false;

            if (IsNew)
            {
                // A new review's non-blank description is stored as a separate closed comment by
                // the review's author, sharing the review's row info.
                if (!String.IsNullOrWhiteSpace(Description))
                {
                    Comment comment = new Comment()
                    {
                        Id = GuidHelper.NewGuid(),
                        Text = Description,
                        Status = CommentStatus.Closed,
                        AuthorId = Editable.AuthorId,
                        ProjectId = Editable.ProjectId,
                        ReviewId = Editable.Id,
                        RowInfo = Editable.RowInfo
                    };
                    Storage.Instance.Comments.CommitItem(comment);
                }

                // If the active list filter would hide the new Pending review from the current
                // user but AllReviews would show it, the filter switches to AllReviews. The
                // AllReviews and MyReviews filters are left alone.
                DataFilterType filterType = ViewOptions.Instance.FilterOptions.FilterType;
                if (filterType != DataFilterType.AllReviews && filterType != DataFilterType.MyReviews)
                {
                    IList<ReviewRole> currentCoderReviewRoles;
                    ReviewerStatus? reviewerStatus;
                    GetReviewParticipants(out currentCoderReviewRoles, out reviewerStatus);
                    if (!ReviewFilters.IsReviewMatched(filterType, ReviewStatus.Pending, currentCoderReviewRoles, reviewerStatus) &&
                        ReviewFilters.IsReviewMatched(DataFilterType.AllReviews, ReviewStatus.Pending, currentCoderReviewRoles, reviewerStatus))
                    {
                        ViewOptions.Instance.FilterOptions.FilterType = DataFilterType.AllReviews;
                    }
                }
            }

            // The review cache is updated only for reviews where the current user is an assignee.
            if (Editable.Assignees.Any(a => a.UserId == Storage.Instance.CurrentUser.Id))
                Store.ReviewCache.Update(Editable);
            return result;
        }

        protected override void Dispose(bool disposing)
        {
            // Detaches the project and user handlers registered in the constructor before the base
            // dispose.
            Storage.Instance.Projects.Changed.RemoveHandler(this, ProjectChanged);
            Storage.Instance.Users.Changed.RemoveHandler(this, UsersChanged);
            base.Dispose(disposing);
        }

        private void ApplyReviewers()
        {
            // Only users with no other role stay watchers. Each reviewer, assignee and the
            // moderator removes at most one matching watcher.
            Editable.Watchers.BeginUpdate();
            try
            {
                foreach (Reviewer reviewer in Editable.Reviewers)
                {
                    Watcher watcher = Editable.Watchers.FirstOrDefault(a => a.UserId == reviewer.UserId);
                    if (watcher != null)
                        Editable.Watchers.Remove(watcher);
                }
                foreach (ReviewAssignee assignee in Editable.Assignees)
                {
                    Watcher watcher = Editable.Watchers.FirstOrDefault(a => a.UserId == assignee.UserId);
                    if (watcher != null)
                        Editable.Watchers.Remove(watcher);
                }
                if (Editable.ModeratorId != null)
                {
                    Watcher watcher = Editable.Watchers.FirstOrDefault(a => a.UserId == Editable.ModeratorId);
                    if (watcher != null)
                        Editable.Watchers.Remove(watcher);
                }
            }
            finally
            {
                Editable.Watchers.EndUpdate();
            }
        }

        void OnRowInfoChanged(object sender, EventArgs e)
        {
            // Both texts derive from RowInfo.Modified, so they change together.
            OnPropertyChanged("ModifiedDateText");
            OnPropertyChanged("ModifiedDateToolTip");
        }

        private DateTime GetLastModifiedTime()
        {
            return Editable.RowInfo.Modified;
        }

        protected override Store.ItemsChangeContext<Review> GetChangeContext(Store.StorageChangeContext storageChangeContext)
        {
            // Commits go through the reviews context of the given storage context.
            return storageChangeContext.Reviews;
        }

        protected override StorageChangeContext GetParentChangeContext()
        {
            return ChangeContexts.Reviews.StorageContext;
        }

        protected override bool OnCanceling()
        {
            // Cancel goes ahead without asking when the editable copy equals the stored entity
            // member by member; otherwise the user must confirm.
            return base.OnCanceling() &&
                (Editable.MemberwiseEquals(Entity) || MessageWindow.ShowPromptYesNo(Strings.CancelChangesQuestion));
        }

        protected override void OnCanceled()
        {
            // The editable copy's repositories may differ after cancel, so the cache is cleared.
            UpdateReviewRepositoryProperty();
            base.OnCanceled();
        }

        protected override bool OnRemoving()
        {
            if (!base.OnRemoving())
                return false;

            // A new review is removed without confirmation; an existing one asks first.
            return IsNew || MessageWindow.ShowPromptYesNo(StringResolver.GetString(1489243106));
        }

        protected override void OnRemoved()
        {
            base.OnRemoved();
            // After removal, the review's comments are removed from storage too.
            Storage.Instance.Comments.RemoveCommentsAssociatedWithReview(Editable.Id);
        }

        protected override void OnApplied()
        {
            // Clears the pending initial-review id once that review is applied, so IsInitial no
            // longer matches it.
            if (AddInitialReviewAction.NewInitialReviewId.HasValue &&
                (Editable.Id == AddInitialReviewAction.NewInitialReviewId.Value))
            {
                AddInitialReviewAction.NewInitialReviewId = null;
            }

            // Saves the recently used reviewers and watchers, then refreshes the modified texts
            // and each comment's status on the board.
            Participants.Reviewers.SaveRecentUsers();
            Participants.Watchers.SaveRecentUsers();

            OnPropertyChanged("ModifiedDateText");
            OnPropertyChanged("ModifiedDateToolTip");

            BoardViewModel boardViewModel = _boardViewModel.Target as BoardViewModel;
            if (boardViewModel != null)
            {
                foreach (CommentViewModel commentViewModel in boardViewModel.CommentsViewModel.Entities)
                {
                    commentViewModel.RefreshStatus();
                }
            }
        }

        void UsersChanged(object source, ItemChangesEventArgs<User> args)
        {
            // Reacts to any user change, without checking which user changed, by refreshing
            // participant images and every property.
            this.Participants.Assignees.UpdateImages();
            Participants.Reviewers.UpdateImages();
            UpdateAllProperties();
        }

        /// <summary>
        /// Per-repository buffer of commit authors and descriptions. The getters hand out the live
        /// lists, which ApplyRevisionsToNewReview fills directly.
        /// </summary>
        private sealed class RevisionGroup
        {
            private Guid _ownerId;
            private List<string> _descriptions;
            private List<string> _authors;

            public RevisionGroup(Guid ownerId)
            {
                _ownerId = ownerId;
                _descriptions = new List<string>();
                _authors = new List<string>();
            }

            public Guid GetOwnerId()
            {
                return _ownerId;
            }

            public List<string> GetDescriptions()
            {
                return _descriptions;
            }

            public List<string> GetAuthors()
            {
                return _authors;
            }
        }
    }
}
