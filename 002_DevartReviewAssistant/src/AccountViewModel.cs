/*
 * Wraps the storage's current user in a UserViewModel for the account view and passes change
 * notifications on to its bindings. After each storage update it rebuilds that wrapper and raises
 * changes for User, IsEnabled and IsDataLoaded. While an update is in progress it raises only
 * IsDataLoaded. IsDirty comes from the wrapper. IsDirtyChanged fires when the wrapper reports a
 * change, or when replacing the wrapper flips the dirty value.
 */
using System;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant
{
    public class AccountViewModel : ViewModelBase
    {
        private readonly OptionsViewModel optionsViewModel;
        private WeakEvent isDirtyChanged;
        private UserViewModel userViewModel;

        public AccountViewModel(OptionsViewModel optionsViewModel)
        {
            this.optionsViewModel = optionsViewModel;

            Storage.Instance.Updated.AddHandler<AccountViewModel>(this, delegate
            {
                OnCurrentUserChanged();
                this.OnPropertyChanged("User");
                this.OnPropertyChanged("IsEnabled");
                OnPropertyChangedIsDataLoaded();
            });

            Storage.Instance.Updating.AddHandler<AccountViewModel>(this, UpdateEventHandler);
        }

        public WeakEvent IsDirtyChanged
        {
            // Created on first access. OnIsDirtyChanged skips raising while it is still null, so
            // nothing fires until someone has read this property.
            get { return isDirtyChanged ?? (isDirtyChanged = new WeakEvent(this)); }
        }

        public OptionsViewModel Options
        {
            get { return optionsViewModel; }
        }

        public UserViewModel User
        {
            get
            {
                // Builds the wrapper on first read. If storage has no current user, it stays null
                // and the rebuild is tried again on every read.
                if (userViewModel == null)
                {
                    OnCurrentUserChanged();
                }
                return userViewModel;
            }
        }

        public bool IsEnabled
        {
            get { return !Storage.Instance.IsInUpdate; }
        }

        public bool IsDirty
        {
            get { return userViewModel != null && userViewModel.IsDirty; }
        }

        private void OnCurrentUserChanged()
        {
            // Dirty state is captured before the wrapper is replaced, so a swap alone still raises
            // the event. For example, a dirty old wrapper replaced by a clean new one goes from
            // true to false.
            bool isDirty = IsDirty;
            if (Storage.Instance.CurrentUser != null)
            {
                userViewModel = new UserViewModel(Storage.Instance.CurrentUser);
                userViewModel.IsDirtyChanged.AddHandler<AccountViewModel>(this, UserViewModelOnIsDirtyChanged);
            }
            else
            {
                userViewModel = null;
            }
            if (IsDirty != isDirty)
            {
                OnIsDirtyChanged();
            }
        }

        private void UserViewModelOnIsDirtyChanged(object sender, EventArgs args)
        {
            OnIsDirtyChanged();
        }

        private void UpdateEventHandler(object sender, EventArgs args)
        {
            OnPropertyChangedIsDataLoaded();
        }

        private void OnPropertyChangedIsDataLoaded()
        {
            OnPropertyChanged("IsDataLoaded");
        }

        private void OnIsDirtyChanged()
        {
            // Raised with a null argument; subscribers get no detail about which way the state
            // changed.
            if (isDirtyChanged != null) isDirtyChanged.Invoke(null);
        }
    }
}
