/*
 * Exception type that carries only a message, passed straight to Exception.
 */
using System;

namespace Devart.Common.IoC
{
  public class IocException : Exception
  {
    public IocException(string message)
      : base(message)
    {
    }
  }
}
