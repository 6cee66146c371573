/*
 * Runs the Subversion command-line client as a child process for each query and turns its XML
 * output into revisions, per-revision file changes and file lists. Every command goes through
 * ExecuteWithLogOnInfo or ExecuteBinaryWithLogOnInfo. These build the argument string and
 * credentials in GetExecuteParameters, run the process, report whether the user escaped, and pass
 * the error output to CheckCommandError. Each caller then throws an operation-canceled exception
 * when the escape flag is set. Change lookup takes cached revisions first, groups the rest into
 * numeric ranges and fills one shared dictionary with a verbose log call per range.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant.VersionControl
{
	/// <summary>
	/// Processes are started from CommandLineClientFullPath, which this class reads but never sets.
	/// </summary>
	public class SvnConnection : VCConnection
	{
		public SvnConnection(RepositoryInfo repositoryInfo, string workingDirectory)
			: base(repositoryInfo, workingDirectory)
		{
		}

		protected override string CommandLineClientExe
		{
			get
			{
				return "svn.exe";
			}
		}

		/// <summary>
		/// Returning true matches the commands below, which all pass --username and --password from
		/// the log-on info.
		/// </summary>
		protected override bool SupportsAuthentication
		{
			get
			{
				return true;
			}
		}

		protected override void CheckConnectionInternal(VCLogOnInfo logOnInfo)
		{
			bool isCanceled;
			// The connection counts as working when the info output for the host URL contains an
			// info element.
			StringReader stringReader = ExecuteWithLogOnInfo(logOnInfo, "info", out isCanceled,
				"info --xml --non-interactive {0}", CommandLineHelper.GetQuotedPath(RepositoryInfo.Host));
			if (isCanceled)
				throw VCException.CreateOperationCanceledException();

			using (XmlReader xml = XmlReader.Create(stringReader))
			{
				bool readElementSucceeded = false;
				// Empty output makes XmlReader throw on its first read; swallowing that leaves
				// readElementSucceeded false, so the same cannot-open message is raised as for
				// output without an info element.
				try
				{
					readElementSucceeded = xml.ReadToFollowing("info");
				}
				catch (XmlException)
				{
					// ignore "Root element is missing" exception.
				}
				if (!readElementSucceeded)
					throw new VCException(string.Format(CultureInfo.CurrentCulture, 
						Resources.ClientOutputCannotOpenUrl, CommandLineClientFullPath));
			}
		}

		protected override void DownloadFileToInternal(VCLogOnInfo logOnInfo, string relativeFilePath,
		                                               string revisionId, string targetFilePath)
		{
			try
			{
				bool isCanceled;
				// GetFullUrl appends @revision as a peg revision, so the URL resolves to the path
				// as it was at that revision even if it later moved or was deleted.
				byte[] result = ExecuteBinaryWithLogOnInfo(logOnInfo, "cat", readOutput: true, isCanceled: out isCanceled, commandLineCommand: "cat -r {0} {1}",
					args: new object[] {CommandLineHelper.GetQuotedParam(revisionId), GetFullUrl(relativeFilePath, revisionId)});
				if (isCanceled)
					throw VCException.CreateOperationCanceledException();

				// The raw bytes are written as they are, so the file content goes through no text
				// encoding conversion.
				File.WriteAllBytes(targetFilePath, result);
			}
			catch (VCException e)
			{
				// work around the SVN bug. It is impossible to read contents of empty file.
				if (e.Message.Contains("E200009"))
				{
					// an empty file
					return;
				}
				// Only the E200009 message is swallowed; in that case nothing is written to
				// targetFilePath.
				throw;
			}
		}

		protected override VCRevisionChange[] GetChangesInternal(VCLogOnInfo logOnInfo, string[] revisionIds)
		{
			if (revisionIds == null || revisionIds.Length == 0)
				throw new ArgumentException("Argument is null or empty", "revisionIds");

			RevisionToChangesDictionary allChanges;
			string[] nonCachedRevisions;
			// allChanges starts with the cached entries; nonCachedRevisions lists the ids that
			// still need a log call.
			GetCachedChanges(revisionIds, out allChanges, out nonCachedRevisions);

			// Ids are merged into ranges when they lie inside the last range or at most 10 above
			// its end. For example, 5, 7, 20, 22 give 5..7 (7 ≤ 15) and 20..22 (20 > 17).
			// Non-numeric ids are skipped, and an id below the last range start opens a new range,
			// so 20, 5 gives two ranges.
			List<Tuple<int, int>> ranges = new List<Tuple<int, int>>();
			foreach (string key in nonCachedRevisions)
			{
				int rev;
				if (int.TryParse(key, out rev))
				{
					var lastRange = ranges.LastOrDefault();
					if (lastRange != null && rev >= lastRange.Item1 && rev <= lastRange.Item2 + 10)
					{
						if (rev > lastRange.Item2)
							ranges[ranges.Count - 1] = Tuple.Create(lastRange.Item1, rev);
					}
					else
					{
						ranges.Add(Tuple.Create(rev, rev));
					}
				}				
			}
			if (ranges.Count > 0)
			{
				bool isCanceled;
				// The prefix is read once and shared by every range, because all ranges are logged
				// against the same host URL.
				string pathPrefix = GetRepositoryPathPrefix(logOnInfo, out isCanceled);
				if (isCanceled)
					throw VCException.CreateOperationCanceledException();
				foreach (Tuple<int, int> range in ranges)
					GetChangesFromRange(logOnInfo, pathPrefix, range.Item1, range.Item2, allChanges);
			}
			// Revisions in the bridged gaps are also stored in allChanges, but the result is built
			// only for the requested ids.
			return MergeRevisionChanges(allChanges, revisionIds);
		}

		protected void GetChangesFromRange(VCLogOnInfo logOnInfo, string pathPrefix, int revisionFrom, int revisionTo, RevisionToChangesDictionary revisionToChanges)
		{
			bool isCanceled;
			StringReader stringReader;
			// -v makes the log list the changed paths of each entry, which the loop below reads.
			stringReader = ExecuteWithLogOnInfo(logOnInfo, "log", out isCanceled,
				"log --xml --non-interactive -v -r {0}:{1} {2}", revisionFrom, revisionTo, CommandLineHelper.GetQuotedPath(RepositoryInfo.Host));
			if (isCanceled)
				throw VCException.CreateOperationCanceledException();

			XmlReader xml = XmlReader.Create(stringReader);
			try
			{
				if (xml.ReadToFollowing("logentry"))
				{
					do
					{
						string currentRevision = xml.GetAttribute("revision");
						int revision;
						if (int.TryParse(currentRevision, out revision))
						{
							// Revisions already in the dictionary are skipped, so overlapping
							// ranges or cached entries never reach Add with a duplicate key.
							if (!revisionToChanges.ContainsKey(currentRevision)
								&& xml.ReadToFollowing("paths") && xml.ReadToFollowing("path"))
							{
								List<VCRevisionChange> changes = new List<VCRevisionChange>();
								// The list is registered before its paths are read, so a revision
								// whose paths are all filtered out still maps to an empty list.
								revisionToChanges.Add(currentRevision, changes);
								do
								{
									string copyFromPath = xml.GetAttribute("copyfrom-path");
									string action = xml.GetAttribute("action"); 
									string destFile = xml.GetAttribute("dest-file");

									// ReadString takes the path text and ReadEndElement moves past
									// the closing tag, so ReadToNextSibling continues from the
									// next path element.
									string path = xml.ReadString();
									xml.ReadEndElement();

									// Only paths with no copy source or a copy from the root "/"
									// are recorded; paths copied from anywhere else are left out.
									if (copyFromPath == "/" || string.IsNullOrWhiteSpace(copyFromPath))
									{
										// A null or blank result means the path lies outside the
										// repository prefix, so it is not a change under this
										// connection.
										string relativePath = ConvertPathToRelative(pathPrefix, path);
										if (!string.IsNullOrWhiteSpace(relativePath))
										{
											// "A" maps to Added, "R" and "D" to Removed, and any
											// other action to Modified.
											FileItemOperation operation = FileItemOperation.Modified;
											if (action == "A")
												operation = FileItemOperation.Added;
											else if (action == "R")
												operation = FileItemOperation.Removed;
											else if (action == "D")
												operation = FileItemOperation.Removed;

											string destinationRelativePath = null;
											if (!string.IsNullOrEmpty(destFile))
												destinationRelativePath = ConvertPathToRelative(pathPrefix, destFile);

											changes.Add(new VCRevisionChange(relativePath, destinationRelativePath,
												operation));
										}
									}
								} while (xml.ReadToNextSibling("path"));
							}
						}
					} while (xml.ReadToFollowing("logentry"));
				}
			}
			catch (XmlException e)
			{
				throw CreateExceptionWithOutput(Resources.ErrorParsingClientOutput, stringReader, e);
			}
			finally
			{
				xml.Close();
			}
		}

		/// <summary>
		/// The parent id is worked out from the id alone, without running the client.
		/// </summary>
		protected override string GetParentRevisionIdInternal(VCLogOnInfo logOnInfo, string revisionId)
		{
			return RevisionHelper.GetParentRevisionId(revisionId);
		}

		protected override string GetCurrentRevisionInternal(VCLogOnInfo logOnInfo, string filePath)
		{
			bool isCanceled;
			// The format uses index {1}, so only the quoted path reaches the command and the empty
			// string at index {0} is left out.
			StringReader stringReader = ExecuteWithLogOnInfo(logOnInfo, "info", out isCanceled,
				"info --xml --non-interactive {1}", string.Empty, QuoteSourcePath(filePath));

			if (isCanceled)
				throw VCException.CreateOperationCanceledException();

			// Returns the revision attribute of the first entry, or null when the output has no
			// entry.
			return GetRevisionFromInfo(stringReader);
		}

		protected override VCRevision[] GetRevisionsInternal(VCLogOnInfo logOnInfo, VCRevisionsFilter filter)
		{
			string fileOrDirectoryUrl = string.Empty;
			if (!string.IsNullOrEmpty(filter.RelativePath))
				fileOrDirectoryUrl = GetFullUrl(filter.RelativePath, null);
			else
				fileOrDirectoryUrl = CommandLineHelper.GetQuotedPath(RepositoryInfo.Host);

			VCRevision[] revisions;

			int maxCount = filter.MaxCount;

			string range = string.Empty;

			// Revision ids take precedence over dates. With Parent=100 and Descendant=120 the
			// range is "-r 120:100". Parent alone gives HEAD:100, and Descendant alone gives
			// HEAD:120. If neither parses, both stay 0 after TryParse, which gives "-r 0:0".
			if (!string.IsNullOrEmpty(filter.ParentRevisionId) || !string.IsNullOrEmpty(filter.DescendantRevisionId))
			{
				int from, to;

				bool isStartInt = int.TryParse(filter.ParentRevisionId, out from);
				bool isEndInt = int.TryParse(filter.DescendantRevisionId, out to);

				if (isStartInt && !isEndInt)
					range = string.Format(CultureInfo.InvariantCulture, "-r HEAD:{0}", from);
				else if (!isStartInt && isEndInt)
					range = string.Format(CultureInfo.InvariantCulture, "-r HEAD:{0}", to);
				else
					range = string.Format(CultureInfo.InvariantCulture, "-r {0}:{1}", to, from);
			}
			else if (filter.StartDate != null || filter.EndDate != null)
			{
				// A null range means no revision can fall in the date window, so the log call is
				// skipped.
				range = GetDateRange(logOnInfo, filter, fileOrDirectoryUrl);
				if (range == null)
					return new VCRevision[0];
			}

			StringReader stringReader = null;

			try
			{
				bool isCanceled;
				// -l is added only for a positive count below int.MaxValue. --stop-on-copy ends
				// the history at the point where the path was copied.
				stringReader = ExecuteWithLogOnInfo(logOnInfo, "log", out isCanceled,
					"log --xml --non-interactive --stop-on-copy {0} {1} {2}",
					maxCount > 0 && maxCount != int.MaxValue ? "-l " + maxCount : string.Empty, range, fileOrDirectoryUrl);
				if (isCanceled)
					throw VCException.CreateOperationCanceledException();
			}
			catch(VCException e)
			{
				// On some old subversion versions an error is issued if file doesn't exist in current HEAD revision. 
				if (!string.IsNullOrEmpty(filter.RelativePath) && e.Message.IndexOf("non-existent in that revision", StringComparison.OrdinalIgnoreCase) >= 0)
				{
					// The same message and inner exception are kept, but the result type tells
					// callers that the file is missing rather than that the command failed.
					throw new VCException(e.Message, e.InnerException, VCOperationResultType.FileNotFoundError);
				}
				throw;
			}

			// ParseLogSvnXml stops at the ParentRevisionId entry, so the parent revision itself is
			// not returned.
			revisions = ParseLogSvnXml(stringReader, filter);

			if (revisions == null || revisions.Count() == 0)
				return new VCRevision[0];

			var result = new List<VCRevision>(revisions);

			// Lifted DateTime comparisons with a null StartDate or EndDate are false, so a missing
			// bound removes nothing. Entries whose date was never parsed (MinValue) are always
			// dropped.
			result.RemoveAll(r => r.DateTime < filter.StartDate || r.DateTime > filter.EndDate || r.DateTime == DateTime.MinValue);
			if (!string.IsNullOrEmpty(filter.Author))
				result.RemoveAll(r => !string.Equals(r.Author, filter.Author, StringComparison.CurrentCultureIgnoreCase));

			return result.ToArray();
		}

		protected override string[] GetAllFilesInternal(VCLogOnInfo logOnInfo)
		{
			bool isCanceled;
			if (String.IsNullOrWhiteSpace(WorkingDirectory) || !PathHelper.DirectoryExists(WorkingDirectory))
			{
				// Without a usable working directory, the top-level entries of the host URL are
				// listed instead of local files.
				StringReader stringReader = ExecuteWithLogOnInfo(logOnInfo, "list", out isCanceled,
					"list {0} --depth immediates --xml --non-interactive", CommandLineHelper.GetQuotedPath(RepositoryInfo.Host));
				if (isCanceled)
					throw VCException.CreateOperationCanceledException();
				return ParseGetFilesListXml(stringReader);
			}
			else
			{
				// With a working directory, the local status is used, excluding externals.
				StringReader stringReader = ExecuteWithLogOnInfo(logOnInfo, "status", out isCanceled, "status {0} --non-interactive --ignore-externals --xml",
					CommandLineHelper.GetQuotedPath(WorkingDirectory));
				if (isCanceled)
					throw VCException.CreateOperationCanceledException();
				return ParseGetFifeFromUrlListXml(stringReader);
			}
		}

		private static string GetRevisionFromInfo(StringReader stringReader)
		{
			string currentRevision = null;
			try
			{
				using (XmlReader xml = XmlReader.Create(stringReader))
				{
					if (xml.ReadToFollowing("entry"))
					{
						currentRevision = xml.GetAttribute("revision");
					}
				}
				return currentRevision;
			}
			catch (XmlException e)
			{
				throw CreateExceptionWithOutput(Resources.ErrorParsingClientOutput, stringReader, e);
			}
		}

		/// <summary>
		/// Each entry is linked as the parent of the entry read just before it, so a newest-first
		/// log becomes a linear chain where result[i].Parents holds result[i+1].
		/// </summary>
		private static VCRevision[] ParseLogSvnXml(StringReader stringReader, VCRevisionsFilter filter)
		{
			List<VCRevision> result = new List<VCRevision>();
			try
			{
				using (XmlReader xml = XmlReader.Create(stringReader))
				{
					if (xml.ReadToFollowing("logentry"))
					{
						VCRevision revision = null;
						do
						{
							string message = string.Empty;
							string author = string.Empty;
							DateTime date = DateTime.MinValue;
							string currentRevision = xml.GetAttribute("revision");

							// The loop breaks before the entry is added, so the parent revision
							// and everything after it are left out.
							if (filter != null && currentRevision == filter.ParentRevisionId)
								break;

							// The subtree reader shares position with xml, so ReadString on xml
							// reads the current child's text. After the subtree is consumed, xml
							// sits at the entry's end, where ReadToNextSibling can find the next
							// entry.
							XmlReader subtree = xml.ReadSubtree();
							while (subtree.Read())
							{
								if (subtree.NodeType == XmlNodeType.Element)
								{
									switch (subtree.Name)
									{
										case "author":
											author = xml.ReadString();
											break;
										case "date":
											date = CommandLineHelper.ParseDateTime(xml.ReadString());
											break;
										case "msg":
											message = xml.ReadString();
											break;
									}
								}
							}

							// The revision number serves as both the id and the display name.
							VCRevision currentRev = new VCRevision(currentRevision, currentRevision, author, date, message);
							if (revision != null)
							{
								revision.Parents.Add(currentRev);
								currentRev.Children.Add(revision);
							}
							result.Add(currentRev);
							revision = currentRev;

						} while (xml.ReadToNextSibling("logentry"));
					}
				}
				return result.ToArray();
			}
			catch (XmlException e)
			{
				throw CreateExceptionWithOutput(Resources.ErrorParsingClientOutput, stringReader, e);
			}
		}

		/// <summary>
		/// Example: root "/trunk" and path "/trunk/src/a.cs" give "/src/a.cs", then "\src\a.cs",
		/// then "src\a.cs". A path no longer than the root, or not starting with it (culture
		/// case-insensitive), gives null.
		/// </summary>
		private static string ConvertPathToRelative(string svnRoot, string path)
		{
			string relativePath;

			if (string.IsNullOrEmpty(svnRoot))
				relativePath = path;
			else
			{
				if (path.Length <= svnRoot.Length)
					return null;
				if (path.IndexOf(svnRoot, StringComparison.CurrentCultureIgnoreCase) != 0)
					return null;
				relativePath = path.Substring(svnRoot.Length, path.Length - svnRoot.Length);
			}

			relativePath = relativePath.Replace('/', '\\');

			if (relativePath[0] == '\\')
				relativePath = relativePath.Substring(1, relativePath.Length - 1);

			return relativePath;
		}

		private static string QuoteSourcePath(string path)
		{
			if (path.Contains('@'))
				path = path + '@';
			return CommandLineHelper.GetQuotedPath(path);
		}

		/// <summary>
		/// Collects the text of every path element inside each entry. An entry whose item attribute
		/// is "deleted" is skipped; continue in a do-while still evaluates ReadToNextSibling, so
		/// the loop moves on.
		/// </summary>
		private static string[] ParseGetFilesListXml(StringReader stringReader)
		{
			List<string> result = new List<string>();
			try
			{
				using (XmlReader xml = XmlReader.Create(stringReader))
				{
					if (xml.ReadToFollowing("entry"))
					{
						do
						{
							if (xml.GetAttribute("item") == "deleted")
								continue;
							XmlReader subtree = xml.ReadSubtree();
							while (subtree.Read())
							{
								if (subtree.NodeType == XmlNodeType.Element && subtree.Name == "path")
								{
									result.Add(xml.ReadString());
								}
							}
						} while (xml.ReadToNextSibling("entry"));
					}
				}
			}
			catch (XmlException xmle)
			{
				throw CreateExceptionWithOutput(Resources.ErrorParsingClientOutput, stringReader, xmle);
			}
			return result.ToArray();
		}

		private static HashSet<string> GetDirectoryHierarchy(string path)
		{
			HashSet<string> result = new HashSet<string>();
			string directory;

			string dir = System.IO.Path.GetDirectoryName(path);
			if (string.IsNullOrEmpty(dir))
				return result;

			string[] dirs = dir.Split(System.IO.Path.DirectorySeparatorChar);
			directory = string.Empty;

			foreach (string d in dirs)
			{
				directory = System.IO.Path.Combine(directory, d);
				result.Add(directory);
			}
			return result;
		}

		private string GetFullUrl(string relativePath, string revision)
		{
			if (!string.IsNullOrWhiteSpace(revision))
			{
				relativePath = relativePath + '@' + revision;
			}
			else if (relativePath.Contains('@'))
			{
				relativePath = relativePath + '@';
			}
			return CommandLineHelper.GetQuotedURL(RepositoryInfo.Host, relativePath);
		}

		/// <summary>
		/// Turns status output into relative paths. Entries without an extension are held back as
		/// possible directories, and the ancestor directories of all entries are gathered to filter
		/// them out afterwards.
		/// </summary>
		private string[] ParseGetFifeFromUrlListXml(StringReader stringReader)
        {
            List<string> dirs = new List<string>();
            List<string> resultList = new List<string>();
            HashSet<string> tempDirSet = new HashSet<string>();

			try
			{
				using (XmlReader xml = XmlReader.Create(stringReader))
				{
					if (xml.ReadToFollowing("entry"))
					{
						do
						{
							string entryPath = xml.GetAttribute("path");
							XmlReader subtree = xml.ReadSubtree();
							string file = null;
							while (subtree.Read())
							{
								if (subtree.NodeType == XmlNodeType.Element)
								{
									switch (subtree.Name)
									{
										case "name":
											string fileKind = xml.GetAttribute("kind");
											string revNumber = xml.GetAttribute("revision");
											string authorAttr = xml.GetAttribute("author");
											// This continue restarts the subtree loop, so file
											// keeps its earlier value for this entry.
											if((fileKind == "dir" && revNumber == string.Empty) || authorAttr == string.Empty)
												continue;
											// The kind attribute is passed as GetFilePath's status
											// argument.
											file = GetFilePath(entryPath, fileKind, true);
											break;
										case "path":
											string pathFileKind = xml.GetAttribute("kind");
											file = GetFilePath(entryPath, pathFileKind, false);
											break;
									}
								}
							}
							if (!string.IsNullOrEmpty(file))
							{
								if (string.IsNullOrEmpty(System.IO.Path.GetExtension(file)))
									dirs.Add(file);
								else
									resultList.Add(file);
								foreach (string dir in GetDirectoryHierarchy(file))
								{
									tempDirSet.Add(dir);
								}
							}
						} while (xml.ReadToNextSibling("entry"));
					}
				}
				// Extensionless entries that are ancestors of another entry are dropped, and so
				// are files that match an ancestor path.
				dirs.RemoveAll(tempDirSet.Contains);
				List<string> filesFromDirs = resultList.Where(s => !tempDirSet.Contains(s)).ToList();
				foreach (string dir in dirs)
				{
					// The remaining extensionless entries are kept only when they are not
					// directories on disk. Names such as Makefile survive this check, and if the
					// existence check throws, the entry is kept.
					string path = System.IO.Path.Combine(WorkingDirectory, dir);
					try
					{
						if (PathHelper.DirectoryExists(path))
							continue;
					}
					catch
					{
					}
					filesFromDirs.Add(dir);
				}
				return filesFromDirs.ToArray();
			}
			catch (XmlException e)
			{
				throw CreateExceptionWithOutput(Resources.ErrorParsingClientOutput, stringReader, e);
			}
		}

		private string GetFilePath(string path, string status, bool isFile)
		{
			// Returns null for "deleted", for "revert" or "modified" when isFile is true, and for
			// "added" when isFile is false. Every other value yields a path relative to
			// WorkingDirectory.
			if (status == "deleted" || (isFile && (status == "revert" || status == "modified")) || (!isFile && status == "added"))
				return null;
			return PathHelper.GetRelativePath(WorkingDirectory, path);
		}

		/// <summary>
		/// Builds a date range from the single entry that "log -l 1" returns. Returns null when the
		/// log is empty or EndDate precedes that entry's date. A StartDate earlier than that entry
		/// is raised to its date.
		/// </summary>
		private string GetDateRange(VCLogOnInfo logOnInfo, VCRevisionsFilter filter, string fileOrDirectoryUrl)
		{
			string range = string.Empty;

			DateTime? startDate = filter.StartDate;

			bool isCanceled;
			StringReader stringReader;
			try
			{
				// If the client rejects --stop-on-copy, the same log is run once more without it.
				// Any other error propagates.
				stringReader = ExecuteWithLogOnInfo(logOnInfo, "log",
				                                                out isCanceled, "log --xml --non-interactive --stop-on-copy -l 1 {0}",
				                                                fileOrDirectoryUrl);
			}
			catch (VCException vce)
			{
				// svn of file to old for --stop-on-copy parameter.
				if (vce.Message.Contains("stop-on-copy"))
				{
					stringReader = ExecuteWithLogOnInfo(logOnInfo, "log",
													out isCanceled, "log --xml --non-interactive -l 1 {0}",
													fileOrDirectoryUrl);
				}
				else
					throw;
			}

			// isCanceled comes from whichever of the two calls completed.
			if (isCanceled)
				throw VCException.CreateOperationCanceledException();

			var firstRevision = ParseLogSvnXml(stringReader, null);
			VCRevision parentRevision = null;
			if (firstRevision == null || firstRevision.Length == 0 || (filter.EndDate != null && filter.EndDate < firstRevision[0].DateTime))
				return null; // no revisions
			
			parentRevision = firstRevision[0];
			if (startDate != null && parentRevision.DateTime > startDate)
				startDate = parentRevision.DateTime;

			// HEAD stands in for a missing bound, so one-sided filters still yield a valid "-r
			// a:b" argument.
			string minRangeValue = "HEAD", maxRangeValue = "HEAD"; // these values are valid also for really old SVN files.

			if (startDate != null)
				minRangeValue = string.Format(CultureInfo.InvariantCulture, "{{{0}}}",
					CommandLineHelper.GetQuotedParam(startDate.Value.ToString("s", CultureInfo.InvariantCulture)));

            if (filter.EndDate != null)
                maxRangeValue = string.Format(CultureInfo.InvariantCulture, "{{{0}}}",
					CommandLineHelper.GetQuotedParam(filter.EndDate.Value.ToString("s", CultureInfo.InvariantCulture)));

            range = string.Format(CultureInfo.InvariantCulture, " -r {0}:{1}", minRangeValue, maxRangeValue);

			return range;
		}

		/// <summary>
		/// Convenience overload that always lets the user cancel with Escape.
		/// </summary>
		private StringReader ExecuteWithLogOnInfo(VCLogOnInfo logOnInfo, string trackPerformanceOperationName,
			out bool isCanceled, string commandLineCommand, params object[] args)
		{
			return ExecuteWithLogOnInfo(logOnInfo, trackPerformanceOperationName, true, out isCanceled,
				commandLineCommand, args);
		}

		private void GetExecuteParameters(VCLogOnInfo logOnInfo, string trackPerformanceOperationName, bool exitByEscape,
			string commandLineCommand, object[] args, out ProcessExecutorParameters parameters, out string commandLogString)
		{
			// --no-auth-cache stops the client from storing the credentials passed on each command
			// line.
			string svnCommandTemplate = string.Format(CultureInfo.InvariantCulture,
				"--non-interactive --no-auth-cache --username {1} ", trackPerformanceOperationName,
				CommandLineHelper.GetQuotedParam(logOnInfo.User));
			string passwordArgument = string.Format(CultureInfo.InvariantCulture,
				"--password {0} ", CommandLineHelper.GetQuotedParam(logOnInfo.Password));

			// Arguments are formatted with the invariant culture, so revision numbers never get
			// group separators.
			string svnCommand = string.Format(CultureInfo.InvariantCulture, commandLineCommand, args);
			string svnCommandLine = svnCommandTemplate + passwordArgument + svnCommand;
			// The log string is built without the password argument, so the password stays out of
			// the text passed to CheckCommandError.
			commandLogString = svnCommandTemplate + svnCommand;

			parameters = new ProcessExecutorParameters
			{
				Path = CommandLineClientFullPath,
				TimeOut = 45, // 45 seconds - some long running operations are possible.
				CommandStr = svnCommandLine,
				OutputEncoding = System.Text.Encoding.UTF8,
				ExitByEscape = exitByEscape,
				FileNotFoundErrorMessage = ClientNotFoundErrorMessage
			};
		}

		private StringReader ExecuteWithLogOnInfo(VCLogOnInfo logOnInfo, string trackPerformanceOperationName, bool exitByEscape, 
			out bool isCanceled, string commandLineCommand, params object[] args)
		{
			ProcessExecutorParameters processParameters;
			string commandLogString;
			GetExecuteParameters(logOnInfo, trackPerformanceOperationName, exitByEscape, commandLineCommand, args,
				out processParameters, out commandLogString);
			
			StringReader resultStringReader = ProcessExecutor.Execute(processParameters);
			// The escape flag is read from the parameters after the run and is set before
			// CheckCommandError inspects the error output.
			isCanceled = processParameters.Result == ProcessExecutorResult.Escaped;
			CheckCommandError(commandLogString, processParameters.ErrorData, processParameters.Result);
			return resultStringReader;
		}

		private byte[] ExecuteBinaryWithLogOnInfo(VCLogOnInfo logOnInfo, string trackPerformanceOperationName,
			bool readOutput, out bool isCanceled, string commandLineCommand, params object[] args)
		{
			ProcessExecutorParameters processParameters;
			string commandLogString;
			GetExecuteParameters(logOnInfo, trackPerformanceOperationName, readOutput, commandLineCommand, args,
				out processParameters, out commandLogString);

			// Same flow as the text variant, but stdout is returned as raw bytes for binary file
			// content.
			byte[] resultStringReader = ProcessExecutor.BinaryExecute(processParameters);
			isCanceled = processParameters.Result == ProcessExecutorResult.Escaped;
			CheckCommandError(commandLogString, processParameters.ErrorData, processParameters.Result);
			return resultStringReader;
		}

		private string GetRepositoryPathPrefix(VCLogOnInfo logOnInfo, out bool isCanceled)
		{
			// Example: url ".../repo/trunk" and root ".../repo" give "/trunk", which
			// ConvertPathToRelative strips from each log path.
			StringReader infoExecuteResult = ExecuteWithLogOnInfo(logOnInfo, "Repository root Info", out isCanceled,
														  "info --xml --non-interactive {0}",
														  CommandLineHelper.GetQuotedPath(RepositoryInfo.Host));
			if (isCanceled)
				return string.Empty;
			try
			{
				using (XmlReader xml = XmlReader.Create(infoExecuteResult))
				{
					// Will throw XmlException on invalid reading
					xml.ReadToFollowing("url");

					// Both values are unescaped so that percent-encoded characters compare equal
					// to the plain paths in log output.
					string url = Uri.UnescapeDataString(xml.ReadString());
					xml.ReadEndElement();
					xml.ReadToFollowing("root");
					string repositoryUrl = Uri.UnescapeDataString(xml.ReadString());
					xml.ReadEndElement();
					if (url.Length > repositoryUrl.Length && url.IndexOf(repositoryUrl, StringComparison.Ordinal) == 0)
						return url.Substring(repositoryUrl.Length, url.Length - repositoryUrl.Length);
				}
			}
			catch (XmlException xmle)
			{
				throw CreateExceptionWithOutput(Resources.ErrorParsingClientOutput, infoExecuteResult, xmle);
			}
			// An empty prefix, also returned on cancel, makes ConvertPathToRelative keep each path
			// whole apart from a leading separator.
			return string.Empty;
		}
    }
}
