/*
 * List box whose selection follows an item identity rather than a position. selectedItemId holds
 * the ListItemId of the item to keep selected, and after each item or selection change
 * UpdateSelectedIndex moves the selection onto that item. Keyboard navigation and mouse clicks
 * first record the target's id and raise the cancellable SelectionChanging event; a cancel
 * restores the old id and swallows the input. The programmUpdate flag stops UpdateSelectedIndex
 * from re-entering through the selection change it makes itself.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Devart.ReviewAssistant.View
{
  public class CustomListBox : ListBox
  {
    private bool programmUpdate;
    private ISelectableItemIdentifier selectedItemId;

    public CustomListBox()
    {
      // Computes the index the key would reach; Page keys move by 10 and End starts at
      // int.MaxValue, all clamped below. Example: index 3 with PageUp gives -7, clamped to 0.
      this.PreviewKeyDown += (sender, e) =>
        {
          int newSelectedIndex;
          bool isNavigationKeysPressed = false;

          newSelectedIndex = this.SelectedIndex;

          switch (e.Key)
          {
            case Key.Down:
              newSelectedIndex++;
              isNavigationKeysPressed = true;
              break;
            case Key.Up:
              newSelectedIndex--;
              isNavigationKeysPressed = true;
              break;
            case Key.PageDown:
              newSelectedIndex += 10;
              isNavigationKeysPressed = true;
              break;
            case Key.PageUp:
              newSelectedIndex -= 10;
              isNavigationKeysPressed = true;
              break;
            case Key.Home:
              newSelectedIndex = 0;
              isNavigationKeysPressed = true;
              break;
            case Key.End:
              newSelectedIndex = int.MaxValue;
              isNavigationKeysPressed = true;
              break;
          }

          // With an empty list the clamp gives -1, which the Count check then rules out.
          newSelectedIndex = Math.Min(Math.Max(0, newSelectedIndex), Items.Count - 1);

          if (newSelectedIndex != this.SelectedIndex && Items != null && Items.Count > 0)
          {
            ISelectableItem selected;

            var selectedItemIdBackup = selectedItemId;

            // Only navigation keys record a new id, so the UpdateSelectedIndex run by the coming
            // selection change keeps the new item instead of moving back.
            if (isNavigationKeysPressed)
            {
              newSelectedIndex = Math.Min(Math.Max(0, newSelectedIndex), Items.Count - 1);

              selected = Items[newSelectedIndex] as ISelectableItem;
              if (selected != null)
              {
                selectedItemId = selected.ListItemId;
              }
            }

            // A cancel marks the key handled so the ListBox does not move, and puts back the
            // previous id.
            if (this.OnSelectionChanging())
            {
                e.Handled = true;
                this.selectedItemId = selectedItemIdBackup;
            }
          }
        };
      this.PreviewMouseDown += ListBox_MouseDown;
    }

    /// <summary>
    /// Bubbling, cancellable event raised before a user-driven selection change.
    /// </summary>
    public static readonly RoutedEvent SelectionChangingEvent =
        EventManager.RegisterRoutedEvent("SelectionChanging", RoutingStrategy.Bubble, typeof(CancelRoutedEventHandler), typeof(CustomListBox));

    public event CancelRoutedEventHandler SelectionChanging
    {
      add { AddHandler(SelectionChangingEvent, value); }
      remove { RemoveHandler(SelectionChangingEvent, value); }
    }

    /// <summary>
    /// Returns true when any handler cancelled.
    /// </summary>
    private bool OnSelectionChanging()
    {
      CancelRoutedEventArgs args = new CancelRoutedEventArgs(SelectionChangingEvent);
      this.RaiseEvent(args);
      return args.Cancel;
    }

    /// <summary>
    /// Records the item to select without touching SelectedIndex; the next items or selection
    /// change applies it.
    /// </summary>
    internal void SetPendingSelectionId(ISelectableItemIdentifier id)
    {
      this.selectedItemId = id;
    }

    /// <summary>
    /// A null id does nothing; an id with no matching item stays pending until such an item
    /// appears.
    /// </summary>
    internal void SelectById(ISelectableItemIdentifier id)
    {
      if (id != null)
      {
        this.SetPendingSelectionId(id);
        foreach (var item in this.Items)
        {
          var selectable = item as ISelectableItem;
          if (selectable != null && id.Equals(selectable.ListItemId))
          {
            this.SelectedItem = item;
            break;
          }
        }
      }
    }

    /// <summary>
    /// The item must not be null, since its id is read first.
    /// </summary>
    internal void SelectItem(ISelectableItem item)
    {
      this.SetPendingSelectionId(item.ListItemId);
      this.SelectedItem = item;
    }

    protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
    {
      base.OnItemsChanged(e);
      UpdateSelectedIndex();
    }

    protected override void OnSelectionChanged(SelectionChangedEventArgs e)
    {
      // Runs before the base raises SelectionChanged, so a change to an item other than the
      // pending one is moved back to it when that item is in the list.
      UpdateSelectedIndex();

      base.OnSelectionChanged(e);
    }

    private void UpdateSelectedIndex()
    {
      if (Items == null || Items.Count == 0 || this.programmUpdate)
      {
        return;
      }

      int index = -1;

      if (selectedItemId != null)
      {
        for (int i = 0; i < Items.Count; i++)
        {
          var selectable = Items[i] as ISelectableItem;
          if (selectable != null && selectedItemId.Equals(selectable.ListItemId))
          {
            index = i;
            break;
          }
        }
      }

      // Pending item not found: an existing selection is left alone, and only an empty selection
      // falls back to the first item, e.g. after a reload that dropped the selected item.
      if (index < 0)
      {
        if (this.SelectedIndex >= 0)
        {
          return;
        }
        index = 0;
      }

      if (this.SelectedIndex != index)
      {
        programmUpdate = true;
        try
        {
          // With the flag set, the selection change this assignment causes returns early from its
          // own UpdateSelectedIndex call.
          this.SelectedIndex = index < Items.Count ? index : Items.Count - 1;

          var selectedItem = this.Items[this.SelectedIndex];
          if (selectedItem == null)
          {
            return;
          }

          try
          {
            this.ScrollIntoView(selectedItem);
          }
          catch (NullReferenceException)
          {
            // A failing scroll ends the update early; the finally block still clears the flag.
            return;
          }

          ListBoxItem listBoxItem = this.ItemContainerGenerator.ContainerFromIndex(this.SelectedIndex) as ListBoxItem;
          // Focus moves to the row only when the list already holds keyboard focus, so
          // programmatic selection does not pull focus from elsewhere.
          if (listBoxItem != null && this.IsKeyboardFocusWithin)
          {
            FocusHelper.Focus(listBoxItem, true);
          }
        }
        finally
        {
          programmUpdate = false;
        }
      }
    }

    private void ListBox_MouseDown(object sender, MouseButtonEventArgs e)
    {
      ListBox list = sender as ListBox;

      if (list != null)
      {
        ListBoxItem item = null;
        DependencyObject current = e.OriginalSource as DependencyObject;

        // Walks up from the clicked element to the first ListBoxItem; a ScrollBar on the way means
        // a scroll click, which leaves selection alone.
        while (current != null && current != list)
        {
          current = VisualTreeHelperEx.GetVisualOrLogicalParent(current);
          if (current is ListBoxItem)
          {
            item = (ListBoxItem)current;
            break;
          }
          if (current is System.Windows.Controls.Primitives.ScrollBar)
          {
            return;
          }
        }

        if (item != null)
        {
          // Clicking the already selected row only refocuses it.
          if (item.IsSelected)
          {
            if (this.IsKeyboardFocusWithin)
            {
              item.Focus();
            }
          }
          else
          {
            var selectedIdOld = selectedItemId;
              ISelectableItem selectedNew = item.DataContext as ISelectableItem;
            if (selectedNew != null)
              
            {
              selectedItemId = selectedNew.ListItemId;
            }

            // A cancel restores the old id and marks the press handled so the ListBox does not
            // select the row.
            if (this.OnSelectionChanging())
            {
                this.selectedItemId = selectedIdOld;
                e.Handled = true;
            }
          }
        }

      }
    }
  }
}
