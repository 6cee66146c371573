/*
 * Lists roles a user can hold in a review. Each Description attribute holds the label text, which
 * differs from the member name for Assignee, shown as "Author".
 */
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
        Watcher
    }
}
