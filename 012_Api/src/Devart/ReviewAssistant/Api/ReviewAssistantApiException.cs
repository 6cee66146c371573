/*
 * Carries an ErrorKind and optional detail text, and builds Message on each read: a prefix line
 * for not-connected or not-logged-in errors, followed by the detail.
 */
using System;
using Devart.ReviewAssistant.Api.Properties;
using Devart.ReviewAssistant.Contracts;

namespace Devart.ReviewAssistant.Api
{
  /// <summary>
  /// Represents errors that occur during an operation with ReviewAssistant in remoting mode.
  /// </summary>
  public sealed class ReviewAssistantApiException : Exception
  {
    private readonly ErrorKind status;
    private readonly string message;

    internal ReviewAssistantApiException(ErrorKind status, string message)
    {
      this.status = status;
      this.message = message;
    }

    /// <summary>
    /// Gets a message that describes the current exception.
    /// </summary>
    public override string Message
    {
      get
      {
        string exceptionMessage = string.Empty;
        // Only NotConnected and NotLogined add a prefix line; any other kind starts from an empty
        // string.
        switch (this.GetErrorKind())
        {
          case ErrorKind.NotConnected:
            {
              exceptionMessage = Resources.ConnectMessage + Environment.NewLine;
              break;
            }

          case ErrorKind.NotLogined:
            {
              exceptionMessage = Resources.LoginMessage + Environment.NewLine;                          
              break;
            }
        }

        // Detail that is null, empty or whitespace is dropped, so another kind without detail
        // yields an empty message.
        if (!string.IsNullOrWhiteSpace(this.message))
        {
          exceptionMessage += this.message;          
        }
        
        return exceptionMessage;
      }
    }

    internal ErrorKind GetErrorKind()
    {
      return this.status;
    }
  }
}
