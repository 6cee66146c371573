namespace Devart.ReviewAssistant.Api
{
  /// <summary>
  /// Kinds of errors the program reports; a value is the program's exit code.
  /// </summary>
  /// <remarks>
  /// Program exits with 4 when it is run without arguments: that is a bad argument too.
  /// </remarks>
  internal enum ErrorKind
  {
    /// <summary>
    /// The command has run.
    /// </summary>
    Success = 0,

    /// <summary>
    /// An unexpected error.
    /// </summary>
    InternalError = 1,

    /// <summary>
    /// The operation can't be done.
    /// </summary>
    InvalidOpearion = 2,

    /// <summary>
    /// The server can't be reached, or it refused the login.
    /// </summary>
    EndpointNotFound = 3,

    /// <summary>
    /// An unknown command, option or value.
    /// </summary>
    BadArgument = 4,

    /// <summary>
    /// Not connected to the server.
    /// </summary>
    NotConnected = 5,

    /// <summary>
    /// Not logged in to the server.
    /// </summary>
    NotLogined = 6
  }
}
