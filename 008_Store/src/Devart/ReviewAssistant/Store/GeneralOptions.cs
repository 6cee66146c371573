/*
 * Holds general settings: automatic update checking, the last check time, a product id and a
 * settings version number. Every setter follows one pattern: it skips unchanged values, and
 * otherwise stores the value and calls OnChange inside BeginUpdate/EndUpdate, with EndUpdate in
 * finally.
 */
using System;

using Devart.ReviewAssistant.Models;


namespace Devart.ReviewAssistant.Store
{
	public class GeneralOptions : ModelBase<GeneralOptions>
	{
		public GeneralOptions()
		{
		}

		private bool autoUpdateCheck;
		public bool AutoUpdateCheck
		{
			get { return autoUpdateCheck; }
			set
			{
				if (autoUpdateCheck != value)
				{
					BeginUpdate();
					try
					{
						autoUpdateCheck = value;
						OnChange();
					}
					finally
					{
						EndUpdate();
					}
				}
			}
		}

		private DateTime lastUpdateCheck;
		public DateTime LastUpdateCheck
		{
			get { return lastUpdateCheck; }
			set
			{
				if (lastUpdateCheck != value)
				{
					BeginUpdate();
					try
					{
						// Only the date part is stored, so a value at 14:30 is kept as 00:00 of
						// that day; the inequality test above compares the full value.
						lastUpdateCheck = value.Date;
						OnChange();
					}
					finally
					{
						EndUpdate();
					}
				}
			}
		}

		private string productId;
		public string ProductId
		{
			get { return productId; }
			set
			{
				if (productId != value)
				{
					BeginUpdate();
					try
					{
						productId = value;
						OnChange();
					}
					finally
					{
						EndUpdate();
					}
				}
			}
		}

		private int settingsVersion;
		public int SettingsVersion
		{
			get { return settingsVersion; }
			set
			{
				if (settingsVersion != value)
				{
					BeginUpdate();
					try
					{
						settingsVersion = value;
						OnChange();
					}
					finally
					{
						EndUpdate();
					}
				}
			}
		}

		protected override void AssignInternal(GeneralOptions obj)
		{
			// Copies through the setters, so differing values raise OnChange and LastUpdateCheck
			// is truncated again.
			AutoUpdateCheck = obj.AutoUpdateCheck;
			LastUpdateCheck = obj.LastUpdateCheck;
			ProductId = obj.ProductId;
			SettingsVersion = obj.SettingsVersion;
		}
	}
}
