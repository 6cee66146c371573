/*
 * Stand-in that returns keys: TamperGuard.cf(n) hides strings of the TFS integration (the default
 * location's name, the message when the version control service is missing, the account-name format
 * of a project's group). They are not decoded here: cf returns the key as written.
 */
using System.Globalization;

namespace Devart.ReviewAssistant.TeamFoundation
{
  internal static class TamperGuard
  {
    internal static string cf(int n)
    {
      return n.ToString(CultureInfo.InvariantCulture);
    }
  }
}
