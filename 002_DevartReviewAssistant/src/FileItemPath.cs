using System;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.VersionControl;

namespace Devart.ReviewAssistant
{
 #region FileItemPath

    /// <summary>
    /// Represents a path to a file under version control along with some auxiliary attributes.
    /// </summary>
    public class FileItemPath
    {
        private Repository repository;

        public FileItemPath(Repository repository, Review review, string relativePath, string revisionId, bool showAllComments)
        {
            if (repository == null)
                throw new ArgumentNullException("repository");
            Repository = repository;
            Review = review;
            RelativePath = relativePath;
            RevisionId = revisionId;
            ShowAllComments = showAllComments;
        }

        /// <summary>
        /// Gets a repository which the represented file belongs to.
        /// </summary>
        public Repository Repository
        {
            get
            {
                return repository;
            }
            private set
            {
                repository = value;
            }
        }

        private Review review;
        /// <summary>
        /// Gets a parent review object.
        /// </summary>
        public Review Review
        {
            get
            {
                return review;
            }
            private set
            {
                review = value;
            }
        }

        private string relativePath;
        /// <summary>
        /// Gets a path relative to the <see cref="Repository" /> <see cref="Devart.ReviewAssistant.Models.Repository.WorkingDirectory" />.
        /// </summary>
        public string RelativePath
        {
            get
            {
                return relativePath;
            }
            private set
            {
                relativePath = value;
            }
        }

        private string revisionId;
        /// <summary>
        /// Gets a version of the file to which the <see cref="RelativePath" /> corresponds.
        /// </summary>
        public string RevisionId
        {
            get
            {
                return revisionId;
            }
            private set
            {
                revisionId = value;
            }
        }

        private bool showAllComments;
        /// <summary>
        /// Gets a flag specifying whether all comments attached to the file under review
        /// will be shown in the code editor when a corresponding file is opened.
        /// </summary>
        public bool ShowAllComments
        {
            get
            {
                return showAllComments;
            }
            set
            {
                showAllComments = value;
            }
        }

        /// <summary>
        /// Gets an absolute file path by combining the <see cref="Repository" /> <see cref="Devart.ReviewAssistant.Models.Repository.WorkingDirectory" /> and the <see cref="RelativePath" />.
        /// When no repository is set, the property value is equal to <see cref="RelativePath" />.
        /// </summary>
        public string AbsoluteFilePath
        {
            get
            {
                return Repository == null ? RelativePath : PathHelper.GetAbsolutePath(Repository.WorkingDirectory, RelativePath);
            }
        }
    }

    #endregion FileItemPath
}
