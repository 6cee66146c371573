/*
 * Resolves a registration to an object. Requests for IServiceProvider, IServiceContainer or the
 * container's own type get the container itself. Every other type gets the instance stored in
 * the registration.
 */
namespace Devart.Common.IoC {
    using System;
	using System.ComponentModel.Design;

    public class IocServiceResolver : IIocResolver {
		#region Constructor declaration

		private IocServiceResolver() {
		}
		#endregion Constructor declaration

		static private readonly IocServiceResolver instance = new IocServiceResolver();

		static public IocServiceResolver Instance {
			get {
				return instance;
			}
		}

		#region IIocResolver Members

		public object Resolve(IocContainer container, IocRegistration registartion) {
			if(registartion.ComponentType == typeof(IServiceProvider)
				|| registartion.ComponentType == typeof(IServiceContainer)
				|| registartion.ComponentType == container.GetType()) {
				return container;
			} else {
				object instance = registartion.Instance;
				// A stored ServiceCreatorCallback runs once, and its result is written back into
				// the registration, so later resolves return that object without calling the
				// callback again.
				if(instance is ServiceCreatorCallback) {
					instance = ((ServiceCreatorCallback)instance)(container as IServiceContainer, registartion.ComponentType);
					registartion.Instance = instance;
				}
			    return instance;
			}
		}

		#endregion
	}
}
