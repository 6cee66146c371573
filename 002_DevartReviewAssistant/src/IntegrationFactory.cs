/*
 * Creates an Integration for the chosen system by mapping it to a type and calling that type's
 * parameterless constructor. The Team Foundation Server type lives in a separate assembly, loaded
 * by name on first request and kept afterwards.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Devart.ReviewAssistant
{
	public static class IntegrationFactory
	{
		private static Assembly _teamFoundationServerAssembly;

		private static readonly Dictionary<IntegrationSystem, Func<Type>> _factories = new Dictionary<IntegrationSystem, Func<Type>>();

		public static Integration CreateIntegration(IntegrationSystem integrationSystem)
		{
			if (_factories.Count == 0)
			{
				_factories.Add(IntegrationSystem.TeamFoundationServer, () =>
					{
						if (_teamFoundationServerAssembly == null)
						{
							_teamFoundationServerAssembly = AppDomain.CurrentDomain.Load("Devart.ReviewAssistant.VersionControl.Tfs");
						}
						return _teamFoundationServerAssembly.GetType("Devart.ReviewAssistant.TeamFoundation.TfsIntegration", true);
					});
				_factories.Add(IntegrationSystem.ActiveDirectory, () => typeof(ActiveDirectoryIntegration));
			}
			Func<Type> func;
			_factories.TryGetValue(integrationSystem, out func);
			// A system with no entry yields null rather than throwing.
			return func == null ? null : (Integration)Activator.CreateInstance(func());
		}
	}
}
