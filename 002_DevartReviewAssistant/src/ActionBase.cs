/*
 * Base for actions: Enabled and Execute call the abstract hooks that subclasses implement. Any
 * exception from a hook is passed to the registered IOperationFailedProvider, and the member then
 * returns false instead of throwing. Description is always empty.
 */
using System;
using Devart.ReviewAssistant.Common;
using Devart.Common.IoC;

namespace Devart.ReviewAssistant
{
    [CLSCompliant(true)]
    public abstract class ActionBase : IAction
    {
        public bool Enabled
        {
            get
            {
                try
                {
                    // If evaluating the hook throws, the action shows as disabled rather than
                    // breaking the caller.
                    return GetEnabledInternal();
                }
                catch (Exception e)
                {
                    GlobalServiceProvider.GetService<IOperationFailedProvider>().HandleException(e);
                }
                return false;
            }
        }

        public string Description
        {
            get { return string.Empty; }
        }

        public bool Execute(params object[] args)
        {
            try
            {
                return PerformActionInternal(args);
            }
            catch (Exception e)
            {
                GlobalServiceProvider.GetService<IOperationFailedProvider>().HandleException(e);
            }
            return false;
        }

        protected abstract bool GetEnabledInternal();

        protected abstract bool PerformActionInternal(params object[] args);
    }
}
