using System.Windows.Media;


namespace Devart.ReviewAssistant.View
{
    public static class BrushHelper
    {
        public static readonly Color NormalCommentColor = (Color) ColorConverter.ConvertFromString("#D483FF");
        public static readonly Color DefectCommentColor = (Color) ColorConverter.ConvertFromString("#9BE2FF");
        public static readonly Color FixedCommentColor = (Color) ColorConverter.ConvertFromString("#91FF41");
        public static readonly Color QuestionCommentColor = (Color)ColorConverter.ConvertFromString("#80FFE5");


        public static readonly SolidColorBrush PendingBrush = new SolidColorBrush(NormalCommentColor);
        public static readonly SolidColorBrush RejectedBrush = new SolidColorBrush(DefectCommentColor);
        public static readonly SolidColorBrush AcceptedBrush = new SolidColorBrush(FixedCommentColor);
    }
}
