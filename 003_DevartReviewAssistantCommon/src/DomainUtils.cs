/*
 * Finds the Active Directory domains this machine can reach and searches them for users. It starts
 * from the current forest and from forests trusted inbound or both ways. It then walks their
 * domains, child domains and external inbound or two-way trusts, and builds a tree of
 * DomainDirectoryUnit objects under an empty root. The tree and its flat list are cached in static
 * fields, built under Padlock, and nothing in this class resets them. CheckDomain, FindUser,
 * FindUsersBySid and GetDomainUsers walk AllUnits and run one LDAP DirectorySearcher per unit,
 * using filters made from Strings templates and escaped input. SafeCall swallows directory, COM
 * and authentication failures, so an unreachable domain gives null or an empty result instead of
 * an exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices.Protocols;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Authentication;
using System.Security.Principal;
using Devart.Common;
using System.IO;
using Microsoft.Win32;

namespace Devart.ReviewAssistant.Common {
  /// <summary>
  /// Directory lookup errors, which can be thrown from the class, are silenced.
  /// </summary>
  public static class DomainUtils {
    /// <summary>
    /// Flat list of every discovered unit; it stays null until PrepareRootUnit first runs.
    /// </summary>
    static List<DomainDirectoryUnit> FAllUnits;
    /// <summary>
    /// Upper-cased distinguished names of units already added, so ScanDomain adds a domain reached
    /// twice only once and stops when trusts point back at each other.
    /// </summary>
    static HashSet<String> FAllUnitsNames = new HashSet<String>();
    /// <summary>
    /// Guards the one-time lazy setup of the current unit and the root tree.
    /// </summary>
    static object Padlock = new object();

    /// <summary>
    /// Contains all available domain (directory) units.
    /// </summary>
    public static IEnumerable<DomainDirectoryUnit> AllUnits {
      // This is an iterator, so nothing runs until the caller enumerates it; the first MoveNext
      // resolves the current domain and may start full discovery.
      get {
        var currentUnit = CurrentUnit;
        if (currentUnit != null) {
          // Current domain goes first.
          yield return currentUnit;
        }
        // The lock covers only the one-time discovery; the list is then read after the lock is
        // released.
        lock (Padlock) {
          PrepareRootUnit();
        }
        // Returns the rest of the units (if any), skipping the equal one.
        foreach (var unit in FAllUnits) {
          // CurrentUnit is a separate instance from the same domain's entry in FAllUnits, so
          // duplicates are dropped by an ordinal, case-sensitive string comparison of
          // distinguished names.
          if (currentUnit == null || currentUnit.DistinguishedName != unit.DistinguishedName)  {
            yield return unit;
          }
        }
        yield break;
      }
    }

    /// <summary>
    /// Stays null when the current domain can't be resolved, for example on a machine not joined to
    /// a domain.
    /// </summary>
    static DomainDirectoryUnit FCurrentUnit;

    static bool FHasComputedCurrentUnit;

    /// <summary>
    /// Contains the current user's domain unit.
    /// </summary>
    public static DomainDirectoryUnit CurrentUnit {
      get {
        lock (Padlock) {
          if (!FHasComputedCurrentUnit) {
            // The flag is set before the lookup, so a failed or absent domain is cached as null
            // and is not retried on later reads.
            FHasComputedCurrentUnit = true;
            Domain currentDomain = null;
            SafeCall(() => {
              currentDomain = Domain.GetCurrentDomain();
            });
            // Returns an empty string for a null domain, so the check below covers both a failed
            // lookup and a missing distinguishedName.
            var currentDomainLdap = GetDistinguishedName(currentDomain);
            if (currentDomain != null && !String.IsNullOrEmpty(currentDomain.Name) && !String.IsNullOrEmpty(currentDomainLdap)) {
              // Created without a parent, so it is not part of the root tree built by
              // PrepareRootUnit.
              FCurrentUnit = new DomainDirectoryUnit(null, currentDomain.Name, currentDomainLdap);
            }
          }
          return FCurrentUnit;
        }
      }
    }

    /// <summary>
    /// Placeholder with an empty name and distinguished name; its Children hold the top-level
    /// domains that ScanDomain found.
    /// </summary>
    static DomainDirectoryUnit FRootUnit;

    /// <summary>
    /// Contains the root domain unit.
    /// </summary>
    public static DomainDirectoryUnit RootUnit {
      get {
        lock (Padlock) {
          // The first read triggers full forest and trust discovery, which can be slow and runs
          // while the lock is held.
          PrepareRootUnit();
          return FRootUnit;
        }
      }
    }

    /// <summary>
    /// Null until the first read, then holds the cached answer.
    /// </summary>
    static bool? FHasComputerDomain;

    /// <summary>
    /// Determines whether computer has own domain.
    /// </summary>
    public static bool HasComputerDomain {
      get {
        if (FHasComputerDomain == null) {
          // Capacity is in characters; the call's return value is not checked, so the result
          // depends only on whether any text was written to the buffer.
          uint bufferLength = 512;
          var buffer = new StringBuilder((int)bufferLength);
          try {
          UnsafeNativeMethods.GetComputerNameEx(NativeMethods.COMPUTER_NAME_FORMAT.ComputerNameDnsDomain, buffer, ref bufferLength);
          }
          catch (TypeLoadException) {
            // No kernel32 GetComputerNameEx (Mono: EntryPointNotFoundException, or DllNotFoundException): no domain.
          }
          // A workgroup machine gets no DNS domain back, so the empty buffer gives false.
          FHasComputerDomain = buffer.Length > 0;
        }
        return FHasComputerDomain.Value;
      }
    }

    /// <summary>
    /// Returns a value indicating whether the specified domain exists in any available location.
    /// </summary>
    /// <param name="domainName">Domain name.</param>
    public static bool CheckDomain(String domainName) {
      // Matches the short domain name case-insensitively, so "CORP" matches "corp"; enumerating
      // AllUnits may trigger discovery.
      foreach (var unit in AllUnits) {
        if (String.Equals(unit.Name, domainName, StringComparison.OrdinalIgnoreCase)) {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Tries to find an user in any available location by the related coded form of his identifier.
    /// </summary>
    /// <returns>Domain user if found, null otherwise.</returns>
    public static DomainUser FindUser(Guid principalId) {
      // The GUID is turned into per-byte \XX escapes; a null password tells SearchUser to return
      // the first match without checking credentials.
      return SearchUser(String.Format(CultureInfo.InvariantCulture, Strings.DomainUserGuidSearchFilter, ToBitString(principalId)), null);
    }

    /// <summary>
    /// Tries to find an user in any available location by his account name and password.
    /// </summary>
    /// <param name="logOn">User's account name.</param>
    /// <param name="password">User's password.</param>
    /// <returns>Domain user if found, null otherwise.</returns>
    public static DomainUser FindUser(String logOn, String password) {
      // A null or empty account name returns null without any search.
      if (!string.IsNullOrEmpty(logOn)) {
        // Braces are doubled because SearchUser runs the finished filter through String.Format
        // again, putting the unit name in place of {0}.
        var filterValue = EscapeFilterValue(logOn);
        var searchFilter = new StringBuilder(Strings.DomainUserSearchFilter);
        // The friendly-name clause is added only for names without a backslash; the long-form
        // clause is always added.
        if (!logOn.Contains("\\")) {
          searchFilter.Append(String.Format(CultureInfo.InvariantCulture, Strings.DomainUserFriendlySearchFilter, filterValue));
        }
        searchFilter.Append(String.Format(CultureInfo.InvariantCulture, Strings.DomainUserLongSearchFilter, filterValue));
        // A null password becomes empty so that credentials are still checked; only the GUID
        // overload skips the check.
        return SearchUser(searchFilter.ToString(), password ?? string.Empty);
      }
      return null;
    }

    /// <summary>
    /// Tries to find users in any available location by the specified sids.
    /// Keys of returned dictionary are sids.
    /// </summary>
    /// <param name="userSids">SIDs to search users.</param>
    /// <param name="availableLocations">All locations which could contain searched users.</param>
    /// <returns>Dictionary, containing found users by IDs.</returns>
    [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "Now it is hard to do it without generic list.")]
    public static Dictionary<String, DomainUser> FindUsersBySid(List<String> userSids, String[] availableLocations) {
      // Location names are upper-cased so they match unit names without regard to case.
      var availableLocationsSet = new List<String>(Array.ConvertAll(availableLocations, location => location.ToUpperInvariant()));
      // Every SID string is parsed before any search, so one malformed SID throws before any
      // directory is contacted.
      var resultingSids = new List<SecurityIdentifier>(Array.ConvertAll(userSids.ToArray(), sid => new SecurityIdentifier(sid)));
      var resultingUsers = new Dictionary<String, DomainUser>();
      // Only units named in availableLocations are searched, in AllUnits order with the current
      // domain first.
      foreach (var unit in AllUnits.Where(unit => availableLocationsSet.Contains(unit.Name.ToUpperInvariant()))) {
        // Stops early once no SID is left to resolve.
        if (resultingSids.Count == 0) {
          break;
        }
        using (var deLocation = new DirectoryEntry("LDAP://" + unit.DistinguishedName))
        using (var deSearchLocation = new DirectorySearcher(deLocation)) {
          // The filter is rebuilt for each unit from the SIDs still unresolved, so later units are
          // asked only for what remains.
          deSearchLocation.Filter = CreateDomainUserSidsSearchFilter(resultingSids);
          // A nonzero page size turns on paged search, so large result sets are read page by page.
          deSearchLocation.PageSize = Int32.MaxValue;
          SafeCall(() => {
            try {
              using (var collectionOfUsers = deSearchLocation.FindAll())
              foreach (SearchResult directoryEntryOfUser in collectionOfUsers) {
                // Escape ends reading this unit's results only; the outer loop still moves on to
                // the remaining units.
                if (EscapeHelper.IsEscapePressed()) {
                  break;
                }
                var resultingUser = new DomainUser(directoryEntryOfUser);
                byte[] rawSid = GetProperty<byte[]>(directoryEntryOfUser, Strings.ConstantObjectSid);
                if (rawSid != null) {
                  SecurityIdentifier acquiredSid = new SecurityIdentifier(rawSid, 0);
                  if (acquiredSid != null) {
                    // Stores the user and removes the found sid from the searched ones.
                    resultingUsers[acquiredSid.Value] = resultingUser;
                    resultingSids.RemoveAll(sid => { return sid.IsEqualDomainSid(acquiredSid); });
                  }                              
                }
              }
            }
            catch (ArgumentException) {
            }
          });
        }
      }
      return resultingUsers;
    }

    static Guid? FCurrentUserGuid;

    static bool FHasTriedToGetCurrentUserGuid;

    /// <summary>
    /// Returns the current domain user's identifier.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Costly operation")]
    public static Guid? GetCurrentUserGuid() {
      // The flag is set only after UserPrincipal.Current returns, so a call that throws is retried
      // on the next call.
      if (!FHasTriedToGetCurrentUserGuid) {
        SafeCall(() => {
          try {
            var userPrincipal = UserPrincipal.Current;
            if (userPrincipal != null) {
              FCurrentUserGuid = userPrincipal.Guid;
            }
            FHasTriedToGetCurrentUserGuid = true;
          }
          catch (InvalidOperationException) {
          }
          catch (OverflowException) {
          }
          catch (ExternalException) {
          }
          catch (FileNotFoundException e) {
            // When the failure comes from LookupAccountSid, the code checks the AzMan registry
            // values. If they are missing it throws an InvalidOperationException naming the key;
            // otherwise it rethrows the original. SafeCall does not catch either, so both reach
            // the caller.
            if (e.StackTrace.Contains("Microsoft.Win32.Win32Native.LookupAccountSid")) {
              var registryLocation = @"HKEY_LOCAL_MACHINE\SOFTWARE\";
              // A 32-bit process on a 64-bit system looks under Wow6432Node.
              if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                registryLocation += @"Wow6432Node\";
              registryLocation += @"Microsoft\ADAM\Directory Services\AM SysBEManaged";
              var assemblyNameRegistry = Registry.GetValue(registryLocation, "Assembly Name", null);
              var assemblyVersionRegistry = Registry.GetValue(registryLocation, "Version", null);
              if (assemblyNameRegistry == null || assemblyVersionRegistry == null) {
                throw new InvalidOperationException("Absent AzMan settings in registry key: " + registryLocation, e);
              }
            }
            throw;
          }
          catch (InvalidCastException) {
          }
        });
      }
      return FCurrentUserGuid;
    }

    /// <summary>
    /// Returns users from specified location.
    /// </summary>
    /// <param name="unit">Location to get users from.</param>
    /// <param name="filterText">Filter (LDAP convention applied).</param>
    public static IList<DomainUser> GetDomainUsers(DomainDirectoryUnit unit, String filterText) {
      // A null unit gives an empty list.
      var result = new List<DomainUser>();
      if (unit != null) {
        using (var deLocation = new DirectoryEntry("LDAP://" + unit.DistinguishedName))
        using (var deSearchLocation = new DirectorySearcher(deLocation)) {
          // The server gets at most 20 seconds per search.
          deSearchLocation.ServerTimeLimit = new TimeSpan(0, 0, 20);
          deSearchLocation.PageSize = Int32.MaxValue;
          var criteriaNames = new List<string>();
          // '*' is kept as a wildcard, so "jo*" stays "jo*", while "a(b" becomes "a\28b".
          var filterValue = string.IsNullOrEmpty(filterText) ? filterText : EscapeFilterText(filterText, true);
          if (!string.IsNullOrEmpty(filterText)) {
            // First pass: collect the distinguished names of entries matching the display-name
            // filter; the second pass adds each one as an extra clause.
            deSearchLocation.Filter = String.Format(CultureInfo.InvariantCulture, Strings.DomainUserDisplayNameFilter, filterValue);
            var isCorrectExpression = true;
            try {
              using (var searchResults = FindAll(deSearchLocation))
              if (searchResults != null) {
                foreach (SearchResult directoryEntryOfUser in searchResults) {
                  // Once a result has been read, an ArgumentException is rethrown; before that it
                  // means the server rejected the display-name filter, and the first pass is
                  // skipped.
                  isCorrectExpression = false;
                  var distinguishedName = GetProperty<String>(directoryEntryOfUser, Strings.ConstantDistinguishedName);
                  if (!String.IsNullOrEmpty(distinguishedName)) {
                    criteriaNames.Add(distinguishedName);
                  }
                }
              }
            }
            catch (ArgumentException) {
              // Display name filter is not available.
              if (!isCorrectExpression) {
                throw;
              }
            }
          }
          // Built from the base binding template, then the long-name clause and one clause per
          // first-pass name, followed by two closing parentheses; with no filter text only the
          // final parenthesis is added.
          var filter = new StringBuilder(Strings.DomainUserSearchFilterForBinding);
          if (!string.IsNullOrEmpty(filterText)) {
            filter.Append(String.Format(CultureInfo.InvariantCulture, Strings.DomainUserLongSearchFilterForBinding, filterValue));
            foreach (var distinguishedName in criteriaNames) {
              // Names are escaped with wildcards off, so a literal '*' in a distinguished name
              // becomes \2a.
              filter.Append(String.Format(CultureInfo.InvariantCulture, Strings.DomainUserDistinguishedNameSearchFilterForBinding, EscapeFilterText(distinguishedName, false)));
            }
            filter.Append(')');
          }
          filter.Append(')');
          deSearchLocation.Filter = filter.ToString();
          var isCorrect = true;
          try {
            using (var users = FindAll(deSearchLocation))
            if (users != null) {
              foreach (SearchResult directoryEntryOfUser in users) {
                isCorrect = false;
                // Escape stops collecting and returns the users gathered so far.
                if (EscapeHelper.IsEscapePressed()) {
                  break;
                }
                result.Add(new DomainUser(directoryEntryOfUser));
              }
            }
          } catch (ArgumentException) {
            if (!isCorrect)
              throw;
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Returns the user name without domain part.
    /// </summary>
    /// <param name="qualifiedUserName">User name, possibly qualified by a domain.</param>
    public static String GetShortUserName(String qualifiedUserName) {
      // Both null and empty input throw ArgumentNullException.
      if (String.IsNullOrEmpty(qualifiedUserName)) {
        throw new ArgumentNullException("qualifiedUserName");
      }
      // The last backslash wins, so "CORP\jdoe" gives "jdoe" and "A\B\c" gives "c"; a trailing
      // backslash, as in "CORP\", returns the input unchanged.
      var separatorIndex = qualifiedUserName.LastIndexOf('\\');
      if (separatorIndex >= 0) {
        if (separatorIndex == qualifiedUserName.Length - 1) {
          return qualifiedUserName;
        }
        return qualifiedUserName.Substring(separatorIndex + 1);
      }
      separatorIndex = qualifiedUserName.IndexOf('@');
      if (separatorIndex > 0) {
        return qualifiedUserName.Substring(0, separatorIndex);
      }
      return qualifiedUserName;
    }

    /// <summary>
    /// Returns property value by specified name from search result item.
    /// If specified property isn't in search result collection method returns default value for TProperty type.
    /// </summary>
    /// <typeparam name="TProperty">Type of property value.</typeparam>
    /// <param name="searchResult">Search result containing properties collection.</param>
    /// <param name="propertyName">Property name.</param>
    /// <returns>Property value.</returns>
    internal static TProperty GetProperty<TProperty>(SearchResult searchResult, String propertyName) {
      // Only the first value is read; a value of another type gives the default, so reading a
      // byte-array attribute as String gives null.
      var property = searchResult.Properties[propertyName];
      if (property != null && property.Count > 0 && property[0] is TProperty) 
        return (TProperty)property[0];
      return default(TProperty);
    }

    /// <summary>
    /// Collects every value of the requested type and skips the rest; a missing property gives an
    /// empty list.
    /// </summary>
    internal static List<TProperty> GetPropertyCollection<TProperty>(SearchResult searchResult, String propertyName) {
      var property = searchResult.Properties[propertyName];
      var result = new List<TProperty>();
      if (property != null) {
        foreach (var item in property) {
          if (item is TProperty)
            result.Add((TProperty)item);
        }
      }
      return result;
    }

    /// <summary>
    /// Returns null when SafeCall swallows a failure, so callers check for null. An
    /// ArgumentException is not swallowed and reaches the caller.
    /// </summary>
    static SearchResultCollection FindAll(DirectorySearcher searcher) {
      SearchResultCollection result = null;
      SafeCall(() => {
        result = searcher.FindAll();
      });
      return result;
    }

    /// <summary>
    /// Appends one SID clause per SID after the base template, then a closing parenthesis; an empty
    /// list gives just the template plus ')'.
    /// </summary>
    static String CreateDomainUserSidsSearchFilter(List<SecurityIdentifier> sids) {
      var filter = new StringBuilder(Strings.DomainUserSearchFilter);
      foreach (SecurityIdentifier sid in sids) {
        filter.Append(String.Format(CultureInfo.InvariantCulture, Strings.DomainUserSIDSearchFilter, GetSidFilterString(sid)));
      }
      filter.Append(')');
      return filter.ToString();
    }

    /// <summary>
    /// Writes the binary SID as an LDAP byte escape, one \XX per byte, so byte 0x01 becomes "\01".
    /// </summary>
    static String GetSidFilterString(SecurityIdentifier sid) {
      byte[] rawSID = new byte[sid.BinaryLength];
      sid.GetBinaryForm(rawSID, 0);
      StringBuilder sb = new StringBuilder();
      foreach (byte b in rawSID) {
        sb.Append('\\');
        sb.Append(b.ToString("X2", CultureInfo.InvariantCulture));
      }
      return sb.ToString();
    }

    /// <summary>
    /// Escapes the LDAP filter special characters of RFC 4515 and doubles braces for the second
    /// String.Format in SearchUser; "a*(b}" becomes "a\2a\28b}}".
    /// </summary>
    static String EscapeFilterValue(String value) {
      var builder = new StringBuilder(value.Length);
      foreach (var symbol in value) {
        switch (symbol) {
          case '\\': builder.Append("\\5c"); break;
          case '*': builder.Append("\\2a"); break;
          case '(': builder.Append("\\28"); break;
          case ')': builder.Append("\\29"); break;
          case '\0': builder.Append("\\00"); break;
          case '{': builder.Append("{{"); break;
          case '}': builder.Append("}}"); break;
          default: builder.Append(symbol); break;
        }
      }
      return builder.ToString();
    }

    /// <summary>
    /// Same escaping as EscapeFilterValue but without doubling braces, because this text is only a
    /// format argument. allowWildcard keeps '*' as a pattern.
    /// </summary>
    static String EscapeFilterText(String value, bool allowWildcard) {
      var builder = new StringBuilder(value.Length);
      foreach (var symbol in value) {
        switch (symbol) {
          case '\\': builder.Append("\\5c"); break;
          case '*': builder.Append(allowWildcard ? "*" : "\\2a"); break;
          case '(': builder.Append("\\28"); break;
          case ')': builder.Append("\\29"); break;
          case '\0': builder.Append("\\00"); break;
          default: builder.Append(symbol); break;
        }
      }
      return builder.ToString();
    }

    /// <summary>
    /// Depth-first walk: adds the domain under location, recurses into its children with the new
    /// unit as parent, then follows external trusts. A domain without a distinguished name or name,
    /// or one seen before, is skipped with its subtree.
    /// </summary>
    static void ScanDomain(DomainDirectoryUnit location, Domain currentDomain) {
      var currentDomainLdap = GetDistinguishedName(currentDomain);
      // A non-empty distinguished name means currentDomain is not null, since GetDistinguishedName
      // returns empty for null.
      if (!String.IsNullOrEmpty(currentDomainLdap) && !String.IsNullOrEmpty(currentDomain.Name)) {
        if (!FAllUnitsNames.Contains(currentDomainLdap.ToUpperInvariant())) {
          var unit = new DomainDirectoryUnit(location, currentDomain.Name, currentDomainLdap);
          FAllUnits.Add(unit);
          FAllUnitsNames.Add(currentDomainLdap.ToUpperInvariant());
          location.Children.Add(unit);
          foreach (Domain childDomain in currentDomain.Children) {
            ScanDomain(unit, childDomain);
          }
          ICollection trustsCollection = null;
          SafeCall(() => {
            trustsCollection = currentDomain.GetAllTrustRelationships();
          });
          if (trustsCollection != null) {
            foreach (TrustRelationshipInformation individualTrust in trustsCollection) {
              // Only external trusts that are inbound or two-way are followed.
              if (individualTrust.TrustType == TrustType.External &&
                (individualTrust.TrustDirection == TrustDirection.Bidirectional ||
                individualTrust.TrustDirection == TrustDirection.Inbound)) {
                SafeCall(() => {
                  var externalDomain = Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, individualTrust.TargetName));
                  if (externalDomain != null) {
                    // A trusted external domain is attached to location, making it a sibling of
                    // the trusting domain rather than its child.
                    ScanDomain(location, externalDomain);
                  }
                });
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Callers hold Padlock. FRootUnit is set before discovery, so every later call returns at
    /// once, even if discovery found nothing.
    /// </summary>
    static void PrepareRootUnit() {
      #region Initialize root unit
      if (FRootUnit != null) {
        return;
      }
      FRootUnit = new DomainDirectoryUnit(null, String.Empty, String.Empty);
      #endregion
      #region Reinitialize supported locations
      FAllUnits = new List<DomainDirectoryUnit>();
      List<Forest> forests = new List<Forest>();
      Forest currentForest = null;
      SafeCall(() => {
        currentForest = Forest.GetCurrentForest();
      });
      ICollection triedTrusts = null;
      // With no current forest, as on a machine not joined to a domain, no trusts are read and the
      // root stays without children.
      if (currentForest != null) {
        forests.Add(currentForest);
        SafeCall(() => {
          triedTrusts = currentForest.GetAllTrustRelationships();
        });
      }
      if (triedTrusts != null) {
        foreach (TrustRelationshipInformation individualTrust in triedTrusts) {
          // Only forest trusts that are inbound or two-way add a forest.
          if (individualTrust.TrustType == TrustType.Forest &&
            (individualTrust.TrustDirection == TrustDirection.Bidirectional ||
            individualTrust.TrustDirection == TrustDirection.Inbound)) {
            SafeCall(() => {
              var externalForest = Forest.GetForest(new DirectoryContext(DirectoryContextType.Forest, individualTrust.TargetName));
              if (externalForest != null) {
                forests.Add(externalForest);
              }
            });
          }
        }
      }
      // Each forest's domains are listed in their own SafeCall, so one unreachable forest does not
      // stop the others; scanning starts only after all are listed.
      var trackedDomains = new List<Domain>();
      foreach (var forest in forests) {
        SafeCall(() => {
          foreach (Domain domain in forest.Domains) {
            trackedDomains.Add(domain);
          }
        });
      }
      foreach (var domain in trackedDomains) {
        ScanDomain(FRootUnit, domain);
      }
      #endregion
    }

    /// <summary>
    /// Uses Guid.ToByteArray order, in which the first three fields are little-endian. 16 bytes at
    /// three characters each gives 48 characters, the initial capacity.
    /// </summary>
    static String ToBitString(Guid guid) {
      var builder = new StringBuilder(48);
      foreach (var segment in guid.ToByteArray()) {
        builder.Append('\\');
        builder.Append(segment.ToString("X2", CultureInfo.InvariantCulture));
      }
      return builder.ToString();
    }

    /// <summary>
    /// Tries units in AllUnits order and returns the first match that passes the password check; a
    /// failed check moves on to the next unit. An ArgumentException from FindOne counts as no
    /// match.
    /// </summary>
    static DomainUser SearchUser(string filter, string password) {
      foreach (var unitToSearch in AllUnits) {
        DirectorySearcher searcher;
        using (var location = new DirectoryEntry("LDAP://" + unitToSearch.DistinguishedName)) {
          using (searcher = new DirectorySearcher(location)) {
            // The filter is a format string whose {0} becomes the unit's domain name.
            searcher.Filter = String.Format(CultureInfo.InvariantCulture, filter, unitToSearch.Name);
            SearchResult result = null;
            SafeCall(() => {
              try {
                result = searcher.FindOne();
              } catch (ArgumentException) {
              }
            });
            if (result != null) {
              var foundUser = new DomainUser(result);
              // A null password skips credential validation.
              var mayBeFound = password == null;
              if (!mayBeFound) {
                SafeCall(() => {
                  // Checks the found account name and password against the unit's domain; any
                  // caught exception leaves the user rejected.
                  using (PrincipalContext principalContext = new PrincipalContext(ContextType.Domain, unitToSearch.Name)) {
                    try {
                      if (principalContext.ValidateCredentials(foundUser.LogOn, password)) {
                        mayBeFound = true;
                      }
                    }
                    catch (InvalidOperationException) {
                    }
                    catch (OverflowException) {
                    }
                    catch (ExternalException) {
                    }
                  }
                });
              }
              if (mayBeFound) {
                return foundUser;
              }
            }
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Returns an empty string for a null domain, a failed connection, or a missing or unreadable
    /// distinguishedName; the bare catch also covers a null Value.
    /// </summary>
    static String GetDistinguishedName(Domain domain) {
      DirectoryEntry directoryEntry = null;
      if (domain != null) {
        SafeCall(() => {
          directoryEntry = domain.GetDirectoryEntry();
        });
        // A using statement on a null reference skips disposal, so a failed lookup needs no
        // special case.
        using (directoryEntry)
        if (directoryEntry != null) {
          var distinguishedPropertyValue = directoryEntry.Properties[Strings.ConstantDistinguishedName];
          if (distinguishedPropertyValue != null) {
            try {
              return distinguishedPropertyValue.Value.ToString();
            } catch {
            }
          }
        }
      }
      return String.Empty;
    }

    /// <summary>
    /// Only the listed directory, COM, access and authentication exceptions are swallowed. Others,
    /// such as ArgumentException and InvalidOperationException, propagate, which is why callers add
    /// their own catch blocks.
    /// </summary>
    static void SafeCall(Action action) {
      if (action == null)
        throw new ArgumentNullException("action");
      try {
        action();
      }
      catch (COMException) {
      }
      catch (ActiveDirectoryOperationException) {
      }
      catch (ActiveDirectoryObjectNotFoundException) {
      }
      catch (ActiveDirectoryServerDownException) {
      }
      catch (UnauthorizedAccessException) {
      }
      catch (AuthenticationException) {
      }
      catch (DirectoryException) {
      }
      catch (PrincipalException) {
      }
    }
  }
}
