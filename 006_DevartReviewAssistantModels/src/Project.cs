using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Security.Principal;
using Devart.Common;
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.Models
{
  /// <summary>
  /// Allows to store and manage projects.
  /// </summary>
  [DataContract]
  public class Project : ModelBase<Project>, IGuidItem, IRowInfoItem, IStorageContextHolder
  {
    #region Fields
    private Guid _id;
    //This field is assigned in the constructor, so we do not need additional assignment here.
    private RowInfo _rowInfo;
    //Default assignment is false. Assigned here for readability.
    private bool _isDeleted;
    private string _name = "Project" ;
    //Default assignment is false. Assigned here for readability.
    private bool _simpleWorkflow;
    //Default assignment is null. Assigned here for readability
    private string _externalServerUrl;
    //Default assignment is null. Assigned here for readability
    private string _externalProjectId;
    //Default assignment is false. Assigned here for readability.
    private bool _allowReviewWithoutReviewers;
    //Default assignment is null. Assigned here for readability.
    private IStorageContext _context;
    //This field is assigned in the constructor, so we do not need additional assignment here.
    private ProjectUserCollection _users;
    //This field is assigned in the constructor, so we do not need additional assignment here.
    private RepositoryCollection _repositories;
    #endregion
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the Project class.
    /// </summary>
    public Project()
    {
      OnCreatedInternal();
    }

    #endregion Constructors

    #region Primitive properties

    [DataMember]
    public bool IsReadOnly { get; set; }
    
    public IStorageContext Context
    {
      get
      {
        if (_context == null)
        {
          throw new InvalidOperationException("Context is not initialized.");
        }
        return _context;
      }
      set
      {
        _context = value;
      }
    }

    public ProjectUserCollection Users 
    { 
      get 
      { 
        return _users; 
      } 
    }

    public RepositoryCollection Repositories
    {
      get 
      { 
        return _repositories; 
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
    /// Gets or sets the Name
    /// </summary>
    [DataMember]
    public string Name
    {
      get { return _name; }
      set
      {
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

    /// <summary>
    /// Gets or sets the RowInfo
    /// </summary>
    [DataMember]
    public RowInfo RowInfo
    {
      get { return _rowInfo; }
      set
      {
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

    /// <summary>
    /// Gets or sets the SimpleWorkflow
    /// </summary>
    [DataMember]
    public bool SimpleWorkflow
    {
      get { return _simpleWorkflow; }
      set
      {
        if (_simpleWorkflow != value)
        {
          BeginUpdate();
          try
          {
            _simpleWorkflow = value;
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
    /// Gets or sets the ExternalServerUrl
    /// </summary>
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

    /// <summary>
    /// Gets or sets the ExternalProjectId
    /// </summary>
    [DataMember]
    public string ExternalProjectId
    {
      get { return _externalProjectId; }
      set
      {
        if (_externalProjectId != value)
        {
          BeginUpdate();
          try
          {
            _externalProjectId = value;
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
    /// Gets or sets the AllowReviewWithoutReviewers
    /// </summary>
    [DataMember]
    public bool AllowReviewWithoutReviewers
    {
      get { return _allowReviewWithoutReviewers; }
      set
      {
        if (_allowReviewWithoutReviewers != value)
        {
          BeginUpdate();
          try
          {
            _allowReviewWithoutReviewers = value;
            OnChange();
          }
          finally
          {
            EndUpdate();
          }
        }
      }
    }

    #endregion Primitive properties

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

    protected override void OnAssigned(Project obj)
    {
      base.OnAssigned(obj);

      Users.Assign(obj.Users, 
        newUser =>
        {
          //This user may be deserialized with Project as null.
          //We just assign this user to this Project in this Assign method.
          newUser.Project = this;
        });

      Repositories.Assign(obj.Repositories,
        newRepository =>
        {
          //This repository may be deserialized with Project as null.
          //We just assign this repository to this Project in this Assign method.
          newRepository.Project = this;
        });
    }

    protected override void AssignInternal(Project obj)
    {
      this.Id = obj.Id;
      this.Name = obj.Name;
      this.RowInfo.Assign(obj.RowInfo);
      this.IsDeleted = obj.IsDeleted;
      this.SimpleWorkflow = obj.SimpleWorkflow;
      this.ExternalServerUrl = obj.ExternalServerUrl;
      this.ExternalProjectId = obj.ExternalProjectId;
      this.AllowReviewWithoutReviewers = obj.AllowReviewWithoutReviewers;
    }

    #endregion Assign methods

    private void OnCreated()
    {
      _users = new ProjectUserCollection();
      _repositories = new RepositoryCollection();
    }

    private void OnCreatedInternal()
    {
      _rowInfo = new RowInfo();
      _rowInfo.Changed.AddHandler(this, new EventHandler(this.ComplexTypeValuesChanged));
      OnCreated();
    }

    private void ComplexTypeValuesChanged(object sender, EventArgs e)
    {
      OnChange();
    }
  }
}
