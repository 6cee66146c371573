/*
 * Creates reviews the same way as AddReviewAction, but records the id of each review it creates in
 * a static property. That property is shared by all instances, so other code can read which review
 * was last created this way.
 */
using System;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant
{
	public class AddInitialReviewAction : AddReviewAction
	{
		public AddInitialReviewAction(IServiceProvider serviceProvider)
			: base(serviceProvider)
		{
		}

		private static Guid? _newInitialReviewId;

		public static Guid? NewInitialReviewId
		{
			get
			{
				return _newInitialReviewId;
			}
			set
			{
				_newInitialReviewId = value;
			}
		}

		protected override Review CreateReviewInstance()
		{
			var review = base.CreateReviewInstance();
			if (review != null)
				NewInitialReviewId = review.Id;
			return review;
		}
	}
}
