/*
 * Presents the stored license records for display and for copying. LicenseWrapper turns one
 * LicenseInfo into display strings and flags. Licenses builds a fresh wrapper list from Storage on
 * every read, and the Storage Updated handler tells bindings to re-read it along with the
 * administrator flag. The copy command formats a text summary of the trial and subscription
 * records and puts it on the clipboard; the enter-key command opens a dialog.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;

using Devart.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;
using Devart.ReviewAssistant.View;

namespace Devart.ReviewAssistant
{
	public class LicensesViewModel : ViewModelBase
	{
		/// <summary>
		/// Read-only adapter over one license; every value is computed from the wrapped LicenseInfo
		/// on each read.
		/// </summary>
		public class LicenseWrapper
		{
			private readonly LicenseInfo _licenseInfo;

			public LicenseWrapper(LicenseInfo licenseInfo)
			{
				_licenseInfo = licenseInfo;
			}

			public string Type
			{
				get
				{
					return EnumDescription.FromValue(_licenseInfo.LicenseType).Description;
				}
			}

			public string UserName
			{
				get
				{
					return _licenseInfo.UserName;
				}
			}

			public string Company
			{
				get
				{
					return _licenseInfo.Company;
				}
			}

			public string DaysLeft
			{
				get
				{
					// Order matters: expiry wins over everything, then subscriptions and licenses
					// ending at DateTime.MaxValue read as unlimited. Only after that is a day
					// count shown, and it never goes below zero.
					if (_licenseInfo.IsExpired) return LocalizationKeys.D__LicenseIsOver;

					if (_licenseInfo.LicenseType == LicenseType.Subscription || _licenseInfo.EndDate == DateTime.MaxValue)
						return LocalizationKeys.D__LicenseIsUnlimited;

					return Math.Max(0, _licenseInfo.DaysBeforeExpired).ToString();
				}
			}

			public bool IsExpired
			{
				// A Full license never reports as expired here, even if its record is.
				get { return _licenseInfo.LicenseType != LicenseType.Full && _licenseInfo.IsExpired; }
			}

			public string SubscriptionDaysLeft
			{
				get
				{
					// Non-subscription licenses get an empty string; for subscriptions, an
					// unlimited end date is checked before expiry.
					if (_licenseInfo.LicenseType == LicenseType.Subscription)
					{
						if (_licenseInfo.EndDate == DateTime.MaxValue)
							return LocalizationKeys.D__LicenseIsUnlimited;
						else if (_licenseInfo.IsExpired)
							return LocalizationKeys.D__LicenseIsOut;
						else
							return Math.Max(0, _licenseInfo.DaysBeforeExpired).ToString();
					}
					else
					{
						return string.Empty;
					}
				}
			}

			public bool IsSubscriptionExpired
			{
				get
				{
					return _licenseInfo.LicenseType == LicenseType.Subscription && _licenseInfo.IsExpired;
				}
			}

			public string UserCount
			{
				get
				{
					// Int32.MaxValue reads as unlimited and zero as blank; any other count is
					// shown as a number.
					if (_licenseInfo.UserCount == Int32.MaxValue)
						return LocalizationKeys.D__LicenseIsUnlimited;
					else if (_licenseInfo.UserCount == 0)
						return String.Empty;
					return _licenseInfo.UserCount.ToString();
				}
			}
		}

		private readonly OptionsViewModel _optionsViewModel;

		private DelegateCommand _copyLicensesInfoCommand;

		private DelegateCommand _enterLicenseKeyCommand;

		public LicensesViewModel(OptionsViewModel optionsViewModel)
		{
			_optionsViewModel = optionsViewModel;
			// Registered with this instance and removed in Dispose.
			Storage.Instance.Updated.AddHandler<LicensesViewModel>(this, Handler);
		}

		public DelegateCommand CopyLicensesInfoCommand
		{
			get
			{
				return _copyLicensesInfoCommand ?? (_copyLicensesInfoCommand = new DelegateCommand(() => CopyLicensesInfo()));
			}
		}

		public DelegateCommand EnterLicenseKeyCommand
		{
			get
			{
				return _enterLicenseKeyCommand ?? (_enterLicenseKeyCommand = new DelegateCommand(() => EnterLicenseKey()));
			}
		}

		public OptionsViewModel Options
		{
			get
			{
				return _optionsViewModel;
			}
		}

		public List<LicenseWrapper> Licenses
		{
			get
			{
				var licenses = new List<LicenseWrapper>();
				var licensesInfo = Storage.Instance.LicensesInfo;
				if (licensesInfo != null)
				{
					// An expired trial is hidden only when at least one unexpired subscription
					// exists. For example, an expired trial plus an active subscription lists just
					// the subscription, while an expired trial on its own stays listed.
					var trialLicense = Array.Find(licensesInfo, a => a.LicenseType == LicenseType.Trial);
					var validSubscriptions = Array.FindAll(licensesInfo, a => a.LicenseType == LicenseType.Subscription && !a.IsExpired);

					bool skipTrialLicense = trialLicense != null && trialLicense.IsExpired && validSubscriptions.Length > 0;

					foreach (var licenseInfo in licensesInfo)
					{
						if (licenseInfo.LicenseType == LicenseType.Trial && skipTrialLicense)
							continue;
						licenses.Add(new LicenseWrapper(licenseInfo));
					}
				}
				return licenses;
			}
		}

		public bool IsUserAdministrator
		{
			get
			{
				var storage = Storage.Instance;
				var currentUser = storage.CurrentUser;
				// Without a current user the flag is false.
				if (currentUser == null)
					return false;

				return Storage.Instance.CurrentUser.IsAdmin;
			}
		}

		protected override void Dispose(bool disposing)
		{
			// The handler is removed before base disposal.
			Storage.Instance.Updated.RemoveHandler<LicensesViewModel>(this, Handler);

			base.Dispose(disposing);
		}

		private void EnterLicenseKey()
		{
			DialogHelper.ShowDialog(new EnterLicenseKeyDialog(), false);
		}

		private void CopyLicensesInfoToClipboard()
		{
			ClipboardService.SetText(GenerateLicenseInfo());
		}

		private string GenerateLicenseInfo()
		{
			var licensesInfo = Storage.Instance.LicensesInfo;
			LicenseInfo subscriptionInfo = null;
			LicenseInfo trialInfo = null;
			// If several trial or subscription records exist, the last one of each type in the
			// array is used.
			foreach (var licenseInfo in licensesInfo)
			{
				if (licenseInfo.LicenseType == LicenseType.Trial)
					trialInfo = licenseInfo;
				else if (licenseInfo.LicenseType == LicenseType.Subscription)
					subscriptionInfo = licenseInfo;
			}

			var info = string.Empty;

			// The trial status text is built first. When a subscription exists it becomes the last
			// argument of the subscription format; otherwise it is the whole result.
			if (trialInfo.IsExpired)
				info = DataModelNames.LicenseExpired;
			else
				info = String.Format(DataModelNames.LicenseLeft, trialInfo.DaysBeforeExpired);

			if (subscriptionInfo != null)
			{
				// The end date is formatted with DataModelNames.DateFormat in invariant culture,
				// and the expired marker is an empty string for an active subscription.
				var licenseInfo = String.Format(DataModelNames.FmtLicenseInfo,
					subscriptionInfo.EndDate.Date.ToString(DataModelNames.DateFormat, CultureInfo.InvariantCulture), subscriptionInfo.IsSubscriptionExpired ? DataModelNames.SubscriptionExpiredFormat : String.Empty,
					subscriptionInfo.UserName, subscriptionInfo.Company, subscriptionInfo.LicenseNumber, subscriptionInfo.UserCount, info);
				info = licenseInfo;
			}
			return info;
		}

		/// <summary>
		/// Runs on every Storage update and only raises change notifications; Licenses then
		/// rebuilds its list when bindings re-read it.
		/// </summary>
		private void Handler(object sender, EventArgs e)
		{
			OnPropertyChanged(DataModelNames.Licenses);
			OnPropertyChanged(DataModelNames.IsUserAdministrator);
		}

		private void CopyLicensesInfo()
		{
			CopyLicensesInfoToClipboard();
		}
	}
}
