/*
 * Reports the outcome of a service call as a status, an optional message and a server timestamp,
 * and turns that outcome into display text. Every shorter constructor chains to the four-argument
 * one and fills in an empty message or DateTime.MinValue for whatever it omits. IsOk and IsError
 * both derive from Status alone, and ToString builds on GetBriefText.
 */
using System;
using System.Runtime.Serialization;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant.Contracts
{
    /// <summary>
    /// Every use of the shared Ok instance gets this one object, and its setters are public, so a
    /// write to it is seen by every holder of Ok.
    /// </summary>
    [DataContract]
    public class OperationResult
    {
        /// <summary>
        /// Represents success result
        /// </summary>
        public static readonly OperationResult Ok = new OperationResult(
            OperationResultStatus.Ok);

        public OperationResult(OperationResultStatus status)
            : this(status, String.Empty, DateTime.MinValue)
        {
        }

        public OperationResult(OperationResultStatus status, String message)
            : this(status, message, DateTime.MinValue)
        {
        }

        public OperationResult(OperationResultStatus status, DateTime timestamp)
            :this(status, String.Empty, timestamp)
        {
        }

        public OperationResult(OperationResultStatus status, String message, DateTime timestamp)
        {
            this.Timestamp = timestamp;
            this.Status = status;
            this.Message = message;
        }

        /// <summary>
        /// Has true value if Status equals to Ok
        /// </summary>
        public Boolean IsOk
        {
            get { return (this.Status == OperationResultStatus.Ok); }
        }

        /// <summary>
        /// Has true value if Status does not equal to Ok
        /// </summary>
        public Boolean IsError
        {
            // Any status other than Ok counts as an error, including OkDominatedByError.
            get { return (this.Status != OperationResultStatus.Ok); }
        }

        /// <summary>
        /// Operation result status
        /// </summary>
        [DataMember]
        public OperationResultStatus Status { get; set; }

        /// <summary>
        /// Error message
        /// </summary>
        [DataMember]
        public String Message { get; set; }

        /// <summary>
        /// Timestamp of the current server version
        /// </summary>
        [DataMember]
        public DateTime Timestamp { get; set; }

        public String GetBriefText()
        {
            // For example, Status Ok gives "Operation completed", and any other status gives the
            // text EnumDescription returns for that status followed by " error".
            return (this.IsOk)
                ? "Operation completed"
                : EnumDescription.GetText(this.Status) + " error";
        }

        public override String ToString()
        {
            var text = this.GetBriefText();
            // A null or empty Message leaves the brief text unchanged; with Message "timeout" the
            // result is the brief text followed by ": timeout".
            if (!String.IsNullOrEmpty(this.Message))
            {
                text = String.Format("{0}: {1}", text, this.Message);
            }

            return text;
        }
    }
}
