/*
 * Contract for tracing or handling exceptions, with an optional caller name when handling.
 */
using System;

namespace Devart.ReviewAssistant.Common
{
	public interface IOperationFailedProvider
	{
		void TraceException(Exception exception);
		void HandleException(Exception exception);
		void HandleException(Exception exception, string caller);
	}
}
