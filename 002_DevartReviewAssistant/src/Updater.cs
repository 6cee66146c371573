/*
 * Checks in the background whether a newer product release exists and shows the result in dialogs.
 * CheckUpdate decides whether a check may start: automatic checks run once per session, only when
 * enabled, and only more than a day after the last check. It then starts a background thread with
 * an UpdateRequest. CheckUpdateImpl asks the update service for a regular release and then for a
 * beta one. ExecuteInMainThread hands the outcome to SafeInvoker, and that callback clears the
 * checking flag, so only one check runs at a time.
 */
using System;
using System.Net;
using System.Threading;
using System.Windows;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Store;
using Devart.ReviewAssistant.View;

namespace Devart.ReviewAssistant
{
  public static class Updater
  {
    #region Static Fields

    /// <summary>
    /// Set by the first call of either overload and never cleared, so once any check has been
    /// requested, later automatic calls return at once.
    /// </summary>
    private static bool _checkResult;

    #endregion

    #region Static Properties

    /// <summary>
    /// True from the moment a check thread starts until the result callback finishes; CheckUpdate
    /// does nothing while it is true.
    /// </summary>
    private static bool _isChecking;

    public static bool IsChecking
    {
      get { return _isChecking; }
    }

    private static void SetIsChecking(bool value)
    {
      _isChecking = value;
    }

    private static DateTime LastUpdateCheck
    {
      get { return ReviewAssistantOptions.Instance.GeneralOptions.LastUpdateCheck; }
      set { ReviewAssistantOptions.Instance.GeneralOptions.LastUpdateCheck = value; }
    }

    #endregion

    #region Static Methods

    public static void CheckUpdate()
    {
      CheckUpdate(false);
    }

    public static void CheckUpdate(bool manual)
    {
      try
      {
        if (!manual)
        {
          if (_checkResult)
            return;

          _checkResult = true;

          if (!ReviewAssistantOptions.Instance.GeneralOptions.AutoUpdateCheck)
            return;

          // A last check 20 hours ago gives about 0.83 days and is skipped; 25 hours gives about
          // 1.04 and proceeds.
          if ((DateTime.Now - LastUpdateCheck).TotalDays <= 1)
            return;
        }
        else
          _checkResult = true;

        if (IsChecking)
          return;

        var thread = new Thread(CheckUpdateImpl);
        thread.Name = "Update check thread";
        thread.IsBackground = true;

        var state = new UpdateRequest();
        state.SetProductInfo(ProductInfo.Instance);
        state.SetIsManual(manual);
        thread.Start(state);

        SetIsChecking(true);
      }
      catch (Exception exception)
      {
        GlobalServiceProvider.GetService<IOperationFailedProvider>().HandleException(exception);
      }
    }

    private class UpdateRequest
    {
      private ProductInfo _productInfo;
      private bool _isManual;

      public ProductInfo GetProductInfo()
      {
        return _productInfo;
      }

      public void SetProductInfo(ProductInfo value)
      {
        _productInfo = value;
      }

      public bool GetIsManual()
      {
        return _isManual;
      }

      public void SetIsManual(bool value)
      {
        _isManual = value;
      }
    }

    private static void CheckUpdateImpl(object stateAsObject)
    {
      var state = stateAsObject as UpdateRequest;

      try
      {
        if (state == null || state.GetProductInfo() == null)
          throw new ArgumentException("State is not defined");

        // The beta channel is queried only when the regular one offers nothing newer, and beta
        // records which channel matched.
        bool beta = false;
        Version currentVersion = IsNewVersionAvailable(state, beta, state.GetProductInfo().ProductVersion);
        
        if (currentVersion == null)
        {
          beta = true;
          currentVersion = IsNewVersionAvailable(state, beta, state.GetProductInfo().ProductVersion);
        }

        // A found update is reported with isManual true, so an automatic check shows a dialog only
        // when something newer exists.
        if (currentVersion != null)
          ExecuteInMainThread(currentVersion, beta, true, null);
        else
          if (state.GetIsManual())
            ExecuteInMainThread(null, false, true, null);
          else
            ExecuteInMainThread(null, false, false, null);
      }
      catch (Exception exception)
      {
        ExecuteInMainThread(null, false, state != null && state.GetIsManual(), exception);
      }
    }

    /// <summary>
    /// Returns the parsed version only when it is greater than productVersion, and null otherwise
    /// or for an empty reply; DownloadString errors propagate to CheckUpdateImpl's catch.
    /// </summary>
    private static Version IsNewVersionAvailable(UpdateRequest state, bool beta, Version productVersion)
    {
      string link = "";
      LicenseType currentValue;
      object obj = RegistryHelper.LoadUserValue(ProductPaths.RegistryKey, "CurrentValue");
      // A missing or non-integer registry value is treated as a subscription license.
      if (obj is int)
        currentValue = (LicenseType) ((int) obj);
      else
        currentValue = LicenseType.Subscription;
      if (currentValue == LicenseType.Subscription)
        link += "&CL=1";
      
      IResourceManager resourceManager = GlobalServiceProvider.GetService<IResourceManager>();
      string environment = null;
      // This runs on the check thread, so the edition is read synchronously through the
      // application dispatcher; without a resource manager the edition parameter is left out.
      if (resourceManager != null)
        Application.Current.Dispatcher.Invoke(new Action(() => environment = resourceManager.GetEnvironmentEdition()));
        
      if (string.Equals(environment, "VisualStudio", StringComparison.InvariantCultureIgnoreCase))
      {
        if (!string.IsNullOrEmpty(link))
          link += "&";
        link += "EV=" + "VisualStudio";
      }
      var stringURL = String.Format("http://fs1.devart.com/datafiles/{0}{1}{2}&TR={3}&{4}{5}&L={6}{7}",
        0, state.GetProductInfo().SiteCode,
        beta ? 1 : 0,
        "&PR=" + "DevartReviewAssistant",
        currentValue == LicenseType.Trial ? 1 : 0,
        state.GetProductInfo().ProductVersion.ToString(),
        state.GetProductInfo().ProductID, !string.IsNullOrEmpty(link) ? "&" + link : string.Empty);
      var str = string.Empty;
      using(var client = new WebClient())
      {
        str = client.DownloadString(stringURL);
      }
      Version result = null;
      if(!string.IsNullOrEmpty(str))
      {
        result = ParseUpdaterResult(str);
      }
      return result == null || result > productVersion ? result : null;
    }

    /// <summary>
    /// Needs at least two ';'-separated items, each with a two-character prefix: the number after
    /// the first prefix must be 0, and the text after the second is parsed as the version. For
    /// example "ab0;cd2.1.0" gives 2.1.0, while a first number of 1 or an unparseable version gives
    /// null. A first item shorter than two characters throws past the FormatException handler.
    /// </summary>
    private static Version ParseUpdaterResult(string source)
    {
      string[] items = source.Split(';');
      if (items.Length >= 2)
      {
        int parsedFirstValue = -1;
        try
        {
          parsedFirstValue = Convert.ToInt32(items[0].Substring(2));
        }
        catch (FormatException) {}
        if (parsedFirstValue == 0)
        {
          string parsedText = items[1];
          try
          {
            return Version.Parse(parsedText.Substring(2));
          }
          catch{}
        }
      }
      return null;
    }

    /// <summary>
    /// The callback clears IsChecking in its finally block, even on the early return when there is
    /// no main window; that return also leaves LastUpdateCheck unchanged.
    /// </summary>
    private static void ExecuteInMainThread(Version updateVersion, bool updateBeta, bool isManual, Exception exception)
    {
      SafeInvoker.Invoke(
        new Action<UpdateResult>(
          updaterData =>
            {
              try
              {
                if (Application.Current.MainWindow == null)
                  return;

                // Stamped before the error handling, so failed checks also count toward the
                // one-day limit.
                LastUpdateCheck = DateTime.Now;

                // Network failures are shown only for manual checks; any other exception goes to
                // the shared failure handler even for automatic ones.
                if (exception != null)
                {
                  if (exception is WebException)
                  {
                    if (isManual)
                      DialogHelper.
                        ShowDialog(new UpdaterWindow(exception.Message), false);
                  }
                  else
                  {
                    GlobalServiceProvider.GetService<IOperationFailedProvider>().HandleException(exception);
                  }
                  return;
                }

                if (isManual)
                {
                  if (updaterData.GetVersion() == null)
                  {
                    DialogHelper.ShowDialog(new UpdaterWindow(), false);
                    return;
                  }

                  bool? dialogResult =
                    DialogHelper.
                    ShowDialog(new UpdaterWindow(updaterData.GetVersion(), updaterData.GetIsFallbackCheck()), false);

                  // A true dialog result opens the product download page; the beta flag tells the
                  // window which channel matched.
                  if (dialogResult.HasValue && dialogResult.Value)
                    MiscUtils.OpenLink(ProductInfo.Instance.DownloadPage);
                }
              }
              finally
              {
                SetIsChecking(false);
              }
            }),
        new UpdateResult(updateVersion, updateBeta, isManual, exception));
    }

    private class UpdateResult
    {
      private Version _version;
      private bool _isFallbackCheck;
      private bool _isManualCheck;
      private Exception _error;

      public UpdateResult(Version updateVersion, bool updateBeta, bool isManual, Exception exception)
      {
        _version = updateVersion;
        _isFallbackCheck = updateBeta;
        _isManualCheck = isManual;
        _error = exception;
      }

      public Version GetVersion()
      {
        return _version;
      }

      public bool GetIsFallbackCheck()
      {
        return _isFallbackCheck;
      }

      public bool GetIsManualCheck()
      {
        return _isManualCheck;
      }

      public Exception GetError()
      {
        return _error;
      }
    }

    #endregion
  }
}
