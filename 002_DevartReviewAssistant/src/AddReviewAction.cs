/*
 * Starts a new review. It first checks for unsaved changes in the reviews view, then the user
 * picks a writable project. It then creates a pending review that the current user authors and is
 * assigned to, adds it to the review change context and opens it. Subclasses can change how the
 * review is built and which projects count as writable. Errors from invalid operations or version
 * control are shown to the user instead of being thrown further.
 */
using System;
using Devart.Common;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Resources;
using Devart.ReviewAssistant.Store;
using Devart.ReviewAssistant.VersionControl;
using Devart.ReviewAssistant.View;

namespace Devart.ReviewAssistant
{
	public class AddReviewAction : ActionBase
	{
		protected readonly IServiceProvider _serviceProvider;

		public AddReviewAction(IServiceProvider serviceProvider)
		{
			_serviceProvider = serviceProvider;
		}

		protected virtual Review CreateReviewInstance()
		{
			var currentUser = Storage.Instance.CurrentUser;
			var currentProject = Storage.Instance.CurrentProject;

			if (currentProject == null)
				return null;

			var review = new Review
				{
					Id = GuidHelper.NewGuid(),
					Project = currentProject,
					Author = currentUser,
					Status = ReviewStatus.Pending
				};
			// In the full workflow the author also moderates; the simple workflow leaves the
			// moderator unset.
			if (!currentProject.SimpleWorkflow)
				review.Moderator = currentUser;

			var assignee = new ReviewAssignee
				{
					Id = GuidHelper.NewGuid(),
					Review = review,
					User = currentUser
				};
			review.Assignees.Add(assignee);

			return review;
		}

		protected override bool GetEnabledInternal()
		{
			// Disabled while an added review is still uncommitted, so only one new review is
			// pending at a time.
			if (Storage.Instance.IsInUpdate || ChangeContexts.Reviews.AddedItemsCount != 0)
				return false;

			return AccessHelper.AnyActiveProject(a => AccessHelper.CanAddReview(a.Id));
		}

		protected virtual IList<Project> GetWritableProjects()
		{
			return AccessHelper.AllActiveProjects(a => !a.IsReadOnly && AccessHelper.CanAddReview(a.Id));
		}

		protected sealed override bool PerformActionInternal(params object[] args)
		{
			try
			{
				var viewModel = GlobalServiceProvider.GetService<BoardViewModel>();
				if (viewModel != null && viewModel.ReviewsViewModel != null && !viewModel.ReviewsViewModel.CheckChanges())
					return false;

				Project project = null;
				var projects = GetWritableProjects();
				if (projects.Count > 0)
				{
					project = ProjectSelector.SelectCurrentProject(projects, Strings.NewReviewProject);
				}
				else if (AccessHelper.AnyActiveProject(a => AccessHelper.CanAddReview(a.Id)))
				{
					var projectName = string.Empty;
					foreach (var p in Storage.Instance.Projects.Items)
						if (!p.IsReadOnly)
						{
							projectName = p.Name;
							break;
						}
					MessageWindow.Show(string.Format(CultureInfo.CurrentCulture, Strings.CurrentLicenseAllowsOneProject, projectName), 
						MessageIconType.Info, MessageBoxButton.OK);
					return false;
				}
				else
				{
					return false;
				}
				if (project == null)
					return false;

				// The review takes its project from Storage.CurrentProject, not from the project
				// variable above.
				var newReview = CreateReviewInstance();
				if (newReview == null)
					return false;

				ChangeContexts.Reviews.AddItem(newReview);

				EventAggregator.Instance.ToReview(newReview);
				return true;
			}
			catch (InvalidOperationException e)
			{
				MessageWindow.Show(e.Message, MessageIconType.Error, MessageBoxButton.OK);
				return false;
			}
			catch (VCException e)
			{
				MessageWindow.Show(e.Message, MessageIconType.ConnectionError, MessageBoxButton.OK);
				return false;
			}
		}
	}
}
