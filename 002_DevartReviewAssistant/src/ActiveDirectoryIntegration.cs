/*
 * Exposes Active Directory domains as integration locations and their users as integration users,
 * and hands every lookup to DomainUtils. The locations are the root unit's children, kept only if
 * Storage lists them as available domains. A connection counts as working when the computer
 * belongs to a domain.
 */
using System;
using System.Linq;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant
{
	public class ActiveDirectoryIntegration : Integration
	{
		public ActiveDirectoryIntegration()
		{
		}

		protected override IntegrationUser[] GetUsersInternal(IntegrationLocation location, string filter)
		{
			return DomainUtils.GetDomainUsers(location as DomainDirectoryUnit, filter).Cast<IntegrationUser>().ToArray();
		}

		protected override IntegrationLocation GetDefaultLocationInternal()
		{
			return DomainUtils.CurrentUnit;
		}

		protected override IntegrationLocation[] GetLocationsInternal()
		{
			if (DomainUtils.RootUnit == null)
				return null;

			// Upper-cased so that the Contains match below ignores case.
			var availableDomains = Array.ConvertAll(Storage.Instance.GetAvailableDomains().ToArray(), d => d.ToUpperInvariant());

			return ((IntegrationLocation)DomainUtils.RootUnit).Children.ToArray()
				.Where(a => availableDomains.Contains(a.Name.ToUpperInvariant()))
				.ToArray();
		}

		protected override bool CheckConnectionInternal()
		{
			return DomainUtils.HasComputerDomain;
		}
	}
}
