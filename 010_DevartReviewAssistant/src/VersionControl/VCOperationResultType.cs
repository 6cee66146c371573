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
        FileNotFoundError = 3,

        // Other names callers use for the same results.

        /// <summary>
        /// Same as <see cref="Success"/>.
        /// </summary>
        Ok = Success,

        /// <summary>
        /// Same as <see cref="Success"/>.
        /// </summary>
        Successful = Success,

        /// <summary>
        /// Same as <see cref="Success"/>.
        /// </summary>
        Succeed = Success,

        /// <summary>
        /// Same as <see cref="CommonError"/>.
        /// </summary>
        ConnectionError = CommonError,

        /// <summary>
        /// Same as <see cref="FileNotFoundError"/>: the file is not in the repository at that revision.
        /// </summary>
        Archived = FileNotFoundError
    }
}
