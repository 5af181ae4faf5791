using System.IO;

using ClientService.Installer;
using Xunit;

namespace AcsClientService.Tests;

public class InstallHandlerTests
{
    private readonly InstallHandler handler = new(new InstallerOperations());

    [Fact]
    public void UnknownRequestIsRefused()
    {
        Assert.Equal("ERROR: Unknown request UPDATE: x", handler.HandleRequest("UPDATE: x", true));
    }

    [Fact]
    public void InstallerWithoutCertificateIsNotRun()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var installer = Path.Combine(folder, "setup.sh");
        var marker = Path.Combine(folder, "ran");
        File.WriteAllText(installer, $"#!/bin/sh\ntouch '{marker}'\n");
        File.SetUnixFileMode(installer, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

        var answer = handler.HandleRequest($"INSTALL: {installer};;false;false", true);

        Assert.Equal("ERROR:  SIGNATURE: Signature failed to be verified " + installer, answer);
        Assert.False(File.Exists(marker));
    }
}
