/*
 * Shows a link-styled text with an optional arrow; when clicked or activated from the keyboard it
 * either runs the only visible IDropDownItem or builds a ContextMenu of all visible items below
 * the control. OnLoaded is the single place where state is recalculated: it counts visible and
 * enabled items, caches the sole visible item, and from those sets the control's IsEnabled, the
 * displayed text and the arrow's visibility. Changes to Text, to the Items collection, to its
 * membership or to any item's Changed event all lead to OnLoaded. The mouse and key handlers only
 * call ShowDropDown, which reads the cached counts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.View
{
	/// <summary>
	/// A link-like control with drop down menu.
	/// </summary>
	[System.Windows.Markup.ContentProperty("Items")]
	public partial class DropDownLink : UserControl
	{
		public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register(
			"Items", typeof(IList), typeof(DropDownLink),
			new PropertyMetadata(null, OnItemsChanged));
		public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
			"Text", typeof(string), typeof(DropDownLink),
			new PropertyMetadata(null, OnTextChanged));
		public static readonly DependencyProperty ForceShowDropDownProperty = DependencyProperty.Register(
			"ForceShowDropDown", typeof(bool), typeof(DropDownLink),
			new PropertyMetadata(false, OnTextChanged));

		/// <summary>
		/// Weak references to every item whose Changed event is subscribed, so
		/// ClearItemsDataContext can unsubscribe them later even after the collection has changed,
		/// without this list keeping the items alive.
		/// </summary>
		private List<WeakReference> itemChangedReferences = new List<WeakReference>();

		/// <summary>
		/// Gets and sets drop down list items.
		/// </summary>
		public IList Items
		{
			get { return (IList)GetValue(ItemsProperty); }
			set { SetValue(ItemsProperty, value); }
		}

		/// <summary>
		/// Toggle to show drop down button even if only one visible item in drop down list. Default value is false.
		/// </summary>
		public bool ForceShowDropDown
		{
			get { return (bool)GetValue(ForceShowDropDownProperty); }
			set { SetValue(ForceShowDropDownProperty, value); }
		}

		/// <summary>
		/// Gets and sets main text. <see cref="DropDownLink"/> shows it when <see cref="ForceShowDropDown"/> is set
		/// or there is not exactly one visible item, otherwise displays <see cref="IDropDownItem.AlternativeText"/> of the only visible item.
		/// </summary>
		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		public DropDownLink()
		{
			// Set before InitializeComponent; the resulting OnItemsChanged call reaches OnLoaded,
			// which returns at once because the control is not loaded, so the named XAML elements
			// are not touched before they exist.
			Items = new System.Collections.ObjectModel.ObservableCollection<IDropDownItem>();

			InitializeComponent();

			MouseDown += OnMouseDown;
			MouseUp += OnMouseUp;
			KeyDown += (sender, e) =>
			{
				// Return acts on key down, but only on the first down after another key, so
				// holding Return with auto-repeat opens the menu or runs the item only once.
				if (e.Key == Key.Return && pressedKey != Key.Return)
				{
					ShowDropDown();
				}
				pressedKey = e.Key;
			};
			KeyUp += OnKeyUp;
			Loaded += (sender, e) => OnLoaded();

			// Returns immediately unless the control already counts as loaded; the Loaded handler
			// above performs the first real refresh.
			OnLoaded();
		}

		private static void OnItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DropDownLink control = d as DropDownLink;
			if (control != null)
			{
				control.OnItemsChanged(e.OldValue as IList, e.NewValue as IList);
				control.OnLoaded();
			}
		}

		private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DropDownLink control = d as DropDownLink;
			if (control != null)
			{
				control.OnLoaded();
			}
		}

		private void OnItemsChanged(IList oldItems, IList newItems)
		{
			INotifyCollectionChanged oldCollection = oldItems as INotifyCollectionChanged;
			if (oldCollection != null)
			{
				oldCollection.CollectionChanged -= OnItemsCollectionChanged;
			}
			ClearItemsDataContext();

			INotifyCollectionChanged newCollection = newItems as INotifyCollectionChanged;
			if (newCollection != null)
			{
				newCollection.CollectionChanged += OnItemsCollectionChanged;
			}
			MakeItemsDataContext(newItems);
		}

		private void ClearItemsDataContext()
		{
			foreach (WeakReference reference in itemChangedReferences)
			{
				if (reference.IsAlive)
				{
					IDropDownItem element = (IDropDownItem)reference.Target;
					element.Changed -= OnItemChanged;
					
					FrameworkElement frameworkElement = element as FrameworkElement;
					if (frameworkElement != null)
					{
						BindingOperations.ClearBinding(frameworkElement, FrameworkElement.DataContextProperty);
					}

				}
			}
			itemChangedReferences.Clear();
		}

		private void MakeItemsDataContext(IList items)
		{
			if (items != null)
			{
				foreach (IDropDownItem item in items)
				{
                    item.Changed += OnItemChanged;
                    itemChangedReferences.Add(new WeakReference(item));
					FrameworkElement frameworkElement = item as FrameworkElement;
					if (frameworkElement != null)
					{
						// Each item that is a FrameworkElement gets its DataContext bound one way
						// to this control's ForceShowDropDown, so the item's data context is that
						// true or false value.
						Binding binding = new Binding("ForceShowDropDown");
						binding.Source = this;
						binding.Mode = BindingMode.OneWay;
						frameworkElement.SetBinding(FrameworkElement.DataContextProperty, binding);
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds every subscription from scratch instead of reading the change arguments; sender
		/// is the collection that raised the event.
		/// </summary>
		private void OnItemsCollectionChanged(object sender, System.EventArgs e)
		{
			ClearItemsDataContext();
			MakeItemsDataContext(sender as IList);
			OnLoaded();
		}

		private void OnItemChanged(object sender, System.EventArgs e)
		{
			OnLoaded();
		}

		#region Keyboard input
		/// <summary>
		/// Last key seen going down, or None after any key up; Space acts on key up only when the
		/// matching down was Space, so a Space pressed elsewhere and released here does nothing.
		/// </summary>
		Key pressedKey = Key.None;
		private void OnKeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Space && pressedKey == Key.Space)
			{
				ShowDropDown();
			}
			pressedKey = Key.None;
		}
		#endregion

		#region Mouse input
		private int visibleItemsCount = 0;
		private IDropDownItem firstVisibleItem = null;
		/// <summary>
		/// Button of the last press; a release only counts when it matches, so a press that started
		/// outside this control is ignored.
		/// </summary>
		private MouseButton? mousedownButton;

		private void OnMouseDown(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true; // Do not raise down event in parent UIElement
			mousedownButton = e.ChangedButton;
			// With several visible items a left press opens the menu at once; the left release
			// then finds firstVisibleItem null and does not open it again.
			if (visibleItemsCount > 1 && e.ChangedButton == MouseButton.Left && IsMouseOver)
			{
				ShowDropDown();
			}
		}
		private void OnMouseUp(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true; // Do not raise up event in parent UIElement
			if (mousedownButton == e.ChangedButton)
			{
				mousedownButton = null;
				if (IsMouseOver)
				{
					// A left release runs the single visible item, or opens a one-entry menu when
					// ForceShowDropDown is set; a right release opens the menu only when there are
					// several visible items.
					if (firstVisibleItem != null && e.ChangedButton == MouseButton.Left)
					{
						ShowDropDown();
					}
					else if (visibleItemsCount > 1 && e.ChangedButton == MouseButton.Right)
					{
						ShowDropDown();
					}
				}
			}
		}
		#endregion

		private void OnLoaded()
		{
			if (!IsLoaded)
			{
				return;
			}
			visibleItemsCount = 0;
			firstVisibleItem = null;
			int enabledItemsCount = 0;
			if (Items != null)
			{
				foreach (IDropDownItem item in Items)
				{
					if (item.IsVisible)
					{
						visibleItemsCount++;
						// Holds the item only while exactly one visible item has been seen; a
						// second visible item resets it to null for the rest of the loop. Example:
						// visible A, hidden B, visible C gives count 2 and null, while visible A
						// and hidden B gives count 1 and A.
						firstVisibleItem = visibleItemsCount == 1 ? item : null;
						if (item.IsEnabled)
						{
							enabledItemsCount++;
						}
					}
				}
			}

			// The control is disabled when no visible item is enabled, including when Items is
			// null or empty.
			IsEnabled = enabledItemsCount > 0;

			if (ForceShowDropDown || firstVisibleItem == null)
			{
				DisplayTextBlock.Text = Text;
			}
			else
			{
				DisplayTextBlock.Text = firstVisibleItem.AlternativeText;
			}

			// && binds tighter than ||, so the arrow shows with ForceShowDropDown alone, or when
			// at least two items are visible and at least one of them is enabled.
			DropDownArrow.Visibility = visibleItemsCount > 1 && enabledItemsCount > 0 || ForceShowDropDown ? Visibility.Visible : Visibility.Collapsed;
		}

		private void ShowDropDown()
		{
			try
			{
				// No visible item means there is nothing to run or list.
				if (visibleItemsCount == 0)
				{
					return;
				}
				Keyboard.Focus(DisplayTextBlock);
				// firstVisibleItem is non-null only when exactly one item is visible, as computed
				// in OnLoaded.
				if (firstVisibleItem != null && !ForceShowDropDown)
				{
					// Simple link to a single function
					firstVisibleItem.Execute();
				}
				else
				{
					//  DropDown list of functions
					ContextMenu menu = new ContextMenu();
					// Carries this control's MenuListening flag over to the new menu, which is
					// created afresh on every call.
					if (MenuListening.GetIsActive(this))
					{
						MenuListening.SetIsActive(menu, true);
					}
					foreach (IDropDownItem item in Items)
					{
						if (item.IsVisible)
						{
						    // A separate local for each iteration, so each Click handler runs its
						    // own item rather than the last one enumerated.
						    IDropDownItem itemCopy = item;
							MenuItem menuItem = new MenuItem();
                            // Null text becomes an empty header; a doubled underscore is collapsed
                            // to one, which WPF then treats as an access-key marker.
                            menuItem.Header = (item.Text ?? string.Empty).Replace("__", "_");
							menuItem.IsEnabled = item.IsEnabled;
							menuItem.Click += (x, y) =>
								{
									try
									{
										itemCopy.Execute();
									}
									catch (Exception e)
									{
										// Failures in an item's action go to the shared
										// IOperationFailedProvider instead of propagating from the
										// click.
										GlobalServiceProvider.GetService<IOperationFailedProvider>().HandleException(e);
									}
								};
							menu.Items.Add(menuItem);
						}
					}
					menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
					menu.PlacementTarget = this;
					menu.IsOpen = true;
				}
			}
			catch (Exception e)
			{
				GlobalServiceProvider.GetService<IOperationFailedProvider>().HandleException(e);
			}
		}
	}
}
