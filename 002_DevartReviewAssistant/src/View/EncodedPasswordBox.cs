/*
 * Written from its callers (BehaviorHelpers/ConnectionSettingsWindow, ConnectionControl,
 * VCLoginDialog, UserContentControl): a password box whose Password is the encoded form that the
 * options and view models keep (PasswordEncodeHelper); the typed text stays in the inner
 * PasswordBox. Password is a dependency property so the views can bind it (two-way).
 */
using System.Windows;
using System.Windows.Controls;
using Devart.Common;

namespace Devart.ReviewAssistant.View
{
    public class EncodedPasswordBox : ContentControl
    {
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.Register("Password", typeof(string), typeof(EncodedPasswordBox),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordChanged));

        private readonly PasswordBox passwordBox = new PasswordBox();
        private bool updating;

        public EncodedPasswordBox()
        {
            Content = passwordBox;
            Focusable = false;
            passwordBox.PasswordChanged += (sender, e) =>
                {
                    if (updating)
                        return;
                    updating = true;
                    try
                    {
                        Password = passwordBox.Password.EncodePassword();
                    }
                    finally
                    {
                        updating = false;
                    }
                };
        }

        public string Password
        {
            get { return (string)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        private static void OnPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (EncodedPasswordBox)d;
            if (box.updating)
                return;
            box.updating = true;
            try
            {
                box.passwordBox.Password = ((string)e.NewValue).DecodePassword() ?? string.Empty;
            }
            finally
            {
                box.updating = false;
            }
        }
    }
}
