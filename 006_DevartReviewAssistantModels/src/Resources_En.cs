namespace Devart.ReviewAssistant
{
  /// <summary>
  /// English texts of the models.
  /// </summary>
  internal static class Resources_En
  {
    public const string NoContextError = "The object is not attached to a storage context.";

    /// <summary>
    /// Shown for a revision that is not specified: the working copy.
    /// </summary>
    public const string WC = "Working copy";

    public const string Base = "Base";

    public const string Revision = "Revision ";

    /// <summary>
    /// {0} is the full name of the registry key.
    /// </summary>
    public const string CannotAccessRegistryKey = "Cannot access the registry key {0}.";

    public const string CannotSaveLicense = "Cannot save the license.";
  }
}
