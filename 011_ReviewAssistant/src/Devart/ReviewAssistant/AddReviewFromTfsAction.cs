/*
 * Builds a new review from version control revisions linked to a document whose path a subclass
 * supplies. CreateReviewInstance runs under a wait cursor: it finds the active project's TFS
 * repository matching the host and directory from GetRepositoryInfo, collects revision ids and
 * authors from the revision provider, guesses assignees from the authors, and then creates one
 * repository link with a first edition whose file items come from the changes in those revisions.
 * It returns null when a step yields nothing or fails, throws InvalidOperationException when no
 * repository matches or a work item has no revisions, and shows a message for version control
 * errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Windows;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;
using Devart.ReviewAssistant.VersionControl;
using Devart.ReviewAssistant.View;
using Devart.ReviewAssistant.WorkItems;

namespace Devart.ReviewAssistant {
  abstract class AddReviewFromTfsAction: AddReviewAction {
    protected AddReviewFromTfsAction(IServiceProvider serviceProvider) : base(serviceProvider) {
    }

    protected abstract string DocumentPath {
      get;
    }

    protected abstract string VersionHistoryGuid {
      get;
    }

    /// <summary>
    /// Virtual so a subclass can supply other repository info; by default the active repository
    /// info of the TFS revision provider is used.
    /// </summary>
    protected virtual RepositoryInfo GetRepositoryInfo() {
      return Common.GlobalServiceProvider.GetService<ITfsRevisionProvider>().ActiveRepositoryInfo;
    }

    protected sealed override Review CreateReviewInstance() {
      return DialogHelper.PerformWithWaitCursor(delegate() {
        try {
          var review = base.CreateReviewInstance();
          var revisionProv = Common.GlobalServiceProvider.GetService<ITfsRevisionProvider>();
          var defRepInfo = this.GetRepositoryInfo();
          if (defRepInfo == null)
            return null;
          // Trailing slashes are trimmed on both sides, so "host/" and "host" compare equal, and
          // the comparison ignores case.
          var hostUri = defRepInfo.Host.TrimEnd('/');
          Repository repository = null;
          foreach (var project in AccessHelper.AllActiveProjects()) {
            // Ordered by descending remote directory length, so the most specific repository of a
            // project is tried first.
            var repositories = from repo in project.Repositories
                               where repo.Info.Type == RepositoryType.TFS &&
                                    !repo.IsDeleted
                               orderby repo.Info.RemoteDirectory.Length descending
                               select repo;
            foreach (var repo in repositories) {
              if (repo.Info.Host.TrimEnd('/').Equals(hostUri, StringComparison.OrdinalIgnoreCase)) {
                // Every host match is kept, but the loop breaks early only on a directory match or
                // when no default directory is given; otherwise the last host match, the one with
                // the shortest directory, remains.
                repository = repo;
                if (String.IsNullOrEmpty(defRepInfo.RemoteDirectory) ||
                   IsSourceControlDirectoryEqual(repo.Info.RemoteDirectory, defRepInfo.RemoteDirectory))
                  break;
              }
            }
            // The first project with any host match wins; later projects are not searched.
            if (repository != null)
              break;
          }
          var project1 = Storage.Instance.CurrentProject;
          // No matching repository fails with a message naming the current project, or an empty
          // name when there is none.
          if (repository == null) {
            throw new InvalidOperationException(
              String.Format(CultureInfo.CurrentCulture, Resources.Strings.OperationNotAvailable, project1?.Name ?? string.Empty, defRepInfo.Host)
            );
          }

          if (project1 == null)
            return null;

          var revisions = revisionProv.GetRevisions(this.DocumentPath);
          var wi = revisionProv.GetWorkItemFromDocument(this.DocumentPath);
          // A work item supplies the title; a work item with no revisions fails rather than
          // producing a review with nothing in it.
          if (wi != null) {
            review.Title = wi.Title;
            if (revisions.Length == 0) {
              throw new InvalidOperationException(
                String.Format(CultureInfo.CurrentCulture, Resources.Strings.NoDiscussionsAssociated, wi)
              );
            }
          }

          string[] revs = new string[revisions.Length];
          List<string> authors = new List<string>();
          // Authors are deduplicated in first-seen order, so revisions by A, B, A give [A, B]; the
          // first non-blank description becomes the title only while the title is still empty.
          for (int i = 0; i < revisions.Length; i++) {
            revs[i] = revisions[i].Id;
            string author = revisions[i].Author;
            if (!String.IsNullOrEmpty(author) && !authors.Contains(author))
              authors.Add(author);
            if (!String.IsNullOrWhiteSpace(revisions[i].Description) && String.IsNullOrEmpty(review.Title))
              review.Title = revisions[i].Description;
          }

          List<User> assignees = UserHelper.GuessUsers(project1, authors, false);
          // Existing assignees are replaced only when at least one user was guessed; finally keeps
          // EndUpdate paired with BeginUpdate even if adding fails.
          if (assignees.Count > 0) {
            ReviewAssigneeCollection coll = review.Assignees;
            coll.BeginUpdate();
            try {
              coll.Clear();
              foreach (User user in assignees) {
                ReviewAssignee ra = new ReviewAssignee {
                  Id = GuidHelper.NewGuid(),
                  Review = review,
                  User = user
                };
                coll.Add(ra);
              }
            }
            finally {
              coll.EndUpdate();
            }
          }

          ReviewRepository rep = new ReviewRepository {
            Id = GuidHelper.NewGuid(),
            Review = review,
            RowInfo = RowInfo.Now
          };
          // First edition, numbered 1, holding every collected revision id.
          ReviewEdition edition = new ReviewEdition {
            EditionNo = 1,
            Id = GuidHelper.NewGuid(),
            ReviewRepository = rep,
            Revisions = new RevisionSet(revs),
            RowInfo = RowInfo.Now
          };
          rep.Repository = repository;
          rep.Editions.Add(edition);

          // The using block disposes the connection on every exit, including the early null
          // returns.
          using (VCConnection conn = VCConnectionFactory.CreateConnection(repository)) {
            VCRevisionChange[] changes;

            var repChanges = conn.GetChanges(revs);
            if (repChanges.ResultType != VCOperationResultType.Success) {
              return null;
            }
            changes = repChanges.Value;
            if (changes == null || changes.Length == 0) {
              return null;
            }

            var parentRevId = conn.GetParentRevisionId(edition.Revisions.FirstRevision);
            if (parentRevId.ResultType != VCOperationResultType.Success) {
              return null;
            }
            // The base revision is the parent of the set's first revision.
            edition.BaseRevision = parentRevId.Value;

            foreach (var change in changes) {
              edition.FileItems.Add(new FileItem {
                Id = GuidHelper.NewGuid(),
                ReviewEdition = edition,
                Operation = change.ChangeType,
                RelativePath = change.RelativeFilePath,
                OldRelativePath = change.OldRelativeFilePath,
                RowInfo = RowInfo.Now
              });
            }
          }

          // The repository link is attached only after all version control checks succeed.
          review.Repositories.Add(rep);
          return review;
        }
        catch (VCException e) {
          MessageWindow.Show(Resources.Strings.OperationFailed, MessageIconType.Error, e.Message, MessageBoxButton.OK);
          return null;
        }
      });
    }

    private bool IsSourceControlDirectoryEqual(string directory, string defaultDirectory) {
      directory = directory.TrimEnd('/').ToLowerInvariant();
      defaultDirectory = defaultDirectory.TrimEnd('/').ToLowerInvariant();
      // Case-insensitive prefix test after trimming trailing slashes: repository "$/Proj" matches
      // default "$/proj/Main/".
      return defaultDirectory.StartsWith(directory, StringComparison.Ordinal);
    }
  }//AddReviewFromTfsAction
}//ns
