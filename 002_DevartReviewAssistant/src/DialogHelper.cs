/*
 * Shows file, folder and WPF dialogs modally, and offers wait-cursor helpers. Every dialog runs
 * through PerformWithStorageAsyncLockAndProcessExceptions. Until the dialog closes, it counts open
 * dialogs, cancels Storage auto-updates, disables dropping on the main window and clears the
 * override cursor. WPF dialogs are also owned by the main window and centred on the working area
 * of the screen under the mouse pointer, converted to device-independent units.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant
{
	using MouseControl = System.Windows.Input.Mouse;
	using Rect = System.Windows.Rect;
	using Window = System.Windows.Window;
	using Cursor = System.Windows.Input.Cursor;
	using Cursors = System.Windows.Input.Cursors;

	public static class DialogHelper
	{
		/// <summary>
		/// GetDeviceCaps indices for horizontal and vertical pixels per logical inch.
		/// </summary>
		private const int LogPixelsX = 88;
		private const int LogPixelsY = 90;

		/// <summary>
		/// Nesting depth of dialogs currently shown through this class; HasOpenDialogs reports
		/// whether it is above zero.
		/// </summary>
		private static int OpenDialogCount;

		public static bool HasOpenDialogs
		{
			get { return OpenDialogCount > 0; }
		}

		public static bool SelectFile(ref string file)
		{
			return SelectFile(null, ref file);
		}

		public static bool SelectExecutableFile(ref string file)
		{
			return SelectFile(Resources.Strings.ExecutableFilesFilter, ref file);
		}

		public static bool SelectFile(string filter, ref string file)
		{
			using (var openFileDialog = new OpenFileDialog())
			{
				// Starts in the current file's folder only if that folder exists. A malformed path
				// makes the Path calls throw, which is ignored and leaves the dialog's defaults.
				if (!string.IsNullOrEmpty(file))
				{
					try
					{
						var directory = System.IO.Path.GetDirectoryName(file);
						if (System.IO.Directory.Exists(directory))
						{
							openFileDialog.InitialDirectory = directory;
							openFileDialog.FileName = System.IO.Path.GetFileName(file);
						}
					}
					catch {}
				}

				openFileDialog.Title = Resources.Strings.SelectFileDialogTitle;

				if (!string.IsNullOrEmpty(filter))
				{
					openFileDialog.Filter = filter;
					openFileDialog.FilterIndex = 0;
				}

				var result = ShowCommonDialog(openFileDialog);
				if (result == DialogResult.OK)
				{
					file = openFileDialog.FileName;
					return true;
				}
			} 

			return false;
		}

		public static bool SelectDirectory(ref string folder)
		{
			#region GetParentDir

			var parentDir = folder;

			// Walks up until an existing directory is found; e.g. a missing C:\a\b\c becomes
			// C:\a\b if that exists. A null path, or passing a root, throws inside the try, and
			// the caught case ends with an empty string, so no start folder is set.
			while (!System.IO.Directory.Exists(parentDir))
			{
				try
				{
					parentDir = System.IO.Directory.GetParent(parentDir).FullName;
				}
				catch
				{
					parentDir = string.Empty;
					break;
				}
			}

			#endregion

			using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
			{
				folderBrowserDialog.Description = Resources.Strings.SelectFolderDialogTitle;
				if (!string.IsNullOrEmpty(parentDir))
				{
					folderBrowserDialog.SelectedPath = parentDir;
				}

				var result = ShowCommonDialog(folderBrowserDialog);

				if (result == DialogResult.OK)
				{
					folder = folderBrowserDialog.SelectedPath;
					return true;
				}
			}

			return false;
		}

		public static bool? ShowDialog(Window window, bool showWaitCursor = false)
		{
			return ShowDialog(() => window, showWaitCursor);
		}

		public static bool? ShowDialog(Func<Window> getWindow, bool showWaitCursor = false)
		{
			bool? result = null;

			PerformWithStorageAsyncLockAndProcessExceptions(
				(window, screen) =>
				{
					Cursor cursor = null;

					// The cursor saved here is the one left after the helper cleared it. The
					// Loaded handler restores it once the dialog appears, unless something else
					// has replaced the wait cursor by then.
					if (showWaitCursor)
					{
						cursor = MouseControl.OverrideCursor;
						MouseControl.OverrideCursor = Cursors.Wait;
					}

					Window dialog = null;
					bool ownerChanged = false;
					try
					{
						dialog = getWindow();

						if (showWaitCursor)
						{
							RoutedEventHandler loadedHandler = null;
							loadedHandler = delegate
							{
								dialog.Loaded -= loadedHandler;
								if (MouseControl.OverrideCursor == Cursors.Wait)
									MouseControl.OverrideCursor = cursor;
							};
							dialog.Loaded += loadedHandler;
						}

						// Only an ownerless dialog is attached to the main window, and only that
						// case is undone in finally.
						ownerChanged = window != null && dialog.Owner == null;
						if (ownerChanged)
							dialog.Owner = window;

						dialog.WindowStartupLocation = WindowStartupLocation.Manual;

						#region Convert machine coordinates to user coordinates

						IntPtr wnd = UnsafeNativeMethods.GetDesktopWindow();
						IntPtr hdc = UnsafeNativeMethods.GetDC(wnd);
						// 96 divided by the device's logical DPI; e.g. at 144 DPI the scale is
						// 0.667, so a 1920-pixel-wide working area becomes 1280 units wide.
						double scaleX = 96d / UnsafeNativeMethods.GetDeviceCaps(hdc, LogPixelsX);
						double scaleY = 96d / UnsafeNativeMethods.GetDeviceCaps(hdc, LogPixelsY);
						UnsafeNativeMethods.ReleaseDC(wnd, hdc);

						var pos = new Rect(
										screen.WorkingArea.Left * scaleX,
										screen.WorkingArea.Top * scaleY,
										screen.WorkingArea.Width * scaleX,
										screen.WorkingArea.Height * scaleY);

						#endregion

						EventHandler sourceInitializedHandler = null;
						// Runs once, when the window handle exists, and centres the dialog: with
						// pos.Left 0, pos.Width 1280 and a 400-wide dialog, Left becomes 440. It
						// then unsubscribes itself.
						sourceInitializedHandler = (s, e) =>
						{
							dialog.Left = pos.Left + ((pos.Width - dialog.Width) / 2);
							dialog.Top = pos.Top + ((pos.Height - dialog.Height) / 2);
							dialog.SourceInitialized -= sourceInitializedHandler;
						};
						dialog.SourceInitialized += sourceInitializedHandler;

						result = dialog.ShowDialog();
					}
					catch (Exception ex)
					{
						// Failures while building or showing the dialog go to the operation-failed
						// service, and the result stays null.
						GlobalServiceProvider.GetService<IOperationFailedProvider>().HandleException(ex);
					}
					finally
					{
						if (ownerChanged)
							dialog.Owner = null;

						if (showWaitCursor)
							MouseControl.OverrideCursor = cursor;
					}
				});

			return result;
		}

		public static void PerformWithWaitCursor(Action action)
		{
			if (action == null) throw new ArgumentNullException("action");

			// Adapts the void action to the generic overload; the false result is discarded.
			PerformWithWaitCursor<bool>(
				() =>
				{
					action();
					return false;
				});
		}

		public static TResult PerformWithWaitCursor<TResult>(Func<TResult> action)
		{
			if (action == null) throw new ArgumentNullException("action");

			Cursor cursor = MouseControl.OverrideCursor;
			MouseControl.OverrideCursor = Cursors.Wait;
			try
			{
				return action();
			}
			finally
			{
				// Restores the previous override cursor even if the action throws.
				MouseControl.OverrideCursor = cursor;
			}
		}

		private static DialogResult ShowCommonDialog(CommonDialog dialog)
		{
			DialogResult result = DialogResult.None;
			PerformWithStorageAsyncLockAndProcessExceptions((window, screen) => { result = dialog.ShowDialog(); });
			return result;
		}

		private static void PerformWithStorageAsyncLockAndProcessExceptions(Action<Window, Screen> action)
		{
			var window = System.Windows.Application.Current.MainWindow;
			var cursor = MouseControl.OverrideCursor;

			// Clears any override, such as a wait cursor, while the dialog is up; finally puts the
			// old value back.
			MouseControl.OverrideCursor = null;

			bool allowDrop = false;
			if (window != null)
			{
				allowDrop = window.AllowDrop;
				window.AllowDrop = false;
			}

			// Chosen by the mouse pointer position; ShowDialog uses it for centring.
			var screen = Screen.FromPoint(System.Windows.Forms.Cursor.Position);

			try
			{
				OpenDialogCount++;

				// While subscribed, OnStorageAutoUpdating cancels each automatic Storage update,
				// so no refresh runs under an open dialog.
				Storage.Instance.AutoUpdating += OnStorageAutoUpdating;

				action(window, screen);
			}
			finally
			{
				OpenDialogCount--;

				// AllowDrop is re-enabled only if it was on before, which also implies the window
				// was not null.
				if (allowDrop)
					window.AllowDrop = true;

                MouseControl.OverrideCursor = cursor;

				Storage.Instance.AutoUpdating -= OnStorageAutoUpdating;
			}
		}

		private static void OnStorageAutoUpdating(object sender, CancelEventArgs e)
		{
			e.Cancel = true;
		}
	}
}
