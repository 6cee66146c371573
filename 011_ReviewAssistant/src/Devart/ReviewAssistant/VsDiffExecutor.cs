using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Store;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace Devart.ReviewAssistant
{
  // Opens comparison tool

  /// <summary>
  /// Executes diff, using Visual Studio code compare, Code Compare, or third-party diff executor.
  /// </summary>
  public   class VsDiffExecutor : IDiffExecutor
  {
    private static VsDiffExecutor _instance;

    private VsDiffExecutor()
    {
    }

    /// <summary>
    /// Gets instance of this class.
    /// </summary>
    public static VsDiffExecutor Instance
    {
      get
      {
        if (_instance == null)
        {
          _instance = new VsDiffExecutor();
        }

        return _instance;
      }
    }

    // Options, used to close diff window frames
    private const uint DiffFrameCloseOptions = 0x10100u;

    // Stores internal diff window frames
    private static readonly WeakRefValuesDictionary<string, IVsWindowFrame> _diffWindows = new WeakRefValuesDictionary<string, IVsWindowFrame>();
    // Code Compare VS IPC id
    private static Guid _ccVsIpcPackageId = new Guid("{966A44B8-B41E-48CA-9BE8-6DC1F8F515DA}");

    // Stores opened files pair: original + modified to close them, when comparison is unmodified
    private static List<OpenComparison> _openedComparisonFiles = new List<OpenComparison>();

    /// <summary>
    /// Gets comparison association object for VS-embedded comparision window frame.
    /// </summary>
    /// <param name="comparedFile">File, which associated with comparison frame object.</param>
    /// <returns>Instance of <see cref="IVsWindowFrame"/> interface, which hold associated comparison window frame.</returns>
    /// <remarks>Can return <b>null</b> object, if comparison window is invisible.</remarks>
    public static IVsWindowFrame GetInternalDiffFrame(string comparedFile)
    {
      comparedFile = PathHelper.GetCanonicalFilePath(comparedFile, true);

      var window = _diffWindows.GetValue(comparedFile);
      if (window != null && window.IsVisible() != 0)
      {
        window = null;
      }

      return window;
    }

    /// <summary>
    /// Closes unmodified comparisons.
    /// </summary>
    public void CloseUnmodifiedComparisons()
    {
      // NOTE: will remove here old file pairs

      List<OpenComparison> oldFilesToRemove = new List<OpenComparison>();

      // NOTE: will close only second opened document. First opened file is opened as part of the solution or
      // as standalone document. VS diff window contains copy of this file. Thus we have to close only VS diff windows

      foreach (var key in _diffWindows.GetAllKeys())
      {
        var window = _diffWindows.GetValue(key);
        if (window != null)
        {
          window.CloseFrame(DiffFrameCloseOptions);
          _diffWindows.Remove(key);
        }
      }

      foreach (OpenComparison compareSubject in _openedComparisonFiles)
      {
        var mainDocumentFrame = VsDocumentUtils.GetDocumentFrame(compareSubject.GetRightPath());
        var documentFrame = mainDocumentFrame ?? VsDocumentUtils.GetDocumentFrame(compareSubject.GetLeftPath());

        if (documentFrame != null && VsDocumentUtils.IsCodeCompareParentFrame(documentFrame) &&
          IsUnmodifiedDiffParentFrame(VsDocumentUtils.GetDocumentParentFrame(documentFrame)))
        {
          documentFrame.CloseFrame(DiffFrameCloseOptions);
          oldFilesToRemove.Add(compareSubject);
        }
      }

      _openedComparisonFiles.RemoveAll((item) =>
      {
        return oldFilesToRemove.Contains(item);
      });
    }

    // Is document frame diff area. Modified diff has "IsDirty" == "True" property.
    private static bool IsUnmodifiedDiffParentFrame(IVsWindowFrame windowFrame)
    {
      var windowFrameType = windowFrame.GetType();
      var isDirtyProperty = windowFrameType.GetProperty(Constants.WindowsFrameIsDirtyProperty);

      bool isDirty = false;
      if (isDirtyProperty == null)
      {
        return false;
      }

      var value = isDirtyProperty.GetValue(windowFrame, null);
      return value != null && (bool.TryParse(value.ToString(), out isDirty)) && (!isDirty);
    }

    /// <summary>
    /// Shows diff of two files.
    /// </summary>
    /// <param name="diffTitle">Base title.</param>
    /// <param name="baseFile">Base file to compare.</param>
    /// <param name="file">New, changed file to compare.</param>
    public void ShowDiff(string diffTitle, RepositoryFileInfo baseFile, RepositoryFileInfo file)
    {
      DiffToolOptions diffToolOptions = ReviewAssistantOptions.Instance.DiffToolOptions;
      DiffToolOptions.ComparerType comparerType = diffToolOptions.ComparisonType;
      bool useInternalComparer = comparerType == DiffToolOptions.ComparerType.CodeCompare && VsDocumentUtils.GetVSVersion() >= 17; // 17 : VS 2022
      if (comparerType == DiffToolOptions.ComparerType.Internal || useInternalComparer)
      {
        if (VsDocumentUtils.GetVSVersion() > 10)
        {
          CompareFiles(diffTitle, baseFile, file);
        }
        else
        {
          // For old VS use git diff:
          string path = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), "modules/git/cmd/git.exe");
          string args = string.Format("diff-tree -M -p {0} {1}", CommandLineHelper.GetQuotedPath(baseFile.FilePath), CommandLineHelper.GetQuotedPath(file.FilePath));
          Execute(path, args);
        }
      }
      else
      {
        bool ccVsIpcInstalled = IsCodeCompareVsIpcInstalled();
        string ccInstallDirectory = InstallInfoHelper.CodeCompareInstallLocation;

        // Determine compare executor params
        string path = null;
        string args = null;

        if (comparerType != DiffToolOptions.ComparerType.CodeCompare)
        {
          // Use third-party diff executor
          path = diffToolOptions.ThirdPartyComparisonCommand;
          args = (diffToolOptions.ThirdPartyComparisonArgs ?? string.Empty).Trim();
          if (args.Length == 0)
          {
            args = Constants.DefaultComparerParameters;
          }
          else
          {
            // This fix is for sync with CC ComparePaths command behavior
            args = args.Replace("{ORIGINAL}", "#_ORIGINAL_#").Replace("{MODIFIED}", "#_MODIFIED_#");
          }
          args = args.Replace(Constants.ComparerTitleBaseFileToken, Constants.CodeComparerTitleBaseFileToken);
          args = args.Replace(Constants.ComparerBaseFilePathToken, Constants.CodeComparerBaseFilePathToken);
          args = args.Replace(Constants.ComparerTitleNewFileToken, Constants.CodeComparerTitleNewFileToken);
          args = args.Replace(Constants.ComparerNewFilePathToken, Constants.CodeComparerNewFilePathToken);
        }
        else if (!string.IsNullOrEmpty(ccInstallDirectory))
        {
          // Use Code Compare as diff executor
          if (ccVsIpcInstalled && !IsVsIpcLoaded())
          {
            LoadVsIpc();
          }

          path = Path.Combine(ccInstallDirectory, "CodeCompare.exe");
          args = "{0} {1} " + (ccVsIpcInstalled ? "/vsIpc e9121810-f690-47fe-9cfe-d0d4ed2f0e77" : "/closesession");
        }
        if (!string.IsNullOrEmpty(path))
        {
          args = string.Format(args,
            CommandLineHelper.GetQuotedPath(baseFile.FilePath),
            CommandLineHelper.GetQuotedPath(file.FilePath),
            CommandLineHelper.GetQuotedParam(baseFile.Title),
            CommandLineHelper.GetQuotedParam(file.Title));
          if (baseFile.LineIndex >= 0)
          {
            args += " /leftline" + (baseFile.LineIndex + 1).ToString();
          }

          if (file.LineIndex >= 0)
          {
            args += " /rightline" + (file.LineIndex + 1).ToString();
          }

          if (file.NoActivate || baseFile.NoActivate)
          {
            args = args + " /noactivate";
          }
          Execute(path, args);

          if (ccVsIpcInstalled && comparerType == DiffToolOptions.ComparerType.CodeCompare)
          {
            var comparison = new OpenComparison();
            comparison.SetLeftPath(PathHelper.GetCanonicalFilePath(baseFile.FilePath, true));
            comparison.SetRightPath(PathHelper.GetCanonicalFilePath(file.FilePath, true));
            _openedComparisonFiles.Add(comparison);
          }
        }
      }

      var handler = DiffShown;
      if (handler != null)
      {
        handler(this, ParamEventArgs.From(baseFile, file));
      }
    }

    /// <summary>
    /// Determines whether CodeCompare VS IPC installed.
    /// </summary>
    /// <returns>True if CodeCompare VS IPC installed; otherwise, false.</returns>
    public bool IsCodeCompareVsIpcInstalled()
    {
      IVsShell shell = ServiceProvider.GlobalProvider.GetService(typeof(SVsShell)) as IVsShell;
      if (shell != null)
      {
        int isInstalled;
        shell.IsPackageInstalled(ref _ccVsIpcPackageId, out isInstalled);
        return isInstalled == 1;
      }
      return false;
    }

    /// <summary>
    /// Gets the event that is emitted after comparing two files.
    /// </summary>
    public event ParamEventHandler<RepositoryFileInfo, RepositoryFileInfo> DiffShown;

    // Comparing two files in VS editor
    private static void CompareFiles(string diffTitle, RepositoryFileInfo baseFile, RepositoryFileInfo file)
    {
      string caption = string.Format(Properties.Resources.CodeComparisonWindowCaption, baseFile.Title, file.Title);

      List<string> comparedFiles = new List<string>(2);
      foreach (RepositoryFileInfo fileInfo in new[] { baseFile, file })
      {
        if (File.Exists(fileInfo.FilePath))
        {
          comparedFiles.Add(PathHelper.GetCanonicalFilePath(fileInfo.FilePath, true));
        }
        else
        {
          fileInfo.FilePath = Path.GetTempFileName();
          fileInfo.Title = Properties.Resources.EmptyFileTitle;
        }
      }

      ISet<uint> docCookiesBeforeOpen = VsDocumentUtils.GetOpenedDocumentCoockies();

      ExecuteCompareCommand(baseFile.FilePath, file.FilePath, diffTitle, caption, baseFile.Title, file.Title);

      ISet<uint> actualCookies = VsDocumentUtils.GetOpenedDocumentCoockies();
      actualCookies.ExceptWith(docCookiesBeforeOpen);

      // Search diff window
      foreach (uint fileCookie in actualCookies)
      {
        IVsWindowFrame frame = VsDocumentUtils.GetFrameByCoockie(fileCookie);
        if (frame != null && VsDocumentUtils.GetDocumentToolTip(frame) == caption)
        {
          foreach (string fileName in comparedFiles)
          {
            _diffWindows.Add(fileName, frame);
          }

          break;
        }
      }
    }

    private static void ExecuteCompareCommand(string leftFile, string rightFile, string leftLabel, string result, string leftLabelEsc, string rightLabelEsc)
    {
      object[] OleArgs = new object[]
      {
                leftFile, //const wchar_t* Left
                rightFile, //const wchar_t* Right
                PathHelper.EscapeCurlyBraces(leftLabel), //const wchar_t* LeftLabel;
                PathHelper.EscapeCurlyBraces(result), //const wchar_t* Result
                leftLabelEsc, //const wchar_t* LeftLabelEsc
                rightLabelEsc, //const wchar_t* RightLabelEsc
                null, //const wchar_t* LeftLabelEscWT,
                null, //const wchar_t* RightLabelEscWT,
                50u // __VSDIFFSERVICEOPTIONS: DetectBinaryFiles | LeftFileIsTemporary | RightFileIsTemporary
            };

      Guid diffPackageGuid = typeof(SVsDifferenceService).GUID;

      object package = ServiceProvider.GlobalProvider.GetService(diffPackageGuid);
      typeof(IVsDifferenceService).GetMethod("OpenComparisonWindow2").Invoke(package, OleArgs);
    }

    // Executes third-party diff utility
    private static void Execute(string path, string args)
    {
      string localPath = path;
      string localArgs = args;

      Thread thread = new Thread(() =>
      {
        ProcessExecutorParameters executionParams = new ProcessExecutorParameters
        {
          Path = localPath,
          CommandStr = localArgs,
          ExitByEscape = true
        };

        ProcessExecutor.Execute(executionParams);

        Action<string> errorInvoker = (error) => ErrorHelper.ShowError(error);

        if (!string.IsNullOrEmpty(executionParams.ErrorData))
        {
          SafeInvoker.Invoke(errorInvoker, executionParams.ErrorData);
        }
      });

      thread.Start();
    }

    // Checks whether Code Compare VS IPC is already loaded
    private static bool IsVsIpcLoaded()
    {
      var shell = ServiceProvider.GlobalProvider.GetService(typeof(SVsShell)) as IVsShell;
      if (shell != null)
      {
        IVsPackage package;
        shell.IsPackageLoaded(ref _ccVsIpcPackageId, out package);
        return package != null;
      }

      return false;
    }

    // Loads Code Compare IPC
    private void LoadVsIpc()
    {
      var shell = ServiceProvider.GlobalProvider.GetService(typeof(SVsShell)) as IVsShell;
      if (shell != null)
      {
        IVsPackage package;
        shell.LoadPackage(ref _ccVsIpcPackageId, out package);
      }
    }

    // Stores pair of files, opened for comparison
    private sealed class OpenComparison
    {
      private string _rightPath;
      private string _leftPath;

      public string GetRightPath()
      {
        return _rightPath;
      }

      public void SetRightPath(string path)
      {
        _rightPath = path;
      }

      public string GetLeftPath()
      {
        return _leftPath;
      }

      public void SetLeftPath(string path)
      {
        _leftPath = path;
      }
    }
  }
}
