/*
 * Starts the service as a separate process and checks how a run ends or carries on. A disconnect
 * request typed into the browser's address bar is answered and then the process exits. A server
 * port that nothing listens on leaves the dashboard serving and reporting that it is not
 * connected.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Xunit;

namespace RNCService.Tests;

public class LifecycleTests
{
    [Fact]
    public async Task Disconnect_AnswersThenEndsTheRun()
    {
        var stub = new RncServer.Server();
        // Port 0 lets the listener choose a free port, which is read back through stub.Port for
        // the service's settings.
        stub.Start(0);
        using var service = new ServiceProcess(stub.Port);
        await ServiceProcess.WaitForStatus(s => s.GetProperty("targetCount").GetInt32() == 1);

        // As a browser sends the address typed into its address bar.
        var request = new HttpRequestMessage(HttpMethod.Get, "api/disconnect") { Headers = { { "Sec-Fetch-Site", "none" } } };
        var answer = JsonDocument.Parse(await (await ServiceProcess.Http.SendAsync(request)).Content.ReadAsStringAsync()).RootElement;

        Assert.Equal("disconnecting", answer.GetProperty("status").GetString());
        Assert.True(service.Process.WaitForExit(10000));
        stub.Stop();
    }

    [Fact]
    public async Task UnreachableServer_LeavesTheDashboardServing()
    {
        // Binding to port 0 and then stopping gives a port that was free a moment ago, so the
        // service's connection attempt to it should fail.
        var unused = new TcpListener(IPAddress.Loopback, 0);
        unused.Start();
        int port = ((IPEndPoint)unused.LocalEndpoint).Port;
        unused.Stop();
        using var service = new ServiceProcess(port);

        var status = await ServiceProcess.WaitForStatus(_ => true);
        var page = await ServiceProcess.Http.GetAsync("/");

        Assert.Equal(0, status.GetProperty("targetCount").GetInt32());
        Assert.Equal(200, (int)page.StatusCode);
        Assert.Contains("Not connected", await page.Content.ReadAsStringAsync());
        Assert.Contains($"Connection to localhost:{port} failed", service.Output);
    }
}
