using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Markup;

namespace Devart.ReviewAssistant.View
{
    using Devart.Common;
    using Devart.ReviewAssistant.Models;
    using Devart.ReviewAssistant.Store;
    using System;
    using System.Windows;

    public partial class UsersControl : DisposableControl, IComponentConnector
    {
        private GuidSelectableItemIdentifier _userToSelectId = null;
        private ParamEventHandler<User> _userRemovedHandler;
#if PASTED_GENERATED_LOADER // the XAML compiler generates these from UsersControl.xaml; this pasted copy loads by a hidden-string URI
        private bool _contentLoaded;
        internal BehaviorHelpers.ColorButton UserListHost;
        internal CustomListBox UserListBox;
#endif

        public UsersControl()
        {
            this.InitializeComponent();
            ChangeContexts.Users.ItemAdding += new ParamEventHandler<User>(this.Users_ItemAdding);
            this._userRemovedHandler = delegate (object removedSender, ParamEventArgs<User> removedArgs) {
                if (this._userToSelectId != null)
                {
                    this.UserListBox.SelectById(this._userToSelectId);
                    this.UserListBox.ScrollIntoView(this.UserListBox.SelectedItem);
                }
            };
            this.DataContextChanged += delegate (object sender, DependencyPropertyChangedEventArgs e) {
                UsersViewModel oldViewModel = e.OldValue as UsersViewModel;
                if (oldViewModel != null)
                {
                    oldViewModel.UserRemoving -= new ParamEventHandler<User>(this.userSearchControl_UserRemoving);
                    oldViewModel.UserRemoved -= this._userRemovedHandler;
                }
                UsersViewModel viewModel = this.DataContext as UsersViewModel;
                if (viewModel != null)
                {
                    viewModel.UserRemoving += new ParamEventHandler<User>(this.userSearchControl_UserRemoving);
                    viewModel.UserRemoved += this._userRemovedHandler;
                }
            };
        }

        private void Users_ItemAdding(object sender, ParamEventArgs<User> e)
        {
            if (e.Param != null)
            {
                this.UserListBox.SetPendingSelectionId(new GuidSelectableItemIdentifier(e.Param.Id));
            }
        }

        private void userSearchControl_UserRemoving(object sender, ParamEventArgs<User> e)
        {
            UsersViewModel dataContext = this.DataContext as UsersViewModel;
            if (dataContext != null && e.Param != null)
            {
                int num = dataContext.IndexOf(e.Param);
                if (num < (dataContext.Entities.Count - 1))
                {
                    this._userToSelectId = new GuidSelectableItemIdentifier(dataContext.Entities[num + 1].Editable.Id);
                }
                else if (num > 0)
                {
                    this._userToSelectId = new GuidSelectableItemIdentifier(dataContext.Entities[num - 1].Editable.Id);
                }
            }
        }

#if PASTED_GENERATED_LOADER // the XAML compiler generates these from UsersControl.xaml; this pasted copy loads by a hidden-string URI
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (this._contentLoaded)
            {
                return;
            }
            this._contentLoaded = true;
            Uri resourceLocator = new Uri(StringResolver.GetString(1489271463), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
        internal Delegate CreateHandlerDelegate(Type delegateType, string handler)
        {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0"), EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.UserListHost = (BehaviorHelpers.ColorButton) target;
                    return;

                case 2:
                    this.UserListBox = (CustomListBox) target;
                    return;
            }
            this._contentLoaded = true;
        }
#endif
    }
}
