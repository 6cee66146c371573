/*
 * Binding source for one notification window. It exposes the message and its slot location, and
 * turns the close callback and the message's click action into commands.
 */
using System;
using System.Windows.Input;

using Devart.ReviewAssistant.View;

namespace Devart.ReviewAssistant
{
	public class NotifyMessageViewModel
	{
		private readonly Action _closedAction;

		private ICommand _closeCommand;
		private ICommand _clickedCommand;

		private NotifyMessage _message;
		private AnimatedLocation _location;

		public NotifyMessageViewModel(NotifyMessage message, AnimatedLocation location, Action closedAction)
		{
			// All three arguments are required; a null one throws ArgumentNullException.
			if (message == null) throw new ArgumentNullException("message");
			if (location == null) throw new ArgumentNullException("location");
			if (closedAction == null) throw new ArgumentNullException("closedAction");

			Message = message;
			Location = location;
			_closedAction = closedAction;
		}

		public NotifyMessage Message
		{
			get { return _message; }
			private set { _message = value; }
		}

		public AnimatedLocation Location
		{
			get { return _location; }
			private set { _location = value; }
		}

		public ICommand CloseCommand
		{
			// Closing runs the callback given to the constructor, which the manager uses to free
			// the message's slot.
			get { return _closeCommand ?? (_closeCommand = new DelegateCommand(() => _closedAction())); }
		}

		public ICommand ClickedCommand
		{
			// Null when the message has no click action, so the binding gets no command; once
			// created, the command is cached.
			get { return _clickedCommand ?? (Message.ClickedAction != null ? _clickedCommand = new DelegateCommand(() => OnMessageClicked()) : null); }
		}

		private void OnMessageClicked()
		{
			Message.ClickedAction();
		}
	}
}
