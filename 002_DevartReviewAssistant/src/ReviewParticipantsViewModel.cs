using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant
{
	/// <summary>
	/// Description of the users of this review.
	/// </summary>
	public class ReviewParticipantsViewModel : ReviewSectionViewModel
	{
		private readonly ReviewAssigneesViewModel assigneesViewModel;

		private readonly ReviewModeratorsViewModel moderatorsViewModel;

		private readonly ReviewReviewersViewModel reviewersViewModel;

		private readonly ReviewWatchersViewModel watchersViewModel;

		/// <summary>
		/// Initializes a new instance of the <see cref="ReviewParticipantsViewModel"/> class.
		/// </summary>
		/// <param name="review">The review.</param>
		public ReviewParticipantsViewModel(ReviewViewModel review) : base(review, null, ReviewViewEntityType.Participants)
		{
			assigneesViewModel = new ReviewAssigneesViewModel(review);
			moderatorsViewModel = new ReviewModeratorsViewModel(review);
			reviewersViewModel = new ReviewReviewersViewModel(review);
			watchersViewModel = new ReviewWatchersViewModel(review);
		}

		/// <summary>
		/// Gets the moderators view model.
		/// </summary>
		/// <value>The moderators view model.</value>
		public ReviewModeratorsViewModel Moderators
		{
			get
			{
				return moderatorsViewModel;
			}
		}

		/// <summary>
		/// Gets the reviewers view model.
		/// </summary>
		/// <value>The reviewers view model.</value>
		public ReviewReviewersViewModel Reviewers
		{
			get
			{
				return reviewersViewModel;
			}
		}

		/// <summary>
		/// Gets the assignees view model.
		/// </summary>
		/// <value>The assignees view model.</value>
		public ReviewAssigneesViewModel Assignees
		{
			get
			{
				return assigneesViewModel;
			}
		}

		/// <summary>
		/// Gets the watchers view model.
		/// </summary>
		/// <value>The watchers view model.</value>
		public ReviewWatchersViewModel Watchers
		{
			get
			{
				return watchersViewModel;
			}
		}
	}
}
