/// <summary>
/// Returns an estimated adornment height for a given layout width.
/// </summary>
internal interface IAdornmentHeightProvider
{
	double GetEstimatedHeight(double width);
}
