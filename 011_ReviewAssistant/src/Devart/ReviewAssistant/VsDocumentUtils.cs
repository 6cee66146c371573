/*
 * Provides static helpers over the Visual Studio shell for a component that compares and reviews
 * documents. Initialize stores the service provider, and almost every other member reads services
 * from it, so Initialize must run first. From there the class lazily resolves and caches DTE, the
 * version and the edition. It finds open document frames by file name through
 * VsShellUtilities.IsDocumentOpen, then reads typed objects from a frame through its property ids,
 * falling back to QueryViewInterface or the code window. Property reads and writes on frames and
 * UI hierarchies go through private wrappers that either throw or return null/false, depending on
 * an isThrowException flag. ValidateFilesBeforeCompare and the Running Document Table helpers
 * combine these lookups to check files and to close their frames.
 */
namespace Devart.ReviewAssistant
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Reflection;
    using EnvDTE;
    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.ComponentModelHost;
    using Microsoft.VisualStudio.Editor;
    using Microsoft.VisualStudio.OLE.Interop;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Shell.Interop;
    using Microsoft.VisualStudio.Text;
    using Microsoft.VisualStudio.Text.Editor;
    using Microsoft.VisualStudio.TextManager.Interop;
    using Microsoft.VisualStudio.Utilities;
    using VsShellInterop = Microsoft.VisualStudio.Shell.Interop;
    using VsTextInterop = Microsoft.VisualStudio.TextManager.Interop;
    using Window = EnvDTE.Window;
    using Microsoft.VisualStudio.Threading;

    public static class VsDocumentUtils
    {
        #region Fields

        /// <summary>
        /// Shell and frame property ids passed to GetProperty, SetProperty and GetGuidProperty
        /// below. The first is read by the DTE getter, the second by GetDocumentEditorTypeGuid, the
        /// third by SetDocumentViewHelper and the fourth by GetDocumentToolTip.
        /// </summary>
        private const int ShellZombiePropertyId = -9014;
        private const int EditorTypeGuidPropertyId = -4009;
        private const int ViewHelperPropertyId = -3011;
        private const int DocumentToolTipPropertyId = -5024;
        /// <summary>
        /// Flag values passed to IVsWindowFrame.CloseFrame: the first in
        /// ValidateFilesBeforeCompare, the second in CloseAllDocuments.
        /// </summary>
        private const uint CloseFrameFlagsBeforeCompare = 0x10400;
        private const uint CloseFrameFlagsOnCloseAll = 0x10100;

        /// <summary>
        /// Set only by Initialize. While it is null the DTE getter returns null, but helpers that
        /// call GetService on it directly fail.
        /// </summary>
        private static System.IServiceProvider provider;
        /// <summary>
        /// Cache filled by the DTE getter once the shell is out of its zombie state. Once set, it
        /// is returned as is by both the getter and GetDTE.
        /// </summary>
        private static _DTE dte = null;
        /// <summary>
        /// Computed once by GetVSVersion and never recomputed, even if DTE later becomes available.
        /// </summary>
        private static int? vsVersion = null;
        /// <summary>
        /// Stays null until a DTE is found, so GetVSEdition retries on every call until then. After
        /// that it holds a non-null string.
        /// </summary>
        private static string vsEdition = null;
        /// <summary>
        /// Editor type compared against a parent frame's editor type guid in
        /// IsCodeCompareParentFrame.
        /// </summary>
        private static readonly Guid LISTFRAMEEDITORTYPEGUID = new Guid("7651a703-06e5-11d1-8ebd-00a0c90f26ea");
        /// <summary>
        /// Resolves the shell service's ThemeDIBits method by reflection, once, on first use. The
        /// value is null when the version is 10 or lower, or when the type or method cannot be
        /// found, and ThemeDIBits then does nothing. Because GetVSVersion never returns less than
        /// 10, only a result of exactly 10 is excluded by the version check.
        /// </summary>
        private static Lazy<MethodInfo> ThemeDIBitsMethod = new Lazy<MethodInfo>(() =>
        {
            if (GetVSVersion() > 10)
            {
                var assetdUtilsType = Type.GetType("Microsoft.VisualStudio.Shell.Interop.ComponentServices.VsUIShellService, ????");
                if (assetdUtilsType != null)
                {
                    return assetdUtilsType.GetMethod("ThemeDIBits");
                }
            }
            return null;
        });
        #endregion Fields

        #region Properties

        /// <summary>
        /// Returns null in three cases: the WPF application has no main window yet, DTE is
        /// unavailable, or DTE throws ArgumentException or COMException while reading the active
        /// window. Other exceptions propagate.
        /// </summary>
        public static Window ActiveWindow
        {
            get
            {
                Window result = null;

                if (Application.Current.MainWindow != null)
                {
                    try
                    {
                        if (DTE != null)
                        {
                            result = DTE.ActiveWindow;
                        }
                    }
                    catch (ArgumentException)
                    {
                    }
                    catch (COMException)
                    {
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Same guarded read as ActiveWindow but without the main-window check. Returns null when
        /// no DTE is available or the read throws ArgumentException or COMException.
        /// </summary>
        public static Document ActiveDocument
        {
            get
            {
                Document result = null;
                try
                {
                    if (DTE != null)
                    {
                        result = DTE.ActiveDocument;
                    }
                }
                catch (ArgumentException)
                {
                }
                catch (COMException)
                {
                }
                return result;
            }
        }

        /// <summary>
        /// Before resolving DTE, queries the shell for its zombie property. While that property is
        /// a boxed true, dte stays null and the next access tries again. A null result from GetDTE
        /// is also retried, so only a non-null DTE is cached.
        /// </summary>
        public static _DTE DTE
        {
            get
            {
                if (dte == null && provider != null)
                {
                    object isZombie;
                    (provider.GetService(typeof(VsShellInterop::SVsShell)) as VsShellInterop::IVsShell)
                        .GetProperty(ShellZombiePropertyId, out isZombie);
                    // Anything other than a boxed true counts as not zombie, including null when
                    // the property read fails.
                    if (!((isZombie is bool) && ((bool)isZombie)))
                        dte = GetDTE();
                }
                return dte;
            }
        }

        public static System.IServiceProvider ServiceProvider
        {
            get { return provider; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Replaces the provider used by every helper. It does not reset the cached dte, version or
        /// edition values.
        /// </summary>
        public static void Initialize(System.IServiceProvider srvProvider)
        {
            provider = srvProvider;
        }

        /// <summary>
        /// Parses the leading digits of DTE.Version. For example, "16.0" scans two digits and gives
        /// 16. If there is no DTE or no leading digit, it falls back to the major file version of
        /// the current process's main module. The result is raised to at least 10 (9 becomes 10)
        /// and cached. This calls GetDTE directly, so it skips the zombie check in the DTE getter.
        /// </summary>
        public static int GetVSVersion()
        {
            if (!vsVersion.HasValue)
            {
                string version;
                _DTE curDTE = GetDTE();
                if (curDTE != null)
                {
                    version = curDTE.Version;
                    if (!string.IsNullOrEmpty(version))
                    {
                        // After the loop, i is the count of leading digits: "17.4" stops at the
                        // dot with i = 2, and "abc" gives i = 0, an empty string that TryParse
                        // rejects.
                        int i = 0;
                        for (; i < version.Length; ++i)
                        {
                            if (!char.IsDigit(version[i]))
                            {
                                break;
                            }
                        }
                        version = version.Substring(0, i);
                        int versionInt;
                        if (int.TryParse(version, out versionInt))
                            vsVersion = versionInt;
                    }
                }
                if (!vsVersion.HasValue)
                {
                    string filePath = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
                    vsVersion = FileVersionInfo.GetVersionInfo(filePath).FileMajorPart;
                }
                // Floors whichever source produced the number, including a file major version
                // below 10.
                vsVersion = Math.Max(10, vsVersion.Value);
            }
            return vsVersion.Value;
        }

        /// <summary>
        /// A null Edition is stored as an empty string so it still counts as computed. Without a
        /// DTE the method returns null and does not cache anything.
        /// </summary>
        public static string GetVSEdition()
        {
            if (vsEdition == null)
            {
                _DTE curDTE = GetDTE();
                if (curDTE != null)
                    vsEdition = (curDTE.Edition ?? string.Empty);
            }
            return vsEdition;
        }

        /// <summary>
        /// Asks the UI shell to refresh command states, passing 0 for the immediate-update flag. It
        /// does nothing if the service is missing, but it needs Initialize to have set the
        /// provider.
        /// </summary>
        public static void UpdateCommandsUI()
        {
            IVsUIShell vsUiShell = ServiceProvider.GetService(typeof(SVsUIShell)) as IVsUIShell;
            if (vsUiShell != null)
            {
                vsUiShell.UpdateCommandUI(0);
            }
        }

        /// <summary>
        /// Forwards the arguments unchanged, by reflection, to the resolved method on the
        /// SVsUIShell service object. The object array must follow the method's parameter order. It
        /// returns silently when the method was not resolved.
        /// </summary>
        public static void ThemeDIBits(uint dwBitmapLength, byte[] pBitmap, uint dwPixelWidth, uint dwPixelHeight, bool fIsTopDownBitmap, uint crBackground)
        {
            var method = ThemeDIBitsMethod.Value;
            if (method == null)
                return;
            var uiShell = ServiceProvider.GetService(typeof(SVsUIShell));
            var parameters = new object[] { dwBitmapLength, pBitmap, dwPixelWidth, dwPixelHeight, fIsTopDownBitmap, crBackground };
            method.Invoke(uiShell, parameters);
        }

        /// <summary>
        /// Returns null for null or whitespace names, when the document is not open in any logical
        /// view, or when the lookup throws.
        /// </summary>
        public static IVsWindowFrame GetDocumentFrame(string fileName)
        {
            IVsWindowFrame docFrame;
            IVsUIHierarchy pUIHier;
            uint itemID;
            if (!string.IsNullOrWhiteSpace(fileName) && TryFindDocFrame(fileName, out docFrame, out pUIHier, out itemID))
                return docFrame;
            return null;
        }

        /// <summary>
        /// Throws ArgumentNullException, through GetDocumentProperty, if the name does not match an
        /// open frame, because the null frame is passed on.
        /// </summary>
        public static string GetDocumentMoniker(string fileName)
        {
            return GetDocumentMoniker(GetDocumentFrame(fileName));
        }

        /// <summary>
        /// Reads the frame's document moniker and returns an empty string when the property is
        /// missing or not a string. A null frame throws ArgumentNullException.
        /// </summary>
        public static string GetDocumentMoniker(IVsWindowFrame docFrame)
        {
            object val = GetDocumentProperty(docFrame, (int)__VSFPROPID.VSFPROPID_pszMkDocument, false);
            if (!(val is string))
                return string.Empty;
            return val.ToString();
        }

        public static string GetDocumentCaption(string fileName)
        {
            return GetDocumentCaption(GetDocumentFrame(fileName));
        }

        /// <summary>
        /// Returns an empty string when the tooltip property cannot be read or is not a string.
        /// </summary>
        public static string GetDocumentToolTip(IVsWindowFrame docFrame)
        {
            return GetDocumentProperty(docFrame, DocumentToolTipPropertyId, false) as string ?? string.Empty;
        }

        /// <summary>
        /// Removes every trailing asterisk from the caption, so "Form1.cs*" becomes "Form1.cs" and
        /// "a**" becomes "a". Returns an empty string when the caption is not a string.
        /// </summary>
        public static string GetDocumentCaption(IVsWindowFrame docFrame)
        {
            object val = GetDocumentProperty(docFrame, (int)__VSFPROPID.VSFPROPID_Caption, false);
            if (!(val is string))
                return string.Empty;
            return val.ToString().TrimEnd(new char[] { '*' });
        }

        public static IType GetDocumentView<IType>(IVsWindowFrame docFrame)
            where IType : class
        {
            return GetDocumentView<IType>(docFrame, false);
        }

        /// <summary>
        /// Casts the DocView property with "as", so a view of another type gives null. With
        /// isThrowException set, COM exceptions and failing HRESULTs throw instead of returning
        /// null.
        /// </summary>
        public static IType GetDocumentView<IType>(IVsWindowFrame docFrame, bool isThrowException)
            where IType : class
        {
            return GetDocumentProperty(docFrame, (int)__VSFPROPID.VSFPROPID_DocView, isThrowException) as IType;
        }

        public static IType GetDocumentData<IType>(IVsWindowFrame docFrame)
            where IType : class
        {
            return GetDocumentData<IType>(docFrame, false);
        }

        /// <summary>
        /// Same as GetDocumentView, but reads the DocData property, the document's data object,
        /// rather than the view.
        /// </summary>
        public static IType GetDocumentData<IType>(IVsWindowFrame docFrame, bool isThrowException)
            where IType : class
        {
            return GetDocumentProperty(docFrame, (int)__VSFPROPID.VSFPROPID_DocData, isThrowException) as IType;
        }

        /// <summary>
        /// Returns Guid.Empty when the property cannot be read.
        /// </summary>
        public static Guid GetDocumentEditorTypeGuid(IVsWindowFrame docFrame)
        {
            return GetDocumentPropertyGuid(docFrame, EditorTypeGuidPropertyId);
        }

        public static IVsPersistHierarchyItem GetDocumentHierarchyItem(IVsWindowFrame docFrame)
        {
            return GetDocumentHierarchyItem(docFrame, false);
        }

        /// <summary>
        /// Casts the frame's Hierarchy property to IVsPersistHierarchyItem and gives null when the
        /// object does not implement it.
        /// </summary>
        public static IVsPersistHierarchyItem GetDocumentHierarchyItem(IVsWindowFrame docFrame, bool isThrowException)
        {
            return GetDocumentProperty(docFrame, (int)__VSFPROPID.VSFPROPID_Hierarchy, isThrowException) as IVsPersistHierarchyItem;
        }

        public static uint GetDocumentItemID(IVsWindowFrame docFrame)
        {
            return GetDocumentItemID(docFrame, false);
        }

        /// <summary>
        /// A failed read returns null, and Convert.ToUInt32(null) turns that into 0, so callers
        /// cannot tell a failure from an item id of 0 unless isThrowException is set.
        /// </summary>
        public static uint GetDocumentItemID(IVsWindowFrame docFrame, bool isThrowException)
        {
            return Convert.ToUInt32(GetDocumentProperty(docFrame, (int)__VSFPROPID.VSFPROPID_ItemID, isThrowException));
        }

        /// <summary>
        /// Reads the parent frame only when the frame reports a non-zero parent window handle.
        /// Otherwise, and for a null frame, it returns null.
        /// </summary>
        public static IVsWindowFrame GetDocumentParentFrame(IVsWindowFrame docFrame)
        {
            if (docFrame == null || GetDocumentParentHwnd(docFrame) == IntPtr.Zero)
                return null;
            return GetDocumentProperty(docFrame, (int)__VSFPROPID2.VSFPROPID_ParentFrame, false) as IVsWindowFrame;
        }

        /// <summary>
        /// Convert.ToInt32(null) gives 0, so an unreadable property becomes IntPtr.Zero, which
        /// GetDocumentParentFrame treats as having no parent.
        /// </summary>
        public static IntPtr GetDocumentParentHwnd(IVsWindowFrame docFrame)
        {
            if (docFrame == null)
                return IntPtr.Zero;
            return new IntPtr(Convert.ToInt32(GetDocumentProperty(docFrame, (int)__VSFPROPID2.VSFPROPID_ParentHwnd, false)));
        }

        /// <summary>
        /// Tries the DocView property first, then asks the frame for the IVsCodeWindow interface
        /// through QueryViewInterface.
        /// </summary>
        public static IVsCodeWindow GetCodeWindow(IVsWindowFrame docFrame)
        {
            IVsCodeWindow codeWindow = GetDocumentView<IVsCodeWindow>(docFrame);
            if (codeWindow != null)
            {
                return codeWindow;
            }
            return GetDocumentProperty<IVsCodeWindow>(docFrame);
        }

        /// <summary>
        /// Tries three sources in order: DocData as IVsTextLines, the interface queried from the
        /// frame, and finally the buffer of the code window. Returns null only when all three fail.
        /// </summary>
        public static IVsTextLines GetTextBuffer(IVsWindowFrame docFrame)
        {
            IVsTextLines vsTextLines = GetDocumentData<IVsTextLines>(docFrame);
            if (vsTextLines != null)
            {
                return vsTextLines;
            }
            vsTextLines = GetDocumentProperty<IVsTextLines>(docFrame);
            if (vsTextLines != null)
            {
                return vsTextLines;
            }
            IVsCodeWindow vsCodeWindow = GetCodeWindow(docFrame);
            if (vsCodeWindow != null && ErrorHandler.Succeeded(vsCodeWindow.GetBuffer(out vsTextLines)))
            {
                return vsTextLines;
            }
            return null;
        }

        /// <summary>
        /// Queries the frame for IVsTextView first, then falls back to the primary view of the code
        /// window.
        /// </summary>
        public static IVsTextView GetTextView(IVsWindowFrame docFrame)
        {
            IVsTextView textView = GetDocumentProperty<IVsTextView>(docFrame);
            if (textView != null)
            {
                return textView;
            }
            IVsCodeWindow codeWindow = GetCodeWindow(docFrame);
            if (codeWindow != null && ErrorHandler.Succeeded(codeWindow.GetPrimaryView(out textView)))
            {
                return textView;
            }
            return null;
        }

        /// <summary>
        /// Looks the file up in OpenDocumentTracker and reads the legacy view adapter stored in the
        /// WPF view's property bag under the IVsTextView type key. Returns null when the tracker
        /// has no view or the property is absent.
        /// </summary>
        public static VsTextInterop::IVsTextView GetTextView(string documentFilePath)
        {
            IWpfTextView wpfTextView = null;
            VsTextInterop::IVsTextView textViewAdapter = null;
            wpfTextView = OpenDocumentTracker.GetInstance().GetView(documentFilePath);
            if (wpfTextView != null)
            {
                wpfTextView.Properties.TryGetProperty<VsTextInterop::IVsTextView>(typeof(VsTextInterop::IVsTextView), out textViewAdapter);
            }
            return textViewAdapter;
        }

        /// <summary>
        /// Single-entry cache that maps the last frame to its WPF view. Both are held through weak
        /// references, so caching does not keep them alive. A hit needs the same frame reference
        /// and a view that has not been collected.
        /// </summary>
        private static class WpfViewCache
        {
            private static WeakReference cachedFrame;
            private static WeakReference cachedView;

            public static IWpfTextView GetViewForFrame(IVsWindowFrame frame)
            {
                IVsWindowFrame lastFrame = null;
                IWpfTextView lastView = null;
                if (cachedFrame != null)
                {
                    lastFrame = cachedFrame.Target as IVsWindowFrame;
                }
                if (cachedView != null)
                {
                    lastView = cachedView.Target as IWpfTextView;
                }
                if (frame == lastFrame && lastView != null)
                    return lastView;

                // Any exception during resolution is logged through Tracer and gives null. A miss
                // or failure leaves the previous cache entry in place.
                try
                {
                    IVsTextView textViewAdapter = VsDocumentUtils.GetTextView(frame);
                    if (textViewAdapter != null)
                    {
                        var newView = VsDocumentUtils.GetWpfTextView(textViewAdapter) as IWpfTextView;
                        if (newView != null)
                        {
                            // The cache is replaced only after a WPF view has been resolved
                            // successfully.
                            cachedFrame = new WeakReference(frame);
                            cachedView = new WeakReference(newView);
                            return newView;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Tracer.WriteException(ex);
                    return null;
                }

                return null;
            }
        }

        public static IWpfTextView GetWpfTextView(IVsWindowFrame frame)
        {
            return WpfViewCache.GetViewForFrame(frame);
        }

        /// <summary>
        /// Converts a legacy IVsTextView into its WPF view through the editor adapters factory from
        /// the component model. Returns null when the adapter is null or either service is
        /// unavailable. Reads the provider directly, so Initialize must have run.
        /// </summary>
        public static ITextView GetWpfTextView(IVsTextView viewAdapter)
        {
            if (viewAdapter != null)
            {
                IComponentModel componentModel = provider.GetService(typeof(SComponentModel)) as IComponentModel;
                if (componentModel != null)
                {
                    IVsEditorAdaptersFactoryService adaptersFactoryService = componentModel.GetService<IVsEditorAdaptersFactoryService>();
                    if (adaptersFactoryService != null)
                    {
                        return adaptersFactoryService.GetWpfTextView(viewAdapter);
                    }
                }
            }
            return null;
        }

        public static bool SetDocumentParentFrame(IVsWindowFrame childFrame, IVsWindowFrame parentFrame)
        {
            return SetDocumentParentFrame(childFrame, parentFrame, false);
        }

        /// <summary>
        /// Returns true on a successful HRESULT. A null childFrame throws ArgumentNullException
        /// whatever the flag is.
        /// </summary>
        public static bool SetDocumentParentFrame(IVsWindowFrame childFrame, IVsWindowFrame parentFrame, bool isThrowException)
        {
            return SetDocumentProperty(childFrame, (int)__VSFPROPID2.VSFPROPID_ParentFrame, parentFrame, isThrowException);
        }

        public static bool SetDocumentParentHwnd(IVsWindowFrame childFrame, IntPtr hwnd)
        {
            return SetDocumentParentHwnd(childFrame, hwnd, false);
        }

        /// <summary>
        /// The handle is passed boxed as an IntPtr to the frame's ParentHwnd property.
        /// </summary>
        public static bool SetDocumentParentHwnd(IVsWindowFrame childFrame, IntPtr hwnd, bool isThrowException)
        {
            return SetDocumentProperty(childFrame, (int)__VSFPROPID2.VSFPROPID_ParentHwnd, hwnd, isThrowException);
        }

        public static bool SetDocumentViewHelper(IVsWindowFrame docFrame, object viewHelper)
        {
            return SetDocumentViewHelper(docFrame, viewHelper, false);
        }

        /// <summary>
        /// Stores the helper object under the view-helper property id on the frame.
        /// </summary>
        public static bool SetDocumentViewHelper(IVsWindowFrame docFrame, object viewHelper, bool isThrowException)
        {
            return SetDocumentProperty(docFrame, ViewHelperPropertyId, viewHelper, isThrowException);
        }

        /// <summary>
        /// Does nothing when the file is not open, because only a found hierarchy and item id are
        /// updated.
        /// </summary>
        public static void SetFileIsNewUnsavedItem(string fileName, bool isNewFile)
        {
            IVsUIHierarchy pUIHier;
            uint itemID;
            if (TryFindDocFrame(fileName, out pUIHier, out itemID))
            {
                SetUIHierarchyIsNewUnsavedItem(pUIHier, itemID, isNewFile);
            }
        }

        public static bool SetUIHierarchyIsNewUnsavedItem(IVsUIHierarchy pUIHier, uint itemID, bool isNew)
        {
            return SetUIHierarchyIsNewUnsavedItem(pUIHier, itemID, isNew, false);
        }

        /// <summary>
        /// Sets IsNewUnsavedItem on the hierarchy item. A null hierarchy throws
        /// ArgumentNullException.
        /// </summary>
        public static bool SetUIHierarchyIsNewUnsavedItem(IVsUIHierarchy pUIHier, uint itemID, bool isNew, bool isThrowException)
        {
            return SetUIHierarchyProperty(pUIHier, itemID, (int)__VSHPROPID.VSHPROPID_IsNewUnsavedItem, isNew, isThrowException);
        }

        public static bool SetUIHierarchyName(IVsUIHierarchy pUIHier, uint itemID, string name)
        {
            return SetUIHierarchyName(pUIHier, itemID, name, false);
        }

        public static bool SetUIHierarchyName(IVsUIHierarchy pUIHier, uint itemID, string name, bool isThrowException)
        {
            return SetUIHierarchyProperty(pUIHier, itemID, (int)__VSHPROPID.VSHPROPID_Name, name, isThrowException);
        }

        public static bool SetUIHierarchyCaption(IVsUIHierarchy pUIHier, uint itemID, string caption)
        {
            return SetUIHierarchyCaption(pUIHier, itemID, caption, false);
        }

        public static bool SetUIHierarchyCaption(IVsUIHierarchy pUIHier, uint itemID, string caption, bool isThrowException)
        {
            return SetUIHierarchyProperty(pUIHier, itemID, (int)__VSHPROPID.VSHPROPID_Caption, caption, isThrowException);
        }

        /// <summary>
        /// Resolves the frame's moniker, then looks the hierarchy and item up again by that
        /// moniker. Returns false when the lookup fails, and only then falls through to setting the
        /// caption. A null frame throws from GetDocumentMoniker.
        /// </summary>
        public static bool SetUIHierarchyCaption(IVsWindowFrame docFrame, string caption, bool isThrowException)
        {
            IVsUIHierarchy pUIHier;
            uint itemID;
            return TryFindDocFrame(GetDocumentMoniker(docFrame), out pUIHier, out itemID) && SetUIHierarchyCaption(pUIHier, itemID, caption, isThrowException);
        }

        public static bool SetUIHierarchyOnlyItemCaptionShowing(IVsUIHierarchy pUIHier, uint itemID, bool value)
        {
            return SetUIHierarchyOnlyItemCaptionShowing(pUIHier, itemID, value, false);
        }

        public static bool SetUIHierarchyOnlyItemCaptionShowing(IVsUIHierarchy pUIHier, uint itemID, bool value, bool isThrowException)
        {
            return SetUIHierarchyProperty(pUIHier, itemID, (int)__VSHPROPID.VSHPROPID_ShowOnlyItemCaption, value, isThrowException);
        }

        /// <summary>
        /// Writes text into a native OLECMDTEXT only when the caller asked for the name and the
        /// buffer holds more than one character. The copy is truncated to the buffer and always
        /// null-terminated. For example, "Compare" (7 chars) grows to 8 with a terminator; with a
        /// buffer of 20 all 8 are written, and with a buffer of 5 "Comp" plus the terminator is
        /// written. The reported length includes the terminator. Nothing is written for empty text
        /// or a zero pointer.
        /// </summary>
        public static void SetVsCommandText(string text, ref IntPtr pCmdText)
        {
            if (pCmdText != IntPtr.Zero && !string.IsNullOrEmpty(text))
            {
                var cmdText = (OLECMDTEXT)Marshal.PtrToStructure(pCmdText, typeof(OLECMDTEXT));
                if (cmdText.cmdtextf == (uint)OLECMDTEXTF.OLECMDTEXTF_NAME && cmdText.cwBuf > 1)
                {
                    var tmp = text.ToCharArray();
                    // The array grows by one slot so that, when the buffer is large enough, the
                    // terminator does not overwrite the last character of the text.
                    Array.Resize(ref tmp, tmp.Length + 1);

                    // Addresses are computed from field offsets so that the writes land in the
                    // caller's native structure. The marshalled copy in cmdText is only read,
                    // never written back.
                    var markerAdr = (long)pCmdText + (long)Marshal.OffsetOf(typeof(OLECMDTEXT), "rgwz");
                    var pdwLengthAdr = (long)pCmdText + (long)Marshal.OffsetOf(typeof(OLECMDTEXT), "cwActual");
                    var len = (int)Math.Min(cmdText.cwBuf, tmp.Length);
                    // Forces the last copied slot to a terminator, which truncates the text when
                    // the buffer is shorter than the text plus terminator.
                    tmp[len - 1] = '\0';
                    Marshal.Copy(tmp, 0, (IntPtr)markerAdr, len);
                    Marshal.WriteInt32((IntPtr)pdwLengthAdr, len);
                }
            }
        }

        public static bool ValidateFilesBeforeCompare(string file)
        {
            return ValidateFilesBeforeCompare(new[] { file });
        }

        /// <summary>
        /// Runs these checks in order and stops at the first failure, showing a message box: a null
        /// or empty array throws ArgumentException; null or empty entries are dropped, and if none
        /// remain the method returns true; each path must normalize; no two paths may be equal; and
        /// none may be the solution or a project file. If any file is open in a frame, the user is
        /// asked to close those frames. True means every file is free to compare.
        /// </summary>
        public static bool ValidateFilesBeforeCompare(params string[] files)
        {
            if (files == null || files.Length == 0)
            {
                throw new ArgumentException("Arguments is null or empty.");
            }
            List<string> newFiles = new List<string>(files.Length);
            foreach (string oldF in files)
            {
                if (!string.IsNullOrEmpty(oldF))
                {
                    newFiles.Add(oldF);
                }
            }
            if (newFiles.Count == 0)
            {
                return true;
            }
            else
            {
                files = newFiles.ToArray();
            }
            foreach (string file in files)
            {
                string msg = string.Empty;
                if (!string.IsNullOrEmpty(file) && !IsPathLegal(file, out msg))
                {
                    System.Windows.Forms.MessageBox.Show(msg);
                    return false;
                }
            }
            // Compares each pair once, case-insensitively under the current culture, so "A.cs" and
            // "a.cs" count as duplicates. Different spellings of the same path are not caught
            // here.
            for (int i = 0; i < files.Length; ++i)
            {
                for (int j = i + 1; j < files.Length; j++)
                {
                    if (string.Equals(files[i], files[j], StringComparison.CurrentCultureIgnoreCase))
                    {
                        System.Windows.Forms.MessageBox.Show("The arguments contain equal objects.");
                        return false;
                    }
                }
            }
            IVsSolution2 pSolution = ServiceProvider.GetService(typeof(SVsSolution)) as IVsSolution2;
            foreach (string file in files)
            {
                if (!IsDocumentAccessible(pSolution, file))
                {
                    System.Windows.Forms.MessageBox.Show(string.Format("The \"{0}\" cannot be opened as a project item.", Path.GetFileName(file)));
                    return false;
                }
            }
            var openedFrames = new IVsWindowFrame[files.Length];
            bool[] frameExists = new bool[files.Length];
            bool allFilesIsNew = true;
            // Uses the private TryFindDocFrame overload, which counts a file as open only under
            // its clone and default-editor conditions. If no file qualifies, the method returns
            // true without prompting.
            for (int i = 0; i < files.Length; ++i)
            {
                frameExists[i] = TryFindDocFrame(files[i], out openedFrames[i]);
                if (frameExists[i])
                {
                    allFilesIsNew = false;
                }
            }
            if (allFilesIsNew)
            {
                return true;
            }
            var openedFileNames = new List<string>();
            for (int i = 0; i < files.Length; ++i)
            {
                if (frameExists[i])
                {
                    openedFileNames.Add(Path.GetFileName(files[i]));
                }
            }

            // The resource is formatted with the comma-joined file names and a plural suffix: two
            // open files give "a.cs, b.cs" and "s", one gives the name and an empty string.
            string closeActionText = string.Format(Properties.Resources.Msg_CloseOpenedFilesConfirmation, string.Join(", ", openedFileNames.ToArray()), openedFileNames.Count > 1 ? "s" : string.Empty);

            // Answering No returns false and leaves every frame open.
            if (System.Windows.Forms.MessageBox.Show(closeActionText, string.Empty, System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
            {
                string moniker;
                for (int i = 0; i < files.Length; i++)
                {
                    if (frameExists[i])
                    {
                        // A failed close returns false at once. Frames closed earlier in the loop
                        // stay closed and later ones stay open.
                        if (!ErrorHandler.Succeeded(openedFrames[i].CloseFrame(CloseFrameFlagsBeforeCompare)))
                        {
                            return false;
                        }
                        // If the moniker still resolves to the same frame after closing, the frame
                        // did not actually close, so validation fails.
                        moniker = GetDocumentMoniker(openedFrames[i]);
                        if (!string.IsNullOrEmpty(moniker) && GetDocumentFrame(moniker) == openedFrames[i])
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Delegates to VsLanguageServiceUtils.IsNewWindowSupported.
        /// </summary>
        public static bool IsCloneOperationSupported(IVsWindowFrame docFrame)
        {
            if (VsLanguageServiceUtils.IsNewWindowSupported(docFrame))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false when the file is not open, has no hierarchy, or the property is not a
        /// boxed true.
        /// </summary>
        public static bool IsOpenedFileNew(string fileName)
        {
            IVsUIHierarchy pUIHier;
            uint itemID;
            if (TryFindDocFrame(fileName, out pUIHier, out itemID))
            {
                if (pUIHier != null)
                {
                    object result = GetUIHierarchyProperty(pUIHier, itemID, (int)__VSHPROPID.VSHPROPID_IsNewUnsavedItem);
                    return result is bool && (bool)result;
                }
            }
            return false;
        }

        /// <summary>
        /// Asks IVsUIShellOpenDocument.IsDocumentInAProject and returns true when the found value
        /// it reports is non-zero. A failing HRESULT throws through ThrowOnFailure.
        /// </summary>
        public static bool IsDocumentExists(string moniker)
        {
            IVsUIHierarchy pUIHier;
            uint itemId;
            Microsoft.VisualStudio.OLE.Interop.IServiceProvider pOleServiceProvider;
            int isOpen;
            ErrorHandler.ThrowOnFailure((provider.GetService(typeof(SVsUIShellOpenDocument)) as IVsUIShellOpenDocument).IsDocumentInAProject(moniker, out pUIHier, out itemId, out pOleServiceProvider, out isOpen));
            return isOpen != 0;
        }

        /// <summary>
        /// Requires a code window, a text buffer and a text view. The checks short-circuit, so a
        /// null frame never reaches the helpers that would throw on it.
        /// </summary>
        public static bool IsFrameSupported(IVsWindowFrame docFrame)
        {
            return docFrame != null && GetCodeWindow(docFrame) != null && GetTextBuffer(docFrame) != null && GetTextView(docFrame) != null;
        }

        public static bool IsDocumentAccessible(string moniker)
        {
            return IsDocumentAccessible(provider.GetService(typeof(SVsSolution)) as IVsSolution2, moniker);
        }

        /// <summary>
        /// Compares the lowercased full path with the solution file and with each project file, and
        /// returns false on any match. With no solution open (empty solution file name) it always
        /// returns true. Path.GetFullPath throws for an illegal moniker, which
        /// ValidateFilesBeforeCompare has already ruled out through IsPathLegal.
        /// </summary>
        public static bool IsDocumentAccessible(IVsSolution2 vsSolution, string moniker)
        {
            string normalizedMoniker = Path.GetFullPath(moniker).ToLower();

            string slnDir;
            string slnFile;
            string slnUserOpts;
            vsSolution.GetSolutionInfo(out slnDir, out slnFile, out slnUserOpts);
            if (!string.IsNullOrEmpty(slnFile))
            {
                if (normalizedMoniker.Equals(Path.GetFullPath(slnFile).ToLower()))
                {
                    return false;
                }
                uint cnt;
                // Two-call pattern: the first call with a zero count and a null array only reports
                // how many project files exist, and the second fills an array of that size.
                vsSolution.GetProjectFilesInSolution(0, 0, null, out cnt);
                string[] projFiles = new string[cnt];
                vsSolution.GetProjectFilesInSolution(0, cnt, projFiles, out cnt);
                foreach (string projFile in projFiles)
                {
                    // Project paths that cannot be normalized are skipped rather than failing the
                    // whole check.
                    try
                    {
                        if (!string.IsNullOrEmpty(projFile) && normalizedMoniker.Equals(Path.GetFullPath(projFile).ToLower()))
                        {
                            return false;
                        }
                    }
                    catch
                    {
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// True only when the frame has a parent frame whose editor type guid equals
        /// LISTFRAMEEDITORTYPEGUID. A frame without a parent handle or without a parent frame gives
        /// false.
        /// </summary>
        public static bool IsCodeCompareParentFrame(IVsWindowFrame frame)
        {
            if (frame != null)
            {
                IVsWindowFrame parent = GetDocumentParentFrame(frame);
                if (parent != null && GetDocumentEditorTypeGuid(parent) == LISTFRAMEEDITORTYPEGUID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds one string per snapshot line, each taken from ITextSnapshotLine.GetText, which
        /// leaves out the line break. A snapshot reporting zero lines throws ArgumentException.
        /// </summary>
        public static string[] GetTextArrayFromSnapshot(ITextSnapshot text)
        {
            if (text.LineCount == 0)
            {
                throw new ArgumentException("Collection cannot be empty.", "text");
            }
            string[] textArray = new string[text.LineCount];
            for (int lnIndx = 0; lnIndx < textArray.Length; lnIndx++)
            {
                // Each entry starts as an empty string, so a line whose read fails in the handled
                // case below stays empty instead of null.
                textArray[lnIndx] = string.Empty;
                if (lnIndx < text.LineCount)
                {
                    #region HandleActiveIssue
                    try
                    {
                        var line = text.GetLineFromLineNumber(lnIndx);
                        if (line != null)
                        {
                            textArray[lnIndx] = line.GetText() ?? string.Empty;
                        }                        
                    }
                    catch (ArgumentOutOfRangeException ex)
                    {
                        // Only an ArgumentOutOfRangeException with this ParamName is reported
                        // through VsOperationFailedProvider, and the line is left empty. Any other
                        // such exception is rethrown with its original stack.
                        if (ex.ParamName == "Navigation Thread")
                        {
                            VsOperationFailedProvider.HandleException(ex, "Looks like you use Custom File Extension and unable to use Side-By-Side Compare without correct colorization.\nIn order to deal with the issue you could try to create a project and configure it in accordance with this documentation:\nhttp://www.activeviewer.com/support/potfiles/vs-custom-file-check\nE-mail our technical support team for a FREE VS Editor or VS Loader Packages if you're working with non human readable files.");
                        }
                        else
                        {
                            throw;
                        }
                    }
                    #endregion HandleActiveIssue
                }
            }
            return textArray;
        }

        /// <summary>
        /// Looks for the first instance of the tool window, and creates it when forceCreate is set.
        /// The HRESULT is not checked, so the returned frame is null when nothing is found. Returns
        /// null when the UI shell service is missing.
        /// </summary>
        public static IVsWindowFrame GetToolWindowFrame(Guid toolWindowGuid, bool forceCreate)
        {
            IVsUIShell uiShell = ServiceProvider.GetService(typeof(SVsUIShell)) as IVsUIShell;
            if (uiShell != null)
            {
                __VSFINDTOOLWIN findFlags = __VSFINDTOOLWIN.FTW_fFindFirst;
                if (forceCreate)
                    findFlags |= __VSFINDTOOLWIN.FTW_fForceCreate;

                IVsWindowFrame toolFrame;
                uiShell.FindToolWindow((uint)findFlags, ref toolWindowGuid, out toolFrame);
                return toolFrame;
            }
            return null;
        }

        /// <summary>
        /// Enumerates Running Document Table cookies one at a time, maps each document's moniker to
        /// its open frame, and closes that frame. The result of CloseFrame is not checked.
        /// Documents with no open frame are skipped.
        /// </summary>
        public static void CloseAllDocuments()
        {
            // Get the RDT
            var rdt = ServiceProvider.GetService(typeof(SVsRunningDocumentTable)) as IVsRunningDocumentTable;
            if (rdt != null)
            {
                // Get the enumeration of all running documents
                IEnumRunningDocuments enumDocs = null;
                rdt.GetRunningDocumentsEnum(out enumDocs);

                // Skip if the enumeration is null
                if (enumDocs != null)
                {
                    IntPtr docDataPtr = IntPtr.Zero;
                    // Iterate through the running documents
                    uint[] docCookie = new uint[1];
                    uint fetched;
                    while (enumDocs.Next(1, docCookie, out fetched) == VSConstants.S_OK && 1 == fetched)
                    {
                        // Reset on every pass so the finally block never releases a pointer from
                        // the previous document if GetDocumentInfo throws before assigning it.
                        docDataPtr = IntPtr.Zero;
                        try
                        {
                            string moniker;
                            uint flags, readLocks, writeLocks;
                            IVsHierarchy pHier;
                            uint docID;
                            rdt.GetDocumentInfo(docCookie[0], out flags, out readLocks, out writeLocks,
                                out moniker, out pHier, out docID, out docDataPtr);
                            var openedFrame = GetDocumentFrame(moniker);
                            if (openedFrame != null)
                                openedFrame.CloseFrame(CloseFrameFlagsOnCloseAll);
                        }
                        finally
                        {
                            // GetDocumentInfo hands back the document data with a reference added,
                            // so each pass releases it whether or not the frame closed.
                            if (docDataPtr != IntPtr.Zero)
                                System.Runtime.InteropServices.Marshal.Release(docDataPtr);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the ITextDocument from the view's buffer property bag. If it is not there, reads
        /// it from the data model's document buffer, which can be a different buffer from the
        /// view's. Returns null for a null view or buffer.
        /// </summary>
        public static ITextDocument GetDocumentFromWpfView(IWpfTextView wpfTextView)
        {
            if (wpfTextView == null || wpfTextView.TextBuffer == null)
                return null;
            ITextDocument doc;
            wpfTextView.TextBuffer.Properties.TryGetProperty(typeof(ITextDocument), out doc);
            if (doc == null && wpfTextView.TextDataModel != null && wpfTextView.TextDataModel.DocumentBuffer != null)
            {
                wpfTextView.TextDataModel.DocumentBuffer.Properties.TryGetProperty(typeof(ITextDocument), out doc);
            }
            return doc;
        }

        /// <summary>
        /// Reads the table entry for the cookie and looks up its frame by moniker. Returns null
        /// when the table is missing, the entry has no document data pointer, or the document is
        /// not open in a frame. The data pointer is released even if the frame lookup throws.
        /// </summary>
        public static IVsWindowFrame GetFrameByCoockie(uint docCookie)
        {
            var runningTable = ServiceProvider.GetService(typeof(SVsRunningDocumentTable)) as IVsRunningDocumentTable;
            if (runningTable == null)
                return null;

            IntPtr docDataPtr;
            IVsWindowFrame foundFrame;
            string name;
            uint flags, readLocks, writeLocks;
            IVsHierarchy pHier;
            uint docID;
            runningTable.GetDocumentInfo(docCookie, out flags, out readLocks, out writeLocks, out name, out pHier, out docID, out docDataPtr);
            if (docDataPtr != IntPtr.Zero)
            {
                try
                {
                    foundFrame = GetDocumentFrame(name);
                }
                finally
                {
                    Marshal.Release(docDataPtr);
                }
            }
            else return null;
            return foundFrame;
        }

        /// <summary>
        /// Collects every cookie the Running Document Table enumerates into a set. Returns an empty
        /// set when the table is missing or the enumerator cannot be obtained.
        /// </summary>
        public static ISet<uint> GetOpenedDocumentCoockies()
        {
            var cookies = new HashSet<uint>();
            var runningTable = ServiceProvider.GetService(typeof(SVsRunningDocumentTable)) as IVsRunningDocumentTable;
            var cook = new uint[1];
            IEnumRunningDocuments flags;
            if (runningTable != null
                && runningTable.GetRunningDocumentsEnum(out flags) == VSConstants.S_OK
                && flags != null)
            {
                uint fetched;
                while (flags.Next(1, cook, out fetched) == VSConstants.S_OK && 1 == fetched)
                    cookies.Add(cook[0]);
            }
            return cookies;
        }

        #endregion Methods

        #region Request Helpers

        /// <summary>
        /// Returns true only for an open file whose frame does not support cloning, or supports
        /// cloning but not the default editor. docFrame keeps the found frame even when false is
        /// returned, and null or empty names return false with a null frame.
        /// </summary>
        private static bool TryFindDocFrame(string fileName, out IVsWindowFrame docFrame)
        {
            docFrame = null;
            if (fileName == null || string.IsNullOrEmpty(fileName))
                return false;
            docFrame = GetDocumentFrame(fileName);
            if (docFrame != null)
            {
                if (!IsCloneOperationSupported(docFrame))
                    return true;

                if (!VsLanguageServiceUtils.IsDefaultEditorSupported(docFrame))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Any logical view counts as open. Any exception resets all three outputs and returns
        /// false. On the normal path the hierarchy and item id come from IsDocumentOpen even when
        /// no frame is found.
        /// </summary>
        private static bool TryFindDocFrame(string fileName, out IVsWindowFrame docFrame, out IVsUIHierarchy pUIHier, out uint itemID)
        {
            try
            {
                if (!VsShellUtilities.IsDocumentOpen(provider, fileName, VSConstants.LOGVIEWID_Any, out pUIHier, out itemID, out docFrame))
                    docFrame = null;
            }
            catch
            {
                docFrame = null;
                pUIHier = null;
                itemID = 0;
            }
            return docFrame != null;
        }

        /// <summary>
        /// Discards the frame and keeps only the hierarchy and item id that
        /// ValidateFilesBeforeCompare does not need but the caption and unsaved-item helpers do.
        /// </summary>
        private static bool TryFindDocFrame(string fileName, out IVsUIHierarchy pUIHier, out uint itemID)
        {
            IVsWindowFrame docFrame;
            return TryFindDocFrame(fileName, out docFrame, out pUIHier, out itemID);
        }

        /// <summary>
        /// Treats a path as legal when Path.GetFullPath accepts it. On failure the exception
        /// message is returned for display. On success errorMessage is null.
        /// </summary>
        private static bool IsPathLegal(string filename, out string errorMessage)
        {
            errorMessage = null;

            try
            {
                Path.GetFullPath(filename);
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// A null frame always throws ArgumentNullException. With isThrowException set, exceptions
        /// from GetProperty are rethrown and a failing HRESULT throws. Without it, both cases
        /// return null. Success returns the property value as given.
        /// </summary>
        private static object GetDocumentProperty(IVsWindowFrame docFrame, int propId, bool isThrowException)
        {
            if (docFrame == null)
            {
                throw new ArgumentNullException("docFrame");
            }
            object result;
            int resultCode;
            try
            {
                resultCode = docFrame.GetProperty(propId, out result);
            }
            catch (Exception ex)
            {
                if (isThrowException)
                {
                    throw ex;
                }
                return null;
            }

            if (isThrowException)
            {
                ErrorHandler.ThrowOnFailure(resultCode);
            }

            if (ErrorHandler.Succeeded(resultCode))
                return result;
            return null;
        }

        /// <summary>
        /// Throws only for a null hierarchy. Any exception or failing HRESULT from GetProperty
        /// gives null.
        /// </summary>
        private static object GetUIHierarchyProperty(IVsUIHierarchy pUIHier, uint itemID, int propId)
        {
            if (pUIHier == null)
            {
                throw new ArgumentNullException("pUIHier");
            }
            object result;
            try
            {
                if (ErrorHandler.Succeeded(pUIHier.GetProperty(itemID, propId, out result)))
                    return result;
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Throws for a null frame. Any exception or failing HRESULT gives Guid.Empty.
        /// </summary>
        private static Guid GetDocumentPropertyGuid(IVsWindowFrame docFrame, int propId)
        {
            if (docFrame == null)
            {
                throw new ArgumentNullException("docFrame");
            }
            try
            {
                Guid result;
                if (ErrorHandler.Succeeded(docFrame.GetGuidProperty(propId, out result)))
                    return result;
            }
            catch
            {
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Follows the same rules as GetDocumentProperty but returns whether the HRESULT succeeded:
        /// false on a caught exception when not throwing.
        /// </summary>
        private static bool SetDocumentProperty(IVsWindowFrame docFrame, int propId, object propValue, bool isThrowException)
        {
            if (docFrame == null)
            {
                throw new ArgumentNullException("docFrame");
            }
            int resultCode;
            try
            {
                resultCode = docFrame.SetProperty(propId, propValue);
            }
            catch (Exception ex)
            {
                if (isThrowException)
                {
                    throw ex;
                }
                return false;
            }

            if (isThrowException)
            {
                ErrorHandler.ThrowOnFailure(resultCode);
            }

            return ErrorHandler.Succeeded(resultCode);
        }

        /// <summary>
        /// Same contract as SetDocumentProperty, applied to a hierarchy item identified by itemID.
        /// </summary>
        private static bool SetUIHierarchyProperty(IVsUIHierarchy pUIHier, uint itemID, int propId, object value, bool isThrowException)
        {
            if (pUIHier == null)
            {
                throw new ArgumentNullException("pUIHier");
            }
            int resultCode;
            try
            {
                resultCode = pUIHier.SetProperty(itemID, propId, value);
            }
            catch (Exception ex)
            {
                if (isThrowException)
                {
                    throw ex;
                }
                return false;
            }

            if (isThrowException)
            {
                ErrorHandler.ThrowOnFailure(resultCode);
            }

            return ErrorHandler.Succeeded(resultCode);
        }

        /// <summary>
        /// Asks the frame for the interface identified by T's type GUID, wraps the returned pointer
        /// in a runtime-callable wrapper, and releases the raw reference in finally so only the
        /// wrapper holds one. Any exception or failing HRESULT gives null.
        /// </summary>
        private static T GetDocumentProperty<T>(IVsWindowFrame docFrame)
            where T : class
        {
            if (docFrame == null)
            {
                throw new ArgumentNullException("docFrame");
            }
            Guid guid = typeof(T).GUID;
            IntPtr ptr;
            try
            {
                if (ErrorHandler.Succeeded(docFrame.QueryViewInterface(ref guid, out ptr)))
                {
                    try
                    {
                        return Marshal.GetObjectForIUnknown(ptr) as T;
                    }
                    finally
                    {
                        if (ptr != IntPtr.Zero)
                            Marshal.Release(ptr);
                    }
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Returns the cached dte when set and null while there is no provider. Otherwise it
        /// queries the provider on each call without storing the result; only the DTE getter caches
        /// it.
        /// </summary>
        private static _DTE GetDTE()
        {
            if (dte != null || provider == null)
                return dte;
            return provider.GetService(typeof(_DTE)) as _DTE;
        }

        #endregion Request Handlers
    }
}
