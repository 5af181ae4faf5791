/*
 * Sends request lines straight to an InstallHandler built on the real InstallerOperations, then
 * checks its text answers and whether the installer actually ran.
 */
using System.IO;

using ClientService.Installer;
using Xunit;

namespace AcsClientService.Tests;

[Collection("Vendor")]
public class InstallHandlerTests
{
    private readonly InstallHandler handler = new(new InstallerOperations());

    private readonly VendorFixture vendor;

    public InstallHandlerTests(VendorFixture vendor)
    {
        this.vendor = vendor;
    }

    [Fact]
    public void UnknownRequestIsRefused()
    {
        // The refusal repeats the whole request line after its prefix.
        Assert.Equal("ERROR: Unknown request UPDATE: x", handler.HandleRequest("UPDATE: x", true));
    }

    [Fact]
    public void InstallerWithoutCertificateIsNotRun()
    {
        var marker = Path.Combine(vendor.Folder, "ran");
        // The script would create the marker file, so its absence after the call shows the
        // unsigned installer never ran.
        var installer = vendor.WriteInstaller("setup.sh", $"touch '{marker}'", null);

        var answer = handler.HandleRequest($"INSTALL: {installer};;false;false", true);

        Assert.Equal("ERROR:  SIGNATURE: Signature failed to be verified " + installer, answer);
        Assert.False(File.Exists(marker));
    }

    // msiexec is the stand-in in stubs/, which exits 0 only when the package after /i can be read.
    [Fact]
    public void MultiClientInstallRunsMsiexecOnTheQuotedPackage()
    {
        // Run directly, this script would exit 5, so EXITCODE 0 shows the multi-client request
        // handed the package to msiexec instead.
        var package = vendor.WriteInstaller("client package.msi", "exit 5", vendor.VendorLeaf);

        Assert.Equal("EXITCODE: 0", handler.HandleRequest($"INSTALL: {package};;true;false", true));
    }

    [Fact]
    public void MultiClientPathWithQuoteIsRefused()
    {
        // The file name contains a double quote, and the expected answer is a refusal that ends in
        // the path.
        var package = vendor.WriteInstaller("client\"package.msi", "exit 0", vendor.VendorLeaf);

        Assert.Equal("ERROR: Invalid file path " + package, handler.HandleRequest($"INSTALL: {package};;true;false", true));
    }

    [Fact]
    public void InstallerThatCannotStartIsAnsweredWithError()
    {
        var installer = vendor.WriteInstaller("not-executable", "exit 0", vendor.VendorLeaf);
        // Dropping the execute bit makes the start fail after the signature has passed, so the
        // answer must be an error that does not mention SIGNATURE.
        File.SetUnixFileMode(installer, UnixFileMode.UserRead | UnixFileMode.UserWrite);

        var answer = handler.HandleRequest($"INSTALL: {installer};;false;false", true);

        Assert.StartsWith("ERROR: ", answer);
        Assert.DoesNotContain("SIGNATURE", answer);
    }
}
