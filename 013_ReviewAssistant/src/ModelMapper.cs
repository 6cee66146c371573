/*
 * Copies records between database entities and model objects in both directions, one group of four
 * public methods per record type. Each Fill method copies member by member onto an object the
 * caller already holds, and each To method creates a fresh destination and hands it to the
 * matching Fill, so the copy rules live in one place per direction. Row metadata moves two ways:
 * the model direction writes Created, Modified and Version one by one, while the data direction
 * hands the model's RowInfo to RowInfoMerger.ApplyRowInfo. Review and Comment add a private
 * overloaded core step, chosen by argument types, as their last step.
 */
using System;
using Data = Devart.ReviewAssistant.Data;
using Models = Devart.ReviewAssistant.Models;

/// <summary>
/// Stateless and static, so its methods can be called in any order and from any caller without
/// setup; every method reads only its src argument and writes only its dst argument.
/// </summary>
public static class ModelMapper
{
    /// <summary>
    /// Copies the position fields, then the three row fields into the existing dst.RowInfo. The
    /// dst.RowInfo object is written into, not replaced, so it must already be set on dst before
    /// the call.
    /// </summary>
    public static void FillCommentPositionModel(Models.CommentPosition dst, Data.CommentPosition src)
    {
        dst.CommentId = src.CommentId;
        dst.Revision = src.Revision;
        dst.CodeSnapEx = src.CodeSnapEx;
        dst.RowInfo.Created = src.RowInfo.Created;
        dst.RowInfo.Modified = src.RowInfo.Modified;
        dst.RowInfo.Version = src.RowInfo.Version;
    }

    /// <summary>
    /// Same fields as the model direction, but row metadata goes through RowInfoMerger.ApplyRowInfo
    /// with the whole dst entity rather than three direct assignments; every Fill…Data method with
    /// row metadata below has this shape.
    /// </summary>
    public static void FillCommentPositionData(Data.CommentPosition dst, Models.CommentPosition src)
    {
        dst.CommentId = src.CommentId;
        dst.Revision = src.Revision;
        dst.CodeSnapEx = src.CodeSnapEx;
        RowInfoMerger.ApplyRowInfo(dst, src.RowInfo);
    }

    /// <summary>
    /// Builds a new model with its default constructor and fills it, so the result differs from a
    /// fresh instance only in the members FillCommentPositionModel writes. Every To method below
    /// follows this create-then-fill pattern.
    /// </summary>
    public static Models.CommentPosition ToCommentPositionModel(Data.CommentPosition src)
    {
        var dst = new Models.CommentPosition();
        FillCommentPositionModel(dst, src);
        return dst;
    }

    public static Data.CommentPosition ToCommentPositionData(Models.CommentPosition src)
    {
        var dst = new Data.CommentPosition();
        FillCommentPositionData(dst, src);
        return dst;
    }

#if OLD_SCHEMA // no model class of DatabaseParameter exists
    /// <summary>
    /// Only Key and Value exist on this pair, so no Id and no row metadata cross in either
    /// direction.
    /// </summary>
    public static void FillDatabaseParameterModel(Models.DatabaseParameter dst, Data.DatabaseParameter src)
    {
        dst.Key = src.Key;
        dst.Value = src.Value;
    }

    public static void FillDatabaseParameterData(Data.DatabaseParameter dst, Models.DatabaseParameter src)
    {
        dst.Key = src.Key;
        dst.Value = src.Value;
    }

    public static Models.DatabaseParameter ToDatabaseParameterModel(Data.DatabaseParameter src)
    {
        var dst = new Models.DatabaseParameter();
        FillDatabaseParameterModel(dst, src);
        return dst;
    }

    public static Data.DatabaseParameter ToDatabaseParameterData(Models.DatabaseParameter src)
    {
        var dst = new Data.DatabaseParameter();
        FillDatabaseParameterData(dst, src);
        return dst;
    }
#endif

    /// <summary>
    /// Id is copied too, so a model built here and later passed back to FillFileItemData keeps the
    /// same identity. ReviewEditionId and GuessedAssigneeId are copied as plain values, with no
    /// check that they point at existing rows.
    /// </summary>
    public static void FillFileItemModel(Models.FileItem dst, Data.FileItem src)
    {
        dst.Id = src.Id;
        dst.RelativePath = src.RelativePath;
        dst.Operation = src.Operation;
        dst.RowInfo.Created = src.RowInfo.Created;
        dst.RowInfo.Modified = src.RowInfo.Modified;
        dst.RowInfo.Version = src.RowInfo.Version;
        dst.IsDeleted = src.IsDeleted;
        dst.ReviewEditionId = src.ReviewEditionId;
        dst.GuessedAssigneeId = src.GuessedAssigneeId;
    }

    /// <summary>
    /// Writes every member the model direction reads, so a data-to-model-to-data round trip carries
    /// every field this pair of methods knows about.
    /// </summary>
    public static void FillFileItemData(Data.FileItem dst, Models.FileItem src)
    {
        dst.Id = src.Id;
        dst.RelativePath = src.RelativePath;
        dst.Operation = src.Operation;
        RowInfoMerger.ApplyRowInfo(dst, src.RowInfo);
        dst.IsDeleted = src.IsDeleted;
        dst.ReviewEditionId = src.ReviewEditionId;
        dst.GuessedAssigneeId = src.GuessedAssigneeId;
    }

    public static Models.FileItem ToFileItemModel(Data.FileItem src)
    {
        var dst = new Models.FileItem();
        FillFileItemModel(dst, src);
        return dst;
    }

    public static Data.FileItem ToFileItemData(Models.FileItem src)
    {
        var dst = new Data.FileItem();
        FillFileItemData(dst, src);
        return dst;
    }

#if OLD_SCHEMA // the log-entry tables of the old schema (dropped by migration DeletedLogEntriesAndNotifyQueueLogEntries)
    /// <summary>
    /// Type, Message and the three link ids are copied unchanged; whichever of UserId, ReviewId or
    /// CommentId the source holds, this method passes them all along without choosing between them.
    /// </summary>
    public static void FillLogEntryModel(Models.LogEntry dst, Data.LogEntry src)
    {
        dst.Id = src.Id;
        dst.Type = src.Type;
        dst.Message = src.Message;
        dst.RowInfo.Created = src.RowInfo.Created;
        dst.RowInfo.Modified = src.RowInfo.Modified;
        dst.RowInfo.Version = src.RowInfo.Version;
        dst.UserId = src.UserId;
        dst.ReviewId = src.ReviewId;
        dst.CommentId = src.CommentId;
    }

    /// <summary>
    /// RowInfoMerger.ApplyRowInfo runs between the plain fields, and the link ids are written after
    /// it.
    /// </summary>
    public static void FillLogEntryData(Data.LogEntry dst, Models.LogEntry src)
    {
        dst.Id = src.Id;
        dst.Type = src.Type;
        dst.Message = src.Message;
        RowInfoMerger.ApplyRowInfo(dst, src.RowInfo);
        dst.UserId = src.UserId;
        dst.ReviewId = src.ReviewId;
        dst.CommentId = src.CommentId;
    }

    public static Models.LogEntry ToLogEntryModel(Data.LogEntry src)
    {
        var dst = new Models.LogEntry();
        FillLogEntryModel(dst, src);
        return dst;
    }

    public static Data.LogEntry ToLogEntryData(Models.LogEntry src)
    {
        var dst = new Data.LogEntry();
        FillLogEntryData(dst, src);
        return dst;
    }

    /// <summary>
    /// The record has no Id of its own here; only LogEntryId and UserId are mapped, so those two
    /// values are all that survives the trip.
    /// </summary>
    public static void FillMailQueueLogEntryModel(Models.MailQueueLogEntry dst, Data.MailQueueLogEntry src)
    {
        dst.LogEntryId = src.LogEntryId;
        dst.UserId = src.UserId;
    }

    public static void FillMailQueueLogEntryData(Data.MailQueueLogEntry dst, Models.MailQueueLogEntry src)
    {
        dst.LogEntryId = src.LogEntryId;
        dst.UserId = src.UserId;
    }

    public static Models.MailQueueLogEntry ToMailQueueLogEntryModel(Data.MailQueueLogEntry src)
    {
        var dst = new Models.MailQueueLogEntry();
        FillMailQueueLogEntryModel(dst, src);
        return dst;
    }

    public static Data.MailQueueLogEntry ToMailQueueLogEntryData(Models.MailQueueLogEntry src)
    {
        var dst = new Data.MailQueueLogEntry();
        FillMailQueueLogEntryData(dst, src);
        return dst;
    }

    /// <summary>
    /// Same two-field shape as the mail queue record: LogEntryId and UserId only, with no row
    /// metadata.
    /// </summary>
    public static void FillNotifyQueueLogEntryModel(Models.NotifyQueueLogEntry dst, Data.NotifyQueueLogEntry src)
    {
        dst.LogEntryId = src.LogEntryId;
        dst.UserId = src.UserId;
    }

    public static void FillNotifyQueueLogEntryData(Data.NotifyQueueLogEntry dst, Models.NotifyQueueLogEntry src)
    {
        dst.LogEntryId = src.LogEntryId;
        dst.UserId = src.UserId;
    }

    public static Models.NotifyQueueLogEntry ToNotifyQueueLogEntryModel(Data.NotifyQueueLogEntry src)
    {
        var dst = new Models.NotifyQueueLogEntry();
        FillNotifyQueueLogEntryModel(dst, src);
        return dst;
    }

    public static Data.NotifyQueueLogEntry ToNotifyQueueLogEntryData(Models.NotifyQueueLogEntry src)
    {
        var dst = new Data.NotifyQueueLogEntry();
        FillNotifyQueueLogEntryData(dst, src);
        return dst;
    }
#endif

    /// <summary>
    /// The workflow and external link settings are copied as they stand; no check ties
    /// ExternalServerUrl and ExternalProjectId together, so one can be set without the other.
    /// </summary>
    public static void FillProjectModel(Models.Project dst, Data.Project src)
    {
        dst.Id = src.Id;
        dst.Name = src.Name;
        dst.RowInfo.Created = src.RowInfo.Created;
        dst.RowInfo.Modified = src.RowInfo.Modified;
        dst.RowInfo.Version = src.RowInfo.Version;
        dst.IsDeleted = src.IsDeleted;
        dst.SimpleWorkflow = src.SimpleWorkflow;
        dst.ExternalServerUrl = src.ExternalServerUrl;
        dst.ExternalProjectId = src.ExternalProjectId;
        dst.AllowReviewWithoutReviewers = src.AllowReviewWithoutReviewers;
    }

    /// <summary>
    /// Name and the flags are written to the entity exactly as the model holds them; no value is
    /// trimmed, checked or defaulted here.
    /// </summary>
    public static void FillProjectData(Data.Project dst, Models.Project src)
    {
        dst.Id = src.Id;
        dst.Name = src.Name;
        RowInfoMerger.ApplyRowInfo(dst, src.RowInfo);
        dst.IsDeleted = src.IsDeleted;
        dst.SimpleWorkflow = src.SimpleWorkflow;
        dst.ExternalServerUrl = src.ExternalServerUrl;
        dst.ExternalProjectId = src.ExternalProjectId;
        dst.AllowReviewWithoutReviewers = src.AllowReviewWithoutReviewers;
    }

    public static Models.Project ToProjectModel(Data.Project src)
    {
        var dst = new Models.Project();
        FillProjectModel(dst, src);
        return dst;
    }

    public static Data.Project ToProjectData(Models.Project src)
    {
        var dst = new Data.Project();
        FillProjectData(dst, src);
        return dst;
    }

    /// <summary>
    /// Role is copied as is, together with both link ids, so the pairing of UserId and ProjectId is
    /// carried unchanged in either direction.
    /// </summary>
    public static void FillProjectUserModel(Models.ProjectUser dst, Data.ProjectUser src)
    {
        dst.Id = src.Id;
        dst.Role = src.Role;
        dst.RowInfo.Created = src.RowInfo.Created;
        dst.RowInfo.Modified = src.RowInfo.Modified;
        dst.RowInfo.Version = src.RowInfo.Version;
        dst.IsDeleted = src.IsDeleted;
        dst.UserId = src.UserId;
        dst.ProjectId = src.ProjectId;
    }

    public static void FillProjectUserData(Data.ProjectUser dst, Models.ProjectUser src)
    {
        dst.Id = src.Id;
        dst.Role = src.Role;
        RowInfoMerger.ApplyRowInfo(dst, src.RowInfo);
        dst.IsDeleted = src.IsDeleted;
        dst.UserId = src.UserId;
        dst.ProjectId = src.ProjectId;
    }

    public static Models.ProjectUser ToProjectUserModel(Data.ProjectUser src)
    {
        var dst = new Models.ProjectUser();
        FillProjectUserModel(dst, src);
        return dst;
    }

    public static Data.ProjectUser ToProjectUserData(Models.ProjectUser src)
    {
        var dst = new Data.ProjectUser();
        FillProjectUserData(dst, src);
        return dst;
    }

    /// <summary>
    /// Text, author and comment link are copied with row metadata; no other part of the reply is
    /// touched.
    /// </summary>
    public static void FillReplyModel(Models.Reply dst, Data.Reply src)
    {
        dst.Id = src.Id;
        dst.Text = src.Text;
        dst.RowInfo.Created = src.RowInfo.Created;
        dst.RowInfo.Modified = src.RowInfo.Modified;
        dst.RowInfo.Version = src.RowInfo.Version;
        dst.IsDeleted = src.IsDeleted;
        dst.AuthorId = src.AuthorId;
        dst.CommentId = src.CommentId;
    }

    public static void FillReplyData(Data.Reply dst, Models.Reply src)
    {
        dst.Id = src.Id;
        dst.Text = src.Text;
        RowInfoMerger.ApplyRowInfo(dst, src.RowInfo);
        dst.IsDeleted = src.IsDeleted;
        dst.AuthorId = src.AuthorId;
        dst.CommentId = src.CommentId;
    }

    public static Models.Reply ToReplyModel(Data.Reply src)
    {
        var dst = new Models.Reply();
        FillReplyModel(dst, src);
        return dst;
    }

    public static Data.Reply ToReplyData(Models.Reply src)
    {
        var dst = new Data.Reply();
        FillReplyData(dst, src);
        return dst;
    }

    /// <summary>
    /// Writes Type, Host and RemoteDirectory into the existing dst.Info object, so dst.Info must
    /// already be set; the other members follow as plain copies.
    /// </summary>
    public static void FillRepositoryModel(Models.Repository dst, Data.Repository src)
    {
        dst.Id = src.Id;
        dst.Info.Type = src.Info.Type;
        dst.Info.Host = src.Info.Host;
        dst.Info.RemoteDirectory = src.Info.RemoteDirectory;
        dst.RowInfo.Created = src.RowInfo.Created;
        dst.RowInfo.Modified = src.RowInfo.Modified;
        dst.RowInfo.Version = src.RowInfo.Version;
        dst.DefaultWorkingDirectory = src.DefaultWorkingDirectory;
        dst.IsDeleted = src.IsDeleted;
        dst.ProjectId = src.ProjectId;
        dst.Description = src.Description;
    }

    public static void FillRepositoryData(Data.Repository dst, Models.Repository src)
    {
        dst.Id = src.Id;
        // Replaces dst.Info with a new RepositoryInfo built from the three model values, so
        // whatever the previous Info object held is dropped. The constructor arguments are
        // positional: Type, Host, then RemoteDirectory.
        dst.Info = new Data.RepositoryInfo(src.Info.Type, src.Info.Host, src.Info.RemoteDirectory);
        RowInfoMerger.ApplyRowInfo(dst, src.RowInfo);
        dst.DefaultWorkingDirectory = src.DefaultWorkingDirectory;
        dst.IsDeleted = src.IsDeleted;
        dst.ProjectId = src.ProjectId;
        dst.Description = src.Description;
    }

    public static Models.Repository ToRepositoryModel(Data.Repository src)
    {
        var dst = new Models.Repository();
        FillRepositoryModel(dst, src);
        return dst;
    }

    public static Data.Repository ToRepositoryData(Models.Repository src)
    {
        var dst = new Data.Repository();
        FillRepositoryData(dst, src);
        return dst;
    }

    /// <summary>
    /// Just the link between a review and a user plus its own Id; no row metadata or status is
    /// carried.
    /// </summary>
    public static void FillReviewAssigneeModel(Models.ReviewAssignee dst, Data.ReviewAssignee src)
    {
        dst.Id = src.Id;
        dst.ReviewId = src.ReviewId;
        dst.UserId = src.UserId;
    }

    public static void FillReviewAssigneeData(Data.ReviewAssignee dst, Models.ReviewAssignee src)
    {
        dst.Id = src.Id;
        dst.ReviewId = src.ReviewId;
        dst.UserId = src.UserId;
    }

    public static Models.ReviewAssignee ToReviewAssigneeModel(Data.ReviewAssignee src)
    {
        var dst = new Models.ReviewAssignee();
        FillReviewAssigneeModel(dst, src);
        return dst;
    }

    public static Data.ReviewAssignee ToReviewAssigneeData(Models.ReviewAssignee src)
    {
        var dst = new Data.ReviewAssignee();
        FillReviewAssigneeData(dst, src);
        return dst;
    }

    /// <summary>
    /// Copies the plain fields and row metadata, then runs ReviewMappingCore as the last step.
    /// </summary>
    public static void FillReviewModel(Models.Review dst, Data.Review src)
    {
        dst.Id = src.Id;
        dst.Title = src.Title;
        dst.Status = src.Status;
        dst.RowInfo.Created = src.RowInfo.Created;
        dst.RowInfo.Modified = src.RowInfo.Modified;
        dst.RowInfo.Version = src.RowInfo.Version;
        dst.IsDeleted = src.IsDeleted;
        dst.AuthorId = src.AuthorId;
        dst.ModeratorId = src.ModeratorId;
        dst.ProjectId = src.ProjectId;
        dst.NumericId = src.NumericId;
        // Overload resolution on the argument types picks the ReviewMappingCore whose destination
        // is Models.Review.
        ReviewMappingCore(dst, src);
    }

    public static void FillReviewData(Data.Review dst, Models.Review src)
    {
        dst.Id = src.Id;
        dst.Title = src.Title;
        dst.Status = src.Status;
        RowInfoMerger.ApplyRowInfo(dst, src.RowInfo);
        dst.IsDeleted = src.IsDeleted;
        dst.AuthorId = src.AuthorId;
        dst.ModeratorId = src.ModeratorId;
        dst.ProjectId = src.ProjectId;
        dst.NumericId = src.NumericId;
        // Here the arguments select the ReviewMappingCore whose destination is Data.Review, and
        // that overload has an empty body, so the entity ends up with only what the lines above
        // wrote.
        ReviewMappingCore(dst, src);
    }

    public static Models.Review ToReviewModel(Data.Review src)
    {
        var dst = new Models.Review();
        FillReviewModel(dst, src);
        return dst;
    }

    public static Data.Review ToReviewData(Models.Review src)
    {
        var dst = new Data.Review();
        FillReviewData(dst, src);
        return dst;
    }

    /// <summary>
    /// Reads NumericId from the same source that FillReviewModel already copied from, so after this
    /// call the model's NumericId equals src.NumericId just as before.
    /// </summary>
    private static void ReviewMappingCore(Models.Review dst, Data.Review src)
    {
        dst.NumericId = src.NumericId;
    }

    private static void ReviewMappingCore(Data.Review dst, Models.Review src)
    {
    }

    /// <summary>
    /// RevisionsEx, BaseRevision and EditionNo are copied as stored, with no parsing or range check
    /// on the edition number.
    /// </summary>
    public static void FillReviewEditionModel(Models.ReviewEdition dst, Data.ReviewEdition src)
    {
        dst.Id = src.Id;
        dst.RowInfo.Created = src.RowInfo.Created;
        dst.RowInfo.Modified = src.RowInfo.Modified;
        dst.RowInfo.Version = src.RowInfo.Version;
        dst.IsDeleted = src.IsDeleted;
        dst.RevisionsEx = src.RevisionsEx;
        dst.BaseRevision = src.BaseRevision;
        dst.EditionNo = src.EditionNo;
        dst.ReviewRepositoryId = src.ReviewRepositoryId;
    }

    /// <summary>
    /// The edition's link to its review repository is copied as a plain id, like every other
    /// foreign key in this file.
    /// </summary>
    public static void FillReviewEditionData(Data.ReviewEdition dst, Models.ReviewEdition src)
    {
        dst.Id = src.Id;
        RowInfoMerger.ApplyRowInfo(dst, src.RowInfo);
        dst.IsDeleted = src.IsDeleted;
        dst.RevisionsEx = src.RevisionsEx;
        dst.BaseRevision = src.BaseRevision;
        dst.EditionNo = src.EditionNo;
        dst.ReviewRepositoryId = src.ReviewRepositoryId;
    }

    public static Models.ReviewEdition ToReviewEditionModel(Data.ReviewEdition src)
    {
        var dst = new Models.ReviewEdition();
        FillReviewEditionModel(dst, src);
        return dst;
    }

    public static Data.ReviewEdition ToReviewEditionData(Models.ReviewEdition src)
    {
        var dst = new Data.ReviewEdition();
        FillReviewEditionData(dst, src);
        return dst;
    }

    /// <summary>
    /// Status is carried alongside the review and user ids; this record has no row metadata, so
    /// only these four values cross.
    /// </summary>
    public static void FillReviewerModel(Models.Reviewer dst, Data.Reviewer src)
    {
        dst.Id = src.Id;
        dst.Status = src.Status;
        dst.ReviewId = src.ReviewId;
        dst.UserId = src.UserId;
    }

    public static void FillReviewerData(Data.Reviewer dst, Models.Reviewer src)
    {
        dst.Id = src.Id;
        dst.Status = src.Status;
        dst.ReviewId = src.ReviewId;
        dst.UserId = src.UserId;
    }

    public static Models.Reviewer ToReviewerModel(Data.Reviewer src)
    {
        var dst = new Models.Reviewer();
        FillReviewerModel(dst, src);
        return dst;
    }

    public static Data.Reviewer ToReviewerData(Models.Reviewer src)
    {
        var dst = new Data.Reviewer();
        FillReviewerData(dst, src);
        return dst;
    }

    /// <summary>
    /// AllowFileAdd is copied along with the repository and review ids and the row metadata.
    /// </summary>
    public static void FillReviewRepositoryModel(Models.ReviewRepository dst, Data.ReviewRepository src)
    {
        dst.Id = src.Id;
        dst.RowInfo.Created = src.RowInfo.Created;
        dst.RowInfo.Modified = src.RowInfo.Modified;
        dst.RowInfo.Version = src.RowInfo.Version;
        dst.IsDeleted = src.IsDeleted;
        dst.RepositoryId = src.RepositoryId;
        dst.ReviewId = src.ReviewId;
        dst.AllowFileAdd = src.AllowFileAdd;
    }

    public static void FillReviewRepositoryData(Data.ReviewRepository dst, Models.ReviewRepository src)
    {
        dst.Id = src.Id;
        RowInfoMerger.ApplyRowInfo(dst, src.RowInfo);
        dst.IsDeleted = src.IsDeleted;
        dst.RepositoryId = src.RepositoryId;
        dst.ReviewId = src.ReviewId;
        dst.AllowFileAdd = src.AllowFileAdd;
    }

    public static Models.ReviewRepository ToReviewRepositoryModel(Data.ReviewRepository src)
    {
        var dst = new Models.ReviewRepository();
        FillReviewRepositoryModel(dst, src);
        return dst;
    }

    public static Data.ReviewRepository ToReviewRepositoryData(Models.ReviewRepository src)
    {
        var dst = new Data.ReviewRepository();
        FillReviewRepositoryData(dst, src);
        return dst;
    }

    /// <summary>
    /// Copies account fields, row metadata and the four notification flags; the flags are written
    /// into the existing dst.NotificationPreferences, which must therefore already be set.
    /// </summary>
    public static void FillUserModel(Models.User dst, Data.User src)
    {
        dst.Id = src.Id;
        dst.Name = src.Name;
        dst.PrincipalGuid = src.PrincipalGuid;
        dst.Initials = src.Initials;
        // Password moves as src holds it; nothing in this method transforms or clears it.
        dst.Password = src.Password;
        dst.FullName = src.FullName;
        dst.IsAdmin = src.IsAdmin;
        dst.Email = src.Email;
        dst.RowInfo.Created = src.RowInfo.Created;
        dst.RowInfo.Modified = src.RowInfo.Modified;
        dst.RowInfo.Version = src.RowInfo.Version;
        dst.IsDeleted = src.IsDeleted;
        dst.ExternalServerUrl = src.ExternalServerUrl;
        dst.ExternalUserId = src.ExternalUserId;
        dst.NotificationPreferences.NotifyNewReviews = src.NotificationPreferences.NotifyNewReviews;
        dst.NotificationPreferences.NotifyOldReviews = src.NotificationPreferences.NotifyOldReviews;
        dst.NotificationPreferences.NotifyComments = src.NotificationPreferences.NotifyComments;
        dst.NotificationPreferences.NotifyReplies = src.NotificationPreferences.NotifyReplies;
    }

    /// <summary>
    /// Mirrors FillUserModel field for field, except that row metadata and notification preferences
    /// are replaced instead of written into.
    /// </summary>
    public static void FillUserData(Data.User dst, Models.User src)
    {
        dst.Id = src.Id;
        dst.Name = src.Name;
        dst.PrincipalGuid = src.PrincipalGuid;
        dst.Initials = src.Initials;
        dst.Password = src.Password;
        dst.FullName = src.FullName;
        dst.IsAdmin = src.IsAdmin;
        dst.Email = src.Email;
        RowInfoMerger.ApplyRowInfo(dst, src.RowInfo);
        dst.IsDeleted = src.IsDeleted;
        dst.ExternalServerUrl = src.ExternalServerUrl;
        dst.ExternalUserId = src.ExternalUserId;
        // Replaces the preferences with a new object built from four positional flags in the order
        // new reviews, old reviews, comments, replies; swapping two arguments would silently swap
        // those settings.
        dst.NotificationPreferences = new Data.NotificationPreferences(src.NotificationPreferences.NotifyNewReviews, src.NotificationPreferences.NotifyOldReviews, src.NotificationPreferences.NotifyComments, src.NotificationPreferences.NotifyReplies);
    }

    public static Models.User ToUserModel(Data.User src)
    {
        var dst = new Models.User();
        FillUserModel(dst, src);
        return dst;
    }

    public static Data.User ToUserData(Models.User src)
    {
        var dst = new Data.User();
        FillUserData(dst, src);
        return dst;
    }

    /// <summary>
    /// Only Id, ReviewId and UserId make up a watcher here.
    /// </summary>
    public static void FillWatcherModel(Models.Watcher dst, Data.Watcher src)
    {
        dst.Id = src.Id;
        dst.ReviewId = src.ReviewId;
        dst.UserId = src.UserId;
    }

    public static void FillWatcherData(Data.Watcher dst, Models.Watcher src)
    {
        dst.Id = src.Id;
        dst.ReviewId = src.ReviewId;
        dst.UserId = src.UserId;
    }

    public static Models.Watcher ToWatcherModel(Data.Watcher src)
    {
        var dst = new Models.Watcher();
        FillWatcherModel(dst, src);
        return dst;
    }

    public static Data.Watcher ToWatcherData(Models.Watcher src)
    {
        var dst = new Data.Watcher();
        FillWatcherData(dst, src);
        return dst;
    }

    /// <summary>
    /// Copies the plain fields, including Revision, Type and RelativePath, then runs CommentMappingCore as
    /// the last step.
    /// </summary>
    public static void FillCommentModel(Models.Comment dst, Data.Comment src)
    {
        dst.Id = src.Id;
        dst.Status = src.Status;
        dst.Text = src.Text;
        dst.RowInfo.Created = src.RowInfo.Created;
        dst.RowInfo.Modified = src.RowInfo.Modified;
        dst.RowInfo.Version = src.RowInfo.Version;
        dst.IsDeleted = src.IsDeleted;
        dst.ProjectId = src.ProjectId;
        dst.AuthorId = src.AuthorId;
        dst.AssigneeId = src.AssigneeId;
        dst.ReviewId = src.ReviewId;
        dst.Type = src.Type;
        dst.RelativePath = src.RelativePath;
        dst.RepositoryId = src.RepositoryId;
        dst.NumericId = src.NumericId;
        dst.Revision = src.Revision;
        // The argument types select the CommentMappingCore overload that writes into a
        // Models.Comment.
        CommentMappingCore(dst, src);
    }

    public static void FillCommentData(Data.Comment dst, Models.Comment src)
    {
        dst.Id = src.Id;
        dst.Status = src.Status;
        dst.Text = src.Text;
        RowInfoMerger.ApplyRowInfo(dst, src.RowInfo);
        dst.IsDeleted = src.IsDeleted;
        dst.ProjectId = src.ProjectId;
        dst.AuthorId = src.AuthorId;
        dst.AssigneeId = src.AssigneeId;
        dst.ReviewId = src.ReviewId;
        dst.Type = src.Type;
        dst.RelativePath = src.RelativePath;
        dst.RepositoryId = src.RepositoryId;
        dst.NumericId = src.NumericId;
        dst.Revision = src.Revision;
        // The arguments select the overload with a Data.Comment destination, which has an empty
        // body, so only the lines above affect the entity.
        CommentMappingCore(dst, src);
    }

    public static Models.Comment ToCommentModel(Data.Comment src)
    {
        var dst = new Models.Comment();
        FillCommentModel(dst, src);
        return dst;
    }

    public static Data.Comment ToCommentData(Models.Comment src)
    {
        var dst = new Data.Comment();
        FillCommentData(dst, src);
        return dst;
    }

    /// <summary>
    /// Copies NumericId from the same source FillCommentModel already read it from, so the model's
    /// value stays equal to src.NumericId.
    /// </summary>
    private static void CommentMappingCore(Models.Comment dst, Data.Comment src)
    {
        dst.NumericId = src.NumericId;
    }

    private static void CommentMappingCore(Data.Comment dst, Models.Comment src)
    {
    }
}
