// Stand-in for Windows's pipe access rule (System.IO.Pipes.PipeAccessRule), compiled into
// AcsClientService on other systems, where pipe access control is not supported.
using System.Security.AccessControl;
using System.Security.Principal;

namespace System.IO.Pipes;

public sealed class PipeAccessRule
{
	public PipeAccessRule(SecurityIdentifier identity, PipeAccessRights rights, AccessControlType type)
	{
	}
}
