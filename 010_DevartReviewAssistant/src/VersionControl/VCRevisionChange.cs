/*
 * Records one changed path as a relative file path, an optional earlier path and the kind of file
 * operation. All three are plain settable properties with no checks.
 */
namespace Devart.ReviewAssistant.VersionControl
{
    using Devart.ReviewAssistant.Common;

    /// <summary>
    /// Represents information on changes to a file or directory.
    /// </summary>
    public class VCRevisionChange
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VCRevisionChange"/> class.
        /// </summary>
        /// <param name="relativeFilePath">A relative file path that has been changed.</param>
        /// <param name="changeType">Shows what exactly has been done with the file.</param>
        public VCRevisionChange(string relativeFilePath, FileItemOperation changeType)
        {
            // This constructor leaves OldRelativeFilePath null.
            this.RelativeFilePath = relativeFilePath;
            this.ChangeType = changeType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VCRevisionChange"/> class.
        /// </summary>
        /// <param name="relativeFilePath">A relative file path that has been changed.</param>
        /// <param name="oldRelativeFilePath">A relative file path that is now changed.</param>
        /// <param name="changeType">Shows what exactly has been done with the file.</param>
        public VCRevisionChange(string relativeFilePath, string oldRelativeFilePath, FileItemOperation changeType)
        {
            // The only constructor that sets OldRelativeFilePath. When SplitByRepositories moves a
            // change to another repository, it rebuilds the change with this form and so keeps the
            // earlier path.
            this.RelativeFilePath = relativeFilePath;
            this.OldRelativeFilePath = oldRelativeFilePath;
            this.ChangeType = changeType;
        }

        /// <summary>
        /// Gets or sets a value indicating what exactly has been done with the file.
        /// </summary>
        public FileItemOperation ChangeType { get; set; }

        /// <summary>
        /// Gets or sets the relative file path that has been changed.
        /// </summary>
        public string RelativeFilePath { get; set; }

        /// <summary>
        /// Gets or sets the relative file path that is now changed.
        /// </summary>
        public string OldRelativeFilePath { get; set; }
    }
}
