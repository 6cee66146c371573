/*
 * Keeps the reviews list and the selected review of ReviewsViewModel in step in both directions. A
 * list selection change writes the selected CommentParent to the view model, guarded by a flag
 * against re-entry. A SelectedReviewChanged event from the view model selects the matching list
 * item by its identifier and records that id as pending. Before the list selection changes, the
 * board view model checks for unsaved changes and can cancel the change. Newly added reviews are
 * registered as the pending selection by their Guid.
 */
namespace Devart.ReviewAssistant.View
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    using Devart.Common;
    using Devart.ReviewAssistant.Common;
    using Devart.ReviewAssistant.Models;
    using Devart.ReviewAssistant.Store;

    /// <summary>
    /// Interaction logic for ReviewsControl.xaml
    /// </summary>
    public partial class ReviewsControl : DisposableControl
    {
        /// <summary>
        /// True while a list selection is being written to the view model; it stops nested
        /// SelectionChanged calls that the write may cause from writing again.
        /// </summary>
        private bool modified;

        public ReviewsControl()
        {
            this.InitializeComponent();
            ChangeContexts.Reviews.ItemAdding += (sender, e) =>
                {
                    if (e.Param != null)
                    {
                        reviewsListBox.SetPendingSelectionId(new GuidSelectableItemIdentifier(e.Param.Id));
                    }
                };

            // subscribe viewmodel selected review change
            this.DataContextChanged += (sender, e) =>
            {
                // Detaching from the old view model keeps a replaced view model from still driving
                // this list's selection.
                if (e.OldValue is ReviewsViewModel)
                {
                    (e.OldValue as ReviewsViewModel).SelectedReviewChanged -= OnSelectedReviewChanged;
                }

                var viewModel = e.NewValue as ReviewsViewModel;
                if (viewModel != null)
                {
                    viewModel.SelectedReviewChanged += OnSelectedReviewChanged;

                    if (viewModel.Review != null)
                    {
                        reviewsListBox.SelectItem(viewModel.Review);
                    }
                }
            };

            this.reviewsListBox.SelectionChanged += ReviewsList_SelectionChanged;
            this.reviewsListBox.SelectionChanging += ReviewsList_SelectionChanging;
            HyperlinkHelper.FixHyperlinkEnabling(linkTextBlock);
        }

        private void ReviewTextBlock_Initialized(object sender, EventArgs e)
        {
            HyperlinkHelper.FixHyperlinkEnabling((TextBlock)sender);
        }

        private void ReviewsList_SelectionChanging(object sender, CancelRoutedEventArgs e)
        {
            var boardViewModel = GlobalServiceProvider.GetService<BoardViewModel>();
            if (boardViewModel == null)
            {
                return;
            }

            // Cancels when CheckChanges returns false. With no board view model registered, the
            // change goes ahead.
            e.Cancel = boardViewModel.ReviewsViewModel.CheckChanges() == false;
        }

        private void ReviewsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (modified)
            {
                return;
            }

            modified = true;
            try
            {
                var viewModel = this.DataContext as ReviewsViewModel;
                if (viewModel != null)
                {
                    viewModel.Review = reviewsListBox.SelectedItem as CommentParent;
                }
            }
            finally
            {
                modified = false;
            }
        }

        private void OnSelectedReviewChanged(object sender, ParamEventArgs<ISelectableItemIdentifier> e)
        {
            if (e.Param == null)
            {
                return;
            }

            // The id is stored as pending before the search, so it stays recorded even when no
            // item in the list matches yet.
            this.reviewsListBox.SetPendingSelectionId(e.Param);
            foreach (var item in this.reviewsListBox.Items)
            {
                var currentItem = item as ISelectableItem;
                // Items are matched by equality of ListItemId rather than by reference, and only
                // the first match is selected.
                if ((currentItem != null) && e.Param.Equals(currentItem.ListItemId))
                {
                    this.reviewsListBox.SelectedItem = item;
                    break;
                }
            }
        }
    }
}
