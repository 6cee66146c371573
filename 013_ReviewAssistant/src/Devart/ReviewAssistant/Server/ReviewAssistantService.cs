/*
 * Hosts the review server as a single WCF service instance that handles calls concurrently, and
 * answers its data requests. Open builds the one static host with two endpoints: the contract
 * endpoint on a binding from BindingHelper at the contract URL, and a plain-text help endpoint at
 * the base URL. It also starts the mail queue, and Close stops it. Each data operation creates a
 * context, checks the login, hands the work to a reader class, turns exceptions into an
 * OperationResult through ServiceUtils.HandleError and disposes the context in finally. The
 * license cache is shared by all calls and is cleared whenever the paid license or trial state
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Infrastructure.Interception;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Data;
using Devart.ReviewAssistant.Models;

using global::Devart.Common;
using Project = Devart.ReviewAssistant.Server.UserLogin;

namespace Devart.ReviewAssistant.Server
{
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
	[RuntimeVersionHolder(typeof(ServerRuntimeVersion))]
	internal sealed partial class ReviewAssistantService : IReviewAssistantService, IReviewAssistantHelp
	{
		/// <summary>
		/// Non-null from host creation in Open until Close, so CheckOpen reads it as the open flag;
		/// a failed Open resets it to null.
		/// </summary>
		private static ServiceHost fServiceHost;
		/// <summary>
		/// Guarded by locking on itself, because the single instance serves up to 100 concurrent
		/// calls.
		/// </summary>
		private readonly Dictionary<string, Tuple<OperationResultStatus, Project, Guid?>> fLicenseCache;

		public ReviewAssistantService()
		{
			this.fLicenseCache = new Dictionary<string, Tuple<OperationResultStatus, Project, Guid?>>();
			// One handler serves both subscriptions, so a change to either the paid license or the
			// trial state empties the whole cache.
			EventHandler licenseChanged = (s, ea) =>
			{
				lock (this.fLicenseCache)
					this.fLicenseCache.Clear();
			};
			Licenser.GetInstance().PaidLicenseChanged += licenseChanged;
			TrialChecker.AddTrialChecked(licenseChanged);
		}

		private static bool CheckOpen()
		{
			return fServiceHost != null;
		}

        /// <summary>
        /// Does nothing if a host already exists. On any failure it aborts the host and resets the
        /// field so that a later Open can try again, then rethrows the exception.
        /// </summary>
        public static void Open(string baseAddress, int timeoutSec)
		{
			if (CheckOpen())
				return;
			try
			{
				DbInterception.Add(new HintInterceptor());
				ServicePointManager.Expect100Continue = false;

				Uri url = new Uri(baseAddress);

				fServiceHost = new ServiceHost(typeof(ReviewAssistantService));

				fServiceHost.Description.Behaviors.Remove<ServiceDebugBehavior>();
				// The timeout is whole seconds; for example, a timeoutSec of 30 gives 00:00:30 for
				// both opening and closing.
				fServiceHost.OpenTimeout = new TimeSpan(0, 0, timeoutSec);
				fServiceHost.CloseTimeout = new TimeSpan(0, 0, timeoutSec);
				var throttleBehavior = new ServiceThrottlingBehavior();
				// The single instance runs with multiple concurrency, so up to 100 calls can run
				// at once on the same object.
				throttleBehavior.MaxConcurrentCalls = 100;
				fServiceHost.Description.Behaviors.Add(throttleBehavior);

				var contractUrl = BindingHelper.GetContractUrl(baseAddress);
				var useHttps = url.Scheme == Uri.UriSchemeHttps;
				TextMessageEncodingBindingElement textBindingElement;
				var contractBinding = BindingHelper.CreateBinding(useHttps);
				// Metadata is published only when the base address uses HTTPS, at the contract
				// URL.
				if (useHttps)
				{
					var httpsGetBehavior = new ServiceMetadataBehavior
						{
							HttpsGetEnabled = true,
							HttpsGetUrl = new Uri(contractUrl)
						};
					fServiceHost.Description.Behaviors.Add(httpsGetBehavior);
				}

				fServiceHost.AddServiceEndpoint(typeof(IReviewAssistantService), contractBinding, contractUrl);

				var elements = new BindingElementCollection();
				textBindingElement = new TextMessageEncodingBindingElement();
				elements.Add(textBindingElement);
				// MessageVersion.None drops the SOAP envelope, so the help endpoint exchanges raw
				// messages such as the VersionMessage returned by Help.
				textBindingElement.MessageVersion = MessageVersion.None;
				
				CustomBinding helpBinding;
				if (useHttps)
				{
					var httpBindingElement = new HttpsTransportBindingElement();
					elements.Add(httpBindingElement);
				}
				else
				{
					var httpBindingElement = new HttpTransportBindingElement();
					elements.Add(httpBindingElement);
				}
				helpBinding = new CustomBinding(elements);
				
				fServiceHost.AddServiceEndpoint(typeof(IReviewAssistantHelp), helpBinding, url);
				FileHelper.CheckCreated();
				// Runs over both endpoints added above, so each one gets the same routing,
				// catch-all and BindingHelper setup.
				foreach (var ep in fServiceHost.Description.Endpoints)
				{
					ep.Behaviors.Add(new RoutingEndpointBehavior());
					ep.Behaviors.Add(new CatchAllOperationBehavior());
					BindingHelper.SetupEndPoint(ep);
				}

				fServiceHost.Open();
				// Started only after the host opened; if Open throws before this line, the queue
				// is not started.
				MailQueueService.StartQueue();
			}
			catch
			{
				if (fServiceHost != null)
					fServiceHost.Abort();
				fServiceHost = null;
				throw;
			}
		}

		public static void Close()
		{
			if (!CheckOpen())
				return;
			// The host is closed before the queue is stopped, and the field is cleared so that
			// Open can run again.
			fServiceHost.Close();
			fServiceHost = null;
			MailQueueService.StopQueue();
		}

		public Message Help()
		{
			return new VersionMessage();
		}

		public int GetContractVersion()
		{
			// A fixed number that clients can compare against their own contract version.
			return 55;
		}

		public string GetProductVersion()
		{
			return InstallInfoHelper.ReviewAssistantVersion;
		}

		/// <summary>
		/// This overload owns its context; the private overload does the actual check and also
		/// returns the project, which is discarded here.
		/// </summary>
		public OperationResult CheckLogin(LoginInfo loginInfo)
		{
			DateTime currentTime = DateTimeHelper.Now;
			var context = ReviewAssistantContext.Create();
			try
			{
				Project project;
				return CheckLogin(context, loginInfo, currentTime, out project);
			}
			catch (Exception e)
			{
				return ServiceUtils.HandleError(context, "when checking the login information", e, currentTime);
			}
			finally
			{
				context.Dispose();
			}
		}

		public OperationResult GetReviews(LoginInfo loginInfo, ReviewsFilter filters, out ReviewsApiInfo data)
		{
			data = null;
			var context = ReviewAssistantContext.Create();
			try
			{
				// The login is checked through the public overload, which uses its own context;
				// the reviews are then read with this method's context.
				OperationResult checkResult = CheckLogin(loginInfo);
				if (checkResult.IsError)
					return checkResult;

				var reviewsReciever = new ReviewsReciever();
				return reviewsReciever.GetReviews(filters, context, out data);
			}
			catch (Exception e)
			{
				return ServiceUtils.HandleError(context, "when getting the hierarchy data", e, DateTime.Now);
			}
			finally
			{
				context.Dispose();
			}
		}

		public OperationResult GetHierarchyData(LoginInfo loginInfo, DataFilter filter, out HierarchyData data)
		{
			var context = ReviewAssistantContext.Create();
			DateTime currentTime = DateTime.Now;
			data = null;
			try
			{
				Project project;
				OperationResult result = CheckLogin(context, loginInfo, currentTime, out project);
				if (result.IsError)
					return result;
				return HierarchyDataReciever.ReadData(context, project, filter, false, out data);
			}
			catch (Exception e)
			{
				return ServiceUtils.HandleError(context, "when getting the hierarchy data", e, currentTime);
			}
			finally
			{
				context.Dispose();
			}
		}

		public OperationResult GetData(LoginInfo loginInfo, DataFilter filter, out ReviewAssistantData data)
		{
			DateTime currentTime = DateTimeHelper.Now;
			data = new ReviewAssistantData();
			var context = ReviewAssistantContext.Create();
			try
			{
				Project project;
				Guid? userId;
				OperationResult checkResult = CheckLogin(context, loginInfo, currentTime, out project, out userId);
				if (checkResult.IsError)
					return checkResult;
				// For AllReviews with no VersionSince, the read is limited to the last 14 days. It
				// takes the version of the earliest review modified in that window. If no review
				// matches, FirstOrDefault gives 0 and the filter stays unset. This changes the
				// caller's filter object.
				if (filter != null && filter.FilterType == DataFilterType.AllReviews && !filter.VersionSince.HasValue)
				{
					DateTime binDate = DateTime.Now.AddDays(-14);
					var version = context.Reviews.Where(row => row.RowInfo.Modified >= binDate).OrderBy(row => row.RowInfo.Modified).Select(row => row.RowInfo.Version).FirstOrDefault();
					if (version > 0)
						filter.VersionSince = version;
				}
				HierarchyData hierarchyData;
				// The fourth argument is true only when the project is not restricted.
				OperationResult hierarchyReadResult = HierarchyDataReciever.ReadData(context, project, filter, !project.IsRestricted(), out hierarchyData);
				if (hierarchyReadResult.IsOk == false)
					return hierarchyReadResult;
				data.HierarchyData = hierarchyData;

				// A null filter still returns hierarchy data but empty reviews and comments.
				if (filter == null)
				{
					data.ReviewsData = new ReviewsData();
					data.CommentsData = new CommentsData();
				}
				else
				{
					using (new RecompileHintScope(context))
					{
						var filteredProjectIds = GetFilteredProjectIds(project, filter.ProjectFilter, hierarchyData.RemovedProjects);
						ReviewsData reviewsData;
						List<Guid> reviewIds;
						DateTime reviewsTime;
						// The review ids and time produced here are inputs to GetComments, so
						// reviews must be filled first.
						FillReviews(context, project, filter, filteredProjectIds, out reviewsData, out reviewIds, out reviewsTime);
						data.ReviewsData = reviewsData;

						data.CommentsData = GetComments(context, project, filter, filteredProjectIds, reviewIds, reviewsTime);
					}
				}

				data.Version = ServiceUtils.GetLastVersion(context);
				return new OperationResult(OperationResultStatus.Ok, currentTime);
			}
			catch (Exception e)
			{
				return ServiceUtils.HandleError(context, "when getting the hierarchy data", e, currentTime);
			}
			finally
			{
				context.Dispose();
			}
		}

		public OperationResult GetReviewStatus(LoginInfo loginInfo, DataFilterType filterType, string filterValue, int filterValueTo, int timeout, out ReviewStatusData data)
		{
			// The receiver gets this service instance; the result is taken before the data is
			// read.
			var receiver = new ReviewStatusReceiver(this, loginInfo, filterType, filterValue, filterValueTo, timeout);
			OperationResult result = receiver.GetResult();
			data = receiver.GetData();
			return result;
		}
	}
}
