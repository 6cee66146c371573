namespace Devart.ReviewAssistant.VersionControl
{
    /// <summary>
    /// Describes the result of an current version control operation execution.
    /// </summary>
    public enum VCOperationResultType
    {
        /// <summary>
        /// Indicates that the operation has finished successfully.
        /// </summary>
        Success = 0,

        /// <summary>
        /// Indicates that the operation was cancelled by user.
        /// </summary>
        Canceled = 1,

        /// <summary>
        /// Indicates that common error took place.
        /// </summary>
        CommonError = 2,

        /// <summary>
        /// Indicates that the file was not found.
        /// </summary>
        FileNotFoundError = 3
    }
}
