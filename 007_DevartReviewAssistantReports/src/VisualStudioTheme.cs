/*
 * Visual Studio themes that ReportsCore maps to DevExpress themes and brushes.
 */
namespace Devart.ReviewAssistant.Reports
{
    public enum VisualStudioTheme
    {
        Light = 0,
        Blue = 1,
        Dark = 2
    }
}
