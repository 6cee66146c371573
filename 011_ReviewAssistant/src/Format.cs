/*
 * Registers two editor marker formats through MEF, one for defect comments and one for fixed
 * comments. Each draws a 3-pixel border in its color from BrushHelper over a white background, and
 * its Name attribute is the key marker tags use to select it.
 */
using System.ComponentModel.Composition;
using System.Windows.Media;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Utilities;
using Devart.ReviewAssistant.View;

/// <summary>
/// Formats a comment marker intraline marker.
/// </summary>
[Export( typeof( EditorFormatDefinition ) )]
[Name( "MarkerFormatDefinition/ReviewAssistantDefectComment" )]
[UserVisible( true )]
internal sealed class DefectCommentFormatDefinition : MarkerFormatDefinition
{
    public DefectCommentFormatDefinition()
    {
        var brush = new SolidColorBrush( BrushHelper.DefectCommentColor );
        Border = new Pen( brush, 3 );
        BackgroundBrush = Brushes.White;
    }
}

/// <summary>
/// Formats a fixed comment marker intraline marker.
/// </summary>
[Export( typeof( EditorFormatDefinition ) )]
[Name( "MarkerFormatDefinition/ReviewAssistantFixedComment" )]
[UserVisible( true )]
internal sealed class FixedCommentFormatDefinition : MarkerFormatDefinition
{
    public FixedCommentFormatDefinition()
    {
        var brush = new SolidColorBrush( BrushHelper.FixedCommentColor );
        Border = new Pen( brush, 3 );
        BackgroundBrush = Brushes.White;
        // Only the fixed-comment format sets a display name.
        DisplayName = ResourceStringLoader.DecodeString( -128139081 );
    }
}
