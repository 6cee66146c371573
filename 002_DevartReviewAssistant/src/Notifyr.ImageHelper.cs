/*
 * ImageData is a plain holder for a bitmap's size, DPI and raw pixel bytes, with no checks that
 * these agree. ImageHelper registers two attached properties that a control's template can read.
 * One holds the icon source, which defaults to null. The other holds the icon width, which
 * defaults to 0.0. Both are registered under names resolved at runtime through StringResolver. The
 * static Get and Set pairs are the accessors that XAML uses for these attached properties.
 */
using System.Windows;
using System.Windows.Media;

namespace Devart.ReviewAssistant
{
    public class ImageData
    {
        private int width;
        private int height;
        private double dpiX;
        private double dpiY;
        /// <summary>
        /// No relation between the pixel array, Width and Height is enforced. Any length, including
        /// null, is accepted.
        /// </summary>
        private byte[] pixels;

        public ImageData()
        {
        }

        public int Width
        {
            get { return this.width; }
            set { this.width = value; }
        }

        public int Height
        {
            get { return this.height; }
            set { this.height = value; }
        }

        public double DpiX
        {
            get { return this.dpiX; }
            set { this.dpiX = value; }
        }

        public double DpiY
        {
            get { return this.dpiY; }
            set { this.dpiY = value; }
        }

        public byte[] Pixels
        {
            get { return this.pixels; }
            set { this.pixels = value; }
        }
    }

    public class ImageHelper
    {
        public ImageHelper()
        {
        }
        public static readonly DependencyProperty FieldIconSourceProperty =
            DependencyProperty.RegisterAttached(StringResolver.GetString(1489250532), typeof(ImageSource), typeof(ImageHelper), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// The default of 0.0 applies until a width is set. The code shown here never derives it
        /// from the icon source.
        /// </summary>
        public static readonly DependencyProperty FieldIconWidthProperty =
            DependencyProperty.RegisterAttached(StringResolver.GetString(1489250318), typeof(double), typeof(ImageHelper), new FrameworkPropertyMetadata(0.0));

        public static ImageSource GetFieldIconSource(DependencyObject obj)
        {
            return (ImageSource)obj.GetValue(FieldIconSourceProperty);
        }
        
        public static void SetFieldIconSource(DependencyObject obj, ImageSource value)
        {
            obj.SetValue(FieldIconSourceProperty, value);
        }

        public static double GetFieldIconWidth(DependencyObject obj)
        {
            return (double)obj.GetValue(FieldIconWidthProperty);
        }

        public static void SetFieldIconWidth(DependencyObject obj, double value)
        {
            obj.SetValue(FieldIconWidthProperty, value);
        }
    }
}
