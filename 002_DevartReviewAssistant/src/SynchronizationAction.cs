/*
 * Toolbar action that is enabled while the store is not updating; it checks for updates and then
 * reloads the store data.
 */
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant
{
	public class SynchronizationAction : ActionBase
	{
		public SynchronizationAction()
		{
		}

		protected override bool GetEnabledInternal()
		{
			return !Storage.Instance.IsInUpdate;
		}

		protected override bool PerformActionInternal(params object[] args)
		{
			Updater.CheckUpdate();
			Storage.Instance.GetData(true);
			return true;
		}
	}
}
