/*
 * Holds the credentials and connection preferences for a repository, with XML serialization rules
 * that keep the password out of saved data unless saving is allowed. XmlSerializer ignores the
 * plain Password and the flags. It writes User, and writes UseWindowsAuthentication only when true
 * because of its DefaultValue. The encoded password is written under the element name Password
 * only while AllowSavePassword is true. AssignInternal copies every property from another
 * instance.
 */
namespace Devart.ReviewAssistant.VersionControl
{
    using System;
    using System.ComponentModel;
    using System.Xml.Serialization;
    using Devart.Common;
    using Devart.ReviewAssistant.Models;

    /// <summary>
    /// Defines a set of properties required to log on to a repository.
    /// </summary>
    public class VCLogOnInfo : ModelBase<VCLogOnInfo>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VCLogOnInfo"/> class.
        /// </summary>
        public VCLogOnInfo()
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not logon data should be stored.
        /// </summary>
        [XmlIgnore]
        public bool AllowSavePassword { get; set; }

        /// <summary>
        /// Gets or sets an encrypted password used to log on to a repository.
        /// </summary>
        [XmlElement("Password")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string EncryptedPassword
        {
            get
            {
                // When saving is not allowed, the getter yields the encoding of an empty string
                // instead of the real password.
                if (!this.AllowSavePassword)
                {
                    return PasswordEncodeHelper.EncodePassword(string.Empty);
                }

                return PasswordEncodeHelper.EncodePassword(this.Password);
            }

            set
            {
                // A Password element is written only while AllowSavePassword is true, so finding
                // one on load turns the flag back on.
                this.Password = PasswordEncodeHelper.DecodePassword(value);
                this.AllowSavePassword = true;
            }
        }

        /// <summary>
        /// Gets or sets a value that shows whether the last connect was successful or not.
        /// </summary>
        [XmlIgnore]
        public bool IsLastConnectSuccessful { get; set; }

        /// <summary>
        /// Gets or sets a password used to log on to a repository.
        /// </summary>
        [XmlIgnore]
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets a value that shows whether Versioner should prompt user for credentials.
        /// </summary>
        [XmlIgnore]
        public bool PromptUserForCredentials { get; set; }

        /// <summary>
        /// Gets or sets a user name used to log on to a repository.
        /// </summary>
        public string User { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the current Windows user account should be used for the authentication.
        /// </summary>
        [DefaultValue(false)]
        public bool UseWindowsAuthentication { get; set; }

        /// <summary>
        /// This method exists because of a quirk in the way XmlSerializer works with encrypted password.
        /// </summary>
        /// <returns>True if password should be serialized.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeEncryptedPassword()
        {
            // XmlSerializer calls this through its ShouldSerialize naming pattern and omits the
            // Password element when it returns false.
            return this.AllowSavePassword;
        }

        /// <summary>
        /// Assigns this object all values from another <see cref="VCLogOnInfo"/> object.
        /// </summary>
        /// <param name="obj">A <see cref="VCLogOnInfo"/> object from which all values must be copied.</param>
        protected override void AssignInternal(VCLogOnInfo obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            // All six properties are copied, including the plain Password, whether or not
            // AllowSavePassword is set.
            this.UseWindowsAuthentication = obj.UseWindowsAuthentication;
            this.User = obj.User;
            this.Password = obj.Password;
            this.AllowSavePassword = obj.AllowSavePassword;
            this.IsLastConnectSuccessful = obj.IsLastConnectSuccessful;
            this.PromptUserForCredentials = obj.PromptUserForCredentials;
        }
    }
}
