/*
 * Text marker tag whose type string goes to the base; StyleNames holds three style names loaded
 * from resource strings.
 */
using Microsoft.VisualStudio.Text.Tagging;

namespace Devart.ReviewAssistant
{
  internal sealed class TextHighlightBorderTag : TextMarkerTag
  {
    public TextHighlightBorderTag(string type)
      : base(type)
    {
    }

    public static readonly string[] StyleNames = new string[3]
    {
      ResourceStringLoader.DecodeString(-128138402),
      ResourceStringLoader.DecodeString(-128138285),
      ResourceStringLoader.DecodeString(-128138343)
    };
  }
}
