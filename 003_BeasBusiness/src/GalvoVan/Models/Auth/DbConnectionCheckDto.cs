/*
 * Result shapes for database connection checks. CompanyListResult pairs a success flag with either
 * the companies read or a DbConnectionFailure. DbConnectionDiagnostics reports each probe step
 * separately.
 */
using System.Collections.Generic;

using BeasBusiness.Models.SBOCommon;

namespace BeasBusiness.Models.Auth;

// Pre-login check: outcome of probing that the selected DB's server is
// reachable, that a connection opens and that the company list can be read.
public class DbConnectionFailure
    {
        /// <summary>
        /// Starts as "DB_UNKNOWN_ERROR", so a failure that is never classified still carries a
        /// code.
        /// </summary>
        public string Reason { get; set; } = "DB_UNKNOWN_ERROR";
        public string Provider { get; set; } = string.Empty;
        public string Server { get; set; } = string.Empty;
        public int? Port { get; set; }
        public string TechnicalMessage { get; set; } = string.Empty;

    }

    public class CompanyListResult
    {
        public bool Success { get; set; }
        /// <summary>
        /// Starts as an empty list rather than null, so callers can enumerate it even after a
        /// failure.
        /// </summary>
        public List<SBOCompanyDto> Companies { get; set; } = new();
        public DbConnectionFailure? Failure { get; set; }
    }

public class DbConnectionDiagnostics
    {
        public bool Success { get; set; }
        public string? Reason { get; set; }
        public string Provider { get; set; } = string.Empty;
        public string Server { get; set; } = string.Empty;
        public int? Port { get; set; }
        public string TechnicalMessage { get; set; } = string.Empty;
        /// <summary>
        /// Null leaves a step's outcome unset, which is distinct from a step reported as false.
        /// </summary>
        public bool? HostResolved { get; set; }
        public bool? PortReachable { get; set; }
        public bool? ConnectionOpened { get; set; }
        public bool? CompanyListReadable { get; set; }

    }
