using System;
using System.ComponentModel;
using System.ServiceProcess;
using System.Threading;
using ClientService;
using Axis.Core.Threading;
using Axis.Core.Threading.CrashOnFaulted;
using JetBrains.Annotations;

namespace AcsClientService;

/// <summary>
/// Runs the request server on a long-running task when the service starts, and cancels it on stop
/// or on system shutdown. A server exception for which IsNotFatal holds, or any unhandled exception
/// in the process, ends the process with exit code 1. OnStart creates the shared cts field, and the
/// stop paths clear it to null.
/// </summary>
sealed class Service : ServiceBase
{
	[CanBeNull]
	private CancellationTokenSource cts;

	public Service()
	{
		InitializeComponent();
		ServiceName = "AcsClientService";
	}

	protected override void OnStart(string[] args)
	{
		try
		{
			EventLogWriter.Debug("Service: Starting command");
			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
			cts = new CancellationTokenSource();
			LongRunningTask.Run(async () =>
			{
				try
				{
					await RequestServer.RunRequestServerAsync(cts.Token);
				}
				catch (Exception ex) when (ex.IsNotFatal())
				{
					// Ending the process keeps the service from staying up without a request
					// server.
					TerminateWithError();
				}
			})
			.CrashOnFaulted();
		}
		catch (Exception ex) when (ex.IsNotFatal())
		{
			EventLogWriter.Error($"Exception: {ex}");
			throw;
		}
	}

	protected override void OnStop()
	{
		EventLogWriter.Debug("Service: Stopping, stop command");
		// Cancel runs before Dispose so the server loop sees the token. Nulling the field makes a
		// later stop or Dispose skip it.
		cts?.Cancel();
		cts?.Dispose();
		cts = null;
	}

	protected override void OnShutdown()
	{
		EventLogWriter.Debug("Service: Stopping, system shutting down");
		// Same teardown as OnStop, for a system shutdown.
		cts?.Cancel();
		cts?.Dispose();
		cts = null;
	}

	// ReSharper disable once UnusedParameter.Local
	private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
	{
		EventLogWriter.Error($"Service reported an Unhandled Exception: {e.ExceptionObject}");
		TerminateWithError();
	}

	private void TerminateWithError()
	{
		ExitCode = 1;
		Environment.Exit(1);
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}

		cts?.Dispose();
		base.Dispose(disposing);
	}

	#region Component Designer generated code

	private IContainer components;

	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		CanShutdown = true;
		ServiceName = "Not set";
	}

	#endregion
}
