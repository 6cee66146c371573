using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Models;
using UserAccount = Devart.ReviewAssistant.Server.UserLogin;

namespace Devart.ReviewAssistant.Server
{

	sealed internal partial class ReviewAssistantService : IReviewAssistantHelp, IReviewAssistantService
	{

        private sealed partial class ReviewSender : HistoryActionHandler
		{
		    private ReviewInfo LoadReview(out Data.Review result)
			{
				ReviewInfo reviewInfo = null;
				Review review = null;
				result = null;
				var reviews = bbo.GetContext().Reviews;
				
				IQueryable<Data.Review> source = reviews.Where((Data.Review r) => r.Id == bbn.Review.Id);
				if (source.Count() > 0)
				{
					result = source.First();
					review = Serializer.DeserializeReview(result);
					reviewInfo = new ReviewInfo();
					reviewInfo.Review = review;
					ServiceUtils.FillReviewInfo(reviewInfo, result);
				}
				return reviewInfo;
			}

		    private ReviewPermissions GetPermissions(UserAccount user, ReviewInfo review, UserProjectRole userRole)
			{
				bool any = true;
				bool any2 = true;
				bool any3 = true;
				bool any4 = true;
                bool isProject = userRole.GetProjectRole() == ProjectRole.Owner;
				bool flag = true;
				bool flag2 = false;
				HashSet<Guid> hashSet = new HashSet<Guid>();
				Reviewer[] array = (review != null) ? review.Reviewers : null;
				if (array != null)
				{
					Reviewer[] array2 = array;
					for (int i = 0; i < array2.Length; i++)
					{
						Reviewer reviewer = array2[i];
						hashSet.Add(reviewer.UserId);
					}
				}
				HashSet<Guid> hashSet2 = new HashSet<Guid>();
				ReviewAssignee[] array3 = (review != null) ? review.Assignees : null;
				if (array3 != null)
				{
					ReviewAssignee[] array4 = array3;
					for (int i = 0; i < array4.Length; i++)
					{
						ReviewAssignee reviewAssignee = array4[i];
						hashSet2.Add(reviewAssignee.UserId);
					}
				}
				HashSet<Guid> hashSet3 = new HashSet<Guid>();
				Watcher[] array5 = (review != null) ? review.Watchers : null;
				if (array5 != null)
				{
					Watcher[] array6 = array5;
					for (int i = 0; i < array6.Length; i++)
					{
						Watcher watcher = array6[i];
						hashSet3.Add(watcher.UserId);
					}
				}
				ReviewPermissions result;
				if (review == null)
				{
					flag2 = true;
					result = new ReviewPermissions(user, any, any2, any3, any4, isProject, flag, flag2);
					return result;
				}
				Review review2 = review.Review;
				Review review3 = bbn.Review;
				bool flag3 = false;
				if (review2.ModeratorId.HasValue)
				{
					flag3 = (review2.ModeratorId.HasValue ? (review2.ModeratorId.GetValueOrDefault() == user.Id) : false);
				}
				else if (userRole.IsManager() && review.Assignees != null)
				{
					ReviewAssignee[] assignees = review.Assignees;
					for (int i = 0; i < assignees.Length; i++)
					{
						ReviewAssignee reviewAssignee2 = assignees[i];
						if (reviewAssignee2.UserId == user.Id)
						{
							flag3 = true;
							break;
						}
					}
				}
				var array7 = ServiceUtils.GetRoles(isProject, flag3, any3, any2, any4, flag, false);
				if (ReviewWorkflow.CanModifyUserRoles(array7))
				{
					flag2 = true;
				}
				else
				{
					review3.ModeratorId = review2.ModeratorId;
				}
				any2 = hashSet2.Contains(user.Id);
				any = (review3.ModeratorId == user.Id || (userRole.IsManager() && any2));
				any3 = hashSet.Contains(user.Id);
				any4 = (review2.AuthorId == user.Id);
				flag = hashSet3.Contains(user.Id);
				result = new ReviewPermissions(user, any, any2, any3, any4, isProject, flag, flag2);
				return result;
			}

		    private void ApplyStatusChange(UserProjectRole userRole, ReviewInfo review, ReviewPermissions permissions, out ReviewerStatus? forcedReviewerStatus, out bool forcePersistItem)
			{
				Review review2 = bbn.Review;
				Review review3 = null;
				if (review != null)
				{
					review3 = review.Review;
					if (!ReviewWorkflow.CanModifyFileItems(permissions.GetRoles()))
                    {
                        bbn.Review.ProjectId = review.Review.ProjectId;
                        bbn.Repositories = null;
                        bbn.Editions = null;
                        bbn.FileItems = null;
                    }
				}
				forcePersistItem = false;
				forcedReviewerStatus = null;
				if (review2.IsDeleted)
				{
					if (review3 == null)
					{
						return;
					}
					if (!ReviewWorkflow.CanRemoveReview(permissions.GetRoles()))
					{
						ThrowFault(OperationResultStatus.AccessDenied, "Insufficient permissions to remove the review");
					}
					review2.Assign(review3);
                    review2.IsDeleted = true;
                    bbn.Repositories = null;
                    bbn.Editions = null;
                    bbn.FileItems = null;
                    bbn.Reviewers = null;
                    forcePersistItem = true;
				}
				else
				{
					if (review3 == null)
					{
						review2.Status = ReviewStatus.Pending;
						forcedReviewerStatus = new ReviewerStatus?(ReviewerStatus.Pending);
						forcePersistItem = true;
						return;
					}
					ReviewTransition transition = ReviewWorkflow.GetTransition(permissions.GetRoles(), review3.Status, review2.Status);
					if (transition != null)
					{
						forcePersistItem = transition.ForcedTransition;
                        forcedReviewerStatus = transition.ReviewerStatusTo;
					}
					if (forcedReviewerStatus != null)
					{
						if (bbn.Reviewers != null && (review2.Status == review3.Status || !forcePersistItem))
						{
							ReviewerStatus value = forcedReviewerStatus.Value;
							forcePersistItem = bbn.Reviewers.All<Reviewer>((Reviewer r) => r.Status == value);
						}
					}
					if (review2.Status == review3.Status)
					{
						if (!forcePersistItem)
						{
							Reviewer thisUserReviewer = review.Reviewers.FirstOrDefault((Reviewer r) => r.UserId == permissions.User.Id);
							Reviewer serverUserReviewer = bbn.Reviewers != null ? bbn.Reviewers.FirstOrDefault((Reviewer r) => r.UserId == permissions.User.Id) : null;
							if (thisUserReviewer != null && serverUserReviewer != null && thisUserReviewer.Status != serverUserReviewer.Status)
							{
								forcedReviewerStatus = new ReviewerStatus?(serverUserReviewer.Status);
							}
						}
						return;
					}
					if (!CanModifyStatus(review, permissions.User))
					{
						ThrowFault(OperationResultStatus.AccessDenied, "Insufficient permissions to modify the review's status");
					}
					if (transition != null)
					{
						return;
					}
					if (userRole.IsManager() && review2.Status == ReviewStatus.Accepted && permissions.GetRoles().Contains(ReviewRole.Assignee))
					{
						forcePersistItem = true;
						forcedReviewerStatus = new ReviewerStatus?(ReviewerStatus.ReworkNeeded);
					}
					else if (userRole.IsManager() && review3.Status == ReviewStatus.Accepted && review2.Status == ReviewStatus.Pending)
					{
						forcePersistItem = true;
					}
					else
					{
						review2.Status = review3.Status;
					}
				}
			}

		    private void UpdateAssignees(Data.Review review, ReviewPermissions permissions)
			{
				if (bbn.Assignees == null || !permissions.IsModerator())
				{
					return;
				}
                Dictionary<Guid, Data.ReviewAssignee> dictionary = new Dictionary<Guid, Data.ReviewAssignee>();
                var reviewAssignees = bbo.GetContext().ReviewAssignees;
				
				foreach (Data.ReviewAssignee reviewAssignee2 in reviewAssignees.Where((Data.ReviewAssignee a) => a.ReviewId == bbn.Review.Id))
				{
					dictionary.Add(reviewAssignee2.Id, reviewAssignee2);
				}
				List<Guid> removedIds = new List<Guid>(dictionary.Keys);
				ReviewAssignee[] assignees2 = bbn.Assignees;
				for (int i = 0; i < assignees2.Length; i++)
				{
					ReviewAssignee assignee = assignees2[i];
					removedIds.Remove(assignee.Id);
					Data.ReviewAssignee assignee2;
					if (!dictionary.TryGetValue(assignee.Id, out assignee2))
					{
						assignee2 = new Data.ReviewAssignee();
						assignee2.Id = assignee.Id;
						assignee2.Review = review;
						bbo.GetContext().ReviewAssignees.Add(assignee2);
						dictionary.Add(assignee.Id, assignee2);
					}
					Serializer.ApplyAssignee(assignee2, assignee);
				}
				foreach (Guid current in removedIds)
				{
					dictionary.Remove(current);
				}
				if (ServiceUtils.FindDuplicate(dictionary.Values, (Data.ReviewAssignee r) => new KeyValuePair<Guid, Guid>(r.ReviewId, r.UserId), IsCheckedAssignee) != null)
				{
					ThrowFault(OperationResultStatus.ConstraintViolated, "The assignee item is duplicated");
				}
                bbo.GetContext().ReviewAssignees.RemoveRange(bbo.GetContext().ReviewAssignees.Where((Data.ReviewAssignee reviewAssignee) => removedIds.Contains(reviewAssignee.Id)));
			}

		    private void UpdateReviewers(Data.Review review, ReviewPermissions permissions, ReviewerStatus? forcedReviewerStatus, bool forcePersistItem)
			{
				if (bbn.Reviewers == null)
				{
					return;
				}
                Dictionary<Guid, Data.Reviewer> dictionary = new Dictionary<Guid, Data.Reviewer>();
                var reviewers = bbo.GetContext().Reviewers;
                
                foreach (Data.Reviewer item in reviewers.Where((Data.Reviewer r) => r.ReviewId == bbn.Review.Id))
                {
                    dictionary.Add(item.Id, item);
				}
				List<Guid> removedIds = new List<Guid>(dictionary.Keys);
				Reviewer[] reviewers2 = bbn.Reviewers;
				for (int i = 0; i < reviewers2.Length; i++)
				{
					Reviewer reviewer = reviewers2[i];
					bool flag = forcedReviewerStatus == null || (!forcePersistItem && reviewer.UserId != permissions.User.Id);
                    if (flag)
                    {
                        ReviewerStatus? num = forcedReviewerStatus;
                        if ((num.GetValueOrDefault() == ReviewerStatus.Pending & num != null) && dictionary.ContainsKey(reviewer.Id) && dictionary[reviewer.Id].Status == ReviewerStatus.ResponseRequired && bbn.Assignees != null && bbn.Assignees.Any((ReviewAssignee a) => a.UserId == permissions.User.Id))
                        {
                            flag = false;
						}
					}
					bool flag2 = !dictionary.ContainsKey(reviewer.Id) && permissions.User.Id == reviewer.UserId;
					if (!flag)
					{
						reviewer.Status = forcedReviewerStatus.Value;
					}
					removedIds.Remove(reviewer.Id);
					Data.Reviewer reviewer2;
					if (dictionary.TryGetValue(reviewer.Id, out reviewer2))
					{
						if (((permissions.IsAuthor() && reviewer.UserId == permissions.User.Id) && forcePersistItem) && bbn.Review.Status == ReviewStatus.Accepted)
						{
							reviewer.Status = ReviewerStatus.ReworkNeeded;
						}
						else if (flag)
						{
							reviewer.Status = reviewer2.Status;
						}
						if (!permissions.IsModerator())
						{
							ReviewerStatus status = reviewer.Status;
							Serializer.FillReviewer(reviewer, reviewer2);
							reviewer.Status = status;
						}
					}
					else
					{
						if (!(flag2 || permissions.IsModerator()))
						{
							continue;
						}
						reviewer2 = new Data.Reviewer();
						reviewer2.Id = reviewer.Id;
						reviewer2.Review = review;
                        bbo.GetContext().Reviewers.Add(reviewer2);
						dictionary.Add(reviewer.Id, reviewer2);
					}
					Serializer.ApplyReviewer(reviewer2, reviewer);
				}
				foreach (Guid current in removedIds)
				{
					dictionary.Remove(current);
				}
				if (ServiceUtils.FindDuplicate(dictionary.Values, (Data.Reviewer r) => new KeyValuePair<Guid, Guid>(r.ReviewId, r.UserId), IsCheckedReviewer) != null)
				{
					ThrowFault(OperationResultStatus.ConstraintViolated, "The reviewer item is duplicated");
				}
				if (permissions.IsModerator())
                {
                    bbo.GetContext().Reviewers.RemoveRange(bbo.GetContext().Reviewers.Where((Data.Reviewer reviewer) => removedIds.Contains(reviewer.Id)));
				}
			}
		}
	}
}
