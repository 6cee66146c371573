/*
 * Describes a source repository within a project: connection info, row info, description and
 * working directory, as a change-tracked data-contract model. Info and RowInfo are owned child
 * objects whose Changed events are forwarded to OnChange. The working directory falls back to
 * DefaultWorkingDirectory unless a custom value is held. That custom value is not a data member,
 * so only OnAssigned copies it. As in ProjectUser, the Project reference is set after creation and
 * then pins ProjectId to the project's Id.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.Models
{
  [DataContract]
  public class Repository : ModelBase<Repository>, IGuidItem, IRowInfoItem
  {
    #region Fields
    private Guid _id;
    //This field is assigned in the constructor, so we do not need additional assignment here.
    private RepositoryInfo _info;
    //This field is assigned in the constructor, so we do not need additional assignment here.
    private RowInfo _rowInfo;
    //Default assignment is null. Assigned here for readability.
    //_workingDirectory equals _defaultWorkingDirectory until you change it
    private string _defaultWorkingDirectory;
    //Default assignment is false.
    private bool _isDeleted;
    //Default assignment is Guid.Empty.
    private Guid _projectId;
    //Default assignment is null. Assigned here for readability.
    private string _description;
    private Project _project;
    /// <summary>
    /// Null means no custom directory is used. Any non-null value, even an empty string, is in use
    /// and overrides the default.
    /// </summary>
    private string _customWorkingDirectory;
    #endregion
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the Repository class.
    /// </summary>
    public Repository()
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
          // Reading Project before it is set throws InvalidOperationException. Deserialized
          // instances start without it.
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
        // Copies the project's Id into ProjectId. _project is already assigned, so
        // OnProjectIdChanging accepts it.
        ProjectId = _project.Id;
      }
    }

    public string WorkingDirectory
    {
      get
      {
        // Example: default X and no custom value gives X. After a custom value Y is set, this
        // gives Y even if the default later changes.
        return _customWorkingDirectory ?? DefaultWorkingDirectory;
      }
      set 
      {
        // Compares with the effective value, so assigning the current default while no custom
        // value exists changes nothing. Otherwise null is stored as an empty string, which keeps
        // UseCustomWorkingDirectory true.
        if (WorkingDirectory != value)
        {         
          // User chose another working directory.
          _customWorkingDirectory = value ?? String.Empty;
          // Raises OnChange without the BeginUpdate and EndUpdate bracket used by the data-member
          // setters.
          OnChange();
        } 
      }
    }

    public bool UseCustomWorkingDirectory
    {
      get
      {
        return _customWorkingDirectory != null;
      }
      set
      {
        if (UseCustomWorkingDirectory != value)
        {
          // Turning it on seeds the custom value with the current default, or an empty string if
          // the default is null, so WorkingDirectory reads the same right after the switch.
          // Turning it off discards the custom value and falls back to the default.
          _customWorkingDirectory = value ? DefaultWorkingDirectory ?? String.Empty : null; 
          OnChange();
        }
      }
    }

    /// <summary>
    /// Gets or sets the Id
    /// </summary>
    [DataMember]
    public Guid Id
    {
      get { return _id; }
      set
      {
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
    /// Gets or sets the Info
    /// </summary>
    [DataMember]
    public RepositoryInfo Info
    {
      get { return _info; }
      set
      {
        // Compared by reference. The Changed handler is moved from the old RepositoryInfo to the
        // new one, and a null value leaves nothing subscribed.
        if (!Object.ReferenceEquals(_info, value))
        {
          BeginUpdate();
          try
          {
            if (_info != null)
            {
              _info.Changed.RemoveHandler(this, new EventHandler(this.ComplexTypeValuesChanged));
            }
            _info = value;
            if (_info != null)
            {
              _info.Changed.AddHandler(this, new EventHandler(this.ComplexTypeValuesChanged));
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
    /// Gets or sets the RowInfo
    /// </summary>
    [DataMember]
    public RowInfo RowInfo
    {
      get { return _rowInfo; }
      set
      {
        // Same reference swap as Info, so only the held RowInfo forwards changes.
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
    /// Gets or sets the DefaultWorkingDirectory
    /// </summary>
    [DataMember]
    public string DefaultWorkingDirectory
    {
      get { return _defaultWorkingDirectory; }
      set
      {
        if (_defaultWorkingDirectory != value)
        {
          BeginUpdate();
          try
          {
            _defaultWorkingDirectory = value;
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
    public Guid ProjectId
    {
      get { return _projectId; }
      set
      {
        if (_projectId != value)
        {
          // Runs before BeginUpdate, so a value that differs from the set project's Id throws
          // before anything changes.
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

    /// <summary>
    /// Gets or sets the Description
    /// </summary>
    [DataMember]
    public string Description
    {
      get { return _description; }
      set
      {
        if (_description != value)
        {
          BeginUpdate();
          try
          {
            _description = value;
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

    #region Serialization

    //Search for StreamingContext here:
    //http://msdn.microsoft.com/library/system.runtime.serialization.iserializable.aspx
    [OnDeserializing]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void OnDeserializing(StreamingContext context)
    {
      OnCreatedInternal();
    }
    #endregion Serialization

    #region Assign methods

    protected override void OnAssigned(Repository obj)
    {
      base.OnAssigned(obj);

      // The flag is set before WorkingDirectory. Turning it on seeds the custom slot, then the
      // effective value is copied. If the source uses no custom directory but this object's
      // DefaultWorkingDirectory differs from the source's, the next line stores the source's
      // default as a custom value and the flag turns back on.
      this.UseCustomWorkingDirectory = obj.UseCustomWorkingDirectory;
      this.WorkingDirectory = obj.WorkingDirectory;
    }

    protected override void AssignInternal(Repository obj)
    {
      this.Id = obj.Id;
      // Info and RowInfo are copied into the existing instances, which keep the subscriptions made
      // in OnCreatedInternal.
      this.Info.Assign(obj.Info);
      this.RowInfo.Assign(obj.RowInfo);
      this.DefaultWorkingDirectory = obj.DefaultWorkingDirectory;
      this.IsDeleted = obj.IsDeleted;
      // Throws from OnProjectIdChanging if Project is already set and obj has a different
      // ProjectId.
      this.ProjectId = obj.ProjectId;
      this.Description = obj.Description;
    }
    #endregion Assign methods

    private void OnProjectIdChanging(Guid value)
    {
      // Before Project is set, any ProjectId is accepted, for example during deserialization or
      // Assign.
      if (_project != null)
      {
        if (value != _project.Id)
        {
          throw new InvalidOperationException();
        }
      }
    }

    /// <summary>
    /// Creates both owned child objects and subscribes to their Changed events. Called from the
    /// constructor and from OnDeserializing, because deserialization skips the constructor.
    /// </summary>
    private void OnCreatedInternal()
    {
      _info = new RepositoryInfo();
      _info.Changed.AddHandler(this, new EventHandler(this.ComplexTypeValuesChanged));

      _rowInfo = new RowInfo();
      _rowInfo.Changed.AddHandler(this, new EventHandler(this.ComplexTypeValuesChanged));
    }

    private void ComplexTypeValuesChanged(object sender, EventArgs e)
    {
      OnChange();
    }
  }
}
