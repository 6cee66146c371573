/*
 * Holds three Boolean flags, all true by default. Two are public properties that raise change
 * notifications when they change, and their DefaultValue(true) attributes match those defaults, so
 * XmlSerializer omits a value of true. The third has no property and is carried only by
 * AssignInternal.
 */
using System;

using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant.Store
{
    public class ConfirmnationOptions : ModelBase<ConfirmnationOptions>
    {
        public ConfirmnationOptions()
        {
            ResetDefaults();
        }


        private Boolean _askCompareLaunchStandalone;
        private Boolean _showFilterToolTip;
        private Boolean isFilterResetWarningShowEnabled;

        [System.ComponentModel.DefaultValue(true)]
        public Boolean AskCompareLaunchStandalone
        {
            get { return _askCompareLaunchStandalone; }
            set
            {
                if (_askCompareLaunchStandalone != value)
                {
                    BeginUpdate();
                    try
                    {
                        _askCompareLaunchStandalone = value;
                        OnChange();
                    }
                    finally
                    {
                        EndUpdate();
                    }
                }
            }
        }

        [System.ComponentModel.DefaultValue(true)]
        public Boolean ShowFilterToolTip
        {
            get { return _showFilterToolTip; }
            set
            {
                if (_showFilterToolTip != value)
                {
                    BeginUpdate();
                    try
                    {
                        _showFilterToolTip = value;
                        OnChange();
                    }
                    finally
                    {
                        EndUpdate();
                    }
                }
            }
        }


        /// <summary>
        /// Writes the fields rather than the properties, so no change notification is raised.
        /// </summary>
        internal void ResetDefaults()
        {
            _askCompareLaunchStandalone = true;
            _showFilterToolTip = true;
            isFilterResetWarningShowEnabled = true;
        }


        /// <summary>
        /// Copies fields directly, bypassing setters and their notifications; obj must not be null.
        /// </summary>
        protected override void AssignInternal(ConfirmnationOptions obj)
        {
            _askCompareLaunchStandalone = obj._askCompareLaunchStandalone;
            _showFilterToolTip = obj._showFilterToolTip;
            isFilterResetWarningShowEnabled = obj.isFilterResetWarningShowEnabled;
        }
    }
}
