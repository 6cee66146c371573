/*
 * Integration location that carries a Guid, which TfsIntegration reads as a team id, with an empty
 * Guid meaning all selected projects.
 */
using System;	
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.TeamFoundation
{
	public class TfsIntegrationLocation : IntegrationLocation
	{
		private Guid id;

		public TfsIntegrationLocation(TfsIntegrationLocation parentLocation, Guid id, string name) : base(parentLocation, name)
		{
			SetId(id);
		}

		public Guid Id
		{
			get
			{
				return id;
			}
		}

		private void SetId(Guid value)
		{
			id = value;
		}
	}
}
