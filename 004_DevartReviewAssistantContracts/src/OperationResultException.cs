/*
 * Wraps a failed OperationResult in an exception whose message is the result's ToString text, and
 * keeps the result itself so callers can inspect it.
 */
using System;

namespace Devart.ReviewAssistant.Contracts
{
    public class OperationResultException : ApplicationException
    {
        public readonly OperationResult OperationResult;

        /// <summary>
        /// A null result makes the base call throw NullReferenceException before the field is set.
        /// </summary>
        public OperationResultException(OperationResult result)
            : base(result.ToString())
        {
            this.OperationResult = result;
        }

        public OperationResultException(OperationResultStatus status, String message, DateTime timestamp)
            : this(new OperationResult(status, message, timestamp))
        {
        }
    }
}
