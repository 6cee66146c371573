/*
 * Runs a command line program and collects what it writes. The caller fills a
 * ProcessExecutorParameters object; Execute and BinaryExecute start the program with the argument
 * string, feed StandardInput, wait for it to exit and hand back its standard output, as text or
 * as bytes. The error output, the exit code and the way the run ended are written back to the
 * same parameters object (ErrorData, ErrorLevel, Result). A program that cannot be started leaves
 * FileNotFoundErrorMessage (or the system's message) in ErrorData, so callers that treat error
 * output as a failure report it like any other client error.
 * Written from its callers (version control connections, the diff tool and server runners), who
 * name it in namespace Devart.Common; it lives here until a common part takes it.
 */
namespace Devart.Common
{
  using System;
  using System.ComponentModel;
  using System.Diagnostics;
  using System.Globalization;
  using System.IO;
  using System.Text;
  using System.Threading;

  /// <summary>
  ///   How a run of <see cref="ProcessExecutor"/> ended.
  /// </summary>
  public enum ProcessExecutorResult
  {
    /// <summary>
    ///   The program exited by itself.
    /// </summary>
    Complete = 0,

    /// <summary>
    ///   The user stopped waiting for the program (Esc key, see <see cref="ProcessExecutorParameters.ExitByEscape"/>).
    /// </summary>
    Escaped = 1,

    /// <summary>
    ///   The executor stopped the program itself because it ran longer than <see cref="ProcessExecutorParameters.TimeOut"/>.
    /// </summary>
    Cancelled = 2
  }

  /// <summary>
  ///   Input and output of one <see cref="ProcessExecutor"/> run.
  /// </summary>
  public class ProcessExecutorParameters
  {
    /// <summary>
    ///   Gets or sets the program to run: a full path, or a name looked up in PATH.
    /// </summary>
    public string Path { get; set; }

    /// <summary>
    ///   Gets or sets the argument string passed to the program.
    /// </summary>
    public string CommandStr { get; set; }

    /// <summary>
    ///   Gets or sets the working directory of the program; empty keeps the current one.
    /// </summary>
    public string WorkingDirectory { get; set; }

    /// <summary>
    ///   Gets or sets directories put in front of the PATH variable of the program.
    /// </summary>
    public string PathVariable { get; set; }

    /// <summary>
    ///   Gets or sets the encoding of <see cref="StandardInput"/>; null means the system default.
    /// </summary>
    public Encoding InputEncoding { get; set; }

    /// <summary>
    ///   Gets or sets the encoding of the program's output; null means the system default.
    /// </summary>
    public Encoding OutputEncoding { get; set; }

    /// <summary>
    ///   Gets or sets the text written to the program's standard input; null leaves the input alone.
    /// </summary>
    public string StandardInput { get; set; }

    /// <summary>
    ///   Gets or sets a value indicating whether the user may stop waiting with the Esc key.
    ///   Here the executor has no console key watch, so runs end by themselves or by <see cref="TimeOut"/>.
    /// </summary>
    public bool ExitByEscape { get; set; }

    /// <summary>
    ///   Gets or sets the longest run in seconds; 0 waits without limit.
    /// </summary>
    public int TimeOut { get; set; }

    /// <summary>
    ///   Gets or sets the message put in <see cref="ErrorData"/> when the program cannot be started.
    /// </summary>
    public string FileNotFoundErrorMessage { get; set; }

    /// <summary>
    ///   Gets how the run ended.
    /// </summary>
    public ProcessExecutorResult Result { get; set; }

    /// <summary>
    ///   Gets the error output of the program (or the reason it could not run).
    /// </summary>
    public string ErrorData { get; set; }

    /// <summary>
    ///   Gets the exit code of the program; -1 when it did not run or was stopped.
    /// </summary>
    public int ErrorLevel { get; set; }
  }

  /// <summary>
  ///   Runs command line programs.
  /// </summary>
  public static class ProcessExecutor
  {
    /// <summary>
    ///   Runs the program and returns its standard output as text.
    /// </summary>
    public static StringReader Execute(ProcessExecutorParameters parameters)
    {
      byte[] output = BinaryExecute(parameters);
      Encoding encoding = parameters.OutputEncoding ?? Encoding.Default;
      return new StringReaderEx(encoding.GetString(output));
    }

    /// <summary>
    ///   Runs the program and returns its standard output as bytes.
    /// </summary>
    public static byte[] BinaryExecute(ProcessExecutorParameters parameters)
    {
      if (parameters == null)
        throw new ArgumentNullException("parameters");

      parameters.Result = ProcessExecutorResult.Complete;
      parameters.ErrorData = string.Empty;
      parameters.ErrorLevel = -1;

      var startInfo = new ProcessStartInfo(GetProgramPath(parameters.Path), parameters.CommandStr ?? string.Empty)
      {
        UseShellExecute = false,
        CreateNoWindow = true,
        RedirectStandardOutput = true,
        RedirectStandardError = true,
        RedirectStandardInput = parameters.StandardInput != null
      };

      if (!string.IsNullOrEmpty(parameters.WorkingDirectory))
        startInfo.WorkingDirectory = parameters.WorkingDirectory;

      if (!string.IsNullOrEmpty(parameters.PathVariable))
        startInfo.EnvironmentVariables["PATH"] = parameters.PathVariable + System.IO.Path.PathSeparator + startInfo.EnvironmentVariables["PATH"];

      using (var process = new Process { StartInfo = startInfo })
      {
        try
        {
          process.Start();
        }
        catch (Win32Exception exception)
        {
          parameters.ErrorData = parameters.FileNotFoundErrorMessage ?? exception.Message;
          return new byte[0];
        }

        var output = new MemoryStream();
        var error = new MemoryStream();
        Thread outputReader = StartCopy(process.StandardOutput.BaseStream, output);
        Thread errorReader = StartCopy(process.StandardError.BaseStream, error);

        if (parameters.StandardInput != null)
        {
          try
          {
            byte[] input = (parameters.InputEncoding ?? Encoding.Default).GetBytes(parameters.StandardInput);
            process.StandardInput.BaseStream.Write(input, 0, input.Length);
            process.StandardInput.Close();
          }
          catch (IOException)
          {
            // The program exited without reading its input.
          }
        }

        bool exited = parameters.TimeOut > 0 ? process.WaitForExit(parameters.TimeOut * 1000) : process.WaitForExit(Timeout.Infinite);
        if (!exited)
        {
          try
          {
            process.Kill();
          }
          catch (InvalidOperationException)
          {
            // It exited meanwhile.
          }

          process.WaitForExit();
          parameters.Result = ProcessExecutorResult.Cancelled;
        }

        outputReader.Join();
        errorReader.Join();

        Encoding encoding = parameters.OutputEncoding ?? Encoding.Default;
        parameters.ErrorData = encoding.GetString(error.ToArray()).Trim();
        if (exited)
          parameters.ErrorLevel = process.ExitCode;
        else if (parameters.ErrorData.Length == 0)
          parameters.ErrorData = string.Format(CultureInfo.InvariantCulture, "The program did not finish in {0} seconds.", parameters.TimeOut);

        return output.ToArray();
      }
    }

    private static Thread StartCopy(Stream source, Stream target)
    {
      var thread = new Thread(() => source.CopyTo(target)) { IsBackground = true };
      thread.Start();
      return thread;
    }

    private static string GetProgramPath(string path)
    {
      // Clients are named with .exe (git.exe, svn.exe); where programs have no such suffix (Mono on
      // Linux) a name that is not an existing file runs without it.
      if (System.IO.Path.DirectorySeparatorChar == '/' && path != null
          && path.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) && !File.Exists(path))
        return path.Substring(0, path.Length - 4);

      return path;
    }
  }
}
