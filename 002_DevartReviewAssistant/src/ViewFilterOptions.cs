/*
 * Base class for view filter options holding a search text. Setting a different text calls
 * OnChange, and setting the same text does nothing. The options count as empty when the text is
 * null or empty, and Reset sets it to an empty string.
 */
namespace Devart.ReviewAssistant
{
	public abstract class ViewFilterOptions : Models.ModelBase
	{
		private string searchText;

		protected ViewFilterOptions()
		{
		}

		public string SearchText
		{
			get
			{
				return searchText;
			}
			set
			{
				if (searchText != value)
				{
					searchText = value;
					OnChange();
				}
			}
		}

		public virtual bool IsEmpty()
		{
			return string.IsNullOrEmpty(searchText);
		}

		public virtual void Reset()
		{
			SearchText = string.Empty;
		}
	}
}
