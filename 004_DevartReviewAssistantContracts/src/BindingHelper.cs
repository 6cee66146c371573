/*
 * Builds WCF bindings for reaching the server, prepares endpoints and addresses, and wraps server
 * calls. CreateBinding builds a custom text-over-HTTP(S) stack, and CreateCompatibleBinding uses
 * the stock WSHttp or BasicHttp bindings; both raise size and reader quotas to int.MaxValue.
 * GetContractUrl turns a server base URL into the service address. PerformServerOperation changes
 * process-wide ServicePointManager and default proxy settings for the length of one action and
 * restores them afterwards. CheckContract reads the server's contract version, stores it with a
 * locality flag in the user registry, and fails on any version but the expected one.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Net.Security;
using System.ServiceModel.Channels;


namespace Devart.ReviewAssistant.Contracts
{
	public static class BindingHelper
	{
        /// <summary>
        /// The server URL a client uses when none is given: the default URL of the server settings.
        /// </summary>
        public static readonly string DefaultUrl = string.Format(System.Globalization.CultureInfo.InvariantCulture,
            "http://localhost:{0}/ra/server/{0}/", Devart.ReviewAssistant.Common.ProductPaths.DefaultPort);

        /// <summary>
        /// timeout governs opening and closing and sendTimeOut governs sends, while the receive
        /// timeout is fixed at ten minutes whatever the arguments are.
        /// </summary>
        public static Binding CreateBinding(TimeSpan timeout, TimeSpan sendTimeOut, bool isSecure)
        {
            // Create a binding
            CustomBinding binding = new CustomBinding();
            binding.OpenTimeout = timeout;
            binding.CloseTimeout = timeout;
            binding.SendTimeout = sendTimeOut;
            binding.ReceiveTimeout = new TimeSpan(0, 10, 0);

            HttpTransportBindingElement httpElement;
            // Both transports share the HttpTransportBindingElement base type, so the size limits
            // set below apply to HTTP and HTTPS alike.
            if (isSecure)
                httpElement = new HttpsTransportBindingElement();
            else
                httpElement = new HttpTransportBindingElement();
            // Int32.MaxValue lifts the transport's buffer and message size caps, so large payloads
            // are not rejected for their size.
            httpElement.MaxBufferSize = Int32.MaxValue;
            httpElement.MaxBufferPoolSize = Int32.MaxValue;
            httpElement.MaxReceivedMessageSize = Int32.MaxValue;

            // Reader quotas cap what the XML reader accepts; raising each to int.MaxValue lets
            // large or deeply nested messages deserialize.
            TextMessageEncodingBindingElement encodingElement = new TextMessageEncodingBindingElement();
            encodingElement.ReaderQuotas.MaxArrayLength = int.MaxValue;
            encodingElement.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
            encodingElement.ReaderQuotas.MaxDepth = int.MaxValue;
            encodingElement.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;
            encodingElement.ReaderQuotas.MaxStringContentLength = int.MaxValue;

            // encoder must be first
            binding.Elements.Add(encodingElement);
            // Mono's WCF does not implement reliable sessions (NotImplementedException when a host or channel opens).
            if (Type.GetType("Mono.Runtime") == null)
                binding.Elements.Add(new ReliableSessionBindingElement());
            // The transport goes last because a WCF custom binding requires the transport element
            // to be the final element in its stack.
            binding.Elements.Add(httpElement);
            return binding;
        }

        /// <summary>
        /// Builds from predefined bindings rather than a custom stack: WSHttpBinding with transport
        /// security for HTTPS, or BasicHttpBinding for plain HTTP. Neither branch adds a reliable
        /// session element, and both use the same timeout rules as CreateBinding.
        /// </summary>
        public static Binding CreateCompatibleBinding(TimeSpan timeout, TimeSpan sendTimeOut, bool isSecure)
        {
            if (isSecure)
            {
                WSHttpBinding binding = new WSHttpBinding();
                binding.MaxBufferPoolSize = Int32.MaxValue;
                binding.MaxReceivedMessageSize = Int32.MaxValue;
                binding.OpenTimeout = timeout;
                binding.CloseTimeout = timeout;
                binding.SendTimeout = sendTimeOut;
                binding.ReceiveTimeout = new TimeSpan(0, 10, 0);
                // A new quotas object is assigned first, and each limit is then raised on it.
                binding.ReaderQuotas = new System.Xml.XmlDictionaryReaderQuotas();
                binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
                binding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
                binding.ReaderQuotas.MaxDepth = int.MaxValue;
                binding.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;
                binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
                // Transport mode secures the channel with HTTPS, and ClientCredentialType None
                // means the client presents no credential.
                binding.Security.Mode = SecurityMode.Transport;
                binding.Security.Transport.ClientCredentialType = System.ServiceModel.HttpClientCredentialType.None;
                return binding;
            }
            else
            {
                BasicHttpBinding binding = new BasicHttpBinding();
                binding.MaxBufferPoolSize = Int32.MaxValue;
                binding.MaxReceivedMessageSize = Int32.MaxValue;
                binding.MaxBufferSize = Int32.MaxValue;

                binding.OpenTimeout = timeout;
                binding.CloseTimeout = timeout;
                binding.SendTimeout = sendTimeOut;
                binding.ReceiveTimeout = new TimeSpan(0, 10, 0);

                binding.ReaderQuotas = new System.Xml.XmlDictionaryReaderQuotas();
                binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
                binding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
                binding.ReaderQuotas.MaxDepth = int.MaxValue;
                binding.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;
                binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;

                return binding;
            }
        }

        /// <summary>
        /// Uses 30 seconds for open and close and 2 minutes for send, so CreateBinding(true) yields
        /// the HTTPS custom binding with those timeouts.
        /// </summary>
        public static Binding CreateBinding(bool isSecure)
        {
            return CreateBinding(new TimeSpan(0, 0, 30), new TimeSpan(0, 2, 0), isSecure);
        }

		/// <summary>
		/// Sets MaxItemsInObjectGraph to int.MaxValue on every contract operation that carries a
		/// DataContractSerializerOperationBehavior; operations without that behavior are skipped.
		/// </summary>
		public static void SetupEndPoint(ServiceEndpoint endPoint)
		{
			foreach (OperationDescription operation in endPoint.Contract.Operations)
			{
				DataContractSerializerOperationBehavior operationBehavior
					= operation.Behaviors.Find<DataContractSerializerOperationBehavior>() as DataContractSerializerOperationBehavior;
				if (operationBehavior != null)
					operationBehavior.MaxItemsInObjectGraph = int.MaxValue;
			}
		}

		/// <summary>
		/// Returns true when the host resolves to a loopback address or to any address of this
		/// machine's host name. A string that is not an absolute URI is looked up as a bare host
		/// name, and any exception, such as a failed DNS lookup, yields false.
		/// </summary>
		public static bool IsLocalUrl(string url)
		{
			try
			{
				string host;
				try
				{
					host = (new Uri(url)).Host;
				}
				catch
				{
					host = url;
				}
				System.Net.IPAddress[] hostIPs = System.Net.Dns.GetHostAddresses(host);
				System.Net.IPAddress[] localIPs = System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName());
				foreach (System.Net.IPAddress hostIP in hostIPs)
				{
					if (System.Net.IPAddress.IsLoopback(hostIP)) return true;
					foreach (System.Net.IPAddress localIP in localIPs)
					{
						if (hostIP.Equals(localIP)) return true;
					}
				}
			}
			catch
			{
			}
			return false;
		}

        public static string GetContractUrl(string url)
        {
            if (url == null)
            {
                return null;
            }

            url = url.Trim();

            if (url.Length == 0)
            {
                return string.Empty;
            }

            if (url[url.Length - 1] != '/')
            {
                url += "/";
            }

            url += "ReviewAssistantService";

            return url;
        }

        public static void PerformServerOperation(Action action)
        {
            BindingHelper.PerformServerOperation(null, action);
        }

        public static void PerformServerOperation(Uri contractAddress, Action action)
        {
            // Every setting changed here is process-wide, so each is saved first and restored in
            // the finally block, even when the action throws.
            bool savedExpect100Continue = System.Net.ServicePointManager.Expect100Continue;
            // With Expect100Continue off, requests send their body at once rather than waiting for
            // a 100-Continue reply.
            System.Net.ServicePointManager.Expect100Continue = false;

            System.Net.ICredentials savedProxyCredentials = null;

            if (System.Net.WebRequest.DefaultWebProxy != null)
            {
                savedProxyCredentials = System.Net.WebRequest.DefaultWebProxy.Credentials;
                // During the action the default proxy authenticates with the current user's
                // default credentials.
                System.Net.WebRequest.DefaultWebProxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
            }

            RemoteCertificateValidationCallback savedServerCertificateValidationCallback = System.Net.ServicePointManager.ServerCertificateValidationCallback;
            // The temporary callback accepts a certificate that has no policy errors; otherwise it
            // defers to the callback installed before, and rejects when there was none.
            System.Net.ServicePointManager.ServerCertificateValidationCallback =
              delegate(Object sender1, System.Security.Cryptography.X509Certificates.X509Certificate certificate1,
                System.Security.Cryptography.X509Certificates.X509Chain chain1, System.Net.Security.SslPolicyErrors sslpolicyerrors1)
              {
                  if (sslpolicyerrors1 == System.Net.Security.SslPolicyErrors.None)
                  {
                      return true;
                  }

                  if (savedServerCertificateValidationCallback != null)
                  {
                      return savedServerCertificateValidationCallback(sender1, certificate1, chain1, sslpolicyerrors1);
                  }
                  return false;
              };
            try
            {
                action.Invoke();
            }
            finally
            {
                System.Net.ServicePointManager.ServerCertificateValidationCallback = savedServerCertificateValidationCallback;
                System.Net.ServicePointManager.Expect100Continue = savedExpect100Continue;
                if (System.Net.WebRequest.DefaultWebProxy != null)
                {
                    System.Net.WebRequest.DefaultWebProxy.Credentials = savedProxyCredentials;
                }
            }
        }

        /// <summary>
        /// Stores the server's contract version and a ContractEnableLocalFolderLocation flag, true
        /// when serverUrl is not this machine, in the user registry. Both writes happen before the
        /// version check, so they are recorded even on a mismatch.
        /// </summary>
        public static OperationResult CheckContract(IReviewAssistantService reviewAssistantService, string serverUrl)
        {            
            int contractVersion = reviewAssistantService.GetContractVersion();
            Devart.Common.RegistryHelper.SaveUserValue(Devart.ReviewAssistant.Common.ProductPaths.RegistryKey, "ContractEnableLocalFolderLocation",
                     !BindingHelper.IsLocalUrl(serverUrl));
            Devart.Common.RegistryHelper.SaveUserValue(Devart.ReviewAssistant.Common.ProductPaths.RegistryKey, "ContractVersion",
                     contractVersion);
            // Only version 55 passes. On a mismatch the product version is fetched from the server
            // only when the contract version is above 12; for 12 or lower the message uses fixed
            // text and no second call is made.
            if (contractVersion != 55)
            {
                string message = string.Format(System.Globalization.CultureInfo.InvariantCulture, "Communication Error! Invalid server version {0}." +
                        " Please update Review Assistant Server to {1}.", (contractVersion > 12) ?
                        reviewAssistantService.GetProductVersion() : "earlier than 2.1.99", Devart.ReviewAssistant.Common.InstallInfoHelper.ReviewAssistantVersion);                
                return new OperationResult(OperationResultStatus.CommunicationError, message);
            }
            return OperationResult.Ok;
        }
	}
}
