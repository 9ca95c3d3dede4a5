/*
 * Copies configuration into static fields that the other classes read. It starts the dashboard and
 * the adapter statistics before connecting, so both keep running even if the connection fails.
 * After the hello and target-list requests are sent, the main thread blocks on an event that only
 * Disconnect sets.
 */
using Microsoft.Extensions.Configuration;

namespace RNCService;

/// <summary>
/// Starts the service: reads appsettings.json, starts the dashboard and the adapter statistics,
/// connects to the remote network server and then waits until Disconnect is called.
/// </summary>
public static class Program
{
    /// <summary>
    /// MessageWorker overwrites this with the list from each TARGETLIST line it receives.
    /// </summary>
    public static string g_targetlist = "";
    public static string actualTargetlist = "";
    public static string rncLocalIp = "";
    public static string rncTicketId = "";
    public static string rncServerAddress = "";
    public static string rncServerPort = "";
    public static string rncMachineName = "";
    public static string rncDescription = "";
    public static string rncNetworkPassphrase = "";
    public static string rncHttpProxy = "";
    public static string rncHttpProxyPort = "";
    /// <summary>
    /// The rncSsl fields stay empty until RncClient.Connect finishes the TLS handshake.
    /// </summary>
    public static string rncSslProtocol = "";
    public static string rncSslCipherAlgorithm = "";
    public static string rncSslCipherStrength = "";
    public static string rncSslCipherSuite = "";
    public static string rncSslHashAlgorithm = "";

    public static IConfigurationRoot? Configuration;
    public static RncClient? client;
    public static MessageWorker? mw;
    public static WebServerManager? webServer;

    private static readonly ManualResetEventSlim stopped = new(false);

    public static void Main(string[] args)
    {
        // Because the file is optional, a missing appsettings.json gives empty settings rather
        // than an exception, and every key then falls back to an empty string.
        Configuration = new ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory)
            .AddJsonFile("appsettings.json", optional: true)
            .Build();

        rncTicketId = Configuration["TicketID"] ?? "";
        rncServerAddress = Configuration["ServerAddress"] ?? "";
        rncServerPort = Configuration["ServerPort"] ?? "";
        rncMachineName = Configuration["MachineName"] ?? "";
        // An empty MachineName, whether configured or absent, falls back to the host's name.
        if (rncMachineName == "") rncMachineName = Environment.MachineName;
        rncDescription = Configuration["Description"] ?? "";
        rncNetworkPassphrase = Configuration["NetworkPassphrase"] ?? "";
        rncHttpProxy = Configuration["HttpProxy"] ?? "";
        rncHttpProxyPort = Configuration["HttpProxyPort"] ?? "";

        webServer = new WebServerManager();
        webServer.Start();
        NetworkStatsTaskRunner.Start();

        mw = new MessageWorker();
        client = new RncClient();
        try
        {
            // int.Parse throws on an empty or non-numeric port. The catch below only logs, and
            // Main still waits.
            client.Connect(rncServerAddress, int.Parse(rncServerPort));
            client.SendDataToServer(mw.MakeHelloMsg());
            client.SendDataToServer(mw.MakeTargetlistMsg());
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Connection to {rncServerAddress}:{rncServerPort} failed: {ex.Message}");
        }

        stopped.Wait();
    }

    public static void Disconnect()
    {
        // client is null-checked. The statistics are stopped before the event is set, so Main
        // returns only after both shutdown steps.
        client?.Close();
        NetworkStatsTaskRunner.Stop();
        stopped.Set();
    }
}
