/*
 * Returns false for four runtime exception types treated as fatal, and true for every other
 * exception.
 */
using System;
using System.Threading;

namespace ClientService;

public static class ExceptionExtensions
{
    public static bool IsNotFatal(this Exception exception)
    {
        return exception is not (OutOfMemoryException or StackOverflowException or AccessViolationException or ThreadAbortException);
    }
}
