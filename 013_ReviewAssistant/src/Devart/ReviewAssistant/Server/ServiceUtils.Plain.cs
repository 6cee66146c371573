/*
 * The ServiceUtils members whose code in ServiceUtils.cs hides its strings (StringDecryptor), as the other copy
 * of the class does the same jobs in plain code (ReviewHelpers.cs of the global-namespace copy:
 * CreateWithNextCounter, NextCounterValue, BuildErrorResult, GetStoredCounter). That copy keeps one counter,
 * the database parameter Parameters.CommitNumber, for the row versions and the review numbers alike.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Data;

namespace Devart.ReviewAssistant.Server
{
  internal static partial class ServiceUtils
  {
    private static class Parameters
    {
      public const string CommitNumber = "CommitNumber";
    }

    /// <summary>
    /// Takes the next row version through the caller's context and saves it at once.
    /// </summary>
    public static ServerInfo GetServerInfo(ReviewAssistantContext dataContext, DateTime startTime)
    {
      int newVersion = 0;
      dataContext.UpdateDatabaseParameter(Parameters.CommitNumber, cv =>
      {
        int.TryParse(cv, out newVersion);
        newVersion++;
        return newVersion.ToString();
      });
      dataContext.SaveChanges();
      return new ServerInfo(dataContext, newVersion, startTime);
    }

    public static int GenerateRevision()
    {
      int version = 0;
      lock (_syncRoot)
      {
        using (ReviewAssistantContext context = ReviewAssistantContext.Create())
        {
          context.UpdateDatabaseParameter(Parameters.CommitNumber, cv =>
          {
            int.TryParse(cv, out version);
            version++;
            return version.ToString();
          });
          context.SaveChanges();
        }
      }
      return version;
    }

    public static OperationResult HandleError(ReviewAssistantContext context, string methodName, Exception exception,
                                              DateTime startTime, string additionalInfo)
    {
      OperationResultException resultException = exception as OperationResultException;
      if (resultException != null)
      {
        EventLogger.WriteEntry(resultException.OperationResult.GetBriefText(), EventLogEntryType.Error);
        return resultException.OperationResult;
      }

      string text = string.Format("{0}\r\nTime: {1}\r\n{2}{3}",
        methodName,
        DateTime.Now,
        string.IsNullOrEmpty(additionalInfo) ? string.Empty : additionalInfo + "\r\n",
        ExceptionInfoGenerator.GetExceptionInfo(exception));

      if (context != null)
      {
        bool isDatabaseError = false;
        for (Exception current = exception; current != null; current = current.InnerException)
        {
          if (current is DbException || current is DataException)
          {
            isDatabaseError = true;
            break;
          }
        }

        if (isDatabaseError)
        {
          try
          {
            text = string.Format("{0}\r\nSQL log:\r\n{1}", text, context.SqlLog.ToString());
            context.SqlLog.Clear();
          }
          catch (Exception)
          {
          }
        }
      }

      EventLogger.WriteEntry(text, EventLogEntryType.Error);
      return new OperationResult(OperationResultStatus.ServerError, text, startTime);
    }

    public static int GetLastVersion(ReviewAssistantContext context)
    {
      int version;
      int.TryParse(context.GetDatabaseParameter(Parameters.CommitNumber), out version);
      return version;
    }
  }
}
