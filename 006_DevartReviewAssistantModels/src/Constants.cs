namespace Devart.ReviewAssistant.Models
{
  internal static class Constants
  {
    /// <summary>
    /// Separates the revisions of a <see cref="RevisionSet"/>.
    /// </summary>
    public const string Semicolon = ";";
  }
}
