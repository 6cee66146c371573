/*
 * Wraps the VCException passed to VCConnection.Exception handlers; the constructor sets it once,
 * and handlers can only read it.
 */
namespace Devart.ReviewAssistant.VersionControl
{
    using System;

    /// <summary>
    /// Provides data for the <see cref="VCConnection.Exception"/> event.
    /// </summary>
    public class VCExceptionEventArgs : EventArgs
    {
        private VCException exception;

        /// <summary>
        /// Initializes a new instance of the <see cref="VCExceptionEventArgs"/> class.
        /// </summary>
        /// <param name="exception">An exception that occurred.</param>
        public VCExceptionEventArgs(VCException exception)
        {
            // Stored as given, so a null exception is accepted.
            this.Exception = exception;
        }

        /// <summary>
        /// Gets or sets an exception that occurred.
        /// </summary>
        public VCException Exception
        {
            get
            {
                return this.exception;
            }

            private set
            {
                this.exception = value;
            }
        }
    }
}
