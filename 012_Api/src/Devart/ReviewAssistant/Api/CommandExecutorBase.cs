/*
 * Runs one command against the review service over WCF. Run reads the parameters a subclass
 * supplies, sets the console encoding, picks a text or XML report writer, opens a channel, builds
 * login info, checks the contract and then hands the channel to the subclass's ExecuteProtected.
 * Failures leave Run as ReviewAssistantApiException: results that are not OK are wrapped in it
 * inside the operation, and other exceptions are converted in the outer catch. Subclasses supply
 * only CommandName, GetParameters and ExecuteProtected. The parameters must be filled before Run
 * is called, since Run reads them throughout.
 */
namespace Devart.ReviewAssistant.Api
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Net;
    using System.Net.Security;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Text;
    using Devart.Common;
    using Devart.ReviewAssistant.Common;
    using Devart.ReviewAssistant.Contracts;

    /// <summary>
    /// Base class for command execyter.
    /// </summary>
    internal abstract class CommandExecutorBase : ICommandExecutor
    {
        /// <summary>
        /// Initializes static members of the <see cref="CommandExecutorBase"/> class.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline", Justification = "Static constructor uses function calls")]
        static CommandExecutorBase()
        {
            // Set through ServicePointManager, so the callback is process-wide; the static
            // constructor installs it once, before an executor is first used. It accepts a server
            // certificate only when the SSL policy check reported no errors.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, error) =>
            {
                return error == SslPolicyErrors.None;
            };
        }

        #region ICommandExecutor methods
        /// <summary>
        /// Gets the command parameters.
        /// </summary>
        /// <returns>The command parameters.</returns>
        ParametersBase ICommandExecutor.GetParameters()
        {
            // Forwards to the abstract GetParameters, so callers holding an ICommandExecutor reach
            // the subclass's own parameter object.
            return this.GetParameters();
        }

        /// <summary>
        /// Executes this command.
        /// </summary>
        void ICommandExecutor.Run()
        {
            // When help is requested, no connection is made and the Cleanup output is all that is
            // written.
            if (this.GetParameters().ShowHelp)
            {
                ((ICommandExecutor)this).Cleanup();
                return;
            }

            using (MemoryStream tempStream = new MemoryStream())
            {
                Encoding defaultEncoding = Console.OutputEncoding;

                // UTF-8 is created without a byte order mark, so redirected output does not begin
                // with BOM bytes. The else branch switches to the system default code page only
                // when output goes to a file or pipe and the current code page differs from it.
                if (this.GetParameters().UseUtf8ForOutput)
                {
                    Console.OutputEncoding = new UTF8Encoding(false);
                }
                else if (IsOutputRedirected() && Console.OutputEncoding.CodePage != Encoding.Default.CodePage)
                {
                    Console.OutputEncoding = Encoding.Default;
                }

                IReportWriter output;
                // The xml switch selects the XML writer on Console.Out; otherwise indented plain
                // text is written.
                if (this.GetParameters().XmlForOutput)
                {
                    output = new XmlOutput(Console.Out);
                }
                else
                {
                    output = new TextResultWriter();
                }

                // Without a server parameter, the helper's default URL is used.
                string serverUrl = this.GetParameters().ServerUrl ?? BindingHelper.DefaultUrl;
                try
                {
                    var defaultOpenTimeout = TimeSpan.FromSeconds(30);
                    var serviceEndpointAddress = new EndpointAddress(BindingHelper.GetContractUrl(serverUrl));
                    // An https scheme in the contract URL makes the binding secured.
                    var isSecured = serviceEndpointAddress.Uri.Scheme == Uri.UriSchemeHttps;

                    var defaultSendTimeout = TimeSpan.FromSeconds(35);

                    // Opening waits up to 30 s and sending up to 35 s, and receiving reuses the 30
                    // s open timeout. The per-operation timeout is raised to 10 minutes later,
                    // after the contract check.
                    Binding binding = BindingHelper.CreateBinding(defaultOpenTimeout, defaultSendTimeout, isSecured);
                    binding.ReceiveTimeout = defaultOpenTimeout;

                    var channelFactory = new ChannelFactory<IReviewAssistantService>(binding, serviceEndpointAddress);

                    var serverService = channelFactory.CreateChannel();

                    try
                    {
                        LoginInfo loginInfo = new LoginInfo();
                        // A blank or whitespace login means the current user is identified by the
                        // GUID from DomainUtils. Otherwise the user name and encoded password are
                        // sent, and a missing password is encoded as an empty string.
                        if (string.IsNullOrWhiteSpace(this.GetParameters().Login))
                        {
                            loginInfo.PrincipalGuid = DomainUtils.GetCurrentUserGuid();
                        }
                        else
                        {
                            loginInfo.UserName = this.GetParameters().Login;
                            loginInfo.Password = PasswordEncodeHelper.EncodePassword(this.GetParameters().Password ?? string.Empty);
                        }

                        BindingHelper.PerformServerOperation(() =>
                            {
                                // The contract check runs before the command, so a mismatched
                                // server is reported as InternalError before any command call is
                                // made.
                                OperationResult result = BindingHelper.CheckContract(serverService, serverUrl);
                                if (!result.IsOk)
                                {
                                    throw new ReviewAssistantApiException(ErrorKind.InternalError, result.ToString());
                                }

                                // Timeout for slow networks
                                ((IClientChannel)serverService).OperationTimeout = TimeSpan.FromMinutes(10);

                                result = this.ExecuteProtected(output, serverService, loginInfo);
                                if (!result.IsOk)
                                {
                                    // InvalidLogin and AccessDenied results are reported with
                                    // ErrorKind.EndpointNotFound. Every other failed status
                                    // becomes InternalError, with the result text as the message.
                                    throw new ReviewAssistantApiException((result.Status == OperationResultStatus.InvalidLogin || result.Status == OperationResultStatus.AccessDenied) ? ErrorKind.EndpointNotFound : ErrorKind.InternalError, result.ToString());
                                }
                            });
                    }
                    finally
                    {
                        var commObject = (IClientChannel)serverService;

                        // A faulted channel is aborted instead of closed, because WCF's Close
                        // throws on a faulted communication object. The channel factory is
                        // released the same way as its channel.
                        if (commObject.State != CommunicationState.Faulted)
                        {
                            commObject.Close();
                            channelFactory.Close();
                        }
                        else
                        {
                            commObject.Abort();
                            channelFactory.Abort();
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Exceptions that are already ReviewAssistantApiException pass through
                    // unchanged, so their ErrorKind survives. Timeouts and unreachable endpoints
                    // map to EndpointNotFound, and anything else maps to InternalError with only
                    // the message kept.
                    if (exception is ReviewAssistantApiException)
                    {
                        throw;
                    }

                    throw new ReviewAssistantApiException((exception is TimeoutException || exception is EndpointNotFoundException) ? ErrorKind.EndpointNotFound : ErrorKind.InternalError, exception.Message);
                }

                // Reached only when no exception escaped, since the catch always rethrows; it puts
                // back the encoding captured at the start.
                if (Console.OutputEncoding != defaultEncoding)
                {
                    Console.OutputEncoding = defaultEncoding;
                }
            }
        }

        /// <summary>
        /// Shows help for this instance.
        /// </summary>
        void ICommandExecutor.Cleanup()
        {
            // Writes just the command name to standard output; Run calls it for help, and Program
            // calls it after errors.
            Console.WriteLine(this.CommandName);
        }

        #endregion

        #region Protected Abstract Properties

        /// <summary>
        /// Gets the name of the command.
        /// </summary>
        /// <value>The name of the command.</value>
        protected abstract string CommandName { get; }

        /// <summary>
        /// Gets the command parameters.
        /// </summary>
        /// <returns>The command parameters.</returns>
        protected abstract ParametersBase GetParameters();
        #endregion

        #region Protected Abstract Methods

        /// <summary>
        /// Executes this instance of command.
        /// </summary>
        /// <param name="output">Output to execute with.</param>
        /// <param name="serverService">Server service. Provides all server functionality.</param>
        /// <param name="loginInfo">Contains info to login.</param>
        /// <returns>Operaion result.</returns>
        protected abstract OperationResult ExecuteProtected(IReportWriter output, IReviewAssistantService serverService, LoginInfo loginInfo);
        #endregion

        #region Private Methods

        /// <summary>
        /// Returns true if console output has been redirected.
        /// Returns false otherwise.
        /// </summary>
        /// <returns><value>true</value> if console output has been redirected, otherwise <value>false</value>.</returns>
        private static bool IsOutputRedirected()
        {
            // True when standard output goes to a file or pipe instead of a console window.
            return Console.IsOutputRedirected;
        }
        #endregion
    }
}
