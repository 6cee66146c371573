/*
 * Validates an incoming review save against the caller's roles and applies it to the Entity
 * Framework data context, working from the shared currentInfo (the submitted review graph) and
 * context. ApplyReviewTransition settles the review status and yields a reviewer status plus a
 * forced flag. It also nulls collections the caller may not change. It must therefore run before
 * the sync methods, which skip null collections and take its outputs as inputs. SyncAssignees,
 * SyncReviewers and SyncRepositories merge submitted rows with stored rows by Id.
 * ComputeReviewStatus derives an overall status from the submitted reviewers.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Models;
using Data = Devart.ReviewAssistant.Data;
using Models = Devart.ReviewAssistant.Models;

/// <summary>
/// Implements methods for work with Review Assistant services (WCF-service)
/// </summary>
internal sealed partial class ReviewAssistantService : IReviewAssistantService, IReviewAssistantHelp
{
    private sealed partial class ReviewChangeProcessor
    {
        #region Add/Modify Review (Helper methods)
        /// <summary>
        /// Decides the effective status change for the save. It writes newReview.Status back when a
        /// change is not allowed and returns the reviewer status to spread (reviewerStatusChanged)
        /// and whether it applies to every reviewer (forcedStatus). When previousInfo is null the
        /// review is treated as new.
        /// </summary>
        private void ApplyReviewTransition(
            ProjectAccess access, ReviewInfo previousInfo, CallerContext caller, out ReviewerStatus? reviewerStatusChanged, 
            out bool forcedStatus)
        {
            Review newReview = currentInfo.Review;
            Review oldReview = null;
            
            if (previousInfo != null)
            {
                oldReview = previousInfo.Review;

                // Если у пользователя нет прав на изменение объектов ревью или ревьюеров (например, ревьюер может менять статус ревью только в разрешенные состояния)
                // то запись пропускаем в этом месте, но обрабатываем переход состояний ревью
                var isReviewEdit = ReviewWorkflow.CanModifyFileItems(caller.GetRoles());
                if (!isReviewEdit)
                {
                    // Callers without file-edit rights keep the stored project, and nulling these
                    // collections makes SyncRepositories return at once, so their repository,
                    // edition and file data is ignored while the status change is still processed.
                    currentInfo.Review.ProjectId = oldReview.ProjectId;
                    currentInfo.Repositories = null;
                    currentInfo.Editions = null;
                    currentInfo.FileItems = null;
                }
            }

            forcedStatus = false;
            reviewerStatusChanged = null;

            if (newReview.IsDeleted)
            {
                // Мягкое удаление Review
                // Если приходят объекты ревью, пусть и неизменные, то при мягком удалении из них нужно 
                // брать только поля, которые присутствуют в сохраненном объекте
                if (oldReview == null)
                    return;

                if (!ReviewWorkflow.CanRemoveReview(caller.GetRoles()))
                    ThrowResultError(OperationResultStatus.WrongReviewWorkflow, ResourceDecoder.GetText(-1621922798));

                // The stored fields replace whatever the client sent. IsDeleted is set again
                // afterwards so the deletion holds whatever Assign copied. Nulling Reviewers makes
                // SyncReviewers skip the save.
                newReview.Assign(oldReview);
                newReview.IsDeleted = true;

                currentInfo.Repositories = null;
                currentInfo.Editions = null;
                currentInfo.FileItems = null;
                currentInfo.Reviewers = null;
                forcedStatus = true;
                return;
            }

            // Добавление и редактирование
            if (oldReview == null)
            {
                // A new review always starts in Preparing, whatever status the client sent, and
                // every reviewer is forced to Preparing too.
                newReview.Status = ReviewStatus.Pending;
                reviewerStatusChanged = ReviewerStatus.Pending;
                forcedStatus = true;
                return;
            }

            // The workflow lookup uses the caller's roles and the old and new status. A null
            // result means no defined transition, which is handled further down.
            var transition = ReviewWorkflow.GetTransition(caller.GetRoles(), oldReview.Status, newReview.Status);
            if (transition != null)
            {
                forcedStatus = transition.ForcedTransition;
                reviewerStatusChanged = transition.ReviewerStatusTo;
            }

            // Only reached when a transition supplied a reviewer status. If the review status did
            // not change or the transition is not forced, forcedStatus instead reports whether all
            // submitted reviewers already have that status. Example: target Ready with reviewers
            // [Ready, Ready] gives true; [Ready, Preparing] gives false.
            if (reviewerStatusChanged.HasValue && (newReview.Status == oldReview.Status || !forcedStatus))
            {
                var status = reviewerStatusChanged.Value;
                forcedStatus = currentInfo.Reviewers.All(delegate(Reviewer reviewer) { return reviewer.Status == status; });
            }

            // With an unchanged review status, the only status change left to detect is the
            // caller's own reviewer row.
            if (newReview.Status == oldReview.Status)
            {
                if (!forcedStatus)
                {
                    // Both lookups match by user, not by reviewer Id. A change is reported only
                    // when the caller has a row in both the old and the new review.
                    var oldReviewer = previousInfo.Reviewers.FirstOrDefault(delegate(Reviewer reviewer) { return caller.CurrentUser.Id == reviewer.UserId; });
                    var newReviewer = currentInfo.Reviewers.FirstOrDefault(delegate(Reviewer reviewer) { return caller.CurrentUser.Id == reviewer.UserId; });
                    if (oldReviewer != null && newReviewer != null)
                    {
                        if (oldReviewer.Status != newReviewer.Status)
                            reviewerStatusChanged = newReviewer.Status;
                    }
                }
                return;
            }

            // Changing the review status requires the caller to be a participant of the stored
            // review; otherwise the save is rejected.
            if (!IsReviewParticipant(previousInfo, caller.CurrentUser))
                ThrowResultError(OperationResultStatus.WrongReviewWorkflow, ResourceDecoder.GetText(-1621922602));

            if (transition != null)
				return;
            
			// Moderator fallbacks for changes with no workflow transition. A moderator who is also
			// a reviewer and sets ChangesRequired forces every reviewer to Ready.
			if (access.IsModerator() && newReview.Status == ReviewStatus.ReworkNeeded && caller.GetRoles().Contains(ReviewRole.Reviewer))
            {
                forcedStatus = true;
                reviewerStatusChanged = ReviewerStatus.Ready;
                return;
            }

            // A moderator moving ChangesRequired back to Preparing is accepted as forced, with no
            // reviewer status to spread.
            if (access.IsModerator() && oldReview.Status == ReviewStatus.ReworkNeeded && newReview.Status == ReviewStatus.Pending)
            {
                forcedStatus = true;
                return;
            }

            // Any other undefined change is silently dropped by restoring the stored status
            // instead of throwing.
            newReview.Status = oldReview.Status;
        }

        /// <summary>
        /// Merges submitted assignees with stored ones by Id. Only moderators can change them, and
        /// a null list means no change at all.
        /// </summary>
        private void SyncAssignees(Data.Review newReview, CallerContext caller)
        {
            if (currentInfo.Assignees == null || !caller.CanModerate())
                return;

            var assignees = new Dictionary<Guid, Data.ReviewAssignee>();
            foreach (var assignee in context.GetDataContext().ReviewAssignees.Where(item => item.ReviewId == currentInfo.Review.Id))
				assignees.Add(assignee.Id, assignee);
            
            // Starts with every stored Id; each submitted assignee strikes its own Id, so what
            // remains is stored rows that are no longer sent.
            var unreferencedAssigneees = new List<Guid>(assignees.Keys);
            foreach (var assignee in currentInfo.Assignees)
            {
                unreferencedAssigneees.Remove(assignee.Id);
                Data.ReviewAssignee assigneeEntity;
                if (!assignees.TryGetValue(assignee.Id, out assigneeEntity))
                {
                    assigneeEntity = new Data.ReviewAssignee();
                    assigneeEntity.Id = assignee.Id;
                    assigneeEntity.Review = newReview;
                    context.GetDataContext().ReviewAssignees.Add(assigneeEntity);
                    // New entities go into the dictionary as well, so the duplicate check below
                    // sees stored and added assignees together.
                    assignees.Add(assignee.Id, assigneeEntity);
                }

                ModelMapper.FillReviewAssigneeData(assigneeEntity, assignee);
            }

            // Dropping unreferenced rows first limits the duplicate check to the assignees that
            // will remain.
            foreach (var assigneeId in unreferencedAssigneees)
                assignees.Remove(assigneeId);

		    // Rows that share the key built by GetAssigneeKey count as duplicates unless
		    // IsAssigneeExcluded filters them out. A duplicate aborts the save before any stored
		    // row is deleted.
		    var duplicateAssignee = ReviewHelpers.FindFirstDuplicate<Data.ReviewAssignee, KeyValuePair<Guid, Guid>>(assignees.Values, GetAssigneeKey, IsAssigneeExcluded);
			if (duplicateAssignee != null)
			    ThrowResultError(OperationResultStatus.Error, ResourceDecoder.GetText(-1621922440));

            context.GetDataContext().ReviewAssignees.RemoveRange(context.GetDataContext().ReviewAssignees.Where(
                item => unreferencedAssigneees.Contains(item.Id)));
        }

        /// <summary>
        /// Merges submitted reviewers with stored ones. reviewStatus and forcedStatus come from
        /// ApplyReviewTransition, and a null Reviewers list (as after soft delete) skips the merge.
        /// </summary>
        private void SyncReviewers(Data.Review newReview, CallerContext caller, ReviewerStatus? reviewStatus, bool forcedStatus)
        {
            if (currentInfo.Reviewers == null)
                return;

            var reviewers = new Dictionary<Guid, Data.Reviewer>();
            foreach (var reviewer in context.GetDataContext().Reviewers.Where(item => item.ReviewId == currentInfo.Review.Id))
				reviewers.Add(reviewer.Id, reviewer);
            
            var unreferencedReviewers = new List<Guid>(reviewers.Keys);
            foreach (var reviewer in currentInfo.Reviewers)
            {
                // A forced status goes to every reviewer; otherwise only to the caller's own row.
                // Example: reviewStatus Ready, not forced, rows for the caller and another user:
                // only the caller's row becomes Ready, and the other keeps its stored status
                // below.
                var isReviewerStatusChanged = reviewStatus.HasValue && (forcedStatus || reviewer.UserId == caller.CurrentUser.Id);
                var currentUserNewReviewer = !reviewers.Keys.Contains(reviewer.Id) && caller.CurrentUser.Id == reviewer.UserId;
                if (isReviewerStatusChanged)
                    reviewer.Status = reviewStatus.Value;

				unreferencedReviewers.Remove(reviewer.Id);
                Data.Reviewer reviewerEntity;
                if (reviewers.TryGetValue(reviewer.Id, out reviewerEntity))
                {
                    // When a forced save ends in ChangesRequired, the caller's own stored row is
                    // set to Ready. Rows the status was not meant for revert to their stored
                    // status, so a client cannot change other reviewers' statuses.
                    if (caller.CanRead() && reviewer.UserId == caller.CurrentUser.Id && forcedStatus && currentInfo.Review.Status == ReviewStatus.ReworkNeeded)
                        reviewer.Status = ReviewerStatus.Ready;
                    else if (!isReviewerStatusChanged)
                        reviewer.Status = reviewerEntity.Status;

                    // Non-moderators get every other field reloaded from the stored entity; only
                    // the status worked out above is kept.
                    if (!caller.CanModerate())
                    {
                        var reviewerStatus = reviewer.Status;
                        ModelMapper.FillReviewerModel(reviewer, reviewerEntity);
                        reviewer.Status = reviewerStatus;
                    }
                }
                else
                {
                    // Non-moderators may add only their own reviewer row. Other new rows are
                    // skipped and never reach the data context.
                    if (!caller.CanModerate() && !currentUserNewReviewer)
                        continue;

                    // Add new Reviewer object
                    reviewerEntity = new Data.Reviewer();
                    reviewerEntity.Id = reviewer.Id;
                    reviewerEntity.Review = newReview;
                    context.GetDataContext().Reviewers.Add(reviewerEntity);
                    reviewers.Add(reviewer.Id, reviewerEntity);
                }

                ModelMapper.FillReviewerData(reviewerEntity, reviewer);
            }

            foreach (var reviewerId in unreferencedReviewers)
				reviewers.Remove(reviewerId);
            
			// Duplicates are detected on the key from GetReviewerKey, ignoring rows
			// IsReviewerExcluded accepts. A duplicate throws before any deletion.
			var duplicateReviewer = ReviewHelpers.FindFirstDuplicate<Data.Reviewer, KeyValuePair<Guid, Guid>>(reviewers.Values, GetReviewerKey, IsReviewerExcluded);
			if (duplicateReviewer != null)
			    ThrowResultError(OperationResultStatus.Error, ResourceDecoder.GetText(-1621922474));
			
			// Удаление неиспользуемых объектов Reviewer
            if (caller.CanModerate())
            {
                context.GetDataContext().Reviewers.RemoveRange(context.GetDataContext().Reviewers.Where(
                    item => unreferencedReviewers.Contains(item.Id)));
            }
        }

        /// <summary>
        /// Сохранение репозиториев и связанных редакций.
        /// </summary>
        /// <param name="newReview"> Ревью. </param>
        private void SyncRepositories(Data.Review newReview)
        {
            // An empty array is treated like null, so sending no repositories never deletes stored
            // ones.
            if (currentInfo.Repositories == null || currentInfo.Repositories.Length == 0)
                return;

            // Create ReviewRepository and ReviewEdition objects
            var reviewRepositories = new Dictionary<Guid, Models.ReviewRepository>();
            var reviewEditions = new Dictionary<Guid, Models.ReviewEdition>();
            // Links the submitted model graph first: repositories to the review, editions to their
            // repository by ReviewRepositoryId, files to their edition by ReviewEditionId.
            // Editions or files whose parent Id is not in the submission stay unlinked and are not
            // saved below. A repeated Id makes Dictionary.Add throw.
            foreach (Models.ReviewRepository repository in currentInfo.Repositories)
            {
                repository.Review = currentInfo.Review;
                currentInfo.Review.Repositories.Add(repository);
                reviewRepositories.Add(repository.Id, repository);
            }

            if (currentInfo.Editions != null)
            {
                foreach (Models.ReviewEdition edition in currentInfo.Editions)
                {
                    Models.ReviewRepository reviewRepository;
                    if (reviewRepositories.TryGetValue(edition.ReviewRepositoryId, out reviewRepository))
                    {
                        edition.ReviewRepository = reviewRepository;
                        reviewRepository.Editions.Add(edition);
                    }
                    reviewEditions.Add(edition.Id, edition);
                }

                if (currentInfo.FileItems != null)
                {
                    foreach (FileItem file in currentInfo.FileItems)
                    {
                        Models.ReviewEdition reviewEdition;
                        if (reviewEditions.TryGetValue(file.ReviewEditionId, out reviewEdition))
                        {
                            reviewEdition.FileItems.Add(file);
                            file.ReviewEdition = reviewEdition;
                        }
                    }
                }
            }

            // Load existing repositories
            var dbReviewRepositories = new Dictionary<Guid, Data.ReviewRepository>();
            var existingReviewRepositories =
                from item in context.GetDataContext().ReviewRepositories
                where item.ReviewId == currentInfo.Review.Id
                select item;

            foreach (var repository in existingReviewRepositories)
            {
                dbReviewRepositories.Add(repository.Id, repository);
            }

            // Stored repositories the submission no longer lists get RemoveEditionsFrom with
            // int.MinValue, the lowest edition number possible, before the repository rows
            // themselves are removed.
            var unreferencedRepositories = new Dictionary<Guid, Data.ReviewRepository>(dbReviewRepositories);

            // Delete unused ReviewRepository objects
            foreach (Models.ReviewRepository repository in currentInfo.Repositories)
            {
                if (dbReviewRepositories.ContainsKey(repository.Id))
                    unreferencedRepositories.Remove(repository.Id);
            }

            foreach (Data.ReviewRepository repository in unreferencedRepositories.Values)
            {
                RemoveEditionsFrom(repository, int.MinValue);
            }
            context.GetDataContext().ReviewRepositories.RemoveRange(unreferencedRepositories.Values);

            foreach (Models.ReviewRepository repository in currentInfo.Repositories)
            {
                int maxEditionNo;
                Data.ReviewRepository reviewRepositoryEntity;
                if (dbReviewRepositories.TryGetValue(repository.Id, out reviewRepositoryEntity))
                {
                    // Git repositories use int.MinValue as the threshold. Others use the smallest
                    // submitted EditionNo, for example editions 3, 5 and 4 give 3. With no
                    // editions, int.MaxValue is passed.
                    if (reviewRepositoryEntity.Repository.Info.Type == RepositoryType.Git)
                    {
                        maxEditionNo = int.MinValue;
                    }
                    else
                    {
                        maxEditionNo = int.MaxValue;
                        foreach (var e in repository.Editions)
                        {
                            maxEditionNo = Math.Min(maxEditionNo, e.EditionNo);
                        }
                    }
                    RemoveEditionsFrom(reviewRepositoryEntity, maxEditionNo);
                }
                else
                {
                    reviewRepositoryEntity = ModelMapper.ToReviewRepositoryData(repository);
                    reviewRepositoryEntity.Review = newReview;
                    context.GetDataContext().ReviewRepositories.Add(reviewRepositoryEntity);
                }

                ReviewHelpers.ApplyRowInfo(context, reviewRepositoryEntity);

                // Every submitted edition and its linked files are added as new rows, whether or
                // not the repository was already stored.
                foreach (Models.ReviewEdition edition in repository.Editions)
                {
                    var reviewEditionEntity = ModelMapper.ToReviewEditionData(edition);
                    ReviewHelpers.ApplyRowInfo(context, reviewEditionEntity);
                    reviewEditionEntity.ReviewRepository = reviewRepositoryEntity;
                    context.GetDataContext().ReviewEditions.Add(reviewEditionEntity);

                    foreach(FileItem f in edition.FileItems)
                    {
                        var entity = ModelMapper.ToFileItemData(f);
                        ReviewHelpers.ApplyRowInfo(context, entity);
                        entity.Edition = reviewEditionEntity;
                        context.GetDataContext().FileItems.Add(entity);
                    }
                }
            }
        }

	    /// <summary>
	    /// Derives the overall status from the submitted reviewers only. No reviewers gives
	    /// Preparing. Any reviewer matching IsReviewerUnreviewed also gives Preparing, and that
	    /// check wins over IsReviewerBlocked, which gives InProgress. Otherwise the result is
	    /// Approved. Example: one reviewer of each kind yields Preparing.
	    /// </summary>
	    private ReviewStatus ComputeReviewStatus(Data.Review review)
	    {
	        if (currentInfo.Reviewers == null || currentInfo.Reviewers.Length == 0)
	            return ReviewStatus.Pending;

            var hasDiscussing = currentInfo.Reviewers.Any(IsReviewerUnreviewed);
            var hasReviewers = currentInfo.Reviewers.Any(IsReviewerBlocked);

            if (hasDiscussing)
                return ReviewStatus.Pending;
            if (hasReviewers)
                return ReviewStatus.ReworkNeeded;
            
            return ReviewStatus.Accepted;
        }
        #endregion
    }
}
