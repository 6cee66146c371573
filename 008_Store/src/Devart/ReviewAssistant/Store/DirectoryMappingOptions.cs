/*
 * Keeps a per-repository directory path keyed by Guid. For XML the dictionary is exposed only
 * through an unfiltered adapter over the same instance, so items read from a DirectoryMappings
 * array land directly in the mappings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant.Store
{
	public class DirectoryMappingOptions : ModelBase<DirectoryMappingOptions>
	{
		private readonly Dictionary<Guid, string> directoryMappings;
		private readonly DictionarySerializationAdapter<Guid, string> directoryMappingsAdapter;

		public DirectoryMappingOptions()
		{
			directoryMappings = new Dictionary<Guid, string>();
			directoryMappingsAdapter = DictionarySerializationAdapter.From(directoryMappings);
		}
		[XmlArray("DirectoryMappings"), XmlArrayItem("Mapping")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public DictionarySerializationAdapter<Guid, string> DirectoryMappingsSerializationAdapter
		{
			get { return directoryMappingsAdapter; }
		}

		public string GetDirectoryMapping(Guid repositoryId)
		{
			string directoryMapping;
			// When no mapping exists, TryGetValue leaves the string null, and null is returned.
			directoryMappings.TryGetValue(repositoryId, out directoryMapping);
			return directoryMapping;
		}

		public void SetDirectoryMapping(Guid repositoryId, string directoryMapping)
		{
			// A null path deletes the mapping instead of storing null; OnChange follows in either
			// case.
			if (directoryMapping != null)
				directoryMappings[repositoryId] = directoryMapping;
			else
				directoryMappings.Remove(repositoryId);

			OnChange();
		}

		#region ModelBase Members

		protected override void AssignInternal(DirectoryMappingOptions obj)
		{
			// Replaces the mappings rather than merging them, and raises no OnChange of its own.
			directoryMappings.Clear();
			foreach (var item in obj.directoryMappings)
				directoryMappings.Add(item.Key, item.Value);
		}

		#endregion
	}
}
