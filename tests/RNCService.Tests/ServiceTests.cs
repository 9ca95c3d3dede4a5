/*
 * Runs HTTP-level tests against one service process connected to an RncServer stub, shared across
 * the class through the ConnectedService fixture. The fixture starts the stub on a free port and
 * starts a service named first against it. It then waits until the status API lists a target, so
 * each test begins with a joined member. Tests read the dashboard, the APIs and static files on
 * port 10238 and compare them with the page generators or with files on disk. Some tests start a
 * second service, or rewrite the settings and then restore them.
 */
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using RNCService.Pages;
using Xunit;

namespace RNCService.Tests;

/// <summary>The stand-in server with one service connected to it, shared by a test class.</summary>
public sealed class ConnectedService : IDisposable
{
    public RncServer.Server Stub { get; } = new();
    public ServiceProcess Service { get; }

    public ConnectedService()
    {
        Stub.Start(0);
        Service = new ServiceProcess(Stub.Port, "first");
        try
        {
            // A constructor cannot await, so it blocks on the task; a timeout comes out wrapped in
            // an AggregateException.
            ServiceProcess.WaitForStatus(s => s.GetProperty("targetCount").GetInt32() > 0).Wait();
        }
        catch
        {
            // A constructor that throws leaves no instance for xUnit to dispose, so the process
            // and the listener are released here before the exception is rethrown.
            Dispose();
            throw;
        }
    }

    public void Dispose()
    {
        Service.Dispose();
        Stub.Stop();
    }
}

public class ServiceTests : IClassFixture<ConnectedService>
{
    private static readonly HttpClient Http = ServiceProcess.Http;
    private readonly ConnectedService fixture;

    public ServiceTests(ConnectedService fixture)
    {
        this.fixture = fixture;
    }

    /// <summary>Sends a request line as it is, which HttpClient would normalise.</summary>
    private static async Task<string> RawRequest(string requestLine)
    {
        // Plain TCP to the dashboard port sends the request line byte for byte, so a path such as
        // /../ reaches the server unchanged.
        using var tcp = new TcpClient("localhost", 10238);
        var stream = tcp.GetStream();
        await stream.WriteAsync(Encoding.ASCII.GetBytes(requestLine + "\r\nHost: localhost\r\n\r\n"));
        // ReadToEndAsync returns only when the server closes the connection after its answer.
        return await new StreamReader(stream).ReadToEndAsync();
    }

    [Fact]
    public async Task Status_ListsThisMemberWithItsServerAddress()
    {
        var status = await ServiceProcess.WaitForStatus(s => s.GetProperty("targetCount").GetInt32() == 1);
        var target = status.GetProperty("targets")[0];

        Assert.Equal("first", target.GetProperty("id").GetString());
        Assert.Equal("Member", target.GetProperty("role").GetString());
        Assert.Matches(@"^\d+\.\d+\.\d+\.\d+$", target.GetProperty("version").GetString());
        Assert.StartsWith("10.238.", target.GetProperty("ip").GetString());
        // The member's own entry in the target list must carry the same tunnel address that the
        // service reports as localIp.
        Assert.Equal(target.GetProperty("ip").GetString(), status.GetProperty("localIp").GetString());
    }

    [Fact]
    public async Task DashboardPage_ShowsTlsParametersAndTheConnectionsLocalEndpoint()
    {
        string html = await Http.GetStringAsync("/");

        string ssl = html.Substring(html.IndexOf("<section id=\"ssl\""));
        // Takes the first five text1 values in the TLS section; index 0 is the protocol version
        // and index 3 is the cipher suite, whose name starts with TLS_.
        var values = Regex.Matches(ssl, @"class=""text1"">([^<]*)</div>").Select(m => m.Groups[1].Value).Take(5).ToList();
        Assert.Matches("^TLS1[23]$", values[0]);
        Assert.All(values, v => Assert.NotEqual("", v));
        Assert.StartsWith("TLS_", values[3]);

        string process = html.Substring(html.IndexOf("<section id=\"processinfo\""));
        Assert.Matches(@"Local address</div>\s*<div class=""text1"">127\.0\.0\.1</div>", process);
        Assert.Matches(@"Remote port</div>\s*<div class=""text1"">" + fixture.Stub.Port + "</div>", process);
    }

    [Fact]
    public async Task DashboardPage_AsksTheServerForMembersThatJoinedLater()
    {
        using var second = new ServiceProcess(fixture.Stub.Port, "second");
        var deadline = DateTime.UtcNow.AddSeconds(20);
        while (!second.Output.Contains("Connected to") && DateTime.UtcNow < deadline) await Task.Delay(200);
        Assert.Contains("Connected to", second.Output);
        // Before the page is fetched, the first service still counts one target. A second target
        // afterwards shows that loading the page asked the server for a fresh list.
        Assert.Equal(1, (await ServiceProcess.WaitForStatus(_ => true)).GetProperty("targetCount").GetInt32());

        string html = await Http.GetStringAsync("/");

        var status = await ServiceProcess.WaitForStatus(_ => true);
        // Order() sorts the ids, so the comparison does not depend on the order of entries in the
        // list.
        Assert.Equal(new[] { "first", "second" }, status.GetProperty("targets").EnumerateArray().Select(t => t.GetProperty("id").GetString()).Order());
        Assert.Contains("data-id=\"second\"", html);
    }

    [Fact]
    public async Task Options_AnswersWithTheCorsHeaders()
    {
        var response = await Http.SendAsync(new HttpRequestMessage(HttpMethod.Options, "api/status"));

        Assert.Equal(200, (int)response.StatusCode);
        Assert.Equal("*", response.Headers.GetValues("Access-Control-Allow-Origin").Single());
        Assert.Equal("GET, POST, OPTIONS", response.Headers.GetValues("Access-Control-Allow-Methods").Single());
        Assert.Equal("Content-Type", response.Headers.GetValues("Access-Control-Allow-Headers").Single());
    }

    [Fact]
    public async Task DisconnectAndSystemTools_RefuseAnotherSitesPage()
    {
        // Each case pairs a protected path with a header that marks the request as coming from a
        // page other than the dashboard's own; every case must get 403.
        foreach (var (header, value, path) in new[] { ("Sec-Fetch-Site", "cross-site", "api/disconnect"), ("Origin", "http://example.com", "disconnect"), ("Sec-Fetch-Site", "same-site", "sys/about") })
        {
            var request = new HttpRequestMessage(HttpMethod.Get, path);
            request.Headers.Add(header, value);

            Assert.Equal(403, (int)(await Http.SendAsync(request)).StatusCode);
        }
        // A refused disconnect must not end the process, and the API must go on answering.
        Assert.False(fixture.Service.Process.HasExited);
        Assert.Equal(200, (int)(await Http.GetAsync("api/status")).StatusCode);
    }

    [Fact]
    public async Task NetworkData_Carries60SamplesUnderTheNamesThePageReads()
    {
        var data = JsonDocument.Parse(await Http.GetStringAsync("api/network-data")).RootElement;

        string page = NetworkPage.Generate();
        foreach (string name in new[] { "sendBytes", "recvBytes" })
        {
            Assert.Contains("data." + name, page);
            Assert.Equal(60, data.GetProperty(name).GetArrayLength());
        }
    }

    [Fact]
    public async Task Netstat_ListsTunnelConnectionsWithTheFieldsThePageReads()
    {
        // 127.10.238.1 is a loopback address whose text holds "10.238", the tunnel's range.
        using var listener = new TcpListener(System.Net.IPAddress.Parse("127.10.238.1"), 0);
        listener.Start();
        using var peer = new TcpClient();
        await peer.ConnectAsync(System.Net.IPAddress.Parse("127.10.238.1"), ((System.Net.IPEndPoint)listener.LocalEndpoint).Port);
        using var accepted = await listener.AcceptTcpClientAsync();

        var connections = JsonDocument.Parse(await Http.GetStringAsync("api/netstat")).RootElement;

        var row = connections.EnumerateArray().First(c => c.GetProperty("state").GetString() == "ESTABLISHED");
        string page = NetworkPage.Generate();
        foreach (string field in new[] { "proto", "local", "remote", "state" })
        {
            // The network page's script reads these exact field names from each row.
            Assert.Contains("${conn." + field + "}", page);
            Assert.NotEqual("", row.GetProperty(field).GetString());
        }
        Assert.Equal("TCP", row.GetProperty("proto").GetString());
        // Local and remote are joined before the check, because the row may describe either socket
        // of the pair.
        Assert.Contains("127.10.238.1:", row.GetProperty("local").GetString() + row.GetProperty("remote").GetString());
    }

    [Fact]
    public async Task TicketId_FollowsTheSettingsFileOnDisk()
    {
        Assert.Equal("test-ticket", await Http.GetStringAsync("api/ticket-id"));

        // The file changes while the process keeps running, so the API must read the ticket from
        // disk again. The original ticket is written back for the other tests that share this
        // process.
        fixture.Service.WriteSettings("changed-ticket", fixture.Stub.Port, "first");

        Assert.Equal("changed-ticket", await Http.GetStringAsync("api/ticket-id"));
        fixture.Service.WriteSettings("test-ticket", fixture.Stub.Port, "first");
    }

    [Fact]
    public async Task ManifestAndServiceWorker_AreServed()
    {
        var manifest = await Http.GetAsync("manifest.json");
        Assert.StartsWith("application/manifest+json", manifest.Content.Headers.ContentType!.ToString());
        Assert.Equal("/", JsonDocument.Parse(await manifest.Content.ReadAsStringAsync()).RootElement.GetProperty("start_url").GetString());

        var worker = await Http.GetAsync("service-worker.js");
        Assert.StartsWith("application/javascript", worker.Content.Headers.ContentType!.ToString());
        Assert.Contains("self.addEventListener('fetch'", await worker.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task StaticFile_IsServedFromWwwrootWithItsContentType()
    {
        var response = await Http.GetAsync("resources/network.svg");

        Assert.Equal(200, (int)response.StatusCode);
        Assert.Equal("image/svg+xml", response.Content.Headers.ContentType!.MediaType);
        // A byte-for-byte comparison with the copied wwwroot file shows the body is served
        // unaltered.
        Assert.Equal(File.ReadAllBytes(Path.Combine(fixture.Service.Folder, "wwwroot", "resources", "network.svg")),
                     await response.Content.ReadAsByteArrayAsync());
    }

    [Fact]
    public async Task UnknownPaths_GetJson404UnderApiAndPlain404ForDotDot()
    {
        var api = await Http.GetAsync("api/unknown");
        Assert.Equal(404, (int)api.StatusCode);
        Assert.Equal(404, JsonDocument.Parse(await api.Content.ReadAsStringAsync()).RootElement.GetProperty("status").GetInt32());

        // HttpClient would collapse /../, so a raw request is needed to check that a dot-dot path
        // gets a 404 and not the settings file.
        string dotDot = await RawRequest("GET /../appsettings.json HTTP/1.1");
        Assert.StartsWith("HTTP/1.1 404 Not Found", dotDot);
        // The body is the bare text 404 Not Found after the blank line, unlike the JSON body
        // returned under api/.
        Assert.EndsWith("\r\n\r\n404 Not Found", dotDot);
    }
}
