/*
 * Real installer operations. Signature checks go to FileSignature. RunProcess starts the program,
 * blocks until it exits and reports "EXITCODE: n", and it turns non-fatal exceptions into "ERROR:
 * " strings.
 */
using System;
using System.Diagnostics;

namespace ClientService.Installer;

#pragma warning disable CA1031 // Catch a more specific exception.
public sealed class InstallerOperations : IInstallerOperations
{
    public bool ValidateSignature(string filePath)
    {
        return FileSignature.IsValidSignature(filePath);
    }

    public string RunProcess(string path, string args, bool useUac)
    {
        try
        {
            EventLogWriter.Debug("Install path: " + path);
            EventLogWriter.Debug("Install args: " + args);
            EventLogWriter.Debug("Install useUac: " + useUac);
            using (var process = StartProcess(path, args, useUac))
            {
                EventLogWriter.Info("ACS-Installer started");
                // There is no timeout, so the request blocks for as long as the installer runs.
                process.WaitForExit();
                int exitCode = process.ExitCode;

                if (exitCode == 0)
                {
                    EventLogWriter.Info("ACS-Installer closed successfully");
                }
                else
                {
                    EventLogWriter.Warn("ACS-Installer closed with fail code: " + exitCode);
                }

                return "EXITCODE: " + exitCode;
            }
        }
        catch (Exception exception) when (exception.IsNotFatal())
        {
            return "ERROR: " + exception.Message;
        }
    }

    private static Process StartProcess(string path, string args, bool useUac)
    {
        var info = new ProcessStartInfo(path, args);
        // runas asks Windows to elevate the program, and a Verb takes effect only when
        // UseShellExecute is true.
        if (useUac)
        {
            info.UseShellExecute = true;
            info.WindowStyle = ProcessWindowStyle.Hidden;
            info.Verb = "runas";
        }

        var process = Process.Start(info);
        // With shell execution, Process.Start can return null without throwing. Raising here lets
        // RunProcess report it as an error string.
        if (process is null)
        {
            throw new ArgumentException("ACS-Installer failed to start " + path);
        }

        return process;
    }
}
#pragma warning restore CA1031 // Catch a more specific exception.
