namespace Devart.ReviewAssistant.Common
{
	/// <summary>
	/// Parts of the revision identifiers of TFS shelvesets (see <see cref="VCShelveset"/>).
	/// </summary>
	internal static class Keywords
	{
		public const string ShelvePrefix = "shelveset:";

		public const string OldShelvePrefix = "shelve:";

		public const string ShelveAuthorSeparator = "by";
	}
}
