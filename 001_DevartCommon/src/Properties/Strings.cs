/*
 * Plain-text labels used by ExceptionInfoGenerator, written from their names (there is no .resx
 * behind them in the repository).
 */
namespace Devart.Common.Properties {
    internal static class Strings {
        internal const string Message = "Message: ";
        internal const string Source = "Source: ";
        internal const string TargetSite = "TargetSite: ";
        internal const string HelpLink = "HelpLink: ";
        internal const string ExceptionType = "Exception type: ";
        internal const string AdditionalData = "Additional data:";
        internal const string Key = "Key: ";
        internal const string Value = " Value: ";
        internal const string VNull = "null";
        internal const string CrLf = "\r\n";
        internal const string PlusCrLf = "\r\n+";
        internal const string lastPlusCrLf = "+\r\n";
        internal const string StackTrace = "StackTrace:";
    }
}
