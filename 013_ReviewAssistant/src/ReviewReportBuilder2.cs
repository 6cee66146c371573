/*
 * Builds a per-author report table. It declares six columns, loads one entry per author, lets two
 * loaders fill the entries, sorts them by title, and turns each entry into a row whose values
 * follow the column order. ReviewEntry is the mutable holder that the loaders and the row loop
 * share; any count or score it never receives stays at 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;

using Common = Devart.ReviewAssistant.Common;
using Contracts = Devart.ReviewAssistant.Contracts;
using Data = Devart.ReviewAssistant.Data;
using Models = Devart.ReviewAssistant.Models;

internal sealed partial class ReviewReportBuilder2 : ReportGenerator
{
  protected override Contracts.ReportData BuildReportData()
  {
    // One user column, three integer columns that are sortable and visible, then two visible
    // double columns that cannot be sorted; the row values below must keep this order and these
    // types.
    Contracts.ReportColumn[] columns = new Contracts.ReportColumn[] {
      new Contracts.ReportColumn(ResourceDecoder.GetText(-1621923051), Contracts.ReportColumnType.User),
      new Contracts.ReportColumn(ResourceDecoder.GetText(-1621922844), Contracts.ReportColumnType.Int, Contracts.ReportColumnOptions.Sortable | Contracts.ReportColumnOptions.Visible),
      new Contracts.ReportColumn(ResourceDecoder.GetText(-1621922867), Contracts.ReportColumnType.Int, Contracts.ReportColumnOptions.Sortable | Contracts.ReportColumnOptions.Visible),
      new Contracts.ReportColumn(ResourceDecoder.GetText(-1621933453), Contracts.ReportColumnType.Int, Contracts.ReportColumnOptions.Sortable | Contracts.ReportColumnOptions.Visible),
      new Contracts.ReportColumn(ResourceDecoder.GetText(-1621933476), Contracts.ReportColumnType.Double, Contracts.ReportColumnOptions.Visible),
      new Contracts.ReportColumn(ResourceDecoder.GetText(-1621933533), Contracts.ReportColumnType.Double, Contracts.ReportColumnOptions.Visible),
    };

    // use Dictionary to ensure unique keys
    Dictionary<Guid, ReviewEntry> authors = this.GetEntities<ReviewEntry>((id, name) => new ReviewEntry(id, name));

    // load data
    this.LoadReviewsCounts(authors);
    // Both loaders work on the same dictionary and its entries, so the rows show whatever they set
    // through the ReviewEntry setters.
    this.LoadHeadAssistsCounts(authors);

    // order by name
    List<ReviewEntry> sortedAuthors = new List<ReviewEntry>(authors.Values);
    // String.CompareTo gives a culture-sensitive order, and List.Sort is not stable, so authors
    // with equal titles may come out in any order.
    sortedAuthors.Sort((a, b) => a.GetTitle().CompareTo(b.GetTitle()));

    // convert dictionary to array
    List<Contracts.ReportRow> rows = new List<Contracts.ReportRow>();
    foreach (ReviewEntry author in sortedAuthors)
    {
      Contracts.ReportRow row = new Contracts.ReportRow();
      // One value per declared column, in the same order: id and title, the three counts, then the
      // average and top scores.
      row.Values = new Contracts.ReportValue[] {
        new Contracts.ReportUserValue(author.GetId(), author.GetTitle()),
        new Contracts.ReportIntValue(author.GetReviewCount()),
        new Contracts.ReportIntValue(author.GetCommentCount()),
        new Contracts.ReportIntValue(author.GetReplyCount()),
        new Contracts.ReportDoubleValue(author.GetAverageScore()),
        new Contracts.ReportDoubleValue(author.GetMaxScore()),
      };
      rows.Add(row);
    }

    return new Contracts.ReportData(columns, rows.ToArray());
  }

  /// <summary>
  /// Per-author accumulator whose id and title are fixed through private setters in the
  /// constructor. Counts and scores stay writable for the loaders and start at 0.
  /// </summary>
  private sealed class ReviewEntry
  {
    private Guid _id;
    private string _title;
    private int _reviewCount;
    private int _commentCount;
    private int _replyCount;
    private double _averageScore;
    private double _maxScore;

    public ReviewEntry(Guid id, string title)
    {
      SetId(id);
      SetTitle(title);
    }

    public Guid GetId()
    {
      return _id;
    }

    private void SetId(Guid id)
    {
      _id = id;
    }

    public string GetTitle()
    {
      return _title;
    }

    private void SetTitle(string title)
    {
      _title = title;
    }

    public int GetReviewCount()
    {
      return _reviewCount;
    }

    public void SetReviewCount(int count)
    {
      _reviewCount = count;
    }

    public int GetCommentCount()
    {
      return _commentCount;
    }

    public void SetCommentCount(int count)
    {
      _commentCount = count;
    }

    public int GetReplyCount()
    {
      return _replyCount;
    }

    public void SetReplyCount(int count)
    {
      _replyCount = count;
    }

    public double GetAverageScore()
    {
      return _averageScore;
    }

    public void SetAverageScore(double score)
    {
      _averageScore = score;
    }

    public double GetMaxScore()
    {
      return _maxScore;
    }

    public void SetMaxScore(double score)
    {
      _maxScore = score;
    }
  }
}
