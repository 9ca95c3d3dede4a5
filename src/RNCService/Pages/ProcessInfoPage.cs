/*
 * Builds an HTML fragment about the running process: its executable name, process ID, and the
 * local and remote endpoints of its TCP connection to the configured server. On Windows it also
 * shows the driver of an adapter with TAP in its description or name. Generate resolves
 * Program.rncServerAddress and passes the result with Program.rncServerPort to
 * GetActiveTcpConnection, which parses netstat output. FindTapNetworkInterface sets the shared
 * TargetInterface field that GetTapDriverDetailsFromFile then reads, so the two must run in that
 * order. Failures at each step become placeholder text in the page rather than exceptions.
 */
using RNCService;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Reflection;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace RNCService.Pages
{
    public static class ProcessInfoPage
    {

        /// <summary>
        /// Set by FindTapNetworkInterface and read by GetTapDriverDetailsFromFile; null when no
        /// adapter matched or enumeration threw, which leads to the 'Not detected' cell.
        /// </summary>
        private static NetworkInterface TargetInterface;

        /// <summary>
        /// Gathers every value first and then interpolates them into one HTML string; off Windows
        /// the TAP section stays empty, so the grid ends after the remote port.
        /// </summary>
        public static string Generate()
        {
            
            // ProcessName lacks the extension and is kept only when MainModule cannot be read
            // below.
            using var proc = Process.GetCurrentProcess();
            string processName = proc.ProcessName;
            string pid = proc.Id.ToString();

            // Reading MainModule can throw, so the full-path file name is best effort and the
            // plain ProcessName remains the fallback.
            try
            {
                string fullPath = proc.MainModule?.FileName;
                if (fullPath != null)
                {
                    processName = System.IO.Path.GetFileName(fullPath);
                }
            }
            catch {}

            // Under the dotnet launcher the host name says nothing about which program runs, so
            // the entry assembly's file name replaces it when that assembly has a location.
            if (processName.Equals("dotnet", StringComparison.OrdinalIgnoreCase) || 
                processName.Equals("dotnet.exe", StringComparison.OrdinalIgnoreCase))
            {
                Assembly entryAssembly = Assembly.GetEntryAssembly();
                if (entryAssembly != null && !string.IsNullOrEmpty(entryAssembly.Location))
                {
                    processName = System.IO.Path.GetFileName(entryAssembly.Location);
                }
            }

            // 'Not Set' is both the displayed text and the value checked below to skip DNS.
            var remoteIpStr = Program.rncServerAddress ?? "Not Set";
            var resolvedRemoteIp = remoteIpStr;
            var remotePort = Program.rncServerPort;

            try
            {
                if (!string.IsNullOrEmpty(remoteIpStr) && remoteIpStr != "Not Set")
                {
                    var addresses = System.Net.Dns.GetHostAddresses(remoteIpStr);
                    // Takes the first IPv4 address, or else the first address of any family; an
                    // empty result yields null, which is shown as 'DNS Error'.
                    var ipv4 = addresses.FirstOrDefault(ip => ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                               ?? addresses.FirstOrDefault();
                    
                    resolvedRemoteIp = ipv4?.ToString() ?? "DNS Error";
                }
            }
            catch
            {
                // The ' (Unresolved)' suffix makes GetActiveTcpConnection return ('Unknown', '0')
                // without running netstat.
                resolvedRemoteIp = remoteIpStr + " (Unresolved)";
            }

            var (displayLocalAddr, displayLocalPort) = GetActiveTcpConnection(resolvedRemoteIp, remotePort);

            string tapNetworkInterfaceSection = "";
            
            // The driver lookups below read the Windows registry and Windows driver folders.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // Must run before GetTapDriverDetailsFromFile, which reads the TargetInterface set
                // here.
                FindTapNetworkInterface();

                var (isTapFound, driverName, driverVersion, driverSigner) = GetTapDriverDetailsFromFile();
                
                if (isTapFound)
                {
                    tapNetworkInterfaceSection = $@"    <div>
        <div class=""text2-sub"">TAP-Windows driver name</div>
        <div class=""text1"">{driverName}</div>
    </div>
    <div>
        <div class=""text2-sub"">TAP-Windows version</div>
        <div class=""text1"">{driverVersion}</div>
    </div>
    <div>
        <div class=""text2-sub"">TAP-Windows signer</div>
        <div class=""text1"">{driverSigner}</div>
    </div>";
                }
                else
                {
                    // Spans every grid column, so the single 'Not detected' cell gets a row of its
                    // own.
                    tapNetworkInterfaceSection = $@"    <div style=""grid-column: 1 / -1;"">
        <div class=""text2-sub"">TAP-Windows driver</div>
        <div class=""text1"">Not detected</div>
    </div>";
                }
            }

            // Doubled braces in the onclick handler are literal braces; clicking the remote
            // address scrolls to the element with id 'map' and calls updateActiveNav only if the
            // page defines it.
            return $@"<h2>
    <div class=""page-icon"" style=""width: 24px; height: 24px; background-color: currentColor; mask-image: url('/resources/icons8-icons-original/icons8-gear.svg'); mask-repeat: no-repeat; mask-position: center; mask-size: contain; display: inline-block; flex-shrink: 0;""></div>
    Process details
</h2>
<div class=""settings-group"">
    <div class=""card"" style=""position:relative; padding-bottom: 50px;""> 
        <div style=""display:grid; grid-template-columns: repeat(auto-fit, minmax(200px, 1fr)); gap:24px;"">
            <div>
                <div class=""text2-sub"">Process name</div>
                <div class=""text1"">{processName}</div>
            </div>
            <div>
                <div class=""text2-sub"">Process ID</div>
                <div class=""text1"">{pid}</div>
            </div>
            <div>
                <div class=""text2-sub"">Local address</div>
                <div class=""text1"">{displayLocalAddr}</div>
            </div>
            <div>
                <div class=""text2-sub"">Local port</div>
                <div class=""text1"">{displayLocalPort}</div>
            </div>
            <div>
                <div class=""text2-sub"">Remote Address</div>
                <div onclick=""event.stopPropagation(); var m = document.getElementById('map'); if(m) {{ m.scrollIntoView({{ behavior: 'smooth', block: 'start' }}); if(typeof updateActiveNav === 'function') updateActiveNav('map'); }}"" style=""cursor: pointer; transition: color 0.1s;"" onmouseover=""this.style.color='var(--accent)'"" onmouseout=""this.style.color=''"" class=""text1"">{resolvedRemoteIp}</div>
            </div>
            <div>
                <div class=""text2-sub"">Remote port</div>
                <div class=""text1"">{remotePort}</div>
            </div>
            {tapNetworkInterfaceSection}
        </div>
    </div>
</div>";
        }

        /// <summary>
        /// Runs 'netstat -an' and scans its output line by line for a row whose foreign address is
        /// remoteIp:remotePort. An ESTABLISHED row returns at once; otherwise the first match in
        /// any state is kept. ('Not Connected', '0') comes back when nothing matches or netstat
        /// fails, and ('Error', '0') when the process object is null.
        /// </summary>
        private static (string localAddr, string localPort) GetActiveTcpConnection(string remoteIp, string remotePort)
        {
            // 'DNS Error' contains 'Error' and the unresolved form contains 'Unresolved', both
            // written by Generate, so there is no address to search for.
            if (string.IsNullOrEmpty(remoteIp) || remoteIp.Contains("Error") || remoteIp.Contains("Unresolved"))
                return ("Unknown", "0");

            string searchString = $"{remoteIp}:{remotePort}";
            
            bool isWindows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
            // Windows rows read Proto, Local, Foreign, State (indexes 1 to 3); Linux-style rows
            // put Recv-Q and Send-Q after Proto, shifting these columns to 3 to 5.
            int idxLocal   = isWindows ? 1 : 3;
            int idxRemote  = isWindows ? 2 : 4;
            int idxState   = isWindows ? 3 : 5;
            (string, string)? firstMatch = null;

            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = "netstat",
                    Arguments = "-an",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using (var p = Process.Start(psi))
                {
                    if (p == null) return ("Error", "0");
                    
                    using (var reader = p.StandardOutput)
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            // A cheap substring filter runs before the split; the exact endpoint
                            // comparison follows.
                            if (line.Contains(remoteIp))
                            {
                                var parts = System.Text.RegularExpressions.Regex.Split(
                                    line.Trim(), 
                                    @"\s+");
                                
                                // Rows with fewer columns than the state index needs are skipped
                                // before any indexing.
                                if (parts.Length >= idxState + 1)
                                {
                                    string fullLocal  = parts[idxLocal];
                                    string fullRemote = parts[idxRemote];

                                    if (fullRemote == searchString || 
                                        fullRemote.EndsWith(":" + searchString))
                                    {
                                        int colonIndex = fullLocal.LastIndexOf(':');
                                        if (colonIndex > 0)
                                        {
                                            string addr = fullLocal.Substring(0, colonIndex);
                                            string port = fullLocal.Substring(colonIndex + 1);

                                            if (addr.StartsWith("::ffff:", StringComparison.OrdinalIgnoreCase))
                                            {
                                                addr = addr.Substring(7);
                                            }

                                            // A closing or time-wait row of an earlier
                                            // connection may come first: an established row wins.
                                            if (parts[idxState] == "ESTABLISHED") return (addr, port);
                                            // Only the first non-established match is remembered;
                                            // later matches never replace it.
                                            firstMatch ??= (addr, port);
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
                // After a failure the method still returns any match seen before the exception.
                Console.WriteLine("Error running netstat: " + ex.Message);
            }

            return firstMatch ?? ("Not Connected", "0");
        }


        /// <summary>
        /// Picks the first interface, in GetAllNetworkInterfaces order, whose description or name
        /// contains 'TAP' in any letter case.
        /// </summary>
        private static void FindTapNetworkInterface()
        {
            try
            {
                var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

                TargetInterface = networkInterfaces.FirstOrDefault(ni => 
                    ni.Description.Contains("TAP", StringComparison.OrdinalIgnoreCase) || 
                    ni.Name.Contains("TAP", StringComparison.OrdinalIgnoreCase));
            }
            catch 
            {
                TargetInterface = null;
            }
        }

        /// <summary>
        /// isFound is false only when no adapter was picked. Otherwise the adapter's description is
        /// always reported, with 'File Not Found' or 'Error Reading File' when the driver binary
        /// cannot be located or read.
        /// </summary>
        private static (bool isFound, string driverName, string driverVersion, string driverSigner) GetTapDriverDetailsFromFile()
        {
            if (TargetInterface == null)
            {
                return (false, string.Empty, string.Empty, string.Empty);
            }

            string adapterNameToReport = TargetInterface.Description;
            string fileVersion = "Unknown";
            string fileSigner = "Unknown";

            string driverFilePath = null;

            try
            {
                // The adapter's Description is passed as the name because the registry lookup
                // compares it with each entry's DriverDesc.
                driverFilePath = ResolveDriverPathFromRegistry(TargetInterface.Id, adapterNameToReport);

                // Falls back to tap0901.sys in the system drivers folder when the registry gives
                // no path or names a file that does not exist.
                if (string.IsNullOrEmpty(driverFilePath) || !File.Exists(driverFilePath))
                {
                    string defaultPath = Path.Combine(Environment.GetEnvironmentVariable("SystemRoot") ?? "C:\\Windows", "System32", "drivers", "tap0901.sys");
                    if (File.Exists(defaultPath)) driverFilePath = defaultPath;
                }

                if (!string.IsNullOrEmpty(driverFilePath) && File.Exists(driverFilePath))
                {
                    var fileInfo = FileVersionInfo.GetVersionInfo(driverFilePath);
                    fileVersion = $"{fileInfo.FileMajorPart}.{fileInfo.FileMinorPart}.{fileInfo.FileBuildPart}.{fileInfo.FilePrivatePart}";

                    fileSigner = GetSignersFromFile(driverFilePath, fileInfo);
                }
                else
                {
                    fileVersion = "File Not Found";
                    fileSigner = "File Not Found";
                }
            }
            catch (Exception)
            {
                // Only the version text changes here; the signer keeps its last value, which is
                // 'Unknown' if the failure came before the signer lookup.
                fileVersion = "Error Reading File";
            }

            return (true, adapterNameToReport, fileVersion, fileSigner);
        }

        
        /// <summary>
        /// Finds the driver binary in two registry hops: an adapter entry under the class key gives
        /// ServiceName, and that service's key gives ImagePath, which is then made into an absolute
        /// path. Returns null when either hop finds nothing or registry access throws.
        /// </summary>
        private static string ResolveDriverPathFromRegistry(string adapterId, string adapterName)
        {
            try
            {
                // Each subkey here is one entry; the first whose NetCfgInstanceId equals adapterId
                // or whose DriverDesc equals adapterName, ignoring case, wins.
                string classKey = @"SYSTEM\CurrentControlSet\Control\Class\{4D36E972-E325-11CE-BFC1-08002BE10318}";
                string serviceName = null;

                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(classKey))
                {
                    if (key != null)
                    {
                        foreach (string subKeyName in key.GetSubKeyNames())
                        {
                            using (RegistryKey subKey = key.OpenSubKey(subKeyName))
                            {
                                if (subKey == null) continue;

                                var netCfgInstanceIdObj = subKey.GetValue("NetCfgInstanceId");
                                bool isMatchById = netCfgInstanceIdObj != null && netCfgInstanceIdObj.ToString().Equals(adapterId, StringComparison.OrdinalIgnoreCase);

                                var driverDescObj = subKey.GetValue("DriverDesc");
                                bool isMatchByName = driverDescObj != null && driverDescObj.ToString().Equals(adapterName, StringComparison.OrdinalIgnoreCase);

                                if (isMatchById || isMatchByName)
                                {
                                    // A matching entry without ServiceName still ends the search,
                                    // which leaves serviceName null.
                                    serviceName = subKey.GetValue("ServiceName")?.ToString();
                                    break;
                                }
                            }
                        }
                    }
                }

                if (string.IsNullOrEmpty(serviceName)) return null;

                string serviceKeyPath = $@"SYSTEM\CurrentControlSet\Services\{serviceName}";
                string imagePath = null;

                using (RegistryKey serviceKey = Registry.LocalMachine.OpenSubKey(serviceKeyPath))
                {
                    imagePath = serviceKey?.GetValue("ImagePath")?.ToString();
                }

                if (string.IsNullOrEmpty(imagePath)) return null;

                string systemRoot = Environment.GetEnvironmentVariable("SystemRoot") ?? "C:\\Windows";
                string finalSystemPath = imagePath;

                // ImagePath takes several shapes: '\SystemRoot\System32\drivers\x.sys' gets the
                // real system root; 'system32\drivers\x.sys' is joined under the system root;
                // '\??\C:\x.sys' loses its 4-character prefix; a bare 'x.sys' goes under
                // System32\drivers. Other rooted paths pass through unchanged.
                if (finalSystemPath.StartsWith(@"\SystemRoot", StringComparison.OrdinalIgnoreCase))
                {
                    finalSystemPath = finalSystemPath.Replace(@"\SystemRoot", systemRoot, StringComparison.OrdinalIgnoreCase);
                }
                else if (finalSystemPath.StartsWith("system32", StringComparison.OrdinalIgnoreCase))
                {
                    finalSystemPath = Path.Combine(systemRoot, finalSystemPath);
                }
                else if (finalSystemPath.StartsWith("\\??\\"))
                {
                    finalSystemPath = finalSystemPath.Substring(4);
                }
                else if (!Path.IsPathRooted(finalSystemPath))
                {
                    finalSystemPath = Path.Combine(systemRoot, "System32", "drivers", finalSystemPath);
                }

                return finalSystemPath;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Collects signer common names from the certificate loaded from the file itself and from
        /// every certificate found by scanning its bytes, then joins them with ', ' after removing
        /// duplicates. If there are none, the version resource's CompanyName is used, and after
        /// that 'Unknown Signer'.
        /// </summary>
        private static string GetSignersFromFile(string filePath, FileVersionInfo fileInfo)
        {
            try
            {
                var extractedNames = new List<string>();

                try
                {
                    // Loading fails for many files; a failure only skips this source, and the byte
                    // scan still runs.
                    using var mainCert = new X509Certificate2(filePath);
                    
                    if (IsRealCodeSigner(mainCert))
                    {
                        var cnName = ExtractCNFromSubject(mainCert.Subject);
                        if (!string.IsNullOrEmpty(cnName)) extractedNames.Add(cnName);
                    }
                }
                catch { }

                var fileSignatures = ExtractAllSignaturesFromBinary(filePath);
                
                extractedNames.AddRange(fileSignatures);

                if (extractedNames.Count > 0)
                {
                    return string.Join(", ", extractedNames.Distinct());
                }

                if (!string.IsNullOrEmpty(fileInfo.CompanyName))
                {
                    return fileInfo.CompanyName;
                }

                return "Unknown Signer";
            }
            catch
            {
                if (!string.IsNullOrEmpty(fileInfo.CompanyName))
                {
                    return fileInfo.CompanyName;
                }
                return "Unknown Signer";
            }
        }

        /// <summary>
        /// Rejects a certificate marked as a certificate authority or listing the enhanced key
        /// usage OID below; any other certificate, including one with no extensions, counts as a
        /// signer. This filters chain certificates out of the names.
        /// </summary>
        private static bool IsRealCodeSigner(X509Certificate2 cert)
        {
            foreach (var ext in cert.Extensions)
            {
                if (ext is X509BasicConstraintsExtension basicConstraints)
                {
                    if (basicConstraints.CertificateAuthority) return false;
                }

                if (ext is X509EnhancedKeyUsageExtension eku)
                {
                    foreach (var oid in eku.EnhancedKeyUsages)
                    {
                        if (oid.Value == "1.3.6.1.5.5.7.3.8") return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the value of the first comma-separated part that starts with 'CN=', e.g.
        /// 'CN=Example Signer, O=Example' gives 'Example Signer'; the result is empty when no such
        /// part exists.
        /// </summary>
        private static string ExtractCNFromSubject(string subject)
        {
            var parts = subject.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var part in parts)
            {
                var trimmed = part.Trim();
                if (trimmed.StartsWith("CN=", StringComparison.OrdinalIgnoreCase))
                {
                    return trimmed.Substring(3).Trim();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Scans the whole file for DER-encoded certificates. Each position holding 0x30 0x82 is
        /// read as a sequence header followed by a two-byte big-endian length, and those bytes are
        /// handed to X509Certificate2. Candidates that fail to parse are skipped silently, so
        /// chance matches inside code or data cost only a failed parse.
        /// </summary>
        private static List<string> ExtractAllSignaturesFromBinary(string filePath)
        {
            var results = new List<string>();
            try
            {
                byte[] data = File.ReadAllBytes(filePath);
                // Stopping 4 bytes before the end keeps data[i + 3] in range.
                for (int i = 0; i < data.Length - 4; i++)
                {
                    if (data[i] == 0x30 && data[i + 1] == 0x82)
                    {
                        try
                        {
                            // For example, bytes 0x05 0x1A give a length of 0x051A = 1306, so 1310
                            // bytes including the 4-byte header are copied, provided they fit
                            // inside the file.
                            int length = (data[i + 2] << 8) | data[i + 3];
                            if (length > 0 && i + 4 + length <= data.Length)
                            {
                                byte[] certBytes = new byte[4 + length];
                                Array.Copy(data, i, certBytes, 0, certBytes.Length);

                                try
                                {
                                    using var testCert = new X509Certificate2(certBytes);
                                    
                                    if (IsRealCodeSigner(testCert))
                                    {
                                        string detectedSigner = ExtractCNFromSubject(testCert.Subject);
                                        // A certificate embedded more than once is named only
                                        // once.
                                        if (!string.IsNullOrEmpty(detectedSigner) && !results.Contains(detectedSigner))
                                        {
                                            results.Add(detectedSigner);
                                        }
                                    }
                                }
                                catch { }
                            }
                        }
                        catch { }
                    }
                }
            }
            catch { }
            return results;
        }
    }
}
