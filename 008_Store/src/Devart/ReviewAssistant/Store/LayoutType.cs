/*
 * Lists the column layouts, each with display text in its Description attribute.
 */
using System.ComponentModel;

namespace Devart.ReviewAssistant.Store
{
  public enum LayoutType
  {
    [Description("One column")]
    OneColumn,
    [Description("Two columns")]
    TwoColumns,
    [Description("Three columns")]
    ThreeColumns
  }
}
