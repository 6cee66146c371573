/*
 * The Authors Statistics report's body. The repository holds only its helper types (AuthorsReporter.cs: the
 * review cache with the review's assignees, creator and creation time, and an entry with eight counters for each
 * user); the body is written from them, in the shape of the Reviewers Statistics report.
 *
 * The authors of a review are its assignees (the client calls the assignee role "Author"), or its creator where
 * it has none. For each member of the report's projects, over the reviews created in the report's period:
 * counter1 the reviews he is an author of; counter2 the comments others wrote on them; counters 3-5 those
 * comments by type (Must fix, Should fix, Question); counters 6-8 those comments by status (Open, Fixed, Closed).
 */
namespace Devart.ReviewAssistant.Server
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;

    using Devart.ReviewAssistant.Common;
    using Devart.ReviewAssistant.Contracts;
    using Devart.ReviewAssistant.Data;

    internal sealed partial class AuthorsReporter
    {
        private const string AuthorCaption = "Author";
        private const string ReviewsCaption = "Reviews";
        private const string CommentsCaption = "Comments";
        private const string MustFixCaption = "Must fix";
        private const string ShouldFixCaption = "Should fix";
        private const string QuestionsCaption = "Questions";
        private const string OpenCaption = "Open";
        private const string FixedCaption = "Fixed";
        private const string ClosedCaption = "Closed";

        protected override ReportData GetReportData()
        {
            ReportColumn[] columns = new ReportColumn[] {
                new ReportColumn(AuthorCaption, ReportColumnType.User),
                new ReportColumn(ReviewsCaption, ReportColumnType.Int, ReportColumnOptions.SortDescending),
                new ReportColumn(CommentsCaption, ReportColumnType.Int, ReportColumnOptions.None),
                new ReportColumn(MustFixCaption, ReportColumnType.Int, ReportColumnOptions.None),
                new ReportColumn(ShouldFixCaption, ReportColumnType.Int, ReportColumnOptions.None),
                new ReportColumn(QuestionsCaption, ReportColumnType.Int, ReportColumnOptions.None),
                new ReportColumn(OpenCaption, ReportColumnType.Int, ReportColumnOptions.None),
                new ReportColumn(FixedCaption, ReportColumnType.Int, ReportColumnOptions.None),
                new ReportColumn(ClosedCaption, ReportColumnType.Int, ReportColumnOptions.None)
            };

            Dictionary<Guid, UserInfo> users = this.AddUserInfo<UserInfo>((id, fullName) => new UserInfo(id, fullName));

            IList<Guid> projectIds = this.ItemsId;
            DateTime startDate = this.StartDate;
            DateTime endDate = this.EndDate;
            List<Review> reviews = this.Context.Reviews.Include(r => r.Assignees)
                .Where(r => projectIds.Contains(r.ProjectId) && !r.IsDeleted && r.RowInfo.Created >= startDate && r.RowInfo.Created <= endDate)
                .ToList();
            foreach (Review review in reviews)
            {
                ReviewInfo reviewInfo = this.GetReviewInfo(review.Id, review.Assignees, review.AuthorId, review.RowInfo.Created);
                foreach (UserInfo author in GetAuthors(users, reviewInfo, null))
                {
                    author.SetCounter1(author.GetCounter1() + 1);
                }
            }

            var comments = this.Context.Comments
                .Where(c => !c.IsDeleted && c.ReviewId != null && projectIds.Contains(c.Review.ProjectId) && !c.Review.IsDeleted
                    && c.Review.RowInfo.Created >= startDate && c.Review.RowInfo.Created <= endDate)
                .Select(c => new { ReviewId = c.ReviewId.Value, c.AuthorId, c.Type, c.Status })
                .ToList();
            foreach (var comment in comments)
            {
                ReviewInfo reviewInfo;
                if (!this.reviewInfos.TryGetValue(comment.ReviewId, out reviewInfo))
                {
                    continue;
                }
                foreach (UserInfo author in GetAuthors(users, reviewInfo, comment.AuthorId))
                {
                    author.SetCounter2(author.GetCounter2() + 1);
                    if (comment.Type == CommentType.Defect)
                    {
                        author.SetCounter3(author.GetCounter3() + 1);
                    }
                    else if (comment.Type == CommentType.Recommendation)
                    {
                        author.SetCounter4(author.GetCounter4() + 1);
                    }
                    else if (comment.Type == CommentType.Question)
                    {
                        author.SetCounter5(author.GetCounter5() + 1);
                    }
                    if (comment.Status == CommentStatus.Open)
                    {
                        author.SetCounter6(author.GetCounter6() + 1);
                    }
                    else if (comment.Status == CommentStatus.Fixed)
                    {
                        author.SetCounter7(author.GetCounter7() + 1);
                    }
                    else if (comment.Status == CommentStatus.Closed)
                    {
                        author.SetCounter8(author.GetCounter8() + 1);
                    }
                }
            }

            List<UserInfo> sortedUsers = new List<UserInfo>(users.Values);
            sortedUsers.Sort((a, b) => string.Compare(a.GetFullName(), b.GetFullName(), StringComparison.CurrentCulture));

            List<ReportRow> rows = new List<ReportRow>(sortedUsers.Count);
            foreach (UserInfo user in sortedUsers)
            {
                ReportRow row = new ReportRow();
                row.Values = new ReportValue[] {
                    new ReportUserValue(user.GetUserId(), user.GetFullName()),
                    new ReportIntValue(user.GetCounter1()),
                    new ReportIntValue(user.GetCounter2()),
                    new ReportIntValue(user.GetCounter3()),
                    new ReportIntValue(user.GetCounter4()),
                    new ReportIntValue(user.GetCounter5()),
                    new ReportIntValue(user.GetCounter6()),
                    new ReportIntValue(user.GetCounter7()),
                    new ReportIntValue(user.GetCounter8())
                };
                rows.Add(row);
            }
            return new ReportData(columns, rows.ToArray());
        }

        /// <summary>
        /// The entries of the review's authors (its assignees, or its creator where it has none), leaving out the
        /// writer of the comment counted.
        /// </summary>
        private static IEnumerable<UserInfo> GetAuthors(Dictionary<Guid, UserInfo> users, ReviewInfo reviewInfo, Guid? writerId)
        {
            Guid[] authorIds = reviewInfo.GetAssigneeIds();
            if (authorIds.Length == 0)
            {
                authorIds = new Guid[] { reviewInfo.GetOwnerId() };
            }
            foreach (Guid authorId in authorIds.Distinct())
            {
                UserInfo user;
                if (authorId != writerId && users.TryGetValue(authorId, out user))
                {
                    yield return user;
                }
            }
        }
    }
}
