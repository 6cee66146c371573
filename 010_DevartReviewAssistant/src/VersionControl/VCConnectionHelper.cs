/*
 * Answers feature questions about repository types with fixed rules, and offers two text and path
 * helpers for connection code. Each Has, Is and Supports method compares the RepositoryType
 * against a constant set, so adding a repository type means revisiting every method here.
 * GetFilePaths turns line-based text into path strings. GetDisplayRootFolder picks which of a
 * repository's paths roots the displayed tree. CheckTfsClientExisting probes a Tfs connection
 * through VCConnectionFactory and lets no failure escape.
 */
namespace Devart.ReviewAssistant.VersionControl
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using Devart.Common;
    using Devart.ReviewAssistant.Common;
    using Devart.ReviewAssistant.Models;

    /// <summary>
    /// Helps to determine what kind of features are supported by a particular type of repository.
    /// </summary>
    public static class VCConnectionHelper
    {
        /// <summary>
        /// Indicates whether the specified type of repository has branches.
        /// </summary>
        /// <param name="repositoryType">A type of repository.</param>
        /// <returns>True if the specified type of repository has branches; otherwise, false.</returns>
        public static bool HasBranches(RepositoryType repositoryType)
        {
            // Only Hg and Git report branches; SupportsPulling uses the same pair.
            return repositoryType == RepositoryType.Mercurial || repositoryType == RepositoryType.Git;
        }

        /// <summary>
        /// Indicates whether the specified type of repository has an URL.
        /// </summary>
        /// <param name="repositoryType">A type of repository.</param>
        /// <returns>True if the specified type of repository has an URL; otherwise, false.</returns>
        public static bool HasUrl(RepositoryType repositoryType)
        {
            // True only for Svn. GetDisplayRootFolder likewise takes the Svn root from Host rather
            // than from RemoteDirectory.
            return repositoryType == RepositoryType.SVN;
        }

        /// <summary>
        /// Indicates whether the specified type of repository has a host.
        /// </summary>
        /// <param name="repositoryType">A type of repository.</param>
        /// <returns>True if the specified type of repository has a host; otherwise, false.</returns>
        public static bool HasHost(RepositoryType repositoryType)
        {
            // Tfs and Perforce are the only types with a host, and HasRemoteDirectory returns
            // exactly the same set.
            return repositoryType == RepositoryType.TFS || repositoryType == RepositoryType.Perforce;
        }

        /// <summary>
        /// Indicates whether the specified type of repository has a remote directory.
        /// </summary>
        /// <param name="repositoryType">A type of repository.</param>
        /// <returns>True if the specified type of repository has a remote directory; otherwise, false.</returns>
        public static bool HasRemoteDirectory(RepositoryType repositoryType)
        {
            return repositoryType == RepositoryType.TFS || repositoryType == RepositoryType.Perforce;
        }

        /// <summary>
        /// Indicates whether the specified type of repository has a connection.
        /// </summary>
        /// <param name="repositoryType">A type of repository.</param>
        /// <returns>True if the specified type of repository has a connection; otherwise, false.</returns>
        public static bool HasConnection(RepositoryType repositoryType)
        {
            // The same three types as HasFlatRevisionList: Tfs, Svn and Perforce.
            return repositoryType == RepositoryType.TFS
                || repositoryType == RepositoryType.SVN
                || repositoryType == RepositoryType.Perforce;
        }

        /// <summary>
        /// Indicates whether the specified type of repository has changesets.
        /// </summary>
        /// <param name="repositoryType">A type of repository.</param>
        /// <returns>True if the specified type of repository has changesets; otherwise, false.</returns>
        public static bool HasChangesets(RepositoryType repositoryType)
        {
            // True for every type except None.
            return repositoryType != RepositoryType.None;
        }

        /// <summary>
        /// Indicates whether the specified type of repository supports shelvesets.
        /// </summary>
        /// <param name="repositoryType">A type of repository.</param>
        /// <returns>True if the specified type of repository has a shelveset; otherwise, false.</returns>
        public static bool HasShelvesets(RepositoryType repositoryType)
        {
            return (RepositoryType.TFS == repositoryType);
        }

        /// <summary>
        /// Indicates whether the specified type of repository has a flat list of revisions, i.e. not distributed version control.
        /// </summary>
        /// <param name="repositoryType">A type of repository.</param>
        /// <returns>True if the specified type of repository has a flat list of revisions; otherwise, false.</returns>
        public static bool HasFlatRevisionList(RepositoryType repositoryType)
        {
            // No type is both flat and local: this method takes Tfs, Svn and Perforce, against
            // Git, Hg and None in IsLocalRepository.
            return repositoryType == RepositoryType.TFS || repositoryType == RepositoryType.SVN || repositoryType == RepositoryType.Perforce;
        }

        /// <summary>
        /// Indicates whether the specified type of repository is local, i.e. Git, Hg or standalone project.
        /// </summary>
        /// <param name="repositoryType">A type of repository.</param>
        /// <returns>True if the specified type of repository is local; otherwise, false.</returns>
        public static bool IsLocalRepository(RepositoryType repositoryType)
        {
            // None counts as local, so GetDisplayRootFolder uses the working directory for it, as
            // it does for Git and Hg.
            return repositoryType == RepositoryType.Git || repositoryType == RepositoryType.Mercurial || repositoryType == RepositoryType.None;
        }

        /// <summary>
        /// Indicates whether the specified type of repository supports pulling, i.e. Git and Hg.
        /// </summary>
        /// <param name="repositoryType">A type of repository.</param>
        /// <returns>True if the specified type of repository supports pulling; otherwise, false.</returns>
        public static bool SupportsPulling(RepositoryType repositoryType)
        {
            return repositoryType == RepositoryType.Mercurial || repositoryType == RepositoryType.Git;
        }

        /// <summary>
        /// Splits a string that contains a list of file paths separated with new line, into an array of relative file paths.
        /// </summary>
        /// <param name="stringReader">Contains a list of changeset file paths.</param>
        /// <returns>An array of changeset file paths.</returns>
        public static string[] GetFilePaths(TextReader stringReader)
        {
            // Keeps each non-empty line whole.
            return GetFilePaths(stringReader, 0);
        }

        /// <summary>
        /// Splits a string that contains a list of file paths separated with new line, into an array of relative file paths.
        /// </summary>
        /// <param name="stringReader">Contains a list of changeset file paths.</param>
        /// <param name="filePathStartIndex">Specifies a value that defines a starting point of a file path within the string.</param>
        /// <returns>An array of relative file paths.</returns>
        public static string[] GetFilePaths(TextReader stringReader, int filePathStartIndex)
        {
            // Reads until ReadLine returns null at the end of input. Empty lines are skipped, and
            // every other line is cut at filePathStartIndex. With filePathStartIndex 3, the line
            // "M  src/a.cs" becomes "src/a.cs", and a line exactly 3 characters long yields an
            // empty path. A non-empty line shorter than the index makes Substring throw
            // ArgumentOutOfRangeException. The reader is not closed here.
            var filePaths = new List<string>();
            while (true)
            {
                var filePath = stringReader.ReadLine();
                if (filePath == null)
                {
                    break;
                }
                else if (filePath.Length > 0)
                {
                    filePaths.Add(filePath.Substring(filePathStartIndex));
                }
            }

            return filePaths.ToArray();
        }

        /// <summary>
        /// Gets the path to the directory that corresponds to the root folder of the displayed file tree.
        /// </summary>
        /// <param name="repository">A repository.</param>
        /// <returns>The path to the directory that corresponds to the root folder of the displayed file tree.</returns>
        public static string GetDisplayRootFolder(Repository repository)
        {
            // Tfs, Perforce and any other type not matched below use RemoteDirectory; local types
            // switch to WorkingDirectory, and Svn switches to Host.
            string rootFolder = repository.Info.RemoteDirectory;

            if (IsLocalRepository(repository.Info.Type))
            {
                rootFolder = repository.WorkingDirectory;
            }
            else if (repository.Info.Type == RepositoryType.SVN)
            {
                rootFolder = repository.Info.Host;
            }

            if (!string.IsNullOrWhiteSpace(rootFolder))
            {
                rootFolder = rootFolder.TrimEnd(new[] { '.', '/' });
            }

            return rootFolder;
        }

        /// <summary>
        /// Indicates whether or not Team Foundation Server related libraries, such as TfsClient.dll, are into the application folder.
        /// </summary>
        /// <returns>True if TfsClient.dll exists; otherwise, false.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We rethrow all exceptions to our exception helper class.")]
        public static bool CheckTfsClientExisting()
        {
            try
            {
                // Builds a temporary Tfs connection with an empty working directory only to ask
                // whether the client libraries are present. On first use, creating it loads the
                // Tfs assembly through VCConnectionFactory.
                VCConnection connection = VCConnectionFactory.CreateConnection(new RepositoryInfo { Type = RepositoryType.TFS }, string.Empty);

                if (connection != null)
                {
                    return connection.CheckClientExisting();
                }
            }
            catch
            {
            }

            // Reached when the factory returns null or anything in the try block throws, including
            // a failed assembly or type load, so the probe reports false rather than an error.
            return false;
        }
    }
}
