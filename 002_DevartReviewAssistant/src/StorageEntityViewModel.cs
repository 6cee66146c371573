/*
 * Adds change-context handling to a storage entity view model: edits go through an
 * ItemsChangeContext built over the parent context, and an item that context reports as new counts
 * as new. A new item starts expanded and dirty, and cancelling it removes it instead of reverting
 * it. A cancel that is not forced first raises Canceling, and any handler may veto it. Collapsing
 * applies pending edits and can block the collapse when the apply fails.
 */
using System;
using System.ComponentModel;
using Devart.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant
{
	public abstract class StorageEntityViewModel<TModel> : StorageEntityViewModelBase<TModel>
		where TModel : ModelBase<TModel>, IRowInfoItem, IStorageContextHolder, new()
	{
		public StorageEntityViewModel(TModel entity)
			: base(entity, EntityViewModel<TModel>.UpdateMode.Update)
		{
		}


		public event CancelParamEventHandler<TModel> Canceling
		{
			add
			{
				// Handlers are stored wrapped by MakeWeak together with UnregisterCancel, which
				// removes a given delegate from cancelingEvent.
				cancelingEvent = (CancelParamEventHandler<TModel>)Delegate.Combine(cancelingEvent, WeakCancelParamEventHandler.MakeWeak(value, UnregisterCancel));
			}
			remove
			{
				cancelingEvent = (CancelParamEventHandler<TModel>)Delegate.Remove(cancelingEvent, WeakCancelParamEventHandler.Unregister(cancelingEvent, value));
			}
		}

		public override bool CanModifyEntity
		{
			get
			{
				return base.CanModifyEntity && Storage.Instance.IsAuthenticated;
			}
		}

		public override bool CanCancelEntity
		{
			get
			{
				// A new item can always be cancelled, because cancelling removes it even when it
				// is not dirty.
				return base.CanCancelEntity || IsNew;
			}
		}

		public override bool CanRemoveEntity
		{
			get
			{
				return base.CanRemoveEntity && Storage.Instance.IsAuthenticated;
			}
		}

		#region Commands

		private DelegateCommand collapseCommand = null;
		public DelegateCommand CollapseCommand
		{
			get
			{
				if(collapseCommand == null)
				{
					collapseCommand = new DelegateCommand(a => Collapse((CancelEventArgs)a));
				}
				return collapseCommand;
			}
		}

		#endregion

		#region Collapse/Expand function support

		public bool IsNew
		{
			get
			{
				return isNew;
			}
			set
			{
				isNew = value;
				this.OnPropertyChanged("IsNew");
			}
		}
		private bool isNew = false;

		private bool isExpanded = false;
		public bool HasDefaultValues
		{
			get
			{
				return hasDefaultValues;
			}
		}
		private bool hasDefaultValues;
		public override bool IsDirty
		{
			get
			{
				return base.IsDirty;
			}
			set
			{
				base.IsDirty = value;
				if(value)
				{
					// Any edit clears HasDefaultValues. Initialize sets it to true after its own
					// IsDirty assignment, so that first assignment does not count.
					hasDefaultValues = false;
				}
			}
		}
		public virtual bool IsCollapsable
		{
			get
			{
				return true;
			}
		}

		public bool IsExpanded
		{
			get
			{
				// Items that cannot collapse always report expanded.
				return isExpanded || !IsCollapsable;
			}
			set
			{
				if(isExpanded != value)
				{
					isExpanded = value;
					OnIsExpandedChanged();
					this.OnPropertyChanged("IsExpanded");
				}
			}
		}
		#endregion

		protected ItemsChangeContext<TModel> ChangeContext
		{
			get
			{
				return changeContext;
			}
		}
		protected abstract StorageChangeContext GetParentChangeContext();
		protected abstract ItemsChangeContext<TModel> GetChangeContext(StorageChangeContext storageChangeContext);

		public sealed override bool Cancel(bool forced)
		{
			if(!forced)
			{
				if(!OnCanceling())
				{
					return false;
				}
			}
			// A new item is removed rather than reverted.
			if(IsNew)
			{
				Remove();
				return true;
			}
			else
			{
				return base.Cancel(forced);
			}
		}


		protected virtual void OnIsExpandedChanged()
		{
		}

		protected virtual bool OnCanceling()
		{
			if(cancelingEvent != null)
			{
				CancelParamEventArgs<TModel> eventArgs = CancelParamEventArgs.From(Editable);

				cancelingEvent(this, eventArgs);

				// Any handler that sets Cancel vetoes the cancel.
				if(eventArgs.Cancel)
				{
					return false;
				}
			}
			return true;
		}

		private ItemsChangeContext<TModel> changeContext = null;

		protected override void Initialize()
		{
			// Order matters here. IsNew is read from the parent context, and the child context is
			// built before base.Initialize, whose CreateEditable calls CreateEditableInternal and
			// so needs ChangeContext already set.
			IsNew = GetChangeContext(GetParentChangeContext()).IsItemNew(Entity.Id);
			isExpanded = IsNew;
			changeContext = GetChangeContext(new StorageChangeContext(GetParentChangeContext()));
			base.Initialize();
			// A new item starts dirty, e.g. IsNew true gives IsDirty true and the item opens
			// expanded.
			IsDirty = IsNew;
			hasDefaultValues = true;
		}

		protected override OperationResult RemoveEntity()
		{
			return ChangeContext.RemoveItem(Editable);
		}

		protected override TModel CreateEditableInternal()
		{
			if(ChangeContext != null)
			{
				return ChangeContext.EditItem(Entity);
			}
			else
			{
				return base.CreateEditableInternal();
			}
		}
		protected virtual void Collapse(CancelEventArgs args)
		{
			// Skipped while an apply is running or when nothing is pending. A failed apply sets
			// args.Cancel to keep the item from collapsing. With null args the result is ignored.
			if(!IsApplying && IsDirty)
			{
				var r = Apply(false);
				if(args != null)
				{
					args.Cancel = !r;
				}
			}
		}

		void UnregisterCancel(CancelParamEventHandler<TModel> target)
		{
			cancelingEvent = (CancelParamEventHandler<TModel>)Delegate.Remove(cancelingEvent, target);
		}

		private CancelParamEventHandler<TModel> cancelingEvent;
	}
}
