/*
 * Written from its caller, the TFS project import: FixNotEmptyPath turns a TFS project's name into
 * the name of a Review Assistant project, one that is usable as a folder name and never empty
 * (characters a file name cannot hold become '_').
 */
using System.IO;

namespace Devart.ReviewAssistant.TeamFoundation
{
  internal static class IntegrationConvertor
  {
    public static string FixNotEmptyPath(string path)
    {
      var result = (path ?? string.Empty).Trim();
      foreach (var c in Path.GetInvalidFileNameChars())
        result = result.Replace(c, '_');
      return result.Length == 0 ? "_" : result;
    }
  }
}
