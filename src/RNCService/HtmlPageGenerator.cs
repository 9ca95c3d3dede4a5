/*
 * Builds the service's whole web interface as one HTML string, with every page section rendered up
 * front rather than fetched separately. Generate fills a raw string template by inserting the
 * shared styles from Pages.Layout in the head, then the output of one Pages.*Page.Generate call
 * per section, then the Layout scripts at the end of the body. Each sidebar link points at a
 * fragment (#mycomputer, #members and so on) that matches the id of one section. Nothing is cached
 * here, so each call rebuilds every page's markup.
 */
namespace RNCService;

/// <summary>
/// Holds no state beyond the logo constant, so calls from any thread build their documents
/// independently of one another. The output changes only if the Pages methods it calls return
/// different markup.
/// </summary>
public static class HtmlPageGenerator
{
    /// <summary>
    /// A data URI declared as an SVG image in base64, so the browser can show the logo without a
    /// separate request. It is inserted twice: as the favicon href in the head and as the brand
    /// image in the sidebar, so the page grows by twice its length. Because it is a public const,
    /// other assemblies that use it compile its value into their own code and need rebuilding if it
    /// changes.
    /// </summary>
    public const string LogoBase64 = "data:image/svg+xml;base64,PD94bWwgdmVyc2lvbj0iMS4wIiBlbmNvZGluZz0iVVRGLTgiIHN0YW5kYWxvbmU9Im5vIj8+CjwhLS0gUmVtb3RlIE5ldHdvcmsgQ29ubmVjdGlvbiAoaHR0cHM6Ly9ybmMuc2VydmljZXMvKSAtLT4KPHN2ZwogICB4bWxuczpkYz0iaHR0cDovL3B1cmwub3JnL2RjL2VsZW1lbnRzLzEuMS8iCiAgIHhtbG5zOmNjPSJodHRwOi8vY3JlYXRpdmVjb21tb25zLm9yZy9ucyMiCiAgIHhtbG5zOnJkZj0iaHR0cDovL3d3dy53My5vcmcvMTk5OS8wMi8yMi1yZGYtc3ludGF4LW5zIyIKICAgeG1sbnM6c3ZnPSJodHRwOi8vd3d3LnczLm9yZy8yMDAwL3N2ZyIKICAgeG1sbnM9Imh0dHA6Ly93d3cudzMub3JnLzIwMDAvc3ZnIgogICB3aWR0aD0iNDU3LjE2NzU0IgogICBoZWlnaHQ9IjQ1Ny40MjI2MSIKICAgdmlld0JveD0iMCAwIDQ1Ny4xNjc1NCA0NTcuNDIyNjEiIGlkPSJzdmczMzMyIgogICB2ZXJzaW9uPSIxLjEiPgogIDxkZWZzCiAgICAgaWQ9ImRlZnMzMzM0IiAvPgogIDxnCiAgICAgaWQ9ImxheWVyMSIKICAgICB0cmFuc2Zvcm09InRyYW5zbGF0ZSgxLjI3MDkwMDJlLTgsLTU5NC45Mzk2KSI+CiAgICA8cGF0aAogICAgICAgc3R5bGU9ImZpbGw6IzAwQjBGMCIKICAgICAgIGQ9Im0gMjEyLjM5NzE4LDEwNTAuOTkzNCBjIC0xMi42MDQ3MiwtMi44MTU4IC0yMS42OTk1NiwtNy4yOTM2IC0zMi42MTY2NCwtMTYuMDU4OSAtMTEuODAyMTEsLTkuNDc1OSAtMjEuODMyMTQsLTI1LjYzNzYgLTI1LjQ3NTQyLC00MS4wNDkzNSAtMi4xMzY0NSwtOS4wMzc2MiAtMi4xMjkxNiwtMjUuNzY0OTUgMC4wMTUyLC0zNC44OTI0MiAyLjE5NzgzLC05LjM1NTAzIDkuMzAxMDIsLTIzLjYwMDU4IDE1LjUwMjE1LC0zMS4wODk4IDUuNjY3MSwtNi44NDQyNSAxMy44ODgzNywtMTMuNjI1MDEgMjIuMDc0NjksLTE4LjIwNjc5IDE5LjAwNDc0LC0xMC42MzY3MSA0NC40NTk4MywtMTIuMTU1OTQgNjQuOTU2ODksLTMuODc2ODEgMzQuMDk5MiwxMy43NzMyOCA1My43NDM0Miw0OS45MDU0OCA0Ni40NjU2LDg1LjQ2NTU2IC0zLjI4OTI3LDE2LjA3MTcxIC05LjMyMzc5LDI3LjEwNDAxIC0yMS40ODQ2NSwzOS4yNzgyMSAtNy4zMzcwMiw3LjM0NTEgLTEwLjA1NTcxLDkuMzAyNiAtMTksMTMuNjgwMSAtNS43NDA4MSwyLjgwOTYgLTEzLjY3NjY3LDUuODE1MSAtMTYuNjM1MjUsNi42NzkgLTguNjYzOTUsMS44OTA2IC0yNC41MDQyNiwxLjkyNSAtMzIuODAyNTksMC4wNzEgeiBNIDY2LjA5MDAzNSw4OTkuNDYwODQgYyAtMjkuNjE2MTMsLTQuMDM1NDkgLTU0LjI5MDE5LC0yNC45MDY5IC02My4yMDk2OTAxLC01My40NjgxMSAtMy4xMzA2Nzk5NywtMTAuMDI0NzggLTMuODI1OTY5OTcsLTI3LjU4NzMzIC0xLjUwODc1LC0zOC4xMTAxIDUuMzMyMjUsLTI0LjIxNDQyIDIyLjQ4ODc4MDEsLTQ0Ljk2MjQ3IDQ0Ljg1NTg1MDEsLTU0LjI0NTg4IDguNzkwNTIsLTMuNjQ4NDkgMjAuNDkzNTgsLTYuMTQxNTEgMjguODc3NTcsLTYuMTUxNTcgMjAuODg0ODcsLTAuMDI1MSA0MC4wNTU3MzUsLTguMDU4MyA1NC43OTIxNjUsLTIyLjk1OTczIDE1LjAyOSwtMTUuMTk3MjcgMjAuNjkyNTgsLTI5LjM0ODYyIDIyLjg3MjcsLTU3LjE1MTEgMS42ODc2LC0yMS41MjE1MiA4LjA3MiwtMzUuOTkxOTMgMjIuMDQ0NSwtNDkuOTY0NDIgMjQuNTQxODEsLTI0LjU0MTgxIDYwLjkxOTMyLC0yOS40NTQ4OSA5MS43NjU5MiwtMTIuMzkzNzQgMTAuMDE1NTgsNS41Mzk1OCAyMy42ODcxLDE5LjY2OTUzIDI5LjAwMzk5LDI5Ljk3NjU0IDYuODY0MzksMTMuMzA2ODkgOC43Njg0NCwyMC45OTQ3IDguNzkyMzIsMzUuNSAwLjAxMjQsNy41NTUzNSAtMC41MzcwMiwxNC42NzU0MyAtMS4zODkwMiwxNy45OTk0NiAtNS44MjkwOCwyMi43NDIwMSAtMjAuMzA1NzEsNDAuNzk2MDUgLTQwLjg1NTQsNTAuOTUxNDEgLTkuOTU2MDYsNC45MjAxNCAtMTguNjc5MjUsNy4wMzQwOCAtMzMuMTY5NzcsOC4wMzgyIC0xNi4wNTkxMSwxLjExMjgyIC0yNS41MTMwMywzLjUzMTcgLTM2LjQ2Mjc1LDkuMzI5MzYgLTE0LjUxMTY1LDcuNjgzNjMgLTI5LjIxMjk3LDI0LjAwNjMzIC0zNC42MDczNywzOC40MjQxNyAtMy4yMzE0NSw4LjYzNjgxIC00LjczNTM2LDE2LjUwNzUzIC01Ljg4NzAzLDMwLjgwOTY4IC0xLjU4OTksMTkuNzQ0NDQgLTYuMTA2NDUsMzEuOTc3NSAtMTYuODU5ODUsNDUuNjY0ODYgLTE1LjYzNzIzLDE5LjkwMzY5IC00My43NDU5NjUsMzEuMTk5NjIgLTY5LjA1NTM4NSwyNy43NTA5NyB6IG0gMzA1LjgwNzE0NSwwLjAyMzcgYyAtOS4wMjY2OSwtMS4xMzkzIC0yMS4yODcwNywtNS4yMzk0MiAtMjksLTkuNjk4MTkgLTkuNzg3MDEsLTUuNjU3NzggLTIzLjUyNTE2LC0xOS45Mjg1NiAtMjguODE1NywtMjkuNzkzNTkgLTIyLjI5NzA3LC00Mi42NTc3NiAtMi4wNDgzNiwtOTMuMDExMyA0My42ODE1NywtMTA4LjYyNTMgOC43NDAzNCwtMi45ODQzIDEwLjUzOTUzLC0zLjI0ODI5IDIyLjUsLTMuMzAxNDUgMTUuNTM1MzEsLTAuMDY5IDIxLjc2MjcxLDEuMzUwMDMgMzUuNSw4LjA4OTYgOC4xMzQ4OCwzLjk5MTAxIDEwLjg3MzI5LDYuMDM4NTQgMTkuMDU2ODQsMTQuMjQ4OTUgOC4xMzE4OCw4LjE1ODU3IDEwLjI1MjgyLDExLjAwNDY4IDE0LjIyNDY0LDE5LjA4ODIgNi4yNDUwNCwxMi43MTAwNCA4LjA2NTEzLDIwLjY4NjQyIDcuOTg2NDcsMzUgLTAuMDUxNiw5LjM4OTQyIC0wLjU1MDE4LDEzLjE1MTc2IC0yLjcxNjYyLDIwLjUgLTEwLjU3OTIxLDM1Ljg4MzAyIC00NS43OTc3Niw1OS4xMzA2NCAtODIuNTUxMzMsNTQuNDkxNzggeiIKICAgICAgIGlkPSJwYXRoMzM5NSIvPgogIDwvZz4KPC9zdmc+Cg==";

    /// <summary>
    /// Evaluates the interpolation holes left to right: styles first, then the twelve pages in
    /// section order, then scripts. Any exception from one of those calls ends the method without
    /// returning a partial document. Twelve nav links correspond one-to-one to twelve sections by
    /// fragment and id. A new page needs both an anchor with a matching href and a section with
    /// that id, or the link has nothing to target.
    /// </summary>
    public static string Generate()
    {
        // The $$ prefix means only double braces start an interpolation, so single braces inside
        // the template stay literal text. In a raw string literal, the compiler removes the
        // closing quotes' indentation from every line. Each content line must be indented at least
        // that far, or the code does not compile. Two sections, processinfo and quickguide, start
        // with inline display:none. Their links carry hidden-item plus the ids nav-process-info
        // and nav-guide, the only handles on them in this markup. The icon divs paint currentColor
        // through an SVG mask, so each icon takes the text color of its link. The refresh and
        // back-to-top buttons have no inline handlers; only the brand div navigates to "/" on
        // click.
        return $$"""
        <!DOCTYPE html>
        <html lang="en">
        <head>
            <meta charset="utf-8">
            <meta name="google" content="notranslate" />
            <title>Remote Network Connection</title>
            <meta name="viewport" content="width=device-width, initial-scale=1.0, maximum-scale=1.0, user-scalable=no">
            <meta name="theme-color" content="#00b0f0">
            <link rel="manifest" href="/manifest.json">
            <link rel="icon" type="image/svg+xml" href="{{LogoBase64}}" />
            {{Pages.Layout.GetStyles()}}
        </head>
        <body>
            <button id="refresh-btn" class="fab btn-refresh" title="Reload page">
                <div style="width: 20px; height: 20px; background-color: currentColor; mask-image: url('/resources/icons8-icons-original/icons8-update-left-rotation.svg'); mask-repeat: no-repeat; mask-position: center; mask-size: contain; display: inline-block; flex-shrink: 0;"></div>
            </button>

            <button id="back-to-top" class="fab btn-back-top" title="Back to top">
                <div style="width: 24px; height: 24px; background-color: currentColor; mask-image: url('/resources/icons8-icons-original/icons8-up.svg'); mask-repeat: no-repeat; mask-position: center; mask-size: contain; display: inline-block; flex-shrink: 0;"></div>
            </button>

            <aside>
                <div class="brand" onclick="window.location.href='/'" style="cursor: pointer;">
                    <img style="height: 32px;" alt="Remote Network Connection" src="{{LogoBase64}}" />
                    Remote Network Connection
                </div>
                <nav>
                    <a href="#mycomputer" class="nav-btn active">
                        <div style="width: 24px; height: 24px; background-color: currentColor; mask-image: url('/resources/icons8-icons-original/icons8-computer.svg'); mask-repeat: no-repeat; mask-position: center; mask-size: contain; display: inline-block; flex-shrink: 0;"></div>
                        This PC
                    </a>

                    <a href="#processinfo" id="nav-process-info" class="nav-btn nav-sub-item hidden-item">
                        <div style="width: 24px; height: 24px; background-color: currentColor; mask-image: url('/resources/icons8-icons-original/icons8-gear.svg'); mask-repeat: no-repeat; mask-position: center; mask-size: contain; display: inline-block; flex-shrink: 0;"></div>
                        <span>Process details</span>
                    </a>
                    
                    <a href="#members" class="nav-btn">
                        <div style="width: 24px; height: 24px; background-color: currentColor; mask-image: url('/resources/icons8-icons-original/icons8-decentralized-network.svg'); mask-repeat: no-repeat; mask-position: center; mask-size: contain; display: inline-block; flex-shrink: 0;"></div>
                        Network center
                    </a>
                    
                    <a href="#quickguide" id="nav-guide" class="nav-btn nav-sub-item hidden-item">
                        <div style="width: 24px; height: 24px; background-color: currentColor; mask-image: url('/resources/icons8-icons-original/icons8-user-manual.svg'); mask-repeat: no-repeat; mask-position: center; mask-size: contain; display: inline-block; flex-shrink: 0;"></div>
                        <span>Quick guide</span>
                    </a>

                    <a href="#settings" class="nav-btn">
                        <div style="width: 24px; height: 24px; background-color: currentColor; mask-image: url('/resources/icons8-icons-original/icons8-gear.svg'); mask-repeat: no-repeat; mask-position: center; mask-size: contain; display: inline-block; flex-shrink: 0;"></div>
                        Settings
                    </a>
                    
                    <a href="#map" class="nav-btn">
                        <div style="width: 24px; height: 24px; background-color: currentColor; mask-image: url('/resources/icons8-icons-original/icons8-map-pinpoint.svg'); mask-repeat: no-repeat; mask-position: center; mask-size: contain; display: inline-block; flex-shrink: 0;"></div>
                        Geographical location
                    </a>
                    
                    <a href="#ssl" class="nav-btn">
                        <div style="width: 24px; height: 24px; background-color: currentColor; mask-image: url('/resources/icons8-icons-original/icons8-tls.svg'); mask-repeat: no-repeat; mask-position: center; mask-size: contain; display: inline-block; flex-shrink: 0;"></div>
                        TLS/SSL
                    </a>
                    
                    <a href="#network" class="nav-btn">
                        <div style="width: 24px; height: 24px; background-color: currentColor; mask-image: url('/resources/icons8-icons-original/icons8-chart.svg'); mask-repeat: no-repeat; mask-position: center; mask-size: contain; display: inline-block; flex-shrink: 0;"></div>
                        Adapter activity
                    </a>
                    
                    <a href="#mfa" class="nav-btn">
                        <div style="width: 24px; height: 24px; background-color: currentColor; mask-image: url('/resources/icons8-icons-original/icons8-grand-master-key.svg'); mask-repeat: no-repeat; mask-position: center; mask-size: contain; display: inline-block; flex-shrink: 0;"></div>
                        Multi-factor authentication
                    </a>

                    <a href="#privacy" class="nav-btn">
                        <div style="width: 24px; height: 24px; background-color: currentColor; mask-image: url('/resources/icons8-icons-original/icons8-privacy.svg'); mask-repeat: no-repeat; mask-position: center; mask-size: contain; display: inline-block; flex-shrink: 0;"></div>
                        Privacy
                    </a>

                    <a href="#about" class="nav-btn">
                        <div style="width: 24px; height: 24px; background-color: currentColor; mask-image: url('/resources/icons8-icons-original/icons8-information.svg'); mask-repeat: no-repeat; mask-position: center; mask-size: contain; display: inline-block; flex-shrink: 0;"></div>
                        About
                    </a>

                    <a href="#sustainability" class="nav-btn">
                        <div style="width: 24px; height: 24px; background-color: currentColor; mask-image: url('/resources/icons8-icons-original/icons8-leaf.svg'); mask-repeat: no-repeat; mask-position: center; mask-size: contain; display: inline-block; flex-shrink: 0;"></div>
                        Sustainability
                    </a>

                </nav>
            </aside>

            <main>
                <section id="mycomputer" class="page-section">
                    {{Pages.MyComputerPage.Generate()}}
                </section>

                <section id="processinfo" class="page-section" style="display:none;">
                    {{Pages.ProcessInfoPage.Generate()}}
                </section>
                
                <section id="members" class="page-section">
                    {{Pages.MembersPage.Generate()}}
                </section>

                <section id="quickguide" class="page-section" style="display:none;">
                    {{Pages.QuickGuidePage.Generate()}}
                </section>

                <section id="settings" class="page-section">
                    {{Pages.SettingsPage.Generate()}}
                </section>

                <section id="map" class="page-section">
                    {{Pages.MapPage.Generate()}}
                </section>

                <section id="ssl" class="page-section">
                    {{Pages.SslPage.Generate()}}
                </section>

                <section id="network" class="page-section">
                    {{Pages.NetworkPage.Generate()}}
                </section>

                <section id="mfa" class="page-section">
                    {{Pages.MfaPage.Generate()}}
                </section>

                <section id="privacy" class="page-section">
                    {{Pages.PrivacyPage.Generate()}}
                </section>

                <section id="about" class="page-section">
                    {{Pages.AboutPage.Generate()}}
                </section>

                <section id="sustainability" class="page-section">
                    {{Pages.SustainabilityPage.Generate()}}
                </section>

            </main>

            {{Pages.Layout.GetScripts()}}
        </body>
        </html>
        """;
    }
}
