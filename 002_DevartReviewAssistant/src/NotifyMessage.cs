/*
 * Immutable data for one notification: its text, whether it hides itself, and an optional action
 * to run on click.
 */
using System;

namespace Devart.ReviewAssistant
{
	public class NotifyMessage
	{
		public NotifyMessage(string text, bool isAutoHide, Action clickedAction)
		{
			Text = text;
			IsAutoHide = isAutoHide;
			ClickedAction = clickedAction;
		}

		public string Text { get; private set; }
		public bool IsAutoHide { get; private set; }
		public Action ClickedAction { get; private set; }
	}
}
