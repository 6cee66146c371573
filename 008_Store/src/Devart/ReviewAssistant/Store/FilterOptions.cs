/*
 * Holds the data filter settings: a project filter, a filter type, a project name and a starting
 * version. Only ProjectFilter and FilterType raise OnChange; ProjectName and VersionSince are
 * plain fields.
 */
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Models;


namespace Devart.ReviewAssistant.Store
{
	public class FilterOptions : ModelBase<FilterOptions>
	{
		private ProjectFilter projectFilter = new ProjectFilter(true);
		private DataFilterType filterType;
		private string projectName;
		private int? versionSince;

		public FilterOptions()
		{

		}

		public ProjectFilter ProjectFilter
		{
			get { return projectFilter; }
			set
			{
				// Null is replaced by new ProjectFilter(false), and the value is swapped only when
				// Equals reports a difference.
				if (value == null)
					value = new ProjectFilter(false);

				if (!value.Equals(projectFilter))
				{
					BeginUpdate();
					try
					{
						projectFilter = value;
						OnChange();
					}
					finally
					{
						EndUpdate();
					}
				}
			}
		}

		public string ProjectName
		{
			get { return projectName; }
			set { projectName = value; }
		}

		public int? VersionSince
		{
			get { return versionSince; }
			set { versionSince = value; }
		}
		
		public DataFilterType FilterType
		{
			get { return filterType; }
			set
			{
				if (filterType != value)
				{
					BeginUpdate();
					try
					{
						filterType = value;
						OnChange();
					}
					finally
					{
						EndUpdate();
					}
				}
			}
		}

		#region Property implementations

		protected override void AssignInternal(FilterOptions obj)
		{
			// Copies the two fields directly, bypassing the setters, and leaves ProjectName and
			// VersionSince as they are.
			projectFilter = obj.projectFilter;
			filterType = obj.filterType;
		}

		#endregion
	}
}
