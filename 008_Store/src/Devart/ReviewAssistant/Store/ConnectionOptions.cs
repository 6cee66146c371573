/*
 * Holds connection and auto-update settings: server URL, timeout, user name, password, a Windows
 * authentication flag and auto-update options. Every setter ignores an unchanged value and
 * otherwise stores it and raises OnChange inside BeginUpdate/EndUpdate; Timeout and
 * AutoUpdateMinutes clamp the stored value to fixed ranges. The constructor sets nothing, so a new
 * instance starts with null strings, false flags and zero numbers.
 */
using System;

using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant.Store
{
    public class ConnectionOptions : ModelBase<ConnectionOptions>
    {
        public ConnectionOptions()
        {
        }


        private String _serverUrl;
        private Int32 _timeout;
        private String _userName;
        private String _password;
        private Boolean useWindowsAuthentication;
        private Boolean isAutoUpdate;
        private Boolean isAutoUpdateOnlyOnStartup;
        private Int32 autoUpdateMinutes;


        public String ServerUrl
        {
            get { return _serverUrl; }
            set
            {
                if (_serverUrl != value)
                {
                    BeginUpdate();
                    try
                    {
                        _serverUrl = value;
                        OnChange();
                    }
                    finally
                    {
                        EndUpdate();
                    }
                }
            }
        }

        public Int32 Timeout
        {
            get { return _timeout; }
            set
            {
                if (_timeout != value)
                {
                    BeginUpdate();
                    try
                    {
                        // Clamped to 0–600: 900 stores 600 and -5 stores 0. The check above
                        // compares the unclamped value, so assigning 900 while 600 is stored still
                        // runs the update and raises a change.
                        _timeout = Math.Max(0, Math.Min(value, 600));
                        OnChange();
                    }
                    finally
                    {
                        EndUpdate();
                    }
                }
            }
        }
        
        public String UserName
        {
            get { return _userName; }
            set
            {
                if (_userName != value)
                {
                    BeginUpdate();
                    try
                    {
                        _userName = value;
                        OnChange();
                    }
                    finally
                    {
                        EndUpdate();
                    }
                }
            }
        }
        
        public String Password
        {
            get { return _password; }
            set
            {
                if (_password != value)
                {
                    BeginUpdate();
                    try
                    {
                        _password = value;
                        OnChange();
                    }
                    finally
                    {
                        EndUpdate();
                    }
                }
            }
        }

        public Boolean UseWindowsAuthentication
        {
            get { return useWindowsAuthentication; }
            set
            {
                if (UseWindowsAuthentication != value)
                {
                    BeginUpdate();
                    try
                    {
                        useWindowsAuthentication = value;
                        OnChange();
                    }
                    finally
                    {
                        EndUpdate();
                    }
                }
            }
        }

        public Boolean IsAutoUpdate
        {
            get { return isAutoUpdate; }
            set
            {
                if (isAutoUpdate != value)
                {
                    BeginUpdate();
                    try
                    {
                        isAutoUpdate = value;
                        OnChange();
                    }
                    finally
                    {
                        EndUpdate();
                    }
                }
            }
        }

        public Boolean IsAutoUpdateOnlyOnStartup
        {
            get { return isAutoUpdateOnlyOnStartup; }
            set
            {
                if (isAutoUpdateOnlyOnStartup != value)
                {
                    BeginUpdate();
                    try
                    {
                        isAutoUpdateOnlyOnStartup = value;
                        OnChange();
                    }
                    finally
                    {
                        EndUpdate();
                    }
                }
            }
        }

        public Int32 AutoUpdateMinutes
        {
            get { return autoUpdateMinutes; }
            set
            {
                if (autoUpdateMinutes != value)
                {
                    BeginUpdate();
                    try
                    {
                        // Clamped to 1–15: 0 stores 1 and 30 stores 15. A new instance holds 0
                        // until first set, because only the setter clamps.
                        autoUpdateMinutes = Math.Max(1, Math.Min(15, value));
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
        /// Raises a change notification without altering any value.
        /// </summary>
        public void Update()
        {
            OnChange();
        }


        /// <summary>
        /// Copies through the setters, so the ranges are reapplied and only differing values raise
        /// changes; obj must not be null.
        /// </summary>
        protected override void AssignInternal(ConnectionOptions obj)
        {
            ServerUrl = obj.ServerUrl;
            Timeout = obj.Timeout;
            UserName = obj.UserName;
            Password = obj.Password;
            UseWindowsAuthentication = obj.UseWindowsAuthentication;
            IsAutoUpdate = obj.IsAutoUpdate;
            IsAutoUpdateOnlyOnStartup = obj.IsAutoUpdateOnlyOnStartup;
            AutoUpdateMinutes = obj.AutoUpdateMinutes;
        }
    }
}
