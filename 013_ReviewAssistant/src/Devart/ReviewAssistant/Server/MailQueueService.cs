/*
 * Runs a background thread that, about once a minute, loads every queued mail from the database
 * and sends each one over SMTP. After each pass it deletes the sent mails and counts an attempt on
 * those that failed. StartQueue checks the database and mail settings, then starts the thread.
 * StopQueue only clears the shared running flag, which the thread polls between mails and during
 * its pauses. A pass that returns false or throws ends the thread, which then clears both the flag
 * and the thread reference so StartQueue can start a new one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Threading;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Data;

namespace Devart.ReviewAssistant.Server
{
  internal static class MailQueueService
  {
    /// <summary>
    /// Set on the first StartQueue call, so the certificate callback is decided only once; later
    /// changes to MailValidateSSLCertificate neither install nor remove it.
    /// </summary>
    private static bool _certificateCallbackSet;
    /// <summary>
    /// Non-null while the monitor thread exists; the thread nulls it as its last step, and
    /// StartQueue waits for that before starting another.
    /// </summary>
    private static volatile Thread _queueThread;
    /// <summary>
    /// Shared stop signal: StopQueue clears it, and the monitor and send loops check it before each
    /// recipient, each mail and each 2.5-second pause.
    /// </summary>
    private static volatile bool _queueRunning;
    private static readonly object _mailQueueMonitor = new object();

    public static bool QueueRunning()
    {
      return _queueRunning;
    }

    public static void StartQueue()
    {
      // The lock keeps two concurrent StartQueue calls from both seeing the queue stopped and
      // starting two threads.
      lock (_mailQueueMonitor)
      {
        ServerSettings curSettings = ServerSettings.Instance;

        if (!_certificateCallbackSet)
        {
          _certificateCallbackSet = true;
          if (!curSettings.MailValidateSSLCertificate)
          {
            // ServicePointManager's callback is process-wide, so it covers every TLS connection
            // made through it, not only this class's SMTP sends.
            ServicePointManager.ServerCertificateValidationCallback = AcceptAnyCertificate;
          }
        }

        bool startCondition = CanQueueMail();

        // The thread starts only if it is not already running, the database exists and both a mail
        // server and a From address are set; otherwise the warning records which of these held.
        if (!_queueRunning && startCondition && !string.IsNullOrEmpty(curSettings.MailServer) &&
          !string.IsNullOrEmpty(curSettings.MailFromAddress))
        {
          // A thread told to stop may still be finishing its pass or pause; waiting until it nulls
          // _queueThread keeps two monitors from running at once. The wait holds the lock, so
          // StopQueue blocks meanwhile.
          while (_queueThread != null)
          {
            Thread.Sleep(100);
          }
          // Set before Start so the new thread's while loop does not exit at once.
          _queueRunning = true;
          _queueThread = new Thread(MailQueueMonitor);
          _queueThread.Start();
        }
        else
        {
          EventLogger.WriteEntry(String.Format(Resources.MailService_InitResult,
            (_queueRunning ? Resources.MailService_Running : Resources.MailService_NotRunning),
            (startCondition ? Resources.MailService_DatabaseValid : Resources.MailService_DatabaseInvalid),
            Resources.MailService_MailServer + curSettings.MailServer,
            Resources.MailService_MailFrom + curSettings.MailFromAddress), EventLogEntryType.Warning);
        }
      }
    }

    public static void StopQueue()
    {
      lock (_mailQueueMonitor)
      {
        // Only signals; the thread ends by itself the next time it checks the flag.
        _queueRunning = false;
      }
    }

    public static List<MailQueueEntry> LoadMailQueue(DateTime dateTimeNow)
    {
      ReviewAssistantContext modelContext = ReviewAssistantContext.Create();

      try
      {
        // Recipient and Sender are loaded eagerly because the context is disposed before
        // SendMailQueueEntry reads them.
        List<MailQueueEntry> result = modelContext.MailQueueEntries.
          Include(e => e.Recipient).
          Include(e => e.Sender).
          ToList();

        // Sorted oldest first in memory; this order also holds inside each recipient group in
        // SendMailQueue.
        result.Sort((a, b) => a.RowInfo.Created.CompareTo(b.RowInfo.Created));

        return result;
      }
      catch (Exception e)
      {
        ServiceUtils.HandleError(modelContext, Resources.Service_DbQueryError, e, dateTimeNow);
        // Null tells SendMailQueue the load failed, which ends the monitor thread.
        return null;
      }
      finally
      {
        modelContext.Dispose();
      }
    }

    public static void MailQueueMonitor()
    {
      EventLogger.WriteEntry(Resources.MailService_MonitoringStart, EventLogEntryType.Information);

      while (_queueRunning)
      {
        // TickCount is in milliseconds and times the pass, so the pause below fills the rest of a
        // one-minute cycle.
        int monitorStart = Environment.TickCount;
        DateTime dateTimeNow = DateTimeHelper.Now;
        try
        {
          if (!SendMailQueue(dateTimeNow))
          {
            EventLogger.WriteEntry(Resources.MailService_StoppingOnSmtpError, EventLogEntryType.Warning);
            break;
          }
        }
        catch (Exception e)
        {
          ServiceUtils.HandleError(null, Resources.MailService_LoadLevel1Cfg, e, dateTimeNow);
          break;
        }

        // The pause is counted in 2.5-second steps. A 10000 ms pass gives (60000 - 10000) / 2500 =
        // 20 steps, 50 s. A pass over a minute gives zero or less, but the do-while still sleeps
        // one step.
        var sleepTime = (60000 - (Environment.TickCount - monitorStart)) / 2500;
        do
        {
          // Checked before each step, so a stop request ends the pause within 2.5 seconds.
          if (!_queueRunning)
          {
            break;
          }
          Thread.Sleep(2500);
          sleepTime--;
        } while (sleepTime > 0);
      }
      // Reached on stop, on a failed pass or after an exception; clearing both lets StartQueue
      // start a fresh thread.
      _queueRunning = false;
      _queueThread = null;
    }

    /// <summary>
    /// Returns false if the load failed, an entry threw, or a database update failed. An entry kept
    /// back by the SMTP server for a temporary reason does not by itself make it false.
    /// </summary>
    public static bool SendMailQueue(DateTime dateTimeNow)
    {
      List<MailQueueEntry> mailQueue = LoadMailQueue(dateTimeNow);
      if (mailQueue == null)
      {
        return false;
      }

      bool ok = true;
      List<MailQueueEntry> sentMails = new List<MailQueueEntry>();
      List<MailQueueEntry> failedMails = new List<MailQueueEntry>();
      // GroupBy keeps the first-seen order of recipients and the sorted order inside each group,
      // so each recipient's mails go out oldest first.
      var mailingRecipients = mailQueue.GroupBy(t => t.RecipientId);
      foreach (var mailingRecipient in mailingRecipients)
      {
        if (!_queueRunning)
        {
          break;
        }
        foreach (var entry in mailingRecipient)
        {
          try
          {
            // On a stop request the remaining entries stay in the queue untouched; the mails
            // already sent are still removed below.
            if (!_queueRunning)
            {
              break;
            }
            if (SendMailQueueEntry(entry))
            {
              sentMails.Add(entry);
              //seems mail servers does not like us sending multiple mails to the same recipient at the same time
              Thread.Sleep(1001);
            }
            else
            {
              // Only this entry gets an attempt counted; later mails to the same recipient stay
              // unchanged for the next pass.
              failedMails.Add(entry);
              break; //if couldn't send because temporary problems with destination server, sending other messages would be useless
            }
          }
          catch (Exception e)
          {
            ServiceUtils.HandleError(null, Resources.MailService_LoadLevel2Cfg, e, dateTimeNow);
            // An exception skips only this entry, which is neither removed nor counted, but the
            // false result stops the monitor after this pass.
            ok = false;
          }
        }
      }

      // The non-short-circuit &= runs both updates even when the first one fails.
      ok &= RemoveSentMails(sentMails, dateTimeNow);
      ok &= CountFailedAttempts(failedMails, dateTimeNow);
      return ok;
    }

    private static bool CanQueueMail()
    {
      ReviewAssistantContext modelContext = ReviewAssistantContext.Create();
      try
      {
        return modelContext.Database.Exists();
      }
      catch (Exception e)
      {
        ServiceUtils.HandleError(modelContext, Resources.Server_CheckDbExistsError, e, DateTimeHelper.Now);
        return false;
      }
      finally
      {
        modelContext.Dispose();
      }
    }

    private static bool AcceptAnyCertificate(object sender, X509Certificate cert, X509Chain chain,
      SslPolicyErrors sslPolicyErrors)
    {
      // Without policy errors the certificate is accepted; with errors it is accepted only when
      // the sender is an SMTP connection, recognised by its type, and rejected for any other
      // caller.
      if (sslPolicyErrors == SslPolicyErrors.None)
      {
        return true;
      }
      // Mono passes the SslStream of the SMTP connection, .NET the SmtpClient.
      return sender is SmtpClient || sender is SslStream;
    }

    private static bool RemoveSentMails(List<MailQueueEntry> sentMails, DateTime dateTimeNow)
    {
      var ok = true;
      if (sentMails.Count > 0)
      {
        using (var modelContext = ReviewAssistantContext.Create())
        {
          try
          {
            // One parameterised delete command is built once and reused for every sent entry.
            using (var delCmd = modelContext.GetDeleteCommand(modelContext.GetTableName<MailQueueEntry>(),
              new Tuple<string, SqlDbType>("@mailQueueEntryId", SqlDbType.UniqueIdentifier)))
            {
              // The connection is opened explicitly so that all deletes run on it, and the finally
              // closes it even when a delete throws.
              modelContext.Database.Connection.Open();
              try
              {
                foreach (var entry in sentMails)
                {
                  // If a delete throws, the entries after it are not deleted here and are loaded
                  // again on the next pass.
                  modelContext.ExecuteNonQuery(delCmd,
                    new ParamValue("@mailQueueEntryId", entry.Id));
                }
              }
              finally
              {
                modelContext.Database.Connection.Close();
              }
            }
          }
          catch (Exception e)
          {
            ServiceUtils.HandleError(modelContext, Resources.MailService_RemoveSentMailsError, e, dateTimeNow);
            ok = false;
          }
        }
      }
      return ok;
    }

    // The mails kept in the queue after a failed attempt: each counts the attempt and its time.
    private static bool CountFailedAttempts(List<MailQueueEntry> failedMails, DateTime dateTimeNow)
    {
      var ok = true;
      if (failedMails.Count > 0)
      {
        using (var modelContext = ReviewAssistantContext.Create())
        {
          try
          {
            foreach (var failedMail in failedMails)
            {
              // Each entry is fetched again by Id because the objects passed in came from the
              // context that LoadMailQueue disposed; an entry deleted in between is skipped.
              MailQueueEntry entry = modelContext.MailQueueEntries.Find(failedMail.Id);
              if (entry != null)
              {
                entry.NumberOfAttempts++;
                entry.LastRetry = dateTimeNow;
              }
            }
            // One SaveChanges writes all the counters together; if it throws, the result is false.
            modelContext.SaveChanges();
          }
          catch (Exception e)
          {
            ServiceUtils.HandleError(modelContext, Resources.Service_DbQueryError, e, dateTimeNow);
            ok = false;
          }
        }
      }
      return ok;
    }

    /// <summary>
    /// Returns true when the entry should leave the queue (sent, no address, or a permanent
    /// failure) and false when it should stay for another try.
    /// </summary>
    private static bool SendMailQueueEntry(MailQueueEntry mailQueueEntry)
    {
      var recipientEmail = mailQueueEntry.Recipient.Email;
      if (string.IsNullOrEmpty(recipientEmail))
      {
        // A recipient without an address counts as done, so the entry is deleted unsent.
        return true;
      }

      ServerSettings curSettings = ServerSettings.Instance;

      using (MailMessage msg = new MailMessage())
      {
        // A sender named A B gets the display name "A B (review)", while the address is always
        // MailFromAddress.
        var fullSenderName = string.Format("{0} (review)", mailQueueEntry.Sender.FullName);
        msg.To.Add(recipientEmail);
        msg.From = new MailAddress(curSettings.MailFromAddress, fullSenderName);
        msg.IsBodyHtml = true;
        msg.Subject = mailQueueEntry.Subject;
        msg.Body = mailQueueEntry.Body;
        // The Remark header carries the review reference, e.g. Review#42 for ReferenceId 42.
        msg.Headers.Add("Remark", string.Format("Review#{0}", mailQueueEntry.ReferenceId));
        using (var mailSender = new SmtpClient(curSettings.MailServer, curSettings.MailPort))
        {
          if (!string.IsNullOrEmpty(curSettings.MailUsername))
          {
            mailSender.Credentials = new NetworkCredential(curSettings.MailUsername, curSettings.MailPassword, curSettings.MailUserDomain);
          }
          // MailTimeout is in seconds and SmtpClient.Timeout in milliseconds, so 30 becomes 30000.
          mailSender.Timeout = curSettings.MailTimeout * 1000;
          mailSender.EnableSsl = curSettings.MailEnableSSL;
          try
          {
            mailSender.Send(msg);
            // Logging level above 1 records each success; above 0 it records failures.
            if (curSettings.MailLoggingLevel > 1)
            {
              EventLogger.WriteEntry(String.Format(Resources.MailService_SendOk, recipientEmail, mailQueueEntry.Subject), EventLogEntryType.Information);
            }
          }
          catch (InvalidOperationException e) // just bad address
          {
            if (curSettings.MailLoggingLevel > 0)
            {
              LogBadRecipient(recipientEmail, mailQueueEntry.Subject, e);
            }
            // Returning true drops the mail from the queue instead of retrying it.
            return true;
          }
          catch (SmtpException e) //probably delivery already impossible
          {
            if (curSettings.MailLoggingLevel > 0)
            {
              LogBadRecipient(recipientEmail, mailQueueEntry.Subject, e);
            }
            // These statuses and inner exceptions keep the mail for a retry on the next pass; any
            // other SMTP error falls through to true and the mail is dropped.
            if ((e.StatusCode == SmtpStatusCode.MailboxBusy) ||
              (e.StatusCode == SmtpStatusCode.MailboxUnavailable) ||
              (e.InnerException is IOException) ||
              // no connection (refused, unreachable) or a failed TLS handshake: the mail stays in the queue
              (e.InnerException is SocketException) || (e.InnerException is WebException) ||
              (e.InnerException is AuthenticationException) ||
              // nor does a general failure, a server that is not available or a refused login (535)
              (e.StatusCode == SmtpStatusCode.GeneralFailure) || (e.StatusCode == SmtpStatusCode.ServiceNotAvailable) ||
              (e.StatusCode == SmtpStatusCode.ClientNotPermitted) || ((int)e.StatusCode == 535))
            {
              return false;
            }
          }
          return true;
        }
      }
    }

    private static void LogBadRecipient(String recipientEmail, String subject, Exception e)
    {
      EventLogger.WriteEntry(Resources.MailService_BadRecipientDetails, String.Format(Resources.MailService_BadRecipientMessage, recipientEmail, subject), e);
    }
  }
}
