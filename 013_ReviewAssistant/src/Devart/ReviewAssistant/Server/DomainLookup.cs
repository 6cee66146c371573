/*
 * A mend for Mono, at the service's calls into the directory (DomainUtils): Mono has no
 * System.DirectoryServices.AccountManagement, so those calls throw FileNotFoundException. Where it is missing
 * there is no domain here: no user is found in it and it has no units. Elsewhere the calls are DomainUtils' own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.Server
{
  internal static class DomainLookup
  {
    public static DomainUser FindUser(Guid principalId)
    {
      try
      {
        return DomainUtils.FindUser(principalId);
      }
      catch (FileNotFoundException)
      {
        return null;
      }
    }

    public static DomainUser FindUser(string logOn, string password)
    {
      try
      {
        return DomainUtils.FindUser(logOn, password);
      }
      catch (FileNotFoundException)
      {
        return null;
      }
    }

    public static IEnumerable<DomainDirectoryUnit> AllUnits
    {
      get
      {
        try
        {
          return DomainUtils.AllUnits.ToList();
        }
        catch (FileNotFoundException)
        {
          return new DomainDirectoryUnit[0];
        }
      }
    }
  }
}
