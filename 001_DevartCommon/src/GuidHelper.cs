using System;

namespace Devart.Common
{
  public static class GuidHelper
  {
    /// <summary>The id of the default administrator the server creates.</summary>
    public static readonly Guid FixedAdminId = new Guid("00000000-0000-0000-0000-000000000001");

    public static Guid NewGuid()
    {
      return Guid.NewGuid();
    }
  }
}
