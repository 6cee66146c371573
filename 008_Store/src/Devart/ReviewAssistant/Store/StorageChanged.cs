/*
 * Wraps an existing storage context so that changes to comments, users, projects, replies and
 * reviews can be staged per category and then committed or reverted together. The constructor
 * builds one change context per category over the matching collection of the wrapped context,
 * passing itself as owner. Commits stop at the first error, while reverts always run for all five
 * categories. A separate event-args type carries the set of category objects that changed.
 */
namespace Devart.ReviewAssistant.Store
{
    using System;
    
    using Devart.ReviewAssistant.Models;
    using Devart.ReviewAssistant.Contracts;

    public class StorageChangeContext : IStorageContext
    {
        public StorageChangeContext(IStorageContext context)
        {
            // Checked before any child context is built, so a null argument leaves no partly
            // constructed wrapper.
            if (context == null) throw new ArgumentNullException("context");

            Comments = new ItemsChangeContext<Comment>(this, context.Comments);
            Users = new ItemsChangeContext<User>(this, context.Users);
            Projects = new ProjectsChangeContext(this, context.Projects);
            Replies = new RepliesChangeContext(this, context.Replies);
            Reviews = new ItemsChangeContext<Review>(this, context.Reviews);
        }

        public ItemsChangeContext<Comment> Comments { get; private set; }

        public ItemsChangeContext<User> Users { get; private set; }

        public ProjectsChangeContext Projects { get; private set; }

        public RepliesChangeContext Replies { get; private set; }

        public ItemsChangeContext<Review> Reviews { get; private set; }

        /// <summary>
        /// Commits in the order users, projects, reviews, comments, replies; on the first error
        /// that result is returned and the later categories are not committed.
        /// </summary>
        public OperationResult CommitAllItems()
        {
            OperationResult result = Users.CommitAllItems();
            if (result.IsError)
                return result;

            result = Projects.CommitAllItems();
            if (result.IsError)
                return result;

            result = Reviews.CommitAllItems();
            if (result.IsError)
                return result;

            result = Comments.CommitAllItems();
            if (result.IsError)
                return result;

            // The reply commit's result is returned as is, whether it succeeded or failed.
            result = Replies.CommitAllItems();

			return result;
        }

        /// <summary>
        /// Has no early exit and returns nothing, so every category is reverted even if an earlier
        /// revert changed nothing.
        /// </summary>
        public void RevertAllItems()
        {
            Comments.RevertAllItems();
            Users.RevertAllItems();
            Projects.RevertAllItems();
            Replies.RevertAllItems();
            Reviews.RevertAllItems();
        }

        #region IStorageContext Members

        IItemsContext<Comment> IStorageContext.Comments
        {
            get { return Comments; }
        }

        IItemsContext<User> IStorageContext.Users
        {
            get { return Users; }
        }

        IItemsContext<Project> IStorageContext.Projects
        {
            get { return Projects; }
        }

        IItemsContext<Reply> IStorageContext.Replies
        {
            get { return Replies; }
        }

        IItemsContext<Review> IStorageContext.Reviews
        {
            get { return Reviews; }
        }

        /// <summary>
        /// Repositories are served by the same projects context, so ProjectsChangeContext must also
        /// act as the repository items context.
        /// </summary>
        IItemsContext<Repository> IStorageContext.Repositories
        {
            get { return Projects; }
        }

        #endregion
    }

    public class StorageChangeEventArgs : EventArgs
    {
        readonly object[] changedCategories;

        public StorageChangeEventArgs(params object[] categories)
        {
            changedCategories = categories;
        }

        /// <summary>
        /// Array.IndexOf compares with Equals, so a category matches if it equals one passed to the
        /// constructor; passing an explicit null array makes every check false.
        /// </summary>
        public bool IsCategoryChanged(object category)
        {
            if (changedCategories != null && Array.IndexOf(changedCategories, category) >= 0)
                return true;
            return false;
        }
    }
}
