using System;
using System.IO;
using System.Runtime.Serialization;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Xunit;

namespace Devart.ReviewAssistant.Tests
{
  public class ContractsTests
  {
    [Fact]
    public void ReviewLinkParsesBackThroughUriExtensions()
    {
      ReviewUriParser.Register();
      // The link as the client writes it: mixed-case keys, an escaped project name.
      var uri = new Uri(string.Format("{0}://localhost:85/ra/Review?project={1}&reviewId=12&commentId=7",
        ReviewUriParser.Scheme, Uri.EscapeDataString("My Project")));

      Assert.Equal("ra", uri.ServiceName());
      Assert.Equal("Review", uri.CommandName());
      Assert.Equal("My Project", uri.Project());
      Assert.Equal(12, uri.ReviewId());
      Assert.Equal(7, uri.CommentId());
      Assert.Throws<UriFormatException>(() => new Uri("http://localhost/ra/Review?reviewId=1").ReviewId());
    }

    /// <summary>
    /// Links in a comment or a review title, as the comment view marks them and as titles print in reports.
    /// </summary>
    [Fact]
    public void LinksInTextAreMarkedAndKeptInPlainText()
    {
      var styles = TextHelper.GetCharStyles("see http://example.com/a, thanks");
      Assert.Equal(FormattedTextStyles.None, styles[3]);
      Assert.All(styles.GetRange(4, "http://example.com/a".Length), s => Assert.Equal(FormattedTextStyles.Hyperlink, s));
      Assert.Equal(FormattedTextStyles.None, styles[24]);
      Assert.Equal("Upload to ftp://example.com/a", TextHelper.GetPlainText("Upload to ftp://example.com/a", true));
    }

    [Fact]
    public void ReportDataWithCombinedColumnOptionsSurvivesDataContractRoundTrip()
    {
      var options = ReportColumnOptions.ShowSum | ReportColumnOptions.SortDescending;
      var report = new ReportData(
        new[] { new ReportColumn("Author", ReportColumnType.String), new ReportColumn("Comments", ReportColumnType.Int, options) },
        new[] { new ReportRow { Values = new ReportValue[] { new ReportStringValue("jane"), new ReportIntValue(3) } } });

      var serializer = new DataContractSerializer(typeof(ReportData));
      ReportData copy;
      using (var stream = new MemoryStream())
      {
        serializer.WriteObject(stream, report);
        stream.Position = 0;
        copy = (ReportData)serializer.ReadObject(stream);
      }

      Assert.Equal(options, copy.Columns[1].Options);
      Assert.Equal(ReportColumnOptions.None, copy.Columns[0].Options);
      Assert.Equal("{ jane, 3 }", copy.Rows[0].ToString());
    }
  }
}
