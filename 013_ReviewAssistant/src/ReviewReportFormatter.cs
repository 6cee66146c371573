/*
 * Builds the text for a code review details report: revision lists, status wording, reviewer and
 * assignee names, line ranges, and links to repository folders and diff pages. AddReviewEditions
 * appends each edition's revisions to a repository row through GetRevisionStrings. The other
 * helpers each turn one review value into a display string and share no state.
 */
using System;
using System.Collections.Generic;
using Devart.ReviewAssistant;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Data;
using Devart.ReviewAssistant.Models;
using System.Linq;
using System.IO;
using Devart.ReviewAssistant.Common;

/// <inheritdoc />
internal sealed class ReviewReportFormatter : ReportGenerator {

    /// <summary>
    /// Answers false to the base generator's role-filter query for this report.
    /// </summary>
    protected override bool UseRoleFilter() {
        return false;
    }

    private void AddReviewEditions(CodeReviewDetailsReportDataSet.RepositoriesRow repositoryRow, ReviewRepository repository) {
        foreach (var edition in repository.Editions) {
            // The separator is added only once the field holds text, so editions "r1; r2" then
            // "r3" give "r1; r2; r3" with no leading "; ".
            if (!string.IsNullOrEmpty(repositoryRow.Revisions))
                repositoryRow.Revisions += "; ";
            repositoryRow.Revisions += GetRevisionStrings(edition.RevisionsEx);
        }
    }

    private string GetRevisionWebUri(RepositoryInfo repositoryInfo) {
        string host = repositoryInfo.Host;
        string directory = null;
        // Only Svn and Tfs contribute a directory; CvsStandalone links to the host alone, and any
        // other type yields an empty link.
        switch (repositoryInfo.Type) {
            case RepositoryType.SVN:
                directory = repositoryInfo.RemoteDirectory;
                if (directory != null)
                    directory = directory.TrimStart(new char[] { '$' });
                break;

            case RepositoryType.TFS:
                directory = repositoryInfo.RemoteDirectory;
                break;

            case RepositoryType.Perforce:
                break;

            default:
                return string.Empty;
        }
        host = host ?? string.Empty;
        directory = directory ?? string.Empty;

        return host.TrimEnd(new char[] { '/' }) + "/" + directory.TrimStart(new char[] { '/' });
    }

    private string GetReviewDiffUri(string filePath, string directory) {
        // For a root path this is null, which string.Format writes as empty.
        var directoryPath = Path.GetDirectoryName(filePath);
        return string.Format("DiffReview.aspx?RevisionUri={0}&dir={1}", directory, directoryPath);
    }

    private string GetCodeSnapString(string codeSnap) {
        var snap = new CodeSnap(codeSnap);
        // A one-line snap prints as "12", a range as "12 - 15".
        if (snap.AbsoluteStartLine == snap.AbsoluteEndLine)
            return snap.AbsoluteStartLine.ToString();
        return string.Format("{0} - {1}", snap.AbsoluteStartLine, snap.AbsoluteEndLine);
    }

    private string GetRevisionStrings(string revisions) {
        var set = new RevisionSet(revisions);

        var revisionStrings = Array.ConvertAll (set.RevisionIds,
            item => RevisionDisplayHelper.GetRevisionStr(item, false, true)
        );
        return string.Join("; ", revisionStrings);
    }

    private string GetStatus(ReviewStatus reviewStatus) {
        // PendingCheckIn is shown as the Closed description followed by its own, so such a review
        // reads as closed.
        if (reviewStatus != ReviewStatus.PendingCheckIn)
            return EnumDescription.FromValue(reviewStatus).Description;
        return string.Format("{0}, {1}", 
            EnumDescription.FromValue(ReviewStatus.Closed).Description,
            EnumDescription.FromValue(ReviewStatus.PendingCheckIn).Description);
    }

    private string GetReviewerString(IEnumerable<Reviewer> reviewers) {
        // Null and empty collections both give an empty string; names keep the input order.
        if (reviewers == null)
            return string.Empty;
        var items = reviewers.ToList();
        var reviewerList = items.ConvertAll(x => x.User.FullName);
        return string.Join("; ", reviewerList);
    }

    private string GetAssigneeString(IEnumerable<ReviewAssignee> assignees) {
        if (assignees == null)
            return string.Empty;
        var items = assignees.ToList();
        var assigneesList = items.ConvertAll(x => x.User.FullName);
        return string.Join("; ", assigneesList);
    }
}
