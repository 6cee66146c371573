/*
 * Keeps a most-recently-used list of reviewer groups as an options model, forwarding every change
 * of the list to the model's own change notification. Assigning from another instance replaces the
 * list contents; a null source or list leaves them unchanged.
 */
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using System;

namespace Devart.ReviewAssistant.Store
{
	public class RecentReviewersOptions : ModelBase<RecentReviewersOptions>
	{
		private MruList<UserGroup> reviewers;

		public RecentReviewersOptions()
		{
			this.reviewers = new MruList<UserGroup>(50);
			// Subscribed once here so that any edit to the list marks the options as changed.
			reviewers.Changed += OnReviewersChanged;
		}

		public MruList<UserGroup> Reviewers
		{
			get { return reviewers; }
		}

		protected override void AssignInternal(RecentReviewersOptions obj)
		{
			if (obj != null && obj.Reviewers != null)
			{
				this.reviewers.Clear();
				foreach (UserGroup userGroup in obj.Reviewers)
					this.reviewers.Add(userGroup);
			}
		}

		void OnReviewersChanged(object sender, EventArgs e)
		{
			base.OnChange();
		}
	}
}
