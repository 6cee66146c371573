/*
 * Groups the per-type item lookups: comments, users, projects, replies, reviews and repositories.
 * Models such as User reach these through a Context property.
 */
namespace Devart.ReviewAssistant.Models
{
    public interface IStorageContext
    {
        IItemsContext<Comment> Comments { get; }
        IItemsContext<User> Users { get; }
        IItemsContext<Project> Projects { get; }
        IItemsContext<Reply> Replies { get; }
        IItemsContext<Review> Reviews { get; }
        IItemsContext<Repository> Repositories { get; }
    }

    public interface IStorageContextHolder
    {
        IStorageContext Context { get; set; }
    }
}
