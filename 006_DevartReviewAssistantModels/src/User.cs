/*
 * Holds a user account as a data-contract model: identity, login, display and contact fields, an
 * admin flag, external identifiers, a deletion flag and last activity time. Each setter skips
 * equal values; otherwise it changes the field and calls OnChange inside a BeginUpdate/EndUpdate
 * pair. Two nested objects, RowInfo and NotificationPreferences, are created in OnCreatedInternal.
 * They are wired so their own Changed events also reach OnChange on the user. Context gives access
 * to the storage lookups and must be set before it is read.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Devart.ReviewAssistant.Models
{
    /// <summary>
    /// Only DataMember members are serialized. Context carries none, so a deserialized user has no
    /// context until one is assigned.
    /// </summary>
    [DataContract]
    public class User : ModelBase<User>, IGuidItem, IRowInfoItem, IStorageContextHolder
    {
        private Guid _id;
        [DataMember]
        public Guid Id
        {
            get { return _id; }
            set
            {
                // The equality test keeps re-assigning the same value from raising a change. The
                // finally block makes EndUpdate run even if OnChange throws.
                if (_id != value)
                {
                    BeginUpdate();
                    try
                    {
                        _id = value;
                        OnChange();
                    }
                    finally
                    {
                        EndUpdate();
                    }
                }
            }
        }

        private string _name;
        /// <summary>
        /// login Name.
        /// </summary>
        [DataMember]
        public string Name
        {
            get { return _name; }
            set
            {
                // String != compares values, so assigning an equal but distinct string instance
                // raises no change.
                if (_name != value)
                {
                    BeginUpdate();
                    try
                    {
                        _name = value;
                        OnChange();
                    }
                    finally
                    {
                        EndUpdate();
                    }
                }
            }
        }

        private Guid? _principalGuid;
        /// <summary>
        /// If user is implicit watcher, this is never null.
        /// Indicates user which this user substitutes if not null.
        /// For regular user this is null.
        /// </summary>
        [DataMember]
        public Guid? PrincipalGuid
        {
            get { return _principalGuid; }
            set
            {
                // Nullable comparison: switching between null and Guid.Empty counts as a change,
                // since the two are unequal.
                if (_principalGuid != value)
                {
                    BeginUpdate();
                    try
                    {
                        _principalGuid = value;
                        OnChange();
                    }
                    finally
                    {
                        EndUpdate();
                    }
                }
            }
        }

        private string _initials;
        [DataMember]
        public string Initials
        {
            get { return _initials; }
            set
            {
                if (_initials != value)
                {
                    BeginUpdate();
                    try
                    {
                        _initials = value;
                        OnChange();
                    }
                    finally
                    {
                        EndUpdate();
                    }
                }
            }
        }

        private string _password;
        [DataMember]
        public string Password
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

        private string _fullName;
        [DataMember]
        public string FullName
        {
            get { return _fullName; }
            set
            {
                if (_fullName != value)
                {
                    BeginUpdate();
                    try
                    {
                        _fullName = value;
                        OnChange();
                    }
                    finally
                    {
                        EndUpdate();
                    }
                }
            }
        }

        private bool _isAdmin;
        [DataMember]
        public bool IsAdmin
        {
            get { return _isAdmin; }
            set
            {
                if (_isAdmin != value)
                {
                    BeginUpdate();
                    try
                    {
                        _isAdmin = value;
                        OnChange();
                    }
                    finally
                    {
                        EndUpdate();
                    }
                }
            }
        }

        private string _email;
        [DataMember]
        public string Email
        {
            get { return _email; }
            set
            {
                if (_email != value)
                {
                    BeginUpdate();
                    try
                    {
                        _email = value;
                        OnChange();
                    }
                    finally
                    {
                        EndUpdate();
                    }
                }
            }
        }

        private RowInfo _rowInfo;
        [DataMember]
        public RowInfo RowInfo
        {
            get { return _rowInfo; }
            set
            {
                // Compared by reference because RowInfo is a mutable object. Assigning the same
                // instance again does nothing, while a different instance with equal contents
                // still counts as a change.
                if (!ReferenceEquals(_rowInfo, value))
                {
                    BeginUpdate();
                    try
                    {
                        // The handler moves from the old object to the new one, so only the
                        // attached RowInfo marks this user changed.
                        if (_rowInfo != null)
                            _rowInfo.Changed.RemoveHandler(this, ComplexTypeValuesChanged);
                        _rowInfo = value;
                        if (_rowInfo != null)
                            _rowInfo.Changed.AddHandler(this, ComplexTypeValuesChanged);
                        OnChange();
                    }
                    finally
                    {
                        EndUpdate();
                    }
                }
            }
        }

        private bool _isDeleted;
        [DataMember]
        public bool IsDeleted
        {
            get { return _isDeleted; }
            set
            {
                if (_isDeleted != value)
                {
                    BeginUpdate();
                    try
                    {
                        _isDeleted = value;
                        OnChange();
                    }
                    finally
                    {
                        EndUpdate();
                    }
                }
            }
        }

        private string _externalServerUrl;
        [DataMember]
        public string ExternalServerUrl
        {
            get { return _externalServerUrl; }
            set
            {
                if (_externalServerUrl != value)
                {
                    BeginUpdate();
                    try
                    {
                        _externalServerUrl = value;
                        OnChange();
                    }
                    finally
                    {
                        EndUpdate();
                    }
                }
            }
        }

        private string _externalUserId;
        [DataMember]
        public string ExternalUserId
        {
            get { return _externalUserId; }
            set
            {
                if (_externalUserId != value)
                {
                    BeginUpdate();
                    try
                    {
                        _externalUserId = value;
                        OnChange();
                    }
                    finally
                    {
                        EndUpdate();
                    }
                }
            }
        }

        private NotificationPreferences _notificationPreferences;
        [DataMember]
        public NotificationPreferences NotificationPreferences
        {
            get { return _notificationPreferences; }
            set
            {
                // Same handler swap as RowInfo: only the attached preferences object forwards its
                // Changed event to this user.
                if (!ReferenceEquals(_notificationPreferences, value))
                {
                    BeginUpdate();
                    try
                    {
                        if (_notificationPreferences != null)
                            _notificationPreferences.Changed.RemoveHandler(this, ComplexTypeValuesChanged);
                        _notificationPreferences = value;
                        if (_notificationPreferences != null)
                            _notificationPreferences.Changed.AddHandler(this, ComplexTypeValuesChanged);
                        OnChange();
                    }
                    finally
                    {
                        EndUpdate();
                    }
                }
            }
        }

        private DateTime? _lastActivity;
        [DataMember]
        public DateTime? LastActivity
        {
            get { return _lastActivity; }
            set
            {
                // Nullable DateTime comparison: null versus a value is a change, and two equal
                // values are not.
                if (_lastActivity != value)
                {
                    BeginUpdate();
                    try
                    {
                        _lastActivity = value;
                        OnChange();
                    }
                    finally
                    {
                        EndUpdate();
                    }
                }
            }
        }

        #region Constructors and other regular members

        /// <summary>
        /// Creates the two nested objects, so RowInfo and NotificationPreferences are non-null on a
        /// new user.
        /// </summary>
        public User()
        {
            OnCreatedInternal();
        }

        /// <summary>
        /// Forwards a Changed event from RowInfo or NotificationPreferences into this user's
        /// OnChange. Edits to nested fields then look like edits to the user.
        /// </summary>
        private void ComplexTypeValuesChanged(object sender, EventArgs e)
        {
            OnChange();
        }


        /// <summary>
        /// Copies every persisted field from obj. The two nested objects are copied with Assign
        /// into the existing instances, not replaced, so the handlers wired in OnCreatedInternal
        /// stay attached. Context is not copied.
        /// </summary>
        protected override void AssignInternal(User obj)
        {
            Id = obj.Id;
            Name = obj.Name;
            PrincipalGuid = obj.PrincipalGuid;
            Initials = obj.Initials;
            Password = obj.Password;
            FullName = obj.FullName;
            IsAdmin = obj.IsAdmin;
            Email = obj.Email;
            RowInfo.Assign(obj.RowInfo);
            IsDeleted = obj.IsDeleted;
            ExternalServerUrl = obj.ExternalServerUrl;
            ExternalUserId = obj.ExternalUserId;
            NotificationPreferences.Assign(obj.NotificationPreferences);
            LastActivity = obj.LastActivity;
        }

        #endregion

        #region Serialization

        /// <summary>
        /// DataContract deserialization does not run constructors, so this callback creates the
        /// nested objects the constructor would have made before members are read. A deserialized
        /// RowInfo or NotificationPreferences then arrives through its setter, which moves the
        /// handler to it.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [OnDeserializing]
        public void OnDeserializing(StreamingContext context)
        {
            OnCreatedInternal();
        }

        /// <summary>
        /// Writes the fields directly instead of using the setters, so creating the defaults raises
        /// no change.
        /// </summary>
        private void OnCreatedInternal()
        {
            _rowInfo = new RowInfo();
            _rowInfo.Changed.AddHandler(this, ComplexTypeValuesChanged);
            _notificationPreferences = new NotificationPreferences();
            _notificationPreferences.Changed.AddHandler(this, ComplexTypeValuesChanged);
        }

        #endregion
        public IStorageContext Context
        {
            // Throws InvalidOperationException when no context has been set, instead of returning
            // null. The setter accepts null, which makes the getter throw again.
            get
            {
                if (_context == null)
                    throw new InvalidOperationException(Resources_En.NoContextError);
                return _context;
            }
            set { _context = value; }
        }

        private IStorageContext _context;
    }
}
