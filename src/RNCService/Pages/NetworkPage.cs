/*
 * Builds the browser-side adapter activity page. It has two line charts for outbound and inbound
 * bytes per second and a table of active connections, all filled by inline script that polls the
 * server. The C# side only returns a fixed string. In the browser, the Google Charts corechart
 * package loads first, and its callback creates both charts. An IntersectionObserver then watches
 * the element with id network. Polling starts only when that element becomes at least 10% visible.
 * If no such element exists, no observer is set up and nothing is ever fetched.
 */
namespace RNCService.Pages;

/// <summary>
/// Holds no state. The element ids in the markup are what the script writes into, so renaming an id
/// on one side without the other silently stops that part from updating. The ids are send-current,
/// send-avg, recv-current, recv-avg, chart-send, chart-receive and netstat-body.
/// </summary>
public static class NetworkPage
{
    /// <summary>
    /// Takes no input and returns the same text on every call; live figures reach the page only
    /// through the script's fetches of /api/network-data and /api/netstat. Inside the verbatim
    /// string a doubled quote emits one double quote, so any quote added to the HTML or script must
    /// be doubled. The update loop fetches both endpoints in parallel, waits for both, and re-arms
    /// a one-second timer only if the page is still visible. Hiding the page therefore stops
    /// polling after the fetches already in flight finish. A non-OK netstat reply leaves the table
    /// as it was, and an empty array shows a single placeholder row.
    /// </summary>
    public static string Generate()
    {
        // updateChart rebuilds the whole table on each tick as 60 rows, one per second ending at
        // the current local time. Sample i goes to row i, missing trailing samples are padded with
        // 0, and negative values are clamped to 0. With 45 samples, rows 0 to 44 hold data and
        // rows 45 to 59 are zero. When every value is zero, the vertical axis is pinned to 0 to
        // 10; otherwise its maximum is left to the chart. The average divides the sum of positive
        // samples by their count, so idle seconds do not pull it down. For example, [0, 2048, 0,
        // 1024] averages 3072 / 2 = 1536, which formatBytes turns into 1.5 KB.
        return @"
<style>
    /* Force Segoe UI Variable on all text elements inside charts */
    .chart-container svg text {
        font-family: ""Segoe UI Variable Text"", ""Segoe UI Variable"", ""Segoe UI"", ""Tahoma"", ""Arial"" !important;
    }
</style>


<h1>
    <div class=""page-icon"" style=""width: 32px; height: 32px; background-color: currentColor; mask-image: url('/resources/icons8-icons-original/icons8-chart.svg'); mask-repeat: no-repeat; mask-position: center; mask-size: contain; display: inline-block; flex-shrink: 0;""></div>
    Adapter activity
</h1>

<div class=""settings-group"">
    <h2>Adapter outbound activity</h2>
    <div class=""card"">
        <div class=""chart-stats"" style=""margin-bottom: 24px;"">
            <span>Current: <span class=""stat-val"" id=""send-current"">0 Bytes/sec</span></span>
            <span>| Average: <span class=""stat-val"" id=""send-avg"">0 Bytes/sec</span></span>
        </div>
        <div class=""chart-container"">
            <div id=""chart-send"" style=""width: 100%; height: 200px;""></div>
        </div>
    </div>
</div>

<div class=""settings-group"">
    <h2>Adapter inbound activity</h2>
    <div class=""card"">
        <div class=""chart-stats"" style=""margin-bottom: 24px;"">
            <span>Current: <span class=""stat-val"" id=""recv-current"">0 Bytes/sec</span></span>
            <span>| Average: <span class=""stat-val"" id=""recv-avg"">0 Bytes/sec</span></span>
        </div>
        <div class=""chart-container"">
            <div id=""chart-receive"" style=""width: 100%; height: 200px;""></div>
        </div>
    </div>
</div>

<div class=""settings-group"">
    <h2>Adapter active connections</h2>
    <div class=""card"">
        <div style=""overflow-x: auto;"">
            <table style=""width: 100%; border-collapse: collapse; font-size: 14px; text-align: left;"">
                <thead>
                    <tr style=""border-bottom: 2px solid var(--border);"">
                        <th class=""text1"" style=""font-size: 12px; color: var(--text-primary); padding: 8px;"">Proto</th>
                        <th class=""text1"" style=""font-size: 12px; color: var(--text-primary); padding: 8px;"">Local address</th>
                        <th class=""text1"" style=""font-size: 12px; color: var(--text-primary); padding: 8px;"">Foreign address</th>
                        <th class=""text1"" style=""font-size: 12px; color: var(--text-primary); padding: 8px;"">State</th>
                    </tr>
                </thead>
                <tbody id=""netstat-body"">
                    <tr><td colspan=""4"" style=""padding:10px; text-align:center; color: var(--text-secondary);"">Loading...</td></tr>
                </tbody>
            </table>
        </div>
    </div>
</div>

<script type=""text/javascript"" src=""https://www.gstatic.com/charts/loader.js""></script>
<script>
    google.charts.load('current', {'packages':['corechart']});
    google.charts.setOnLoadCallback(initCharts);

    let sendChart, receiveChart;
    const MAX_POINTS = 60;
    let isNetworkActive = false;
    let updateTimeoutId = null;

    function initCharts() {
        sendChart = new google.visualization.LineChart(document.getElementById('chart-send'));
        receiveChart = new google.visualization.LineChart(document.getElementById('chart-receive'));
        setupVisibilityObserver();
    }

    function setupVisibilityObserver() {
        const targetNode = document.getElementById('network');
        if (!targetNode) return;

        const observer = new IntersectionObserver((entries) => {
            entries.forEach(entry => {
                const wasActive = isNetworkActive;
                isNetworkActive = entry.isIntersecting;
                if (isNetworkActive && !wasActive) scheduleNextUpdate();
            });
        }, { threshold: 0.1 });
        observer.observe(targetNode);
    }

    async function scheduleNextUpdate() {
        if (!isNetworkActive) return;
        await Promise.all([fetchAndUpdateCharts(), fetchAndUpdateNetstat()]);
        if (isNetworkActive) {
            clearTimeout(updateTimeoutId);
            updateTimeoutId = setTimeout(scheduleNextUpdate, 1000); 
        }
    }

    async function fetchAndUpdateCharts() {
        if (!isNetworkActive) return;
        try {
            const response = await fetch('/api/network-data');
            if (!response.ok) throw new Error(`HTTP error! status: ${response.status}`);
            const data = await response.json();
            updateChart(sendChart, data.sendBytes, 'Send', 'send');
            updateChart(receiveChart, data.recvBytes, 'Receive', 'recv');
        } catch (error) { console.error('Error fetching network data:', error); }
    }

    async function fetchAndUpdateNetstat() {
        if (!isNetworkActive) return;
        try {
            const response = await fetch('/api/netstat');
            if (!response.ok) return; 
            const connections = await response.json();
            const tbody = document.getElementById('netstat-body');
            if (connections.length === 0) {
                tbody.innerHTML = '<tr><td colspan=""4"" style=""padding:10px; text-align:left; font-size: 12px; color:var(--text-secondary);"">No active connections found</td></tr>';
                return;
            }
            let html = '';
            connections.forEach(conn => {
                html += `
                    <tr style=""border-bottom: 1px solid var(--border); font-size: 12px; color: var(--text-primary);"">
                        <td style=""padding: 8px;"">${conn.proto}</td>
                        <td style=""padding: 8px;"">${conn.local}</td>
                        <td style=""padding: 8px;"">${conn.remote}</td>
                        <td style=""padding: 8px;"">${conn.state}</td>
                    </tr>
                `;
            });
            tbody.innerHTML = html;
        } catch (error) { console.error('Error fetching netstat:', error); }
    }

    function updateChart(chart, samples, label, prefix) {
        const isDarkMode = window.matchMedia('(prefers-color-scheme: dark)').matches;
        
        // Színek beállítása a sötét/világos módhoz
        const textColor = isDarkMode ? '#ffffff' : '#1f1f1f';
        const gridColor = isDarkMode ? '#333333' : '#e5e5e5';
        const bgColor = isDarkMode ? '#2b2b2b' : '#ffffff'; // Kártya háttérszínhez igazítva

        const dataTable = new google.visualization.DataTable();
        dataTable.addColumn('string', 'Time');
        dataTable.addColumn('number', label + ' (Bytes/sec)');

        const now = new Date();
        const rows = [];
        let maxDataVal = 0; 
        
        for (let i = 0; i < MAX_POINTS; i++) {
            const t = new Date(now.getTime() - (MAX_POINTS - 1 - i) * 1000);
            let rawVal = i < samples.length ? samples[i] : 0;
            const v = Math.max(0, rawVal);
            if (v > maxDataVal) maxDataVal = v;
            rows.push([formatTimeLabel(t), v]);
        }
        
        dataTable.addRows(rows);
        const viewMax = maxDataVal > 0 ? null : 10;

        const options = {
            curveType: 'none',
            legend: { position: 'none' },
            tooltip: { trigger: 'none' },
            vAxis: { 
                viewWindow: { min: 0, max: viewMax }, 
                title: 'Bytes/sec', 
                format: 'short',
                gridlines: { color: gridColor },
                baselineColor: gridColor,
                titleTextStyle: { color: textColor, fontName: 'Segoe UI Variable', fontSize: 12, italic: false },
                textStyle: { color: textColor, fontName: 'Segoe UI Variable' }
            },
            hAxis: { 
                slantedText: false,
                textStyle: { color: textColor, fontSize: 11, fontName: 'Segoe UI Variable' },
                gridlines: { color: 'transparent' },
                baselineColor: gridColor,
                showTextEvery: 15
            },
            height: 200,
            // Windows 11 sötét módhoz optimalizált sor színek
            series: { 0: { color: label === 'Send' ? '#0078d4' : (isDarkMode ? '#107c10' : '#107c10') } },
            backgroundColor: bgColor,
            chartArea: { left: 70, top: 10, width: '85%', height: '75%' },
            fontName: 'Segoe UI Variable, Segoe UI, system-ui, sans-serif'
        };

        chart.draw(dataTable, options);

        const current = samples[samples.length - 1] || 0;
        const avg = samples.reduce((a, b) => a + Math.max(0, b), 0) / (samples.filter(x => x > 0).length || 1);
        
        document.getElementById(prefix + '-current').textContent = formatBytes(Math.max(0, current)) + '/s';
        document.getElementById(prefix + '-avg').textContent = formatBytes(avg) + '/s';
    }

    function formatTimeLabel(d) {
        return String(d.getHours()).padStart(2, '0') + ':' + 
               String(d.getMinutes()).padStart(2, '0') + ':' + 
               String(d.getSeconds()).padStart(2, '0');
    }

    function formatBytes(bytes) {
        if (bytes <= 0) return '0 B';
        const sizes = ['B', 'KB', 'MB', 'GB'];
        const i = Math.floor(Math.log(bytes) / Math.log(1024));
        return Math.round(bytes / Math.pow(1024, i) * 100) / 100 + ' ' + sizes[i];
    }
</script>";
    }
}
