/*
 * Runs the request server in two ways, as a cancellable console task and as a service under
 * ServiceBase.Run. In both it talks to the server over the named pipe as a client would, with one
 * request line and one answer line per connection.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;

using Axis.Core.Threading;
using Xunit;

namespace AcsClientService.Tests;

// Both runs serve the program's one pipe name, so they run one at a time in the collection.
[Collection("Vendor")]
public class RequestServerTests
{
    private const string PipeName = "4ad46fc4-df19-4e80-af7e-0ceb6f346dfd";

    private readonly VendorFixture vendor;

    public RequestServerTests(VendorFixture vendor)
    {
        this.vendor = vendor;
    }

    [Fact]
    public async Task ConsoleRunAnswersWithInstallerExitCodeUntilCancelled()
    {
        var argumentsFile = Path.Combine(vendor.Folder, "arguments");
        // The script records its arguments and exits 7, so the answer must carry the installer's
        // own exit code.
        var installer = vendor.WriteInstaller("console setup", $"echo \"$@\" > '{argumentsFile}'\nexit 7", vendor.VendorLeaf);
        using var cts = new CancellationTokenSource();
        var server = LongRunningTask.Run(() => RequestServer.RunRequestServerAsync(cts.Token));

        try
        {
            // A client that leaves before its answer must not end the server.
            using (var leaving = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut))
            {
                await leaving.ConnectAsync(10000);
            }

            // On Unix a client that comes before the server has made its next pipe is reset.
            await Task.Delay(500);

            Assert.Equal("EXITCODE: 7", await SendAsync($"INSTALL: {installer};;false;false"));
            var arguments = File.ReadAllText(argumentsFile).Trim();
            // With the third field false, the installer is run directly with these switches, and
            // the recorded line still ends in /MultiClient.
            Assert.StartsWith("/VERYSILENT /NORESTART /SUPPRESSMSGBOXES /EULA=ACCEPT /TYPE=Client /COMPONENTS=", arguments);
            Assert.EndsWith(" /MultiClient", arguments);
        }
        finally
        {
            await cts.CancelAsync();
            // Cancelling first and then waiting at most ten seconds turns a server that ignores
            // its token into a TimeoutException rather than a hung run.
            await server.WaitAsync(TimeSpan.FromSeconds(10));
        }
    }

    [Fact]
    public async Task ServiceRunAnswersUntilStopped()
    {
        var installer = vendor.WriteInstaller("service-setup", "exit 0", vendor.VendorLeaf);
        using var service = new Service();
        // ServiceBase.Run blocks until the service stops, so it runs on a pool thread while the
        // test sends its request.
        var run = Task.Run(() => ServiceBase.Run(new ServiceBase[] { service }));

        try
        {
            Assert.Equal("EXITCODE: 0", await SendAsync($"INSTALL: {installer};;false;false"));
        }
        finally
        {
            service.Stop();
            await run.WaitAsync(TimeSpan.FromSeconds(10));
        }
    }

    /// <summary>
    /// leaveOpen keeps the writer and reader from closing the pipe themselves. The flush pushes the
    /// line out before the wait for the one-line answer, which is null if the server closes first.
    /// </summary>
    private static async Task<string?> SendAsync(string request)
    {
        using var client = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut);
        await client.ConnectAsync(10000);
        using var writer = new StreamWriter(client, leaveOpen: true);
        using var reader = new StreamReader(client, leaveOpen: true);
        await writer.WriteLineAsync(request);
        await writer.FlushAsync();
        return await reader.ReadLineAsync();
    }
}
