/*
 * ReviewCacheItem.FilesEquals, which the check-in policy calls on the items of the review cache (008)
 * but the cache does not hold, written from the policy's calls: an item matches the files selected
 * for check-in when it holds the hashes of exactly these files, each unchanged. The comparison is the
 * policy's own IsChanged.
 */
using System.Collections.Generic;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant.TeamFoundation
{
  internal static class ReviewCacheItemExtensions
  {
    public static bool FilesEquals(this ReviewCacheItem item, Dictionary<string, byte[]> files)
    {
      return item.FileHashValues.Count == files.Count && !CodeMustBeReviewedPolicy.IsChanged(item.FileHashValues, files);
    }
  }
}
