/*
 * Builds a per-reviewer report with six columns: the user, three counts sorted descending, and two
 * percentages. There is one row per user, ordered by user name. The base class collects users into
 * a dictionary of UserInfo objects through the supplied factory. GenerateReportRows and then
 * CalculateReportRows work on that same dictionary before its entries are read into rows.
 */
using System;
using System.Collections.Generic;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Data;
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.Server {
  internal sealed partial class ReviewersReporter : Reporter {
    #region << Constructors >>

    public ReviewersReporter() {
    }

    #endregion

    protected override ReportData GetReportData() {
      ReportColumn[] columns = new ReportColumn[] {
        new ReportColumn(OperationMessages.ReportReviewerCaption, ReportColumnType.User),
        new ReportColumn(OperationMessages.CountOfReviews, ReportColumnType.Int, ReportColumnOptions.SortDescending),
        new ReportColumn(OperationMessages.CountOfApproved, ReportColumnType.Int, ReportColumnOptions.SortDescending),
        new ReportColumn(OperationMessages.CountOfRejected, ReportColumnType.Int, ReportColumnOptions.SortDescending),
        new ReportColumn(OperationMessages.PercentageOfApproved, ReportColumnType.Double, ReportColumnOptions.None),
        new ReportColumn(OperationMessages.PercentageOfRejected, ReportColumnType.Double, ReportColumnOptions.None)
      };

      List<ReportRow> rows = new List<ReportRow>();

      // The factory lambda builds one UserInfo for each user that the base class supplies, keyed
      // by user id.
      Dictionary<Guid, UserInfo> userDictionary = base.AddUserInfo<UserInfo>((id, userName) => new UserInfo(id, userName));

      // Both calls get the shared dictionary, and the loop below reads counts and chances from its
      // entries, so both must run before rows are built.
      GenerateReportRows(userDictionary);

      CalculateReportRows(userDictionary);

      List<UserInfo> sortedUsers = new List<UserInfo>(userDictionary.Values);

      // string.CompareTo compares using the current culture, so the row order can differ between
      // cultures.
      sortedUsers.Sort((a, b) => a.UserName.CompareTo(b.UserName));

      foreach (UserInfo userInfo in sortedUsers) {
        ReportRow dataRow = new ReportRow();

        // Values must stay in the same order as the columns array, one per column.
        dataRow.Values = new ReportValue[] {
          new ReportUserValue(userInfo.UserId, userInfo.UserName),
          new ReportIntValue(userInfo.ReviewCount),
          new ReportIntValue(userInfo.ApprovedCount),
          new ReportIntValue(userInfo.RejectedCount),
          new ReportDoubleValue(userInfo.ApprovedChance),
          new ReportDoubleValue(userInfo.RejectedChance)
        };

        rows.Add(dataRow);
      }

      return new ReportData(columns, rows.ToArray());
    }
    #region inner types
    /// <summary>
    /// Identity is fixed at construction, while counts and chances have public setters so they can
    /// be filled after the object is created.
    /// </summary>
    private sealed class UserInfo {

      public UserInfo(Guid userId, string userName) {
        this.UserId = userId;
        this.UserName = userName;
      }

      public Guid UserId { get; private set; }

      public string UserName { get; private set; }

      public int ReviewCount { get; set; }

      public int ApprovedCount { get; set; }

      public int RejectedCount { get; set; }

      public double ApprovedChance { get; set; }

      public double RejectedChance { get; set; }
    }
    #endregion
  }
}
