using System;
using System.Collections.Generic;
using System.Linq;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;
using Devart.ReviewAssistant.VersionControl;

namespace Devart.ReviewAssistant
{
    #region FileItemPathService

    /// <summary>
    /// Converts file paths from one form to another. May be forms like a path in a file system, an object identifier, a repository relative path and so on.
    /// </summary>
    public class FileItemPathService
    {
        public static FileItemPathService Instance = new FileItemPathService();

        #region class PathRecord
        /// <summary>
        /// Keeps the data of a FileItemPath instance by identifiers of its repository and review.
        /// </summary>
        private sealed class PathRecord
        {
            private Guid repositoryId;

            private Guid? reviewId;

            private string revisionId;

            private string relativePath;

            private bool showAllComments;

            /// <summary>
            /// Initializes a new instance of the <see cref="PathRecord" /> class.
            /// </summary>
            public PathRecord(Guid repositoryId, Guid? reviewId, string revisionId, string relativePath, bool showAllComments)
            {
                this.repositoryId = repositoryId;
                this.reviewId = reviewId;
                this.revisionId = revisionId;
                this.relativePath = relativePath;
                this.showAllComments = showAllComments;
            }

            /// <summary>
            /// Gets the repository identifier.
            /// </summary>
            public Guid GetRepositoryId()
            {
                return repositoryId;
            }

            /// <summary>
            /// Gets the review identifier.
            /// </summary>
            public Guid? GetReviewId()
            {
                return reviewId;
            }

            /// <summary>
            /// Gets the revision identifier.
            /// </summary>
            public string GetRevisionId()
            {
                return revisionId;
            }

            /// <summary>
            /// Gets the relative path.
            /// </summary>
            public string GetRelativePath()
            {
                return relativePath;
            }

            /// <summary>
            /// Gets a value indicating whether all comments will be shown.
            /// </summary>
            public bool GetShowAllComments()
            {
                return showAllComments;
            }

            /// <summary>
            /// Creates a new PathRecord object from the specified FileItemPath object.
            /// </summary>
            /// <param name="fileItemPath">The file item path.</param>
            public static PathRecord FromFileItemPath(FileItemPath fileItemPath)
            {
                if (fileItemPath == null)
                    throw new ArgumentNullException("fileItemPath");
                if (fileItemPath.Repository == null)
                    throw new ArgumentException("fileItemPath");
                Guid repositoryId = fileItemPath.Repository.Id;
                Guid? reviewId = fileItemPath.Review != null ? fileItemPath.Review.Id : (Guid?)null;
                return new PathRecord(repositoryId, reviewId, fileItemPath.RevisionId, fileItemPath.RelativePath, fileItemPath.ShowAllComments);
            }
        }
        #endregion class PathRecord

        private readonly Dictionary<string, PathRecord> boundPathes;

        private FileItemPathService()
        {
            boundPathes = new Dictionary<string, PathRecord>();
        }

        /// <summary>
        /// Returns a full path to the file by the specified file path in the Visual Studio editor.
        /// </summary>
        /// <param name="project">The parent project.</param>
        /// <param name="filePath">A path to the file under edit in Visual Studio which is used to get the corresponding FileItemPath object.</param>
        /// <param name="includeRemovedRepositories">Indicates whether search will include repositories marked as removed.</param>
        public string GetFilePath(Project project, string filePath, bool includeRemovedRepositories)
        {
            string unused;
            return GetFilePath(project, filePath, includeRemovedRepositories, out unused);
        }

        /// <summary>
        /// Returns a full path to the file by the specified file path in the Visual Studio editor.
        /// </summary>
        /// <param name="project">The parent project.</param>
        /// <param name="filePath">A path to the file under edit in Visual Studio which is used to get the corresponding FileItemPath object.</param>
        /// <param name="includeRemovedRepositories">Indicates whether search will include repositories marked as removed.</param>
        /// <param name="revisionId">Outputs the displayible revision identifier.</param>
        public string GetFilePath(Project project, string filePath, bool includeRemovedRepositories, out string revisionId)
        {
            revisionId = null;
            string filePathString = null;
            FileItemPath fileItemPath = GetFileItemPath(project, filePath, includeRemovedRepositories);
            if (fileItemPath != null)
            {
                revisionId = fileItemPath.RevisionId;
                filePathString = PathHelper.GetAbsolutePath(fileItemPath.Repository.WorkingDirectory, fileItemPath.RelativePath);
            }
            return filePathString;
        }

        /// <summary>
        /// Returns a FileItemPath object by the specified file path in the Visual Studio editor.
        /// </summary>
        /// <param name="project">The parent project.</param>
        /// <param name="filePath">A path to the file under edit in Visual Studio which is used to get the corresponding FileItemPath object.</param>
        /// <param name="includeRemovedRepositories">Indicates whether search will include repositories marked as removed.</param>
        public FileItemPath GetFileItemPath(Project project, string filePath, bool includeRemovedRepositories)
        {
            if (project == null)
                return null;
            return GetFileItemPath(new Project[] { project }, project.Id, filePath, includeRemovedRepositories);
        }

        /// <summary>
        /// Returns a FileItemPath object by the specified file path in the Visual Studio editor.
        /// </summary>
        /// <param name="preferredProject">A preferred project identifier for searching.</param>
        /// <param name="filePath">A path to the file under edit in Visual Studio which is used to get the corresponding FileItemPath object.</param>
        /// <param name="includeRemovedRepositories">Indicates whether search will include repositories marked as removed.</param>
        public FileItemPath GetFileItemPath(Guid preferredProject, string filePath, bool includeRemovedRepositories)
        {
            return GetFileItemPath(AccessHelper.AllActiveProjects(), preferredProject, filePath, includeRemovedRepositories);
        }

        /// <summary>
        /// Returns a FileItemPath object by the specified path in a repository.
        /// </summary>
        /// <param name="project">The parent project.</param>
        /// <param name="repositoryPath">A path to the repository file.</param>
        /// <param name="repositoryType">Type of the repository.</param>
        /// <param name="displayRevisionId">A revision identifier.</param>
        public FileItemPath GetFileItemPath(Project project, string repositoryPath, RepositoryType repositoryType, string displayRevisionId)
        {
            if (project == null)
                return null;
            FileItemPath fileItemPath = null;
            foreach (Repository repository in project.Repositories)
            {
                if (repository.IsDeleted || repository.Info.Type != repositoryType)
                    continue;
                string relativeRepositoryPath;
                if (IsPathInRepository(repository, repositoryPath, out relativeRepositoryPath))
                {
                    // found a candidate, now, try to find a revision
                    using (VCConnection connection = VCConnectionFactory.CreateConnection(repository))
                    {
                        VCOperationResult<string> revisionAnswer = connection.GetRevisionId(displayRevisionId);
                        if (revisionAnswer.ResultType != VCOperationResultType.Success)
                            continue;
                        if (fileItemPath == null || repository.WorkingDirectory.Length > fileItemPath.Repository.WorkingDirectory.Length)
                        {
                            string revisionId = revisionAnswer.Value;
                            fileItemPath = new FileItemPath(repository, null, relativeRepositoryPath, revisionId, false);
                        }
                    }
                }
            }
            return fileItemPath;
        }

        /// <summary>
        /// Determines whether a specified path is in a repository and returns the repository-relative file path.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="path">The path.</param>
        /// <param name="relativePath">The relative path. If the <paramref name="path"/> is actually in the repository,
        /// output <paramref name="relativePath"/> has a non-repository representation--dir separators can be backslashes, the directory
        /// is not ended with a directory separator, or it doesn't meet any other invariants provided by the repository.
        /// </param>
        public bool IsPathInRepository(Repository repository, string path, out string relativePath)
        {
            relativePath = null;
            if (string.IsNullOrEmpty(path))
                return false;
            switch (repository.Info.Type)
            {
                case RepositoryType.SVN:
                    string remoteDirectory = repository.Info.Host;
                    if (remoteDirectory.Length > 0 && remoteDirectory[remoteDirectory.Length - 1] != '/')
                        remoteDirectory += '/';
                    if (path.StartsWith(remoteDirectory, StringComparison.OrdinalIgnoreCase))
                    {
                        relativePath = path.Substring(remoteDirectory.Length).Replace('/', '\\');
                        return true;
                    }
                    if (PathHelper.IsPathInDirectory(path, repository.WorkingDirectory))
                    {
                        relativePath = PathHelper.GetRelativePath(repository.WorkingDirectory, path);
                        return true;
                    }
                    break;

                case RepositoryType.TFS:
                    // VSS can return a remote project name in the format:
                    // "\<RemoteVssRepository.WorkingDirectory folder name>\remaining\path"
                    // In this case, we construct a relative path as we would for a file in a working directory.
                    if (path[0] == '\\')
                    {
                        int index = path.IndexOf('\\', 1);
                        if (index > 1)
                        {
                            string possibleRepositoryName = path.Substring(1, index - 1);
                            string workingDirectory = repository.WorkingDirectory;
                            if (workingDirectory[workingDirectory.Length - 1] == '\\')
                                workingDirectory = workingDirectory.Substring(0, workingDirectory.Length - 1); // strip trailing slash
                            int lastDirIndex = workingDirectory.LastIndexOf('\\');
                            if (lastDirIndex > 0 && String.Equals(workingDirectory.Substring(lastDirIndex + 1), possibleRepositoryName, StringComparison.OrdinalIgnoreCase))
                            {
                                relativePath = path.Substring(index + 1);
                                return true;
                            }
                        }
                    }
                    break;

                case RepositoryType.Perforce:
                    // CVS can return a remote project name in the format:
                    // "RemoteDirectory/remaining/path"
                    // In this case, we construct a relative path as we would for a file in a working directory.
                    string remoteDirectory2 = repository.Info.RemoteDirectory;
                    if (remoteDirectory2.Length > 0 && remoteDirectory2[remoteDirectory2.Length - 1] != '/')
                        remoteDirectory2 += '/';
                    if (path.StartsWith(remoteDirectory2, StringComparison.OrdinalIgnoreCase))
                    {
                        relativePath = path.Substring(remoteDirectory2.Length).Replace('/', '\\');
                        return true;
                    }
                    break;

                default: // RepositoryType.None
                    if (PathHelper.IsPathInDirectory(path, repository.WorkingDirectory))
                    {
                        relativePath = PathHelper.GetRelativePath(repository.WorkingDirectory, path);
                        return true;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Associates a file path with a FileItemPath data instance.
        /// </summary>
        /// <param name="filePath">A path to the file under edit in Visual Studio which is used to get the corresponding FileItemPath object.</param>
        /// <param name="fileItemPath">A FileItemPath object associated with the specified path.</param>
        public void AddFileItemPath(string filePath, FileItemPath fileItemPath)
        {
            string pathKey = PathHelper.GetCanonicalFilePath(filePath, true);
            boundPathes[pathKey] = PathRecord.FromFileItemPath(fileItemPath);
        }

        /// <summary>
        /// Removes file contexts associated with the file path.
        /// </summary>
        /// <param name="filePath">A path to the file under edit in Visual Studio.</param>
        public void RemoveFileItemPath(string filePath)
        {
            boundPathes.Remove(PathHelper.GetCanonicalFilePath(filePath, true));
        }

        /// <summary>
        /// Associate file contexts with the review.
        /// </summary>
        /// <param name="filePaths">A path to the file under edit in Visual Studio which is used to get the corresponding FileItemPath object.</param>
        /// <param name="review">Review model to associate with file path contexts.</param>
        public void AssociateWithReview(IEnumerable<string> filePaths, Review review)
        {
            foreach (string filePath in filePaths)
            {
                string pathKey = PathHelper.GetCanonicalFilePath(filePath, true);
                PathRecord context;
                if (boundPathes.TryGetValue(pathKey, out context))
                    boundPathes[pathKey] = new PathRecord(context.GetRepositoryId(), review == null ? (Guid?)null : review.Id, context.GetRevisionId(), context.GetRelativePath(), context.GetShowAllComments());
            }

        }

        private FileItemPath GetFileItemPath(IEnumerable<Project> activeProjects, Guid preferredProject, string filePath, bool includeRemovedRepositories)
        {
            PathRecord pathRecord;
            if (boundPathes.TryGetValue(PathHelper.GetCanonicalFilePath(filePath, true), out pathRecord))
            {
                Repository repository = Storage.Instance.Repositories.GetItemById(pathRecord.GetRepositoryId());
                // A repository could be deleted.
                if (repository != null)
                {
                    Review review = pathRecord.GetReviewId().HasValue ? Storage.Instance.Reviews.GetItemById(pathRecord.GetReviewId().Value) : null;
                    return new FileItemPath(repository, review, pathRecord.GetRelativePath(), pathRecord.GetRevisionId(), pathRecord.GetShowAllComments());
                }
            }
            if (PathHelper.IsInTempDirectory(filePath))
                return null;
            // Get the actual path because the path can be in 8.3 format.
            filePath = PathHelper.GetActualPathName(filePath);
            bool removed = false;
            do
            {
                FileItemPath fileItemPath = null;
                foreach (Project project in activeProjects)
                {
                    if (project == null)
                        continue;
                    foreach (Repository repository in project.Repositories.OrderByDescending(r => r.WorkingDirectory?.Length))
                    {
                        if (fileItemPath != null && repository.ProjectId != preferredProject)
                            continue;
                        if (repository.IsDeleted != removed || !PathHelper.IsPathInDirectory(filePath, repository.WorkingDirectory))
                            continue;
                        fileItemPath = new FileItemPath(repository, null, PathHelper.GetRelativePath(repository.WorkingDirectory, filePath), String.Empty, false);
                        if (repository.ProjectId == preferredProject)
                            break;
                    }
                    if (fileItemPath != null && fileItemPath.Repository.ProjectId == preferredProject)
                        return fileItemPath;
                }
                if (fileItemPath != null)
                    return fileItemPath;
                removed = !removed;
            } while (includeRemovedRepositories && removed);
            return null;
        }
    }
    #endregion FileItemPathService
}
