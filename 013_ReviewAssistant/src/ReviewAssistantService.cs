/*
 * Hosts a single shared service instance over WCF and answers review-tool requests through it.
 * StartHost builds one ServiceHost with two endpoints: the main contract endpoint at a contract
 * URL derived from the service URL, and a help endpoint on the raw URL that sends plain text
 * messages without a SOAP envelope. The static serviceHost field doubles as the running flag, so
 * StartHost and StopHost do nothing when called in the wrong state. Each request method creates
 * its own data context, validates the login, hands the work to a builder or query object, turns
 * exceptions into error results and disposes the context in finally.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Infrastructure.Interception;
using System.Data.Entity.Migrations;
using System.Data.Entity.Spatial;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceProcess;

using Devart.ReviewAssistant;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Data;
using Devart.ReviewAssistant.Models;

using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

[ErrorHandlerBehavior(typeof(FaultErrorHandler))]
[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
internal sealed partial class ReviewAssistantService: IReviewAssistantHelp, IReviewAssistantService
{
  private static ServiceHost serviceHost;
  /// <summary>
  /// One instance serves every call (InstanceContextMode.Single), so this dictionary is shared by
  /// all clients, and ConcurrencyMode.Multiple lets several calls reach it at once.
  /// </summary>
  private readonly Dictionary<string, Tuple<OperationResultStatus, UserSession, Guid?>> ResultCache = new Dictionary<string,Tuple<OperationResultStatus,UserSession,Guid?>>();
  private static Func<Devart.ReviewAssistant.Data.NotifyQueueLogEntry, Devart.ReviewAssistant.Models.LogEntry> toLogEntry;
  private static Func<Devart.ReviewAssistant.Data.NotifyQueueLogEntry, Devart.ReviewAssistant.Models.NotifyQueueLogEntry> toNotifyQueueLogEntry;
  private static Converter<Devart.ReviewAssistant.Data.User, string> userNameSelector;
  private static Predicate<Devart.ReviewAssistant.Data.User> userNameFilter;
  private static Converter<Devart.ReviewAssistant.Data.User, Guid> userIdSelector;
  private static Predicate<Devart.ReviewAssistant.Data.User> userIdFilter;
  private static Converter<Devart.ReviewAssistant.Data.User, string> userFullNameSelector;
  private static Predicate<Devart.ReviewAssistant.Data.User> userFullNameMatcher;
  private static Converter<Devart.ReviewAssistant.Data.ProjectUser, KeyValuePair<Guid, Guid>> projectUserKeySelector;
  private static Predicate<Devart.ReviewAssistant.Data.ProjectUser> projectUserFilter;
  private static Converter<Devart.ReviewAssistant.Data.Project, string> projectNameSelector;
  private static Predicate<Devart.ReviewAssistant.Data.Project> projectFilter;
  private static Func<Devart.ReviewAssistant.Contracts.ReviewInfo, Guid> reviewIdSelector;
  private static Func<Devart.ReviewAssistant.Data.ReviewRepository, Guid> repositoryIdSelector;
  private static Func<IGrouping<Guid, Devart.ReviewAssistant.Data.ReviewRepository>, Guid> groupKeySelector;
  private static Func<IGrouping<Guid, Devart.ReviewAssistant.Data.ReviewRepository>, List<Devart.ReviewAssistant.Data.ReviewRepository>> groupRepositoriesSelector;

  public ReviewAssistantService()
  {
    EventHandler licenseChanged;
    // The same delegate instance is both subscribed to the license event and passed to the
    // notifier, so both refer to one ClearResultCache handler.
    licenseChanged = new EventHandler(ClearResultCache);
    LicenseManager.GetInstance().PaidLicenseChanged += licenseChanged;
    LicenseNotifier.ResetIfNotActual(licenseChanged);
  }

  /// <summary>
  /// A null host means the service was never started, was stopped, or failed during StartHost.
  /// </summary>
  private static bool IsHostOpen()
  {
    return serviceHost != null;
  }

  /// <summary>
  /// Strating the service
  /// </summary>
  /// <param name="serviceUrl">The URL of the service</param>
  /// <param name="operationTimeout">Opertion timeout</param>
  public static void StartHost(string serviceUrl, int operationTimeout)
  {
    if (IsHostOpen())
      return;

    try
    {
      // The interceptor is registered globally with Entity Framework, so it affects every context
      // in the process, not just this service's.
      DbInterception.Add(new HintInterceptor());

      // This is a process-wide setting; outgoing HTTP requests skip the 100-Continue handshake.
      ServicePointManager.Expect100Continue = false;
      // No base addresses are given because every endpoint below is added with an absolute
      // address.
      serviceHost = new ServiceHost(typeof(ReviewAssistantService), new Uri[0]);
      serviceHost.Description.Behaviors.Remove<ServiceDebugBehavior>();
      // operationTimeout is in seconds; for example, 30 gives an open and close timeout of
      // 00:00:30.
      serviceHost.OpenTimeout = new TimeSpan(0, 0, operationTimeout);
      serviceHost.CloseTimeout = new TimeSpan(0, 0, operationTimeout);

      ServiceThrottlingBehavior throttleBehavior = new ServiceThrottlingBehavior();
      // Calls beyond 100 at once are queued by WCF, and all of them run on the single shared
      // instance.
      throttleBehavior.MaxConcurrentCalls = 100;
      serviceHost.Description.Behaviors.Add(throttleBehavior);
      
      var uri = new Uri(serviceUrl);
      var contractUrl = Devart.ReviewAssistant.Contracts.BindingHelper.GetContractUrl(serviceUrl);
      bool isHttps = uri.Scheme == ResourceDecoder.GetText(-1621921929);
      var reviewAssistantServiceBinding = Devart.ReviewAssistant.Contracts.BindingHelper.CreateBinding(isHttps);

      // Metadata is published by HTTPS GET only; over plain HTTP no metadata behavior is added.
      if (isHttps)
      {
        ServiceMetadataBehavior serviceBehavior = new ServiceMetadataBehavior();
        serviceBehavior.HttpsGetEnabled = true;
        serviceBehavior.HttpsGetUrl = new Uri(contractUrl);

        serviceHost.Description.Behaviors.Add(serviceBehavior);
      }

      serviceHost.AddServiceEndpoint(typeof(IReviewAssistantService), reviewAssistantServiceBinding, contractUrl);

      // In a custom binding the transport element must come last, so the encoder is added first
      // and the transport after it.
      BindingElementCollection elementCollection = new BindingElementCollection();
      TextMessageEncodingBindingElement textBindingElement = new TextMessageEncodingBindingElement();
      elementCollection.Add(textBindingElement);
      // MessageVersion.None makes help replies bare messages without a SOAP envelope, so a plain
      // GET can read them.
      textBindingElement.MessageVersion = MessageVersion.None;

      if (isHttps)
      {
        var httpsBindingElement = new HttpsTransportBindingElement();
        elementCollection.Add(httpsBindingElement);
      }
      else
      {
        var httpsBindingElement = new HttpTransportBindingElement();
        elementCollection.Add(httpsBindingElement);
      }

      CustomBinding binding = new CustomBinding(elementCollection);
      serviceHost.AddServiceEndpoint(typeof(IReviewAssistantHelp), binding, uri);

      HostStartup.Initialize();

      // This covers both endpoints and must run before Open, because endpoint behaviors cannot be
      // changed once the host is open.
      foreach (ServiceEndpoint endpoint in serviceHost.Description.Endpoints)
      {
        endpoint.Behaviors.Add(new RoutingEndpointBehavior());
        Devart.ReviewAssistant.Contracts.BindingHelper.SetupEndPoint(endpoint);
      }

      serviceHost.Open();

      // The mail sender starts only after Open succeeds; if any step above throws, it is never
      // started.
      MailQueueSender.EnsureSenderStarted();
    }
    catch
    {
      // Resetting the field lets a later StartHost call try again instead of returning early.
      if (serviceHost != null)
        serviceHost.Abort();
      serviceHost = null;
      throw;
    }
  }

  /// <summary>
  /// Stopping the service
  /// </summary>
  public static void StopHost()
  {
    if (IsHostOpen())
    {
      // Close waits up to the CloseTimeout set in StartHost.
      serviceHost.Close();
      serviceHost = null;

      MailQueueSender.StopSender();
    }
  }

  #region Implementation of IReviewAssistantHelp
  public Message Help()
  {
    return new VersionMessage();
  }
  #endregion

  #region Implementation of IReviewAssistantService

  public int GetContractVersion()
  {
    return 48;
  }

  public string GetProductVersion()
  {
    return InstallInfoHelper.ReviewAssistantVersion;
  }

  /// <summary>
  /// Runs on its own short-lived context and discards the validated session. Failures come back as
  /// an error result rather than an exception.
  /// </summary>
  public OperationResult CheckLogin(LoginInfo loginInfo)
  {
    var startTime = DateTimeHelper.Now;
    var context = ReviewAssistantContext.Create();
    try
    {
      UserSession userChache;
      return ValidateLoginContext(context, loginInfo, startTime, out userChache);
    }
    catch (Exception ex)
    {
      return ReviewHelpers.CreateErrorResult(context, ResourceDecoder.GetText(-1621921973), ex, startTime);
    }
    finally
    {
      context.Dispose();
    }
  }

  public OperationResult GetReviews(LoginInfo loginInfo, ReviewsFilter filter, out ReviewsApiInfo reviewsApiInfo)
  {
    reviewsApiInfo = null;
    var context = ReviewAssistantContext.Create();
    try
    {
      // CheckLogin opens and disposes its own context, so this call briefly uses two contexts. On
      // error, reviewsApiInfo stays null.
      OperationResult loginResult = CheckLogin(loginInfo);
      if (loginResult.IsError)
        return loginResult;

      ReviewQueryBuilder facade = new ReviewQueryBuilder();
      return facade.BuildReviews(filter, context, out reviewsApiInfo);
    }
    catch (Exception ex)
    {
      return ReviewHelpers.CreateErrorResult(context, ResourceDecoder.GetText(-1621921960), ex, DateTime.Now);
    }
    finally
    {
      context.Dispose();
    }
  }

  public OperationResult GetHierarchyData(LoginInfo loginInfo, DataFilter filter, out HierarchyData hierarchyData)
  {
    var context = ReviewAssistantContext.Create();
    var startTime = DateTime.Now;
    hierarchyData = null;
    try
    {
      UserSession userCache;
      // Unlike GetReviews, this validates on the same context and keeps the returned session,
      // which the hierarchy builder needs.
      OperationResult checkResult = ValidateLoginContext(context, loginInfo, startTime, out userCache);
      if (checkResult.IsError)
        return checkResult;

      return HierarchyDataBuilder.GetHierarchyData(context, userCache, filter, false, out hierarchyData);
    }
    catch (Exception ex)
    {
      return ReviewHelpers.CreateErrorResult(context, ResourceDecoder.GetText(-1621922006), ex, startTime);
    }
    finally
    {
      context.Dispose();
    }
  }

  public OperationResult GetReviewStatus(LoginInfo loginInfo, DataFilterType dataFilterType, string caption, int revReference, int checkinNo, out ReviewStatusData reviewStatusData)
  {
    // The query receives this service instance, and the status data is read after loading whether
    // or not the result is an error.
    var facade = new ReviewStatusQuery(this, loginInfo, dataFilterType, caption, revReference, checkinNo);
    var result = facade.LoadReviewStatus();
    reviewStatusData = facade.GetReviewStatus2();
    return result;
  }

  #endregion

}
