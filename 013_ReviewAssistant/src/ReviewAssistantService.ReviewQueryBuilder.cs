/*
 * Builds the query of ids for a user's reviews and holds the helpers that order, group and convert
 * its results. FilterReviewIds narrows the undeleted reviews of the given projects by optional
 * creation and change windows and by status. CompareReviewApiInfos orders results by project name,
 * then open before closed, then newest first. The grouping helpers tag each id with its position
 * and split the list into chunks of 1000. The converter helpers map stored users, project members
 * and repositories to shared models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.ServiceModel;
using System.ServiceProcess;
using System.Net.Security;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Data;
using Devart.ReviewAssistant.Models;
using Exception = System.Exception;
using Project = Devart.ReviewAssistant.Models.Project;
using Repository = Devart.ReviewAssistant.Data.Repository;
using User = Devart.ReviewAssistant.Data.User;
using UserProjectRole = Devart.ReviewAssistant.Data.ProjectUser;

sealed partial class ReviewAssistantService : IReviewAssistantHelp, IReviewAssistantService {
	#region Query

	private sealed partial class ReviewQueryBuilder {

		#region Review

		/// <summary>
		/// Reviews of other projects and deleted reviews are always left out. The query is only
		/// composed here and runs when the caller enumerates it.
		/// </summary>
		private IQueryable<Guid> FilterReviewIds(IEnumerable<Guid> projectIds) {
			IQueryable<Review> query = context.Reviews.Where(m => (projectIds.Contains(m.ProjectId) && !m.IsDeleted));

			// A bound left at DateTime.MinValue is skipped, so setting only CreatedSince gives an
			// open-ended window. Each "Since" bound is inclusive and each "Till" bound is
			// exclusive.
			if (filter.CreatedSince != DateTime.MinValue) {
				query = query.Where(m => (m.RowInfo.Created >= filter.CreatedSince));
			}
			if (filter.CreatedTill != DateTime.MinValue) {
				query = query.Where(m => (m.RowInfo.Created < filter.CreatedTill));
			}
			if (filter.ModifiedSince != DateTime.MinValue) {
				query = query.Where(m => (m.RowInfo.Modified >= filter.ModifiedSince));
			}
			if (filter.ModifiedTill != DateTime.MinValue) {
				query = query.Where(m => (m.RowInfo.Modified < filter.ModifiedTill));
			}
			// An empty status list means every status passes, not that nothing matches.
			if (filter.Statuses.Count > 0) {
				query = query.Where(m => filter.Statuses.Contains(m.Status));
			}

			return query.Select(m => m.Id);
		}

		#endregion

		#region Discussion

		private static int CompareRepositoriesByCreated(ReviewRepository x, ReviewRepository y) {
			return x.RowInfo.Created.CompareTo(y.RowInfo.Created);
		}

		private static DateTime GetEditionCreated(ReviewEdition e) {
			return e.RowInfo.Created;
		}

		#endregion

		#region Misc

		private static Guid GetProjectId(Project p) {
			return p.Id;
		}

		/// <summary>
		/// Sort the resultset by Project.Name, Review.Status and Review.Created
		/// Within a project, closed reviews go after the others; reviews of the same kind go from newest to oldest
		/// </summary>
		private static int CompareReviewApiInfos(ReviewApiInfo x, ReviewApiInfo y) {
			// Project names are compared first, and the status and date checks only run when the
			// names are equal.
			int c = x.Project.Name.CompareTo(y.Project.Name);
			if (c == 0) {
				if (x.Review.Status == ReviewStatus.Closed && y.Review.Status != ReviewStatus.Closed) {
					return 1;
				} else if (x.Review.Status != ReviewStatus.Closed && y.Review.Status == ReviewStatus.Closed) {
					return -1;
				} else {
					// The date order is negated so newer reviews come first. If x is newer,
					// CompareTo gives 1, which becomes -1 and puts x first.
					return -1 * x.Review.RowInfo.Created.CompareTo(y.Review.RowInfo.Created);
				}
			} else {
				return c;
			}
		}

		private static string GetAssigneeName(ReviewAssignee assignee) {
			return assignee.User.FullName;
		}

		private static string GetReviewerName(Reviewer reviewer) {
			return reviewer.User.FullName;
		}

		/// <summary>
		/// The (id, index) parameter order matches the element and index arguments of the indexed
		/// Select overload.
		/// </summary>
		private static IndexedPair<int, Guid> MakeGroupKey(Guid id, int index) {
			return new IndexedPair<int, Guid>(index, id);
		}

		private static int GetGroupKeyPart(IndexedPair<int, Guid> pair) {
			// Integer division puts positions 0 to 999 under key 0 and 1000 to 1999 under key 1.
			// For example, position 2500 gets key 2.
			return pair.Index / 1000;
		}

		private static Guid[] ToGuidArray(IGrouping<int, IndexedPair<int, Guid>> group) {
			// The selector delegate is created on the first call and stored in a static field for
			// later calls.
			if (IdSelector == null) {
				IdSelector = new Func<IndexedPair<int, Guid>, Guid>(GetGuidValue);
			}
			return group.Select(IdSelector).ToArray();
		}

		private static Guid GetGuidValue(IndexedPair<int, Guid> pair) {
			return pair.Value;
		}

		#endregion Misc
	}

	#endregion

	/// <summary>
	/// Each mapping method passes one entity to ModelMapper, so its methods can be passed wherever
	/// a Converter delegate is expected.
	/// </summary>
	private sealed class HierarchyDataBuilder {
		private static Converter<User, Devart.ReviewAssistant.Models.User> userConverter;
		private static Converter<Project, Guid> projectIdConverter;
		private static Converter<UserProjectRole, Devart.ReviewAssistant.Models.ProjectUser> projectUserConverter;
		private static Converter<Repository, Devart.ReviewAssistant.Models.Repository> repositoryConverter;

		private static Devart.ReviewAssistant.Models.User ToModelUser(User user) {
			return ModelMapper.ToUserModel(user);
		}

		private static Guid GetProjectIdValue(Project project) {
			return project.Id;
		}

		private static Devart.ReviewAssistant.Models.ProjectUser ToModelProjectUser(UserProjectRole projectUser) {
			return ModelMapper.ToProjectUserModel(projectUser);
		}

		private static Devart.ReviewAssistant.Models.Repository ToModelRepository(Repository repository) {
			return ModelMapper.ToRepositoryModel(repository);
		}
	}
}
