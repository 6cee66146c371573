/*
 * Written from its only caller, RevisionCommentAction: the message shown when a comment's review is
 * not in the board's review list.
 */
namespace Devart.ReviewAssistant
{
    internal static class HierarchyItemViewModel
    {
        public static string ReviewNotSpecifiedString
        {
            get { return "The review of the comment is not in the review list."; }
        }
    }
}
