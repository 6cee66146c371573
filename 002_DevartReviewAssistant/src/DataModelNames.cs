/*
 * Names and texts that LayoutViewModel, LicensesViewModel and MiscUtils use by key: the property
 * names they notify (each the name of the property it stands for) and the licence and browser
 * texts, written from their names and the way the callers format them.
 */
namespace Devart.ReviewAssistant
{
    internal static class DataModelNames
    {
        public const string HasAccessName = "HasAccess";
        public const string LayoutName = "Layout";
        public const string ReviewListHorizontalSizeName = "ReviewListHorizontalSize";
        public const string ReviewListMixedSizeName = "ReviewListMixedSize";
        public const string ReviewHorizontalSizeName = "ReviewHorizontalSize";
        public const string Licenses = "Licenses";
        public const string IsUserAdministrator = "IsUserAdministrator";

        public const string BrowserErrorText = "The browser could not be started.";

        /// <summary>Format of the subscription end date.</summary>
        public const string DateFormat = "yyyy-MM-dd";

        /// <summary>
        /// {0}: subscription end date, {1}: SubscriptionExpiredFormat or empty, {2}: user name,
        /// {3}: company, {4}: licence number, {5}: user count, {6}: trial text.
        /// </summary>
        public const string FmtLicenseInfo = "Subscription until {0}{1}\r\nLicensed to: {2}, {3}\r\nLicense number: {4}\r\nUsers: {5}\r\n{6}";

        public const string LicenseExpired = "The trial period has expired.";

        /// <summary>{0}: days left.</summary>
        public const string LicenseLeft = "Trial: {0} days left.";

        public const string SubscriptionExpiredFormat = " (expired)";
    }
}
