/*
 * The Code Review Details report's body. The repository holds only its helpers (CodeReviewDetailsReporter.cs;
 * ReviewReportFormatter, the global copy, has no body either); the body is written from them and from the typed
 * data set the client's report (007 CodeReviewDetailsReport) binds: one Reviews row for each review of the
 * report's projects created in the period, its Revisions and Repositories rows, and a Comments row for each of its
 * comments. The client filters the rows itself (ReportsCore.ExportReview: "NumericId = n").
 */
namespace Devart.ReviewAssistant.Server
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.IO;
    using System.Linq;

    using Devart.ReviewAssistant.Common;
    using Devart.ReviewAssistant.Contracts;
    using Devart.ReviewAssistant.Data;
    using Devart.ReviewAssistant.Models;
    using Review = Devart.ReviewAssistant.Data.Review;
    using Comment = Devart.ReviewAssistant.Data.Comment;
    using CommentPosition = Devart.ReviewAssistant.Data.CommentPosition;
    using Reviewer = Devart.ReviewAssistant.Data.Reviewer;
    using ReviewAssignee = Devart.ReviewAssistant.Data.ReviewAssignee;
    using ReviewRepository = Devart.ReviewAssistant.Data.ReviewRepository;
    using ReviewEdition = Devart.ReviewAssistant.Data.ReviewEdition;

    internal sealed partial class CodeReviewDetailsReporter
    {
        protected override ReportData GetReportData()
        {
            CodeReviewDetailsReportDataSet dataSet = new CodeReviewDetailsReportDataSet();

            IList<Guid> projectIds = this.ProjectIds;
            DateTime startDate = this.StartDate;
            DateTime endDate = this.EndDate;
            // One query for each kind of row: MySQL answers the union EF makes for several collections of one query
            // with the columns' types mixed.
            List<Review> reviews = this.GetContext().Reviews.Include(r => r.Project)
                .Where(r => projectIds.Contains(r.ProjectId) && !r.IsDeleted && r.RowInfo.Created >= startDate && r.RowInfo.Created <= endDate)
                .OrderBy(r => r.NumericId)
                .ToList();
            List<Reviewer> reviewers = this.GetContext().Reviewers.Include(x => x.User)
                .Where(x => projectIds.Contains(x.Review.ProjectId) && !x.Review.IsDeleted && x.Review.RowInfo.Created >= startDate && x.Review.RowInfo.Created <= endDate)
                .ToList();
            List<ReviewAssignee> assignees = this.GetContext().ReviewAssignees.Include(x => x.User)
                .Where(x => projectIds.Contains(x.Review.ProjectId) && !x.Review.IsDeleted && x.Review.RowInfo.Created >= startDate && x.Review.RowInfo.Created <= endDate)
                .ToList();
            List<ReviewRepository> reviewRepositories = this.GetContext().ReviewRepositories.Include(x => x.Editions)
                .Where(x => !x.IsDeleted && projectIds.Contains(x.Review.ProjectId) && !x.Review.IsDeleted && x.Review.RowInfo.Created >= startDate && x.Review.RowInfo.Created <= endDate)
                .ToList();
            List<Comment> comments = this.GetContext().Comments.Include(c => c.Author).Include(c => c.Repository).Include(c => c.Positions)
                .Where(c => !c.IsDeleted && c.ReviewId != null && projectIds.Contains(c.Review.ProjectId) && !c.Review.IsDeleted
                    && c.Review.RowInfo.Created >= startDate && c.Review.RowInfo.Created <= endDate)
                .OrderBy(c => c.NumericId)
                .ToList();

            foreach (Review review in reviews)
            {
                CodeReviewDetailsReportDataSet.ReviewsRow reviewRow = dataSet.Reviews.NewReviewsRow();
                reviewRow.ReviewId = review.Id;
                reviewRow.NumericId = review.NumericId;
                reviewRow.Title = TextHelper.GetPlainText(review.Title, true);
                reviewRow.Author = this.GetAssigneesText(assignees.Where(x => x.ReviewId == review.Id));
                reviewRow.Reviewers = this.GetReviewersText(reviewers.Where(x => x.ReviewId == review.Id));
                reviewRow.CreatedDate = review.RowInfo.Created;
                if (review.Status == ReviewStatus.Closed)
                {
                    reviewRow.ClosedDate = review.RowInfo.Modified;
                }
                reviewRow.Status = EnumDescription.FromValue(review.Status).Description;
                reviewRow.ProjectName = review.Project.Name;
                dataSet.Reviews.AddReviewsRow(reviewRow);

                foreach (ReviewRepository reviewRepository in reviewRepositories.Where(x => x.ReviewId == review.Id))
                {
                    CodeReviewDetailsReportDataSet.RepositoriesRow repositoryRow = dataSet.Repositories.NewRepositoriesRow();
                    repositoryRow.ReviewId = review.Id;
                    this.AppendRevisions(repositoryRow, reviewRepository);
                    dataSet.Repositories.AddRepositoriesRow(repositoryRow);

                    foreach (ReviewEdition edition in reviewRepository.Editions.Where(e => !e.IsDeleted).OrderBy(e => e.EditionNo))
                    {
                        foreach (string revisionId in new RevisionSet(edition.RevisionsEx).RevisionIds)
                        {
                            CodeReviewDetailsReportDataSet.RevisionsRow revisionRow = dataSet.Revisions.NewRevisionsRow();
                            revisionRow.ReviewId = review.Id;
                            revisionRow.Revision = RevisionDisplayHelper.GetRevisionStr(revisionId, false, true);
                            dataSet.Revisions.AddRevisionsRow(revisionRow);
                        }
                    }
                }
            }

            foreach (Comment comment in comments)
            {
                CodeReviewDetailsReportDataSet.CommentsRow commentRow = dataSet.Comments.NewCommentsRow();
                commentRow.ReviewId = comment.ReviewId.Value;
                commentRow.Author = comment.Author != null ? comment.Author.FullName : null;
                commentRow.Text = TextHelper.GetPlainText(comment.Text, false);
                commentRow.CommentType = (int)comment.Type;
                commentRow.CommentStatus = (int)comment.Status;
                commentRow.HasSuggestedSolution = 0;
                if (!string.IsNullOrEmpty(comment.RelativePath))
                {
                    // The clients send Windows paths; the folder and name are read the same way on any host. A
                    // repository with no path (git, hg, p4) shows the folder within it alone.
                    string relativePath = comment.RelativePath.Replace('\\', '/');
                    string repositoryPath = comment.Repository != null ? this.GetRepositoryPath(comment.Repository.Info).TrimEnd('/') : string.Empty;
                    commentRow.Folder = repositoryPath.Length == 0 ? Path.GetDirectoryName(relativePath) : this.GetFolderLabel(relativePath, repositoryPath);
                    commentRow.FileName = Path.GetFileName(relativePath);
                }
                CommentPosition position = comment.Positions.FirstOrDefault(p => p.Revision == comment.Revision) ?? comment.Positions.FirstOrDefault();
                if (position != null && !string.IsNullOrEmpty(position.CodeSnapEx))
                {
                    commentRow.Lines = this.GetLinesLabel(position.CodeSnapEx);
                }
                dataSet.Comments.AddCommentsRow(commentRow);
            }

            return new ReportData(dataSet.GetXml());
        }
    }
}
