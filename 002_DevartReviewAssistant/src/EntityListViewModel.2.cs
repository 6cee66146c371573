/*
 * Keeps an observable list of child view models in step with a set of entities. Update gets
 * entities from GetEntities and wraps each non-deleted one with CreateViewModel. It then swaps the
 * whole list in one reset notification and disposes the view models it replaced. Each child's
 * IsDirtyChanged is forwarded as this list's IsDirtyChanged. Validate gathers every child's errors
 * into one list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

using Devart.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant
{
  public abstract class EntityListViewModel<EntityType, EntityViewModelType> : ViewModelBase, ISupportError
    where EntityType : ModelBase<EntityType>, IRowInfoItem, new()
    where EntityViewModelType : class, IViewModel<EntityType>
  {
    /// <summary>
    /// A private subclass lets Update replace every item with a single Reset notification instead
    /// of one event per item.
    /// </summary>
    private readonly ViewModelCollection viewModelCollection = new ViewModelCollection();
    private List<EntityViewModelError> errorList;

    private ICommand addEntityCommand;
    private System.EventHandler changedHandlers;
    private System.EventHandler isDirtyChangedHandlers;

    public EntityListViewModel()
    {
      errorList = new List<EntityViewModelError>();
    }

    public event System.EventHandler Changed
    {
      add { changedHandlers = (System.EventHandler) System.Delegate.Combine(changedHandlers, value); }
      remove { changedHandlers = (System.EventHandler) System.Delegate.Remove(changedHandlers, value); }
    }

    public event System.EventHandler IsDirtyChanged
    {
      add { isDirtyChangedHandlers = (System.EventHandler) System.Delegate.Combine(isDirtyChangedHandlers, value); }
      remove { isDirtyChangedHandlers = (System.EventHandler) System.Delegate.Remove(isDirtyChangedHandlers, value); }
    }

    public bool IsEnabled
    {
      get { return !Storage.Instance.IsInUpdate && Storage.Instance.IsAuthenticated; }
    }

    public ObservableCollection<EntityViewModelType> Entities
    {
      get { return viewModelCollection; }
    }

    /// <summary>
    /// Checks the children in order and stops at the first dirty one; an empty list is never dirty.
    /// </summary>
    public virtual bool IsDirty
    {
      get
      {
        foreach (EntityViewModelType item in Entities)
        {
          if (IsItemOrItsChildIsDirty(item))
            return true;
        }

        return false;
      }
    }

    public ICommand AddNewEntityCommand
    {
      get
      {
        // Created once, on first use. CanAddNewEntity is read each time the command is queried, so
        // its value is not cached.
        if (addEntityCommand == null)
          addEntityCommand = new DelegateCommand(() => CanAddNewEntity, AddNewEntity);

        return addEntityCommand;
      }
    }

    public abstract bool NewEntityAllowed { get; }

    public abstract bool CanAddNewEntity { get; }

    public abstract void AddNewEntity();

    public void Update()
    {
      // Dirty state is captured before the swap, so a change caused by dropping or adding children
      // can be detected afterwards.
      bool oldIsDirty = IsDirty;
      List<EntityViewModelType> viewModels = new List<EntityViewModelType>();
      FillViewModels(viewModels);
      // Copied before ReplaceItems, which clears the same underlying item list; without the copy
      // the old view models could not be disposed.
      List<EntityViewModelType> removedViewModels = new List<EntityViewModelType>(Entities);
      viewModelCollection.ReplaceItems(viewModels);
      OnChanged();

      foreach (EntityViewModelType removedViewModel in removedViewModels)
      {
        if (removedViewModel is System.IDisposable)
          ((System.IDisposable)removedViewModel).Dispose();
      }

      // IsDirtyChanged fires only on a real transition. For example, one dirty child replaced by
      // clean ones turns true into false and raises it, while false to false raises nothing.
      if (IsDirty != oldIsDirty)
        OnIsDirtyChanged();
    }

    /// <summary>
    /// Linear search that asks each view model whether it holds the entity. The first match wins,
    /// null means no match, and a null entity throws.
    /// </summary>
    public EntityViewModelType Find(EntityType entity)
    {
      if (entity == null)
        throw new System.ArgumentNullException("entity");

      for (int i = 0; i < Entities.Count; i++)
      {
        if (Entities[i].ContainEntity(entity))
          return Entities[i];
      }

      return null;
    }

    public int IndexOf(EntityType entity)
    {
      if (entity == null)
        throw new System.ArgumentNullException("entity");

      // Same matching rule as Find, but returns the position, or -1 when no view model contains
      // the entity.
      for (int i = 0; i < Entities.Count; i++)
      {
        if (Entities[i].ContainEntity(entity))
          return i;
      }

      return -1;
    }

    protected abstract IEnumerable<EntityType> GetEntities();

    protected abstract EntityViewModelType CreateViewModel(EntityType entity);

    protected virtual bool IsItemOrItsChildIsDirty(EntityViewModelType item)
    {
      return item.IsDirty;
    }

    protected virtual void FillViewModels(IList<EntityViewModelType> collection)
    {
      foreach (EntityType entity in GetEntities())
      {
        if (entity.IsDeleted)
          continue;

        EntityViewModelType viewModel = CreateViewModel(entity);
        // Routes the child's dirty changes to ChildIsDirtyChanged, so listeners of this list hear
        // about them.
        viewModel.IsDirtyChanged.AddHandler(this, ChildIsDirtyChanged);
        collection.Add(viewModel);
      }
    }

    protected virtual void OnChanged()
    {
      if (changedHandlers != null)
        changedHandlers(this, System.EventArgs.Empty);
    }

    protected override void Dispose(bool disposing)
    {
      foreach (EntityViewModelType item in Entities)
      {
        if (item is System.IDisposable)
          ((System.IDisposable)item).Dispose();
      }

      base.Dispose(disposing);
    }

    protected void ChildIsDirtyChanged(object sender, System.EventArgs e)
    {
      // Raised for every child notification, even when the aggregated IsDirty did not change
      // because another child is still dirty.
      OnIsDirtyChanged();
    }

    protected void OnIsDirtyChanged()
    {
      if (isDirtyChangedHandlers != null)
        isDirtyChangedHandlers(this, System.EventArgs.Empty);
    }

    #region ISupportError Members

    public IList<EntityViewModelError> Errors
    {
      get { return errorList; }
    }

    public bool IsValid
    {
      get { return Errors.Count == 0; }
    }

    public virtual bool Validate()
    {
      bool allChildrenAreValid = true;

      Errors.Clear();
      foreach (EntityViewModelType item in Entities)
      {
        if (item is ISupportError)
        {
          // The non-short-circuit &= lets every child validate and add its errors even after one
          // fails. Children without ISupportError count as valid, and an empty list validates
          // true.
          allChildrenAreValid &= ((ISupportError)item).Validate();
          foreach (EntityViewModelError error in ((ISupportError)item).Errors)
            Errors.Add(error);
        }
      }

      return allChildrenAreValid;
    }

    #endregion

    #region ViewModelCollection

    private sealed class ViewModelCollection : ObservableCollection<EntityViewModelType>
    {
      public ViewModelCollection()
      {
      }

      public void ReplaceItems(IList<EntityViewModelType> viewModels)
      {
        // Items is changed directly, which raises no per-item events; the single Reset below tells
        // bindings to reload everything.
        Items.Clear();
        foreach (EntityViewModelType viewModel in viewModels)
          Items.Add(viewModel);

        OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
      }
    }

    #endregion
  }
}
