/*
 * A separator adornment whose estimated height is 1 for any available width.
 */
namespace Devart.ReviewAssistant
{
	public class SeparatorAddornmentViewModel : ViewModelBase, IAdornmentHeightProvider
	{
		public SeparatorAddornmentViewModel()
		{
		}

		public double GetEstimatedHeight(double availableWidth)
		{
			return 1;
		}
	}
}
