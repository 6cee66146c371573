/*
 * Connects to a Team Foundation Server collection to list changesets and shelvesets as revisions,
 * download file versions, list files and gather changed files and linked work items. Every server
 * operation runs through the single-action ExecuteRemoteCallInternal, which builds or reuses an
 * authenticated collection and its version control service and then calls the supplied delegate.
 * The batch overload splits revision ids into changeset ids and shelveset ids and routes each kind
 * to its own callback. An authenticated collection is kept per instance and, on disposal, moved
 * into a static slot that the next connection can pick up. Revision filters on dates are turned
 * into version specs by ProceedNotSetRevisionSpecs before history queries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Xml;
using Microsoft.TeamFoundation;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Common;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.VisualStudio.Services.Common;
using Devart.Common;
using Devart.ReviewAssistant.VersionControl;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.WorkItems;

namespace Devart.ReviewAssistant.TeamFoundation
{
  public partial class TfsConnection : VCConnection
  {
    /// <summary>
    /// Registers the work item display handler once, the first time this type is used.
    /// </summary>
    static TfsConnection()
    {
        WorkItemService.RegisterShowWorkItemHandler(new TfsShowWorkItemHandler());
    }

    /// <summary>
    /// Holds a collection released by a disposed connection, with its logon name. It is shared by
    /// all instances, and ExecuteRemoteCallInternal moves it into the instance slot when that slot
    /// is empty.
    /// </summary>
    private static Tuple<TfsTeamProjectCollection, string> tfsCache;

    /// <summary>
    /// Holds the live collection paired with the logon name it was built for (null when default
    /// credentials are used).
    /// </summary>
    private Tuple<TfsTeamProjectCollection, string> tfs;

    private bool useShelvesetsInternal;

    /// <summary>
    /// Holds the version control service taken from the current collection; ReleaseTfsCollection
    /// clears it so it is fetched again from a new collection.
    /// </summary>
    private VersionControlServer versionControlServer;

    public TfsConnection(RepositoryInfo repositoryInfo, string workingDirectory)
      : base(repositoryInfo, workingDirectory)
    {
    }

    public override bool SupportsRelatedWorkItems
    {
      get { return true; }
    }

    public override bool UseShelvesets
    {
      get {return useShelvesetsInternal;}
      set {useShelvesetsInternal = value;}
    }

    protected override string CommandLineClientExe
    {
      get {return string.Empty;}
    }

    protected override bool SupportsAuthentication
    {
      get {return true;}
    }

    /// <summary>
    /// Builds a change entry with a path relative to repositoryRemotePath. When a merge source is
    /// marked as a rename, its server path, made relative in the same way, becomes the original id;
    /// otherwise the original id stays null.
    /// </summary>
    public static VCRevisionChange GetChange(string repositoryRemotePath, string serverItem, ChangeType changeType,
      System.Collections.ObjectModel.ReadOnlyCollection<MergeSource> mergeSources = null)
    {
      string id = ToRelativePath(repositoryRemotePath, serverItem);
      string originalId = null;
      if (mergeSources != null && mergeSources.Count > 0)
      {
        MergeSource mergeSource = mergeSources.FirstOrDefault(source => source.IsRename);
        if (mergeSource != null && !string.IsNullOrEmpty(mergeSource.ServerItem))
        {
          originalId = ToRelativePath(repositoryRemotePath, mergeSource.ServerItem);
        }
      }

      FileItemOperation fileItemOperation = GetFileItemOperation(changeType);

      return new VCRevisionChange(id, originalId, fileItemOperation);
    }

    /// <summary>
    /// Opens a temporary collection on the configured host, or on a default local address when no
    /// host is set, and authenticates it. The collection is disposed afterwards, so nothing is kept
    /// for later calls.
    /// </summary>
    public override void Authenticate(bool prompt)
    {
      using (TfsTeamProjectCollection tfsCollection = new TfsTeamProjectCollection(
        new Uri(string.IsNullOrEmpty(RepositoryInfo.Host) ? "http://localhost:8080/tfs" : RepositoryInfo.Host)))
      {
        // When prompting is not allowed, the credential prompt is switched off before
        // authenticating.
        if (!prompt)
        {
          DisableCredentialsPrompt(tfsCollection);
        }

        tfsCollection.EnsureAuthenticated();
      }
    }

    /// <summary>
    /// Runs an empty action, so the only work done is connecting, authenticating and getting the
    /// version control service; any failure surfaces as an exception.
    /// </summary>
    protected override void CheckConnectionInternal(VCLogOnInfo logOnInfo)
    {
      ExecuteRemoteCallInternal(logOnInfo, server => { });
    }

    protected override void CheckVersionControlClient()
    {
      // Any failure while loading the client assembly is reported as a missing-client VCException.
      // The original exception is not kept.
      try
      {
        ForceLoadingDependentAssemblies();
      }
      catch
      {
        throw new VCException(
          "Microsoft Team Foundation Server Client for Team Foundation Server 2013 is not installed. " +
          "Please, install \"Visual Studio Team Foundation Server 2013 Object Model – ENU\" from http://www.microsoft.com/en-us/download/details.aspx?id=35771");
      }
    }

    /// <summary>
    /// On disposal the collection is not disposed but moved into the static cache for reuse by the
    /// next connection, and any collection cached earlier is disposed.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);

      if (disposing)
      {
        ReleaseTfsCollection(true);
      }
    }

    protected override void DownloadFileToInternal(VCLogOnInfo logOnInfo, string relativeFilePath, string revisionId,
      string targetFilePath)
    {
      // A null or blank relative path downloads nothing.
      if (relativeFilePath == null)
      {
        return;
      }

      relativeFilePath = relativeFilePath.Trim();
      if (relativeFilePath.Length == 0)
      {
        return;
      }

      string serverItem = ToAbsolutePath(relativeFilePath);
      ExecuteRemoteCallInternal(logOnInfo,
        server => DownloadFileTo(server, serverItem, revisionId, targetFilePath));
    }

    protected override VCRevisionChange[] GetChangesInternal(VCLogOnInfo logOnInfo, string[] revisionIds)
    {
      // An empty or null id list is rejected before the cache is checked.
      if (revisionIds == null || revisionIds.Length == 0)
      {
        throw new ArgumentException("Array must contain at least one element.", "revisionIds");
      }

      RevisionToChangesDictionary revisionToChangesMap;
      string[] nonCachedRevisionIds;
      // Only ids that GetCachedChanges does not already hold are fetched from the server. Results
      // are added to the same map and merged in the order of revisionIds.
      GetCachedChanges(revisionIds, out revisionToChangesMap, out nonCachedRevisionIds);

      if (nonCachedRevisionIds.Length != 0)
      {
        ExecuteRemoteCallInternal(logOnInfo, nonCachedRevisionIds,
          (revisionId, changeset, server) =>
          {
            foreach (Change change in changeset.Changes)
            {
              string relativePath = ToRelativePath(RepositoryInfo.RemoteDirectory, change.Item.ServerItem);
              VCRevisionChange vcRevisionChange = new VCRevisionChange(relativePath, GetFileItemOperation(change.ChangeType));

              IEnumerable<MergeSource> mergeSourcesOnChangeItem = change.MergeSources;
              // A merge source marked as a rename gives the old path of the change. Only the first
              // such source is used.
              if (mergeSourcesOnChangeItem.Any(source => source.IsRename))
              {
                MergeSource source =
                  mergeSourcesOnChangeItem.First(mergeSource => mergeSource.IsRename);
                vcRevisionChange.OldRelativeFilePath = ToRelativePath(RepositoryInfo.RemoteDirectory, source.ServerItem);
              }

              AddCachedChange(revisionToChangesMap, revisionId, vcRevisionChange);
            }
          }, (revisionId, shelveset) =>
          {
            // Reads the version control service from the field rather than from the delegate;
            // ExecuteRemoteCallInternal has already set that field when this callback runs.
            foreach (PendingSet pendingSet in versionControlServer.QueryShelvedChanges(shelveset.Name,
              shelveset.OwnerName))
            {
              foreach (PendingChange pendingChange in pendingSet.PendingChanges)
              {
                string relativePath = ToRelativePath(RepositoryInfo.RemoteDirectory, pendingChange.ServerItem);
                VCRevisionChange vcRevisionChange =
                  new VCRevisionChange(relativePath, GetFileItemOperation(pendingChange.ChangeType));

                AddCachedChange(revisionToChangesMap, revisionId, vcRevisionChange);
              }
            }
          });
      }

      return MergeRevisionChanges(revisionToChangesMap, revisionIds);
    }

    protected override string GetCurrentRevisionInternal(VCLogOnInfo logOnInfo, string filePath)
    {
      string revisionId = null;
      ExecuteRemoteCallInternal(logOnInfo, server =>
      {
        // Asks for at most one changeset at the latest version of filePath without recursion,
        // which gives the most recent changeset touching that path. The path is passed unchanged,
        // not converted through ToAbsolutePath.
        Changeset changeset = server.QueryHistory(filePath, VersionSpec.Latest, 0, RecursionType.None, null, null,
          null, 1, false, false).Cast<Changeset>().FirstOrDefault();
        if (changeset != null)
        {
          revisionId = changeset.ChangesetId.ToString(CultureInfo.InvariantCulture);
        }
      });

      // A result equal to the initial revision id is reported as null, meaning no current
      // revision.
      if (revisionId == global::Resources.InitialRevisionId)
      {
        return null;
      }
      return revisionId;
    }

    protected override string GetParentRevisionIdInternal(VCLogOnInfo logOnInfo, string revisionId)
    {
      return RevisionHelper.GetParentRevisionId(revisionId);
    }

    protected override WorkItem[] GetRelatedWorkItemsInternal(VCLogOnInfo logOnInfo, string[] revisionIds)
    {
      // Keyed by numeric work item id, so duplicates linked to several revisions collapse into one
      // entry and the result comes out in ascending id order.
      SortedDictionary<int, WorkItem> workItemMap = new SortedDictionary<int, WorkItem>();
      if (revisionIds == null || revisionIds.Length == 0)
      {
        throw new ArgumentException("Array must contain at least one element.", "revisionIds");
      }

      // The full set of requested ids is passed to each work item's Intersect.
      HashSet<string> revisionIdSet = new HashSet<string>(revisionIds);

      ExecuteRemoteCallInternal(logOnInfo, revisionIds,
        (revisionId, changeset, server) =>
        {
          foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem workItem in changeset.WorkItems)
          {
            int workItemId = workItem.Id;
            WorkItem vcWorkItem;

            if (!workItemMap.TryGetValue(workItemId, out vcWorkItem))
            {
              vcWorkItem = new WorkItem(workItemId.ToString(CultureInfo.InvariantCulture),
                workItem.Title);
              workItemMap.Add(workItemId, vcWorkItem);
            }
            vcWorkItem.Intersect(revisionIdSet);
          }
        }, (revisionId, shelveset) =>
        {
          WorkItemCheckinInfo[] workItems = shelveset.WorkItemInfo;
          // Shelvesets without work item info add nothing.
          if (workItems == null || workItems.Length <= 0)
          {
            return;
          }

          foreach (WorkItemCheckinInfo workItemInfo in workItems)
          {
            Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem workItem = workItemInfo.WorkItem;
            int workItemId = workItem.Id;
            WorkItem vcWorkItem;

            if (!workItemMap.TryGetValue(workItemId, out vcWorkItem))
            {
              vcWorkItem = new WorkItem(workItemId.ToString(CultureInfo.InvariantCulture),
                workItem.Title);
              workItemMap.Add(workItemId, vcWorkItem);
            }
            vcWorkItem.Intersect(revisionIdSet);
          }
        });

      WorkItem[] vcWorkItems = new WorkItem[workItemMap.Count];
      workItemMap.Values.CopyTo(vcWorkItems, 0);
      return vcWorkItems;
    }

    protected override VCRevision[] GetRevisionsInternal(VCLogOnInfo logOnInfo, VCRevisionsFilter filter)
    {
      if (filter == null)
      {
        throw new ArgumentNullException("filter");
      }

      // Without a relative path the whole remote directory is listed, as shelvesets or as
      // changesets depending on UseShelvesets.
      if (string.IsNullOrEmpty(filter.RelativePath))
      {
        if (UseShelvesets)
        {
          return GetShelveRevisions(logOnInfo, filter);
        }
        else
        {
          return GetChangesetRevisions(logOnInfo, filter);
        }
      }

      List<VCRevision> revisions = new List<VCRevision>();

      ExecuteRemoteCallInternal(logOnInfo,
        server =>
        {
          VCRevision prevRevision = null;
          string author = filter.Author;
          // An empty author is turned into null, so the query is not limited to one user.
          if (author == string.Empty)
          {
            author = null;
          }

          VersionSpec parentVersionSpec = null;
          VersionSpec descendantVersionSpec = null;
          // May replace filter with a date-adjusted copy and fill the version specs; false means
          // the date range cannot contain any check-in, so the list stays empty.
          if (!ProceedNotSetRevisionSpecs(logOnInfo, ref filter, ref parentVersionSpec, ref descendantVersionSpec))
          {
            return;
          }

          // History arrives newest first, so each kept changeset becomes a parent of the one kept
          // before it, forming a chain from newest to oldest.
          foreach (Changeset changeset in server.QueryHistory(ToAbsolutePath(filter.RelativePath), VersionSpec.Latest, 0,
            RecursionType.Full, author, parentVersionSpec, descendantVersionSpec, filter.MaxCount, false, true, true))
          {
            // Changesets outside the filter's inclusive date bounds are skipped but do not break
            // the chain between the kept ones.
            if (IsIntersection(changeset.CreationDate, filter.StartDate, filter.EndDate))
            {
              string revisionId = changeset.ChangesetId.ToString(CultureInfo.InvariantCulture);

              VCRevision revision = new VCRevision(revisionId, revisionId, changeset.Owner, changeset.CreationDate,
                changeset.Comment);
              if (prevRevision != null)
              {
                prevRevision.Parents.Add(revision);
                revision.Children.Add(prevRevision);
              }
              revisions.Add(revision);

              prevRevision = revision;
            }
          }
        });
      return revisions.ToArray();
    }

    protected override string[] GetAllFilesInternal(VCLogOnInfo logOnInfo)
    {
      List<string> result = new List<string>();
      // Without a remote directory there is nothing to list, and no server call is made.
      if (string.IsNullOrWhiteSpace(RepositoryInfo.RemoteDirectory))
      {
        return new string[0];
      }

      ExecuteRemoteCallInternal(logOnInfo,
        server =>
        {
          // Lists only files that are not deleted at the latest version, recursively under the
          // remote directory, as relative paths.
          ItemSet itemSet = server.GetItems(RepositoryInfo.RemoteDirectory, VersionSpec.Latest, RecursionType.Full,
            DeletedState.NonDeleted, ItemType.File);
          foreach (Item item in itemSet.Items)
          {
            result.Add(ToRelativePath(RepositoryInfo.RemoteDirectory, item.ServerItem));
          }
        });
      return result.ToArray();
    }

    /// <summary>
    /// Returns relative path.
    /// </summary>
    /// <param name="repositoryRemotePath">Remote path pointing to a folder.</param>
    /// <param name="serverItem">Path to a file or a folder.</param>
    /// <returns>Returns relative path of <paramref name="serverItem"/> according to <paramref name="repositoryRemotePath"/>.</returns>
    private static string ToRelativePath(string repositoryRemotePath, string serverItem)
    {
      // When either path is empty after trimming, serverItem is returned trimmed but otherwise
      // unchanged, still using forward slashes. Otherwise both use backslashes for
      // PathHelper.GetRelativePath.
      serverItem = TrimPath(serverItem);
      string trimPath = TrimPath(repositoryRemotePath);
      if (string.IsNullOrEmpty(trimPath) || string.IsNullOrEmpty(serverItem))
      {
        return serverItem;
      }
      return PathHelper.GetRelativePath(trimPath.Replace('/', '\\'), serverItem.Replace('/', '\\'));
    }

    /// <summary>
    /// Load assemblies in advance to prevent runtime exceptions on TFS requests.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
    private static void ForceLoadingDependentAssemblies()
    {
      // Touching the collection type's constructors forces its assembly to load here, so a missing
      // assembly fails in this method. The attributes keep the call from being inlined or
      // optimized away.
      typeof(TfsTeamProjectCollection).GetConstructors();
    }

    private static void DownloadFileTo(VersionControlServer server, string workItemServerItem, string revisionIdString,
      string targetFilePath)
    {
      // An empty revision id downloads nothing.
      if (string.IsNullOrEmpty(revisionIdString))
      {
        return;
      }

      // try to parse revisionIdString as a shelveset
      VCShelveset shelveset = VCShelveset.Parse(revisionIdString);
      if (shelveset != null)
      {
        // An empty author becomes null, so shelvesets with this name are matched for any owner.
        string shelvesetOwner = !string.IsNullOrEmpty(shelveset.Author) ? shelveset.Author : null;

        foreach (Shelveset shelveset1 in server.QueryShelvesets(shelveset.Name, shelvesetOwner))
        {
          // Only the pending changes for the one requested server item are queried, without
          // recursion.
          foreach (PendingSet pendingSet in server.QueryShelvedChanges(shelveset1.Name, shelveset1.OwnerName,
            new ItemSpec[] { new ItemSpec(workItemServerItem, RecursionType.None) }, true))
          {
            foreach (PendingChange pendingChange in pendingSet.PendingChanges)
            {
              // the pending change must be a item
              if (pendingChange.ItemType != ItemType.File || pendingChange.ServerItem == null)
              {
                continue;
              }
              // download comparable version of file
              if (shelveset.IsBase)
              {
                if (GetFileItemOperation(pendingChange.ChangeType) != FileItemOperation.Added)
                {
                  pendingChange.DownloadBaseFile(targetFilePath);
                  return;
                }
              }
              // download requested version
              else
              {
                pendingChange.DownloadShelvedFile(targetFilePath);
                return;
              }
              return;
            }
          }
        }

        return;
      }

      // treat revisionIdString as changesetVerstionSpec id
      VersionSpec versionSpec = new ChangesetVersionSpec(revisionIdString);
      // Both the version and the upper bound are the requested changeset, and at most one
      // changeset is returned with its changes. The first change therefore describes this item at
      // that changeset.
      foreach (Changeset changeset in server.QueryHistory(workItemServerItem, versionSpec, 0, RecursionType.None,
        null, null, versionSpec, 1, true, true, true))
      {
        Change workItemChange = changeset.Changes[0];
        // A change that renames the item away or deletes it has no content to download, so the
        // target file is not written.
        if ((workItemChange.ChangeType & (ChangeType.SourceRename | ChangeType.Delete)) == 0)
        {
          workItemChange.Item.DownloadFile(targetFilePath);
        }
        break;
      }
    }

    private static VersionSpec CreateDateVersionSpec(DateTime dateTime)
    {
      // Formats the moment with an invariant culture as year-month-day and time with milliseconds,
      // then parses that text into a date version spec.
      return VersionSpec.ParseSingleSpec(dateTime.ToString("yyyy-MM-dd HH:mm:ss.fff",
        CultureInfo.InvariantCulture), string.Empty);
    }

    private static FileItemOperation GetFileItemOperation(ChangeType changeType)
    {
      // Delete is checked first, so any flag combination containing Delete is Removed. Edit
      // together with Rename is Modified. Rename, Add or Undelete alone is Added. Anything else,
      // for example a plain Edit, is Modified.
      if ((changeType & ChangeType.Delete) != 0)
      {
        return FileItemOperation.Removed;
      }
      if ((changeType & ChangeType.Edit) != 0 && (changeType & ChangeType.Rename) != 0)
      {
        return FileItemOperation.Modified;
      }
      if ((changeType & (ChangeType.Undelete | ChangeType.Rename |
                         ChangeType.Add)) != 0)
      {
        return FileItemOperation.Added;
      }
      return FileItemOperation.Modified;
    }

    private static bool IsIntersection(DateTime dateTime, DateTime? dtStart, DateTime? dtEnd)
    {
      // Both bounds are inclusive, and a missing bound leaves that side open. For example, a time
      // equal to dtEnd still counts.
      if (dtStart.HasValue && dateTime < dtStart.Value)
      {
        return false;
      }
      if (dtEnd.HasValue && dateTime > dtEnd.Value)
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Uses the latest check-in on the remote directory itself, not recursive, to narrow the date
    /// filter. Null means no item was found or the end date is earlier than that check-in, so no
    /// revisions can match.
    /// </summary>
    private VCRevisionsFilter ProceedRevisionsFilter(VCLogOnInfo logOnInfo, VCRevisionsFilter filter)
    {
      VCRevision latestRevision = null;
      DateTime? startDate = filter.StartDate;
      ExecuteRemoteCallInternal(logOnInfo, server =>
      {
        ItemSet itemSet = server.GetItems(RepositoryInfo.RemoteDirectory, VersionSpec.Latest, RecursionType.None);
        if (itemSet.Items.Length > 0)
        {
          Item item = itemSet.Items[0];
          string revisionId = item.ChangesetId.ToString(CultureInfo.InvariantCulture);
          latestRevision = new VCRevision(revisionId, revisionId, string.Empty, item.CheckinDate, string.Empty);
        }
      });

      if (latestRevision == null ||
          filter.EndDate.HasValue && filter.EndDate.Value < latestRevision.DateTime)
      {
        return null;
      }

      // A start date earlier than the latest check-in is moved up to that check-in's date. A later
      // start date is kept.
      if (startDate.HasValue &&
          latestRevision.DateTime > startDate.Value)
      {
        startDate = latestRevision.DateTime;
      }

      return new VCRevisionsFilter(filter, startDate, filter.EndDate);
    }

    [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
    private void ReleaseTfsCollection(bool cleanCache)
    {
      // The service always belongs to the collection being released, so it is cleared even when no
      // collection is held.
      versionControlServer = null;
      if (tfs == null)
      {
        return;
      }

      // Any collection already cached is disposed first, because the static slot holds only one.
      if (tfsCache != null)
      {
        tfsCache.Item1.Dispose();
      }

      // With cleanCache true the live collection moves into the static slot for reuse. With false
      // the slot is emptied and the live collection is disposed.
      if (cleanCache)
      {
        tfsCache = tfs;
      }
      else
      {
        tfsCache = null;
        tfs.Item1.Dispose();
      }

      tfs = null;
    }

    private VCRevision[] GetChangesetRevisions(VCLogOnInfo logOnInfo, VCRevisionsFilter filter)
    {
      string author = filter.Author;
      if (author == string.Empty)
      {
        author = null;
      }

      VersionSpec parentVersionSpec = null;
      VersionSpec descendantVersionSpec = null;
      // Resolves parent and descendant ids into version specs, falling back to date specs built
      // from a possibly adjusted filter when only dates are given.
      if (!ProceedNotSetRevisionSpecs(logOnInfo, ref filter, ref parentVersionSpec, ref descendantVersionSpec))
      {
        return new VCRevision[0];
      }

      List<VCRevision> revisions = new List<VCRevision>();
      ExecuteRemoteCallInternal(logOnInfo,
        server =>
        {
          VCRevision prevRevision = null;
          IEnumerable history =
            server.QueryHistory(RepositoryInfo.RemoteDirectory, VersionSpec.Latest, 0, RecursionType.Full,
                author, parentVersionSpec, descendantVersionSpec, filter.MaxCount, false, true, false);
          try
          {
            foreach (Changeset changeset in history)
            {
              string revisionId = changeset.ChangesetId.ToString(CultureInfo.InvariantCulture);
              // Reaching the parent revision stops the listing, so the parent itself and anything
              // older are excluded.
              if (revisionId == filter.ParentRevisionId)
              {
                break;
              }

              if (!string.IsNullOrEmpty(revisionId) &&
                  IsIntersection(changeset.CreationDate, filter.StartDate, filter.EndDate))
              {
                VCRevision revision = new VCRevision(revisionId, revisionId, changeset.Owner, changeset.CreationDate,
                  changeset.Comment);
                if (prevRevision != null)
                {
                  prevRevision.Parents.Add(revision);
                  revision.Children.Add(prevRevision);
                }
                revisions.Add(revision);
                prevRevision = revision;
              }
            }
          }
          catch (InvalidIdentityException ex)
          {
            // When an author was given and the server rejects the identity with one of these two
            // codes, the call ends with whatever revisions were gathered instead of failing. All
            // other identity errors are rethrown.
            if ((ex.Message.StartsWith("TF31002") || ex.Message.StartsWith("TF31007")) &&
                !string.IsNullOrEmpty(author))
            {
              return;
            }
            throw;
          }
        });
      return revisions.ToArray();
    }

    private string ToAbsolutePath(string relativePath)
    {
      // A null remote directory is treated as empty. A null or blank relative path returns just
      // the trimmed remote directory.
      string result = TrimPath(RepositoryInfo.RemoteDirectory ?? string.Empty);
      if (relativePath == null)
      {
        return result;
      }

      relativePath = TrimPath(relativePath);
      if (relativePath.Length == 0)
      {
        return result;
      }

      // Backslashes become forward slashes, and a slash is inserted only when neither side already
      // provides one. For example, if TrimPath leaves them unchanged, "$/Proj" and "src\a.cs" give
      // "$/Proj/src/a.cs".
      relativePath = relativePath.Replace('\\', '/');
      if ((string.IsNullOrEmpty(result) || result[result.Length - 1] != '/') &&
          relativePath[0] != '/')
      {
        relativePath = @"/" + relativePath;
      }
      return result + relativePath;
    }

    private VCRevision[] GetShelveRevisions(VCLogOnInfo logOnInfo, VCRevisionsFilter filter)
    {
      string author = filter.Author;
      if (author == string.Empty)
      {
        author = null;
      }

      string parentShelvesetName = null;
      bool parentOnlyBaseFolders = false;

      // The parent id may carry a base marker, which decides whether the parent shelveset itself
      // is included in the result.
      VCShelveset parentShelveset = VCShelveset.Parse(filter.ParentRevisionId);
      if (parentShelveset != null)
      {
        parentOnlyBaseFolders = parentShelveset.IsBase;
        parentShelvesetName = parentShelveset.Name;
      }

      VCShelveset descendantShelveset = VCShelveset.Parse(filter.DescendantRevisionId);
      string descendantShelvesetName = null;

      if (descendantShelveset != null)
      {
        descendantShelvesetName = descendantShelveset.Name;
      }

      List<VCRevision> revisions = new List<VCRevision>();
      ExecuteRemoteCallInternal(logOnInfo, server =>
      {
        bool found = false;

        // Shelvesets of the author, or of everyone when no author is set, are walked newest first.
        foreach (Shelveset shelveset in server.QueryShelvesets(null, author).OrderByDescending(
          shelveset => shelveset.CreationDate))
        {
          // With a descendant name, entries are skipped until that name is met, compared without
          // case; if it is never met, the result is empty.
          if (!found && descendantShelvesetName != null)
          {
            found = shelveset.Name.Equals(descendantShelvesetName, StringComparison.InvariantCultureIgnoreCase);
            if (!found)
            {
              continue;
            }
          }

          bool shelvesetEquals = shelveset.Name.Equals(parentShelvesetName,
            StringComparison.InvariantCultureIgnoreCase);
          VCRevision revision = new VCRevision(VCShelveset.ToRevisionId(shelveset.Name, shelveset.OwnerName),
            shelveset.Name,
            shelveset.OwnerName, shelveset.CreationDate, shelveset.Comment, string.Empty);

          // The walk stops at the parent shelveset, which is included only for a base parent. For
          // example, with shelvesets C, B and A from newest to oldest, descendant B and a non-base
          // parent A, the result is B alone; with a base parent A it is B and A.
          if (!shelvesetEquals || parentOnlyBaseFolders)
          {
            revisions.Add(revision);
          }
          if (shelvesetEquals)
          {
            break;
          }
        }
      });
      // The result is re-sorted newest first and cut to filter.MaxCount entries.
      revisions.Sort((x, y) => y.DateTime.CompareTo(x.DateTime));
      VCRevision[] items = new VCRevision[Math.Min(revisions.Count, filter.MaxCount)];
      revisions.CopyTo(0, items, 0, items.Length);
      return items;
    }

    private void ExecuteRemoteCallInternal(VCLogOnInfo logOnInfo,
    Action<VersionControlServer> act)
    {
      try
      {
        // A collection left by a disposed connection is taken over only when this instance has
        // none. The static slot is emptied so that no other instance can take it too.
        if (tfs == null)
        {
          tfs = tfsCache;
          tfsCache = null;
        }

        Uri tfsUri = new Uri(string.IsNullOrEmpty(RepositoryInfo.Host) ? "http://localhost:8080/tfs" : RepositoryInfo.Host);
        string logOnName;
        // Windows authentication or an empty user name means default credentials, and then the
        // stored logon name is null.
        bool useDefaultCredentials = logOnInfo.UseWindowsAuthentication || string.IsNullOrEmpty(logOnInfo.User);
        if (useDefaultCredentials)
        {
          logOnName = null;
        }
        else
        {
          logOnName = logOnInfo.User ?? string.Empty;
        }

        // The collection is rebuilt when none exists or when the host or user differs from what
        // the held pair records. Releasing it first disposes the old collection and clears the
        // cached service.
        if (tfs == null || tfs.Item1.Uri != tfsUri || tfs.Item2 != logOnInfo.User)
        {
          ReleaseTfsCollection(false);

          TfsTeamProjectCollection tfsCollection;
          if (useDefaultCredentials)
          {
            tfsCollection = new TfsTeamProjectCollection(tfsUri);
          }
          else
          {
            VssCredentials vssCredentials = null;

            // Plain HTTP hosts get a service identity credential; any other scheme gets a basic
            // credential with the same user and password.
            if (tfsUri.Scheme.ToLowerInvariant() == Uri.UriSchemeHttp)
            {
              vssCredentials = new VssCredentials(new VssServiceIdentityCredential(logOnInfo.User, logOnInfo.Password));
            }
            else
            {
              vssCredentials = new VssCredentials(new VssBasicCredential(logOnInfo.User, logOnInfo.Password));
            }

            tfsCollection = new TfsTeamProjectCollection(tfsUri, vssCredentials);
          }

          // Stored before authenticating, so a failed authentication is still released by the
          // outer catch.
          tfs = Tuple.Create(tfsCollection, logOnName);

          try
          {
            DisableCredentialsPrompt(tfsCollection);

            IServerDataProvider serverDataProvider = tfsCollection.ServerDataProvider;
            tfsCollection.Authenticate();
          }
          catch (Exception ex)
          {
            // Authentication failures become a VCException naming the host and, for explicit
            // credentials, the login.
            string message = string.Format(CultureInfo.InvariantCulture, "Cannot connect to TFS server. {0} ({1}).",
              ex.Message, tfsUri);
            if (logOnName != null)
            {
              message += " Login: \"" + logOnName;
            }
            throw new VCException(message, ex);
          }
        }


        if (versionControlServer == null)
        {
          // The service is fetched once per collection and reused until the collection is
          // released.
          versionControlServer = tfs.Item1.GetService(typeof(VersionControlServer)) as VersionControlServer;

          if (versionControlServer == null)
          {
            throw new VCException(TfsIntegrationHelper.VersionControlServiceNotFound);
          }
          // A service without an authorized user name is treated as unusable.
          if (versionControlServer.AuthorizedUser == null || versionControlServer.AuthorizedUser.Trim().Length == 0)
          {
            throw new VCException("Cannot determine authorized user. Probably you need to restart computer.");
          }
        }

        act(versionControlServer);
      }
      catch (Exception ex)
      {
        // After any failure the collection is disposed rather than cached, so the next call
        // reconnects from scratch.
        ReleaseTfsCollection(false);

        // Network, server, argument, URI, unsupported-operation, XML and IO errors are wrapped in
        // VCException. Any other exception is rethrown unchanged.
        if (ex is WebException ||
            ex is TeamFoundationServerException ||
            ex is ArgumentException || ex is UriFormatException ||
            ex is NotSupportedException || ex is XmlException || ex is IOException)
        {
          throw new VCException(ex.Message, ex);
        }
        throw;
      }
    }

    private void ExecuteRemoteCallInternal(VCLogOnInfo logOnInfo, string[] revisionIds,
    Action<string, Changeset, VersionControlServer> changesetAct,
    Action<string, Shelveset> shelvesetAct)
    {
      if (revisionIds == null || revisionIds.Length == 0)
      {
        throw new ArgumentException("Array must contain at least one element.", "revisionIds");
      }

      List<string> changesetIdList = new List<string>(revisionIds.Length);
      List<Tuple<string, VCShelveset>>
        shelvesetList = new List<Tuple<string, VCShelveset>>(1);

      // Ids that parse as shelvesets go to the shelveset list, except base shelveset ids, which
      // are dropped here. All other ids are treated as changeset numbers.
      foreach (string revisionId in revisionIds)
      {
        VCShelveset shelveset = VCShelveset.Parse(revisionId);
        if (shelveset != null)
        {
          if (!shelveset.IsBase)
          {
            shelvesetList.Add(Tuple.Create(revisionId, shelveset));
          }
        }
        else
        {
          changesetIdList.Add(revisionId);
        }
      }

      ExecuteRemoteCallInternal(logOnInfo, server =>
      {
        if (changesetIdList.Count > 0)
        {
          // The history range runs from the first listed changeset id to the last one. The
          // callback is therefore called for every changeset in that range that touches the remote
          // directory, not only for the listed ids.
          VersionSpec versionSpec1 = new ChangesetVersionSpec(changesetIdList[0]);
          VersionSpec versionSpec2 = new ChangesetVersionSpec(changesetIdList[changesetIdList.Count - 1]);
          foreach (
            Changeset changeset in
              server.QueryHistory(RepositoryInfo.RemoteDirectory,
                versionSpec2, 0, RecursionType.Full, null, versionSpec1, versionSpec2, int.MaxValue,
                true, true, false))
          {
            if (changesetAct != null)
            {
              // The id given to the callback is rebuilt from the changeset number, not taken from
              // the caller's string.
              changesetAct(changeset.ChangesetId.ToString(CultureInfo.CurrentCulture), changeset,
                server);
            }
          }
        }

        foreach (var tuple in shelvesetList)
        {
          // Shelveset changes
          string revisionId = tuple.Item1;
          VCShelveset shelveset1 = tuple.Item2;

          // An empty author matches shelvesets of that name from any owner, so one id can trigger
          // the callback several times.
          string shelvesetOwner = !string.IsNullOrEmpty(shelveset1.Author) ? shelveset1.Author : null;
          foreach (
            Shelveset shelveset in
              server.QueryShelvesets(shelveset1.Name, shelvesetOwner))
          {
            if (shelvesetAct != null)
            {
              shelvesetAct(revisionId, shelveset);
            }
          }
        }
      });
    }

    private bool ProceedNotSetRevisionSpecs(VCLogOnInfo logOnInfo, ref VCRevisionsFilter filter,
      ref VersionSpec parentVersionSpec, ref VersionSpec descendantVersionSpec)
    {
      // Non-empty parent and descendant ids are always treated as changeset numbers here.
      parentVersionSpec = string.IsNullOrEmpty(filter.ParentRevisionId)
        ? null
        : new ChangesetVersionSpec(filter.ParentRevisionId);

      descendantVersionSpec = string.IsNullOrEmpty(filter.DescendantRevisionId)
        ? null
        : new ChangesetVersionSpec(filter.DescendantRevisionId);
      // Dates are considered only when neither id is given. The filter passed by reference is
      // replaced with the adjusted copy, which callers then use for their own date checks.
      if (parentVersionSpec == null && descendantVersionSpec == null)
      {
        if (filter.StartDate.HasValue || filter.EndDate.HasValue)
        {
          filter = ProceedRevisionsFilter(logOnInfo, filter);
          if (filter == null)
          {
            return false;
          }

          // Date specs are built only when the adjusted filter still has no parent id; a missing
          // bound leaves its spec null.
          if (string.IsNullOrEmpty(filter.ParentRevisionId))
          {
            parentVersionSpec = filter.StartDate.HasValue ? CreateDateVersionSpec(filter.StartDate.Value) : null;
            descendantVersionSpec = filter.EndDate.HasValue ? CreateDateVersionSpec(filter.EndDate.Value) : null;
          }
        }
      }
      return true;
    }

    private void DisableCredentialsPrompt(TfsTeamProjectCollection tfsCollection)
    {
      // Collections without client credentials are left unchanged.
      if (tfsCollection.ClientCredentials == null)
      {
        return;
      }

      tfsCollection.ClientCredentials.PromptType = CredentialPromptType.DoNotPrompt;
    }
  }
}
