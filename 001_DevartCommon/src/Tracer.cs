/*
 * Writes a per-run log file under a "Logs" folder with timestamped entries, keeping it only if an
 * error was logged. Initialize must run first: it prunes old logs, creates a new file with a GUID
 * name and opens an auto-flushing writer. Until then, or after a failed Initialize, writes do
 * nothing. WriteError raises OnFirstError once and marks the run as having an error, and Finish
 * then keeps the file rather than deleting it. All file errors are swallowed.
 */
using System;
using System.IO;
using System.Globalization;

namespace Devart.Common
{
  /// <summary>
  /// Class for trace errors and information
  /// </summary>
  public static class Tracer
  {
    /// <summary>
    /// Set once the first error is logged; from then on it stops OnFirstError from firing again and
    /// tells Finish to keep the log.
    /// </summary>
    static bool IsFirstError;
    static bool fInitialized;
    static string fPathToLogFile;
    static StreamWriter fSW;

    static void InitializeError()
    {
      if (OnFirstError != null)
        OnFirstError(null, EventArgs.Empty);

      IsFirstError = true;
    }

    public static event EventHandler OnFirstError;

    public static string PathToLogFile
    {
      get
      {
        return fPathToLogFile;
      }
    }

    public static void Initialize(string appFolderPath)
    {
      string folderPath = System.IO.Path.Combine(appFolderPath, "Logs");
      try
      {
        if (!Directory.Exists(folderPath))
          Directory.CreateDirectory(folderPath);
        else
        {
          FileInfo[] filesInfo = Array.ConvertAll<string, FileInfo>(Directory.GetFiles(folderPath, "MyDAC_log_*.txt"), delegate(string file)
          {
            return new FileInfo(file);
          });

          // Keeps the ten newest logs: with 13 files, sorting newest first leaves indexes 10 to 12
          // for deletion, each with any ".lock" companion file. The new log then makes eleven.
          if (filesInfo.Length > 10)
          {
            Array.Sort(filesInfo, delegate(FileInfo arg1, FileInfo arg2)
            {
              return DateTime.Compare(arg2.LastWriteTime, arg1.LastWriteTime);
            });

            for (int i = 10; i < filesInfo.Length; i++)
            {
              string lockFile = filesInfo[i].FullName + ".lock";
              try
              {
                if (File.Exists(lockFile))
                  File.Delete(lockFile);
              }
              catch
              {
              }
              try
              {
                filesInfo[i].Delete();
              }
              catch
              {
              }
            }
          }
        }

        // The GUID makes each run's file name unique, so concurrent runs do not share a file.
        fPathToLogFile = String.Format(CultureInfo.InvariantCulture, @"{0}\MyDAC_log_{1}.txt", folderPath, Guid.NewGuid());
        fSW = File.CreateText(fPathToLogFile);
        // Auto-flushing puts each entry on disk at once, so the log survives if the process ends
        // without Finish.
        fSW.AutoFlush = true;
        fInitialized = true;
      }
      catch
      {
      }
    }

    public static void Finish()
    {
      if (fInitialized)
      {
        fSW.Close();
        fInitialized = false;

        if (!IsFirstError)
        {
          try
          {
            File.Delete(fPathToLogFile);
          }
          catch
          {
          }
        }
      }
    }

    public static void WriteInfo(string text)
    {
      WriteInfoInternal(text);
    }

    public static void WriteError(Exception exception)
    {
      // This runs even when the tracer is not initialized, so the event still fires although
      // nothing is written.
      if (!IsFirstError)
        InitializeError();

      WriteInfoInternal(ExceptionInfoGenerator.GetExceptionInfo(exception));
    }

    static void WriteInfoInternal(string message)
    {
      if (fInitialized)
      {
        try
        {
          // The timestamp goes on its own bracketed line, followed by the message on the next
          // line.
          fSW.WriteLine("[{0}]\r\n{1}", DateTime.Now.ToString("dd MMM yyyy HH:mm:ss"), message);
        }
        catch
        {
        }
      }
    }
  }
}
