// Stand-in for Windows's Service Control Manager host (System.ServiceProcess.ServiceBase), compiled into
// AcsClientService on other systems. Run starts each service and returns once each has stopped; Stop is the
// manager's stop control; a SIGTERM to the process stands for the system shutting down.
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;

namespace System.ServiceProcess;

public class ServiceBase : Component
{
	private readonly ManualResetEventSlim stopped = new();

	public string ServiceName { get; set; } = string.Empty;

	public bool CanShutdown { get; set; }

	public int ExitCode { get; set; }

	public static void Run(ServiceBase[] services)
	{
		using var shutdown = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context =>
		{
			context.Cancel = true;
			foreach (var service in services)
			{
				if (service.CanShutdown)
				{
					service.OnShutdown();
				}

				service.stopped.Set();
			}
		});

		foreach (var service in services)
		{
			service.OnStart(Array.Empty<string>());
		}

		foreach (var service in services)
		{
			service.stopped.Wait();
		}
	}

	public void Stop()
	{
		OnStop();
		stopped.Set();
	}

	protected virtual void OnStart(string[] args)
	{
	}

	protected virtual void OnStop()
	{
	}

	protected virtual void OnShutdown()
	{
	}
}
