/*
 * Models a review comment whose properties raise change notification. Each setter returns early on
 * an equal value, and otherwise assigns inside BeginUpdate/EndUpdate and calls OnChange. The owned
 * RowInfo is subscribed so that its own changes are reported as changes of the comment. User,
 * project, repository and review objects are not stored. They are looked up by id through an
 * IStorageContext, which must be assigned before any of these properties is read.
 */
using System;
using System.Runtime.Serialization;
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.Models
{
	[DataContract]
	public class Comment : ModelBase<Comment>, IGuidItem, IRowInfoItem, IStorageContextHolder
	{
		private Guid _id;
		private CommentStatus _status;
		private string _text;
		private RowInfo _rowInfo;
		private bool _isDeleted;
		private Guid _projectId;
		private Guid _authorId;
		private Guid? _assigneeId;
		private Guid? _reviewId;
		private CommentType _type;
		private Guid? _repositoryId;
		/// <summary>
		/// Starts at -1 for a comment created in code until a number is assigned.
		/// </summary>
		private int _numericId = -1;
		private string _revision;
		private string _relativePath;

		/// <summary>
		/// Not a data member, so it has to be assigned again after deserialization.
		/// </summary>
		private IStorageContext context;

		/// <summary>
		/// Creates the RowInfo and subscribes to it, so RowInfo is not null on a new comment.
		/// </summary>
		public Comment()
		{
			this.OnCreatedInternal();
		}

		/// <summary>
		/// Throws InvalidOperationException with a message key when no context has been set. Every
		/// id lookup below goes through this getter.
		/// </summary>
		public IStorageContext Context
		{
			get
			{
				if (this.context == null)
				{
					throw new InvalidOperationException("MSG_StorageContextIsNull");
				}

				return this.context;
			}

			set { this.context = value; }
		}

		[DataMember]
		public Guid Id
		{
			get { return this._id; }
			set
			{
				// Returning early on an equal value means reassigning the same id raises no
				// change. The same pattern is repeated in each setter below.
				if (this._id != value)
				{
					this.BeginUpdate();
					// The finally block ensures EndUpdate is paired with BeginUpdate even if a
					// change handler throws.
					try
					{
						this._id = value;
						this.OnChange();
					}
					finally
					{
						this.EndUpdate();
					}
				}
			}
		}

		[DataMember]
		public CommentStatus Status
		{
			get { return this._status; }
			set
			{
				if (this._status != value)
				{
					this.BeginUpdate();
					try
					{
						this._status = value;
						this.OnChange();
					}
					finally
					{
						this.EndUpdate();
					}
				}
			}
		}

		[DataMember]
		public string Text
		{
			get { return this._text; }
			set
			{
				if (this._text != value)
				{
					this.BeginUpdate();
					try
					{
						this._text = value;
						this.OnChange();
					}
					finally
					{
						this.EndUpdate();
					}
				}
			}
		}

		[DataMember]
		public RowInfo RowInfo
		{
			get { return this._rowInfo; }
			set
			{
				// Compares references, so assigning an equal but separate RowInfo still swaps the
				// subscription and raises a change.
				if (!ReferenceEquals(this._rowInfo, value))
				{
					this.BeginUpdate();
					try
					{
						// Detaching from the old instance stops its later edits from being
						// reported as changes of this comment.
						if (this._rowInfo != null)
						{
                            this._rowInfo.Changed.RemoveHandler(this, this.ComplexTypeValuesChanged);
						}

						this._rowInfo = value;
						if (this._rowInfo != null)
						{
							this._rowInfo.Changed.AddHandler(this, this.ComplexTypeValuesChanged);
						}

						this.OnChange();
					}
					finally
					{
						this.EndUpdate();
					}
				}
			}
		}

		[DataMember]
		public bool IsDeleted
		{
			get { return this._isDeleted; }
			set
			{
				if (this._isDeleted != value)
				{
					this.BeginUpdate();
					try
					{
						this._isDeleted = value;
						this.OnChange();
					}
					finally
					{
						this.EndUpdate();
					}
				}
			}
		}

		[DataMember]
		public Guid ProjectId
		{
			get { return this._projectId; }
			set
			{
				if (this._projectId != value)
				{
					this.BeginUpdate();
					try
					{
						this._projectId = value;
						this.OnChange();
					}
					finally
					{
						this.EndUpdate();
					}
				}
			}
		}

		[DataMember]
		public Guid AuthorId
		{
			get { return this._authorId; }
			set
			{
				if (this._authorId != value)
				{
					this.BeginUpdate();
					try
					{
						this._authorId = value;
						this.OnChange();
					}
					finally
					{
						this.EndUpdate();
					}
				}
			}
		}

		[DataMember]
		public Guid? AssigneeId
		{
			get { return this._assigneeId; }
			set
			{
				// Lifted Guid? comparison, so null against null counts as equal and causes no
				// change.
				if (this._assigneeId != value)
				{
					this.BeginUpdate();
					try
					{
						this._assigneeId = value;
						this.OnChange();
					}
					finally
					{
						this.EndUpdate();
					}
				}
			}
		}

		[DataMember]
		public Guid? ReviewId
		{
			get { return this._reviewId; }
			set
			{
				if (this._reviewId != value)
				{
					this.BeginUpdate();
					try
					{
						this._reviewId = value;
						this.OnChange();
					}
					finally
					{
						this.EndUpdate();
					}
				}
			}
		}

		[DataMember]
		public CommentType Type
		{
			get { return this._type; }
			set
			{
				if (this._type != value)
				{
					this.BeginUpdate();
					try
					{
						this._type = value;
						this.OnChange();
					}
					finally
					{
						this.EndUpdate();
					}
				}
			}
		}

		[DataMember]
		public Guid? RepositoryId
		{
			get { return this._repositoryId; }
			set
			{
				if (this._repositoryId != value)
				{
					this.BeginUpdate();
					try
					{
						this._repositoryId = value;
						this.OnChange();
					}
					finally
					{
						this.EndUpdate();
					}
				}
			}
		}

		[DataMember]
		public int NumericId
		{
			get { return this._numericId; }
			set
			{
				if (this._numericId != value)
				{
					this.BeginUpdate();
					try
					{
						this._numericId = value;
						this.OnChange();
					}
					finally
					{
						this.EndUpdate();
					}
				}
			}
		}

		[DataMember]
		public string Revision
		{
			get { return this._revision; }
			set
			{
				if (this._revision != value)
				{
					this.BeginUpdate();
					try
					{
						this._revision = value;
						this.OnChange();
					}
					finally
					{
						this.EndUpdate();
					}
				}
			}
		}

		[DataMember]
		public string RelativePath
		{
			get { return this._relativePath; }
			set
			{
				if (this._relativePath != value)
				{
					this.BeginUpdate();
					try
					{
						this._relativePath = value;
						this.OnChange();
					}
					finally
					{
						this.EndUpdate();
					}
				}
			}
		}

		public bool HasDefect
		{
			get { return this._type == CommentType.Defect; }
		}

		public CommentStatusWithDefect StatusWithDefect
		{
			get
			{
				// The status value is cast to the flags type, and the HasDefect flag is OR-ed in
				// only for Defect comments.
				var result = (CommentStatusWithDefect)this.Status;
				if (this.HasDefect)
				{
					result |= CommentStatusWithDefect.HasDefect;
				}
				return result;
			}
		}

		public User Author
		{
			get { return this.Context.Users.GetItemById(this.AuthorId); }
			// Null is rejected because AuthorId is not nullable. Assignee, Repository and Review
			// instead map null to a cleared id.
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException();
				}
				this.AuthorId = value.Id;
			}
		}

		public User Assignee
		{
			get
			{
				if (!this.AssigneeId.HasValue)
				{
					return null;
				}
				return this.Context.Users.GetItemById(this.AssigneeId.Value);
			}
			set { this.AssigneeId = value == null ? (Guid?)null : value.Id; }
		}

		public Project Project
		{
			get { return this.Context.Projects.GetItemById(this.ProjectId); }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException();
				}
				this.ProjectId = value.Id;
			}
		}

		public Repository Repository
		{
			get
			{
				if (!this.RepositoryId.HasValue)
				{
					return null;
				}
				return this.Context.Repositories.GetItemById(this.RepositoryId.Value);
			}
			set
			{
				if (value == null)
				{
					this.RepositoryId = null;
				}
				else
				{
					this.RepositoryId = value.Id;
				}
			}
		}

		public Review Review
		{
			get
			{
				if (!this.ReviewId.HasValue)
				{
					return null;
				}
				return this.Context.Reviews.GetItemById(this.ReviewId.Value);
			}
			set { this.ReviewId = value == null ? (Guid?)null : value.Id; }
		}

		/// <summary>
		/// Data contract deserialization does not run the constructor, so this hook creates and
		/// subscribes the RowInfo before members are read in.
		/// </summary>
		[OnDeserializing]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void OnDeserializing(StreamingContext context)
		{
			this.OnCreatedInternal();
		}

		/// <summary>
		/// Copies through the setters, so each differing value raises its own change. RowInfo is
		/// copied into the existing instance rather than replaced, which keeps this comment's
		/// subscription. Context is not copied.
		/// </summary>
		protected override void AssignInternal(Comment obj)
		{
			this.Id = obj.Id;
			this.Status = obj.Status;
			this.Text = obj.Text;
			this.RowInfo.Assign(obj.RowInfo);
			this.IsDeleted = obj.IsDeleted;
			this.ProjectId = obj.ProjectId;
			this.AuthorId = obj.AuthorId;
			this.AssigneeId = obj.AssigneeId;
			this.ReviewId = obj.ReviewId;
			this.Type = obj.Type;
			this.RepositoryId = obj.RepositoryId;
			this.NumericId = obj.NumericId;
			this.Revision = obj.Revision;
			this.RelativePath = obj.RelativePath;
		}

		private void OnCreatedInternal()
		{
			this._rowInfo = new RowInfo();
            this._rowInfo.Changed.AddHandler(this, this.ComplexTypeValuesChanged);
		}

		/// <summary>
		/// Forwards a change inside the nested RowInfo as a change of the comment.
		/// </summary>
		private void ComplexTypeValuesChanged(object sender, EventArgs e)
	    {
	        this.OnChange();
	    }
	}
}
