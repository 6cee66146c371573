/*
 * Implements WPF ICommand over delegates, with an optional predicate that decides availability.
 * Every instance is tracked through a weak reference in a static list. When CommandManager
 * suggests a requery, RefreshAll raises CanExecuteChanged on each live command and drops collected
 * ones. Execute announces each run through the static CommandExecuting event and routes any
 * exception to CommandFailed instead of letting it propagate.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Devart.Common;

namespace Devart.ReviewAssistant
{
    public class DelegateCommand : ICommand
    {
        /// <summary>
        /// Kept in a static field so the delegate stays reachable, since CommandManager holds
        /// RequerySuggested handlers weakly.
        /// </summary>
        private static readonly EventHandler autoRefreshHandler;
        private static readonly List<WeakReference> allCommands = new List<WeakReference>();

        private readonly Action<object> execute;
        private readonly Predicate<object> canExecute;

        /// <summary>
        /// The delegate the caller passed, before any wrapping; GetCaller reads its target and
        /// method from here.
        /// </summary>
        private readonly MulticastDelegate realDelegate;
        private EventHandler canExecuteChanged;

        static DelegateCommand()
        {
            autoRefreshHandler = OnCommandManagerQuerySuggested;
            CommandManager.RequerySuggested += autoRefreshHandler;
        }

        public DelegateCommand(Action<object> execute)
            : this(null, execute, execute)
        {
        }

        public DelegateCommand(Predicate<object> canExecute, Action<object> execute)
            : this(canExecute, execute, execute)
        {
        }

        public DelegateCommand(Action execute)
            : this(null, parameter => execute(), execute)
        {
        }

        public DelegateCommand(Func<bool> canExecute, Action execute)
            : this(canExecute == null ? (Predicate<object>)null : parameter => canExecute(), parameter => execute(), execute)
        {
        }

        /// <summary>
        /// All public constructors end here; execute is required, while a null canExecute means the
        /// command is always executable.
        /// </summary>
        private DelegateCommand(Predicate<object> canExecute, Action<object> execute, MulticastDelegate realDelegate)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");

            this.realDelegate = realDelegate;
            this.execute = execute;
            this.canExecute = canExecute;

            // A weak reference, so the static list does not keep commands alive; RefreshAll
            // removes entries whose target is gone.
            allCommands.Add(new WeakReference(this));
        }

        private static void OnCommandManagerQuerySuggested(object sender, EventArgs e)
        {
            RefreshAll();
        }

        private void OnCanExecuteChanged()
        {
            if (canExecuteChanged != null)
                canExecuteChanged(this, EventArgs.Empty);
        }

        public static event ParamEventHandler<DelegateCommand, object> CommandExecuting;
        public static event ParamEventHandler<DelegateCommand, Exception> CommandFailed;

        public event EventHandler CanExecuteChanged
        {
            add

            {
                // Subscribers are wrapped by WeakEventHandler.MakeWeak, which is given a callback
                // that removes the wrapper from canExecuteChanged.
                this.canExecuteChanged += WeakEventHandler.MakeWeak(value, (h) => this.canExecuteChanged -= h);
            }

            remove
            {
                this.canExecuteChanged -= WeakEventHandler.Unregister(this.canExecuteChanged, value);
            }
        }

        public static void RefreshAll()
        {
            // The index advances only when an entry is kept, because RemoveAt shifts the following
            // entries down.
            for (int i = 0; i < allCommands.Count; )
            {
                DelegateCommand command = allCommands[i].Target as DelegateCommand;
                if (command != null)
                {
                    command.OnCanExecuteChanged();
                    i++;
                }
                else
                {
                    allCommands.RemoveAt(i);
                }
            }
        }

        public void Refresh()
        {
            this.OnCanExecuteChanged();
        }

        public string GetCaller()
        {
            object target = this.realDelegate.Target;
            // Yields the target's full type name, a slash and the method name; for a static method
            // the type part is empty, e.g. "/Run".
            return (target != null ? target.GetType().FullName : String.Empty) + "/" + this.realDelegate.Method.Name;
        }

        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            return (this.canExecute == null) || this.canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            // Exceptions from CommandExecuting handlers or from execute are caught and passed to
            // CommandFailed; with no CommandFailed subscriber the exception is dropped.
            try
            {
                if (CommandExecuting != null)
                    CommandExecuting(null, ParamEventArgs.From(this, parameter));

                this.execute(parameter);
            }
            catch (Exception ex)
            {
                if (CommandFailed != null)
                    CommandFailed(null, ParamEventArgs.From(this, ex));
            }
        }
    }
}
