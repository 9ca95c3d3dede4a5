using System.Net;
using System.Text.Json;

namespace RNCService.Pages;

/// <summary>
/// Builds the network center page from Program.actualTargetlist: a status card with the member
/// count and one card per member. Clicking a member card fills and shows the quick guide section.
/// </summary>
public static class MembersPage
{
    /// <summary>
    /// Every member value is HTML-encoded before it is placed in the markup, because the list comes
    /// from the server. The quick guide is filled by script through textContent.
    /// </summary>
    public static string Generate()
    {
        // ParseTargetList returns anonymous objects, so they are read back as JSON properties.
        var targets = JsonSerializer.SerializeToElement(WebServerManager.ParseTargetList(Program.actualTargetlist ?? ""));
        var count = targets.GetArrayLength();

        var status = count > 0 ? "Connected" : "Not connected";
        var countText = count == 1 ? "1 member" : $"{count} members";

        var cards = "";
        foreach (var target in targets.EnumerateArray())
        {
            var id = WebUtility.HtmlEncode(target.GetProperty("id").GetString() ?? "");
            var ip = WebUtility.HtmlEncode(target.GetProperty("ip").GetString() ?? "");
            var role = WebUtility.HtmlEncode(target.GetProperty("role").GetString() ?? "");
            var version = WebUtility.HtmlEncode(target.GetProperty("version").GetString() ?? "");

            // The data-* attributes carry the values to selectMember; the quotes are doubled
            // because this is a verbatim string.
            cards += $@"
        <div class=""card"" data-id=""{id}"" data-ip=""{ip}"" data-role=""{role}"" data-version=""{version}"" onclick=""selectMember(this)"" style=""cursor: pointer;"">
            <div style=""display:grid; grid-template-columns: 1fr 1fr; gap:12px;"">
                <div>
                    <div class=""text2-sub"">Member ID</div>
                    <div class=""text1"">{id}</div>
                </div>
                <div>
                    <div class=""text2-sub"">IP address</div>
                    <div class=""text1"">{ip}</div>
                </div>
                <div>
                    <div class=""text2-sub"">Role</div>
                    <div class=""text1"">{role}</div>
                </div>
                <div>
                    <div class=""text2-sub"">Version</div>
                    <div class=""text1"">{version}</div>
                </div>
            </div>
        </div>";
        }

        // The member group is left out when there is no member.
        var memberGroup = count == 0 ? "" : $@"<div class=""settings-group"">
    <h2>Members</h2>
    <div id=""member-list"" style=""display:grid; grid-template-columns: repeat(auto-fit, minmax(260px, 1fr)); gap:16px;"">{cards}
    </div>
</div>";

        // A plain verbatim string, so the script braces are written singly. Clicking the selected
        // card again deselects it and hides the quick guide, like toggleProcessInfo in
        // MyComputerPage. The page does not scroll.
        var script = @"<script>
    window.selectMember = function(card) {
        const section = document.getElementById('quickguide');
        const navBtn = document.getElementById('nav-guide');
        const wasSelected = card.classList.contains('selected');

        document.querySelectorAll('#member-list .card').forEach(function(c) {
            c.classList.remove('selected');
        });

        if (wasSelected) {
            if (section) section.style.display = 'none';
            if (navBtn) {
                navBtn.classList.remove('visible-item');
                navBtn.classList.add('hidden-item');
            }
            return;
        }

        card.classList.add('selected');
        if (section) section.style.display = 'block';
        if (navBtn) {
            navBtn.classList.remove('hidden-item');
            navBtn.classList.add('visible-item');
        }

        const ip = card.dataset.ip;
        const texts = {
            'qg-target-name': card.dataset.id,
            'qg-target-ip': ip,
            'qg-target-note': card.dataset.role + ', version ' + card.dataset.version,
            'cmd-ssh': 'ssh ' + ip,
            'cmd-remote-desktop': 'mstsc /v:' + ip,
            'cmd-port': 'ssh -L 8080:localhost:80 ' + ip,
            'cmd-route-win': 'tracert -d ' + ip,
            'cmd-ping': 'ping ' + ip
        };
        Object.keys(texts).forEach(function(id) {
            const el = document.getElementById(id);
            if (el) el.textContent = texts[id];
        });
    };
</script>";

        return $@"{script}

<h1>
    <div class=""page-icon"" style=""width: 32px; height: 32px; background-color: currentColor; mask-image: url('/resources/icons8-icons-original/icons8-decentralized-network.svg'); mask-repeat: no-repeat; mask-position: center; mask-size: contain; display: inline-block; flex-shrink: 0;""></div>
    Network center
</h1>

<div class=""settings-group"">
    <h2>Connection status</h2>
    <div class=""card"">
        <div class=""text1"">{status}</div>
        <div class=""text2-sub"">{countText}</div>
    </div>
</div>

{memberGroup}";
    }
}
