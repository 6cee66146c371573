/*
 * Opens files in the Visual Studio editor and moves the caret to a text position. ShowFile goes
 * through OpenDocumentWindowByName. That method reuses a frame already open for the file when
 * SetEditView can switch it to the preferred text or code view, and otherwise calls
 * OpenDocumentWindow. OpenDocumentWindow chooses the editor from the extension: the
 * highest-priority registered editor for listed extensions, an external viewer or the default
 * editor for binary files, and the plain text editor as the fallback. ChangeEditorTextType then
 * sets the buffer's language service. NavigateTo only works on a text view that is already open
 * for the path.
 */
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using System;
using System.Diagnostics;
using System.IO;

namespace Devart.ReviewAssistant
{
    public class VSFileHelper
    {
        /// <summary>
        /// Returns true only when a window frame was found or opened. Focus goes to the text view
        /// when the frame has one, so non-text editors are shown without focus. It also returns
        /// false when OpenDocumentWindow started an external program, because no frame is produced
        /// then.
        /// </summary>
        public static bool ShowFile(string filename)
        {
            var window = OpenDocumentWindowByName(VsDocumentUtils.ServiceProvider, filename, null, null);
            if (window != null)
            {
                window.Show();
                var textView = VsDocumentUtils.GetTextView(window);
                if (textView != null)
                {
                    textView.SendExplicitFocus();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Does not open the file: when no text view exists for path, the call returns without
        /// effect. A null or empty path throws ArgumentNullException.
        /// </summary>
        public static void NavigateTo(string path, TextPosition position)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            int lineIndex = position.LineIndex;

            var textView = VsDocumentUtils.GetTextView(path);
            if (textView != null)
            {
                textView.GetCaretPos(out int currentLine, out int prevColIndex);
                // The caret jumps to column 0 of the requested line before the buffer is examined,
                // so the line still changes even if the buffer cannot be read below.
                if (currentLine != lineIndex)
                {
                    textView.SetCaretPos(lineIndex, 0);
                }

                int linesCount = 0;
                IVsTextLines buffer = null;
                textView.GetBuffer(out buffer);
                // The clamping below needs GetLineCount to return 0 (S_OK) and at least one line.
                // An empty buffer leaves the caret where the step above put it.
                if (buffer != null && buffer.GetLineCount(out linesCount) == 0 && linesCount > 0)
                {
                    // Errors while measuring, centering or moving the caret are swallowed, so a
                    // stale position cannot break navigation.
                    try
                    {
                        // Both indexes are clamped to the buffer. For lineIndex 120 in a 100-line
                        // buffer the line becomes 99, and ColumnIndex 40 on a line of 12
                        // characters becomes 12, the end of that line.
                        var findIndex = Math.Min(lineIndex, linesCount - 1);
                        buffer.GetLengthOfLine(findIndex, out int endCol);
                        var currentColIndex = Math.Min(position.ColumnIndex, endCol);
                        textView.CenterLines(findIndex, 1);
                        textView.CenterColumns(findIndex, currentColIndex, 1);
                        textView.SetCaretPos(findIndex, currentColIndex);
                    }
                    catch { }
                }
            }
        }

        #region Private methods

        /// <summary>
        /// Switches frame to the logical view that GetEditorInfo prefers for the file's extension
        /// (text or code view). Multi-view documents activate that view in place. For other
        /// documents, frame is replaced by whatever IsDocumentOpen reports for that view, and false
        /// means the document is not open in it.
        /// </summary>
        private static bool SetEditView(IServiceProvider provider,
            IVsUIShellOpenDocument vsUiShellOpenDocument, string path,
            ref IVsWindowFrame frame)
        {
            Guid ignore = Guid.Empty;
            // The returned editor GUID is discarded; only the view GUID written into ignore is
            // used below.
            VsLanguageServiceUtils.GetEditorInfo(Path.GetExtension(path), true, out ignore);
            var multyViewDocumentView = VsDocumentUtils.GetDocumentView<IVsMultiViewDocumentView>(frame);
            if (multyViewDocumentView != null)
            {
                multyViewDocumentView.ActivateLogicalView(ref ignore);
            }
            else
            {
                IVsUIHierarchy hier;
                uint id;
                bool ret = VsShellUtilities.IsDocumentOpen(provider, path, ignore, out hier, out id, out frame);

                if (!ret)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns null when nothing could be opened or when any exception occurred; the exception
        /// is written to Trace. caption is applied only to documents that did not exist before the
        /// call.
        /// </summary>
        private static IVsWindowFrame OpenDocumentWindowByName(IServiceProvider serviceProvider, string name, string caption, string languageExt)
        {
            IVsWindowFrame res;
            try
            {
                // Checked before anything is opened, since opening would make the document exist
                // and hide whether it was new.
                bool isDocExist = VsDocumentUtils.IsDocumentExists(name);
                IVsUIHierarchy uiHierarchy;
                uint uiItemID;
                VsShellUtilities.IsDocumentOpen(serviceProvider, name, VSConstants.LOGVIEWID_Any, out uiHierarchy, out uiItemID, out res);
                IVsUIShellOpenDocument openDoc = serviceProvider.GetService(typeof(SVsUIShellOpenDocument)) as IVsUIShellOpenDocument;

                // A frame already open in a view that cannot be switched is dropped, so that a
                // fresh window is opened instead.
                if (res != null && (!SetEditView(serviceProvider, openDoc, name, ref res)))
                    res = null;

                if (res == null)
                {
                    OpenDocumentWindow(openDoc, name, languageExt, out uiHierarchy, out uiItemID, out res);
                }

                // A document that did not exist before is renamed to name in its hierarchy, and
                // given caption when one is supplied.
                if (!isDocExist && uiHierarchy != null)
                {
                    VsDocumentUtils.SetUIHierarchyName(uiHierarchy, uiItemID, name, false);

                    if (!string.IsNullOrEmpty(caption))
                    {
                        VsDocumentUtils.SetUIHierarchyCaption(uiHierarchy, uiItemID, caption, false);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                res = null;
            }

            return res;
        }

        /// <summary>
        /// Returns true on success, including two cases where ppWindowFrame ends up null: an
        /// external program was started, or IsFrameSupported rejected the frame. All outputs are
        /// reset first, so early returns leave them null or zero.
        /// </summary>
        private static bool OpenDocumentWindow(IVsUIShellOpenDocument openDoc, string name, string languageExt,
            out IVsUIHierarchy ppHierarchy, out uint pitemid, out IVsWindowFrame ppWindowFrame)
        {
            Guid ignore2;
            Microsoft.VisualStudio.OLE.Interop.IServiceProvider ignore;

            ppHierarchy = null;
            pitemid = 0;
            ppWindowFrame = null;
            if (string.IsNullOrEmpty(languageExt))
            {
                // An extension derived from the file is lowercased to match the lowercase keys of
                // the lookup tables; a supplied languageExt is used exactly as given.
                languageExt = Path.GetExtension(name).ToLower();
            }
            if (VsLanguageServiceUtils.IsDefaultEditorSupported(languageExt))
            {
                var viewGuid = VsLanguageServiceUtils.GetEditorInfo(languageExt, true, out ignore2);
                // Opens the file with read and edit locks, using the highest-priority registered
                // editor in its text or code view. The language service is changed afterwards only
                // when languageExt differs from the file's own extension.
                if (ErrorHandler.Succeeded(openDoc.OpenDocumentViaProjectWithSpecific(name, (uint)(_VSRDTFLAGS.RDT_ReadLock | _VSRDTFLAGS.RDT_EditLock), ref viewGuid, null, ref ignore2,
                    out ignore, out ppHierarchy, out pitemid, out ppWindowFrame)))
                {
                    ChangeEditorTextType(ppWindowFrame, languageExt, name, false);
                    return true;
                }
            }
            if (BinaryHelper.IsFileBinary(name))
            {
                // Binary files whose preferred editor, in any view, is the text editor are handed
                // to ReviewAssistantVs.exe from the install folder instead of being opened in
                // Visual Studio. Other binary files open with the project's default editor.
                if (VsLanguageServiceUtils.GetEditorInfo(languageExt, false, out ignore2) == VsLanguageServiceUtils.TextEditorType)
                {
                    Process.Start(Path.Combine(InstallInfoHelper.ReviewAssistantInstallLocation, "ReviewAssistantVs.exe"), CommandLineHelper.GetQuotedPath(name));
                    return true;
                }
                else
                {
                    return ErrorHandler.Succeeded(openDoc.OpenDocumentViaProject(name, ref ignore2,
                        out ignore, out ppHierarchy, out pitemid, out ppWindowFrame));
                }
            }

            // Fallback for every other file: force the plain text editor in its primary view.
            ignore2 = VSConstants.LOGVIEWID_Primary;
            var textEditorType = VsLanguageServiceUtils.TextEditorType;
            if (ErrorHandler.Succeeded(openDoc.OpenDocumentViaProjectWithSpecific(name, (uint)(_VSRDTFLAGS.RDT_ReadLock | _VSRDTFLAGS.RDT_EditLock), ref textEditorType, null, ref ignore2,
                out ignore, out ppHierarchy, out pitemid, out ppWindowFrame)))
            {
                if (VsLanguageServiceUtils.IsTextEditor(ppWindowFrame))
                {
                    // forced is true here, so the language service is set even when languageExt
                    // equals the file's extension.
                    ChangeEditorTextType(ppWindowFrame, languageExt, name, true);
                }
                else if (!VsDocumentUtils.IsFrameSupported(ppWindowFrame))
                {
                    ppWindowFrame = null;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sets the language service of the frame's text buffer to the one registered for
        /// languageExt. Without forced, nothing changes when languageExt matches the path's
        /// lowercased extension. Frames without IVsTextLines document data are left alone.
        /// </summary>
        private static void ChangeEditorTextType(IVsWindowFrame docFrame, string languageExt, string path, bool forced)
        {
            if (forced || Path.GetExtension(path).ToLower() != languageExt)
            {
                var docData = VsDocumentUtils.GetDocumentData<IVsTextLines>(docFrame);
                if (docData != null)
                {
                    var langGuid = VsLanguageServiceUtils.GetLanguageServiceGuidByExtension(languageExt, path);
                    docData.SetLanguageServiceID(ref langGuid);
                }
            }
        }

        #endregion Private methods
    }
}
