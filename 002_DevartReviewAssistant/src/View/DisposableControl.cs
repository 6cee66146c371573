/*
 * Gives user controls the standard dispose pattern. Derived classes override Dispose(bool), which
 * receives true from an explicit Dispose call and false from the finalizer.
 */
using System;
using System.Windows.Controls;

namespace Devart.ReviewAssistant.View
{
    /// <summary>
    /// Base class for UserControls that require IDisposable implementation.
    /// </summary>
    [CLSCompliant(true)]
    public class DisposableControl : UserControl, IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DisposableControl"/> class.
        /// </summary>
        public DisposableControl() { }

        ~DisposableControl()
        {
            Dispose(false);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose the finalizer is suppressed, so Dispose(bool) is not run a
            // second time with false.
            GC.SuppressFinalize(this);
        }

        ///<summary>
        ///Releases unmanaged and - optionally - managed resources.
        ///</summary>
        ///<param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
