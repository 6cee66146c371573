using System;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;

using Devart.ReviewAssistant.Common;

/// <summary>
/// Logs every unhandled service exception to the event log and returns true, telling WCF the error
/// is handled; faults pass through unchanged.
/// </summary>
public sealed class FaultErrorHandler : IErrorHandler
{
  public FaultErrorHandler()
  {

  }

  public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
  {
  }

  public bool HandleError(Exception error)
  {
    EventLogger.WriteEntry(RAStrings.ErrorServiceHandling, error);

    return true;
  }
}
