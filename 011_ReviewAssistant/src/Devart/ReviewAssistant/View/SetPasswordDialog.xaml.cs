using System.Windows;

namespace Devart.ReviewAssistant.View
{
    /// <summary>
    /// Asks for a new password when the server rejects the stored credentials.
    /// </summary>
    public partial class SetPasswordDialog : Window
    {
        public SetPasswordDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets the password the user entered.
        /// </summary>
        public string Password
        {
            get { return this.PasswordBox.Password; }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
