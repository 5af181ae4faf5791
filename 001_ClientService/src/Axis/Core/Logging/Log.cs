/*
 * Writes one-line log entries to standard output at three levels. Each public method hands its
 * level and the caller information the compiler fills in to Write, which formats them into one
 * line.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

using Axis.Core.Logging.Private;

namespace Axis.Core.Logging;

public static class Log
{
    public static void Info(string message, DummyParameter dummy = default, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
        Write("INFO", message, memberName, sourceFilePath, sourceLineNumber);
    }

    public static void Warn(string message, DummyParameter dummy = default, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
        Write("WARN", message, memberName, sourceFilePath, sourceLineNumber);
    }

    public static void Error(string message, DummyParameter dummy = default, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
        Write("ERROR", message, memberName, sourceFilePath, sourceLineNumber);
    }

    private static void Write(string level, string message, string memberName, string sourceFilePath, int sourceLineNumber)
    {
        Console.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {Path.GetFileName(sourceFilePath)}:{sourceLineNumber} {memberName}: {message}");
    }
}
