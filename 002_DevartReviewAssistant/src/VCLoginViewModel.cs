/*
 * Backs a version-control login form by writing user, password, save-password and authentication
 * choices straight into the VCLogOnInfo it is given. The selected authentication is kept as a
 * display description. Setting it updates UseWindowsAuthentication and tells bindings that
 * ShowLoginAndPassword may have changed; for TFS repositories the credential fields are hidden
 * unless basic authentication is chosen.
 */
using System;
using System.Collections.Generic;

using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Resources;
using Devart.ReviewAssistant.VersionControl;

namespace Devart.ReviewAssistant
{
	public class VCLoginViewModel : ViewModelBase
	{
		#region variables

		private readonly RepositoryInfo repositoryInfo;
		private readonly VCLogOnInfo loginInfo;

		private List<string> authModes;
		private string selectedAuthentication;

		#endregion

		#region methods

		public VCLoginViewModel(RepositoryInfo repositoryInfo, VCLogOnInfo loginInfo, AuthenticationMode authenticationMode)
		{
			this.repositoryInfo = repositoryInfo;
			this.loginInfo = loginInfo;

			// Goes through the property setter, so the Windows-authentication flag on loginInfo is
			// set from the start.
			this.SelectedAuthentication = authenticationMode.GetEnumDescription();
		}

		#endregion

		#region properties

		public string Title
		{
			get
			{
				return "New " + EnumDescription.FromValue(this.repositoryInfo.Type);
			}
		}

		public string User
		{
			get
			{
				return this.loginInfo.User;
			}
			set
			{
				this.loginInfo.User = value;
			}
		}

		public string Password
		{
			get
			{
				// The form sees the encoded form; the setter decodes it, so loginInfo holds the
				// decoded password.
				return this.loginInfo.Password.EncodePassword();
			}
			set
			{
				this.loginInfo.Password = value.DecodePassword();
			}
		}

		/// <summary>
		/// Built once from the AuthenticationMode descriptions and cached; the Visual Studio option
		/// is removed when the reported version is below 14.
		/// </summary>
		public List<string> AuthentiationModes
		{
			get
			{
				if (this.authModes == null)
				{
					this.authModes = new List<string>(EnumHelper.GetEnumDescriptions(typeof(AuthenticationMode)));

					IResourceManager resourceManager = GlobalServiceProvider.GetService<IResourceManager>();
					if (resourceManager.GetVsVersion() < 14)
					{
						this.authModes.Remove(AuthenticationMode.VisualStudioAuthentication.GetEnumDescription());
					}
				}
				return this.authModes;
			}
		}

		public string SelectedAuthentication
		{
			get
			{
				return this.selectedAuthentication;
			}
			set
			{
				this.selectedAuthentication = value;
				this.loginInfo.UseWindowsAuthentication = value == AuthenticationMode.WindowsAuthentication.GetEnumDescription();
				this.OnPropertyChanged("SelectedAuthentication");
				// ShowLoginAndPassword depends on the selection, so its change is raised here as
				// well.
				this.OnPropertyChanged("ShowLoginAndPassword");
			}
		}

		public bool ShowLoginAndPassword
		{
			get
			{

				if (this.repositoryInfo.Type == RepositoryType.TFS
					&& this.SelectedAuthentication != AuthenticationMode.BasicAuthentication.GetEnumDescription()
				)
				{
					return false;
				}

				return true;
			}
		}

		public bool AllowSavePassword
		{
			get
			{
				return this.loginInfo.AllowSavePassword;
			}
			set
			{
				this.loginInfo.AllowSavePassword = value;
			}
		}

		public RepositoryType RepositoryType
		{
			get
			{
				return this.repositoryInfo.Type;
			}
		}

		#endregion
	}
}
