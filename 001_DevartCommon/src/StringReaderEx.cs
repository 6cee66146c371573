using System.IO;

namespace Devart.Common
{
  /// <summary>
  /// A StringReader that also keeps the whole source string, so GetString returns it whatever the
  /// read position, until disposal sets it to null.
  /// </summary>
  public class StringReaderEx : StringReader
  {
    string _toStringVal;
    public StringReaderEx(string s)
      : base(s)
    {
      _toStringVal = s;
    }

    public string GetString()
    {
      return _toStringVal;
    }

    protected override void Dispose(bool disposing)
    {
      _toStringVal = null;
      base.Dispose(disposing);
    }
  }
}
