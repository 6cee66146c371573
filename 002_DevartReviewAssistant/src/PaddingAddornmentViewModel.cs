/*
 * Adornment view model reporting a fixed height of 40 for any width.
 */
namespace Devart.ReviewAssistant
{
  public class PaddingAddornmentViewModel : ViewModelBase, IAdornmentHeightProvider
  {
    public double GetEstimatedHeight(double availableWidth)
    {
      return 40;
    }
  }
}
