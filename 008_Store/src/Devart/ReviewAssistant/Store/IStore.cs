namespace Devart.ReviewAssistant.Store
{
    /// <summary>
    /// Exact source of change, store issues with such granularity.
    /// </summary>
    public enum ChangeSource
    {
        /// <summary>
        /// Changes from User interface.
        /// </summary>
        Board = 1,

        /// <summary>
        /// Changes from Options.
        /// </summary>
        Options = 2,

        /// <summary>
        /// Global changes to all data.
        /// </summary>
        All = 3
    }

    public enum ItemChangeType
    {
        Added, Removed, Changed        
    }

    public enum CommentParentType
    {
        Unknown = 0,
        Project,
        Review
    }
}
