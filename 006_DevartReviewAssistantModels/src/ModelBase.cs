using System;
using System.Reflection;
using System.Runtime.Serialization;
using Devart.Common;

namespace Devart.ReviewAssistant.Models
{
  /// <summary>
  /// Base of the observable models. A change made between BeginUpdate and the matching EndUpdate
  /// raises Changed once, when the outermost EndUpdate is called; a change made outside raises it at once.
  /// </summary>
  [DataContract]
  public abstract class ModelBase
  {
    private WeakEvent _changed;
    private int _updateCount;
    private bool _isChanged;

    /// <summary>
    /// Raised after the model has changed. Subscribers are held weakly.
    /// </summary>
    public WeakEvent Changed
    {
      get
      {
        // Created on first use: a deserialized model is made without running its constructors.
        if (_changed == null)
          _changed = new WeakEvent(this);
        return _changed;
      }
    }

    public void BeginUpdate()
    {
      _updateCount++;
    }

    public void EndUpdate()
    {
      _updateCount--;
      if (_updateCount == 0 && _isChanged)
      {
        _isChanged = false;
        Changed.Invoke(EventArgs.Empty);
      }
    }

    /// <summary>
    /// Tells that the model has changed.
    /// </summary>
    protected virtual void OnChange()
    {
      if (_updateCount > 0)
        _isChanged = true;
      else
        Changed.Invoke(EventArgs.Empty);
    }
  }

  /// <summary>
  /// Base of the models that can be copied from one another.
  /// </summary>
  [DataContract]
  public abstract class ModelBase<T> : ModelBase, ICloneable where T : ModelBase<T>
  {
    /// <summary>
    /// Copies the values of <paramref name="obj"/> into this model, raising Changed at most once.
    /// </summary>
    public void Assign(T obj)
    {
      BeginUpdate();
      try
      {
        AssignInternal(obj);
        OnAssigned(obj);
      }
      finally
      {
        EndUpdate();
      }
    }

    /// <summary>
    /// Copies the own values of <paramref name="obj"/>.
    /// </summary>
    protected abstract void AssignInternal(T obj);

    /// <summary>
    /// Called after <see cref="AssignInternal"/>: copies what the model holds besides its own values (its collections).
    /// </summary>
    protected virtual void OnAssigned(T obj)
    {
    }

    /// <summary>
    /// Creates a new model of the same type with the values of this one.
    /// </summary>
    public object Clone()
    {
      T result = (T)Activator.CreateInstance(GetType(), true);
      result.Assign((T)this);
      return result;
    }

    /// <summary>
    /// Tells whether <paramref name="other"/> has the same values as this model: the data members of a data contract,
    /// otherwise the public properties that can be read and written. Values that are models are compared the same way.
    /// </summary>
    public bool MemberwiseEquals(T other)
    {
      return MemberwiseEquals(this, other);
    }

    private static bool MemberwiseEquals(object left, object right)
    {
      if (ReferenceEquals(left, right))
        return true;
      if (left == null || right == null || left.GetType() != right.GetType())
        return false;

      Type type = left.GetType();
      bool isDataContract = type.IsDefined(typeof(DataContractAttribute), false);
      foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
      {
        if (!property.CanRead || !property.CanWrite || property.GetIndexParameters().Length > 0)
          continue;
        if (isDataContract && !property.IsDefined(typeof(DataMemberAttribute), true))
          continue;

        object leftValue = property.GetValue(left, null);
        object rightValue = property.GetValue(right, null);
        if (leftValue is ModelBase)
        {
          if (!MemberwiseEquals(leftValue, rightValue))
            return false;
        }
        else if (!Equals(leftValue, rightValue))
          return false;
      }
      return true;
    }
  }
}
