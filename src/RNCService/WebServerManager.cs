/*
 * Serves a small HTTP interface on the loopback address. A background loop accepts TCP connections
 * and gives each one its own task, which reads one buffer of the request, routes on method and
 * path, writes one response through HttpHelper and closes the socket. Routes return JSON built
 * from the target list, traffic counters, a filtered netstat listing, the configured ticket value,
 * a web manifest and a service worker script. Other routes ask the program to shut down or open
 * system windows through InteractiveProcessLauncher, and any other GET falls through to static
 * files in several wwwroot folders. Nothing listens until Start is called, and failures are logged
 * to the console rather than thrown.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;

namespace RNCService;

/// <summary>
/// Its only state is the pushed target list. Each connection is handled on its own thread-pool task
/// with no shared per-request data.
/// </summary>
public class WebServerManager
{
    /// <summary>
    /// The single fixed port is used for the bind, the console URLs, the Origin comparison and the
    /// port field of the status JSON.
    /// </summary>
    private const int Port = 10238;
    /// <summary>
    /// UpdateTargetList may write this while request tasks read it, and volatile makes each read
    /// see the latest reference without a lock. An empty string means nothing has been pushed, so
    /// GetTargetList falls back to Program's fields.
    /// </summary>
    private volatile string targetList = "";

    /// <summary>
    /// Returns at once without awaiting. RunWebServer catches and logs its own failures, so the
    /// discarded task carries no error back here.
    /// </summary>
    public void Start()
    {
        Task.Run(() => RunWebServer());
    }

    /// <summary>
    /// Replaces the whole value. Passing null or an empty string makes GetTargetList fall back to
    /// Program.g_targetlist and then Program.actualTargetlist.
    /// </summary>
    public void UpdateTargetList(string newList)
    {
        targetList = newList;
    }

    /// <summary>
    /// Priority order is the pushed value, then Program.g_targetlist, then
    /// Program.actualTargetlist. For example, with targetList empty and g_targetlist "A;B", the
    /// result is "A;B". When all three are null or empty the result is "", so callers never get
    /// null.
    /// </summary>
    public string GetTargetList()
    {
        if (!string.IsNullOrEmpty(targetList))
        {
            return targetList;
        }
        if (!string.IsNullOrEmpty(Program.g_targetlist))
        {
            return Program.g_targetlist;
        }
        return Program.actualTargetlist ?? "";
    }

    private async Task RunWebServer()
    {
        // Binding to IPAddress.Loopback means only processes on this machine can connect; the port
        // is not reachable from the network.
        TcpListener listener = new TcpListener(IPAddress.Loopback, Port);
        try
        {
            listener.Start();
            Console.WriteLine($"Web Server running on: http://localhost:{Port}");
            Console.WriteLine($"Available APIs:");
            Console.WriteLine($"  - Status:     http://localhost:{Port}/api/status");
            Console.WriteLine($"  - Disconnect: http://localhost:{Port}/api/disconnect");
            
            // The loop ends only when accepting throws. The catch then logs the error and the
            // server stops for good, since nothing restarts it.
            while (true)
            {
                TcpClient webClient = await listener.AcceptTcpClientAsync();
                // The handler is not awaited, so a slow client does not hold up the next accept.
                // HandleWebClient catches its own exceptions, so the discarded task does not
                // fault.
                _ = Task.Run(() => HandleWebClient(webClient));
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("Web Server Error: " + e.Message);
        }
    }

    /// <summary>
    /// Handles exactly one request per connection. The finally block closes the client on every
    /// path, including early returns and errors, so connections are never kept alive.
    /// </summary>
    private async Task HandleWebClient(TcpClient webClient)
    {
        try
        {
            using (NetworkStream stream = webClient.GetStream())
            {
                byte[] buffer = new byte[4096];
                // Only what arrives in this single read, at most 4096 bytes, is parsed. The
                // request line and the headers the checks below rely on must fit in it, and no
                // request body is ever read separately.
                int bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length);
                // Zero bytes means the peer closed without sending anything, and the finally block
                // still closes the client.
                if (bytesRead == 0) return;

                string request = Encoding.UTF8.GetString(buffer, 0, bytesRead);
                
                // Parse Request Line
                string[] lines = request.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                // Splitting with RemoveEmptyEntries drops the blank line that ends the headers.
                // The array therefore holds the request line first, then headers, then any body
                // text that came in the same read.
                if (lines.Length == 0) return;

                string[] requestLine = lines[0].Split(' ');
                // "GET /api/status HTTP/1.1" gives three tokens. A line with fewer than two tokens
                // has no URL, so the connection is closed without any response.
                if (requestLine.Length < 2) return;

                string method = requestLine[0];
                // url keeps any query string. Some routes below compare url exactly and others
                // compare pathOnly: "/api/status?x=1" still reaches status through pathOnly, while
                // "/manifest.json?v=2" misses the manifest route and goes on to the static-file
                // lookup.
                string url = requestLine[1];
                // Another site's page may not stop the service or open system tools: the browser
                // marks its requests with Sec-Fetch-Site, or with an Origin other than this server.
                bool fromOtherSite = lines.Skip(1).Any(h =>
                    (h.StartsWith("Sec-Fetch-Site:", StringComparison.OrdinalIgnoreCase) && !h.EndsWith("same-origin") && !h.EndsWith("none")) ||
                    (h.StartsWith("Origin:", StringComparison.OrdinalIgnoreCase) && !h.EndsWith($"//localhost:{Port}") && !h.EndsWith($"//127.0.0.1:{Port}")));

                // --- CORS PREFLIGHT HANDLING ---
                if (method == "OPTIONS")
                {
                    // Just send back the CORS headers (handled in HttpHelper)
                    await HttpHelper.WriteResponse(stream, "text/plain", "OK", 200);
                    // Every OPTIONS request gets this 200 for any path and stops here. The
                    // cross-site rule below therefore only ever applies to other methods.
                    return;
                }
                // -------------------------------

                // --- ROUTING ---
                // Strip query string from URL for exact path matching
                string pathOnly = url.Contains('?') ? url.Substring(0, url.IndexOf('?')) : url;

                if (fromOtherSite && (pathOnly == "/api/disconnect" || pathOnly == "/disconnect" || pathOnly.StartsWith("/sys/")))
                {
                    await HttpHelper.WriteResponse(stream, "text/plain", "403 Forbidden", 403);
                }
                else if ((pathOnly == "/api/status" || pathOnly == "/status") && (method == "GET" || method == "POST"))
                {
                    // "/status" is accepted as a short alias, and both GET and POST are allowed.
                    await HandleApiRequestStatus(stream, url);
                }
                else if ((pathOnly == "/api/disconnect" || pathOnly == "/disconnect") && (method == "GET" || method == "POST"))
                {
                    // Both GET and POST start shutdown, after the reply is written inside the
                    // handler.
                    await HandleApiRequestDisconnect(stream);
                }
                else if (url == "/" && method == "GET")
                {
                    // Only an exact "/" matches. The handler first asks for a fresh target list,
                    // so this route is slower than the others.
                    await HandleMainPage(stream);
                }
                else if (url == "/service-worker.js" && method == "GET")
                {
                    await HandleServiceWorkerRequest(stream);
                }
                else if (url == "/manifest.json" && method == "GET")
                {
                    await HandleManifestRequest(stream);
                }
                else if (url.StartsWith("/api/network-data") && method == "GET")
                {
                    // StartsWith also matches suffixed forms, such as "/api/network-data?t=5".
                    await HandleApiRequestGetNetworkData(stream);
                }
                else if (url == "/api/ticket-id" && method == "GET")
                {
                    await HandleApiRequestTicketId(stream);
                }
                else if (pathOnly == "/sys/network-connections" && method == "GET")
                {
                    // "OK" is sent even when the launch fails, because RunCommand logs and
                    // swallows launcher errors. The same holds for every "/sys/" route that
                    // follows.
                    RunCommand("control.exe", "ncpa.cpl");
                    await HttpHelper.WriteResponse(stream, "text/plain", "OK", 200);
                }
                else if (url == "/api/netstat" && method == "GET")
                {
                    await HandleApiRequestNetstat(stream);
                }
                else if (pathOnly == "/sys/adapter-status" && method == "GET")
                {
                    // The adapter is found by its exact display name, and the thread doing the
                    // search may still be running when the "OK" below is written.
                    OpenAdapterStatus("Remote Network Connection");
                    await HttpHelper.WriteResponse(stream, "text/plain", "OK", 200);
                }
                else if (pathOnly == "/sys/net-status" && method == "GET")
                {
                    // The settings URI is handed to explorer.exe, which resolves the scheme
                    // through the shell.
                    RunUri("ms-settings:network-status");
                    await HttpHelper.WriteResponse(stream, "text/plain", "OK", 200);
                }
                else if (pathOnly == "/sys/firewall" && method == "GET")
                {
                    RunUri("windowsdefender://network/");
                    await HttpHelper.WriteResponse(stream, "text/plain", "OK", 200);
                }
                else if (pathOnly == "/sys/virus" && method == "GET")
                {
                    RunUri("windowsdefender://threat/");
                    await HttpHelper.WriteResponse(stream, "text/plain", "OK", 200);
                }
                else if (pathOnly == "/sys/dev-health" && method == "GET")
                {
                    RunUri("windowsdefender://perfhealth/");
                    await HttpHelper.WriteResponse(stream, "text/plain", "OK", 200);
                }
                else if (pathOnly == "/sys/security" && method == "GET")
                {
                    RunUri("windowsdefender:");
                    await HttpHelper.WriteResponse(stream, "text/plain", "OK", 200);
                }
                else if (pathOnly == "/sys/about" && method == "GET")
                {
                    RunUri("ms-settings:about");
                    await HttpHelper.WriteResponse(stream, "text/plain", "OK", 200);
                }
                else if (method == "GET" && !pathOnly.Contains(".."))
                {
                    // Any path containing ".." was already sent to the 404 branch. Here
                    // "/css/site.css" becomes "css\site.css" on Windows, because both slash kinds
                    // are turned into the platform separator.
                    string relativePath = pathOnly.TrimStart('/').Replace('\\','/').Replace('/', Path.DirectorySeparatorChar);
                    
                    // Define all locations we might want to serve static files from
                    string? foundFilePath = null;
                    // The folders are tried in this order, and the first one holding the file
                    // wins. A file under the executable's wwwroot therefore hides a file of the
                    // same name under the working directory.
                    string[] searchPaths = {
                        // 1. Next to the executable
                        Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wwwroot"),
                        // 2. Using the Current Working Directory
                        Path.Combine(Environment.CurrentDirectory, "wwwroot"),
                        // 3. Three levels above the executable
                        Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "wwwroot"),
                        // 4. Target source in dev folder
                        Path.Combine(Environment.CurrentDirectory, "source", "wwwroot")
                    };

                    foreach (var basePath in searchPaths)
                    {
                        string potentialPath = Path.Combine(basePath, relativePath);
                        // Path.Combine returns the second argument unchanged when it is rooted.
                        // The IsPathRooted test stops a rooted path such as "C:\x" from escaping
                        // the base folders.
                        if (!Path.IsPathRooted(relativePath) && File.Exists(potentialPath))
                        {
                            foundFilePath = potentialPath;
                            break; // Stop searching once we find a match!
                        }
                    }

                    if (foundFilePath != null && File.Exists(foundFilePath))
                    {
                        // The content type comes from the file extension, compared
                        // case-insensitively. Unlisted extensions are sent as
                        // application/octet-stream. ".woff" does not match "font.woff2", because
                        // EndsWith compares the whole suffix.
                        string contentType = "application/octet-stream";
                        if (foundFilePath.EndsWith(".svg", StringComparison.OrdinalIgnoreCase)) contentType = "image/svg+xml";
                        else if (foundFilePath.EndsWith(".css", StringComparison.OrdinalIgnoreCase)) contentType = "text/css";
                        else if (foundFilePath.EndsWith(".js", StringComparison.OrdinalIgnoreCase)) contentType = "application/javascript";
                        else if (foundFilePath.EndsWith(".html", StringComparison.OrdinalIgnoreCase)) contentType = "text/html";
                        else if (foundFilePath.EndsWith(".png", StringComparison.OrdinalIgnoreCase)) contentType = "image/png";
                        else if (foundFilePath.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || foundFilePath.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase)) contentType = "image/jpeg";
                        else if (foundFilePath.EndsWith(".ico", StringComparison.OrdinalIgnoreCase)) contentType = "image/x-icon";
                        else if (foundFilePath.EndsWith(".woff", StringComparison.OrdinalIgnoreCase)) contentType = "font/woff";
                        else if (foundFilePath.EndsWith(".woff2", StringComparison.OrdinalIgnoreCase)) contentType = "font/woff2";
                        else if (foundFilePath.EndsWith(".ttf", StringComparison.OrdinalIgnoreCase)) contentType = "font/ttf";

                        // The whole file is read into memory and sent as one response body.
                        byte[] fileBytes = await File.ReadAllBytesAsync(foundFilePath);
                        await HttpHelper.WriteResponseBytes(stream, contentType, fileBytes, 200);
                    }
                    else
                    {
                        // Fallback to 404 for API or missing files
                        if (url.StartsWith("/api/"))
                        {
                            // Under "/api/", a GET with no matching file gets a JSON error body.
                            // Other paths get plain text.
                            string json = JsonSerializer.Serialize(new { error = "Not Found", status = 404 });
                            await HttpHelper.WriteResponse(stream, "application/json", json, 404);
                        }
                        else
                        {
                            await HttpHelper.WriteResponse(stream, "text/plain", "404 Not Found", 404);
                        }
                    }
                }
                else
                {
                    // Fallback to 404 for API or missing files
                    if (url.StartsWith("/api/"))
                    {
                        // Reached by methods other than GET that no route matched (for example
                        // "PUT /"), and by GET paths containing "..".
                        string json = JsonSerializer.Serialize(new { error = "Not Found", status = 404 });
                        await HttpHelper.WriteResponse(stream, "application/json", json, 404);
                    }
                    else
                    {
                        await HttpHelper.WriteResponse(stream, "text/plain", "404 Not Found", 404);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // No response is written when an error is caught, and the finally block still closes
            // the socket.
            Console.WriteLine("Web handler error: " + ex.Message);
        }
        finally
        {
            // Closing the client also releases its socket; the stream was already disposed by the
            // using block.
            webClient.Close();
        }
    }

    /// <summary>
    /// Launch failures are logged and swallowed, so the HTTP caller still receives its "OK".
    /// </summary>
    private void RunCommand(string fileName, string arguments)
    {
        try
        {
            InteractiveProcessLauncher.Start(fileName, arguments);
        }
        catch(Exception ex)
        {
            Console.WriteLine("Cmd Error: " + ex.Message);
        }
    }

    /// <summary>
    /// The URI is passed as an argument to explorer.exe, which opens whatever handler the shell has
    /// registered for that scheme.
    /// </summary>
    private void RunUri(string uri)
    {
        try
        {
            InteractiveProcessLauncher.Start("explorer.exe", uri);
        }
        catch(Exception ex)
        {
            Console.WriteLine("Uri Error: " + ex.Message);
        }
    }

    /// <summary>
    /// In an interactive process, it uses a Shell.Application COM object on a new STA thread to
    /// find the adapter by name and invoke its "Status" verb. It returns before that thread
    /// finishes, so the caller's response does not wait for the window.
    /// </summary>
    private void OpenAdapterStatus(string adapterName)
    {
        // Safety Fallback for non-interactive environments
        if (!Environment.UserInteractive)
        {
            // Without an interactive session, the COM search is skipped and only the shell folder
            // named by the GUID is opened.
            InteractiveProcessLauncher.Start("explorer.exe", "shell:::{7007ACC7-3202-11D1-AAD2-00805FC1270E}");
            return;
        }

        Thread t = new Thread(() => {
            try
            {
                // If the ProgID is not registered, the thread ends quietly and no window opens.
                Type? shellType = Type.GetTypeFromProgID("Shell.Application");
                if (shellType == null) return;

                dynamic? shell = Activator.CreateInstance(shellType);

                // A null folder also ends the thread without the folder fallback, unlike the
                // name-not-found case below.
                dynamic folder = shell.NameSpace("::{7007ACC7-3202-11D1-AAD2-00805FC1270E}");
                if (folder == null) 
                {
                    return;
                }

                // Names are compared with string equality, so the match is exact and
                // case-sensitive. If no item matches, the loop ends and the shell folder itself is
                // opened instead.
                foreach (dynamic item in folder.Items())
                {
                    if (item.Name == adapterName)
                    {
                        item.InvokeVerb("Status");
                        return; // Success
                    }
                }

                // Fallback in case the adapter name changed
                InteractiveProcessLauncher.Start("explorer.exe", "shell:::{7007ACC7-3202-11D1-AAD2-00805FC1270E}");
            }
            catch (Exception ex)
            {
                // Catching here keeps a COM or binding failure from becoming an unhandled
                // exception on this thread, which would end the process.
                Console.WriteLine("Status Error: " + ex.Message);
            }
        });
        // The Shell.Application object is used from a single-threaded apartment. SetApartmentState
        // must come before Start, because the apartment cannot be changed once the thread runs.
        t.SetApartmentState(ApartmentState.STA);
        t.Start();
    }

    /// <summary>
    /// Sends a target-list request, waits a fixed 500 ms, copies Program.g_targetlist into
    /// Program.actualTargetlist and then renders the page. When Program.client and Program.mw both
    /// exist, each page load takes at least 500 ms. A reply arriving later than that is not
    /// reflected on this page.
    /// </summary>
    private async Task HandleMainPage(NetworkStream stream)
    {
        // 1. REFRESH: Ask the server for the latest list
        try
        {
            if (Program.client != null && Program.mw != null)
            {
                Program.client.SendDataToServer(Program.mw.MakeTargetlistMsg());
                
                // Wait a moment for the network packet to arrive and update Program.g_targetlist
                await Task.Delay(500); 
            }

            // 2. UPDATE CACHE: Ensure actual list matches g_targetlist
            // This fixes the "Connected" vs "Not Connected" banner issue
            if (!string.IsNullOrEmpty(Program.g_targetlist))
            {
                // The copy happens only when g_targetlist is non-empty, so an empty value never
                // wipes a list that was cached earlier.
                Program.actualTargetlist = Program.g_targetlist;
            }
        }
        catch 
        { 
            // If refresh fails (e.g. timeout), we just display the cached data we already have.
        }

        // 3. SERVE PAGE: Proceed with HTML generation as usual
        string html = HtmlPageGenerator.Generate();
        // The page is built after the try block, so it is still served when the refresh threw.
        await HttpHelper.WriteResponse(stream, "text/html", html, 200);
    }

    /// <summary>
    /// Reads the current counters once per request and returns them as sendBytes and recvBytes.
    /// </summary>
    private async Task HandleApiRequestGetNetworkData(NetworkStream stream)
    {
        var dataPayload = new 
        { 
            sendBytes = NetworkStats.SendBytesPerSec,       
            recvBytes = NetworkStats.ReceiveBytesPerSec     
        };

        string json = JsonSerializer.Serialize(dataPayload);
        await HttpHelper.WriteResponse(stream, "application/json", json, 200);
    }

    /// <summary>
    /// The configuration is reloaded on every call. A null configuration or a missing "TicketID"
    /// key gives an empty body with status 200.
    /// </summary>
    private async Task HandleApiRequestTicketId(NetworkStream stream)
    {
        // Reload configuration to ensure we get the latest ID
        Program.Configuration?.Reload();

        // If configuration is null, use default empty string
        string ticketId = Program.Configuration?["TicketID"] ?? "";

        // Write a plain text response rather than JSON
        await HttpHelper.WriteResponse(stream, "text/plain", ticketId, 200);
    }

    /// <summary>
    /// targetCount is the number of entries ParseTargetList produced, not the number of ';'
    /// characters. rawList is the unparsed text returned by GetTargetList.
    /// </summary>
    private async Task HandleApiRequestStatus(NetworkStream stream, string url)
    {
        // Use the helper to always return the most recent value
        string rawTargetList = GetTargetList();

        List<object> structuredTargets = ParseTargetList(rawTargetList);

        var responseData = new
        {
            success = true,
            status = "running",
            webServer = true,
            port = Port,
            targetCount = structuredTargets.Count,
            rawList = rawTargetList ?? "",
            targets = structuredTargets,
            localIp = Program.rncLocalIp ?? "",
            machineName = Program.rncMachineName ?? ""
        };

        // Indented output makes the JSON readable in a browser; clients parsing it are unaffected.
        string json = JsonSerializer.Serialize(responseData, new JsonSerializerOptions { WriteIndented = true });
        await HttpHelper.WriteResponse(stream, "application/json", json, 200);
    }

    /// <summary>
    /// Returns an empty list for null, whitespace or "?". Otherwise it splits on ';', trims each
    /// segment, splits it on spaces and reads positions 0 to 2 as version, role and id. For
    /// example, "2 srv 17 IP:abc ; 3 cli" gives {2, srv, 17, abc} and {3, cli, "", ""}. The second
    /// has no IP token and only two parts, so its id and ip stay empty.
    /// </summary>
    public static List<object> ParseTargetList(string rawTargetList)
    {
        var structuredTargets = new List<object>();

        if (!string.IsNullOrWhiteSpace(rawTargetList) && rawTargetList.Trim() != "?")
        {
            var rawSegments = rawTargetList.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

            foreach (var segment in rawSegments)
            {
                var parts = segment.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0) continue;

                string version = parts.Length > 0 ? parts[0] : "";
                string role = parts.Length > 1 ? parts[1] : "";
                string id = parts.Length > 2 ? parts[2] : "";
                string ip = "";
                
                // Any token can carry the address, matched case-insensitively, so "2 srv IP:abc
                // 17" gives ip "abc" while id is still the third token, "IP:abc".
                string? ipMatch = parts.FirstOrDefault(p => p.StartsWith("IP:", StringComparison.OrdinalIgnoreCase));
                if (ipMatch != null)
                {
                    // The first three characters are dropped whatever their case, so "ip:abc"
                    // gives "abc".
                    ip = ipMatch.Substring(3);
                }
                else if (parts.Length > 3)
                {
                    // Reached only when no token starts with "IP:". The fourth token is then used,
                    // with any "IP:" inside it removed.
                    ip = parts[3].Replace("IP:", "");
                }

                // raw keeps the trimmed segment so clients can show fields the parser does not
                // split out.
                structuredTargets.Add(new
                {
                    version = version,
                    role = role,
                    id = id,
                    ip = ip,
                    raw = segment
                });
            }
        }
        return structuredTargets;
    }

    /// <summary>
    /// The reply is written and awaited before Program.Disconnect runs. Calling Disconnect first
    /// could end the process or connection before the client receives the JSON.
    /// </summary>
    private async Task HandleApiRequestDisconnect(NetworkStream stream)
    {
        var responseData = new { 
            status = "disconnecting", 
            message = "Application shutdown initiated." 
        };
        string json = JsonSerializer.Serialize(responseData, new JsonSerializerOptions { WriteIndented = true });

        // borrow HttpHelper to send a response
        await HttpHelper.WriteResponse(stream, "application/json", json, 200);

        // trigger the shutdown
        Program.Disconnect();
    }

    /// <summary>
    /// Runs "netstat -an", reads stdout to the end and keeps TCP and UDP rows whose local or remote
    /// column contains "10.238". Errors are logged and whatever was collected is still returned
    /// with status 200, possibly an empty array.
    /// </summary>
    private async Task HandleApiRequestNetstat(NetworkStream stream)
    {
        var connections = new List<object>();
        bool isWindows = System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows);

        // Standard netstat works on both Windows and Linux for gathering active connections.
        string cmd = "netstat";
        string args = "-an"; 

        try
        {
            var psi = new ProcessStartInfo(cmd, args)
            {
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            using (var process = Process.Start(psi))
            {
                if (process != null)
                {
                    string output = await process.StandardOutput.ReadToEndAsync();
                    var lines = output.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);

                    int idxProto = 0;
                    // Windows rows are "Proto Local Foreign State", such as "TCP a:1 b:2
                    // ESTABLISHED", which gives local "a:1" and state "ESTABLISHED". On other
                    // systems the local and remote columns come after the two queue columns, so
                    // they sit at positions 3 and 4.
                    int idxLocal = isWindows ? 1 : 3;
                    int idxRemote = isWindows ? 2 : 4;
                    int idxState = isWindows ? 3 : 5; 

                    foreach (var line in lines)
                    {
                        var parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        
                        // Rows with fewer than three tokens, such as blank or short header lines,
                        // are skipped. Longer header lines then fail the protocol-prefix test.
                        if (parts.Length >= 3)
                        {
                            string proto = parts[idxProto].ToLower();

                            // Check if it's a data row
                            if (proto.StartsWith("tcp") || proto.StartsWith("udp"))
                            {
                                string local = "";
                                string remote = "";
                                string state = "";

                                if (isWindows)
                                {
                                    if (parts.Length >= 2) local = parts[idxLocal];
                                    if (parts.Length >= 3) remote = parts[idxRemote];
                                    if (parts.Length >= 4) state = parts[idxState];
                                }
                                else // Linux
                                {
                                    // A short row leaves local empty, and the check below drops
                                    // it. Windows UDP rows have no state column, so their state
                                    // stays "".
                                    if (parts.Length >= 4) local = parts[idxLocal];
                                    if (parts.Length >= 5) remote = parts[idxRemote];
                                    if (parts.Length >= 6) state = parts[idxState];
                                }

                                if (!string.IsNullOrEmpty(local))
                                {
                                    // Filter to ONLY show connections whose address contains "10.238"
                                    if (local.Contains("10.238") || remote.Contains("10.238"))
                                    {
                                        // Protocol names are upper-cased for output, so "tcp6" is
                                        // shown as "TCP6".
                                        connections.Add(new { 
                                            proto = proto.ToUpper(), 
                                            local = local, 
                                            remote = remote, 
                                            state = string.IsNullOrEmpty(state) ? "" : state 
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Netstat error: " + ex.Message);
        }

        // The array is serialized even after an error, so the endpoint always answers with JSON.
        string json = System.Text.Json.JsonSerializer.Serialize(connections);
        await HttpHelper.WriteResponse(stream, "application/json", json, 200);
    }

    /// <summary>
    /// The manifest is built on every request and sent as application/manifest+json. start_url "/"
    /// points installed launches at the main page route.
    /// </summary>
    private async Task HandleManifestRequest(NetworkStream stream)
    {
        // Modern web standard for Progressive Web Apps (PWAs)
        // Tells the client how to prompt for installation and what the app icon is.
        var manifest = new
        {
            name = "Remote Network Connection",
            short_name = "RNC",
            start_url = "/", // Matches the request URL
            display = "standalone", // Removes Chrome URL bar
            background_color = "#00b0f0", // Background in launch splash screen
            theme_color = "#00b0f0", // Title bar color
            description = "Remote Network Connection GUI",
            icons = new [] {
                new {
                    // The icon is embedded as a base64 data URI, so no separate icon file has to
                    // be served.
                    src = "data:image/svg+xml;base64,PD94bWwgdmVyc2lvbj0iMS4wIiBlbmNvZGluZz0iVVRGLTgiIHN0YW5kYWxvbmU9Im5vIj8+CjwhLS0gUmVtb3RlIE5ldHdvcmsgQ29ubmVjdGlvbiAoaHR0cHM6Ly9ybmMuc2VydmljZXMvKSAtLT4KPHN2ZwogICB4bWxuczpkYz0iaHR0cDovL3B1cmwub3JnL2RjL2VsZW1lbnRzLzEuMS8iCiAgIHhtbG5zOmNjPSJodHRwOi8vY3JlYXRpdmVjb21tb25zLm9yZy9ucyMiCiAgIHhtbG5zOnJkZj0iaHR0cDovL3d3dy53My5vcmcvMTk5OS8wMi8yMi1yZGYtc3ludGF4LW5zIyIKICAgeG1sbnM6c3ZnPSJodHRwOi8vd3d3LnczLm9yZy8yMDAwL3N2ZyIKICAgeG1sbnM9Imh0dHA6Ly93d3cudzMub3JnLzIwMDAvc3ZnIgogICB3aWR0aD0iNDU3LjE2NzU0IgogICBoZWlnaHQ9IjQ1Ny40MjI2MSIKICAgdmlld0JveD0iMCAwIDQ1Ny4xNjc1NCA0NTcuNDIyNjEiIGlkPSJzdmczMzMyIgogICB2ZXJzaW9uPSIxLjEiPgogIDxkZWZzCiAgICAgaWQ9ImRlZnMzMzM0IiAvPgogIDxnCiAgICAgaWQ9ImxheWVyMSIKICAgICB0cmFuc2Zvcm09InRyYW5zbGF0ZSgxLjI3MDkwMDJlLTgsLTU5NC45Mzk2KSI+CiAgICA8cGF0aAogICAgICAgc3R5bGU9ImZpbGw6IzAwQjBGMCIKICAgICAgIGQ9Im0gMjEyLjM5NzE4LDEwNTAuOTkzNCBjIC0xMi42MDQ3MiwtMi44MTU4IC0yMS42OTk1NiwtNy4yOTM2IC0zMi42MTY2NCwtMTYuMDU4OSAtMTEuODAyMTEsLTkuNDc1OSAtMjEuODMyMTQsLTI1LjYzNzYgLTI1LjQ3NTQyLC00MS4wNDkzNSAtMi4xMzY0NSwtOS4wMzc2MiAtMi4xMjkxNiwtMjUuNzY0OTUgMC4wMTUyLC0zNC44OTI0MiAyLjE5NzgzLC05LjM1NTAzIDkuMzAxMDIsLTIzLjYwMDU4IDE1LjUwMjE1LC0zMS4wODk4IDUuNjY3MSwtNi44NDQyNSAxMy44ODgzNywtMTMuNjI1MDEgMjIuMDc0NjksLTE4LjIwNjc5IDE5LjAwNDc0LC0xMC42MzY3MSA0NC40NTk4MywtMTIuMTU1OTQgNjQuOTU2ODksLTMuODc2ODEgMzQuMDk5MiwxMy43NzMyOCA1My43NDM0Miw0OS45MDU0OCA0Ni40NjU2LDg1LjQ2NTU2IC0zLjI4OTI3LDE2LjA3MTcxIC05LjMyMzc5LDI3LjEwNDAxIC0yMS40ODQ2NSwzOS4yNzgyMSAtNy4zMzcwMiw3LjM0NTEgLTEwLjA1NTcxLDkuMzAyNiAtMTksMTMuNjgwMSAtNS43NDA4MSwyLjgwOTYgLTEzLjY3NjY3LDUuODE1MSAtMTYuNjM1MjUsNi42NzkgLTguNjYzOTUsMS44OTA2IC0yNC41MDQyNiwxLjkyNSAtMzIuODAyNTksMC4wNzEgeiBNIDY2LjA5MDAzNSw4OTkuNDYwODQgYyAtMjkuNjE2MTMsLTQuMDM1NDkgLTU0LjI5MDE5LC0yNC45MDY5IC02My4yMDk2OTAxLC01My40NjgxMSAtMy4xMzA2Nzk5NywtMTAuMDI0NzggLTMuODI1OTY5OTcsLTI3LjU4NzMzIC0xLjUwODc1LC0zOC4xMTAxIDUuMzMyMjUsLTI0LjIxNDQyIDIyLjQ4ODc4MDEsLTQ0Ljk2MjQ3IDQ0Ljg1NTg1MDEsLTU0LjI0NTg4IDguNzkwNTIsLTMuNjQ4NDkgMjAuNDkzNTgsLTYuMTQxNTEgMjguODc3NTcsLTYuMTUxNTcgMjAuODg0ODcsLTAuMDI1MSA0MC4wNTU3MzUsLTguMDU4MyA1NC43OTIxNjUsLTIyLjk1OTczIDE1LjAyOSwtMTUuMTk3MjcgMjAuNjkyNTgsLTI5LjM0ODYyIDIyLjg3MjcsLTU3LjE1MTEgMS42ODc2LC0yMS41MjE1MiA4LjA3MiwtMzUuOTkxOTMgMjIuMDQ0NSwtNDkuOTY0NDIgMjQuNTQxODEsLTI0LjU0MTgxIDYwLjkxOTMyLC0yOS40NTQ4OSA5MS43NjU5MiwtMTIuMzkzNzQgMTAuMDE1NTgsNS41Mzk1OCAyMy42ODcxLDE5LjY2OTUzIDI5LjAwMzk5LDI5Ljk3NjU0IDYuODY0MzksMTMuMzA2ODkgOC43Njg0NCwyMC45OTQ3IDguNzkyMzIsMzUuNSAwLjAxMjQsNy41NTUzNSAtMC41MzcwMiwxNC42NzU0MyAtMS4zODkwMiwxNy45OTk0NiAtNS44MjkwOCwyMi43NDIwMSAtMjAuMzA1NzEsNDAuNzk2MDUgLTQwLjg1NTQsNTAuOTUxNDEgLTkuOTU2MDYsNC45MjAxNCAtMTguNjc5MjUsNy4wMzQwOCAtMzMuMTY5NzcsOC4wMzgyIC0xNi4wNTkxMSwxLjExMjgyIC0yNS41MTMwMywzLjUzMTcgLTM2LjQ2Mjc1LDkuMzI5MzYgLTE0LjUxMTY1LDcuNjgzNjMgLTI5LjIxMjk3LDI0LjAwNjMzIC0zNC42MDczNywzOC40MjQxNyAtMy4yMzE0NSw4LjYzNjgxIC00LjczNTM2LDE2LjUwNzUzIC01Ljg4NzAzLDMwLjgwOTY4IC0xLjU4OTksMTkuNzQ0NDQgLTYuMTA2NDUsMzEuOTc3NSAtMTYuODU5ODUsNDUuNjY0ODYgLTE1LjYzNzIzLDE5LjkwMzY5IC00My43NDU5NjUsMzEuMTk5NjIgLTY5LjA1NTM4NSwyNy43NTA5NyB6IG0gMzA1LjgwNzE0NSwwLjAyMzcgYyAtOS4wMjY2OSwtMS4xMzkzIC0yMS4yODcwNywtNS4yMzk0MiAtMjksLTkuNjk4MTkgLTkuNzg3MDEsLTUuNjU3NzggLTIzLjUyNTE2LC0xOS45Mjg1NiAtMjguODE1NywtMjkuNzkzNTkgLTIyLjI5NzA3LC00Mi42NTc3NiAtMi4wNDgzNiwtOTMuMDExMyA0My42ODE1NywtMTA4LjYyNTMgOC43NDAzNCwtMi45ODQzIDEwLjUzOTUzLC0zLjI0ODI5IDIyLjUsLTMuMzAxNDUgMTUuNTM1MzEsLTAuMDY5IDIxLjc2MjcxLDEuMzUwMDMgMzUuNSw4LjA4OTYgOC4xMzQ4OCwzLjk5MTAxIDEwLjg3MzI5LDYuMDM4NTQgMTkuMDU2ODQsMTQuMjQ4OTUgOC4xMzE4OCw4LjE1ODU3IDEwLjI1MjgyLDExLjAwNDY4IDE0LjIyNDY0LDE5LjA4ODIgNi4yNDUwNCwxMi43MTAwNCA4LjA2NTEzLDIwLjY4NjQyIDcuOTg2NDcsMzUgLTAuMDUxNiw5LjM4OTQyIC0wLjU1MDE4LDEzLjE1MTc2IC0yLjcxNjYyLDIwLjUgLTEwLjU3OTIxLDM1Ljg4MzAyIC00NS43OTc3Niw1OS4xMzA2NCAtODIuNTUxMzMsNTQuNDkxNzggeiIKICAgICAgIGlkPSJwYXRoMzM5NSIvPgogIDwvZz4KPC9zdmc+Cg==",
                    sizes = "512x512",
                    type = "image/svg+xml",
                    purpose = "any maskable"
                }
            }
        };

        string json = JsonSerializer.Serialize(manifest);
        await HttpHelper.WriteResponse(stream, "application/manifest+json", json, 200);
    }

    /// <summary>
    /// offlineHtml is placed inside a JavaScript template literal, so it must contain no backtick
    /// and no "${". In this verbatim C# string, doubled quotes become single quotes. The page's
    /// meta refresh reloads it every 15 seconds, which retries the server.
    /// </summary>
    private async Task HandleServiceWorkerRequest(NetworkStream stream)
    {
        // This is the custom HTML que when offline
        string offlineHtml = @"<!DOCTYPE html>
<html lang='en'>
<head>
    <meta charset='UTF-8'>
    <meta name='viewport' content='width=device-width, initial-scale=1.0'>
    <meta http-equiv=""refresh"" content=""15"">
    <title>Remote Network Connection</title>
    <style>
        body { font-family: 'Segoe UI', sans-serif; background: #f3f3f3; color: #333; display: flex; flex-direction: column; align-items: center; justify-content: center; height: 100vh; margin: 0; text-align: center; user-select: none !important; -webkit-user-select: none !important; -moz-user-select: none !important; -ms-user-select: none !important; }
        .card { background: white; padding: 40px; border-radius: 8px; box-shadow: 0 2px 10px rgba(0,0,0,0.1); max-width: 400px; width: 90%; }
        h1 { color: #000; font-size: 24px; margin-top: 0; }
        p { color: #666; font-size: 14px; margin: 0;}
        button { background: #00b0f0; color: white; border: none; padding: 10px 20px; border-radius: 4px; cursor: pointer; font-size: 14px; font-weight: 600; }
        button:hover { background: #0090c5; }

            /* Container for the text links */
            .about-links {
                display: flex; 
                gap: 20px; 
                flex-wrap: wrap;
                align-items: center;
            }

            /* Link Styling with Hover Animation */
            .about-link-item {
                color: #00b0f0; 
                text-decoration: none; 
                font-weight: 500; 
                font-size: 12px;
                position: relative; /* Needed for absolute positioning of the underline */
                display: inline-block;
                padding-bottom: 2px; /* Space for the underline */
                cursor: pointer;
            }

            /* The underline element (initially hidden with 0 width) */
            .about-link-item::after {
                content: '';
                position: absolute;
                width: 0;
                height: 2px;
                bottom: 0;
                left: 0;
                background-color: #00b0f0;
                transition: width 0.3s ease-in-out; /* Smooth left-to-right animation */
            }

            /* Expand width to 100% on hover */
            .about-link-item:hover::after {
                width: 100%;
            }

    </style>
</head>
<body>

        <h1>Remote Network Connection Service is not running</h1>
        <div style=""display: flex; flex-direction: column; gap: 4px; margin-bottom: 24px;"">
            <p style=""font-size: 12px;"">The application was unable to connect, because the Remote Network Connection Service is currently not running on your system.</p>
            <p style=""font-size: 12px;"">If the issue persists, contact your system administrator or support team.</p>
        </div>

        <div class=""about-links"">
            <a onclick='window.location.reload()' target=""_blank"" style=""font-size: 12px;"" class=""about-link-item"">Refresh</a>
        </div>
</body>
</html>";

        // In this interpolated verbatim string, doubled braces produce single braces in the
        // script, and only {offlineHtml} is replaced. skipWaiting and clients.claim let a new
        // worker control open pages without a reload. The fetch handler intercepts only
        // navigations and substitutes the offline page only when fetch rejects; an error status
        // from a running server is passed through unchanged.
        string swJs = $@"const CACHE_NAME = 'rnc-offline-v2';
const OFFLINE_HTML = `{offlineHtml}`;

self.addEventListener('install', (event) => {{
    // Force this service worker to become active immediately
    self.skipWaiting();
}});

self.addEventListener('activate', (event) => {{
    // Claim any currently open clients immediately
    event.waitUntil(self.clients.claim());
}});

self.addEventListener('fetch', (event) => {{
    // We only want to handle navigation requests (page loads)
    if (event.request.mode === 'navigate') {{
        event.respondWith(
            fetch(event.request)
                .catch(() => {{
                    // If the network request fails (server down), return the custom offline HTML
                    return new Response(OFFLINE_HTML, {{
                        headers: {{ 'Content-Type': 'text/html' }}
                    }});
                }})
        );
    }}
}});";

        // Browsers register service workers only when they are served with a JavaScript MIME type.
        // Served from "/service-worker.js", the worker's default scope covers the whole origin.
        await HttpHelper.WriteResponse(stream, "application/javascript", swJs, 200);
    }
}
