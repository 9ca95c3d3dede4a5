namespace RNCService.Pages;

/// <summary>
/// Builds the about page: the logo, the product name and the build stamp from BuildInfo, with
/// links to the privacy and sustainability sections.
/// </summary>
public static class AboutPage
{
    /// <summary>
    /// The about-footer, about-links and about-link-item classes are styled by PrivacyPage and
    /// SustainabilityPage, so they are not styled here.
    /// </summary>
    public static string Generate()
    {
        // An interpolated verbatim string: quotes are doubled, and any brace added later must be
        // doubled too.
        return $@"<h1>
    <div class=""page-icon"" style=""width: 32px; height: 32px; background-color: currentColor; mask-image: url('/resources/icons8-icons-original/icons8-information.svg'); mask-repeat: no-repeat; mask-position: center; mask-size: contain; display: inline-block; flex-shrink: 0;""></div>
    About
</h1>

<div class=""settings-group"">
    <div class=""card"">
        <div style=""display:flex; align-items:center; gap:20px; margin-bottom: 24px;"">
            <img style=""height: 64px;"" alt=""Remote Network Connection"" src=""{HtmlPageGenerator.LogoBase64}"">
            <div>
                <div class=""text1"">Remote Network Connection</div>
                <div class=""text2-sub"">Build {BuildInfo.BuildTimestamp}</div>
            </div>
        </div>

        <div class=""about-footer"">
            <div class=""about-links"">
                <a class=""about-link-item"" href=""#privacy"">Privacy</a>
                <a class=""about-link-item"" href=""#sustainability"">Sustainability</a>
            </div>
        </div>
    </div>
</div>";
    }
}
