namespace Devart.ReviewAssistant.Reports
{
    /// <summary>
    /// Casts used by ReportsControl (written from its callers).
    /// </summary>
    internal static class ObjectExtensions
    {
        /// <summary>
        /// The object as <typeparamref name="T"/>, or null when it is not one.
        /// </summary>
        public static T As<T>(this object value) where T : class
        {
            return value as T;
        }
    }
}
