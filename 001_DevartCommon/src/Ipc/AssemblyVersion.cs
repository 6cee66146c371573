/*
 * Major and minor version of this assembly, the first part of the pipe name pattern that
 * PipeClient searches for.
 */
namespace Devart.Common.Ipc
{
  using System;

  public static class AssemblyVersion
  {
    private static readonly Version version = typeof(AssemblyVersion).Assembly.GetName().Version;

    public static int Major
    {
      get { return version.Major; }
    }

    public static int Minor
    {
      get { return version.Minor; }
    }
  }
}
