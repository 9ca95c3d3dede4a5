/*
 * Renders the TLS/SSL page as an HTML string built from five Program fields: negotiated protocol,
 * cipher algorithm, cipher strength, cipher suite and hash algorithm. The encryption status card
 * is fixed markup and always reads as secure, whatever those fields hold. Each field is
 * upper-cased and interpolated into a grid of label and value cells.
 */
namespace RNCService.Pages;
/// <summary>
/// Holds no state, and every call re-reads the fields, so the page reflects whatever values Program
/// holds at that moment.
/// </summary>
public static class SslPage
{
    /// <summary>
    /// Each of the five fields must be non-null, because ToUpper is called on them directly and a
    /// null field would throw a NullReferenceException. The values are shown upper-cased using the
    /// current culture.
    /// </summary>
    public static string Generate()
    {
        // The grid uses auto-fit with a 200px minimum column width and 24px gaps, so the five
        // cells wrap onto more rows as the card narrows. For example, a 500px-wide card fits two
        // columns, since three would need 648px. Doubled quotes in this verbatim string become
        // single double quotes in the output.
        return $@"<h1>
    <div class=""page-icon"" style=""width: 32px; height: 32px; background-color: currentColor; mask-image: url('/resources/icons8-icons-original/icons8-tls.svg'); mask-repeat: no-repeat; mask-position: center; mask-size: contain; display: inline-block; flex-shrink: 0;""></div>
    TLS/SSL
</h1>        

<div class=""settings-group"">
    <h2>Encryption status</h2>
    <div class=""card"" style=""display:flex; align-items:center; gap:20px; background: linear-gradient(to right, var(--green-start), var(--green-end));"">
        <div style=""width:60px; height:60px; background:var(--green-icon-bg); border-radius:50%; display:flex; align-items:center; justify-content:center; color:var(--green-icon);"">
            <div style=""width: 32px; height: 32px; background-color: currentColor; mask-image: url('/resources/icons8-icons-original/icons8-shield-empty-ssl.svg'); mask-repeat: no-repeat; mask-position: center; mask-size: contain; display: inline-block; flex-shrink: 0;""></div>
        </div>
        <div>
            <h3 style=""margin:0; color:var(--vpn-on-title);"">Connection is secure</h3>
            <p style=""margin:0; color:var(--vpn-on-subtitle);"">Your traffic is encrypted end-to-end</p>
        </div>
    </div>
</div>

<div class=""settings-group"">
    <h2>Cipher suite parameters</h2>
    <div class=""card"">
        <div style=""display:grid; grid-template-columns: repeat(auto-fit, minmax(200px, 1fr)); gap:24px;"">
            <div>
                <div class=""text2-sub"">Protocol</div>
                <div class=""text1"">{Program.rncSslProtocol.ToUpper()}</div>
            </div>
            <div>
                <div class=""text2-sub"">Cipher algorithm</div>
                <div class=""text1"">{Program.rncSslCipherAlgorithm.ToUpper()}</div>
            </div>
            <div>
                <div class=""text2-sub"">Cipher strength</div>
                <div class=""text1"">{Program.rncSslCipherStrength.ToUpper()}</div>
            </div>
            <div>
                <div class=""text2-sub"">Cipher suite</div>
                <div class=""text1"">{Program.rncSslCipherSuite.ToUpper()}</div>
            </div>

             <div>
                <div class=""text2-sub"">Hashing</div>
                <div class=""text1"">{Program.rncSslHashAlgorithm.ToUpper()}</div>
            </div>
        </div>
    </div>
</div>";
    }
}
