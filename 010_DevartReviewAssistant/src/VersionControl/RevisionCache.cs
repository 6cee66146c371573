/*
 * Keeps a process-wide, bounded cache of per-revision change lists, ordered from least to most
 * recently touched, and evicts from the front once it holds more than 1024 entries. A key joins
 * the repository type, a location (the working directory for local repositories, otherwise host
 * and remote directory) and the revision id. Lookups and important entries move to the end, while
 * unimportant ones sit 768 places from the end so they leave sooner. Stored lists are wrapped
 * read-only.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Devart.ReviewAssistant.VersionControl
{
	public static class RevisionCache
	{
		static List<KeyValuePair<string, IList<VCRevisionChange>>> _changesCache = new List<KeyValuePair<string, IList<VCRevisionChange>>>();

		public static IList<VCRevisionChange> GetCachedChanges(VCConnection connection, string revisionId)
		{
			return LookupCachedChange(GetCacheKey(connection, revisionId), true);
		}

		public static void CacheChanges(VCConnection connection, string revisionId, IList<VCRevisionChange> changes, bool important)
		{
			if (!changes.IsReadOnly)
				changes = Devart.Common.ReadOnlyCollection.Create(changes);
			var cacheKey = GetCacheKey(connection, revisionId);
			var pair = new KeyValuePair<string, IList<VCRevisionChange>>(cacheKey, changes);
			// The lookup first repositions an existing entry according to important; the new list
			// then replaces it at that new index.
			if (LookupCachedChange(cacheKey, important) != null)
				_changesCache[_changesCache.FindIndex(x => x.Key == cacheKey)] = pair;
			else
				SaveCachedChange(pair, important);
		}

		[SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "We use this method in PerforceConnectionTest class.")]
		public static void ClearCache()
		{
			_changesCache.Clear();
		}

		static IList<VCRevisionChange> LookupCachedChange(string key, bool important)
		{
			int index = _changesCache.FindIndex(x => x.Key == key);
			if (index < 0)
				return null;
			var pair = _changesCache[index];
			_changesCache.RemoveAt(index);
			SaveCachedChange(pair, important);
			return pair.Value;
		}

		static void SaveCachedChange(KeyValuePair<string, IList<VCRevisionChange>> pair, bool important)
		{
			if (important)
				_changesCache.Add(pair);
			else
			{
				// With fewer than 768 entries this is index 0, the next to be evicted. With 1000
				// entries it is 232, so 232 older entries go first.
				int insertIndex = Math.Max(0, _changesCache.Count - 768); // recently touched items will appear at top
				_changesCache.Insert(insertIndex, pair);
			}
			if (_changesCache.Count > 1024)
				_changesCache.RemoveAt(0);
		}

		static string GetCacheKey(VCConnection connection, string revisionId)
		{
			var repInfo = connection.RepositoryInfo;
			string location;
			if (VCConnectionHelper.IsLocalRepository(repInfo.Type))
				location = connection.WorkingDirectory;
			else
				location = string.Format(CultureInfo.InvariantCulture, "{0}:{1}", repInfo.Host, repInfo.RemoteDirectory);
			return string.Format(CultureInfo.InvariantCulture, "Repot-{0}:{1}/#{2}", repInfo.Type, location, revisionId);
		}
	}
}
