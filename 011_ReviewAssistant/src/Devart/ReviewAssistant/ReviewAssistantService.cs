/*
 * Connects the review add-in to the Visual Studio shell. The constructor applies the theme colors
 * and then runs Initialize. Initialize registers shared services in GlobalServiceProvider, starts
 * helper subsystems, subscribes to shell broadcasts and to options, storage, version-control and
 * IPC events, loads saved options, optionally fetches storage data and binds menu commands. Each
 * incoming IPC batch is split into read-state updates, which run together inside one
 * unread-tracker update and options synchronization, and other service actions, which run
 * afterwards. Storage errors are sorted by walking exception chains into communication results,
 * and these drive the status bar, a password dialog or a connection error window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.DirectoryServices.Protocols;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using System.Windows;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Devart.Common;
using Devart.Common.Ipc;
using Devart.ReviewAssistant;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Reports;
using Devart.ReviewAssistant.Store;
using Devart.ReviewAssistant.VersionControl;
using Devart.ReviewAssistant.View;
using Devart.ReviewAssistant.WorkItems;

namespace Devart.ReviewAssistant
{
  /// <summary>
  /// Implements the shell broadcast and property-event sinks so the instance can be passed to
  /// AdviseBroadcastMessages and AdviseShellPropertyChanges; only broadcasts are acted on.
  /// </summary>
  public sealed class ReviewAssistantService : IVsBroadcastMessageEvents, IVsShellPropertyEvents, IDisposable
  {
    private readonly ReviewAssistantPackage m_package;
    /// <summary>
    /// Created by CreateCommands only when the package supplies an OleMenuCommandService; it stays
    /// null otherwise.
    /// </summary>
    private CommandHandler m_commandHandler;
    /// <summary>
    /// Set after a new password is accepted in Storage_Error. The next Storage.Updated handler
    /// clears it and, if storage is still empty, requests data again once with GetData(true).
    /// </summary>
    private bool m_applySvnPassword;
    /// <summary>
    /// Advise cookie from IVsShell; zero means not advised, and Dispose relies on that to skip
    /// unadvising.
    /// </summary>
    private uint m_broadcastID;
    private uint m_shellID;
    /// <summary>
    /// Kept so Dispose can detach the exact delegate instance from IpcCommandReceived, since a
    /// newly built lambda would not match it.
    /// </summary>
    private IpcCommandEventHandler<IpcCommandContainer, IpcResult> m_ipcCommandHandler;

    public ReviewAssistantService(ReviewAssistantPackage package)
    {
      this.m_package = package;
      // Theme colors are read before Initialize, so the reports theme is set even before the
      // broadcast subscription exists.
      this.LoadThemeColors();
      this.Initialize();
    }

    /// <summary>
    /// Static teardown of subsystems started in Initialize (VCDownloadService,
    /// DocumentObserverHost); it is separate from Dispose and leaves instance subscriptions alone.
    /// </summary>
    public static void Uninitialize()
    {
      ClipboardService.Deinitialize();
      VCDownloadService.Deinitialize();
      DocumentObserverHost.Destroy();
    }

    /// <summary>
    /// Runs in two guarded phases, each catching and reporting its own exception, so a failure
    /// while registering services or subscriptions still lets options loading, the storage fetch
    /// and command creation run.
    /// </summary>
    public void Initialize()
    {
      try
      {
        // The package is registered under three keys, so consumers can look it up as the shell
        // Package, the concrete package type or a plain IServiceProvider.
        GlobalServiceProvider.AddService<Microsoft.VisualStudio.Shell.Package>(this.m_package);
        GlobalServiceProvider.AddService<ReviewAssistantPackage>(this.m_package);
        GlobalServiceProvider.AddService<IServiceProvider>(this.m_package);
        GlobalServiceProvider.AddService<IOperationFailedProvider>(new VsOperationFailedProvider());
        GlobalServiceProvider.AddService<IToolWindowManager>(VsToolWindowManager.Instance);
        GlobalServiceProvider.AddService<IDocumentObserver>(OpenDocumentTracker.GetInstance());
        GlobalServiceProvider.AddService<IDiffExecutor>(VsDiffExecutor.Instance);
        GlobalServiceProvider.AddService<IBarManager>(VsBarManager.Instance);
        GlobalServiceProvider.AddService<IResourceManager>(VsResourceManager.Instance);
        GlobalServiceProvider.AddService<ICommentHighlighter>(new VsCommentHighlighter());
        GlobalServiceProvider.AddService<ColorThemeWatcher>(new ColorThemeWatcher());
        GlobalServiceProvider.AddService<IReportManager>(new VsReportManager());
        AppCloseListener.InitializeListener();
        VsLanguageServiceUtils.Initialize(this.m_package);
        VsDocumentUtils.Initialize(this.m_package);
        ChangeResolver.Initialize();
        VCDownloadService.Initialize();
        DocumentObserverHost.Create();
        // Without the shell service no advice is made and both cookies stay zero.
        IVsShell service1 = this.m_package.GetService<SVsShell, IVsShell>();
        if ((object) service1 != null)
        {
          service1.AdviseBroadcastMessages((IVsBroadcastMessageEvents) this, out this.m_broadcastID);
          service1.AdviseShellPropertyChanges((IVsShellPropertyEvents) this, out this.m_shellID);
        }
        // MainWindow_Closing can veto the close and detaches itself once the close is allowed.
        AppCloseListener.MainWindowClose += new CancelEventHandler(ReviewAssistantService.MainWindow_Closing);
        // Saves the options on every change, except while they are being loaded or while IPC
        // read-state updates are synchronizing unread options.
        ReviewAssistantOptions.Instance.Changed.AddHandler(this, (EventHandler) ((param0, param1) =>
        {
          ReviewAssistantOptions instance = ReviewAssistantOptions.Instance;
          if (((SerializableModel) instance).IsLoading || instance.UnreadOptions.IsSynchronizing)
            return;
          try
          {
            string optionsPath = ReviewAssistantService.GetOptionsPath();
            // The folder is created before saving so the first save works when it does not exist
            // yet; any exception during the save is discarded.
            Directory.CreateDirectory(Path.GetDirectoryName(optionsPath));
            ((SerializableModel) ReviewAssistantOptions.Instance).Save(optionsPath);
          }
          catch
          {
          }
        }));
        SafeInvoker.Failed += new ParamEventHandler<Exception>(this.SafeInvoker_Failed);
        UnreadTracker.Instance.ChangesReceived += new ParamEventHandler<bool>(this.UnreadTracker_ChangesReceived);
        WorkItemService.ServiceProvider = (IServiceProvider) this.m_package;
        VCConnectionFactory.VCConnectionCreated += new EventHandler<VCConnectionEventArgs>(ReviewAssistantService.VCConnectionFactory_VCConnectionCreated);
        DelegateCommand.CommandExecuting += new ParamEventHandler<DelegateCommand, object>(this.DelegateCommand_CommandExecuting);
        DelegateCommand.CommandFailed += new ParamEventHandler<DelegateCommand, Exception>(this.DelegateCommand_CommandFailed);
        IpcService.Instance.InitializeListener(ListenerType.VisualStudio);
        // With no main window handle the whole batch is answered with Error and nothing runs.
        // Otherwise the result starts as Success and becomes NotSupported if any command is
        // neither a ping nor recognized, while the recognized commands still run. Example: a batch
        // of ping, review read state and an unknown command gives one unread action and the result
        // NotSupported.
        IpcService.Instance.IpcCommandReceived += this.m_ipcCommandHandler = new IpcCommandEventHandler<IpcCommandContainer, IpcResult>((param0, param1) =>
        {
          if (AppCloseListener.MainWindowHandle == IntPtr.Zero)
          {
            param1.Result = IpcResult.Error;
            return;
          }
          param1.Result = IpcResult.Success;
          List<Action> actionList1 = new List<Action>();
          List<Action> actionList2 = new List<Action>();
          foreach (IpcCommand command in param1.Command.Commands)
          {
            // Ping commands produce no action and leave the result unchanged.
            if (!(command is IpcPingCommand))
            {
              // A command is first tried as a read-state update and only then as a service
              // command.
              Action unreadAction = this.CreateHandlerForUnreadAction(command);
              if (unreadAction != null)
                actionList1.Add(unreadAction);
              else if (this.CreateHandlerForService(command) is Action action)
                actionList2.Add(action);
              else
                param1.Result = IpcResult.NotSupported;
            }
          }
          // All collected actions run immediately on the handler's thread, read-state ones first.
          new Action((Action) (() =>
          {
            if (actionList1.Count > 0)
            {
              // This bracket makes the options Changed handler skip saving while IPC updates
              // arrive, and BeginUpdate/EndUpdate groups the batch's read-state changes into one
              // update; the finally blocks keep both brackets balanced if an action throws.
              ReviewAssistantOptions.Instance.UnreadOptions.BeginSynchonization();
              try
              {
                UnreadTracker instance = UnreadTracker.Instance;
                instance.BeginUpdate();
                try
                {
                  foreach (Action action in actionList1)
                    action();
                }
                finally
                {
                  instance.EndUpdate();
                }
              }
              finally
              {
                ReviewAssistantOptions.Instance.UnreadOptions.EndSynchonization();
              }
            }
            // Service actions run after the brackets are closed, and they run even when the batch
            // held no read-state commands.
            foreach (Action action in actionList2)
              action();
          }))();
        });
        AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(ReviewAssistantService.AppDomain_CurrentDomain_AssemblyResolve);
      }
      catch (Exception ex)
      {
        VsOperationFailedProvider.HandleException(ex);
      }
      try
      {
        // Marks the thread running Initialize as the main thread for SafeInvoker.
        SafeInvoker.SetCurrentThreadAsMain();
        Storage.Instance.Error += new ParamEventHandler<ErrorInfo>(this.Storage_Error);
        // A pending password retry clears its flag first, so the forced GetData(true) is issued at
        // most once. With non-empty storage the status bar text is reset by passing null and the
        // hidden files are refreshed.
        Storage.Instance.Updated.AddHandler<ReviewAssistantService>(this, (EventHandler<StorageChangeEventArgs>) ((param0, param1) =>
        {
          if (this.m_applySvnPassword)
          {
            this.m_applySvnPassword = false;
            if (Storage.Instance.IsEmpty)
              Storage.Instance.GetData(true);
          }
          if (Storage.Instance.IsEmpty)
            return;
          this.SetStatusBarText((string) null);
          ReviewRepositoryViewModel.UpdateHiddenFiles();
        }));
        // Any exception from loading the options file is discarded and startup continues.
        try
        {
          ((SerializableModel) ReviewAssistantOptions.Instance).Load(ReviewAssistantService.GetOptionsPath());
        }
        catch
        {
        }
        // The initial fetch happens only when auto-update is enabled.
        if (ReviewAssistantOptions.Instance.ConnectionOptions.IsAutoUpdate)
          Storage.Instance.GetData(false);
        // Commands are bound after the options are loaded.
        this.CreateCommands();
        ToolWindowOpener.SetPackage(this.m_package);
      }
      catch (Exception ex)
      {
        VsOperationFailedProvider.HandleException(ex);
      }
    }

    /// <summary>
    /// Re-reads the theme colors on either of two specific message ids and ignores all others; it
    /// always returns 0.
    /// </summary>
    public int OnBroadcastMessage(uint msg, IntPtr wParam, IntPtr lParam)
    {
      if (msg == 794U || msg == 21U)
        this.LoadThemeColors();
      return 0;
    }

    /// <summary>
    /// Property changes are subscribed to but ignored.
    /// </summary>
    public int OnShellPropertyChange(int propid, object var) => 0;

    /// <summary>
    /// Unadvising uses the stored cookies and then zeroes them, so a second call does nothing with
    /// the shell. The handlers are removed with equal delegates built from the same instance
    /// methods.
    /// </summary>
    public void Dispose()
    {
      if (this.m_package.GetService<SVsShell, IVsShell>() is IVsShell service)
      {
        if (this.m_broadcastID != 0U)
          service.UnadviseBroadcastMessages(this.m_broadcastID);
        if (this.m_shellID != 0U)
          service.UnadviseShellPropertyChanges(this.m_shellID);
      }
      this.m_broadcastID = 0U;
      this.m_shellID = 0U;
      SafeInvoker.Failed -= new ParamEventHandler<Exception>(this.SafeInvoker_Failed);
      UnreadTracker.Instance.ChangesReceived -= new ParamEventHandler<bool>(this.UnreadTracker_ChangesReceived);
      DelegateCommand.CommandExecuting -= new ParamEventHandler<DelegateCommand, object>(this.DelegateCommand_CommandExecuting);
      DelegateCommand.CommandFailed -= new ParamEventHandler<DelegateCommand, Exception>(this.DelegateCommand_CommandFailed);
      Storage.Instance.Error -= new ParamEventHandler<ErrorInfo>(this.Storage_Error);
      if (this.m_ipcCommandHandler != null)
      {
        IpcService.Instance.IpcCommandReceived -= this.m_ipcCommandHandler;
        this.m_ipcCommandHandler = null;
      }
    }

    /// <summary>
    /// Vetoes the close when CheckAndResolveChanges(false) returns false. The handler is removed
    /// only once a close is allowed, so a cancelled close is checked again on the next attempt.
    /// </summary>
    private static void MainWindow_Closing(object sender, CancelEventArgs eventArgs)
    {
      eventArgs.Cancel = !Storage.Instance.CheckAndResolveChanges(false);
      if (eventArgs.Cancel)
        return;
      AppCloseListener.MainWindowClose -= new CancelEventHandler(ReviewAssistantService.MainWindow_Closing);
    }

    private static Assembly AppDomain_CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs e) => (Assembly) null;

    /// <summary>
    /// Maps communication, timeout and malformed-URI exceptions, and an ArgumentException with one
    /// particular parameter name, to CommunicationError with the exception message. An
    /// OperationResultException yields its own result, and anything else yields null. Only the
    /// exception passed in is checked, not its inner chain.
    /// </summary>
    private static OperationResult GetServiceCommunicationResult(Exception e)
    {
      OperationResult serviceCommunicationResult = (OperationResult) null;
      if (e is CommunicationException || e is TimeoutException || e is UriFormatException || e is ArgumentException && ((ArgumentException) e).ParamName == ResourceStringLoader.DecodeString(-128138198))
        serviceCommunicationResult = new OperationResult(OperationResultStatus.CommunicationError, e.Message);
      else if (e is OperationResultException)
        serviceCommunicationResult = ((OperationResultException) e).OperationResult;
      return serviceCommunicationResult;
    }

    /// <summary>
    /// Walks e and its InnerException chain and returns CommunicationError for the first exception
    /// of type TException, optionally with a resource text appended; returns null when none matches
    /// or e is null. Example: a WebException wrapping a SocketException matches
    /// TException=SocketException at the second level.
    /// </summary>
    private static OperationResult GetLdapCommunicationResult<TException>(Exception e, bool appendReconnectMessage) where TException : Exception
    {
      for (; e != null; e = e.InnerException)
      {
        if (e is TException)
        {
          string message = e.Message;
          if (appendReconnectMessage)
            message += ResourceStringLoader.DecodeString(-128138208);
          return new OperationResult(OperationResultStatus.CommunicationError, message);
        }
      }
      return (OperationResult) null;
    }

    /// <summary>
    /// The options file lives under the user's application-data folder.
    /// </summary>
    private static string GetOptionsPath() => Path.Combine(ProductPaths.UserAppDataFolder, ResourceStringLoader.DecodeString(-128137314));

    /// <summary>
    /// Caches the log-on info per repository after a successful connection, so
    /// Connection_LogOnInfoCreated can reuse it later.
    /// </summary>
    private static void Connection_Connected(object sender, VCConnectionEventArgs e)
    {
      ReviewAssistantOptions.Instance.VersionControlOptions.PutLoginInfoToCache(e.Connection.RepositoryInfo, e.LogOnInfo);
    }

    /// <summary>
    /// The login dialog is shown only when the log-on info asks for prompting; a false dialog
    /// result cancels the connection attempt.
    /// </summary>
    private static void Connection_CredentialsRequired(object sender, VCConnectionEventArgs e)
    {
      if (!e.LogOnInfo.PromptUserForCredentials)
        return;
      e.Cancel = !VCLoginDialog.ShowDialog(e.Connection.RepositoryInfo, e.LogOnInfo, e.PreviousLogOnError);
    }

    private static void Connection_Error(object sender, VCExceptionEventArgs e) => MessageWindow.Show(ResourceStringLoader.DecodeString(-128137331), MessageIconType.Warning, ((Exception) e.Exception).Message, MessageBoxButton.OK);

    /// <summary>
    /// Replaces freshly created log-on info with the cached entry for the same repository, if there
    /// is one.
    /// </summary>
    private static void Connection_LogOnInfoCreated(object sender, VCConnectionEventArgs e)
    {
      VCLogOnInfo loginInfoFromCache = ReviewAssistantOptions.Instance.VersionControlOptions.GetLoginInfoFromCache(e.Connection.RepositoryInfo);
      if (loginInfoFromCache == null)
        return;
      e.LogOnInfo = loginInfoFromCache;
    }

    /// <summary>
    /// Each new connection gets the configured command-line client path for SVN, Git, Mercurial or
    /// Perforce, and other repository types keep theirs. Four static handlers are then attached to
    /// the connection.
    /// </summary>
    private static void VCConnectionFactory_VCConnectionCreated(object sender, VCConnectionEventArgs e)
    {
      VCConnection connection = e.Connection;
      switch (connection.RepositoryInfo.Type)
      {
        case RepositoryType.SVN:
          connection.CommandLineClientFullPath = ReviewAssistantOptions.Instance.VersionControlOptions.SubversionPath;
          break;
        case RepositoryType.Git:
          connection.CommandLineClientFullPath = ReviewAssistantOptions.Instance.VersionControlOptions.GitPath;
          break;
        case RepositoryType.Mercurial:
          connection.CommandLineClientFullPath = ReviewAssistantOptions.Instance.VersionControlOptions.MercurialPath;
          break;
        case RepositoryType.Perforce:
          connection.CommandLineClientFullPath = ReviewAssistantOptions.Instance.VersionControlOptions.PerforcePath;
          break;
      }
      connection.Connected += new EventHandler<VCConnectionEventArgs>(ReviewAssistantService.Connection_Connected);
      connection.Error += new EventHandler<VCExceptionEventArgs>(ReviewAssistantService.Connection_Error);
      connection.LogOnInfoCreated += new EventHandler<VCConnectionEventArgs>(ReviewAssistantService.Connection_LogOnInfoCreated);
      connection.CredentialsRequired += new EventHandler<VCConnectionEventArgs>(ReviewAssistantService.Connection_CredentialsRequired);
    }

    /// <summary>
    /// Reads two shell system colors. A dark second color gives Dark; otherwise a blue first color
    /// gives Blue, and anything else gives Light. The result is passed to the reports module, and
    /// nothing changes when IVsUIShell2 is unavailable.
    /// </summary>
    private void LoadThemeColors()
    {
      if (!(this.m_package.GetService<SVsUIShell, IVsUIShell2>() is IVsUIShell2 service))
        return;
      uint pdwSysColorValue;
      service.GetVSSysColorEx(-312, out pdwSysColorValue);
      System.Drawing.Color name = System.Drawing.ColorTranslator.FromWin32((int) pdwSysColorValue);
      service.GetVSSysColorEx(-98, out pdwSysColorValue);
      System.Drawing.Color win32 = System.Drawing.ColorTranslator.FromWin32((int) pdwSysColorValue);
      VisualStudioTheme theme = !ColorHelper.IsDarkColor(win32) ? (!ColorHelper.IsBlueColor(name) ? VisualStudioTheme.Light : VisualStudioTheme.Blue) : VisualStudioTheme.Dark;
      ReportsCore.SetReportsTheme(theme);
    }

    /// <summary>
    /// One-shot handler: it removes itself on the first command execution and then checks for
    /// updates.
    /// </summary>
    private void DelegateCommand_CommandExecuting(object sender, ParamEventArgs<DelegateCommand, object> e)
    {
      DelegateCommand.CommandExecuting -= new ParamEventHandler<DelegateCommand, object>(this.DelegateCommand_CommandExecuting);
      Updater.CheckUpdate();
    }

    /// <summary>
    /// Forwards command failures together with the command's caller to the shared failure handler.
    /// </summary>
    private void DelegateCommand_CommandFailed(object sender, ParamEventArgs<DelegateCommand, Exception> e) => VsOperationFailedProvider.HandleException(e.Param2, e.Param1.GetCaller());

    /// <summary>
    /// Builds deferred actions for the three read-state command kinds and returns null for any
    /// other command. When IsSet is false the state passed on is null; otherwise the stamp and
    /// state are captured when the action is built.
    /// </summary>
    private Action CreateHandlerForUnreadAction(IpcCommand command)
    {
      UnreadTracker unreadStates = UnreadTracker.Instance;
      if (command is IpcReviewReadStateCommand reviewReadStateCommand)
      {
        ItemReadState<DateTime> itemReadState = (ItemReadState<DateTime>) null;
        if (reviewReadStateCommand.IsSet)
          itemReadState = new ItemReadState<DateTime>()
          {
            Stamp = reviewReadStateCommand.Stamp,
            ReadState = reviewReadStateCommand.ReadState
          };
        return (Action) (() => unreadStates.Reviews.SynchronizeReadState(reviewReadStateCommand.ReviewId, itemReadState));
      }
      if (command is IpcCommentReadStateCommand commentReadStateCommand)
      {
        ItemReadState<DatePair> itemReadState = (ItemReadState<DatePair>) null;
        if (commentReadStateCommand.IsSet)
          itemReadState = new ItemReadState<DatePair>()
          {
            Stamp = new DatePair()
            {
              Date1 = commentReadStateCommand.Date1,
              Date2 = commentReadStateCommand.Date2
            },
            ReadState = commentReadStateCommand.ReadState
          };
        return (Action) (() => unreadStates.Comments.SynchronizeReadState(commentReadStateCommand.CommentId, itemReadState));
      }
      if (!(command is IpcFileItemReadStateCommand itemReadStateCommand))
        return (Action) null;
      // File items are keyed by the pair of relative-path hash and review repository id.
      FileItemKey key = new FileItemKey(itemReadStateCommand.RelativePathHash, itemReadStateCommand.ReviewRepositoryId);
      FileItemStamp stamp = (FileItemStamp) null;
      if (itemReadStateCommand.IsSet)
        stamp = new FileItemStamp()
        {
          EditionNo = itemReadStateCommand.EditionNo,
          RevisionHash = itemReadStateCommand.RevisionHash
        };
      return (Action) (() => unreadStates.FileItems.SynchronizeReadState(key, stamp));
    }

    /// <summary>
    /// Returns actions for the activate, open-URI and hide-clipboard-link commands and null
    /// otherwise, and null makes the caller report NotSupported.
    /// </summary>
    private Action CreateHandlerForService(IpcCommand command)
    {
      if (command is IpcActivateCommand)
        return (Action) (() =>
        {
          // Activation shows the board first, then the options.
          ActionsManager.Get<ShowBoardAction>().Execute(Array.Empty<object>());
          ActionsManager.Get<ShowOptionsAction>().Execute(Array.Empty<object>());
        });
      if (command is IpcOpenUriCommand ipcOpenUriCommand)
        return (Action) (() =>
        {
          // The main window is brought forward before navigating to the URI.
          AppCloseListener.ActivateMainWindow();
          ReviewUriHandler.NavigateToUri(ipcOpenUriCommand.Uri);
        });
      return command is IpcHideClipboardLinkCommand ? (Action) (() =>
      {
        // Does nothing when no board view model is registered; otherwise clears its toolbar's
        // clipboard URL.
        if (!(GlobalServiceProvider.GetService<BoardViewModel>() is BoardViewModel service))
          return;
        service.ToolbarViewModel.ClipboardUrl = string.Empty;
      }) : (Action) null;
    }

    /// <summary>
    /// Binds numeric menu command ids to actions; when no OleMenuCommandService is available no
    /// commands are bound.
    /// </summary>
    private void CreateCommands()
    {
      if (!(this.m_package.GetService<IMenuCommandService, OleMenuCommandService>() is OleMenuCommandService service))
        return;
      this.m_commandHandler = new CommandHandler(service);
      this.m_commandHandler.AssignCommand(256, ActionsManager.Get<ShowOptionsAction>());
      this.m_commandHandler.AssignCommand(257, ActionsManager.Get<ShowBoardAction>());
      this.m_commandHandler.AssignCommand(258, ActionsManager.Get<SynchronizationAction>());
      // The factory delegate lets ActionsManager build AddCommentAtCursorAction with this package
      // when it needs an instance.
      this.m_commandHandler.AssignCommand(259, ActionsManager.Get<AddCommentToCodeLineAction>(new ActionsManager.CreateInstanceDelegate(this.AddCommentToCodeLineAction_CreateAction)));
      this.m_commandHandler.AssignCommand(260, ActionsManager.Get<HelpAction>());
      this.m_commandHandler.AssignCommand(261, ActionsManager.Get<FeedbackAction>());
      this.m_commandHandler.AssignCommand(263, ActionsManager.Get<CheckForUpdatesAction>());
      this.m_commandHandler.AssignCommand(262, ActionsManager.Get<AboutAction>());
      this.m_commandHandler.AssignCommand(272, ActionsManager.Get<AddReviewFromTfsHistoryAction>());
      this.m_commandHandler.AssignCommand(275, ActionsManager.Get<ShowReportsAction>());
    }

    /// <summary>
    /// Sorts the error in a fixed order: a SocketException anywhere in the chain, then a
    /// WebException (both with the reconnect text), then a DirectoryException without it, then the
    /// outer exception and its direct inner one against the service rules.
    /// </summary>
    private void Storage_Error(object sender, ParamEventArgs<ErrorInfo> e)
    {
      OperationResult serviceCommunicationResult = ReviewAssistantService.GetLdapCommunicationResult<SocketException>(e.Param.Exception, true);
      if (serviceCommunicationResult == null)
        serviceCommunicationResult = ReviewAssistantService.GetLdapCommunicationResult<WebException>(e.Param.Exception, true);
      if (serviceCommunicationResult == null)
        serviceCommunicationResult = ReviewAssistantService.GetLdapCommunicationResult<DirectoryException>(e.Param.Exception, false);
      if (serviceCommunicationResult == null)
      {
        serviceCommunicationResult = ReviewAssistantService.GetServiceCommunicationResult(e.Param.Exception);
        if (serviceCommunicationResult == null && e.Param.Exception.InnerException != null)
          serviceCommunicationResult = ReviewAssistantService.GetServiceCommunicationResult(e.Param.Exception.InnerException);
      }
      // Errors that match none of the rules go to the generic exception handler.
      if (serviceCommunicationResult == null)
      {
        VsOperationFailedProvider.HandleException(e.Param.Exception);
        return;
      }
      OperationResultStatus status = serviceCommunicationResult.Status;
      // SilentError or silent mode suppresses all UI for this error.
      if (status == OperationResultStatus.SilentError || e.Param.IsSilentMode)
        return;
      // Every status other than Ok puts a formatted status description on the status bar.
      if (status != OperationResultStatus.Ok)
        this.SetStatusBarText(string.Format((IFormatProvider) CultureInfo.InvariantCulture, ResourceStringLoader.DecodeString(-128137303), (object) EnumDescription.GetText<OperationResultStatus>(status)));
      // EmptyUserPassword opens the password dialog. Every other result, Ok included, goes on to
      // ShowConnectionError.
      if (status == OperationResultStatus.EmptyUserPassword)
      {
        SetPasswordDialog setPasswordDialog = new SetPasswordDialog();
        bool? nullable = DialogHelper.ShowDialog((Window) setPasswordDialog, false);
        ConnectionOptions connectionOptions = ReviewAssistantOptions.Instance.ConnectionOptions;
        // The password is kept in the options only when the dialog is confirmed and storage
        // accepts it; the flag then triggers one forced refetch on the next storage update.
        if (nullable.HasValue && nullable.Value && Storage.Instance.SetNewPassword(connectionOptions.UserName, setPasswordDialog.Password))
        {
          connectionOptions.BeginUpdate();
          try
          {
            connectionOptions.Password = setPasswordDialog.Password;
            connectionOptions.Update();
          }
          finally
          {
            connectionOptions.EndUpdate();
          }
          this.m_applySvnPassword = true;
        }
        return;
      }
      ErrorHelper.ShowConnectionError(serviceCommunicationResult);
    }

    private void SafeInvoker_Failed(object sender, ParamEventArgs<Exception> e) => VsOperationFailedProvider.HandleException(e.Param);

    /// <summary>
    /// A missing status bar service leaves the text unchanged, and any exception from it is
    /// discarded.
    /// </summary>
    private void SetStatusBarText(string text)
    {
      try
      {
        if (!(this.m_package.GetService<SVsStatusbar, IVsStatusbar>() is IVsStatusbar service))
          return;
        service.SetText(text);
      }
      catch
      {
      }
    }

    /// <summary>
    /// Shows a notification only when the parameter is false; true is ignored.
    /// </summary>
    private void UnreadTracker_ChangesReceived(object sender, ParamEventArgs<bool> e)
    {
      if (e.Param)
        return;
      NotifyMessageService.Instance.ShowNotification(ResourceStringLoader.DecodeString(-128137398), false);
    }

    private object AddCommentToCodeLineAction_CreateAction() => (object) new AddCommentAtCursorAction(this.m_package);
  }
}
