/*
 * Holds shared colours parsed once from hex strings, and solid brushes built from three of them.
 */
using System.Windows.Media;


namespace Devart.ReviewAssistant.View
{
    public static class BrushHelper
    {
        public static readonly Color NormalCommentColor = (Color) System.Windows.Media.ColorConverter.ConvertFromString("#D483FF");
        public static readonly Color DefectCommentColor = (Color) System.Windows.Media.ColorConverter.ConvertFromString("#9BE2FF");
        public static readonly Color FixedCommentColor = (Color) System.Windows.Media.ColorConverter.ConvertFromString("#91FF41");
        public static readonly Color QuestionCommentColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString("#80FFE5");


        /// <summary>
        /// PendingBrush, RejectedBrush and AcceptedBrush reuse the normal, defect and fixed comment
        /// colours; the brushes are static, so any change made to one is seen by every element that
        /// uses it.
        /// </summary>
        public static readonly SolidColorBrush PendingBrush = new SolidColorBrush(NormalCommentColor);
        public static readonly SolidColorBrush RejectedBrush = new SolidColorBrush(DefectCommentColor);
        public static readonly SolidColorBrush AcceptedBrush = new SolidColorBrush(FixedCommentColor);
    }
}
