/*
 * The server's licence state, written from its callers: ServerService (Factory.CreateLicenseHelper,
 * LicenseInitializer, Verifier), ReviewAssistantService (Licenser.PaidLicenseChanged, LicenseHelper.LicenseInfo,
 * ServerLicense.GetUsersLimit), ServerSettings (ILicenseHelper) and TrialChecker.
 *
 * No licence key can pass here: the key that verifies a licence's signature is not in the repository, so
 * Verify accepts no licence (and LicenseInfo.Parse reads none). Without a paid licence the limits are the
 * trial's: 3 users (the client's TrialLicenseMaxUsers) while the 30-day trial runs, none but the default
 * administrator after it, and one project ("Current license allows working with one project only").
 * The trial starts when the server creates its default administrator on an empty database (TrialChecker.Check).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Devart.Common;
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.Server
{
  internal sealed class ServerLicense : ILicenseHelper
  {
    /// <summary>
    /// The users a trial allows (as the client counts them: UserHelper.TrialLicenseMaxUsers).
    /// </summary>
    private const int TrialUserCount = 3;

    private static readonly ServerLicense current = new ServerLicense();

    private LicenseInfo paidLicense;

    private ServerLicense()
    {
    }

    public static ServerLicense GetCurrent()
    {
      return current;
    }

    public event EventHandler PaidLicenseChanged;

    public LicenseInfo PaidLicense
    {
      get { return paidLicense; }
      set
      {
        if (paidLicense == value)
          return;
        paidLicense = value;
        EventHandler handler = PaidLicenseChanged;
        if (handler != null)
          handler(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// The licences the server holds: the paid one, if any.
    /// </summary>
    public IEnumerable<LicenseInfo> Licenses
    {
      get
      {
        if (paidLicense != null)
          yield return paidLicense;
      }
    }

    public int UserCount
    {
      get
      {
        if (HasValidPaidLicense())
          return paidLicense.UserCount;
        return TrialChecker.IsEvaluationMode() ? TrialUserCount : 0;
      }
    }

    public int ProjectCount
    {
      get { return HasValidPaidLicense() ? int.MaxValue : 1; }
    }

    public int GetUsersLimit()
    {
      return UserCount;
    }

    /// <summary>
    /// Checks a licence's signature for this product. The key that verifies it is not in the repository:
    /// no licence is accepted.
    /// </summary>
    public bool Verify(LicenseInfo license)
    {
      return false;
    }

    private bool HasValidPaidLicense()
    {
      return paidLicense != null && !paidLicense.IsExpired;
    }
  }

  /// <summary>
  /// The licence holder, as ReviewAssistantService's constructor names it.
  /// </summary>
  internal static class Licenser
  {
    public static ServerLicense GetInstance()
    {
      return ServerLicense.GetCurrent();
    }
  }

  /// <summary>
  /// The licence holder, as the service's operations name it.
  /// </summary>
  internal static class LicenseHelper
  {
    public static ServerLicense LicenseInfo
    {
      get { return ServerLicense.GetCurrent(); }
    }
  }

  /// <summary>
  /// Hands the licence holder to ServerSettings, which loads the licence into it.
  /// </summary>
  internal sealed class Factory
  {
    public static readonly Factory Default = new Factory();

    public ILicenseHelper CreateLicenseHelper()
    {
      return ServerLicense.GetCurrent();
    }
  }

  /// <summary>
  /// Reads the trial state when the service is created (starting the trial's checker).
  /// </summary>
  internal sealed class LicenseInitializer
  {
    public void Initialize()
    {
      TrialChecker.IsEvaluationMode();
    }
  }

  /// <summary>
  /// Checks the server's own assembly as the product checks the assemblies that call it.
  /// </summary>
  internal static class Verifier
  {
    public static bool IsValid()
    {
      return CallingAssemblyChecks.IsValidCallingAssembly(typeof(Verifier).Assembly, null);
    }
  }

  public static partial class TrialChecker
  {
    private const int TrialDays = 30;

    /// <summary>
    /// The file that holds the day the trial started, in the server's data folder.
    /// </summary>
    private static readonly string TrialStartFile = Path.Combine(ProductPaths.CommonAppDataFolder, "Trial.dat");

    public static void AddTrialChecked(EventHandler value)
    {
      AddTrialElapsedEvent(value);
    }

    /// <summary>
    /// Starts the trial when the server sets up an empty database; a trial once started keeps its start.
    /// </summary>
    public static void Check()
    {
      if (!File.Exists(TrialStartFile))
      {
        Directory.CreateDirectory(ProductPaths.CommonAppDataFolder);
        File.WriteAllText(TrialStartFile, DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
      }
    }

    /// <summary>
    /// The trial's state: its length in days in the high word, the days left in the low word.
    /// </summary>
    private sealed class LicenseData
    {
      public int GetValue()
      {
        int daysLeft = 0;
        if (File.Exists(TrialStartFile))
        {
          DateTime start = DateTime.ParseExact(File.ReadAllText(TrialStartFile).Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture);
          daysLeft = Math.Max(0, TrialDays - (int)(DateTime.Today - start).TotalDays);
        }
        return (TrialDays << 16) | daysLeft;
      }
    }
  }
}
