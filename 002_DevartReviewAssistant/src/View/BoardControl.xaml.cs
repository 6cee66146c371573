/*
 * Hosts the review board tool window as a single shared instance. The private constructor creates
 * one BoardViewModel as the data context and hands its sub-models to the layout panel's child
 * controls. The reviews list gets ReviewsViewModel, while the toolbar, current review view and
 * comments view all share CommentsViewModel and so see the same state. A KeyUp handler turns a
 * bare Backspace into the command that shows the review list, and GetInstance is the only way to
 * obtain the control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Devart.ReviewAssistant.View
{
    /// <summary>
    /// Interaction logic for BoardControl.xaml
    /// </summary>
    public partial class BoardControl : ToolWindowControl
    {
        /// <summary>
        /// Created on the first GetInstance call with forceCreate true and reused after that.
        /// </summary>
        private static BoardControl _instance;

        private BoardControl()
        {
            InitializeComponent();

            var viewModel = new BoardViewModel();

            DataContext = viewModel;

            // Share reviews view model
            layoutPanel.ReviewsControl = new ReviewsControl() {DataContext = viewModel.ReviewsViewModel};

            // Share comments view model
            layoutPanel.ReviewToolBar = new ReviewToolBar() {DataContext = viewModel.CommentsViewModel};
            layoutPanel.CurrentReviewControl = new CurrentReviewControl() {DataContext = viewModel.CommentsViewModel};
            layoutPanel.CommentsControl = new CommentsControl() {DataContext = viewModel.CommentsViewModel};

            HyperlinkHelper.FixHyperlinkEnabling(statusText);

            // A Backspace with no Alt, Ctrl, Shift or Windows key, not already handled and not
            // typed into an editable text box, runs ShowReviewListCommand and marks the event
            // handled; a read-only text box does not block it.
            KeyUp += (sender, e) =>
                {
                    // Check if key modifiers are pressed
                    if ((Keyboard.Modifiers &
                        (ModifierKeys.Alt | ModifierKeys.Control | ModifierKeys.Shift | ModifierKeys.Windows)) != 0)
                        return;

                    if (!e.Handled && e.Key == Key.Back)
                    {
                        // Ignore if it's the event from an editable text field
                        var sourceTextBox = e.OriginalSource as TextBoxBase;
                        if (sourceTextBox != null && !sourceTextBox.IsReadOnly)
                            return;

                        var curModel = DataContext as BoardViewModel;
                        if (curModel != null)
                        {
                            e.Handled = true;
                            curModel.ShowReviewListCommand.Execute(null);
                        }
                    }
                };
        }

        public static BoardControl GetInstance(bool forceCreate)
        {
            // With forceCreate false and no instance yet, null is returned, so callers can test
            // for an existing window without creating one.
            if (_instance == null && forceCreate)
                _instance = new BoardControl();
            return _instance;
        }
    }
}
