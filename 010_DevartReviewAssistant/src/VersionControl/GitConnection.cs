/*
 * Runs the git command-line client as a child process to carry out the base connection's
 * operations: downloading a file at a revision, listing revisions with parent and child links,
 * listing the changed paths of each revision, resolving revision ids, and listing files and
 * branches. Each command is built as a formatted string and run through ProcessExecutor with the
 * working directory, a library search path and UTF-8 output; the base error check runs after it.
 * Log commands put a record separator in front of every commit, so ReadRevisions and
 * ReadRevisionChanges can cut the output into blocks and read each block in a fixed line order.
 * Quoted paths, which git prints with byte escapes, are turned back into text with backslash
 * separators by UnescapeGitPath. Failures that involve revision ids go through CorrectException,
 * which may probe those ids with rev-parse before the exception is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant.VersionControl
{
    public class GitConnection : VCConnection
    {
        // Global options put before every git subcommand that goes through ExecuteAndReadOutput*.
        private const string VcConsoleSubstitute = "--no-pager";
        // Separates the records of one log output; git copies it from the format to the output.
        private const string DefaultRecordSeporator = "\u001e";
        /// <summary>
        /// Passed as PathVariable to every git process started here. It starts as the Git\lib
        /// folder under Program Files, including a trailing semicolon, and is replaced by the
        /// client's own directory when a full client path is set.
        /// </summary>
        private string programDataLibGitPath;
        /// <summary>
        /// GetBranchesInternal drops any branch line that starts with one of these texts or that
        /// contains "-&gt;".
        /// </summary>
        private readonly string[] branchPrefixSkipped = new string[] { "detached", "(no branch)", "no branch" };

        /// <summary>
        /// Built with DateTimeKind.Unspecified, so ToLocalTime in FromUnixTime treats it as UTC.
        /// </summary>
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);

        public GitConnection(RepositoryInfo repositoryInfo, string workingDirectory)
            : base(repositoryInfo, workingDirectory)
        {
            // For example, a Program Files folder of C:\Program Files gives "C:\Program
            // Files\Git\lib;".
            this.programDataLibGitPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Git\\lib;");
        }

        public override string CommandLineClientFullPath
        {
            // After storing the value, the setter reads it back through the base getter and
            // derives the library path from that text.
            set
            {
                base.CommandLineClientFullPath = value;

                // use the directory of the command line client executable as the library search path.
                string path = base.CommandLineClientFullPath;
                // The comparison is ordinal and case-sensitive, so only the exact bare name
                // "git.exe" keeps the default library path. Any other value, such as
                // "C:\Git\bin\git.exe", switches the path to "C:\Git\bin".
                if (!path.Equals("git.exe", StringComparison.Ordinal))
                {
                    this.programDataLibGitPath = Path.GetDirectoryName(path);
                }
            }
        }

        protected override string CommandLineClientExe
        {
            get { return "git.exe"; }
        }

        /// <summary>
        /// No credentials are sent to git; none of the methods here read their logOnInfo argument.
        /// </summary>
        protected override bool SupportsAuthentication
        {
            get { return false; }
        }

        protected override bool CheckClientForEachRepository
        {
            get { return true; }
        }

        /// <summary>
        /// git rev-parse --show-cdup prints the relative path from the working directory up to the
        /// top of the work tree. Its first line is checked here.
        /// </summary>
        protected override void CheckVersionControlClient()
        {
            StringReader output = this.ExecuteAndReadOutput("rev-parse", "--show-cdup");
            string firstLine = output.ReadLine();
            if (string.IsNullOrEmpty(firstLine))
            {
                // A missing or empty first line goes to the base error check with a Complete
                // result, and the method then returns without comparing paths.
                this.CheckCommandError("Error :: Cannot find the reported error message, check for internet connection problems.", "", ProcessExecutorResult.Complete);
                return;
            }

            // Decodes any quoted escapes and turns '/' into '\' so the value can be compared with
            // the Windows-style WorkingDirectory.
            firstLine = UnescapeGitPath(firstLine);

            // if first line is equal to WorkingDirectory, then continue as before.
            if (!PathHelper.PathsAreEqual(this.WorkingDirectory, firstLine))
                if (ExecuteAndReadOutput("rev-parse", "--show-cdup").ReadLine() != string.Empty)
                    throw new VCException(string.Format(CultureInfo.CurrentCulture, RAResources.VCWrongWorkingDirectoryMessage, firstLine));
        }

        /// <summary>
        /// Writes the bytes that git show prints for "revision:path" into targetFilePath. A null
        /// relative path throws ArgumentNullException before git runs.
        /// </summary>
        protected override void DownloadFileToInternal(VCLogOnInfo logOnInfo, string relativeFilePath, string revisionId, string targetFilePath)
        {
            if (relativeFilePath == null) throw new ArgumentNullException("relativeFilePath");

            try
            {
                // git expects '/' in tree paths, so backslashes are converted. Curly braces are
                // escaped because cmdLine is later used as a format string with no arguments, and
                // a bare brace there would make string.Format throw.
                string cmdLine = string.Format(CultureInfo.InvariantCulture, "show {0}:{1}",
                    CommandLineHelper.GetQuotedParam(revisionId),
                    CommandLineHelper.GetQuotedPath(PathHelper.EscapeCurlyBraces(relativeFilePath.Replace('\\', '/'))));

                // With VcConsoleSubstitute as the subcommand, --no-pager comes before "show"; the
                // output is returned as raw bytes.
                byte[] downloadedContent = this.ExecuteAndGetBinaryOutput(VcConsoleSubstitute, true, cmdLine);

                // the content of the file needs to be written in binary mode
                // because if there are non Unicode characters into the file
                // they will be ignored and the file will have less characters
                // than the original one
                System.IO.File.WriteAllBytes(targetFilePath, downloadedContent);
            }
            catch (VCException exc)
            {
                // The failing id is passed on, so CorrectException can probe it with rev-parse.
                throw this.CorrectException(exc, new[] { revisionId });
            }
        }

        /// <summary>
        /// A null or empty id array throws ArgumentException. Ids that GetCachedChanges returns in
        /// revisionsToRequest are fetched from git, and their changes are added to
        /// revisionToChangedPaths.
        /// </summary>
        protected override VCRevisionChange[] GetChangesInternal(VCLogOnInfo logOnInfo, string[] revisionIds)
        {
            if (revisionIds == null || revisionIds.Length == 0)
                throw new System.ArgumentException("The revision list is empty.", "revisionIds");

            try
            {
                int index = 0;
                StringBuilder revisionIdsSb = new StringBuilder();
                RevisionToChangesDictionary revisionToChangedPaths;
                string[] revisionsToRequest;
                GetCachedChanges(revisionIds, out revisionToChangedPaths, out revisionsToRequest);

                // Ids go to git in batches of at most five per log command. For example, 12 ids
                // give batches of 5, 5 and 2, which means three git runs.
                while (index < revisionsToRequest.Length)
                {
                    revisionIdsSb.Clear();
                    for (int i = 0; index < revisionsToRequest.Length && i < 5; index++, i++)
                    {
                        revisionIdsSb.Append(CommandLineHelper.GetQuotedParam(revisionsToRequest[index]));
                        revisionIdsSb.Append(' ');
                    }

                    bool requestCanceled;
                    // --no-walk limits the output to the listed commits. -m and -c add merge
                    // diffs, -M reports renames as R lines, --root lists the files of a root
                    // commit, and the format puts the separator and the full hash at the head of
                    // each record.
                    using (StringReader output = this.ExecuteAndReadOutputAndAcceptEscape(VcConsoleSubstitute, true, true,
                                                                    out requestCanceled, "log {0} --no-walk -m -c -M --no-ext-diff --no-color --name-status --no-abbrev --root --format={1}%H", revisionIdsSb, DefaultRecordSeporator))
                    {
                        // Set when the process result was Escaped. The cancellation is raised as
                        // an exception instead of parsing partial output.
                        if (requestCanceled)
                            throw VCException.CreateOperationCanceledException();
                        ReadRevisionChanges(output, revisionToChangedPaths);
                    }
                }
                // The requested revisionIds are passed together with every change collected,
                // whether it came from the cache or from the batches.
                return this.MergeRevisionChanges(revisionToChangedPaths, revisionIds);
            }
            catch (VCException exc)
            {
                throw this.CorrectException(exc, revisionIds);
            }
        }

        /// <summary>
        /// Null or empty gives an empty string. A longer id is cut to its first 7 characters, so a
        /// 40-character hash becomes its 7-character prefix; ids of 7 characters or fewer come back
        /// unchanged.
        /// </summary>
        protected override string GetDisplayRevisionIdInternal(VCLogOnInfo logOnInfo, string revisionId)
        {
            if (string.IsNullOrEmpty(revisionId))
                return string.Empty;

            // Take the first 7 symbols only
            if (revisionId.Length > 7)
                revisionId = revisionId.Substring(0, 7);

            return revisionId;
        }

        /// <summary>
        /// Returns the full hash of the first parent, or an empty string when the revision exists
        /// but has no parent. If rev-parse succeeds but its first line is not 40 characters long,
        /// the method returns null.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We rethrow all exceptions to our exception helper class.")]
        protected override string GetParentRevisionIdInternal(VCLogOnInfo logOnInfo, string revisionId)
        {
            try
            {
                // "<id>^ --" asks for the first parent, and "--" keeps git from reading the
                // argument as a path. Only a 40-character line is accepted as a hash.
                string revParse = this.ExecuteAndReadOutput("rev-parse", "{0}^ --", CommandLineHelper.GetQuotedParam(revisionId)).ReadLine();
                if (revParse != null && revParse.Length == 40)
                    return revParse;
            }
            catch (VCException exc)
            {
                // When the parent lookup fails, the revision itself is resolved. If that succeeds,
                // the revision is taken to have no parent and an empty string is returned.
                try
                {
                    // check that branch that the revision id belongs to still exists
                    this.ExecuteAndReadOutput("rev-parse", "{0} --", CommandLineHelper.GetQuotedParam(revisionId));
                    return string.Empty;
                }
                catch
                {
                }

                // The empty id list means CorrectException only looks for "bad revision" in the
                // original message and runs no probe.
                throw this.CorrectException(exc, new string[0]);
            }

            return null;
        }

        /// <summary>
        /// Resolves a short or display id to the full hash. There are three outcomes: the
        /// 40-character hash, null when the first non-empty output line has another length or there
        /// is no output, or an empty string when git reports an error.
        /// </summary>
        protected override string GetRevisionIdInternal(VCLogOnInfo logOnInfo, string displayRevisionId)
        {
            try
            {
                string notEmptyLine = this.ExecuteAndReadOutput("rev-parse", "{0} --", CommandLineHelper.GetQuotedParam(displayRevisionId)).ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
                return notEmptyLine != null && notEmptyLine.Length == 40 ? notEmptyLine : null;
            }
            catch (VCException)
            {
                return string.Empty;
            }
        }

        protected override string GetCurrentRevisionInternal(VCLogOnInfo logOnInfo, string filePath)
        {
            bool requestCanceled;
            // log -n 1 with %h gives the abbreviated hash of the latest commit that touched
            // filePath.
            string outputContent = this.ExecuteAndReadOutputAndAcceptEscape(VcConsoleSubstitute, true, out requestCanceled, "log -n 1 --no-ext-diff --no-color --format=\"%h\" -- {0}", CommandLineHelper.GetQuotedPath(filePath))
                .ReadLine();
            // No output gives an empty string. Otherwise every occurrence of
            // VCRevision.UnCommittedRevisionId is removed from the hash text.
            return string.IsNullOrEmpty(outputContent) ? string.Empty : outputContent.Replace(VCRevision.UnCommittedRevisionId, string.Empty);
        }

        /// <summary>
        /// Builds one git log command from the filter. ParentRevisionId and DescendantRevisionId
        /// together give "P..D", meaning commits reachable from D but not from P. ParentRevisionId
        /// alone gives "P..HEAD", and DescendantRevisionId alone gives the history of that
        /// revision.
        /// </summary>
        protected override VCRevision[] GetRevisionsInternal(VCLogOnInfo logOnInfo, VCRevisionsFilter filter)
        {
            try
            {
                StringBuilder gitLogParameters = new StringBuilder("log ");
                if (!string.IsNullOrEmpty(filter.ParentRevisionId))
                {
                    // request for child revisions

                    if (!string.IsNullOrEmpty(filter.DescendantRevisionId))
                        gitLogParameters.Append(string.Format(CultureInfo.InvariantCulture, "{0}..{1} ", CommandLineHelper.GetQuotedParam(filter.ParentRevisionId), CommandLineHelper.GetQuotedParam(filter.DescendantRevisionId)));
                    else
                        gitLogParameters.Append(CommandLineHelper.GetQuotedParam(filter.ParentRevisionId) + "..HEAD ");
                }
                else if (!string.IsNullOrEmpty(filter.DescendantRevisionId))
                {
                    // request for parent revisions

                    gitLogParameters.Append(CommandLineHelper.GetQuotedParam(filter.DescendantRevisionId) + " ");
                }

                if (!string.IsNullOrEmpty(filter.Author))
                    gitLogParameters.Append(string.Format(CultureInfo.InvariantCulture, "--author={0} ", CommandLineHelper.GetQuotedParam(filter.Author)));

                // --no-merges leaves merge commits out. --parents makes the parent hashes
                // available to the %P field.
                gitLogParameters.Append(" --abbrev-commit --encoding=UTF-8 --parents --no-merges");

                // Without a descendant id, the log spans all refs, or the quoted branch followed
                // by "--" when Branch is set. With a descendant id, the log starts from that
                // revision only.
                if (string.IsNullOrEmpty(filter.DescendantRevisionId))
                {
                    if (string.IsNullOrEmpty(filter.Branch))
                        gitLogParameters.Append(" --all");
                    else
                        gitLogParameters.Append(string.Format(CultureInfo.InvariantCulture, " {0} --", CommandLineHelper.GetQuotedParam(filter.Branch, true)));
                }

                // Each record is the separator, the full hash, the author name, the author email,
                // the author time in Unix seconds, the parent hashes and the raw message, one per
                // line. ReadRevisions reads the lines in exactly this order.
                gitLogParameters.Append(string.Format(CultureInfo.InvariantCulture, " --pretty=format:\"{0}%H%n%aN%n%aE%n%at%n%P%n%B\"", DefaultRecordSeporator));

                // A relative path limits the log to that path, and MaxCount is then not applied.
                // MaxCount is used only when it is positive and not int.MaxValue.
                if (!string.IsNullOrEmpty(filter.RelativePath))
                    gitLogParameters.Append(string.Format(CultureInfo.InvariantCulture, " -- {0}", CommandLineHelper.GetQuotedPath(filter.RelativePath)));
                else if (filter.MaxCount > 0 && filter.MaxCount != int.MaxValue)
                    gitLogParameters.Append(string.Format(CultureInfo.InvariantCulture, " -n {0}", filter.MaxCount));

                // The "r" pattern writes the value with a GMT suffix and does not convert it from
                // its own kind.
                if (filter.StartDate != null)
                    gitLogParameters.Append(string.Format(CultureInfo.InvariantCulture, " --since={0}", CommandLineHelper.GetQuotedParam(filter.StartDate.Value.ToString("r", CultureInfo.InvariantCulture))));
                if (filter.EndDate != null)
                    gitLogParameters.Append(string.Format(CultureInfo.InvariantCulture, " --until={0}", CommandLineHelper.GetQuotedParam(filter.EndDate.Value.ToString("r", CultureInfo.InvariantCulture))));

                bool requestCanceled;
                // The whole argument list goes in as the single "{0}" parameter, so braces inside
                // filter values are never read as format items.
                StringReader output = this.ExecuteAndReadOutputAndAcceptEscape(VcConsoleSubstitute, true, out requestCanceled, "{0}", gitLogParameters.ToString());
                if (requestCanceled)
                    throw VCException.CreateOperationCanceledException();
                return ReadRevisions(output);
            }
            catch (VCException exc)
            {
                // Both ids are passed for probing. CorrectException skips the ones that are null
                // or empty.
                throw this.CorrectException(exc, new[] { filter.DescendantRevisionId, filter.ParentRevisionId });
            }
        }

        protected override string[] GetAllFilesInternal(VCLogOnInfo logOnInfo)
        {
            // request the list of files from last revision on the HEAD branch.
            string[] filePaths = VCConnectionHelper.GetFilePaths(this.ExecuteAndReadOutput("ls-tree", "-r --full-name --name-only HEAD --"));
            // convert all the paths from git style (/) to windows style (\)  to be consistent with the console client outputs
            return filePaths == null ? null : System.Array.ConvertAll(filePaths, e => UnescapeGitPath(e));
        }

        /// <summary>
        /// Lists local branches. When a revision is given, --contains keeps only the branches that
        /// contain it, and remote-tracking markers are loaded so they can be removed from the
        /// branch names.
        /// </summary>
        protected override string[] GetBranchesInternal(VCLogOnInfo logOnInfo, string revision)
        {
            StringBuilder gitBranchParameters = new StringBuilder("branch --no-color --no-abbrev");
            string[] branchMarkers = null;

            if (!string.IsNullOrEmpty(revision))
            {
                gitBranchParameters.Append(" --contains ");
                gitBranchParameters.Append(CommandLineHelper.GetQuotedParam(revision));
                branchMarkers = GetTrackBranchMarkers();
            }

            List<string> branches;
            // The full command is passed as the subcommand with an empty format, so the command
            // text ends with a single space.
            using (StringReader output = this.ExecuteAndReadOutput(gitBranchParameters.ToString(), string.Empty))
            {
                branches = new List<string>();
                while (true)
                {
                    string str = output.ReadLine();
                    if (str == null)
                        break;

                    // Strips the "* " that marks the current branch and any leading spaces. Lines
                    // that are blank after trimming are ignored.
                    str = str.TrimStart(new char[]
						{
							'*',
							' '
						});
                    if (str.Length != 0)
                    {
                        // Skips detached-head entries and symbolic "a -> b" lines. Every other
                        // non-empty line becomes a branch name.
                        if (!this.branchPrefixSkipped.Any(e => str.StartsWith(e, StringComparison.Ordinal) || str.Contains("->")))
                        {
                            // Markers are tried longest first. The first one the line starts with
                            // is removed, and the loop stops there.
                            if (branchMarkers != null)
                                foreach (string trackBranch in branchMarkers)
                                {
                                    if (str.StartsWith(trackBranch))
                                    {
                                        str = str.Replace(trackBranch, string.Empty);
                                        break;
                                    }
                                }

                            branches.Add(str);
                        }
                    }
                }
            }
            return branches.ToArray();
        }

        /// <summary>
        /// Decodes the pending escaped bytes as a single UTF-8 sequence and appends the text. A
        /// multibyte character spans several escapes, so its bytes have to be decoded together; an
        /// empty list appends nothing.
        /// </summary>
        private static void GetUTF8Path(StringBuilder output, List<byte> utf8Path)
        {
            if (utf8Path.Count > 0)
            {
                output.Append(Encoding.UTF8.GetString(utf8Path.ToArray()));
                utf8Path.Clear();
            }
        }

        /// <summary>
        /// Decoding happens only when the string is longer than 2 characters and both begins and
        /// ends with a double quote; the quotes themselves are dropped. Any string has '/' replaced
        /// with '\'.
        /// </summary>
        private static string UnescapeGitPath(string path)
        {
            // git can return paths like this: "Foo/\320\277\321\203\320\272-1.txt"
            // this method converts these strings into usual paths: "Foo/пук-1.txt"
            if (path != null && path.Length > 2 && path[0] == '"' && path[path.Length - 1] == '"')
            {
                StringBuilder newPath = new StringBuilder();
                List<byte> utf8Bytes = new List<byte>();
                for (int i = 1; i < path.Length - 1; )
                {
                    char c = path[i];
                    // An escape is read only when three characters follow the backslash before the
                    // closing quote. A backslash closer to the end than that is copied as an
                    // ordinary character.
                    if (c == '\\' && i < path.Length - 4)
                    {
                        // two situations are possible:
                        // first: \###, where # - octal number in the range 0-7;
                        // second: \x## - hexadecimal number in the range 0-F
                        byte symbol = (byte)'?'; // "unknown symbol"
                        try
                        {
                            // Each escape uses four characters. "\101" is parsed as octal 101,
                            // which is 65, and "\x41" as hex 41, also 65. "\777" is 511, which is
                            // too large for a byte, so the OverflowException leaves '?' in its
                            // place.
                            if (char.ToLowerInvariant(path[i + 1]) == 'x') // second situation
                                symbol = Convert.ToByte(path.Substring(i + 2, 2), 16);
                            else // first situation
                                symbol = Convert.ToByte(path.Substring(i + 1, 3), 8);
                        }
                        catch (OverflowException)
                        {
                        }
                        catch (FormatException)
                        {
                        }
                        utf8Bytes.Add(symbol);
                        i += 4;
                    }
                    else
                    {
                        // Pending bytes are flushed before any plain character so the text keeps
                        // its original order.
                        GetUTF8Path(newPath, utf8Bytes);
                        newPath.Append(c);
                        i++;
                    }
                }
                // Flushes bytes from escapes that end the string, where no plain character follows
                // to trigger the flush.
                GetUTF8Path(newPath, utf8Bytes);
                path = newPath.ToString();
            }
            return path.Replace('/', '\\');
        }

        /// <summary>
        /// Cuts the log output at the separator. In each block, the first non-empty line is the
        /// full hash and becomes the key of a new change list, and every later line is read as a
        /// status followed by a path.
        /// </summary>
        private static void ReadRevisionChanges(StringReader e, RevisionToChangesDictionary result)
        {
            string[] changesLine;
            string changeAndType;
            foreach (string revisionMessage in e.ReadToEnd().Split(new[] { DefaultRecordSeporator }, StringSplitOptions.RemoveEmptyEntries))
            {
                using (StringReader stringReader = new StringReader(revisionMessage))
                {
                    // read revision id
                    string line;
                    do
                    {
                        line = stringReader.ReadLine();
                    }
                    while (line != null && line.Length == 0);
                    if (line == null)
                        continue;

                    var revisionChanges = new List<VCRevisionChange>();
                    result.Add(line, revisionChanges);
                    while (true)
                    {
                        line = stringReader.ReadLine();
                        if (line == null)
                        {
                            break;
                        }

                        if (line.Length > 0)
                        {
                            // split settings line
                            changesLine = line.Split(new char[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
                            // if do not contain change type, skip
                            if (changesLine.Length <= 1)
                            {
                                continue;
                            }
                            // get ChangeType and path
                            string path = UnescapeGitPath(changesLine[1]);
                            changeAndType = changesLine[0].Trim();
                            var operation = default(FileItemOperation);
                            if (!string.IsNullOrEmpty(changeAndType))
                            {
                                // Only statuses whose first letter is one of M, D, A, C, U, T, X
                                // or R are recorded; any other status is skipped. Exactly "D" maps
                                // to Removed and exactly "A" to Added. Every other accepted
                                // status, such as "M" or a combined "MM", keeps the default
                                // FileItemOperation.
                                if ("MDACUTXR".Contains(changeAndType[0]))
                                {
                                    if (changeAndType == "D")
                                        operation = FileItemOperation.Removed;
                                    else if (changeAndType == "A")
                                        operation = FileItemOperation.Added;
                                    else if (changeAndType.StartsWith("R"))
                                    {
                                        // Rename lines look like "R100<TAB>old<TAB>new". They are
                                        // split again on tabs into three parts and recorded as
                                        // Added with the new path first and the old path second. A
                                        // line without three parts is skipped.
                                        changesLine = line.Split(new char[] { '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
                                        if (changesLine.Length != 3)
                                        {
                                            continue;
                                        }
                                        VCRevisionChange pair = new VCRevisionChange(UnescapeGitPath(changesLine[2]), UnescapeGitPath(changesLine[1]), FileItemOperation.Added);
                                        revisionChanges.Add(pair);
                                        continue;
                                    }
                                    revisionChanges.Add(new VCRevisionChange(path, operation));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parses the records written by the format in GetRevisionsInternal into revisions and then
        /// links parents with children. A timestamp that cannot be parsed raises FormatException,
        /// which is rethrown together with the reader's output.
        /// </summary>
        private static VCRevision[] ReadRevisions(StringReader reader)
        {
            try
            {
                var revisions = new List<VCRevision>();
                var relativeRevisions = new Dictionary<string, List<string>>();

                var revisionsById = new Dictionary<string, VCRevision>();
                string[] gitLogBlocks = reader.ReadToEnd().Split(
                    new string[] { DefaultRecordSeporator }, StringSplitOptions.RemoveEmptyEntries);

                List<string> messageLines = new List<string>();
                var messageBuilder = new StringBuilder();
                foreach (string gitLogBlock in gitLogBlocks)
                {
                    string revisionId;
                    string authorName;
                    string authorEmail;
                    DateTime time;
                    using (StringReader stringReader = new StringReader(gitLogBlock))
                    {
                        // read revision id
                        do
                        {
                            revisionId = stringReader.ReadLine();
                        }
                        while (revisionId != null && revisionId.Length == 0);
                        // Blocks that end before the parent line are skipped, and none of their
                        // data is kept.
                        if (revisionId == null)
                            continue;

                        authorName = stringReader.ReadLine();
                        if (authorName == null)
                            continue;
                        authorEmail = stringReader.ReadLine();
                        if (authorEmail == null)
                            continue;
                        string timeString = stringReader.ReadLine();
                        if (timeString == null)
                            continue;
                        // The author time is parsed as Unix seconds with the invariant culture.
                        time = FromUnixTime(long.Parse(timeString, CultureInfo.InvariantCulture));
                        string revisionParentIds = stringReader.ReadLine();
                        if (revisionParentIds == null)
                            continue;
                        // A root commit has an empty parent line. The split then records one empty
                        // id, which never matches a revision in the linking pass.
                        foreach (string parent in revisionParentIds.Split(new char[] { ' ', '\t' }))
                        {
                            AddRevisionRelation(relativeRevisions, revisionId, parent);
                        }

                        messageLines.Clear();
                        messageBuilder.Clear();
                        while (true)
                        {
                            string messageLine = stringReader.ReadLine();
                            if (messageLine == null)
                                break;

                            messageLines.Add(messageLine);
                        }
                    }

                    // Blank lines at both ends of the message are dropped. For example, the lines
                    // "", "Fix", "", "body", "" leave indexes 1 to 3, which gives "Fix", a blank
                    // line, then "body".
                    int forwardBorder = 0;
                    int backwardBorder = messageLines.Count - 1;
                    for (; forwardBorder <= backwardBorder && String.IsNullOrEmpty(messageLines[forwardBorder]); ++forwardBorder)
                        ;
                    for (; backwardBorder >= forwardBorder && String.IsNullOrEmpty(messageLines[backwardBorder]); --backwardBorder)
                        ;
                    for (int i = forwardBorder; i <= backwardBorder; i++)
                        messageBuilder.AppendLine(messageLines[i]);

                    // The full hash is used as both the id and the display id. The author email is
                    // read but not stored.
                    VCRevision revision = new VCRevision(revisionId, revisionId, authorName, time, messageBuilder.ToString().Trim());
                    revisions.Add(revision);
                    // Linking waits until every block has been read, because a child can come
                    // before its parent in the log output.
                    revisionsById.Add(revisionId, revision);
                }

                // fill parent and child revisions
                foreach (var pair in relativeRevisions)
                {
                    string childId = pair.Key;
                    foreach (string parentId in pair.Value)
                    {
                        VCRevision child;
                        VCRevision parent;
                        // Links are made only when both ends are in this result; parents outside
                        // the requested range are left out.
                        if (revisionsById.TryGetValue(childId, out child) && revisionsById.TryGetValue(parentId, out parent)) // this condition can be false when request revisions range
                        {
                            child.Parents.Add(parent);
                            parent.Children.Add(child);
                        }
                    }
                }

                return revisions.ToArray();
            }
            catch (FormatException exc)
            {
                throw CreateExceptionWithOutput(RAResources.VCInvalidRevisionDataMessage, reader, exc);
            }
        }

        /// <summary>
        /// Appends parentId to the list kept under childId, creating a one-slot list the first time
        /// childId is seen. The dictionary therefore maps each child to its parent ids.
        /// </summary>
        private static void AddRevisionRelation(Dictionary<string, List<string>> relativeRevisions, string childId, string parentId)
        {
            List<string> children;
            if (!relativeRevisions.TryGetValue(childId, out children))
            {
                children = new List<string>(1);
                relativeRevisions.Add(childId, children);
            }
            children.Add(parentId);
        }

        /// <summary>
        /// Wraps XmlReader.ReadToFollowing and turns an XmlException into false.
        /// </summary>
        private static bool ReadToFollowing(XmlReader reader, string localName)
        {
            try
            {
                return reader.ReadToFollowing(localName);
            }
            catch (XmlException)
            {
                return false;
            }
        }

        /// <summary>
        /// Adds the seconds to UnixEpoch. Because the epoch's kind is Unspecified, ToLocalTime
        /// treats the result as UTC and shifts it into the local time zone.
        /// </summary>
        private static DateTime FromUnixTime(long unixTime)
        {
            var baseTime = UnixEpoch;
            baseTime = baseTime.AddSeconds(unixTime);
            return baseTime.ToLocalTime();
        }

        /// <summary>
        /// Lists the short names of remote-tracking refs and wraps each one as "* (name) ", the
        /// form to be cut from branch lines.
        /// </summary>
        private string[] GetTrackBranchMarkers()
        {
            List<string> list = new List<string>();
            using (StringReader output = this.ExecuteAndReadOutput("for-each-ref refs/remotes --sort=-refname --format=\"%(refname:short)\"", string.Empty))
            {
                while (true)
                {
                    string str = output.ReadLine();
                    if (str == null)
                        break;

                    list.Add(string.Format("* ({0}) ", str));
                }
                // OrderByDescending is a stable sort, so markers of equal length keep git's
                // descending refname order.
                return list.OrderByDescending(e => e.Length).ToArray<string>();
            }
        }

        /// <summary>
        /// A "bad revision" text in the message, matched case-insensitively, marks the error as a
        /// possible bad revision. Otherwise each non-empty id is checked with rev-parse --verify.
        /// The first failing check stops the loop, and its message alone decides the result.
        /// </summary>
        private VCException CorrectException(VCException exc, string[] revisionToIgnore)
        {
            bool possibilyBadRevision = exc.Message.IndexOf("bad revision", StringComparison.OrdinalIgnoreCase) >= 0;

            if (!possibilyBadRevision && revisionToIgnore != null)
            {
                foreach (string revId in revisionToIgnore)
                {
                    if (!string.IsNullOrEmpty(revId))
                    {
                        try
                        {
                            string cmdShow = string.Format(CultureInfo.InvariantCulture, "rev-parse --quiet --verify {0} --", CommandLineHelper.GetQuotedParam(revId));
                            // if revision is invalid, call will fail
                            this.ExecuteAndGetBinaryOutput(VcConsoleSubstitute, true, cmdShow);
                        }
                        catch (VCException ex)
                        {
                            possibilyBadRevision = ex.Message.IndexOf("bad revision", StringComparison.OrdinalIgnoreCase) >= 0;
                            break;
                        }
                    }
                }
            }

            // In that case a new exception is returned with the shallow-clone note added, the
            // original as its inner exception, and CommonError as the result type. Otherwise the
            // original exception is returned unchanged for the caller to throw.
            if (possibilyBadRevision)
                return new VCException(exc.Message + " This can be caused by too shallow repository clone.", 
                    exc, VCOperationResultType.CommonError, true);
            return exc;
        }

        /// <summary>
        /// The command text is the subcommand, a space, and the formatted parameters. The working
        /// directory is checked before git starts, and the raw bytes are returned after the base
        /// error check has looked at ErrorData and Result.
        /// </summary>
        private byte[] ExecuteAndGetBinaryOutput(string subcommand, bool setOutputEncoding, string parameterFormat, params object[] parameters)
        {
            string command = subcommand + ' ' + string.Format(CultureInfo.InvariantCulture, parameterFormat, parameters);
            this.CheckWorkingDirectory(command);
            ProcessExecutorParameters par = new ProcessExecutorParameters
            {
                Path = this.CommandLineClientFullPath,
                CommandStr = command,
                WorkingDirectory = this.WorkingDirectory,
                PathVariable = programDataLibGitPath,
                FileNotFoundErrorMessage = this.ClientNotFoundErrorMessage
            };
            if (setOutputEncoding)
                par.OutputEncoding = Encoding.UTF8;

            byte[] result = ProcessExecutor.BinaryExecute(par);

            this.CheckCommandError(command, par);

            return result;
        }

        /// <summary>
        /// Overload with UTF-8 output and escape cancellation both switched on.
        /// </summary>
        private StringReader ExecuteAndReadOutputAndAcceptEscape(string subcommand, out bool requestCanceled, string parameterFormat, params object[] parameters)
        {
            return this.ExecuteAndReadOutputAndAcceptEscape(subcommand, true, true, out requestCanceled, parameterFormat, parameters);
        }

        /// <summary>
        /// Overload with UTF-8 output where the caller decides on escape handling. The cancellation
        /// flag is discarded.
        /// </summary>
        private StringReader ExecuteAndReadOutput(string subcommand, bool acceptEscape, string parameterFormat, params object[] parameters)
        {
            bool unused;
            return this.ExecuteAndReadOutputAndAcceptEscape(subcommand, true, acceptEscape, out unused, parameterFormat, parameters);
        }

        /// <summary>
        /// Overload with UTF-8 output that passes the caller's escape choice and cancellation flag
        /// through.
        /// </summary>
        private StringReader ExecuteAndReadOutputAndAcceptEscape(string subcommand, bool acceptEscape, out bool requestCanceled, string parameterFormat, params object[] parameters)
        {
            return this.ExecuteAndReadOutputAndAcceptEscape(subcommand, true, acceptEscape, out requestCanceled, parameterFormat, parameters);
        }

        /// <summary>
        /// Overload with UTF-8 output, escape handling off and the cancellation flag discarded.
        /// Most single rev-parse queries here use it.
        /// </summary>
        private StringReader ExecuteAndReadOutput(string subcommand, string parameterFormat, params object[] parameters)
        {
            bool unused;
            return this.ExecuteAndReadOutputAndAcceptEscape(subcommand, true, false, out unused, parameterFormat, parameters);
        }

        /// <summary>
        /// Every text command here ends up in this method. parameterFormat goes through
        /// string.Format, so a literal command passed as the format must not contain braces.
        /// </summary>
        private StringReader ExecuteAndReadOutputAndAcceptEscape(string subcommand, bool setOutputEncoding, bool acceptEscape,
            out bool requestCanceled, string parameterFormat, params object[] parameters)
        {
            string command = subcommand + ' ' + string.Format(CultureInfo.InvariantCulture, parameterFormat, parameters);
            this.CheckWorkingDirectory(command);
            ProcessExecutorParameters par = new ProcessExecutorParameters
            {
                Path = this.CommandLineClientFullPath,
                CommandStr = command,
                WorkingDirectory = this.WorkingDirectory,
                ExitByEscape = acceptEscape,
                PathVariable = programDataLibGitPath,
                FileNotFoundErrorMessage = this.ClientNotFoundErrorMessage
            };
            if (setOutputEncoding)
                par.OutputEncoding = Encoding.UTF8;

            StringReader result = ProcessExecutor.Execute(par);

            // The flag is set before the error check so it reflects how the process ended,
            // whatever the check then does.
            requestCanceled = par.Result == ProcessExecutorResult.Escaped;

            this.CheckCommandError(command, par);

            return result;
        }
        
        /// <summary>
        /// Removes the record separator from the command text and passes that text, the captured
        /// error data and the process result to the base check. A null command is passed as an
        /// empty string.
        /// </summary>
        private void CheckCommandError(string command, ProcessExecutorParameters parameters)
        {
            this.CheckCommandError((command ?? string.Empty).Replace(GitConnection.DefaultRecordSeporator, string.Empty), parameters.ErrorData, parameters.Result);
        }
    }
}
