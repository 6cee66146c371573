/*
 * Models one saved location of a comment in a given revision, with the same change-notifying
 * setters and owned RowInfo as Comment. The code anchor is stored as the string CodeSnapEx, and
 * CodeSnap converts between that string and a CodeSnap object. The comment, its path and its
 * repository are looked up through the assigned IStorageContext by CommentId.
 */
using System;
using System.Runtime.Serialization;
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.Models
{
	[DataContract]
	public class CommentPosition : ModelBase<CommentPosition>, IStorageContextHolder
	{
		private Guid _сommentId;
		private string _revision;
		private string _codeSnapEx;
		private RowInfo _rowInfo;

		private IStorageContext context;

		public CommentPosition()
		{
			this.OnCreatedInternal();
		}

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
		public Guid CommentId
		{
			get { return this._сommentId; }
			set
			{
				if (this._сommentId != value)
				{
					this.BeginUpdate();
					try
					{
						this._сommentId = value;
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

		/// <summary>
		/// Not a data member. It comes from the owning comment and is empty when the lookup finds
		/// no comment. It needs Context, whose getter throws if unset.
		/// </summary>
		public string RelativePath
		{
			get
			{
				if (this.Comment == null)
				{
					return string.Empty;
				}
				return this.Comment.RelativePath;
			}
		}

		[DataMember]
		public string CodeSnapEx
		{
			get { return this._codeSnapEx; }
			set
			{
				if (this._codeSnapEx != value)
				{
					this.BeginUpdate();
					try
					{
						this._codeSnapEx = value;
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
				if (!ReferenceEquals(this._rowInfo, value))
				{
					this.BeginUpdate();
					try
					{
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

		public CodeSnap CodeSnap
		{
			get { return new CodeSnap(this.CodeSnapEx); }
			set { this.CodeSnapEx = value.ToString(); }
		}

		public Comment Comment
		{
			get { return this.Context.Comments.GetItemById(this.CommentId); }
		}

		public Repository Repository
		{
			get
			{
				if (this.Comment == null)
				{
					return null;
				}
				return this.Comment.Repository;
			}
		}

		[OnDeserializing]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void OnDeserializing(StreamingContext context)
		{
			this.OnCreatedInternal();
		}

		/// <summary>
		/// Context is not copied. RowInfo is copied into the existing instance so that the
		/// subscription stays in place.
		/// </summary>
		protected override void AssignInternal(CommentPosition obj)
		{
			this.CommentId = obj.CommentId;
			this.Revision = obj.Revision;
			this.CodeSnapEx = obj.CodeSnapEx;
			this.RowInfo.Assign(obj.RowInfo);
		}

		/// <summary>
		/// Also called when deserialization starts, because the constructor does not run then.
		/// </summary>
		private void OnCreatedInternal()
		{
			this._rowInfo = new RowInfo();
            this._rowInfo.Changed.AddHandler(this, this.ComplexTypeValuesChanged);
		}

		private void ComplexTypeValuesChanged(object sender, EventArgs e)
	    {
	        this.OnChange();
	    }
	}
}
