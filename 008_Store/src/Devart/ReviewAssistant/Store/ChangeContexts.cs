/*
 * Exposes shared change contexts for users, projects, reviews, comments and replies, all taken
 * from one StorageChangeContext built over Storage.Instance. Whenever storage raises Updated, it
 * reverts every item in those contexts; the single private instance exists only to hold that
 * subscription.
 */
using System;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Contracts;
using Devart.Common;

namespace Devart.ReviewAssistant.Store
{
    public class ChangeContexts
    {
        /// <summary>
        /// The only instance is the static _instance, created during type initialization, which
        /// registers the update handler.
        /// </summary>
        ChangeContexts()
        {
            Storage.Instance.Updated.AddHandler(this, OnStorageUpdated);
        }

        /// <summary>
        /// Static fields initialize in textual order, so Context must stay above the five fields
        /// read from it; otherwise they would read a null Context.
        /// </summary>
        private static readonly StorageChangeContext Context = new StorageChangeContext(Storage.Instance);

        public static readonly ItemsChangeContext<User> Users = Context.Users;
        public static readonly ProjectsChangeContext Projects = Context.Projects;
        public static readonly ItemsChangeContext<Review> Reviews = Context.Reviews;
        public static readonly ItemsChangeContext<Comment> Comments = Context.Comments;
        public static readonly RepliesChangeContext Replies = Context.Replies;


        private static readonly ChangeContexts _instance = new ChangeContexts();


        /// <summary>
        /// Reverts all items in each context's storage context, in the order users, projects,
        /// reviews, comments, replies.
        /// </summary>
        void OnStorageUpdated(Object sender, StorageChangeEventArgs e)
        {
            Users.StorageContext.RevertAllItems();
            Projects.StorageContext.RevertAllItems();
            Reviews.StorageContext.RevertAllItems();
            Comments.StorageContext.RevertAllItems();
            Replies.StorageContext.RevertAllItems();
        }
    }
}
