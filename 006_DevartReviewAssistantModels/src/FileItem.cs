using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.Models {
  /// <summary>
  /// Represents a file of a review edition.
  /// </summary>
  [DataContract]
  public class FileItem : ModelBase<FileItem>, IGuidItem, IRowInfoItem {
    private Guid _id;
    private String _relativePath;
    private String _oldRelativePath;
    private FileItemOperation _operation;
    private Guid _reviewEditionId;
    private Guid? _guessedAssigneeId;
    private RowInfo _rowInfo;
    private Boolean _isDeleted;

    private ReviewEdition _reviewEdition;

    /// <summary>
    /// Initializes a new instance of the <see cref="FileItem"/> class.
    /// </summary>
    public FileItem() {
      OnCreatedInternal();
    }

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
    public String RelativePath {
      get {
        return _relativePath;
      }
      set {
        if (_relativePath != value) {
          BeginUpdate();
          try {
            _relativePath = value;
            OnChange();
          }
          finally {
            EndUpdate();
          }
        }
      }
    }

    [DataMember]
    public String OldRelativePath {
      get {
        return _oldRelativePath;
      }
      set {
        if (_oldRelativePath != value) {
          BeginUpdate();
          try {
            _oldRelativePath = value;
            OnChange();
          }
          finally {
            EndUpdate();
          }
        }
      }
    }

    [DataMember]
    public FileItemOperation Operation {
      get {
        return _operation;
      }
      set {
        if (_operation != value) {
          BeginUpdate();
          try {
            _operation = value;
            OnChange();
          }
          finally {
            EndUpdate();
          }
        }
      }
    }

    [DataMember]
    public Guid ReviewEditionId {
      get {
        return _reviewEditionId;
      }
      set {
        if (_reviewEditionId != value) {
          OnReviewEditionIdChanging(value);
          BeginUpdate();
          try {
            _reviewEditionId = value;
            OnChange();
          }
          finally {
            EndUpdate();
          }
        }
      }
    }

    [DataMember]
    public Guid? GuessedAssigneeId {
      get {
        return _guessedAssigneeId;
      }
      set {
        if (_guessedAssigneeId != value) {
          BeginUpdate();
          try {
            _guessedAssigneeId = value;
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
        if (!ReferenceEquals(_rowInfo, value)) {
          BeginUpdate();
          try {
            if (_rowInfo != null) {
              _rowInfo.Changed.RemoveHandler<FileItem>(this, ComplexTypeValuesChanged);
            }
            _rowInfo = value;
            if (_rowInfo != null) {
              _rowInfo.Changed.AddHandler<FileItem>(this, ComplexTypeValuesChanged);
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

    /// <summary>
    /// Gets or sets the edition the file belongs to.
    /// </summary>
    public ReviewEdition ReviewEdition {
      get {
        if (_reviewEdition == null)
          throw new InvalidOperationException(Resources_En.NoContextError);
        return _reviewEdition;
      }
      set {
        if (value == null)
          throw new ArgumentNullException();
        _reviewEdition = value;
        ReviewEditionId = _reviewEdition.Id;
      }
    }

    /// <summary>
    /// Gets the review repository of the edition the file belongs to.
    /// </summary>
    public ReviewRepository ReviewRepository {
      get {
        return ReviewEdition.ReviewRepository;
      }
    }

    protected override void AssignInternal(FileItem obj) {
      Id = obj.Id;
      RelativePath = obj.RelativePath;
      OldRelativePath = obj.OldRelativePath;
      Operation = obj.Operation;
      ReviewEditionId = obj.ReviewEditionId;
      GuessedAssigneeId = obj.GuessedAssigneeId;
      RowInfo.Assign(obj.RowInfo);
      IsDeleted = obj.IsDeleted;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [OnDeserializing]
    public void OnDeserializing(StreamingContext context) {
      OnCreatedInternal();
    }

    private void OnCreatedInternal() {
      _rowInfo = new RowInfo();
      _rowInfo.Changed.AddHandler<FileItem>(this, ComplexTypeValuesChanged);
    }

    private void ComplexTypeValuesChanged(Object sender, EventArgs e) {
      OnChange();
    }

    private void OnReviewEditionIdChanging(Guid value) {
      if (_reviewEdition != null && value != _reviewEdition.Id)
        throw new InvalidOperationException();
    }
  }

  public class FileItemCollection : ItemCollection<FileItem> {
  }
}
