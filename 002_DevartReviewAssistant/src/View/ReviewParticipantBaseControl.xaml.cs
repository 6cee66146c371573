/*
 * Base control for editing one review participant through a DataContext that implements
 * IEditParticipant. Without such a DataContext every handler does nothing. Enter on the control,
 * or a click on its tagged inner panel, switches an editable participant into edit mode. On
 * Loaded, the descendant ComboBox is wired so that Enter applies the selected user, Escape
 * cancels, selection changes mark the review dirty, and losing focus applies the selection.
 * AddLink can take focus after a participant with no previous user is applied or cancelled.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Devart.ReviewAssistant.Common;
using User = Devart.ReviewAssistant.Models.User;

namespace Devart.ReviewAssistant.View
{
    public class ReviewParticipantBaseControl : EntityContentControl
    {
        /// <summary>
        /// Optional link that receives focus after Enter or Escape in the ComboBox, but only when
        /// the participant had no user before.
        /// </summary>
        public static readonly DependencyProperty AddLinkProperty =
            DependencyProperty.Register("AddLink", typeof (LinkButton), typeof (ReviewParticipantBaseControl),
                                        new FrameworkPropertyMetadata(null));

        /// <summary>
        /// The ComboBox found on Loaded; it stays null until then, and the focus handler relies on
        /// it being set.
        /// </summary>
        private ComboBox _comboBox;

        public ReviewParticipantBaseControl()
        {
            // Style is assigned in code, so a Style set in a derived control's XAML, which loads
            // after this constructor, replaces it.
            this.Style = ResourceHelper.GetResource("/Devart.ReviewAssistant;component/View/Styles/ReviewControlStyle.xaml")["CommonReviewerControlStyle"] as Style;

            // Enter with no modifiers starts editing only when the participant can be modified and
            // is not already being edited.
            this.KeyDown += (s, e) =>
            {
                var iep = DataContext as IEditParticipant;
                if (e.Key == Key.Return && Keyboard.Modifiers == ModifierKeys.None
                    && iep != null && iep.CanModifyEntity && !iep.IsInEditMode)
                {
                    Debug.WriteLine($"{GetType().Name}.KeyDown");
                    iep.IsInEditMode = true;
                }
            };

            Loaded += LoadedEventHandler;
        }

        public LinkButton AddLink
        {
            get { return (LinkButton) GetValue(AddLinkProperty); }
            set { SetValue(AddLinkProperty, value); }
        }


        /// <summary>
        /// Subscribed to both the preview and the bubbling lost-focus events, so it can run for
        /// both on a single focus change.
        /// </summary>
        void ComboBoxFocusLostHandler(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Focus moving to the ComboBox or to something inside it is not treated as leaving, so
            // nothing is applied.
            if ((e.NewFocus as DependencyObject).GetAncestor<ComboBox>() == _comboBox || e.NewFocus == _comboBox)
                return;

            var iep = DataContext as IEditParticipant;
            if (iep == null || !iep.IsInEditMode) return;

            Debug.WriteLine($"{GetType().Name}.ComboBoxFocusLostHandler");

            var viewModel = DataContext as IEditParticipant;
            User selectedUser = null;
            // SelectedIndex -1 means nothing is chosen, and selectedUser then stays null.
            if (_comboBox.SelectedIndex >= 0)
            {
                var upvm = _comboBox.SelectedItem as UserPresentationViewModel;
                if (upvm != null)
                    selectedUser = upvm.Item;
            }

            // A null user is applied only when AllowNullUsers is true. An empty selection with
            // AllowNullUsers false leaves the edit open and the event unhandled.
            if (viewModel != null && (selectedUser != null || viewModel.AllowNullUsers))
            {
                viewModel.ApplyUser(selectedUser);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Runs on every Loaded. The ComboBox handlers are attached only when a different ComboBox
        /// is found, so loading again with the same ComboBox does not add them twice.
        /// </summary>
        void LoadedEventHandler(object sender, RoutedEventArgs e)
        {
            var comboBox = this.GetDescendent<ComboBox>();

            if (comboBox != null && comboBox != _comboBox)
            {
                _comboBox = comboBox;

                _comboBox.KeyDown += (o, k) =>
                {
                    var viewModel = DataContext as IEditParticipant;
                    if (viewModel == null || !viewModel.CanModifyEntity) return;

                    bool applyAndFocusAddLink = false;

                    // Captured before ApplyUser or Cancel can change CurrentUserId. For example, a
                    // participant that started with no user sends focus on to AddLink after Enter.
                    var wasNull = !viewModel.CurrentUserId.HasValue;

                    if (k.Key == Key.Return && _comboBox.SelectedIndex >= 0)
                    {
                        Debug.WriteLine($"{GetType().Name}.KeyDown");

                        var selectedUser = _comboBox.SelectedItem as UserPresentationViewModel;
                        if (selectedUser != null && selectedUser.Item != null)
                        {
                            viewModel.ApplyUser(selectedUser.Item);
                            applyAndFocusAddLink = AddLink != null && wasNull;
                            // With Ctrl or Shift held, the key stays unhandled and continues to
                            // other handlers.
                            if (Keyboard.Modifiers == ModifierKeys.None)
                                k.Handled = true;
                        }
                    }
                    else if (k.Key == Key.Escape)
                    {
                        Debug.WriteLine($"{GetType().Name}.KeyDown");
                        // Escape is always marked handled once the participant is editable,
                        // whether or not focus moves to AddLink.
                        viewModel.Cancel();
                        applyAndFocusAddLink = AddLink != null && wasNull;
                        k.Handled = true;
                    }

                    if (applyAndFocusAddLink)
                    {
                        FocusHelper.Focus(AddLink, true);
                    }
                };

                _comboBox.SelectionChanged += (o, c) =>
                {
                    var viewModel = DataContext as IEditParticipant;
                    if (viewModel == null) return;

                    var selectedUser = _comboBox.SelectedItem as UserPresentationViewModel;
                    if (selectedUser != null && selectedUser.Item != null)
                    {
                        // Re-selecting the user already assigned is no change. For example,
                        // CurrentUserId 5 with Item.Id 5 returns early. Any other selection,
                        // including one without a user, marks the review dirty.
                        var selectedUserId = viewModel.CurrentUserId;
                        var comboBoxUserId = selectedUser.Item.Id;
                        if (selectedUserId == comboBoxUserId)
                        {
                            return;
                        }
                    }

                    viewModel.Review.IsDirty = true;
                };

                _comboBox.PreviewLostKeyboardFocus += ComboBoxFocusLostHandler;
                _comboBox.LostKeyboardFocus += ComboBoxFocusLostHandler;
            }

            // The panel is found by its Tag "ReviewerControlPanel"; a left click on it starts edit
            // mode for a modifiable participant.
            var innerPanel = this.GetDescendent<DockPanel>(d => d.Tag != null && d.Tag.ToString() == "ReviewerControlPanel");
            if (innerPanel != null)
            {
                innerPanel.MouseLeftButtonUp += (o, m) =>
                {
                    var iep = DataContext as IEditParticipant;
                    if (iep != null && iep.CanModifyEntity)
                    {
                        Debug.WriteLine($"{GetType().Name}.innerPanel.MouseLeftButtonUp");
                        iep.IsInEditMode = true;
                    }
                };
            }
        }
    }
}
