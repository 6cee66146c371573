/*
 * Shows notification windows stacked upward from the bottom right of the work area, with as many
 * slots as fit the screen. EnqueueMessage drops a message whose text is already queued or shown,
 * queues it and starts a background loop. Once a second the loop puts the next queued message into
 * the first free slot and creates its window through the main window's dispatcher. Closing a
 * message frees its slot and its text. The loop ends and Stop runs once the queue is empty or
 * cancellation is requested; the next EnqueueMessage starts it again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

using Devart.ReviewAssistant.View;

using Microsoft.Win32;

namespace Devart.ReviewAssistant
{
	public class NotifyMessageManager
	{
		private readonly object _syncObject = new object();
		private readonly int _maxNumberOfVisibleMessages;
		
		/// <summary>
		/// An entry is removed when its message's close action runs.
		/// </summary>
		private readonly HashSet<string> _visibleMessagesCache = new HashSet<string>(); //Кэш сообщений для отображения
		private readonly ConcurrentQueue<NotifyMessage> _messageQueue; //Очередь сообщений для отображения
		private readonly List<Window> _visibleWindows = new List<Window>(); //Отобажаемые на экране окна

		private CancellationTokenSource _cancellationTokenSource;
		private bool _isEnabled;
		/// <summary>
		/// One entry per slot: null marks a free slot, and the index selects the matching entry of
		/// _animatedLocations.
		/// </summary>
		private NotifyMessageViewModel[] _visibleMessages;
		private AnimatedLocation[] _animatedLocations;

		public NotifyMessageManager()
		{
			// Half the work-area height, capped at 640, divided by 90 per slot with integer
			// division. A 1040-high work area gives 520 / 90 = 5 slots; a 2000-high one gives 640
			// / 90 = 7.
			_maxNumberOfVisibleMessages = Math.Min((int)SystemParameters.WorkArea.Height / 2, 640) / 90;

			_visibleMessages = new NotifyMessageViewModel[_maxNumberOfVisibleMessages];
			_messageQueue = new ConcurrentQueue<NotifyMessage>();
			_animatedLocations = GetAnimatedLocations();
			SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;

			_isEnabled = false;
		}

		public bool IsStarted
		{
			get { return _isEnabled; }
		}

		public void Start()
		{
			lock (_syncObject)
			{
				// The flag is checked and set under the lock, so calling Start while a loop is
				// running does nothing.
				if (!_isEnabled)
				{
					_cancellationTokenSource = new CancellationTokenSource();
					StartProcessingTask(_cancellationTokenSource.Token);
					_isEnabled = true;
				}
			}
		}

		public void Stop()
		{
			lock (_syncObject)
			{
				if (_isEnabled)
				{
					CancelAllTasks();
					_isEnabled = false;
				}
			}
		}
		
		public void EnqueueMessage(NotifyMessage msg)
		{
			// Duplicates are judged by text alone; the same text can be shown again only after its
			// close action removes it from the cache.
			if (_visibleMessagesCache.Contains(msg.Text)) return;
			_visibleMessagesCache.Add(msg.Text);
			_messageQueue.Enqueue(msg);

			Start();
		}


		private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
		{
			_animatedLocations = GetAnimatedLocations();
			if (_visibleWindows.Count > 0)
			{
				// Shifts all visible windows by the same amount, so the right-most left edge lands
				// 200 in from the right and the lowest top 90 up from the bottom of the new work
				// area.
				var left = _visibleWindows.Max(dc => dc.Left);
				var top = _visibleWindows.Max(a => a.Top);

				double dx = SystemParameters.WorkArea.Width - 200 - left;
				double dy = SystemParameters.WorkArea.Height - 90 - top;

				foreach (var w in _visibleWindows)
				{
					w.Left += dx;
					w.Top += dy;
				}
			}
		}

		private AnimatedLocation[] GetAnimatedLocations()
		{
			var workAreaWidth = SystemParameters.WorkArea.Width;
			var workAreaHeight = SystemParameters.WorkArea.Height;

			var position = workAreaWidth - 200;
			var locations = new AnimatedLocation[_maxNumberOfVisibleMessages];

			for (int i = 0; i < _maxNumberOfVisibleMessages; i++)
			{
				// Slot 0 starts at the work-area height and each later slot at the previous slot's
				// ToTop. Every slot shares the same horizontal position, 200 in from the right
				// edge.
				var from = i == 0 ? workAreaHeight : locations[i - 1].ToTop;
				locations[i] = new AnimatedLocation(position, position, from, from - 90);
			}

			return locations;
		}

		
		private void CancelAllTasks()
		{
			// The loop sees the cancellation at its next StopIfIdle check; the source is disposed
			// here and Start creates a new one.
			_cancellationTokenSource.Cancel();
			_cancellationTokenSource.Dispose();
		}

		private int GetFreeLocationIndex()
		{
			for (int i = 0; i < _visibleMessages.Length; i++)
			{
				if (_visibleMessages[i] == null) return i;
			}
			return -1;
		}

		private Task StartProcessingTask(CancellationToken cancelationToken)
		{
			// Read on the calling thread before the task starts, so Start needs an existing main
			// window.
			var dispatcher = Application.Current.MainWindow.Dispatcher;
			return Task.Factory.StartNew(() =>
				{
					do
					{
						// When every slot is taken, the message stays queued and the loop retries
						// after the one-second sleep.
						int index = GetFreeLocationIndex();
						if (index > -1)
						{
							NotifyMessage msg = null;
							if (_messageQueue.TryDequeue(out msg))
							{
								var viewModel = new NotifyMessageViewModel(msg, _animatedLocations[index], () =>
								{
									// Close action: frees the slot and lets the same text be
									// queued again.
									_visibleMessages[index] = null;
									_visibleMessagesCache.Remove(msg.Text);
								});
								_visibleMessages[index] = viewModel;

								// Windows are created on the UI thread at Background priority.
								// Each removes itself from _visibleWindows when closed, which the
								// display-change handler relies on.
								dispatcher.BeginInvoke(
									new Action(() =>
									{
										var window = new NotifyMessageWindow
										{
											Owner = Application.Current.MainWindow,
											DataContext = viewModel,
											ShowInTaskbar = false
										};
										window.Show();
										_visibleWindows.Add(window);
										window.Closed += (a, b) => _visibleWindows.Remove((Window)a);
									}),
									DispatcherPriority.Background);
							}

						}
						System.Threading.Thread.Sleep(1000);
					}
					while (!StopIfIdle(cancelationToken));
				});
		}

		private bool StopIfIdle(CancellationToken cancelationToken)
		{
			lock (_syncObject)
			{
				// Keeps looping while messages remain and no cancellation is requested. Otherwise
				// Stop runs inside the same lock, which works because a lock can be re-entered on
				// the same thread.
				if (_messageQueue.Count > 0 && !cancelationToken.IsCancellationRequested) return false;
				Stop();
				return true;
			}
		}

		
	}
}
