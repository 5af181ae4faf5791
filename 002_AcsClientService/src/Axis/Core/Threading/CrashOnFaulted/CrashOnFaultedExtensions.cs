/*
 * Attaches a continuation that runs only when the task faults and ends the process at once through
 * Environment.FailFast.
 */
using System;
using System.Threading.Tasks;

namespace Axis.Core.Threading.CrashOnFaulted;

static class CrashOnFaultedExtensions
{
	public static void CrashOnFaulted(this Task task)
	{
		task.ContinueWith(
			faulted => Environment.FailFast(faulted.Exception?.Message, faulted.Exception),
			TaskContinuationOptions.OnlyOnFaulted
		);
	}
}
