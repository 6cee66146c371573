/*
 * Edits the diff-tool options held in ReviewAssistantOptions on an Editable copy, which
 * ApplyEntity trims and copies into the live entity. Choosing a comparer type also sets the
 * warning visibility and the single-window flag. Validation rejects the third-party type when no
 * command is given. Which choices are visible depends on the Visual Studio version reported by
 * IResourceManager.
 */
using System;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Resources;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant
{
    public class DiffToolViewModel : StorageEntityViewModelBase<DiffToolOptions>
    {
        private readonly OptionsViewModel optionsViewModel;
        private bool isWarningTextBoxVisible;

        public DiffToolViewModel(OptionsViewModel optionsViewModel)
            : base(ReviewAssistantOptions.Instance.DiffToolOptions)
        {
            this.optionsViewModel = optionsViewModel;
        }

        public OptionsViewModel Options
        {
            get { return optionsViewModel; }
        }

        #region DiffToolOptions properties

        public DiffToolOptions.ComparerType ComparerType
        {
            get { return Editable.ComparisonType; }
            set
            {
                // Runs only on an actual change. The warning shows for ThirdParty, or for
                // CodeCompare when GetVsVersion returns 10. Single-window comparison is turned off
                // only for ThirdParty. Both are set before ComparisonType itself is updated.
                if (ComparerType != value)
                {
                    IsWarningTextBoxVisible = value == DiffToolOptions.ComparerType.ThirdParty ||
                                              (value == DiffToolOptions.ComparerType.CodeCompare && GlobalServiceProvider.GetService<IResourceManager>().GetVsVersion() == 10);
                    UseSingleDiffToolWindowForComparison = value != DiffToolOptions.ComparerType.ThirdParty;
                    BeginUpdate();
                    try { Editable.ComparisonType = value; }
                    finally { EndUpdate(); }
                }
            }
        }

        public bool IsCodeCompareOptionVisible
        {
            // Offered only when GetVsVersion returns a value below 17.
            get { return GlobalServiceProvider.GetService<IResourceManager>().GetVsVersion() < 17; }
        }

        public bool IsWarningTextBoxVisible
        {
            get { return isWarningTextBoxVisible; }
            set
            {
                // Raises PropertyChanged only on an actual change.
                if (IsWarningTextBoxVisible != value)
                {
                    isWarningTextBoxVisible = value;
                    OnPropertyChanged("IsWarningTextBoxVisible");
                }
            }
        }

        public string ThirdPartyComparisonCommand
        {
            get { return Editable.ThirdPartyComparisonCommand; }
            set { BeginUpdate(); try { Editable.ThirdPartyComparisonCommand = value; } finally { EndUpdate(); } }
        }

        public string ThirdPartyComparisonArgs
        {
            get { return Editable.ThirdPartyComparisonArgs; }
            set { BeginUpdate(); try { Editable.ThirdPartyComparisonArgs = value; } finally { EndUpdate(); } }
        }

        public bool UseSingleDiffToolWindowForComparison
        {
            get { return Editable.UseSingleDiffToolWindowForComparison; }
            set { BeginUpdate(); try { Editable.UseSingleDiffToolWindowForComparison = value; } finally { EndUpdate(); } }
        }

        #endregion

        public override bool ContainEntity(DiffToolOptions entity)
        {
            throw new NotImplementedException();
        }

        public override bool Validate()
        {
            var result = base.Validate();

            // A blank or whitespace-only command with ThirdParty selected adds an error and fails
            // validation, even if base validation passed.
            if (Editable.ComparisonType == DiffToolOptions.ComparerType.ThirdParty && string.IsNullOrWhiteSpace(Editable.ThirdPartyComparisonCommand))
            {
                Errors.Add(new EntityViewModelError(Strings.ThirdPartyError));
                result = false;
            }

            return result;
        }

        protected override Contracts.OperationResult ApplyEntity()
        {
            // Trimming goes through the properties, so each write happens inside
            // BeginUpdate/EndUpdate before Entity.Assign copies the values; null values are left
            // as they are.
            if (ThirdPartyComparisonArgs != null)
                ThirdPartyComparisonArgs = ThirdPartyComparisonArgs.Trim();

            if (ThirdPartyComparisonCommand != null)
                ThirdPartyComparisonCommand = ThirdPartyComparisonCommand.Trim();

            Entity.Assign(Editable);

            UpdateAllProperties();

            return Contracts.OperationResult.Ok;
        }
    }
}
