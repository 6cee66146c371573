// Stand-in for the TFS client (Microsoft.TeamFoundation.Framework.Client.IdentityDescriptor),
// written from the project's callers in 009_TeamFoundation. Not Microsoft's code.
namespace Microsoft.TeamFoundation.Framework.Client
{
  public sealed class IdentityDescriptor
  {
    public IdentityDescriptor(string identityType, string identifier)
    {
      IdentityType = identityType;
      Identifier = identifier;
    }

    public string IdentityType { get; private set; }

    public string Identifier { get; private set; }
  }
}
