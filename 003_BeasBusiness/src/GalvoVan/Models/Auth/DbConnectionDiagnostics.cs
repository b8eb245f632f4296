using System.Data.Common;

namespace BeasBusiness.Models.Auth;

/// <summary>
/// Result of the diagnostic checks against one SAP HANA connection.
/// </summary>
public class DbConnectionDiagnostics
{
    /// <summary>True only when every check passed.</summary>
    public bool Success { get; set; }

    /// <summary>Normalized failure reason when unsuccessful; null on success.</summary>
    public string? Reason { get; set; }

    /// <summary>Provider name (e.g. "HANA"); empty when unknown.</summary>
    public string Provider { get; set; } = string.Empty;
    /// <summary>Server/host portion actually tested; empty when unknown.</summary>
    public string Server { get; set; } = string.Empty;
    /// <summary>Port number actually tested; null when unknown.</summary>
    public int? Port { get; set; }
    /// <summary>Technical message for administrators; never shown to end users.</summary>
    public string TechnicalMessage { get; set; } = string.Empty;

    /// <summary>Whether the server name resolved; null when not reached yet.</summary>
    public bool? HostResolved { get; set; }
    /// <summary>Whether the SQL port accepted a connection within the timeout.</summary>
    public bool? PortReachable { get; set; }
    /// <summary>Whether the configured credentials successfully opened and closed a connection.</summary>
    public bool? ConnectionOpened { get; set; }
}
