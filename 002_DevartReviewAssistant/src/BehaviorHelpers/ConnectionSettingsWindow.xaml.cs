/*
 * Dialog for editing server connection settings and choosing a project by name. The fields are
 * filled from the global options. Enter writes the typed values and starts a storage reload, and
 * Escape closes the dialog. The window stays disabled until storage reports the update. If common
 * data changed, it selects the matching project and closes; otherwise it restores the options
 * snapshot taken at construction. Closing is refused while the window is disabled.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;
using Devart.ReviewAssistant.View;

namespace BehaviorHelpers
{
	internal sealed partial class ConnectionSettingsWindow : Window
	{
		/// <summary>
		/// Snapshot of the connection options as they were when the dialog opened. It is used to
		/// roll back a reconnect that did not change common data.
		/// </summary>
		private readonly ConnectionOptions newOptions;

		public ConnectionSettingsWindow()
		{
			InitializeComponent();

			ConnectionOptions options = ReviewAssistantOptions.Instance.ConnectionOptions;
			ServerUrlTextBox.Text = options.ServerUrl;
			UserNameTextBox.Text = options.UserName;
			PasswordBox.Password = options.Password;
			FilterOptions filterOptions = ReviewAssistantOptions.Instance.FilterOptions;
			ProjectNameTextBox.Text = filterOptions.ProjectName ?? string.Empty;

			ConfigureAuthModeBox(AuthModeComboBox);
			AuthModeComboBox.IsChecked = options.UseWindowsAuthentication;
			// Credentials are hidden while Windows authentication is chosen. The same rule is
			// applied once below for the initial state.
			AuthModeComboBox.SelectionChanged += (sender, args) => CredentialsPanel.Visibility =
				AuthModeComboBox.IsChecked ? Visibility.Collapsed : Visibility.Visible;
			CredentialsPanel.Visibility = options.UseWindowsAuthentication ? Visibility.Collapsed : Visibility.Visible;

			newOptions = (ConnectionOptions)ReviewAssistantOptions.Instance.ConnectionOptions.Clone();
		}

		public static void ConfigureAuthModeBox(ToggleComboBox comboBox)
		{
			comboBox.FalseText = StringResolver.GetString(1489266038);
			comboBox.TrueText = StringResolver.GetString(1489265800);
			comboBox.TrueFirst = true;
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.Key == Key.Escape)
			{
				e.Handled = true;
				Close();
				return;
			}
			if (e.Key == Key.Return)
			{
				e.Handled = true;
				Connect();
			}
		}

		private void Connect()
		{
			// The trimmed URL is written back to the box, so the stored value and the shown value
			// match.
			ServerUrlTextBox.Text = ServerUrlTextBox.Text.Trim();
			ConnectionOptions options = ReviewAssistantOptions.Instance.ConnectionOptions;
			// The assignments are grouped between BeginUpdate and EndUpdate. EndUpdate sits in
			// finally, so the update bracket is closed even if a setter or Update throws.
			options.BeginUpdate();
			try
			{
				options.ServerUrl = ServerUrlTextBox.Text;
				options.UseWindowsAuthentication = AuthModeComboBox.IsChecked;
				options.UserName = UserNameTextBox.Text;
				options.Password = PasswordBox.Password;
				options.Update();
			}
			finally
			{
				options.EndUpdate();
			}
			// Registered before GetData so that an Updated event raised during the call still
			// reaches it. The handler removes itself, so each Connect gets one response.
			Storage.Instance.Updated.AddHandler<ConnectionSettingsWindow>(this, OnStorageUpdated);
			Storage.Instance.GetData(true);
			// The window stays disabled until OnStorageUpdated runs; Window_Closing refuses to
			// close meanwhile.
			IsEnabled = false;
		}

		private void OnStorageUpdated(object sender, StorageChangeEventArgs args)
		{
			Storage.Instance.Updated.RemoveHandler<ConnectionSettingsWindow>(this, OnStorageUpdated);
			IsEnabled = true;
			if (args.IsCategoryChanged(Storage.CommonCategory))
			{
				foreach (Project project in Storage.Instance.Projects.Items)
				{
					// Takes the first project whose name matches, ignoring case under the current
					// culture. If none matches, the filter is left as it was, but the window still
					// closes.
					if (string.Equals(project.Name, ProjectNameTextBox.Text, StringComparison.CurrentCultureIgnoreCase))
					{
						ReviewAssistantOptions.Instance.FilterOptions.ProjectFilter = new ProjectFilter(project.Id);
						break;
					}
				}
				Close();
				return;
			}
			// Common data did not change, so the options are reset to the snapshot and the window
			// stays open and enabled for another try.
			ReviewAssistantOptions.Instance.ConnectionOptions.Assign(newOptions);
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			e.Cancel = !IsEnabled;
		}
	}
}
