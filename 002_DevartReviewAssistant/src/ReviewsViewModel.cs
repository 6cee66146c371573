/*
 * Keeps the board's list of review and project entries and tracks which one is selected. The base
 * list class supplies reviews from storage and wraps each in a CommentParent through
 * CreateViewModel. FillViewModels adds project entries, sorts the list and toggles grouping by
 * project. Selection flows through the Review and CommentParentId setters into SetSelectedItem,
 * which raises SelectedReviewChanged and sets a flag so filter changes made during selection do
 * not reload the list. After storage updates, if the previously selected review is gone, the
 * layout returns to the review list. Pending comment and review edits are committed through
 * CheckChanges or offered to storage's change prompt.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Input;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;
using Devart.ReviewAssistant.View;

namespace Devart.ReviewAssistant
{
    public class ReviewsViewModel : StorageEntityListViewModel<Review, CommentParent>
    {
        private readonly BoardViewModel boardViewModel;
        private ICommand addReviewCommand;
        private ICommand addInitialReviewCommand;
        /// <summary>
        /// Project id requested through CommentParentId that had no entry yet; FillViewModels
        /// includes that project once and then clears the id.
        /// </summary>
        private Guid? lastProjectId;
        private CommentParent selectedReview;
        /// <summary>
        /// True while SetSelectedItem raises notifications; OnFiltersChanged skips reloading during
        /// that time.
        /// </summary>
        private bool isSettingReviewId;
        /// <summary>
        /// Review shown in the comments view when the list was last filled, used to check whether
        /// it still exists afterwards.
        /// </summary>
        private ReviewViewModel originalReview;
        private ParamEventHandler<ISelectableItemIdentifier> selectedReviewChanged;

        public ReviewsViewModel(BoardViewModel boardViewModel)
        {
            this.boardViewModel = boardViewModel;
            // An empty CommentParent stands for "nothing selected", and the Review setter keeps
            // that rule by replacing null with a new empty entry.
            selectedReview = new CommentParent(boardViewModel);

            ViewOptions.Instance.FilterOptions.SetReviewsViewModel(this);

            // When storage gathers pending changes, a new review still at default values is
            // discarded without asking. Any other unsaved edit adds a board change item whose
            // callbacks save with ApplyChanges or discard with RevertChanges.
            Storage.Instance.GetChanges += delegate(object sender, ParamEventArgs<ChangeItemCollection> e)
                                               {
                                                   ReviewViewModel review = this.Review.Review;
                                                   if (review != null && review.IsNew && review.HasDefaultValues)
                                                       review.Cancel(true);

                                                   if (this.IsDirty)
                                                   {
                                                       e.Param.Add(
                                                           new ChangeItem(
                                                               ChangeSource.Board,
                                                               "Current review has been modified. Do you want to save changes?",
                                                               ApplyChanges, RevertChanges));
                                                   }
                                               };
            EventAggregator.Instance.NavigateToComment += this.HandleNavigateToComment;
            EventAggregator.Instance.NavigateToReview += this.HandleNavigateToReview;
            ViewOptions.Instance.FilterOptions.Changed.AddHandler(this, OnFiltersChanged);
        }

        public event ParamEventHandler<ISelectableItemIdentifier> SelectedReviewChanged
        {
            add { selectedReviewChanged += value; }
            remove { selectedReviewChanged -= value; }
        }

        public CommentParentId CommentParentId
        {
            get
            {
                if (this.Review == null)
                    return new CommentParentId();

                return this.Review.Id;
            }
            // A null or Unknown id clears the selection. A project id without an entry stores the
            // id and reloads, so FillViewModels adds that project and it can then be selected. Any
            // other id selects the matching entry, or the empty entry if none matches.
            set
            {
                if (value == null || value.Type == CommentParentType.Unknown)
                {
                    this.Review = null;
                    return;
                }

                CommentParent parent = FindParent(value);

                if (value.Type == CommentParentType.Project)
                {
                    if (parent != null)
                        this.Review = parent;
                    else
                    {
                        lastProjectId = value.ItemId;
                        Update();
                        this.Review = FindParent(value);
                    }
                }
                else
                {
                    this.Review = parent;
                }
            }
        }

        public CommentParent Review
        {
            get { return selectedReview; }
            set
            {
                // Only a different entry triggers SelectedReviewChanged. If that entry wraps a
                // review, the review's project becomes the storage's current project.
                if (value == null)
                    value = new CommentParent(this.boardViewModel);

                if (value != this.selectedReview)
                {
                    this.selectedReview = value;

                    this.SetSelectedItem(value.ListItemId, true);

                    if (this.selectedReview.Review != null)
                        Storage.Instance.SetCurrentProject(this.selectedReview.Review.Editable.Project);
                }
            }
        }

        public CommentsViewModel Comments
        {
            get { return this.boardViewModel.CommentsViewModel; }
        }

        public ICommand AddReviewCommand
        {
            get
            {
                // Created once on first access and reused for later bindings.
                if (addReviewCommand == null)
                    addReviewCommand = ActionsManager.CreateDelegateCommand<AddReviewAction>(this);
                return addReviewCommand;
            }
        }

        public ICommand AddInitialReviewCommand
        {
            get
            {
                if (addInitialReviewCommand == null)
                    addInitialReviewCommand = ActionsManager.CreateDelegateCommand<AddInitialReviewAction>(this);
                return addInitialReviewCommand;
            }
        }

        protected override ItemsChangeContext<Review> ChangeContext
        {
            get { return ChangeContexts.Reviews; }
        }

        protected override IComparer<Review> Comparer
        {
            get { return new ReviewComparer(); }
        }

        /// <summary>
        /// Comment edits are committed first, and any failure returns false. An open dirty review
        /// still at default values is canceled and the cancel result is returned; otherwise the
        /// result of Apply(false) is returned. A clean review returns true.
        /// </summary>
        public bool CheckChanges()
        {
            if (!CheckCommentChanges())
                return false;

            var reviewViewModel = this.boardViewModel.CommentsViewModel.ReviewViewModel;
            if (reviewViewModel != null && reviewViewModel.IsDirty)
            {
                if (reviewViewModel.HasDefaultValues)
                    return reviewViewModel.Cancel(true);
                else if (reviewViewModel.Apply(false))
                    return true;
                else
                    return false;
            }

            return true;
        }

        /// <summary>
        /// New reviews go right after the leading run of project entries, and other entries go to
        /// the front. For example, with entries [P1, P2, R1], a new review is inserted at index 2.
        /// </summary>
        protected override void InsertNewEntity(CommentParent viewModel)
        {
            int index = 0;
            if (viewModel.Id.Type == CommentParentType.Review)
            {
                index = 0;
                foreach (CommentParent parent in this.Entities)
                {
                    if (parent.Id.Type != CommentParentType.Project)
                        break;

                    index++;
                }
            }
            this.Entities.Insert(index, viewModel);
        }

        protected override void Dispose(bool disposing)
        {
            EventAggregator.Instance.NavigateToComment -= this.HandleNavigateToComment;
            ViewOptions.Instance.FilterOptions.Changed.RemoveHandler(this, OnFiltersChanged);
            base.Dispose(disposing);
        }

        protected override void OnStorageItemsChanged(ItemChangesEventArgs<Review> e)
        {
            bool reviewRemoved = false;
            bool reviewLoaded = false;

            // The selected id is captured before the base applies the changes, so
            // UpdateSelectedReview can tell whether that review disappeared.
            Guid? selectedReviewId = GetReviewId(this.Review);

            base.OnStorageItemsChanged(e);

            this.UpdateSelectedReview(selectedReviewId);

            foreach (ItemChange<Review> change in e.GetChanges(ItemChangeType.Added, ItemChangeType.Removed))
            {
                if (change.Item == null)
                    continue;

                if (change.ChangeType == ItemChangeType.Removed)
                {
                    // Tracks whether the removed item is the review currently selected, comparing
                    // entity ids.
                    reviewRemoved |= this.Review != null && this.Review.Review != null &&
                                    this.Review.Review.Entity.Id == change.Item.Id;
                }
                else
                {
                    // select inserted review
                    foreach (CommentParent parent in this.Entities)
                    {
                        // A newly added review is selected and its details are shown, which also
                        // counts as a review loaded.
                        if (parent.ViewModel != null && parent.ViewModel.Entity.Id == change.Item.Id)
                        {
                            this.Review = parent;
                            this.boardViewModel.LayoutViewModel.SwitchToReviewDetails();
                            reviewLoaded = true;
                            break;
                        }
                    }
                }
            }

            // select other review
            if (reviewRemoved && !reviewLoaded)
                this.SetSelectedItem(this.Review.ListItemId, false);
        }

        /// <summary>
        /// Linear search by id equality; returns null when no entry matches.
        /// </summary>
        private CommentParent FindParent(CommentParentId commentParentId)
        {
            foreach (CommentParent parent in this.Entities)
            {
                if (parent.Id == commentParentId)
                    return parent;
            }

            return null;
        }

        private void UpdateGroups()
        {
            var collection = (CollectionView) CollectionViewSource.GetDefaultView(this.Entities);

            // Grouping is considered on when any group description exists.
            bool needGroupByProject = collection.GroupDescriptions.Count > 0;
            bool showProjectGroup = AccessHelper.AllActiveProjects().Count > 1;

            // The description is added or cleared only when the wanted state differs, so repeated
            // fills do not stack duplicate groupings; grouping by project title is wanted only
            // with more than one active project.
            if (needGroupByProject == showProjectGroup)
                return;

            if (showProjectGroup)
            {
                PropertyGroupDescription groupDescription = new PropertyGroupDescription("Project.Title");
                collection.GroupDescriptions.Add(groupDescription);
            }
            else
                collection.GroupDescriptions.Clear();
        }

        protected override void FillViewModels(IList<CommentParent> collection)
        {
            this.UpdateGroups();

            this.originalReview = this.boardViewModel.CommentsViewModel.ReviewViewModel;

            // fill model
            foreach (Project project in AccessHelper.AllActiveProjects())
            {
                CommentParentId parentId = new CommentParentId(project);

                // A project gets an entry if CommentParentId asked for it, or if it has comments
                // and at least one of them is visible under the current comment filter.
                if ((this.lastProjectId != null && project.Id == this.lastProjectId.Value) ||
                    (UnreadTracker.Instance.GetTotalCommentCount(parentId) > 0 &&
                    new CommentViewFilter(ChangeContexts.Comments, null).HasVisibleComment(parentId)))
                {
                    collection.Add(new CommentParent(this.boardViewModel, project));
                }
            }
            // Cleared so that a requested project is forced into the list for one fill only.
            this.lastProjectId = null;

            base.FillViewModels(collection);

            ((List<CommentParent>) collection).Sort();

            // In case the review that was selected before update (for example, comment review)
            // does not exist now, we navigate to the list page
            bool reviewFound = false;
            foreach (CommentParent parent in collection)
            {
                // With no review open, the first entry without a review counts as a match;
                // otherwise entries are matched by the review's entity id.
                if ((parent.Review == null && this.originalReview == null) ||
                    (this.originalReview != null && parent.Review != null && parent.Review.Entity.Id == this.originalReview.Entity.Id))
                {
                    reviewFound = true;
                    break;
                }
            }
            // The previously open review no longer exists in the list, so the layout falls back to
            // the review list page.
            if (!reviewFound)
                this.boardViewModel.LayoutViewModel.SwitchToReviewList();
        }

        protected override CommentParent CreateViewModel(Review entity)
        {
            return new CommentParent(this.boardViewModel, new ReviewViewModel(this.boardViewModel, entity));
        }

        /// <summary>
        /// Builds a new review in the current project, authored by the current user, who is also
        /// the first assignee and, unless the project uses the simple workflow, the moderator. It
        /// gets one repository holding edition 1 with an empty revision set.
        /// </summary>
        protected override Review CreateEntity()
        {
            Project project = Storage.Instance.CurrentProject;
            User user = Storage.Instance.CurrentUser;

            Review review = new Review
                                {
                                    Id = GuidHelper.NewGuid(),
                                    Project = project,
                                    Author = user
                                };
            if (!project.SimpleWorkflow)
                review.Moderator = user;

            review.Assignees.Add(new ReviewAssignee
                                         {
                                             Id = GuidHelper.NewGuid(),
                                             Review = review,
                                             User = user
                                         });

            ReviewRepository repository = new ReviewRepository
                                              {
                                                  Id = GuidHelper.NewGuid(),
                                                  Review = review,
                                                  RowInfo = RowInfo.Now
                                              };
            repository.Editions.Add(
                new ReviewEdition
                    {
                        EditionNo = 1,
                        Id = GuidHelper.NewGuid(),
                        ReviewRepository = repository,
                        Revisions = new RevisionSet(string.Empty),
                        RowInfo = RowInfo.Now
                    });
            review.Repositories.Add(repository);
            return review;
        }

        protected override ViewFilter<Review> CreateViewFilter()
        {
            return new ReviewViewFilter(this.ChangeContext, ChangeContexts.Comments);
        }

        protected override void OnStorageUpdated()
        {
            // The same capture-before-base pattern as OnStorageItemsChanged, followed by a
            // CommentParentId notification so bindings pick up the refreshed selection.
            Guid? selectedReviewId = GetReviewId(this.Review);
            base.OnStorageUpdated();
            this.UpdateSelectedReview(selectedReviewId);

            this.OnPropertyChanged("CommentParentId");
        }

        /// <summary>
        /// Comments with empty text are canceled rather than saved. Other comments that are dirty
        /// or have dirty replies are applied and their replies committed. The first failure returns
        /// false and leaves any later comments unsaved.
        /// </summary>
        private bool CheckCommentChanges()
        {
            List<CommentViewModel> commentsToSave = new List<CommentViewModel>();
            List<CommentViewModel> commentsToRemove = new List<CommentViewModel>();
            // first we revert changed comments with empty text
            foreach (CommentViewModel comment in this.Comments.Entities)
            {
                if (String.IsNullOrEmpty(comment.Text))
                    commentsToRemove.Add(comment);
                else if (comment.IsDirty || comment.AreRepliesDirty)
                    commentsToSave.Add(comment);
            }

            foreach (CommentViewModel comment in commentsToRemove)
            {
                comment.Cancel(true);
            }

            foreach (CommentViewModel comment in commentsToSave)
            {
                if (!comment.Apply(false))
                    return false;

                if (!comment.CommitReplies())
                    return false;
            }
            return true;
        }

        private void SetSelectedItem(ISelectableItemIdentifier itemIdentifier, bool raiseEvent)
        {
            // The flag is reset in finally, so a throwing handler cannot leave filter reloads
            // suppressed.
            this.isSettingReviewId = true;
            try
            {
                if (raiseEvent && this.selectedReviewChanged != null)
                    this.selectedReviewChanged(this, ParamEventArgs.From(itemIdentifier));

                OnPropertyChanged("CommentParentId");
            }
            finally
            {
                this.isSettingReviewId = false;
            }
        }

        private Guid? GetReviewId(CommentParent parent)
        {
            if (parent == null || parent.Review == null || parent.Review.Entity == null)
                return null;

            return parent.Review.Entity.Id;
        }

        /// <summary>
        /// Returns quietly if any entry still carries the id. A null id matches entries without a
        /// review, such as project entries. With no match, for example an empty list, the layout
        /// switches to the review list.
        /// </summary>
        private void UpdateSelectedReview(Guid? selectedReviewId)
        {
            foreach (CommentParent parent in this.Entities)
            {
                if (selectedReviewId == GetReviewId(parent))
                    return;
            }
            this.boardViewModel.LayoutViewModel.SwitchToReviewList();
        }

        private void HandleNavigateToComment(object sender, ParamEventArgs<Comment> e)
        {
            this.boardViewModel.LayoutViewModel.SwitchToReviewDetails();
        }

        /// <summary>
        /// Selects the first entry containing the review and shows its details; if no entry
        /// contains it, nothing changes.
        /// </summary>
        private void HandleNavigateToReview(object sender, ParamEventArgs<Review> e)
        {
            foreach (CommentParent parent in this.Entities)
            {
                if (parent.ContainEntity(e.Param))
                {
                    this.Review = parent;
                    this.boardViewModel.LayoutViewModel.SwitchToReviewDetails();
                    return;
                }
            }
        }

        /// <summary>
        /// Filter changes reload the list unless they were caused by a selection that is still
        /// being applied.
        /// </summary>
        private void OnFiltersChanged(object sender, EventArgs e)
        {
            if (!this.isSettingReviewId)
                Update();
        }
    }
}
