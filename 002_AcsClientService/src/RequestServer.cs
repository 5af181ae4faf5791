/*
 * Serves pipe requests one at a time until the token is cancelled. Non-null requests go to
 * InstallHandler, and null ones get an empty reply. Results for which IsCodeType("ERROR: ") holds
 * are logged as warnings.
 */
using System.Threading;
using System.Threading.Tasks;
using ClientService;
using ClientService.Installer;

namespace AcsClientService;

static class RequestServer
{
	public static async Task RunRequestServerAsync(CancellationToken ct)
	{
		EventLogWriter.Debug("Request Server: Starting");
		var installHandler = new InstallHandler(new InstallerOperations());

		while (!ct.IsCancellationRequested)
		{
			EventLogWriter.Info("Awaiting request");
			var result = await Communication.HandleRequestAsync(
				request => request != null
					? installHandler.HandleRequest(request, true)
					: string.Empty,
				ct
			);

			if (result.IsCodeType("ERROR: "))
			{
				EventLogWriter.Warn(result);
			}
		}

		EventLogWriter.Debug("Request Server: Stopped");
	}
}
