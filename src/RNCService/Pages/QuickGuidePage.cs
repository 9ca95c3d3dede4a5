/*
 * Returns a fixed HTML fragment for a quick-guide page: a status card for the selected member,
 * five cards that each hold a command text span and a Copy button, and the styles and clipboard
 * script those cards use. The C# side adds no data. The member name, address, note and command
 * texts start as placeholders under ids such as qg-target-name and cmd-ssh, so whatever fills them
 * must use those ids. Each Copy button reads its span's text when clicked, so it copies whatever
 * the span holds at that moment.
 */
namespace RNCService.Pages
{
    /// <summary>
    /// Holds no state; the single method returns the same string on every call, so the fragment can
    /// be produced any number of times.
    /// </summary>
    public static class QuickGuidePage
    {
        /// <summary>
        /// The page is a verbatim string, where each doubled quote yields one quote in the output.
        /// Because the string is not interpolated, CSS and script braces stay single. Each button's
        /// onclick passes the id of the span beside it, so renaming an id means changing both
        /// places. The guide grid fits as many columns of at least 450px as the width allows and
        /// drops to one column at 768px or narrower.
        /// </summary>
        public static string Generate()
        {
            // copyToClipboard is attached to window inside a DOMContentLoaded handler, so the
            // inline onclick attributes can call it only after that event. It tries
            // navigator.clipboard.writeText first. If that API is missing or its promise rejects,
            // it copies through an off-screen fixed textarea with document.execCommand('copy') and
            // removes the textarea right after. fallbackCopyText is declared after its first use
            // but is hoisted within the function. On success the button reads 'Copied' for 2000 ms
            // and then goes back to 'Copy'; a failure is only logged to the console.
            return @"<style>
    /* Status card for the selected network member */
    .target-status-card {
        background: linear-gradient(to right, var(--card-bg), var(--bg-color));
        border: 1px solid var(--border); 
        border-radius: 8px;
        padding: 20px;
        display: flex;
        flex-direction: column;
        justify-content: center;
    }

    .target-label {
        font-size: 12px;
        color: var(--text-secondary);
        margin-bottom: 5px;
    }

    .target-value {
        font-size: 14px;
        font-weight: 500;
        color: var(--text-primary);
    }

    .target-ip {
        color: var(--text-primary);
        font-size: 12px;
        margin-top: 2px;
    }

    /* Container for the command code blocks */
    .cmd-card {
        background: var(--card-bg);
        border: 1px solid var(--border);
        border-radius: 8px;
        padding: 16px;
        margin-bottom: 16px;
        transition: transform 0.2s, box-shadow 0.2s;
    }

    .cmd-card:hover {
        box-shadow: 0 4px 12px rgba(0,0,0,0.05);
        border-color: #d0d0d0;
    }

    .cmd-header {
        font-size: 14px;
        color: var(--text-primary);
        margin-bottom: 10px;
        display: flex;
        align-items: center;
        gap: 8px;
        fill: var(--text-primary);
    }

    /* Dark terminal-like style for the command text */
    .cmd-box {
        background-color: #1e1e1e;
        border: 1px solid #333;
        border-radius: 6px;
        padding: 10px 14px;
        display: flex;
        align-items: center;
        justify-content: space-between;
        gap: 12px;
    }

    .cmd-text {
        font-size: 12px;
        color: #d4d4d4;
        overflow-x: auto;
        white-space: nowrap;
        scrollbar-width: none;
    }
    
    .cmd-text::-webkit-scrollbar {
        display: none;
    }

    /* Modern Copy button styling */
    .btn-copy {
        background-color: transparent;
        color: rgba(255, 255, 255, 0.7);
        border: 1px solid rgba(255, 255, 255, 0.2);
        border-radius: 4px;
        padding: 6px 6px;
        font-size: 10px;
        font-weight: 500;
        cursor: pointer;
        transition: all 0.2s ease;
        white-space: nowrap;
        min-width: 85px; 
        text-align: center;
        display: flex;
        align-items: center;
        justify-content: center;
        gap: 6px;
        font-family: 'Segoe UI Variable', 'Segoe UI', system-ui, sans-serif;
    }

    .btn-copy:hover {
        background-color: rgba(255, 255, 255, 0.1);
        color: #fff;
        border-color: rgba(255, 255, 255, 0.5);
    }

    /* .btn-copy.copied section removed to prevent style changes */

    /* Layout grid for larger screens */
    .guide-grid {
        display: grid;
        grid-template-columns: repeat(auto-fit, minmax(450px, 1fr));
        gap: 20px;
    }

    @media (max-width: 768px) {
        .guide-grid {
            grid-template-columns: 1fr;
        }
    }
</style>

<h1>
    <div class=""page-icon"" style=""width: 32px; height: 32px; background-color: currentColor; mask-image: url('/resources/icons8-icons-original/icons8-user-manual.svg'); mask-repeat: no-repeat; mask-position: center; mask-size: contain; display: inline-block; flex-shrink: 0;""></div>
    Quick guide
</h1>

<div class=""settings-group"">
    <div class=""card target-status-card"">
        <div class=""target-label"">Selected member</div>
        <div class=""target-value"" id=""qg-target-name"">Select a member</div>
        <div class=""target-ip"" id=""qg-target-ip"">...</div>
        <div class=""target-ip"" id=""qg-target-note""> </div>
    </div>
</div>

<div class=""settings-group guide-grid"">
    
    <div class=""cmd-card"">
        <div class=""cmd-header"">
            <div style=""width: 18px; height: 18px; background-color: currentColor; mask-image: url('/resources/icons8-icons-original/icons8-console.svg'); mask-repeat: no-repeat; mask-position: center; mask-size: contain; display: inline-block; flex-shrink: 0; margin-right: 4px; vertical-align: middle;""></div>            
            SSH connection &ndash; secure command-line access to a remote system
        </div>
        <div class=""cmd-box"">
            <span id=""cmd-ssh"" class=""cmd-text"">Select a member first</span>
            <button class=""btn-copy"" onclick=""copyToClipboard('cmd-ssh', this)"">Copy</button>
        </div>
    </div>

    <div class=""cmd-card"">
        <div class=""cmd-header"">
            <div style=""width: 18px; height: 18px; background-color: currentColor; mask-image: url('/resources/icons8-icons-original/icons8-rdp-connection.svg'); mask-repeat: no-repeat; mask-position: center; mask-size: contain; display: inline-block; flex-shrink: 0; margin-right: 4px; vertical-align: middle;""></div>
            Remote Desktop connection &ndash; graphical remote desktop access to a Windows system
        </div>
        <div class=""cmd-box"">
            <span id=""cmd-remote-desktop"" class=""cmd-text"">-</span>
            <button class=""btn-copy"" onclick=""copyToClipboard('cmd-remote-desktop', this)"">Copy</button>
        </div>
    </div>

    <div class=""cmd-card"">
        <div class=""cmd-header"">
            <div style=""width: 18px; height: 18px; background-color: currentColor; mask-image: url('/resources/icons8-icons-original/icons8-forward-all.svg'); mask-repeat: no-repeat; mask-position: center; mask-size: contain; display: inline-block; flex-shrink: 0; margin-right: 4px; vertical-align: middle;""></div>
            Port forwarding &ndash; forward remote port 80 to local port 8080
        </div>
        <div class=""cmd-box"">
            <span id=""cmd-port"" class=""cmd-text"">-</span>
            <button class=""btn-copy"" onclick=""copyToClipboard('cmd-port', this)"">Copy</button>
        </div>
    </div>

    <div class=""cmd-card"">
        <div class=""cmd-header"">
            <div style=""width: 18px; height: 18px; background-color: currentColor; mask-image: url('/resources/icons8-icons-original/icons8-path-steps.svg'); mask-repeat: no-repeat; mask-position: center; mask-size: contain; display: inline-block; flex-shrink: 0; margin-right: 4px; vertical-align: middle;""></div>
            Route command &ndash; determine the target IP address via network routing
        </div>
        <div class=""cmd-box"">
            <span id=""cmd-route-win"" class=""cmd-text"">-</span>
            <button class=""btn-copy"" onclick=""copyToClipboard('cmd-route-win', this)"">Copy</button>
        </div>
    </div>

    <div class=""cmd-card"">
        <div class=""cmd-header"">
            <div style=""width: 18px; height: 18px; background-color: currentColor; mask-image: url('/resources/icons8-icons-original/icons8-pulse.svg'); mask-repeat: no-repeat; mask-position: center; mask-size: contain; display: inline-block; flex-shrink: 0; margin-right: 4px; vertical-align: middle;""></div>
            Connectivity test &ndash; test network connectivity and reachability
        </div>
        <div class=""cmd-box"">
            <span id=""cmd-ping"" class=""cmd-text"">-</span>
            <button class=""btn-copy"" onclick=""copyToClipboard('cmd-ping', this)"">Copy</button>
        </div>
    </div>

</div>

<script>
    // Várj a DOM teljes betöltésére
    document.addEventListener('DOMContentLoaded', function() {
        window.copyToClipboard = function(elementId, btnElement) {
            var text = document.getElementById(elementId).textContent;
            
            function updateButtonSuccess() {
                var originalText = ""Copy""; 
                
                // Csak a szöveg változik, nincs extra HTML vagy stílusosztály
                btnElement.textContent = ""Copied"";
                
                setTimeout(function() {
                    btnElement.textContent = originalText;
                }, 2000);
            }

            if (navigator.clipboard && navigator.clipboard.writeText) {
                navigator.clipboard.writeText(text)
                    .then(updateButtonSuccess)
                    .catch(function(err) {
                        console.error('Async Copy Failed: ', err);
                        fallbackCopyText(text); 
                    });
            } else {
                fallbackCopyText(text);
            }

            function fallbackCopyText(textToCopy) {
                try {
                    var textArea = document.createElement(""textarea"");
                    textArea.value = textToCopy;
                    
                    textArea.style.position = ""fixed"";
                    textArea.style.left = ""-9999px"";
                    textArea.style.top = ""0"";
                    
                    document.body.appendChild(textArea);
                    textArea.focus();
                    textArea.select();
                    
                    var successful = document.execCommand('copy');
                    document.body.removeChild(textArea);
                    
                    if (successful) {
                        updateButtonSuccess();
                    } else {
                        console.error('Fallback Copy Failed');
                    }
                } catch (err) {
                    console.error('Fallback Error: ', err);
                }
            }
        };
    });
</script>";
        }
    }
}
