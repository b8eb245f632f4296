namespace ValdaVex.Infrastructure.Errors;

/// <summary>
/// Stable, machine-readable error.code values shared by every module.
/// Clients branch on `code`, never on message.
/// </summary>
internal static class ErrorCodes
{
    // Input
    public const string ValidationFailed = "ValidationFailed";
    /// <summary>
    /// Codes are grouped by category; the string values are part of the client contract, so
    /// renaming one breaks callers that branch on it.
    /// </summary>
    public const string InvalidRequest = "InvalidRequest";
    public const string InvalidQuery = "InvalidQuery";
    public const string AuditReasonRequired = "AuditReasonRequired";

    // Auth
    public const string Unauthenticated = "Unauthenticated";
    public const string LoginRejected = "LoginRejected";
    public const string TenantNotFound = "TenantNotFound";

    // Permission
    public const string Forbidden = "Forbidden";

    // State
    public const string NotFound = "NotFound";
    /// <summary>
    /// Conflict, AlreadyExists, InUse and ConcurrencyConflict are separate so clients can tell a
    /// duplicate key, a referenced row and a stale write apart.
    /// </summary>
    public const string Conflict = "Conflict";
    public const string AlreadyExists = "AlreadyExists";
    public const string InUse = "InUse";
    public const string InsufficientStock = "InsufficientStock";
    public const string ConcurrencyConflict = "ConcurrencyConflict";
    public const string ConfiguratorRuleError = "ConfiguratorRuleError";
    public const string NotSupported = "NotSupported";

    // Upstream
    public const string SapRejected = "SapRejected";

    // Throttling
    public const string RateLimited = "RateLimited";

    // Server / infrastructure
    public const string InternalError = "InternalError";
    /// <summary>
    /// UpstreamUnavailable and UpstreamTimeout are separate codes so clients can tell an
    /// unreachable dependency from a slow one.
    /// </summary>
    public const string UpstreamUnavailable = "UpstreamUnavailable";
    public const string SchemaMigrationFailed = "SchemaMigrationFailed";
    /// <summary>
    /// This group covers server-side failures rather than bad input.
    /// </summary>
    public const string UpstreamTimeout = "UpstreamTimeout";

    // Field-rule codes used by the domain validation checks.
    /// <summary>ValidationError for a null/empty required field.</summary>
    public const string Required = "Required";

    /// <summary>ValidationError for a string longer than its bound.</summary>
    public const string MaxLengthExceeded = "MaxLengthExceeded";

    /// <summary>ValidationError for a string shorter than its bound.</summary>
    public const string MinLengthNotMet = "MinLengthNotMet";

    /// <summary>ValidationError for a value outside its min/max bound.</summary>
    public const string OutOfRange = "OutOfRange";

    /// <summary>ValidationError when a referenced master-data row cannot be resolved.</summary>
    public const string ReferenceNotFound = "ReferenceNotFound";

    /// <summary>ValidationError when an identifier is already in use.</summary>
    public const string AlreadyUsed = "AlreadyUsed";

    /// <summary>ValidationError for a catch-all invalid-value rejection.</summary>
    public const string InvalidValue = "InvalidValue";

    /// <summary>ValidationError when an integer is required but a non-integer is supplied.</summary>
    public const string WholeNumberRequired = "WholeNumberRequired";

    /// <summary>ValidationError for a malformed formula.</summary>
    public const string InvalidFormula = "InvalidFormula";
}
