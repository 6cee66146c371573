/*
 * Wraps a single model entity for display and editing. When its update mode allows, it listens to
 * the entity's Changed event, marks itself dirty, and raises its own Changed and property
 * notifications. Removal runs through a cancellable Removing event and the overridable
 * RemoveEntity step, then ends in either Removed or an error dialog. Events are created only when
 * first requested, so raising them is skipped while nobody has asked for one.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

using Devart.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant
{
  public abstract class EntityViewModel<TModel> : ViewModelBase, IViewModel<TModel>, ISupportError
    where TModel : ModelBase<TModel>, new()
  {
    private readonly TModel entity;
    private UpdateMode updateMode;
    private bool isDirty;
    private ICommand removeCommand;
    private List<EntityViewModelError> errors;
    private WeakEvent changed;
    private WeakCancelParamEvent<TModel> removing;
    private WeakParamEvent<TModel> removed;
    private WeakEvent isDirtyChanged;

    public EntityViewModel(TModel entity)
      : this(entity, UpdateMode.UpdateAllProperties)
    {
    }

    /// <summary>
    /// With UpdateMode.None no handler is attached, so entity changes never mark this view model
    /// dirty; Dispose repeats the same check before detaching.
    /// </summary>
    public EntityViewModel(TModel entity, UpdateMode updateMode)
    {
      if (entity == null)
        throw new ArgumentNullException("entity");

      this.updateMode = updateMode;
      this.errors = new List<EntityViewModelError>();
      this.entity = entity;

      if (updateMode != UpdateMode.None)
        entity.Changed.AddHandler(this, Entity_Changed);
    }

    /// <summary>
    /// Sets how entity changes are handled: Update marks dirty and raises Changed, and
    /// UpdateAllProperties also refreshes every property binding.
    /// </summary>
    public enum UpdateMode
    {
      None,
      Update,
      UpdateAllProperties
    }

    public WeakEvent Changed
    {
      get
      {
        if (changed == null)
          changed = new WeakEvent(this);

        return changed;
      }
    }

    public WeakCancelParamEvent<TModel> Removing
    {
      get
      {
        if (removing == null)
          removing = new WeakCancelParamEvent<TModel>(this);

        return removing;
      }
    }

    public WeakParamEvent<TModel> Removed
    {
      get
      {
        if (removed == null)
          removed = new WeakParamEvent<TModel>(this);

        return removed;
      }
    }

    public WeakEvent IsDirtyChanged
    {
      get
      {
        if (isDirtyChanged == null)
          isDirtyChanged = new WeakEvent(this);

        return isDirtyChanged;
      }
    }

    public virtual bool CanRemoveEntity
    {
      get
      {
        return true;
      }
    }

    public TModel Entity
    {
      get { return entity; }
    }

    public ICommand RemoveCommand
    {
      get
      {
        if (removeCommand == null)
          removeCommand = new DelegateCommand(() => CanRemoveEntity, Remove);

        return removeCommand;
      }
    }

    public virtual bool IsDirty
    {
      get { return isDirty; }
      // Notifies only when the value actually flips, so setting true again raises nothing.
      set
      {
        if (isDirty != value)
        {
          isDirty = value;
          OnDirtyChanged();
        }
      }
    }

    public abstract bool ContainEntity(TModel entity);

    #region ISupportError Members

    public IList<EntityViewModelError> Errors
    {
      get { return errors; }
    }

    public virtual bool Validate()
    {
      Errors.Clear();
      return true;
    }

    #endregion

    public void Remove()
    {
      // Any Removing handler that sets Cancel stops the removal before RemoveEntity runs.
      if (!OnRemoving())
        return;

      OperationResult operationResult = RemoveEntity();
      // On failure Removed is not raised, and the result is shown as a connection error instead.
      if (operationResult.IsOk)
        OnRemoved();
      else
      {
        ErrorHelper.ShowConnectionError(operationResult);
      }
    }

    protected virtual bool OnRemoving()
    {
      if (removing != null)
      {
        CancelParamEventArgs<TModel> e = CancelParamEventArgs.From(Entity);
        removing.Invoke(e);
        if (e.Cancel)
          return false;
      }

      return true;
    }

    protected virtual void OnRemoved()
    {
      if (removed != null)
        removed.Invoke(ParamEventArgs.From(Entity));
    }

    protected virtual OperationResult RemoveEntity()
    {
      // The base step does no storage work and reports success.
      return OperationResult.Ok;
    }
    
    protected void OnChanged()
    {
      OnChanged(true);
    }

    protected virtual void OnChanged(bool updateAllProperties)
    {
      // Dirty is set before Changed fires, so on the first change IsDirtyChanged reaches listeners
      // first.
      IsDirty = true;
      if (changed != null)
        changed.Invoke(EventArgs.Empty);

      if (updateAllProperties)
        UpdateAllProperties();
    }

    protected void UpdateAllProperties()
    {
      // A null property name tells binding clients that all properties changed.
      base.OnPropertyChanged(null);
    }

    protected virtual void OnDirtyChanged()
    {
      if (isDirtyChanged != null)
        isDirtyChanged.Invoke(EventArgs.Empty);

      OnPropertyChanged("IsDirty");
    }

    protected override void Dispose(bool disposing)
    {
      if (entity != null)
      {
        if (updateMode != UpdateMode.None)
          entity.Changed.RemoveHandler(this, Entity_Changed);
      }

      base.Dispose(disposing);
    }

    private void Entity_Changed(object sender, System.EventArgs e)
    {
      // Only reached when the mode is not None; Update mode skips the all-properties refresh.
      OnChanged(updateMode == UpdateMode.UpdateAllProperties);
    }
  }
}
