/*
 * Models one repository attached to a review and reports every property change through the
 * ModelBase update scope. Scalar setters act only when the value differs, and they wrap the write
 * in BeginUpdate/EndUpdate. The owned RowInfo forwards its own changes as changes of this object.
 * The Review link is runtime-only: setting it also sets ReviewId, after which ReviewId cannot move
 * to another id, and Repository is resolved through that review's context. The constructor and
 * deserialization both run OnCreatedInternal, so RowInfo and Editions exist before any member is
 * used.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.Models
{
  [DataContract]
  public class ReviewRepository : ModelBase<ReviewRepository>, IGuidItem, IRowInfoItem
  {
    private Guid _id;
    /// <summary>
    /// Not null after construction or deserialization, and its Changed event is subscribed so that
    /// timestamp or version edits mark this object changed.
    /// </summary>
    private RowInfo _rowInfo;
    private bool _isDeleted;
    private Guid _repositoryId;
    private Guid _reviewId;
    private bool _allowFileAdd;
    private string _branches;
    private ReviewEditionCollection _editions;
    /// <summary>
    /// Not a data member, so it is not serialized and must be set again before Review or Repository
    /// is read.
    /// </summary>
    private Review _review;

    public ReviewRepository()
    {
      OnCreatedInternal();
    }

    [DataMember]
    public Guid Id
    {
      get { return _id; }
      set
      {
        if (_id != value)
        {
          // EndUpdate sits in finally so the update scope closes even if OnChange throws; every
          // setter below follows the same pattern.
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

    [DataMember]
    public RowInfo RowInfo
    {
      get { return _rowInfo; }
      set
      {
        if (_rowInfo != value)
        {
          BeginUpdate();
          try
          {
            // The change handler moves from the old RowInfo to the new one, so a replaced instance
            // stops raising changes here.
            if (_rowInfo != null)
              _rowInfo.Changed.RemoveHandler<ReviewRepository>(this, ComplexTypeValuesChanged);
            _rowInfo = value;
            if (_rowInfo != null)
              _rowInfo.Changed.AddHandler<ReviewRepository>(this, ComplexTypeValuesChanged);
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
    public Guid RepositoryId
    {
      get { return _repositoryId; }
      set
      {
        if (_repositoryId != value)
        {
          BeginUpdate();
          try
          {
            _repositoryId = value;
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
    public Guid ReviewId
    {
      get { return _reviewId; }
      set
      {
        if (_reviewId != value)
        {
          // Throws before any state changes when an attached Review has a different id.
          OnReviewIdChanging(value);
          BeginUpdate();
          try
          {
            _reviewId = value;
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
    public bool AllowFileAdd
    {
      get { return _allowFileAdd; }
      set
      {
        if (_allowFileAdd != value)
        {
          BeginUpdate();
          try
          {
            _allowFileAdd = value;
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
    public string Branches
    {
      get { return _branches; }
      set
      {
        if (_branches != value)
        {
          BeginUpdate();
          try
          {
            _branches = value;
            OnChange();
          }
          finally
          {
            EndUpdate();
          }
        }
      }
    }

    public ReviewEditionCollection Editions
    {
      get { return _editions; }
    }

    public Review Review
    {
      get
      {
        if (_review == null) 
          throw new InvalidOperationException("Review property is not assigned. Use ReviewRepository.Review setter.");
        return _review;
      }
      set
      {
        if (value == null)
          throw new ArgumentNullException();
        // _review is assigned before ReviewId, so OnReviewIdChanging already sees the new review
        // and its id check passes.
        _review = value;
        ReviewId = _review.Id;
      }
    }

    public Repository Repository
    {
      // Goes through the Review getter, so it throws InvalidOperationException until a review is
      // attached.
      get { return Review.Context.Repositories.GetItemById(RepositoryId); }
      set
      {
        if (value == null)
          throw new InvalidOperationException();
        // Only the id is stored, and the instance is looked up again on every read.
        RepositoryId = value.Id;
      }
    }

    public ReviewEdition FirstEdition
    {
      // Returns null for an empty collection; EndEdition does the same for the last item.
      get { return Editions.Count == 0 ? null : Editions[0]; }
    }

    public ReviewEdition EndEdition
    {
      get { return Editions.Count == 0 ? null : Editions[Editions.Count - 1]; }
    }

    #region ModelBase

    [OnDeserializing, EditorBrowsable(EditorBrowsableState.Never)]
    public void OnDeserializing(StreamingContext context)
    {
      // The data contract serializer does not run constructors, so RowInfo and Editions are
      // created here before members are read.
      OnCreatedInternal();
    }

    public ReviewEdition GetEdition(int editionIndex)
    {
      return Editions[editionIndex];
    }

    protected override void AssignInternal(ReviewRepository obj)
    {
      Id = obj.Id;
      // Copies values into the existing RowInfo instead of replacing it, which keeps the
      // subscribed handler attached.
      RowInfo.Assign(obj.RowInfo);
      IsDeleted = obj.IsDeleted;
      RepositoryId = obj.RepositoryId;
      ReviewId = obj.ReviewId;
      AllowFileAdd = obj.AllowFileAdd;
      Branches = obj.Branches;
    }

    protected override void OnAssigned(ReviewRepository obj)
    {
      base.OnAssigned(obj);
      // Editions are not data members, so they are copied after the scalar values, and each new
      // item is pointed back at this object.
      Editions.Assign(obj.Editions, newItem => newItem.ReviewRepository = this);
    }
    #endregion

    private void OnCreatedInternal()
    {
      _rowInfo = new RowInfo();
      _rowInfo.Changed.AddHandler<ReviewRepository>(this, ComplexTypeValuesChanged);
      OnCreated();
    }

    private void ComplexTypeValuesChanged(object sender, EventArgs e)
    {
      OnChange();
    }

    private void OnCreated()
    {
      _editions = new ReviewEditionCollection();
    }

    private void OnReviewIdChanging(Guid value)
    {
      // A null _review allows any value, so ReviewId can be set freely before a Review is
      // attached.
      if (_review != null && value != _review.Id)
        throw new InvalidOperationException();
    }

  }
}
