/*
 * Edits the shared version-control options through the base class's Editable copy and writes them
 * into the stored entity when ApplyEntity runs, then refreshes all bound properties. Each
 * executable-path setter brackets its change with BeginUpdate and EndUpdate. The clear-cache
 * command is enabled only while logins are stored, and it clears both the stored entity and the
 * editable copy within one entity update.
 */
using System;
using Devart.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Resources;
using Devart.ReviewAssistant.Store;
using System.Windows.Input;
using Devart.ReviewAssistant.Contracts;

namespace Devart.ReviewAssistant
{
	public class VersionControlViewModel : StorageEntityViewModelBase<VersionControlOptions>
	{
		#region FIELDS AND CTORS

		private readonly OptionsViewModel optionsViewModel;

		public VersionControlViewModel(OptionsViewModel optionsViewModel)
			: base(ReviewAssistantOptions.Instance.VersionControlOptions)
		{
			this.optionsViewModel = optionsViewModel;
		}
		#endregion
		#region Properties
		public OptionsViewModel Options
		{
			get { return this.optionsViewModel; }

		}

		private ICommand clearCacheCommand; 
		public ICommand ClearCacheCommand
		{
			get
			{
				if (this.clearCacheCommand == null)
				{
					// The first delegate decides whether the command can run, and the second
					// clears both copies; the finally block ensures EndEntityUpdate runs even if
					// clearing throws.
					this.clearCacheCommand = new DelegateCommand(() => Entity.AreLoginsStored, () =>
					{
						BeginEntityUpdate();
						try
						{
							Entity.ClearCache();
							Editable.ClearCache();	
						}
						finally
						{
							EndEntityUpdate();
						}
					});
				}
				return this.clearCacheCommand;
			}
		}

		public string SubversionPath
		{
			get { return Editable.SubversionPath; }
			set
				{
					// An empty or null value for a path that is still unset is ignored, so null is
					// never replaced by an empty string. The other path setters follow the same
					// rule.
					if (Editable.SubversionPath == null && String.IsNullOrEmpty(value))
					{
						return;
					}
					BeginUpdate();
					try
						{ Editable.SubversionPath = value;	}
					finally 
						{EndUpdate();}
				}
		}

		public string PerforcePath
		{
			get { return Editable.PerforcePath; }

			set
				{
					if (Editable.PerforcePath == null && String.IsNullOrEmpty(value))
					{
						return;
					}
					BeginUpdate();
					try
						{	Editable.PerforcePath = value;	}
					finally
						{ EndUpdate();}
				}
		}
		public string MercurialPath
		{
			get { return Editable.MercurialPath; }

			set
				{
					if (Editable.MercurialPath == null && String.IsNullOrEmpty(value))
					{
						return;
					}
					BeginUpdate();
					try
						{	Editable.MercurialPath = value;}
					finally
						{EndUpdate();}
				}
		}

		public string GitPath
		{
			get { return Editable.GitPath; }

			set
				{
					if (Editable.GitPath == null && String.IsNullOrEmpty(value))
					{
						return;
					}
					BeginUpdate();
					try
						{	Editable.GitPath = value;	}
					finally
						{EndUpdate();}
				}
		}
		#endregion
		#region Methods

		public override bool ContainEntity(VersionControlOptions entity)
		{
			// This view model wraps a single options object, so membership checks are not
			// supported.
			throw new NotSupportedException();
		}

		protected override OperationResult ApplyEntity()
		{
			Entity.Assign(Editable);
			this.UpdateAllProperties();
			return OperationResult.Ok;
		}
		#endregion

	}
}
