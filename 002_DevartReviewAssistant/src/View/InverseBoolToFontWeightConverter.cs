/*
 * A bool-to-font-weight converter whose IsInverse override reverses the mapping.
 */
namespace Devart.ReviewAssistant.View
{
    public sealed class InverseBoolToFontWeightConverter :
        BoolToFontWeightConverter
    {
        protected override bool IsInverse
        {
            get { return true; }
        }
    }
}
