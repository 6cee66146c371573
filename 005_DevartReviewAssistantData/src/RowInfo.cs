/*
 * Immutable creation time, modification time and version, stored in each owning row as the
 * complex-type columns Created, Modified and Version.
 */
using Devart.ReviewAssistant.Common;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Devart.ReviewAssistant.Data
{
  [ComplexType]
  public class RowInfo
  {
    public RowInfo()
    {
    }

    public RowInfo(DateTime created, DateTime modified, int version)
    {
      Created = created;
      Modified = modified;
      Version = version;
    }

    /// <summary>
    /// Copies both times and takes the new version; Modified is not updated here.
    /// </summary>
    public RowInfo(RowInfo oldRowInfo, int newVersion)
    {
      Created = oldRowInfo.Created;
      Modified = oldRowInfo.Modified;
      Version = newVersion;
    }

    /// <summary>
    /// Returns a new instance on each read, with both times from DateTimeHelper.Now and version 0.
    /// </summary>
    public static RowInfo Now
    {
      get
      {
        return new RowInfo(DateTimeHelper.Now, DateTimeHelper.Now, 0);
      }
    }

    [Column("Created")]
    public DateTime Created { get; private set; }

    [Column("Modified")]
    public DateTime Modified { get; private set; }

    [Column("Version")]
    public int Version { get; private set; }
  }
}
