/*
 * Events that do not keep their subscribers alive. A subscriber passes itself as the owner
 * together with the handler: the event holds the owner only through a weak reference, and the
 * handlers are attached to the owner in a ConditionalWeakTable, so they live exactly as long as
 * the owner does (a lambda that captures locals is kept too). Invoke calls the handlers of the
 * owners still alive, with the object given to the constructor as sender.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Devart.Common {
    public abstract class WeakEventBase<THandler> where THandler : class {
        private readonly object sender;
        private readonly List<WeakReference> owners = new List<WeakReference>();
        private readonly ConditionalWeakTable<object, List<THandler>> handlers = new ConditionalWeakTable<object, List<THandler>>();

        protected WeakEventBase(object sender) {
            this.sender = sender;
        }

        protected object Sender {
            get { return this.sender; }
        }

        public void AddHandler(object owner, THandler handler) {
            lock (this.owners) {
                List<THandler> list;
                if (!this.handlers.TryGetValue(owner, out list)) {
                    list = new List<THandler>();
                    this.handlers.Add(owner, list);
                    this.owners.Add(new WeakReference(owner));
                }
                list.Add(handler);
            }
        }

        public void RemoveHandler(object owner, THandler handler) {
            lock (this.owners) {
                List<THandler> list;
                if (this.handlers.TryGetValue(owner, out list)) {
                    list.Remove(handler);
                }
            }
        }

        public void AddHandler<TOwner>(TOwner owner, THandler handler) where TOwner : class {
            AddHandler((object)owner, handler);
        }

        public void RemoveHandler<TOwner>(TOwner owner, THandler handler) where TOwner : class {
            RemoveHandler((object)owner, handler);
        }

        protected List<THandler> GetHandlers() {
            List<THandler> result = new List<THandler>();
            lock (this.owners) {
                this.owners.RemoveAll(reference => {
                    object owner = reference.Target;
                    List<THandler> list;
                    if (owner == null || !this.handlers.TryGetValue(owner, out list)) {
                        return true;
                    }
                    result.AddRange(list);
                    return false;
                });
            }
            return result;
        }
    }

    public class WeakEvent : WeakEventBase<EventHandler> {
        public WeakEvent(object sender) : base(sender) {}

        public void Invoke(EventArgs e) {
            foreach (EventHandler handler in GetHandlers()) {
                handler(Sender, e);
            }
        }
    }

    public class WeakEvent<TEventArgs> : WeakEventBase<EventHandler<TEventArgs>> {
        public WeakEvent(object sender) : base(sender) {}

        public void Invoke(TEventArgs e) {
            foreach (EventHandler<TEventArgs> handler in GetHandlers()) {
                handler(Sender, e);
            }
        }
    }

    public class WeakParamEvent<TParam> : WeakEventBase<ParamEventHandler<TParam>> {
        public WeakParamEvent(object sender) : base(sender) {}

        public void Invoke(ParamEventArgs<TParam> e) {
            foreach (ParamEventHandler<TParam> handler in GetHandlers()) {
                handler(Sender, e);
            }
        }
    }

    public class WeakCancelParamEvent<TParam> : WeakEventBase<CancelParamEventHandler<TParam>> {
        public WeakCancelParamEvent(object sender) : base(sender) {}

        public void Invoke(CancelParamEventArgs<TParam> e) {
            foreach (CancelParamEventHandler<TParam> handler in GetHandlers()) {
                handler(Sender, e);
            }
        }
    }
}
