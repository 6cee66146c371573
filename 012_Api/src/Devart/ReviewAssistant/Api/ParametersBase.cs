namespace Devart.ReviewAssistant.Api
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Base class for parameters implmentations.
    /// </summary>
    public abstract class ParametersBase
    {
        /// <summary>
        /// Stores "showhelp" parameter value.
        /// </summary>
        private bool showHelp;

        /// <summary>
        /// Stores "login" parameter value.
        /// </summary>
        private string login;

        /// <summary>
        /// Stores "password" parameter value.
        /// </summary>
        private string password;

        /// <summary>
        /// Stores "server" parameter value.
        /// </summary>
        private string serverUrl;

        /// <summary>
        /// Stores "utf8" parameter value.
        /// </summary>
        private bool useUtf8;

        /// <summary>
        /// Stores "xml" parameter value.
        /// </summary>
        private bool xmlForOutput;

        /// <summary>
        /// Initializes a new instance of the <see cref="ParametersBase"/> class.
        /// </summary>
        protected ParametersBase()
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show help].
        /// </summary>
        /// <value><c>true</c> if [show help]; otherwise, <c>false</c>.</value>
        [Option("help", "?")]
        public bool ShowHelp
        {
            get
            {
                return this.showHelp;
            }

            set
            {
                this.showHelp = value;
            }
        }

        /// <summary>
        /// Gets or sets the login.
        /// </summary>
        /// <value>The login.</value>
        [Option("login", "l")]
        [SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Login", Justification = "Name of command, nothing else.")]
        public string Login
        {
            get
            {
                return this.login;
            }

            set
            {
                this.login = value;
            }
        }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        [Option("password", "pw")]
        public string Password
        {
            get
            {
                return this.password;
            }

            set
            {
                this.password = value;
            }
        }

        /// <summary>
        /// Gets or sets the server URL.
        /// </summary>
        /// <value>The server URL.</value>
        [SuppressMessage("Microsoft.Design", "CA1056:UriPropertiesShouldNotBeStrings", Justification = "This value stores as string.")]
        [Option("server", "s")]
        public string ServerUrl
        {
            get
            {
                return this.serverUrl;
            }

            set
            {
                this.serverUrl = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use utf8.
        /// </summary>
        /// <value>
        /// <c>true</c> if [use UTF8]; otherwise, <c>false</c>.
        /// </value>
        [Option("utf8")]
        public bool UseUtf8ForOutput
        {
            get
            {
                return this.useUtf8;
            }

            set
            {
                this.useUtf8 = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [XML for output].
        /// </summary>
        /// <value><c>true</c> if [XML for output]; otherwise, <c>false</c>.</value>
        [Option("xml")]
        public bool XmlForOutput
        {
            get
            {
                return this.xmlForOutput;
            }

            set
            {
                this.xmlForOutput = value;
            }
        }
    }
}
