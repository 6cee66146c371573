/*
 * Holds four related size values that are checked once on construction and are read-only
 * afterwards.
 */
using System;

namespace Devart.ReviewAssistant.Store
{
  public class SizeValues
  {
    internal SizeValues(double collapsedValue, double minValue, double maxValue, double defaulfValue)
    {
      // Requires collapsed ≤ min ≤ max and collapsed ≤ default ≤ max; default may still sit below
      // min, e.g. (0, 100, 400, 50) passes.
      if (minValue < collapsedValue ||
        maxValue < minValue ||
        defaulfValue < collapsedValue ||
        defaulfValue > maxValue)
        throw new ArgumentException();

      CollapsedValue = collapsedValue;
      MinValue = minValue;
      MaxValue = maxValue;
      DefaultValue = defaulfValue;
    }

    public double CollapsedValue { get; private set; }

    public double MinValue { get; private set; }

    public double MaxValue { get; private set; }

    public double DefaultValue { get; private set; }
  }
}
