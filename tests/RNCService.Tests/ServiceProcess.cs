/*
 * Starts the built service with dotnet from a fresh temporary copy of the test output folder. It
 * writes an appsettings.json that points the service at localhost and the given server port, and
 * collects the service's standard output for later assertions. Tests reach the dashboard through
 * the shared HttpClient on port 10238 and use WaitForStatus to poll until the service reports what
 * they need. Dispose kills the process tree and deletes the copy.
 */
using System.Diagnostics;
using System.Text;
using System.Text.Json;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace RNCService.Tests;

/// <summary>
/// Runs the built service as its own process from a copy of its output folder, with its own
/// appsettings.json, as a user starts it. The dashboard port is fixed, so tests run one at a time.
/// </summary>
public sealed class ServiceProcess : IDisposable
{
    /// <summary>
    /// One client serves every test because the dashboard port is fixed. The 10-second timeout
    /// bounds a request that would otherwise hang.
    /// </summary>
    public static readonly HttpClient Http = new() { BaseAddress = new Uri("http://localhost:10238/"), Timeout = TimeSpan.FromSeconds(10) };

    private readonly StringBuilder output = new();
    public string Folder { get; } = Path.Combine(Path.GetTempPath(), "rncservice-" + Guid.NewGuid().ToString("N"));
    public Process Process { get; }

    public ServiceProcess(int serverPort, string machineName = "", string ticketId = "test-ticket")
    {
        Directory.CreateDirectory(Folder);
        // Directories are created first so that each file copy below finds its target folder,
        // nested ones included.
        foreach (string dir in Directory.GetDirectories(AppContext.BaseDirectory, "*", SearchOption.AllDirectories))
            Directory.CreateDirectory(Path.Combine(Folder, Path.GetRelativePath(AppContext.BaseDirectory, dir)));
        foreach (string file in Directory.GetFiles(AppContext.BaseDirectory, "*", SearchOption.AllDirectories))
            File.Copy(file, Path.Combine(Folder, Path.GetRelativePath(AppContext.BaseDirectory, file)));
        WriteSettings(ticketId, serverPort, machineName);

        var psi = new ProcessStartInfo("dotnet", $"\"{Path.Combine(Folder, "RNCService.dll")}\"")
        {
            WorkingDirectory = Folder,
            RedirectStandardOutput = true,
            UseShellExecute = false
        };
        Process = Process.Start(psi)!;
        // Output lines arrive on another thread, so the lock guards the builder it shares with the
        // Output getter. The handler is attached before BeginOutputReadLine, so no line is missed.
        Process.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
        Process.BeginOutputReadLine();
    }

    public string Output { get { lock (output) return output.ToString(); } }

    public void WriteSettings(string ticketId, int serverPort, string machineName)
    {
        // Rewriting this file while the service runs lets a test change the ticket. ServerPort is
        // written as a string.
        File.WriteAllText(Path.Combine(Folder, "appsettings.json"), JsonSerializer.Serialize(new
        {
            TicketID = ticketId, ServerAddress = "localhost", ServerPort = serverPort.ToString(), MachineName = machineName
        }));
    }

    /// <summary>Polls /api/status until the condition holds; fails after 20 seconds.</summary>
    public static async Task<JsonElement> WaitForStatus(Func<JsonElement, bool> condition)
    {
        var deadline = DateTime.UtcNow.AddSeconds(20);
        while (true)
        {
            try
            {
                var status = JsonDocument.Parse(await Http.GetStringAsync("api/status")).RootElement;
                if (condition(status)) return status;
            }
            catch (HttpRequestException) { }
            if (DateTime.UtcNow > deadline) throw new TimeoutException("The service did not reach the expected status");
            await Task.Delay(200);
        }
    }

    public void Dispose()
    {
        if (!Process.HasExited) Process.Kill(true);
        Process.WaitForExit();
        Process.Dispose();
        // An IOException from the delete is swallowed so that disposal itself does not fail the
        // test.
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }
}
