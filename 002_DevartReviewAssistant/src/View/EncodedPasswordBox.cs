/*
 * Written from its callers (BehaviorHelpers/ConnectionSettingsWindow, ConnectionControl,
 * VCLoginDialog): a password box whose Password is the encoded form that the options keep
 * (PasswordEncodeHelper); the typed text stays in the inner PasswordBox.
 */
using System.Windows.Controls;
using Devart.Common;

namespace Devart.ReviewAssistant.View
{
    public class EncodedPasswordBox : ContentControl
    {
        private readonly PasswordBox passwordBox = new PasswordBox();

        public EncodedPasswordBox()
        {
            Content = passwordBox;
            Focusable = false;
        }

        public string Password
        {
            get { return passwordBox.Password.EncodePassword(); }
            set { passwordBox.Password = value.DecodePassword() ?? string.Empty; }
        }
    }
}
