/*
 * External systems: Team Foundation Server or Active Directory.
 */
namespace Devart.ReviewAssistant
{
	public enum IntegrationSystem
	{
		TeamFoundationServer,
		ActiveDirectory,
	}
}
