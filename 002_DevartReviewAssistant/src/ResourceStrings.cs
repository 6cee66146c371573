/*
 * Plain strings named by key that the view models use (ProductInfo, ProjectSelector,
 * ProjectsViewModel, ProjectUserViewModel); written from their names and the way the callers
 * join them.
 */
namespace Devart.ReviewAssistant
{
    internal static class ResourceStrings
    {
        public static string ReviewAssistant { get { return "Review Assistant"; } }

        public static string DevartCompany { get { return "Devart"; } }

        /// <summary>{0}: product name, {1}: product version.</summary>
        public static string ReportBugLinkFormat { get { return "http://www.vendor.example/reviewassistant/feedback.html?product={0}&version={1}"; } }

        /// <summary>Followed by the kind of item in lower case, e.g. "new review".</summary>
        public static string DoNotOverwriteItem { get { return "Do not create the "; } }

        /// <summary>Follows the kind of item, e.g. "New Review Project".</summary>
        public static string Project { get { return " Project"; } }

        public static string Select { get { return "Select"; } }

        public static string UserMustBeSpecified { get { return "Please select a user."; } }

        public static string DeletedUserMark { get { return " (deleted)"; } }

        public static string CantAddMoreProjectExeceedLimitCount { get { return "You cannot add more projects: the license limit is reached."; } }
    }
}
