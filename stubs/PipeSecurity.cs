// Stand-in for Windows's pipe access control (System.IO.Pipes.PipeSecurity), compiled into
// AcsClientService on other systems, where the framework's type throws PlatformNotSupportedException.
// The rules are not enforced: a .NET named pipe there is a Unix socket, local to the machine.
namespace System.IO.Pipes;

public sealed class PipeSecurity
{
	public void AddAccessRule(PipeAccessRule rule)
	{
	}
}
