/*
 * Connection settings form that chains Enter through the fields. URL goes to authentication mode,
 * then to login and password when the login box is visible, otherwise straight to the view model's
 * apply command. Each handled Enter press is marked handled so no later handler acts on it.
 */
using System.Windows;
using System.Windows.Input;
using Devart.Common;

namespace Devart.ReviewAssistant.View
{
  public partial class ConnectionControl : DisposableControl
  {
    public ConnectionControl()
    {
      InitializeComponent();
      // Runs after InitializeComponent, when the combo box exists.
      BehaviorHelpers.ConnectionSettingsWindow.ConfigureAuthModeBox(this.AuthenticationComboBox);
    }

    #region Методы обработки событий

    private void UrlTextBox_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Return)
      {
        e.Handled = true;
        FocusHelper.Focus(this.AuthenticationComboBox);
      }
    }

    private void cbAuthentication_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Return)
      {
        e.Handled = true;
        if (this.LoginTextBox.IsVisible)
        {
          FocusHelper.Focus(this.LoginTextBox);
        }
        else
        {
          ExecuteApplyCommand();
        }
      }
    }

    private void LoginTextBox_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Return)
      {
        e.Handled = true;
        FocusHelper.Focus(this.PasswordBox);
      }
    }

    private void PasswordBox_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Return)
      {
        e.Handled = true;
        ExecuteApplyCommand();
      }
    }
    #endregion

    private void ExecuteApplyCommand()
    {
      var connectionViewModel = this.DataContext as ConnectionViewModel;
      // Does nothing without a ConnectionViewModel context or an apply command.
      if (connectionViewModel != null && connectionViewModel.ApplyCommand != null)
      {
        connectionViewModel.ApplyCommand.Execute(null);
      }
    }
  }
}
