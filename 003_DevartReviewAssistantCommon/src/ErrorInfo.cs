using System;

namespace Devart.ReviewAssistant.Common {
  /// <summary>
  /// Contains information about exceptions that will be shown on the error dialog.
  /// </summary>
  public class ErrorInfo {
    /// <summary>
    /// Initializes a new instance of the ErrorInfo class. This instance contains an exception object.
    /// </summary>
    /// <param name="exception">ErrorInfo.Exception.</param>
    public ErrorInfo(Exception exception)
      : this(exception, null, false) { 
    }

    /// <summary>
    /// Initializes a new instance of the ErrorInfo class. This instance contains caller and an exception object.
    /// </summary>
    /// <param name="exception">ErrorInfo.Exception.</param>
    /// <param name="caller">ErrorInfo.Caller.</param>
    public ErrorInfo(Exception exception, String caller)
      : this(exception, caller, false) {
    }

    /// <summary>
    /// Initializes a new instance of the ErrorInfo class. This instance contains caller and an exception object.
    /// </summary>
    /// <param name="exception">ErrorInfo.Exception.</param>
    /// <param name="caller">ErrorInfo.Caller.</param>
    /// <param name="isSilentMode">ErrorInfo.IsSilentMode.</param>
    public ErrorInfo(Exception exception, String caller, Boolean isSilentMode) {
      Exception = exception;
      Caller = caller;
      IsSilentMode = isSilentMode;
    }

    private Exception _Exception;

    /// <summary>
    /// Exception object.
    /// </summary>
    public Exception Exception {
      get { return _Exception; }
      private set { _Exception = value; }
    }

    private String _Caller;

    /// <summary>
    /// The place where an error occurred.
    /// </summary>
    public String Caller {
      get { return _Caller; }
      private set { _Caller = value; }
    }

    private bool _IsSilentMode;

    /// <summary>
    /// True if Silent mode is on, false otherwise.
    /// </summary>
    public bool IsSilentMode {
      get { return _IsSilentMode; }
      set { _IsSilentMode = value; }
    }
  }
}
