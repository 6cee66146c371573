/*
 * Fetches review data from a remote WCF service on a background thread and swaps it into a Storage
 * object. It also offers one-off service calls: login check, connection test, license upload,
 * review status, report, revisions and password change. Every call goes through CallService, which
 * opens a channel through TryPerform, checks the contract, builds login credentials and passes the
 * channel to a callback; callers capture results in closure variables. StartSync starts a single
 * worker that runs GetData, then posts Sync through SafeInvoker, which replaces the storage data,
 * clears thread_ and raises the change event. Subscribers register weakly held handlers for
 * refresh, change and error notifications.
 */
namespace Devart.ReviewAssistant.Store {
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Net;
  using System.ServiceModel;
  using System.ServiceModel.Channels;
  using System.Threading;
  using System.Windows.Threading;

  using Devart.Common;
  using Devart.ReviewAssistant.Common;
  using Devart.ReviewAssistant.Contracts;
  using Devart.ReviewAssistant.Models;

  internal sealed class SyncService {
    Storage storage_;
    /// <summary>
    /// Non-null from StartSync until Sync runs after the worker finishes, so IsSyncing stays true
    /// for that whole span. It is volatile because it is cleared in Sync and read by IsSyncing and
    /// StartSync, which may run on other threads.
    /// </summary>
    volatile Thread thread_;
    /// <summary>
    /// These lists hold the wrapper delegates built by MakeWeak, not the subscribers' own handlers.
    /// </summary>
    EventHandler refreshHandlerList_;
    EventHandler<StorageChangeEventArgs> changeHandlerList_;
    ParamEventHandler<ErrorInfo> errorHandlerList_;

    public SyncService(Storage storage) {
      storage_ = storage;
    }

    public void AddUpdated(EventHandler handler) {
      // The lambda passed to MakeWeak removes the wrapper e from the list. RemoveUpdated has to
      // use Unregister to find that wrapper, because the original handler was never added to the
      // list.
      refreshHandlerList_ += WeakEventHandler.MakeWeak(handler, (e) => {
        refreshHandlerList_ -= e;
      });
    }

    public void RemoveUpdated(EventHandler handler) {
      refreshHandlerList_ -= WeakEventHandler.Unregister(refreshHandlerList_, handler);
    }

    public void AddStorageChanged(EventHandler<StorageChangeEventArgs> handler) {
      changeHandlerList_ += WeakEventHandler.MakeWeak<StorageChangeEventArgs>(handler, (e) => {
        changeHandlerList_ -= e;
      });
    }

    public void RemoveStorageChanged(EventHandler<StorageChangeEventArgs> handler) {
      changeHandlerList_ -= WeakEventHandler.Unregister<StorageChangeEventArgs>(changeHandlerList_, handler);
    }

    public void AddError(ParamEventHandler<ErrorInfo> handler) {
      errorHandlerList_ += WeakParamEventHandler.MakeWeak<ErrorInfo>(handler, (e) => {
        // Delegate.Remove does the same removal that -= does for the other two lists.
        errorHandlerList_ = (ParamEventHandler<ErrorInfo>)Delegate.Remove(errorHandlerList_, e);
      });
    }
    public void RemoveError(ParamEventHandler<ErrorInfo> handler) {
      errorHandlerList_ -= WeakParamEventHandler.Unregister(errorHandlerList_, handler);
    }

    public Storage GetStorage() {
      return storage_;
    }

    public bool IsSyncing() {
      return thread_ != null;
    }

    ConnectionOptions GetConnectionOptions() {
      return ReviewAssistantOptions.Instance.ConnectionOptions;
    }

    readonly object threadAccess_ = new object();

    public void StartSync() {
      // The lock and the null check together allow only one worker at a time, so a call made while
      // a sync is running does nothing. OnRefresh runs on the caller's thread before the worker
      // starts.
      lock (threadAccess_) {
        if (thread_ == null) {
          thread_ = new Thread(ThreadRoutine);
          OnRefresh();
          thread_.Start();
        }
      }
    }

    /// <summary>
    /// Every exception is swallowed, from the service call and from channel setup alike, and no
    /// error event is raised. The method returns true only when the server sent back an OK result;
    /// when the inner call throws, result stays null and the answer is false.
    /// </summary>
    public bool CheckLogin() {
      OperationResult result = null;
      try {
        CallService((e, login) => {
          try {
            result = e.CheckLogin(login);
            return result;
          } catch {
          }
          return null;
        });
      } catch {
      }

      return result != null && result.IsOk;
    }

    public bool TestConnection() {
      try {
        // The callback makes no service call, so success means the channel opened, the contract
        // check passed and the login info was built; any exception gives false.
        CallService((e, login) => null);
        return true;
      } catch {
        return false;
      }
    }


    /// <summary>
    /// The server's result is returned without checking its status. Only an exception raises the
    /// error event, and in that case the method returns null.
    /// </summary>
    public OperationResult SetPaidLicense(string binaryData) {
      string binaryData_ = binaryData;
      OperationResult result = null;
      try {
        CallService((e, login) => {
          result = e.SetPaidLicense(binaryData_);
          return result;
        });

        return result;
      } catch (Exception ex) {
        OnError(new ErrorInfo(ex, null));
        return null;
      }
    }


    /// <summary>
    /// Status data is kept only when the result is OK and is null otherwise. The filter type comes
    /// from the current FilterOptions. Exceptions become error events, and the method then returns
    /// null.
    /// </summary>
    public ReviewStatusData GetReviewStatus(string serverIdentity, int startVersion, int lastVersion) {
      string serverIdentity_ = serverIdentity;
      int startVersion_ = startVersion;
      int lastVersion_ = lastVersion;
      ReviewStatusData statusData = null;

      try {
        CallService((e, login) => {
          OperationResult result = e.GetReviewStatus(login, ReviewAssistantOptions.Instance.FilterOptions.FilterType, serverIdentity_, startVersion_, lastVersion_, out statusData);
          if (!result.IsOk) {
            statusData = null;
          }
          return result;
        });
      } catch (Exception ex) {
        OnError(new ErrorInfo(ex));
      }
      return statusData;
    }

    /// <summary>
    /// A non-OK result throws the data away. Only the ServerError status also raises an error event
    /// carrying the server's message. Exceptions are reported through OnError.
    /// </summary>
    public ReportData GetReport(ReportParameters reportParameters) {
      OperationResult result = null;
      ReportData data = null;
      try {
        CallService((e, login) => {
          result = e.GetReport(login, reportParameters, out data);

          if (!result.IsOk) {
            if (result.Status == OperationResultStatus.ServerError) {
              OnError(new ErrorInfo(new InvalidOperationException(result.Message)));
            }
            data = null;
          }
          return result;
        });
      } catch (Exception ex) {
        OnError(new ErrorInfo(ex));
      }
      return data;
    }

    public Dictionary<string, RevisionInfo> GetRevisions(Guid repositoryId, string[] files, DateTime? since) {
      Guid repositoryId_ = repositoryId;
      string[] files_ = files;
      DateTime? since_ = since;

      try {
        Dictionary<string, RevisionInfo> revisions = null;

        CallService((e, login) => {
          OperationResult result = e.GetRevisionsInformation(repositoryId_, files_, since_, out revisions);
          // An error result is turned into an exception so the outer catch reports it and returns
          // null. A non-error result returns whatever dictionary the service filled in.
          if (result.IsError) {
            throw new OperationResultException(result);
          }
          return result;
        });

        return revisions;
      } catch (Exception ex) {
        OnError(new ErrorInfo(ex, null));
        return null;
      }
    }

    public bool SetNewPassword(string oldPassword, string newPassword) {
      string oldPassword_ = oldPassword;
      string newPassword_ = newPassword;

      try {
        bool result = false;
        CallService((e, login) => {
          OperationResult operationResult = e.SetNewPassword(oldPassword_, newPassword_);
          // Error results are reported through OnError and give false; otherwise the method
          // returns true only when the result IsOk.
          if (operationResult.IsError) {
            throw new OperationResultException(operationResult);
          }
          result = operationResult.IsOk;
          return operationResult;
        });

        return result;
      } catch (Exception ex) {
        OnError(new ErrorInfo(ex, null));
        return false;
      }
    }

    /// <summary>
    /// Runs on the worker thread. Exceptions from GetData are caught by the inner handler, so
    /// CallService returns normally; failures in channel setup, the contract check or login reach
    /// the outer handler. Both handlers post OnError asynchronously and write a trace. The third
    /// ErrorInfo argument is the negation of Storage.Instance.IsManualUpdating.
    /// </summary>
    void ThreadRoutine() {
      StorageSnapshot storageArg = null;

      try {
        CallService((e, login) => {
          try {
            var result = GetData(e, login);
            storageArg = result.Item1;
            return result.Item2;
          } catch (Exception ex) {
            SafeInvoker.BeginInvoke(new Action<ErrorInfo>(OnError), DispatcherPriority.Normal, new ErrorInfo(ex, null, !Storage.Instance.IsManualUpdating));
            Trace.WriteLine(ex);
          }

          return null;
        });
      } catch (Exception ex) {
        SafeInvoker.BeginInvoke(new Action<ErrorInfo>(OnError), DispatcherPriority.Normal, new ErrorInfo(ex, null, !Storage.Instance.IsManualUpdating));
        Trace.WriteLine(ex);
      }

      // Sync is always posted, with a null snapshot after a failure, so thread_ gets cleared on
      // every path.
      SafeInvoker.BeginInvoke(new Action<StorageSnapshot>(Sync), DispatcherPriority.Normal, storageArg);
    }

    void Sync(StorageSnapshot data) {
      try {
        if (data != null) {
          storage_.ReplaceData(data);
        }
      } finally {
        thread_ = null;
        OnChanged(data != null ? Storage.CommonCategory : null);
      }
    }

    /// <summary>
    /// Builds a new StorageSnapshot from one server response: sets up the filter, picks the base
    /// snapshot, requests data, may reset the project filter and request again, applies removals
    /// and upserts, then loads licenses and records the version. mark names the current stage, so
    /// any exception is rethrown as an InvalidOperationException reading "CheckList =
    /// &lt;stage&gt;", with the original as its inner exception.
    /// </summary>
    Tuple<StorageSnapshot, OperationResult> GetData(IReviewAssistantService client, LoginInfo login) {
      StorageSnapshot tempStorage;

      string mark = "client.GetData";
      try {

        DataFilter filter = new DataFilter();

        FilterOptions fOptions = ReviewAssistantOptions.Instance.FilterOptions;
        filter.FilterType = fOptions.FilterType;
        filter.VersionSince = fOptions.VersionSince;

        filter.ProjectFilter = fOptions.ProjectFilter;


        // When current data exists, its sync state becomes filter.Version; otherwise Version keeps
        // the value DataFilter starts with.
        if (Storage.Instance.GetCurrentData() != null) {
          filter.Version = Storage.Instance.GetCurrentData().GetSyncState();
        }

        mark = "GetDataMarkFirst";
        // With Version >= 0 (fullUpdate true), the snapshot starts as a copy of the current data
        // and incoming items replace existing ones with the same id. Otherwise it starts empty and
        // incoming items are simply added.
        bool fullUpdate = filter.Version >= 0;
        if (fullUpdate) {
          tempStorage = new StorageSnapshot(Storage.Instance.GetCurrentData());
        } else {
          tempStorage = new StorageSnapshot();
        }

        ReviewAssistantData rData;
        OperationResult result = client.GetData(login, filter, out rData);
        if (result.IsError) {
          throw new OperationResultException(result);
        }

        mark = "client.GetData3";

        HierarchyData hData = rData.HierarchyData;

        // The filter is reset when its type is None, when the server sent no project list, or when
        // the selected project is among the removed ones.
        if (fOptions.ProjectFilter.FilterType != ProjectFilterType.All) {
          bool resetFilter = fOptions.ProjectFilter.FilterType == ProjectFilterType.None
            || hData.Projects == null
            || (hData.RemovedProjects != null && Array.IndexOf(hData.RemovedProjects, fOptions.ProjectFilter.ProjectId) >= 0);

          // A project missing from both the base snapshot and this response also forces a reset.
          // hData.Projects cannot be null here, because that case already set resetFilter.
          if (!resetFilter && tempStorage.Projects.GetItemById(fOptions.ProjectFilter.ProjectId) == null) {
            resetFilter = true;
            foreach (ProjectInfo prjInfo in hData.Projects) {
              if (prjInfo.Project.Id == fOptions.ProjectFilter.ProjectId) {
                resetFilter = false;
                break;
              }
            }
          }

          // The reset stores a new ProjectFilter(true) in the options and sets Version to -1 for a
          // second GetData. That response is then built into an empty snapshot with fullUpdate
          // false.
          if (resetFilter) {
            fOptions.ProjectFilter = new ProjectFilter(true);
            filter.Version = -1;
            filter.ProjectFilter = fOptions.ProjectFilter;

            result = client.GetData(login, filter, out rData);
            if (result.IsError) {
              throw new OperationResultException(result);
            }

            fullUpdate = false;
            tempStorage = new StorageSnapshot();
          }
        }

        // Read again, because rData may have been replaced by the second request.
        hData = rData.HierarchyData;
        ReviewsData rsdData = rData.ReviewsData;
        CommentsData csdData = rData.CommentsData;

        mark = "User//RemoveItems";
        if (hData.Users != null) {
          foreach (User user in hData.Users) {
            // On fullUpdate an existing user with the same id is dropped before the new one is
            // added, so each id appears only once.
            if (fullUpdate) {
              tempStorage.Users.RemoveItemById(user.Id);
            }
            tempStorage.Users.Add(user);
          }
        }

        // The current user is looked up by guid in the merged user list.
        tempStorage.SetCurrentUser(tempStorage.Users.GetItemById(hData.CurrentUserGuid));

        #region Remove

        mark = "GuidItemCollection Remove";
        HashSet<Guid> removedProjects = new HashSet<Guid>();
        HashSet<Guid> removedReviews = new HashSet<Guid>();
        HashSet<Guid> removedComments = new HashSet<Guid>();
        HashSet<Guid> removedReplies = new HashSet<Guid>();

        // Removals run only on fullUpdate, since an empty snapshot has nothing to remove. They
        // cascade from projects to reviews, then comments, then replies.
        if (fullUpdate) {
          if (hData.RemovedProjects != null) {
            foreach (Guid projectGuid in hData.RemovedProjects) {
              tempStorage.Projects.RemoveItemById(projectGuid);
              removedProjects.Add(projectGuid);
            }
          }

          if (rsdData.RemovedReviews != null) {
            foreach (Guid reviewGuid in rsdData.RemovedReviews) {
              tempStorage.Reviews.RemoveItemById(reviewGuid);
              removedReviews.Add(reviewGuid);
            }
          }

          // i advances only when nothing was removed, because RemoveAt shifts the next item into
          // slot i. For example, with reviews [A(p1), B(p2), C(p1)] and p1 removed: A is removed
          // at 0, B moves to 0 and is kept, i becomes 1, C is removed, leaving [B].
          for (int i = 0; i < tempStorage.Reviews.Count;) {
            Review review = tempStorage.Reviews[i];
            if (removedProjects.Contains(review.ProjectId)) {
              tempStorage.Reviews.RemoveAt(i);
              removedReviews.Add(review.Id);
            } else {
              i++;
            }
          }

          if (csdData.RemovedComments != null) {
            foreach (Guid commentGuid in csdData.RemovedComments) {
              tempStorage.Comments.RemoveItemById(commentGuid);
              removedComments.Add(commentGuid);
            }
          }

          // A comment goes when its project or its review was removed. A comment with a null
          // ReviewId is checked only against its project.
          for (int i = 0; i < tempStorage.Comments.Count;) {
            Comment comment = tempStorage.Comments[i];
            if (removedProjects.Contains(comment.ProjectId)) {
              tempStorage.Comments.RemoveAt(i);
              removedComments.Add(comment.Id);
              continue;
            }
            if (comment.ReviewId != null && removedReviews.Contains(comment.ReviewId.Value)) {
              tempStorage.Comments.RemoveAt(i);
              removedComments.Add(comment.Id);
              continue;
            }
            i++;
          }

          if (csdData.RemovedReplies != null) {
            foreach (Guid replyGuid in csdData.RemovedReplies) {
              tempStorage.Replies.RemoveItemById(replyGuid);
              removedReplies.Add(replyGuid);
            }
          }

          // Replies are dropped for every removed comment, including those removed by the cascade
          // above.
          for (int i = 0; i < tempStorage.Replies.Count;) {
            Reply reply = tempStorage.Replies[i];
            if (removedComments.Contains(reply.CommentId)) {
              tempStorage.Replies.RemoveAt(i);
              continue;
            }
            i++;
          }
        }

        #endregion

        mark = "GuidItemCollection Projects";
        if (hData.Projects != null) {
          foreach (ProjectInfo prjInfo in hData.Projects) {
            // A ProjectInfo without a Project throws, and the error is reported under the stage
            // "GuidItemCollection Projects".
            if (prjInfo.Project == null) {
              throw new InvalidOperationException();
            }

            Project project = prjInfo.Project;

            if (fullUpdate) {
              tempStorage.Projects.RemoveItemById(project.Id);
            }

            // Each user and repository gets a back reference to its project before being added to
            // that project's collections.
            if (prjInfo.Users != null) {
              foreach (ProjectUser pUser in prjInfo.Users) {
                pUser.Project = project;
                project.Users.Add(pUser);
              }
            }

            if (prjInfo.Repositories != null) {
              foreach (Repository r in prjInfo.Repositories) {
                // The working directory comes from the local mapping for the repository id. With
                // no mapping, UseCustomWorkingDirectory is set to false.
                string dir = ReviewAssistantOptions.Instance.DirectoryMappingOptions.GetDirectoryMapping(r.Id);
                if (dir == null) {
                  r.UseCustomWorkingDirectory = false;
                } else {
                  r.UseCustomWorkingDirectory = true;
                  r.WorkingDirectory = dir;
                }

                r.Project = project;
                project.Repositories.Add(r);
              }
            }

            tempStorage.Projects.Add(project);
          }
        }

        mark = "Reviews";
        if (rsdData.Reviews != null) {
          foreach (ReviewInfo rInfo in rsdData.Reviews) {
            if (rInfo.Review == null) {
              throw new InvalidOperationException();
            }

            if (fullUpdate) {
              tempStorage.Reviews.RemoveItemById(rInfo.Review.Id);
            }

            // ApplyReviewInfo runs on each review before the review is added to the snapshot.
            ReviewsSynchronizer.ApplyReviewInfo(rInfo);
            tempStorage.Reviews.Add(rInfo.Review);
          }
        }

        mark = "Comments.S";
        if (csdData.Comments != null) {
          foreach (Comment c in csdData.Comments) {
            if (fullUpdate) {
              tempStorage.Comments.RemoveItemById(c.Id);
            }

            tempStorage.Comments.Add(c);
          }
        }

        mark = "Replies.S";
        if (csdData.Replies != null) {
          foreach (Reply r in csdData.Replies) {
            if (fullUpdate) {
              tempStorage.Replies.RemoveItemById(r.Id);
            }

            tempStorage.Replies.Add(r);
          }
        }

        mark = "CommentPositions";
        // On fullUpdate, the incoming positions are collected in a fresh CommentPositions, and
        // each key's list is then merged into the copied positions. Otherwise they are added
        // straight to the new snapshot's positions.
        if (csdData.Positions != null) {
          CommentPositions newPositions;

          if (fullUpdate) {
            newPositions = new CommentPositions();
          } else {
            newPositions = tempStorage.Positions;
          }
          foreach (CommentPosition commentPos in csdData.Positions) {
            newPositions.Add(commentPos);
          }

          if (fullUpdate) {
            foreach (KeyValuePair<Guid, List<CommentPosition>> pair in newPositions) {
              tempStorage.Positions.Merge(pair.Key, pair.Value);
            }
          }
        }


        mark = "GetLicenceInfo";
        List<LicenseInfo> licenses = new List<LicenseInfo>();

        {
          // A failed license fetch throws and ends the whole GetData run.
          OperationResult licenseResult = client.GetLicenseInformation(login, out LicenseData[] licensesDatas);
          if (licenseResult.IsError) {
            throw new OperationResultException(licenseResult);
          }

          foreach (LicenseData licenseData in licensesDatas) {
            licenses.Add(LicenseInfo.FromData(licenseData.BinaryData, licenseData.IsExpired));
          }

          tempStorage.SetLicenses(licenses.ToArray());

          // Starts at Trial. A non-expired Free license sets Free and scanning goes on; the first
          // non-expired Subscription wins and stops the scan. So [Free, expired Subscription]
          // gives Free, [Free, Subscription] gives Subscription, and all-expired gives Trial. The
          // result is saved as an int under "LicenseType".
          LicenseType coreLicenseType = LicenseType.Trial;
          foreach (LicenseInfo license in licenses) {
            if (!license.IsExpired) {
              if (license.LicenseType == LicenseType.Free) {
                coreLicenseType = LicenseType.Free;
              } else if (license.LicenseType == LicenseType.Subscription) {
                coreLicenseType = LicenseType.Subscription;
                break;
              }
            }
          }

          RegistryHelper.SaveUserValue(ProductPaths.RegistryKey, "LicenseType", (int)coreLicenseType);

          // On a later run, GetData reads this version back from Storage.Instance's current data
          // into filter.Version.
          tempStorage.SetSyncState(rData.Version);
        }

        // result is the one from the last GetData call, which is the second call after a filter
        // reset.
        return Tuple.Create(tempStorage, result);

      }
      catch (Exception ex) {
        throw new InvalidOperationException(string.Format("CheckList = {0}", mark), ex);
      }
    }

    /// <summary>
    /// The URL comes from the connection options through GetContractUrl, and the whole operation
    /// runs inside PerformServerOperation. The OperationResult the callback returns is ignored
    /// here, and exceptions propagate to the caller. After a passing contract check, the operation
    /// timeout is set to 10 minutes.
    /// </summary>
    internal void CallService(Func<IReviewAssistantService, LoginInfo, OperationResult> actionCallback) {

      Uri serverUri = new Uri(BindingHelper.GetContractUrl(GetConnectionOptions().ServerUrl));
      BindingHelper.PerformServerOperation(serverUri, () => {
        TryPerform(serverUri, false, client => {
          OperationResult contractResult = OperationResult.Ok;

          #region Check contract

          try {
            contractResult = BindingHelper.CheckContract(client, GetConnectionOptions().ServerUrl);
          } catch (CommunicationException cex) {
            // Over https, a CommunicationException whose inner WebException reports SendFailure
            // becomes a ClientError whose message names the port.
            if (serverUri.Scheme == Uri.UriSchemeHttps) {
              WebException webException = cex.InnerException as WebException;
              if (webException != null && webException.Status == WebExceptionStatus.SendFailure) {
                string msg = string.Format(
                  "Unable to connect server. REST server error: {0}\n" +
                  "Please check default SSL port (443) and REST port ({1}) is not occupied by another applications.",
                  cex.Message, serverUri.Port
                );
                throw new OperationResultException(new OperationResult(OperationResultStatus.ClientError, msg));
              }
            }

            // Any other communication failure repeats only the contract check, over a new channel
            // with the compatible binding. The callback still receives the first client.
            TryPerform(serverUri, true, securedClient =>
              contractResult = BindingHelper.CheckContract(securedClient, GetConnectionOptions().ServerUrl)
            );
          }

          if (contractResult.IsError) {
            throw new OperationResultException(contractResult);
          }
          #endregion

          ((IClientChannel)client).OperationTimeout = new TimeSpan(0, 10, 0);

          LoginInfo identity  = new LoginInfo();

          // Windows authentication sends the current user's principal guid and fails with a
          // ClientError if none is found. Otherwise the user name and password come from the
          // options.
          if (GetConnectionOptions().UseWindowsAuthentication) {
            var userGuid = DomainUtils.GetCurrentUserGuid();
            if (!userGuid.HasValue) {
              throw new OperationResultException(new OperationResult(OperationResultStatus.ClientError, "Unable to get current user GUID."));
            }
            identity.PrincipalGuid = userGuid;
          } else {
            identity.UserName = GetConnectionOptions().UserName;
            identity.Password = GetConnectionOptions().Password;

            if (String.IsNullOrEmpty(identity.Password)) {
              identity.Password = PasswordEncodeHelper.EncodePassword(identity.Password);
            }
          }

          actionCallback(client, identity);
        });
      });
    }

    /// <summary>
    /// Options.Timeout is read as seconds. It is passed twice to the binding helper and also used
    /// as ReceiveTimeout. An https scheme selects secure transport.
    /// </summary>
    void TryPerform(Uri serverUri, bool is_0_0_compatible, Action<IReviewAssistantService> action) {
      Binding binding;

      TimeSpan timeout = new TimeSpan(0, 0, GetConnectionOptions().Timeout);
      bool useSecureTransport = serverUri.Scheme == Uri.UriSchemeHttps;
      if (is_0_0_compatible) {
        binding = BindingHelper.CreateCompatibleBinding(timeout, timeout, useSecureTransport);
      } else {
        binding = BindingHelper.CreateBinding(timeout, timeout, useSecureTransport);
      }
      binding.ReceiveTimeout = timeout;

      ChannelFactory<IReviewAssistantService> factory = new ChannelFactory<IReviewAssistantService>(binding,
        new EndpointAddress(serverUri));
      BindingHelper.SetupEndPoint(factory.Endpoint);
      IReviewAssistantService onDemandProxy = factory.CreateChannel();
      try {
        action(
          onDemandProxy);
      } finally {
        IClientChannel onDemandChannel = (IClientChannel)onDemandProxy;
        // A faulted channel cannot be closed gracefully: Close would throw. So a faulted channel
        // and its factory are aborted, and any other channel is closed normally.
        if (onDemandChannel.State != CommunicationState.Faulted) {
          onDemandChannel.Close();
          factory.Close();
        } else {
          onDemandChannel.Abort();
          factory.Abort();
        }
      }
    }

    void OnRefresh() {
      // Handlers run synchronously on the calling thread, which for StartSync is the caller's own
      // thread.
      if (refreshHandlerList_ != null) {
        refreshHandlerList_(this, EventArgs.Empty);
      }
    }

    void OnChanged(object area) {
      if (changeHandlerList_ != null) {
        changeHandlerList_(this, area != null ? new StorageChangeEventArgs(area) : new StorageChangeEventArgs());
      }
    }

    void OnError(ErrorInfo errorInfo) {
      // The worker posts this through SafeInvoker, but the public methods call it directly on
      // their own calling thread.
      if (errorHandlerList_ != null) {
        errorHandlerList_(this, Devart.Common.ParamEventArgs.From(errorInfo));
      }
    }
  }
}
