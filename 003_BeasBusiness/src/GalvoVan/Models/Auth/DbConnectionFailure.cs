using System.Data.Common;

namespace BeasBusiness.Models.Auth;

/// <summary>
/// Precise SAP HANA connection failure.
/// </summary>
public class DbConnectionFailure
{
    /// <summary>The normalized failure reason.</summary>
    public string Reason { get; set; } = "DB_UNKNOWN_ERROR";
    /// <summary>Provider name (e.g. "HANA"); empty when unknown.</summary>
    public string Provider { get; set; } = string.Empty;
    /// <summary>Server/host portion; empty when unknown.</summary>
    public string Server { get; set; } = string.Empty;
    /// <summary>Port number; null when unknown.</summary>
    public int? Port { get; set; }
    /// <summary>Technical message for administrators; never shown to end users.</summary>
    public string TechnicalMessage { get; set; } = string.Empty;
}
