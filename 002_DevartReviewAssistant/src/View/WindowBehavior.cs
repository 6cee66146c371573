/*
 * Lets XAML hide a window's close, minimize or maximize caption button by clearing the matching
 * Win32 style bit, and show it again by setting the bit back. The static constructor registers
 * three identical groups: a public Hide… attached property, a read-only IsHidden… attached
 * property and a Loaded handler, all built by one shared helper. When a Hide… value changes, its
 * callback edits the style at once if the window is loaded, or defers the edit to the window's
 * first Loaded event. The read-only flag records whether the bit has been cleared, so only real
 * transitions touch the style.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;

namespace Devart.ReviewAssistant.View
{
	/// <summary>
	/// Присоединённые свойства, скрывающие кнопки закрытия, сворачивания и разворачивания окна
	/// </summary>
	public class WindowBehavior
	{
		/// <summary>
		/// Standard Win32 window style bits; clearing WS_SYSMENU removes the caption's system menu
		/// and with it the close button.
		/// </summary>
		const int WS_SYSMENU     = 0x00080000;
		const int WS_MINIMIZEBOX = 0x00020000;
		const int WS_MAXIMIZEBOX = 0x00010000;

		/// <summary>
		/// Owner type for all six attached properties. As a field initializer it is set before the
		/// static constructor body runs, and the registrations depend on that.
		/// </summary>
		static readonly Type type = typeof (WindowBehavior);

		static WindowBehavior()
		{
			// Each call fills the four static fields of one button group through ref parameters,
			// which C# allows for static readonly fields only inside this static constructor.
			RegisterButtonProperties(ref HideCloseButtonProperty, ref LoadedHndler, ref IsHiddenCloseButtonPropertyKey, ref IsHiddenCloseButtonProperty, "HideCloseButton", "IsHiddenCloseButton", WS_SYSMENU);
			RegisterButtonProperties(ref HideMinimizeButtonProperty, ref LoadedMinHndler, ref IsHiddenMinimizeButtonPropertyKey, ref IsHiddenMinimizeButtonProperty, "HideMinimizeButton", "IsHiddenMinimizeButton", WS_MINIMIZEBOX);
			RegisterButtonProperties(ref HideMaximizeButtonProperty, ref LoadedMaxHndler, ref IsHiddenMaximizeButtonPropertyKey, ref IsHiddenMaximizeButtonProperty, "HideMaximizeButton", "IsHiddenMaximizeButton", WS_MAXIMIZEBOX);
		}

		// Using a DependencyProperty (not CLR-property registration) as the backing store for HideCloseButton.
		// This enables animation, styling, binding, etc...
		public static readonly DependencyProperty HideCloseButtonProperty;
		/// <summary>
		/// Outside code can read this companion flag but only this class can set it, through the
		/// key below; true means the style bit has been cleared on that window, or the clearing is
		/// pending until load.
		/// </summary>
		public static readonly DependencyProperty IsHiddenCloseButtonProperty;
		static readonly DependencyPropertyKey IsHiddenCloseButtonPropertyKey;
		/// <summary>
		/// One handler per button group, shared by every window, created once at registration; it
		/// detaches itself from a window after handling that window's Loaded event.
		/// </summary>
		static readonly RoutedEventHandler    LoadedHndler;
		
		[AttachedPropertyBrowsableForType(typeof (Window))]
		static public bool GetHideCloseButton(Window obj)
		{
			return (bool)obj.GetValue(HideCloseButtonProperty);
		}
		
		[AttachedPropertyBrowsableForType(typeof (Window))]
		static public void SetHideCloseButton(Window obj, bool value)
		{
			obj.SetValue(HideCloseButtonProperty, value);
		}
		
		[AttachedPropertyBrowsableForType(typeof (Window))]
		static public bool GetIsHiddenCloseButton(Window obj)
		{
			return (bool)obj.GetValue(IsHiddenCloseButtonProperty);
		}
		
		static void SetIsHiddenCloseButton(Window obj, bool value)
		{
			obj.SetValue(IsHiddenCloseButtonPropertyKey, value);
		}

		
		// Using a DependencyProperty (not CLR-property registration) as the backing store for HideMinimizeButton.
		// This enables animation, styling, binding, etc...
		public static readonly DependencyProperty HideMinimizeButtonProperty;
		public static readonly DependencyProperty IsHiddenMinimizeButtonProperty;
		static readonly DependencyPropertyKey IsHiddenMinimizeButtonPropertyKey;
		static readonly RoutedEventHandler    LoadedMinHndler;
		
		[AttachedPropertyBrowsableForType(typeof (Window))]
		static public bool GetHideMinimizeButton(Window obj)
		{
			return (bool)obj.GetValue(HideMinimizeButtonProperty);
		}
		
		[AttachedPropertyBrowsableForType(typeof (Window))]
		static public void SetHideMinimizeButton(Window obj, bool value)
		{
			obj.SetValue(HideMinimizeButtonProperty, value);
		}
		
		[AttachedPropertyBrowsableForType(typeof (Window))]
		static public bool GetIsHiddenMinimizeButton(Window obj)
		{
			return (bool)obj.GetValue(IsHiddenMinimizeButtonProperty);
		}
		
		static void SetIsHiddenMinimizeButton(Window obj, bool value)
		{
			obj.SetValue(IsHiddenMinimizeButtonPropertyKey, value);
		}

		
		// Using a DependencyProperty (not CLR-property registration) as the backing store for HideMaximizeButton.
		// This enables animation, styling, binding, etc...
		public static readonly DependencyProperty HideMaximizeButtonProperty;
		public static readonly DependencyProperty IsHiddenMaximizeButtonProperty;
		static readonly DependencyPropertyKey IsHiddenMaximizeButtonPropertyKey;
		static readonly RoutedEventHandler    LoadedMaxHndler;
		
		[AttachedPropertyBrowsableForType(typeof (Window))]
		static public bool GetHideMaximizeButton(Window obj)
		{
			return (bool)obj.GetValue(HideMaximizeButtonProperty);
		}
		
		[AttachedPropertyBrowsableForType(typeof (Window))]
		static public void SetHideMaximizeButton(Window obj, bool value)
		{
			obj.SetValue(HideMaximizeButtonProperty, value);
		}
		
		[AttachedPropertyBrowsableForType(typeof (Window))]
		static public bool GetIsHiddenMaximizeButton(Window obj)
		{
			return (bool)obj.GetValue(IsHiddenMaximizeButtonProperty);
		}
		
		static void SetIsHiddenMaximizeButton(Window obj, bool value)
		{
			obj.SetValue(IsHiddenMaximizeButtonPropertyKey, value);
		}

		[DllImport("user32.dll", EntryPoint = "GetWindowLong", SetLastError = true)]
		private static extern Int32 GetWindowLong(IntPtr hWnd, Int32 nIndex);

		/// <summary>
		/// Helper for setting window styles (Get|SetWindowLong)
		/// </summary>
		[DllImport("user32.dll")]
		private static extern Int32 SetWindowLong(IntPtr hWnd, Int32 nIndex, Int32 dwNewLong);

		/// <summary>
		/// Builds the deferred Loaded handler for one style bit. The local is declared as null
		/// first because an anonymous method cannot name the variable it is being assigned to;
		/// capturing it lets the delegate unsubscribe itself from the same window afterwards.
		/// </summary>
		static RoutedEventHandler LoadedEventHandler(int buttonId)
		{
			RoutedEventHandler handler = null;
			handler = delegate(object sender, RoutedEventArgs args)
			       {
				       if (!(sender is Window))
				       {
					       return;
				       }
				       var window = (Window)sender;

				       // By the time Loaded fires the window has its native handle, so the bit can
				       // be cleared now.
				       SetWindowLongs(window, buttonId, false);

				       window.Loaded -= handler;
			       };
			return handler;
		}
		/// <summary>
		/// Sets the bit when set is true or clears it when false, by reading GWL_STYLE from the
		/// window's native handle, changing one bit and writing the style back. Example: a style of
		/// 0x00CF0000 with WS_MINIMIZEBOX cleared becomes 0x00CD0000, and setting the bit again
		/// restores 0x00CF0000.
		/// </summary>
		static void SetWindowLongs(Window window, int buttonId, bool set)
		{
			const int GWL_STYLE = (-16);

			// The read-modify-write runs under a lock on the window object; if the lock cannot be
			// taken within 100 milliseconds the call returns without changing the style.
			if (!Monitor.TryEnter(window, 100))
			{
				return;
			}

			try
			{
				IntPtr hwnd = new WindowInteropHelper(window).Handle;

				int style = GetWindowLong(hwnd, GWL_STYLE);
				if (set)
				{
					style = style | buttonId;
				}
				else
				{
					style = style & (~buttonId);
				}

				SetWindowLong(hwnd, GWL_STYLE, style);
			}
			finally
			{
				Monitor.Exit(window);
			}
		}

		/// <summary>
		/// Builds the change callback for one button group. It compares the requested value with
		/// the read-only IsHidden flag, so only a switch from shown to hidden or back does any
		/// work.
		/// </summary>
		static PropertyChangedCallback ChangedCallback(int buttonId, RoutedEventHandler eventHandler, DependencyPropertyKey dependencyPropertyKey)
		{
			return delegate(DependencyObject obj, DependencyPropertyChangedEventArgs e)
			{
				var window = obj as Window;

				if (window==null)
				{
					return;
				}

				bool hideButton     = (bool)e.NewValue;
				bool isHiddenButton = (bool)window.GetValue(dependencyPropertyKey.DependencyProperty);

				// Hiding before load cannot edit a style, because no native handle exists yet, so
				// the work is handed to the Loaded handler; after load the bit is cleared at once.
				if (hideButton && !isHiddenButton)
				{
					if (!window.IsLoaded)
					{
						window.Loaded += eventHandler;
					}
					else
					{
						SetWindowLongs(window, buttonId, false);
					}
                    
					// Marked hidden even while the edit is still pending, so that a later false
					// can find and cancel the deferred handler.
					window.SetValue(dependencyPropertyKey, true);
				}
				else if (!hideButton && isHiddenButton)
				{
					// Showing before load needs only the pending handler removed, because the
					// style was never changed.
					if (!window.IsLoaded)
					{
						window.Loaded -= eventHandler;
					}
					else
					{
						SetWindowLongs(window, buttonId, true);
					}

					window.SetValue(dependencyPropertyKey, false);
				}
			};
		}

		/// <summary>
		/// Registers one button group. The read-only key is registered first and the Loaded handler
		/// is built next, because the change callback passed into the Hide… registration captures
		/// both. Both properties default to false, so buttons stay visible until Hide… is set to
		/// true.
		/// </summary>
		static void RegisterButtonProperties(ref DependencyProperty hideProperty, ref RoutedEventHandler loadedHandler, ref DependencyPropertyKey isHiddenPropertyKey, ref DependencyProperty isHiddenProperty, string hidePropertyName, string isHiddenPropertyName, int buttonId)
		{
			isHiddenPropertyKey = DependencyProperty.RegisterAttachedReadOnly(isHiddenPropertyName, typeof (bool), type, new FrameworkPropertyMetadata(false));
			isHiddenProperty    = isHiddenPropertyKey.DependencyProperty;
			loadedHandler       = LoadedEventHandler(buttonId);
			hideProperty        = DependencyProperty.RegisterAttached(hidePropertyName, typeof (bool), type, new FrameworkPropertyMetadata(false, ChangedCallback(buttonId, loadedHandler, isHiddenPropertyKey)));
		}
	}

}
