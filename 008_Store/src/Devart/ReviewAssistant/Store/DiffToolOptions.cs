/*
 * Holds the diff tool settings: which comparer to use, an external command and its arguments, and
 * whether comparisons share one window. Each setter does nothing when the value is unchanged.
 * Otherwise it stores the value and calls OnChange between BeginUpdate and EndUpdate, with
 * EndUpdate in a finally block so it runs even if OnChange throws.
 */
using System.ComponentModel;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant.Store
{
	public class DiffToolOptions : ModelBase<DiffToolOptions>
	{
		public DiffToolOptions()
		{

		}

		public enum ComparerType
		{
			CodeCompare,
			Internal,
			ThirdParty
		}

		private ComparerType comparerType = ComparerType.CodeCompare;
		public ComparerType ComparisonType
		{
			get { return comparerType; }
			set
			{
				if (comparerType != value)
				{
					BeginUpdate();
					try
					{
						comparerType = value;
						OnChange();
					}
					finally
					{
						EndUpdate();
					}
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool UseThirdPartyComparison
		{
			// True for both Internal and ThirdParty, so only CodeCompare reads as false.
			get { return comparerType != ComparerType.CodeCompare; }
			set
			{
				// While Internal is selected, writes are ignored. Otherwise true selects
				// ThirdParty and false selects CodeCompare, so setting false while on ThirdParty
				// gives CodeCompare.
				if (ComparisonType != ComparerType.Internal)
					ComparisonType = (value ? ComparerType.ThirdParty : ComparerType.CodeCompare);
			}
		}

		private string thirdPartyComparisonCommand;
		public string ThirdPartyComparisonCommand
		{
			get { return thirdPartyComparisonCommand; }
			set
			{
				if (thirdPartyComparisonCommand != value)
				{
					BeginUpdate();
					try
					{
						thirdPartyComparisonCommand = value;
						OnChange();
					}
					finally
					{
						EndUpdate();
					}
				}
			}
		}

		private string thirdPartyComparisonArgs;
		public string ThirdPartyComparisonArgs
		{
			get { return thirdPartyComparisonArgs; }
			set
			{
				if (thirdPartyComparisonArgs != value)
				{
					BeginUpdate();
					try
					{
						thirdPartyComparisonArgs = value;
						OnChange();
					}
					finally
					{
						EndUpdate();
					}
				}
			}
		}

		private bool useSingleWindow = true;
		[DefaultValue(true)]
		public bool UseSingleDiffToolWindowForComparison
		{
			get { return useSingleWindow; }
			set
			{
				if(useSingleWindow != value)
				{
					BeginUpdate();
					try
					{
						useSingleWindow = value;
						OnChange();
					}
					finally
					{
						EndUpdate();
					}
				}
			}
		}

		protected override void AssignInternal(DiffToolOptions obj)
		{
			// Copies through the public setters, so each property that differs goes through the
			// change path above.
			ComparisonType = obj.ComparisonType;
			UseSingleDiffToolWindowForComparison = obj.UseSingleDiffToolWindowForComparison;
			ThirdPartyComparisonCommand = obj.ThirdPartyComparisonCommand;
			ThirdPartyComparisonArgs = obj.ThirdPartyComparisonArgs;
		}
	}
}
