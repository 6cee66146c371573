using System.ComponentModel;

namespace Devart.ReviewAssistant.Models
{
    /// <summary>
    /// Роли, которые пользователь может играть в чужом ревью
    /// </summary>
    public enum ReviewRole
    {
        [Description("Moderator")]
        Moderator,
        [Description("Reviewer")]
        Reviewer,
        [Description("Author")]
        Assignee,
        [Description("Creator")]
        Creator,
        [Description("Owner")]
        Owner,
        [Description("Implicit Watcher")]
        ImplicitWatcher,
        [Description("Watcher")]
        Watcher,

        // Other names callers use for the same roles.
        [Description("Author")]
        Author = Assignee,
        [Description("Author")]
        Editor = Assignee,
        [Description("Owner")]
        ProjectOwner = Owner,
        [Description("Owner")]
        ProjectAdmin = Owner,
        // The names ServiceUtils.GetReviewRoles gives to the moderator, creator and watcher flags.
        [Description("Moderator")]
        ProjectAuthor = Moderator,
        [Description("Creator")]
        RepositoryMember = Creator,
        [Description("Watcher")]
        Participant = Watcher
    }
}
