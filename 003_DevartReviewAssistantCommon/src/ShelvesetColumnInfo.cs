namespace Devart.ReviewAssistant.ViewModels.ColumnInfos.VersionControlProvider
{
	/// <summary>
	/// Display names of the shelveset revisions, as VCShelveset.DisplayPrefix reads them.
	/// </summary>
	internal static class ShelvesetColumnInfo
	{
		public const string CustomShelvesetPrefixDisplayName = "Shelveset";

		public const string InitiatedReviewShelvesetPrefixDisplayName = "Review shelveset";
	}
}
