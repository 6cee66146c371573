/*
 * Lets the user search an integration's users within a chosen location and import the selected
 * ones into Storage as Users. The constructor seeds the location combo with at most the default
 * location, and the full flattened location tree is fetched on the first drop-down opening.
 * FindUsers fills the grid from the selected location and the search text, and each selection
 * change refreshes a license-based summary. AddUser creates and commits Users, and exposes the
 * User-to-IntegrationUser map through ImportedUserToIntegrationUser only after a successful
 * commit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.DirectoryServices.Protocols;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;
namespace Devart.ReviewAssistant.View
{
    public partial class ImportUsersDialog
    {
        /// <summary>
        /// May be null; it is used to preselect a combo entry both at construction and after the
        /// full list loads.
        /// </summary>
        private readonly IntegrationLocation _defaultLocation;
        private readonly Integration _integration;
        /// <summary>
        /// Stays null unless AddUser commits at least one user, so callers should read it only when
        /// the dialog returns with DialogResult true.
        /// </summary>
        private Dictionary<User, IntegrationUser> importedUserToIntegrationUser;
        public ImportUsersDialog(Integration integration, bool fillUsersAndSelect)
        {
            InitializeComponent();
            _integration = integration;
            // Active Directory and other integrations differ here only in captions and column
            // layout; the other branch relabels the details column and copies its width to the
            // email column.
            if (integration is ActiveDirectoryIntegration)
            {
                Title = "Import Users From Active Directory";
                locationLabel.Content = "Entry:";
            }
            else
            {
                Title = "Import Engineering System users";
                locationLabel.Content = "Project:";
                DetailsColumn.Header = "Login";
                NameColumn.Width = new DataGridLength(320);
                EmailColumn.Width = DetailsColumn.Width;
            }
            // The full location list is loaded on the first drop-down, and until then the combo
            // holds only the default location, if any.
            locationComboBox.DropDownOpened += CbLocation_DropDownOpened;
            _defaultLocation = _integration.GetDefaultLocation();
            if (_defaultLocation != null)
            {
                // The default location is added as the initial selection only when some location
                // tree holds a node with its name, compared case-insensitively.
                foreach (IntegrationLocation location in integration.GetLocations())
                {
                    if (ContainsInTreeWithName(location, _defaultLocation.Name))
                    {
                        locationComboBox.Items.Add(_defaultLocation);
                        locationComboBox.SelectedIndex = 0;
                    }
                }
            }
            // The search box gets focus only when no automatic search is requested; with
            // fillUsersAndSelect, FindUsers runs on Loaded instead.
            if (!fillUsersAndSelect)
                searchTextBox.Focus();
            GotFocus += ImportUsersDialog_GotFocus;
            usersDataGrid.SelectionChanged += DgUsers_SelectionChanged;
            if (fillUsersAndSelect)
                Loaded += delegate
                          {
                              // DirectoryException, from System.DirectoryServices.Protocols, is
                              // shown as a plain message, and any other exception goes to the
                              // registered IOperationFailedProvider.
                              try
                              {
                                  FindUsers();
                              }
                              catch (Exception ex)
                              {
                                  if (ex is DirectoryException)
                                  {
                                      ErrorHelper.ShowError(ex.Message);
                                  }
                                  else
                                  {
                                      GlobalServiceProvider.GetService<IOperationFailedProvider>().HandleException(ex);
                                  }
                              }
                          };
        }
        public Dictionary<User, IntegrationUser> ImportedUserToIntegrationUser
        {
            get { return importedUserToIntegrationUser; }
        }
        ///returns true if there are location with name 'string locationName'
        private bool ContainsInTreeWithName(IntegrationLocation root, string locationName)
        {
            // Searches depth-first: the root first, then each subtree, stopping at the first
            // match. Names are compared ignoring case under the invariant culture.
            if (string.Equals(root.Name, locationName, StringComparison.InvariantCultureIgnoreCase))
                return true;
            foreach (IntegrationLocation child in root.Children)
                if (ContainsInTreeWithName(child, locationName))
                    return true;
            return false;
        }
        private void CbLocation_DropDownOpened(object sender, EventArgs e)
        {
            // Unsubscribing first means GetLocations runs only on the first opening, and later
            // openings reuse the filled list.
            locationComboBox.DropDownOpened -= CbLocation_DropDownOpened;
            IntegrationLocation item = null;
            IntegrationLocation[] locations = null;
            // The dialog is disabled while the combo is cleared and refilled, and the finally
            // block ends the init and re-enables the dialog even if GetLocations throws.
            locationComboBox.BeginInit();
            try
            {
                locationComboBox.Items.Clear();
                IsEnabled = false;
                DialogHelper.PerformWithWaitCursor(
                                          () =>
                                          {
                                              locations = _integration.GetLocations();
                                          }
                );
                if (locations != null)
                {
                    // Flattens each tree in pre-order, so root A with children B and C yields A,
                    // B, C in the combo.
                    foreach (IntegrationLocation location in locations)
                        FillLocationsRecursively(location);
                }
                if (locationComboBox.Items.Count > 0)
                {
                    item = (IntegrationLocation)locationComboBox.Items[0];
                    // The first entry is the fallback; otherwise the first entry whose Name equals
                    // the default location's name is chosen, using ==, an ordinal case-sensitive
                    // match.
                    if (_defaultLocation != null)
                    {
                        foreach (IntegrationLocation location in locationComboBox.Items)
                        {
                            if (location.Name == _defaultLocation.Name)
                            {
                                item = location;
                                break;
                            }
                        }
                    }
                }
            }
            finally
            {
                locationComboBox.EndInit();
                IsEnabled = true;
            }
            // Set after EndInit so that it applies to the rebuilt items; it is null when no
            // locations came back.
            locationComboBox.SelectedItem = item;
        }
        private void FillLocationsRecursively(IntegrationLocation location)
        {
            locationComboBox.Items.Add(location);
            foreach (IntegrationLocation child in location.Children)
                FillLocationsRecursively(child);
        }
        private void AddUser(object sender, RoutedEventArgs e)
        {
            var users = new Dictionary<User, IntegrationUser>();
            // map is applied to each selected IntegrationUser, and its result is passed to
            // CreateUser as the existing user.
            var map = Integration.GetUserMap(Storage.Instance.Users.Items.ToArray());
            foreach (IntegrationUser integrationUser in usersDataGrid.SelectedItems)
            {
                var existingUser = map(integrationUser);
                var user = _integration.CreateUser(integrationUser, existingUser);
                // A null from CreateUser skips that row; if two rows yield the same User, the
                // later row's IntegrationUser replaces the earlier one.
                if (user != null)
                {
                    users[user] = integrationUser;
                }
            }
            // With nothing to import, the dialog closes without setting DialogResult, so
            // ImportedUserToIntegrationUser stays null.
            if (users.Count == 0)
            {
                Close();
                return;
            }
            var result = Storage.Instance.Users.CommitNewItems(users.Keys.ToArray());
            // On a failed commit the dialog stays open with the selection intact, so the user can
            // retry.
            if (result.IsError)
            {
                ErrorHelper.ShowConnectionError(result);
                return;
            }
            importedUserToIntegrationUser = users;
            DialogResult = true;
            Close();
        }
        private void FindUsers()
        {
            var location = locationComboBox.SelectedItem as IntegrationLocation;
            // Starts empty, so the grid is cleared when no location is selected; in that case
            // noUsersMessage keeps its previous state.
            IntegrationUser[] users = new IntegrationUser[0];
            if (location != null)
            {
                users = _integration.GetUsers(location, searchTextBox.Text, Storage.Instance.Users.Items.ToArray());
                if (users == null || users.Length == 0)
                {
                    noUsersMessage.Visibility = Visibility.Visible;
                    noUsersMessage.Text = "Use other search criteria";
                }
                else
                {
                    // Sorts by DisplayName with string.CompareTo, which is culture-sensitive.
                    Array.Sort(users, (a, b) => a.DisplayName.CompareTo(b.DisplayName));
                    noUsersMessage.Visibility = Visibility.Hidden;
                }
            }
            var dataView = CollectionViewSource.GetDefaultView(users);
            usersDataGrid.ItemsSource = dataView;
            UpdateSelectedUsers();
        }
        private void Find_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Exceptions that propagate out of the wait-cursor call are split as in the Loaded
                // handler: DirectoryException as a message, others to IOperationFailedProvider.
                DialogHelper.PerformWithWaitCursor(
                                          () =>
                                              {
                                                  FindUsers();
                                                  FocusHelper.Focus(usersDataGrid, true);
                                              }
                );
            }
            catch (Exception ex)
            {
                if (ex is DirectoryException)
                {
                    ErrorHelper.ShowError(ex.Message);
                }
                else
                {
                    GlobalServiceProvider.GetService<IOperationFailedProvider>().HandleException(ex);
                }
            }
        }
        private void ImportUsersDialog_GotFocus(object sender, RoutedEventArgs e)
        {
            // GotFocus is a routed event, so this runs whenever any child gains focus. Enter then
            // triggers Add while the grid holds keyboard focus, and Find anywhere else.
            if (usersDataGrid.IsKeyboardFocusWithin)
            {
                addUserButton.IsDefault = true;
                findButton.IsDefault = false;
            }
            else
            {
                addUserButton.IsDefault = false;
                findButton.IsDefault = true;
            }
        }
        private void DgUsers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            addUserButton.IsEnabled = usersDataGrid.SelectedItems.Count > 0;
            UpdateSelectedUsers();
        }
        private void UpdateSelectedUsers()
        {
            // int.MaxValue from the license helper means no limit, so the availability part is
            // left out.
            var maxUsers = UserHelper.GetMaxUsersByLicense();
            var text = new StringBuilder(string.Format(CultureInfo.InvariantCulture, "Selected users count: {0}", usersDataGrid.SelectedItems.Count));
            if (maxUsers != int.MaxValue)
            {
                // Free slots are the limit minus the non-deleted stored users minus the current
                // selection, clamped at zero: a limit of 10 with 7 active users and 2 selected
                // gives 1, and with 5 selected gives 0.
                int freeUsers = Math.Max(maxUsers - Storage.Instance.Users.Items.Where(a => !a.IsDeleted).Count() - usersDataGrid.SelectedItems.Count, 0);
                text.Append(string.Format(CultureInfo.InvariantCulture, ", (users available: {0})", freeUsers));
            }
            selectionSummaryText.Text = text.ToString();
        }
    }
}
