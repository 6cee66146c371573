/*
 * Drives the p4 command-line client to answer version-control queries against a Perforce server.
 * Most operations first run "login" through VerifyLogOn, then call Execute. Execute builds the
 * global flags in GetCommandParameters, writes the password to standard input, runs the process
 * and parses the marshalled (-G) output into PythonDictionary rows. Whether a server runs in
 * Unicode mode is probed with "info" and kept in a static map shared by every connection; that
 * answer chooses UTF-8 or code-page handling for each later call. Depot paths are escaped with
 * ConvertToPerforceFileItemUrl on the way to p4 and unescaped with ExtractPerforceFileItemUrl when
 * read back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Security;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;


namespace Devart.ReviewAssistant.VersionControl
{
	public class PerforceConnection : VCConnection
	{
		public PerforceConnection(RepositoryInfo repositoryInfo, string workingDirectory)
			: base(repositoryInfo, workingDirectory)
		{ }

		protected override string CommandLineClientExe
		{
			get { return "p4.exe"; }
		}

		protected override bool SupportsAuthentication
		{
			get { return true; }
		}

		/// <summary>
		/// Keyed by RepositoryInfo.Host. Because it is static, every PerforceConnection in the
		/// process shares it. A host missing from the map makes IsUnicode query the server.
		/// </summary>
		private static Dictionary<string, bool> _cachedIsUnicodeByHost = new Dictionary<string, bool>();

		/// <summary>
		/// A null isUnicode removes the host, so the next IsUnicode call probes the server again. A
		/// value overwrites any earlier entry for that host.
		/// </summary>
		protected internal virtual void CacheUnicodeParameter(string host, bool? isUnicode)
		{
			if (isUnicode.HasValue)
				_cachedIsUnicodeByHost[host] = isUnicode.Value;
			else
				_cachedIsUnicodeByHost.Remove(host);
		}

		/// <summary>
		/// Runs p4 once and returns the parsed rows. The result is an empty list when the process
		/// printed nothing or an error was handed to CheckCommandError without rethrowing. It may
		/// be null when PythonParser does not recognise the bytes as marshalled output.
		/// </summary>
		protected internal virtual IList<PythonDictionary> Execute(VCLogOnInfo logOnInfo, string command,
			bool useMarshalOutput, bool useUtf8, string clientWorkspace, bool exitByEscape, params string[] parameters)
		{
			IList<PythonDictionary> result = new List<PythonDictionary>();
			string commandStr = GetCommandParameters(logOnInfo, command, useMarshalOutput, useUtf8, parameters, clientWorkspace);
			ProcessExecutorParameters executeParameters = new ProcessExecutorParameters
				{
					Path = CommandLineClientFullPath,
					CommandStr = commandStr,
					InputEncoding = Encoding.GetEncoding(1252),
					ExitByEscape = exitByEscape,
					FileNotFoundErrorMessage = ClientNotFoundErrorMessage,
				};
			// The output bytes are decoded again by PythonParser with the same useUtf8 choice.
			if (useUtf8)
				executeParameters.OutputEncoding = Encoding.UTF8;

			try
			{
				// The password is written to standard input for every command, not only for login.
				executeParameters.StandardInput = GetPassword(logOnInfo);

				byte[] executeResult =
					ProcessExecutorExecute(executeParameters);

				// Cancellation is checked before ErrorData, so a user escape surfaces as a cancel
				// rather than as whatever p4 wrote to stderr.
				if (executeParameters.Result == ProcessExecutorResult.Escaped)
				{
					throw VCException.CreateOperationCanceledException();
				}

				if (!string.IsNullOrEmpty(executeParameters.ErrorData))
				{
					throw new VCException(executeParameters.ErrorData);
				}

				// With no output bytes the parser is not called, and the empty list is returned.
				if (executeResult.Length > 0)
					result = PythonParser.Parser(executeResult, useUtf8);

			}
			catch (VCException ex)
			{
				// Stderr text takes precedence. When it is empty, as for an error record raised
				// inside PythonParser, the exception's own message is used.
				string message = executeParameters.ErrorData;
				if (string.IsNullOrEmpty(message))
					message = ex.Message;
				// Cancellations and errors with no message propagate unchanged. Everything else
				// goes to CheckCommandError along with the full command line and the process
				// result.
				if (ex.OperationResultType == VCOperationResultType.Canceled || string.IsNullOrEmpty(message))
					throw;
				CheckCommandError(commandStr, message, executeParameters.Result);
			}
			return result;
		}


		/// <summary>
		/// Virtual so a subclass can supply the raw p4 output bytes without starting a process.
		/// </summary>
		protected internal virtual byte[] ProcessExecutorExecute(ProcessExecutorParameters executeParameters)
		{
			return ProcessExecutor.BinaryExecute(executeParameters);
		}

		protected override void CheckConnectionInternal(VCLogOnInfo logOnInfo)
		{
			// A connection check succeeds exactly when login succeeds.
			VerifyLogOn(logOnInfo);
		}

		/// <summary>
		/// Finds the client workspace whose root lies within WorkingDirectory, then asks for the
		/// newest change under filePath in that workspace. Returns null when p4 reports no such
		/// files and throws when no workspace matches. It returns empty when no change row comes
		/// back, and null when the first row has no "change" key.
		/// </summary>
		protected override string GetCurrentRevisionInternal(VCLogOnInfo logOnInfo, string filePath)
		{
			VerifyLogOn(logOnInfo);

			string revision = string.Empty;
			// "clients" lists every workspace on the server, so no -c flag is passed yet.
			IList<PythonDictionary> executeResult = Execute(logOnInfo, "clients", true, IsUnicode(logOnInfo), string.Empty, true);

			string userName = logOnInfo == null ? string.Empty : logOnInfo.User;

			string clientWorkspace = GetClientWorkspace(executeResult, userName);
			if (!string.IsNullOrEmpty(clientWorkspace))
			{
				//p4 -G -c ClientWorkspaceName changes -m 1 Path\To\working\directory\...
				if (filePath == null)
					filePath = string.Empty;
				IList<PythonDictionary> changesResult = null;
				try
				{
					// -m 1 keeps only the most recent change. The escaped path gets "\..." so it
					// covers everything below it: "src\lib" becomes "src\lib\...", and an empty
					// filePath becomes just "\...".
					changesResult = Execute(logOnInfo, "changes", true, IsUnicode(logOnInfo), clientWorkspace, true,
						"-m 1", CommandLineHelper.GetQuotedPath(ConvertToPerforceFileItemUrl(filePath) + @"\..."));
				}
				catch (VCException e)
				{
					// p4 reports a path holding no files with this text; it is treated as "no
					// revision" instead of a failure.
					if (e.Message.Contains("no such file(s)"))
						return null;
					throw;
				}
				if (changesResult != null && changesResult.Count > 0)
				{
					changesResult[0].TryGetValue("change", out revision);
				}
			}
			else
				throw new VCException(string.Format(CultureInfo.InvariantCulture, Res.RevisionGettingFailed, WorkingDirectory));

			return revision;
		}

		protected override void DownloadFileToInternal(VCLogOnInfo logOnInfo, string relativeFilePath,
			string revisionId, string targetFilePath)
		{
			VerifyLogOn(logOnInfo);
			string fileUrl = CommandLineHelper.GetQuotedURL(RepositoryInfo.RemoteDirectory.TrimEnd('.').TrimEnd('/'), relativeFilePath);

			Execute(logOnInfo, "print", false, IsUnicode(logOnInfo), string.Empty, true,
				"-o", CommandLineHelper.GetQuotedPath(targetFilePath), ConvertToPerforceFileItemUrl(fileUrl) + "@" + revisionId);
		}

		/// <summary>
		/// Throws ArgumentException for a null or empty list. Only revisions missing from the cache
		/// are described with p4. Each describe row becomes a change list; a revision with no
		/// output is not added. MergeRevisionChanges then combines the cached and new lists for the
		/// requested ids.
		/// </summary>
		protected override VCRevisionChange[] GetChangesInternal(VCLogOnInfo logOnInfo, string[] revisionIds)
		{
			if (revisionIds == null || revisionIds.Length == 0)
				throw new ArgumentException(Res.RevisionListIsEmptyError, "revisionIds");

			VerifyLogOn(logOnInfo);

			string[] newRevisions;
			RevisionToChangesDictionary result;
			GetCachedChanges(revisionIds, out result, out newRevisions);
			foreach (string newRevision in newRevisions)
			{
				// The revision is part of the command word, not of parameters, so under UTF-8 it
				// skips the byte re-encoding done in GetCommandParameters.
				var executionResult = Execute(logOnInfo, "describe " + CommandLineHelper.GetQuotedParam(newRevision), true, IsUnicode(logOnInfo), string.Empty, true);
				//p4 -G describe 52
				if (executionResult != null && executionResult.Count > 0)
				{
					List<VCRevisionChange> revisionChanges = TransformToRevisionInfoList(executionResult[0]);
					result.Add(newRevision, revisionChanges);
				}
			}
			return MergeRevisionChanges(result, revisionIds);
		}

		/// <summary>
		/// Change numbers are treated as numeric ids, so the parent of "52" is "51".
		/// </summary>
		protected override string GetParentRevisionIdInternal(VCLogOnInfo logOnInfo, string revisionId)
		{
			return RevisionHelper.GetParentRevisionId(revisionId);
		}

		/// <summary>
		/// Builds "p4 changes -l -s submitted" over the repository path plus a range suffix. Parent
		/// alone gives "@&gt;parent", descendant alone gives "-e descendant", and both give
		/// "start+1...end". Dates are used only when no revision bounds are set, defaulting to
		/// 1970/01/01 and "now".
		/// </summary>
		protected override VCRevision[] GetRevisionsInternal(VCLogOnInfo logOnInfo, VCRevisionsFilter filter)
		{
			VerifyLogOn(logOnInfo);

			string apendix = string.IsNullOrEmpty(filter.ParentRevisionId) ? string.Empty : @"@>" + filter.ParentRevisionId;
			string author = string.IsNullOrEmpty(filter.Author) ? string.Empty : @"-u " + CommandLineHelper.GetQuotedParam(filter.Author);

			string repositoryPath = PrepareRemoteDirectory();

			if (!string.IsNullOrEmpty(filter.RelativePath))
			{
				repositoryPath = repositoryPath.TrimEnd('.');
				string customPath = filter.RelativePath;
				// A leading backslash is dropped and backslashes become '/'. For example, "\src\a"
				// on "//depot/proj/" gives "//depot/proj/src/a". Index 0 is reachable because the
				// string was checked non-empty.
				if (customPath[0] == '\\')
					customPath = customPath.Substring(1);
				repositoryPath = repositoryPath + customPath.Replace('\\', '/');
			}

			string additionalIntervalParams = string.Empty;
			if (!string.IsNullOrEmpty(filter.DescendantRevisionId))
			{
				if (string.IsNullOrEmpty(apendix))
					apendix = "-e " + filter.DescendantRevisionId;
				else
				{
					int startRevision = 0;
					int endRevision = 0;
					if (Int32.TryParse(filter.ParentRevisionId, out startRevision) && Int32.TryParse(filter.DescendantRevisionId, out endRevision))
					{
						// Equal or reversed bounds make an empty range, so no p4 call is made. The
						// start is incremented because the parent revision itself is excluded:
						// parent 52 and descendant 60 give "53...60". Non-numeric ids throw
						// ArgumentException.
						if (startRevision >= endRevision) //ignore start revision and end revision.
							return new VCRevision[0];
						startRevision++;
					}
					else
						throw new ArgumentException(Res.RevisionMustBeInt, "filter");
					apendix = string.Format(CultureInfo.InvariantCulture, @"{0}...{1}", startRevision, endRevision);
				}
			}
			//collect date parameter
			if (string.IsNullOrEmpty(apendix))
			{
				if (filter.StartDate != null || filter.EndDate != null)
				{
					additionalIntervalParams = string.Format(CultureInfo.InvariantCulture, @"{0}...{1}",
						filter.StartDate == null ? @"1970/01/01" : filter.StartDate.Value.ToString(@"yyyy/MM/dd", CultureInfo.InvariantCulture),
						filter.EndDate == null ? @"now" : filter.EndDate.Value.ToString(@"yyyy/MM/dd", CultureInfo.InvariantCulture));
				}
			}

			// Escaping runs after RelativePath is joined, so its special characters are encoded
			// too. The range suffix is appended later, so its '@' and '...' stay literal.
			repositoryPath = ConvertToPerforceFileItemUrl(repositoryPath);

			// -l keeps full descriptions and -s submitted leaves out pending changes. An empty
			// author still contributes a separating space.
			IList<PythonDictionary> executeResult = Execute(logOnInfo, "changes", true, IsUnicode(logOnInfo), string.Empty, true,
				"-m " + filter.MaxCount.ToString(),
				"-l",
				"-s submitted",
				author,
				CommandLineHelper.GetQuotedParam(repositoryPath + apendix) + additionalIntervalParams);

			return  TransformResult(executeResult);
		}

		protected override string[] GetAllFilesInternal(VCLogOnInfo logOnInfo)
		{
			VerifyLogOn(logOnInfo);

			// "p4 files" over "RemoteDirectory/..." lists head revisions. GetRelativeFileList
			// drops deleted heads and strips the repository prefix.
			IList<PythonDictionary> executeResult = Execute(logOnInfo, "files", true, IsUnicode(logOnInfo), string.Empty, true,
				CommandLineHelper.GetQuotedPath(PrepareRemoteDirectory()));

			return GetRelativeFileList(executeResult);
		}

		/// <summary>
		/// Maps each "changes" row to a VCRevision, using the change number as both id and name.
		/// "time" is Unix seconds, added to an unspecified-kind 1970 DateTime that ToLocalTime
		/// treats as UTC. A missing time converts to 0. Trailing newlines are removed from "desc",
		/// and a missing desc becomes empty.
		/// </summary>
		private static VCRevision[] TransformResult(IList<PythonDictionary> executeResult)
		{
			List<VCRevision> list = new List<VCRevision>();
			string revision, author;
			foreach (var dictionary in executeResult)
			{
				dictionary.TryGetValue("change", out revision);
				DateTime submitDateTime;
				string submitDate;
				dictionary.TryGetValue("time", out submitDate);
				double restoredSubmitDate = Convert.ToDouble(submitDate, CultureInfo.InvariantCulture);
				submitDateTime = new DateTime(1970, 1, 1).AddSeconds(restoredSubmitDate).ToLocalTime();
				dictionary.TryGetValue("user", out author);
				string comment;
				dictionary.TryGetValue("desc", out comment);
				if (comment == null)
					comment = string.Empty;
				comment = comment.TrimEnd('\n');
				VCRevision vcRevision = new VCRevision(revision, revision, author, submitDateTime, comment);
				list.Add(vcRevision);
				revision = string.Empty;
				submitDate = string.Empty;
				author = string.Empty;
				comment = string.Empty;
			}
			return list.ToArray();
		}

		/// <summary>
		/// Returns empty for a null logOnInfo or an empty password. Characters below space or at
		/// 256 and above become '?', so "a\tb" is sent as "a?b" and the text stays within the
		/// single-byte input encoding.
		/// </summary>
		private static string GetPassword(VCLogOnInfo logOnInfo)
		{
			if (logOnInfo == null || string.IsNullOrEmpty(logOnInfo.Password))
				return string.Empty;

			StringBuilder pw = new StringBuilder(logOnInfo.Password.Length);
			foreach (char c in logOnInfo.Password)
			{
				if (' ' <= c && c < 256)
					pw.Append(c);
				else
					pw.Append('?');
			}

			return pw.ToString();
		}

		/// <summary>
		/// Replaces each of %, @, #, * and , with '%' plus two uppercase hex digits, so "a@b#1"
		/// becomes "a%40b%231". All other characters, including '/' and '.', pass through
		/// unchanged.
		/// </summary>
		private static string ConvertToPerforceFileItemUrl(string url)
		{
			if (string.IsNullOrEmpty(url))
				return string.Empty;
			var result = new StringBuilder(url.Length);

			foreach (char c in url)
			{
				if (@"%@#*,".IndexOf(c) >= 0)
				{
					int showChar = (int)c;
					result.Append('%');
					result.Append(String.Format(CultureInfo.InvariantCulture, "{0:X2}", showChar));
				}
				else
				{
					result.Append(c);
				}
			}
			return result.ToString();
		}

		/// <summary>
		/// Reverses any %XX escape with two hex digits, not only the five Convert produces, so
		/// "a%40b" becomes "a@b". A '%' near the end or followed by non-hex characters is copied
		/// literally.
		/// </summary>
		private static string ExtractPerforceFileItemUrl(string url)
		{
			if (string.IsNullOrEmpty(url))
				return string.Empty;
			var result = new StringBuilder(url.Length);
			for (int i = 0; i < url.Length; i++)
			{
				int val;
				if (url[i] == '%' && i < url.Length - 2 && Int32.TryParse(new string(new[] { url[i + 1], url[i + 2] }), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out val))
				{
					i = i + 2;
					result.Append((char)val);
				}
				else
				{
					result.Append(url[i]);
				}
			}
			return result.ToString();
		}

		/// <summary>
		/// When path is longer than repositoryDir plus one and starts with it (case-insensitive),
		/// that prefix and one separator are removed. '/' then becomes '\', so "//depot/proj" and
		/// "//depot/proj/src/a.c" give "src\a.c". Otherwise only the separators are converted.
		/// </summary>
		private static string RemoveRepositoryPath(string repositoryDir, string path)
		{
			string resultPath;
			if (path.Length > repositoryDir.Length + 1 && path.StartsWith(repositoryDir, StringComparison.OrdinalIgnoreCase))
			{
				resultPath = path.Substring(repositoryDir.Length + 1);
			}
			else
				resultPath = path;
			return resultPath.Replace('/', '\\');
		}

		/// <summary>
		/// Turns RemoteDirectory into a recursive depot spec: "//depot/proj", "//depot/proj/" and
		/// "//depot/proj/..." all become "//depot/proj/...". An empty value stays empty.
		/// </summary>
		private string PrepareRemoteDirectory()
		{
			if (string.IsNullOrEmpty(RepositoryInfo.RemoteDirectory))
				return string.Empty;
			return RepositoryInfo.RemoteDirectory.TrimEnd('.').TrimEnd('/') + "/...";
		}

		/// <summary>
		/// Considers workspaces whose root occurs within the canonical working directory. Before
		/// any workspace owned by userName (case-insensitive) is seen, the longest root wins. The
		/// first owned one is then taken whatever its length, and afterwards only longer owned
		/// roots replace it. Returns null when nothing matches.
		/// </summary>
		private string GetClientWorkspace(IList<PythonDictionary> executeResult, string userName)
		{
			string clientWorkspace = null;
			int clientWorkspaceWeight = 0;
			bool isRightUser = false;
			string clientRoot = null;
			string owner = null;

			var normalizedWorkingDir = Devart.Common.PathHelper.GetCanonicalDirectoryPath(WorkingDirectory, true);
			foreach (PythonDictionary dictionary in executeResult)
			{
				dictionary.TryGetValue("Root", out clientRoot);
				dictionary.TryGetValue("Owner", out owner);
				bool isRightUser2 = owner != null && userName != null && String.Compare(owner, userName, StringComparison.OrdinalIgnoreCase) == 0;
				
				clientRoot = Devart.Common.PathHelper.GetCanonicalDirectoryPath(clientRoot, true);
				// Roots reported with '/' are switched to '\' before the containment test.
				clientRoot = clientRoot.Replace('/', '\\');
				if (normalizedWorkingDir.Contains(clientRoot) && ((!isRightUser) | isRightUser2))
				{
					if (!isRightUser && isRightUser2)
					{
						isRightUser = true;
						dictionary.TryGetValue("client", out clientWorkspace);
						clientWorkspaceWeight = clientRoot.Length;
					}
					if (clientWorkspaceWeight < clientRoot.Length)
					{
						dictionary.TryGetValue("client", out clientWorkspace);
						clientWorkspaceWeight = clientRoot.Length;
					}
				}
			}
			return clientWorkspace;
		}

		/// <summary>
		/// Global flags precede the command in this order: -G, -p server, -c workspace, -u user, -C
		/// charset. For example: "-G -p &lt;server&gt; -u &lt;user&gt; -C utf8 changes -m 1
		/// &lt;path&gt;". -u is omitted when logOnInfo is null.
		/// </summary>
		private string GetCommandParameters(VCLogOnInfo logOnInfo, string command, bool getMarshalOutput,
			bool useUtf8, string[] parameters, string clientWorkspace)
		{
			StringBuilder sb = new StringBuilder();

			if (getMarshalOutput)
			{
				// -G (marshalled dictionaries) generates same output on Windows and UNIX systems
				sb.Append("-G ");
			}

			sb.Append("-p ");

			sb.Append(CommandLineHelper.GetQuotedParam(GetServer()));
			sb.Append(' ');

			if (!string.IsNullOrEmpty(clientWorkspace))
			{
				sb.Append("-c ");
				sb.Append(CommandLineHelper.GetQuotedParam(clientWorkspace));
				sb.Append(' ');
			}

			if (logOnInfo != null)
			{
				sb.Append("-u ");
				sb.Append(CommandLineHelper.GetQuotedParam(logOnInfo.User));
				sb.Append(' ');
			}

			if (useUtf8)
			{
				sb.Append("-C utf8 ");
			}
			else
			{
				sb.Append("-C cp1251 ");
			}

			sb.Append(command);

			if (parameters != null)
			{
				foreach (string parameter in parameters)
				{
					sb.Append(' ');
					if (useUtf8)
					{
						// Each parameter is turned into UTF-8 bytes and read back through
						// Encoding.Default, to match the -C utf8 flag. The command word and global
						// flags are appended without this step.
						sb.Append(Encoding.Default.GetString(Encoding.UTF8.GetBytes(parameter)));
						continue;
					}
					sb.Append(parameter);
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// On a cache miss it runs "info" with useUtf8 false and marks the host Unicode if any row
		/// has a "unicode" key. True or false is then cached per host. Execute never calls
		/// IsUnicode, so the probe does not recurse.
		/// </summary>
		private bool IsUnicode(VCLogOnInfo logOnInfo)
		{
			bool result;
			if (!_cachedIsUnicodeByHost.TryGetValue(RepositoryInfo.Host, out result))
			{
				IEnumerable<PythonDictionary> results = Execute(logOnInfo, "info", true, false, string.Empty, true);
				foreach (var dictionary in results)
				{
					if (dictionary.ContainsKey("unicode"))
					{
						result = true;
						break;
					}
				}
				CacheUnicodeParameter(RepositoryInfo.Host, result);
			}

			return result;
		}

		/// <summary>
		/// "p4 describe -G" returns numbered keys (depotFile0, action0, depotFile1, ...), and the
		/// loop stops at the first missing index. "edit" maps to Modified and any action ending in
		/// "delete" to Removed, so "move/delete" is Removed. Actions containing "move", plus
		/// integrate, branch and add, map to Added; others are dropped. Paths are unescaped and
		/// made relative to RemoteDirectory.
		/// </summary>
		private List<VCRevisionChange> TransformToRevisionInfoList(PythonDictionary descriptionResult)
		{
			List<VCRevisionChange> resultList = new List<VCRevisionChange>();
			string trimmedRemoteDirectory = ExtractPerforceFileItemUrl(RepositoryInfo.RemoteDirectory.TrimEnd('.', '/'));

			string depotFilePath;
			for (int i = 0; descriptionResult.TryGetValue("depotFile" + i.ToString(), out depotFilePath); i++)
			{
				string fileItemOperation;
				descriptionResult.TryGetValue("action" + i.ToString(), out fileItemOperation);
				depotFilePath = ExtractPerforceFileItemUrl(depotFilePath);
				string oldDepotFilePath = null;
				if (!string.IsNullOrEmpty(depotFilePath))
				{
					string processedOldFilePath;
					string processedNewFilePath = RemoveRepositoryPath(trimmedRemoteDirectory, depotFilePath);
					processedOldFilePath = null;
					if (!string.IsNullOrEmpty(oldDepotFilePath))
					{
						processedOldFilePath = RemoveRepositoryPath(trimmedRemoteDirectory, oldDepotFilePath);

					}

					FileItemOperation? operation;
					if (fileItemOperation == "edit")
						operation = FileItemOperation.Modified;
					else if (fileItemOperation.EndsWith("delete"))
						operation = FileItemOperation.Removed;
					else if (fileItemOperation.Contains("move") || fileItemOperation == "integrate" || fileItemOperation == "branch" || fileItemOperation == "add")
						operation = FileItemOperation.Added;
					else
						operation = null;
					if (operation != null)
						resultList.Add(new VCRevisionChange(processedNewFilePath, processedOldFilePath, operation.Value));
				}
			}
			return resultList;
		}

		/// <summary>
		/// IsUnicode is evaluated as an argument first, so on a new host the info probe runs before
		/// login. A failed login surfaces through Execute's error handling.
		/// </summary>
		private void VerifyLogOn(VCLogOnInfo logOnInfo)
		{
			Execute(logOnInfo, "login", false, IsUnicode(logOnInfo), string.Empty, true);
		}

		/// <summary>
		/// Normalises Host into a server address. "host" becomes "tcp:host:1666" and "host:1777"
		/// becomes "tcp:host:1777". "ssl:host" becomes "ssl:host:1666" because its last part is not
		/// all digits. Three or more parts pass unchanged, and a null or blank host gives empty.
		/// </summary>
		private string GetServer()
		{
			if (RepositoryInfo.Host == null)
			{
				return string.Empty;
			}
			string server = RepositoryInfo.Host.Trim();
			if (server.Length == 0)
			{
				return server;
			}

			string[] parts = server.Split(new Char[] { ':' });
			if (parts.Length > 2) //[protocol: [port]
			{
				return server;
			}
			if (parts.Length == 1)
			{
				return @"tcp:" + server + @":1666";
			}

			//check is port or protocol
			bool isPort = false;
			string lastElement = parts[parts.Length - 1];
			if (lastElement.Length > 0)
			{
				isPort = true;
				foreach (char c in lastElement)
				{
					if (!Char.IsDigit(c))
					{
						isPort = false;
						break;
					}
				}
			}
			if (isPort) //[host]:[port]
			{
				return @"tcp:" + server;
			}
			//[protocol]:[port]
			return server + @":1666";
		}

		/// <summary>
		/// Rows whose action contains "delete" are skipped. Each decoded depot path has every
		/// occurrence of the trimmed RemoteDirectory removed and leading '/' trimmed, so
		/// "//depot/proj/src/a.c" gives "src/a.c". Unlike RemoveRepositoryPath, the separators stay
		/// '/'.
		/// </summary>
		private String[] GetRelativeFileList(IList<PythonDictionary> resultFiles)
		{
			string trimmedRemoteDirectory = ExtractPerforceFileItemUrl(RepositoryInfo.RemoteDirectory.TrimEnd('.', '/'));
			var resultList = new List<String>();
			foreach (var file in resultFiles)
			{
				string s = null;
				if (file.TryGetValue("depotFile", out s))
				{
					string action = null;
					if (file.TryGetValue("action", out action) && action.Contains("delete"))
						continue;
					s = ExtractPerforceFileItemUrl(s);
					var replaceRemoteDir = s.Replace(trimmedRemoteDirectory, string.Empty).TrimStart('/');
					resultList.Add(replaceRemoteDir);
				}
			}
			return resultList.ToArray();
		}
	}

	/// <summary>
	/// One marshalled p4 record as a string-to-string map. The protected constructor lets it take
	/// part in binary deserialization alongside the Serializable attribute.
	/// </summary>
	[SerializableAttribute]
	public class PythonDictionary : Dictionary<string, string>
	{
		public PythonDictionary()
		{ }

		protected PythonDictionary(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{ }
	}
}
#pragma warning restore 1591
