namespace Devart.ReviewAssistant.View
{
	/// <summary>
	/// Defines the format of an ellipsis.
	/// </summary>
	public enum EllipsisFormat
	{
		/// <summary>
		/// Indicates that no ellipsis is shown.
		/// </summary>
		None = 0x00000000,

		/// <summary>
		/// Indicates an ellipsis will be shown at the end of text.
		/// </summary>
		End = 0x00000001,

		/// <summary>
		/// Indicates an ellipsis will be shown at the beginning of text.
		/// </summary>
		Start = 0x00000002,

		/// <summary>
		/// Indicates an ellipsis will be shown in the middle of text.
		/// </summary>
		Middle = 0x00000003,

		/// <summary>
		/// Is considered for strings representing paths, e. g.: http://www.devexpress.com.
		/// The format is composed from the path root and the last directory (or filename). Between them, an ellipsis (\...\) is inserted.
		/// This format applies a word processing unit as a measure unit, e.g.: / _ \.
		/// It is also a good practice to combine the Normal and Path formats to have two levels of truncation.
		/// </summary>
		Path = 0x00000004,

		/// <summary>
		/// Indicates an ellipsis will be applied to words in order to fit text into the available space. 
		/// See Also: Trimming property
		/// </summary>
		Word = 0x00000008,

		/// <summary>
		/// Indicates an ellipsis in the middle of text, keeping both its start and its end (PathLabel).
		/// </summary>
		Both = Start | End
	}
}
