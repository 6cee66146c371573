/*
 * Wraps an event handler so that the event source holds the handler's target only through a weak
 * reference. MakeWeak returns the wrapper to add to the event; once the target has been collected,
 * the next raise calls the given unregister action with that wrapper instead. Unregister finds the
 * wrapper made for a handler in an event's invocation list, so it can be removed. A handler
 * without a target (a static method) needs no wrapper and is returned as it is.
 */
using System;
using System.Reflection;

namespace Devart.Common {
    internal sealed class WeakHandlerEntry<TEventArgs> {
        private readonly WeakReference target;
        private readonly MethodInfo method;
        private Action unregister;

        private WeakHandlerEntry(Delegate handler) {
            this.target = new WeakReference(handler.Target);
            this.method = handler.Method;
        }

        public void Invoke(object sender, TEventArgs e) {
            object handlerTarget = this.target.Target;
            if (handlerTarget != null) {
                ((Action<object, TEventArgs>)Delegate.CreateDelegate(typeof(Action<object, TEventArgs>), handlerTarget, this.method))(sender, e);
            }
            else if (this.unregister != null) {
                this.unregister();
            }
        }

        internal static THandler MakeWeak<THandler>(THandler handler, Action<THandler> unregister) where THandler : class {
            Delegate source = (Delegate)(object)handler;
            if (source == null || source.Target == null) {
                return handler;
            }
            WeakHandlerEntry<TEventArgs> entry = new WeakHandlerEntry<TEventArgs>(source);
            THandler weakHandler = (THandler)(object)Delegate.CreateDelegate(typeof(THandler), entry, typeof(WeakHandlerEntry<TEventArgs>).GetMethod("Invoke"));
            if (unregister != null) {
                entry.unregister = () => unregister(weakHandler);
            }
            return weakHandler;
        }

        internal static THandler Unregister<THandler>(THandler eventHandlers, THandler handler) where THandler : class {
            Delegate source = (Delegate)(object)eventHandlers;
            Delegate value = (Delegate)(object)handler;
            if (source != null && value != null) {
                foreach (Delegate item in source.GetInvocationList()) {
                    WeakHandlerEntry<TEventArgs> entry = item.Target as WeakHandlerEntry<TEventArgs>;
                    if (entry != null && entry.method == value.Method && ReferenceEquals(entry.target.Target, value.Target)) {
                        return (THandler)(object)item;
                    }
                }
            }
            return handler;
        }
    }

    public static class WeakEventHandler {
        public static EventHandler MakeWeak(EventHandler handler, Action<EventHandler> unregister) {
            return WeakHandlerEntry<EventArgs>.MakeWeak(handler, unregister);
        }

        public static EventHandler<TEventArgs> MakeWeak<TEventArgs>(EventHandler<TEventArgs> handler, Action<EventHandler<TEventArgs>> unregister) {
            return WeakHandlerEntry<TEventArgs>.MakeWeak(handler, unregister);
        }

        public static EventHandler Unregister(EventHandler eventHandlers, EventHandler handler) {
            return WeakHandlerEntry<EventArgs>.Unregister(eventHandlers, handler);
        }

        public static EventHandler<TEventArgs> Unregister<TEventArgs>(EventHandler<TEventArgs> eventHandlers, EventHandler<TEventArgs> handler) {
            return WeakHandlerEntry<TEventArgs>.Unregister(eventHandlers, handler);
        }
    }

    public static class WeakParamEventHandler {
        public static ParamEventHandler<TParam> MakeWeak<TParam>(ParamEventHandler<TParam> handler, Action<ParamEventHandler<TParam>> unregister) {
            return WeakHandlerEntry<ParamEventArgs<TParam>>.MakeWeak(handler, unregister);
        }

        public static ParamEventHandler<TParam> Unregister<TParam>(ParamEventHandler<TParam> eventHandlers, ParamEventHandler<TParam> handler) {
            return WeakHandlerEntry<ParamEventArgs<TParam>>.Unregister(eventHandlers, handler);
        }
    }

    public static class WeakCancelParamEventHandler {
        public static CancelParamEventHandler<TParam> MakeWeak<TParam>(CancelParamEventHandler<TParam> handler, Action<CancelParamEventHandler<TParam>> unregister) {
            return WeakHandlerEntry<CancelParamEventArgs<TParam>>.MakeWeak(handler, unregister);
        }

        public static CancelParamEventHandler<TParam> Unregister<TParam>(CancelParamEventHandler<TParam> eventHandlers, CancelParamEventHandler<TParam> handler) {
            return WeakHandlerEntry<CancelParamEventArgs<TParam>>.Unregister(eventHandlers, handler);
        }
    }
}
