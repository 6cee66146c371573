// Stand-in for the TFS client (Microsoft.TeamFoundation.Framework.Client.TeamFoundationIdentity),
// written from the project's callers in 009_TeamFoundation. Not Microsoft's code.
using System;
using System.Collections.Generic;

namespace Microsoft.TeamFoundation.Framework.Client
{
  public class TeamFoundationIdentity
  {
    private readonly Dictionary<string, string> attributes;

    public TeamFoundationIdentity(IdentityDescriptor descriptor, Guid teamFoundationId, string displayName, bool isContainer,
      IdentityDescriptor[] members, IDictionary<string, string> attributes)
    {
      Descriptor = descriptor;
      TeamFoundationId = teamFoundationId;
      DisplayName = displayName;
      IsContainer = isContainer;
      Members = members;
      this.attributes = attributes == null
        ? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        : new Dictionary<string, string>(attributes, StringComparer.OrdinalIgnoreCase);
    }

    public IdentityDescriptor Descriptor { get; private set; }

    public Guid TeamFoundationId { get; private set; }

    public string DisplayName { get; private set; }

    public bool IsContainer { get; private set; }

    public IdentityDescriptor[] Members { get; private set; }

    internal TeamFoundationIdentity WithMembers(IdentityDescriptor[] members)
    {
      return new TeamFoundationIdentity(Descriptor, TeamFoundationId, DisplayName, IsContainer, members, attributes);
    }

    public string GetAttribute(string name, string defaultValue)
    {
      string value;
      return attributes.TryGetValue(name, out value) ? value : defaultValue;
    }
  }
}
