/*
 * Holds a storage entity together with an editable copy. Edits go to Editable, Apply pushes them
 * through ApplyEntity and then takes a fresh copy, and Cancel copies the stored entity back over
 * it. The constructor runs Initialize, which clears dirtiness, creates the copy and subscribes to
 * Storage.Updated. It then listens to the entity's Changed event, so outside changes refresh the
 * copy unless an entity update bracket is open. Commands and the Applied and Canceled events are
 * created lazily, and EditableReplaced fires each time the copy is swapped.
 */
using System;
using System.Threading;
using Devart.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant
{
	public abstract class StorageEntityViewModelBase<TModel> : EntityViewModel<TModel>, IViewModel<TModel>, IStorageViewModel<TModel>
		where TModel : ModelBase<TModel>, new()
	{
		public event ParamEventHandler<TModel, TModel> EditableReplaced
		{
			add
			{
				// Lock-free add: the handler is combined onto the value read, and the loop retries
				// if another thread replaced the field before CompareExchange.
				ParamEventHandler<TModel, TModel> d = editableReplacedEvent;
				ParamEventHandler<TModel, TModel> p;
				do
				{
					p = d;
					ParamEventHandler<TModel, TModel> r = (ParamEventHandler<TModel, TModel>)Delegate.Combine(p, value);
					d = Interlocked.CompareExchange(ref editableReplacedEvent, r, p);
				}
				while(d != p);
			}
			remove
			{
				// The same retry loop, used for removal.
				ParamEventHandler<TModel, TModel> d = editableReplacedEvent;
				ParamEventHandler<TModel, TModel> p;
				do
				{
					p = d;
					ParamEventHandler<TModel, TModel> r = (ParamEventHandler<TModel, TModel>)Delegate.Remove(p, value);
					d = Interlocked.CompareExchange(ref editableReplacedEvent, r, p);
				}
				while(d != p);
			}
		}

		public StorageEntityViewModelBase(TModel entity)
			: this(entity, UpdateMode.UpdateAllProperties)
		{
		}

		public StorageEntityViewModelBase(TModel entity, UpdateMode updateMode)
			: base(entity, UpdateMode.None)
		{
			// The base gets UpdateMode.None. The requested mode is kept here and decides whether
			// the editable copy's Changed event is watched.
			updatMode = updateMode;
			// Initialize is virtual and runs before any derived constructor body.
			Initialize();
			entity.Changed.AddHandler(this, OnEntityChanged);
		}

		protected abstract OperationResult ApplyEntity();

		#region Events

		public WeakParamEvent<TModel> Applied
		{
			get
			{
				if(applied == null)
				{
					applied = new WeakParamEvent<TModel>(this);
				}
				return applied;
			}
		}
		public WeakParamEvent<TModel> Canceled
		{
			get
			{
				if(canceled == null)
				{
					canceled = new WeakParamEvent<TModel>(this);
				}
				return canceled;
			}
		}

		#endregion

		#region View state

		public virtual bool CanModifyEntity
		{
			get
			{
				return true;
			}
		}

		public virtual bool CanApplyEntity
		{
			get
			{
				return IsDirty;
			}
		}

		public virtual bool CanCancelEntity
		{
			get
			{
				return IsDirty;
			}
		}

		#endregion

		#region Commands

		private DelegateCommand applyCommand = null;
		private DelegateCommand cancelCommand = null;

		public DelegateCommand ApplyCommand
		{
			get
			{
				if(applyCommand == null)
				{
					applyCommand = new DelegateCommand(() => CanApplyEntity, () => Apply(false));
				}
				return applyCommand;
			}
		}

		public DelegateCommand CancelCommand
		{
			get
			{
				if(cancelCommand == null)
				{
					cancelCommand = new DelegateCommand(Cancel_CanExecute, Cancel_Execute);
				}
				return cancelCommand;
			}
		}

		#endregion

		public bool IsReadonly
		{
			get
			{
				return !CanModifyEntity;
			}
		}

		public TModel Editable
		{
			get
			{
				return editable;
			}
		}
		public void UpdateFromStorage()
		{
			// There is nothing to copy when the editable copy is the stored entity itself.
			if(editable == Entity)
			{
				return;
			}
			editable.Assign(Entity);
			// Copying back drops all pending edits, so the item is no longer dirty.
			IsDirty = false;
			UpdateAllProperties();
		}

		protected bool IsApplying
		{
			get
			{
				return isApplying;
			}
		}

		public bool Apply(bool isSilentApply = false)
		{
			// isApplying stays true for the whole call, including the Applied handlers, and is
			// cleared even if they throw.
			isApplying = true;
			try
			{
				if(ApplyInternal(isSilentApply))
				{
					OnApplied();
					if(applied != null)
					{
						applied.Invoke(ParamEventArgs.From(Entity));
					}
					return true;
				}
			}
			finally
			{
				isApplying = false;
			}
			return false;
		}
		public virtual bool Cancel(bool silent)
		{
			if(CancelEntity())
			{
				IsDirty = false;
				OnCanceled();
				return true;
			}
			return false;
		}

		#region Virtual Methods

		protected virtual void Initialize()
		{
			IsDirty = false;
			CreateEditable();
			Storage.Instance.Updated.AddHandler(this, StorageUpdated);
		}

		protected override void Dispose(bool disposing)
		{
			// The copy is unhooked only if it was hooked, which happens only when the mode is not
			// None.
			if(editable != null && updatMode != UpdateMode.None)
			{
				editable.Changed.RemoveHandler(this, OnEditableChanged);
			}
			Storage.Instance.Updated.RemoveHandler(this, StorageUpdated);
			Entity.Changed.RemoveHandler(this, OnEntityChanged);
			base.Dispose(disposing);
			// Set after the base cleanup, so a later Updated callback does nothing.
			isStorageDisposed = true;
		}

		protected virtual void OnApplied()
		{
		}
		protected virtual void OnCanceled()
		{
			if(canceled != null)
			{
				canceled.Invoke(ParamEventArgs.From(Entity));
			}
		}

		protected virtual bool CancelEntity()
		{
			// Cancelling reverts the copy to the stored entity and always succeeds here.
			UpdateFromStorage();
			return true;
		}

		#endregion

		protected override void OnDirtyChanged()
		{
			base.OnDirtyChanged();
			OnPropertyChanged("IsDirty");
			OnPropertyChanged("CanApplyEntity");
			ApplyCommand.Refresh();
			CancelCommand.Refresh();
		}

		int beginUpdateCount = 0;
		bool isUpdateDirty = false;

		protected void BeginEntityUpdate()
		{
			// Brackets nest, and only the outermost one samples and restores IsDirty. For example,
			// begin, begin, end, end puts back the value seen at the first begin and discards any
			// dirtiness set in between.
			if(beginUpdateCount == 0)
			{
				isUpdateDirty = IsDirty;
			}
			beginUpdateCount++;
		}
		protected void EndEntityUpdate()
		{
			beginUpdateCount--;
			if(beginUpdateCount == 0)
			{
				IsDirty = isUpdateDirty;
			}
		}

		protected virtual TModel CreateEditableInternal()
		{
			TModel copy = new TModel();
			copy.Assign(Entity);
			return copy;
		}

		protected virtual void OnEditableReplaced(ParamEventArgs<TModel, TModel> eventArgs)
		{
			if(editableReplacedEvent != null)
			{
				editableReplacedEvent(this, eventArgs);
			}
		}

		void OnEditableChanged(object sender, EventArgs e)
		{
			OnChanged(updatMode == UpdateMode.UpdateAllProperties);
		}

		void OnEntityChanged(object sender, EventArgs e)
		{
			// Outside changes refresh the copy only when no update bracket is open.
			if(beginUpdateCount == 0)
			{
				UpdateFromStorage();
			}
		}

		bool ApplyInternal(bool silent)
		{
			bool old = isApplying;
			try
			{
				isApplying = true;
				// Failed validation shows errors only when the apply is not silent and there are
				// errors to show.
				if(!Validate())
				{
					if(!silent)
					{
						if(Errors.Count > 0)
						{
							ErrorHelper.ShowErrors(Errors);
						}
					}
					return false;
				}

				OperationResult result = ApplyEntity();

				// A null result counts as a failure but shows no connection error.
				bool isError = result == null || result.IsError;

				if(!isError)
				{
					// On success a fresh copy is taken from the entity before IsDirty is cleared,
					// so the new copy starts clean.
					CreateEditable();
				}
				if(result != null && isError)
				{
					ErrorHelper.ShowConnectionError(result);
				}

				if(!isError)
				{
					IsDirty = false;
				}

				// Properties are refreshed on success and on failure alike.
				UpdateAllProperties();

				return !isError;
			}
			finally
			{
				// Restores the previous flag, so the flag set by Apply survives.
				isApplying = old;
			}
		}

		private void CreateEditable()
		{
			TModel oldEditable = editable;
			// The old copy is unhooked before it is replaced, so it no longer marks this view
			// model as changed.
			if(oldEditable != null && updatMode != UpdateMode.None)
			{
				oldEditable.Changed.RemoveHandler(this, OnEditableChanged);
			}

			editable = CreateEditableInternal();
			if(editable != null && updatMode != UpdateMode.None)
			{
				editable.Changed.AddHandler(this, OnEditableChanged);
			}

			// Fires even when the old copy was null, as on the first creation.
			OnEditableReplaced(ParamEventArgs.From(oldEditable, editable));
		}

		private void StorageUpdated(object sender, EventArgs e)
		{
			if(!isStorageDisposed)
			{
				UpdateAllProperties();
			}
		}

		bool Cancel_CanExecute(object arg)
		{
			return CanCancelEntity;
		}

		void Cancel_Execute(object arg)
		{
			// The command parameter is converted with Convert.ToBoolean and passed to Cancel.
			Cancel(Convert.ToBoolean(arg));
		}

		TModel editable;

		readonly UpdateMode updatMode;
		bool isApplying = false;
		private WeakParamEvent<TModel> applied;
		private WeakParamEvent<TModel> canceled;
		bool isStorageDisposed = false;
		private ParamEventHandler<TModel, TModel> editableReplacedEvent;
	}
}
