/*
 * Builds per-review and per-author records for the review participants report. GetReviewInfo keeps
 * one ReviewInfo per review id in the reviewInfos dictionary, so every later request for the same
 * review returns the first record that was built. ReviewInfo holds the assignee user ids, the
 * owner id and the creation time, and can only be set through its constructor. UserInfo pairs a
 * user id and full name with eight integer counters that callers read and overwrite through their
 * Get and Set methods.
 */
namespace Devart.ReviewAssistant.Server
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Devart.ReviewAssistant.Data;

    /// <summary>
    /// Формирование отчета по участникам обзора
    /// </summary>
    internal sealed partial class AuthorsReporter : Reporter
    {
        /// <summary>
        /// Cache keyed by review id that lives as long as this reporter instance; entries are never
        /// removed or replaced once added.
        /// </summary>
        private Dictionary<Guid, ReviewInfo> reviewInfos = new Dictionary<Guid, ReviewInfo>();

        /// <summary>
        /// Инициализирует новыый экземпляр класса
        /// <see cref="AuthorsReporter"/>.
        /// </summary>
        public AuthorsReporter()
        {
        }

        /// <summary>
        /// Возвращает сведения об обзоре, запоминая их для повторных обращений
        /// </summary>
        /// <param name="reviewId">Id обзора</param>
        /// <param name="assigneeCollection">Ассистенты обзора</param>
        /// <param name="userId">Сотрудник, создавший обзор</param>
        /// <param name="reviewDateTime">Дата создания обзора</param>
        /// <returns>Информация по обзору</returns>
        private ReviewInfo GetReviewInfo(Guid reviewId, ICollection<ReviewAssignee> assigneeCollection, Guid userId, DateTime reviewDateTime)
        {
            ReviewInfo reviewInfo = null;
            // On a cache hit the stored record is returned as is, so assignees, owner or date
            // passed on later calls for the same review id are ignored.
            if (!this.reviewInfos.TryGetValue(reviewId, out reviewInfo))
            {
                // assigneeCollection must not be null on a miss; assignee user ids keep the
                // collection's order and duplicates are not removed, e.g. assignees A, B, A give
                // an array of three ids.
                reviewInfo = new ReviewInfo(assigneeCollection.ToList().ConvertAll<Guid>(assignee => assignee.UserId).ToArray(), userId, reviewDateTime);
                this.reviewInfos[reviewId] = reviewInfo;
            }
            return reviewInfo;
        }

        /// <summary>
        /// Класс - информация по обзору
        /// </summary>
        private sealed class ReviewInfo
        {
            private Guid[] assigneeIds;
            private Guid ownerId;
            private DateTime created;

            /// <summary>
            /// The assignee array is stored by reference, so GetAssigneeIds hands back that same
            /// array and any change a caller makes to it is visible to every later reader of this
            /// record.
            /// </summary>
            public ReviewInfo(Guid[] assigneeIds, Guid ownerId, DateTime created)
            {
                this.SetAssigneeIds(assigneeIds);
                this.SetOwnerId(ownerId);
                this.SetCreated(created);
            }

            public Guid[] GetAssigneeIds()
            {
                return this.assigneeIds;
            }

            private void SetAssigneeIds(Guid[] value)
            {
                this.assigneeIds = value;
            }

            public Guid GetOwnerId()
            {
                return this.ownerId;
            }

            private void SetOwnerId(Guid value)
            {
                this.ownerId = value;
            }

            public DateTime GetCreated()
            {
                return this.created;
            }

            private void SetCreated(DateTime value)
            {
                this.created = value;
            }
        }

        /// <summary>
        /// Класс - информация по автору комментария
        /// </summary>
        private sealed class UserInfo
        {
            /// <summary>
            /// Identity is fixed in the constructor, since SetUserId and SetFullName are private.
            /// </summary>
            private Guid userId;
            private string fullName;
            /// <summary>
            /// The counters start at 0 and have no increment method, so callers must read a
            /// counter, add to it and write it back, e.g. GetCounter1() returning 2 followed by
            /// SetCounter1(3).
            /// </summary>
            private int counter1;
            private int counter2;
            private int counter3;
            private int counter4;
            private int counter5;
            private int counter6;
            private int counter7;
            private int counter8;

            /// <summary>
            /// Инициализирует новый экземпляр класса <see cref="UserInfo"/>.
            /// </summary>
            /// <param name="userId">Id пользователя</param>
            /// <param name="fullName">Полное имя пользователя</param>
            public UserInfo(Guid userId, string fullName)
            {
                this.SetUserId(userId);
                this.SetFullName(fullName);
            }

            public Guid GetUserId()
            {
                return this.userId;
            }

            private void SetUserId(Guid userId)
            {
                this.userId = userId;
            }

            public string GetFullName()
            {
                return this.fullName;
            }

            private void SetFullName(string value)
            {
                this.fullName = value;
            }

            public int GetCounter1()
            {
                return this.counter1;
            }

            public void SetCounter1(int value)
            {
                this.counter1 = value;
            }

            public int GetCounter2()
            {
                return this.counter2;
            }

            public void SetCounter2(int value)
            {
                this.counter2 = value;
            }

            public int GetCounter3()
            {
                return this.counter3;
            }

            public void SetCounter3(int value)
            {
                this.counter3 = value;
            }

            public int GetCounter4()
            {
                return this.counter4;
            }

            public void SetCounter4(int value)
            {
                this.counter4 = value;
            }

            public int GetCounter5()
            {
                return this.counter5;
            }

            public void SetCounter5(int value)
            {
                this.counter5 = value;
            }

            public int GetCounter6()
            {
                return this.counter6;
            }

            public void SetCounter6(int value)
            {
                this.counter6 = value;
            }

            public int GetCounter7()
            {
                return this.counter7;
            }

            public void SetCounter7(int value)
            {
                this.counter7 = value;
            }

            public int GetCounter8()
            {
                return this.counter8;
            }

            public void SetCounter8(int value)
            {
                this.counter8 = value;
            }
        }
    }
}
