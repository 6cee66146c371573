/*
 * Contract exposing a settable paid license, an event named for its change, and a boolean license
 * check.
 */
using System;
using Devart.Common;

namespace Devart.ReviewAssistant.Common
{
	[CLSCompliant(false)]
	public interface ILicenseHelper
	{
		event EventHandler PaidLicenseChanged;
		LicenseInfo PaidLicense { get; set; }
		bool Verify(LicenseInfo license);
	}
}
