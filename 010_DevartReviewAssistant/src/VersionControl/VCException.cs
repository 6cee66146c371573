/*
 * Carries version control failures with two extra facts. One is an operation result type that
 * tells callers whether the operation failed, was cancelled or hit a missing file. The other is a
 * flag saying whether the error should be shown to the user. Every public constructor except the
 * parameterless one funnels into the four-argument constructor, which sets both values through
 * private setters, so they are fixed once the exception exists. CreateOperationCanceledException
 * is the ready-made form for a cancellation by the user.
 */
namespace Devart.ReviewAssistant.VersionControl
{
    using System;
    using System.Runtime.Serialization;
    using Devart.ReviewAssistant.Common;

    /// <summary>
    /// An exception that represents an error in processing request from <see cref="VCConnection"/>.
    /// </summary>
    [Serializable]
    public class VCException : Exception
    {
        /// <summary>
        /// False unless the four-argument constructor is given true; every shorter constructor
        /// passes false.
        /// </summary>
        private bool mustBeShown;

        /// <summary>
        /// Defaults to CommonError in the message-only and message-plus-inner constructors. The
        /// parameterless constructor leaves it at the enum's zero value, which is Success.
        /// </summary>
        private VCOperationResultType operationResult;

        /// <summary>
        /// Initializes a new instance of the VCException class.
        /// </summary>
        public VCException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the VCException class with a specified error message.
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        public VCException(string message)
            : this(message, null, VCOperationResultType.CommonError, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the VCException class with a specified error message and a reference to the inner <see cref="Exception"/> that is the cause of this exception.
        /// </summary>
        /// <param name="message">he error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception. If the innerException parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
        public VCException(string message, Exception innerException)
            : this(message, innerException, VCOperationResultType.CommonError, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the VCException class with a specified error message, a reference to the inner exception that is the cause of this exception and an operation result type.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception. If the innerException parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
        /// <param name="operationResult">Describes the result of the operation.</param>
        public VCException(string message, Exception innerException, VCOperationResultType operationResult)
            : this(message, innerException, operationResult, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the VCException class with a specified error message, a reference to the inner exception that is the cause of this exception and an operation result type.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception. If the innerException parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
        /// <param name="operationResult">Describes the result of the operation.</param>
        /// <param name="mustBeShown">Indicates that the specified exception should be shown to the user.</param>
        public VCException(string message, Exception innerException, VCOperationResultType operationResult, bool mustBeShown)
            : base(message, innerException)
        {
            // The base Exception constructor handles the message and inner exception; only the two
            // extra values are stored here.
            this.OperationResultType = operationResult;
            this.MustBeShown = mustBeShown;
        }

        /// <summary>
        /// Implements the ISerializable interface and is called by the deserialization formatter to recreate the exception instance.
        /// </summary>
        /// <param name="info">The SerializationInfo that holds the serialized information associated with the exception instance to deserialize.</param>
        /// <param name="context">The StreamingContext that contains contextual information about the source or destination of this exception instance.</param>
        protected VCException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.operationResult = (VCOperationResultType)info.GetValue("OperationResultType", typeof(VCOperationResultType));
            this.mustBeShown = info.GetBoolean("MustBeShown");
        }

        /// <summary>
        /// Gets a value indicating whether the specified exception should be shown to the user.
        /// </summary>
        public bool MustBeShown
        {
            get
            {
                return this.mustBeShown;
            }

            private set
            {
                this.mustBeShown = value;
            }
        }

        /// <summary>
        /// Gets or sets the description of the operation result.
        /// </summary>
        public VCOperationResultType OperationResultType
        {
            get
            {
                return this.operationResult;
            }

            private set
            {
                this.operationResult = value;
            }
        }

        /// <summary>
        /// Creates a new instance of the VCException class that describes that the operation was cancelled by the end user.
        /// </summary>
        /// <returns>A new instance of the VCException class.</returns>
        public static VCException CreateOperationCanceledException()
        {
            // Uses Canceled as the result type and false for the flag, so code can tell a user
            // cancellation from a failure by OperationResultType alone. The message text is fixed.
            return new VCException("The operation was cancelled by user.", null, VCOperationResultType.Canceled, false);
        }

        /// <summary>
        /// When overridden in a derived class, sets the <see cref="SerializationInfo"/> with information about the exception.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The StreamingContext that contains contextual information about the source or destination.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("OperationResultType", this.operationResult, typeof(VCOperationResultType));
            info.AddValue("MustBeShown", this.mustBeShown);
        }
    }
}
