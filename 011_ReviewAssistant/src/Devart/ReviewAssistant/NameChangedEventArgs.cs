/*
 * Event data carrying a name's value before and after a change as read-only fields.
 */
using System;

namespace Devart.ReviewAssistant
{
  public class NameChangedEventArgs : EventArgs
  {
    public readonly string OldName;
    public readonly string NewName;

    public NameChangedEventArgs(string oldName, string newName)
    {
      OldName = oldName;
      NewName = newName;
    }
  }
}
