/*
 * Pairs a file operation with the base directory it applies to, as a mutable holder with no
 * validation; both values can be replaced after construction.
 */
namespace Devart.ReviewAssistant.VersionControl
{
    using Devart.ReviewAssistant.Common;
    using Devart.ReviewAssistant.Models;

    /// <summary>
    /// Contains information about a current version control operation.
    /// </summary>
    public class VCOperationInfo
    {
        private string basePath;

        private FileItemOperation operation;

        /// <summary>
        /// Initializes a new instance of the <see cref="VCOperationInfo"/> class.
        /// </summary>
        /// <param name="operation">A version control operation.</param>
        /// <param name="basePath">A base directory path within the repository to perform version control operations.</param>
        public VCOperationInfo(FileItemOperation operation, string basePath)
        {
            // Values are stored as given; a null or empty base path is not rejected.
            this.BasePath = basePath;
            this.Operation = operation;
        }

        /// <summary>
        /// Gets or sets a base directory path within the repository to perform version control operations.
        /// </summary>
        public string BasePath
        {
            get
            {
                return this.basePath;
            }

            set
            {
                this.basePath = value;
            }
        }

        /// <summary>
        /// Gets or sets a version control operation.
        /// </summary>
        public FileItemOperation Operation
        {
            get
            {
                return this.operation;
            }

            set
            {
                this.operation = value;
            }
        }
    }
}
