/*
 * Code-behind for a comment view that is bound to a CommentViewModel. While CurrentReply is set,
 * the context menu's Edit and Remove items are pointed at that reply's commands. Otherwise they
 * get back the binding or command they had from XAML, and closing the menu clears CurrentReply.
 * The replies area gets a body control only while its expander is open. Clicks on the label either
 * mark a comment with no replies as read, or toggle the replies or start a new reply.
 */
namespace Devart.ReviewAssistant.View
{
    using System.Windows.Controls;
    using System.Windows;
    using System.Windows.Data;
    using Devart.ReviewAssistant.Common;
    using Devart.ReviewAssistant.Models;

    /// <summary>
    /// Interaction logic for CommentControl.xaml
    /// </summary>
    public partial class CommentControl : EntityContentControl
    {
        /// <summary>
        /// Set from DataContextChanged. The context menu handlers use it without a null check, so
        /// DataContext must be a CommentViewModel before the menu opens. The direct cast throws
        /// InvalidCastException for any other type.
        /// </summary>
        private CommentViewModel _commentViewModel;

        public CommentControl()
        {
            InitializeComponent();

            // These are captured right after InitializeComponent and before any handler replaces
            // them, so the binding set in XAML can be restored later. If an item has no binding,
            // its plain command is kept instead.
            var editBinding = BindingOperations.GetBindingBase(EditMenuItem, MenuItem.CommandProperty);
            var editCommand = EditMenuItem.Command;
            var removeBinding = BindingOperations.GetBindingBase(RemoveMenuItem, MenuItem.CommandProperty);
            var removeCommand = RemoveMenuItem.Command;

            ContextMenuOpening += (s, e) =>
                {
                    if (_commentViewModel.CurrentReply != null)
                    {
                        // Assigning Command directly replaces any binding on the property, which
                        // is why the else branch applies the saved binding again.
                        EditMenuItem.Command = _commentViewModel.CurrentReply.EditCommand;
                        RemoveMenuItem.Command = _commentViewModel.CurrentReply.RemoveCommand;
                    }
                    else
                    {
                        if (editBinding != null)
                            EditMenuItem.SetBinding(MenuItem.CommandProperty, editBinding);
                        else
                            EditMenuItem.Command = editCommand;

                        if (removeBinding != null)
                            RemoveMenuItem.SetBinding(MenuItem.CommandProperty, removeBinding);
                        else
                            RemoveMenuItem.Command = removeCommand;
                    }
                };

            ContextMenuClosing += (s, e) =>
                {
                    // Clearing CurrentReply on close makes the next menu act on the comment itself
                    // unless CurrentReply is set again before it opens.
                    _commentViewModel.CurrentReply = null;
                };

            DataContextChanged += (s, e) =>
                {
                    _commentViewModel = (CommentViewModel)DataContext;
                };
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        
        private void Expander_IsExpandedChanging(object sender, RoutedPropertyChangedEventArgs<bool> e)
        {
            var isExpanded = e.NewValue;
            var hasBody = RepliesExpander.Body != null;
            // Acts only when expanding with no body yet, or collapsing while a body exists, so
            // repeated notifications neither rebuild nor drop the body twice. The new body takes
            // this control's DataContext at the moment it is created.
            if (isExpanded != hasBody)
            {
                if (isExpanded)
                {
                    var body = new CommentBodyControl();
                    body.DataContext = DataContext;
                    RepliesExpander.Body = body;
                }
                else
                {
                    RepliesExpander.Body = null;
                }
            }
        }

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            FocusHelper.Focus(BodyTextBlock);
        }

        private void MarkAsRead_LeftClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                var commentViewModel = this.DataContext as CommentViewModel;
                // Marking as read applies only to comments without replies, and only when the
                // command allows it.
                if (commentViewModel != null && !commentViewModel.HasReplies && commentViewModel.MarkAsReadCommand.CanExecute(null))
                {
                    commentViewModel.MarkAsReadCommand.Execute(null);
                }
            }
        }

        private void Label_RightClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var commentViewModel = this.DataContext as CommentViewModel;
            if (commentViewModel != null)
            {
                // With replies, the click opens or closes the replies list; without them, it
                // starts a new reply if AddReplyCommand can execute.
                if (commentViewModel.HasReplies)
                {
                    RepliesExpander.SwitchExpand();
                }
                else
                {
                    if (commentViewModel.AddReplyCommand.CanExecute(null))
                        commentViewModel.AddReplyCommand.Execute(null);
                }
            }
        }
    }
}
