/*
 * A lazily created singleton that keeps one action instance per requested action type. Get returns
 * the cached instance, or builds one through a supplied factory or by reflection over public
 * constructors whose parameters resolve from GlobalServiceProvider, then caches it.
 * CreateDelegateCommand turns an action's Enabled and Execute into a DelegateCommand that passes
 * the view model as the argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Devart.Common.IoC;
using Devart.ReviewAssistant.Common;
using System.Reflection;

namespace Devart.ReviewAssistant
{
    public class ActionsManager
    {
        public delegate object CreateInstanceDelegate();

        private static ActionsManager instance;

        /// <summary>
        /// Keyed by the requested type, so every later Get for that type returns the same instance.
        /// </summary>
        private Dictionary<Type, IAction> actions;

        private ActionsManager()
        {
            actions = new Dictionary<Type, IAction>();
        }

        private static ActionsManager GetManager()
        {
            if (instance == null)
            {
                instance = new ActionsManager();
            }
            return instance;
        }

        public static TAction Get<TAction>(CreateInstanceDelegate createInstance) where TAction : IAction
        {
            if (GetManager() == null)
            {
                throw new InvalidOperationException("IoC is not initialized");
            }
            IAction action;
            // The factory or reflection runs only on a cache miss. A factory result that is not a
            // TAction throws on the cast, and nothing is cached.
            if (!GetManager().actions.TryGetValue(typeof(TAction), out action))
            {
                action = createInstance != null ? (TAction)createInstance() : CreateAction<TAction>();
                GetManager().actions[typeof(TAction)] = action;
            }
            return (TAction)action;
        }

        public static ActionsManager GetInstance()
        {
            return GetManager();
        }

        /// <summary>
        /// Runs an action for the caller (VCDownloadService deletes a closed temporary file through it).
        /// </summary>
        public void ExecuteAction(Action action)
        {
            action();
        }

        public static TAction Get<TAction>() where TAction : IAction
        {
            return Get<TAction>(null);
        }

        public static DelegateCommand CreateDelegateCommand<TAction>(ViewModelBase viewModel) where TAction : IAction
        {
            IAction action = Get<TAction>();
            return action == null ? null :
                new DelegateCommand(() => action.Enabled,
                  () => action.Execute(viewModel));
        }

        private static TAction CreateAction<TAction>() where TAction : IAction
        {
            try
            {
                // Keeps only constructors whose every parameter type resolves to a non-null
                // service. A parameterless constructor qualifies trivially.
                var constructorParameters = new List<ConstructorInfo>();
                foreach (var constructorInfo in typeof(TAction).GetConstructors())
                {
                    bool success = true;
                    foreach (var parameterInfo in constructorInfo.GetParameters())
                    {
                        if (GlobalServiceProvider.GetService(parameterInfo.ParameterType) == null)
                        {
                            success = false;
                            break;
                        }
                    }
                    if (!success)
                    {
                        continue;
                    }
                    constructorParameters.Add(constructorInfo);
                }

                // Sorts by ascending parameter count, so the constructor with the fewest
                // parameters is tried first. For example, ctor() is tried before
                // ctor(BoardViewModel).
                constructorParameters.Sort(new Comparison<ConstructorInfo>((a, b) =>
                {
                    if (a == null)
                    {
                        throw new ArgumentNullException("a");
                    }
                    if (b == null)
                    {
                        throw new ArgumentNullException("b");
                    }
                    return a.GetParameters().Length.CompareTo(b.GetParameters().Length);
                }));
                foreach (var constructorInfo in constructorParameters)
                {
                    var parameters = new List<object>();
                    foreach (var parameterInfo in constructorInfo.GetParameters())
                    {
                        // Services are resolved again here, so the instance passed in is whatever
                        // the provider returns at this moment.
                        parameters.Add(GlobalServiceProvider.GetService(parameterInfo.ParameterType));
                    }
                    // A constructor that throws is skipped, and the next candidate by parameter
                    // count is tried.
                    try
                    {
                        return (TAction)Activator.CreateInstance(typeof(TAction), parameters.ToArray());
                    }
                    catch
                    {
                    }
                }
                // Fallback when no candidate succeeds. It throws if the type has no parameterless
                // constructor.
                return Activator.CreateInstance<TAction>();
            }
            catch (Exception e)
            {
                // Every creation failure, including the fallback, reaches the caller as
                // InvalidOperationException with the cause as its inner exception.
                throw new InvalidOperationException("Cannot create action", e);
            }
        }
    }
}
