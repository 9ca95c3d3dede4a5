/*
 * Builds the HTML for the "This PC" page as one string. It gathers the machine name, OS,
 * architecture, addresses and runtime environment, and resolves the configured server address. It
 * then loads a network-map SVG from disk, puts inline icons into its node groups and live values
 * into its text labels. The returned template also carries client-side scripts that list blocked
 * resources, toggle a process-info section, refresh the public IP and animate the map lines.
 * GetLocalIPAddress and GetAllAdapterIPs feed Generate and return placeholder words instead of
 * throwing. A missing or unreadable map file leaves the map card empty.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace RNCService.Pages
{
    /// <summary>
    /// Holds no state of its own and reads Program's static fields on every call, so each generated
    /// page reflects their values at the moment Generate runs.
    /// </summary>
    public static class MyComputerPage
    {
        /// <summary>
        /// Works in a fixed order: collect values, resolve the server address, rewrite the SVG,
        /// then interpolate everything into the template. The map rewrite uses the gateway,
        /// resolved address, RNC address and adapter list computed above it, so those must exist
        /// before the SVG block runs.
        /// </summary>
        public static string Generate()
        {
            string computerName = Environment.MachineName;
            string osDescription = RuntimeInformation.OSDescription;
            // The enum name is lowered in the template, so an architecture reported as "X64" is
            // shown as "x64".
            string archString = RuntimeInformation.OSArchitecture.ToString();
            // Reports the local address the OS would use to reach the configured server, which can
            // differ from the adapter list below on machines with several interfaces.
            string localIp = GetLocalIPAddress();
            // Shown twice: in the System details card and as the label-E text on the map.
            string rncIp = Program.rncLocalIp;
            // The comma-separated result is used both verbatim in the System details card and,
            // split back apart, as the multi-line label-D on the map.
            string adapterIPs = GetAllAdapterIPs();

            // Detect running environment (native, VM, container, VPS, cloud, WSL, etc.)
            GenRunTimeEnvironment.EnvironmentInfo envInfo = GenRunTimeEnvironment.Detect();
            // Combines the two parts as "Category (Name)", so a category X with name Y is
            // displayed as "X (Y)".
            string envDisplay = $"{envInfo.Category} ({envInfo.Name})";

            // --- Network Map Dynamic Data ---
            string gateway = Program.rncServerAddress ?? "Not Set";
            // Starts as the raw address so that, when no lookup happens (empty or "Not Set"),
            // label-A shows the same text on both of its lines.
            string dnsMapped = gateway;
            // A lookup that throws, for example for an unknown host name, keeps the page working
            // and shows the address with " (Unresolved)" appended.
            try
            {
                // "Not Set" is the sentinel produced by the null-coalescing above, so a null
                // server address never reaches the DNS call.
                if (!string.IsNullOrEmpty(gateway) && gateway != "Not Set")
                {
                    // An address that is already an IP literal comes back as itself without a
                    // network lookup; a host name is resolved through DNS.
                    var ips = System.Net.Dns.GetHostAddresses(gateway);
                    // Prefers the first IPv4 result and falls back to the first address of any
                    // family, such as IPv6, when no IPv4 address exists.
                    var ipv4 = ips.FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork) 
                               ?? ips.FirstOrDefault();
                    // An empty result array makes both lookups null, which is the only case that
                    // yields "DNS Error".
                    dnsMapped = ipv4?.ToString() ?? "DNS Error";
                }
            }
            catch { dnsMapped = gateway + " (Unresolved)"; }

            // Stays empty unless the file is found; an empty string renders the map card with
            // nothing inside.
            string mapSvgContent = "";
            // If an exception is thrown after the file has been read, mapSvgContent keeps whatever
            // rewriting had finished by then, because the catch below does not reset it.
            try {
                string mapSvgPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wwwroot", "resources", "network.svg");
                // Tries three locations in order: next to the application binaries, relative to
                // the working directory, then the working directory's parent. The first one that
                // exists wins, and an empty string means none was found.
                string actualMapSvgPath = File.Exists(mapSvgPath) ? mapSvgPath : 
                                         File.Exists("wwwroot/resources/network.svg") ? "wwwroot/resources/network.svg" :
                                         File.Exists("../wwwroot/resources/network.svg") ? "../wwwroot/resources/network.svg" : "";

                // When no file is found, every rewriting step is skipped and the map stays empty.
                if (!string.IsNullOrEmpty(actualMapSvgPath)) {
                    // The whole map is held as one string; every later step is a text or regex
                    // replacement on it, not an XML parse.
                    mapSvgContent = File.ReadAllText(actualMapSvgPath);

                    // 1. Inject SVG icons inside the node groups
                    Func<string, string> getSvgIcon = (iconName) => {
                        // Turns an icon file name into an inline group ready to drop into a node.
                        // Any failure, including a missing file, yields an empty string, so the
                        // node ends up with no icon.
                        try {
                            // Same three-location lookup as the map itself: the binary directory,
                            // then the working directory, then its parent.
                            string iconPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wwwroot", "resources", "icons8-icons-original", iconName);
                            if (!File.Exists(iconPath)) iconPath = "wwwroot/resources/icons8-icons-original/" + iconName;
                            if (!File.Exists(iconPath)) iconPath = "../wwwroot/resources/icons8-icons-original/" + iconName;
                            // When all three paths are missing, the empty return makes the
                            // matching node group's original contents disappear without a
                            // replacement.
                            if (!File.Exists(iconPath)) return "";

                            // Each call reads the file again; nothing is cached between nodes.
                            string content = File.ReadAllText(iconPath);
                            
                            // Clean up the inner svg element for proper inline scaling and dynamic coloring
                            content = Regex.Replace(content, @"\bid=""[^""]*""", "", RegexOptions.IgnoreCase);
                            // Removes enable-background declarations, with or without a trailing
                            // semicolon, from inline style text.
                            content = Regex.Replace(content, @"enable-background\s*:\s*[^;""]+;?", "", RegexOptions.IgnoreCase);
                            // Only pure black written as "#000000" or "#000" becomes currentColor,
                            // so the icon takes the page's text colour. Other colours, and forms
                            // such as "black", stay as they are.
                            content = Regex.Replace(content, @"stroke\s*=\s*""#(?:000000|000)""", @"stroke=""currentColor""", RegexOptions.IgnoreCase);
                            content = Regex.Replace(content, @"fill\s*=\s*""#(?:000000|000)""", @"fill=""currentColor""", RegexOptions.IgnoreCase);
                            // The \b after the hex digits stops partial matches: "#000" is
                            // replaced, but "#0001ab" is not, because the boundary fails between
                            // two hex digits.
                            content = Regex.Replace(content, @"stroke\s*:\s*#(?:000000|000)\b", @"stroke:currentColor", RegexOptions.IgnoreCase);
                            content = Regex.Replace(content, @"fill\s*:\s*#(?:000000|000)\b", @"fill:currentColor", RegexOptions.IgnoreCase);
                            // An XML declaration or DOCTYPE is not allowed inside inline HTML, so
                            // both are removed before the icon is embedded.
                            content = Regex.Replace(content, @"<\?xml.*?\?>", "", RegexOptions.IgnoreCase);
                            content = Regex.Replace(content, @"<!DOCTYPE.*?>", "", RegexOptions.IgnoreCase);
                            // Trimming drops the whitespace left behind by the removed prologue,
                            // so the icon string starts at its svg tag.
                            content = content.Trim();
                            // Sizes the SVG to fit a 62x62 area
                            content = Regex.Replace(content, @"<svg([^>]+)>", @"<svg$1 width=""62"" height=""62"" fill=""currentColor"" overflow=""visible"">", RegexOptions.IgnoreCase);

                            // Shifts the icon up and left by 30 units so that the 62x62 icon sits
                            // roughly around the node group's own origin instead of hanging below
                            // and to its right.
                            return @"<g transform=""translate(-30, -30)"">" + content + @"</g>";
                        } catch { return ""; }
                    };

                    // Keys are element ids expected in network.svg, and values are file names in
                    // the icon folder. An id that is absent from the SVG is skipped quietly,
                    // because the regex then finds nothing to replace.
                    var iconMapping = new Dictionary<string, string> {
                        { "node-A", "icons8-server.svg" },          // Gateway -> server
                        { "node-AB", "icons8-server-video.svg" },   // DNS cache -> server
                        { "node-AC", "icons8-thin-client.svg" },    // WinRM/WMI -> client
                        { "node-B", "icons8-globe-network.svg" },   // External -> globe
                        { "node-C", "icons8-computer.svg" },        // Public IP -> computer
                        { "node-D", "icons8-path-steps.svg" },      // Hops -> hops
                        { "node-E", "icons8-network-card.svg" },    // RNC -> network
                        { "node-F", "icons8-id-verified.svg" },      // ID Verification -> ID verification icon
                        { "node-FA", "icons8-yubikey.svg" },         // NFC -> yubikey
                        { "node-FB", "icons8-fingerprint.svg" },     // Host member -> fingerprint
                        { "node-G", "icons8-user-id.svg" }          // Member -> user-id
                    };

                    // The exact quoted id in the pattern keeps keys apart: id="node-A" does not
                    // match inside id="node-AB", because the closing quote must follow
                    // immediately.
                    foreach(var kvp in iconMapping) {
                        // Regex to match the group: <g id="NODE"...>(contents)</g>
                        // We explicitly look for the content area between the opening tag and the closing </g>
                        string groupPattern = @"(?s)(<g[^>]*?id=""" + kvp.Key + @"""[^>]*>)(.*?)(</g>)";
                        // Every matching group is rewritten, and the icon file is loaded once per
                        // match. The lazy (.*?) stops at the first </g> after the opening tag, so
                        // a node with nested groups is replaced only up to the first inner closing
                        // tag.
                        mapSvgContent = Regex.Replace(mapSvgContent, groupPattern, m => {
                            // The group's opening and closing tags are kept, and everything
                            // between them is discarded in favour of the icon, or nothing if the
                            // icon could not be loaded.
                            return m.Groups[1].Value + getSvgIcon(kvp.Value) + m.Groups[3].Value;
                        });
                    }

                    // 2. Fix coloring and add custom font styling
                    mapSvgContent = mapSvgContent.Replace("fill=\"#333333\"", "fill=\"var(--text-primary)\"")
                                                 .Replace("fill=\"#000000\"", "fill=\"currentColor\"");

                    // Matches every closing svg tag in the string, including those of the icons
                    // inlined above, so the label style block is added once per svg element. The
                    // !important flags let it override font settings written into the map's own
                    // text elements.
                    mapSvgContent = mapSvgContent.Replace("</svg>", 
@"
  <style>
    text[id^='label-'] {
      font-size: 12px !important;
      font-weight: 500 !important;
      font-family: 'Segoe UI Variable', 'Segoe UI', system-ui, sans-serif !important;
    }
  </style>
</svg>");

                    // 3. Inject dynamic text data
                    var textUpdates = new Dictionary<string, string> {
                        { "label-A", $"<tspan x=\"-6\">{gateway}</tspan><tspan x=\"-6\" dy=\"1.2em\">{dnsMapped}</tspan>" },
                        { "label-C", $"Public IP" },
                        { "label-E", $"{rncIp}" }
                    };

                    // Adapter IPs breakdown with line wrapping
                    string multilineAdp = "";
                    // We explicitly pass the adapterIPs we calculated earlier
                    string[] ips = adapterIPs.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    // Lets the first tspan sit on the text element's own baseline; each later
                    // tspan carries dy="1.2em" and drops one line below the one before.
                    bool first = true;

                    // The list is split on commas with empty entries removed, so "None" or
                    // "Unknown" becomes a single line and an empty list adds no tspan.
                    foreach(var ipStr in ips)
                    {
                        // Trimming removes the space that follows each comma in the ", " separator
                        // used by GetAllAdapterIPs.
                        string cleanIp = ipStr.Trim();
                        // Longer entries are cut at a fixed 24 characters: a 30-character entry
                        // becomes a 24-character line followed by a 6-character line.
                        if (cleanIp.Length > 24)
                        {
                            // split the word across the vertical line
                            multilineAdp += $"<tspan x=\"-100\" {(!first ? "dy=\"1.2em\"" : "")}>{cleanIp.Substring(0, 24)}</tspan>";
                            // Set between the two parts so that the second part always gets its
                            // own dy and never overlaps the first.
                            first = false;
                            // Always moves down one line, even when the entry is the first in the
                            // list, because it continues the entry started on the line above.
                            multilineAdp += $"<tspan x=\"-100\" dy=\"1.2em\">{cleanIp.Substring(24)}</tspan>";
                        }
                        else
                        {
                            // All lines share x="-100", so wrapped entries stay left-aligned under
                            // each other.
                            multilineAdp += $"<tspan x=\"-100\" {(!first ? "dy=\"1.2em\"" : "")}>{cleanIp}</tspan>";
                            // After the first entry has been written, every later entry is pushed
                            // one line down.
                            first = false;
                        }
                    }
                    
                    // Added after the loop because its text depends on the whole adapter list; the
                    // other labels were fixed when the dictionary was created.
                    textUpdates.Add("label-D", multilineAdp);

                    // Each label id is matched with its exact quoted value, in the same way as the
                    // node groups, so label-A never matches a longer id that starts with the same
                    // text.
                    foreach(var kvp in textUpdates) {
                        // Match the element, keep opening tag and ALL attributes intact, remove display:none, replace content, keep closing tag
                        string textPattern = @"(?s)(<text[^>]*?id=""" + kvp.Key + @"""[^>]*>)(.*?)(</text>)";
                        // Replaces only the text between the opening tag and the first </text>,
                        // keeping the element's position and other attributes.
                        mapSvgContent = Regex.Replace(mapSvgContent, textPattern, m => {
                            // Removes the whole style attribute whenever it contains display:none,
                            // so labels hidden in the source file become visible. Any other
                            // declarations in that attribute are lost with it.
                            string openingTag = Regex.Replace(m.Groups[1].Value, @"style=""[^""]*display:\s*none;?[^""]*""", "");
                            // The value is inserted as markup rather than plain text, which is
                            // what lets label-A and label-D carry tspan elements.
                            return openingTag + kvp.Value + m.Groups[3].Value;
                        });
                    }
                }
            } catch {
                // Silently fallback to empty if parsing fails
            }

            // The template is a verbatim interpolated string. Literal braces in the CSS and
            // JavaScript are written as {{ }} and literal quotes as "", so edits to the scripts
            // must keep that doubling. The public IP field starts empty and is filled on the
            // client by refreshComputerSection, which also writes the address into the map's
            // label-C. The blocked-resource script wraps fetch and XMLHttpRequest before that call
            // runs, so a failed public-IP request is listed as blocked.
            return
$@"<h1>
    <div class=""page-icon"" style=""width: 32px; height: 32px; background-color: currentColor; mask-image: url('/resources/icons8-icons-original/icons8-computer.svg'); mask-repeat: no-repeat; mask-position: center; mask-size: contain; display: inline-block; flex-shrink: 0;""></div>
    This PC
</h1>

<h2>VPN status</h2>
<div class=""settings-group"">
    <div class=""card"" style=""display:flex; align-items:center; gap:20px; background:linear-gradient(to left, #00b0f0, var(--text-reverse)); min-height: 101px;"">
        <img style=""height: 32px;"" alt=""Remote Network Connection"" src=""data:image/svg+xml;base64,PD94bWwgdmVyc2lvbj0iMS4wIiBlbmNvZGluZz0iVVRGLTgiIHN0YW5kYWxvbmU9Im5vIj8+CjwhLS0gUmVtb3RlIE5ldHdvcmsgQ29ubmVjdGlvbiAoaHR0cHM6Ly9ybmMuc2VydmljZXMvKSAtLT4KPHN2ZwogICB4bWxuczpkYz0iaHR0cDovL3B1cmwub3JnL2RjL2VsZW1lbnRzLzEuMS8iCiAgIHhtbG5zOmNjPSJodHRwOi8vY3JlYXRpdmVjb21tb25zLm9yZy9ucyMiCiAgIHhtbG5zOnJkZj0iaHR0cDovL3d3dy53My5vcmcvMTk5OS8wMi8yMi1yZGYtc3ludGF4LW5zIyIKICAgeG1sbnM6c3ZnPSJodHRwOi8vd3d3LnczLm9yZy8yMDAwL3N2ZyIKICAgeG1sbnM9Imh0dHA6Ly93d3cudzMub3JnLzIwMDAvc3ZnIgogICB3aWR0aD0iNDU3LjE2NzU0IgogICBoZWlnaHQ9IjQ1Ny40MjI2MSIKICAgdmlld0JveD0iMCAwIDQ1Ny4xNjc1NCA0NTcuNDIyNjEiIGlkPSJzdmczMzMyIgogICB2ZXJzaW9uPSIxLjEiPgogIDxkZWZzCiAgICAgaWQ9ImRlZnMzMzM0IiAvPgogIDxnCiAgICAgaWQ9ImxheWVyMSIKICAgICB0cmFuc2Zvcm09InRyYW5zbGF0ZSgxLjI3MDkwMDJlLTgsLTU5NC45Mzk2KSI+CiAgICA8cGF0aAogICAgICAgc3R5bGU9ImZpbGw6IzAwQjBGMCIKICAgICAgIGQ9Im0gMjEyLjM5NzE4LDEwNTAuOTkzNCBjIC0xMi42MDQ3MiwtMi44MTU4IC0yMS42OTk1NiwtNy4yOTM2IC0zMi42MTY2NCwtMTYuMDU4OSAtMTEuODAyMTEsLTkuNDc1OSAtMjEuODMyMTQsLTI1LjYzNzYgLTI1LjQ3NTQyLC00MS4wNDkzNSAtMi4xMzY0NSwtOS4wMzc2MiAtMi4xMjkxNiwtMjUuNzY0OTUgMC4wMTUyLC0zNC44OTI0MiAyLjE5NzgzLC05LjM1NTAzIDkuMzAxMDIsLTIzLjYwMDU4IDE1LjUwMjE1LC0zMS4wODk4IDUuNjY3MSwtNi44NDQyNSAxMy44ODgzNywtMTMuNjI1MDEgMjIuMDc0NjksLTE4LjIwNjc5IDE5LjAwNDc0LC0xMC42MzY3MSA0NC40NTk4MywtMTIuMTU1OTQgNjQuOTU2ODksLTMuODc2ODEgMzQuMDk5MiwxMy43NzMyOCA1My43NDM0Miw0OS45MDU0OCA0Ni40NjU2LDg1LjQ2NTU2IC0zLjI4OTI3LDE2LjA3MTcxIC05LjMyMzc5LDI3LjEwNDAxIC0yMS40ODQ2NSwzOS4yNzgyMSAtNy4zMzcwMiw3LjM0NTEgLTEwLjA1NTcxLDkuMzAyNiAtMTksMTMuNjgwMSAtNS43NDA4MSwyLjgwOTYgLTEzLjY3NjY3LDUuODE1MSAtMTYuNjM1MjUsNi42NzkgLTguNjYzOTUsMS44OTA2IC0yNC41MDQyNiwxLjkyNSAtMzIuODAyNTksMC4wNzEgeiBNIDY2LjA5MDAzNSw4OTkuNDYwODQgYyAtMjkuNjE2MTMsLTQuMDM1NDkgLTU0LjI5MDE5LC0yNC45MDY5IC02My4yMDk2OTAxLC01My40NjgxMSAtMy4xMzA2Nzk5NywtMTAuMDI0NzggLTMuODI1OTY5OTcsLTI3LjU4NzMzIC0xLjUwODc1LC0zOC4xMTAxIDUuMzMyMjUsLTI0LjIxNDQyIDIyLjQ4ODc4MDEsLTQ0Ljk2MjQ3IDQ0Ljg1NTg1MDEsLTU0LjI0NTg4IDguNzkwNTIsLTMuNjQ4NDkgMjAuNDkzNTgsLTYuMTQxNTEgMjguODc3NTcsLTYuMTUxNTcgMjAuODg0ODcsLTAuMDI1MSA0MC4wNTU3MzUsLTguMDU4MyA1NC43OTIxNjUsLTIyLjk1OTczIDE1LjAyOSwtMTUuMTk3MjcgMjAuNjkyNTgsLTI5LjM0ODYyIDIyLjg3MjcsLTU3LjE1MTEgMS42ODc2LC0yMS41MjE1MiA4LjA3MiwtMzUuOTkxOTMgMjIuMDQ0NSwtNDkuOTY0NDIgMjQuNTQxODEsLTI0LjU0MTgxIDYwLjkxOTMyLC0yOS40NTQ4OSA5MS43NjU5MiwtMTIuMzkzNzQgMTAuMDE1NTgsNS41Mzk1OCAyMy42ODcxLDE5LjY2OTUzIDI5LjAwMzk5LDI5Ljk3NjU0IDYuODY0MzksMTMuMzA2ODkgOC43Njg0NCwyMC45OTQ3IDguNzkyMzIsMzUuNSAwLjAxMjQsNy41NTUzNSAtMC41MzcwMiwxNC42NzU0MyAtMS4zODkwMiwxNy45OTk0NiAtNS44MjkwOCwyMi43NDIwMSAtMjAuMzA1NzEsNDAuNzk2MDUgLTQwLjg1NTQsNTAuOTUxNDEgLTkuOTU2MDYsNC45MjAxNCAtMTguNjc5MjUsNy4wMzQwOCAtMzMuMTY5NzcsOC4wMzgyIC0xNi4wNTkxMSwxLjExMjgyIC0yNS41MTMwMywzLjUzMTcgLTM2LjQ2Mjc1LDkuMzI5MzYgLTE0LjUxMTY1LDcuNjgzNjMgLTI5LjIxMjk3LDI0LjAwNjMzIC0zNC42MDczNywzOC40MjQxNyAtMy4yMzE0NSw4LjYzNjgxIC00LjczNTM2LDE2LjUwNzUzIC01Ljg4NzAzLDMwLjgwOTY4IC0xLjU4OTksMTkuNzQ0NDQgLTYuMTA2NDUsMzEuOTc3NSAtMTYuODU5ODUsNDUuNjY0ODYgLTE1LjYzNzIzLDE5LjkwMzY5IC00My43NDU5NjUsMzEuMTk5NjIgLTY5LjA1NTM4NSwyNy43NTA5NyB6IG0gMzA1LjgwNzE0NSwwLjAyMzcgYyAtOS4wMjY2OSwtMS4xMzkzIC0yMS4yODcwNywtNS4yMzk0MiAtMjksLTkuNjk4MTkgLTkuNzg3MDEsLTUuNjU3NzggLTIzLjUyNTE2LC0xOS45Mjg1NiAtMjguODE1NywtMjkuNzkzNTkgLTIyLjI5NzA3LC00Mi42NTc3NiAtMi4wNDgzNiwtOTMuMDExMyA0My42ODE1NywtMTA4LjYyNTMgOC43NDAzNCwtMi45ODQzIDEwLjUzOTUzLC0zLjI0ODI5IDIyLjUsLTMuMzAxNDUgMTUuNTM1MzEsLTAuMDY5IDIxLjc2MjcxLDEuMzUwMDMgMzUuNSw4LjA4OTYgOC4xMzQ4OCwzLjk5MTAxIDEwLjg3MzI5LDYuMDM4NTQgMTkuMDU2ODQsMTQuMjQ4OTUgOC4xMzE4OCw4LjE1ODU3IDEwLjI1MjgyLDExLjAwNDY4IDE0LjIyNDY0LDE5LjA4ODIgNi4yNDUwNCwxMi43MTAwNCA4LjA2NTEzLDIwLjY4NjQyIDcuOTg2NDcsMzUgLTAuMDUxNiw5LjM4OTQyIC0wLjU1MDE4LDEzLjE1MTc2IC0yLjcxNjYyLDIwLjUgLTEwLjU3OTIxLDM1Ljg4MzAyIC00NS43OTc3Niw1OS4xMzA2NCAtODIuNTUxMzMsNTQuNDkxNzggeiIKICAgICAgIGlkPSJwYXRoMzM5NSIvPgogIDwvZz4KPC9zdmc+Cg=="" />
        <div>
            <h2 style=""margin: 0px;"">{computerName}</h2>
            <p style=""margin: 0px;"">Connected to Remote Network Connection server</p>
        </div>
    </div>
</div>

<h2 id=""adblockSectionTitle"" style=""display:none;"">Resource blocked</h2>
<div id=""adblockSection"" class=""settings-group"" style=""display:none;"">
    <div class=""card"">
        <div id=""adblockStatus"" style=""display:flex; align-items:center; gap:10px; margin-bottom:4px;"">
            <div style=""width: 20px; height: 20px; background-color: #f0a500; mask-image: url('/resources/icons8-icons-original/icons8-information.svg'); mask-repeat: no-repeat; mask-position: center; mask-size: contain; display: inline-block; flex-shrink: 0;""></div>
            <span class=""text1"" id=""adblockSummary"" style=""color: #f0a500;""></span>
        </div>
        <div id=""adblockMessage"" style=""margin-bottom:16px; padding:12px; border-radius:var(--radius); background:rgba(240,165,0,0.08); border:1px solid rgba(240,165,0,0.25);"">
            <span class=""text2-sub"" style=""color:#f0a500;"">For full functionality, please disable your resource blocker or whitelist the resources listed below. The app may not function properly while these resources are blocked. We do not guarantee the correct operation of the app and accept no liability for any errors, malfunctions, or other issues resulting from the blocking of these resources.</span>
        </div>
        <div id=""adblockResults"" style=""display:grid; grid-template-columns: repeat(auto-fit, minmax(280px, 1fr)); gap:12px;"">
        </div>
    </div>
</div>

<script>
    // --- Dynamic ad blocker detection ---
    // Intercepts real blocked resources (scripts, stylesheets, images, fetch, XHR)
    // instead of testing a fixed list. Only blocked items appear in the UI.
    (function() {{
        const blockedResources = [];
        const seenUrls = new Set();
        let uiUpdateScheduled = false;

        function addBlocked(url, type) {{
            if (!url || url.startsWith('data:') || url.startsWith('blob:') || seenUrls.has(url)) return;
            

            // Workaround
            // Ignore specific false positives (e.g., SignalR connection refused or server info endpoints)
            if (url.includes('webrtcHub/negotiate') || 
                url.includes('/api/serverinfo/clientip') || 
                url.includes('/api/serverinfo/ip') || 
                url.includes('/api/serverinfo/geo') ||
                url.includes('/api/ticket-id')) {{
                return;
            }}

            seenUrls.add(url);
            const filename = decodeURIComponent(url.split('/').pop().split('?')[0].split('#')[0]) || url;
            const typeMap = {{ script: 'Script', link: 'Stylesheet', img: 'Image', fetch: 'Fetch', xhr: 'XHR' }};
            blockedResources.push({{ url, filename, type: typeMap[type] || type }});
            scheduleUIUpdate();
        }}

        function scheduleUIUpdate() {{
            if (uiUpdateScheduled) return;
            uiUpdateScheduled = true;
            requestAnimationFrame(() => {{ uiUpdateScheduled = false; updateAdBlockUI(); }});
        }}

        function updateAdBlockUI() {{
            const sectionEl = document.getElementById('adblockSection');
            const titleEl = document.getElementById('adblockSectionTitle');
            const summaryEl = document.getElementById('adblockSummary');
            const resultsEl = document.getElementById('adblockResults');
            if (!sectionEl || !titleEl || !summaryEl || !resultsEl) return;

            const count = blockedResources.length;

            if (count === 0) {{
                sectionEl.style.display = 'none';
                titleEl.style.display = 'none';
                return;
            }}

            sectionEl.style.display = '';
            titleEl.style.display = '';
            summaryEl.textContent = count + ' resource' + (count > 1 ? 's' : '') + ' blocked';

            resultsEl.innerHTML = '';
            blockedResources.forEach(r => {{
                const item = document.createElement('div');
                item.style.cssText = 'display:flex; align-items:flex-start; gap:10px; padding:10px; border-radius:var(--radius); border:1px solid var(--border);';

                const dot = document.createElement('div');
                dot.style.cssText = 'width:8px; height:8px; border-radius:50%; margin-top:5px; flex-shrink:0; background-color:#f0a500;';

                const info = document.createElement('div');
                info.style.cssText = 'display:flex; flex-direction:column; gap:2px; min-width:0;';

                const nameRow = document.createElement('div');
                nameRow.style.cssText = 'display:flex; align-items:center; gap:8px;';

                const nameEl = document.createElement('span');
                nameEl.className = 'text1';
                nameEl.textContent = r.filename;

                const badge = document.createElement('span');
                badge.className = 'text2-sub';
                badge.style.cssText = 'padding:1px 6px; border-radius:4px; border:1px solid var(--border); font-size:10px;';
                badge.textContent = r.type;

                nameRow.appendChild(nameEl);
                nameRow.appendChild(badge);

                const statusText = document.createElement('div');
                statusText.className = 'text2-sub';
                statusText.style.color = '#f0a500';
                statusText.textContent = 'Blocked — allow this resource for full functionality';

                const urlEl = document.createElement('div');
                urlEl.className = 'text2-sub';
                urlEl.style.cssText = 'word-break:break-all; opacity:0.7; font-size:10px; user-select: all !important;';
                urlEl.textContent = r.url;

                info.appendChild(nameRow);
                info.appendChild(statusText);
                info.appendChild(urlEl);

                item.appendChild(dot);
                item.appendChild(info);
                resultsEl.appendChild(item);
            }});
        }}

        // 1. Capture resource load errors (script, link, img)
        document.addEventListener('error', function(e) {{
            const el = e.target;
            if (el && (el.tagName === 'SCRIPT' || el.tagName === 'LINK' || el.tagName === 'IMG')) {{
                const url = el.src || el.href;
                if (url) addBlocked(url, el.tagName.toLowerCase());
            }}
        }}, true);

        // 2. Intercept fetch
        const originalFetch = window.fetch;
        window.fetch = function(...args) {{
            const url = (typeof args[0] === 'string') ? args[0] : (args[0]?.url || '');
            return originalFetch.apply(this, args).catch(err => {{
                addBlocked(url, 'fetch');
                throw err;
            }});
        }};

        // 3. Intercept XMLHttpRequest
        const origXHROpen = XMLHttpRequest.prototype.open;
        XMLHttpRequest.prototype.open = function(method, url, ...rest) {{
            this.__adblockUrl = url;
            return origXHROpen.call(this, method, url, ...rest);
        }};
        const origXHRSend = XMLHttpRequest.prototype.send;
        XMLHttpRequest.prototype.send = function(...args) {{
            this.addEventListener('error', function() {{
                addBlocked(this.__adblockUrl, 'xhr');
            }});
            return origXHRSend.apply(this, args);
        }};

        // 4. Initial UI render after DOM ready
        if (document.readyState === 'loading') {{
            document.addEventListener('DOMContentLoaded', updateAdBlockUI);
        }} else {{
            updateAdBlockUI();
        }}
    }})();
</script>

<h2 id=""network-map"">Network map</h2>
<div class=""settings-group"">
    <div class=""card"" id=""network-map-container"" style=""display:flex; justify-content:center;"">
        {mapSvgContent}
    </div>
    <script>
        document.querySelectorAll('#network-map-container svg *').forEach(el => {{
            if (el.style.strokeWidth === ""3"" || el.getAttribute(""stroke-width"") === ""3"") {{
                el.style.strokeWidth = ""2"";
                if (el.hasAttribute(""stroke-width"")) {{
                    el.setAttribute(""stroke-width"", ""2"");
                }}
            }}
        }});
    </script>
</div>



<h2>System details</h2>
<div class=""settings-group"">
    <div id=""sys-details-card"" class=""card"" onclick=""toggleProcessInfo()"" style=""position:relative; padding-bottom: 50px; cursor: pointer; transition: transform 0.1s, background 0.2s, border 0.2s;""> 
        <div style=""display:grid; grid-template-columns: repeat(auto-fit, minmax(200px, 1fr)); gap:24px;"">
            <div>
                <div class=""text2-sub"">Operating system</div>
                <div class=""text1"">{osDescription}</div>
            </div>
            <div>
                <div class=""text2-sub"">Architecture</div>
                <div class=""text1"">{archString.ToLower()}</div>
            </div>
            <div>
                <div class=""text2-sub"">Local IP address</div>
                <div class=""text1"">{localIp}</div>
            </div>
            <div>
                <div class=""text2-sub"">Remote Network Connection IP address</div>
                <div class=""text1"">{rncIp}</div>
            </div>
            <div>
                <div class=""text2-sub"">Public IP address</div>
                <div class=""text1"" id=""lblUserIp"" onclick=""event.stopPropagation(); var m = document.getElementById('map'); if(m) {{ m.scrollIntoView({{ behavior: 'smooth', block: 'start' }}); if(typeof updateActiveNav === 'function') updateActiveNav('map'); }}"" style=""cursor: pointer; transition: color 0.1s;"" onmouseover=""this.style.color='var(--accent)'"" onmouseout=""this.style.color=''""></div>
            </div>
            <div>
                <div class=""text2-sub"">Adapter IP address</div>
                <div class=""text1"">{adapterIPs}</div>
            </div>
            <div>
                <div class=""text2-sub"">Environment</div>
                <div class=""text1"">{envDisplay}</div>
            </div>
        </div>
    </div>
</div>

<script>
    // Global function to toggle the Process Info section and update the visual state of the card
    window.toggleProcessInfo = function() {{
        const section = document.getElementById('processinfo');
        const navBtn = document.getElementById('nav-process-info');
        const card = document.getElementById('sys-details-card');
        
        if(!section || !navBtn || !card) return;

        // Check if currently visible
        const isVisible = section.style.display !== 'none';

        if (isVisible) {{
            // Hide (Deselect)
            section.style.display = 'none';
            
            navBtn.classList.remove('visible-item');
            navBtn.classList.add('hidden-item');
            
            card.classList.remove('selected');
            
            // Reset styling (generic fallback if class isn't enough)
            card.style.borderColor = '';
            card.style.backgroundColor = '';
        }} else {{
            // Show (Select) but DO NOT scroll automatically
            section.style.display = 'block';
            
            navBtn.classList.remove('hidden-item');
            navBtn.classList.add('visible-item');
            
            card.classList.add('selected');
            
            // Force styling to match 'Member' selection exact look (defined in Layout.cs CSS)
            card.style.borderColor = '#00b0f0';
            card.style.backgroundColor = '#f0f7ff';
        }}
    }};

    // Function to refresh dynamic network/IP data (called on reconnection)
    window.refreshComputerSection = function() {{
        // Refresh network info
        if (typeof updateNetworkInfo === 'function') {{
            updateNetworkInfo();
        }}
        
        // Refresh adapter IPs via WebRTC
        if (typeof getAdapterIps === 'function') {{
            getAdapterIps();
        }}

        // Refresh User IP via external service
        const userIpLabel = document.getElementById('lblUserIp');
        const mapLabelC = document.getElementById('label-C');
        if (userIpLabel) {{
            fetch('https://api.ipify.org?format=json')
                .then(r => r.json())
                .then(data => {{ 
                    if (data.ip && userIpLabel.innerText !== data.ip) {{
                        userIpLabel.innerText = data.ip; 
                        if (mapLabelC) mapLabelC.textContent = data.ip;
                    }}
                }})
                .catch(() => {{ /* keep current value */ }});
        }}
    }};

    // Flowing network line animation
    async function startNetworkAnimation() {{
        const lineIds = [
            'line-AB-1', 'line-AB-2', 'line-AB-3', 'line-AB-4',
            'line-BC-1', 'line-BC-2', 'line-BC-3', 'line-BC-4',
            'line-CD-1', 'line-CD-2', 'line-CD-3', 'line-CD-4',
            'line-DE-1', 'line-DE-2', 'line-DE-3', 'line-DE-4',
            'line-EF-1', 'line-EF-2', 'line-EF-3', 'line-EF-4'
        ];
        const lines = lineIds.map(id => document.getElementById(id)).filter(el => el !== null);
        
        const sleep = ms => new Promise(r => setTimeout(r, ms));
        
        while (true) {{
            // Forward (színezés kékre)
            for (let i = 0; i < lines.length; i++) {{
                lines[i].style.transition = 'stroke 0.3s ease';
                lines[i].setAttribute('stroke', '#00b0f0');
                await sleep(800);
            }}
            
            // Várakozás 3 másodpercig
            await sleep(3000);
            
            // Backward (visszaszínezés szürkére)
            for (let i = lines.length - 1; i >= 0; i--) {{
                lines[i].style.transition = 'stroke 0.3s ease';
                lines[i].setAttribute('stroke', '#666666');
                await sleep(800);
            }}
            
            // Egy kis extra szünet mielőtt újraindul
            await sleep(1000);
        }}
    }}
    startNetworkAnimation();

    // Call once on load
    window.refreshComputerSection();
</script>";
        }

        /// <summary>
        /// Finds the source address the OS would pick for traffic to the configured server, without
        /// sending anything.
        /// </summary>
        private static string GetLocalIPAddress()
        {
            // Any failure returns "Unknown": a null or unresolvable server address, or a name with
            // no IPv4 address for this IPv4-only socket.
            try
            {
                // A datagram socket is used because connecting it only selects a route and local
                // address, with no handshake and no packet sent.
                using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP))
                {
                    // Read at call time, so a change to the server address shows up on the next
                    // page build.
                    string serverIp = Program.rncServerAddress;
                    // A host name is resolved inside Connect. The port only has to be valid for
                    // the connect call, because nothing is sent to it.
                    socket.Connect(serverIp, 65530);
                    // After the connect, the OS has bound the socket to the local address of the
                    // outgoing interface, which LocalEndPoint exposes.
                    var endPoint = socket.LocalEndPoint as IPEndPoint;
                    // "No Network" covers a local endpoint that is not an IP endpoint; normal
                    // failures are caught above and become "Unknown".
                    return endPoint?.Address.ToString() ?? "No Network";
                }
            }
            catch { return "Unknown"; }
        }

        /// <summary>
        /// Lists the IPv4 addresses of all adapters that are up and not loopback, joined with ", ".
        /// </summary>
        private static string GetAllAdapterIPs()
        {
            // Any exception while enumerating adapters returns "Unknown" instead of breaking the
            // page.
            try
            {
                var ips = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(ni => ni.OperationalStatus == OperationalStatus.Up 
                              && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .SelectMany(ni => ni.GetIPProperties().UnicastAddresses)
                    .Where(ua => ua.Address.AddressFamily == AddressFamily.InterNetwork)
                    .Select(ua => ua.Address.ToString())
                    .Distinct()
                    .ToList();

                return ips.Any() ? string.Join(", ", ips) : "None";
            }
            catch { return "Unknown"; }
        }
    }
}
