/*
 * Attaches a highlight tagger to each editor view of a text document and runs work deferred until
 * a file's editor is ready. Static maps hold the tagger of each view and at most one pending
 * action per file path. InvokeWhenFileReady runs an action at once when the file is open, or parks
 * it otherwise. CreateTagger and the view-created handler later pass a parked action back through
 * InvokeWhenFileReady once the view carries a MarkersManager. ScheduleEditorSync uses this path to
 * publish an editor sync event for a set of comments.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;
using Devart.ReviewAssistant;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Store;
using System.Windows.Threading;

/// <summary>
/// Creates TextHighlightBorderTager.
/// </summary>
[Export( typeof( IViewTaggerProvider ) )]
[ContentType( "text" )]
[TagType( typeof( TextMarkerTag ) )]
internal sealed class TextHighlightTaggerProvider : IViewTaggerProvider
{
    /// <summary>
    /// Pending actions by file path; a later action for the same path replaces the earlier one.
    /// </summary>
    private static readonly Dictionary< string, Action > _viewsTaggerGuids = new Dictionary< string, Action >();

    public TextHighlightTaggerProvider()
    {
        // When MarkersFactory reports a new view that already has a tagger, that view's parked
        // action is tried again.
        MarkersFactory.AddTextViewCreatedHandler(
            delegate ( object sender, EventArgs e )
            {
                var textView = sender as ITextView;
                TextHighlightBorderTager tagger;
                if( textView != null && _borderViewMap.TryGetValue( textView, out tagger ) && tagger != null )
                {
                    SetDocumentViewObserver( textView, tagger.GetTextBuffer() );
                }
            } );
    }

    private static Dictionary< ITextView, TextHighlightBorderTager > _borderViewMap =
        new Dictionary< ITextView, TextHighlightBorderTager >();

    public static TextHighlightBorderTager FindHighlighter( ITextView textView )
    {
        if( textView == null )
        {
            return null;
        }

        // Each lookup also calls Advise on the color theme watcher when that service exists.
        var colorThemeWatcher = GlobalServiceProvider.GetService< ColorThemeWatcher >();
        if( colorThemeWatcher != null )
        {
            colorThemeWatcher.Advise();
        }

        TextHighlightBorderTager tagger;
        _borderViewMap.TryGetValue( textView, out tagger );
        return tagger;
    }

    public static void ScheduleEditorSync( string filePath, Guid commentsId )
    {
        Action action = delegate
        {
            try
            {
                // The sync event is published only when the file's view exists and carries a
                // MarkersManager.
                IWpfTextView wpfTextView = OpenDocumentTracker.GetInstance().GetView( filePath );
                if( wpfTextView != null && GetTextHighlightExtension( wpfTextView ) != null )
                {
                    // Markers are already in editor. Otherwise this method will be invoked later.
                    EventAggregator.Instance.ToEditor( commentsId, filePath );
                }
            }
            catch( Exception exception )
            {
                // Failures are reported through VsOperationFailedProvider instead of escaping the
                // deferred callback.
                VsOperationFailedProvider.HandleException( exception, ResourceStringLoader.DecodeString( -128139184 ) );
            }
        };
        InvokeWhenFileReady( filePath, action );
    }

    public static void InvokeWhenFileReady( string filePath, Action action )
    {
        // A null path or a null action is ignored.
        if( filePath == null || action == null )
        {
            return;
        }

        if( OpenDocumentTracker.GetInstance().IsFileOpen( filePath ) )
        {
            // A file shown in the internal diff frame runs the action once, 750 ms later at
            // ContextIdle priority; the timer stops itself on its first tick.
            var documentFrame = VsDiffExecutor.GetInternalDiffFrame( filePath );
            if( documentFrame != null )
            {
                const int diffTimerTick = 750;
                var diffTimer = new DispatcherTimer( DispatcherPriority.ContextIdle ) { Interval = new TimeSpan( 0, 0, 0, 0, diffTimerTick ) };
                diffTimer.Tick +=
                    delegate ( object sender, EventArgs e )
                    {
                        diffTimer.Stop();
                        action();
                    };
                diffTimer.Start();
            }
            else
            {
                // Other open files are shown on the dispatcher at ContextIdle priority, and the
                // action runs right after.
                SafeInvoker.BeginInvoke(
                    new Action( delegate
                    {
                        OpenDocumentTracker.GetInstance().ShowFile( filePath );
                        action();
                    } ),
                    DispatcherPriority.ContextIdle );
            }
        }
        else
        {
            // For a file that is not open, the action is parked until a tagger is set up for its
            // view.
            _viewsTaggerGuids[ filePath ] = action;
        }
    }

    public ITagger< T > CreateTagger< T >( ITextView textView, ITextBuffer buffer )
        where T : ITag
    {
        if( !VsUtils.IsSupportedIDE )
            return null;

        // A view that already has a tagger gets no second one for a different buffer.
        if( _borderViewMap.ContainsKey( textView ) && textView.TextBuffer != buffer )
        {
            return null;
        }

        ITextDocument doc;
        ( ( IPropertyOwner ) buffer ).Properties.TryGetProperty( typeof( ITextDocument ), out doc );
        // Buffers without an ITextDocument get no tagger.
        if( doc == null )
        {
            return null;
        }
        var tagger = new TextHighlightBorderTager( textView, buffer );

        // The newest tagger replaces any earlier one for the view and is removed from the map when
        // the view closes.
        _borderViewMap[ textView ] = tagger;

        textView.Closed += delegate( object sender, EventArgs e )
        {
            var view = sender as ITextView;
            if( view != null )
            {
                _borderViewMap.Remove( view );
            }
        };

        SetDocumentViewObserver( textView, tagger.GetTextBuffer() );

        // The cast goes through object because the tagger type cannot be converted to ITagger<T>
        // directly.
        return ( object )tagger as ITagger< T >;
    }

    private static MarkersManager GetTextHighlightExtension( ITextView textView )
    {
        // The first MarkersManager found among the view's property values is returned.
        if( textView != null )
            foreach( KeyValuePair< object, object > item in textView.Properties.PropertyList )
            {
                var tagger = item.Value as MarkersManager;
                if( tagger != null )
                {
                    return tagger;
                }
            }
        return null;
    }

    /// <summary>
    /// Runs the pending action of the view's document, if any.
    /// </summary>
    /// <param name="textView"> The text view. </param>
    /// <param name="buffer"> The text buffer. </param>
    private static void SetDocumentViewObserver( ITextView textView, ITextBuffer buffer )
    {
        if( GetTextHighlightExtension( textView ) == null )
        {
            return;
        }

        ITextDocument document;
        ( ( IPropertyOwner ) buffer ).Properties.TryGetProperty( typeof( ITextDocument ), out document );
        Action action;
        // The parked action is removed before it is passed on; if the file is still not open,
        // InvokeWhenFileReady parks it again.
        if( document != null && _viewsTaggerGuids.TryGetValue( document.FilePath, out action ) )
        {
            _viewsTaggerGuids.Remove( document.FilePath );
            InvokeWhenFileReady( document.FilePath, action );
        }
    }
}
