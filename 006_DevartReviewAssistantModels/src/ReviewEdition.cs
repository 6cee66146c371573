/*
 * Models one numbered edition of a review repository: its revisions kept as a string, a base
 * revision, an edition number, a soft-delete flag and row info, plus a collection of file items.
 * Setters ignore unchanged values and write changed ones between BeginUpdate and EndUpdate around
 * OnChange. Changes nested in RowInfo are forwarded to OnChange by a handler that both the
 * constructor and OnDeserializing install. An attached ReviewRepository pins ReviewRepositoryId to
 * its Id. Copying another edition copies the fields through AssignInternal and the file items
 * through OnAssigned, pointing each copied item at this edition.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.Models {
  /// <summary>
  /// Represents a review edition.
  /// </summary>
  [DataContract]
  public class ReviewEdition : ModelBase<ReviewEdition>, IGuidItem, IRowInfoItem {
    private Guid _id;
    private RowInfo _rowInfo;
    private Boolean _isDeleted;
    private String _revisionsEx;
    private String _baseRevision;
    private Int32 _editionNo;
    private Guid _reviewRepositoryId;

    private FileItemCollection _fileItems;
    /// <summary>
    /// Initializes a new instance of the <see cref="ReviewEdition"/> class.
    /// </summary>
    public ReviewEdition() {
      OnCreatedInternal();
    }

    /// <summary>
    /// Gets or sets a primary key. The primary key is an unique value that identifies the object within the persistent storage.
    /// </summary>
    /// <value>
    /// An unique universal identifier
    /// </value>
    /// <see cref="IGuidItem"/>
    [DataMember]
    public Guid Id {
      get {
        return _id;
      }
      set {
        if (_id != value) {
          BeginUpdate();
          try {
            _id = value;
            OnChange();
          }
          finally {
            EndUpdate();
          }
        }
      }
    }

    [DataMember]
    public RowInfo RowInfo {
      get {
        return _rowInfo;
      }
      set {
        // Reference comparison, so an equal but distinct RowInfo still replaces the instance and
        // moves the handler.
        if (!ReferenceEquals(_rowInfo, value)) {
          BeginUpdate();
          try {
            // Detach from the old instance so its later edits no longer flag this edition as
            // changed.
            if (_rowInfo != null) {
              _rowInfo.Changed.RemoveHandler<ReviewEdition>(this, ComplexTypeValuesChanged);
            }
            _rowInfo = value;
            if (_rowInfo != null) {
              // Edits inside the new RowInfo are forwarded to OnChange through
              // ComplexTypeValuesChanged.
              _rowInfo.Changed.AddHandler<ReviewEdition>(this, ComplexTypeValuesChanged);
            }
            OnChange();
          }
          finally {
            EndUpdate();
          }
        }
      }
    }

    [DataMember]
    public Boolean IsDeleted {
      get {
        return _isDeleted;
      }
      set {
        if (_isDeleted != value) {
          BeginUpdate();
          try {
            _isDeleted = value;
            OnChange();
          }
          finally {
            EndUpdate();
          }
        }
      }
    }

    [DataMember]
    public String RevisionsEx {
      get {
        return _revisionsEx;
      }
      set {
        if (_revisionsEx != value) {
          BeginUpdate();
          try {
            _revisionsEx = value;
            OnChange();
          }
          finally {
            EndUpdate();
          }
        }
      }
    }

    [DataMember]
    public String BaseRevision {
      get {
        return _baseRevision;
      }
      set {
        if (_baseRevision != value) {
          BeginUpdate();
          try {
            _baseRevision = value;
            OnChange();
          }
          finally {
            EndUpdate();
          }
        }
      }
    }

    [DataMember]
    public Int32 EditionNo {
      get {
        return _editionNo;
      }
      set {
        if (_editionNo != value) {
          BeginUpdate();
          try {
            _editionNo = value;
            OnChange();
          }
          finally {
            EndUpdate();
          }
        }
      }
    }

    [DataMember]
    public Guid ReviewRepositoryId {
      get {
        return _reviewRepositoryId;
      }
      set {
        if (_reviewRepositoryId != value) {
          // The check runs before BeginUpdate, so a rejected id leaves the object unchanged.
          OnReviewRepositoryIdChanging(value);
          BeginUpdate();
          try {
            _reviewRepositoryId = value;
            OnChange();
          }
          finally {
            EndUpdate();
          }
        }
      }
    }

    /// <summary>
    /// Shared by the constructor and OnDeserializing, so both paths end with a fresh RowInfo wired
    /// to ComplexTypeValuesChanged and an empty FileItems collection.
    /// </summary>
    private void OnCreatedInternal() {
      _rowInfo = new RowInfo();
      _rowInfo.Changed.AddHandler<ReviewEdition>(this, ComplexTypeValuesChanged);
      OnCreated();
    }

    private void ComplexTypeValuesChanged(Object sender, EventArgs e) {
      OnChange();
    }

    #region Methods

    protected override void AssignInternal(ReviewEdition obj) {
      Id = obj.Id;
      // Copies values into the existing RowInfo so the handler wired in OnCreatedInternal stays in
      // place.
      RowInfo.Assign(obj.RowInfo);
      IsDeleted = obj.IsDeleted;
      RevisionsEx = obj.RevisionsEx;
      BaseRevision = obj.BaseRevision;
      EditionNo = obj.EditionNo;
      // Throws InvalidOperationException if this edition already has a different ReviewRepository
      // attached.
      ReviewRepositoryId = obj.ReviewRepositoryId;
    }

    #endregion

    [EditorBrowsable(EditorBrowsableState.Never)]
    [OnDeserializing]
    public void OnDeserializing(StreamingContext context) {
      // DataContract deserialization skips the constructor, so RowInfo, its handler and FileItems
      // are created here before the data members are read.
      OnCreatedInternal();
    }

    public RevisionSet Revisions {
      get {
        // Parses a new RevisionSet from RevisionsEx on every read, so changes to the returned set
        // do not reach this edition until it is assigned back.
        return new RevisionSet(RevisionsEx);
      }
      set {
        // Stores the set's string form. A null value throws NullReferenceException here.
        RevisionsEx = value.ToString();
      }
    }

    #region Class members region
    /// <summary>
    /// Filled only by the ReviewRepository setter and stays null until then.
    /// </summary>
    private ReviewRepository _reviewRepository;

    public FileItemCollection FileItems {
      get { return _fileItems; }
    }

    public ReviewRepository ReviewRepository {
      get {
        // Throws instead of returning null while no repository is attached.
        if (_reviewRepository == null)
          throw new InvalidOperationException(Resources_En.NoContextError);
        return _reviewRepository;
      }
      set {
        if (value == null)
          throw new ArgumentNullException();
        // The reference is stored before the id, so OnReviewRepositoryIdChanging checks against
        // the new repository and passes.
        _reviewRepository = value;
        ReviewRepositoryId = _reviewRepository.Id;
      }
    }

    protected override void OnAssigned(ReviewEdition obj) {
      base.OnAssigned(obj);
      // Each copied file item gets this edition as its ReviewEdition.
      FileItems.Assign(obj.FileItems, delegate(FileItem newItem) { newItem.ReviewEdition = this; });
    }

    private void OnCreated() {
      _fileItems = new FileItemCollection();
    }

    #endregion

    private void OnReviewRepositoryIdChanging(Guid value) {
      // With no repository attached, any id is accepted. With one attached, only its Id passes, so
      // setting the id to another repository's value throws.
      if (_reviewRepository != null && value != _reviewRepository.Id)
        throw new InvalidOperationException();
    }
  }

  public class ReviewEditionCollection : ItemCollection<ReviewEdition> {
  }
}
