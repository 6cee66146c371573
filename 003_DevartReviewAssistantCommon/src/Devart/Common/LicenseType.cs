using System.ComponentModel;

namespace Devart.Common
{
	public enum LicenseType
	{
		[Description("Trial")]
		Trial = 0,

		[Description("Subscription")]
		Subscription = 1,

		[Description("Full")]
		Full = 2,

		[Description("Free")]
		Free = 3
	}
}
