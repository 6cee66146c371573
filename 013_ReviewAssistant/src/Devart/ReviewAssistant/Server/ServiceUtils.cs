using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Data.Common;
using System.Data.Entity;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Data;

namespace Devart.ReviewAssistant.Server
{
    using CommentRole = Common.CommentRole;
    using ReviewInfo = Contracts.ReviewInfo;
    using ReviewRole = Models.ReviewRole;
    using ReviewStatus = Common.ReviewStatus;
    using RevisionStatus = Contracts.RevisionStatus;

    internal static partial class ServiceUtils
    {
        private static object _syncRoot = new object();

#if HIDDEN_STRINGS // hidden strings (StringDecryptor): the plain copy of this job stands in ServiceUtils.Plain.cs
        public static ServerInfo GetServerInfo(ReviewAssistantContext dataContext, DateTime startTime)
        {
            int lastVersion = 0;
            dataContext.UpdateDatabaseParameter(StringDecryptor.Decrypt(-653350720), (param) =>
            {
                int.TryParse(param, out lastVersion);
                lastVersion++;
                return lastVersion.ToString();
            });
            ((DbContext) dataContext).SaveChanges();
            return new ServerInfo(dataContext, lastVersion, startTime);
        }

        public static int GenerateRevision()
        {
            lock (_syncRoot)
            {
                using (ReviewAssistantContext dataContext = ReviewAssistantContext.Create())
                {
                    int lastVersion = 0;
                    dataContext.UpdateDatabaseParameter(StringDecryptor.Decrypt(-653350606), param =>
                    {
                        int.TryParse(param, out lastVersion);
                        lastVersion++;
                        return lastVersion.ToString();
                    });
                    ((DbContext) dataContext).SaveChanges();
                    return lastVersion;
                }
            }
        }
#endif

        public static OperationResult HandleError(ReviewAssistantContext context, string methodName, Exception exception, DateTime startTime)
        {
            return HandleError(context, methodName, exception, startTime, null);
        }

#if HIDDEN_STRINGS // hidden strings (StringDecryptor): the plain copy of this job stands in ServiceUtils.Plain.cs
        public static OperationResult HandleError(ReviewAssistantContext context, string methodName, Exception exception,
                                                  DateTime startTime, string additionalInfo)
        {
            OperationResultException operationResultException = exception as OperationResultException;
            if (operationResultException != null)
            {
                EventLogger.WriteEntry(operationResultException.OperationResult.GetBriefText(), EventLogEntryType.Error);
                return operationResultException.OperationResult;
            }
            string errorMessage = string.Format(StringDecryptor.Decrypt(-653350622), methodName, DateTime.Now, 
                string.IsNullOrEmpty(additionalInfo) ? string.Empty : (additionalInfo + StringDecryptor.Decrypt(-653346863)), 
                ExceptionInfoGenerator.GetExceptionInfo(exception));
            if (context != null)
            {
                bool hasDbError = false;
                for (Exception ex = exception; ex != null; ex = ex.InnerException)
                {
                    if (ex is DbException || ex is System.Data.DataException)
                    {
                        hasDbError = true;
                        break;
                    }
                }
                if (hasDbError)
                {
                    try
                    {
                        errorMessage = string.Format(StringDecryptor.Decrypt(-653350538), errorMessage, context.SqlLog.ToString());
                        context.SqlLog.Clear();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            EventLogger.WriteEntry(errorMessage, EventLogEntryType.Error);
            return new OperationResult(OperationResultStatus.ServerError, errorMessage, startTime);
        }
#endif

        public static TItem FindDuplicate<TItem, TValue>(IEnumerable<TItem> items, Converter<TItem, TValue> matchCondition, Predicate<TItem> exceptionCondition) where TItem : class
        {
            var temporaryItems = new Dictionary<TValue, object>();
            foreach (TItem item in items)
            {
                if (!exceptionCondition(item))
                {
                    var value = matchCondition(item);
                    if (temporaryItems.ContainsKey(value))
                    {
                        return item;
                    }
                    temporaryItems.Add(value, null);
                }
            }
            return null;
        }

#if HIDDEN_STRINGS // hidden strings (StringDecryptor): the plain copy of this job stands in ServiceUtils.Plain.cs
        public static int GetLastVersion(ReviewAssistantContext context)
        {
            int lastVersion;
            int.TryParse(context.GetDatabaseParameter(StringDecryptor.Decrypt(-653350720)), out lastVersion);
            return lastVersion;
        }
#endif

        public static void ResolveAndSetRowInfo(ServerInfo serverInfo, IRowInfoDataModel dataObject)
        {
            int newVersion = serverInfo.NewVersion;
            DateTime modified = serverInfo.StartTime;
            DateTime created = dataObject.RowInfo.Created;
            if (created.Year == 1)
            {
                created = modified;
            }
            dataObject.RowInfo = new RowInfo(created, modified, newVersion);
        }

        public static bool FilterMatches(IRowInfoDataModel model, DataFilter filter)
        {
            return ((filter.Version < 0) || ((model.RowInfo.Version) > (filter.Version)));
        }

        public static List<CommentRole> GetCommentRoles(bool projectMember, bool authorProject, bool author, bool any)
        {
            var roles = new List<CommentRole>();
            if (projectMember)
                roles.Add(CommentRole.Moderator);
            if (authorProject)
                roles.Add(CommentRole.Creator);
            if (author)
                roles.Add(CommentRole.Creator);
            if (any)
                roles.Add(CommentRole.Reviewer);
            return roles;
        }

        public static List<ReviewRole> GetReviewRoles(bool admin, bool authorProject, bool reviewer, bool author, bool repositoryMember, bool participant, bool watcher)
        {
            var roles = new List<ReviewRole>();
            if (admin)
                roles.Add(ReviewRole.Owner);
            if (authorProject)
                roles.Add(ReviewRole.Moderator);
            if (reviewer)
                roles.Add(ReviewRole.Reviewer);
            if (author)
                roles.Add(ReviewRole.Assignee);
            if (repositoryMember)
                roles.Add(ReviewRole.Creator);
            if (participant)
                roles.Add(ReviewRole.Watcher);
            if (watcher)
                roles.Add(ReviewRole.ImplicitWatcher);
            return roles;
        }

        public static void SetParticipantCollections(ReviewInfo reviewInfo, Data.Review review)
        {
            if (reviewInfo.Reviewers == null)
            {
                reviewInfo.Reviewers = Array.ConvertAll(review.Reviewers.ToArray(), LinqToEntitiesConverter.ConvertExternal);
            }
            if (reviewInfo.Assignees == null)
            {
                reviewInfo.Assignees = Array.ConvertAll(review.Assignees.ToArray(), LinqToEntitiesConverter.ConvertExternal);
            }
            if (reviewInfo.Watchers == null)
            {
                reviewInfo.Watchers = Array.ConvertAll(review.Watchers.ToArray(), (w) => LinqToEntitiesConverter.ConvertExternal(w));
            }
        }

        public static void SetExtendedCollections(ReviewInfo reviewInfo, IEnumerable<Data.ReviewRepository> reviewRepositories)
        {
            if (reviewInfo.Repositories == null)
            {
                var repositories = new List<Devart.ReviewAssistant.Models.ReviewRepository>();
                var editions = new List<Models.ReviewEdition>();
                var fileItems = new List<Models.FileItem>();
                if (reviewRepositories != null)
                {
                    foreach (Data.ReviewRepository reviewRepository in reviewRepositories)
                    {
                        repositories.Add(LinqToEntitiesConverter.ConvertExternal(reviewRepository));
                        foreach (Data.ReviewEdition reviewEdition in reviewRepository.Editions)
                        {
                            if (!reviewEdition.IsDeleted)
                            {
                                editions.Add(LinqToEntitiesConverter.ConvertExternal(reviewEdition));
                                foreach (Data.FileItem fileItem in reviewEdition.FileItems)
                                {
                                    fileItems.Add(LinqToEntitiesConverter.ConvertExternal(fileItem));
                                }
                            }
                        }
                    }
                }
                reviewInfo.Repositories = repositories.ToArray();
                reviewInfo.Editions = editions.ToArray();
                reviewInfo.FileItems = fileItems.ToArray();
            }
        }

        public static void SetExtendedCollections(ReviewInfo reviewInfo, Data.Review review)
        {
            SetParticipantCollections(reviewInfo, review);
            SetExtendedCollections(reviewInfo, review.Repositories);
        }

        private static RevisionStatus MergeRevisionStatus(RevisionStatus oldStatus, ReviewStatus newStatus)
        {
            RevisionStatus newRevisionStatus = GetRevisionStatus(newStatus);
            if (oldStatus == RevisionStatus.NeedsReview)
            {
                return newRevisionStatus;
            }
            if (oldStatus == RevisionStatus.Open)
            {
                if (newRevisionStatus == RevisionStatus.Rejected)
                {
                    oldStatus = newRevisionStatus;
                }
            }
            else if (oldStatus == RevisionStatus.Accepted)
            {
                if (newRevisionStatus == RevisionStatus.Open ||
                    newRevisionStatus == RevisionStatus.Rejected)
                {
                    oldStatus = newRevisionStatus;
                }
            }
            return oldStatus;
        }

        private static RevisionStatus GetRevisionStatus(ReviewStatus reviewStatus)
        {
            switch (reviewStatus)
            {
                case ReviewStatus.Pending:
                    return RevisionStatus.Open;
                case ReviewStatus.Accepted:
                case ReviewStatus.Closed:
                    return RevisionStatus.Accepted;
                case ReviewStatus.ReworkNeeded:
                    return RevisionStatus.Rejected;
                default:
                    return RevisionStatus.NeedsReview;
            }
        }

    }
}
