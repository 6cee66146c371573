using System;
using System.Collections.Generic;
using Devart.Common;

namespace Devart.ReviewAssistant.Models
{
  /// <summary>
  /// An enum value with its description (the text of its [Description] attribute, or its name), as EnumHelper gives it.
  /// </summary>
  public static class EnumDescription
  {
    public static EnumDescription<T> FromValue<T>(T value) where T : struct
    {
      return new EnumDescription<T>(value);
    }

    public static string GetText<T>(T value) where T : struct
    {
      return EnumHelper.GetEnumDescription((Enum)(object)value);
    }
  }

  public sealed class EnumDescription<T> : IEquatable<EnumDescription<T>> where T : struct
  {
    private readonly T _value;

    public EnumDescription(T value)
    {
      _value = value;
    }

    public T Value
    {
      get { return _value; }
    }

    public string Description
    {
      get { return EnumDescription.GetText(_value); }
    }

    public static IEnumerable<EnumDescription<T>> GetAllDescriptions()
    {
      List<EnumDescription<T>> result = new List<EnumDescription<T>>();
      foreach (T value in Enum.GetValues(typeof(T)))
        result.Add(new EnumDescription<T>(value));
      return result;
    }

    public bool Equals(EnumDescription<T> other)
    {
      return other != null && _value.Equals(other._value);
    }

    public override bool Equals(object obj)
    {
      return Equals(obj as EnumDescription<T>);
    }

    public override int GetHashCode()
    {
      return _value.GetHashCode();
    }

    public override string ToString()
    {
      return Description;
    }
  }
}
