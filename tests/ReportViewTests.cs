using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Collections.Generic;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Reports;
using Xunit;

namespace Devart.ReviewAssistant.Tests
{
  /// <summary>
  /// The Reports window's data path (007) that runs without WPF: a server ReportData, as it arrives over the
  /// service's DataContract serialization, turned into the DataTable the report grid shows
  /// (ReportDataLoader.LoadReportData, which ReportsControl reaches through GridDataViewer.Show/LoadGridControl).
  /// </summary>
  public class ReportViewTests
  {
    private static ReportData RoundTrip(ReportData report)
    {
      var serializer = new DataContractSerializer(typeof(ReportData));
      using (var stream = new MemoryStream())
      {
        serializer.WriteObject(stream, report);
        stream.Position = 0;
        return (ReportData)serializer.ReadObject(stream);
      }
    }

    private static DataTable LoadGrid(ReportData reportData)
    {
      var dataTable = new DataTable { Locale = CultureInfo.InvariantCulture };
      ReportDataLoader.LoadReportData(dataTable, reportData);
      return dataTable;
    }

    [Fact]
    public void ServerReportDataBecomesTheGridsColumnsAndRows()
    {
      var projectId = Guid.NewGuid();
      var created = new DateTime(2024, 3, 5, 10, 30, 0);
      var reviews = new List<ReviewDetails> { new ReviewDetails("Fix parser", 12, projectId), new ReviewDetails("Add cache", 14, projectId) };
      var report = new ReportData(
        new[]
        {
          new ReportColumn("User", ReportColumnType.User, ReportColumnOptions.GroupColumn),
          new ReportColumn("Reviews", ReportColumnType.Int, ReportColumnOptions.ShowSum | ReportColumnOptions.SortDescending),
          new ReportColumn("Approved, %", ReportColumnType.Double, ReportColumnOptions.ShowAverage),
          new ReportColumn("Last update", ReportColumnType.DateTime, ReportColumnOptions.ShowRelativeTime),
          new ReportColumn("Status", ReportColumnType.RevisionStatus),
          new ReportColumn("Related reviews", ReportColumnType.ReviewLink),
          new ReportColumn("Comment", ReportColumnType.String)
        },
        new[]
        {
          new ReportRow
          {
            Values = new ReportValue[]
            {
              new ReportUserValue(Guid.NewGuid(), "Jane Doe"), new ReportIntValue(7), new ReportDoubleValue(42.5),
              new ReportDateTimeValue(created), new ReportRevisionStatusValue(RevisionStatus.Rejected),
              new ReportReviewValue(reviews), new ReportStringValue("needs work")
            }
          },
          new ReportRow
          {
            Values = new ReportValue[]
            {
              new ReportUserValue(Guid.NewGuid(), "John Roe"), new ReportIntValue(0), new ReportDoubleValue(0),
              new ReportDateTimeValue(created.AddDays(1)), new ReportRevisionStatusValue(RevisionStatus.Accepted),
              new ReportReviewValue(new List<ReviewDetails>()), new ReportStringValue("")
            }
          }
        });

      DataTable table = LoadGrid(RoundTrip(report));

      // One grid column per report column, named as the server names it and typed for sorting and summaries.
      Assert.Equal(new[] { "User", "Reviews", "Approved, %", "Last update", "Status", "Related reviews", "Comment" },
        Array.ConvertAll(CopyColumns(table), c => c.ColumnName));
      Assert.Equal(typeof(string), table.Columns["User"].DataType);
      Assert.Equal(typeof(int), table.Columns["Reviews"].DataType);
      Assert.Equal(typeof(double), table.Columns["Approved, %"].DataType);
      Assert.Equal(typeof(DateTime), table.Columns["Last update"].DataType);
      Assert.Equal(typeof(RevisionStatus), table.Columns["Status"].DataType);
      Assert.Equal(typeof(ReportReviewValue), table.Columns["Related reviews"].DataType);
      Assert.Equal(typeof(string), table.Columns["Comment"].DataType);

      // One grid row per report row: plain values for numbers, dates and statuses; the value's text for users and
      // strings; the review list itself for the links column.
      Assert.Equal(2, table.Rows.Count);
      DataRow first = table.Rows[0];
      Assert.Equal("Jane Doe", first["User"]);
      Assert.Equal(7, first["Reviews"]);
      Assert.Equal(42.5, first["Approved, %"]);
      Assert.Equal(created, first["Last update"]);
      // The table keeps an enum column's values as their number; the status templates' converters read either.
      Assert.Equal(RevisionStatus.Rejected, (RevisionStatus)Convert.ToInt32(first["Status"]));
      var links = Assert.IsType<ReportReviewValue>(first["Related reviews"]);
      Assert.Equal(new[] { "Fix parser", "Add cache" }, links.Value.ConvertAll(r => r.ReviewTitle).ToArray());
      Assert.Equal(12, links.Value[0].ReviewId);
      Assert.Equal(projectId, links.Value[0].ProjectId);
      Assert.Equal("Fix parser, Add cache", links.ToString());
      Assert.Equal("needs work", first["Comment"]);

      DataRow second = table.Rows[1];
      Assert.Equal("John Roe", second["User"]);
      Assert.Equal(0, second["Reviews"]);
      Assert.Equal(RevisionStatus.Accepted, (RevisionStatus)Convert.ToInt32(second["Status"]));
      Assert.Equal("<empty>", second["Related reviews"].ToString());
    }

    /// <summary>
    /// The Code Review Details page report: the server's typed data set, sent as XML, read back into the same
    /// class (as PageDataViewer.GetCodeReviewDetailsReport does) and printed by CodeReviewDetailsReport with its
    /// StartDate/EndDate parameters and the single-review filter that ReportsCore.ExportReview sets; an Open, a Fixed
    /// and a Closed comment each print their status.
    /// </summary>
    [Fact]
    public void CodeReviewDetailsDataSetFillsThePageReport()
    {
      var server = new CodeReviewDetailsReportDataSet();
      Guid firstId = Guid.NewGuid(), secondId = Guid.NewGuid();
      AddReview(server, firstId, 1, "Parser review");
      AddReview(server, secondId, 2, "Cache review");
      var revision = server.Revisions.NewRevisionsRow();
      revision.ReviewId = secondId;
      revision.Revision = "r42";
      revision.Author = "jane";
      revision.Comment = "Add cache";
      server.Revisions.AddRevisionsRow(revision);
      AddComment(server, secondId, "Evict old entries", 0);
      AddComment(server, secondId, "Lock the cache", 1);
      AddComment(server, secondId, "Rename the field", 2);
      var data = RoundTrip(new ReportData(server.GetXml()));

      var client = new CodeReviewDetailsReportDataSet();
      using (var reader = new StringReader(data.SerializedDataSet))
        client.ReadXml(reader);
      Assert.Equal(2, client.Reviews.Rows.Count);
      Assert.Equal(secondId, ((CodeReviewDetailsReportDataSet.ReviewsRow)client.Reviews.Rows[1]).ReviewId);
      Assert.Equal(3, client.Reviews.Rows[1].GetChildRows("Comments").Length);

      var report = new CodeReviewDetailsReport();
      report.DataSource = client;
      report.Parameters["StartDate"].Value = new DateTime(2024, 3, 1);
      report.Parameters["EndDate"].Value = new DateTime(2024, 3, 31);
      report.FilterString = string.Format(CultureInfo.InvariantCulture, "NumericId = {0}", 2);
      string html;
      using (var stream = new MemoryStream())
      {
        report.ExportToHtml(stream, report.ExportOptions.Html);
        html = System.Text.Encoding.UTF8.GetString(stream.ToArray());
      }

      Assert.Contains("Cache review", html);
      Assert.DoesNotContain("Parser review", html);
      Assert.Contains("r42", html);
      Assert.Contains("Evict old entries", html);
      Assert.Contains("Lock the cache", html);
      Assert.Contains("Rename the field", html);
      Assert.Contains("Cache.cs", html);
      Assert.Contains(new DateTime(2024, 3, 31).ToShortDateString(), html);
    }

    private static void AddReview(CodeReviewDetailsReportDataSet dataSet, Guid id, int numericId, string title)
    {
      var review = dataSet.Reviews.NewReviewsRow();
      review.ReviewId = id;
      review.NumericId = numericId;
      review.Title = title;
      review.Author = "jane";
      review.Reviewers = "john";
      review.CreatedDate = new DateTime(2024, 3, 5);
      review.Status = "Open";
      review.ProjectName = "Demo";
      dataSet.Reviews.AddReviewsRow(review);
    }

    private static void AddComment(CodeReviewDetailsReportDataSet dataSet, Guid reviewId, string text, int status)
    {
      var comment = dataSet.Comments.NewCommentsRow();
      comment.ReviewId = reviewId;
      comment.Author = "john";
      comment.Text = text;
      comment.CommentType = 0;
      comment.CommentStatus = status;
      comment.HasSuggestedSolution = 0;
      comment.Folder = "src";
      comment.FileName = "Cache.cs";
      dataSet.Comments.AddCommentsRow(comment);
    }

    private static DataColumn[] CopyColumns(DataTable table)
    {
      var columns = new DataColumn[table.Columns.Count];
      table.Columns.CopyTo(columns, 0);
      return columns;
    }
  }
}
