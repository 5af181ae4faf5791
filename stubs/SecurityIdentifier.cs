// Stand-in for Windows's security identifier (System.Security.Principal.SecurityIdentifier), compiled into
// AcsClientService on other systems, where the framework's type throws PlatformNotSupportedException.
namespace System.Security.Principal;

public sealed class SecurityIdentifier
{
	public SecurityIdentifier(WellKnownSidType sidType, SecurityIdentifier? domainSid)
	{
	}
}
