/*
 * Serves one request per call over a local named pipe. It creates the pipe, waits for a client,
 * reads one UTF-8 line and passes it to the supplied handler. It then writes the handler's reply
 * back and returns that reply. On cancellation the handler is called with null and the result is
 * an empty string.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ClientService;

namespace AcsClientService;

static class Communication
{
	public static async Task<string> HandleRequestAsync(
		Func<string?, string> requestHandler,
		CancellationToken ct
	)
	{

		try
		{
			var pipeServer = CreatePipeServer();

			try
			{
				// If the token is cancelled here, the inner finally disposes the pipe before the
				// outer OperationCanceledException handler runs.
				await pipeServer.WaitForConnectionAsync(ct);

				var reader = new StreamReader(pipeServer, Encoding.UTF8);
				var writer = new StreamWriter(pipeServer, Encoding.UTF8);

				// ReadLineAsync yields null if the client closes without sending a line, so the
				// handler also gets null then.
				var request = await reader.ReadLineAsync(ct);
				var response = requestHandler(request);
				await writer.WriteLineAsync(response);
				await writer.FlushAsync(ct);

				return response;
			}
			catch (IOException ex)
			{
				// I/O failures, such as a client dropping mid-exchange, are logged and return an
				// empty string so the caller keeps looping.
				EventLogWriter.Error($"Failed to read requests, {ex.Message}");
				return string.Empty;
			}
			finally
			{
				pipeServer.Dispose();
			}
		}
		catch (OperationCanceledException)
		{
			requestHandler(null);
			return string.Empty;
		}
		catch (Exception ex) when (ex.IsNotFatal())
		{
			EventLogWriter.Error($"Failed to read requests, {ex.Message}");
			// Other exceptions for which IsNotFatal holds are logged, then rethrown to the caller.
			throw;
		}
	}

	private static NamedPipeServerStream CreatePipeServer()
	{
		var pipeSecurity = new PipeSecurity();
		pipeSecurity.AddAccessRule(
			new PipeAccessRule(
				new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null),
				PipeAccessRights.ReadWrite,
				AccessControlType.Allow
			)
		);

		// Network logons are denied, so only local authenticated users can read and write the
		// pipe.
		pipeSecurity.AddAccessRule(
			new PipeAccessRule(
				new SecurityIdentifier(WellKnownSidType.NetworkSid, null),
				PipeAccessRights.ReadWrite,
				AccessControlType.Deny
			)
		);

		// One server instance with 1024-byte in and out buffers, so each call's pipe must be
		// disposed before the next is created.
		return NamedPipeServerStreamAcl.Create(
			"4ad46fc4-df19-4e80-af7e-0ceb6f346dfd",
			PipeDirection.InOut,
			1,
			PipeTransmissionMode.Byte,
			PipeOptions.None,
			1024,
			1024,
			pipeSecurity
		);
	}
}
