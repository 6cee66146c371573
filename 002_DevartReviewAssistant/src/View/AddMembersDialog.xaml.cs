/*
 * Dialog for choosing users from a list shown in a grid through a collection view. Typing in the
 * search box filters rows by full name or login. The add button is enabled only while rows are
 * selected. Confirming by button or double-click fills SelectedUsers and closes with DialogResult
 * true, while the admin link opens the users options page and closes with DialogResult null. An
 * empty list shows one of two hints, chosen by whether the current user is an admin.
 */
using System;
using Devart.ReviewAssistant.Resources;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using Devart.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant.View
{
	/// <summary>
	/// Interaction logic for AddMembersDialog.xaml
	/// </summary>
	public partial class AddMembersDialog
	{
		#region Classes

		/// <summary>
		/// Row wrapper that exposes the user's full name and login as bindable columns.
		/// </summary>
		public class UserInfo
		{
			#region fields

			private User user;

			#endregion

			#region ctor

			public UserInfo(User user)
			{
				User = user;
			}

			#endregion
			
			#region props
			
			public User User
			{
				get
				{
					return this.user;
				}
				private set
				{
					this.user = value;
				}
			}

			public string Name
			{
				get
				{
					return this.User.FullName;
				}
			}

			public string Login
			{
				get
				{
					return this.User.Name;
				}
			}
			
			#endregion
		}

		#endregion

		private List<User> selectedUsers;
		private ICollectionView itemsSource;

		public AddMembersDialog(List<User> users)
		{
			InitializeComponent();

			UpdateItemsSource(users);

			FocusHelper.Focus(this.usersGrid, true);

			this.searchTextBox.TextChanged += (s, e) =>
			{
				string filter = this.searchTextBox.Text;

				// An empty search clears the filter; otherwise the lowercased text is captured
				// once, so typing "sm" matches a full name "John Smith" regardless of case.
				if (string.IsNullOrEmpty(filter))
				{
					this.ItemsSource.Filter = null;
				}
				else
				{
					filter = filter.ToLowerInvariant();

					this.ItemsSource.Filter = delegate(object o)
					{
						UserInfo user = o as UserInfo;

						return user != null
							&& (
								user.Name.ToLowerInvariant().Contains(filter)
								|| user.Login.ToLowerInvariant().Contains(filter)
							);
					};
				}
			};

			this.usersGrid.SelectionChanged += delegate
			{
				this.addButton.IsEnabled = this.usersGrid.SelectedItems.Count != 0;
			};

		}

		/// <summary>
		/// Stays null until the user confirms a selection.
		/// </summary>
		public List<User> SelectedUsers
		{
			get
			{
				return this.selectedUsers;
			}
		}

		private ICollectionView ItemsSource
		{
			get
			{
				return this.itemsSource;
			}
		}

		/// <summary>
		/// Each call builds a new default view, so a filter set on the previous view does not carry
		/// over.
		/// </summary>
		public void UpdateItemsSource(List<User> users)
		{
			this.itemsSource = CollectionViewSource.GetDefaultView(users.ConvertAll<UserInfo>(delegate(User from)
																								{
																									return new UserInfo(from);
																								}));

			// When the list is empty and no current user is known, neither hint's visibility is
			// changed.
			if (users.Count == 0)
			{
				User user = Storage.Instance.CurrentUser;
				if (user != null)
				{
					if (user.IsAdmin)
					{
						this.adminHint.Visibility = Visibility.Visible;
						this.emptyUsersHint.Visibility = Visibility.Collapsed;
					}
					else
					{
						this.emptyUsersHint.Visibility = Visibility.Visible;
						this.adminHint.Visibility = Visibility.Collapsed;
					}
				}
			}
			else
			{
				this.adminHint.Visibility = Visibility.Collapsed;
				this.emptyUsersHint.Visibility = Visibility.Collapsed;
			}

			this.usersGrid.ItemsSource = this.ItemsSource;
		}

		private void searchTextBox_KeyDown(object sender, KeyEventArgs e)
		{
			// Enter moves focus to the grid only when it has rows, and is always marked handled.
			if (e.Key == Key.Return)
			{
				if (this.usersGrid.Items.Count != 0)
				{
					FocusHelper.Focus(this.usersGrid, true);
				}
				e.Handled = true;
			}
		}

		private void bSelect_Click(object sender, RoutedEventArgs e)
		{
			this.selectedUsers = new List<User>();

			foreach (UserInfo userInfo in this.usersGrid.SelectedItems)
			{
				this.SelectedUsers.Add(userInfo.User);
			}

			this.DialogResult = true;
			this.Close();
		}

		private void tbAdminSuggestion_Click(object sender, RoutedEventArgs e)
		{
			ActionsManager.Get<ShowOptionsAction>().Execute(new object[] {typeof(UsersControl)});
			this.DialogResult = null;
			this.Close();
		}

		private void CustomDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// A double-click with no selected row does nothing and leaves the dialog open.
			if (this.usersGrid.SelectedItem != null)
			{
				this.selectedUsers = new List<User>();

				this.SelectedUsers.Add(((UserInfo)this.usersGrid.SelectedItem).User);

				this.DialogResult = true;
				this.Close();
			}
		}
	}
}
