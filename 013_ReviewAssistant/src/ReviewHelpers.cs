/*
 * Keeps a shared commit counter in a database parameter and hands out incremented values, either
 * through a caller's context or through a short-lived one under a process-wide lock. Failures
 * become event-logged error results, with the SQL log attached when a database exception appears
 * anywhere in the exception chain. Other helpers stamp rows with the counter, filter rows by it,
 * build role lists from flags, and copy stored reviews into transfer models, filling only what is
 * still unset.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;

using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Data;

static class ReviewHelpers
{
  /// <summary>
  /// Serializes NextCounterValue calls within this process; CreateWithNextCounter does not take it.
  /// </summary>
  private static object CommitNumberLocker = new object();

  #region Generate new version

  /// <summary>
  /// Increments the counter through the caller's context and saves at once, so the returned
  /// ActivityContext carries a number already stored; any other pending changes in that context are
  /// saved with it.
  /// </summary>
  public static ActivityContext CreateWithNextCounter(ReviewAssistantContext context, DateTime operationTime)
  {
    int newVersion = 0;

    context.UpdateDatabaseParameter(Parameters.CommitNumber, cv =>
    {
      // A missing or non-numeric stored value leaves 0, so the first number handed out is 1; a
      // stored "41" becomes 42.
      int.TryParse(cv, out newVersion);
      newVersion++;

      return newVersion.ToString();
    });

    context.SaveChanges();

    return new ActivityContext(context, newVersion, operationTime);
  }

  public static int NextCounterValue()
  {
    int version = 0;

    lock (CommitNumberLocker)
    {
      // The context exists only for this update and is disposed inside the lock, so the save
      // completes before another caller in this process reads the value.
      using (ReviewAssistantContext context = ReviewAssistantContext.Create())
      {
        context.UpdateDatabaseParameter(Parameters.CommitNumber, cv =>
        {
          int.TryParse(cv, out version);
          version++;

          return version.ToString();
        });

        context.SaveChanges();
      }
    }

    return version;
  }

  #endregion

  #region Error processing

  public static OperationResult CreateErrorResult(ReviewAssistantContext context, string message, Exception exception, DateTime operationTime)
  {
    return BuildErrorResult(context, message, exception, operationTime, null);
  }

  public static OperationResult BuildErrorResult(ReviewAssistantContext context, string message, Exception exception, DateTime operationTime, string details)
  {
    // An OperationResultException already carries its result, so that result is logged in brief
    // and returned unchanged, ignoring message, details and operation time.
    OperationResultException resultException = exception as OperationResultException;
    if (resultException != null)
    {
      EventLogger.WriteEntry(resultException.OperationResult.GetBriefText(), EventLogEntryType.Error);
      return resultException.OperationResult;
    }

    // The text holds the message, the current time, an optional details line and the exception
    // info, each on its own line.
    string text = string.Format("{0}\r\nTime: {1}\r\n{2}{3}",
      message,
      DateTime.Now,
      string.IsNullOrEmpty(details) ? string.Empty : details + "\r\n",
      ExceptionInfoGenerator.GetExceptionInfo(exception));

    if (context != null)
    {
      bool isDatabaseError = false;

      // Walks the whole inner-exception chain, so a DbException wrapped by other exceptions still
      // counts as a database error.
      for (Exception current = exception; current != null; current = current.InnerException)
      {
        if (current is DbException || current is DataException)
        {
          isDatabaseError = true;
          break;
        }
      }

      if (isDatabaseError)
      {
        // Reading the SQL log is best effort: if it fails, the text is logged without it rather
        // than losing the original error, and clearing it keeps the next error from repeating
        // these statements.
        try
        {
          text = string.Format("{0}\r\nSQL log:\r\n{1}", text, context.SqlLog.ToString());
          context.SqlLog.Clear();
        }
        catch (Exception)
        {
        }
      }
    }

    EventLogger.WriteEntry(text, EventLogEntryType.Error);

    return new OperationResult(OperationResultStatus.Error, text, operationTime);
  }

  #endregion

  #region Data to Model convertation

  /// <summary>
  /// Merges an edition's status into the running revision status: NotChecked takes any new value,
  /// Checked moves only to ResolvedProblems, HaveProblems moves to Checked or ResolvedProblems, and
  /// ResolvedProblems never changes. For example, HaveProblems with an Archive edition gives
  /// ResolvedProblems, while Checked with a Revision edition stays Checked.
  /// </summary>
  private static RevisionStatus UpdateRevisionStatus(RevisionStatus status, ReviewStatus editionStatus)
  {
    RevisionStatus newStatus = ToRevisionStatus(editionStatus);

    if (status == RevisionStatus.NotChecked)
      return newStatus;

    if (status == RevisionStatus.Checked)
    {
      if (newStatus == RevisionStatus.ResolvedProblems)
        status = newStatus;
    }
    else if (status == RevisionStatus.HaveProblems)
    {
      if (newStatus == RevisionStatus.Checked || newStatus == RevisionStatus.ResolvedProblems)
        status = newStatus;
    }

    return status;
  }

  private static RevisionStatus ToRevisionStatus(ReviewStatus status)
  {
    switch (status)
    {
      case ReviewStatus.Pending:
        return RevisionStatus.NotChecked;

      case ReviewStatus.ReworkNeeded:
        return RevisionStatus.HaveProblems;
      
      case ReviewStatus.Closed:
        return RevisionStatus.ResolvedProblems;
      
      case ReviewStatus.Accepted:
        return RevisionStatus.Checked;
      
      // Unlisted review statuses count as NotChecked.
      default:
        return RevisionStatus.NotChecked;
    }
  }

  /// <summary>
  /// Returns the first item whose key was already seen, so keys a, b, a return the third item;
  /// filter returns true for items to skip, and null comes back when every key is distinct. A null
  /// key makes the dictionary throw.
  /// </summary>
  public static T FindFirstDuplicate<T, V>(IEnumerable<T> items, Converter<T, V> comparer, Predicate<T> filter)
    where T : class
  {
    var hash = new Dictionary<V, object>();
    foreach (T item in items)
    {
      if (filter(item))
        continue;

      V key = comparer(item);

      if (hash.ContainsKey(key))
        return item;

      hash.Add(key, null);
    }

    return null;
  }

  public static int GetStoredCounter(ReviewAssistantContext context)
  {
    int version;
    // An unset or unparsable counter reads as 0.
    int.TryParse(context.GetDatabaseParameter(Parameters.CommitNumber), out version);

    return version;
  }

  public static void ApplyRowInfo(ActivityContext version, IRowInfoDataModel model)
  {
    int versionNumber = version.Version;

    DateTime operationTime = version.OperationTime;
    DateTime created = model.RowInfo.Created;

    // Year 1 means Created was never set, so a new row takes the operation time as its creation
    // time; modification time and version are always replaced with the current operation's values.
    if (created.Year == 1)
      created = operationTime;

    model.RowInfo = new RowInfo(created, operationTime, versionNumber);
  }

  public static bool IsVersionAfter(IRowInfoDataModel model, DataFilter filter)
  {
    // A negative filter version turns filtering off; otherwise only strictly newer rows pass, so
    // with filter 10 a row at 10 is left out and one at 11 is kept.
    return filter.Version < 0 || model.RowInfo.Version > filter.Version;
  }

  public static List<CommentRole> BuildCommentRoles(bool fGeneral, bool fLetters, bool fDebug, bool fRevisions)
  {
    var roles = new List<CommentRole>();

    if (fGeneral)
      roles.Add(CommentRole.General);

    if (fLetters)
      roles.Add(CommentRole.Letter);

    if (fDebug)
      roles.Add(CommentRole.Debug);

    if (fRevisions)
      roles.Add(CommentRole.Revision);

    return roles;
  }

  public static List<ReviewRole> BuildReviewRoles(bool fAuthor, bool fMember, bool fSubscribed, bool fModerator, bool fAnonymous, bool fOpened, bool fClosed)
  {
    var roles = new List<ReviewRole>();

    if (fAuthor)
      roles.Add(ReviewRole.Author);

    if (fMember)
      roles.Add(ReviewRole.Member);

    if (fSubscribed)
      roles.Add(ReviewRole.Subscriber);

    if (fModerator)
      roles.Add(ReviewRole.Moderator);

    if (fAnonymous)
      roles.Add(ReviewRole.Anonymous);

    if (fOpened)
      roles.Add(ReviewRole.AuthorOpened);

    if (fClosed)
      roles.Add(ReviewRole.AuthorClosed);

    return roles;
  }

  public static void MapReviewPeople(ReviewInfo review, Devart.ReviewAssistant.Data.Review details)
  {
    // Only unset arrays are filled, so values already on the review are kept.
    if (review.Reviewers == null)
      review.Reviewers = Array.ConvertAll(details.Reviewers.ToArray(), item => ToReviewer(item));

    if (review.Assignees == null)
      review.Assignees = Array.ConvertAll(details.Assignees.ToArray(), item => ToReviewAssignee(item));

    if (review.Watchers == null)
      review.Watchers = Array.ConvertAll(details.Watchers.ToArray(), item => ToWatcher(item));
  }

  public static void MapReviewRepositories(ReviewInfo review, IEnumerable<Devart.ReviewAssistant.Data.ReviewRepository> repositories)
  {
    // Flattens repositories, their editions that are not deleted, and those editions' files into
    // three separate arrays, so files of deleted editions are skipped too. A null repository list
    // yields three empty arrays, and nothing is touched once Repositories is set.
    if (review.Repositories == null)
    {
      var repoItems = new List<Devart.ReviewAssistant.Models.ReviewRepository>();
      var editionItems = new List<Devart.ReviewAssistant.Models.ReviewEdition>();
      var itemItems = new List<Devart.ReviewAssistant.Models.FileItem>();

      if (repositories != null)
      {
        foreach (Devart.ReviewAssistant.Data.ReviewRepository repositoryItem in repositories)
        {
          repoItems.Add(ModelMapper.ToReviewRepositoryModel(repositoryItem));

          foreach (Devart.ReviewAssistant.Data.ReviewEdition editionItem in repositoryItem.Editions.Where(item => !item.IsDeleted))
          {
            editionItems.Add(ModelMapper.ToReviewEditionModel(editionItem));

            foreach (Devart.ReviewAssistant.Data.FileItem fileItem in editionItem.FileItems)
            {
              itemItems.Add(ModelMapper.ToFileItemModel(fileItem));
            }
          }
        }
      }

      review.Repositories = repoItems.ToArray();
      review.Editions = editionItems.ToArray();
      review.FileItems = itemItems.ToArray();
    }
  }

  public static void MapReview(ReviewInfo review, Devart.ReviewAssistant.Data.Review details)
  {
    MapReviewPeople(review, details);
    MapReviewRepositories(review, details.Repositories);
  }

  private static Devart.ReviewAssistant.Models.Reviewer ToReviewer(Devart.ReviewAssistant.Data.Reviewer r)
  {
    return ModelMapper.ToReviewerModel(r);
  }

  private static Devart.ReviewAssistant.Models.ReviewAssignee ToReviewAssignee(Devart.ReviewAssistant.Data.ReviewAssignee ra)
  {
    return ModelMapper.ToReviewAssigneeModel(ra);
  }

  private static Devart.ReviewAssistant.Models.Watcher ToWatcher(Devart.ReviewAssistant.Data.Watcher w)
  {
    return ModelMapper.ToWatcherModel(w);
  }

  #endregion
}
