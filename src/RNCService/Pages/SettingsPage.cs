/*
 * Builds the Settings page as one HTML string from static rnc fields on Program, keeping no state
 * of its own. Each setting is HTML-encoded, and a null or empty one becomes "Not set". Two
 * optional fragments are built first: proxy detail rows when both proxy host and port are set, and
 * a group of system-tool buttons when the service runs on Windows. Everything is then spliced into
 * a single interpolated template. The returned markup carries its own script, which wires the
 * buttons to GET requests and handles revealing and copying the ticket ID.
 */
using System.Net;

namespace RNCService.Pages;

/// <summary>
/// Has no fields, and each call re-reads Program, so a page generated after those fields change
/// shows the new values.
/// </summary>
public static class SettingsPage
{
    /// <summary>
    /// Reads eight Program string fields: ticket ID, server address, server port, machine name,
    /// description, network passphrase, proxy host and proxy port. Every local below must be
    /// computed before the final template interpolates it. A new string is built on each call and
    /// nothing is cached.
    /// </summary>
    public static string Generate()
    {
        // Encoding matters because these values land both in element text and inside double-quoted
        // value attributes. A setting containing a quote or "<b>" is shown literally instead of
        // altering the markup. The ticket ID goes into a password input, so even the "Not set"
        // fallback is masked until the eye button toggles the type. The copy button copies the
        // input's value, so with no ticket ID it copies the text "Not set".
        var ticketId = string.IsNullOrEmpty(Program.rncTicketId) ? "Not set" : WebUtility.HtmlEncode(Program.rncTicketId);
        // The address and port are kept as strings and shown as they are; nothing here checks that
        // the port is numeric or in range.
        var serverAddress = string.IsNullOrEmpty(Program.rncServerAddress) ? "Not set" : WebUtility.HtmlEncode(Program.rncServerAddress);
        var serverPort = string.IsNullOrEmpty(Program.rncServerPort) ? "Not set" : WebUtility.HtmlEncode(Program.rncServerPort);
        // Shown under the label "Member hostname", taken from rncMachineName.
        var memberName = string.IsNullOrEmpty(Program.rncMachineName) ? "Not set" : WebUtility.HtmlEncode(Program.rncMachineName);
        // The description is optional, so "Not set" is an expected display rather than a sign of
        // missing configuration.
        var description = string.IsNullOrEmpty(Program.rncDescription) ? "Not set" : WebUtility.HtmlEncode(Program.rncDescription);
        // The passphrase counts as present only when non-empty; the same flag drives both the
        // displayed value and the input type below.
        var hasNetworkPassphrase = !string.IsNullOrEmpty(Program.rncNetworkPassphrase);
        var networkPassphrase = hasNetworkPassphrase ? WebUtility.HtmlEncode(Program.rncNetworkPassphrase) : "Not set";
        // A password-type input masks an existing passphrase on screen. The text type used for the
        // fallback keeps "Not set" readable, since a masked "Not set" would look like a real
        // secret. Unlike the ticket ID, this input has no toggle.
        var networkPassphraseInputType = hasNetworkPassphrase ? "password" : "text";
        // The mode defaults to automatic and becomes "Manual" only in the branch below.
        var proxySettingsMode = "Automatic detection";
        // Both parts are required. A host with an empty port, for example, still reports
        // "Automatic detection" and shows no proxy rows at all.
        var hasProxyHost = !string.IsNullOrEmpty(Program.rncHttpProxy) && !string.IsNullOrEmpty(Program.rncHttpProxyPort);
        if (hasProxyHost)
        {
            proxySettingsMode = "Manual";
        }
        // Stays empty unless a manual proxy is set. It is interpolated after the mode row inside
        // the proxy card. That mode row gets the no-border class exactly when this is empty, so
        // the last visible row of the card never draws a bottom border.
        var proxyRows = "";
        if (hasProxyHost)
        {
            // Five rows follow the mode row. Host and port are encoded again here from the raw
            // Program fields rather than reused from earlier locals. The last row carries
            // no-border because it closes the card.
            proxyRows = $@"    <div class=""settings-row"">
        <div class=""settings-label"">
            <div class=""settings-label-title"">Host</div>
            <div class=""settings-label-subtitle"">Proxy address</div>
        </div>
        <div class=""settings-value"">
            <div>{WebUtility.HtmlEncode(Program.rncHttpProxy)}</div>
        </div>
    </div>

    <div class=""settings-row"">
        <div class=""settings-label"">
            <div class=""settings-label-title"">Port</div>
            <div class=""settings-label-subtitle"">Proxy port</div>
        </div>
        <div class=""settings-value"">
            <div>{WebUtility.HtmlEncode(Program.rncHttpProxyPort)}</div>
        </div>
    </div>

    <div class=""settings-row"">
        <div class=""settings-label"">
            <div class=""settings-label-title"">Enable proxy authentication</div>
            <div class=""settings-label-subtitle"">Use authentication</div>
        </div>
        <div class=""settings-value"">
            <div></div>
        </div>
    </div>

    <div class=""settings-row"">
        <div class=""settings-label"">
            <div class=""settings-label-title"">Username</div>
            <div class=""settings-label-subtitle"">Proxy username</div>
        </div>
        <div class=""settings-value"">
            <div></div>
        </div>
    </div>

    <div class=""settings-row no-border"">
        <div class=""settings-label"">
            <div class=""settings-label-title"">Password</div>
            <div class=""settings-label-subtitle"">Proxy password</div>
        </div>
        <div class=""settings-value"">
            <div></div>
        </div>
    </div>";
        }

        // Stays empty off Windows, so the placeholder for it near the end of the template adds
        // nothing and the whole group is absent.
        var systemToolsGroup = "";

        // This runs on the machine hosting the service, not in the viewer's browser. A Windows
        // browser viewing a service hosted elsewhere therefore gets no tools group.
        if (OperatingSystem.IsWindows())
        {
            // The SVG is used as a CSS mask over a currentColor background, so the glyph takes the
            // button's text color (var(--text-secondary)) and follows theme variables. The same
            // markup is reused in every button of the group.
            var externalLinkIcon = "<div style=\"width: 12px; height: 12px; background-color: currentColor; mask-image: url('/resources/icons8-icons-original/icons8-external-link.svg'); mask-repeat: no-repeat; mask-position: center; mask-size: contain; display: inline-block; flex-shrink: 0;\"></div>";
            // A shared inline style for the eight tool buttons. It contains no double quotes, so
            // it can be placed directly inside the double-quoted style attribute.
            var sysBtnStyle = "cursor:pointer; padding:8px; border:none; background:transparent; color: var(--text-secondary); border-radius:4px; display:flex; align-items:center; justify-content:center; transition: background 0.2s;";

            // Eight rows, each with a button whose onclick calls runCommand with a fixed path
            // under /sys/. Only GET requests are sent and the response body is ignored, so
            // whatever a button achieves depends on how the service answers that path. The last
            // row has no-border to close the card.
            systemToolsGroup = $@"<div class=""settings-group"">
    <h2>Windows system tools</h2>
    <div class=""card"">
        <div class=""settings-row"">
            <div class=""settings-label"">
                <div class=""settings-label-title"">Adapter status</div>
                <div class=""settings-label-subtitle"">View Remote Network Connection adapter status</div>
            </div>
            <div class=""settings-value"">
                <button type=""button"" onclick=""runCommand('/sys/adapter-status')"" title=""Open Adapter status"" style=""{sysBtnStyle}"">
                    {externalLinkIcon}
                </button>
            </div>
        </div>

        <div class=""settings-row"">
            <div class=""settings-label"">
                <div class=""settings-label-title"">Network adapters</div>
                <div class=""settings-label-subtitle"">Open Control Panel</div>
            </div>
            <div class=""settings-value"">
                <button type=""button"" onclick=""runCommand('/sys/network-connections')"" title=""Open Network Connections"" style=""{sysBtnStyle}"">
                    {externalLinkIcon}
                </button>
            </div>
        </div>

        <div class=""settings-row"">
            <div class=""settings-label"">
                <div class=""settings-label-title"">Network status</div>
                <div class=""settings-label-subtitle"">Open Network status</div>
            </div>
            <div class=""settings-value"">
                <button type=""button"" onclick=""runCommand('/sys/net-status')"" title=""Open Network status"" style=""{sysBtnStyle}"">
                    {externalLinkIcon}
                </button>
            </div>
        </div>

        <div class=""settings-row"">
            <div class=""settings-label"">
                <div class=""settings-label-title"">Firewall</div>
                <div class=""settings-label-subtitle"">Open Windows Defender Firewall</div>
            </div>
            <div class=""settings-value"">
                <button type=""button"" onclick=""runCommand('/sys/firewall')"" title=""Open Firewall"" style=""{sysBtnStyle}"">
                    {externalLinkIcon}
                </button>
            </div>
        </div>

        <div class=""settings-row"">
            <div class=""settings-label"">
                <div class=""settings-label-title"">Windows security</div>
                <div class=""settings-label-subtitle"">Open Security overview</div>
            </div>
            <div class=""settings-value"">
                <button type=""button"" onclick=""runCommand('/sys/security')"" title=""Open Security"" style=""{sysBtnStyle}"">
                    {externalLinkIcon}
                </button>
            </div>
        </div>

        <div class=""settings-row"">
            <div class=""settings-label"">
                <div class=""settings-label-title"">Virus & Threat Protection</div>
                <div class=""settings-label-subtitle"">Open Defender Antivirus settings</div>
            </div>
            <div class=""settings-value"">
                <button type=""button"" onclick=""runCommand('/sys/virus')"" title=""Open Virus Protection"" style=""{sysBtnStyle}"">
                    {externalLinkIcon}
                </button>
            </div>
        </div>

        <div class=""settings-row"">
            <div class=""settings-label"">
                <div class=""settings-label-title"">Device health</div>
                <div class=""settings-label-subtitle"">Open Performance & Health</div>
            </div>
            <div class=""settings-value"">
                <button type=""button"" onclick=""runCommand('/sys/dev-health')"" title=""Open Device Health"" style=""{sysBtnStyle}"">
                    {externalLinkIcon}
                </button>
            </div>
        </div>

        <div class=""settings-row no-border"">
            <div class=""settings-label"">
                <div class=""settings-label-title"">About system</div>
                <div class=""settings-label-subtitle"">Open System specifications</div>
            </div>
            <div class=""settings-value"">
                <button type=""button"" onclick=""runCommand('/sys/about')"" title=""Open About system"" style=""{sysBtnStyle}"">
                    {externalLinkIcon}
                </button>
            </div>
        </div>
    </div>
</div>";
        }

        // In this verbatim interpolated string, "" yields one double quote and {{ }} yield literal
        // braces, so ${{response.status}} becomes a JavaScript template placeholder evaluated in
        // the browser. runCommand resolves the path against the page URL and fetches with cache
        // 'no-store', so repeated clicks reach the server; a non-2xx status or network error is
        // only logged. copyTicketId uses the Clipboard API when present. If that API is absent or
        // rejects, it briefly makes the input text, selects it, runs execCommand('copy'), restores
        // the type and clears the selection. Either path shows a check icon for 1500 ms.
        return $@"<script>
    window.runCommand = function(endpoint) {{
        fetch(new URL(endpoint, window.location.href), {{
            method: 'GET',
            cache: 'no-store'
        }}).then(response => {{
            if (!response.ok) {{
                throw new Error(`System command returned HTTP ${{response.status}}`);
            }}
        }}).catch(err => console.error(`Unable to run system command ${{endpoint}}:`, err));
    }}

    function toggleTicketIdVisibility() {{
        const input = document.getElementById('ticketIdValue');
        const icon = document.getElementById('ticketIdToggleIcon');
        if (!input || !icon) {{
            return;
        }}

        input.type = input.type === 'password' ? 'text' : 'password';
        const nowHidden = input.type === 'password';

        if (nowHidden) {{
            icon.innerHTML = '<div style=""width: 16px; height: 16px; background-color: currentColor; mask-image: url(/resources/icons8-icons-original/icons8-eye.svg); mask-repeat: no-repeat; mask-position: center; mask-size: contain; display: block; flex: none;""></div>';
        }} else {{
            icon.innerHTML = '<div style=""width: 16px; height: 16px; background-color: currentColor; mask-image: url(/resources/icons8-icons-original/icons8-invisible.svg); mask-repeat: no-repeat; mask-position: center; mask-size: contain; display: block; flex: none;""></div>';
        }}
    }}

    function copyTicketId() {{
        const input = document.getElementById('ticketIdValue');
        const icon = document.getElementById('ticketIdCopyIcon');
        if (!input) {{
            return;
        }}

        const value = input.value || '';
        if (!value) {{
            return;
        }}

        const showSuccess = () => {{
            if (!icon) {{
                return;
            }}

            const prev = icon.innerHTML;
            icon.innerHTML = '<div style=""width: 16px; height: 16px; background-color: currentColor; mask-image: url(/resources/icons8-icons-original/icons8-done.svg); mask-repeat: no-repeat; mask-position: center; mask-size: contain; display: block; flex: none;""></div>';
            
            setTimeout(() => {{
                icon.innerHTML = prev;
            }}, 1500);
        }};

        const fallbackCopy = () => {{
            const prevType = input.type;
            input.type = 'text';
            input.select();
            document.execCommand('copy');
            input.type = prevType;
            window.getSelection()?.removeAllRanges();
            showSuccess();
        }};

        if (navigator.clipboard && navigator.clipboard.writeText) {{
            navigator.clipboard.writeText(value).then(showSuccess).catch(fallbackCopy);
            return;
        }}

        fallbackCopy();
    }}
</script>

<h1>
    <div class=""page-icon"" style=""width: 32px; height: 32px; background-color: currentColor; mask-image: url('/resources/icons8-icons-original/icons8-gear.svg'); mask-repeat: no-repeat; mask-position: center; mask-size: contain; display: inline-block; flex-shrink: 0;""></div>
    Settings
</h1>

<div class=""settings-group"">
    <h2>Secure connection parameters</h2>
    <div class=""card"">
        <div class=""settings-row"">
            <div class=""settings-label"">
                <div class=""settings-label-title"">Ticket ID</div>
                <div class=""settings-label-subtitle"">This is the unique subscription identifier for the Remote Network Connection VPN</div>
            </div>
            <div class=""settings-value"">
                <div style=""display:flex; justify-content:flex-end; align-items:center; gap:8px;"">
                    <input id=""ticketIdValue"" type=""password"" value=""{ticketId}"" readonly style=""width:250px; padding:8px; border:none; text-align:end; pointer-events: none; background:transparent;"">
                    <button type=""button"" onclick=""toggleTicketIdVisibility()"" aria-label=""Toggle Ticket ID visibility"" style=""cursor:pointer; width:24px; height:24px; padding:0; border:none; background:transparent; display:flex; align-items:center; justify-content:center; color:var(--text-primary); overflow:hidden;"">
                        <span id=""ticketIdToggleIcon"" style=""display:flex; align-items:center; justify-content:center; width:16px; height:16px;"">
                            <div style=""width: 16px; height: 16px; background-color: currentColor; mask-image: url('/resources/icons8-icons-original/icons8-eye.svg'); mask-repeat: no-repeat; mask-position: center; mask-size: contain; display: block; flex: none;""></div>
                        </span>
                    </button>
                    <button type=""button"" onclick=""copyTicketId()"" aria-label=""Copy Ticket ID"" style=""cursor:pointer; width:24px; height:24px; padding:0; border:none; background:transparent; display:flex; align-items:center; justify-content:center; color:var(--text-primary); overflow:hidden;"">
                        <span id=""ticketIdCopyIcon"" style=""display:flex; align-items:center; justify-content:center; width:16px; height:16px;"">
                            <div style=""width: 16px; height: 16px; background-color: currentColor; mask-image: url('/resources/icons8-icons-original/icons8-clipboard.svg'); mask-repeat: no-repeat; mask-position: center; mask-size: contain; display: block; flex: none;""></div>
                        </span>
                    </button>
                </div>
            </div>
        </div>

        <div class=""settings-row"" style>
            <div class=""settings-label"" style=""padding-left: 24px;"">
                <div class=""settings-label-title"">Validity</div>
                <div class=""settings-label-subtitle"">Indicates the validity period of the subscription</div>
            </div>
            <div class=""settings-value"">
                <div>No expiration</div>
            </div>
        </div>

        <div class=""settings-row"">
            <div class=""settings-label"" style=""padding-left: 24px;"">
                <div class=""settings-label-title"">Data transfer</div>
                <div class=""settings-label-subtitle"">Indicates the amount of data transfer included in the subscription</div>
            </div>
            <div class=""settings-value"">
                <div>Unlimited data transfer</div>
            </div>
        </div>

        <div class=""settings-row"">
            <div class=""settings-label"" style=""padding-left: 24px;"">
                <div class=""settings-label-title"">Throughput control</div>
                <div class=""settings-label-subtitle"">Defines the maximum allowed network throughput for the subscription</div>
            </div>
            <div class=""settings-value"">
                <div>No bandwidth limitation, inbound or outbound</div>
            </div>
        </div>

        <div class=""settings-row"">
            <div class=""settings-label"">
                <div class=""settings-label-title"">Server address</div>
                <div class=""settings-label-subtitle"">Specifies the server address, provided as either an FQDN or an IP address</div>
            </div>
            <div class=""settings-value"">
                <div>{serverAddress}</div>
            </div>
        </div>

        <div class=""settings-row"">
            <div class=""settings-label"">
                <div class=""settings-label-title"">Port</div>
                <div class=""settings-label-subtitle"">Specifies the network TCP port used to connect to the server</div>
            </div>
            <div class=""settings-value"">
                <div>{serverPort}</div>
            </div>
        </div>

        <div class=""settings-row"">
            <div class=""settings-label"">
                <div class=""settings-label-title"">Member hostname</div>
                <div class=""settings-label-subtitle"">The hostname of the member machine</div>
            </div>
            <div class=""settings-value"">
                <div>{memberName}</div>
            </div>
        </div>

        <div class=""settings-row"">
            <div class=""settings-label"">
                <div class=""settings-label-title"">Description</div>
                <div class=""settings-label-subtitle"">Optional text used to describe the member or its role</div>
            </div>
            <div class=""settings-value"">
                <div>{description}</div>
            </div>
        </div>

        <div class=""settings-row no-border"">
            <div class=""settings-label"">
                <div class=""settings-label-title"">Network passphrase</div>
                <div class=""settings-label-subtitle"">An optional passphrase is used to encrypt packets for secure network transmission</div>
            </div>
            <div class=""settings-value"">
                <input style=""border: none; text-align: end; pointer-events: none;"" type=""{networkPassphraseInputType}"" value=""{networkPassphrase}"" readonly>
            </div>
        </div>

        <div style=""display:flex; flex-direction: column; justify-content:space-between; align-items:center; padding:12px 0; gap: 4px;"">
            <div style=""font-size:12px; color:var(--text-secondary);"">Specify a Network passphrase to make an enhanced security on the communication channel. Using a standards-based, symmetric-key encryption, it encrypts and decrypts the network traffic, resulting in real point-to-point encrypted communication. Please pay special attention to set the same Network passphrase in all virtual network members configuration, because the different Network passphrase settings do not allow the proper operation.</div>
        </div>
    </div>
</div>

<div class=""settings-group"">
    <h2>Proxy settings</h2>
    <div class=""card"">
        <div class=""settings-row {(hasProxyHost ? "" : "no-border")}"">
            <div class=""settings-label"">
                <div class=""settings-label-title"">Proxy settings</div>
                <div class=""settings-label-subtitle"">The address and parameters of the proxy server used for network connections</div>
            </div>
            <div class=""settings-value"">
                <input type=""text"" value=""{proxySettingsMode}"" readonly style=""width:250px; padding:8px; border: none; pointer-events: none;"">
            </div>
        </div>

        {proxyRows}
    </div>
</div>

{systemToolsGroup}

<p>Remote Network Connection use 10.238.0.0/16 IPv4 addresses as VPN address as an unique IP address to each Remote Network Connection Adapter in the range of 10.238.0.0/16 subnet.<br><br>
Remote Network Connection uses the following default connection rules:
<ul>
    <li>Inbound rule: Allow traffic from 10.238.0.0/16 subnet</li>
    <li>Outbound rule: Allow traffic to 10.238.0.0/16 subnet</li>
</ul>
<br><p>To modify default inbound or outbound firewall rules with more precision &ndash; by program, protocol and ports, or scope &ndash; use the local firewall configuration.</p>
";
    }
}
