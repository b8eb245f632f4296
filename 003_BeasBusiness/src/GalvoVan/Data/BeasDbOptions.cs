using System.Collections.Generic;

namespace BeasBusiness.Data
{
    /// <summary>
    /// Holds one tenant's connection settings for either SQL Server or SAP HANA; Provider selects
    /// which, and the Hana-prefixed values apply only to HANA.
    /// </summary>
    public class BeasDbOptions
    {
        public string Provider { get; set; } = string.Empty;
        /// <summary>
        /// Initialized empty so lookups never hit a null dictionary when configuration omits the
        /// section.
        /// </summary>
        public Dictionary<string, string> ConnectionStrings { get; set; } = new();
        public string Server { get; set; } = string.Empty;
        public string User { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;

        /// <summary>When true, the SQL Server connection trusts the server
        /// certificate without validating its chain.</summary>
        public bool TrustServerCertificate { get; set; }

        /// <summary>SAP HANA-specific settings. Ignored for SQL Server tenants.
        /// Maximum size of the connection pool.</summary>
        public int HanaMaxPoolSize { get; set; } = 50;

        /// <summary>Seconds. Per-command timeout.</summary>
        public int HanaCommandTimeoutSeconds { get; set; } = 300;

        /// <summary>Seconds. Lifetime of pooled connections.</summary>
        public int HanaConnectionLifetimeSeconds { get; set; } = 300;
    }
}
