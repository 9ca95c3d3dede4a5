namespace RNCService.Pages;

/// <summary>
/// Builds the static multi-factor authentication page, which lists the supported factors as the
/// privacy page describes them. It reads no program state.
/// </summary>
public static class MfaPage
{
    /// <summary>
    /// Returns the same text on every call. The last row carries no-border because it closes the
    /// card.
    /// </summary>
    public static string Generate()
    {
        // A plain verbatim string, so the HTML attribute quotes are doubled.
        return @"<h1>
    <div class=""page-icon"" style=""width: 32px; height: 32px; background-color: currentColor; mask-image: url('/resources/icons8-icons-original/icons8-grand-master-key.svg'); mask-repeat: no-repeat; mask-position: center; mask-size: contain; display: inline-block; flex-shrink: 0;""></div>
    Multi-factor authentication
</h1>

<div class=""settings-group"">
    <h2>Supported factors</h2>
    <div class=""card"">
        <div class=""settings-row"">
            <div class=""settings-label"">
                <div class=""settings-label-title"">FIDO2 / WebAuthn</div>
                <div class=""settings-label-subtitle"">Hardware security keys and platform biometrics verify the connecting member cryptographically</div>
            </div>
            <div class=""settings-value"">
                <div>Supported</div>
            </div>
        </div>

        <div class=""settings-row"">
            <div class=""settings-label"">
                <div class=""settings-label-title"">Time-based one-time password (TOTP)</div>
                <div class=""settings-label-subtitle"">Authenticator apps provide a time-sensitive second factor under the user's local control</div>
            </div>
            <div class=""settings-value"">
                <div>Supported</div>
            </div>
        </div>

        <div class=""settings-row no-border"">
            <div class=""settings-label"">
                <div class=""settings-label-title"">Identity provider sign-in</div>
                <div class=""settings-label-subtitle"">Sign-in through an identity provider with SSO and OAuth-based access management</div>
            </div>
            <div class=""settings-value"">
                <div>Supported</div>
            </div>
        </div>
    </div>
</div>";
    }
}
