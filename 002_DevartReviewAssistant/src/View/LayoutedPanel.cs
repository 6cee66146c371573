/*
 * Exposes the review UI's child controls and three visibility flags as dependency properties, so
 * XAML can assign and bind them on a single panel. Nothing in this class arranges or shows the
 * controls; it only stores them, with null defaults. Only the review list starts visible, and any
 * change to that flag moves focus to the panel.
 */
using System.Windows;
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.View
{
    public class LayoutedPanel : DisposableControl
    {
        #region Toolbar

        /// <summary>
        /// Registered with a null default and no change callback, like the other four control
        /// slots.
        /// </summary>
        public static readonly DependencyProperty ToolbarControlProperty =
            DependencyProperty.Register("ToolbarControl", typeof(ToolbarControl), typeof(LayoutedPanel), new FrameworkPropertyMetadata(null));

        #endregion

        #region ReviewsControl

        public static readonly DependencyProperty ReviewsControlProperty =
            DependencyProperty.Register("ReviewsControl", typeof(ReviewsControl), typeof(LayoutedPanel), new FrameworkPropertyMetadata(null));

        #endregion

        #region ReviewToolBar

        public static readonly DependencyProperty ReviewToolBarProperty =
            DependencyProperty.Register("ReviewToolBar", typeof(ReviewToolBar), typeof(LayoutedPanel), new FrameworkPropertyMetadata(null));

        #endregion

        #region CurrentReviewControl

        public static readonly DependencyProperty CurrentReviewControlProperty =
            DependencyProperty.Register("CurrentReviewControl", typeof(CurrentReviewControl), typeof(LayoutedPanel), new FrameworkPropertyMetadata(null));

        #endregion

        #region CommentsControl

        public static readonly DependencyProperty CommentsControlProperty =
            DependencyProperty.Register("CommentsControl", typeof(CommentsControl), typeof(LayoutedPanel), new FrameworkPropertyMetadata(null));

        #endregion

        #region IsReviewListVisible

        /// <summary>
        /// Defaults to true, unlike the other two flags. The callback's first argument is the panel
        /// whose flag changed, so any change, to true or to false, refocuses that panel through
        /// FocusHelper.
        /// </summary>
        public static readonly DependencyProperty IsReviewListVisibleProperty =
            DependencyProperty.Register(
                "IsReviewListVisible",
                typeof(bool),
                typeof(LayoutedPanel),
                new FrameworkPropertyMetadata(true, (a, b) =>
                                                      {
                                                          var control = a as UIElement;

                                                          if (control != null)
                                                              FocusHelper.Focus(control);
                                                      })
                );

        #endregion

        #region IsCurrentReviewVisible

        /// <summary>
        /// Defaults to false and has no callback, so toggling it causes no focus change.
        /// </summary>
        public static readonly DependencyProperty IsCurrentReviewVisibleProperty =
            DependencyProperty.Register("IsCurrentReviewVisible", typeof(bool), typeof(LayoutedPanel), new FrameworkPropertyMetadata(false));

        #endregion

        #region IsCommentListVisible

        public static readonly DependencyProperty IsCommentListVisibleProperty =
            DependencyProperty.Register("IsCommentListVisible", typeof(bool), typeof(LayoutedPanel), new FrameworkPropertyMetadata(false));

        #endregion

        /// <summary>
        /// These CLR wrappers only read and write the registered values. Bindings and XAML set the
        /// value without calling these accessors, so logic added to a setter would not run for
        /// them.
        /// </summary>
        public bool IsReviewListVisible
        {
            get { return (bool) GetValue(IsReviewListVisibleProperty); }
            set { SetValue(IsReviewListVisibleProperty, value); }
        }

        public bool IsCurrentReviewVisible
        {
            get { return (bool) GetValue(IsCurrentReviewVisibleProperty); }
            set { SetValue(IsCurrentReviewVisibleProperty, value); }
        }

        public bool IsCommentListVisible
        {
            get { return (bool) GetValue(IsCommentListVisibleProperty); }
            set { SetValue(IsCommentListVisibleProperty, value); }
        }

        /// <summary>
        /// The getter casts the stored value, so a slot that was never set returns null.
        /// </summary>
        public ToolbarControl ToolbarControl
        {
            get { return (ToolbarControl) GetValue(ToolbarControlProperty); }
            set { SetValue(ToolbarControlProperty, value); }
        }

        public ReviewsControl ReviewsControl
        {
            get { return (ReviewsControl) GetValue(ReviewsControlProperty); }
            set { SetValue(ReviewsControlProperty, value); }
        }

        public ReviewToolBar ReviewToolBar
        {
            get { return (ReviewToolBar) GetValue(ReviewToolBarProperty); }
            set { SetValue(ReviewToolBarProperty, value); }
        }

        public CurrentReviewControl CurrentReviewControl
        {
            get { return (CurrentReviewControl) GetValue(CurrentReviewControlProperty); }
            set { SetValue(CurrentReviewControlProperty, value); }
        }

        public CommentsControl CommentsControl
        {
            get { return (CommentsControl) GetValue(CommentsControlProperty); }
            set { SetValue(CommentsControlProperty, value); }
        }
    }
}
