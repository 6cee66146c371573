/*
 * Written from its callers (ReviewsViewModel, ReviewViewModel, AddCommentFromBoardAction,
 * RevisionCommentAction, 011 AddCommentAtCursorAction, View ReviewsControl): one row of the board's
 * review list. A row is a review (with its ReviewViewModel), a project whose comments belong to no
 * review, or the empty selection. The review row hands the list's calls (Apply, Cancel, dirty state,
 * events) to its ReviewViewModel; the other rows have nothing to apply. Rows sort projects first
 * (by name), then reviews, new ones first, then by last change, newest first. The list groups rows
 * by Project.Title.
 */
using System;
using Devart.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant
{
    public class CommentParent : IStorageViewModel<Review>, ISelectableItem, IComparable<CommentParent>, IComparable
    {
        private readonly BoardViewModel boardViewModel;
        private readonly ReviewViewModel review;
        private readonly Project project;
        private readonly CommentParentId id;
        private readonly WeakParamEvent<Review> applied;
        private readonly WeakParamEvent<Review> canceled;
        private readonly WeakParamEvent<Review> removed;
        private readonly WeakEvent isDirtyChanged;

        public CommentParent(BoardViewModel boardViewModel)
        {
            this.boardViewModel = boardViewModel;
            id = new CommentParentId();
            applied = new WeakParamEvent<Review>(this);
            canceled = new WeakParamEvent<Review>(this);
            removed = new WeakParamEvent<Review>(this);
            isDirtyChanged = new WeakEvent(this);
        }

        public CommentParent(BoardViewModel boardViewModel, Project project)
            : this(boardViewModel)
        {
            this.project = project;
            id = new CommentParentId(project);
        }

        public CommentParent(BoardViewModel boardViewModel, ReviewViewModel review)
            : this(boardViewModel)
        {
            this.review = review;
            project = review.Editable.Project;
            id = new CommentParentId(review.Entity);
        }

        public CommentParentId Id
        {
            get { return id; }
        }

        public ReviewViewModel Review
        {
            get { return review; }
        }

        public ReviewViewModel ViewModel
        {
            get { return review; }
        }

        public ProjectGroup Project
        {
            get { return project == null ? null : new ProjectGroup(project); }
        }

        public string DistinctiveProjectName
        {
            get { return GetDistinctiveProjectName(project); }
        }

        public static string GetDistinctiveProjectName(Project project)
        {
            return project == null ? string.Empty : project.Name;
        }

        #region ISelectableItem

        public string ListItemName
        {
            get
            {
                if (review != null)
                    return review.Editable.Title;
                return project == null ? string.Empty : project.Name;
            }
        }

        public ISelectableItemIdentifier ListItemId
        {
            get { return new GuidSelectableItemIdentifier(id.ItemId); }
        }

        #endregion

        #region IStorageViewModel<Review>

        public WeakParamEvent<Review> Applied
        {
            get { return review != null ? review.Applied : applied; }
        }

        public WeakParamEvent<Review> Canceled
        {
            get { return review != null ? review.Canceled : canceled; }
        }

        public WeakParamEvent<Review> Removed
        {
            get { return review != null ? review.Removed : removed; }
        }

        public WeakEvent IsDirtyChanged
        {
            get { return review != null ? review.IsDirtyChanged : isDirtyChanged; }
        }

        public bool IsDirty
        {
            get { return review != null && review.IsDirty; }
            set
            {
                if (review != null)
                    review.IsDirty = value;
            }
        }

        public bool ContainEntity(Review entity)
        {
            return review != null && review.ContainEntity(entity);
        }

        public bool Cancel(bool forced)
        {
            return review == null || review.Cancel(forced);
        }

        public bool Apply(bool isSilentApply)
        {
            return review == null || review.Apply(isSilentApply);
        }

        #endregion

        #region IComparable

        public int CompareTo(CommentParent other)
        {
            if (other == null)
                return 1;

            int result = (id.Type == CommentParentType.Review).CompareTo(other.id.Type == CommentParentType.Review);
            if (result != 0)
                return result;

            if (review == null || other.review == null)
                return string.Compare(ListItemName, other.ListItemName, StringComparison.CurrentCultureIgnoreCase);

            result = new ReviewComparer().Compare(review.Entity, other.review.Entity);
            if (result != 0)
                return result;

            return other.review.Entity.RowInfo.Modified.CompareTo(review.Entity.RowInfo.Modified);
        }

        int IComparable.CompareTo(object obj)
        {
            return CompareTo(obj as CommentParent);
        }

        #endregion

        /// <summary>
        /// The project a row belongs to, as the list groups it: by Title.
        /// </summary>
        public sealed class ProjectGroup
        {
            public ProjectGroup(Project project)
            {
                Entity = project;
            }

            public Project Entity { get; private set; }

            public string Title
            {
                get { return GetDistinctiveProjectName(Entity); }
            }
        }
    }
}
