/*
 * The server's plain-text resources, named by key. No .resx of the server is in the repository: each text is
 * written from its key name (and from the plain text the other copy of the same code uses, where there is one).
 */
namespace Devart.ReviewAssistant.Server
{
  internal static class Resources
  {
    // Service start and stop (ServerService).
    public const string ServerServiceStarting = "Review Assistant Server is starting.";
    public const string LogServiceUnhandledException = "Unhandled exception in Review Assistant Server.";
    public const string LogSuccessfullyStartedService = "Review Assistant Server has started successfully.";
    public const string LogSuccessfullyStoppedService = "Review Assistant Server has stopped successfully.";
    public const string LogServiceStartingError = "Review Assistant Server failed to start.";
    public const string LogServiceStartingErrorDetails = "Port {0} ({1}) is already in use by another program.";
    public const string LogServiceStoppingError = "Review Assistant Server failed to stop.";
    public const string LogSettingsDataIsWrong = "The server settings hold no database connection string. Could not find file {0}.";
    public const string LogDatabaseConnectionError = "Cannot connect to the database.";
    public const string LogDatabaseDoesNotExist = "Could not open the data source.";
    public const string DatabaseFormatError = "Error during connecting to the database.";
    public const string SQLiteDbObsoleteRenamePostfix = ".obsolete";

    // Login (ReviewAssistantService.Authenticate).
    public const string InvalidCredentialsMessage = "There are no users on the server: the credentials cannot be checked.";
    public const string InstructionsMessage_First = "When you use the licensed version of Review Assistant, make sure that Review Assistant Server is configured correctly.";
    public const string InstructionsMessage_Second = "How to resolve: ensure that the server's database holds its users.";

    // Review and comment operations.
    public const string OperationResult_InvalidData = "The review data is not set.";
    public const string OperationResult_Exception = "Failed to save the review.";
    public const string OperationResult_CommentNotFound = "The comment is not found.";
    public const string OperationResult_UserHasInsufficientPermissions = "The user has insufficient permissions.";
    public const string InsufficientRights = "Failed to validate operation. User has insufficient rights.";
    public const string ReviewIsAbsent = "The review of the comment does not exist.";
    public const string TransferringCommentToAnotherReview = "A comment cannot be moved to another review.";
    public const string CommentNotFound = "The comment of the reply does not exist.";
    public const string CommentSaveError = "Failed to save the comments.";

    // Mail queue (MailQueueService).
    public const string Service_DbQueryError = "Database query failed.";
    public const string Server_CheckDbExistsError = "Failed to check that the database exists.";
    public const string MailService_InitResult = "The mail queue is not started: {0}, {1}, {2}, {3}.";
    public const string MailService_Running = "the queue is running";
    public const string MailService_NotRunning = "the queue is not running";
    public const string MailService_DatabaseValid = "the database is valid";
    public const string MailService_DatabaseInvalid = "the database is not valid";
    public const string MailService_MailServer = "mail server: ";
    public const string MailService_MailFrom = "mail from: ";
    public const string MailService_MonitoringStart = "The mail queue has started.";
    public const string MailService_StoppingOnSmtpError = "The mail queue stops on an SMTP error.";
    public const string MailService_LoadLevel1Cfg = "The mail queue failed.";
    public const string MailService_LoadLevel2Cfg = "Failed to send a mail of the queue.";
    public const string MailService_RemoveSentMailsError = "Failed to remove the sent mails from the queue.";
    public const string MailService_SendOk = "Mail to {0} is sent: {1}.";
    public const string MailService_BadRecipientDetails = "Failed to send a mail.";
    public const string MailService_BadRecipientMessage = "Recipient: {0}. Subject: {1}.";

    // The help message (VersionMessage).
    public const string ReviewAssistantVersion_ELEMENT = "ReviewAssistantVersion";
    public const string ReviewAssistantVersion_Namespace_ATTR = "namespace";
    public const string ReviewAssistantVersion_Namespace = "http://www.devart.com/ReviewAssistant";
    public const string ReviewAssistantVersion_Brief_ATTR = "Brief";
    public const string ReviewAssistantVersion_Full_ATTR = "Full";

    // The Review Status report's columns (ReviewStatusReporter).
    public const string Project = "Project";
    public const string Task = "Review";
    public const string ReportResponsible = "Reviewers";
    public const string Observer = "Watchers";
    public const string Tester = "Testers";
    public const string ReportStatus = "Status";
    public const string ReportLastUpdate = "Last update";
    public const string FinalDecision = "Moderator";
  }

  /// <summary>
  /// The Reviewers Statistics report's columns (ReviewersReporter).
  /// </summary>
  internal static class OperationMessages
  {
    public const string ReportReviewerCaption = "Reviewer";
    public const string CountOfReviews = "Reviews";
    public const string CountOfApproved = "Accepted";
    public const string CountOfRejected = "Rework needed";
    public const string PercentageOfApproved = "% accepted";
    public const string PercentageOfRejected = "% rework needed";
  }

  internal static class ExceptionMessages
  {
    public const string ExceptionObjectIsNull = "Unknown exception.";
  }
}

namespace Devart.ReviewAssistant.Resources
{
  internal static class Resource
  {
    public const string IncorrectAssemblyReference = "Incorrect assembly reference: the calling assembly is not signed by the product's key.";

    // The Code Coverage report's columns (CodeCoverageReporter).
    public const string Repository = "Repository";
    public const string Review = "Review";
    public const string Revision = "Revision";
    public const string Status = "Status";
    public const string Author = "Author";
    public const string Date = "Date";
    public const string Description = "Description";
    public const string RelatedReviews = "Related reviews";

    // The Code Review Details report's texts (CodeReviewDetailsReporter).
    public const string InFolderFormat = "{0}/{1}";
    public const string LinesLabelFormat = "{0}-{1}";
    public const string AssigneeColumnFormat = "{0} ({1})";
  }
}
