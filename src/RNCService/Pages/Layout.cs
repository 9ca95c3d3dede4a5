namespace RNCService.Pages;

/// <summary>
/// Holds the shared style and script blocks that HtmlPageGenerator places around the pages: the
/// side menu, the two floating buttons and the classes that every page uses.
/// </summary>
public static class Layout
{
    /// <summary>
    /// Returns one style block. Light colours are set on :root and the dark ones replace them when
    /// the system prefers a dark scheme, so the pages only refer to the variables.
    /// </summary>
    public static string GetStyles()
    {
        // A raw string without interpolation, so CSS braces and quotes are written as they are.
        return """
        <style>
            :root {
                --text-primary: #1f1f1f;
                --text-secondary: #5f5f5f;
                --text-reverse: #ffffff;
                --accent: #00b0f0;
                --border: #e0e0e0;
                --radius: 8px;
                --card-bg: #ffffff;
                --bg-color: #f3f3f3;
                --green-start: #e6f6ea;
                --green-end: #ffffff;
                --green-icon-bg: #c8ecd2;
                --green-icon: #107c10;
                --vpn-on-title: #0b5a0b;
                --vpn-on-subtitle: #3a6b3a;
            }

            @media (prefers-color-scheme: dark) {
                :root {
                    --text-primary: #ffffff;
                    --text-secondary: #c5c5c5;
                    --text-reverse: #202020;
                    --border: #3a3a3a;
                    --card-bg: #2b2b2b;
                    --bg-color: #202020;
                    --green-start: #1d3a25;
                    --green-end: #2b2b2b;
                    --green-icon-bg: #24502f;
                    --green-icon: #6ccb5f;
                    --vpn-on-title: #9be39b;
                    --vpn-on-subtitle: #c5e8c5;
                }
            }

            * { box-sizing: border-box; }
            html { scroll-behavior: smooth; }

            body {
                margin: 0;
                font-family: system-ui, sans-serif;
                font-size: 14px;
                background: var(--bg-color);
                color: var(--text-primary);
            }

            h1 { display: flex; align-items: center; gap: 12px; font-size: 28px; font-weight: 600; margin: 0 0 24px; }
            h2 { display: flex; align-items: center; gap: 10px; font-size: 18px; font-weight: 600; margin: 24px 0 12px; }
            h3 { font-size: 16px; font-weight: 600; }
            input { font: inherit; color: var(--text-primary); background: transparent; }

            aside {
                position: fixed;
                top: 0;
                left: 0;
                bottom: 0;
                width: 280px;
                overflow-y: auto;
                padding: 16px 12px;
                background: var(--bg-color);
                border-right: 1px solid var(--border);
            }

            .brand { display: flex; align-items: center; gap: 12px; font-size: 15px; font-weight: 600; padding: 8px 12px 20px; }
            nav { display: flex; flex-direction: column; gap: 2px; }

            .nav-btn {
                display: flex;
                align-items: center;
                gap: 12px;
                padding: 8px 12px;
                border-radius: var(--radius);
                color: var(--text-primary);
                text-decoration: none;
            }

            .nav-btn:hover { background: var(--border); }
            .nav-btn.active { background: var(--card-bg); color: var(--accent); font-weight: 600; }
            .nav-sub-item { padding-left: 36px; }
            .hidden-item { display: none; }
            .visible-item { display: flex; }

            .fab {
                position: fixed;
                right: 24px;
                z-index: 10;
                width: 44px;
                height: 44px;
                border: none;
                border-radius: 50%;
                display: flex;
                align-items: center;
                justify-content: center;
                cursor: pointer;
                color: #ffffff;
                background: var(--accent);
                box-shadow: 0 2px 8px rgba(0, 0, 0, 0.2);
            }

            .btn-refresh { bottom: 24px; }
            .btn-back-top { bottom: 80px; display: none; }

            main { margin-left: 280px; padding: 32px 40px 80px; max-width: 1200px; }
            .page-section { margin-bottom: 48px; }
            .page-icon { vertical-align: middle; }
            .settings-group { margin-bottom: 24px; }

            .card {
                background: var(--card-bg);
                border: 1px solid var(--border);
                border-radius: var(--radius);
                padding: 20px;
            }

            .card.selected { border-color: #00b0f0; background: #f0f7ff; }

            @media (prefers-color-scheme: dark) {
                .card.selected { background: #16384a; }
            }

            .text1 { font-size: 14px; font-weight: 500; color: var(--text-primary); overflow-wrap: anywhere; }
            .text2-sub { font-size: 12px; color: var(--text-secondary); }

            .settings-row {
                display: flex;
                align-items: center;
                justify-content: space-between;
                gap: 16px;
                padding: 12px 0;
                border-bottom: 1px solid var(--border);
            }

            .settings-label { display: flex; flex-direction: column; gap: 2px; }
            .settings-label-title { font-size: 14px; color: var(--text-primary); }
            .settings-label-subtitle { font-size: 12px; color: var(--text-secondary); }
            .settings-value { text-align: right; color: var(--text-secondary); }
            .no-border { border-bottom: none; }

            .chart-stats { display: flex; flex-wrap: wrap; gap: 8px; font-size: 12px; color: var(--text-secondary); }
            .stat-val { font-weight: 600; color: var(--text-primary); }
            .chart-container { width: 100%; overflow: hidden; }

            @media (max-width: 768px) {
                aside { position: static; width: auto; border-right: none; border-bottom: 1px solid var(--border); }
                main { margin-left: 0; padding: 20px 16px 80px; }
            }
        </style>
        """;
    }

    /// <summary>
    /// Returns one script block. It must come after the side menu and the sections, because it
    /// looks them up once when it runs. updateActiveNav is global, as other pages call it.
    /// </summary>
    public static string GetScripts()
    {
        // A raw string without interpolation, so script braces are written singly. After a menu
        // click the scroll handler waits a second, so the smooth scroll does not mark the sections
        // it passes on the way.
        return """
        <script>
            (function() {
                const links = Array.from(document.querySelectorAll('aside nav a.nav-btn'));
                const backToTop = document.getElementById('back-to-top');
                const refreshBtn = document.getElementById('refresh-btn');
                let clickedAt = 0;

                window.updateActiveNav = function(id) {
                    links.forEach(function(link) {
                        link.classList.toggle('active', link.getAttribute('href') === '#' + id);
                    });
                };

                links.forEach(function(link) {
                    link.addEventListener('click', function(e) {
                        const id = link.getAttribute('href').substring(1);
                        const section = document.getElementById(id);
                        if (!section) return;
                        e.preventDefault();
                        clickedAt = Date.now();
                        section.scrollIntoView({ behavior: 'smooth', block: 'start' });
                        window.updateActiveNav(id);
                    });
                });

                function onScroll() {
                    if (backToTop) backToTop.style.display = window.scrollY > 300 ? 'flex' : '';
                    if (Date.now() - clickedAt < 1000) return;

                    let current = null;
                    document.querySelectorAll('main section.page-section').forEach(function(section) {
                        if (section.style.display !== 'none' && section.getBoundingClientRect().top <= window.innerHeight / 3) {
                            current = section.id;
                        }
                    });
                    if (current) window.updateActiveNav(current);
                }

                window.addEventListener('scroll', onScroll);
                onScroll();

                if (refreshBtn) {
                    refreshBtn.addEventListener('click', function() {
                        window.location.reload();
                    });
                }

                if (backToTop) {
                    backToTop.addEventListener('click', function() {
                        window.scrollTo({ top: 0, behavior: 'smooth' });
                    });
                }

                if ('serviceWorker' in navigator) navigator.serviceWorker.register('/service-worker.js');
            })();
        </script>
        """;
    }
}
