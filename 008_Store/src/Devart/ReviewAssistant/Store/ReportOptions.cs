/*
 * Stores per-report view settings (grouping, filter, hidden and sorted columns) as option models
 * keyed by report type. Each dictionary is exposed to XML serialization through an adapter
 * property built from it, while the plain dictionary is kept out of XML. Setting or removing a
 * report's settings raises the change notification; assigning copies entries from another
 * instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Common;
using System.Xml.Serialization;

namespace Devart.ReviewAssistant.Store
{
	public class ReportOptions : ModelBase<ReportOptions>
	{
		private Dictionary<ReportType, ReportSettings> _reportsOptions;
		/// <summary>
		/// Serialization view created from _reportsOptions in the constructor and exposed under the
		/// ReportsOptions XML element.
		/// </summary>
		private DictionarySerializationAdapter<ReportType, ReportSettings> _reportsOptionsProxy;

		public ReportOptions()
		{
			_reportsOptions = new Dictionary<ReportType, ReportSettings>();
			_reportsOptionsProxy = DictionarySerializationAdapter.From(_reportsOptions);
		}
		
		/// <summary>
		/// Hidden from the editor, being meant for XML serialization rather than for callers.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[XmlArray("ReportsOptions")]
		[XmlArrayItem("ReportOptions")]
		public DictionarySerializationAdapter<ReportType, ReportSettings> ReportSettingsSerializationAdapter
		{
			get { return _reportsOptionsProxy; }
		}

		public void SetReportSettings(ReportType report, ReportSettings settings)
		{
			// Replaces any existing settings for the report and always raises a change.
			_reportsOptions[report] = settings;
			base.OnChange();
		}

		public ReportSettings GetReportSettings(ReportType report)
		{
			ReportSettings settings;
			// Returns null when no settings were stored for the report.
			_reportsOptions.TryGetValue(report, out settings);

			return settings;
		}

		public void RemoveReportSettings(ReportType report)
		{
			// A change is raised only when something was actually removed.
			if (_reportsOptions.ContainsKey(report))
			{
				_reportsOptions.Remove(report);
				base.OnChange();
			}
		}

		#region Implementation of ChangeItem<ReportOptions>

		protected override void AssignInternal(ReportOptions obj)
		{
			// Cleared first, so assigning from null leaves no settings; otherwise entries are
			// copied, and the ReportSettings objects themselves are shared with the source.
			_reportsOptions.Clear();
			if (obj != null)
			{
				foreach (KeyValuePair<ReportType, ReportSettings> reportItem in obj._reportsOptions)
					_reportsOptions.Add(reportItem.Key, reportItem.Value);
			}
		}

		#endregion
	}


	/// <summary>
	/// Holds one report's layout: which columns are grouped (with a flag per column), the filter
	/// string, and the lists of hidden and sorted columns.
	/// </summary>
	public class ReportSettings : ModelBase<ReportSettings>
	{
		private DictionarySerializationAdapter<string, bool> _groupColumnsProxy;
		private Dictionary<string, bool> _groupColumns;
		private string _filterString;
		private List<string> _hiddenColumns;
		private List<string> _sortedColumns;

		public ReportSettings()
		{
			GroupColumns = new Dictionary<string, bool>();
			_groupColumnsProxy = DictionarySerializationAdapter.From(GroupColumns);
			// Starts as an empty string, not null.
			FilterString = String.Empty;
			HiddenColumns = new List<string>();
			SortedColumns = new List<string>();
		}

		/// <summary>
		/// Excluded from XML; the grouped columns are serialized through
		/// GroupColumnsSerializationAdapter instead.
		/// </summary>
		[XmlIgnore]
		public Dictionary<string, bool> GroupColumns
		{
			get { return _groupColumns; }
			set { _groupColumns = value; }
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		[XmlArray("GroupColumns")]
		[XmlArrayItem("GroupColumn")]
		public DictionarySerializationAdapter<string, bool> GroupColumnsSerializationAdapter
		{
			get { return _groupColumnsProxy; }
		}

		public string FilterString
		{
			get { return _filterString; }
			set { _filterString = value; }
		}

		public List<string> HiddenColumns
		{
			get { return _hiddenColumns; }
			set { _hiddenColumns = value; }
		}

		public List<string> SortedColumns
		{
			get { return _sortedColumns; }
			set { _sortedColumns = value; }
		}

		protected override void AssignInternal(ReportSettings obj)
		{
			// The dictionary and lists are taken by reference, so this instance and obj share them
			// afterwards.
			GroupColumns = obj.GroupColumns;
			// Rebuilt because GroupColumns now refers to obj's dictionary, so the adapter is
			// created from that one rather than the old one.
			_groupColumnsProxy = DictionarySerializationAdapter.From(GroupColumns);
			FilterString = obj.FilterString;
			HiddenColumns = obj.HiddenColumns;
			SortedColumns = obj.SortedColumns;
		}
	}
}
