/*
 * Plain strings named by key that LicensesViewModel shows in the licence list; written from their
 * names.
 */
namespace Devart.ReviewAssistant
{
    internal static class LocalizationKeys
    {
        public static string D__LicenseIsOver { get { return "Expired"; } }

        public static string D__LicenseIsOut { get { return "Expired"; } }

        public static string D__LicenseIsUnlimited { get { return "Unlimited"; } }
    }
}
