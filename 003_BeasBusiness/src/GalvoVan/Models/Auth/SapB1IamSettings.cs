/*
 * Holds the SAP B1 IAM OpenID Connect client settings and derives the endpoint URLs and the TLS
 * check for calls to the issuer. IsConfigured requires Enabled plus a non-blank Authority and
 * ClientId; ClientSecret is not checked. Issuer trims every trailing slash from Authority, and
 * both endpoints append fixed paths to it. For example, an Authority ending in "/" gives a
 * TokenEndpoint of the Authority without that slash plus "/protocol/openid-connect/token".
 */
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace BeasBusiness.Models.Auth;

/// <summary>
/// SAP B1 IAM OAuth settings that must be available before host registration.
/// </summary>
public class SapB1IamSettings
{
    /// <summary>Whether SAP B1 IAM sign-in is available to customers.</summary>
    public bool Enabled { get; set; }

    /// <summary>OpenID Connect issuer (trailing slash removed when used).</summary>
    public string Authority { get; set; } = string.Empty;

    /// <summary>OAuth client identifier.</summary>
    public string ClientId { get; set; } = string.Empty;

    /// <summary>OAuth client secret.</summary>
    public string ClientSecret { get; set; } = string.Empty;

    /// <summary>
    /// Whether to verify SAP B1 IAM's TLS certificate chain at all. Defaults to true.
    /// </summary>
    public bool ValidateAuthorityCertificate { get; set; } = true;

    /// <summary>
    /// Optional SHA-256 thumbprint of the authority certificate that is accepted even when
    /// chain validation fails.
    /// The string form is hex pairs that may be separated by colons/spaces (e.g.
    /// "AB:CD:..." from openssl, or "ABCD..." from PowerShell/Windows Security). Non-hex characters
    /// are stripped before comparison. Empty = skip the pin.
    /// </summary>
    public string AuthorityCertificateThumbprint { get; set; } = string.Empty;

    /// <summary>Builds the IAM HttpClient TLS validation callback; null means default validation.</summary>
    public Func<HttpRequestMessage, X509Certificate2?, X509Chain?, SslPolicyErrors, bool> CertificateValidationCallback()
    {
        // Keeps only hex digits from the configured thumbprint, so "ab:CD 12" becomes "abCD12";
        // letter case is left as is because the comparison below ignores case.
        string pinned = new(AuthorityCertificateThumbprint.Where(Uri.IsHexDigit).ToArray());
        // A pin takes precedence: when any hex digit remains, ValidateAuthorityCertificate is not
        // consulted.
        if (pinned.Length > 0)
        {
            // A certificate with no policy errors passes as usual. Otherwise it passes only when
            // its SHA-256 hash, as hex, equals the pin, and a null certificate with errors fails.
            return (_, certificate, _, errors) =>
                errors == SslPolicyErrors.None
                || (certificate is not null
                    && string.Equals(certificate.GetCertHashString(global::System.Security.Cryptography.HashAlgorithmName.SHA256), pinned, StringComparison.OrdinalIgnoreCase));
        }

        // With no pin, returning null keeps the default validation. When validation is switched
        // off, the callback accepts every certificate.
        return ValidateAuthorityCertificate ? null : (_, _, _, _) => true;
    }

    /// <summary>True when Enabled and both Authority and ClientId are non-empty.</summary>
    public bool IsConfigured =>
        Enabled
        && !string.IsNullOrWhiteSpace(Authority)
        && !string.IsNullOrWhiteSpace(ClientId);

    /// <summary>Issuer base URL with any trailing slash removed.</summary>
    public string Issuer => Authority.TrimEnd('/');

    /// <summary>OpenID Connect authorization endpoint.</summary>
    public string AuthorizationEndpoint => Issuer + "/protocol/openid-connect/auth";

    /// <summary>OpenID Connect token endpoint.</summary>
    public string TokenEndpoint => Issuer + "/protocol/openid-connect/token";
}
