/*
 * Opens one file revision, or a pair of revisions, either as a diff or as a single file in the
 * editor. PerformActionInternal gets an OperationInfo from the subclass and may ask the user how
 * to compare. It then tries to bring forward temp files that are already open for the same keys.
 * Failing that, it resolves each side to a local path through GetFileInfo and shows a diff or one
 * file. OperationInfo is the shared, mutable state: its keys, ComparisonUsage and
 * NavigateToBaseFile can be rewritten along the way, and its connection is disposed when the
 * action ends. A key with an empty revision means the working copy, while other keys are
 * downloaded into temp files that are associated with the key pair so a later call can reuse them.
 */
namespace Devart.ReviewAssistant
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Windows;
	using System.Windows.Threading;

	using Devart.Common;
	using Devart.ReviewAssistant.Common;
	using Devart.ReviewAssistant.Models;
	using Devart.ReviewAssistant.Resources;
	using Devart.ReviewAssistant.Store;
	using Devart.ReviewAssistant.VersionControl;
	using Devart.ReviewAssistant.View;

	/// <summary>
	/// Base class for actions used to open file revisions. Contains code that allows to determine which revisions should
	/// be shown based on given parameters, and then to show them in appropriate way.
	/// </summary>
	public abstract class RevisionActionBase : ActionBase
	{
		/// <summary>
		/// Returning null ends the action with false; it runs under the wait cursor, so slow
		/// version-control lookups belong here.
		/// </summary>
		protected abstract OperationInfo GetOperationInfo(object[] args);

		/// <summary>
		/// When either key refers to the working copy, this text is the whole not-found message;
		/// otherwise it is placed in the middle of it.
		/// </summary>
		protected abstract string GetNotFoundMessage();

		/// <summary>
		/// Does nothing when no AddCommentToCodeLineAction is registered; for binary content the
		/// path is passed along because no line can be selected.
		/// </summary>
		public void CreateComment(string filePath)
		{
			AddCommentToCodeLineAction addCommentToCodeLineAction = ActionsManager.Get<AddCommentToCodeLineAction>();
			if (addCommentToCodeLineAction != null)
			{
				// It is possible that we decided to show the revision textually, but the content is binary, so we can't expand the file and can't select a line.
				if (BinaryHelper.IsFileBinary(filePath))
				{
					addCommentToCodeLineAction.Execute(true, filePath);
				}
				else
				{
					addCommentToCodeLineAction.Execute(false);
				}
			}
		}

		protected virtual void OnExecuted(OperationInfo operationInfo)
		{
		}

		protected override bool GetEnabledInternal()
		{
			return true;
		}

		protected override bool PerformActionInternal(params object[] args)
		{
			object[] localArgs = args;
			OperationInfo operationInfo = null;
			try
			{
				// Whether a diff prompt is needed is judged only after the subclass has chosen the
				// keys and ComparisonUsage.
				DialogHelper.PerformWithWaitCursor(
					() =>
					{
						operationInfo = GetOperationInfo(localArgs);
					});

				if (operationInfo == null)
				{
					return false;
				}

				// The prompt appears only when a diff would be shown (Always, or both keys set),
				// the internal comparer is chosen, GetVsVersion is below 17 and the IPC component
				// is missing. For example, Always with version 16 and no IPC component asks the
				// user, while version 17 skips this because AttemptToShowOpenFile then forces the
				// built-in viewer. AskAboutCodeCompareStandalone runs last and may rewrite
				// operationInfo.
				if ((operationInfo.ComparisonUsage == ComparisonUsage.Always || (operationInfo.BaseFileKey != null && operationInfo.FileKey != null)) &&
					ReviewAssistantOptions.Instance.DiffToolOptions.ComparisonType == DiffToolOptions.ComparerType.Internal &&
					GlobalServiceProvider.GetService<IResourceManager>().GetVsVersion() < 17 &&
					!GlobalServiceProvider.GetService<IDiffExecutor>().IsCodeCompareVsIpcInstalled() &&
					!AskAboutCodeCompareStandalone(operationInfo))
				{
					return false;
				}

				// Already open temp files are tried first, and the short-circuit means nothing is
				// downloaded when one of them can be shown; items are marked read only on success.
				if (AttemptToShowOpenRevision(operationInfo) || AttemptToShowOpenFile(operationInfo))
				{
					MarkAsRead(localArgs);
					this.OnExecuted(operationInfo);
					return true;
				}
			}
			catch (VersionControl.VCException ex)
			{
				// Only VCException is turned into a message; other exceptions leave this method,
				// but the finally block still runs.
				MessageWindow.Show(ex.Message, MessageIconType.ConnectionError, MessageBoxButton.OK);
			}
			finally
			{
				// Runs on every exit, including the early returns, so the connection used by
				// GetOperationInfo and the downloads never outlives the action.
				if (operationInfo != null && operationInfo.VCConnection != null)
				{
					operationInfo.VCConnection.Dispose();
				}
			}

			return false;
		}

		/// <summary>
		/// Uses OldRelativePath, which the OperationInfo constructor sets to RelativePath when no
		/// old path is given, so for an unrenamed file both keys name the same path.
		/// </summary>
		protected RepositoryFileKey GetOldFileKey(OperationInfo operationInfo, string revision)
		{
			return new RepositoryFileKey(operationInfo.Repository.WorkingDirectory, operationInfo.OldRelativePath, revision);
		}

		protected RepositoryFileKey GetFileKey(OperationInfo operationInfo, string revision)
		{
			return new RepositoryFileKey(operationInfo.Repository.WorkingDirectory, operationInfo.RelativePath, revision);
		}

		protected RepositoryFileKey GetFileKey(OperationInfo operationInfo, string revision, bool showCommentsFromAllRevisions)
		{
			return new RepositoryFileKey(operationInfo.Repository.WorkingDirectory, operationInfo.RelativePath, revision, showCommentsFromAllRevisions);
		}

		/// <summary>
		/// There are three message shapes: working-copy keys get only the subclass text, repository
		/// types that support pulling also get the update hint, and all others get the error, the
		/// subclass text and the note about the review date.
		/// </summary>
		protected void ShowNotFoundMessage(OperationInfo operationInfo)
		{
			string message;
			if (PathRefersToWorkingFile(operationInfo.BaseFileKey) ||
				PathRefersToWorkingFile(operationInfo.FileKey))
			{
				message = this.GetNotFoundMessage();
			}
			else if (VCConnectionHelper.SupportsPulling(operationInfo.Repository.Info.Type))
			{
				message = string.Format(CultureInfo.InvariantCulture, "{0}\n{1}\n\n{2}\n\n{3}", Strings.GetFileRevisionsError, Strings.UpdateRepositoryError, this.GetNotFoundMessage(), Strings.ReviewCreatedBeforeFileCommitted);
			}
			else
			{
				message = string.Format(CultureInfo.InvariantCulture, "{0}\n\n{1}\n\n{2}", Strings.GetFileRevisionsError, this.GetNotFoundMessage(), Strings.ReviewCreatedBeforeFileCommitted);
			}

			MessageWindow.Show(message, MessageIconType.Error);
		}

		private static string GetFileRevisionStr(VCConnection connection, string revision)
		{
			// Falls back to the raw revision id when there is no connection or the display lookup
			// does not succeed.
			if (connection == null)
			{
				return revision;
			}

			VCOperationResult<string> displayRevisionStr = connection.GetDisplayRevisionId(revision);
			if (displayRevisionStr.ResultType == VCOperationResultType.Success)
			{
				return RevisionDisplayHelper.GetRevisionStr(displayRevisionStr.Value);
			}
			else
			{
				return revision;
			}
		}

		private static bool PathRefersToWorkingFile(RepositoryFileKey key)
		{
			// A null or empty revision marks the working copy; a null key does not count as one.
			return key != null && string.IsNullOrEmpty(key.Revision);
		}

		private void MarkAsRead(object[] args)
		{
			// Only a call whose single argument is a List of FileItemViewModel marks anything; any
			// other argument shape leaves the read state unchanged.
			if (args.Length == 1 && args[0] is List<FileItemViewModel>)
			{
				foreach (FileItemViewModel item in args[0] as List<FileItemViewModel>)
				{
					item.IsRead = true;
				}
			}
		}

		private bool MayShowDiff(OperationInfo operationInfo, string basePath, string path)
		{
			// If either existing side is binary, no text diff is possible. Without a target path
			// the action fails with the not-found message; otherwise ComparisonUsage becomes
			// Never, so only the target file is opened. Example: a text base and a binary target
			// lead to Never and then the target alone.
			if ((!string.IsNullOrEmpty(path) && File.Exists(path) && BinaryHelper.IsFileBinary(path)) ||
				(!string.IsNullOrEmpty(basePath) && File.Exists(basePath) && BinaryHelper.IsFileBinary(basePath)))
			{
				if (String.IsNullOrEmpty(path))
				{
					ShowNotFoundMessage(operationInfo);
					return false;
				}
				else
				{
					operationInfo.ComparisonUsage = ComparisonUsage.Never;
				}
			}

			return true;
		}

		private bool AttemptToShowOpenFile(OperationInfo operationInfo)
		{
			RepositoryFileInfo baseFileInfo = null, fileInfo = null;
			// Both sides are resolved under the wait cursor; a null from either one means a
			// download failed, and the whole attempt stops.
			if (!DialogHelper.PerformWithWaitCursor(() =>
			{
				baseFileInfo = this.GetFileInfo(operationInfo, true);
				if (baseFileInfo == null)
				{
					return false;
				}

				fileInfo = this.GetFileInfo(operationInfo, false);
				if (fileInfo == null)
				{
					return false;
				}

				return true;
			}))
			{
				return false;
			}

			string basePath = GetFilePath(baseFileInfo);
			string path = GetFilePath(fileInfo);
			// Path lookups turn missing files into null, so this catches the case where neither
			// side exists on disk.
			if (basePath == null && path == null)
			{
				ShowNotFoundMessage(operationInfo);
				return false;
			}

			if (operationInfo.ComparisonUsage != ComparisonUsage.Always && !MayShowDiff(operationInfo, basePath, path))
			{
				return false;
			}

			// A diff is shown for Always even when one side is missing, and for WithBothFiles only
			// when the base exists. Example: WithBothFiles with basePath null and path set falls
			// through to the single-file branch.
			if (operationInfo.ComparisonUsage != ComparisonUsage.Never && (operationInfo.ComparisonUsage == ComparisonUsage.Always || basePath != null))
			{
				StringBuilder titleBuilder = new StringBuilder(StringResolver.GetString(1489245544));
				if (operationInfo.FileKey != null)
				{
					titleBuilder.Append(" - ");
					titleBuilder.Append(PathHelper.GetLastPart(operationInfo.FileKey.RelativePath));
				}
				else if (operationInfo.BaseFileKey != null)
				{
					titleBuilder.Append(" - ");
					titleBuilder.Append(PathHelper.GetLastPart(operationInfo.BaseFileKey.RelativePath));
				}

				int vsVersion = GlobalServiceProvider.GetService<IResourceManager>().GetVsVersion();
				IDiffExecutor diffExecutor = GlobalServiceProvider.GetService<IDiffExecutor>();

				bool forceDiffViewer = ReviewAssistantOptions.Instance.DiffToolOptions.ComparisonType == DiffToolOptions.ComparerType.Internal && vsVersion >= 17;
				// Comment highlighting is active for the internal comparer with the IPC component,
				// for the other comparer when GetVsVersion is above 10, or whenever the built-in
				// viewer is forced.
				bool activeCommentHighlight = ((ReviewAssistantOptions.Instance.DiffToolOptions.ComparisonType == DiffToolOptions.ComparerType.Internal && diffExecutor.IsCodeCompareVsIpcInstalled()) ||
					(ReviewAssistantOptions.Instance.DiffToolOptions.ComparisonType == DiffToolOptions.ComparerType.CodeCompare && vsVersion > 10)) | forceDiffViewer;

				ICommentHighlighter commentHighlighter = GlobalServiceProvider.GetService<ICommentHighlighter>();
				if (activeCommentHighlight && operationInfo.Comment != null && commentHighlighter != null)
				{
					// NavigateToBaseFile picks the same side that GetFileInfo gave the comment to,
					// so the highlight lands in the file whose line index was resolved.
					string commentFilePath = this.GetFilePath(operationInfo.NavigateToBaseFile ? baseFileInfo : fileInfo);
					if (!string.IsNullOrEmpty(commentFilePath))
					{
						commentHighlighter.HighlightComment(commentFilePath, operationInfo.Comment.Id);
					}
				}

				if (operationInfo.CreateNewComment && commentHighlighter != null)
				{
					// A new comment goes on the target side when it has a path, otherwise on the
					// base side, and it is started through the highlighter instead of right away.
					string addCommentFilePath = this.GetFilePath((fileInfo.FilePath != null) ? fileInfo : baseFileInfo);
					if (!string.IsNullOrEmpty(addCommentFilePath))
					{
						commentHighlighter.PerformCustomAction(addCommentFilePath, () => this.CreateComment(addCommentFilePath));
					}
				}

				if (ReviewAssistantOptions.Instance.DiffToolOptions.UseSingleDiffToolWindowForComparison)
				{
					diffExecutor.CloseUnmodifiedComparisons();
				}

				diffExecutor.ShowDiff(titleBuilder.ToString(), baseFileInfo, fileInfo);

				// Only downloaded copies are associated, with the diff flag set to true, so
				// AttemptToShowOpenRevision can find them for the same keys; base is added before
				// target, which fixes the order that method relies on.
				List<string> associatedFilePaths = new List<string>(2);
				if (baseFileInfo.IsTemporaryFile && !string.IsNullOrEmpty(baseFileInfo.FilePath))
				{
					associatedFilePaths.Add(basePath);
				}

				if (fileInfo.IsTemporaryFile && !string.IsNullOrEmpty(fileInfo.FilePath))
				{
					associatedFilePaths.Add(path);
				}

				if (associatedFilePaths.Count > 0)
				{
					VCDownloadService.Instance.AssociateTempFiles(operationInfo.BaseFileKey, operationInfo.FileKey, true, associatedFilePaths.ToArray());
				}

				return true;
			}
			else
			{
				// Falls back to the base file when the target does not exist, for example for a
				// deleted file.
				if (path == null)
				{
					path = basePath;
				}

				IDocumentObserver documentObserver = GlobalServiceProvider.GetService<IDocumentObserver>();
				// When creating a comment on a binary file that has no binary editor, the file is
				// not opened; CreateComment then takes its binary-path route.
				if (!operationInfo.CreateNewComment || !BinaryHelper.IsFileBinary(path) || documentObserver.HasVsEditorForBinaryFile(path))
				{
					documentObserver.ShowFile(path);
				}

				// Associated with the flag set to false, the single-file counterpart of the
				// association made in the diff branch.
				VCDownloadService.Instance.AssociateTempFiles(operationInfo.BaseFileKey, operationInfo.FileKey, false, new string[] { path });
				if (operationInfo.Comment != null)
				{
					// Posted at ContextIdle so it runs after pending higher-priority dispatcher
					// work, such as the document opening that ShowFile started.
					SafeInvoker.BeginInvoke(
						new Action(() => EventAggregator.Instance.ToEditor(operationInfo.Comment.Id, path)),
						DispatcherPriority.ContextIdle);
				}

				if (operationInfo.CreateNewComment)
				{
					this.CreateComment(path);
				}

				return true;
			}
		}

		private bool AttemptToShowOpenRevision(OperationInfo operationInfo)
		{
			// Looks up temp files for the same key pair with the same diff flag used when they
			// were associated.
			string[] associatedTempFiles =
				VCDownloadService.Instance.GetAssociatedTempFiles(operationInfo.BaseFileKey, operationInfo.FileKey, operationInfo.ComparisonUsage == ComparisonUsage.Always);
			if (associatedTempFiles != null)
			{
				IDocumentObserver documentObserver = GlobalServiceProvider.GetService<IDocumentObserver>();
				List<string> remainingTempFiles = new List<string>(associatedTempFiles);
				if (!operationInfo.NavigateToBaseFile)
				{
					// Associations store base before target, so reversing tries the target side
					// first when navigation is not to the base file.
					remainingTempFiles.Reverse();
				}

				foreach (string tempFilePath in remainingTempFiles)
				{
					// Only a file that is still open and is shown successfully counts; the first
					// such file ends the search.
					if (documentObserver.IsFileOpen(tempFilePath) && documentObserver.ShowFile(tempFilePath))
					{
						FileItemPathService.Instance.AssociateWithReview(remainingTempFiles, operationInfo.Review);
						if (operationInfo.Comment != null)
						{
							// Called directly here, unlike the deferred call in
							// AttemptToShowOpenFile, because the document is already open.
							EventAggregator.Instance.ToEditor(operationInfo.Comment.Id, tempFilePath);
						}

						if (operationInfo.CreateNewComment)
						{
							this.CreateComment(tempFilePath);
						}

						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Returns an empty info when the key is null (side absent) and null when a download
		/// failed. When the file does not exist it returns an info whose FilePath is null. The
		/// comment is attached only to the side chosen by NavigateToBaseFile.
		/// </summary>
		private RepositoryFileInfo GetFileInfo(OperationInfo operationInfo, bool baseFile)
		{
			RepositoryFileKey key = baseFile ? operationInfo.BaseFileKey : operationInfo.FileKey;
			Comment comment = baseFile == operationInfo.NavigateToBaseFile ? operationInfo.Comment : null;
			RepositoryFileInfo fileInfo = new RepositoryFileInfo();
			if (key == null)
			{
				return fileInfo;
			}

			string repositoryWorkindDirectoryPath = null;
			if (PathRefersToWorkingFile(key))
			{
				repositoryWorkindDirectoryPath = Devart.Common.PathHelper.GetAbsolutePath(key.WorkingDirectory, key.RelativePath);

				string tempPath;
				// When the working file is not accessible as a document, a temp copy of the
				// working file is used instead and marked temporary.
				if (!GlobalServiceProvider.GetService<IDocumentObserver>().IsDocumentAccessible(repositoryWorkindDirectoryPath) &&
					VCDownloadService.Instance.GetTempWorkingFile(operationInfo.Repository, operationInfo.Review, key.RelativePath, out tempPath))
				{
					repositoryWorkindDirectoryPath = tempPath;
					fileInfo.IsTemporaryFile = true;
				}

				fileInfo.Title = string.Format(StringResolver.GetString(1489245341), PathHelper.GetLastPart(key.RelativePath));

				// A missing working file keeps its title but ends with a null FilePath.
				if (!File.Exists(repositoryWorkindDirectoryPath))
				{
					repositoryWorkindDirectoryPath = null;
				}
			}
			else
			{
				string[] tempFiles = VCDownloadService.Instance.GetAssociatedTempFiles(operationInfo.BaseFileKey, operationInfo.FileKey, operationInfo.ComparisonUsage == ComparisonUsage.Always);
				if (tempFiles != null)
				{
					foreach (string tempFile in tempFiles)
					{
						if (!File.Exists(tempFile))
						{
							continue;
						}

						// The repository id comes from the review, else from the comment, else
						// stays Guid.Empty.
						Guid repositoryId = Guid.Empty;
						if (operationInfo.Review != null)
						{
							repositoryId = operationInfo.Review.ProjectId;
						}
						else if (operationInfo.Comment != null)
						{
							repositoryId = operationInfo.Comment.ProjectId;
						}

						FileItemPath path = FileItemPathService.Instance.GetFileItemPath(repositoryId, tempFile, false);
						if (path != null)
						{
							// A null recorded revision compares as empty, and the match ignores
							// case; when several temp files match, the last one wins.
							string pathRevision = path.RevisionId ?? string.Empty;
							if (String.Equals(key.Revision, pathRevision, StringComparison.InvariantCultureIgnoreCase))
							{
								repositoryWorkindDirectoryPath = tempFile;
							}
						}
					}
				}

				// Downloads only when no associated temp file matched; a failed download returns
				// null, which aborts AttemptToShowOpenFile.
				if (String.IsNullOrEmpty(repositoryWorkindDirectoryPath) &&
					!VCDownloadService.Instance.GetTempFile(operationInfo.VCConnection, operationInfo.Repository, operationInfo.Review, key, out repositoryWorkindDirectoryPath))
				{
					return null;
				}

				if (!string.IsNullOrEmpty(repositoryWorkindDirectoryPath) && File.Exists(repositoryWorkindDirectoryPath))
				{
					fileInfo.IsTemporaryFile = true;
					fileInfo.Title = string.Format("{0} - {1}{2}", PathHelper.GetLastPart(key.RelativePath), RevisionDisplayHelper.GetRevisionFileTitlePrefix(key.Revision), GetFileRevisionStr(operationInfo.VCConnection, key.Revision));
				}
				else
				{
					return fileInfo;
				}
			}

			// The line index for an existing comment is resolved against this exact file and
			// revision.
			if (comment != null && repositoryWorkindDirectoryPath != null)
			{
				fileInfo.LineIndex = PositionResolver.Instance.GetLineNumber(repositoryWorkindDirectoryPath, key.Revision, comment.Id);
			}

			if (operationInfo.CreateNewComment)
			{
				// Creating a comment overrides any comment line with 0 and asks not to activate
				// the view.
				fileInfo.LineIndex = 0;
				fileInfo.NoActivate = true;
			}

			fileInfo.FilePath = repositoryWorkindDirectoryPath;
			return fileInfo;
		}

		private bool AskAboutCodeCompareStandalone(OperationInfo operationInfo)
		{
			// Returns false, which aborts the action, on Cancel or when the comparer is not
			// installed after offering its installation. StandaloneDiff forces Always.
			// WorkingCopy, or the default case when the usage is not Always, rewrites the request
			// into a single working-copy file. With BaseFileKey null, basePath is then null and
			// the single-file branch is taken.
			if (InstallInfoHelper.IsCodeCompareInstalled())
			{
				bool openWithWorkingCopies = false;
				switch (CodeCompareUtils.AskLaunchStandaloneVersion())
				{
					case OpenRevisionsChoice.Cancel:
						return false;
					case OpenRevisionsChoice.StandaloneDiff:
						operationInfo.ComparisonUsage = ComparisonUsage.Always;
						break;
					case OpenRevisionsChoice.WorkingCopy:
						openWithWorkingCopies = true;
						break;
					default:
						openWithWorkingCopies = operationInfo.ComparisonUsage != ComparisonUsage.Always;
						break;
				}

				if (openWithWorkingCopies)
				{
					operationInfo.FileKey = this.GetFileKeyWithEmptyRevision(operationInfo);
					operationInfo.BaseFileKey = null;
					operationInfo.ComparisonUsage = ComparisonUsage.WithBothFiles;
					operationInfo.NavigateToBaseFile = false;
				}

				return true;
			}
			else
			{
				CodeCompareUtils.AskInstallation();
				return false;
			}
		}

		private RepositoryFileKey GetFileKeyWithEmptyRevision(OperationInfo operationInfo)
		{
			// Prefers the base key's path, and the empty revision marks the working copy; returns
			// null when both keys are null.
			RepositoryFileKey key = operationInfo.BaseFileKey ?? operationInfo.FileKey;
			if (key != null)
			{
				return new RepositoryFileKey(operationInfo.Repository.WorkingDirectory, key.RelativePath, string.Empty);
			}

			return null;
		}

		private string GetFilePath(RepositoryFileInfo fileInfo)
		{
			// Returns null unless the path is set and the file exists on disk, so callers can
			// treat null as "nothing to show".
			if (fileInfo != null && !string.IsNullOrEmpty(fileInfo.FilePath) && File.Exists(fileInfo.FilePath))
			{
				return fileInfo.FilePath;
			}

			return null;
		}

		/// <summary>
		/// Repository is required and throws ArgumentNullException when null. The keys,
		/// ComparisonUsage and flags start unset and are filled in by the subclass, then may be
		/// rewritten during the action.
		/// </summary>
		protected class OperationInfo
		{
			public OperationInfo(Repository repository, Review review, ReviewRepository reviewRepository, Comment comment, string relativePath, string oldRelativePath)
			{
				this.Repository = repository ?? throw new ArgumentNullException(StringResolver.GetString(1489251918));
				this.Review = review;
				this.ReviewRepository = reviewRepository;
				this.Comment = comment;
				this.RelativePath = relativePath;
				this.OldRelativePath = string.IsNullOrEmpty(oldRelativePath) ? relativePath : oldRelativePath;
			}

			public Repository Repository { get; }

			public Review Review { get; private set; }

			public ReviewRepository ReviewRepository { get; }

			public Comment Comment { get; }

			public string RelativePath { get; set; }

			public string OldRelativePath { get; set; }

			public RepositoryFileKey BaseFileKey { get; set; }

			public RepositoryFileKey FileKey { get; set; }

			public ComparisonUsage ComparisonUsage { get; set; }

			public bool NavigateToBaseFile { get; set; }

			public bool CreateNewComment { get; set; }

			public VCConnection VCConnection
			{
				// Created from Repository on first read and cached; PerformActionInternal disposes
				// it when the action ends.
				get
				{
					if (this.vcConnection == null && this.Repository != null)
					{
						this.vcConnection = VCConnectionFactory.CreateConnection(this.Repository);
					}

					return this.vcConnection;
				}
			}

			public bool ContainShelvesets
			{
				// The shelveset and changeset checks use the review repository's own repository
				// type and end edition; without a review repository or end edition both are false.
				get
				{
					return
						this.ReviewRepository != null &&
						VCConnectionHelper.HasShelvesets(this.ReviewRepository.Repository.Info.Type) &&
						this.ReviewRepository.EndEdition != null &&
						this.ReviewRepository.EndEdition.Revisions.IsShelveset();
				}
			}

			public bool ContainChangesets
			{
				get
				{
					return
						this.ReviewRepository != null &&
						VCConnectionHelper.HasChangesets(this.ReviewRepository.Repository.Info.Type) &&
						this.ReviewRepository.EndEdition != null &&
						!this.ReviewRepository.EndEdition.Revisions.IsShelveset();
				}
			}

			private VCConnection vcConnection;
		}

		/// <summary>
		/// WithBothFiles compares only when the base file resolves, Always compares even when a
		/// side is missing, and Never opens a single file.
		/// </summary>
		protected enum ComparisonUsage
		{
			WithBothFiles,
			Always,
			Never,
		}
	}
}
