/*
 * Plain strings that View/ChooseRevisionsDialog names by key (Text.*); written from their names and
 * the way the dialog formats them.
 */
namespace Devart.ReviewAssistant.Properties
{
    internal static class Text
    {
        public static string Changeset { get { return "Changeset"; } }

        public static string Shelveset { get { return "Shelveset"; } }

        public static string From { get { return "from"; } }

        public static string RevisionTypeAdded { get { return "Added"; } }

        public static string RevisionTypeAddedAndMoved { get { return "Added and moved"; } }

        public static string RevisionTypeDeleted { get { return "Deleted"; } }

        public static string RevisionTypeDeletedAndMoved { get { return "Deleted and moved"; } }

        public static string RevisionTypeMoved { get { return "Moved"; } }

        /// <summary>{0}: the file's old path.</summary>
        public static string DataGridMove { get { return "Moved from {0}"; } }

        /// <summary>{0}: Changeset or Shelveset.</summary>
        public static string SelectElement_Title { get { return "Select {0}s"; } }

        /// <summary>{0}: Changeset or Shelveset.</summary>
        public static string EditReviewRevisions_Title { get { return "Edit Review {0}s"; } }

        /// <summary>{0}: Changeset(s) or Shelveset(s).</summary>
        public static string ReviewElements_Selected { get { return "Selected {0}:"; } }

        /// <summary>{0}: Changeset(s) or Shelveset(s).</summary>
        public static string ReviewElements_Existing { get { return "{0} in the review:"; } }

        /// <summary>{0}: "from " when a range start is given, otherwise empty.</summary>
        public static string Dialog_SearchDataNotFound { get { return "No revisions found {0}the specified point."; } }
    }
}
