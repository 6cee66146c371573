/*
 * Wraps every version control query in one retry pipeline. Public methods hand a delegate to
 * PerformFunction, which checks the command line client once per cache key. It then either runs
 * the delegate with no logon information, or loops through logon events until the delegate
 * succeeds, is canceled or fails hard. Subclasses supply the client executable name and the
 * Internal query methods, and the base class turns their VCException failures into result types
 * and Error events. A process-wide dictionary, shared by all instances, remembers which clients
 * passed the check. GetCachedChanges and MergeRevisionChanges let subclasses combine per-revision
 * change lists with RevisionCache.
 */
namespace Devart.ReviewAssistant.VersionControl
{
  using System;
  using System.Collections.Concurrent;
  using System.Collections.Generic;
  using System.Diagnostics.CodeAnalysis;
  using System.Globalization;
  using System.IO;
  using System.Linq;
  using System.Text;
  using System.Threading;
  using Devart.Common;
  using Devart.ReviewAssistant.Common;
  using Devart.ReviewAssistant.Models;
  using Devart.ReviewAssistant.WorkItems;

  /// <summary>
  ///   Base class for version control connections.
  /// </summary>
  public abstract class VCConnection : IFileProvider, IDisposable
  {
    /// <summary>
    ///   A message that explains that a revision range must not be empty.
    /// </summary>
    protected const string NonemptyRevisionRangeRequired = "Revision range must not be empty.";
    #region Static Fields

    /// <summary>
    /// Shared by every connection in the process. The key is the repository type name, plus the
    /// working directory when CheckClientForEachRepository is true, and true means the client check
    /// passed. A missing key and a false value both lead to a new check.
    /// </summary>
    private static readonly ConcurrentDictionary<string, bool> ClientCheckCache = new ConcurrentDictionary<string, bool>();

    #endregion Static Fields

    #region Fields

    /// <summary>
    ///   Contains value of the <see cref="CommandLineClientFullPath"/> property.
    /// </summary>
    private string commandLineClientFullPath;

    /// <summary>
    ///   Contains value of the TestConnectionInProgress property.
    /// </summary>
    private bool testConnectionInProgress;

    /// <summary>
    ///   Contains value of the WorkingDirectory property.
    /// </summary>
    private string workingDirectory;

    /// <summary>
    ///   Occurs when a connection is established by the calling of the <see cref="Authenticate"/> method.
    /// </summary>
    private EventHandler<VCConnectionEventArgs> connected;

    /// <summary>
    /// Raised once per pass of the logon loop in PerformFunction, after PromptUserForCredentials
    /// has been set; a handler can set Cancel to end the operation.
    /// </summary>
    private EventHandler<VCConnectionEventArgs> credentialsRequired;

    /// <summary>
    ///   Occurs when a VC exception has been thrown while an operation is performed.
    /// </summary>
    private EventHandler<VCExceptionEventArgs> error;

    /// <summary>
    ///   Occurs when logon information has been created.
    /// </summary>
    private EventHandler<VCConnectionEventArgs> logOnInfoCreated;

    /// <summary>
    ///   Info about the repository
    /// </summary>
    private RepositoryInfo repositoryInfo;
    #endregion Fields

    #region Constructors

    /// <summary>
    ///   Initializes a new instance of the <see cref="VCConnection"/> class.
    /// </summary>
    /// <param name="repositoryInfo">Info about the repository.</param>
    /// <param name="workingDirectory">Version control client working directory.</param>
    protected VCConnection(RepositoryInfo repositoryInfo, string workingDirectory)
    {
      // Only repositoryInfo is required; workingDirectory may be null or empty, which both
      // CheckWorkingDirectory and the client cache key accept.
      if (repositoryInfo == null)
        throw new ArgumentNullException("repositoryInfo");

      this.setRepositoryInfo(repositoryInfo);
      this.setWorkingDirectory(workingDirectory);
    }

    /// <summary>
    ///   Finalizes an instance of the <see cref="VCConnection"/> class.
    /// </summary>
    ~VCConnection()
    {
      // Runs only if Dispose() was not called, because Dispose suppresses finalization; passes
      // false so overrides skip managed resources.
      this.Dispose(false);
    }

    #endregion Constructors

    #region Events

    /// <summary>
    ///   Occurs when a connection is established by the calling of the <see cref="Authenticate"/> method.
    /// </summary>
    public event EventHandler<VCConnectionEventArgs> Connected
    {
      // Lock-free add: combines the handler into a snapshot and publishes it with CompareExchange,
      // retrying if another thread changed the field in between, so no concurrent add or remove is
      // lost. The other accessors below use the same loop.
      add
      {
        EventHandler<VCConnectionEventArgs> eventHandler = connected;
        EventHandler<VCConnectionEventArgs> ehUpdate, ehComparand;
        do
        {
          ehComparand = eventHandler;
          ehUpdate = (EventHandler<VCConnectionEventArgs>)Delegate.Combine(ehComparand, value);
          eventHandler = Interlocked.CompareExchange(ref connected, ehUpdate, ehComparand);
        }
        while (eventHandler != ehComparand);
      }

      // Delegate.Remove returns null when the last handler is removed, which OnConnected treats as
      // having no subscribers.
      remove
      {
        EventHandler<VCConnectionEventArgs> eventHandler = connected;
        EventHandler<VCConnectionEventArgs> ehUpdate, ehComparand;
        do
        {
          ehComparand = eventHandler;
          ehUpdate = (EventHandler<VCConnectionEventArgs>)Delegate.Remove(ehComparand, value);
          eventHandler = Interlocked.CompareExchange(ref connected, ehUpdate, ehComparand);
        }
        while (eventHandler != ehComparand);
      }
    }

    // Connected

    /// <summary>
    ///   Occurs when credentials are required by the <see cref="Authenticate"/> method.
    /// </summary>
    public event EventHandler<VCConnectionEventArgs> CredentialsRequired
    {
      add
      {
        EventHandler<VCConnectionEventArgs> eventHandler = credentialsRequired;
        EventHandler<VCConnectionEventArgs> ehUpdate, ehComparand;
        do
        {
          ehComparand = eventHandler;
          ehUpdate = (EventHandler<VCConnectionEventArgs>)Delegate.Combine(ehComparand, value);
          eventHandler = Interlocked.CompareExchange(ref credentialsRequired, ehUpdate, ehComparand);
        }
        while (eventHandler != ehComparand);
      }

      remove
      {
        EventHandler<VCConnectionEventArgs> eventHandler = credentialsRequired;
        EventHandler<VCConnectionEventArgs> ehUpdate, ehComparand;
        do
        {
          ehComparand = eventHandler;
          ehUpdate = (EventHandler<VCConnectionEventArgs>)Delegate.Remove(ehComparand, value);
          eventHandler = Interlocked.CompareExchange(ref credentialsRequired, ehUpdate, ehComparand);
        }
        while (eventHandler != ehComparand);
      }
    }

    // CredentialsRequired

    /// <summary>
    ///   Occurs when a VC exception has been thrown while an operation is performed.
    /// </summary>
    public event EventHandler<VCExceptionEventArgs> Error
    {
      // Error subscribers hear about client check failures and about failures of operations on
      // connections without authentication; failures inside the logon loop reach them only when
      // the client re-check fails.
      add
      {
        EventHandler<VCExceptionEventArgs> eventHandler = error;
        EventHandler<VCExceptionEventArgs> ehUpdate, ehComparand;
        do
        {
          ehComparand = eventHandler;
          ehUpdate = (EventHandler<VCExceptionEventArgs>)Delegate.Combine(ehComparand, value);
          eventHandler = Interlocked.CompareExchange(ref error, ehUpdate, ehComparand);
        }
        while (eventHandler != ehComparand);
      }

      remove
      {
        EventHandler<VCExceptionEventArgs> eventHandler = error;
        EventHandler<VCExceptionEventArgs> ehUpdate, ehComparand;
        do
        {
          ehComparand = eventHandler;
          ehUpdate = (EventHandler<VCExceptionEventArgs>)Delegate.Remove(ehComparand, value);
          eventHandler = Interlocked.CompareExchange(ref error, ehUpdate, ehComparand);
        }
        while (eventHandler != ehComparand);
      }
    }

    // Error

    /// <summary>
    ///   Occurs when logon information has been created.
    /// </summary>
    public event EventHandler<VCConnectionEventArgs> LogOnInfoCreated
    {
      add
      {
        EventHandler<VCConnectionEventArgs> eventHandler = logOnInfoCreated;
        EventHandler<VCConnectionEventArgs> ehUpdate, ehComparand;
        do
        {
          ehComparand = eventHandler;
          ehUpdate = (EventHandler<VCConnectionEventArgs>)Delegate.Combine(ehComparand, value);
          eventHandler = Interlocked.CompareExchange(ref logOnInfoCreated, ehUpdate, ehComparand);
        }
        while (eventHandler != ehComparand);
      }

      remove
      {
        EventHandler<VCConnectionEventArgs> eventHandler = logOnInfoCreated;
        EventHandler<VCConnectionEventArgs> ehUpdate, ehComparand;
        do
        {
          ehComparand = eventHandler;
          ehUpdate = (EventHandler<VCConnectionEventArgs>)Delegate.Remove(ehComparand, value);
          eventHandler = Interlocked.CompareExchange(ref logOnInfoCreated, ehUpdate, ehComparand);
        }
        while (eventHandler != ehComparand);
      }
    }

    #endregion Events

    #region Properties

    /// <summary>
    ///   Gets or sets the full path to a command line client executable.
    /// </summary>
    public virtual string CommandLineClientFullPath 
    {
      // An empty stored value falls back to the bare executable name, so the getter always returns
      // something to launch.
      get
      {
        if (String.IsNullOrEmpty(this.commandLineClientFullPath))
          return this.CommandLineClientExe;

        return this.commandLineClientFullPath;
      }

      set
      {
        // The comparison is against the resolved path, so setting the same directory again
        // re-resolves it and re-checks that the file exists.
        if (this.commandLineClientFullPath != value)
        {
          if (String.IsNullOrWhiteSpace(value))
          {
            this.commandLineClientFullPath = String.Empty;
            return;
          }

          string fullPath;

          // Accepts either the executable itself or its folder. Example with CommandLineClientExe
          // client.exe: C:\Tools becomes C:\Tools\client.exe, while C:\Tools\CLIENT.EXE is kept as
          // given because the name match ignores case.
          if (Path.GetFileName(value).Equals(this.CommandLineClientExe, StringComparison.OrdinalIgnoreCase))
            fullPath = value;
          else
            fullPath = Path.Combine(value, this.CommandLineClientExe);

          // A path to a missing file is not stored; the field becomes empty and the getter reverts
          // to the bare executable name.
          if (File.Exists(fullPath))
            this.commandLineClientFullPath = fullPath;
          else
            this.commandLineClientFullPath = String.Empty;
        }
      }
    }

    // CommandLineClientFullPath

    protected abstract string CommandLineClientExe { get; }
    /// <summary>
    /// When false, PerformFunction calls the Internal methods below with a null VCLogOnInfo and
    /// raises no logon events.
    /// </summary>
    protected abstract bool SupportsAuthentication { get; }
    /// <summary>
    /// The Internal methods run inside PerformFunction and report failure by throwing VCException.
    /// Its OperationResultType decides between another logon attempt (CommonError) and returning
    /// that type.
    /// </summary>
    protected abstract string GetCurrentRevisionInternal(VCLogOnInfo logOnInfo, string filePath);
    protected abstract void DownloadFileToInternal(VCLogOnInfo logOnInfo, string relativeFilePath, string revisionId, string targetFilePath);
    protected abstract VCRevisionChange[] GetChangesInternal(VCLogOnInfo logOnInfo, string[] revisionIds);
    protected abstract string GetParentRevisionIdInternal(VCLogOnInfo logOnInfo, string revisionId);
    protected abstract VCRevision[] GetRevisionsInternal(VCLogOnInfo logOnInfo, VCRevisionsFilter filter);
    protected abstract string[] GetAllFilesInternal(VCLogOnInfo logOnInfo);
    /// <summary>
    ///   Gets info about the repository
    /// </summary>
    public RepositoryInfo RepositoryInfo
    {
      get
      {
        return this.repositoryInfo;
      }
    }

    // RepositoryInfo
    private void setRepositoryInfo(RepositoryInfo value)
    {
      this.repositoryInfo = value;
    }

    /// <summary>
    ///   Gets a value indicating whether <see cref="VCConnection"/> can get related work items.
    /// </summary>
    public virtual bool SupportsRelatedWorkItems
    {
      get
      {
        // The base class reports no work item support, and its GetRelatedWorkItemsInternal throws
        // NotSupportedException.
        return false;
      }
    }

    // SupportsRelatedWorkItems

    /// <summary>
    ///   Gets a value indicating whether to use a local copies for uncommited changes.
    /// </summary>
    public virtual bool UseShelvesets
    {
      get
      {
        return false;
      }

      set
      {
        // Only false is accepted; true throws NotImplementedException, and the getter always
        // returns false.
        if (value)
          throw new NotImplementedException();
      }
    }

    // UseShelvesets

    ///  <summary>
    ///    Gets the working directory of the <see cref="VCConnection"/>.
    ///  </summary>
    ///
    protected internal virtual string WorkingDirectory
    {
      get
      {
        return this.workingDirectory;
      }
    }

    // WorkingDirectory
    private void setWorkingDirectory(string value)
    {
      this.workingDirectory = value;
    }

    /// <summary>
    ///   Gets the error message to be displayed when <see cref="CommandLineClientExe"/> can't be invoked.
    /// </summary>
    protected string ClientNotFoundErrorMessage
    {
      get
      {
        // Returns null instead of a message when no executable name is defined.
        if (String.IsNullOrEmpty(this.CommandLineClientExe))
          return null;

        return String.Format(CultureInfo.CurrentCulture, "Cannot invoke {0}. Check if executable is in the path or location is specified in the settings.", this.CommandLineClientExe);
      }
    }

    /// <summary>
    /// Gets a value indicating wheter or not checking the client should take place for each repository.
    /// </summary>
    /// <value><c>true</c> if set; otherwise, <c>false</c>.</value>
    protected virtual bool CheckClientForEachRepository
    {
      get
      {
        // With false, one client check result is shared by all repositories of the same type in
        // the process.
        return false;
      }
    }

    #endregion Properties

    #region Public Methods

    /// <summary>
    ///   Dispose the <see cref="VCConnection"/> and associated objects.
    /// </summary>
    public void Dispose()
    {
      // Suppressing finalization after the managed dispose keeps the finalizer from calling
      // Dispose(false) later.
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    ///   Download file from version control to a specified location.
    ///   If revision is empty, nothing is downloaded.
    /// </summary>
    /// <param name="relativeFilePath">Relative path to the file.</param>
    /// <param name="revisionId">Revision Id.</param>
    /// <param name="targetFilePath">Local path where the file shall be downloaded.</param>
    public VCOperationResultType DownloadFileTo(string relativeFilePath, string revisionId, string targetFilePath)
    {
      // An empty revision means nothing is downloaded, and Success is returned without checking
      // the client or logging on.
      if (String.IsNullOrEmpty(revisionId))
        return VCOperationResultType.Success;

      // Set inside the delegate when a download failure was absorbed; read after PerformFunction
      // returns.
      bool useCache = false;

      VCOperationResultType result = this.PerformFunction(
        (info) =>
          {
            try
            {
              this.DownloadFileToInternal(info, relativeFilePath, revisionId, targetFilePath);
            }
            catch (VCException exception)
            {
              // Errors flagged to be shown and cancellations propagate to PerformFunction, which
              // turns them into result types or logon retries; any other VCException is absorbed.
              if ((exception.MustBeShown) || (exception.OperationResultType == VCOperationResultType.Canceled))
                throw;

              // Before the failure is absorbed, connections with authentication re-run the
              // connection check. A VCException from that check escapes to PerformFunction just as
              // a download error would.
              if (this.SupportsAuthentication)
                this.CheckConnectionInternal(info);

              useCache = true;
            }
          });

      // An absorbed failure is reported as Success unless the overall result was Canceled.
      if ((result != VCOperationResultType.Canceled) && useCache)
        result = VCOperationResultType.Success;

      return result;
    }

    // DownloadFileTo
    /// <summary>
    ///   Method returns a list of <see cref="VCRevisionChange"/> for certain revision ids.
    /// </summary>
    /// <param name="revisionIds">Revision ids.</param>
    public VCOperationResult<VCRevisionChange[]> GetChanges(params string[] revisionIds)
    {
      // revisionIds is passed to the subclass unchanged; called with no arguments, it is an empty
      // array.
      return this.PerformFunction(info => this.GetChangesInternal(info, revisionIds));
    }

    // GetChanges

    /// <summary>
    ///   Method converts internal representation of a revision to a string that can be displayed to user.
    /// </summary>
    /// <param name="revisionId">Internal representation of a revision.</param>
    /// <returns>A string that can be displayed to user instead of internal representation.</returns>
    public VCOperationResult<string> GetDisplayRevisionId(string revisionId)
    {
      // Empty input maps to an empty display id without any client check or logon.
      if (String.IsNullOrEmpty(revisionId))
        return new VCOperationResult<string>(VCOperationResultType.Success, string.Empty);

      return this.PerformFunction(info => this.GetDisplayRevisionIdInternal(info, revisionId));
    }

    // GetDisplayRevisionId

    /// <summary>
    ///   Method returns id of the previous revision for a certain revision.
    /// </summary>
    /// <param name="revisionId">The revision.</param>
    /// <returns>The revision id from the version control.</returns>
    public VCOperationResult<string> GetParentRevisionId(string revisionId)
    {
      // A failed operation leaves Value at its default null, so callers get an empty string
      // together with the failure type. A successful null parent also becomes an empty string.
      var result = this.PerformFunction(info => this.GetParentRevisionIdInternal(info, revisionId));

      if (result.Value == null)
            return new VCOperationResult<string>(result.ResultType, String.Empty);

      return result;
    }

    // GetParentRevisionId
    /// <summary>
    ///   Queries the <see cref="VCConnection"/> for related work item.
    /// </summary>
    ///
    /// <param name="revisionIds"> Specifies the job for which to return information.
    ///                  </param>
    ///
    /// <returns>
    ///   One or more <see cref="WorkItem"/>. of a job.
    /// </returns>
    public VCOperationResult<WorkItem[]> GetRelatedWorkItems(string[] revisionIds)
    {
      // The base GetRelatedWorkItemsInternal throws NotSupportedException. That is not a
      // VCException, so it leaves PerformFunction uncaught; check SupportsRelatedWorkItems first.
      return this.PerformFunction(info => this.GetRelatedWorkItemsInternal(info, revisionIds));
    }

    // GetRelatedWorkItems

    /// <summary>
    ///   Method converts a string that can be getted from user to an internal representation of a revision.
    /// </summary>
    /// <param name="displayRevisionId">The string that can be getted from user.</param>
    /// <returns>The internal representation of a revision.</returns>
    public VCOperationResult<string> GetRevisionId(string displayRevisionId)
    {
      // Empty input maps to an empty revision id without any client check or logon.
      if (String.IsNullOrEmpty(displayRevisionId))
        return new VCOperationResult<string>(VCOperationResultType.Success, string.Empty);

      return this.PerformFunction(info => this.GetRevisionIdInternal(info, displayRevisionId));
    }

    // GetRevisionId

    /// <summary>
    ///   Method returns a list of information about repository revisions.
    /// </summary>
    /// <param name="filter">Revisions filter.</param>
    public VCOperationResult<VCRevision[]> GetRevisions(VCRevisionsFilter filter)
    {
      return this.PerformFunction(info => this.GetRevisionsInternal(info, filter));
    }

    // GetRevisions
    /// <summary>
    ///   Method that checks if <see cref="CommandLineClientExe"/> exists.
    /// </summary>
    /// <returns>
    ///   True if exists, otherwise returns False.
    /// </returns>
    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification="We rethrow all exceptions to our exception helper class.")]
    public bool CheckClientExisting()
    {
      // Calls the client check directly, neither reading nor updating ClientCheckCache.
      try
      {
        this.CheckVersionControlClient();
        return true;
      }
      catch
      {
        // We catch all exceptions because we have to show them to user inside
        // the UI application. This method only checks the availability of
        // source control client.
        return false;
      }
    }

    // CheckClientExisting

    /// <summary>
    ///   Performs authentication on the version control system if needed.
    /// </summary>
    /// <param name="prompt">Pass true if dialog to enter credentials should be shown to the user. </param>
    public virtual void Authenticate(bool prompt)
    {
    }

    /// <summary>
    ///   Tests connection to the version control system.
    /// </summary>
    /// <returns>
    ///   <see langword="true"/> if test connection succeeded; otherwise, <see langword="false"/>.
    /// </returns>
    public bool TestConnection()
    {
      // While this flag is set, PerformFunction always lets the credentials dialog open, even
      // after a successful connect.
      this.testConnectionInProgress = true;

      try
      {
        // The base CheckConnectionInternal does nothing, so without an override this reports
        // Success once the client check and logon events pass.
        return this.PerformFunction(this.CheckConnectionInternal) == VCOperationResultType.Success;
      }
      finally
      {
        // Reset in finally so that an exception cannot leave later operations always prompting.
        this.testConnectionInProgress = false;
      }
    }

    // TestConnection

    /// <summary>
    ///   Gets a revision for a certain file.
    /// </summary>
    /// <param name="filePath">A full file path.</param>
    /// <returns>
    ///   A revision string or <see langword="null"/>.
    /// </returns>
    public VCOperationResult<string> GetCurrentRevision(string filePath)
    {
      // The path is resolved once, before PerformFunction, so every logon retry uses the same
      // resolved path.
      string actualPath = PathHelper.GetActualPathName(filePath);

      return this.PerformFunction(info => this.GetCurrentRevisionInternal(info, actualPath));
    }

    /// <summary>
    ///   Method returns a list of revisions that match to certain filter criterions.
    /// </summary>
    /// <param name="filter">Revisions filter.</param>
    public VCOperationResult<VCRevision[]> GetChanges(VCRevisionsFilter filter)
    {
      // Runs the same GetRevisionsInternal query as GetRevisions.
      return this.PerformFunction(info => this.GetRevisionsInternal(info, filter));
    }

    /// <summary>
    ///   Gets all files from the repository.
    /// </summary>
    /// <returns>
    ///   A list of files.
    /// </returns>
    public string[] GetAllFiles()
    {
      // Any non-Success result, including Canceled, collapses to null.
      var result = this.PerformFunction(this.GetAllFilesInternal);
      if (result.ResultType != VCOperationResultType.Success)
        return null;

      // A null list from the subclass becomes an empty array, so null from this method always
      // means failure.
      if (result.Value == null)
        return new string[0];

      // Converts forward slashes to the local separator. On Windows, src/app/main.cs becomes
      // src\app\main.cs.
      return Array.ConvertAll(result.Value, (value) => value.Replace('/', Path.DirectorySeparatorChar));
    }

    /// <summary>
    ///   Gets a list of branches defined in the repository.
    /// </summary>
    /// <param name="revision">A revision.</param>
    public VCOperationResult<string[]> GetBranches(string revision = null)
    {
      // Duplicate branch names from the subclass are removed. The base GetBranchesInternal throws
      // NotSupportedException, which passes through PerformFunction uncaught.
      return this.PerformFunction(info => this.GetBranchesInternal(info, revision).Distinct().ToArray());
    }

    #endregion Public Methods

    #region Methods

    /// <summary>
    ///   Creates a command execution exception that contains output information.
    /// </summary>
    /// <param name="text">An error message.</param>
    /// <param name="outputReader">A string with command output.</param>
    /// <param name="exception">An original command execution exception.</param>
    /// <returns>
    ///   An exception that contains output information.
    /// </returns>
    protected static VCException CreateExceptionWithOutput(string text, StringReader outputReader, Exception exception)
    {
      string resultText;

      // Command output is appended only when the reader is a StringReaderEx; a plain StringReader
      // yields just the message.
      if (outputReader is StringReaderEx)
        resultText = String.Format(CultureInfo.CurrentCulture, "{0}" + Environment.NewLine + Environment.NewLine + "Command output:" + Environment.NewLine + "{1}", text, ((StringReaderEx)outputReader).GetString());
      else
        resultText = text;

      // The given exception becomes the InnerException, so its details stay available to handlers.
      return new VCException(resultText, exception);
    }

    /// <summary>
    ///   Gets an error from an inner exception.
    /// </summary>
    /// <param name="exception">An exception.</param>
    /// <returns>
    ///   An original error or <see langword="null"/> if it cannot be determined.
    /// </returns>
    [SuppressMessage("Microsoft.Globalization", "CA1309:UseOrdinalStringComparison", Justification = "This item should not be compared with OrdinalCulture. It must consider some culture.")]
    protected static string GetOriginalCommandLineError(Exception exception)
    {
      if ((exception != null) && (!String.IsNullOrEmpty(exception.Message)))
      {
        // Finds the first space followed by 0x, compared with the invariant culture.
        int indexOfInvocationErrorCode = exception.Message.IndexOf(" 0x", StringComparison.InvariantCulture);

        // Messages without that marker yield null.
        if (indexOfInvocationErrorCode >= 0)
        {
          // The returned text starts ten characters past the marker's index and is trimmed, so the
          // marker and the characters right after it are dropped.
          string trimmedError = exception.Message.Substring(indexOfInvocationErrorCode + 9 + 1).Trim();

          return trimmedError;
        }
      }

      return null;
    }

    /// <summary>
    ///   Checks tracked version control connection.
    /// </summary>
    protected virtual void CheckConnectionInternal(VCLogOnInfo logOnInfo)
    {
    }

    /// <summary>
    ///   Checks tracked version control client.
    /// </summary>
    protected virtual void CheckVersionControlClient()
    {
    }

    /// <summary>
    ///   Clears all resources held by the <see cref="VCConnection"/> object.
    /// </summary>
    /// <param name="disposing">A value indicating whether managed resources should be released.</param>
    protected virtual void Dispose(bool disposing)
    {
    }

    /// <summary>
    ///   Method converts internal representation of a revision to a string that can be displayed to user.
    /// </summary>
    /// <param name="logOnInfo">Information for the logon.</param>
    /// <param name="revisionId">Internal representation of a revision.</param>
    /// <returns>A string that can be displayed to user instead of internal representation.</returns>
    protected virtual string GetDisplayRevisionIdInternal(VCLogOnInfo logOnInfo, string revisionId)
    {
      // Identity mapping by default; subclasses override this when display ids differ from
      // internal ids.
      return revisionId;
    }

    /// <summary>
    ///   Queries the <see cref="VCConnection"/> for related work item.
    /// </summary>
    /// <param name="logOnInfo">Information for the logon.</param>
    /// <param name="revisionIds">
    ///   Specifies the job for which to return information.
    /// </param>
    ///
    /// <returns>
    ///   One or more <see cref="WorkItem"/>. of a job.
    /// </returns>
    protected virtual WorkItem[] GetRelatedWorkItemsInternal(VCLogOnInfo logOnInfo, string[] revisionIds)
    {
      // NotSupportedException is not a VCException, so PerformFunction does not catch it.
      throw new NotSupportedException();
    }

    /// <summary>
    ///   Method converts a string that can be getted from user to an internal representation of a revision.
    /// </summary>
    /// <param name="logOnInfo">Information for the logon.</param>
    /// <param name="displayRevisionId">The string that can be getted from user.</param>
    /// <returns>The internal representation of a revision.</returns>
    protected virtual string GetRevisionIdInternal(VCLogOnInfo logOnInfo, string displayRevisionId)
    {
      return displayRevisionId;
    }

    /// <summary>
    /// Gets a list of branches defined in the repository.
    /// </summary>
    /// <param name="logOnInfo">Information for the log on.</param>
    /// <param name="revision">A revision.</param>
    /// <returns>
    /// An array of branch names.
    /// </returns>
    protected virtual string[] GetBranchesInternal(VCLogOnInfo logOnInfo, string revision)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    ///   Method that raises the <see cref="Connected"/> event.
    /// </summary>
    /// <param name="e">Values for the event.</param>
    protected void OnConnected(VCConnectionEventArgs e)
    {
      // Handlers run synchronously on the calling thread, and any exception they throw goes to the
      // caller of the operation.
      if (connected != null)
        connected(this, e);
    }

    // OnConnected
    /// <summary>
    ///   Method that raises the <see cref="CredentialsRequired"/> event.
    /// </summary>
    /// <param name="e">Values for the event.</param>
    protected void OnCredentialsRequired(VCConnectionEventArgs e)
    {
      if (credentialsRequired != null)
        credentialsRequired(this, e);
    }

    // OnCredentialsRequired

    /// <summary>
    ///   Method that raises the <see cref="Error"/> event.
    /// </summary>
    /// <param name="exception">A exception.</param>
    protected void OnError(VCException exception)
    {
      // The VCExceptionEventArgs wrapper is created only when there are subscribers.
      if (error != null)
        error(this, new VCExceptionEventArgs(exception));
    }

    // OnError

    /// <summary>
    ///   Method that raises the <see cref="LogOnInfoCreated"/> event.
    /// </summary>
    /// <param name="e">Values for the event.</param>
    protected void OnLogOnInfoCreated(VCConnectionEventArgs e)
    {
      // Raised once per authenticated operation, before the logon loop, with a fresh VCLogOnInfo
      // that handlers can fill in or replace.
      if (logOnInfoCreated != null)
        logOnInfoCreated(this, e);
    }

    // OnLogOnInfoCreated

    /// <summary>
    ///   Method that checks if <see cref="WorkingDirectory"/> is not empty and exists.
    /// </summary>
    /// <param name="command">A command is an exception description.</param>
    protected void CheckWorkingDirectory(string command)
    {
      // A null or empty working directory passes; only a directory that is set but missing throws.
      if ((string.IsNullOrEmpty(this.WorkingDirectory) == false) && (Directory.Exists(this.WorkingDirectory) == false))
      {
        var text = new StringBuilder();

        // The command is included ahead of the error text only when one is given.
        if (String.IsNullOrEmpty(command) == false)
        {
          text.Append("Command: ");
          text.AppendLine(command);
        }

        text.Append("Error: ");
        text.AppendLine(string.Format(CultureInfo.InvariantCulture, "Working directory \"{0}\" not found.", this.WorkingDirectory));
        text.AppendLine("Possibly you have incorrect settings.");
        throw new VCException(text.ToString());
      }
    }

    // CheckWorkingDirectory

    /// <summary>
    ///   Validates a command error output.
    /// </summary>
    /// <param name="command">A command.</param>
    /// <param name="error">An output error.</param>
    /// <param name="executorResult">The executor result value.</param>
    protected void CheckCommandError(string command, string error, ProcessExecutorResult executorResult)
    {
      // Empty error output means no failure. Any non-empty error text throws, whatever the
      // executor result was.
      if (String.IsNullOrEmpty(error))
        return;

      var text = new StringBuilder();

      if (String.IsNullOrEmpty(command) == false)
      {
        text.Append("Command: ");
        // Prefixing the executable name makes the report read as a full command line, for example
        // client.exe status.
        if (String.IsNullOrEmpty(this.CommandLineClientExe) == false)
        {
          text.Append(this.CommandLineClientExe);
          text.Append(' ');
        }

        text.AppendLine(command);
      }

      if (String.IsNullOrEmpty(this.WorkingDirectory) == false)
      {
        text.Append("Working directory: ");
        text.AppendLine(this.WorkingDirectory);
      }

      text.Append("Error: ");
      text.AppendLine(error);
      // CommonError makes the logon loop in PerformFunction try again with new credentials. The
      // last argument passes whether the executor reported Cancelled.
      throw new VCException(text.ToString(), null, VCOperationResultType.CommonError, executorResult == ProcessExecutorResult.Cancelled);
    }

    /// <summary>
    /// Maps a revision id to its list of changes.
    /// </summary>
    protected class RevisionToChangesDictionary : Dictionary<string, IList<VCRevisionChange>>
    {
    }

    // RevisionToChangesDictionary

    /// <summary>
    ///   Gets changes from the cache.
    /// </summary>
    /// <param name="revisions">A list of revisions to look in the cache.</param>
    /// <param name="revisionToChanges">
    ///   A dictionary that contains <see cref="VCRevision"/> and corresponding <see cref="VCRevisionChange"/> collection.
    /// </param>
    /// <param name="remainRevisions">A list of remaining revisions.</param>
    [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", Justification = "It is a required out parameter.")]
    protected void GetCachedChanges(string[] revisions, out RevisionToChangesDictionary revisionToChanges, out string[] remainRevisions)
    {
      // Splits revisions into those found in RevisionCache and those still to fetch;
      // remainRevisions keeps the input order. Ids must be distinct, because a cached id listed
      // twice makes Add throw.
      revisionToChanges = new RevisionToChangesDictionary();
      var remain = new List<string>();
      foreach (string revision in revisions)
      {
        IList<VCRevisionChange> changes = RevisionCache.GetCachedChanges(this, revision);
        if (changes != null)
          revisionToChanges.Add(revision, changes);
        else
          remain.Add(revision);
      }

      remainRevisions = remain.ToArray();
    }

    // GetCachedChanges

    /// <summary>
    ///   Merge revision change lists.
    /// </summary>
    /// <param name="revisionToChanges">
    ///   A dictionary that contains <see cref="VCRevision"/> and corresponding <see cref="VCRevisionChange"/> collection.
    /// </param>
    /// <param name="selectedRevisions">A list of revision ids.</param>
    /// <returns>
    ///   Returns an array with merged revision changes.
    /// </returns>
    protected VCRevisionChange[] MergeRevisionChanges(RevisionToChangesDictionary revisionToChanges, string[] selectedRevisions)
    {
      // Revisions that were fetched but not requested are still cached, with false as the last
      // argument, so the fetch is not wasted.
      var allRevisions = new HashSet<string>(revisionToChanges.Keys);

      foreach (string revision in selectedRevisions)
        allRevisions.Remove(revision);

      // These revisions are unrequested
      foreach (string revision in allRevisions)
        RevisionCache.CacheChanges(this, revision, revisionToChanges[revision], false);

      // Merge all files of requested revisions in one list.
      var changesIndexes = new Dictionary<string, int>();
      var changeList = new List<VCRevisionChange>();

      // Requested revisions are processed in the given order, so later revisions fold onto earlier
      // ones for the same file.
      foreach (string revisionId in selectedRevisions)
      {
        IList<VCRevisionChange> revisionChanges;
        revisionToChanges.TryGetValue(revisionId, out revisionChanges);

        // A requested revision with no entry is cached as an empty change list.
        if (revisionChanges == null)
          revisionChanges = new List<VCRevisionChange>();

        RevisionCache.CacheChanges(this, revisionId, revisionChanges, true);

        foreach (VCRevisionChange change in revisionChanges)
        {
          int index;
          // A file already in the list keeps its first position, and RevisionHelper combines the
          // earlier change with the current one into one operation.
          if (changesIndexes.TryGetValue(change.RelativeFilePath, out index))
          {
            VCOperationInfo operationInfo = RevisionHelper.GetRevisionChangeOperationInfo(changeList[index], change);
            // If the combined operation equals the current change type and has no base path, the
            // current change replaces the earlier one as it is. Otherwise a new change carries the
            // combined operation and base path.
            if ((operationInfo.Operation == change.ChangeType) && (string.IsNullOrEmpty(operationInfo.BasePath)))
              changeList[index] = change;
            else
              changeList[index] = new VCRevisionChange(
                change.RelativeFilePath,
                operationInfo.BasePath,
                operationInfo.Operation);
          }
          else
          {
            // Each new file records its list index so that later revisions find it by path without
            // scanning the list.
            changesIndexes.Add(change.RelativeFilePath, changeList.Count);
            changeList.Add(change);
          }
        }
      }

      {
        // Drops every entry whose path is the OldRelativeFilePath of another entry. For example, a
        // change for a.cs is removed when some change names a.cs as its old path.
        var oldChanges = changeList.Where(x => !String.IsNullOrEmpty(x.OldRelativeFilePath));
        changeList.RemoveAll(
          delegate(VCRevisionChange change)
          {
            return oldChanges.Any(x => x.OldRelativeFilePath == change.RelativeFilePath);
          });
      }

      return changeList.ToArray();
    }

    /// <summary>
    /// Adapter for operations without a value: runs the action through the generic PerformFunction
    /// and keeps only the result type.
    /// </summary>
    private VCOperationResultType PerformFunction(Action<VCLogOnInfo> logOnAction)
    {
      Func<VCLogOnInfo, object> action =
        (info) =>
        {
          logOnAction(info);
          return null;
        };

      var operationResult = this.PerformFunction(action);

      return operationResult.ResultType;
    }

    /// <summary>
    /// Records the outcome either way and rethrows on failure, so callers still see the error.
    /// </summary>
    private void PopulateClientCache(string clientCacheKey)
    {
      try
      {
        this.CheckVersionControlClient();
        ClientCheckCache[clientCacheKey] = true;
      }
      catch
      {
        ClientCheckCache[clientCacheKey] = false;
        throw;
      }
    }

    /// <typeparam name="TResultValue">Type of return value.</typeparam>
    /// <param name="operation">An operation to run with logon information.</param>
    ///
    /// <returns>
    ///   An operation result object that contains result type and a value if the operation was successful.
    /// </returns>
    private VCOperationResult<TResultValue> PerformFunction<TResultValue>(Func<VCLogOnInfo, TResultValue> operation)
    {
      // result stays at its default when the operation fails, so failed results always carry
      // default(TResultValue).
      TResultValue result = default(TResultValue);

      // Example: a repository type named Local, with CheckClientForEachRepository true and working
      // directory C:\Repo, gives the key LocalC:\Repo.
      string clientCacheKey = this.RepositoryInfo.Type.ToString();
      if (this.CheckClientForEachRepository)
        clientCacheKey += this.WorkingDirectory ?? string.Empty;
      bool clientIsValid;
      // A missing key leaves clientIsValid false, exactly like a cached failure.
      ClientCheckCache.TryGetValue(clientCacheKey, out clientIsValid);

      try
      {
        if (!clientIsValid)
          this.PopulateClientCache(clientCacheKey);

        // Without authentication the operation runs once inside this try, with null logon info.
        if (this.SupportsAuthentication == false)
        {
          result = operation(null);
          return new VCOperationResult<TResultValue>(VCOperationResultType.Success, result);
        }
      }
      catch (VCException exception)
      {
        // Cancellations return quietly; any other failure raises Error.
        if (exception.OperationResultType != VCOperationResultType.Canceled)
        {
          // clientIsValid is true here only when the check was skipped and the operation itself
          // failed. In that case the client is checked again, and its error, if any, replaces the
          // operation's error.
          if (clientIsValid)
          {
            try
            {
              this.PopulateClientCache(clientCacheKey);
            }
            catch (VCException newException)
            {
              exception = newException;
            }
          }

          this.OnError(exception);
        }

        // Exceptions other than VCException are not caught and reach the caller.
        return new VCOperationResult<TResultValue>(exception.OperationResultType, default(TResultValue));
      }

      // Handlers of LogOnInfoCreated may fill in or replace LogOnInfo. The loop reads its flags
      // from the object captured here, while the operation uses eventArgs.LogOnInfo.
      var eventArgs = new VCConnectionEventArgs(this, new VCLogOnInfo(), String.Empty);
      this.OnLogOnInfoCreated(eventArgs);
      var logonInfo = eventArgs.LogOnInfo;

      // After we opened authentication window  and canceled it,
      // we need to open it again. attemptNumber counts attempts to do it.
      int attemptNumber = 1;

      bool allowAsk = false;

      while (true)
      {
        // Default credentials means a Local repository that uses Windows authentication or has no
        // user name.
        bool defaultCredentialsAreUsed =
          (logonInfo.UseWindowsAuthentication || string.IsNullOrEmpty(logonInfo.User)) &&
          this.RepositoryInfo.Type == RepositoryType.None;

        // Decides whether the credentials dialog may open. It may always open during
        // TestConnection and after an error, and never right after a successful connect or on a
        // first attempt with default credentials. Otherwise it opens only when the password may
        // not be saved.
        if (this.testConnectionInProgress)
          allowAsk = true;
        else if (!String.IsNullOrEmpty(eventArgs.PreviousLogOnError))
        {
          // Example: default credentials fail on attempt 1 with CommonError. On attempt 2 allowAsk
          // is still false, so the stored error is cleared and the dialog opens without showing
          // it.
          if ((attemptNumber == 2) && defaultCredentialsAreUsed && !allowAsk)
            eventArgs.PreviousLogOnError = string.Empty;

          allowAsk = true;
        }
        else if (logonInfo.IsLastConnectSuccessful)
          allowAsk = false;
        else if ((attemptNumber == 1) && defaultCredentialsAreUsed)
          allowAsk = false;
        else
          allowAsk = !logonInfo.AllowSavePassword;
        
        logonInfo.PromptUserForCredentials = allowAsk;
        this.OnCredentialsRequired(eventArgs);

        // Cancellation by a handler returns Canceled without raising Error.
        if (eventArgs.Cancel)
          return new VCOperationResult<TResultValue>(VCOperationResultType.Canceled, default(TResultValue));

        try
        {
          result = operation(eventArgs.LogOnInfo);
          // Marks success so that the next operation does not prompt.
          eventArgs.LogOnInfo.IsLastConnectSuccessful = true;
          this.OnConnected(eventArgs);
          return new VCOperationResult<TResultValue>(VCOperationResultType.Success, result);
        }
        catch (VCException exception)
        {
          // The first failure after a cached valid check triggers one fresh client check.
          // clientIsValid is cleared so later attempts do not repeat it.
          if (clientIsValid)
          {
            clientIsValid = false;

            try
            {
              this.PopulateClientCache(clientCacheKey);
            }
            catch (VCException newException)
            {
              this.OnError(newException);
              return new VCOperationResult<TResultValue>(newException.OperationResultType, default(TResultValue));
            }
          }

          // Only CommonError is retried; any other type, such as Canceled, is returned without
          // raising Error.
          if (exception.OperationResultType != VCOperationResultType.CommonError)
            return new VCOperationResult<TResultValue>(exception.OperationResultType, default(TResultValue));

          // The message goes to the next CredentialsRequired handlers, and clearing
          // IsLastConnectSuccessful keeps later operations from skipping the prompt.
          eventArgs.PreviousLogOnError = exception.Message;
          eventArgs.LogOnInfo.IsLastConnectSuccessful = false;
        }
        finally
        {
          // Counted in finally so that every pass advances attemptNumber. The loop has no limit
          // and ends only on success, cancellation, a non-CommonError failure or a failed client
          // check.
          attemptNumber++;
        }
      }
    }

    #endregion Methods
  }

  // VCConnection
}
