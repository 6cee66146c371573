/*
 * Serves as the single shared hub for the data the sync service loads. It owns that service, one
 * synchronizer per entity kind and the current data snapshot they read from. Sync service
 * notifications are relayed to the weak Updating and Updated events, and every storage update
 * re-arms the auto-update timer and copies the current project's name into the filter. GetData is
 * the entry point for both manual and timer-driven loads: before starting a sync it asks
 * GetChanges subscribers for pending changes and lets ResolveChanges subscribers settle or cancel
 * them. Filter and connection option changes feed back into reloads and timer resets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.Threading;
using System.ComponentModel;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.VersionControl;
using Windows = System.Windows;

namespace Devart.ReviewAssistant.Store
{
  public class Storage: IStorageContext
  {
    public static readonly object CommonCategory = new object();
    public static readonly object CommentLogCategory = new object();

    private readonly SyncService mySyncService;
    private readonly CommentsSynchronizer myComments;
    private readonly UsersSynchronizer myUsers;
    private readonly ProjectsSynchronizer myProjects;
    private readonly RepliesSynchronizer myReplies;
    private readonly PositionsSynchronizer myPositions;
    private readonly ReviewsSynchronizer myReviews;
    private StorageSnapshot myVariables;

    /// <summary>
    /// Order matters: the synchronizers are created before ClearData, because ClearData runs the
    /// storage update path, which reads Users for IsEmpty and Projects for the current project.
    /// </summary>
    private Storage()
    {
      mySyncService = new SyncService(this);
      mySyncService.AddUpdated(ServiceUpdating);
      mySyncService.AddStorageChanged(ServiceUpdated);
      mySyncService.AddError((s, e) => RaiseError(e.Param));

      ReviewAssistantOptions.Instance.FilterOptions.Changed.AddHandler(this, FilterChanged);
      ReviewAssistantOptions.Instance.ConnectionOptions.Changed.AddHandler(this, (s, e) => RefreshTimer());

      myUsers = new UsersSynchronizer(mySyncService);
      myProjects = new ProjectsSynchronizer(mySyncService);
      myReviews = new ReviewsSynchronizer(mySyncService);
      myComments = new CommentsSynchronizer(mySyncService);
      myReplies = new RepliesSynchronizer(mySyncService);
      myPositions = new PositionsSynchronizer(mySyncService);

      myProjects.Changed.AddHandler(this, ProjectChanged);

      ClearData();
    }

    /// <summary>
    /// Static fields initialize in text order, so CommonCategory and CommentLogCategory already
    /// exist when this constructor's ClearData uses them.
    /// </summary>
    public static readonly Storage Instance = new Storage();

    #region Properties

    public bool IsInUpdate
    {
      get { return mySyncService.IsSyncing(); }
    }

    public bool IsAuthenticated
    {
      get { return CurrentUser != null; }
    }

    public bool IsAdminAuthenticated
    {
      // Short-circuits so CurrentUser is not dereferenced when nobody is logged in.
      get { return IsAuthenticated && CurrentUser.IsAdmin; }
    }

    public User CurrentUser 
    { 
      get
      {
        return myVariables.GetCurrentUser();
      }
    }

    public LicenseInfo[] LicensesInfo
    {
      get { return myVariables.GetLicenses(); }
    }

    public CommentsSynchronizer Comments
    {
      get { return myComments; }
    }

    public UsersSynchronizer Users
    {
      get { return myUsers; }
    }

    public ProjectsSynchronizer Projects
    {
      get { return myProjects; }
    }

    public RepliesSynchronizer Replies
    {
      get { return myReplies; }
    }

    public PositionsSynchronizer Positions
    {
      get { return myPositions; }
    }

    public ReviewsSynchronizer Reviews
    {
      get { return myReviews; }
    }

    public IItemsContext<Repository> Repositories
    {
      get { return myProjects; }
    }

    public bool IsEmpty
    {
      // Emptiness is judged by the user list alone; RefreshTimer and TimerTick use it to keep
      // automatic updates off while no users are held.
      get { return Users.Items.Count == 0; }
    }

    public bool IsManualUpdating { get; private set; }

    /// <summary>
    /// A Specified project filter overrides the remembered id on every read. If the id matches no
    /// project, the first project is chosen and remembered without raising CurrentProjectChanged;
    /// with no projects at all the result is null.
    /// </summary>
    public Project CurrentProject
    {
      get
      {
        ProjectFilter projectFilter = ReviewAssistantOptions.Instance.FilterOptions.ProjectFilter;
        if (projectFilter.FilterType == ProjectFilterType.Specified)
          myCurrentProjectId = projectFilter.ProjectId;

        Project project = Projects.GetItemById(myCurrentProjectId);
        if (project == null && Projects.Items.Count > 0)
        {
          project = Projects.Items[0];
          myCurrentProjectId = project.Id;
        }

        return project;
      }
    }

    #endregion

    #region Methods

    internal StorageSnapshot GetCurrentData()
    {
      return myVariables;
    }

    /// <summary>
    /// Null or an unchanged id does nothing, so CurrentProjectChanged fires only on a real switch.
    /// </summary>
    public void SetCurrentProject(Project project)
    {
      if (project != null && myCurrentProjectId != project.Id)
      {
        myCurrentProjectId = project.Id;

        if (myCurrentProjectChanged != null)
          myCurrentProjectChanged(this, EventArgs.Empty);
      }
    }

    public bool CheckLogin()
    {
      return mySyncService.CheckLogin();
    }

    public bool CheckServerConnection()
    {
      return mySyncService.TestConnection();
    }

    public void GetData(bool isManual)
    {
      GetData(isManual, false);
    }

    /// <summary>
    /// Settles pending local changes and then starts a sync. It returns without syncing if a sync
    /// is already running, if an automatic call meets a closed filter, if an AutoUpdating handler
    /// cancels, or if change resolution says no.
    /// </summary>
    public void GetData(bool isManual, bool quitIfHasChanges)
    {
      DataFilterType dataFilterType = ReviewAssistantOptions.Instance.FilterOptions.FilterType;
      // A call during a running sync is folded into it: only the manual flag is kept, ORed so a
      // later automatic call does not downgrade a manual request.
      if (IsInUpdate)
      {
        IsManualUpdating = IsManualUpdating || isManual;
        return;
      }

      // Manual calls bypass both the closed-filter check and the AutoUpdating veto.
      if (!isManual)
      {
        if (
          dataFilterType == DataFilterType.AllClosed ||
          dataFilterType == DataFilterType.MyClosed ||
          dataFilterType == DataFilterType.RecentlyClosed)
          return;

        CancelEventArgs e = new CancelEventArgs();
        if (AutoUpdating != null)
        {
          AutoUpdating(this, e);
          if (e.Cancel)
            return;
        }
      }

      if (dataFilterType != DataFilterType.RecentlyClosed)
        // сбрасываем параметры. На сервере Since==null прислает все данные
        // если фильтр не TO_LATEST, то при следующем запросе у нас не будет
        // изменений и нам не будет присланы новые и/или удалившиеся данные
        ReviewAssistantOptions.Instance.FilterOptions.VersionSince = null;

      // Automatic loads pass applyChanges true and manual ones false; notAskUser is false here.
      // Example: a timer tick passes quitIfHasChanges true, so any pending change makes this
      // return false and the tick is skipped.
      if (CheckAndResolveChanges(ChangeSource.All, quitIfHasChanges, !isManual, false))
      {
        IsManualUpdating = isManual;
        mySyncService.StartSync();
      }
    }

    public OperationResult SetPaidLicense(string licenseKey)
    {
      return mySyncService.SetPaidLicense(licenseKey);
    }

    public Contracts.ReviewStatusData GetReviewStatus(string projectId, int reviewNumericId, int commentNumericId)
    {
      return mySyncService.GetReviewStatus(projectId, reviewNumericId, commentNumericId);
    }

    public Contracts.ReportData GetReport(Contracts.ReportParameters parameters)
    {
      return mySyncService.GetReport(parameters);
    }

    /// <summary>
    /// Any exception from the service call is reported through Error, and the method then returns
    /// an empty list instead of throwing.
    /// </summary>
    public IList<string> GetAvailableDomains()
    {
      IList<string> domains = new List<string>();
      try
      {
        // The domains leave through the captured local; the delegate's null return value is not
        // used by this method.
        mySyncService.CallService(delegate(IReviewAssistantService client, LoginInfo login)
          {
            domains = client.GetAvailableDomains(login);
            return null;
          });
      }
      catch (Exception e)
      {
        RaiseError(new ErrorInfo(e));
      }

      return domains;
    }

    /// <summary>
    /// Installs a fresh empty snapshot, then raises an update for both categories so Updated
    /// listeners hear of it and the timer is re-evaluated.
    /// </summary>
    public void ClearData()
    {
      ReplaceData(new StorageSnapshot());
      OnStorageUpdated(new StorageChangeEventArgs(CommonCategory, CommentLogCategory));
    }

    public bool CheckAndResolveChanges(bool applyChanges)
    {
      return CheckAndResolveChanges(ChangeSource.All, false, applyChanges, false);
    }

    public bool CheckAndResolveChanges(ChangeSource sources, bool applyChanges)
    {
      return CheckAndResolveChanges(sources, false, applyChanges, false);
    }

    /// <summary>
    /// Returns true when there is nothing to settle: either there are no GetChanges subscribers or
    /// no collected change matches sources. Otherwise it returns false if quitIfHasChanges is set
    /// or nobody handles ResolveChanges. In the remaining case it returns the resolver's verdict,
    /// true unless the resolver cancels.
    /// </summary>
    public bool CheckAndResolveChanges(ChangeSource sources, bool quitIfHasChanges, bool appyChanges, bool notAskUser)
    {
      if (myGetChanges != null)
      {
        var changesArg = ParamEventArgs.From(new ChangeItemCollection());
        myGetChanges(this, changesArg);
        // Walks backwards so RemoveAt does not shift items not yet visited; an item is dropped
        // when its Source flags share no bit with sources.
        for (int i = changesArg.Param.Count - 1; i >= 0; i--)
          if ((changesArg.Param[i].Source & sources) == 0)
            changesArg.Param.RemoveAt(i);

        if (changesArg.Param.Count > 0)
        {
          if (quitIfHasChanges)
            return false;

          if (myResolveChanges != null)
          {
            CancelParamEventArgs<ResolveChangesData> resolveChangesArg = CancelParamEventArgs.From(
              new ResolveChangesData(changesArg.Param, appyChanges, notAskUser));

            myResolveChanges(this, resolveChangesArg);
            return !resolveChangesArg.Cancel;
          }

          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Returns null for an empty array. Ids and the earliest revision date are gathered in one
    /// pass; e.g. revisions dated on the 5th and the 2nd send both ids with the 2nd as the lower
    /// bound.
    /// </summary>
    public Dictionary<string, RevisionInfo> GetRevisionsStatus(Guid repositoryId, VCRevision[] revisions)
    {
      if (revisions.Length == 0)
        return null;

      DateTime? earliestRevisionDate = null;
      string[] ids = Array.ConvertAll(revisions, delegate(VCRevision input)
        {
          if (earliestRevisionDate == null || input.DateTime < earliestRevisionDate)
            earliestRevisionDate = input.DateTime;

          return input.Id;
        });

      return mySyncService.GetRevisions(repositoryId, ids, earliestRevisionDate);
    }

    public bool SetNewPassword(string login, string password)
    {
      return mySyncService.SetNewPassword(login, password);
    }

    /// <summary>
    /// Swaps the whole snapshot reference and then notifies the data-changed handlers; this code
    /// does not modify the old snapshot.
    /// </summary>
    internal void ReplaceData(StorageSnapshot data)
    {
      myVariables = data;
      if (myVariablesChanged != null)
        myVariablesChanged(this, EventArgs.Empty);
    }

    #endregion

    #region Events

    private DispatcherTimer myTimer;
    private Guid myCurrentProjectId;
    private EventHandler myCurrentProjectChanged;
    private CancelParamEventHandler<ResolveChangesData> myResolveChanges;
    private ParamEventHandler<ChangeItemCollection> myGetChanges;
    private ParamEventHandler<ErrorInfo> myLogError;

    public event CancelEventHandler AutoUpdating;
    /// <summary>
    /// Add stores the handler wrapped by MakeWeak, together with an Unregister method of this class
    /// that removes a handler from the same field; remove asks Unregister for the delegate to take
    /// out.
    /// </summary>
    public event ParamEventHandler<ChangeItemCollection> GetChanges
    {
      add { myGetChanges = (ParamEventHandler<ChangeItemCollection>)Delegate.Combine(myGetChanges, WeakParamEventHandler.MakeWeak(value, UnregisterChangesRequested)); }
      remove { myGetChanges = (ParamEventHandler<ChangeItemCollection>)Delegate.Remove(myGetChanges, WeakParamEventHandler.Unregister(myGetChanges, value)); }
    }
    public event CancelParamEventHandler<ResolveChangesData> ResolveChanges
    {
      add { myResolveChanges = (CancelParamEventHandler<ResolveChangesData>)Delegate.Combine(myResolveChanges, WeakCancelParamEventHandler.MakeWeak(value, UnregisterChangesResolve)); }
      remove { myResolveChanges = (CancelParamEventHandler<ResolveChangesData>)Delegate.Remove(myResolveChanges, WeakCancelParamEventHandler.Unregister(myResolveChanges, value)); }
    }
    public event ParamEventHandler<ErrorInfo> Error
    {
      add { myLogError = (ParamEventHandler<ErrorInfo>)Delegate.Combine(myLogError, WeakParamEventHandler.MakeWeak(value, UnregisterLogErrorRequested)); }
      remove { myLogError = (ParamEventHandler<ErrorInfo>)Delegate.Remove(myLogError, WeakParamEventHandler.Unregister(myLogError, value)); }
    }
    public event EventHandler CurrentProjectChanged
    {
      add { myCurrentProjectChanged += WeakEventHandler.MakeWeak(value, UnregisterProjectChanged); }
      remove { myCurrentProjectChanged -= WeakEventHandler.Unregister(myCurrentProjectChanged, value); }
    }

    private EventHandler myVariablesChanged;

    /// <summary>
    /// Lock-free add: if another thread changes the field between the read and CompareExchange, the
    /// exchange fails. The returned current value is then reused and the combine retried, so
    /// concurrent adds and removes are not lost.
    /// </summary>
    internal void AddDataChangedHandler(EventHandler handler)
    {
      EventHandler comp = myVariablesChanged;
      EventHandler orig;

      do
      {
        orig = comp;
        comp = Interlocked.CompareExchange(ref myVariablesChanged, (EventHandler)Delegate.Combine(orig, handler), orig);
      }
      while ((object)comp != (object)orig);
    }
    /// <summary>
    /// Same retry loop as AddDataChangedHandler, using Delegate.Remove.
    /// </summary>
    internal void RemoveDataChangedHandler(EventHandler handler)
    {
      EventHandler comp = myVariablesChanged;
      EventHandler orig;

      do
      {
        orig = comp;
        comp = Interlocked.CompareExchange(ref myVariablesChanged, (EventHandler)Delegate.Remove(orig, handler), orig);
      }
      while ((object)comp != (object)orig);
    }

    private WeakEvent myChanged;
    /// <summary>
    /// Created lazily; until something reads this property, OnUpdating has nothing to invoke.
    /// </summary>
    public WeakEvent Updating
    {
      get
      {
        if (myChanged == null)
          myChanged = new WeakEvent(this);
        return myChanged;
      }
    }

    private WeakEvent<StorageChangeEventArgs> myUpdated;

    public WeakEvent<StorageChangeEventArgs> Updated
    {
      get
      {
        if (myUpdated == null)
          myUpdated = new WeakEvent<StorageChangeEventArgs>(this);
        return myUpdated;
      }
    }

    internal void RaiseError(ErrorInfo exception)
    {
      if (myLogError != null)
        myLogError(this, ParamEventArgs.From(exception));
    }

    private void ServiceUpdating(object sender, EventArgs e)
    {
      OnUpdating();
    }

    private void ServiceUpdated(object sender, StorageChangeEventArgs e)
    {
      OnStorageUpdated(e);
    }

    /// <summary>
    /// A filter change counts as a manual load, so it runs even under a closed filter and cannot be
    /// vetoed by AutoUpdating.
    /// </summary>
    private void FilterChanged(object sender, EventArgs ee)
    {
      if (GetCurrentData() != null)
        GetCurrentData().SetSyncState(-1);

      GetData(true);
    }

    /// <summary>
    /// Reading CurrentProject here may itself change the remembered project id through its
    /// first-project fallback.
    /// </summary>
    private void SetProjectFilter()
    {
      Project project = CurrentProject;
      if (project != null)
        ReviewAssistantOptions.Instance.FilterOptions.ProjectName = project.Name;
    }

    private void ProjectChanged(object sender, ItemChangesEventArgs<Project> e)
    {
      SetProjectFilter();
    }

    private void OnUpdating()
    {
      if (myChanged != null)
        myChanged.Invoke(EventArgs.Empty);
    }

    /// <summary>
    /// The timer is re-armed before listeners run, and the project name is synced after them.
    /// </summary>
    private void OnStorageUpdated(StorageChangeEventArgs e)
    {
      RefreshTimer();

      if (myUpdated != null)
        myUpdated.Invoke(e);

      SetProjectFilter();
    }

    /// <summary>
    /// The timer runs only while auto update is on, is not limited to startup and the store is not
    /// empty, and each call restarts the countdown. Example: AutoUpdateMinutes 15 gives TimeSpan(0,
    /// 15, 0), so the next tick comes 15 minutes after the latest storage update or connection
    /// change. In any other state the timer is stopped and dropped.
    /// </summary>
    private void RefreshTimer()
    {
      ConnectionOptions connectionOptions = ReviewAssistantOptions.Instance.ConnectionOptions;
      if (connectionOptions.IsAutoUpdate &&
        (!connectionOptions.IsAutoUpdateOnlyOnStartup) &&
        (!IsEmpty))
      {
        if (myTimer == null)
        {
          // DispatcherTimer raises Tick on the dispatcher of the thread that creates it.
          myTimer = new DispatcherTimer();
          myTimer.Tick += TimerTick;
        }
        else
          myTimer.Stop();

        myTimer.Interval = new TimeSpan(0, connectionOptions.AutoUpdateMinutes, 0);
        myTimer.Start();
      }
      else
      {
        if (myTimer != null)
        {
          myTimer.Stop();
          myTimer = null;
        }
      }
    }

    /// <summary>
    /// Automatic load that quits when any change is pending instead of trying to resolve it.
    /// </summary>
    private void TimerTick(object sender, EventArgs e)
    {
      if (!IsEmpty)
        GetData(false, true);
    }

    #endregion

    #region IStorageContext Members

    IItemsContext<Comment> IStorageContext.Comments
    {
      get { return Comments; }
    }

    IItemsContext<User> IStorageContext.Users
    {
      get { return Users; }
    }

    IItemsContext<Project> IStorageContext.Projects
    {
      get { return Projects; }
    }

    IItemsContext<Reply> IStorageContext.Replies
    {
      get { return Replies; }
    }

    IItemsContext<Review> IStorageContext.Reviews
    {
      get { return Reviews; }
    }

    /// <summary>
    /// Repositories are served by the projects synchronizer, as in the public property.
    /// </summary>
    IItemsContext<Repository> IStorageContext.Repositories
    {
      get { return myProjects; }
    }

    #endregion

    /// <summary>
    /// Callback handed to the weak wrappers; removes a single handler from the event field.
    /// </summary>
    private void UnregisterChangesRequested(ParamEventHandler<ChangeItemCollection> handler)
    {
      myGetChanges = (ParamEventHandler<ChangeItemCollection>)Delegate.Remove(myGetChanges, handler);
    }

    private void UnregisterChangesResolve(CancelParamEventHandler<ResolveChangesData> handler)
    {
      myResolveChanges = (CancelParamEventHandler<ResolveChangesData>)Delegate.Remove(myResolveChanges, handler);
    }

    private void UnregisterLogErrorRequested(ParamEventHandler<ErrorInfo> handler)
    {
      myLogError = (ParamEventHandler<ErrorInfo>)Delegate.Remove(myLogError, handler);
    }

    private void UnregisterProjectChanged(EventHandler handler)
    {
      myCurrentProjectChanged -= handler;
    }
  }
}
