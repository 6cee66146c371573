/*
 * Links a user to a project with a role, as a change-tracked model that can be data-contract
 * serialized. Each data-member setter skips equal values and wraps the write in BeginUpdate,
 * OnChange and EndUpdate. Edits inside the owned RowInfo reach OnChange through
 * ComplexTypeValuesChanged. The Project reference is not a data member, so it must be set after
 * creation or deserialization; Project.OnAssigned does this for its users. Once set, it pins
 * ProjectId to that project's Id. User is looked up on demand through Project.Context.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.Models
{
  [DataContract]
  public class ProjectUser : ModelBase<ProjectUser>, IGuidItem, IRowInfoItem
  {
    #region Fields
    private Guid _id;
    private Common.ProjectRole _role;
    //This field is assigned in the constructor, so we do not need additional assignment here.
    private RowInfo _rowInfo;
    //Default assignment is false. Assigned here for readability.
    private bool _isDeleted;
    //Default assignment is Guid.Empty.
    private Guid _userId;
    //Default assignment is Guid.Empty.
    private Guid _projectId;
    //Default assignment is null. Assigned here for readability.
    private Project _project;
    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the ProjectUser class.
    /// </summary>
    public ProjectUser()
    {
      OnCreatedInternal();
    }
    #endregion Constructors

    #region Primitive properties
    public Project Project
    {
      get
      {
        if (_project == null)
        {
          // Reading Project before it is set throws, so User also fails on a freshly created or
          // deserialized instance.
          throw new InvalidOperationException("Context is not initialized.");
        }
        return _project;
      }
      set
      {
        if (value == null)
        {
          throw new ArgumentNullException();
        }
        _project = value;
        // Copies the project's Id into ProjectId. _project is already assigned here, so
        // OnProjectIdChanging sees a matching Id and lets it through.
        ProjectId = _project.Id;
      }
    }
  
    public User User
    {
      get
      {
        // Resolves the user by UserId through the project's storage context on every read. Nothing
        // is cached. Both Project and Project.Context must be set, or their getters throw
        // InvalidOperationException.
        return Project.Context.Users.GetItemById(UserId);
      }
      set
      {
        // A null value is ignored and leaves UserId unchanged.
        if (value != null)
        {
          UserId = value.Id;
        }
      }
    }

    private void OnProjectIdChanging(Guid value)
    {
      // Before Project is set, any ProjectId is accepted. After that, only the project's own Id
      // is. Example: with Project.Id = A, setting ProjectId to B throws.
      if (_project != null)
      {
        if (value != _project.Id)
        {
          throw new InvalidOperationException();
        }
      }
    }
    #endregion

    #region Primitive properties

    /// <summary>
    /// Gets or sets the Id
    /// </summary>
    [DataMember]
    public Guid Id
    {
      get {return _id;}
      set
      {
        // Equal values are skipped, so OnChange runs only on a real change. EndUpdate sits in
        // finally so the update bracket closes even if OnChange throws.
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
    
    /// <summary>
    /// Gets or sets the Role
    /// </summary>
    [DataMember]
    public ProjectRole Role
    {
      get {return _role;}
      set
      {
        if (_role != value)
        {
          BeginUpdate();
          try
          {
            _role = value;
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
    /// Gets or sets the RowInfo
    /// </summary>
    [DataMember]
    public RowInfo RowInfo
    {
      get { return _rowInfo; }
      set
      {
        // Compared by reference. The handler is moved from the old RowInfo to the new one, so
        // notifications come only from the instance now held. Null leaves no subscription.
        if (!Object.ReferenceEquals(_rowInfo, value))
        {
          BeginUpdate();
          try
          {
            if (_rowInfo != null)
            {
              _rowInfo.Changed.RemoveHandler(this, new EventHandler(this.ComplexTypeValuesChanged));
            }
            _rowInfo = value;
            if (_rowInfo != null)
            {
              _rowInfo.Changed.AddHandler(this, new EventHandler(this.ComplexTypeValuesChanged));
            }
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
    /// Gets or sets the IsDeleted
    /// </summary>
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
    
    [DataMember]
    public Guid UserId
    {
      get {return _userId;}
      set
      {
        if (_userId != value)
        {
          BeginUpdate();
          try
          {
            _userId = value;
            OnChange();
          }
          finally
          {
            EndUpdate();
          }
        }
      }
    }
    
    [DataMember]
    public Guid ProjectId
    {
      get {return _projectId;}
      set
      {
        if (_projectId != value)
        {
          // The check runs before BeginUpdate, so a rejected value throws before any update is
          // opened or the field is changed.
          OnProjectIdChanging(value);
          BeginUpdate();
          try
          {
            _projectId = value;
            OnChange();
          }
          finally
          {
            EndUpdate();
          }
        }
      }
    }
    #endregion

    /// <summary>
    /// Creates the owned RowInfo and subscribes to its Changed event. The constructor and
    /// OnDeserializing both call it, because data contract deserialization does not run
    /// constructors.
    /// </summary>
    private void OnCreatedInternal()
    {
      _rowInfo = new RowInfo();
      _rowInfo.Changed.AddHandler(this, new EventHandler(this.ComplexTypeValuesChanged));
    }

    private void ComplexTypeValuesChanged(object sender, EventArgs e)
    {
      OnChange();
    }

    #region Assign methods

    protected override void AssignInternal(ProjectUser obj)
    {
      this.Id = obj.Id;
      this.Role = obj.Role;
      // RowInfo is copied into the existing instance rather than replaced, so the subscription
      // from OnCreatedInternal stays in place.
      this.RowInfo.Assign(obj.RowInfo);
      this.IsDeleted = obj.IsDeleted;
      this.UserId = obj.UserId;
      // If Project is already set and obj carries a different ProjectId, this throws from
      // OnProjectIdChanging. By then the earlier fields have already been copied.
      this.ProjectId = obj.ProjectId;
    }

    #endregion Assign methods

    #region Serialization
    //Search for StreamingContext here:
    //http://msdn.microsoft.com/library/system.runtime.serialization.iserializable.aspx
    [EditorBrowsable(EditorBrowsableState.Never)]
    [OnDeserializing]
    public void OnDeserializing(StreamingContext context)
    {
      // Runs before members are read, so a RowInfo exists when the serialized one is set through
      // the RowInfo property. That setter then moves the subscription to it.
      OnCreatedInternal();
    }
    #endregion Serialization
  }
}
