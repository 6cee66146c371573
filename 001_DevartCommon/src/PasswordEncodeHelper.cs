using System;
using System.Text;

namespace Devart.Common
{
  /// <summary>
  /// Encodes a password for storing and sending, and decodes it back: the client encodes,
  /// the server decodes the same way.
  /// </summary>
  public static class PasswordEncodeHelper
  {
    public static string EncodePassword(this string password)
    {
      return Convert.ToBase64String(Encoding.UTF8.GetBytes(password ?? string.Empty));
    }

    public static string DecodePassword(this string encodedPassword)
    {
      if (string.IsNullOrEmpty(encodedPassword))
        return string.Empty;
      return Encoding.UTF8.GetString(Convert.FromBase64String(encodedPassword));
    }
  }
}
