/*
 * Chooses how a service endpoint selects incoming messages, using a server setting read when
 * dispatch is applied. Level 0 accepts every message, level 1 accepts only messages whose To path
 * begins with the listen path (ignoring case), and any other level keeps the dispatcher's existing
 * filter.
 */
using System;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;

using Devart.ReviewAssistant.Server;

sealed class RoutingEndpointBehavior : IEndpointBehavior
{
	public RoutingEndpointBehavior()
	{
	}


	public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
	{
	}


	public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
	{
	}


	public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
	{
		switch( ServerSettings.Instance.RoutingFilterLevel )
		{
			case 0:
				endpointDispatcher.AddressFilter = new MatchAllMessageFilter();
				break;
			case 1:
				endpointDispatcher.AddressFilter = new PathPrefixMessageFilter(endpoint.ListenUri);
				break;
		}
	}


	public void Validate(ServiceEndpoint endpoint)
	{
	}

	private sealed class PathPrefixMessageFilter : MessageFilter
	{
		private readonly Uri m_prefix;

		public PathPrefixMessageFilter(Uri prefix)
		{
			m_prefix = prefix;
		}


		public override bool Match(MessageBuffer buffer)
		{
			if( buffer == null )
				throw new ArgumentNullException("buffer");

			// Creates a message from the buffer for the check, and the finally block closes it
			// even if matching throws.
			Message		message = buffer.CreateMessage();
			try
			{
				return Match(message);
			}
			finally
			{
				message.Close();
			}
		}


		public override bool Match(Message message)
		{
			if( message == null )
				throw new ArgumentNullException("message");

			// A message with no To header never matches.
			Uri		u = message.Headers.To;
			if( u != null )
			{
				string	strMessageTo = u.PathAndQuery;
				// Trailing slashes are trimmed, so a listen path of "/svc/" becomes "/svc" and
				// accepts both "/svc" and "/svc/op".
				string	strListenUri = m_prefix.PathAndQuery.TrimEnd( new char[] {'/'} );
				if( strMessageTo.IndexOf(strListenUri, StringComparison.InvariantCultureIgnoreCase) == 0 )
					return true;
			}

			return false;
		}
	}
}
