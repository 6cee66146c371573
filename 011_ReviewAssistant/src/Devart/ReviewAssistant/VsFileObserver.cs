/*
 * Subscribes to the Visual Studio running document table and raises FileNameChanged whenever a
 * document's moniker changes, passing the old and new names. The constructor registers this object
 * and stores the returned cookie, and Dispose uses that cookie to unregister. Only the extended
 * attribute-change callback does any work; the others just return S_OK.
 */
using System;
using System.Diagnostics;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace Devart.ReviewAssistant
{
    public class VsFileObserver : IVsRunningDocTableEvents, IVsRunningDocTableEvents2, IDisposable
    {
        private IVsRunningDocumentTable _rdt;
        private uint _rdtCookie;
        public event EventHandler<NameChangedEventArgs> FileNameChanged;

        /// <summary>
        /// Throws if the running document table service cannot be obtained (a null _rdt causes a
        /// NullReferenceException) or if advising fails. The exception is traced and then rethrown.
        /// </summary>
        public VsFileObserver(IServiceProvider serviceProvider)
        {
            try
            {
                _rdt = serviceProvider.GetService(typeof(SVsRunningDocumentTable)) as IVsRunningDocumentTable;
                Microsoft.VisualStudio.ErrorHandler.ThrowOnFailure(_rdt.AdviseRunningDocTableEvents(this, out _rdtCookie));
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                throw;
            }
        }

        #region IVsRunningDocTableEvents Members

        /// <summary>
        /// Required by the interface; does nothing.
        /// </summary>
        public int OnAfterAttributeChange(uint docCookie, uint grfAttribs)
        {
            return VSConstants.S_OK;
        }

        #endregion IVsRunningDocTableEvents Members

        #region IVsRunningDocTableEvents2 Members

        public int OnAfterAttributeChangeEx(uint docCookie, uint grfAttribs, IVsHierarchy pHierOld, uint itemidOld, string pszMkDocumentOld, IVsHierarchy pHierNew, uint itemidNew, string pszMkDocumentNew)
        {
            // The monikers are compared with ordinal, case-sensitive string inequality, so a
            // rename that only changes letter case also raises the event. Attribute changes that
            // keep the moniker raise nothing.
            if ((pszMkDocumentOld != pszMkDocumentNew) && (FileNameChanged != null))
            {
                FileNameChanged.Invoke(this, new NameChangedEventArgs(pszMkDocumentOld, pszMkDocumentNew));
            }
            return VSConstants.S_OK;
        }

        public int OnAfterDocumentWindowHide(uint docCookie, IVsWindowFrame pFrame)
        {
            return VSConstants.S_OK;
        }

        public int OnAfterFirstDocumentLock(uint docCookie, uint dwRDTLockType, uint dwReadLocksRemaining, uint dwEditLocksRemaining)
        {
            return VSConstants.S_OK;
        }

        public int OnAfterSave(uint docCookie)
        {
            return VSConstants.S_OK;
        }

        public int OnBeforeDocumentWindowShow(uint docCookie, int fFirstShow, IVsWindowFrame pFrame)
        {
            return VSConstants.S_OK;
        }

        public int OnBeforeLastDocumentUnlock(uint docCookie, uint dwRDTLockType, uint dwReadLocksRemaining, uint dwEditLocksRemaining)
        {
            return VSConstants.S_OK;
        }

        #endregion IVsRunningDocTableEvents2 Members

        #region IDisposable Members

        public void Dispose()
        {
            try
            {
                // A zero cookie means no subscription was made, so there is nothing to unregister.
                // A failure to unadvise is traced and rethrown.
                if (_rdtCookie != 0)
                {
                    Microsoft.VisualStudio.ErrorHandler.ThrowOnFailure(_rdt.UnadviseRunningDocTableEvents(_rdtCookie));
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                throw;
            }
        }

        #endregion IDisposable Members
    }
}
