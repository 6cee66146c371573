/*
 * Keeps a most-recently-used list of watcher groups as an options model, and any change of that
 * list raises the model's change notification. Assigning from another instance replaces the
 * contents, while a null source or list keeps the current ones.
 */
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using System;

namespace Devart.ReviewAssistant.Store
{
	public class RecentWatchersOptions : ModelBase<RecentWatchersOptions>
	{
		private MruList<UserGroup> watchers;

		public RecentWatchersOptions()
		{
			this.watchers = new MruList<UserGroup>(50);
			// Hooked up in the constructor so each list edit is reported through the model.
			watchers.Changed += OnWatchersChanged;
		}

		public MruList<UserGroup> Watchers
		{
			get { return watchers; }
		}

		protected override void AssignInternal(RecentWatchersOptions obj)
		{
			if (obj != null && obj.Watchers != null)
			{
				this.watchers.Clear();
				foreach (UserGroup userGroup in obj.Watchers)
					this.watchers.Add(userGroup);
			}
		}

		void OnWatchersChanged(object sender, EventArgs e)
		{
			base.OnChange();
		}
	}
}
