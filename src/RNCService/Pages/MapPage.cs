namespace RNCService.Pages;

/// <summary>
/// Builds the geographical location page. The position comes from the browser's geolocation, not
/// from the service, so the markup is fixed and the script fills it in.
/// </summary>
public static class MapPage
{
    /// <summary>
    /// Returns the same text on every call. When the browser has no geolocation, or the user
    /// refuses it, the page shows "Location not available" and the map stays hidden.
    /// </summary>
    public static string Generate()
    {
        // A plain verbatim string, so quotes are doubled and script braces are written singly.
        // The map frame gets its address only after a position is known.
        return @"<h1>
    <div class=""page-icon"" style=""width: 32px; height: 32px; background-color: currentColor; mask-image: url('/resources/icons8-icons-original/icons8-map-pinpoint.svg'); mask-repeat: no-repeat; mask-position: center; mask-size: contain; display: inline-block; flex-shrink: 0;""></div>
    Geographical location
</h1>

<div class=""settings-group"">
    <h2>Current position</h2>
    <div class=""card"">
        <div style=""display:grid; grid-template-columns: repeat(auto-fit, minmax(200px, 1fr)); gap:24px;"">
            <div>
                <div class=""text2-sub"">Latitude</div>
                <div class=""text1"" id=""map-lat"">-</div>
            </div>
            <div>
                <div class=""text2-sub"">Longitude</div>
                <div class=""text1"" id=""map-lon"">-</div>
            </div>
        </div>
        <div class=""text2-sub"" id=""map-status"" style=""margin-top: 16px;"">Locating...</div>
        <iframe id=""map-frame"" title=""Map"" style=""display:none; width:100%; height:400px; border:0; margin-top:16px; border-radius:var(--radius);""></iframe>
    </div>
</div>

<script>
    (function() {
        const status = document.getElementById('map-status');

        function notAvailable() {
            status.textContent = 'Location not available';
        }

        if (!('geolocation' in navigator)) {
            notAvailable();
            return;
        }

        navigator.geolocation.getCurrentPosition(function(position) {
            const lat = position.coords.latitude;
            const lon = position.coords.longitude;
            const frame = document.getElementById('map-frame');

            document.getElementById('map-lat').textContent = lat.toFixed(6);
            document.getElementById('map-lon').textContent = lon.toFixed(6);
            status.style.display = 'none';

            const bbox = [lon - 0.01, lat - 0.01, lon + 0.01, lat + 0.01].map(function(v) { return v.toFixed(6); }).join(',');
            frame.src = 'https://www.openstreetmap.org/export/embed.html?bbox=' + bbox + '&layer=mapnik&marker=' + lat.toFixed(6) + ',' + lon.toFixed(6);
            frame.style.display = 'block';
        }, notAvailable);
    })();
</script>";
    }
}
