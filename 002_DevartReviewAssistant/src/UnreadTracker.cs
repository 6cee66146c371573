/*
 * Written from its callers (ReviewViewModel, ReviewsViewModel, CommentViewModel, CommentsViewModel,
 * FileItemViewModel, ReviewRepositoryViewModel, FolderItemViewModel, RevisionCommentAction and 011
 * ReviewAssistantService): the read state of reviews, comments and review files, kept in the saved
 * options (ReviewAssistantOptions.Instance.UnreadOptions).
 * A review or comment is read when its stored state is not IsUnread and was stored for the item as
 * it is now (the review's last change; the comment's posting and last change); an item with no
 * stored state is read only when the current user wrote it. A file is read when the stored stamp is
 * for its edition or a later one. Changed carries the ids of the reviews and comments whose state
 * changed, once per outermost BeginUpdate/EndUpdate; FileItems.IsReadChanged carries the review id.
 * After each update of the storage ChangesReceived tells whether nothing became unread (true) or
 * something did (false).
 */
using System;
using System.Collections.Generic;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant
{
    public sealed class UnreadTracker
    {
        private static UnreadTracker instance;

        private readonly ReviewReadStates reviews;
        private readonly CommentReadStates comments;
        private readonly FileItemReadStates fileItems;
        private readonly WeakParamEvent<HashSet<Guid>> changed;
        private HashSet<Guid> changedIds = new HashSet<Guid>();
        private HashSet<Guid> unreadIds;
        private int updateCount;

        private UnreadTracker()
        {
            reviews = new ReviewReadStates(this);
            comments = new CommentReadStates(this);
            fileItems = new FileItemReadStates(this);
            changed = new WeakParamEvent<HashSet<Guid>>(this);
            Storage.Instance.Updated.AddHandler(this, StorageUpdated);
        }

        public static UnreadTracker Instance
        {
            get
            {
                if (instance == null)
                    instance = new UnreadTracker();
                return instance;
            }
        }

        public event ParamEventHandler<bool> ChangesReceived;

        public ReviewReadStates Reviews
        {
            get { return reviews; }
        }

        public CommentReadStates Comments
        {
            get { return comments; }
        }

        public FileItemReadStates FileItems
        {
            get { return fileItems; }
        }

        public WeakParamEvent<HashSet<Guid>> Changed
        {
            get { return changed; }
        }

        private static UnreadOptions Options
        {
            get { return ReviewAssistantOptions.Instance.UnreadOptions; }
        }

        public void BeginUpdate()
        {
            updateCount++;
        }

        public void EndUpdate()
        {
            updateCount--;
            if (updateCount == 0)
                RaiseChanged();
        }

        public int GetTotalCommentCount(CommentParentId parentId)
        {
            int count = 0;
            foreach (Comment comment in Storage.Instance.Comments.Items)
            {
                if (!comment.IsDeleted && CommentParentId.FromComment(comment) == parentId)
                    count++;
            }
            return count;
        }

        public int GetUnreadCommentCount(CommentParentId parentId)
        {
            int count = 0;
            foreach (Comment comment in Storage.Instance.Comments.Items)
            {
                if (!comment.IsDeleted && CommentParentId.FromComment(comment) == parentId && !comments.IsRead(comment.Id))
                    count++;
            }
            return count;
        }

        private void OnItemChanged(Guid id)
        {
            changedIds.Add(id);
            if (updateCount == 0)
                RaiseChanged();
        }

        private void RaiseChanged()
        {
            if (changedIds.Count == 0)
                return;
            HashSet<Guid> ids = changedIds;
            changedIds = new HashSet<Guid>();
            changed.Invoke(ParamEventArgs.From(ids));
        }

        private static bool IsCurrentUser(User user)
        {
            User currentUser = Storage.Instance.CurrentUser;
            return user != null && currentUser != null && user.Id == currentUser.Id;
        }

        private void StorageUpdated(object sender, StorageChangeEventArgs e)
        {
            HashSet<Guid> unread = new HashSet<Guid>();
            foreach (Review review in Storage.Instance.Reviews.Items)
            {
                if (!review.IsDeleted && !reviews.IsRead(review.Id))
                    unread.Add(review.Id);
            }
            foreach (Comment comment in Storage.Instance.Comments.Items)
            {
                if (!comment.IsDeleted && !comments.IsRead(comment.Id))
                    unread.Add(comment.Id);
            }

            bool nothingNew = true;
            if (unreadIds != null)
            {
                foreach (Guid id in unread)
                {
                    if (!unreadIds.Contains(id))
                    {
                        nothingNew = false;
                        break;
                    }
                }
            }
            unreadIds = unread;

            ParamEventHandler<bool> handler = ChangesReceived;
            if (handler != null)
                handler(this, ParamEventArgs.From(nothingNew));
        }

        public abstract class ReadStates<TStamp> where TStamp : IEquatable<TStamp>
        {
            private readonly UnreadTracker tracker;

            internal ReadStates(UnreadTracker tracker)
            {
                this.tracker = tracker;
            }

            internal abstract UnreadOptions.ReadStateItems<Guid, TStamp> Items { get; }

            /// <summary>The stamp of the item as it is now; false when the item is unknown.</summary>
            internal abstract bool TryGetStamp(Guid id, out TStamp stamp, out bool isOwn);

            public bool IsRead(Guid id)
            {
                TStamp stamp;
                bool isOwn;
                if (!TryGetStamp(id, out stamp, out isOwn))
                    return true;

                ItemReadState<TStamp> state;
                if (!Items.TryGetValue(id, out state) || state == null)
                    return isOwn;

                return state.ReadState != ReadState.IsUnread && state.Stamp != null && state.Stamp.Equals(stamp);
            }

            public void MarkAsRead(Guid id)
            {
                SetReadState(id, ReadState.IsRead);
            }

            public void MarkAsUnread(Guid id)
            {
                SetReadState(id, ReadState.IsUnread);
            }

            public void SynchronizeReadState(Guid id, ItemReadState<TStamp> state)
            {
                if (state == null)
                    Items.RemoveValue(id);
                else
                    Items.SetValue(id, state);
                tracker.OnItemChanged(id);
            }

            private void SetReadState(Guid id, ReadState readState)
            {
                TStamp stamp;
                bool isOwn;
                if (!TryGetStamp(id, out stamp, out isOwn))
                    return;
                Items.SetValue(id, new ItemReadState<TStamp> { Stamp = stamp, ReadState = readState });
                tracker.OnItemChanged(id);
            }
        }

        public sealed class ReviewReadStates : ReadStates<DateTime>
        {
            internal ReviewReadStates(UnreadTracker tracker)
                : base(tracker)
            {
            }

            internal override UnreadOptions.ReadStateItems<Guid, DateTime> Items
            {
                get { return Options.Reviews; }
            }

            internal override bool TryGetStamp(Guid id, out DateTime stamp, out bool isOwn)
            {
                Review review = Storage.Instance.Reviews.GetItemById(id);
                stamp = review == null || review.RowInfo == null ? DateTime.MinValue : review.RowInfo.Modified;
                isOwn = review != null && IsCurrentUser(review.Author);
                return review != null;
            }
        }

        public sealed class CommentReadStates : ReadStates<DatePair>
        {
            internal CommentReadStates(UnreadTracker tracker)
                : base(tracker)
            {
            }

            internal override UnreadOptions.ReadStateItems<Guid, DatePair> Items
            {
                get { return Options.Comments; }
            }

            internal override bool TryGetStamp(Guid id, out DatePair stamp, out bool isOwn)
            {
                Comment comment = Storage.Instance.Comments.GetItemById(id);
                stamp = comment == null || comment.RowInfo == null ? null : new DatePair { Date1 = comment.RowInfo.Created, Date2 = comment.RowInfo.Modified };
                isOwn = comment != null && IsCurrentUser(comment.Author);
                return comment != null;
            }
        }

        public sealed class FileItemReadStates
        {
            private readonly UnreadTracker tracker;

            internal FileItemReadStates(UnreadTracker tracker)
            {
                this.tracker = tracker;
            }

            public event ParamEventHandler<Guid> IsReadChanged;

            public bool IsRead(FileItem fileItem)
            {
                int readEditionNo;
                return IsRead(fileItem, out readEditionNo);
            }

            /// <summary>readEditionNo is the edition the file was last read in, or -1.</summary>
            public bool IsRead(FileItem fileItem, out int readEditionNo)
            {
                FileItemStamp stamp;
                readEditionNo = -1;
                if (!Options.FileItems.TryGetValue(GetKey(fileItem), out stamp) || stamp == null)
                    return false;
                readEditionNo = stamp.EditionNo;
                return stamp.EditionNo >= fileItem.ReviewEdition.EditionNo;
            }

            public void MarkAsRead(FileItem fileItem)
            {
                ReviewEdition edition = fileItem.ReviewEdition;
                SetIsRead(edition.ReviewRepository.Review, GetKey(fileItem), new FileItemStamp(edition.EditionNo, edition.Revisions.LastRevision ?? string.Empty), true);
            }

            public void MarkAsUnread(FileItem fileItem)
            {
                SetIsRead(fileItem.ReviewEdition.ReviewRepository.Review, GetKey(fileItem), null, false);
            }

            public void SetIsRead(Review review, FileItemKey key, FileItemStamp stamp, bool isRead)
            {
                if (isRead)
                    Options.FileItems.SetValue(key, stamp);
                else
                    Options.FileItems.RemoveValue(key);
                OnIsReadChanged(review == null ? Guid.Empty : review.Id);
            }

            public void SynchronizeReadState(FileItemKey key, FileItemStamp stamp)
            {
                if (stamp == null)
                    Options.FileItems.RemoveValue(key);
                else
                    Options.FileItems.SetValue(key, stamp);

                foreach (Review review in Storage.Instance.Reviews.Items)
                {
                    foreach (ReviewRepository repository in review.Repositories)
                    {
                        if (repository.Id == key.ReviewRepositoryId)
                        {
                            OnIsReadChanged(review.Id);
                            return;
                        }
                    }
                }
            }

            private static FileItemKey GetKey(FileItem fileItem)
            {
                return new FileItemKey(fileItem.RelativePath, fileItem.ReviewEdition.ReviewRepositoryId);
            }

            private void OnIsReadChanged(Guid reviewId)
            {
                ParamEventHandler<Guid> handler = IsReadChanged;
                if (handler != null)
                    handler(tracker, ParamEventArgs.From(reviewId));
            }
        }
    }
}
