/*
 * Answers version-control queries for a working directory by running the Mercurial command-line
 * client and parsing what it prints: file contents at a revision, revision lists, per-revision
 * changes, parents, branches and the tracked file list. Every query goes through
 * GetResultCommandReaderEx, which builds an "hg <command> --noninteractive ..." line, runs it
 * through ProcessExecutor and returns the captured output as a StringReader. Log queries ask for
 * XML output, which ReadRevisions turns into VCRevision objects, linking parents and children and,
 * when given a cache, recording each revision's changed files. The client's major version is
 * detected once and kept in a field that is cleared when the client path changes. That version
 * chooses between cat and archive and decides whether the identity-hash extension option is added
 * to log commands.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant.VersionControl
{
  public class HgConnection : VCConnection
  {
    /// <summary>
    /// Only the first match is used, and only its text before the first '.' is read as the major
    /// version. For example, output containing "version 4.8.2" matches "4.8.2" and gives major
    /// version 4.
    /// </summary>
    private static readonly Regex VersionRegex = new Regex(@"(\d+.\d+.\d+)|(\d+.\d+)");
    /// <summary>
    /// Null means the version has not been detected yet for the current client path.
    /// </summary>
    private int? _clientMajorVersion;

    public HgConnection(RepositoryInfo repositoryInfo, string workingDirectory)
      : base(repositoryInfo, workingDirectory)
    { }


    public override string CommandLineClientFullPath
    {
      get { return base.CommandLineClientFullPath; }
      set
      {
        // The cache is cleared only on a real change, so setting the same path again keeps the
        // detected version.
        if (value != CommandLineClientFullPath)
        {
          _clientMajorVersion = null;
          base.CommandLineClientFullPath = value;
        }
      }
    }


    protected override string CommandLineClientExe
    {
      get { return "hg.exe"; }
    }


    protected override bool SupportsAuthentication
    {
      get { return false; }
    }


    protected override bool CheckClientForEachRepository
    {
      get { return true; }
    }


    protected override void CheckVersionControlClient()
    {
      // Only the first line of "hg root" is read. Empty output passes the check, and any other
      // root must equal the working directory or the client is reported as bound to that other
      // repository.
      string rootPath = GetResultCommandReader("root", string.Empty).ReadLine();
      if (!string.IsNullOrEmpty(rootPath) && !PathHelper.PathsAreEqual(WorkingDirectory, rootPath))
        throw new VCException(string.Format(CultureInfo.CurrentCulture, Strings.ClientIsBoundToRepositoryMsg, rootPath));
    }


    protected override void DownloadFileToInternal(VCLogOnInfo logOnInfo, string relativeFilePath, string revisionId, string targetFilePath)
    {
      // With no revision nothing is written, so the target file is not created.
      if (string.IsNullOrEmpty(revisionId))
        return;

      string filePath = Path.Combine(WorkingDirectory, relativeFilePath);

      string originalError = string.Empty;
      bool sameFileContent = false;
      try
      {
        // Diffs the working-copy file against the requested revision. Empty output means the
        // working file already has that revision's content, so it can be copied instead of
        // extracted.
        string command = string.Format(CultureInfo.InvariantCulture, "-r {0} {1}", CommandLineHelper.GetQuotedParam(revisionId), CommandLineHelper.GetQuotedPath(PathHelper.EscapeCurlyBraces(filePath)));
        sameFileContent = GetResultCommandReader("diff", command).ReadToEnd().Trim().Length == 0;
      }
      catch (VCException ex1)
      {
        // Errors that CreateCacheLimitException recognizes are rethrown at once; any other diff
        // failure falls through to extraction.
        VCException ex = CreateCacheLimitException(ex1);
        if (!ReferenceEquals(ex, ex1))
          throw ex;
        try
        {
          // Runs a harmless command only to capture the client's error text, which is compared
          // with the extraction error below.
          GetResultCommandReader("root", string.Empty).ReadToEnd();
        }
        catch (VCException ex2)
        { originalError = GetOriginalCommandLineError(ex2); }
      }

      if (sameFileContent)
      {
        // If the working file does not exist, nothing is copied and the target is left absent.
        if (File.Exists(filePath))
          File.Copy(filePath, targetFilePath);
      }
      else
      {
        try
        {
          if (GetVersionOfMercurialClient() >= 3)
          {
            // Placeholder order differs from argument order: {0} is the file, {1} the revision and
            // {2} the output path.
            GetResultCommandReader("cat", "--rev {1} --output {2} {0}", CommandLineHelper.GetQuotedPath(filePath), CommandLineHelper.GetQuotedParam(revisionId), CommandLineHelper.GetQuotedPath(targetFilePath));
          }
          else
          {
            string installFolderItemsDir = Path.Combine(InstallInfoHelper.ReviewAssistantInstallLocation, "HgInclude");
            // The archive destination is the HgInclude folder under the install location.
            // targetFilePath goes to --exclude and filePath is the file pattern, with an empty
            // prefix.
            GetResultCommandReader("archive", "--exclude \"{2}\" --rev {0} --prefix \"\" {1} {3}", CommandLineHelper.GetQuotedParam(revisionId), CommandLineHelper.GetQuotedPath(installFolderItemsDir), targetFilePath, CommandLineHelper.GetQuotedPath(filePath));
          }
        }
        catch (VCException ex)
        {
          // When extraction fails with the same error text that plain "hg root" produced, the
          // error is rethrown unchanged except that its last flag is set to true, the flag
          // CreateCacheLimitException also sets.
          if (!ex.MustBeShown && !string.IsNullOrEmpty(originalError) && GetOriginalCommandLineError(ex) == originalError)
            throw new VCException(ex.Message, ex.InnerException, ex.OperationResultType, true);
          else
            throw CreateCacheLimitException(ex);
        }
      }
    }


    protected override VCRevisionChange[] GetChangesInternal(VCLogOnInfo logOnInfo, string[] revisionIds)
    {
      if (revisionIds == null || revisionIds.Length == 0)
        throw new ArgumentException("At least one revision identifier must be specified.", "revisionIds");

      RevisionToChangesDictionary revisionCache;
      string[] changedRevisionIds;
      // Splits the requested ids into those already cached and those whose changes still have to
      // be read.
      GetCachedChanges(revisionIds, out revisionCache, out changedRevisionIds);

      if (changedRevisionIds.Length != 0)
      {
        try
        {
          bool isCancelled;
          // All missing ids go into one log call as repeated --rev options. For ids a and b this
          // gives "--rev a --rev b", each quoted by GetQuotedParam.
          StringReader reader = GetResultCommandReaderEx("log", false, true, true, out isCancelled, "-v --template xml --rev {0}{1}", string.Join(" --rev ", changedRevisionIds.Select(x => CommandLineHelper.GetQuotedParam(x))), GetIdentityHashParam());
          if (isCancelled)
            throw VCException.CreateOperationCanceledException();

          // No parent id is passed, so no entry stops the read; the cache is filled from the
          // paths, paths2 and copies elements.
          ReadRevisions(reader, null, revisionCache);
        }
        catch (VCException ex)
        { throw CreateCacheLimitException(ex); }
      }

      return MergeRevisionChanges(revisionCache, revisionIds);
    }


    protected override string GetDisplayRevisionIdInternal(VCLogOnInfo logOnInfo, string revisionId)
    {
      try
      {
        // If the query does not yield exactly one revision, the input id is returned unchanged.
        VCRevision[] revisions = ReadRevisions(GetResultCommandReader("log", "--rev {0} --template xml{1}", CommandLineHelper.GetQuotedParam(revisionId), GetIdentityHashParam()), null, null);
        if (revisions.Length != 1)
          return revisionId;

        return revisions[0].DisplayId;
      }
      catch (VCException ex)
      { throw CreateCacheLimitException(ex); }
    }


    protected override string GetParentRevisionIdInternal(VCLogOnInfo logOnInfo, string revisionId)
    {
      try
      {
        VCRevision[] revisions = ReadRevisions(GetResultCommandReader("log", "--rev {0} --template xml{1}", CommandLineHelper.GetQuotedParam(revisionId), GetIdentityHashParam()), null, null);
        if (revisions.Length != 1)
          return string.Empty;

        // Asks for the revision's parents through the parents() revset.
        VCRevision[] parents = ReadRevisions(GetResultCommandReader("log", "--rev {0} --template xml{1}", CommandLineHelper.GetQuotedParam("parents(" + revisionId + ")"), GetIdentityHashParam()), null, null);
        if (parents.Length == 0)
          return string.Empty;
        else if (parents.Length == 1)
          return parents[0].Id;
        else if (parents[0].Branch != parents[1].Branch)
        {
          // For a merge whose parents are on different branches, the parent on the revision's own
          // branch is preferred.
          if (parents[0].Branch == revisions[0].Branch)
            return parents[0].Id;
          else if (parents[1].Branch == revisions[0].Branch)
            return parents[1].Id;
        }
        // Otherwise the newer parent wins, and a tie keeps the first one. Example: parents dated
        // Jan 1 and Jan 5 on the same branch give the Jan 5 parent.
        if (parents[1].DateTime > parents[0].DateTime)
          return parents[1].Id;

        return parents[0].Id;
      }
      catch (VCException ex)
      { throw CreateCacheLimitException(ex); }
    }


    protected override string GetRevisionIdInternal(VCLogOnInfo logOnInfo, string displayRevisionId)
    {
      try
      {
        VCRevision[] revisions = ReadRevisions(GetResultCommandReader("log", "--rev {0} --template xml{1}", CommandLineHelper.GetQuotedParam(displayRevisionId), GetIdentityHashParam()), null, null);
        if (revisions.Length != 1)
          return displayRevisionId;

        return revisions[0].Id;
      }
      catch (VCException)
      {
        // Unlike the other queries, a failure here yields an empty string instead of an exception.
        return string.Empty;
      }
    }


    protected override VCRevision[] GetRevisionsInternal(VCLogOnInfo logOnInfo, VCRevisionsFilter filter)
    {
      try
      {
        string dateFilter = string.Empty;
        // Dates use the invariant short date format. Both bounds give "from to to", and a single
        // bound gives ">start" or "<end".
        if (filter.StartDate != null && filter.EndDate != null)
          dateFilter = string.Format(CultureInfo.InvariantCulture, "--date \"{0} to {1}\"", filter.StartDate.Value.ToString("d", CultureInfo.InvariantCulture), filter.EndDate.Value.ToString("d", CultureInfo.InvariantCulture));
        else if (filter.StartDate != null)
          dateFilter = string.Format(CultureInfo.InvariantCulture, "--date \">{0}\"", filter.StartDate.Value.ToString("d", CultureInfo.InvariantCulture));
        else if (filter.EndDate != null)
          dateFilter = string.Format(CultureInfo.InvariantCulture, "--date \"<{0}\"", filter.EndDate.Value.ToString("d", CultureInfo.InvariantCulture));

        string templatePostfix;
        // Parent and descendant together select the reversed range between them, restricted with
        // --only-branch. A parent alone selects its reversed descendants, a descendant alone its
        // reversed ancestors, and neither follows the path's history.
        if (!string.IsNullOrEmpty(filter.ParentRevisionId))
        {
          if (!string.IsNullOrEmpty(filter.DescendantRevisionId))
            templatePostfix = string.Format(CultureInfo.InvariantCulture, " --only-branch {0} --rev {1}",
              CommandLineHelper.GetQuotedParam(filter.ParentRevisionId),
              CommandLineHelper.GetQuotedParam("reverse(descendants(" + filter.ParentRevisionId + ") and ancestors(" + filter.DescendantRevisionId + "))"));
          else
            templatePostfix = " --rev " + CommandLineHelper.GetQuotedParam("reverse(descendants(" + filter.ParentRevisionId + "))");
        }
        else if (!string.IsNullOrEmpty(filter.DescendantRevisionId))
          templatePostfix = " --rev " + CommandLineHelper.GetQuotedParam("reverse(ancestors(" + filter.DescendantRevisionId + "))");
        else
          templatePostfix = " --follow";

        bool isCancelled;
        // Escape counts as success here, so a cancelled run is reported through isCancelled rather
        // than as an error.
        StringReader reader = GetResultCommandReaderEx(
          "log", true, out isCancelled, "-v {0}{1} --template xml {2} {3} {4} {5}{6}",
          CommandLineHelper.GetQuotedPath(filter.RelativePath),
          templatePostfix,
          (filter.MaxCount > 0 && filter.MaxCount != int.MaxValue) ? "--limit " + filter.MaxCount.ToString() : string.Empty,
          (!string.IsNullOrEmpty(filter.Branch) ? "--branch " + CommandLineHelper.GetQuotedParam(filter.Branch) : string.Empty),
          (!string.IsNullOrEmpty(filter.Author) ? "--user " + CommandLineHelper.GetQuotedParam(filter.Author) : string.Empty),
          dateFilter,
          GetIdentityHashParam());
        // Passing the parent id stops reading at the parent's entry, so the parent and every entry
        // after it are left out.
        if (!isCancelled)
          return ReadRevisions(reader, filter.ParentRevisionId, null);
      }
      catch (VCException ex)
      { throw CreateCacheLimitException(ex); }

      // Reached only when the command was cancelled.
      throw VCException.CreateOperationCanceledException();
    }


    protected override string GetCurrentRevisionInternal(VCLogOnInfo logOnInfo, string filePath)
    {
      // Lists the manifest at the working directory's parent revision ('.') with a template that
      // embeds the canonical file path. Only the first line is read, and every "---" is stripped
      // from it.
      string revision = GetResultCommandReader("manifest", "--rev {0} --template \"_ra_this_file---_ra_this_file---{1}---_ra_splitter_\"", ".", PathHelper.GetCanonicalFilePath(filePath)).ReadLine();
      if (string.IsNullOrEmpty(revision))
        return string.Empty;

      return revision.Replace("---", string.Empty);
    }


    protected override string[] GetAllFilesInternal(VCLogOnInfo logOnInfo)
    {
      try
      {
        bool isCancelled;
        // The -m, -a and -c flags list modified, added and clean files relative to the working
        // directory's parent.
        return VCConnectionHelper.GetFilePaths(GetResultCommandReaderEx("status", false, true, true, out isCancelled, "-mac --rev ."), 2);
      }
      catch (VCException ex)
      { throw CreateCacheLimitException(ex); }
    }


    protected override string[] GetBranchesInternal(VCLogOnInfo logOnInfo, string revision)
    {
      try
      {
        // The template sits in the command name because string.Format is applied only to the
        // arguments, so "{branch}" reaches the client literally.
        string query = "branches --template \"{branch}\\n\"";
        if (!string.IsNullOrEmpty(revision))
          query += " --rev " + CommandLineHelper.GetQuotedParam("ancestors(" + revision + ")");

        bool isCancelled;
        // Output is read as one branch name per line until the end.
        StringReader reader = GetResultCommandReaderEx(query, false, true, true, out isCancelled, string.Empty);
        List<string> branches = new List<string>();
        while (true)
        {
          string item = reader.ReadLine();
          if (item == null)
            break;

          branches.Add(item);
        }

        return branches.ToArray();
      }
      catch (VCException ex)
      { throw CreateCacheLimitException(ex); }
    }


    /// <summary>
    /// Reads every path element. Action "I" is skipped, "A" means added, "R" means removed and any
    /// other action counts as modified. Forward slashes become backslashes.
    /// </summary>
    private static List<VCRevisionChange> ReadRevisionChanges(XmlReader reader)
    {
      List<VCRevisionChange> result = new List<VCRevisionChange>();
      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.Element && reader.Name == "path")
        {
          string action = reader.GetAttribute("action");
          string path = reader.ReadElementContentAsString().Replace('/', '\\');
          FileItemOperation operation = FileItemOperation.Modified;
          if (action == "I")
            continue;
          else if (action == "A")
            operation = FileItemOperation.Added;
          else if (action == "R")
            operation = FileItemOperation.Removed;

          result.Add(new VCRevisionChange(path, operation));
        }
      }

      return result;
    }


    /// <summary>
    /// Reads each logentry in order and returns the revisions in output order. Parent links come
    /// from parent elements; when an entry has none, the entry that follows it in the output
    /// becomes its parent. Links are made only when both ends were read.
    /// </summary>
    private static VCRevision[] ReadRevisions(StringReader xmlReader, string parentRevisionId, RevisionToChangesDictionary revisionCache)
    {
      List<VCRevision> revisions = new List<VCRevision>();
      XmlReader reader = XmlReader.Create(xmlReader);
      try
      {
        Dictionary<string, List<string>> childrenMap = new Dictionary<string, List<string>>();
        Dictionary<string, VCRevision> descendantMap = new Dictionary<string, VCRevision>();
        VCRevision previousRevision = null;

        bool hasEntry = SeekToNodeWithName(reader, "logentry");
        while (hasEntry)
        {
          string id, displayId;
          string author = string.Empty;
          string comment = string.Empty;
          string branch = "default";
          DateTime dateTime = DateTime.MinValue;

          id = reader.GetAttribute("node");
          displayId = reader.GetAttribute("revision");

          XmlReader subtree = reader.ReadSubtree();
          HashSet<string> changedPaths = null;
          while (subtree.Read())
          {
            if (subtree.NodeType == XmlNodeType.Element)
              switch (subtree.Name)
              {
                case "parent":
                  // The map is keyed by the child (this entry) and lists its parents.
                  AddRelativeInfo(childrenMap, displayId, subtree.GetAttribute("revision"));
                  break;
                case "msg":
                  comment = subtree.ReadElementContentAsString();
                  break;
                case "date":
                  dateTime = CommandLineHelper.ParseDateTime(subtree.ReadElementContentAsString());
                  break;
                case "author":
                  author = subtree.ReadElementContentAsString();
                  break;
                case "branch":
                  branch = subtree.ReadElementContentAsString();
                  break;
                case "paths":
                  List<VCRevisionChange> pathChanges = ReadRevisionChanges(reader.ReadSubtree());
                  // The set of paths here narrows the later paths2 list to the same files.
                  changedPaths = new HashSet<string>(pathChanges.ConvertAll(x => x.RelativeFilePath));
                  if (revisionCache != null)
                    revisionCache[displayId] = pathChanges;
                  break;
                case "paths2":
                  XmlReader subtree2 = reader.ReadSubtree();
                  if (revisionCache != null)
                  {
                    List<VCRevisionChange> changes = ReadRevisionChanges(subtree2);
                    if (changedPaths != null)
                      changes.RemoveAll(x => !changedPaths.Contains(x.RelativeFilePath));
                    // paths2 replaces the cache entry written for paths, keeping only files that
                    // paths also listed.
                    revisionCache[displayId] = changes;
                  }
                  break;
                case "copies":
                  if (revisionCache != null)
                    ReadCopiedFromInfo(reader.ReadSubtree(), revisionCache[displayId]);
                  break;
              }
          }

          // Changes for the parent entry are already cached, but the entry itself is not returned.
          if (displayId == parentRevisionId)
            break;


          VCRevision revision = new VCRevision(displayId, id, author, dateTime, comment, branch);
          // A duplicate Id in the output makes Add throw ArgumentException.
          descendantMap.Add(revision.Id, revision);
          revisions.Add(revision);
          // Applies the order-based parent only to an entry that recorded no parent elements of
          // its own.
          if (previousRevision != null && !childrenMap.ContainsKey(previousRevision.Id))
            AddRelativeInfo(childrenMap, previousRevision.Id, revision.Id);

          previousRevision = revision;
          hasEntry = reader.ReadToNextSibling("logentry");
        }

        // Pairs whose child or parent is outside this output are skipped, so links never point to
        // revisions that were not returned.
        foreach (KeyValuePair<string, List<string>> pair in childrenMap)
        {
          string childId = pair.Key;
          foreach (string parentId in pair.Value)
          {
            VCRevision child;
            VCRevision parent;
            if (descendantMap.TryGetValue(childId, out child) && descendantMap.TryGetValue(parentId, out parent))
            {
              child.Parents.Add(parent);
              parent.Children.Add(child);
            }
          }
        }

        return revisions.ToArray();
      }
      catch (XmlException ex)
      { throw CreateExceptionWithOutput(Strings.FailedToReadCommandOutputMsg, xmlReader, ex); }
      finally
      { reader.Close(); }
    }
    /// <summary>
    /// Sets OldRelativeFilePath on the added change whose path matches each copy's destination. A
    /// copy missing its source or destination ends processing of the copies that follow.
    /// </summary>
    private static void ReadCopiedFromInfo(XmlReader subtree, IList<VCRevisionChange> changes)
    {
      while (subtree.Read())
      {
        if (subtree.NodeType == XmlNodeType.Element && subtree.Name == "copy")
        {
          string oldFilePath = subtree.GetAttribute("source");
          string newFilePath = subtree.ReadElementContentAsString();
          if (string.IsNullOrEmpty(oldFilePath) || string.IsNullOrEmpty(newFilePath))
            return;

          oldFilePath = oldFilePath.Replace('/', '\\');
          newFilePath = newFilePath.Replace('/', '\\');
          VCRevisionChange change = changes.FirstOrDefault(x => x.RelativeFilePath == newFilePath && x.ChangeType == FileItemOperation.Added);
          if (change != null)
            change.OldRelativeFilePath = oldFilePath;
        }
      }
    }


    private static void AddRelativeInfo(Dictionary<string, List<string>> childrenMap, string parentId, string childId)
    {
      List<string> childCollection;
      if (!childrenMap.TryGetValue(parentId, out childCollection))
      {
        // Most entries have a single parent, hence the initial capacity of 1.
        childCollection = new List<string>(1);
        childrenMap.Add(parentId, childCollection);
      }
      childCollection.Add(childId);
    }


    /// <summary>
    /// A parse error before the first logentry counts as no entries, giving an empty result.
    /// </summary>
    private static bool SeekToNodeWithName(XmlReader reader, string nodeName)
    {
      try
      {
        return reader.ReadToFollowing(nodeName);
      }
      catch (XmlException)
      {
        return false;
      }
    }


    /// <summary>
    /// Rewraps two recognized errors as errors with the shown flag set. Any other exception is
    /// returned as the same instance, which lets callers detect with ReferenceEquals that nothing
    /// matched.
    /// </summary>
    private static VCException CreateCacheLimitException(VCException exception)
    {
      if (exception.Message.IndexOf("invalid argument", StringComparison.OrdinalIgnoreCase) >= 0)
        return new VCException("Failed to parse command output.", exception, exception.OperationResultType, true);

      // Text mentioning "--config extensions" ties the failure to the identity-hash option, which
      // is reported as a too-old client.
      if (exception.Message.IndexOf("--config extensions", StringComparison.OrdinalIgnoreCase) >= 0)
        return new VCException(string.Format(CultureInfo.CurrentCulture, "The version control client is too old. {0}", exception.Message), exception, VCOperationResultType.CommonError, true);

      return exception;
    }


    /// <summary>
    /// Default mode: UTF-8 output, command errors checked, and escape not treated as success. The
    /// cancellation flag is discarded.
    /// </summary>
    private StringReader GetResultCommandReader(string command, string arguments, params object[] args)
    { bool isCancelled; return GetResultCommandReaderEx(command, true, true, false, out isCancelled, arguments, args); }
    private StringReader GetResultCommandReaderEx(string command, bool exitByEscapeIsSuccess, out bool isCancelled, string arguments, params object[] args)
    { return GetResultCommandReaderEx(command, true, true, exitByEscapeIsSuccess, out isCancelled, arguments, args); }
    private StringReader GetResultCommandReaderEx(string command, bool isEncodingUtf8, bool checkCommandError, bool exitByEscapeIsSuccess, out bool isCancelled, string arguments, params object[] args)
    {
      // --noninteractive follows the command name so the client never waits for input. Only the
      // arguments are formatted with args.
      string commandStr = command + " --noninteractive " + string.Format(CultureInfo.InvariantCulture, arguments, args);
      // The working directory is checked before any process is started.
      CheckWorkingDirectory(commandStr);
      ProcessExecutorParameters executorParameters = new ProcessExecutorParameters()
      {
        Path = CommandLineClientFullPath,
        CommandStr = commandStr,
        WorkingDirectory = WorkingDirectory,
        ExitByEscape = exitByEscapeIsSuccess,
        FileNotFoundErrorMessage = ClientNotFoundErrorMessage
      };

      if (isEncodingUtf8)
        executorParameters.OutputEncoding = Encoding.UTF8;

      StringReader reader = ProcessExecutor.Execute(executorParameters);
      // A run ended by escape is reported as cancelled to the caller.
      isCancelled = executorParameters.Result == ProcessExecutorResult.Escaped;
      if (checkCommandError)
        CheckCommandError(commandStr, executorParameters.ErrorData, executorParameters.Result);
      return reader;
    }


    /// <summary>
    /// Gets the version of Mercurial client - major only
    /// </summary>
    private int GetVersionOfMercurialClient()
    {
      if (_clientMajorVersion != null)
        return _clientMajorVersion.Value;

      // Version 1 is assumed when detection fails, which selects the archive path and drops the
      // identity-hash option.
      int version = 1; // default version

      string result = null;
      try
      {
        bool isCancelled;
        result = GetResultCommandReaderEx("--version", true, false, false, out isCancelled, string.Empty).ReadToEnd();
      }
      catch
      {
        // A failed probe is not cached, so the next call tries again.
        return version;
      }

      var match = VersionRegex.Match(result);
      // Match never returns null. A failed match has an empty Value, TryParse then fails and
      // version falls back to 1. Example: "(version 3.9.1)" gives 3.
      if (match != null && !int.TryParse(match.Value.Split('.')[0], out version))
        version = 1;

      _clientMajorVersion = version;
      return version;
    }

    private string GetIdentityHashParam()
    {
      // The option is added only for client major version 3 or later, and only when the extension
      // DLL is present.
      if (GetVersionOfMercurialClient() < 3)
        return string.Empty;

      string dllPath = InstallInfoHelper.ReviewAssistantInstallLocation;
      if (!File.Exists(Path.Combine(dllPath, "RaHgIdentityHash32.dll")))
        return string.Empty;
      // The leading space matters because callers append this value directly after other
      // arguments.
      return string.Format(CultureInfo.InvariantCulture, " --config extensions.RAIdentityHashExtension=\"{0}\"", Path.Combine(dllPath, "RaHgIdentityHash32.dll"));
    }
  }
}
