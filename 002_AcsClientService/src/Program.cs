/*
 * Runs the request server as a console process stopped by a key press when interactive, and
 * otherwise hands control to the service control manager through Service.
 */
using System;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using Axis.Core.Threading;

namespace AcsClientService;

static class Program
{
	public static async Task Main()
	{
		if (Environment.UserInteractive)
		{
			using var cts = new CancellationTokenSource();
			var requestServerTask = LongRunningTask.Run(() => RequestServer.RunRequestServerAsync(cts.Token));

			Console.WriteLine("Press key to stop service");
			Console.ReadKey();
			// Cancelling and then awaiting lets the server loop exit before Main returns.
			await cts.CancelAsync();
			await requestServerTask;
		}
		else
		{
			var service = new Service();
			ServiceBase.Run(new ServiceBase[] { service });
		}
	}
}
