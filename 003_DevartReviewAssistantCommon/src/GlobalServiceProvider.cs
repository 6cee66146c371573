/*
 * Written from its callers in 002, 010 and 011: one process-wide table of services by type.
 * AddService stores an instance, or a ServiceCreatorCallback that runs on the first request and
 * whose result is kept. GetService returns null for a type nobody added.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;

namespace Devart.ReviewAssistant.Common
{
	public static class GlobalServiceProvider
	{
		private static readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

		public static void AddService<T>(T service)
		{
			lock (services)
				services[typeof(T)] = service;
		}

		public static void AddService<T>(ServiceCreatorCallback creator)
		{
			lock (services)
				services[typeof(T)] = creator;
		}

		public static T GetService<T>()
		{
			return (T)GetService(typeof(T));
		}

		public static object GetService(Type serviceType)
		{
			lock (services)
			{
				object service;
				if (!services.TryGetValue(serviceType, out service))
					return null;
				ServiceCreatorCallback creator = service as ServiceCreatorCallback;
				if (creator != null)
				{
					service = creator(null, serviceType);
					services[serviceType] = service;
				}
				return service;
			}
		}
	}
}
