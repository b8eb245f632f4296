/*
 * Holds the database connection settings: provider, server and credentials, HANA pool,
 * command-timeout and connection-lifetime limits, and a map of named connection strings.
 */
using System.Collections.Generic;

namespace BeasBusiness.Data;

/// <summary>
/// Database connection settings.
/// </summary>
public class BeasDbOptions
{
    public bool TrustServerCertificate { get; set; }

    public string Provider { get; set; } = string.Empty;

    public string Server { get; set; } = string.Empty;

    public string User { get; set; } = string.Empty;

    public string Password { get; set; } = string.Empty;

    public int HanaMaxPoolSize { get; set; } = 50;

    /// <summary>
    /// The default is 300 seconds, or five minutes, the same as the connection lifetime below.
    /// </summary>
    public int HanaCommandTimeoutSeconds { get; set; } = 300;

    public int HanaConnectionLifetimeSeconds { get; set; } = 300;

    public Dictionary<string, string> ConnectionStrings { get; set; } = new();
}
