/*
 * Declares the WCF service contract, its version constant and the enums the contract uses. Most
 * operations take a LoginInfo and return an OperationResult, and they hand data back through out
 * or ref parameters that WCF carries in the reply message. A second contract exposes one wildcard
 * operation that works on raw messages. The report column options are bit flags meant to be
 * combined.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;


namespace Devart.ReviewAssistant.Contracts
{
    public static class ContractInfo
    {
        /// <summary>
        /// Because this is a const, its value is compiled into each assembly that references it, so
        /// a change reaches those assemblies only after they are rebuilt.
        /// </summary>
        public const Int32 ContractVersion = 55;
    }

    [ServiceContract]
    public interface IReviewAssistantHelp
    {
        /// <summary>
        /// An Action and ReplyAction of "*" make this operation receive any message that no other
        /// operation on the endpoint matches, passing the message and its reply as raw Message
        /// objects.
        /// </summary>
        [OperationContract(Action = "*", ReplyAction = "*")]
        Message Help();
    }

    #region Service interface
    [ServiceContract]
    public interface IReviewAssistantService
    {
        [OperationContract]
        Int32 GetContractVersion();

        [OperationContract]
        String GetProductVersion();

        [OperationContract]
        OperationResult CheckLogin(LoginInfo loginInfo);

        [OperationContract]
        OperationResult GetData(LoginInfo loginInfo, DataFilter filter, out ReviewAssistantData data);

        [OperationContract]
        OperationResult GetReviews(LoginInfo loginInfo, ReviewsFilter filter, out ReviewsApiInfo data);

        [OperationContract]
        OperationResult GetHierarchyData(LoginInfo loginInfo, DataFilter filter, out HierarchyData data);

        [OperationContract]
        OperationResult GetReviewStatus(LoginInfo loginInfo, DataFilterType clientFilterType, String projectId,
            Int32 reviewNumericId, Int32 commentNumericId, out ReviewStatusData statusData);

        [OperationContract]
        OperationResult SendHierarchy(LoginInfo loginInfo, HierarchyData hierarchyData);

        /// <summary>
        /// The out dictionary maps each Guid to the Int32 numeric id generated for it.
        /// </summary>
        [OperationContract]
        OperationResult SendComments(LoginInfo loginInfo, CommentsData commentsData,
            out Dictionary<Guid, Int32> generatedNumericIds);

        /// <summary>
        /// The ref parameter sends reviewInfo to the service and replaces the caller's reference
        /// with the object returned in the reply.
        /// </summary>
        [OperationContract]
        OperationResult SendReview(LoginInfo loginInfo, ref ReviewInfo reviewInfo);

        [OperationContract]
        OperationResult GetLicenseInformation(LoginInfo loginInfo, out LicenseData[] licensesInfo);

        /// <summary>
        /// Unlike most operations, SetPaidLicense, GetRevisionsInformation and SetNewPassword take
        /// no LoginInfo.
        /// </summary>
        [OperationContract]
        OperationResult SetPaidLicense(String licenseKey);

        [OperationContract]
        OperationResult GetRevisionsInformation(Guid repositoryId, String[] revisions, DateTime? startTime,
            out Dictionary<string, Contracts.RevisionInfo> revisionsInfo);

        /// <summary>
        /// This operation returns its list directly and has no OperationResult, so it reports no
        /// status.
        /// </summary>
        [OperationContract]
        IList<String> GetAvailableDomains(LoginInfo loginInfo);

        [OperationContract]
        OperationResult GetReport(LoginInfo loginInfo, ReportParameters parameters, out ReportData data);

        [OperationContract]
        OperationResult SetNewPassword(String userLogin, String newPassword);
    }
    #endregion // Service interface

    #region Service enums
    /// <summary>
    /// Implicit values run from Ok = 0 to SilentError = 14 in declaration order, so inserting or
    /// reordering a member before SilentError renumbers every member that follows it.
    /// </summary>
    public enum OperationResultStatus
    {
        [Description("OK")]
        Ok = 0,
        [Description("Invalid credentials")]
        InvalidLogin,
        [Description("Conflict found")]
        ConflictFound,
        [Description("Constraint violated")]
        ConstraintViolated,
        [Description("Server exception")]
        ServerError,
        [Description("Access denied")]
        AccessDenied,
        [Description("Connection error")]
        CommunicationError,
        [Description("Current license does not allow to login with these credentials")]
        UsersLimitExceededOnLogin,
        [Description("Current license does not allow to add another user")]
        UsersLimitExceededOnAdd,
        [Description("Current license allows working with one project only")]
        ProjectsLimitExceeded,
        [Description("Data not found")]
        DataNotFound,
        [Description("Client cache error")]
        ClientError,
        [Description("The password for your Review Assistant account is not set")]
        EmptyUserPassword,
        [Description("Invalid Database")]
        InvalidDatabase,
        /// <summary>
        /// With an empty description, this status has no text of its own.
        /// </summary>
        [Description("")]
        SilentError,

        // Statuses the client's error window tells apart; no declared status has their meaning.
        [Description("Operation completed with errors")]
        OkDominatedByError = 15,
        [Description("Connection not available")]
        ConnectionNotAvailable = 16,
        [Description("Update already in progress")]
        AlreadyUpdating = 17,
        [Description("Transaction error")]
        ErrorInTransaction = 18,
        [Description("Client update needed")]
        ClientUpdateNeeded = 19,
    }

    /// <summary>
    /// None is 0, so a ProjectFilter made with the parameterless constructor has FilterType None
    /// until it is set.
    /// </summary>
    public enum ProjectFilterType
    {
        None = 0,
        All = 1,
        Specified = 2
    }

    /// <summary>
    /// Each flag is its own bit, so options combine with |; for example, ShowSum | GroupColumn is
    /// 0x12.
    /// </summary>
    [Flags]
    public enum ReportColumnOptions
    {
        None = 0x0,
        ShowAverage = 0x1,
        ShowSum = 0x2,
        ShowRelativeTime = 0x4,
        ShowPercent = 0x8,
        /// <summary>
        /// Equals 0x3, with both bits set at once.
        /// </summary>
        ShowAverageAndSum = ShowAverage | ShowSum,
        GroupColumn = 0x10,
        SortAscending = 0x20,
        SortDescending = 0x40,
        // Options no declared flag covers.
        Time = 0x80,
        HideNullText = 0x100,
        Date = 0x200,
    }
    #endregion  // Service enums
}
