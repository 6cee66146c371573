/*
 * Holds how a repository is reached, as type, host and remote directory, in a change-tracked
 * data-contract model with value equality. Setters skip equal values and wrap each write in
 * BeginUpdate, OnChange and EndUpdate. Assign copies all three members.
 */
using System;
using System.Runtime.Serialization;
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.Models
{
  [DataContract]
  public class RepositoryInfo : ModelBase<RepositoryInfo>, IEquatable<RepositoryInfo>
  {
    private RepositoryType _type;
    private string _host;
    private string _remoteDirectory;
    public RepositoryInfo()
    {
    }

    [DataMember]
    public RepositoryType Type
    {
      get { return _type; }
      set
      {
        if (_type != value)
        {
          BeginUpdate();
          try
          {
            _type = value;
            OnChange();
          }
          finally
          {
            EndUpdate();
          }
        }
      }
    }

    [DataMember]
    public string Host
    {
      get { return _host; }
      set
      {
        if (_host != value)
        {
          BeginUpdate();
          try
          {
            _host = value;
            OnChange();
          }
          finally
          {
            EndUpdate();
          }
        }
      }
    }

    [DataMember]
    public string RemoteDirectory
    {
      get { return _remoteDirectory; }
      set
      {
        if (_remoteDirectory != value)
        {
          BeginUpdate();
          try
          {
            _remoteDirectory = value;
            OnChange();
          }
          finally
          {
            EndUpdate();
          }
        }
      }
    }

    public override bool Equals(object obj)
    {
      // Null or any object that is not a RepositoryInfo is unequal. Otherwise the typed Equals
      // decides.
      return obj is RepositoryInfo && Equals((RepositoryInfo)obj);
    }

    public override int GetHashCode()
    {
      // XOR of the three member hashes, with 0 for a null string. Because XOR ignores order,
      // swapping the Host and RemoteDirectory values gives the same hash. Example: Host "a" and
      // RemoteDirectory "b" hash like Host "b" and RemoteDirectory "a".
      return (Host != null ? Host.GetHashCode() : 0) ^
        (RemoteDirectory != null ? RemoteDirectory.GetHashCode() : 0) ^
        Type.GetHashCode();
    }

    /// <summary>
    /// Indicates whether the current object is equal to another object of the same type.
    /// </summary>
    /// <param name="other">An object to compare with this object.</param>
    /// <returns>
    /// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
    /// </returns>
    public bool Equals(RepositoryInfo other)
    {
      // Delegates to the base class's MemberwiseEquals.
      return MemberwiseEquals(other);
    }

    #region Assign methods

    protected override void AssignInternal(RepositoryInfo obj)
    {
      this.Type = obj.Type;
      this.Host = obj.Host;
      this.RemoteDirectory = obj.RemoteDirectory;
    }

    #endregion Assign methods

    private void ComplexTypeValuesChanged(object sender, EventArgs e)
    {
      OnChange();
    }
  }
}
