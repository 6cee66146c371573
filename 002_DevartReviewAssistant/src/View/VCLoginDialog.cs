/*
 * Shows a login dialog for a repository and writes the user's choices back into the caller's
 * log-on info. ShowDialog builds the window around a VCLoginViewModel that edits a clone of that
 * info, picks the starting authentication mode, and reads the private result flag once
 * DialogHelper.ShowDialog returns. Only ClickOk sets that flag. Enter and click handlers lead to
 * ClickOk; Escape and Cancel just close. When Visual Studio sign-in is chosen, authentication is
 * tried at once and, if it fails, retried on a background task that reports errors through the
 * dispatcher.
 */
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;

namespace Devart.ReviewAssistant.View
{
    using Devart.Common;
    using Devart.ReviewAssistant.Common;
    using Devart.ReviewAssistant.Models;
    using Devart.ReviewAssistant.Store;
    using Devart.ReviewAssistant.VersionControl;
    using System;
    using System.Globalization;
    using System.Threading.Tasks;

    public partial class VCLoginDialog : Window, IComponentConnector
    {
        /// <summary>
        /// Set only by ClickOk, so Escape, Cancel or closing the window leaves it false and
        /// ShowDialog returns false.
        /// </summary>
        private bool _dialogResult;
#if PASTED_GENERATED_LOADER // the XAML compiler generates these from VCLoginDialog.xaml; this pasted copy loads by a hidden-string URI
        private bool _contentLoaded;
        internal TextBox LoginTextBox;
        internal EncodedPasswordBox PasswordBox;
        internal CheckBox AllowSavePasswordCheckBox;
        internal Button btCancel;
        internal Button OkButton;
#endif

        public VCLoginDialog()
        {
            this.InitializeComponent();
        }

        private bool GetDialogResult()
        {
            return this._dialogResult;
        }

        private void SetDialogResult(bool value)
        {
            this._dialogResult = value;
        }

        /// <summary>
        /// Returns true only when the user confirms and, for Visual Studio sign-in, the first
        /// authentication attempt succeeds. The caller's loginInfo is changed only on confirmation.
        /// </summary>
        public static bool ShowDialog(RepositoryInfo repositoryInfo, VCLogOnInfo loginInfo, string errorText)
        {
            // The override cursor is cleared so the dialog shows the normal pointer, and the
            // finally block restores it on every exit path, including the early return after a
            // cancelled warning.
            Cursor overrideCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = null;
            try
            {
                // A non-blank error text is first shown as an OK/Cancel warning, and anything but
                // OK ends the call with false before the dialog opens.
                if (!string.IsNullOrWhiteSpace(errorText) && (ShowError(repositoryInfo.Type, errorText, true) != MessageBoxResult.OK))
                {
                    return false;
                }
                VCLoginDialog window = new VCLoginDialog();
                // The dialog edits a clone, so cancelling leaves the caller's object untouched
                // until Assign copies the edits back.
                VCLogOnInfo loginInfoCopy = (VCLogOnInfo) loginInfo.Clone();
                AuthenticationMode authenticationMode = AuthenticationMode.BasicAuthentication;
                int vsVersion = GlobalServiceProvider.GetService<IResourceManager>().GetVsVersion();
                // Visual Studio sign-in is the default only for Team Foundation with a Visual
                // Studio version of 14 or higher and no Windows authentication or stored user. For
                // example, version 14 with an empty user picks it, while user "a" falls to basic.
                // Saving the password is switched off in that mode.
                if (((repositoryInfo.Type == RepositoryType.TFS) && (vsVersion >= 14)) && (!loginInfo.UseWindowsAuthentication && string.IsNullOrEmpty(loginInfo.User)))
                {
                    authenticationMode = AuthenticationMode.VisualStudioAuthentication;
                    loginInfoCopy.AllowSavePassword = false;
                }
                else if (loginInfo.UseWindowsAuthentication)
                {
                    authenticationMode = AuthenticationMode.WindowsAuthentication;
                }
                VCLoginViewModel viewModel = new VCLoginViewModel(repositoryInfo, loginInfoCopy, authenticationMode);
                window.DataContext = viewModel;
                DialogHelper.ShowDialog(window, false);
                if (window.GetDialogResult())
                {
                    bool flag = true;
                    // The selection is compared as the enum's description string, so it must match
                    // the text the view model offers.
                    if (viewModel.SelectedAuthentication == EnumHelper.GetEnumDescription(AuthenticationMode.VisualStudioAuthentication))
                    {
                        // Credentials are cleared and the flags reset, so the saved info carries
                        // no user, password or Windows authentication for this mode.
                        loginInfoCopy.User = null;
                        loginInfoCopy.Password = null;
                        loginInfoCopy.UseWindowsAuthentication = false;
                        loginInfoCopy.AllowSavePassword = true;
                        VCConnection connection = VCConnectionFactory.CreateConnection(repositoryInfo, string.Empty);
                        // The first attempt passes false, so a failure is silent here and leads to
                        // the background retry below.
                        if (!HandleAuthentication(connection, false))
                        {
                            flag = false;
                            // Waits 250 ms, then checks up to five times, 500 ms apart, for all
                            // dialogs to close. On the first check that finds none it retries once
                            // with throwIfFail true, so a failure shows an error. If dialogs stay
                            // open through all five checks, no retry happens.
                            Task.Factory.StartNew(delegate {
                                Thread.Sleep(250);
                                for (int num = 0; num < 5; num++)
                                {
                                    if (!DialogHelper.HasOpenDialogs)
                                    {
                                        HandleAuthentication(connection, true);
                                        break;
                                    }
                                    Thread.Sleep(500);
                                }
                            });
                        }
                    }
                    // Copied back even when authentication failed, so the caller keeps the cleared
                    // Visual Studio settings.
                    loginInfo.Assign(loginInfoCopy);
                    if (!flag)
                    {
                        // On failure the info is still cached for this repository, although the
                        // method returns false.
                        ReviewAssistantOptions.Instance.VersionControlOptions.PutLoginInfoToCache(repositoryInfo, loginInfo);
                    }
                    return flag;
                }
            }
            finally
            {
                Mouse.OverrideCursor = overrideCursor;
            }
            return false;
        }

        /// <summary>
        /// Escape closes without calling ClickOk, so the result stays false.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                this.Close();
            }
        }

        /// <summary>
        /// The title is built from the repository type's description. The warning form offers
        /// OK/Cancel, and its result is what ShowDialog checks. The error form uses MessageWindow's
        /// shorter overload.
        /// </summary>
        private static MessageBoxResult ShowError(RepositoryType repositoryType, string messageText, bool isWarning)
        {
            messageText = messageText.Trim();
            string message = string.Format(CultureInfo.InvariantCulture, StringResolver.GetString(1489271419), new object[] { EnumDescription.FromValue<RepositoryType>(repositoryType) });
            return (isWarning ? MessageWindow.Show(message, MessageIconType.ConnectionError, messageText, MessageBoxButton.OKCancel, StringResolver.GetString(1489257887), null, null, null, -1) : MessageWindow.Show(message, MessageIconType.ConnectionError, messageText));
        }

        /// <summary>
        /// Returns true when Authenticate does not throw and false on any exception. With
        /// throwIfFail set, the message is captured first, then shown through
        /// SafeInvoker.BeginInvoke at background priority, because the retry runs on a task thread
        /// rather than the UI thread.
        /// </summary>
        private static bool HandleAuthentication(VCConnection connection, bool throwIfFail)
        {
            try
            {
                connection.Authenticate(throwIfFail);
                return true;
            }
            catch (Exception exception)
            {
                if (throwIfFail)
                {
                    string messageText = exception.Message;
                    SafeInvoker.BeginInvoke(new Action(delegate {
                        ShowError(RepositoryType.TFS, messageText, false);
                    }), DispatcherPriority.Background, new object[0]);
                }
                return false;
            }
        }

        private void btOk_Click(object sender, RoutedEventArgs e)
        {
            this.ClickOk();
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Enter on the authentication combo moves to the login box when credential fields are
        /// shown, and confirms at once otherwise.
        /// </summary>
        private void AuthenticationComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                VCLoginViewModel dataContext = this.DataContext as VCLoginViewModel;
                if (dataContext != null)
                {
                    e.Handled = true;
                    if (dataContext.ShowLoginAndPassword)
                    {
                        FocusHelper.Focus(this.LoginTextBox);
                    }
                    else
                    {
                        this.ClickOk();
                    }
                }
            }
        }

        /// <summary>
        /// Enter in the login box moves focus to the password box instead of confirming.
        /// </summary>
        private void UserTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                FocusHelper.Focus(this.PasswordBox);
            }
        }

        /// <summary>
        /// Enter in the password box confirms the dialog.
        /// </summary>
        private void PasswordtBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                this.ClickOk();
            }
        }

        private void AllowSavePasswordCheckBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                this.ClickOk();
            }
        }

        /// <summary>
        /// The flag must be set before Close, since ShowDialog reads it after the window has
        /// closed.
        /// </summary>
        private void ClickOk()
        {
            this.SetDialogResult(true);
            this.Close();
        }

#if PASTED_GENERATED_LOADER // the XAML compiler generates these from VCLoginDialog.xaml; this pasted copy loads by a hidden-string URI
        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this._contentLoaded)
            {
                return;
            }
            this._contentLoaded = true;
            Uri resourceLocator = new Uri(StringResolver.GetString(1489257867), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal Delegate CreateHandlerDelegate(Type delegateType, string handler)
        {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        /// <summary>
        /// Connection ids 1 to 6 bind XAML elements to fields and handlers. The password box's key
        /// handler is not attached here, and any unmatched id marks content as loaded.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    ((ComboBox) target).KeyDown += new KeyEventHandler(this.AuthenticationComboBox_KeyDown);
                    return;

                case 2:
                    this.LoginTextBox = (TextBox) target;
                    this.LoginTextBox.KeyDown += new KeyEventHandler(this.UserTextBox_KeyDown);
                    return;

                case 3:
                    this.PasswordBox = (EncodedPasswordBox) target;
                    return;

                case 4:
                    this.AllowSavePasswordCheckBox = (CheckBox) target;
                    this.AllowSavePasswordCheckBox.KeyDown += new KeyEventHandler(this.AllowSavePasswordCheckBox_KeyDown);
                    return;

                case 5:
                    this.btCancel = (Button) target;
                    this.btCancel.Click += new RoutedEventHandler(this.btCancel_Click);
                    return;

                case 6:
                    this.OkButton = (Button) target;
                    this.OkButton.Click += new RoutedEventHandler(this.btOk_Click);
                    return;
            }
            this._contentLoaded = true;
        }
#endif
    }
}
