/*
 * Checks repository settings before use. Validating one repository first trims its host, remote
 * directory and working directory in place, then picks a validator by repository type and collects
 * its error messages. Validating a set of repositories only checks that no two share a working
 * directory. Both return true when no message was collected.
 */
using System;
using System.Collections.Generic;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant.Store
{
	public static class RepositoryValidatorService
	{
		#region Public methods (2)

		public static bool Validate(Repository repository, out IList<string> errorMessages)
		{
			if (repository == null)
				throw new ArgumentNullException("repository");

			// The trimming writes back into the repository, so callers see the trimmed values even
			// when validation fails.
			if (repository.Info.Host != null)
				repository.Info.Host = repository.Info.Host.Trim();
			if (repository.Info.RemoteDirectory != null)
				repository.Info.RemoteDirectory = repository.Info.RemoteDirectory.Trim();
			if (repository.WorkingDirectory != null)
				repository.WorkingDirectory = repository.WorkingDirectory.Trim();

			errorMessages = new List<string>();
			IRepositoryListHandler repositoryValidator = GetMessageCreator(repository.Info.Type);
			// A type with no validator yields no messages and therefore counts as valid.
			if (repositoryValidator != null)
				repositoryValidator.ProcessRepository(repository, errorMessages);

			return errorMessages.Count == 0;
		}

		public static bool Validate(Repository[] repositories, out IList<string> errorMessages)
		{
			if (repositories == null)
				throw new ArgumentNullException("repositories");

			errorMessages = new List<string>();

			// Working directories are compared as they are, without the trimming done by the
			// single-repository overload.
			List<string> dirs = new List<string>();
			foreach (Repository repository in repositories)
				dirs.Add(repository.WorkingDirectory);

			if (HasCollision(dirs))
				errorMessages.Add(Strings.Validation_DulicatedWorkingDirectoriesInAProject);

			return errorMessages.Count == 0;
		}

		#endregion Public methods

		#region Private methods (2)

		/// <summary>
		/// Compares every pair once; null or empty entries never collide. E.g. ["C:\a", "", "C:\a"]
		/// reports a collision when PathHelper.PathsAreEqual treats entries 0 and 2 as the same
		/// path.
		/// </summary>
		private static bool HasCollision(List<string> dirs)
		{
			for (int i = 0; i < dirs.Count; ++i)
				for (int j = i + 1; j < dirs.Count; ++j)
				{
					if(!string.IsNullOrEmpty(dirs[i]) && !string.IsNullOrEmpty(dirs[j]) && PathHelper.PathsAreEqual(dirs[i], dirs[j]))
						return true;
				}

			return false;
		}
		/// <summary>
		/// A new validator is returned on each call. Git, Mercurial, None and Unknown use the same
		/// kind of validator; types not listed get null.
		/// </summary>
		private static IRepositoryListHandler GetMessageCreator(RepositoryType serverType)
		{
			switch (serverType)
			{
				case RepositoryType.SVN:
					return new HostDescriptionValidator();
				case RepositoryType.Mercurial:
					return new ChainedValidator();
				case RepositoryType.Git:
					return new ChainedValidator();
				case RepositoryType.None:
				case RepositoryType.Unknown:
					return new ChainedValidator();
				case RepositoryType.Perforce:
				case RepositoryType.TFS:
					return new FullRepositoryValidator();
				default:
					return null;
			}
		}

		#endregion Private methods
	}
}
