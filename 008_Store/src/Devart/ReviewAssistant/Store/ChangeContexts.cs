using System;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Contracts;
using Devart.Common;

namespace Devart.ReviewAssistant.Store
{
    public class ChangeContexts
    {
        ChangeContexts()
        {
            Storage.Instance.Updated.AddHandler(this, OnStorageUpdated);
        }

        public static readonly ItemsChangeContext<User> Users = new StorageChangeContext(Storage.Instance).Users;
        public static readonly ProjectsChangeContext Projects = new StorageChangeContext(Storage.Instance).Projects;
        public static readonly ItemsChangeContext<Review> Reviews = new StorageChangeContext(Storage.Instance).Reviews;
        public static readonly ItemsChangeContext<Comment> Comments = new StorageChangeContext(Storage.Instance).Comments;
        public static readonly RepliesChangeContext Replies = new StorageChangeContext(Storage.Instance).Replies;


        private ChangeContexts _instance = new ChangeContexts();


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
