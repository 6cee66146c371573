/*
 * Holds one review's persisted fields and links the review to its project, author, moderator and
 * four child collections (reviewers, assignees, watchers, repositories). Each data-member setter
 * does nothing when the value is unchanged. Otherwise it writes the field and calls OnChange
 * between BeginUpdate and EndUpdate, and EndUpdate sits in a finally so it runs even if OnChange
 * throws. Project, Author and Moderator store only ids and resolve the objects through Context on
 * every read. Copying another review goes through AssignInternal for the scalar fields and
 * OnAssigned for the child collections, which points every copied child at this review.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.Models {
  /// <summary>
  /// Represents a review.
  /// </summary>
  [DataContract]
  public class Review : ModelBase<Review>, IGuidItem, IRowInfoItem, IStorageContextHolder {
    private Guid _id;
    private String _title;
    private ReviewStatus _status;
    private RowInfo _rowInfo;
    private Boolean _isDeleted;
    private Guid _authorId;
    private Guid? _moderatorId;
    private Guid _projectId;

    /// <summary>
    /// Starts at -1 rather than 0 for instances built through the constructor.
    /// </summary>
    private int _numericId = -1;
    /// <summary>
    /// Assigned from outside. While it is null, the Context getter throws, and so do Project,
    /// Author and a Moderator read with a ModeratorId set.
    /// </summary>
    private IStorageContext _context;
    private ReviewerCollection _reviewers;
    private ReviewAssigneeCollection _assignees;
    private ReviewRepositoryCollection _repositories;
    private WatcherCollection _watchers;

    /// <summary>
    /// Initializes a new instance of the <see cref="Review"/> class.
    /// </summary>
    public Review() {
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
        // Equal values return early, so reassigning the same Id raises no change notification and
        // opens no update.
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
    public String Title {
      get {
        return _title;
      }
      set {
        if (_title != value) {
          BeginUpdate();
          try {
            _title = value;
            OnChange();
          }
          finally {
            EndUpdate();
          }
        }
      }
    }

    [DataMember]
    public ReviewStatus Status {
      get {
        return _status;
      }
      set {
        if (_status != value) {
          BeginUpdate();
          try {
            _status = value;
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
        // Compared by reference, so assigning an equal but distinct RowInfo still swaps the
        // instance and rewires the handlers.
        if (!ReferenceEquals(_rowInfo, value)) {
          BeginUpdate();
          try {
            // Unhook from the old instance first, so its later edits no longer mark this review as
            // changed.
            if (_rowInfo != null) {
              _rowInfo.Changed.RemoveHandler<Review>(this, ComplexTypeValuesChanged);
            }
            _rowInfo = value;
            if (_rowInfo != null) {
              // Edits made inside the new RowInfo reach OnChange through ComplexTypeValuesChanged.
              _rowInfo.Changed.AddHandler<Review>(this, ComplexTypeValuesChanged);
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
    public Guid AuthorId {
      get {
        return _authorId;
      }
      set {
        if (_authorId != value) {
          BeginUpdate();
          try {
            _authorId = value;
            OnChange();
          }
          finally {
            EndUpdate();
          }
        }
      }
    }

    [DataMember]
    public Guid? ModeratorId {
      get {
        return _moderatorId;
      }
      set {
        // Lifted nullable comparison: null against null counts as equal, and null against any Guid
        // counts as different.
        if (_moderatorId != value) {
          BeginUpdate();
          try {
            _moderatorId = value;
            OnChange();
          }
          finally {
            EndUpdate();
          }
        }
      }
    }

    [DataMember]
    public Guid ProjectId {
      get {
        return _projectId;
      }
      set {
        if (_projectId != value) {
          BeginUpdate();
          try {
            _projectId = value;
            OnChange();
          }
          finally {
            EndUpdate();
          }
        }
      }
    }


    [DataMember]
    public int NumericId {
      get {
        return _numericId;
      }
      set {
        if (_numericId != value) {
          BeginUpdate();
          try {
            _numericId = value;
            OnChange();
          }
          finally {
            EndUpdate();
          }
        }
      }
    }

    /// <summary>
    /// Gets or sets the storage context that is used to perform operations with the <see cref="Review"/> instance.
    /// </summary>
    /// <value>The storage context.</value>
    public IStorageContext Context {
      get {
        // Throws InvalidOperationException with the NoContextError text instead of returning null.
        if (_context == null)
          throw new InvalidOperationException(Resources_En.NoContextError);
        return _context;
      }
      set {
        _context = value;
      }
    }

    public Project Project {
      get {
        // Looked up on every read and never cached, so a new ProjectId takes effect at once.
        return Context.Projects.GetItemById(ProjectId);
      }
      set {
        // Unlike Author and Moderator, Project cannot be cleared: null throws
        // ArgumentNullException.
        if (value == null)
          throw new ArgumentNullException();
        ProjectId = value.Id;
      }
    }

    public User Author {
      get {
        return Context.Users.GetItemById(AuthorId);
      }
      set {
        // Null clears the author to Guid.Empty, and a later read then looks up Guid.Empty.
        if (value != null)
          AuthorId = value.Id;
        else
          AuthorId = Guid.Empty;
      }
    }

    public User Moderator {
      get {
        // Returns null without touching Context when no moderator is set, so this read works even
        // without a context.
        if (ModeratorId != null)
            return Context.Users.GetItemById(ModeratorId.Value);
        else
          return null;
      }
      set {
        if (value != null)
          ModeratorId = value.Id;
        else
          ModeratorId = null;
      }
    }

    /// <summary>
    /// The four collections are created in OnCreated and exposed without setters, so callers change
    /// their contents, not the instances.
    /// </summary>
    public ReviewRepositoryCollection Repositories {
      get { return _repositories; }
    }

    public ReviewerCollection Reviewers {
      get { return _reviewers; }
    }

    public ReviewAssigneeCollection Assignees {
      get { return _assignees; }
    }

    public WatcherCollection Watchers {
      get { return _watchers; }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [OnDeserializing]
    public void OnDeserializing(StreamingContext context) {
      // DataContract deserialization does not run the constructor, so RowInfo, its change handler
      // and the empty collections are rebuilt here before the data members are filled in.
      OnCreatedInternal();
    }

    #region Methods

    protected override void AssignInternal(Review obj) {
      Id = obj.Id;
      Title = obj.Title;
      Status = obj.Status;
      // Copies values into the existing RowInfo instead of replacing it, so the handler hooked in
      // OnCreatedInternal stays attached.
      RowInfo.Assign(obj.RowInfo);
      IsDeleted = obj.IsDeleted;
      AuthorId = obj.AuthorId;
      ModeratorId = obj.ModeratorId;
      ProjectId = obj.ProjectId;
      NumericId = obj.NumericId;
    }

    protected override void OnAssigned(Review obj) {
      base.OnAssigned(obj);
      // Each copied child gets its Review set to this review, and that setter copies this review's
      // current Id into the child's ReviewId.
      Reviewers.Assign(obj.Reviewers, delegate(Reviewer newItem) { newItem.Review = this; });
      Assignees.Assign(obj.Assignees, delegate(ReviewAssignee newItem) { newItem.Review = this; });
      Watchers.Assign(obj.Watchers, delegate(Watcher newItem) { newItem.Review = this; });
      Repositories.Assign(obj.Repositories, delegate(ReviewRepository newItem) { newItem.Review = this; });
    }

    #endregion

    private void OnCreatedInternal() {
      _rowInfo = new RowInfo();
      // The handler is attached to the fresh RowInfo before the collections are created, on both
      // the constructor and deserialization paths.
      _rowInfo.Changed.AddHandler<Review>(this, ComplexTypeValuesChanged);
      OnCreated();
    }

    /// <summary>
    /// Forwards RowInfo's Changed event as this review's own change.
    /// </summary>
    private void ComplexTypeValuesChanged(Object sender, EventArgs e) {
      OnChange();
    }

    #region Class members region

    /// <summary>
    /// Always makes new empty collections. Any items held before are dropped when this runs.
    /// </summary>
    private void OnCreated() {
      _reviewers = new ReviewerCollection();
      _assignees = new ReviewAssigneeCollection();
      _repositories = new ReviewRepositoryCollection();
      _watchers = new WatcherCollection();
    }

    #endregion
  }
}
