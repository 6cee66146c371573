/*
 * Turns queued change-log entries into HTML notification emails and delivers them over SMTP from a
 * background thread. EnsureSenderStarted starts one worker running RunSenderLoop once a mail
 * server and sender address are configured. About once a minute that loop calls SendPendingMail,
 * until StopSender clears the shared working flag or a pass fails. Each pass asks MailQueueBuilder
 * to load every queue row, sort it by creation time and turn it into an OutgoingMail grouped by
 * recipient, resolving reviews and comments through caches that last one pass. Sent mail, and mail
 * marked delivered because nothing should be sent, is then removed from the queue table by
 * DeleteEmails.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Data;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Server;

internal static partial class MailQueueSender
{
    /// <summary>
    /// Holds a text and an HTML flag. MailQueueBuilder keeps one per project id and uses its text
    /// as the project name in subjects, details and links.
    /// </summary>
    private sealed class MailBody
    {
        private string m_text;
        private bool m_isHtml;

        public string GetText()
        {
            return m_text;
        }

        public void SetText(string value)
        {
            m_text = value;
        }

        public bool GetIsHtml()
        {
            return m_isHtml;
        }

        public void SetIsHtml(bool value)
        {
            m_isHtml = value;
        }
    }

    /// <summary>
    /// Cached view of one user, used both for recipients and for authors. BuildOutgoingMail checks
    /// its notification preferences before filling a mail.
    /// </summary>
    private sealed class MailRecipient
    {
        private Guid m_userId;
        private string m_displayName;
        private NotificationPreferences m_preferences;
        private string m_email;

        public Guid GetUserId()
        {
            return m_userId;
        }

        public void SetUserId(Guid value)
        {
            m_userId = value;
        }

        public string GetDisplayName()
        {
            return m_displayName;
        }

        public void SetDisplayName(string value)
        {
            m_displayName = value;
        }

        public NotificationPreferences GetPreferences()
        {
            return m_preferences;
        }

        public void SetPreferences(NotificationPreferences value)
        {
            m_preferences = value;
        }

        public string GetEmail()
        {
            return m_email;
        }

        public void SetEmail(string value)
        {
            m_email = value;
        }
    }

    /// <summary>
    /// Snapshot of one review built by GetReview. The constructor creates both lists empty, so
    /// GetReviewers and GetAssignees never return null and GetReview fills them with Add.
    /// </summary>
    private sealed class ReviewInfo2
    {
        private Guid m_projectId;
        private Guid m_reviewId;
        private int m_numericId;
        private string m_title;
        private Guid? m_moderatorId;
        private List<Guid> m_reviewers;
        private List<Guid> m_assignees;

        public ReviewInfo2(Guid projectId, Guid reviewId, int numericId, string title)
        {
            SetProjectId(projectId);
            SetReviewId(reviewId);
            SetNumericId(numericId);
            SetTitle(title);
            SetReviewers(new List<Guid>());
            SetAssignees(new List<Guid>());
        }

        public Guid GetProjectId()
        {
            return m_projectId;
        }

        private void SetProjectId(Guid value)
        {
            m_projectId = value;
        }

        public Guid GetReviewId()
        {
            return m_reviewId;
        }

        private void SetReviewId(Guid value)
        {
            m_reviewId = value;
        }

        public int GetNumericId()
        {
            return m_numericId;
        }

        private void SetNumericId(int value)
        {
            m_numericId = value;
        }

        public string GetTitle()
        {
            return m_title;
        }

        private void SetTitle(string value)
        {
            m_title = value;
        }

        public Guid? GetModeratorId()
        {
            return m_moderatorId;
        }

        public void SetModeratorId(Guid? value)
        {
            m_moderatorId = value;
        }

        public List<Guid> GetReviewers()
        {
            return m_reviewers;
        }

        private void SetReviewers(List<Guid> value)
        {
            m_reviewers = value;
        }

        public List<Guid> GetAssignees()
        {
            return m_assignees;
        }

        private void SetAssignees(List<Guid> value)
        {
            m_assignees = value;
        }
    }

    /// <summary>
    /// Snapshot of one comment built by GetComment. The review id is set only when that review
    /// could be loaded, and the file path holds just a file name or null.
    /// </summary>
    private sealed class CommentInfo
    {
        private Guid m_projectId;
        private Guid? m_reviewId;
        private int m_numericId;
        private string m_text;
        private bool m_hasDefect;
        private string m_filePath;

        public CommentInfo(Guid projectId, Guid? reviewId, int numericId, string text, bool hasDefect, string filePath)
        {
            SetProjectId(projectId);
            SetReviewId(reviewId);
            SetNumericId(numericId);
            SetText(text);
            SetHasDefect(hasDefect);
            SetFilePath(filePath);
        }

        public Guid GetProjectId()
        {
            return m_projectId;
        }

        private void SetProjectId(Guid value)
        {
            m_projectId = value;
        }

        public Guid? GetReviewId()
        {
            return m_reviewId;
        }

        private void SetReviewId(Guid? value)
        {
            m_reviewId = value;
        }

        public int GetNumericId()
        {
            return m_numericId;
        }

        private void SetNumericId(int value)
        {
            m_numericId = value;
        }

        public string GetText()
        {
            return m_text;
        }

        private void SetText(string value)
        {
            m_text = value;
        }

        public bool HasDefect()
        {
            return m_hasDefect;
        }

        private void SetHasDefect(bool value)
        {
            m_hasDefect = value;
        }

        public string GetFilePath()
        {
            return m_filePath;
        }

        private void SetFilePath(string value)
        {
            m_filePath = value;
        }
    }

    /// <summary>
    /// One message for one recipient and one queue entry. The constructor creates the template, so
    /// GetContent never returns null.
    /// </summary>
    private sealed class OutgoingMail
    {
        private EmailTemplate m_content;
        private FormatKind m_kind;
        /// <summary>
        /// BuildOutgoingMail sets this to the log entry id, not to a user id. DeleteEmails passes
        /// it together with the recipient's id to find the queue row.
        /// </summary>
        private Guid m_userId;
        private MailRecipient m_recipient;
        private string m_senderName;
        /// <summary>
        /// Holds the short one-line text that SendPendingMail passes to SendEmail as the subject;
        /// the HTML body comes from GetHtmlBody instead.
        /// </summary>
        private string m_body;
        /// <summary>
        /// When true, SendPendingMail skips sending and only deletes the queue row. It is set for
        /// entries that produce no mail.
        /// </summary>
        private bool m_delivered;

        public OutgoingMail()
        {
            SetContent(new EmailTemplate());
        }

        public EmailTemplate GetContent()
        {
            return m_content;
        }

        private void SetContent(EmailTemplate value)
        {
            m_content = value;
        }

        public FormatKind GetKind()
        {
            return m_kind;
        }

        public void SetKind(FormatKind value)
        {
            m_kind = value;
        }

        public Guid GetUserId()
        {
            return m_userId;
        }

        public void SetUserId(Guid value)
        {
            m_userId = value;
        }

        public MailRecipient GetRecipient()
        {
            return m_recipient;
        }

        public void SetRecipient(MailRecipient value)
        {
            m_recipient = value;
        }

        public string GetSenderName()
        {
            return m_senderName;
        }

        public void SetSenderName(string value)
        {
            m_senderName = value;
        }

        public string GetBody()
        {
            return m_body;
        }

        public void SetBody(string value)
        {
            m_body = value;
        }

        public bool IsDelivered()
        {
            return m_delivered;
        }

        public void SetDelivered(bool value)
        {
            m_delivered = value;
        }
    }

    /// <summary>
    /// Guards starting and stopping, so two concurrent EnsureSenderStarted calls can't both start a
    /// thread.
    /// </summary>
    private static readonly object s_syncRoot = new object();
    /// <summary>
    /// Line break characters used by StripLines and HasLine.
    /// </summary>
    private static readonly char[] s_lineSeparators = new[] { '\r', '\n' };

    /// <summary>
    /// Makes the certificate setup run once per process, on the first EnsureSenderStarted call.
    /// </summary>
    private static bool s_certificateCallbackInit;
    /// <summary>
    /// Null when no worker runs. The worker clears it as its very last step, and
    /// EnsureSenderStarted waits for that.
    /// </summary>
    private static volatile Thread s_mailThread;
    /// <summary>
    /// Polled by the worker between steps. Clearing it stops the loop at its next check, which
    /// comes within about 2.5 seconds while the worker is idle.
    /// </summary>
    private static volatile bool s_threadIsWorking;

    /// <summary>
    /// Every call ensures the schema and cleans email contexts, even when a worker is already
    /// running. A new thread is started only when the working flag is clear and both the mail
    /// server and the from address are set.
    /// </summary>
    public static void EnsureSenderStarted()
    {
        lock (s_syncRoot)
        {
            DatabaseHelper.EnsureDatabaseSchema();

            ServerSettings settings = ServerSettings.Instance;

            if (!s_certificateCallbackInit)
            {
                s_certificateCallbackInit = true;

                if (!settings.MailValidateSSLCertificate)
                {
                    ServicePointManager.ServerCertificateValidationCallback = CertificateValidationCallback;
                }
            }

            if (!s_threadIsWorking && !String.IsNullOrEmpty(settings.MailServer) && !String.IsNullOrEmpty(settings.MailFromAddress))
            {
                // A previous worker told to stop may still be in its loop. Waiting until it clears
                // s_mailThread keeps two loops from overlapping, and StopSender callers block on
                // the lock meanwhile.
                while (s_mailThread != null)
                {
                    Thread.Sleep(100);
                }

                // The flag is set before the thread starts so the new thread's first while check
                // passes.
                s_threadIsWorking = true;
                s_mailThread = new Thread(RunSenderLoop);
                s_mailThread.Start();
            }

            EmailContextHelper.CleanupEmailContexts();
        }
    }

    /// <summary>
    /// Only clears the flag. The worker finishes its current mail and exits by itself, and
    /// s_mailThread stays set until then.
    /// </summary>
    public static void StopSender()
    {
        lock (s_syncRoot)
        {
            s_threadIsWorking = false;
        }
    }

    /// <summary>
    /// A false result or an exception from a pass is logged and ends the thread. After that, only
    /// another EnsureSenderStarted call starts a new one.
    /// </summary>
    public static void RunSenderLoop()
    {
        while (s_threadIsWorking)
        {
            // Start time used to keep each cycle about one minute long, however long the sending
            // took.
            int tickCount = Environment.TickCount;
            DateTime date = DateTimeHelper.Now;
            try
            {
                bool result = SendPendingMail(date);
                if (!result)
                {
                    // False means the queue couldn't be read or a mail threw. The warning is
                    // logged and the worker stops.
                    EventLogger.WriteEntry(ResourceDecoder.GetText(-1621927302), EventLogEntryType.Warning);
                    break;
                }
            }
            catch (Exception exception)
            {
                // An exception escaping a pass is logged with the pass time and ends the loop,
                // like a false result.
                ReviewHelpers.CreateErrorResult(null, ResourceDecoder.GetText(-1621927376), exception, date);
                break;
            }

            // Number of 2.5 s naps needed to fill the rest of the minute. Example: a 10,000 ms
            // pass gives (60000 − 10000) / 2500 = 20 naps, or 50 s. A pass of 60 s or more gives
            // zero or less, but the do-while still sleeps once.
            int updateInterval = (60000 - Environment.TickCount + tickCount) / 2500;
            do
            {
                // Checked before each nap so a stop request takes effect within one nap.
                if (!s_threadIsWorking)
                    break;

                Thread.Sleep(2500);
                updateInterval--;
            } while (updateInterval > 0);
        }
        // Reached on stop, failure or exception. Clearing s_mailThread last releases any
        // EnsureSenderStarted call waiting for it.
        s_threadIsWorking = false;
        s_mailThread = null;
    }

    /// <summary>
    /// One pass over the queue. It returns false only when the queue couldn't be loaded or a mail
    /// threw; rows collected for deletion are still deleted in both cases.
    /// </summary>
    public static bool SendPendingMail(DateTime date)
    {
        Dictionary<Guid, List<OutgoingMail>> mailsByUser = MailQueueBuilder.GroupPendingByUser(date);
        if (mailsByUser == null)
            return false;

        bool result = true;
        // Collects both sent and already-delivered mail. The deletes run once, after all users
        // have been processed.
        List<OutgoingMail> mailsToDelete = new List<OutgoingMail>();

        foreach (KeyValuePair<Guid, List<OutgoingMail>> pair in mailsByUser)
        {
            // A stop request leaves the remaining users' mail in the queue for a later pass.
            if (!s_threadIsWorking)
                break;

            IList<OutgoingMail> mails = pair.Value;
            // A false from SendEmail ends this user's list, so the rest of that user's mail stays
            // queued in order. The next user is still tried.
            foreach (OutgoingMail mail in mails)
            {
                try
                {
                    if (!s_threadIsWorking)
                        break;

                    // Entries that produced no mail are only removed from the queue.
                    if (mail.IsDelivered())
                    {
                        mailsToDelete.Add(mail);
                    }
                    else if (SendEmail(mail.GetRecipient().GetEmail(), mail.GetSenderName(), mail.GetBody(), GetHtmlBody(mail)))
                    {
                        // The stored body text went out as the subject and the rendered HTML as
                        // the body. A pause of about one second separates consecutive sends.
                        mailsToDelete.Add(mail);
                        Thread.Sleep(1001);
                    }
                    else
                        break;
                }
                catch (Exception exception)
                {
                    // An exception marks the pass as failed, which later stops the worker, but the
                    // loop still goes on to the user's next mail.
                    ReviewHelpers.CreateErrorResult(null, ResourceDecoder.GetText(-1621927400), exception, date);
                    result = false;
                }
            }
        }

        DeleteEmails(mailsToDelete, date);

        return result;
    }

    private static bool CertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
        if (sender is WebRequest)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        return true;
    }

    /// <summary>
    /// Renders in three steps into the same EmailTemplate. First the kind-specific template becomes
    /// the main content. Next, an extra section is rendered only when the template holds a
    /// non-empty value under that key. Last, the page template wraps both, so it must run after the
    /// other two.
    /// </summary>
    private static string GetHtmlBody(OutgoingMail mail)
    {
        EmailTemplate content = mail.GetContent();
        string mainContent = TemplateRenderer.RenderTemplate(mail.GetKind(), content);
        content.SetMainContent(mainContent);

        string extraValue;
        if (content.TryGetValue(ResourceDecoder.GetText(-1621927169), out extraValue) && !String.IsNullOrEmpty(extraValue))
        {
            string extraContent = TemplateRenderer.RenderTemplate(FormatKind.Extra, content);
            content.SetExtraContent(extraContent);
        }

        return TemplateRenderer.RenderTemplate(FormatKind.Page, content);
    }

    /// <summary>
    /// Builds one delete command and runs it once per mail over a single open connection. Its two
    /// uniqueidentifier parameters are the log entry id stored in the mail and the recipient's user
    /// id. Any failure is logged and returns false.
    /// </summary>
    private static bool DeleteEmails(List<OutgoingMail> mails, DateTime date)
    {
        bool result = true;
        if (mails.Count > 0)
        {
            using (ReviewAssistantContext context = ReviewAssistantContext.Create())
            {
                try
                {
                    SqlCommand deleteCommand = context.GetDeleteCommand(context.GetTableName<MailQueueLogEntry>(),
                                                                        Tuple.Create(ResourceDecoder.GetText(-1621927220), SqlDbType.UniqueIdentifier),
                                                                        Tuple.Create(ResourceDecoder.GetText(-1621927203), SqlDbType.UniqueIdentifier));
                    // Opening the connection explicitly keeps it open across all deletes. The
                    // finally block closes it even if one delete throws.
                    context.Database.Connection.Open();
                    try
                    {
                        foreach (OutgoingMail mail in mails)
                        {
                            context.ExecuteNonQuery(deleteCommand,
                                                    new ParamValue(ResourceDecoder.GetText(-1621927220), mail.GetUserId()),
                                                    new ParamValue(ResourceDecoder.GetText(-1621927203), mail.GetRecipient().GetUserId()));
                        }
                    }
                    finally
                    {
                        context.Database.Connection.Close();
                    }
                }
                catch (Exception exception)
                {
                    ReviewHelpers.CreateErrorResult(context, ResourceDecoder.GetText(-1621927250), exception, date);
                    result = false;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Makes a one-line excerpt of at most 50 characters for subjects. It drops line breaks and
    /// blank lines, joins the lines with a separator and cuts the result to 50 characters. Example:
    /// a 70-character single-line title keeps its first 50 characters.
    /// </summary>
    private static string StripLines(string text)
    {
        string[] parts = text.Split(s_lineSeparators, StringSplitOptions.RemoveEmptyEntries);
        text = String.Join(ResourceDecoder.GetText(-1621929542), parts);
        if (text.Length > 50)
        {
            text = text.Remove(50);
        }
        return text;
    }

    /// <summary>
    /// Returns true when the mail should leave the queue and false when it should stay for a later
    /// try. An empty address counts as done. toName becomes the display name of the From address,
    /// which uses the configured sender address.
    /// </summary>
    private static bool SendEmail(string to, string toName, string subject, string body)
    {
        if (String.IsNullOrEmpty(to))
            return true;

        ServerSettings settings = ServerSettings.Instance;

        using (MailMessage message = new MailMessage())
        {
            message.To.Add(to);
            message.From = new MailAddress(settings.MailFromAddress, toName);
            message.IsBodyHtml = true;
            message.Subject = subject;
            message.Body = body;
            using (SmtpClient client = new SmtpClient(settings.MailServer, settings.MailPort))
            {
                if (!String.IsNullOrEmpty(settings.MailUsername))
                {
                    client.Credentials = new NetworkCredential(settings.MailUsername, settings.MailPassword);
                }
                // MailTimeout is in seconds: a setting of 30 gives a 30,000 ms client timeout.
                client.Timeout = settings.MailTimeout * 1000;
                client.EnableSsl = settings.MailEnableSSL;

                try
                {
                    client.Send(message);
                    // Level 2 or more logs each success; level 1 or more logs each failure.
                    if (settings.MailLoggingLevel > 1)
                    {
                        EventLogger.WriteEntry(String.Format(ResourceDecoder.GetText(-1621927243), to, subject), EventLogEntryType.Information);
                    }
                }
                catch (InvalidOperationException exception)
                {
                    // Counts as handled: after the optional log entry, the mail leaves the queue.
                    if (settings.MailLoggingLevel > 0)
                    {
                        ReportSmtpException(to, subject, exception);
                    }
                    return true;
                }
                catch (SmtpException exception)
                {
                    if (settings.MailLoggingLevel > 0)
                    {
                        ReportSmtpException(to, subject, exception);
                    }

                    // Busy or unavailable mailboxes, inner I/O failures and the listed server or
                    // login failures count as temporary. Returning false keeps the mail queued and
                    // stops that user's list for this pass. Any other SMTP status falls through to
                    // true, and the mail is dropped.
                    if (exception.StatusCode == SmtpStatusCode.MailboxBusy ||
                        exception.StatusCode == SmtpStatusCode.MailboxUnavailable ||
                        exception.InnerException is IOException ||
                        // a general failure, a server that is not available or a refused login (535) keeps the mail too
                        exception.StatusCode == SmtpStatusCode.GeneralFailure || exception.StatusCode == SmtpStatusCode.ServiceNotAvailable ||
                        exception.StatusCode == SmtpStatusCode.ClientNotPermitted || (int)exception.StatusCode == 535)
                    {
                        return false;
                    }
                }
                return true;
            }
        }
    }

    /// <summary>
    /// Logs the recipient and subject together with the exception under one event source.
    /// </summary>
    private static void ReportSmtpException(string to, string subject, Exception exception)
    {
        EventLogger.WriteEntry(ResourceDecoder.GetText(-1621927097), String.Format(ResourceDecoder.GetText(-1621927082), to, subject), exception);
    }

    private sealed partial class MailQueueBuilder
    {
        /// <summary>
        /// Computed once per process from the server URL and reused after that, so later changes to
        /// the setting don't reach it.
        /// </summary>
        private static string s_webUrl;

        /// <summary>
        /// All queries for one pass go through this context, which GroupPendingByUser disposes when
        /// the pass ends.
        /// </summary>
        private readonly ReviewAssistantContext m_context;
        /// <summary>
        /// Caches keyed by id that live as long as this builder, which means one pass.
        /// </summary>
        private readonly Dictionary<Guid, MailBody> m_projects = new Dictionary<Guid, MailBody>();
        /// <summary>
        /// GetReview stores null for missing ids too, so a missing review is queried only once per
        /// pass; GetComment treats m_comments the same way.
        /// </summary>
        private readonly Dictionary<Guid, ReviewInfo2> m_reviews = new Dictionary<Guid, ReviewInfo2>();
        private readonly Dictionary<Guid, CommentInfo> m_comments = new Dictionary<Guid, CommentInfo>();
        private readonly Dictionary<Guid, MailRecipient> m_users = new Dictionary<Guid, MailRecipient>();

        private MailQueueBuilder(ReviewAssistantContext context)
        {
            m_context = context;
        }

        /// <summary>
        /// If the URL contains the first resource text, that text is replaced by a prefix plus the
        /// DNS host name; a socket error during the lookup leaves the URL unchanged. Then
        /// everything before the second resource text's first match is dropped, along with three
        /// characters from the match. Finally a fixed prefix is prepended.
        /// </summary>
        private static string GetWebUrl()
        {
            if (s_webUrl == null)
            {
                string url = ServerSettings.Instance.Url;
                if (url.Contains(ResourceDecoder.GetText(-1621929048)))
                {
                    try
                    {
                        url = url.Replace(ResourceDecoder.GetText(-1621929048), ResourceDecoder.GetText(-1621929033) + Dns.GetHostEntry(ResourceDecoder.GetText(-1621929075)).HostName);
                    }
                    catch (SocketException)
                    {
                    }
                }

                int index = url.IndexOf(ResourceDecoder.GetText(-1621929033));
                if (index >= 0)
                {
                    url = url.Substring(index + 3);
                }

                s_webUrl = ResourceDecoder.GetText(-1621929059) + url;
            }
            return s_webUrl;
        }

        /// <summary>
        /// Loads every queue row and builds one mail per row, grouped under the row's UserId, which
        /// is the recipient. One builder serves all rows so lookups are shared. Any exception is
        /// logged and yields null, which makes RunSenderLoop stop.
        /// </summary>
        public static Dictionary<Guid, List<OutgoingMail>> GroupPendingByUser(DateTime date)
        {
            using (ReviewAssistantContext context = ReviewAssistantContext.Create())
            {
                try
                {
                    Dictionary<Guid, List<OutgoingMail>> mailsByUser = new Dictionary<Guid, List<OutgoingMail>>();
                    MailQueueBuilder builder = new MailQueueBuilder(context);

                    List<MailQueueLogEntry> entries = context.MailQueueLogEntries.ToList();
                    // Sorting before grouping keeps each user's list in creation order.
                    // SendPendingMail relies on that order when it stops a user's list at the
                    // first retryable failure.
                    entries.Sort(CompareByCreated);

                    foreach (MailQueueLogEntry entry in entries)
                    {
                        List<OutgoingMail> mails;
                        if (!mailsByUser.TryGetValue(entry.UserId, out mails))
                        {
                            mails = new List<OutgoingMail>();
                            mailsByUser.Add(entry.UserId, mails);
                        }
                        mails.Add(builder.BuildOutgoingMail(entry));
                    }

                    return mailsByUser;
                }
                catch (Exception exception)
                {
                    ReviewHelpers.CreateErrorResult(context, ResourceDecoder.GetText(-1621926809), exception, date);
                    return null;
                }
            }
        }

        /// <summary>
        /// Every row yields a mail, even when nothing should be sent. Defaults are set first, the
        /// author supplies the sender name, and the comment or review path fills the rest. A
        /// recipient with no email or with all notifications off, or an entry whose comment and
        /// review can't be found, gets a mail marked delivered, which is deleted without sending.
        /// </summary>
        public OutgoingMail BuildOutgoingMail(MailQueueLogEntry queueEntry)
        {
            string authorName = String.Empty;
            LogEntry logEntry = queueEntry.LogEntry;
            MailRecipient recipient = GetUser(queueEntry.UserId);

            OutgoingMail mail = new OutgoingMail();
            // Default subject text, kept unless a fill method replaces it.
            mail.SetBody(ResourceDecoder.GetText(-1621929343));
            mail.SetRecipient(recipient);
            mail.SetKind(FormatKind.General);

            EmailTemplate content = mail.GetContent();
            // Fields are set to empty first, so any field a fill method doesn't touch is empty
            // rather than unset.
            content.SetVersion(InstallInfoHelper.ReviewAssistantVersion);
            content.SetTitle(String.Empty);
            content.SetAuthorName(String.Empty);
            content.SetAuthorEmail(String.Empty);
            content.SetObjectType(String.Empty);
            content.SetUrl(String.Empty);
            content.SetExtraContent(String.Empty);
            content.SetText(String.Empty);

            // The author is the user who wrote the log entry. If that user isn't found, the sender
            // and author fields stay empty.
            MailRecipient author = GetUser(logEntry.UserId);
            if (author != null)
            {
                authorName = author.GetDisplayName();
                content.SetAuthorName(authorName);
                content.SetAuthorEmail(author.GetEmail() ?? String.Empty);
            }

            // Stores the log entry id, which DeleteEmails later uses to find this queue row.
            mail.SetUserId(logEntry.Id);
            mail.SetRecipient(recipient);
            mail.SetSenderName(authorName);

            bool filled = false;
            if (!String.IsNullOrWhiteSpace(mail.GetRecipient().GetEmail()) && !ValidationHelpers.AllNotificationsOff(recipient.GetPreferences()))
            {
                // The comment path runs first. An entry about a comment that also names a review
                // gives a comment mail; the review path runs only when no comment is found.
                filled = FillCommentMail(logEntry, mail, null) || FillReviewMail(logEntry, mail);
            }

            if (!filled)
            {
                mail.SetDelivered(true);
            }

            return mail;
        }

        /// <summary>
        /// Default form, in which the value must fill a whole line.
        /// </summary>
        private static bool HasLine(string text, string value)
        {
            return HasLine(text, value, true);
        }

        /// <summary>
        /// Only the first occurrence of value is checked. It must start at the start of the text or
        /// right after CR or LF; when wholeLine is true, it must also end at the end of the text or
        /// right before one. Example: in "x\nAB", "AB" is found at index 2 after '\n' and ends the
        /// text, giving true. In "xAB\nAB", the first match at index 1 follows 'x', giving false
        /// even though the second line matches.
        /// </summary>
        private static bool HasLine(string text, string value, bool wholeLine)
        {
            if (text != null && value != null)
            {
                int index = text.IndexOf(value, StringComparison.Ordinal);
                if (index >= 0 && (index == 0 || s_lineSeparators.Contains(text[index - 1])))
                {
                    if (!wholeLine)
                        return true;

                    return index + value.Length >= text.Length || s_lineSeparators.Contains(text[index + value.Length]);
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the passed comment if there is one; otherwise it loads the entry's comment. It
        /// returns false when the entry names no comment or the comment no longer exists, so the
        /// caller can try the review path.
        /// </summary>
        private bool FillCommentMail(LogEntry entry, OutgoingMail mail, CommentInfo comment)
        {
            if (comment == null)
            {
                if (entry.CommentId.HasValue)
                {
                    comment = GetComment(entry.CommentId.Value);
                    if (comment == null)
                        return false;
                }
                else
                {
                    return false;
                }
            }

            FillCommentContent(mail, entry.Type, entry.Message, comment);
            return true;
        }

        /// <summary>
        /// Returns true only when the entry names a review that GetReview can load.
        /// </summary>
        private bool FillReviewMail(LogEntry entry, OutgoingMail mail)
        {
            if (entry.ReviewId.HasValue)
            {
                ReviewInfo2 review = GetReview(entry.ReviewId.Value);
                if (review == null)
                    return false;
                FillReviewContent(mail, entry.Type, entry.Message, review);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Renders one user line with the role, display name and email. For an unknown user it
        /// returns empty text, so that line is left out.
        /// </summary>
        private string FormatUser(string role, Guid userId)
        {
            MailRecipient user = GetUser(userId);
            if (user != null)
            {
                SettingsStore values = new SettingsStore();
                values.SetFirstValue(role);
                values.SetThirdValue(user.GetDisplayName());
                values.SetSecondValue(user.GetEmail() ?? String.Empty);
                return TemplateRenderer.RenderTemplate(FormatKind.User, values);
            }
            return String.Empty;
        }

        /// <summary>
        /// Renders one name-value detail line, with a suffix appended to the name before rendering.
        /// </summary>
        private string FormatProperty(string name, string value)
        {
            ReviewOptions values = new ReviewOptions();
            values.SetOptionOne(name + ResourceDecoder.GetText(-1621926799));
            values.SetOptionThree(value);
            return TemplateRenderer.RenderTemplate(FormatKind.Property, values);
        }

        /// <summary>
        /// Fills the subject, title, details and link for a review event. Details list the
        /// assignees, then the moderator, then the reviewers. Only the first user of each group
        /// gets the role label, which is the plural form when the group has more than one member.
        /// </summary>
        private void FillReviewContent(OutgoingMail mail, LogEntryType type, string message, ReviewInfo2 review)
        {
            string reviewTitle = review.GetTitle() ?? String.Empty;
            string projectName = GetProject(review.GetProjectId()).GetText();

            EmailTemplate content = mail.GetContent();
            content.SetObjectType(ResourceDecoder.GetText(-1621933328));

            StringBuilder details = new StringBuilder();
            string role = review.GetAssignees().Count > 1 ? ResourceDecoder.GetText(-1621926821) : ResourceDecoder.GetText(-1621926839);
            foreach (Guid assigneeId in review.GetAssignees())
            {
                details.Append(FormatUser(role, assigneeId));
                // Later users in the group get an empty label. Example: assignees A and B render
                // as the plural label with A, then an empty label with B.
                role = String.Empty;
            }

            if (review.GetModeratorId().HasValue)
            {
                details.Append(FormatUser(ResourceDecoder.GetText(-1621926870), review.GetModeratorId().Value));
            }

            role = review.GetReviewers().Count > 1 ? ResourceDecoder.GetText(-1621926901) : ResourceDecoder.GetText(-1621926853);
            foreach (Guid reviewerId in review.GetReviewers())
            {
                details.Append(FormatUser(role, reviewerId));
                role = String.Empty;
            }

            content.SetDetails(details.ToString());
            content.SetMessage(String.Empty);

            MailBody project = GetProject(review.GetProjectId());
            content.SetProjectName(project != null ? project.GetText() : String.Empty);
            content.SetReviewTitle(review.GetTitle());

            // Set for deletions, which produce no link.
            bool skipLink = false;
            switch (type)
            {
                case LogEntryType.ReviewCreated:
                    mail.SetKind(FormatKind.Review);
                    content.SetTitle(ResourceDecoder.GetText(-1621926888));
                    mail.SetBody(String.Format(ResourceDecoder.GetText(-1621926687), StripLines(projectName), StripLines(reviewTitle)));
                    break;
                case LogEntryType.ReviewChanged:
                    {
                        // Computed before the chain because it is used twice: as a branch, and to
                        // pick the subject format when no state was found.
                        bool firstMatch = HasLine(message, ResourceDecoder.GetText(-1621926720));
                        mail.SetKind(FormatKind.Review);
                        string state = null;
                        // The checks run in order and the first matching line wins. The last test
                        // accepts any of four values at the start of a line, without needing the
                        // whole line to match.
                        if (HasLine(message, ResourceDecoder.GetText(-1621926749)))
                        {
                            state = ResourceDecoder.GetText(-1621926783);
                            content.SetTitle(ResourceDecoder.GetText(-1621926547));
                            KeyValueStoreBase messageValues = new KeyValueStoreBase();
                            messageValues.SetText(ResourceDecoder.GetText(-1621926587));
                            content.SetMessage(TemplateRenderer.RenderTemplate(FormatKind.Message, messageValues));
                        }
                        else if (HasLine(message, ResourceDecoder.GetText(-1621926623)))
                        {
                            content.SetTitle(ResourceDecoder.GetText(-1621926625));
                            state = ResourceDecoder.GetText(-1621926412);
                        }
                        else if (HasLine(message, ResourceDecoder.GetText(-1621926464)))
                        {
                            content.SetTitle(ResourceDecoder.GetText(-1621926467));
                            state = ResourceDecoder.GetText(-1621926524);
                        }
                        else if (firstMatch)
                        {
                            content.SetTitle(ResourceDecoder.GetText(-1621926289));
                        }
                        else if (HasLine(message, ResourceDecoder.GetText(-1621926288), false) ||
                                 HasLine(message, ResourceDecoder.GetText(-1621926310), false) ||
                                 HasLine(message, ResourceDecoder.GetText(-1621926366), false) ||
                                 HasLine(message, ResourceDecoder.GetText(-1621926389), false))
                        {
                            content.SetTitle(ResourceDecoder.GetText(-1621926161));
                            state = ResourceDecoder.GetText(-1621926207);
                        }

                        // A found state goes into a three-part subject. Otherwise the subject
                        // format is built by joining two texts, the first chosen by firstMatch.
                        if (state != null)
                        {
                            mail.SetBody(String.Format(ResourceDecoder.GetText(-1621926236), state, StripLines(reviewTitle), StripLines(projectName)));
                        }
                        else
                        {
                            string format = (firstMatch ? ResourceDecoder.GetText(-1621926289) : ResourceDecoder.GetText(-1621926262)) + ResourceDecoder.GetText(-1621926249);
                            mail.SetBody(String.Format(format, StripLines(reviewTitle), StripLines(projectName)));
                        }
                        break;
                    }
                case LogEntryType.ReviewDeleted:
                    skipLink = true;
                    mail.SetKind(FormatKind.Review);
                    content.SetTitle(ResourceDecoder.GetText(-1621926018));
                    mail.SetBody(String.Format(ResourceDecoder.GetText(-1621926069), StripLines(reviewTitle), StripLines(projectName)));
                    break;
                // Other entry types keep the general layout and the default subject.
                default:
                    mail.SetKind(FormatKind.General);
                    mail.SetBody(ResourceDecoder.GetText(-1621929343));
                    break;
            }

            // Falls back to the subject text when no case set a title.
            if (String.IsNullOrEmpty(content.GetTitle()))
            {
                content.SetTitle(mail.GetBody());
            }

            if (!skipLink)
            {
                // The format is applied with the invariant culture, and the project name is
                // escaped before it is inserted. The review's numeric id is then appended after a
                // fixed separator.
                string url = String.Format(CultureInfo.InvariantCulture, ResourceDecoder.GetText(-1621926108), GetWebUrl(), Uri.EscapeDataString(projectName));
                url = url + ResourceDecoder.GetText(-1621926133) + review.GetNumericId();
                content.SetUrl(url);
            }
        }

        /// <summary>
        /// Fills the mail for a comment event. A comment with no review, or whose review can't be
        /// loaded, is treated as standalone, and its own text names it in subjects in place of a
        /// review title. The quoted block holds the comment text for create, change and delete
        /// events, and text taken from the log message for replies and edits.
        /// </summary>
        private void FillCommentContent(OutgoingMail mail, LogEntryType type, string message, CommentInfo comment)
        {
            string commentText = comment.GetText() ?? String.Empty;
            string reviewTitle = String.Empty;
            string quote = String.Empty;
            ReviewInfo2 review = null;

            if (comment.GetReviewId().HasValue)
            {
                review = GetReview(comment.GetReviewId().Value);
            }

            bool noReview = review == null;
            if (!noReview)
            {
                reviewTitle = review.GetTitle();
            }

            mail.SetKind(FormatKind.Comment);
            string projectName = GetProject(comment.GetProjectId()).GetText();
            // This label, chosen by the defect flag, is used as is in subjects and lower-cased for
            // the object type and the reply title.
            string commentKind = comment.HasDefect() ? ResourceDecoder.GetText(-1621925908) : ResourceDecoder.GetText(-1621926118);

            EmailTemplate content = mail.GetContent();
            content.SetObjectType(commentKind.ToLowerInvariant());

            string subjectName = noReview ? commentText : reviewTitle;
            bool skipLink = false;
            bool showComment = false;

            switch (type)
            {
                case LogEntryType.CommentCreated:
                    quote = commentText;
                    content.SetTitle(comment.HasDefect() ? ResourceDecoder.GetText(-1621925943) : ResourceDecoder.GetText(-1621925919));
                    if (noReview)
                    {
                        mail.SetBody(String.Format(ResourceDecoder.GetText(-1621925936), commentKind, StripLines(projectName), StripLines(commentText)));
                    }
                    else
                    {
                        mail.SetBody(String.Format(ResourceDecoder.GetText(-1621925966), commentKind, StripLines(reviewTitle), StripLines(projectName)));
                    }
                    break;
                case LogEntryType.CommentReplied:
                    showComment = true;
                    content.SetTitle(String.Format(ResourceDecoder.GetText(-1621925996), commentKind.ToLowerInvariant()));
                    // When the message starts with the expected prefix, everything from index 12
                    // on is quoted. Otherwise the quote stays empty and no message block is
                    // rendered.
                    if (message.StartsWith(ResourceDecoder.GetText(-1621927811)))
                    {
                        quote = message.Substring(12);
                    }
                    mail.SetBody(String.Format(ResourceDecoder.GetText(-1621927864), StripLines(subjectName), StripLines(projectName)));
                    break;
                case LogEntryType.CommentChanged:
                    {
                        quote = commentText;
                        string state = null;
                        bool otherState = false;
                        // The checks run in order, and the first matching whole line sets the
                        // title and state. Anything else gets the generic title, with otherState
                        // set.
                        if (HasLine(message, ResourceDecoder.GetText(-1621926720)))
                        {
                            content.SetTitle(String.Format(ResourceDecoder.GetText(-1621927896), commentKind));
                            state = ResourceDecoder.GetText(-1621927884);
                        }
                        else if (HasLine(message, ResourceDecoder.GetText(-1621927927)))
                        {
                            content.SetTitle(String.Format(ResourceDecoder.GetText(-1621927701), commentKind));
                            state = ResourceDecoder.GetText(-1621927690);
                        }
                        else if (HasLine(message, ResourceDecoder.GetText(-1621927734)))
                        {
                            content.SetTitle(String.Format(ResourceDecoder.GetText(-1621927761), commentKind));
                            state = ResourceDecoder.GetText(-1621927751);
                        }
                        else
                        {
                            content.SetTitle(String.Format(ResourceDecoder.GetText(-1621927798), commentKind));
                            state = ResourceDecoder.GetText(-1621927785);
                            otherState = true;
                        }

                        // Default format. Standalone comments switch to another format only when a
                        // specific state was found, and in that case they pass the project first
                        // and the comment excerpt second.
                        string format = ResourceDecoder.GetText(-1621927575);
                        if (noReview)
                        {
                            if (!otherState)
                            {
                                format = ResourceDecoder.GetText(-1621927605);
                            }
                            mail.SetBody(String.Format(format, commentKind, state, StripLines(projectName), StripLines(commentText)));
                        }
                        else
                        {
                            mail.SetBody(String.Format(format, commentKind, state, StripLines(subjectName), StripLines(projectName)));
                        }
                        break;
                    }
                case LogEntryType.CommentDeleted:
                    quote = commentText;
                    // Deleted comments get no link.
                    skipLink = true;
                    content.SetTitle(String.Format(ResourceDecoder.GetText(-1621927635), commentKind));
                    mail.SetBody(String.Format(ResourceDecoder.GetText(-1621927625), commentKind, StripLines(subjectName), StripLines(projectName)));
                    break;
                case LogEntryType.CommentEdited:
                    showComment = true;
                    // The quote is the message without a 7-character prefix and a 9-character
                    // suffix. Example: a 30-character message yields the 14 characters from index
                    // 7.
                    if (message.StartsWith(ResourceDecoder.GetText(-1621927663)) && message.EndsWith(ResourceDecoder.GetText(-1621927453)))
                    {
                        quote = message.Substring(7, message.Length - 7 - 9);
                    }
                    content.SetTitle(String.Format(ResourceDecoder.GetText(-1621927437)));
                    mail.SetBody(String.Format(ResourceDecoder.GetText(-1621927457), StripLines(subjectName), StripLines(projectName)));
                    break;
                default:
                    mail.SetKind(FormatKind.General);
                    mail.SetBody(ResourceDecoder.GetText(-1621927493));
                    break;
            }

            // An empty quote leaves the message block empty; any other quote is rendered through
            // the message template.
            if (String.IsNullOrEmpty(quote))
            {
                content.SetMessage(String.Empty);
            }
            else
            {
                KeyValueStoreBase messageValues = new KeyValueStoreBase();
                messageValues.SetText(quote);
                content.SetMessage(TemplateRenderer.RenderTemplate(FormatKind.Message, messageValues));
            }

            // Detail lines come in a fixed order: the comment text (replies and edits only), the
            // file name, the review title when a review is known, and always the project.
            StringBuilder details = new StringBuilder();
            if (showComment)
            {
                details.AppendLine(FormatProperty(ResourceDecoder.GetText(-1621926118), commentText));
            }
            if (!String.IsNullOrEmpty(comment.GetFilePath()))
            {
                details.AppendLine(FormatProperty(ResourceDecoder.GetText(-1621927550), comment.GetFilePath()));
            }
            if (review != null)
            {
                details.AppendLine(FormatProperty(ResourceDecoder.GetText(-1621927527), review.GetTitle()));
            }
            details.AppendLine(FormatProperty(ResourceDecoder.GetText(-1621933278), projectName));
            content.SetDetails(details.ToString());

            if (String.IsNullOrEmpty(content.GetTitle()))
            {
                content.SetTitle(mail.GetBody());
            }

            // The link includes the review number only for comments in a review, then always the
            // comment number.
            if (!skipLink)
            {
                string url = String.Format(CultureInfo.InvariantCulture, ResourceDecoder.GetText(-1621926108), GetWebUrl(), Uri.EscapeDataString(projectName));
                if (review != null)
                {
                    url = url + ResourceDecoder.GetText(-1621926133) + review.GetNumericId();
                }
                url = url + ResourceDecoder.GetText(-1621927318) + comment.GetNumericId();
                content.SetUrl(url);
            }
        }

        /// <summary>
        /// Loads a review with its reviewers and assignees eagerly and caches the snapshot by id,
        /// null included. When the id isn't cached yet, Count and First each run a query.
        /// </summary>
        private ReviewInfo2 GetReview(Guid reviewId)
        {
            ReviewInfo2 info;
            if (!m_reviews.TryGetValue(reviewId, out info))
            {
                IQueryable<Review> reviews = m_context.Reviews
                                                      .Include(r => r.Reviewers)
                                                      .Include(r => r.Assignees)
                                                      .Where(r => r.Id == reviewId);
                if (reviews.Count() > 0)
                {
                    Review review = reviews.First();
                    info = new ReviewInfo2(review.ProjectId, review.Id, review.NumericId, review.Title);
                    info.SetModeratorId(review.ModeratorId);
                    foreach (ReviewAssignee assignee in review.Assignees)
                    {
                        info.GetAssignees().Add(assignee.UserId);
                    }
                    foreach (Reviewer reviewer in review.Reviewers)
                    {
                        info.GetReviewers().Add(reviewer.UserId);
                    }
                }
                else
                {
                    info = null;
                }
                m_reviews[reviewId] = info;
            }
            return info;
        }

        /// <summary>
        /// Loads a comment and caches its snapshot, null included. The review id is kept only when
        /// GetReview finds the review, so a comment whose review is gone is handled as standalone.
        /// The file path comes from the comment's last position and is cut to its file name, so
        /// "src/a/b.cs" becomes "b.cs".
        /// </summary>
        private CommentInfo GetComment(Guid commentId)
        {
            CommentInfo info;
            if (!m_comments.TryGetValue(commentId, out info))
            {
                IQueryable<Comment> comments = m_context.Comments.Where(c => c.Id == commentId);
                if (comments.Count() > 0)
                {
                    Comment comment = comments.First();

                    Guid? reviewId = null;
                    if (comment.ReviewId.HasValue)
                    {
                        ReviewInfo2 review = GetReview(comment.ReviewId.Value);
                        if (review != null)
                        {
                            reviewId = review.GetReviewId();
                        }
                    }

                    string filePath = null;
                    if (comment.Positions.Count > 0)
                    {
                        filePath = comment.Positions.Last().RelativePath;
                        if (!String.IsNullOrEmpty(filePath))
                        {
                            filePath = Path.GetFileName(filePath);
                        }
                    }

                    info = new CommentInfo(comment.ProjectId, reviewId, comment.NumericId, comment.Text, comment.HasDefect, filePath);
                }
                else
                {
                    info = null;
                }
                m_comments[commentId] = info;
            }
            return info;
        }

        /// <summary>
        /// Orders ascending by the linked log entry's creation time, so older entries come first.
        /// </summary>
        private static int CompareByCreated(MailQueueLogEntry x, MailQueueLogEntry y)
        {
            return x.LogEntry.RowInfo.Created.CompareTo(y.LogEntry.RowInfo.Created);
        }
    }
}
