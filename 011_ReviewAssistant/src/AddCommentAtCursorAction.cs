/*
 * Adds a review comment for the code selected in the active editor, or for a whole file when
 * called for a revision. PerformActionInternal reads optional arguments, applies pending edits on
 * the board and picks the project that contains the file. It then turns the editor selection into
 * a line and column span and finds the review and repository the comment belongs to, asking the
 * user when the file sits outside the active review. Finally it stamps the comment with a revision
 * and relative path, stores its position through PositionResolver, adds it to the change context
 * and raises review and comment events. failReason is updated before each stage, so an exception
 * is rethrown naming the last stage reached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Windows;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Devart.Common;
using Devart.ReviewAssistant;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;
using Devart.ReviewAssistant.View;
using Devart.ReviewAssistant.VersionControl;
using Devart.Common.IoC;

/// <summary>
/// A action for adding a comments.
/// </summary>
internal sealed class AddCommentAtCursorAction : AddCommentToCodeLineAction, IAction, IVisibleAction
{
    private readonly IServiceProvider _serviceProvider;

    public AddCommentAtCursorAction( IServiceProvider serviceProvider )
    {
        this._serviceProvider = serviceProvider;
    }

    /// <summary>
    /// The command is shown only while the active editor view has a document whose file exists on
    /// disk.
    /// </summary>
    public bool Visible
    {
        get
        {
            return IsCurrentDocumentInSolution();
        }
    }

    /// <summary>
    /// True only when the active WPF view yields a text document and that document's path exists on
    /// disk; a view without a document, or a path pointing to no existing file, gives false.
    /// </summary>
    private bool IsCurrentDocumentInSolution()
    {
        ITextDocument document = VsDocumentUtils.GetDocumentFromWpfView( OpenDocumentTracker.GetInstance().GetActiveView() );
        return document != null && File.Exists( document.FilePath );
    }

    /// <inheritdoc />
    protected override bool GetEnabledInternal()
    {
        // The base checks and the on-disk document check must both pass; the base result is
        // checked first, so the document lookup is skipped when the base check already fails.
        if( !base.GetEnabledInternal() )
        {
            return false;
        }

        return IsCurrentDocumentInSolution();
    }

    /// <inheritdoc />
    protected override bool PerformActionInternal( params object[] args )
    {
        // This call sits outside the try block, so anything it throws is not wrapped with a
        // failReason.
        Updater.CheckUpdate();

        string currentFilePath;
        bool isRevision = false;
        string filePath = string.Empty;
        bool suppressMessages = false;
        // A leading bool marks a revision comment. With exactly two arguments the second is taken
        // as the file path; with one bool alone, or more than two arguments, suppressMessages is
        // set instead. Without a leading bool the comment is for the active editor.
        if( args.Length >= 1 && args[ 0 ] is bool )
        {
            isRevision = ( bool )args[ 0 ];
            if( args.Length == 2 )
            {
                filePath = args[ 1 ] as string;
            }
            else
            {
                suppressMessages = true;
            }
        }
        // failReason is reassigned before each later stage, and the catch block reports its last
        // value.
        string failReason = ResourceStringLoader.DecodeString( -128137695 );
        ITextDocument document = null;
        try
        {
            IWpfTextView wpfView = OpenDocumentTracker.GetInstance().GetActiveView();
            // Outside revision mode an editor view is required; in revision mode the path comes
            // from the arguments and the view may be absent.
            if( !isRevision && wpfView == null )
                return false;

            document = VsDocumentUtils.GetDocumentFromWpfView( wpfView );
            if( !isRevision )
            {
                if( document == null )
                {
                    return false;
                }
                // For editor comments the document's own path replaces any path from the
                // arguments.
                filePath = document.FilePath;
            }

            BoardViewModel boardViewModel = GlobalServiceProvider.GetService<BoardViewModel>();
            if( boardViewModel != null )
            {
                CommentParent activeParent = boardViewModel.ReviewsViewModel.Review;
                // Unsaved changes in the review shown on the board are applied first; if Apply
                // fails, no comment is created.
                if( activeParent != null && activeParent.IsDirty )
                {
                    if( !activeParent.Apply( false ) )
                    {
                        return false;
                    }
                }
            }

            // The comments view model is passed only when the board service exists; otherwise null
            // is passed.
            if( !AddCommentActionBase.CheckUserAndAddedItems( boardViewModel != null ? boardViewModel.CommentsViewModel : null ) )
            {
                return false;
            }

            IList< Project > projects = null;
            Review currentReview = ViewOptions.Instance.FilterOptions.CommentParentId.Review;
            bool isFileInCurrentReview = false;
            // With a review active in the view filter, the file counts as part of it only if the
            // repository resolved for the file in that review's project is one of the review's
            // repositories; that repository's project then becomes the only candidate.
            if( currentReview != null )
            {
                FileItemPath currentFileItemPath = FileItemPathService.Instance.GetFileItemPath( currentReview.Project, filePath, false );
                if( currentFileItemPath != null )
                {
                    foreach( ReviewRepository reviewRepository in currentReview.Repositories )
                    {
                        if( reviewRepository.RepositoryId == currentFileItemPath.Repository.Id )
                        {
                            isFileInCurrentReview = true;
                            break;
                        }
                    }
                }

                if( isFileInCurrentReview )
                {
                    projects = new List< Project >() { currentFileItemPath.Repository.Project };
                }
            }

            // A project qualifies when it resolves the file to a path whose repository belongs to
            // that same project, not to another project's repository.
            Func< Project, bool > fileIncludedInProjectFilter = project =>
            {
                FileItemPath projectFileItemPath = FileItemPathService.Instance.GetFileItemPath( project, filePath, false );
                return projectFileItemPath != null && projectFileItemPath.Repository.Project.Id == project.Id;
            };

            if( !isFileInCurrentReview )
            {
                // Otherwise every active project returned by AccessHelper that passes the filter
                // is a candidate.
                projects = AccessHelper.AllActiveProjects( fileIncludedInProjectFilter );
            }

            // With no candidate, a project that would contain the file is looked up, ignoring
            // access, only to choose the error text. A Specified project filter tries just that
            // project; otherwise the first stored project that matches is used. No match gives one
            // message, and a match the user cannot access gives another naming the project. Either
            // way an error is shown and the action stops.
            if( projects != null && projects.Count == 0 )
            {
                ProjectFilter filter = ReviewAssistantOptions.Instance.FilterOptions.ProjectFilter;
                Project specifiedProject = null;
                if( filter.FilterType == ProjectFilterType.Specified )
                {
                    Project project = Storage.Instance.Projects.GetItemById( filter.ProjectId );
                    if( fileIncludedInProjectFilter( project ) )
                    {
                        specifiedProject = project;
                    }
                }
                else
                {
                    foreach( Project project in Storage.Instance.Projects.Items )
                    {
                        if( fileIncludedInProjectFilter( project ) )
                        {
                            specifiedProject = project;
                            break;
                        }
                    }
                }

                string message = string.Empty;
                if( specifiedProject == null )
                {
                    message = ResourceStringLoader.DecodeString( -128136760 );
                }
                else if( !AccessHelper.HasAccess(specifiedProject.Id))
                {
                    message = string.Format( ResourceStringLoader.DecodeString( -128136788 ), specifiedProject.Name );
                }

                MessageWindow.Show( ResourceStringLoader.DecodeString( -128136833 ), MessageIconType.Error, message );
                return false;
            }

            // The selector chooses among the candidates; a null result ends the action without a
            // comment.
            Project selectedProject = ProjectSelector.SelectCurrentProject( projects, ResourceStringLoader.DecodeString( -128136942 ) );
            if( selectedProject == null )
            {
                return false;
            }

            // The path is resolved again against the chosen project; this result supplies the
            // review, repository, revision and relative path used below.
            FileItemPath fileItemPath = FileItemPathService.Instance.GetFileItemPath( selectedProject, filePath, false );
            failReason = ResourceStringLoader.DecodeString( -128136956 );
            // When messages are suppressed, the file is opened with the caret at its start.
            if( suppressMessages )
            {
                VSFileHelper.NavigateTo( filePath, new TextPosition( 0, 0 ) );
            }

            TextSpan commentSelectedTextSpan = null;
            string[] textArrayFromSnapshot = null;
            // A revision comment has no editor text, so its span is the zero position and the
            // snapshot text is empty.
            if( isRevision )
            {
                commentSelectedTextSpan = new TextSpan( new TextPosition( 0, 0 ), new TextPosition( 0, 0 ) );
                textArrayFromSnapshot = new string[ 0 ];
            }
            else
            {
                textArrayFromSnapshot = VsDocumentUtils.GetTextArrayFromSnapshot( wpfView.TextSnapshot );
                if( wpfView.Selection != null )
                {
                    // Absolute buffer offsets of the selection ends become line numbers and
                    // in-line columns, each column capped at its line's length. Example: start
                    // offset 105 on a line beginning at offset 100 gives column 5.
                    var start = wpfView.Selection.Start.Position.Position;
                    ITextSnapshotLine startLine = wpfView.TextSnapshot.GetLineFromPosition( start );
                    int positionStartLine = startLine.LineNumber;
                    int _startCharPosition = Math.Min( startLine.Length, start - startLine.Start.Position );


                    var end = wpfView.Selection.End.Position.Position;
                    ITextSnapshotLine endLine = wpfView.TextSnapshot.GetLineFromPosition( end );
                    int positionEndLine = endLine.LineNumber;
                    int _endCharPosition = Math.Min( endLine.Length, end - endLine.Start.Position );

                    // A multi-line selection ending at column 0 of a line is pulled back to the
                    // end of the previous line, so the line it ends on is not included.
                    if( _endCharPosition == 0 && positionStartLine != positionEndLine )
                    {
                        positionEndLine--;
                        endLine = wpfView.TextSnapshot.GetLineFromLineNumber( positionEndLine );
                        _endCharPosition = textArrayFromSnapshot[ positionEndLine ].Length;
                    }
                    // An empty selection (a bare caret) widens to the whole line, starting at its
                    // first non-whitespace character, or at column 0 when the line is blank or all
                    // whitespace. Example: a caret anywhere in "    foo();" (length 10) gives
                    // start 4 and end 10.
                    if( positionStartLine == positionEndLine && _startCharPosition == _endCharPosition )
                    {
                        int numberBeginningWhitespaces = PositionResolver.GetNumberWhiteSpace( textArrayFromSnapshot[ positionStartLine ] );
                        if( numberBeginningWhitespaces < endLine.Length )
                            _startCharPosition = numberBeginningWhitespaces;
                        else
                            _startCharPosition = 0;
                        _endCharPosition = endLine.Length;
                    }

                    // The end column is reduced by one so it indexes the last covered character;
                    // in the example above the span becomes (4, 9). A column of 0 is kept.
                    if( _endCharPosition > 0 )
                    {
                        _endCharPosition--;
                    }

                    commentSelectedTextSpan =
                        new TextSpan(
                            new TextPosition( positionStartLine, _startCharPosition ),
                            new TextPosition( positionEndLine, _endCharPosition ) );
                }

                // Editor comments need a selection; when the view has none, an error is shown and
                // nothing is created.
                if( commentSelectedTextSpan == null )
                {
                    MessageWindow.Show( ResourceStringLoader.DecodeString( -128136911 ), MessageIconType.Error );
                    return false;
                }
            }

            // Start from the review and repository the chosen project resolves. If no review came
            // back but the view filter points at a review, the code below tries to attach the file
            // to that review.
            Review review = fileItemPath.Review;
            Repository repository = fileItemPath.Repository;
            Review comment = null;
            if( ViewOptions.Instance.FilterOptions.CommentParentId.Type == CommentParentType.Review )
            {
                comment = ViewOptions.Instance.FilterOptions.CommentParentId.Review;
            }
            //check if document from another review be opened
            if( review == null && comment != null )
            {
                // The file's canonical absolute path (the resolved path, else the raw one) is
                // compared against each review repository's working directory.
                string currentFile = PathHelper.GetCanonicalFilePath( string.IsNullOrEmpty( fileItemPath.AbsoluteFilePath ) ? filePath : fileItemPath.AbsoluteFilePath, true );
                failReason = ResourceStringLoader.DecodeString( -128136973 );
                // length holds the longest working directory matched so far, so among nested
                // directories the deepest one wins.
                int length = -1;
                foreach( ReviewRepository reviewRepository in comment.Repositories )
                {
                    currentFilePath = reviewRepository.Repository.WorkingDirectory ?? string.Empty;
                    failReason = ResourceStringLoader.DecodeString( -128137065 );
                    foreach( ReviewEdition reviewEdition in reviewRepository.Editions )
                    {
                        // An edition without listed files claims any file under the repository's
                        // working directory, keeping the longest matching directory. Example:
                        // working directories C:\src (6 chars) and C:\src\app (10 chars) both
                        // contain the file, so the second wins.
                        if( reviewEdition.FileItems.Count == 0 )
                        {
                            failReason = ResourceStringLoader.DecodeString( -128137088 );
                            if( PathHelper.IsPathInDirectory( currentFile, currentFilePath ) )
                            {
                                if( currentFilePath.Length > length )
                                {
                                    review = comment;
                                    repository = reviewRepository.Repository;
                                    length = currentFilePath.Length;
                                }
                            }
                        }
                        else
                        {
                            // An edition with listed files claims the file only when a listed
                            // path, made absolute against the working directory, equals the file's
                            // canonical path; such a match replaces any earlier one whatever its
                            // directory length.
                            if( !string.IsNullOrEmpty( currentFilePath ) )
                            {
                                foreach( FileItem fileItem in reviewEdition.FileItems )
                                {
                                    failReason = ResourceStringLoader.DecodeString( -128137041 );
                                    if( PathHelper.GetCanonicalFilePath( PathHelper.GetAbsolutePath( currentFilePath, fileItem.RelativePath ), true ) == currentFile )
                                    {
                                        review = comment;
                                        repository = reviewRepository.Repository;
                                        length = currentFilePath.Length;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                // Still unmatched: reuse an earlier Yes answer for this file and review recorded
                // in DocumentObserverHost, or else ask the user.
                if( review == null )
                {
                    failReason = ResourceStringLoader.DecodeString( -128137126 );
                    if( DocumentObserverHost.GetInstance().IsObserved( filePath, comment.Id ) )
                    {
                        //if user already select current review
                        review = comment;
                    }
                    else
                    {
                        failReason = ResourceStringLoader.DecodeString( -128137149 );
                        MessageBoxResult messageBoxResult = MessageWindow.ShowPromptYesNoCancel( ResourceStringLoader.DecodeString( -128137103 ), string.Format( ResourceStringLoader.DecodeString( -128137166 ), TextHelper.GetBriefText( comment.Title, 40 ) ) );

                        if( messageBoxResult == MessageBoxResult.Cancel )
                        {
                            // user canceled action
                            return false;
                        }
                        else if( messageBoxResult == MessageBoxResult.Yes )
                        {
                            // Yes records the file and review pair, so later comments on this file
                            // skip the prompt.
                            DocumentObserverHost.GetInstance().Observe( filePath, comment.Id );
                            review = comment;
                        }
                        else
                        {
                            // No keeps the comment outside the review and points the view filter
                            // at the chosen project.
                            failReason = ResourceStringLoader.DecodeString( -128136346 );
                            ViewOptions.Instance.FilterOptions.CommentParentId = new CommentParentId( selectedProject );
                        }
                    }
                }
            }
            // Without a review, the view filter is pointed at the chosen project instead of a
            // review.
            if( review == null )
            {
                ViewOptions.Instance.FilterOptions.CommentParentId = new CommentParentId( selectedProject );
            }
            failReason = ResourceStringLoader.DecodeString( -128136427 );

            // review may be null here; a null result from CreateComment ends the action.
            Comment newComment = AddCommentActionBase.CreateComment( review, repository );

            if( newComment == null )
            {
                return false;
            }
            
            // Assigning comment to exact revision
            if( !string.IsNullOrEmpty( fileItemPath.RevisionId ) )
            {
                newComment.Revision = fileItemPath.RevisionId;
            }
            else
            {
                // Without a stored revision, the version control connection is asked for the
                // file's current revision. A failed query stops the action, while a missing
                // connection or an empty revision leaves the comment without one.
                using( VCConnection connection = VCConnectionFactory.CreateConnection( repository ) )
                {
                    if( connection != null )
                    {
                        VCOperationResult< string > getCurrentRevisionResult = connection.GetCurrentRevision( fileItemPath.AbsoluteFilePath );
                        if( getCurrentRevisionResult.ResultType != VCOperationResultType.Success )
                        {
                            return false;
                        }

                        if( !string.IsNullOrEmpty( getCurrentRevisionResult.Value ) )
                        {
                            newComment.Revision = getCurrentRevisionResult.Value;
                        }
                    }
                }
            }

            // The relative path is copied when a repository was resolved or a relative path
            // exists.
            if( fileItemPath.Repository != null || !string.IsNullOrEmpty( fileItemPath.RelativePath ) )
            {
                newComment.RelativePath = fileItemPath.RelativePath;
            }

            // PositionResolver takes spans keyed by comment id together with the snapshot text;
            // only the new comment's span is passed here.
            var textSpans = new Dictionary<Guid, TextSpan>();
            textSpans[ newComment.Id ] = commentSelectedTextSpan;
            failReason = ResourceStringLoader.DecodeString( -128136386 );
            PositionResolver.Instance.SetCommentPositions( fileItemPath, textArrayFromSnapshot,
                textSpans );

            failReason = ResourceStringLoader.DecodeString( -128136406 );

            // The comment is added to the change context before GuessAssignee runs on it and
            // before any event is raised.
            ChangeContexts.Comments.AddItem( newComment );
            GuessAssignee( newComment, fileItemPath.RelativePath );

            failReason = ResourceStringLoader.DecodeString( -128136483 );
            // The review event is raised first, and only when the comment has a review; the
            // comment event follows in every case.
            if( newComment.Review != null )
            {
                EventAggregator.Instance.ToReview( newComment.Review );
            }
            EventAggregator.Instance.ToComment( newComment );

            return true;
        }
        catch( Exception exception )
        {
            // Any failure is rethrown as InvalidOperationException carrying failReason, plus the
            // file's extension and editor type when a path is known; the original exception is
            // kept as the inner one.
            string exceptionMessage = string.Format( ResourceStringLoader.DecodeString( -128136500 ), failReason );
            if( !string.IsNullOrEmpty( filePath ) )
            {
                exceptionMessage = string.Format( ResourceStringLoader.DecodeString( -128136550 ), GetFileExtensionAndViewGuid( filePath ), failReason );
            }
            throw new InvalidOperationException( exceptionMessage, exception );
        }
    }

    /// <summary>
    /// Gets the file extension and view GUID by file path.
    /// </summary>
    /// <param name="filePath"> Path to the file. </param>
    /// <returns>FileExtension:ViewGuid string.</returns>
    private static string GetFileExtensionAndViewGuid( string filePath )
    {
        // The extension comes from the path, and the editor type GUID only when the file has an
        // open document frame.
        string extension = null;
        string guidString = null;
        if( !string.IsNullOrEmpty( filePath ) )
        {
            extension = Path.GetExtension( filePath );

            IVsWindowFrame documentFrame = VsDocumentUtils.GetDocumentFrame( filePath );
            if( documentFrame != null )
            {
                guidString = VsDocumentUtils.GetDocumentEditorTypeGuid( documentFrame ).ToString();
            }
        }

        // Both values give the combined format, one value alone is returned as it is, and neither
        // gives a fixed fallback text. Example: ".cs" with no open frame returns ".cs".
        if( !string.IsNullOrEmpty( extension ) )
        {
            if( !string.IsNullOrEmpty( guidString ) )
            {
                return string.Format( CultureInfo.InvariantCulture, ResourceStringLoader.DecodeString( -128136522 ), extension, guidString );
            }

            return extension;
        }
        else if( !string.IsNullOrEmpty( guidString ) )
        {
            return guidString;
        }

        return ResourceStringLoader.DecodeString( -128136535 );
    }
}
