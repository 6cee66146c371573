/*
 * Report cell that names a user by Guid and user name, ordered by name and then by Guid.
 */
using System;
using System.Runtime.Serialization;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant.Contracts
{
    [DataContract]
    public class ReportUserValue : ReportModelValue<User, Guid>
    {
        public ReportUserValue(Guid userId, String userName)
            : base(userId, userName)
        {
        }
    }
}
