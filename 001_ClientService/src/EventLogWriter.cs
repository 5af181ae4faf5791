/*
 * Sends log messages to one of two places depending on how the process runs. When it is
 * user-interactive, Info, Debug, Warn and Error forward to the shared logger along with the caller
 * member, file and line that the compiler fills in. Otherwise they go to the Windows event log
 * through WriteSystemEntry, with the severity mapped to an EventLogEntryType.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace ClientService;

public static class EventLogWriter
{
    public static void Info(string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
        if (Environment.UserInteractive)
        {
            Axis.Core.Logging.Log.Info(message, default(Axis.Core.Logging.Private.DummyParameter), memberName, sourceFilePath, sourceLineNumber);
        }
        else
        {
            WriteSystemEntry(message, EventLogEntryType.Information);
        }
    }

    public static void Debug(string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
        if (Environment.UserInteractive)
        {
            // Interactive Debug messages are logged at Info level, and this branch has no build
            // check.
            Axis.Core.Logging.Log.Info(message, default(Axis.Core.Logging.Private.DummyParameter), memberName, sourceFilePath, sourceLineNumber);
        }
        else if (CA.Core.Environments.Build.IsDebug)
        {
            WriteSystemEntry("DEBUG: " + message, EventLogEntryType.Information);
        }
    }

    public static void Warn(string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
        if (Environment.UserInteractive)
        {
            Axis.Core.Logging.Log.Warn(message, default(Axis.Core.Logging.Private.DummyParameter), memberName, sourceFilePath, sourceLineNumber);
        }
        else
        {
            WriteSystemEntry(message, EventLogEntryType.Warning);
        }
    }

    public static void Error(string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
        if (Environment.UserInteractive)
        {
            Axis.Core.Logging.Log.Error(message, default(Axis.Core.Logging.Private.DummyParameter), memberName, sourceFilePath, sourceLineNumber);
        }
        else
        {
            WriteSystemEntry(message, EventLogEntryType.Error);
        }
    }

    /// <summary>
    /// Writes only when the event source is already registered, and nothing here creates it. On a
    /// machine without the source, every non-interactive message is discarded without notice.
    /// </summary>
    private static void WriteSystemEntry(string message, EventLogEntryType type)
    {
        if (EventLog.SourceExists("AcsClientService") && !Environment.UserInteractive)
        {
            EventLog.WriteEntry("AcsClientService", message, type);
        }
    }
}
