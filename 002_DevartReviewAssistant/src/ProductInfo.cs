namespace Devart.ReviewAssistant
{
    using Store;

    using System;
    using System.Reflection;

    using Devart.Common;

    /// <summary>
    /// Contains general product information.
    /// </summary>
    public class ProductInfo
    {
        private static ProductInfo instance;
        private string productName;
        private string siteCode;
        private bool isBeta;
        private string companyName;
        private string email;
        private Version productVersion;
        private string devartContactPage;
        private string feedbackLink;
        private string installationRegistryKey;
        private string helpFile;
        private string productId;
        private string supportPage;
        private string productPage;
        private string forumPage;
        private string downloadPage;

        /// <summary>
        /// Gets the singleton instance of the <see cref="ProductInfo"/> class.
        /// </summary>
        public static ProductInfo Instance
        {
            get
            {
                if (instance == null)
                {
                    var info = new ProductInfo();
                    info.ProductName = ResourceStrings.ReviewAssistant;
                    info.SiteCode = "RA";
                    info.IsBeta = AssemblyBuildTypeAttribute.GetAssemblyBuildType(Assembly.GetExecutingAssembly()) == BuildType.Beta;
                    var version = Assembly.GetExecutingAssembly().GetName().Version;
                    info.ProductVersion = new Version(version.Major, version.Minor, version.Build);
                    info.CompanyName = ResourceStrings.DevartCompany;
                    info.Email = "support@vendor.example";
                    info.FeedbackLink = string.Format(ResourceStrings.ReportBugLinkFormat, ResourceStrings.ReviewAssistant, info.ProductVersion);
                    info.InstallationRegistryKey = @"Software\Devart\RatingAdmin";
                    info.HelpFile = "RA.chm";
                    info.ProductPage = "http://www.vendor.example/reviewassistant/";
                    info.SupportPage = "http://www.vendor.example/reviewassistant/support.html";
                    info.DevartContactPage = "http://www.vendor.example/company/offices/contact.html";
                    info.ForumPage = "http://forums.vendor.example/viewforum.php?f=64";
                    info.DownloadPage = "http://www.vendor.example/reviewassistant/download.html";
                    info.ProductID = ReviewAssistantOptions.Instance.GeneralOptions.ProductId;
                    instance = info;
                }

                return instance;
            }
        }

        /// <summary>
        /// Gets or sets the product name.
        /// </summary>
        public string ProductName
        {
            get
            {
                return this.productName;
            }

            set
            {
                this.productName = value;
            }
        }

        /// <summary>
        /// Gets or sets the product site code.
        /// </summary>
        public string SiteCode
        {
            get
            {
                return this.siteCode;
            }

            set
            {
                this.siteCode = value;
            }
        }

        /// <summary>
        /// Gets or sets value indicating whether product is in beta stage.
        /// </summary>
        public bool IsBeta
        {
            get
            {
                return this.isBeta;
            }

            set
            {
                this.isBeta = value;
            }
        }

        /// <summary>
        /// Gets or sets the product company name.
        /// </summary>
        public string CompanyName
        {
            get
            {
                return this.companyName;
            }

            set
            {
                this.companyName = value;
            }
        }

        /// <summary>
        /// Gets or sets the contact email.
        /// </summary>
        public string Email
        {
            get
            {
                return this.email;
            }

            set
            {
                this.email = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the product version.
        /// </summary>
        public Version ProductVersion
        {
            get
            {
                return this.productVersion;
            }

            set
            {
                this.productVersion = value;
            }
        }

        /// <summary>
        /// Gets the product version string.
        /// </summary>
        public string ProductVersionString
        {
            get
            {
                Version v = this.ProductVersion;
                return string.Format("{0}.{1}.{2}", v.Major, v.Minor, v.Build);
            }
        }

        /// <summary>
        /// Gets or sets the company contact page.
        /// </summary>
        public string DevartContactPage
        {
            get
            {
                return this.devartContactPage;
            }

            set
            {
                this.devartContactPage = value;
            }
        }

        /// <summary>
        /// Gets or sets the feedback link.
        /// </summary>
        public string FeedbackLink
        {
            get
            {
                return this.feedbackLink;
            }

            set
            {
                this.feedbackLink = value;
            }
        }

        /// <summary>
        /// Gets or sets the path of the registry key in which the installation resides.
        /// </summary>
        public string InstallationRegistryKey
        {
            get
            {
                return this.installationRegistryKey;
            }

            set
            {
                this.installationRegistryKey = value;
            }
        }

        /// <summary>
        /// Gets or sets the help file and resource name.
        /// </summary>
        public string HelpFile
        {
            get
            {
                return this.helpFile;
            }

            set
            {
                this.helpFile = value;
            }
        }

        /// <summary>
        /// Gets or sets the product Id.
        /// </summary>
        public string ProductID
        {
            get
            {
                return this.productId;
            }

            set
            {
                this.productId = value;
            }
        }

        /// <summary>
        /// Gets or sets the support page.
        /// </summary>
        public string SupportPage
        {
            get
            {
                return this.supportPage;
            }

            set
            {
                this.supportPage = value;
            }
        }

        /// <summary>
        /// Gets or sets the product page.
        /// </summary>
        public string ProductPage
        {
            get
            {
                return this.productPage;
            }

            set
            {
                this.productPage = value;
            }
        }

        /// <summary>
        /// Gets or sets the forum page.
        /// </summary>
        public string ForumPage
        {
            get
            {
                return this.forumPage;
            }

            set
            {
                this.forumPage = value;
            }
        }

        /// <summary>
        /// Gets or sets the download page.
        /// </summary>
        public string DownloadPage
        {
            get
            {
                return this.downloadPage;
            }

            set
            {
                this.downloadPage = value;
            }
        }
    }
}
