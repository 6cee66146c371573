/*
 * Tracks editor views by canonical file path along with the active view, and opens or focuses
 * files on request. A single lazily created instance holds a path-to-view map; RegisterView and
 * UnregisterView raise OpenDocumentsChanged only when a path is added or removed, not when a view
 * is replaced. IsFileOpen checks the map and then the IDE's document frame, and ShowFile either
 * shows and focuses the existing frame or opens the file and raises FileShown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using Devart.Common;
using Devart.ReviewAssistant;

internal sealed class OpenDocumentTracker : IDocumentObserver {
  private static OpenDocumentTracker instance;

  private IWpfTextView activeView;
  private Dictionary<string, IWpfTextView> views = new Dictionary<string, IWpfTextView>();

  private OpenDocumentTracker() {
  }

  public event EventHandler OpenDocumentsChanged;

  public event ParamEventHandler<string> FileShown;

  /// <summary>
  /// Created on the first call and returned on every later one.
  /// </summary>
  public static OpenDocumentTracker GetInstance() {
    if (instance == null)
      instance = new OpenDocumentTracker();
    return instance;
  }

  public IWpfTextView GetActiveView() {
    return this.activeView;
  }

  public void SetActiveView(IWpfTextView view, bool active) {
    if (active) {
      this.activeView = view;
      return;
    }
    // Deactivating a view that is not the active one leaves the active view unchanged.
    if (this.activeView == view)
      this.activeView = null;
  }

  public bool IsFileOpen(string path) {
    // Every map key goes through the same canonical form, so different spellings of one path find
    // the same entry.
    path = PathHelper.GetCanonicalFilePath(path, true);
    bool isOpen = this.views.ContainsKey(path);
    if (!isOpen) {
      IVsWindowFrame frame = VsDocumentUtils.GetDocumentFrame(path);
      if (frame != null)
        isOpen = frame.IsVisible() == VSConstants.S_OK;
    }
    return isOpen;
  }

  public bool ShowFile(string path) {
    bool shown = false;
    if (IsFileOpen(path)) {
      IVsWindowFrame frame = VsDocumentUtils.GetDocumentFrame(path);
      // Falls back to the internal diff frame when no document frame exists for the path.
      if (frame == null)
        frame = VsDiffExecutor.GetInternalDiffFrame(path);
      if (frame != null) {
        shown = frame.Show() == VSConstants.S_OK;
        IVsTextView textView = VsDocumentUtils.GetTextView(path);
        if (textView != null)
          textView.SendExplicitFocus();
      }
    }
    else {
      shown = VSFileHelper.ShowFile(path);
      // FileShown is raised only for files opened here, whether or not opening reported success.
      ParamEventHandler<string> handler = FileShown;
      if (handler != null)
        handler(this, ParamEventArgs.From<string>(path));
    }
    return shown;
  }

  public bool IsDocumentAccessible(string path) {
    return VsDocumentUtils.IsDocumentAccessible(path);
  }

  public void CloseAllDocuments() {
    VsDocumentUtils.CloseAllDocuments();
  }

  public bool HasVsEditorForBinaryFile(string path) {
    Guid editorGuid;
    // True when the editor found for the lowercased extension is not the text editor.
    return VsLanguageServiceUtils.GetEditorInfo(Path.GetExtension(path).ToLower(), false, out editorGuid) != VsLanguageServiceUtils.TextEditorType;
  }

  public void RegisterView(string path, IWpfTextView view) {
    path = PathHelper.GetCanonicalFilePath(path, true);
    // Replacing the view of a known path does not raise the event.
    bool isNew = !this.views.ContainsKey(path);
    this.views[path] = view;
    if (isNew)
      OnOpenDocumentsChanged();
  }

  public IWpfTextView GetView(string path) {
    path = PathHelper.GetCanonicalFilePath(path, true);
    IWpfTextView view;
    if (this.views.TryGetValue(path, out view))
      return view;
    return null;
  }

  public void UnregisterView(string path) {
    path = PathHelper.GetCanonicalFilePath(path, true);
    if (this.views.ContainsKey(path)) {
      this.views.Remove(path);
      OnOpenDocumentsChanged();
    }
  }

  private void OnOpenDocumentsChanged() {
    // Subscriber exceptions are handled here, so they do not reach callers of RegisterView or
    // UnregisterView.
    try {
      EventHandler handler = OpenDocumentsChanged;
      if (handler != null)
        handler(this, EventArgs.Empty);
    }
    catch (Exception ex) {
      VsOperationFailedProvider.HandleException(ex, ResourceStringLoader.DecodeString(-128136169));
    }
  }
}//class
