using System.Security.Cryptography;
using System.Text;

namespace BeasBusiness.Others.Telemetry;

/// <summary>
/// The tenant a request belongs to, reduced to the attributes worth tagging on a wide event.
/// </summary>
public sealed record TelemetryTenant(string CustomerIdentifier, string CompanyDb, string DbProvider)
{
    private const int TenantHashLength = 16;

    /// <summary>The full OTLP attribute set for this tenant.</summary>
    public Dictionary<string, string> Labels(string appVersion) =>
        IdentityLabels().WithLabels(("db.provider", DbProvider), ("app.version", appVersion));

    /// <summary>
    /// The per-entity identity attributes, without the implementation-shaped labels.
    /// Error events carry these per event; the shaped labels stay on aggregate series.
    /// </summary>
    public Dictionary<string, string> IdentityLabels() => new()
    {
        ["customer.id"] = CustomerIdentifier,
        ["tenant.hash"] = HashTenant(CompanyDb)
    };

    /// <summary>
    /// One-way digest of the tenant database name. The raw name is a
    /// customer-chosen string that can contain personal data.
    /// </summary>
    private static string HashTenant(string companyDb) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(companyDb.ToUpperInvariant())))[..TenantHashLength].ToLowerInvariant();
}
