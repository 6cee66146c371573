/*
 * One component registered in an IocContainer: the type asked for and the object (or the
 * ServiceCreatorCallback that makes it) handed out for it.
 */
namespace Devart.Common.IoC {
    using System;

    public class IocRegistration {
        public IocRegistration(Type componentType, object instance) {
            this.ComponentType = componentType;
            this.Instance = instance;
        }

        public Type ComponentType { get; private set; }

        public object Instance { get; set; }
    }
}
