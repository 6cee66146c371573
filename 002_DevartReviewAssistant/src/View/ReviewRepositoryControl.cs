/*
 * Remembers which files were selected in the file list, and how far the list was scrolled, for
 * each repository id, and restores both when the list loads again. The state is static, so it
 * outlives control instances: a dictionary of SelectionState keyed by RepositoryId, plus the
 * numeric id of the last review whose selection was stored. Selection and scroll events feed
 * SelectionListChanged, which copies the selected FileItemViewModel objects to the view model and
 * records their relative paths and the offset. ListBox_Loaded reads that record back, reapplies it
 * and pushes the resulting selection to the view model.
 */
namespace Devart.ReviewAssistant.View
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Devart.ReviewAssistant.Common;
    using DevExpress.Xpf.Core;
    using DevExpress.Xpf.Grid;

    /// <summary>
    /// Interaction logic for ReviewRepositoryControl.xaml
    /// </summary>
    public partial class ReviewRepositoryControl : EntityContentControl
    {
        /// <summary>
        /// Shared by all instances, so a selection stored by one control is restored by the next
        /// control shown for the same repository id. Entries keep relative paths, so matching on
        /// reload is by path rather than by object identity.
        /// </summary>
        private static Dictionary<Guid, SelectionState> fileSelectionStates =
            new Dictionary<Guid, SelectionState>();

        /// <summary>
        /// Set whenever a selection is stored, and compared with the new review in the
        /// DataContextChanged handler to decide whether the stored states belong to another review.
        /// </summary>
        private static int lastReviewId;

        /// <summary>
        /// Assigned in ListBox_Loaded; until then the other handlers leave the list alone.
        /// </summary>
        private ListBox fileList;

        // hack fix empty selectiion after switching tabs
        private bool isListReady;

        /// <summary>
        /// Found in the list's visual tree on load; it is both the source of the saved offset and
        /// the target of the restored one.
        /// </summary>
        private ScrollViewer listScrollViewer;

        public ReviewRepositoryControl()
        {
            this.InitializeComponent();

            // Stored selections are dropped only when a different review arrives, and rebinding
            // the same review keeps them. For example, if lastReviewId is 12, a new review 12
            // keeps all states, while review 13 clears every repository's state.
            this.DataContextChanged += (o, e) =>
                {
                    if (DataContext != null)
                    {
                        if (lastReviewId != ViewModel.Review.NumericId)
                        {
                            fileSelectionStates.Clear();
                        }
                    }
                };
        }

        private ReviewRepositoryViewModel ViewModel
        {
            get { return DataContext as ReviewRepositoryViewModel; }
        }

        /// <summary>
        /// Runs the view model's delete command when it is allowed, then queues a focus onto the
        /// container of the collection view's current item at Loaded priority. Queuing it lets the
        /// lookup run after layout, when a container for the new current item can exist.
        /// </summary>
        private void DeleteFileItemExecuted(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                if ((ViewModel.DeleteFileCommand != null) && ViewModel.DeleteFileCommand.CanExecute(null))
                {
                    ViewModel.DeleteFileCommand.Execute(null);
                    Dispatcher.BeginInvoke(
                        new Action(
                            () =>
                                {
                                    if (fileList != null)
                                    {
                                        var view = fileList.ItemsSource as CollectionView;
                                        if ((view != null) && (view.CurrentItem != null))
                                        {
                                            var item =
                                                fileList.ItemContainerGenerator.ContainerFromItem(view.CurrentItem) as ListBoxItem;
                                            if (item != null)
                                            {
                                                item.Focus();
                                            }
                                        }
                                    }
                                }),
                        DispatcherPriority.Loaded);
                }
            }
        }

        private void ListBox_Loaded(object sender, RoutedEventArgs e)
        {
            fileList = sender as ListBox;

            if ((fileList == null) || (ViewModel == null))
            {
                return;
            }

            listScrollViewer = VisualTreeHelperEx.GetVisualChild<ScrollViewer>(fileList);
            if (listScrollViewer != null)
            {
                // Removing the handler before adding it keeps a single subscription when the list
                // loads more than once with the same scroll viewer.
                listScrollViewer.ScrollChanged -= ListScrollViewer_ScrollChanged;
                listScrollViewer.ScrollChanged += ListScrollViewer_ScrollChanged;
            }

            SelectionState repoSelectionState;
            // Restores the saved paths by matching each item's RelativePath, then restores the
            // offset. A repository with no saved state starts with an empty selection.
            if (fileSelectionStates.TryGetValue(ViewModel.Editable.RepositoryId, out repoSelectionState))
            {
                // A state with null paths still gets its scroll offset restored.
                if (repoSelectionState.GetSelectedPaths() != null)
                {
                    fileList.SelectedItems.Clear();
                    foreach (var item in fileList.Items)
                    {
                        var id = item as FileItemViewModel;
                        if ((id != null) && repoSelectionState.GetSelectedPaths().Contains(id.RelativePath))
                        {
                            fileList.SelectedItems.Add(item);
                        }
                    }
                }

                if (listScrollViewer != null)
                {
                    listScrollViewer.ScrollToVerticalOffset(repoSelectionState.GetScrollOffset());
                }
            }
            else
            {
                fileList.SelectedItems.Clear();
            }

            // sync to viewmodel
            var selected = new List<FileItemViewModel>();
            foreach (var item in fileList.SelectedItems)
            {
                var id = item as FileItemViewModel;
                if (id != null)
                {
                    selected.Add(id);
                }
            }

            // This runs before isListReady is set, so the Clear and Add calls above, which reach
            // SelectionListChanged while isListReady is still false, cannot overwrite the stored
            // state.
            ViewModel.SelectedItems = selected;
            isListReady = true;
        }

        /// <summary>
        /// Holds one repository's saved relative paths and vertical scroll offset. The paths set is
        /// kept by reference, not copied.
        /// </summary>
        private sealed class SelectionState
        {
            private HashSet<string> selectedPaths;

            private double scrollOffset;

            public SelectionState(HashSet<string> selectedItems, double vertScrollOffset)
            {
                SetSelectedPaths(selectedItems);
                SetScrollOffset(vertScrollOffset);
            }

            public HashSet<string> GetSelectedPaths()
            {
                return selectedPaths;
            }

            public void SetSelectedPaths(HashSet<string> value)
            {
                selectedPaths = value;
            }

            public double GetScrollOffset()
            {
                return scrollOffset;
            }

            public void SetScrollOffset(double value)
            {
                scrollOffset = value;
            }
        }

        /// <summary>
        /// Called on every selection or scroll change once the list is ready. An empty selection
        /// only gives the view model an empty list and leaves the saved state untouched, so the
        /// previous selection for this repository can still be restored. Otherwise it copies the
        /// selected items to the view model, records the review id, and replaces the repository's
        /// state with the selected paths and the current offset.
        /// </summary>
        private void SelectionListChanged(bool clear)
        {
            if (ViewModel == null || fileList == null || isListReady == false)
            {
                return;
            }

            if (fileList.SelectedItems.Count == 0)
            {
                ViewModel.SelectedItems = new List<FileItemViewModel>();
                return;
            }

            if (clear)
            {
                fileList.SelectedItems.Clear();
            }

            lastReviewId = ViewModel.Review.NumericId;
            var selected = new List<FileItemViewModel>(fileList.SelectedItems.Count);
            var ids = new HashSet<string>();
            foreach (var item in fileList.SelectedItems)
            {
                var id = item as FileItemViewModel;
                if (id != null)
                {
                    selected.Add(id);
                    ids.Add(id.RelativePath);
                }
            }

            ViewModel.SelectedItems = selected;

            // The offset stays 0.0 when no scroll viewer was found, so a later restore scrolls to
            // the top.
            double offset = 0.0;
            if (listScrollViewer != null)
            {
                offset = listScrollViewer.VerticalOffset;
            }

            fileSelectionStates[ViewModel.Editable.RepositoryId] = new SelectionState(ids, offset);
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectionListChanged(false);
        }

        /// <summary>
        /// Scrolling also rewrites the stored state, which keeps the saved offset current without
        /// any selection change.
        /// </summary>
        private void ListScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            SelectionListChanged(false);
        }

        /// <summary>
        /// Without Ctrl or Shift, right-clicking an item outside the current selection replaces the
        /// selection with that item. A click with no item under it just clears the selection, and
        /// right-clicking inside the selection keeps it for the menu.
        /// </summary>
        private void DockPanel_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (fileList != null)
            {
                // reset selection when you right click outside selection
                bool multipleSelection = ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                                         ||
                                         ((Keyboard.Modifiers & ModifierKeys.Shift) != 0);
                if (!multipleSelection)
                {
                    ListBoxItem currentListBoxItem =
                        VisualTreeHelperEx.GetVisualParent<ListBoxItem>(sender as DependencyObject);
                    if ((currentListBoxItem == null) || !currentListBoxItem.IsSelected)
                    {
                        fileList.SelectedItems.Clear();
                        ViewModel.SelectedItems = new List<FileItemViewModel>();
                        if (currentListBoxItem != null)
                        {
                            currentListBoxItem.IsSelected = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Blocks SelectionListChanged until the next ListBox_Loaded has restored the selection, so
        /// selection events raised before then do not overwrite the saved state.
        /// </summary>
        private void ListBox_Unloaded(object sender, RoutedEventArgs e)
        {
            isListReady = false;
        }
    }
}
