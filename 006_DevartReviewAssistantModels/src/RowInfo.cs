/*
 * Row metadata holding a creation time, a modification time and an integer version. Each is a data
 * member whose setter raises a change through the ModelBase update scope only when the value
 * differs. Owners such as ReviewRepository subscribe to its Changed event and treat edits here as
 * their own changes.
 */
using System;
using System.Runtime.Serialization;
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.Models
{
  [DataContract]
  public class RowInfo : ModelBase<RowInfo>
  {
    private DateTime _created;
    private DateTime _modified;
    private int _version;

    public RowInfo()
    {
    }

    public static RowInfo Now
    {
      get
      {
        // DateTimeHelper.Now is read once and Modified copies Created, so both timestamps are
        // identical.
        RowInfo result = new RowInfo { Created = DateTimeHelper.Now };
        result.Modified = result.Created;
        return result;
      }
    }

    [DataMember]
    public DateTime Created
    {
      get { return _created; }
      set
      {
        if (_created != value)
        {
          BeginUpdate();
          try
          {
            _created = value;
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
    public DateTime Modified
    {
      get { return _modified; }
      set
      {
        if (_modified != value)
        {
          BeginUpdate();
          try
          {
            _modified = value;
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
    public int Version
    {
      get { return _version; }
      set
      {
        if (_version != value)
        {
          BeginUpdate();
          try
          {
            _version = value;
            OnChange();
          }
          finally
          {
            EndUpdate();
          }
        }
      }
    }

    protected override void AssignInternal(RowInfo obj)
    {
      // Each copy goes through its setter, so only fields that actually differ raise a change.
      Created = obj.Created;
      Modified = obj.Modified;
      Version = obj.Version;
    }

    private void ComplexTypeValuesChanged(object sender, EventArgs e)
    {
      OnChange();
    }
  }
}
