using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Formatting;
using Microsoft.VisualStudio.Text.Projection;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Resources;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant
{
  public class MarkersManager : IVsRunningDocTableEvents, IVsRunningDocTableEvents2, IVsRunningDocTableEvents3
  {
    private readonly IWpfTextView view;
    private readonly IAdornmentLayer adornmentLayer;

    private readonly List<CommentsMarker> markers;
    private readonly UndoManager undoManager;

    private ITextDocument document;
    private int shift;
    private Dictionary<Guid, TextSpan> commentsPositions;
    private string filePath;
    private int suspended;
    private uint documentCookie;
    private IVsRunningDocumentTable runningDocumentTable;
    private bool commentsLoaded;
    private FileItemPath fileItemPath;
    private Guid projectId;
    private volatile Thread thread;

    /// <summary>
    /// Initializes a new instance of the <see cref="MarkersManager"/> class.
    /// </summary>
    public MarkersManager(IServiceProvider serviceProvider, IWpfTextView view)
    {
      if (serviceProvider == null)
        throw new ArgumentNullException("serviceProvider");

      if (view == null)
        throw new ArgumentNullException("view");

      this.view = view;
      this.adornmentLayer = this.view.GetAdornmentLayer(Constants.RocketsKey);

      this.markers = new List<CommentsMarker>();
      this.suspended = 0;

      this.document = VsDocumentUtils.GetDocumentFromWpfView(view);
      this.filePath = this.GetFilePath();
      this.undoManager = new UndoManager();
      this.commentsPositions = new Dictionary<Guid, TextSpan>();
            
      this.View.ViewportHeightChanged += OnViewportHeightChanged;
      this.View.ViewportWidthChanged += OnViewportHeightChanged;
      this.View.Closed += OnViewClosed;
      this.View.LayoutChanged += OnLayoutChanged;
      this.View.TextBuffer.Changed += OnTextBufferChanged;
      this.View.GotAggregateFocus += OnGotAggregateFocus;

      OpenDocumentTracker.GetInstance().RegisterView(this.GetFilePath(), this.View);

      this.runningDocumentTable = (IVsRunningDocumentTable)serviceProvider.GetService(typeof(SVsRunningDocumentTable));
      ErrorHandler.ThrowOnFailure(this.runningDocumentTable.AdviseRunningDocTableEvents(this, out this.documentCookie));

      Storage.Instance.Comments.Changed.AddHandler(this, this.OnStorageCommentsChanged);
      Storage.Instance.Updated.AddHandler(this, this.OnStorageUpdated);
      EventAggregator.Instance.NavigateToEditor += this.OnNavigateToEditor;
      Storage.Instance.CurrentProjectChanged += OnCurrentProjectChanged;

      this.RefreshMarkers();
    }

    /// <summary>
    /// Gets the instance of wpf text view
    /// </summary>
    private IWpfTextView View
    {
      get
      {
        return this.view;
      }
    }

    /// <summary>
    /// Gets the instance of adornment layer
    /// </summary>
    private IAdornmentLayer AdornmentLayer
    {
      get
      {
        return this.adornmentLayer;
      }
    }

    /// <summary>
    /// Gets the instance of <see cref="ITextDocument"/> 
    /// </summary>
    private ITextDocument Document
    {
      get
      {
        return this.document;
      }
    }

    /// <summary>
    /// Gets the list of comments markers
    /// </summary>
    private List<CommentsMarker> Markers
    {
      get
      {
        return this.markers;
      }
    }

    /// <summary>
    /// Returns the full path to the currently open file
    /// </summary>
    private string GetFilePath()
    {
      if (this.Document == null)
        return string.Empty;

      return this.Document.FilePath;
    }

    /// <summary>
    /// Gets a value indicating whether loaded comments
    /// </summary>
    private bool IsRefreshing
    {
      get
      {
        return this.suspended != 0;
      }
    }

    /// <summary>
    /// Gets a list comments
    /// </summary>
    private IList<Comment> GetComments()
    {
      List<Comment> result = new List<Comment>();

      foreach (KeyValuePair<Guid, TextSpan> position in this.commentsPositions)
      {
        Comment comment = Storage.Instance.Comments.GetItemById(position.Key);
        if (comment != null)
          result.Add(comment);
      }

      return result;
    }

    /// <summary>
    /// Gets a dictionary of comments by id.
    /// </summary>
    /// <returns>Returns a dictionary of comments by id.</returns>
    private IDictionary<Guid, Comment> GetCommentsDictionary()
    {
      var result = new Dictionary<Guid, Comment>();
      foreach (KeyValuePair<Guid, TextSpan> position in this.commentsPositions)
      {
        Comment comment = Storage.Instance.Comments.GetItemById(position.Key);
        if (comment != null)
          result.Add(position.Key, comment);
      }

      return result;
    }

    /// <summary>
    /// Gets a file item path
    /// </summary>
    private FileItemPath GetFileItemPath()
    {
      if (commentsLoaded)
        return this.fileItemPath;

      this.commentsLoaded = true;
      this.fileItemPath = FileItemPathService.Instance.GetFileItemPath(this.projectId, this.GetFilePath(), true);
      if (this.fileItemPath != null)
        this.projectId = this.fileItemPath.Repository.ProjectId;
      return this.fileItemPath;
    }

    /// <summary>
    /// Called after saving the document.
    /// </summary>
    public int OnAfterSave(uint docCookie)
    {
      string path = this.GetFilePathFromDocCookie(docCookie);
      if (string.IsNullOrEmpty(path) || path != this.GetFilePath())
        return VSConstants.S_OK;

      if (this.filePath != this.GetFilePath())
      {
        OpenDocumentTracker.GetInstance().UnregisterView(this.filePath);

        OpenDocumentTracker.GetInstance().RegisterView(this.GetFilePath(), this.View);
        this.filePath = this.GetFilePath();
        this.commentsLoaded = false;
        this.RefreshMarkers();
      }
      else if (this.GetFileItemPath() != null)
      {
        PositionResolver.Instance.SetCommentPositions(this.GetFileItemPath(), VsDocumentUtils.GetTextArrayFromSnapshot(this.View.TextSnapshot), this.commentsPositions);
      }

      return VSConstants.S_OK;
    }

    /// <summary>
    /// Gets comment tag border style.
    /// </summary>
    /// <param name="comment">The comment.</param>
    /// <returns>Returns the style of the comment tag.</returns>
    public string GetCommentTagBorderStyle(Comment comment)
    {
      if (comment.HasDefect && comment.Status == CommentStatus.Open)
        return Const.CommentTagHasDefectBorderStyle;

      if (comment.Status == CommentStatus.Closed)
        return Const.CommentTagClosedBorderStyle;

      return Const.CommentTagNormalBorderStyle;
    }

    /// <summary>
    /// Called after the attribute of the document changes.
    /// </summary>
    public int OnAfterAttributeChange(uint docCookie, uint grfAttribs)
    {
      return VSConstants.S_OK;
    }

    /// <summary>
    /// Called after the attributes on a document change.
    /// </summary>
    public int OnAfterAttributeChangeEx(uint docCookie, uint grfAttribs, IVsHierarchy pHierOld, uint itemidOld, string pszMkDocumentOld, IVsHierarchy pHierNew, uint itemidNew, string pszMkDocumentNew)
    {
      return VSConstants.S_OK;
    }

    /// <summary>
    /// Called after the document has been hidden in the document window.
    /// </summary>
    public int OnAfterDocumentWindowHide(uint docCookie, IVsWindowFrame pFrame)
    {
      return VSConstants.S_OK;
    }

    /// <summary>
    /// Called after the first document lock occurs for the specified document.
    /// </summary>
    public int OnAfterFirstDocumentLock(uint docCookie, uint dwRDTLockType, uint dwReadLocksRemaining, uint dwEditLocksRemaining)
    {
      return VSConstants.S_OK;
    }

    /// <summary>
    /// Called before a document window is displayed for the first time.
    /// </summary>
    public int OnBeforeDocumentWindowShow(uint docCookie, int fFirstShow, IVsWindowFrame pFrame)
    {
      return VSConstants.S_OK;
    }

    /// <summary>
    /// Called before the last lock on the document is released.
    /// </summary>
    public int OnBeforeLastDocumentUnlock(uint docCookie, uint dwRDTLockType, uint dwReadLocksRemaining, uint dwEditLocksRemaining)
    {
      return VSConstants.S_OK;
    }

    /// <summary>
    /// Called before saving the document.
    /// </summary>
    public int OnBeforeSave(uint docCookie)
    {
      return VSConstants.S_OK;
    }

    /// <summary>
    /// Blinks highlighted text by a comment.
    /// </summary>
    /// <param name="commentId">The comment ID.</param>
    internal void RefreshComment(Guid commentId)
    {
      HighlightComment(commentId, true);
    }

    /// <summary>
    /// Blinks highlighted text by a comment.
    /// </summary>
    /// <param name="commentId">The comment ID.</param>
    /// <param name="checkCache">Determines whether the highlight is removed after a short delay.</param>
    internal void HighlightComment(Guid commentId, bool checkCache)
    {
      Comment comment = Storage.Instance.Comments.GetItemById(commentId);
      if (comment == null)
        return;

      if (this.IsProjectedBuffer())
        return;

      string style = this.GetCommentTagBorderStyle(comment);
      TextSpan hightlightSpan = this.GetSpan(commentId);

      var tagger = TextHighlightTaggerProvider.FindHighlighter(this.view);
      if (tagger != null)
      {
        tagger.HighlightSpan(hightlightSpan, style);
        if (checkCache && thread == null)
        {
          thread = new Thread(delegate()
            {
              try
              {
                Thread.Sleep(3000);
                tagger.RemoveAllTags();
              }
              catch (Exception exception)
              {
                Tracer.WriteException(exception);
              }
              finally
              {
                thread = null;
              }
            });
          thread.IsBackground = true;
          thread.Start();
        }
      }
    }

    /// <summary>
    /// Stops blinking highlighted text.
    /// </summary>
    internal void ClearHighlight()
    {
      TextHighlightBorderTager tagger = TextHighlightTaggerProvider.FindHighlighter(this.view);
      if (tagger != null)
        tagger.RemoveAllTags();
    }

    /// <summary>
    /// Highlights the text of the comment under the mouse in a marker (MarkerUICompound, MarkerUIItem).
    /// </summary>
    internal void SetSelectedComment(Guid commentId, bool checkCache)
    {
      HighlightComment(commentId, checkCache);
    }

    /// <summary>
    /// Removes the highlight set by <see cref="SetSelectedComment"/>.
    /// </summary>
    internal void ClearSelectedComment()
    {
      ClearHighlight();
    }

    /// <summary>
    /// Gets the position of the comment in the document.
    /// </summary>
    /// <param name="commentId">The comment ID.</param>
    /// <returns>Returns the position of the comment in the document.</returns>
    internal TextSpan GetSpan(Guid commentId)
    {
      TextSpan result;
      return this.commentsPositions.TryGetValue(commentId, out result) ? result : new TextSpan(0);
    }

    /// <summary>
    /// Sets the position of the comment in the document.
    /// </summary>
    /// <param name="commentId">The comment ID.</param>
    /// <param name="span">The text span.</param>
    internal void SetSpan(Guid commentId, TextSpan span)
    {
      if (this.commentsPositions.ContainsKey(commentId))
        this.commentsPositions[commentId] = span;
    }

    /// <summary>
    /// Determines whether a text buffer is projected.
    /// </summary>
    private bool IsProjectedBuffer()
    {
      var projectionBuffer = this.View.TextBuffer as IProjectionBuffer;
      return projectionBuffer != null && projectionBuffer.SourceBuffers.Count > 1 &&
        projectionBuffer.SourceBuffers[0].ContentType == projectionBuffer.SourceBuffers[1].ContentType &&
        IsProjectedDiffView();
    }

    /// <summary>
    /// Has focus, notify received.
    /// </summary>
    private void OnGotAggregateFocus(object sender, EventArgs e)
    {
      OpenDocumentTracker.GetInstance().SetActiveView(this.View, true);
    }

    private bool IsProjectedDiffView()
    {
      if (this.View.Properties != null)
        foreach (var item in this.View.Properties.PropertyList)
        {
          if (item.Key != null && item.Key.ToString().Contains("DiffBuffer"))
            return true;
        }

      return false;
    }

    /// <summary>
    /// Called when the current project has changed.
    /// </summary>
    private void OnCurrentProjectChanged(object sender, EventArgs e)
    {
      this.commentsLoaded = false;
      var currentProject = Storage.Instance.CurrentProject;
      if (currentProject != null)
        this.projectId = currentProject.Id;
      this.RefreshMarkers();
    }

    private void IncrementLockUpdate()
    {
      this.suspended++;
    }

    private void DecrementLockUpdate()
    {
      this.suspended--;
      if (!this.IsRefreshing)
        this.RefreshLayout();
    }

    private void RefreshMarkers()
    {
      RefreshMarkers(this.View.TextSnapshot, null);
    }

    /// <summary>
    /// Loads a list of comments.
    /// </summary>
    private void RefreshMarkers(ITextSnapshot shapshot, ITextSnapshot previousShapshot)
    {
      this.LoadCommentsPositions(VsDocumentUtils.GetTextArrayFromSnapshot(shapshot), previousShapshot == null);
      if (string.IsNullOrEmpty(this.GetFilePath()))
        return;

      this.IncrementLockUpdate();
      try
      {
        this.DeletePositionMarker();
        var items = new List<CommentCacheItem>();
        foreach (var comment in this.GetComments())
        {
          this.CreateMarker(comment);
          items.Add(new CommentCacheItem(comment.Id, this.GetSpan(comment.Id)));
        }
        this.undoManager.Cache[shapshot.Version.ReiteratedVersionNumber] = items;
      }
      finally
      {
        this.DecrementLockUpdate();
      }
    }

    /// <summary>
    /// Updates the adornment layer of the corner markers of comments in the view.
    /// </summary>
    private void LayoutCommentMarkers()
    {
      if (this.IsRefreshing || this.View == null || this.AdornmentLayer == null)
        return;

      this.AdornmentLayer.RemoveAllAdornments();

      if (this.Document == null || this.View.TextSnapshot == null || this.View.TextViewLines == null)
        return;

      this.shift = 2;

      if (this.Markers.Count == 0)
        return;

      // Uses a dictionary list of markers by line numbers
      Dictionary<int, List<CommentsMarker>> dictionary = new Dictionary<int, List<CommentsMarker>>();

      ITextViewLine firstLine = null;
      ITextViewLine lastLine = null;
      try
      {
        firstLine = this.View.TextViewLines.FirstVisibleLine;
        lastLine = this.View.TextViewLines.LastVisibleLine;
      }
      catch (ObjectDisposedException)
      {
      }

      if (firstLine == null || lastLine == null)
        return;

      foreach (var marker in this.Markers)
      {
        List<CommentsMarker> markerList;
        if (!dictionary.TryGetValue(marker.GetLineIndex(), out markerList))
        {
          markerList = new List<CommentsMarker>();
          dictionary.Add(marker.GetLineIndex(), markerList);
        }
        markerList.Add(marker);
      }

      if (VsDocumentUtils.IsCodeCompareParentFrame(VsDocumentUtils.GetDocumentFrame(this.document.FilePath)))
        this.shift = 14;

      int startLineNumber = this.View.TextSnapshot.GetLineNumberFromPosition(firstLine.Start);

      if (startLineNumber >= 0)
      {
        for (int j = 0; j < this.View.TextViewLines.Count; j++)
        {
          ITextViewLine line = this.View.TextViewLines[j];
          int num = this.View.TextSnapshot.GetLineNumberFromPosition(line.Start.Position);
          List<CommentsMarker> list;
          if (dictionary.TryGetValue(num, out list))
          {
            // Renders comments markers on the wpf text view
            foreach (CommentsMarker marker3 in list)
              this.LayoutCommentMarker(marker3, line);

            // If found all the markers we break the loop
            dictionary.Remove(num);
            if (dictionary.Count == 0)
              break;
          }

          // We don't need to search beyond the end of the visible portion of markers
          if (line == lastLine)
            break;
        }
      }
    }

    /// <summary>
    /// Determines positions of the comments in the document.
    /// </summary>
    /// <param name="fileData">A list of rows document.</param>
    /// <param name="recalculate">Recalculate the position (for internal use)</param>
    private void LoadCommentsPositions(string[] fileData, bool recalculate)
    {
      if (GetFileItemPath() == null)
      {
        this.commentsPositions = new Dictionary<Guid, TextSpan>();
        return;
      }

      this.commentsPositions = PositionResolver.Instance.GetCommentsWithPositions(this.GetFileItemPath(), fileData, this.commentsPositions, recalculate);
    }

    /// <summary>
    /// Renders a comment marker in the wpf text view
    /// </summary>
    /// <param name="commentsMarker">The comments marker.</param>
    /// <param name="viewportLine">The viewport line.</param>
    private void LayoutCommentMarker(CommentsMarker commentsMarker, ITextViewLine viewportLine)
    {
      Canvas.SetLeft(commentsMarker.GetMarkerUI(), (this.View.ViewportRight - commentsMarker.GetMarkerUI().Width) - this.shift);
      Canvas.SetTop(commentsMarker.GetMarkerUI(), viewportLine.Top);
      this.AdornmentLayer.AddAdornment(AdornmentPositioningBehavior.ViewportRelative, null, commentsMarker, commentsMarker.GetMarkerUI(), null);
    }

    /// <summary>
    /// Creates a comment marker in the wpf text view
    /// </summary>
    /// <param name="comment">The comment.</param>
    private void CreateMarker(Comment comment)
    {
      if (comment == null)
        throw new ArgumentNullException("comment");

      if (comment.Status == CommentStatus.Closed)
      {
        var filterType = ViewOptions.Instance.FilterOptions.FilterType;
        if (filterType != DataFilterType.AllClosed && filterType != DataFilterType.RecentlyClosed && filterType != DataFilterType.MyClosed)
          return;
      }

      TextSpan span = this.GetSpan(comment.Id);
      if (span == null)
        return;

      int lineIndex = span.StartPosition.LineIndex;
      if (lineIndex < 0)
        return;

      foreach (var marker in this.Markers)
      {
        if (marker.GetLineIndex() == lineIndex)
        {
          marker.GetComments().Add(comment);
          marker.ResetMarkerUI();
          this.RefreshLayout();
          return;
        }
      }

      CommentsMarker newMarker = new CommentsMarker(this, this.View);
      newMarker.GetComments().Add(comment);
      this.Markers.Add(newMarker);

      this.RefreshLayout();
    }

    /// <summary>
    /// Deletes comments markers.
    /// </summary>
    private void DeletePositionMarker()
    {
      this.Markers.Clear();
      this.RefreshLayout();
    }

    /// <summary>
    /// Converts a given position in the snapshot to TextPosition
    /// </summary>
    /// <param name="snapshot">The snapshot.</param>
    /// <param name="position">The position.</param>
    /// <returns>Returns TextPosition</returns>
    private TextPosition GetTextPosition(ITextSnapshot snapshot, int position)
    {
      if (position > snapshot.Length)
        position = snapshot.Length;
      ITextSnapshotLine line = snapshot.GetLineFromPosition(position);
      int lineIndex = line.LineNumber;
      int column = position - line.Start.Position;
      if (column > line.Length)
      {
        if (line.LineNumber < snapshot.LineCount)
        {
          column = 0;
          lineIndex++;
        }
        else
        {
          column = line.Length;
        }
      }
      return new TextPosition(lineIndex, column);
    }

    /// <summary>
    /// Converts a given TextPosition to position in the snapshot
    /// </summary>
    /// <param name="snapshot">The snapshot.</param>
    /// <param name="position">The position.</param>
    /// <returns>Returns the position in the snapshot</returns>
    private int GetPositionInSnapshot(ITextSnapshot snapshot, TextPosition position)
    {
      int lineNumber = Math.Min(snapshot.LineCount - 1, position.LineIndex);
      ITextSnapshotLine line = snapshot.GetLineFromLineNumber(lineNumber);
      return line.Start.Position + Math.Min(position.ColumnIndex, line.Length);
    }

    /// <summary>
    /// Updates the positions of the comments through changes in the text view.
    /// </summary>
    /// <param name="commentIds">A list of comments.</param>
    /// <param name="snapshotChanges">Changes in the text view.</param>
    private void MakeChangesToNewComments(ICollection<Guid> commentIds, TextContentChangedEventArgs snapshotChanges)
    {
      // Processes all changes
      foreach (var change in snapshotChanges.Changes)
      {
        var position = change.OldPosition;
        int num = Math.Max(position, change.OldEnd - 1);
        var newEnd = Math.Max(position, change.NewEnd - 1);
        int num3 = change.Delta;

        foreach (var guid in commentIds)
        {
          var comment = GetSpan(guid);

          int startPosition = this.GetPositionInSnapshot(snapshotChanges.Before, comment.StartPosition); // Start of the comment
          int endPosition = this.GetPositionInSnapshot(snapshotChanges.Before, comment.EndPosition); // End of the comment
          if (endPosition < startPosition)
            endPosition = startPosition;

          if (num < startPosition || (num == startPosition && num3 > 0)) // Also checks whether the added before a line (Shift+Enter)
          {
            startPosition += num3;
            endPosition += num3;
          }
          else
          {
            if (position > endPosition + 1)
              continue;

            if (position <= startPosition)
            {
              if (num >= endPosition)
              {
                endPosition = Math.Min(endPosition, newEnd);
              }
              else
              {
                endPosition += num3;
              }
            }

            else if (num > endPosition + 1)
            {
              endPosition = Math.Min(endPosition, newEnd);
            }
            else
            {
              endPosition += num3;
            }

            startPosition = Math.Min(startPosition, endPosition);
          }

          TextPosition before = this.GetTextPosition(snapshotChanges.After, startPosition);
          TextPosition position5 = this.GetTextPosition(snapshotChanges.After, endPosition);
          if (position5 < before)
            before = position5;
          if (before != comment.StartPosition || position5 != comment.EndPosition)
            this.SetSpan(guid, new TextSpan(before, position5));
        }
      }
    }

    /// <summary>
    /// Updates the list of comments.
    /// </summary>
    private void UpdateComments(ICollection<Comment> comments)
    {
      this.IncrementLockUpdate();
      try
      {
        this.DeletePositionMarker();
        foreach (var comment in comments)
          this.CreateMarker(comment);
      }
      finally
      {
        this.DecrementLockUpdate();
      }
    }

    /// <summary>
    /// Called when changing the repository.
    /// </summary>
    private void OnStorageCommentsChanged(object sender, ItemChangesEventArgs<Comment> e)
    {
      if (e.HasChanges(ItemChangeType.Changed, ItemChangeType.Added, ItemChangeType.Removed))
      {
        this.RefreshMarkers();
        foreach (var item in e.Changes)
          if (item.ChangeType == ItemChangeType.Changed && this.commentsPositions.ContainsKey(item.Item.Id))
          {
            RefreshComment(item.Item.Id);
            return;
          }
      }
    }

    private string GetFilePathFromDocCookie(uint cookie)
    {
      uint flags, readLocks, editLocks, itemId;
      IVsHierarchy hierarchy;
      string filePath;
      IntPtr docData;

      var rdt = ErrorHandler.Succeeded(this.runningDocumentTable.GetDocumentInfo(cookie, out flags, out readLocks, out editLocks, out filePath, out hierarchy, out itemId, out docData));
      if (rdt)
      {
        try
        {
          return filePath;
        }
        finally
        {
          if (docData != IntPtr.Zero)
            Marshal.Release(docData);
        }
      }

      return null;
    }

    /// <summary>
    /// Called when the repository is updated.
    /// </summary>
    private void OnStorageUpdated(object sender, EventArgs e)
    {
      this.commentsLoaded = false;
      this.RefreshMarkers();
    }

    /// <summary>
    /// Called when the layout changes.
    /// </summary>
    private void OnLayoutChanged(object sender, TextViewLayoutChangedEventArgs e)
    {
      this.RefreshLayout();
    }

    /// <summary>
    /// Called when the visibility area changes.
    /// </summary>
    private void OnViewportHeightChanged(object sender, EventArgs e)
    {
      this.RefreshLayout();
    }

    /// <summary>
    /// Updates the layout of the comments markers, reporting failures.
    /// </summary>
    private void RefreshLayout()
    {
      this.ExecuteAction("LayoutCommentMarkers", this.LayoutCommentMarkers);
    }

    /// <summary>
    /// Performs an action in the plugin while the markers update is suspended.
    /// </summary>
    /// <param name="itemName">actions name</param>
    /// <param name="action">Executed action</param>
    private void HandleAction(string itemName, Action action)
    {
      this.IncrementLockUpdate();

      try
      {
        this.ExecuteAction(itemName, action);
      }
      finally
      {
        this.DecrementLockUpdate();
      }
    }

    /// <summary>
    /// Performs an action in the plugin.
    /// </summary>
    /// <param name="itemName">actions name</param>
    /// <param name="action">Executed action</param>
    private void ExecuteAction(string itemName, Action action)
    {
      try
      {
        action();
      }
      catch (Exception exception)
      {
        string extension = ".unknown";
        Guid editorTypeGuid = Guid.Empty;
        try
        {
          var frame = VsDocumentUtils.GetDocumentFrame(this.document.FilePath);
          extension = Path.GetExtension(this.document.FilePath);
          editorTypeGuid = VsDocumentUtils.GetDocumentEditorTypeGuid(frame);
        }
        catch
        {
          // silently fail
        }
        exception = new InvalidOperationException(string.Format("{0}:{1}", extension, editorTypeGuid), exception);
        IOperationFailedProvider failedProvider = GlobalServiceProvider.GetService<IOperationFailedProvider>();
        if (failedProvider != null)
        {
          failedProvider.HandleException(exception, itemName);
        }
        else
        {
          Tracer.WriteException(exception);
        }
      }
    }

    private void MakeChangeByUpdate(IDictionary<Guid, Comment> comments, TextContentChangedEventArgs snapshotChanges, IList<CommentCacheItem> items)
    {
      var updatedComments = new Dictionary<Guid, Comment>();
      var removedCommentIds = new List<Guid>();
      var updatedItems = new List<CommentCacheItem>();

      // restore positions of cached comments
      foreach (var item in items)
      {
        Comment comment;
        if (comments.TryGetValue(item.CommentId, out comment))
        {
          SetSpan(item.CommentId, item.Span);
          updatedComments.Add(comment.Id, comment);
        }
        else
        {
          updatedItems.Add(item); // items of comments that no longer exist
        }
      }

      // collect comments missing from the cache
      foreach (var item in comments)
      {
        if (!updatedComments.ContainsKey(item.Key))
          removedCommentIds.Add(item.Key);
      }

      foreach (var item in updatedItems)
      {
        items.Remove(item);
      }

      MakeChangesToNewComments(removedCommentIds, snapshotChanges); // set new position to comments missing from the cache

      foreach (var commentId in removedCommentIds)
      {
        var span = GetSpan(commentId);
        int count = snapshotChanges.After.LineCount;
        if (span.EndPosition.LineIndex >= count)
          span = new TextSpan(span.StartPosition, new TextPosition(count - 1, span.EndPosition.ColumnIndex));
        if (span.StartPosition > span.EndPosition)
          span = new TextSpan(span.EndPosition, span.EndPosition);
        items.Add(new CommentCacheItem(commentId, span)); // add their items
      }

      UpdateComments(comments.Values);
    }

    private void MakeChangeByReload(IDictionary<Guid, Comment> comments, TextContentChangedEventArgs snapshotChanges)
    {
      var mustReload = !(snapshotChanges.Changes.Count == 1);

      if (!mustReload)
      {
        // editing or pasting by rewriting
        var oldLength = snapshotChanges.Changes[0].OldLength;
        var beforeLength = snapshotChanges.Before.Length;
        mustReload = oldLength == beforeLength || (oldLength > 5 && oldLength > beforeLength * 2 / 3);
      }

      // rewriting in whole or large text areas
      if (mustReload)
      {
        this.RefreshMarkers(snapshotChanges.After, snapshotChanges.Before);
        return;
      }

      MakeChangesToNewComments(comments.Keys, snapshotChanges);

      var items = new List<CommentCacheItem>();

      foreach (var pair in comments)
      {
        items.Add(new CommentCacheItem(pair.Key, GetSpan(pair.Key)));
      }

      undoManager.Cache.Add(snapshotChanges.AfterVersion.ReiteratedVersionNumber, items);
      UpdateComments(comments.Values);
    }

    private void OnTextBufferChanged(object sender, TextContentChangedEventArgs e)
    {
      var oldComments = GetCommentsDictionary();

      this.HandleAction("OnTextBufferChanged", () =>
       {
         List<CommentCacheItem> items;
         undoManager.Cache.TryGetValue(e.AfterVersion.ReiteratedVersionNumber, out items);
         if (items != null)
         {
           MakeChangeByUpdate(oldComments, e, items);
         }
         else
         {
           MakeChangeByReload(oldComments, e);
         }
       });
    }

    /// <summary>
    /// Called when a window is closed.
    /// </summary>
    private void OnViewClosed(object sender, EventArgs e)
    {
      this.HandleAction("OnViewClosed", () =>
      {
        Storage.Instance.Comments.Changed.RemoveHandler(this, this.OnStorageCommentsChanged);
        Storage.Instance.Updated.RemoveHandler(this, this.OnStorageUpdated);

        if (this.documentCookie != 0)
        {
          ErrorHandler.ThrowOnFailure(runningDocumentTable.UnadviseRunningDocTableEvents(this.documentCookie));
        }

        this.View.Closed -= this.OnViewClosed;
        this.View.TextBuffer.Changed -= this.OnTextBufferChanged;

        this.View.ViewportHeightChanged -= OnViewportHeightChanged;
        this.View.ViewportWidthChanged -= OnViewportHeightChanged;
        this.View.LayoutChanged -= OnLayoutChanged;

        this.View.GotAggregateFocus -= OnGotAggregateFocus;

        OpenDocumentTracker.GetInstance().SetActiveView(this.View, false);

        EventAggregator.Instance.NavigateToEditor -= this.OnNavigateToEditor;
        Storage.Instance.CurrentProjectChanged -= OnCurrentProjectChanged;

        this.DeletePositionMarker();
        OpenDocumentTracker.GetInstance().UnregisterView(this.GetFilePath());
      });
    }

    private void OnNavigateToEditor(object sender, ParamEventArgs<CommentNavigationParams> e)
    {
      var commentId = e.Param.CommentId;
      var filePath = e.Param.FilePath;
      TextSpan span;
      if (PathHelper.PathsAreEqual(filePath, this.GetFilePath()) && commentsPositions.TryGetValue(commentId, out span))
      {
        VSFileHelper.NavigateTo(filePath, span.StartPosition);
        RefreshComment(commentId);
      }
    }
  }
}
