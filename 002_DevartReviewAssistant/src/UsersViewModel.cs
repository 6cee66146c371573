/*
 * UsersViewModel keeps the list of stored users. It creates new User entities, wraps each one in a
 * UserViewModel and sorts the list. It also offers commands that import users from Active
 * Directory or TFS through a dialog, and it re-raises each item's Removing and Removed events as
 * its own UserRemoving and UserRemoved. UserViewModel edits one user: plain properties write
 * straight into Editable, while the three password fields live in the view model. Those fields are
 * checked in Validate and copied into Editable in ApplyEntity. They are reset to the encoded empty
 * password after a successful commit or a cancel.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;
using Devart.ReviewAssistant.VersionControl;
using Devart.ReviewAssistant.View;
using Devart.ReviewAssistant.Utils;

namespace Devart.ReviewAssistant
{
	public class UsersViewModel : StorageEntityListViewModel<global::Devart.ReviewAssistant.Models.User>
	{
		/// <summary>
		/// Held only so it can be exposed through Options; the constructor does nothing else with
		/// it.
		/// </summary>
		private readonly OptionsViewModel _options;
		private ICommand _addDomainUsersCommand;
		/// <summary>
		/// Cached result of the TFS client probe. It is null until IsTfsClientExist is first read
		/// and then stays fixed for this view model's lifetime.
		/// </summary>
		private Nullable<bool> _isTfsClientExist;
		private ICommand _importTfsUsersCommand;

		public UsersViewModel(OptionsViewModel optionsViewModel)
		{
			_options = optionsViewModel;
			Update();
		}

		public event ParamEventHandler<global::Devart.ReviewAssistant.Models.User> UserRemoving;
		public event ParamEventHandler<global::Devart.ReviewAssistant.Models.User> UserRemoved;

		public OptionsViewModel Options
		{
			get
			{
				return _options;
			}
		}

public override bool NewEntityAllowed
		{
			get
			{
				// Both the base rule and the current user's right to add users must hold.
				return base.NewEntityAllowed && global::Devart.ReviewAssistant.Store.AccessHelper.CanAddUser();
			}
		}

		public ICommand AddDomainUsersCommand
		{
			get
			{
				if ((this._addDomainUsersCommand == null))
				{
					// Built once on first read; it can run only when a new entity may be added and
					// the computer belongs to a domain.
					this._addDomainUsersCommand = new DelegateCommand(() => CanAddNewEntity && DomainUtils.HasComputerDomain, () => ImportUsers(IntegrationSystem.ActiveDirectory));
				}
				return this._addDomainUsersCommand;
			}
		}

		public ICommand ImportTfsUsersCommand
		{
			get
			{
				if ((this._importTfsUsersCommand == null))
				{
					// Uses the cached IsTfsClientExist, so repeated CanExecute queries don't
					// repeat the client probe.
					this._importTfsUsersCommand = new DelegateCommand(() => CanAddNewEntity && IsTfsClientExist, () => ImportUsers(IntegrationSystem.TeamFoundationServer));
				}
				return this._importTfsUsersCommand;
			}
		}

		private void ImportUsers(IntegrationSystem integrationSystem)
		{
			// The integration is created and its connection checked under the wait cursor. When no
			// integration is returned or the check fails, the lambda yields null and no dialog is
			// shown.
			ImportUsersDialog dialog = DialogHelper.PerformWithWaitCursor(() =>
				{
					var integration = IntegrationFactory.CreateIntegration(integrationSystem);
					if ((integration != null) && integration.CheckConnection())
					{
						return new ImportUsersDialog(integration, false);
					}
					return null;
				});

			if (dialog == null)
			{
				return;
			}

			DialogHelper.ShowDialog(dialog, false);
		}

		public bool IsTfsClientExist
		{
			get
			{
				if ((this._isTfsClientExist == null))
				{
					this._isTfsClientExist = new Nullable<bool>(VCConnectionHelper.CheckTfsClientExisting());
				}
				return this._isTfsClientExist.Value;
			}
		}

		protected override ItemsChangeContext<global::Devart.ReviewAssistant.Models.User> ChangeContext
		{
			get
			{
				return ChangeContexts.Users;
			}
		}

		/// <summary>
		/// Orders users by the base comparer first and breaks ties by FullName, with null treated
		/// as empty. For example, with a base tie between "Bob" and null, "Bob" is compared with
		/// "", which is positive, so the null-named user sorts first.
		/// </summary>
		private sealed class UserComparer : ItemsComparer<global::Devart.ReviewAssistant.Models.User>
		{
			protected override ItemsChangeContext<global::Devart.ReviewAssistant.Models.User> ChangeContext
			{
				get
				{
					return ChangeContexts.Users;
				}
			}

			public override int Compare(global::Devart.ReviewAssistant.Models.User a, global::Devart.ReviewAssistant.Models.User b)
			{
				var result = base.Compare(a, b);
				if (result != 0)
				{
					return result;
				}
				return (a.FullName ?? string.Empty).CompareTo(b.FullName ?? string.Empty);
			}
		}

		protected override IComparer<global::Devart.ReviewAssistant.Models.User> Comparer
		{
			get
			{
				// Returns a new comparer on each read; the comparer keeps no state.
				return new UserComparer();
			}
		}

		/// <summary>
		/// Each item's removal events are re-raised with this list as sender and the same user as
		/// parameter, so subscribers can listen on the list alone.
		/// </summary>
		protected override StorageEntityViewModel<global::Devart.ReviewAssistant.Models.User> CreateViewModel(global::Devart.ReviewAssistant.Models.User user)
		{
			var userViewModel = new UserViewModel(user);

userViewModel.Removing.AddHandler(this, (s, e) =>
				{
					if ((this.UserRemoving != null))
					{
						this.UserRemoving(this, ParamEventArgs.From(e.Param));
					}
				});
			userViewModel.Removed.AddHandler(this, (s, e) =>
				{
					if ((this.UserRemoved != null))
					{
						this.UserRemoved(this, ParamEventArgs.From(e.Param));
					}
				});
			return userViewModel;
		}

		/// <summary>
		/// A new user gets a fresh Guid, no admin rights and the same encoding of an empty string
		/// that UserViewModel uses as EmptyPassword.
		/// </summary>
		protected override global::Devart.ReviewAssistant.Models.User CreateEntity()
		{
			return new global::Devart.ReviewAssistant.Models.User
				{
					Id = GuidHelper.NewGuid(),
					IsAdmin = false,
					Password = PasswordEncodeHelper.EncodePassword(string.Empty)
				};
		}

		/// <summary>
		/// The license limit is checked only when the base check passed. With a limit of 10 and 10
		/// entities, 10 &lt;= 10 holds, so the message is shown and false is returned.
		/// </summary>
		protected override bool CheckAvaliableToAddNewEntity()
		{
			var result = base.CheckAvaliableToAddNewEntity();
			if (result && (UserHelper.GetMaxUsersByLicense() <= Entities.Count))
			{
				MessageWindow.Show(SR.MaxUsersCapturedMessage);
				return false;
			}
			return result;
		}
	}

	public class UserViewModel : StorageEntityViewModel<global::Devart.ReviewAssistant.Models.User>, ISelectableItem
	{
		/// <summary>
		/// Marker for a password field left untouched; each comparison against it decides whether
		/// the user typed anything.
		/// </summary>
		static string EmptyPassword = PasswordEncodeHelper.EncodePassword(string.Empty);

		string _newPassword = EmptyPassword;
		string _confirmedNewPassword = EmptyPassword;
		string _oldPassword = EmptyPassword;
		/// <summary>
		/// When set, an admin may store a new password without supplying the old one (see
		/// ApplyEntity).
		/// </summary>
		bool _isResetPassword;

		public UserViewModel(global::Devart.ReviewAssistant.Models.User user)
			: base(user)
		{
			this.Removing.AddHandler(this, OnRemoving);
		}

public override bool CanModifyEntity
		{
			get
			{
				return base.CanModifyEntity && global::Devart.ReviewAssistant.Store.AccessHelper.CanModifyUser(this.Editable);
			}
		}

public override bool CanRemoveEntity
		{
			get
			{
				// A user can never remove their own account.
				return base.CanRemoveEntity && global::Devart.ReviewAssistant.Store.AccessHelper.CanRemoveUser(this.Editable) && !this.IsCurrentUser;
			}
		}

		public bool CanResetPassword
		{
			get
			{
				// Only an authenticated admin may reset a password, and not for their own account
				// or for a user that has not been saved yet.
				return Storage.Instance.IsAdminAuthenticated && !IsCurrentUser && !IsNew;
			}
		}

		public bool CanModifyRole
		{
			get
			{
				return Storage.Instance.IsAdminAuthenticated;
			}
		}

		public string Name
		{
			get
			{
				return Editable.Name;
			}
			set
			{
				Editable.Name = value;
			}
		}

		public string FullName
		{
			get
			{
				return Editable.FullName;
			}
			set
			{
				Editable.FullName = value;
			}
		}

		public string Email
		{
			get
			{
				return Editable.Email;
			}
			set
			{
				Editable.Email = value;
				this.OnPropertyChanged("Email");
			}
		}

		public string OldPassword
		{
			get
			{
				return _oldPassword;
			}
			set
			{
				// Raises OnChanged on every change, including a change back to EmptyPassword.
				if (_oldPassword != value)
				{
					_oldPassword = value;
					OnChanged();
				}
			}
		}

		public string NewPassword
		{
			get
			{
				return _newPassword;
			}
			set
			{
				if (_newPassword != value)
				{
					_newPassword = value;
					// Unlike OldPassword, a change back to EmptyPassword is stored silently, so
					// ResetPasswords raises no OnChanged for this field.
					if (value != EmptyPassword)
					{
						OnChanged();
					}
				}
			}
		}

		public string ConfirmedNewPassword
		{
			get
			{
				return _confirmedNewPassword;
			}
			set
			{
				if (_confirmedNewPassword != value)
				{
					_confirmedNewPassword = value;
					if (value != EmptyPassword)
					{
						OnChanged();
					}
				}
			}
		}

		public bool IsResetPassword
		{
			get
			{
				return _isResetPassword;
			}
			set
			{
				if (_isResetPassword != value)
				{
					_isResetPassword = value;
					OnChanged();
				}
			}
		}

		public bool IsAdmin
		{
			get
			{
				return Editable.IsAdmin;
			}
			set
			{
				Editable.IsAdmin = value;
			}
		}

		public List<EnumDescription<NotificationLevel>> AllNotificationMode
		{
			get
			{
				var result = new List<EnumDescription<NotificationLevel>>();
				// Builds a new list on each read, in the fixed order None, AllEvents,
				// OnlyUserIsInvolved.
				foreach (var item in new[] { NotificationLevel.None, NotificationLevel.AllEvents, NotificationLevel.OnlyUserIsInvolved })
				{
					result.Add(EnumDescription.FromValue(item));
				}
				return result;
			}
		}

		public EnumDescription<NotificationLevel> NotifyNewReviews
		{
			get
			{
				return EnumDescription.FromValue(Editable.NotificationPreferences.NotifyNewReviews);
			}
			set
			{
				// Writes only when the selected level differs from the stored one.
				if (NotifyNewReviews.Value != value.Value)
				{
					Editable.NotificationPreferences.NotifyNewReviews = value.Value;
				}
			}
		}

		public EnumDescription<NotificationLevel> NotifyOldReviews
		{
			get
			{
				return EnumDescription.FromValue(Editable.NotificationPreferences.NotifyOldReviews);
			}
			set
			{
				if (NotifyOldReviews.Value != value.Value)
				{
					Editable.NotificationPreferences.NotifyOldReviews = value.Value;
				}
			}
		}

		public EnumDescription<NotificationLevel> NotifyComments
		{
			get
			{
				return EnumDescription.FromValue(Editable.NotificationPreferences.NotifyComments);
			}
			set
			{
				if (NotifyComments.Value != value.Value)
				{
					Editable.NotificationPreferences.NotifyComments = value.Value;
				}
			}
		}

		public EnumDescription<NotificationLevel> NotifyReplies
		{
			get
			{
				return EnumDescription.FromValue(Editable.NotificationPreferences.NotifyReplies);
			}
			set
			{
				if (NotifyReplies.Value != value.Value)
				{
					Editable.NotificationPreferences.NotifyReplies = value.Value;
				}
			}
		}

		public bool CanSetIsAdmin
		{
			get
			{
				// Granting admin rights needs the same right as adding users.
				return global::Devart.ReviewAssistant.Store.AccessHelper.CanAddUser();
			}
		}

		public bool ShowEnableEmailNotifications
		{
			get
			{
				return IsCurrentUser || Storage.Instance.IsAdminAuthenticated;
			}
		}

		public bool IsCurrentUser
		{
			get
			{
				// Compared by Id; false when no user is logged in.
				return (Storage.Instance.CurrentUser != null) && (Storage.Instance.CurrentUser.Id == this.Editable.Id);
			}
		}

		public bool IsDomainUser
		{
			get
			{
				// A user with a PrincipalGuid counts as a domain user, and CanChangeLogin then
				// blocks edits to the login.
				return Editable.PrincipalGuid.HasValue;
			}
		}

		public bool CanChangePassword
		{
			get
			{
				return Storage.Instance.IsAdminAuthenticated || IsCurrentUser;
			}
		}

		public bool CanChangeLogin
		{
			get
			{
				return !IsReadonly && !IsDomainUser;
			}
		}

		public bool EnabledChangePassword
		{
			get
			{
				return IsCurrentUser || (Storage.Instance.IsAdminAuthenticated && (IsNew || IsResetPassword)); //if isn't current can modify only if is admin
			}
		}

		public DelegateCommand UpdateDomainUserCommand
		{
			get
			{
				if (this._updateDomainUserCommand == null)
				{
					this._updateDomainUserCommand = new DelegateCommand(UpdateDomainUser);
				}
				return this._updateDomainUserCommand;
			}
		}

		private DelegateCommand _updateDomainUserCommand;

		/// <summary>
		/// Errors collected here add to those from the base validation, and the final count decides
		/// the result.
		/// </summary>
		public override bool Validate()
		{
			var result = base.Validate();

			if (!string.IsNullOrEmpty(Email))
			{
				// Writing the trimmed value back goes through the Email setter, so the trimmed
				// address is what gets saved.
				Email = Email.Trim();

				try
				{
					// The MailAddress constructor throws on an invalid format; the exception is
					// turned into a validation error.
					new System.Net.Mail.MailAddress(Email);
				}
				catch
				{
					Errors.Add(new EntityViewModelError("The format of the Email address is not valid"));
				}
			}

			// If pending storage changes can't be resolved, validation fails at once and the
			// remaining checks are skipped.
			if (!Storage.Instance.CheckAndResolveChanges(ChangeSource.Options, false, true, true))
			{
				return false;
			}

			if (string.IsNullOrEmpty(Name))
			{
				Errors.Add(new EntityViewModelError("The Name is not specified."));
			}

			if (string.IsNullOrEmpty(FullName))
			{
				Errors.Add(new EntityViewModelError("The Full name is not specified."));
			}

			if (this.EnabledChangePassword)
			{
				// Password rules apply only when some password field was typed into or reset mode
				// is on; otherwise the stored password is left alone.
				if ((OldPassword != EmptyPassword) || IsResetPassword || (NewPassword != EmptyPassword) || (ConfirmedNewPassword != EmptyPassword))
				{
					// The current user must enter the stored old password, and only then is the
					// new one checked for emptiness. Admins editing other users need only a
					// matching confirmation.
					if (IsCurrentUser)
					{
						if (OldPassword != Editable.Password)
						{
							Errors.Add(new EntityViewModelError("The Old password is not valid"));
						}
						else if (string.IsNullOrEmpty(PasswordEncodeHelper.DecodePassword(NewPassword)))
						{
							Errors.Add(new EntityViewModelError("A password must be filled in"));
						}
					}

					if (NewPassword != ConfirmedNewPassword)
					{
						Errors.Add(new EntityViewModelError("Confirmation password does not match"));
					}
				}
			}

			result &= (Errors.Count == 0);

			return result;
		}

		public override bool ContainEntity(global::Devart.ReviewAssistant.Models.User entity)
		{
			if (entity == null)
			{
				return false;
			}
			// Matches by Id on the committed Entity, not on Editable.
			return this.Entity.Id == entity.Id;
		}

		protected override void Dispose(bool disposing)
		{
			// Detaches the handler attached in the constructor.
			this.Removing.RemoveHandler(this, OnRemoving);
			base.Dispose(disposing);
		}

		private void OnRemoving(object sender, CancelParamEventArgs<global::Devart.ReviewAssistant.Models.User> e)
		{
			if (!IsNew)
			{
				// Unsaved users are removed without a prompt; a saved user is removed only after a
				// Yes answer.
				e.Cancel = !MessageWindow.ShowPromptYesNo(SR.UserRemovingMessage);
			}
		}

		protected override StorageChangeContext GetParentChangeContext()
		{
			return ChangeContexts.Users.StorageContext;
		}

		protected override ItemsChangeContext<global::Devart.ReviewAssistant.Models.User> GetChangeContext(StorageChangeContext storageChangeContext)
		{
			return storageChangeContext.Users;
		}

		protected override OperationResult ApplyEntity()
		{
			// The password is copied only when the confirmation matches and either reset mode is
			// on or the typed old password equals the stored encoded one; otherwise the commit
			// keeps the old password.
			if (NewPassword == ConfirmedNewPassword)
			{
				if (IsResetPassword || (OldPassword == Editable.Password))
				{
					Editable.Password = NewPassword;
				}
			}

			var updatedResult = ChangeContext.CommitItem(Editable);

			if (updatedResult.IsOk)
			{
				// Clearing the fields after a successful commit makes the next edit start from the
				// untouched state.
				ResetPasswords();

				if (IsCurrentUser)
				{
					// When the edited user is the current user, the connection options take the
					// committed name and password. BeginUpdate and EndUpdate bracket both
					// assignments, and EndUpdate runs even if an assignment throws.
					var connectionOptions = ReviewAssistantOptions.Instance.ConnectionOptions;
					connectionOptions.BeginUpdate();
					try
					{
						connectionOptions.UserName = this.Entity.Name;
						connectionOptions.Password = this.Entity.Password;
					}
					finally
					{
						connectionOptions.EndUpdate();
					}
				}
			}

			return updatedResult;
		}

		protected override bool CancelEntity()
		{
			if (!base.CancelEntity())
			{
				return false;
			}

			// The password fields are cleared only when the base cancel succeeded.
			ResetPasswords();

			return true;
		}

		private void UpdateDomainUser()
		{
			try
			{
				DomainUser user = null;
				// A user without a PrincipalGuid, or one the domain lookup doesn't find, gets an
				// error message and stays unchanged.
				if (Editable.PrincipalGuid != null)
				{
					user = DomainUtils.FindUser(Editable.PrincipalGuid.Value);
				}
				if (user == null)
				{
					ErrorHelper.ShowError(SR.DomainUserNotFoundTitle, SR.DomainUserNotFoundText);
					return;
				}

				UserHelper.UpdateUser(Editable, user);
				UpdateAllProperties();
			}
			catch (System.DirectoryServices.Protocols.DirectoryException ex)
			{
				ErrorHelper.ShowError(SR.DomainUserNotFoundTitle, ex.Message);
			}
		}

		private void ResetPasswords()
		{
			OldPassword = EmptyPassword;
			NewPassword = EmptyPassword;
			ConfirmedNewPassword = EmptyPassword;
			IsResetPassword = false;
		}

		/// <summary>
		/// Uses the committed Entity, so the list shows saved values rather than pending edits.
		/// </summary>
		public string ListItemName
		{
			get { return Entity.FullName; }
		}

		public ISelectableItemIdentifier ListItemId
		{
			get { return new GuidSelectableItemIdentifier(Entity.Id); }
		}
	}
}
