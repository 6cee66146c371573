/*
 * Immutable record of one change: its source, a description, and delegates that commit or cancel
 * it, each returning a Boolean.
 */
using System;

using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant.Store
{
    public class ChangeItem
    {
        public readonly ChangeSource Source;
        public readonly String Description;
        public readonly Func<Boolean, Boolean> CommitAction;
        public readonly Func<Boolean> CancelAction;

        public ChangeItem(ChangeSource source, String description, Func<Boolean, Boolean> commitAction, Func<Boolean> cancelAction)
        {
            Source = source;
            Description = description;
            CommitAction = commitAction;
            CancelAction = cancelAction;
        }
    }
}
