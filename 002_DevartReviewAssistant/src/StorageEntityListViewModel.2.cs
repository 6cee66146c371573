/*
 * Keeps a list of entity view models in step with the shared Storage and with an
 * ItemsChangeContext of pending edits. On construction it subscribes to Storage's Updated and
 * Updating events and to the context's Changed event, and Dispose removes the same three handlers.
 * Entities come from a ViewFilter and are sorted by an optional Comparer. Items added to or
 * removed from the context are patched into the list directly instead of reloading it.
 * ApplyChanges and RevertChanges walk the dirty children inside one BeginUpdate/EndUpdate bracket
 * and stop at the first failure.
 */
using System;
using System.Collections.Generic;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant
{
	public abstract class StorageEntityListViewModel<EntityType, EntityViewModelType> : EntityListViewModel<EntityType, EntityViewModelType>
		where EntityType : ModelBase<EntityType>, IRowInfoItem, IStorageContextHolder, new()
		where EntityViewModelType : class, IStorageViewModel<EntityType>
	{
		/// <summary>
		/// Supplied by the subclass but already read in the constructor, so it must work before the
		/// subclass's constructor body has run.
		/// </summary>
		protected abstract ItemsChangeContext<EntityType> ChangeContext
		{
			get;
		}

		public StorageEntityListViewModel()
		{
			Storage.Instance.Updated.AddHandler(this, StorageUpdated);
			Storage.Instance.Updating.AddHandler(this, StorageUpdating);
			ChangeContext.Changed.AddHandler(this, StorageItemsChanged);
		}

		public override bool CanAddNewEntity
		{
			get
			{
				// Only one unsaved new item at a time: adding is allowed only while the context
				// holds no added items.
				return ChangeContext.AddedItemsCount == 0;
			}
		}

		/// <summary>
		/// Number of items the last filter run dropped by parent; written in GetEntities and read
		/// in FillViewModels.
		/// </summary>
		private int filteredItemsCountByParent = 0;

		public bool HasEntities
		{
			get
			{
				return hasEntities;
			}
			set
			{
				if(hasEntities != value)
				{
					hasEntities = value;
					this.OnPropertyChanged("HasEntities");
				}
			}
		}
		private bool hasEntities = false;

		public override bool NewEntityAllowed
		{
			get
			{
				return Storage.Instance.IsAuthenticated;
			}
		}

		protected virtual IComparer<EntityType> Comparer
		{
			get
			{
				return null;
			}
		}

		public sealed override void AddNewEntity()
		{
			if(!CheckAvaliableToAddNewEntity())
			{
				return;
			}
			EntityType entity = CreateEntity();

			ChangeContext.AddItem(entity);
		}
		protected abstract EntityType CreateEntity();

		#region Apply/Revert

		public bool ApplyChanges(bool isSilentApply)
		{
			return ApplyChanges(null, isSilentApply);
		}
		public bool ApplyChanges(Action<EntityViewModelType> operationFailedCallback, bool isSilentApply)
		{
			// The context stays in update for the whole loop, and finally ends it even on an early
			// return. Children that are neither dirty nor have dirty children are skipped. The
			// first child whose Apply fails is passed to the callback, and the children after it
			// are left unapplied.
			ChangeContext.BeginUpdate();
			try
			{
				foreach(EntityViewModelType child in Entities)
				{
					if(!this.IsItemOrItsChildIsDirty(child))
						continue;
					if(!child.Apply(isSilentApply))
					{
						if(operationFailedCallback != null)
						{
							operationFailedCallback(child);
						}
						return false;
					}
				}
				return true;
			}
			finally
			{
				ChangeContext.EndUpdate();
			}

		}

		public bool RevertChanges()
		{
			return RevertChanges(null);
		}
		public bool RevertChanges(Action<EntityViewModelType> operationFailedCallback)
		{
			ChangeContext.BeginUpdate();
			try
			{
				foreach(EntityViewModelType child in Entities)
				{
					if(!this.IsItemOrItsChildIsDirty(child))
						continue;
					// Passes true to Cancel for every dirty child; the first failure stops the
					// loop as in ApplyChanges.
					if(!child.Cancel(true))
					{
						if(operationFailedCallback != null)
						{
							operationFailedCallback(child);
						}
						return false;
					}
				}
				return true;
			}
			finally
			{
				ChangeContext.EndUpdate();
			}
		}

		#endregion

		#region Initialization

		protected virtual bool CheckAvaliableToAddNewEntity()
		{
			return true;
		}

		protected virtual ViewFilter<EntityType> CreateViewFilter()
		{
			return new ParentCountFilter<EntityType>(ChangeContext);
		}

		#endregion

		#region Clean Up

		protected override void Dispose(bool disposing)
		{
			Storage.Instance.Updated.RemoveHandler(this, StorageUpdated);
			Storage.Instance.Updating.RemoveHandler(this, StorageUpdating);
			ChangeContext.Changed.RemoveHandler(this, StorageItemsChanged);
			base.Dispose(disposing);
		}

		#endregion

		#region Private methods

		protected override void FillViewModels(IList<EntityViewModelType> collection)
		{
			base.FillViewModels(collection);
			// True also when nothing is shown but the filter hid items by parent, e.g. 0 shown and
			// 2 hidden gives true.
			HasEntities = filteredItemsCountByParent > 0 || collection.Count > 0;
		}

		protected sealed override IEnumerable<EntityType> GetEntities()
		{
			ViewFilter<EntityType> filter = CreateViewFilter();
			List<EntityType> items = filter.FilterItems();
			filteredItemsCountByParent = filter.FilteredByParentCount;

			// Sorting is skipped when there is no comparer or the list is empty.
			if(Comparer != null && items.Count > 0)
			{
				items.Sort(Comparer);
			}

			return items;
		}

		protected virtual bool HasAffectedCategory(StorageChangeEventArgs e)
		{
			return e.IsCategoryChanged(Storage.CommonCategory);
		}

		protected virtual void OnStorageUpdated()
		{
			Update();
			OnPropertyChanged("IsDirty");
		}
		protected virtual void OnStorageItemsChanged(ItemChangesEventArgs<EntityType> e)
		{
			// Only additions and removals are handled; other change types leave the list as it is.
			// An empty list is reloaded instead of patched.
			if(e.HasChanges(ItemChangeType.Added, ItemChangeType.Removed))
			{
				if(Entities.Count == 0)
				{
					this.Update();
					return;
				}

				// Dirtiness is sampled before patching, so IsDirtyChanged is raised only if the
				// patch changed it.
				bool isDirty = IsDirty;
				foreach(ItemChange<EntityType> itemChage in e.Changes)
				{
					if(itemChage.ChangeType == ItemChangeType.Removed)
					{
						for(int i = 0; i < Entities.Count; i++)
						{
							// Only the first view model holding the removed item is disposed and
							// dropped.
							if(Entities[i].ContainEntity(itemChage.Item))
							{
								IDisposable d = Entities[i] as IDisposable;
								if(d != null)
								{
									d.Dispose();
								}
								Entities.RemoveAt(i);
								break;
							}
						}
					}
				}

				foreach(ItemChange<EntityType> itemChage in e.Changes)
				{
					if(itemChage.ChangeType == ItemChangeType.Added)
					{
						EntityViewModelType viewModel = CreateViewModel(itemChage.Item);
						// New view models get a dirty handler and are placed through
						// InsertNewEntity, which by default puts them at the top.
						viewModel.IsDirtyChanged.AddHandler(this, ChildIsDirtyChanged);
						InsertNewEntity(viewModel);
					}
				}
				// If the removals left nothing, the list is reloaded rather than kept as an empty
				// patched list.
				if(Entities.Count == 0)
				{
					this.Update();
					return;
				}

				if(IsDirty != isDirty)
				{
					OnIsDirtyChanged();
				}
			}
		}

		protected void StorageUpdated(object sender, StorageChangeEventArgs e)
		{
			// A full reload happens only when an affected category changed, but CanAddNewEntity is
			// always announced again.
			if(HasAffectedCategory(e))
			{
				OnStorageUpdated();
			}
			OnStorageUpdating();
		}

		protected virtual void InsertNewEntity(EntityViewModelType viewModel)
		{
			Entities.Insert(0, viewModel);
		}

		void StorageUpdating(object sender, EventArgs e)
		{
			OnStorageUpdating();
		}

		void StorageItemsChanged(object sender, ItemChangesEventArgs<EntityType> e)
		{
			OnStorageItemsChanged(e);
		}
		private void OnStorageUpdating()
		{
			OnPropertyChanged("CanAddNewEntity", false);
		}

		#endregion
	}

}
