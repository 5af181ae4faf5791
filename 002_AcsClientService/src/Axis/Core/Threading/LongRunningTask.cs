/*
 * Starts an async function with the LongRunning hint and unwraps it, so the returned task
 * completes only when the function's own task does.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Axis.Core.Threading;

static class LongRunningTask
{
	public static Task Run(Func<Task> function)
	{
		return Task.Factory.StartNew(function, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).Unwrap();
	}
}
