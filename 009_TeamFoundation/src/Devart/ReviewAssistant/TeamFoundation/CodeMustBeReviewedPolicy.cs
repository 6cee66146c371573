/*
 * Implements a Team Foundation check-in policy that fails a check-in unless the checked files
 * match a cached review that is closed. Evaluate hashes the checked pending changes, looks them up
 * in ReviewCache and asks Storage for the review status. When nothing matches, it reports either a
 * not-integrated or a not-in-project failure. Activate reacts to a failure: for an open review it
 * navigates to that review. For a not-integrated failure it waits for Storage authentication,
 * picks the repository that covers the most checked files, switches the project filter if needed,
 * then shelves the changes and starts a review from the shelveset.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using System.Xml.Serialization;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;
using Devart.ReviewAssistant.View;
using Devart.ReviewAssistant.VersionControl;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.VisualStudio.Shell.Interop;

namespace Devart.ReviewAssistant.TeamFoundation
{
  /// <summary>
  /// Check-in policy that ensures that code has been reviewed and approved before it is checked in.
  /// </summary>
  [Serializable]
  public class CodeMustBeReviewedPolicy : PolicyBase
  {
    /// <summary>
    /// Shared by all policy instances; while it is true, Evaluate returns no failures at once.
    /// Evaluate sets it on entry, and a callback queued at application-idle priority clears it, so
    /// repeated evaluations before the UI goes idle are skipped.
    /// </summary>
    private static bool _isEvaluationSuspended;
    /// <summary>
    /// Set after CreateReview shelves the changes and runs the review action. Until the next
    /// Evaluate clears it, Activate shows a warning instead of creating another review.
    /// </summary>
    private bool _isAlreadyActivated;
    /// <summary>
    /// Repository chosen by Activate while the project filter is being switched.
    /// OnStorageUpdatedForNewReview consumes it and resets it to null.
    /// </summary>
    private Guid? _repositoryIdForNewReview;

    public CodeMustBeReviewedPolicy()
    {
    }

    public override bool CanEdit
    {
      get { return false; }
    }

    public override string Description
    {
      get { return ResourceAccessor.CodeMustBeReviewedPolicyDescription(); }
    }

    public override string InstallationInstructions
    {
      get { return ResourceAccessor.CodeMustBeReviewedPolicyInstallationInstructions(); }
    }

    public override string Type
    {
      get { return ResourceAccessor.CodeMustBeReviewedPolicyType(); }
    }

    public override string TypeDescription
    {
      get { return ResourceAccessor.CodeMustBeReviewedPolicyTypeDescription(); }
    }

    /// <summary>
    /// Compares the failure message ordinally against the resource strings Evaluate uses, so the
    /// branch depends on those exact texts. For a not-approved failure it rehashes the checked
    /// files and opens the matching cached review; if no entry matches, nothing happens. For a
    /// not-integrated failure with Storage unauthenticated or mid-update, it subscribes
    /// OnStorageUpdated and, if unauthenticated, starts a data load. Review creation is then
    /// deferred to that handler.
    /// </summary>
    public override void Activate(PolicyFailure failure)
    {
      if (failure == null)
        throw new ArgumentNullException("failure");

      if (failure.Message.Equals(ResourceAccessor.CodeMustBeReviewedPolicyMessageNotApproved(), StringComparison.Ordinal))
      {
        var selectedFiles = new Dictionary<string, byte[]>();
        GetSelectedFiles(selectedFiles, this.PendingCheckin.PendingChanges.CheckedPendingChanges);
        var key = ReviewCache.Find(i => i.FilesEquals(selectedFiles));

        if (key != null)
        {
          ReviewUriHandler.NavigateToUri(new Uri(ReviewUriHandler.GetReviewUri(key.ReviewNumericId, key.ProjectId.ToString())));
          return;
        }
      }
      else if (failure.Message.Equals(ResourceAccessor.CodeMustBeReviewedPolicyMessageNotIntegrated(), StringComparison.Ordinal))
      {
        if (_isAlreadyActivated)
        {
          MessageWindow.Show(ResourceAccessor.CodeMustBeReviewedPolicyAlreadyActivated(), MessageIconType.Warning);
          return;
        }
        if (!Storage.Instance.IsAuthenticated || Storage.Instance.IsInUpdate)
        {
          // The handler removes itself on its first call, so Activate runs once per subscription.
          Storage.Instance.Updated.AddHandler(this, OnStorageUpdated);
          if (!Storage.Instance.IsAuthenticated)
          {
            Storage.Instance.GetData(false);
          }
          return;
        }
        Activate();
      }
    }

    public override void DisplayHelp(PolicyFailure failure)
    {
      // Opens a fixed help page through the shell, whatever failure is passed.
      Process.Start("http://www.devart.com/code-review-assistant/help/using-builds.html#Policy");
    }

    public override bool Edit(IPolicyEditArgs policyEditArgs)
    {
      return true;
    }

    /// <summary>
    /// Returns an empty array when there is nothing to enforce: evaluation is suspended, no file
    /// hashes were collected, or the matched review is closed. A matched review not yet marked
    /// closed is rechecked through Storage. Any of the three closed filter types marks the cache
    /// entry closed and flushes the cache, so later evaluations skip the status query.
    /// </summary>
    public override PolicyFailure[] Evaluate()
    {
      // Cleared on every evaluation, so a later Activate may create a review again.
      _isAlreadyActivated = false;
      if (_isEvaluationSuspended)
        return new PolicyFailure[0];
      _isEvaluationSuspended = true;
      SafeInvoker.BeginInvoke(new Action(() => _isEvaluationSuspended = false), DispatcherPriority.ApplicationIdle);

      // TryAuthenticate may block the calling thread for up to 600 sleeps of 100 ms, about 60
      // seconds, when that thread has no dispatcher.
      if (!TryAuthenticate())
        return new[] { new PolicyFailure(ResourceAccessor.CodeMustBeReviewedPolicyMessageNotInstalled(), this) };

      var dictionary = new Dictionary<string, byte[]>();
      GetSelectedFiles(dictionary, this.PendingCheckin.PendingChanges.CheckedPendingChanges);
      if (dictionary.Count == 0)
      {
        return new PolicyFailure[0];
      }
      var key = ReviewCache.Find(i => i.FilesEquals(dictionary));
      if (key != null)
      {
        if (!key.IsClosed)
        {
          var statusData = Storage.Instance.GetReviewStatus(key.ProjectId.ToString(), key.ReviewNumericId, 0);
          if (statusData.FilterType == DataFilterType.AllClosed || statusData.FilterType == DataFilterType.RecentlyClosed || statusData.FilterType == DataFilterType.MyClosed)
          {
            key.IsClosed = true;
            ReviewCache.Flush();
          }
          else
          {
            return new[] { new PolicyFailure(ResourceAccessor.CodeMustBeReviewedPolicyMessageNotApproved(), this) };
          }
        }
        return new PolicyFailure[0];
      }
      // With no review match, the message is not-integrated when any project has a non-deleted
      // repository, and not-in-project otherwise. Only the not-integrated message lets Activate
      // create a review.
      var message = Storage.Instance.Projects.Items.Any(i => i.Repositories.Any(j => !j.IsDeleted)) ? ResourceAccessor.CodeMustBeReviewedPolicyMessageNotIntegrated() : ResourceAccessor.CodeMustBeReviewedPolicyMessageNotInProject();
      return new[] { new PolicyFailure(message, this) };
    }

    /// <summary>
    /// Collects the local paths of checked file changes that are not deletions and have a local
    /// path. ReviewCache then fills the dictionary with their hashes keyed by path.
    /// </summary>
    private static void GetSelectedFiles(Dictionary<string, byte[]> selectedFiles, PendingChange[] selectedChanges)
    {
      var selectedFilePaths = selectedChanges.Where(i => i.ItemType == ItemType.File && i.ChangeType != ChangeType.Delete && !String.IsNullOrEmpty(i.LocalItem)).Select(i => i.LocalItem).ToArray();
      ReviewCache.FillFileHashes(selectedFiles, selectedFilePaths);
    }

    /// <summary>
    /// Returns true as soon as a target path is missing from source, or its bytes differ in length
    /// or in any position; paths present only in source are not examined. Example: target {a:[1,2]}
    /// against source {a:[1,3]} returns true at index 1.
    /// </summary>
    internal static bool IsChanged(Dictionary<string, byte[]> source, Dictionary<string, byte[]> target)
    {
      foreach (var pair in target)
      {
        var path = pair.Key;
        var bytes1 = pair.Value;
        byte[] bytes2;
        if (!source.TryGetValue(path, out bytes2))
          return true;
        if (bytes2.Length != bytes1.Length)
          return true;
        for (var index = 0; index < bytes2.Length; ++index)
        {
          if (bytes2[index] != bytes1[index])
            return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Counts checked file changes per TFS repository of the project; a read-only project yields an
    /// empty result. Repositories are visited longest remote directory first, and RemoveAll takes
    /// each matched change out of the list. A change under nested directories is therefore counted
    /// once, for the deepest one. Example: with $/A and $/A/B, a change at $/A/B/x.cs counts for
    /// $/A/B.
    /// </summary>
    private Dictionary<Repository, int> GetFilesCountByRepository(Project project)
    {
      var result = new Dictionary<Repository, int>();
      if (project.IsReadOnly)
        return result;
      var changes = this.PendingCheckin.PendingChanges.CheckedPendingChanges.Where(change => change.ItemType == ItemType.File && !String.IsNullOrEmpty(change.ServerItem) && !String.IsNullOrEmpty(change.LocalItem)).ToList();
      var collection = project.Repositories.Where(repo => !repo.IsDeleted && repo.Info.Type == RepositoryType.TFS && !String.IsNullOrEmpty(repo.Info.RemoteDirectory) && !String.IsNullOrEmpty(repo.WorkingDirectory)).OrderByDescending(repo => repo.Info.RemoteDirectory.Length);
      foreach (var repository1 in collection)
      {
        var repository = repository1;
        var count = changes.RemoveAll(change => PathHelper.IsPathInDirectory(change.ServerItem, repository.Info.RemoteDirectory));
        if (count > 0)
        {
          result.Add(repository, count);
        }
      }
      return result;
    }

    /// <summary>
    /// Picks the project whose repositories cover the most checked files, then the repository with
    /// the highest count inside it. A project must strictly exceed the previous best, so on a tie
    /// the earlier project is kept. Returns null when no file is covered.
    /// </summary>
    private Repository GetReviewRepository()
    {
      Repository repository = null;
      var countOfMax = 0;
      foreach (var project in Storage.Instance.Projects.Items)
      {
        var dictionary = GetFilesCountByRepository(project);
        var val1 = dictionary.Values.Sum();
        if (val1 <= countOfMax)
          continue;
        countOfMax = val1;
        // First() is reached only when the sum is above zero, so the dictionary is not empty here.
        // Aggregate keeps the current pair on equal counts, so the first of tied repositories
        // wins.
        repository = dictionary.Aggregate(dictionary.First(), (pair, pair2) => pair2.Value > pair.Value ? pair2 : pair).Key;
      }
      return repository;
    }

    #region Review creation

    /// <summary>
    /// Looks the project and repository up again by id, because either may have been deleted since
    /// selection. A missing or deleted project, or a missing repository, shows a warning.
    /// </summary>
    private void CreateReview(Guid projectId, Guid repositoryId)
    {
      Repository repository = null;
      var key = Storage.Instance.Projects.GetItemById(projectId);
      if (key != null && !key.IsDeleted)
      {
        repository = key.Repositories.Find(repo => repo.Id == repositoryId);
      }
      if (repository == null)
      {
        MessageWindow.Show(ResourceAccessor.CodeMustBeReviewedPolicyMessageCannotCreateReview(), MessageIconType.Warning);
        return;
      }
      var workspace = this.PendingCheckin.PendingChanges.Workspace;
      var changes = this.PendingCheckin.PendingChanges.CheckedPendingChanges;
      // Each checked file change is expressed relative to the chosen repository's remote
      // directory. SplitByRepositories then distributes the changes among the project's
      // non-deleted TFS repositories, and each repository id is resolved back to its object.
      var collection = changes.Where(c => c.ItemType == ItemType.File && !String.IsNullOrEmpty(c.ServerItem)).Select(c => TfsConnection.GetChange(repository.Info.RemoteDirectory, c.ServerItem, c.ChangeType));
      var changeSet = new VCRevisionChangeSet(new List<VCRevision>(), collection.ToList());
      var list = key.Repositories.Where(repo => !repo.IsDeleted && repo.Info.Type == RepositoryType.TFS).ToList();
      var dictionary = changeSet.SplitByRepositories(repository.Id, list).ToDictionary(pair => key.Repositories.Find(repo => repo.Id == pair.Key), pair => pair.Value);
      // The shelveset name carries a millisecond timestamp in invariant culture, and the shelveset
      // takes the workspace owner and the checked work items.
      var shelveset = new Shelveset(workspace.VersionControlServer, "Review Assistant autoname: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff", CultureInfo.InvariantCulture), workspace.OwnerName);
      shelveset.WorkItemInfo = this.PendingCheckin.WorkItems.CheckedWorkItems;
      var action = new ShelvesetReviewAction(dictionary, shelveset);
      // Only an enabled action records the repositories in ReviewCache, shelves the changes with
      // Move, which takes them out of the workspace's pending changes, and then executes. The
      // shelveset is therefore in place before the action runs.
      if (action.Enabled)
      {
        ReviewCache.AddResolvedInPolicyRepositories(dictionary.Keys.Select(repo => repo.Id));
        workspace.Shelve(shelveset, changes, ShelvingOptions.Move);
        action.Execute();
        _isAlreadyActivated = true;
        return;
      }
      MessageWindow.Show(ResourceAccessor.CodeMustBeReviewedPolicyMessageReviewNotCreated(), MessageIconType.Warning);
    }

    /// <summary>
    /// Creates the review at once when the project filter already shows all projects or the chosen
    /// one. Otherwise it subscribes a one-shot handler, stores the repository id and switches the
    /// filter between BeginUpdate and EndUpdate. The handler is subscribed before EndUpdate applies
    /// the change.
    /// </summary>
    private void Activate()
    {
      if (!Storage.Instance.IsAuthenticated)
      {
        MessageWindow.Show(ResourceAccessor.CodeMustBeReviewedPolicyMessageNotInstalled(), MessageIconType.Warning);
        return;
      }
      var repository = GetReviewRepository();
      if (repository == null)
      {
        MessageWindow.Show(ResourceAccessor.CodeMustBeReviewedPolicyMessageCannotCreateReview(), MessageIconType.Warning);
        return;
      }
      var filterOptions = ReviewAssistantOptions.Instance.FilterOptions;
      var projectId = repository.ProjectId;
      var repositoryId = repository.Id;
      if (filterOptions.ProjectFilter.FilterType == ProjectFilterType.All || filterOptions.ProjectFilter.ProjectId == projectId)
      {
        CreateReview(projectId, repositoryId);
        return;
      }
      Storage.Instance.Updated.AddHandler(this, OnStorageUpdatedForNewReview);
      filterOptions.BeginUpdate();
      try
      {
        _repositoryIdForNewReview = repositoryId;
        filterOptions.ProjectFilter = new ProjectFilter(projectId);
      }
      finally
      {
        filterOptions.EndUpdate();
      }
    }

    #endregion

    #region Authentication

    /// <summary>
    /// Loads a shell package by id through the pending check-in's service provider. Only when that
    /// load returns 0 with a package does it start a data load if unauthenticated and report
    /// Storage's authentication state; any other outcome returns false.
    /// </summary>
    private bool TryAuthenticate()
    {
      var num = 0;
      var result = false;
      var tfPackage = (IVsShell)((IServiceProvider)this.PendingCheckin).GetService(typeof(IVsShell));
      if (tfPackage != null)
      {
        var rguidPackage = new Guid("4d9ec06f-fc2e-4f20-874e-12e3eb4e1099");
        IVsPackage package;
        if (tfPackage.LoadPackage(ref rguidPackage, out package) == 0 && package != null)
        {
          if (!Storage.Instance.IsAuthenticated)
          {
            Storage.Instance.GetData(false);
          }
          // The sync ends on the UI thread (SafeInvoker), so only another thread may wait for it here.
          while (Storage.Instance.IsInUpdate && num < 600 && Dispatcher.FromThread(Thread.CurrentThread) == null)
          {
            Thread.Sleep(100);
            ++num;
          }
          result = Storage.Instance.IsAuthenticated;
        }
      }
      return result;
    }

    #endregion

    #region Navigation

    /// <summary>
    /// Maps checked changes by server path normalized to backslashes and upper case. For every file
    /// of each TFS review repository with a working directory, it builds the absolute server path
    /// the same way and collects the matching local paths without duplicates.
    /// </summary>
    private string[] GetRelativeFilePaths(Review review, PendingChange[] changes)
    {
      var dictionary1 = changes.ToDictionary(change => change.ServerItem.Replace('/', '\\').ToUpperInvariant(), change => change.LocalItem);
      var hashSet = new HashSet<string>();
      foreach (var reviewRepository in review.Repositories)
      {
        if (reviewRepository.Repository.Info.Type == RepositoryType.TFS && !String.IsNullOrEmpty(reviewRepository.Repository.WorkingDirectory))
        {
          var setTfsDirectory = reviewRepository.Repository.Info.RemoteDirectory.Replace('/', '\\');
          foreach (var edition in reviewRepository.Editions)
          {
            foreach (var fileItem in edition.FileItems)
            {
              string str = null;
              var key = PathHelper.GetAbsolutePath(setTfsDirectory, fileItem.RelativePath).ToUpperInvariant();
              
              if (dictionary1.TryGetValue(key, out str))
              {
                hashSet.Add(str);
              }
            }
          }
        }
      }
      return hashSet.ToArray();
    }

    #endregion

    #region Storage eventhandlers

    /// <summary>
    /// Removes itself first so it runs once. It creates the review only if a repository id is
    /// pending and the filter now names a specific project, using Storage's current project; it
    /// then clears the pending id.
    /// </summary>
    private void OnStorageUpdatedForNewReview(object sender, StorageChangeEventArgs e)
    {
      Storage.Instance.Updated.RemoveHandler(this, OnStorageUpdatedForNewReview);
      if (_repositoryIdForNewReview.HasValue && ReviewAssistantOptions.Instance.FilterOptions.ProjectFilter.FilterType == ProjectFilterType.Specified)
      {
        CreateReview(Storage.Instance.CurrentProject.Id, _repositoryIdForNewReview.Value);
      }
      _repositoryIdForNewReview = null;
    }

    /// <summary>
    /// One-shot handler registered by the public Activate. It retries the creation path once
    /// Storage finishes updating, and Activate checks authentication again.
    /// </summary>
    private void OnStorageUpdated(object sender, StorageChangeEventArgs e)
    {
      Storage.Instance.Updated.RemoveHandler(this, OnStorageUpdated);
      Activate();
    }

    #endregion
  }
}
