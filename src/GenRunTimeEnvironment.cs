/*
 * Classifies the host as a container, a virtual machine, physical hardware or unknown, and returns
 * a category with a display name. Detect runs the container probe first and tries the
 * virtual-machine probe only when that finds nothing, so a container running inside a VM is
 * reported as a container. Each probe tries its sources in a fixed order, returns the first match,
 * and swallows its own exceptions, giving null instead. Physical is a fallback meaning no probe
 * matched, not a positive finding.
 */
using System;
using System.IO;

/// <summary>
/// Detects container or virtual machine environment.
/// </summary>
public static class GenRunTimeEnvironment
{
    /// <summary>
    /// Unknown is produced only by Detect's catch block. Physical means both probes returned null.
    /// </summary>
    public enum EnvironmentCategory
    {
        Container,
        VirtualMachine,
        Physical,
        Unknown
    }

    /// <summary>
    /// Name is a readable label. It is usually fixed text from a probe, but for unrecognized
    /// systemd-detect-virt output it is that tool's raw lowercased token.
    /// </summary>
    public record EnvironmentInfo
    (
        EnvironmentCategory Category,
        string Name
    );

    public static EnvironmentInfo Detect()
    {
        try
        {
            var container = DetectContainer();
            if (container != null)
                return new EnvironmentInfo(EnvironmentCategory.Container, container);

            var vm = DetectVirtualMachine();
            if (vm != null)
                return new EnvironmentInfo(EnvironmentCategory.VirtualMachine, vm);

            // Also reached when the probes' files, variables or tools are absent or unreadable.
            // For example, a Windows host whose WMI query throws reports Physical.
            return new EnvironmentInfo(EnvironmentCategory.Physical, "Physical Hardware");
        }
        catch (Exception ex)
        {           
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine($"Error detecting environment: {ex.Message}");
            Console.ResetColor();
            return new EnvironmentInfo(EnvironmentCategory.Unknown, "Unknown");
        }
    }

    private static string? DetectContainer()
    {
        // One try wraps every check. An exception, such as an unreadable cgroup file, abandons the
        // remaining sources, including the environment variables, and yields null.
        try
        {
            // Specific container marker files
            var markerFiles = new[]
            {
                ("/.dockerenv", "Docker"),
                ("/run/.containerenv", "Podman/CRI-O"),
                ("/run/systemd/container", "systemd-nspawn"),
                ("/var/run/secrets/kubernetes.io/serviceaccount/token", "Kubernetes Pod"),
                ("/run/.toolboxenv", "Fedora Toolbox"),
                ("/.singularity.d", "Singularity"),
                ("/.flatpak-info", "Flatpak")
            };

            // Markers are tried in array order and the first existing path wins, so when several
            // exist the earlier entry names the result.
            foreach (var (path, name) in markerFiles)
            {
                // A marker may be a file or a directory (Singularity's /.singularity.d).
                if (File.Exists(path) || Directory.Exists(path))
                    return name;
            }

            
            var cgroupPaths = new[]
            {
                "/proc/1/cgroup",
                "/proc/self/cgroup"  
            };

            // PID 1's cgroup file is read before the current process's. The first line holding any
            // keyword decides.
            foreach (var cgroupPath in cgroupPaths)
            {
                if (File.Exists(cgroupPath))
                {
                    var lines = File.ReadAllLines(cgroupPath);
                    foreach (var line in lines)
                    {
                        // Keywords are tested in order on each line. For example, a line ending in
                        // containerd.service has no "docker" but contains "containerd", giving
                        // Containerd. "sandbox", the broadest keyword, comes last.
                        if (line.Contains("docker", StringComparison.OrdinalIgnoreCase))
                            return "Docker";
                        if (line.Contains("containerd", StringComparison.OrdinalIgnoreCase))
                            return "Containerd";
                        if (line.Contains("kubepods", StringComparison.OrdinalIgnoreCase))
                            return "Kubernetes Pod";
                        if (line.Contains("podman", StringComparison.OrdinalIgnoreCase))
                            return "Podman";
                        if (line.Contains("lxc", StringComparison.OrdinalIgnoreCase))
                            return "LXC/LXD";
                        if (line.Contains("rkt", StringComparison.OrdinalIgnoreCase))
                            return "rkt";
                        if (line.Contains("sandbox", StringComparison.OrdinalIgnoreCase))
                            return "Sandboxed Container";
                    }
                }
            }

            // Container environment variables
            var envVars = new[]
            {
                ("DOTNET_RUNNING_IN_CONTAINER", "Docker/Podman"),
                ("KUBERNETES_SERVICE_HOST", "Kubernetes"),
                ("ECS_CONTAINER_METADATA_URI", "Amazon ECS"),
                ("ECS_CONTAINER_METADATA_URI_V4", "Amazon ECS"),
                ("NOMAD_ALLOC_ID", "Nomad"),
                ("CONTAINER", "Generic Container"),
                ("IS_CONTAINER", "Generic Container")
            };

            // Only presence is tested, so a set variable matches regardless of its value. The
            // first set variable in array order wins.
            foreach (var (envVar, name) in envVars)
            {
                if (Environment.GetEnvironmentVariable(envVar) != null)
                    return name;
            }
        }
        catch { /* ignore */ }
        return null;
    }

    private static string? DetectVirtualMachine()
    {
        try
        {
            if (OperatingSystem.IsLinux())
            {
                var pathsToCheck = new[]
                {
                    "/sys/class/dmi/id/product_name",
                    "/sys/class/dmi/id/sys_vendor",
                    "/sys/class/dmi/id/board_vendor"
                };

                // Files are read in the order product name, system vendor, board vendor. Each is
                // lowercased, so matching ignores case, and the first signature in the first
                // matching file is returned.
                foreach (var path in pathsToCheck)
                {
                    if (File.Exists(path))
                    {
                        var content = File.ReadAllText(path).ToLowerInvariant();

                        // Common hypervisor signatures
                        if (content.Contains("kvm")) return "KVM";
                        if (content.Contains("vmware")) return "VMware";
                        if (content.Contains("virtualbox")) return "VirtualBox";
                        if (content.Contains("qemu")) return "QEMU";
                        if (content.Contains("hyper-v")) return "Hyper-V";
                        if (content.Contains("xen")) return "Xen";
                        if (content.Contains("parallels")) return "Parallels";
                        if (content.Contains("bhyve")) return "bhyve";
                        if (content.Contains("nutanix")) return "Nutanix";
                        if (content.Contains("openstack")) return "OpenStack";
                        if (content.Contains("amazon")) return "AWS EC2";
                        if (content.Contains("google")) return "Google Cloud VM";
                        if (content.Contains("microsoft")) return "Azure VM";
                        if (content.Contains("digitalocean")) return "DigitalOcean Droplet";
                        // Signatures are tested in order with "cloud" as the catch-all. For
                        // example, a vendor string "Example Cloud Inc" matches no earlier name and
                        // yields Generic Cloud VM.
                        if (content.Contains("cloud")) return "Generic Cloud VM";
                    }
                }

                // systemd-detect-virt for modern systems
                if (File.Exists("/usr/bin/systemd-detect-virt"))
                {
                    // Reached only when no DMI file matched. A failure to start or read the tool
                    // is swallowed, and the method ends with null.
                    try
                    {
                        using var proc = new System.Diagnostics.Process
                        {
                            StartInfo = new System.Diagnostics.ProcessStartInfo
                            {
                                FileName = "/usr/bin/systemd-detect-virt",
                                RedirectStandardOutput = true,
                                UseShellExecute = false
                            }
                        };
                        proc.Start();
                        // Output is read to the end before WaitForExit, which avoids blocking when
                        // the redirected pipe fills. Trim removes the trailing newline that would
                        // defeat the exact matches below.
                        string output = proc.StandardOutput.ReadToEnd().Trim().ToLowerInvariant();
                        proc.WaitForExit();

                        // Known tokens map to labels, "none" and empty output give null, and any
                        // other token is returned as is. Because every case returns here, the
                        // tool's answer is final on Linux.
                        return output switch
                        {
                            "kvm" => "KVM",
                            "vmware" => "VMware",
                            "oracle" => "VirtualBox",
                            "qemu" => "QEMU",
                            "xen" => "Xen",
                            "microsoft" => "Hyper-V",
                            "bochs" => "Bochs",
                            "openvz" => "OpenVZ",
                            "none" => null,
                            _ => string.IsNullOrEmpty(output) ? null : output
                        };
                    }
                    catch { /* ignore */ }
                }
            }

            // Windows WMI
            if (OperatingSystem.IsWindows())
            {
                try
                {
                    // Null Manufacturer or Model values become empty strings, so the Contains
                    // checks cannot throw. Each returned object is tested in turn.
                    using var searcher = new System.Management.ManagementObjectSearcher("SELECT Manufacturer, Model FROM Win32_ComputerSystem");
                    foreach (var obj in searcher.Get())
                    {
                        var manufacturer = obj["Manufacturer"]?.ToString()?.ToLowerInvariant() ?? "";
                        var model = obj["Model"]?.ToString()?.ToLowerInvariant() ?? "";

                        if (manufacturer.Contains("vmware")) return "VMware";
                        // Hyper-V needs both a "microsoft" manufacturer and a model containing
                        // "virtual"; the manufacturer alone does not count.
                        if (manufacturer.Contains("microsoft") && model.Contains("virtual")) return "Hyper-V";
                        if (manufacturer.Contains("xen")) return "Xen";
                        if (manufacturer.Contains("qemu")) return "QEMU";
                        if (manufacturer.Contains("oracle")) return "VirtualBox";
                        if (manufacturer.Contains("parallels")) return "Parallels";
                        if (model.Contains("cloud")) return "Generic Cloud VM";
                    }
                }
                catch { /* ignore */ }
            }

            // macOS detection using sysctl
            if (OperatingSystem.IsMacOS())
            {
                try
                {
                    // Searches the CPU brand string for hypervisor names. No trim is needed
                    // because only substring tests follow, with "hypervisor" as the last and most
                    // general.
                    using var proc = new System.Diagnostics.Process
                    {
                        StartInfo = new System.Diagnostics.ProcessStartInfo
                        {
                            FileName = "sysctl",
                            Arguments = "-n machdep.cpu.brand_string",
                            RedirectStandardOutput = true,
                            UseShellExecute = false
                        }
                    };
                    proc.Start();
                    string output = proc.StandardOutput.ReadToEnd().ToLowerInvariant();
                    proc.WaitForExit();

                    if (output.Contains("vmware")) return "VMware Fusion";
                    if (output.Contains("parallels")) return "Parallels";
                    if (output.Contains("virtualbox")) return "VirtualBox";
                    if (output.Contains("hypervisor")) return "Generic macOS VM";
                }
                catch { /* ignore */ }
            }
        }
        catch { /* ignore */ }
        // Reached when no source matched or an exception skipped the rest. Detect then falls back
        // to Physical.
        return null;
    }
}
