/*
 * Holds paths to version control tools plus a cache of logon info keyed by repository, as a model
 * that reports changes through OnChange. Each path setter trims the value and stores it between
 * BeginUpdate and EndUpdate. The cache is exposed to XML serialization through an adapter created
 * from the dictionary in the constructor. Lookups fall back to matching by host prefix, and
 * AssignInternal copies every path and cache entry from another instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.VersionControl;

namespace Devart.ReviewAssistant.Store
{
  public class VersionControlOptions : ModelBase<VersionControlOptions>
  {
    private readonly Dictionary<RepositoryInfo, VCLogOnInfo> logins = new Dictionary<RepositoryInfo, VCLogOnInfo>();

    private readonly DictionarySerializationAdapter<RepositoryInfo, VCLogOnInfo> logins_sa;
    private string mercurialPath;
    private string subversionPath;
    private string gitPath;
    private string perforcePath;
    public VersionControlOptions() { logins_sa = DictionarySerializationAdapter.From(logins); }

    [XmlArray("Logins"), XmlArrayItem("Login"), EditorBrowsable(EditorBrowsableState.Never)]
    public DictionarySerializationAdapter<RepositoryInfo, VCLogOnInfo> LoginsSerializationAdapter { get { return logins_sa; } }

    public string SubversionPath
    {
      get { return subversionPath; }
      set
      {
        // The comparison happens before trimming, so with " a" given while "a" is stored, the
        // check passes and OnChange is still raised although the stored text ends up unchanged.
        if (subversionPath != value)
        {
          BeginUpdate();
          // The finally block keeps BeginUpdate and EndUpdate paired even if OnChange throws.
          try
          {
            if (value != null) value = value.Trim();
            subversionPath = value;
            OnChange();
          }
          finally
          {
            EndUpdate();
          }
        }
      }
    }

    public string MercurialPath
    {
      get { return mercurialPath; }
      set
      {
        if (mercurialPath != value)
        {
          BeginUpdate();
          try
          {
            if (value != null) value = value.Trim();
            mercurialPath = value;
            OnChange();
          }
          finally
          {
            EndUpdate();
          }
        }
      }
    }

    public string PerforcePath
    {
      get { return perforcePath; }
      set
      {
        if (perforcePath != value)
        {
          BeginUpdate();
          try
          {
            if (value != null) value = value.Trim();
            perforcePath = value;
            OnChange();
          }
          finally
          {
            EndUpdate();
          }
        }
      }
    }

    public string GitPath
    {
      get { return gitPath; }
      set
      {
        if (gitPath != value)
        {
          BeginUpdate();
          try
          {
            if (value != null) value = value.Trim();
            gitPath = value;
            OnChange();
          }
          finally
          {
            EndUpdate();
          }
        }
      }
    }

    /// <summary>
    /// True once any logon has been cached, even for another repository type.
    /// </summary>
    public bool AreLoginsStored { get { return logins.Count > 0; } }

    /// <summary>
    /// Tries the exact key first; otherwise scans entries of the same Type, comparing lower-cased,
    /// trimmed hosts. An identical host wins at once, else the entry with the best prefix score is
    /// kept; returns null when nothing shares a first character.
    /// </summary>
    public VCLogOnInfo GetLoginInfoFromCache(RepositoryInfo repositoryInfo)
    {
      VCLogOnInfo loginInfo = null;
      logins.TryGetValue(repositoryInfo, out loginInfo);
      if (loginInfo == null)
      {
        int bestMatch = 0;
        string repoHost = repositoryInfo.Host == null ? string.Empty : repositoryInfo.Host.ToLower().Trim();
        foreach (var item in logins)
        { // Try to find similar match if there is no exact match:
          if (item.Key.Type == repositoryInfo.Type)
          {
            var h = item.Key.Host == null ? string.Empty : item.Key.Host.ToLower().Trim();
            if (h == repoHost)
            {
              loginInfo = item.Value;
              break;
            }
            else
            {
              int k;
              for (k = 0; k < h.Length && k < repoHost.Length; k++)
              {
                if (h[k] != repoHost[k]) break;
              }
              // Scores the shared prefix against both lengths with integer division: hosts of
              // lengths 10 and 8 sharing 4 characters give 5 * 2000 / 20 = 500.
              int match = (k + 1) * 2000 / (h.Length + repoHost.Length + 2);
              // The strict comparison keeps the earlier entry on equal scores.
              if (k > 0 && match > bestMatch)
              {
                bestMatch = match;
                loginInfo = item.Value;
              }
            }
          }
        }
      }
      // Callers get a clone, not the cached object itself.
      if (loginInfo != null) loginInfo = (VCLogOnInfo)loginInfo.Clone();
      return loginInfo;
    }

    public void PutLoginInfoToCache(RepositoryInfo repositoryInfo, VCLogOnInfo loginInfo)
    {
      // Only the key is cloned; the indexer replaces any existing entry for an equal key.
      logins[(RepositoryInfo)repositoryInfo.Clone()] = loginInfo;
      OnChange();
    }

    public void ClearCache()
    {
      logins.Clear();
      OnChange();
    }

    /// <summary>
    /// Paths go through the setters so they are trimmed; cache entries are copied with the same key
    /// and value objects as the source.
    /// </summary>
    protected override void AssignInternal(VersionControlOptions obj)
    {
      MercurialPath = obj.MercurialPath;
      SubversionPath = obj.SubversionPath;
      GitPath = obj.GitPath;
      PerforcePath = obj.PerforcePath;

      logins.Clear();
      foreach (var l in obj.logins)
      {
        logins.Add(l.Key, l.Value);
      }
    }
  }
}
