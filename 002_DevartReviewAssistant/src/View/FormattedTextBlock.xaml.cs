/*
 * Renders Text into the inner TextBlock through FormattedTextBuilder. The output is rebuilt both
 * when Text changes and when the control loads, so a value set before loading is still shown. A
 * text box's TextChanged handler writes typed text back into Text, which again triggers the
 * rebuild through OnTextChanged.
 */
using System.Windows;
using System.Windows.Controls;

namespace Devart.ReviewAssistant.View
{
    public partial class FormattedTextBlock : DisposableControl
    {
        #region Constructors

        public FormattedTextBlock()
        {
            this.InitializeComponent();
            this.Loaded += (o, e) => DoUpdate();
        }
        #endregion Constructors

        #region Dependency properties

        //Using a DependencyProperty as the backing store for Text.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(FormattedTextBlock), 
             new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnTextChanged)));
        #endregion Dependency properties

        #region Properties

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        #endregion Properties

        #region Event Handlers

        public static void OnTextChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            FormattedTextBlock formattedTextBlock = obj as FormattedTextBlock;
            if(formattedTextBlock != null)
                formattedTextBlock.DoUpdate();
        }
        #endregion Event Handlers

        #region Event implementations

        private void DoUpdate()
        {

            this.textBlock.SnapsToDevicePixels = true;
            // Rebuilds on every call, even if Text is unchanged, for example on a repeated Loaded
            // event.
            FormattedTextBuilder.SetFormattedText(this.textBlock, this.Text);
        }

        private void editTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
              // e.Source is cast directly, so the handler must be raised by a TextBox.
              TextBox textBox = (TextBox)e.Source;                                 
            // Only a differing string is written back, and that write rebuilds the display through
            // OnTextChanged.
            if(((string)GetValue(TextProperty)) != textBox.Text)                     
                SetValue(TextProperty, textBox.Text);            
        }
        #endregion Event implementations
    }
}
