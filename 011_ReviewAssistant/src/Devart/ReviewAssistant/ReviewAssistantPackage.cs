/*
 * A Visual Studio async package that registers the options, reports and board tool windows plus a
 * menu resource, and loads in the background. InitializeAsync runs on the UI thread and skips all
 * setup in hidden mode. It writes a missing menu registry value, completes base initialization,
 * then creates ReviewAssistantService and sets the static IsInitialized flag. Dispose
 * uninitializes that service once. A static helper maps source-control names to a RepositoryType
 * for VCDownloadService.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

using Devart.ReviewAssistant.Common;

using Microsoft.VisualStudio.Shell;
using Microsoft.Win32;

namespace Devart.ReviewAssistant
{
  [PackageRegistration(UseManagedResourcesOnly = true, AllowsBackgroundLoading = true)]
  [InstalledProductRegistration("#110", "#112", "4.2.1033", IconResourceID = 400)]
  [ProvideToolWindow(typeof(OptionsToolWindow), Style = VsDockStyle.MDI, PositionX = 48, PositionY = 120, Width = 720, Height = 480)]
  [ProvideToolWindow(typeof(ReportsToolWindow), Style = VsDockStyle.MDI, PositionX = 48, PositionY = 120, Width = 720, Height = 480)]
  [ProvideToolWindow(typeof(BoardToolWindow), Style = VsDockStyle.Tabbed, Window = "3ae79031-e1bc-11d0-8f78-00a0c9110057", Orientation = ToolWindowOrientation.Right, PositionX = 768, PositionY = 120, Width = 256, Height = 480)]
  [ProvideMenuResource("Menus.ctmenu.10", 1)]
  [Guid("2612f0cc-a116-412b-bcb5-73a27d9ecb59")]
  [ProvideAutoLoad("{ADFC4E64-0397-11D1-9F4E-00A0C911004F}", PackageAutoLoadFlags.BackgroundLoad)]
  public sealed class ReviewAssistantPackage : AsyncPackage
  {
    /// <summary>
    /// Static, so IsInitialized can be read without a package instance; CreateServices sets it and
    /// UninitializeService clears it.
    /// </summary>
    private static bool isInitialized;
    private bool disposed;
    /// <summary>
    /// Non-null only after CreateServices succeeds; Dispose uses it to decide whether the service
    /// must be uninitialized.
    /// </summary>
    private object reviewAssistantService;

    public ReviewAssistantPackage()
    {
    }

    protected override async Task InitializeAsync(CancellationToken cancellationToken, IProgress<ServiceProgressData> progress)
    {
      // Every later step, including the registry access, base initialization and service creation,
      // runs on the UI thread.
      await this.JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);
      try
      {
        // Returning here skips registration and service creation, so IsInitialized stays false in
        // hidden mode.
        if (VsUtils.IsHiddenMode(this))
          return;
        string regRoot = VsUtils.GetVsSettingsRegistryKey();
        // The registry is written only when the settings root is known and the menu value is
        // missing or empty, so a normal startup leaves it alone.
        if (!string.IsNullOrEmpty(regRoot) && !IsPackageRegistered(regRoot))
            RegisterPackage(regRoot);
        Trace.WriteLine(string.Format(CultureInfo.CurrentCulture, ResourceStringLoader.DecodeString(-128137825), ToString()));
        await base.InitializeAsync(cancellationToken, progress);
        // Service creation follows base initialization. Any exception in these steps is reported
        // and swallowed, and IsInitialized stays false if the failure comes before CreateServices
        // finishes.
        CreateServices();
      }
      catch (Exception ex)
      {
        VsOperationFailedProvider.HandleException(ex);
      }
    }

    public static bool IsInitialized => isInitialized;

    public static void AssociateRepositoryFile(string sourceControl, string filePath, string repositoryFilePath, string revisionId)
    {
      // Names are tested in order with case-sensitive ordinal equality: two different pairs map to
      // TFS, one pair to Git, one name to Mercurial and one pair to SVN. Any other value,
      // including null, yields Unknown.
      VCDownloadService.Instance.AssociateRepositoryFile(
        sourceControl == ResourceStringLoader.DecodeString(-128137861) || sourceControl == ResourceStringLoader.DecodeString(-128137871) ? RepositoryType.TFS :
        sourceControl == ResourceStringLoader.DecodeString(-128137889) || sourceControl == ResourceStringLoader.DecodeString(-128137900) ? RepositoryType.Git :
        sourceControl == ResourceStringLoader.DecodeString(-128137915) ? RepositoryType.Mercurial :
        sourceControl == ResourceStringLoader.DecodeString(-128137797) || sourceControl == ResourceStringLoader.DecodeString(-128137807) ? RepositoryType.TFS :
        sourceControl == ResourceStringLoader.DecodeString(-128137953) || sourceControl == ResourceStringLoader.DecodeString(-128137964) ? RepositoryType.SVN : RepositoryType.Unknown, 
        filePath, repositoryFilePath, revisionId);
    }

    /// <summary>
    /// Returns null either when the lookup throws, after reporting the error with TService's name,
    /// or when the service object is not a TService.
    /// </summary>
    public TService GetService<SService, TService>() where TService : class
    {
      try
      {
        return base.GetService(typeof(SService)) as TService;
      }
      catch (Exception ex)
      {
        VsOperationFailedProvider.HandleException(ex, string.Format(ResourceStringLoader.DecodeString(-128137977), typeof(TService).Name));
      }
      return null;
    }

    protected override void Dispose(bool disposing)
    {
      // The flag makes repeated Dispose calls no-ops. The base package is disposed before the
      // service is uninitialized.
      if (disposed)
        return;
      disposed = true;
      base.Dispose(disposing);
      if (reviewAssistantService != null)
      {
        UninitializeService();
        reviewAssistantService = null;
      }
    }

    /// <summary>
    /// The attributes keep this call in its own method: it is neither inlined into Dispose nor
    /// optimized.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
    private static void UninitializeService()
    {
      ReviewAssistantService.Uninitialize();
      isInitialized = false;
    }

    private bool IsPackageRegistered(string regRoot)
    {
      // Registered means a non-empty string value exists under the same formatted key that
      // RegisterPackage writes.
      return !string.IsNullOrEmpty(Registry.GetValue(string.Format(ResourceStringLoader.DecodeString(-128137935), regRoot), ResourceStringLoader.DecodeString(-128138009), null) as string);
    }

    private void RegisterPackage(string regRoot)
    {
      string menusPath = string.Format(ResourceStringLoader.DecodeString(-128137935), regRoot);
      // If the install path cannot be read, nothing is written, and the check repeats on the next
      // initialization.
      string installPath = Registry.GetValue(string.Format(ResourceStringLoader.DecodeString(-128138053), regRoot), ResourceStringLoader.DecodeString(-128138154), null) as string;
      if (string.IsNullOrEmpty(installPath))
        return;
      // The stored value is the install path joined with a decoded file name.
      string menusDllPath = Path.Combine(installPath, ResourceStringLoader.DecodeString(-128138169));
      Registry.SetValue(menusPath, ResourceStringLoader.DecodeString(-128138009), menusDllPath);
    }

    private void CreateServices()
    {
      reviewAssistantService = new ReviewAssistantService(this);
      isInitialized = true;
    }
  }
}
