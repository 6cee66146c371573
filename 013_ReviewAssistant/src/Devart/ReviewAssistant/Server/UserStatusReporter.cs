/*
 * Gathers per-user data for a status report. An iterator walks each project in ProjectIds and
 * yields the assignee user IDs of its open reviews. Two nested holders carry the rest: one pairs a
 * user with a last update time, the other holds a user's email, last visit time, and before-visit
 * and after-visit counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Data;

namespace Devart.ReviewAssistant.Server
{
    internal sealed partial class UserStatusReporter : Reporter
    {
        public UserStatusReporter()
        {
        }

        /// <summary>
        /// Lazy: each project's query runs only when enumeration reaches it. A user assigned to
        /// several reviews is yielded once per assignment, with no deduplication.
        /// </summary>
        private IEnumerable<Guid> GetUserIDsByNotification()
        {
            foreach (Guid projectId in ProjectIds)
            {
                // Include loads the assignees together with their reviews in the same query;
                // deleted and Closed reviews are filtered out.
                var reviews = from review in GetDataContext().Reviews.Include(review => review.Assignees)
                              where review.ProjectId == projectId && !review.IsDeleted && review.Status != ReviewStatus.Closed
                              select review;
                foreach (Review review in reviews)
                {
                    foreach (ReviewAssignee assignee in review.Assignees)
                    {
                        yield return assignee.UserId;
                    }
                }
            }
        }

        #region LastUpdateInfo class

        /// <summary>
        /// Pairs a user ID with a time; both hold their default values until set.
        /// </summary>
        private class LastUpdateInfo
        {
            public Guid UserId { get; set; }
            public DateTime LastUpdateTime { get; set; }
        }

        #endregion


        /// <summary>
        /// ID and email are fixed at construction because their setters are private. Visit time and
        /// the two counts stay at DateTime.MinValue and zero until their public setters are called.
        /// </summary>
        private sealed class UserInfo
        {
            private Guid userId;
            private string email;
            private DateTime lastVisitTime;
            private int beforeVisitCount;
            private int afterVisitCount;

            public UserInfo(Guid userId, string email)
            {
                this.setUserId(userId);
                this.setEmail(email);
            }

            public Guid getUserId()
            {
                return this.userId;
            }

            private void setUserId(Guid userId)
            {
                this.userId = userId;
            }

            public string getEmail()
            {
                return this.email;
            }

            private void setEmail(string email)
            {
                this.email = email;
            }

            public DateTime getLastVisitTime()
            {
                return this.lastVisitTime;
            }

            public void setLastVisitTime(DateTime lastVisitTime)
            {
                this.lastVisitTime = lastVisitTime;
            }

            public int getBeforeVisitCount()
            {
                return this.beforeVisitCount;
            }

            public void setBeforeVisitCount(int beforeVisitCount)
            {
                this.beforeVisitCount = beforeVisitCount;
            }

            public int getAfterVisitCount()
            {
                return this.afterVisitCount;
            }

            public void setAfterVisitCount(int afterVisitCount)
            {
                this.afterVisitCount = afterVisitCount;
            }
        }
    }
}
