/*
 * Credentials passed with most service calls: a user name, a password and an optional principal
 * Guid that stays null when it is not given.
 */
using System;
using System.Runtime.Serialization;

namespace Devart.ReviewAssistant.Contracts
{
    [DataContract]
    public class LoginInfo
    {
        public LoginInfo()
        {
        }

        [DataMember]
		public String UserName { get; set; }

        [DataMember]
		public String Password { get; set; }

        [DataMember]
		public Guid? PrincipalGuid { get; set; }
    }
}
