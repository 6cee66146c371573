/*
 * Carries logon state between a connection and its event handlers. For each authenticated
 * operation, PerformFunction creates one instance and raises LogOnInfoCreated, CredentialsRequired
 * and Connected with it. After each handler call it reads back LogOnInfo, PreviousLogOnError and
 * Cancel, and the same instance persists across all logon attempts.
 */
namespace Devart.ReviewAssistant.VersionControl
{
  using System;

  /// <summary>
  ///   Arguments for version control system connection events.
  /// </summary>
  public class VCConnectionEventArgs : EventArgs
  {
    #region Fields

    /// <summary>
    ///   Contains value of the Connection property.
    /// </summary>
    private VCConnection connection;

    /// <summary>
    ///   Contains value of the Cancel property.
    /// </summary>
    private bool cancel = false;

    /// <summary>
    ///   Contains value of the LogOnInfo property.
    /// </summary>
    private VCLogOnInfo logOnInfo;

    /// <summary>
    ///   Contains value of the PreviousLogOnError property.
    /// </summary>
    private string previousLogOnError;

    #endregion Fields

    #region Constructors

    /// <summary>
    ///   Initializes a new instance of the <see cref="VCConnectionEventArgs"/> class.
    /// </summary>
    /// <param name="connection">A version control connection.</param>
    public VCConnectionEventArgs(VCConnection connection)
    {
      // This constructor leaves LogOnInfo and PreviousLogOnError null.
      this.setConnection(connection);
    }

    /// <summary>
    ///   Initializes a new instance of the <see cref="VCConnectionEventArgs"/> class.
    /// </summary>
    /// <param name="connection">A version control connection.</param>
    /// <param name="logOnInfo">A logon information for a <see cref="Connection"/>.</param>
    /// <param name="previousLogOnError">A previous logon error.</param>
    public VCConnectionEventArgs(VCConnection connection, VCLogOnInfo logOnInfo, string previousLogOnError)
    {
      this.setConnection(connection);
      this.LogOnInfo = logOnInfo;
      this.PreviousLogOnError = previousLogOnError;
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    ///   Gets a version control connection.
    /// </summary>
    public VCConnection Connection
    {
      get
      {
        return this.connection;
      }
    }

    // Connection
    private void setConnection(VCConnection value)
    {
      this.connection = value;
    }

    /// <summary>
    ///   Gets or sets logon information used to authentication.
    /// </summary>
    public VCLogOnInfo LogOnInfo
    {
      get
      {
        return this.logOnInfo;
      }

      // A handler may replace the object; the next operation attempt runs with whatever this
      // property holds after CredentialsRequired returns.
      set
      {
        this.logOnInfo = value;
      }
    }

    // LogOnInfo

    /// <summary>
    ///   Gets or sets error from a previous logon process.
    /// </summary>
    public string PreviousLogOnError
    {
      get
      {
        return this.previousLogOnError;
      }

      // Holds the last CommonError message before a retry. The connection may clear it on the
      // second attempt with default credentials.
      set
      {
        this.previousLogOnError = value;
      }
    }

    // PreviousLogOnError

    /// <summary>
    ///   Gets or sets a value indicating whether to abort the operation that raises the event.
    /// </summary>
    public bool Cancel
    {
      get
      {
        return this.cancel;
      }

      // Setting true in a CredentialsRequired handler ends the operation with a Canceled result
      // before it runs.
      set
      {
        this.cancel = value;
      }
    }

    // Cancel

    #endregion Properties
  }

  // VCConnectionEventArgs
}
