// Stand-in for Windows's pipe creation with access control (System.IO.Pipes.NamedPipeServerStreamAcl),
// compiled into AcsClientService on other systems: it makes the plain named pipe, whose rules are not enforced.
namespace System.IO.Pipes;

public static class NamedPipeServerStreamAcl
{
	public static NamedPipeServerStream Create(
		string pipeName,
		PipeDirection direction,
		int maxNumberOfServerInstances,
		PipeTransmissionMode transmissionMode,
		PipeOptions options,
		int inBufferSize,
		int outBufferSize,
		PipeSecurity? pipeSecurity
	)
	{
		return new NamedPipeServerStream(
			pipeName,
			direction,
			maxNumberOfServerInstances,
			transmissionMode,
			options,
			inBufferSize,
			outBufferSize
		);
	}
}
