/*
 * Written from its callers (BoardViewModel, ReviewsViewModel, ReviewViewModel, LayoutViewModel,
 * CommentViewModel, AddCommentActionBase, AddCommentFromBoardAction, ViewModelList in
 * CommentsViewModel.IBuildInCommentsViewModel.cs, 011 AddCommentAtCursorAction, View BoardControl):
 * the comments of the review or project selected in the board's review list. The comments come from
 * ChangeContexts.Comments through CommentViewFilter (the selected parent and the search text) and
 * are sorted by CommentComparer. ReviewViewModel is the selected review's view model (null for a
 * project or no selection); the handlers given to AddChangedHandler run when the selection changes.
 * Items is the list the comments pane shows (ViewModelList: the review, a separator, the comments
 * and a closing adornment).
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Devart.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant
{
    public class CommentsViewModel : StorageEntityListViewModel<Comment, CommentViewModel>
    {
        private readonly BoardViewModel boardViewModel;
        private readonly ViewModelList items;
        private EventHandler changedHandlers;
        private ICommand addUnassociatedCommentCommand;
        private ICommand markAllAsReadCommand;

        public CommentsViewModel(BoardViewModel boardViewModel)
        {
            this.boardViewModel = boardViewModel;
            boardViewModel.ReviewsViewModel.SelectedReviewChanged += OnSelectedReviewChanged;
            ViewOptions.Instance.FilterOptions.Changed.AddHandler(this, OnFiltersChanged);
            items = new ViewModelList(this);
        }

        public ReviewViewModel ReviewViewModel
        {
            get
            {
                CommentParent parent = boardViewModel.ReviewsViewModel == null ? null : boardViewModel.ReviewsViewModel.Review;
                return parent == null ? null : parent.Review;
            }
        }

        public ObservableCollection<ViewModelBase> Items
        {
            get { return items; }
        }

        public ICommand AddUnassociatedCommentCommand
        {
            get
            {
                if (addUnassociatedCommentCommand == null)
                    addUnassociatedCommentCommand = ActionsManager.CreateDelegateCommand<AddCommentFromBoardAction>(this);
                return addUnassociatedCommentCommand;
            }
        }

        public ICommand MarkAllAsReadCommand
        {
            get
            {
                if (markAllAsReadCommand == null)
                    markAllAsReadCommand = new DelegateCommand(() => Entities.Count > 0, MarkAllAsRead);
                return markAllAsReadCommand;
            }
        }

        public void AddChangedHandler(EventHandler handler)
        {
            changedHandlers = (EventHandler)Delegate.Combine(changedHandlers, handler);
        }

        public void RemoveChangedHandler(EventHandler handler)
        {
            changedHandlers = (EventHandler)Delegate.Remove(changedHandlers, handler);
        }

        protected override ItemsChangeContext<Comment> ChangeContext
        {
            get { return ChangeContexts.Comments; }
        }

        protected override IComparer<Comment> Comparer
        {
            get { return new CommentComparer(); }
        }

        protected override ViewFilter<Comment> CreateViewFilter()
        {
            return new CommentViewFilter(ChangeContext);
        }

        protected override CommentViewModel CreateViewModel(Comment entity)
        {
            return new CommentViewModel(entity, true);
        }

        /// <summary>
        /// Comments are added through AddUnassociatedCommentCommand and the add-comment actions,
        /// which fill the comment from the review and the file.
        /// </summary>
        protected override Comment CreateEntity()
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            boardViewModel.ReviewsViewModel.SelectedReviewChanged -= OnSelectedReviewChanged;
            ViewOptions.Instance.FilterOptions.Changed.RemoveHandler(this, OnFiltersChanged);
            base.Dispose(disposing);
        }

        private void MarkAllAsRead()
        {
            UnreadTracker.Instance.BeginUpdate();
            try
            {
                foreach (CommentViewModel comment in Entities)
                    UnreadTracker.Instance.Comments.MarkAsRead(comment.Entity.Id);
            }
            finally
            {
                UnreadTracker.Instance.EndUpdate();
            }
        }

        private void OnSelectedReviewChanged(object sender, ParamEventArgs<ISelectableItemIdentifier> e)
        {
            OnPropertyChanged("ReviewViewModel");
            if (changedHandlers != null)
                changedHandlers(this, EventArgs.Empty);
        }

        private void OnFiltersChanged(object sender, EventArgs e)
        {
            Update();
        }
    }
}
