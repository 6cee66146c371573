/*
 * Edits the server connection settings held in ReviewAssistantOptions, and connects the shared
 * Storage to the server or disconnects it. Server URL, timeout and credentials change only on the
 * Editable copy. They reach the live options when ApplyEntity copies them over, which also loads
 * data. Auto-update settings are written to both copies at once. Connecting is allowed only while
 * Storage is empty and not updating, and disconnecting only while it holds data. After a Storage
 * update, the stored user name and password are cleared if Windows authentication is on.
 */
using System;
using System.Windows.Input;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant
{
    public class ConnectionViewModel : StorageEntityViewModelBase<ConnectionOptions>
    {
        private readonly OptionsViewModel optionsViewModel;
        private ICommand disconnectCommand;

        public ConnectionViewModel(OptionsViewModel optionsViewModel)
            : base(ReviewAssistantOptions.Instance.ConnectionOptions)
        {
            this.optionsViewModel = optionsViewModel;
            // Registers OnStorageUpdated with the shared Storage, so credential clearing follows
            // storage updates, including the one triggered by ApplyEntity.
            Storage.Instance.Updated.AddHandler<ConnectionViewModel>(this, OnStorageUpdated);
        }

        public OptionsViewModel Options
        {
            get { return optionsViewModel; }
        }

        #region Disconnect

        public ICommand DisconnectCommand
        {
            get
            {
                // Created lazily once; the same DelegateCommand is returned on every later read,
                // and its enabled state follows CanDisconnect.
                if (disconnectCommand == null)
                {
                    disconnectCommand = new DelegateCommand(
                        p => CanDisconnect,
                        p =>
                        {
                            // Data is cleared only when CheckAndResolveChanges(false) returns
                            // true; otherwise the disconnect is abandoned and Storage keeps its
                            // data.
                            if (Storage.Instance.CheckAndResolveChanges(false))
                            {
                                Storage.Instance.ClearData();

                                // Forces a full collection and blocks until pending finalizers
                                // run, so objects released by ClearData are reclaimed before the
                                // command finishes.
                                GC.Collect();
                                GC.WaitForPendingFinalizers();
                            }
                        });
                }

                return disconnectCommand;
            }
        }

        #endregion

        #region ConnectionOptions properties

        public string Url
        {
            get { return Editable.ServerUrl; }
            set { Editable.ServerUrl = value; }
        }

        public int Timeout
        {
            get { return Editable.Timeout; }
            set { Editable.Timeout = value; }
        }

        public string UserName
        {
            get { return Editable.UserName; }
            set { Editable.UserName = value; }
        }

        public string Password
        {
            get { return Editable.Password; }
            set { Editable.Password = value; }
        }

        public bool UseWindowsAuthentication
        {
            get { return Editable.UseWindowsAuthentication; }
            set { Editable.UseWindowsAuthentication = value; }
        }

        public bool IsAutoUpdate
        {
            get { return Editable.IsAutoUpdate; }
            set
            {
                // Unlike the connection fields above, auto-update settings take effect without
                // Apply. Editable and Entity are set together inside one
                // BeginEntityUpdate/EndEntityUpdate pair, and the finally block closes the pair
                // even if a setter throws.
                BeginEntityUpdate();
                try
                {
                    Editable.IsAutoUpdate = value;
                    Entity.IsAutoUpdate = value;
                }
                finally
                {
                    EndEntityUpdate();
                }
            }
        }

        public bool IsAutoUpdateOnlyOnStartup
        {
            get { return Editable.IsAutoUpdateOnlyOnStartup; }
            set
            {
                BeginEntityUpdate();
                try
                {
                    Editable.IsAutoUpdateOnlyOnStartup = value;
                    Entity.IsAutoUpdateOnlyOnStartup = value;
                }
                finally
                {
                    EndEntityUpdate();
                }
            }
        }

        public int AutoUpdateMinutes
        {
            get { return Editable.AutoUpdateMinutes; }
            set
            {
                BeginEntityUpdate();
                try
                {
                    Editable.AutoUpdateMinutes = value;
                    Entity.AutoUpdateMinutes = value;
                }
                finally
                {
                    EndEntityUpdate();
                }
            }
        }

        #endregion

        public override bool CanApplyEntity
        {
            // Applying these options means connecting, so Apply is offered under the same
            // condition as CanConnect.
            get { return CanConnect; }
        }

        public bool CanConnect
        {
            get { return !Storage.Instance.IsInUpdate && Storage.Instance.IsEmpty; }
        }

        public bool CanDisconnect
        {
            get { return !Storage.Instance.IsInUpdate && !Storage.Instance.IsEmpty; }
        }

        public override bool Validate()
        {
            // Short-circuits: CheckAndResolveChanges(true) is consulted only after base validation
            // passes.
            return base.Validate() && Storage.Instance.CheckAndResolveChanges(true);
        }

        public override bool ContainEntity(ConnectionOptions entity)
        {
            throw new NotImplementedException();
        }

        protected override Contracts.OperationResult ApplyEntity()
        {
            // Writes back through the Url property, so Editable.ServerUrl is trimmed before being
            // copied; e.g. "  srv  " becomes "srv".
            Url = Url.Trim();
            Entity.Assign(Editable);

            // Entity is the instance held by ReviewAssistantOptions, so the copied settings are in
            // place before GetData(true) runs. UpdateAllProperties afterwards refreshes bindings,
            // including CanConnect and CanDisconnect.
            Storage.Instance.GetData(true);

            UpdateAllProperties();

            return Contracts.OperationResult.Ok;
        }

        private void OnStorageUpdated(object sender, StorageChangeEventArgs e)
        {
            var options = ReviewAssistantOptions.Instance.ConnectionOptions;
            // Nothing to do unless Windows authentication is selected and Storage actually holds
            // data.
            if (!options.UseWindowsAuthentication || Storage.Instance.IsEmpty)
                return;

            // Credentials are cleared only if at least one is non-empty, and both are cleared in a
            // single BeginUpdate/EndUpdate batch, so options that are already clear are left
            // untouched.
            if (!string.IsNullOrEmpty(options.UserName) || !string.IsNullOrEmpty(options.Password))
            {
                options.BeginUpdate();
                try
                {
                    options.UserName = string.Empty;
                    options.Password = string.Empty;
                }
                finally
                {
                    options.EndUpdate();
                }
            }
        }
    }
}
