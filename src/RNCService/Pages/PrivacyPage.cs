/*
 * Returns static HTML for a privacy information page: a style block, a heading with an icon, and
 * one card of descriptive prose about the service's encryption, traffic accounting and
 * authentication options. There is no script, no request and no per-call data, so the output is
 * the same every time. The style rules cover a footer layout with link and badge areas, an
 * animated link underline, a badge image size, and narrow-screen adjustments. The page is meant to
 * be placed inside a larger document whose stylesheet provides the settings-group, card and
 * page-icon classes and the CSS variables the rules refer to.
 */
namespace RNCService.Pages;

/// <summary>
/// Has no fields or other members besides Generate. The var(--border) and var(--accent) references
/// in its styles take their values from the document the fragment is inserted into, so colors
/// follow whatever theme that document defines.
/// </summary>
public static class PrivacyPage
{
    /// <summary>
    /// Generates the fragment from a single verbatim string literal, so a doubled quote inside it
    /// becomes one double quote in the HTML. The heading icon is drawn as a block filled with
    /// currentColor and cut out by an SVG mask. Because of this, it takes the surrounding text
    /// color rather than the colors inside the SVG file.
    /// </summary>
    public static string Generate()
    {
        // The link underline is an absolutely positioned ::after element whose width animates from
        // 0 to 100% over 0.3s on hover. Its position: relative on the link is what anchors that
        // pseudo-element to the link rather than to a farther ancestor. At viewport widths up to
        // 850px, the footer content is centered and the links stack in a centered column with a
        // 10px gap. The 768px rule repeats the 850px footer values, so below 768px the footer
        // looks the same as between 769 and 850px.
        return @"<style>
    /* Container for the bottom section */
    .about-footer {
        display: flex; 
        justify-content: space-between; 
        align-items: center; 
        flex-wrap: wrap; 
        gap: 20px; 
        border-top: 1px solid var(--border);
        padding-top: 20px;
    }

    /* Container for the text links */
    .about-links {
        display: flex; 
        gap: 20px; 
        flex-wrap: wrap;
        align-items: center;
    }

    /* Container for the certification images */
    .about-badges {
        display: flex; 
        gap: 10px; 
        flex-wrap: wrap; 
        align-items: center;
        justify-content: center;
        max-width: 100%;
    }

    /* Link Styling with Hover Animation */
    .about-link-item {
        color: var(--accent); 
        text-decoration: none; 
        font-weight: 500; 
        font-size: 12px;
        position: relative; /* Needed for absolute positioning of the underline */
        display: inline-block;
        padding-bottom: 2px; /* Space for the underline */
    }

    /* The underline element (initially hidden with 0 width) */
    .about-link-item::after {
        content: '';
        position: absolute;
        width: 0;
        height: 2px;
        bottom: 0;
        left: 0;
        background-color: var(--accent);
        transition: width 0.3s ease-in-out; /* Smooth left-to-right animation */
    }

    /* Expand width to 100% on hover */
    .about-link-item:hover::after {
        width: 100%;
    }

    .badge-img {
        width: 68px; 
        vertical-align: bottom; 
        border-width: 0;
    }

    @media (max-width: 768px) {
        .about-footer {
            display: flex; 
            justify-content: center; 
            align-items: center; 
            flex-wrap: wrap; 
            gap: 20px; 
            border-top: 1px solid var(--border); 
            padding-top: 20px;
        }
    }

    /* Mobile/Tablet responsive adjustments */
    @media (max-width: 850px) {
        .about-footer {
            display: flex; 
            justify-content: center; 
            align-items: center; 
            flex-wrap: wrap; 
            gap: 20px; 
            border-top: 1px solid var(--border); 
            padding-top: 20px;
        }
        
        .about-links {
            justify-content: center;
            flex-direction: column;
            gap: 10px;
            /* Centers the links horizontally when stacked */
            align-items: center;
            width: 100%;
        }

        .about-badges {
            justify-content: center;
        }
    }
</style>

<h1>
    <div class=""page-icon"" style=""width: 32px; height: 32px; background-color: currentColor; mask-image: url('/resources/icons8-icons-original/icons8-privacy.svg'); mask-repeat: no-repeat; mask-position: center; mask-size: contain; display: inline-block; flex-shrink: 0;""></div>
    Privacy
</h1>

<div class=""settings-group"">
    <div class=""card"">
        
        <div style=""margin-bottom: 25px; line-height: 1.6; font-size: 14px; color: #333;"">

            <p>
                The Remote Network Connection™ service is built on a ""Zero-Knowledge"" architecture, utilizing professional-grade End-to-End (E2E) encryption to create a transparent, secure, and private Layer 2 network extension.
            </p>

            <p>
                Layer 2 Tunneling and TAP technology<br>
                The service utilizes a virtual TAP network adapter to establish a seamless Ethernet-level bridge between remote endpoints.
                <ul>
                    <li>Full Ethernet encapsulation: Unlike standard Layer 3 VPNs, our TAP-based solution encapsulates entire Ethernet frames, allowing for the transparent transmission of any network protocol with system-wide integration.</li>
                    <li>End-to-End Encryption (E2E): Every Ethernet packet is encrypted at the source and can only be decrypted by the intended destination. This ensures that the data content remains completely inaccessible to the central server or any intermediary infrastructure.</li>
                </ul>
            </p>

            <p>
                Multi-Layer Security and Transport<br>
                To ensure maximum protection during transit, the system employs a nested encryption strategy:

                <ul>
                    <li>Primary SSL/TLS channel: The initial connection to the infrastructure is established through a high-security SSL/TLS encrypted control channel, protecting the integrity of the tunnel.</li>
                    <li>Payload privacy: Since all internal traffic is encrypted end-to-end before entering the tunnel, the central gateway acts as a blind relay, maintaining no visibility into the decrypted data streams.</li>
                </ul>
            </p>

            <p>
                Data Privacy and Resource management<br>
                The platform operates under a strict no-log policy regarding the content of network traffic, while maintaining essential operational metrics:

                <ul>
                    <li>Traffic accounting: The central infrastructure logs only the total volume of data transmitted within the private network. This metadata is used exclusively for service management, such as implementing bandwidth limits or data usage quotas, similar to a standard Internet Service Provider (ISP) model.</li>
                    <li>Zero Content visibility: Due to the E2E architecture, the server cannot archive, inspect, or log the actual data packets. The provider sees how much data is moving, but never what that data is.</li>
                    <li>No Behavioral profiling: We do not track internal network mapping, specific communication patterns between endpoints, or device-level activity beyond aggregate traffic statistics.</li>
                </ul>

            </p>

            <p>
                Advanced Authentication and Access Control<br>
                Access to the remote network is protected by decentralized, multi-factor authentication to prevent unauthorized entry:


                <ul>
                    <li>FIDO2 / WebAuthn support: Authentication via hardware security keys (e.g., YubiKey) or platform biometrics (Windows Hello) ensures that the identity of the connecting node is cryptographically verified and hardware-bound.</li>
                    <li>Time-Based One-Time Password (TOTP): Integration with Authenticator Apps provides a time-sensitive second layer of defense that remains entirely under the user's local control.</li>
                    <li>Identity integration: Full support for enterprise Identity Providers (IdPs), enabling seamless SSO and OAuth-based access management.</li>
                </ul>
            </p>

            <p>
                Conclusion<br>
                The Remote Network Connection architecture redefines secure remote access by combining TAP-based Layer 2 transparency with absolute End-to-End encryption. By ensuring that the central hub remains blind to the transmitted data while providing professional bandwidth and quota management, the platform offers a military-grade, privacy-first environment for sensitive professional and enterprise operations.
            </p>


        </div>

    </div>
</div>";
    }
}
