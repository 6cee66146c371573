/*
 * Registers an editor marker style with MEF under a fixed name. The style draws a thick outline in
 * the normal-comment color over a white fill. UserVisible lets users override these defaults in
 * Fonts and Colors.
 */
using System.ComponentModel.Composition;
using System.Windows.Media;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Utilities;
using Devart.ReviewAssistant.View;

// This marker formatting definition defines how gutter adornments are colored
[Export ( typeof ( EditorFormatDefinition ) )]
[Name ( "MarkerFormatDefinition/ReviewAssistantNormalComment" )]
[UserVisible ( true )]
internal sealed class ReviewAssistantNormalCommentFormat : MarkerFormatDefinition
{
    public ReviewAssistantNormalCommentFormat()
    {
        Brush brush = new SolidColorBrush ( BrushHelper.NormalCommentColor );

        // Thickness 3 is in device-independent units, and the brush colors only the outline.
        Border = new Pen ( brush, 3 );
        BackgroundBrush = Brushes.White;
    }
}
