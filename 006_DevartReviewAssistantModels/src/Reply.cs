/*
 * Holds a reply's text, author id and parent comment id as a change-tracked, data-contract model.
 * Setters skip equal values and wrap each write in BeginUpdate, OnChange and EndUpdate. Edits
 * inside the owned RowInfo reach OnChange through ComplexTypeValuesChanged. Comment and Author
 * store only ids and resolve them on each read through Context. Context is not serialized and must
 * be assigned before either is read.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.Models
{
  [DataContract]
  public class Reply : ModelBase<Reply>, IGuidItem, IRowInfoItem, IStorageContextHolder
  {
    #region Fields
    private Guid _id;
    //Default assignment is null. Assigned here for readability.
    private string _text;
    //This field is assigned in the constructor, so we do not need additional assignment here.
    private RowInfo _rowInfo;
    //Default assignment is false. Assigned here for readability.
    private bool _isDeleted;
    //Default assignment is Guid.Empty.
    private Guid _authorId;
    //Default assignment is Guid.Empty.
    private Guid _commentId;
    //Default assignment is null. Assigned here for readability.
    private IStorageContext _context;
    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the Reply class.
    /// </summary>
    public Reply()
    {
      OnCreatedInternal();
    }
    #endregion Constructors

    #region Primitive properties

    /// <summary>
    /// Gets or sets the Id
    /// </summary>
    [DataMember]
    public Guid Id
    {
      get { return _id; }
      set
      {
        // Equal values are skipped, so OnChange runs only on a real change. EndUpdate is in
        // finally so the bracket closes even if OnChange throws.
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
    /// Gets or sets the Text
    /// </summary>
    [DataMember]
    public string Text
    {
      get { return _text; }
      set
      {
        // Strings are compared by value, so assigning an equal string raises no change.
        if (_text != value)
        {
          BeginUpdate();
          try
          {
            _text = value;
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
        // Compared by reference. The handler moves from the old RowInfo to the new one, so only
        // the held instance notifies. A null value leaves nothing subscribed.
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
    public Guid AuthorId
    {
      get {return _authorId;}
      set
      {
        if (_authorId != value)
        {
          BeginUpdate();
          try
          {
            _authorId = value;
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
    public Guid CommentId
    {
      get {return _commentId;}
      set
      {
        if (_commentId != value)
        {
          BeginUpdate();
          try
          {
            _commentId = value;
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

    public IStorageContext Context
    {
      get
      {
        // Reading Context before it is assigned throws InvalidOperationException. The setter
        // accepts null and raises no change notification.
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

    public Comment Comment
    {
      get
      {
        // Looks the comment up by CommentId in the context on each read. Nothing is cached, so
        // changing CommentId changes what this returns.
        return Context.Comments.GetItemById(CommentId);
      }
      set
      {
        // Unlike ProjectUser.User, a null value here throws ArgumentNullException instead of being
        // ignored. Only the id is stored.
        if(value == null)
        {
          throw new ArgumentNullException();
        }
        else
        {
          CommentId = value.Id;
        }
      }
    }

    public User Author
    {
      get
      {
        // Resolved on each read from the context's user set by AuthorId. It requires Context to be
        // assigned.
        return Context.Users.GetItemById(AuthorId);
      }
      set
      {
        if (value == null)
        {
          throw new ArgumentNullException();
        }
        else
        {
          AuthorId = value.Id;
        }
      }
    }

    #region Serialization
    //Search for StreamingContext here:
    //http://msdn.microsoft.com/library/system.runtime.serialization.iserializable.aspx
    [EditorBrowsable(EditorBrowsableState.Never)]
    [OnDeserializing]
    public void OnDeserializing(StreamingContext context)
    {
      // Runs before members are read, so the RowInfo subscription exists when the serialized
      // RowInfo is passed to the setter. Deserialization skips the constructor.
      OnCreatedInternal();
    }
    #endregion Serialization

    #region Assign methods
    protected override void AssignInternal(Reply obj)
    {
      this.Id = obj.Id;
      this.Text = obj.Text;
      // RowInfo is copied into the existing instance, which keeps its subscription.
      this.RowInfo.Assign(obj.RowInfo);
      this.IsDeleted = obj.IsDeleted;
      this.AuthorId = obj.AuthorId;
      // Context is not copied, so the target keeps its own storage context.
      this.CommentId = obj.CommentId;
    }
    #endregion Assign methods

    /// <summary>
    /// Creates the owned RowInfo and subscribes to its Changed event. Called from both the
    /// constructor and OnDeserializing.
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
  }
}
