/*
 * Single shared entry point that wraps each notification text in a message whose click runs the
 * show-board action. It hands that message to one NotifyMessageManager, which is started when the
 * service is created.
 */
using System.Windows.Controls;

using Devart.ReviewAssistant.View;

namespace Devart.ReviewAssistant
{
	public class NotifyMessageService
	{
		private NotifyMessageManager _notifyMessageManager;

		public static NotifyMessageService Instance = new NotifyMessageService();

		private NotifyMessageService()
		{
			_notifyMessageManager = new NotifyMessageManager();
			_notifyMessageManager.Start();
		}

		public void ShowNotification(string notification, bool autoHide)
		{
			NotifyMessage msg = new NotifyMessage(notification, autoHide, () =>
			{
				ActionsManager.Get<ShowBoardAction>().Execute();
			});
			_notifyMessageManager.EnqueueMessage(msg);
		}
	}

}
