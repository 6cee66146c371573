/*
 * Keeps a single shared service that puts repository revisions or working-copy files into the temp
 * folder, links each temp path to a FileItemPath through FileItemPathService, and tracks the open
 * editor document through a close observer. Initialize must run before Instance is non-null, and
 * Deinitialize disposes the observer and clears it. When the observer reports a closed document,
 * the handler copies edits back to the working file when one is recorded. It then deletes
 * temporary copies after a ten-second re-check and drops every temp-file association that mentions
 * the path. AssociateTempFiles and GetAssociatedTempFiles keep a separate map from a base key, a
 * key and a diff flag to arrays of temp paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Threading;

using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;
using Devart.ReviewAssistant.VersionControl;

namespace Devart.ReviewAssistant
{
	public class VCDownloadService : IDisposable
	{
		#region classes

		/// <summary>
		/// Dictionary key with value equality over both repository keys and the diff flag; the
		/// default dictionary comparer uses this IEquatable implementation, and a null key
		/// contributes 0 to the hash.
		/// </summary>
		private sealed class AssociationKey : IEquatable<AssociationKey>
		{
			#region fields

			private RepositoryFileKey baseFileKey;
			private RepositoryFileKey fileKey;
			private bool isDiff;

			#endregion

			#region ctor

			public AssociationKey(RepositoryFileKey baseFileKey, RepositoryFileKey fileKey, bool isDiff)
			{
				this.BaseFileKey = baseFileKey;
				this.FileKey = fileKey;
				this.IsDiff = isDiff;
			}

			#endregion

			#region props

			private RepositoryFileKey BaseFileKey
			{
				get
				{
					return this.baseFileKey;
				}
				set
				{
					this.baseFileKey = value;
				}
			}

			private RepositoryFileKey FileKey
			{
				get
				{
					return this.fileKey;
				}
				set
				{
					this.fileKey = value;
				}
			}

			private bool IsDiff
			{
				get
				{
					return this.isDiff;
				}
				set
				{
					this.isDiff = value;
				}
			}

			#endregion

			#region methods

			public bool Equals(AssociationKey other)
			{
				if (other == null)
				{
					return false;
				}

				if (!RepositoryFileKey.Equals(this.BaseFileKey, other.BaseFileKey)
					|| !RepositoryFileKey.Equals(this.FileKey, other.FileKey)
					|| this.IsDiff != other.IsDiff
					)
				{
					return false;
				}

				return true;
			}

			public override int GetHashCode()
			{
				return
					this.IsDiff.GetHashCode()
					^ (this.BaseFileKey != null ? this.BaseFileKey.GetHashCode() : 0)
					^ (this.FileKey != null ? this.FileKey.GetHashCode() : 0);
			}

			#endregion
		}

		/// <summary>
		/// Tells the base observer which document path stands for each ObservedFile.
		/// </summary>
		private sealed class FileCloseObserver : DocumentObserver<ObservedFile>
		{
			protected override string GetFilePath(ObservedFile item)
			{
				return item.GetPath();
			}
		}

		/// <summary>
		/// Holds a watched path, an optional working file it was copied from, that file's last
		/// write time at copy time, and whether the watched file is deleted after its document
		/// closes.
		/// </summary>
		private sealed class ObservedFile
		{
			#region fields

			private string filePath;
			private string workingFilePath;
			private DateTime workingFileLastWriteTime;
			private bool removeOnClose;

			#endregion

			#region ctor

			/// <summary>
			/// Leaves the working path null, so the close handler never copies this file back
			/// anywhere.
			/// </summary>
			public ObservedFile(string filePath, bool removeOnClose)
			{
				this.SetPath(filePath);
				this.SetTemporary(removeOnClose);
			}

			public ObservedFile(
				string filePath,
				string workingFilePath,
				DateTime workingFileLastWriteTime,
				bool removeOnClose
			)
			{
				this.SetPath(filePath);
				this.SetWorkingPath(workingFilePath);
				this.SetLastWriteTime(workingFileLastWriteTime);
				this.SetTemporary(removeOnClose);
			}

			#endregion

			#region methods

			public string GetPath()
			{
				return this.filePath;
			}

			private void SetPath(string value)
			{
				this.filePath = value;
			}

			public string GetWorkingPath()
			{
				return this.workingFilePath;
			}

			private void SetWorkingPath(string value)
			{
				this.workingFilePath = value;
			}

			public DateTime GetLastWriteTime()
			{
				return this.workingFileLastWriteTime;
			}

			private void SetLastWriteTime(DateTime value)
			{
				this.workingFileLastWriteTime = value;
			}

			public bool IsTemporary()
			{
				return this.removeOnClose;
			}

			private void SetTemporary(bool value)
			{
				this.removeOnClose = value;
			}

			#endregion
		}

		#endregion

		#region fields

		private readonly FileCloseObserver observer;
		/// <summary>
		/// Maps an AssociationKey to the temp paths registered for it; entries are overwritten by
		/// AssociateTempFiles and removed only by OnFileClosed.
		/// </summary>
		private Dictionary<AssociationKey, string[]> tempFileAssociations;
		private static VCDownloadService instance;

		#endregion

		#region ctor

		private VCDownloadService()
		{
			this.observer = new FileCloseObserver();
			this.observer.FileClosed += observer_FileClosed;
			this.tempFileAssociations = new Dictionary<AssociationKey, string[]>();
		}

		#endregion

		#region props

		public static VCDownloadService Instance
		{
			get
			{
				return instance;
			}
		}

		#endregion

		#region methods

		private static void SetInstance(VCDownloadService value)
		{
			instance = value;
		}

		/// <summary>
		/// Calling it again keeps the existing instance, so the observer and its associations
		/// survive.
		/// </summary>
		public static void Initialize()
		{
			if (VCDownloadService.Instance == null)
			{
				SetInstance(new VCDownloadService());
			}
		}

		public static void Deinitialize()
		{
			if (VCDownloadService.Instance != null)
			{
				((IDisposable) VCDownloadService.Instance).Dispose();
				SetInstance(null);
			}
		}

		/// <summary>
		/// Registers only when the file exists and the lookup finds a FileItemPath; it is observed
		/// with removeOnClose false, so closing it never deletes it.
		/// </summary>
		public void AssociateRepositoryFile(RepositoryType repositoryType, string filePath, string repositoryFilePath, string revisionId)
		{
			if (File.Exists(filePath))
			{
				FileItemPath fileItemPath = FileItemPathService.Instance.GetFileItemPath(
					Storage.Instance.CurrentProject,
					repositoryFilePath,
					repositoryType,
					revisionId
				);

				if (fileItemPath != null)
				{
					this.observer.Observe(new ObservedFile(filePath, false));
					FileItemPathService.Instance.AddFileItemPath(filePath, fileItemPath);
				}
			}
		}

		/// <summary>
		/// Downloads one revision into the temp folder and registers it; returns true only when the
		/// download reports Success.
		/// </summary>
		public bool GetTempFile(VCConnection vcConnection, Repository repository, Review review, RepositoryFileKey fileKey, out string targetFilePath)
		{
			targetFilePath = null;

			// get unique file name that will be mapped to temporary file in FileItemPath dictionary
			string unique = GuidHelper.NewGuid().ToString().Replace("-", string.Empty);
			Encoding encoding = EncodingHelper.GetDefaultFileEncoding();
			StringBuilder builder = new StringBuilder();
			// Characters that are invalid in a path are replaced by '#' in the revision text
			// before it becomes part of the name.
			char[] charsToBeTrimmed = Path.GetInvalidPathChars();
			string rev = RevisionDisplayHelper.GetRevisionStr(fileKey.Revision, true, false);

			for (int i = 0; i < rev.Length; i++)
			{
				char curChar = rev[i];
				if (Array.IndexOf(charsToBeTrimmed, curChar) >= 0)
				{
					builder.Append('#');
				}
				else
				{
					builder.Append(curChar);
				}
			}

			// The name is "<prefix>_<revision><last part>": with prefix "abcd", revision text
			// "123" and last part "a.cs" it is "abcd_123a.cs". The prefix grows one character at a
			// time until no file has that name; if every length is taken, the last candidate is
			// used.
			for (int i = 4; i <= unique.Length; i++)
			{
				string fileName = builder.ToString();
				targetFilePath = Path.Combine(
					Path.GetTempPath(),
					string.Format(
						"{1}_{2}{0}",
						PathHelper.GetLastPart(fileKey.RelativePath),
						unique.Substring(0, i),
						fileName
						)
				);
				if (!File.Exists(targetFilePath))
				{
					break;
				}
			}

			// A connection is created here only when the caller passed none, and only such a
			// connection is disposed in the finally block; a connection the caller supplies stays
			// open.
			bool disposeVCConnection = vcConnection == null;
			if (disposeVCConnection)
			{
				vcConnection = VCConnectionFactory.CreateConnection(repository);
			}

			if (vcConnection == null)
				throw new InvalidOperationException("It is impossible to determine version control type of the project.");

			try
			{
				bool result = vcConnection.DownloadFileTo(fileKey.RelativePath, fileKey.Revision, targetFilePath) == VCOperationResultType.Success;
				// The temp file is observed and linked only if it actually exists, but the
				// download result is still returned either way.
				if (result && File.Exists(targetFilePath))
				{
					this.observer.Observe(new ObservedFile(targetFilePath, true));

					// associate tempfile path with original file path
					FileItemPath fileItemPath = new FileItemPath(repository, review, fileKey.RelativePath, fileKey.Revision, fileKey.ShowCommentsFromAllRevisions);

					FileItemPathService.Instance.AddFileItemPath(targetFilePath, fileItemPath);
				}
				return result;
			}
			finally
			{
				if (disposeVCConnection)
				{
					vcConnection.Dispose();
				}
			}
		}

		/// <summary>
		/// Removes only the FileItemPath mapping; the observer and tempFileAssociations are left as
		/// they are.
		/// </summary>
		public void RemoveAssociation(string filePath)
		{
			FileItemPathService.Instance.RemoveFileItemPath(filePath);
		}

		public bool GetTempWorkingFile(FileItem fileItem, out string targetFilePath)
		{
			return this.GetTempWorkingFile(fileItem.ReviewRepository.Repository, fileItem.ReviewRepository.Review, fileItem.RelativePath, out targetFilePath);
		}

		/// <summary>
		/// Copies the working-directory file to a temp name "&lt;prefix&gt;_&lt;last part&gt;",
		/// using the same growing-prefix search as GetTempFile.
		/// </summary>
		public bool GetTempWorkingFile(Repository repository, Review review, string relativeFilePath, out string targetFilePath)
		{
			targetFilePath = null;

			// get unique file name that will be mapped to temporary file in FileItemPath dictionary
			string unique = GuidHelper.NewGuid().ToString().Replace("-", string.Empty);

			for (int i = 4; i <= unique.Length; i++)
			{
				targetFilePath = Path.Combine(
					Path.GetTempPath(),
					string.Format("{0}_{1}", unique.Substring(0, i), PathHelper.GetLastPart(relativeFilePath))
				);
				if (!File.Exists(targetFilePath))
				{
					break;
				}
			}
			string absoluteFilePath = PathHelper.GetAbsolutePath(repository.WorkingDirectory, relativeFilePath);
			// Copy errors are ignored; success is judged afterwards by whether the target file
			// exists.
			try
			{
				File.Copy(absoluteFilePath, targetFilePath);
			}
			catch
			{
			}

			if (File.Exists(targetFilePath))
			{
				// Records the source path and its current write time so the close handler can copy
				// edits back when the temp file changes.
				this.observer.Observe(
					new ObservedFile(targetFilePath, absoluteFilePath, File.GetLastWriteTime(absoluteFilePath), true)
				);

				// associate tempfile path with original file path
				FileItemPathService.Instance.AddFileItemPath(
					targetFilePath,
					new FileItemPath(repository, review, relativeFilePath, null, true)
				);

				return true;
			}
			return false;
		}

		/// <summary>
		/// Replaces any earlier paths stored under the same three-part key.
		/// </summary>
		public void AssociateTempFiles(RepositoryFileKey baseFileKey, RepositoryFileKey fileKey, bool isDiff, params string[] filePaths)
		{
			AssociationKey key = new AssociationKey(baseFileKey, fileKey, isDiff);

			this.tempFileAssociations[key] = filePaths;
		}

		/// <summary>
		/// Looks up the diff entry first; when isExplicitDiff is true there is no fallback,
		/// otherwise the non-diff entry is returned, or null when neither exists.
		/// </summary>
		public string[] GetAssociatedTempFiles(RepositoryFileKey baseFileKey, RepositoryFileKey fileKey, bool isExplicitDiff)
		{
			string[] result;
			if (this.tempFileAssociations.TryGetValue(new AssociationKey(baseFileKey, fileKey, true), out result))
			{
				return result;
			}

			if (isExplicitDiff)
			{
				return null;
			}

			this.tempFileAssociations.TryGetValue(new AssociationKey(baseFileKey, fileKey, false), out result);

			return result;
		}

		#endregion

		#region IDisposable Members

		void IDisposable.Dispose()
		{
			this.observer.Dispose();
		}

		#endregion

		#region EventHandlerHelpers

		/// <summary>
		/// Runs when the observer reports a closed document; every exception is swallowed, and the
		/// FileItemPath mapping is removed at the end in all cases.
		/// </summary>
		private void observer_FileClosed(object sender, ParamEventArgs<ObservedFile> e)
		{
			string filePath = e.Param.GetPath();
			bool copyFailed = false;
			try
			{
				try
				{
					// Copies back only for files with a working path whose write time no longer
					// matches the one recorded at copy time, which means the temp copy was saved
					// after it was made.
					if (!string.IsNullOrEmpty(e.Param.GetWorkingPath()) && e.Param.GetLastWriteTime() != File.GetLastWriteTime(e.Param.GetPath()))
					{
						File.Copy(e.Param.GetPath(), e.Param.GetWorkingPath(), true);
					}
				}
				catch
				{
					copyFailed = true;
				}

				// After a failed copy-back the temp file is kept rather than deleted, so edits
				// that could not be written back are not lost.
				if (!e.Param.IsTemporary() || copyFailed)
				{
					OnFileClosed(filePath);
				}
				else
				{
					// delete the temporary file once its document is no longer open
					DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.Background);
					timer.Interval = TimeSpan.FromSeconds(10);
					timer.Tick += delegate
					{
						// Stopping first makes the tick run only once.
						timer.Stop();
						if (this.observer.IsFileOpen(filePath))
						{
							// The file is open again, so it is watched anew and neither deleted
							// nor dropped from the associations.
							this.observer.Observe(e.Param);
							return;
						}


						// The delete is queued through ActionsManager, and a failed delete is
						// ignored.
						ActionsManager.GetInstance().ExecuteAction(delegate
						{
							try
							{
								File.Delete(filePath);
							}
							catch
							{
							}
						});

						this.OnFileClosed(filePath);
					};

					timer.Start();
				}
			}
			catch
			{
			}

			FileItemPathService.Instance.RemoveFileItemPath(filePath);
		}

		/// <summary>
		/// Drops every association whose path array contains the closed path. Keys are gathered
		/// first because removing entries while enumerating a Dictionary throws.
		/// </summary>
		private void OnFileClosed(string filePath)
		{
			List<AssociationKey> remove = new List<AssociationKey>();
			foreach (KeyValuePair<AssociationKey, string[]> pair in this.tempFileAssociations)
			{
				foreach (string filePath2 in pair.Value)
				{
					if (PathHelper.PathsAreEqual(filePath, filePath2))
					{
						remove.Add(pair.Key);
						break;
					}
				}
			}

			foreach (AssociationKey t in remove)
			{
				this.tempFileAssociations.Remove(t);
			}
		}

		#endregion
	}
}
