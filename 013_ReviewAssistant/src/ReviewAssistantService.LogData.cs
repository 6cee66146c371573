/*
 * Serves log, domain, report, revision and password calls of a WCF service that runs as one shared
 * instance taking concurrent calls. Most methods make their own data context per call and dispose
 * it in finally or using. They also turn exceptions into an error OperationResult instead of
 * throwing. GetLogData checks the caller through ValidateLoginContext and narrows comments and
 * reviews by project, id lists and users. It then maps the matching log entries and captions into
 * its out parameters. SetNewPassword runs in a transaction that commits only if a success flag was
 * set before returning.
 */
using System;
using System.Data;
using System.Linq;
using System.Data.Entity;
using System.Collections.Generic;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Data;
using System.ServiceModel;
using Devart.ReviewAssistant.Models;
using LogEntry = Devart.ReviewAssistant.Models.LogEntry;

[ErrorHandlerBehavior(typeof(FaultErrorHandler))]
[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,
	UseSynchronizationContext=false,
	ConcurrencyMode = ConcurrencyMode.Multiple)]
internal sealed partial class ReviewAssistantService:IReviewAssistantService, IReviewAssistantHelp {

    public OperationResult GetLogData(LoginInfo loginInfo, LogFilter filter,out CommentLogData comments, out ReviewLogData reviews) {
		DateTime requestStarted = DateTimeHelper.Now;
		// The out values stay null if validation fails. If an exception occurs after they are
		// created, they may be partly filled while the error result is returned.
		comments = null;
		reviews = null;

		ReviewAssistantContext dataContext = ReviewAssistantContext.Create();
		try {
		    // допуск
			UserSession userSession;
            OperationResult checkUserRes = ValidateLoginContext(dataContext, loginInfo, requestStarted, out userSession);
	        if (checkUserRes.IsError) {
                return checkUserRes;
            }

		    comments = new CommentLogData();
		    reviews = new ReviewLogData();

            // проект
            var projectIds = GetProjectIds(userSession, filter.ProjectFilter);

			// сообщения
            var allComments = dataContext.Comments
			  .Where(c => projectIds.Contains(c.ProjectId));
            // These stay null unless an id list has 10 or more entries. With 3 ids the filter goes
            // into the query as Contains; with 12 ids each row is checked against the dictionary
            // in the loops below.
            Dictionary<Guid, Guid> commentIds = null;
            Dictionary<Guid, Guid> reIds = null;
            // This stays null when a comment id filter is given, so the review part then returns
            // an empty array and no captions.
            IQueryable<Review> allReviews = null;
			// The comment and review filters are exclusive. When filter.Comments is set,
			// filter.Reviews is never read.
			if (filter.Comments != null) {
			    var guids = new List<Guid>(filter.Comments);
				if (guids.Count < 10) {
				    allComments = allComments.Where(c => guids.Contains(c.Id));
                }
				else {
					commentIds = new Dictionary<Guid, Guid>();
					foreach (Guid guid in guids) {
						commentIds[guid] = guid;
					}
				}
			}
			else {
			    // ответы на просмотр
                allReviews = dataContext.Reviews.Where(r => projectIds.Contains(r.ProjectId));

			    if (filter.Reviews != null) {
			        var reviewGuids = new List<Guid>(filter.Reviews);
                    if (reviewGuids.Count < 10) {
                        allReviews = allReviews.Where(r => reviewGuids.Contains(r.Id));
                        // With a short review list, comments are also limited to those attached to
                        // a listed review. Comments with no ReviewId are dropped.
                        allComments = allComments.Where(c => c.ReviewId.HasValue && reviewGuids.Contains(c.ReviewId.Value));
                    }
                    else {
                        reIds = new Dictionary<Guid, Guid>();
                        foreach (Guid guid in reviewGuids) {
                            reIds[guid] = guid;
                        }
                    }
			    }
			}


            // результирующие сообщения...

			List<LogEntry> resComments = new List<LogEntry>();
			Dictionary<Guid, string> commentCaptions= new Dictionary<Guid, string>();
					// Enumerating runs the query. Each comment's LogEntries are then read one
					// comment at a time.
					foreach (Comment comment in allComments) {
				// This is the in-memory form of the review restriction used for long review lists.
				// It skips comments that have no review or whose review is not listed.
				if (reIds!=null && (!comment.ReviewId.HasValue || !reIds.ContainsKey(comment.ReviewId.Value))) {
					continue;
				}
				if (commentIds == null || commentIds.ContainsKey(comment.Id)) {
					commentCaptions.Add(comment.Id, comment.Text);
					foreach (var le in comment.LogEntries) {
						// An entry is kept when no user filter is given or its author is listed.
						// When ExcludeCallerEntries is set, entries written by the calling user
						// are left out.
						if (filter.Users == null || filter.Users.Contains(le.UserId)) {
							if (!filter.ExcludeCallerEntries || le.UserId != userSession.UserId) {
								resComments.Add(ModelMapper.ToLogEntryModel(le));
							}
						}
					}
				}
			}
            comments.LogEntries = resComments.ToArray();
            comments.CommentTexts = commentCaptions;

            // результирующие ответы на просмотр...
            List<LogEntry> resReviews = new List<LogEntry>();
            var reviewCaptions = new Dictionary<Guid, string>();
            if (allReviews != null) {
                // This applies the same user and caller rules as the comment loop, with reIds
                // playing the part of commentIds.
                foreach (Review review in allReviews) {
                    if (reIds==null || reIds.ContainsKey(review.Id)) {
                        reviewCaptions.Add(review.Id, review.Title);
                        foreach (var le in review.LogEntries) {
                            if (filter.Users == null || filter.Users.Contains(le.UserId)) {
                                if (!filter.ExcludeCallerEntries || le.UserId != userSession.UserId) {
                                    resReviews.Add(ModelMapper.ToLogEntryModel(le));
                                }
                            }
                        }
                    }
                }
            }
            reviews.LogEntries = resReviews.ToArray();
            reviews.ReviewTexts = reviewCaptions;


            return new OperationResult(OperationResultStatus.Ok, requestStarted);
		}
		catch (Exception ex) {
			// The data context is passed so the error result can be built with it before finally
			// disposes it.
			return ReviewHelpers.CreateErrorResult(dataContext, "Log load failed", ex, requestStarted);
		}
		finally {
			dataContext.Dispose();
		}
	}


    // получить список доменов
    public IList<string> GetAvailableDomains(LoginInfo loginInfo) {

        List<string> res = new List<string>();
        // Names are returned in the order DomainUtils.AllUnits yields them.
        foreach (DomainDirectoryUnit unit in DomainUtils.AllUnits) {
            res.Add(unit.Name);
        }
        return res;
    }

    public OperationResult GetReport(LoginInfo loginInfo, ReportParameters priarams, out ReportData data) {
        DateTime requestStarted = DateTimeHelper.Now;
        try {
            // All report work, including login handling, happens in ReportGenerator, which
            // receives this service instance.
            return ReportGenerator.RunReport(this, loginInfo, priarams, out data);
        } catch (Exception e) {
            // The out value must be assigned on this path, so it is set to null. No data context
            // exists here, so null is passed.
            data = null;
            return ReviewHelpers.CreateErrorResult(null, "Report creation failed", e, requestStarted);
        }
    }

    public OperationResult GetRevisionsInformation(Guid projectId, string[] paths, DateTime? revisionDate, out Dictionary<string, RevisionInfo> revisionMapping) {
        ReviewAssistantContext dataContext = ReviewAssistantContext.Create();
    
        // revisionMapping stays null if GetRevisionsInformation throws.
        revisionMapping = null;
            const string operationName = "User `GetReport`";

            DateTime requestStarted = DateTimeHelper.Now;
            try {
                revisionMapping = ReviewHelpers.GetRevisionsInformation(projectId, paths, revisionDate, dataContext);
                return OperationResult.Ok;
            }
            catch (Exception ex) {
                return ReviewHelpers.BuildErrorResult(dataContext, "Failed to load revisions information", ex, requestStarted, operationName);
            }
            finally {
                dataContext.Dispose();
            }
    }

public OperationResult SetNewPassword(string userName, string password) {
  using (ReviewAssistantContext dataContext = ReviewAssistantContext.Create()) {

    string operationName = "SetNewPassword";
    DateTime requestStarted = DateTimeHelper.Now;

      bool succeeded = false;
      // The transaction starts before try, so every exit ends it. An early return or an exception
      // leaves succeeded false when finally runs.
      dataContext.BeginTransaction();
      try {
        // Only users that are not deleted and have no PrincipalGuid are searched.
        var activeLocalUsers = from user in dataContext.Users 
                               where !user.IsDeleted && user.PrincipalGuid == null 
                               select user;

        User currentUser = null;
        foreach (var user in activeLocalUsers) {
          // The name match is case-insensitive, so "Admin" matches "admin". A user qualifies only
          // if their stored password decodes to null or empty. Otherwise the call returns
          // LocalUserNotFound.
          if (string.Equals(userName, user.Name, StringComparison.InvariantCultureIgnoreCase)
            && string.IsNullOrEmpty(PasswordEncodeHelper.DecodePassword(user.Password))) {
            currentUser = user;
            break;
          }
        }

        if (currentUser == null) {
          return new OperationResult(OperationResultStatus.LocalUserNotFound, LangHelper.CurrentLang.SareUserNotFound, requestStarted);
        }

        currentUser.Password = password;

        // Renaming the operation here makes a failure in SaveChanges report under "Updating
        // password".
        operationName = "Updating password";
        dataContext.SaveChanges();

        succeeded = true;
        return new OperationResult(OperationResultStatus.Ok, requestStarted);
      }
      catch (Exception ex) {
        return ReviewHelpers.BuildErrorResult(dataContext, "Failed when changing password.", ex, requestStarted, operationName);
      }
      finally {
        dataContext.EndTransaction(succeeded);
      }
  }
}

#region Private Methods

    /// <summary>
    /// This wraps AuthenticateUser and discards the user id it also returns.
    /// </summary>
    internal OperationResult ValidateLoginContext(ReviewAssistantContext dataContext, LoginInfo loginInfo, DateTime requestStarted, out UserSession userSession) {
        Guid? userId;
        return AuthenticateUser(dataContext, loginInfo, requestStarted, out userSession, out userId);
    }

    private static IQueryable<TItem> ApplyVersionFilter<TItem>(IQueryable<TItem> query, DataFilter filter) where TItem : class, IDeletableDataModel {
        // A negative Version turns the filter off. Otherwise only rows with a strictly newer
        // RowInfo.Version are kept, so Version 5 keeps 6 and above and -1 keeps everything.
        if (filter.Version >= 0) {
            query = query.Where(item => item.RowInfo.Version > filter.Version);
        }
        return query;
    }

    #endregion

}
