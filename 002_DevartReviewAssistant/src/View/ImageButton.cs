/*
 * Button that holds one image for each of its normal, hover, pressed and disabled states, and
 * ignores Ctrl+Enter. Its appearance comes from a default style looked up by the ImageButton type;
 * the properties supply the images, size, border visibility and disabled opacity. Whenever
 * NormalImage changes, each state image that is unset or still equal to the previous normal image
 * moves to the new one. Unset states therefore follow the normal image, while explicitly chosen
 * ones stay.
 */
namespace Devart.ReviewAssistant.View {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    ///     ImageButton with size and image manipulation functions.
    /// </summary>
    public class ImageButton : Button {
        #region Dependency Properties & Events
        /// <summary>
        /// <see cref="ImageSizeProperty"/> - Size of Width, Height - 16 by default
        /// </summary>
        public static readonly DependencyProperty ImageSizeProperty = DependencyProperty.Register("ImageSize", typeof(double), typeof(ImageButton), new FrameworkPropertyMetadata((double)16, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// <see cref="NormalImageProperty"/> - ImageSource of an image for a default state
        /// </summary>
        public static readonly DependencyProperty NormalImageProperty = DependencyProperty.Register("NormalImage", typeof(ImageSource), typeof(ImageButton), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, ImageChangedEvent));

        /// <summary>
        /// <see cref="HoverImageProperty"/> - ImageSource of an image for a mouse hover state. The default - is NormalImage
        /// </summary>
        public static readonly DependencyProperty HoverImageProperty = DependencyProperty.Register("HoverImage", typeof(ImageSource), typeof(ImageButton), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// <see cref="PressedImageProperty"/> - ImageSource of an image for a mouse down state. The default is - NormalImage
        /// </summary>
        public static readonly DependencyProperty PressedImageProperty = DependencyProperty.Register("PressedImage", typeof(ImageSource), typeof(ImageButton), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// <see cref="DisabledImageProperty"/> - ImageSource of an image for a disabled state. The default is - NormalImage
        /// </summary>
        public static readonly DependencyProperty DisabledImageProperty = DependencyProperty.Register("DisabledImage", typeof(ImageSource), typeof(ImageButton), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// <see cref="BorderVisibilityProperty"/> - The visibility of a rectangle, standing for a border around the button. Hidden by default.
        /// </summary>
        public static readonly DependencyProperty BorderVisibilityProperty = DependencyProperty.Register("BorderVisibility", typeof(Visibility), typeof(ImageButton), new FrameworkPropertyMetadata(Visibility.Hidden, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// <see cref="DisabledImageOpacityProperty"/> - Opacity of a disabled image control. By default - 0,4
        /// </summary>
        public static readonly DependencyProperty DisabledImageOpacityProperty = DependencyProperty.Register("DisabledImageOpacity", typeof(double), typeof(ImageButton), new PropertyMetadata(0.4));

        static ImageButton() {
            // Replaces Button's default style key, so WPF looks up a style for ImageButton instead
            // of reusing Button's.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageButton), new FrameworkPropertyMetadata(typeof(ImageButton)));
        }
        #endregion

        #region Construtors
        /// <summary>
        /// Standard constructor for the ImageButton class
        /// </summary>
        public ImageButton() {
        }
        #endregion

        #region Properties

        /// <summary>
        /// Registered with AffectsRender, so a new size forces the button to re-render.
        /// </summary>
        public double ImageSize {
            get { return (double)this.GetValue(ImageSizeProperty); }
            set { this.SetValue(ImageSizeProperty, value); }
        }

        /// <summary>
        /// Assigning this also updates HoverImage, PressedImage and DisabledImage through
        /// ImageChangedEvent.
        /// </summary>
        public ImageSource NormalImage {
            get { return (ImageSource)this.GetValue(NormalImageProperty); }
            set { this.SetValue(NormalImageProperty, value); }
        }

        /// <summary>
        /// Starts null; once NormalImage is set, it reads as that image unless it was given a value
        /// of its own first.
        /// </summary>
        public ImageSource HoverImage {
            get { return (ImageSource)this.GetValue(HoverImageProperty); }
            set { this.SetValue(HoverImageProperty, value); }
        }

        public ImageSource PressedImage {
            get { return (ImageSource)this.GetValue(PressedImageProperty); }
            set { this.SetValue(PressedImageProperty, value); }
        }

        public ImageSource DisabledImage {
            get { return (ImageSource)this.GetValue(DisabledImageProperty); }
            set { this.SetValue(DisabledImageProperty, value); }
        }

        /// <summary>
        /// Default Hidden, which in WPF keeps the element's layout space reserved, unlike
        /// Collapsed.
        /// </summary>
        public Visibility BorderVisibility {
            get { return (Visibility)this.GetValue(BorderVisibilityProperty); }
            set { this.SetValue(BorderVisibilityProperty, value); }
        }

        /// <summary>
        /// Default 0.4; registered with plain PropertyMetadata rather than the AffectsRender
        /// options the other properties use.
        /// </summary>
        public double DisabledImageOpacity {
            get { return (double)this.GetValue(DisabledImageOpacityProperty); }
            set { this.SetValue(DisabledImageOpacityProperty, value); }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Ctrl+Enter skips Button's own key handling. It never clicks this button and, left
        /// unhandled, keeps bubbling to parent elements.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e) {
            if(e.Key == Key.Return && Keyboard.Modifiers == ModifierKeys.Control)
                return;

            base.OnKeyDown(e);
        }  
        #endregion

        #region Event Implementations

        /// <summary>
        /// A state image is replaced only if it is null or still the old normal image. Example:
        /// Normal A with Hover unset gives Hover A, and setting Normal to B then gives Hover B. If
        /// Hover was set to C, it stays C.
        /// </summary>
        private static void ImageChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
            ImageButton btn = sender as ImageButton;
            if(btn != null) {
                var oldImage = e.OldValue as ImageSource;
                // Clearing NormalImage makes this null, so inherited state images become null too.
                var mageNorm = e.NewValue as ImageSource;
                // == compares references here, so only the exact instance that was the old normal
                // image counts as inherited.
                if(btn.HoverImage == null || btn.HoverImage == oldImage)
                    btn.HoverImage = mageNorm;
                if(btn.PressedImage == null || btn.PressedImage == oldImage)
                    btn.PressedImage = mageNorm;
                if(btn.DisabledImage == null || btn.DisabledImage == oldImage)
                    btn.DisabledImage = mageNorm;
            }
        }

        #endregion
    }
}
