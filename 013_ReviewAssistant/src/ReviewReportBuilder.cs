/*
 * Builds a per-user activity table: each user from GetDictionary gets a count of reviews authored,
 * a count of open review assignments, and the time of their latest update. BuildReportData makes
 * one UserActivity per user, then runs three passes over author ids, assignee ids and update
 * records, changing those shared entries in place. Ids with no entry in the dictionary are
 * skipped, so only users already in it appear. The entries are then sorted by name and turned into
 * rows.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Data;

internal sealed partial class ReviewReportBuilder : Devart.ReviewAssistant.Server.Reporter
{
	protected override ReportData GetReportData()
	{
		ReportColumn[] columns =
		{
			new ReportColumn("User", ReportColumnType.User),
			new ReportColumn("New",  ReportColumnType.Int, ReportColumnOptions.None),
			new ReportColumn("MRs",  ReportColumnType.Int, ReportColumnOptions.None),
			new ReportColumn("Last activity", ReportColumnType.DateTime, ReportColumnOptions.HideNullText),
		};

		List<ReportRow> rows = new List<ReportRow>();

		// Every later pass only updates entries made here, and GetUserData is the factory that
		// turns each id and name into a UserActivity whose counts start at zero.
		Dictionary<Guid, UserActivity> userData = GetDictionary(GetUserData);

		foreach (Guid authorId in GetAuthorIds())
		{
			UserActivity data;
			// Each time an author id appears it adds one, so a user listed three times gets 3 in
			// the New column.
			if (userData.TryGetValue(authorId, out data))
				data.SetReviewCount(data.GetReviewCount() + 1);
		}

		foreach (Guid assigneeId in GetAssigneeIds())
		{
			UserActivity data;
			if (userData.TryGetValue(assigneeId, out data))
				data.SetAssignedCount(data.GetAssignedCount() + 1);
		}

		foreach (var info in GetLastUpdateInfo())
		{
			UserActivity data;
			// Keeps the latest time: lastUpdateTime starts at DateTime.MinValue, so a later record
			// replaces it only when it is newer, and users with no record keep MinValue.
			if (userData.TryGetValue(info.UserId, out data) && info.LastUpdateTime > data.GetLastUpdate())
				data.SetLastUpdate(info.LastUpdateTime);
		}

		List<UserActivity> sortedData = new List<UserActivity>(userData.Values);
		// string.CompareTo orders names by culture-sensitive comparison.
		sortedData.Sort((item0, item1) => item0.GetName().CompareTo(item1.GetName()));

		foreach (UserActivity data in sortedData)
		{
			rows.Add(new ReportRow
			{
				Values = new ReportValue[]
				{
					new ReportUserValue(data.GetUserId(), data.GetName()),
					new ReportIntValue(data.GetReviewCount()),
					new ReportIntValue(data.GetAssignedCount()),
					new ReportDateTimeValue(data.GetLastUpdate())
				}
			});
		}

		return new ReportData(columns, rows.ToArray());
	}

	/// <summary>
	/// This is a lazy iterator, so each project's query runs only when the caller enumerates it.
	/// Deleted and closed reviews are left out, and every assignee of each remaining review is
	/// yielded, so a user on two open reviews counts 2.
	/// </summary>
	private IEnumerable<Guid> GetAssigneeIds()
	{
		foreach (Guid projectId in ProjectIds)
		{
			// Include loads the Assignees with the reviews, so the inner loop needs no extra query
			// for each review.
			IQueryable<Review> reviewQueryable = GetContext().Reviews.Include(review => review.Assignees)
				.Where(review => review.ProjectId == projectId && review.IsDeleted == false && (int)review.Status != (int)ReviewStatus.Closed);

			foreach (Review review in reviewQueryable)
			{
				foreach (ReviewAssignee assignee in review.Assignees)
				{
					yield return assignee.UserId;
				}
			}
		}
	}

	private static UserActivity GetUserData(Guid id, string name)
	{
		return new UserActivity(id, name);
	}

	/// <summary>
	/// This mutable per-user accumulator is shared by all passes in BuildReportData and then read
	/// once to build the row.
	/// </summary>
	private sealed class UserActivity
	{
		private Guid userId;
		private string userName;
		private int reviewCount;
		private int assignedCount;
		private DateTime lastUpdateTime;

		public UserActivity(Guid userId, string userName)
		{
			this.SetUserId(userId);
			this.SetName(userName);
		}

		public Guid GetUserId()
		{
			return this.userId;
		}

		private void SetUserId(Guid value)
		{
			this.userId = value;
		}

		public string GetName()
		{
			return this.userName;
		}

		private void SetName(string value)
		{
			this.userName = value;
		}

		public int GetReviewCount()
		{
			return this.reviewCount;
		}

		public void SetReviewCount(int value)
		{
			this.reviewCount = value;
		}

		public int GetAssignedCount()
		{
			return this.assignedCount;
		}

		public void SetAssignedCount(int value)
		{
			this.assignedCount = value;
		}

		public DateTime GetLastUpdate()
		{
			return this.lastUpdateTime;
		}

		public void SetLastUpdate(DateTime value)
		{
			this.lastUpdateTime = value;
		}
	}

	private class LastUpdateInfo
	{
		public Guid UserId { get; set; }
		public DateTime LastUpdateTime { get; set; }
	}
}
