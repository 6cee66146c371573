/*
 * Moves keyboard focus from one reviewer's control to another when the view model reports a
 * participant replacement. On load, the control subscribes once to ParticipantReplacing of its
 * current ReviewReviewersViewModel. If the reviewer whose CurrentUserId equals Param1 has focus
 * inside its control, a callback queued at Loaded priority finds the reviewer whose id equals
 * Param2 and focuses that reviewer's control through FocusHelper. Nothing moves when the old
 * reviewer did not hold focus.
 */
namespace Devart.ReviewAssistant.View
{
    using System;
    using System.Windows;
    using System.Windows.Threading;

    using Devart.ReviewAssistant.Common;

    /// <summary>
    /// Interaction logic for ReviewReviewersControl.xaml
    /// </summary>
    public partial class ReviewReviewersControl : DisposableControl
    {
        /// <summary>
        /// Prevents subscribing twice. Loaded can fire repeatedly for the same data context, and
        /// the handler is attached only when the view model differs from the last one subscribed.
        /// </summary>
        private ReviewReviewersViewModel subscribedViewModel;

        public ReviewReviewersControl()
        {
            InitializeComponent();
            Loaded += (o, e) =>
                {
                    var viewModel = DataContext as ReviewReviewersViewModel;
                    if (viewModel != null && !ReferenceEquals(viewModel, subscribedViewModel))
                    {
                        subscribedViewModel = viewModel;
                        viewModel.ParticipantReplacing += (sender, ea) =>
                            {
                                foreach (ReviewerViewModel reviewer in reviewersItems.Items)
                                {
                                    var reviewerControl = VisualTreeHelperEx.GetVisualChild<ReviewReviewerControl>(
                                        reviewersItems.ItemContainerGenerator.ContainerFromItem(reviewer));
                                    if (reviewerControl != null)
                                    {
                                        // Only a reviewer that holds focus triggers the move, so
                                        // replacing a participant elsewhere in the list does not
                                        // take focus away from where it is.
                                        if ((reviewer.CurrentUserId == ea.Param1) && reviewerControl.IsKeyboardFocusWithin)
                                        {
                                            // focus the new participant
                                            SafeInvoker.BeginInvoke(
                                                new Action(
                                                    () =>
                                                        {
                                                            // Runs after layout, when the replacement reviewer's
                                                            // container can be looked up. The first id match
                                                            // ends the search whether or not a control was found
                                                            // for it.
                                                            foreach (ReviewerViewModel rev in reviewersItems.Items)
                                                            {
                                                                if (rev.CurrentUserId == ea.Param2)
                                                                {
                                                                    var revCont =
                                                                        VisualTreeHelperEx.GetVisualChild
                                                                            <ReviewReviewerControl>(
                                                                            reviewersItems.ItemContainerGenerator.
                                                                                ContainerFromItem(rev));
                                                                    if (revCont == null)
                                                                    {
                                                                        break;
                                                                    }

                                                                    FocusHelper.Focus(revCont);
                                                                    break;
                                                                }
                                                            }
                                                        }),
                                                DispatcherPriority.Loaded);
                                            // Stops at the first focused match, so each event
                                            // queues at most one deferred focus.
                                            break;
                                        }
                                    }
                                }
                            };
                    }
                };
        }
    }
}
